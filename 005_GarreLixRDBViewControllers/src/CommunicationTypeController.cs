/*
 * Builds the pages for CommunicationType records: every action starts a call context, fills
 * ViewBag with a title, a header and the context serialized as JSON, and returns a view. The
 * client-side view appears to do the data work through that JSON context, since no action here
 * reads or changes data. The filtered actions also pass the filter string along. Two of them
 * render the shared MainView or EditView template, not a view of their own.
 */
#pragma warning disable 1591
#pragma warning disable 1573
#pragma warning disable 0168
using System.Web;
using System.Web.UI;
using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;
namespace GarreLix.RDB.View.Controllers {
	public class CommunicationTypeController : MembershipPlusBaseController {
		public ActionResult MainView() {
			// InitCallContext comes from the base controller and must run first, because every
			// later ViewBag value depends on the context it returns.
			CallContext context = InitCallContext();
			// The resource text is used as a format pattern. If the fallback "{0} View" is used,
			// the title becomes "CommunicationTypes View".
			ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "CommunicationTypes");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = context.ToJson();
			return View();
		}
		public ActionResult QueryComposer() {
			CallContext context = InitCallContext();
			ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "CommunicationTypes");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = context.ToJson();
			return View();
		}
		public ActionResult MainFilteredView(string filter) {
			CallContext context = InitCallContext();
			ViewBag.Header = string.Format(Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "CommunicationTypes");
			// The filter is added in parentheses with no space, and only when it is non-empty. For
			// example, filter "a" gives "... Subset View(a)", while null or "" leaves the title
			// equal to the header.
			ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
			ViewBag.Filter = filter;
			ViewBag.Context = context.ToJson();
			// Renders the MainView template, so that view must cope with ViewBag.Filter being set
			// or absent.
			return View("MainView");
		}
		public ActionResult SelectView(string filter) {
			CallContext context = InitCallContext();
			ViewBag.Header = string.Format(Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "CommunicationTypes");
			ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
			ViewBag.Filter = filter;
			ViewBag.Context = context.ToJson();
			return View();
		}
		public ActionResult EditView() {
			CallContext context = InitCallContext();
			ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "CommunicationTypes");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = context.ToJson();
			return View();
		}
		public ActionResult EditFilteredView(string filter) {
			CallContext context = InitCallContext();
			ViewBag.Header = string.Format(Resources.ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "CommunicationTypes");
			ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
			ViewBag.Filter = filter;
			ViewBag.Context = context.ToJson();
			// Shares the EditView template, as MainFilteredView does with MainView.
			return View("EditView");
		}
		public ActionResult EntityView() {
			CallContext context = InitCallContext();
			// Uses the singular name, because this page shows one entity.
			ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "CommunicationType");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = context.ToJson();
			return View();
		}
		public ActionResult NewEntity() {
			CallContext context = InitCallContext();
			ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "CommunicationType");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = context.ToJson();
			return View();
		}
		public ActionResult LoadEntityView(int ID) {
			CallContext context = InitCallContext();
			ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "CommunicationType");
			ViewBag.Header = ViewBag.Title;
			// The ID is passed to the view unchanged; no lookup happens in this action.
			ViewBag.ID = ID;
			ViewBag.Context = context.ToJson();
			return View();
		}
	}
}
#pragma warning restore 1591
