/*
 * Keeps UserDetail records in memory, in a static list that every instance of the repository
 * shares and a single static lock guards. An add or update first saves any changed or unsaved
 * Application_ and User references through their own repositories. It then checks both foreign
 * keys against those repositories' static lists and normalizes the date-time fields. Finally it
 * inserts the record or merges it into the stored one with the same ApplicationID and UserID pair.
 * Stored items carry delegates that find their parents on demand, which InitRelationship and
 * ResetRelationship rebuild or clear across the list. Counting, querying and paging hand filtering
 * and ordering to the query provider inside a SortToken, and hand out shallow copies where the
 * copy flag or method asks for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


using System.Transactions;
using System.Web.Script.Serialization;

// Models of (MembershipPlus)

using GarreLix.RDB.Data.MembershipPlus;

// Repositories of (MembershipPlus)


namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    public class UserDetailRepo : UserDetailRepoBase
    {
        /// <summary>
        /// Static, so one lock covers all instances. The public add, remove, lookup, query and
        /// paging methods take it before touching DataList.
        /// </summary>
        private static object SyncRoot = new object();
        /// <summary>
        /// Static storage shared by every UserDetailRepo. It stays null until DataList is first
        /// read, which lets InitRelationship and ResetRelationship tell "never used" apart from
        /// "empty".
        /// </summary>
        internal static List<UserDetail> _dataList = null;

        /// <summary>
        /// Creates the backing list on first access. Callers can therefore add to it without a null
        /// check.
        /// </summary>
        internal static List<UserDetail> DataList
        {
            get { return _dataList ?? (_dataList = new List<UserDetail>()); }
        }

        /// <summary>
        /// Gives every stored item delegates that look up its Application_ and User by foreign key.
        /// It does nothing if the list was never created.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null)
                return;

            foreach (var d in _dataList.Select(d => d))
            {
                {
                    // The key is copied into a local before the lambda captures it. The delegate
                    // therefore keeps searching for the ApplicationID the item had at this moment,
                    // even if the item's field changes later.
                    string e_ApplicationID = d.ApplicationID;
                    d.AutoLoadApplication_Ref =
                        (() =>
                        {
                            // SingleOrDefault yields null when no Application_ has this ID, and
                            // throws if more than one does.
                            return Application_Repo.DataList.Where(d0 => d0.ID == e_ApplicationID).SingleOrDefault();
                        }
                        );
                }
                {
                    // Same capture as above, for the User key.
                    string e_UserID = d.UserID;
                    d.AutoLoadUserRef =
                        (() =>
                        {
                            return UserRepo.DataList.Where(d0 => d0.ID == e_UserID).SingleOrDefault();
                        }
                        );
                }
                // Clears the cached distinct string so it is rebuilt on next use.
                d.DistinctString = null;
            }
        }

        /// <summary>
        /// Undoes InitRelationship for every stored item. It drops both the loaded parent objects
        /// and the delegates that would reload them.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null)
                return;

            foreach (var d in _dataList.Select(d => d))
            {
                d.DistinctString = null;
                d.Application_Ref = null;
                d.AutoLoadApplication_Ref = null;

                d.DistinctString = null;
                d.UserRef = null;
                d.AutoLoadUserRef = null;
            }
        }

        /// <summary>
        /// This repository has no joins to offer, so every member name and set id gets null.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

        public override bool RepoDoesExist(CallContext cntx)
        {
            // there a hope of this method, that derived classes can override it and make
            // decision by itself.
            // in base class, we say, it always exist.
            return true;
        }

        /// <summary>
        /// Runs the whole add-or-update, including the nested saves of referenced entities, while
        /// holding SyncRoot.
        /// </summary>
        public override UserDetailUpdateResult RepoAddOrUpdate(CallContext cntx, UserDetail entity)
        {

            // For now, just avoid changes to collection while enumerating from queries
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

        /// <summary>
        /// Converts each date-time to UTC and cuts it to millisecond precision. It formats the
        /// value with milliseconds, parses it back with an explicit +00:00 offset, and converts the
        /// parsed local value to UTC again. For example, 12:00:00.1234567 UTC is stored as
        /// 12:00:00.123 UTC with Kind Utc. A value whose Kind is Unspecified is treated as local
        /// time by ToUniversalTime.
        /// </summary>
        public static void NormalizeDateTime(UserDetail entity)
        {
            DateTime tmpDateTime1 = entity.CreateDate;
            if (tmpDateTime1.Kind != DateTimeKind.Utc)
                tmpDateTime1 = tmpDateTime1.ToUniversalTime();
            string tmpDateTime2 = tmpDateTime1.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
            entity.CreateDate = DateTime.Parse(tmpDateTime2 + "+00:00").ToUniversalTime();
            // The nullable fields are normalized only when they hold a value; null stays null.
            if (entity.BirthDate.HasValue)
            {
                tmpDateTime1 = entity.BirthDate.Value;
                if (tmpDateTime1.Kind != DateTimeKind.Utc)
                    tmpDateTime1 = tmpDateTime1.ToUniversalTime();
                tmpDateTime2 = tmpDateTime1.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                entity.BirthDate = DateTime.Parse(tmpDateTime2 + "+00:00").ToUniversalTime();
            }
            if (entity.LastModified.HasValue)
            {
                tmpDateTime1 = entity.LastModified.Value;
                if (tmpDateTime1.Kind != DateTimeKind.Utc)
                    tmpDateTime1 = tmpDateTime1.ToUniversalTime();
                tmpDateTime2 = tmpDateTime1.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                entity.LastModified = DateTime.Parse(tmpDateTime2 + "+00:00").ToUniversalTime();
            }
            if (entity.PhotoLastModified.HasValue)
            {
                tmpDateTime1 = entity.PhotoLastModified.Value;
                if (tmpDateTime1.Kind != DateTimeKind.Utc)
                    tmpDateTime1 = tmpDateTime1.ToUniversalTime();
                tmpDateTime2 = tmpDateTime1.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                entity.PhotoLastModified = DateTime.Parse(tmpDateTime2 + "+00:00").ToUniversalTime();
            }
        }

        /// <summary>
        /// Works in five stages: save changed references, check both foreign keys, normalize, find
        /// a stored item by the (ApplicationID, UserID) pair, then insert or merge. OpStatus
        /// collects bit flags along the way. A reference that is unchanged and already persisted is
        /// not re-saved.
        /// </summary>
        private UserDetailUpdateResult _repoAddOrUpdate(CallContext cntx, UserDetail entity)
        {
            var result = new UserDetailUpdateResult 
            {    
                UpdatedItem = entity
                                                       
                                                       
            };

            // Update reference atributes if not null and modified
            if (entity.Application_Ref != null)
            {
                // Only a reference that is new or modified goes through the Application_
                // repository's own add-or-update.
                if (entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted)
                {
                    var upperRepo = this.RDBContext.CreateApplication_Repo();
                    Application_UpdateResult referedEntityResult = upperRepo.RepoAddOrUpdate(cntx, entity.Application_Ref);

                    // A conflict, or no item coming back, stops the save. The caller's entity is
                    // returned as the conflict item, with bit 0x800 set.
                    if(referedEntityResult.ConflictItem != null || referedEntityResult.UpdatedItem == null)
                    {
                        result.OpStatus |= 0x800;
                        result.ConflictItem = entity;
                        return result;
                    }
                    
                    // Any failure bit from the nested save also stops this save. The nested status
                    // is copied into RelatedOpStatus so the caller can see why.
                    if ((referedEntityResult.OpStatus & 4) != 0 || // FailedExisting
                        (referedEntityResult.OpStatus & 32) != 0 || // Failed
                        (referedEntityResult.OpStatus & 2048) != 0 || // ConflictUpdateFailed
                        (referedEntityResult.OpStatus & 4096) != 0) // FailedExistNullNotUpdate
                    {
                        result.OpStatus |= 0x800; // ConflictUpdateFailed
                        result.RelatedOpStatus = referedEntityResult.OpStatus;
                        return result;
                    }


                    // change FK reference in front item
                    if(entity.ApplicationID != referedEntityResult.UpdatedItem.ID)
                    {
                        entity.ApplicationID = referedEntityResult.UpdatedItem.ID;
                
                        // update in the local storage for future use
                        if((referedEntityResult.OpStatus & 64) != 0) // Added
                            result.OpStatus |= 0x080;
                    }
                }
            }
            if (entity.UserRef != null)
            {
                // Same reference handling as above, for the User parent, using the User
                // repository.
                if (entity.UserRef.IsEntityChanged || !entity.UserRef.IsPersisted)
                {
                    var upperRepo = this.RDBContext.CreateUserRepo();
                    UserUpdateResult referedEntityResult = upperRepo.RepoAddOrUpdate(cntx, entity.UserRef);

                    if(referedEntityResult.ConflictItem != null || referedEntityResult.UpdatedItem == null)
                    {
                        result.OpStatus |= 0x800;
                        result.ConflictItem = entity;
                        return result;
                    }
                    
                    if ((referedEntityResult.OpStatus & 4) != 0 || // FailedExisting
                        (referedEntityResult.OpStatus & 32) != 0 || // Failed
                        (referedEntityResult.OpStatus & 2048) != 0 || // ConflictUpdateFailed
                        (referedEntityResult.OpStatus & 4096) != 0) // FailedExistNullNotUpdate
                    {
                        result.OpStatus |= 0x800; // ConflictUpdateFailed
                        result.RelatedOpStatus = referedEntityResult.OpStatus;
                        return result;
                    }


                    // change FK reference in front item
                    if(entity.UserID != referedEntityResult.UpdatedItem.ID)
                    {
                        entity.UserID = referedEntityResult.UpdatedItem.ID;
                
                        // update in the local storage for future use
                        if((referedEntityResult.OpStatus & 64) != 0) // Added
                            result.OpStatus |= 0x080;
                    }
                }
            }


            // The foreign key must match a stored Application_, or the item is rejected. With
            // IgnoreInvalideItems it returns flag 0x020; otherwise it throws.
            if (Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault() == null) // Having reference active item in context.Application_ ==> Failed(invalide FK Ref)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    result.OpStatus |= 0x020; // Failed
                    return result;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }
            // Same existence check for UserID against the User repository's stored list.
            if (UserRepo.DataList.Where(d => d.ID == entity.UserID).SingleOrDefault() == null) // Having reference active item in context.User ==> Failed(invalide FK Ref)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    result.OpStatus |= 0x020; // Failed
                    return result;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            // Normalization comes after the key checks and before the lookup, so only valid items
            // are normalized and the stored copy gets the normalized values.
            NormalizeDateTime(entity);
            entity.NormalizeValues();

            // The natural key is the (ApplicationID, UserID) pair, not ID. SingleOrDefault throws
            // if the list already holds two items with the same pair.
            UserDetail newentity, q1 =
                DataList.Where(d => d.ApplicationID == entity.ApplicationID && d.UserID == entity.UserID).SingleOrDefault();

            if (q1 == null)
            {
                
                // A missing ID is filled with a new GUID string. A supplied ID is kept as long as
                // no item with the same pair exists.
                if (string.IsNullOrEmpty(entity.ID))
                    entity.ID = Guid.NewGuid().ToString();

                // Decouple from other modal before entering in application storage
                newentity = entity.ShallowCopy(false);
                                
                DataList.Add(newentity);

                {
                    // The stored copy gets the same kind of delegates InitRelationship builds,
                    // capturing its current foreign key values.
                    var e_ApplicationID = newentity.ApplicationID;
                    newentity.AutoLoadApplication_Ref =
                        (() =>
                        {
                            return Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
                        }
                         );
                }
                {
                    var e_UserID = newentity.UserID;
                    newentity.AutoLoadUserRef =
                        (() =>
                        {
                            return UserRepo.DataList.Where(d => d.ID == e_UserID).SingleOrDefault();
                        }
                         );
                }
                newentity.IsPersisted = true;
                newentity.IsEntityChanged = false;
                newentity.DistinctString = null;

                // Bit 0x001 marks an insert. The listener gets the caller's entity together with
                // the flags gathered so far, which may include 0x080 from a reference save.
                result.OpStatus |= 0x001;

                this.RDBContext.OnEntityUpdated(EntitySetType.UserDetail, result.OpStatus, entity);
            }
            else if (q1 != null )
            {
				// An update counts as needed only if at least one of these eight non-key fields is
				// flagged as modified.
				bool updatable = entity.IsBirthDateModified ||
				entity.IsDescriptionModified ||
				entity.IsGenderModified ||
				entity.IsLastModifiedModified ||
				entity.IsPhotoModified ||
				entity.IsPhotoLastModifiedModified ||
				entity.IsPhotoMimeModified ||
				entity.IsWebsiteUrlModified;
            
            	// Writing over a stored item is allowed when the incoming entity is already
            	// persisted, when the context sets OverrideExisting, or when nothing was modified.
            	// Otherwise the FailedExisting branch below runs.
            	if(entity.IsPersisted || cntx.OverrideExisting || !updatable)
            	{
					 // Scans for the item with the same key pair that q1 already holds. The loop
					 // stops at the first match.
					 for (int i = 0; i < DataList.Count; i++)
					 {
						 if (DataList[i].ApplicationID == entity.ApplicationID && DataList[i].UserID == entity.UserID)
						 {

							// The stored ID wins over a supplied one, so the caller's object then
							// points at the stored record. For example, a new GUID on an incoming
							// object with an existing pair is replaced by the stored ID, and 0x008
							// is set.
							if(entity.ID != q1.ID)
							{
								entity.ID = q1.ID;	// Needed to provide the identification of persisted copy of front entity
								result.OpStatus |= 0x008;	//SuppliedPrimaryKeyReplaced
							}
							 
                    		if (updatable)
                        	{

                                // Description and Photo are large fields that may not have been
                                // loaded. An unloaded one is filled from the stored item before
                                // MergeChanges receives both objects.
                                if (!entity.IsDescriptionLoaded)
                                    entity.Description = q1.Description;
                                if (!entity.IsPhotoLoaded)
                                    entity.Photo = q1.Photo;

                                // Merge changes before entering in application storage
                                UserDetail.MergeChanges(entity, q1);

                                // After the merge the stored item's modified flags are cleared, so
                                // a later save does not treat these changes as pending again.
                                q1.IsBirthDateModified = false;
								q1.IsDescriptionModified = false;
								q1.IsGenderModified = false;
								q1.IsLastModifiedModified = false;
								q1.IsPhotoModified = false;
								q1.IsPhotoLastModifiedModified = false;
								q1.IsPhotoMimeModified = false;
								q1.IsWebsiteUrlModified = false;

                                // Bit 0x002 marks an update of an existing item.
                                result.OpStatus |= 0x002;
								
                                this.RDBContext.OnEntityUpdated(EntitySetType.UserDetail, result.OpStatus, entity);
                            }
							else
							{
								// NoChange (0x400) is reported only when the primary key was not
								// replaced. A replaced key already counts as a change the caller
								// must see.
								if((result.OpStatus&0x008) == 0)
									result.OpStatus |= 0x400;	// NoChange
							}
							 
							 break;
						 }
					 }
            	}
            	else
            	{
                	// Overwriting a non-persisted entity with changes is refused. The result is
                	// flag 0x004 if invalid items are ignored; otherwise an exception is thrown.
                	if (cntx.IgnoreInvalideItems)
                    	result.OpStatus |= 0x004; // FailedExisting
                	else
                    	throw new Exception("Overwriting existing entity is not allowed");
            	}
            }
            
			// Every path that reaches here, the FailedExisting one included, marks the caller's
			// object as persisted and clears its change flags.
			entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
			entity.IsBirthDateModified = false;
			entity.IsDescriptionModified = false;
			entity.IsGenderModified = false;
			entity.IsLastModifiedModified = false;
			entity.IsPhotoModified = false;
			entity.IsPhotoLastModifiedModified = false;
			entity.IsPhotoMimeModified = false;
			entity.IsWebsiteUrlModified = false;
            
			
            return result;
        }

        public override void RepoRemove(CallContext cntx, UserDetail entity)
        {
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }

        /// <summary>
        /// Finds the item by ID, not by the key pair. An unknown ID does nothing and raises no
        /// event.
        /// </summary>
        private void _repoRemove(CallContext cntx, UserDetail entity)
        {
            int index = -1;
            for (int i = 0; i < DataList.Count; i++)
            {
                if (DataList[i].ID == entity.ID)
                {
                    index = i; break;
                }
            }
            if (index != -1)
            {
                
                // Drops both parent delegates of the item before it is taken out of the list.
                DataList[index].AutoLoadApplication_Ref = null; 
                DataList[index].AutoLoadUserRef = null; 
                
                DataList.RemoveAt(index);

                // Removal is reported to the context with status 0x100.
                this.RDBContext.OnEntityUpdated(EntitySetType.UserDetail, 0x100, entity);
            }
        }

        /// <summary>
        /// Returns a shallow copy of the item with this ID, or null if there is none.
        /// SingleOrDefault throws if two items share the ID.
        /// </summary>
        public override UserDetail RepoLookupByKey
            (CallContext cntx, string _ID)
        {
            UserDetail result = null;
            lock (SyncRoot)
            {
                result = DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false)).SingleOrDefault();
            }
            return result;
        }

        /// <summary>
        /// Builds a copy with its large fields loaded and its parents attached. The lookup and each
        /// field load take the lock separately, one after another.
        /// </summary>
        public override UserDetail RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            UserDetail resultItem = this.RepoLookupByKey(cntx, _ID);

            // Load Immediate98 & Default Large properties
            resultItem.Description = RepoLoadEntityDescription(cntx, _ID).Item1;
            resultItem.IsDescriptionLoaded = true;
            resultItem.Photo = RepoLoadEntityPhoto(cntx, _ID).Item1;
            resultItem.IsPhotoLoaded = true;
			

            // Parents are loaded first, then dependents. UserDetail has no dependents, so the
            // second call returns straight away.
            this.RepoLoadDependOnsRecurs(cntx, resultItem, excludedSets, futherDrillSets);
            this.RepoLoadDependentsRecurs(cntx, resultItem, excludedSets, futherDrillSets);

            return resultItem;
        }

        
        /// <summary>
        /// Returns copies of every item with this key pair. The result is an empty list, not null,
        /// when none match.
        /// </summary>
        public override List<UserDetail> 
            RepoLookupByNature(CallContext cntx, string _ApplicationID, string _UserID)
        {
            List<UserDetail> result = null;
            lock (SyncRoot)
            {
                result = DataList.Where(d => d.ApplicationID == _ApplicationID && d.UserID == _UserID).Select(d => d.ShallowCopy(false)).ToList();
            }
            return result;
        }
        
        

        /// <summary>
        /// Item2 is false only when no item has the ID. That separates "no such item" from an item
        /// whose Description is null.
        /// </summary>
        public override Tuple<string, bool> RepoLoadEntityDescription(CallContext cntx, string _ID)
        {
            UserDetail resultItem;
            lock (SyncRoot)
            {
                resultItem = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                if (resultItem != null)
                {
                    //Decouple with application storage
                    return new Tuple<string, bool>(resultItem.Description, true);
                }
                else
                    return new Tuple<string, bool>(null, false);
            }
        }

        /// <summary>
        /// Same contract as the Description loader, for the Photo bytes.
        /// </summary>
        public override Tuple<byte[], bool> RepoLoadEntityPhoto(CallContext cntx, string _ID)
        {
            UserDetail resultItem;
            lock (SyncRoot)
            {
                resultItem = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                if (resultItem != null)
                {
                    //Decouple with application storage
                    return new Tuple<byte[], bool>(resultItem.Photo, true);
                }
                else
                    return new Tuple<byte[], bool>(null, false);
            }
        }
        
        /// <summary>
        /// Writes straight into the stored item. An unknown ID is ignored silently.
        /// </summary>
        public override void RepoUpdateEntityDescription(CallContext cntx, string _ID, string data)
        {
            UserDetail resultItem;
            lock (SyncRoot)
            {
                resultItem = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                if (resultItem != null)
                {
                    resultItem.Description = data;
                }
            }
        }

        /// <summary>
        /// Replaces the photo bytes, MIME type and timestamp together under one lock, so they are
        /// never seen half updated. An unknown ID is ignored.
        /// </summary>
        public override void RepoUpdateEntityPhoto(CallContext cntx, string _ID, DateTime? _PhotoLastModified, string _PhotoMime, byte[] data)
        {
            UserDetail resultItem;
            lock (SyncRoot)
            {
                resultItem = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                if (resultItem != null)
                {
                    resultItem.PhotoLastModified = _PhotoLastModified;
                    resultItem.PhotoMime = _PhotoMime;
                    resultItem.Photo = data;
                }
            }
        }
        
        /// <summary>
        /// Returns a copy of the parent Application_ for this item's ApplicationID, or null if it
        /// is not stored.
        /// </summary>
        public override Application_ LoadUpperApplication_Ref(CallContext cntx, UserDetail entity)
        {
            checked
            {
                lock (SyncRoot)
                {
                    return Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).Select(d => d.ShallowCopy(false)).SingleOrDefault(); // Decouple from context storage
                }
            }
        }
        /// <summary>
        /// Returns a copy of the parent User for this item's UserID, or null if it is not stored.
        /// </summary>
        public override User LoadUpperUserRef(CallContext cntx, UserDetail entity)
        {
            checked
            {
                lock (SyncRoot)
                {
                    return UserRepo.DataList.Where(d => d.ID == entity.UserID).Select(d => d.ShallowCopy(false)).SingleOrDefault(); // Decouple from context storage
                }
            }
        }

        /// <summary>
        /// Loads each parent set not listed in excludedSets, then asks that parent's repository to
        /// load the parent's own parents. A parent already attached to the entity is reused rather
        /// than looked up again.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, UserDetail entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null)
                return;


            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Application_))
            {
                var localrepo = new Application_Repo();

                if (entity.Application_Ref == null)
                    entity.Application_Ref = this.LoadUpperApplication_Ref(cntx, entity);
                
                localrepo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);

                // Here we need to drill down further for some sub dependents.
                if (futherDrillSets != null)
                {
                    // A drill-down entry for the Application_ set also loads that parent's
                    // dependents. SingleOrDefault throws if two entries name the same set type.
                    var subList = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();
                    if (subList != null)
                    {
                        // The exclusions are copied before being extended, so the caller's array
                        // stays as it was.
                        List<EntitySetType> newExcludes = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        // Adding UserDetail stops the parent from walking back down into this set.
                        // For example, with no incoming exclusions and RelatedSets [A], the parent
                        // gets [UserDetail, A].
                        newExcludes.Add(EntitySetType.UserDetail); // Exclude self extraction ==> cause of recursion prevention

                        if (subList.RelatedSets != null && subList.RelatedSets.Length > 0)
                            newExcludes.AddRange(subList.RelatedSets);

                        localrepo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, newExcludes.ToArray(), futherDrillSets);

                    }
                }
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
            {
                // Same parent-loading and drill-down steps as above, for the User parent.
                var localrepo = new UserRepo();

                if (entity.UserRef == null)
                    entity.UserRef = this.LoadUpperUserRef(cntx, entity);
                
                localrepo.RepoLoadDependOnsRecurs(cntx, entity.UserRef, excludedSets, futherDrillSets);

                // Here we need to drill down further for some sub dependents.
                if (futherDrillSets != null)
                {
                    var subList = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
                    if (subList != null)
                    {
                        List<EntitySetType> newExcludes = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        newExcludes.Add(EntitySetType.UserDetail); // Exclude self extraction ==> cause of recursion prevention

                        if (subList.RelatedSets != null && subList.RelatedSets.Length > 0)
                            newExcludes.AddRange(subList.RelatedSets);

                        localrepo.RepoLoadDependentsRecurs(cntx, entity.UserRef, newExcludes.ToArray(), futherDrillSets);

                    }
                }
            }
            
        }


        /// <summary>
        /// UserDetail has no dependent sets, so this only guards against a null entity.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, UserDetail entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null) 
                return;


        }
        

        


        /// <summary>
        /// With no SortToken it counts every stored item. Otherwise the token's provider builds a
        /// query over the list and that query is counted.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserDetail> query = DataList.Select(d => d);
                if (queryptr == null)
                {
                    return query.Count();
                }
                // The provider is cast to this repository's own QueryProvider type before its
                // Source is set.
                var qp = queryptr.Provider as UserDetailRepoBase.QueryProvider; // More safer and type specific casting, otherwise it is runtime cast of arbitrary type provided by user to SortToken class
                qp.Source = query;
                bool isExec;
                // A null previous item means the query starts from the beginning. isExec false
                // means the provider did not produce a runnable query.
                query = qp.GenQuery(cntx, null, out isExec);
                if (isExec)
                    return query.Count();
                else
                {
                    // Actually this point should not come withthout raising an exception inside.
                    // cause GenQuery should either return a valid executed result or raise exception with the reason
                    throw new Exception("syntax error");
                }
            }
        }
        
        


        /// <summary>
        /// Shared by RepoQuery and RepoQueryAll. shallowCopy decides whether the result holds
        /// copies or the stored instances, and maxcount caps the count after filtering and
        /// ordering.
        /// </summary>
        private IEnumerable<UserDetail> _Query(CallContext cntx, SortToken queryptr, int? maxcount =  null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserDetail> query;
                if (queryptr == null)
                {
                    // The sequence is turned into a list before the lock is released, so copying
                    // and Take happen inside SyncRoot.
                    query = DataList.Select(d => shallowCopy ? d.ShallowCopy(false) : d);
                    if (maxcount != null)
                        query = query.Take((int)maxcount);
                    return query.ToList();
                }
                else
                {
                    query = DataList.Select(d => d);
                    var qp = queryptr.Provider as UserDetailRepoBase.QueryProvider; // More safer and type specific casting, otherwise it is runtime cast of arbitrary type provided by user to SortToken class
                    qp.Source = query;
                    bool isExec;
                    query = qp.GenQuery(cntx, null, out isExec);
                    if (isExec)
                    {
                        if (maxcount != null)
                            query = query.Take((int)maxcount);
                        // Take is applied before the copy projection, so only up to maxcount items
                        // are copied, inside the lock.
                        return query.Select(d => shallowCopy ? d.ShallowCopy(false) : d).ToList();
                    }
                    else
                    {
                        // Actually this point should not come withthout raising an exception inside.
                        // cause GenQuery should either return a valid executed result or raise exception with the reason
                        throw new Exception("syntax error");
                    }
                }
            }
        }

        /// <summary>
        /// Passes false, so the list it returns holds the stored objects themselves rather than
        /// copies.
        /// </summary>
        public override IEnumerable<UserDetail> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, false);
        }
        
        /// <summary>
        /// Passes true, so every returned item is a shallow copy.
        /// </summary>
        public override IEnumerable<UserDetail> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, true);
        }





        
        
        /// <summary>
        /// A constraint whose wrap is null places no limit on that column. For example, with only
        /// ApplicationIDWrap set, it counts every item of that application, whatever its user.
        /// </summary>
        public override long RepoConstraintQueryCount(CallContext cntx, UserDetailSetConstraints constraints, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserDetail> query = DataList
               	.Where(d=> 
               	        (constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true) && 
               	        (constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true));
                if (queryptr == null)
                {
                    return query.Count();
                }
                var qp = queryptr.Provider as UserDetailRepoBase.QueryProvider; // More safer and type specific casting, otherwise it is runtime cast of arbitrary type provided by user to SortToken class
                qp.Source = query;
                bool isExec;
                query = qp.GenQuery(cntx, null, out isExec);
                if (isExec)
                    return query.Count();
                else
                {
                    // Actually this point should not come withthout raising an exception inside.
                    // cause GenQuery should either return a valid executed result or raise exception with the reason
                    throw new Exception("syntax error");
                }
            }
        }
        
        /// <summary>
        /// Runs each constraint set in turn and records its position in cnstSets with its match
        /// count. Sets with zero matches are left out, so the array can be shorter than the input.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserDetailSetConstraints[] cnstSets, SortToken queryptr)
        {
            List<ConstraintsPtr> tmpResult = new List<ConstraintsPtr>();
            lock (SyncRoot)
            {
                for (int i = 0; i < cnstSets.Length; i++)
                {
		            var constraints = cnstSets[i];
                    IEnumerable<UserDetail> query = DataList
		            .Where(d=> 
		                    (constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true) && 
		                    (constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true));
                
                    if (queryptr == null)
                    {
                        int r = query.Count();
                        if (r > 0)
                            tmpResult.Add(new ConstraintsPtr { FkeysIndex = i, ItemCount = r });
                    }
                    else
                    {
                        var qp = queryptr.Provider as UserDetailRepoBase.QueryProvider; // More safer and type specific casting, otherwise it is runtime cast of arbitrary type provided by user to SortToken class
                        // The one provider is reused for every constraint set, with its Source
                        // pointed at the current filtered sequence before each GenQuery.
                        qp.Source = query;
                        bool isExec;
                        query = qp.GenQuery(cntx, null, out isExec);
                        if (isExec)
                        {
                            int r = query.Count();
                            if (r > 0)
                                tmpResult.Add(new ConstraintsPtr { FkeysIndex = i, ItemCount = r });
                        }
                        else
                        {
                            // Actually this point should not come withthout raising an exception inside.
                            // cause GenQuery should either return a valid executed result or raise exception with the reason
                            throw new Exception("syntax error");
                        }
                    }
                }
                return tmpResult.ToArray();
            }
        }
        
        public override IEnumerable<UserDetail> RepoConstraintQuery(CallContext cntx, UserDetailSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }
        
        /// <summary>
        /// Same shape as _Query, but the stored items are first filtered by the foreign key
        /// constraints.
        /// </summary>
        private IEnumerable<UserDetail> _ConstraintQuery(CallContext cntx, UserDetailSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {

                IEnumerable<UserDetail> query;

                if (queryptr == null)
                {
                    query = DataList
		            .Where(d=> 
		                    (constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true) && 
		                    (constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true))
                    .Select(d => shallowCopy ? d.ShallowCopy(false) : d);
                    if (maxcount != null)
                        query = query.Take((int)maxcount);
                    return query.ToList();
                }
                else
                {
                    query = DataList
		            .Where(d=> 
		                    (constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true) && 
		                    (constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true));
                    var qp = queryptr.Provider as UserDetailRepoBase.QueryProvider; // More safer and type specific casting, otherwise it is runtime cast of arbitrary type provided by user to SortToken class
                    qp.Source = query;
                    bool isExec;
                    query = qp.GenQuery(cntx, null, out isExec);
                    if (isExec)
                    {
                        if (maxcount != null)
                            query = query.Take((int)maxcount);
                        return query.Select(d => shallowCopy ? d.ShallowCopy(false) : d).ToList();
                    }
                    else
                    {
                        // Actually this point should not come withthout raising an exception inside.
                        // cause GenQuery should either return a valid executed result or raise exception with the reason
                        throw new Exception("syntax error");
                    }

                }
            }
        }

        /// <summary>
        /// The copying variant; RepoConstraintQuery above returns stored instances.
        /// </summary>
        public override IEnumerable<UserDetail> RepoConstraintQueryAll(CallContext cntx, UserDetailSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
        }




        /// <summary>
        /// Splits the ordered query into pages and returns each page's first and last item. Callers
        /// can pass these back as prevlast to start the next range. queryptr must carry this
        /// repository's query provider.
        /// </summary>
        public override UserDetailPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserDetail prevlast, int? maxblocks = null)
        {
            lock (SyncRoot)
            {
                var query = DataList.Select(d => d);
                var qp = queryptr.Provider as UserDetailRepoBase.QueryProvider;
                qp.Source = query;
                bool isExec;
                query = qp.GenQuery(cntx, prevlast, out isExec);
                if (!isExec)
                    throw new Exception("syntax error");

                int totalItems = query.Count();
                int NoOfFullBlocks;
                int rmd;
                bool isLast;
                if (maxblocks != null)
                {
                    // When maxblocks is given and the items would fill more than that many pages,
                    // only maxblocks pages are described. They are all full (rmd is 0), and the
                    // block is not the last one.
                    if (totalItems > ((int)maxblocks * pagesize))
                    {
                        NoOfFullBlocks = (int)maxblocks;
                        rmd = 0;
                        isLast = false;
                    }
                    else
                    {
                        // Otherwise the last page holds the remainder. For example, 23 items with
                        // pagesize 10 gives rmd 3 and three pages.
                        rmd = totalItems % pagesize;
                        if (rmd != 0)
                            NoOfFullBlocks = (totalItems / pagesize) + 1;
                        else
                            NoOfFullBlocks = (totalItems / pagesize);
                        isLast = true;
                    }
                }
                else
                {
                    rmd = totalItems % pagesize;
                    if (rmd != 0)
                        NoOfFullBlocks = (totalItems / pagesize) + 1;
                    else
                        NoOfFullBlocks = (totalItems / pagesize);
                    isLast = true;
                }

                UserDetailPageBlock result = new UserDetailPageBlock();

                result.TotalEntities = totalItems;
                // TotalPages counts every page of the query, including any beyond maxblocks. With
                // 23 items and pagesize 10 it is 3.
                result.TotalPages = totalItems % pagesize == 0 ? totalItems / pagesize : totalItems / pagesize + 1;


                if (NoOfFullBlocks > 0)
                {
                    var lst = new List<UserDetail>();
                    // Create extraction points in a pair of first and last items of respective page, 1st item of block also.
                    int s;
                    // Adds two entries per page to lst: the page's first and last item. In the 23
                    // and 10 example these are positions 0 and 9, 10 and 19, then 20 and 22.
                    for (int bl = 0; bl < NoOfFullBlocks; bl++)
                    {
                        if (bl < NoOfFullBlocks - 1)
                            s = pagesize;
                        else
                            s = rmd == 0 ? pagesize : rmd;


                        // Every Skip and Take enumerates the query from the start again, counting
                        // from position 0.
                        UserDetail d = bl == 0 ? query.Take(1).Single() : query.Skip(bl * pagesize).Take(1).Single();
                        lst.Add(d.ShallowCopy(false));

                        d = query.Skip((bl * pagesize) + s - 1).Take(1).Single();
                        lst.Add(d.ShallowCopy(false));
                    }

                    var tmplst = new List<UserDetailPage>();

                    // Walks lst two entries at a time. Page i takes entries 2i and 2i+1 as its
                    // first and last items.
                    for (int i = 0; i < lst.Count; i += 2)
                    {
                        var tmpblk = new UserDetailPage(0); // Comparison field 0 not used

                        tmpblk.Index_ = i / 2;
                        tmpblk.FirstItem = lst[i];
                        tmpblk.LastItem = lst[i + 1];

                        tmplst.Add(tmpblk);
                    }

                    result.IsLastBlock = isLast;
                    // lst holds two entries per page. With maxblocks 2 and 23 items it has four
                    // entries, 4 < 2 is false, and IsLastBlock stays false.
                    if (maxblocks != null && result.IsLastBlock == false)
                        result.IsLastBlock = lst.Count < (int)maxblocks ? true : false;

                    // Only the final page of a last block is flagged, so callers know no further
                    // block follows it.
                    if (result.IsLastBlock == true && tmplst.Count > 0)
                        tmplst[tmplst.Count - 1].IsLastPage = true;

                    result.Pages = tmplst.ToArray();
                    result.BlockCount = tmplst.Count;
                }
                else
                {
                    // With no items, the result reports a last block with zero blocks and one
                    // empty page.
                    result.BlockCount = 0;
                    result.IsLastBlock = true;
                    result.Pages = new UserDetailPage[] { new UserDetailPage(0) };
                }
                return result;
            }
        }


        /// <summary>
        /// Returns up to pagesize items that come after prevlast in the provider's order, as
        /// shallow copies. The lock is held while the page list is built.
        /// </summary>
        public override IEnumerable<UserDetail> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserDetail prevlast)
        {
            lock (SyncRoot)
            {

                var query = DataList.Select(d => d);
                var qp = queryptr.Provider as UserDetailRepoBase.QueryProvider;
                qp.Source = query;
                bool isExec;
                query = qp.GenQuery(cntx, prevlast, out isExec);
                if (!isExec)
                    throw new Exception("syntax error");

                // Query.Count() enumerates the query once more before the page is taken. When the
                // total is at most pagesize, every remaining item is returned.
                var itemlist = query.Count() > pagesize ? query.Select(d => d).Take(pagesize).ToList() : query.ToList();
                return itemlist.Select(d => d.ShallowCopy(false));
            }
        }
    }

}
