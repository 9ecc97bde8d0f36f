/*
 * Wraps a type and body in a runtime Message and hands it to a newly created message client,
 * either queued with SendAsync (the default) or sent synchronously with Send.
 */
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using VALRELIO.Runtime.Messaging;

namespace VALRELIO.Workflow.Messaging
{
    class MessageUtils
    {
        public static void SendMessaeg(string type, object body, bool async = true) {
            Message msg = Message.CreateMessage();
            msg.MessageType = type;
            msg.Body = body;

            SendMessaeg(msg, async);
        }
        public static void SendMessaeg(Message msg, bool async = true) {
            // A new client is requested from the factory on every call; none is kept between
            // sends.
            IMessageClient messageClient = MessageSenderFactory.CreateMessageClient();
            if (async)
                messageClient.SendAsync(msg);
            else
                messageClient.Send(msg);
        }
    }
}
