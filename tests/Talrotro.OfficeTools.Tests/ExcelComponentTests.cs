using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Talrotro.OfficeTools.Infrastructure.Hosts.Contracts;
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Talrotro.Util;
using Xunit;

namespace Talrotro.OfficeTools.Tests
{
    public class ExcelComponentTests : IClassFixture<TestHost>
    {
        private readonly ApplicationClass _excel = TestHost.Excel("Data");
        private readonly Worksheet _sheet1;
        private readonly Worksheet _data;

        public ExcelComponentTests()
        {
            var book = _excel.Workbooks[1];
            _sheet1 = (Worksheet)book.Worksheets["Sheet1"];
            _data = (Worksheet)book.Worksheets["Data"];
            _data.get_Range("B2", null).Formula = "5";
            _data.get_Range("C3", null).Formula = "=B2*2";
            ((RangeClass)_data.get_Range("C3", null)).SetCalculatedValue(10);
            _data.get_Range("D3", null).Formula = "=C3+B2";
            _sheet1.get_Range("A1", null).Formula = "=Data!C3";
            book.Names.Add("Total", "=[Book1]Data!$C$3");
        }

        private static string[] Cells(IEnumerable<ExcelAddress> addresses) => addresses.Select(a => a.Sheet + "!" + a.Column + a.Row).ToArray();

        private IApplicationContext Context() => TestHost.Context(_excel);

        [Fact]
        public void ReadsCellsNamesAndTheFormulasThatLinkThem()
        {
            using (var context = Context())
            {
                var excel = (IExcelComponent)context.Container.Resolve<IOfficeComponent>();
                var c3 = new ExcelAddress("[Book1]Data!$C$3");

                Assert.Equal("10", excel.GetCellValue(c3));
                Assert.Equal("=B2*2", excel.GetCellFormula(c3));
                Assert.Equal("[Book1]Data!$C$3", excel.GetAddress("Total").ToString());
                Assert.Null(excel.GetAddress("Nothing"));
                Assert.Equal("True", excel.TestForWorkbookRangeAndOpen("[Book1]Data!$A$1"));

                Assert.Equal(new[] { "Data!D3" }, Cells(excel.GetCellDependents(c3)));
                Assert.Equal(1, excel.GetCellDependentsCount(c3));
                Assert.Equal(new[] { "Sheet1!A1", "Data!D3" }, Cells(excel.GetCellDependentsEx(c3)));
                Assert.Equal(new[] { "Data!C3", "Data!B2" }, Cells(excel.GetCellPrecedents(new ExcelAddress("[Book1]Data!$D$3"))));
                Assert.Empty(excel.GetCellPrecedents(new ExcelAddress("[Book1]Data!$B$2")));
            }
        }

        [Fact]
        public void NamesCommentsAndSelectsTheActiveCell()
        {
            using (var context = Context())
            {
                var excel = (IExcelComponent)context.Container.Resolve<IOfficeComponent>();
                var b2 = new ExcelAddress("[Book1]Data!$B$2");

                excel.SetActiveCell(b2);
                Assert.Equal("[Book1]Data!$B$2", excel.ActiveAddress.ToString());

                excel.SetCellName(b2, "Base", true);
                Assert.Equal("Base", excel.GetCellName(b2));
                Assert.Null(excel.GetCellName(new ExcelAddress("[Book1]Data!$B$3")));

                excel.SetCellComment(b2, "Author:\r\nfirst\r\n\r\nsecond");
                Assert.Equal("Author:\r\nfirst\r\n\r\nsecond", excel.GetCellComment(b2));
                Assert.Equal("first" + System.Environment.NewLine + "second", excel.GetCellComment2(b2));
                excel.SetActiveCell(new ExcelAddress("[Book1]Data!$AB$7"));
                excel.SetActiveCell(null);
                Assert.Equal("[Book1]Data!$AB$7", excel.ActiveAddress.ToString());

                Assert.Equal(true, excel.RunMacro("AssignPowerToolsHotkeys", "keys"));
                Assert.Equal("keys", _excel.AssignedHotkeys);
                Assert.Null(excel.RunMacro("NoSuchMacro"));

                Application rented = null;
                excel.RentOfficeApplicationInstance<Application>(app => rented = app);
                Assert.Same(_excel, rented);
            }
        }

        [Fact]
        public void FollowsTheSelectionAndTheWorkbooksUntilDesubscribed()
        {
            using (var context = Context())
            {
                var excel = (IExcelComponent)context.Container.Resolve<IOfficeComponent>();
                var events = new List<string>();
                var service = context.Container.Resolve<IEventService>();
                System.Action<object> record = p => events.Add(p?.ToString());
                foreach (var id in new[] { "PropertyChanged", "WorkbookActivated", "WorkbookClosing", "LastWorkbookClosing" })
                    service.Subscribe(id, "ExcelComponent", record);

                ((WorksheetClass)_data).Activate();
                ((RangeClass)_data.get_Range("C3", null)).Select();
                Assert.Equal("[Book1]Data!$C$3", excel.ExcelAddress.ToString());

                service.PublishEvent("SheetSelectionChange", "Application", "[Book1]Sheet1!$A$2");
                Assert.Equal("[Book1]Sheet1!$A$2", excel.ExcelAddress.ToString());

                var book2 = _excel.Workbooks.Add();
                book2.Close();
                _excel.Workbooks[1].Close();
                Assert.Equal(new[] { "ExcelAddress", "ExcelAddress", "ExcelAddress", "Book2", "Book2", "Book1", "Book1" }, events);

                excel.DesubscribeExcelWorkbookEvents();
                events.Clear();
                _excel.Workbooks.Add();
                service.PublishEvent("SheetSelectionChange", "Application", "[Book1]Sheet1!$A$3");
                Assert.Empty(events);
                Assert.Equal("[Book1]Sheet1!$A$2", excel.ExcelAddress.ToString());
                System.GC.KeepAlive(record);
            }
        }
    }
}
