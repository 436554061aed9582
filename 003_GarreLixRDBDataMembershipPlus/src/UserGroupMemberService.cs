/*
 * Serves the inherited user-group-member operations as a WCF service with one instance per call,
 * and turns any exception passed to its handler into an HTTP 400 web fault carrying the error
 * text.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using System.ServiceModel.Activation;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class UserGroupMemberService : UserGroupMemberServiceImpl, IUserGroupMemberService
    {
        internal override void HandleException(Exception e)
        {
            string s = "";
            // Walks the inner-exception chain from the outermost exception inward, appending each
            // level's type name, message and stack trace, each followed by CRLF.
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
