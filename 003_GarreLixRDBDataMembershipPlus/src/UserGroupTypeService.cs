/*
 * Two WCF services share the logic inherited from UserGroupTypeServiceImpl and differ in the
 * contract they implement and in how a caught exception becomes a fault. Both walk the exception
 * and its inner-exception chain, joining each type name, message and stack trace into one text.
 * The first throws it as an HTTP 400 web fault with a string body, and the second throws a plain
 * FaultException.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Diagnostics;
using System.Net;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class UserGroupTypeService : UserGroupTypeServiceImpl, IUserGroupTypeService
    {
        internal override void HandleException(Exception e)
        {
            string errorMsg = "";
            // Walks from the outermost exception inward, so the root cause comes last; a null
            // argument leaves the text empty.
            while (e != null)
            {
                errorMsg += e.GetType().Name + "\r\n";
                errorMsg += e.Message + "\r\n";
                errorMsg += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // Always throws, so this method never returns normally to its caller.
            throw new System.ServiceModel.Web.WebFaultException<string>(errorMsg, HttpStatusCode.BadRequest);
        }
    }

    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class UserGroupTypeService2 : UserGroupTypeServiceImpl, IUserGroupTypeService2
    {
        internal override void HandleException(Exception e)
        {
            string errorMsg = "";
            while (e != null)
            {
                errorMsg += e.GetType().Name + "\r\n";
                errorMsg += e.Message + "\r\n";
                errorMsg += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // The same text is sent as the fault reason, with no HTTP status code set here.
            throw new System.ServiceModel.FaultException(errorMsg);
        }
    }

}
