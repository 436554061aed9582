using GarreLix.RDB.Data.MembershipPlus;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using System.Web;
using System.Web.Security;
using System.Text;

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// Each action only prepares ViewBag values (title, header, optional filter or keys, serialized
    /// context) and returns a view; none of them loads or changes entities itself.
    /// </summary>
    public class NotificationTaskScheduleController : MembershipPlusBaseController
    {

        #region MainOperations
        
        /// <summary>
        /// Provides the view of the list of NotificationTaskSchedule entities
        /// </summary>
        public  ActionResult MainView()
        {
            // Each action builds a fresh call context for the request and hands it to the page
            // serialized as JSON, so client-side scripts can make their service calls with the
            // caller's context.
            CallContext callContext = InitCallContext();
                        
            // The first argument is a resource key and the second is the fallback format used when
            // no localized string is found; the plural entity name fills the {0} placeholder.
            ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "NotificationTaskSchedules");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();
            
            return View();
        }
        #region CustomMainOperation

        /// <summary>
        /// Provides the view of the QueryComposer form for the NotificationTaskSchedule entities.
        /// </summary>
        public ActionResult QueryComposer()
        {
            CallContext callContext = InitCallContext();

            ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "NotificationTaskSchedules");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();

            return View();
        }

        #endregion

        /// <summary>
        /// Provides the view of a subset of NotificationTaskSchedule entities, according to the passed filter parameter
        /// </summary>
        /// <param name="filter">An expression that defines the filtering of the entities.</param>
        public ActionResult MainFilteredView(string filter)
        {
            CallContext callContext = InitCallContext();
                        
            ViewBag.Header = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "NotificationTaskSchedules");
            // The header carries only the localized subset label; the filter is appended to the
            // title alone, in parentheses, and only when it is non-empty, so a null or empty
            // filter yields a title equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();
            

            // Reuses the MainView template rather than a view of its own; the filter reaches that
            // template only through ViewBag.Filter, which MainView itself never sets.
            return View("MainView");
        }

        /// <summary>
        /// Provides the view of a subset of NotificationTaskSchedule entities, according to the passed filter parameter
        /// and the view for selecting a NotificationTaskSchedule entity from the subset.
        /// </summary>
        /// <param name="filter">An expression that defines the filtering of the entities.</param>
        public ActionResult SelectView(string filter)
        {
            CallContext callContext = InitCallContext();
                        
            ViewBag.Header = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "NotificationTaskSchedules");
            // Same title rule as MainFilteredView: the filter text is appended only when present,
            // so a selection page opened without a filter shows just the subset header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();
            

            return View();
        }

        /// <summary>
        /// Provides the view for editing a NotificationTaskSchedule entity
        /// </summary>
        public ActionResult EditView()
        {
            CallContext callContext = InitCallContext();
                        
            ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "NotificationTaskSchedules");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();
            
            return View();
        }
        /// <summary>
        /// Provides the view for editing a subset of NotificationTaskSchedule entities, according to the passed filter parameter
        /// </summary>
        /// <param name="filter">An expression that defines the filtering of the entities.</param>
        public ActionResult EditFilteredView(string filter)
        {
            CallContext callContext = InitCallContext();
                        
            ViewBag.Header = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "NotificationTaskSchedules");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();
            

            // Renders the EditView template with ViewBag.Filter set, so one template serves both
            // the full edit page and the filtered subset edit page.
            return View("EditView");
        }

        #region CustomEditOperation
        #endregion
        #endregion

        #region EntityOperations
        
        /// <summary>
        /// Provides the view for a NotificationTaskSchedule entity.
        /// </summary>
        public ActionResult EntityView()
        {
            CallContext callContext = InitCallContext();
            
            // Uses the same resource key as the list pages, but with the singular entity name, so
            // the title names a single entity instead of the whole set.
            ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "NotificationTaskSchedule");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();
            

            return View();            
        }

        #region CustomEntityOperation

        /// <summary>
        /// Provides the view for adding a new NotificationTaskSchedule entity.
        /// </summary>
        public ActionResult NewEntity()
        {
            CallContext callContext = InitCallContext();

            ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "NotificationTaskSchedule");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();


            return View();
        }

        /// <summary>
        /// Provides the view for a NotificationTaskSchedule entity.
        /// </summary>
        public ActionResult LoadEntityView(string EventID, string NotificationID)
        {
            CallContext callContext = InitCallContext();

            ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "NotificationTaskSchedule");
            ViewBag.Header = ViewBag.Title;
            ViewBag.EventID = EventID;
            ViewBag.NotificationID = NotificationID;
            ViewBag.Context = callContext.ToJson();


            return View();
        }
        #endregion
        #endregion
    }
}
