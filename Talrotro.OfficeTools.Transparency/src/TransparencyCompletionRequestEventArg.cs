/*
 * Event arguments that carry one request's parameters to completion handlers; the reference is
 * stored as given and exposed read-only.
 */
using System;

namespace Talrotro.OfficeTools.Transparency
{
    public class TransparencyCompletionRequestEventArg : EventArgs
    {
        private IRequestParams _requestParams = null;
        public TransparencyCompletionRequestEventArg(IRequestParams requestParams)
        {
            _requestParams = requestParams;
        }

        public IRequestParams RequestParams
        {
            get { return _requestParams; }
        }
    }
}
