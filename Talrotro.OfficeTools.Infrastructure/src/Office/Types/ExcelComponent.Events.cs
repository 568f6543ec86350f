using System;
using System.Threading;
using Microsoft.Office.Interop.Excel;
using Talrotro.Util.Excel;

namespace Talrotro.OfficeTools.Infrastructure.Office.Types
{
  public sealed partial class ExcelComponent
  {
    /// <summary>
    /// Wires Excel's application events and the add-in's events to their handlers, once.
    /// </summary>
    private void Initialize()
    {
      // Only the call that moves the flag from 0 to 1 wires the handlers, so repeated or
      // concurrent calls never subscribe twice.
      if (Interlocked.CompareExchange(ref _isSubscribedToWorkbookEvents, 1, 0) != 0)
      {
        return;
      }

      // With no application, only the event service subscriptions are made.
      if (_excel != null)
      {
        _excel.WorkbookBeforeClose += this.ExcelWorkbookBeforeClose;
        _excel.WorkbookActivate += this.ExcelWorkbookActivate;
        _excel.SheetActivate += this.Excel_SheetActivateEventHandler;
        _excel.SheetSelectionChange += this.Excel_SheetSelectionChangeEventHandler;
      }

      // Subscribed with no source, so the events reach the component from whichever source publishes them.
      _eventService.Subscribe("SheetDeactivate", null, this.OnSheetDeactivateEvent);
      _eventService.Subscribe("SheetSelectionChange", null, this.OnSheetSelectionChangeEvent);
      _eventService.Subscribe("Shutdown", null, this.OnShutdownEvent);
      _eventService.Subscribe("SelectionRefresh", null, this.OnSelectionRefreshEvent);
      _eventService.Subscribe("AssignHotkeys", null, this.OnAssignHotkeysEvent);
    }

    private void UpdateAddressFromSelection(Range range)
    {
      this.UpdateExcelAddress(range.GetAddress());
    }

    public void DesubscribeExcelWorkbookEvents()
    {
      // Only the call that moves the flag from 1 back to 0 unwires, and after that Initialize can
      // wire again.
      if (Interlocked.CompareExchange(ref _isSubscribedToWorkbookEvents, 0, 1) != 1)
      {
        return;
      }

      if (_excel != null)
      {
        _excel.WorkbookBeforeClose -= this.ExcelWorkbookBeforeClose;
        _excel.WorkbookActivate -= this.ExcelWorkbookActivate;
        _excel.SheetActivate -= this.Excel_SheetActivateEventHandler;
        _excel.SheetSelectionChange -= this.Excel_SheetSelectionChangeEventHandler;
      }

      // Each call names the same event, null source and handler as its Subscribe in Initialize.
      _eventService.Unsubscribe("SheetDeactivate", null, this.OnSheetDeactivateEvent);
      _eventService.Unsubscribe("SheetSelectionChange", null, this.OnSheetSelectionChangeEvent);
      _eventService.Unsubscribe("Shutdown", null, this.OnShutdownEvent);
      _eventService.Unsubscribe("SelectionRefresh", null, this.OnSelectionRefreshEvent);
      _eventService.Unsubscribe("AssignHotkeys", null, this.OnAssignHotkeysEvent);
    }
  }
}
