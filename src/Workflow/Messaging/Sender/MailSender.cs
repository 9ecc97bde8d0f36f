/*
 * Builds a mail message from the task's Name and Content, addressed to the executor's mail or to
 * each of its persons; cancel and count keep the empty base hooks.
 */
using VALRELIO.Runtime.Messaging;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.Messaging.Sender
{
    public class MailSender:BaseSender
    {
        protected override void DoSend() {
            MailAddress[] mails = GetMails(Task);
            VALRELIOMailMessage msg = VALRELIOMailMessage.CreateMailMessage(mails, Task.Name, Task.Content, false);
            SendMessaeg(msg);
        }

    }
}
