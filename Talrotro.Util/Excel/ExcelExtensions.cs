using Microsoft.Office.Interop.Excel;

namespace Talrotro.Util.Excel
{
    public static class ExcelExtensions
    {
        /// <summary>
        /// The full address of the range, book and sheet included.
        /// </summary>
        public static ExcelAddress GetAddress(this Range range)
        {
            return new ExcelAddress(range.get_Address(true, true, XlReferenceStyle.xlA1, true));
        }

        /// <summary>
        /// The full address of the active cell, book and sheet included.
        /// </summary>
        public static string GetActiveCellAddress(this Application app)
        {
            return app.ActiveCell.get_Address(true, true, XlReferenceStyle.xlA1, true);
        }
    }
}
