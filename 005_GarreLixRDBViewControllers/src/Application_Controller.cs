/*
 * Serves the page shells for listing, selecting, editing and creating application records. Each
 * action builds a call context, puts a localized title and header and the context as JSON into the
 * ViewBag, and returns a view, with no record data loaded here. The filtered actions also store
 * the filter and render the unfiltered action's template, so MainView and EditView are rendered
 * both with and without a Filter.
 */
namespace GarreLix.RDB.View.Controllers
{
	using GarreLix.RDB.Data.MembershipPlus;
	using GarreLix.RDB.Data.MembershipPlus.Demo;
	using GarreLix.RDB.View.Resources;
	using System.Data;
	using System.Web;
	using System.Web.Mvc;
	
	
	
	public class Application_Controller : MembershipPlusBaseController
	{	// Application_Controller
		#region MainView
		public ActionResult MainView()
		{	// MainView
			CallContext context = this.InitCallContext();
			// title, header and context
			this.ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Applications");
			this.ViewBag.Header = this.ViewBag.Title;
			// The context reaches the page only as this JSON string in ViewBag.Context.
			this.ViewBag.Context = context.ToJson();
			// done
			return this.View();
		}	// MainView
		
		public ActionResult QueryComposer()
		{	// QueryComposer
			CallContext context = this.InitCallContext();
			// title, header and context
			this.ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Applications");
			this.ViewBag.Header = this.ViewBag.Title;
			this.ViewBag.Context = context.ToJson();
			// done
			return this.View();
		}	// QueryComposer
		
		public ActionResult MainFilteredView(string filter)
		{	// MainFilteredView
			CallContext context = this.InitCallContext();
			// title, header and context
			this.ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Applications");
			// The filter is appended straight after the header with no space, so filter "active"
			// gives "Applications Subset View(active)"; a null or empty filter leaves the title
			// equal to the header.
			this.ViewBag.Title = this.ViewBag.Header + (string.IsNullOrEmpty(filter) ? "" : "(" + filter + ")");
			// The shared MainView template gets this Filter value, while the unfiltered MainView
			// action never sets it.
			this.ViewBag.Filter = filter;
			this.ViewBag.Context = context.ToJson();
			// share the view
			return this.View("MainView");
		}	// MainFilteredView
		#endregion
		#region SelectView
		public ActionResult SelectView(string filter)
		{	// SelectView
			CallContext context = this.InitCallContext();
			// title, header and context
			this.ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Applications");
			// Builds the title the same way as MainFilteredView, but renders SelectView's own
			// template.
			this.ViewBag.Title = this.ViewBag.Header + (string.IsNullOrEmpty(filter) ? "" : "(" + filter + ")");
			this.ViewBag.Filter = filter;
			this.ViewBag.Context = context.ToJson();
			// done
			return this.View();
		}	// SelectView
		#endregion
		#region EditView
		public ActionResult EditView()
		{	// EditView
			CallContext context = this.InitCallContext();
			// title, header and context
			this.ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "Applications");
			this.ViewBag.Header = this.ViewBag.Title;
			this.ViewBag.Context = context.ToJson();
			// done
			return this.View();
		}	// EditView
		
		public ActionResult EditFilteredView(string filter)
		{	// EditFilteredView
			CallContext context = this.InitCallContext();
			// title, header and context
			this.ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "Applications");
			// A filter such as "x" gives "Applications Subset Operations(x)", and the result is
			// rendered through the shared EditView template.
			this.ViewBag.Title = this.ViewBag.Header + (string.IsNullOrEmpty(filter) ? "" : "(" + filter + ")");
			this.ViewBag.Filter = filter;
			this.ViewBag.Context = context.ToJson();
			// share the view
			return this.View("EditView");
		}	// EditFilteredView
		#endregion
		#region EntityView
		public ActionResult EntityView()
		{	// EntityView
			CallContext context = this.InitCallContext();
			// title, header and context
			this.ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Application_");
			this.ViewBag.Header = this.ViewBag.Title;
			this.ViewBag.Context = context.ToJson();
			// done
			return this.View();
		}	// EntityView
		
		#region NewEntity
		public ActionResult NewEntity()
		{	// NewEntity
			CallContext context = this.InitCallContext();
			// title, header and context
			this.ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27",  "Create a new {0}"), "Application_");
			this.ViewBag.Header = this.ViewBag.Title;
			this.ViewBag.Context = context.ToJson();
			// done
			return this.View();
		}	// NewEntity
		#endregion
		
		public ActionResult LoadEntityView(string ID)
		{	// LoadEntityView
			CallContext context = this.InitCallContext();
			// title, header and context
			this.ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Application_");
			this.ViewBag.Header = this.ViewBag.Title;
			// The ID is stored as given; nothing here checks it or loads the record, so a null or
			// unknown ID still reaches the view.
			this.ViewBag.ID = ID;
			this.ViewBag.Context = context.ToJson();
			// done
			return this.View();
		}	// LoadEntityView
		#endregion
	}	// Application_Controller
}
