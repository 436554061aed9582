using System;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    ///     Controller actions for the MemberNotificationType view model
    /// </summary>
    public class MemberNotificationTypeController : MembershipPlusBaseController
    {
        #region Main/Summary view

        //
        // GET: /MainView

        /// <summary>
        ///     Index view, for searching and data element selection.
        /// </summary>
        public ActionResult MainView()
        {
            // Every action builds the caller context first, because it is serialized into the
            // ViewBag for the client-side page.
            var context = InitCallContext();

            // The resource key picks the localized pattern, and the literal after it is the
            // fallback pattern. The pattern must keep one {0} slot, or string.Format fails or
            // drops the entity name. The same key with the singular name is used by EntityView and
            // LoadEntityView.
            this.ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"),
                                               "MemberNotificationTypes");
            this.ViewBag.Header = this.ViewBag.Title;
            this.ViewBag.Context = context.ToJson();

            return this.View();
        }

        //
        // GET: /QueryComposer

        /// <summary>
        ///     Index view for the QueryComposer
        /// </summary>
        public ActionResult QueryComposer()
        {
            var context = InitCallContext();

            this.ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"),
                                               "MemberNotificationTypes");
            this.ViewBag.Header = this.ViewBag.Title;
            this.ViewBag.Context = context.ToJson();

            return this.View();
        }

        //
        // GET: /MainFilteredView

        /// <summary>
        ///     Extended Index view, for a detail filtered search and data element selection.
        /// </summary>
        public ActionResult MainFilteredView(string filter)
        {
            var context = InitCallContext();

            // MainFilteredView and SelectView share this resource key, so changing its text
            // changes both headers.
            this.ViewBag.Header = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"),
                                               "MemberNotificationTypes");
            // An empty or null filter leaves the title as the bare header, with no empty "()"
            // suffix. Any other filter is appended right after the header with no separating
            // space, e.g. header "X Subset View" and filter "a" give "X Subset View(a)".
            this.ViewBag.Title = this.ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            this.ViewBag.Filter = filter;
            this.ViewBag.Context = context.ToJson();

            // Renders the shared MainView template rather than a view named after this action.
            // That template therefore has to handle ViewBag.Filter being set, as it is here, or
            // unset, as it is from MainView.
            return this.View("MainView");
        }

        //
        // GET: /SelectView

        /// <summary>
        ///     Extended Index view, for a detail filtered search and data element selection as a bulk operation.
        /// </summary>
        public ActionResult SelectView(string filter)
        {
            var context = InitCallContext();

            // SelectView uses the same header key as MainFilteredView, but it renders its own
            // SelectView template.
            this.ViewBag.Header = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"),
                                               "MemberNotificationTypes");
            this.ViewBag.Title = this.ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            this.ViewBag.Filter = filter;
            this.ViewBag.Context = context.ToJson();

            return this.View();
        }

        #endregion

        #region Edit view MVC actions

        //
        // GET: /EditView

        /// <summary>
        ///     Edit view, for the selected filtered MemberNotificationTypes.
        ///     Perform operations on selected MemberNotificationTypes.
        /// </summary>
        public ActionResult EditView()
        {
            var context = InitCallContext();

            this.ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"),
                                               "MemberNotificationTypes");
            this.ViewBag.Header = this.ViewBag.Title;
            this.ViewBag.Context = context.ToJson();

            return this.View();
        }

        //
        // GET: /EditFilteredView

        /// <summary>
        ///     Edit view, for the selected filtered MemberNotificationTypes.
        ///     Perform operations on selected MemberNotificationTypes.
        /// </summary>
        public ActionResult EditFilteredView(string filter)
        {
            var context = InitCallContext();

            this.ViewBag.Header = string.Format(
                GarreLix.RDB.View.Resources.ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "MemberNotificationTypes");
            // An empty or null filter leaves the title equal to the header. Otherwise the filter
            // is appended in parentheses.
            this.ViewBag.Title = this.ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            this.ViewBag.Filter = filter;
            this.ViewBag.Context = context.ToJson();

            // Renders the EditView template, so that template must work both with ViewBag.Filter
            // set, as here, and without it, as from EditView.
            return this.View("EditView");
        }

        #endregion

        #region CRUD actions

        //
        // GET: /EntityView

        /// <summary>
        ///     Create/Edit Index view, for editing and updating details of one MemberNotificationType.
        /// </summary>
        public ActionResult EntityView()
        {
            var context = InitCallContext();

            this.ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"),
                                               "MemberNotificationType");
            this.ViewBag.Header = this.ViewBag.Title;
            this.ViewBag.Context = context.ToJson();

            return this.View();
        }

        //
        // GET: /NewEntity

        /// <summary>
        ///     Create/Edit Index view, for editing and updating details of one new MemberNotificationType.
        /// </summary>
        public ActionResult NewEntity()
        {
            var context = InitCallContext();

            // The key differs from the other singular pages, so a new entity gets a "Create" title
            // rather than a "View" title.
            this.ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"),
                                               "MemberNotificationType");
            this.ViewBag.Header = this.ViewBag.Title;
            this.ViewBag.Context = context.ToJson();

            return this.View();
        }

        //
        // GET: /LoadEntityView

        /// <summary>
        ///     Create/Edit Index view, for editing and updating details of one MemberNotificationType.
        /// </summary>
        public ActionResult LoadEntityView(int ID)
        {
            var context = InitCallContext();

            this.ViewBag.Title = string.Format(GarreLix.RDB.View.Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"),
                                               "MemberNotificationType");
            this.ViewBag.Header = this.ViewBag.Title;
            // Model binding fills ID from the request. A missing or non-numeric value leaves the
            // non-nullable int unbound, so this action cannot run. The view receives the number to
            // load that entity.
            this.ViewBag.ID = ID;
            this.ViewBag.Context = context.ToJson();

            return this.View();
        }

        #endregion
    }
}
