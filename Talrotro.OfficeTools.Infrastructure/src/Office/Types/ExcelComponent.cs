/*
 * Wraps one running Excel Application so that other code can follow the current cell, run VBA
 * macros and read cell details. The Application comes either from RunningTableUtil by an ID string
 * or from a container, and is held in a DisposableCOM wrapper that the helpers reuse. Selection
 * and sheet events, and the event-service callbacks, all funnel into UpdateExcelAddress. That
 * method stores a single-cell ExcelAddress, and the property change is republished through the
 * event service. Dependent and precedent lookups set EventsSuspended while they run, so the sheet
 * handlers leave the tracked address alone during that work.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using System.Windows.Threading;
using System.Text;
using System.Reflection;
using Talrotro.OfficeTools.Infrastructure.Services.Types;
using Talrotro.OfficeTools.Infrastructure.Services.Contracts;
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using Talrotro.OfficeTools.Infrastructure.Common.Contracts;
using Talrotro.OfficeTools.Infrastructure.Common.Extensions;
using Talrotro.OfficeTools.Infrastructure.Office.Contracts;
using Talrotro.Util;
using Talrotro.Util.Excel;

namespace Talrotro.OfficeTools.Infrastructure.Office.Types
{
  public sealed partial class ExcelComponent : NotifyPropertyChangedBase, IExcelComponent
  {
    #region constant fields and excel address letter array...

    /// <summary>
    /// application<code>Missing.Value</code> field...
    /// </summary>
    private static readonly object Missing = System.Reflection.Missing.Value;

    /// <summary>
    /// array collection of letters representing column numbers for cell address...
    /// </summary>
    private static readonly char[] Letters = new char[]
    { 'A', 'B', 'C', 'D', 'E',
      'F', 'G', 'H', 'I', 'J',
      'K', 'L', 'M', 'N', 'O',
      'P', 'Q', 'R', 'S', 'T',
      'U', 'V', 'W', 'X', 'Y',
      'Z' };

    #endregion

    #region private fields...
    /// <summary>
    /// Application field...
    /// </summary>
    private readonly Application _excel;

    /// <summary>
    /// Receives every notification this class publishes: property changes, workbook activation and
    /// workbook closing.
    /// </summary>
    private IEventService _eventService;
    /// <summary>
    /// The one wrapper around _excel that GetExcel hands out; Dispose disposes it, guarded by
    /// _isDisposed.
    /// </summary>
    private readonly DisposableCOM<Application> ExcelObj;


    /// <summary>
    /// Matches the 30 argument slots RunMacro passes to Application.Run; a call with more
    /// parameters is rejected before Excel is touched.
    /// </summary>
    public const Int32 MaxMacroParameters = 30;

    /// <summary>
    /// Returns the shared wrapper itself rather than a new one.
    /// </summary>
    private DisposableCOM<Application> GetExcel()
    {
      return ExcelObj;
    }

    private Int64 _cellActivateEventCount;
    private Int64 _sheetActivateEventCount;
    private Int32 _isSubscribedToWorkbookEvents;
    private Boolean _isDisposed;
    /// <summary>
    /// Backing field of ExcelAddress, and the fallback that ActiveAddress returns when Excel can't
    /// be asked.
    /// </summary>
    private ExcelAddress _excelAddress;
    /// <summary>
    /// Holds the address last built by the ActiveAddress getter, overwritten on each successful
    /// read.
    /// </summary>
    private ExcelAddress _activeAddress;
    #endregion private fields...

    #region internal fields...
    #endregion internal fields...

    #region public fields...
    #endregion public fields...

    #region protected fields...
    #endregion protected fields...

    #region constructors...
    /// <summary>
    /// constructor for OfficeTools...
    /// </summary>
    public ExcelComponent(IEventService eventService, String rotID)
    {
      _eventService = eventService;
      // Whatever property changed, the same "ExcelAddress" notification is published, so listeners
      // cannot tell which property it was from this event.
      this.PropertyChanged += (s, e) =>
      {
        _eventService.PublishEvent("PropertyChanged", "ExcelComponent", "ExcelAddress");
      };
      // The `as` cast leaves _excel null if the object found for the ID is not an Excel
      // Application.
      _excel = RunningTableUtil.GetObject(rotID) as Application;

      this.Initialize();

      // Created after Initialize, so the wrapper is in place before ExecuteExcel reads the
      // version, window handle and selection.
      this.ExcelObj = new DisposableCOM<Application>(_excel, false);
      // Seeds OfficeVersion, OfficeHandle and the tracked address from Excel's state at
      // construction time.
      this.ExecuteExcel();
    }

    /// <summary>
    /// Reads Excel's version, main window handle and current selection in one wrapped call; every
    /// failure is logged and the properties keep their defaults.
    /// </summary>
    private void ExecuteExcel()
    {
      using (var excelObj = this.GetExcel())
      {
        excelObj.Execute(excel =>
        {
          try
          {
            // Version is read late-bound and parsed with the invariant culture, so a string such
            // as "16.0" becomes 16.0 whatever the user's decimal separator is.
            this.OfficeVersion = Double.Parse(excel.GetType().InvokeMember("Version",
              BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.Instance | BindingFlags.GetProperty,
              null, excel, null, CultureInfo.CurrentUICulture).ToString(),
                                                 CultureInfo.InvariantCulture);
            this.OfficeHandle = new IntPtr(excel.Hwnd);

            // The cast to Range throws InvalidCastException when the selection is not a range, for
            // example a chart; the outer catch logs that case.
            using (var rangeObj = new DisposableCOM<Range>((Range)excel.GetType().InvokeMember("Selection",
                                                                           BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                                                             BindingFlags.Instance | BindingFlags.GetProperty,
                                                                           null, excel, null, CultureInfo.CurrentUICulture)))
            {
              try
              {
                rangeObj.Execute(range =>
                {
                  // Goes through UpdateExcelAddress, so a multi-cell selection is stored as a
                  // single cell.
                  UpdateExcelAddress(range.GetAddress());
                });
              }
              catch (System.FormatException ex)       // thrown when user selects non-range selection such as a filter button
              {
                ex.Log(System.Reflection.MethodInfo.GetCurrentMethod());
              }
            }
          }
          catch (Exception ex)
          {
            ex.Log(System.Reflection.MethodInfo.GetCurrentMethod());
          }
        });
      }
    }
    #endregion constructors...

    /// <summary>
    /// With a null container no service, Application or wrapper is assigned, and all three fields
    /// stay null.
    /// </summary>
    public ExcelComponent(IContainer container) : base(container)
    {
      if (container != null)
      {
        _eventService = container.Resolve<IEventService>();

        this.PropertyChanged += (s, e) =>
        {
          _eventService.PublishEvent("PropertyChanged", "ExcelComponent", "ExcelAddress");
        };
        _excel = container.Resolve<Application>();

        this.Initialize();

        this.ExcelObj = new DisposableCOM<Application>(_excel, false);
      }

      // Runs whether or not the container was given.
      this.ExecuteExcel();
    }

    #region destructor
    /// <summary>
    /// Dispose is guarded by _isDisposed, so finalization after an explicit Dispose does nothing
    /// more.
    /// </summary>
    ~ExcelComponent()
    {
      this.Dispose();
    }
    #endregion destructor

    #region delegates and events

    /// <summary>
    /// Cancel is never set, so the close always goes ahead; the handler only reports it.
    /// </summary>
    private void ExcelWorkbookBeforeClose(Workbook Wb, ref Boolean Cancel)
    {
      using (var wbkObj = new DisposableCOM<Workbooks>(_excel.Workbooks))
      {
        wbkObj.Execute(bks =>
        {
          // A count of 1 means the workbook being closed is the only one open, which is reported
          // as LastWorkbookClosing; otherwise WorkbookClosing is sent, each with the workbook's
          // name.
          if (bks.Count == 1)
          {
            _eventService.PublishEvent("LastWorkbookClosing", "ExcelComponent", Wb.Name);
          }
          else
          {
            _eventService.PublishEvent("WorkbookClosing", "ExcelComponent", Wb.Name);
          }
        });
      }
    }

    private void ExcelWorkbookActivate(Workbook Wb)
    {
      _eventService.PublishEvent("WorkbookActivated", "ExcelComponent", Wb.Name);
    }


    /// <summary>
    /// Re-reads Excel's Selection after a sheet switch, because the event passes only the sheet and
    /// not the selected range.
    /// </summary>
    private void Excel_SheetActivateEventHandler(Object Sh)
    {
      // While the dependent lookups hold EventsSuspended, sheet activations they cause don't move
      // the tracked address.
      if (this.EventsSuspended)
      {
        return;
      }
      using (var selection = new DisposableCOM<Range>((Range)_excel.GetType().InvokeMember("Selection",
                                                                         BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                                                           BindingFlags.Instance | BindingFlags.GetProperty,
                                                                           null, _excel, null, CultureInfo.CurrentUICulture)))
      {
        selection.Execute(rng =>
        {
          ExcelAddress address = rng.GetAddress();
          UpdateExcelAddress(address);
        });
      }
    }

    /// <summary>
    /// Unlike the sheet-activate handler, this uses the Target range Excel passes in instead of
    /// querying Selection.
    /// </summary>
    private void Excel_SheetSelectionChangeEventHandler(Object Sh, Range Target)
    {
      if (this.EventsSuspended)
      {
        return;
      }
      this.UpdateExcelAddress(Target.GetAddress());

    }

    /// <summary>
    /// The parameter must be a string address; any other type throws InvalidCastException here.
    /// </summary>
    private void OnSheetDeactivateEvent(Object parameter)
    {
      this.UpdateExcelAddress((String)parameter);
    }

    private void OnSheetSelectionChangeEvent(Object parameter)
    {
      this.UpdateExcelAddress((String)parameter);
    }

    /// <summary>
    /// Shutdown releases the Excel wrapper; Dispose is idempotent, so repeated shutdown events are
    /// harmless.
    /// </summary>
    private void OnShutdownEvent(Object parameter)
    {
      this.Dispose();
    }

    /// <summary>
    /// Any failure, including a non-range selection that breaks the Range cast, is swallowed, and
    /// the tracked address is left as it was.
    /// </summary>
    private void OnSelectionRefreshEvent(Object parameter)
    {
      try
      {
        using (var selection = new DisposableCOM<Range>((Range)_excel.GetType().InvokeMember("Selection",
                                                                           BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                                                             BindingFlags.Instance | BindingFlags.GetProperty,
                                                                           null, _excel, null, CultureInfo.CurrentUICulture)))
        {
          selection.Execute(new Action<Range>(this.UpdateAddressFromSelection));
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Excel's Run is late-bound and may fail if the macro is absent; such failures are ignored
    /// here.
    /// </summary>
    private void OnAssignHotkeysEvent(Object parameter)
    {
      try
      {
        // Because parameter is typed Object, the params array wraps it as one argument, even when
        // it is null.
        this.RunMacro("AssignPowerToolsHotkeys", parameter);
      }
      catch
      {
      }
    }
    #endregion delegates and events

    #region properties
    /// <summary>
    /// Set once by ExecuteExcel from Excel's Version string; stays 0 if that read fails.
    /// </summary>
    public Double OfficeVersion { get; private set; }
    public IntPtr OfficeHandle { get; private set; }
    /// <summary>
    /// Read from RegistrySettings on every access; nothing is cached here.
    /// </summary>
    public String OfficeToolsAssemblyPath
    {
      get { return RegistrySettings.CurrentPathName.Value; }
    }
    #endregion properties

    #region IConnectable Interface
    /// <summary>
    /// Idempotent: only the first call disposes the wrapper and sets _isDisposed.
    /// </summary>
    public void Dispose()
    {
      if (_isDisposed)
      {
        return;
      }

      if (this.ExcelObj != null)
      {
        this.ExcelObj.Dispose();
      }

      _isDisposed = true;
    }

    #endregion IConnectable Interface

    #region IExcelComponent Interface
    /// <summary>
    /// Parses the string into an ExcelAddress, then applies the same single-cell reduction as the
    /// overload below.
    /// </summary>
    public void UpdateExcelAddress(String strExcelAddress)
    {
      this.UpdateExcelAddress(new ExcelAddress(strExcelAddress, false));
    }

    /// <summary>
    /// Keeps book and sheet but rebuilds the cell from ColumnNum and RowNum, so a range selection
    /// becomes one cell whose start and end are the same.
    /// </summary>
    public void UpdateExcelAddress(ExcelAddress address)
    {
      // convert column number to display format such as "AZ" for 52
      String cellColumn = ExcelAddress.ColNumToDisplay(address.ColumnNum);

      // convert row number to display format
      String cellRow = ExcelAddress.RowNumToDisplay(address.RowNum);

      String sheetName = address.Sheet;
      String bookName = address.Book;

      // Goes through the property setter, so every call raises PropertyChanged and a publish, even
      // when the address is unchanged.
      ExcelAddress = new ExcelAddress(bookName, sheetName, cellColumn, cellRow, cellColumn, cellRow);
    }

    /// <summary>
    /// Run a macro
    /// </summary>
    /// <param name="name"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public Object RunMacro(string macroName, params Object[] parameters)
    {
      // A null array is accepted and means no arguments; only an array longer than 30 throws.
      if (parameters != null && parameters.Length > MaxMacroParameters)
      {
        throw new ArgumentException("Exceeded max parameter length: " + MaxMacroParameters);
      }

      // Always 30 slots, because Application.Run takes a fixed list of optional arguments; unused
      // ones carry Missing so Excel treats them as omitted.
      var macroParameters = new object[MaxMacroParameters];

      for (var i = 0; i < macroParameters.Length; i++)
      {
        // For RunMacro("M", a, b), slots 0 and 1 hold a and b and slots 2 to 29 hold Missing; a
        // null array makes all 30 slots Missing.
        macroParameters[i] = parameters != null && i < parameters.Length ? parameters[i] : Missing;
      }

      using (var excelObj = this.GetExcel())
      {
        return excelObj.Execute(excel =>
        {
          // C# evaluates arguments left to right, so the 30 i++ reads pass slots 0 to 29 in order.
          Int32 i = 0;
          try
          {
            return excel.Run(macroName, macroParameters[i++], macroParameters[i++],
                             macroParameters[i++],
                             macroParameters[i++], macroParameters[i++], macroParameters[i++],
                             macroParameters[i++], macroParameters[i++], macroParameters[i++],
                             macroParameters[i++], macroParameters[i++], macroParameters[i++],
                             macroParameters[i++], macroParameters[i++], macroParameters[i++],
                             macroParameters[i++], macroParameters[i++], macroParameters[i++],
                             macroParameters[i++], macroParameters[i++], macroParameters[i++],
                             macroParameters[i++], macroParameters[i++], macroParameters[i++],
                             macroParameters[i++], macroParameters[i++], macroParameters[i++],
                             macroParameters[i++], macroParameters[i++], macroParameters[i++]);
          }
          catch (Exception ex)
          {
            ex.Log(System.Reflection.MethodInfo.GetCurrentMethod());
            // A failing macro is logged and gives null, as in the Word and PowerPoint components, so
            // no caller takes its message for the macro's result.
            return null;
          }
        });
      }
    }

    public void SheetDeactivate(String excelAddress)
    {
      this.UpdateExcelAddress(excelAddress);
    }

    public void SheetSelectionChange(String excelAddress)
    {
      this.UpdateExcelAddress(excelAddress);
    }

    /// <summary>
    /// Only UpdateExcelAddress writes this, through the private setter that raises PropertyChanged.
    /// </summary>
    public ExcelAddress ExcelAddress
    {
      get { return _excelAddress; }
      private set
      {
        _excelAddress = value;
        OnPropertyChanged("ExcelAddress");
      }
    }

    /// <summary>
    /// Each read asks Excel for the active cell anew; with no Excel object, or on any exception, it
    /// falls back to the last tracked address.
    /// </summary>
    public ExcelAddress ActiveAddress
    {
      get
      {
        try
        {
          if (_excel != null)
          {
            // Also caches the result in _activeAddress.
            _activeAddress = new ExcelAddress(_excel.GetActiveCellAddress(), false);
            return _activeAddress;
          }
          else
          {
            return _excelAddress;
          }
        }
        catch
        {
          // Any failure of the live query is hidden from callers, which get the tracked address
          // instead.
          return _excelAddress;
        }
      }
    }

    /// <summary>
    /// Asks the workbook macro to resolve a name to an address string; the cast requires the macro
    /// to return a string or null.
    /// </summary>
    public ExcelAddress GetAddress(string namedRange)
    {
      var address = (string)this.RunMacro("xlRangeAddressForName", namedRange);

      // Null covers both an unknown name and a failed macro, since RunMacro returns null on
      // failure.
      if (String.IsNullOrEmpty(address))
      {
        return null;
      }
      return new ExcelAddress(address, false);
    }

    /// <summary>
    /// Returns the macro's string result, or null when the macro fails.
    /// </summary>
    public string TestForWorkbookRangeAndOpen(string address)
    {
      return (string)this.RunMacro(macroName: "xlTestForWorkbookRangeAndOpen", parameters: address);
    }

    /// <summary>
    /// The address must carry book, sheet and cell in the form ExcelAddress.ToString produces,
    /// because the macro receives only that string.
    /// </summary>
    public void SetActiveCell(ExcelAddress address)
    {
      if (address == null)
      {
        // With no address given, the active cell is used, its column letters made by MakePrefix.
        address = new ExcelAddress(_excel.ActiveWorkbook.Name, ((Worksheet)_excel.ActiveSheet).Name,
             MakePrefix(_excel.ActiveCell.Column - 1), _excel.ActiveCell.Row.ToString(), null, null);
      }
      // MakePrefix is zero-based, hence the Column - 1 above: Excel's column 3 becomes index 2,
      // which gives "C".
      this.RunMacro("xlCellSelect", address.ToString());
    }

    /// <summary>
    /// test if single cell has dependents..
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    public Int32 GetCellDependentsCount(ExcelAddress address)
    {
      // Stays 0 unless DirectDependents yields a range, so any failure along the way also gives 0.
      var count = 0;
      try
      {
        // Suppresses the sheet handlers for the whole lookup; the finally block clears the flag
        // even when the lookup throws.
        this.EventsSuspended = true;

        using (var sheetsObj = new DisposableCOM<Sheets>(_excel.Sheets))
        {
          sheetsObj.Execute(sheets =>
          {
            // The worksheet is found by the name in address.Sheet; an unknown name throws, which
            // the catch turns into a count of 0.
            using (var wsObj = new DisposableCOM<Worksheet>(sheets[address.Sheet] as Worksheet))
            {
              wsObj.Execute(ws =>
              {
                if (ws != null)
                {
                  // Column and Row are joined into an A1 reference, e.g. "B" and "7" give "B7",
                  // used as both corners so the range is one cell.
                  using (var cellObj = new DisposableCOM<Range>(ws.get_Range(address.Column + address.Row,
                                                                               address.Column + address.Row) as Range))
                  {
                    cellObj.Execute(range =>
                    {
                      if (range != null)
                      {
                        // DirectDependents is read late-bound; the resulting range may be a union
                        // of several areas.
                        using (var resultsObj = new DisposableCOM<Range>(range.GetType().InvokeMember("DirectDependents",
                                                                           BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                                                             BindingFlags.Instance | BindingFlags.GetProperty,
                                                                           null, range, null, CultureInfo.CurrentUICulture) as Range))
                        {
                          resultsObj.Execute(directDependents =>
                          {
                            if (directDependents != null)
                            {
                              // Range.Count counts cells across all areas, so dependents in B1:B3
                              // and D4 give 4.
                              count = directDependents.Count;
                            }
                          });
                        }
                      }
                    });
                  }
                }
              });
            }
          });
        }
      }
      catch (Exception ex)
      {
        // Failures are only written to the console; callers see nothing but the 0 count.
        Console.WriteLine(ex.Message);
      }
      finally
      {
        // Sets false rather than restoring an earlier value.
        this.EventsSuspended = false;
      }


      return count;
    }

    /// <summary>
    /// Checked by the sheet-activate and selection-change handlers; the dependent lookups set it
    /// while they run.
    /// </summary>
    public Boolean EventsSuspended { get; set; }

    /// <summary>
    /// Same cell lookup as GetCellDependentsCount, but each dependent cell becomes its own
    /// ExcelAddress, tagged with the input's book and sheet.
    /// </summary>
    public ExcelAddress[] GetCellDependents(ExcelAddress address)
    {
      var cells = new List<ExcelAddress>();

      using (var sheetsObj = new DisposableCOM<Sheets>(_excel.Sheets))
      {
        sheetsObj.Execute(sheets =>
        {
          using (var wsObj = new DisposableCOM<Worksheet>(sheets[address.Sheet] as Worksheet))
          {
            wsObj.Execute(ws =>
            {
              using (var cellObj = new DisposableCOM<Range>(ws.get_Range(address.Column + address.Row,
                                                                           address.Column + address.Row) as Range))
              {
                cellObj.Execute(range =>
                {
                  if (range != null)
                  {
                    try
                    {
                      this.EventsSuspended = true;

                      using (var resultsObj = new DisposableCOM<Range>(range.GetType().InvokeMember("DirectDependents",
                                                                         BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                                                           BindingFlags.Instance | BindingFlags.GetProperty,
                                                                         null, range, null, CultureInfo.CurrentUICulture) as Range))
                      {
                        resultsObj.Execute(directDependents =>
                        {
                          // GetCells splits a multi-area result into single cells.
                          IEnumerable<ExcelAddress> foundCells = this.GetCells(directDependents, address.Book, address.Sheet);
                          cells.AddRange(foundCells);
                        });
                      }
                    }
                    catch (Exception ex)
                    {
                      Console.WriteLine(ex.Message);
                    }
                    finally
                    {
                      this.EventsSuspended = false;
                    }
                  }
                });
              }
            });
          }
        });
      }
      return cells.ToArray();
    }

    /// <summary>
    /// Make prefix column letter
    /// </summary>
    /// <param name="cellColumn"></param>
    /// <returns></returns>
    public static String MakePrefix(Int32 cellColumn)
    {
      // cellColumn is a zero-based index and must not be negative: a negative value leaves a
      // negative remainder and indexes outside Letters.
      Int32 result = cellColumn / ExcelComponent.Letters.Length;
      Int32 remainder = cellColumn % ExcelComponent.Letters.Length;

      // Indices 0 to 25 give one letter, e.g. 0 gives "A" and 25 gives "Z".
      if (result == 0)
      {
        return new String(new char[] { ExcelComponent.Letters[cellColumn] });
      }

      // From 702 on (result 27) the letters before the last are those of result - 1: 702 gives
      // "AA" and "A", so "AAA".
      if (result > ExcelComponent.Letters.Length)
      {
        return MakePrefix(result - 1) + ExcelComponent.Letters[remainder];
      }

      // Indices 26 to 701 give two letters: 26 has result 1 and remainder 0, so "AA"; 51 gives
      // "AZ"; 701 has result 26 and remainder 25, so "ZZ".
      return String.Format("{0}{1}", ExcelComponent.Letters[result - 1], ExcelComponent.Letters[remainder]);
    }

    /// <summary>
    /// Uses the typed DirectPrecedents property and doesn't suspend events; a failed precedent
    /// lookup is written to the console and gives an empty array.
    /// </summary>
    public ExcelAddress[] GetCellPrecedents(ExcelAddress address)
    {
      var cells = new List<ExcelAddress>();

      using (var sheetsObj = new DisposableCOM<Sheets>(_excel.Sheets))
      {
        sheetsObj.Execute(sheets =>
        {
          using (var wsObj = new DisposableCOM<Worksheet>(sheets[address.Sheet] as Worksheet))
          {
            wsObj.Execute(ws =>
            {
              if (ws != null)
              {
                using (var cellObj = new DisposableCOM<Range>(ws.get_Range(address.Column + address.Row,
                                                             address.Column + address.Row) as Range))
                {
                  cellObj.Execute(range =>
                  {
                    if (range != null)
                    {
                      try
                      {
                        // Precedents are tagged with the input's book and sheet, the same way
                        // dependents are.
                        cells.AddRange(this.GetCells(range.DirectPrecedents, address.Book, address.Sheet));
                      }
                      catch (Exception ex)
                      {
                        Console.WriteLine(ex.Message);
                      }
                    }
                  });
                }
              }
            });
          }
        });
      }
      return cells.ToArray();
    }

    /// <summary>
    /// Turns any range, including a union of areas, into one single-cell address per cell; a null
    /// range gives an empty array.
    /// </summary>
    private IEnumerable<ExcelAddress> GetCells(Range range, String book, String sheet)
    {
      var cells = new List<ExcelAddress>();

      // range is a union range if there is more than one area in the range.
      if (range != null)
      {
        using (var areasObj = new DisposableCOM<Areas>(range.Areas))
        {
          areasObj.Execute(areas =>
          {
            // Areas is one-based; a plain rectangular range has exactly one area.
            for (var areaIdx = 1; areaIdx <= areas.Count; areaIdx++)
            {
              using (var areaObj = new DisposableCOM<Range>(areas[areaIdx]))
              {
                areaObj.Execute(area =>
                {
                  using (var rowsObj = new DisposableCOM<Range>(area.Rows))
                  {
                    using (var colsObj = new DisposableCOM<Range>(area.Columns))
                    {
                      rowsObj.Execute(rows =>
                      {
                        colsObj.Execute(cols =>
                        {
                          // Walks row by row and then across columns, so "A1:B2,D5" yields A1, B1,
                          // A2, B2, D5.
                          for (var rowIdx = 1; rowIdx <= rows.Count; rowIdx++)
                          {
                            for (var colIdx = 1; colIdx <= cols.Count; colIdx++)
                            {
                              // Indexes are relative to the area, so [1,1] is the area's top-left
                              // cell, not A1 of the sheet.
                              using (var cellObj = new DisposableCOM<Range>(area[rowIdx, colIdx] as Range))
                              {
                                cellObj.Execute(cellRange =>
                                {
                                  // The cell's one-based Column is turned into letters with
                                  // MakePrefix(Column - 1), and the end column and row are left
                                  // empty.
                                  var address = new ExcelAddress(book,
                                                           sheet,
                                                           ExcelComponent.MakePrefix(cellRange.Column - 1),
                                                           cellRange.Row.ToString(), 
						                               "", "");

                                  cells.Add(address);
                                });
                              }
                            }
                          }
                        });
                      });
                    }
                  }
                });
              }
            }
          });
        }
      }

      return cells.ToArray();
    }


    /// <summary>
    /// Finds dependents through the xlFindDependentsEx macro instead of DirectDependents, with
    /// screen updating off. The selection is saved first and put back afterwards, so the user's
    /// view ends where it started.
    /// </summary>
    public ExcelAddress[] GetCellDependentsEx(ExcelAddress address)
    {
      var cells = new List<ExcelAddress>();

      using (var sheetsObj = new DisposableCOM<Sheets>(_excel.Sheets))
      {
        sheetsObj.Execute(sheets =>
        {
          using (var wsObj = new DisposableCOM<Worksheet>(sheets[address.Sheet] as Worksheet))
          {
            wsObj.Execute(ws =>
            {
              using (var cellObj = new DisposableCOM<Range>(ws.get_Range(address.Column + address.Row,
                                                             address.Column + address.Row) as Range))
              {
                cellObj.Execute(range =>
                {
                  if (range != null)
                  {
                    try
                    {
                      this.EventsSuspended = true;

                      // Saved before the macro runs, so the original sheet and selection can be
                      // restored.
                      var currentRange = _excel.GetType().InvokeMember("Selection",
                                       BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty,
                                       null, _excel, null, CultureInfo.CurrentUICulture) as Range;

                      // Turning ScreenUpdating off hides any sheet switching while the macro runs;
                      // the finally block turns it back on.
                      _excel.GetType().InvokeMember("ScreenUpdating",
                                       BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                         BindingFlags.Instance | BindingFlags.SetProperty,
                                       null, _excel, new object[] { false }, CultureInfo.CurrentUICulture);
                      // The macro result must be a string array; any other result, or null from a
                      // failed macro, makes `as` give null and adds no cells.
                      cells.AddRange(this.GetCells(this.FindDependentsEx(range) as string[], address.Book, address.Sheet));


                      // The saved selection's own sheet is activated first, because Select works
                      // only on the active sheet.
                      currentRange.Worksheet.GetType().InvokeMember("Activate",
                                       BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                         BindingFlags.Instance | BindingFlags.InvokeMethod,
                                       null, currentRange.Worksheet, null, CultureInfo.CurrentUICulture);

                      currentRange.GetType().InvokeMember("Select",
                                       BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                         BindingFlags.Instance | BindingFlags.InvokeMethod,
                                       null, currentRange, null, CultureInfo.CurrentUICulture);
                    }
                    catch (Exception ex)
                    {
                      Console.WriteLine(ex.Message);
                    }
                    finally
                    {
                      // Runs even after a failure, so Excel is never left with screen updating off
                      // by this method.
                      _excel.GetType().InvokeMember("ScreenUpdating",
                                       BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                         BindingFlags.Instance | BindingFlags.SetProperty,
                                       null, _excel, new object[] { true }, CultureInfo.CurrentUICulture);
                      this.EventsSuspended = false;
                    }
                  }
                });
              }
            });
          }
        });
      }

      return cells.ToArray();
    }

    /// <summary>
    /// The book and sheet arguments are not applied; each string is parsed as a full address on its
    /// own.
    /// </summary>
    private IEnumerable<ExcelAddress> GetCells(String[] addresses, String book, String sheet)
    {
      var cells = new List<ExcelAddress>();

      if ((addresses != null))
      {
        foreach (var direct in addresses)
        {
          // A null array gives an empty result; each string gives one address, so duplicates are
          // kept.
          cells.Add(new ExcelAddress(direct, false));
        }
      }

      return cells.ToArray();
    }

    /// <summary>
    /// Hands the COM Range straight to the macro and returns its raw result, or null when the macro
    /// fails.
    /// </summary>
    public Object FindDependentsEx(Range range)
    {
      return this.RunMacro("xlFindDependentsEx", range);
    }


    /// <summary>
    /// Resolves the address through Application.get_Range and returns the formula in the user's
    /// locale.
    /// </summary>
    public String GetCellFormula(ExcelAddress address)
    {
      return Execute(address, range =>
      {
        // A multi-cell range returns a 2-D array from FormulaLocal, so it gives "" as a null range
        // does; a constant cell gives its value text.
        return (range != null && range.FormulaLocal != null &&
        range.FormulaLocal.GetType() != typeof(object[,]) ? range.FormulaLocal.ToString() : "");
      });
    }

    /// <summary>
    /// set cell name.. 
    /// </summary>
    /// <param name="address"></param>
    /// <param name="name"></param>
    /// <param name="applyToWorkbook"></param>
    /// <returns></returns>
    public Object SetCellName(ExcelAddress address, string name, Boolean applyToWorkbook)
    {
      // Only the name and the workbook-scope flag reach the macro; the result is the macro's, or
      // null if it fails.
      return this.RunMacro("SetSelectedRangeName", name, applyToWorkbook);
    }

    /// <summary>
    /// get cell name
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    public String GetCellName(ExcelAddress address)
    {
      // Returns the defined name attached to the range, or null.
      return Execute(address, range =>
      {
        try
        {
          // Reading Range.Name fails when no name refers to the range; the catch turns that into
          // null.
          using (var nameObj = new DisposableCOM<Name>(range.Name as Name))
          {
            return nameObj.Execute(name =>
            {
              return name == null ? null : name.Name;
            });
          }
        }
        catch
        {
          return null;
        }
      });
    }

    /// <summary>
    /// Only the comment text reaches the macro.
    /// </summary>
    public void SetCellComment(ExcelAddress address, string commentText)
    {
      this.RunMacro("CommentSelectedRange", commentText);
    }


    /// <summary>
    /// get cell comment..
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    public String GetCellComment2(ExcelAddress address)
    {
      // Stays empty if the macro throws before assigning; a non-string macro result makes `as`
      // give null, which is returned.
      String strResult = String.Empty;
      try
      {
        // The address is passed to the macro as the string from ToString(true, true).
        strResult = this.RunMacro("GetCellComment", address.ToString(true, true)) as string;

        if (!String.IsNullOrEmpty(strResult))
        {
          // Splitting on both characters turns each "\r\n" into an empty piece that the next loop
          // removes.
          char[] splitArray = new char[] { '\r', '\n' };
          List<string> arrayCommentLines = new List<String>(strResult.Split(splitArray));
          // Reshaping happens only for multi-line text; a single line is returned unchanged.
          if (arrayCommentLines.Count > 1)
          {
            for (int i = 0; i < arrayCommentLines.Count; i++)
            {
              // Drops blank and whitespace-only lines; i-- rechecks the same index after a removal
              // so adjacent blanks are all caught.
              if (arrayCommentLines[i].Trim().Length == 0)
              {
                arrayCommentLines.RemoveAt(i);
                i--;
              }
            }
            StringBuilder sb = new StringBuilder();
            // Starts at 1, dropping the first non-blank line. "Note:\r\nline one\r\n\r\nline two"
            // becomes "line one" + NewLine + "line two", and "text\r\n" becomes "".
            for (int i = 1; i < arrayCommentLines.Count; i++)
            {
              sb.Append(arrayCommentLines[i]);
              if (i + 1 < arrayCommentLines.Count)
              {
                sb.Append(Environment.NewLine);
              }
            }
            strResult = sb.ToString();
          }
        }
      }
      catch (Exception ex)
      {
        ex.Log(MethodInfo.GetCurrentMethod());
      }

      return strResult;
    }

    /// <summary>
    /// The address is not passed; the macro's result is cast to string, so it must return a string
    /// or null.
    /// </summary>
    public String GetCellComment(ExcelAddress address)
    {
      // use PowerTools comment macro...
      return (string)this.RunMacro("GetCommentSelectedRange");
    }

    /// <summary>
    /// Reads the late-bound Text property, i.e. the value as Excel displays it with its number
    /// format; a null range gives "".
    /// </summary>
    public String GetCellValue(ExcelAddress address)
    {
      return Execute(address, range =>
      {
        // For a multi-cell range Text is whatever Excel reports for the whole range, not a
        // per-cell list.
        return range != null
                 ? range.GetType().InvokeMember("Text",
                                                BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance |
                                                BindingFlags.GetProperty,
                                                null, range, null, CultureInfo.CurrentUICulture).ToString()
                 : "";
      });
    }


    /// <summary>
    /// Hands the live Application to the action synchronously, with no DisposableCOM wrapper, so
    /// the action must not keep the reference.
    /// </summary>
    public void RentOfficeApplicationInstance<OfficeApp_T>(Action<OfficeApp_T> action)
    {
      if (_excel == null)
      {
        throw new ArgumentNullException("_excel");
      }

      // Only Application is accepted as the type argument; anything else throws before the action
      // runs.
      if (typeof(OfficeApp_T) != typeof(Application))
      {
        throw new InvalidOperationException();
      }

      // The cast goes through object because a generic type parameter can't be cast straight from
      // Application.
      action.Invoke((OfficeApp_T)(object)(_excel));
    }
    #endregion IExcelComponent Interface

    #region helpers

    /// <summary>
    /// retreive sheet object via sheet name
    /// </summary>
    /// <param name="excel"></param>
    /// <param name="sheetName"></param>
    /// <returns></returns>
    private DisposableCOM<Worksheet> GetSheet(DisposableCOM<Application> excelObj, String sheetName)
    {
      // Finds a worksheet by exact name with a linear scan and returns it wrapped; with no match,
      // or a chart sheet of that name, the wrapper holds null.
      return excelObj.Execute(excel =>
      {
        Worksheet retVal = null;

        // The Sheets collection is a separate COM object, released once the scan ends.
        var sheets = excel.Sheets;
        for (var i = 1; i <= sheets.Count; i++)
        {
          // Sheets is one-based. Non-matching items are released as the loop passes them, while
          // the matching worksheet is kept for the returned wrapper; with no match it wraps null.
          var wsObj = sheets.get_Item(i);
          retVal = wsObj as Worksheet;
          if ((retVal != null) && (retVal.Name == sheetName))
          {
            break;
          }
          Extensions.Release(wsObj);
          retVal = null;
        }
        // Released on both paths: after a match via break, or after the loop runs out.
        Extensions.Release(sheets);
        return new DisposableCOM<Worksheet>(retVal);
      });
    }

    /// <summary>
    /// Get range object based on address
    /// </summary>
    /// <param name="excel"></param>
    /// <param name="address"></param>
    /// <returns></returns>
    private DisposableCOM<Range> GetRange(ExcelAddress address)
    {
      using (var excelObj = this.GetExcel())
      {
        return excelObj.Execute(excel =>
        {
          // The address string must be complete enough for Application.get_Range to resolve; a
          // null Application gives a wrapper of null.
          return new DisposableCOM<Range>(excel == null ? null : excel.get_Range(address.ToString(), ExcelComponent.Missing));
        });
      }
    }

    /// <summary>
    /// Get range object based on address
    /// </summary>
    /// <param name="sheet"></param>
    /// <param name="address"></param>
    /// <returns></returns>
    private DisposableCOM<Range> GetRange(ExcelAddress address, DisposableCOM<Worksheet> sheetObj)
    {
      // Resolves the address relative to the given sheet; a null sheet gives a wrapper of null.
      return sheetObj.Execute(sheet =>
      {
        return new DisposableCOM<Range>(sheet == null ? null : sheet.get_Range(address.ToString(), ExcelComponent.Missing));
      });
    }

    /// <summary>
    /// Execute action
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="address"></param>
    /// <param name="executeHandler"></param>
    /// <returns></returns>
    private T Execute<T>(ExcelAddress address, Func<Range, T> executeHandler)
    {
      // retVal stays default(T) unless the handler runs, e.g. null for the string readers.
      T retVal = default(T);

      Execute(address, range =>
      {
        retVal = executeHandler(range);
      });

      return retVal;
    }

    /// <summary>
    /// Execute action
    /// </summary>
    /// <param name="sheet"></param>
    /// <param name="address"></param>
    /// <param name="executeHandler"></param>
    private void Execute(ExcelAddress address, Action<Range> executeHandler)
    {
      // The range wrapper is disposed after the handler returns, so the handler must not keep the
      // Range.
      using (var rangeObj = GetRange(address))
      {
        rangeObj.Execute(executeHandler);
      }
    }

    /// <summary>
    /// Execute action
    /// </summary>
    /// <param name="address"></param>
    /// <param name="executeHandler"></param>
    private void Execute(ExcelAddress address, Action<Worksheet, Range> executeHandler)
    {
      // Looks up the sheet by name first, then resolves the address on that sheet, and passes both
      // to the handler.
      using (var excelObj = this.GetExcel())
      {
        // A missing sheet gives a wrapper of null, and GetRange then also wraps null, so the
        // handler may see null for both.
        using (var sheetObj = this.GetSheet(excelObj, address.Sheet))
        {
          sheetObj.Execute(sheet =>
          {
            using (var rangeObj = this.GetRange(address, sheetObj))
            {
              rangeObj.Execute(range =>
              {
                executeHandler(sheet, range);
              });
            }
          });
        }
      }
    }

    /// <summary>
    /// Execute action
    /// </summary>
    /// <param name="sheet"></param>
    /// <param name="address"></param>
    /// <param name="executeHandler"></param>
    private void Execute(ExcelAddress address, Action<Application, Worksheet, Range> executeHandler)
    {
      // Same as the two-argument overload, with the Application also passed to the handler, taken
      // from inside the wrapper's Execute.
      using (var excelObj = this.GetExcel())
      {
        excelObj.Execute(excel =>
        {
          using (var sheetObj = this.GetSheet(excelObj, address.Sheet))
          {
            sheetObj.Execute(sheet =>
            {
              using (var rangeObj = this.GetRange(address, sheetObj))
              {
                rangeObj.Execute(range =>
                {
                  executeHandler(excel, sheet, range);
                });
              }
            });
          }
        });
      }
    }

    #endregion helpers
  }
}
