/*
 * Serves the Role pages of an MVC site. Most actions build a call context with InitCallContext,
 * put a localized title, a header and the context as JSON into ViewBag, and render a view; the
 * filtered actions also pass the filter and reuse the MainView or EditView template.
 * UpdateFileDescription reads an uploaded file as UTF-8 text and stores it as a role's description
 * through a repository from the datastore property.
 */
using System;
using System.Xml.Serialization;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Common;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;
using GarreLix.RDB.Data.MembershipPlus.Demo;
using System.ComponentModel.DataAnnotations;

namespace GarreLix.RDB.View.Controllers {
  public class RoleController : MembershipPlusBaseController {

    /// <summary>
    /// Each read creates a new repository; the lock covers only that creation, so callers should
    /// keep the result in a local, as UpdateFileDescription does.
    /// </summary>
    public MembershipPlusRepoBase datastore {
      get {
        lock (this) {
          return MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
        }
      }
    }





    // GET
    public ActionResult MainView() {
      var ctx = InitCallContext();
      // With the fallback format this gives "Roles View"; the resource key may supply a localized
      // format instead.
      ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Roles");
      ViewBag.Header = ViewBag.Title;
      ViewBag.Context = ctx.ToJson();
      return View();
    }





    // GET
    public ActionResult QueryComposer() {
      // Builds the same ViewBag as MainView, but renders the QueryComposer view.
      var ctx = InitCallContext();
      ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Roles");
      ViewBag.Header = ViewBag.Title;
      ViewBag.Context = ctx.ToJson();
      return View();
    }





    // GET
    public ActionResult MainFilteredView(string filter) {
      var ctx = InitCallContext();
      ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Roles");
      // A non-empty filter is appended in parentheses, e.g. filter "x" gives "Roles Subset
      // View(x)" with the fallback format; a null or empty filter leaves the header unchanged.
      ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter
        + ")" : "")
        ;
      ViewBag.Filter = filter;
      ViewBag.Context = ctx.ToJson();
      // The filtered action has no view of its own, so it reuses the MainView template and lets it
      // read ViewBag.Filter.
      return View("MainView");
    }





    // GET
    public ActionResult SelectView(string filter) {
      var ctx = InitCallContext();
      ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Roles");
      ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter
        + ")" : "")
        ;
      ViewBag.Filter = filter;
      ViewBag.Context = ctx.ToJson();
      // Unlike the other filtered actions, this renders its own SelectView template.
      return View();
    }





    // GET
    public ActionResult EditView() {
      var ctx = InitCallContext();
      ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "Roles");
      ViewBag.Header = ViewBag.Title;
      ViewBag.Context = ctx.ToJson();
      return View();
    }





    // GET
    public ActionResult EditFilteredView(string filter) {
      var ctx = InitCallContext();
      ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "Roles");
      ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter
        + ")" : "")
        ;
      ViewBag.Filter = filter;
      ViewBag.Context = ctx.ToJson();
      return View("EditView");
    }





    // GET
    public ActionResult EntityView() {
      var ctx = InitCallContext();
      ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Role");
      ViewBag.Header = ViewBag.Title;
      ViewBag.Context = ctx.ToJson();
      return View();
    }





    // GET
    public ActionResult NewEntity() {
      var ctx = InitCallContext();
      ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "Role");
      ViewBag.Header = ViewBag.Title;
      ViewBag.Context = ctx.ToJson();
      return View();
    }





    // GET
    public ActionResult LoadEntityView(int ID) {
      var ctx = InitCallContext();
      ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Role");
      ViewBag.Header = ViewBag.Title;
      // Only the ID reaches the view; the role itself is not loaded here.
      ViewBag.ID = ID;
      ViewBag.Context = ctx.ToJson();
      return View();
    }




    public ActionResult UpdateFileDescription() {
      // int.Parse throws if the ID parameter is missing or not an integer, before any file is
      // handled.
      int iD = int.Parse(Request.Params["ID"]);

      ViewBag.ID = iD;

      ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
      ViewBag.Header = ViewBag.Title;


      dynamic FILE = Request.Files;
      // With no uploaded file the action only renders the view and changes nothing.
      if (FILE != null && FILE.Count > 0) {
        var ctx = InitCallContext();
        var datastore = this.datastore;
        // The operation context must be set on the repository before the role repository is
        // created from it.
        datastore.InitOperationContext(ctx);
        dynamic table = datastore.CreateRoleRepo();

        var fileData = FILE[0];
        var fileStream = fileData.InputStream;
        var contentLength = fileData.ContentLength;

        // The buffer is sized from the length the upload reports, and only the first file is read.
        var buffer = new Byte[contentLength];
        fileStream.Read(buffer, 0, contentLength);

        table.RepoUpdateEntityDescription(ctx, iD, System.Text.Encoding.UTF8.GetString(buffer));

      }



      // The view is returned both after an update and when no file was sent.
      return View();
    }





  }

}
