// Stand-in for the Microsoft.Office.Interop.Excel primary interop assembly and the Excel it drives:
// Excel is not on these machines. An in-memory application whose workbooks, sheets and cells really
// hold formulas, displayed values, names and comments, with only the members that the suite calls.
// Members that the suite reaches late-bound (InvokeMember with DeclaredOnly) are declared on the
// concrete classes themselves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Keeps an in-memory model of Excel: an ApplicationClass owns workbooks, each workbook owns
    /// sheets and names, and each sheet keeps a dictionary of cells keyed by row and column. A1
    /// references are read as text by one regular expression, which serves range lookup, evaluation
    /// and the scan of formulas for dependents and precedents. Activating a workbook or sheet,
    /// closing a workbook and selecting a range raise the matching application events. Run answers
    /// a fixed set of macro names itself. Formulas are stored but not computed.
    /// </summary>
    public enum XlReferenceStyle { xlR1C1 = -4150, xlA1 = 1 }

    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);

    public interface AppEvents_Event
    {
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        event AppEvents_SheetActivateEventHandler SheetActivate;
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    }

    public interface Application : AppEvents_Event
    {
        Range get_Range(object Cell1, object Cell2);
        int Hwnd { get; set; }
        Workbooks Workbooks { get; }
        Sheets Sheets { get; }
        Workbook ActiveWorkbook { get; }
        object ActiveSheet { get; }
        Range ActiveCell { get; }
        object Run(object Macro, object Arg1, object Arg2, object Arg3, object Arg4, object Arg5, object Arg6,
            object Arg7, object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13,
            object Arg14, object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20,
            object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27,
            object Arg28, object Arg29, object Arg30);
    }

    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook this[object Index] { get; }
        Workbook Add(object Template = null);
    }

    public interface Workbook
    {
        string Name { get; set; }
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        Names Names { get; }
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        object this[object Index] { get; }
        object get_Item(object Index);
        object Add(object Before = null, object After = null, object Count = null, object Type = null);
    }

    public interface Worksheet
    {
        string Name { get; set; }
        Range get_Range(object Cell1, object Cell2);
        object Evaluate(object Name);
    }

    public interface Areas : IEnumerable
    {
        int Count { get; }
        Range this[int Index] { get; }
    }

    public interface Names : IEnumerable
    {
        int Count { get; }
        Name Add(object Name, object RefersTo);
    }

    public interface Name
    {
        string Name { get; set; }
        object RefersTo { get; }
    }

    public interface Range : IEnumerable
    {
        int Count { get; }
        Range Rows { get; }
        Range Columns { get; }
        int Column { get; }
        int Row { get; }
        Areas Areas { get; }
        Range DirectPrecedents { get; }
        Range CurrentRegion { get; }
        Worksheet Worksheet { get; }
        object FormulaLocal { get; set; }
        object Formula { get; set; }
        object Text { get; }
        object Name { get; set; }
        object this[object RowIndex, object ColumnIndex] { get; }
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null,
            object External = null, object RelativeTo = null);
    }

    /// <summary>What a cell holds: its formula (or constant), its displayed text and its comment.</summary>
    internal sealed class Cell
    {
        public string Formula = "";
        public object Value;
        public string Text = "";
        public string Comment;
    }

    /// <summary>A block of cells, 1-based and inclusive.</summary>
    internal struct Block
    {
        public int Row1, Col1, Row2, Col2;
        public Block(int row1, int col1, int row2, int col2)
        {
            Row1 = Math.Min(row1, row2); Col1 = Math.Min(col1, col2);
            Row2 = Math.Max(row1, row2); Col2 = Math.Max(col1, col2);
        }
        public bool Overlaps(Block other) => Row1 <= other.Row2 && other.Row1 <= Row2 && Col1 <= other.Col2 && other.Col1 <= Col2;
        public int Count => (Row2 - Row1 + 1) * (Col2 - Col1 + 1);
    }

    /// <summary>Excel's own reading of A1 references, as its Range and formulas parse them.</summary>
    internal static class A1
    {
        internal const string SheetPart = @"(?:'(?<q>(?:[^']|'')+)'|(?<u>[^\s'!:,()=+\-*/&^<>""]+))!";
        internal static readonly Regex Reference = new Regex(
            @"(?<![A-Za-z0-9_.!\]])(?:" + SheetPart + @")?\$?(?<c1>[A-Za-z]{1,3})\$?(?<r1>\d+)(?::\$?(?<c2>[A-Za-z]{1,3})\$?(?<r2>\d+))?(?![A-Za-z0-9_(])",
            RegexOptions.Compiled);

        public static int ColumnNumber(string letters)
        {
            int n = 0;
            foreach (var ch in letters.ToUpperInvariant()) n = n * 26 + (ch - 'A' + 1);
            return n;
        }

        public static string ColumnLetters(int column)
        {
            var s = "";
            for (; column > 0; column = (column - 1) / 26) s = (char)('A' + (column - 1) % 26) + s;
            return s;
        }

        /// <summary>Splits "[Book]Sheet" (quoted or not) into its book and sheet.</summary>
        public static void SplitSheet(string text, out string book, out string sheet)
        {
            book = null; sheet = text;
            if (text == null) return;
            int close = text.IndexOf(']');
            if (text.Contains("[") && close > 0)
            {
                book = text.Substring(text.IndexOf('[') + 1, close - text.IndexOf('[') - 1);
                sheet = text.Substring(close + 1);
            }
        }

        /// <summary>Parses a reference such as [Book1]Sheet1!$A$1:$B$2; false for anything else.</summary>
        public static bool TryParse(string text, out string book, out string sheet, out Block block)
        {
            book = sheet = null; block = default(Block);
            var m = Reference.Match(text?.Trim() ?? "");
            if (!m.Success || m.Index != 0 || m.Length != text.Trim().Length) return false;
            var sheetText = m.Groups["q"].Success ? m.Groups["q"].Value.Replace("''", "'") : (m.Groups["u"].Success ? m.Groups["u"].Value : null);
            SplitSheet(sheetText, out book, out sheet);
            int c1 = ColumnNumber(m.Groups["c1"].Value), r1 = int.Parse(m.Groups["r1"].Value);
            block = m.Groups["c2"].Success
                ? new Block(r1, c1, int.Parse(m.Groups["r2"].Value), ColumnNumber(m.Groups["c2"].Value))
                : new Block(r1, c1, r1, c1);
            return true;
        }

        public static string Local(Block b) => b.Count == 1
            ? "$" + ColumnLetters(b.Col1) + "$" + b.Row1
            : "$" + ColumnLetters(b.Col1) + "$" + b.Row1 + ":$" + ColumnLetters(b.Col2) + "$" + b.Row2;
    }
}

namespace Microsoft.Office.Interop.Excel
{
    internal static class A1References
    {
        private static readonly Regex StringLiteral = new Regex("\"(?:[^\"]|\"\")*\"", RegexOptions.Compiled);

        /// <summary>The cell references that a formula names, with their book and sheet when given.</summary>
        public static IEnumerable<(string Book, string Sheet, Block Block)> In(string formula)
        {
            if (string.IsNullOrEmpty(formula) || formula[0] != '=') yield break;
            foreach (Match m in A1.Reference.Matches(StringLiteral.Replace(formula, "\"\"")))
            {
                string book, sheet; Block block;
                if (A1.TryParse(m.Value, out book, out sheet, out block)) yield return (book, sheet, block);
            }
        }
    }

    public class ApplicationClass : Application
    {
        private readonly WorkbooksClass _workbooks;

        public ApplicationClass() { _workbooks = new WorkbooksClass(this); }

        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        /// <summary>
        /// Holds whatever is assigned and is 0 otherwise, unlike Excel, where Hwnd is the handle of
        /// its main window and cannot be set.
        /// </summary>
        public int Hwnd { get; set; }
        /// <summary>
        /// This is a fixed value here, while Excel reports the version that is actually installed.
        /// </summary>
        public string Version { get; set; } = "16.0";
        public bool ScreenUpdating { get; set; } = true;
        public object Selection => ActiveSheetObject?.SelectionRange;
        /// <summary>Calls that the next Run answers with "call rejected", as a busy Excel does; set by a test's own call.</summary>
        public int RejectedCalls { get; set; }
        /// <summary>What the AssignPowerToolsHotkeys macro was last handed.</summary>
        public object AssignedHotkeys { get; private set; }

        public Workbooks Workbooks => _workbooks;
        internal WorkbookClass ActiveWorkbookObject { get; set; }
        public Workbook ActiveWorkbook => ActiveWorkbookObject;
        internal WorksheetClass ActiveSheetObject => ActiveWorkbookObject?.ActiveSheetObject;
        public object ActiveSheet => ActiveSheetObject;
        public Sheets Sheets => ActiveWorkbookObject?.Sheets;
        public Range ActiveCell
        {
            get
            {
                var s = ActiveSheetObject;
                return s == null ? null : new RangeClass(s, new Block(s.Selected.Row1, s.Selected.Col1, s.Selected.Row1, s.Selected.Col1));
            }
        }

        public Range get_Range(object Cell1, object Cell2)
        {
            var text = Convert.ToString(Cell1);
            string book, sheet; Block block;
            if (!A1.TryParse(text, out book, out sheet, out block))
            {
                var named = FindName(text);
                if (named == null) throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
                return named.Range;
            }
            var wb = book == null ? ActiveWorkbookObject : _workbooks.Find(book);
            var ws = wb == null ? null : (sheet == null && book == null ? wb.ActiveSheetObject : wb.SheetsObject.Find(sheet));
            if (ws == null) throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
            return ws.get_Range(A1.Local(block), Cell2);
        }

        internal NameClass FindName(string name)
        {
            return _workbooks.Items.SelectMany(w => w.NamesObject.Items)
                .FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Excel runs a macro from an open workbook or add-in. This stub runs no macro: it drops
        /// everything up to the last '!' in the macro name and answers only the names in the switch
        /// itself. It reads no argument past the third and throws Excel's macro-not-available error
        /// for any other name.
        /// </summary>
        public object Run(object Macro, object Arg1, object Arg2, object Arg3, object Arg4, object Arg5, object Arg6,
            object Arg7, object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13,
            object Arg14, object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20,
            object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27,
            object Arg28, object Arg29, object Arg30)
        {
            if (RejectedCalls > 0)
            {
                RejectedCalls--;
                throw new COMException("Call was rejected by callee.", unchecked((int)0x80010001));
            }
            var args = new[] { Arg1, Arg2, Arg3 };
            var macro = Convert.ToString(Macro);
            macro = macro.Substring(macro.LastIndexOf('!') + 1);
            var selection = ActiveSheetObject?.SelectionRange;
            switch (macro)
            {
                case "xlRangeAddressForName":
                    var named = FindName(Convert.ToString(args[0]));
                    return named == null ? null : named.Range.get_Address(External: true);
                case "xlCellSelect":
                    var target = (RangeClass)get_Range(args[0], null);
                    target.SheetObject.Activate();
                    target.Select();
                    return true;
                case "xlTestForWorkbookRangeAndOpen":
                    try { get_Range(args[0], null); return bool.TrueString; }
                    catch (COMException) { return bool.FalseString; }
                case "GetCellComment":
                    return ((RangeClass)get_Range(args[0], null)).FirstCell(false)?.Comment;
                case "GetCommentSelectedRange":
                    return selection?.FirstCell(false)?.Comment;
                case "CommentSelectedRange":
                    selection.AddComment(args[0]);
                    return true;
                case "SetSelectedRangeName":
                    var name = Convert.ToString(args[0]);
                    selection.SheetObject.WorkbookObject.Names.Add(
                        true.Equals(args[1]) ? name : selection.SheetObject.Name + "!" + name, "=" + selection.get_Address(External: true));
                    return true;
                case "xlFindDependentsEx":
                    var source = (RangeClass)args[0];
                    return source.SheetObject.WorkbookObject.Dependents(source).Select(r => r.get_Address(External: true)).ToArray();
                case "AssignPowerToolsHotkeys":
                    AssignedHotkeys = args[0];
                    return true;
            }
            throw new COMException("Cannot run the macro '" + macro + "'. The macro may not be available in this workbook.", unchecked((int)0x800A03EC));
        }

        internal void OnWorkbookActivate(WorkbookClass wb) => WorkbookActivate?.Invoke(wb);
        internal bool OnWorkbookBeforeClose(WorkbookClass wb)
        {
            bool cancel = false;
            WorkbookBeforeClose?.Invoke(wb, ref cancel);
            return cancel;
        }
        internal void OnSheetActivate(WorksheetClass ws) => SheetActivate?.Invoke(ws);
        internal void OnSheetSelectionChange(WorksheetClass ws, Range target) => SheetSelectionChange?.Invoke(ws, target);
    }

    public class WorkbooksClass : Workbooks
    {
        internal readonly List<WorkbookClass> Items = new List<WorkbookClass>();
        private readonly ApplicationClass _app;
        internal WorkbooksClass(ApplicationClass app) { _app = app; }

        public int Count => Items.Count;
        /// <summary>
        /// An unknown name gives null here, unlike Excel, which throws when no open workbook has
        /// that name.
        /// </summary>
        public Workbook this[object Index] => Index is string s ? Find(s) : Items[Convert.ToInt32(Index) - 1];
        internal WorkbookClass Find(string name) => Items.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        /// <summary>
        /// Template is ignored, so every new workbook is empty apart from one sheet; Excel bases
        /// the new workbook on the template when one is given.
        /// </summary>
        public Workbook Add(object Template = null)
        {
            var wb = new WorkbookClass(_app, this, "Book" + (Items.Count + 1));
            Items.Add(wb);
            wb.Sheets.Add();
            wb.Activate();
            return wb;
        }
    }

    public class WorkbookClass : Workbook
    {
        internal readonly ApplicationClass App;
        private readonly WorkbooksClass _owner;
        internal readonly SheetsClass SheetsObject;
        internal readonly NamesClass NamesObject;
        internal WorksheetClass ActiveSheetObject { get; set; }

        internal WorkbookClass(ApplicationClass app, WorkbooksClass owner, string name)
        {
            App = app; _owner = owner; Name = name;
            SheetsObject = new SheetsClass(this);
            NamesObject = new NamesClass(this);
        }

        /// <summary>
        /// This can be set here, unlike Excel, where a workbook's Name is read-only and changes
        /// only when the file is saved under another name.
        /// </summary>
        public string Name { get; set; }
        public Sheets Worksheets => SheetsObject;
        public Sheets Sheets => SheetsObject;
        public Names Names => NamesObject;

        public void Activate()
        {
            App.ActiveWorkbookObject = this;
            App.OnWorkbookActivate(this);
        }

        /// <summary>
        /// SaveChanges, Filename and RouteWorkbook are ignored and nothing is written anywhere,
        /// whereas Excel saves or prompts according to SaveChanges.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (App.OnWorkbookBeforeClose(this)) return;
            _owner.Items.Remove(this);
            if (App.ActiveWorkbookObject == this)
            {
                App.ActiveWorkbookObject = null;
                _owner.Items.LastOrDefault()?.Activate();
            }
        }

        /// <summary>The cells of this workbook whose formulas name a cell of the range.</summary>
        internal IEnumerable<RangeClass> Dependents(RangeClass range)
        {
            foreach (var ws in SheetsObject.Items)
                foreach (var cell in ws.Cells.OrderBy(c => c.Key.Item2).ThenBy(c => c.Key.Item1))
                    if (A1References.In(cell.Value.Formula).Any(r => ws.Resolve(r.Book, r.Sheet) == range.SheetObject
                            && range.Blocks.Any(b => b.Overlaps(r.Block))))
                        yield return new RangeClass(ws, new Block(cell.Key.Item1, cell.Key.Item2, cell.Key.Item1, cell.Key.Item2));
        }
    }

    public class SheetsClass : Sheets
    {
        internal readonly List<WorksheetClass> Items = new List<WorksheetClass>();
        private readonly WorkbookClass _workbook;
        internal SheetsClass(WorkbookClass workbook) { _workbook = workbook; }

        public int Count => Items.Count;
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public object this[object Index] => get_Item(Index);
        public object get_Item(object Index)
        {
            var ws = Index is string s ? Find(s) : Items[Convert.ToInt32(Index) - 1];
            if (ws == null) throw new COMException("Invalid index.", unchecked((int)0x8002000B));
            return ws;
        }
        internal WorksheetClass Find(string name) => Items.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        /// <summary>
        /// Before, After, Count and Type are ignored: one worksheet is always appended at the end
        /// and becomes active only when none was, with no SheetActivate event. Excel inserts before
        /// the active sheet by default, adds Count sheets and activates the new sheet.
        /// </summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int n = Items.Count + 1;
            while (Find("Sheet" + n) != null) n++;
            var ws = new WorksheetClass(_workbook, "Sheet" + n);
            Items.Add(ws);
            if (_workbook.ActiveSheetObject == null) _workbook.ActiveSheetObject = ws;
            return ws;
        }
    }

    public class WorksheetClass : Worksheet
    {
        internal readonly WorkbookClass WorkbookObject;
        internal readonly Dictionary<Tuple<int, int>, Cell> Cells = new Dictionary<Tuple<int, int>, Cell>();
        internal Block Selected = new Block(1, 1, 1, 1);

        internal WorksheetClass(WorkbookClass workbook, string name) { WorkbookObject = workbook; Name = name; }

        public string Name { get; set; }
        internal RangeClass SelectionRange => new RangeClass(this, Selected);

        public Range get_Range(object Cell1, object Cell2)
        {
            string book, sheet; Block first, second;
            if (!A1.TryParse(Convert.ToString(Cell1), out book, out sheet, out first))
            {
                var named = WorkbookObject.App.FindName(Convert.ToString(Cell1));
                if (named == null) throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
                return named.Range;
            }
            if (Cell2 != null && !(Cell2 is System.Reflection.Missing) && A1.TryParse(Convert.ToString(Cell2), out book, out sheet, out second))
                first = new Block(Math.Min(first.Row1, second.Row1), Math.Min(first.Col1, second.Col1), Math.Max(first.Row2, second.Row2), Math.Max(first.Col2, second.Col2));
            return new RangeClass(this, first);
        }

        public void Activate()
        {
            var previous = WorkbookObject.ActiveSheetObject;
            if (WorkbookObject.App.ActiveWorkbookObject != WorkbookObject) WorkbookObject.Activate();
            if (previous == this) return;
            WorkbookObject.ActiveSheetObject = this;
            WorkbookObject.App.OnSheetActivate(this);
        }

        /// <summary>
        /// Evaluates a reference or a defined name (a Range), a string literal or a number; any other
        /// expression gives Excel's #NAME? error value, which this stand-in does not compute.
        /// </summary>
        public object Evaluate(object Name)
        {
            var text = Convert.ToString(Name).Trim().TrimStart('=').Trim();
            double number;
            if (text.Length > 1 && text[0] == '"' && text[text.Length - 1] == '"')
                return text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                return number;
            string book, sheet; Block block;
            if (A1.TryParse(text, out book, out sheet, out block))
            {
                var target = Resolve(book, sheet);
                if (target != null) return new RangeClass(target, block);
            }
            var named = WorkbookObject.App.FindName(text);
            return named != null ? named.Range : (object)(-2146826259);
        }

        internal Cell GetCell(int row, int col, bool create)
        {
            Cell cell;
            var key = Tuple.Create(row, col);
            if (!Cells.TryGetValue(key, out cell) && create) Cells[key] = cell = new Cell();
            return cell;
        }

        /// <summary>The sheet that a reference's book and sheet name, seen from this sheet.</summary>
        internal WorksheetClass Resolve(string book, string sheet)
        {
            var wb = book == null ? WorkbookObject : WorkbookObject.App.Workbooks[book] as WorkbookClass;
            return sheet == null ? this : wb?.SheetsObject.Find(sheet);
        }
    }

    public class RangeClass : Range
    {
        internal readonly WorksheetClass SheetObject;
        internal readonly List<Block> Blocks;
        private readonly int? _count;

        internal RangeClass(WorksheetClass sheet, Block block) : this(sheet, new List<Block> { block }, null) { }
        internal RangeClass(WorksheetClass sheet, List<Block> blocks, int? count)
        {
            SheetObject = sheet; Blocks = blocks; _count = count;
        }

        private Block First => Blocks[0];
        private IEnumerable<Tuple<int, int>> Keys =>
            Blocks.SelectMany(b => Enumerable.Range(b.Row1, b.Row2 - b.Row1 + 1)
                .SelectMany(r => Enumerable.Range(b.Col1, b.Col2 - b.Col1 + 1).Select(c => Tuple.Create(r, c))));
        internal Cell FirstCell(bool create) => SheetObject.GetCell(First.Row1, First.Col1, create);

        public int Count => _count ?? Blocks.Sum(b => b.Count);
        public Range Rows => new RangeClass(SheetObject, Blocks, First.Row2 - First.Row1 + 1);
        public Range Columns => new RangeClass(SheetObject, Blocks, First.Col2 - First.Col1 + 1);
        public int Column => First.Col1;
        public int Row => First.Row1;
        public Areas Areas => new AreasClass(Blocks.Select(b => new RangeClass(SheetObject, b)).ToList());
        public Worksheet Worksheet => SheetObject;
        /// <summary>
        /// Yields single cells even for a range taken from Rows or Columns, where Excel yields one
        /// range per row or per column.
        /// </summary>
        public IEnumerator GetEnumerator() => Keys.Select(k => new RangeClass(SheetObject, new Block(k.Item1, k.Item2, k.Item1, k.Item2))).GetEnumerator();

        public object this[object RowIndex, object ColumnIndex] =>
            new RangeClass(SheetObject, new Block(First.Row1 + Convert.ToInt32(RowIndex) - 1, First.Col1 + Convert.ToInt32(ColumnIndex) - 1,
                                                  First.Row1 + Convert.ToInt32(RowIndex) - 1, First.Col1 + Convert.ToInt32(ColumnIndex) - 1));

        /// <summary>Same-sheet cells whose formulas name this range, as Excel's DirectDependents.</summary>
        public Range DirectDependents
        {
            get
            {
                var found = SheetObject.WorkbookObject.Dependents(this).Where(r => r.SheetObject == SheetObject).SelectMany(r => r.Blocks).ToList();
                if (found.Count == 0) throw new COMException("No cells were found.", unchecked((int)0x800A03EC));
                return new RangeClass(SheetObject, found, null);
            }
        }

        /// <summary>Same-sheet cells that this range's formulas name, as Excel's DirectPrecedents.</summary>
        public Range DirectPrecedents
        {
            get
            {
                var found = Keys.Select(k => SheetObject.GetCell(k.Item1, k.Item2, false)).Where(c => c != null)
                    .SelectMany(c => A1References.In(c.Formula)).Where(r => SheetObject.Resolve(r.Book, r.Sheet) == SheetObject)
                    .Select(r => r.Block).ToList();
                if (found.Count == 0) throw new COMException("No cells were found.", unchecked((int)0x800A03EC));
                return new RangeClass(SheetObject, found, null);
            }
        }

        /// <summary>The range grown, as Excel's, until a blank row and column surround it.</summary>
        public Range CurrentRegion
        {
            get
            {
                var b = First;
                Func<int, int, bool> filled = (r, c) => r >= 1 && c >= 1 && SheetObject.GetCell(r, c, false) is Cell cell && (cell.Formula.Length > 0 || cell.Text.Length > 0);
                for (bool grown = true; grown;)
                {
                    grown = false;
                    for (int c = b.Col1 - 1; c <= b.Col2 + 1 && !grown; c++)
                        if (filled(b.Row1 - 1, c)) { b.Row1--; grown = true; }
                        else if (filled(b.Row2 + 1, c)) { b.Row2++; grown = true; }
                    for (int r = b.Row1 - 1; r <= b.Row2 + 1 && !grown; r++)
                        if (filled(r, b.Col1 - 1)) { b.Col1--; grown = true; }
                        else if (filled(r, b.Col2 + 1)) { b.Col2++; grown = true; }
                }
                return new RangeClass(SheetObject, b);
            }
        }

        private object Each(Func<Cell, object> read)
        {
            if (Count == 1) return read(FirstCell(false) ?? new Cell());
            var values = new object[First.Row2 - First.Row1 + 1, First.Col2 - First.Col1 + 1];
            for (int r = First.Row1; r <= First.Row2; r++)
                for (int c = First.Col1; c <= First.Col2; c++)
                    values[r - First.Row1, c - First.Col1] = read(SheetObject.GetCell(r, c, false) ?? new Cell());
            return values;
        }

        /// <summary>A formula is kept as it is; a constant also becomes the cell's value and text.</summary>
        public object Formula
        {
            get => Each(c => c.Formula);
            set
            {
                foreach (var k in Keys)
                {
                    var cell = SheetObject.GetCell(k.Item1, k.Item2, true);
                    cell.Formula = Convert.ToString(value) ?? "";
                    if (!cell.Formula.StartsWith("=")) SetConstant(cell, value);
                }
            }
        }

        /// <summary>
        /// Local and invariant formulas are the same text here, whereas Excel's FormulaLocal uses
        /// the user's language for function names and list separators.
        /// </summary>
        public object FormulaLocal { get => Formula; set => Formula = value; }

        private static void SetConstant(Cell cell, object value)
        {
            double number;
            cell.Value = value is string s && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number) ? number : value;
            cell.Text = Convert.ToString(value) ?? "";
        }

        /// <summary>
        /// What Excel's calculation shows for a formula cell, which this stand-in cannot compute: the
        /// formula stays and the value and text become the ones given.
        /// </summary>
        public void SetCalculatedValue(object value)
        {
            foreach (var k in Keys)
            {
                var cell = SheetObject.GetCell(k.Item1, k.Item2, true);
                cell.Value = value;
                cell.Text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
            }
        }

        /// <summary>
        /// Only the first cell's text is read; for a range whose cells show different texts Excel
        /// gives a null value instead.
        /// </summary>
        public object Text => (FirstCell(false) ?? new Cell()).Text;

        public object Name
        {
            get
            {
                var address = get_Address(External: true);
                var name = SheetObject.WorkbookObject.NamesObject.Items.FirstOrDefault(n => Convert.ToString(n.RefersTo) == "=" + address);
                if (name == null) throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
                return name;
            }
            set => SheetObject.WorkbookObject.Names.Add(value, "=" + get_Address(External: true));
        }

        internal void AddComment(object text)
        {
            FirstCell(true).Comment = Convert.ToString(text) ?? "";
        }

        /// <summary>
        /// Only the first area is stored as the selection, so Selection later returns that block
        /// alone, while Excel keeps every area selected; the selection-change event still receives
        /// the whole range.
        /// </summary>
        public void Select()
        {
            if (SheetObject.WorkbookObject.ActiveSheetObject != SheetObject || SheetObject.WorkbookObject.App.ActiveWorkbookObject != SheetObject.WorkbookObject)
                throw new COMException("Select method of Range class failed", unchecked((int)0x800A03EC));
            SheetObject.Selected = First;
            SheetObject.WorkbookObject.App.OnSheetSelectionChange(SheetObject, this);
        }

        /// <summary>
        /// RowAbsolute, ColumnAbsolute, ReferenceStyle and RelativeTo are ignored, so the address
        /// is always absolute A1, unlike Excel, which can give relative or R1C1 addresses.
        /// </summary>
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null,
            object External = null, object RelativeTo = null)
        {
            var local = string.Join(",", Blocks.Select(A1.Local));
            if (!true.Equals(External)) return local;
            var prefix = "[" + SheetObject.WorkbookObject.Name + "]" + SheetObject.Name;
            return (prefix.Any(ch => !char.IsLetterOrDigit(ch) && ch != '_' && ch != '.' && ch != '[' && ch != ']')
                ? "'" + prefix.Replace("'", "''") + "'" : prefix) + "!" + local;
        }
    }

    public class AreasClass : Areas
    {
        private readonly List<RangeClass> _areas;
        internal AreasClass(List<RangeClass> areas) { _areas = areas; }
        public int Count => _areas.Count;
        public Range this[int Index] => _areas[Index - 1];
        public IEnumerator GetEnumerator() => _areas.GetEnumerator();
    }

    public class NamesClass : Names
    {
        internal readonly List<NameClass> Items = new List<NameClass>();
        private readonly WorkbookClass _workbook;
        internal NamesClass(WorkbookClass workbook) { _workbook = workbook; }
        public int Count => Items.Count;
        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        public Name Add(object Name, object RefersTo)
        {
            Items.RemoveAll(n => string.Equals(n.Name, Convert.ToString(Name), StringComparison.OrdinalIgnoreCase));
            var name = new NameClass(_workbook, Convert.ToString(Name), Convert.ToString(RefersTo));
            Items.Add(name);
            return name;
        }
    }

    public class NameClass : Name
    {
        private readonly WorkbookClass _workbook;
        internal NameClass(WorkbookClass workbook, string name, string refersTo) { _workbook = workbook; Name = name; RefersTo = refersTo; }
        public string Name { get; set; }
        public object RefersTo { get; }
        internal RangeClass Range => (RangeClass)_workbook.App.get_Range(Convert.ToString(RefersTo).TrimStart('='), null);
    }
}
