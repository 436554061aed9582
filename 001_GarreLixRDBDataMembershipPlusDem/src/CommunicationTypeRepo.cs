/*
 * Keeps CommunicationType entities in one static in-memory list guarded by a single lock. Each
 * entity is linked to its Communication children in CommunicationRepo.DataList by matching their
 * TypeID to its ID. Public Repo methods take the lock and hand off to private workers. Writes
 * store a copy of the incoming entity, raise RDBContext.OnEntityUpdated with a status bit mask,
 * then save the entity's changed children through a Communication repository. Reads filter the
 * list directly or through the QueryProvider on a SortToken, whose Source is set before GenQuery
 * runs, and removing a type first removes its children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Demo;

namespace GarreLix.RDB.Data.MembershipPlus.Demo {
	public class CommunicationTypeRepo : CommunicationTypeRepoBase {
		/// <summary>
		/// Static, so every repository instance shares one lock over the static list.
		/// </summary>
		private static object SyncRoot = new object();
		/// <summary>
		/// Null until DataList is first read; InitRelationship and ResetRelationship return at once
		/// while it is still null.
		/// </summary>
		internal static List<CommunicationType> _dataList = null;

		internal static List<CommunicationType> DataList {
			get {
				return _dataList ?? (_dataList = new List<CommunicationType>());
			}
		}

		internal static void InitRelationship() {
			if (_dataList == null) return;
			foreach (var e in _dataList.Select(d => d)) {
				int eID = e.ID;
				// A deferred LINQ query, so it re-reads the Communication list each time it is
				// enumerated; eID is copied to a local so the lambda captures this entity's ID.
				e.CommunicationEnum = CommunicationRepo.DataList.Where(d => d.TypeID == eID);
				e.DistinctString = null;
			}
		}

		internal static void ResetRelationship() {
			if (_dataList == null) return;
			foreach (var e in _dataList.Select(d => d)) {
			}
		}

		public override string NextJoin(string membname, string psetid) {
			return null;
		}
		public override bool RepoDoesExist(CallContext cntx) { return true; }
		public override CommunicationTypeUpdateResult RepoAddOrUpdate(CallContext cntx, CommunicationType entity) {
			lock (SyncRoot) {
				return _repoAddOrUpdate(cntx, entity);
			}
		}
		
		//here is the locked part
		private CommunicationTypeUpdateResult _repoAddOrUpdate(CallContext cntx, CommunicationType entity) {
			var res = new CommunicationTypeUpdateResult() {
						UpdatedItem = entity
			};
			
			entity.NormalizeValues();
			
			// SingleOrDefault throws if two stored entries share the ID, so IDs in the list must
			// stay unique.
			var x1 = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();
			if (x1 == null) {
				//add new
				x1 = entity.ShallowCopy(false, false);
				// A shallow copy is stored instead of the caller's object, so later edits to the
				// caller's entity do not reach the list.
				DataList.Add(x1);
				int eID = x1.ID; 
				x1.CommunicationEnum = CommunicationRepo.DataList.Where(d => d.TypeID == eID);
				x1.IsPersisted = true;
				x1.IsEntityChanged = false;
				x1.DistinctString = null;
				// Bit 1 marks an add; the event receives the caller's entity, not the stored copy.
				res.OpStatus |= 1;
				RDBContext.OnEntityUpdated(EntitySetType.CommunicationType, res.OpStatus, entity);
			} else {
				var typeHasName = entity.IsTypeNameModified;
				// An existing entry is touched when the incoming entity is already persisted, the
				// context allows overriding, or its TypeName was not modified; otherwise
				// IgnoreInvalideItems decides between setting bit 4 and throwing.
				if (entity.IsPersisted || cntx.OverrideExisting || ! typeHasName ) {
					for (int idx = 0; idx < DataList.Count; idx++) {
						if (DataList[idx].ID == entity.ID) {

									if (entity.ID != x1.ID) {
										entity.ID = x1.ID;
										res.OpStatus |= 8;
									}
									

							if (typeHasName) {
								// Values are merged into the stored entry, with bit 2 set, only
								// when TypeName was modified; an unmodified entity leaves the
								// entry untouched and gets bit 1024.
								CommunicationType.MergeChanges(entity, x1);
								x1.IsTypeNameModified = false;
								res.OpStatus |= 2;
								RDBContext.OnEntityUpdated(EntitySetType.CommunicationType, res.OpStatus, entity);
							} else 
							if ((res.OpStatus & 8) == 0 ) {
								res.OpStatus |= 1024;
							}
							
							break;
						}
					}
				} else {
					// Overriding is not allowed
					if (cntx.IgnoreInvalideItems) {
						res.OpStatus |= 4;
					} else {
						throw new System.Exception( "Overwriting existing entity is not allowed");
					}
				}
			}
			
			// Reached for adds, updates and ignored overwrites alike, so the caller's entity
			// always leaves marked persisted and unchanged.
			entity.IsPersisted = true;
			entity.IsEntityChanged = false;
			entity.DistinctString = null;
			entity.IsTypeNameModified = false;
			
				//update subrelations
				if (entity.ChangedCommunications != null) {
				
					var childSelectors = new List<Communication>(entity.ChangedCommunications); 
					var childRepo = RDBContext.CreateCommunicationRepo();
					int childIdx = 0;
					// childIdx advances only on failure, so it follows the shrinking copy: with
					// children a, b, c where b fails, a is removed (index 0 now holds b), b stays
					// (childIdx becomes 1), c is removed, leaving [b].
					for (int idx = 0; idx < entity.ChangedCommunications.Length; idx++) {
						var selectors = childSelectors[childIdx];
						// Each child is pointed at this type's ID before it is saved.
						selectors.TypeID = entity.ID;
						var childRes = childRepo.RepoAddOrUpdate(cntx, selectors);
						if (childRes.ConflictItem == null && childRes.UpdatedItem != null) {
							childSelectors.RemoveAt(childIdx);
						} else {
							childIdx++;
						}
					}
					entity.ChangedCommunications = childSelectors.ToArray();
				}
			
				// The leftover list built just above is cleared only when it is empty, so the caller
				// sees the children that failed.
				if (entity.ChangedCommunications != null && entity.ChangedCommunications.Length == 0) entity.ChangedCommunications = null;
				
			return res;
		}

		public override void RepoRemove(CallContext cntx, CommunicationType entity) {
			lock (SyncRoot) {
				_repoRemove(cntx, entity);
			}
		}
		private void _repoRemove(CallContext cntx, CommunicationType entity) {
			
				var srcCommunication = RDBContext.CreateCommunicationRepo();
				// ToArray fixes the set of children before any of them is removed; they are
				// removed even when no stored type with this ID exists.
				var Communications = CommunicationRepo.DataList.Where(d => d.TypeID == entity.ID).ToArray();
				foreach (var relentity in Communications)
				{
					srcCommunication.RepoRemove(cntx, relentity);

				}
				
			int existingIndx = -1;
			for(int idx = 0; idx < DataList.Count; idx ++) {
				 if (DataList[idx].ID == entity.ID) {
				 	existingIndx = idx;
				 	break;
				 }
			}
			
			if (existingIndx != -1) {
			
				//dependents were removed above, only the dependency link is cleared here
				if (DataList[existingIndx].CommunicationEnum != null) DataList[existingIndx].CommunicationEnum = null;
				DataList.RemoveAt(existingIndx);
				// 256 is the status passed for a removal; no event is raised when the ID was not
				// stored.
				RDBContext.OnEntityUpdated(EntitySetType.CommunicationType, 256, entity);
			}
		}
		
		public override CommunicationType RepoLookupByKey(CallContext cntx, int _ID) {
			lock(SyncRoot) {
				var q = DataList.Where(d => d.ID == _ID);
				// A copy is returned, so editing the result does not change the stored entry; the
				// result is null when the ID is absent.
				var res =  q.Select(d=> d.ShallowCopy(false, false)).SingleOrDefault();
			
			return res;
			}
		}

		public override CommunicationType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
			var entity = RepoLookupByKey(cntx, _ID);
			RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
			RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
			return entity;
		}

		public override System.Collections.Generic.List<CommunicationType> RepoLookupByNature(CallContext cntx, System.Int32 _ID) {
			lock(SyncRoot) {
				var q = DataList.Where(d => d.ID == _ID);
				// Matches on ID like RepoLookupByKey, but returns a list of copies, empty when
				// nothing matches.
				return q.Select(d => d.ShallowCopy(false, false)).ToList();
			}
		}
				
		public void RepoLoadDependOnsRecurs(CallContext cntx, CommunicationType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
		}
		
		
		public override IEnumerable<Communication> RepoQueryLowerCommunications(CallContext cntx, CommunicationType entity, SortToken queryptr) {
			// Returns the stored Communication instances themselves, not copies.
			return _QueryLowerCommunications(cntx, entity, queryptr, shallowCopy: false);
		}
		
		private IEnumerable<Communication> _QueryLowerCommunications(CallContext cntx, CommunicationType entity, SortToken queryptr, bool shallowCopy) {
			lock(SyncRoot) {
				IEnumerable<Communication> tmpres;
				
				if (queryptr == null) {
					// The returned sequence is materialised while the lock is held.
					return CommunicationRepo.DataList.Where(d => d.TypeID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				}
				tmpres = CommunicationRepo.DataList.Where(d => d.TypeID == entity.ID);
				// The provider receives the TypeID-filtered children as Source; GenQuery reports
				// through valid whether the query could be built, and an invalid one throws.
				var q = (queryptr.Provider as CommunicationRepoBase.QueryProvider);
				q.Source = tmpres;
				bool valid;
				tmpres = q.GenQuery(cntx, null, out valid);
				if (valid)
					return tmpres.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				throw new System.Exception("syntax error" );
			}
		}
		
		public override IEnumerable<Communication> RepoQueryAllLowerCommunications(CallContext cntx, CommunicationType entity, SortToken queryptr) {
			// Same query, but every returned child is a copy.
			return _QueryLowerCommunications(cntx, entity, queryptr, shallowCopy: true);
		}
		
		public void RepoLoadDependentsRecurs(CallContext cntx, CommunicationType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
			//load the collections
			if (excludedSets == null || !excludedSets.Contains(EntitySetType.Communication)) {
				var r = _QueryLowerCommunications(cntx, entity, null, shallowCopy: true);
				var lst = r.ToArray();
				var repo = new CommunicationRepo ();
				foreach(var item in lst) { 
				{
					item.Comment = repo.RepoLoadEntityComment(cntx, item.ID).Item1;
					item.IsCommentLoaded = true;
					var exset = excludedSets == null ? new List<EntitySetType>() : new List<EntitySetType>(excludedSets);
					// CommunicationType is excluded when loading the child's depend-ons so the
					// walk does not climb back to this parent type; the dependents call keeps the
					// caller's original exclusions.
					exset.Add(EntitySetType.CommunicationType);
					repo.RepoLoadDependOnsRecurs(cntx, item, exset.ToArray(), futherDrillSets);
					repo.RepoLoadDependentsRecurs(cntx, item, excludedSets, futherDrillSets);
				}
				}
				// Storing the loaded children here means a later RepoAddOrUpdate of this entity
				// saves them again through the child repository.
				entity.ChangedCommunications = lst;
			}
		}
		
		public override Int64 RepoQueryItemCount(CallContext cntx, SortToken queryptr) {
			lock(SyncRoot) {
				IEnumerable<CommunicationType> tmpres;
				
				tmpres = DataList.Select(d => d);
				if (queryptr == null) {
					return tmpres.Count();
				}
				
				// With a query, the count is taken over whatever GenQuery yields from the whole
				// list.
				var q = (queryptr.Provider as QueryProvider);
				q.Source = tmpres;
				bool valid;
				tmpres = q.GenQuery(cntx, null, out valid);
				if (valid)
					return tmpres.Count();
				throw new System.Exception("syntax error" );
			}
		}
		
		public override IEnumerable<CommunicationType> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null) {
			return _Query(cntx, queryptr, maxcount, shallowCopy: false);
		}
		
		private IEnumerable<CommunicationType> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy  = true) {
			lock(SyncRoot) {
				IEnumerable<CommunicationType> tmpres;
				
				if (queryptr == null) {
					// Without a query, copying happens before maxcount is applied; with a query,
					// the filter and maxcount apply first and copying comes last.
					tmpres = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
					if (maxcount.HasValue) tmpres = tmpres.Take(maxcount.Value);
					return tmpres.ToList();
				}
				tmpres = DataList.Select(d => d);
				var q = (queryptr.Provider as QueryProvider);
				q.Source = tmpres;
				bool valid;
				tmpres = q.GenQuery(cntx, null, out valid);
				if (valid) {
					
					if (maxcount.HasValue) tmpres = tmpres.Take(maxcount.Value); 
					return tmpres.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				}
				throw new System.Exception("syntax error" );
			}
		}
		
		public override IEnumerable<CommunicationType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null) {
			// Relies on _Query's default, so results are copies.
			return _Query(cntx, queryptr, maxcount);
		}
				
		public override CommunicationTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, CommunicationType prevlast, int? maxblocks = null) {
			lock(SyncRoot) {
				IEnumerable<CommunicationType> tmpres = DataList.Select(d => d);
				var q = (queryptr.Provider as QueryProvider);
				q.Source = tmpres;
				bool valid;
				tmpres = q.GenQuery(cntx, prevlast, out valid);
				if (!valid) throw new System.Exception("syntax error");
				
				var totalEntities = tmpres.Count();
				
				int maxindx;
				int lastpage;
				bool isLastBlock;
				
				if (maxblocks != null) {
					// Example with pagesize 10 and 25 matches: with no maxblocks, or maxblocks 3,
					// lastpage is 5 and maxindx 3; with maxblocks 2, 25 exceeds 20, so only 2 full
					// pages are described and the block is not the last.
					if (totalEntities > maxblocks.Value*pagesize) {
						maxindx = maxblocks.Value;
						lastpage = 0;
						isLastBlock = false;
					} else {
						lastpage = totalEntities % pagesize;
						maxindx = lastpage != 0 ? totalEntities / pagesize + 1 : totalEntities / pagesize;
						isLastBlock = true;
					}
				} else {
				           	lastpage = totalEntities % pagesize;
				            maxindx = lastpage != 0 ? totalEntities / pagesize + 1 : totalEntities / pagesize;
				            isLastBlock = true;
				}
				
				var blockres = new CommunicationTypePageBlock();
				blockres.TotalEntities = totalEntities;
				// Counts pages over all matches regardless of maxblocks: 25 matches at size 10
				// give 3.
				blockres.TotalPages = totalEntities % pagesize == 0 ? totalEntities / pagesize : totalEntities / pagesize + 1; 
				//we will get an entry for previous of the first and first entry of next page
				if (maxindx > 0) {
					
				// Reached only when at least one item matches; with none, the block gets
				// BlockCount 0, IsLastBlock true and a single placeholder page.
				var tres = new List<CommunicationType>();
				for(int idx = 0; idx < maxindx; idx++) {
				    
				    // Only the final page of a last block uses the short size: for 25 items at
				    // size 10, pages span items 0-9, 10-19 and 20-24, and tres stores each page's
				    // first and last item as a pair.
				    int tmpPageSize = idx < maxindx - 1 ? pagesize : lastpage == 0 ? pagesize : lastpage;
					var el0 = idx == 0 ? tmpres.Take(1).Single() : tmpres.Skip(idx*pagesize).Take(1).Single();
					tres.Add(el0.ShallowCopy(false, false));
					var el1 = tmpres.Skip(idx * pagesize + tmpPageSize - 1).Take(1).Single();
					tres.Add(el1.ShallowCopy(false, false));
				}
				
					var pageRes = new List<CommunicationTypePage>();
					// Reads tres two entries at a time, so Index_ numbers the pages from 0.
					for(int idx = 0; idx < tres.Count; idx += 2) {
					    var pageEntry = new  CommunicationTypePage(0);
					    pageEntry.Index_ = idx / 2;
						pageEntry.FirstItem = tres[idx];
						pageEntry.LastItem = tres[idx + 1];
						pageRes.Add(pageEntry);
					}
					blockres.IsLastBlock = isLastBlock;
					if (maxblocks != null && ! blockres.IsLastBlock) blockres.IsLastBlock = tres.Count < maxblocks.Value;
					if (blockres.IsLastBlock && pageRes.Count > 0) pageRes[pageRes.Count-1].IsLastPage = true;
					blockres.Pages = pageRes.ToArray();					
					blockres.BlockCount = pageRes.Count;
				} else {blockres.BlockCount = 0; blockres.IsLastBlock = true; blockres.Pages = new CommunicationTypePage[] {new CommunicationTypePage(0)};}
				
				return blockres;
			}
		}
		
		public override IEnumerable<CommunicationType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, CommunicationType prevlast) {
			lock(SyncRoot) {
				IEnumerable<CommunicationType> tmpres = DataList.Select(d => d);
				var q = (queryptr.Provider as QueryProvider);
				q.Source = tmpres;
				bool valid;
				tmpres = q.GenQuery(cntx, prevlast, out valid);
				if (!valid) throw new System.Exception("syntax error");
				// Takes at most pagesize items from what GenQuery returns for prevlast.
				var res = tmpres.Count() > pagesize ? tmpres.Select(d=> d).Take(pagesize).ToList() : tmpres.ToList();
				
				// The list is built under the lock, but the copies are made lazily as the caller
				// enumerates the result.
				return res.Select(d => d.ShallowCopy(false, false));
			}
		}
	}
}
