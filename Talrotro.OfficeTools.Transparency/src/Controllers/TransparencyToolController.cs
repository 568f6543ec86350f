using Talrotro.OfficeTools.WindowsDocking;
using System;
using System.Drawing;
using Talrotro.Util;

namespace Talrotro.OfficeTools.Transparency.Controllers
{
    /// <summary>
    /// Class TransparencyToolController
    /// </summary>
    public class TransparencyToolController
    {
        /// <summary>
        /// Delegate ControllerNavigationEventHandler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ControllerNavigationEventArgs" /> instance containing the event data.</param>
        public delegate void ControllerNavigationEventHandler(object sender, ControllerNavigationEventArgs e);
        /// <summary>
        /// The excel address
        /// </summary>
        ExcelAddress _excelAddress;
        /// <summary>
        /// The old excel address
        /// </summary>
        ExcelAddress _oldExcelAddress;
        /// <summary>
        /// The excel scrollbar navigator
        /// </summary>
        readonly IScrollbarNavigator _excelScrollbarNavigator;
        /// <summary>
        /// The control location
        /// </summary>
        Point _controlLocation = Point.Empty;
        /// <summary>
        /// The control size
        /// </summary>
        Size _controlSize = Size.Empty;
        /// <summary>
        /// The last visible column
        /// </summary>
        int _lastVisibleColumn;
        /// <summary>
        /// Initializes a new instance of the <see cref="TransparencyToolController" /> class.
        /// </summary>
        /// <param name="cookie">The cookie.</param>
        /// <param name="initialLocation">The initial location.</param>
        /// <param name="initialSize">The initial size.</param>
        /// <param name="excelScrollbarNavigator">The excel scrollbar navigator.</param>
        public TransparencyToolController(string cookie, Point initialLocation, Size initialSize,
            IScrollbarNavigator excelScrollbarNavigator)
        {
            _controlLocation = initialLocation;
            _controlSize = initialSize;
            _excelScrollbarNavigator = excelScrollbarNavigator;
            // Navigator events are relayed through this controller's own event, so listeners never
            // subscribe to the navigator directly.
            _excelScrollbarNavigator.OnScrollingRequired += _excelScrollbarNavigator_OnScrollingRequired;

        }
        /// <summary>
        /// Occurs when [on scrolling required].
        /// </summary>
        public event ControllerNavigationEventHandler OnScrollingRequired;
        /// <summary>
        /// Scrolling the required.
        /// </summary>
        /// <param name="numberOfmoves">The number of moves.</param>
        void ScrollingRequired(int numberOfmoves)
        {
            // With no subscribers the request is dropped silently.
            OnScrollingRequired?.Invoke(this, new ControllerNavigationEventArgs(numberOfmoves));
        }
        /// <summary>
        /// Handles the OnScrollingRequired event of the _excelScrollbarNavigator control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ControllerNavigationEventArgs" /> instance containing the event data.</param>
        void _excelScrollbarNavigator_OnScrollingRequired(object sender, ControllerNavigationEventArgs e)
        {
            ScrollingRequired(e.NumberOfMoves);
        }
        /// <summary>
        /// Gets the active cell address.
        /// </summary>
        /// <param name="strExcelAddress">The string excel address.</param>
        void GetActiveCellAddress(string strExcelAddress)
        {
            var workbookAppAddress = new ExcelAddress(strExcelAddress, false);
            var colNum = workbookAppAddress.ColumnNum;
            var rowNum = workbookAppAddress.RowNum;
            var col = ExcelAddress.ColNumToDisplay(colNum);
            var row = ExcelAddress.RowNumToDisplay(rowNum);
            var sheet = workbookAppAddress.Sheet; 
            var book = workbookAppAddress.Book; 

            // On the first selection there is no earlier address, so the old address is set to the
            // new cell; the navigator then sees no movement instead of a null old address.
            if (_excelAddress == null)
            {
                // A fresh instance is built rather than reusing the one below, so old and current
                // never share one object.
                _oldExcelAddress = new ExcelAddress(book, sheet, col, row, col, row);
                _excelScrollbarNavigator.OldExcelAddress = _oldExcelAddress;
            }
            else
            {
                // Shift current to old before replacing it, so the navigator always holds the
                // previous and the new cell as a pair.
                _oldExcelAddress = _excelAddress;
                _excelScrollbarNavigator.OldExcelAddress = _oldExcelAddress;
            }
            // Both corners use the same column and row, making a single-cell range even when the
            // selection covered several cells.
            _excelAddress = new ExcelAddress(book, sheet, col, row, col, row);
            _excelScrollbarNavigator.ExcelAddress = _excelAddress;
        }
        /// <summary>
        /// Sheets the deactivate.
        /// </summary>
        /// <param name="excelAddress">The excel address.</param>
        public void SheetDeactivate(string excelAddress)
        {
            // Deactivation only records the address and never scrolls, so the next selection
            // change compares against the sheet that was left.
            GetActiveCellAddress(excelAddress);
        }
        /// <summary>
        /// Sheets the selection change.
        /// </summary>
        /// <param name="excelAddress">The excel address.</param>
        public void SheetSelectionChange(string excelAddress)
        {
            GetActiveCellAddress(excelAddress);

           // Navigation runs only after both addresses are pushed to the navigator, since it
           // compares them; the last visible column must be kept current by the caller or
           // scrolling works from a stale edge.
           _excelScrollbarNavigator.DoScrollbarNavigation(_lastVisibleColumn);
        }
        /// <summary>
        /// Gets or sets the last visible column.
        /// </summary>
        /// <value>The last visible column.</value>
        public int LastVisibleColumn
        {
            get => _lastVisibleColumn;
            set => _lastVisibleColumn = value;
        }
    }
}
