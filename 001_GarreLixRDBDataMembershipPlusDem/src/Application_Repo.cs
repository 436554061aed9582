/*
 * Keeps Application_ entities in one process-wide static list and serves the repository operations
 * over it: add or update matched by Name, removal with cascade, lookups by ID or Name, queries on
 * related child items, loading a whole graph, counting, querying and paging. Child items are not
 * held here; they are read from the static DataList of each child repo and filtered on
 * ApplicationID. Most instance operations run under the static SyncRoot lock, so calls through
 * different instances run one at a time. Saving also passes each pending change set of child items
 * to that child's repo and keeps only the items that failed. Queries that take a SortToken hand a
 * filtered source to the token's QueryProvider and throw when GenQuery reports that it could not
 * evaluate the query.
 */
namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Collections;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;
    using System.ComponentModel.DataAnnotations;
    
    using GarreLix.RDB.Data;
    
    /// <summary>
    /// The stored data lives in static members, so every instance of this class reads and writes
    /// the same list; an instance holds no data of its own.
    /// </summary>
    public class Application_Repo: Application_RepoBase
    {
        #region static
        /// <summary>
        /// Static, so one lock object is shared by every instance; locked methods in this class
        /// exclude one another even when they are called through different repo objects.
        /// </summary>
        private static Object SyncRoot = new Object();

        /// <summary>
        /// Stays null until DataList is first read; InitRelationship and ResetRelationship test
        /// this field, not the property, so they never create an empty list as a side effect.
        /// </summary>
        internal static System.Collections.Generic.List<Application_> _dataList = null;
        /// <summary>
        /// Creates an empty list on first read and returns the same list after that. Callers in
        /// this class read it inside the SyncRoot lock, except InitRelationship, which uses the
        /// field.
        /// </summary>
        internal static List<Application_> DataList
        {
            get
            {
                if (_dataList == null) _dataList = new List<Application_>();

                return _dataList;
            }
        }


        /// <summary>
        /// Gives each stored item twelve child collections as deferred LINQ filters over the child
        /// repos' lists. Because they are deferred, each enumeration reflects the child list as it
        /// is at that moment rather than a snapshot taken here. Items added later get the same
        /// links in _repoAddOrUpdate.
        /// </summary>
        internal static void InitRelationship()
        {
            // No list yet means no items to link, so it returns without creating one.
            if (_dataList == null) return;

            // The query keeps stored order; enumerating it walks the live list, so adding or
            // removing items during the loop would make the List enumerator throw.
            var orderedItems =
            from d in _dataList
            select d;

            foreach (var item in orderedItems)
            {
                // The ID is copied into a local now, so every filter for this item keeps matching
                // on this value even if item.ID is reassigned later.
                var e_ID = item.ID;
                item.AnnouncementEnum = from d in AnnouncementRepo.DataList where d.ApplicationID == e_ID select d;
                item.CommunicationEnum = from d in CommunicationRepo.DataList where d.ApplicationID == e_ID select d;
                item.EventCalendarEnum = from d in EventCalendarRepo.DataList where d.ApplicationID == e_ID select d;
                item.MemberNotificationEnum = from d in MemberNotificationRepo.DataList where d.ApplicationID == e_ID select d;
                item.RoleEnum = from d in RoleRepo.DataList where d.ApplicationID == e_ID select d;
                item.ShortMessageEnum = from d in ShortMessageRepo.DataList where d.ApplicationID == e_ID select d;
                item.SignalRHostStateEnum = from d in SignalRHostStateRepo.DataList where d.ApplicationID == e_ID select d;
                item.SignalRMessageEnum = from d in SignalRMessageRepo.DataList where d.ApplicationID == e_ID select d;
                item.UserAppMemberEnum = from d in UserAppMemberRepo.DataList where d.ApplicationID == e_ID select d;
                item.UserDetailEnum = from d in UserDetailRepo.DataList where d.ApplicationID == e_ID select d;
                item.UserGroupEnum = from d in UserGroupRepo.DataList where d.ApplicationID == e_ID select d;
                item.UserProfileEnum = from d in UserProfileRepo.DataList where d.ApplicationID == e_ID select d;
                // Cleared for every item after its links are set, in the same way the save path
                // clears it on new and saved items.
                item.DistinctString = null;
            }
        }

        /// <summary>
        /// Returns at once when no list exists; otherwise it walks the stored items and leaves
        /// every one of them as it was.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null) return;

            var orderedItems =
            from d in _dataList
            select d;

            foreach (var item in orderedItems)
            {
            }
        }
        #endregion static

        #region Nonstatic

        /// <summary>
        /// Returns null for any member name and set ID.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }
        #region add or update
        /// <summary>
        /// Returns true without looking at the context or the list and without taking the lock.
        /// </summary>
        public override Boolean RepoDoesExist(CallContext cntx)
        {
            return true;
        }

        /// <summary>
        /// The whole save, including the nested saves of child change sets, runs inside SyncRoot,
        /// so any lock taken by the child repos is acquired while this one is still held.
        /// </summary>
        public override Application_UpdateResult RepoAddOrUpdate(CallContext cntx, Application_ entity)
        {
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

            /// <summary>
            /// Matches on Name, not ID: no match inserts a new stored item; a match either merges
            /// or is refused, depending on the flags. Bits in OpStatus record the outcome: 1
            /// inserted, 2 merged, 4 refused but ignored, 8 caller's ID replaced by the stored ID,
            /// 1024 matched with nothing to merge. The caller's entity is then marked saved and its
            /// pending child change sets are written.
            /// </summary>
            private Application_UpdateResult _repoAddOrUpdate(CallContext cntx, Application_ entity)
            {
                // UpdatedItem refers to the caller's entity; on insert the list receives a
                // different object, so later changes to the returned item do not reach the list
                // through this reference.
                var result = new Application_UpdateResult() { UpdatedItem = entity };

                // Runs before the lookup, so the Name comparison below sees whatever normalisation
                // this applies.
                entity.NormalizeValues();

                // Name acts as the natural key. SingleOrDefault throws InvalidOperationException
                // if two stored items share a Name; the insert branch adds only when no match
                // exists, which keeps Names unique through this path.
                var existingItem = (from d in DataList
                    where
                        d.Name == entity.Name
                select d).SingleOrDefault();

                // Insert path: no stored item has this Name.
                if (existingItem == null)
                {
                    // A fresh GUID string is used only when the caller gave no ID; any ID the
                    // caller supplied is kept as it is.
                    if (String.IsNullOrEmpty(entity.ID)) entity.ID = Guid.NewGuid().ToString();
                    // The list holds the object returned by ShallowCopy(false, false) rather than
                    // the entity itself, and that copy is the one given relation links and flags
                    // below.
                    var rd = entity.ShallowCopy(false, false);
                    DataList.Add(rd);
                
                    // Local copy so the filters below capture this value rather than reading rd.ID
                    // later.
                    var e_ID = rd.ID;

                    // Same twelve deferred child filters as InitRelationship sets; without them a
                    // newly added item would expose no child collections until the next
                    // InitRelationship run.
                    rd.AnnouncementEnum = from d in AnnouncementRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.CommunicationEnum = from d in CommunicationRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.EventCalendarEnum = from d in EventCalendarRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.MemberNotificationEnum = from d in MemberNotificationRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.RoleEnum = from d in RoleRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.ShortMessageEnum = from d in ShortMessageRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.SignalRHostStateEnum = from d in SignalRHostStateRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.SignalRMessageEnum = from d in SignalRMessageRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.UserAppMemberEnum = from d in UserAppMemberRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.UserDetailEnum = from d in UserDetailRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.UserGroupEnum = from d in UserGroupRepo.DataList where d.ApplicationID == e_ID select d;
                    rd.UserProfileEnum = from d in UserProfileRepo.DataList where d.ApplicationID == e_ID select d;

                    // The stored copy is flagged as persisted and unchanged straight away; the
                    // caller's entity gets the same flags after the if/else below.
                    rd.IsPersisted = true;
                    rd.IsEntityChanged = false;
                    rd.DistinctString = null;

                    // Bit 1 means a new item was added; no other bit is set on this path.
                    result.OpStatus |= 1;

                    // The event carries the caller's entity, not the stored copy, and is raised
                    // after the copy is already in the list.
                    RDBContext.OnEntityUpdated(EntitySetType.Application_, result.OpStatus, entity);;  
                }
                else
                {
                    var tmp_lastIsDisplayNameModified = entity.IsDisplayNameModified;

                    // Updating is allowed if the entity says it is already persisted, the context
                    // allows overriding, or nothing was modified. Example: IsPersisted false,
                    // OverrideExisting false and IsDisplayNameModified true fail all three tests,
                    // so the call goes to the refusal branch.
                    if (entity.IsPersisted || cntx.OverrideExisting || !tmp_lastIsDisplayNameModified)
                    {
                        // Finds the stored item with the same Name; since existingItem was found
                        // by the same test, the body runs for that item and then breaks.
                        for (int i = 0; i < DataList.Count; i++)
                        {
                            if (DataList[i].Name == entity.Name)
                            {
                                // When the caller's ID differs, the caller's entity takes the
                                // stored ID and bit 8 is set; the child change sets below then get
                                // this stored ID as their ApplicationID.
                                if (entity.ID != existingItem.ID)
                                {
                                    // From here on entity.ID equals the stored item's ID, so later
                                    // lookups by ID, such as RepoRemove, find the stored item.
                                    entity.ID = existingItem.ID;
                                    result.OpStatus |= 8;
                                }

                                // Merges only when the display name was modified, and then clears
                                // the stored item's flag. With no modification, bit 1024 is added
                                // only if bit 8 is clear. Example: same ID and nothing modified
                                // gives OpStatus 1024; a different ID and nothing modified gives
                                // 8; a different ID with a modification gives 8 | 2 = 10.
                                if (tmp_lastIsDisplayNameModified)
                                {
                                    // Both the caller's entity and the stored item are handed to
                                    // MergeChanges; the stored item is the one whose modified flag
                                    // is cleared next.
                                    Application_.MergeChanges(entity, existingItem);

                                    existingItem.IsDisplayNameModified = false;

                                    result.OpStatus |= 2;
                                    // An update event is raised only when a merge happened; a call
                                    // that only replaces the ID or finds nothing to merge raises
                                    // none.
                                    RDBContext.OnEntityUpdated(EntitySetType.Application_, result.OpStatus, entity);
                                }
                                else if ((result.OpStatus & 8) == 0)
                                    result.OpStatus |= 1024;

                                // Stops after the first match; with unique Names there is no
                                // second one.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Refusal: bit 4 with IgnoreInvalideItems, otherwise an exception that
                        // leaves the list and child change sets untouched. In the ignored case the
                        // method goes on, so the entity flags below are still reset and its change
                        // sets are still saved.
                        if (cntx.IgnoreInvalideItems) result.OpStatus |= 4;
                        else throw new Exception("Overwriting existing entity is not allowed");
                    }
                }

                // These flags on the caller's entity are reset on every path that does not throw:
                // insert, merge, no-op and ignored refusal.
                entity.IsPersisted = true;
                entity.IsEntityChanged = false;
                entity.DistinctString = null;
                entity.IsDisplayNameModified = false;


                #region Saving changed Announcements
                // Pattern shared by all twelve sections: every pending child is tied to this
                // entity by ApplicationID, saved through its own repo, and kept only if that save
                // reports a conflict or returns no updated item.
                if (entity.ChangedAnnouncements != null)
                {	
                    var k_newlist = new List<Announcement>();
                    // One child repo object is created per section and used for every item in that
                    // set.
                    AnnouncementRepoBase k_newrepo = RDBContext.CreateAnnouncementRepo();
                    foreach (var k_item in entity.ChangedAnnouncements)
                    {
                        k_item.ApplicationID = entity.ID;


                        // Runs while SyncRoot is still held. An exception from this call leaves
                        // the method, so this set keeps its unsaved items and no later section is
                        // saved.
                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // Items that conflicted or were not saved are gathered here and stay on
                        // the entity.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    // The set now holds only the failed items, as a new array; when every item was
                    // saved the array is empty.
                    entity.ChangedAnnouncements = k_newlist.ToArray();
                }
                // The change set is cleared only when every item was saved; saved items are never
                // left in it, so they are not saved again on the next call.
                if (entity.ChangedAnnouncements != null && entity.ChangedAnnouncements.Length == 0) entity.ChangedAnnouncements = null;
                #endregion Saving changed Announcements
                #region Saving changed Communications
                // Communications go through the same save-and-keep-failures steps as
                // announcements, with entity.ID as their ApplicationID.
                if (entity.ChangedCommunications != null)
                {	
                    var k_newlist = new List<Communication>();
                    // A fresh communication repo comes from RDBContext for this set alone.
                    CommunicationRepoBase k_newrepo = RDBContext.CreateCommunicationRepo();
                    foreach (var k_item in entity.ChangedCommunications)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // A save that returns a conflict item, or no updated item, keeps this
                        // communication pending for the next save call.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedCommunications = k_newlist.ToArray();
                }
                // An empty array is turned into null, so a fully saved set looks the same as one
                // that was never given.
                if (entity.ChangedCommunications != null && entity.ChangedCommunications.Length == 0) entity.ChangedCommunications = null;
                #endregion Saving changed Communications
                #region Saving changed EventCalendars
                // Event calendars are saved only after the announcement and communication sets,
                // which run earlier in this method.
                if (entity.ChangedEventCalendars != null)
                {	
                    var k_newlist = new List<EventCalendar>();
                    EventCalendarRepoBase k_newrepo = RDBContext.CreateEventCalendarRepo();
                    foreach (var k_item in entity.ChangedEventCalendars)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // Only conflicting or unsaved calendars stay in the set.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedEventCalendars = k_newlist.ToArray();
                }
                if (entity.ChangedEventCalendars != null && entity.ChangedEventCalendars.Length == 0) entity.ChangedEventCalendars = null;
                #endregion Saving changed EventCalendars
                #region Saving changed MemberNotifications
                // Member notifications follow the same steps; a throwing child save here leaves
                // the roles and every later set unsaved.
                if (entity.ChangedMemberNotifications != null)
                {	
                    var k_newlist = new List<MemberNotification>();
                    MemberNotificationRepoBase k_newrepo = RDBContext.CreateMemberNotificationRepo();
                    foreach (var k_item in entity.ChangedMemberNotifications)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // Failed notifications stay in the set, so calling RepoAddOrUpdate again
                        // retries only those.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedMemberNotifications = k_newlist.ToArray();
                }
                if (entity.ChangedMemberNotifications != null && entity.ChangedMemberNotifications.Length == 0) entity.ChangedMemberNotifications = null;
                #endregion Saving changed MemberNotifications
                #region Saving changed Roles
                // Roles are tied to this application through ApplicationID before each is saved.
                if (entity.ChangedRoles != null)
                {	
                    var k_newlist = new List<Role>();
                    RoleRepoBase k_newrepo = RDBContext.CreateRoleRepo();
                    foreach (var k_item in entity.ChangedRoles)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // A role whose save conflicts stays pending; the roles that saved are
                        // dropped from the set.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedRoles = k_newlist.ToArray();
                }
                if (entity.ChangedRoles != null && entity.ChangedRoles.Length == 0) entity.ChangedRoles = null;
                #endregion Saving changed Roles
                #region Saving changed ShortMessages
                // Short messages use the same pattern; ApplicationID is reset for each one before
                // it is saved.
                if (entity.ChangedShortMessages != null)
                {	
                    var k_newlist = new List<ShortMessage>();
                    ShortMessageRepoBase k_newrepo = RDBContext.CreateShortMessageRepo();
                    foreach (var k_item in entity.ChangedShortMessages)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // Only short messages that failed remain in ChangedShortMessages
                        // afterwards.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedShortMessages = k_newlist.ToArray();
                }
                if (entity.ChangedShortMessages != null && entity.ChangedShortMessages.Length == 0) entity.ChangedShortMessages = null;
                #endregion Saving changed ShortMessages
                #region Saving changed SignalRHostStates
                // SignalR host states are saved through their own repo with this entity's ID as
                // ApplicationID.
                if (entity.ChangedSignalRHostStates != null)
                {	
                    var k_newlist = new List<SignalRHostState>();
                    SignalRHostStateRepoBase k_newrepo = RDBContext.CreateSignalRHostStateRepo();
                    foreach (var k_item in entity.ChangedSignalRHostStates)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // Failed host states are kept for a later retry.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedSignalRHostStates = k_newlist.ToArray();
                }
                if (entity.ChangedSignalRHostStates != null && entity.ChangedSignalRHostStates.Length == 0) entity.ChangedSignalRHostStates = null;
                #endregion Saving changed SignalRHostStates
                #region Saving changed SignalRMessages
                // SignalR messages follow the same steps as the sets above.
                if (entity.ChangedSignalRMessages != null)
                {	
                    var k_newlist = new List<SignalRMessage>();
                    SignalRMessageRepoBase k_newrepo = RDBContext.CreateSignalRMessageRepo();
                    foreach (var k_item in entity.ChangedSignalRMessages)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // A message whose save conflicts stays in the set.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedSignalRMessages = k_newlist.ToArray();
                }
                if (entity.ChangedSignalRMessages != null && entity.ChangedSignalRMessages.Length == 0) entity.ChangedSignalRMessages = null;
                #endregion Saving changed SignalRMessages
                #region Saving changed UserAppMembers
                // User app members are tied to this application by ApplicationID; their repo is
                // created from RDBContext like the others.
                if (entity.ChangedUserAppMembers != null)
                {	
                    var k_newlist = new List<UserAppMember>();
                    UserAppMemberRepoBase k_newrepo = RDBContext.CreateUserAppMemberRepo();
                    foreach (var k_item in entity.ChangedUserAppMembers)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // Members whose save conflicts or returns no item remain pending.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedUserAppMembers = k_newlist.ToArray();
                }
                if (entity.ChangedUserAppMembers != null && entity.ChangedUserAppMembers.Length == 0) entity.ChangedUserAppMembers = null;
                #endregion Saving changed UserAppMembers
                #region Saving changed UserDetails
                // User details follow the same save-and-keep-failures steps.
                if (entity.ChangedUserDetails != null)
                {	
                    var k_newlist = new List<UserDetail>();
                    UserDetailRepoBase k_newrepo = RDBContext.CreateUserDetailRepo();
                    foreach (var k_item in entity.ChangedUserDetails)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // Failed user details stay in the set.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedUserDetails = k_newlist.ToArray();
                }
                if (entity.ChangedUserDetails != null && entity.ChangedUserDetails.Length == 0) entity.ChangedUserDetails = null;
                #endregion Saving changed UserDetails
                #region Saving changed UserGroups
                // User groups are saved through a repo created for this set.
                if (entity.ChangedUserGroups != null)
                {	
                    var k_newlist = new List<UserGroup>();
                    UserGroupRepoBase k_newrepo = RDBContext.CreateUserGroupRepo();
                    foreach (var k_item in entity.ChangedUserGroups)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // Groups that fail remain in ChangedUserGroups.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    entity.ChangedUserGroups = k_newlist.ToArray();
                }
                if (entity.ChangedUserGroups != null && entity.ChangedUserGroups.Length == 0) entity.ChangedUserGroups = null;
                #endregion Saving changed UserGroups
                #region Saving changed UserProfiles
                // User profiles are the last set saved; this order is fixed by the sequence of
                // sections.
                if (entity.ChangedUserProfiles != null)
                {	
                    var k_newlist = new List<UserProfile>();
                    UserProfileRepoBase k_newrepo = RDBContext.CreateUserProfileRepo();
                    foreach (var k_item in entity.ChangedUserProfiles)
                    {
                        k_item.ApplicationID = entity.ID;


                        var updateRes = k_newrepo.RepoAddOrUpdate(cntx, k_item);
                        // Failed profiles stay pending, exactly as in the other sets.
                        if (updateRes.ConflictItem != null || updateRes.UpdatedItem == null) k_newlist.Add(k_item);
                    }

                    // Replaces the set with only the failed profiles.
                    entity.ChangedUserProfiles = k_newlist.ToArray();
                }
                if (entity.ChangedUserProfiles != null && entity.ChangedUserProfiles.Length == 0) entity.ChangedUserProfiles = null;
                #endregion Saving changed UserProfiles

                // Holds the OR of the bits set above. Examples: a new item gives 1, and a refused
                // but ignored save gives 4.
                return result;
            }
        #endregion add or update

        /// <summary>
        /// Removes the application and every child row with its ID, all under one hold of SyncRoot
        /// so no locked operation sees a state that is only half removed.
        /// </summary>
        public override void RepoRemove(CallContext cntx, Application_ entity)
        {
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }
            /// <summary>
            /// Children are removed first, through each child repo's RepoRemove, and the stored
            /// item last, matched by ID rather than Name. If no stored item has entity.ID, children
            /// with that ApplicationID are still removed, but no event is raised.
            /// </summary>
            private void _repoRemove(CallContext cntx, Application_ entity)
            {
                var cntAnnouncement = RDBContext.CreateAnnouncementRepo();
                // The matches are copied to an array first, so the child list can shrink during
                // the loop below without breaking this enumeration.
                var AnnouncementList = (from d in AnnouncementRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in AnnouncementList)
                    cntAnnouncement.RepoRemove(cntx, dt);

                // Communications with this ApplicationID are snapshotted and removed one at a
                // time, in the same way as announcements.
                var cntCommunication = RDBContext.CreateCommunicationRepo();
                var CommunicationList = (from d in CommunicationRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in CommunicationList)
                    cntCommunication.RepoRemove(cntx, dt);

                // Event calendars of this application are removed next.
                var cntEventCalendar = RDBContext.CreateEventCalendarRepo();
                var EventCalendarList = (from d in EventCalendarRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in EventCalendarList)
                    cntEventCalendar.RepoRemove(cntx, dt);

                // Member notifications of this application are removed.
                var cntMemberNotification = RDBContext.CreateMemberNotificationRepo();
                var MemberNotificationList = (from d in MemberNotificationRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in MemberNotificationList)
                    cntMemberNotification.RepoRemove(cntx, dt);

                // Roles of this application are removed through the role repo.
                var cntRole = RDBContext.CreateRoleRepo();
                var RoleList = (from d in RoleRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in RoleList)
                    cntRole.RepoRemove(cntx, dt);

                // Short messages of this application are removed.
                var cntShortMessage = RDBContext.CreateShortMessageRepo();
                var ShortMessageList = (from d in ShortMessageRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in ShortMessageList)
                    cntShortMessage.RepoRemove(cntx, dt);

                // SignalR host states of this application are removed.
                var cntSignalRHostState = RDBContext.CreateSignalRHostStateRepo();
                var SignalRHostStateList = (from d in SignalRHostStateRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in SignalRHostStateList)
                    cntSignalRHostState.RepoRemove(cntx, dt);

                // SignalR messages of this application are removed.
                var cntSignalRMessage = RDBContext.CreateSignalRMessageRepo();
                var SignalRMessageList = (from d in SignalRMessageRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in SignalRMessageList)
                    cntSignalRMessage.RepoRemove(cntx, dt);

                // User app members of this application are removed.
                var cntUserAppMember = RDBContext.CreateUserAppMemberRepo();
                var UserAppMemberList = (from d in UserAppMemberRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in UserAppMemberList)
                    cntUserAppMember.RepoRemove(cntx, dt);

                // User details of this application are removed.
                var cntUserDetail = RDBContext.CreateUserDetailRepo();
                var UserDetailList = (from d in UserDetailRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in UserDetailList)
                    cntUserDetail.RepoRemove(cntx, dt);

                // User groups of this application are removed.
                var cntUserGroup = RDBContext.CreateUserGroupRepo();
                var UserGroupList = (from d in UserGroupRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in UserGroupList)
                    cntUserGroup.RepoRemove(cntx, dt);

                // User profiles are the last child set removed before the application itself.
                var cntUserProfile = RDBContext.CreateUserProfileRepo();
                var UserProfileList = (from d in UserProfileRepo.DataList where d.ApplicationID == entity.ID select d).ToArray();
                foreach (var dt in UserProfileList)
                    cntUserProfile.RepoRemove(cntx, dt);

                // A linear scan for the first stored item with this ID; -1 means none was found.
                int itemIndex = -1;
                for (int i = 0; i < DataList.Count; i++)
                {
                    if (DataList[i].ID == entity.ID)
                    {
                        itemIndex = i;
                        break;
                    }
                }

                if (itemIndex != -1)
                {
                // The live child filters on the stored object are cleared before it leaves the
                // list, so code still holding that object sees null collections rather than
                // queries that would still run.
                DataList[itemIndex].AnnouncementEnum = null;
                DataList[itemIndex].CommunicationEnum = null;
                DataList[itemIndex].EventCalendarEnum = null;
                DataList[itemIndex].MemberNotificationEnum = null;
                DataList[itemIndex].RoleEnum = null;
                DataList[itemIndex].ShortMessageEnum = null;
                DataList[itemIndex].SignalRHostStateEnum = null;
                DataList[itemIndex].SignalRMessageEnum = null;
                DataList[itemIndex].UserAppMemberEnum = null;
                DataList[itemIndex].UserDetailEnum = null;
                DataList[itemIndex].UserGroupEnum = null;
                DataList[itemIndex].UserProfileEnum = null;

                // Removed by index found above; the list stays in insertion order apart from the
                // gap.
                DataList.RemoveAt(itemIndex);

                    // Status 256 is passed with the caller's entity, and only when an item was
                    // actually removed.
                    RDBContext.OnEntityUpdated(EntitySetType.Application_, 256, entity);
                }
            }

        /// <summary>
        /// Returns a ShallowCopy of the stored item with this ID, or null when none matches; a
        /// second item with the same ID would make SingleOrDefault throw.
        /// </summary>
        public override Application_ RepoLookupByKey(CallContext cntx, String _ID)
        {
            Application_ result = null;

            lock (SyncRoot)
            {
                // The copy is made inside the lock, so a concurrent locked write cannot change the
                // item while it is copied.
                result =
                (from d in DataList
                where
                    d.ID == _ID
                select d).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
            }

            return result;
        }

        /// <summary>
        /// The result is null for an unknown key, in which case no loaders run.
        /// </summary>
        public override Application_ RepoLoadEntityGraphRecurs(CallContext cntx, String _ID,  EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            // This is a copy, so the loaders below fill its fields and change sets without
            // touching the stored item.
            Application_ result = this.RepoLookupByKey(cntx, _ID);
            if (result == null) return null;

            // Parents are loaded before dependents. The dependents end up in the copy's Changed*
            // arrays, so passing this result back to RepoAddOrUpdate would save every loaded child
            // again.
            RepoLoadDependOnsRecurs(cntx, result, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, result, excludedSets, futherDrillSets);

            return result;
        }

        /// <summary>
        /// Returns copies of all items with this Name; with no match it returns an empty list,
        /// never null.
        /// </summary>
        public override List<Application_> RepoLookupByNature(CallContext cntx, String _Name)
        {
            List<Application_> result = null;

            lock (SyncRoot)
            {
                result =
                (from d in DataList
                where
                    d.Name == _Name
                select d).Select(d => d.ShallowCopy(false, false)).ToList();
            }

            return result;
        }


        #region Relationships loaders

        /// <summary>
        /// Has an empty body, so calling it leaves the entity unchanged; RepoLoadEntityGraphRecurs
        /// still calls it before loading dependents.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, Application_ entity,  EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
        }
        #endregion relationships loaders


        #region Query relationships dependents

        /// <summary>
        /// Passes shallowCopy false, so the result holds the announcements stored in the child list
        /// itself; changing them changes stored data.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Announcement> RepoQueryLowerAnnouncements(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerAnnouncements(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// With no token it returns every announcement with this entity's ApplicationID in stored
        /// order. With a token it sets the filtered sequence as the provider's Source and lets
        /// GenQuery apply the token's filtering and sorting; when GenQuery reports it could not
        /// evaluate, the method throws.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Announcement> _QueryLowerAnnouncements(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<Announcement> filteredList;

            lock (SyncRoot)
            {
                // The result is gathered inside the lock. The entity must not be null, because its ID
                // is read.
                if (queryptr == null) return AnnouncementRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = AnnouncementRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as AnnouncementRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                // A null start item is passed, so the provider works on the whole filtered
                // sequence rather than starting after a previous item.
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Same query with shallowCopy true, so the caller gets copies and changes to them do not
        /// reach the stored announcements.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Announcement> RepoQueryAllLowerAnnouncements(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerAnnouncements(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns the stored communication objects, not copies.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Communication> RepoQueryLowerCommunications(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerCommunications(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths as the announcement helper, over the communication list;
        /// RepoLoadDependentsRecurs calls it with a null token and copying on.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Communication> _QueryLowerCommunications(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<Communication> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return CommunicationRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                // The ApplicationID filter is applied before the token's query, so the token can
                // only narrow or sort this application's communications.
                filteredList = CommunicationRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as CommunicationRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant; returned communications are detached from the stored ones.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Communication> RepoQueryAllLowerCommunications(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerCommunications(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored event calendar objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<EventCalendar> RepoQueryLowerEventCalendars(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerEventCalendars(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the event calendar list; an unevaluated query throws instead of
        /// returning an empty result.
        /// </summary>
        private System.Collections.Generic.IEnumerable<EventCalendar> _QueryLowerEventCalendars(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<EventCalendar> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return EventCalendarRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = EventCalendarRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for event calendars.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<EventCalendar> RepoQueryAllLowerEventCalendars(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerEventCalendars(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored member notification objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<MemberNotification> RepoQueryLowerMemberNotifications(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerMemberNotifications(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the member notification list, materialised inside the lock.
        /// </summary>
        private System.Collections.Generic.IEnumerable<MemberNotification> _QueryLowerMemberNotifications(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<MemberNotification> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return MemberNotificationRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = MemberNotificationRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as MemberNotificationRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for member notifications.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<MemberNotification> RepoQueryAllLowerMemberNotifications(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerMemberNotifications(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored role objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Role> RepoQueryLowerRoles(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerRoles(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the role list; entity must be non-null because its ID is read in
        /// both paths.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Role> _QueryLowerRoles(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<Role> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return RoleRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = RoleRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as RoleRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for roles.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Role> RepoQueryAllLowerRoles(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerRoles(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored short message objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<ShortMessage> RepoQueryLowerShortMessages(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerShortMessages(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the short message list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ShortMessage> _QueryLowerShortMessages(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<ShortMessage> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return ShortMessageRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = ShortMessageRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for short messages.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<ShortMessage> RepoQueryAllLowerShortMessages(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerShortMessages(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored SignalR host state objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<SignalRHostState> RepoQueryLowerSignalRHostStates(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerSignalRHostStates(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the SignalR host state list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<SignalRHostState> _QueryLowerSignalRHostStates(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<SignalRHostState> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return SignalRHostStateRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = SignalRHostStateRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as SignalRHostStateRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for SignalR host states.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<SignalRHostState> RepoQueryAllLowerSignalRHostStates(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerSignalRHostStates(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored SignalR message objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<SignalRMessage> RepoQueryLowerSignalRMessages(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerSignalRMessages(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the SignalR message list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<SignalRMessage> _QueryLowerSignalRMessages(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<SignalRMessage> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return SignalRMessageRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = SignalRMessageRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as SignalRMessageRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for SignalR messages.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<SignalRMessage> RepoQueryAllLowerSignalRMessages(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerSignalRMessages(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored user app member objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<UserAppMember> RepoQueryLowerUserAppMembers(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerUserAppMembers(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the user app member list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<UserAppMember> _QueryLowerUserAppMembers(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<UserAppMember> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return UserAppMemberRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = UserAppMemberRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as UserAppMemberRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for user app members.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<UserAppMember> RepoQueryAllLowerUserAppMembers(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerUserAppMembers(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored user detail objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<UserDetail> RepoQueryLowerUserDetails(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerUserDetails(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the user detail list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<UserDetail> _QueryLowerUserDetails(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<UserDetail> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return UserDetailRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = UserDetailRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as UserDetailRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for user details.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<UserDetail> RepoQueryAllLowerUserDetails(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerUserDetails(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored user group objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<UserGroup> RepoQueryLowerUserGroups(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerUserGroups(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the user group list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<UserGroup> _QueryLowerUserGroups(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<UserGroup> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return UserGroupRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = UserGroupRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for user groups.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<UserGroup> RepoQueryAllLowerUserGroups(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerUserGroups(cntx, entity, queryptr, true);
        }

        /// <summary>
        /// Returns stored user profile objects without copying.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<UserProfile> RepoQueryLowerUserProfiles(CallContext cntx, Application_ entity, SortToken queryptr)
        {
            return this._QueryLowerUserProfiles(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// Same two paths over the user profile list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<UserProfile> _QueryLowerUserProfiles(CallContext cntx, Application_ entity, SortToken queryptr, bool shallowCopy)
        {
            System.Collections.Generic.IEnumerable<UserProfile> filteredList;

            lock (SyncRoot)
            {
                if (queryptr == null) return UserProfileRepo.DataList.Where(d => d.ApplicationID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                filteredList = UserProfileRepo.DataList.Where(d => d.ApplicationID == entity.ID);
                var kprovider = queryptr.Provider as UserProfileRepoBase.QueryProvider;
                kprovider.Source = filteredList;
                bool evaled;
                filteredList = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled) return filteredList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// The copying variant for user profiles.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<UserProfile> RepoQueryAllLowerUserProfiles(CallContext cntx, Application_ entity, SortToken queryptr)
        {
           return this._QueryLowerUserProfiles(cntx, entity, queryptr, true);
        }
        #endregion

        #region ordered relationship loaders

        /// <summary>
        /// For each child set not in excludedSets, it fetches copies of this entity's children,
        /// loads their separately stored fields, loads each child's parents with Application_ added
        /// to the exclusions, then each child's own dependents with the original exclusions, and
        /// stores the array in the matching Changed* property. Example: with excludedSets null all
        /// twelve sets are filled; with { Role } ChangedRoles keeps whatever it held before.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, Application_ entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {

            // A null excludedSets means nothing is excluded.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Announcement))
            {
                // Copies, not stored objects, are taken, so the fields filled in below do not
                // change the child repo's list.
                var al1 = this._QueryLowerAnnouncements(cntx, entity, null, true).ToArray();

                // A repo instance is created directly here rather than through RDBContext, unlike
                // the save and remove paths.
                var repo1 = new AnnouncementRepo();
                foreach (var elem in al1)
                {
                    // Item1 of the returned tuple is the loaded value; the flag then marks the
                    // field as loaded.
                    elem.Description = repo1.RepoLoadEntityDescription(cntx, elem.ID).Item1;
                    elem.IsDescriptionLoaded = true;

                    // A new list is built for each child, so the caller's excludedSets array is
                    // never changed, and Application_ is added only for this child's parent
                    // loading.
                    var excludedSets1 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets1.Add(EntitySetType.Application_);
                    // Adding Application_ keeps the child's parent-side loading from loading
                    // Application_ entities, the set this walk started from.
                    repo1.RepoLoadDependOnsRecurs(cntx, elem, excludedSets1.ToArray(), futherDrillSets);

                    // The original exclusions are passed here, without Application_ added.
                    repo1.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                // Set even when the array is empty; a later RepoAddOrUpdate then loops over
                // nothing and resets it to null.
                entity.ChangedAnnouncements = al1;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Communication))
            {
                // Communication copies come from the same helper with no token and copying on.
                var al2 = this._QueryLowerCommunications(cntx, entity, null, true).ToArray();

                var repo2 = new CommunicationRepo();
                foreach (var elem in al2)
                {
                    // Each communication's comment is fetched by its ID and marked loaded.
                    elem.Comment = repo2.RepoLoadEntityComment(cntx, elem.ID).Item1;
                    elem.IsCommentLoaded = true;

                    var excludedSets2 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets2.Add(EntitySetType.Application_);
                    repo2.RepoLoadDependOnsRecurs(cntx, elem, excludedSets2.ToArray(), futherDrillSets);

                    repo2.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                // The loaded communications become the pending change set on the entity.
                entity.ChangedCommunications = al2;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.EventCalendar))
            {
                // Event calendar copies for this entity.
                var al3 = this._QueryLowerEventCalendars(cntx, entity, null, true).ToArray();

                var repo3 = new EventCalendarRepo();
                foreach (var elem in al3)
                {
                    // Each calendar's description is loaded by ID.
                    elem.Description = repo3.RepoLoadEntityDescription(cntx, elem.ID).Item1;
                    elem.IsDescriptionLoaded = true;

                    var excludedSets3 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets3.Add(EntitySetType.Application_);
                    repo3.RepoLoadDependOnsRecurs(cntx, elem, excludedSets3.ToArray(), futherDrillSets);

                    repo3.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                entity.ChangedEventCalendars = al3;
            }

            // Member notifications are the only set here besides user profiles that loads two
            // fields.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.MemberNotification))
            {
                var al4 = this._QueryLowerMemberNotifications(cntx, entity, null, true).ToArray();

                var repo4 = new MemberNotificationRepo();
                foreach (var elem in al4)
                {
                    // Message and data are fetched by two separate calls, each marked loaded after
                    // its own call.
                    elem.NoticeMsg = repo4.RepoLoadEntityNoticeMsg(cntx, elem.ID).Item1;
                    elem.IsNoticeMsgLoaded = true;

                    elem.NoticeData = repo4.RepoLoadEntityNoticeData(cntx, elem.ID).Item1;
                    elem.IsNoticeDataLoaded = true;

                    var excludedSets4 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets4.Add(EntitySetType.Application_);
                    repo4.RepoLoadDependOnsRecurs(cntx, elem, excludedSets4.ToArray(), futherDrillSets);

                    repo4.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                // Loaded notifications go into ChangedMemberNotifications.
                entity.ChangedMemberNotifications = al4;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Role))
            {
                // Role copies for this entity.
                var al5 = this._QueryLowerRoles(cntx, entity, null, true).ToArray();

                var repo5 = new RoleRepo();
                foreach (var elem in al5)
                {
                    // Each role's description is loaded by ID.
                    elem.Description = repo5.RepoLoadEntityDescription(cntx, elem.ID).Item1;
                    elem.IsDescriptionLoaded = true;

                    var excludedSets5 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets5.Add(EntitySetType.Application_);
                    repo5.RepoLoadDependOnsRecurs(cntx, elem, excludedSets5.ToArray(), futherDrillSets);

                    repo5.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                entity.ChangedRoles = al5;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessage))
            {
                // Short message copies for this entity.
                var al6 = this._QueryLowerShortMessages(cntx, entity, null, true).ToArray();

                var repo6 = new ShortMessageRepo();
                foreach (var elem in al6)
                {
                    // Each short message's data is loaded by ID.
                    elem.MsgData = repo6.RepoLoadEntityMsgData(cntx, elem.ID).Item1;
                    elem.IsMsgDataLoaded = true;

                    var excludedSets6 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets6.Add(EntitySetType.Application_);
                    repo6.RepoLoadDependOnsRecurs(cntx, elem, excludedSets6.ToArray(), futherDrillSets);

                    repo6.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                entity.ChangedShortMessages = al6;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.SignalRHostState))
            {
                // SignalR host states have no separately stored field to load; each child is only
                // recursed into.
                var al7 = this._QueryLowerSignalRHostStates(cntx, entity, null, true).ToArray();

                var repo7 = new SignalRHostStateRepo();
                foreach (var elem in al7)
                {
                    var excludedSets7 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets7.Add(EntitySetType.Application_);
                    repo7.RepoLoadDependOnsRecurs(cntx, elem, excludedSets7.ToArray(), futherDrillSets);

                    repo7.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                entity.ChangedSignalRHostStates = al7;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.SignalRMessage))
            {
                // SignalR messages are, like host states, only recursed into.
                var al8 = this._QueryLowerSignalRMessages(cntx, entity, null, true).ToArray();

                var repo8 = new SignalRMessageRepo();
                foreach (var elem in al8)
                {
                    var excludedSets8 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets8.Add(EntitySetType.Application_);
                    repo8.RepoLoadDependOnsRecurs(cntx, elem, excludedSets8.ToArray(), futherDrillSets);

                    repo8.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                entity.ChangedSignalRMessages = al8;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserAppMember))
            {
                // User app member copies for this entity.
                var al9 = this._QueryLowerUserAppMembers(cntx, entity, null, true).ToArray();

                var repo9 = new UserAppMemberRepo();
                foreach (var elem in al9)
                {
                    // The comment is fetched by the pair ApplicationID and UserID rather than by a
                    // single ID.
                    elem.Comment = repo9.RepoLoadEntityComment(cntx, elem.ApplicationID,  elem.UserID).Item1;
                    elem.IsCommentLoaded = true;

                    var excludedSets9 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets9.Add(EntitySetType.Application_);
                    repo9.RepoLoadDependOnsRecurs(cntx, elem, excludedSets9.ToArray(), futherDrillSets);

                    repo9.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                entity.ChangedUserAppMembers = al9;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserDetail))
            {
                // User detail copies for this entity.
                var al10 = this._QueryLowerUserDetails(cntx, entity, null, true).ToArray();

                var repo10 = new UserDetailRepo();
                foreach (var elem in al10)
                {
                    // Each user detail's description is loaded by ID.
                    elem.Description = repo10.RepoLoadEntityDescription(cntx, elem.ID).Item1;
                    elem.IsDescriptionLoaded = true;

                    var excludedSets10 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets10.Add(EntitySetType.Application_);
                    repo10.RepoLoadDependOnsRecurs(cntx, elem, excludedSets10.ToArray(), futherDrillSets);

                    repo10.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                entity.ChangedUserDetails = al10;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroup))
            {
                // User group copies for this entity.
                var al11 = this._QueryLowerUserGroups(cntx, entity, null, true).ToArray();

                var repo11 = new UserGroupRepo();
                foreach (var elem in al11)
                {
                    // Each group's description is loaded by ID.
                    elem.GroupDescription = repo11.RepoLoadEntityGroupDescription(cntx, elem.ID).Item1;
                    elem.IsGroupDescriptionLoaded = true;

                    var excludedSets11 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets11.Add(EntitySetType.Application_);
                    repo11.RepoLoadDependOnsRecurs(cntx, elem, excludedSets11.ToArray(), futherDrillSets);

                    repo11.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                entity.ChangedUserGroups = al11;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserProfile))
            {
                // User profile copies for this entity.
                var al12 = this._QueryLowerUserProfiles(cntx, entity, null, true).ToArray();

                var repo12 = new UserProfileRepo();
                foreach (var elem in al12)
                {
                    // Binary and string values are fetched by two separate calls, each marked
                    // loaded after its own call.
                    elem.BinaryValue = repo12.RepoLoadEntityBinaryValue(cntx, elem.ID).Item1;
                    elem.IsBinaryValueLoaded = true;

                    elem.StringValue = repo12.RepoLoadEntityStringValue(cntx, elem.ID).Item1;
                    elem.IsStringValueLoaded = true;

                    var excludedSets12 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    excludedSets12.Add(EntitySetType.Application_);
                    repo12.RepoLoadDependOnsRecurs(cntx, elem, excludedSets12.ToArray(), futherDrillSets);

                    repo12.RepoLoadDependentsRecurs(cntx, elem, excludedSets, futherDrillSets);
                }

                entity.ChangedUserProfiles = al12;
            }
        }
        #endregion ordered relationship loaders

        #region  Queries
        /// <summary>
        /// Counts all stored items when no token is given, otherwise only the items the provider's
        /// query yields. Example: 5 stored items and a token matching 2 give 2.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var all_elems = from d in DataList select d;
                if (queryptr == null) return all_elems.Count();

                var kprovider = queryptr.Provider as Application_RepoBase.QueryProvider;
                kprovider.Source = all_elems;
                bool evaled;

                all_elems = kprovider.GenQuery(cntx, null, out evaled);
                if (evaled) return all_elems.Count();
                throw new Exception("syntax error");
            }
        }

		/// <summary>
		/// Passes shallowCopy false, so callers receive the stored objects themselves.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<Application_> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return this._Query(cntx, queryptr, maxcount, false);
        }

        /// <summary>
        /// When no queryptr is given, maxcount caps the stored order. Otherwise it caps the
        /// provider's sorted and filtered result. The items are gathered inside the lock.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Application_> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                if (queryptr == null) 
                {
                    IEnumerable<Application_> retList;
                    // Deferred, so Take on the next line caps how many items are copied, not only
                    // how many are returned.
                    retList = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);

                    // maxcount 0 or a negative value yields an empty list, since Take returns
                    // nothing for a count of zero or less.
                    if (maxcount != null) retList = retList.Take(maxcount.Value);
                    return retList.ToList();
                }

                IEnumerable<Application_> all_elems = from d in DataList select d;

                var kprovider = queryptr.Provider as Application_RepoBase.QueryProvider;
                kprovider.Source = all_elems;
                bool evaled;
                all_elems = kprovider.GenQuery(cntx, null, out evaled);

                if (evaled)
                {
                    // The cap is applied after the provider's filtering and sorting, and only the
                    // kept items are copied.
                    if (maxcount != null) all_elems = all_elems.Take(maxcount.Value);
                    return all_elems.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                throw new Exception("syntax error");

            }
        }

		/// <summary>
		/// Passes shallowCopy true, so callers receive copies of the stored items.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<Application_> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return this._Query(cntx, queryptr, maxcount, true);
        }

        /// <summary>
        /// Describes pages by their first and last items rather than returning the items. queryptr
        /// is required here, and prevlast is passed to GenQuery as the point to start after.
        /// Example: 23 matching items, pagesize 10, no maxblocks: remainder 3, so 3 blocks,
        /// TotalPages 3, and pages covering items 0 to 9, 10 to 19 and 20 to 22, the last flagged
        /// IsLastPage. A pagesize of 0 makes DivRem throw DivideByZeroException.
        /// </summary>
        public override Application_PageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, Application_ prevlast, int? maxblocks = null)
        {
            lock (SyncRoot)
            {
                var all_elems = from d in DataList select d; ;
                var kprovider = queryptr.Provider as Application_RepoBase.QueryProvider;
                kprovider.Source = all_elems;
                bool evaled;

                all_elems = kprovider.GenQuery(cntx, prevlast, out evaled);
                if (!evaled) throw new Exception("syntax error");

                // Count enumerates the provider's query; every Skip and Take further down starts
                // it again, so each page costs two more passes over the result.
                int totcnt = all_elems.Count();
                int blocks;
                int lastblockItemCnt;
                bool islastblock;
                if (maxblocks != null)
                {
                    // When more items match than maxblocks full pages can hold, only maxblocks
                    // full pages are described. Example: 23 items, pagesize 10, maxblocks 2 exceed
                    // 20, so blocks is 2 and the remainder is treated as 0.
                    if (totcnt > maxblocks.Value * pagesize)
                    {
                        blocks = maxblocks.Value;
                        lastblockItemCnt = 0;
                        islastblock = false;
                    }
                    else
                    {
                        // Otherwise this computes the same page count as the uncapped case, and
                        // the block is marked as the last one.
                        System.Math.DivRem(totcnt, pagesize, out lastblockItemCnt);
                        blocks = lastblockItemCnt != 0 ? (totcnt / pagesize) + 1 : totcnt / pagesize;
                        islastblock = true;
                    }
                }
                else
                {
                    System.Math.DivRem(totcnt, pagesize, out lastblockItemCnt);
                    blocks = lastblockItemCnt != 0 ? (totcnt / pagesize) + 1 : totcnt / pagesize;
                    islastblock = true;
                }

                var pgblock = new Application_PageBlock();
                pgblock.TotalEntities = totcnt;

                // Counts pages from the total regardless of maxblocks; with 23 items, pagesize 10
                // and maxblocks 2 it is still 3.
                pgblock.TotalPages = totcnt % pagesize == 0 ? totcnt / pagesize : (totcnt / pagesize) + 1;

                if (blocks > 0)
                {
                    var keys = new List<Application_>();
                    for (int i = 0; i < blocks; i++)
                    {
                        // Every page is full except possibly the last, which takes the remainder
                        // when one exists. Example: the third of three pages with remainder 3
                        // takes 3, so its last key is at 2 * 10 + 3 - 1 = 22.
                        int takecnt = i < blocks - 1 ? pagesize : (lastblockItemCnt == 0 ? pagesize : lastblockItemCnt);
                        // The first key sits at i * pagesize; both indices stay within the counted
                        // total by construction, so Single finds exactly one item.
                        var k1 = i == 0 ? all_elems.Take(1).Single() : all_elems.Skip(i * pagesize).Take(1).Single();

                        // Only copies of the first and last item of each page are kept, stored as
                        // consecutive pairs in keys.
                        keys.Add(k1.ShallowCopy(false, false));

                        var k2 = all_elems.Skip((i * pagesize) + takecnt - 1).Take(1).Single();
                        keys.Add(k2.ShallowCopy(false, false));
                    }

                    var pgs = new List<Application_Page>();
                    // Each pair in keys becomes one page; i / 2 turns the pair's position into the
                    // page index.
                    for (int i = 0; i < keys.Count; i += 2)
                    {
                        var pg = new Application_Page();
                        pg.Index_ = i / 2;
                        pg.FirstItem = keys[i];
                        pg.LastItem = keys[i + 1];
                        pgs.Add(pg);
                    }

                    pgblock.IsLastBlock = islastblock;

                    if (maxblocks != null && !pgblock.IsLastBlock)
                    {
                        // keys.Count is twice the page count. Example: 2 pages give 4 keys, and 4
                        // is not less than maxblocks 2, so the block stays not last.
                        pgblock.IsLastBlock = keys.Count < maxblocks.Value;
                    }

                    // The last page is flagged only when this block is the last one.
                    if (pgblock.IsLastBlock == true && pgs.Count > 0) pgs[pgs.Count - 1].IsLastPage = true;

                    pgblock.Pages = pgs.ToArray();
                    pgblock.BlockCount = pgs.Count;
                }
                else
                {
                    // No matching items yield one placeholder page with index 0 and no first or
                    // last item, while BlockCount stays 0.
                    pgblock.BlockCount = 0;
                    pgblock.IsLastBlock = true;
                    pgblock.Pages = new Application_Page[] { new Application_Page() { Index_ = 0 } };
                }


                return pgblock;
            }
        }

        /// <summary>
        /// Returns at most pagesize items that the provider's query yields after prevlast. The list
        /// is built inside the lock, but the copying Select is deferred, so copies are made each
        /// time the caller enumerates the result, after the lock has been released.
        /// </summary>
        public override IEnumerable<Application_> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, Application_ prevlast)
        {
            lock (SyncRoot)
            {
                var all_elems = from d in DataList select d; ;
                var kprovider = queryptr.Provider as Application_RepoBase.QueryProvider;
                kprovider.Source = all_elems;
                bool evaled;
                all_elems = kprovider.GenQuery(cntx, prevlast, out evaled);

                if (!evaled) throw new Exception("syntax error");

                // Both branches return the first pagesize items, or all of them when fewer match.
                // Example: pagesize 10 with 7 matches returns 7.
                var retList = (all_elems.Count() > pagesize ? (from d in all_elems select d).Take(pagesize).ToList(): all_elems.ToList());

                return retList.Select(d => d.ShallowCopy(false, false));
            }
        }
        #endregion

        #endregion Nonstatic
    }
}
