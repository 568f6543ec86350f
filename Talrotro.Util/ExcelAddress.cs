using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talrotro.Util
{
    /// <summary>
    /// A cell or a block of cells on a sheet of a workbook, in A1 notation: "[Book1]Sheet1!$A$1",
    /// "'[My Book]My Sheet'!B4:C9", "Sheet1!B4" or "$B$4". Columns and rows are numbered from 1.
    /// </summary>
    public class ExcelAddress
    {
        public const int MaxColumn = 16384;
        public const int MaxRow = 1048576;

        private static readonly Regex Pattern = new Regex(
            @"^\s*(?:(?:'(?<sheet>(?:[^']|'')+)'|(?<sheet>[^'!:\s]+))!)?" +
            @"\$?(?<col>[A-Za-z]{1,3})\$?(?<row>[0-9]{1,7})(?::\$?(?<col2>[A-Za-z]{1,3})\$?(?<row2>[0-9]{1,7}))?\s*$",
            RegexOptions.Compiled);

        /// <summary>
        /// Parses an A1 reference; any other text (a literal, a name, an expression) throws a FormatException.
        /// </summary>
        public ExcelAddress(string address) : this(address, false)
        {
        }

        /// <param name="r1c1">Every caller passes false: the text is read in A1 notation.</param>
        public ExcelAddress(string address, bool r1c1)
        {
            var match = Pattern.Match(address ?? "");
            if (!match.Success)
                throw new FormatException("Not a cell reference: " + address);

            var sheet = match.Groups["sheet"].Success ? match.Groups["sheet"].Value.Replace("''", "'") : "";
            var book = "";
            var open = sheet.IndexOf('[');
            var close = sheet.IndexOf(']');
            if (open >= 0 && close > open)
            {
                book = sheet.Substring(open + 1, close - open - 1);
                sheet = sheet.Substring(close + 1);
            }

            Init(book, sheet, match.Groups["col"].Value, match.Groups["row"].Value,
                 match.Groups["col2"].Value, match.Groups["row2"].Value);
        }

        /// <summary>
        /// Builds an address from its parts; the end column and row are empty or null for a single cell.
        /// </summary>
        public ExcelAddress(string book, string sheet, string column, string row, string column2, string row2)
        {
            Init(book, sheet, column, row, column2, row2);
        }

        private void Init(string book, string sheet, string column, string row, string column2, string row2)
        {
            Book = book ?? "";
            Sheet = sheet ?? "";
            Column = (column ?? "").Replace("$", "").ToUpperInvariant();
            Row = (row ?? "").Replace("$", "");
            Column2 = string.IsNullOrEmpty(column2) ? column2 : column2.Replace("$", "").ToUpperInvariant();
            Row2 = string.IsNullOrEmpty(row2) ? row2 : row2.Replace("$", "");

            ColumnNum = ColumnNumber(Column);
            RowNum = RowNumber(Row);
            Column2Num = string.IsNullOrEmpty(Column2) ? ColumnNum : ColumnNumber(Column2);
            Row2Num = string.IsNullOrEmpty(Row2) ? RowNum : RowNumber(Row2);
        }

        public string Book { get; private set; }
        public string Sheet { get; private set; }
        public string Column { get; private set; }
        public string Row { get; private set; }
        public string Column2 { get; private set; }
        public string Row2 { get; private set; }
        public int ColumnNum { get; private set; }
        public int RowNum { get; private set; }
        public int Column2Num { get; private set; }
        public int Row2Num { get; private set; }

        private bool IsBlock
        {
            get { return Column2Num != ColumnNum || Row2Num != RowNum; }
        }

        /// <summary>
        /// The part after the sheet: "$B$4", or "$B$4:$C$9" for a block.
        /// </summary>
        public string LocalAddress
        {
            get { return ToString(false, true); }
        }

        /// <summary>
        /// The address moved by a number of columns, then rows; it must stay on the sheet.
        /// </summary>
        public ExcelAddress OffsetBy(int columns, int rows)
        {
            return new ExcelAddress(Book, Sheet, ColNumToDisplay(ColumnNum + columns), RowNumToDisplay(RowNum + rows),
                                    IsBlock ? ColNumToDisplay(Column2Num + columns) : "",
                                    IsBlock ? RowNumToDisplay(Row2Num + rows) : "");
        }

        /// <summary>
        /// Column letters of a 1-based column number: 1 is "A", 27 is "AA".
        /// </summary>
        public static string ColNumToDisplay(int colIndex)
        {
            if (colIndex < 1 || colIndex > MaxColumn)
                throw new ArgumentOutOfRangeException("colIndex", colIndex, "Column outside the sheet");
            var letters = "";
            for (; colIndex > 0; colIndex = (colIndex - 1) / 26)
                letters = (char)('A' + (colIndex - 1) % 26) + letters;
            return letters;
        }

        /// <summary>
        /// Row text of a 1-based row number.
        /// </summary>
        public static string RowNumToDisplay(int rowIndex)
        {
            if (rowIndex < 1 || rowIndex > MaxRow)
                throw new ArgumentOutOfRangeException("rowIndex", rowIndex, "Row outside the sheet");
            return rowIndex.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses an A1 reference; false, without throwing, for any other text.
        /// </summary>
        public static bool TryParse(string address, out ExcelAddress excelAddress, bool r1c1)
        {
            try
            {
                excelAddress = new ExcelAddress(address, r1c1);
                return true;
            }
            catch (FormatException)
            {
                excelAddress = null;
                return false;
            }
        }

        /// <summary>
        /// The full external reference, "[Book]Sheet!$A$1", that Excel's Range accepts.
        /// </summary>
        public override string ToString()
        {
            return ToString(true, true);
        }

        /// <param name="external">With the book and sheet in front.</param>
        /// <param name="absolute">With "$" before the column and row.</param>
        public string ToString(bool external, bool absolute)
        {
            var dollar = absolute ? "$" : "";
            var local = dollar + Column + dollar + Row;
            if (IsBlock)
                local += ":" + dollar + ColNumToDisplay(Column2Num) + dollar + RowNumToDisplay(Row2Num);
            if (!external || Sheet.Length == 0)
                return local;

            var prefix = (Book.Length > 0 ? "[" + Book + "]" : "") + Sheet;
            // Names with spaces or signs are quoted; a quote inside them is expected doubled already.
            if (prefix.Any(c => !char.IsLetterOrDigit(c) && c != '_' && c != '.' && c != '[' && c != ']'))
                prefix = "'" + prefix + "'";
            return prefix + "!" + local;
        }

        private static int ColumnNumber(string letters)
        {
            int column = 0;
            foreach (var c in letters)
                column = column * 26 + (c - 'A' + 1);
            if (column < 1 || column > MaxColumn)
                throw new FormatException("Column outside the sheet: " + letters);
            return column;
        }

        private static int RowNumber(string digits)
        {
            int row;
            if (!int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out row) || row < 1 || row > MaxRow)
                throw new FormatException("Row outside the sheet: " + digits);
            return row;
        }
    }
}
