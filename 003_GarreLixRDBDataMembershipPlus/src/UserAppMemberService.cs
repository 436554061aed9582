/*
 * Two WCF service classes put the same UserAppMemberServiceImpl base behind two contracts,
 * IUserAppMemberService and IUserAppMemberService2. Each overrides HandleException to flatten an
 * exception chain into text and throw it back to the caller as a fault. The first reports it as an
 * HTTP 400 web fault; the second reports it as a plain FaultException.
 */
using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Transactions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// PerCall creates a new instance for every call, so no instance state is shared between calls
    /// even though concurrency is Multiple.
    /// </summary>
    [
    ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall
    , ConcurrencyMode = ConcurrencyMode.Multiple
    , IncludeExceptionDetailInFaults = true
    )]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class UserAppMemberService : UserAppMemberServiceImpl, IUserAppMemberService
    {
        internal override void HandleException(Exception e)
        {
            string s = "";
            // Walks the InnerException chain from the outermost exception inward, appending each
            // level's type name, message and stack trace.
            while(e != null)
            {
                s += e.GetType().Name + "\r\n";
                s += e.Message + "\r\n";
                s += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // Always throws, and the flattened text becomes the body of an HTTP 400 response.
            throw new WebFaultException<string>(s, HttpStatusCode.BadRequest);
        }
    }
    [
    ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall
    , ConcurrencyMode = ConcurrencyMode.Multiple
    , IncludeExceptionDetailInFaults = true
    )]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class UserAppMemberService2 : UserAppMemberServiceImpl, IUserAppMemberService2
    {
        internal override void HandleException(Exception e)
        {
            string s = "";
            while (e != null)
            {
                s += e.GetType().Name + "\r\n";
                s += e.Message + "\r\n";
                s += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // Sends the same flattened text as the fault reason instead of an HTTP status.
            throw new FaultException(s);
        }
    }
}
