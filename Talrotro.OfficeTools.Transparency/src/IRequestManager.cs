using System;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides data request processing.
    /// </summary>
    public interface IRequestManager : IDisposable
    {
        /// <summary>
        /// RequestCompleted event.
        /// </summary>
        event RequestCompletedHandler RequestCompleted;

        /// <summary>
        /// Requests the specified request parameters.
        /// </summary>
        /// <param name="requestParams">The request parameters.</param>
        void Request(IRequestParams requestParams);
    }
}
