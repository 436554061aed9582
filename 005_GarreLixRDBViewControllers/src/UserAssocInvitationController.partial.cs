using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Text;

using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;

#region MembershipPlus.View Controllers Business Logic

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// Represents the controller for managing the  entity.
    /// </summary>
    public class UserAssocInvitationController : MembershipPlusBaseController
    {
        #region Data and Types

        #region UserAssocInvitationController Implementation

        /// <summary>
        /// Gets a MembershipPlus data store initialized for the current controller
        /// for the execution of the current request.
        /// </summary>
        /// <remarks>
        /// A data store is bound to the current controller and the current request
        /// ensuring both the atomicity of the requested operation as well as
        /// isolation among data stores. Consequently, this property serves to get
        /// a distinct data store each time it is called. A great deal of caution
        /// should be asserted to confirm that objects retrieved from different 
        /// data stores properties are not operated upon and the garbage collector
        /// of the underlying platform is relied upon to automatically release
        /// resources when they are no longer used.
        /// </remarks>
        public MembershipPlusRepoBase datastore
        {
            get
            {
                lock (this)
                {
                    // Each read of this property creates a new repository. The lock only keeps
                    // concurrent creations on this controller instance from overlapping; it does
                    // not guard later use of the returned repository.
                    return MembershipPlusServiceImpl.RepoFamily.CreateNewRepo(); 
                }
            }
        }
        #endregion

        #endregion

        #region Data and Types

        #region MainView

        /// ----------------------------------------------------------------------
        /// <summary>
        /// Default Index View for the UserAssocInvitation entity
        /// </summary>
        /// ----------------------------------------------------------------------
        public ActionResult MainView()
        {
            // The call context is set up before the view data because it is serialized to JSON and
            // handed to the client view.
            CallContext callcontext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", @"{0} View"), @"UserAssocInvitations");
            // Header and title share the same text on this page.
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callcontext.ToJson();

            return View();
        }

        #endregion MainView

        #region QueryComposer

        /// ----------------------------------------------------------------------
        /// <summary>
        /// Default Query Composer View for the UserAssocInvitation entity
        /// </summary>
        /// ----------------------------------------------------------------------
        public ActionResult QueryComposer()
        {
            CallContext callcontext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", @"{0} View"), @"UserAssocInvitations");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callcontext.ToJson();

            return View();
        }

        #endregion QueryComposer

        #region MainFilteredView

        /// ----------------------------------------------------------------------
        /// <summary>
        /// Default Index Filtered View for the UserAssocInvitation entity
        /// </summary>
        /// ----------------------------------------------------------------------
        public ActionResult MainFilteredView(string filter)
        {
            CallContext callcontext = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", @"{0} Subset View"), @"UserAssocInvitations");
            // The filter is appended in parentheses only when it is non-empty. For example, the
            // filter "x" gives the header followed by "(x)", while null or "" leaves the title
            // equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            // The raw filter is passed to the view separately, so it does not have to be parsed
            // back out of the title.
            ViewBag.Filter = filter;
            ViewBag.Context = callcontext.ToJson();

            // This reuses the MainView template. ViewBag.Filter is what makes it show the subset
            // instead of the full list.
            return View("MainView");
        }

        #endregion MainFilteredView

        #region SelectView

        /// ----------------------------------------------------------------------
        /// <summary>
        /// Default Select View for the UserAssocInvitation entity
        /// </summary>
        /// ----------------------------------------------------------------------
        public ActionResult SelectView(string filter)
        {
            CallContext callcontext = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", @"{0} Subset View"), @"UserAssocInvitations");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callcontext.ToJson();

            return View();
        }

        #endregion SelectView

        #region EditView

        /// ----------------------------------------------------------------------
        /// <summary>
        /// Default Edit/Delete View for the UserAssocInvitation entity
        /// </summary>
        /// ----------------------------------------------------------------------
        public ActionResult EditView()
        {
            CallContext callcontext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", @"{0} Operations"), @"UserAssocInvitations");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callcontext.ToJson();

            return View();
        }

        #endregion EditView

        #region EditFilteredView

        /// ----------------------------------------------------------------------
        /// <summary>
        /// Default Edit/Delete Filtered View for the UserAssocInvitation entity
        /// </summary>
        /// ----------------------------------------------------------------------
        public ActionResult EditFilteredView(string filter)
        {
            CallContext callcontext = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", @"{0} Subset Operations"), @"UserAssocInvitations");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callcontext.ToJson();

            // This reuses the EditView template, narrowed by ViewBag.Filter.
            return View("EditView");
        }

        #endregion EditFilteredView

        #region EntityView

        /// ----------------------------------------------------------------------
        /// <summary>
        /// Single UserAssocInvitation detailed record view
        /// </summary>
        /// ----------------------------------------------------------------------
        public ActionResult EntityView()
        {
            CallContext callcontext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", @"{0} View"), @"UserAssocInvitation");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callcontext.ToJson();

            return View();
        }

        #endregion EntityView

        #region NewEntity

        /// ----------------------------------------------------------------------
        /// <summary>
        /// New UserAssocInvitation view
        /// </summary>
        /// ----------------------------------------------------------------------
        public ActionResult NewEntity()
        {
            CallContext callcontext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", @"Create a new {0}"), @"UserAssocInvitation");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callcontext.ToJson();

            return View();
        }
        #endregion NewEntity

        #region LoadEntityView

        /// ----------------------------------------------------------------------
        /// <summary>
        /// Load view for the UserAssocInvitation entity
        /// </summary>
        /// ----------------------------------------------------------------------
        public ActionResult LoadEntityView(
            string FromUserID, string ToUserID
            )
        {
            CallContext callcontext = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", @"{0} View"), @"UserAssocInvitation");
            ViewBag.Header = ViewBag.Title;
            // Both ids pass through unchecked. Model binding leaves a string null when it is
            // missing from the request.
            ViewBag.FromUserID = FromUserID;
            ViewBag.ToUserID = ToUserID;
            ViewBag.Context = callcontext.ToJson();

            return View();
        }

        #endregion LoadEntityView

        #region UpdateFileInvitationMessage

        /// ----------------------------------------------------------------------
        /// <summary>
        /// Load view for the UserAssocInvitation.InvitationMessage property
        /// </summary>
        /// <example>return RedirectToAction("UpdateFileInvitationMessage", new { 
        ///     FromUserID = uuidFromUserID.ToString(), 
        ///     ToUserID = uuidToUserID.ToString()                 });
        /// </example>
        /// ----------------------------------------------------------------------
        public ActionResult UpdateFileInvitationMessage()
        {
            // Will be substituted from the ViewBag in all urls in the view /jso/
            ViewBag.FromUserID = HttpContext.Request.Params["FromUserID"];
            // Will be substituted from the ViewBag in all urls in the view /jso/
            ViewBag.ToUserID = HttpContext.Request.Params["ToUserID"];
            // Title for both the browser's landing page as well 
            // as the header to appear at the top of the client page.
            ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", @"Upload file data");
            // Header to appear at the top of the client page.
            ViewBag.Header = ViewBag.Title;

            #region File

            // Only the first uploaded file is read; any further files are ignored. When no file is
            // posted, the page renders with the ids and title and nothing is stored, so the same
            // action serves both the form and the upload.
            if (HttpContext.Request.Files != null && HttpContext.Request.Files.Count > 0)
            {
                CallContext callcontext = InitCallContext();

                // The property is read once and the result kept in a local. Each read creates a
                // new repository, and the context set on the next line must belong to the same
                // instance that the entity repository is created from.
                MembershipPlusRepoBase datastore = this.datastore;
                // This must run before CreateUserAssocInvitationRepo so that the entity repository
                // and the update work under this request's call context.
                datastore.InitOperationContext(callcontext);
                UserAssocInvitationRepoBase dataobj = datastore.CreateUserAssocInvitationRepo();

                // Upload files
                var fileRef = HttpContext.Request.Files[0].InputStream;
                // ContentLength sizes the buffer exactly. For example, a 512-byte upload gives a
                // 512-element array.
                var inData = HttpContext.Request.Files[0].ContentLength;
                var FileByteArray = new byte[inData];

                // Read the input file stream into an array
                fileRef.Read(FileByteArray, 0, inData);

                // A replace over any previous content
                // Use this version if you know that the file is UTF8-encoded
                dataobj.RepoUpdateEntityInvitationMessage(callcontext,
                    ViewBag.FromUserID,
                    ViewBag.ToUserID, 
                    Encoding.UTF8.GetString(FileByteArray));
            }

            #endregion File

            // The view is returned whether or not an upload took place. The ids placed in the
            // ViewBag above are available to it either way.
            return View();
        }
        #endregion UpdateFileInvitationMessage

        #endregion Data and Types

        #region Operations
        #endregion Operations

    }
}

#endregion MembershipPlus.View Controllers Business Logic
