using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml;
using Talrotro.Util;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// This class hold utilty methods used by BDS and BDP
    /// </summary>
    public static class TransparencyRequestUtils
    {
         private static string _fundamentalDBpath;
         private static string DATABASE_NAME = new FundamentalFieldsDBFile().Name;
         private static Regex _regexDimensions;
         private const string BDH_ERROR = "#N/A N/A";

        /// <summary>
        /// Mapper to find correct periodicity for BdhRequest
        /// </summary>
        private static Dictionary<string, string> _bdhPeriodicMapper;

        /// <summary>
        /// Mapper to rebuild fiscalPeriod without entering Code manually
        /// </summary>
        private static Dictionary<string, TransparencyDataParameters> _periodicCodeToTransparencyParameterMapper;

        /// <summary>
        /// Periodic mapper to ensure that period style is by quarter or by year (+number)
        /// If user specified period like "q1" and EPOP -> E is 1 it would fail to call correct fiscal period
        /// </summary>
        private static List<string> _periodicMapper;

        /// <summary>
        /// Static constructor
        /// </summary>
        static TransparencyRequestUtils()
        {
            // The registry path, when set, overrides the assembly folder as the location of the
            // field file.
            if (Talrotro.Util.RegistrySettings.CurrentPathName != null && !String.IsNullOrEmpty(RegistrySettings.CurrentPathName.Value))
                _fundamentalDBpath = RegistrySettings.CurrentPathName.Value.ToString();
            else
                _fundamentalDBpath = Path.GetDirectoryName(MethodInfo.GetCurrentMethod().DeclaringType.Module.FullyQualifiedName);
            
            // Case-insensitive and exact about the separator. "COLS=2;ROWS=15" matches, but
            // "cols=2; rows=15" with a space does not.
            _regexDimensions = new Regex(String.Format("cols={0};rows={1}", @"(\d+)", @"(\d+)"), RegexOptions.IgnoreCase | RegexOptions.Compiled);  

            // Builds the maps once at type load. The null checks in the getters rebuild them only
            // if they were never set.
            BuildFiscalPeriodMapper();
        }

        /// <summary>
        /// This method is to read the Fundamental DB and find the id for the entered fieldName
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldId"></param>
        /// <returns></returns>
        public static bool ReadFundamentalFieldId(string fieldName, out string fieldId)
        {
            fieldId = string.Empty;
            try
            {
                // Checked before every lookup, not only once, so a missing field file gives false
                // and not an exception.
                if (!File.Exists(_fundamentalDBpath + "\\" + DATABASE_NAME))
                {
                    return false;
                }

                //To read the xml file 
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops the field file from loading external entities or DTDs.
                xmlDoc.XmlResolver = null;

                if (string.IsNullOrEmpty(fieldName))
                {
                    return false;
                }

                //Handle the case where the field name contains multiple spaces in between words
                string[] tokens = fieldName.ToUpper().Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (tokens.Length > 0)
                {
                    fieldName = String.Empty;
                    for (int i = 0; i < tokens.Length; i++)
                    {
                        fieldName += tokens[i].Trim() + "_";
                    }
                    fieldName = fieldName.Substring(0, fieldName.Length - 1);
                }

                // a quote would break out of the XPath literal below
                if (fieldName.Contains("'"))
                {
                    return false;
                }

                xmlDoc.Load(_fundamentalDBpath + "\\" + DATABASE_NAME);

                //check for the root elements in the xml file 
                XmlElement root = xmlDoc.DocumentElement;

                //To find and check for the user entered field mnemonic in the root elements in the xml dtabase
                string nodePath = "Field[@mnemonic='" + fieldName.ToUpper().Trim() + "']";
                XmlNode node = root.SelectSingleNode(nodePath);
                // A match counts only if the element has exactly two attributes. A Field with
                // extra attributes is treated as not found.
                if ((node != null) && (node.Attributes.Count == 2))
                {
                    fieldId = node.Attributes["Id"].Value;
                    return true;
                }
                else
                {
                    //To find and check for the user entered field id in the root elements of the xml dtabase
                    nodePath = "Field[@Id='" + fieldName.ToUpper().Trim() + "']";
                    node = root.SelectSingleNode(nodePath);
                    if ((node != null) && (node.Attributes.Count == 2))
                    {
                        fieldId = node.Attributes["Id"].Value;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                // Load, parse and XPath errors all give false, with fieldId left empty.
                return false;
            }

        }

        /// <summary>
        /// get the address in string
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static string GetNamedRange(ExcelAddress address)
        {
            if (address == null)
            {
                return null;
            }
            else if (string.IsNullOrEmpty(address.Column2) && string.IsNullOrEmpty(address.Row2))
            {
                // With no second corner this gives a single cell such as "B4". Otherwise it gives
                // a range such as "B4:C9", without book or sheet.
                return address.Column + address.Row;
            }
            else
            {
                return address.Column + address.Row + ":" + address.Column2 + address.Row2;
            }
        }

        /// <summary>
        /// If evaluated paramter same as original it contains padding.
        /// Replace it with empty string (remove padding - "")
        /// Example original - "\"M_COMP_OPER\""
        /// evaluated        - "M_COMP_OPER"
        /// </summary>
        /// <param name="evaluatedParam"></param>
        /// <returns></returns>
        public static string ClearPaddingFromEvaluatedParam(string evaluatedParam)
        {
            if (evaluatedParam == null)
            {
                return null;
            }
            else
            {
                // Every quote in the text is removed, not only the outer pair.
                char c = '"';
                int padIndex = evaluatedParam.IndexOf(c.ToString());
                while (padIndex >= 0)
                {
                    evaluatedParam = evaluatedParam.Remove(padIndex, 1);
                    padIndex = evaluatedParam.IndexOf(c.ToString());
                }

                return evaluatedParam;
            }
        }

        /// <summary>
        /// If evaluated paramter same as original it contains padding.
        /// Replace it with empty string (remove padding - "")
        /// Example original - " M_COMP_OPER " if paramater type is "Optional"
        /// evaluated        - "M_COMP_OPER"
        /// </summary>
        /// <param name="evaluatedParam"></param>
        /// <returns></returns>
        public static string ClearPaddingAndSpaceFromEvaluatedParam(string evaluatedParam)
        {
            if (evaluatedParam == null)
            {
                return null;
            }
            else
            {
                char c = '"';
                int padIndex = evaluatedParam.IndexOf(c.ToString());
                while (padIndex >= 0)
                {
                    evaluatedParam = evaluatedParam.Remove(padIndex, 1);
                    padIndex = evaluatedParam.IndexOf(c.ToString());
                }

                // get index for space
                int spaceIndex = evaluatedParam.IndexOf(" ");
                while (spaceIndex >= 0)
                {
                    evaluatedParam = evaluatedParam.Remove(spaceIndex, 1);
                    spaceIndex = evaluatedParam.IndexOf(" ");
                }


                return evaluatedParam;
            }
        }

        /// <summary>
        /// Taking the Excel Address of the current cell, it returns its value.
        /// This function is used to defer the reading of the cell value to render phase
        /// </summary>
        /// <returns></returns>
        public static bool ReadCurrentCellValue(IReportReader reader, ExcelAddress address, out string value)
        {
            value = string.Empty;

            if (reader == null)
            {
                return false;
            }
            else if (address == null)
            {
                return false;
            }
            else
            {
                value = reader.ReadReport(address);
                // A report cell showing the data-function error text counts as unavailable, the
                // same as an empty cell.
                if (string.IsNullOrEmpty(value) || value == BDH_ERROR)
                { // this is the fastest method to validate that there are no dependencies on the reader.ReadReport above
                    return false;
                }
                else
                { // the report value is available and the arguments are retrieved properly.
                    return true;
                }
            }
        }


        /// <summary>
        /// From the parameters Part of given index
        /// GetBDPTicker - return the exact query string value that we can pass to MrServices - "MSFT US EQUITY"
        /// GetBDPField -  return the exact query string value that we can pass to MrServices - "PX_LAST"
        /// GetBDSTicker - return the exact query string value that we can pass to MrServices - "MSFT US EQUITY"
        /// GetBDSField -  return the exact query string value that we can pass to MrServices - "TRADE_RATING_BVAL"
        /// </summary>
        /// <param name="parameterIndex">Starting index of the optional parameters</param>
        /// <returns></returns>
        public static string ParseRequiredArguments(ExcelFormula formula, int parameterIndex, ExcelAddress excelAddress, IReportReader reader, TransparencyTool.ExcelEvaluatorDelegate excelEvaluator, bool asDate = false)
        {
            ExcelAddress evalAddress = null;
            ExcelAddress mappedAddress = null;
            string processedArgument = null;

            if (formula == null)
            {
                return null;
            }
            else if (formula.Params == null)
            {
                // issue with parsing the formula v3
                return null;
            }
            else if (parameterIndex >= formula.Params.Length)
            {
                // given index is not with-in the length
                return null;
            }
            else
            {
                try
                {
                    //Do the concatenation before reading the value
                    if (formula.Params[parameterIndex].Contains("&"))
                    {
                        // This writes the joined, quoted result back into formula.Params, so later
                        // readers of the formula see the evaluated string and not the original "&"
                        // expression.
                        formula.Params[parameterIndex] = EvaluateConcatenatedParams(formula.Params[parameterIndex], excelAddress, reader, excelEvaluator, asDate);
                    }
                    evalAddress = GetEvalAddress(formula.Params[parameterIndex], excelAddress);
                    // Each choice collapses to evalAddress's book or sheet, so the evaluator
                    // always gets the resolved address.
                    processedArgument = excelEvaluator(excelAddress.Book != evalAddress.Book ? evalAddress.Book : excelAddress.Book,
                                                       excelAddress.Sheet != evalAddress.Sheet ? evalAddress.Sheet : excelAddress.Sheet,
                                                       TransparencyRequestUtils.GetNamedRange(evalAddress), asDate);
                    // An empty result, or one equal to the raw parameter, means Excel did not
                    // evaluate it. The value is then read from the report instead.
                    if (!string.IsNullOrEmpty(processedArgument) && processedArgument != formula.Params[parameterIndex])
                    {
                        // the excel evaluation function returned the report value,
                        // and not the formula itself, which implies we could parse it.
                        return processedArgument;
                    }
                    else
                    { // something isn't right, the given argument in the formula is not being evaluated correctly.
                        // fallback to read the report. This implies a known dependency, most likely for a pre-text based error.
                        mappedAddress = GetEvalAddress(formula.Params[parameterIndex], excelAddress);
                        return reader.ReadReport(mappedAddress);
                    }
                }
                catch // if the address is not valid then it could be the ticker or field
                {
                    if (excelEvaluator == null)
                    {
                        processedArgument = TransparencyRequestUtils.ClearPaddingFromEvaluatedParam(formula.Params[parameterIndex]);
                    }
                    else
                    {
                        processedArgument = excelEvaluator(excelAddress.Book, excelAddress.Sheet, formula.Params[parameterIndex], asDate);
                    }
                    return processedArgument;
                }
            }
        }

        /// <summary>
        /// Parse the list of key/value pairs to form a dictionary.
        /// BDS!$B$4,"cols=2;rows=15"
        /// currang[i] - "cols=2;rows=15"
        /// values[use the next param] - "MOST_RECENT,IJ00AB"
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="startingIndex"></param>
        /// <param name="excelAddress"></param>
        /// <param name="reader"></param>
        /// <param name="excelEvaluator"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ParseOptionalArguments(ExcelFormula formula, int startingIndex, ExcelAddress excelAddress, IReportReader reader, TransparencyTool.ExcelEvaluatorDelegate excelEvaluator)
        {
            Dictionary<string, string> arguments;
            // The registry switch picks the parser. Only the refactored path keeps currency values
            // in mixed case and evaluates expressions through Excel.
            if (ApiRegistrySettings.IsEnabledForLowerCaseDTV2)
            {
                arguments = ParseOptionalArgumentsRefactored(formula, startingIndex, excelAddress, reader, excelEvaluator);
            }
            else
            {
                arguments = ParseOptionalArgumentsLegacy(formula, startingIndex, excelAddress, reader);
            }
            return arguments;
        }

        /// <summary>
        /// Parse the list of key/value pairs to form a dictionary.
        /// Attempts to handle key/value honouring syntax being either "key=val" or key, val, where the later allows for 2d tables for example
        /// FX is currently the exception to uppercase mnemonic method
        /// It also attempts to handle the optional argument values tokenized as string or expration evaluation
        /// BDP!$C$3,"FX=USD"
        /// BDP(C3,"FX="&D2)
        /// BDP(C3,"CURRENCY",D2)
        /// BDP(C3,FLDS,D2)
        /// BDP(C3,FLDS1&FLDS2,D2)
        /// BDP(C3,FLDS(1),D2)
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="startingIndex"></param>
        /// <param name="excelAddress"></param>
        /// <param name="reader"></param>
        /// <param name="excelEvaluator"></param>
        /// <returns></returns>
        private static Dictionary<string, string> ParseOptionalArgumentsRefactored(ExcelFormula formula, int startingIndex, ExcelAddress excelAddress, IReportReader reader, TransparencyTool.ExcelEvaluatorDelegate excelEvaluator)
        {
            if (formula == null)
            {
                return null;
            }
            else if (formula.Params == null)
            {
                // issue with parsing the formula v3
                return null;
            }
            else if (startingIndex > formula.Params.Length)
            {
                // given index is not with-in the length
                return null;
            }
            else
            {
                string[] keyTokens = null;
                bool isKeyReference = false;
                bool isValReference = false;
                Dictionary<string, string> arguments = new Dictionary<string, string>();

                try
                {
                    for (int index = startingIndex; index < formula.Params.Length; index++)
                    {
                        if (formula.Params[index].Contains("&"))
                        {
                            try
                            {
                                // The evaluator is null here, so parts that are not cell addresses
                                // fail inside EvaluateConcatenatedParams. The parameter is then
                                // left as written and handled by the reference or expression
                                // checks below.
                                formula.Params[index] = EvaluateConcatenatedParams(formula.Params[index], excelAddress, reader, null);
                            }
                            catch
                            {
                                // unable to concat, deferring to the next phase
                            }
                        }
                        ExcelAddress address;
                        string currentArg = formula.Params[index];
                        // The parameters alternate between key and value. keyTokens stays non-null
                        // only while a "key, val" pair waits for its value. A "key=val" argument
                        // resolves itself, so ProcessKeys returns null and the next parameter is
                        // read as a key again.
                        if (keyTokens == null)
                        {
                            isKeyReference = ExcelAddress.TryParse(currentArg, out address, false);
                            if (isKeyReference)
                            {
                                // A key reference is read from the report and not evaluated, so a
                                // cell holding "FPERIOD=CQ3" is split like a literal "key=val".
                                ExcelAddress currentAddress = GetEvalAddress(formula.Params[index], excelAddress);
                                currentArg = reader.ReadReport(currentAddress);
                            }
                            else if (currentArg.Contains("(") || !currentArg.StartsWith("\""))
                            {
                                // possibly an expression, evaluate formula (fails on dependency)
                                currentArg = excelEvaluator(excelAddress.Book, excelAddress.Sheet, currentArg, false);
                            }
                            keyTokens = ProcessKeys(currentArg, arguments);
                        }
                        else
                        {
                            isValReference = ExcelAddress.TryParse(currentArg, out address, false);
                            if (isValReference)
                            {
                                // The value's own book and sheet are kept; only those it lacks come from the formula's address.
                                ExcelAddress currentAddress = GetEvalAddress(currentArg, excelAddress);
                                currentArg = reader.ReadReport(currentAddress);
                            }
                            else if (currentArg.Contains("(") || !currentArg.StartsWith("\""))
                            {
                                // possibly an expression, evaluate formula (fails on dependency)
                                currentArg = excelEvaluator(excelAddress.Book, excelAddress.Sheet, currentArg, false);
                            }
                            // The previous parameter is passed in raw here. That is why
                            // Params[index - 1] must still hold the key argument as written, and
                            // index must be above startingIndex on this branch.
                            ProcessValues(formula.Params[index - 1], keyTokens, isKeyReference, isValReference, currentArg, arguments);
                            keyTokens = null;
                            isKeyReference = false;
                            isValReference = false;
                        }
                    }
                    return arguments;
                }
                catch (Exception)
                {
                    // Instead of blowing up, return what has been parsed so far.
                    return arguments;
                }
            }
        }

        /// <summary>
        /// Parse the list of key/value pairs honouring either the "key=val" comma-tokenized syntax, and "key, val" comma-tokenized syntax
        /// It might not work well if, when using key-values pairs of the second syntax, the values could be empty.
        /// For example to indicate multiple currencies? BDH entries? Hypothetically one might use something like "FX,,USD,EUR,JPY", but probably another syntax must be supported
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="startingIndex"></param>
        /// <param name="excelAddress"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static Dictionary<string, string> ParseOptionalArgumentsLegacy(ExcelFormula formula, int startingIndex, ExcelAddress excelAddress, IReportReader reader)
        {
            ExcelAddress evalAddress = null;
            string result = string.Empty;
            string[] currentArgTokens = null;
            string[] resultTokens = null;

            if (formula == null)
            {
                return null;
            }
            else if (formula.Params == null)
            {
                // issue with parsing the formula v3
                return null;
            }
            else if (startingIndex > formula.Params.Length)
            {
                // given index is not with-in the length
                return null;
            }
            else
            {
                Dictionary<string, string> arguments = new Dictionary<string, string>();

                try
                {
                    for (int index = startingIndex; index < formula.Params.Length; index++)
                    {
                        try
                        {
                            if (formula.Params[index].Contains("&"))
                            {
                                formula.Params[index] = EvaluateConcatenatedParams(formula.Params[index], excelAddress, reader, null);
                            }
                            evalAddress = GetEvalAddress(formula.Params[index], excelAddress);
                            result = reader.ReadReport(evalAddress);
                            // An empty report value leaves no tokens, so indexing [0] below
                            // throws. The catch then re-parses the raw parameter text as a
                            // literal.
                            currentArgTokens = result.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                            // look at the first element key= val to check value exist in it
                            if (currentArgTokens[0].IndexOf("=") > 0)
                            {
                                // parameters
                                // FPERIOD="CQ3"
                                // CURRENCY="EUR"
                                for (int i = 0; i < currentArgTokens.Length; i++)
                                {
                                    string[] paramForKeyValue = currentArgTokens[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (paramForKeyValue.Length == 2)
                                    {
                                        // The lookup uses the key before FormatMnemonic, but Add
                                        // stores the formatted key. A key with inner spaces is
                                        // therefore checked and overwritten under a different name
                                        // than the one stored. Add can also throw on that stored
                                        // name, and the throw sends this parameter to the outer
                                        // catch.
                                        if (!arguments.ContainsKey(ClearPaddingFromEvaluatedParam(paramForKeyValue[0].Trim().ToUpper())))
                                        {
                                            arguments.Add(
                                                FormatMnemonic(ClearPaddingFromEvaluatedParam(paramForKeyValue[0].Trim().ToUpper())),
                                                // Now it is checked that there is some value is given as per FPERIOD="" then remove the double quotes
                                                ClearPaddingFromEvaluatedParam(paramForKeyValue[1].Trim().ToUpper()));
                                        }
                                        else
                                        {
                                            arguments[ClearPaddingFromEvaluatedParam(paramForKeyValue[0].Trim().ToUpper())] =
                                                ClearPaddingFromEvaluatedParam(paramForKeyValue[1].Trim().ToUpper());
                                        }
                                    }
                                }

                            }
                            // if the result dosent have values like key=val
                            else
                            {
                                // takes the value of the next Param if it is there
                                try
                                {
                                    // In "key, val" syntax the next parameter is always taken as
                                    // the value. index is advanced past it even when the counts
                                    // differ and nothing is added.
                                    if (index + 1 < formula.Params.Length)
                                    {
                                        evalAddress = GetEvalAddress(formula.Params[index + 1], excelAddress);
                                        result = reader.ReadReport(evalAddress);
                                        resultTokens = result.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (currentArgTokens.Length == resultTokens.Length)
                                        {
                                            for (int i = 0; i < currentArgTokens.Length; i++)
                                            {
                                                if (!arguments.ContainsKey(ClearPaddingFromEvaluatedParam(currentArgTokens[i].Trim().ToUpper())))
                                                {
                                                    arguments.Add(
                                                            FormatMnemonic(ClearPaddingFromEvaluatedParam(currentArgTokens[i].Trim().ToUpper())),
                                                            ClearPaddingFromEvaluatedParam(resultTokens[i].Trim().ToUpper()));
                                                }
                                                else
                                                {
                                                    arguments[ClearPaddingFromEvaluatedParam(currentArgTokens[i].Trim().ToUpper())] =
                                                    ClearPaddingFromEvaluatedParam(resultTokens[i].Trim().ToUpper());
                                                }
                                            }
                                        }
                                    }
                                    // Consumes the next element of param as well 
                                    index++;
                                }
                                catch
                                {
                                    // takes the values as split tokens
                                    if (index + 1 < formula.Params.Length)
                                    {
                                        resultTokens = formula.Params[index + 1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (currentArgTokens.Length == resultTokens.Length)
                                        {
                                            for (int i = 0; i < currentArgTokens.Length; i++)
                                            {
                                                if (!arguments.ContainsKey(ClearPaddingFromEvaluatedParam(currentArgTokens[i].Trim().ToUpper())))
                                                {
                                                    arguments.Add(
                                                            FormatMnemonic(ClearPaddingFromEvaluatedParam(currentArgTokens[i].Trim().ToUpper())),
                                                            ClearPaddingFromEvaluatedParam(resultTokens[i].Trim().ToUpper()));
                                                }
                                                else
                                                {
                                                    arguments[ClearPaddingFromEvaluatedParam(currentArgTokens[i].Trim().ToUpper())] =
                                                    ClearPaddingFromEvaluatedParam(resultTokens[i].Trim().ToUpper());
                                                }
                                            }
                                        }
                                    }
                                    index++;
                                }
                            }


                        }
                        catch // parametrs are passed as key=val
                        {
                            // Reached when the parameter is not a readable reference. It is split
                            // as literal text with commas, but the fallback below uses the culture
                            // list separator.
                            currentArgTokens = formula.Params[index].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                            // look at the first element key= val to check value exist in it
                            if (currentArgTokens[0].IndexOf("=") > 0)
                            {
                                // parameters
                                // FPERIOD="CQ3"
                                // CURRENCY="EUR"
                                for (int i = 0; i < currentArgTokens.Length; i++)
                                {
                                    string[] paramForKeyValue = currentArgTokens[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (paramForKeyValue.Length == 2)
                                    {
                                        if (!arguments.ContainsKey(ClearPaddingFromEvaluatedParam(paramForKeyValue[0].Trim().ToUpper())))
                                        {
                                            arguments.Add(
                                                FormatMnemonic(ClearPaddingFromEvaluatedParam(paramForKeyValue[0].Trim().ToUpper())),
                                                // Now it is checked that there is some value is given as per FPERIOD="" then remove the double quotes
                                                ClearPaddingFromEvaluatedParam(paramForKeyValue[1].Trim().ToUpper()));
                                        }
                                        else
                                        {
                                            arguments[ClearPaddingFromEvaluatedParam(paramForKeyValue[0].Trim().ToUpper())] =
                                                ClearPaddingFromEvaluatedParam(paramForKeyValue[1].Trim().ToUpper());
                                        }

                                    }
                                }

                            }
                            // key, val
                            else
                            {
                                // takes the value of the next Param if it is there
                                if (index + 1 < formula.Params.Length)
                                {
                                    try
                                    {
                                        ExcelAddress newAddress = new ExcelAddress(formula.Params[index + 1], false);
                                        evalAddress = GetEvalAddress(formula.Params[index + 1], excelAddress);
                                        result = reader.ReadReport(evalAddress);
                                        if (!arguments.ContainsKey(ClearPaddingFromEvaluatedParam(formula.Params[index].Trim().ToUpper())))
                                        {
                                            arguments.Add(
                                                   FormatMnemonic(ClearPaddingFromEvaluatedParam(formula.Params[index].Trim().ToUpper())),
                                                   ClearPaddingFromEvaluatedParam(result).ToUpper());
                                        }
                                        else
                                        {
                                            arguments[ClearPaddingFromEvaluatedParam(formula.Params[index].Trim().ToUpper())] =
                                                ClearPaddingFromEvaluatedParam(result).ToUpper();
                                        }
                                    }
                                    catch
                                    {
                                        // Fix for inconsistent error when value split is used for optional param parsing
                                        // BDS(A4,FLDS",J26
                                        string[] keyTokens = formula.Params[index].Trim().Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
                                        string[] valTokens = formula.Params[index + 1].Trim().Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
                                        if (keyTokens.Length == valTokens.Length)
                                        {
                                            for (int i = 0; i < keyTokens.Length; i++)
                                            {
                                                if (!arguments.ContainsKey(ClearPaddingFromEvaluatedParam(keyTokens[i].Trim().ToUpper())))
                                                {
                                                    arguments.Add(
                                                            FormatMnemonic(ClearPaddingFromEvaluatedParam(keyTokens[i].Trim().ToUpper())),
                                                            ClearPaddingFromEvaluatedParam(valTokens[i].Trim().ToUpper()));
                                                }
                                                else
                                                {
                                                    arguments[ClearPaddingFromEvaluatedParam(keyTokens[i].Trim().ToUpper())] =
                                                        ClearPaddingFromEvaluatedParam(valTokens[i].Trim().ToUpper());
                                                }
                                            }
                                        }
                                    }
                                }
                                // Skips the value parameter just consumed, whether or not a pair
                                // was added.
                                index++;
                            }
                        }
                    }
                    return arguments;
                }
                catch (Exception)
                {
                    return arguments;
                }
            }
        }

        /// <summary>
        /// Extract the given string "cols=2;rows=15" into dimension
        /// </summary>
        /// <param name="resultRange"></param>
        /// <returns></returns>
        public static BdhDimension GetBdhDimension(string resultRange)
        {
            Match m = _regexDimensions.Match(resultRange);
            BdhDimension dimension;

            if (m.Success)
            {
                // Digits come from the regex, so only an overflow beyond int range can throw here.
                dimension.Columns = Convert.ToInt32(m.Groups[1].Value, 10);
                dimension.Rows = Convert.ToInt32(m.Groups[2].Value, 10);
            }
            else
            {
                // no dimension found, default to an empty range
                dimension.Columns = 0;
                dimension.Rows = 0;
            }

            return dimension;
        }


        public static string HandleEscapeCharacterInExcelAddress(string address)
        {
            try
            {
                if (String.IsNullOrEmpty(address))
                {
                    return String.Empty;
                }
                else
                {                   
                    string book = string.Empty;
                    string sheet = string.Empty;
                    ExcelAddress excelAddress = new ExcelAddress(address, false);

                    if (!string.IsNullOrEmpty(excelAddress.Book))
                    {
                        // Single quotes in book and sheet names are doubled, as Excel formula
                        // syntax requires for quoted names.
                        book = excelAddress.Book.Replace("'", "''");
                    }
                    if (!string.IsNullOrEmpty(excelAddress.Sheet))
                    {
                        sheet = excelAddress.Sheet.Replace("'", "''");
                    }
                    return new ExcelAddress(book, sheet, excelAddress.Column, excelAddress.Row, excelAddress.Column2, excelAddress.Row2).ToString();
                }
            }
            catch
            {
                // An unparseable address is returned unchanged and not escaped.
                return address;
            }
        }

        public static bool FormatExpectedValue(string expectedValue, out string formattedExpectedValue)
        {
            double expectedDoubleValue = 0;
            formattedExpectedValue = string.Empty;
            try
            {
                // Parsing follows the user's culture, so "1.234,5" is read correctly under a
                // German locale. Exponent notation is not accepted and falls to the string branch.
                if (double.TryParse(expectedValue, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out expectedDoubleValue))
                {
                    if (ApiRegistrySettings.IsEnabledDTExpectedValueRounding)
                    {
                        // Output is always invariant with two decimals. Example: 23.897987 becomes
                        // "23.90" and 1234 becomes "1234.00".
                        formattedExpectedValue = expectedDoubleValue.ToString("#0.00", CultureInfo.InvariantCulture); // 23.897987 -> 23.90 ROUNDING off the double value
                    }
                    else
                    {
                        // Invariant culture gives a '.' decimal separator whatever the user's
                        // locale.
                        formattedExpectedValue = expectedDoubleValue.ToString(CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                else if (ApiRegistrySettings.IsDisabledStringValueTransparency) // Disabling the string value transparency
                {
                    return false;
                }
                else
                {
                    //else return original value as string ( BSTR )
                    formattedExpectedValue = expectedValue;
                    return true;
                }
            }
            catch
            {
                return false;
            }           
        }

        public static string GetServicePeriodCode(string period)
        {
            if (_bdhPeriodicMapper == null)
            {
                BuildFiscalPeriodMapper();
            }

            // will be null if period doesn't exist
            string requestPeriod = string.Empty;
            // A null period throws ArgumentNullException. An unknown period leaves the result
            // null. Keys are case-sensitive upper case, such as "FQ1".
            _bdhPeriodicMapper.TryGetValue(period, out requestPeriod);
            return requestPeriod;
        }

        public static TransparencyDataParameters GetTransparencyParametersByCode(string code)
        {
            if (_periodicCodeToTransparencyParameterMapper == null)
            {
                BuildPeriodicCodeToTransparencyParameterMapper();
            }

            // will be null if period doesn't exist
            TransparencyDataParameters transparencyParam = null;
            // A null code throws. An unknown code returns null. "5000" maps only to FY1, never to
            // the plain "FY" alias.
            _periodicCodeToTransparencyParameterMapper.TryGetValue(code, out transparencyParam);
            return transparencyParam;
        }

        public static bool IsValidPeriod(string period)
        {
            if (string.IsNullOrEmpty(period))
            {
                return false;
            }

            if (_periodicMapper == null)
            {
                BuildFiscalPeriodMapper();
            }
            // The list holds two-letter prefixes, so "FQ1" or "fy2" are not valid here, only "fq"
            // or "FY".
            return _periodicMapper.Contains(period.Trim().ToLower());
        }

        private static string[] ProcessKeys(string currentArg, Dictionary<string, string> arguments)
        {
            string[] keyTokens = currentArg.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Only the first token decides the syntax. "A=1,B" is treated as key=val, and "B" is
            // dropped because it does not split into two parts.
            if ((keyTokens.Length > 0) && (keyTokens[0].IndexOf("=") > 0))
            {
                foreach (var keyToken in keyTokens)
                {
                    string[] keyValuePair = keyToken.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValuePair.Length == 2)
                    {
                        string key = FormatMnemonic(ClearPaddingFromEvaluatedParam(keyValuePair[0].Trim().ToUpper()));
                        string value = ClearPaddingFromEvaluatedParam(keyValuePair[1].Trim());
                        arguments[key] = UpperCaseValueGivenKey(key, value);
                    }
                }
                // Returning null tells the caller that these pairs are already stored, so the next
                // parameter is parsed as a new key and not as a value.
                keyTokens = null; // we've processed the key-value pairs already, set to null to prevent further processing
            }
            return keyTokens;
        }

        private static void ProcessValues(string previousArg, string[] keyTokens, bool keyIsReference, bool valIsReference, string currentArg, Dictionary<string, string> arguments)
        {
            string[] valTokens;
            // When both key and value are cell references, one cell holds the values joined by the
            // list separator. Unless the setting is on, the keys are split from that same value
            // text, replacing the key tokens.
            if (keyIsReference && valIsReference)
            { // concatenated is for period and currency
                valTokens = currentArg.Trim().Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
                if (!ApiRegistrySettings.IsEnabledForDrqs38361029Fix) // DRQs 38361029
                {
                    keyTokens = currentArg.Trim().Split(new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            else
            { // this logic is weird, because it expects two comma-split tokens even when one side is no reference
                valTokens = currentArg.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // MPF20130510,FPERIOD - we do not want the MPF201250510 to be the value
            if (valTokens.Length == keyTokens.Length)
            {
                for (int i = 0; i < keyTokens.Length; i++)
                {
                    string key = FormatMnemonic(ClearPaddingFromEvaluatedParam(keyTokens[i].Trim().ToUpper()));
                    string value = ClearPaddingFromEvaluatedParam(valTokens[i].Trim());

                    // Attempt to abstract upper case handling for series currency
                    arguments[key] = UpperCaseValueGivenKey(key, value);
                }
            }
        }

        /// <summary>
        /// Determines if a value is to be uppercased given a key
        /// For example, FX keeps a lower case last letter to handle XCu style currencies
        /// </summary>
        /// <param name="k">key</param>
        /// <param name="v">value</param>
        /// <returns>the value, uppercased unless the key indicates its case is to be preserved</returns>
        private static string UpperCaseValueGivenKey(string k, string v)
        {
            // by default upper the case
            bool shouldUpperCase = true;

            // Only currency keys may keep their case. Example: "USDp" stays "USDp", while "usd"
            // and "UsDp" become "USD" and "USDP".
            if (k == "CURRENCY" || k == "FX" || k == "CURR")
            {
                // if the series currency ends with an lower case, but the rest of its characters are uppercased,
                // then we don't change case, we uppercase otherwise, USDp remains USDp, EURp remains EURp, 
                // XCu tickers must remain lower case
                if (v.Length > 0 && Char.IsLower(v[v.Length - 1]))
                {
                    bool shouldPreserveCase = true;
                    for (int i = 0; i < v.Length - 1; ++i)
                    {
                        if (Char.IsLower(v[i]))
                        {
                            shouldPreserveCase = false;
                            break;
                        }
                    }
                    if (shouldPreserveCase)
                    {
                        shouldUpperCase = false;
                    }
                }
            }

            if (!shouldUpperCase)
            {
                return v;
            }
            else
            {
                return v.ToUpper();
            }
        }

        /// <summary>
        /// Evaluates a parameter concatenated with &amp; into a single quoted string.
        /// Cell references are read from the report, other parts are evaluated by Excel.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="excelAddress"></param>
        /// <param name="reader"></param>
        /// <param name="excelEvaluator"></param>
        /// <param name="asDate"></param>
        /// <returns></returns>
        private static string EvaluateConcatenatedParams(string parameter, ExcelAddress excelAddress, IReportReader reader, TransparencyTool.ExcelEvaluatorDelegate excelEvaluator, bool asDate = false)
        {
            // Splitting on '&' also splits an ampersand inside a quoted literal.
            // RemoveEmptyEntries drops the empty parts around "&&".
            string[] parts = parameter.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder concatenated = new StringBuilder();
            ExcelAddress partAddress = null;

            // The result is wrapped in one pair of quotes so it reads like a string literal.
            // Example: "\"FX=\"" & D2 with D2 = EUR gives "\"FX=EUR\"".
            concatenated.Append('"');
            for (int i = 0; i < parts.Length; i++)
            {
                // A quoted "+" or "-" part is appended with its quotes, so the result may hold
                // inner quotes. Readers strip these later with ClearPaddingFromEvaluatedParam.
                if (!ApiRegistrySettings.IsDisabledSignPrefix)
                {
                    // sign prefixes are kept as they are
                    if (parts[i] == "\"+\"" || parts[i] == "\"-\"")
                    {
                        concatenated.Append(parts[i]);
                        continue;
                    }
                }

                // Each part is tried as a cell address first. If the address parse or the report
                // read throws, the part is evaluated by Excel. If Excel returns empty, the
                // unquoted text is used.
                try
                {
                    partAddress = GetEvalAddress(parts[i], excelAddress);
                    concatenated.Append(ClearPaddingFromEvaluatedParam(reader.ReadReport(partAddress)));
                }
                catch // not an address, let excel evaluate the part
                {
                    string part = ClearPaddingFromEvaluatedParam(parts[i]);
                    // A null evaluator throws here and not in the address path, so callers that
                    // pass null rely on every part being a readable address.
                    string evaluatedPart = excelEvaluator(excelAddress.Book, excelAddress.Sheet, part, asDate);
                    if (!string.IsNullOrEmpty(evaluatedPart))
                    {
                        concatenated.Append(evaluatedPart);
                    }
                    else
                    {
                        concatenated.Append(part);
                    }
                }
            }
            concatenated.Append('"');

            return concatenated.ToString();
        }

        /// <summary>
        /// Builds the full address of the parameter, taking the missing book and sheet from the given address
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="excelAddress"></param>
        /// <returns></returns>
        private static ExcelAddress GetEvalAddress(string parameter, ExcelAddress excelAddress)
        {
            // The parameter must parse as an address, or the constructor's exception reaches the
            // caller. Several callers use that exception to mean "not a reference".
            ExcelAddress evalAddress = new ExcelAddress(parameter, false);

            if (string.IsNullOrEmpty(evalAddress.Book))
            {
                if (string.IsNullOrEmpty(evalAddress.Sheet))
                {
                    // Book and sheet missing from the parameter are taken from the formula's own
                    // address. Example: "B4" in [Book1]Sheet1 becomes "[Book1]Sheet1!B4".
                    evalAddress = new ExcelAddress(string.Format("[{0}]{1}!{2}", excelAddress.Book, excelAddress.Sheet, evalAddress.LocalAddress), false);
                }
                else
                {
                    evalAddress = new ExcelAddress(string.Format("[{0}]{1}!{2}", excelAddress.Book, evalAddress.Sheet, evalAddress.LocalAddress), false);
                }
            }
            else if (string.IsNullOrEmpty(evalAddress.Sheet))
            {
                evalAddress = new ExcelAddress(string.Format("[{0}]{1}!{2}", evalAddress.Book, excelAddress.Sheet, evalAddress.LocalAddress), false);
            }

            return evalAddress;
        }

        /// <summary>
        /// Build periodic mapper for fast handling
        /// </summary>
        private static void BuildFiscalPeriodMapper()
        {
            _bdhPeriodicMapper = new Dictionary<string, string>();
            // Prefixes are calendar type (c, f, a) plus periodicity (q, s, y), used by
            // IsValidPeriod.
            _periodicMapper = new List<string>() { "cq", "cs", "cy", "fq", "fs", "fy", "aq", "as", "ay" };

            // default quarterly and annual - EF1..
            //fiscal
            _bdhPeriodicMapper.Add("FQ1", "1000");
            _bdhPeriodicMapper.Add("FQ2", "2000");
            _bdhPeriodicMapper.Add("FQ3", "3000");
            _bdhPeriodicMapper.Add("FQ4", "4000");

            // Semi-annual codes sit at the second and fourth quarter bases plus 500.
            _bdhPeriodicMapper.Add("FS1", "2500");
            _bdhPeriodicMapper.Add("FS2", "4500");

            // Addition of "FY" filing to FY1
            // Now we support both "FY1" and "FY" for all years
            _bdhPeriodicMapper.Add("FY1", "5000");
            _bdhPeriodicMapper.Add("FY", "5000");

            //calendar
            _bdhPeriodicMapper.Add("CQ1", "11000");
            _bdhPeriodicMapper.Add("CQ2", "12000");
            _bdhPeriodicMapper.Add("CQ3", "13000");
            _bdhPeriodicMapper.Add("CQ4", "14000");

            _bdhPeriodicMapper.Add("CS1", "12500");
            _bdhPeriodicMapper.Add("CS2", "14500");

            // Addition of "CY" filing to CY1
            // Now we support both "CY1" and "CY" for all years
            _bdhPeriodicMapper.Add("CY1", "15000");
            _bdhPeriodicMapper.Add("CY", "15000");

            //actual
            _bdhPeriodicMapper.Add("AQ1", "21000");
            _bdhPeriodicMapper.Add("AQ2", "22000");
            _bdhPeriodicMapper.Add("AQ3", "23000");
            _bdhPeriodicMapper.Add("AQ4", "24000");

            _bdhPeriodicMapper.Add("AS1", "22500");
            _bdhPeriodicMapper.Add("AS2", "24500");

            // Addition of "AY" filing to AY1
            // Now we support both "AY1" and "AY" for all years
            _bdhPeriodicMapper.Add("AY1", "25000");
            _bdhPeriodicMapper.Add("AY", "25000");
        }

        private static void BuildPeriodicCodeToTransparencyParameterMapper()
        {
            _periodicCodeToTransparencyParameterMapper = new Dictionary<string, TransparencyDataParameters>();
            _periodicCodeToTransparencyParameterMapper.Add("1000", new TransparencyDataParameters() { CalendarType = "Fiscal", Periodicity = "Quarter", PeriodString = "FQ1" });
            _periodicCodeToTransparencyParameterMapper.Add("2000", new TransparencyDataParameters() { CalendarType = "Fiscal", Periodicity = "Quarter", PeriodString = "FQ2" });
            _periodicCodeToTransparencyParameterMapper.Add("3000", new TransparencyDataParameters() { CalendarType = "Fiscal", Periodicity = "Quarter", PeriodString = "FQ3" });
            _periodicCodeToTransparencyParameterMapper.Add("4000", new TransparencyDataParameters() { CalendarType = "Fiscal", Periodicity = "Quarter", PeriodString = "FQ4" });

            _periodicCodeToTransparencyParameterMapper.Add("2500", new TransparencyDataParameters() { CalendarType = "Fiscal", Periodicity = "SemiAnnual", PeriodString = "FS1" });
            _periodicCodeToTransparencyParameterMapper.Add("4500", new TransparencyDataParameters() { CalendarType = "Fiscal", Periodicity = "SemiAnnual", PeriodString = "FS2" });

            _periodicCodeToTransparencyParameterMapper.Add("5000", new TransparencyDataParameters() { CalendarType = "Fiscal", Periodicity = "Annual", PeriodString = "FY1" });

            //calendar
            _periodicCodeToTransparencyParameterMapper.Add("11000", new TransparencyDataParameters() { CalendarType = "Calendar", Periodicity = "Quarter", PeriodString = "CQ1" });
            _periodicCodeToTransparencyParameterMapper.Add("12000", new TransparencyDataParameters() { CalendarType = "Calendar", Periodicity = "Quarter", PeriodString = "CQ2" });
            _periodicCodeToTransparencyParameterMapper.Add("13000", new TransparencyDataParameters() { CalendarType = "Calendar", Periodicity = "Quarter", PeriodString = "CQ3" });
            _periodicCodeToTransparencyParameterMapper.Add("14000", new TransparencyDataParameters() { CalendarType = "Calendar", Periodicity = "Quarter", PeriodString = "CQ4" });

            _periodicCodeToTransparencyParameterMapper.Add("12500", new TransparencyDataParameters() { CalendarType = "Calendar", Periodicity = "SemiAnnual", PeriodString = "CS1" });
            _periodicCodeToTransparencyParameterMapper.Add("14500", new TransparencyDataParameters() { CalendarType = "Calendar", Periodicity = "SemiAnnual", PeriodString = "CS2" });

            _periodicCodeToTransparencyParameterMapper.Add("15000", new TransparencyDataParameters() { CalendarType = "Calendar", Periodicity = "Annual", PeriodString = "CY1" });

            //actual
            _periodicCodeToTransparencyParameterMapper.Add("21000", new TransparencyDataParameters() { CalendarType = "Actual", Periodicity = "Quarter", PeriodString = "AQ1" });
            _periodicCodeToTransparencyParameterMapper.Add("22000", new TransparencyDataParameters() { CalendarType = "Actual", Periodicity = "Quarter", PeriodString = "AQ2" });
            _periodicCodeToTransparencyParameterMapper.Add("23000", new TransparencyDataParameters() { CalendarType = "Actual", Periodicity = "Quarter", PeriodString = "AQ3" });
            _periodicCodeToTransparencyParameterMapper.Add("24000", new TransparencyDataParameters() { CalendarType = "Actual", Periodicity = "Quarter", PeriodString = "AQ4" });

            _periodicCodeToTransparencyParameterMapper.Add("22500", new TransparencyDataParameters() { CalendarType = "Actual", Periodicity = "SemiAnnual", PeriodString = "AS1" });
            _periodicCodeToTransparencyParameterMapper.Add("24500", new TransparencyDataParameters() { CalendarType = "Actual", Periodicity = "SemiAnnual", PeriodString = "AS2" });

            _periodicCodeToTransparencyParameterMapper.Add("25000", new TransparencyDataParameters() { CalendarType = "Actual", Periodicity = "Annual", PeriodString = "AY1" });
        }

        /// <summary>
        /// Aliases share values (S1 and SA1 are 2500, Y, Y1, A and A1 are 5000), so parsing any
        /// alias gives the same code. Quarter bases match the FQn codes in the fiscal period map.
        /// </summary>
        private enum FPeriodEnum
        {
            C1 = 1050,
            C2 = 2050,
            C3 = 3050,
            C4 = 4050,
            Q1 = 1000,
            Q2 = 2000,
            Q3 = 3000,
            Q4 = 4000,
            S1 = 2500,
            SA1 = 2500,
            S2 = 4500,
            SA2 = 4500,
            Y = 5000,
            Y1 = 5000,
            A = 5000,
            A1 = 5000
        };

        public static string ConvertToPeriodCode(string fiscalPeriod, string filingStatus)
        {
            try
            {
                // Enum.Parse with ignoreCase accepts "MostRecent" or "MOSTRECENT". An unknown
                // name, an empty string or null throws, and the catch below turns that into an
                // empty string.
                FilingStatusCombinationEnum filingStatusEnum = (TransparencyRequestUtils.FilingStatusCombinationEnum)Enum.Parse(typeof(FilingStatusCombinationEnum), filingStatus, true);
                FPeriodEnum fPeriodEnum = (TransparencyRequestUtils.FPeriodEnum)Enum.Parse(typeof(FPeriodEnum), fiscalPeriod, true);
                // The period code is the filing-status offset plus the period base, so the bases
                // must stay apart by more than the largest offset (25). Example: "restated" (25)
                // with "Q3" (3000) gives "3025", and "mostrecent" (0) with "Y" (5000) gives
                // "5000".
                int periodCode = (int)filingStatusEnum + (int)fPeriodEnum;
                return periodCode.ToString();
            }
            catch
            {
                // An empty string means the status or period name was not recognised. Callers must
                // treat it as "no code" and not as a valid period.
                return string.Empty;
            }
        }

        /// <summary>
        /// These offsets are added to an FPeriodEnum base. Keep them below 50 so a quarter code
        /// such as 1000+25 can never reach the C-style bases at n050.
        /// </summary>
        private enum FilingStatusCombinationEnum
        {
            mostrecent = 0,
            preliminary = 10,
            original = 15,
            restated = 25,
            earnings = 20
        };

        /// <summary>
        /// BDP require that the mnemonics be with _ replacing space.
        /// </summary>
        /// <param name="mnemonic"></param>
        /// <returns></returns>
        public static string FormatMnemonic(string mnemonic)
        {
            if (string.IsNullOrEmpty(mnemonic))
            {
                return mnemonic;
            }

            //Handle the case where the mnemonic contains multiple spaces in between words
            string[] tokens = mnemonic.ToUpper().Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length > 0)
            {
                mnemonic = String.Empty;
                for (int i = 0; i < tokens.Length; i++)
                {
                    mnemonic += tokens[i].Trim() + "_";
                }
                mnemonic = mnemonic.Substring(0, mnemonic.Length - 1);
            }
            return mnemonic;
        }

    }
}
