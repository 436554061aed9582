/*
 * Serves the same inherited operations under the second contract, IUserAssociationTypeService2,
 * one instance per call. HandleException gathers the inner-exception chain the same way but
 * reports it as a FaultException rather than a web fault with an HTTP status code.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;

/*
  Endpoint Name: MembershipPlus.AssociationTypes.UserAssociationTypeService2 Service

  Summary: RESTful Service 2 to manage AssociationTypes records in the MembershipPlusDB.

 */

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class UserAssociationTypeService2 : UserAssociationTypeServiceImpl, IUserAssociationTypeService2
    {
        internal override void HandleException(Exception e)
        {
            string cDetail = "";
            while (e != null)
            {
                cDetail += e.GetType().Name + "\r\n";
                cDetail += e.Message + "\r\n";
                cDetail += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // The collected text becomes the fault reason, and because this method throws on every
            // path, it never returns to its caller.
            throw new FaultException(cDetail);
        }
    }
}
