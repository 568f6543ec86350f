using System;
using System.Runtime.InteropServices;
using Talrotro.Util.Excel;
using Talrotro.Util.Threading;

namespace Talrotro.Util
{
    /// <summary>
    /// Reads the cells of a report, on any book and sheet.
    /// </summary>
    public interface IReportReader
    {
        /// <summary>The cell's displayed text; "" for an empty cell or one that does not exist.</summary>
        string ReadReport(ExcelAddress address);

        /// <summary>The block of filled cells around the cell, as Excel's CurrentRegion.</summary>
        ExcelAddress GetCurrentRegion(ExcelAddress address);
    }

    /// <summary>
    /// Reads a report through an Excel instance, retrying while Excel is busy and rejects the call.
    /// </summary>
    public class ReportReaderExcel : IReportReader
    {
        private const int XL_E_NOT_FOUND = unchecked((int)0x800A03EC);

        private readonly Microsoft.Office.Interop.Excel.Application _app;
        private readonly CommandRepeat _repeat;

        public ReportReaderExcel(Microsoft.Office.Interop.Excel.Application app, int retryLimit, int retryIntervalMs)
        {
            _app = app;
            _repeat = new CommandRepeat(this, retryLimit, CommandVBA.RetryAfterException, retryIntervalMs);
        }

        public string ReadReport(ExcelAddress address)
        {
            return _repeat.Execute(() =>
            {
                try
                {
                    return Convert.ToString(_app.get_Range(address.ToString(), Type.Missing).Text) ?? "";
                }
                catch (COMException ex) when (ex.ErrorCode == XL_E_NOT_FOUND)
                {
                    return "";
                }
            });
        }

        public ExcelAddress GetCurrentRegion(ExcelAddress address)
        {
            return _repeat.Execute(() => _app.get_Range(address.ToString(), Type.Missing).CurrentRegion.GetAddress());
        }
    }
}
