/*
 * Serves two pages for MembershipPlus; each action runs the same steps. It creates a call context,
 * puts a resource-based title, a matching header and the context as JSON into ViewBag, then
 * renders the view named after the action.
 */
using System.Data;
using System.Web.Mvc;
using System.Web.Security;

using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;

namespace GarreLix.RDB.View.Controllers
{
    public class MembershipPlusController : MembershipPlusBaseController
    {
        //
        // GET: /MembershipPlus/MainView
        public ActionResult MainView()
        {
            // The context is created before anything else because its JSON form is what the view
            // receives.
            var callContext = this.InitCallContext();
            this.ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "MembershipPlus");
            this.ViewBag.Header = this.ViewBag.Title;
            this.ViewBag.Context = callContext.ToJson();

            return View();
        }

        //
        // GET: /MembershipPlus/Monitoring
        public ActionResult Monitoring()
        {
            var callContext = this.InitCallContext();
            // This is the same title pattern as MainView, but with a different resource key and
            // text.
            this.ViewBag.Title = string.Format(ResourceUtils.GetString("87c848092dbf2cb1abd264769ab3844f", "{0} Monioring Page"), "MembershipPlus");
            this.ViewBag.Header = this.ViewBag.Title;
            this.ViewBag.Context = callContext.ToJson();

            return View();
        }
    }
}
