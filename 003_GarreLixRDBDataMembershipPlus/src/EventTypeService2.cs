/*
 * Serves the same inherited event-type operations through the second contract, but each failure
 * passed to HandleException goes back as a SOAP fault instead of an HTTP status.
 */
using System;
using System.Web;

using GarreLix.RDB.Data.MembershipPlus;
using System.ServiceModel;
using System.ServiceModel.Web;

using System.ServiceModel.Activation;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall
       , ConcurrencyMode = ConcurrencyMode.Multiple
       , IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class EventTypeService2 : EventTypeServiceImpl, IEventTypeService2
    {

        internal override void HandleException(Exception e)
        {
            string message = "";
            // Builds the text outer exception first; a null stack trace adds only the line break.
            for (; e != null; e = e.InnerException)
            {
                message += e.GetType().Name + "\r\n";
                message += e.Message + "\r\n";
                message += e.StackTrace + "\r\n";
            }
            throw new FaultException(message);
        }
    }
}
