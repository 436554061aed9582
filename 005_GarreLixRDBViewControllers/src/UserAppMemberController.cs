/*
 * Serves the MVC pages for user-application membership records, and handles upload and download of
 * a member's comment text and icon image. Most GET actions build a call context and put a title, a
 * header, an optional filter and the serialized context into the ViewBag, then render a view. The
 * file actions work in a fixed order: take one datastore instance, initialize it with the call
 * context, create a member repository from it, then read or write by the ApplicationID and UserID
 * pair. The icon download also answers conditional requests, using the icon's last-modified time
 * and an MD5 tag of its bytes.
 */
#pragma warning disable 0108
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Security.Cryptography;
using System.IO;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;

namespace GarreLix.RDB.View.Controllers
{
    public partial class UserAppMemberController : MembershipPlusBaseController
    {

        /// <summary>
        /// Each read of this property creates a new repository family under a lock on the
        /// controller. Callers copy it into a local once, because reading it twice would give two
        /// objects, and only the first would have been initialized.
        /// </summary>
        public MembershipPlusRepoBase datastore
        {
            get { lock (this) return MembershipPlusServiceImpl.RepoFamily.CreateNewRepo(); }
        }

// GENERATOR BEGIN
        // GET: /Wildcard/UserAppMembers/MainView
        public ActionResult MainView()
        {
            var context = InitCallContext();
            // The entity-set name fills the format's {0} slot, and the header repeats the title.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserAppMembers");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();

            return View();
        }

        // GET: /Wildcard/UserAppMembers/QueryComposer
        public ActionResult QueryComposer()
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserAppMembers");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();

            return View();
        }

        // GET: /Wildcard/UserAppMembers/MainFilteredView
        public ActionResult MainFilteredView(string filter)
        {
            var context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserAppMembers");
            // The filter is added in parentheses only when it is non-empty. For example, filter
            // "x" gives the header followed by "(x)" with no space, while null or "" leaves the
            // header unchanged.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

            // This renders the shared MainView template, not one named after this action, so
            // filtered and unfiltered lists use one layout and differ only by ViewBag.Filter.
            return View("MainView");
        }

        // GET: /Wildcard/UserAppMembers/SelectView
        public ActionResult SelectView(string filter)
        {
            var context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserAppMembers");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

            return View();
        }

        // GET: /Wildcard/UserAppMembers/EditView
        public ActionResult EditView()
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UserAppMembers");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();

            return View();
        }

        // GET: /Wildcard/UserAppMembers/EditFilteredView
        public ActionResult EditFilteredView(string filter)
        {
            var context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UserAppMembers");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();

            // This reuses the EditView template, and ViewBag.Filter marks this as the subset case.
            return View("EditView");
        }

        // GET: /Wildcard/UserAppMembers/EntityView
        public ActionResult EntityView()
        {
            var context = InitCallContext();
            // Single-entity pages use the singular name in the title.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserAppMember");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();

            return View();
        }

// GENERATOR MASTERDETAIL BEGIN

        // GET: /Wildcard/UserAppMembers/NewEntity
        public ActionResult NewEntity()
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UserAppMember");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();

            return View();
        }

        // GET: /Wildcard/UserAppMembers/LoadEntityView/{ApplicationID}/{UserID}
        public ActionResult LoadEntityView(string ApplicationID, string UserID)
        {
            var context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserAppMember");
            ViewBag.Header = ViewBag.Title;
            // The key pair is handed to the view so it can load that one member.
            ViewBag.ApplicationID = ApplicationID;
            ViewBag.UserID = UserID;
            ViewBag.Context = context.ToJson();

            return View();
        }

        // POST: /Wildcard/UserAppMembers/UpdateFileComment
        [HttpPost, ValidateInput(false)]
        public ActionResult UpdateFileComment()
        {
    	    var ApplicationID = Request.Params["ApplicationID"];
            ViewBag.ApplicationID = ApplicationID;
            var UserID = Request.Params["UserID"];
            ViewBag.UserID = UserID;
            ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
            ViewBag.Header = ViewBag.Title;

            // If no file was posted, nothing is stored, but the upload view is still rendered.
            if (Request.Files != null && Request.Files.Count > 0)
            {
                var context = InitCallContext();
                MembershipPlusRepoBase datastore = this.datastore;
                // The same local instance must be initialized before it creates the member
                // repository, so that the repository works under this call context.
                datastore.InitOperationContext(context);
                UserAppMemberRepoBase repo = datastore.CreateUserAppMemberRepo();
                using (var s = Request.Files[0].InputStream)
                {
                    int contentLength = Request.Files[0].ContentLength;
                    // The buffer is sized from the declared upload length, and one Read call fills
                    // it.
                    byte[] bytes = new byte[contentLength];
                    s.Read(bytes, 0, contentLength);
                    // The uploaded bytes are decoded as UTF-8 and saved as the comment of the
                    // member with this key pair.
                    repo.RepoUpdateEntityComment(context, ApplicationID, UserID, Encoding.UTF8.GetString(bytes));
                }
            }

            return View();
        }

        
        // GET: /Wildcard/UserAppMembers/LoadIconImg/{ApplicationID}/{UserID}
        public ActionResult LoadIconImg(string ApplicationID, string UserID, string contentType)
        {
            var context = InitCallContext();
            MembershipPlusRepoBase datastore = this.datastore;
            datastore.InitOperationContext(context);
            UserAppMemberRepoBase repo = datastore.CreateUserAppMemberRepo();
            // Item1 holds the image bytes and Item2 is a success flag, and both are checked below.
            var RepoLoadEntityIconImgResult = repo.RepoLoadEntityIconImg(context, ApplicationID, UserID);

            if (RepoLoadEntityIconImgResult.Item2 && RepoLoadEntityIconImgResult.Item1 != null)
            {
                // The entity is loaded only for its IconLastModified value, which drives the cache
                // headers.
                UserAppMember entity = repo.RepoLookupByKey(context, ApplicationID, UserID);
                MD5 md5Hash = new MD5CryptoServiceProvider();
                // The tag is the Base64 MD5 of the image bytes, so any change in the content gives
                // a new tag.
                var entityTag = Convert.ToBase64String(md5Hash.ComputeHash(RepoLoadEntityIconImgResult.Item1));
                int statusCode;
                string statusDescription;
                // This decides from the last-modified time and the tag whether the client's copy
                // is still current. It also supplies the status code and description to send if it
                // is.
                bool notChanged = CheckClientCache(entity.IconLastModified, entityTag, out statusCode, out statusDescription);
                // Cache headers are set before the branch, so a not-modified reply carries them as
                // well as a full one.
                SetClientCacheHeader(entity.IconLastModified, entityTag, System.Web.HttpCacheability.Public, true);

                if (notChanged)
                {
                    Response.StatusCode = statusCode;
                    Response.StatusDescription = statusDescription;
                    // A current client copy gets an empty body with the status chosen above.
                    return Content("");
                }
                else
                {
                    // The caller's contentType is kept only if it starts with "image/" and does
                    // not contain "svg". For example, "image/png" is kept, while "image/svg+xml",
                    // "text/plain" or a missing value become "application/octet-stream".
                    if (string.IsNullOrEmpty(contentType) || !contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase) || contentType.IndexOf("svg", StringComparison.OrdinalIgnoreCase) >= 0) contentType = "application/octet-stream";
                    return File(RepoLoadEntityIconImgResult.Item1, contentType);
                }
            }
            else return new HttpStatusCodeResult(404, "Not Found");
        }

        // POST: /Wildcard/UserAppMembers/UpdateFileIconImg
        [HttpPost, ValidateInput(false)]
        public ActionResult UpdateFileIconImg()
        {
    	    var ApplicationID = Request.Params["ApplicationID"];
            ViewBag.ApplicationID = ApplicationID;
            var UserID = Request.Params["UserID"];
            ViewBag.UserID = UserID;
            ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
            ViewBag.Header = ViewBag.Title;

            if (Request.Files != null && Request.Files.Count > 0)
            {
                // Uploads whose declared content type does not start with "image" are rejected
                // with an exception before any repository work.
                if (!Request.Files[0].ContentType.StartsWith("image")) throw new Exception("content mismatch!");
                var iconImageContentType = Request.Files[0].ContentType;
                DateTime? iconImageLastModified = null;  
                // IconLastModified is an optional form field. When it is absent the value stays
                // null, and when it is present DateTime.Parse throws on text it cannot read.
                if (Request.Form.AllKeys.Contains("IconLastModified")) iconImageLastModified = DateTime.Parse(Request.Form["IconLastModified"]);
                var context = InitCallContext();
                MembershipPlusRepoBase datastore = this.datastore;
                datastore.InitOperationContext(context);
                UserAppMemberRepoBase repo = datastore.CreateUserAppMemberRepo();
                using (var s = Request.Files[0].InputStream)
                {
                    int contentLength = Request.Files[0].ContentLength;
                    byte[] bytes = new byte[contentLength];
                    s.Read(bytes, 0, contentLength);
                    // The bytes are stored together with the declared content type and the
                    // optional timestamp for this key pair.
                    repo.RepoUpdateEntityIconImg(context, ApplicationID, UserID, iconImageLastModified, iconImageContentType, bytes);
                }
            }

            // The upload view is rendered whether or not a file was stored.
            return View();
        }
// GENERATOR MASTERDETAIL END

// GENERATOR END
    }
}
