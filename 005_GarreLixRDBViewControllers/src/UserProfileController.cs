/*
 * Serves the MVC pages and file transfers for UserProfile records. Each page action builds a call
 * context, sets the ViewBag title, header and optional filter, puts the context in as JSON, and
 * renders a view. The file actions first call InitCallContext. They then read datastore once into
 * a local, pass the context to its InitOperationContext, and only then create the UserProfile
 * repository. Through that repository they read a stored byte value or replace a byte or text
 * value for one record ID.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Security.Cryptography;
using System.Data;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.View.Controllers
{
    #region UserProfileController Class

    /// <summary>
    /// Controller for UserProfile screens; the context setup and the client cache checks come from
    /// MembershipPlusBaseController.
    /// </summary>
    public class UserProfileController : MembershipPlusBaseController
    {

        #region Class Properties / Methods

        /// <summary>
        /// Each read builds a new repository family through CreateNewRepo, so two reads give two
        /// instances. Callers keep one read in a local so that InitOperationContext and
        /// CreateUserProfileRepo act on the same instance. The lock only stops overlapping creation
        /// through this controller object.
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

        #endregion

        #region UI Views


        /// <summary>
        /// Main View (as index.html)
        /// </summary>
        public ActionResult MainView()
        {
            var callContext = InitCallContext();
            // The format comes from a resource keyed by an identifier, with "{0} View" used when
            // nothing is found. With that fallback the title is "UserProfiles View".
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserProfiles");
            ViewBag.Header = ViewBag.Title;
            // The call context goes to the page as JSON, so the view's client code can send it
            // back with its data requests.
            ViewBag.Context = callContext.ToJson();
            return View();
        }

        /// <summary>
        /// Query Composer View
        /// </summary>
        public ActionResult QueryComposer()
        {
            var callContext = InitCallContext();
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserProfiles");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();
            return View();
        }

        /// <summary>
        /// Main View by Query
        /// </summary>
        public ActionResult MainFilteredView(string filter)
        {
            var callContext = InitCallContext();
            ViewBag.Header = string.Format(Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserProfiles");
            // A non-empty filter is added in parentheses straight after the header, with no space.
            // With the fallback format and filter "x", the title is "UserProfiles Subset View(x)";
            // a null or empty filter leaves only the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();
            // Uses the MainView template; the difference from MainView is the ViewBag.Filter value
            // set above.
            return View("MainView");
        }

        /// <summary>
        /// Select View
        /// </summary>
        public ActionResult SelectView(string filter)
        {
            var callContext = InitCallContext();
            ViewBag.Header = string.Format(Resources.ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "UserProfiles");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();
            // Renders its own SelectView template with the same header, title and filter rules as
            // MainFilteredView.
            return View();
        }

        /// <summary>
        /// Edit View
        /// </summary>
        public ActionResult EditView()
        {
            var callContext = InitCallContext();
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "UserProfiles");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();
            return View();
        }

        /// <summary>
        /// Edit View by Query
        /// </summary>
        public ActionResult EditFilteredView(string filter)
        {
            var callContext = InitCallContext();
            ViewBag.Header = string.Format(Resources.ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "UserProfiles");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = callContext.ToJson();
            // Uses the EditView template, narrowed by ViewBag.Filter.
            return View("EditView");
        }

        /// <summary>
        /// View of Current Entity
        /// </summary>
        public ActionResult EntityView()
        {
            var callContext = InitCallContext();
            // Uses the singular entity name, since this page shows one record rather than the set.
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserProfile");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();
            return View();
        }

        /// <summary>
        /// New Entity View
        /// </summary>
        public ActionResult NewEntity()
        {
            var callContext = InitCallContext();
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "UserProfile");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = callContext.ToJson();
            return View();
        }

        /// <summary>
        /// Load Entity View
        /// </summary>
        public ActionResult LoadEntityView(long ID)
        {
            var callContext = InitCallContext();
            ViewBag.Title = string.Format(Resources.ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "UserProfile");
            ViewBag.Header = ViewBag.Title;
            // Only the ID goes to the view; the record itself is not loaded here.
            ViewBag.ID = ID;
            ViewBag.Context = callContext.ToJson();
            return View();
        }

        #endregion

        #region Additional File Operations

        /// <summary>
        /// Export Binary Property as File
        /// </summary>
        public ActionResult LoadBinaryValue(long ID)
        {
            // Gets the record's stored bytes and answers with them as a download, with 304-style
            // cache handling or a 404.
            var callContext = InitCallContext();
            var svc = datastore;
            svc.InitOperationContext(callContext);
            var repo = svc.CreateUserProfileRepo();
            // Try to load entity
            var byteValuePair = repo.RepoLoadEntityBinaryValue(callContext, ID);
            // Check if required value is found and exists
            if (byteValuePair.Item2 == true && byteValuePair.Item1 != null) {
                // The MD5 hash of the bytes, as Base64, acts as the content validator. The same
                // bytes always give the same string, so a client with a cached copy can be told
                // nothing changed.
                MD5 md5 = new MD5CryptoServiceProvider();
                string storedMd5 = Convert.ToBase64String(md5.ComputeHash(byteValuePair.Item1));
                int responseStatus;
                string responseString;
                // CheckClientCache compares the client's cached validator with storedMd5. It
                // returns whether the copy is still current and gives back the status code and
                // text to send.
                bool resourceNotModified = CheckClientCache(null, storedMd5, out responseStatus, out responseString);
                // Setup caching context
                SetClientCacheHeader(null, storedMd5, HttpCacheability.Public, true);
                // If data are not modified, return 304 as is
                if (resourceNotModified) {
                 // Set return back to client additional info
                 Response.StatusCode = responseStatus;
                 // The code and text come from CheckClientCache rather than being fixed here.
                 Response.StatusDescription = responseString;
                 // No body is sent when the client's copy still matches; the cache headers set
                 // above stay on the response.
                 return Content("");
                }
                // Send file back to client
                return File(byteValuePair.Item1, "application/octet-stream");
            }
            else {
             // Reached when the lookup reports no value or the bytes are null.
             return new HttpStatusCodeResult(404, "Not Found");
            }
        }

        /// <summary>
        /// Enable to upload and update the value of file value property
        /// </summary>
        public ActionResult UpdateFileBinaryValue()
        {
            // Get criteria for current entity
            var ID = long.Parse(Request.Params["ID"]);
            // long.Parse throws if the ID parameter is missing or not a whole number, so the
            // action fails before any upload is handled.
            ViewBag.ID = ID;
            ViewBag.Title = Resources.ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
            ViewBag.Header = ViewBag.Title;
            // The data store is touched only when the request carries at least one file; a plain
            // GET just shows the upload form.
            if (!(Request.Files == null || Request.Files.Count <= 0)) {
                var callContext = InitCallContext();
                var svc = datastore;
                svc.InitOperationContext(callContext);
                var repo = svc.CreateUserProfileRepo();
                // Only the first uploaded file is used; any others are ignored.
                var inputStream = Request.Files[0].InputStream;
                var oContentLength = Request.Files[0].ContentLength;
                var byteContent = new byte[oContentLength];
                inputStream.Read(byteContent, 0, oContentLength);
                // The bytes replace the record's binary value as they are, without any decoding.
                repo.RepoUpdateEntityBinaryValue(callContext, ID, byteContent);
            }
            // The same view is returned whether or not a file was stored, with ViewBag.ID filled
            // in either way.
            return View();
        }

        /// <summary>
        /// Enable to upload and update the value of file value property
        /// </summary>
        public ActionResult UpdateFileStringValue()
        {
            // Get criteria for current entity
            var ID = long.Parse(Request.Params["ID"]);
            ViewBag.ID = ID;
            ViewBag.Title = Resources.ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
            ViewBag.Header = ViewBag.Title;
            // Same upload flow as UpdateFileBinaryValue, but the content is stored as text.
            if (!(Request.Files == null || Request.Files.Count <= 0)) {
                var callContext = InitCallContext();
                var svc = datastore;
                svc.InitOperationContext(callContext);
                var repo = svc.CreateUserProfileRepo();
                var inputStream = Request.Files[0].InputStream;
                var oContentLength = Request.Files[0].ContentLength;
                var byteContent = new byte[oContentLength];
                inputStream.Read(byteContent, 0, oContentLength);
                // The bytes are decoded as UTF-8 before storing, so a file in another encoding is
                // stored with its characters changed.
                repo.RepoUpdateEntityStringValue(callContext, ID, Encoding.UTF8.GetString(byteContent));
            }
            // As in the binary upload, the form view is returned whether or not a file was sent.
            return View();
        }
        #endregion

    }

    #endregion

} 
