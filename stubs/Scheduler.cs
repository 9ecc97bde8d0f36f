// Stand-in for the host's scheduler (VALRELIO runtime schedule), not the real one:
// it keeps the created tasks and runs each once, with its args, when its trigger time has come.
using System;
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.Schedule.Data;
using VALRELIO.Runtime.Schedule.Triggers;

namespace VALRELIO.Runtime.Schedule
{
    public interface ITask
    {
        void Execute(Hashtable args);
    }

    public static class ScheduleManager
    {
        private static readonly Dictionary<string, ITask> TaskTypes = new Dictionary<string, ITask>();
        public static readonly List<TaskInfo> Tasks = new List<TaskInfo>();

        public static void RegisterTask(string taskType, ITask task) {
            TaskTypes[taskType] = task;
        }

        public static void CreateTask(TaskInfo taskInfo) {
            Tasks.Add(taskInfo);
        }

        public static void RunDue(DateTime now) {
            foreach (TaskInfo taskInfo in Tasks.FindAll(t => t.Trigger.Time <= now)) {
                Tasks.Remove(taskInfo);
                TaskTypes[taskInfo.TaskType].Execute(taskInfo.Args);
            }
        }
    }
}

namespace VALRELIO.Runtime.Schedule.Triggers
{
    public class TriggerInfo
    {
        public DateTime Time { get; private set; }

        public static TriggerInfo AtTime(DateTime time) {
            return new TriggerInfo { Time = time };
        }
    }
}

namespace VALRELIO.Runtime.Schedule.Data
{
    public class TaskInfo
    {
        public string Name { get; private set; }
        public string TaskType { get; private set; }
        public TriggerInfo Trigger { get; private set; }
        public Hashtable Args { get; set; }

        public static TaskInfo CreateTaskInfo(string name, string taskType, bool persistent, bool recurring, TriggerInfo trigger) {
            return new TaskInfo { Name = name, TaskType = taskType, Trigger = trigger };
        }
    }
}
