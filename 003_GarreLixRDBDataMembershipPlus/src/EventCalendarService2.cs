/*
 * Serves the same shared implementation under a second contract, hosted the same way (per call,
 * concurrent calls allowed). Exceptions passed to HandleException are rethrown as a plain
 * FaultException instead of an HTTP status.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.PerCall,
    ConcurrencyMode = ConcurrencyMode.Multiple,
    IncludeExceptionDetailInFaults = true)]
    public class EventCalendarService2 : EventCalendarServiceImpl, IEventCalendarService2
    {
        internal override void HandleException(Exception e)
        {
            string s = "";
            while (e != null)
            {
                s += e.GetType().Name + "\r\n";
                s += e.Message + "\r\n";
                s += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // The message holds the full chain text built above. For example, an exception with
            // one inner exception gives six lines.
            throw new FaultException(s);
        }
    }
}
