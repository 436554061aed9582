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
        T Group(string groupName);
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

        public object Group(string groupName)
        {
            return new ClientProxy(_hubName, groupName);
        }
    }

    /// <summary>
    /// Any method called on it is a message to the clients: it is written as one line.
    /// </summary>
    internal class ClientProxy : DynamicObject
    {
        private readonly string _hubName;
        private readonly string _target;

        public ClientProxy(string hubName, string target)
        {
            _hubName = hubName;
            _target = target;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var szr = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var arg = args.Length == 1 ? szr.Serialize(args[0]) : szr.Serialize(args);
            Console.WriteLine("SignalR hub=" + _hubName + " group=" + _target + " method=" + binder.Name + " arg=" + arg);
            result = System.Threading.Tasks.Task.FromResult<object>(null);
            return true;
        }
    }
}
