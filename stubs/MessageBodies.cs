// Stand-in for the host's message bodies (VALRELIO runtime messaging: IM, IM popup,
// IM count change, SMS and mail), not the real ones: they hold what the senders put in them.
using System.Collections.Generic;

namespace VALRELIO.Runtime.Messaging
{
    public abstract class GTPIMBaseMessage
    {
        public long Sender { get; set; }
        public string Catalog { get; set; }
        public string CustomInfo { get; set; }
    }

    public class GTPIMMessage : GTPIMBaseMessage
    {
        public long[] To { get; private set; }
        public string Content { get; private set; }

        public static GTPIMMessage CreateIMMessage(long[] to, string content) {
            return new GTPIMMessage { To = to, Content = content };
        }
    }

    public class GTPIMPopupMessage : GTPIMBaseMessage
    {
        public long[] To { get; private set; }
        public string Url { get; private set; }
        public string Title { get; private set; }
        public string Content { get; private set; }

        public static GTPIMPopupMessage CreateIMPopupMessage(long[] to, string url, string title, string content) {
            return new GTPIMPopupMessage { To = to, Url = url, Title = title, Content = content };
        }
    }

    public class GTPIMCountChangeMessage : GTPIMBaseMessage
    {
        public List<long> To { get; } = new List<long>();
    }

    public class GTPSMMessage
    {
        public string[] To { get; private set; }
        public string Content { get; private set; }

        public static GTPSMMessage CreateSMMessage(string[] to, string content) {
            return new GTPSMMessage { To = to, Content = content };
        }
    }

    public class MailAddress
    {
        public MailAddress(string address) {
            Address = address;
        }

        public string Address { get; private set; }
        public string DisplayName { get; set; }
    }

    public class VALRELIOMailMessage
    {
        public MailAddress[] To { get; private set; }
        public string Subject { get; private set; }
        public string Body { get; private set; }
        public bool IsHtml { get; private set; }

        public static VALRELIOMailMessage CreateMailMessage(MailAddress[] to, string subject, string body, bool isHtml) {
            return new VALRELIOMailMessage { To = to, Subject = subject, Body = body, IsHtml = isHtml };
        }
    }
}
