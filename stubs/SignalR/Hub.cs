// Stand-in for Microsoft.AspNet.SignalR (the package cannot be restored here): the Hub base class
// the project's hubs derive from. No connections are served; it only names the hub.
namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
    }
}
