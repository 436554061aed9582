/*
 * Two WCF service classes share UserDetailServiceImpl and differ only in how a failure reaches the
 * client. Each overrides HandleException to flatten the exception chain into text and rethrow it,
 * so the method never returns normally.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
            ConcurrencyMode = ConcurrencyMode.Multiple,
            IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode =
            AspNetCompatibilityRequirementsMode.Allowed)]
    public class UserDetailService : UserDetailServiceImpl, IUserDetailService
    {

        internal override void HandleException(Exception e)
        {
            String message = "";
            // Walks from the outermost exception inward, appending type name, message and stack
            // trace, each ending in CRLF, so the outer error comes first.
            for (; e != null; e = e.InnerException)
            {
                message += e.GetType().Name + "\r\n";
                message += e.Message + "\r\n";
                message += e.StackTrace + "\r\n";
            }
            // Reports the text as a typed web fault with HTTP status 400.
            throw new System.ServiceModel.Web.WebFaultException<String>(message, HttpStatusCode.BadRequest);
        }

    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, 
            ConcurrencyMode = ConcurrencyMode.Multiple, 
            IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = 
            AspNetCompatibilityRequirementsMode.Allowed)]
    public class UserDetailService2 : UserDetailServiceImpl, IUserDetailService2
    {

        internal override void HandleException(Exception e)
        {
            String message = "";
            for(; e != null; e = e.InnerException){
                message += e.GetType().Name + "\r\n";
                message += e.Message + "\r\n";
                message += e.StackTrace + "\r\n";
            }
            // Sends the same text as the reason of a plain FaultException, with no HTTP status
            // chosen here.
            throw new FaultException(message);
        }

    }

}
