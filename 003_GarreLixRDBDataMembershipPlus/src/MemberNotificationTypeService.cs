/*
 * Runs the inherited member notification type service operations as a per-call WCF service and
 * turns any exception they report into an HTTP 400 fault that carries plain text.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;

using System.Net;
using System.ServiceModel.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceBehavior(
		InstanceContextMode=InstanceContextMode.PerCall,
		ConcurrencyMode=ConcurrencyMode.Multiple,
		IncludeExceptionDetailInFaults=false)]
	[AspNetCompatibilityRequirements(
		RequirementsMode=AspNetCompatibilityRequirementsMode.Allowed)]//Allowed
	public class MemberNotificationTypeService : MemberNotificationTypeServiceImpl,
		IMemberNotificationTypeService
	{
		internal override void HandleException(Exception e)
		{
			string msg="";
			// Walks the InnerException chain, outermost first, adding a type-name line and a
			// message line for each level.
			while(null!=e)
			{
				msg+=(e.GetType().Name+"\r\n");
				msg+=(e.Message+"\r\n");
				e=e.InnerException;
			}
			throw new WebFaultException<string>(msg,HttpStatusCode.BadRequest);
		}
//-------------
	}
}
