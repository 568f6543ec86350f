using System;
using System.Windows.Forms;
using Talrotro.OfficeTools.DataModel;
using NLog;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// This class is used to request for field description.
    /// This class will use eqfdm's GetFieldInformation webmethod to retrieve field description for a given IRequestParams.
    /// This class uses 4 members to make description request:
    /// - Marshaller to marshall information between description request network call and description renderer
    /// - DescriptionRequest to execute a webrequest to retrieve data from server
    /// - DescriptionParser to parse the data from server retrieved from DescriptionRequest
    /// - DescriptionRender to display description to the renderer
    /// </summary>
    public class EqfdmFieldDescriptionRequestManager : IRequestManager, IDisposable
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        private delegate void RequestAsyncHandler(IRequestParams requestParams);
        private delegate void RequestRenderHandler(string fieldDescription);

        /// <summary>
        /// Non-null while a request is in flight, holding the latest request made meanwhile.
        /// Requests are coalesced, so at most one runs at a time and intermediate ones are skipped.
        /// </summary>
        private IRequestParams pendingRequestParams;
        private bool isDisposed = false;

        private readonly Control marshaller;
        private readonly IFieldDescriptionRequest descriptionRequest;
        private readonly IFieldDescriptionParser fieldParser;
        private readonly IFieldDescriptionRenderer descriptionRenderer;

        private readonly RequestAsyncHandler requestAsyncHandler;
        private readonly RequestAsyncHandler requestAsyncCompleteHandler;

        /// <summary>
        /// Initialize the EqfdmFieldDescriptionRequestManager
        /// </summary>
        /// <param name="descriptionRequest">Description Request that would be used to retrieve field description from server</param>
        /// <param name="fieldParser">Field Parser that would be used to parse description</param>
        /// <param name="descriptionRenderer">Description Renderer that would be used to show description to the user</param>
        public EqfdmFieldDescriptionRequestManager(IFieldDescriptionRequest descriptionRequest, IFieldDescriptionParser fieldParser, IFieldDescriptionRenderer descriptionRenderer)
        {
            // The renderer must also be a Windows Forms Control, because every render and the
            // completion step are marshalled onto its thread through it.
            marshaller = descriptionRenderer as Control;
            this.descriptionRequest = descriptionRequest;
            this.fieldParser = fieldParser;
            this.descriptionRenderer = descriptionRenderer;

            // pre-allocate delegate handlers
            requestAsyncHandler = RequestAsync;
            requestAsyncCompleteHandler = RequestAsyncComplete;
        }

        ~EqfdmFieldDescriptionRequestManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Submits a description request based on the current selected cell properties
        /// </summary>
        /// <param name="requestParams">An object which holds the current selected cell parameters to retrieve the description. It contains information such as security, field id, and the current selected cell address</param>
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
                    string fieldDescription;

                    // Only the security, field id, fiscal year and fiscal period come from the
                    // params. Template level, template id, currency, filing status and
                    // consolidation are passed as empty strings and -1.
                    if (descriptionRequest.Execute(requestParams.SecurityTyped, string.Empty, -1, string.Empty, string.Empty, string.Empty, requestParams.FieldId,
                                                                        requestParams.FiscalYear, requestParams.FiscalPeriod, out fieldDescription) == 0)
                    {
                        RenderResults(fieldDescription);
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
            if(!marshaller.IsDisposed && !isDisposed)
                marshaller.Invoke(new RequestRenderHandler(descriptionRenderer.RenderDescription), new object[] { TransparencyAdapter.REQUESTING });
        }

        private void RenderNotAvailable()
        {
            if (!marshaller.IsDisposed && !isDisposed)
                marshaller.Invoke(new RequestRenderHandler(descriptionRenderer.RenderDescription), new object[] { TransparencyAdapter.NOT_AVAILABLE });
        }

        private void RenderResults(string fieldDescription)
        {
            // Parse runs on the worker thread while the Invoke arguments are built, and only the
            // render runs on the control's thread. An exception from Parse leaves the result
            // false, so NOT_AVAILABLE is shown.
            if (!marshaller.IsDisposed && !isDisposed)
                marshaller.Invoke(new RequestRenderHandler(descriptionRenderer.RenderDescription), new object[] { fieldParser.Parse(fieldDescription) });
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
                ((IDisposable)descriptionRequest).Dispose();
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
