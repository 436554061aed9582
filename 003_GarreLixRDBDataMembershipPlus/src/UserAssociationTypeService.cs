/*
 * Serves the association-type operations inherited from UserAssociationTypeServiceImpl through
 * WCF, one instance per call, and turns each exception handed to HandleException into an HTTP 400
 * web fault whose string body describes the whole inner-exception chain.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Net;

/*
  Endpoint Name: MembershipPlus.AssociationTypes.UserAssociationTypeService Service

  Summary: Service to manage AssociationTypes records in the MembershipPlusDB.

 */

namespace GarreLix.RDB.Data.MembershipPlus
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class UserAssociationTypeService : UserAssociationTypeServiceImpl, IUserAssociationTypeService
    {
        internal override void HandleException(Exception e)
        {
            string cDetail = "";
            // Walks outermost first, so an exception wrapping one inner exception yields six
            // CRLF-ended lines: type, message and stack trace for each.
            while (e != null)
            {
                cDetail += e.GetType().Name + "\r\n";
                cDetail += e.Message + "\r\n";
                cDetail += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            throw new WebFaultException<string>(cDetail, HttpStatusCode.BadRequest);
        }
    }
}
