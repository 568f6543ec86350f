using System;
using System.Windows.Forms;

namespace Talrotro.Util
{
    /// <summary>
    /// A window handle, such as the Office main window's, as an owner for WinForms windows.
    /// </summary>
    public class WindowHandleAdapter : IWin32Window
    {
        public WindowHandleAdapter(IntPtr hwnd)
        {
            Handle = hwnd;
        }

        public IntPtr Handle { get; }
    }
}
