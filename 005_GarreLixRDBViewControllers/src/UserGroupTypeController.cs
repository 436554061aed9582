/*
 * Each action prepares one UserGroupType page and reads or changes no data itself. It builds a
 * CallContext through the inherited InitCallContext, puts a localized title and header plus that
 * context serialized to JSON into ViewBag, and returns a view. The actions that take a filter also
 * add it to the title and pass it to the view. The two filtered list and edit actions render the
 * templates of their unfiltered counterparts.
 */
using System;
using System.Data;
using System.Web;
using System.Text;
using System.Web.Mvc;
using System.Web.Security;
using System.Security.AccessControl;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;
namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// Controller for the UserGroupType views
    /// </summary>
    public class UserGroupTypeController : MembershipPlusBaseController
    {
        // GET,POST: /UserGroupTypeController/MainView
        public ActionResult MainView()
        {
            // The context reaches the page only as the JSON string in ViewBag.Context, so anything
            // the client script needs from it must survive ToJson.
            CallContext ctx = InitCallContext();

            // String.Format fills {0} in whatever string GetString returns, so a localized text
            // without that slot drops the entity name.
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroupTypes");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();

            return View();
        }

        // GET,POST: /UserGroupTypeController/QueryComposer
        public ActionResult QueryComposer()
        {
            CallContext ctx = InitCallContext();

            // This title is built the same way as MainView's, so both pages share one heading.
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroupTypes");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();

            return View();
        }

        // GET,POST: /UserGroupTypeController/MainFilteredView
        public ActionResult MainFilteredView(string filter)
        {
            CallContext ctx = InitCallContext();

            ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserGroupTypes");
            // A filter of "abc" yields the header followed by "(abc)" with no space between them,
            // while a null or empty filter leaves the title equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = ctx.ToJson();

            // The MainView template serves both actions, so it must work whether ViewBag.Filter is
            // set here or left unset by MainView.
            return View("MainView");
        }

        // GET,POST: /UserGroupTypeController/SelectView
        public ActionResult SelectView(string filter)
        {
            CallContext ctx = InitCallContext();

            ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserGroupTypes");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = ctx.ToJson();

            // Unlike MainFilteredView, this renders its own SelectView template.
            return View();
        }

        // GET,POST: /UserGroupTypeController/EditView
        public ActionResult EditView()
        {
            CallContext ctx = InitCallContext();

            ViewBag.Title = String.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UserGroupTypes");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();

            return View();
        }

        // GET,POST: /UserGroupTypeController/EditFilteredView
        public ActionResult EditFilteredView(string filter)
        {
            CallContext ctx = InitCallContext();

            ViewBag.Header = String.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UserGroupTypes");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = ctx.ToJson();

            // As with MainFilteredView, the shared EditView template sees Filter set only when it
            // is reached through this action.
            return View("EditView");
        }

        // GET,POST: /UserGroupTypeController/EntityView
        public ActionResult EntityView()
        {
            CallContext ctx = InitCallContext();

            // Single-entity pages use the singular name, while list and edit pages use the plural.
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroupType");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();

            return View();
        }

        // GET,POST: /UserGroupTypeController/NewEntity
        public ActionResult NewEntity()
        {
            CallContext ctx = InitCallContext();

            ViewBag.Title = String.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UserGroupType");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();

            return View();
        }

        // GET,POST: /UserGroupTypeController/LoadEntityView
        public ActionResult LoadEntityView(int ID)
        {
            CallContext ctx = InitCallContext();

            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroupType");
            ViewBag.Header = ViewBag.Title;
            // The ID is only handed to the view and is not looked up or checked here. Because the
            // parameter is a non-nullable int, MVC cannot bind a request that lacks it.
            ViewBag.ID = ID;
            ViewBag.Context = ctx.ToJson();

            return View();
        }

    }
}
