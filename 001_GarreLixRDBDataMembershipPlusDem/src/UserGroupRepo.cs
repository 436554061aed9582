/*
 * Keeps user groups in one static in-memory list that every instance of the repository shares, and
 * serializes public access with one static lock. A save first stores any changed referenced
 * application, parent group and group type, and then checks the foreign keys against the other
 * repositories' static lists. It then either inserts a copy of the group or merges into the stored
 * one, and finally saves the changed child collections with this group's ID as their foreign key.
 * A removal deletes all dependents first, depth first through subgroups, and then the group
 * itself. Reads return either live stored items or shallow copies, optionally filtered through a
 * query provider, and also build group hierarchies and page blocks.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    public partial class UserGroupRepo : UserGroupRepoBase
    {
        /// <summary>
        /// Static, so all instances share one lock. The public entry points take it, and the
        /// private underscore methods assume the caller already holds it. This is why recursive
        /// saves and removals call the private methods directly.
        /// </summary>
        static object SyncRoot = new object();
        /// <summary>
        /// Stays null until DataList is first read or until the field is assigned directly.
        /// InitRelationship and ResetRelationship test the field rather than the property, so they
        /// do nothing before then.
        /// </summary>
        internal static List<UserGroup> _dataList = null;
        /// <summary>
        /// Creates the list on first access. The property itself takes no lock, so callers that
        /// change the list are expected to hold SyncRoot.
        /// </summary>
        internal static List<UserGroup> DataList
        {
            get
            {
                if (_dataList == null)
                    _dataList = new List<UserGroup>();
                return _dataList;
            }
        }

        /// <summary>
        /// Wires each stored group to its related data. Each reference delegate looks up one item
        /// by a key copied into a local at this moment, so a later change to the item's foreign key
        /// does not redirect the delegate. Each child enumeration is a deferred LINQ query over
        /// another repository's list, so it sees children added later. For example, a group with ID
        /// g1 lists in UserGroupEnum any group whose ParentID becomes g1 afterwards. It should run
        /// once the related lists are filled.
        /// </summary>
        internal static void InitRelationship()
        {
            if(_dataList == null)
                return;
            foreach (UserGroup item in _dataList.Select(d => d))
            {
                // The key is copied into a fresh local in each iteration, so every closure
                // captures its own item's value and not the value of the last item in the loop.
                var e_ApplicationID = item.ApplicationID;
                // SingleOrDefault returns null when no application has the key, and throws if two
                // applications share it. The same holds for the other two reference delegates.
                item.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
                var e_ParentID = item.ParentID;
                item.AutoLoadUpperRef = () => UserGroupRepo.DataList.Where(d => d.ID == e_ParentID).SingleOrDefault();
                var e_GroupTypeID = item.GroupTypeID;
                item.AutoLoadUserGroupTypeRef = () => UserGroupTypeRepo.DataList.Where(d => d.ID == e_GroupTypeID).SingleOrDefault();

                // The child queries filter on this group's ID, captured now. Member rows match
                // through UserGroupID and subgroups through ParentID, while the other child sets
                // match through GroupID.
                var e_ID = item.ID;
                item.AnnouncementEnum = AnnouncementRepo.DataList.Where(d => d.GroupID == e_ID);
                item.EventCalendarEnum = EventCalendarRepo.DataList.Where(d => d.GroupID == e_ID);
                item.ShortMessageEnum = ShortMessageRepo.DataList.Where(d => d.GroupID == e_ID);
                item.UserGroupAdminRoleEnum = UserGroupAdminRoleRepo.DataList.Where(d => d.GroupID == e_ID);
                item.UserGroupMemberEnum = UserGroupMemberRepo.DataList.Where(d => d.UserGroupID == e_ID);
                item.UserGroupEnum = UserGroupRepo.DataList.Where(d => d.ParentID == e_ID);

                // Set to null after the wiring, just as the save path does after it stores an
                // item.
                item.DistinctString = null;
            }
        }

        /// <summary>
        /// Clears the loaded references and the lazy-load delegates of every stored group. The
        /// child enumerations that InitRelationship assigned are left in place.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null)
                return;
            foreach (var item in _dataList.Select(d => d))
            {
                item.DistinctString = null;
                item.Application_Ref = null;
                item.AutoLoadApplication_Ref = null;

                item.DistinctString = null;
                item.UpperRef = null;
                item.AutoLoadUpperRef = null;

                item.DistinctString = null;
                item.UserGroupTypeRef = null;
                item.AutoLoadUserGroupTypeRef = null;

            }
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public override string NextJoin(string membname, string psetid) =>
             null;

        /// <summary>
        /// Always true, because the in-memory list always exists once it is accessed.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx) =>
             true;

        /// <summary>
        /// Public save entry point. It holds the lock for the whole cascade, which covers related
        /// entities, nested parents and child groups.
        /// </summary>
        public override UserGroupUpdateResult RepoAddOrUpdate(CallContext cntx, UserGroup entity)
        {
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

        /// <summary>
        /// Runs in a fixed order: save references, validate foreign keys, insert or merge, clear
        /// the flags, then save the children. Each early return happens before this group is
        /// stored. The children are saved last because they need this group's final ID.
        /// </summary>
        private UserGroupUpdateResult _repoAddOrUpdate(CallContext cntx, UserGroup entity)
        {
            // UpdatedItem is the caller's own object and not the stored copy. Later steps write
            // assigned keys back into it.
            var result = new UserGroupUpdateResult()
            {
                UpdatedItem = entity
            };

            // The application is saved only when it is new or changed. A result with a
            // ConflictItem, or with no UpdatedItem, marks this group ForeignKeyConflicted with
            // itself as the conflict item, and the method returns before the group is stored.
            if (entity.Application_Ref != null
                && (entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted))
            {
                var foreign_repo = base.RDBContext.CreateApplication_Repo();
                var saveres = foreign_repo.RepoAddOrUpdate(cntx, entity.Application_Ref);
                if (saveres.ConflictItem != null || saveres.UpdatedItem == null)
                {
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.ConflictItem = entity;
                    return result;
                }
                else if ((saveres.OpStatus & UpdateStatus.Ignored) != 0
                        || (saveres.OpStatus & UpdateStatus.Duplicated) != 0
                        || (saveres.OpStatus & UpdateStatus.ForeignKeyConflicted) != 0
                        || (saveres.OpStatus & UpdateStatus.RelationshipConflicted) != 0)
                {
                    // If the related save was ignored, duplicated or conflicted, this group
                    // reports ForeignKeyConflicted and copies the related status into
                    // RelatedOpStatus. ConflictItem stays null in this case.
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.RelatedOpStatus = saveres.OpStatus;
                    return result;
                }
                else
                {
                    // Adopts whatever key the related save settled on. For example, an application
                    // saved with an empty ID receives a generated GUID, and that value becomes
                    // this group's ApplicationID. ForeignKeyModified is added only when the
                    // related save also reported KeyModified.
                    if (entity.ApplicationID != saveres.UpdatedItem.ID)
                    {
                        entity.ApplicationID = saveres.UpdatedItem.ID;
                        if ((saveres.OpStatus & UpdateStatus.KeyModified) != 0)
                            result.OpStatus |= UpdateStatus.ForeignKeyModified;
                    }
                }

            }

            // A changed or new parent group is saved through the private method under the lock
            // already held, so it does not lock twice. There is no null check on UpdatedItem here,
            // because that method always sets UpdatedItem to the entity it was given.
            if (entity.UpperRef != null
                && (entity.UpperRef.IsEntityChanged || !entity.UpperRef.IsPersisted))
            {
                var saveres = _repoAddOrUpdate(cntx, entity.UpperRef);
                if (saveres.ConflictItem != null)
                {
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.ConflictItem = entity;
                    return result;
                }
                else if ((saveres.OpStatus & UpdateStatus.Ignored) != 0
                    || (saveres.OpStatus & UpdateStatus.Duplicated) != 0
                    || (saveres.OpStatus & UpdateStatus.ForeignKeyConflicted) != 0
                    || (saveres.OpStatus & UpdateStatus.RelationshipConflicted) != 0)
                {
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.RelatedOpStatus = saveres.OpStatus;
                    return result;
                }
                else
                {
                    // The parent's final ID is copied into ParentID in the same way as
                    // ApplicationID above.
                    if (entity.ParentID != saveres.UpdatedItem.ID)
                    {
                        entity.ParentID = saveres.UpdatedItem.ID;
                        if ((saveres.OpStatus & UpdateStatus.KeyModified) != 0)
                            result.OpStatus |= UpdateStatus.ForeignKeyModified;
                    }
                }

            }

            // The group type follows the same save-then-adopt steps as the application.
            if (entity.UserGroupTypeRef != null
                && (entity.UserGroupTypeRef.IsEntityChanged || !entity.UserGroupTypeRef.IsPersisted))
            {
                var foreign_repo = base.RDBContext.CreateUserGroupTypeRepo();
                var saveres = foreign_repo.RepoAddOrUpdate(cntx, entity.UserGroupTypeRef);
                if (saveres.ConflictItem != null || saveres.UpdatedItem == null)
                {
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.ConflictItem = entity;
                    return result;
                }
                else if ((saveres.OpStatus & UpdateStatus.Ignored) != 0
                        || (saveres.OpStatus & UpdateStatus.Duplicated) != 0
                        || (saveres.OpStatus & UpdateStatus.ForeignKeyConflicted) != 0
                        || (saveres.OpStatus & UpdateStatus.RelationshipConflicted) != 0)
                {
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.RelatedOpStatus = saveres.OpStatus;
                    return result;
                }
                else
                {
                    if (entity.GroupTypeID != saveres.UpdatedItem.ID)
                    {
                        entity.GroupTypeID = saveres.UpdatedItem.ID;
                        if ((saveres.OpStatus & UpdateStatus.KeyModified) != 0)
                            result.OpStatus |= UpdateStatus.ForeignKeyModified;
                    }
                }

            }

            // After the cascades, ApplicationID must match a stored application. If none matches,
            // the save is marked Ignored when the context allows invalid items and otherwise
            // throws. Nothing has been stored at this point.
            var repoitem_Application_ = Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault();
            if (repoitem_Application_ == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    result.OpStatus |= UpdateStatus.Ignored;
                    return result;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }
            // A null ParentID is allowed and makes the group a root. A non-null ParentID must
            // match a stored group, or the same Ignored-or-throw rule applies.
            var repoitem_parent = entity.ParentID == null ? null : DataList.Where(d => d.ID == entity.ParentID).SingleOrDefault();
            if (entity.ParentID != null && repoitem_parent == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    result.OpStatus |= UpdateStatus.Ignored;
                    return result;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }
            // GroupTypeID is required to resolve in the same way as ApplicationID.
            var repoitem_UserGroupType_ = UserGroupTypeRepo.DataList.Where(d => d.ID == entity.GroupTypeID).SingleOrDefault();
            if (repoitem_UserGroupType_ == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    result.OpStatus |= UpdateStatus.Ignored;
                    return result;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            // Called before the lookup, so both the insert path and the merge path work with the
            // normalized values.
            entity.NormalizeValues();

            // Because SingleOrDefault throws when two stored groups share an ID, the list is
            // expected to keep IDs unique.
            var repoitem = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();
            if (repoitem == null)
            {
                // A null or empty ID gets a new GUID string. It is written into the caller's
                // entity, so the caller sees the assigned key and later steps stamp it into
                // children.
                if (string.IsNullOrEmpty(entity.ID))
                    entity.ID = Guid.NewGuid().ToString();
                // What goes into the list is the result of ShallowCopy and not the caller's
                // object. Later edits to the caller's object therefore reach storage only through
                // another save.
                repoitem = entity.ShallowCopy(false, false);
                DataList.Add(repoitem);

                // Gives the new stored item the same lazy references and child queries that
                // InitRelationship sets on loaded items.
                var e_ApplicationID = repoitem.ApplicationID;
                repoitem.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
                var e_ParentID = repoitem.ParentID;
                repoitem.AutoLoadUpperRef = () => UserGroupRepo.DataList.Where(d => d.ID == e_ParentID).SingleOrDefault();
                var e_GroupTypeID = repoitem.GroupTypeID;
                repoitem.AutoLoadUserGroupTypeRef = () => UserGroupTypeRepo.DataList.Where(d => d.ID == e_GroupTypeID).SingleOrDefault();

                var e_ID = repoitem.ID;
                repoitem.AnnouncementEnum = AnnouncementRepo.DataList.Where(d => d.GroupID == e_ID);
                repoitem.EventCalendarEnum = EventCalendarRepo.DataList.Where(d => d.GroupID == e_ID);
                repoitem.ShortMessageEnum = ShortMessageRepo.DataList.Where(d => d.GroupID == e_ID);
                repoitem.UserGroupAdminRoleEnum = UserGroupAdminRoleRepo.DataList.Where(d => d.GroupID == e_ID);
                repoitem.UserGroupMemberEnum = UserGroupMemberRepo.DataList.Where(d => d.UserGroupID == e_ID);
                repoitem.UserGroupEnum = UserGroupRepo.DataList.Where(d => d.ParentID == e_ID);

                repoitem.IsPersisted = true;
                repoitem.IsEntityChanged = false;
                repoitem.DistinctString = null;

                // AddedNew is combined with any ForeignKeyModified flag already set by the
                // reference saves. The update event receives the caller's entity.
                result.OpStatus |= UpdateStatus.AddedNew;

                RDBContext.OnEntityUpdated(EntitySetType.UserGroup, result.OpStatus, entity);
            }
            else
            {
                // Only the description, name and passphrase changes count as a modification for
                // deciding whether to merge.
                var modified = entity.IsGroupDescriptionModified || entity.IsGroupNameModified || entity.IsGroupPassphraseModified;
                // An existing ID may be updated when the incoming entity is already persisted,
                // when the context allows overriding, or when nothing was modified. For example, a
                // new unpersisted object that reuses ID g1, has a changed name and comes without
                // override goes to the else branch. There it becomes Duplicated, or throws when
                // invalid items are not allowed.
                if (entity.IsPersisted || cntx.OverrideExisting || !modified) // for reject behavior 
                {
                    
                    // Scans for the matching index. Only the first match is handled, because of
                    // the break.
                    for (var i = 0; i < DataList.Count; i++)
                    {
                        if (DataList[i].ID == entity.ID)
                        {
                            if (entity.ID != repoitem.ID)
                            {
                                entity.ID = repoitem.ID;
                                result.OpStatus |= UpdateStatus.KeyModified;
                            }
                            // With modifications, the changes are merged into the stored item, its
                            // modified flags are cleared, and Updated is reported with an event.
                            // Without modifications nothing is merged, and PartialUpdated is
                            // reported unless KeyModified was already set.
                            if (modified)
                            {
                                // If the incoming entity never loaded its description, the stored
                                // description is copied into it first, so the merge carries the
                                // stored text rather than the unloaded field's value.
                                if(!entity.IsGroupDescriptionLoaded)
                                    entity.GroupDescription = repoitem.GroupDescription;
                                UserGroup.MergeChanges(entity, repoitem);
                                repoitem.IsGroupDescriptionModified = false;
                                repoitem.IsGroupNameModified = false;
                                repoitem.IsGroupPassphraseModified = false;
                                result.OpStatus |= UpdateStatus.Updated;

                                RDBContext.OnEntityUpdated(EntitySetType.UserGroup, result.OpStatus, entity);

                            }

                            else if((result.OpStatus & UpdateStatus.KeyModified) == 0)
                                result.OpStatus |= UpdateStatus.PartialUpdated;

                            break;
                        }
                    }
                }
                else
                {
                    if(cntx.IgnoreInvalideItems)
                        result.OpStatus |= UpdateStatus.Duplicated;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
            }
            // Every path that reaches this point marks the caller's entity as persisted and
            // unchanged, and this includes the Duplicated path. The caller's object therefore
            // looks saved whatever status was returned.
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;

            entity.IsGroupDescriptionModified = false;
            entity.IsGroupNameModified = false;
            entity.IsGroupPassphraseModified = false;

            // Changed children are saved only after this entity has its final ID, which is stamped
            // into each child's foreign key. skipped ends up holding the failed items, and the
            // property is set to null only when none failed, so the failures are kept.
            if (entity.ChangedAnnouncements != null)
            {
                var del = 0;
                // skipped starts as a copy of all the items and del points at the next one still
                // to try. A saved item is removed, so its successor slides down into index del,
                // while a failed item stays and del moves past it. For example, with items a, b
                // and c, where b fails, the list goes [b,c] with del 0, then del 1, then [b].
                // ChangedAnnouncements then ends as [b].
                var skipped = new List<Announcement>(entity.ChangedAnnouncements);
                var foreign_repo = base.RDBContext.CreateAnnouncementRepo();
                for (var i = 0; i < entity.ChangedAnnouncements.Length; i++)
                {
                    var item = skipped[del];
                    // The foreign key is stamped before each save, so children point at this
                    // group's final ID, including a GUID generated above.
                    item.GroupID = entity.ID;
                    var res = foreign_repo.RepoAddOrUpdate(cntx, item);
                    if(res.ConflictItem == null && res.UpdatedItem != null)
                        skipped.RemoveAt(del);
                    else
                        del++;
                }
                entity.ChangedAnnouncements = skipped.ToArray();
                if (skipped.Count == 0)
                    entity.ChangedAnnouncements = null;
            }
            // Calendars follow the same remove-on-success loop, and the failures stay in
            // ChangedEventCalendars.
            if (entity.ChangedEventCalendars != null)
            {
                var del = 0;
                var skipped = new List<EventCalendar>(entity.ChangedEventCalendars);
                var foreign_repo = base.RDBContext.CreateEventCalendarRepo();
                for (var i = 0; i < entity.ChangedEventCalendars.Length; i++)
                {
                    var item = skipped[del];
                    item.GroupID = entity.ID;
                    var res = foreign_repo.RepoAddOrUpdate(cntx, item);
                    if(res.ConflictItem == null && res.UpdatedItem != null)
                        skipped.RemoveAt(del);
                    else
                        del++;
                }
                entity.ChangedEventCalendars = skipped.ToArray();
                if (skipped.Count == 0)
                    entity.ChangedEventCalendars = null;
            }
            // Short messages follow the same loop. Their foreign key is GroupID.
            if (entity.ChangedShortMessages != null)
            {
                var del = 0;
                var skipped = new List<ShortMessage>(entity.ChangedShortMessages);
                var foreign_repo = base.RDBContext.CreateShortMessageRepo();
                for (var i = 0; i < entity.ChangedShortMessages.Length; i++)
                {
                    var item = skipped[del];
                    item.GroupID = entity.ID;
                    var res = foreign_repo.RepoAddOrUpdate(cntx, item);
                    if(res.ConflictItem == null && res.UpdatedItem != null)
                        skipped.RemoveAt(del);
                    else
                        del++;
                }
                entity.ChangedShortMessages = skipped.ToArray();
                if (skipped.Count == 0)
                    entity.ChangedShortMessages = null;
            }
            // Admin roles follow the same loop through their own repository.
            if (entity.ChangedUserGroupAdminRoles != null)
            {
                var del = 0;
                var skipped = new List<UserGroupAdminRole>(entity.ChangedUserGroupAdminRoles);
                var foreign_repo = base.RDBContext.CreateUserGroupAdminRoleRepo();
                for (var i = 0; i < entity.ChangedUserGroupAdminRoles.Length; i++)
                {
                    var item = skipped[del];
                    item.GroupID = entity.ID;
                    var res = foreign_repo.RepoAddOrUpdate(cntx, item);
                    if(res.ConflictItem == null && res.UpdatedItem != null)
                        skipped.RemoveAt(del);
                    else
                        del++;
                }
                entity.ChangedUserGroupAdminRoles = skipped.ToArray();
                if (skipped.Count == 0)
                    entity.ChangedUserGroupAdminRoles = null;
            }
            // Members follow the same loop, but their foreign key is UserGroupID and not GroupID.
            if (entity.ChangedUserGroupMembers != null)
            {
                var del = 0;
                var skipped = new List<UserGroupMember>(entity.ChangedUserGroupMembers);
                var foreign_repo = base.RDBContext.CreateUserGroupMemberRepo();
                for (var i = 0; i < entity.ChangedUserGroupMembers.Length; i++)
                {
                    var item = skipped[del];
                    item.UserGroupID = entity.ID;
                    var res = foreign_repo.RepoAddOrUpdate(cntx, item);
                    if(res.ConflictItem == null && res.UpdatedItem != null)
                        skipped.RemoveAt(del);
                    else
                        del++;
                }
                entity.ChangedUserGroupMembers = skipped.ToArray();
                if (skipped.Count == 0)
                    entity.ChangedUserGroupMembers = null;
            }
            // Child groups are saved through the private method under the current lock. Each
            // child's own changed collections are therefore saved recursively as well, down the
            // whole changed subtree.
            if (entity.ChangedUserGroups != null)
            {
                var del = 0;
                var skipped = new List<UserGroup>(entity.ChangedUserGroups);
                for (var i = 0; i < entity.ChangedUserGroups.Length; i++)
                {
                    var item = skipped[del];
                    item.ParentID = entity.ID;
                    var res = _repoAddOrUpdate(cntx, item);
                    if(res.ConflictItem == null && res.UpdatedItem != null)
                        skipped.RemoveAt(del);
                    else
                        del++;
                }
                entity.ChangedUserGroups = skipped.ToArray();
                if (skipped.Count == 0)
                    entity.ChangedUserGroups = null;
            }
            
            // The status describes only this group and its references. Child save failures do not
            // change it and show only in the Changed* properties that remain set.
            return result;
        }

        /// <summary>
        /// Public removal entry point. It holds the lock while the whole subtree of dependents is
        /// deleted.
        /// </summary>
        public override void RepoRemove(CallContext cntx, UserGroup entity)
        {
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }

        /// <summary>
        /// Deletes dependents before the group itself. Each dependent set is first copied with
        /// ToArray, because the removals change the lists that the query reads from.
        /// </summary>
        void _repoRemove(CallContext cntx, UserGroup entity)
        {
            var foreign_repo_Announcement = base.RDBContext.CreateAnnouncementRepo();
            var foreign_items_Announcement = AnnouncementRepo.DataList.Where(d => d.GroupID == entity.ID).ToArray();
            foreach (var item in foreign_items_Announcement)
                foreign_repo_Announcement.RepoRemove(cntx, item);
            var foreign_repo_EventCalendar = base.RDBContext.CreateEventCalendarRepo();
            var foreign_items_EventCalendar = EventCalendarRepo.DataList.Where(d => d.GroupID == entity.ID).ToArray();
            foreach (var item in foreign_items_EventCalendar)
                foreign_repo_EventCalendar.RepoRemove(cntx, item);
            var foreign_repo_ShortMessage = base.RDBContext.CreateShortMessageRepo();
            var foreign_items_ShortMessage = ShortMessageRepo.DataList.Where(d => d.GroupID == entity.ID).ToArray();
            foreach (var item in foreign_items_ShortMessage)
                foreign_repo_ShortMessage.RepoRemove(cntx, item);
            var foreign_repo_UserGroupAdminRole = base.RDBContext.CreateUserGroupAdminRoleRepo();
            var foreign_items_UserGroupAdminRole = UserGroupAdminRoleRepo.DataList.Where(d => d.GroupID == entity.ID).ToArray();
            foreach (var item in foreign_items_UserGroupAdminRole)
                foreign_repo_UserGroupAdminRole.RepoRemove(cntx, item);
            var foreign_repo_UserGroupMember = base.RDBContext.CreateUserGroupMemberRepo();
            var foreign_items_UserGroupMember = UserGroupMemberRepo.DataList.Where(d => d.UserGroupID == entity.ID).ToArray();
            foreach (var item in foreign_items_UserGroupMember)
                foreign_repo_UserGroupMember.RepoRemove(cntx, item);
            // Subgroups are removed through this same method, so a deep tree is cleared from its
            // leaves upwards before each parent entry goes.
            var foreign_items_UserGroup = DataList.Where(d => d.ParentID == entity.ID).ToArray();
            foreach (var item in foreign_items_UserGroup)
                _repoRemove(cntx, item);

            // A group that is not found in the list raises no event. Its dependents have still
            // been removed above.
            var removeId = -1;
            for (var i = 0; i < DataList.Count; i++)
            {
                if (DataList[i].ID == entity.ID)
                {
                    removeId = i;
                    break;
                }
            }
            if (removeId != -1)
            {
                // The delegates and child queries are cleared on the stored object itself, which
                // callers may still hold from queries that return live items.
                DataList[removeId].AutoLoadApplication_Ref = null;
                DataList[removeId].AutoLoadUpperRef = null;
                DataList[removeId].AutoLoadUserGroupTypeRef = null;

                DataList[removeId].AnnouncementEnum = null;
                DataList[removeId].EventCalendarEnum = null;
                DataList[removeId].ShortMessageEnum = null;
                DataList[removeId].UserGroupAdminRoleEnum = null;
                DataList[removeId].UserGroupMemberEnum = null;
                DataList[removeId].UserGroupEnum = null;

                DataList.RemoveAt(removeId);
                // The Deleted event receives the entity the caller passed in and not the removed
                // stored object.
                RDBContext.OnEntityUpdated(EntitySetType.UserGroup, UpdateStatus.Deleted, entity);
            }
        }

        /// <summary>
        /// Returns a shallow copy of the group with the given ID, or null when no group has it.
        /// </summary>
        public override UserGroup RepoLookupByKey(CallContext cntx, string _ID)
        {
            lock (SyncRoot)
            {
                return DataList.Where(d => d.ID == _ID)
                    .Select(d => d)
                    .SingleOrDefault()?.ShallowCopy(false, false);
            }
        }
        /// <summary>
        /// The ID must exist: otherwise the lookup returns null and the next line dereferences it.
        /// The description is loaded by a separate call and flagged as loaded. Then the references
        /// are loaded upward and the dependents downward, using the same exclusions and drill sets.
        /// </summary>
        public override UserGroup RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            var entity = this.RepoLookupByKey(cntx, _ID);
            entity.GroupDescription = this.RepoLoadEntityGroupDescription(cntx, _ID).Item1;
            entity.IsGroupDescriptionLoaded = true;
            this.RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
            this.RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
            return entity;
        }

        /// <summary>
        /// Returns a list of copies, which is empty when the ID is unknown and otherwise holds one
        /// item, since IDs are kept unique.
        /// </summary>
        public override List<UserGroup> RepoLookupByNature(CallContext cntx, string _ID)
        {
            lock (SyncRoot)
            {
                return DataList.Where(d => d.ID == _ID)
                    .Select(d => d.ShallowCopy(false, false))
                    .ToList();
            }
        }
		    
        /// <summary>
        /// The flag separates a missing group (null, false) from a stored group whose description
        /// is null (null, true).
        /// </summary>
        public override Tuple<string, bool> RepoLoadEntityGroupDescription(CallContext cntx, string _ID)
        {
            lock (SyncRoot)
            {
                var item = DataList.Where(d => d.ID == _ID)
                    .SingleOrDefault();
                return item == null ? new Tuple<string, bool>(null, false) : new Tuple<string, bool>(item.GroupDescription, true);
            }
        }

        /// <summary>
        /// An unknown ID is ignored without any error. The stored object is changed in place, so
        /// live references to it see the new text.
        /// </summary>
        public override void RepoUpdateEntityGroupDescription(CallContext cntx, string _ID, string data)
        {
            lock (SyncRoot)
            {
                var item = DataList.Where(d => d.ID == _ID)
                    .SingleOrDefault();
                if(item != null)
                {
                    item.GroupDescription = data;
                }
            }
        }
        /// <summary>
        /// Returns a copy of the referenced application, or null when ApplicationID matches none.
        /// </summary>
        public override Application_ LoadUpperApplication_Ref(CallContext cntx, UserGroup entity)
        {
            lock (SyncRoot)
            {
                return Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
            }
        }
        /// <summary>
        /// Returns a copy of the parent group, or null for a root group or an unmatched ParentID.
        /// </summary>
        public override UserGroup LoadUpperUpperRef(CallContext cntx, UserGroup entity)
        {
            lock (SyncRoot)
            {
                return UserGroupRepo.DataList.Where(d => d.ID == entity.ParentID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
            }
        }
        /// <summary>
        /// Returns a copy of the group type, or null when none matches.
        /// </summary>
        public override UserGroupType LoadUpperUserGroupTypeRef(CallContext cntx, UserGroup entity)
        {
            lock (SyncRoot)
            {
                return UserGroupTypeRepo.DataList.Where(d => d.ID == entity.GroupTypeID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// Loads upward references recursively. excludedSets stops cycles: a set that is already
        /// being drilled is skipped, and every drill into dependents adds UserGroup to the
        /// exclusions.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, UserGroup entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            // A null entity ends this branch of the walk. This lets the walk stop at references
            // that could not be loaded.
            if (entity == null)
                return;

            // A reference is loaded only when it is not already set, and then its own upward chain
            // is walked. If the drill sets name Application_, its dependents are loaded too, with
            // UserGroup plus the drill set's related sets added to the exclusions. For example,
            // existing exclusions [Announcement] with related sets [X] become [Announcement,
            // UserGroup, X].
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Application_))
            {
                var foreign_repo_Application_1 = new Application_Repo();
                if (entity.Application_Ref == null)
                    entity.Application_Ref = LoadUpperApplication_Ref(cntx, entity);
                foreign_repo_Application_1.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {
                    var drillSet = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_)
                        .SingleOrDefault();
                    if (drillSet != null)
                    {
                        var newExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        newExcludedSets.Add(EntitySetType.UserGroup);
                        if (drillSet.RelatedSets != null && drillSet.RelatedSets.Length > 0)
                            newExcludedSets.AddRange(drillSet.RelatedSets);
                        foreign_repo_Application_1.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, newExcludedSets.ToArray(), futherDrillSets);
                    }
                }

            }
            // The parent-group branch is skipped when UserGroup is excluded, which stops walking
            // up through the dependents calls that add that exclusion.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroup))
            {
                var foreign_repo_parent = new UserGroupRepo();
                // The parent is fetched only when the group has one and it is not loaded yet, so a
                // root group has no parent to walk.
                if (entity.ParentID != null && entity.UpperRef == null)
                    entity.UpperRef = LoadUpperUpperRef(cntx, entity);
                if (entity.UpperRef != null)
                {
                    // As for the top entity, the description is fetched by its own call and
                    // flagged as loaded, and this happens only once for each parent object.
                    if(!entity.UpperRef.IsGroupDescriptionLoaded)
                    {
                        entity.UpperRef.GroupDescription = foreign_repo_parent.RepoLoadEntityGroupDescription(cntx, entity.UpperRef.ID).Item1;
                        entity.UpperRef.IsGroupDescriptionLoaded = true;
                    }
                    // No exclusion is added for the upward walk, so it continues through every
                    // ancestor until a root is reached.
                    foreign_repo_parent.RepoLoadDependOnsRecurs(cntx, entity.UpperRef, excludedSets, futherDrillSets);
                    if (futherDrillSets != null)
                    {
                        var drillSet = futherDrillSets.Where(d => d.SetType == EntitySetType.UserGroup)
                            .SingleOrDefault();
                        if (drillSet != null)
                        {
                            var newExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                            newExcludedSets.Add(EntitySetType.UserGroup);
                            if (drillSet.RelatedSets != null && drillSet.RelatedSets.Length > 0)
                                newExcludedSets.AddRange(drillSet.RelatedSets);
                            foreign_repo_parent.RepoLoadDependentsRecurs(cntx, entity.UpperRef, newExcludedSets.ToArray(), futherDrillSets);
                        }
                    }

                }
            }
            // The group type is loaded and walked like the application, and drilled into the same
            // way when a drill set names it.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroupType))
            {
                var foreign_repo_UserGroupType_1 = new UserGroupTypeRepo();
                if (entity.UserGroupTypeRef == null)
                    entity.UserGroupTypeRef = LoadUpperUserGroupTypeRef(cntx, entity);
                foreign_repo_UserGroupType_1.RepoLoadDependOnsRecurs(cntx, entity.UserGroupTypeRef, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {
                    var drillSet = futherDrillSets.Where(d => d.SetType == EntitySetType.UserGroupType)
                        .SingleOrDefault();
                    if (drillSet != null)
                    {
                        var newExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        newExcludedSets.Add(EntitySetType.UserGroup);
                        if (drillSet.RelatedSets != null && drillSet.RelatedSets.Length > 0)
                            newExcludedSets.AddRange(drillSet.RelatedSets);
                        foreign_repo_UserGroupType_1.RepoLoadDependentsRecurs(cntx, entity.UserGroupTypeRef, newExcludedSets.ToArray(), futherDrillSets);
                    }
                }

            }

        }
        /// <summary>
        /// Returns the stored announcement objects themselves, so callers can see and affect live
        /// state. RepoQueryAllLowerAnnouncements returns copies instead.
        /// </summary>
        public override IEnumerable<Announcement> RepoQueryLowerAnnouncements(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerAnnouncements(cntx, entity, queryptr, shallowCopy: false);
        }
        /// <summary>
        /// With a query pointer the provider filters or sorts the pre-filtered children. The
        /// provider is shared state that is changed by setting Source. The result is gathered
        /// inside the lock.
        /// </summary>
        private IEnumerable<Announcement> _QueryLowerAnnouncements(CallContext cntx, UserGroup entity, SortToken queryptr, bool shallowCopy)
        {
            IEnumerable<Announcement> ptr;
            lock (SyncRoot)
            {
                // Without a query pointer, all children of the group are gathered into a list
                // while the lock is held.
                if (queryptr == null)
                {
                    return AnnouncementRepo.DataList
                    .Where(d => d.GroupID == entity.ID)
                    .Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                else
                {
                    ptr = AnnouncementRepo.DataList
                    .Where(d => d.GroupID == entity.ID);
                    // The pointer's provider must be an announcement query provider. An as-cast to
                    // another type gives null, and the next line would dereference it. GenQuery
                    // receives null in place of a previous-last item here.
                    var qryprvdr = queryptr.Provider as AnnouncementRepoBase.QueryProvider;
                    qryprvdr.Source = ptr;
                    var success = false;
                    ptr = qryprvdr.GenQuery(cntx, null, out success);
                    if (success)
                        return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                    else
                        throw new Exception("syntax error");

                }
            }
        }
        /// <summary>
        /// Returns the same result as RepoQueryLowerAnnouncements, but made of copies.
        /// </summary>
        public override IEnumerable<Announcement> RepoQueryAllLowerAnnouncements(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerAnnouncements(cntx, entity, queryptr, shallowCopy: true);
        }
        /// <summary>
        /// Returns the live calendar objects of the group. The All variant below copies them.
        /// </summary>
        public override IEnumerable<EventCalendar> RepoQueryLowerEventCalendars(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerEventCalendars(cntx, entity, queryptr, shallowCopy: false);
        }
        /// <summary>
        /// Works like the announcement query: it matches on GroupID and needs an event calendar
        /// query provider when a pointer is given.
        /// </summary>
        private IEnumerable<EventCalendar> _QueryLowerEventCalendars(CallContext cntx, UserGroup entity, SortToken queryptr, bool shallowCopy)
        {
            IEnumerable<EventCalendar> ptr;
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    return EventCalendarRepo.DataList
                    .Where(d => d.GroupID == entity.ID)
                    .Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                else
                {
                    ptr = EventCalendarRepo.DataList
                    .Where(d => d.GroupID == entity.ID);
                    var qryprvdr = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
                    qryprvdr.Source = ptr;
                    var success = false;
                    ptr = qryprvdr.GenQuery(cntx, null, out success);
                    if (success)
                        return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                    else
                        throw new Exception("syntax error");

                }
            }
        }
        public override IEnumerable<EventCalendar> RepoQueryAllLowerEventCalendars(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerEventCalendars(cntx, entity, queryptr, shallowCopy: true);
        }
        /// <summary>
        /// Returns the live short messages of the group. The All variant copies them.
        /// </summary>
        public override IEnumerable<ShortMessage> RepoQueryLowerShortMessages(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerShortMessages(cntx, entity, queryptr, shallowCopy: false);
        }
        /// <summary>
        /// Matches on GroupID and needs a short message query provider when a pointer is given.
        /// </summary>
        private IEnumerable<ShortMessage> _QueryLowerShortMessages(CallContext cntx, UserGroup entity, SortToken queryptr, bool shallowCopy)
        {
            IEnumerable<ShortMessage> ptr;
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    return ShortMessageRepo.DataList
                    .Where(d => d.GroupID == entity.ID)
                    .Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                else
                {
                    ptr = ShortMessageRepo.DataList
                    .Where(d => d.GroupID == entity.ID);
                    var qryprvdr = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                    qryprvdr.Source = ptr;
                    var success = false;
                    ptr = qryprvdr.GenQuery(cntx, null, out success);
                    if (success)
                        return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                    else
                        throw new Exception("syntax error");

                }
            }
        }
        public override IEnumerable<ShortMessage> RepoQueryAllLowerShortMessages(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerShortMessages(cntx, entity, queryptr, shallowCopy: true);
        }
        /// <summary>
        /// Returns the live admin roles of the group. The All variant copies them.
        /// </summary>
        public override IEnumerable<UserGroupAdminRole> RepoQueryLowerUserGroupAdminRoles(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerUserGroupAdminRoles(cntx, entity, queryptr, shallowCopy: false);
        }
        /// <summary>
        /// Matches on GroupID and needs an admin role query provider when a pointer is given.
        /// </summary>
        private IEnumerable<UserGroupAdminRole> _QueryLowerUserGroupAdminRoles(CallContext cntx, UserGroup entity, SortToken queryptr, bool shallowCopy)
        {
            IEnumerable<UserGroupAdminRole> ptr;
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserGroupAdminRoleRepo.DataList
                    .Where(d => d.GroupID == entity.ID)
                    .Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                else
                {
                    ptr = UserGroupAdminRoleRepo.DataList
                    .Where(d => d.GroupID == entity.ID);
                    var qryprvdr = queryptr.Provider as UserGroupAdminRoleRepoBase.QueryProvider;
                    qryprvdr.Source = ptr;
                    var success = false;
                    ptr = qryprvdr.GenQuery(cntx, null, out success);
                    if (success)
                        return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                    else
                        throw new Exception("syntax error");

                }
            }
        }
        public override IEnumerable<UserGroupAdminRole> RepoQueryAllLowerUserGroupAdminRoles(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerUserGroupAdminRoles(cntx, entity, queryptr, shallowCopy: true);
        }
        /// <summary>
        /// Returns the live member rows of the group. The All variant copies them.
        /// </summary>
        public override IEnumerable<UserGroupMember> RepoQueryLowerUserGroupMembers(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerUserGroupMembers(cntx, entity, queryptr, shallowCopy: false);
        }
        /// <summary>
        /// Unlike the other child sets, members match on UserGroupID.
        /// </summary>
        private IEnumerable<UserGroupMember> _QueryLowerUserGroupMembers(CallContext cntx, UserGroup entity, SortToken queryptr, bool shallowCopy)
        {
            IEnumerable<UserGroupMember> ptr;
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    return UserGroupMemberRepo.DataList
                    .Where(d => d.UserGroupID == entity.ID)
                    .Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                else
                {
                    ptr = UserGroupMemberRepo.DataList
                    .Where(d => d.UserGroupID == entity.ID);
                    var qryprvdr = queryptr.Provider as UserGroupMemberRepoBase.QueryProvider;
                    qryprvdr.Source = ptr;
                    var success = false;
                    ptr = qryprvdr.GenQuery(cntx, null, out success);
                    if (success)
                        return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                    else
                        throw new Exception("syntax error");

                }
            }
        }
        public override IEnumerable<UserGroupMember> RepoQueryAllLowerUserGroupMembers(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerUserGroupMembers(cntx, entity, queryptr, shallowCopy: true);
        }
        /// <summary>
        /// Returns the live direct subgroups, which are groups whose ParentID equals this group's
        /// ID.
        /// </summary>
        public override IEnumerable<UserGroup> RepoQueryLowerUserGroups(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerUserGroups(cntx, entity, queryptr, shallowCopy: false);
        }
        /// <summary>
        /// Uses this repository's own provider type, so one SortToken kind serves both top-level
        /// and subgroup queries.
        /// </summary>
        private IEnumerable<UserGroup> _QueryLowerUserGroups(CallContext cntx, UserGroup entity, SortToken queryptr, bool shallowCopy)
        {
            IEnumerable<UserGroup> ptr;
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    return DataList
                    .Where(d => d.ParentID == entity.ID)
                    .Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                else
                {
                    ptr = DataList
                    .Where(d => d.ParentID == entity.ID);
                    var qryprvdr = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                    qryprvdr.Source = ptr;
                    var success = false;
                    ptr = qryprvdr.GenQuery(cntx, null, out success);
                    if (success)
                        return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                    else
                        throw new Exception("syntax error");

                }
            }
        }
        public override IEnumerable<UserGroup> RepoQueryAllLowerUserGroups(CallContext cntx, UserGroup entity, SortToken queryptr)
        {
            return _QueryLowerUserGroups(cntx, entity, queryptr, shallowCopy: true);
        }
        /// <summary>
        /// For each child set that is not excluded, the children are copied, their large fields
        /// loaded, and each child walked up with UserGroup excluded and down with the original
        /// exclusions. The array is then assigned to the matching Changed* property, so a later
        /// save of this group saves those children again through the child-save loops.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, UserGroup entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            // Descriptions are loaded by their own call for each child and flagged, as done for
            // groups.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Announcement))
            {
                var foreign_items_anns = _QueryLowerAnnouncements(cntx, entity, null, true)
                    .ToArray();
                var ann_repo = new AnnouncementRepo();
                foreach(var item in foreign_items_anns)
                {
                    item.Description = ann_repo.RepoLoadEntityDescription(cntx, item.ID).Item1;
                    item.IsDescriptionLoaded = true;
                    // UserGroup is excluded for the upward walk of each child, so the child does
                    // not load this group again.
                    var newexcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    newexcludedSets.Add(EntitySetType.UserGroup);
                    ann_repo.RepoLoadDependOnsRecurs(cntx, item, newexcludedSets.ToArray(), futherDrillSets);
                    ann_repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                entity.ChangedAnnouncements = foreign_items_anns;
            }
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.EventCalendar))
            {
                var foreign_items_cals = _QueryLowerEventCalendars(cntx, entity, null, true)
                    .ToArray();
                var cal_repo = new EventCalendarRepo();
                foreach(var item in foreign_items_cals)
                {
                    item.Description = cal_repo.RepoLoadEntityDescription(cntx, item.ID).Item1;
                    item.IsDescriptionLoaded = true;
                    var newexcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    newexcludedSets.Add(EntitySetType.UserGroup);
                    cal_repo.RepoLoadDependOnsRecurs(cntx, item, newexcludedSets.ToArray(), futherDrillSets);
                    cal_repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                entity.ChangedEventCalendars = foreign_items_cals;
            }
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessage))
            {
                var foreign_items_shmsgs = _QueryLowerShortMessages(cntx, entity, null, true)
                    .ToArray();
                var shmsg_repo = new ShortMessageRepo();
                foreach(var item in foreign_items_shmsgs)
                {
                    // Short messages load MsgData as their separately stored field.
                    item.MsgData = shmsg_repo.RepoLoadEntityMsgData(cntx, item.ID).Item1;
                    item.IsMsgDataLoaded = true;
                    var newexcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    newexcludedSets.Add(EntitySetType.UserGroup);
                    shmsg_repo.RepoLoadDependOnsRecurs(cntx, item, newexcludedSets.ToArray(), futherDrillSets);
                    shmsg_repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                entity.ChangedShortMessages = foreign_items_shmsgs;
            }
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroupAdminRole))
            {
                // Admin roles and members have no separately loaded field, so only the up and down
                // walks run for them.
                var foreign_items_uga_roles = _QueryLowerUserGroupAdminRoles(cntx, entity, null, true)
                    .ToArray();
                var uga_repo = new UserGroupAdminRoleRepo();
                foreach(var item in foreign_items_uga_roles)
                {
                    var newexcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    newexcludedSets.Add(EntitySetType.UserGroup);
                    uga_repo.RepoLoadDependOnsRecurs(cntx, item, newexcludedSets.ToArray(), futherDrillSets);
                    uga_repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                entity.ChangedUserGroupAdminRoles = foreign_items_uga_roles;
            }
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroupMember))
            {
                var foreign_items_ugmembers = _QueryLowerUserGroupMembers(cntx, entity, null, true)
                    .ToArray();
                var ugmbr_repo = new UserGroupMemberRepo();
                foreach(var item in foreign_items_ugmembers)
                {
                    var newexcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    newexcludedSets.Add(EntitySetType.UserGroup);
                    ugmbr_repo.RepoLoadDependOnsRecurs(cntx, item, newexcludedSets.ToArray(), futherDrillSets);
                    ugmbr_repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                entity.ChangedUserGroupMembers = foreign_items_ugmembers;
            }
            // Subgroups are loaded recursively downward with the exclusions unchanged, so the
            // whole subtree is filled. Each subgroup's upward walk excludes UserGroup, so it does
            // not climb back to this group.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroup))
            {
                var foreign_items_parents = _QueryLowerUserGroups(cntx, entity, null, true)
                    .ToArray();
                var parent_repo = new UserGroupRepo();
                foreach(var item in foreign_items_parents)
                {
                    item.GroupDescription = parent_repo.RepoLoadEntityGroupDescription(cntx, item.ID).Item1;
                    item.IsGroupDescriptionLoaded = true;
                    var newexcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    newexcludedSets.Add(EntitySetType.UserGroup);
                    parent_repo.RepoLoadDependOnsRecurs(cntx, item, newexcludedSets.ToArray(), futherDrillSets);
                    parent_repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                entity.ChangedUserGroups = foreign_items_parents;
            }
        }
        /// <summary>
        /// Roots are the groups with a null ParentID. ChildExists is set to true without checking.
        /// The method is an iterator that reads the list without the lock, and changing the list
        /// while the result is enumerated makes the list's enumerator throw.
        /// </summary>
        public override IEnumerable<EntityAbs<UserGroup>> RepoLoadRoots(CallContext cntx)
        {
            foreach (var item in DataList.Where(d => d.ParentID == null))
            {
                var node = new EntityAbs<UserGroup>(item)
                {
                    DataBehind = item.ShallowCopy(false, false),
                    ParentExists = false,
                    ChildExists = true
                };
                yield return node;
            }
        }
        /// <summary>
        /// Returns a node for the stored group whose ID equals the node's ParentID, or null when
        /// the node is a root or the parent is missing.
        /// </summary>
        public override EntityAbs<UserGroup> RepoLoadParent(CallContext cntx, EntityAbs<UserGroup> node)
        {
            var child = DataList.Where(d => d.ID == node.DataBehind.ParentID)
                .SingleOrDefault();
            if (child != null)
                return new EntityAbs<UserGroup>(child) { DataBehind = child.ShallowCopy(false, false), ChildExists = true };
            else
                return null;
        }
        /// <summary>
        /// Yields a node for each group whose ParentID equals the node's ID, lazily and without the
        /// lock, like RepoLoadRoots.
        /// </summary>
        public override IEnumerable<EntityAbs<UserGroup>> RepoLoadChildren(CallContext cntx, EntityAbs<UserGroup> node)
        {
            foreach (var item in DataList.Where(d => d.ParentID == node.DataBehind.ID))
            {
                var node_new = new EntityAbs<UserGroup>(item)
                {
                    DataBehind = item.ShallowCopy(false, false),
                    ParentExists = true,
                    ChildExists = true
                };
                yield return node_new;
            }
        }
        /// <summary>
        /// Walks up from the entity, loading each ancestor's children, then loads the entity's own
        /// children. A negative uplev climbs to the root, and a negative lowlev loads without a
        /// depth limit. For example, with C under B under A and uplev 1, one step reaches B, loads
        /// B's children with C's node put in place of B's fresh child node for C, and returns B.
        /// With uplev 0 the entity's own node is returned.
        /// </summary>
        public override EntityAbs<UserGroup> RepoLoadHierarchyRecurs(CallContext cntx, UserGroup entity, int uplev = -1, int lowlev = -1)
        {
            var text = entity.DistinctString;
            EntityAbs<UserGroup> self = new EntityAbs<UserGroup>(entity) { NodeLabel = text, DataBehind = entity.ShallowCopy(false, false) };
            EntityAbs<UserGroup> result = self;
            EntityAbs<UserGroup> curScp = self;
            EntityAbs<UserGroup> curCdp = null;
            var curlev = 0;
            if (uplev < 0)
            {
                while (true)
                {
                    var upcurScp = RepoLoadParent(cntx, curScp);
                    if (upcurScp == null)
                    {
                        result = curScp;
                        break;
                    }
                    else
                    {
                        // curCdp remembers the node just left, so the parent's child list reuses
                        // it instead of a fresh node for the same group. The subtree built so far
                        // therefore stays attached.
                        curCdp = curScp;
                        curScp = upcurScp;
                        curlev++;
                        if (lowlev < 0)
                            procChilds(cntx, new EntityAbs<UserGroup>[] { curScp }, curCdp);
                        else
                            procSomeChilds(cntx, new EntityAbs<UserGroup>[] { curScp }, curCdp, lowlev, -curlev);
                    }
                }
            }
            else
            {
                while (curlev < uplev)
                {
                    var upcurScp = RepoLoadParent(cntx, curScp);
                    if (upcurScp == null)
                    {
                        result = curScp;
                        break;
                    }
                    else
                    {
                        curCdp = curScp;
                        curScp = upcurScp;
                        curlev++;
                        if (lowlev < 0)
                            procChilds(cntx, new EntityAbs<UserGroup>[] { curScp }, curCdp);
                        else
                            procSomeChilds(cntx, new EntityAbs<UserGroup>[] { curScp }, curCdp, lowlev, -curlev);
                        // result is set only when the requested height is reached. Running out of
                        // parents earlier leaves result at the topmost node found.
                        if (curlev == uplev)
                            result = upcurScp;
                    }
                }
            }
            EntityAbs<UserGroup>[] temp = new EntityAbs<UserGroup>[] { self };
            if (lowlev < 0)
                procChilds(cntx, temp, null);
            else
                procSomeChilds(cntx, temp, null, lowlev, 0);
            return result;
        }

        /// <summary>
        /// Loads children for each given node without a depth limit. ChildExists is set from the
        /// real count and IsChildsLoaded is set to true.
        /// </summary>
        private void procChilds(CallContext cntx, EntityAbs<UserGroup>[] cns_s, EntityAbs<UserGroup> known_cn)
        {
            foreach (var elem_s in cns_s)
            {
                var cns = RepoLoadChildren(cntx, elem_s);
                if (cns != null)
                {
                    var nodes = cns.ToArray();
                    elem_s.ChildExists = nodes.Length > 0;
                    if (elem_s.ChildExists)
                    {
                        elem_s.ChildEntities.AddRange(nodes);
                        if (known_cn == null)
                            procChilds(cntx, nodes, null);
                        else
                        {
                            // The substitution swaps in the already built node wherever a fresh
                            // child is the same group as known_cn, and recursion continues through
                            // that node.
                            var temp = new List<EntityAbs<UserGroup>>();
                            // This goes over the same node objects that were added above.
                            foreach(var node in nodes)
                            {
                                if(node.DataBehind.IsEntityIdentical(known_cn.DataBehind))
                                    temp.Add(known_cn);
                                else
                                    temp.Add(node);
                            }
                            procChilds(cntx, temp.ToArray(), null);
                        }
                    }
                }
                else
                {
                    elem_s.ChildExists = false;
                }
                elem_s.IsChildsLoaded = true;
            }
        }

        /// <summary>
        /// Loads children only while lev is below maxlev. The nodes at the limit are left with
        /// ChildExists true and IsChildsLoaded false, which marks them as expandable but not
        /// loaded. For example, maxlev 1 and lev 0 load one level, and that level's nodes then hit
        /// the else branch.
        /// </summary>
        private void procSomeChilds(CallContext cntx, EntityAbs<UserGroup>[] cns_s, EntityAbs<UserGroup> known_cn, int maxlev, int lev)
        {
            if (lev < maxlev)
            {
                foreach (var elem_s in cns_s)
                {
                    var cns = RepoLoadChildren(cntx, elem_s);
                    if (cns != null)
                    {
                        var nodes = cns.ToArray();
                        elem_s.ChildExists = nodes.Length > 0;
                        if (elem_s.ChildExists)
                        {
                            elem_s.ChildEntities.AddRange(nodes);
                            elem_s.IsChildsLoaded = true;
                            if (known_cn == null)
                                procSomeChilds(cntx, nodes, null, maxlev, lev + 1);
                            else
                            {
                                var temp = new List<EntityAbs<UserGroup>>();
                                foreach(var node in nodes)
                                {
                                    if(node.DataBehind.IsEntityIdentical(known_cn.DataBehind))
                                        temp.Add(known_cn);
                                    else
                                        temp.Add(node);
                                }
                                procSomeChilds(cntx, temp.ToArray(), null, maxlev, lev + 1);
                            }
                        }
                    }
                    else
                    {
                        elem_s.ChildExists = false;
                    }
                    elem_s.IsChildsLoaded = true;
                }
            }
            else
            {
                foreach (var elem_s in cns_s)
                {
                    elem_s.ChildExists = true;
                    elem_s.IsChildsLoaded = false;
                }
            }
        }

        /// <summary>
        /// Without a pointer it counts every stored group. With one, the provider filters the whole
        /// list and the count of the generated query is returned.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var ptr = DataList.Select(d => d);

                if (queryptr == null)
                {
                    return ptr.Count();
                }

                var qryprvdr = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                qryprvdr.Source = ptr;
                var success = false;
                ptr = qryprvdr.GenQuery(cntx, null, out success);
                if (success)
                    return ptr.Count();
                else
                    throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Returns the live stored groups. RepoQueryAll returns copies.
        /// </summary>
        public override IEnumerable<UserGroup> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, false);
        }

        private IEnumerable<UserGroup> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserGroup> ptr;
                if (queryptr == null)
                {
                    // Query results here are gathered into lists before the lock ends, so later
                    // changes to the shared list do not reach them.
                    ptr = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
                    if (maxcount != null)
                        ptr = ptr.Take(maxcount.Value);
                    return ptr.ToList();
                }

                // The maxcount limit is applied after GenQuery, so it cuts the filtered and sorted
                // sequence and not the raw list.
                ptr = DataList.Select(d => d);
                var qryprvdr = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                qryprvdr.Source = ptr;
                var success = false;
                ptr = qryprvdr.GenQuery(cntx, null, out success);
                if (success)
                {
                    if (maxcount != null)
                        ptr = ptr.Take(maxcount.Value);
                    return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                else
                    throw new Exception("syntax error");
            }
        }

        public override IEnumerable<UserGroup> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, true);
        }

        /// <summary>
        /// Each constraint wrap that is null leaves its key unfiltered. For example, setting only
        /// ApplicationIDWrap to a1 counts that application's groups under any type or parent.
        /// </summary>
        public override long RepoConstraintQueryCount(CallContext cntx, UserGroupSetConstraints constraints, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var ptr = DataList
                    .Where(d => constraints.ApplicationIDWrap == null ? true : d.ApplicationID == constraints.ApplicationIDWrap.KeyValue)
                    .Where(d => constraints.GroupTypeIDWrap == null ? true : d.GroupTypeID == constraints.GroupTypeIDWrap.KeyValue)
                    .Where(d => constraints.ParentIDWrap == null ? true : d.ParentID == constraints.ParentIDWrap.KeyValue);

                if (queryptr == null)
                {
                    return ptr.Count();
                }

                var qryprvdr = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                qryprvdr.Source = ptr;
                var success = false;
                ptr = qryprvdr.GenQuery(cntx, null, out success);
                if (success)
                    return ptr.Count();
                else
                    throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Reports only the constraint sets that match at least one group, together with their
        /// index and count. For example, sets matching 2, 0 and 5 groups give [(0,2),(2,5)], so
        /// indexes can skip.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserGroupSetConstraints[] cnstSets, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var keylist = new List<ConstraintsPtr>();
                for (var i = 0; i < cnstSets.Length; i++)
                {
                    // Each iteration captures its own constraint set, and Count runs the query
                    // before the next iteration.
                    var cnstSet = cnstSets[i];
                    var ptr = DataList
                        .Where(d => cnstSet.ApplicationIDWrap == null ? true : d.ApplicationID == cnstSet.ApplicationIDWrap.KeyValue)
                        .Where(d => cnstSet.GroupTypeIDWrap == null ? true : d.GroupTypeID == cnstSet.GroupTypeIDWrap.KeyValue)
                        .Where(d => cnstSet.ParentIDWrap == null ? true : d.ParentID == cnstSet.ParentIDWrap.KeyValue);

                    if (queryptr == null)
                    {
                        var count = ptr.Count();
                        if (count > 0)
                            keylist.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = count });
                        continue;
                    }

                    var qryprvdr = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                    qryprvdr.Source = ptr;
                    var success = false;
                    ptr = qryprvdr.GenQuery(cntx, null, out success);
                    if (success)
                    {
                        var count = ptr.Count();
                        if (count > 0)
                            keylist.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = count });
                    }
                    else
                        throw new Exception("syntax error");
                }
                return keylist.ToArray();
            }
        }

        /// <summary>
        /// Returns live stored groups that match the constraints. RepoConstraintQueryAll returns
        /// copies.
        /// </summary>
        public override IEnumerable<UserGroup> RepoConstraintQuery(CallContext cntx, UserGroupSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, shallowCopy: false);
        }

        /// <summary>
        /// Builds the same three optional key filters in both branches. With a pointer, the
        /// provider then filters them further, and maxcount is applied afterwards.
        /// </summary>
        private IEnumerable<UserGroup> _ConstraintQuery(CallContext cntx, UserGroupSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            IEnumerable<UserGroup> ptr;
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    ptr = DataList
                        .Where(d => constraints.ApplicationIDWrap == null ? true : d.ApplicationID == constraints.ApplicationIDWrap.KeyValue)
                        .Where(d => constraints.GroupTypeIDWrap == null ? true : d.GroupTypeID == constraints.GroupTypeIDWrap.KeyValue)
                        .Where(d => constraints.ParentIDWrap == null ? true : d.ParentID == constraints.ParentIDWrap.KeyValue)
                        .Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
                    if (maxcount != null)
                        ptr = ptr.Take(maxcount.Value);
                    return ptr.ToList();
                }

                ptr = DataList
                    .Where(d => constraints.ApplicationIDWrap == null ? true : d.ApplicationID == constraints.ApplicationIDWrap.KeyValue)
                    .Where(d => constraints.GroupTypeIDWrap == null ? true : d.GroupTypeID == constraints.GroupTypeIDWrap.KeyValue)
                    .Where(d => constraints.ParentIDWrap == null ? true : d.ParentID == constraints.ParentIDWrap.KeyValue);

                var qryprvdr = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                qryprvdr.Source = ptr;
                var success = false;
                ptr = qryprvdr.GenQuery(cntx, null, out success);
                if (success)
                {
                    if (maxcount != null)
                        ptr = ptr.Take(maxcount.Value);
                    return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                else
                    throw new Exception("syntax error");
            }
        }

        public override IEnumerable<UserGroup> RepoConstraintQueryAll(CallContext cntx, UserGroupSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, shallowCopy: true);
        }

        /// <summary>
        /// queryptr is required here, because it is dereferenced without a check, and prevlast is
        /// passed to GenQuery. If maxblocks is given and the items exceed maxblocks times pagesize,
        /// exactly maxblocks full pages are built and the block is not the last. Otherwise the page
        /// count is rounded up. For example, 23 items with pagesize 10 give pages of 10, 10 and 3.
        /// pagesize must be non-zero, since it is used as a divisor.
        /// </summary>
        public override UserGroupPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserGroup prevlast, int? maxblocks = null)
        {
            lock (SyncRoot)
            {
                var ptr = DataList.Select(d => d);
                var qryprvdr = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                qryprvdr.Source = ptr;
                var success = false;
                ptr = qryprvdr.GenQuery(cntx, prevlast, out success);
                if (!success)
                    throw new Exception("syntax error");

                var totalItems = ptr.Count();
                int nBlocks, nRest;
                bool isLast;
                if (maxblocks.HasValue)
                {
                    if (totalItems > maxblocks.Value * pagesize)
                    {
                        nBlocks = maxblocks.Value;
                        nRest = 0;
                        isLast = false;
                    }
                    else
                    {
                        nRest = totalItems % pagesize;
                        nBlocks = nRest != 0 ? totalItems / pagesize + 1 : totalItems / pagesize;
                        isLast = true;
                    }
                }
                else
                {
                    nRest = totalItems % pagesize;
                    nBlocks = nRest != 0 ? totalItems / pagesize + 1 : totalItems / pagesize;
                    isLast = true;
                }

                var pageBlocks = new UserGroupPageBlock();
                pageBlocks.TotalEntities = totalItems;
                // TotalPages is rounded up over all the items and does not depend on maxblocks.
                // For example, 23 items with pagesize 10 give 3 pages.
                pageBlocks.TotalPages = totalItems % pagesize == 0 ? totalItems / pagesize : totalItems / pagesize + 1;

                if (nBlocks > 0)
                {
                    var buffer = new List<UserGroup>();
                    for (var i = 0; i < nBlocks; i++)
                    {

                        // Only the final page can be short, and only when there is a remainder.
                        // For example, page 2 of 23 items takes 3.
                        var take = i < nBlocks - 1 ? pagesize : nRest == 0 ? pagesize : nRest;
                        // Each page stores copies of only its first and last items, found by
                        // position. For page i these are items i*pagesize and i*pagesize+take-1,
                        // such as 20 and 22 for page 2 above.
                        var itemFirst = i == 0 ? ptr.Take(1).Single() : ptr.Skip(i * pagesize).Take(1).Single();
                        buffer.Add(itemFirst.ShallowCopy(false, false));
                        var itemLast = ptr.Skip(i * pagesize + take - 1).Take(1).Single();
                        buffer.Add(itemLast.ShallowCopy(false, false));
                    }

                    var pages = new List<UserGroupPage>();
                    // buffer holds pairs of first and last items, so every two entries make one
                    // page, indexed from zero.
                    for (var i = 0; i < buffer.Count; i += 2)
                    {
                        var page = new UserGroupPage(0)
                        {
                            Index_ = i / 2,
                            FirstItem = buffer[i],
                            LastItem = buffer[i + 1]
                        };

                        pages.Add(page);
                    }
                    pageBlocks.IsLastBlock = isLast;
                    // When the count did not already mark the last block, the flag is recomputed
                    // from buffer.Count, which holds two entries per page, compared with
                    // maxblocks.
                    if (maxblocks.HasValue && !pageBlocks.IsLastBlock)
                        pageBlocks.IsLastBlock = buffer.Count < maxblocks.Value;

                    if (pageBlocks.IsLastBlock && pages.Count > 0)
                        pages[pages.Count - 1].IsLastPage = true;

                    pageBlocks.Pages = pages.ToArray();
                    pageBlocks.BlockCount = pages.Count;
                }
                else
                {
                    // With no items, one empty placeholder page is returned, BlockCount is 0 and
                    // the block is marked last.
                    pageBlocks.BlockCount = 0;
                    pageBlocks.IsLastBlock = true;
                    pageBlocks.Pages = new UserGroupPage[1] { new UserGroupPage(0) };
                }
                return pageBlocks;
            }
        }

        /// <summary>
        /// queryptr is required, and prevlast is passed to GenQuery. At most pagesize items are
        /// listed while the lock is held. The final Select is deferred, so the copies are made only
        /// when the caller enumerates the result, after the lock has been released.
        /// </summary>
        public override IEnumerable<UserGroup> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserGroup prevlast)
        {
            lock (SyncRoot)
            {
                var ptr = DataList.Select(d => d);
                var qryprvdr = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                qryprvdr.Source = ptr;
                var success = false;
                ptr = qryprvdr.GenQuery(cntx, prevlast, out success);
                if (!success)
                    throw new Exception("syntax error");

                var toReturn = (ptr.Count() > pagesize ? ptr.Select(d => d).Take(pagesize).ToList() : ptr.ToList())
                    .Select(d => d.ShallowCopy(false, false));

                return toReturn;
            }
        }

    }


}
