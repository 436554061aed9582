/*
 * Exposes one inherited short-message-type implementation under two service contracts, each class
 * overriding only the exception hook. Both flatten an exception chain into text and rethrow it,
 * the first as an HTTP 400 web fault and the second as a plain WCF fault.
 */
using System;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.Web;
using System.Diagnostics;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// PerCall gives each request its own instance, so Multiple concurrency shares no instance
    /// state between calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true
        )]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class ShortMessageTypeService : ShortMessageTypeServiceImpl, IShortMessageTypeService
    {

        internal override void HandleException(Exception e)
        {
            string s = "";
            // Walks from the outer exception inward, so one wrapped inner exception yields six
            // lines: type, message and stack trace for each.
            while (e != null)
            {
                s += e.GetType().Name + "\r\n";
                s += e.Message + "\r\n";
                s += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // The flattened text becomes the response body, sent with status 400.
            throw new WebFaultException<string>(s, System.Net.HttpStatusCode.BadRequest);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
    ConcurrencyMode = ConcurrencyMode.Multiple,
    IncludeExceptionDetailInFaults = true
    )]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class ShortMessageTypeService2 : ShortMessageTypeServiceImpl, IShortMessageTypeService2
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
            // Throws a plain FaultException carrying the same text, with no HTTP status code
            // attached.
            throw new FaultException(s);
        }
    }
}
