using System;

namespace Talrotro.OfficeTools.Infrastructure.Messaging.Contracts
{
    /// <summary>
    /// This interface defines all the methods used
    /// to post a message to the Office task pane.
    /// </summary>
    public interface IMessageChannel
    {
        /// <summary>
        /// This method is used to post the message to the other end of the 
        /// pipe. The message is identified by the id parameter to correlate
        /// a particular response from the task pane to the corresponding
        /// message.
        /// </summary>
        /// <param name="messageId">A message id that correlates the message with the response it would be processed from the other end.</param>
        /// <param name="message">The message being sent to the task pane.</param>
        /// <param name="responseCallback">The task pane is expected to reply with a response to the message that was passed. This callback would be invoked upon the receipt of such a response.</param>
        void PostMessage(string messageId, string message, Action<ResponseArgs> responseCallback);

        /// <summary>
        /// Event handler returns -> MessageArgs
        /// </summary>
        event EventHandler<MessageArgs> NewMessageReceived;
        
    }
}
