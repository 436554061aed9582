/*
 * Keeps every UserGroupType in one static in-memory list shared by all repository instances, and
 * guards it with one static lock taken by the public add, remove, lookup, query and paging
 * methods. Writes go through RepoAddOrUpdate and RepoRemove, which raise
 * RDBContext.OnEntityUpdated events and pass child UserGroup rows to a UserGroup repository:
 * saving a type's changed groups after it, and removing a type's groups before the type itself.
 * Reads filter the list directly or through a UserGroupTypeRepoBase.QueryProvider built from a
 * SortToken. Most read results are ShallowCopy results rather than the stored instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    public class UserGroupTypeRepo : UserGroupTypeRepoBase
    {
        /// <summary>
        /// Static, so every UserGroupTypeRepo instance waits on the same lock for the shared list.
        /// </summary>
        private static object SyncRoot = new object();

        /// <summary>
        /// Stays null until DataList is first read, which is how the relationship methods tell that
        /// nothing has been loaded.
        /// </summary>
        internal static List<UserGroupType> _dataList = null;

        internal static List<UserGroupType> DataList
        {
            // Creates the list on first access, so callers of this property never receive null.
            get { return _dataList ?? (_dataList = new List<UserGroupType>()); }
        }

        /// <summary>
        /// Does nothing before the list exists; otherwise points each stored type at its child
        /// groups.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null)
                return;

            foreach (var item in _dataList.Select(d => d))
            {
                // UserGroupEnum
                var e_ID = item.ID;
                // The Where is deferred and is not materialized, so enumerating UserGroupEnum
                // later reflects groups added to or removed from UserGroupRepo.DataList after this
                // call; e_ID holds this item's key for the lambda.
                item.UserGroupEnum = UserGroupRepo.DataList.Where(d => d.GroupTypeID == e_ID);

                item.DistinctString = null;
            }
        }

        internal static void ResetRelationship()
        {
            if (_dataList == null)
                return;

            foreach (var d in _dataList.Select(d => d))
            {
            }
        }

        // Other Interface to implement
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

        public override bool RepoDoesExist(CallContext cntx)
        {
            // Returns true for every context.
            return true;
        }

        public override UserGroupTypeUpdateResult RepoAddOrUpdate(CallContext cntx, UserGroupType entity)
        {
            // The whole add-or-update, including the cascade into child UserGroups, runs while
            // this lock is held.
            lock (SyncRoot)
                return _repoAddOrUpdate(cntx, entity);
        }

        /// <summary>
        /// UpdatedItem is the caller's object, not the stored entry, and the flags cleared at the
        /// end are cleared on that caller object.
        /// </summary>
        private UserGroupTypeUpdateResult _repoAddOrUpdate(CallContext cntx, UserGroupType entity)
        {
            var result = new UserGroupTypeUpdateResult { UpdatedItem = entity };
            entity.NormalizeValues();

            // SingleOrDefault throws if two stored items share an ID; this method adds only when
            // no match exists, so it never creates such a pair.
            var existing = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();
            if (existing == null)
            {
                // The list receives what ShallowCopy returns rather than the caller's instance,
                // and its child link and flags are then set on that stored entry.
                existing = entity.ShallowCopy(false, false);
                DataList.Add(existing);

                var e_ID = existing.ID;
                existing.UserGroupEnum = UserGroupRepo.DataList.Where(d => d.GroupTypeID == e_ID);

                existing.IsPersisted = true;
                existing.IsEntityChanged = false;
                existing.DistinctString = null;
                
                // OpStatus is a bit set, so the flags set across this method are combined with OR
                // and later tested with AND.
                result.OpStatus |= (int)ResultType.Added;
                RDBContext.OnEntityUpdated(EntitySetType.UserGroupType, result.OpStatus, entity);
            }
            else
            {
                var modifyAction = entity.IsKindLabelModified;
                // Overwriting is refused in one case only: the entity is not persisted, its
                // KindLabel is marked modified, and the context does not allow overriding.
                if (entity.IsPersisted || cntx.OverrideExisting || !modifyAction)
                {
                    for (var i = 0; i < DataList.Count; i++)
                    {
                        if (DataList[i].ID == entity.ID)
                        {
                            if (entity.ID != existing.ID)
                            {
                                entity.ID = existing.ID;
                                result.OpStatus |= (int)ResultType.KeyModified;
                            }

                            if (modifyAction)
                            {
                                // MergeChanges receives the incoming entity and the stored item;
                                // the stored item's modified mark is cleared afterwards so it
                                // reads as unchanged.
                                UserGroupType.MergeChanges(entity, existing);
                                existing.IsKindLabelModified = false;
                                result.OpStatus |= (int)ResultType.Updated;
                                RDBContext.OnEntityUpdated(EntitySetType.UserGroupType, result.OpStatus, entity);
                            }
                            else
                            {
                                // NoChange is reported only when no key change was recorded
                                // earlier in this call.
                                if ((result.OpStatus & (int)ResultType.KeyModified) == 0)
                                    result.OpStatus |= (int)ResultType.NoChange;
                            }

                            break;
                        }
                    }
                }
                else
                {
                    // With IgnoreInvalideItems set, the refusal is only flagged, and execution
                    // still continues into the flag clearing and the child-group section below.
                    if (cntx.IgnoreInvalideItems)
                        result.OpStatus |= (int)ResultType.IgnoreInvalid;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
            }

            // Dependency Adding/Updating
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsKindLabelModified = false;

            #region Dependents: Changed UserGroups
            // Each changed child group gets this type's ID as its foreign key and is saved through
            // the UserGroup repository, so children saved here always point at the final ID.
            if (entity.ChangedUserGroups != null)
            {
                var j = 0;
                // A working copy, so successfully saved groups can be dropped while the loop still
                // runs over the original array's length.
                var items = new List<UserGroup>(entity.ChangedUserGroups);
                var repo = this.RDBContext.CreateUserGroupRepo();

                // Update foreign key.
                for (var i = 0; i < entity.ChangedUserGroups.Length; i++)
                {
                    // j points at the next unvisited item: a success removes the item at j so the
                    // next one slides into place, and a conflict steps past it. With [a, b, c]
                    // where b conflicts, a is removed, b is kept and j becomes 1, c is removed,
                    // leaving [b].
                    var item = items[j];
                    item.GroupTypeID = entity.ID;
                    var itemresult = repo.RepoAddOrUpdate(cntx, item);

                    if (itemresult.ConflictItem == null && itemresult.UpdatedItem != null)
                        items.RemoveAt(j);
                    else
                        ++j; // Leave it there when there is a conflict.
                }

                // Only groups that conflicted stay for a later retry; when none are left the
                // property becomes null rather than an empty array.
                entity.ChangedUserGroups = items.ToArray();
                if (items.Count == 0)
                    entity.ChangedUserGroups = null;
            }
            #endregion

            return result;
        }

        public override void RepoRemove(CallContext cntx, UserGroupType entity)
        {
            lock (SyncRoot)
                _repoRemove(cntx, entity);
        }

        /// <summary>
        /// Child groups go first, through their own repository, so no group is left with the
        /// removed type's ID.
        /// </summary>
        private void _repoRemove(CallContext cntx, UserGroupType entity)
        {
            var repo0 = this.RDBContext.CreateUserGroupRepo();
            {
                // ToArray takes a snapshot, so the loop does not enumerate UserGroupRepo.DataList
                // while RepoRemove changes it.
                var items = UserGroupRepo.DataList.Where(d => d.GroupTypeID == entity.ID).ToArray();
                foreach (var item in items)
                    repo0.RepoRemove(cntx, item);
            }

            var index = -1;
            for (var i = 0; i < DataList.Count; i++)
            {
                if (DataList[i].ID == entity.ID)
                {
                    index = i;
                    break;
                }
            }

            // An unknown ID removes nothing from this list and raises no event, though matching
            // child groups have already been removed above.
            if (index != -1)
            {
                // Drops the deferred child query from the entry before it leaves the list.
                DataList[index].UserGroupEnum = null;

                DataList.RemoveAt(index);
                RDBContext.OnEntityUpdated(EntitySetType.UserGroupType, (int)ResultType.Deleted, entity);
            }
        }

        public override UserGroupType RepoLookupByKey(CallContext cntx, int _ID)
        {
            var lockTaken = false;
            UserGroupType result;

            try
            {
                // The lockTaken pattern releases the monitor in finally only if Enter really
                // acquired it.
                Monitor.Enter(SyncRoot, ref lockTaken);
                // Gives back a ShallowCopy result, or null when no item has the key.
                result = DataList
                    .Where(d => d.ID == _ID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(SyncRoot);
            }

            return result;
        }

        public override UserGroupType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            // The graph is built on the copy from RepoLookupByKey, never on the stored instance.
            var result = RepoLookupByKey(cntx, _ID);
            if (result == null)
                return null;

            RepoLoadDependOnsRecurs(cntx, result, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, result, excludedSets, futherDrillSets);

            return result;
        }

        /// <summary>
        /// Uses the same ID match as RepoLookupByKey but returns a list, which is empty when
        /// nothing matches and is not an error.
        /// </summary>
        public override List<UserGroupType> RepoLookupByNature(CallContext cntx, int _ID)
        {
            var lockTaken = false;
            List<UserGroupType> result;

            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);
                result = DataList
                    .Where(d => d.ID == _ID)
                    .Select(d => d.ShallowCopy(false, false))
                    .ToList();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(SyncRoot);
            }

            return result;
        }

        public void RepoLoadDependOnsRecurs(CallContext cntx, UserGroupType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) 
        {}

        public override IEnumerable<UserGroup> RepoQueryLowerUserGroups(CallContext cntx, UserGroupType entity, SortToken queryptr)
        {
            // Passes false, so callers get the stored UserGroup objects themselves, and changes to
            // them change the shared list.
            return this._QueryLowerUserGroups(cntx, entity, queryptr, false);
        }

        /// <summary>
        /// ToList runs inside the try, so the filtering and any copying happen while this
        /// repository's lock is held.
        /// </summary>
        private IEnumerable<UserGroup> _QueryLowerUserGroups(CallContext cntx, UserGroupType entity, SortToken queryptr, bool shallowCopy)
        {
            var lockTaken = false;
            IEnumerable<UserGroup> source;
            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                if (queryptr == null)
                    return UserGroupRepo.DataList.Where(d => d.GroupTypeID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();

                source = UserGroupRepo.DataList.Where(d => d.GroupTypeID == entity.ID);
                // The token's provider receives the filtered children as its Source and adds its
                // own conditions; a failed build ends in the "syntax error" exception.
                var lqp = queryptr.Provider as UserGroupRepoBase.QueryProvider;
                {
                    lqp.Source = source;
                    bool ok;
                    source = lqp.GenQuery(cntx, null, out ok);
                    if (ok)
                        return source.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                throw new Exception("syntax error");
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(SyncRoot);
            }
        }

        public override IEnumerable<UserGroup> RepoQueryAllLowerUserGroups(CallContext cntx, UserGroupType entity, SortToken queryptr)
        {
            // Passes true, so every returned group is a ShallowCopy result.
            return this._QueryLowerUserGroups(cntx, entity, queryptr, true);
        }

        public void RepoLoadDependentsRecurs(CallContext cntx, UserGroupType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) 
        {
            // Skipped entirely when UserGroup is in the excluded sets.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroup))
            {
                var items = _QueryLowerUserGroups(cntx, entity, null, true).ToArray();
                var repo = new UserGroupRepo();
                foreach (var item in items)
                {
                    // Item1 of the returned tuple becomes the description, and the loaded flag is
                    // set even if that value is null.
                    item.GroupDescription = repo.RepoLoadEntityGroupDescription(cntx, item.ID).Item1;
                    item.IsGroupDescriptionLoaded = true;

                    // IMPORTANT!: if ReferenceType then load them as well, but exclude this type.
                    var exclSet = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    // Adding UserGroupType to the exclusions for the parent pass keeps the group's
                    // parent lookup from walking back to this type; the dependents pass below
                    // keeps the caller's original exclusions.
                    exclSet.Add(EntitySetType.UserGroupType);

                    repo.RepoLoadDependOnsRecurs(cntx, item, exclSet.ToArray(), futherDrillSets);
                    repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
                }

                // The loaded children are stored in ChangedUserGroups, so passing this entity to
                // RepoAddOrUpdate later saves them back as changed groups.
                entity.ChangedUserGroups = items;
            }
        }

        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                var result = DataList.Select(d => d);
                // Without a token every stored item is counted; with one, only items passing the
                // provider's query are counted.
                if (queryptr == null)
                    return result.Count();

                var qptr = queryptr.Provider as UserGroupTypeRepoBase.QueryProvider;
                {
                    qptr.Source = result;

                    bool ok;
                    result = qptr.GenQuery(cntx, null, out ok);
                    if (ok)
                        return result.Count();
                }

                throw new Exception("syntax error");
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(SyncRoot);
            }
        }

        public override IEnumerable<UserGroupType> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return this._Query(cntx, queryptr, maxcount, false);
        }
 
        /// <summary>
        /// The default for shallowCopy is true, but RepoQuery passes false and gets the stored
        /// instances.
        /// </summary>
        private IEnumerable<UserGroupType> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                IEnumerable<UserGroupType> result;

                if (queryptr == null)
                {
                    result = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);

                    // Without a token the cap is applied to the whole list in stored order.
                    if (maxcount != null)
                        result = result.Take(maxcount.Value);

                    return result.ToList();
                }

                result = DataList.Select(d => d);
                var qptr = queryptr.Provider as UserGroupTypeRepoBase.QueryProvider;
                {
                    qptr.Source = result;

                    bool ok;
                    result = qptr.GenQuery(cntx, null, out ok);
                    if (ok)
                    {
                        // With a token the cap is applied after the provider's filtering and
                        // ordering, so maxcount 5 returns the first five matches.
                        if (maxcount != null)
                            result = result.Take(maxcount.Value);

                        return result.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                    }
                }

                throw new Exception("syntax error");
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(SyncRoot);
            }
        }

        public override IEnumerable<UserGroupType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return this._Query(cntx, queryptr, maxcount, true);
        }
 
        /// <summary>
        /// queryptr must not be null and pagesize must be positive, since the provider is read from
        /// the token and pagesize is used as a divisor.
        /// </summary>
        public override UserGroupTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserGroupType prevlast, int? maxblocks = null)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                var result = DataList.Select(d => d);
                var qptr = queryptr.Provider as UserGroupTypeRepoBase.QueryProvider;
                {
                    qptr.Source = result;
                    bool ok;
                    // prevlast is handed to the provider so the count and the pages can start
                    // after the last item a caller already has.
                    result = qptr.GenQuery(cntx, prevlast, out ok);
                    if (!ok)    
                        throw new Exception("syntax error");
                }

                var totalitems = result.Count();
                int blocks, lasttotal;
                bool islastblock;

                if (maxblocks != null)
                {
                    // More items than maxblocks full pages fit means only maxblocks pages are
                    // described and more follow: 23 items, pagesize 10, maxblocks 2 gives 2
                    // blocks, lasttotal 0 and islastblock false.
                    if (totalitems > maxblocks.Value * pagesize)
                    {
                        blocks = maxblocks.Value;
                        lasttotal = 0;
                        islastblock = false;
                    }
                    else
                    {
                        lasttotal = totalitems % pagesize;
                        // Rounds up for a partial final page: 23 items at pagesize 10 gives
                        // lasttotal 3 and 3 blocks.
                        blocks = lasttotal != 0 ? totalitems / pagesize + 1 : totalitems / pagesize;
                        islastblock = true;
                    }
                }
                else
                {
                    lasttotal = totalitems % pagesize;
                    blocks = lasttotal != 0 ? totalitems / pagesize + 1 : totalitems / pagesize;
                    islastblock = true;
                }

                var blockresult = new UserGroupTypePageBlock();
                blockresult.TotalEntities = totalitems;
                // Counts pages over every matching item, ignoring maxblocks: 23 items at pagesize
                // 10 give 3.
                blockresult.TotalPages = totalitems % pagesize == 0 ? totalitems / pagesize : totalitems / pagesize + 1;

                #region Page Local Variables

                if (blocks > 0)
                {
                    var collected = new List<UserGroupType>();
                    for (var i = 0; i < blocks; i++)
                    {
                        // Every block but the last spans pagesize items; the last spans lasttotal,
                        // or a full page when lasttotal is 0. With 23 items and 10 per page the
                        // third block spans 3.
                        var take = i < blocks - 1 ? pagesize : (lasttotal == 0 ? pagesize : lasttotal);
                        var first = i == 0 ? result.Take(1).Single() : result.Skip(i * pagesize).Take(1).Single();

                        collected.Add(first.ShallowCopy(false, false));

                        // The last item of block i sits at index i*pagesize+take-1, so the third
                        // block of 23 spans items 20 to 22.
                        var last = result.Skip(i * pagesize + take - 1).Take(1).Single();
                        collected.Add(last.ShallowCopy(false, false));
                    }

                    var pages = new List<UserGroupTypePage>();
                    // collected holds a first and last item for each block in turn, so stepping by
                    // two pairs them and i/2 is the page index.
                    for (var i = 0; i < collected.Count; i += 2)
                    {
                        var cblock = new UserGroupTypePage(0);
                        cblock.Index_ = i / 2;
                        cblock.FirstItem = collected[i];
                        cblock.LastItem = collected[i + 1];

                        pages.Add(cblock);
                    }

                    blockresult.IsLastBlock = islastblock;
                    if (maxblocks != null)
                    {
                        if (!blockresult.IsLastBlock)
                            blockresult.IsLastBlock = collected.Count < maxblocks.Value;
                    }

                    if (blockresult.IsLastBlock)
                    {
                        // Only the final page of a last block is marked as the end of the data.
                        if (pages.Count > 0)
                            pages[pages.Count - 1].IsLastPage = true;
                    }

                    blockresult.Pages = pages.ToArray();
                    blockresult.BlockCount = pages.Count;
                }
                else
                {
                    // No matching items still yields one blank page, so Pages is never empty.
                    blockresult.BlockCount = 0;
                    blockresult.IsLastBlock = true;
                    blockresult.Pages = new UserGroupTypePage[] { new UserGroupTypePage(0) };
                }
                #endregion

                return blockresult;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(SyncRoot);
            }
        }

        public override IEnumerable<UserGroupType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserGroupType prevlast)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(SyncRoot, ref lockTaken);

                var result = DataList.Select(d => d);
                var qptr = queryptr.Provider as UserGroupTypeRepoBase.QueryProvider;
                {
                    qptr.Source = result;

                    bool ok;
                    // prevlast makes the provider start after the previous page's last item, so
                    // each call returns the next page.
                    result = qptr.GenQuery(cntx, prevlast, out ok);
                    if (!ok)
                        throw new Exception("syntax error");
                }

                // The list is built while the lock is held; it holds at most pagesize items in the
                // provider's order.
                var result2 = result.Count() > pagesize ? result.Select(d => d).Take(pagesize).ToList() : result.ToList();
                // This Select is deferred, so the copies are made when the caller enumerates the
                // result, after the lock has been released.
                return result2.Select(d => d.ShallowCopy(false, false));
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(SyncRoot);
            }
        }
    }
}
