/*
 * Serves the page shells for user-in-role records. Each action calls InitCallContext from the base
 * controller, sets a title and header from a resource format string with the entity name in its
 * {0} slot, stores the context in ViewBag as JSON, and returns a view. The filtered actions also
 * pass the filter string on and show it in the title. LoadEntityView passes the two-part key to
 * its view; no action here reads or writes data itself.
 */
using System.Web;
using System.Web.Security;
using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;




namespace GarreLix.RDB.View.Controllers
{
/// -----------------------------------------------------------------------------
/// <summary>
/// Implements the Controller for the UsersInRoles entity
/// </summary>
/// <remarks>
/// --------------------------------
/// PROGRAM          : UsersInRole
/// GEARS CATEGORY   : Controllers
/// DESCRIPTION      : Controller for UsersInRole MVC Pages
/// DATE CREATED     : Tue, 31 Jul 2018 18:21:24
/// </remarks>
/// -----------------------------------------------------------------------------
   public class UsersInRoleController : MembershipPlusBaseController
   {
      /// <summary>
      /// Displays the Main View view
      /// </summary>
      public ActionResult MainView()
      {
		CallContext _context = InitCallContext();
		// The format string must keep its {0} placeholder, where the plural name "UsersInRoles" is
		// inserted, so the default text gives "UsersInRoles View".
		ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UsersInRoles");
		ViewBag.Header = ViewBag.Title;
		// The view gets the call context only as a JSON string, not as an object.
		ViewBag.Context = _context.ToJson();
		#pragma warning disable 162
		return View();
		#pragma warning restore 162
      }

      /// <summary>
      /// Displays the Query Composer View
      /// </summary>
      public ActionResult QueryComposer()
      {
		CallContext _context = InitCallContext();
		// The title is the same as in MainView, so the two pages differ only by the template found
		// from the action name.
		ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UsersInRoles");
		ViewBag.Header = ViewBag.Title;
		ViewBag.Context = _context.ToJson();
		#pragma warning disable 162
		return View();
		#pragma warning restore 162
      }

      /// <summary>
      /// Displays the Main View view
      /// </summary>
      public ActionResult MainFilteredView(string filter)
      {
		CallContext _context = InitCallContext();
		ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UsersInRoles");
		// The filter is appended in parentheses with no space: a header H with filter "x" gives
		// "H(x)", while a null or empty filter leaves the title equal to the header.
		ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
		// The raw filter, which may be null, goes to the view unchanged.
		ViewBag.Filter = filter;
		ViewBag.Context = _context.ToJson();
		#pragma warning disable 162
		// The view is named explicitly so that filtered and unfiltered lists share the MainView
		// template, with ViewBag.Filter telling them apart.
		return View("MainView");
		#pragma warning restore 162
	  }

      /// <summary>
      /// Displays the Select View view
      /// </summary>
      public ActionResult SelectView(string filter)
      {
		CallContext _context = InitCallContext();
		ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UsersInRoles");
		// Builds the title the same way as MainFilteredView, but renders the SelectView template
		// found from the action name.
		ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
		ViewBag.Filter = filter;
		ViewBag.Context = _context.ToJson();
		#pragma warning disable 162
		return View();
		#pragma warning restore 162
	  }

      /// <summary>
      /// Displays the Edit Mode view
      /// </summary>
      public ActionResult EditView()
      {
		CallContext _context = InitCallContext();
		ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UsersInRoles");
		ViewBag.Header = ViewBag.Title;
		ViewBag.Context = _context.ToJson();
		#pragma warning disable 162
		return View();
		#pragma warning restore 162
      }

      /// <summary>
      /// Displays the Edit Mode view
      /// </summary>
      public ActionResult EditFilteredView(string filter)
      {
		CallContext _context = InitCallContext();
		ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UsersInRoles");
		ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
		ViewBag.Filter = filter;
		ViewBag.Context = _context.ToJson();
		#pragma warning disable 162
		// Shares the EditView template with the unfiltered edit page, as MainFilteredView does
		// with MainView.
		return View("EditView");
		#pragma warning restore 162
      }

      /// <summary>
      /// Displays the Entity View view
      /// </summary>
      public ActionResult EntityView()
      {
		CallContext _context = InitCallContext();
		// Single-record pages use the singular name "UsersInRole", while list pages use the
		// plural.
		ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UsersInRole");
		ViewBag.Header = ViewBag.Title;
		ViewBag.Context = _context.ToJson();
		#pragma warning disable 162
		return View();
		#pragma warning restore 162
      }

      /// <summary>
      /// Creates a new Entity
      /// </summary>
      public ActionResult NewEntity()
      {
		CallContext _context = InitCallContext();
		ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UsersInRole");
		ViewBag.Header = ViewBag.Title;
		ViewBag.Context = _context.ToJson();
		#pragma warning disable 162
		return View();
		#pragma warning restore 162
      }

      /// <summary>
      /// Retrieves the Users In Role based on the specified keys
      /// </summary>
      public ActionResult LoadEntityView(int RoleID, string UserID)
      {
		CallContext _context = InitCallContext();
		ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UsersInRole");
		ViewBag.Header = ViewBag.Title;
		// The record is identified by the pair RoleID and UserID. RoleID is a non-nullable int, so
		// a request without it cannot bind this action.
		ViewBag.RoleID = RoleID;
		ViewBag.UserID = UserID;
		ViewBag.Context = _context.ToJson();
		#pragma warning disable 162
		return View();
		#pragma warning restore 162
	  }

   }
}
