/*
 * Turns a BDH formula in a worksheet cell into the request values a transparency lookup needs:
 * security, fundamental field, date range, periodicity, calendar type, currency, filing status,
 * consolidation and a few overrides. The constructor reads the formula cell's and the selected
 * cell's positions first. BdhFormulaParser then parses the required and optional arguments, and
 * last the cell's current value is read and normalised as the expected value. The layout flags for
 * direction, date visibility, sort order and date format come from the optional arguments and must
 * be set before the field index and offset are computed, since both depend on them. Any failed
 * step leaves IsValid false, and a caught parse exception is kept in ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Talrotro.OfficeTools.DataModel.Transparency;
using Talrotro.Util;
using Talrotro.Util.Api;
using Talrotro.Util.Api.DataTypes;
using eqfdmsrv;
using NLog;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Describes one selected cell inside a BDH result range; the constructor fills it once, and
    /// only FiscalYear, FiscalPeriod and FiscalPeriodRaw can be set afterwards.
    /// </summary>
    public class BdhRequestParamsV2 : IRequestParams
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed to TransparencyRequestUtils to evaluate formula arguments; null when the instance
        /// is built from a formula string, as are the address and reader below.
        /// </summary>
        private readonly TransparencyTool.ExcelEvaluatorDelegate _excelEvaluator;
        private readonly ExcelFormula _bdhFormula;
        private readonly ExcelAddress _excelAddress;
        private readonly IReportReader _reader;

        private Security _security;

        /// <summary>
        /// Optional arguments from parameter index 4 onward, keyed by name; stays null when the
        /// formula has four or fewer parameters, and every helper below then returns its default.
        /// </summary>
        private Dictionary<string, string> _arguments;
        /// <summary>
        /// Filled only with ACCOUNTING_STANDARD_OVERRIDE, FA_ADJUSTED and SCALING_FORMAT copied
        /// from _arguments; stays null when none of them is given.
        /// </summary>
        private Dictionary<string, string> _overrides;

        private string _fieldId;
        private string _currency;
        private string _expectedValue;
        private string _errorMessage;
        private string _correlationId;
        private string _consolidationLevel;
        private string _filingStatus;
        private string _startDate;
        private string _endDate;
        private string _periodicity;
        private string _calendarType;
        private string _fiscalPeriod;
        /// <summary>
        /// Set only by callers through FiscalPeriodRaw; nothing in this class fills it.
        /// </summary>
        private string _fiscalPeriodRaw;
        private string _fiscalYear;

        /// <summary>
        /// Cell positions parsed from excelData[1] to [4]; they stay 0 when the string constructor
        /// is used or parsing stops early.
        /// </summary>
        private int _activeColumn;
        private int _formulaColumn;
        private int _activeRow;
        private int _formulaRow;
        /// <summary>
        /// Distance of the selected cell along the date direction; see CalculateOffsetFromCurrent.
        /// </summary>
        private int _offsetFromCurrent;

        private bool _isValid;
        private bool _isHorizontal;
        private bool _isAscending;
        private bool _hasVisibleDates;
        /// <summary>
        /// True when dates show in both formats, which takes two date rows or columns instead of
        /// one in CalculateFieldIndex.
        /// </summary>
        private bool _isBothDateFormat;

        /// <summary>
        /// excelData must hold at least five items: indexes 1 to 4 are the formula's column, the
        /// active column, the formula's row and the active row. They are parsed before
        /// BdhFormulaParser runs because the field index and offset are computed from them. A
        /// non-numeric position, a failed parse or an unreadable cell returns early with IsValid
        /// false.
        /// </summary>
        public BdhRequestParamsV2(string excelAddress, ExcelFormula bdhFormula, IReportReader reader, object[] excelData, TransparencyTool.ExcelEvaluatorDelegate excelEvaluator)
        {
            _excelEvaluator = excelEvaluator;

            _bdhFormula = bdhFormula;
            _reader = reader;
            // A new GUID per instance, so each request built from a cell carries its own id.
            _correlationId = Guid.NewGuid().ToString();
            _excelAddress = new ExcelAddress(excelAddress, false);


            if (!int.TryParse(excelData[1].ToString(), out _formulaColumn) || !int.TryParse(excelData[2].ToString(), out _activeColumn))
                return;
            if (!int.TryParse(excelData[3].ToString(), out _formulaRow) || !int.TryParse(excelData[4].ToString(), out _activeRow))
                return;

            // The cell is read only after the formula parses; FormatExpectedValue then writes its
            // normalised form back into the same field.
            if (!BdhFormulaParser() || !TransparencyRequestUtils.ReadCurrentCellValue(_reader, _excelAddress, out _expectedValue))
                return;

            if (!TransparencyRequestUtils.FormatExpectedValue(_expectedValue, out _expectedValue))
                return;

            _isValid = true;
        }

        /// <summary>
        /// Constructor used for simulating transparency request from string
        /// </summary>
        /// <param name="bdhFormula">BDH Formula</param>
        /// <param name="fiscalPeriod">Fiscal Period</param>
        /// <param name="value">Expected value</param>
        public BdhRequestParamsV2(string bdhFormula, string fiscalPeriod, string value)
        {
            // Here there is no address, reader, evaluator or cell position, so those stay null or
            // 0; the field index and offset are computed from zero positions, and the expected
            // value comes from the value argument instead of a cell.
            _bdhFormula = new ExcelFormula(bdhFormula);
            _correlationId = Guid.NewGuid().ToString();
            if (!BdhFormulaParser())
                return;

            if (!TransparencyRequestUtils.FormatExpectedValue(value, out _expectedValue))
                return;

            _isValid = true;
        }

        /// <summary>
        /// Gets the excel address as a string, including sheet name
        /// </summary>
        public ExcelAddress Address
        {
            get { return _excelAddress; }
        }

        /// <summary>
        /// Is this a valid refresh request. Checks to ensure formula parses etc
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
        }

        public int TemplateId
        {
            get { return 0;/*not used yet for fundamentals*/ }
        }

        public string FieldId
        {
            get { return _fieldId; }
        }

        public string FiscalYear
        {
            get { return _fiscalYear; }
            set { _fiscalYear = value; }
        }

        public string FiscalPeriod
        {
            get { return _fiscalPeriod; }
            set
            {
                // ConvertToPeriodCode receives the filing status parsed from the formula, so this
                // setter should only be used after construction.
                _fiscalPeriod = TransparencyRequestUtils.ConvertToPeriodCode(value, FilingStatus);
            }
        }

        public string FiscalPeriodRaw
        {
            get { return _fiscalPeriodRaw; }
            set { _fiscalPeriodRaw = value; }
        }

        public Security SecurityTyped
        {
            get { return _security; }
        }

        public string TemplateLevel
        {
            get { return null; /*not used yet for fundamentals*/ }
        }

        public string FilingStatus
        {
            get { return _filingStatus; }
        }

        public string Consolidation
        {
            get { return _consolidationLevel; }
        }

        public string Currency
        {
            get { return _currency; }
        }

        public string ExpectedValue
        {
            get { return _expectedValue; }
        }

        public string Periodicity
        {
            get { return _periodicity; }
        }
        public string StartDate
        {
            get { return _startDate; }
        }

        public string EndDate
        {
            get { return _endDate; }
        }

        public int OffsetFromCurrent
        {
            get { return _offsetFromCurrent; }
        }

        public string CalendarType
        {
            get { return _calendarType; }
        }

        public string CorrelationId
        {
            get { return _correlationId; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public Dictionary<string, string> Overrides
        {
            get { return _overrides; }
        }
        
        /// <summary>
        /// Parses in a fixed order: optional arguments, layout flags, security, field id, offset,
        /// dates, then the remaining optional settings. Returns false when there are too few
        /// parameters or the field id can't be read. Any exception is caught, its message kept in
        /// _errorMessage and logged, and false returned.
        /// </summary>
        private bool BdhFormulaParser()
        {
            try
            {
                // With the single-date setting on, three parameters (security, field, start date)
                // are enough; otherwise an end date is required too. Example: =BDH(sec,fld,2010)
                // passes only when the setting is on.
                int requiredParameterCount = ApiRegistrySettings.IsEnabledForSingleDate.Value ? 3 : 4;
                if (_bdhFormula.Params.Length < requiredParameterCount)
                    return false;

                // _arguments must be filled here, before the flag helpers below read it.
                if (_bdhFormula.Params.Length > 4)
                    _arguments = TransparencyRequestUtils.ParseOptionalArguments(_bdhFormula, 4, _excelAddress, _reader, _excelEvaluator);

                // These flags feed CalculateFieldIndex and CalculateOffsetFromCurrent, so they
                // must be set before either is called.
                _isHorizontal = IsHorizontal();
                _hasVisibleDates = HasVisibleDates();
                _isAscending = IsAscending();
                _isBothDateFormat = IsBothDateFormat();

                _security = new Security(TransparencyRequestUtils.ParseRequiredArguments(_bdhFormula, 0, _excelAddress, _reader, _excelEvaluator, false));

                // eg. =BDH(security,ipad1,2010,,Per=fy,BQL_FUNDPERIOD,BQL_FISCALYEAR)
                // Field id string can have 2 fields
                string fieldIdString = TransparencyRequestUtils.ParseRequiredArguments(_bdhFormula, 1, _excelAddress, _reader, _excelEvaluator, false);
                // Empty entries are dropped, so "fld1,,fld2" still gives two tokens; with one
                // token the else branch uses the whole string.
                string[] tokens = fieldIdString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length > 1)
                {
                    // When 2 fields are specified, field1 = fundamental, field2 = fiscal period
                    // Thus, calculate the field1's index (ie 0 or 1), so that we can compute field1 = tokens[index] below
                    int fieldIndex = CalculateFieldIndex();
                    // The index comes from cell positions and can fall outside tokens; the
                    // resulting IndexOutOfRangeException is caught below and the parse returns
                    // false.
                    if (!TransparencyRequestUtils.ReadFundamentalFieldId(tokens[fieldIndex], out _fieldId))
                        return false;
                }
                else
                {
                    if (!TransparencyRequestUtils.ReadFundamentalFieldId(fieldIdString, out _fieldId))
                        return false;
                }

                _offsetFromCurrent = CalculateOffsetFromCurrent();

                // An exception while reading the start date is swallowed and leaves _startDate
                // null, so the parse still succeeds without a start date.
                try
                {
                    _startDate = TransparencyRequestUtils.ParseRequiredArguments(_bdhFormula, 2, _excelAddress, _reader, _excelEvaluator, true);
                }
                catch
                {
                }

                try
                {
                    // If the formular has only 3 required parameters, and single date calculation is enabled, we will use start date as the end date
                    if (_bdhFormula.Params.Length == 3 && ApiRegistrySettings.IsEnabledForSingleDate.Value)
                    {
                        _endDate = _startDate;
                    }
                    else
                    {
                        // Parameter 3 is the end date; an exception here is swallowed the same way
                        // and leaves _endDate null.
                        _endDate = TransparencyRequestUtils.ParseRequiredArguments(_bdhFormula, 3, _excelAddress, _reader, _excelEvaluator, true);
                    }
                }
                catch
                {
                }

                // These run after the dates are read because UpdatePeriodictyAndCalendarType reads
                // StartDate and may rewrite _startDate. The three override helpers are called for
                // their side effect of filling _overrides.
                _currency = GetCurrency();
                // The FiscalPeriod setter depends on this value.
                _filingStatus = GetFilingStatus();
                _consolidationLevel = GetConsolidationLevel();
                GetAccountingStandard();
                GetAdjustmentFlag();
                GetScalingFormat();
                UpdatePeriodictyAndCalendarType();
            }
            catch (Exception e)
            {
                _errorMessage = e.Message;
                LOGGER.ErrorException("Failed to parse the BDH formula in BdhRequestParams:BdhFormulaParser()", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks which of two comma-separated fields the selected cell shows, from its distance to
        /// the formula cell across the fields: rows when the result is horizontal, columns
        /// otherwise. Date rows or columns ahead of the fields are subtracted: one normally, two
        /// when both date formats show, none when dates are hidden. Example: vertical, visible
        /// dates, formula in column 3, active column 5 gives 5 - 3 - 1 = 1, the second field.
        /// </summary>
        private int CalculateFieldIndex()
        {
            int fieldIndex = -1;
            if (_isHorizontal)
            {
                if (_hasVisibleDates)
                {
                    if (_isBothDateFormat)
                        fieldIndex = (_activeRow - _formulaRow) - 2;
                    else
                        fieldIndex = (_activeRow - _formulaRow) - 1;
                }
                else
                    fieldIndex = _activeRow - _formulaRow;
            }
            else
            {
                if (_hasVisibleDates)
                {
                    if (_isBothDateFormat)
                        fieldIndex = (_activeColumn - _formulaColumn) - 2;
                    else
                        fieldIndex = (_activeColumn - _formulaColumn) - 1;
                }
                else
                    fieldIndex = _activeColumn - _formulaColumn;
            }

            return fieldIndex;
        }

        /// <summary>
        /// Counts the selected cell's distance along the date direction: columns when horizontal,
        /// rows otherwise. When ascending, it counts back from the last cell of the range, so the
        /// last cell gives 0; when descending, it counts forward from the formula cell, so the
        /// first gives 0. Example: horizontal ascending, formula column 2, dimensions.Columns 5, so
        /// endColumn is 7; active column 6 gives 7 - 6 - 1 = 0, and active column 2 gives 4.
        /// </summary>
        private int CalculateOffsetFromCurrent()
        {
            int offset = -1;
            // The range size is taken from the formula text.
            BdhDimension dimensions = TransparencyRequestUtils.GetBdhDimension(_bdhFormula.ToString());
            int endRow = _formulaRow + dimensions.Rows;
            int endColumn = _formulaColumn + dimensions.Columns;
            // A range with zero rows and zero columns counts as a single cell, whose offset is 0
            // whatever the flags say.
            if (dimensions.Columns == 0 && dimensions.Rows == 0) //single cell
                return 0;

            else if (_isHorizontal)
            {
                if (_isAscending)
                    offset = (endColumn - _activeColumn) - 1;
                else
                    offset = _activeColumn - _formulaColumn;
            }
            else
            {
                if (_isAscending)
                    offset = (endRow - _activeRow) - 1;
                else
                    offset = _activeRow - _formulaRow;
            }

            return offset;
        }

        /// <summary>
        /// DTFMT is checked before DATEFORMAT; if DTFMT is present, its value decides even when
        /// DATEFORMAT holds "B". Matches are exact string comparisons, as in the helpers below.
        /// </summary>
        private bool IsBothDateFormat()
        {
            if (_arguments == null)
                return false;

            string dtfmt = string.Empty;
            if (_arguments.TryGetValue("DTFMT", out dtfmt) ||
                _arguments.TryGetValue("DATEFORMAT", out dtfmt))
            {
                if (dtfmt == "B" || dtfmt == "BOTH")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ascending is the default; only SORT set to exactly "D" or "DESCEND" turns it off.
        /// </summary>
        private bool IsAscending()
        {
            if (_arguments == null)
                return true;

            string sort = string.Empty;
            if (_arguments.TryGetValue("SORT", out sort))
            {
                if (sort == "D" || sort == "DESCEND")
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Dates count as visible unless DTS, or DATES when DTS is absent, is exactly "H" or
        /// "HIDE".
        /// </summary>
        private bool HasVisibleDates()
        {
            if (_arguments == null)
                return true;

            string dts = string.Empty;
            if (_arguments.TryGetValue("DTS", out dts) ||
                _arguments.TryGetValue("DATES", out dts))
            {
                if (dts == "H" || dts == "HIDE")
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Vertical is the default; DIR, or DIRECTION when DIR is absent, must be exactly "H" or
        /// "HORIZONTAL" for a horizontal result.
        /// </summary>
        private bool IsHorizontal()
        {
            if (_arguments == null)
                return false;

            string dir = string.Empty;
            if (_arguments.TryGetValue("DIR", out dir) ||
                _arguments.TryGetValue("DIRECTION", out dir))
            {
                if (dir == "H" || dir == "HORIZONTAL")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the PER or PERIOD code to a periodicity and a calendar type. With no optional
        /// arguments at all it returns at once, so nothing is inferred and both values stay null.
        /// </summary>
        private void UpdatePeriodictyAndCalendarType()
        {
            if (_arguments == null)
                return;

            string per = string.Empty;

            bool arePeriodicityParametersProvided = _arguments.TryGetValue("PER", out per) ||
                                                    _arguments.TryGetValue("PERIOD", out per);

            // When no code is given and the inference setting is on, a code is derived from the
            // start date; per is null at this point because the failed TryGetValue calls set it
            // so. An empty result leaves everything unset.
            if (!arePeriodicityParametersProvided && ApiRegistrySettings.IsEnabledForInferNewStyleDatesPeriodicity)
            {
                PeriodicityDefaultCheck periodicityDefaultCheck = new PeriodicityDefaultCheck(StartDate, per);
                per = periodicityDefaultCheck.InferredPeriodicityFromNewStyleDates;
                arePeriodicityParametersProvided = !string.IsNullOrEmpty(per);
            }

            if (arePeriodicityParametersProvided)
            {
                // Codes are matched exactly. The first letter selects the calendar (F fiscal, A
                // annual, C calendar) and the second the period (Y, Q, S, D, W, M); a bare letter
                // means annual. An unlisted code leaves both values null but still reaches the
                // start-date step below.
                switch (per)
                {
                    case "FY":
                        _periodicity = eqfdmsrv.Periodicity.Annual.ToString();
                        _calendarType = CalendarTypeXSD.FISCAL_YEAR.ToString();
                        break;
                    case "AY":
                        _periodicity = eqfdmsrv.Periodicity.Annual.ToString();
                        _calendarType = CalendarTypeXSD.ANNUAL_YEAR.ToString();
                        break;
                    case "FQ":
                        _periodicity = eqfdmsrv.Periodicity.Quarterly.ToString();
                        _calendarType = CalendarTypeXSD.FISCAL_YEAR.ToString();
                        break;
                    case "AQ":
                        _periodicity = eqfdmsrv.Periodicity.Quarterly.ToString();
                        _calendarType = CalendarTypeXSD.ANNUAL_YEAR.ToString();
                        break;
                    case "FS":
                        _periodicity = eqfdmsrv.Periodicity.Semi_Annual.ToString();
                        _calendarType = CalendarTypeXSD.FISCAL_YEAR.ToString();
                        break;
                    case "AS":
                        _periodicity = eqfdmsrv.Periodicity.Semi_Annual.ToString();
                        _calendarType = CalendarTypeXSD.ANNUAL_YEAR.ToString();
                        break;
                    case "CY":
                        _periodicity = eqfdmsrv.Periodicity.Annual.ToString();
                        _calendarType = CalendarTypeXSD.CALENDAR_YEAR.ToString();
                        break;
                    case "CQ":
                        _periodicity = eqfdmsrv.Periodicity.Quarterly.ToString();
                        _calendarType = CalendarTypeXSD.CALENDAR_YEAR.ToString();
                        break;
                    case "CS":
                        _periodicity = eqfdmsrv.Periodicity.Semi_Annual.ToString();
                        _calendarType = CalendarTypeXSD.CALENDAR_YEAR.ToString();
                        break;
                    case "CD":
                        _periodicity = eqfdmsrv.Periodicity.Daily.ToString();
                        _calendarType = CalendarTypeXSD.CALENDAR_YEAR.ToString();
                        break;
                    case "CW":
                        _periodicity = eqfdmsrv.Periodicity.Weekly.ToString();
                        _calendarType = CalendarTypeXSD.CALENDAR_YEAR.ToString();
                        break;
                    case "CM":
                        _periodicity = eqfdmsrv.Periodicity.Monthly.ToString();
                        _calendarType = CalendarTypeXSD.CALENDAR_YEAR.ToString();
                        break;
                    case "AD":
                        _periodicity = eqfdmsrv.Periodicity.Daily.ToString();
                        _calendarType = CalendarTypeXSD.ANNUAL_YEAR.ToString();
                        break;
                    case "AW":
                        _periodicity = eqfdmsrv.Periodicity.Weekly.ToString();
                        _calendarType = CalendarTypeXSD.ANNUAL_YEAR.ToString();
                        break;
                    case "AM":
                        _periodicity = eqfdmsrv.Periodicity.Monthly.ToString();
                        _calendarType = CalendarTypeXSD.ANNUAL_YEAR.ToString();
                        break;
                    case "F":
                        _periodicity = eqfdmsrv.Periodicity.Annual.ToString();
                        _calendarType = CalendarTypeXSD.FISCAL_YEAR.ToString();
                        break;
                    case "A":
                        _periodicity = eqfdmsrv.Periodicity.Annual.ToString();
                        _calendarType = CalendarTypeXSD.ANNUAL_YEAR.ToString();
                        break;
                    case "C":
                        _periodicity = eqfdmsrv.Periodicity.Annual.ToString();
                        _calendarType = CalendarTypeXSD.CALENDAR_YEAR.ToString();
                        break;
                }

                // Runs for any given or inferred code, but only F, A and C change the start date.
                UpdateStartDateForInferredPeriodicty(per);
            }
        }

        /// <summary>
        /// The first of CURR, CURRENCY and FX found wins; null when none is given.
        /// </summary>
        private string GetCurrency()
        {
            string curr = string.Empty;

            if (_arguments == null)
                return null;

            if (_arguments.TryGetValue("CURR", out curr) || 
                _arguments.TryGetValue("CURRENCY", out curr) ||
                _arguments.TryGetValue("FX", out curr))
            {
                return curr;
            }

            return null;
            
        }

        /// <summary>
        /// Only N/NO and Y/YES are recognised; any other value, or no EQY_CONSOLIDATED key, gives
        /// null.
        /// </summary>
        private string GetConsolidationLevel()
        {
            string consolidation = string.Empty;
            if (_arguments == null)
                return null;

            if (_arguments.TryGetValue("EQY_CONSOLIDATED", out consolidation))
            {
                if (consolidation == "N" || consolidation == "NO")
                    return ParentConsolidatedChoice.NotConsolidated.ToString();

                if (consolidation == "Y" || consolidation == "YES")
                    return ParentConsolidatedChoice.Consolidated.ToString();
            }

            return null;
        }

        /// <summary>
        /// Returns the value and, when present, also copies it into _overrides under the same key;
        /// GetScalingFormat and GetAdjustmentFlag follow the same pattern.
        /// </summary>
        private string GetAccountingStandard()
        {
            string accountingStandard = null;
            if (_arguments != null)
            {
                string accountingStdKey = "ACCOUNTING_STANDARD_OVERRIDE";
                if (_arguments.TryGetValue(accountingStdKey, out accountingStandard))
                {
                    AddToOverridesList(accountingStdKey, accountingStandard);
                }
            }
            return accountingStandard;
        }

        private string GetScalingFormat()
        {
            string scalingFormat = null;
            if (_arguments != null)
            {
                string scalingKey = "SCALING_FORMAT";
                if (_arguments.TryGetValue(scalingKey, out scalingFormat))
                {
                    AddToOverridesList(scalingKey, scalingFormat);
                }
            }
            return scalingFormat;
        }

        private string GetAdjustmentFlag()
        {
            string adjustmentFlag = null;
            if (_arguments != null)
            {
                string adjustmentFlagKey = "FA_ADJUSTED";
                if (_arguments.TryGetValue(adjustmentFlagKey, out adjustmentFlag))
                {
                    AddToOverridesList(adjustmentFlagKey, adjustmentFlag);
                }
            }
            return adjustmentFlag;
        }

        /// <summary>
        /// A missing or unrecognised code gives MostRecent, also when the formula has no optional
        /// arguments.
        /// </summary>
        private string GetFilingStatus()
        {
            string filingStatus = string.Empty;
            if (_arguments == null)
                return FilingStatusType.MostRecent.ToString();

            if (_arguments.TryGetValue("FILING_STATUS", out filingStatus))
            {
                switch (filingStatus)
                {
                    case "MR":
                        return FilingStatusType.MostRecent.ToString();
                    case "PR":
                        return FilingStatusType.Preliminary.ToString();
                    case "OR":
                        return FilingStatusType.Original.ToString();
                    case "RS":
                        return FilingStatusType.Restated.ToString();
                    case "RC":
                        return FilingStatusType.Reclassified.ToString();
                    default:
                        return FilingStatusType.MostRecent.ToString();
                }
            }

            return FilingStatusType.MostRecent.ToString(); // Not provided as input
        }

        /// <summary>
        /// For a bare F, A or C code, replaces only the first occurrence of that letter in the
        /// start date with the letter plus "Y", so an "F" in the start date becomes "FY". The
        /// replacement is case-sensitive and works on the start date as stored. Other codes leave
        /// the start date unchanged.
        /// </summary>
        private void UpdateStartDateForInferredPeriodicty(string inferredPeriodicity)
        {
            if (inferredPeriodicity == "F" || inferredPeriodicity == "A" || inferredPeriodicity == "C")
            {
                Regex periodicityRegex = new Regex(inferredPeriodicity, RegexOptions.Compiled);
                periodicityRegex.Match(_startDate.Replace(" ", string.Empty).ToUpper());
                _startDate = periodicityRegex.Replace(_startDate, inferredPeriodicity + "Y", 1);
            }
        }
        /// <summary>
        /// Creates the dictionary on first use; a repeated key overwrites its earlier value.
        /// </summary>
        private void AddToOverridesList(string key, string value)
        {
            if (_overrides == null)
            {
                _overrides = new Dictionary<string, string>();
            }
            _overrides[key] = value;
        }
    }
}
