using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Talrotro.Controls.ExtendedListViews;
using Talrotro.OfficeTools.Examples;
using Talrotro.OfficeTools.Transparency;
using Talrotro.Util;
using Xunit;

namespace Talrotro.OfficeTools.Tests
{
    /// <summary>The pane as the example host starts it on the example workbook, and the host's commands.</summary>
    public class ExcelHostTests : IClassFixture<TestHost>, IDisposable
    {
        private readonly StringWriter output = new StringWriter();
        private readonly ExcelHost host;

        public ExcelHostTests()
        {
            host = new ExcelHost(output);
            host.Start(host.Load("Example.workbook.txt"));
        }

        public void Dispose()
        {
            host.Execute("quit");
            host.Window.Dispose();
        }

        [Fact]
        public void PaneOpensOnTheFirstCellWithItsTreeFormulaDescriptionAndNotes()
        {
            TestHost.WaitFor(() => Text("textBoxPeriodNotes").StartsWith("Quarter ended 31 March 2015"));
            Assert.Equal(new[] { "Revenue", "19,590.00" }, new[] { Tree().Nodes[0].Text, Tree().Nodes[0].SubItems[0].Text });
            Assert.Equal("Services + Products", Text("labelAlgorithm"));
            Assert.StartsWith("Revenue", Text("textBoxFieldDescription"));
        }

        [Fact]
        public void SelectingANodeShowsItsFormulaHighlightsItsChildrenAndOpensItsDocument()
        {
            TestHost.WaitFor(() => Tree().Nodes.Count > 0 && Tree().Nodes[0].Text == "Revenue");
            host.Execute("node Products");
            var products = Tree().Nodes[0].Nodes[1];
            TestHost.WaitFor(() => Text("labelAlgorithm") == "Hardware + Software");
            Assert.Equal(new[] { "+ 5,000.00", "+ 2,590.00" }, products.Nodes.Cast<TreeListNode>().Select(n => n.SubItems[0].Text));
            Assert.All(products.Nodes.Cast<TreeListNode>(), n => Assert.Equal(System.Drawing.Color.Green, n.ForeColor));

            Uri opened = null;
            using (var closer = new Timer { Interval = 50, Enabled = true })
            {
                closer.Tick += (sender, e) =>
                {
                    var report = Application.OpenForms.OfType<TransparencyReport>().FirstOrDefault();
                    if (report == null) return;
                    opened = report.Document;
                    report.Close();
                };
                host.Execute("node Services");
                TestHost.WaitFor(() => opened != null);
            }
            Assert.Equal("http://localhost/eqfdm/Render.do?type=doc&documentId=DOC1501&sourceDocumentId=SRC7&fyear=2015&fperd=Q1&nested&calcrtid=20001", opened.OriginalString);
        }

        [Fact]
        public void HelpButtonAndTheFormsHelpButtonShowTheFormsHelpTopic()
        {
            int before = BofaddinImports.HelpContexts.Count;
            host.Execute("help");
            typeof(Form).GetMethod("OnHelpButtonClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.Tool, new object[] { new CancelEventArgs() });
            Assert.Equal(new[] { "DataTransparency", "DataTransparency" }, BofaddinImports.HelpContexts.Skip(before));
        }

        [Fact]
        public void NavigationPaneShowsItsCloseButtonWhichHidesThePane()
        {
            host.Execute("np [Book1]Sheet1!$D$2");
            TestHost.WaitFor(() => Tree().Nodes.Count > 0 && Tree().Nodes[0].SubItems[0].Text == "81,741.00");
            Assert.Equal(new[] { true, false, false }, new[] { "buttonClose", "pictureBoxLogo", "buttonTiling" }.Select(n => host.Tool.Controls.Find(n, true)[0].Visible));

            host.Execute("close");
            Assert.False(host.Tool.Visible);
            Assert.Contains("pane closed", output.ToString());
        }

        [Fact]
        public void ALaterSelectionReplacesTheOneStillRequested()
        {
            // The first cell's request waits on this thread to draw; the next two come meanwhile, and
            // only the last of them is asked for once it is done.
            host.Execute("select [Book1]Sheet1!$D$2");
            host.Execute("select [Book1]Report!$C$10");

            TestHost.WaitFor(() => Text("textBoxPeriodNotes") == "Quarter ended 30 June 2015.");
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 1000)
                Application.DoEvents();
            Assert.Equal(new[] { "20,813.00", "Quarter ended 30 June 2015." }, new[] { Tree().Nodes[0].SubItems[0].Text, Text("textBoxPeriodNotes") });
        }

        private TreeListView Tree()
        {
            return (TreeListView)host.Tool.TransparencyList.Controls[0];
        }

        private string Text(string control)
        {
            return host.Tool.MainPanel.Controls[control].Text;
        }
    }
}
