/*
 * Keeps roles in one static list guarded by one static lock. The public Repo methods take that
 * lock and hand off to private helpers, which recurse without locking again. A save first writes a
 * role's changed application and parent role, then checks its foreign keys against the other
 * stores' static lists, then adds the role to the list or merges it into the stored one. Last, the
 * save writes the role's pending child lists using the role's final ID. Removal cascades through
 * the dependent stores and all descendant roles. Graph loading fills the upper references and the
 * Changed child lists that a later save writes back, and queries and paging run the SortToken's
 * query provider over the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    /// <summary>
    /// In-memory store of the roles. The list and its lock are static, so every instance shares
    /// one store. Roles hang under an application and optionally under a parent role.
    /// </summary>
    public class RoleRepo : RoleRepoBase
    {
        /// <summary>
        /// A single lock object for every instance. C# locks are re-entrant on the same thread, so
        /// the nested RepoLookupByKey and RepoLoadEntityDescription calls made while the lock is
        /// held do not deadlock.
        /// </summary>
        static object SyncRoot = new object();

        /// <summary>
        /// Stays null until DataList is first read. InitRelationship and ResetRelationship test
        /// this field directly, so they do not create an empty list.
        /// </summary>
        internal static List<Role> _dataList = null;
        internal static List<Role> DataList
        {
            get { return _dataList ?? (_dataList = new List<Role>()); }
        }

        /// <summary>
        /// Wires lazy loaders of the upper references and live child queries on every stored role
        /// after bulk loading. Each key is copied to a local so each closure keeps its own value.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null)
                return;
            foreach (var item in _dataList.Select(d => d))
            {
                var e_ApplicationID = item.ApplicationID;
                // Each closure looks up Application_Repo.DataList only when it is called, so it
                // sees applications added or removed after wiring. SingleOrDefault throws if two
                // applications share the ID.
                item.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
                var e_ParentID = item.ParentID;
                item.AutoLoadUpperRef = () => RoleRepo.DataList.Where(d => d.ID == e_ParentID).SingleOrDefault();

                var e_ID = item.ID;
                // These are deferred LINQ queries, not snapshots. Each enumeration re-reads the
                // other lists, so children added later show up without rewiring.
                item.RoleEnum = RoleRepo.DataList.Where(d => d.ParentID == e_ID);
                item.UserGroupAdminRoleEnum = UserGroupAdminRoleRepo.DataList.Where(d => d.RoleID == e_ID);
                item.UsersInRoleEnum = UsersInRoleRepo.DataList.Where(d => d.RoleID == e_ID);
                item.UsersRoleHistoryEnum = UsersRoleHistoryRepo.DataList.Where(d => d.RoleID == e_ID);
                item.DistinctString = null;
            }
        }

        /// <summary>
        /// Detaches the upper references and their loaders, for example before reloading data.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null)
                return;
            foreach (var item in _dataList.Select(d => d))
            {
                // Only the upper links and their loaders are cleared. The child queries wired by
                // InitRelationship stay in place.
                item.DistinctString = null;
                item.Application_Ref = null;
                item.AutoLoadApplication_Ref = null;
                item.UpperRef = null;
                item.AutoLoadUpperRef = null;
            }
        }

        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

        /// <summary>
        /// Returns true for every context.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }

        public override RoleUpdateResult RepoAddOrUpdate(CallContext cntx, Role entity)
        {
            // The parent and child roles saved from inside _repoAddOrUpdate all run under this one
            // lock acquisition.
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

        /// <summary>
        /// Referenced application and parent role are saved first so their keys exist, then the
        /// foreign keys are checked, then the role is inserted or merged, and last its changed
        /// children are saved with this role's final ID.
        /// </summary>
        private RoleUpdateResult _repoAddOrUpdate(CallContext cntx, Role entity)
        {
            // OpStatus starts at zero and gains bits as the steps run. UpdatedItem is the caller's
            // own object, not the stored item.
            var result = new RoleUpdateResult() { UpdatedItem = entity };

            // An application reference that is persisted and unchanged is not saved again; only
            // the key check further down applies to it.
            if (entity.Application_Ref != null && (entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted))
            {
                var foreign_repo = base.RDBContext.CreateApplication_Repo();
                var saveres = foreign_repo.RepoAddOrUpdate(cntx, entity.Application_Ref);
                // With no saved item or a conflict, this role is returned with
                // ForeignKeyConflicted (2048) and ConflictItem set to itself, and nothing of it is
                // stored.
                if (saveres.ConflictItem != null || saveres.UpdatedItem == null)
                {
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.ConflictItem = entity;
                    return result;
                }
                // Any of the bits 4, 32, 2048 or 4096 in the related result stops the save. For
                // example, an application save returning 32 gives this role OpStatus 2048 with
                // RelatedOpStatus 32.
                if ((saveres.OpStatus & UpdateStatus.Duplicated) != 0 || (saveres.OpStatus & UpdateStatus.Ignored) != 0
                    || (saveres.OpStatus & UpdateStatus.ForeignKeyConflicted) != 0 || (saveres.OpStatus & UpdateStatus.RelationshipConflicted) != 0)
                {
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.RelatedOpStatus = saveres.OpStatus;
                    return result;
                }
                // The role takes the saved application's ID. ForeignKeyModified (128) is added
                // only if that save also reported KeyModified (8).
                if (entity.ApplicationID != saveres.UpdatedItem.ID)
                {
                    entity.ApplicationID = saveres.UpdatedItem.ID;
                    if ((saveres.OpStatus & UpdateStatus.KeyModified) != 0)
                        result.OpStatus |= UpdateStatus.ForeignKeyModified;
                }
            }

            // Same sequence as for the application, applied to the parent role.
            if (entity.UpperRef != null && (entity.UpperRef.IsEntityChanged || !entity.UpperRef.IsPersisted))
            {
                // The parent role is saved by recursing into this method; the lock is already held.
                var saveres = _repoAddOrUpdate(cntx, entity.UpperRef);
                if (saveres.ConflictItem != null || saveres.UpdatedItem == null)
                {
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.ConflictItem = entity;
                    return result;
                }
                if ((saveres.OpStatus & UpdateStatus.Duplicated) != 0 || (saveres.OpStatus & UpdateStatus.Ignored) != 0
                    || (saveres.OpStatus & UpdateStatus.ForeignKeyConflicted) != 0 || (saveres.OpStatus & UpdateStatus.RelationshipConflicted) != 0)
                {
                    result.OpStatus |= UpdateStatus.ForeignKeyConflicted;
                    result.RelatedOpStatus = saveres.OpStatus;
                    return result;
                }
                // ParentID is compared with null further down, so a role without a parent skips
                // this block and the parent check.
                if (entity.ParentID != saveres.UpdatedItem.ID)
                {
                    entity.ParentID = saveres.UpdatedItem.ID;
                    if ((saveres.OpStatus & UpdateStatus.KeyModified) != 0)
                        result.OpStatus |= UpdateStatus.ForeignKeyModified;
                }
            }

            // ParentID is optional: only a non-null one has to name a stored role.
            if (Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault() == null
                || (entity.ParentID != null && DataList.Where(d => d.ID == entity.ParentID).SingleOrDefault() == null))
            {
                // With IgnoreInvalideItems the role comes back with Ignored (32) and is not stored
                // or marked persisted; otherwise the save throws.
                if (cntx.IgnoreInvalideItems)
                {
                    result.OpStatus |= UpdateStatus.Ignored;
                    return result;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            entity.NormalizeValues();

            // The role is matched by ID alone. An add happens only when no match is found, which
            // keeps IDs unique, and SingleOrDefault depends on that uniqueness.
            var repoitem = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();
            if (repoitem == null)
            {
                // The list receives the object ShallowCopy returns, not the caller's entity. The
                // role keeps whatever ID the caller gave it, because no key is allocated here.
                repoitem = entity.ShallowCopy(false, false);
                DataList.Add(repoitem);

                // The new stored item gets the same closures and child queries that
                // InitRelationship wires on loaded items.
                var e_ApplicationID = repoitem.ApplicationID;
                repoitem.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
                var e_ParentID = repoitem.ParentID;
                repoitem.AutoLoadUpperRef = () => RoleRepo.DataList.Where(d => d.ID == e_ParentID).SingleOrDefault();

                var e_ID = repoitem.ID;
                repoitem.RoleEnum = RoleRepo.DataList.Where(d => d.ParentID == e_ID);
                repoitem.UserGroupAdminRoleEnum = UserGroupAdminRoleRepo.DataList.Where(d => d.RoleID == e_ID);
                repoitem.UsersInRoleEnum = UsersInRoleRepo.DataList.Where(d => d.RoleID == e_ID);
                repoitem.UsersRoleHistoryEnum = UsersRoleHistoryRepo.DataList.Where(d => d.RoleID == e_ID);

                repoitem.IsPersisted = true;
                repoitem.IsEntityChanged = false;
                repoitem.DistinctString = null;

                // OpStatus may already carry ForeignKeyModified, so the event can receive 1 | 128
                // = 129. The event is given the caller's entity, not the stored item.
                result.OpStatus |= UpdateStatus.AddedNew;
                RDBContext.OnEntityUpdated(EntitySetType.Role, result.OpStatus, entity);
            }
            else
            {
                // Only these three tracked flags decide whether a merge happens.
                var modified = entity.IsRolePriorityModified || entity.IsDescriptionModified || entity.IsDisplayNameModified;
                // A merge is allowed when the entity came from the store, when the context allows
                // overwriting, or when nothing changed. An unsaved role reusing a stored ID with a
                // changed DisplayName and OverrideExisting false goes to the denied branch.
                if (entity.IsPersisted || cntx.OverrideExisting || !modified)
                {
                    if (modified)
                    {
                        // The description loads separately; an unloaded one keeps the stored value.
                        if (!entity.IsDescriptionLoaded)
                            entity.Description = repoitem.Description;
                        // The flags cleared next belong to the stored item, so it is left clean
                        // after the merge.
                        Role.MergeChanges(entity, repoitem);
                        repoitem.IsRolePriorityModified = false;
                        repoitem.IsDescriptionModified = false;
                        repoitem.IsDisplayNameModified = false;
                        result.OpStatus |= UpdateStatus.Updated;
                        RDBContext.OnEntityUpdated(EntitySetType.Role, result.OpStatus, entity);
                    }
                    else
                        result.OpStatus |= UpdateStatus.PartialUpdated;
                }
                else
                {
                    // With IgnoreInvalideItems, Duplicated (4) is returned, but execution still
                    // falls through to mark the entity persisted and save its children.
                    if (cntx.IgnoreInvalideItems)
                        result.OpStatus |= UpdateStatus.Duplicated;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
            }
            // Every path that reaches this point marks the caller's entity as saved and clean;
            // only the early returns above leave it untouched.
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsRolePriorityModified = false;
            entity.IsDescriptionModified = false;
            entity.IsDisplayNameModified = false;

            // Each child is given this role's ID before it is saved. The child save results are
            // thrown away, so a failed child does not show in this role's OpStatus.
            if (entity.ChangedRoles != null)
            {
                foreach (var item in entity.ChangedRoles)
                {
                    item.ParentID = entity.ID;
                    _repoAddOrUpdate(cntx, item);
                }
                // The pending list is cleared so that a second save of the same entity does not
                // write these children again.
                entity.ChangedRoles = null;
            }
            if (entity.ChangedUserGroupAdminRoles != null)
            {
                // The other stores are reached through RDBContext, and each child is saved with
                // this role's final ID as its RoleID.
                var foreign_repo = base.RDBContext.CreateUserGroupAdminRoleRepo();
                foreach (var item in entity.ChangedUserGroupAdminRoles)
                {
                    item.RoleID = entity.ID;
                    foreign_repo.RepoAddOrUpdate(cntx, item);
                }
                entity.ChangedUserGroupAdminRoles = null;
            }
            if (entity.ChangedUsersInRoles != null)
            {
                var foreign_repo = base.RDBContext.CreateUsersInRoleRepo();
                foreach (var item in entity.ChangedUsersInRoles)
                {
                    item.RoleID = entity.ID;
                    foreign_repo.RepoAddOrUpdate(cntx, item);
                }
                entity.ChangedUsersInRoles = null;
            }
            if (entity.ChangedUsersRoleHistorys != null)
            {
                var foreign_repo = base.RDBContext.CreateUsersRoleHistoryRepo();
                foreach (var item in entity.ChangedUsersRoleHistorys)
                {
                    item.RoleID = entity.ID;
                    foreign_repo.RepoAddOrUpdate(cntx, item);
                }
                entity.ChangedUsersRoleHistorys = null;
            }
            return result;
        }

        public override void RepoRemove(CallContext cntx, Role entity)
        {
            // The whole cascade, including recursion into descendant roles, runs under this one
            // lock acquisition.
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }

        /// <summary>
        /// Dependants in the other stores and all descendant roles are removed before the role.
        /// </summary>
        void _repoRemove(CallContext cntx, Role entity)
        {
            var repo_UserGroupAdminRole = base.RDBContext.CreateUserGroupAdminRoleRepo();
            // ToArray collects the matches before any removal. A List<T> that changes while it is
            // being enumerated makes the enumeration throw.
            foreach (var item in UserGroupAdminRoleRepo.DataList.Where(d => d.RoleID == entity.ID).ToArray())
                repo_UserGroupAdminRole.RepoRemove(cntx, item);
            var repo_UsersInRole = base.RDBContext.CreateUsersInRoleRepo();
            foreach (var item in UsersInRoleRepo.DataList.Where(d => d.RoleID == entity.ID).ToArray())
                repo_UsersInRole.RepoRemove(cntx, item);
            var repo_UsersRoleHistory = base.RDBContext.CreateUsersRoleHistoryRepo();
            foreach (var item in UsersRoleHistoryRepo.DataList.Where(d => d.RoleID == entity.ID).ToArray())
                repo_UsersRoleHistory.RepoRemove(cntx, item);
            // Descendants go depth first. For a chain A over B over C, removing A takes away C,
            // then B, then A.
            foreach (var item in DataList.Where(d => d.ParentID == entity.ID).ToArray())
                _repoRemove(cntx, item);

            // If the role is not in the list, nothing is removed and no event is raised, but its
            // dependants have already been removed.
            int index = DataList.FindIndex(d => d.ID == entity.ID);
            if (index != -1)
            {
                // The closures and child queries are cleared before the item leaves the list.
                DataList[index].AutoLoadApplication_Ref = null;
                DataList[index].AutoLoadUpperRef = null;
                DataList[index].RoleEnum = null;
                DataList[index].UserGroupAdminRoleEnum = null;
                DataList[index].UsersInRoleEnum = null;
                DataList[index].UsersRoleHistoryEnum = null;
                DataList.RemoveAt(index);
                // The event reports Deleted (256) with the caller's entity, not the stored item.
                RDBContext.OnEntityUpdated(EntitySetType.Role, UpdateStatus.Deleted, entity);
            }
        }

        public override Role RepoLookupByKey(CallContext cntx, int _ID)
        {
            lock (SyncRoot)
            {
                // The caller gets the object from ShallowCopy, or null when no role has the ID.
                return DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
            }
        }

        /// <summary>
        /// The lock is taken per call inside, not across the whole load, so the parts of the graph
        /// are read one after another.
        /// </summary>
        public override Role RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            var entity = RepoLookupByKey(cntx, _ID);
            if (entity == null)
                return null;
            // RepoLookupByKey's copy has no description flagged as loaded, so the description is
            // fetched here and the flag is set.
            entity.Description = RepoLoadEntityDescription(cntx, _ID).Item1;
            entity.IsDescriptionLoaded = true;
            RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
            return entity;
        }

        public override List<Role> RepoLookupByNature(CallContext cntx, int _ID)
        {
            lock (SyncRoot)
            {
                // Returns zero or one role as long as IDs stay unique.
                return DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false, false)).ToList();
            }
        }

        public override Tuple<string, bool> RepoLoadEntityDescription(CallContext cntx, int _ID)
        {
            lock (SyncRoot)
            {
                var item = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                // Item2 tells a missing role apart from a null description.
                return item == null ? new Tuple<string, bool>(null, false) : new Tuple<string, bool>(item.Description, true);
            }
        }

        /// <summary>
        /// Writes straight to the stored item. It raises no event, sets no modified flag, and does
        /// nothing for an unknown ID.
        /// </summary>
        public override void RepoUpdateEntityDescription(CallContext cntx, int _ID, string data)
        {
            lock (SyncRoot)
            {
                var item = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                if (item != null)
                    item.Description = data;
            }
        }

        public override Application_ LoadUpperApplication_Ref(CallContext cntx, Role entity)
        {
            lock (SyncRoot)
            {
                // Returns the object ShallowCopy gives, or null when the application is not
                // stored.
                return Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
            }
        }

        public override Role LoadUpperUpperRef(CallContext cntx, Role entity)
        {
            lock (SyncRoot)
            {
                // A null ParentID matches no stored role, so the result is null.
                return DataList.Where(d => d.ID == entity.ParentID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
            }
        }

        /// <summary>
        /// Loads the upper references recursively; a set listed in excludedSets is skipped, which
        /// cuts the walk.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, Role entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null)
                return;
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Application_))
            {
                // This repo is constructed directly, not created through RDBContext as in the save
                // path.
                var repo = new Application_Repo();
                if (entity.Application_Ref == null)
                    entity.Application_Ref = LoadUpperApplication_Ref(cntx, entity);
                // The application's own upper references load first, through its repo, with the
                // same exclusions.
                repo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);
                // SingleOrDefault throws if futherDrillSets lists Application_ more than once.
                var drillSet = futherDrillSets == null ? null : futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();
                if (drillSet != null)
                {
                    // Adding Role to the exclusions stops the application's dependents load from
                    // coming back down into roles. The drill set's RelatedSets are excluded as
                    // well.
                    var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    exsets.Add(EntitySetType.Role);
                    if (drillSet.RelatedSets != null && drillSet.RelatedSets.Length > 0)
                        exsets.AddRange(drillSet.RelatedSets);
                    repo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, exsets.ToArray(), futherDrillSets);
                }
            }
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Role))
            {
                // A parent reference that is already attached is kept and not loaded again.
                if (entity.ParentID != null && entity.UpperRef == null)
                    entity.UpperRef = LoadUpperUpperRef(cntx, entity);
                if (entity.UpperRef != null)
                {
                    // The description is fetched only once per parent object.
                    if (!entity.UpperRef.IsDescriptionLoaded)
                    {
                        entity.UpperRef.Description = RepoLoadEntityDescription(cntx, entity.UpperRef.ID).Item1;
                        entity.UpperRef.IsDescriptionLoaded = true;
                    }
                    // The walk climbs parent by parent until a role has a null ParentID or its
                    // parent is not stored.
                    RepoLoadDependOnsRecurs(cntx, entity.UpperRef, excludedSets, futherDrillSets);
                }
            }
        }

        /// <summary>
        /// Loads each kind of child as copies with their own graphs and puts them in the Changed*
        /// properties.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, Role entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null)
                return;
            // The copy of the exclusions with Role added is used for the children's upward walks,
            // so a child does not climb back to this role.
            var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
            exsets.Add(EntitySetType.Role);
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Role))
            {
                var items = _QueryLowerRoles(cntx, entity, null, true).ToArray();
                foreach (var item in items)
                {
                    item.Description = RepoLoadEntityDescription(cntx, item.ID).Item1;
                    item.IsDescriptionLoaded = true;
                    // Role is excluded on the way up, but the original exclusions are passed on
                    // the way down so that grandchildren still load.
                    RepoLoadDependOnsRecurs(cntx, item, exsets.ToArray(), futherDrillSets);
                    RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                // Putting the loaded children in ChangedRoles means a later save of this role
                // writes them back through _repoAddOrUpdate.
                entity.ChangedRoles = items;
            }
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroupAdminRole))
            {
                var items = _QueryLowerUserGroupAdminRoles(cntx, entity, null, true).ToArray();
                // The repos for the other child kinds are constructed directly, as is the
                // Application_Repo above.
                var repo = new UserGroupAdminRoleRepo();
                foreach (var item in items)
                {
                    repo.RepoLoadDependOnsRecurs(cntx, item, exsets.ToArray(), futherDrillSets);
                    repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                entity.ChangedUserGroupAdminRoles = items;
            }
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UsersInRole))
            {
                var items = _QueryLowerUsersInRoles(cntx, entity, null, true).ToArray();
                var repo = new UsersInRoleRepo();
                foreach (var item in items)
                {
                    repo.RepoLoadDependOnsRecurs(cntx, item, exsets.ToArray(), futherDrillSets);
                    repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                entity.ChangedUsersInRoles = items;
            }
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UsersRoleHistory))
            {
                var items = _QueryLowerUsersRoleHistorys(cntx, entity, null, true).ToArray();
                var repo = new UsersRoleHistoryRepo();
                foreach (var item in items)
                {
                    repo.RepoLoadDependOnsRecurs(cntx, item, exsets.ToArray(), futherDrillSets);
                    repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }
                entity.ChangedUsersRoleHistorys = items;
            }
        }

        public override IEnumerable<Role> RepoQueryLowerRoles(CallContext cntx, Role entity, SortToken queryptr)
        {
            // The Lower variants return the stored objects themselves, so changes made to them
            // reach the store without a save. The All variants return copies.
            return _QueryLowerRoles(cntx, entity, queryptr, false);
        }

        public override IEnumerable<Role> RepoQueryAllLowerRoles(CallContext cntx, Role entity, SortToken queryptr)
        {
            return _QueryLowerRoles(cntx, entity, queryptr, true);
        }

        private IEnumerable<Role> _QueryLowerRoles(CallContext cntx, Role entity, SortToken queryptr, bool shallowCopy)
        {
            lock (SyncRoot)
            {
                IEnumerable<Role> ptr = DataList.Where(d => d.ParentID == entity.ID);
                if (queryptr != null)
                {
                    // The provider's Source is set on every call. The lock around this block keeps
                    // two callers from swapping Source in the middle of a query.
                    var qprv = queryptr.Provider as RoleRepoBase.QueryProvider;
                    qprv.Source = ptr;
                    bool success;
                    ptr = qprv.GenQuery(cntx, null, out success);
                    if (!success)
                        throw new Exception("syntax error");
                }
                // ToList runs the query and makes the copies inside the lock, before the list is
                // returned.
                return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
            }
        }

        public override IEnumerable<UserGroupAdminRole> RepoQueryLowerUserGroupAdminRoles(CallContext cntx, Role entity, SortToken queryptr)
        {
            return _QueryLowerUserGroupAdminRoles(cntx, entity, queryptr, false);
        }

        public override IEnumerable<UserGroupAdminRole> RepoQueryAllLowerUserGroupAdminRoles(CallContext cntx, Role entity, SortToken queryptr)
        {
            return _QueryLowerUserGroupAdminRoles(cntx, entity, queryptr, true);
        }

        private IEnumerable<UserGroupAdminRole> _QueryLowerUserGroupAdminRoles(CallContext cntx, Role entity, SortToken queryptr, bool shallowCopy)
        {
            lock (SyncRoot)
            {
                // Same steps as _QueryLowerRoles, matched on RoleID against the UserGroupAdminRole
                // store's list.
                IEnumerable<UserGroupAdminRole> ptr = UserGroupAdminRoleRepo.DataList.Where(d => d.RoleID == entity.ID);
                if (queryptr != null)
                {
                    var qprv = queryptr.Provider as UserGroupAdminRoleRepoBase.QueryProvider;
                    qprv.Source = ptr;
                    bool success;
                    ptr = qprv.GenQuery(cntx, null, out success);
                    if (!success)
                        throw new Exception("syntax error");
                }
                return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
            }
        }

        public override IEnumerable<UsersInRole> RepoQueryLowerUsersInRoles(CallContext cntx, Role entity, SortToken queryptr)
        {
            return _QueryLowerUsersInRoles(cntx, entity, queryptr, false);
        }

        public override IEnumerable<UsersInRole> RepoQueryAllLowerUsersInRoles(CallContext cntx, Role entity, SortToken queryptr)
        {
            return _QueryLowerUsersInRoles(cntx, entity, queryptr, true);
        }

        private IEnumerable<UsersInRole> _QueryLowerUsersInRoles(CallContext cntx, Role entity, SortToken queryptr, bool shallowCopy)
        {
            lock (SyncRoot)
            {
                // Same steps as _QueryLowerRoles, matched on RoleID against the UsersInRole
                // store's list.
                IEnumerable<UsersInRole> ptr = UsersInRoleRepo.DataList.Where(d => d.RoleID == entity.ID);
                if (queryptr != null)
                {
                    var qprv = queryptr.Provider as UsersInRoleRepoBase.QueryProvider;
                    qprv.Source = ptr;
                    bool success;
                    ptr = qprv.GenQuery(cntx, null, out success);
                    if (!success)
                        throw new Exception("syntax error");
                }
                return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
            }
        }

        public override IEnumerable<UsersRoleHistory> RepoQueryLowerUsersRoleHistorys(CallContext cntx, Role entity, SortToken queryptr)
        {
            return _QueryLowerUsersRoleHistorys(cntx, entity, queryptr, false);
        }

        public override IEnumerable<UsersRoleHistory> RepoQueryAllLowerUsersRoleHistorys(CallContext cntx, Role entity, SortToken queryptr)
        {
            return _QueryLowerUsersRoleHistorys(cntx, entity, queryptr, true);
        }

        private IEnumerable<UsersRoleHistory> _QueryLowerUsersRoleHistorys(CallContext cntx, Role entity, SortToken queryptr, bool shallowCopy)
        {
            lock (SyncRoot)
            {
                // Same steps as _QueryLowerRoles, matched on RoleID against the UsersRoleHistory
                // store's list.
                IEnumerable<UsersRoleHistory> ptr = UsersRoleHistoryRepo.DataList.Where(d => d.RoleID == entity.ID);
                if (queryptr != null)
                {
                    var qprv = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                    qprv.Source = ptr;
                    bool success;
                    ptr = qprv.GenQuery(cntx, null, out success);
                    if (!success)
                        throw new Exception("syntax error");
                }
                return ptr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
            }
        }

        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                // Count runs the whole filter while the lock is still held.
                return _Filter(cntx, DataList.Select(d => d), queryptr, null).Count();
            }
        }

        public override IEnumerable<Role> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            // Like RepoQuery, RepoConstraintQuery returns stored objects; RepoQueryAll and
            // RepoConstraintQueryAll return copies.
            return _Query(cntx, DataList.Select(d => d), queryptr, maxcount, false);
        }

        public override IEnumerable<Role> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, DataList.Select(d => d), queryptr, maxcount, true);
        }

        private static IEnumerable<Role> _Constrained(RoleSetConstraints constraints)
        {
            // A null wrap means no limit on that key. With ApplicationIDWrap set to 5 and
            // ParentIDWrap null, the result is every role of application 5 at any level.
            return DataList.Where(d => (constraints.ApplicationIDWrap == null || d.ApplicationID == constraints.ApplicationIDWrap.KeyValue)
                && (constraints.ParentIDWrap == null || d.ParentID == constraints.ParentIDWrap.KeyValue));
        }

        public override long RepoConstraintQueryCount(CallContext cntx, RoleSetConstraints constraints, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                return _Filter(cntx, _Constrained(constraints), queryptr, null).Count();
            }
        }

        /// <summary>
        /// Constraint sets without matches are left out; FkeysIndex keeps each set's position.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, RoleSetConstraints[] cnstSets, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var result = new List<ConstraintsPtr>();
                // For three sets with match counts 2, 0 and 3, the result has two entries, with
                // FkeysIndex 0 and FkeysIndex 2.
                for (int i = 0; i < cnstSets.Length; i++)
                {
                    int fcount = _Filter(cntx, _Constrained(cnstSets[i]), queryptr, null).Count();
                    if (fcount > 0)
                        result.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = fcount });
                }
                return result.ToArray();
            }
        }

        public override IEnumerable<Role> RepoConstraintQuery(CallContext cntx, RoleSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, _Constrained(constraints), queryptr, maxcount, false);
        }

        public override IEnumerable<Role> RepoConstraintQueryAll(CallContext cntx, RoleSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, _Constrained(constraints), queryptr, maxcount, true);
        }

        /// <summary>
        /// Runs the query of queryptr over source, starting after prevlast; a null queryptr leaves
        /// source as it is. A query that does not parse throws.
        /// </summary>
        private IEnumerable<Role> _Filter(CallContext cntx, IEnumerable<Role> source, SortToken queryptr, Role prevlast)
        {
            if (queryptr == null)
                return source;
            var qprv = queryptr.Provider as QueryProvider;
            // The query provider reads whatever source it is given here, so callers have to hold
            // the lock while the result is enumerated.
            qprv.Source = source;
            bool success;
            // prevlast is passed on so the query can begin after that item; the non-paging callers
            // pass null.
            var ret = qprv.GenQuery(cntx, prevlast, out success);
            if (!success)
                throw new Exception("syntax error");
            return ret;
        }

        private IEnumerable<Role> _Query(CallContext cntx, IEnumerable<Role> source, SortToken queryptr, int? maxcount, bool shallowCopy)
        {
            lock (SyncRoot)
            {
                var ret = _Filter(cntx, source, queryptr, null);
                // maxcount is applied after filtering, so it caps the matches rather than the
                // items scanned.
                if (maxcount != null)
                    ret = ret.Take(maxcount.Value);
                // ToList forces the query and the copies inside the lock.
                return ret.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
            }
        }

        /// <summary>
        /// Describes the pages after prevlast by their first and last items. With maxblocks, at most
        /// that many full pages are described and the block is then not the last one.
        /// </summary>
        public override RolePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, Role prevlast, int? maxblocks = null)
        {
            lock (SyncRoot)
            {
                // tmp is deferred. Count and every Skip below run the filter again over the list.
                var tmp = _Filter(cntx, DataList.Select(d => d), queryptr, prevlast);
                int ttcount = tmp.Count();
                int wpPageCount, wpItemCount;
                bool wpLastPageIsFull;
                // pagesize must be positive, because zero makes the modulo below throw
                // DivideByZeroException. With pagesize 10, maxblocks 3 and 35 items, 35 > 30, so
                // three full pages are described and the block is not the last one.
                if (maxblocks != null && ttcount > maxblocks * pagesize)
                {
                    wpPageCount = maxblocks.Value;
                    wpItemCount = 0;
                    wpLastPageIsFull = false;
                }
                else
                {
                    // With 25 items and pagesize 10, this gives wpItemCount 5 and wpPageCount 3,
                    // and the block counts as the last one.
                    wpItemCount = ttcount % pagesize;
                    wpPageCount = wpItemCount != 0 ? ttcount / pagesize + 1 : ttcount / pagesize;
                    wpLastPageIsFull = true;
                }
                var ret = new RolePageBlock();
                ret.TotalEntities = ttcount;
                // TotalPages counts every remaining page and ignores maxblocks; 35 items of 10 per
                // page give 4.
                ret.TotalPages = ttcount % pagesize == 0 ? ttcount / pagesize : ttcount / pagesize + 1;
                if (wpPageCount > 0)
                {
                    var pList = new List<RolePage>();
                    for (int i = 0; i < wpPageCount; i++)
                    {
                        // Every page but the last holds pagesize items. In the 25-item example,
                        // page 2 has 5 items, so its FirstItem is item 20 and its LastItem is item
                        // 24.
                        var _pzcount = (i < wpPageCount - 1) ? pagesize : (wpItemCount == 0 ? pagesize : wpItemCount);
                        var page = new RolePage(0);
                        page.Index_ = i;
                        page.FirstItem = tmp.Skip(i * pagesize).Take(1).Single().ShallowCopy(false, false);
                        page.LastItem = tmp.Skip(i * pagesize + _pzcount - 1).Take(1).Single().ShallowCopy(false, false);
                        pList.Add(page);
                    }
                    // wpLastPageIsFull is true only in the branch where every remaining item fits,
                    // so that branch alone marks the block and its final page as last.
                    ret.IsLastBlock = wpLastPageIsFull;
                    if (ret.IsLastBlock && pList.Count > 0)
                        pList[pList.Count - 1].IsLastPage = true;
                    ret.Pages = pList.ToArray();
                    ret.BlockCount = pList.Count;
                }
                else
                {
                    // With no items left, the result holds one empty page, BlockCount 0 and
                    // IsLastBlock true.
                    ret.BlockCount = 0;
                    ret.IsLastBlock = true;
                    ret.Pages = new RolePage[] { new RolePage(0) };
                }
                return ret;
            }
        }

        public override IEnumerable<Role> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, Role prevlast)
        {
            lock (SyncRoot)
            {
                var tmp = _Filter(cntx, DataList.Select(d => d), queryptr, prevlast);
                // ToList takes the page's items inside the lock. The copies are made later, as the
                // caller enumerates the result.
                return tmp.Take(pagesize).ToList().Select(d => d.ShallowCopy(false, false));
            }
        }
    }
}
