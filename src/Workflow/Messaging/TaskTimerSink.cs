/*
 * This sink handles task timer messages. It casts each message body to a Task and creates a
 * schedule job of kind taskTimeout at the task's limit time. The job carries the task ID and the
 * creator's full ID and name, which TimeoutTask reads back.
 */
using System;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Runtime.Schedule;
using System.Collections;
using VALRELIO.Runtime.Schedule.Triggers;
using VALRELIO.Runtime.Schedule.Data;

namespace VALRELIO.Workflow.Messaging
{
    public class TaskTimerSink:IMessageSink
    {
        private void DoAddTimer(Task task,DateTime time) {
            Hashtable args = new Hashtable();
            args.Add("taskID", task.ID);
            args.Add("creatorFID", task.CreatorFullID);
            args.Add("creatorFName", task.CreatorFullName);
            // The trigger is built from task.LimitTime rather than the time parameter; Process
            // passes that same value.
            TriggerInfo trigger = TriggerInfo.AtTime(task.LimitTime);
            TaskInfo taskInfo = TaskInfo.CreateTaskInfo(task.Name, "taskTimeout", false, false, trigger);
            taskInfo.Args = args;
            ScheduleManager.CreateTask(taskInfo);
        }

        public void Process(Message msg) {
            Task task = (Task)msg.Body;
            DoAddTimer(task, task.LimitTime);
        }

        public void LoadFromConfig(SinkConfig sinkCfg) {
        }
    }
}
