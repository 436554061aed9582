/*
 * Serves the same inherited operations under a second contract, but reports errors as a WCF
 * FaultException rather than an HTTP status fault.
 */
using System;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text;
using System.Web;


namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceBehavior(
		InstanceContextMode=InstanceContextMode.PerCall,
		ConcurrencyMode=ConcurrencyMode.Multiple,
		IncludeExceptionDetailInFaults=false)]
	[AspNetCompatibilityRequirements(
		RequirementsMode=AspNetCompatibilityRequirementsMode.Allowed)]//Allowed
	public class MemberNotificationTypeService2 : MemberNotificationTypeServiceImpl,
		IMemberNotificationTypeService2
	{
		internal override void HandleException(Exception e)
		{
			StringBuilder msg=new StringBuilder();
			// Each nested exception adds two lines, so an outer exception with one inner exception
			// gives four lines.
			while(null!=e)
			{
				msg.AppendLine(e.GetType().Name);
				msg.AppendLine(e.Message);
				e=e.InnerException;
			}
			// No status code is set here; the joined text becomes the fault reason.
			throw new System.ServiceModel.FaultException(msg.ToString());
		}
//-------------
	}
}
