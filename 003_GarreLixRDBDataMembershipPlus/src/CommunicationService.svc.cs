/*
 * Turns any exception reaching the service into an HTTP 400 reply whose body is plain text
 * describing every exception in the inner chain.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class CommunicationService : CommunicationServiceImpl, ICommunicationService
    {
        internal override void HandleException(Exception e)
        {
            string str = "";
            // Walks from the outer exception inward, so a wrapper holding one inner exception adds
            // six CRLF-ended lines: type name, message and stack trace per level.
            while (e != null)
            {
                str += e.GetType().Name + "\r\n";
                str += e.Message + "\r\n";
                str += e.StackTrace + "\r\n";

                e = e.InnerException;
            }
            throw new WebFaultException<string>(str, HttpStatusCode.BadRequest);
        }
    }
}
