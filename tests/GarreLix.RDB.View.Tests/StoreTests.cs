/*
 * Exercises the shared in-memory repository family that TestHost.Start sets up. Rows are written
 * through the per-set repos, saved to and reloaded from a folder of .xtable files, then compared
 * field by field and walked through their links. The other tests check that graph loads of unknown
 * keys give null and that rows naming absent parents are refused, or only flagged when the call
 * context ignores invalid items. Keys come from a new Guid or a random number, because every test
 * uses the same store.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Demo;
using Xunit;

namespace GarreLix.RDB.View.Tests
{
    /// <summary>
    /// Part 001's in-memory store as the program joins it: rows of related sets, the
    /// foreign key rule, and SaveDatabase / LoadDatabase of the .xtable files.
    /// </summary>
    public class StoreTests
    {
        /// <summary>
        /// Starts the host first so RepoFamily is set, then returns that same shared family on each
        /// call.
        /// </summary>
        static MembershipPlusRepoBase Db()
        {
            TestHost.Start();
            return MembershipPlusServiceImpl.RepoFamily;
        }

        static string NewId() { return Guid.NewGuid().ToString("N"); }

        /// <summary>Every [DataMember] of a plain value type holds the same value in both rows.</summary>
        static void SameRow(object expected, object actual)
        {
            // A null row fails here, before the reflection below reads it.
            Assert.NotNull(actual);
            // Only [DataMember] properties are compared, including attributes declared on base
            // classes.
            foreach (var p in expected.GetType().GetProperties().Where(p => p.IsDefined(typeof(DataMemberAttribute), true)))
            {
                // Nullable types are unwrapped, so an int? compares like an int.
                var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                // Reference-typed members such as related rows are skipped. Byte arrays are
                // compared by content, with null read as empty, because Equals on arrays compares
                // references.
                if (t.IsPrimitive || t == typeof(string) || t == typeof(DateTime) || t == typeof(byte[]))
                    Assert.True(Equals(p.GetValue(expected), p.GetValue(actual)) || (t == typeof(byte[]) && ((byte[])p.GetValue(expected) ?? new byte[0]).SequenceEqual((byte[])p.GetValue(actual) ?? new byte[0])),
                        expected.GetType().Name + "." + p.Name + ": " + p.GetValue(expected) + " != " + p.GetValue(actual));
            }
        }

        [Fact]
        public void SavedRowsLoadBackWithTheirRelations()
        {
            var db = Db();
            // Each run saves to its own folder under App_Data, so its files do not mix with other
            // runs.
            var dir = Path.Combine(TestHost.AppPath, "App_Data", "MembershipPlus", "Data-" + NewId());
            Directory.CreateDirectory(dir);
            db.LoadDatabase(dir);   // as Application_Start does; SaveDatabase writes only after a load
            var cntx = new CallContext();
            var k = NewId();
            // The range keeps rid + 1 below int.MaxValue and makes a clash with another run
            // unlikely; tid reuses the value for group types and communication types, which are
            // separate sets.
            int rid = new Random().Next(1000000, int.MaxValue / 2), tid = rid;

            var app = new Application_ { ID = "app" + k, Name = "app" + k, DisplayName = "App" };
            db.CreateApplication_Repo().RepoAddOrUpdate(cntx, app);
            // The child role names rid as ParentID, so it is added after the parent for its
            // foreign key to be accepted.
            var role = new Role { ID = rid, RoleName = "Admins", ApplicationID = app.ID, RolePriority = 7, DisplayName = "Administrators" };
            var child = new Role { ID = rid + 1, RoleName = "Helpers", ApplicationID = app.ID, ParentID = rid };
            db.CreateRoleRepo().RepoAddOrUpdate(cntx, role);
            db.CreateRoleRepo().RepoAddOrUpdate(cntx, child);
            // No ID is given; later rows use user.ID as the add left it on the object.
            var user = new User { Username = "u" + k, FirstName = "Ann", CreateOn = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), IsApproved = true };
            db.CreateUserRepo().RepoAddOrUpdate(cntx, user);
            var uir = new UsersInRole { RoleID = rid, UserID = user.ID, AssignDate = new DateTime(2021, 5, 6, 0, 0, 0, DateTimeKind.Utc), SubPriority = 2 };
            db.CreateUsersInRoleRepo().RepoAddOrUpdate(cntx, uir);
            var gtype = new UserGroupType { ID = tid, KindName = "team" + k };
            db.CreateUserGroupTypeRepo().RepoAddOrUpdate(cntx, gtype);
            var group = new UserGroup { GroupName = "g" + k, ApplicationID = app.ID, GroupTypeID = tid };
            db.CreateUserGroupRepo().RepoAddOrUpdate(cntx, group);
            var member = new UserGroupMember { UserGroupID = group.ID, UserID = user.ID, SubscribedTo = true };
            db.CreateUserGroupMemberRepo().RepoAddOrUpdate(cntx, member);
            var ctype = new CommunicationType { ID = tid, TypeName = "mail" + k };
            db.CreateCommunicationTypeRepo().RepoAddOrUpdate(cntx, ctype);
            var comm = new Communication { AddressInfo = "ann@example.org", Comment = "work", ApplicationID = app.ID, TypeID = tid, UserID = user.ID };
            db.CreateCommunicationRepo().RepoAddOrUpdate(cntx, comm);

            // text fields load on demand and are written through their own call
            db.CreateRoleRepo().RepoUpdateEntityDescription(cntx, rid, "role text");
            db.CreateUserGroupRepo().RepoUpdateEntityGroupDescription(cntx, group.ID, "group text");

            // Ordering by ID makes roles[0] the parent and roles[1] the child in both snapshots.
            Role[] roles = db.CreateRoleRepo().RepoQueryAll(cntx, null).Where(r => r.ApplicationID == app.ID).OrderBy(r => r.ID).ToArray();
            // These before-save rows, in this order, are compared one by one with the after-load
            // lookups.
            var before = new object[] { db.CreateApplication_Repo().RepoLookupByKey(cntx, app.ID), roles[0], roles[1],
                db.CreateUsersInRoleRepo().RepoLookupByKey(cntx, rid, user.ID), db.CreateUserGroupTypeRepo().RepoLookupByKey(cntx, tid),
                db.CreateUserGroupRepo().RepoLookupByKey(cntx, group.ID), db.CreateUserGroupMemberRepo().RepoLookupByKey(cntx, group.ID, user.ID),
                db.CreateCommunicationTypeRepo().RepoLookupByKey(cntx, tid), db.CreateCommunicationRepo().RepoLookupByKey(cntx, comm.ID) };
            db.SaveDatabase(dir);
            // Each set is written as a file named after its entity, e.g. Role.xtable.
            Assert.True(File.Exists(Path.Combine(dir, "Role.xtable")));

            // rows gone from memory must come back from the files
            db.CreateRoleRepo().RepoRemove(cntx, child);
            // The assertion below expects removing the group to take its member row with it.
            db.CreateUserGroupRepo().RepoRemove(cntx, group);
            Assert.Null(db.CreateUserGroupMemberRepo().RepoLookupByKey(cntx, group.ID, user.ID));
            // The load goes through a new MembershipPlusRepo, but the rows are then read through
            // db, so it fills the store db reads.
            new MembershipPlusRepo().LoadDatabase(dir);

            roles = db.CreateRoleRepo().RepoQueryAll(cntx, null).Where(r => r.ApplicationID == app.ID).OrderBy(r => r.ID).ToArray();
            var after = new object[] { db.CreateApplication_Repo().RepoLookupByKey(cntx, app.ID), roles[0], roles[1],
                db.CreateUsersInRoleRepo().RepoLookupByKey(cntx, rid, user.ID), db.CreateUserGroupTypeRepo().RepoLookupByKey(cntx, tid),
                db.CreateUserGroupRepo().RepoLookupByKey(cntx, group.ID), db.CreateUserGroupMemberRepo().RepoLookupByKey(cntx, group.ID, user.ID),
                db.CreateCommunicationTypeRepo().RepoLookupByKey(cntx, tid), db.CreateCommunicationRepo().RepoLookupByKey(cntx, comm.ID) };
            // Pairs are compared by position, so before and after must list the same rows in the
            // same order.
            for (int i = 0; i < before.Length; i++)
                SameRow(before[i], after[i]);
            // Item1 of the returned tuple is the text; it is checked apart because SameRow does
            // not compare it.
            Assert.Equal("role text", db.CreateRoleRepo().RepoLoadEntityDescription(cntx, rid).Item1);
            Assert.Equal("group text", db.CreateUserGroupRepo().RepoLoadEntityGroupDescription(cntx, group.ID).Item1);

            // the loaded rows are linked again (InitRelationship): up, down and across sets
            var sRole = db.CreateRoleRepo().RepoQuery(cntx, null).Single(r => r.ID == rid);
            var sChild = db.CreateRoleRepo().RepoQuery(cntx, null).Single(r => r.ID == rid + 1);
            Assert.Equal(app.Name, sRole.Application_Ref.Name);
            Assert.Equal(rid, sChild.UpperRef.ID);
            // The parent's RoleEnum lists only the child, so the link is rebuilt from ParentID
            // alone.
            Assert.Equal(new[] { rid + 1 }, sRole.RoleEnum.Select(r => r.ID).ToArray());
            Assert.Equal(user.ID, sRole.UsersInRoleEnum.Single().UserID);
            var sUir = db.CreateUsersInRoleRepo().RepoQuery(cntx, null).Single(u => u.RoleID == rid);
            Assert.Equal("Admins", sUir.RoleRef.RoleName);
            Assert.Equal(user.Username, sUir.User_UserID.Username);
            var sApp = db.CreateApplication_Repo().RepoQuery(cntx, null).Single(a => a.ID == app.ID);
            // Both roles belong to the application, so its RoleEnum counts 2.
            Assert.Equal(2, sApp.RoleEnum.Count());
            Assert.Equal(group.ID, sApp.UserGroupEnum.Single().ID);
            var sUser = db.CreateUserRepo().RepoQuery(cntx, null).Single(u => u.ID == user.ID);
            Assert.Equal(comm.ID, sUser.CommunicationEnum.Single().ID);
            Assert.Equal(group.ID, sUser.UserGroupMemberEnum.Single().UserGroupID);
            var sGroup = db.CreateUserGroupRepo().RepoQuery(cntx, null).Single(g => g.ID == group.ID);
            Assert.Equal(gtype.KindName, sGroup.UserGroupTypeRef.KindName);
            Assert.Equal(user.ID, sGroup.UserGroupMemberEnum.Single().UserID);
            var sComm = db.CreateCommunicationRepo().RepoQuery(cntx, null).Single(c => c.ID == comm.ID);
            Assert.Equal(ctype.TypeName, sComm.CommunicationTypeRef.TypeName);
            Assert.Equal(user.Username, sComm.UserRef.Username);
        }

        [Fact]
        public void EntityGraphOfAMissingKeyIsNull()
        {
            var db = Db();
            var cntx = new CallContext();
            var k = "no-such-" + NewId();
            // A negative key cannot match the positive random keys the other tests add.
            int n = -new Random().Next(1000000, int.MaxValue / 2);
            Assert.Null(db.CreateAnnouncementRepo().RepoLoadEntityGraphRecurs(cntx, k, null, null));
            Assert.Null(db.CreateApplication_Repo().RepoLoadEntityGraphRecurs(cntx, k, null, null));
            Assert.Null(db.CreateEventCalendarRepo().RepoLoadEntityGraphRecurs(cntx, k, null, null));
            Assert.Null(db.CreateMemberNotificationTypeRepo().RepoLoadEntityGraphRecurs(cntx, n, null, null));
            Assert.Null(db.CreateShortMessageAttachmentRepo().RepoLoadEntityGraphRecurs(cntx, k, null, null));
            Assert.Null(db.CreateShortMessageRepo().RepoLoadEntityGraphRecurs(cntx, k, null, null));
            Assert.Null(db.CreateShortMessageTypeRepo().RepoLoadEntityGraphRecurs(cntx, n, null, null));
            // These sets take composite keys, so the unknown key is passed once for each part.
            Assert.Null(db.CreateUserAssocInvitationRepo().RepoLoadEntityGraphRecurs(cntx, k, k, null, null));
            Assert.Null(db.CreateUserAssociationRepo().RepoLoadEntityGraphRecurs(cntx, k, k, n, null, null));
            Assert.Null(db.CreateUserAssociationTypeRepo().RepoLoadEntityGraphRecurs(cntx, n, null, null));
            Assert.Null(db.CreateUserGroupTypeRepo().RepoLoadEntityGraphRecurs(cntx, n, null, null));
            Assert.Null(db.CreateUserRepo().RepoLoadEntityGraphRecurs(cntx, k, null, null));
        }

        [Fact]
        public void ForeignKeyToMissingRowIsRefused()
        {
            var db = Db();
            var cntx = new CallContext();
            var k = NewId();
            // The application row is added so the second role below fails only on its parent.
            var app = new Application_ { Name = "app" + k };
            db.CreateApplication_Repo().RepoAddOrUpdate(cntx, app);
            int rid = new Random().Next(1000000, int.MaxValue / 2);

            // An ApplicationID with no row throws a plain Exception with this message.
            var ex = Assert.Throws<Exception>(() => db.CreateRoleRepo().RepoAddOrUpdate(cntx, new Role { ID = rid, RoleName = "r", ApplicationID = "no-such-app" }));
            Assert.Equal("Foreign key invalid!", ex.Message);
            // The application exists but the parent role rid + 1 does not, so the add is refused
            // on ParentID.
            ex = Assert.Throws<Exception>(() => db.CreateRoleRepo().RepoAddOrUpdate(cntx, new Role { ID = rid, RoleName = "r", ApplicationID = app.ID, ParentID = rid + 1 }));
            Assert.Equal("Foreign key invalid!", ex.Message);
            // Neither refused add left a row under rid.
            Assert.Null(db.CreateRoleRepo().RepoLookupByKey(cntx, rid));

            // Neither the group nor the user exists, and the add throws the same way.
            ex = Assert.Throws<Exception>(() => db.CreateUserGroupMemberRepo().RepoAddOrUpdate(cntx, new UserGroupMember { UserGroupID = "no-group", UserID = "no-user" }));
            Assert.Equal("Foreign key invalid!", ex.Message);

            // IgnoreInvalideItems: the row is skipped and reported, not thrown
            var ignoring = new CallContext { IgnoreInvalideItems = true };
            // With IgnoreInvalideItems the add returns instead of throwing, and its OpStatus
            // carries the IgnoredInvalidated bit.
            var res = db.CreateUsersInRoleRepo().RepoAddOrUpdate(ignoring, new UsersInRole { RoleID = rid, UserID = "no-user" });
            Assert.NotEqual(0, res.OpStatus & OpReturn.IgnoredInvalidated);
            // The flagged row was not stored.
            Assert.Null(db.CreateUsersInRoleRepo().RepoLookupByKey(cntx, rid, "no-user"));
            var cres = db.CreateCommunicationRepo().RepoAddOrUpdate(ignoring, new Communication { AddressInfo = "x", ApplicationID = app.ID, TypeID = rid, UserID = "no-user" });
            // The communication row names no existing user, and its OpStatus is tested against
            // EntityUpdateStatus.NotApplicable.
            Assert.NotEqual(0, cres.OpStatus & EntityUpdateStatus.NotApplicable);
        }
    }
}
