namespace Talrotro.OfficeTools.Infrastructure.Messaging.Contracts
{
    /// <summary>
    /// Outcome of processing a message or response.
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// The message or response has not be handled by the
        /// recepient.
        /// </summary>
        NotHandled = 0,

        /// <summary>
        /// The response has been recognized and handled.
        /// </summary>
        Handled = 1,

        /// <summary>
        /// There was an error during the processing of the 
        /// newly received message.
        /// </summary>
        Error = 2,
    }
}
