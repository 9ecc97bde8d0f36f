/*
 * This instant-message sender posts a popup to every executor person on Send, linking to the task
 * message page. Cancel and Count instead post a count change to the first executor and the first
 * terminator.
 */
using System;
using VALRELIO.Runtime.Messaging;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Common.Utils;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.Messaging.Sender
{
    public class IMPopupSender:BaseSender
    {
        protected override string DoGetType() {
            return "imPopup";
        }

        protected override void DoSend() {
            long[] ids = GetExecutorIDs(Task);
            string url;
            // When RealTask is set, it replaces the task's own ID in the link; for example, ID 42
            // with RealTask 40 gives taskid=40.
            if (string.IsNullOrEmpty(Task.RealTask))
                url = string.Format("Workflow/TaskMessage.aspx?taskid={0}", Task.ID);
            else
                url = string.Format("Workflow/TaskMessage.aspx?taskid={0}", Task.RealTask);
            GTPIMPopupMessage msg = GTPIMPopupMessage.CreateIMPopupMessage(ids, url,Task.Name , "");
            // The sender is the creator's ID, parsed from CreatorFullID the same way GetLong
            // parses executor IDs; a non-numeric segment throws.
            msg.Sender = long.Parse(StringUtils.GetFileNameOnly(Task.CreatorFullID));
            msg.Catalog = Catalog;
            msg.CustomInfo = CustomInfo;
            // This is sent under the type "imPopup" from DoGetType, whatever name TaskTipsSink
            // assigned to Type.
            SendMessaeg(msg);
        }

        protected override void DoCancel() {
            DoCount();
        }

        protected override void DoCount() {
            long[] ids = GetExecutorIDs(Task);
            long[] terminatorIDs = GetTerminatorIDs(Task);
            GTPIMCountChangeMessage msg = new GTPIMCountChangeMessage();
            // Only the first ID of each list is addressed. The Contains check keeps one entry when
            // the executor and terminator are the same person.
            if(ids.Length>0)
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
