/*
 * Keeps UserGroupAdminRole rows, keyed by the pair GroupID and RoleID, in one static in-memory
 * list and runs the base class's repository operations against it. A write first saves any changed
 * or unsaved Role and UserGroup it references through their repositories. It then checks that both
 * keys exist in the RoleRepo and UserGroupRepo lists, and either adds a copy or merges into the
 * stored row, raising RDBContext.OnEntityUpdated. Reads, counts, constraint matches and paging
 * filter the list, optionally through the SortToken's QueryProvider, and most of them return
 * shallow copies. Most public entry points take a static lock shared by every instance, and the
 * private underscore methods run inside it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	public class UserGroupAdminRoleRepo: UserGroupAdminRoleRepoBase
	{
		/// <summary>
		/// Static, so every repository instance serializes on the same lock around the shared list.
		/// </summary>
		private static object SyncRoot = new object();
		
		/// <summary>
		/// Null means no list has been created yet; InitRelationship and ResetRelationship return
		/// at once in that state, while DataList creates an empty list on first read.
		/// </summary>
		internal static List<UserGroupAdminRole> _dataList = null;
		
		internal static List<UserGroupAdminRole> DataList
		{
			get { return _dataList ?? (_dataList = new List<UserGroupAdminRole>()); }
		}
		
		
		internal static void InitRelationship()
		{
			if (_dataList == null) return;
			
			foreach(var entity in from d in _dataList select d)
			{
				// The key is copied into a local before the lambda is built, so the loader looks
				// up the role by the key the entity had at this point. The lambda reads
				// RoleRepo.DataList only when it is invoked, so the order in which repositories
				// are filled does not matter.
				int _e_RoleID = entity.RoleID;
				entity.AutoLoadRoleRef = () => RoleRepo.DataList.Where(d => d.ID == _e_RoleID).SingleOrDefault();
				string _e_GroupID = entity.GroupID;
				entity.AutoLoadUserGroupRef = () => UserGroupRepo.DataList.Where(d => d.ID == _e_GroupID).SingleOrDefault();
				
				entity.DistinctString = null;
				
				
			}
			
		}
		
		/// <summary>
		/// Undoes InitRelationship: drops both loaded references and their lazy loaders so the
		/// entities no longer point into the other repositories' lists.
		/// </summary>
		internal static void ResetRelationship()
		{
			if (_dataList == null) return;
			
			foreach(var entity in from d in _dataList select d)
			{
				entity.DistinctString = null;
				
				entity.RoleRef = null;
				entity.AutoLoadRoleRef = null;
				
				entity.DistinctString = null;
				
				entity.UserGroupRef = null;
				entity.AutoLoadUserGroupRef = null;
				
				
			}
		}
		
		
		/// <summary>
		/// Always returns null, whatever member name or set id is passed.
		/// </summary>
		public override string NextJoin(string membname, string psetid)
		{
			
			
			return null;
		}
		
		public override bool RepoDoesExist(CallContext cntx)
		{
			return true;
		}
		
		// ---------------- UserGroupAdminRole ----------------
		public override UserGroupAdminRoleUpdateResult RepoAddOrUpdate(CallContext cntx, UserGroupAdminRole entity)
		{
			lock (SyncRoot)
			{
				return _repoAddOrUpdate(cntx, entity);
			}
		}
		
		/// <summary>
		/// Converts CreateDate to UTC and truncates it to whole milliseconds. Kinds other than Utc
		/// go through ToUniversalTime, which treats Unspecified as local time. The value is then
		/// formatted with "fff", which drops digits rather than rounding, and parsed back with an
		/// explicit +00:00 offset. For example, 1234567 ticks past a second become .123 seconds,
		/// and the last 4567 ticks are lost.
		/// </summary>
		public static void NormalizeDateTime(UserGroupAdminRole entity)
		{
			var utc = entity.CreateDate;
			if(utc.Kind != DateTimeKind.Utc) utc = utc.ToUniversalTime();
			var tmp = utc.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
			entity.CreateDate = DateTime.Parse(tmp + "+00:00").ToUniversalTime();
		}

		
		/// <summary>
		/// Runs under SyncRoot. Each early return leaves the caller's IsPersisted and
		/// IsEntityChanged flags untouched, and OpStatus carries the reason.
		/// </summary>
		private UserGroupAdminRoleUpdateResult _repoAddOrUpdate(CallContext cntx, UserGroupAdminRole entity)
		{
			var result = new UserGroupAdminRoleUpdateResult { UpdatedItem = entity };
			
			
			// A referenced Role is saved first only if it is new or changed. If that save yields a
			// conflict or no item, this row is marked NoValidForeignKey and returned as its own
			// ConflictItem.
			if(entity.RoleRef != null && (entity.RoleRef.IsEntityChanged || !entity.RoleRef.IsPersisted))
			{
				var rep = RDBContext.CreateRoleRepo();
				var tmpres = rep.RepoAddOrUpdate(cntx, entity.RoleRef);
				
				if(tmpres.ConflictItem != null || tmpres.UpdatedItem == null)
				{
					result.OpStatus |= (int)UpdateOpStatus.NoValidForeignKey;
					result.ConflictItem = entity;
					return result;
				}
				
				// Any of these four flags on the role save stops this save; the role's status is
				// passed back in RelatedOpStatus.
				if((tmpres.OpStatus & (int)UpdateOpStatus.UpdateBlocked) != 0
				|| (tmpres.OpStatus & (int)UpdateOpStatus.NotExecuted) != 0
				|| (tmpres.OpStatus & (int)UpdateOpStatus.NoValidForeignKey) != 0
				|| (tmpres.OpStatus & (int)UpdateOpStatus.DependencyNotSupported) != 0)
				{
					result.OpStatus |= (int)UpdateOpStatus.NoValidForeignKey;
					result.RelatedOpStatus = tmpres.OpStatus;
					return result;
				}
				
				// The saved role may carry a different ID than the one this row held, so the row
				// adopts it. ForeignKeyModified is reported only when the role repository says its
				// key changed.
				if(entity.RoleID != tmpres.UpdatedItem.ID)
				{
					entity.RoleID = tmpres.UpdatedItem.ID;
					if((tmpres.OpStatus & (int)UpdateOpStatus.PrimaryKeyModified) != 0) result.OpStatus |= (int)UpdateOpStatus.ForeignKeyModified;
				}
				
			}
			// Same cascade as for the role above, applied to the referenced UserGroup and GroupID.
			if(entity.UserGroupRef != null && (entity.UserGroupRef.IsEntityChanged || !entity.UserGroupRef.IsPersisted))
			{
				var rep = RDBContext.CreateUserGroupRepo();
				var tmpres = rep.RepoAddOrUpdate(cntx, entity.UserGroupRef);
				
				if(tmpres.ConflictItem != null || tmpres.UpdatedItem == null)
				{
					result.OpStatus |= (int)UpdateOpStatus.NoValidForeignKey;
					result.ConflictItem = entity;
					return result;
				}
				
				if((tmpres.OpStatus & (int)UpdateOpStatus.UpdateBlocked) != 0
				|| (tmpres.OpStatus & (int)UpdateOpStatus.NotExecuted) != 0
				|| (tmpres.OpStatus & (int)UpdateOpStatus.NoValidForeignKey) != 0
				|| (tmpres.OpStatus & (int)UpdateOpStatus.DependencyNotSupported) != 0)
				{
					result.OpStatus |= (int)UpdateOpStatus.NoValidForeignKey;
					result.RelatedOpStatus = tmpres.OpStatus;
					return result;
				}
				
				if(entity.GroupID != tmpres.UpdatedItem.ID)
				{
					entity.GroupID = tmpres.UpdatedItem.ID;
					if((tmpres.OpStatus & (int)UpdateOpStatus.PrimaryKeyModified) != 0) result.OpStatus |= (int)UpdateOpStatus.ForeignKeyModified;
				}
				
			}
			
			
			// Both keys must name rows already in the parent lists. With IgnoreInvalideItems the
			// save is skipped and marked NotExecuted; otherwise it throws. SingleOrDefault also
			// throws if two roles share the ID.
			if(RoleRepo.DataList.Where(d => d.ID == entity.RoleID).SingleOrDefault() == null)
			{
				if(cntx.IgnoreInvalideItems)
				{
					result.OpStatus |= (int)UpdateOpStatus.NotExecuted;
					return result;
				}
				throw new Exception("Foreign key invalid!");
				
			}
			
			
			if(UserGroupRepo.DataList.Where(d => d.ID == entity.GroupID).SingleOrDefault() == null)
			{
				if(cntx.IgnoreInvalideItems)
				{
					result.OpStatus |= (int)UpdateOpStatus.NotExecuted;
					return result;
				}
				throw new Exception("Foreign key invalid!");
				
			}
			

			// Normalizing happens before the key lookup so the stored row and the caller's entity
			// hold the same CreateDate.
			NormalizeDateTime(entity);
			entity.NormalizeValues();
			// The composite key is matched with SingleOrDefault, so this method keeps at most one
			// stored row per GroupID and RoleID pair.
			var current = DataList.Where(d => d.GroupID == entity.GroupID && d.RoleID == entity.RoleID).SingleOrDefault();			
			
			if (current == null)
			{ 				
				// An empty GroupID is replaced by a new GUID string before the copy is taken.
				if(String.IsNullOrEmpty(entity.GroupID)) entity.GroupID = Guid.NewGuid().ToString(); 				
				// The list stores the ShallowCopy result, not the caller's instance, and the
				// loaders are bound to the copy's keys.
				current = entity.ShallowCopy();
				DataList.Add(current);
				
				
				var _e_RoleID = current.RoleID;
				current.AutoLoadRoleRef = () => RoleRepo.DataList.Where(d => d.ID == _e_RoleID).SingleOrDefault();
				
				var _e_GroupID = current.GroupID;
				current.AutoLoadUserGroupRef = () => UserGroupRepo.DataList.Where(d => d.ID == _e_GroupID).SingleOrDefault();
				current.IsPersisted = true;
				current.IsEntityChanged = false;
				
				current.DistinctString = null;
				result.OpStatus |= (int)UpdateOpStatus.Added;
				
				// The event receives the caller's entity rather than the stored copy.
				RDBContext.OnEntityUpdated(EntitySetType.UserGroupAdminRole, result.OpStatus, entity);
			}
			else
			{
				// For an existing row, the only case refused is an unsaved entity with permission
				// changes when OverrideExisting is off. That case is blocked with
				// IgnoreInvalideItems, and otherwise it throws.
				var okToMerge = entity.IsPermissionModified;
				if (entity.IsPersisted || cntx.OverrideExisting || !okToMerge)
				{
					for (var x = 0; x < DataList.Count; x++)
					{
						if(DataList[x].GroupID == entity.GroupID && DataList[x].RoleID == entity.RoleID)
						{
							// With permission changes, they are merged into the stored row and
							// reported as Merged. Without them, nothing is written and Exists is
							// reported unless Updated is already set.
							if(okToMerge)
							{
								UserGroupAdminRole.MergeChanges(entity, current);
								current.IsPermissionModified = false;
								result.OpStatus |= (int)UpdateOpStatus.Merged;				
								RDBContext.OnEntityUpdated(EntitySetType.UserGroupAdminRole, result.OpStatus, entity);
							}
							else if ((result.OpStatus & (int)UpdateOpStatus.Updated) == 0) result.OpStatus |= (int)UpdateOpStatus.Exists;				
							break;
						}
					}
				}
				else 
				{
				    if(cntx.IgnoreInvalideItems)
				    {
				        result.OpStatus |= (int)UpdateOpStatus.UpdateBlocked;
				        return result;
				    }
				    else throw new Exception("Overwriting existing entity is not allowed");
				}
			}
			
			// After any path that reaches here, including Exists, the caller's
			// entity is marked as saved and clean.
			entity.IsPersisted = true;
			entity.IsEntityChanged = false;
			
			entity.DistinctString = null;
			
			
			entity.IsPermissionModified = false;
			
			return result;
		}
		
		/// <summary>
		/// Takes SyncRoot, then removes by composite key.
		/// </summary>
		public override void RepoRemove(CallContext cntx, UserGroupAdminRole entity)
		{
			lock (SyncRoot)
			{
				_repoRemove(cntx, entity);
			}
		}
		
		/// <summary>
		/// Finds the first row whose GroupID and RoleID match; with no match nothing is removed and
		/// no event is raised.
		/// </summary>
		private void _repoRemove(CallContext cntx, UserGroupAdminRole entity)
		{
			int ind = -1;
			for (int x = 0; x < DataList.Count; x++)
			{
				if(DataList[x].GroupID == entity.GroupID && DataList[x].RoleID == entity.RoleID)
				{
					ind = x;
					break;
				}
			}
			if (ind != -1)
			{
				// The lazy loaders are cleared on the stored row before it leaves the list so it
				// no longer reaches into the parent lists.
				DataList[ind].AutoLoadRoleRef = null;
				DataList[ind].AutoLoadUserGroupRef = null;
				DataList.RemoveAt(ind);
				
				RDBContext.OnEntityUpdated(EntitySetType.UserGroupAdminRole, (int)UpdateOpStatus.Removed, entity);
			}
		}


		/// <summary>
		/// Returns a shallow copy, or null when no row has this key pair.
		/// </summary>
		public override UserGroupAdminRole RepoLookupByKey(CallContext cntx, string _GroupID, Int32 _RoleID)
		{
			lock (SyncRoot)
			{
				var result = from d in DataList where d.GroupID == _GroupID && d.RoleID == _RoleID
							select d.ShallowCopy();
				return result.SingleOrDefault();
			}
		}
		
		/// <summary>
		/// Lookup and graph loading run on the returned copy, so loaded references never attach to
		/// the stored row. A missing key gives null, and the loaders below return at once.
		/// </summary>
		public override UserGroupAdminRole RepoLoadEntityGraphRecurs(CallContext cntx, string _GroupID, Int32 _RoleID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			var result = RepoLookupByKey(cntx, _GroupID, _RoleID);
			RepoLoadDependOnsRecurs(cntx, result, excludedSets, futherDrillSets);
			RepoLoadDependentsRecurs(cntx, result, excludedSets, futherDrillSets);			
			return result;
		}
		
		/// <summary>
		/// Same filter as RepoLookupByKey, but returns every match as a list of copies, which may
		/// be empty.
		/// </summary>
		public override List<UserGroupAdminRole> RepoLookupByNature(CallContext cntx, string _GroupID, Int32 _RoleID)
		{
			lock (SyncRoot)
			{
				var result = from d in DataList where d.GroupID == _GroupID && d.RoleID == _RoleID
							select d.ShallowCopy();
				return result.ToList();
			}
		}
		
		/// <summary>
		/// Reads RoleRepo's list under this repository's lock and returns a copy of the role whose
		/// ID equals RoleID, or null.
		/// </summary>
		public override Role LoadUpperRoleRef(CallContext cntx, UserGroupAdminRole entity)
		{
			lock (SyncRoot)
			{
				var result = from d in RoleRepo.DataList where d.ID == entity.RoleID
							select d.ShallowCopy();
				return result.SingleOrDefault();
			}
		}
		
		public override UserGroup LoadUpperUserGroupRef(CallContext cntx, UserGroupAdminRole entity)
		{
			lock (SyncRoot)
			{
				var result = from d in UserGroupRepo.DataList where d.ID == entity.GroupID
							select d.ShallowCopy();
				return result.SingleOrDefault();
			}
		}
		
		/// <summary>
		/// Walks upward to the Role and UserGroup this row references, skipping any set listed in
		/// excludedSets. For each one it loads the reference if it is missing and loads its
		/// description if not yet loaded. It then recurses into that parent's own parents.
		/// </summary>
		public void RepoLoadDependOnsRecurs(CallContext cntx, UserGroupAdminRole entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			if(entity == null) return;
			
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.Role))
			{
				var rep = new RoleRepo();
				if(entity.RoleRef == null) entity.RoleRef = LoadUpperRoleRef(cntx, entity);
				if(!entity.RoleRef.IsDescriptionLoaded)
				{
					entity.RoleRef.Description = rep.RepoLoadEntityDescription(cntx, entity.RoleRef.ID).Item1;
					entity.RoleRef.IsDescriptionLoaded = true;
				}
				rep.RepoLoadDependOnsRecurs(cntx, entity.RoleRef, excludedSets, futherDrillSets);
				
				// A futherDrillSets entry for Role also loads the role's dependents.
				// UserGroupAdminRole is added to the exclusions so the drill does not come back
				// down into this set, and the entry's RelatedSets are excluded as well.
				// SingleOrDefault throws if two entries share a SetType.
				if(futherDrillSets != null)
				{	
					var filtered = futherDrillSets.Where(d => d.SetType == EntitySetType.Role).SingleOrDefault();
					if(filtered != null)
					{
						var pass = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						pass.Add(EntitySetType.UserGroupAdminRole);
						if(filtered.RelatedSets != null && filtered.RelatedSets.Length > 0) pass.AddRange(filtered.RelatedSets);
						rep.RepoLoadDependentsRecurs(cntx, entity.RoleRef, pass.ToArray(), futherDrillSets);
					}
				}
			}
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroup))
			{
				var rep = new UserGroupRepo();
				if(entity.UserGroupRef == null) entity.UserGroupRef = LoadUpperUserGroupRef(cntx, entity);
				if(!entity.UserGroupRef.IsGroupDescriptionLoaded)
				{
					entity.UserGroupRef.GroupDescription = rep.RepoLoadEntityGroupDescription(cntx, entity.UserGroupRef.ID).Item1;
					entity.UserGroupRef.IsGroupDescriptionLoaded = true;
				}
				rep.RepoLoadDependOnsRecurs(cntx, entity.UserGroupRef, excludedSets, futherDrillSets);
				
				if(futherDrillSets != null)
				{	
					var filtered = futherDrillSets.Where(d => d.SetType == EntitySetType.UserGroup).SingleOrDefault();
					if(filtered != null)
					{
						var pass = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						pass.Add(EntitySetType.UserGroupAdminRole);
						if(filtered.RelatedSets != null && filtered.RelatedSets.Length > 0) pass.AddRange(filtered.RelatedSets);
						rep.RepoLoadDependentsRecurs(cntx, entity.UserGroupRef, pass.ToArray(), futherDrillSets);
					}
				}
			}
		}
		
		public void RepoLoadDependentsRecurs(CallContext cntx, UserGroupAdminRole entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{		    
		}
		
		/// <summary>
		/// Without a SortToken this counts every row. Otherwise the provider's Source is pointed at
		/// the list and GenQuery filters it. When GenQuery reports false through first, the method
		/// throws "syntax error".
		/// </summary>
		public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
		{
			lock (SyncRoot)
			{
				var tmp = from d in DataList select d;
				if(queryptr == null) return tmp.Count();
				var provider = queryptr.Provider as QueryProvider;
				provider.Source = tmp;
				tmp = provider.GenQuery(cntx, null, out bool first);
				if(first) return tmp.Count();
				else throw new Exception("syntax error");
			}
		}
		
		/// <summary>
		/// Passes shallowCopy as false, so callers get the stored instances themselves;
		/// RepoQueryAll gets copies instead.
		/// </summary>
		public override IEnumerable<UserGroupAdminRole> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return _Query(cntx, queryptr, maxcount, false);
		}
		
		private IEnumerable<UserGroupAdminRole> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			lock (SyncRoot)
			{
				if(queryptr == null)
				{
					// Without a SortToken, rows come back in list order, and maxcount keeps the
					// first ones.
					var tmp = from d in DataList select shallowCopy ? d.ShallowCopy() : d;
					if(maxcount != null) tmp = tmp.Take(maxcount.Value);
					return tmp.ToList();
				}
				else
				{				
					var tmp = from d in DataList select d;
					var provider = queryptr.Provider as QueryProvider;
					provider.Source = tmp;
					tmp = provider.GenQuery(cntx, null, out bool first);
					
					if(first) 
					{
						// maxcount is applied after GenQuery, so it limits the filtered and
						// ordered result.
						if(maxcount != null) tmp = tmp.Take(maxcount.Value);
						return (from d in tmp select shallowCopy ? d.ShallowCopy() : d).ToList();
					}
					else throw new Exception("syntax error");
				}
			}		
		}
		
		public override IEnumerable<UserGroupAdminRole> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return _Query(cntx, queryptr, maxcount);
		}
		
		public override long RepoConstraintQueryCount(CallContext cntx, UserGroupAdminRoleSetConstraints constraints, SortToken queryptr)
		{
			lock (SyncRoot)
			{
				// A null wrap means no filter on that column. For example, a GroupIDWrap holding
				// one group id with RoleIDWrap null counts every role row in that group.
				var tmp = from d in DataList 
					where (constraints.GroupIDWrap != null ? d.GroupID == constraints.GroupIDWrap.KeyValue : true) && (constraints.RoleIDWrap != null ? d.RoleID == constraints.RoleIDWrap.KeyValue : true)
					select d;
				if(queryptr == null) 
				{
					return tmp.Count();
				}
				else
				{
					var provider = queryptr.Provider as QueryProvider;
					provider.Source = tmp;
					tmp = provider.GenQuery(cntx, null, out bool first);
					if(first) return tmp.Count();
					else throw new Exception("syntax error");		
				}
			}
		}
		
		/// <summary>
		/// Evaluates each constraint set separately, reusing the same provider by resetting its
		/// Source each time. Only sets with at least one match are reported, with FkeysIndex
		/// holding the set's position in cnstSets.
		/// </summary>
		public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserGroupAdminRoleSetConstraints[] cnstSets, SortToken queryptr)
		{
			lock (SyncRoot)
			{
				var tmpresult = new List<ConstraintsPtr>();
				for(int x=0; x<cnstSets.Length; x++)
				{
					var constraints = cnstSets[x];
					var tmp = from d in DataList 
						where (constraints.GroupIDWrap != null ? d.GroupID == constraints.GroupIDWrap.KeyValue : true) && (constraints.RoleIDWrap != null ? d.RoleID == constraints.RoleIDWrap.KeyValue : true)
						select d;						
					if(queryptr == null) 
					{
						int cnt = tmp.Count();
						if(cnt > 0) tmpresult.Add(new ConstraintsPtr(){FkeysIndex = x, ItemCount = cnt});
					}
					else
					{
						var provider = queryptr.Provider as QueryProvider;
						provider.Source = tmp;
						tmp = provider.GenQuery(cntx, null, out bool first);
						if(first) 
						{
							int cnt = tmp.Count();
							if(cnt > 0) tmpresult.Add(new ConstraintsPtr(){FkeysIndex = x, ItemCount = cnt});
						}
						else throw new Exception("syntax error");		
					}
				}
				return tmpresult.ToArray();			
			}
		}

		/// <summary>
		/// Like RepoQuery, this passes shallowCopy as false and returns stored instances;
		/// RepoConstraintQueryAll returns copies.
		/// </summary>
		public override IEnumerable<UserGroupAdminRole> RepoConstraintQuery(CallContext cntx, UserGroupAdminRoleSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
		}
		
		private IEnumerable<UserGroupAdminRole> _ConstraintQuery(CallContext cntx, UserGroupAdminRoleSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			lock (SyncRoot)
			{
				if(queryptr == null) 
				{
					var tmp = from d in DataList
						where (constraints.GroupIDWrap != null ? d.GroupID == constraints.GroupIDWrap.KeyValue : true) && (constraints.RoleIDWrap != null ? d.RoleID == constraints.RoleIDWrap.KeyValue : true)
						select shallowCopy ? d.ShallowCopy() : d;
					if(maxcount != null) tmp = tmp.Take(maxcount.Value);
					return tmp.ToList();
				}
				else
				{
					var tmp = from d in DataList
						where (constraints.GroupIDWrap != null ? d.GroupID == constraints.GroupIDWrap.KeyValue : true) && (constraints.RoleIDWrap != null ? d.RoleID == constraints.RoleIDWrap.KeyValue : true)
						select d;
					var provider = queryptr.Provider as QueryProvider;
					provider.Source = tmp;
					tmp = provider.GenQuery(cntx, null, out bool first);
					if(first) 
					{
						if(maxcount != null) tmp = tmp.Take(maxcount.Value);
						return (from d in tmp select shallowCopy ? d.ShallowCopy() : d).ToList();	
					}					
					else throw new Exception("syntax error");		
				}
			}
		}
		
		public override IEnumerable<UserGroupAdminRole> RepoConstraintQueryAll(CallContext cntx, UserGroupAdminRoleSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return _ConstraintQuery(cntx, constraints, queryptr, maxcount);
		}

		/// <summary>
		/// Requires a SortToken and a non-zero pagesize. prevlast is handed to GenQuery, which
		/// decides where the sequence starts. Without maxblocks, or when everything fits, every
		/// page is returned. For 25 rows and pagesize 10 that gives rem 5, 3 blocks and TotalPages
		/// 3.
		/// </summary>
		public override UserGroupAdminRolePageBlock RepoGetPageBlocks(CallContext cntx, Int32 pagesize, SortToken queryptr, UserGroupAdminRole prevlast, int? maxblocks = null)
		{
			lock (SyncRoot)
			{
				var tmp = from d in DataList select d;				
				var provider = queryptr.Provider as QueryProvider;
				provider.Source = tmp;				
				tmp = provider.GenQuery(cntx, prevlast, out bool first);
					
				if( ! first) throw new Exception("syntax error");
				int total = tmp.Count();
				int blocks, rem;
				bool isLast = false;
				if(maxblocks != null)
				{					
					// If more rows exist than maxblocks full pages hold, only maxblocks full pages
					// are described and rem is 0. For example, maxblocks 2 with 25 rows and
					// pagesize 10 gives 2 blocks and isLast false.
					if(total > maxblocks.Value * pagesize) 
					{
						blocks = maxblocks.Value; 
						rem = 0;
						isLast = false;
					}
					else 
					{
						rem = total % pagesize;
						blocks = rem != 0 ? total / pagesize + 1 : total / pagesize;
						isLast = true;
					}
				}	
				else
				{
					rem = total % pagesize;
					blocks = rem != 0 ? total / pagesize + 1 : total / pagesize;
					isLast = true;
				}
				
				var result = new UserGroupAdminRolePageBlock(){TotalEntities = total, TotalPages = total % pagesize == 0 ? total / pagesize : total / pagesize + 1};
				
				if(blocks > 0)
				{
					var tmpres1 = new List<UserGroupAdminRole>();
					
					for(int x=0; x<blocks; x++)
					{
						// Every block is pagesize long except the last, which has rem rows when
						// rem is non-zero. In the 25-row example, block 2 spans indexes 20 to 24.
						int tsize = x < blocks-1 ? pagesize : rem == 0 ? pagesize : rem;							
						var firstItem = x == 0 ? tmp.Take(1).Single() : tmp.Skip(x * pagesize).Take(1).Single(); 
						// tmpres1 holds two copies per block, its first and last rows, in order.
						// The loop below pairs them back into pages.
						tmpres1.Add(firstItem.ShallowCopy());
						var last = tmp.Skip(x * pagesize + tsize - 1).Take(1).Single();
						tmpres1.Add(last.ShallowCopy());
					}
						
					var buff = new List<UserGroupAdminRolePage>();
					for(int x=0; x<tmpres1.Count; x += 2)
					{
						var page = new UserGroupAdminRolePage();
						page.Index_ = x / 2;
						page.FirstItem = tmpres1[x];
						page.LastItem = tmpres1[x+1];
						buff.Add(page);
					}
					
					result.IsLastBlock = isLast;
					if(maxblocks != null && result.IsLastBlock == false)
					{
						result.IsLastBlock = tmpres1.Count < maxblocks.Value;
					}
					// Only the final page of a last block gets IsLastPage.
					if(result.IsLastBlock == true && buff.Count > 0) buff[buff.Count-1].IsLastPage = true;	
					result.Pages = buff.ToArray();
					result.BlockCount = buff.Count;
				}
				else 
				{
					result.BlockCount = 0;
					result.IsLastBlock = true;
					// An empty result still carries one empty page rather than an empty array.
					result.Pages = new UserGroupAdminRolePage[]{new UserGroupAdminRolePage()};
				}
					
				return result;			
			}
		}
		
		/// <summary>
		/// Requires a SortToken. It returns copies of at most pagesize rows from where GenQuery
		/// starts, given prevlast. The filtered sequence is counted and then enumerated again.
		/// </summary>
		public override IEnumerable<UserGroupAdminRole> RepoGetPageItems(CallContext cntx, Int32 pagesize, SortToken queryptr, UserGroupAdminRole prevlast)
		{
			lock (SyncRoot)
			{
				var tmp = from d in DataList select d;				
				var provider = queryptr.Provider as QueryProvider;
				provider.Source = tmp;				
				tmp = provider.GenQuery(cntx, prevlast, out bool first);
					
				if( ! first) throw new Exception("syntax error");
				
				var ptmp = tmp.Count() > pagesize? (from d in tmp select d).Take(pagesize).ToList() : tmp.ToList();
				return from d in ptmp select d.ShallowCopy();
			}
		}
		
		
	}
}
