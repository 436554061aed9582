using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;

using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// Provides action methods to respond to user interactions with ShortMessageType entities
    /// </summary>
    public class ShortMessageTypeController : MembershipPlusBaseController
    {
        /// <summary>
        /// Displays the main view that allows users to search and examine ShortMessageType entities
        /// </summary>
        /// <returns>The main ShortMessageType view</returns>
        public ActionResult MainView()
        {
            // Every action starts by initializing the call context, since each page embeds it;
            // skipping this would leave the view without the context it sends back.
            CallContext context = InitCallContext();

            // The resource key selects a localized format string, and the second argument is the
            // fallback used when no localized text is found; the format must keep one {0}
            // placeholder for the entity name.
            ViewBag.Title = string.Format(RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageTypes");
            ViewBag.Header = ViewBag.Title;
            // The caller context is serialized to JSON so the page's client-side code can pass it
            // back on later data requests.
            ViewBag.Context = context.ToJson();

            return View();
        }

        /// <summary>
        /// Displays the query composer view for ShortMessageType entities
        /// </summary>
        /// <returns>The query composer view</returns>
        public ActionResult QueryComposer()
        {
            CallContext context = InitCallContext();

            ViewBag.Title = string.Format(RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageTypes");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();

            return View();
        }

        /// <summary>
        /// Displays the main view that allows users to search and examine a subset of ShortMessageType entities
        /// </summary>
        /// <returns>The main ShortMessageType view</returns>
        public ActionResult MainFilteredView(string filter)
        {
            CallContext context = InitCallContext();

            ViewBag.Header = string.Format(RDB.View.Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "ShortMessageTypes");
            // The filter is appended to the title only when it is non-empty, so a null or empty
            // filter yields the plain header text; e.g. header "ShortMessageTypes Subset View"
            // with filter "x" gives title "ShortMessageTypes Subset View(x)", with no space before
            // the bracket.
            ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

            // Reuses the unfiltered MainView template; the view distinguishes the subset case only
            // through ViewBag.Filter, which MainView never sets.
            return View("MainView");
        }

        /// <summary>
        /// Displays the select view that allows users to search and select one ShortMessageType from a subset
        /// </summary>
        /// <returns>The select ShortMessageType view</returns>
        public ActionResult SelectView(string filter)
        {
            CallContext context = InitCallContext();

            ViewBag.Header = string.Format(RDB.View.Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "ShortMessageTypes");
            ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

            return View();
        }

        /// <summary>
        /// Displays the editing view that allows users to search and examine ShortMessageType entities
        /// </summary>
        /// <returns>The main editing ShortMessageType view</returns>
        public ActionResult EditView()
        {
            CallContext context = InitCallContext();

            ViewBag.Title = string.Format(RDB.View.Resources.ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "ShortMessageTypes");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();

            return View();
        }

        /// <summary>
        /// Displays the editing view that allows users to search and examine a filtered subset of ShortMessageType entities
        /// </summary>
        /// <returns>The filtered editing ShortMessageType view</returns>
        public ActionResult EditFilteredView(string filter)
        {
            CallContext context = InitCallContext();

            ViewBag.Header = string.Format(RDB.View.Resources.ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "ShortMessageTypes");
            ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

            // Shares the EditView template, so that template must tolerate ViewBag.Filter being
            // absent when reached through EditView.
            return View("EditView");
        }

        /// <summary>
        /// Displays an entity view to allow users to view and examine ShortMessageType entities
        /// </summary>
        /// <returns>The entity ShortMessageType view</returns>
        public ActionResult EntityView()
        {
            CallContext context = InitCallContext();

            // Uses the singular entity name, unlike the list views, because this page shows one
            // record.
            ViewBag.Title = string.Format(RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageType");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();

            return View();
        }

        /// <summary>
        /// Displays an entity view to allow users to create a new ShortMessageType entity
        /// </summary>
        /// <returns>The new entity ShortMessageType view</returns>
        public ActionResult NewEntity()
        {
            CallContext context = InitCallContext();

            // Title and header are identical here, so changing one text means changing only this
            // format string.
            ViewBag.Title = string.Format(RDB.View.Resources.ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "ShortMessageType");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();

            return View();
        }

        /// <summary>
        /// Displays an entity view to allow users to view and examine ShortMessageType entities of a given ID.
        /// </summary>
        /// <returns>The entity ShortMessageType view</returns>
        public ActionResult LoadEntityView(int ID)
        {
            CallContext context = InitCallContext();

            ViewBag.Title = string.Format(RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageType");
            ViewBag.Header = ViewBag.Title;
            // The ID is handed to the view unchecked; no lookup happens here, so a nonexistent ID
            // still renders the page and the view must handle the missing record.
            ViewBag.ID = ID;
            ViewBag.Context = context.ToJson();

            return View();
        }
    }
}
