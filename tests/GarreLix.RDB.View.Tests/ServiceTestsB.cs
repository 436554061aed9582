using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using Xunit;

namespace GarreLix.RDB.View.Tests
{
    /// <summary>
    /// Part 003's data services (J4) called as the WCF host calls them (the SOAP classes
    /// XService2 over the store TestHost registers): paging, graphs, lookups by nature, set
    /// constraints, related entities, text and blob fields, a missing key.
    /// </summary>
    public class ServiceTestsB
    {
        static CallContext Cx() { TestHost.Start(); return new CallContext { CallerID = "tests", DirectDataAccess = true }; }

        static string NewId() { return Guid.NewGuid().ToString("N"); }

        static int NewInt() { return new Random().Next(1000000, int.MaxValue / 2); }

        static List<QToken> Tks(params string[] names) { return names.Select(n => new QToken { TkName = n }).ToList(); }

        static Application_ NewApp(CallContext cx)
        {
            var app = new Application_ { ID = "app" + NewId(), Name = "app" + NewId(), DisplayName = "App" };
            new Application_Service2().AddOrUpdateEntities(cx, new Application_Set(), new[] { app });
            return app;
        }

        static User[] NewUsers(CallContext cx, int n)
        {
            var us = Enumerable.Range(0, n).Select(i => new User { Username = "u" + NewId(), FirstName = "F" + i, CreateOn = DateTime.UtcNow, IsApproved = true }).ToArray();
            return new UserService2().AddOrUpdateEntities(cx, new UserSet(), us).ChangedEntities.Select(r => r.UpdatedItem).ToArray();
        }

        [Fact]
        public void PagesComeSortedAndFiltered()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var us = NewUsers(cx, 3);
            var svc = new UserAppMemberService2();
            var ms = new[] { "b", "c", "a" }.Select((e, i) => new UserAppMember { ApplicationID = app.ID, UserID = us[i].ID, Email = e + "@x.org", MemberStatus = "on" }).ToArray();
            Assert.Equal(3, svc.AddOrUpdateEntities(cx, new UserAppMemberSet(), ms).ChangedEntities.Length);
            var set = new UserAppMemberSet { PageSize_ = 2, PageBlockSize = 10 };
            var q = new QueryExpresion { FilterTks = Tks("ApplicationID", "==", "\"" + app.ID + "\""), OrderTks = Tks("Email", "desc") };

            var block = svc.NextPageBlock(cx, set, q, null);
            Assert.Equal(2, block.Pages.Length);
            var first = svc.GetPageItems(cx, set, q, null).ToList();
            Assert.Equal(new[] { "c@x.org", "b@x.org" }, first.Select(m => m.Email));
            Assert.Equal(new[] { "a@x.org" }, svc.GetPageItems(cx, set, q, first.Last()).Select(m => m.Email));
        }

        [Fact]
        public void SetInfoCountsUnderAFilterAndUpdatesAndDeletes()
        {
            var cx = Cx();
            var svc = new ShortMessageTypeService2();
            var name = "t" + NewId();
            int id = NewInt();
            var r = svc.AddOrUpdateEntities(cx, new ShortMessageTypeSet(), new[] { new ShortMessageType { ID = id, TypeName = name }, new ShortMessageType { ID = id + 1, TypeName = name + "x" } });
            Assert.Equal(2, r.ChangedEntities.Length);

            Assert.Equal(1, svc.GetSetInfo(cx, "TypeName == \"" + name + "\"").EntityCount);
            var t = svc.LoadEntityByKey(cx, id);
            t.TypeLabel = "Plain";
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
            var u = NewUsers(cx, 1)[0];
            var gt = new UserGroupType { ID = NewInt(), KindName = "k" + NewId() };
            new UserGroupTypeService2().AddOrUpdateEntities(cx, new UserGroupTypeSet(), new[] { gt });
            var g = new UserGroup { ID = "g" + NewId(), GroupName = "g", ApplicationID = app.ID, GroupTypeID = gt.ID };
            var svc = new UserGroupMemberService2();

            var r = svc.AddOrUpdateEntities(cx, new UserGroupMemberSet(), new[] { new UserGroupMember { UserGroupID = g.ID, UserID = u.ID, UserGroupRef = g } });
            Assert.Empty(r.ConflictEntities);
            Assert.Equal("g", svc.MaterializeUserGroupRef(cx, svc.LoadEntityByKey(cx, g.ID, u.ID)).GroupName);
        }

        [Fact]
        public void UserGraphCarriesDetailsUnlessExcluded()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var u = NewUsers(cx, 1)[0];
            var d = new UserDetail { ID = "d" + NewId(), CreateDate = DateTime.UtcNow, ApplicationID = app.ID, UserID = u.ID, Gender = "F" };
            var ds = new UserDetailService2();
            ds.AddOrUpdateEntities(cx, new UserDetailSet(), new[] { d });
            ds.UpdateEntityDescription(cx, d.ID, "about me");
            var svc = new UserService2();

            var g = svc.LoadEntityGraphRecurs(cx, u.ID, null, null);
            Assert.Equal("about me", Assert.Single(g.ChangedUserDetails).Description);
            Assert.Null(svc.LoadEntityGraphRecurs(cx, u.ID, new[] { EntitySetType.UserDetail }, null).ChangedUserDetails);
            Assert.Equal(d.ID, Assert.Single(ds.LoadEntityByNature(cx, app.ID, u.ID)).ID);
        }

        [Fact]
        public void SetConstraintsGroupRowsByTheirKeys()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var u = NewUsers(cx, 1)[0];
            int rid = NewInt();
            new RoleService2().AddOrUpdateEntities(cx, new RoleSet(), new[] { new Role { ID = rid, RoleName = "r1", ApplicationID = app.ID }, new Role { ID = rid + 1, RoleName = "r2", ApplicationID = app.ID } });
            var svc = new UsersInRoleService2();
            svc.AddOrUpdateEntities(cx, new UsersInRoleSet(), new[] {
                new UsersInRole { RoleID = rid, UserID = u.ID, AssignDate = DateTime.UtcNow, SubPriority = 1 },
                new UsersInRole { RoleID = rid + 1, UserID = u.ID, AssignDate = DateTime.UtcNow, SubPriority = 2 } });
            var set = new UsersInRoleSet { SetFilter = "UserID == \"" + u.ID + "\"", EntityCount = 1000 };

            var c = svc.QuerySetConstraints(cx, set, null, 10, null);
            Assert.Equal(2, c.AllCounts);
            Assert.Equal(new[] { rid, rid + 1 }, c.AvailableOnes.Select(k => k.RoleIDWrap.KeyValue).OrderBy(x => x));
            var one = Assert.Single(svc.ConstraintQuery(cx, new UsersInRoleSet(), c.AvailableOnes.First(k => k.RoleIDWrap.KeyValue == rid + 1), null));
            Assert.Equal(2, one.SubPriority);
        }

        [Fact]
        public void BlobFieldIsStoredAndLoaded()
        {
            var cx = Cx();
            var app = NewApp(cx);
            var us = NewUsers(cx, 2);
            int tid = NewInt();
            new ShortMessageTypeService2().AddOrUpdateEntities(cx, new ShortMessageTypeSet(), new[] { new ShortMessageType { ID = tid, TypeName = "t" + NewId() } });
            var m = new ShortMessage { ID = "m" + NewId(), CreatedDate = DateTime.UtcNow, MsgText = "hi", ApplicationID = app.ID, FromID = us[0].ID, ToID = us[1].ID, TypeID = tid };
            var svc = new ShortMessageService2();
            Assert.Empty(svc.AddOrUpdateEntities(cx, new ShortMessageSet(), new[] { m }).ConflictEntities);

            svc.UpdateEntityMsgData(cx, m.ID, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, svc.LoadEntityMsgData(cx, m.ID));
            Assert.Null(svc.LoadEntityMsgData(cx, "no-such-message"));
        }

        [Fact]
        public void MissingKeyGivesNull()
        {
            var cx = Cx();
            Assert.Null(new UserDetailService2().LoadEntityByKey(cx, "no-such-detail"));
            Assert.Null(new UserAssocInvitationService2().LoadEntityByKey(cx, "nobody", "nobody-else"));
        }
    }
}
