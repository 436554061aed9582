/*
 * Two per-call WCF service classes share one inherited implementation and differ only in how they
 * turn a caught exception into a fault the client sees. Each flattens the exception chain into
 * text, then the first throws it as an HTTP 400 web fault and the second as a SOAP fault.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Net;
using System;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple,
            IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]

    public class ShortMessageAudienceService : ShortMessageAudienceServiceImpl, IShortMessageAudienceService
    {
        internal override void HandleException(Exception e)
        {
            string x = "";
            // Walks from the outermost exception inward, so the outermost comes first and each
            // level adds its type name, message and stack trace.
            while (e != null)
            {
                x += e.GetType().Name + "\r\n";
                x += e.Message + "\r\n";
                x += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // The flattened chain becomes the string body of the 400 response.
            throw new WebFaultException<string>(x, HttpStatusCode.BadRequest);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple,
            IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class ShortMessageAudienceService2 : ShortMessageAudienceServiceImpl, IShortMessageAudienceService2
    {
        internal override void HandleException(Exception e)
        {
            string x = "";
            while (e != null)
            {
                x += e.GetType().Name + "\r\n";
                x += e.Message + "\r\n";
                x += e.StackTrace + "\r\n";
                e = e.InnerException;
            }

            // The same flattened text becomes the fault reason.
            throw new FaultException(x);
        }
    }
}
