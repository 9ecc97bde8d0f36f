/*
 * Sends the task name as a short message to the mobile numbers of the executor or its persons;
 * cancel and count keep the empty base hooks.
 */
using VALRELIO.Runtime.Messaging;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.Messaging.Sender
{
    public class SMSender:BaseSender
    {
        protected override void DoSend() {
            string[] mPhones = GetMPhones(Task);
            GTPSMMessage msg = GTPSMMessage.CreateSMMessage(mPhones, Task.Name);
            SendMessaeg(msg);
        }
    }
}
