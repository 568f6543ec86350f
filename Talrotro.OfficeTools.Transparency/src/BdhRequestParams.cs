/*
 * Builds the parameters for a transparency request from one cell of a BDH formula's output: the
 * security, the fundamental field, the fiscal year and period, and the filing, consolidation and
 * currency options. One constructor works from raw formula text plus a fiscal period string. The
 * other takes the cell address, a report reader and cell-position data, then runs a fixed chain:
 * BdhFormulaFormatter turns references into literal values, BdhFormulaParser reads the options and
 * picks the field, and ReadFiscalYearAndPeroid with UpdateFiscalValues finds the period. Each step
 * returns false to stop the chain, which leaves IsValid false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

using Talrotro.Excel.FormulaRendering;
using Talrotro.OfficeTools.DataModel.ArdService3;
using Talrotro.Util;
using Talrotro.Util.Api.DataTypes;

using NLog;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    ///  Parameters for Bdh formula.
    /// </summary>
    public class BdhRequestParams : IRequestParams
    {
        #region Members

        /// <summary>
        /// Cell whose value is being explained. Its Book and Sheet qualify every relative reference
        /// read from the formula.
        /// </summary>
        private readonly ExcelAddress _cellAddress;

        /// <summary>
        /// Reads the displayed contents of a workbook address. It is used for formula arguments
        /// given as references and for date header cells.
        /// </summary>
        private readonly IReportReader _reader;

        /// <summary>
        /// Set to true only as the last statement of either constructor, so it means every
        /// extraction step succeeded.
        /// </summary>
        private readonly bool _valid;

        /// <summary>
        /// True when the start and end date arguments match after padding is removed and case is
        /// lowered. It relaxes the hidden-dates and horizontal-layout checks in the parser.
        /// </summary>
        private bool _isStartAndEndDatesIdentical;

        /// <summary>
        /// Called with book, sheet, a name or reference text and false. It returns the evaluated
        /// text, which the formatter uses for the first four arguments.
        /// </summary>
        private readonly TransparencyTool.ExcelEvaluatorDelegate _evaluateNamedRangeDelegate;

        // default values
        private int _templateId;

        /// <summary>
        /// Filled by TransparencyRequestUtils.ReadFundamentalFieldId from _fieldName. The
        /// constructors are invalid if no id is found.
        /// </summary>
        private string _fieldId;

        /// <summary>
        /// Year as text, taken either from a parsed date or from the year token of the period label
        /// in UpdateFiscalValues.
        /// </summary>
        private string _fiscalYear;

        /// <summary>
        /// Service period code returned by GetServicePeriodCode. An empty code makes
        /// UpdateFiscalValues fail.
        /// </summary>
        private string _fiscalPeriod;

        /// <summary>
        /// Assigned only through the FiscalPeriodRaw setter. Neither constructor fills it.
        /// </summary>
        private string _fiscalPeriodRaw;

        private string _currency;

        /// <summary>
        /// Exception message recorded when the formatter or the parser fails. It stays null on
        /// other failures.
        /// </summary>
        private string _errorMessage;

        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        #endregion

        #region bdh request parameters

        /// <summary>
        /// Single field mnemonic chosen from the comma-separated second formula argument for the
        /// selected cell.
        /// </summary>
        private string _fieldName;

        /// <summary>
        /// Directory of the module that declares this class.
        /// </summary>
        private string _fundamentalDBpath;

        /// <summary>
        /// Period option in lower case, such as the value of per=. UpdateFiscalValues uses it as a
        /// required prefix of the period label, and an empty value matches any label. It is
        /// overwritten with a computed code when the label is a bare date.
        /// </summary>
        private string _periodValue;

        /// <summary>
        /// Output dimensions parsed from the cols= option. The field choice reads its Rows count.
        /// </summary>
        private BdhDimension _bdhDimension;

        private Security _security;

        /// <summary>
        /// Column number of the selected cell, from excelData[2]. In a horizontal nav-pane range it
        /// is replaced by the row offset from the formula.
        /// </summary>
        private int _activeColumn;

        /// <summary>
        /// Column number of the formula cell, from excelData[1].
        /// </summary>
        private int _formulaColumn;

        /// <summary>
        /// Row number of the selected cell, from excelData[4].
        /// </summary>
        private int _activeRow;

        /// <summary>
        /// Row number of the formula cell, from excelData[3].
        /// </summary>
        private int _formulaRow;

        /// <summary>
        /// Current value of the selected cell, read after parsing succeeds.
        /// </summary>
        private string _cellValue;

        /// <summary>
        /// Set to Default in the cell-based constructor. The text-based constructor never assigns
        /// it.
        /// </summary>
        private TemplateLevelEnum _templateLevel;

        /// <summary>
        /// MostRecent unless a FILING_STATUS option with a recognised code overrides it.
        /// </summary>
        private FilingStatusEnum _filingStatus;

        /// <summary>
        /// Default unless an EQY_CONSOLIDATED option of Y/YES or N/NO overrides it.
        /// </summary>
        private ConsolidationLevelEnum _consolidation;

        /// <summary>
        /// It first holds the raw cell formula from excelData[0]. BdhFormulaFormatter then replaces
        /// it with a formula whose arguments are literal values, which is what the parser and the
        /// fiscal lookup read.
        /// </summary>
        private ExcelFormula _bdhFormula;

        /// <summary>
        /// Set by dir=h or dir=horizontal. It switches index and header calculations from columns
        /// to rows.
        /// </summary>
        private bool _isDirectionHorizontal;

        /// <summary>
        /// Stays None unless a dtfmt/dateformat option is given. The field choice and the fiscal
        /// lookup handle only Periodic and Both, so with None no field is chosen and no fiscal
        /// value is read.
        /// </summary>
        private PeriodType _periodType;

        /// <summary>
        /// Address of the top-most formula, present only in the nav-pane case. It is used to check
        /// the column layout and to find the header row.
        /// </summary>
        private ExcelAddress _topMostFormulaAddress;

        /// <summary>
        /// True when excelData[5] supplies a top-most formula address. This relaxes the
        /// hidden-dates and zero-column checks.
        /// </summary>
        private bool _isNavPaneTransparency;

        /// <summary>
        /// Layout given by the dtfmt option. In Periodic output the fields start one column or row
        /// after the formula, and in Both they start two after it.
        /// </summary>
        public enum PeriodType
        {
            None = 0,
            Periodic = 1,
            Both = 2
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Builds parameters straight from BDH formula text, as when no cell positions are known.
        /// Address, reader and positions stay unset here, so Address returns null.
        /// </summary>
        public BdhRequestParams(string bdhFormula, string fiscalPeriod)
        {
            if (!ExtractParametrsFromFormula(bdhFormula, fiscalPeriod))
            {
                return;
            }
            _valid = true;
        }

        /// <summary>
        /// excelData holds, by index, the formula text, formula column, active column, formula row,
        /// active row and an optional top-most formula address. Any failed step returns early and
        /// leaves the object invalid.
        /// </summary>
        public BdhRequestParams(string address, IReportReader reader, object[] excelData, TransparencyTool.ExcelEvaluatorDelegate evaluateNamedRangeDelegate)
        {
            _evaluateNamedRangeDelegate = evaluateNamedRangeDelegate;

            _cellAddress = new ExcelAddress(address);
            _reader = reader;

            _bdhFormula = new ExcelFormula(excelData[0].ToString());

            // A non-null sixth element marks a request from the navigation pane rather than from
            // the sheet itself.
            if (excelData[5] != null)
            {
                _topMostFormulaAddress = new ExcelAddress(excelData[5].ToString());
                _isNavPaneTransparency = true;
            }

            _fundamentalDBpath = System.IO.Path.GetDirectoryName(MethodBase.GetCurrentMethod().DeclaringType.Module.FullyQualifiedName);
            // These defaults apply unless the parser finds matching options. Currency stays empty
            // when no currency option exists.
            _filingStatus = FilingStatusEnum.MostRecent;
            _consolidation = ConsolidationLevelEnum.Default;
            _templateLevel = TemplateLevelEnum.Default;
            _templateId = 0;
            _currency = string.Empty;
            // Stays empty unless the formula has a period option, as when built from formula text.
            _periodValue = string.Empty;

            // Positions must parse as integers. A non-numeric value ends construction with IsValid
            // false.
            if (!int.TryParse(excelData[1].ToString(), out _formulaColumn) || !int.TryParse(excelData[2].ToString(), out _activeColumn))
            {
                return;
            }

            if (!int.TryParse(excelData[3].ToString(), out _formulaRow) || !int.TryParse(excelData[4].ToString(), out _activeRow))
            {
                return;
            }

            // The formatter must run first, because the parser and the fiscal lookup expect
            // literal argument values, not references or names.
            if (!BdhFormulaFormatter())
            {
                return;
            }

            if (!BdhFormulaParser())
            {
                return;
            }

            // Runs after parsing succeeds. Reading the selected cell's value is part of the
            // success conditions.
            if (!TransparencyRequestUtils.ReadCurrentCellValue(_reader, _cellAddress, out _cellValue))
            {
                return;
            }

            // Needs the _fieldName chosen by BdhFormulaParser.
            if (!TransparencyRequestUtils.ReadFundamentalFieldId(_fieldName, out _fieldId))
            {
                return;
            }

            // Needs _periodType, _isDirectionHorizontal and the possibly adjusted _activeColumn
            // that the parser set.
            if (!ReadFiscalYearAndPeroid())
            {
                return;
            }

            _valid = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the BDH formula so every argument is a literal. The first four arguments
        /// (security, fields, start and end) are each evaluated as a named range through the
        /// delegate. If that gives nothing new, the referenced cell in the same book and sheet is
        /// read instead. Option arguments are expanded into name=value pairs. Any uncaught
        /// exception records the message and returns false, and fewer than four arguments also end
        /// that way.
        /// </summary>
        private bool BdhFormulaFormatter()
        {
            ExcelFormulaStringBuilder sb = new ExcelFormulaStringBuilder();
            try
            {
                ExcelAddress cellAddress = null;
                ExcelAddress address = null;
                string param = string.Empty;
                string[] splitParam = null;
                string[] splitValues = null;
                string evaluatedValue = string.Empty;

                sb.StartFormula("BDH");

                // When the text is not a valid address, the ExcelAddress constructor throws and
                // the catch evaluates the raw text through the delegate instead.
                for (int i = 0; i < 4; i++)
                {
                    try
                    {
                        address = new ExcelAddress(_bdhFormula.Params[i]);
                        evaluatedValue = _evaluateNamedRangeDelegate.Invoke(_cellAddress.Book, _cellAddress.Sheet, TransparencyRequestUtils.GetNamedRange(address), false);
                        // An evaluation equal to the original text means no named range matched,
                        // so the value is read from the cell instead.
                        if (!string.IsNullOrEmpty(evaluatedValue) && evaluatedValue != _bdhFormula.Params[i])
                        {
                            sb.AddParam(sb.MakeLiteral(evaluatedValue));
                        }
                        else
                        {
                            cellAddress = new ExcelAddress("[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!" + _bdhFormula.Params[i]);
                            param = _reader.ReadReport(cellAddress);
                            sb.AddParam(sb.MakeLiteral(param));
                        }
                    }

                    catch
                    {
                        evaluatedValue = _evaluateNamedRangeDelegate.Invoke(_cellAddress.Book, _cellAddress.Sheet, _bdhFormula.Params[i], false);
                        sb.AddParam(sb.MakeLiteral(evaluatedValue));
                    }
                }

                // Options are handled pairwise: a parameter can be a name=value pair, a cell
                // holding such pairs, or a cell of property names followed by a cell of matching
                // values.
                for (int i = 4; i < _bdhFormula.Params.Length; i++)
                {
                    try
                    {
                        //try to read propery and value. for example: left=\"TITLE\", right=\"FUND_CRNCY, period=\"ANNUAL\"
                        address = new ExcelAddress(_bdhFormula.Params[i]);
                        cellAddress = new ExcelAddress("[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!" + TransparencyRequestUtils.GetNamedRange(address));
                        param = _reader.ReadReport(cellAddress);

                        // An empty cell leaves splitParam empty, so indexing it below throws and
                        // control moves to the catch path.
                        splitParam = param.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        //checking wheather this literal has expanded an named argument
                        if (splitParam[0].IndexOf("=") > 0)
                        {
                            for (int j = 0; j < splitParam.Length; j++)
                            {
                                sb.AddParam(splitParam[j].Trim());
                            }
                        }
                        else
                        {
                            //the literal is property
                            //try to read the value
                            if (i + 1 < _bdhFormula.Params.Length)
                            {
                                address = new ExcelAddress(_bdhFormula.Params[i + 1]);
                                cellAddress = new ExcelAddress("[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!" + TransparencyRequestUtils.GetNamedRange(address));
                                param = _reader.ReadReport(cellAddress);
                                splitValues = param.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                if (splitParam.Length == splitValues.Length)
                                {
                                    for (int j = 0; j < splitParam.Length; j++)
                                    {
                                        sb.AddParam(splitParam[j].Trim() + "=" + splitValues[j].Trim());
                                    }

                                }
                            }
                            // Skips the values parameter that was just consumed, even when no such
                            // parameter existed.
                            i++;
                        }

                    }
                    catch
                    {
                        //try to expand the defined name
                        if (_bdhFormula.Params[i].IndexOf("=") > 0)
                        {
                            sb.AddParam(FormatReferancedNamedArgument(_bdhFormula.Params[i].Trim()));
                        }
                        else if (i + 1 < _bdhFormula.Params.Length)
                        {
                            // Reads the next parameter as a cell holding the value for this
                            // property name. Unlike the try path, i is not advanced here, so the
                            // next iteration visits that parameter again.
                            try
                            {
                                //try to expand a compoisted name
                                address = new ExcelAddress(_bdhFormula.Params[i + 1]);
                                cellAddress = new ExcelAddress("[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!" + TransparencyRequestUtils.GetNamedRange(address));
                                param = _reader.ReadReport(cellAddress);
                                param = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(_bdhFormula.Params[i].Trim()) + "=" + param;
                                sb.AddParam(param);
                            }
                            catch
                            {
      
                                // Neither parameter is a reference. Both are split on the
                                // culture's list separator and paired by position, and differing
                                // counts add nothing.
                                splitParam = _bdhFormula.Params[i].Trim().Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
                                splitValues = _bdhFormula.Params[i + 1].Trim().Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);

                                if (splitParam.Length == splitValues.Length)
                                {
                                    for (int j = 0; j < splitParam.Length; j++)
                                    {
                                        sb.AddParam(splitParam[j] + "=" + splitValues[j]);
                                    }
                                }
                            }
                        }
                    }
                }

                // The rebuilt formula replaces the original, so all later steps see literal
                // arguments.
                _bdhFormula = new ExcelFormula(sb.EndFormula());
            }
            catch(Exception exc)
            {
                _errorMessage = exc.Message;
                LOGGER.ErrorException("Failed to format BDH formula in BdhRequestParams:BdhFormulaFormatter()", exc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads options from the formatted formula and chooses the field for the selected cell. It
        /// returns false when the formula has fewer than four arguments, when dates are hidden for
        /// a real date range outside the nav pane, when the period is invalid, or on a zero active
        /// column in a horizontal sheet layout. It also returns false when any exception occurs,
        /// such as a field index outside the fields list.
        /// </summary>
        private bool BdhFormulaParser()
        {
            string[] fields = null;
            string[] cols = null;
            string[] period = null;
            string[] dates = null;
            string[] format = null;
            string[] currency = null;
            string[] direction = null;
            string[] consolidation = null;
            string[] status = null;

            string param = string.Empty;

            if (_bdhFormula.Params.Length < 4)
            {
                return false;
            }

            try
            {
                #region Extracting Parameters

                _isStartAndEndDatesIdentical = false;

                _isStartAndEndDatesIdentical = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(_bdhFormula.Params[2].Trim().ToLower()) ==
                                                    TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(_bdhFormula.Params[3].Trim().ToLower());

                // Each option is lowered in case and cleared of padding and spaces, so every test
                // below compares lowercase prefixes. The upper-case checks further down compare
                // param.ToUpper().
                for (int i = 4; i < _bdhFormula.Params.Length; i++)
                {
                    param = TransparencyRequestUtils.ClearPaddingAndSpaceFromEvaluatedParam(_bdhFormula.Params[i].Trim().ToLower());
                    // Hidden dates leave no header to read the period from. So outside the nav
                    // pane they are accepted only when start and end are the same date.
                    if (param.StartsWith("dates=") || param.StartsWith("dts="))
                    {
                        dates = param.Split(new char[] { '=' });
                        if (dates.Length > 1)
                        {
                            if (dates[1].Trim() == "h" || dates[1].Trim() == "hide")
                            {
                                if (!_isNavPaneTransparency)
                                {
                                    if (!_isStartAndEndDatesIdentical)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }

                    if (param.StartsWith("per=") || param.StartsWith("period="))
                    {
                        period = param.Split(new char[] { '=' });
                        if (period.Length > 1)
                        {
                            _periodValue = period[1];
                            _periodValue = _periodValue.Trim().ToLower();
                            // _periodValue is stored in lower case. Later checks compare it after
                            // ToUpper.
                            if (!TransparencyRequestUtils.IsValidPeriod(_periodValue))
                            {
                                return false;
                            }
                        }
                    }

                    if (param.StartsWith("dtfmt=") || param.StartsWith("dateformat="))
                    {
                        format = param.Split(new char[] { '=' });
                        if (format.Length > 1)
                        {
                            string dateformat = format[1].Trim();

                            if (dateformat == "b" || dateformat == "both")
                            {

                                _periodType = PeriodType.Both;
                            }
                            else if (dateformat == "p" || dateformat == "periodic")
                            {
                                _periodType = PeriodType.Periodic;
                            }
                        }
                    }

                    // Param was lowered above, so the stored currency is in lower case.
                    if (param.StartsWith("currency=") || param.StartsWith("fx=") || param.StartsWith("curr="))
                    {
                        currency = param.Split(new char[] { '=' });
                        if (currency.Length > 1)
                        {
                            _currency = currency[1].Trim();
                        }
                    }

                    if (param.StartsWith("dir=") || param.StartsWith("direction="))
                    {
                        direction = param.Split(new char[] { '=' });
                        if (direction.Length > 1)
                        {
                            string dir = direction[1].Trim();
                            if (dir == "h" || dir == "horizontal")
                            {
                                _isDirectionHorizontal = true;

                                //clculating columns for nav pane
                                if (!_isStartAndEndDatesIdentical && _isNavPaneTransparency) 
                                {
                                    _activeColumn = _activeRow - _formulaRow;
                                }

                                if (_activeColumn == 0 && !_isNavPaneTransparency)
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    if (param.ToUpper().StartsWith("EQY_CONSOLIDATED="))
                    {
                        consolidation = param.Split(new char[] { '=' });
                        if (consolidation.Length > 1)
                        {
                            string consol = consolidation[1].Trim();
                            if (consol.ToUpper() == "Y" || consol.ToUpper() == "YES")
                            {
                                _consolidation = ConsolidationLevelEnum.Consolidated;
                            }
                            else if (consol.ToUpper() == "N" || consol.ToUpper() == "NO")
                            {
                                _consolidation = ConsolidationLevelEnum.Parent;
                            }
                        }
                    }

                    if (param.ToUpper().StartsWith("FILING_STATUS="))
                    {
                        status = param.Split(new char[] { '=' });
                        if (status.Length > 1)
                        {
                            string filingStatus = status[1].Trim().ToUpper().Trim();
                            // Codes not listed leave the default MostRecent in place.
                            switch (filingStatus)
                            {
                                case "MR":
                                    _filingStatus = FilingStatusEnum.MostRecent;
                                    break;

                                case "PR":
                                    _filingStatus = FilingStatusEnum.Preliminary;
                                    break;

                                case "OR":
                                    _filingStatus = FilingStatusEnum.Original;
                                    break;

                                case "RC":
                                    _filingStatus = FilingStatusEnum.Recent;
                                    break;

                                case "RS":
                                    _filingStatus = FilingStatusEnum.Restated;
                                    break;
                            }
                        }
                    }

                    if (param.StartsWith("cols="))
                    {
                        _bdhDimension = TransparencyRequestUtils.GetBdhDimension(param);
                    }
                }

                param = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(_bdhFormula.Params[0]);
                _security = new Security(param);

                param = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(_bdhFormula.Params[1]);
                // Fields are split from the raw second argument. The chosen name is cleared of
                // padding afterwards.
                fields = _bdhFormula.Params[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // With fields starting one column after the formula, formula column 2 and active
                // column 4 give fields[4 - 2 - 1], the second field. A single field is used for
                // any cell.
                if (_periodType == PeriodType.Periodic)
                {
                    if (fields.Length == 1)
                    {
                        _fieldName = fields[0];
                    }
                    else if (_activeColumn == _formulaColumn)
                    {
                        _fieldName = fields[_activeColumn - 1];
                    }
                    else if (_bdhDimension.Rows == 1 && _formulaColumn == 1 && _isStartAndEndDatesIdentical)
                    {
                        _fieldName = fields[_activeColumn - 1];
                    }
                    else if (_isDirectionHorizontal)
                    {
                        _fieldName = fields[_activeRow - _formulaRow - 1];
                    }
                    else
                    {
                        _fieldName = fields[_activeColumn - _formulaColumn - 1];
                    }
                }
                else if(_periodType == PeriodType.Both)
                {
                    if (fields.Length == 1)
                    {
                        _fieldName = fields[0];
                    }
                    else if (_activeColumn == _formulaColumn)
                    {
                        _fieldName = fields[_activeColumn - 1];
                    }
                    else if (_bdhDimension.Rows == 1 && _formulaColumn == 1 && _isStartAndEndDatesIdentical)
                    {
                        _fieldName = fields[_activeColumn - 1];
                    }
                    else if (_isDirectionHorizontal)
                    {
                        _fieldName = fields[(_activeRow - _formulaRow) - 2];
                    }
                    else
                    {
                        _fieldName = fields[(_activeColumn - _formulaColumn) - 2];
                    }
                }
                _fieldName = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(_fieldName);
                #endregion
            }
            catch(Exception exc)
            {
                _errorMessage = exc.Message;
                LOGGER.ErrorException("Failed to parse BDH formula in BdhRequestParams:BdhFormulaParser()", exc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the text describing the selected cell's period and passes it to
        /// UpdateFiscalValues. A cell in the formula's column uses the start-date argument. Other
        /// cells read a header cell in the selected cell's row for a vertical layout, or in its
        /// column for a horizontal layout. With PeriodType None the value stays empty and
        /// UpdateFiscalValues returns true without setting any fiscal values.
        /// </summary>
        private bool ReadFiscalYearAndPeroid()
        {
            string period = string.Empty;
            string fiscalValue = string.Empty;
            string sheet = string.Empty;
            string fiscalDate = string.Empty;
            ExcelAddress address = null;

            if (_periodType == PeriodType.Periodic)
            {
                if (_formulaColumn == _activeColumn)
                {
                    // The start argument may be a reference without a sheet, which is then
                    // qualified with the selected cell's book and sheet. When it is not an address
                    // at all, the text itself is used.
                    try
                    {
                        address = new ExcelAddress(_bdhFormula.Params[2]);

                        if (string.IsNullOrEmpty(address.Sheet))
                        {
                            address = new ExcelAddress("[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!" + _bdhFormula.Params[2]);
                        }

                        fiscalValue = _reader.ReadReport(address);
                    }
                    catch
                    {
                        fiscalValue = _bdhFormula.Params[2];
                    }

                    fiscalValue = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(fiscalValue);

                    // A start value beginning with a minus sign is not used as a period. The
                    // header in the selected cell's column at the formula row is read instead.
                    if (fiscalValue.StartsWith("-"))
                    {
                        try
                        {
                            period = "[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!$" + _cellAddress.Column + "$" + _formulaRow.ToString();

                            fiscalValue = _reader.ReadReport(new ExcelAddress(period));

                            fiscalValue = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(fiscalValue);

                        }
                        catch(Exception exc)
                        {
                            LOGGER.LogException(LogLevel.Error, "Failed to read fiscal period", exc);
                            return false;
                        }
                    }
                }
                else
                {
                    if (!_isDirectionHorizontal)
                    {
                        // Vertical layout: the period label sits in the selected cell's row, in a
                        // column derived from the formula column.
                        period = "[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!$" + ExcelAddress.ColNumToDisplay(_formulaColumn - 1) +
                            "$" + _cellAddress.Row;
                    }
                    else
                    {
                        if (_isNavPaneTransparency)
                        {
                            //the target cell must be located right after the top most formula
                            if (_topMostFormulaAddress.ColumnNum + 1 != _formulaColumn)
                            {
                                return false;
                            }

                            period = "[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!$" + _cellAddress.Column + "$" + _topMostFormulaAddress.Row;
                        }
                        else
                        {
                            period = "[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!$" + _cellAddress.Column + "$" + _formulaRow.ToString();
                        }

                    }

                    address = new ExcelAddress(period);

                    fiscalValue = _reader.ReadReport(address);
                }
            }
            else if (_periodType == PeriodType.Both)
            {
                if (_formulaColumn == _activeColumn)
                {
                    // In Both mode the start argument text is used as given, without trying to
                    // read it as a reference.
                    fiscalValue = _bdhFormula.Params[2];

                    fiscalValue = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(fiscalValue);
                }
                else
                {
                    if (!_isDirectionHorizontal)
                    {
                        period = "[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!$" + ExcelAddress.ColNumToDisplay(_formulaColumn) +
                            "$" + _cellAddress.Row;
                    }
                    else
                    {
                        // Horizontal Both layout reads its label from the second header row, one
                        // below the formula row.
                        period = "[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!$" + _cellAddress.Column + "$" + (_formulaRow + 1).ToString();
                    }

                    address = new ExcelAddress(period);

                    fiscalValue = _reader.ReadReport(address);
                }

            }
            return UpdateFiscalValues(fiscalValue);
        }

        /// <summary>
        /// Turns a period label into a fiscal year and a service period code. A value that parses
        /// as a date is first rewritten as a culture short date. A label of two tokens, such as "Q3
        /// 2020", takes the period from the first token and the year from the second. A single
        /// token is either a date or a code followed by a four-character year. An empty value
        /// returns true and leaves the fiscal values unchanged.
        /// </summary>
        private bool UpdateFiscalValues(string fiscalValue)
        {
            string[] vals = null;
            int year = 0;
            DateTime parseDate;
            string fiscalCode = string.Empty;

            if (DateTime.TryParse(fiscalValue, out parseDate))
            {
                fiscalValue = parseDate.ToShortDateString();
            }

            if (!string.IsNullOrEmpty(fiscalValue))
            {
                vals = fiscalValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length > 1)
                {
                    _fiscalPeriod = TransparencyRequestUtils.GetServicePeriodCode(vals[0].Trim().ToUpper());

                    // The label must start with the requested period option. For example, per=q
                    // accepts "Q3 2020", while per=s rejects it.
                    if (string.IsNullOrEmpty(_fiscalPeriod) || !vals[0].Trim().ToUpper().StartsWith(_periodValue.ToUpper()))
                    {
                        return false;
                    }

                    // The second token must be an integer even when the year is finally taken from
                    // a date in the first token.
                    if (!int.TryParse(vals[1], out year))
                    {
                        return false;
                    }
                    if (DateTime.TryParse(vals[0], out parseDate))
                    {
                        _fiscalYear = parseDate.Year.ToString();
                    }
                    else
                    {
                        _fiscalYear = year.ToString();
                    }
                }
                else
                {
                    //if Year is in the first part of the array
                    if (DateTime.TryParse(vals[0], out parseDate))
                    {
                        // A single date token gives the year from the date. The period suffix is
                        // derived from the month, so "q" in August becomes "Q3", and that period is
                        // looked up.
                        _fiscalYear = parseDate.Year.ToString();
                    
                        _periodValue = CreateFiscalPeriod(parseDate.Month, _periodValue.ToUpper());

                        _fiscalPeriod = TransparencyRequestUtils.GetServicePeriodCode(_periodValue);

                        if (string.IsNullOrEmpty(_fiscalPeriod))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A single non-date token is split into a trailing four-character year and
                        // a leading code. For example, "FY2019" gives year "2019" and code "FY".
                        _fiscalYear = vals[0].Substring(vals[0].Length - 4);
                        fiscalCode = vals[0].Substring(0, vals[0].Length - 4).Trim().ToUpper();

                        _fiscalPeriod = TransparencyRequestUtils.GetServicePeriodCode(fiscalCode);

                        if (string.IsNullOrEmpty(_fiscalPeriod) || !vals[0].Trim().ToUpper().StartsWith(_periodValue.ToUpper()))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Expands a named argument that joins parts with '&amp;'. The text is split at the first
        /// '&amp;', each side is read as a cell in the selected sheet, and the results are joined.
        /// A side that cannot be read stays as written, so "per=&amp;A1" with A1 holding "q" gives
        /// "per=q" when "per=" is not a readable address. Text without '&amp;' is returned with
        /// only its padding cleared.
        /// </summary>
        private string FormatReferancedNamedArgument(string namedArg)
        {
            namedArg = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(namedArg);

            string leftPart = string.Empty;
            string rightPart = string.Empty;
            ExcelAddress address = null;

            int index = namedArg.IndexOf("&");

            if (index < 0)
            {
                return namedArg;
            }
            try
            {
                rightPart = namedArg.Substring(index + 1);
                if (index > 0)
                {
                    leftPart = namedArg.Substring(0, index);
                }

                try
                {
                    address = new ExcelAddress("[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!" + rightPart);

                    rightPart = _reader.ReadReport(address);
                }
                catch
                {

                }

                try
                {
                    address = new ExcelAddress("[" + _cellAddress.Book + "]" + _cellAddress.Sheet + "!" + leftPart);

                    leftPart = _reader.ReadReport(address);
                }
                catch
                {

                }

                namedArg = leftPart + rightPart;
            }
            catch
            {
                return namedArg;
            }

            return namedArg;
        }

        /// <summary>
        /// Appends a number to the period letter using the calendar month. For a quarter, month 8
        /// gives Q3. For a half-year, months 1 to 6 give S1 and months 7 to 12 give S2. Any other
        /// value, including an empty one, gets "1".
        /// </summary>
        private string CreateFiscalPeriod(int month, string fiscalValue)
        {
            if (fiscalValue.Trim().ToUpper().EndsWith("Q"))
            {
                if (month >= 1 && month < 4)
                {
                    return fiscalValue + "1";
                }

                if (month >= 4 && month < 7)
                {
                    return fiscalValue + "2";
                }
                if (month >= 7 && month < 10)
                {
                    return fiscalValue + "3";
                }
                if (month >= 10 && month <= 12)
                {
                    return fiscalValue + "4";
                }
            }
            else if(fiscalValue.Trim().ToUpper().EndsWith("S"))
            {
                if (month >= 1 && month < 7)
                {
                    return fiscalValue + "1";
                }

                if (month >= 7 && month <= 12)
                {
                    return fiscalValue + "2";
                }
            }
            else
            {
                return fiscalValue + "1";
            }

            return fiscalValue;
        }


        /// <summary>
        /// Parses formula text directly: "=BDH(" and the last ")" are removed, and arguments are
        /// split on the current culture's list separator. Argument 0 is the security and argument 1
        /// the whole field name. A formula without ")" makes Remove throw, which is caught and
        /// reported as failure.
        /// </summary>
        private bool ExtractParametrsFromFormula(string bdhFormula, string fiscalPeriod)
        {
            try
            {
                bdhFormula = bdhFormula.Replace("=BDH(", string.Empty);
                int pos = bdhFormula.LastIndexOf(")");
                bdhFormula = bdhFormula.Remove(pos, 1);

                string[] formulaParameters = bdhFormula.Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
                string filingStatus = string.Empty;
                string consolidationLevel = string.Empty;
                // The codes become enum member names. Each must match a FilingStatusEnum or
                // ConsolidationLevelEnum member, ignoring case, or Enum.Parse throws and the
                // method returns false.
                GetFilingStatusAndConolidationLevel(formulaParameters, out filingStatus, out consolidationLevel);

                _security = new Security(TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(formulaParameters[0]));
                _fieldName = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(formulaParameters[1]);
                _filingStatus = (FilingStatusEnum)Enum.Parse(typeof(FilingStatusEnum), filingStatus, true);
                _consolidation = (ConsolidationLevelEnum)Enum.Parse(typeof(ConsolidationLevelEnum), consolidationLevel, true);
                _periodValue = string.Empty;
                _currency = GetCurrency(formulaParameters);

                if (!TransparencyRequestUtils.ReadFundamentalFieldId(_fieldName, out _fieldId))
                {
                    return false;
                }

                // The outcome of the fiscal parse does not change the return value. Only a missing
                // field id or an exception makes this method fail.
                UpdateFiscalValues(TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(fiscalPeriod));
            }
            catch(Exception exc)
            {
                LOGGER.ErrorException(string.Format("Failed to extarct transparency request parameters from the given BDH formula:/n {0}", bdhFormula), exc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans options from the fifth argument for a case-sensitive "Curr" prefix and returns the
        /// value of the first entry that splits into exactly two parts on '='. It clears padding
        /// from the entries of the caller's array in place.
        /// </summary>
        private string GetCurrency(string[] formula)
        {
            for (int i = 4; i < formula.Length; i++)
            {
                formula[i] = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(formula[i]);
                if (formula[i].StartsWith("Curr"))
                {
                    string[] splitParam = formula[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitParam.Length == 2)
                    {
                        return splitParam[1];
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Scans options from the fifth argument for case-sensitive FILING_STATUS and
        /// EQY_CONSOLIDATED entries. Known codes are mapped to enum member names and other values
        /// pass through unchanged. A later entry overrides an earlier one, and missing options
        /// default to MostRecent and Default. Entries are cleared of padding in place.
        /// </summary>
        private void GetFilingStatusAndConolidationLevel(string[] formula, out string filiingStatus, out string consolidationLevel)
        {
            consolidationLevel = string.Empty;
            filiingStatus = string.Empty;

            for (int i = 4; i < formula.Length; i++)
            {
                formula[i] = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(formula[i]);
                if (formula[i].StartsWith("FILING_STATUS"))
                {
                    string[] splitParam = formula[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitParam.Length == 2)
                    {
                        filiingStatus = splitParam[1].Trim();
                        switch (filiingStatus)
                        {
                            case "MR":
                                filiingStatus = "MostRecent";
                                break;

                            case "OR":
                                filiingStatus = "Original";
                                break;

                            case "PR":
                                filiingStatus = "Preliminary";
                                break;

                            case "RS":
                                filiingStatus = "Restated";
                                break;

                            case "RC":
                                filiingStatus = "Recent";
                                break;
                        }
                    }
                }
                if (formula[i].StartsWith("EQY_CONSOLIDATED"))
                {
                    string[] splitParam = formula[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitParam.Length == 2)
                    {
                        consolidationLevel = splitParam[1].Trim();
                        switch (consolidationLevel)
                        {
                            case "Y":
                                consolidationLevel = "Consolidated";
                                break;

                            case "N":
                                consolidationLevel = "Parent";
                                break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(filiingStatus))
            {
                filiingStatus = "MostRecent";
            }

            if (string.IsNullOrEmpty(consolidationLevel))
            {
                consolidationLevel = "Default";
            }
        }

        #endregion

        #region IRequestParams Members

        /// <summary>
        /// Null when the object was built from formula text.
        /// </summary>
        public ExcelAddress Address
        {
            get
            {
                return _cellAddress;
            }
        }

        public bool IsValid
        {
            get
            {
                return _valid;
            }
        }

        /// <summary>
        /// Always 0, since no code path assigns _templateId another value.
        /// </summary>
        public int TemplateId
        {
            get
            {
                return _templateId;
            }
        }

        public string FieldId
        {
            get
            {
                return _fieldId;
            }
        }

        /// <summary>
        /// Settable so callers can adjust the fiscal values after construction.
        /// </summary>
        public string FiscalYear
        {
            get
            {
                return _fiscalYear;
            }

            set
            {
                _fiscalYear = value;
            }
        }

        public string FiscalPeriod
        {
            get
            {
                return _fiscalPeriod;
            }

            set
            {
                _fiscalPeriod = value;
            }
        }

        public string FiscalPeriodRaw
        {
            get
            {
                return _fiscalPeriodRaw;
            }

            set
            {
                _fiscalPeriodRaw = value;
            }
        }

        public Security SecurityTyped
        {
            get
            {
                return _security;
            }
        }

        public string TemplateLevel
        {
            get
            {
                return _templateLevel.ToString();
            }
        }

        public string FilingStatus
        {
            get
            {
                return _filingStatus.ToString();
            }
        }

        public string Consolidation
        {
            get
            {
                return _consolidation.ToString();
            }
        }

        public string Currency
        {
            get
            {
                return _currency;
            }
        }

        /// <summary>
        /// Set only when the formatter or parser catches an exception. It stays null for other
        /// failures.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
        }

        #endregion

        #region Unused interface members

        public string ExpectedValue
        {
            get { throw new NotImplementedException(); }
        }

        public string Periodicity
        {
            get { throw new NotImplementedException(); }
        }

        public string StartDate
        {
            get { throw new NotImplementedException(); }
        }

        public string EndDate
        {
            get { throw new NotImplementedException(); }
        }

        public int OffsetFromCurrent
        {
            get { throw new NotImplementedException(); }
        }

        public string CalendarType
        {
            get { throw new NotImplementedException(); }
        }

        public string CorrelationId
        {
            get { throw new NotImplementedException(); }
        }

        public Dictionary<string, string> Overrides
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
