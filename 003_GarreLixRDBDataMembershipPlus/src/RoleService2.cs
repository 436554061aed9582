/*
 * Hosts the same RoleServiceImpl behaviour under IRoleService2, but its handler reports errors as
 * a plain FaultException instead of an HTTP status fault.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class RoleService2 : RoleServiceImpl, IRoleService2
    {
        #region Helper Methods
        internal override void HandleException(Exception e)
        {
            string message = "";
            while (e != null)
            {
                message += e.GetType().Name + "\r\n";
                message += e.Message + "\r\n";
                message += e.StackTrace + "\r\n";
                e = e.InnerException;
            }
            // The built text, which is empty when e is null, becomes the fault reason, and no HTTP
            // status code is attached.
            throw new FaultException(message);
        }
        #endregion
    }
}
