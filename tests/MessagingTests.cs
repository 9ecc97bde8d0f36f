/*
 * Checks that saving tasks through SaveTaskHandler raises tips, timer and distribution messages,
 * and that these end up as popups, mail, SMS, count changes, scheduled timeouts, child tasks and
 * cancellations. Each test resets the bus and the schedule through Run or Tips, then drains the
 * pending queue through Sent or Delivered before asserting. The task store is never cleared, so
 * assertions on saved tasks filter by the IDs of the test's own tasks. The static constructor sets
 * up the persons and the registrations once for the whole class.
 */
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
using VALRELIO.Workflow.Messaging.Sender;
using VALRELIO.Workflow.Orgs;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.WorkflowEngines.Service;
using Xunit;

// The host stand-ins hold static state: every test is in this one class, so they run one at a time.
public class MessagingTests
{
    /// <summary>
    /// A static constructor runs once per class, so every test shares these persons and sinks. Bob
    /// is added under both 10.D and 20.D with the same key 102.S, so his mail and phone entries
    /// stay the same while the person list holds four entries.
    /// </summary>
    static MessagingTests() {
        OrgUtils.AddPerson("/1.O/100.S", "/Org/Carol", "carol@org.example", "100100");
        OrgUtils.AddPerson("/1.O/10.D/101.S", "/Org/Sales/Alice", "alice@org.example", "101101");
        OrgUtils.AddPerson("/1.O/10.D/102.S", "/Org/Sales/Bob", "bob@org.example", "102102");
        OrgUtils.AddPerson("/1.O/20.D/102.S", "/Org/Support/Bob", "bob@org.example", "102102");
        MessageSenderFactory.RegisterSink("taskTips", new TaskTipsSink());
        MessageSenderFactory.RegisterSink("taskTimer", new TaskTimerSink());
        MessageSenderFactory.RegisterSink("taskDist", new TaskDistributeSink());
        ScheduleManager.RegisterTask("taskTimeout", new TimeoutTask());
    }

    private static Task NewTask(string executorID, string executorName, string tipsMode = null) {
        return new Task(true) {
            Name = "Sign", Content = "Sign it", FlowID = "flow", NewRunning = true, TipsMode = tipsMode,
            ExecutorFullID = executorID, ExecutorFullName = executorName,
            CreatorFullID = "/1.O/100.S", CreatorFullName = "/Org/Carol"
        };
    }

    private static Task Alice(string tipsMode = null) {
        return NewTask("/1.O/10.D/101.S", "/Org/Sales/Alice", tipsMode);
    }

    private static Task Sales() {
        return NewTask("/1.O/10.D", "/Org/Sales");
    }

    private static MessageConfig On(string mode) {
        return new MessageConfig { Enabled = true, Mode = mode };
    }

    /// <summary>
    /// Messages an earlier test left queued are drained before Sent and the schedule are cleared,
    /// so they cannot land in this test's results. Run delivers nothing itself; the test's later
    /// Sent or Delivered call sends what the handler queued. A null config is set as it is.
    /// </summary>
    private static void Run(MessageConfig config, params Task[] tasks) {
        MessageSenderFactory.DeliverPending();
        MessageSenderFactory.Sent.Clear();
        ScheduleManager.Tasks.Clear();
        WorkflowConfig.Instance().Message = config;
        List<Task> list = tasks.ToList();
        WorkflowServiceFactory.GetWorkflowService("/1.O/100.S", "/Org/Carol").GetTaskRepositoryService().SaveTasks(list);
        HandlerContext context = new HandlerContext();
        context.Set("tasks", list);
        new SaveTaskHandler().Execute(context);
    }

    /// <summary>
    /// Send hands the message straight to the registered sink, skipping the handler and the store.
    /// </summary>
    private static void Tips(Task task) {
        MessageSenderFactory.Sent.Clear();
        Message msg = Message.CreateMessage();
        msg.MessageType = "taskTips";
        msg.Body = task;
        MessageSenderFactory.CreateMessageClient().Send(msg);
    }

    /// <summary>
    /// This returns the live Sent list, so deliveries made later in the same test also show up in
    /// it until Run or Tips clears it.
    /// </summary>
    private static List<Message> Delivered() {
        MessageSenderFactory.DeliverPending();
        return MessageSenderFactory.Sent;
    }

    private static List<object> Sent(string type) {
        return Delivered().Where(m => m.MessageType == type).Select(m => m.Body).ToList();
    }

    private static List<Task> Saved(Func<Task, bool> match) {
        return new TaskRepositoryService().GetTasks().Where(match).ToList();
    }

    [Fact]
    public void SaveTaskSendsTipsTimerAndDistribution() {
        Task alice = Alice();
        alice.LimitTime = DateTime.Now.AddHours(1);
        Task bob = NewTask("/1.O/10.D/102.S", "/Org/Sales/Bob");
        bob.MessageKind = MessageKind.Passive;
        Task sales = Sales();
        Run(On("count"), alice, bob, sales);
        // Sales has Alice and Bob, so 101 and 102 joined by '|' are expected in Data2. Bob gets
        // tips even though he is Passive, only alice, the one with a limit time, gets a timer, and
        // sales goes alone in one distribution list.
        Assert.Equal("101|102", sales.Data2);
        Assert.Equal(new object[] { alice, bob }, Sent("taskTips"));
        Assert.Equal(new object[] { alice }, Sent("taskTimer"));
        Assert.Equal(new[] { sales }, Assert.IsType<List<Task>>(Assert.Single(Sent("taskDist"))));
    }

    [Fact]
    public void TipsGoByImPopupMailAndSms() {
        Task alice = Alice("impopup,mail,sm");
        Run(On("count"), alice);
        GTPIMPopupMessage popup = Assert.IsType<GTPIMPopupMessage>(Assert.Single(Sent("imPopup")));
        Assert.Equal(new long[] { 101 }, popup.To);
        // The numbers follow the last id segments: To is 101 from Alice's 101.S, and Sender is 100
        // from the creator Carol's 100.S. The mail's display name is the last segment of the name
        // path.
        Assert.Equal("Workflow/TaskMessage.aspx?taskid=" + alice.ID, popup.Url);
        Assert.Equal(100, popup.Sender);
        MailAddress mail = Assert.Single(Assert.IsType<VALRELIOMailMessage>(Assert.Single(Sent("mail"))).To);
        Assert.Equal(("alice@org.example", "Alice"), (mail.Address, mail.DisplayName));
        Assert.Equal(new[] { "101101" }, Assert.IsType<GTPSMMessage>(Assert.Single(Sent("sm"))).To);
    }

    [Fact]
    public void IMSenderSendsAnIMMessageToTheExecutors() {
        MessageSenderFactory.Sent.Clear();
        new IMSender().Send(null, Sales());
        GTPIMMessage msg = Assert.IsType<GTPIMMessage>(Assert.Single(Delivered()).Body);
        // Only the 10.D persons 101 and 102 are expected, not Bob's 20.D entry.
        Assert.Equal(new long[] { 101, 102 }, msg.To);
    }

    [Fact]
    public void TimerSchedulesTheTimeoutAtTheLimitTime() {
        Task alice = Alice("count");
        alice.LimitTime = new DateTime(2030, 1, 2, 3, 4, 5);
        Run(On("count"), alice);
        Sent("taskTimer");
        var taskInfo = Assert.Single(ScheduleManager.Tasks);
        Assert.Equal(("taskTimeout", alice.LimitTime), (taskInfo.TaskType, taskInfo.Trigger.Time));
        Assert.Equal(alice.ID, taskInfo.Args["taskID"]);
        Assert.Equal("/1.O/100.S", taskInfo.Args["creatorFID"]);
        Assert.Equal("/Org/Carol", taskInfo.Args["creatorFName"]);
    }

    [Fact]
    public void SchedulerTimesTheSavedTaskOutOnceTheLimitHasCome() {
        Task alice = Alice("count");
        alice.LimitTime = DateTime.Now.AddHours(1);
        Run(On("count"), alice);
        Sent("taskTimer");
        // One second before the limit the task is not due and stays scheduled. At exactly the
        // limit, Time <= now holds and it runs once.
        ScheduleManager.RunDue(alice.LimitTime.AddSeconds(-1));
        Assert.False(Saved(t => t.ID == alice.ID).Single().TimedOut);
        ScheduleManager.RunDue(alice.LimitTime);
        Assert.True(Saved(t => t.ID == alice.ID).Single().TimedOut);
    }

    [Fact]
    public void ToGroupTaskIsDistributedToPersonsWithoutATask() {
        Task sales = Sales();
        Run(On("count"), Alice(), sales);
        Sent("taskDist");
        Task bob = Assert.Single(Saved(t => t.ParentID == sales.ID));
        // Alice already has a task in this run, so only Bob gets a child task, and it has kind
        // Post.
        Assert.Equal(("/1.O/10.D/102.S", "Bob", TaskKind.Post), (bob.ExecutorFullID, bob.ExecutorName, bob.Kind));

        Task refused = Sales();
        Run(On("count"), refused);
        // The flag is set after Run has saved refused, so only the saves made during delivery
        // fail. The flag is static, so finally must reset it or later tests would fail.
        TaskRepositoryService.Unavailable = true;
        try {
            Assert.Throws<InvalidOperationException>(() => Delivered());
        } finally {
            TaskRepositoryService.Unavailable = false;
        }
        Assert.Empty(Saved(t => t.ParentID == refused.ID));
    }

    [Fact]
    public void NothingIsSentWhenMessagingIsOffOrTheTaskHasNoExecutor() {
        // Messaging switched off, a null config and a task with no executor each lead to nothing
        // sent.
        Run(new MessageConfig { Enabled = false, Mode = "mail" }, Alice(), Sales());
        Assert.Empty(Delivered());
        Run(null, Alice(), Sales());
        Assert.Empty(Delivered());
        Task nobody = Alice();
        nobody.ExecutorFullID = null;
        Run(On("mail"), nobody);
        Assert.Empty(Delivered());
    }

    [Fact]
    public void PersonTaskWithoutTipsModeTakesTheConfigMode() {
        Task alice = Alice();
        Run(On("mail"), alice);
        // The config mode is written onto the task's own TipsMode.
        Assert.Equal("mail", alice.TipsMode);
        Assert.Single(Sent("mail"));
        Assert.Empty(Sent("imPopup"));
    }

    [Fact]
    public void EndingTaskGetsTipsThatCancelToExecutorAndTerminator() {
        Task alice = Alice("impopup,mail");
        alice.NewRunning = false;
        alice.ToEnd = true;
        alice.LimitTime = DateTime.Now.AddHours(1);
        alice.TerminatorFullID = "/1.O/10.D/102.S";
        Run(On("mail"), alice);
        // An ending task gets tips and then a count change, in that order, and no timer despite
        // its limit time. The count change goes to the executor 101 and the terminator 102.
        Assert.Equal(new[] { "taskTips", "imCountChange" }, Delivered().Select(m => m.MessageType));
        Assert.Equal(new long[] { 101, 102 }, Assert.IsType<GTPIMCountChangeMessage>(Sent("imCountChange")[0]).To);
    }

    [Fact]
    public void GroupTaskWithRealChildrenIsNotDistributed() {
        Task sales = Sales();
        sales.HaveRealChildren = true;
        Run(On("mail"), sales);
        Assert.Empty(Sent("taskDist"));
    }

    [Fact]
    public void ModesSplitBySemicolonAndAnUnknownModeSendsACountChange() {
        // The task's TipsMode is used instead of the config's mail, and ';' splits modes as well.
        // sm gives one SMS and the unknown fax gives a count change.
        Run(On("mail"), Alice("sm;fax"));
        Assert.Single(Sent("sm"));
        Assert.Single(Sent("imCountChange"));
    }

    [Fact]
    public void DepartmentExecutorGetsTipsForEachOfItsPersons() {
        Task sales = Sales();
        // The short mode imp is expected to give a popup. A department executor gets one popup and
        // one mail that list all of its persons.
        sales.TipsMode = "imp,mail";
        Tips(sales);
        Assert.Equal(new long[] { 101, 102 }, Assert.IsType<GTPIMPopupMessage>(Assert.Single(Sent("imPopup"))).To);
        Assert.Equal(new[] { "alice@org.example", "bob@org.example" },
            Assert.IsType<VALRELIOMailMessage>(Assert.Single(Sent("mail"))).To.Select(a => a.Address));
    }

    [Fact]
    public void CCGroupTaskIsCopiedUnderItsParentAndItselfCancelled() {
        Task sales = Sales();
        sales.MessageKind = MessageKind.Passive;
        sales.ParentID = "post-" + sales.ID;
        Run(On("mail"), sales);
        Sent("taskDist");
        // The copies share sales' ParentID, so sales itself is excluded by ID. The cancelled
        // original names the creator Carol as its terminator.
        List<Task> copies = Saved(t => t.ParentID == sales.ParentID && t.ID != sales.ID);
        Assert.Equal(new[] { "Alice", "Bob" }, copies.Select(t => t.ExecutorName));
        Assert.All(copies, t => Assert.Equal(TaskKind.More, t.Kind));
        Task saved = Saved(t => t.ID == sales.ID).Single();
        Assert.True(saved.Cancelled);
        Assert.Equal("/1.O/100.S", saved.TerminatorFullID);
    }

    [Fact]
    public void PersonUnderTwoUnitsGetsOneTask() {
        // GetPersons for /1.O matches all four entries, and DistinctExecutorsByID keeps the first
        // entry per key, so Bob from Sales stands for both of his entries.
        Task all = NewTask("/1.O", "/Org");
        Run(On("mail"), all);
        Sent("taskDist");
        Assert.Equal(new[] { "Carol", "Alice", "Bob" }, Saved(t => t.ParentID == all.ID).Select(t => t.ExecutorName));
    }
}
