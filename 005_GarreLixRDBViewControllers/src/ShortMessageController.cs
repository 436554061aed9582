/*
 * Serves the pages and binary message data for ShortMessage entities. Most actions only call
 * InitCallContext, put a localized title and header into ViewBag, and pass the context to the view
 * as JSON for the page to use. LoadMsgData and UpdateFileMsgData are the only actions that touch
 * stored data. Each gets a fresh repository from datastore and attaches the call context to it
 * before deriving the ShortMessage sub-repository. LoadMsgData returns the stored bytes with an
 * MD5-based ETag, and UpdateFileMsgData writes the first uploaded file's bytes to the entity with
 * the given ID.
 */
#pragma warning disable 1591

namespace GarreLix.RDB.View.Controllers
{
    using System;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Security;
    using System.Web.UI;
    using System.Net;
    using GarreLix.RDB.Data.MembershipPlus;
    using GarreLix.RDB.View.Resources;
    
    public class ShortMessageController : MembershipPlusBaseController
    {
        
        /// <summary>
        /// Every read of this property builds a new repository, and the lock on the controller
        /// instance serializes that creation. Callers keep the result in a local so the context set
        /// on it stays with the instance they go on to use.
        /// </summary>
        public GarreLix.RDB.Data.MembershipPlus.MembershipPlusRepoBase datastore { 
            get 
            {
                lock (this)
                {
                    return GarreLix.RDB.Data.MembershipPlus.MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
                }
            }
        }
        
        public System.Web.Mvc.ActionResult MainView()
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext _context;
            _context = InitCallContext();
            
            // The resource string supplies the format, and the literal is the fallback. With the
            // fallback this yields "ShortMessages View".
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessages");
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.Context = _context.ToJson();
            return View();
        }
        
        public System.Web.Mvc.ActionResult QueryComposer()
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext _context;
            _context = InitCallContext();
            
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessages");
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.Context = _context.ToJson();
            return View();
        }
        
        public System.Web.Mvc.ActionResult MainFilteredView(string filter)
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext _context;
            _context = InitCallContext();
            
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "ShortMessages");
            // The filter is appended in parentheses with no space only when it is non-empty. For
            // example, filter "x" gives "ShortMessages Subset View(x)" with the fallback format,
            // while a null or empty filter leaves Title equal to Header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            
            ViewBag.Filter = filter;
            ViewBag.Context = _context.ToJson();
            // This reuses the MainView template, and ViewBag.Filter is what tells the filtered
            // case apart.
            return View("MainView");
        }
        
        public System.Web.Mvc.ActionResult SelectView(string filter)
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext _context;
            _context = InitCallContext();
            
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "ShortMessages");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            
            ViewBag.Filter = filter;
            ViewBag.Context = _context.ToJson();
            return View();
        }
        
        public System.Web.Mvc.ActionResult EditView()
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext _context;
            _context = InitCallContext();
            
            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "ShortMessages");
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.Context = _context.ToJson();
            return View();
        }
        
        public System.Web.Mvc.ActionResult EditFilteredView(string filter)
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext _context;
            _context = InitCallContext();
            
            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "ShortMessages");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            
            ViewBag.Filter = filter;
            ViewBag.Context = _context.ToJson();
            // This reuses the EditView template with ViewBag.Filter set, in the same way
            // MainFilteredView reuses MainView.
            return View("EditView");
        }
        
        public System.Web.Mvc.ActionResult EntityView()
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext _context;
            _context = InitCallContext();
            
            // This uses the singular entity name, because this page shows a single record.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessage");
            ViewBag.Header = ViewBag.Title;
            
            ViewBag.Context = _context.ToJson();
            return View();
        }
        
        public System.Web.Mvc.ActionResult NewEntity()
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext _context;
            _context = InitCallContext();
            
            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "ShortMessage");
            
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = _context.ToJson();
            return View();
        }
        
        public System.Web.Mvc.ActionResult LoadEntityView(string ID)
        {
            GarreLix.RDB.Data.MembershipPlus.CallContext _context;
            _context = InitCallContext();
            
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessage");
            ViewBag.Header = ViewBag.Title;
            
            // The ID goes to the view exactly as received from the request, without any check
            // here.
            ViewBag.ID = ID;
            ViewBag.Context = _context.ToJson();
            return View();
        }
        
        public System.Web.Mvc.ActionResult LoadMsgData(string ID)
        {
            CallContext _context;
            _context = InitCallContext();
            
            MembershipPlusRepoBase _db = datastore;
            // The call context is attached to the repository before the ShortMessage
            // sub-repository is derived from it.
            _db.InitOperationContext(_context);
            ShortMessageRepoBase _dbsub = _db.CreateShortMessageRepo();
            var result = _dbsub.RepoLoadEntityMsgData(_context, ID);
            
            // Item2 is the success flag and Item1 the bytes. A failed load or null data ends in a
            // 404 before any hashing is done.
            if(!result.Item2 || result.Item1 == null)
                return new HttpStatusCodeResult((int)HttpStatusCode.NotFound, "Not Found");
            
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            
            // The 16-byte MD5 digest encodes to a 24-character Base64 ETag. Identical stored bytes
            // therefore always give the same ETag.
            string etag = Convert.ToBase64String(md5.ComputeHash(result.Item1) );
            
            int statusCode;
            string statusDescription;
            // When CheckClientCache accepts the client's cached copy, it supplies the status to
            // send, and the body stays empty instead of resending the bytes.
            if(CheckClientCache(null, etag, out statusCode, out statusDescription))
            {
                SetClientCacheHeader(null, etag, HttpCacheability.Public, true);
                Response.StatusCode = statusCode;
                Response.StatusDescription = statusDescription;
                return Content("");
            }
            
            // Both return paths set the same public cache header with the ETag, so a later request
            // can be answered through the cache check.
            SetClientCacheHeader(null, etag, HttpCacheability.Public, true);
            return File(result.Item1, "application/octet-stream");
        }
        
        public System.Web.Mvc.ActionResult UpdateFileMsgData()
        {
            // Request.Params merges query string, form, cookie and server variables, so the ID can
            // arrive by either GET or POST.
            System.String id = Request.Params["ID"];
            
            ViewBag.ID = id;
            
            ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
            ViewBag.Header = ViewBag.Title;
            
            // With no uploaded file, the action only renders the upload view for the given ID.
            if ( Request.Files != null && Request.Files.Count > 0 )
            {
                  CallContext _context;
                  _context = InitCallContext();
                  
                  MembershipPlusRepoBase _db = datastore;
                  _db.InitOperationContext(_context);
                  ShortMessageRepoBase _dbsub = _db.CreateShortMessageRepo();
                  var datastream = Request.Files[0].InputStream;
                  var DataLength = Request.Files[0].ContentLength;
                  // The buffer is sized from the declared upload length. A 1024-byte file gives a
                  // 1024-byte array, and only the first file in the request is read.
                  var data = new Byte[DataLength];
                  datastream.Read(data, 0, DataLength);
                  
                  // The bytes replace the message data of the entity identified by the ID taken
                  // from the request.
                  _dbsub.RepoUpdateEntityMsgData(_context, id, data);
            }
            
            return View();
        }
    }
}
