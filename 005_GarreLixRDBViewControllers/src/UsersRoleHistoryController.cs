/*
 * Renders the pages for browsing, filtering, selecting, editing and creating user role history
 * records. No data is queried here. Each action builds a call context with the inherited
 * InitCallContext and sets a localized title and header by formatting a resource string with the
 * entity name. It then stores the context as JSON in ViewBag.Context and returns a view. The
 * filtered actions also pass the filter along and reuse the MainView or EditView template.
 */
using System;
using System.Web.Mvc;
using GarreLix.RDB.View.Resources;

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// Actions only fill ViewBag and pick a view template; the views decide what to load.
    /// </summary>
    public class UsersRoleHistoryController : MembershipPlusBaseController
    {
        public ActionResult MainView()
        {
            // The context is created first so it can be serialized into ViewBag.Context just
            // before the view is returned.
            GarreLix.RDB.Data.MembershipPlus.CallContext ctx = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UsersRoleHistories");
            ViewBag.Header = ViewBag.Title;

            // The view receives the context as a JSON string rather than as an object.
            ViewBag.Context = ctx.ToJson();
            return View();
        }

        /// <summary>
        /// Same setup as MainView, but renders its own QueryComposer template.
        /// </summary>
        public ActionResult QueryComposer()
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext ctx = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UsersRoleHistories");
            ViewBag.Header = ViewBag.Title;

            ViewBag.Context = ctx.ToJson();
            return View();
        }

        public ActionResult MainFilteredView(string filter)
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext ctx = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UsersRoleHistories");
            // With the default text and filter "Role=1", the title becomes "UsersRoleHistories
            // Subset View(Role=1)", with no space before the parenthesis. A null or empty filter
            // leaves the title equal to the header.
            ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;

            ViewBag.Context = ctx.ToJson();
            // Naming "MainView" explicitly makes the subset page reuse the main template. Only
            // ViewBag.Filter and the title differ.
            return View("MainView");
        }

        /// <summary>
        /// Same setup as MainFilteredView, but renders its own SelectView template.
        /// </summary>
        public ActionResult SelectView(string filter)
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext ctx = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UsersRoleHistories");
            ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;

            ViewBag.Context = ctx.ToJson();
            return View();
        }

        public ActionResult EditView()
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext ctx = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UsersRoleHistories");
            ViewBag.Header = ViewBag.Title;

            ViewBag.Context = ctx.ToJson();
            return View();
        }

        public ActionResult EditFilteredView(string filter)
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext ctx = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UsersRoleHistories");
            ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;

            ViewBag.Context = ctx.ToJson();
            // Reuses the EditView template, which receives ViewBag.Filter.
            return View("EditView");
        }

        public ActionResult EntityView()
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext ctx = InitCallContext();

            // Single-entity pages use the singular name "UsersRoleHistory".
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UsersRoleHistory");
            ViewBag.Header = ViewBag.Title;

            ViewBag.Context = ctx.ToJson();
            return View();
        }

        public ActionResult NewEntity()
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext ctx = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UsersRoleHistory");
            ViewBag.Header = ViewBag.Title;

            ViewBag.Context = ctx.ToJson();
            return View();
        }

        /// <summary>
        /// MVC binds ID from the request; because it is a non-nullable int, a value must be
        /// supplied.
        /// </summary>
        public ActionResult LoadEntityView(int ID)
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext ctx = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UsersRoleHistory");
            ViewBag.Header = ViewBag.Title;
            // The ID is handed to the view unchanged; this action does not fetch the record.
            ViewBag.ID = ID;

            ViewBag.Context = ctx.ToJson();
            return View();
        }
    }
}
