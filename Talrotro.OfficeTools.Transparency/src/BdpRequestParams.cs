/*
 * Turns a BDP formula in a worksheet cell into the request values a transparency lookup needs: the
 * security, the fundamental field, any optional name/value overrides and a filing status. The
 * constructor parses the formula first. Only if that succeeds does it read the cell's current
 * value and normalise it as the expected value; a failure at either step leaves IsValid false.
 * Date, periodicity, currency and consolidation properties return fixed null or 0 values.
 */
using System;
using System.Collections.Generic;
using Talrotro.Util;
using Talrotro.Util.Api;
using Talrotro.Util.Api.DataTypes;
using eqfdmsrv;
using NLog;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Each instance gets a new correlation id; only FiscalYear, FiscalPeriod and FiscalPeriodRaw
    /// can be set after construction.
    /// </summary>
    public class BdpRequestParams : IRequestParams
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        private readonly TransparencyTool.ExcelEvaluatorDelegate _excelEvaluator;
        private readonly ExcelFormula _bdpFormula;
        private readonly ExcelAddress _excelAddress;
        private readonly IReportReader _reader;

        private Security _security;
        /// <summary>
        /// Holds every optional argument from parameter index 2 onward, not a chosen few; null when
        /// the formula has exactly two parameters.
        /// </summary>
        private Dictionary<string, string> _overrides;

        private string _fieldId;
        private string _expectedValue;
        private string _errorMessage;
        private string _correlationId;
        private string _fiscalYear;
        private string _fiscalperiod;
        /// <summary>
        /// Set only by callers through FiscalPeriodRaw.
        /// </summary>
        private string _fiscalperiodRaw;
        private string _filingStatus;

        private bool _isValid;

        /// <summary>
        /// No cell positions are taken here. The expected value is read from the cell at
        /// excelAddress only after the formula parses, and FormatExpectedValue overwrites it with
        /// its normalised form.
        /// </summary>
        public BdpRequestParams(string excelAddress, ExcelFormula bdpFormula, IReportReader reader, TransparencyTool.ExcelEvaluatorDelegate excelEvaluator)
        {
            _excelEvaluator = excelEvaluator;

            _bdpFormula = bdpFormula;
            _excelAddress = new ExcelAddress(excelAddress, false);
            _reader = reader;
            _correlationId = Guid.NewGuid().ToString();

            if (!BdpFormulaParser() || !TransparencyRequestUtils.ReadCurrentCellValue(_reader, _excelAddress, out _expectedValue))
                return;

            if (!TransparencyRequestUtils.FormatExpectedValue(_expectedValue, out _expectedValue))
                return;

            _isValid = true;
        }

        /// <summary>
        /// Gets the excel address as a strin, including sheet name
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
            private set { _isValid = value; }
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
            get { return _fiscalperiod; }
            // ConvertToPeriodCode receives the parsed filing status, which is null when none was
            // given, so this setter should only be used after construction.
            set { _fiscalperiod = TransparencyRequestUtils.ConvertToPeriodCode(value, FilingStatus); }
        }

        public string FiscalPeriodRaw
        {
            get { return _fiscalperiodRaw; }
            set { _fiscalperiodRaw = value; }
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
            get { return null; }
        }

        public string Currency
        {
            get { return null; }
        }

        public string ExpectedValue
        {
            get { return _expectedValue; }
        }

        public string Periodicity
        {
            get { return null; }
        }
        public string StartDate
        {
            get { return null; }
        }

        public string EndDate
        {
            get { return null; }
        }

        public int OffsetFromCurrent
        {
            get { return 0; }
        }

        public string CalendarType
        {
            get { return null; }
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
        /// Returns false when there are fewer than two parameters or the field id can't be read.
        /// Any exception is caught, its message stored in _errorMessage and logged, and false
        /// returned.
        /// </summary>
        private bool BdpFormulaParser()
        {
            try
            {
                // BDP formula should have atleast 2 parameters
                if (_bdpFormula.Params.Length < 2)
                    return false;

                // First parameter is either Universal Identifier or security used to lookup fundamental data.
                _security = new Security(TransparencyRequestUtils.ParseRequiredArguments(_bdpFormula, 0, _excelAddress, _reader, _excelEvaluator, false));

                // Fundamental field ID
                if (!TransparencyRequestUtils.ReadFundamentalFieldId(TransparencyRequestUtils.ParseRequiredArguments(_bdpFormula, 1, _excelAddress, _reader, _excelEvaluator, false), out _fieldId))
                    return false;

                // additional overrides
                if (_bdpFormula.Params.Length > 2)    // has period and override options
                {
                    // All optional arguments become overrides directly, so a FILING_STATUS entry
                    // is both passed on in Overrides and read below.
                    _overrides = TransparencyRequestUtils.ParseOptionalArguments(_bdpFormula, 2, _excelAddress, _reader, _excelEvaluator);
                }

                // Must follow the overrides parse, since GetFilingStatus reads _overrides.
                _filingStatus = GetFilingStatus();
            }
            catch (Exception e)
            {
                _errorMessage = e.Message;
                LOGGER.ErrorException("Failed to parse the BDP formula in BdpRequestParams:BdpFormulaParser()", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the FILING_STATUS code by exact match; unlike the BDH parser, an absent or
        /// unrecognised code gives null instead of MostRecent.
        /// </summary>
        private string GetFilingStatus()
        {
            string filingStatus = string.Empty;
            if (_overrides == null)
                return null;

            if (_overrides.TryGetValue("FILING_STATUS", out filingStatus))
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
                }
            }

            return null; // Not provided as input
        }
    }
}
