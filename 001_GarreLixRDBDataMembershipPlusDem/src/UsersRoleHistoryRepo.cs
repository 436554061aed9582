/*
 * Keeps user-role history records in a static in-memory list and runs the repository operations
 * over it: add-or-update matched on change date, role and user; removal by ID; lookups by key and
 * by natural key; query-provider filtering; constraint filtering; and paging. A write first saves
 * any changed or unsaved related role or user objects through their own repositories. It then
 * checks that all three foreign keys exist in the role and user lists, normalizes the change date
 * and matches the natural key. Stored items carry lazy loader delegates that find their role and
 * users by a captured ID; InitRelationship rebuilds them after the list is filled and
 * ResetRelationship clears them. Most operations hold the static SyncRoot lock, and many return
 * shallow copies instead of stored items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Linq.Expressions;
using System.Data;
namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	public class  UsersRoleHistoryRepo : UsersRoleHistoryRepoBase
	{
		/// <summary>
		/// The lock is static, so it is shared by every instance of this repository and serializes
		/// all locked operations on the one static list.
		/// </summary>
		private static object SyncRoot = new Object();
		
        #region Data and indexing
        internal static List<UsersRoleHistory> _dataList = null; 				    // this is where we store the data for Ram modes
        /// <summary>
        /// Creates the list on first access, so callers never see null; this getter does not take
        /// SyncRoot.
        /// </summary>
        internal static List<UsersRoleHistory> DataList                            // Property for accessing data set 
        {
            get {
                        if (_dataList == null) 
                        {
                            _dataList = new List<UsersRoleHistory>();
                        }
                        return _dataList;
            }
        }
        /// <summary>
        /// Next ID handed out to a newly added item. InitRelationship raises it past the largest
        /// loaded ID: with stored IDs 3 and 7 it becomes 8, and each add then takes the value and
        /// increments it.
        /// </summary>
        internal static int __maxIDId = 1;
        /// <summary>
        /// Run after the list is filled. It gives each item loaders that look up its role and users
        /// by ID, clears the cached DistinctString, and advances __maxIDId. It does nothing when
        /// the list was never created and does not take SyncRoot.
        /// </summary>
        internal static  void InitRelationship()
        {
            if (_dataList == null) return;
			foreach(UsersRoleHistory d0 in (from d in _dataList select d))
			{
                // The ID is copied into a local so the loader searches for the ID the item had
                // when this ran; a later change to RoleID is not seen by this delegate.
                var _e_RoleID = d0.RoleID; 
                d0.AutoLoadRoleRef = (() =>  { return (from d in RoleRepo.DataList where d.ID == _e_RoleID select d).SingleOrDefault(); });
                var _e_UserID = d0.UserID; 
                d0.AutoLoadUser_UserID = (() =>  { return (from d in UserRepo.DataList where d.ID == _e_UserID select d).SingleOrDefault(); });
                var _e_OperatorID = d0.OperatorID; 
                d0.AutoLoadUser_OperatorID = (() =>  { return (from d in UserRepo.DataList where d.ID == _e_OperatorID select d).SingleOrDefault(); });
                d0.DistinctString = null; 
                // Keeps the counter strictly greater than every ID seen, so later adds cannot
                // reuse a loaded ID.
                if (d0.ID >= __maxIDId) __maxIDId = d0.ID + 1;
			}

        }
        /// <summary>
        /// Drops loaded references and loader delegates from every stored item, undoing
        /// InitRelationship. Like it, this returns at once when the list was never created.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null) return;
			foreach(UsersRoleHistory d0 in (from d in _dataList select d))
			{
                d0.DistinctString = null; 
                d0.RoleRef = null;
                d0.AutoLoadRoleRef = null; 
                d0.DistinctString = null; 
                d0.User_UserID = null;
                d0.AutoLoadUser_UserID = null; 
                d0.DistinctString = null; 
                d0.User_OperatorID = null;
                d0.AutoLoadUser_OperatorID = null; 
			}
        }
        #endregion
        /// <summary>
        /// Always returns null whatever member name is asked for.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }
        #region CRUD and Query operations
        /// <summary>
        /// The in-memory set always exists, so this always reports true without checking anything.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }      
        /// <summary>
        /// Serializes the whole save, including the saves of related objects and the foreign key
        /// checks, under SyncRoot.
        /// </summary>
        public override UsersRoleHistoryUpdateResult RepoAddOrUpdate(CallContext cntx, UsersRoleHistory entity)
        {
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }
        /// <summary>
        /// Converts ChangeDate to UTC, cuts it to millisecond precision through the fixed format,
        /// and parses it back with a zero offset so it ends up as a UTC value. For example,
        /// 12:00:00.1234567 UTC becomes 12:00:00.123 UTC. Every write passes through here before
        /// the natural-key match, so stored and incoming dates compare equal at this precision.
        /// </summary>
        public static void NormalizeDateTime(UsersRoleHistory entity)
        {
            var xstr = entity.ChangeDate;
            if (xstr.Kind != DateTimeKind.Utc) xstr =xstr.ToUniversalTime();
            string rightformat = xstr.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
            entity.ChangeDate = DateTime.Parse(rightformat + "+00:00").ToUniversalTime();
        }
        /// <summary>
        /// Steps run in a fixed order: save changed related objects, check that the foreign keys
        /// exist, normalize, then add or match on the natural key (ChangeDate, RoleID, UserID). Any
        /// early return leaves the caller's entity without the persisted flags set at the end.
        /// </summary>
        private UsersRoleHistoryUpdateResult _repoAddOrUpdate(CallContext cntx, UsersRoleHistory entity)
        {
            UsersRoleHistoryUpdateResult rslt = new UsersRoleHistoryUpdateResult()
            {
                UpdatedItem = entity
            };
			// Only a role object that is attached and either changed or never saved is written
			// through the role repository. An attached but unchanged role is left alone, and its
			// ID is then trusted as it is.
			if(entity.RoleRef != null && (entity.RoleRef.IsEntityChanged || ! entity.RoleRef.IsPersisted))
			{
				var relownrepo  = RDBContext.CreateRoleRepo();
				var relmod = relownrepo.RepoAddOrUpdate(cntx, entity.RoleRef);
				// A conflict in the related save, or no saved item returned, aborts this save and
				// reports the caller's entity as the conflict item.
				if(relmod.ConflictItem != null || relmod.UpdatedItem == null)
				{
					rslt.OpStatus |= UsersRoleHistoryUpdateResult.conflict;
					rslt.ConflictItem = entity;
					return rslt;
				}
				else if ( (relmod.OpStatus & RoleUpdateResult.errarguement) != 0 || (relmod.OpStatus & RoleUpdateResult.invalidated) != 0  ||  (relmod.OpStatus & RoleUpdateResult.conflict) != 0 || (relmod.OpStatus & RoleUpdateResult.othererr) != 0 )
				{
					rslt.OpStatus |=  UsersRoleHistoryUpdateResult.conflict;
					rslt.RelatedOpStatus = relmod.OpStatus;
					return rslt;
				}
				else if (entity.RoleID != relmod.UpdatedItem.ID)
				{
					entity.RoleID = relmod.UpdatedItem.ID;
					if ((relmod.OpStatus & RoleUpdateResult.valuecorrupted) != 0) 
					rslt.OpStatus |= UsersRoleHistoryUpdateResult.entityvaluecorrupted;
				}	
			}
			// Same save-and-relink steps as for the role, applied to the user referenced by
			// UserID.
			if(entity.User_UserID != null && (entity.User_UserID.IsEntityChanged || ! entity.User_UserID.IsPersisted))
			{
				var relownrepo  = RDBContext.CreateUserRepo();
				var relmod = relownrepo.RepoAddOrUpdate(cntx, entity.User_UserID);
				if(relmod.ConflictItem != null || relmod.UpdatedItem == null)
				{
					rslt.OpStatus |= UsersRoleHistoryUpdateResult.conflict;
					rslt.ConflictItem = entity;
					return rslt;
				}
				else if ( (relmod.OpStatus & UserUpdateResult.errarguement) != 0 || (relmod.OpStatus & UserUpdateResult.invalidated) != 0  ||  (relmod.OpStatus & UserUpdateResult.conflict) != 0 || (relmod.OpStatus & UserUpdateResult.othererr) != 0 )
				{
					rslt.OpStatus |=  UsersRoleHistoryUpdateResult.conflict;
					rslt.RelatedOpStatus = relmod.OpStatus;
					return rslt;
				}
				else if (entity.UserID != relmod.UpdatedItem.ID)
				{
					entity.UserID = relmod.UpdatedItem.ID;
					if ((relmod.OpStatus & UserUpdateResult.valuecorrupted) != 0) 
					rslt.OpStatus |= UsersRoleHistoryUpdateResult.entityvaluecorrupted;
				}	
			}
			// Same steps again for the operator user. It uses its own repository instance and
			// writes the result into OperatorID.
			if(entity.User_OperatorID != null && (entity.User_OperatorID.IsEntityChanged || ! entity.User_OperatorID.IsPersisted))
			{
				var relownrepo  = RDBContext.CreateUserRepo();
				var relmod = relownrepo.RepoAddOrUpdate(cntx, entity.User_OperatorID);
				if(relmod.ConflictItem != null || relmod.UpdatedItem == null)
				{
					rslt.OpStatus |= UsersRoleHistoryUpdateResult.conflict;
					rslt.ConflictItem = entity;
					return rslt;
				}
				else if ( (relmod.OpStatus & UserUpdateResult.errarguement) != 0 || (relmod.OpStatus & UserUpdateResult.invalidated) != 0  ||  (relmod.OpStatus & UserUpdateResult.conflict) != 0 || (relmod.OpStatus & UserUpdateResult.othererr) != 0 )
				{
					rslt.OpStatus |=  UsersRoleHistoryUpdateResult.conflict;
					rslt.RelatedOpStatus = relmod.OpStatus;
					return rslt;
				}
				else if (entity.OperatorID != relmod.UpdatedItem.ID)
				{
					entity.OperatorID = relmod.UpdatedItem.ID;
					if ((relmod.OpStatus & UserUpdateResult.valuecorrupted) != 0) 
					rslt.OpStatus |= UsersRoleHistoryUpdateResult.entityvaluecorrupted;
				}	
			}

			 // Runs after the related saves so a role saved just above is already in the list.
			 // SingleOrDefault throws if two roles share the ID.
			 var foundRole = (from d in RoleRepo.DataList where  d.ID == entity.RoleID  select d).SingleOrDefault();
			if (foundRole == null)
			{
				// A missing parent either marks the result invalidated and returns without
				// storing, or throws, depending on the call context.
				if(cntx.IgnoreInvalideItems)
				{
					rslt.OpStatus |= 	UsersRoleHistoryUpdateResult.invalidated;
					return rslt;
				}
				else
				{
					throw new Exception("Foreign key invalid!");
				}
			}

			 // UserID is compared with the user list's ID field, the same way RoleID is checked
			 // against roles.
			 var foundUser_UserID = (from d in UserRepo.DataList where  d.ID == entity.UserID  select d).SingleOrDefault();
			if (foundUser_UserID == null)
			{
				if(cntx.IgnoreInvalideItems)
				{
					rslt.OpStatus |= 	UsersRoleHistoryUpdateResult.invalidated;
					return rslt;
				}
				else
				{
					throw new Exception("Foreign key invalid!");
				}
			}

			 // The operator must also be an existing user. An OperatorID equal to UserID passes
			 // both checks against the same user.
			 var foundUser_OperatorID = (from d in UserRepo.DataList where  d.ID == entity.OperatorID  select d).SingleOrDefault();
			if (foundUser_OperatorID == null)
			{
				if(cntx.IgnoreInvalideItems)
				{
					rslt.OpStatus |= 	UsersRoleHistoryUpdateResult.invalidated;
					return rslt;
				}
				else
				{
					throw new Exception("Foreign key invalid!");
				}
			}

			// Normalization must come before the lookup below, because stored items were
			// normalized when they were added and an unnormalized date would not match them.
			NormalizeDateTime(entity);
            entity.NormalizeValues();
            // The natural key is ChangeDate plus RoleID plus UserID; OperatorID plays no part in
            // matching. SingleOrDefault throws if the list already holds two items with the same
            // key.
            UsersRoleHistory foundItem = (from d in DataList where  (d.ChangeDate==entity.ChangeDate && d.RoleID==entity.RoleID && d.UserID==entity.UserID)  select d).SingleOrDefault();
            if (foundItem == null)  // Add new entity
            {
               var oldId = entity.ID;
                // The counter replaces whatever ID the caller supplied. For a persisted entity
                // with ID 5 and a counter at 9, the entity gets ID 9 and the result is flagged
                // idowerwritten.
                entity.ID = __maxIDId++;
                if (entity.IsPersisted && oldId != entity.ID) rslt.OpStatus |= UsersRoleHistoryUpdateResult.idowerwritten;
                // A shallow copy is stored, so the caller keeps its own object. The caller's
                // object still receives the new ID and, below, the persisted flags.
                foundItem = entity.ShallowCopy(false, false);
                DataList.Add(foundItem);
 				// These loaders capture the foreign keys as they are at insertion time, matching
 				// what InitRelationship does for loaded items.
 				var e_RoleID = foundItem.RoleID; 
                foundItem.AutoLoadRoleRef = (() =>  { return (from d in RoleRepo.DataList where d.ID == e_RoleID select d).SingleOrDefault(); });
				var e_UserID = foundItem.UserID; 
                foundItem.AutoLoadUser_UserID = (() =>  { return (from d in UserRepo.DataList where d.ID == e_UserID select d).SingleOrDefault(); });
				var e_OperatorID = foundItem.OperatorID; 
                foundItem.AutoLoadUser_OperatorID = (() =>  { return (from d in UserRepo.DataList where d.ID == e_OperatorID select d).SingleOrDefault(); });
                //     Data items update handle
                foundItem.IsPersisted = true;
                foundItem.IsEntityChanged = false;
                foundItem.DistinctString = null;
                rslt.OpStatus |= UsersRoleHistoryUpdateResult.logicallynew;
			    // The event carries the caller's entity, not the stored copy.
			    RDBContext.OnEntityUpdated(EntitySetType.UsersRoleHistory, rslt.OpStatus, entity);
            }
            else  // update existing entity
            {
                // With this flag false the block below runs, MergeChanges is not called, and the
                // stored item is left as it is.
                bool updatephysically = false;
                if (entity.IsPersisted || cntx.OverrideExisting || ! updatephysically)
                {
				    // Scans by index for the same natural key found above. The only effect is to
				    // align the caller's ID with the stored item's ID.
				    int indexer =0 ;
					while (indexer < DataList.Count)
				    {
					    if(DataList[indexer].ChangeDate == entity.ChangeDate && DataList[indexer].RoleID == entity.RoleID && DataList[indexer].UserID == entity.UserID)
					    {
                            // Reports idupdated when the caller's ID differed from the stored one
                            // and reports unchanged when it matched, so exactly one of the two
                            // flags is set.
                            if(entity.ID != foundItem.ID) 
                            {
						        entity.ID = foundItem.ID;
						        rslt.OpStatus |= UsersRoleHistoryUpdateResult.idupdated;
                            }
                            if(updatephysically)
                            {
                                UsersRoleHistory.MergeChanges(entity, foundItem);
                                rslt.OpStatus |= UsersRoleHistoryUpdateResult.entityupdated;
                                RDBContext.OnEntityUpdated(EntitySetType.UsersRoleHistory, rslt.OpStatus, entity);
                            }
                            else if((rslt.OpStatus & UsersRoleHistoryUpdateResult.idupdated) == 0)
                                rslt.OpStatus |= UsersRoleHistoryUpdateResult.unchanged;
					        break;
					    }
					    indexer++;
				    }
                }
                else // there is an entity, but we are inserting new
                { 
                    if(cntx.IgnoreInvalideItems) rslt.OpStatus |= UsersRoleHistoryUpdateResult.duplicated;
                    else throw new Exception("Overwriting existing entity is not allowed");
                }
            }
			// Reached on both the add path and the match path, so the caller's entity ends up
			// marked as saved and unchanged with its cached DistinctString cleared.
			entity.IsPersisted = true;
			entity.IsEntityChanged = false;
            entity.DistinctString = null;
            return rslt;
        }
        public override void RepoRemove(CallContext cntx, UsersRoleHistory entity)
        {
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }
        /// <summary>
        /// Finds the item by ID alone, ignoring the natural key. When no item has that ID, nothing
        /// is removed and no event is raised.
        /// </summary>
        private void _repoRemove(CallContext cntx, UsersRoleHistory entity)
        {
            int index =-1;
            for(int i = 0; i < DataList.Count; i++)
                if(DataList[i].ID == entity.ID)
                {
                    index = i;
                    break;
                }
            if(index != -1)
			{
#pragma warning disable 252,253
   				// The loader delegates are cleared before removal, so the removed item keeps no
   				// delegates that search the role and user lists.
   				DataList[index].AutoLoadRoleRef = null;
   				DataList[index].AutoLoadUser_UserID = null;
   				DataList[index].AutoLoadUser_OperatorID = null;
#pragma warning restore 252,253
                DataList.RemoveAt(index);
			    RDBContext.OnEntityUpdated(EntitySetType.UsersRoleHistory, UsersRoleHistoryUpdateResult.removed, entity);
            }
        }
        /// <summary>
        /// Returns a shallow copy, or null when no item has the ID. SingleOrDefault throws if two
        /// stored items share it.
        /// </summary>
        public override UsersRoleHistory RepoLookupByKey(CallContext cntx,  int _ID)
        {
            lock (SyncRoot)
            {
                var ltmpSource = (from d in DataList where  (d.ID==_ID)  select d).Select(d=>d);
                return   (from d in ltmpSource select d.ShallowCopy(false, false)).SingleOrDefault(); 
            }
        }
		/// <summary>
		/// Each step locks on its own, so other writers can run between the lookup and the loading.
		/// A missing ID gives null, which the depend-on loader accepts and returns at once.
		/// </summary>
		public override UsersRoleHistory RepoLoadEntityGraphRecurs(CallContext cntx,  int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			var ent = RepoLookupByKey( cntx, _ID);
			RepoLoadDependOnsRecurs(cntx, ent, excludedSets, futherDrillSets);
			RepoLoadDependentsRecurs(cntx, ent, excludedSets, futherDrillSets);
			return ent;

		}					
        /// <summary>
        /// The arguments are taken as given: a date that was not normalized like stored dates may
        /// find nothing. The result is a list of shallow copies.
        /// </summary>
        public override List<UsersRoleHistory> RepoLookupByNature(CallContext cntx,  DateTime _ChangeDate, int _RoleID, string _UserID)
        {
            lock (SyncRoot)
            {
                var ltmpSource = (from d in DataList where  (d.ChangeDate==_ChangeDate && d.RoleID==_RoleID && d.UserID==_UserID)  select d).Select(d=>d);
                return   (from d in ltmpSource select d.ShallowCopy(false, false)).ToList(); 
            }
        }
		/// <summary>
		/// Searches the role list by the entity's current RoleID and returns a copy of the role, or
		/// null if none matches.
		/// </summary>
		public override Role LoadUpperRoleRef(CallContext cntx, UsersRoleHistory entity)
		{
            lock (SyncRoot)
            {
                var ltmpSource = (from d in RoleRepo.DataList where  d.ID == entity.RoleID   select d).Select(d=>d);
			    return (from d in ltmpSource  select d.ShallowCopy(false, false)).SingleOrDefault();
            }
		}
		public override User LoadUpperUser_UserID(CallContext cntx, UsersRoleHistory entity)
		{
            lock (SyncRoot)
            {
                var ltmpSource = (from d in UserRepo.DataList where  d.ID == entity.UserID   select d).Select(d=>d);
			    return (from d in ltmpSource  select d.ShallowCopy(false, false)).SingleOrDefault();
            }
		}
		public override User LoadUpperUser_OperatorID(CallContext cntx, UsersRoleHistory entity)
		{
            lock (SyncRoot)
            {
                var ltmpSource = (from d in UserRepo.DataList where  d.ID == entity.OperatorID   select d).Select(d=>d);
			    return (from d in ltmpSource  select d.ShallowCopy(false, false)).SingleOrDefault();
            }
		}

		/// <summary>
		/// Fills RoleRef, User_UserID and User_OperatorID where they are null, then recurses upward
		/// through each parent. A set listed in excludedSets is skipped entirely.
		/// </summary>
		public void RepoLoadDependOnsRecurs(CallContext cntx, UsersRoleHistory entity,  EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			if(entity == null) return;
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.Role))
			{
				var  DrillRoleRepo = new RoleRepo();
				// An already attached role is kept and not reloaded. Its description is loaded
				// separately only when it is still marked as not loaded.
				if(entity.RoleRef == null) entity.RoleRef =  LoadUpperRoleRef(cntx, entity);
				if(entity.RoleRef != null && !entity.RoleRef.IsDescriptionLoaded) 
				{
					entity.RoleRef.Description = DrillRoleRepo.RepoLoadEntityDescription(cntx, entity.RoleRef.ID).Item1;
					entity.RoleRef.IsDescriptionLoaded = true;
				}
				// Called even when RoleRef stays null, so the role repository's method receives a
				// null entity when the role is not found.
				DrillRoleRepo.RepoLoadDependOnsRecurs(cntx, entity.RoleRef,  excludedSets, futherDrillSets);
				if(futherDrillSets != null)  
				{
					// Only a drill entry for Role causes the role's dependents to be loaded as
					// well. SingleOrDefault throws if the array holds two Role entries.
					var drillSet = (from d in futherDrillSets  where d.SetType == EntitySetType.Role   select d).SingleOrDefault();
					if(drillSet != null)
					{
						// The exclusions are copied into a new list so the caller's array is not
						// changed. Adding UsersRoleHistory keeps the dependent load from coming
						// back into this set, and the drill entry's RelatedSets are excluded too.
						List<EntitySetType> subExSets = excludedSets != null? new List<EntitySetType>(excludedSets) : new List<EntitySetType>(); ;
						subExSets.Add(EntitySetType.UsersRoleHistory);
						if(drillSet.RelatedSets != null && drillSet.RelatedSets.Length > 0 ) subExSets.AddRange(drillSet.RelatedSets);
						DrillRoleRepo.RepoLoadDependentsRecurs(cntx, entity.RoleRef,subExSets.ToArray(), futherDrillSets);
					}
				}
				
			}
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.User))
			{
				var  DrillUserRepo = new UserRepo();
				if(entity.User_UserID == null) entity.User_UserID =  LoadUpperUser_UserID(cntx, entity);
				DrillUserRepo.RepoLoadDependOnsRecurs(cntx, entity.User_UserID,  excludedSets, futherDrillSets);
				if(futherDrillSets != null)  
				{
					var drillSet = (from d in futherDrillSets  where d.SetType == EntitySetType.User   select d).SingleOrDefault();
					if(drillSet != null)
					{
						List<EntitySetType> subExSets = excludedSets != null? new List<EntitySetType>(excludedSets) : new List<EntitySetType>(); ;
						subExSets.Add(EntitySetType.UsersRoleHistory);
						if(drillSet.RelatedSets != null && drillSet.RelatedSets.Length > 0 ) subExSets.AddRange(drillSet.RelatedSets);
						DrillUserRepo.RepoLoadDependentsRecurs(cntx, entity.User_UserID,subExSets.ToArray(), futherDrillSets);
					}
				}
				
			}
			// The operator link uses the same User exclusion and the same drill entry as the
			// UserID link.
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.User))
			{
				var  DrillUserRepo = new UserRepo();
				if(entity.User_OperatorID == null) entity.User_OperatorID =  LoadUpperUser_OperatorID(cntx, entity);
				DrillUserRepo.RepoLoadDependOnsRecurs(cntx, entity.User_OperatorID,  excludedSets, futherDrillSets);
				if(futherDrillSets != null)  
				{
					var drillSet = (from d in futherDrillSets  where d.SetType == EntitySetType.User   select d).SingleOrDefault();
					if(drillSet != null)
					{
						List<EntitySetType> subExSets = excludedSets != null? new List<EntitySetType>(excludedSets) : new List<EntitySetType>(); ;
						subExSets.Add(EntitySetType.UsersRoleHistory);
						if(drillSet.RelatedSets != null && drillSet.RelatedSets.Length > 0 ) subExSets.AddRange(drillSet.RelatedSets);
						DrillUserRepo.RepoLoadDependentsRecurs(cntx, entity.User_OperatorID,subExSets.ToArray(), futherDrillSets);
					}
				}
				
			}
		}
		/// <summary>
		/// Has an empty body, so loading the graph pulls in no dependent sets of this entity.
		/// </summary>
		public void RepoLoadDependentsRecurs(CallContext cntx, UsersRoleHistory entity,  EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
		}
        /// <summary>
        /// A null sort token counts every item. Otherwise the provider is handed the list as its
        /// source and builds the filtered query, and a query it did not execute throws "syntax
        /// error".
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var ltmpSource = from d in DataList select d;
                if (queryptr == null) return ltmpSource.Count();
                // The provider object is shared through the token, so Source must be set before
                // GenQuery on each call. A provider of another type gives null here and fails on
                // the next line.
                var provider = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                provider.Source = ltmpSource;
                ltmpSource = provider.GenQuery(cntx, null, out var hasBeenExecuted);
                if (hasBeenExecuted) return ltmpSource.Count();
                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Passes shallowCopy false, so the list it returns holds the stored instances themselves.
        /// </summary>
        public override IEnumerable<UsersRoleHistory> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount , false);
        }
        /// <summary>
        /// The returned sequence is built into a list while the lock is held, so filtering and
        /// copying finish before the lock is released.
        /// </summary>
        private IEnumerable<UsersRoleHistory> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy=true)
        {
            lock (SyncRoot)
            {
                IEnumerable<UsersRoleHistory> ltmpSource;
                if (queryptr == null)
                {
                    // With no sort token the list order is kept and maxcount takes the first
                    // items.
                    ltmpSource =(from d in DataList select shallowCopy? d.ShallowCopy(false, false): d);
                    if (maxcount != null) ltmpSource = ltmpSource.Take(maxcount.Value);
                    return ltmpSource.ToList();
                }
                ltmpSource = from d in DataList select d;
                var provider = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                provider.Source = ltmpSource;
                ltmpSource = provider.GenQuery(cntx, null, out var hasBeenExecuted);
                if (hasBeenExecuted) {
                    // maxcount is applied after the provider's filtering and ordering, so it
                    // limits the filtered result.
                    if (maxcount != null) ltmpSource = ltmpSource.Take(maxcount.Value);
                    
                    return ltmpSource.Select(d=> shallowCopy? d.ShallowCopy(false, false): d).ToList();
                }
                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Passes shallowCopy true, so callers get copies that are not linked to the stored items.
        /// </summary>
        public override IEnumerable<UsersRoleHistory> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount,true);
        }
        public override long RepoConstraintQueryCount(CallContext cntx,  UsersRoleHistorySetConstraints constraints, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                // Each constraint is optional: a null wrap matches every item, and a set one
                // compares the field with its KeyValue. With only RoleIDWrap set to 4, every item
                // whose RoleID is 4 is counted.
                var ltmpSource = from d in DataList where 
                ((constraints.OperatorIDWrap==null? true :d.OperatorID==constraints.OperatorIDWrap.KeyValue) && 
                (constraints.RoleIDWrap==null? true :d.RoleID==constraints.RoleIDWrap.KeyValue) && 
                (constraints.UserIDWrap==null? true :d.UserID==constraints.UserIDWrap.KeyValue)) 
                select d;
                if (queryptr == null) return ltmpSource.Count();
                var provider = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                provider.Source = ltmpSource;
                ltmpSource = provider.GenQuery(cntx, null, out var hasBeenExecuted);
                if (hasBeenExecuted) 
                    return ltmpSource.Count();
                else throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Applies each constraint set on its own. Only sets with at least one match are reported,
        /// each with its index in cnstSets, so an empty result means no set matched anything.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UsersRoleHistorySetConstraints[] cnstSets , SortToken queryptr)
        {
            lock (SyncRoot)
            {
                List<ConstraintsPtr> ptrs = new List<ConstraintsPtr>();
                for (int i = 0; i < cnstSets.Length; i++)
                {
                    var constraints = cnstSets[i];
                    var ltmpSource = from d in DataList where 
                    ((constraints.OperatorIDWrap==null? true :d.OperatorID==constraints.OperatorIDWrap.KeyValue) && 
                    (constraints.RoleIDWrap==null? true :d.RoleID==constraints.RoleIDWrap.KeyValue) && 
                    (constraints.UserIDWrap==null? true :d.UserID==constraints.UserIDWrap.KeyValue)) 
                    select d;
                    if (queryptr == null)
                    {
                        var n = ltmpSource.Count();
                        if (n>0) ptrs.Add(new ConstraintsPtr { FkeysIndex= i, ItemCount=n});
                    }
                    else
                    {
                        var provider = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                        provider.Source = ltmpSource;
                        ltmpSource = provider.GenQuery(cntx, null, out var hasBeenExecuted);
                        if (hasBeenExecuted) 
                        {
                            var n = ltmpSource.Count();
                            if (n>0) ptrs.Add(new ConstraintsPtr { FkeysIndex= i, ItemCount=n});
                        }
                        else throw new Exception("syntax error");
                    }
                }
                return ptrs.ToArray();
            }
        }
      public override IEnumerable<UsersRoleHistory> RepoConstraintQuery(CallContext cntx, UsersRoleHistorySetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }
        /// <summary>
        /// Same filtering as the count above. The copy flag decides whether callers receive copies
        /// or stored items, and in both branches the result is built into a list before the lock is
        /// released.
        /// </summary>
        private IEnumerable<UsersRoleHistory> _ConstraintQuery(CallContext cntx, UsersRoleHistorySetConstraints constraints,  SortToken queryptr, int? maxcount = null, bool shallowCopy=true )
        {
            lock (SyncRoot)
            {
                IEnumerable<UsersRoleHistory> ltmpSource;
                if (queryptr == null)
                {
                    ltmpSource = from d in DataList   where 
                    ((constraints.OperatorIDWrap==null? true :d.OperatorID==constraints.OperatorIDWrap.KeyValue) && 
                    (constraints.RoleIDWrap==null? true :d.RoleID==constraints.RoleIDWrap.KeyValue) && 
                    (constraints.UserIDWrap==null? true :d.UserID==constraints.UserIDWrap.KeyValue)) 
                    select shallowCopy? d.ShallowCopy(false, false): d;
                    if (maxcount != null) ltmpSource = ltmpSource.Take(maxcount.Value);
                    return ltmpSource.ToList();
                }
                ltmpSource = from d in DataList where 
                    ((constraints.OperatorIDWrap==null? true :d.OperatorID==constraints.OperatorIDWrap.KeyValue) && 
                    (constraints.RoleIDWrap==null? true :d.RoleID==constraints.RoleIDWrap.KeyValue) && 
                    (constraints.UserIDWrap==null? true :d.UserID==constraints.UserIDWrap.KeyValue)) 
                    select d;
                var provider = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                provider.Source = ltmpSource;
                ltmpSource = provider.GenQuery(cntx, null, out var hasBeenExecuted);
                if (hasBeenExecuted) 
                {
                    if (maxcount != null) ltmpSource = ltmpSource.Take(maxcount.Value);
                    return ltmpSource.Select(d=>shallowCopy? d.ShallowCopy(false, false): d).ToList();
                }
                else throw new Exception("syntax error");
            }
        }
        public override IEnumerable<UsersRoleHistory> RepoConstraintQueryAll(CallContext cntx, UsersRoleHistorySetConstraints constraints,  SortToken queryptr, int? maxcount = null )
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
        }
        /// <summary>
        /// Splits the query result into pages of pagesize and returns the first and last item of
        /// each page. prevlast is handed to GenQuery as the place to continue from. pagesize must
        /// be positive, since zero causes a division by zero.
        /// </summary>
        public override UsersRoleHistoryPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, 
                        UsersRoleHistory prevlast, int? maxblocks = null) 
        {
            lock (SyncRoot)
            {
                var ltmpSource = from d in DataList select d;
                var provider = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                provider.Source = ltmpSource;
                ltmpSource = provider.GenQuery(cntx, prevlast, out var hasBeenExecuted);
                if (!hasBeenExecuted) throw new Exception("syntax error");
                var itemCount = ltmpSource.Count();
                int pageCount ;
                int lastPageSize;
                bool isLastBlock;
                if(maxblocks != null) 
                {
                    // With maxblocks set and more items than fit, the block is cut to maxblocks
                    // full pages and is not the last block. For 25 items, pagesize 10 and
                    // maxblocks 2, that gives 2 pages, each with 10 items.
                    if(itemCount > maxblocks.Value * pagesize) 
                    {
                         pageCount =maxblocks.Value;
                         lastPageSize = 0;
                         isLastBlock = false;
                    }
                    else
                    {    
                         // Otherwise the last page holds the remainder. For 25 items and pagesize
                         // 10, lastPageSize is 5 and pageCount is 3.
                         lastPageSize = itemCount % pagesize;
                         pageCount = lastPageSize != 0? itemCount / pagesize + 1: itemCount / pagesize;
                         isLastBlock = true;
                    }
                } 
                else
                {    
                    lastPageSize = itemCount % pagesize;
                    pageCount = lastPageSize != 0? itemCount / pagesize + 1: itemCount / pagesize;
                    isLastBlock = true;
                }
                UsersRoleHistoryPageBlock rslt = new UsersRoleHistoryPageBlock();
                rslt.TotalEntities = itemCount;
                // TotalPages counts the pages of the whole filtered result, even when the block
                // was cut by maxblocks.
                rslt.TotalPages = itemCount % pagesize == 0? itemCount / pagesize :itemCount / pagesize + 1;
                if (pageCount > 0)
                {
                    var firstEl = new List<UsersRoleHistory>();
                    for(int index = 0; index < pageCount; index++)
                    {
                        // Every page but the last is full. The last page is also full when
                        // lastPageSize is 0, whether because of an even split or because maxblocks
                        // cut the block.
                        var pgSize = index < pageCount - 1 ? pagesize : lastPageSize == 0? pagesize : lastPageSize;
                        // Each page adds two entries to firstEl, its first item and then its last.
                        // For page 2 of 25 items with pagesize 10, these are positions 20 and 24.
                        var entry = (index == 0)? (from p  in ltmpSource  select p).Take(1).Single(): (from p  in ltmpSource  select p).Skip(index * pagesize ).Take(1).Single();  


                        firstEl.Add(entry.ShallowCopy(false, false));
                        var last = (from p  in ltmpSource  select p).Skip(index * pagesize + pgSize - 1).Take(1).Single();
                        firstEl.Add(last.ShallowCopy(false, false));
                    }
                    var pages = new List<UsersRoleHistoryPage>();
                    // Walks firstEl in pairs to turn each first-and-last pair back into one page.
                    for(int index = 0; index < firstEl.Count; index +=2)
                    {
                        var page = new UsersRoleHistoryPage(0);
                        page.Index_= index / 2;
                        page.FirstItem = firstEl[index];
                        page.LastItem = firstEl[index + 1];
                        pages.Add(page);
                    }
                    rslt.IsLastBlock = isLastBlock;
                    if(maxblocks != null && !rslt.IsLastBlock) rslt.IsLastBlock = firstEl.Count < maxblocks.Value;
                    if(rslt.IsLastBlock && pages.Count > 0) pages[pages.Count -1].IsLastPage = true;
                    rslt.Pages = pages.ToArray();
                    rslt.BlockCount = pages.Count;
                }
                else
                {
                    rslt.BlockCount = 0;
                    rslt.IsLastBlock = true;
                    // With no items the block still holds one empty page and is marked as the last
                    // block.
                    rslt.Pages = new UsersRoleHistoryPage[] {new UsersRoleHistoryPage(0) };
                }
                return rslt;
            }
        }
  
        /// <summary>
        /// Returns up to pagesize items that follow prevlast in the query's order. The list is
        /// filled under the lock, but the shallow copies are made only when the caller enumerates
        /// the result.
        /// </summary>
        public override IEnumerable<UsersRoleHistory> RepoGetPageItems (CallContext cntx, int pagesize, SortToken queryptr, 
                        UsersRoleHistory prevlast)
        {
            lock (SyncRoot)
            {
                var ltmpSource = from d in DataList select d;
                var provider = queryptr.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                provider.Source = ltmpSource;
                ltmpSource = provider.GenQuery(cntx, prevlast, out var hasBeenExecuted);
                if (!hasBeenExecuted) throw new Exception("syntax error");
                List<UsersRoleHistory> rslt = ltmpSource.Count() > pagesize? (from p in (from d in ltmpSource select d).Take(pagesize) select p).ToList():ltmpSource.ToList();
                return rslt.Select(d => d.ShallowCopy(false, false));
            }
        }
        #endregion
    }
}
