/*
 * Hosts RoleServiceImpl as a per-call IRoleService WCF service that may run concurrently,
 * overriding its exception handler so that an error passed to it is rethrown as an HTTP 400 web
 * fault.
 */
using System;
using System.ServiceModel.Web;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class RoleService : RoleServiceImpl, IRoleService
    {
        #region Helper Methods
        internal override void HandleException(Exception e)
        {
            string message = "";
            // Walks the inner-exception chain from the outermost error inward, appending each
            // one's type name, message and stack trace, so the fault text carries every nested
            // cause.
            while (e != null)
            {
                message += e.GetType().Name + "\r\n";
                message += e.Message + "\r\n";
                message += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            throw new WebFaultException<string>(
                message,
                HttpStatusCode.BadRequest);
        }
        #endregion
    }
}
