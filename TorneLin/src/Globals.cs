namespace TorneLin
{
    // Global variables in TorneLin that need to be accessed by the add-in.
    public static class Globals
    {
        /// <summary>
        /// Logger set by the host add-in. It is null until SetLogger is called.
        /// </summary>
        internal static TracerX.Logger Log;
        public static void SetLogger(TracerX.Logger logger)
        { 
            Log = logger;
        }
    }
}
