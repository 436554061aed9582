/*
 * Serves the pages and the binary message-data endpoints for short message attachments in an
 * ASP.NET MVC site. Each page action builds a call context, puts a localized title, a header and
 * the context as JSON into the ViewBag, and renders a view; the filtered variants reuse the
 * MainView and EditView templates. LoadMsgData and UpdateFileMsgData take a new repository from
 * the datastore property, bind it to the call context, and then read or write an attachment's
 * message bytes by ID. Reads carry an MD5-based ETag so clients can revalidate cached copies.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View;
using GarreLix.RDB.View.Resources;
using GarreLix.RDB.View.Controllers;

namespace GarreLix.RDB.View.Controllers {
   public class ShortMessageAttachmentController : MembershipPlusBaseController {

      /// <summary>
      /// Each read creates a new repository rather than returning a shared one, so callers take it
      /// once into a local, as LoadMsgData and UpdateFileMsgData do.
      /// </summary>
      public MembershipPlusRepoBase datastore {
         get { lock (this) { return MembershipPlusServiceImpl.RepoFamily.CreateNewRepo(); } }
      }

      public ActionResult MainView() {
         CallContext ctx = InitCallContext();
         this.ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageAttachments");
         this.ViewBag.Header = this.ViewBag.Title;
         this.ViewBag.Context = ctx.ToJson();
         return View();
      }

      public ActionResult QueryComposer() {
         CallContext ctx = InitCallContext();
         this.ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageAttachments");
         this.ViewBag.Header = this.ViewBag.Title;
         this.ViewBag.Context = ctx.ToJson();
         return View();
      }

      public ActionResult MainFilteredView(string filter) {
         CallContext ctx = InitCallContext();
         this.ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "ShortMessageAttachments");
         // The filter is added in parentheses only when it is non-empty; with the default format
         // string, filter "abc" gives "ShortMessageAttachments Subset View(abc)".
         this.ViewBag.Title = this.ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
         this.ViewBag.Filter = filter;
         this.ViewBag.Context = ctx.ToJson();
         // The MainView template is rendered here, and it also receives ViewBag.Filter.
         return View("MainView");
      }

      public ActionResult SelectView(string filter) {
         CallContext ctx = InitCallContext();
         this.ViewBag.Header = String.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "ShortMessageAttachments");
         this.ViewBag.Title = this.ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
         this.ViewBag.Filter = filter;
         this.ViewBag.Context = ctx.ToJson();
         return View();
      }

      public ActionResult EditView() {
         CallContext ctx = InitCallContext();
         this.ViewBag.Title = String.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "ShortMessageAttachments");
         this.ViewBag.Header = this.ViewBag.Title;
         this.ViewBag.Context = ctx.ToJson();
         return View();
      }

      public ActionResult EditFilteredView(string filter) {
         CallContext ctx = InitCallContext();
         this.ViewBag.Header = String.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "ShortMessageAttachments");
         this.ViewBag.Title = this.ViewBag.Header + (!String.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
         this.ViewBag.Filter = filter;
         this.ViewBag.Context = ctx.ToJson();
         // The EditView template is rendered here, and it also receives ViewBag.Filter.
         return View("EditView");
      }

      public ActionResult EntityView() {
         CallContext ctx = InitCallContext();
         this.ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageAttachment");
         this.ViewBag.Header = this.ViewBag.Title;
         this.ViewBag.Context = ctx.ToJson();
         return View();
      }

      public ActionResult NewEntity() {
         CallContext ctx = InitCallContext();
         this.ViewBag.Title = String.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "ShortMessageAttachment");
         this.ViewBag.Header = this.ViewBag.Title;
         this.ViewBag.Context = ctx.ToJson();
         return View();
      }

      public ActionResult LoadEntityView(string ID) {
         CallContext ctx = InitCallContext();
         this.ViewBag.Title = String.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageAttachment");
         this.ViewBag.Header = this.ViewBag.Title;
         // The ID is only handed to the view; this action loads no entity data.
         this.ViewBag.ID = ID;
         this.ViewBag.Context = ctx.ToJson();
         return View();
      }

      public ActionResult LoadMsgData(string ID) {
         CallContext ctx = InitCallContext();
         MembershipPlusRepoBase datastore = this.datastore;
         // The repository is bound to the call context before the attachment repository is created
         // from it.
         datastore.InitOperationContext(ctx);
         ShortMessageAttachmentRepoBase crepo = datastore.CreateShortMessageAttachmentRepo();
         Tuple<byte[], bool> bdata = crepo.RepoLoadEntityMsgData(ctx, ID);
         // Item2 works as a found flag; bytes are returned only when it is true and the data is
         // non-null, otherwise control falls through to the 404 below.
         if (bdata.Item2 && bdata.Item1 != null) {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // The ETag is the Base64 text of the MD5 hash of the bytes, so it changes whenever the
            // stored content changes.
            string eTag = Convert.ToBase64String(md5.ComputeHash(bdata.Item1));
            int httpStatusCode; string httpStatusDescription;
            bool isFormerCacheValid = CheckClientCache(null, eTag, out httpStatusCode, out httpStatusDescription);
            // Cache headers are set before the branch, so the revalidation reply and the full file
            // both carry the same ETag and public cacheability.
            SetClientCacheHeader(null, eTag, HttpCacheability.Public, true);
            if (isFormerCacheValid) {
               // When the client's copy is still valid, the status code and description chosen by
               // CheckClientCache are sent with an empty body instead of the bytes.
               Response.StatusCode = httpStatusCode;
               Response.StatusDescription = httpStatusDescription;
               return Content("");
            }
            else {
               return File(bdata.Item1, "application/octet-stream");
            }
         }
         return new HttpStatusCodeResult(404, "Not Found");
      }

      public ActionResult UpdateFileMsgData() {
         // ID is read from Request.Params, so it may arrive in the query string or in the posted
         // form.
         string ID = Request.Params["ID"];
         this.ViewBag.ID = ID;
         this.ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
         this.ViewBag.Header = this.ViewBag.Title;
         // With no uploaded file, the action only renders the upload view; when several files are
         // sent, only the first one is stored.
         if (Request.Files != null && Request.Files.Count > 0) {
            CallContext ctx = InitCallContext();
            MembershipPlusRepoBase datastore = this.datastore;
            datastore.InitOperationContext(ctx);
            ShortMessageAttachmentRepoBase crepo = datastore.CreateShortMessageAttachmentRepo();
            Stream fileData = Request.Files[0].InputStream;
            int fileDataLength = Request.Files[0].ContentLength;
            // The buffer size comes from the declared content length, and the whole array is
            // passed to the repository as the new message data.
            byte[] fileDataArray = new byte[fileDataLength];
            var bytesRead = fileData.Read(fileDataArray, 0, fileDataLength);
            crepo.RepoUpdateEntityMsgData(ctx, ID, fileDataArray);
         }
         return View();
      }
   }
}
