/*
 * A WCF service, one instance per call with concurrent calls allowed, that derives from
 * SignalRHostStateServiceImpl and overrides only HandleException so that failures reach the caller
 * as an HTTP 400 web fault.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using global::System;
    using global::System.Net;
    using global::System.ServiceModel;
    using global::System.ServiceModel.Web;
    using global::System.ServiceModel.Activation;
    using global::System.Threading;

    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class SignalRHostStateService : SignalRHostStateServiceImpl, ISignalRHostStateService
    {
		internal override void HandleException(Exception e)
		{
			string s = "";
			// Walks the InnerException chain outermost first, adding the type name, message and
			// stack trace of each exception on separate lines.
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
