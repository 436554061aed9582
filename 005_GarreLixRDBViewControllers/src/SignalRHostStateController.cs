/*
 * Serves the MVC pages for SignalRHostState records. Every action builds a call context from the
 * base controller, sets ViewBag.Title and ViewBag.Header from a resource format string, puts the
 * context's JSON form in ViewBag.Context, and returns a view. The filtered actions add the filter
 * text to the title and pass it through ViewBag.Filter. LoadEntityView also hands the record's two
 * key values to its view.
 */
using GarreLix.RDB.View.Resources;
using System;
using System.Web;
using System.Web.Mvc;
using System.Text;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.View.Controllers
{
	public class SignalRHostStateController : MembershipPlusBaseController
	{
		public ActionResult MainView()
		{
			// The context's JSON form is the only context the view receives.
			var ctx = InitCallContext();
			
			ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "SignalRHostStates");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = ctx.ToJson();
			return View();	
		}

		public ActionResult QueryComposer()
		{
			var ctx = InitCallContext();

			ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "SignalRHostStates");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = ctx.ToJson();
			return View();
		}

		public ActionResult MainFilteredView(string filter)
		{
			var ctx = InitCallContext();
			
			ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "SignalRHostStates");
			// A filter of "a" gives the header followed by "(a)" with no space between them. A
			// null or empty filter leaves the title equal to the header.
			ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
			ViewBag.Filter = filter;
			ViewBag.Context = ctx.ToJson();
			// Renders the MainView template, so the two actions differ only in title, header and
			// ViewBag.Filter.
			return View("MainView");
		}

		public ActionResult SelectView(string filter)
		{
			var ctx = InitCallContext();

			ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "SignalRHostStates");
			ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
			ViewBag.Filter = filter;
			ViewBag.Context = ctx.ToJson();

			// Unlike MainFilteredView, this action renders its own SelectView template.
			return View();

		}

		public ActionResult EditView()
		{
			var ctx = InitCallContext();

			ViewBag.Title = String.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "SignalRHostStates");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = ctx.ToJson();

			return View();

		}

		public ActionResult EditFilteredView(string filter)
		{
			var ctx = InitCallContext();

			ViewBag.Header = String.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "SignalRHostStates");
			ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
			ViewBag.Filter = filter;
			ViewBag.Context = ctx.ToJson();
			// Renders the EditView template, the same way MainFilteredView reuses MainView.
			return View("EditView");
		}

		public ActionResult EntityView()
		{
			var ctx = InitCallContext();

			// Uses the singular entity name, where the list actions use the plural.
			ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "SignalRHostState");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = ctx.ToJson();
			return View();

		}
		public ActionResult NewEntity()
		{
			var ctx = InitCallContext();

			ViewBag.Title = String.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "SignalRHostState");
			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = ctx.ToJson();

			return View();

		}

		public ActionResult LoadEntityView(string HostName, string ApplicationID)
		{
			var ctx = InitCallContext();

			ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "SignalRHostState");
			ViewBag.Header = ViewBag.Title;
			// Both key values go to the view unchanged. MVC binding leaves them null when the
			// request lacks them.
			ViewBag.HostName = HostName;
			ViewBag.ApplicationID = ApplicationID;
			ViewBag.Context = ctx.ToJson();
			return View();
		}
	}
}
