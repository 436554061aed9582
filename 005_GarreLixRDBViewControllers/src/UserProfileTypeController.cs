using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;
using System.Web;
using System.Web.Caching;
using System.Web.Mvc;
using System.Text;

namespace GarreLix.RDB.View.Controllers
{
    /// 
    /// Name: UserProfileType
    /// Id: 4dd8eaea-f672-441a-99cf-7fb73e89ef90
    /// Description: The type or category of an account (i.e., personal/contractor).
    /// Model: UserProfileTypeView
    /// Controller: UserProfileTypeController
    /// CreationTime: 2014-05-30 07:05:53Z
    /// EntryPoint: MainView
    /// CaptchaType: None
    /// 
    public class UserProfileTypeController : MembershipPlusBaseController
    {
        /// <summary>
        /// Main View
        /// </summary>
        public ActionResult MainView()
        {
            // Initialize Call Context
            var context = InitCallContext();

            // Set Title
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserProfileTypes");
            // When the resource key has no entry, "{0} View" is the fallback format, giving
            // "UserProfileTypes View".
            ViewBag.Header = ViewBag.Title;

            // Set Context
            ViewBag.Context = context.ToJson();

            // View
            return View();
        }
        /// <summary>
        /// Query Composer
        /// </summary>
        public ActionResult QueryComposer()
        {
            // Initialize Call Context
            var context = InitCallContext();

            // Set Title
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserProfileTypes");
            // The query page shares the main page's title and header text.
            ViewBag.Header = ViewBag.Title;
       
            // Set Context
            ViewBag.Context = context.ToJson();

            // View
            return View();
        }
        /// <summary>
        /// Main Filtered View
        /// </summary>
        /// <param name="filter">Filter in OData format</param>
        public ActionResult MainFilteredView(string filter)
        {
            // Initialize Call Context
            var context = InitCallContext();

            // Set Title
            ViewBag.Header = string.Format (ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserProfileTypes");
            // The title is the header plus the raw filter in parentheses, for example
            // "UserProfileTypes Subset View(Name eq 'x')"; a null or empty filter adds nothing, so
            // the title equals the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty (filter) ? ("(" + filter + ")") : (""));
            // The filter is passed through unchanged so the shared page can apply it; this action
            // renders the "MainView" page rather than a page of its own.
            ViewBag.Filter = filter;

            // Set Context
            ViewBag.Context = context.ToJson();

            // Set View
            return View ("MainView");
        }
        /// <summary>
        /// Select View
        /// </summary>
        /// <param name="filter">Filter in OData format</param>
        public ActionResult SelectView(string filter)
        {
            // Initialize Call Context
            var context = InitCallContext();

            // Set Title
            ViewBag.Header = string.Format (ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserProfileTypes");
            // Same title rule as the filtered main page: the header plus the filter in
            // parentheses, or the header alone when the filter is null or empty.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty (filter) ? ("(" + filter + ")") : (""));
            // The selection page receives the same unchanged filter but renders its own page, not
            // "MainView".
            ViewBag.Filter = filter;

            // Set Context
            ViewBag.Context = context.ToJson();

            // Set View
            return View ();
        }
        /// <summary>
        /// Edit View
        /// </summary>
        public ActionResult EditView()
        {
            // Initialize Call Context
            var context = InitCallContext();

            // Set Title
            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UserProfileTypes");
            // The header is copied from the title, so both show the same "{0} Operations" text.
            ViewBag.Header = ViewBag.Title;

            // Set Context
            ViewBag.Context = context.ToJson();

            // View
            return View();
        }
        /// <summary>
        /// Edit Filtered View
        /// </summary>
        /// <param name="filter">Filter in OData format</param>
        public ActionResult EditFilteredView(string filter)
        {
            // Initialize Call Context
            var context = InitCallContext();

            // Set Title
            ViewBag.Header = string.Format (ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UserProfileTypes");
            // The title gets the filter appended in parentheses only when the filter is non-empty;
            // the header stays free of it.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty (filter) ? ("(" + filter + ")") : (""));
            // The filter is handed to the shared "EditView" page, so the filtered and unfiltered
            // edit actions render the same page.
            ViewBag.Filter = filter;

            // Set Context
            ViewBag.Context = context.ToJson();

            // Set View
            return View ("EditView");
        }
        /// <summary>
        /// Entity View
        /// </summary>
        public ActionResult EntityView()
        {
            // Initialize Call Context
            var context = InitCallContext();

            // Set Title
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserProfileType");
            // The singular "UserProfileType" is used here, unlike the plural on the list pages.
            ViewBag.Header = ViewBag.Title;

            // Set Context
            ViewBag.Context = context.ToJson();

            // View
            return View();
        }
        /// <summary>
        /// New Entity
        /// </summary>
        public ActionResult NewEntity()
        {
            // Initialize Call Context
            var context = InitCallContext();

            // Set Title
            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UserProfileType");
            // The create page shows one title in both places, built from the "Create a new {0}"
            // format.
            ViewBag.Header = ViewBag.Title;

            // Set Context
            ViewBag.Context = context.ToJson();

            // View
            return View();
        }
        /// <summary>
        /// Load Entity View
        /// </summary>
        /// <param name="ID">ID</param>
        public ActionResult LoadEntityView(int ID)
        {
            // Initialize Call Context
            var context = InitCallContext();

            // Set Title
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserProfileType");
            // The header mirrors the title because no filter or extra text applies to a single
            // record.
            ViewBag.Header = ViewBag.Title;

            // ID is bound from the request as an int, so a missing or non-numeric value fails
            // model binding before this action runs; the page reads this value to choose the
            // record to load.
            ViewBag.ID = ID;

            // Set Context
            ViewBag.Context = context.ToJson();

            // View
            return View();
        }


    }
}
