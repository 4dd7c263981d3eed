/*
 * Wraps a raw native window handle as an IWin32Window, so WinForms calls that take an owner window
 * can use it.
 */
using System;
using System.Windows.Forms;

namespace PrivoRia.Objects
{
    public class WindowHandle : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowHandle(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle { get { return _hwnd; } }
    }
}
