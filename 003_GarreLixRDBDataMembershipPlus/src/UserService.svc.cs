/*
 * Exposes UserServiceImpl's operations as a per-call WCF service under the IUserService contract,
 * and reports exceptions as HTTP 400 web faults whose body is the whole exception chain as text.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
   [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
   [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
   public class UserService : UserServiceImpl, IUserService
   {
      internal override void HandleException(System.Exception e)
      {
         string error = "";
         // Walks from outer to inner; one inner exception gives six lines, with the outer
         // exception's lines first.
         while (e != null)
         {
            error += e.GetType().Name + "\r\n";
            error += e.Message + "\r\n";
            error += e.StackTrace + "\r\n";
            e = e.InnerException;
         }
         throw new System.ServiceModel.Web.WebFaultException<string>(error, System.Net.HttpStatusCode.BadRequest);
      }
   }
}
