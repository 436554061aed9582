using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using GarreLix.RDB.View.App_Start;

namespace GarreLix.RDB.View
{
    /// <summary>
    /// The application class Global.asax names: maps the MVC route, registers the store and loads
    /// its data files at start, and saves them at the end.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        /// <summary>
        /// The folder the Demo store's GetRepoInformation looks at. Kept from the start, because
        /// MapPath gives null while the application shuts down (Application_End).
        /// </summary>
        private static string dataPath;
        private static string DataPath
        {
            get { return dataPath ??= HostingEnvironment.MapPath("~/App_Data/MembershipPlus/Data"); }
        }

        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "MembershipPlus", action = "MainView", id = UrlParameter.Optional });

            DepInjectBootstrap.RegisterServices();

            new GarreLix.RDB.Data.MembershipPlus.Demo.MembershipPlusRepo().LoadDatabase(DataPath);
        }

        protected void Application_End()
        {
            new GarreLix.RDB.Data.MembershipPlus.Demo.MembershipPlusRepo().SaveDatabase(DataPath);
        }
    }
}
