/*
 * Prepares the pages for EventType records. Each action creates a call context, builds a localized
 * title from a resource key with a default format, puts the title, header and context (as JSON)
 * into ViewBag, and returns a view. No entity data is read or written here. The filtered actions
 * also pass their filter string on and reuse the MainView or EditView templates rather than having
 * templates of their own. The actions share no state with each other apart from what
 * InitCallContext supplies.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using System.Xml.Serialization;
using System.Text;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// InitCallContext is not defined in this class, so it is inherited or supplied from outside,
    /// and every action starts by calling it.
    /// </summary>
    public class EventTypeController : MembershipPlusBaseController
    {
        #region "Main Grid"
        public ActionResult MainView()
        {
            CallContext context = InitCallContext();

            // The second argument of GetString is the default format, so with that default the
            // title reads "EventTypes View".
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "EventTypes");
            ViewBag.Header = ViewBag.Title;
            // The view receives the context only as a JSON string, not as an object.
            ViewBag.Context = context.ToJson();

			
			return View ();

        }

        public ActionResult QueryComposer()
        {
            CallContext context = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "EventTypes");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();


            return View();

        }


        public ActionResult MainFilteredView(string filter)
        {
            CallContext context = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "EventTypes");
            // The filter is appended with no space, so "x" gives "EventTypes Subset View(x)" under
            // the default format, while null or empty leaves just the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");

            ViewBag.Filter = filter;

            ViewBag.Context = context.ToJson();

			
			 // This reuses the MainView template, and the filter in ViewBag.Filter is what
			 // separates this page from the unfiltered one.
			 return View("MainView");

        }
        #endregion "Main Grid"

        #region "Navigation list"
        public ActionResult SelectView(string filter)
        {
            CallContext context = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "EventTypes");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");

            ViewBag.Filter = filter;

            ViewBag.Context = context.ToJson();

			
			 // The view is chosen by the action name, so SelectView has its own template.
			 return View();

        }

        #endregion "Navigation list"

        #region "Edit entity"

        public ActionResult EditView()
        {
            CallContext context = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "EventTypes");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
			
            return View();
        }

        public ActionResult EditFilteredView(string filter)
        {
            CallContext context = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "EventTypes");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");

            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

			
			 // This shares the EditView template, with the filter supplied through ViewBag.
			 return View("EditView");
        }

        #endregion "Edit entity"
		
        #region "Manage entity"

        public ActionResult EntityView()
        {
            CallContext context = InitCallContext();

            // This uses the singular "EventType" because it is the view for a single record.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "EventType");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
			
            return View();
        }

        public ActionResult NewEntity()
        {
            CallContext context = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "EventType");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
			
            return View();
        }

        public ActionResult LoadEntityView(int ID)
        {
            CallContext context = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "EventType");
            ViewBag.Header = ViewBag.Title;

            // Only the bound ID reaches the view, since this action does not load the entity.
            ViewBag.ID = ID;

            ViewBag.Context = context.ToJson();
			
            return View();
        }
#endregion
    }
}
