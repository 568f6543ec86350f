/*
 * Gathers the parameters for a transparency data request from a worksheet, either for one report
 * cell or for every report on a sheet being refreshed. The cell constructor reads a marker in the
 * same cell on a companion "_m" sheet. The marker's template id and column and row offsets locate
 * the field id, fiscal year, fiscal period and the report's header parameters. Its readers depend
 * on values that earlier readers set. The refresh constructor walks report blocks down and then
 * across, collecting one RefreshRequestParams per block. Each reader records errorMessage and
 * returns false on failure, and IsValid is true only when all of its constructor's readers
 * succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.OfficeTools.DataModel;
using Talrotro.Util;
using Talrotro.Util.Api.DataTypes;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Column and row counts of a BDH result; two values are equal when both counts match.
    /// </summary>
    public struct BdhDimension
    {
        public int Columns;
        public int Rows;

        /// <summary>
        /// Any object that is not a BdhDimension, null included, compares unequal; otherwise the
        /// boxed value is unboxed and compared field by field.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is BdhDimension))
            {
                return false;
            }
            BdhDimension dimensionObj = (BdhDimension)obj;
            return (this.Columns == dimensionObj.Columns && this.Rows == dimensionObj.Rows);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Filled entirely in its constructors and read through properties afterwards, apart from the
    /// three fiscal setters.
    /// </summary>
    public class RequestParams : IRequestParams
    {
        public RequestParams(string address, IReportReader reader)
        {
            // Each instance gets a fresh GUID string as its correlation id.
            correlationId = Guid.NewGuid().ToString();
            this.address = address;
            this.currentAddress = new ExcelAddress(this.address, false);
            // The lookup cell keeps the book, columns and rows of the report cell but sits on the
            // sheet named with "_m" appended, so Sheet1 becomes Sheet1_m.
            this.lookupAddress = new ExcelAddress(currentAddress.Book, currentAddress.Sheet + "_m", currentAddress.Column, currentAddress.Row, currentAddress.Column2, currentAddress.Row2);
            this.reader = reader;

            // The || chain stops at the first reader that fails, leaving valid false and
            // errorMessage from that reader. ReadTemplateId sets col and row for every later
            // offset. ReadFundamentalsParams sets calendarType for ReadFiscalPeriod.
            // ReadFiscalYear sets the year that ReadFiscalPeriod puts into the dates.
            if (!ReadCurrentCellValue()
                || !ReadTemplateId()
                || !ReadFieldId()
                || !ReadFundamentalsParams()
                || !ReadFiscalYear()
                || !ReadFiscalPeriod()
                )
                return;

            this.valid = true;
        }

        /// <summary>
        /// For FA Based worksheet refresh
        /// </summary>
        /// <param name="currentAddress"></param>
        /// <param name="lookupAddress"></param>
        /// <param name="reader"></param>
        public RequestParams(ExcelAddress currentAddress, ExcelAddress lookupAddress, IReportReader reader)
        {
            // Reads a whole sheet of reports instead of one cell; currentAddress is where the
            // first report starts, and lookupAddress is only handed back by Address.
            correlationId = Guid.NewGuid().ToString();

            this.lookupAddress = lookupAddress;
            this.currentAddress = currentAddress;
            this.address = currentAddress.ToString();
            this.reader = reader;

            // With a single reader here, IsValid depends on ReadFundamentalsWorksheetData alone.
            if (!ReadFundamentalsWorksheetData()
                )
                return;

            this.valid = true;
        }

        /// <summary>
        /// Returns the marker cell on the "_m" sheet, not the report cell.
        /// </summary>
        public ExcelAddress Address { get { return lookupAddress; } }

        public bool IsValid { get { return valid; } }
        public int TemplateId { get { return templateId; } }
        public string FieldId { get { return fieldId; } }

        public string FiscalYear { get { return fiscalYear; } set { fiscalYear = value; } }
        // The service hands back the period's name; it is kept as its code, as ReadFiscalPeriod
        // and the BDH and BDP requests keep it.
        public string FiscalPeriod { get { return fiscalPeriod; } set { fiscalPeriod = TransparencyRequestUtils.ConvertToPeriodCode(value, FilingStatus); } }
        /// <summary>
        /// Holds the period text as read from the cell, before any conversion to a service code.
        /// </summary>
        public string FiscalPeriodRaw { get { return fiscalPeriodRaw; } set { fiscalPeriodRaw = value; } }

        public Security SecurityTyped { get { return security; } }
        public string TemplateLevel { get { return templateLevel.ToString(); } }
        public string FilingStatus { get { return filingStatus.ToString(); } }
        /// <summary>
        /// None becomes an empty string; any other level is its enum name.
        /// </summary>
        public string Consolidation
        {
            get
            {
                if (consolidation == FAConsolidationLevelEnum.None)
                    return string.Empty;
                return consolidation.ToString();
            }
        }
        public string Currency { get { return currency; } }
        public string ErrorMessage { get { return errorMessage; } }

        /// <summary>
        /// The expected value is formatted before the empty check, so _expectedValue is assigned
        /// even when the read fails. A null or empty cell is the only failure here.
        /// </summary>
        private bool ReadCurrentCellValue()
        {
            bool success = false;
            string val = reader.ReadReport(currentAddress);
            TransparencyRequestUtils.FormatExpectedValue(val, out _expectedValue);
            if (string.IsNullOrEmpty(val))
            {
                errorMessage = "Source data is empty at " + currentAddress?.ToString();
            }
            else
            {
                success = true;
            }

            return success;

        }


        /// <summary>
        /// Parses the marker as template id, column offset and row offset separated by '|';
        /// "12|3|5" gives templateId 12, col 3 and row 5. Extra tokens are ignored, and fewer than
        /// three fail.
        /// </summary>
        private bool ReadTemplateId()
        {
            bool success = false;
            string val = reader.ReadReport(lookupAddress);

            string[] tokens = val.Split('|');
            if (tokens.Length < 3)
            {
                errorMessage = "Invalid transparency marker information '" + val + "' at " + address;
            }
            else
            {
                try
                {
                    this.templateId = Int32.Parse(tokens[0]);
                    this.col = Int32.Parse(tokens[1]);
                    this.row = Int32.Parse(tokens[2]);
                    success = true;
                }
                catch (FormatException e)
                {
                    errorMessage = "Invalid transparency marker information (format) '" + val + "' at " + address + " " + e.Message;
                }
            }

            return success;
        }

        /// <summary>
        /// The field id sits col columns left of the marker, in the marker's row; only the text
        /// before the first hyphen is kept.
        /// </summary>
        private bool ReadFieldId()
        {
            bool success = false;
            ExcelAddress fieldIdAddress = null;
            try
            {
                fieldIdAddress = lookupAddress.OffsetBy(-col, 0);
                this.fieldId = reader.ReadReport(fieldIdAddress);
                //BQL fields comes back as FUNDAMENTALS_LEVEL1|FUNDAMENTALS_FIELD1-MNEMONIC. We need to return just FUNDAMENTALS_FIELD
                if (fieldId.Contains("-"))
                {
                    int pos = fieldId.IndexOf("-");
                    fieldId = fieldId.Substring(0, pos);
                }
                success = true;
            }
            catch (Exception e)
            {
                errorMessage = "Invalid field id at " + fieldIdAddress;
            }

            return success;
        }
        /// <summary>
        /// The period cell is row - 1 rows above the marker, one row below the fiscal year cell;
        /// with row 5 the year is read 5 rows up and the period 4 rows up.
        /// </summary>
        private bool ReadFiscalPeriod()
        {
            bool success = false;

            ExcelAddress fiscalPeriodAddress = null;

            try
            {
                fiscalPeriodAddress = lookupAddress.OffsetBy(0, -row + 1);
                this.fiscalPeriod = reader.ReadReport(fiscalPeriodAddress);
                this.fiscalPeriodRaw = this.fiscalPeriod;

                int value = -1;
                // A numeric period is taken as a service code already. Other text is prefixed with
                // the first letter of the calendar type's enum name and then converted, so
                // ReadFundamentalsParams must have run first.
                if (!int.TryParse(fiscalPeriod, out value))
                {
                    fiscalPeriod = TransparencyRequestUtils.GetServicePeriodCode(string.Format("{0}{1}", calendarType.ToString().First(), fiscalPeriod));
                }
                // When no parameters match the code, periodicity, calendar type and dates stay
                // null, but the read still succeeds.
                TransparencyDataParameters periodParameters = TransparencyRequestUtils.GetTransparencyParametersByCode(fiscalPeriod);

                if (periodParameters != null)
                {
                    // The table names the calendar Fiscal, Calendar or Actual; the service takes the
                    // calendar types that BdhRequestParamsV2 sends for the F, C and A codes.
                    this.stringCalendarType = (periodParameters.CalendarType == "Calendar" ? eqfdmsrv.CalendarTypeXSD.CALENDAR_YEAR
                        : periodParameters.CalendarType == "Actual" ? eqfdmsrv.CalendarTypeXSD.ANNUAL_YEAR : eqfdmsrv.CalendarTypeXSD.FISCAL_YEAR).ToString();
                    this.periodicity = periodParameters.Periodicity;
                    // Start and end date are the same string: the period text, a space, then the
                    // fiscal year.
                    string period = string.Format("{0} {1}", periodParameters.PeriodString, this.fiscalYear);
                    this.startDate = period;  
                    this.endDate = period; 
                }
                success = true;
            }
            catch (Exception e)
            {
                errorMessage = "Invalid fiscal period at " + fiscalPeriodAddress;
            }
            return success;
        }
        
        
        /// <summary>
        /// The fiscal year cell is row rows straight above the marker.
        /// </summary>
        private bool ReadFiscalYear()
        {
            bool success = false;

            ExcelAddress fiscalYearAddress = null;

            try
            {
                fiscalYearAddress = lookupAddress.OffsetBy(0, -row);
                this.fiscalYear = reader.ReadReport(fiscalYearAddress);
                success = true;
            }
            catch (Exception e)
            {
                errorMessage = "Invalid fiscal year at " + fiscalYearAddress;
            }
            return success;
        }

        /// <summary>
        /// Finds the top of the report's header block and reads its parameters. The cell at (-col,
        /// -row - 1) from the marker, one above the fiscal year, holds the header height. With col
        /// 2, row 5 and a value of 3, the read is at (-2, -6) and the start moves to (-2, -8). That
        /// offset is applied to the report cell, whose position matches the marker's.
        /// </summary>
        private bool ReadFundamentalsParams()
        {
            bool success = false;
            ExcelAddress fundamentalsOffsetAddress = null;

            ExcelAddress dataStartAddress = null;
            try
            {
                Offset datStartOffset = new Offset(-col, -row - 1);

                 fundamentalsOffsetAddress = lookupAddress.OffsetBy(datStartOffset.col, datStartOffset.row);
                 string fundamentalsOffset = reader.ReadReport(fundamentalsOffsetAddress);
                 datStartOffset = datStartOffset.Add(0, -int.Parse(fundamentalsOffset) + 1);
                 dataStartAddress = currentAddress.OffsetBy(datStartOffset.col, datStartOffset.row);
                 // The cell below the data start decides which row type the factory builds, and
                 // that row type drives how the parameters reader reads the header. A non-numeric
                 // header height or any failure here is reported as invalid fundamentals params.
                 IFundamentalsRow fundamentalsRow = FundamentalsRowFactory.GetFundamentalsRow(reader.ReadReport(dataStartAddress.OffsetBy(0, 1)));
                 FundamentalsParametersReader fundamentalsParamReader = new FundamentalsParametersReader(dataStartAddress, reader, fundamentalsRow);
                this.security = fundamentalsParamReader.SecurityTyped;
                this.templateLevel = fundamentalsParamReader.TemplateLevel;
                this.filingStatus = fundamentalsParamReader.FilingStatus;
                this.consolidation = fundamentalsParamReader.ConsolidateLevel;
                this.currency = fundamentalsParamReader.Currency;
                this.calendarType = fundamentalsParamReader.CalendarType;
                this.displayOrder = fundamentalsParamReader.DisplayOrder;
                this.periodicityEnum = fundamentalsParamReader.Periodicity;

                success = true;
            }
            catch (Exception e)
            {
                errorMessage = "Invalid fundamentals params at " + fundamentalsOffsetAddress;
            }
            return success;
        }



        /// <summary>
        /// Scans reports downward from currentAddress, then rightward from beside the first report,
        /// adding one RefreshRequestParams per report read. Each scan stops at the first exception
        /// its loop body throws.
        /// </summary>
        private bool ReadFundamentalsWorksheetData()
        {
            bool verticalSuccess = true;
            bool horizontalSuccess = true;
            bool generalStatus = false;

            FundamentalsParametersReader fundHelper = null;
            selectedFundamentalsTemplates = new List<SelectedFundamentalsTemplate>();
            refreshRequestParamsItems = new List<RefreshRequestParams>();
            templateIds = new List<int>();
            securityList = new SecurityList(new Security[0]);

            try
            {
                ExcelAddress startingAddress = currentAddress;
                ExcelAddress hrzRptsStartingAddress = null, hrzRptsEndingAddress = null;

                SelectedFundamentalsTemplate selectedFundamentalsTemplate = null;
                string currency = string.Empty;
                // Stays true unless the horizontal scan reads at least one report.
                isVertical = true;
                IFundamentalsRow fundamentalsRow = null;
                while (verticalSuccess)
                {
                    try
                    {
                        var fundamentalsTemplate = new FundamentalsTemplate();
                        // The row below the report's start cell picks the row type used to read
                        // that report's header.
                        fundamentalsRow = FundamentalsRowFactory.GetFundamentalsRow(reader.ReadReport(startingAddress.OffsetBy(0, 1)));
                        fundHelper = new FundamentalsParametersReader(startingAddress, reader, fundamentalsRow);

                        fundamentalsTemplate.Id = fundHelper.TemplateId;
                        fundamentalsTemplate.Name = fundamentalsTemplate.Id.ToString();
                        selectedFundamentalsTemplate = new SelectedFundamentalsTemplate(fundamentalsTemplate,fundHelper.TemplateLevel);
                        // A currency of "#N/A Sec" is stored as USD; any other currency is kept as
                        // read.
                        if (fundHelper.Currency.Trim() == ERROR_SECURITY)
                           currency = "USD";
                        else
                           currency = fundHelper.Currency;
                        // Dates, date range and scaling factor are taken from the report's header
                        // as read by the parameters reader.
                        refreshRequestParamsItems.Add(new RefreshRequestParams(selectedFundamentalsTemplate, fundHelper.SecurityTyped, fundHelper.CalendarType,
                          fundHelper.Periodicity,
                          fundHelper.ConsolidateLevel,
                          currency, fundHelper.DisplayOrder, fundHelper.FilingStatus, fundHelper.TemplateLevel, fundHelper.TemplateId,
                          fundHelper.DateRange, fundHelper.StartDate, fundHelper.EndDate, fundHelper.ScalingFactor));
                        // Moves down by the header height onto the report body, so the region is
                        // taken from the body's first row.
                        startingAddress = startingAddress.OffsetBy(0, fundHelper.FundamentalsOffset);

                        ExcelAddress reportRegion = reader.GetCurrentRegion(startingAddress);
                        // The horizontal scan always starts beside the first vertical report only,
                        // its width plus the gap along. Error reports leave one more blank column (4)
                        // than normal ones (3).
                        if (hrzRptsStartingAddress == null)
                        {
                            if (fundHelper.IsErrorReport)
                                hrzRptsStartingAddress = startingAddress.OffsetBy(reportRegion.Column2Num + 1 - reportRegion.ColumnNum + ERROR_REPORT_SPACE, -fundHelper.FundamentalsOffset);
                            else
                                hrzRptsStartingAddress = startingAddress.OffsetBy(reportRegion.Column2Num + 1 - reportRegion.ColumnNum + REPORT_SPACE, -fundHelper.FundamentalsOffset);

                        }
                        // rowDiff is the region's height minus one. A body in rows 10 to 29 gives
                        // 19, so the next start is 19 + 1 + 3 = 23 rows down at row 33, leaving
                        // rows 30 to 32 blank. The downward gap is REPORT_SPACE even after an
                        // error report.
                        int rowDiff = reportRegion.Row2Num + 1 - (reportRegion.RowNum + 1);

                        startingAddress = startingAddress.OffsetBy(0, rowDiff + 1 + REPORT_SPACE);
                    }
                    catch { verticalSuccess = false; }
                    
                }
                // The horizontal scan starts from the cell fixed beside the first vertical report;
                // the vertical loop's last position is dropped.
                startingAddress = hrzRptsStartingAddress;
                while (horizontalSuccess)
                {
                    try
                    {
                        fundamentalsRow = FundamentalsRowFactory.GetFundamentalsRow(reader.ReadReport(startingAddress.OffsetBy(0, 1)));
                        fundHelper = new FundamentalsParametersReader(startingAddress, reader, fundamentalsRow);
                        FundamentalsTemplate fundamentalsTemplate = new FundamentalsTemplate();
                        fundamentalsTemplate.Id = fundHelper.TemplateId;
                        fundamentalsTemplate.Name = fundamentalsTemplate.Id.ToString();

                        selectedFundamentalsTemplate = new SelectedFundamentalsTemplate(fundamentalsTemplate,fundHelper.TemplateLevel);

                        if (fundHelper.Currency.Trim() == ERROR_SECURITY)
                            currency = "USD";
                        else
                            currency = fundHelper.Currency;
                        refreshRequestParamsItems.Add(new RefreshRequestParams(selectedFundamentalsTemplate,fundHelper.SecurityTyped,fundHelper.CalendarType,
                            fundHelper.Periodicity,
                            fundHelper.ConsolidateLevel,
                            currency, fundHelper.DisplayOrder, fundHelper.FilingStatus, fundHelper.TemplateLevel, fundHelper.TemplateId,
                            fundHelper.DateRange, fundHelper.StartDate, fundHelper.EndDate,fundHelper.ScalingFactor));

                        // Any report found across the sheet marks the layout horizontal.
                        isVertical = false;
                        fundamentalsTemplate.Id = fundHelper.TemplateId;
                        fundamentalsTemplate.Name = fundamentalsTemplate.Id.ToString();
                        selectedFundamentalsTemplate = new SelectedFundamentalsTemplate(fundamentalsTemplate,fundHelper.TemplateLevel);

                        startingAddress = startingAddress.OffsetBy(0, fundHelper.FundamentalsOffset);

                        ExcelAddress reportRegion = reader.GetCurrentRegion(startingAddress);
                        // The column step equals the region's width plus the gap. A region in
                        // columns 5 to 12 steps 13 - 6 + 1 + 3 = 11 columns right, and the row
                        // step undoes the earlier move down by the header height.
                        if (fundHelper.IsErrorReport)
                            startingAddress = startingAddress.OffsetBy(reportRegion.Column2Num + 1 - (reportRegion.ColumnNum + 1) + 1 + ERROR_REPORT_SPACE, -fundHelper.FundamentalsOffset);
                        else
                            startingAddress = startingAddress.OffsetBy(reportRegion.Column2Num + 1 - (reportRegion.ColumnNum + 1) + 1 + REPORT_SPACE, -fundHelper.FundamentalsOffset);
                    }
                    catch { horizontalSuccess = false; }

                }
                // Reached whenever both loops end, so success does not require any report to have
                // been read.
                generalStatus = true;
            }
            catch
            {
                errorMessage = "failed to perfrom data reading for worksheet refresh";
            }
            return generalStatus;
        }


        public FACalendarTypeEnum CalendarType { get { return calendarType; } }
        public FADisplayOrderEnum DisplayOrder { get { return displayOrder; } }
        /// <summary>
        /// Vertical unless the sheet scan read a report to the right of the first one.
        /// </summary>
        public FundamentalsLayoutOptionsModel.ReportDir LayoutDirection { get { if (isVertical) return FundamentalsLayoutOptionsModel.ReportDir.Vertical; else return FundamentalsLayoutOptionsModel.ReportDir.Horizontal; } }


        public List<RefreshRequestParams> RefreshRequestParamsItems { get { return refreshRequestParamsItems; } }
        
        public string ExpectedValue { get { return _expectedValue; } }

        /// <summary>
        /// For Inline View
        /// </summary>


        public string Periodicity { get { return periodicity; } }
        public string StartDate { get { return startDate; } }
        public string EndDate { get { return endDate; } }
        public int OffsetFromCurrent { get { return 0; } }
        /// <summary>
        /// The service calendar-type name set by ReadFiscalPeriod; null if no period parameters
        /// matched or that reader did not run.
        /// </summary>
        string IRequestParams.CalendarType => stringCalendarType;

        public string CorrelationId
        {
            get { return correlationId; }
        }

        /// <summary>
        /// No overrides are supplied; callers get null, not an empty dictionary.
        /// </summary>
        public Dictionary<string, string> Overrides
        {
            get { return null; }
        }
        /// <summary>
        /// One report's settings as read by the sheet scan, with the error currency already
        /// replaced.
        /// </summary>
        public struct RefreshRequestParams
        {
            public FACalendarTypeEnum calendarType;
            public FAPeriodicityEnum periodicity;
            public FAConsolidationLevelEnum consolidation;
            public string currency;
            public FADisplayOrderEnum displayOrder;
            public FAFilingStatusEnum filingStatus;
            public FATemplateLevelEnum templateLevel;
            public int templateId;
            public ExtendedDateRange dateRange;
            public DateTime startDate;
            public DateTime endDate;
            public Security security;
            public SelectedFundamentalsTemplate selectedFundamentalsTemplate;
            public ScalingFactor scalingFactor;

            public RefreshRequestParams(SelectedFundamentalsTemplate selectedFundamentalsTemplate, Security security, FACalendarTypeEnum calendarType, FAPeriodicityEnum periodicity, FAConsolidationLevelEnum consolidation,
                               string currency, FADisplayOrderEnum displayOrder, FAFilingStatusEnum filingStatus, FATemplateLevelEnum templateLevel, int templateId,
                               ExtendedDateRange dateRange, DateTime startDate, DateTime endDate, ScalingFactor scalingFactor)
            {
                this.calendarType = calendarType;
                this.consolidation = consolidation;
                this.currency = currency;
                this.displayOrder = displayOrder;
                this.filingStatus = filingStatus;
                this.templateLevel = templateLevel;
                this.templateId = templateId;
                this.dateRange = dateRange;
                this.startDate = startDate;
                this.endDate = endDate;
                this.security = security;
                this.periodicity = periodicity;
                this.selectedFundamentalsTemplate = selectedFundamentalsTemplate;
                this.scalingFactor = scalingFactor;
            }
        }
        private readonly string address;
        private readonly ExcelAddress currentAddress;
        private readonly ExcelAddress lookupAddress;
        private readonly IReportReader reader;
        private readonly bool valid;

        // properties set after reading
        private int templateId;
        /// <summary>
        /// Columns from the field id column to the marker, parsed from the marker.
        /// </summary>
        private int col;
        /// <summary>
        /// Rows from the fiscal year row down to the marker, parsed from the marker.
        /// </summary>
        private int row;
        private string fieldId;
        private string fiscalYear;
        private string fiscalPeriod;
        private string fiscalPeriodRaw;
        private string _expectedValue;
        private Security security;


        private FATemplateLevelEnum templateLevel;
        private FAFilingStatusEnum filingStatus;
        private FAConsolidationLevelEnum consolidation;
        private FADisplayOrderEnum displayOrder;
        private FACalendarTypeEnum calendarType;
        private FAPeriodicityEnum periodicityEnum;
        private string currency;

        private string correlationId;

        /// <summary>
        /// to store BDH params for inline
        /// </summary>

        private string periodicity;
        private string stringCalendarType;
        private string startDate;
        private string endDate;
        private bool isVertical;

        private string errorMessage;

        private List<SelectedFundamentalsTemplate> selectedFundamentalsTemplates;
        private List<RefreshRequestParams> refreshRequestParamsItems;
        private List<int> templateIds;
        private SecurityList securityList;
        /// <summary>
        /// Currency text that the sheet scan replaces with USD.
        /// </summary>
        private string ERROR_SECURITY = "#N/A Sec";
        /// <summary>
        /// Blank rows or columns left between reports; when stepping across after an error report,
        /// ERROR_REPORT_SPACE is used instead.
        /// </summary>
        private const int REPORT_SPACE = 3;
        private const int ERROR_REPORT_SPACE = 4;
    }
}
