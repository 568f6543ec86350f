/*
 * Drives the transparency pane against an Excel application whose cells TestHost.Fill sets to a
 * formula plus the value that calculation would show. A test activates one cell through
 * NpActivateAction and checks what the pane's controls display. Answers arrive from request
 * threads, so every check goes through TestHost.WaitFor, which pumps Windows messages until the
 * condition holds or ten seconds pass. xUnit builds a new instance for each test, so each gets its
 * own Excel and tool from the field initialisers, and Dispose releases the tool. Tree and Text
 * find controls by position and by name.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Talrotro.Controls.ExtendedListViews;
using Talrotro.OfficeTools.Transparency;
using Talrotro.Util;
using Xunit;

namespace Talrotro.OfficeTools.Tests
{
    /// <summary>The pane's requests answered by the data service stand-in and drawn into the pane.</summary>
    public class TransparencyPaneTests : IClassFixture<TestHost>, IDisposable
    {
        private readonly ApplicationClass excel = TestHost.Excel();
        /// <summary>
        /// The tool is disposed after each test, so no pane or request threads carry over into the
        /// next test.
        /// </summary>
        private readonly TransparencyTool tool = new TransparencyTool(true);

        public void Dispose()
        {
            tool.Dispose();
        }

        [Fact]
        public void BdhCellShowsItsFiguresTreeDescriptionAndPeriodNotes()
        {
            TestHost.Fill(excel, "B2", "=BDH(\"IBM US Equity\",\"SALES_REV_TURN\",\"20150101\",\"20150630\",\"Per=fq\",\"EQY_CONSOLIDATED=N\",\"cols=1;rows=2\")", 19590);
            // B3 holds the second of the two rows the formula asks for, as a value without a
            // formula.
            TestHost.Fill(excel, "B3", "", 20813);

            tool.Show();
            // The cell is addressed as [Book]Sheet!$Column$Row.
            tool.NpActivateAction(excel, "[Book1]Sheet1!$B$2");

            TestHost.WaitFor(() => Text("textBoxPeriodNotes").StartsWith("Quarter ended 31 March 2015"));
            var root = Tree().Nodes[0];
            // The value is shown with thousands separators and two decimals: 19590 becomes
            // "19,590.00".
            Assert.Equal(new[] { "Revenue", "19,590.00" }, new[] { root.Text, root.SubItems[0].Text });
            Assert.Equal(new[] { "Services", "Products" }, root.Nodes.Cast<TreeListNode>().Select(n => n.Text));
            // A child figure is shown with its sign, as a term of the parent's algorithm shown
            // below.
            Assert.Equal("+ 7,590.00", root.Nodes[1].SubItems[0].Text);
            Assert.Equal("Services + Products", Text("labelAlgorithm"));
            // The root node's Tag is the transparency item, whose document link carries the
            // request's query.
            Assert.Contains("documentId=DOC1501&fyear=2015&fperd=Q1&nested&clo=N", ((ITransparencyItem)root.Tag).Document.OriginalString);
            // The description box holds the field's name, a line break and then its description.
            Assert.Equal("Revenue" + Environment.NewLine + "Total sales and other operating revenue, net of returns & allowances.", Text("textBoxFieldDescription"));
        }

        [Fact]
        public void BdpCellShowsTheLatestFigureAndWithAFilingStatusItsNotes()
        {
            TestHost.Fill(excel, "C2", "=BDP(\"IBM US Equity\",\"SALES_REV_TURN\")", 81741);
            TestHost.Fill(excel, "C3", "=BDP(\"IBM US Equity\",\"SALES_REV_TURN\",\"FILING_STATUS=MR\")", 81741);
            tool.Show();
            tool.NpActivateAction(excel, "[Book1]Sheet1!$C$2");

            // The tree and the description are waited for separately, since each may be filled at
            // a different moment.
            TestHost.WaitFor(() => Tree().Nodes.Count > 0 && Tree().Nodes[0].SubItems[0].Text == "81,741.00");
            TestHost.WaitFor(() => Text("textBoxFieldDescription").StartsWith("Revenue"));

            tool.NpActivateAction(excel, "[Book1]Sheet1!$C$3");
            // With the filing status given in the formula, the notes become the fiscal-year text.
            TestHost.WaitFor(() => Text("textBoxPeriodNotes") == "Fiscal year ended 31 December 2015.");

            // The filing status given as a cell on another sheet is read from that sheet, by the legacy
            // parser and by the one that the LowerCaseDTV2 setting picks.
            ((Worksheet)excel.ActiveWorkbook.Worksheets.Add()).Name = "Options";
            TestHost.Fill(excel, "Options!B1", "", "MR");
            TestHost.Fill(excel, "C4", "=BDP(\"IBM US Equity\",\"SALES_REV_TURN\",\"FILING_STATUS\",Options!B1)", 81741);
            // The setting lives under the current user's key. The finally block puts it back to 0
            // so later tests start from the default.
            var lowerCase = new PersistentSettingRegistry<int>(new TalrotroRegistryKey<HKeyCurrentUser>("Office Tools\\Settings", false), "LowerCaseDTV2", 0);
            try
            {
                foreach (var setting in new[] { 0, 1 })
                {
                    lowerCase.Value = setting;
                    // Going to C2 first resets the notes to NOT_AVAILABLE, so the following wait
                    // can only pass once C4's own answer has arrived.
                    tool.NpActivateAction(excel, "[Book1]Sheet1!$C$2");
                    TestHost.WaitFor(() => Text("textBoxPeriodNotes") == TransparencyAdapter.NOT_AVAILABLE);
                    tool.NpActivateAction(excel, "[Book1]Sheet1!$C$4");
                    TestHost.WaitFor(() => Text("textBoxPeriodNotes") == "Fiscal year ended 31 December 2015.");
                }
            }
            finally
            {
                lowerCase.Value = 0;
            }
        }

        [Fact]
        public void BdhEmbeddedInAnotherFormulaIsTraced()
        {
            // The BDH call is found inside IFERROR and the multiplication, and the value shown is
            // the cell's 20813.
            TestHost.Fill(excel, "B2", "=IFERROR(BDH(\"IBM US Equity\",\"SALES_REV_TURN\",\"20150101\",\"20150630\",\"Per=fq\")*1,0)", 20813);
            tool.Show();
            tool.NpActivateAction(excel, "[Book1]Sheet1!$B$2");

            TestHost.WaitFor(() => Tree().Nodes.Count > 0 && Tree().Nodes[0].SubItems[0].Text == "20,813.00");
        }

        [Fact]
        public void FaTemplateCellIsReadThroughItsMarkerSheet()
        {
            ((Worksheet)excel.ActiveWorkbook.Worksheets.Add()).Name = "Sheet1_m";
            // The report's header rows from B5, its year and period headers, and the figure at C10; the
            // marker sheet holds "template|columns back to the field id|rows up to the year" at C10.
            TestHost.Fill(excel, "B5", "", "Security"); TestHost.Fill(excel, "C5", "", "IBM US Equity");
            TestHost.Fill(excel, "B6", "", "Template"); TestHost.Fill(excel, "C6", "", "1042");
            TestHost.Fill(excel, "B7", "", "Calendar"); TestHost.Fill(excel, "C7", "", "Fiscal");
            TestHost.Fill(excel, "C8", "", "2015"); TestHost.Fill(excel, "C9", "", "Q2"); TestHost.Fill(excel, "C10", "", 20813);
            TestHost.Fill(excel, "Sheet1_m!B7", "", "3"); TestHost.Fill(excel, "Sheet1_m!C8", "", "2015"); TestHost.Fill(excel, "Sheet1_m!C9", "", "Q2");
            // Tracing the marker at C10: one column back gives B10, which holds the field id
            // 10001, and two rows up gives C8, which holds the year 2015.
            TestHost.Fill(excel, "Sheet1_m!B10", "", "10001"); TestHost.Fill(excel, "Sheet1_m!C10", "", "1042|1|2");
            tool.Show();
            tool.NpActivateAction(excel, "[Book1]Sheet1!$C$10");

            TestHost.WaitFor(() => Tree().Nodes.Count > 0 && Tree().Nodes[0].SubItems[0].Text == "20,813.00");
            // Period Q2 of 2015 gives the note for the quarter ended 30 June 2015.
            TestHost.WaitFor(() => Text("textBoxPeriodNotes") == "Quarter ended 30 June 2015.");
        }

        [Fact]
        public void UnknownFigureAndEmptyCellShowNotAvailableWithoutStaleText()
        {
            TestHost.Fill(excel, "B2", "=BDH(\"IBM US Equity\",\"SALES_REV_TURN\",\"20150101\",\"20150331\")", 19590);
            // The second security gets no figure back, which the pane shows as NOT_AVAILABLE.
            TestHost.Fill(excel, "D2", "=BDH(\"XYZ US Equity\",\"SALES_REV_TURN\",\"20150101\",\"20150331\")", 2300);
            tool.Show();
            tool.NpActivateAction(excel, "[Book1]Sheet1!$B$2");
            // Waiting for B2's notes first means the later checks prove that D2's answer replaced
            // text that was already shown.
            TestHost.WaitFor(() => Text("textBoxPeriodNotes").StartsWith("Quarter ended"));

            tool.NpActivateAction(excel, "[Book1]Sheet1!$D$2");
            TestHost.WaitFor(() => Tree().Nodes[0].Text == TransparencyAdapter.NOT_AVAILABLE && Text("textBoxPeriodNotes") == TransparencyAdapter.NOT_AVAILABLE);

            // C9 is empty, so the tree, the description and the notes all fall back to
            // NOT_AVAILABLE.
            tool.NpActivateAction(excel, "[Book1]Sheet1!$C$9");
            TestHost.WaitFor(() => new[] { Tree().Nodes[0].Text, Text("textBoxFieldDescription"), Text("textBoxPeriodNotes") }.All(t => t == TransparencyAdapter.NOT_AVAILABLE));
        }

        private TreeListView Tree()
        {
            // The tree is taken as the first child control of the transparency list.
            return (TreeListView)tool.TransparencyList.Controls[0];
        }

        private string Text(string control)
        {
            // The lookup is by control name. An unknown name gives a null control, and reading its
            // Text then throws.
            return tool.MainPanel.Controls[control].Text;
        }
    }
}
