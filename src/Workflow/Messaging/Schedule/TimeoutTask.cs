/*
 * This scheduled job runs when a task's time limit passes. It reads the task ID and the creator's
 * full ID and name from the job arguments, opens a workflow service as that creator, and asks its
 * task service to time the task out.
 */
using VALRELIO.Runtime.Schedule;
using System.Collections;
using VALRELIO.Workflow.WorkflowEngines.Service;
using VALRELIO.Workflow.Runtime;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Flows;
using VALRELIO.Workflow.Common.Task;
using VALRELIO.Workflow.Common.Faults;
using VALRELIO.Workflow.Common.Transaction;
using VALRELIO.Runtime;
using VALRELIO.Workflow.Common.Utils;
using VALRELIO.Workflow.Orgs;
using VALRELIO.Workflow.Common.Config;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Tasks.Actions;
namespace VALRELIO.Workflow.Messaging.Schedule
{
    public class TimeoutTask:ITask
    {
        public void Execute(System.Collections.Hashtable args) {
            // These three keys are the ones TaskTimerSink writes when it schedules the job; a
            // missing key casts to a null string.
            string taskID = (string)args["taskID"];
            string fID = (string)args["creatorFID"];
            string fName = (string)args["creatorFName"];
            IWorkflowService srv = WorkflowServiceFactory.GetWorkflowService(fID, fName);
            srv.GetTaskService().Timeout(taskID);
        }
    }
}
