// Stand-in for Microsoft.AspNet.SignalR (the package cannot be restored here): the hub context and
// its Clients (Group(name), All). A method called on them writes ONE line to standard output:
// SignalR hub=<hub> group=<group or *all*> method=<method> arg=<arguments as JSON>.
using System;
using System.Dynamic;
using System.Web.Script.Serialization;

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
        T Group(string groupName, params string[] excludeConnectionIds);
    }

    internal class HubContext : IHubContext, IHubConnectionContext<object>
    {
        private readonly string _hubName;

        public HubContext(string hubName)
        {
            _hubName = hubName;
        }

        public IHubConnectionContext<dynamic> Clients
        {
            get { return this; }
        }

        public object All
        {
            get { return new ClientProxy(_hubName, "*all*"); }
        }

        public object Group(string groupName, params string[] excludeConnectionIds)
        {
            return new ClientProxy(_hubName, groupName);
        }
    }

    /// <summary>
    /// Any method called on it is a message to the clients: it is written as one line.
    /// </summary>
    internal class ClientProxy : DynamicObject
    {
        private static readonly object _outLock = new object();
        private readonly string _hubName;
        private readonly string _target;

        public ClientProxy(string hubName, string target)
        {
            _hubName = hubName;
            _target = target;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            string arg;
            try
            {
                var szr = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                arg = args.Length == 1 ? szr.Serialize(args[0]) : szr.Serialize(args);
            }
            catch (Exception ex)
            {
                arg = "(not serializable: " + ex.Message + ")";
            }
            lock (_outLock)
            {
                Console.Out.WriteLine("SignalR hub=" + _hubName + " group=" + _target + " method=" + binder.Name + " arg=" + arg);
                Console.Out.Flush();
            }
            result = System.Threading.Tasks.Task.FromResult<object>(null);
            return true;
        }
    }
}
