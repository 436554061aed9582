/*
 * ASP.NET MVC actions for the UserAssociationType pages. Each action calls InitCallContext, builds
 * a title and header from a format pattern looked up by ResourceUtils.GetString, stores the
 * context as JSON in ViewBag and returns a view. No entity data is loaded here; the views get only
 * these ViewBag values.
 */
using System.Web;
using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;

namespace GarreLix.RDB.View.Controllers
{
public class UserAssociationTypeController : MembershipPlusBaseController
	{
		public ActionResult MainView( )
		{ CallContext context = InitCallContext();
			// The plural "UserAssociationTypes" fills {0}, so the pattern "{0} View" gives
			// "UserAssociationTypes View".
			ViewBag.Title = string.Format( ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), 


"UserAssociationTypes" );


			ViewBag.Header = ViewBag.Title;
			// The view receives the call context only as this JSON string.
			ViewBag.Context = context.ToJson();
			return View();
		 }
public ActionResult QueryComposer( )
		{ CallContext context = InitCallContext();
			ViewBag.Title = string.Format( ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), 


"UserAssociationTypes" );


			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = context.ToJson();
			return View();
		 }
		public ActionResult MainFilteredView( string filter )
		{ CallContext context = InitCallContext();

			ViewBag.Header = string.Format( ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), 


"UserAssociationTypes" );


			// The filter is appended in parentheses with no space: header "UserAssociationTypes
			// Subset View" and filter "x" give "UserAssociationTypes Subset View(x)". A null or
			// empty filter leaves the title equal to the header.
			ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty( filter ) ? "(" + filter + ")" : "");
			ViewBag.Filter = filter;
			ViewBag.Context = context.ToJson();
			// This reuses the MainView template, so that template sees ViewBag.Filter set only on
			// this path.
			return View( "MainView" );
		 }
		public ActionResult SelectView( string filter )
		{ CallContext context = InitCallContext();

			ViewBag.Header = string.Format( ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), 


"UserAssociationTypes" );


			ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty( filter ) ? "(" + filter + ")" : "");
			ViewBag.Filter = filter;
			ViewBag.Context = context.ToJson();
			// Unlike MainFilteredView, this renders the view named after the action.
			return View( );
		 }

		public ActionResult EditView( )
		{ CallContext context = InitCallContext();
			ViewBag.Title = string.Format( ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), 


"UserAssociationTypes" );


			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = context.ToJson();
			return View();
		 }
		public ActionResult EditFilteredView( string filter )
		{ CallContext context = InitCallContext();

			ViewBag.Header = string.Format( ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), 


"UserAssociationTypes" );


			ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty( filter ) ? "(" + filter + ")" : "");
			ViewBag.Filter = filter;
			ViewBag.Context = context.ToJson();
			// This reuses the EditView template, with ViewBag.Filter set.
			return View( "EditView" );
		 } 
		public ActionResult EntityView( )
		{ CallContext context = InitCallContext();
			// Single-entity pages use the singular name "UserAssociationType".
			ViewBag.Title = string.Format( ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), 


"UserAssociationType" );


			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = context.ToJson();
			return View();
		 }
		public ActionResult NewEntity()
		{ CallContext context = InitCallContext(); 
			ViewBag.Title = string.Format( ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), 


"UserAssociationType" );


			ViewBag.Header = ViewBag.Title;
			ViewBag.Context = context.ToJson();
			return View();
		}
		public ActionResult LoadEntityView( int ID )
		{ CallContext context = InitCallContext();
			ViewBag.Title = string.Format( ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), 


"UserAssociationType" );


			ViewBag.Header = ViewBag.Title;


			// Only the key is handed to the view; nothing is fetched for it here.
			ViewBag.ID = ID;
			ViewBag.Context = context.ToJson();
			return View();
		 }
	}
}
