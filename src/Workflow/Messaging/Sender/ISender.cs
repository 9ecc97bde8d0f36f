/*
 * Declares the contract for a message sender: send, cancel or count a message for a task, under a
 * settable type string.
 */
using System;

using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.Messaging.Sender
{
    internal interface ISender
    {
        void Send(Message msg, Task task);
        void Cancel(Message msg, Task task);
        void Count(Message msg, Task task);

        string Type { get; set; }
    }
}
