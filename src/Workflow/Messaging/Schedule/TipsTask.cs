/*
 * This scheduled job accepts its arguments and does nothing with them.
 */
using VALRELIO.Runtime.Schedule;
using System.Collections;

namespace VALRELIO.Workflow.Messaging.Schedule
{
    public class TipsTask:ITask
    {
        public void Execute(Hashtable args) {
        }
    }
}
