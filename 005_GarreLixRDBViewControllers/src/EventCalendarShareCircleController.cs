/*
 * Each action builds a call context, fills ViewBag with a localized title and header and the
 * context as JSON, and returns a Razor view for the EventCalendarShareCircle entity set. The
 * filtered actions add the filter to the title in parentheses and pass it through ViewBag.Filter.
 * MainFilteredView reuses the MainView template and EditFilteredView reuses the EditView template,
 * so those templates see the same ViewBag keys with or without a filter. The title and header must
 * be set before the view is returned, because the template reads them when it renders.
 */
#region Usages

using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;

#endregion

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// InitCallContext is not declared here, so it comes from MembershipPlusBaseController.
    /// </summary>
    public class EventCalendarShareCircleController : MembershipPlusBaseController
    {
        public ActionResult MainView()
        {
            // The context is serialized with ToJson into ViewBag.Context, which hands it to the
            // view as a string.
            var context = InitCallContext();
            // The looked-up pattern is passed to string.Format with the plural set name as its one
            // argument, so the pattern "{0} View" gives "EventCalendarShareCircles View".
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb"
                , "{0} View"), "EventCalendarShareCircles");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult QueryComposer()
        {
            // This sets the same title and header as MainView but renders its own QueryComposer
            // template.
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb"
                , "{0} View"), "EventCalendarShareCircles");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }


        // MainFilteredView renders a subset of the dataset matching the specifed filter
        public ActionResult MainFilteredView(string filter)
        {
            var context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5"
                , "{0} Subset View"), "EventCalendarShareCircles");
            // The filter is added with no space. For the filter "x" the title is
            // "EventCalendarShareCircles Subset View(x)". A null or empty filter leaves the title
            // equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
            // No view of its own is rendered; MainView renders with ViewBag.Filter set.
            return View("MainView");
        }


        // SelectView renders a subset of the dataset matching the specifed filter
        public ActionResult SelectView(string filter)
        {
            var context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5"
                , "{0} Subset View"), "EventCalendarShareCircles");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
            // Unlike MainFilteredView, this renders the SelectView template.
            return View();
        }


        // EditView renders the dataset view in edit mode
        public ActionResult EditView()
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483"
                , "{0} Operations"), "EventCalendarShareCircles");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        // EditFilteredView renders a subset of the data set in edit mode
        public ActionResult EditFilteredView(string filter)
        {
            var context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8"
                , "{0} Subset Operations"), "EventCalendarShareCircles");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
            // This renders the EditView template with the filter in ViewBag.
            return View("EditView");
        }


        // EntityView renders the entity view
        public ActionResult EntityView()
        {
            var context = InitCallContext();
            // The entity pages pass the singular name, so the title reads
            // "EventCalendarShareCircle View".
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb"
                , "{0} View"), "EventCalendarShareCircle");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }


        // NewEntity renders the input screen for a new entity.
        public ActionResult NewEntity()
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27"
                , "Create a new {0}"), "EventCalendarShareCircle");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }


        // LoadEntityView loads an entity page to view and edit an existing entity
        public ActionResult LoadEntityView(int AssocTypeID, string EventID)
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb"
                , "{0} View"), "EventCalendarShareCircle");
            ViewBag.Header = ViewBag.Title;
            // Both parameters go to the view unchanged, with no check that they are valid.
            ViewBag.AssocTypeID = AssocTypeID;
            ViewBag.EventID = EventID;
            ViewBag.Context = context.ToJson();
            return View();
        }
    }

}
