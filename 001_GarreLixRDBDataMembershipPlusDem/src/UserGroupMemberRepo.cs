/*
 * Keeps UserGroupMember records in a static in-memory list, where the pair of UserGroupID and
 * UserID identifies a record, and serves adds, merges, removals, key lookups, constraint filters
 * and page navigation over that list. Adds, removals, lookups and queries run under the static
 * SyncRoot lock, so all instances share one store and one lock. Saving a member first saves its
 * changed or unsaved UserGroupRef and UserRef through their repositories and copies their IDs
 * back. It then checks both keys against UserGroupRepo.DataList and UserRepo.DataList before
 * inserting or merging. Dynamic queries hand the list to the SortToken's QueryProvider, whose
 * GenQuery builds the result sequence.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections;


namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	//UserGroupMemberRepo
    
    public partial class UserGroupMemberRepo : UserGroupMemberRepoBase
    {
        /// <summary>
        /// Static, so every UserGroupMemberRepo instance serialises on the same object and sees the
        /// same DataList.
        /// </summary>
        private static object SyncRoot = new Object();

            internal static List<UserGroupMember> _dataList = null;
            /// <summary>
            /// Created on first access and never replaced afterwards, so references held to it stay
            /// valid; until then _dataList stays null, which InitRelationship and ResetRelationship
            /// treat as nothing to do.
            /// </summary>
            internal static List<UserGroupMember> DataList 
				{ 
					get 
					{ 
						return _dataList ?? (_dataList = new List<UserGroupMember>());
					}
				}

            #region Init and Reset Relationships
            /// <summary>
            /// Gives every stored member lazy loaders that find its group and user by key in the
            /// other repositories' lists; DistinctString is set to null alongside.
            /// </summary>
            internal static void InitRelationship()
            {
                if (_dataList == null) return;

                foreach (var dbo in _dataList.Select(d => d))
                    {
   
                        // The key is copied into a local so the closure keeps the value read here;
                        // a later change to dbo.UserGroupID does not redirect the loader.
                        var _e_UserGroupID = dbo.UserGroupID;
                        dbo.AutoLoadUserGroupRef = () => UserGroupRepo.DataList.Where(d => d.ID == _e_UserGroupID).SingleOrDefault();
				
                        var _e_UserID = dbo.UserID;
                        dbo.AutoLoadUserRef = () => UserRepo.DataList.Where(d => d.ID == _e_UserID).SingleOrDefault();

                        dbo.DistinctString = null;
				
                    }
            }

            /// <summary>
            /// Drops both the loaded references and the loader delegates, so stored members no
            /// longer hold or fetch their group and user until InitRelationship runs again.
            /// </summary>
            internal static void ResetRelationship()
            {
                if (_dataList == null) return;

                foreach (var dbo in _dataList.Select(d => d))
                    {
                        dbo.DistinctString = null;
                        dbo.UserGroupRef = null; 
                        dbo.AutoLoadUserGroupRef = null; 
				
                        dbo.DistinctString = null;
                        dbo.UserRef = null; 
                        dbo.AutoLoadUserRef = null; 

                    }       

            }


            #endregion

        #region Constructor
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }
        #endregion
        #region AddOrUpdate

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }

        /// <summary>
        /// The whole save, including the nested saves of the referenced group and user, runs inside
        /// the static lock.
        /// </summary>
        public override UserGroupMemberUpdateResult RepoAddOrUpdate(CallContext cntx, UserGroupMember entity)
        {
             lock (SyncRoot)
             {
                return _repoAddOrUpdate(cntx, entity);
             }
        }
        
        /// <summary>
        /// Returns early with a Conflict or IgnoredInvalidated status before touching DataList, so
        /// on those paths the caller's entity keeps its persisted and changed flags as they were.
        /// </summary>
        private UserGroupMemberUpdateResult _repoAddOrUpdate(CallContext cntx, UserGroupMember entity)
        {

            var result = new UserGroupMemberUpdateResult { UpdatedItem = entity };

            #region Deal with Depend-Ons
                                
                 // The referenced group is saved only when it is new or edited; an unchanged,
                 // persisted reference is left alone and only its key is checked further down.
                 if (entity.UserGroupRef != null && (entity.UserGroupRef.IsEntityChanged || !entity.UserGroupRef.IsPersisted))
                 {
                    UserGroupRepoBase repo = base.RDBContext.CreateUserGroupRepo();
                    var reftResult = repo.RepoAddOrUpdate(cntx, entity.UserGroupRef);                   

                    // A related save that reports a conflict item or returns no item fails this
                    // save too, with this member as the conflict item.
                    if (reftResult.ConflictItem != null || reftResult.UpdatedItem == null) { result.OpStatus |= OpReturn.Conflict; result.ConflictItem = entity; return result; }

                    // Any of these bits in the related status (the bit with value 4,
                    // IgnoredInvalidated, Conflict or MergeConflict) stops the save; the related
                    // status is passed back in RelatedOpStatus so the caller can see why.
                    if ((reftResult.OpStatus & 4) != 0 || (reftResult.OpStatus & OpReturn.IgnoredInvalidated) != 0 || (reftResult.OpStatus & OpReturn.Conflict) != 0 || (reftResult.OpStatus & OpReturn.MergeConflict) != 0)
                    {
                        result.OpStatus |= OpReturn.Conflict; result.RelatedOpStatus = reftResult.OpStatus; return result; 
                    }


                    // The saved group may carry a different ID than the member's foreign key, for
                    // example one generated on insert, so the key is rewritten to match; bit 64 in
                    // the related status sets bit 128 in this result.
                    if (entity.UserGroupID != reftResult.UpdatedItem.ID) 
                    {
                        entity.UserGroupID = reftResult.UpdatedItem.ID;
                        if ((reftResult.OpStatus & 64) != 0) result.OpStatus |= 128; 
                    }
                 }

                
                 // Same steps as for the group above, applied to the referenced user.
                 if (entity.UserRef != null && (entity.UserRef.IsEntityChanged || !entity.UserRef.IsPersisted))
                 {
                    UserRepoBase repo = base.RDBContext.CreateUserRepo();
                    var reftResult = repo.RepoAddOrUpdate(cntx, entity.UserRef);                   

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
				
            #endregion
 
            #region Test foreign keys validity
			
                // The group key must exist in UserGroupRepo.DataList; SingleOrDefault also throws
                // InvalidOperationException if two groups share the ID.
                if (UserGroupRepo.DataList.Where(d => d.ID == entity.UserGroupID).SingleOrDefault() == null)
                {

	                // With IgnoreInvalideItems set, a dangling key is reported in the status
	                // instead of raising an exception.
	                if (cntx.IgnoreInvalideItems)
	                {
						result.OpStatus |= OpReturn.IgnoredInvalidated;
		                return result;
	                }
	                else
		                throw new Exception("Foreign key invalid!");
                }

                // Same existence check for the user key against UserRepo.DataList.
                if (UserRepo.DataList.Where(d => d.ID == entity.UserID).SingleOrDefault() == null)
                {

	                if (cntx.IgnoreInvalideItems)
	                {
						result.OpStatus |= OpReturn.IgnoredInvalidated;
		                return result;
	                }
	                else
		                throw new Exception("Foreign key invalid!");
                }


            #endregion
    
            entity.NormalizeValues();
			

            // Identity is the composite key, so the same user can belong to many groups and a
            // group to many users, but a pair appears at most once.
            var foundEntity = DataList.Where(d => d.UserGroupID == entity.UserGroupID && d.UserID == entity.UserID).SingleOrDefault(); 

            if (foundEntity == null)
            {         
                //Insert operation

				if (string.IsNullOrEmpty(entity.UserGroupID)) entity.UserGroupID = Guid.NewGuid().ToString();
				if (string.IsNullOrEmpty(entity.UserID)) entity.UserID = Guid.NewGuid().ToString();


                // The list holds the object returned by ShallowCopy rather than the caller's
                // instance.
                foundEntity = entity.ShallowCopy();
                                
                // The loaders below are attached to the stored copy, capturing the keys it was
                // inserted with, the same way InitRelationship builds them.
                DataList.Add(foundEntity);
				var _e_UserGroupID = foundEntity.UserGroupID;
			    foundEntity.AutoLoadUserGroupRef = () => UserGroupRepo.DataList.Where(d => d.ID == _e_UserGroupID).SingleOrDefault();
				
				var _e_UserID = foundEntity.UserID;
			    foundEntity.AutoLoadUserRef = () => UserRepo.DataList.Where(d => d.ID == _e_UserID).SingleOrDefault();


                foundEntity.IsPersisted = true;
                foundEntity.IsEntityChanged = false;
                foundEntity.DistinctString = null;

                // The event receives the caller's entity, not the stored copy.
                result.OpStatus |= OpReturn.AffectOneRow;
                
				base.RDBContext.OnEntityUpdated(EntitySetType.UserGroupMember, result.OpStatus, entity);
 		    
            }
            else
            {             	
            	// An existing record is only changed when at least one of the three data columns
            	// is flagged as modified.
            	bool isUpdatable = entity.IsAccessDeniedModified || entity.IsActivityNotificationModified || entity.IsSubscribedToModified;
                // Merging is allowed when the incoming entity is marked persisted or the context
                // permits overriding; a new entity with no modified columns is also let through
                // and ends as a no-op. For example, an unpersisted entity with
                // IsSubscribedToModified set and OverrideExisting false goes to the else branch.
                if (entity.IsPersisted || cntx.OverrideExisting || !isUpdatable)
                {
                    // Scans for the matching position; the first match ends the loop through the
                    // break below.
                    for (int i = 0; i < DataList.Count; i++)
                    {       

                        if (DataList[i].UserGroupID == entity.UserGroupID && DataList[i].UserID == entity.UserID)
                        {
                        
								if (isUpdatable)
								{
									// MergeChanges is given the incoming entity and the stored
									// record; the stored record's modified flags are cleared
									// afterwards so a later merge starts clean.
									UserGroupMember.MergeChanges(entity, foundEntity);
									
									foundEntity.IsAccessDeniedModified = false;
									foundEntity.IsActivityNotificationModified = false;
									foundEntity.IsSubscribedToModified = false;
									result.OpStatus |= OpReturn.ColumnMergedUpdated;
            				        
									base.RDBContext.OnEntityUpdated(EntitySetType.UserGroupMember, result.OpStatus, entity);
                					
								}
								else if ((result.OpStatus & 8) == 0)
									result.OpStatus |= OpReturn.NoColumnToMerge;				

			    
                            break;
                        }
                    }
                    
                }
                else
                {
					// Without IgnoreInvalideItems the refusal is an exception; with it, bit 4 is
					// set and the method still reaches the flag reset below.
					if (cntx.IgnoreInvalideItems)
	                	result.OpStatus |= 4;
					else
	                	throw new Exception("Overwriting existing entity is not allowed");
                }
            }
  
            
            // Every path that reaches here leaves the caller's entity marked persisted and
            // unchanged with no pending column flags, including the no-op and ignored-refusal
            // paths.
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsAccessDeniedModified = false;
            entity.IsActivityNotificationModified = false;
            entity.IsSubscribedToModified = false;
            
            return result;

        }

        #endregion
        
        #region Remove Methods
        public override void RepoRemove(CallContext cntx, UserGroupMember entity)
        {
             lock (SyncRoot)
             {
                 _repoRemove(cntx, entity);
             }
        }
        
        /// <summary>
        /// Matches on the composite key only; other fields of the passed entity are not compared.
        /// </summary>
        private void _repoRemove(CallContext cntx, UserGroupMember entity)
        {
            int foundIndex = -1; 

            for (int i = 0; i < DataList.Count; i++)
            {
                if (DataList[i].UserGroupID == entity.UserGroupID && DataList[i].UserID == entity.UserID)
                {
                    foundIndex = i;
                    break;
                }
            }
            
            // A key not in the list is a silent no-op and raises no event.
            if (foundIndex != -1) 
            { 
				// The loader delegates are cleared before removal so the removed record no longer
				// fetches its group and user.
				DataList[foundIndex].AutoLoadUserGroupRef = null;
				DataList[foundIndex].AutoLoadUserRef = null;
                DataList.RemoveAt(foundIndex);
				
				// The event carries the status value 256 and the caller's entity.
				base.RDBContext.OnEntityUpdated(EntitySetType.UserGroupMember, 256, entity);
            
            }
            
            
        }

        #endregion

        #region Query Methods


        /// <summary>
        /// Returns a ShallowCopy of the stored record, or null when the pair is absent.
        /// </summary>
        public override UserGroupMember RepoLookupByKey(CallContext cntx, string _UserGroupID, string _UserID)
        {
             lock (SyncRoot)
             {
                 return DataList.Where(d => d.UserGroupID == _UserGroupID && d.UserID == _UserID)
                            .Select(d => d.ShallowCopy()).SingleOrDefault();
             }

        }

        /// <summary>
        /// A missing key yields null; RepoLoadDependOnsRecurs returns at once on null, so the call
        /// then returns null.
        /// </summary>
        public override UserGroupMember RepoLoadEntityGraphRecurs(CallContext cntx, string _UserGroupID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            var rtnItem = RepoLookupByKey(cntx, _UserGroupID, _UserID);
            RepoLoadDependOnsRecurs(cntx, rtnItem, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, rtnItem, excludedSets, futherDrillSets);
            return  rtnItem;
        }

        /// <summary>
        /// Same filter as RepoLookupByKey but returns a list, which is empty rather than null when
        /// nothing matches.
        /// </summary>
        public override List<UserGroupMember> RepoLookupByNature(CallContext cntx, string _UserGroupID, string _UserID)
        {
             lock (SyncRoot)
             {
                return DataList.Where(d => d.UserGroupID == _UserGroupID && d.UserID == _UserID)
                            .Select(d => d.ShallowCopy()).ToList<UserGroupMember>(); 
             }

        }

				#region upper relationship accessing Methods
                /// <summary>
                /// Reads the group repository's list under this repository's lock and returns a
                /// ShallowCopy, or null for a dangling key.
                /// </summary>
                public override UserGroup LoadUpperUserGroupRef(CallContext cntx, UserGroupMember entity)
				{
                    lock (SyncRoot)
                    {
                        return UserGroupRepo.DataList
                                    .Where(d => d.ID == entity.UserGroupID)
                                    .Select(d => d.ShallowCopy()).SingleOrDefault();             
                    }
				}
       
                public override User LoadUpperUserRef(CallContext cntx, UserGroupMember entity)
				{
                    lock (SyncRoot)
                    {
                        return UserRepo.DataList
                                    .Where(d => d.ID == entity.UserID)
                                    .Select(d => d.ShallowCopy()).SingleOrDefault();             
                    }
				}
       
                #endregion
				
				#region down relationship accessing
				
                
				#endregion 
				
				#region Load Down-Queries Methods
                /// <summary>
                /// Fills UserGroupRef and UserRef if they are null and recurses into each through
                /// its own repository. excludedSets stops the walk from entering a set, and
                /// futherDrillSets names sets whose dependents are loaded too.
                /// </summary>
                public void RepoLoadDependOnsRecurs(CallContext cntx, UserGroupMember entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
                {
                    if (entity == null) return;					
                     
					if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroup))
					{
                         var repo = new UserGroupRepo();
                         if (entity.UserGroupRef == null) entity.UserGroupRef = LoadUpperUserGroupRef(cntx, entity);
                         
                         // GroupDescription is loaded separately and only once;
                         // IsGroupDescriptionLoaded prevents a second fetch on later walks.
                         if (entity.UserGroupRef != null && !entity.UserGroupRef.IsGroupDescriptionLoaded) 
                         {
                             entity.UserGroupRef.GroupDescription = repo.RepoLoadEntityGroupDescription(cntx, entity.UserGroupRef.ID).Item1;
                             entity.UserGroupRef.IsGroupDescriptionLoaded = true;
                         }
						
						// Recursion continues with the same excludedSets, so any set excluded by
						// the caller stays excluded all the way down.
						repo.RepoLoadDependOnsRecurs(cntx, entity.UserGroupRef, excludedSets, futherDrillSets);
						
		                if (futherDrillSets != null)
		                {
							var targetSet = futherDrillSets.Where(d => d.SetType == EntitySetType.UserGroup).SingleOrDefault();
							if (targetSet != null && entity.UserGroupRef != null)
							{
								// A fresh list is built so the caller's array is not modified.
								// Adding UserGroupMember stops the drill from coming back to this
								// set.
								var _exc_sets2 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
								_exc_sets2.Add(EntitySetType.UserGroupMember);
								if (targetSet.RelatedSets != null && targetSet.RelatedSets.Length > 0) _exc_sets2.AddRange(targetSet.RelatedSets);
			                  	repo.RepoLoadDependentsRecurs(cntx, entity.UserGroupRef, _exc_sets2.ToArray(), futherDrillSets); 
			                }
			              }
                   }                      
	                   
                            
                   if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
					{
                         var repo = new UserRepo();
                         // Loads the user only when no reference is present, so a UserRef the
                         // caller already set is kept.
                         if (entity.UserRef == null) entity.UserRef = LoadUpperUserRef(cntx, entity);
						
						repo.RepoLoadDependOnsRecurs(cntx, entity.UserRef, excludedSets, futherDrillSets);
						
		                if (futherDrillSets != null)
		                {
							// SingleOrDefault throws if futherDrillSets lists the User set more
							// than once.
							var targetSet = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
							if (targetSet != null)
							{
								var _exc_sets2 = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
								_exc_sets2.Add(EntitySetType.UserGroupMember);
								if (targetSet.RelatedSets != null && targetSet.RelatedSets.Length > 0) _exc_sets2.AddRange(targetSet.RelatedSets);
			                  	repo.RepoLoadDependentsRecurs(cntx, entity.UserRef, _exc_sets2.ToArray(), futherDrillSets); 
			                }
			              }
                   }                      
	                   
                }

				#endregion
				
				#region Load Up-Queries Methods
				public void RepoLoadDependentsRecurs(CallContext cntx, UserGroupMember entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
				{
				}

				#endregion

        #region Dynamic Query Methods
		#region RepoQueryItemCount
        /// <summary>
        /// With no queryptr the count covers the whole list; otherwise it counts what GenQuery
        /// produces from the list with no starting item.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {

                         lock (SyncRoot)
                         {
				             IEnumerable<UserGroupMember> queryResult = DataList.Select(d => d);
   					         
				             if (queryptr == null) 
				             { 
								 return queryResult.Count();
					         }

                             // The provider must be this repository's QueryProvider; with any
                             // other type the as cast yields null and the next line throws
                             // NullReferenceException.
                             UserGroupMemberRepoBase.QueryProvider p = queryptr.Provider as UserGroupMemberRepoBase.QueryProvider;
  							 // Source is state on the provider, so it is set and used inside the
  							 // lock to keep concurrent queries from swapping each other's input.
  							 p.Source = queryResult;
							
                             bool success;
                             queryResult = p.GenQuery(cntx, null, out success);
                             // A provider that reports failure surfaces as a generic exception
                             // with the message "syntax error".
                             if (success) return queryResult.Count();
			                 else throw new Exception("syntax error");
			              }

        }
		#endregion 
		

		#region RepoQuery
		/// <summary>
		/// Passes shallowCopy false, so callers receive the stored objects themselves and edits to
		/// them change the store.
		/// </summary>
		public override IEnumerable<UserGroupMember> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
                return _Query(cntx, queryptr, maxcount, false);
        }
		
		/// <summary>
		/// Results are materialised with ToList inside the lock, so the list is not enumerated
		/// after the lock is released.
		/// </summary>
		private IEnumerable<UserGroupMember> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            /*
			queryptr is the last point to query. If this argument is null then query will be performed from the start point   
			*/
                    lock (SyncRoot)
                    {
					IEnumerable<UserGroupMember> queryResult = DataList.Select(d => d);
						if (queryptr == null)
						{
							queryResult = DataList.Select(d => shallowCopy ? d.ShallowCopy() : d);
			                // maxcount caps the result to the first items; null means no cap.
			                if (maxcount != null) queryResult = queryResult.Take(maxcount.Value);
							return queryResult.ToList();
						}

                        queryResult = DataList.Select(d => d);
                        UserGroupMemberRepoBase.QueryProvider repo = queryptr.Provider as UserGroupMemberRepoBase.QueryProvider;
		                repo.Source = queryResult;

                        bool success;
	                    queryResult = repo.GenQuery(cntx, null, out success);
                        
                        if (success)
			                {
			                    if (maxcount != null) queryResult = queryResult.Take(maxcount.Value);
		                        return queryResult.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList();
			                }
			            else throw new Exception("syntax error");
                    }
                    
        }

		
		/// <summary>
		/// Passes shallowCopy true, so each returned item is a ShallowCopy of the stored one.
		/// </summary>
		public override IEnumerable<UserGroupMember> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
                     return _Query(cntx, queryptr, maxcount, true);

        }

		#endregion
		
        #region Constraint Query Methods

        public override long RepoConstraintQueryCount(CallContext cntx, UserGroupMemberSetConstraints constraints, SortToken queryptr)
        {
                         lock (SyncRoot)
                         {
                             // A null wrap leaves that key unfiltered; for example,
                             // UserGroupIDWrap with KeyValue "g1" and a null UserIDWrap counts
                             // every member of group g1.
                             IEnumerable<UserGroupMember> queryResult = DataList.Where(d => (constraints.UserGroupIDWrap != null ? d.UserGroupID == constraints.UserGroupIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true));
   					         
				             if (queryptr == null) 
				             { 
								 return queryResult.Count();
					         }

                             UserGroupMemberRepoBase.QueryProvider p = queryptr.Provider as UserGroupMemberRepoBase.QueryProvider;
  							 p.Source = queryResult;
							
                             bool success;
                             queryResult = p.GenQuery(cntx, null, out success);
                             if (success) return queryResult.Count();
			                 else throw new Exception("syntax error");
                         }

        }
                
        /// <summary>
        /// Returns one entry per constraint set that matches at least one record, with FkeysIndex
        /// giving its position in cnstSets. For example, sets matching 2, 0 and 5 records yield {0,
        /// 2} and {2, 5}, so indexes can skip. cnstSets must not be null.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserGroupMemberSetConstraints[] cnstSets, SortToken queryptr)
        {
                         lock (SyncRoot)
                         {
							List<ConstraintsPtr> result = new List<ConstraintsPtr>();
							int cursor = 0; 
							while(cursor < cnstSets.Length)
							{ 

                             var constraints = cnstSets[cursor];
                             IEnumerable<UserGroupMember> queryResult = DataList.Where(d => (constraints.UserGroupIDWrap != null ? d.UserGroupID == constraints.UserGroupIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true));

				             if (queryptr == null) 
							 {
								int fcount = queryResult.Count();
								if ( fcount > 0) result.Add(new ConstraintsPtr() {FkeysIndex = cursor, ItemCount = fcount});
							 }
					         else
							 {
	                             // The same provider is reused for every constraint set, with its
	                             // Source replaced each iteration.
	                             UserGroupMemberRepoBase.QueryProvider p = queryptr.Provider as UserGroupMemberRepoBase.QueryProvider;
  							     p.Source = queryResult;
							
	                             bool success;
	                             queryResult = p.GenQuery(cntx, null, out success);
	                             if (success) 
								 {	
									int fcount = queryResult.Count();
									if ( fcount > 0) result.Add(new ConstraintsPtr() {FkeysIndex = cursor, ItemCount = fcount});
								 }
				                 else throw new Exception("syntax error");
							 }
							 cursor++;
				             
							}
							return result.ToArray();
			              
                         }

        }

        public override IEnumerable<UserGroupMember> RepoConstraintQuery(CallContext cntx, UserGroupMemberSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
                return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }
		
		/// <summary>
		/// Follows _Query, but the constraint filter is applied before GenQuery sees the data.
		/// </summary>
		private IEnumerable<UserGroupMember> _ConstraintQuery(CallContext cntx, UserGroupMemberSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
                    /*
			        queryptr is the last point to query. If this argument is null then query will be performed from the start point   
            		*/
                    lock (SyncRoot)
                    {					
						if (queryptr == null)
						{
							var preResult = DataList.Where(d => (constraints.UserGroupIDWrap != null ? d.UserGroupID == constraints.UserGroupIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)).Select(d => shallowCopy ? d.ShallowCopy() : d);
			                if (maxcount != null) preResult = preResult.Take(maxcount.Value);
							return preResult.ToList();
						}

						var queryResult1 = DataList.Where(d => (constraints.UserGroupIDWrap != null ? d.UserGroupID == constraints.UserGroupIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true));
                        var repo = queryptr.Provider as UserGroupMemberRepoBase.QueryProvider;
		                repo.Source = queryResult1;

                        bool success;
	                    var queryResult2 = repo.GenQuery(cntx, null, out success);
                        if (success)
			                {
								if (maxcount != null) queryResult2 = queryResult2.Take(maxcount.Value);
		                        return queryResult2.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList();
			                }
			            else throw new Exception("syntax error");

                    }
                    
        }

		public override IEnumerable<UserGroupMember> RepoConstraintQueryAll(CallContext cntx, UserGroupMemberSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
                     return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);

        }
		#endregion

        #region Queryless PageNavigation unconstrained
        /// <summary>
        /// queryptr must be non-null here, unlike the count and query methods. pagesize must be
        /// positive, because zero makes the % and / below throw DivideByZeroException.
        /// </summary>
        public override UserGroupMemberPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserGroupMember prevlast, int? maxblocks = null)
        {
                    lock (SyncRoot)
                    {
						var queryResult = DataList.Select(d => d);

                        UserGroupMemberRepoBase.QueryProvider repo = queryptr.Provider as UserGroupMemberRepoBase.QueryProvider;
		                repo.Source = queryResult;

                        bool success;
	                    // prevlast is passed to GenQuery as the point after which this block of
	                    // pages starts.
	                    queryResult = repo.GenQuery(cntx, prevlast, out success);
                        
                        if (!success) throw new Exception("syntax error");

						var totalItems = queryResult.Count();
						
						int result, remainder;
						bool loadIsComplete;
						
						
						// maxblocks caps how many pages are described. For example, with 23 items,
						// pagesize 10 and maxblocks 2, 23 exceeds 20, so 2 full pages are produced
						// and the load is marked incomplete.
						if (maxblocks.HasValue)
						{
							if (totalItems > maxblocks.Value * pagesize)
							{ 
								result = maxblocks.Value;
								remainder = 0;
								loadIsComplete = false;
							}
							else
							{
								// Without a cap, 23 items at pagesize 10 give remainder 3 and 3
								// pages, the last holding 3 items.
								remainder = totalItems % pagesize;
								result = remainder != 0 ? totalItems / pagesize + 1 : totalItems / pagesize;
								loadIsComplete = true;
							}
							
						}							
						else
						{
							remainder = totalItems % pagesize;
							result = remainder != 0 ? totalItems / pagesize + 1 : totalItems / pagesize;
							loadIsComplete = true;
						}
						
						UserGroupMemberPageBlock block = new UserGroupMemberPageBlock();
						block.TotalEntities = totalItems;
						// TotalPages counts every item GenQuery returned, whatever maxblocks is;
						// 23 items at pagesize 10 give 3.
						block.TotalPages = totalItems % pagesize == 0 ? totalItems / pagesize : totalItems / pagesize + 1;
						
						if (result > 0)
						{
							var _pagedKeyItems = new List<UserGroupMember>();
							for (int i = 0; i < result; i++)
							{
								// Only the last page can be short, and only when there is a
								// remainder; under the maxblocks cap remainder is 0, so every page
								// is full.
								var _thisPageSize = i < result - 1 ? pagesize : remainder == 0 ? pagesize : remainder;
								// For the 23-item example, page 1 starts at index 10 and ends at
								// index 19, and page 2 spans indexes 20 to 22.
								var _firstItem = i == 0 ? queryResult.Take(1).Single() : queryResult.Skip(i * pagesize).Take(1).Single(); 
								_pagedKeyItems.Add(_firstItem.ShallowCopy());
								
								var _lastItem = queryResult.Skip(i * pagesize + _thisPageSize - 1).Take(1).Single();
								_pagedKeyItems.Add(_lastItem.ShallowCopy());
							}

							var pageList = new List<UserGroupMemberPage>();
							// _pagedKeyItems holds first and last items in pairs, so each step of
							// 2 builds one page with Index_ i / 2.
							for(int i = 0; i < _pagedKeyItems.Count;  i += 2)
							{
							UserGroupMemberPage _block = new UserGroupMemberPage(0);
							_block.Index_ = i / 2;
							_block.FirstItem = _pagedKeyItems[i];
							_block.LastItem =  _pagedKeyItems[i + 1];
							
							pageList.Add(_block);
							
							}
							
							block.IsLastBlock = loadIsComplete;
							if (maxblocks.HasValue && !block.IsLastBlock) block.IsLastBlock = _pagedKeyItems.Count < maxblocks.Value;
							
							// Only the final page of the final block is flagged IsLastPage.
							if (block.IsLastBlock && pageList.Count > 0) pageList[pageList.Count - 1].IsLastPage = true; 
								
							block.Pages = pageList.ToArray();
							block.BlockCount = pageList.Count;

						}
						else
						{
							block.BlockCount = 0;
							block.IsLastBlock = true;
							// An empty result still returns one blank page, so Pages is never
							// empty.
							block.Pages = new UserGroupMemberPage[]{new UserGroupMemberPage(0)};
							
						}
						
				        return block;
					
                    }
        }
		  
		/// <summary>
		/// Returns at most pagesize items following prevlast in GenQuery order, each as a
		/// ShallowCopy.
		/// </summary>
		public override IEnumerable<UserGroupMember> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserGroupMember prevlast)
        {
                    lock (SyncRoot)
                    {
						var queryResult = DataList.Select(d => d);

                        UserGroupMemberRepoBase.QueryProvider repo = queryptr.Provider as UserGroupMemberRepoBase.QueryProvider;
		                repo.Source = queryResult;

                        bool success;
	                    queryResult = repo.GenQuery(cntx, prevlast, out success);
                        
                        if (!success) throw new Exception("syntax error");

						var totalItems = queryResult.Count();
						
						// The branch is equivalent to Take(pagesize); when fewer items remain, all
						// of them are returned.
						var pageItems = totalItems > pagesize ? queryResult.Select(d => d).Take(pagesize).ToList() : queryResult.ToList();
						var result = pageItems.Select(d => d.ShallowCopy());
						
				        return result;
					
                    }

        }
		
        #endregion

        #endregion

        #endregion


    }
    
    
}
