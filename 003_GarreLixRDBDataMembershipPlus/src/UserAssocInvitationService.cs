/*
 * Serves the invitation operations inherited from UserAssocInvitationServiceImpl as a per-call WCF
 * service, turning every failure into an HTTP 400 web fault whose body lists the whole exception
 * chain.
 */
using System;
using System.Runtime.Caching;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Transactions;
using System.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{    
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class UserAssocInvitationService : UserAssocInvitationServiceImpl, IUserAssocInvitationService
    {
        internal override void HandleException(Exception e)
        {
            var t = "";
            // Walks outer to inner, adding type name, message and stack trace per exception; a
            // null e leaves the text empty.
            while (e != null)
            {
                t += e.GetType().Name + "\r\n";
                t += e.Message + "\r\n";
                t += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // Always throws, so HandleException never returns normally.
            throw new WebFaultException<String>(t, System.Net.HttpStatusCode.BadRequest);
        }
    }
}
