// Stand-in for the host's workflow engine tasks (VALRELIO workflow tasks), not the real engine:
// a task holds its values; its executor, creator and terminator are id and name paths such as
// /1.O/10.D/101.S and /Org/Dept/Person, whose last segment gives the executor's id and kind.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALRELIO.Workflow.Orgs;

namespace VALRELIO.Workflow.Tasks
{
    public enum MessageKind
    {
        Active,
        Passive,
        To = Active
    }

    public enum TaskKind
    {
        Normal,
        Post,
        More
    }

    public class TaskExecutor
    {
        public TaskExecutor(string id, string name) {
            ID = id;
            Name = name;
        }

        public string ID { get; private set; }
        public string Name { get; private set; }

        public OrgObject OrgObject {
            get { return new OrgObject(OrgUtils.GetKind(ID)); }
        }
    }

    public class Task
    {
        public Task(bool newID) {
            if (newID)
                ID = Guid.NewGuid().ToString("N");
        }

        public string ID { get; set; }
        public string FlowID { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public string RealTask { get; set; }
        public TaskKind Kind { get; set; }
        public MessageKind MessageKind { get; set; }
        public string TipsMode { get; set; }
        public string Data2 { get; set; }
        public DateTime LimitTime { get; set; }
        public Task Parent { get; set; }
        public string ParentID { get; set; }
        public string PrevID { get; set; }
        public string NextID { get; set; }
        public bool IsNew { get; set; }
        public bool Temp { get; set; }
        public bool ChangeLog { get; set; }
        public bool NewRunning { get; set; }
        public bool ToEnd { get; set; }
        public bool HaveRealChildren { get; set; }
        public bool Cancelled { get; set; }
        public bool TimedOut { get; set; }
        public string ExecutorFullID { get; set; }
        public string ExecutorFullName { get; set; }
        public string ExecutorName { get; set; }
        public string CCName { get; set; }
        public string CreatorFullID { get; set; }
        public string CreatorFullName { get; set; }
        public bool CreatorIsTemp { get; set; }
        public string TerminatorFullID { get; set; }
        public string TerminatorFullName { get; set; }

        public string ExecutorID {
            get { return ExecutorFullID.Substring(ExecutorFullID.LastIndexOf('/') + 1); }
        }

        public bool ExecutorIsPerson {
            get { return OrgUtils.GetKind(ExecutorFullID) == OrgObjectKind.Person; }
        }

        public bool HaveLimitTime {
            get { return LimitTime != DateTime.MinValue; }
        }

        public TaskExecutor GetExecutor() {
            return new TaskExecutor(ExecutorFullID, ExecutorFullName);
        }

        public TaskExecutor GetTerminator() {
            return new TaskExecutor(TerminatorFullID, TerminatorFullName);
        }

        public TaskExecutor GetCreator() {
            return new TaskExecutor(CreatorFullID, CreatorFullName);
        }

        public void SetExecutor(TaskExecutor te) {
            ExecutorFullID = te.ID;
            ExecutorFullName = te.Name;
        }

        public void CloneTo(Task t, bool withID) {
            string id = t.ID;
            foreach (PropertyInfo p in typeof(Task).GetProperties())
                if (p.CanWrite)
                    p.SetValue(t, p.GetValue(this));
            if (!withID)
                t.ID = id;
        }

        public void ClearOther() {
            Parent = null;
        }

        public void Reset3() {
            NewRunning = false;
            ToEnd = false;
        }

        public void Cancel(TaskExecutor terminator, string comment) {
            Cancelled = true;
            TerminatorFullID = terminator.ID;
            TerminatorFullName = terminator.Name;
        }
    }

    public static class TaskOrgUtils
    {
        public static List<TaskExecutor> GetPersons(string id) {
            string key = OrgUtils.GetKey(id);
            return OrgUtils.Persons.FindAll(p => p.ID.Split('/').Contains(key));
        }

        public static List<TaskExecutor> DistinctExecutorsByID(List<TaskExecutor> executors) {
            return executors.GroupBy(te => OrgUtils.GetKey(te.ID)).Select(g => g.First()).ToList();
        }
    }
}
