/*
 * A WCF service, one instance per call with concurrent calls allowed, that serves
 * ISignalRHostStateService2 from SignalRHostStateServiceImpl and reports failures as a
 * FaultException.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using global::System;
    using global::System.Net;
    using global::System.ServiceModel;
    using global::System.ServiceModel.Web;
    using global::System.ServiceModel.Activation;
    using global::System.Threading;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class SignalRHostStateService2 : SignalRHostStateServiceImpl, ISignalRHostStateService2
    {
		internal override void HandleException(Exception e)
		{
			string s = "";
			// Collects the type name, message and stack trace of each exception down the
			// InnerException chain; a null e leaves the text empty.
			while (e != null)
			{
				s += e.GetType().Name + "\r\n";
				s += e.Message + "\r\n";
				s += e.StackTrace + "\r\n";

				e = e.InnerException;
			}
			
			throw new FaultException(s);
		}
    }
}
