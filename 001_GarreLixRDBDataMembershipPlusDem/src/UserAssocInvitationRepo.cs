/*
 * Keeps invitation records between two users in one static in-memory list, keyed by the pair of
 * sender and receiver user IDs, and serves the repository base class's add, update, remove,
 * lookup, query and paging operations over it. The methods that read or change the list take the
 * static SyncRoot lock. Add-or-update first saves any attached changed or unpersisted User parents
 * through a user repository, then checks both foreign keys against UserRepo.DataList and
 * normalizes dates and values. It then inserts a copy or merges changes into the stored item, and
 * notifies RDBContext. Queries hand the list, optionally narrowed by key constraints, to the set's
 * QueryProvider, whose GenQuery returns the filtered sequence. Parent users are reached through
 * lazy-load delegates set by InitRelationship and the insert path, or loaded eagerly by the
 * recursive graph loaders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

#pragma warning disable 1591

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    // UserAssocInvitation
    public class UserAssocInvitationRepo : UserAssocInvitationRepoBase 
    {
        /// <summary>
        /// Created on first read, so callers always get a list; _dataList itself stays null until
        /// then, which InitRelationship and ResetRelationship test to skip their work.
        /// </summary>
        internal static List<UserAssocInvitation> DataList 
        { 
			get
			{
				return _dataList ?? (_dataList = new List<UserAssocInvitation>());
			}
		}
        /// <summary>
        /// Gives every stored invitation lazy loaders for its sender and receiver User and clears
        /// the cached DistinctString. The delegates query UserRepo.DataList only when invoked, so
        /// user data need not be loaded before this runs; a missing user yields null, and two users
        /// with the same ID make SingleOrDefault throw at load time.
        /// </summary>
        internal static void InitRelationship() 
        {
			if (_dataList == null) return;

            foreach (var d in _dataList.Select(d => d))
            {
                // The key is copied into a local so each closure captures its own item's value as
                // read now, not the property read later.
                var e_FromUserID = d.FromUserID;
                d.AutoLoadUser_FromUserID = () => UserRepo.DataList.Where(u => u.ID == e_FromUserID).SingleOrDefault();
                var e_ToUserID = d.ToUserID;
                d.AutoLoadUser_ToUserID = () => UserRepo.DataList.Where(u => u.ID == e_ToUserID).SingleOrDefault();
                d.DistinctString = null;
            }
		}
        /// <summary>
        /// Undoes InitRelationship: detaches any loaded parent users and drops the loader
        /// delegates, so stored items no longer reference User objects.
        /// </summary>
        internal static void ResetRelationship() 
        {
			if (_dataList == null) return;

            foreach (var d in _dataList.Select(d => d))
            {
                d.DistinctString = null;

                d.User_FromUserID = null;
                d.AutoLoadUser_FromUserID = null;

                d.DistinctString = null;

                d.User_ToUserID = null;
                d.AutoLoadUser_ToUserID = null;

            }
        }

        /// <summary>
        /// Returns null for any member name and set ID.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

		/// <summary>
		/// The in-memory store exists for any context, so this returns true.
		/// </summary>
		public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }

        // AddOrUpdate
        public override UserAssocInvitationUpdateResult RepoAddOrUpdate(CallContext cntx, UserAssocInvitation entity)
        {
            // SyncRoot is static, so this serializes writers across every instance of the
            // repository, and the whole add-or-update, including saving parent users, runs inside
            // it.
            lock(SyncRoot)
                return _repoAddOrUpdate(cntx, entity);
        }

        /// <summary>
        /// Rounds CreateDate and, when present, LastStatusChange to whole milliseconds in UTC. Each
        /// value is converted to UTC unless already UTC (Unspecified kind is treated as local),
        /// printed with millisecond precision, reparsed with an explicit +00:00 offset, which Parse
        /// returns as local time, and converted back so Kind is Utc; for example a UTC time of
        /// 08:30:15.1234567 comes out as 08:30:15.123.
        /// </summary>
        public static void NormalizeDateTime(UserAssocInvitation entity)
        {
            var dt = entity.CreateDate;
            if (dt.Kind != DateTimeKind.Utc)
                dt = dt.ToUniversalTime();
            var str = dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            entity.CreateDate = DateTime.Parse(str + "+00:00").ToUniversalTime();
            if (entity.LastStatusChange.HasValue)
            {
                dt = entity.LastStatusChange.Value;
                if (dt.Kind != DateTimeKind.Utc)
                    dt = dt.ToUniversalTime();
                str = dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                entity.LastStatusChange = DateTime.Parse(str + "+00:00").ToUniversalTime();
            }

        }

        /// <summary>
        /// Core of RepoAddOrUpdate, called under SyncRoot. Steps run in a fixed order: save
        /// attached parents so their IDs are final, verify both foreign keys exist, normalize, then
        /// insert or merge. Early returns leave the caller's entity flags untouched; only paths
        /// that reach the end mark it persisted and unchanged.
        /// </summary>
        private UserAssocInvitationUpdateResult _repoAddOrUpdate(CallContext cntx, UserAssocInvitation entity)
        {
            // set opstatus for automated return
            var opRes = new UserAssocInvitationUpdateResult { UpdatedItem = entity };

            // save all detached parents
            if (entity.User_FromUserID != null && (entity.User_FromUserID.IsEntityChanged || !entity.User_FromUserID.IsPersisted))
            {
                // A parent is saved only when attached and either changed or never persisted; an
                // attached parent that is saved and unchanged is left as is.
                var p = RDBContext.CreateUserRepo();
                var parUpdater = p.RepoAddOrUpdate(cntx, entity.User_FromUserID);

                // A conflict or a missing updated item from the parent save fails the whole
                // operation, and the invitation itself is reported as the conflict item.
                if (parUpdater.ConflictItem != null || parUpdater.UpdatedItem == null)
                {
                    opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPFAILED;
                    opRes.ConflictItem = entity;
                    return opRes;
                }
                else if ((parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPREJECTED) != 0 
                    || (parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPIGNORED) != 0
					|| (parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPFAILED) != 0
                    || (parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPSTOREBUSY) != 0)
                {
                    // Any rejected, ignored, failed or store-busy bit in the parent result also
                    // fails this save; the parent's status is passed through as RelatedOpStatus.
                    opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPFAILED;
                    opRes.RelatedOpStatus = parUpdater.OpStatus;
                    return opRes;
                }

                // assign repo-generated fkey to native entity
                if (entity.FromUserID != parUpdater.UpdatedItem.ID)
                {
                    // The parent's stored ID replaces the sender key, so a newly inserted user's
                    // generated ID flows into the key before the foreign key check; OPKEYUPDATED
                    // is added only when the parent was a new insert.
                    entity.FromUserID = parUpdater.UpdatedItem.ID;
                    if ((parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPNEWINSERT) != 0)
                        opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPKEYUPDATED;
                }

            }
            if (entity.User_ToUserID != null && (entity.User_ToUserID.IsEntityChanged || !entity.User_ToUserID.IsPersisted))
            {
                // Same parent handling as for the sender, applied to the receiver user and
                // ToUserID.
                var p = RDBContext.CreateUserRepo();
                var parUpdater = p.RepoAddOrUpdate(cntx, entity.User_ToUserID);

                if (parUpdater.ConflictItem != null || parUpdater.UpdatedItem == null)
                {
                    opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPFAILED;
                    opRes.ConflictItem = entity;
                    return opRes;
                }
                else if ((parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPREJECTED) != 0 
                    || (parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPIGNORED) != 0
					|| (parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPFAILED) != 0
                    || (parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPSTOREBUSY) != 0)
                {
                    opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPFAILED;
                    opRes.RelatedOpStatus = parUpdater.OpStatus;
                    return opRes;
                }

                // assign repo-generated fkey to native entity
                if (entity.ToUserID != parUpdater.UpdatedItem.ID)
                {
                    entity.ToUserID = parUpdater.UpdatedItem.ID;
                    if ((parUpdater.OpStatus & RepoUpdateInfo.EzOpStatus.OPNEWINSERT) != 0)
                        opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPKEYUPDATED;
                }

            }
			
			// check fkeys and manual validation
            var fkey_check0 = UserRepo.DataList.Where(d => d.ID == entity.FromUserID).SingleOrDefault(); 
            // Both users must already exist in UserRepo.DataList; with IgnoreInvalideItems the
            // call returns OPIGNORED without storing anything, otherwise it throws.
            if (fkey_check0 == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPIGNORED;
                    return opRes;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            // SingleOrDefault also throws here if two stored users share this ID.
            var fkey_check1 = UserRepo.DataList.Where(d => d.ID == entity.ToUserID).SingleOrDefault(); 
            if (fkey_check1 == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPIGNORED;
                    return opRes;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            // Normalization runs after the key checks and before the lookup, so stored and
            // compared values are already rounded.
            NormalizeDateTime(entity);
            entity.NormalizeValues();

            // find target item
            var olditem = DataList.Where(d => d.FromUserID == entity.FromUserID && d.ToUserID == entity.ToUserID).SingleOrDefault();

            // saving
            if (olditem == null)
            {
                // The existing item was looked up by the composite key (FromUserID, ToUserID); no
                // match means insert. Empty key parts are filled with new GUID strings before the
                // stored copy is made.
                if (string.IsNullOrEmpty(entity.FromUserID))
                    entity.FromUserID = Guid.NewGuid().ToString();

                if (string.IsNullOrEmpty(entity.ToUserID))
                    entity.ToUserID = Guid.NewGuid().ToString();

                // clone item
                olditem = entity.ShallowCopy();

                // add operation
                DataList.Add(olditem);

                // reset your linkings
                var e_FromUserID = olditem.FromUserID;
                // The stored copy gets its own loaders, capturing the keys as stored, so lazy
                // access to its users works without calling InitRelationship again.
                olditem.AutoLoadUser_FromUserID = () => UserRepo.DataList.Where(d => d.ID == e_FromUserID).SingleOrDefault();
                var e_ToUserID = olditem.ToUserID;
                olditem.AutoLoadUser_ToUserID = () => UserRepo.DataList.Where(d => d.ID == e_ToUserID).SingleOrDefault();

                // consume
                olditem.IsPersisted = true;
                // The stored copy is marked persisted and unchanged; the caller's entity is marked
                // the same way at the end.
                olditem.IsEntityChanged = false;
                olditem.DistinctString = null;

                // affected one row due to insert
                opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPINSERT;

                // Listeners receive the caller's entity, not the stored copy.
                RDBContext.OnEntityUpdated(EntitySetType.UserAssocInvitation, opRes.OpStatus, entity);
            }
            else
            {
                // Only the three modified flags count as a change; the key fields select the item
                // and are not compared.
                bool isChanged = entity.IsCurrentStatusModified || entity.IsInvitationMessageModified || entity.IsLastStatusChangeModified;

                // An existing item may be overwritten when the incoming entity was itself loaded
                // or saved before, when the context forces overwriting, or when nothing changed.
                // Example: a freshly built, unpersisted invitation with a new message for an
                // existing key pair and OverrideExisting false falls to the reject-or-throw
                // branch.
                if (entity.IsPersisted || cntx.OverrideExisting || !isChanged)
                {
                    // Scans for the same key pair olditem was found by; break stops at the first
                    // match.
                    for (var i = 0; i < DataList.Count; i++)
                        if (DataList[i].FromUserID == entity.FromUserID && DataList[i].ToUserID == entity.ToUserID)
                        {
                            // affected one row due to update, do it if need
                            if (isChanged)
                            {
                                // for lazyloadable fields, if it is not explicitly set and it is forcely to be overwritten in AddOrUpdate(), load it before forcely overwritting
                                if (!entity.IsInvitationMessageLoaded)
									entity.InvitationMessage = olditem.InvitationMessage;



                                // Before merging, an InvitationMessage never loaded on the entity
                                // is taken from the stored item, so the merge receives the stored
                                // text rather than an unloaded value; afterwards the stored item's
                                // modified flags are cleared.
                                UserAssocInvitation.MergeChanges(entity, olditem);
                                olditem.IsCurrentStatusModified = false;
                                olditem.IsInvitationMessageModified = false;
                                olditem.IsLastStatusChangeModified = false;

                                opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPUPDATE;

                                RDBContext.OnEntityUpdated(EntitySetType.UserAssocInvitation, opRes.OpStatus, entity);
                            }
                            else
                            {
                                // With nothing changed, OPNOOP is reported unless a conflict bit
                                // is already set.
                                if ((opRes.OpStatus & RepoUpdateInfo.EzOpStatus.OPCONFLICT) == 0)
                                    opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPNOOP;
                            }
                            break;
                        }
                }
                else
                {
                    // Reached when the entity is new to the caller, overwriting is not forced and
                    // it carries changes.
                    if (cntx.IgnoreInvalideItems)
                        opRes.OpStatus |= RepoUpdateInfo.EzOpStatus.OPREJECTED;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }

            }

            // just a copy, consumed
            entity.IsPersisted = true;
            // Runs after insert, update, no-op and rejection alike, so even an entity rejected
            // under IgnoreInvalideItems comes back with IsPersisted true and its modified flags
            // cleared.
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsCurrentStatusModified = false;
            entity.IsInvitationMessageModified = false;
            entity.IsLastStatusChangeModified = false;

            return opRes;
        }

        // remove 
        public override void RepoRemove(CallContext cntx, UserAssocInvitation entity)
        {
            // Takes the same static lock as the writers.
            lock(SyncRoot)
                _repoRemove(cntx, entity);
        }

        /// <summary>
        /// Finds the first stored item with the same key pair; when none matches, nothing is
        /// removed and no notification is sent.
        /// </summary>
        private void _repoRemove(CallContext cntx, UserAssocInvitation entity)
        {
            var removeId = -1;

            for (var i = 0; i < DataList.Count; i++) 
            { 
                if (DataList[i].FromUserID == entity.FromUserID && DataList[i].ToUserID == entity.ToUserID)
                {
                    removeId = i;
                    break;
                }
            }

            if (removeId != -1)
            {
                // The loader delegates are cleared before removal so the removed object keeps no
                // user loaders.
                DataList[removeId].AutoLoadUser_FromUserID = null;
                DataList[removeId].AutoLoadUser_ToUserID = null;
                DataList.RemoveAt(removeId);

                // Listeners get the entity passed in, with OPDELETE as its status.
                RDBContext.OnEntityUpdated(EntitySetType.UserAssocInvitation, RepoUpdateInfo.EzOpStatus.OPDELETE, entity);
            }
        }

        // look up by key
		//
        public override UserAssocInvitation RepoLookupByKey(CallContext cntx, String _FromUserID, String _ToUserID)
        {
            // Returns a copy of the stored item or null; SingleOrDefault throws if two items share
            // the key pair, which the add path avoids by merging into an existing key instead of
            // inserting.
            lock(SyncRoot)        
                return DataList.Where(d => d.FromUserID == _FromUserID && d.ToUserID == _ToUserID).Select(d => d.ShallowCopy()).SingleOrDefault();
        }

        // look up by key and and its properties
        public override UserAssocInvitation RepoLoadEntityGraphRecurs(CallContext cntx, 
						String _FromUserID, String _ToUserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            // Each step takes the lock separately, so the lookup, message load and parent loading
            // are not one atomic read.
            var entity = RepoLookupByKey(cntx, _FromUserID, _ToUserID);
            if (entity == null)
                return null;
            // The message comes from a second key lookup and is marked loaded, so a later
            // AddOrUpdate of this entity keeps it instead of copying the stored text in.
            entity.InvitationMessage = RepoLoadEntityInvitationMessage(cntx, _FromUserID, _ToUserID).Item1;
            entity.IsInvitationMessageLoaded = true;

            // Parents are loaded first, then dependents; the exclusion and drill lists steer both.
            RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);

            return entity;
        }

        // Look up by nature
		//
		public override List<UserAssocInvitation> RepoLookupByNature(CallContext cntx, String _FromUserID, String _ToUserID)
        {
            lock(SyncRoot)    
                return DataList.Where(d => d.FromUserID == _FromUserID && d.ToUserID == _ToUserID).Select(d => d.ShallowCopy()).ToList();
        }



        // Get Lazylod property InvitationMessage
        public override Tuple<String, bool> RepoLoadEntityInvitationMessage(CallContext cntx, String _FromUserID, String _ToUserID)
        {
            lock(SyncRoot)    
            {
                // Item2 tells whether the item exists: a missing item gives (null, false), a
                // stored null message gives (null, true).
                var d = DataList.Where(x => x.FromUserID == _FromUserID && x.ToUserID == _ToUserID).SingleOrDefault(); 
                return d != null ? new Tuple<String, bool>(d.InvitationMessage, true) : new Tuple<String, bool>(null, false);
            }
		}

		// Set Lazyload property InvitationMessage
        public override void RepoUpdateEntityInvitationMessage(CallContext cntx, String _FromUserID, String _ToUserID, String data)
        {
            lock(SyncRoot)    
            {
                var d = DataList.Where(x => x.FromUserID == _FromUserID && x.ToUserID == _ToUserID).SingleOrDefault(); 
				// An unknown key pair is ignored without error.
				if (d != null) 
				{
                    d.InvitationMessage = data;
				}
			}
		}



        // Load upper key User.ID
		//
		public override User LoadUpperUser_FromUserID(CallContext cntx, UserAssocInvitation entity)
        {
            // Returns a copy of the sender user, or null when no user has FromUserID as its ID.
            lock(SyncRoot)        
				return UserRepo.DataList.Where(d => d.ID == entity.FromUserID).Select(d => d.ShallowCopy()).SingleOrDefault();
        }

		// Load upper key User.ID
		//
		public override User LoadUpperUser_ToUserID(CallContext cntx, UserAssocInvitation entity)
        {
            // Returns a copy of the receiver user, or null when no user has ToUserID as its ID.
            lock(SyncRoot)        
				return UserRepo.DataList.Where(d => d.ID == entity.ToUserID).Select(d => d.ShallowCopy()).SingleOrDefault();
        }


		/// <summary>
		/// Attaches and recursively loads both parent users unless the User set is in excludedSets;
		/// an already attached parent is kept rather than reloaded.
		/// </summary>
		public void RepoLoadDependOnsRecurs(CallContext cntx, 
		                                    UserAssocInvitation entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null) return;


            if (excludedSets == null || !excludedSets.Contains(EntitySetType.User) )
            {
                UserRepo tbl0 = new UserRepo();

                if (entity.User_FromUserID == null)
                    entity.User_FromUserID = LoadUpperUser_FromUserID(cntx, entity);

                // The user's own parents are loaded with the unchanged exclusion list.
                tbl0.RepoLoadDependOnsRecurs(cntx, entity.User_FromUserID, excludedSets, futherDrillSets);

				// When futherDrillSets has an entry for User, that user's dependents are loaded
				// too. The exclusion list passed on adds UserAssocInvitation, keeping the walk
				// from coming back into this set, plus the entry's RelatedSets; for example
				// excludedSets null and two RelatedSets give a three-element list. Two User
				// entries make SingleOrDefault throw.
				if (futherDrillSets != null) 
				{
				    var nextDrillSets = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
					if (nextDrillSets != null) 
					{
						var setList = excludedSets != null ? excludedSets.ToList() : new List<EntitySetType>();
						setList.Add(EntitySetType.UserAssocInvitation);
						if (nextDrillSets.RelatedSets != null && nextDrillSets.RelatedSets.Length > 0)
						    setList.AddRange(nextDrillSets.RelatedSets);
                        tbl0.RepoLoadDependentsRecurs(cntx, entity.User_FromUserID, setList.ToArray(), futherDrillSets);
					}
				}


            }
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.User) )
            {
                // Same steps for the receiver user, building its own copy of the extended
                // exclusion list.
                UserRepo tbl1 = new UserRepo();

                if (entity.User_ToUserID == null)
                    entity.User_ToUserID = LoadUpperUser_ToUserID(cntx, entity);

                tbl1.RepoLoadDependOnsRecurs(cntx, entity.User_ToUserID, excludedSets, futherDrillSets);

				if (futherDrillSets != null) 
				{
				    var nextDrillSets = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
					if (nextDrillSets != null) 
					{
						var setList = excludedSets != null ? excludedSets.ToList() : new List<EntitySetType>();
						setList.Add(EntitySetType.UserAssocInvitation);
						if (nextDrillSets.RelatedSets != null && nextDrillSets.RelatedSets.Length > 0)
						    setList.AddRange(nextDrillSets.RelatedSets);
                        tbl1.RepoLoadDependentsRecurs(cntx, entity.User_ToUserID, setList.ToArray(), futherDrillSets);
					}
				}


            }
        }

        /// <summary>
        /// Has an empty body, so calls from the graph loaders load nothing below an invitation.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, 
		                                     UserAssocInvitation entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
        }
		
		// Query
        //
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            // Counts matches under the lock; GenQuery gets no previous item here.
            lock(SyncRoot)
			{
			    IEnumerable<UserAssocInvitation> processed = DataList.Select(d => d);
				{
					if (queryptr == null) // handle case queryptr is null, short-circuit method
				        return processed.Count();

					// Provider must be this set's QueryProvider, since the as-cast gives null for
					// any other type. Its Source is set to the full list before GenQuery, and a
					// false isAplicable is turned into a syntax error exception.
					var provider = queryptr.Provider as UserAssocInvitationRepoBase.QueryProvider;
				    provider.Source = processed;
				    processed = provider.GenQuery(cntx, null, out var isAplicable);
				    if (isAplicable)
				    	return processed.Count();
				    else
				    	throw new Exception("syntax error");
				}
			}
        }


        // Query
        //
        public override IEnumerable<UserAssocInvitation>  RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            // Passes shallowCopy false, so the returned list holds the stored instances
            // themselves; RepoQueryAll passes true and returns copies.
            return _Query(cntx, queryptr, maxcount, false);
        }
        /// <summary>
        /// Both branches build the result with ToList inside the lock, so the caller gets a list
        /// that later changes to DataList do not alter. maxcount limits the count after filtering;
        /// 0 or less yields an empty list, as Take does.
        /// </summary>
        private IEnumerable<UserAssocInvitation>  _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock(SyncRoot)
			{
			    if (queryptr == null) // handle case queryptr is null, short-circuit method
				{
				    var basequery = DataList.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList().AsEnumerable();
				    
				    if (maxcount != null)
                        basequery = basequery.Take((int)maxcount);
                    return basequery.ToList();
				}

			    IEnumerable<UserAssocInvitation> processed = DataList.Select(d => d);
				{
				    // make query
					var provider = queryptr.Provider as UserAssocInvitationRepoBase.QueryProvider;
				    provider.Source = processed;
				    processed = provider.GenQuery(cntx, null, out var isAplicable);
				    if (isAplicable) 
                    {
						// The limit applies after GenQuery, so the first maxcount items of the
						// provider's result are kept, e.g. 5 matches and maxcount 3 give the first
						// 3.
						if (maxcount != null)
							processed = processed.Take((int)maxcount);
                        return processed.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList();
					} 
                    else 
					    throw new Exception("syntax error");
				}
			}
        }

        // Query all pages
        //
        public override IEnumerable<UserAssocInvitation> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, true);
        }

        // Constraint query (FKeyed by PK, FKeyed by defunique idx)
		//
		public override long RepoConstraintQueryCount(CallContext cntx, UserAssocInvitationSetConstraints constraints, SortToken queryptr)
		{
            lock(SyncRoot)
			{
				// A null wrap leaves that key part unfiltered: with only FromUserIDWrap set, every
				// invitation sent by that user counts.
				IEnumerable<UserAssocInvitation> processed = (DataList.Where(d => (constraints.FromUserIDWrap != null ? d.FromUserID == constraints.FromUserIDWrap.KeyValue : true))
															.Where(d => (constraints.ToUserIDWrap != null ? d.ToUserID == constraints.ToUserIDWrap.KeyValue : true)));
				
				if (queryptr == null)
			        return processed.Count();

				var provider = queryptr.Provider as UserAssocInvitationRepoBase.QueryProvider;
			    provider.Source = processed;
			    processed = provider.GenQuery(cntx, null, out var isAplicable);
			    if (isAplicable)
			    	return processed.Count();
			    else
			    	throw new Exception("syntax error");
			}
		}

		/// <summary>
		/// For each constraint set, reports its index and match count, leaving out sets with no
		/// matches; e.g. three sets matching 0, 2 and 5 items give pointers for indexes 1 and 2
		/// with counts 2 and 5. A syntax error from GenQuery on any set aborts the whole call.
		/// </summary>
		public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserAssocInvitationSetConstraints[] cnstSets, SortToken queryptr)
		{
            lock(SyncRoot)
			{
				var returns = new List<ConstraintsPtr>();

				for (int i = 0; i < cnstSets.Length; i++)
				{
					var constraints = cnstSets[i];

					IEnumerable<UserAssocInvitation> processed = (DataList.Where(d => (constraints.FromUserIDWrap != null ? d.FromUserID == constraints.FromUserIDWrap.KeyValue : true))
															.Where(d => (constraints.ToUserIDWrap != null ? d.ToUserID == constraints.ToUserIDWrap.KeyValue : true)));
					
				    if (queryptr == null) // only return non-zero count, save meory
					{
						var ncount = (int)processed.Count();
						if (ncount > 0)
							returns.Add(new ConstraintsPtr {FkeysIndex = i, ItemCount = ncount});
					}
				    else
				    {
				        var provider = queryptr.Provider as UserAssocInvitationRepoBase.QueryProvider;
				        // The same provider gets a new Source for each constraint set, so the sets
				        // are evaluated one after another.
				        provider.Source = processed;
				        processed = provider.GenQuery(cntx, null, out var isAplicable);
				        if (isAplicable)
						{
						    var ncount = processed.Count();
						    if (ncount > 0)   
							    returns.Add(new ConstraintsPtr {FkeysIndex = i, ItemCount = ncount});
						}
				    	else
				    		throw new Exception("syntax error");
				    }
				}

				return returns.ToArray();
			}
		}

        // Query (Federated by PK, FKeyed by defunique idx)
		//
		public override IEnumerable<UserAssocInvitation> RepoConstraintQuery(CallContext cntx, UserAssocInvitationSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
		    // Like RepoQuery, passes false and returns stored instances; RepoConstraintQueryAll
		    // passes true and returns copies.
		    return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
		}
		
		/// <summary>
		/// Same as _Query but the list is first narrowed by the key constraints; constraints must
		/// be non-null because its wraps are read for every item.
		/// </summary>
		private IEnumerable<UserAssocInvitation> _ConstraintQuery(CallContext cntx, UserAssocInvitationSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
            lock(SyncRoot)
			{
			    if (queryptr == null) // handle case this is simple constrint query, short-circuit method
				{
				    var basequery = DataList.Where(d => (constraints.FromUserIDWrap != null ? d.FromUserID == constraints.FromUserIDWrap.KeyValue : true))
															.Where(d => (constraints.ToUserIDWrap != null ? d.ToUserID == constraints.ToUserIDWrap.KeyValue : true))
															.Select(d => shallowCopy ? d.ShallowCopy() : d);;

				    if (maxcount != null)
                        basequery = basequery.Take((int)maxcount);
                    return basequery.ToList();
				}

			    IEnumerable<UserAssocInvitation> processed = DataList.Where(d => (constraints.FromUserIDWrap != null ? d.FromUserID == constraints.FromUserIDWrap.KeyValue : true))
															.Where(d => (constraints.ToUserIDWrap != null ? d.ToUserID == constraints.ToUserIDWrap.KeyValue : true));
				
				{
				    // make query
					var provider = queryptr.Provider as UserAssocInvitationRepoBase.QueryProvider;
				    provider.Source = processed;
				    processed = provider.GenQuery(cntx, null, out var isAplicable);
				    if (isAplicable)
				    {
						if (maxcount != null)
							processed = processed.Take((int)maxcount);
				        return processed.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList();
					}
				    else 
					    throw new Exception("syntax error");
				}
			}
		}
		
		// query all
		public override IEnumerable<UserAssocInvitation> RepoConstraintQueryAll(CallContext cntx, UserAssocInvitationSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
		    return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
		}

		// Block paging
		public override UserAssocInvitationPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, 
										UserAssocInvitation prevlast, int? maxblocks = null)
        {
            // Splits the query result into pages of pagesize and returns, for up to maxblocks
            // pages, the first and last item of each page. queryptr is required here, and pagesize
            // must be positive because it divides totalItems.
            lock(SyncRoot)
			{
				// resolve query
				IEnumerable<UserAssocInvitation> processed = DataList.Select(d => d);
				// make query
				var provider = queryptr.Provider as UserAssocInvitationRepoBase.QueryProvider;
				provider.Source = processed;
				// prevlast is handed to GenQuery together with the query.
				processed = provider.GenQuery(cntx, prevlast, out var isAplicable);
				if (!isAplicable)
				    throw new Exception("syntax error");

				var totalItems = processed.Count();
				int pblocks;
				int reminditems;
				bool lastBlock;
				// Example with 25 matches and pagesize 10: without maxblocks, reminditems is 5 and
				// pblocks 3 (pages of 10, 10, 5), lastBlock true; with maxblocks 2, 25 exceeds 20,
				// so pblocks is 2, reminditems 0 and lastBlock false.
				if (maxblocks != null)
				{
					if (totalItems > maxblocks * pagesize)
					{				
						pblocks = (int)maxblocks;
						reminditems = 0;
						lastBlock = false; 
						// we take maxblock pages, there may be data, but is bypassed for breivity
					}
					else
					{
						reminditems = totalItems % pagesize;
						if (reminditems != 0)
						{
							pblocks = totalItems / pagesize + 1;
						}
						else
							pblocks = totalItems / pagesize;
						lastBlock = true;
					}
				}
				else
				{
					reminditems = totalItems % pagesize;
					if (reminditems != 0)
					{
						pblocks = totalItems / pagesize + 1;
					}
					else
						pblocks = totalItems / pagesize;

					lastBlock = true;
				}

				var pgblock = new UserAssocInvitationPageBlock();
				pgblock.TotalEntities = totalItems;
				// TotalPages counts every page of the result regardless of maxblocks, e.g. 3 for
				// 25 items in pages of 10.
				pgblock.TotalPages = totalItems % pagesize == 0 ? totalItems / pagesize : totalItems / pagesize + 1;

				if (pblocks > 0)
				{
					var tmplist = new List<UserAssocInvitation>();
				    for (var i = 0; i < pblocks; i++)
				    {
				        // Page i spans indexes i*pagesize to i*pagesize+pgitems-1, and only the
				        // last page may be short; for the 25-item example page 2 has pgitems 5,
				        // first index 20 and last index 24. Each Skip enumerates the processed
				        // sequence again.
				        var pgitems = i < pblocks - 1 ? pagesize : reminditems != 0 ? reminditems : pagesize;
				        var firstitem = i == 0 ? processed.Take(1).Single() : processed.Skip(i * pagesize ).Take(1).Single();
				        tmplist.Add(firstitem.ShallowCopy());
				        var lastitem = processed.Skip(i * pagesize + pgitems - 1).Take(1).Single();
				        tmplist.Add(lastitem.ShallowCopy());
				    }

				    var pgpages = new List<UserAssocInvitationPage>();

				    // tmplist holds first/last pairs in order, so elements i and i+1 form page
				    // i/2.
				    for (var i = 0; i < tmplist.Count; i += 2)
				    {
				        var tmppg = new UserAssocInvitationPage(0);
				        tmppg.Index_ = i / 2;
				        tmppg.FirstItem = tmplist[i];
				        tmppg.LastItem = tmplist[i + 1];
				        pgpages.Add(tmppg);
				    }

					pgblock.IsLastBlock = lastBlock;
					if (maxblocks != null && !pgblock.IsLastBlock)
						pgblock.IsLastBlock = tmplist.Count < maxblocks;
					// Only when this block is flagged last is its final page marked IsLastPage.
					if (pgblock.IsLastBlock)
						if (pgpages.Count > 0)
						   	pgpages[pgpages.Count - 1].IsLastPage = true;
				    pgblock.Pages = pgpages.ToArray();
					pgblock.BlockCount = pgpages.Count;
				}
				else
				{
					// no entities to be retrieved 
					pgblock.BlockCount = 0;
					// With no matches the block still carries one empty page object, BlockCount 0
					// and IsLastBlock true.
					pgblock.IsLastBlock = true;
					pgblock.Pages = new UserAssocInvitationPage[] { new UserAssocInvitationPage(0) };
				}
				
				return pgblock;
			}
        }
		
        
		// Block paging, return items
		public override IEnumerable<UserAssocInvitation> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, 
										UserAssocInvitation prevlast)
        {
            // Returns up to pagesize items of the query result; prevlast is passed to GenQuery as
            // in RepoGetPageBlocks.
            lock(SyncRoot) 
			{
				// resolve query
				IEnumerable<UserAssocInvitation> processed = DataList.Select(d => d);
				// make query
				var provider = queryptr.Provider as UserAssocInvitationRepoBase.QueryProvider;
				provider.Source = processed;
				processed = provider.GenQuery(cntx, prevlast, out var isAplicable);
				if (!isAplicable)
				    throw new Exception("syntax error");

				// Take caps both branches at pagesize items. The items are listed under the lock,
				// but the copying Select is lazy, so ShallowCopy runs when the caller enumerates
				// the result.
				var toreturn = (processed.Count() > pagesize ? processed.Select(d => d).Take(pagesize).ToList() : processed.ToList())
				                .Select(d => d.ShallowCopy());

				return toreturn;
			}
        }

        /// <summary>
        /// One lock object shared by all instances, matching the static list it guards.
        /// </summary>
        private static object SyncRoot = new object();

        /// <summary>
        /// Backing store for DataList; stays null until DataList is first read.
        /// </summary>
        internal static List<UserAssocInvitation> _dataList = null;

    }

}


#pragma warning restore 1591
