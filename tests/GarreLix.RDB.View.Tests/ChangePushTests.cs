/*
 * Checks how changes to the store reach their listeners by reading what is written to Console,
 * where each hub message appears as one line of the form SignalR hub=<hub> group=<target>
 * method=<method> arg=<JSON>. Pushed runs an action with Console redirected and keeps only those
 * lines, and Hub narrows them to one hub. The first two tests cause changes through RoleService2
 * and through OnEntityUpdated with raw status bits, then read the lines. The last two register
 * IServiceNotificationCallback objects on the repository directly, so they check calls received
 * rather than Console output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using Xunit;

namespace GarreLix.RDB.View.Tests
{
    /// <summary>
    /// Change push: a change in the store raises EntityUpdated, and DepInjectBootstrap sends it
    /// to the hub groups of the sets published in cud-subscriptions (App.config, the same sections
    /// as Web.config) and to the monitor hub (DataSourceMonitoring true). The SignalR stand-in writes
    /// one line per message to Console, which these tests read. Service-level subscribers
    /// (IServiceNotificationCallback) are told by MembershipPlusRepoBase.
    /// </summary>
    public class ChangePushTests
    {
        /// <summary>
        /// One default context shared by every test of the class; none of them sets anything on it.
        /// </summary>
        static readonly CallContext cntx = new CallContext();

        /// <summary>The SignalR lines written to Console while act runs.</summary>
        static string[] Pushed(Action act)
        {
            TestHost.Start();
            var old = Console.Out;
            var w = new StringWriter();
            // Console.SetOut swaps the writer for the whole process; the finally puts the previous
            // one back even when act throws, so later output does not keep landing in this
            // StringWriter.
            Console.SetOut(w);
            try { act(); }
            finally { Console.SetOut(old); }
            // Splitting on \n and trimming a trailing \r gives the same lines for \n and \r\n
            // endings; any line not starting with "SignalR " is dropped.
            return w.ToString().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith("SignalR ")).ToArray();
        }

        static string[] Hub(string[] lines, string hub)
        {
            // The space after the hub name stops one hub name that begins another from matching
            // its lines.
            return lines.Where(l => l.StartsWith("SignalR hub=" + hub + " ")).ToArray();
        }

        [Fact]
        public void ChangesThroughTheServicePushToThePublishedGroupOnly()
        {
            // A fresh application name and a random role ID in 100000..int.MaxValue-1 keep these
            // rows apart from rows other tests left in the same tables.
            var appName = "push" + Guid.NewGuid().ToString("N");
            var id = new Random().Next(100000, int.MaxValue);
            var svc = new RoleService2();
            var lines = Pushed(() =>
            {
                // Application_ is published in neither section, Role to peers (DataSyncHub).
                MembershipPlusServiceImpl.RepoFamily.CreateApplication_Repo().RepoAddOrUpdate(cntx, new Application_ { ID = appName, Name = appName });
                // The role is new here, so this first call is expected to push added.
                svc.AddOrUpdateEntities(cntx, new RoleSet(), new[] { new Role { ID = id, RoleName = "pushed", ApplicationID = appName, RolePriority = 1 } });
                // IsPersisted marks the role as already stored, and StartAutoUpdating is turned on
                // after the other fields are set and before RolePriority changes to 2; the test
                // expects this second call to push updated.
                var upd = new Role { ID = id, RoleName = "pushed", ApplicationID = appName, IsPersisted = true };
                upd.StartAutoUpdating = true;
                upd.RolePriority = 2;
                svc.AddOrUpdateEntities(cntx, new RoleSet(), new[] { upd });
                // The delete carries only the key and the required fields; it is expected to push
                // deleted.
                svc.DeleteEntities(cntx, new RoleSet(), new[] { new Role { ID = id, RoleName = "pushed", ApplicationID = appName } });
            });

            // Neither Application_ nor Role is published to clients, so NotificationHub gets no
            // line.
            Assert.Empty(Hub(lines, "NotificationHub"));
            var sync = Hub(lines, "DataSyncHub");
            // Three, not four: the Application_ add goes to no group, so only the Role add, update
            // and delete reach DataSyncHub.
            Assert.Equal(3, sync.Length);
            Assert.All(sync, l => Assert.StartsWith("SignalR hub=DataSyncHub group=Role method=entityChanged arg=", l));
            Assert.Contains("\"EntityOpStatus\":\"added\"", sync[0]);
            // The entity travels as a JSON string inside the message JSON, so its quotes appear
            // escaped in the line, as \"ID\": followed by the number.
            Assert.Contains("\\\"ID\\\":" + id, sync[0]);
            Assert.Contains("\"EntityOpStatus\":\"updated\"", sync[1]);
            Assert.Contains("\"EntityOpStatus\":\"deleted\"", sync[2]);

            var mon = Hub(lines, "MonitorHub");
            // Each monitor line is cut down to EntitySet:EntityOpStatus by taking the text after
            // each key up to the next quote; the monitor sees all four changes, Application_
            // included, with capitalised status names where the groups get lowercase ones.
            Assert.Equal(new[] { "Application_:Added", "Role:Added", "Role:Updated", "Role:Deleted" },
                mon.Select(l => l.Split(new[] { "\"EntitySet\":\"" }, StringSplitOptions.None)[1].Split('"')[0] + ":"
                    + l.Split(new[] { "\"EntityOpStatus\":\"" }, StringSplitOptions.None)[1].Split('"')[0]));
            Assert.All(mon, l => Assert.StartsWith("SignalR hub=MonitorHub group=*all* method=entityChanged", l));
        }

        /// <summary>
        /// DataEntityUpdated's rules: a set goes to clients / peers only when its entry is enabled
        /// (User is disabled for clients, allow-all false), added before updated before deleted,
        /// nothing to the groups without one of the three bits, and the monitor lists every bit (a
        /// set published nowhere and a plain delete are in the test above).
        /// </summary>
        [Theory]
        [InlineData(EntitySetType.Announcement, 1 | 2, "NotificationHub group=Announcement", "added", "Added|Updated")]
        [InlineData(EntitySetType.User, 2 | 256, "DataSyncHub group=User", "updated", "Updated|Deleted")]
        [InlineData(EntitySetType.Role, 1024, null, null, "NoOperation")]
        public void DataEntityUpdatedRules(EntitySetType set, int status, string group, string op, string monitorStatus)
        {
            var entities = new Dictionary<EntitySetType, IDbEntity>
            {
                { EntitySetType.Announcement, new Announcement { ID = "a1", Title = "t" } },
                { EntitySetType.User, new User { ID = "u1", Username = "u" } },
                { EntitySetType.Role, new Role { ID = 7, RoleName = "r" } },
            };
            // OnEntityUpdated is called directly with the row's status bits, e.g. 2|256 = 258 for
            // the User row, one number naming both an update and a delete.
            var lines = Pushed(() => MembershipPlusServiceImpl.RepoFamily.OnEntityUpdated(set, status, entities[set]));

            // Every line not sent to MonitorHub counts as a group message here.
            var groups = lines.Where(l => !l.StartsWith("SignalR hub=MonitorHub ")).ToArray();
            if (group == null)
                Assert.Empty(groups);
            else
            {
                // Even with two bits set a group gets a single message: for 1|2 = 3 it names
                // added, for 258 it names updated.
                Assert.Single(groups);
                // group carries both hub and group, e.g. "NotificationHub group=Announcement", so
                // this checks hub, group, method and that arg opens with the set name.
                Assert.StartsWith("SignalR hub=" + group + " method=entityChanged arg={\"EntitySet\":\"" + set + "\"", groups[0]);
                Assert.Contains("\"EntityOpStatus\":\"" + op + "\"", groups[0]);
            }
            // The monitor always gets exactly one line; its status joins every bit with |, e.g.
            // Updated|Deleted for 258, and is NoOperation for 1024, the row with no group message.
            var mon = Assert.Single(Hub(lines, "MonitorHub"));
            Assert.Contains("\"EntityOpStatus\":\"" + monitorStatus + "\"", mon);
        }

        /// <summary>
        /// Records each call as set:status:entity before it may throw, so a failing call still
        /// leaves its trace in Got.
        /// </summary>
        class Subscriber : IServiceNotificationCallback
        {
            public readonly List<string> Got = new List<string>();
            public bool Throw;
            public void EntityChanged(EntitySetType SetType, int Status, string entity)
            {
                Got.Add(SetType + ":" + Status + ":" + entity);
                if (Throw) throw new InvalidOperationException();
            }
        }

        [Fact]
        public void ServiceSubscribersGetTheirSetsAndAFailingOneIsDropped()
        {
            TestHost.Start();
            var db = MembershipPlusServiceImpl.RepoFamily;
            var roles = new Subscriber();
            // bad is registered with a null set list and throws on its first call; roles listens
            // to Role only.
            var bad = new Subscriber { Throw = true };
            db.RepoSubscribeToUpdates("push-roles", roles, new[] { EntitySetType.Role });
            db.RepoSubscribeToUpdates("push-bad", bad, null);
            try
            {
                // Capturing only keeps hub lines off the test output; they are not checked here.
                Pushed(() =>
                {
                    db.OnEntityUpdated(EntitySetType.Role, 1, new Role { ID = 8, RoleName = "s" });
                    // EventType is not in roles' list, and bad is expected to have been dropped
                    // after its failure on the call before.
                    db.OnEntityUpdated(EntitySetType.EventType, 2, new EventType { ID = 4, EventTypeName = "e" });
                    // Status 1024 on Role; the test expects roles.Got to stay at one entry after
                    // it.
                    db.OnEntityUpdated(EntitySetType.Role, 1024, new Role { ID = 8, RoleName = "s" });
                });
            }
            finally
            {
                // Unsubscribed in finally so these callbacks do not stay registered on RepoFamily
                // for later tests, even if a call above throws.
                db.RepoUnsubscribeToUpdates("push-roles");
                db.RepoUnsubscribeToUpdates("push-bad");
            }
            // The one call roles gets is the Role add: set, status 1, then the entity as a JSON
            // object.
            var got = Assert.Single(roles.Got);
            Assert.StartsWith("Role:1:{", got);
            Assert.Contains("\"RoleName\":\"s\"", got);
            // the first failure ends the subscription: later changes no longer reach it
            Assert.Equal(new[] { "Role:1" }, bad.Got.Select(g => string.Join(":", g.Split(':').Take(2))));
        }

        /// <summary>
        /// Sets Entered as soon as its callback starts, then holds the call open until the test
        /// sets Gate.
        /// </summary>
        class BlockingSubscriber : IServiceNotificationCallback
        {
            public readonly System.Threading.ManualResetEvent Entered = new System.Threading.ManualResetEvent(false);
            public readonly System.Threading.ManualResetEvent Gate = new System.Threading.ManualResetEvent(false);
            public void EntityChanged(EntitySetType SetType, int Status, string entity) { Entered.Set(); Gate.WaitOne(); }
        }

        /// <summary>While a subscriber's callback has not returned, other clients can still subscribe and unsubscribe.</summary>
        [Fact]
        public void ASlowSubscriberDoesNotHoldUpSubscribing()
        {
            TestHost.Start();
            // This test subscribes on a store made by CreateNewRepo rather than on RepoFamily
            // itself.
            var db = MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
            var slow = new BlockingSubscriber();
            var sets = new[] { EntitySetType.SignalRHostState };
            db.RepoSubscribeToUpdates("slow-sub", slow, sets);
            // The push runs on a pool thread, because it will block inside slow's callback until
            // Gate is set.
            var push = System.Threading.Tasks.Task.Run(() => db.OnEntityUpdated(EntitySetType.SignalRHostState, 1, new SignalRHostState { HostName = "h", ApplicationID = "a" }));
            try
            {
                // Waiting on Entered makes sure the callback is running before the second
                // subscribe starts; the 5 s limit turns a stuck push into a failure instead of a
                // hang.
                Assert.True(slow.Entered.WaitOne(5000));
                var other = System.Threading.Tasks.Task.Run(() => { db.RepoSubscribeToUpdates("other-sub", slow, sets); db.RepoUnsubscribeToUpdates("other-sub"); });
                // Must finish within 5 s while the push is still blocked; false means subscribing
                // waited for the running callback.
                Assert.True(other.Wait(5000));
            }
            finally
            {
                // Gate is opened before waiting on the push; in the other order push.Wait would
                // never return.
                slow.Gate.Set();
                push.Wait();
                db.RepoUnsubscribeToUpdates("slow-sub");
            }
        }
    }
}
