/*
 * Tests how a worksheet cell's formula becomes a data-service request: parsing addresses and
 * formulas, choosing the request type, deriving fiscal year and period, building the transparency
 * link, mapping field names to ids, and reading several reports for a refresh. Most tests build a
 * workbook with TestHost.Excel and write a formula with its cached value through TestHost.Fill.
 * They read the cell back with ExcelUtilVba.GetActiveCellFormulaAndData and scan the sheet with a
 * ReportReaderExcel. One TestHost instance is shared by the class through IClassFixture.
 */
using System;
using Microsoft.Office.Interop.Excel;
using Talrotro.OfficeTools.Transparency;
using Talrotro.Util;
using Talrotro.Util.Excel;
using Xunit;

namespace Talrotro.OfficeTools.Tests
{
    /// <summary>How a cell's formula becomes the data service's question.</summary>
    public class TransparencyRequestTests : IClassFixture<TestHost>
    {
        /// <summary>
        /// Kept without the leading "=" so tests can prepend one or embed the call inside IFERROR,
        /// BERROR or ROUND.
        /// </summary>
        private const string Bdh = "BDH(\"IBM US Equity\",\"SALES_REV_TURN\",\"20150101\",\"20151231\")";

        [Fact]
        public void ExcelAddressReadsTheFormsThatTheCallersPass()
        {
            var host = new ExcelAddress("[Book1]Sheet1!$B$4", false);
            // Column and Row come back without the "$" markers, while ToString keeps them.
            Assert.Equal(new[] { "Book1", "Sheet1", "B", "4" }, new[] { host.Book, host.Sheet, host.Column, host.Row });
            Assert.Equal("[Book1]Sheet1!$B$4", host.ToString());
            // The first offset moves columns and the second moves rows: B-1 gives A and 4-2 gives
            // 2.
            Assert.Equal("[Book1]Sheet1!$A$2", host.OffsetBy(-1, -2).ToString());

            // A quoted sheet name loses its quotes, and the doubled apostrophe becomes one; the
            // second corner AA is column 27.
            var quoted = new ExcelAddress("'[My Book.xlsx]It''s'!C9:AA10");
            Assert.Equal(new object[] { "My Book.xlsx", "It's", 3, 9, 27, 10 }, new object[] { quoted.Book, quoted.Sheet, quoted.ColumnNum, quoted.RowNum, quoted.Column2Num, quoted.Row2Num });
            // LocalAddress drops book and sheet and makes both corners absolute.
            Assert.Equal("$C$9:$AA$10", quoted.LocalAddress);
            Assert.Equal("Sheet1", new ExcelAddress("Sheet1!B4").Sheet);
            Assert.Equal(2, new ExcelAddress("$B$4").ColumnNum);

            ExcelAddress parsed;
            // Each of these is a BDH argument shape that must not be read as a cell reference,
            // including a bare year and an expression of two references.
            foreach (var literal in new[] { "\"IBM US Equity\"", "per=fy", "2010", "SALES_REV_TURN", "A1+B2" })
            {
                // TryParse reports failure by returning false, while the constructor throws
                // FormatException for the same text.
                Assert.False(ExcelAddress.TryParse(literal, out parsed, false), literal);
                Assert.Throws<FormatException>(() => new ExcelAddress(literal));
            }
            // From column B, moving two columns left would reach column 0, which is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => host.OffsetBy(-2, 0));
        }

        [Fact]
        public void ExcelFormulaSplitsTheTopLevelArguments()
        {
            // The name is upper-cased, an empty argument stays as "", and a comma inside quotes
            // does not split, with the quotes kept.
            var bdh = new ExcelFormula("=bdh(\"IBM US Equity\",IS_EPS,2010,,\"Per=fy\",\"a,b\")");
            Assert.Equal("BDH", bdh.Name);
            Assert.Equal(new[] { "\"IBM US Equity\"", "IS_EPS", "2010", "", "\"Per=fy\"", "\"a,b\"" }, bdh.Params);

            var nested = new ExcelFormula("=BERROR(BDH(a,b),x)");
            // A nested call stays whole as one top-level parameter.
            Assert.Equal(new[] { "BDH(a,b)", "x" }, nested.Params);
            // Params can be edited, and ToString rebuilds the formula from them.
            nested.Params[1] = "\"y\"";
            Assert.Equal("=BERROR(BDH(a,b),\"y\")", nested.ToString());

            // When the body is not one function call, Name is empty and the whole body is a single
            // parameter.
            var expression = new ExcelFormula("=BDH(a,b)*2");
            Assert.Equal("", expression.Name);
            Assert.Equal(new[] { "BDH(a,b)*2" }, expression.Params);
            Assert.Empty(new ExcelFormula("").Params);
        }

        [Fact]
        public void GetRequestParamsChoosesTheParserOfTheCellsFormula()
        {
            var excel = TestHost.Excel();
            TestHost.Fill(excel, "B2", "=" + Bdh, 1234.5);
            TestHost.Fill(excel, "C2", "=BDP(\"IBM US Equity\",\"SALES_REV_TURN\")", 100);
            TestHost.Fill(excel, "D2", "=IFERROR(" + Bdh + ",0)", 1234.5);
            TestHost.Fill(excel, "E2", "=BERROR(" + Bdh + ",\"\")", 1234.5);
            TestHost.Fill(excel, "F2", "=ROUND(2*" + Bdh + ",0)", 2469);
            excel.get_Range("B5", null).Formula = "42";
            // Only the evaluator delegate is supplied; it evaluates a name within a given book and
            // sheet.
            var factory = new DataTransparencyFactory(null, (book, sheet, name, asDate) => Convert.ToString(ExcelUtilVba.Evaluate(excel, book, sheet, name)), null);
            var reader = new ReportReaderExcel(excel, 3, 1);
            Func<string, object[]> data = cell => ExcelUtilVba.GetActiveCellFormulaAndData(excel, "[Book1]Sheet1!" + cell);

            var bdh = factory.GetRequestParams("[Book1]Sheet1!$B$2", data("B2"), reader);
            Assert.IsType<BdhRequestParamsV2>(bdh);
            Assert.True(bdh.IsValid, bdh.ErrorMessage);
            // The ticker is upper-cased, and SALES_REV_TURN maps to the same id that
            // ReadFundamentalFieldId returns below.
            Assert.Equal(new[] { "IBM US EQUITY", "10001" }, new[] { bdh.SecurityTyped.Ticker, bdh.FieldId });

            var bdp = factory.GetRequestParams("[Book1]Sheet1!$C$2", data("C2"), reader);
            Assert.IsType<BdpRequestParams>(bdp);
            Assert.True(bdp.IsValid, bdp.ErrorMessage);

            foreach (var wrapped in new[] { "D2", "E2", "F2" })
            {
                var excelData = data(wrapped);
                // Insert turns "D2" into "D$2", so with the prefix the address becomes "$D$2".
                var embedded = factory.GetRequestParams("[Book1]Sheet1!$" + wrapped.Insert(1, "$"), excelData, reader);
                Assert.IsType<BdhRequestParamsV2>(embedded);
                // After the call, the first element of the data array holds the embedded BDH in
                // upper case, so GetRequestParams rewrites the array it is given.
                Assert.Equal("=" + Bdh.ToUpperInvariant(), excelData[0]);
                Assert.Equal("10001", embedded.FieldId);
            }

            // A cell holding a plain constant gets the base RequestParams type rather than a BDH
            // or BDP parser.
            Assert.IsType<RequestParams>(factory.GetRequestParams("[Book1]Sheet1!$B$5", data("B5"), reader));
        }

        [Fact]
        public void BdhRequestParamsTakeThePeriodFromADateOrAPeriodWithItsYear()
        {
            var excel = TestHost.Excel();
            // The closing parenthesis is left off so each cell can append its own options.
            const string dated = "=BDH(\"IBM US Equity\",\"SALES_REV_TURN\",\"2015-08-31\",\"2015-08-31\",\"Dtfmt=p\"";
            TestHost.Fill(excel, "B2", dated + ",\"Per=fq\")", 20813);
            TestHost.Fill(excel, "B3", dated + ")", 20813);
            TransparencyTool.ExcelEvaluatorDelegate evaluate = (book, sheet, name, asDate) => Convert.ToString(ExcelUtilVba.Evaluate(excel, book, sheet, name));
            var reader = new ReportReaderExcel(excel, 3, 1);
            Func<string, BdhRequestParams> fromSheet = cell =>
                new BdhRequestParams("[Book1]Sheet1!$" + cell.Insert(1, "$"), reader, ExcelUtilVba.GetActiveCellFormulaAndData(excel, "[Book1]Sheet1!" + cell), evaluate);

            // A date gives its year and, by its month, the formula's period: August is the third quarter.
            var byDate = fromSheet("B2");
            Assert.True(byDate.IsValid, byDate.ErrorMessage);
            Assert.Equal(new[] { "2015", TransparencyRequestUtils.GetServicePeriodCode("FQ3") }, new[] { byDate.FiscalYear, byDate.FiscalPeriod });
            // Without a period option there is no period to look up, and the request is refused.
            Assert.False(fromSheet("B3").IsValid);

            // Built from formula text and the cell's value, the year and period are read from the
            // "FQ32015" text instead of a date.
            var fromText = new BdhRequestParams("=BDH(\"IBM US Equity\",\"SALES_REV_TURN\",\"FQ32015\",\"FQ32015\")", "FQ32015");
            Assert.Equal(new[] { "2015", TransparencyRequestUtils.GetServicePeriodCode("FQ3") }, new[] { fromText.FiscalYear, fromText.FiscalPeriod });
        }

        [Fact]
        public void GetTransparencyUriLinksTheSourceDocument()
        {
            // "A;B" is split into documentId and sourceDocumentId, and the last argument "Y" adds
            // clo=Y after the "nested" flag.
            Assert.Equal("http://h/Render.do?type=doc&documentId=A&sourceDocumentId=B&fyear=2015&fperd=3000&nested&clo=Y&calcrtid=123",
                DataTransparencyFactory.GetTransparencyUri("http://h/Render.do?type=doc", "A;B", "2015", "3000", "123", "Y").OriginalString);
            // With a single id there is no sourceDocumentId, and an empty last argument leaves out
            // clo.
            Assert.Equal("http://h/R?t=d&documentId=A&fyear=2015&fperd=3000&nested&calcrtid=123",
                DataTransparencyFactory.GetTransparencyUri("http://h/R?t=d", "A", "2015", "3000", "123", "").OriginalString);
            // A document id of "0" yields no link at all.
            Assert.Null(DataTransparencyFactory.GetTransparencyUri("http://h/R?t=d", "0", "2015", "3000", "123", "Y"));
            // A base that is not an absolute URI throws rather than returning null.
            Assert.Throws<UriFormatException>(() => DataTransparencyFactory.GetTransparencyUri("no uri", "A", "2015", "3000", "123", "Y"));
        }

        [Fact]
        public void BdhArgumentsBecomeTheServicesPeriodCodeAndFieldId()
        {
            string fieldId;
            // Surrounding spaces, repeated spaces and lower case still match the SALES_REV_TURN
            // field.
            Assert.True(TransparencyRequestUtils.ReadFundamentalFieldId(" sales  rev turn ", out fieldId));
            Assert.Equal("10001", fieldId);
            Assert.False(TransparencyRequestUtils.ReadFundamentalFieldId("NO_SUCH_FIELD", out fieldId));
            Assert.Equal("1000", TransparencyRequestUtils.GetServicePeriodCode("FQ1"));
            Assert.Equal("25000", TransparencyRequestUtils.GetServicePeriodCode("AY"));
            // A null second argument yields an empty code instead of throwing.
            Assert.Equal("3025", TransparencyRequestUtils.ConvertToPeriodCode("Q3", "Restated"));
            Assert.Equal("", TransparencyRequestUtils.ConvertToPeriodCode("Q3", null));

            // A factory with all dependencies null can still parse a request from formula text,
            // the period option and the displayed value.
            var fromText = new DataTransparencyFactory(null, null, null).GetRequestParams(
                "=BDH(\"IBM US Equity\",\"IS_EPS\",\"FY2013\",\"FY2015\",\"Per=fy\",\"cols=2;rows=3\")", "FY", "1,234.5");
            Assert.True(fromText.IsValid, fromText.ErrorMessage);
            Assert.Equal(new[] { "10005", "Annual", "FISCAL_YEAR" }, new[] { fromText.FieldId, fromText.Periodicity, fromText.CalendarType });
            // The test fixes the offset at 2 for this year range and these options.
            Assert.Equal(2, fromText.OffsetFromCurrent);
        }

        [Fact]
        public void WorksheetRefreshReadsTheStackedReportsThenTheOnesBeside()
        {
            var excel = TestHost.Excel();
            // Each report: its header rows, a blank row, then its data; three blank rows or columns apart.
            foreach (var report in new[] { "A1 IBM 1042 A4:C5", "A9 MSFT 1043 A12:C12", "G1 AAPL 1044 G4:H4" })
            {
                var parts = report.Split(' ');
                var start = new ExcelAddress("[Book1]Sheet1!" + parts[0]);
                // The label sits at the anchor and its value one column to the right; the Template
                // row follows one row down.
                TestHost.Fill(excel, start.LocalAddress, "", "Security"); TestHost.Fill(excel, start.OffsetBy(1, 0).LocalAddress, "", parts[1] + " US Equity");
                TestHost.Fill(excel, start.OffsetBy(0, 1).LocalAddress, "", "Template"); TestHost.Fill(excel, start.OffsetBy(1, 1).LocalAddress, "", parts[2]);
                // Giving the data cells a calculated value lets the reader find where each
                // report's data lies.
                foreach (RangeClass cell in excel.get_Range(parts[3], null))
                    cell.SetCalculatedValue(1);
            }

            // The refresh is anchored at A1 with no cell data, so the request comes from scanning
            // the sheet.
            var refresh = new RequestParams(new ExcelAddress("[Book1]Sheet1!$A$1"), null, new ReportReaderExcel(excel, 3, 1));

            Assert.True(refresh.IsValid);
            // The expected order is the report at A1, the one stacked below it at A9, then the one
            // beside them at G1.
            Assert.Equal(new[] { "1042 IBM US Equity", "1043 MSFT US Equity", "1044 AAPL US Equity" },
                refresh.RefreshRequestParamsItems.ConvertAll(r => r.templateId + " " + r.security.Ticker));
            // The test expects Horizontal for this arrangement of stacked and side-by-side
            // reports.
            Assert.Equal(DataModel.FundamentalsLayoutOptionsModel.ReportDir.Horizontal, refresh.LayoutDirection);
        }
    }
}
