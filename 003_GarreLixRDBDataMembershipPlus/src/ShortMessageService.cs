/*
 * Two WCF service endpoints share the base implementation and differ only in how errors reach the
 * client. Each override flattens an exception and its inner chain into text, then throws it.
 * ShortMessageService sends the text as an HTTP 400 web fault, and ShortMessageService2 sends it
 * as a SOAP fault.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A new instance serves each call, so no instance state carries between requests.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class ShortMessageService : ShortMessageServiceImpl, IShortMessageService
    {
        internal override void HandleException(Exception e)
        {
            string str = @"";
            // Walks from outermost to innermost, so an exception with one inner exception yields
            // six lines.
            for (; e != null; e = e.InnerException)
            {
                str += e.GetType().Name + "\r\n";
                str += e.Message + "\r\n";
                str += e.StackTrace + "\r\n";
            }
            // Always throws, so this method never returns normally.
            throw new WebFaultException<string>(str, System.Net.HttpStatusCode.BadRequest);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class ShortMessageService2 : ShortMessageServiceImpl, IShortMessageService2
    {
        internal override void HandleException(Exception e)
        {
            string str = @"";
            for (; e != null; e = e.InnerException)
            {
                str += e.GetType().Name + "\r\n";
                str += e.Message + "\r\n";
                str += e.StackTrace + "\r\n";
            }
            // Carries the same text as the fault reason.
            throw new FaultException(str);
        }
    }
}
