/*
 * Two grid hot-track scopes: a single cell or a whole row.
 */
namespace RenvaZo.Objects
{
    public enum GridHotTrackMode
    {
        Cell,
        Row
    }
}
