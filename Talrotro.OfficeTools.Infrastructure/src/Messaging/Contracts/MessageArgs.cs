/*
 * Messaging event arguments. MessageArgs carries an id and text fixed at construction, plus
 * response fields that any handler can set. ResponseArgs carries a response type and text, both
 * fixed at construction.
 */
using System;

namespace Talrotro.OfficeTools.Infrastructure.Messaging.Contracts
{
    public class MessageArgs : EventArgs
    {
        public ResponseType ResponseType
        {
            get;
            set;
        }

        public string Response
        {
            get;
            set;
        }

        public readonly string MessageId;
        public readonly string Message;

        public MessageArgs(string messageId, string message)
        {
            MessageId = messageId;
            Message = message;
        }
    }

    public class ResponseArgs : EventArgs
    {
        public readonly string Response;
        public readonly ResponseType ResponseType;

        public ResponseArgs(ResponseType responseType, string response)
        {
            ResponseType = responseType;
            Response = response;
        }
    }
}
