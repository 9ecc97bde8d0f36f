/*
 * This sink handles task tips. It splits the task's TipsMode into channel names. For a newly
 * running task it sends through the matching sender for each name; otherwise it cancels through
 * each one. Senders are created fresh for each name and given that name as their Type.
 */
using System;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Messaging.Sender;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Workflow.Messaging
{
    public class TaskTipsSink:IMessageSink
    {
        /// <summary>
        /// Names are compared after ToLower, so "IM" matches. im, imp and impopup all map to the
        /// popup sender, and an empty or unknown name gives null.
        /// </summary>
        private ISender DoCreateSender(string name) {
            if (string.IsNullOrEmpty(name))
                return null;
            if (name.ToLower().Equals("im"))
                return new IMPopupSender();
            if (name.ToLower().Equals("imp"))
                return new IMPopupSender();
            if (name.ToLower().Equals("impopup"))
                return new IMPopupSender();
            if (name.ToLower().Equals("mail"))
                return new MailSender();
            if (name.ToLower().Equals("sm"))
                return new SMSender();
            if (name.ToLower().Equals("count"))
                return new CountSender();
            
            return null;
        }

        private ISender DoCreateTypedSender(string name) {
            ISender sender = DoCreateSender(name);
            if (sender == null)
                return null;
            sender.Type = name;
            return sender;
        }



        private void DoCount(Message msg, Task task) {
            ISender sender = DoCreateTypedSender("count");
            sender.Count(msg, task);
        }

        /// <summary>
        /// An unknown channel name falls back to a count update rather than being ignored.
        /// </summary>
        private void DoSendMsg(Message msg,Task task,string[] modes) {
            for (int i = 0; i < modes.Length; i++) {
                ISender sender = DoCreateTypedSender(modes[i]);
                if (sender == null)
                    DoCount(msg, task);
                else
                    sender.Send(msg,task);
            }
        }

        /// <summary>
        /// On cancel, unknown channel names are simply skipped.
        /// </summary>
        private void DoCancelMsg(Message msg, Task task, string[] modes) {
            for (int i = 0; i < modes.Length; i++) {
                ISender sender = DoCreateTypedSender(modes[i]);
                if (sender == null)
                    continue;
                else
                    sender.Cancel(msg, task);
            }
        }

        public void Process(Message msg) {
            Task task = (Task)msg.Body;
            string mode = task.TipsMode;
            string[] modes;
            // A comma takes priority over a semicolon, and a mode with neither becomes a single
            // entry. For example, "mail;sm" gives [mail, sm] and "im" gives [im]. Entries are not
            // trimmed, so " sm" matches no sender, and a null TipsMode throws here.
            if (mode.Contains(","))
                modes = mode.Split(',');
            else if (mode.Contains(";"))
                modes = mode.Split(';');
            else
                modes = mode.Split(',');
            // Only a newly running task is announced; any other task reaching this point gets its
            // notifications cancelled.
            if(task.NewRunning)
                DoSendMsg(msg,task,modes);
            else
                DoCancelMsg(msg, task, modes);
        }

        public void LoadFromConfig(SinkConfig sinkCfg) {
        }
    }
}
