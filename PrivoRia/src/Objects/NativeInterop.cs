/*
 * Holds COM identifiers for use with the IOleCommandTarget interface: a command group GUID, two
 * command IDs, the interface IID and a service ID.
 */
using System;

namespace PrivoRia.Objects
{
   internal class NativeInterop
   {
      #region Fields

      public static Guid CGID_InternetExplorer = new Guid("{EB7EED00-F74D-11D2-BB7F-00104B35E7F9}");

      public readonly static uint IECMDID_SET_INVOKE_DEFAULT_BROWSER_ON_NEW_WINDOW = 5;
      public readonly static uint IECMDID_GET_INVOKE_DEFAULT_BROWSER_ON_NEW_WINDOW = 6;

      public static Guid IID_IOleCommandTarget = new Guid("{b722bccb-4e68-101b-a2bc-00aa00404770}");

      public static Guid SID_STopSID_STopFrameBrowser = new Guid("{A9227C3C-7F8E-11d0-8CB0-00A0C92DBFE8}");

      #endregion Fields
   }
}
