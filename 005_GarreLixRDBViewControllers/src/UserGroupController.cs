using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;


using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// Serves the UserGroup pages; each action serializes a fresh call context into ViewBag for the
    /// view, and only UpdateFileGroupDescription writes data.
    /// </summary>
    public class UserGroupController : MembershipPlusBaseController
    {
        /// <summary>
        /// Every read of this property creates a new repository, so callers keep the returned
        /// instance rather than reading the property again.
        /// </summary>
        public MembershipPlusRepoBase datastore 
        {
            get 
            {
                MembershipPlusRepoBase repo;

                lock (this)
                {
                    repo = MembershipPlusServiceImpl.RepoFamily.CreateNewRepo(); 
                }

                return repo;
            }
        }

        public ActionResult MainView()
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroups");
            ViewBag.Header = ViewBag.Title;

            // Ensure all objects used in the View are serializable
            // No missing bindings
            ViewBag.Context = callContext.ToJson();

            return(View());
        }




        public ActionResult QueryComposer()
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroups");
            ViewBag.Header = ViewBag.Title;

            // Ensure all objects used in the View are serializable
            // No missing bindings
            ViewBag.Context = callContext.ToJson();

            return(View());
        }



        /**
		 * MainFilteredView method.
		 * Launches the MainView on a subset of the normal gridview contents
		 * @return View object
		 */
		public ActionResult MainFilteredView(string filter)
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserGroups");
            // The filter is appended in parentheses only when non-empty; with the fallback text
            // and filter "x" the title is "UserGroups Subset View(x)".
            ViewBag.Title = ViewBag.Header + ((!String.IsNullOrEmpty(filter)) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;

            // Ensure all objects used in the View are serializable
            // No missing bindings
            ViewBag.Context = callContext.ToJson();
            
			// Reuses the MainView template; ViewBag.Filter is what sets the subset view apart.
			return(View("MainView"));
        }

        /**
		 * SelectView method.
		 * Launches the SelectView on a subset of the normal gridview contents
		 * @return View object
		 */
		public ActionResult SelectView(string filter)
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserGroups");
            ViewBag.Title = ViewBag.Header + ((!String.IsNullOrEmpty(filter)) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;

            // Ensure all objects used in the View are serializable
            // No missing bindings
            ViewBag.Context = callContext.ToJson();

            return(View());
        }



/**
		 * EditView method.
		 * @return View object
		 */
		public ActionResult EditView()
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Title = String.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UserGroups");
            ViewBag.Header = ViewBag.Title;

            // Ensure all objects used in the View are serializable
            // No missing bindings
            ViewBag.Context = callContext.ToJson();

            return(View());
        }

        /**
		 * EditFilteredView method.
		 * Launches the EditView on a subset of the normal gridview contents
		 * @return View object
		 */
		public ActionResult EditFilteredView(string filter)
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Header = String.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UserGroups");
            ViewBag.Title = ViewBag.Header + ((!String.IsNullOrEmpty(filter)) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;

            // Ensure all objects used in the View are serializable
            // No missing bindings
            ViewBag.Context = callContext.ToJson();
            
			// Reuses the EditView template, with ViewBag.Filter carrying the subset.
			return(View("EditView"));
        }



        public ActionResult EntityView()
        {
            CallContext callContext = InitCallContext();
            
            // Single-entity pages use the singular "UserGroup", while list pages use "UserGroups".
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroup");
            ViewBag.Header = ViewBag.Title;

            // Ensure all objects used in the View are serializable
            // No missing bindings
            ViewBag.Context = callContext.ToJson();

            return(View());
        }

        public ActionResult NewEntity()
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Title = String.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UserGroup");
            ViewBag.Header = ViewBag.Title;

            // Ensure all objects used in the View are serializable
            // No missing bindings
            ViewBag.Context = callContext.ToJson();

            return(View());
        }

        public ActionResult LoadEntityView(String ID)
        {
            CallContext callContext = InitCallContext();
            
            ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserGroup");
            ViewBag.Header = ViewBag.Title;
            // The ID is passed to the view as received and is null when the request omits it.
            ViewBag.ID = ID;

            // Ensure all objects used in the View are serializable
            // No missing bindings
            ViewBag.Context = callContext.ToJson();

            return(View());
        }



        /**
		 * Upload new group description data method.
		 * @return View object
		 */
		public ActionResult UpdateFileGroupDescription()
		{
			// POST method expects an argument: ID
			String ID = Request.Params["ID"];

            ViewBag.ID = ID;

            ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data"); 
            ViewBag.Header = ViewBag.Title;

            // Without an uploaded file, the view is still returned with only ID and titles set,
            // and nothing is updated.
            if ((Request.Files != null) && (Request.Files.Count > 0))
            {
                // Only content types beginning with "text" are accepted; anything else throws
                // before any repository is created or updated.
                if(!Request.Files[0].ContentType.StartsWith("text"))
                    throw new Exception("content mismatch!");

                CallContext callContext = InitCallContext();
                MembershipPlusRepoBase repo = datastore;
				// The call context is attached to the repository before the group repository is
				// derived from it.
				repo.InitOperationContext(callContext);
                UserGroupRepoBase localRepo = repo.CreateUserGroupRepo();

	            Stream stream = Request.Files[0].InputStream;
				int streamLength = Request.Files[0].ContentLength;

				// The buffer is sized from the declared ContentLength; a zero-length upload yields
				// an empty description string.
				byte[] buf = new byte[streamLength];
				stream.Read(buf, 0, streamLength);
				// The bytes are decoded as UTF-8 whatever charset the upload declares.
				localRepo.RepoUpdateEntityGroupDescription(
					callContext,
					ID,
					Encoding.UTF8.GetString(buf)
					);
			}

			return(View());
		}
	}
}
