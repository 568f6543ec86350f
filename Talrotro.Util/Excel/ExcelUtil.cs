using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

namespace Talrotro.Util.Excel
{
    public static class ExcelUtil
    {
        /// <summary>
        /// Releases this reference to a COM object once and clears it. Once only: the same runtime
        /// wrapper may be held by the caller that handed the object in.
        /// </summary>
        public static void Release<T>(ref T comObject) where T : class
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
            comObject = null;
        }
    }

    /// <summary>
    /// Reads what the add-in's worksheet functions wrote, and evaluates text the way the sheet would.
    /// </summary>
    public static class ExcelUtilVba
    {
        private const double MaxDateSerial = 2958466;


        /// <summary>
        /// For a cell that holds a data formula, or a value that such a formula wrote around it:
        /// [0] the formula (comma-separated), [1] the formula's column, [2] the cell's column,
        /// [3] the formula's row, [4] the cell's row (1-based), [5] the top formula of a stacked
        /// navigation-pane block, or null.
        /// </summary>
        public static object[] GetActiveCellFormulaAndData(Application app, string address)
        {
            Range cell = app.get_Range(address, Type.Missing);
            Range formulaCell = cell;
            if (!(Convert.ToString(cell.Formula) ?? "").StartsWith("="))
            {
                // A value that a BDH spread out: the formula sits at the top-left of its block, the
                // nearest one to the left and then above within the cell's region.
                Range region = cell.CurrentRegion;
                formulaCell = region.Cast<Range>()
                    .Where(c => c.Row <= cell.Row && c.Column <= cell.Column && IsHistoryFormula(Convert.ToString(c.Formula)))
                    .OrderByDescending(c => c.Column).ThenByDescending(c => c.Row)
                    .FirstOrDefault() ?? cell;
            }
            return new object[] { Convert.ToString(formulaCell.Formula), formulaCell.Column, cell.Column, formulaCell.Row, cell.Row, null };
        }

        /// <summary>
        /// A reference, a defined name or an expression evaluated on [book]sheet: text, a date, or
        /// null for an error. A referenced cell gives its displayed text, a number its text.
        /// </summary>
        public static object Evaluate(Application app, string book, string sheet, string expression)
        {
            var worksheet = (Worksheet)app.Workbooks[book].Worksheets[sheet];
            object result = worksheet.Evaluate(expression);
            if (result is Range range)
                return Convert.ToString(range.Text);
            if (result is double number)
                return number.ToString(CultureInfo.CurrentCulture);
            return result is string || result is DateTime ? result : null;
        }

        /// <summary>The date of an Excel date serial number, as yyyyMMdd; null, as Excel's error, past 31 December 9999.</summary>
        public static object ConvertToDate(Application app, double serial)
        {
            if (serial < 0 || serial >= MaxDateSerial)
                return null;
            return DateTime.FromOADate(serial).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        private static bool IsHistoryFormula(string formula)
        {
            return formula != null && formula.StartsWith("=") && formula.IndexOf("BDH(", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
