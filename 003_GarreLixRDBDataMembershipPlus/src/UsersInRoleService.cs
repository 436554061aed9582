/*
 * Two per-call WCF service classes inherit UsersInRoleServiceImpl and override HandleException, so
 * that any exception passed there reaches the client as a fault. Both flatten the exception chain
 * into text and differ only in the fault they raise: an HTTP-style web fault for
 * IUsersInRoleService and a SOAP fault for IUsersInRoleService2.
 */
using System;
using GarreLix.RDB.Data.MembershipPlus;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.ServiceModel.Description;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, 
        ConcurrencyMode = ConcurrencyMode.Multiple, 
        IncludeExceptionDetailInFaults = true)]    
    public class UsersInRoleService : UsersInRoleServiceImpl, IUsersInRoleService
    {
        internal override void HandleException(Exception e)
        {
            String msg = "";
            // Walks the outer exception and then each InnerException, appending type name, message
            // and stack trace, each ending in CRLF.
            while (e != null)
            {
                msg = msg + e.GetType().Name + "\r\n";
                msg = msg + e.Message + "\r\n";
                msg = msg + e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // The client gets status 400 with the collected text as the fault detail.
            throw new WebFaultException<string>(msg, System.Net.HttpStatusCode.BadRequest);
        }
    }

    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class UsersInRoleService2 : UsersInRoleServiceImpl, IUsersInRoleService2
    {
        internal override void HandleException(Exception e)
        {
            String msg = "";
            while (e != null)
            {
                msg = msg + e.GetType().Name + "\r\n";
                msg = msg + e.Message + "\r\n";
                msg = msg + e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // The collected text becomes the fault reason.
            throw new FaultException(msg);
        }
    }
}
