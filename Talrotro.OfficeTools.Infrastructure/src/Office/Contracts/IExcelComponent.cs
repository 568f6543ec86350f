/*
 * Excel-specific Office component contract that works on ExcelAddress values. It covers reading
 * and naming cells, reading and writing comments, finding dependents and precedents, the current
 * and active addresses, and suspending events. Bootstrapper's IOfficeComponent delegate checks for
 * this component before the PowerPoint and Word ones.
 */
using Talrotro.Util;

namespace Talrotro.OfficeTools.Infrastructure.Office.Contracts
{
    public interface IExcelComponent : IOfficeComponent
    {
        ExcelAddress GetAddress(string namedRange);
        string GetCellValue(ExcelAddress address);
        string GetCellFormula(ExcelAddress address);
        void SetActiveCell(ExcelAddress address);
        object SetCellName(ExcelAddress address, string name, bool applyToWorkbook); 
        string GetCellName(ExcelAddress address);
        void SetCellComment(ExcelAddress address, string comment);
        string GetCellComment(ExcelAddress address);
        string GetCellComment2(ExcelAddress address);
        ExcelAddress[] GetCellDependents(ExcelAddress address);
        ExcelAddress[] GetCellDependentsEx(ExcelAddress address);
        int GetCellDependentsCount(ExcelAddress address);
        ExcelAddress[] GetCellPrecedents(ExcelAddress address);        
        ExcelAddress ExcelAddress { get; }
        ExcelAddress ActiveAddress { get; }
        bool EventsSuspended { get; set; }
        string TestForWorkbookRangeAndOpen(string address);
        void DesubscribeExcelWorkbookEvents();

    }
}
