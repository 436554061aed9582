/*
 * Two WCF service classes share one base implementation and differ in their contract and in how
 * HandleException reports a failure. Each flattens the exception chain into one text and throws
 * it, as an HTTP 400 web fault or as a plain fault.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus {
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	public class Application_Service : Application_ServiceImpl, IApplication_Service {

		internal override void HandleException(Exception e) {
			string exmessage = "";
			// Walks from the outer exception inward. Each level adds its type name, message and
			// stack trace on separate lines, so a wrapper with one inner exception yields six
			// lines.
			while (e != null) {
				exmessage += e.GetType().Name + "\r\n";
				exmessage += e.Message + "\r\n";
				exmessage += e.StackTrace + "\r\n";
				e = e.InnerException;
			}

			// Because of this throw, the method never returns normally, and the text becomes the
			// body of a 400 Bad Request reply.
			throw new WebFaultException<string>(exmessage, System.Net.HttpStatusCode.BadRequest);
		}
	}

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
	public class Application_Service2 : Application_ServiceImpl, IApplication_Service2 {

		internal override void HandleException(Exception e) {
			string exmessage = "";
			while (e != null) {
				exmessage += e.GetType().Name + "\r\n";
				exmessage += e.Message + "\r\n";
				exmessage += e.StackTrace + "\r\n";
				e = e.InnerException;
			}

			// Carries the same text as a fault message rather than as an HTTP status.
			throw new System.ServiceModel.FaultException(exmessage);
		}
	}
}
