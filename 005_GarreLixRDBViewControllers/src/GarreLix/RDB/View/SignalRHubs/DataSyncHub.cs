using Microsoft.AspNet.SignalR;

namespace GarreLix.RDB.View.SignalRHubs
{
    /// <summary>
    /// Peers: changes of the sets published in cud-subscriptions/peers, by set-name group.
    /// </summary>
    public class DataSyncHub : Hub
    {
    }
}
