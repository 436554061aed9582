using System;
using System.IO;
using GarreLix.RDB.View.App_Start;
using Xunit;

// The store keeps its tables in static lists, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarreLix.RDB.View.Tests
{
    /// <summary>
    /// Starts the program's parts as Application_Start does (DepInjectBootstrap.RegisterServices),
    /// with the application folder that the web host would give set to a fresh temp folder.
    /// </summary>
    public static class TestHost
    {
        static readonly object sync = new object();
        static string appPath;

        public static string AppPath { get { Start(); return appPath; } }

        public static void Start()
        {
            lock (sync)
            {
                if (appPath != null) return;
                var p = Path.Combine(Path.GetTempPath(), "garrelix-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(p);
                AppDomain.CurrentDomain.SetData(".appPath", p + Path.DirectorySeparatorChar);
                DepInjectBootstrap.RegisterServices();
                // Mono stops reading this process's config once HttpRuntime is touched (the
                // services' cache does), so the publication sections and DataSourceMonitoring are
                // read while they still can be.
                var read = new object[] { DepInjectBootstrap.ClientsSubConfig, DepInjectBootstrap.PeersSubConfig, DepInjectBootstrap.DataSourceMonitoring };
                appPath = p;
            }
        }
    }
}
