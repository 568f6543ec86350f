// Example host: it plays the part of the CLR host inside Excel, and of the navigation pane, for the Data
// Transparency tool, over the Excel stand-in (stubs/), and no more. Commands typed on standard input stand
// for what Excel and the user do; README lists them.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Stubs.Win32;
using Talrotro.Controls.ExtendedListViews;
using Talrotro.OfficeTools.CLRHost;
using Talrotro.OfficeTools.Infrastructure.Bootstrapping.Types;
using Talrotro.OfficeTools.Infrastructure.Hosts.Contracts;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Talrotro.OfficeTools.Transparency;
using Talrotro.Util;

namespace Talrotro.OfficeTools.Examples
{
    /// <summary>
    /// Stands for Excel's main window, the tool's owner: its desk, grid and the grid's horizontal scroll
    /// bar are found by their class names, which here are the controls' names.
    /// </summary>
    public class ExcelWindow : Form
    {
        /// <summary>The width of a grid column, in pixels.</summary>
        public const int ColumnWidth = 64;

        public ExcelWindow()
        {
            Text = "Excel";
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.WorkingArea;
            Grid = new Panel { Name = "EXCEL7", Dock = DockStyle.Fill };
            ScrollBar = new HScrollBar { Name = "ScrollBar", Dock = DockStyle.Bottom, Maximum = 16383 };
            var desk = new Panel { Name = "XLDESK", Dock = DockStyle.Fill };
            Grid.Controls.Add(ScrollBar);
            desk.Controls.Add(Grid);
            Controls.Add(desk);
        }

        public Panel Grid { get; private set; }
        public HScrollBar ScrollBar { get; private set; }

        /// <summary>The last column left visible beside the pane: the scrolled-off ones, then those up to the pane's left edge.</summary>
        public int LastVisibleColumn(Form pane)
        {
            var grid = Grid.RectangleToScreen(Grid.ClientRectangle);
            int right = pane != null && pane.Visible && pane.Left > grid.Left && pane.Left < grid.Right ? pane.Left : grid.Right;
            return ScrollBar.Value + (right - grid.Left) / ColumnWidth;
        }
    }

    public class ExcelHost : IClient
    {
        private readonly TextWriter _output;

        public ExcelHost(TextWriter output)
        {
            _output = output;
            Excel.Workbooks.Add();
        }

        public ApplicationClass Excel { get; } = new ApplicationClass();
        public ExcelWindow Window { get; } = new ExcelWindow();
        public TransparencyTool Tool { get; private set; }
        public IApplicationContext Context { get; private set; }
        public string Cookie { get; private set; }

        /// <summary>
        /// Fills Book1 from a text workbook, a cell a line: its address, formula and displayed value,
        /// separated by tabs. Lines starting with # are comments. Returns the first cell's address.
        /// </summary>
        public string Load(string workbookFile)
        {
            string first = null;
            foreach (var line in File.ReadAllLines(workbookFile).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                var cell = line.Split('\t');
                var address = new ExcelAddress(cell[0], false);
                var book = Excel.Workbooks[1];
                var sheet = book.Worksheets.Cast<Worksheet>().FirstOrDefault(s => s.Name == address.Sheet);
                if (sheet == null)
                {
                    sheet = (Worksheet)book.Worksheets.Add();
                    sheet.Name = address.Sheet;
                }
                var range = (RangeClass)sheet.get_Range(address.LocalAddress, null);
                string shown = cell.Length > 2 ? cell[2] : "";
                double number;
                object value = double.TryParse(shown, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : shown;
                if (cell[1].StartsWith("="))
                {
                    range.Formula = cell[1];
                    range.SetCalculatedValue(value);
                }
                else
                    range.Formula = shown;
                first = first ?? address.ToString();
            }
            return first;
        }

        /// <summary>
        /// What the CLR host does when the user opens the pane on a cell: Excel registered under a
        /// cookie, the Infrastructure context for it, and the tool over Excel's window, activated.
        /// </summary>
        public void Start(string address)
        {
            Cookie = RunningObjectTable.Register("!Excel.Application:" + System.Diagnostics.Process.GetCurrentProcess().Id, Excel);
            Context = Bootstrapper.GetApplicationContext(Cookie);
            Window.Show();
            Excel.Hwnd = Window.Handle.ToInt32();
            Tool = new TransparencyTool(this, Window.Handle, "DataTransparency");
            Tool.OnCloseButtonClicked += (sender, e) => { Tool.Hide(); _output.WriteLine("pane closed"); };
            Goto(address, false);
            Tool.ActivateAction(new[] { address, Cookie, "", Excel.Version });
            Excel.SheetSelectionChange += (sheet, target) => Tool.AsyncInvokeAction(null,
                new[] { "ExcelSelectedRangeAddress", target.get_Address(External: true), LastVisibleColumn });
        }

        private string LastVisibleColumn
        {
            get { return Window.LastVisibleColumn(Tool).ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>Runs one typed command; false once the host has quit.</summary>
        public bool Execute(string line)
        {
            string command = line.Trim(), argument = "";
            int space = command.IndexOf(' ');
            if (space > 0)
            {
                argument = command.Substring(space + 1).Trim();
                command = command.Substring(0, space);
            }
            switch (command)
            {
                case "select":
                    Goto(argument, true);
                    break;
                case "leave":
                    Leave(argument);
                    break;
                case "np":
                    NavigationPane().NpActivateAction(Excel, argument);
                    break;
                case "npcell":
                    NavigationPane().NpActivateAction(argument);
                    break;
                case "npformula":
                    // The formula, then the period and the value, the last two without spaces.
                    var words = argument.Split(' ');
                    NavigationPane().NpActivateAction(string.Join(" ", words.Take(words.Length - 2)), words[words.Length - 2], words[words.Length - 1]);
                    break;
                case "node":
                    WaitForAnswers();
                    var node = Nodes(Tree().Nodes).FirstOrDefault(n => n.Text == argument);
                    if (node == null)
                        _output.WriteLine("no node " + argument);
                    else // as the user's click: its document dialog is modal and the commands go on meanwhile
                        Window.BeginInvoke(new Action(() => Tree().Select(node, true)));
                    break;
                case "help":
                    // While a document dialog is open the pane takes no click, and asks for no topic.
                    int asked = BofaddinImports.HelpContexts.Count;
                    ((Button)Tool.Controls.Find("buttonHelp", true)[0]).PerformClick();
                    _output.WriteLine(BofaddinImports.HelpContexts.Count > asked ? "help: " + BofaddinImports.HelpContexts.Last() : "help: no topic asked for, the pane took no click");
                    break;
                case "close":
                    ((Button)Tool.Controls.Find("buttonClose", true)[0]).PerformClick();
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    Tool.Close();
                    Context.Container.Resolve<IEventService>().PublishEvent("Closed", "Application", null);
                    Context.Dispose();
                    RunningObjectTable.Revoke(Cookie);
                    return false;
                default:
                    _output.WriteLine("unknown command: " + command);
                    break;
            }
            return true;
        }

        /// <summary>Selects a cell as the user does: its sheet becomes the active one, leaving the other.</summary>
        private void Goto(string address, bool leaving)
        {
            var cell = new ExcelAddress(address, false);
            var sheet = (WorksheetClass)Excel.ActiveWorkbook.Worksheets[cell.Sheet];
            if (leaving && ((Worksheet)Excel.ActiveSheet).Name != cell.Sheet)
                Leave(cell.Sheet);
            sheet.Activate();
            ((RangeClass)sheet.get_Range(cell.LocalAddress, null)).Select();
        }

        /// <summary>Excel tells the add-in which cell the sheet it leaves had selected; then the other sheet is the active one.</summary>
        private void Leave(string sheet)
        {
            var left = ((RangeClass)Excel.ActiveCell).get_Address(External: true);
            Tool.AsyncInvokeAction(null, new[] { "SheetDeactivate", left, LastVisibleColumn });
            ((WorksheetClass)Excel.ActiveWorkbook.Worksheets[sheet]).Activate();
        }

        /// <summary>The navigation pane shows the tool with its own close button.</summary>
        private TransparencyTool NavigationPane()
        {
            Tool.SetNavPaneUIVisibility(true);
            Tool.Show();
            return Tool;
        }

        private TreeListView Tree()
        {
            return (TreeListView)Tool.TransparencyList.Controls[0];
        }

        private static System.Collections.Generic.IEnumerable<TreeListNode> Nodes(TreeListNodeCollection nodes)
        {
            return nodes.Cast<TreeListNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));
        }

        /// <summary>A node a line, its children indented, with its colour when it is a link or highlighted.</summary>
        private void Print(TreeListNodeCollection nodes, string indent)
        {
            foreach (TreeListNode node in nodes)
            {
                _output.WriteLine("{0}{1}  {2}{3}", indent, node.Text, node.SubItems.Count > 0 ? node.SubItems[0].Text : "",
                    node.ForeColor == SystemColors.WindowText ? "" : "  (" + node.ForeColor.Name + ")");
                Print(node.Nodes, indent + "  ");
            }
        }

        private System.Collections.Generic.List<Control> Texts()
        {
            return new[] { "labelAlgorithm", "textBoxFieldDescription", "textBoxPeriodNotes" }.Select(n => Tool.MainPanel.Controls[n]).ToList();
        }

        /// <summary>Lets the pane take its requests' answers, for up to five seconds.</summary>
        private void WaitForAnswers()
        {
            var waited = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            while (waited.ElapsedMilliseconds < 5000 && (Nodes(Tree().Nodes).Any(n => n.Text == TransparencyAdapter.REQUESTING) || Texts().Any(t => t.Text == TransparencyAdapter.REQUESTING)));
        }

        /// <summary>Prints what the pane shows, once its requests have answered.</summary>
        private void Show()
        {
            WaitForAnswers();
            var texts = Texts();
            Print(Tree().Nodes, "");
            _output.WriteLine("formula: " + texts[0].Text);
            _output.WriteLine("description: " + texts[1].Text.Replace(Environment.NewLine, " / "));
            _output.WriteLine("notes: " + texts[2].Text.Replace(Environment.NewLine, " / "));
            foreach (var report in System.Windows.Forms.Application.OpenForms.OfType<TransparencyReport>())
                _output.WriteLine("document: " + report.Document);
        }

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono ExcelHost.exe <workbook file>");
                return 2;
            }
            // The installer's part: the tools' folder, with bootstrapper.config and the field file.
            RegistrySettings.CurrentPathName.Value = AppDomain.CurrentDomain.BaseDirectory;
            System.Windows.Forms.Application.ThreadException += (sender, e) => Console.Error.WriteLine(e.Exception);
            var host = new ExcelHost(Console.Out);
            host.Start(host.Load(args[0]));
            // The typed commands run in turn on the window's thread, also while a document dialog is
            // open; quit, or the end of the input, closes the pane and then Excel's window.
            var commands = new System.Collections.Concurrent.BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    commands.Add(line);
                commands.Add("quit");
            }) { IsBackground = true }.Start();
            var timer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
            bool running = false, quitting = false;
            timer.Tick += (sender, e) =>
            {
                string command;
                // On quit the document dialogs close first, one a tick, the last opened first, as
                // each returns to the one before; then the pane and Excel's window.
                var report = System.Windows.Forms.Application.OpenForms.OfType<TransparencyReport>().LastOrDefault();
                if (quitting && report != null)
                    report.Close();
                else if (quitting)
                {
                    timer.Dispose();
                    host.Execute("quit");
                    host.Window.Close();
                }
                else if (!running && commands.TryTake(out command))
                {
                    quitting = command.Trim() == "quit";
                    running = true;
                    try
                    {
                        if (!quitting)
                            host.Execute(command);
                    }
                    catch (Exception failed)
                    {
                        Console.Error.WriteLine(command + ": " + failed.Message);
                    }
                    running = false;
                }
            };
            System.Windows.Forms.Application.Run(host.Window);
            return 0;
        }
    }
}
