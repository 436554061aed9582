/*
 * Exposes the inherited NotificationTaskScheduleServiceImpl operations as a per-call WCF service,
 * and overrides HandleException so any exception it is given reaches the client as an HTTP 400 web
 * fault.
 */
using System; 
using System.Data.SqlClient;
using System.ServiceModel.Activation;
using GarreLix.RDB.Data.MembershipPlus;
using System.Net;
using System.ServiceModel.Web;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class NotificationTaskScheduleService : NotificationTaskScheduleServiceImpl, INotificationTaskScheduleService
    {
        internal override void HandleException(Exception e)
        {
            string text = "";
            // Walks from the outermost exception to the innermost, adding each one's type name,
            // message and stack trace; a null e yields empty text.
            while (e != null)
            {
                text += e.GetType().Name + "\r\n";
                text += e.Message + "\r\n";
                text += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            throw new WebFaultException<string>(text, HttpStatusCode.BadRequest);
        }
    }
}
