using System;
using System.Drawing;
using Talrotro.Util;

namespace Talrotro.OfficeTools.WindowsDocking
{
    public class AttachmentEventArgs : EventArgs
    {
        public AttachmentEventArgs(Point location, Size size, bool locatorSucceeded)
        {
            Location = location;
            Size = size;
            LocatorSucceeded = locatorSucceeded;
        }

        /// <summary>The place found for the tool, in screen coordinates.</summary>
        public Point Location { get; private set; }
        public Size Size { get; private set; }
        public bool LocatorSucceeded { get; private set; }
    }

    /// <summary>
    /// Places a tool window that runs beside Excel as if it were one of Excel's task panes: at the
    /// right edge of Excel's grid, as high as the grid. It also tiles Excel and the tool side by side.
    /// </summary>
    public class TaskpaneWindowLocator
    {
        public delegate void AttachmentEventHandler(object sender, AttachmentEventArgs e);
        public event AttachmentEventHandler OnWinAttachmentReady;

        private const string DeskClass = "XLDESK";
        private const string GridClass = "EXCEL7";
        private const string ScrollBarClass = "ScrollBar";

        private readonly IntPtr _ownerHwnd;
        private readonly IntPtr _toolHwnd;
        private readonly Size _size;
        private Win32ApiImports.RECT _ownerBeforeTiling;
        private IScrollbarNavigator _scrollbarNavigator;

        public TaskpaneWindowLocator(double excelVersion, IntPtr ownerHwnd, IntPtr toolHwnd, Size size, int height, int width)
        {
            _ownerHwnd = ownerHwnd;
            _toolHwnd = toolHwnd;
            _size = new Size(width, height);
        }

        /// <summary>Excel's grid window, which takes the scroll messages.</summary>
        public IntPtr ScrollbarParent
        {
            get { return Win32ApiImports.FindWindowEx(Win32ApiImports.FindWindowEx(_ownerHwnd, IntPtr.Zero, DeskClass, null), IntPtr.Zero, GridClass, null); }
        }

        /// <summary>The grid's horizontal scroll bar.</summary>
        public IntPtr HscrollbarHandle
        {
            get { return Win32ApiImports.FindWindowEx(ScrollbarParent, IntPtr.Zero, ScrollBarClass, null); }
        }

        public IScrollbarNavigator ScrollbarNavigator
        {
            get { return _scrollbarNavigator ?? (_scrollbarNavigator = new ExcelScrollbarNavigator()); }
        }

        /// <summary>Finds the place and raises OnWinAttachmentReady; without Excel's window the tool keeps its own.</summary>
        public void DoTaskPaneAttachment()
        {
            Point location;
            Size size;
            bool found = Locate(out location, out size);
            OnWinAttachmentReady?.Invoke(this, new AttachmentEventArgs(location, size, found));
        }

        private bool Locate(out Point location, out Size size)
        {
            Win32ApiImports.RECT owner, grid, tool;
            if (!Win32ApiImports.GetWindowRect(_ownerHwnd, out owner))
            {
                Win32ApiImports.GetWindowRect(_toolHwnd, out tool);
                location = new Point(tool.Left, tool.Top);
                size = _size;
                return false;
            }
            if (!Win32ApiImports.GetWindowRect(ScrollbarParent, out grid))
                grid = owner;
            size = new Size(_size.Width, grid.Bottom - grid.Top);
            location = new Point(grid.Right - size.Width, grid.Top);
            return true;
        }

        /// <summary>Excel takes the screen's left part and the tool the right, at Excel's height.</summary>
        public void DoTiling()
        {
            Win32ApiImports.GetWindowRect(_ownerHwnd, out _ownerBeforeTiling);
            int screenWidth = Win32ApiImports.GetSystemMetrics(78);
            int height = _ownerBeforeTiling.Bottom - _ownerBeforeTiling.Top;
            Win32ApiImports.MoveWindow(_ownerHwnd, 0, _ownerBeforeTiling.Top, screenWidth - _size.Width, height, true);
            Win32ApiImports.MoveWindow(_toolHwnd, screenWidth - _size.Width, _ownerBeforeTiling.Top, _size.Width, height, true);
        }

        /// <summary>Excel goes back where it was before tiling, and the tool back to its place over Excel.</summary>
        public void DoUnTiling()
        {
            var r = _ownerBeforeTiling;
            Win32ApiImports.MoveWindow(_ownerHwnd, r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top, true);
            Point location;
            Size size;
            if (Locate(out location, out size))
                Win32ApiImports.MoveWindow(_toolHwnd, location.X, location.Y, size.Width, size.Height, true);
        }

        /// <summary>Tiling is possible when Excel's window is found and the screen has room for Excel beside the tool.</summary>
        public bool DoTilingValidation()
        {
            Win32ApiImports.RECT owner;
            return Win32ApiImports.GetWindowRect(_ownerHwnd, out owner) && Win32ApiImports.GetSystemMetrics(78) >= 2 * _size.Width;
        }
    }
}
