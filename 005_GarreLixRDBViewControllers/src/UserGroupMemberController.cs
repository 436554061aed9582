/*
 * Each action serves a page for UserGroupMember records without reading any data itself. It builds
 * a call context through the inherited InitCallContext, fills ViewBag with a localized title and
 * header plus that context serialized as JSON, and returns a view. Filtered actions also pass the
 * filter string, and LoadEntityView passes two key values, so lookups happen on the rendered page.
 * MainFilteredView and EditFilteredView render the unfiltered templates, so those templates must
 * handle ViewBag.Filter being either absent or set.
 */
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;
namespace GarreLix.RDB.View.Controllers
{
    public class UserGroupMemberController : MembershipPlusBaseController
    {
        public ActionResult MainView()
        {
            CallContext context = InitCallContext();
            // The resource text is a format with one placeholder that the plural entity name
            // fills, so the format "{0} View" yields "UserGroupMembers View".
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb","{0} View"),"UserGroupMembers");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult QueryComposer()
        {
            CallContext context = InitCallContext();
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb","{0} View"),"UserGroupMembers");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult MainFilteredView(string filter)
        {
            CallContext context = InitCallContext();

            ViewBag.Header = string.Format(Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5","{0} Subset View"),"UserGroupMembers");
            // The filter is added in parentheses only when it is non-empty: with the format "{0}
            // Subset View" and filter "x" the title is "UserGroupMembers Subset View(x)", while a
            // null or empty filter leaves the title equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

            // This renders the MainView template rather than a view named after this action, so
            // filtered and unfiltered lists share one page.
            return View("MainView");
        }

        public ActionResult SelectView(string filter)
        {
            CallContext context = InitCallContext();

            ViewBag.Header = string.Format(Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5","{0} Subset View"),"UserGroupMembers");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

            // Unlike MainFilteredView, this has its own template, though it fills ViewBag the same
            // way.
            return View();
        }

        public ActionResult EditView()
        {
            CallContext context = InitCallContext();
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("230012f183519a67ed62113edf8ed483","{0} Operations"),"UserGroupMembers");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult EditFilteredView(string filter)
        {
            CallContext context = InitCallContext();

            ViewBag.Header = string.Format(Resources.ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8","{0} Subset Operations"),"UserGroupMembers");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

            // The EditView template is reused here in the same way that MainFilteredView reuses
            // MainView.
            return View("EditView");
        }

        public ActionResult EntityView()
        {
            CallContext context = InitCallContext();
            // The singular name is used here because this page shows a single record.
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb","{0} View"),"UserGroupMember");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult NewEntity()
        {
            CallContext context = InitCallContext();
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27","Create a new {0}"),"UserGroupMember");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult LoadEntityView(string UserGroupID, string UserID)
        {
            CallContext context = InitCallContext();
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb","{0} View"),"UserGroupMember");
            ViewBag.Header = ViewBag.Title;
            // Both key parts go to the view unchecked, so null or empty values pass through as
            // they are.
            ViewBag.UserGroupID = UserGroupID;
            ViewBag.UserID = UserID;
            ViewBag.Context = context.ToJson();
            return View();
        }
    }
}
