/*
 * Turns the task list left in the handler context into outgoing workflow messages, but only when
 * the message configuration exists and is enabled. Each newly running task gets a tips message
 * and, if it has a time limit, a timer message, and is then collected for one batched distribution
 * message. Tasks that reach their end only get a tips message. Tasks are stripped with ClearOther
 * before each send, and every send goes through MessageUtils.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Common.Utils;
using VALRELIO.Workflow.Runtime;
using VALRELIO.Workflow.Common.Config;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Orgs;
using VALRELIO.Workflow.WorkflowEngines.Service;

namespace VALRELIO.Workflow.Messaging
{
    public class SaveTaskHandler : HandlerExecutor
    {
        public void SendMessaeg(string type, Task task, bool async = true) {
            MessageUtils.SendMessaeg(type, task);
        }

        /// <summary>
        /// Person executors only contribute IDs to two comma lists, split by MessageKind, while
        /// non-person executors without real children are the tasks actually sent.
        /// </summary>
        private void DoSendDist(List<Task> tasks) {
            List<Task> list = new List<Task>();
            string sIDs = "";
            string oIDs = "";

            for (int i = 0; i < tasks.Count; i++) {
                if (string.IsNullOrEmpty(tasks[i].ExecutorFullID)) {
                    continue;
                }
                if (tasks[i].ExecutorIsPerson) {
                    if(tasks[i].MessageKind == MessageKind.Active)
                        sIDs += (sIDs == "" ? "" : ",") + tasks[i].ExecutorID.Replace(".S.T", "").Replace(".S", "");
                    else
                        oIDs += (oIDs == "" ? "" : ",") + tasks[i].ExecutorID.Replace(".S.T", "").Replace(".S", "");

                }
                else {
                    if (tasks[i].HaveRealChildren)
                        continue;

                    tasks[i].ClearOther();
                    list.Add(tasks[i]);
                }
            }

            if (list.Count > 0) {

                // Both ID lists travel on the first collected task's Data2 as "active|other". For
                // example, "12,15" and "" give "12,15|". If no non-person task qualifies, nothing
                // is sent and the person IDs are dropped.
                list[0].Data2 = sIDs + "|" + oIDs;
                MessageUtils.SendMessaeg("taskDist", list);
            }
        }

        private void DoSendMsg(Task task) {

            if (string.IsNullOrEmpty(task.ExecutorFullID))
                return;

            if (task.ExecutorIsPerson) {
                // An empty TipsMode falls back to the configured message mode. ChangeLog is set to
                // false only for this assignment and is then set to true, whatever it was before.
                if (string.IsNullOrEmpty(task.TipsMode))
                {
                    task.ChangeLog = false;
                    task.TipsMode = WorkflowConfig.Instance().Message.Mode;
                    task.ChangeLog = true;
                }
                // If even the configured mode is empty, no tips message goes out for this task.
                if (string.IsNullOrEmpty(task.TipsMode))
                    return;
                task.ClearOther();
                SendMessaeg("taskTips", task);
            }
        }

        private void DoSendTimer(Task task) {
            if (task.HaveLimitTime) {

                task.ClearOther();
                SendMessaeg("taskTimer", task);
            }
        }

        protected override void DoExecute() {
            if (WorkflowConfig.Instance().Message == null)
                return;
            if (!WorkflowConfig.Instance().Message.Enabled)
                return;

            // The tasks come from the "tasks" context entry; if that entry is missing, TryGetT
            // gives null and nothing is sent.
            List<Task> tasks = Context.TryGetT<List<Task>>("tasks");
            List<Task> distList = new List<Task>();
            if (tasks == null)
                return;
            for (int i = 0; i < tasks.Count; i++) {
                if (tasks[i].NewRunning) {
                    Task task = tasks[i];
                    DoSendMsg(task);
                    DoSendTimer(task);
                    distList.Add(task);
                }
                else if (tasks[i].ToEnd)
                    DoSendMsg(tasks[i]);
            }
            if (distList.Count > 0)
                DoSendDist(distList);
        }
    }
}
