/*
 * For send, cancel and count alike, this sender posts a count-change message of type
 * imCountChange, tagged with the task's catalog and custom info and with no recipients set here.
 */
using VALRELIO.Runtime.Messaging;

namespace VALRELIO.Workflow.Messaging.Sender
{
    public class CountSender:BaseSender
    {
        protected override void DoSend() {
            DoCount();
        }

        protected override void DoCancel() {
            DoCount();
        }

        protected override void DoCount() {
            GTPIMCountChangeMessage msg = new GTPIMCountChangeMessage();
            msg.Catalog = Catalog;
            msg.CustomInfo = CustomInfo;
            SendMessaeg(msg, "imCountChange");
        }
    }
}
