/*
 * Serves the pages for UserDetail entities and handles their description and photo files. Each
 * page action builds a call context, puts a localized title, a header and the context as JSON into
 * the ViewBag, and renders a view. The file actions pair the call context with a fresh repository
 * from datastore, set up with InitOperationContext before the UserDetail repository is made from
 * it. Uploads read the first posted file and store it as text or image bytes. LoadPhoto returns
 * stored photo bytes, or only cache status when the client's copy matches the photo's
 * last-modified time and content hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;


namespace GarreLix.RDB.View.Controllers
{
    public class UserDetailController : MembershipPlusBaseController
    {
        /// <summary>
        /// Each read builds a new repository under a lock on the controller, so callers keep the
        /// instance they got and two reads never share one.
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
            var context = InitCallContext();

			ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserDetails");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
			
			return View();
        }
        
        public ActionResult QueryComposer()
        {
            var context = InitCallContext();

			ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserDetails");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
			
			return View();
        }
		
        public ActionResult MainFilteredView(string filter)
        {
            var context = InitCallContext();
			
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserDetails");
            // The filter shows in the title only, e.g. filter "x" gives "UserDetails Subset
            // View(x)"; a null or empty filter leaves the title equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
			
			// Reuses the MainView view, so that view must handle a set or unset ViewBag.Filter.
			return View("MainView");
        }
        
        public ActionResult SelectView(string filter)
        {
            var context = InitCallContext();
			
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserDetails");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
			
			return View();
        }
        
        public ActionResult EditView()
        {
            var context = InitCallContext();

			ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UserDetails");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
			
			return View();
        }
        
        public ActionResult EditFilteredView(string filter)
        {
            var context = InitCallContext();
			
            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UserDetails");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
			
			// Renders the EditView view with the filter, as MainFilteredView does for MainView.
			return View("EditView");
        }
        
        public ActionResult EntityView()
        {
            var context = InitCallContext();

			// Single-entity pages use the singular name "UserDetail" in titles; list pages use
			// "UserDetails".
			ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserDetail");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
			
			return View();
        }
        
        public ActionResult NewEntity()
        {
            var context = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UserDetail");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
			
			return View();
        }

        public ActionResult LoadEntityView(string ID)
        {
            var context = InitCallContext();

			ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserDetail");
            ViewBag.Header = ViewBag.Title;
            // The ID goes to the view as given; the entity is not looked up here.
            ViewBag.ID = ID;
            ViewBag.Context = context.ToJson();
			
			return View();
        }
        
        public ActionResult UpdateFileDescription()
        {
            var entityId = Request.Params["ID"];
            ViewBag.ID = entityId;

            ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
            ViewBag.Header = ViewBag.Title;

            // With no file posted, the action just shows the upload page.
            if (Request.Files != null && Request.Files.Count > 0)
            {
                // Only the first file is used, and its content type must begin with "text";
                // otherwise the request fails with an exception before any repository is made.
                if(!Request.Files[0].ContentType.StartsWith("text")) throw new Exception("content mismatch!");
                
                var context = InitCallContext();
                var db = datastore;
                db.InitOperationContext(context);

                var userDetailRepo = db.CreateUserDetailRepo();
                Stream stream = Request.Files[0].InputStream;
                int fileLength = Request.Files[0].ContentLength;
                // The buffer is sized from the reported ContentLength.
                byte[] data = new byte[fileLength];

                stream.Read(data, 0, fileLength);

                // The bytes are decoded as UTF-8 and saved as the entity's description.
                userDetailRepo.RepoUpdateEntityDescription(context, entityId, System.Text.Encoding.UTF8.GetString(data));
            }
			
			return View();
        }
                       
        public ActionResult LoadPhoto(string ID, string contentType)
        {
            var context = InitCallContext();

            var db = datastore;
            db.InitOperationContext(context);

            var userDetailRepo = db.CreateUserDetailRepo();

            // Item1 holds the photo bytes and Item2 a flag; both must show a photo for it to be
            // served, or the action falls through to 404.
            var photoBinaryRecord = userDetailRepo.RepoLoadEntityPhoto(context, ID);
            if (photoBinaryRecord.Item2 && photoBinaryRecord.Item1 != null)
            {
                var entity = userDetailRepo.RepoLookupByKey(context, ID);

                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                // A Base64 MD5 hash of the bytes serves as the content signature, so it changes
                // whenever the photo bytes change.
                var md5Signature = Convert.ToBase64String(md5.ComputeHash(photoBinaryRecord.Item1));

                int status;
                string statusDesc;
                // The check uses the entity's PhotoLastModified with that signature and hands back
                // the status code and description to send.
                bool isCurrent = CheckClientCache(entity.PhotoLastModified, md5Signature, out status, out statusDesc);
                // Cache headers go out on both branches, so a client holds the signature and date
                // for its next check.
                SetClientCacheHeader(entity.PhotoLastModified, md5Signature, HttpCacheability.Public, true);
                if (isCurrent)
                {
                    // client has a current copy of the file
                    Response.StatusCode = status;
                    Response.StatusDescription = statusDesc;
                    // When current, the body is empty and only the status from the check is sent.
                    return Content("");	//this will just prevent serving any content
                }
                else
                {
                    // nosniff keeps browsers on the declared type, which PhotoContentType limits.
                    Response.AddHeader("X-Content-Type-Options", "nosniff");
                    return File(photoBinaryRecord.Item1, PhotoContentType(contentType));
                }
            }
            return new HttpStatusCodeResult(404, "Not Found");
        }

        /// <summary>
        /// Takes the content type asked for by the caller, only if it is a non-SVG, non-XML image
        /// type.
        /// </summary>
        private static string PhotoContentType(string contentType)
        {
            // E.g. " image/png " becomes "image/png"; "image/svg+xml", "text/html" or null give
            // "application/octet-stream".
            if (!string.IsNullOrWhiteSpace(contentType) && contentType.Trim().StartsWith("image/", StringComparison.OrdinalIgnoreCase)
                && contentType.IndexOf("svg", StringComparison.OrdinalIgnoreCase) < 0
                && contentType.IndexOf("xml", StringComparison.OrdinalIgnoreCase) < 0)
                return contentType.Trim();
            return "application/octet-stream";
        }

        public ActionResult UpdateFilePhoto()
        {
            var entityId = Request.Params["ID"];
            ViewBag.ID = entityId;

            ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
            ViewBag.Header = ViewBag.Title;

            if (Request.Files != null && Request.Files.Count > 0)
            {
                // The first file's type must begin with "image" or an exception is thrown; that
                // type is stored with the photo.
                if (!Request.Files[0].ContentType.StartsWith("image")) throw new Exception("content mismatch!");
                var contentType = Request.Files[0].ContentType;

                DateTime? lastModified = null;
                // An optional PhotoLastModified form value is parsed with DateTime.Parse, so an
                // unparsable value throws; if absent, null is passed.
                if (Request.Form.AllKeys.Contains("PhotoLastModified")) lastModified = DateTime.Parse(Request.Form["PhotoLastModified"]);

                var context = InitCallContext();
                var db = datastore;
                db.InitOperationContext(context);

                var userDetailRepo = db.CreateUserDetailRepo();
                Stream stream = Request.Files[0].InputStream;
                int fileLength = Request.Files[0].ContentLength;
                byte[] data = new byte[fileLength];

                stream.Read(data, 0, fileLength);

                // Stores the bytes, type and optional date on the entity; LoadPhoto later reads
                // the date as PhotoLastModified for cache checks.
                userDetailRepo.RepoUpdateEntityPhoto(context, entityId, lastModified, contentType, data);
            }

            return View();
        }

    }
}
