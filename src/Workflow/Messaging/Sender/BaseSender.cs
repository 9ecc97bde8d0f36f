/*
 * Base class for channel senders that deliver a task notification. Send, Cancel and Count store
 * the message and the task in fields and then call the matching protected hook, which subclasses
 * override. Helpers resolve a task's executor or terminator to numeric person IDs, mail addresses
 * or mobile numbers; a non-person org object is expanded into its persons through TaskOrgUtils.
 * Catalog and CustomInfo derive tags from the stored task. The stored message and task are
 * instance state, so Send, Cancel or Count must run before the hooks read Msg or Task.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging;
using VALRELIO.Workflow.Common.Utils;
using VALRELIO.Workflow.Orgs;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.Messaging.Sender
{
    public abstract class BaseSender: ISender
    {
        private string _type;
        private Message _msg;
        private Task _task;

        /// <summary>
        /// Parses the segment that StringUtils.GetFileNameOnly returns from the executor ID as a
        /// long; a non-numeric segment makes long.Parse throw.
        /// </summary>
        public  long GetLong(TaskExecutor te) {
            return long.Parse(StringUtils.GetFileNameOnly(te.ID));
        }
        /// <summary>
        /// An empty ExecutorFullID gives an empty array. A person gives exactly one ID. Any other
        /// org object gives one ID per person returned by TaskOrgUtils.GetPersons, in that order.
        /// </summary>
        public long[] GetExecutorIDs(Task task) {
            if (string.IsNullOrEmpty(task.ExecutorFullID))
                return new long[0];
            TaskExecutor exector = task.GetExecutor();
            if (exector.OrgObject.ObjectKind == OrgObjectKind.Person) {
                return new long[] { GetLong(exector) };
            }

            List<TaskExecutor> persons = TaskOrgUtils.GetPersons(exector.ID);
            List<long> ids = new List<long>();
            for (int i = 0; i < persons.Count; i++) {
                ids.Add(GetLong(persons[i]));
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Same resolution as GetExecutorIDs, but applied to the task's terminator and
        /// TerminatorFullID.
        /// </summary>
        public long[] GetTerminatorIDs(Task task) {
            if (string.IsNullOrEmpty(task.TerminatorFullID))
                return new long[0];
            TaskExecutor terminator = task.GetTerminator();
            if (terminator.OrgObject.ObjectKind == OrgObjectKind.Person) {
                return new long[] { GetLong(terminator) };
            }

            List<TaskExecutor> persons = TaskOrgUtils.GetPersons(terminator.ID);
            List<long> ids = new List<long>();
            for (int i = 0; i < persons.Count; i++) {
                ids.Add(GetLong(persons[i]));
            }
            return ids.ToArray();
        }

        public string GetMail(string id) {
            return OrgUtils.GetMail(id);
        }

        /// <summary>
        /// Each address takes its mail from OrgUtils and a display name cut from the person's Name
        /// with GetFileNameOnly. Non-person executors are expanded into persons the same way as for
        /// IDs.
        /// </summary>
        public MailAddress[] GetMails(Task task) {
            TaskExecutor exector = task.GetExecutor();
            if (exector.OrgObject.ObjectKind == OrgObjectKind.Person) {
                MailAddress mail = new MailAddress(GetMail(exector.ID));
                mail.DisplayName = StringUtils.GetFileNameOnly(exector.Name);
                return new MailAddress[] { mail };
            }

            List<TaskExecutor> persons = TaskOrgUtils.GetPersons(exector.ID);
            List<MailAddress> mails = new List<MailAddress>();
            for (int i = 0; i < persons.Count; i++) {
                MailAddress mail = new MailAddress(GetMail(persons[i].ID));
                mail.DisplayName = StringUtils.GetFileNameOnly(persons[i].Name);
                mails.Add(mail);
            }
            return mails.ToArray();
        }

        public string GetMPhone(string id) {
            return OrgUtils.GetMPhone(id);
        }

        /// <summary>
        /// Returns one mobile number per resolved person, in the order the persons are returned.
        /// </summary>
        public string[] GetMPhones(Task task) {
            TaskExecutor exector = task.GetExecutor();
            if (exector.OrgObject.ObjectKind == OrgObjectKind.Person) {
                return new string[] { GetMPhone(exector.ID) };
            }

            List<TaskExecutor> persons = TaskOrgUtils.GetPersons(exector.ID);
            List<string> mPhones = new List<string>();
            for (int i = 0; i < persons.Count; i++) {
                mPhones.Add(GetMPhone(persons[i].ID));
            }
            return mPhones.ToArray();
        }

        public void SendMessaeg(object body, string type, bool async = true) {
            Message msg = Message.CreateMessage();
            msg.MessageType = type;
            msg.Body = body;

            SendMessaeg(msg, async);
        }

        /// <summary>
        /// The type comes from Type, which goes through DoGetType, so a subclass override such as
        /// IMPopupSender's "imPopup" wins over any value that was set.
        /// </summary>
        public void SendMessaeg(object body, bool async = true) {
            SendMessaeg(body, this.Type, async);
        }

        public void SendMessaeg(Message msg, bool async = true) {

            MessageUtils.SendMessaeg(msg, async);
        }

        protected virtual string DoGetType() {
            return _type;
        }
        /// <summary>
        /// The setter only stores _type. The getter returns DoGetType, so a subclass that overrides
        /// DoGetType ignores what was set.
        /// </summary>
        public string Type {
            get { return DoGetType(); }
            set { _type = value; }
        }

        protected abstract void DoSend();
        public void Send(Message msg, Task task) {
            _msg = msg;
            _task = task;
            DoSend();
        }

        protected virtual void DoCancel() {
        }
        public void Cancel(Message msg, Task task) {
            _msg = msg;
            _task = task;
            DoCancel();
        }

        protected virtual void DoCount() {
        }
        public void Count(Message msg, Task task) {
            _msg = msg;
            _task = task;
            DoCount();
        }

        public Message Msg {
            get {
                return _msg;
            }
        }
        public Task Task {
            get {
                return _task;
            }
        }

        /// <summary>
        /// A Passive task maps to the to-read catalog and any other kind maps to the to-do catalog;
        /// with no stored task the value is null.
        /// </summary>
        public string Catalog {
            get {
                if (_task == null)
                    return null;
                if (_task.MessageKind == MessageKind.Passive)
                    return "BRALETOR.VALRELIO.TOREADTASK";
                else
                    return "BRALETOR.VALRELIO.TODOTASK";
            }
        }

        /// <summary>
        /// For example, FlowID 3 and ID 42 give "Workflow/3/42".
        /// </summary>
        public string CustomInfo {
            get {
                if (_task == null)
                    return null;
                return string.Format("Workflow/{0}/{1}", _task.FlowID, _task.ID);
            }
        }
    }
}
