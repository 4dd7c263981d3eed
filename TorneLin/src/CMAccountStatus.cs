namespace TorneLin
{
    /// <summary>
    /// this account monitors different information about the account, 
    /// such as if the user is logged in, out, or in an undecided state
    /// </summary>
    public enum CMAccountStatus
    {
        /// <summary>
        /// Values are numbered by position, 0 to 3, so reordering them changes any stored or
        /// compared numeric value.
        /// </summary>
        Active,
        InActive,
        LoggedOut,
        Disconnected,
        /// <summary>
        /// Not yet known: the add-in has started and no sign-in state has been read.
        /// </summary>
        Unknown
    }
}
