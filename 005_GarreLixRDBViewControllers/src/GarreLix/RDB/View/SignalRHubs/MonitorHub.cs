using Microsoft.AspNet.SignalR;

namespace GarreLix.RDB.View.SignalRHubs
{
    /// <summary>
    /// Monitor pages: every change in the store when DataSourceMonitoring is true.
    /// </summary>
    public class MonitorHub : Hub
    {
    }
}
