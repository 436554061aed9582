/*
 * Exposes the inherited event-type operations as a per-call WCF service, so each failure passed to
 * HandleException reaches the client as an HTTP 400 whose body is the flattened exception chain.
 */
using System;
using System.Web;

using GarreLix.RDB.Data.MembershipPlus;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Net;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall
       , ConcurrencyMode = ConcurrencyMode.Multiple
       , IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class EventTypeService : EventTypeServiceImpl, IEventTypeService
    {

        internal override void HandleException(Exception e)
        {
            string message = "";
            // Walks from the outer exception inward, so an exception with one inner one yields six
            // lines: type, message and stack trace for each.
            for (; e != null; e = e.InnerException)
            {
                message += e.GetType().Name + "\r\n";
                message += e.Message + "\r\n";
                message += e.StackTrace + "\r\n";
            }
            // Always throws, so HandleException never returns normally.
            throw new WebFaultException<string>(message, HttpStatusCode.BadRequest);
        }
    }
}
