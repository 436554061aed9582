/*
 * Exposes the event calendar operations over the web, with one service instance per call and
 * concurrent calls allowed. Exceptions passed to HandleException become an HTTP 400 response whose
 * body describes the whole exception chain.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Net;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.PerCall,
    ConcurrencyMode = ConcurrencyMode.Multiple,
    IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class EventCalendarService : EventCalendarServiceImpl, IEventCalendarService
    {
        internal override void HandleException(Exception e)
        {
            string s = "";
            // Walks the InnerException chain from the outermost exception inward. Each level adds
            // three CRLF-ended lines: type name, message and stack trace.
            while (e != null)
            {
                s += e.GetType().Name + "\r\n";
                s += e.Message + "\r\n";
                s += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            throw new WebFaultException<string>(s, HttpStatusCode.BadRequest);
        }
    }
}
