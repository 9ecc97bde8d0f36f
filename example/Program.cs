// The host's part: config, org, registrations, saved tasks, then the engine, bus and scheduler at work.
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Messaging;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using VALRELIO.Runtime.Schedule;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Common.Config;
using VALRELIO.Workflow.Messaging;
using VALRELIO.Workflow.Messaging.Schedule;
using VALRELIO.Workflow.Orgs;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.WorkflowEngines.Service;

class Program
{
    /// <summary>
    /// Config, persons and sinks come first because the bus looks up a message's sink only when the
    /// message is sent, and a message with no sink is just recorded in Sent.
    /// </summary>
    static void Main() {
        // Neither task sets TipsMode, and the tests show that a person task without one takes this
        // Mode.
        WorkflowConfig.Instance().Message = new MessageConfig { Enabled = true, Mode = "impopup,mail,sm" };
        // The suffix of an id's last segment gives its kind (.O, .D or .S), and mail and phone are
        // keyed by that segment, such as 100.S.
        OrgUtils.AddPerson("/1.O/100.S", "/Acme/Carol", "carol@acme.example", "+1-555-0100");
        OrgUtils.AddPerson("/1.O/10.D/101.S", "/Acme/Sales/Alice", "alice@acme.example", "+1-555-0101");
        OrgUtils.AddPerson("/1.O/10.D/102.S", "/Acme/Sales/Bob", "bob@acme.example", "+1-555-0102");
        OrgUtils.AddPerson("/1.O/10.D/103.S", "/Acme/Sales/Dan", "dan@acme.example", "+1-555-0103");
        MessageSenderFactory.RegisterSink("taskTips", new TaskTipsSink());
        MessageSenderFactory.RegisterSink("taskTimer", new TaskTimerSink());
        MessageSenderFactory.RegisterSink("taskDist", new TaskDistributeSink());
        ScheduleManager.RegisterTask("taskTimeout", new TimeoutTask());

        Task personTask = NewTask("Review the contract", "/1.O/10.D/101.S", "/Acme/Sales/Alice");
        personTask.LimitTime = DateTime.Now.AddHours(1);
        // A department executor makes this a group task. Per the tests, each person of 10.D
        // without a task of their own, here Bob and Dan, gets a child task of kind Post.
        Task deptTask = NewTask("Prepare the quarterly report", "/1.O/10.D", "/Acme/Sales");
        List<Task> tasks = new List<Task> { personTask, deptTask };
        IWorkflowService service = WorkflowServiceFactory.GetWorkflowService("/1.O/100.S", "/Acme/Carol");
        // The store keeps references in one static list, so GetTasks below returns these same
        // objects.
        service.GetTaskRepositoryService().SaveTasks(tasks);

        HandlerContext context = new HandlerContext();
        context.Set("tasks", tasks);
        new SaveTaskHandler().Execute(context);
        // SendAsync only queues a message. This loop re-reads the count, so messages queued during
        // delivery go out in the same call.
        MessageSenderFactory.DeliverPending();

        Console.WriteLine("Messages sent:");
        foreach (Message msg in MessageSenderFactory.Sent)
            Console.WriteLine("  {0,-13} {1}", msg.MessageType, Describe(msg.Body));
        Console.WriteLine("Saved tasks:");
        List<Task> saved = service.GetTaskRepositoryService().GetTasks();
        foreach (Task t in saved)
            Console.WriteLine("  {0,-28} executor {1,-18} parent {2,-28} kind {3}", t.Name, t.ExecutorFullName,
                saved.Where(p => p.ID == t.ParentID).Select(p => p.Name).FirstOrDefault() ?? "-", t.Kind);

        // RunDue runs and removes each scheduled task that is due at or before the given time.
        // TimedOut is read on personTask because the store holds that same object.
        ScheduleManager.RunDue(personTask.LimitTime.AddMinutes(1));
        Console.WriteLine("After the scheduler ran past the limit time: '{0}' timed out: {1}", personTask.Name, personTask.TimedOut);
    }

    static Task NewTask(string name, string executorID, string executorName) {
        return new Task(true) {
            Name = name, Content = name + ", please.", FlowID = "flow-1", NewRunning = true,
            ExecutorFullID = executorID, ExecutorFullName = executorName,
            CreatorFullID = "/1.O/100.S", CreatorFullName = "/Acme/Carol"
        };
    }

    /// <summary>
    /// Any other body, such as GTPIMCountChangeMessage, prints only its type name.
    /// </summary>
    static string Describe(object body) {
        switch (body) {
            case Task t: return "task '" + t.Name + "'";
            case List<Task> list: return "group tasks " + string.Join(", ", list.Select(t => "'" + t.Name + "'"));
            case GTPIMPopupMessage m: return "to " + string.Join(", ", m.To) + " url " + m.Url;
            case VALRELIOMailMessage m: return "to " + string.Join(", ", m.To.Select(a => a.DisplayName + " <" + a.Address + ">")) + " subject '" + m.Subject + "'";
            case GTPSMMessage m: return "to " + string.Join(", ", m.To) + " text '" + m.Content + "'";
            default: return body.GetType().Name;
        }
    }
}
