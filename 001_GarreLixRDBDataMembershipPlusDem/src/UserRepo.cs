/*
 * Keeps every User record in one static in-memory list and serves add-or-update, cascading delete,
 * key and username lookups, filtered queries and paging over it. The public lookup, query, save
 * and remove methods take the static SyncRoot lock. They then work on DataList and read the static
 * DataList of each dependent repository directly, matching rows whose foreign key equals a user's
 * ID. Saving matches existing users by Username, stores a copy for new ones and merges flagged
 * changes into the stored record for known ones, then pushes each Changed... array of dependents
 * to its own repository with the user's ID filled in. Removing first removes dependents through
 * their repositories, then drops the user by ID, and loading a graph fills those same Changed...
 * arrays so it can be saved back through the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.Globalization;


namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    public partial class UserRepo : UserRepoBase
    {
        /// <summary>
        /// One lock object shared by all UserRepo instances, since DataList is static. A C# lock is
        /// re-entrant on the same thread, so nested calls do not block themselves, such as
        /// RepoLoadEntityGraphRecurs going through RepoLookupByKey and then each _QueryLower...
        /// helper.
        /// </summary>
        private static object SyncRoot = new object();

        /// <summary>
        /// Stays null until DataList is first read. InitRelationship and ResetRelationship test
        /// this field rather than the property, so they return at once before any user has been
        /// loaded or added, instead of creating an empty list.
        /// </summary>
        internal static List<User> _dataList = null;
        /// <summary>
        /// Shared store of User records for every instance of this class. The getter creates an
        /// empty list on first read, so code using the property never sees null. Add-or-update
        /// finds rows by Username, while remove and key lookup find them by ID.
        /// </summary>
        internal static List<User> DataList
        {
            get
            {
                if(_dataList == null)
                {
                    _dataList = new List<User>();
                }
                return _dataList;   
            }

        }



        /// <summary>
        /// Gives every user already in the list its related-entity enumerables by filtering each
        /// dependent repository's static DataList on the matching foreign key. Each assignment is a
        /// deferred LINQ Where, so nothing is gathered now: every later enumeration re-scans the
        /// dependent list as it is at that time, and rows added there afterwards show up without
        /// calling this again. Users added after this call get the same wiring inside
        /// _repoAddOrUpdate.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null)
                return;

            // Select(d => d) only wraps the list in an enumerator. The loop writes properties on
            // the stored User objects themselves, not on copies.
            foreach(User entity in  _dataList.Select(d => d))
            {
                // The lambdas below capture this local rather than entity.ID. Each user's filters
                // therefore keep comparing against the ID the user had at this moment, even if
                // entity.ID is reassigned later.
                string e_ID = entity.ID;
                
                // Announcements are linked through CreatedUserID, not UserID. Several sets below
                // likewise match on a role-specific column such as AssignerID, FromID, ToID,
                // AdminID or OperatorID.
                entity.AnnouncementEnum = AnnouncementRepo.DataList.Where(d => d.CreatedUserID == e_ID);
                
                entity.CommunicationEnum = CommunicationRepo.DataList.Where(d => d.UserID == e_ID);
                
                // EventCalendar is linked twice, once on UserID and once on CreatedUserID, giving
                // two independent enumerables over the same list. A row whose two fields both hold
                // this ID appears in both.
                entity.EventCalendar_UserIDEnum = EventCalendarRepo.DataList.Where(d => d.UserID == e_ID);
                
                entity.EventCalendar_CreatedUserIDEnum = EventCalendarRepo.DataList.Where(d => d.CreatedUserID == e_ID);
                
                entity.MemberNotificationEnum = MemberNotificationRepo.DataList.Where(d => d.UserID == e_ID);
                
                // Notification task schedules match on AssignerID only; no UserID filter is used
                // for this set.
                entity.NotificationTaskScheduleEnum = NotificationTaskScheduleRepo.DataList.Where(d => d.AssignerID == e_ID);
                
                entity.ShortMessageAudienceEnum = ShortMessageAudienceRepo.DataList.Where(d => d.UserID == e_ID);
                
                // Short messages are split by column: FromID matches go to ShortMessage_FromIDEnum
                // and ToID matches to ShortMessage_ToIDEnum. A message with both fields equal to
                // this ID shows up in each.
                entity.ShortMessage_FromIDEnum = ShortMessageRepo.DataList.Where(d => d.FromID == e_ID);
                
                entity.ShortMessage_ToIDEnum = ShortMessageRepo.DataList.Where(d => d.ToID == e_ID);
                
                entity.UserAppMemberEnum = UserAppMemberRepo.DataList.Where(d => d.UserID == e_ID);
                
                // Associations and invitations follow the same split on FromUserID and ToUserID,
                // each pair reading from one dependent list.
                entity.UserAssociation_FromUserIDEnum = UserAssociationRepo.DataList.Where(d => d.FromUserID == e_ID);
                
                entity.UserAssociation_ToUserIDEnum = UserAssociationRepo.DataList.Where(d => d.ToUserID == e_ID);
                
                entity.UserAssocInvitation_FromUserIDEnum = UserAssocInvitationRepo.DataList.Where(d => d.FromUserID == e_ID);
                
                entity.UserAssocInvitation_ToUserIDEnum = UserAssocInvitationRepo.DataList.Where(d => d.ToUserID == e_ID);
                
                entity.UserDetailEnum = UserDetailRepo.DataList.Where(d => d.UserID == e_ID);
                
                entity.UserGroupMemberEnum = UserGroupMemberRepo.DataList.Where(d => d.UserID == e_ID);
                
                entity.UserProfileEnum = UserProfileRepo.DataList.Where(d => d.UserID == e_ID);
                
                // UsersInRole rows match either as UserID or as AdminID, and the two enumerables
                // are filled independently from the same list.
                entity.UsersInRole_UserIDEnum = UsersInRoleRepo.DataList.Where(d => d.UserID == e_ID);
                
                entity.UsersInRole_AdminIDEnum = UsersInRoleRepo.DataList.Where(d => d.AdminID == e_ID);
                
                // Role history rows match either as UserID or as OperatorID, again as two separate
                // filters over one list.
                entity.UsersRoleHistory_UserIDEnum = UsersRoleHistoryRepo.DataList.Where(d => d.UserID == e_ID);
                
                entity.UsersRoleHistory_OperatorIDEnum = UsersRoleHistoryRepo.DataList.Where(d => d.OperatorID == e_ID);
                // DistinctString is cleared once the relations are reassigned. The same reset
                // follows every add, save and relink of a user in this class.
                entity.DistinctString = null;
            }

        }

        internal static void ResetRelationship()
        {
            if (_dataList == null)
                return;

            foreach (User entity in _dataList.Select(d => d))
            {
                
            }

        }

        /// <summary>
        /// Returns null for every member name and set id passed in; no join is produced for this
        /// set.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }


        /// <summary>
        /// Returns true on every call, without checking any backing store.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }



        /// <summary>
        /// Public save entry point. It holds SyncRoot for the whole of _repoAddOrUpdate, including
        /// the nested saves of dependent entities, so the locked methods of this class never see
        /// DataList part way through a save.
        /// </summary>
        public override UserUpdateResult RepoAddOrUpdate(CallContext cntx, User entity)
        {
            lock (UserRepo.SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

        /// <summary>
        /// Rewrites CreateOn and the four nullable timestamp fields in place as UTC values cut to
        /// whole milliseconds. Each value is converted to UTC unless its Kind is already Utc,
        /// printed with a millisecond format, and parsed back with a "+00:00" offset, which drops
        /// any ticks below one millisecond. For example, a time whose seconds part is 56.7891234
        /// comes back as 56.789 with Kind Utc. Null nullable fields are left untouched. It is
        /// called at the start of every save, so stored and compared values share one precision.
        /// </summary>
        public static void NormalizeDateTime(User entity)
        {
                        {

                // CreateOn is a plain DateTime, so this block always runs, unlike the guarded
                // blocks below.
                DateTime entityCreateOnValue = entity.CreateOn;
                // ToUniversalTime treats an Unspecified Kind as local time, so such a value is
                // shifted by the machine's offset. Only values already marked Utc pass through
                // unchanged.
                if( entityCreateOnValue.Kind != DateTimeKind.Utc)
                    entityCreateOnValue = entityCreateOnValue.ToUniversalTime();
     

                // The invariant culture fixes digits and separators whatever the thread's culture.
                // The fff part keeps milliseconds and nothing finer.
                string strCreateOnValue = entityCreateOnValue.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                // Parsing with an explicit zero offset gives the same instant as a local-kind
                // DateTime, and ToUniversalTime turns it back into a Utc-kind value. The round
                // trip changes only precision and Kind, never the instant beyond the dropped
                // sub-millisecond ticks.
                entity.CreateOn = DateTime.Parse(strCreateOnValue + "+00:00").ToUniversalTime();
            }

            
                                    // Nullable fields without a value are skipped. The three steps
                                    // inside are the same as for CreateOn.
                                    if(entity.FailedPasswordAnswerAttemptWindowStart.HasValue)
            {
                
                DateTime? entityFailedPasswordAnswerAttemptWindowStartValue = entity.FailedPasswordAnswerAttemptWindowStart;
                if( entityFailedPasswordAnswerAttemptWindowStartValue.Value.Kind != DateTimeKind.Utc)
                    entityFailedPasswordAnswerAttemptWindowStartValue = entityFailedPasswordAnswerAttemptWindowStartValue.Value.ToUniversalTime();
     

                string strFailedPasswordAnswerAttemptWindowStartValue = entityFailedPasswordAnswerAttemptWindowStartValue.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                entity.FailedPasswordAnswerAttemptWindowStart = DateTime.Parse(strFailedPasswordAnswerAttemptWindowStartValue + "+00:00").ToUniversalTime();
            }
            
                                    // Same truncation for the failed-password attempt window
                                    // start, also skipped when null.
                                    if(entity.FailedPasswordAttemptWindowStart.HasValue)
            {
                
                DateTime? entityFailedPasswordAttemptWindowStartValue = entity.FailedPasswordAttemptWindowStart;
                if( entityFailedPasswordAttemptWindowStartValue.Value.Kind != DateTimeKind.Utc)
                    entityFailedPasswordAttemptWindowStartValue = entityFailedPasswordAttemptWindowStartValue.Value.ToUniversalTime();
     

                string strFailedPasswordAttemptWindowStartValue = entityFailedPasswordAttemptWindowStartValue.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                entity.FailedPasswordAttemptWindowStart = DateTime.Parse(strFailedPasswordAttemptWindowStartValue + "+00:00").ToUniversalTime();
            }
            
                                    // Same truncation for the last login time when present.
                                    if(entity.LastLoginDate.HasValue)
            {
                
                DateTime? entityLastLoginDateValue = entity.LastLoginDate;
                if( entityLastLoginDateValue.Value.Kind != DateTimeKind.Utc)
                    entityLastLoginDateValue = entityLastLoginDateValue.Value.ToUniversalTime();
     

                string strLastLoginDateValue = entityLastLoginDateValue.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                entity.LastLoginDate = DateTime.Parse(strLastLoginDateValue + "+00:00").ToUniversalTime();
            }
            
                                    // Same truncation for the last password change time when
                                    // present; no other timestamp on User is normalized here.
                                    if(entity.LastPasswordChangedDate.HasValue)
            {
                
                DateTime? entityLastPasswordChangedDateValue = entity.LastPasswordChangedDate;
                if( entityLastPasswordChangedDateValue.Value.Kind != DateTimeKind.Utc)
                    entityLastPasswordChangedDateValue = entityLastPasswordChangedDateValue.Value.ToUniversalTime();
     

                string strLastPasswordChangedDateValue = entityLastPasswordChangedDateValue.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                entity.LastPasswordChangedDate = DateTime.Parse(strLastPasswordChangedDateValue + "+00:00").ToUniversalTime();
            }

            
        }




        /// <summary>
        /// Does the work behind RepoAddOrUpdate and expects the caller to hold SyncRoot. It
        /// normalizes the entity, finds an existing record by Username, then either inserts a copy
        /// or updates the stored record, clears the caller's change flags, and saves each non-null
        /// Changed... array through its own repository. The result carries the caller's entity as
        /// UpdatedItem and an OpStatus built by OR-ing EntityUpdateOps bits. For example, a new
        /// user gives itemAdded, and a known username sent under another ID with changes gives
        /// assignAutoValue plus itemUpdated.
        /// </summary>
        UserUpdateResult _repoAddOrUpdate(CallContext cntx, User entity)
        {
            // UpdatedItem refers to the caller's object. The method later updates that same object
            // with the final ID and cleared flags, so the result shows them.
            UserUpdateResult opresult = new UserUpdateResult()
                {
                    UpdatedItem = entity,
                };



            // Normalizing before the lookup means the stored copy, or the merge into an existing
            // record, receives the millisecond UTC values.
            NormalizeDateTime(entity);

            // Runs after timestamp normalization and before anything is compared or stored.
            entity.NormalizeValues();

            // Username is the natural key here. SingleOrDefault gives null when no stored user has
            // this Username and throws when two do, so the list must keep usernames unique.
            User originalEntity = DataList.Where(d => d.Username == entity.Username).SingleOrDefault();

            if (originalEntity == null)
            {

                // A caller-supplied ID is kept. Only a null or empty ID gets a fresh GUID string,
                // and it is written to the caller's entity, so the result and the dependent saves
                // below see it.
                if (String.IsNullOrEmpty(entity.ID))
                    entity.ID = Guid.NewGuid().ToString();

                // The list receives the object ShallowCopy returns, not the caller's entity. Later
                // edits to the caller's object reach the stored record only through another save.
                User newEntity = entity.ShallowCopy(false, false);
                DataList.Add(newEntity);

                // Captured for the deferred filters below, for the same reason as in
                // InitRelationship.
                string e_ID = newEntity.ID;
                
                // The new record's relations are wired as in InitRelationship: deferred filters
                // over each dependent repository's live list, keyed on the captured ID.
                newEntity.AnnouncementEnum = AnnouncementRepo.DataList.Where(d => d.CreatedUserID == e_ID);
                                
                newEntity.CommunicationEnum = CommunicationRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.EventCalendar_UserIDEnum = EventCalendarRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.EventCalendar_CreatedUserIDEnum = EventCalendarRepo.DataList.Where(d => d.CreatedUserID == e_ID);
                                
                newEntity.MemberNotificationEnum = MemberNotificationRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.NotificationTaskScheduleEnum = NotificationTaskScheduleRepo.DataList.Where(d => d.AssignerID == e_ID);
                                
                newEntity.ShortMessageAudienceEnum = ShortMessageAudienceRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.ShortMessage_FromIDEnum = ShortMessageRepo.DataList.Where(d => d.FromID == e_ID);
                                
                newEntity.ShortMessage_ToIDEnum = ShortMessageRepo.DataList.Where(d => d.ToID == e_ID);
                                
                newEntity.UserAppMemberEnum = UserAppMemberRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.UserAssociation_FromUserIDEnum = UserAssociationRepo.DataList.Where(d => d.FromUserID == e_ID);
                                
                newEntity.UserAssociation_ToUserIDEnum = UserAssociationRepo.DataList.Where(d => d.ToUserID == e_ID);
                                
                newEntity.UserAssocInvitation_FromUserIDEnum = UserAssocInvitationRepo.DataList.Where(d => d.FromUserID == e_ID);
                                
                newEntity.UserAssocInvitation_ToUserIDEnum = UserAssocInvitationRepo.DataList.Where(d => d.ToUserID == e_ID);
                                
                newEntity.UserDetailEnum = UserDetailRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.UserGroupMemberEnum = UserGroupMemberRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.UserProfileEnum = UserProfileRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.UsersInRole_UserIDEnum = UsersInRoleRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.UsersInRole_AdminIDEnum = UsersInRoleRepo.DataList.Where(d => d.AdminID == e_ID);
                                
                newEntity.UsersRoleHistory_UserIDEnum = UsersRoleHistoryRepo.DataList.Where(d => d.UserID == e_ID);
                                
                newEntity.UsersRoleHistory_OperatorIDEnum = UsersRoleHistoryRepo.DataList.Where(d => d.OperatorID == e_ID);
                // The stored copy is marked persisted and unchanged, with DistinctString cleared,
                // before any notification goes out.
                newEntity.IsPersisted = true;
                newEntity.IsEntityChanged = false;
                newEntity.DistinctString = null;


                // itemAdded is the only status bit this branch sets.
                opresult.OpStatus |= EntityUpdateOps.itemAdded;


                // The notification passes the caller's entity rather than the stored copy. It
                // fires before the dependent arrays below are saved, so listeners see the user
                // before its dependents.
                RDBContext.OnEntityUpdated(EntitySetType.User, opresult.OpStatus,  entity);
            }
            else
            {

                // Seventeen tracked fields count as changes. Username, ID and CreateOn are not
                // among them, so a save that differs only in those fields is treated as having no
                // changes.
                var hasChanges = entity.IsPasswordModified || 
                            entity.IsPasswordFormatModified || 
                            entity.IsPasswordQuestionModified || 
                            entity.IsPasswordAnswerModified || 
                            entity.IsPasswordSaltModified || 
                            entity.IsFirstNameModified || 
                            entity.IsLastNameModified || 
                            entity.IsIsAnonymousModified || 
                            entity.IsIsApprovedModified || 
                            entity.IsStatusModified || 
                            entity.IsTimeZoneModified || 
                            entity.IsFailedPasswordAnswerAttemptCountModified || 
                            entity.IsFailedPasswordAnswerAttemptWindowStartModified || 
                            entity.IsFailedPasswordAttemptCountModified || 
                            entity.IsFailedPasswordAttemptWindowStartModified || 
                            entity.IsLastLoginDateModified || 
                            entity.IsLastPasswordChangedDateModified;
                
                // The update goes ahead when the caller's entity is already marked persisted, when
                // the context allows overwriting, or when no tracked field changed. An unpersisted
                // entity with changes whose username is already taken falls through to the else
                // branch, where it is either ignored or rejected.
                if (entity.IsPersisted || cntx.OverrideExisting || !hasChanges)
                {
                    // Scans for the index whose Username matches. Given the SingleOrDefault above,
                    // this is the same object as originalEntity, and break stops at the first hit.
                    for (int i = 0; i < UserRepo.DataList.Count; i++)
                    {
                        if (UserRepo.DataList[i].Username == entity.Username)
                        {
                            // The stored ID wins whenever the caller sent a different or empty ID.
                            // For example, a caller sending ID "b" for a username stored under "a"
                            // ends with entity.ID "a", and the dependent saves below use "a".
                            // assignAutoValue records that the ID was rewritten.
                            if (entity.ID != originalEntity.ID)
                            {
                                entity.ID = originalEntity.ID;
                                opresult.OpStatus |= EntityUpdateOps.assignAutoValue;
                            }

                            // Merging, flag clearing and the update event happen only when at
                            // least one tracked field changed.
                            if (hasChanges)
                            {
                                // The caller's entity goes first and the stored record second. The
                                // stored object stays the same instance held in DataList, so
                                // deferred relation filters on it are kept.
                                User.MergeChanges(entity, originalEntity);

                                // The tracked flags on the stored record are cleared after
                                // merging, so it does not report pending changes on later reads.
                                originalEntity.IsPasswordModified = false;
                                originalEntity.IsPasswordFormatModified = false;
                                originalEntity.IsPasswordQuestionModified = false;
                                originalEntity.IsPasswordAnswerModified = false;
                                originalEntity.IsPasswordSaltModified = false;
                                originalEntity.IsFirstNameModified = false;
                                originalEntity.IsLastNameModified = false;
                                originalEntity.IsIsAnonymousModified = false;
                                originalEntity.IsIsApprovedModified = false;
                                originalEntity.IsStatusModified = false;
                                originalEntity.IsTimeZoneModified = false;
                                originalEntity.IsFailedPasswordAnswerAttemptCountModified = false;
                                originalEntity.IsFailedPasswordAnswerAttemptWindowStartModified = false;
                                originalEntity.IsFailedPasswordAttemptCountModified = false;
                                originalEntity.IsFailedPasswordAttemptWindowStartModified = false;
                                originalEntity.IsLastLoginDateModified = false;
                                originalEntity.IsLastPasswordChangedDateModified = false;

                                // itemUpdated can sit alongside assignAutoValue when the ID was
                                // also rewritten in the same call.
                                opresult.OpStatus |= EntityUpdateOps.itemUpdated;

                                RDBContext.OnEntityUpdated(EntitySetType.User, opresult.OpStatus, entity);
                            }

                            else if((opresult.OpStatus & EntityUpdateOps.assignAutoValue) == 0)
                            {
                                // noOperation is set only when there was neither a merge nor an ID
                                // rewrite. An ID rewrite alone reports just assignAutoValue.
                                opresult.OpStatus |= EntityUpdateOps.noOperation;
                            }

                            // Stops the scan after the single matching username has been handled.
                            break;
                        }
                    }
                }
                else
                {
                    // With IgnoreInvalideItems the save is reported as itemIgnored, and the method
                    // still continues below: it clears the caller's flags and saves its dependent
                    // arrays. Otherwise the exception leaves DataList as it was, though the
                    // caller's entity has already been normalized.
                    if (cntx.IgnoreInvalideItems)
                    {
                        opresult.OpStatus |= EntityUpdateOps.itemIgnored;
                    }

                    else
                    {
                        throw new Exception("Overwriting existing entity is not allowed");
                    }
                }
            }

            // Runs on every path that did not throw, including itemIgnored. The caller's object is
            // marked persisted and all seventeen change flags are cleared. A repeat save without
            // edits therefore takes the update path with hasChanges false and reports noOperation.
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsPasswordModified = false;
            entity.IsPasswordFormatModified = false;
            entity.IsPasswordQuestionModified = false;
            entity.IsPasswordAnswerModified = false;
            entity.IsPasswordSaltModified = false;
            entity.IsFirstNameModified = false;
            entity.IsLastNameModified = false;
            entity.IsIsAnonymousModified = false;
            entity.IsIsApprovedModified = false;
            entity.IsStatusModified = false;
            entity.IsTimeZoneModified = false;
            entity.IsFailedPasswordAnswerAttemptCountModified = false;
            entity.IsFailedPasswordAnswerAttemptWindowStartModified = false;
            entity.IsFailedPasswordAttemptCountModified = false;
            entity.IsFailedPasswordAttemptWindowStartModified = false;
            entity.IsLastLoginDateModified = false;
            entity.IsLastPasswordChangedDateModified = false;



            // Saves the announcements attached to the user. Each one gets CreatedUserID set to the
            // user's final ID and goes through the announcement repository's own RepoAddOrUpdate
            // with the same context. Items that succeed leave the array, and the rest stay on the
            // entity for the caller to inspect. With three items where only the second returns a
            // ConflictItem, the array ends up holding just that second item, and when all succeed
            // the property becomes null rather than an empty array.
            if (entity.ChangedAnnouncements != null)
            {
                // arrayIndex points into the shrinking list, while i only counts iterations.
                // Removing at arrayIndex shifts the next item into the same slot, so arrayIndex
                // advances only when an item is kept. Trace for a, b, c with b failing: a removed
                // at 0, b kept at 0, then c removed at 1, leaving b.
                int arrayIndex = 0;
                // Working copy, so the array whose Length bounds the loop stays unchanged until
                // the loop ends.
                List<Announcement> leftChangedAnnouncements = new List<Announcement>(entity.ChangedAnnouncements);
                // Created through RDBContext once and reused for every item in this array.
                var announcementRepo = RDBContext.CreateAnnouncementRepo();

                for (int i = 0; i < entity.ChangedAnnouncements.Length; i++)
                {
                    var changedEntity = leftChangedAnnouncements[arrayIndex];
                    // The foreign key is overwritten even if the item carried some other user's
                    // ID, so every saved item attaches to this user.
                    changedEntity.CreatedUserID = entity.ID;
                    // Runs while SyncRoot is still held by RepoAddOrUpdate. If this call throws,
                    // the user has already been stored and later arrays are not processed.
                    var result = announcementRepo.RepoAddOrUpdate(cntx, changedEntity);

                    // Success needs both no ConflictItem and a non-null UpdatedItem. Anything else
                    // counts as a failure, and the item stays.
                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedAnnouncements.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                // Written back after the loop. The next line turns an empty result into null, so
                // null means nothing remains to save.
                entity.ChangedAnnouncements = leftChangedAnnouncements.ToArray();
                if (leftChangedAnnouncements.Count == 0) entity.ChangedAnnouncements = null;
            }
            
                        // Communications follow the same save-and-keep-failures pattern, with
                        // UserID set to the user's ID.
                        if (entity.ChangedCommunications != null)
            {
                int arrayIndex = 0;
                List<Communication> leftChangedCommunications = new List<Communication>(entity.ChangedCommunications);
                var communicationRepo = RDBContext.CreateCommunicationRepo();

                for (int i = 0; i < entity.ChangedCommunications.Length; i++)
                {
                    var changedEntity = leftChangedCommunications[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = communicationRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedCommunications.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedCommunications = leftChangedCommunications.ToArray();
                if (leftChangedCommunications.Count == 0) entity.ChangedCommunications = null;
            }
            
                        // Event calendar entries in which this user is UserID are saved the same
                        // way, and failures stay on the entity.
                        if (entity.ChangedEventCalendar_UserIDs != null)
            {
                int arrayIndex = 0;
                List<EventCalendar> leftChangedEventCalendar_UserIDs = new List<EventCalendar>(entity.ChangedEventCalendar_UserIDs);
                var eventCalendarRepo = RDBContext.CreateEventCalendarRepo();

                for (int i = 0; i < entity.ChangedEventCalendar_UserIDs.Length; i++)
                {
                    var changedEntity = leftChangedEventCalendar_UserIDs[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = eventCalendarRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedEventCalendar_UserIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedEventCalendar_UserIDs = leftChangedEventCalendar_UserIDs.ToArray();
                if (leftChangedEventCalendar_UserIDs.Count == 0) entity.ChangedEventCalendar_UserIDs = null;
            }
            
                        // The second EventCalendar relation sets CreatedUserID instead, using a
                        // fresh EventCalendar repository. An entry present in both arrays is saved
                        // twice, once with each field set.
                        if (entity.ChangedEventCalendar_CreatedUserIDs != null)
            {
                int arrayIndex = 0;
                List<EventCalendar> leftChangedEventCalendar_CreatedUserIDs = new List<EventCalendar>(entity.ChangedEventCalendar_CreatedUserIDs);
                var eventCalendarRepo = RDBContext.CreateEventCalendarRepo();

                for (int i = 0; i < entity.ChangedEventCalendar_CreatedUserIDs.Length; i++)
                {
                    var changedEntity = leftChangedEventCalendar_CreatedUserIDs[arrayIndex];
                    changedEntity.CreatedUserID = entity.ID;
                    var result = eventCalendarRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedEventCalendar_CreatedUserIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedEventCalendar_CreatedUserIDs = leftChangedEventCalendar_CreatedUserIDs.ToArray();
                if (leftChangedEventCalendar_CreatedUserIDs.Count == 0) entity.ChangedEventCalendar_CreatedUserIDs = null;
            }
            
                        // Member notifications are saved with UserID set to the user's ID.
                        // Failures stay, and an empty remainder becomes null.
                        if (entity.ChangedMemberNotifications != null)
            {
                int arrayIndex = 0;
                List<MemberNotification> leftChangedMemberNotifications = new List<MemberNotification>(entity.ChangedMemberNotifications);
                var memberNotificationRepo = RDBContext.CreateMemberNotificationRepo();

                for (int i = 0; i < entity.ChangedMemberNotifications.Length; i++)
                {
                    var changedEntity = leftChangedMemberNotifications[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = memberNotificationRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedMemberNotifications.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedMemberNotifications = leftChangedMemberNotifications.ToArray();
                if (leftChangedMemberNotifications.Count == 0) entity.ChangedMemberNotifications = null;
            }
            
                        // Notification task schedules are linked through AssignerID, which is the
                        // field overwritten here before each save.
                        if (entity.ChangedNotificationTaskSchedules != null)
            {
                int arrayIndex = 0;
                List<NotificationTaskSchedule> leftChangedNotificationTaskSchedules = new List<NotificationTaskSchedule>(entity.ChangedNotificationTaskSchedules);
                var notificationTaskScheduleRepo = RDBContext.CreateNotificationTaskScheduleRepo();

                for (int i = 0; i < entity.ChangedNotificationTaskSchedules.Length; i++)
                {
                    var changedEntity = leftChangedNotificationTaskSchedules[arrayIndex];
                    changedEntity.AssignerID = entity.ID;
                    var result = notificationTaskScheduleRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedNotificationTaskSchedules.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedNotificationTaskSchedules = leftChangedNotificationTaskSchedules.ToArray();
                if (leftChangedNotificationTaskSchedules.Count == 0) entity.ChangedNotificationTaskSchedules = null;
            }
            
                        // Short message audience rows get UserID set to this user and are saved
                        // through their own repository.
                        if (entity.ChangedShortMessageAudiences != null)
            {
                int arrayIndex = 0;
                List<ShortMessageAudience> leftChangedShortMessageAudiences = new List<ShortMessageAudience>(entity.ChangedShortMessageAudiences);
                var shortMessageAudienceRepo = RDBContext.CreateShortMessageAudienceRepo();

                for (int i = 0; i < entity.ChangedShortMessageAudiences.Length; i++)
                {
                    var changedEntity = leftChangedShortMessageAudiences[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = shortMessageAudienceRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedShortMessageAudiences.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedShortMessageAudiences = leftChangedShortMessageAudiences.ToArray();
                if (leftChangedShortMessageAudiences.Count == 0) entity.ChangedShortMessageAudiences = null;
            }
            
                        // Short messages in this array get FromID set to the user's ID. The array
                        // below handles ToID separately.
                        if (entity.ChangedShortMessage_FromIDs != null)
            {
                int arrayIndex = 0;
                List<ShortMessage> leftChangedShortMessage_FromIDs = new List<ShortMessage>(entity.ChangedShortMessage_FromIDs);
                var shortMessageRepo = RDBContext.CreateShortMessageRepo();

                for (int i = 0; i < entity.ChangedShortMessage_FromIDs.Length; i++)
                {
                    var changedEntity = leftChangedShortMessage_FromIDs[arrayIndex];
                    changedEntity.FromID = entity.ID;
                    var result = shortMessageRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedShortMessage_FromIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedShortMessage_FromIDs = leftChangedShortMessage_FromIDs.ToArray();
                if (leftChangedShortMessage_FromIDs.Count == 0) entity.ChangedShortMessage_FromIDs = null;
            }
            
                        // Short messages in this array get ToID set instead. A message placed in
                        // both arrays is saved twice and ends with both fields holding this ID.
                        if (entity.ChangedShortMessage_ToIDs != null)
            {
                int arrayIndex = 0;
                List<ShortMessage> leftChangedShortMessage_ToIDs = new List<ShortMessage>(entity.ChangedShortMessage_ToIDs);
                var shortMessageRepo = RDBContext.CreateShortMessageRepo();

                for (int i = 0; i < entity.ChangedShortMessage_ToIDs.Length; i++)
                {
                    var changedEntity = leftChangedShortMessage_ToIDs[arrayIndex];
                    changedEntity.ToID = entity.ID;
                    var result = shortMessageRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedShortMessage_ToIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedShortMessage_ToIDs = leftChangedShortMessage_ToIDs.ToArray();
                if (leftChangedShortMessage_ToIDs.Count == 0) entity.ChangedShortMessage_ToIDs = null;
            }
            
                        // App memberships get UserID set and go through the UserAppMember
                        // repository, keeping only failures.
                        if (entity.ChangedUserAppMembers != null)
            {
                int arrayIndex = 0;
                List<UserAppMember> leftChangedUserAppMembers = new List<UserAppMember>(entity.ChangedUserAppMembers);
                var userAppMemberRepo = RDBContext.CreateUserAppMemberRepo();

                for (int i = 0; i < entity.ChangedUserAppMembers.Length; i++)
                {
                    var changedEntity = leftChangedUserAppMembers[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = userAppMemberRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUserAppMembers.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUserAppMembers = leftChangedUserAppMembers.ToArray();
                if (leftChangedUserAppMembers.Count == 0) entity.ChangedUserAppMembers = null;
            }
            
                        // Associations in this array get FromUserID set to the user's ID before
                        // saving.
                        if (entity.ChangedUserAssociation_FromUserIDs != null)
            {
                int arrayIndex = 0;
                List<UserAssociation> leftChangedUserAssociation_FromUserIDs = new List<UserAssociation>(entity.ChangedUserAssociation_FromUserIDs);
                var userAssociationRepo = RDBContext.CreateUserAssociationRepo();

                for (int i = 0; i < entity.ChangedUserAssociation_FromUserIDs.Length; i++)
                {
                    var changedEntity = leftChangedUserAssociation_FromUserIDs[arrayIndex];
                    changedEntity.FromUserID = entity.ID;
                    var result = userAssociationRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUserAssociation_FromUserIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUserAssociation_FromUserIDs = leftChangedUserAssociation_FromUserIDs.ToArray();
                if (leftChangedUserAssociation_FromUserIDs.Count == 0) entity.ChangedUserAssociation_FromUserIDs = null;
            }
            
                        // Associations in this array get ToUserID set instead, through a freshly
                        // created association repository.
                        if (entity.ChangedUserAssociation_ToUserIDs != null)
            {
                int arrayIndex = 0;
                List<UserAssociation> leftChangedUserAssociation_ToUserIDs = new List<UserAssociation>(entity.ChangedUserAssociation_ToUserIDs);
                var userAssociationRepo = RDBContext.CreateUserAssociationRepo();

                for (int i = 0; i < entity.ChangedUserAssociation_ToUserIDs.Length; i++)
                {
                    var changedEntity = leftChangedUserAssociation_ToUserIDs[arrayIndex];
                    changedEntity.ToUserID = entity.ID;
                    var result = userAssociationRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUserAssociation_ToUserIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUserAssociation_ToUserIDs = leftChangedUserAssociation_ToUserIDs.ToArray();
                if (leftChangedUserAssociation_ToUserIDs.Count == 0) entity.ChangedUserAssociation_ToUserIDs = null;
            }
            
                        // Invitations in this array get FromUserID set to the user's ID and are
                        // saved one by one.
                        if (entity.ChangedUserAssocInvitation_FromUserIDs != null)
            {
                int arrayIndex = 0;
                List<UserAssocInvitation> leftChangedUserAssocInvitation_FromUserIDs = new List<UserAssocInvitation>(entity.ChangedUserAssocInvitation_FromUserIDs);
                var userAssocInvitationRepo = RDBContext.CreateUserAssocInvitationRepo();

                for (int i = 0; i < entity.ChangedUserAssocInvitation_FromUserIDs.Length; i++)
                {
                    var changedEntity = leftChangedUserAssocInvitation_FromUserIDs[arrayIndex];
                    changedEntity.FromUserID = entity.ID;
                    var result = userAssocInvitationRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUserAssocInvitation_FromUserIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUserAssocInvitation_FromUserIDs = leftChangedUserAssocInvitation_FromUserIDs.ToArray();
                if (leftChangedUserAssocInvitation_FromUserIDs.Count == 0) entity.ChangedUserAssocInvitation_FromUserIDs = null;
            }
            
                        // Invitations in this array get ToUserID set instead. Unsaved ones remain
                        // on the entity.
                        if (entity.ChangedUserAssocInvitation_ToUserIDs != null)
            {
                int arrayIndex = 0;
                List<UserAssocInvitation> leftChangedUserAssocInvitation_ToUserIDs = new List<UserAssocInvitation>(entity.ChangedUserAssocInvitation_ToUserIDs);
                var userAssocInvitationRepo = RDBContext.CreateUserAssocInvitationRepo();

                for (int i = 0; i < entity.ChangedUserAssocInvitation_ToUserIDs.Length; i++)
                {
                    var changedEntity = leftChangedUserAssocInvitation_ToUserIDs[arrayIndex];
                    changedEntity.ToUserID = entity.ID;
                    var result = userAssocInvitationRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUserAssocInvitation_ToUserIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUserAssocInvitation_ToUserIDs = leftChangedUserAssocInvitation_ToUserIDs.ToArray();
                if (leftChangedUserAssocInvitation_ToUserIDs.Count == 0) entity.ChangedUserAssocInvitation_ToUserIDs = null;
            }
            
                        // User detail rows get UserID set and are saved, keeping only failures.
                        if (entity.ChangedUserDetails != null)
            {
                int arrayIndex = 0;
                List<UserDetail> leftChangedUserDetails = new List<UserDetail>(entity.ChangedUserDetails);
                var userDetailRepo = RDBContext.CreateUserDetailRepo();

                for (int i = 0; i < entity.ChangedUserDetails.Length; i++)
                {
                    var changedEntity = leftChangedUserDetails[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = userDetailRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUserDetails.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUserDetails = leftChangedUserDetails.ToArray();
                if (leftChangedUserDetails.Count == 0) entity.ChangedUserDetails = null;
            }
            
                        // Group memberships get UserID set and are saved through the
                        // UserGroupMember repository.
                        if (entity.ChangedUserGroupMembers != null)
            {
                int arrayIndex = 0;
                List<UserGroupMember> leftChangedUserGroupMembers = new List<UserGroupMember>(entity.ChangedUserGroupMembers);
                var userGroupMemberRepo = RDBContext.CreateUserGroupMemberRepo();

                for (int i = 0; i < entity.ChangedUserGroupMembers.Length; i++)
                {
                    var changedEntity = leftChangedUserGroupMembers[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = userGroupMemberRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUserGroupMembers.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUserGroupMembers = leftChangedUserGroupMembers.ToArray();
                if (leftChangedUserGroupMembers.Count == 0) entity.ChangedUserGroupMembers = null;
            }
            
                        // Profile rows get UserID set and are saved. An empty remainder clears the
                        // property to null.
                        if (entity.ChangedUserProfiles != null)
            {
                int arrayIndex = 0;
                List<UserProfile> leftChangedUserProfiles = new List<UserProfile>(entity.ChangedUserProfiles);
                var userProfileRepo = RDBContext.CreateUserProfileRepo();

                for (int i = 0; i < entity.ChangedUserProfiles.Length; i++)
                {
                    var changedEntity = leftChangedUserProfiles[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = userProfileRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUserProfiles.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUserProfiles = leftChangedUserProfiles.ToArray();
                if (leftChangedUserProfiles.Count == 0) entity.ChangedUserProfiles = null;
            }
            
                        // Role memberships in this array get UserID set to the user's ID.
                        if (entity.ChangedUsersInRole_UserIDs != null)
            {
                int arrayIndex = 0;
                List<UsersInRole> leftChangedUsersInRole_UserIDs = new List<UsersInRole>(entity.ChangedUsersInRole_UserIDs);
                var usersInRoleRepo = RDBContext.CreateUsersInRoleRepo();

                for (int i = 0; i < entity.ChangedUsersInRole_UserIDs.Length; i++)
                {
                    var changedEntity = leftChangedUsersInRole_UserIDs[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = usersInRoleRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUsersInRole_UserIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUsersInRole_UserIDs = leftChangedUsersInRole_UserIDs.ToArray();
                if (leftChangedUsersInRole_UserIDs.Count == 0) entity.ChangedUsersInRole_UserIDs = null;
            }
            
                        // Role memberships in this array get AdminID set instead, through a fresh
                        // UsersInRole repository.
                        if (entity.ChangedUsersInRole_AdminIDs != null)
            {
                int arrayIndex = 0;
                List<UsersInRole> leftChangedUsersInRole_AdminIDs = new List<UsersInRole>(entity.ChangedUsersInRole_AdminIDs);
                var usersInRoleRepo = RDBContext.CreateUsersInRoleRepo();

                for (int i = 0; i < entity.ChangedUsersInRole_AdminIDs.Length; i++)
                {
                    var changedEntity = leftChangedUsersInRole_AdminIDs[arrayIndex];
                    changedEntity.AdminID = entity.ID;
                    var result = usersInRoleRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUsersInRole_AdminIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUsersInRole_AdminIDs = leftChangedUsersInRole_AdminIDs.ToArray();
                if (leftChangedUsersInRole_AdminIDs.Count == 0) entity.ChangedUsersInRole_AdminIDs = null;
            }
            
                        // Role history rows in this array get UserID set to the user's ID.
                        if (entity.ChangedUsersRoleHistory_UserIDs != null)
            {
                int arrayIndex = 0;
                List<UsersRoleHistory> leftChangedUsersRoleHistory_UserIDs = new List<UsersRoleHistory>(entity.ChangedUsersRoleHistory_UserIDs);
                var usersRoleHistoryRepo = RDBContext.CreateUsersRoleHistoryRepo();

                for (int i = 0; i < entity.ChangedUsersRoleHistory_UserIDs.Length; i++)
                {
                    var changedEntity = leftChangedUsersRoleHistory_UserIDs[arrayIndex];
                    changedEntity.UserID = entity.ID;
                    var result = usersRoleHistoryRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUsersRoleHistory_UserIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUsersRoleHistory_UserIDs = leftChangedUsersRoleHistory_UserIDs.ToArray();
                if (leftChangedUsersRoleHistory_UserIDs.Count == 0) entity.ChangedUsersRoleHistory_UserIDs = null;
            }
            
                        // Role history rows in this array get OperatorID set instead. This is the
                        // last dependent set saved.
                        if (entity.ChangedUsersRoleHistory_OperatorIDs != null)
            {
                int arrayIndex = 0;
                List<UsersRoleHistory> leftChangedUsersRoleHistory_OperatorIDs = new List<UsersRoleHistory>(entity.ChangedUsersRoleHistory_OperatorIDs);
                var usersRoleHistoryRepo = RDBContext.CreateUsersRoleHistoryRepo();

                for (int i = 0; i < entity.ChangedUsersRoleHistory_OperatorIDs.Length; i++)
                {
                    var changedEntity = leftChangedUsersRoleHistory_OperatorIDs[arrayIndex];
                    changedEntity.OperatorID = entity.ID;
                    var result = usersRoleHistoryRepo.RepoAddOrUpdate(cntx, changedEntity);

                    if (result.ConflictItem == null && result.UpdatedItem != null)
                        leftChangedUsersRoleHistory_OperatorIDs.RemoveAt(arrayIndex);
                    else
                        arrayIndex++;
                }

                entity.ChangedUsersRoleHistory_OperatorIDs = leftChangedUsersRoleHistory_OperatorIDs.ToArray();
                if (leftChangedUsersRoleHistory_OperatorIDs.Count == 0) entity.ChangedUsersRoleHistory_OperatorIDs = null;
            }
            

            // Returns the status built above. Any dependent items that failed are left in the
            // entity's Changed... arrays, not in the result.
            return opresult;
        }




        /// <summary>
        /// Public remove entry point. It holds SyncRoot for the whole cascade, including the calls
        /// into each dependent repository's RepoRemove.
        /// </summary>
        public override void RepoRemove(CallContext cntx, User entity)
        {
            lock (UserRepo.SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }



      
        /// <summary>
        /// Removes in two stages. First, for each dependent set, every row whose foreign key equals
        /// entity.ID is passed to that set's repository RepoRemove; then the user with that ID is
        /// dropped from DataList. Matching uses entity.ID only, never Username. When no stored user
        /// has this ID, the dependents are still removed and no event is raised.
        /// </summary>
        void _repoRemove(CallContext cntx, User entity) 
        {



            
            // Each dependent repository comes from RDBContext. Sets linked through two columns
            // create a fresh repository for the second column.
            var announcementRepo = RDBContext.CreateAnnouncementRepo();

            // ToArray snapshots the matches before any removal. RepoRemove on the child repository
            // can change the very list this Where reads, and a List changed during enumeration
            // throws InvalidOperationException.
            foreach (Announcement subentity in AnnouncementRepo.DataList.Where(d => d.CreatedUserID == entity.ID).ToArray())
                    announcementRepo.RepoRemove(cntx, subentity);
                    
            

            var communicationRepo = RDBContext.CreateCommunicationRepo();

            foreach (Communication subentity in CommunicationRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    communicationRepo.RepoRemove(cntx, subentity);
                    
            

            var eventCalendarRepo = RDBContext.CreateEventCalendarRepo();

            // EventCalendar rows are removed by UserID first. The CreatedUserID pass below queries
            // the list as this pass left it.
            foreach (EventCalendar subentity in EventCalendarRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    eventCalendarRepo.RepoRemove(cntx, subentity);
                    
            
            eventCalendarRepo = RDBContext.CreateEventCalendarRepo();

            foreach (EventCalendar subentity in EventCalendarRepo.DataList.Where(d => d.CreatedUserID == entity.ID).ToArray())
                    eventCalendarRepo.RepoRemove(cntx, subentity);
                    
            

            var memberNotificationRepo = RDBContext.CreateMemberNotificationRepo();

            foreach (MemberNotification subentity in MemberNotificationRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    memberNotificationRepo.RepoRemove(cntx, subentity);
                    
            

            var notificationTaskScheduleRepo = RDBContext.CreateNotificationTaskScheduleRepo();

            foreach (NotificationTaskSchedule subentity in NotificationTaskScheduleRepo.DataList.Where(d => d.AssignerID == entity.ID).ToArray())
                    notificationTaskScheduleRepo.RepoRemove(cntx, subentity);
                    
            

            var shortMessageAudienceRepo = RDBContext.CreateShortMessageAudienceRepo();

            foreach (ShortMessageAudience subentity in ShortMessageAudienceRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    shortMessageAudienceRepo.RepoRemove(cntx, subentity);
                    
            

            var shortMessageRepo = RDBContext.CreateShortMessageRepo();

            // Short messages go in two passes, by FromID and then by ToID, each with its own
            // snapshot.
            foreach (ShortMessage subentity in ShortMessageRepo.DataList.Where(d => d.FromID == entity.ID).ToArray())
                    shortMessageRepo.RepoRemove(cntx, subentity);
                    
            
            shortMessageRepo = RDBContext.CreateShortMessageRepo();

            foreach (ShortMessage subentity in ShortMessageRepo.DataList.Where(d => d.ToID == entity.ID).ToArray())
                    shortMessageRepo.RepoRemove(cntx, subentity);
                    
            

            var userAppMemberRepo = RDBContext.CreateUserAppMemberRepo();

            foreach (UserAppMember subentity in UserAppMemberRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    userAppMemberRepo.RepoRemove(cntx, subentity);
                    
            

            var userAssociationRepo = RDBContext.CreateUserAssociationRepo();

            // Associations are removed where the user is FromUserID, then where the user is
            // ToUserID.
            foreach (UserAssociation subentity in UserAssociationRepo.DataList.Where(d => d.FromUserID == entity.ID).ToArray())
                    userAssociationRepo.RepoRemove(cntx, subentity);
                    
            
            userAssociationRepo = RDBContext.CreateUserAssociationRepo();

            foreach (UserAssociation subentity in UserAssociationRepo.DataList.Where(d => d.ToUserID == entity.ID).ToArray())
                    userAssociationRepo.RepoRemove(cntx, subentity);
                    
            

            var userAssocInvitationRepo = RDBContext.CreateUserAssocInvitationRepo();

            // Invitations are removed in the same From-then-To order.
            foreach (UserAssocInvitation subentity in UserAssocInvitationRepo.DataList.Where(d => d.FromUserID == entity.ID).ToArray())
                    userAssocInvitationRepo.RepoRemove(cntx, subentity);
                    
            
            userAssocInvitationRepo = RDBContext.CreateUserAssocInvitationRepo();

            foreach (UserAssocInvitation subentity in UserAssocInvitationRepo.DataList.Where(d => d.ToUserID == entity.ID).ToArray())
                    userAssocInvitationRepo.RepoRemove(cntx, subentity);
                    
            

            var userDetailRepo = RDBContext.CreateUserDetailRepo();

            foreach (UserDetail subentity in UserDetailRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    userDetailRepo.RepoRemove(cntx, subentity);
                    
            

            var userGroupMemberRepo = RDBContext.CreateUserGroupMemberRepo();

            foreach (UserGroupMember subentity in UserGroupMemberRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    userGroupMemberRepo.RepoRemove(cntx, subentity);
                    
            

            var userProfileRepo = RDBContext.CreateUserProfileRepo();

            foreach (UserProfile subentity in UserProfileRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    userProfileRepo.RepoRemove(cntx, subentity);
                    
            

            var usersInRoleRepo = RDBContext.CreateUsersInRoleRepo();

            // Role memberships are removed where the user is UserID, then where the user is
            // AdminID.
            foreach (UsersInRole subentity in UsersInRoleRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    usersInRoleRepo.RepoRemove(cntx, subentity);
                    
            
            usersInRoleRepo = RDBContext.CreateUsersInRoleRepo();

            foreach (UsersInRole subentity in UsersInRoleRepo.DataList.Where(d => d.AdminID == entity.ID).ToArray())
                    usersInRoleRepo.RepoRemove(cntx, subentity);
                    
            

            var usersRoleHistoryRepo = RDBContext.CreateUsersRoleHistoryRepo();

            // Role history rows are removed where the user is UserID, then where the user is
            // OperatorID; this is the last dependent set.
            foreach (UsersRoleHistory subentity in UsersRoleHistoryRepo.DataList.Where(d => d.UserID == entity.ID).ToArray())
                    usersRoleHistoryRepo.RepoRemove(cntx, subentity);
                    
            
            usersRoleHistoryRepo = RDBContext.CreateUsersRoleHistoryRepo();

            foreach (UsersRoleHistory subentity in UsersRoleHistoryRepo.DataList.Where(d => d.OperatorID == entity.ID).ToArray())
                    usersRoleHistoryRepo.RepoRemove(cntx, subentity);
                    
            // -1 marks that no stored user carries this ID.
            var deleteitemIndex = -1;

            for(int i =0;i < DataList.Count; i++)
            {
                // Linear search by ID. The first match wins and stops the scan.
                if (DataList[i].ID == entity.ID)
                {
                    deleteitemIndex = i;
                    break;
                }
            }


            // Only a record that was found is unlinked, removed and announced.
            if (deleteitemIndex != -1)
            {

                //set relationship to null first: this is good for GC of strong-referenced entity
                
                
                DataList[deleteitemIndex].AnnouncementEnum = null;
                
                DataList[deleteitemIndex].CommunicationEnum = null;
                
                DataList[deleteitemIndex].EventCalendar_UserIDEnum = null;
                
                DataList[deleteitemIndex].EventCalendar_CreatedUserIDEnum = null;
                
                DataList[deleteitemIndex].MemberNotificationEnum = null;
                
                DataList[deleteitemIndex].NotificationTaskScheduleEnum = null;
                
                DataList[deleteitemIndex].ShortMessageAudienceEnum = null;
                
                DataList[deleteitemIndex].ShortMessage_FromIDEnum = null;
                
                DataList[deleteitemIndex].ShortMessage_ToIDEnum = null;
                
                DataList[deleteitemIndex].UserAppMemberEnum = null;
                
                DataList[deleteitemIndex].UserAssociation_FromUserIDEnum = null;
                
                DataList[deleteitemIndex].UserAssociation_ToUserIDEnum = null;
                
                DataList[deleteitemIndex].UserAssocInvitation_FromUserIDEnum = null;
                
                DataList[deleteitemIndex].UserAssocInvitation_ToUserIDEnum = null;
                
                DataList[deleteitemIndex].UserDetailEnum = null;
                
                DataList[deleteitemIndex].UserGroupMemberEnum = null;
                
                DataList[deleteitemIndex].UserProfileEnum = null;
                
                DataList[deleteitemIndex].UsersInRole_UserIDEnum = null;
                
                DataList[deleteitemIndex].UsersInRole_AdminIDEnum = null;
                
                DataList[deleteitemIndex].UsersRoleHistory_UserIDEnum = null;
                
                DataList[deleteitemIndex].UsersRoleHistory_OperatorIDEnum = null;

                // Removal happens after every relation property on the stored record has been
                // cleared.
                DataList.RemoveAt(deleteitemIndex);
                // The event passes the caller's entity, not the stored object just removed. It
                // fires once, after all dependents have been processed.
                RDBContext.OnEntityUpdated(EntitySetType.User, EntityUpdateOps.itemDeleted, entity);

            }

        }



        /// <summary>
        /// Key lookup by ID under the lock. It returns the object ShallowCopy gives for the stored
        /// user, not the stored instance, or null when none matches; SingleOrDefault throws if two
        /// stored users share the ID.
        /// </summary>
        public override User RepoLookupByKey(CallContext cntx, string _ID)
        {
            lock (UserRepo.SyncRoot)
            {
                return DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
            }
        }


        /// <summary>
        /// Builds a detached graph rooted at the user with this ID. The root comes from
        /// RepoLookupByKey, then RepoLoadDependOnsRecurs and RepoLoadDependentsRecurs fill it. It
        /// returns null before any loading when no user has the ID. The root lookup and each
        /// dependent query take SyncRoot separately, so the graph is not read under one continuous
        /// lock.
        /// </summary>
        public override User RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            User entity = RepoLookupByKey(cntx, _ID);
            if (entity == null)
                return null;

            RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);

            return entity;
        }


        /// <summary>
        /// Natural-key lookup by Username. It returns ShallowCopy results in a list that is empty
        /// when nothing matches and holds more than one element only if duplicate usernames were
        /// stored.
        /// </summary>
        public override List<User> RepoLookupByNature(CallContext cntx, string _Username)
        {
            lock (UserRepo.SyncRoot)
            {
                return DataList.Where(d => d.Username == _Username).Select(d => d.ShallowCopy(false, false)).ToList();
            }
        }



        /// <summary>
        /// Returns without doing anything. RepoLoadEntityGraphRecurs still calls it before loading
        /// dependents.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, User entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {

        }



        /// <summary>
        /// Returns the stored Announcement objects themselves, so edits to the results act on the
        /// repository's rows directly. RepoQueryAllLowerAnnouncements returns ShallowCopy results
        /// instead.
        /// </summary>
        public override IEnumerable<Announcement> RepoQueryLowerAnnouncements(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerAnnouncements(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Shared body of both announcement queries. Without a SortToken it returns every
        /// announcement whose CreatedUserID equals the user's ID. With one, the filtered rows
        /// become the provider's Source and GenQuery applies the token's conditions and ordering; a
        /// failed GenQuery raises "syntax error". Results are gathered into a List inside the lock,
        /// so the caller enumerates a snapshot rather than the live list.
        /// </summary>
        IEnumerable<Announcement> _QueryLowerAnnouncements(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return AnnouncementRepo.DataList.Where(d => d.CreatedUserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = AnnouncementRepo.DataList.Where(d => d.CreatedUserID == entity.ID);
                // The token must come from the announcement side, because the as-cast gives null
                // for any other provider type.
                var qp = queryptr.Provider as AnnouncementRepoBase.QueryProvider;
                // Source is set on the provider object the token holds, so the token keeps
                // pointing at this user's subset after the call.
                qp.Source = sourceSet;

                bool succeeded;
                // Null is passed instead of a previous item, so the whole filtered set is queried
                // rather than a page after some item.
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Same rows as RepoQueryLowerAnnouncements, but each passed through ShallowCopy.
        /// </summary>
        public override IEnumerable<Announcement> RepoQueryAllLowerAnnouncements(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerAnnouncements(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Communications whose UserID equals the user's ID, returned as the stored objects
        /// themselves.
        /// </summary>
        public override IEnumerable<Communication> RepoQueryLowerCommunications(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerCommunications(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Same pattern as _QueryLowerAnnouncements, filtering CommunicationRepo.DataList on
        /// UserID. The token's provider must be a CommunicationRepoBase.QueryProvider.
        /// </summary>
        IEnumerable<Communication> _QueryLowerCommunications(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return CommunicationRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = CommunicationRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as CommunicationRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the communication query.
        /// </summary>
        public override IEnumerable<Communication> RepoQueryAllLowerCommunications(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerCommunications(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Event calendar entries where the user is UserID, returned as the stored objects.
        /// </summary>
        public override IEnumerable<EventCalendar> RepoQueryLowerEventCalendar_UserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerEventCalendar_UserIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters EventCalendarRepo.DataList on UserID. A token must carry an
        /// EventCalendarRepoBase.QueryProvider, and a failed GenQuery throws.
        /// </summary>
        IEnumerable<EventCalendar> _QueryLowerEventCalendar_UserIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return EventCalendarRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = EventCalendarRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the UserID-based event calendar query.
        /// </summary>
        public override IEnumerable<EventCalendar> RepoQueryAllLowerEventCalendar_UserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerEventCalendar_UserIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Event calendar entries where the user is CreatedUserID, returned as the stored objects.
        /// </summary>
        public override IEnumerable<EventCalendar> RepoQueryLowerEventCalendar_CreatedUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerEventCalendar_CreatedUserIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Same as the UserID helper but filtering on CreatedUserID. Both helpers share the same
        /// provider type.
        /// </summary>
        IEnumerable<EventCalendar> _QueryLowerEventCalendar_CreatedUserIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return EventCalendarRepo.DataList.Where(d => d.CreatedUserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = EventCalendarRepo.DataList.Where(d => d.CreatedUserID == entity.ID);
                var qp = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the CreatedUserID-based event calendar query.
        /// </summary>
        public override IEnumerable<EventCalendar> RepoQueryAllLowerEventCalendar_CreatedUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerEventCalendar_CreatedUserIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Member notifications for the user, as the stored objects.
        /// </summary>
        public override IEnumerable<MemberNotification> RepoQueryLowerMemberNotifications(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerMemberNotifications(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters MemberNotificationRepo.DataList on UserID, optionally refined through a
        /// MemberNotificationRepoBase.QueryProvider.
        /// </summary>
        IEnumerable<MemberNotification> _QueryLowerMemberNotifications(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return MemberNotificationRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = MemberNotificationRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as MemberNotificationRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the member notification query.
        /// </summary>
        public override IEnumerable<MemberNotification> RepoQueryAllLowerMemberNotifications(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerMemberNotifications(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Notification task schedules the user is assigner of, as the stored objects.
        /// </summary>
        public override IEnumerable<NotificationTaskSchedule> RepoQueryLowerNotificationTaskSchedules(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerNotificationTaskSchedules(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters on AssignerID rather than UserID, with a
        /// NotificationTaskScheduleRepoBase.QueryProvider when a token is given.
        /// </summary>
        IEnumerable<NotificationTaskSchedule> _QueryLowerNotificationTaskSchedules(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return NotificationTaskScheduleRepo.DataList.Where(d => d.AssignerID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = NotificationTaskScheduleRepo.DataList.Where(d => d.AssignerID == entity.ID);
                var qp = queryptr.Provider as NotificationTaskScheduleRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the task schedule query.
        /// </summary>
        public override IEnumerable<NotificationTaskSchedule> RepoQueryAllLowerNotificationTaskSchedules(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerNotificationTaskSchedules(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Short message audience rows for the user, as the stored objects.
        /// </summary>
        public override IEnumerable<ShortMessageAudience> RepoQueryLowerShortMessageAudiences(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerShortMessageAudiences(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters ShortMessageAudienceRepo.DataList on UserID. A token must carry that
        /// repository's QueryProvider.
        /// </summary>
        IEnumerable<ShortMessageAudience> _QueryLowerShortMessageAudiences(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return ShortMessageAudienceRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = ShortMessageAudienceRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as ShortMessageAudienceRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the audience query.
        /// </summary>
        public override IEnumerable<ShortMessageAudience> RepoQueryAllLowerShortMessageAudiences(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerShortMessageAudiences(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Short messages whose FromID equals the user's ID, as the stored objects.
        /// </summary>
        public override IEnumerable<ShortMessage> RepoQueryLowerShortMessage_FromIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerShortMessage_FromIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters ShortMessageRepo.DataList on FromID. The ToID helper below uses the same
        /// provider type on a different subset.
        /// </summary>
        IEnumerable<ShortMessage> _QueryLowerShortMessage_FromIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return ShortMessageRepo.DataList.Where(d => d.FromID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = ShortMessageRepo.DataList.Where(d => d.FromID == entity.ID);
                var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the FromID message query.
        /// </summary>
        public override IEnumerable<ShortMessage> RepoQueryAllLowerShortMessage_FromIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerShortMessage_FromIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Short messages whose ToID equals the user's ID, as the stored objects.
        /// </summary>
        public override IEnumerable<ShortMessage> RepoQueryLowerShortMessage_ToIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerShortMessage_ToIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters ShortMessageRepo.DataList on ToID. Otherwise it is identical to the FromID
        /// helper.
        /// </summary>
        IEnumerable<ShortMessage> _QueryLowerShortMessage_ToIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return ShortMessageRepo.DataList.Where(d => d.ToID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = ShortMessageRepo.DataList.Where(d => d.ToID == entity.ID);
                var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the ToID message query.
        /// </summary>
        public override IEnumerable<ShortMessage> RepoQueryAllLowerShortMessage_ToIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerShortMessage_ToIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// App memberships of the user, as the stored objects.
        /// </summary>
        public override IEnumerable<UserAppMember> RepoQueryLowerUserAppMembers(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAppMembers(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UserAppMemberRepo.DataList on UserID, optionally through a
        /// UserAppMemberRepoBase.QueryProvider.
        /// </summary>
        IEnumerable<UserAppMember> _QueryLowerUserAppMembers(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserAppMemberRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UserAppMemberRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as UserAppMemberRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the app membership query.
        /// </summary>
        public override IEnumerable<UserAppMember> RepoQueryAllLowerUserAppMembers(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAppMembers(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Associations where the user is FromUserID, as the stored objects.
        /// </summary>
        public override IEnumerable<UserAssociation> RepoQueryLowerUserAssociation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAssociation_FromUserIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UserAssociationRepo.DataList on FromUserID. A token must carry a
        /// UserAssociationRepoBase.QueryProvider.
        /// </summary>
        IEnumerable<UserAssociation> _QueryLowerUserAssociation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserAssociationRepo.DataList.Where(d => d.FromUserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UserAssociationRepo.DataList.Where(d => d.FromUserID == entity.ID);
                var qp = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the FromUserID association query.
        /// </summary>
        public override IEnumerable<UserAssociation> RepoQueryAllLowerUserAssociation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAssociation_FromUserIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Associations where the user is ToUserID, as the stored objects.
        /// </summary>
        public override IEnumerable<UserAssociation> RepoQueryLowerUserAssociation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAssociation_ToUserIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UserAssociationRepo.DataList on ToUserID with the same provider type as the
        /// FromUserID helper.
        /// </summary>
        IEnumerable<UserAssociation> _QueryLowerUserAssociation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserAssociationRepo.DataList.Where(d => d.ToUserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UserAssociationRepo.DataList.Where(d => d.ToUserID == entity.ID);
                var qp = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the ToUserID association query.
        /// </summary>
        public override IEnumerable<UserAssociation> RepoQueryAllLowerUserAssociation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAssociation_ToUserIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Invitations where the user is FromUserID, as the stored objects.
        /// </summary>
        public override IEnumerable<UserAssocInvitation> RepoQueryLowerUserAssocInvitation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAssocInvitation_FromUserIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UserAssocInvitationRepo.DataList on FromUserID, with a
        /// UserAssocInvitationRepoBase.QueryProvider when a token is given.
        /// </summary>
        IEnumerable<UserAssocInvitation> _QueryLowerUserAssocInvitation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserAssocInvitationRepo.DataList.Where(d => d.FromUserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UserAssocInvitationRepo.DataList.Where(d => d.FromUserID == entity.ID);
                var qp = queryptr.Provider as UserAssocInvitationRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the FromUserID invitation query.
        /// </summary>
        public override IEnumerable<UserAssocInvitation> RepoQueryAllLowerUserAssocInvitation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAssocInvitation_FromUserIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Invitations where the user is ToUserID, as the stored objects.
        /// </summary>
        public override IEnumerable<UserAssocInvitation> RepoQueryLowerUserAssocInvitation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAssocInvitation_ToUserIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UserAssocInvitationRepo.DataList on ToUserID, otherwise matching the FromUserID
        /// helper.
        /// </summary>
        IEnumerable<UserAssocInvitation> _QueryLowerUserAssocInvitation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserAssocInvitationRepo.DataList.Where(d => d.ToUserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UserAssocInvitationRepo.DataList.Where(d => d.ToUserID == entity.ID);
                var qp = queryptr.Provider as UserAssocInvitationRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the ToUserID invitation query.
        /// </summary>
        public override IEnumerable<UserAssocInvitation> RepoQueryAllLowerUserAssocInvitation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserAssocInvitation_ToUserIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// User detail rows for the user, as the stored objects.
        /// </summary>
        public override IEnumerable<UserDetail> RepoQueryLowerUserDetails(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserDetails(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UserDetailRepo.DataList on UserID. A token must carry a
        /// UserDetailRepoBase.QueryProvider.
        /// </summary>
        IEnumerable<UserDetail> _QueryLowerUserDetails(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserDetailRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UserDetailRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as UserDetailRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the user detail query.
        /// </summary>
        public override IEnumerable<UserDetail> RepoQueryAllLowerUserDetails(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserDetails(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Group memberships of the user, as the stored objects.
        /// </summary>
        public override IEnumerable<UserGroupMember> RepoQueryLowerUserGroupMembers(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserGroupMembers(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UserGroupMemberRepo.DataList on UserID, optionally through that repository's
        /// QueryProvider.
        /// </summary>
        IEnumerable<UserGroupMember> _QueryLowerUserGroupMembers(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserGroupMemberRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UserGroupMemberRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as UserGroupMemberRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the group membership query.
        /// </summary>
        public override IEnumerable<UserGroupMember> RepoQueryAllLowerUserGroupMembers(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserGroupMembers(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Profile rows for the user, as the stored objects.
        /// </summary>
        public override IEnumerable<UserProfile> RepoQueryLowerUserProfiles(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserProfiles(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UserProfileRepo.DataList on UserID. A token must carry a
        /// UserProfileRepoBase.QueryProvider.
        /// </summary>
        IEnumerable<UserProfile> _QueryLowerUserProfiles(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserProfileRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UserProfileRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as UserProfileRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the profile query.
        /// </summary>
        public override IEnumerable<UserProfile> RepoQueryAllLowerUserProfiles(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUserProfiles(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Role memberships where the user is UserID, as the stored objects.
        /// </summary>
        public override IEnumerable<UsersInRole> RepoQueryLowerUsersInRole_UserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUsersInRole_UserIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UsersInRoleRepo.DataList on UserID. The AdminID helper below reads the same list
        /// on another column.
        /// </summary>
        IEnumerable<UsersInRole> _QueryLowerUsersInRole_UserIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UsersInRoleRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UsersInRoleRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as UsersInRoleRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the UserID role membership query.
        /// </summary>
        public override IEnumerable<UsersInRole> RepoQueryAllLowerUsersInRole_UserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUsersInRole_UserIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Role memberships where the user is AdminID, as the stored objects.
        /// </summary>
        public override IEnumerable<UsersInRole> RepoQueryLowerUsersInRole_AdminIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUsersInRole_AdminIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UsersInRoleRepo.DataList on AdminID with a UsersInRoleRepoBase.QueryProvider
        /// when a token is given.
        /// </summary>
        IEnumerable<UsersInRole> _QueryLowerUsersInRole_AdminIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UsersInRoleRepo.DataList.Where(d => d.AdminID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UsersInRoleRepo.DataList.Where(d => d.AdminID == entity.ID);
                var qp = queryptr.Provider as UsersInRoleRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the AdminID role membership query.
        /// </summary>
        public override IEnumerable<UsersInRole> RepoQueryAllLowerUsersInRole_AdminIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUsersInRole_AdminIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Role history rows where the user is UserID, as the stored objects.
        /// </summary>
        public override IEnumerable<UsersRoleHistory> RepoQueryLowerUsersRoleHistory_UserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUsersRoleHistory_UserIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UsersRoleHistoryRepo.DataList on UserID. A token must carry a
        /// UsersRoleHistoryRepoBase.QueryProvider.
        /// </summary>
        IEnumerable<UsersRoleHistory> _QueryLowerUsersRoleHistory_UserIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UsersRoleHistoryRepo.DataList.Where(d => d.UserID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UsersRoleHistoryRepo.DataList.Where(d => d.UserID == entity.ID);
                var qp = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the UserID role history query.
        /// </summary>
        public override IEnumerable<UsersRoleHistory> RepoQueryAllLowerUsersRoleHistory_UserIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUsersRoleHistory_UserIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Role history rows where the user is OperatorID, as the stored objects.
        /// </summary>
        public override IEnumerable<UsersRoleHistory> RepoQueryLowerUsersRoleHistory_OperatorIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUsersRoleHistory_OperatorIDs(cntx, entity, queryptr, shallowCopy: false);
        }

        /// <summary>
        /// Filters UsersRoleHistoryRepo.DataList on OperatorID, otherwise identical to the UserID
        /// helper.
        /// </summary>
        IEnumerable<UsersRoleHistory> _QueryLowerUsersRoleHistory_OperatorIDs(CallContext cntx, User entity, SortToken queryptr, bool shallowCopy)
        {
            lock (UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    return UsersRoleHistoryRepo.DataList.Where(d => d.OperatorID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                var sourceSet = UsersRoleHistoryRepo.DataList.Where(d => d.OperatorID == entity.ID);
                var qp = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();

                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Copying variant of the OperatorID role history query.
        /// </summary>
        public override IEnumerable<UsersRoleHistory> RepoQueryAllLowerUsersRoleHistory_OperatorIDs(CallContext cntx, User entity, SortToken queryptr)
        {
            return _QueryLowerUsersRoleHistory_OperatorIDs(cntx, entity, queryptr, shallowCopy: true);
        }

        /// <summary>
        /// Fills each Changed... array on the given user with ShallowCopy results of its
        /// dependents, one array for each relation whose entity type is not in excludedSets; null
        /// excludedSets excludes nothing. For each item it loads the separately stored large
        /// columns through the dependent repository and sets the matching Is...Loaded flag. It then
        /// recurses: parent-side loading gets excludedSets plus User, so it does not walk back to
        /// this user, while child-side loading gets the caller's excludedSets unchanged. Because
        /// results land in the Changed... arrays, saving the loaded user through RepoAddOrUpdate
        /// resubmits all of them.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, User entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Announcement))
            {
                // shallowCopy true, so the large fields set below go onto ShallowCopy results
                // rather than onto the stored rows.
                var subEntities = _QueryLowerAnnouncements(cntx, entity, null, shallowCopy: true).ToArray();
                // Created with new here, unlike the RDBContext factory used when saving and
                // removing.
                var lowerRepo = new AnnouncementRepo();

                foreach (var subEntity in subEntities)
                {
                    // Description is fetched separately by the item's ID, and only Item1 of the
                    // returned tuple is used.
                    subEntity.Description = lowerRepo.RepoLoadEntityDescription(cntx, subEntity.ID).Item1;
                    subEntity.IsDescriptionLoaded = true;

                    // A new list is built for each item, so adding User never grows the caller's
                    // array. For example, excludedSets holding only UserProfile gives UserProfile
                    // and User for the parent-side walk.
                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    // The child's own dependents see the original exclusions, so User can be
                    // reached again further down the graph.
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                // Assigned even when empty. Any relation that is not excluded ends up as an array,
                // possibly of length 0, rather than null.
                entity.ChangedAnnouncements = subEntities;
            }

            // Communications carry a separately loaded Comment, fetched by ID.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Communication))
            {
                var subEntities = _QueryLowerCommunications(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new CommunicationRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.Comment = lowerRepo.RepoLoadEntityComment(cntx, subEntity.ID).Item1;
                    subEntity.IsCommentLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedCommunications = subEntities;
            }

            // Event calendar entries where the user is UserID get their Description loaded before
            // recursing.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.EventCalendar))
            {
                var subEntities = _QueryLowerEventCalendar_UserIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new EventCalendarRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.Description = lowerRepo.RepoLoadEntityDescription(cntx, subEntity.ID).Item1;
                    subEntity.IsDescriptionLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedEventCalendar_UserIDs = subEntities;
            }
            
            // The CreatedUserID relation is gated by the same EventCalendar exclusion, so
            // excluding EventCalendar skips both calendar arrays.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.EventCalendar))
            {
                var subEntities = _QueryLowerEventCalendar_CreatedUserIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new EventCalendarRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.Description = lowerRepo.RepoLoadEntityDescription(cntx, subEntity.ID).Item1;
                    subEntity.IsDescriptionLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedEventCalendar_CreatedUserIDs = subEntities;
            }

            // Member notifications get two large fields, NoticeMsg and NoticeData, each fetched by
            // ID and flagged as loaded.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.MemberNotification))
            {
                var subEntities = _QueryLowerMemberNotifications(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new MemberNotificationRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.NoticeMsg = lowerRepo.RepoLoadEntityNoticeMsg(cntx, subEntity.ID).Item1;
                    subEntity.IsNoticeMsgLoaded = true;
                    subEntity.NoticeData = lowerRepo.RepoLoadEntityNoticeData(cntx, subEntity.ID).Item1;
                    subEntity.IsNoticeDataLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedMemberNotifications = subEntities;
            }

            // Task schedules load no large fields; only the recursion runs for each item.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.NotificationTaskSchedule))
            {
                var subEntities = _QueryLowerNotificationTaskSchedules(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new NotificationTaskScheduleRepo();

                foreach (var subEntity in subEntities)
                {

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedNotificationTaskSchedules = subEntities;
            }

            // Audience rows also load no large fields before recursing.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessageAudience))
            {
                var subEntities = _QueryLowerShortMessageAudiences(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new ShortMessageAudienceRepo();

                foreach (var subEntity in subEntities)
                {

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedShortMessageAudiences = subEntities;
            }

            // Sent messages get MsgData loaded by ID. Both message relations are governed by the
            // single ShortMessage exclusion.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessage))
            {
                var subEntities = _QueryLowerShortMessage_FromIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new ShortMessageRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.MsgData = lowerRepo.RepoLoadEntityMsgData(cntx, subEntity.ID).Item1;
                    subEntity.IsMsgDataLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedShortMessage_FromIDs = subEntities;
            }
            
            // Messages addressed to the user load MsgData the same way and fill the ToID array.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessage))
            {
                var subEntities = _QueryLowerShortMessage_ToIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new ShortMessageRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.MsgData = lowerRepo.RepoLoadEntityMsgData(cntx, subEntity.ID).Item1;
                    subEntity.IsMsgDataLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedShortMessage_ToIDs = subEntities;
            }

            // App memberships load Comment by the pair ApplicationID and UserID, not by a single
            // ID.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserAppMember))
            {
                var subEntities = _QueryLowerUserAppMembers(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UserAppMemberRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.Comment = lowerRepo.RepoLoadEntityComment(cntx, subEntity.ApplicationID, subEntity.UserID).Item1;
                    subEntity.IsCommentLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUserAppMembers = subEntities;
            }

            // Associations load AssocMemo by the three-part key FromUserID, ToUserID and TypeID.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserAssociation))
            {
                var subEntities = _QueryLowerUserAssociation_FromUserIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UserAssociationRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.AssocMemo = lowerRepo.RepoLoadEntityAssocMemo(cntx, subEntity.FromUserID, subEntity.ToUserID, subEntity.TypeID).Item1;
                    subEntity.IsAssocMemoLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUserAssociation_FromUserIDs = subEntities;
            }
            // Associations where the user is ToUserID, under the same UserAssociation exclusion as
            // the From side.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserAssociation))
            {
                var subEntities = _QueryLowerUserAssociation_ToUserIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UserAssociationRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.AssocMemo = lowerRepo.RepoLoadEntityAssocMemo(cntx, subEntity.FromUserID, subEntity.ToUserID, subEntity.TypeID).Item1;
                    subEntity.IsAssocMemoLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUserAssociation_ToUserIDs = subEntities;
            }

            // Invitations load InvitationMessage by the pair FromUserID and ToUserID.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserAssocInvitation))
            {
                var subEntities = _QueryLowerUserAssocInvitation_FromUserIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UserAssocInvitationRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.InvitationMessage = lowerRepo.RepoLoadEntityInvitationMessage(cntx, subEntity.FromUserID, subEntity.ToUserID).Item1;
                    subEntity.IsInvitationMessageLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUserAssocInvitation_FromUserIDs = subEntities;
            }
            // Invitations where the user is ToUserID, gated by the same exclusion as the From
            // side.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserAssocInvitation))
            {
                var subEntities = _QueryLowerUserAssocInvitation_ToUserIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UserAssocInvitationRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.InvitationMessage = lowerRepo.RepoLoadEntityInvitationMessage(cntx, subEntity.FromUserID, subEntity.ToUserID).Item1;
                    subEntity.IsInvitationMessageLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUserAssocInvitation_ToUserIDs = subEntities;
            }

            // User detail rows load Description by ID.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserDetail))
            {
                var subEntities = _QueryLowerUserDetails(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UserDetailRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.Description = lowerRepo.RepoLoadEntityDescription(cntx, subEntity.ID).Item1;
                    subEntity.IsDescriptionLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUserDetails = subEntities;
            }

            // Group memberships load no large fields.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroupMember))
            {
                var subEntities = _QueryLowerUserGroupMembers(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UserGroupMemberRepo();

                foreach (var subEntity in subEntities)
                {

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUserGroupMembers = subEntities;
            }

            // Profile rows load two large fields, BinaryValue and StringValue, each by ID.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserProfile))
            {
                var subEntities = _QueryLowerUserProfiles(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UserProfileRepo();

                foreach (var subEntity in subEntities)
                {
                    subEntity.BinaryValue = lowerRepo.RepoLoadEntityBinaryValue(cntx, subEntity.ID).Item1;
                    subEntity.IsBinaryValueLoaded = true;
                    subEntity.StringValue = lowerRepo.RepoLoadEntityStringValue(cntx, subEntity.ID).Item1;
                    subEntity.IsStringValueLoaded = true;

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUserProfiles = subEntities;
            }

            // Role memberships where the user is UserID load no large fields.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UsersInRole))
            {
                var subEntities = _QueryLowerUsersInRole_UserIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UsersInRoleRepo();

                foreach (var subEntity in subEntities)
                {

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUsersInRole_UserIDs = subEntities;
            }
            
            // The AdminID relation shares the UsersInRole exclusion with the UserID relation
            // above.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UsersInRole))
            {
                var subEntities = _QueryLowerUsersInRole_AdminIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UsersInRoleRepo();

                foreach (var subEntity in subEntities)
                {

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUsersInRole_AdminIDs = subEntities;
            }

            // Role history rows where the user is UserID load no large fields.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UsersRoleHistory))
            {
                var subEntities = _QueryLowerUsersRoleHistory_UserIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UsersRoleHistoryRepo();

                foreach (var subEntity in subEntities)
                {

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUsersRoleHistory_UserIDs = subEntities;
            }
            
            // The OperatorID relation shares the UsersRoleHistory exclusion. This is the last
            // array filled.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UsersRoleHistory))
            {
                var subEntities = _QueryLowerUsersRoleHistory_OperatorIDs(cntx, entity, null, shallowCopy: true).ToArray();
                var lowerRepo = new UsersRoleHistoryRepo();

                foreach (var subEntity in subEntities)
                {

                    var finalExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    finalExcludedSets.Add(EntitySetType.User);

                    lowerRepo.RepoLoadDependOnsRecurs(cntx, subEntity, finalExcludedSets.ToArray(), futherDrillSets);
                    lowerRepo.RepoLoadDependentsRecurs(cntx, subEntity, excludedSets, futherDrillSets);

                }

                entity.ChangedUsersRoleHistory_OperatorIDs = subEntities;
            }

        }



        /// <summary>
        /// Counts users under the lock: every stored user when no token is given, otherwise the
        /// rows GenQuery yields from the whole list with no previous-item marker. A failed GenQuery
        /// raises "syntax error".
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr) 
        {
            lock(UserRepo.SyncRoot)
            {
                // Select(d => d) hands the provider a plain sequence over the list rather than the
                // List object itself.
                var sourceSet = DataList.Select(d => d);

                if (queryptr == null)
                {
                    return sourceSet.Count();
                }


                UserRepoBase.QueryProvider qp = queryptr.Provider as UserRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                    return queriedResult.Count();

                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Returns the stored User objects themselves, so edits to the results change the store
        /// directly. RepoQueryAll returns ShallowCopy results instead.
        /// </summary>
        public override IEnumerable<User> RepoQuery(CallContext cntx, SortToken queryptr,  int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, shallowCopy: false);
        }

        /// <summary>
        /// Shared body of RepoQuery and RepoQueryAll. Without a token it returns all users, cut to
        /// maxcount when given. With a token, Take runs after GenQuery, so the limit counts rows
        /// after filtering and ordering: maxcount 5 against 12 matches gives the first 5 in the
        /// token's order. Both callers pass shallowCopy explicitly, so its default is not used.
        /// Results are gathered into a List inside the lock.
        /// </summary>
        IEnumerable<User> _Query(CallContext cntx, SortToken queryptr,  int? maxcount = null, bool shallowCopy = true)
        {
            lock(UserRepo.SyncRoot)
            {
                if (queryptr == null)
                {
                    var temp0 = DataList.Select(d => shallowCopy? d.ShallowCopy(false,false) : d);

                    if(maxcount.HasValue)
                        temp0 = temp0.Take(maxcount.Value);

                    return  temp0.ToList();
                }

                var sourceSet = DataList.Select(d => d);
                var qp = queryptr.Provider as UserRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, null, out succeeded);

                if (succeeded)
                {
                    if (maxcount.HasValue)
                        queriedResult = queriedResult.Take(maxcount.Value);

                    return  queriedResult.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                throw new Exception("syntax error");
            }
        }

        public override IEnumerable<User> RepoQueryAll(CallContext cntx, SortToken queryptr,  int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, shallowCopy: true);
        }



        /// <summary>
        /// Describes up to maxblocks pages of pagesize users, starting after prevlast in the
        /// token's order, as first and last items per page rather than full page contents. queryptr
        /// must be non-null here, since its Provider is read at once, and pagesize must be positive
        /// for the divisions below. A failed GenQuery raises "syntax error".
        /// </summary>
        public override UserPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, User prevlast,  int? maxblocks = null)
        {


            lock(UserRepo.SyncRoot)
            {
                var sourceSet = DataList.Select(d => d);
                var qp = queryptr.Provider as UserRepoBase.QueryProvider;
                qp.Source = sourceSet;

                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, prevlast, out succeeded);

                if (!succeeded)
                    throw new Exception("syntax error");

                // queriedResult is counted here and enumerated again by every Skip and Take below.
                var totalitems = queriedResult.Count();
                int itemCount;
                int lastPageItemCount;
                bool isLastBlock;


                // Trace with 23 items and pagesize 10. Without maxblocks, lastPageItemCount is 3,
                // itemCount is 3 pages, and the block is last. With maxblocks 2, 23 exceeds 20, so
                // itemCount is 2, lastPageItemCount is 0 and the block is not last. With maxblocks
                // 3, 23 is at most 30, so the result matches the no-limit case.
                if(maxblocks.HasValue)
                {
                    if (totalitems > maxblocks.Value * pagesize)
                    {
                        itemCount = maxblocks.Value;
                        lastPageItemCount = 0;
                        isLastBlock = false;
                    }
                    else
                    {
                        lastPageItemCount = totalitems % pagesize;
                        itemCount = lastPageItemCount != 0 ? (totalitems / pagesize + 1) : (totalitems / pagesize);
                        isLastBlock = true;
                    }
                }
                else
                {
                    lastPageItemCount = totalitems % pagesize;
                    itemCount = lastPageItemCount != 0 ? (totalitems / pagesize + 1) : (totalitems / pagesize);
                    isLastBlock = true;
                }




                UserPageBlock pb = new UserPageBlock();
                pb.TotalEntities = totalitems;
                // TotalPages counts every page of the queried result regardless of maxblocks: 23
                // items at 10 per page give 3.
                pb.TotalPages = (totalitems % pagesize == 0)? totalitems / pagesize : (totalitems / pagesize + 1);


                if (itemCount > 0)
                {

                    

                    List<User> pelist = new List<User>();

                    for (int i = 0; i < itemCount; i++)
                    {

                        // take is pagesize for every page but the last. The last page uses
                        // lastPageItemCount unless that is 0, which means the last page is full.
                        // For 23 items the takes are 10, 10 and 3.
                        int take = (i < itemCount - 1)? pagesize : (lastPageItemCount == 0 ? pagesize : lastPageItemCount) ; 

                        // The first item sits at index i*pagesize and the last at
                        // i*pagesize+take-1, so the pages span 0–9, 10–19 and 20–22. Single throws
                        // if the sequence runs short.
                        var firstItem = (i == 0) ? queriedResult.Take(1).Single() : queriedResult.Skip(i * pagesize).Take(1).Single();
                        // Page endpoints are stored as ShallowCopy results, not as the stored
                        // users.
                        pelist.Add(firstItem.ShallowCopy(false, false));

                        var lastItem = queriedResult.Skip(i * pagesize + take - 1).Take(1).Single();
                        pelist.Add(lastItem.ShallowCopy(false, false));

                    }

                    List<UserPage> plist = new List<UserPage>();
                    // pelist alternates first and last items, so each pair becomes one UserPage,
                    // with Index_ counting from 0.
                    for (int i = 0; i < pelist.Count; i = i + 2)
                    {
                        var pto = new UserPage();
                        pto.Index_ = i / 2;
                        pto.FirstItem = pelist[i];
                        pto.LastItem = pelist[i + 1];
                        plist.Add(pto);
                    }


                    pb.IsLastBlock = isLastBlock;

                    // When maxblocks cut the block short, IsLastBlock is re-derived from
                    // pelist.Count. pelist holds two entries per page, so with itemCount 2 its
                    // Count is 4.
                    if(maxblocks.HasValue && !pb.IsLastBlock)
                        pb.IsLastBlock = pelist.Count < maxblocks.Value;

                    // Only the final page of the final block gets IsLastPage.
                    if(pb.IsLastBlock && plist.Count > 0)
                        plist[plist.Count - 1].IsLastPage = true;

                    pb.Pages = plist.ToArray();
                    pb.BlockCount = plist.Count;
                }
                else
                {
                    // With no items, the block holds one empty UserPage rather than an empty
                    // array, and BlockCount is 0.
                    pb.BlockCount = 0;
                    pb.IsLastBlock = true;
                    pb.Pages = new UserPage[]{new UserPage()};
                }

                return pb; 
            }
            
        }



        /// <summary>
        /// Returns at most pagesize users following prevlast in the token's order. queryptr must be
        /// non-null, and a failed GenQuery raises "syntax error". qList is filled inside the lock,
        /// but the final Select is deferred, so ShallowCopy runs only when the caller enumerates
        /// the result, after the lock is released, and runs again on every further pass.
        /// </summary>
        public override IEnumerable<User> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, User prevlast)
        {

            lock (UserRepo.SyncRoot)
            {
                var sourceSet = DataList.Select(d => d);
                var qp = queryptr.Provider as UserRepoBase.QueryProvider;
                qp.Source = sourceSet;
                bool succeeded;
                var queriedResult = qp.GenQuery(cntx, prevlast, out succeeded);
                if (!succeeded)
                    throw new Exception("syntax error");

                // Both branches yield the first pagesize rows or fewer: 4 rows after prevlast give
                // 4, and 25 give the first 10. Count() enumerates the query once more before the
                // rows are taken.
                List<User> qList = queriedResult.Count() > pagesize ? queriedResult.Select(d => d).Take(pagesize).ToList() : queriedResult.ToList();
                return qList.Select(d => d.ShallowCopy(false, false)); 
            }

        }





    }

    
}
