/*
 * Turns Excel cell contents into request parameter objects, and builds the request managers and
 * viewer links used for data transparency. GetRequestParams parses the cell's formula and, when
 * the outer function is neither BDH nor BDP, pulls a BDH or BDP call out of its parameters. It
 * then picks the parameter type from the resulting function name. GetRequestManager ties each
 * manager to the shared tool, and only the transparency manager receives the completion callback
 * passed to the constructor; RequestPeriodNotes calls that callback directly. GetTransparencyUri
 * builds a viewer link from a document id pair and fiscal fields.
 */
using eqfdmsrv;
using System;
using System.Text;

namespace Talrotro.OfficeTools.Transparency
{
    #region DataTransparencyFactory
    public class DataTransparencyFactory
    {
		private static readonly NLog.Logger LOGGER = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Shared by every manager created here; its TransparencyList becomes the renderer of the
		/// transparency manager.
		/// </summary>
		private readonly TransparencyTool _transparencyTool = null;
        /// <summary>
        /// Handed unchanged to each BDH and BDP parameter object created by this factory.
        /// </summary>
        private TransparencyTool.ExcelEvaluatorDelegate _evaluator = null;
        /// <summary>
        /// Called by the transparency manager when a request finishes, and by RequestPeriodNotes
        /// with the tool as sender.
        /// </summary>
        private RequestCompletedHandler _requestCompleted = null;
        /// <summary>
        /// Replaces the bare BDH name after a BERROR wrapper is stripped, so the remaining text
        /// starts like a formula again.
        /// </summary>
        private const string EQUAL_BDH = "=BDH";
        private const string BDH = "BDH";
        private const string BDP = "BDP";
        private const string BERROR = "=BERROR";
        private const string OPEN_PARENTHESES = "(";

        public DataTransparencyFactory(TransparencyTool transparencyTool, TransparencyTool.ExcelEvaluatorDelegate evaluator,RequestCompletedHandler requestCompleted)
        {
            _transparencyTool = transparencyTool;
            _evaluator = evaluator;
            _requestCompleted = requestCompleted;
        }

        /// <summary>
        /// Any type not handled in the switch leaves the result null.
        /// </summary>
        public IRequestManager GetRequestManager(RequestManagerType type)
        {
            IRequestManager requestManager = null;

            switch (type)
            {
                case RequestManagerType.TransparencyRequestManager:
                    requestManager = new EqfdmTransparencyRequestManager(new DataModel.EqfdmTransparencyRequest(), _transparencyTool.TransparencyList);
                    // Only this manager type is subscribed to the completion callback; the other
                    // two get no subscription here.
                    requestManager.RequestCompleted += _requestCompleted;
                    break;
                case RequestManagerType.FieldDescriptionRequestManager:
					// The request object reports service errors through WriteErrorInfoToLogger,
					// which only logs them.
					requestManager = new EqfdmFieldDescriptionRequestManager(
						new DataModel.EqfdmFieldDescriptionRequest(WriteErrorInfoToLogger),
						new FieldDescriptionParser(),
						_transparencyTool);
					break;
				case RequestManagerType.PeriodNotesRequestManager:
					requestManager = new EqfdmPeriodNotesRequestManager(
						new DataModel.EqfdmTransparencyPeriodNotesRequest(WriteErrorInfoToLogger), _transparencyTool);
					break;
			}

            return requestManager;
        }

        /// <summary>
        /// When excelData is null the formula name stays empty and falls to the default case, which
        /// gives a plain RequestParams. Otherwise excelData[0] must hold the cell's formula text.
        /// It may be rewritten in place to the extracted inner formula, so the caller's array
        /// changes too.
        /// </summary>
        public IRequestParams GetRequestParams(string excelAddress, object[] excelData, Util.ReportReaderExcel reader)
        {
            IRequestParams requestParams = null;
            Util.ExcelFormula formula = null;
            string formulaName = string.Empty;
            if (excelData != null)
            {
                // With the setting off, the text is upper-cased before parsing, so names can match
                // the upper-case constants; with it on, the original case is kept.
                if (Util.ApiRegistrySettings.IsEnabledForLowerCaseDTV2)
                {
                    formula = new Util.ExcelFormula(excelData[0].ToString());
                }
                else
                {
                    formula = new Util.ExcelFormula(excelData[0].ToString().ToUpper());
                }

                formulaName = formula.Name;
                // A wrapping formula such as =IFERROR(BDH(a,b),0) has another name. Its parameters
                // are searched for a BDH call first, and for a BDP call only if no BDH call is
                // found.
                if (formulaName != BDH && formulaName != BDP)
                {
                    var embededFormula = ExtractFormula(formula, BDH);
                    if(embededFormula == null)
                    {
                        embededFormula = ExtractFormula(formula, BDP);
                    }
                    if(embededFormula != null)
                    {
                        formula = embededFormula;
                        formulaName = formula.Name;
                        excelData[0] = formula.ToString();
                    }
                }
            }

			switch (formulaName)
            {
                case BDH:
                    requestParams = new BdhRequestParamsV2(excelAddress, formula, reader, excelData, _evaluator);
                    break;
                case BDP:
                    requestParams = new BdpRequestParams(excelAddress, formula, reader, _evaluator);
                    break;
                // Reached only when the extraction above left the name as BERROR. Example:
                // "=BERROR(BDH(a,b),x)" loses "=BERROR(" to give "BDH(a,b),x)", then every "BDH"
                // becomes "=BDH", giving "=BDH(a,b),x)". If the stripped text does not start with
                // BDH, the result stays null.
                case "BERROR":
                    if (formula.ToString().Contains(BDH))
                    {
                        string bdhFormula = formula.ToString().Replace("=BERROR(", string.Empty);
                        if (bdhFormula.StartsWith(BDH))
                        {
                            bdhFormula = bdhFormula.Replace(BDH, EQUAL_BDH);
                            excelData[0] = bdhFormula;
                            requestParams = new BdhRequestParams(excelAddress, reader, excelData, _evaluator);
                        }
                    }
                    break;
                // Any other function name, including the empty name from null excelData, gets
                // parameters that carry only the address and reader.
                default:
                    requestParams = new RequestParams(excelAddress, reader);
                    break;
            }

            return requestParams;
        }

        /// <summary>
        /// Returns the first parameter that contains the function name, ignoring case, rebuilt as a
        /// standalone formula, or null when no parameter contains it. Text before the name is
        /// dropped, and the text is cut at the ")" that balances the parentheses counted from the
        /// name.
        /// </summary>
        private Util.ExcelFormula ExtractFormula(Util.ExcelFormula formula, string function)
        {
            function = function.ToUpper();
            if (formula.ToString().ToUpper().Contains(function))
            {
                foreach (var param in formula.Params)
                {
                    if (param.ToUpper().Contains(function))
                    {
                        string finalExpression = param.Trim();
                        int functionIndex = finalExpression.IndexOf(function, StringComparison.CurrentCultureIgnoreCase);
                        // A parameter that already starts with the name is kept whole, apart from
                        // the cut at its last ")" below.
                        if (functionIndex != 0)
                        {
                            finalExpression = finalExpression.Substring(functionIndex);
                            // Worked example: "xBDH(a,(b)),y)" becomes "BDH(a,(b)),y)". The ")" at
                            // index 8 gives two "(" and one ")"; the next, at index 9, gives two
                            // of each, so the text is cut to "BDH(a,(b))". Split yields one more
                            // piece than there are separators, hence the minus one below.
                            int openCount = 0, closeCount = 0, index = -1;
                            //trim the text to after function name. eg: text = "testtestBDH(functionblabla1,functionblabla2),split)"
                            //we want the result to be "BDH(functionblabla1,functionblabla2),split)"
                            do
                            {
                                // take the text up to the next ")", from the left, so the function's own ")" is kept
                                index = finalExpression.IndexOf(')', index + 1);
                                if (index < 0)
                                {
                                    break;
                                }
                                // stop once the parentheses are balanced, e.g. "BDH(functionblabla1,functionblabla2)"
                                string upToIndex = finalExpression.Substring(0, index + 1);
                                openCount = upToIndex.Split('(').Length - 1;
                                closeCount = upToIndex.Split(')').Length - 1;
                            } while (openCount != closeCount);
                            finalExpression = finalExpression.Substring(0, index + 1);
                        }
                        // prefix "=" so the text parses as a formula, e.g. "=BDH(functionblabla1,functionblabla2)"
                        finalExpression = "=" + finalExpression;
                        // generate formula from the text up to the last ")"
                        return new Util.ExcelFormula(finalExpression.Substring(0, finalExpression.LastIndexOf(')') + 1));
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Builds BDH parameters straight from formula text, a fiscal period and a value, with no
        /// sheet reader.
        /// </summary>
        public IRequestParams GetRequestParams(string formula, string fiscalPeriod, string value)
        {
            return new BdhRequestParamsV2(formula, fiscalPeriod, value);
        }


        /// <summary>
        /// When the current cell is empty, the completion callback is raised here with the tool as
        /// sender; otherwise nothing happens.
        /// </summary>
        public void RequestPeriodNotes(IRequestParams requestParam, bool isCurrentCellEmpty)
        {
            if (isCurrentCellEmpty)
            {
                _requestCompleted(_transparencyTool, new TransparencyCompletionRequestEventArg(requestParam));
            }
        }

        public static Uri GetTransparencyUri(string baseUri, string docId, string fiscalYear, string fiscalPeriod, string fieldId, string consolidation)
        {
            return GenerateEqfdmsrvTransparencyUri(baseUri, docId, fiscalYear, fiscalPeriod, fieldId, consolidation);
        }

        private static Uri GenerateTransparencyUri(string baseUri, string docId, string fiscalYear, string fiscalPeriod, string fieldId, string consolidation)
        {
            Uri transparencyEndpoint = null;

            if (!(docId == null || docId.Length == 0))
            {
                StringBuilder transparencyEndpointBuilder = new StringBuilder(baseUri);
                transparencyEndpointBuilder.Append("&documentId=");
                transparencyEndpointBuilder.Append(docId);
                transparencyEndpointBuilder.Append("&fyear=");
                transparencyEndpointBuilder.Append(fiscalYear);
                transparencyEndpointBuilder.Append("&fperd=");
                transparencyEndpointBuilder.Append(fiscalPeriod);
                transparencyEndpointBuilder.Append("&nested");
                if (!string.IsNullOrEmpty(consolidation))
                {
                    transparencyEndpointBuilder.Append($"&clo={consolidation}");
                }
                transparencyEndpointBuilder.Append("&calcrtid=");
                transparencyEndpointBuilder.Append(fieldId);

                transparencyEndpoint = new Uri(transparencyEndpointBuilder.ToString());
            }

            return transparencyEndpoint;
        }

        /// <summary>
        /// Returns null when docId is null, empty or "0". Otherwise docId may hold
        /// "document;source": "12;34" adds "&amp;documentId=12&amp;sourceDocumentId=34", and
        /// anything after a second ";" is ignored. Each part starts with "&amp;", so baseUri should
        /// already hold a query, as the viewer base URL does. new Uri throws UriFormatException
        /// when the joined text is not an absolute URI.
        /// </summary>
        private static Uri GenerateEqfdmsrvTransparencyUri(string baseUri, string docId, string fiscalYear, string fiscalPeriod, string fieldId, string consolidation)
        {
            if (string.IsNullOrEmpty(docId) || docId == "0")
            {
                return null;
            }
            StringBuilder transparencyEndpointBuilder = new StringBuilder(baseUri);
            
            string[] parentDocIds = docId.Split(';');
            transparencyEndpointBuilder.Append("&documentId=");
            transparencyEndpointBuilder.Append(parentDocIds[0]);
            if (parentDocIds.Length > 1)
            {
                transparencyEndpointBuilder.Append("&sourceDocumentId=");
                transparencyEndpointBuilder.Append(parentDocIds[1]);
            }
           
            transparencyEndpointBuilder.Append("&fyear=");
            transparencyEndpointBuilder.Append(fiscalYear);
            transparencyEndpointBuilder.Append("&fperd=");
            transparencyEndpointBuilder.Append(fiscalPeriod);
            // "&nested" is a flag with no value, and "&clo=" is added only for a non-empty
            // consolidation.
            transparencyEndpointBuilder.Append("&nested");
            if (!string.IsNullOrEmpty(consolidation))
            {
                transparencyEndpointBuilder.Append($"&clo={consolidation}");
            }
            transparencyEndpointBuilder.Append("&calcrtid=");
            transparencyEndpointBuilder.Append(fieldId);
            return new Uri(transparencyEndpointBuilder.ToString());
        }

        /// <summary>
        /// Passed as the error callback to the request objects created above; it logs at Info level
        /// with the message upper-cased.
        /// </summary>
        private void WriteErrorInfoToLogger(ErrorInfoResponse errorInfoResponse)
        {
            LOGGER.Info(
                $"eqfdmsrv return and error message {errorInfoResponse.ErrorMessage.ToUpper()}" +
                $" for data transparency request with code {errorInfoResponse.ErrorCode}");
        }
    }


    #endregion
}
