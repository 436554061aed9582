/*
 * Keeps MemberNotificationType entities in a static in-memory list and serves add/update, removal,
 * key lookups, queries and paging from it, with each public operation taking one static lock. Each
 * cached type carries a deferred filter over MemberNotificationRepo.DataList by TypeID as its
 * MemberNotificationEnum; this is set when an item is added or when InitRelationship runs over a
 * preloaded list. Saving a type then saves its ChangedMemberNotifications through a
 * MemberNotification repo, and removing a type first removes its children the same way. Queries
 * that carry a SortToken hand the source sequence to the token's QueryProvider and run GenQuery on
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GarreLix.RDB.Data.MembershipPlus;
namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    /// <summary>
    ///  * [BOID::0009362255575640864770][BO Business Object (MemberNotificationTypeRepo.cs,0)] MemberNotificationTypeRepo
    /// </summary>
    public class MemberNotificationTypeRepo: MemberNotificationTypeRepoBase
	{
        /// <summary>
        /// Static, so every repo instance shares this one lock; RepoLoadEntityGraphRecurs and the
        /// RepoQuery wrappers take no lock themselves and rely on the locked methods they call.
        /// </summary>
        private static object SyncRoot = new Object();
        /// <summary>
        /// Stays null until DataList is first read, and InitRelationship and ResetRelationship
        /// return at once while it is null.
        /// </summary>
        internal static List<MemberNotificationType> _dataList = null;

        /// <summary>
        /// Every access after the first returns the same list instance, so all instances read and
        /// write one shared cache.
        /// </summary>
        internal static List<MemberNotificationType> DataList
        {
            get { return _dataList != null ? _dataList : (_dataList = new List<MemberNotificationType>()); }
        }

        internal static void InitRelationship()
        {
            if (_dataList == null) return;
            // Sets up the child view for items already placed in the list, for example after bulk
            // loading.
            foreach (var rc in _dataList.Select(d => d)) // load dep-from main navs only
            {
                int e_ID = rc.ID;
                // Where is deferred, so this view follows later changes to
                // MemberNotificationRepo.DataList rather than holding the children present now;
                // e_ID is copied to a local before the lambda captures it.
                rc.MemberNotificationEnum = MemberNotificationRepo.DataList.Where(d => d.TypeID == e_ID);
                rc.DistinctString = null; // force re-gen
            }
        }

        internal static void ResetRelationship()
        {
            if (_dataList == null) return;
            foreach (var rc in _dataList.Select(d => d))
            {
            }
        }
        #region Load one to many navigation

        #region Test existence

		public override string NextJoin(string membname, string psetid)
		{
			return null;
		}

        /// <summary>
        /// The in-memory store is always present, so the check returns true without looking at
        /// cntx.
        /// </summary>
        public override Boolean RepoDoesExist(CallContext cntx) 
        { 
            return true; 
        }
        #endregion
        #endregion
        
        #region AddOrUpdate

        /// <summary>
        /// Child saves made inside _repoAddOrUpdate run while this lock is still held.
        /// </summary>
        public override MemberNotificationTypeUpdateResult RepoAddOrUpdate(CallContext cntx, MemberNotificationType entity)
        {
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

        private MemberNotificationTypeUpdateResult _repoAddOrUpdate(CallContext cntx,MemberNotificationType entity)
        {
            // UpdatedItem is the caller's entity, not the cached object, and the entity updated
            // events also receive the caller's entity.
            var result = new MemberNotificationTypeUpdateResult() { UpdatedItem = entity };
            // Values are normalized before the ID lookup, so the cache compares and stores
            // normalized data.
            entity.NormalizeValues();
            // SingleOrDefault throws InvalidOperationException if more than one cached item shares
            // the ID.
            var exist = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();

            if (exist == null) // add
            {
                // The cache keeps the object returned by ShallowCopy rather than the caller's
                // entity, so flags below are set on the cached copy and, at the end, separately on
                // the entity.
                exist = entity.ShallowCopy(false,false);
                DataList.Add(exist);

                int e_ID = exist.ID;
                exist.MemberNotificationEnum = MemberNotificationRepo.DataList.Where(d => d.TypeID == e_ID);

                exist.IsPersisted = true;
                exist.IsEntityChanged = false;
                exist.DistinctString = null; // force re-gen
                // Bit 1 marks the add path; later branches set 2 for a merged name change, 4 for a
                // skipped invalid item and 1024 when nothing changed.
                result.OpStatus |= 1;
                RDBContext.OnEntityUpdated(EntitySetType.MemberNotificationType, result.OpStatus, entity);
            }
            else // update
            {
                bool typeNameChanged = entity.IsTypeNameModified;
                // An update goes ahead when the entity is persisted, the context allows
                // overriding, or its type name is unchanged. Example: IsPersisted false,
                // OverrideExisting false and IsTypeNameModified true goes to the else branch.
                if (entity.IsPersisted || cntx.OverrideExisting || !typeNameChanged) // make sure it is not a new entity
                {
                    // Rescans the list for the matching index and stops at the first match.
                    for (int i = 0; i < DataList.Count; i++)
                    {
                        if (DataList[i].ID == entity.ID) // set referene to that in cache
                        {
                            if (entity.ID != exist.ID) // set ref to the real entity if differ
                            {
                                entity.ID = exist.ID;
                                result.OpStatus |= 8;
                            }
                            if (typeNameChanged)
                            {
                                // Changes are merged only when the type name was modified, since
                                // that is the only change flag this method checks.
                                MemberNotificationType.MergeChanges(entity, exist);
                                exist.IsTypeNameModified = false; // reset
                                result.OpStatus |= 2;
                                RDBContext.OnEntityUpdated(EntitySetType.MemberNotificationType, result.OpStatus, entity);
                            }
                            else
                            {
                                // 1024 is set only when the type name is unchanged and bit 8 was
                                // not set.
                                if ((result.OpStatus & 8) == 0) result.OpStatus |= 1024;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // With IgnoreInvalideItems set, the rejection only sets bit 4, and execution
                    // still reaches the flag resets and child saves below.
                    if (cntx.IgnoreInvalideItems)
                        result.OpStatus |= 4;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
            }

            // Runs on every path that does not throw, so the caller's entity leaves marked
            // persisted and unchanged.
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsTypeNameModified = false;
            #region Update child navigated entities
            if (entity.ChangedMemberNotifications != null)
            {
                // i indexes tmplist and k only counts one pass per child. A saved child is
                // removed, so i stays; a failed child advances i. Example: a succeeds, b fails, c
                // succeeds, leaving [b].
                int i = 0;
                var tmplist = new List<MemberNotification>(entity.ChangedMemberNotifications);
                var childRepo = RDBContext.CreateMemberNotificationRepo();
                for (int k = 0; k < entity.ChangedMemberNotifications.Length; k++)
                {
                    // set parent id to ChangeMemberNotifications and do update
                    var childItem = tmplist[i]; childItem.TypeID = entity.ID;
                    // The child's TypeID was set to this entity's ID just before, so a new type's
                    // children point at it.
                    var childresult = childRepo.RepoAddOrUpdate(cntx, childItem);
                    // A save counts as done only when no conflict came back and an updated item
                    // did.
                    if (childresult.ConflictItem == null && childresult.UpdatedItem != null)
                        tmplist.RemoveAt(i); // processed and remove it.
                    else i++; // skip unsuccessful member
                }

                // Only children that failed to save stay in the list for a later retry.
                entity.ChangedMemberNotifications = tmplist.ToArray();

                // When every child was saved, the property is set to null instead of an empty
                // array.
                if (tmplist.Count == 0) entity.ChangedMemberNotifications = null;
            }
            #endregion
            return result;
        }
        #endregion

        #region Delete the item
        /// <summary>
        /// The cascade to child notifications runs inside this lock as well.
        /// </summary>
        public override void RepoRemove(CallContext cntx, MemberNotificationType entity)
        {
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }

        private void _repoRemove(CallContext cntx,MemberNotificationType entity)
        {
            #region Remove and cascade to child navigated entities

            #region remove child members from MemberNotification
            var cChildRepo1 = RDBContext.CreateMemberNotificationRepo();
            // ToArray takes a snapshot, so the loop runs over a fixed array even if child removals
            // change MemberNotificationRepo.DataList.
            var cChilds1 = MemberNotificationRepo.DataList.Where(d => d.TypeID == entity.ID).ToArray();
            foreach (var child in cChilds1) cChildRepo1.RepoRemove(cntx, child);
            #endregion
            #endregion

            // If no cached item has the ID, pos stays -1 and nothing is removed or raised, without
            // an error.
            int pos = -1;
            for (int i = 0; i < DataList.Count; i++) if (DataList[i].ID == entity.ID) { pos = i; break; }
            if (pos != -1)
            {
                // The cached item's child view is cleared before the item leaves the list.
                DataList[pos].MemberNotificationEnum = null;

                DataList.RemoveAt(pos);
                // Removal events pass 256 as the status, with the caller's entity rather than the
                // removed cached object.
                RDBContext.OnEntityUpdated(EntitySetType.MemberNotificationType, 256, entity);
            }
            return;
        }
        #endregion

        #region Load record with Keys

        public override MemberNotificationType RepoLookupByKey(CallContext cntx,int _ID)
        {
            lock (SyncRoot)
            {
                // Returns a copy or null when absent; duplicate IDs make SingleOrDefault throw.
                return DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false,false)).SingleOrDefault();
            }
        }

        /// <summary>
        /// Loads the root as a copy, then its upstream links (empty for this type) and its child
        /// notifications; returns null when the ID is unknown.
        /// </summary>
        public override MemberNotificationType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets = null, EntitySetRelation[] futherDrillSets = null)
        {
            var item = RepoLookupByKey(cntx, _ID);
            if (item == null) return null;
            RepoLoadDependOnsRecurs(cntx, item, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);

            return item;
        }

        #endregion

        /// <summary>
        /// Same ID filter as the key lookup, but it returns a list, which is empty when nothing
        /// matches.
        /// </summary>
        public override List<MemberNotificationType> RepoLookupByNature(CallContext cntx, int _ID)
        {
            lock (SyncRoot)
            {
                return DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false,false)).ToList();
            }
        }

        //------ cascaded load the downstream entities ---
		//--- Join navigations in load

		//--- Reference navigations in load

		#region Load towards single related downstream entity

		public void RepoLoadDependOnsRecurs(CallContext cntx, MemberNotificationType entity, EntitySetType[] excludedSets = null, EntitySetRelation[] futherDrillSets = null)
		{
		}
		#endregion

        #region Query towards one to many navigations

        /// <summary>
        /// Passes shallowCopy false, so callers get the cached child objects themselves;
        /// RepoQueryAllLowerMemberNotifications returns copies instead.
        /// </summary>
        public override IEnumerable<MemberNotification> RepoQueryLowerMemberNotifications(CallContext cntx, MemberNotificationType entity, SortToken queryptr)
        {
            return _QueryLowerMemberNotifications(cntx, entity, queryptr, false);
        }

        private IEnumerable<MemberNotification> _QueryLowerMemberNotifications(CallContext cntx,MemberNotificationType entity, SortToken queryptr,bool shallowCopy)
        {
            lock (SyncRoot)
            {
                // Without a token, every child whose TypeID equals the entity's ID is returned.
                if (queryptr == null)
                {
                    return MemberNotificationRepo.DataList.Where(d => d.TypeID == entity.ID)
                                          .Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();
                }
                else
                {
                    var sourceList = MemberNotificationRepo.DataList
                                      .Where(d => d.TypeID == entity.ID);

                    bool syntaxOk;
                    // The token's Provider must be a MemberNotificationRepo.QueryProvider; its
                    // Source is set to the filtered children before GenQuery builds the query.
                    var provider = queryptr.Provider as MemberNotificationRepo.QueryProvider;
                    provider.Source = sourceList;
                    // Null is passed where the paging methods pass prevlast.
                    var qresult = provider.GenQuery(cntx, null, out syntaxOk);
                    if (syntaxOk) return qresult.Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();
                    else throw new Exception("syntax error");
                }
            }
        }
        public override IEnumerable<MemberNotification> RepoQueryAllLowerMemberNotifications(CallContext cntx, MemberNotificationType entity, SortToken queryptr)
        {
            return _QueryLowerMemberNotifications(cntx, entity, queryptr, true);
        }
        #endregion


        //-------- Fill the cascaded upstream entity -------- 

		#region Load towards many related upstream entities

		public void RepoLoadDependentsRecurs(CallContext cntx, MemberNotificationType entity, EntitySetType[] excludedSets = null, EntitySetRelation[] futherDrillSets = null)//1
		{
				// Children are loaded unless MemberNotification is in excludedSets.
				if ( excludedSets == null || !excludedSets.Contains(EntitySetType.MemberNotification)){
					// Copies are used, so loading notice data and graphs below does not write into
					// the cached children.
					var childs = _QueryLowerMemberNotifications(cntx, entity, null, true).ToArray();
					var childRepo = new MemberNotificationRepo();
				    foreach(var childitem in childs)
					{
						// NoticeMsg and NoticeData are loaded one by one from the child repo,
						// taking Item1 of each returned tuple, and each is marked loaded.
						childitem.NoticeMsg = childRepo.RepoLoadEntityNoticeMsg(cntx, childitem.ID).Item1;
						childitem.IsNoticeMsgLoaded = true;
						childitem.NoticeData = childRepo.RepoLoadEntityNoticeData(cntx, childitem.ID).Item1;
						childitem.IsNoticeDataLoaded = true;

						// MemberNotificationType is added only to the set passed to the child's
						// upstream load, so that load does not come back to this type; the child's
						// own children get the original excludedSets.
						var toexcludes = new List<EntitySetType>(excludedSets == null ? new EntitySetType[]{} : excludedSets); 
						toexcludes.Add(EntitySetType.MemberNotificationType);   
						childRepo.RepoLoadDependOnsRecurs(cntx, childitem, toexcludes.ToArray(), futherDrillSets);
						childRepo.RepoLoadDependentsRecurs(cntx, childitem, excludedSets, futherDrillSets);
					}
					// The loaded children are placed in ChangedMemberNotifications, so a later
					// RepoAddOrUpdate of this entity saves them back through the child repo.
					entity.ChangedMemberNotifications = childs;
				}
		}
		#endregion
        #region Query 

        /// <summary>
        /// Counts the whole cache without a token, otherwise counts what GenQuery returns over it.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var sourceList = DataList.Select(d => d);

                if (queryptr == null) return sourceList.Count();
                else
                {
                    bool syntaxOk;
                    var provider = queryptr.Provider as MemberNotificationTypeRepo.QueryProvider;
                    provider.Source = sourceList;
                    var qresult = provider.GenQuery(cntx, null, out syntaxOk);
                    if (syntaxOk) return qresult.Count();
                    else throw new Exception("syntax error");
                }
            }
        }



        public override IEnumerable<MemberNotificationType> RepoQuery(CallContext cntx, SortToken queryptr,int? maxcount=null)
        {
            return _Query(cntx,queryptr, maxcount,false);

        }

        /// <summary>
        /// Defaults to copying, but RepoQuery passes false and returns cached objects while
        /// RepoQueryAll passes true.
        /// </summary>
        private IEnumerable<MemberNotificationType> _Query(CallContext cntx, SortToken queryptr,int? maxcount = null, Boolean shallowCopy = true)
        {
            lock (SyncRoot)
            {
                IEnumerable<MemberNotificationType> result;

                if (queryptr == null)
                {
                    result = DataList.Select(d => shallowCopy ? d.ShallowCopy(false,false) : d);
                    // Take is applied before ToList, so with maxcount only that many items are
                    // produced.
                    if (maxcount != null) result = result.Take(maxcount.Value);
                    return result.ToList();
                }
                else
                {
                    var sourceList = DataList.Select(d => d);
                    bool syntaxOk;
                    var provider = queryptr.Provider as MemberNotificationTypeRepo.QueryProvider;
                    provider.Source = sourceList;
                    var qresult = provider.GenQuery(cntx, null, out syntaxOk);
                    if (syntaxOk)
                    {
                        // The limit is applied before the copy, so only the items returned are
                        // copied.
                        if (maxcount != null) qresult = qresult.Take(maxcount.Value);
                        return qresult.Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();
                    }
                    else throw new Exception("syntax error");
                }
            }
        }
        public override IEnumerable<MemberNotificationType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount,true);
        }

        #endregion

        #region Paging

        /// <summary>
        /// queryptr is dereferenced without a null check, and prevlast is handed to GenQuery.
        /// </summary>
        public override MemberNotificationTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, MemberNotificationType prevlast, int? maxblocks = null)
        {
            lock (SyncRoot)
            {
                var sourceList = DataList.Select(d => d);

                bool syntaxOk;
                var provider = queryptr.Provider as MemberNotificationTypeRepo.QueryProvider;
                provider.Source = sourceList;
                var qresult = provider.GenQuery(cntx, prevlast, out syntaxOk);
                if (!syntaxOk) throw new Exception("syntax error");

                int totalEntities = qresult.Count();
                int totalBlocks = 0;
                int remainItems = 0;
                Boolean isLastBlock = false;
                if (maxblocks != null)
                {
                    // Example with pagesize 10 and maxblocks 3: 45 entities exceed 30, giving 3
                    // blocks and not the last block; 25 entities give remainder 5, 3 blocks and
                    // the last block.
                    if (totalEntities > maxblocks.Value * pagesize)
                    {
                        totalBlocks = maxblocks.Value; remainItems = 0; isLastBlock = false;
                    }
                    else
                    {
                        remainItems = totalEntities % pagesize;
                        totalBlocks = remainItems != 0 ? (totalEntities / pagesize + 1) : (totalEntities / pagesize);
                        isLastBlock = true;
                    }
                }
                else
                {
                    remainItems = totalEntities % pagesize;
                    totalBlocks = remainItems != 0 ? (totalEntities / pagesize + 1) : (totalEntities / pagesize);
                    isLastBlock = true;
                }

                var blocks = new MemberNotificationTypePageBlock();

                blocks.TotalEntities = totalEntities;
                // TotalPages counts all matching pages whatever maxblocks is, so 45 entities with
                // pagesize 10 give 5.
                blocks.TotalPages = totalEntities % pagesize == 0 ? totalEntities / pagesize : (totalEntities / pagesize + 1);

                if (totalBlocks > 0)
                {
                    var entityPages = new List<MemberNotificationType>();
                    for (int i = 0; i < totalBlocks; i++)
                    {
                        // Only the final block may be shorter. With 25 entities and pagesize 10,
                        // block 2 holds 5, so its last item sits at 2*10+5-1 = 24.
                        int thisPageSize = (i < totalBlocks - 1) ? pagesize : ((remainItems == 0) ? pagesize : remainItems);
                        // Each page records only copies of its first and last items, added to
                        // entityPages in pairs.
                        var firstItem = i == 0 ? qresult.Take(1).Single() : qresult.Skip(i * pagesize).Take(1).Single();
                        entityPages.Add(firstItem.ShallowCopy(false,false));
                        var lastItem = qresult.Skip(i * pagesize + thisPageSize - 1).Take(1).Single();
                        entityPages.Add(lastItem.ShallowCopy(false,false));
                    }

                    var pages = new List<MemberNotificationTypePage>();
                    // Each pair of entries becomes one page, so the page index is i/2.
                    for (int i = 0; i < entityPages.Count; i += 2)
                    {
                        var ep = new MemberNotificationTypePage(0);
                        ep.Index_ = i / 2;
                        ep.FirstItem = entityPages[i];
                        ep.LastItem = entityPages[i + 1];
                        pages.Add(ep);
                    }

                    blocks.IsLastBlock =  isLastBlock;
                    if (maxblocks != null && !blocks.IsLastBlock) blocks.IsLastBlock = entityPages.Count < maxblocks.Value;
                    if (blocks.IsLastBlock && pages.Count > 0) pages[pages.Count - 1].IsLastPage = true;
                    blocks.Pages = pages.ToArray();
                    blocks.BlockCount = pages.Count;
                }
                else
                {
                    blocks.BlockCount = 0;
                    blocks.IsLastBlock = true;
                    // An empty result still returns one default page, with BlockCount 0 and the
                    // block marked last.
                    blocks.Pages = new MemberNotificationTypePage[] {new MemberNotificationTypePage(0)};
                }

                return blocks;
            }
        }

        public override IEnumerable<MemberNotificationType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, MemberNotificationType prevlast)
        {
            lock (SyncRoot)
            {
                var sourceList = DataList.Select(d => d);

                bool syntaxOk;
                var provider = queryptr.Provider as MemberNotificationTypeRepo.QueryProvider;
                provider.Source = sourceList;
                var qresult = provider.GenQuery(cntx, prevlast, out syntaxOk);
                if (!syntaxOk) throw new Exception("syntax error");

                // Takes at most pagesize items from the GenQuery result, which starts from
                // prevlast.
                List<MemberNotificationType> rs = qresult.Count() > pagesize ? qresult.Select(d=>d).Take(pagesize).ToList() : qresult.ToList();
                // Select is deferred, so the copies are made when the caller enumerates the
                // result, after the lock has been released.
                return rs.Select(d => d.ShallowCopy(false,false));
            }
        }

        #endregion
	}
}
