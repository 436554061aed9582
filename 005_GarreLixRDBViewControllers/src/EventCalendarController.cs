/*
 * Serves the EventCalendar pages of an ASP.NET MVC site. Most actions build a call context with
 * InitCallContext, put a localized title and header plus the context serialized to JSON into
 * ViewBag, and render a view. The filtered actions add the filter text to the title and reuse the
 * unfiltered view template. The upload action reads the first posted file as UTF-8 text and saves
 * it as the description of the entity named by the ID request value, using a repository built from
 * datastore.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.IO;
using System.Text;

using GarreLix.RDB.View.Resources;
using CallContext = GarreLix.RDB.Data.MembershipPlus.CallContext;
using MembershipPlusRepoBase = GarreLix.RDB.Data.MembershipPlus.MembershipPlusRepoBase;
using EventCalendarRepoBase = GarreLix.RDB.Data.MembershipPlus.EventCalendarRepoBase;
using MembershipPlusServiceImpl = GarreLix.RDB.Data.MembershipPlus.MembershipPlusServiceImpl;

namespace GarreLix.RDB.View.Controllers
{
    public class EventCalendarController : MembershipPlusBaseController
    {
        /// <summary>
        /// Each read of this property creates a new repository, so callers keep the result in a
        /// local variable. Reading it twice gives two separate objects. The lock only serializes
        /// creation on this controller instance.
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
            CallContext context = InitCallContext();
            // The second argument is the default format used with the resource key, which yields
            // "EventCalendar View".
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "EventCalendar");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult QueryComposer()
        {
            CallContext context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "EventCalendar");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult MainFilteredView(string filter)
        {
            CallContext context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "EventCalendar");
            // With filter "abc" the title becomes "EventCalendar Subset View(abc)". With a null or
            // empty filter the title is the header alone, with no parentheses.
            ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? ("(" + filter + ")") : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
            // Uses the MainView template, so the filtered and unfiltered pages share markup and
            // differ only by ViewBag.Filter.
            return View("MainView");
        }

        public ActionResult SelectView(string filter)
        {
            CallContext context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "EventCalendar");
            ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? ("(" + filter + ")") : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult EditView()
        {
            CallContext context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "EventCalendar");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult EditFilteredView(string filter)
        {
            CallContext context = InitCallContext();
            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "EventCalendar");
            ViewBag.Title = ViewBag.Header + (!String.IsNullOrEmpty(filter) ? ("(" + filter + ")") : "");
            ViewBag.Filter = filter;
            ViewBag.Context = context.ToJson();
            // Renders the EditView template, with ViewBag.Filter set to mark the subset.
            return View("EditView");
        }

        public ActionResult EntityView()
        {
            CallContext context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "EventCalendar");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult NewEntity()
        {
            CallContext context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "EventCalendar");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult LoadEntityView(string ID)
        {
            CallContext context = InitCallContext();
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "EventCalendar");
            ViewBag.Header = ViewBag.Title;
            // The ID is passed to the view as given, without any check here.
            ViewBag.ID = ID;
            ViewBag.Context = context.ToJson();
            return View();
        }

        public ActionResult UpdateFileDescription()
        {
            // Request.Params merges the query string, form fields, cookies and server variables,
            // so the ID can come from either a GET or a POST.
            String ID = Request.Params["ID"];
            ViewBag.ID = ID;
            ViewBag.Title = ResourceUtils.GetString("7b529232414ab0f64e068e1b78475d34", "Upload file data");
            ViewBag.Header = ViewBag.Title;
            // If no file is posted, the action only renders the upload page and never touches the
            // repository.
            if (Request.Files != null && Request.Files.Count > 0)
            {
                CallContext context = InitCallContext();

                MembershipPlusRepoBase lib = datastore;

                // The operation context has to be set on the repository family before the
                // EventCalendar repository is created from it.
                lib.InitOperationContext(context);

                EventCalendarRepoBase repo = lib.CreateEventCalendarRepo();
                // Only the first posted file is used, and any others are ignored.
                Stream fs = Request.Files[0].InputStream;
                Int32 size = Request.Files[0].ContentLength;
                // The buffer is sized from the declared content length, so an empty file gives an
                // empty description string.
                Byte[] bytes = new Byte[size];

                fs.Read(bytes, 0, size);
                repo.RepoUpdateEntityDescription(context, ID, Encoding.UTF8.GetString(bytes));
            }
            // The same upload view is returned whether or not a file was processed.
            return View();
        }
    }
}
