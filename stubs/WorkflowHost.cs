// Stand-in for the host's workflow engine services (VALRELIO workflow: org directory, string
// utilities, config, handler base, workflow services), not the real engine: a directory of persons,
// one config, and one task store shared by all workflow services.
using System.Collections.Generic;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.Orgs
{
    public enum OrgObjectKind
    {
        Organization,
        Department,
        Person
    }

    public class OrgObject
    {
        public OrgObject(OrgObjectKind objectKind) {
            ObjectKind = objectKind;
        }

        public OrgObjectKind ObjectKind { get; private set; }
    }

    public static class OrgUtils
    {
        internal static readonly List<TaskExecutor> Persons = new List<TaskExecutor>();
        private static readonly Dictionary<string, string> Mails = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> MPhones = new Dictionary<string, string>();

        public static void AddPerson(string fullID, string fullName, string mail, string mPhone) {
            Persons.Add(new TaskExecutor(fullID, fullName));
            Mails[GetKey(fullID)] = mail;
            MPhones[GetKey(fullID)] = mPhone;
        }

        public static string GetMail(string id) {
            return Mails[GetKey(id)];
        }

        public static string GetMPhone(string id) {
            return MPhones[GetKey(id)];
        }

        // The last segment of an id or full id, without the temporary mark .T: 101.S
        internal static string GetKey(string id) {
            string key = id.Substring(id.LastIndexOf('/') + 1);
            return key.EndsWith(".T") ? key.Substring(0, key.Length - 2) : key;
        }

        internal static OrgObjectKind GetKind(string id) {
            string key = GetKey(id);
            if (key.EndsWith(".S"))
                return OrgObjectKind.Person;
            return key.EndsWith(".D") ? OrgObjectKind.Department : OrgObjectKind.Organization;
        }
    }
}

namespace VALRELIO.Workflow.Common.Utils
{
    public static class StringUtils
    {
        public static string GetFileNameOnly(string path) {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            int dot = name.IndexOf('.');
            return dot < 0 ? name : name.Substring(0, dot);
        }
    }
}

namespace VALRELIO.Workflow.Common.Config
{
    public class MessageConfig
    {
        public bool Enabled { get; set; }
        public string Mode { get; set; }
    }

    public class WorkflowConfig
    {
        private static readonly WorkflowConfig _instance = new WorkflowConfig();

        public static WorkflowConfig Instance() {
            return _instance;
        }

        public MessageConfig Message { get; set; }
    }
}

namespace VALRELIO.Workflow.Common.Actions
{
    public class HandlerContext
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Set(string key, object value) {
            _values[key] = value;
        }

        public T TryGetT<T>(string key) {
            object value;
            return _values.TryGetValue(key, out value) && value is T ? (T)value : default(T);
        }
    }

    public abstract class HandlerExecutor
    {
        public HandlerContext Context { get; private set; }

        public void Execute(HandlerContext context) {
            Context = context;
            DoExecute();
        }

        protected abstract void DoExecute();
    }
}

namespace VALRELIO.Workflow.WorkflowEngines.Service
{
    public interface IWorkflowService
    {
        TaskService GetTaskService();
        TaskRepositoryService GetTaskRepositoryService();
    }

    public static class WorkflowServiceFactory
    {
        public static IWorkflowService GetWorkflowService(string fullID, string fullName) {
            return new WorkflowService();
        }

        private class WorkflowService : IWorkflowService
        {
            public TaskService GetTaskService() {
                return new TaskService();
            }

            public TaskRepositoryService GetTaskRepositoryService() {
                return new TaskRepositoryService();
            }
        }
    }

    public class TaskRepositoryService
    {
        private static readonly List<Task> Saved = new List<Task>();

        // Set by a test to stand for a store that refuses every save (a database error).
        public static bool Unavailable { get; set; }

        public void SaveTasks(List<Task> tasks) {
            if (Unavailable)
                throw new System.InvalidOperationException("The task store is unavailable.");
            foreach (Task task in tasks) {
                int i = Saved.FindIndex(t => t.ID == task.ID);
                if (i < 0)
                    Saved.Add(task);
                else
                    Saved[i] = task;
            }
        }

        public List<Task> GetTasks() {
            return new List<Task>(Saved);
        }
    }

    public class TaskService
    {
        public void Timeout(string id) {
            new TaskRepositoryService().GetTasks().Find(t => t.ID == id).TimedOut = true;
        }
    }
}

// Namespaces the sources import and use nothing from.
namespace VALRELIO.Workflow.Runtime { }
namespace VALRELIO.Workflow.Flows { }
namespace VALRELIO.Workflow.Common.Task { }
namespace VALRELIO.Workflow.Common.Faults { }
namespace VALRELIO.Workflow.Common.Transaction { }
namespace VALRELIO.Workflow.Tasks.Actions { }
