/*
 * Keeps ShortMessageType entities in memory, in a static list that every instance of the class
 * shares, with one static lock around each access. RepoAddOrUpdate adds or merges an entity,
 * raises RDBContext.OnEntityUpdated, then saves the entity's pending child ShortMessages through
 * the short message repository. RepoRemove removes the child messages before the type itself. Each
 * type's ShortMessageEnum is a deferred filter over ShortMessageRepo.DataList by TypeID, so
 * enumerating it shows the messages present at that moment. Queries, counts and paging pass the
 * list to the sort token's QueryProvider and throw when it reports failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace GarreLix.RDB.Data.MembershipPlus.Demo{
	public class ShortMessageTypeRepo: ShortMessageTypeRepoBase{
		static object SyncRoot = new object();
		/// <summary>
		/// Stays null until DataList is first read, and InitRelationship returns early while it is
		/// null.
		/// </summary>
		internal static List<ShortMessageType> _dataList = null;
		internal static List<ShortMessageType> DataList{
			get{return _dataList ?? (_dataList = new List<ShortMessageType>());}
		}
		/// <summary>
		/// Rebinds every stored type's ShortMessageEnum to a deferred filter over the current
		/// message list and clears its DistinctString.
		/// </summary>
		internal static void InitRelationship(){
			if(_dataList == null)
				return;
			foreach(var ent in _dataList.Select(d=>d)){
				// The ID is copied into a local so the deferred filter keeps the key as it was at
				// binding time, even if ent.ID changes later.
				int e_ID = ent.ID;
				ent.ShortMessageEnum =  ShortMessageRepo.DataList.Where(d=>d.TypeID == e_ID);
				ent.DistinctString = null;
			}
		}
		internal static void ResetRelationship(){
			if(_dataList == null)
				return;
			foreach(var d in _dataList.Select(d=>d)){
			}
		}

		//******** NextJoin ********
		public override string NextJoin(string membname, string psetid)
		{
			return null;
		}

		//******* RepoDoesExist *********
		public override Boolean RepoDoesExist(CallContext cntx){
			return true;
		}

		//********* RepoAddOrUpdate ***********
		public override ShortMessageTypeUpdateResult RepoAddOrUpdate(CallContext cntx, ShortMessageType entity){
			// The static lock makes writes wait for every other locked member, and the nested
			// child saves further down also run while this lock is held.
			lock(SyncRoot){
				return _repoAddOrUpdate(cntx, entity);
			}
		}
		private ShortMessageTypeUpdateResult _repoAddOrUpdate(CallContext cntx, ShortMessageType entity){
			var upRes = new ShortMessageTypeUpdateResult{
				UpdatedItem = entity
			};

			ShortMessageType current;
			entity.NormalizeValues();
			// SingleOrDefault throws if two stored entries share an ID, so IDs in the list must
			// stay unique.
			current = DataList.Where(d=>d.ID == entity.ID).SingleOrDefault();
			if(current == null){
				// The list receives the object returned by ShallowCopy, not the caller's instance.
				current = entity.ShallowCopy();
				DataList.Add(current);
				int generatedID = current.ID;
current.ShortMessageEnum = ShortMessageRepo.DataList.Where(d=>d.TypeID == generatedID);
				current.IsPersisted = true;
				current.IsEntityChanged = false;
				current.DistinctString = null;
				upRes.OpStatus |= CardinalDBOpCode.EntityAdd;
				// The event carries the caller's entity, not the stored copy.
				RDBContext.OnEntityUpdated(EntitySetType.ShortMessageType, upRes.OpStatus, entity);
			} else{
				var typelabelChange = entity.IsTypeLabelModified;
				// An existing ID is updated when the incoming entity is marked persisted, the
				// context allows overriding, or TypeLabel is unchanged. An unpersisted entity
				// whose TypeLabel differs is a collision, which is either flagged as ignored or
				// rejected by the throw.
				if(entity.IsPersisted || cntx.OverrideExisting || !typelabelChange){
					for(int k =0; k < DataList.Count; k++){
						if(DataList[k].ID == entity.ID){
							if(entity.ID != current.ID){
								entity.ID = current.ID;
								upRes.OpStatus |= CardinalDBOpCode.EntityKeyUpdate;
							}
							// Only a TypeLabel change counts as an edit, and MergeChanges copies
							// it into the stored item.
							if(typelabelChange){
								ShortMessageType.MergeChanges(entity, current);
								current.IsTypeLabelModified = false;
								upRes.OpStatus |= CardinalDBOpCode.EntityUpdate;
								RDBContext.OnEntityUpdated(EntitySetType.ShortMessageType, upRes.OpStatus, entity);
							} else{
								// With no label change and no key update, the result is flagged
								// EntityInvalideUpdate and no event is raised.
								if((upRes.OpStatus & CardinalDBOpCode.EntityKeyUpdate) == 0)
								upRes.OpStatus |= CardinalDBOpCode.EntityInvalideUpdate;
							}
							break;
						}
					}
				}else{
					if(cntx.IgnoreInvalideItems){
						upRes.OpStatus |= CardinalDBOpCode.IgnoreInvalideUpdate;
					}else{
						throw new Exception("Overwriting existing entity is not allowed");
					}
				}
			}
			// These flags are reset on the caller's entity in every branch, including the one that
			// was ignored.
			entity.IsPersisted = true;
			entity.IsEntityChanged = false;
			entity.DistinctString = null;
			entity.IsTypeLabelModified = false;

			if(entity.ChangedShortMessages != null){
				var cnt = 0;
				List<ShortMessage> unsaved= new List<ShortMessage>(entity.ChangedShortMessages);
				ShortMessageRepoBase repo = RDBContext.CreateShortMessageRepo();
				// The loop runs once per original message. cnt points at the next candidate in
				// unsaved: a saved message is removed, so cnt stays put, and a failed one advances
				// cnt. For messages a, b and c where only b conflicts, unsaved goes from [a,b,c]
				// to [b,c] to [b], so only b remains pending.
				for(int i =0; i < entity.ChangedShortMessages.Length; i++){
					var nested = unsaved[cnt];
					// Setting the parent's ID as TypeID places the child under this type's
					// ShortMessageEnum filter.
					nested.TypeID = entity.ID;
					var res = repo.RepoAddOrUpdate(cntx, nested);
					if(res.ConflictItem != null || res.UpdatedItem == null){
						cnt++;
					}else
						unsaved.RemoveAt(cnt);
				}
				entity.ChangedShortMessages = unsaved.ToArray();
				// Null, not an empty array, marks that nothing is left to save.
				if(unsaved.Count == 0) entity.ChangedShortMessages = null;
			}
			return upRes;
		}

		//********* RepoRemove ***********
		public override void RepoRemove(CallContext cntx, ShortMessageType entity){
			lock(SyncRoot){
				_repoRemove(cntx, entity);
			}
		}
		private void _repoRemove(CallContext cntx, ShortMessageType entity){
			// The matching children are copied to an array and removed before the type, so the
			// loop does not enumerate the live message list while it is being changed.
			var items = ShortMessageRepo.DataList.Where(d=>d.TypeID == entity.ID).ToArray();
			ShortMessageRepoBase repo = RDBContext.CreateShortMessageRepo();
			foreach(var d in items){
				repo.RepoRemove(cntx, d);
			}
			int index = -1;
			for(int i = 0; i < DataList.Count; i++){
				if(DataList[i].ID == entity.ID){
					index = i;
					break;
				}
			}
			if(index != -1){
				// The deferred filter is detached before removal. The event is raised only if the
				// ID was found, but matching child messages are removed either way.
				DataList[index].ShortMessageEnum = null;
				DataList.RemoveAt(index);
				RDBContext.OnEntityUpdated(EntitySetType.ShortMessageType, CardinalDBOpCode.EntityRemove, entity);
			}
		}

		//********* LookupByKey **********
		public override ShortMessageType RepoLookupByKey(CallContext cntx, Int32 _ID){
			lock(SyncRoot){
				// Returns a copy of the stored item, null when the ID is absent, and throws if the
				// ID appears twice.
				return DataList.Where(d=>d.ID == _ID).Select(d=>d.ShallowCopy()).SingleOrDefault();
			}
		}

		//********* LoadEntityGraph **********
		public override ShortMessageType RepoLoadEntityGraphRecurs(CallContext cntx, Int32 _ID, 
			EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets){
			// A missing key ends the load with null. Otherwise parents are loaded first, then
			// children.
			var ent = RepoLookupByKey(cntx, _ID);
			if(ent == null)
				return null;
			RepoLoadDependOnsRecurs(cntx, ent, excludedSets, futherDrillSets);
			RepoLoadDependentsRecurs(cntx, ent, excludedSets, futherDrillSets);
			return ent;
		}

		//********* LookupByNature **********
		public override List<ShortMessageType> RepoLookupByNature(CallContext cntx, Int32 _ID){
			lock(SyncRoot){
				// Uses the same ID filter as the key lookup but returns a list, which is empty
				// when nothing matches.
				return DataList.Where(d=>d.ID == _ID).Select(d=>d.ShallowCopy()).ToList();
			}
		}

		//********* LoadDependOns **********
		public void RepoLoadDependOnsRecurs(CallContext cntx, ShortMessageType entity, 
			EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets){
		}

		//********* QueryAssociateShortMessage **********
		public override IEnumerable<ShortMessage> RepoQueryLowerShortMessages(CallContext cntx, ShortMessageType entity, SortToken queryptr){
			return _QueryLowerShortMessages(cntx, entity, queryptr, false);
		}
		/// <summary>
		/// shallowCopy chooses between the stored message objects (RepoQueryLowerShortMessages) and
		/// copies (the All variant). Results are built with ToList inside the lock, so the caller
		/// never enumerates the live list.
		/// </summary>
		private IEnumerable<ShortMessage> _QueryLowerShortMessages(CallContext cntx, ShortMessageType entity, SortToken queryptr, bool shallowCopy){
			IEnumerable<ShortMessage> tmp;
			Boolean passed;
			lock(SyncRoot){
				if(queryptr == null)
					return ShortMessageRepo.DataList.Where(d=>d.TypeID == entity.ID).Select(d=>shallowCopy ? d.ShallowCopy() : d).ToList();
				tmp = ShortMessageRepo.DataList.Where(d=>d.TypeID == entity.ID);
				var qprv = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
				// The provider object is shared through the token, and its Source is reassigned on
				// each call under the lock.
				qprv.Source = tmp;
				tmp = qprv.GenQuery(cntx, null, out passed);
				if(passed)
					return tmp.Select(d=>shallowCopy ? d.ShallowCopy() : d).ToList();
				else
					throw new Exception("syntax error");
			}
		}

		//********* QueryAllAssociateShortMessage **********
		public override IEnumerable<ShortMessage> RepoQueryAllLowerShortMessages(CallContext cntx, ShortMessageType entity, SortToken queryptr){
			return _QueryLowerShortMessages(cntx, entity, queryptr, true);
		}


		//********* LoadDependents **********
		public void RepoLoadDependentsRecurs(CallContext cntx, ShortMessageType entity, 
			EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets){
			// Children are skipped when ShortMessage is among the excluded sets.
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessage)){
				var changedMessages = _QueryLowerShortMessages(cntx, entity, null, true).ToArray();
				ShortMessageRepo shortMessageRepo = new ShortMessageRepo();
				foreach(var d in changedMessages){
					var tup = shortMessageRepo.RepoLoadEntityMsgData(cntx, d.ID);
					d.MsgData = tup.Item1;
					d.IsMsgDataLoaded = true;
					// ShortMessageType is added only to the exclusions for the child's upward
					// load, so loading a child does not walk back up to this type.
					var ext = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
					ext.Add(EntitySetType.ShortMessageType);
					shortMessageRepo.RepoLoadDependOnsRecurs(cntx, d, ext.ToArray(), futherDrillSets);
					shortMessageRepo.RepoLoadDependentsRecurs(cntx, d, excludedSets, futherDrillSets);
				}
				// Loaded messages end up in ChangedShortMessages, so a later RepoAddOrUpdate of
				// this entity saves them again.
				entity.ChangedShortMessages = changedMessages;
			}
		}

		//********* QueryItemCount **********
		public override Int64 RepoQueryItemCount(CallContext cntx, SortToken queryptr){
			lock(SyncRoot){
				IEnumerable<ShortMessageType> tmp = DataList.Select(d=>d);
				if(queryptr == null)
					return tmp.Count();
				var qprv = queryptr.Provider as QueryProvider;
				qprv.Source = tmp;
				tmp = qprv.GenQuery(cntx, null, out Boolean passed);
				if(passed)
					return tmp.Count();
				else
					throw new Exception("syntax error");
			}
		}

		//********* Query **********
		public override IEnumerable<ShortMessageType> RepoQuery(CallContext cntx, SortToken queryptr,
			int? maxcount = null){
			return _Query(cntx, queryptr, maxcount, false);
		}
		/// <summary>
		/// The default shallowCopy is true, but RepoQuery passes false and returns the stored
		/// instances. maxcount is applied after the provider's filtering.
		/// </summary>
		private IEnumerable<ShortMessageType> _Query(CallContext cntx, SortToken queryptr,
			int? maxcount = null, bool shallowCopy = true){
			lock(SyncRoot){
				if(queryptr == null){
					IEnumerable<ShortMessageType> temp1 = DataList.Select(d=>shallowCopy ? d.ShallowCopy() : d);
					if(maxcount != null)
						temp1 = temp1.Take(maxcount.Value);
					return temp1.ToList();
				}
				IEnumerable<ShortMessageType> tmp = DataList.Select(d=>d);
				var qprv = queryptr.Provider as QueryProvider;
				qprv.Source = tmp;
				tmp = qprv.GenQuery(cntx, null, out Boolean passed);
				if(passed){
					if(maxcount != null)
						tmp = tmp.Take(maxcount.Value);
					return tmp.Select(d=>shallowCopy ? d.ShallowCopy() : d).ToList();
				}
				else
					throw new Exception("syntax error");
			}
		}

		//********* QueryAll **********
		public override IEnumerable<ShortMessageType> RepoQueryAll(CallContext cntx, SortToken queryptr, 
			int? maxcount = null){
			return _Query(cntx, queryptr, maxcount, true);
		}

		//********* GetPageBlocks **********
		public override ShortMessageTypePageBlock RepoGetPageBlocks(CallContext cntx, Int32 pagesize, SortToken queryptr, 
			ShortMessageType prevlast, int? maxblocks = null){
			lock(SyncRoot){
				IEnumerable<ShortMessageType> tmp = DataList.Select(d=>d);
				var qprv = queryptr.Provider as QueryProvider;
				qprv.Source = tmp;
				// prevlast is passed to GenQuery as the position to continue from.
				tmp = qprv.GenQuery(cntx, prevlast, out Boolean passed);
				if(!passed)
					throw new Exception("syntax error");
				// For pagesize 10 and 25 items with no maxblocks, wpItemCount is 5 and wpPageCount
				// is 3. With maxblocks 2, 25 exceeds 20, so wpPageCount is 2 and wpLastPageIsFull
				// is false. A pagesize of 0 makes the % and / throw DivideByZeroException.
				int ttcount = tmp.Count();
				int wpPageCount, wpItemCount;
				Boolean wpLastPageIsFull;
				if(maxblocks != null){
					if(ttcount > maxblocks * pagesize){
						wpPageCount = maxblocks.Value;
						wpItemCount = 0;
						wpLastPageIsFull = false;
					}else{
						wpItemCount = ttcount % pagesize;
						wpPageCount = wpItemCount != 0 ? ttcount / pagesize + 1 : ttcount / pagesize;
						wpLastPageIsFull = true;
					}
				}else{
					wpItemCount = ttcount % pagesize;
					wpPageCount = wpItemCount != 0 ? ttcount / pagesize + 1 : ttcount / pagesize;
					wpLastPageIsFull = true;
				}
				var ret = new ShortMessageTypePageBlock();
				ret.TotalEntities = ttcount;
				ret.TotalPages = ttcount % pagesize == 0 ? ttcount / pagesize : ttcount / pagesize + 1;
				if(wpPageCount > 0){
					var keys = new List<ShortMessageType>();
					for(int i = 0; i < wpPageCount; i++){
						// Each page holds pagesize items, except the final page, which holds the
						// remainder when there is one.
						var _pzcount = (i < wpPageCount - 1) ? pagesize
							: (wpItemCount == 0 ? pagesize : wpItemCount);
						// For the third page of 25 items, the first key comes from index 20 and
						// the last from index 20+5-1=24. Each page adds a first and a last item to
						// keys.
						var f = (i == 0) ? tmp.Take(1).Single()
							: tmp.Skip(i * pagesize).Take(1).Single();
						keys.Add(f.ShallowCopy());
						var l = tmp.Skip(i * pagesize + _pzcount - 1).Take(1).Single();
						keys.Add(l.ShallowCopy());
					}
					var pList = new List<ShortMessageTypePage>();
					// keys holds pairs, so entry i/2 takes its first and last items from positions
					// i and i+1.
					for(int i = 0; i < keys.Count; i += 2){
						var page = new ShortMessageTypePage(0);
						page.Index_ = i / 2;
						page.FirstItem = keys[i];
						page.LastItem = keys[i + 1];
						pList.Add(page);
					}
					ret.IsLastBlock = wpLastPageIsFull;
					if(maxblocks != null && !ret.IsLastBlock)
						ret.IsLastBlock = keys.Count < maxblocks.Value;
					if(ret.IsLastBlock && pList.Count > 0)
						pList[pList.Count - 1].IsLastPage = true;
					ret.Pages = pList.ToArray();
					ret.BlockCount = pList.Count;
				}else{
					ret.BlockCount = 0;
					ret.IsLastBlock = true;
					// An empty result still returns one blank page, with BlockCount 0.
					ret.Pages = new ShortMessageTypePage[]{new ShortMessageTypePage(0)};
				}
				return ret;
			}
		}
		public override IEnumerable<ShortMessageType> RepoGetPageItems(CallContext cntx, Int32 pagesize, SortToken queryptr, 
			ShortMessageType prevlast){
			lock(SyncRoot){
				IEnumerable<ShortMessageType> tmp = DataList.Select(d=>d);
				var qprv = queryptr.Provider as QueryProvider;
				qprv.Source = tmp;
				tmp = qprv.GenQuery(cntx, prevlast, out Boolean passed);
				if(!passed)
					throw new Exception("syntax error");
				// Takes at most pagesize items after prevlast. ret is already a list, so the
				// deferred ShallowCopy projection reads that snapshot and not DataList.
				var ret = tmp.Count() > pagesize ? tmp.Select(d=>d).Take(pagesize).ToList() : tmp.ToList();
				return ret.Select(d=>d.ShallowCopy());
			}
		}

	}
}
