/*
 * Exposes one shared service implementation through two contracts, each overriding HandleException
 * to report a caught exception's whole inner-exception chain, the first as an HTTP 400 web fault
 * and the second as a SOAP fault.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using System.ServiceModel.Activation;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
	public class MemberNotificationService : MemberNotificationServiceImpl, IMemberNotificationService
	{
		internal override void HandleException(Exception e)
		{
			string text = "";
			// Walks from the outer exception inward, adding type name, message and stack trace per
			// level, so an exception with one inner exception yields six CRLF-terminated lines.
			while (e != null)
			{
				text = text + e.GetType().Name + "\r\n";
				text = text + e.Message + "\r\n";
				text = text + e.StackTrace + "\r\n";
				e = e.InnerException;
			}
			// Always throws, so this method never returns normally.
			throw new WebFaultException<string>(text, HttpStatusCode.BadRequest);
		}
	}

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
	public class MemberNotificationService2 : MemberNotificationServiceImpl, IMemberNotificationService2
	{
		internal override void HandleException(Exception e)
		{
			string text = "";
			while (e != null)
			{
				text = text + e.GetType().Name + "\r\n";
				text = text + e.Message + "\r\n";
				text = text + e.StackTrace + "\r\n";
				e = e.InnerException;
			}
			// Carries no HTTP status; the joined text becomes the fault reason.
			throw new FaultException(text);
		}
	}

}
