using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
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
        private readonly string firstCell;

        public ExcelHostTests()
        {
            host = new ExcelHost(output);
            firstCell = host.Load("Example.workbook.txt");
        }

        public void Dispose()
        {
            if (host.Tool != null)
                host.Execute("quit");
            host.Window.Dispose();
        }

        [Fact]
        public void PaneOpensOnTheFirstCellWithItsTreeFormulaDescriptionAndNotes()
        {
            host.Start(firstCell);
            TestHost.WaitFor(() => Text("textBoxPeriodNotes").StartsWith("Quarter ended 31 March 2015"));
            Assert.Equal(new[] { "Revenue", "19,590.00" }, new[] { Tree().Nodes[0].Text, Tree().Nodes[0].SubItems[0].Text });
            Assert.Equal("Services + Products", Text("labelAlgorithm"));
            Assert.StartsWith("Revenue", Text("textBoxFieldDescription"));
        }

        [Fact]
        public void SelectingANodeShowsItsFormulaHighlightsItsChildrenAndOpensItsDocument()
        {
            host.Start(firstCell);
            TestHost.WaitFor(() => Tree().Nodes.Count > 0 && Tree().Nodes[0].Text == "Revenue");
            host.Execute("node Products");
            var products = Tree().Nodes[0].Nodes[1];
            TestHost.WaitFor(() => Text("labelAlgorithm") == "Hardware + Software");
            Assert.Equal(new[] { "+ 5,000.00", "+ 2,590.00" }, products.Nodes.Cast<TreeListNode>().Select(n => n.SubItems[0].Text));
            Assert.All(products.Nodes.Cast<TreeListNode>(), n => Assert.Equal(System.Drawing.Color.Green, n.ForeColor));

            // Another node: the children of the one before are no longer highlighted.
            host.Execute("node Hardware");
            TestHost.WaitFor(() => products.Nodes[1].SubItems[0].Text == "2,590.00");
            Assert.All(products.Nodes.Cast<TreeListNode>(), n => Assert.NotEqual(System.Drawing.Color.Green, n.ForeColor));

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
            host.Start(firstCell);
            int before = BofaddinImports.HelpContexts.Count;
            host.Execute("help");
            typeof(Form).GetMethod("OnHelpButtonClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.Tool, new object[] { new CancelEventArgs() });
            Assert.Equal(new[] { "DataTransparency", "DataTransparency" }, BofaddinImports.HelpContexts.Skip(before));
        }

        [Fact]
        public void HostGoesOnAfterAFailedCommandAndEndsWithItsInput()
        {
            // Help while the document dialog is open asks for no topic; the host still ends on its own.
            var run = new ProcessStartInfo("mono", "ExcelHost.exe Example.workbook.txt")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var started = Process.Start(run))
            {
                started.StandardInput.WriteLine("node Services");
                started.StandardInput.WriteLine("select nowhere");
                started.StandardInput.WriteLine("help");
                started.StandardInput.Close();
                bool ended = started.WaitForExit(60000);
                if (!ended)
                    started.Kill();
                Assert.True(ended);
                Assert.Equal(0, started.ExitCode);
                Assert.Contains("help: no topic asked for, the pane took no click", started.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void NavigationPaneShowsItsCloseButtonWhichHidesThePane()
        {
            host.Start(firstCell);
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
            host.Start(firstCell);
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

        [Fact]
        public void PaneAttachesBesideTheGridAndStaysThereWhileLocked()
        {
            host.Start(firstCell);
            var grid = host.Window.Grid.RectangleToScreen(host.Window.Grid.ClientRectangle);
            var place = new Rectangle(grid.Right - host.Tool.Width, grid.Top, host.Tool.Width, grid.Height);
            Assert.Equal(place, host.Tool.Bounds);

            host.Tool.Location = new Point(10, 10);
            Assert.Equal(place.Location, host.Tool.Location);
        }

        [Fact]
        public void PanePastTheScreensBottomOrWithoutExcelsWindowIsUnlocked()
        {
            host.Window.Top = SystemInformation.VirtualScreen.Bottom - 100;
            host.Start(firstCell);
            host.Tool.Location = new Point(10, 10);
            Assert.Equal(new Point(10, 10), host.Tool.Location);

            using (var alone = new TransparencyTool())
            {
                alone.Show();
                alone.Location = new Point(20, 20);
                Assert.Equal(new Point(20, 20), alone.Location);
                Assert.False(alone.Controls.Find("buttonTiling", true)[0].Enabled);
            }
        }

        [Fact]
        public void AutoTilePlacesExcelAndThePaneSideBySideAndUntileRestoresThem()
        {
            host.Start(firstCell);
            var excel = host.Window.Bounds;
            var pane = host.Tool.Bounds;
            var tiling = (Button)host.Tool.Controls.Find("buttonTiling", true)[0];
            int screen = SystemInformation.VirtualScreen.Width;

            tiling.PerformClick();
            Assert.Equal(new Rectangle(0, excel.Top, screen - pane.Width, excel.Height), host.Window.Bounds);
            Assert.Equal(new Rectangle(screen - pane.Width, excel.Top, pane.Width, excel.Height), host.Tool.Bounds);

            tiling.PerformClick();
            Assert.Equal(new[] { excel, pane }, new[] { host.Window.Bounds, host.Tool.Bounds });
            Assert.Equal(screen >= 2 * pane.Width, tiling.Enabled);
            host.Tool.Location = new Point(10, 10);
            Assert.Equal(pane.Location, host.Tool.Location);
            host.Execute("select [Book1]Sheet1!$B$3");
            host.Execute("select [Book1]Sheet1!$" + ExcelAddress.ColNumToDisplay(host.Window.LastVisibleColumn(host.Tool) + 1) + "$3");
            Assert.Equal(1, host.Window.ScrollBar.Value);
        }

        [Fact]
        public void SelectingACellUnderThePaneScrollsTheGridRightByTheColumnsNeeded()
        {
            host.Start(firstCell);
            host.Execute("select [Book1]Sheet1!$B$3");
            int lastVisible = host.Window.LastVisibleColumn(host.Tool);
            host.Execute("select [Book1]Sheet1!$" + ExcelAddress.ColNumToDisplay(lastVisible + 3) + "$2");
            Assert.Equal(3, host.Window.ScrollBar.Value);

            host.Execute("select [Book1]Sheet1!$A$2");
            Assert.Equal(3, host.Window.ScrollBar.Value);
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
