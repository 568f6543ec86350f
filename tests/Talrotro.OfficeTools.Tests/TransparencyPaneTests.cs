using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Talrotro.Controls.ExtendedListViews;
using Talrotro.OfficeTools.Transparency;
using Xunit;

namespace Talrotro.OfficeTools.Tests
{
    /// <summary>The pane's requests answered by the data service stand-in and drawn into the pane.</summary>
    public class TransparencyPaneTests : IClassFixture<TestHost>, IDisposable
    {
        private readonly ApplicationClass excel = TestHost.Excel();
        private readonly TransparencyTool tool = new TransparencyTool(true);

        public void Dispose()
        {
            tool.Dispose();
        }

        [Fact]
        public void BdhCellShowsItsFiguresTreeDescriptionAndPeriodNotes()
        {
            Fill("B2", "=BDH(\"IBM US Equity\",\"SALES_REV_TURN\",\"20150101\",\"20150630\",\"Per=fq\",\"cols=1;rows=2\")", 19590);
            Fill("B3", "", 20813);

            tool.Show();
            tool.NpActivateAction(excel, "[Book1]Sheet1!$B$2");

            WaitFor(() => Text("textBoxPeriodNotes").StartsWith("Quarter ended 31 March 2015"));
            var root = Tree().Nodes[0];
            Assert.Equal(new[] { "Revenue", "19,590.00" }, new[] { root.Text, root.SubItems[0].Text });
            Assert.Equal(new[] { "Services", "Products" }, root.Nodes.Cast<TreeListNode>().Select(n => n.Text));
            Assert.Equal("+ 7,590.00", root.Nodes[1].SubItems[0].Text);
            Assert.Equal("Services + Products", Text("labelAlgorithm"));
            Assert.Equal("Revenue" + Environment.NewLine + "Total sales and other operating revenue, net of returns & allowances.", Text("textBoxFieldDescription"));
        }

        [Fact]
        public void BdpCellShowsTheLatestFigure()
        {
            Fill("C2", "=BDP(\"IBM US Equity\",\"SALES_REV_TURN\")", 81741);
            tool.Show();
            tool.NpActivateAction(excel, "[Book1]Sheet1!$C$2");

            WaitFor(() => Tree().Nodes.Count > 0 && Tree().Nodes[0].SubItems[0].Text == "81,741.00");
            WaitFor(() => Text("textBoxFieldDescription").StartsWith("Revenue"));
        }

        [Fact]
        public void EmptyCellAndUnknownFigureShowNotAvailableWithoutStaleText()
        {
            Fill("B2", "=BDH(\"IBM US Equity\",\"SALES_REV_TURN\",\"20150101\",\"20150331\")", 19590);
            Fill("D2", "=BDH(\"IBM US Equity\",\"NET_INCOME\",\"20150101\",\"20150331\")", 2300);
            tool.Show();
            tool.NpActivateAction(excel, "[Book1]Sheet1!$B$2");
            WaitFor(() => Text("textBoxPeriodNotes").StartsWith("Quarter ended"));

            tool.NpActivateAction(excel, "[Book1]Sheet1!$C$9");
            WaitFor(() => new[] { Tree().Nodes[0].Text, Text("textBoxFieldDescription"), Text("textBoxPeriodNotes") }.All(t => t == TransparencyAdapter.NOT_AVAILABLE));

            tool.NpActivateAction(excel, "[Book1]Sheet1!$D$2");
            WaitFor(() => Tree().Nodes[0].Text == TransparencyAdapter.NOT_AVAILABLE && Text("textBoxFieldDescription").StartsWith("Net Income"));
        }

        private void Fill(string cell, string formula, object value)
        {
            var range = (RangeClass)excel.get_Range(cell, null);
            range.Formula = formula;
            range.SetCalculatedValue(value);
        }

        private TreeListView Tree()
        {
            return (TreeListView)tool.TransparencyList.Controls[0];
        }

        private string Text(string control)
        {
            return tool.MainPanel.Controls[control].Text;
        }

        /// <summary>Lets the pane take the results that the request threads hand to it.</summary>
        private static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000)
                System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            Assert.True(done());
        }
    }
}
