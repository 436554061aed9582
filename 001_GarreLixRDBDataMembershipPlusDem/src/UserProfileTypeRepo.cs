/*
 * Keeps UserProfileType entities in a static in-memory list behind one static lock, and serves
 * add-or-update, remove, lookup by key or by natural key, filtered queries and paging over that
 * list. An entity's natural key is the triple ClrType, SerializationProvider and SerializeType,
 * and new IDs come from a static counter that InitRelationship moves past every loaded ID. Each
 * type holds a deferred query over UserProfileRepo.DataList for its profiles. Add-or-update and
 * remove cascade to those profiles through a UserProfile repo. Lookups return ShallowCopy results,
 * while queries return copies or stored objects depending on the variant called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	
	public  class UserProfileTypeRepo : UserProfileTypeRepoBase
	{
		/// <summary>
		/// Because this lock is static, all repo instances share it, so the operations that take it
		/// run one at a time across every instance.
		/// </summary>
		private static object SyncRoot = new object();
		
		
		/// <summary>
		/// The list is created on first access, so _dataList stays null until then;
		/// InitRelationship and ResetRelationship read that null as nothing loaded and return
		/// early.
		/// </summary>
		internal static List<UserProfileType> DataList
		{
			get
			{
				return _dataList = _dataList ?? new List<UserProfileType>();
			}
		}
		
		internal static List <UserProfileType> _dataList = null;
		
		/// <summary>
		/// This is the next ID to hand out, starting at 1 and post-incremented on each add.
		/// </summary>
		internal static Int32 __maxIDId = 1;
		
		// InitRelationship
		internal static void InitRelationship()
		{
			if(_dataList==null) return;
			
			foreach(var d in _dataList.Select(d=>d))
			{
				var e_ID=d.ID;
				// The Where is deferred, so UserProfileEnum is evaluated when read and reflects
				// profiles added to UserProfileRepo.DataList after this call.
				d.UserProfileEnum=UserProfileRepo.DataList.Where(u=>u.TypeID==e_ID);
				d.DistinctString=null;
				// The counter is kept above the largest loaded ID; for example, loaded IDs 3 and 7
				// leave it at 8, so the next add gets 8.
				if(d.ID>=__maxIDId) __maxIDId=d.ID+1;
			}
		}

		// ResetRelationship
		internal static void ResetRelationship()
		{
			if(_dataList==null) return;
			
			foreach(var d in _dataList.Select(d=>d))
			{
	
			}
		}
		
		public override string NextJoin(string membname, string psetid)
		{
			return null;
		}
		
		public override Boolean RepoDoesExist(CallContext cntx)
		{
			return true;
		}
		
		public override UserProfileTypeUpdateResult RepoAddOrUpdate(CallContext cntx, UserProfileType entity)
		{
			lock(SyncRoot)
			{
				return _repoAddOrUpdate(cntx,entity);
			}
		}
		
		UserProfileTypeUpdateResult _repoAddOrUpdate(CallContext cntx, UserProfileType entity)
		{
			var result=new UserProfileTypeUpdateResult(){UpdatedItem=entity};
			
			entity.NormalizeValues();
			
			// SingleOrDefault throws if two stored entries share the triple; because the add path
			// below only runs when none matches, each triple is stored at most once.
			var matcheditem=DataList.Where(d=>d.ClrType==entity.ClrType&&d.SerializationProvider==entity.SerializationProvider&&d.SerializeType==entity.SerializeType).SingleOrDefault();
			
			
			if(((UserProfileType)matcheditem)==null)
			{
				// add item
				
				var saveditemid=entity.ID;
				// Every add takes a fresh ID, whatever the caller set. Example: a persisted entity
				// with ID 5 and a counter at 9 gets ID 9, and the status gains AllocatedNew before
				// AddedNew.
				entity.ID=__maxIDId++;
				if(entity.IsPersisted&&saveditemid!=entity.ID) result.OpStatus|=UpdateStatus.AllocatedNew;
				// The list receives the ShallowCopy result rather than the caller's object, and
				// the relationship and flags below are set on that stored instance.
				matcheditem=entity.ShallowCopy(false,false);
				
				DataList.Add((UserProfileType)matcheditem);
				
				// load relationships
				
				var e_ID=((UserProfileType)matcheditem).ID;
	        	((UserProfileType)matcheditem).UserProfileEnum=UserProfileRepo.DataList.Where(d=>d.TypeID==e_ID);
		
				((UserProfileType)matcheditem).IsPersisted=true;
				((UserProfileType)matcheditem).IsEntityChanged=false;
				((UserProfileType)matcheditem).DistinctString=null;
				
				result.OpStatus|=UpdateStatus.AddedNew;
				
				// The event carries the caller's entity, not the stored instance.
				RDBContext.OnEntityUpdated(EntitySetType.UserProfileType, result.OpStatus, entity);
				
			}
			else
			{
				
				// With replace fixed at false, the branch below is never taken, and a match only
				// aligns the caller's ID with the stored one, adding KeyModified or Identical;
				// MergeChanges and the Updated event are not reached.
				var replace=false;
				
				if(!entity.IsPersisted&&!cntx.OverrideExisting&&replace)
				{
					if(cntx.IgnoreInvalideItems) result.OpStatus|=UpdateStatus.Duplicated;
					else throw new Exception("Overwriting existing entity is not allowed");
				}
				else
				{
					// update item
					for(int i=0;i<DataList.Count;i++)
					{
						// This scan finds the stored entry again by the same triple; the item
						// itself is already in matcheditem, and break stops at the first hit.
						if(DataList[i].ClrType==entity.ClrType&&DataList[i].SerializationProvider==entity.SerializationProvider&&DataList[i].SerializeType==entity.SerializeType)
						{
							// Example: a caller passing ID 0 for a triple stored as ID 4 gets ID 4
							// back with KeyModified, so Identical is not added.
							if(entity.ID!=((UserProfileType)matcheditem).ID)
							{
								entity.ID=((UserProfileType)matcheditem).ID;
								result.OpStatus|=UpdateStatus.KeyModified;
							}
						
							if(replace)
							{
								UserProfileType.MergeChanges(entity,(UserProfileType)matcheditem);
								
								result.OpStatus|=UpdateStatus.Updated;
								
								RDBContext.OnEntityUpdated(EntitySetType.UserProfileType, result.OpStatus, entity);
							}
							else if((result.OpStatus&UpdateStatus.KeyModified)==0)
								result.OpStatus|=UpdateStatus.Identical;
						
							break;
						}
					}
				}
			}
			
	
			// The caller's entity is marked persisted and unchanged on both the add path and the
			// match path.
			entity.IsPersisted=true;
			entity.IsEntityChanged=false;
			entity.DistinctString=null;
			
			
			// Pending child profiles are saved after the parent, each first taking this entity's
			// ID, which is the newly allocated one on the add path, as its TypeID.
			if(entity.ChangedUserProfiles!=null)
			{
				var z=0;
				var m=new List<UserProfile>(entity.ChangedUserProfiles);
				var repo=RDBContext.CreateUserProfileRepo();
				// The loop runs once per original child while z indexes the shrinking copy m. A
				// child saved with no conflict and a non-null UpdatedItem is removed, and any
				// other child stays while z advances. Example: with three children where only the
				// second conflicts, m ends holding that one.
				for(int j=0;j<entity.ChangedUserProfiles.Length;j++)
				{
					var d=m[z];
					d.TypeID=entity.ID;
					var dtresult=repo.RepoAddOrUpdate(cntx,d);
					if(dtresult.ConflictItem==null&&dtresult.UpdatedItem!=null) m.RemoveAt(z);
					else z++;
				}
		
				// Children that were not saved stay on the entity as pending.
				entity.ChangedUserProfiles=m.ToArray();
				
				// When every child was saved, the list is cleared so that the entity leaves with no
				// pending changed profiles.
				if(m.Count==0) entity.ChangedUserProfiles=null;
			}
	
			return result;
			
		}
		

		
		
		public override void RepoRemove(CallContext cntx, UserProfileType entity)
		{
			lock(SyncRoot)
			{
				_repoRemove(cntx,entity);
			}
		}
		
		void _repoRemove(CallContext cntx, UserProfileType entity)
		{
			// Profiles of this type are removed first; ToArray snapshots the matches before any of
			// them is passed to RepoRemove.
			UserProfileRepoBase repoUserProfileRepo=RDBContext.CreateUserProfileRepo();
			var profilesOfType=UserProfileRepo.DataList.Where(d=>d.TypeID==entity.ID).ToArray();
			foreach(var x in profilesOfType) repoUserProfileRepo.RepoRemove(cntx,x);

			var index=-1;
			for(int i=0;i<DataList.Count;i++)
			{
				// The stored entry is found by ID alone, not by the triple.
				if (DataList[i].ID == entity.ID)
				{
					index=i;
					break;
				}
			}
			
			// An unknown ID returns with no event, after its profiles have already been passed to
			// RepoRemove.
			if(index==-1) return;
			
			// The stored instance's deferred profile query is cleared before the instance leaves
			// the list.
			DataList[index].UserProfileEnum=null;
			DataList.RemoveAt(index);
			
			RDBContext.OnEntityUpdated(EntitySetType.UserProfileType,UpdateStatus.Removed,entity);
		}

		
		
 		public override UserProfileType RepoLookupByKey(CallContext cntx, int _ID)
		{
			lock(SyncRoot)
			{
				// This returns null when no entry has the ID and throws if more than one does.
				return DataList.Where(d=>d.ID==_ID).Select(d=>d.ShallowCopy(false,false)).SingleOrDefault();
			}
		}
		
		public override UserProfileType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			UserProfileType result=RepoLookupByKey(cntx, _ID);
			RepoLoadDependOnsRecurs(cntx, result, excludedSets, futherDrillSets);
			RepoLoadDependentsRecurs(cntx, result, excludedSets, futherDrillSets);
			return result;
		}
		
		
 		

 		/// <summary>
 		/// This returns a list of copies, empty when nothing matches the triple.
 		/// </summary>
 		public override List<UserProfileType> RepoLookupByNature(CallContext cntx, String _ClrType, String _SerializationProvider, String _SerializeType)
		{
			lock(SyncRoot)
			{
				return DataList.Where(d=>d.ClrType==_ClrType&&d.SerializationProvider==_SerializationProvider&&d.SerializeType==_SerializeType).Select(d=>d.ShallowCopy(false,false)).ToList();
			}
		}
		

		
		// loads dependon-ons relations
		public void RepoLoadDependOnsRecurs(CallContext cntx, UserProfileType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{

		}
		
 		
 		public override IEnumerable<UserProfile> RepoQueryLowerUserProfiles(CallContext cntx, UserProfileType entity, SortToken queryptr)
		{
			return _QueryLowerUserProfiles(cntx,entity,queryptr,false);
		}		
 		
		IEnumerable<UserProfile> _QueryLowerUserProfiles(CallContext cntx, UserProfileType entity, SortToken queryptr, bool shallowCopy)
		{
			lock(SyncRoot)
			{
				if(queryptr==null)
				{
					// The result is gathered while the lock is held.
					return UserProfileRepo.DataList.Where(d=>d.TypeID==entity.ID).Select(d=>shallowCopy?d.ShallowCopy(false,false):d).ToList();
				}

				// With a query pointer, the provider gets this type's profiles as Source, and
				// GenQuery applies its filter and sort; unhandled syntax throws. ToList fills the
				// result while the lock is held.
				IEnumerable<UserProfile> rows= UserProfileRepo.DataList.Where(d=>d.TypeID==entity.ID);
				var qprovider=(queryptr.Provider as UserProfileRepoBase.QueryProvider);
				qprovider.Source=rows;
				rows=qprovider.GenQuery(cntx,null,out var handled);
				if(handled) return rows.Select(d=>shallowCopy?d.ShallowCopy(false,false):d).ToList();
				
				throw new Exception("syntax error");
			}
		}
		
		public override IEnumerable<UserProfile> RepoQueryAllLowerUserProfiles(CallContext cntx, UserProfileType entity, SortToken queryptr)
		{
			return _QueryLowerUserProfiles(cntx,entity,queryptr,true);
		}
		
		
		public void RepoLoadDependentsRecurs(CallContext cntx, UserProfileType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// Profiles load only when UserProfile is not excluded. Each profile's depend-ons walk
			// adds UserProfileType to the exclusions so it does not come back to this type, while
			// its dependents walk gets the original set.
			if(excludedSets==null || !excludedSets.Contains(EntitySetType.UserProfile))
			{
				// Passing true yields copies, so the values loaded below are written to copies and
				// not to the stored profiles.
				var lowerProfiles=_QueryLowerUserProfiles(cntx, entity,null,true).ToArray();
				
				UserProfileRepo repoUserProfileRepo=new UserProfileRepo();
				foreach(var x in lowerProfiles)
				{
					 x.BinaryValue=repoUserProfileRepo.RepoLoadEntityBinaryValue(cntx,x.ID).Item1;
					 x.IsBinaryValueLoaded=true;
					 x.StringValue=repoUserProfileRepo.RepoLoadEntityStringValue(cntx,x.ID).Item1;
					 x.IsStringValueLoaded=true;
		
					var newexcludedSets=excludedSets!=null?new List<EntitySetType>(excludedSets):new List<EntitySetType>();
					newexcludedSets.Add(EntitySetType.UserProfileType);
					repoUserProfileRepo.RepoLoadDependOnsRecurs(cntx,x,newexcludedSets.ToArray(),futherDrillSets);
					repoUserProfileRepo.RepoLoadDependentsRecurs(cntx,x,excludedSets,futherDrillSets);
				}
		
				// Loaded profiles go into ChangedUserProfiles, the same field RepoAddOrUpdate
				// cascades from, so saving this entity afterwards resaves them.
				entity.ChangedUserProfiles=lowerProfiles;
			}

		}

				
		
		public override Int64 RepoQueryItemCount(CallContext cntx, SortToken queryptr)
		{ 
			IEnumerable<UserProfileType> rows;
			lock(SyncRoot)
			{
				rows=DataList.Select(d=>d);
				
				// Without a query pointer the count is of every stored entry.
				if(queryptr==null) return rows.Count();
				
				var qprovider=(queryptr.Provider as UserProfileTypeRepoBase.QueryProvider);
				qprovider.Source=rows;
				rows=qprovider.GenQuery(cntx,null, out var handled);
				
				if(handled) return rows.Count();
				
				throw new Exception("syntax error");
			}
		}
		
		public override IEnumerable<UserProfileType> RepoQuery(CallContext cntx, SortToken queryptr, Nullable<Int32> maxcount=null)
		{
			return _Query(cntx, queryptr, maxcount, false);
		}
		
		IEnumerable<UserProfileType> _Query(CallContext cntx, SortToken queryptr, Nullable<Int32> maxcount=null, bool shallowCopy=true)
		{ 
			IEnumerable<UserProfileType> rows; 
			lock(SyncRoot)
			{
				if(queryptr==null) 
				{
					// Select is lazy, and the ToList below makes the copies while the lock is
					// still held.
					rows=DataList.Select(d=>shallowCopy?d.ShallowCopy(false,false):d);
					if(maxcount!=null)
						rows=rows.Take((Int32)maxcount);
					return rows.ToList();
				}

				rows=DataList.Select(d=>d);
				var qprovider=(queryptr.Provider as UserProfileTypeRepoBase.QueryProvider);
				qprovider.Source=rows;
				rows=qprovider.GenQuery(cntx,null,out var handled);
				
				if(handled)
				{
					if(maxcount!=null)
						rows=rows.Take((Int32)maxcount);
						
					return rows.Select(d=>shallowCopy?d.ShallowCopy(false,false):d).ToList();
				}
				
				throw new Exception("syntax error");
			}
		}

 		public override IEnumerable<UserProfileType> RepoQueryAll(CallContext cntx, SortToken queryptr, Nullable<Int32> maxcount=null)
		{
			return _Query(cntx, queryptr, maxcount, true);
		}

		
		
		/// <summary>
		/// Each page is described by its first and last item. Example: 23 rows with pagesize 10 and
		/// no maxblocks give remainder 3 and 3 blocks spanning positions 0–9, 10–19 and 20–22. With
		/// maxblocks 2, 23 exceeds 20, so there are 2 blocks, remainder 0 and isLastBlock false.
		/// </summary>
		public override UserProfileTypePageBlock RepoGetPageBlocks(CallContext cntx, Int32 pagesize, SortToken queryptr, UserProfileType prevlast, Nullable<Int32> maxblocks=null)
		{
			IEnumerable<UserProfileType> rows;
			lock(SyncRoot)
			{
				rows=DataList.Select(d=>d);
				var qprovider=(queryptr.Provider as UserProfileTypeRepoBase.QueryProvider);
				qprovider.Source=rows;
				rows=qprovider.GenQuery(cntx,prevlast,out var handled);
				
				if(!handled) throw new Exception("syntax error");
			
				var totalcount=rows.Count();
				
				Int32 totalblocks;
				Int32 remainder;
				bool isLastBlock;
				
				if(maxblocks!=null)
				{
					if(totalcount>(Int32)maxblocks*pagesize)
					{
						totalblocks=((Int32)maxblocks);
						remainder=0;
						isLastBlock=false;
					}
					else
					{
						remainder=totalcount%pagesize;
						totalblocks=remainder!=0?(totalcount/pagesize)+1:(totalcount/pagesize);
						isLastBlock=true;
					}
				}
				else
				{
					remainder=totalcount%pagesize;
					totalblocks=remainder!=0?(totalcount/pagesize)+1:(totalcount/pagesize);
					isLastBlock=true;
				}
				
				var result=new UserProfileTypePageBlock();
				result.TotalEntities=totalcount;
				// TotalPages ignores maxblocks: 23 rows at pagesize 10 give 3.
				result.TotalPages=totalcount%pagesize==0?(totalcount/pagesize):(totalcount/pagesize)+1;
				

				if(totalblocks>0)
				{
					List<UserProfileType> pagelist=new List<UserProfileType>();
   					for(int i=0;i<totalblocks;i++)
   					{
   						// Only the final block can be short, and only when the rows do not divide
   						// evenly; in the example block 2 has size 3, so its last item is at
   						// 20+3-1=22.
   						var blocksize=i<totalblocks-1?pagesize:remainder==0?pagesize:remainder;
  						var first=i==0?rows.Take(1).Single():rows.Skip(i*pagesize).Take(1).Single();
  						pagelist.Add(((UserProfileType)first).ShallowCopy(false,false));
  						
  						var last=rows.Skip(i*pagesize+blocksize-1).Take(1).Single();
   						pagelist.Add(((UserProfileType)last).ShallowCopy(false,false));
  					}
   				
	   				List<UserProfileTypePage> pagedata=new List<UserProfileTypePage>();
	   				// pagelist holds first and last items in pairs, so i/2 is the page index.
	   				for(int i=0;i<pagelist.Count;i+=2)
	   				{
	   					UserProfileTypePage pagedatablock=new UserProfileTypePage(0);
	   					pagedatablock.Index_=i/2;
	   					pagedatablock.FirstItem=(UserProfileType)pagelist[i+0];
	   					pagedatablock.LastItem=(UserProfileType)pagelist[i+1];
	   					pagedata.Add(pagedatablock);
	   				}
	   				
   					result.IsLastBlock=isLastBlock;
   					
   					if(maxblocks!=null && result.IsLastBlock==false)
   					{
   						result.IsLastBlock=pagelist.Count<(Int32)maxblocks;
   					}
   					
   					// Only when this block reaches the end is its final page flagged IsLastPage.
   					if(result.IsLastBlock && pagedata.Count>0) 
   						pagedata[pagedata.Count - 1].IsLastPage=true;
   					
   					result.Pages=pagedata.ToArray();
   					result.BlockCount=pagedata.Count;
   					
   					return result;
				}
				else
				{
					// With no rows, the result has BlockCount 0, is marked last and holds one
					// empty page.
					result.BlockCount=0;
					result.IsLastBlock=true;
					result.Pages=new UserProfileTypePage[] {new UserProfileTypePage(0)};
   					return result;
				}
			}
		}
		
 		public override IEnumerable<UserProfileType> RepoGetPageItems(CallContext cntx, Int32 pagesize, SortToken queryptr, UserProfileType prevlast)
		{
			IEnumerable<UserProfileType> rows;
			lock(SyncRoot)
			{
				rows=DataList.Select(d=>d);
				var qprovider=(queryptr.Provider as UserProfileTypeRepoBase.QueryProvider);
				qprovider.Source=rows;
				rows=qprovider.GenQuery(cntx,prevlast,out var handled);
				
				if(!handled) throw new Exception("syntax error");

				// Count enumerates the query once and Take or ToList enumerates it again, giving
				// at most pagesize rows. The returned Select is lazy, so ShallowCopy runs when the
				// caller enumerates it, after the lock is released.
				var copyrows=(rows.Count()>pagesize?rows.Take(pagesize).ToList():rows.ToList());
				
				return copyrows.Select(d=>d.ShallowCopy(false,false));
			}
		}
		
		
	}
}
