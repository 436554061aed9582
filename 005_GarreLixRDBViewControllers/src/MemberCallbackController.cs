/*
 * Builds the pages for viewing, querying, editing and creating MemberCallback records; the actions
 * return views and fetch no data here. Each action first creates a call context with
 * InitCallContext and then fills ViewBag with title and header text. The text comes from
 * ResourceUtils format strings, filled in with the entity name. Each action also puts the context
 * into ViewBag as JSON. The filtered actions store the filter and reuse the MainView or EditView
 * template.
 */
using System.Web;
using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;

namespace GarreLix.RDB.View.Controllers
{
    public class MemberCallbackController : MembershipPlusBaseController
    {
        public ActionResult MainView()
        {
            CallContext callContext = InitCallContext();

            // With the format text shown, the title becomes "MemberCallbacks View". The header
            // copies the title, so both show the same text.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "MemberCallbacks");
            ViewBag.Header = ViewBag.Title;
            // The context is passed as a JSON string rather than an object, so the view receives
            // text it can embed directly.
            ViewBag.Context = callContext.ToJson();

            return View();
        }

        public ActionResult QueryComposer()
        {
            CallContext callContext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "MemberCallbacks");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();

            return View();
        }

        public ActionResult MainFilteredView(string filter)
        {
            CallContext callContext = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "MemberCallbacks");
            // The filter is added to the title only when it is non-empty, with no space before the
            // parenthesis. A filter "x" gives "MemberCallbacks Subset View(x)", while a null or
            // empty filter leaves the title equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();

            // This renders the MainView template, so that template is used both with
            // ViewBag.Filter set and without it.
            return View("MainView");
        }

        public ActionResult SelectView(string filter)
        {
            CallContext callContext = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "MemberCallbacks");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();

            // Unlike MainFilteredView, this renders its own SelectView template.
            return View();
        }
        public ActionResult EditView()
        {
            CallContext callContext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "MemberCallbacks");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();

            return View();
        }

        public ActionResult EditFilteredView(string filter)
        {
            CallContext callContext = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "MemberCallbacks");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();

            // This reuses the EditView template, just as MainFilteredView reuses MainView.
            return View("EditView");
        }

        public ActionResult EntityView()
        {
            CallContext callContext = InitCallContext();

            // The singular "MemberCallback" is used here because the page shows a single record.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "MemberCallback");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();

            return View();
        }

        public ActionResult NewEntity()
        {
            CallContext callContext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "MemberCallback");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();

            return View();
        }

        public ActionResult LoadEntityView(string ChannelID, string HubID, string ApplicationID, string UserID)
        {
            CallContext callContext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "MemberCallback");
            ViewBag.Header = ViewBag.Title;
            // The four key parts are put into ViewBag exactly as bound from the request. Nothing
            // here checks them, so a missing value reaches the view as null.
            ViewBag.ChannelID = ChannelID;
            ViewBag.HubID = HubID;
            ViewBag.ApplicationID = ApplicationID;
            ViewBag.UserID = UserID;
            ViewBag.Context = callContext.ToJson();

            return View();
        }

    }

}
