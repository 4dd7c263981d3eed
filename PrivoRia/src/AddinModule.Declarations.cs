using AddinExpress.MSO;
using AddinExpress.OL;
using TracerX;

namespace PrivoRia
{
    /// <summary>
    ///   Add-in Express Add-in Module
    /// </summary>
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Shared by all instances, so one flag covers the whole process.
        /// </summary>
        internal static bool LogFileOpened = false;
        private static readonly Logger Log = Logger.GetLogger("AddIn.AddinModule");

        private static string urlUpdater = "";
        private static string urlVersionCheck = "";

        #region Delegates and Enumerators

        /// <summary>
        /// Outcome of preparing an outgoing email for tracking. Every member except CancelSend lets
        /// the email go out, and the variants only change what the user is told.
        /// </summary>
        internal enum ProcessSendingItemForTrackingResultTypes
        {
            Send, // email sent
            SendButPlainTextEmailWontBeTracked, // email sent but perhaps without tracking
            SendButTrackingImageError, // email sent but tracking image may be corrupt
            SendButTrackingIsOff, // same as Send (or CancelSend), but tell user tracking is off
            SendButTrackingIsOffDueToNetworkErrors, // user is Pro and network issues forced tracking off; email sent but tracking is off.
            SendButTrackingIsDisabled, // same as SendButTrackingIsOff, but if setting auto disable is off
            CancelSend // email NOT sent, PLUS offer to enable tracking-disable auto switching on (same as SendButTrackingIsOff)
        }

        #endregion
    }
}
