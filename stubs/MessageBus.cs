// Stand-in for the host's message bus (VALRELIO runtime messaging), not the real bus:
// it routes each message by its type to the sink registered for it and records every message sent.
using System.Collections.Generic;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;

namespace VALRELIO.Runtime.Config.Runtime
{
    public class SinkConfig
    {
    }
}

namespace VALRELIO.Runtime.Messaging.Core
{
    public class Message
    {
        public string MessageType { get; set; }
        public object Body { get; set; }

        public static Message CreateMessage() {
            return new Message();
        }
    }

    public interface IMessageClient
    {
        void Send(Message msg);
        void SendAsync(Message msg);
    }
}

namespace VALRELIO.Runtime.Messaging.Core.Kernel.Channels
{
    public interface IMessageSink
    {
        void Process(Message msg);
        void LoadFromConfig(SinkConfig sinkCfg);
    }
}

namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    public static class MessageSenderFactory
    {
        private static readonly Dictionary<string, IMessageSink> Sinks = new Dictionary<string, IMessageSink>();
        private static readonly Queue<Message> Pending = new Queue<Message>();
        public static readonly List<Message> Sent = new List<Message>();

        public static IMessageClient CreateMessageClient() {
            return new MessageClient();
        }

        public static void RegisterSink(string messageType, IMessageSink sink) {
            sink.LoadFromConfig(new SinkConfig());
            Sinks[messageType] = sink;
        }

        public static void DeliverPending() {
            while (Pending.Count > 0)
                new MessageClient().Send(Pending.Dequeue());
        }

        private class MessageClient : IMessageClient
        {
            public void Send(Message msg) {
                Sent.Add(msg);
                IMessageSink sink;
                if (msg.MessageType != null && Sinks.TryGetValue(msg.MessageType, out sink))
                    sink.Process(msg);
            }

            public void SendAsync(Message msg) {
                Pending.Enqueue(msg);
            }
        }
    }
}
