/*
 * Two WCF service classes derive from MemberCallbackServiceImpl and implement different contracts.
 * Each overrides HandleException to turn a caught exception chain into one text. The first throws
 * that text as an HTTP 400 web fault, and the second throws it as a SOAP FaultException.
 */
using System;
using System.Net;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace GarreLix.RDB.Data.MembershipPlus {
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	public class MemberCallbackService : MemberCallbackServiceImpl, IMemberCallbackService {
		internal override void HandleException(Exception e) {
			string s = "";
			// Walks from the outer exception inward via InnerException, adding each level's type
			// name, message and stack trace, so the root cause comes last.
			while (e != null) {
				s += e.GetType().Name + "\r\n";
				s += e.Message + "\r\n";
				s += e.StackTrace + "\r\n";
				e = e.InnerException;
			}

			throw new WebFaultException<string>(s, HttpStatusCode.BadRequest);
		}
	}

	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	public class MemberCallbackService2 : MemberCallbackServiceImpl, IMemberCallbackService2 {
		internal override void HandleException(Exception e) {
			string s = "";
			while (e != null) {
				s += e.GetType().Name + "\r\n";
				s += e.Message + "\r\n";
				s += e.StackTrace + "\r\n";
				e = e.InnerException;
			}

			// Carries the same chain text as the fault reason, with no HTTP status.
			throw new FaultException(s);
		}
	}
}
