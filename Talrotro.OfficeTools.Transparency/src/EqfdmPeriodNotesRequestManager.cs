using System;
using System.Windows.Forms;
using Talrotro.OfficeTools.DataModel;
using NLog;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// This class is used to request for period notes.
    /// This class will use eqfdm's GetNotes webmethod to retrieve period notes for a given IRequestParams.
    /// This class uses 3 members to make period notes request:
    /// - Marshaller to marshall information between period notes request network call and period notes renderer
    /// - PeriodNotesRequest to execute a webrequest to retrieve data from server
    /// - PeriodNotesRender to display period notes to the renderer
    /// </summary>
    public class EqfdmPeriodNotesRequestManager : IRequestManager, IDisposable
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        private delegate void RequestAsyncHandler(IRequestParams requestParams);
        private delegate void RequestRenderHandler(string periodNotes);

        /// <summary>
        /// Non-null while a request is in flight, holding the latest request made meanwhile.
        /// Requests are coalesced, so at most one runs at a time and intermediate ones are skipped.
        /// </summary>
        private IRequestParams pendingRequestParams;
        private bool isDisposed = false;

        private readonly Control marshaller;
        private readonly ITransparencyPeriodNotesRequest periodNotesRequest;
        private readonly ITransparencyPeriodNotesRenderer periodNotesRenderer;

        private readonly RequestAsyncHandler requestAsyncHandler;
        private readonly RequestAsyncHandler requestAsyncCompleteHandler;

        /// <summary>
        /// Initialize the EqfdmPeriodNotesRequestManager
        /// </summary>
        /// <param name="periodNotesRequest">Period Notes Request that would be used to retrieve and parse the period notes from server</param>
        /// <param name="periodNotesRenderer">Period Notes Renderer that would be used to show period notes to the user</param>
        public EqfdmPeriodNotesRequestManager(ITransparencyPeriodNotesRequest periodNotesRequest, ITransparencyPeriodNotesRenderer periodNotesRenderer)
        {
            // The renderer must also be a Windows Forms Control, because every render and the
            // completion step are marshalled onto its thread through it.
            marshaller = periodNotesRenderer as Control;
            this.periodNotesRequest = periodNotesRequest;
            this.periodNotesRenderer = periodNotesRenderer;

            // pre-allocate delegate handlers
            requestAsyncHandler = RequestAsync;
            requestAsyncCompleteHandler = RequestAsyncComplete;
        }

        ~EqfdmPeriodNotesRequestManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Submits a period notes request based on the current selected cell properties
        /// </summary>
        /// <param name="requestParams">An object which holds the current selected cell parameters to retrieve period notes. It contains information such as security, field id, and the current selected cell address</param>
        public void Request(IRequestParams requestParams)
        {
            // keep track of last request
            var notBusy = pendingRequestParams == null;
            // This field is also read and cleared in RequestAsyncComplete on the renderer's
            // thread. Calling Request from that thread keeps the two from interleaving.
            pendingRequestParams = requestParams;

            // if the request manager is not busy, start immediate request.
            if (notBusy)
            {
                // Delegate BeginInvoke runs RequestAsync on a thread-pool thread.
                requestAsyncHandler.BeginInvoke(requestParams, null, null);
            }
        }

        /// <summary>
        /// Runs on the renderer's thread. A pending request with the same Address as the one just
        /// finished is treated as served; otherwise the latest pending request is started.
        /// </summary>
        private void RequestAsyncComplete(IRequestParams requestParams)
        {
            // check to see if other request has been made
            if (pendingRequestParams.Address == requestParams.Address)
                pendingRequestParams = null;
            else
                requestAsyncHandler.BeginInvoke(pendingRequestParams, null, null);
        }

        /// <summary>
        /// Worker-thread body; each render blocks in Invoke until the control has drawn. An invalid
        /// request, a non-zero result from Execute or any exception all end with NOT_AVAILABLE.
        /// </summary>
        private void RequestAsync(IRequestParams requestParams)
        {
            bool result = false;
            try
            {
                // render "requesting"
                RenderRequesting();

                if (requestParams.IsValid)
                {
                    string periodNotes;

                    if( periodNotesRequest.Execute(requestParams.SecurityTyped, requestParams.TemplateLevel, requestParams.TemplateId, requestParams.Currency, requestParams.FilingStatus, requestParams.Consolidation, requestParams.FieldId,
                                                    requestParams.FiscalYear, requestParams.FiscalPeriod, out periodNotes) == 0)
                    {
                        RenderResults(periodNotes);
                        result = true;
                    }
                }
                else
                {
                    LOGGER.Info("Invalid period notes marker:" + requestParams.ErrorMessage);
                }
            }
            catch (Exception e)
            {
                LOGGER.ErrorException("Period notes exception during request ", e);
            }

            if (!result)
            {
                // render "not available"
                RenderNotAvailable();
            }

            // When the control is disposed, the completion step is skipped and
            // pendingRequestParams stays set, so later Request calls start nothing.
            if (!marshaller.IsDisposed)
                marshaller.Invoke(requestAsyncCompleteHandler, new object[] { requestParams });
        }

        private void RenderRequesting()
        {
            if (!marshaller.IsDisposed && !isDisposed)
                marshaller.Invoke(new RequestRenderHandler(periodNotesRenderer.Render), new object[] { TransparencyAdapter.REQUESTING });
        }

        private void RenderNotAvailable()
        {
            if (!marshaller.IsDisposed && !isDisposed)
                marshaller.Invoke(new RequestRenderHandler(periodNotesRenderer.Render), new object[] { TransparencyAdapter.NOT_AVAILABLE });
        }

        private void RenderResults(string periodNotes)
        {
            // Bare "\n" line breaks are converted to Environment.NewLine for display in the
            // control.
            if (!marshaller.IsDisposed && !isDisposed)
                marshaller.Invoke(new RequestRenderHandler(periodNotesRenderer.Render), new object[] { periodNotes.Replace("\n", Environment.NewLine) });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // The request object must implement IDisposable, or the cast throws. From the
            // finalizer only the flag is set, since the request object may already have been
            // finalized. Once disposed, as when a later activation replaces it, nothing more is
            // rendered.
            if (!isDisposed && disposing)
            {
                ((IDisposable)periodNotesRequest).Dispose();
            }
            isDisposed = true;
        }

        /// <summary>
        /// Not using request completed
        /// </summary>
        public event RequestCompletedHandler RequestCompleted
        {
            // Handlers are discarded, and the event is never raised.
            add { }
            remove { }
        }
    }
}
