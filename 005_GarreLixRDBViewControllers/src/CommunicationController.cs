/*
 * Serves the MVC pages for communication records, and every action requires an authenticated user.
 * Most actions build a call context, set a localized title and header, and put the context into
 * ViewBag as JSON for the view. The filtered actions also pass the filter string on and reuse the
 * unfiltered templates. UpdateFileComment is the only action that writes data: it reads an
 * uploaded file as UTF-8 text and stores it as the comment of the entity with the given ID,
 * through a repository taken from datastore.
 */
#pragma warning disable 0219
#pragma warning disable 0414
#pragma warning disable 0162

#region Using Directives

using System;
using System.Text;
using System.Net.Mail;

using System.Web.Security;
using System.Security.Principal;
using System.Linq.Expressions;

using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;


#endregion
namespace GarreLix.RDB.View.Controllers
{
    public class CommunicationController : MembershipPlusBaseController
    {

        #region Default Repository
         /// <summary>
         /// Each read of this property creates a new repository, so two reads give two separate
         /// instances. Callers should keep one in a local, as UpdateFileComment does.
         /// </summary>
         public  MembershipPlusRepoBase datastore
		{
			get {
			    lock (this)  { return MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();}
			}

		}
		
		
		#endregion
        [Authorize]
        public ActionResult MainView()
        {
		
			
            CallContext calcon = InitCallContext();
            // The resource lookup takes a key and a format text, and the entity name fills the {0}
            // placeholder.
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Communications");
            ViewBag.Header = this.ViewBag.Title;
            ViewBag.Context = calcon.ToJson();
            return View();
        }
        [Authorize]
        public ActionResult QueryComposer()
        {
		
			
            CallContext calcon = InitCallContext();
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Communications");
            ViewBag.Header = this.ViewBag.Title;
            ViewBag.Context = calcon.ToJson();
            return View();
        }
        [Authorize]
        public ActionResult MainFilteredView(String filter)
        {
		
			
            CallContext calcon = InitCallContext();
            // The header is set before the title because the title is built from it.
            ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Communications");
            // The filter is appended in parentheses only when it is non-empty. For filter "x" the
            // title becomes the header followed by "(x)"; for a null or empty filter it equals the
            // header.
            ViewBag.Title = this.ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = calcon.ToJson();
            // Renders the MainView template, so filtered and unfiltered lists share one page.
            return View("MainView");
        }
        [Authorize]
        public ActionResult SelectView(String filter)
        {
		
			
            CallContext calcon = InitCallContext();
            ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Communications");
            ViewBag.Title = this.ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = calcon.ToJson();
            return View();
        }
        [Authorize]
        public ActionResult EditView()
        {
		
			
            CallContext calcon = InitCallContext();
            ViewBag.Title = String.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "Communications");
            ViewBag.Header = this.ViewBag.Title;
            ViewBag.Context = calcon.ToJson();
            return View();
        }
        [Authorize]
        public ActionResult EditFilteredView(String filter)
        {
		
			
            CallContext calcon = InitCallContext();
            ViewBag.Header = String.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "Communications");
            ViewBag.Title = this.ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = calcon.ToJson();
            // Reuses the EditView template, with ViewBag.Filter set here to narrow it.
            return View("EditView");
        }
        [Authorize]
        public ActionResult EntityView()
        {
		
			
            CallContext calcon = InitCallContext();
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Communication");
            ViewBag.Header = this.ViewBag.Title;
            ViewBag.Context = calcon.ToJson();
            return View();
        }
        [Authorize]
        public ActionResult NewEntity()
        {
		
			
            CallContext calcon = InitCallContext();
            ViewBag.Title = String.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "Communication");
            ViewBag.Header = this.ViewBag.Title;
            ViewBag.Context = calcon.ToJson();
            return View();
        }
        [Authorize]
        public ActionResult LoadEntityView(String ID)
        {
		
			
            CallContext calcon = InitCallContext();
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Communication");
            ViewBag.Header = this.ViewBag.Title;
            // Passes the requested entity key to the view; the key is not looked up here.
            ViewBag.ID = ID;
            ViewBag.Context = calcon.ToJson();
            return View();
        }
        [Authorize]
        public ActionResult UpdateFileComment()
        {
            // Request.Params merges query string, form, cookie and server values, so the ID can
            // arrive either as a posted form field or in the URL.
            var id = Request.Params["ID"];
            ViewBag.ID = id;
            ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
            ViewBag.Header = ViewBag.Title;
            // Without an uploaded file the action only renders the upload page. With one, it saves
            // the content before rendering the same page.
            if (Request.Files != null && Request.Files.Count > 0) {
                var calcon = InitCallContext();
                var repo = datastore;
                // The repository is given the call context before the communication repository is
                // created from it.
                repo.InitOperationContext(calcon);
                var cRepo = repo.CreateCommunicationRepo();
                var stream = Request.Files[0].InputStream;
                var _inputLen = Request.Files[0].ContentLength;
                // The buffer is sized from the declared content length of the first uploaded file;
                // any other files are ignored.
                var _inputData = new byte[_inputLen];
                stream.Read(_inputData,0,_inputLen);
                // The bytes are decoded as UTF-8 and the whole text is stored as the comment of
                // the entity whose ID came from the request.
                cRepo.RepoUpdateEntityComment(calcon,id,Encoding.UTF8.GetString(_inputData));
                
            }
            // Both the upload path and the plain request return this same view, with ID, title and
            // header already set.
            return View();
        }        
    }
}
