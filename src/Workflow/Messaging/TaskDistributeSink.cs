/*
 * Fans each task in a message out into one task per resolved executor and saves the results.
 * Process reads To and CC ID lists from the first task and seeds two hashtables with them. It then
 * builds To or CC copies for each task through DoCreateTask, skipping executors already in the
 * matching table, and hands each list to DoSaveTasks, which saves in batches with one retry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.WorkflowEngines.Service;

namespace VALRELIO.Workflow.Messaging
{
    /// <summary>
    /// Task Distribute message sink
    /// </summary>
    /// <description>
    /// 任务分发消息SINK
    /// </description>
    public class TaskDistributeSink : IMessageSink
    {
        /// <summary>
        /// SaveTasks is called once more if the first attempt throws; an exception from the second
        /// attempt reaches the caller.
        /// </summary>
        private void DoSaveWithRetry(IWorkflowService service, List<Task> tasks)
        {
            try
            {
                service.GetTaskRepositoryService().SaveTasks(tasks);
            }
            catch
            {
                service.GetTaskRepositoryService().SaveTasks(tasks);
            }
        }

        private void DoSaveBatch(IWorkflowService service, List<Task> tasks)
        {
            try
            {
                DoSaveWithRetry(service, tasks);
            }
            catch
            {
                throw;
            }
        }

        private void DoSaveTasks(Task task, List<Task> tasks)
        {
            // The service is obtained under the source task's creator, so every batch for one
            // source task is saved as that creator.
            IWorkflowService service = WorkflowServiceFactory.GetWorkflowService(task.CreatorFullID, task.CreatorFullName);
            List<Task> ts = new List<Task>();

            for (int i = 0; i < tasks.Count; i++)
            {
                ts.Add(tasks[i]);
                // A batch is flushed whenever the index is divisible by 50, e.g. 120 tasks save as
                // batches of 1, 50 and 50, then the remaining 19 below.
                if ((i % 50) == 0)
                {
                    DoSaveBatch(service, ts);
                    ts.Clear();
                }
            }
            if (ts.Count > 0)
                DoSaveBatch(service, ts);
        }

        private Task DoCreateTask(string parent, Task task, TaskExecutor te)
        {
            // Each copy is a new task with its chain links and parent object cleared, tied to its
            // parent only by ParentID. A parent ID equal to the source's own ID marks a Post task;
            // any other parent ID marks a More task.
            Task t = new Task(true);
            task.CloneTo(t, false);
            t.PrevID = null;
            t.NextID = null;
            t.IsNew = true;
            t.Temp = task.Temp;

            t.SetExecutor(te);

            t.ExecutorName = task.ExecutorName;
            t.CCName = task.CCName;

            t.Parent = null;
            t.ParentID = parent;
            if (task.ID.Equals(parent))
                t.Kind = TaskKind.Post;
            else
                t.Kind = TaskKind.More;

            t.CreatorIsTemp = true;

            return t;
        }

        private List<Task> DoCreateToTasks(Task task, Hashtable htExecutor)
        {
            // To copies use the source task itself as parent, so DoCreateTask always gives them
            // Kind Post.
            string parent = task.ID;
            List<Task> tasks = new List<Task>();

            List<TaskExecutor> lstExecutors = TaskOrgUtils.GetPersons(task.ExecutorFullID);
            List<TaskExecutor> lstExecutorsNew = TaskOrgUtils.DistinctExecutorsByID(lstExecutors);

            for (int i = 0; i < lstExecutorsNew.Count; i++)
            {
                Task t = DoCreateTask(parent, task, lstExecutorsNew[i]);

                // Executors are keyed by ID with ".T" removed in a table shared across the whole
                // message, so an executor already listed or already given a copy is skipped.
                if (!htExecutor.Contains(t.ExecutorID.Replace(".T", "")))
                {
                    // ExecutorName becomes the last '/' segment of the full name, e.g.
                    // "Org/Dept/X" gives "X".
                    string[] strs = t.ExecutorFullName.Split('/');
                    t.ExecutorName = strs[strs.Length - 1];

                    tasks.Add(t);

                    htExecutor.Add(t.ExecutorID.Replace(".T", ""), null);
                }
            }

            return tasks;
        }

        private List<Task> DoCreateCCTasks(Task task, Hashtable htExecutor)
        {
            // CC copies hang under the source's own parent, so they get Kind More unless that
            // parent ID equals the source ID.
            string post = task.ParentID;
            List<Task> tasks = new List<Task>();

            List<TaskExecutor> lstExecutors = TaskOrgUtils.GetPersons(task.ExecutorFullID);
            List<TaskExecutor> lstExecutorsNew = TaskOrgUtils.DistinctExecutorsByID(lstExecutors);

            for (int i = 0; i < lstExecutorsNew.Count; i++)
            {
                Task t = DoCreateTask(post, task, lstExecutorsNew[i]);

                if (!htExecutor.Contains(t.ExecutorID.Replace(".T", "")))
                {
                    string[] strs = t.ExecutorFullName.Split('/');
                    t.ExecutorName = strs[strs.Length - 1];

                    tasks.Add(t);

                    htExecutor.Add(t.ExecutorID.Replace(".T", ""), null);
                }
            }

            // The source CC task is reset, cancelled under its creator and saved together with its
            // copies.
            task.Reset3();
            task.Cancel(task.GetCreator(), null);
            tasks.Add(task);

            return tasks;
        }

        /// <summary>
        /// Process the message
        /// </summary>
        /// <description>
        /// 处理消息
        /// </description>
        /// <param name="msg">Message</param>
        public void Process(Message msg)
        {
            // Body must be a List<Task>. The first task's Data2 carries "to|cc" comma-separated
            // IDs, e.g. "a,b|c" seeds htTo with a.S and b.S and htCC with c.S, and Data2 is then
            // cleared.
            List<Task> tasks = (List<Task>)msg.Body;
            Hashtable htTo = new Hashtable();
            Hashtable htCC = new Hashtable();

            if (tasks.Count > 0)
            {
                string[] strs = tasks[0].Data2.Split('|');
                tasks[0].Data2 = "";

                if (!string.IsNullOrEmpty(strs[0]))
                {
                    foreach (string str in strs[0].Split(','))
                    {
                        if (!htTo.ContainsKey(str + ".S"))
                            htTo.Add(str + ".S", null);
                    }
                }

                if (!string.IsNullOrEmpty(strs[1]))
                {
                    foreach (string str in strs[1].Split(','))
                    {
                        if (!htCC.ContainsKey(str + ".S"))
                            htCC.Add(str + ".S", null);
                    }
                }
            }

            // Both tables persist across this loop, so duplicate checks span every task of the
            // message; any MessageKind other than To takes the CC path.
            for (int i = 0; i < tasks.Count; i++)
            {
                Task t = tasks[i];
                List<Task> newTasks;
                if (t.MessageKind == MessageKind.To)
                    newTasks = DoCreateToTasks(t, htTo);
                else
                    newTasks = DoCreateCCTasks(t, htCC);

                DoSaveTasks(t, newTasks);
            }
        }

        /// <summary>
        /// Load the sink from runtime configuration
        /// </summary>
        /// <description>
        /// 从运行时配置装载SINK
        /// </description>
        /// <param name="sinkCfg">Sink configuration</param>
        public void LoadFromConfig(SinkConfig sinkCfg)
        {
        }
    }
}
