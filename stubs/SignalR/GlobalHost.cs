// Stand-in for Microsoft.AspNet.SignalR (the package cannot be restored here): GlobalHost and its
// ConnectionManager, only the members this project calls. Messages are written to standard output.
namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        private static readonly IConnectionManager _connectionManager = new ConnectionManager();

        public static IConnectionManager ConnectionManager
        {
            get { return _connectionManager; }
        }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    internal class ConnectionManager : IConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : Hub
        {
            return new HubContext(typeof(T).Name);
        }
    }
}
