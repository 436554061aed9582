/*
 * Integration tests that call the SOAP service classes in-process with a CallContext and check the
 * results against the store, after TestHost.Start has been called. Each test makes its own rows
 * with random keys and names from NewId and NewInt, so runs share one store without meeting each
 * other's data. NewApp and NewUser create the parent rows that other entities point to. Behaviour
 * that depends on an appSetting runs in a second AppDomain through RunWithSettingTrue, where
 * DisabledOps makes the calls and hands back only strings. Tests of the update queue enqueue and
 * then poll with sleeps until the deferred write shows up or a limit runs out.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using Xunit;

namespace GarreLix.RDB.View.Tests
{
    /// <summary>
    /// Part 003's data services called as the WCF host calls them (the SOAP classes
    /// XService2 over the store TestHost registers): the shared EntityServiceImplBase path
    /// (Role, EventType, MemberNotificationType, UserDetail, UserGroupMember, UsersInRole) and
    /// the services with their own code (EventCalendar, Communication, CommunicationType,
    /// MemberCallback, ShortMessageType, ShortMessage): paging, set info, graphs, lookups by
    /// nature, set constraints, related entities, text and blob fields, the update queue, the
    /// read cache, the DisableAddOrUpdateOp / DisableDeleteOp settings, a missing key and a
    /// store error.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// TestHost.Start is called on every use, so each test and the code run in the second
        /// AppDomain have a started host before their first call. direct defaults to true;
        /// ReadsAreCachedUnlessDirectDataAccess shows that a true value reads past the read cache.
        /// </summary>
        static CallContext Cx(bool direct = true) { TestHost.Start(); return new CallContext { CallerID = "tests", DirectDataAccess = direct }; }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, used as a suffix that keeps string
        /// keys and names unique across tests and runs.
        /// </summary>
        static string NewId() { return Guid.NewGuid().ToString("N"); }

        /// <summary>
        /// The range is 1,000,000 up to int.MaxValue / 2 (exclusive), so the id + 1 keys used by
        /// several tests cannot overflow and never reach the negative keys that MissingKeyGivesNull
        /// treats as absent.
        /// </summary>
        static int NewInt() { return new Random().Next(1000000, int.MaxValue / 2); }

        /// <summary>
        /// The order tokens come first and the filter tokens follow as params, for example Q(new[]
        /// { "RoleName", "desc" }, "RoleName", "starts with", "\"abc\""). A string literal token
        /// carries its own double quotes.
        /// </summary>
        static QueryExpresion Q(string[] order, params string[] filter)
        {
            // Each name becomes one QToken that has only TkName set. Both lists keep the order of
            // the arguments.
            return new QueryExpresion { OrderTks = order.Select(n => new QToken { TkName = n }).ToList(), FilterTks = filter.Select(n => new QToken { TkName = n }).ToList() };
        }

        static string NewApp(CallContext cx)
        {
            // Both ID and Name get fresh suffixes, so each test owns an application of its own.
            var app = new Application_ { ID = "app" + NewId(), Name = "app" + NewId() };
            new Application_Service2().AddOrUpdateEntities(cx, new Application_Set(), new[] { app });
            return app.ID;
        }

        static string NewUser(CallContext cx)
        {
            var u = new User { Username = "u" + NewId(), CreateOn = DateTime.UtcNow, IsApproved = true };
            // The User is sent without an ID. The key is read from the UpdatedItem of the first
            // changed entity as the service returns it.
            return new UserService2().AddOrUpdateEntities(cx, new UserSet(), new[] { u }).ChangedEntities[0].UpdatedItem.ID;
        }

        /// <summary>
        /// Runs the calls of DisabledOps in a second application domain whose config file is the
        /// test assembly's with the appSetting key set to "true", as an edited Web.config would
        /// start the program (ConfigurationManager reads appSettings once per domain).
        /// </summary>
        static string[] RunWithSettingTrue(string key, Func<DisabledOps, string[]> calls)
        {
            // For the test runner's domain this is the test assembly's config file. The copy is
            // edited in memory, so the file on disk stays as it is.
            var doc = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // When there is no appSettings element a new one is made, and the next line attaches
            // it only in that case, because an existing element already has a parent.
            var settings = doc.Root.Element("appSettings") ?? new XElement("appSettings");
            if (settings.Parent == null) doc.Root.Add(settings);
            // Any earlier entry for the key is removed, so the config ends up with exactly one add
            // element for it, set to "true".
            settings.Elements("add").Where(e => (string)e.Attribute("key") == key).Remove();
            settings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", "true")));
            // A fresh temp file name per call, so concurrent runs do not overwrite each other's
            // config.
            var file = Path.Combine(Path.GetTempPath(), "tests-" + NewId() + ".config");
            doc.Save(file);
            // The new domain uses the same ApplicationBase, so it can load the test assembly and
            // its dependencies. Only the config file differs, and the domain is named after the
            // key.
            var domain = AppDomain.CreateDomain(key, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
            try
            {
                // DisabledOps derives from MarshalByRefObject, so the unwrapped object is a proxy.
                // The calls run inside the new domain and only the string[] result crosses back.
                return calls((DisabledOps)domain.CreateInstanceAndUnwrap(typeof(DisabledOps).Assembly.FullName, typeof(DisabledOps).FullName));
            }
            finally
            {
                // finally unloads the domain and then deletes the temp config, even when the calls
                // throw.
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        /// <summary>
        /// The calls made under a disabling setting; each gives the error message of the refused
        /// call (or "none") and finally whether the entity was stored.
        /// </summary>
        public class DisabledOps : MarshalByRefObject
        {
            /// <summary>
            /// Any exception is turned into its message, so a refusal is checked from the outer
            /// domain by text alone. "none" means the call went through.
            /// </summary>
            static string Error(Action a)
            {
                try { a(); return "none"; }
                catch (Exception e) { return e.Message; }
            }

            /// <summary>
            /// Makes both the direct and the queued add for Role, which uses the shared base path,
            /// and for EventCalendar, which has its own code. The last element loads both keys to
            /// see whether anything got stored anyway.
            /// </summary>
            public string[] AddOrUpdate()
            {
                var cx = Cx();
                var role = new Role { ID = NewInt(), RoleName = "r" + NewId() };
                var ev = new EventCalendar { ID = "ev" + NewId(), Title = "t" };
                var roles = new RoleService2();
                var evs = new EventCalendarService2();
                // The order of the elements matters: DisabledAddOrUpdateIsRefused checks the first
                // four as messages and index 4 as the storage result.
                return new[] {
                    Error(() => roles.AddOrUpdateEntities(cx, new RoleSet(), new[] { role })),
                    Error(() => roles.EnqueueNewOrUpdateEntities(cx, new RoleSet(), new[] { role })),
                    Error(() => evs.AddOrUpdateEntities(cx, new EventCalendarSet(), new[] { ev })),
                    Error(() => evs.EnqueueNewOrUpdateEntities(cx, new EventCalendarSet(), new[] { ev })),
                    roles.LoadEntityByKey(cx, role.ID) == null && evs.LoadEntityByKey(cx, ev.ID) == null ? "nothing stored" : "stored"
                };
            }

            /// <summary>
            /// The rows are added first, because only deletion is disabled under this setting. Then
            /// both deletes are tried. "kept" requires both rows to load afterwards, and a failed
            /// add would also give "deleted".
            /// </summary>
            public string[] Delete()
            {
                var cx = Cx();
                var app = NewApp(cx);
                int id = NewInt();
                var role = new Role { ID = id, RoleName = "r" + NewId(), ApplicationID = app };
                // One id serves both rows because Role and CommunicationType are separate sets.
                var ct = new CommunicationType { ID = id, TypeName = "t" + NewId() };
                new RoleService2().AddOrUpdateEntities(cx, new RoleSet(), new[] { role });
                new CommunicationTypeService2().AddOrUpdateEntities(cx, new CommunicationTypeSet(), new[] { ct });
                return new[] {
                    Error(() => new RoleService2().DeleteEntities(cx, new RoleSet(), new[] { role })),
                    Error(() => new CommunicationTypeService2().DeleteEntities(cx, new CommunicationTypeSet(), new[] { ct })),
                    new RoleService2().LoadEntityByKey(cx, id) != null && new CommunicationTypeService2().LoadEntityByKey(cx, id) != null ? "kept" : "deleted"
                };
            }
        }

        [Fact]
        public void RoleIsAddedListedLoadedUpdatedAndDeleted()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var svc = new RoleService2();
            int id = NewInt();
            var name = "r" + NewId();
            // Two roles share a name prefix: "a" gets key id and "b" gets key id + 1. Both are
            // sent in one call, so ChangedEntities should hold two items.
            var r = svc.AddOrUpdateEntities(cx, new RoleSet(), new[] { new Role { ID = id, RoleName = name + "a", ApplicationID = app, RolePriority = 1 }, new Role { ID = id + 1, RoleName = name + "b", ApplicationID = app, RolePriority = 2 } });
            Assert.Equal(2, r.ChangedEntities.Length);

            // The filter keeps only this test's roles by name prefix. Descending RoleName puts
            // "…b" (id + 1) before "…a" (id).
            var l = svc.QueryDatabase(cx, new RoleSet(), Q(new[] { "RoleName", "desc" }, "RoleName", "starts with", "\"" + name + "\""));
            Assert.Equal(new[] { id + 1, id }, l.Select(e => e.ID));

            var role = svc.LoadEntityByKey(cx, id);
            // StartAutoUpdating is switched on before the change, the same order used for each
            // loaded entity these tests update, except ShortMessageType, which sets
            // IsTypeLabelModified.
            role.StartAutoUpdating = true;
            role.RolePriority = 9;
            svc.AddOrUpdateEntities(cx, new RoleSet(), new[] { role });
            Assert.Equal(9, svc.LoadEntityByKey(cx, id).RolePriority);

            // Only the role with key id is deleted. The test expects id + 1 to remain, so the
            // delete goes by entity and does not touch the other role with the same name prefix.
            svc.DeleteEntities(cx, new RoleSet(), new[] { role });
            Assert.Null(svc.LoadEntityByKey(cx, id));
            Assert.NotNull(svc.LoadEntityByKey(cx, id + 1));
        }

        [Fact]
        public void EventCalendarsComeFilteredSortedAndPaged()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var user = NewUser(cx);
            var svc = new EventCalendarService2();
            var pre = "ev" + NewId();
            // Titles go in as b, c, a, so the sorted result below cannot just be the insertion
            // order. The IDs are pre + title.
            var evs = new[] { "b", "c", "a" }.Select(s => new EventCalendar { ID = pre + s, CreateDate = DateTime.UtcNow, StartDate = DateTime.UtcNow, Title = s, ApplicationID = app, CreatedUserID = user, UserID = user }).ToArray();
            Assert.Equal(3, svc.AddOrUpdateEntities(cx, new EventCalendarSet(), evs).ChangedEntities.Length);
            // Filters on the ID prefix and sorts by Title ascending, giving a, b, c.
            var q = Q(new[] { "Title", "asc" }, "ID", "starts with", "\"" + pre + "\"");

            Assert.Equal(new[] { "a", "b", "c" }, svc.QueryDatabase(cx, new EventCalendarSet(), q).Select(e => e.Title));
            // PageSize_ 2 over three matching rows gives ceil(3 / 2) = 2 pages, both inside one
            // block of up to 10.
            var set = new EventCalendarSet { PageSize_ = 2, PageBlockSize = 10 };
            Assert.Equal(2, svc.NextPageBlock(cx, set, q, null).Pages.Length);
            // A null last item asks for the first page: a and b.
            var first = svc.GetPageItems(cx, set, q, null).ToList();
            Assert.Equal(new[] { "a", "b" }, first.Select(e => e.Title));
            // Passing the last item of the previous page as the position gives the page after it,
            // which holds only "c".
            Assert.Equal(new[] { "c" }, svc.GetPageItems(cx, set, q, first.Last()).Select(e => e.Title));
        }

        [Fact]
        public void TextFieldIsWrittenApartAndKeptByEntityUpdates()
        {
            var cx = Cx();
            var app = NewApp(cx);
            int rid = NewInt();
            var roles = new RoleService2();
            roles.AddOrUpdateEntities(cx, new RoleSet(), new[] { new Role { ID = rid, RoleName = "r" + NewId(), ApplicationID = app } });
            // The description is written by its own call after the row exists, and read back by
            // key without loading the entity.
            roles.UpdateEntityDescription(cx, rid, "role text");
            Assert.Equal("role text", roles.LoadEntityDescription(cx, rid));

            // Communication: an update of the address with a comment that was never loaded keeps
            // the stored comment.
            int tid = NewInt();
            new CommunicationTypeService2().AddOrUpdateEntities(cx, new CommunicationTypeSet(), new[] { new CommunicationType { ID = tid, TypeName = "t" + NewId() } });
            var svc = new CommunicationService2();
            var cid = "c" + NewId();
            // The CommunicationType added just above must exist first, since TypeID points to it.
            // The user is made inline.
            svc.AddOrUpdateEntities(cx, new CommunicationSet(), new[] { new Communication { ID = cid, AddressInfo = "a@x.org", ApplicationID = app, TypeID = tid, UserID = NewUser(cx) } });
            svc.UpdateEntityComment(cx, cid, "call in the morning");
            var c = svc.LoadEntityByKey(cx, cid);
            c.StartAutoUpdating = true;
            c.AddressInfo = "b@x.org";
            svc.AddOrUpdateEntities(cx, new CommunicationSet(), new[] { c });
            Assert.Equal("b@x.org", svc.LoadEntityByKey(cx, cid).AddressInfo);
            Assert.Equal("call in the morning", svc.LoadEntityComment(cx, cid));
        }

        [Fact]
        public void MemberCallbackNeedsItsMemberAndIsLoadedByItsFourKeys()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var user = NewUser(cx);
            var svc = new MemberCallbackService2();
            // No UserAppMember exists yet for this application and user, which is what makes the
            // first add below fail.
            var mc = new MemberCallback { ChannelID = "ch" + NewId(), HubID = "hub", ApplicationID = app, UserID = user, LastActiveDate = DateTime.UtcNow, ConnectionID = "c1" };

            // The store's foreign key error reaches the caller as a fault; with IgnoreInvalideItems
            // the entity is only marked not applicable (32) and not stored.
            var f = Assert.Throws<FaultException>(() => svc.AddOrUpdateEntities(cx, new MemberCallbackSet(), new[] { mc }));
            Assert.Contains("Foreign key invalid!", f.Message);
            cx.IgnoreInvalideItems = true;
            // Masking with 32 isolates that one status bit, so the result is 32 exactly when it is
            // set, whatever other bits OpStatus has.
            Assert.Equal(32, svc.AddOrUpdateEntities(cx, new MemberCallbackSet(), new[] { mc }).ChangedEntities[0].OpStatus & 32);
            Assert.Null(svc.LoadEntityByKey(cx, mc.ChannelID, "hub", app, user));

            // Adding the member for this application and user makes the same MemberCallback
            // acceptable. The test expects a single changed entity on the next add.
            new UserAppMemberService2().AddOrUpdateEntities(cx, new UserAppMemberSet(), new[] { new UserAppMember { ApplicationID = app, UserID = user, Email = "m@x.org", MemberStatus = "on" } });
            Assert.Single(svc.AddOrUpdateEntities(cx, new MemberCallbackSet(), new[] { mc }).ChangedEntities);
            // The key order is ChannelID, HubID, ApplicationID, UserID. Changing only the hub on
            // the next line finds nothing.
            Assert.Equal("c1", svc.LoadEntityByKey(cx, mc.ChannelID, "hub", app, user).ConnectionID);
            Assert.Null(svc.LoadEntityByKey(cx, mc.ChannelID, "other-hub", app, user));
        }

        [Fact]
        public void QueuedEntitiesAreWrittenAfterTheQueueDelay()
        {
            var cx = Cx();
            // A CallerID unique to this run, under which the enqueue is made.
            cx.CallerID = "queue" + NewId();
            var svc = new EventTypeService2();
            int id = NewInt();
            svc.EnqueueNewOrUpdateEntities(cx, new EventTypeSet(), new[] { new EventType { ID = id, EventTypeName = "e" + NewId() } });
            // Right after the enqueue the row is not in the store yet, which shows the write is
            // deferred.
            Assert.Null(svc.LoadEntityByKey(cx, id));
            // Polls up to 40 times with 500 ms between tries, about 20 s, and stops as soon as the
            // row loads.
            for (int i = 0; i < 40 && svc.LoadEntityByKey(cx, id) == null; i++)
                Thread.Sleep(500);
            Assert.NotNull(svc.LoadEntityByKey(cx, id));
        }

        [Fact]
        public void ReadsAreCachedUnlessDirectDataAccess()
        {
            // This context uses the read cache, for the add, the first read and the later stale
            // read.
            var cx = Cx(false);
            var svc = new MemberNotificationTypeService2();
            int id = NewInt();
            svc.AddOrUpdateEntities(cx, new MemberNotificationTypeSet(), new[] { new MemberNotificationType { ID = id, TypeName = "old" } });
            // This read through the cached context is expected to fill the cache with "old".
            Assert.Equal("old", svc.LoadEntityByKey(cx, id).TypeName);
            // The entity to change is loaded through a direct context, so it comes from the store
            // and not the cache.
            var t = svc.LoadEntityByKey(Cx(), id);
            t.StartAutoUpdating = true;
            t.TypeName = "new";
            svc.AddOrUpdateEntities(cx, new MemberNotificationTypeSet(), new[] { t });

            // A new service instance with the cached context still sees "old", so the cached value
            // outlives the service instance that read it.
            Assert.Equal("old", new MemberNotificationTypeService2().LoadEntityByKey(cx, id).TypeName);
            // A direct read shows that the store itself holds "new".
            Assert.Equal("new", svc.LoadEntityByKey(Cx(), id).TypeName);
        }

        [Fact]
        public void DisabledAddOrUpdateIsRefused()
        {
            // Indexes 0 to 3 are the four refused add calls and index 4 is the storage check, as
            // returned by DisabledOps.AddOrUpdate.
            var r = RunWithSettingTrue("DisableAddOrUpdateOp", d => d.AddOrUpdate());
            Assert.All(r.Take(4), m => Assert.Contains("Add or update is disabled", m));
            Assert.Equal("nothing stored", r[4]);
        }

        [Fact]
        public void DisabledDeleteIsRefused()
        {
            // Indexes 0 and 1 are the two refused deletes and index 2 tells whether both rows
            // survived.
            var r = RunWithSettingTrue("DisableDeleteOp", d => d.Delete());
            Assert.All(r.Take(2), m => Assert.Contains("Delete operation is disabled", m));
            Assert.Equal("kept", r[2]);
        }

        [Fact]
        public void MissingKeyGivesNull()
        {
            var cx = Cx();
            // A key that was never stored gives null, not an exception, both for the entity and
            // for its description text.
            Assert.Null(new EventCalendarService2().LoadEntityByKey(cx, "no-such-event"));
            Assert.Null(new EventCalendarService2().LoadEntityDescription(cx, "no-such-event"));
            // -5 cannot come from NewInt, so it serves as an absent integer key.
            Assert.Null(new CommunicationTypeService2().LoadEntityByKey(cx, -5));
            Assert.Null(new RoleService2().LoadEntityDescription(cx, -5));
            // Blob loads of an absent key also give null.
            Assert.Null(new ShortMessageAttachmentService2().LoadEntityMsgData(cx, "no-such-attachment"));
            Assert.Null(new ShortMessageService2().LoadEntityMsgData(cx, "no-such-message"));
        }

        [Fact]
        public void CachedLimitedQueriesTakeNoQueryExpression()
        {
            var cx = Cx(false);
            // With a null query expression the limited query is accepted both direct and cached,
            // and both should return the same count of rows.
            Assert.Equal(new ShortMessageTypeService2().QueryDatabaseLimited(Cx(), new ShortMessageTypeSet(), null, 1000).Count(), new ShortMessageTypeService2().QueryDatabaseLimited(cx, new ShortMessageTypeSet(), null, 1000).Count());
            Assert.NotNull(new UserProfileTypeService2().QueryDatabaseLimited(cx, new UserProfileTypeSet(), null, 5));
            Assert.NotNull(new ShortMessageService2().QueryDatabaseLimited(cx, new ShortMessageSet(), null, 5));
            Assert.NotNull(new ShortMessageService2().ConstraintQueryLimited(cx, new ShortMessageSet(), new ShortMessageSetConstraints(), null, 5));
            Assert.NotNull(new EventCalendarService2().QueryDatabaseLimited(cx, new EventCalendarSet(), null, 5));
            Assert.NotNull(new EventCalendarService2().ConstraintQueryLimited(cx, new EventCalendarSet(), new EventCalendarSetConstraints(), null, 5));
        }

        [Fact]
        public void AFailedEnqueueLeavesTheReadCacheUsable()
        {
            var cx = Cx(false);
            // A null CallerID makes each enqueue below throw ArgumentNullException, even with an
            // empty array of entities.
            cx.CallerID = null;
            Assert.Throws<ArgumentNullException>(() => new CommunicationService2().EnqueueNewOrUpdateEntities(cx, new CommunicationSet(), new Communication[0]));
            Assert.Throws<ArgumentNullException>(() => new ShortMessageTypeService2().EnqueueNewOrUpdateEntities(cx, new ShortMessageTypeSet(), new ShortMessageType[0]));
            Assert.Throws<ArgumentNullException>(() => new EventTypeService2().EnqueueNewOrUpdateEntities(cx, new EventTypeSet(), new EventType[0]));

            // cached reads on another thread do not wait for a lock that the failed enqueue kept
            var read = new Thread(() =>
            {
                new CommunicationService2().LoadEntityByKey(Cx(false), "no-such-communication");
                new ShortMessageTypeService2().LoadEntityByKey(Cx(false), -5);
                new EventTypeService2().LoadEntityByKey(Cx(false), -5);
            });
            // A background thread cannot keep the test process alive if the reads stay blocked.
            read.IsBackground = true;
            read.Start();
            // Join returns false if the three reads have not finished within 10 s.
            Assert.True(read.Join(10000));
        }

        [Fact]
        public void SetInfoCountsUnderAFilterAndUpdatesAndDeletes()
        {
            var cx = Cx();
            var svc = new ShortMessageTypeService2();
            var name = "t" + NewId();
            int id = NewInt();
            // Two types, where the second name is the first plus "x", so an exact name filter must
            // count only one.
            var r = svc.AddOrUpdateEntities(cx, new ShortMessageTypeSet(), new[] { new ShortMessageType { ID = id, TypeName = name }, new ShortMessageType { ID = id + 1, TypeName = name + "x" } });
            Assert.Equal(2, r.ChangedEntities.Length);

            // The filter string compares TypeName for equality with the quoted name, so name + "x"
            // is not counted.
            Assert.Equal(1, svc.GetSetInfo(cx, "TypeName == \"" + name + "\"").EntityCount);
            var t = svc.LoadEntityByKey(cx, id);
            t.TypeLabel = "Plain";
            // Here the change is marked through IsTypeLabelModified, not StartAutoUpdating.
            t.IsTypeLabelModified = true;
            svc.AddOrUpdateEntities(cx, new ShortMessageTypeSet(), new[] { t });
            Assert.Equal("Plain", svc.LoadEntityByKey(cx, id).TypeLabel);
            svc.DeleteEntities(cx, new ShortMessageTypeSet(), new[] { t });
            Assert.Null(svc.LoadEntityByKey(cx, id));
            Assert.NotNull(svc.LoadEntityByKey(cx, id + 1));
        }

        [Fact]
        public void MemberAddCascadesItsNewGroup()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var u = NewUser(cx);
            var gt = new UserGroupType { ID = NewInt(), KindName = "k" + NewId() };
            new UserGroupTypeService2().AddOrUpdateEntities(cx, new UserGroupTypeSet(), new[] { gt });
            var g = new UserGroup { ID = "g" + NewId(), GroupName = "g", ApplicationID = app, GroupTypeID = gt.ID };
            var svc = new UserGroupMemberService2();

            // The UserGroup g is never added on its own. It goes only as UserGroupRef of the new
            // member, and the test expects no conflicts.
            var r = svc.AddOrUpdateEntities(cx, new UserGroupMemberSet(), new[] { new UserGroupMember { UserGroupID = g.ID, UserID = u, UserGroupRef = g } });
            Assert.Empty(r.ConflictEntities);
            // The member's key order is UserGroupID, UserID. MaterializeUserGroupRef then loads
            // the group stored along with it.
            Assert.Equal("g", svc.MaterializeUserGroupRef(cx, svc.LoadEntityByKey(cx, g.ID, u)).GroupName);
        }

        [Fact]
        public void UserGraphCarriesDetailsUnlessExcluded()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var u = NewUser(cx);
            var d = new UserDetail { ID = "d" + NewId(), CreateDate = DateTime.UtcNow, ApplicationID = app, UserID = u, Gender = "F" };
            var ds = new UserDetailService2();
            ds.AddOrUpdateEntities(cx, new UserDetailSet(), new[] { d });
            // The description is written separately, and the graph load below should carry it with
            // the detail.
            ds.UpdateEntityDescription(cx, d.ID, "about me");
            var svc = new UserService2();

            // With nulls for both optional arguments the graph includes the user's details, here
            // exactly one.
            var g = svc.LoadEntityGraphRecurs(cx, u, null, null);
            Assert.Equal("about me", Assert.Single(g.ChangedUserDetails).Description);
            // With UserDetail in the exclusion array, ChangedUserDetails is null, not an empty
            // array.
            Assert.Null(svc.LoadEntityGraphRecurs(cx, u, new[] { EntitySetType.UserDetail }, null).ChangedUserDetails);
            // LoadEntityByNature with application and user finds the single detail made above.
            Assert.Equal(d.ID, Assert.Single(ds.LoadEntityByNature(cx, app, u)).ID);
        }

        [Fact]
        public void SetConstraintsGroupRowsByTheirKeys()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var u = NewUser(cx);
            int rid = NewInt();
            new RoleService2().AddOrUpdateEntities(cx, new RoleSet(), new[] { new Role { ID = rid, RoleName = "r1", ApplicationID = app }, new Role { ID = rid + 1, RoleName = "r2", ApplicationID = app } });
            var svc = new UsersInRoleService2();
            svc.AddOrUpdateEntities(cx, new UsersInRoleSet(), new[] {
                new UsersInRole { RoleID = rid, UserID = u, AssignDate = DateTime.UtcNow, SubPriority = 1 },
                new UsersInRole { RoleID = rid + 1, UserID = u, AssignDate = DateTime.UtcNow, SubPriority = 2 } });
            // The set filter selects this user's rows. EntityCount 1000 is given for the set that
            // the constraints are taken from.
            var set = new UsersInRoleSet { SetFilter = "UserID == \"" + u + "\"", EntityCount = 1000 };

            var c = svc.QuerySetConstraints(cx, set, null, 10, null);
            // Two rows for the user, one per role, so AllCounts is 2 and each role key appears
            // once.
            Assert.Equal(2, c.AllCounts);
            Assert.Equal(new[] { rid, rid + 1 }, c.AvailableOnes.Select(k => k.RoleIDWrap.KeyValue).OrderBy(x => x));
            // The constraint key of the second role, passed to ConstraintQuery, gives just that
            // row, which is identified by its SubPriority of 2.
            var one = Assert.Single(svc.ConstraintQuery(cx, new UsersInRoleSet(), c.AvailableOnes.First(k => k.RoleIDWrap.KeyValue == rid + 1), null));
            Assert.Equal(2, one.SubPriority);
        }

        [Fact]
        public void BlobFieldIsStoredAndLoaded()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var us = new[] { NewUser(cx), NewUser(cx) };
            int tid = NewInt();
            new ShortMessageTypeService2().AddOrUpdateEntities(cx, new ShortMessageTypeSet(), new[] { new ShortMessageType { ID = tid, TypeName = "t" + NewId() } });
            var m = new ShortMessage { ID = "m" + NewId(), CreatedDate = DateTime.UtcNow, MsgText = "hi", ApplicationID = app, FromID = us[0], ToID = us[1], TypeID = tid };
            var svc = new ShortMessageService2();
            // The ShortMessageType and both users must exist first. The test expects no conflicts.
            Assert.Empty(svc.AddOrUpdateEntities(cx, new ShortMessageSet(), new[] { m }).ConflictEntities);

            // The byte field is written by its own call and read back whole, byte for byte.
            svc.UpdateEntityMsgData(cx, m.ID, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, svc.LoadEntityMsgData(cx, m.ID));
        }

        [Fact]
        public void QueuedEntitiesOfAFailedWriteAreWrittenByTheNextOne()
        {
            var cx = Cx();
            // A CallerID unique to this run, under which both enqueues are made.
            cx.CallerID = "queue" + NewId();
            var app = NewApp(cx);
            var user = NewUser(cx);
            int rid = NewInt();
            var mcs = new MemberCallbackService2();
            var uirs = new UsersInRoleService2();
            var mc = new MemberCallback { ChannelID = "ch" + NewId(), HubID = "hub", ApplicationID = app, UserID = user, LastActiveDate = DateTime.UtcNow, ConnectionID = "c1" };

            // the first writes (after 5 s) fail: the member and the role are added only after them
            mcs.EnqueueNewOrUpdateEntities(cx, new MemberCallbackSet(), new[] { mc });
            uirs.EnqueueNewOrUpdateEntities(cx, new UsersInRoleSet(), new[] { new UsersInRole { RoleID = rid, UserID = user, AssignDate = DateTime.UtcNow } });
            // 8 s is longer than the 5 s delay of the first queued write, so that write runs and
            // fails before the parent rows exist.
            Thread.Sleep(8000);
            new UserAppMemberService2().AddOrUpdateEntities(cx, new UserAppMemberSet(), new[] { new UserAppMember { ApplicationID = app, UserID = user, Email = "m@x.org", MemberStatus = "on" } });
            new RoleService2().AddOrUpdateEntities(cx, new RoleSet(), new[] { new Role { ID = rid, RoleName = "r" + NewId(), ApplicationID = app } });
            // Polls up to 30 times with 500 ms between tries, about 15 s, until both queued rows
            // load after the next write.
            for (int i = 0; i < 30 && (mcs.LoadEntityByKey(cx, mc.ChannelID, "hub", app, user) == null || uirs.LoadEntityByKey(cx, rid, user) == null); i++)
                Thread.Sleep(500);
            Assert.NotNull(mcs.LoadEntityByKey(cx, mc.ChannelID, "hub", app, user));
            Assert.NotNull(uirs.LoadEntityByKey(cx, rid, user));
        }
    }
}
