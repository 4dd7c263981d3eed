/*
 * Declares the COM interface of the URL security manager so managed code can call it directly. Its
 * members must stay in native vtable order; as an IUnknown-based interface, no IDispatch slots
 * precede them. PreserveSig on every method hands back the raw HRESULT, so each caller checks the
 * result itself.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivoRia.Interfaces
{
    /// <summary>
    /// The urlmon Internet security manager (IInternetSecurityManager), in its vtable order,
    /// used to put the product's domain into the Trusted Sites zone.
    /// </summary>
    [ComImport, Guid("79eac9ee-baf9-11ce-8c82-00aa004ba90b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetSecurityManager
    {
        [PreserveSig] int SetSecuritySite(IntPtr pSite);
        [PreserveSig] int GetSecuritySite(out IntPtr pSite);
        /// <summary>
        /// Reports which security zone a URL falls in through pdwZone.
        /// </summary>
        [PreserveSig] int MapUrlToZone([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, out UInt32 pdwZone, int dwFlags);
        [PreserveSig] int GetSecurityId([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, [MarshalAs(UnmanagedType.LPArray)] byte[] pbSecurityId, ref UInt32 pcbSecurityId, uint dwReserved);
        [PreserveSig] int ProcessUrlAction([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, UInt32 dwAction, out byte pPolicy, UInt32 cbPolicy, byte pContext, UInt32 cbContext, UInt32 dwFlags, UInt32 dwReserved);
        [PreserveSig] int QueryCustomPolicy([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, ref Guid guidKey, ref byte ppPolicy, ref UInt32 pcbPolicy, ref byte pContext, UInt32 cbContext, UInt32 dwReserved);
        /// <summary>
        /// Maps or unmaps a URL pattern in a zone, depending on dwFlags; the returned HRESULT tells
        /// whether the mapping was accepted.
        /// </summary>
        [PreserveSig] int SetZoneMapping(UInt32 dwZone, [MarshalAs(UnmanagedType.LPWStr)] string lpszPattern, UInt32 dwFlags);
        [PreserveSig] int GetZoneMappings(UInt32 dwZone, out IntPtr ppenumString, UInt32 dwFlags);
    }
}
