/*
 * Keeps user-to-role links in a static in-memory list guarded by one static lock, and serves the
 * repository calls of the base class from it. An add-or-update first saves any changed or new
 * role, user or admin object attached to the entity through repos made by RDBContext, then checks
 * the three keys against RoleRepo.DataList and UserRepo.DataList. It then either stores a
 * ShallowCopy of the entity or merges the entity's changes into the stored item, and reports each
 * change to RDBContext.OnEntityUpdated. Lookups, counts, queries and paging run under the same
 * lock, and queries go through the SortToken's query provider. InitRelationship and
 * ResetRelationship wire or clear the lazy loaders on every stored item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    /// <summary>
    /// In-memory store of the user-to-role assignments, keyed by (RoleID, UserID). The list and
    /// its lock are static, so every instance shares one store.
    /// </summary>
    public class UsersInRoleRepo : UsersInRoleRepoBase
    {
        /// <summary>
        /// Static, so all instances share this lock; the add, remove, lookup, query and paging
        /// paths take it around their reads and writes of DataList.
        /// </summary>
        private static object SyncRoot = new Object();

        /// <summary>
        /// Stays null until DataList is first read; InitRelationship and ResetRelationship return
        /// at once while it is null.
        /// </summary>
        internal static List<UsersInRole> _dataList = null;
        internal static List<UsersInRole> DataList
        {
            // The list is created on first read and that same list is returned from then on.
            get { return _dataList ?? (_dataList = new List<UsersInRole>()); }
        }

        /// <summary>
        /// Wires the lazy loaders of the role, the user and the assigning admin after bulk loading.
        /// Each key is copied to a local so each loader keeps the value read now.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null) return;
            foreach (var dbo in _dataList.Select(d => d))
            {
                var _e_RoleID = dbo.RoleID;
                // The loader looks the role up when it is called, not now; SingleOrDefault gives
                // null when no role has the ID and throws when more than one has it.
                dbo.AutoLoadRoleRef = () => RoleRepo.DataList.Where(d => d.ID == _e_RoleID).SingleOrDefault();
                var _e_UserID = dbo.UserID;
                dbo.AutoLoadUser_UserID = () => UserRepo.DataList.Where(d => d.ID == _e_UserID).SingleOrDefault();
                var _e_AdminID = dbo.AdminID;
                dbo.AutoLoadUser_AdminID = () => UserRepo.DataList.Where(d => d.ID == _e_AdminID).SingleOrDefault();
                dbo.DistinctString = null;
            }
        }

        /// <summary>
        /// Undoes InitRelationship: each stored item loses both its loaded role, user and admin and
        /// the loaders that would fetch them, until InitRelationship or an insert wires them again.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null) return;
            foreach (var dbo in _dataList.Select(d => d))
            {
                dbo.DistinctString = null;
                dbo.RoleRef = null;
                dbo.AutoLoadRoleRef = null;
                dbo.User_UserID = null;
                dbo.AutoLoadUser_UserID = null;
                dbo.User_AdminID = null;
                dbo.AutoLoadUser_AdminID = null;
            }
        }

        /// <summary>
        /// Gives null for every member name and set id.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

        /// <summary>
        /// Always true, since the store is the static list and needs no setup.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }

        /// <summary>
        /// The whole add-or-update runs under SyncRoot, including the saves of attached role and
        /// user objects and the foreign key check.
        /// </summary>
        public override UsersInRoleUpdateResult RepoAddOrUpdate(CallContext cntx, UsersInRole entity)
        {
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

        /// <summary>
        /// A new or changed role, user or admin attached to the entity is saved first, so its final
        /// key is known before the foreign key check.
        /// </summary>
        private UsersInRoleUpdateResult _repoAddOrUpdate(CallContext cntx, UsersInRole entity)
        {
            // UpdatedItem is the caller's entity, not the stored copy; each early return below
            // hands that entity back with its flags unchanged.
            var result = new UsersInRoleUpdateResult { UpdatedItem = entity };

            // A null RoleRef skips this step, and RoleID is then checked as it stands.
            if (entity.RoleRef != null && (entity.RoleRef.IsEntityChanged || !entity.RoleRef.IsPersisted))
            {
                RoleRepoBase repo = base.RDBContext.CreateRoleRepo();
                var reftResult = repo.RepoAddOrUpdate(cntx, entity.RoleRef);
                // A save that reports a conflict item or gives no updated item stops here with
                // Conflict, and this entity becomes the ConflictItem.
                if (reftResult.ConflictItem != null || reftResult.UpdatedItem == null) { result.OpStatus |= OpReturn.Conflict; result.ConflictItem = entity; return result; }
                // A role save whose status has bit 4, IgnoredInvalidated, Conflict or
                // MergeConflict also stops the add; its status is copied to RelatedOpStatus for
                // the caller.
                if ((reftResult.OpStatus & 4) != 0 || (reftResult.OpStatus & OpReturn.IgnoredInvalidated) != 0 || (reftResult.OpStatus & OpReturn.Conflict) != 0 || (reftResult.OpStatus & OpReturn.MergeConflict) != 0)
                {
                    result.OpStatus |= OpReturn.Conflict; result.RelatedOpStatus = reftResult.OpStatus; return result;
                }
                // The saved role may carry an ID other than RoleID, so the foreign key is moved to
                // it; if the role's status has bit 64, this result gets bit 128.
                if (entity.RoleID != reftResult.UpdatedItem.ID)
                {
                    entity.RoleID = reftResult.UpdatedItem.ID;
                    if ((reftResult.OpStatus & 64) != 0) result.OpStatus |= 128;
                }
            }
            // The same save-then-check steps as for the role, here for the attached user; UserID
            // follows the saved user's ID.
            if (entity.User_UserID != null && (entity.User_UserID.IsEntityChanged || !entity.User_UserID.IsPersisted))
            {
                UserRepoBase repo = base.RDBContext.CreateUserRepo();
                var reftResult = repo.RepoAddOrUpdate(cntx, entity.User_UserID);
                if (reftResult.ConflictItem != null || reftResult.UpdatedItem == null) { result.OpStatus |= OpReturn.Conflict; result.ConflictItem = entity; return result; }
                if ((reftResult.OpStatus & 4) != 0 || (reftResult.OpStatus & OpReturn.IgnoredInvalidated) != 0 || (reftResult.OpStatus & OpReturn.Conflict) != 0 || (reftResult.OpStatus & OpReturn.MergeConflict) != 0)
                {
                    result.OpStatus |= OpReturn.Conflict; result.RelatedOpStatus = reftResult.OpStatus; return result;
                }
                if (entity.UserID != reftResult.UpdatedItem.ID)
                {
                    entity.UserID = reftResult.UpdatedItem.ID;
                    if ((reftResult.OpStatus & 64) != 0) result.OpStatus |= 128;
                }
            }
            // The same steps again for the admin user; AdminID follows the saved admin's ID.
            if (entity.User_AdminID != null && (entity.User_AdminID.IsEntityChanged || !entity.User_AdminID.IsPersisted))
            {
                UserRepoBase repo = base.RDBContext.CreateUserRepo();
                var reftResult = repo.RepoAddOrUpdate(cntx, entity.User_AdminID);
                if (reftResult.ConflictItem != null || reftResult.UpdatedItem == null) { result.OpStatus |= OpReturn.Conflict; result.ConflictItem = entity; return result; }
                if ((reftResult.OpStatus & 4) != 0 || (reftResult.OpStatus & OpReturn.IgnoredInvalidated) != 0 || (reftResult.OpStatus & OpReturn.Conflict) != 0 || (reftResult.OpStatus & OpReturn.MergeConflict) != 0)
                {
                    result.OpStatus |= OpReturn.Conflict; result.RelatedOpStatus = reftResult.OpStatus; return result;
                }
                if (entity.AdminID != reftResult.UpdatedItem.ID)
                {
                    entity.AdminID = reftResult.UpdatedItem.ID;
                    if ((reftResult.OpStatus & 64) != 0) result.OpStatus |= 128;
                }
            }

            // AdminID is optional: only a non-null one has to name a stored user.
            if (RoleRepo.DataList.Where(d => d.ID == entity.RoleID).SingleOrDefault() == null
                || UserRepo.DataList.Where(d => d.ID == entity.UserID).SingleOrDefault() == null
                || (entity.AdminID != null && UserRepo.DataList.Where(d => d.ID == entity.AdminID).SingleOrDefault() == null))
            {
                // With IgnoreInvalideItems the entity is handed back unsaved with
                // IgnoredInvalidated; without it a missing role, user or non-null admin throws.
                if (cntx.IgnoreInvalideItems)
                {
                    result.OpStatus |= OpReturn.IgnoredInvalidated;
                    return result;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            // Runs before the key lookup and the copy, so both see the normalized values.
            entity.NormalizeValues();

            // A link is identified by the (RoleID, UserID) pair alone, and AdminID is not part of
            // it; since an insert happens only when no match is found, at most one stored item
            // matches.
            var foundEntity = DataList.Where(d => d.RoleID == entity.RoleID && d.UserID == entity.UserID).SingleOrDefault();
            if (foundEntity == null)
            {
                // The ShallowCopy, not the caller's object, goes into the list, and its three
                // loaders are wired the same way InitRelationship wires them.
                foundEntity = entity.ShallowCopy();
                DataList.Add(foundEntity);
                var _e_RoleID = foundEntity.RoleID;
                foundEntity.AutoLoadRoleRef = () => RoleRepo.DataList.Where(d => d.ID == _e_RoleID).SingleOrDefault();
                var _e_UserID = foundEntity.UserID;
                foundEntity.AutoLoadUser_UserID = () => UserRepo.DataList.Where(d => d.ID == _e_UserID).SingleOrDefault();
                var _e_AdminID = foundEntity.AdminID;
                foundEntity.AutoLoadUser_AdminID = () => UserRepo.DataList.Where(d => d.ID == _e_AdminID).SingleOrDefault();
                foundEntity.IsPersisted = true;
                foundEntity.IsEntityChanged = false;
                foundEntity.DistinctString = null;
                // AffectOneRow marks the insert; OnEntityUpdated receives the caller's entity, not
                // the stored copy.
                result.OpStatus |= OpReturn.AffectOneRow;
                base.RDBContext.OnEntityUpdated(EntitySetType.UsersInRole, result.OpStatus, entity);
            }
            else
            {
                // Only SubPriority, LastModified and AdminID can change on an existing link; the
                // key pair cannot.
                bool isUpdatable = entity.IsSubPriorityModified || entity.IsLastModifiedModified || entity.IsAdminIDModified;
                // A merge is allowed when the entity came from the store, when OverrideExisting is
                // set, or when there is nothing to merge. Example: a new, unpersisted entity with
                // an existing key pair and a changed AdminID, sent without OverrideExisting, falls
                // to the else branch.
                if (entity.IsPersisted || cntx.OverrideExisting || !isUpdatable)
                {
                    if (isUpdatable)
                    {
                        // After the merge the stored item's modified flags are cleared, so a later
                        // call with nothing changed yields NoColumnToMerge.
                        UsersInRole.MergeChanges(entity, foundEntity);
                        foundEntity.IsSubPriorityModified = false;
                        foundEntity.IsLastModifiedModified = false;
                        foundEntity.IsAdminIDModified = false;
                        // A changed admin is looked up again through the new key.
                        var _e_AdminID = foundEntity.AdminID;
                        foundEntity.User_AdminID = null;
                        foundEntity.AutoLoadUser_AdminID = () => UserRepo.DataList.Where(d => d.ID == _e_AdminID).SingleOrDefault();
                        result.OpStatus |= OpReturn.ColumnMergedUpdated;
                        base.RDBContext.OnEntityUpdated(EntitySetType.UsersInRole, result.OpStatus, entity);
                    }
                    else
                        result.OpStatus |= OpReturn.NoColumnToMerge;
                }
                else
                {
                    // The status gets bit 4 and the method goes on, so the caller's entity is
                    // still marked persisted below, though the stored item is left as it was.
                    if (cntx.IgnoreInvalideItems)
                        result.OpStatus |= 4;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
            }

            // Reached after an insert, a merge, a no-merge and an ignored overwrite; in each case
            // the caller's entity is marked persisted and unchanged, with its modified flags
            // cleared.
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsSubPriorityModified = false;
            entity.IsLastModifiedModified = false;
            entity.IsAdminIDModified = false;
            return result;
        }

        /// <summary>
        /// Matches by the key pair; when nothing matches, the call does nothing and sends no
        /// notice. Otherwise the loaders are cleared before removal, and OnEntityUpdated gets
        /// status 256 and the caller's entity.
        /// </summary>
        public override void RepoRemove(CallContext cntx, UsersInRole entity)
        {
            lock (SyncRoot)
            {
                int foundIndex = DataList.FindIndex(d => d.RoleID == entity.RoleID && d.UserID == entity.UserID);
                if (foundIndex != -1)
                {
                    DataList[foundIndex].AutoLoadRoleRef = null;
                    DataList[foundIndex].AutoLoadUser_UserID = null;
                    DataList[foundIndex].AutoLoadUser_AdminID = null;
                    DataList.RemoveAt(foundIndex);
                    base.RDBContext.OnEntityUpdated(EntitySetType.UsersInRole, 256, entity);
                }
            }
        }

        /// <summary>
        /// Returns a ShallowCopy of the stored item, or null when the pair is not stored.
        /// </summary>
        public override UsersInRole RepoLookupByKey(CallContext cntx, int _RoleID, string _UserID)
        {
            lock (SyncRoot)
            {
                return DataList.Where(d => d.RoleID == _RoleID && d.UserID == _UserID).Select(d => d.ShallowCopy()).SingleOrDefault();
            }
        }

        /// <summary>
        /// A key that is not stored yields null, which RepoLoadDependOnsRecurs ignores;
        /// RepoLoadDependentsRecurs has an empty body.
        /// </summary>
        public override UsersInRole RepoLoadEntityGraphRecurs(CallContext cntx, int _RoleID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            var rtnItem = RepoLookupByKey(cntx, _RoleID, _UserID);
            RepoLoadDependOnsRecurs(cntx, rtnItem, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, rtnItem, excludedSets, futherDrillSets);
            return rtnItem;
        }

        /// <summary>
        /// Uses the same key filter as RepoLookupByKey but returns a list of copies, which is empty
        /// when nothing matches.
        /// </summary>
        public override List<UsersInRole> RepoLookupByNature(CallContext cntx, int _RoleID, string _UserID)
        {
            lock (SyncRoot)
            {
                return DataList.Where(d => d.RoleID == _RoleID && d.UserID == _UserID).Select(d => d.ShallowCopy()).ToList();
            }
        }

        /// <summary>
        /// RoleRepo's static list is read under this repo's SyncRoot, not under a lock of RoleRepo.
        /// </summary>
        public override Role LoadUpperRoleRef(CallContext cntx, UsersInRole entity)
        {
            lock (SyncRoot)
            {
                return RoleRepo.DataList.Where(d => d.ID == entity.RoleID).Select(d => d.ShallowCopy()).SingleOrDefault();
            }
        }

        public override User LoadUpperUser_UserID(CallContext cntx, UsersInRole entity)
        {
            lock (SyncRoot)
            {
                return UserRepo.DataList.Where(d => d.ID == entity.UserID).Select(d => d.ShallowCopy()).SingleOrDefault();
            }
        }

        /// <summary>
        /// RepoLoadDependOnsRecurs calls this only when AdminID is not null.
        /// </summary>
        public override User LoadUpperUser_AdminID(CallContext cntx, UsersInRole entity)
        {
            lock (SyncRoot)
            {
                return UserRepo.DataList.Where(d => d.ID == entity.AdminID).Select(d => d.ShallowCopy()).SingleOrDefault();
            }
        }

        /// <summary>
        /// Loads the role, the user and the admin; a set listed in excludedSets is skipped, which
        /// is how the recursion is cut off.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, UsersInRole entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null) return;
            // A null excludedSets excludes nothing.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Role))
            {
                // The role repo is created directly here, not through RDBContext as in the add
                // path.
                var repo = new RoleRepo();
                // An already attached role is kept; a lookup happens only when RoleRef is null.
                if (entity.RoleRef == null) entity.RoleRef = LoadUpperRoleRef(cntx, entity);
                if (entity.RoleRef != null && !entity.RoleRef.IsDescriptionLoaded)
                {
                    // The role's Description is fetched separately through the role repo and
                    // marked loaded, so it is not fetched twice.
                    entity.RoleRef.Description = repo.RepoLoadEntityDescription(cntx, entity.RoleRef.ID).Item1;
                    entity.RoleRef.IsDescriptionLoaded = true;
                }
                repo.RepoLoadDependOnsRecurs(cntx, entity.RoleRef, excludedSets, futherDrillSets);
                // The role's dependents are drilled into only when a Role entry is in
                // futherDrillSets; a second Role entry makes SingleOrDefault throw.
                var targetSet = futherDrillSets == null ? null : futherDrillSets.Where(d => d.SetType == EntitySetType.Role).SingleOrDefault();
                if (targetSet != null)
                {
                    // A copy of excludedSets gets UsersInRole and the entry's RelatedSets, so the
                    // drill does not come back to this set. Example: null excludedSets and
                    // RelatedSets [User] give [UsersInRole, User].
                    var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    exsets.Add(EntitySetType.UsersInRole);
                    if (targetSet.RelatedSets != null && targetSet.RelatedSets.Length > 0) exsets.AddRange(targetSet.RelatedSets);
                    repo.RepoLoadDependentsRecurs(cntx, entity.RoleRef, exsets.ToArray(), futherDrillSets);
                }
            }
            // Excluding User skips both the user and the admin.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
            {
                var repo = new UserRepo();
                if (entity.User_UserID == null) entity.User_UserID = LoadUpperUser_UserID(cntx, entity);
                repo.RepoLoadDependOnsRecurs(cntx, entity.User_UserID, excludedSets, futherDrillSets);
                // The admin is looked up only when AdminID is set and no admin object is attached.
                if (entity.AdminID != null && entity.User_AdminID == null) entity.User_AdminID = LoadUpperUser_AdminID(cntx, entity);
                if (entity.User_AdminID != null)
                    repo.RepoLoadDependOnsRecurs(cntx, entity.User_AdminID, excludedSets, futherDrillSets);
                var targetSet = futherDrillSets == null ? null : futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
                if (targetSet != null)
                {
                    var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    exsets.Add(EntitySetType.UsersInRole);
                    if (targetSet.RelatedSets != null && targetSet.RelatedSets.Length > 0) exsets.AddRange(targetSet.RelatedSets);
                    // The user and the admin are drilled with the same exclusion list.
                    repo.RepoLoadDependentsRecurs(cntx, entity.User_UserID, exsets.ToArray(), futherDrillSets);
                    if (entity.User_AdminID != null)
                        repo.RepoLoadDependentsRecurs(cntx, entity.User_AdminID, exsets.ToArray(), futherDrillSets);
                }
            }
        }

        public void RepoLoadDependentsRecurs(CallContext cntx, UsersInRole entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
        }

        /// <summary>
        /// A null queryptr counts every stored item.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                return _Filter(cntx, DataList.Select(d => d), queryptr, null).Count();
            }
        }

        /// <summary>
        /// RepoQuery and RepoConstraintQuery return the stored objects themselves, while the ...All
        /// variants return ShallowCopy results.
        /// </summary>
        public override IEnumerable<UsersInRole> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, DataList.Select(d => d), queryptr, maxcount, false);
        }

        public override IEnumerable<UsersInRole> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, DataList.Select(d => d), queryptr, maxcount, true);
        }

        /// <summary>
        /// Each null wrap lifts the condition on its column, so all-null constraints match every
        /// item; the Where is deferred and runs when a caller under the lock enumerates it.
        /// </summary>
        private static IEnumerable<UsersInRole> _Constrained(UsersInRoleSetConstraints constraints)
        {
            return DataList.Where(d => (constraints.RoleIDWrap == null || d.RoleID == constraints.RoleIDWrap.KeyValue)
                && (constraints.UserIDWrap == null || d.UserID == constraints.UserIDWrap.KeyValue)
                && (constraints.AdminIDWrap == null || d.AdminID == constraints.AdminIDWrap.KeyValue));
        }

        public override long RepoConstraintQueryCount(CallContext cntx, UsersInRoleSetConstraints constraints, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                return _Filter(cntx, _Constrained(constraints), queryptr, null).Count();
            }
        }

        /// <summary>
        /// Constraint sets without matches are left out; FkeysIndex keeps each set's position.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UsersInRoleSetConstraints[] cnstSets, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var result = new List<ConstraintsPtr>();
                for (int i = 0; i < cnstSets.Length; i++)
                {
                    // Each set is filtered and counted on its own, so an item that matches several
                    // sets is counted once for each of them.
                    int fcount = _Filter(cntx, _Constrained(cnstSets[i]), queryptr, null).Count();
                    if (fcount > 0)
                        result.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = fcount });
                }
                return result.ToArray();
            }
        }

        public override IEnumerable<UsersInRole> RepoConstraintQuery(CallContext cntx, UsersInRoleSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, _Constrained(constraints), queryptr, maxcount, false);
        }

        public override IEnumerable<UsersInRole> RepoConstraintQueryAll(CallContext cntx, UsersInRoleSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, _Constrained(constraints), queryptr, maxcount, true);
        }

        /// <summary>
        /// Runs the query of queryptr over source, starting after prevlast; a null queryptr leaves
        /// source as it is. A query that does not parse throws.
        /// </summary>
        private IEnumerable<UsersInRole> _Filter(CallContext cntx, IEnumerable<UsersInRole> source, SortToken queryptr, UsersInRole prevlast)
        {
            if (queryptr == null)
                return source;
            var qprv = queryptr.Provider as UsersInRoleRepoBase.QueryProvider;
            // The source is set on the provider itself, so GenQuery builds its query over this
            // source and not over DataList.
            qprv.Source = source;
            bool success;
            var ret = qprv.GenQuery(cntx, prevlast, out success);
            if (!success)
                throw new Exception("syntax error");
            return ret;
        }

        private IEnumerable<UsersInRole> _Query(CallContext cntx, IEnumerable<UsersInRole> source, SortToken queryptr, int? maxcount, bool shallowCopy)
        {
            lock (SyncRoot)
            {
                var ret = _Filter(cntx, source, queryptr, null);
                if (maxcount != null)
                    ret = ret.Take(maxcount.Value);
                // maxcount is applied before copying, and ToList runs inside the lock, so the
                // caller gets a finished list, not a live view of DataList.
                return ret.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList();
            }
        }

        /// <summary>
        /// Describes the pages after prevlast by their first and last items. With maxblocks, at most
        /// that many full pages are described and the block is then not the last one.
        /// </summary>
        public override UsersInRolePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UsersInRole prevlast, int? maxblocks = null)
        {
            lock (SyncRoot)
            {
                // Only the items after prevlast, as the query orders them, are counted and paged.
                var queryResult = _Filter(cntx, DataList.Select(d => d), queryptr, prevlast);
                var totalItems = queryResult.Count();
                int result, remainder;
                bool loadIsComplete;
                // Example with pagesize 10: 35 items with maxblocks 3 exceed 30, giving 3 full
                // pages and not the last block; 35 items without maxblocks give remainder 5 and 4
                // pages. A pagesize of 0 makes the modulo throw DivideByZeroException.
                if (maxblocks.HasValue && totalItems > maxblocks.Value * pagesize)
                {
                    result = maxblocks.Value;
                    remainder = 0;
                    loadIsComplete = false;
                }
                else
                {
                    remainder = totalItems % pagesize;
                    result = remainder != 0 ? totalItems / pagesize + 1 : totalItems / pagesize;
                    loadIsComplete = true;
                }
                var block = new UsersInRolePageBlock();
                block.TotalEntities = totalItems;
                // TotalPages counts every page after prevlast, even when the block is capped; 35
                // items with pagesize 10 give 4.
                block.TotalPages = totalItems % pagesize == 0 ? totalItems / pagesize : totalItems / pagesize + 1;
                if (result > 0)
                {
                    var pageList = new List<UsersInRolePage>();
                    for (int i = 0; i < result; i++)
                    {
                        // Each page but the last is full; the last has remainder items when that
                        // is not zero, so 35 items make the fourth page 5 long.
                        var _thisPageSize = i < result - 1 ? pagesize : remainder == 0 ? pagesize : remainder;
                        var page = new UsersInRolePage(0);
                        page.Index_ = i;
                        // Each Skip enumerates the filtered query again; a page is described only
                        // by its first and last items, as copies.
                        page.FirstItem = queryResult.Skip(i * pagesize).Take(1).Single().ShallowCopy();
                        page.LastItem = queryResult.Skip(i * pagesize + _thisPageSize - 1).Take(1).Single().ShallowCopy();
                        pageList.Add(page);
                    }
                    block.IsLastBlock = loadIsComplete;
                    // IsLastPage is set only in the last block, on its final page.
                    if (block.IsLastBlock && pageList.Count > 0) pageList[pageList.Count - 1].IsLastPage = true;
                    block.Pages = pageList.ToArray();
                    block.BlockCount = pageList.Count;
                }
                else
                {
                    block.BlockCount = 0;
                    block.IsLastBlock = true;
                    // An empty result still gives one empty page, with BlockCount 0 and
                    // IsLastBlock true.
                    block.Pages = new UsersInRolePage[] { new UsersInRolePage(0) };
                }
                return block;
            }
        }

        public override IEnumerable<UsersInRole> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UsersInRole prevlast)
        {
            lock (SyncRoot)
            {
                var queryResult = _Filter(cntx, DataList.Select(d => d), queryptr, prevlast);
                // ToList runs inside the lock, but the ShallowCopy projection is deferred and runs
                // when the caller enumerates.
                return queryResult.Take(pagesize).ToList().Select(d => d.ShallowCopy());
            }
        }
    }
}
