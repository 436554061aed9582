/*
 * Keeps the membership data sets in memory and persists them as one serialized file per entity
 * set. The data lives in static lists on per-entity repository classes, so every instance of this
 * context works on the same data. LoadDatabase reads whichever files exist under a folder and
 * replaces the matching lists, and only after all reads does it rebuild the links between the
 * sets. SaveDatabase writes all 32 sets back, but only after a load has succeeded in this
 * AppDomain, as tracked by a static flag. Connection and transaction hooks do nothing, and the
 * factory methods create per-entity repositories bound back to this context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    /// <summary>
    /// Context class for the in-memory store; the per-entity repository types it touches through
    /// static members (DataList, _dataList, ResetRelationship, InitRelationship) hold the actual
    /// rows.
    /// </summary>
    public class MembershipPlusRepo : MembershipPlusRepoBase
    {

        /// <summary>
        /// Extension shared by the load, the save and the file count in GetRepoInformation, so a
        /// set named "Role" maps to "Role.xtable"; changing it makes existing data files invisible
        /// to all three.
        /// </summary>
        protected string DataFileExt
        {
            get { return ".xtable";}
        }

        /// <summary>
        /// Reported through GetRepoInformation as IsDBUserPersistable; true because SaveDatabase
        /// can write the data back to files.
        /// </summary>
        public override bool IsRepoUserPersistable
        {
          get { return true; }
        }

        /// <summary>
        /// A fresh instance still sees the same data, because the entity lists and the loaded flag
        /// are static and not per instance.
        /// </summary>
        public override MembershipPlusRepoBase CreateNewRepo()
        {
            return new MembershipPlusRepo();
        }

        /// <summary>
        /// No per-operation state is kept for this store, so any context left on the call is
        /// cleared rather than carried into the next operation.
        /// </summary>
        public override void InitOperationContext(CallContext cntx)
        {
            cntx.CurrentOpContext = null;
        }

        /// <summary>
        /// Builds a status snapshot: whether data is persistable, whether it counts as loaded, and
        /// row counts read from the live lists at the moment of the call.
        /// </summary>
        public override DBInformation GetRepoInformation(CallContext cntx)
        {
            // A new object per call; later changes to the lists do not update an already returned
            // snapshot.
            var itemsInfo = new DBInformation();
            itemsInfo.IsDBUserPersistable = this.IsRepoUserPersistable;
            // Uses the platform separator so the relative folder below resolves on both
            // Windows-style and slash-style file systems.
            var charSep = Path.DirectorySeparatorChar;
            // The folder is fixed under the application's physical root plus App_Data,
            // MembershipPlus and Data, and is unrelated to the dataPath later given to
            // LoadDatabase or SaveDatabase. With a backslash separator the relative part is
            // "App_Data\MembershipPlus\Data".
            string fullPath = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, "App_Data" + charSep + "MembershipPlus" + charSep + "Data");
            // If there is nothing on disk to load (no folder, or no top-level .xtable file in it),
            // the data counts as loaded. Otherwise it reports the static flag. Example: a folder
            // holding only "User.xtable" before any LoadDatabase call reports false; an empty
            // folder reports true.
            if (!Directory.Exists(fullPath) || Directory.GetFiles(fullPath, "*" + DataFileExt, SearchOption.TopDirectoryOnly).Length == 0)
                itemsInfo.IsDBUserLoaded = true;
            else
                itemsInfo.IsDBUserLoaded = MembershipPlusRepo._dbUserLoaded;
            // Only nine sets are reported here, each marked as existing with its current count;
            // the remaining sets in this context have no entry in this snapshot.
            itemsInfo.Application_s.DoesSetExist = true;
            // Counts come from DataList at this moment, so they reflect rows added or removed in
            // memory since the last load, not the file contents.
            itemsInfo.Application_s.EntityCount = Application_Repo.DataList.Count;
            itemsInfo.CommunicationTypes.DoesSetExist = true;
            itemsInfo.CommunicationTypes.EntityCount = CommunicationTypeRepo.DataList.Count;
            itemsInfo.EventTypes.DoesSetExist = true;
            itemsInfo.EventTypes.EntityCount = EventTypeRepo.DataList.Count;
            itemsInfo.MemberNotificationTypes.DoesSetExist = true;
            itemsInfo.MemberNotificationTypes.EntityCount = MemberNotificationTypeRepo.DataList.Count;
            itemsInfo.ShortMessageTypes.DoesSetExist = true;
            // Same pattern: existence flag first, then the live count taken from the repository's
            // DataList.
            itemsInfo.ShortMessageTypes.EntityCount = ShortMessageTypeRepo.DataList.Count;
            itemsInfo.UserAssociationTypes.DoesSetExist = true;
            itemsInfo.UserAssociationTypes.EntityCount = UserAssociationTypeRepo.DataList.Count;
            itemsInfo.UserGroupTypes.DoesSetExist = true;
            itemsInfo.UserGroupTypes.EntityCount = UserGroupTypeRepo.DataList.Count;
            itemsInfo.UserProfileTypes.DoesSetExist = true;
            itemsInfo.UserProfileTypes.EntityCount = UserProfileTypeRepo.DataList.Count;
            itemsInfo.Users.DoesSetExist = true;
            // The user count, like the others, includes unsaved in-memory changes.
            itemsInfo.Users.EntityCount = UserRepo.DataList.Count;
            // The caller receives a filled snapshot.
            return itemsInfo;
        }

        /// <summary>
        /// Nothing to open: data is already in memory, so the connection string, when given, is
        /// ignored.
        /// </summary>
        public override void OpenRepoConnection(CallContext cntx, string connStr = null)
        { }

        /// <summary>
        /// No transaction exists here; changes go straight into the shared lists.
        /// </summary>
        public override void BeginRepoTransaction(CallContext cntx)
        { }

        /// <summary>
        /// Commit does no work; changes reach disk only when SaveDatabase is called.
        /// </summary>
        public override void CommitRepoAction(CallContext cntx)
        { }

        /// <summary>
        /// Rollback does no work here, so it does not restore list contents changed earlier in the
        /// operation.
        /// </summary>
        public override void RollbackRepoAction(CallContext cntx)
        { }

        /// <summary>
        /// Nothing was opened, so nothing is closed.
        /// </summary>
        public override void CloseRepoConnection(CallContext cntx)
        { }

        /// <summary>
        /// Returns a new RepoSpecs object on every call rather than a shared one.
        /// </summary>
        public override IRepoSpecs GetRepoSpecs()
        {
            return new RepoSpecs();
        }

        /// <summary>
        /// No schema step is needed; data files are created by SaveDatabase, which opens them with
        /// FileMode.Create.
        /// </summary>
        public override void RepoCreateDatabase(CallContext cntx)
        { }

        /// <summary>
        /// Static, so one flag serves every instance in the AppDomain. It becomes true only when
        /// LoadDatabase reaches its last line, it gates SaveDatabase, and it feeds IsDBUserLoaded
        /// in GetRepoInformation.
        /// </summary>
        private static bool _dbUserLoaded = false;
        /// <summary>
        /// Reads each set from "&lt;dataPath&gt;&lt;sep&gt;&lt;EntityName&gt;.xtable" when that
        /// file exists, replacing the set's static list. It then calls InitRelationship on all 32
        /// repositories and finally sets the loaded flag. A null dataPath throws on TrimEnd before
        /// anything is read.
        /// </summary>
        public override void LoadDatabase(string dataPath)
        {
            var sep = Path.DirectorySeparatorChar;
            // Trailing separators are removed so the joins below produce exactly one separator:
            // "Data\" and "Data\\" both become "Data", giving "Data\Role.xtable". Only the
            // platform separator is trimmed.
            dataPath = dataPath.TrimEnd(sep);
            // These three locals are reused by every block below; each block assigns them afresh,
            // so no value carries over from one set to the next.
            string dataPathFile = null;
            Stream readStream = null;
            DataContractSerializer serializer = null;
            // The file name is the entity type name plus the extension, for example
            // "Announcement.xtable".
            dataPathFile = dataPath + sep + "Announcement" + DataFileExt;
            // A missing file is skipped, and that set keeps its current in-memory list. Its
            // ResetRelationship is also skipped, though InitRelationship still runs for it at the
            // end.
            if (File.Exists(dataPathFile))
            {
                // Read-only access to an existing file; the using block closes the stream even if
                // deserialization throws.
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    // Called before the list is swapped and long before InitRelationship at the
                    // end, so it acts while the previous data is still in place.
                    AnnouncementRepo.ResetRelationship();
                    // A serializer bound to List<Announcement>; the file must hold that same data
                    // contract at its root or ReadObject throws.
                    serializer = new DataContractSerializer(typeof(List<Announcement>));
                    // A malformed file throws here and stops the whole load. Sets already read
                    // stay replaced, later ones keep their old data, no InitRelationship runs, and
                    // the flag stays false. The "as" cast stores null instead of throwing if a
                    // different root object comes back.
                    AnnouncementRepo._dataList = serializer.ReadObject(readStream) as List<Announcement>;
                }
            }
            // The trailing underscore is part of the entity name, so the expected file is
            // "Application_.xtable".
            dataPathFile = dataPath + sep + "Application_" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    Application_Repo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<Application_>));
                    Application_Repo._dataList = serializer.ReadObject(readStream) as List<Application_>;
                }
            }
            // Same steps as above for communications: skip if absent, reset, deserialize, replace
            // the list.
            dataPathFile = dataPath + sep + "Communication" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    CommunicationRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<Communication>));
                    CommunicationRepo._dataList = serializer.ReadObject(readStream) as List<Communication>;
                }
            }
            // Each set is read on its own; nothing links types to communications until the
            // InitRelationship pass after all files.
            dataPathFile = dataPath + sep + "CommunicationType" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    CommunicationTypeRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<CommunicationType>));
                    CommunicationTypeRepo._dataList = serializer.ReadObject(readStream) as List<CommunicationType>;
                }
            }
            // The reading order is fixed and matches the writing order in SaveDatabase, but no
            // cross-set lookup happens during reading, so order does not affect the result here.
            dataPathFile = dataPath + sep + "EventCalendar" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    EventCalendarRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<EventCalendar>));
                    EventCalendarRepo._dataList = serializer.ReadObject(readStream) as List<EventCalendar>;
                }
            }
            dataPathFile = dataPath + sep + "EventCalendarShareCircle" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    EventCalendarShareCircleRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<EventCalendarShareCircle>));
                    EventCalendarShareCircleRepo._dataList = serializer.ReadObject(readStream) as List<EventCalendarShareCircle>;
                }
            }
            // Event types are one of the sets whose count GetRepoInformation reports.
            dataPathFile = dataPath + sep + "EventType" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    EventTypeRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<EventType>));
                    EventTypeRepo._dataList = serializer.ReadObject(readStream) as List<EventType>;
                }
            }
            dataPathFile = dataPath + sep + "MemberCallback" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    MemberCallbackRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<MemberCallback>));
                    MemberCallbackRepo._dataList = serializer.ReadObject(readStream) as List<MemberCallback>;
                }
            }
            dataPathFile = dataPath + sep + "MemberNotification" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    MemberNotificationRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<MemberNotification>));
                    MemberNotificationRepo._dataList = serializer.ReadObject(readStream) as List<MemberNotification>;
                }
            }
            // The file name must match exactly; "MemberNotification.xtable" and
            // "MemberNotificationType.xtable" are separate files, each read by its own block.
            dataPathFile = dataPath + sep + "MemberNotificationType" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    MemberNotificationTypeRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<MemberNotificationType>));
                    MemberNotificationTypeRepo._dataList = serializer.ReadObject(readStream) as List<MemberNotificationType>;
                }
            }
            dataPathFile = dataPath + sep + "NotificationTaskSchedule" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    NotificationTaskScheduleRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<NotificationTaskSchedule>));
                    NotificationTaskScheduleRepo._dataList = serializer.ReadObject(readStream) as List<NotificationTaskSchedule>;
                }
            }
            // Role rows are read here; the role-linking sets (UsersInRole, UsersRoleHistory,
            // UserGroupAdminRole) come later and are tied to them only in the final pass.
            dataPathFile = dataPath + sep + "Role" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    RoleRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<Role>));
                    RoleRepo._dataList = serializer.ReadObject(readStream) as List<Role>;
                }
            }
            dataPathFile = dataPath + sep + "ShortMessageAttachment" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    ShortMessageAttachmentRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<ShortMessageAttachment>));
                    ShortMessageAttachmentRepo._dataList = serializer.ReadObject(readStream) as List<ShortMessageAttachment>;
                }
            }
            dataPathFile = dataPath + sep + "ShortMessageAudience" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    ShortMessageAudienceRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<ShortMessageAudience>));
                    ShortMessageAudienceRepo._dataList = serializer.ReadObject(readStream) as List<ShortMessageAudience>;
                }
            }
            // "ShortMessage.xtable" is read after its attachment and audience sets; the join
            // between them waits for InitRelationship.
            dataPathFile = dataPath + sep + "ShortMessage" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    ShortMessageRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<ShortMessage>));
                    ShortMessageRepo._dataList = serializer.ReadObject(readStream) as List<ShortMessage>;
                }
            }
            dataPathFile = dataPath + sep + "ShortMessageType" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    ShortMessageTypeRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<ShortMessageType>));
                    ShortMessageTypeRepo._dataList = serializer.ReadObject(readStream) as List<ShortMessageType>;
                }
            }
            // SignalR host state is restored from file like any other set, so the lists hold
            // whatever was present at the last save.
            dataPathFile = dataPath + sep + "SignalRHostState" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    SignalRHostStateRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<SignalRHostState>));
                    SignalRHostStateRepo._dataList = serializer.ReadObject(readStream) as List<SignalRHostState>;
                }
            }
            dataPathFile = dataPath + sep + "SignalRMessage" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    SignalRMessageRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<SignalRMessage>));
                    SignalRMessageRepo._dataList = serializer.ReadObject(readStream) as List<SignalRMessage>;
                }
            }
            dataPathFile = dataPath + sep + "UserAppMember" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserAppMemberRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserAppMember>));
                    UserAppMemberRepo._dataList = serializer.ReadObject(readStream) as List<UserAppMember>;
                }
            }
            dataPathFile = dataPath + sep + "UserAssociation" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserAssociationRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserAssociation>));
                    UserAssociationRepo._dataList = serializer.ReadObject(readStream) as List<UserAssociation>;
                }
            }
            dataPathFile = dataPath + sep + "UserAssociationType" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserAssociationTypeRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserAssociationType>));
                    UserAssociationTypeRepo._dataList = serializer.ReadObject(readStream) as List<UserAssociationType>;
                }
            }
            // The file name follows the type name as written, "UserAssocInvitation.xtable", not
            // the longer association spelling used by the neighbouring sets.
            dataPathFile = dataPath + sep + "UserAssocInvitation" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserAssocInvitationRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserAssocInvitation>));
                    UserAssocInvitationRepo._dataList = serializer.ReadObject(readStream) as List<UserAssocInvitation>;
                }
            }
            dataPathFile = dataPath + sep + "UserDetail" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserDetailRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserDetail>));
                    UserDetailRepo._dataList = serializer.ReadObject(readStream) as List<UserDetail>;
                }
            }
            dataPathFile = dataPath + sep + "UserGroupAdminRole" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserGroupAdminRoleRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserGroupAdminRole>));
                    UserGroupAdminRoleRepo._dataList = serializer.ReadObject(readStream) as List<UserGroupAdminRole>;
                }
            }
            dataPathFile = dataPath + sep + "UserGroupMember" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserGroupMemberRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserGroupMember>));
                    UserGroupMemberRepo._dataList = serializer.ReadObject(readStream) as List<UserGroupMember>;
                }
            }
            // "UserGroup.xtable" follows its member and admin-role sets in this order; they are
            // connected in the pass below.
            dataPathFile = dataPath + sep + "UserGroup" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserGroupRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserGroup>));
                    UserGroupRepo._dataList = serializer.ReadObject(readStream) as List<UserGroup>;
                }
            }
            dataPathFile = dataPath + sep + "UserGroupType" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserGroupTypeRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserGroupType>));
                    UserGroupTypeRepo._dataList = serializer.ReadObject(readStream) as List<UserGroupType>;
                }
            }
            dataPathFile = dataPath + sep + "UserProfile" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserProfileRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserProfile>));
                    UserProfileRepo._dataList = serializer.ReadObject(readStream) as List<UserProfile>;
                }
            }
            dataPathFile = dataPath + sep + "UserProfileType" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserProfileTypeRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UserProfileType>));
                    UserProfileTypeRepo._dataList = serializer.ReadObject(readStream) as List<UserProfileType>;
                }
            }
            // The user set file is "User.xtable"; File.Exists matches the full name, so it is not
            // confused with "UserDetail.xtable" or "UserProfile.xtable".
            dataPathFile = dataPath + sep + "User" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UserRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<User>));
                    UserRepo._dataList = serializer.ReadObject(readStream) as List<User>;
                }
            }
            dataPathFile = dataPath + sep + "UsersInRole" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UsersInRoleRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UsersInRole>));
                    UsersInRoleRepo._dataList = serializer.ReadObject(readStream) as List<UsersInRole>;
                }
            }
            // Last file read; after this block every set holds either its newly read list or its
            // earlier contents.
            dataPathFile = dataPath + sep + "UsersRoleHistory" + DataFileExt;
            if (File.Exists(dataPathFile))
            {
                using (readStream = new FileStream(dataPathFile, FileMode.Open, FileAccess.Read))
                {
                    UsersRoleHistoryRepo.ResetRelationship();
                    serializer = new DataContractSerializer(typeof(List<UsersRoleHistory>));
                    UsersRoleHistoryRepo._dataList = serializer.ReadObject(readStream) as List<UsersRoleHistory>;
                }
            }
            // Runs only after every file has been read, so links between sets can resolve against
            // the complete new data. It is called for all 32 repositories, including sets whose
            // file was missing.
            AnnouncementRepo.InitRelationship();
            Application_Repo.InitRelationship();
            CommunicationRepo.InitRelationship();
            CommunicationTypeRepo.InitRelationship();
            EventCalendarRepo.InitRelationship();
            EventCalendarShareCircleRepo.InitRelationship();
            EventTypeRepo.InitRelationship();
            MemberCallbackRepo.InitRelationship();
            MemberNotificationRepo.InitRelationship();
            MemberNotificationTypeRepo.InitRelationship();
            NotificationTaskScheduleRepo.InitRelationship();
            RoleRepo.InitRelationship();
            ShortMessageAttachmentRepo.InitRelationship();
            ShortMessageAudienceRepo.InitRelationship();
            ShortMessageRepo.InitRelationship();
            // The call order mirrors the read order; each call comes after all the reads, never
            // before any of them.
            ShortMessageTypeRepo.InitRelationship();
            SignalRHostStateRepo.InitRelationship();
            SignalRMessageRepo.InitRelationship();
            UserAppMemberRepo.InitRelationship();
            UserAssociationRepo.InitRelationship();
            UserAssociationTypeRepo.InitRelationship();
            UserAssocInvitationRepo.InitRelationship();
            UserDetailRepo.InitRelationship();
            UserGroupAdminRoleRepo.InitRelationship();
            UserGroupMemberRepo.InitRelationship();
            UserGroupRepo.InitRelationship();
            UserGroupTypeRepo.InitRelationship();
            UserProfileRepo.InitRelationship();
            UserProfileTypeRepo.InitRelationship();
            // Users are linked after the sets that refer to them have been read, since all reads
            // finished above.
            UserRepo.InitRelationship();
            UsersInRoleRepo.InitRelationship();
            UsersRoleHistoryRepo.InitRelationship();
            // Set only when every read and every InitRelationship call completed without throwing;
            // an exception anywhere above leaves it false, and SaveDatabase then stays a no-op.
            MembershipPlusRepo._dbUserLoaded = true;
        }

        /// <summary>
        /// Writes all 32 sets to "&lt;dataPath&gt;&lt;sep&gt;&lt;EntityName&gt;.xtable",
        /// overwriting existing files. It must follow a successful LoadDatabase in the same
        /// AppDomain, or it returns without writing anything.
        /// </summary>
        public override void SaveDatabase(string dataPath)
        {
            // Before any successful load the lists may hold only default or partial data, so
            // saving is skipped to avoid overwriting the files on disk with it.
            if (!MembershipPlusRepo._dbUserLoaded)
                return;
            var sep = Path.DirectorySeparatorChar;
            // Same trimming as in LoadDatabase, so a save and a later load given the same folder
            // resolve to identical file names.
            dataPath = dataPath.TrimEnd(sep);
            // The whole write sequence sits in one try, so an access-denied error from any file
            // surfaces with the same message.
            try
            {
                string dataPathFile = null;
                Stream writeStream = null;
                DataContractSerializer serializer = null;
                // One local per set holds the list of copies that is serialized; each is assigned
                // once in its block below.
                List<Announcement> dataList_Announcement = null;
                List<Application_> dataList_Application_ = null;
                List<Communication> dataList_Communication = null;
                List<CommunicationType> dataList_CommunicationType = null;
                List<EventCalendar> dataList_EventCalendar = null;
                List<EventCalendarShareCircle> dataList_EventCalendarShareCircle = null;
                List<EventType> dataList_EventType = null;
                List<MemberCallback> dataList_MemberCallback = null;
                List<MemberNotification> dataList_MemberNotification = null;
                List<MemberNotificationType> dataList_MemberNotificationType = null;
                List<NotificationTaskSchedule> dataList_NotificationTaskSchedule = null;
                List<Role> dataList_Role = null;
                List<ShortMessageAttachment> dataList_ShortMessageAttachment = null;
                List<ShortMessageAudience> dataList_ShortMessageAudience = null;
                List<ShortMessage> dataList_ShortMessage = null;
                List<ShortMessageType> dataList_ShortMessageType = null;
                List<SignalRHostState> dataList_SignalRHostState = null;
                List<SignalRMessage> dataList_SignalRMessage = null;
                List<UserAppMember> dataList_UserAppMember = null;
                List<UserAssociation> dataList_UserAssociation = null;
                List<UserAssociationType> dataList_UserAssociationType = null;
                List<UserAssocInvitation> dataList_UserAssocInvitation = null;
                List<UserDetail> dataList_UserDetail = null;
                List<UserGroupAdminRole> dataList_UserGroupAdminRole = null;
                List<UserGroupMember> dataList_UserGroupMember = null;
                List<UserGroup> dataList_UserGroup = null;
                List<UserGroupType> dataList_UserGroupType = null;
                List<UserProfile> dataList_UserProfile = null;
                List<UserProfileType> dataList_UserProfileType = null;
                List<User> dataList_User = null;
                List<UsersInRole> dataList_UsersInRole = null;
                List<UsersRoleHistory> dataList_UsersRoleHistory = null;
                // The folder must already exist; FileMode.Create makes or truncates the file, but
                // not missing directories, and the resulting DirectoryNotFoundException propagates
                // through the general catch.
                dataPathFile = dataPath + sep + "Announcement" + DataFileExt;
                // Each file is opened, written and closed before the next one. A failure midway
                // leaves earlier files rewritten and later ones as they were, so the files on disk
                // can then mix old and new data.
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    // Serializer for List<Announcement>, matching the type LoadDatabase reads back
                    // from the same file.
                    serializer = new DataContractSerializer(typeof(List<Announcement>));
                    // Serializes copies made by ShallowCopy(true, false) rather than the stored
                    // entities. ToList runs the projection fully before WriteObject starts, so the
                    // serializer sees a fixed list even if DataList changes afterwards.
                    dataList_Announcement = AnnouncementRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    // Writes the XML for the copied list into the truncated file; the using block
                    // then flushes and closes it.
                    serializer.WriteObject(writeStream, dataList_Announcement);
                }
                dataPathFile = dataPath + sep + "Application_" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<Application_>));
                    // Same steps for "Application_.xtable": create, copy the rows, serialize.
                    dataList_Application_ = Application_Repo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_Application_);
                }
                dataPathFile = dataPath + sep + "Communication" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<Communication>));
                    dataList_Communication = CommunicationRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_Communication);
                }
                dataPathFile = dataPath + sep + "CommunicationType" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<CommunicationType>));
                    dataList_CommunicationType = CommunicationTypeRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_CommunicationType);
                }
                dataPathFile = dataPath + sep + "EventCalendar" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<EventCalendar>));
                    dataList_EventCalendar = EventCalendarRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_EventCalendar);
                }
                dataPathFile = dataPath + sep + "EventCalendarShareCircle" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<EventCalendarShareCircle>));
                    dataList_EventCalendarShareCircle = EventCalendarShareCircleRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_EventCalendarShareCircle);
                }
                dataPathFile = dataPath + sep + "EventType" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<EventType>));
                    // Every block repeats the create-copy-write sequence, differing only in the
                    // entity type and file name.
                    dataList_EventType = EventTypeRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_EventType);
                }
                dataPathFile = dataPath + sep + "MemberCallback" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<MemberCallback>));
                    dataList_MemberCallback = MemberCallbackRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_MemberCallback);
                }
                dataPathFile = dataPath + sep + "MemberNotification" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<MemberNotification>));
                    dataList_MemberNotification = MemberNotificationRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_MemberNotification);
                }
                dataPathFile = dataPath + sep + "MemberNotificationType" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<MemberNotificationType>));
                    dataList_MemberNotificationType = MemberNotificationTypeRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_MemberNotificationType);
                }
                dataPathFile = dataPath + sep + "NotificationTaskSchedule" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<NotificationTaskSchedule>));
                    dataList_NotificationTaskSchedule = NotificationTaskScheduleRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_NotificationTaskSchedule);
                }
                dataPathFile = dataPath + sep + "Role" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<Role>));
                    // Roles are written in the same position they hold in the load order.
                    dataList_Role = RoleRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_Role);
                }
                dataPathFile = dataPath + sep + "ShortMessageAttachment" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<ShortMessageAttachment>));
                    dataList_ShortMessageAttachment = ShortMessageAttachmentRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_ShortMessageAttachment);
                }
                dataPathFile = dataPath + sep + "ShortMessageAudience" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<ShortMessageAudience>));
                    dataList_ShortMessageAudience = ShortMessageAudienceRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_ShortMessageAudience);
                }
                dataPathFile = dataPath + sep + "ShortMessage" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<ShortMessage>));
                    // The short message file is written after its attachment and audience sets,
                    // matching the load order.
                    dataList_ShortMessage = ShortMessageRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_ShortMessage);
                }
                dataPathFile = dataPath + sep + "ShortMessageType" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<ShortMessageType>));
                    dataList_ShortMessageType = ShortMessageTypeRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_ShortMessageType);
                }
                dataPathFile = dataPath + sep + "SignalRHostState" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<SignalRHostState>));
                    dataList_SignalRHostState = SignalRHostStateRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_SignalRHostState);
                }
                dataPathFile = dataPath + sep + "SignalRMessage" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<SignalRMessage>));
                    dataList_SignalRMessage = SignalRMessageRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_SignalRMessage);
                }
                dataPathFile = dataPath + sep + "UserAppMember" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserAppMember>));
                    // User-to-application membership rows are copied and written like every other
                    // set.
                    dataList_UserAppMember = UserAppMemberRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserAppMember);
                }
                dataPathFile = dataPath + sep + "UserAssociation" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserAssociation>));
                    dataList_UserAssociation = UserAssociationRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserAssociation);
                }
                dataPathFile = dataPath + sep + "UserAssociationType" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserAssociationType>));
                    dataList_UserAssociationType = UserAssociationTypeRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserAssociationType);
                }
                dataPathFile = dataPath + sep + "UserAssocInvitation" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserAssocInvitation>));
                    dataList_UserAssocInvitation = UserAssocInvitationRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserAssocInvitation);
                }
                dataPathFile = dataPath + sep + "UserDetail" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserDetail>));
                    dataList_UserDetail = UserDetailRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserDetail);
                }
                dataPathFile = dataPath + sep + "UserGroupAdminRole" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserGroupAdminRole>));
                    dataList_UserGroupAdminRole = UserGroupAdminRoleRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserGroupAdminRole);
                }
                dataPathFile = dataPath + sep + "UserGroupMember" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserGroupMember>));
                    dataList_UserGroupMember = UserGroupMemberRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserGroupMember);
                }
                dataPathFile = dataPath + sep + "UserGroup" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserGroup>));
                    // The group set file is rewritten in full; rows deleted in memory since the
                    // last load are absent from the new file.
                    dataList_UserGroup = UserGroupRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserGroup);
                }
                dataPathFile = dataPath + sep + "UserGroupType" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserGroupType>));
                    dataList_UserGroupType = UserGroupTypeRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserGroupType);
                }
                dataPathFile = dataPath + sep + "UserProfile" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserProfile>));
                    dataList_UserProfile = UserProfileRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserProfile);
                }
                dataPathFile = dataPath + sep + "UserProfileType" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UserProfileType>));
                    dataList_UserProfileType = UserProfileTypeRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UserProfileType);
                }
                dataPathFile = dataPath + sep + "User" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<User>));
                    // The user list is written from shallow copies, like the other sets.
                    dataList_User = UserRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_User);
                }
                dataPathFile = dataPath + sep + "UsersInRole" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UsersInRole>));
                    dataList_UsersInRole = UsersInRoleRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    serializer.WriteObject(writeStream, dataList_UsersInRole);
                }
                dataPathFile = dataPath + sep + "UsersRoleHistory" + DataFileExt;
                using (writeStream = new FileStream(dataPathFile, FileMode.Create, FileAccess.Write))
                {
                    serializer = new DataContractSerializer(typeof(List<UsersRoleHistory>));
                    dataList_UsersRoleHistory = UsersRoleHistoryRepo.DataList.Select(d => d.ShallowCopy(true, false)).ToList();
                    // Last file written; only after this point do all 32 files on disk reflect the
                    // current in-memory state.
                    serializer.WriteObject(writeStream, dataList_UsersRoleHistory);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // An access-denied error from any file is replaced by a new exception of the same
                // type carrying a fixed message, so callers can catch that type and show the
                // message.
                throw new UnauthorizedAccessException("Save operation is not allowed on this site!");
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing folder or a serialization error, propagates
                // to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Factory for the announcement repository: the new instance gets this context as
        /// RDBContext, so its operations refer back to this store. All 31 factories below follow
        /// the same pattern.
        /// </summary>
        public override AnnouncementRepoBase CreateAnnouncementRepo()
        {
            var repo = new AnnouncementRepo();
            // Must be set before the repository is returned; a repository without its context has
            // no link back to this store.
            repo.RDBContext = this;
            return repo;
        }

        public override Application_RepoBase CreateApplication_Repo()
        {
            var repo = new Application_Repo();
            repo.RDBContext = this;
            return repo;
        }

        public override CommunicationRepoBase CreateCommunicationRepo()
        {
            var repo = new CommunicationRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override CommunicationTypeRepoBase CreateCommunicationTypeRepo()
        {
            var repo = new CommunicationTypeRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override EventCalendarRepoBase CreateEventCalendarRepo()
        {
            var repo = new EventCalendarRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override EventCalendarShareCircleRepoBase CreateEventCalendarShareCircleRepo()
        {
            var repo = new EventCalendarShareCircleRepo();
            repo.RDBContext = this;
            return repo;
        }

        /// <summary>
        /// Same factory pattern: new event type repository bound to this context.
        /// </summary>
        public override EventTypeRepoBase CreateEventTypeRepo()
        {
            var repo = new EventTypeRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override MemberCallbackRepoBase CreateMemberCallbackRepo()
        {
            var repo = new MemberCallbackRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override MemberNotificationRepoBase CreateMemberNotificationRepo()
        {
            var repo = new MemberNotificationRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override MemberNotificationTypeRepoBase CreateMemberNotificationTypeRepo()
        {
            var repo = new MemberNotificationTypeRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override NotificationTaskScheduleRepoBase CreateNotificationTaskScheduleRepo()
        {
            var repo = new NotificationTaskScheduleRepo();
            repo.RDBContext = this;
            return repo;
        }

        /// <summary>
        /// New role repository bound to this context; its data is the static list shared with every
        /// other instance.
        /// </summary>
        public override RoleRepoBase CreateRoleRepo()
        {
            var repo = new RoleRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override ShortMessageAttachmentRepoBase CreateShortMessageAttachmentRepo()
        {
            var repo = new ShortMessageAttachmentRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override ShortMessageAudienceRepoBase CreateShortMessageAudienceRepo()
        {
            var repo = new ShortMessageAudienceRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override ShortMessageRepoBase CreateShortMessageRepo()
        {
            var repo = new ShortMessageRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override ShortMessageTypeRepoBase CreateShortMessageTypeRepo()
        {
            var repo = new ShortMessageTypeRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override SignalRHostStateRepoBase CreateSignalRHostStateRepo()
        {
            var repo = new SignalRHostStateRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override SignalRMessageRepoBase CreateSignalRMessageRepo()
        {
            var repo = new SignalRMessageRepo();
            repo.RDBContext = this;
            return repo;
        }

        /// <summary>
        /// New user-app membership repository, with RDBContext set before it is returned.
        /// </summary>
        public override UserAppMemberRepoBase CreateUserAppMemberRepo()
        {
            var repo = new UserAppMemberRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UserAssociationRepoBase CreateUserAssociationRepo()
        {
            var repo = new UserAssociationRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UserAssociationTypeRepoBase CreateUserAssociationTypeRepo()
        {
            var repo = new UserAssociationTypeRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UserAssocInvitationRepoBase CreateUserAssocInvitationRepo()
        {
            var repo = new UserAssocInvitationRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UserDetailRepoBase CreateUserDetailRepo()
        {
            var repo = new UserDetailRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UserGroupAdminRoleRepoBase CreateUserGroupAdminRoleRepo()
        {
            var repo = new UserGroupAdminRoleRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UserGroupMemberRepoBase CreateUserGroupMemberRepo()
        {
            var repo = new UserGroupMemberRepo();
            repo.RDBContext = this;
            return repo;
        }

        /// <summary>
        /// New user group repository bound to this context, like the others.
        /// </summary>
        public override UserGroupRepoBase CreateUserGroupRepo()
        {
            var repo = new UserGroupRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UserGroupTypeRepoBase CreateUserGroupTypeRepo()
        {
            var repo = new UserGroupTypeRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UserProfileRepoBase CreateUserProfileRepo()
        {
            var repo = new UserProfileRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UserProfileTypeRepoBase CreateUserProfileTypeRepo()
        {
            var repo = new UserProfileTypeRepo();
            repo.RDBContext = this;
            return repo;
        }

        /// <summary>
        /// New user repository; it shares the static user list that GetRepoInformation counts.
        /// </summary>
        public override UserRepoBase CreateUserRepo()
        {
            var repo = new UserRepo();
            repo.RDBContext = this;
            return repo;
        }

        public override UsersInRoleRepoBase CreateUsersInRoleRepo()
        {
            var repo = new UsersInRoleRepo();
            repo.RDBContext = this;
            return repo;
        }

        /// <summary>
        /// Last factory: new role-history repository bound to this context, completing one factory
        /// per set read by LoadDatabase.
        /// </summary>
        public override UsersRoleHistoryRepoBase CreateUsersRoleHistoryRepo()
        {
            var repo = new UsersRoleHistoryRepo();
            repo.RDBContext = this;
            return repo;
        }
    }
}
