using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    /// <summary>
    /// In-memory repository for EventCalendarShareCircle items. An item is keyed by the pair
    /// (AssocTypeID, EventID), and all reads and writes of DataList go through SyncRoot.
    /// </summary>
    public  class EventCalendarShareCircleRepo : EventCalendarShareCircleRepoBase
    {
        /// <summary>
        /// Shared by every instance of the repository. It stays null until DataList is first read.
        /// </summary>
        internal static List<EventCalendarShareCircle> _dataList = null;

        /// <summary>
        /// Setting Static DataList
        /// </summary>
		internal static List<EventCalendarShareCircle> DataList
		{
			// Creates the list on first access, so callers never see null. This is not locked, so
			// the first access should happen under SyncRoot or before any concurrent use.
			get { return _dataList??(_dataList=new List<EventCalendarShareCircle>()); } 
		}
        
        /// <summary>
        /// Setting relational links
        /// </summary>
        internal static void InitRelationship()
        {
            // If DataList was never read there are no items to link, so this returns without
            // creating the list.
            if(_dataList==null) return;

            foreach (EventCalendarShareCircle tempItem in _dataList.Select(d=>d))
            {
                // Copies the key into a local so each lambda looks up its own item's EventID, not
                // a value shared across loop passes.
                string _EventID =  tempItem.EventID;
                // Resolved lazily on each call against EventCalendarRepo.DataList, so it reflects
                // that list at call time. SingleOrDefault throws if two calendars share an ID.
                tempItem.AutoLoadEventCalendarRef=() => EventCalendarRepo.DataList.Where(d=>d.ID == _EventID).SingleOrDefault();
                Int32 _AssocTypeID =  tempItem.AssocTypeID;
                tempItem.AutoLoadUserAssociationTypeRef=() => UserAssociationTypeRepo.DataList.Where(d=>d.ID == _AssocTypeID).SingleOrDefault();
                // Clears the cached distinct string so it is rebuilt from the current state.
                tempItem.DistinctString=null;
            }
        }
        
        

        /// <summary>
        /// Reset relational links
        /// </summary>
        internal static void ResetRelationship()
        {
            // Returns without creating the list when nothing was ever stored.
            if(_dataList==null) return;

            // Clears both the loaded references and the lazy loaders, so items stop pointing into
            // the other repositories' lists.
            foreach (EventCalendarShareCircle tempItem in _dataList.Select(d=>d))
            {
                tempItem.DistinctString=null;

                tempItem.EventCalendarRef=null;
                tempItem.AutoLoadEventCalendarRef=null;
                tempItem.DistinctString=null;

                tempItem.UserAssociationTypeRef=null;
                tempItem.AutoLoadUserAssociationTypeRef=null;
            }
        }

        /// <summary>
        /// Not used
        /// </summary>
		/// <param name="membname"></param>
		/// <param name="psetid"></param>
		/// <returns></returns>
		public override string NextJoin(string membname, string psetid)
		{
		    return null;
		}

        /// <summary>
        /// Test if the storage exist to persist the repository
        /// </summary>
		/// <param name="cntx">The call context</param>
		/// <returns></returns>
		public override bool RepoDoesExist(CallContext cntx)
		{
			return true;
		}

        /// <summary>
        /// One lock guards every read and write of DataList within this class. Add and update read
        /// then write, so both steps must happen under the same lock.
        /// </summary>
        private static object SyncRoot = new object();

		/// <summary>
		/// Add or update a entity instance, allow one to one hierachical relation of persistence
		/// </summary>
		/// <param name="cntx">The call context</param>
        /// <param name="entity"></param>
		/// <returns></returns>
		public override EventCalendarShareCircleUpdateResult RepoAddOrUpdate(CallContext cntx, EventCalendarShareCircle entity)
		{
		    lock(SyncRoot)
                return _repoAddOrUpdate(cntx,entity);
		}

        /// <summary>
        /// Moves StartDate to UTC and truncates it to whole milliseconds. Item keys do not include
        /// StartDate, so this changes only the stored value.
        /// </summary>
        public static void NormalizeDateTime(EventCalendarShareCircle entity)
        {            
            if (entity.StartDate.HasValue)
            {
                DateTime dtl = entity.StartDate.Value;
                // Unspecified and Local values are both converted as if local time; values already
                // in UTC are left unchanged.
                if (dtl.Kind != DateTimeKind.Utc) dtl = dtl.ToUniversalTime();
                // The format keeps three fractional digits. For example, a time of 10:15:30 plus
                // 1234567 ticks prints as 10:15:30.123, dropping the last 4567 ticks.
                string dtstr = dtl.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture); //PostgreSQL 'timestamp' does not support non-zero time zone
                // The added "+00:00" makes the parse read the text as UTC. ToUniversalTime then
                // returns a value with Kind Utc, so the stored value always has Kind Utc.
                entity.StartDate = DateTime.Parse((dtstr) + "+00:00").ToUniversalTime(); //to remove 'Kind' information then set back to universal ISO
            }
        }

		/// <summary>
		/// Order matters here. Changed parents are saved first, then the foreign keys are checked,
		/// then values are normalized, and only then is the key looked up. The key must reflect any
		/// IDs the parents received before the lookup.
		/// </summary>
		private EventCalendarShareCircleUpdateResult _repoAddOrUpdate(CallContext cntx, EventCalendarShareCircle entity)
		{
		    // UpdatedItem is the caller's entity itself. OpStatus bits are OR-ed in as the steps
		    // run.
		    var _result = new EventCalendarShareCircleUpdateResult(){UpdatedItem = entity};

		    // Saves the referenced calendar only when it is new or changed. An unchanged,
		    // persisted reference is left alone.
		    if (entity.EventCalendarRef != null && (entity.EventCalendarRef.IsEntityChanged || ! entity.EventCalendarRef.IsPersisted))
            {
                var repo_EventCalendarRef = RDBContext.CreateEventCalendarRepo();
                var _uret_EventCalendarRef = repo_EventCalendarRef.RepoAddOrUpdate(cntx, entity.EventCalendarRef);
                // A conflict or a missing result from the parent stops the whole save, and this
                // entity is reported as the conflict item.
                if (_uret_EventCalendarRef.ConflictItem != null || _uret_EventCalendarRef.UpdatedItem == null)
                {
                    _result.OpStatus |= EOpStatus.FAILED_RELATED_CONFLICTED;
                    _result.ConflictItem = entity;
                    return _result;
                }

                // Any of these failure bits on the parent also aborts the save. The parent's own
                // status is passed back in RelatedOpStatus.
                if ((_uret_EventCalendarRef.OpStatus & EOpStatus.NOT_OVERRIDE) != 0 || (_uret_EventCalendarRef.OpStatus & EOpStatus.INVALIDATED) != 0 || (_uret_EventCalendarRef.OpStatus & EOpStatus.FAILED_RELATED_CONFLICTED) != 0 || (_uret_EventCalendarRef.OpStatus & EOpStatus.FAILED_RELATED) != 0)
                {
                    _result.OpStatus |= EOpStatus.FAILED_RELATED_CONFLICTED;
                    _result.RelatedOpStatus = _uret_EventCalendarRef.OpStatus;
                    return _result;
                }

                // The parent may have been given a new ID when it was saved. Copying that ID here
                // keeps the foreign key and the lookup below pointing at it.
                if(entity.EventID != _uret_EventCalendarRef.UpdatedItem.ID)
                {
                    entity.EventID =  _uret_EventCalendarRef.UpdatedItem.ID;
                    // CASCADE_INSERT is set only when the key changed because the parent was newly
                    // added.
                    if((_uret_EventCalendarRef.OpStatus & EOpStatus.ADDED) != 0)
                        _result.OpStatus |= EOpStatus.CASCADE_INSERT;
                }
            }
		    // The same cascade as for the calendar, applied to the association type.
		    if (entity.UserAssociationTypeRef != null && (entity.UserAssociationTypeRef.IsEntityChanged || ! entity.UserAssociationTypeRef.IsPersisted))
            {
                var repo_UserAssociationTypeRef = RDBContext.CreateUserAssociationTypeRepo();
                var _uret_UserAssociationTypeRef = repo_UserAssociationTypeRef.RepoAddOrUpdate(cntx, entity.UserAssociationTypeRef);
                if (_uret_UserAssociationTypeRef.ConflictItem != null || _uret_UserAssociationTypeRef.UpdatedItem == null)
                {
                    _result.OpStatus |= EOpStatus.FAILED_RELATED_CONFLICTED;
                    _result.ConflictItem = entity;
                    return _result;
                }

                if ((_uret_UserAssociationTypeRef.OpStatus & EOpStatus.NOT_OVERRIDE) != 0 || (_uret_UserAssociationTypeRef.OpStatus & EOpStatus.INVALIDATED) != 0 || (_uret_UserAssociationTypeRef.OpStatus & EOpStatus.FAILED_RELATED_CONFLICTED) != 0 || (_uret_UserAssociationTypeRef.OpStatus & EOpStatus.FAILED_RELATED) != 0)
                {
                    _result.OpStatus |= EOpStatus.FAILED_RELATED_CONFLICTED;
                    _result.RelatedOpStatus = _uret_UserAssociationTypeRef.OpStatus;
                    return _result;
                }

                // Keeps AssocTypeID in step with the ID the saved association type ended up with.
                if(entity.AssocTypeID != _uret_UserAssociationTypeRef.UpdatedItem.ID)
                {
                    entity.AssocTypeID =  _uret_UserAssociationTypeRef.UpdatedItem.ID;
                    if((_uret_UserAssociationTypeRef.OpStatus & EOpStatus.ADDED) != 0)
                        _result.OpStatus |= EOpStatus.CASCADE_INSERT;
                }
            }
            //--------------- Foreign key referencial validations ---------------
            if (EventCalendarRepo.DataList.Where(d => d.ID == entity.EventID).SingleOrDefault() == null)
            {
                // With IgnoreInvalideItems set, an invalid item is reported instead of raising an
                // exception.
                if (cntx.IgnoreInvalideItems)
                {
                    _result.OpStatus |= EOpStatus.INVALIDATED;
                    return _result;
                }
                throw new Exception("Foreign key invalid!");
            }
	        //---------------
            if (UserAssociationTypeRepo.DataList.Where(d => d.ID == entity.AssocTypeID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    _result.OpStatus |= EOpStatus.INVALIDATED;
                    return _result;
                }
                throw new Exception("Foreign key invalid!");
            }

            //--------------- Normalize values --------------------
            NormalizeDateTime(entity);
            // Runs before the key lookup, so normalized values are what get stored or merged.
            entity.NormalizeValues();
            //-----------------------------------------------------
            
            //---------------
            var pocoInDB = DataList.Where(d => d.AssocTypeID == entity.AssocTypeID&&d.EventID == entity.EventID).SingleOrDefault();
	        
            // Insert path. An item with this key is not yet stored.
            if (pocoInDB == null) //Not existed in DataList yet
            {
                // Gives an item with no EventID a new GUID string, so the stored key is never
                // empty.
                if(String.IsNullOrEmpty(entity.EventID)) entity.EventID = Guid.NewGuid().ToString();
                //----------------------------------
                pocoInDB =  entity.ShallowCopy(false,false);
                // Only the insert path adds to DataList, so the key stays unique.
                DataList.Add(pocoInDB);
                
                // The key values are captured at insert time so the loaders resolve this item's
                // own parents.
                string _EventID =  entity.EventID;
                pocoInDB.AutoLoadEventCalendarRef=() => EventCalendarRepo.DataList.Where(d=>d.ID == _EventID).SingleOrDefault();
                Int32 _AssocTypeID =  entity.AssocTypeID;
                pocoInDB.AutoLoadUserAssociationTypeRef=() => UserAssociationTypeRepo.DataList.Where(d=>d.ID == _AssocTypeID).SingleOrDefault();
                // Marks the stored item as persisted and unchanged, matching what this repository
                // holds.
                pocoInDB.IsPersisted=true;
                pocoInDB.IsEntityChanged=false;
                pocoInDB.DistinctString=null;
                

                _result.OpStatus |= EOpStatus.INSERTED;//To caller inform of the operation state
                // Listeners receive the caller's entity, not the stored copy.
                RDBContext.OnEntityUpdated(EntitySetType.EventCalendarShareCircle, _result.OpStatus, entity);
            //-------------------- Insert end -------------------------------
	        }
            else //Existed in DataList already
            {
                // True when either mutable field, ShareDuration or StartDate, has been modified on
                // the incoming entity.
                Boolean craQuote = (entity.IsShareDurationModified || entity.IsStartDateModified);
                // Updating an existing key is allowed if the entity was loaded from the store, if
                // the context allows overriding, or if nothing mutable changed. A new, modified
                // entity that collides with a stored key is rejected.
                if (entity.IsPersisted || cntx.OverrideExisting || !craQuote)
                {
            //----------------- Update ------------------------------
                    for (Int32 idx = 0; idx < DataList.Count; idx++)
                    {
                        // Finds the stored item again by key. It is the same item as pocoInDB.
                        if (DataList[idx].AssocTypeID == entity.AssocTypeID && DataList[idx].EventID == entity.EventID)//Location found
                        {
                            // Merges the changes into the stored item only when a mutable field
                            // changed, then clears that item's modified flags.
                            if (craQuote)
							{
								EventCalendarShareCircle.MergeChanges(entity,pocoInDB);
								pocoInDB.IsShareDurationModified=false;
								pocoInDB.IsStartDateModified=false;
								_result.OpStatus |= EOpStatus.PARTIAL_UPDATED;
								RDBContext.OnEntityUpdated(EntitySetType.EventCalendarShareCircle, _result.OpStatus, entity);
							}
							else if((_result.OpStatus & EOpStatus.UPDATED) == 0)
                                _result.OpStatus |= EOpStatus.NOCHANGE; //No change from digest 
                            break;
                        }
                    }
            //----------------- Update End --------------------------
            	}
                else
                {
                    // A rejected override either sets NOT_OVERRIDE or throws, depending on
                    // IgnoreInvalideItems.
                    if (cntx.IgnoreInvalideItems)
                        _result.OpStatus |= EOpStatus.NOT_OVERRIDE;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
	        }
	        
            // These flags are reset on the caller's entity on every path that reaches this point,
            // including the NOCHANGE and NOT_OVERRIDE paths.
            entity.IsPersisted=true;
            entity.IsEntityChanged=false;
            entity.DistinctString=null;
            entity.IsShareDurationModified=false;
            entity.IsStartDateModified=false;

         	return _result;
		}

		public override void RepoRemove(CallContext cntx, EventCalendarShareCircle entity)
		{
            lock(SyncRoot)
		        _repoRemove(cntx,entity);
		}

		/// <summary>
		/// Matches by key only, so other fields of the passed entity are not compared. Removing a
		/// key that is not stored does nothing and raises no event.
		/// </summary>
		private void _repoRemove(CallContext cntx, EventCalendarShareCircle entity)
		{
			Int32 dataIdx = -1;
            for (Int32 idx = 0; idx < DataList.Count; idx++)
            {
                if (DataList[idx].AssocTypeID == entity.AssocTypeID && DataList[idx].EventID == entity.EventID)//Location found
				{
				    dataIdx = idx;
                    break;
				}
            }
			if(dataIdx != -1)
			{
                // Clears the loaders before removal so the removed item no longer reaches into the
                // other lists.
                DataList[dataIdx].AutoLoadEventCalendarRef=null;
                DataList[dataIdx].AutoLoadUserAssociationTypeRef=null;
			    DataList.RemoveAt(dataIdx);

                // The event carries the caller's entity, not the removed stored item.
                RDBContext.OnEntityUpdated(EntitySetType.EventCalendarShareCircle, EOpStatus.DELETED, entity);//To caller inform of the operation state
			}
		}
        
        /// <summary>
		/// Return a entity that key is consistent with the specified key in repository (without referential link)
		/// </summary>
		/// <param name="cntx">The call context</param>
	 	/// <param name="_AssocTypeID"></param>
		/// <param name="_EventID"></param>
		/// <returns></returns>
		public override EventCalendarShareCircle RepoLookupByKey(CallContext cntx, Int32 _AssocTypeID, String _EventID)
		{
		    // Returns a copy, or null when the key is absent. Loaders are not attached to the
		    // copy.
		    lock(SyncRoot)
			    return DataList.Where(d => d.AssocTypeID == _AssocTypeID&&d.EventID == _EventID).Select(d=>d.ShallowCopy(false,false)).SingleOrDefault();
		}

        /// <summary>
		/// Return a entity that key is consistent with the specified id in repository, all dependOns and dependents relatives are loaded recursively
		/// </summary>
		/// <param name="cntx">The call context</param>
		 	/// <param name="_AssocTypeID"></param>
		/// <param name="_EventID"></param>
		/// <param name="excludedSets">To prevent further drilling to the specified sets, set null if no exclusion required</param>
		/// <param name="futherDrillSets">To specify further sets to drill down, set null if no exclusion required</param>
		/// <returns></returns>
 		public override EventCalendarShareCircle RepoLoadEntityGraphRecurs(CallContext cntx, Int32 _AssocTypeID, String _EventID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
		    // The lookup returns a copy, so the graph is built on that copy, not on the stored
		    // item.
		    var entity = RepoLookupByKey(cntx, _AssocTypeID, _EventID);
			// A null entity passes through, and the method returns null.
			RepoLoadDependOnsRecurs(cntx,entity,excludedSets,futherDrillSets);
            RepoLoadDependentsRecurs(cntx,entity,excludedSets,futherDrillSets);
            return entity; //return the copied entity
		}

        
        /// <summary>
		/// Return a list of entites that key is consistent with the specified key in repository (without referential link)
		/// </summary>
		/// <param name="cntx">The call context</param>
	 	/// <param name="_AssocTypeID"></param>
		/// <param name="_EventID"></param>
		/// <returns></returns>
		public override List<EventCalendarShareCircle> RepoLookupByNature(CallContext cntx, Int32 _AssocTypeID, String _EventID)
		{
		    lock(SyncRoot)
			    // Returns copies
				return DataList.Where(d => d.AssocTypeID == _AssocTypeID&&d.EventID == _EventID).Select(d=>d.ShallowCopy(false,false)).ToList();
		}
        
        /// <summary> /// Loading the UpperEventCalendarRef associate to repository entity //
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="entity"></param>
        /// <returns>The associated entity</returns>
		public override EventCalendar LoadUpperEventCalendarRef(CallContext cntx, EventCalendarShareCircle entity)
		{
		    // Looks up by EventID and returns a copy of the calendar, or null if none matches.
		    lock(SyncRoot)
                return EventCalendarRepo.DataList.Where(d => d.ID == entity.EventID).Select(d=>d.ShallowCopy(false,false)).SingleOrDefault();
		}
        /// <summary> /// Loading the UpperUserAssociationTypeRef associate to repository entity //
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="entity"></param>
        /// <returns>The associated entity</returns>
		public override UserAssociationType LoadUpperUserAssociationTypeRef(CallContext cntx, EventCalendarShareCircle entity)
		{
		    lock(SyncRoot)
                return UserAssociationTypeRepo.DataList.Where(d => d.ID == entity.AssocTypeID).Select(d=>d.ShallowCopy(false,false)).SingleOrDefault();
		}

        /// <summary>
		/// Loading the one-one relatives of a list of entity recursively for depend-on relatives
		/// </summary>
		/// <param name="cntx">The call context</param>
 		/// <param name="entity">The entity</param>
		/// <param name="excludedSets">To prevent further drilling to the specified sets, set null if no exclusion required</param>
		/// <param name="futherDrillSets">To specify further sets to drill down, set null if no exclusion required</param>
		/// <returns></returns>
        public void RepoLoadDependOnsRecurs(CallContext cntx, EventCalendarShareCircle entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null) return;
            
            // A null excludedSets means nothing is excluded.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.EventCalendar))
            {
                var repo = new EventCalendarRepo();
                
				// Loads the calendar only if the entity does not already hold one.
				if(entity.EventCalendarRef == null)
					entity.EventCalendarRef = LoadUpperEventCalendarRef(cntx, entity);
				// The description is loaded separately and only once, guarded by
				// IsDescriptionLoaded.
				if (!entity.EventCalendarRef.IsDescriptionLoaded)
				{
					entity.EventCalendarRef.Description = repo.RepoLoadEntityDescription(cntx, entity.EventCalendarRef.ID).Item1;
					entity.EventCalendarRef.IsDescriptionLoaded = true;
				}
                
                repo.RepoLoadDependOnsRecurs(cntx, entity.EventCalendarRef, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {
                    var relatives = futherDrillSets.Where(d => d.SetType == EntitySetType.EventCalendar).SingleOrDefault();
                    if (relatives != null)
                    {
                        // Adds this set to the exclusion list so that loading the calendar's
                        // dependents does not drill back into share circles.
                        var exclusion = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        exclusion.Add(EntitySetType.EventCalendarShareCircle);
                        if(relatives.RelatedSets!=null && relatives.RelatedSets.Length>0)
                            exclusion.AddRange(relatives.RelatedSets);
    					repo.RepoLoadDependentsRecurs(cntx,entity.EventCalendarRef,exclusion.ToArray(), futherDrillSets);
                    }
                }
            }
            
            // Same loading for the association type. No description step is needed here.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserAssociationType))
            {
                var repo = new UserAssociationTypeRepo();
                
				if(entity.UserAssociationTypeRef == null)
					entity.UserAssociationTypeRef = LoadUpperUserAssociationTypeRef(cntx, entity);
                
                repo.RepoLoadDependOnsRecurs(cntx, entity.UserAssociationTypeRef, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {
                    var relatives = futherDrillSets.Where(d => d.SetType == EntitySetType.UserAssociationType).SingleOrDefault();
                    if (relatives != null)
                    {
                        var exclusion = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        // Again excludes this set to stop the recursion from coming back to share
                        // circles.
                        exclusion.Add(EntitySetType.EventCalendarShareCircle);
                        if(relatives.RelatedSets!=null && relatives.RelatedSets.Length>0)
                            exclusion.AddRange(relatives.RelatedSets);
    					repo.RepoLoadDependentsRecurs(cntx,entity.UserAssociationTypeRef,exclusion.ToArray(), futherDrillSets);
                    }
                }
            }
        }

        /// <summary>
		/// Loading the one-many relatives of a list of entity recursively for depend-on relatives
		/// </summary>
		/// <param name="cntx">The call context</param>
 		/// <param name="entity">The entity</param>
		/// <param name="excludedSets">To prevent further drilling to the specified sets, set null if no exclusion required</param>
		/// <param name="futherDrillSets">To specify further sets to drill down, set null if no exclusion required</param>
		/// <returns></returns>
        public void RepoLoadDependentsRecurs(CallContext cntx, EventCalendarShareCircle entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
        }
        
        /// <summary>
        /// Retrieve the number of items in the repository in according to the query object
        /// </summary>
        /// <param name="cntx">The call context</param>
		/// <param name="queryptr">The query token</param>
		/// <returns></returns>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            IEnumerable<EventCalendarShareCircle> result_nonEnum;
		    lock(SyncRoot)
            {
			    result_nonEnum = DataList.Select(d=>d);
			    // With no query, the count is the total number of stored items.
			    if(queryptr == null)
			        return result_nonEnum.Count();
			
			    var queryProvider = queryptr.Provider as QueryProvider;
			    // The provider takes the current items as its source, then builds the filtered
			    // sequence. A bad query throws instead of returning a count.
			    queryProvider.Source = result_nonEnum;
                Boolean syntax_ok;
                result_nonEnum = queryProvider.GenQuery(cntx,null,out syntax_ok);
           
                if(syntax_ok)                
                    return result_nonEnum.Count();
                throw new Exception("syntax error");
            }
        }
        
		/// <summary>
		/// Query and return a list of entity, after applying the query object and optionally limited within the specified maximum count.
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="queryptr">The query token</param>
		/// <param name="maxcount">The maximum count of return, null indicates unlimited, the default is null.</param>
		/// <returns></returns>
		public override IEnumerable<EventCalendarShareCircle> RepoQuery(CallContext cntx, SortToken queryptr, Int32? maxcount= null)
		{
		    return _Query(cntx,queryptr,maxcount,false);
		}

        /// <summary>
		/// Query and return a list of entity, after applying the query object and optionally limited within the specified maximum count.
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="queryptr">The query token</param>
		/// <param name="maxcount">The maximum count of return, null indicates unlimited, the default is null.</param>
		/// <returns></returns>
        private IEnumerable<EventCalendarShareCircle> _Query(CallContext cntx, SortToken queryptr, Int32? maxcount=null, Boolean shallowCopy=true)
        {
            IEnumerable<EventCalendarShareCircle> result_nonEnum;
		    lock(SyncRoot)
            {
			    if(queryptr == null)
                {
                    // With no query, maxcount simply keeps the first items in list order.
                    result_nonEnum = DataList.Select(d=>shallowCopy?d.ShallowCopy(false,false):d);
                    if (maxcount != null) result_nonEnum = result_nonEnum.Take(maxcount.Value);
                    return result_nonEnum.ToList();
                }

			    result_nonEnum = DataList.Select(d=>d);
			    // The provider runs against the live items. Copies, if requested, are made only
			    // after filtering and Take.
			    var queryProvider = queryptr.Provider as QueryProvider;
			    queryProvider.Source = result_nonEnum;
		        Boolean syntax_ok;
                result_nonEnum = queryProvider.GenQuery(cntx,null,out syntax_ok);
           
                if(syntax_ok)
                {
                    if (maxcount != null) result_nonEnum = result_nonEnum.Take(maxcount.Value);
                    return result_nonEnum.Select(d=>shallowCopy?d.ShallowCopy(false,false):d).ToList();
                }
                throw new Exception("syntax error");
            }
        }

 		/// <summary>
		/// Query and return a list of entity with deep copy of referential objects, after applying the query object and optionally limited within the specified maximum count.
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="queryptr">The query token</param>
		/// <param name="maxcount">The maximum count of return, null indicates unlimited, the default is null.</param>
		/// <returns></returns>
		public override IEnumerable<EventCalendarShareCircle> RepoQueryAll(CallContext cntx, SortToken queryptr, Int32? maxcount=null)
		{
		    return _Query(cntx,queryptr,maxcount,true);
		}

        /// <summary>
        /// Test existence
        /// </summary>
        /// <param name="cntx">The call context</param>
		/// <param name="constraints"></param>
		/// <param name="queryptr">The the query token, null indicate no query.</param>
		/// <returns></returns>
        public override long RepoConstraintQueryCount(CallContext cntx, EventCalendarShareCircleSetConstraints constraints, SortToken queryptr)
        {
            IEnumerable<EventCalendarShareCircle> result_nonEnum;
		    lock(SyncRoot)
            {
			    // A null wrap means that key is not filtered. With both wraps null, every item
			    // matches.
			    result_nonEnum = DataList.Where(d =>(constraints.AssocTypeIDWrap != null?(d.AssocTypeID==constraints.AssocTypeIDWrap.KeyValue):true)&&(constraints.EventIDWrap != null?(d.EventID==constraints.EventIDWrap.KeyValue):true));

                if (queryptr == null)
                    return result_nonEnum.Count(); //No query applied, return the overall count instead

                var queryProvider = queryptr.Provider as QueryProvider;
                queryProvider.Source = result_nonEnum;
                Boolean syntax_ok;
                result_nonEnum = queryProvider.GenQuery(cntx,null,out syntax_ok);
           
                if(syntax_ok)                
                    return result_nonEnum.Count();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Constraints queries with in a constraints set and return the match counts on the queryScope. The query object and maximun count will apply on this method
        /// </summary>
        /// <param name="cntx">The call context</param>
        /// <param name="cnstSets">The constraints sets to test constaints</param>
        /// <param name="queryptr">The the query, null means no limitation.</param>
        /// <returns>The match count of each constraints set</returns>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, EventCalendarShareCircleSetConstraints[] cnstSets, SortToken queryptr)
        {
            IEnumerable<EventCalendarShareCircle> result_nonEnum;
		    lock(SyncRoot)
            {
                var result_Matched = new List<ConstraintsPtr>();
                // Each constraint set is filtered and counted on its own.
                for(Int32 fi= 0; fi < cnstSets.Length; fi++)
                {    
                    var constraints = cnstSets[fi];
                    result_nonEnum = DataList.Where(d =>(constraints.AssocTypeIDWrap != null?(d.AssocTypeID==constraints.AssocTypeIDWrap.KeyValue):true)&&(constraints.EventIDWrap != null?(d.EventID==constraints.EventIDWrap.KeyValue):true));
                    if (queryptr == null)
                    {
                        var matchCount = result_nonEnum.Count();
                        // Only sets with at least one match are listed. FkeysIndex is the position
                        // in cnstSets, so callers can map each count back to its set.
                        if (matchCount > 0)
                            result_Matched.Add(new ConstraintsPtr{FkeysIndex=fi, ItemCount=matchCount});
                    }
                    else
                    {
                        var queryProvider = queryptr.Provider as QueryProvider;
                        queryProvider.Source = result_nonEnum;
                        Boolean syntax_ok;
                        result_nonEnum = queryProvider.GenQuery(cntx, null, out syntax_ok);

                        if (syntax_ok)
                        {
                            var matchCount = result_nonEnum.Count();
                            if (matchCount > 0)
                                result_Matched.Add(new ConstraintsPtr{FkeysIndex=fi, ItemCount=matchCount});
                        }
                        else
                            throw new Exception("syntax error");
                    }
                }
                return result_Matched.ToArray();
            }
        }

        /// <summary>
        /// Constraints queries with in a constraints set and return the query results with no deep copy for referential objects. The query object and maximun count will apply on this method
        /// </summary>
        /// <param name="cntx">The call context</param>
        /// <param name="constraints">The constraints set to test constaints</param>
        /// <param name="queryptr">The the query, null means no limitation.</param>
		/// <param name="maxcount">The maximum count of return, null indicates unlimited, the default is null.</param>
        /// <returns>The query results</returns>
        public override IEnumerable<EventCalendarShareCircle> RepoConstraintQuery(CallContext cntx, EventCalendarShareCircleSetConstraints constraints, SortToken queryptr, Int32? maxcount= null)
        {
		    return _ConstraintQuery(cntx,constraints,queryptr,maxcount,false);
        }

        /// <summary>
        /// Constraints queries with in a constraints set and return the query results with no deep copy for referential objects. The query object and maximun count will apply on this method
        /// </summary>
        /// <param name="cntx">The call context</param>
        /// <param name="constraints">The constraints set to test constaints</param>
        /// <param name="queryptr">The the query, null means no limitation.</param>
		/// <param name="maxcount">The maximum count of return, null indicates unlimited, the default is null.</param>
        /// <returns>The query results</returns>
        private IEnumerable<EventCalendarShareCircle> _ConstraintQuery(CallContext cntx, EventCalendarShareCircleSetConstraints constraints, SortToken queryptr, Int32? maxcount=null, Boolean shallowCopy=true)
        {
            IEnumerable<EventCalendarShareCircle> result_nonEnum;
		    lock(SyncRoot)
            {
            if (queryptr == null)
            {
                // Filters by the constraint keys, then copies when requested, then applies
                // maxcount.
                result_nonEnum = DataList.Where(d =>(constraints.AssocTypeIDWrap != null?(d.AssocTypeID==constraints.AssocTypeIDWrap.KeyValue):true)&&(constraints.EventIDWrap != null?(d.EventID==constraints.EventIDWrap.KeyValue):true)).Select(d=>shallowCopy? d.ShallowCopy(false,false):d);
                if(maxcount != null) result_nonEnum = result_nonEnum.Take(maxcount.Value);
                return result_nonEnum.ToList();
            }
                
            // The constraint filter runs first, and the query is applied on top of it.
            result_nonEnum = DataList.Where(d =>(constraints.AssocTypeIDWrap != null?(d.AssocTypeID==constraints.AssocTypeIDWrap.KeyValue):true)&&(constraints.EventIDWrap != null?(d.EventID==constraints.EventIDWrap.KeyValue):true));
            
			var queryProvider = queryptr.Provider as QueryProvider;
			queryProvider.Source = result_nonEnum;
		    Boolean syntax_ok;
            result_nonEnum = queryProvider.GenQuery(cntx,null,out syntax_ok);
           
            if(syntax_ok)
            {
                if (maxcount != null) result_nonEnum = result_nonEnum.Take(maxcount.Value);
                return result_nonEnum.Select(d=>shallowCopy? d.ShallowCopy(false,false):d).ToList();
            }
            throw new Exception("syntax error");                
            }
        }
        
        /// <summary>
        /// Constraints queries with in a constraints set and return the query results with deep copy for referential objects. The query object and maximun count will apply on this method
        /// </summary>
        /// <param name="cntx">The call context</param>
        /// <param name="constraints">The constraints set to test constaints</param>
        /// <param name="queryptr">The the query, null means no limitation.</param>
		/// <param name="maxcount">The maximum count of return, null indicates unlimited, the default is null.</param>
        /// <returns>The query results</returns>
        public override IEnumerable<EventCalendarShareCircle> RepoConstraintQueryAll(CallContext cntx, EventCalendarShareCircleSetConstraints constraints, SortToken queryptr, Int32? maxcount=null)
        {
            return _ConstraintQuery(cntx,constraints,queryptr,maxcount,true);
        }
		
		/// <summary>
		/// To get pagination blocks from the query by using the specified pagination size
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="pagesize">The pagination size</param>
		/// <param name="queryptr">The the query, null means no limitation</param>
		/// <param name="maxblocks">The maximum number of blocks to return. 0 indicate nothing to return, null indicate no limits. Default is null</param>
		/// <param name="prevlast">A entity of which index is less than the required blocks's first entity</param>
		/// <returns>A pagination block</returns>
		public override EventCalendarShareCirclePageBlock RepoGetPageBlocks(CallContext cntx, Int32 pagesize, SortToken queryptr, EventCalendarShareCircle prevlast, Int32? maxblocks=null)
		{
            IEnumerable<EventCalendarShareCircle> result_nonEnum;
		    lock(SyncRoot)
            {
			    // Unlike the other queries, this takes no null-query path, so a SortToken is
			    // required.
			    result_nonEnum = DataList.Select(d=>d);
                
    			var queryProvider = queryptr.Provider as QueryProvider;
    			queryProvider.Source = result_nonEnum;
    		    Boolean syntax_ok;
                // prevlast is passed to the provider so the block starts after that item.
                result_nonEnum = queryProvider.GenQuery(cntx,prevlast,out syntax_ok);
               
                if(!syntax_ok)
                    throw new Exception("syntax error");
                    
                // Example: with 23 matches and pagesize 10, pages is 3, the remainder, and
                // total_pages is 3. Pages cover items 0-9, 10-19 and 20-22.
                var totalc = result_nonEnum.Count();
                Int32 total_pages, pages;
                Boolean is_last_block;
                // With maxblocks 2 and the same 23 matches, 23 > 2*10, so only 2 full pages are
                // built and the block is not the last one.
                if (maxblocks != null)
                {
                    if (totalc > maxblocks.Value * pagesize)
                    {
                        total_pages = maxblocks.Value;
                         // A pages value of 0 makes the final built page full size.
                         pages = 0;
                         is_last_block = false;
                     }
                    else
                    {
                        pages = totalc % pagesize;
                        total_pages = pages != 0 ? (totalc / pagesize) + 1 : (totalc / pagesize);
                        is_last_block = true;
                    }
                }
                else
                {
                    pages = totalc % pagesize;
                    total_pages = pages != 0 ? (totalc / pagesize) + 1 : (totalc / pagesize);
                    is_last_block = true;
                }
            
                var result = new EventCalendarShareCirclePageBlock();
                result.TotalEntities = totalc;
                // TotalPages counts all pages after prevlast, ignoring maxblocks. For 23 matches
                // and pagesize 10 it is 3.
                result.TotalPages = totalc % pagesize == 0 ? totalc / pagesize : (totalc / pagesize) + 1;
                if (total_pages > 0)
                {
                    var fl = new List<EventCalendarShareCircle>();
                    var currentPageSize = 0;
        
                    for (Int32 i = 0; i < total_pages; i++)
                    {
        
                        // Every page but the last has pagesize items. The last has the remainder,
                        // or a full page when the remainder is 0.
                        currentPageSize = (i < (total_pages-1)) ? pagesize:(pages==0?pagesize:pages);
                        // Only the first and last items of each page are kept, as copies. This
                        // lets later calls page from a known boundary.
                        var first = i==0?result_nonEnum.Take(1).Single() : result_nonEnum.Skip(i * pagesize).Take(1).Single();
                        fl.Add(first.ShallowCopy(false,false));
                        // Example: page 2 of 23 items with pagesize 10 has currentPageSize 3, so its
                        // last item is at 2*10+3-1 = 22.
                        var last = result_nonEnum.Skip(i * pagesize + currentPageSize - 1).Take(1).Single();
                        fl.Add(last.ShallowCopy(false,false));
                        
                    }

        
                    var pgl = new List<EventCalendarShareCirclePage>();
                    // fl holds first/last pairs, so each page takes two consecutive entries.
                    for (Int32 i = 0; i < fl.Count; i+=2)
                    {
                        var page = new EventCalendarShareCirclePage(0){
                            Index_=i/2, 
                            FirstItem=fl[i],
                            LastItem=fl[i+1]};
                        pgl.Add(page);
                    }
                    
                    result.IsLastBlock=is_last_block;
                    if(maxblocks != null && !result.IsLastBlock)
                        result.IsLastBlock=fl.Count<maxblocks.Value;
                    // Only the final page of the last block is flagged.
                    if(result.IsLastBlock && pgl.Count>0)
                        pgl[pgl.Count-1].IsLastPage=true;
                    result.Pages=pgl.ToArray();
                    result.BlockCount=pgl.Count;
                }
                else
                {
                    result.BlockCount = 0;
                    result.IsLastBlock=true;
                    // No matches still yields one empty page, with BlockCount 0.
                    result.Pages = new EventCalendarShareCirclePage[]{new EventCalendarShareCirclePage(0)}; //pages can't be empty
                }
                return result;
		    }
		}
	
		/// <summary>
		/// To get pagination blocks from the query by using the specified pagination size
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="pagesize">The pagination size</param>
		/// <param name="queryptr">The the query, null means no limitation</param>
		/// <param name="prevlast">A entity of which index is less than the required blocks's first entity</param>
		/// <returns>A deep cloned copy of limited items with size specified by the initpagez, of specified query and after position, of the repository</returns>
		public override IEnumerable<EventCalendarShareCircle> RepoGetPageItems(CallContext cntx, Int32 pagesize, SortToken queryptr, EventCalendarShareCircle prevlast)
		{
            IEnumerable<EventCalendarShareCircle> result_nonEnum;
		    lock(SyncRoot)
            {
                result_nonEnum = DataList.Select(d=>d);
                
    			var queryProvider = queryptr.Provider as QueryProvider;
    			queryProvider.Source = result_nonEnum;
    		    Boolean syntax_ok;
                result_nonEnum = queryProvider.GenQuery(cntx,prevlast,out syntax_ok);
               
                if(!syntax_ok)
                    throw new Exception("syntax error");
                    
                // Returns at most pagesize items following prevlast. A count at or below pagesize
                // returns them all.
                var intlist = result_nonEnum.Count() > pagesize ? result_nonEnum.Select(d=>d).Take(pagesize).ToList():result_nonEnum.ToList();
                // Callers get copies. The copies are made from a list already taken under the
                // lock.
                return intlist.Select(d=>d.ShallowCopy(false,false));
            }
        }
    }
}
