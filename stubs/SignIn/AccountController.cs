// Stand-in for the sign-in service, which is not part of this back end: CommunicationController's
// actions carry [Authorize], and Forms authentication sends an anonymous caller here (Web.config
// loginUrl). It signs the caller in under the name given (or "demo") and sends it back, so the
// project's own pages can run. No passwords are checked.
using System.Web.Mvc;
using System.Web.Security;

namespace GarreLix.RDB.View.Controllers
{
    public class AccountController : Controller
    {
        public ActionResult LogOn(string userName, string returnUrl)
        {
            FormsAuthentication.SetAuthCookie(string.IsNullOrEmpty(userName) ? "demo" : userName, false);
            return Redirect(string.IsNullOrEmpty(returnUrl) ? "~/" : returnUrl);
        }
    }
}
