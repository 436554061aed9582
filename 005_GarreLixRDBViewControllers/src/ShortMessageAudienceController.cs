/*
 * Serves the MVC pages for short message audience records: listing, subset listing, selection,
 * editing, single-entity display, creation and loading one entity by key. Each action first builds
 * a CallContext through the base controller and then fills ViewBag with a title, a header and that
 * context serialized to JSON. The actions then return a view, and no data is read here. Filtered
 * actions also pass the raw filter string through ViewBag.Filter, and two of them reuse the
 * unfiltered view templates.
 */
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.View.Resources;
using System.Web.Mvc;

namespace GarreLix.RDB.View.Controllers
{
    public class ShortMessageAudienceController : MembershipPlusBaseController
    {
        public ActionResult MainView()
        {
            // The call context must exist before the ViewBag is filled, because its JSON form is
            // what the view receives in ViewBag.Context.
            CallContext me = InitCallContext();

            // The format pattern is fetched by resource key, and its {0} is filled with the plural
            // entity name.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageAudiences");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = me.ToJson();
            return View();
        }
        public ActionResult QueryComposer()
        {
            CallContext me = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageAudiences");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = me.ToJson();
            return View();
        }

        public ActionResult MainFilteredView(string filter)
        {
            CallContext me = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "ShortMessageAudiences");
            // The filter is appended in parentheses with no space. With the default pattern and
            // filter "x", the title becomes "ShortMessageAudiences Subset View(x)". A null or
            // empty filter leaves the title equal to the header.
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = me.ToJson();
            // The subset reuses the MainView template, which gets the filter through
            // ViewBag.Filter.
            return View("MainView");
        }

        public ActionResult SelectView(string filter)
        {
            CallContext me = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("7cc942d181a2c91d5a48aef677dd2db5", "{0} Subset View"), "ShortMessageAudiences");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = me.ToJson();
            return View();
        }
        public ActionResult EditView()
        {
            CallContext me = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("230012f183519a67ed62113edf8ed483", "{0} Operations"), "ShortMessageAudiences");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = me.ToJson();
            return View();
        }
        public ActionResult EditFilteredView(string filter)
        {
            CallContext me = InitCallContext();

            ViewBag.Header = string.Format(ResourceUtils.GetString("5119b72a08a9840ce3e3317b766b42b8", "{0} Subset Operations"), "ShortMessageAudiences");
            ViewBag.Title = ViewBag.Header + (!string.IsNullOrEmpty(filter) ? "(" + filter + ")" : "");
            ViewBag.Filter = filter;
            ViewBag.Context = me.ToJson();
            // This reuses the EditView template, so the filtered and unfiltered edit pages share
            // one view.
            return View("EditView");
        }
        public ActionResult EntityView()
        {
            CallContext me = InitCallContext();

            // Single-entity pages use the singular name in the title.
            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageAudience");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = me.ToJson();
            return View();
        }
        public ActionResult NewEntity()
        {
            CallContext me = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("236a7e2c92868bec08810cae1691bf27", "Create a new {0}"), "ShortMessageAudience");
            ViewBag.Header = ViewBag.Title;
            ViewBag.Context = me.ToJson();
            return View();
        }
        public ActionResult LoadEntityView(string MsgID, string UserID)
        {
            CallContext me = InitCallContext();

            ViewBag.Title = string.Format(ResourceUtils.GetString("f470828e266bacf26084ff753926b0bb", "{0} View"), "ShortMessageAudience");
            ViewBag.Header = ViewBag.Title;
            // Both key parts are passed to the view as strings, exactly as bound from the request.
            ViewBag.MsgID = MsgID;
            ViewBag.UserID = UserID;
            ViewBag.Context = me.ToJson();
            return View();
        }
    }
}
