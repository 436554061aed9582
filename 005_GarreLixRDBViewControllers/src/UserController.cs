/*
 * ASP.NET MVC actions that give the Users pages their titles and call context, with no data access
 * of their own. Each action calls InitCallContext, takes a localized format text from
 * ResourceUtils by key with a default holding {0}, fills it with "Users" or "User", and stores the
 * context as JSON in ViewBag for the view. The filtered actions also hand their filter to the view
 * and add it to the title, and two of them reuse the unfiltered template.
 */
using System.Web.Mvc;
using GarreLix.RDB.View.Resources;
namespace GarreLix.RDB.View.Controllers
{
    public class UserController : MembershipPlusBaseController
    {
        public ActionResult MainView()
        {
            // The context is created before anything else so that the view gets it, serialized as
            // JSON, in ViewBag.Context.
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Users");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

    	/// <summary>
    	/// Uses the same title as MainView but renders its own QueryComposer template.
    	/// </summary>
    	public ActionResult QueryComposer()
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Users");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult MainFilteredView(string filter)
        {
            var context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Users");
            // ViewBag is dynamic, so + joins strings at run time: with the format text "{0} Subset
            // View" and filter "x" the title is "Users Subset View(x)", with no space before the
            // bracket. A null or empty filter leaves the title equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
            // Renders the MainView template, which here gets ViewBag.Filter; the plain MainView
            // action never sets it.
            return View("MainView");
        }

        public ActionResult SelectView(string filter)
        {
            var context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Users");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult EditView()
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "Users");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult EditFilteredView(string filter)
        {
            var context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "Users");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
            // Renders the EditView template with ViewBag.Filter set, which EditView itself leaves
            // unset.
            return View("EditView");
        }

        public ActionResult EntityView()
        {
            var context = InitCallContext();
            // The noun is singular here because the page shows one entity.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "User");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }
        
        public ActionResult NewEntity()
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "User");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult LoadEntityView(string ID)
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "User");
            ViewBag.Header = ViewBag.Title;
            // ID comes from MVC model binding on request values and is passed to the view exactly
            // as received, including null.
            ViewBag.ID = ID;
            ViewBag.Context = context.ToJson();
            return View();
        }
    }
}
