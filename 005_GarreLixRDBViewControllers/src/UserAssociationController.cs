/*
 * Serves the pages for UserAssociation records: each action builds a call context, puts localized
 * titles, optional filter text and the context as JSON into ViewBag, and renders a view. Titles
 * come from ResourceUtils by key, with an English format string as fallback, filled with the
 * entity name. Only UpdateFileAssocMemo touches the data store. It reads the association key from
 * the request parameters and, when a file is posted, stores that file's UTF-8 text as the
 * association memo through a repository obtained from datastore.
 */
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;
using System;
using System.Web;
using System.Web.Routing;
using System.IO;
using System.Text;
using System.Web.Mvc;

namespace GarreLix.RDB.View.Controllers
{
    public class UserAssociationController : MembershipPlusBaseController
    {
        /// <summary>
        /// Every read creates a new repository, so callers must keep the returned instance rather
        /// than read the property again. The lock covers only the creation call.
        /// </summary>
        public MembershipPlusRepoBase datastore
        {
            get
            {
                lock (this)
                {
                    return MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
                }
            }
        }
		 
        public ActionResult MainView()
        {
            CallContext ctx = InitCallContext();

            // With the fallback format, the title becomes "UserAssociations View". The header
            // mirrors the title.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserAssociations");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();
            return View();
        }
        public ActionResult QueryComposer()
        {
            CallContext ctx = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserAssociations");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();
            return View();
        }

        public ActionResult MainFilteredView(string filter)
        {
            CallContext ctx = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserAssociations");
            // The filter is appended in parentheses only when non-empty. For example, filter "x"
            // with the fallback text gives "UserAssociations Subset View(x)", while null or ""
            // leaves the header unchanged.
            ViewBag.Title = ViewBag.Header + (string.IsNullOrEmpty(filter) ? "" : "(" +filter+ ")");
            ViewBag.Filter = filter;
            ViewBag.Context = ctx.ToJson();
            // Reuses the MainView template, which receives the filter through ViewBag.Filter.
            return View("MainView");
        }

        public ActionResult SelectView(string filter)
        {
            CallContext ctx = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserAssociations");
            ViewBag.Title = ViewBag.Header + (string.IsNullOrEmpty(filter) ? "" : "(" + filter + ")");
            ViewBag.Filter = filter;
            ViewBag.Context = ctx.ToJson();
            // Unlike MainFilteredView, this renders its own SelectView template.
            return View();
        }

        public ActionResult EditView()
        {
            CallContext ctx = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UserAssociations");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();
            return View();
        }

        public ActionResult EditFilteredView(string filter)
        {
            CallContext ctx = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UserAssociations");
            ViewBag.Title = ViewBag.Header + (string.IsNullOrEmpty(filter) ? "" : "(" +filter+ ")");
            ViewBag.Filter = filter;
            ViewBag.Context = ctx.ToJson();
            // Shares the EditView template, and the filter decides which subset it works on.
            return View("EditView");
        }

        public ActionResult EntityView()
        {
            CallContext ctx = InitCallContext();

            // These single-record pages use the singular "UserAssociation" rather than the plural
            // used by the list pages.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserAssociation");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();
            return View();
        }

        public ActionResult NewEntity()
        {
            CallContext ctx = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UserAssociation");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = ctx.ToJson();
            return View();
        }

        /// <summary>
        /// FromUserID, ToUserID and TypeID together identify one association, and all three are
        /// passed to the view.
        /// </summary>
        public ActionResult LoadEntityView(string FromUserID, string ToUserID, Int32 TypeID)
        {
            CallContext ctx = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserAssociation");
            ViewBag.Header = ViewBag.Title;
            ViewBag.FromUserID = FromUserID;
            ViewBag.ToUserID = ToUserID;
            ViewBag.TypeID = TypeID;
            ViewBag.Context = ctx.ToJson();
            return View();
        }

        public ActionResult UpdateFileAssocMemo()
        {
            string FromUserID = this.Request.Params["FromUserID"];
	        ViewBag.FromUserID = FromUserID;
            string ToUserID = this.Request.Params["ToUserID"];
	        ViewBag.ToUserID = ToUserID;
            // Int32.Parse throws if TypeID is missing or not an integer, so the request fails
            // before any title is set or any file is read.
            Int32 TypeID = Int32.Parse(this.Request.Params["TypeID"]);
	        ViewBag.TypeID = TypeID;
			ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
			ViewBag.Header = ViewBag.Title;
            // Without an uploaded file, the action only renders the upload page with the key and
            // titles set.
            if (this.Request.Files != null && this.Request.Files.Count > 0)
            {
                CallContext ctx = InitCallContext();
                MembershipPlusRepoBase mainRepo = this.datastore;
                // The operation context must be initialized on the main repository before it
                // creates the UserAssociation repository.
                mainRepo.InitOperationContext(ctx);
                UserAssociationRepoBase repo = mainRepo.CreateUserAssociationRepo();

                // Only the first uploaded file is used, and its declared ContentLength sizes the
                // buffer.
                Stream inputStream = Request.Files[0].InputStream;
                int streamLength = Request.Files[0].ContentLength;
                byte[] buffer1 = new byte[streamLength];
                inputStream.Read(buffer1, 0, streamLength);

                // The bytes are decoded as UTF-8 and saved as the memo of the association named by
                // the three key values.
                repo.RepoUpdateEntityAssocMemo(ctx, FromUserID, ToUserID, TypeID, Encoding.UTF8.GetString(buffer1));
            }

            return View();				
        }

    }
}
