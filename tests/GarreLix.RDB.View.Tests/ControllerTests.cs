/*
 * Runs MVC controllers through a subclassed ControllerActionInvoker over small HttpContextBase,
 * request, response and cache-policy classes, then checks the ViewResult, file or status that
 * comes back. Call builds the route data and controller context, Get turns a query string into the
 * request, and Invoker keeps the action result instead of executing it. Each test calls
 * TestHost.Start first. The upload test writes a file field, and its later LoadMsgData calls read
 * it back and answer If-None-Match.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Controllers;
using Xunit;

namespace GarreLix.RDB.View.Tests
{
    /// <summary>
    /// Entity pages and file fields through the controllers as MVC calls them: the
    /// action is chosen, its parameters bound and its filters run by MVC's ControllerActionInvoker
    /// over a ControllerContext built on the small request/response doubles below. Only the
    /// rendering of the result is left out (it is kept for the checks).
    /// </summary>
    public class ControllerTests
    {
        /// <summary>
        /// Query is the raw query string used while parameters are bound; Result receives the
        /// action's result.
        /// </summary>
        public class Invoker : ControllerActionInvoker
        {
            public ActionResult Result;
            /// <summary>
            /// The empty default gives HttpRequest an empty query when Call sets none.
            /// </summary>
            public string Query = "";
            // MVC's value providers read the request through HttpContext.Current; it is set only
            // while parameters are bound (when set, Mono reads configuration as a web host would).
            protected override IDictionary<string, object> GetParameterValues(ControllerContext controllerContext, ActionDescriptor actionDescriptor)
            {
                // The response writes into a StringWriter that nothing reads.
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", Query), new HttpResponse(new StringWriter()));
                // The finally clears HttpContext.Current even when binding throws, so no request
                // is left on the thread for a later test.
                try { return base.GetParameterValues(controllerContext, actionDescriptor); }
                finally { HttpContext.Current = null; }
            }
            /// <summary>
            /// Keeping the result instead of calling the base means no view engine or file writer
            /// runs, and the checks read ViewData or FileContents directly.
            /// </summary>
            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult) { Result = actionResult; }
        }

        /// <summary>
        /// InputStream returns a new MemoryStream on each read, so the same bytes can be read more
        /// than once from position 0.
        /// </summary>
        public class TestFile : HttpPostedFileBase
        {
            readonly byte[] data;
            public TestFile(byte[] data) { this.data = data; }
            public override int ContentLength { get { return data.Length; } }
            public override Stream InputStream { get { return new MemoryStream(data); } }
        }

        /// <summary>
        /// Only Count and the positional indexer are overridden; any other member falls to the base
        /// class.
        /// </summary>
        public class TestFiles : HttpFileCollectionBase
        {
            readonly List<HttpPostedFileBase> files = new List<HttpPostedFileBase>();
            public TestFiles(params HttpPostedFileBase[] f) { files.AddRange(f); }
            public override int Count { get { return files.Count; } }
            public override HttpPostedFileBase this[int index] { get { return files[index]; } }
        }

        /// <summary>
        /// Params returns the QueryString collection, so binding sees only query values; Form is a
        /// new empty collection on each read, and ValidateInput does nothing.
        /// </summary>
        public class TestRequest : HttpRequestBase
        {
            public NameValueCollection Query = new NameValueCollection(), Head = new NameValueCollection();
            public HttpFileCollectionBase Uploads = new TestFiles();
            public override NameValueCollection QueryString { get { return Query; } }
            public override NameValueCollection Form { get { return new NameValueCollection(); } }
            public override NameValueCollection Headers { get { return Head; } }
            public override NameValueCollection Params { get { return Query; } }
            public override HttpFileCollectionBase Files { get { return Uploads; } }
            /// <summary>
            /// The setter ignores its value, so ContentType always reads as empty.
            /// </summary>
            public override string ContentType { get { return ""; } set { } }
            public override void ValidateInput() { }
        }

        /// <summary>
        /// Only the ETag is recorded; cacheability, Last-Modified and revalidation are discarded,
        /// so the tests cannot check them.
        /// </summary>
        public class TestCache : HttpCachePolicyBase
        {
            public string ETag;
            public override void SetCacheability(HttpCacheability cacheability) { }
            public override void SetETag(string etag) { ETag = etag; }
            public override void SetLastModified(DateTime date) { }
            public override void SetRevalidation(HttpCacheRevalidation revalidation) { }
        }

        public class TestResponse : HttpResponseBase
        {
            public TestCache CachePolicy = new TestCache();
            public override HttpCachePolicyBase Cache { get { return CachePolicy; } }
            /// <summary>
            /// The status starts at 200, as a real response does, so a 304 afterwards shows the
            /// action changed it.
            /// </summary>
            public override int StatusCode { get; set; } = 200;
            public override string StatusDescription { get; set; }
        }

        public class TestContext : HttpContextBase
        {
            public TestRequest Req = new TestRequest();
            public TestResponse Resp = new TestResponse();
            public override HttpRequestBase Request { get { return Req; } }
            public override HttpResponseBase Response { get { return Resp; } }
            public override System.Collections.IDictionary Items { get; } = new System.Collections.Hashtable();
            /// <summary>
            /// A GenericIdentity with an empty name is not authenticated, so [Authorize] sees an
            /// anonymous caller.
            /// </summary>
            public override IPrincipal User { get; set; } = new GenericPrincipal(new GenericIdentity(""), new string[0]);
        }

        /// <summary>Runs controller action as MVC does for a request; returns its result.</summary>
        static ActionResult Call(Controller c, string action, TestContext http)
        {
            var route = new RouteData();
            // Replace strips the "Controller" suffix, so AnnouncementController routes as
            // "Announcement".
            route.Values["controller"] = c.GetType().Name.Replace("Controller", "");
            route.Values["action"] = action;
            // The collection Get makes with ParseQueryString prints back as an encoded query
            // string, e.g. "ID=42", which the invoker puts in HttpContext.Current.
            var invoker = new Invoker { Query = http.Req.Query.ToString() };
            c.ActionInvoker = invoker;
            c.ControllerContext = new ControllerContext(new RequestContext(http, route), c);
            // InvokeAction returns false when no action of that name exists, and the assertion
            // names it.
            Assert.True(invoker.InvokeAction(c.ControllerContext, action), action + " not found");
            return invoker.Result;
        }

        /// <summary>
        /// Only the query is set here; callers add headers or uploads to the returned context.
        /// </summary>
        static TestContext Get(string query = "")
        {
            var http = new TestContext();
            http.Req.Query = HttpUtility.ParseQueryString(query);
            return http;
        }

        [Fact]
        public void PageActionSetsTitleHeaderAndContext()
        {
            TestHost.Start();
            var c = new AnnouncementController();
            var r = Assert.IsType<ViewResult>(Call(c, "MainView", Get()));
            Assert.Equal("Announcements View", r.ViewData["Title"]);
            Assert.Equal("Announcements View", r.ViewData["Header"]);
            // Context holds the call context in text form, so the quoted "CallerID" member name
            // must appear in it.
            Assert.Contains("\"CallerID\"", (string)r.ViewData["Context"]);
        }

        [Fact]
        public void FilteredViewsShowTheFilterAndBindTypedKeys()
        {
            TestHost.Start();
            // The quotes and spaces in the filter pass through query-string decoding unchanged;
            // the filtered action renders the "MainView" view.
            var r = Assert.IsType<ViewResult>(Call(new UserProfileController(), "MainFilteredView", Get("filter=PropName == \"p\"")));
            Assert.Equal("MainView", r.ViewName);
            Assert.Equal("PropName == \"p\"", r.ViewData["Filter"]);
            Assert.Contains("PropName == \"p\"", (string)r.ViewData["Title"]);
            Assert.Equal("UserProfiles Subset View", r.ViewData["Header"]);
            // an int key comes from the query string through MVC's binder
            r = Assert.IsType<ViewResult>(Call(new UserAssociationTypeController(), "LoadEntityView", Get("ID=42")));
            // Equal with a boxed 42 only holds if ID was bound as an int, not as the string "42".
            Assert.Equal(42, r.ViewData["ID"]);
        }

        [Fact]
        public void CommunicationPagesAskForSignIn()
        {
            TestHost.Start();
            // The caller is anonymous, so the authorization filter answers before the action runs.
            Assert.IsType<HttpUnauthorizedResult>(Call(new CommunicationController(), "MainView", Get()));
        }

        /// <summary>
        /// Adds one short message and returns its ID; the message's user, application and type are
        /// written first because each is named by key.
        /// </summary>
        static string NewShortMessage()
        {
            var cntx = new CallContext();
            var db = MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
            // The "N" format gives 32 hex digits without hyphens, so keys are unique across tests
            // sharing the store.
            var k = Guid.NewGuid().ToString("N");
            db.CreateUserRepo().RepoAddOrUpdate(cntx, new User { ID = "u" + k, Username = "u" + k, CreateOn = DateTime.UtcNow });
            db.CreateApplication_Repo().RepoAddOrUpdate(cntx, new Application_ { ID = "a" + k, Name = "a" + k });
            // Type 1 is added only when absent, so a row with key 1 already in the store is kept
            // as it is.
            if (db.CreateShortMessageTypeRepo().RepoLookupByKey(cntx, 1) == null)
                db.CreateShortMessageTypeRepo().RepoAddOrUpdate(cntx, new ShortMessageType { ID = 1, TypeName = "plain" });
            db.CreateShortMessageRepo().RepoAddOrUpdate(cntx, new ShortMessage { ID = "m" + k, FromID = "u" + k, ApplicationID = "a" + k, TypeID = 1, CreatedDate = DateTime.UtcNow });
            return "m" + k;
        }

        [Fact]
        public void UploadedFileComesBackFromLoadWithETagAnd304()
        {
            TestHost.Start();
            var id = NewShortMessage();
            // The é makes the text multi-byte in UTF-8, so the byte comparison covers more than
            // ASCII.
            var text = Encoding.UTF8.GetBytes("uploaded text \u00e9");
            var post = Get("ID=" + id);
            post.Req.Uploads = new TestFiles(new TestFile(text));
            // The upload is read from Request.Files; the result carries the ID it was stored
            // under.
            var up = Assert.IsType<ViewResult>(Call(new ShortMessageController(), "UpdateFileMsgData", post));
            Assert.Equal(id, up.ViewData["ID"]);

            var get = Get("ID=" + id);
            var file = Assert.IsType<FileContentResult>(Call(new ShortMessageController(), "LoadMsgData", get));
            Assert.Equal(text, file.FileContents);
            // The ETag is whatever LoadMsgData passed to SetETag, recorded by TestCache.
            var etag = get.Resp.CachePolicy.ETag;
            Assert.NotNull(etag);

            // the client sends the ETag back: 304 and no body
            var again = Get("ID=" + id);
            // If-None-Match gets back the exact value SetETag received.
            again.Req.Head["If-None-Match"] = etag;
            var c = Assert.IsType<ContentResult>(Call(new ShortMessageController(), "LoadMsgData", again));
            Assert.Equal("", c.Content);
            // An unchanged copy gives an empty ContentResult with the status set to 304 on the
            // response.
            Assert.Equal(304, again.Resp.StatusCode);
            // another ETag: the data again
            var other = Get("ID=" + id);
            other.Req.Head["If-None-Match"] = "\"other\"";
            // A tag that does not match returns the file contents again.
            Assert.IsType<FileContentResult>(Call(new ShortMessageController(), "LoadMsgData", other));
            // no such entity: 404
            var none = Assert.IsType<HttpStatusCodeResult>(Call(new ShortMessageController(), "LoadMsgData", Get("ID=none")));
            // An ID with no row gives an HttpStatusCodeResult of 404, not a file.
            Assert.Equal(404, none.StatusCode);
        }
    }
}
