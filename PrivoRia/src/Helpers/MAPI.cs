/*
 * Declares MAPI32.DLL entry points and two COM interfaces shaped to match their native vtables.
 * With them a caller can initialize MAPI, log on to a session, open its address book, resolve a
 * name and read or free single properties. The "@12" and "@4" suffixes are stdcall export names,
 * each carrying the byte size of its arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivoRia.Helpers
{
    /// <summary>
    /// Extended MAPI entry points of MAPI32.DLL used to resolve Exchange addresses.
    /// </summary>
    internal static class MAPI
    {
        [DllImport("MAPI32.DLL")]
        internal static extern int MAPIInitialize(IntPtr lpMapiInit);

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        internal static extern int MAPILogonEx(int ulUIParam, string lpszProfileName, string lpszPassword, uint flFlags, out IntPtr lppSession);

        [DllImport("MAPI32.DLL", EntryPoint = "HrGetOneProp@12")]
        internal static extern int HrGetOneProp(IntPtr pmp, uint ulPropTag, out IntPtr ppprop);

        [DllImport("MAPI32.DLL", EntryPoint = "MAPIFreeBuffer@4")]
        internal static extern void MAPIFreeBuffer(IntPtr lpBuffer);
    }

    /// <summary>
    /// IMAPISession up to OpenAddressBook, the only method called.
    /// </summary>
    [ComImport, Guid("00020300-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMAPISession
    {
        /// <summary>
        /// Stands in for the three vtable slots ahead of OpenAddressBook, so that method binds to
        /// the right entry; removing it shifts every later call.
        /// </summary>
        void _VtblGap1_3();
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of turning a failure into an
        /// exception, so the caller must check it.
        /// </summary>
        [PreserveSig] int OpenAddressBook(uint ulUIParam, IntPtr lpInterface, uint ulFlags, out IntPtr lppAdrBook);
    }

    /// <summary>
    /// IAddrBook (after the eleven IMAPIProp methods) up to ResolveName.
    /// </summary>
    [ComImport, Guid("00020309-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAddrBook
    {
        /// <summary>
        /// Fills the eleven inherited property slots, so OpenEntry lands on its native position.
        /// </summary>
        void _VtblGap1_11();
        [PreserveSig] int OpenEntry(uint cbEntryID, IntPtr lpEntryID, IntPtr lpInterface, uint ulFlags, out uint lpulObjType, out IntPtr lppUnk);
        /// <summary>
        /// Skips the four slots between OpenEntry and ResolveName; member order here must follow
        /// the native order exactly.
        /// </summary>
        void _VtblGap2_4();
        [PreserveSig] int ResolveName(uint ulUIParam, uint ulFlags, [MarshalAs(UnmanagedType.LPStr)] string lpszNewEntryTitle, IntPtr lpAdrList);
    }
}
