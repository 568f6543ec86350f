/*
 * Runs transparency lookups on a background thread, coalescing requests so that one runs at a time
 * and only the newest waiting one follows. Request stores the parameters and starts RequestAsync
 * only when nothing is pending. RequestAsync calls the service, parses the answer, renders through
 * the renderer's control and raises RequestCompleted. It then marshals RequestAsyncComplete onto
 * the control's thread, which either clears the pending slot or starts the request queued
 * meanwhile. Disposal stops rendering and drops event subscribers.
 */
using Talrotro.OfficeTools.DataModel;
using eqfdmsrv;
using System;
using System.Windows.Forms;
using Action = System.Action;

namespace Talrotro.OfficeTools.Transparency
{
	public class EqfdmTransparencyRequestManager : IRequestManager, IDisposable
	{
        /// <summary>
        /// Fallback viewer link, used when the response gives no URL for the first tree node.
        /// </summary>
        private const string BASE_URL = "http://reports-portal.example/viewer/Render.do?type=doc";
        private static readonly NLog.Logger LOGGER = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The queue slot holding the latest request; non-null means a run is in progress. Request
        /// and RequestAsyncComplete both read and replace it.
        /// </summary>
        private IRequestParams pendingRequestParams;
        private bool isDisposed;

        /// <summary>
        /// Every render and the completion step go through this control's Invoke, so the renderer
        /// has to be a WinForms Control; otherwise the as-cast leaves this null.
        /// </summary>
        private readonly Control marshaller;
        private readonly ITransparencyRequest transparencyRequest;
        private readonly ITransparencyRenderer transparencyRenderer;
        private readonly Action<IRequestParams> requestAsyncHandler;
        private readonly Action<IRequestParams> requestAsyncCompleteHandler;

        public event RequestCompletedHandler RequestCompleted;
        
		public EqfdmTransparencyRequestManager(
			ITransparencyRequest transparencyRequest,
			ITransparencyRenderer transparencyRenderer)
		{
            marshaller = transparencyRenderer as Control;
            this.transparencyRequest = transparencyRequest;
			this.transparencyRenderer = transparencyRenderer;

            // Kept as delegates so BeginInvoke and Control.Invoke can be called on them.
            requestAsyncHandler = RequestAsync;
            requestAsyncCompleteHandler = RequestAsyncComplete;
        }

        ~EqfdmTransparencyRequestManager()
        {
            Dispose(false);
        }
        
        /// <summary>
        /// Runs on the control's thread after each run. Example: A starts, then B and C arrive,
        /// leaving C pending. When A ends, C's address differs, so C starts and B never runs; when
        /// C ends, the addresses match and the slot clears. Requests are matched by Address, not by
        /// reference.
        /// </summary>
        private void RequestAsyncComplete(IRequestParams requestParams)
        {
            if (pendingRequestParams != null)
            {
                if (pendingRequestParams.Address == requestParams.Address)
                {
                    pendingRequestParams = null;
                }
                else
                {
                    requestAsyncHandler.BeginInvoke(pendingRequestParams, null, null);
                }
            }
        }

        /// <summary>
        /// Runs off the UI thread through BeginInvoke. Any failure is logged and ends in the
        /// not-available view, including an ArgumentException from Enum.Parse for an unknown
        /// calendar, consolidation or filing status name.
        /// </summary>
        private void RequestAsync(IRequestParams requestParams)
        {
            bool isResponseValid = false;
            
            try
            {
                RenderRequesting();

                if (requestParams.IsValid)
                {
                    IGetTransparencyResponse transparencyResponse = null;
                    bool hasResultsOverflowed = false;

                    // A return value of 0 means success; any other value leaves isResponseValid
                    // false. Missing enum names default to business calendar, ultimate
                    // consolidated parent and original filing, and given names are parsed ignoring
                    // case.
                    if (transparencyRequest.Execute(
                        requestParams.SecurityTyped,
                        requestParams.FieldId,
                        requestParams.FiscalYear,
                        requestParams.FiscalPeriod,
                        requestParams.FiscalPeriodRaw,
                        requestParams.ExpectedValue,
                        requestParams.Periodicity,
						!string.IsNullOrEmpty(requestParams.CalendarType) ?
						(CalendarTypeXSD)Enum.Parse(typeof(CalendarTypeXSD), requestParams.CalendarType, true) :
						CalendarTypeXSD.BUSINESS_CALENDAR,
						requestParams.StartDate,
						requestParams.EndDate,
						requestParams.OffsetFromCurrent,
						!string.IsNullOrEmpty(requestParams.Consolidation) ?
                        (ParentConsolidatedChoice)Enum.Parse(typeof(ParentConsolidatedChoice), requestParams.Consolidation, true):
						ParentConsolidatedChoice.UltimateConsolidatedParent,
						!string.IsNullOrEmpty(requestParams.FilingStatus) ?
						(FilingStatusType)Enum.Parse(typeof(FilingStatusType), requestParams.FilingStatus, true):
						FilingStatusType.Original,
                        requestParams.Currency,
                        requestParams.CorrelationId,
                        requestParams is BdpRequestParams,
                        requestParams.Overrides,
						WriteErrorInfoToLogger,
                        out transparencyResponse,
                        out hasResultsOverflowed) == 0)
					{
                        try
                        {
                            EqfdmTransparencyParser parser = new EqfdmTransparencyParser();

							string baseUrl = String.Empty;
							try
							{
								// At updated all loading tree uses hashed href for actual location of source of historical data.
								baseUrl = transparencyResponse.transparencyTreeData[0].url;
							}
							catch (Exception)
							{
								// If the source location cannot be obtained, fall back to the old base url
								// to keep showing the historical data source.
								baseUrl = BASE_URL;
							}

                                        // The consolidation is parsed again here, and the last
                                        // argument tells the generator whether one was given at
                                        // all.
                                        ITransparencyUri transparencyUriGenerator = new TransparencyUriGenerator(
															baseUrl,
		                                                  !string.IsNullOrEmpty(requestParams.Consolidation) ?
		                                                  (ParentConsolidatedChoice)Enum.Parse(typeof(ParentConsolidatedChoice), requestParams.Consolidation, true) :
		                                                  ParentConsolidatedChoice.UltimateConsolidatedParent,
							                                          !string.IsNullOrEmpty(requestParams.Consolidation));

							ITransparencyItem transparencyItem =
								parser.Parse(transparencyResponse, transparencyUriGenerator);

							// Here the event is raised only when the tree has a node. It reports that
							// node's fiscal year and period, not the requested ones.
							if (transparencyResponse.transparencyTreeData != null && transparencyResponse.transparencyTreeData.Length > 0)
							{
								RaiseCompletionEvent(requestParams, 
									transparencyResponse.transparencyTreeData[0].fiscalYear,
									transparencyResponse.transparencyTreeData[0].fiscalPeriod);
							}

							RenderResults(transparencyItem);

							// Set only after rendering has run; the catches below leave it false,
							// so the not-available path runs.
							isResponseValid = true;
						}
						catch(FormatException exception)
						{
							LOGGER.ErrorException("Transparency exception during parsing ", exception);
						}
						catch (IndexOutOfRangeException exception)
						{
							LOGGER.ErrorException("Transparency exception during parsing ", exception);
						}
						catch (NullReferenceException exception)
						{
							LOGGER.ErrorException("NULL Transparency response - parsing failed", exception);
						}
                    }
				}
				else
				{
					// Clears the queue, so the next Request call starts a new run immediately, unless a
					// newer request has been queued meanwhile on the UI thread.
					System.Threading.Interlocked.CompareExchange(ref pendingRequestParams, null, requestParams);
					LOGGER.Info("Invalid transparency marker:" + requestParams.ErrorMessage);
				}
			}
			catch (Exception exception)
            {
                LOGGER.ErrorException("Transparency exception during request ", exception);
			}
			
			if (!isResponseValid)
			{
				RenderNotAvailable();
				// The period notes follow this cell too, for the requested period, so the previous
				// cell's notes are not left.
				RequestCompleted?.Invoke(this, new TransparencyCompletionRequestEventArg(requestParams));
			}

            // The pending slot is updated only inside RequestAsyncComplete on the control's
            // thread, never on this worker thread.
            if (!marshaller.IsDisposed)
			{
                marshaller.Invoke(requestAsyncCompleteHandler, requestParams);
            }
		}
        
        /// <summary>
        /// Writes the node's year, as text, and its period onto the caller's parameter object, so
        /// handlers and any later reader of requestParams see those values.
        /// </summary>
        private void RaiseCompletionEvent(IRequestParams requestParams, int fiscalYear, string fiscalPeriod)
        {
            requestParams.FiscalYear = fiscalYear.ToString();
            requestParams.FiscalPeriod = fiscalPeriod;

            if (RequestCompleted != null)
            {
                RequestCompleted(this, new TransparencyCompletionRequestEventArg(requestParams));
            }
        }

		/// <summary>
		/// Control.Invoke waits for the render on the control's thread, and the cast turns the
		/// method group into a delegate that Invoke accepts. Nothing is drawn once the control or
		/// this manager is disposed.
		/// </summary>
		private void RenderRequesting()
		{
            if (!marshaller.IsDisposed && !isDisposed)
            { marshaller.Invoke
            ( ( Action<ITransparencyItem>)transparencyRenderer.Render, TransparencyAdapter.Requesting); }
        }

		private void RenderNotAvailable()
		{
            if (!marshaller.IsDisposed && !isDisposed)
                marshaller.Invoke(
                (Action<ITransparencyItem>)transparencyRenderer.Render, TransparencyAdapter.NotAvailable);
        }

		private void RenderResults(ITransparencyItem item)
		{
            if (!marshaller.IsDisposed && !isDisposed)
			{
				marshaller.Invoke((Action<ITransparencyItem>)transparencyRenderer.Render, item);
			}
		}

        private void WriteErrorInfoToLogger(ErrorInfoResponse errorInfoResponse)
        {
            LOGGER.Info(
                $"eqfdmsrv return and error message {errorInfoResponse.ErrorMessage.ToUpper()}" +
                $" for data transparency request with code {errorInfoResponse.ErrorCode}");
        }

		/// <summary>
		/// A call made while a run is busy only replaces the pending parameters, and
		/// RequestAsyncComplete picks them up when that run ends.
		/// </summary>
		public void Request(IRequestParams requestParams)
		{
            bool notBusy = pendingRequestParams == null;

            pendingRequestParams = requestParams;

            if (notBusy)
            {
                requestAsyncHandler.BeginInvoke(requestParams, null, null);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path (disposing false) touches no managed objects. transparencyRequest
        /// must implement IDisposable or the cast throws. A manager that a later activation
        /// replaced renders nothing and raises no completion, so its late answer does not
        /// overwrite the newer cell's.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    ((IDisposable)transparencyRequest).Dispose();
                    RequestCompleted = null;
                }
            }

            // Set on both paths, so later renders are skipped even when only the finalizer ran.
            isDisposed = true;
        }
    }
}
