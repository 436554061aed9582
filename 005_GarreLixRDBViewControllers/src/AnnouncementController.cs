using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using GarreLix.RDB.View.Resources;

/// <summary>
/// Controller class for Announcement.
/// </summary>

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// Serves the Announcement views. Each GET action builds a call context, sets the title and
    /// header text, and passes the context to the view as JSON. UpdateFileDescription is the only
    /// action here that writes data.
    /// </summary>
    public class AnnouncementController : MembershipPlusBaseController
    {

		#region datastore

		/// <summary>
		/// Gets the datastore property.
		/// </summary>		
        public MembershipPlusRepoBase datastore {
            get {
				lock(this)
				{
                	// Every read of this property creates a new repository. A caller that needs
                	// the same repository for several steps must keep the returned instance, as
                	// UpdateFileDescription does.
                	return MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
				}
            }
        }

		#endregion
		#region MainView
		/// <summary>
		/// GET operation for the MainView view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult MainView()
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Announcements"); // UI Feature
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.Context = callContext.ToJson();
            return View();
        }
		#endregion
		
		
		#region QueryComposer
		/// <summary>
		/// GET operation for the QueryComposer view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult QueryComposer()
        {
            CallContext callContext = InitCallContext();

			
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Announcements"); // UI Feature
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.Context = callContext.ToJson();
            return View();
        }
		#endregion
				
		
		#region MainFilteredView
		/// <summary>
		/// GET operation for the MainFilteredView view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult MainFilteredView(String filter)
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Announcements"); // UI Feature
            // With a null or empty filter, the title is the header followed by ": " and nothing
            // else, for example "Announcements Subset View: " with the default resource text.
            ViewBag.Title = ViewBag.Header + ": " + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();
            // This action reuses the MainView view. Only the header, the title and ViewBag.Filter
            // differ from the MainView action.
            return View("MainView");
        }
		#endregion
		
		#region SelectView
		/// <summary>
		/// GET operation for the SelectView view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult SelectView(String filter)
        {
            CallContext callContext = InitCallContext();

			
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "Announcements"); // UI Feature
            ViewBag.Title = ViewBag.Header + ": " + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();
            return View();
        }
		#endregion
				
		
		#region EditView
		/// <summary>
		/// GET operation for the EditView view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult EditView()
        {
            CallContext callContext = InitCallContext();

            
            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "Announcements"); // UI Feature
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.Context = callContext.ToJson();
            return View();
        }
		#endregion
		#region EditFilteredView

		/// <summary>
		/// GET operation for the EditFilteredView view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult EditFilteredView(String filter)
        {
            CallContext callContext = InitCallContext();
            
			
            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "Announcements"); // UI Feature
            ViewBag.Title = ViewBag.Header + ": " + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();
            // This action reuses the EditView view. Only the header, the title and ViewBag.Filter
            // differ from the EditView action.
            return View("EditView");
        }

		#endregion
		#region EntityView
		/// <summary>
		/// GET operation for the EntityView view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult EntityView()
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Announcement"); // UI Feature
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.Context = callContext.ToJson();
            return View();
        }
		#endregion
		#region NewEntity
		/// <summary>
		/// GET operation for the NewEntity view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult NewEntity()
        {
            CallContext callContext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "Announcement"); // UI Feature
            
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.Context = callContext.ToJson();
            return View();
        }

		#endregion
		#region LoadEntityView

		/// <summary>
		/// GET operation for the LoadEntityView view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult LoadEntityView(String ID)
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "Announcement"); // UI Feature
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.ID = ID;
            ViewBag.Context = callContext.ToJson();
            return View();
        }

		#endregion
		
		#region UpdateFileDescription
		/// <summary>
		/// GET operation for the UpdateFileDescription view for the Announcement.
		/// </summary>		
        public System.Web.Mvc.ActionResult UpdateFileDescription()
        {
            // Request.Params can supply the ID from the query string or a form field. It is null
            // when neither has it.
            string id = Request.Params["ID"];
            
            ViewBag.ID = id;
            
            ViewBag.Title = (Resources.ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data"));
            
            ViewBag.Header = ViewBag.Title;
			
			// When no file is uploaded, the action only renders the upload view and the
			// description is left unchanged.
			if ((Request.Files != null) && (Request.Files.Count > 0))
			{
				// Only the first uploaded file is used. Its content type must start with "text",
				// or the action throws before any repository work begins.
				if(!(Request.Files[0].ContentType.StartsWith("text"))) throw new Exception("content mismatch!");
				
				CallContext callContext = InitCallContext();
				// datastore is read only once here, because each read gives a fresh repository and
				// the operation context set on the next line applies only to this instance.
				MembershipPlusRepoBase repo = datastore;
   				repo.InitOperationContext(callContext);
   				AnnouncementRepoBase AnnouncementRepo = repo.CreateAnnouncementRepo();
   				
				Stream stream = Request.Files[0].InputStream;
				int length = Request.Files[0].ContentLength;
				byte[] bytes = new byte[length];
				  
				stream.Read(bytes, 0, length);
				// The uploaded bytes are decoded as UTF-8 and stored as the description of the
				// announcement whose ID came from the request.
				AnnouncementRepo.RepoUpdateEntityDescription(callContext,id, System.Text.Encoding.UTF8.GetString(bytes));
			}
			
			
			
            return View();
        }

		#endregion
		
    }
    
}
