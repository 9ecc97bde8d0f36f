/*
 * This instant-message sender sends a plain message carrying the task name to every executor
 * person. On cancel or count it sends a count change to the first executor and the first
 * terminator.
 */
using System;
using VALRELIO.Runtime.Messaging;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Common.Utils;

namespace VALRELIO.Workflow.Messaging.Sender
{
    public class IMSender:BaseSender
    {
        protected override void DoSend() {
            long[] ids = GetExecutorIDs(Task);
            GTPIMMessage msg = GTPIMMessage.CreateIMMessage(ids, Task.Name);
            msg.Sender = long.Parse(StringUtils.GetFileNameOnly(Task.CreatorFullID));
            msg.Catalog = Catalog;
            msg.CustomInfo = CustomInfo;
            // This sends under whatever name was assigned to Type, because this class keeps the
            // base DoGetType.
            SendMessaeg(msg);
        }

        protected override void DoCancel() {
            DoCount();
        }

        protected override void DoCount() {
            long[] ids = GetExecutorIDs(Task);
            long[] terminatorIDs = GetTerminatorIDs(Task);
            GTPIMCountChangeMessage msg = new GTPIMCountChangeMessage();
            // For example, executor IDs [5,6] and terminator IDs [5] give To = [5].
            if (ids.Length > 0)
                msg.To.Add(ids[0]);
            if (terminatorIDs.Length > 0) {
                if (!msg.To.Contains(terminatorIDs[0]))
                    msg.To.Add(terminatorIDs[0]);
            }
            msg.Sender = long.Parse(StringUtils.GetFileNameOnly(Task.CreatorFullID));
            msg.Catalog = Catalog;
            msg.CustomInfo = CustomInfo;
            SendMessaeg(msg, "imCountChange");
        }
    }
}
