/*
 * Holds a link's URL and its tracker URL; plain data, no behavior.
 */
namespace RenvaZo.Objects
{
    public class CMLink
    {
        public string TrackerURL { get; set; }

        public string URL { get; set; }
    }
}
