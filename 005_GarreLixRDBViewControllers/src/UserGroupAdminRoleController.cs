/*
 * Serves the pages for UserGroupAdminRole records, and none of its actions loads data itself. Each
 * action calls InitCallContext, sets ViewBag title and header text from localized format strings,
 * stores the context as JSON in ViewBag.Context, and returns a view. The filtered actions also
 * pass the filter string through ViewBag.Filter. MainFilteredView reuses the MainView template and
 * EditFilteredView reuses EditView, so those templates must handle a missing Filter.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;
using System.Web.UI;
using System.Web.Security;
using GarreLix.RDB.Data.MembershipPlus;
namespace GarreLix.RDB.View.Controllers {
    /// <summary>
    /// Each action's view name comes from its method name unless another template is named
    /// explicitly.
    /// </summary>
    public class UserGroupAdminRoleController : MembershipPlusBaseController  { 
        //
        // GET:  /UserGroupAdminRole/MainView

        public System.Web.Mvc.ActionResult MainView() {
            CallContext lContext = InitCallContext();
            // The format string is looked up by resource key, and "{0} View" is the fallback. With
            // the fallback, the title becomes "UserGroupAdminRoles View".
            ViewBag.Title = String.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroupAdminRoles");
            ViewBag.Header = ViewBag.Title;
            // The context is handed to the view only as a JSON string, and every action sets it
            // last.
            ViewBag.Context = lContext.ToJson();
            return View();
        }

        //
        // GET:  /UserGroupAdminRole/QueryComposer

        public System.Web.Mvc.ActionResult QueryComposer() {
            // The title matches MainView. Only the rendered template, QueryComposer, differs.
            CallContext lContext = InitCallContext();
            ViewBag.Title = String.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroupAdminRoles");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = lContext.ToJson();
            return View();
        }

        //
        // GET:  /UserGroupAdminRole/MainFilteredView

        public System.Web.Mvc.ActionResult MainFilteredView(string filter) {
            CallContext lContext = InitCallContext();
            ViewBag.Header = String.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserGroupAdminRoles");
            // The filter is appended in parentheses only when it is non-empty, with no space
            // before it. With the fallback and filter "x", the title is "UserGroupAdminRoles
            // Subset View(x)". A null or empty filter leaves the title equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = lContext.ToJson();
            // This renders the shared MainView template, so a filtered page differs from MainView
            // only in ViewBag.Filter and the subset header.
            return View("MainView");
        }

        //
        // GET:  /UserGroupAdminRole/SelectView
        // Select version

        public System.Web.Mvc.ActionResult SelectView(string filter) {
            CallContext lContext = InitCallContext();
            ViewBag.Header = String.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserGroupAdminRoles");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = lContext.ToJson();
            // The ViewBag setup is the same as MainFilteredView, but this renders its own
            // SelectView template.
            return View();
        }

        //
        // GET:  /UserGroupAdminRole/EditView

        public System.Web.Mvc.ActionResult EditView() {
            CallContext lContext = InitCallContext();
            ViewBag.Title = String.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UserGroupAdminRoles");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = lContext.ToJson();
            return View();
        }

        //
        // GET:  /UserGroupAdminRole/EditFilteredView

        public System.Web.Mvc.ActionResult EditFilteredView(string filter) {
            CallContext lContext = InitCallContext();
            ViewBag.Header = String.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UserGroupAdminRoles");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = lContext.ToJson();
            // This renders the shared EditView template. Only the filter and the subset wording
            // set it apart from EditView.
            return View("EditView");
        }

        //
        // GET:  /UserGroupAdminRole/EntityView

        public System.Web.Mvc.ActionResult EntityView() {
            CallContext lContext = InitCallContext();
            // The singular entity name is used here, unlike the list pages, which use the plural.
            ViewBag.Title = String.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroupAdminRole");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = lContext.ToJson();
            return View();
        }

        //
        // GET:  /UserGroupAdminRole/NewEntity

        public System.Web.Mvc.ActionResult NewEntity() {
            CallContext lContext = InitCallContext();
            // The fallback format gives "Create a new UserGroupAdminRole".
            ViewBag.Title = String.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UserGroupAdminRole");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = lContext.ToJson();
            return View();
        }

        //
        // GET:  /UserGroupAdminRole/LoadEntityView

        public System.Web.Mvc.ActionResult LoadEntityView(string GroupID, int RoleID) {
            CallContext lContext = InitCallContext();
            ViewBag.Title = String.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroupAdminRole");
            ViewBag.Header = ViewBag.Title;
            // Both key values go to the view unchanged. RoleID is a non-nullable int, so model
            // binding needs a value it can convert to an integer.
            ViewBag.GroupID = GroupID;
            ViewBag.RoleID = RoleID;
            ViewBag.Context = lContext.ToJson();
            return View();
        }
    }
}
