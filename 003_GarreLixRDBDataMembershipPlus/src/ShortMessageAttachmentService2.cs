/*
 * Hosts the same implementation under IShortMessageAttachmentService2, reporting an exception
 * handed to HandleException as a FaultException rather than an HTTP status code.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Diagnostics;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple,
		IncludeExceptionDetailInFaults = true)]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
	public class ShortMessageAttachmentService2 : ShortMessageAttachmentServiceImpl, IShortMessageAttachmentService2
	{
		internal override void HandleException(Exception e)
		{
			var error = "";
			while (e != null)
			{
				error += e.GetType().Name + "\r\n";
				error += e.Message + "\r\n";
				error += e.StackTrace + "\r\n";
				e = e.InnerException;
			}
			// The fault reason is the whole chain text, with one type, message and stack-trace
			// group per nested exception.
			throw new FaultException(error);
		}
	}
}
