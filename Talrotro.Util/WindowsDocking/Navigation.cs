using System;
using Talrotro.Util;

namespace Talrotro.OfficeTools.WindowsDocking
{
    public class ControllerNavigationEventArgs : EventArgs
    {
        public ControllerNavigationEventArgs(int numberOfMoves)
        {
            NumberOfMoves = numberOfMoves;
        }

        /// <summary>The number of columns to scroll the grid right.</summary>
        public int NumberOfMoves { get; private set; }
    }

    /// <summary>Something that scrolls Excel's grid.</summary>
    public interface IScrollable
    {
        void ScrollRight();
    }

    /// <summary>Works out when a newly selected cell would sit under the docked tool.</summary>
    public interface IScrollbarNavigator
    {
        event EventHandler<ControllerNavigationEventArgs> OnScrollingRequired;
        ExcelAddress OldExcelAddress { set; }
        ExcelAddress ExcelAddress { set; }
        void DoScrollbarNavigation(int lastVisibleColumn);
    }

    /// <summary>Scrolls the grid one column at a time, as a click on its horizontal scroll bar's right arrow.</summary>
    public class ScrollbarNavigator : IScrollable
    {
        private readonly IntPtr _scrollbarParent;
        private readonly IntPtr _hScrollbar;

        public ScrollbarNavigator(IntPtr scrollbarParent, IntPtr hScrollbar)
        {
            _scrollbarParent = scrollbarParent;
            _hScrollbar = hScrollbar;
        }

        public void ScrollRight()
        {
            Win32ApiImports.SendMessage(_scrollbarParent, Win32ApiImports.WM_HSCROLL, (IntPtr)Win32ApiImports.SB_LINERIGHT, _hScrollbar);
        }
    }

    /// <summary>
    /// Asks for the grid to scroll when the selection moves right, on the same sheet, past the last
    /// column left visible beside the tool: by as many columns as the cell lies beyond it.
    /// </summary>
    public class ExcelScrollbarNavigator : IScrollbarNavigator
    {
        public event EventHandler<ControllerNavigationEventArgs> OnScrollingRequired;

        public ExcelAddress OldExcelAddress { private get; set; }
        public ExcelAddress ExcelAddress { private get; set; }

        public void DoScrollbarNavigation(int lastVisibleColumn)
        {
            if (OldExcelAddress == null || ExcelAddress == null || OldExcelAddress.Sheet != ExcelAddress.Sheet || OldExcelAddress.Book != ExcelAddress.Book)
                return;
            if (ExcelAddress.ColumnNum > OldExcelAddress.ColumnNum && ExcelAddress.ColumnNum > lastVisibleColumn)
                OnScrollingRequired?.Invoke(this, new ControllerNavigationEventArgs(ExcelAddress.ColumnNum - lastVisibleColumn));
        }
    }
}
