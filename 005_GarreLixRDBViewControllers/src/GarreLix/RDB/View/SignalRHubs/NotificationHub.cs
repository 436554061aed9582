using Microsoft.AspNet.SignalR;

namespace GarreLix.RDB.View.SignalRHubs
{
    /// <summary>
    /// Browser clients: changes of the sets published in cud-subscriptions/clients, by set-name group.
    /// </summary>
    public class NotificationHub : Hub
    {
    }
}
