/*
 * Keeps ShortMessageAudience records, each keyed by the pair MsgID and UserID, in a static
 * in-memory list shared by every instance and guarded by one static lock. RepoAddOrUpdate first
 * saves any changed or unsaved ShortMessage and User references through their own repositories,
 * then checks that both foreign keys exist in ShortMessageRepo.DataList and UserRepo.DataList, and
 * finally inserts a ShallowCopy result or merges vote and lock changes into the stored match.
 * Queries, counts and paging build on the same list, optionally filtered and ordered by the
 * QueryProvider that a SortToken carries. InitRelationship and ResetRelationship wire or clear the
 * lazy loaders that resolve each record's message and user from the other repositories' lists.
 */
namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    using GarreLix;
    using GarreLix.RDB.Data;

    public class ShortMessageAudienceRepo : ShortMessageAudienceRepoBase
    {
        /// <summary>
        /// Created on first read of this property; until then _dataList stays null, which
        /// InitRelationship and ResetRelationship test so they can skip all work.
        /// </summary>
        internal static List<ShortMessageAudience> DataList { get { return _dataList == null ? (_dataList = new List<ShortMessageAudience>()) : _dataList; } }
        /// <summary>
        /// Static, so one lock serializes writes and reads across every instance of this
        /// repository.
        /// </summary>
        private static object SyncRoot = new object();

        internal static List<ShortMessageAudience> _dataList = null;

        /// <summary>
        /// Gives every stored record lazy loaders for its message and user. Each key is copied into
        /// a local before the lambda is built, so a loader keeps the key the record had when it was
        /// wired. SingleOrDefault in a loader throws if the target list holds two items with that
        /// ID.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null)
                return;

            foreach(var item in _dataList.Select(d => d))
            {
                var e_MsgID = item.MsgID;
                item.AutoLoadShortMessageRef = () => ShortMessageRepo.DataList.Where(d => d.ID == e_MsgID).SingleOrDefault();
                var e_UserID = item.UserID;
                item.AutoLoadUserRef = () => UserRepo.DataList.Where(d => d.ID == e_UserID).SingleOrDefault();
                item.DistinctString = null;
            }
        }

        /// <summary>
        /// Undoes InitRelationship: drops both resolved references and both lazy loaders from every
        /// stored record, and clears DistinctString.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null)
                return;

            foreach(var d in _dataList.Select(d => d))
            {
                d.DistinctString = null;
                d.ShortMessageRef = null;
                d.AutoLoadShortMessageRef = null;
                d.DistinctString = null;
                d.UserRef = null;
                d.AutoLoadUserRef = null;
            }
        }

        /// <summary>
        /// No join member is reported for any member name or property set.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

        /// <summary>
        /// Reports the repository as existing without checking anything.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }

        /// <summary>
        /// Holds SyncRoot for the whole add or update, including the nested RepoAddOrUpdate calls
        /// made on the message and user repositories.
        /// </summary>
        public override ShortMessageAudienceUpdateResult RepoAddOrUpdate(CallContext cntx, ShortMessageAudience entity)
        {
            lock(SyncRoot) { return _repoAddOrUpdate(cntx, entity); }
        }

        /// <summary>
        /// Steps run in a fixed order: save the referenced message, save the referenced user, check
        /// both foreign keys, then insert or merge. Each failing step returns early, and OpStatus
        /// collects status bits by OR, so one result can carry, for example, both ForeKeyModified
        /// and Added.
        /// </summary>
        private ShortMessageAudienceUpdateResult _repoAddOrUpdate(CallContext cntx, ShortMessageAudience entity)
        {
            var res = new ShortMessageAudienceUpdateResult { UpdatedItem = entity };

            // Only a message reference that is changed or not yet persisted is saved first. A
            // conflict or a missing UpdatedItem returns IntegrityVoilation with entity as
            // ConflictItem; a sub-status with Failed, Ignored, IntegrityVoilation or NotFound
            // returns IntegrityVoilation and copies that status into RelatedOpStatus.
            if(entity.ShortMessageRef != null && (entity.ShortMessageRef.IsEntityChanged || entity.ShortMessageRef.IsPersisted == false))
            {
                var subrepo = base.RDBContext.CreateShortMessageRepo();
                var subres = subrepo.RepoAddOrUpdate(cntx, entity.ShortMessageRef);
                if(subres.ConflictItem != null || subres.UpdatedItem == null)
                {
                    res.OpStatus |= (short)SyncOpStatus.IntegrityVoilation;
                    res.ConflictItem = entity;
                    return res;
                }
                else if ((subres.OpStatus & (short)SyncOpStatus.Failed) != 0 || (subres.OpStatus & (short)SyncOpStatus.Ignored) != 0 || (subres.OpStatus & (short)SyncOpStatus.IntegrityVoilation) != 0 || (subres.OpStatus & (short)SyncOpStatus.NotFound) != 0)
                {
                    res.OpStatus |= (short)SyncOpStatus.IntegrityVoilation;
                    res.RelatedOpStatus = subres.OpStatus;
                    return res;
                }
                else if(entity.MsgID != subres.UpdatedItem.ID)
                {
                    // The saved message's ID becomes this record's MsgID, so if MsgID was "" and
                    // the message was stored as "m1", MsgID is now "m1". ForeKeyModified is raised
                    // only when the sub-save reported NewKey.
                    entity.MsgID = subres.UpdatedItem.ID;
                    if(((subres.OpStatus) & (short)SyncOpStatus.NewKey) != 0)
                        res.OpStatus |= (short)SyncOpStatus.ForeKeyModified;
                }

                
            }
            // Same sequence as for the message reference, applied to the user and UserID.
            if(entity.UserRef != null && (entity.UserRef.IsEntityChanged || entity.UserRef.IsPersisted == false))
            {
                var subrepo = base.RDBContext.CreateUserRepo();
                var subres = subrepo.RepoAddOrUpdate(cntx, entity.UserRef);
                if(subres.ConflictItem != null || subres.UpdatedItem == null)
                {
                    res.OpStatus |= (short)SyncOpStatus.IntegrityVoilation;
                    res.ConflictItem = entity;
                    return res;
                }
                else if ((subres.OpStatus & (short)SyncOpStatus.Failed) != 0 || (subres.OpStatus & (short)SyncOpStatus.Ignored) != 0 || (subres.OpStatus & (short)SyncOpStatus.IntegrityVoilation) != 0 || (subres.OpStatus & (short)SyncOpStatus.NotFound) != 0)
                {
                    res.OpStatus |= (short)SyncOpStatus.IntegrityVoilation;
                    res.RelatedOpStatus = subres.OpStatus;
                    return res;
                }
                else if(entity.UserID != subres.UpdatedItem.ID)
                {
                    entity.UserID = subres.UpdatedItem.ID;
                    if(((subres.OpStatus) & (short)SyncOpStatus.NewKey) != 0)
                        res.OpStatus |= (short)SyncOpStatus.ForeKeyModified;
                }

                
            }
            // The foreign key must name an item already in ShortMessageRepo.DataList. With
            // IgnoreInvalideItems the method returns Ignored here, before the dirty flags at the
            // end are cleared; otherwise it throws.
            if(ShortMessageRepo.DataList.Where(d => d.ID == entity.MsgID).SingleOrDefault() == null)
            {
                if(cntx.IgnoreInvalideItems)
                {
                    res.OpStatus |= (short)SyncOpStatus.Ignored;
                    return res;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }
            // Same check for UserID against UserRepo.DataList, with the same Ignored or throw
            // outcome.
            if(UserRepo.DataList.Where(d => d.ID == entity.UserID).SingleOrDefault() == null)
            {
                if(cntx.IgnoreInvalideItems)
                {
                    res.OpStatus |= (short)SyncOpStatus.Ignored;
                    return res;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            entity.NormalizeValues();
            
            // SingleOrDefault throws if two stored records share the same MsgID and UserID pair.
            var match = DataList.Where(d => d.MsgID == entity.MsgID && d.UserID == entity.UserID).SingleOrDefault();
            if(match == null)
            {
                if(String.IsNullOrEmpty(entity.MsgID))
                    entity.MsgID = Guid.NewGuid().ToString();
                if(String.IsNullOrEmpty(entity.UserID))
                    entity.UserID = Guid.NewGuid().ToString();

                // The list receives what ShallowCopy returns, and the loaders and flags below are
                // set on that stored item rather than on entity.
                match = entity.ShallowCopy();
                
                DataList.Add(match);

                {
                    // Keys are copied into locals so each loader keeps the key the record was
                    // stored under.
                    var e_MsgID = match.MsgID;
                    match.AutoLoadShortMessageRef = () => ShortMessageRepo.DataList.Where(d => d.ID == e_MsgID).SingleOrDefault();
                    var e_UserID = match.UserID;
                    match.AutoLoadUserRef = () => UserRepo.DataList.Where(d => d.ID == e_UserID).SingleOrDefault();
                    match.IsPersisted = true;
                    match.IsEntityChanged = false;
                    match.DistinctString = null;
                }
                

                res.OpStatus |= (short)SyncOpStatus.Added;
                // The event is raised with the caller's entity, not the stored item.
                RDBContext.OnEntityUpdated(EntitySetType.ShortMessageAudience, res.OpStatus, entity);

                
            }
            else
            {
                // Only VoteCount and LockIt count as changes; any other modified field does not
                // make countChange true.
                var countChange = entity.IsVoteCountModified || entity.IsLockItModified;
                // An existing record may be touched when entity is persisted, when
                // OverrideExisting is set, or when nothing countable changed. Example: a new
                // entity with IsPersisted false and VoteCount modified, keyed like a stored
                // record, without OverrideExisting, ends in the else branch.
                if(entity.IsPersisted || cntx.OverrideExisting || !countChange)
                {
                    // The scan only confirms the key pair is in the list; the work inside acts on
                    // match, found earlier.
                    for(int i  = 0; i < DataList.Count; i++)
                    {
                        if(DataList[i].MsgID == entity.MsgID  && DataList[i].UserID == entity.UserID )
                        {
                            if(countChange)
                            {
                                // MergeChanges is given entity and the stored match, after which
                                // the stored item's two modified flags are cleared and Modified is
                                // reported.
                                ShortMessageAudience.MergeChanges(entity, match);
                                match.IsVoteCountModified = false;
                                match.IsLockItModified = false;
                                res.OpStatus |= (short)SyncOpStatus.Modified;
                                RDBContext.OnEntityUpdated(EntitySetType.ShortMessageAudience, res.OpStatus, entity);
                            }
                            else
                            if((res.OpStatus & (short)SyncOpStatus.Updated) == 0)
                                    res.OpStatus |= (short)SyncOpStatus.AlreadyManaged;
                            break;
                        }
                    }
                }
                else
                {
                    // Unlike the Ignored returns above, the Failed path does not return, so the
                    // flag clearing below still runs on entity.
                    if(cntx.IgnoreInvalideItems)
                        res.OpStatus |= (short)SyncOpStatus.Failed;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
            }
            
            //Clear dirty flags anyway
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsVoteCountModified = false;
            entity.IsLockItModified = false;

            return res;
        }





        /// <summary>
        /// Holds SyncRoot for the whole search and removal.
        /// </summary>
        public override void RepoRemove(CallContext cntx, ShortMessageAudience entity)
        {
            lock(SyncRoot) { _repoRemove(cntx, entity); }
        }

        /// <summary>
        /// Removes the first record whose key pair matches. Its lazy loaders are cleared before
        /// removal; when no record matches, nothing changes and no event is raised.
        /// </summary>
        private void _repoRemove(CallContext cntx, ShortMessageAudience entity)
        {
            int targIndex = -1;
            for(int i = 0; i < DataList.Count; i++)
            {
                if(DataList[i].MsgID == entity.MsgID  && DataList[i].UserID == entity.UserID )
                {
                    {
                        targIndex = i;
                        break;
                    }
                }
            }
            if(targIndex != -1)
            {
                DataList[targIndex].AutoLoadShortMessageRef = null;
                DataList[targIndex].AutoLoadUserRef = null;
                
                DataList.RemoveAt(targIndex);
                RDBContext.OnEntityUpdated(EntitySetType.ShortMessageAudience, (short)SyncOpStatus.Removed, entity);
            }
        }

        /// <summary>
        /// Returns the ShallowCopy result of the single match, or null when none exists; a
        /// duplicated key pair makes SingleOrDefault throw.
        /// </summary>
        public override ShortMessageAudience RepoLookupByKey(CallContext cntx, string _MsgID, string _UserID)
        {
            lock(SyncRoot) { return DataList.Where(d => d.MsgID == _MsgID && d.UserID == _UserID).Select(d => d.ShallowCopy()).SingleOrDefault(); }
        }

        /// <summary>
        /// Looks up the record, then loads what it depends on. A null lookup passes through both
        /// loaders unchanged, since RepoLoadDependOnsRecurs returns on null and
        /// RepoLoadDependentsRecurs has no body, so null is returned.
        /// </summary>
        public override ShortMessageAudience RepoLoadEntityGraphRecurs(CallContext cntx, string _MsgID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            var entity = RepoLookupByKey(cntx, _MsgID,  _UserID);
            RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
            return entity;
        }

        /// <summary>
        /// Filters on both key fields like RepoLookupByKey but returns a list of ShallowCopy
        /// results, empty when nothing matches.
        /// </summary>
        public override List<ShortMessageAudience> RepoLookupByNature(CallContext cntx, string _MsgID, string _UserID)
        {
            lock(SyncRoot) { return DataList.Where(d => d.MsgID == _MsgID && d.UserID == _UserID).Select(d => d).ToList()
                .Select(d => d.ShallowCopy()).ToList(); }
        }




        /// <summary>
        /// Returns a ShallowCopy of the message whose ID equals entity.MsgID, or null when there is
        /// none.
        /// </summary>
        public override ShortMessage LoadUpperShortMessageRef(CallContext cntx, ShortMessageAudience entity)
        {
            lock(SyncRoot) { return ShortMessageRepo.DataList.Where(d => d.ID == entity.MsgID).Select(d => d.ShallowCopy()).SingleOrDefault(); }
        }

        /// <summary>
        /// Returns a ShallowCopy of the user whose ID equals entity.UserID, or null when there is
        /// none.
        /// </summary>
        public override User LoadUpperUserRef(CallContext cntx, ShortMessageAudience entity)
        {
            lock(SyncRoot) { return UserRepo.DataList.Where(d => d.ID == entity.UserID).Select(d => d.ShallowCopy()).SingleOrDefault(); }
        }





        /// <summary>
        /// For the message and then the user, unless that set type is in excludedSets: fill the
        /// reference if null, load message data if needed, and recurse upward through that
        /// repository. When futherDrillSets has an entry for the set type, that parent's dependents
        /// are also loaded.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, ShortMessageAudience entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if(entity == null)
            return;

            if (excludedSets == null || excludedSets.Contains(EntitySetType.ShortMessage) == false)
            {
                var subrepo = new ShortMessageRepo();

                if(entity.ShortMessageRef == null)
                    entity.ShortMessageRef = LoadUpperShortMessageRef(cntx, entity);
                if(entity.ShortMessageRef.IsMsgDataLoaded == false)
                {
                    // The message data is taken from Item1 of the tuple that RepoLoadEntityMsgData
                    // returns, and IsMsgDataLoaded is set so later calls skip this load.
                    entity.ShortMessageRef.MsgData = subrepo.RepoLoadEntityMsgData(cntx, entity.ShortMessageRef.ID).Item1;
                    entity.ShortMessageRef.IsMsgDataLoaded = true;
                }

                subrepo.RepoLoadDependOnsRecurs(cntx, entity.ShortMessageRef, excludedSets, futherDrillSets);

                if(futherDrillSets != null)
                {
                    // SingleOrDefault throws if futherDrillSets holds more than one entry for
                    // ShortMessage.
                    var selSet = futherDrillSets.Where(d => d.SetType == EntitySetType.ShortMessage).SingleOrDefault();
                    if(selSet != null)
                    {
                        // The blacklist is a new list, so excludedSets is not modified. Adding
                        // ShortMessageAudience keeps the walk down from the message from coming
                        // back into this set, and RelatedSets from the entry are excluded as well.
                        var iloopBlackList = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        iloopBlackList.Add(EntitySetType.ShortMessageAudience);
                        
                        if(selSet.RelatedSets != null && selSet.RelatedSets.Length > 0)
                            iloopBlackList.AddRange(selSet.RelatedSets);

                        subrepo.RepoLoadDependentsRecurs(cntx, entity.ShortMessageRef, iloopBlackList.ToArray(), futherDrillSets);
                    }
                }
            }
            if (excludedSets == null || excludedSets.Contains(EntitySetType.User) == false)
            {
                var subrepo = new UserRepo();

                if(entity.UserRef == null)
                    entity.UserRef = LoadUpperUserRef(cntx, entity);

                subrepo.RepoLoadDependOnsRecurs(cntx, entity.UserRef, excludedSets, futherDrillSets);

                if(futherDrillSets != null)
                {
                    var selSet = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
                    if(selSet != null)
                    {
                        // Same blacklist construction for the walk down from the user.
                        var iloopBlackList = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        iloopBlackList.Add(EntitySetType.ShortMessageAudience);
                        
                        if(selSet.RelatedSets != null && selSet.RelatedSets.Length > 0)
                            iloopBlackList.AddRange(selSet.RelatedSets);

                        subrepo.RepoLoadDependentsRecurs(cntx, entity.UserRef, iloopBlackList.ToArray(), futherDrillSets);
                    }
                }
            }
        }
        /// <summary>
        /// Has no body, so calls to it load nothing.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, ShortMessageAudience entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
        }
        /// <summary>
        /// With no queryptr every record is counted. Otherwise the provider's Source must be set
        /// before GenQuery, which builds its sequence from Source; passVal false turns into a
        /// "syntax error" exception.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock(SyncRoot)
			{
				IEnumerable<ShortMessageAudience> src = DataList.Select(d => d);

                if(queryptr == null)
                    return src.Count();

                var prov = queryptr.Provider as QueryProvider;
                prov.Source = src;

                bool passVal = false;
                src = prov.GenQuery(cntx, null, out passVal);
                if(passVal)
                {
                    return src.Count();
                }
                else
                    throw new Exception("syntax error");
			}
        }

        /// <summary>
        /// Passes shallowCopy false, so the returned items are the stored objects themselves;
        /// RepoQueryAll passes true and returns ShallowCopy results.
        /// </summary>
        public override IEnumerable<ShortMessageAudience> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, false);
        }

        /// <summary>
        /// The returned sequence is built while the lock is held: filtering, Take and ShallowCopy
        /// run before the lock is released.
        /// </summary>
        private IEnumerable<ShortMessageAudience> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock(SyncRoot)
			{
				IEnumerable<ShortMessageAudience> src = null;
                if(queryptr == null)
                {
                    // The shallowCopy flag is tested per item inside Select; Take then limits the
                    // result in list order.
                    src = DataList.Select(d => shallowCopy ? d.ShallowCopy() : d);
                    if(maxcount.HasValue)
                        src = src.Take(maxcount.Value);
                    return src.ToList();
                }

                // With a query, maxcount is applied after GenQuery, so it limits the filtered and
                // ordered sequence: maxcount 10 keeps the first 10 items in provider order.
                src = DataList.Select(d => d);

                var prov = queryptr.Provider as QueryProvider;
                prov.Source = src;

                bool passVal = false;
                src = prov.GenQuery(cntx, null, out passVal);
                if(passVal)
                {
                    if(maxcount.HasValue)
                        src = src.Take(maxcount.Value);
                    return src.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList();
                }
                else
                    throw new Exception("syntax error");
			}
        }

        public override IEnumerable<ShortMessageAudience> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, true);
        }

        /// <summary>
        /// A null MsgIDWrap or UserIDWrap leaves that field unfiltered; with both set only the
        /// exact key pair is counted.
        /// </summary>
        public override long RepoConstraintQueryCount(CallContext cntx, ShortMessageAudienceSetConstraints constraints, SortToken queryptr)
        {
            lock(SyncRoot)
			{
				var src = DataList.Where(d => 
                    (constraints.MsgIDWrap == null || (d.MsgID == constraints.MsgIDWrap.KeyValue)) &&
                    (constraints.UserIDWrap == null || (d.UserID == constraints.UserIDWrap.KeyValue)));

                if(queryptr == null)
                {
                    return src.Count();
                }

                var prov = queryptr.Provider as QueryProvider;
                prov.Source = src;

                bool passVal = false;
                src = prov.GenQuery(cntx, null, out passVal);
                if(passVal)
                    return src.Count();
                else
                    throw new Exception("syntax error");
			}
        }

        /// <summary>
        /// Each constraint set is evaluated in turn, reassigning the same provider's Source each
        /// time. Only sets with at least one match are reported: with three sets where only the
        /// second matches 4 records, the result is one entry with FkeysIndex 1 and ItemCount 4.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, ShortMessageAudienceSetConstraints[] cnstSets, SortToken queryptr)
        {
            lock(SyncRoot)
			{
                List<ConstraintsPtr> res = new List<ConstraintsPtr>();

                for(int i = 0; i < cnstSets.Length; i++)
                {
                    var constraints = cnstSets[i];

                    var src = DataList.Where(d => 
                        (constraints.MsgIDWrap == null || (d.MsgID == constraints.MsgIDWrap.KeyValue)) &&
                        (constraints.UserIDWrap == null || (d.UserID == constraints.UserIDWrap.KeyValue)));

                    if(queryptr == null)
                    {
                        var countRes = src.Count();
                        if(countRes > 0)
                            res.Add(new ConstraintsPtr{ FkeysIndex = i, ItemCount = countRes });
                    }
                    else
                    {
                        var prov = queryptr.Provider as QueryProvider;
                        prov.Source = src;

                        bool passVal = false;
                        src = prov.GenQuery(cntx, null, out passVal);
                        if(passVal)
                        {
                            var countRes = src.Count();
                            if(countRes > 0)
                                res.Add(new ConstraintsPtr{ FkeysIndex = i, ItemCount = countRes });
                        }
                        else
                            throw new Exception("syntax error");
                    }
                }

                return res.ToArray();
			}
        }




        /// <summary>
        /// Passes shallowCopy false, returning stored objects; RepoConstraintQueryAll passes true.
        /// </summary>
        public override IEnumerable<ShortMessageAudience> RepoConstraintQuery(CallContext cntx, ShortMessageAudienceSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }

        private IEnumerable<ShortMessageAudience> _ConstraintQuery(CallContext cntx, ShortMessageAudienceSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock(SyncRoot)
			{
                IEnumerable<ShortMessageAudience> src = null;

                if(queryptr == null)
                {
                    // Without a query the constraint filter alone decides the records, and
                    // maxcount is applied after the copy step.
                    src = DataList.Where(d => 
                        (constraints.MsgIDWrap == null || (d.MsgID == constraints.MsgIDWrap.KeyValue)) &&
                        (constraints.UserIDWrap == null || (d.UserID == constraints.UserIDWrap.KeyValue))).Select(d => shallowCopy ? d.ShallowCopy() : d);

                    if(maxcount.HasValue)
                        src = src.Take(maxcount.Value);
                    return src.ToList();
                }

                // With a query the constraint-filtered records become the provider's Source, and
                // maxcount is applied after GenQuery.
                src = DataList.Where(d => 
                        (constraints.MsgIDWrap == null || (d.MsgID == constraints.MsgIDWrap.KeyValue)) &&
                        (constraints.UserIDWrap == null || (d.UserID == constraints.UserIDWrap.KeyValue)));
                
                var prov = queryptr.Provider as QueryProvider;
                prov.Source = src;

                bool passVal = false;
                src = prov.GenQuery(cntx, null, out passVal);
                if(passVal)
                {
                    if(maxcount.HasValue)
                        src = src.Take(maxcount.Value);
                    return src.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList();
                }
                else
                    throw new Exception("syntax error");
			}
        }

        public override IEnumerable<ShortMessageAudience> RepoConstraintQueryAll(CallContext cntx, ShortMessageAudienceSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
        }

        /// <summary>
        /// Splits the query result into pages of pagesize and returns, for each page, copies of its
        /// first and last items as watermarks. queryptr must be given, and prevlast is passed to
        /// GenQuery. pagesize must be positive, since the modulo below throws DivideByZeroException
        /// on zero.
        /// </summary>
        public override ShortMessageAudiencePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, ShortMessageAudience prevlast, int? maxblocks = null)
        {
            lock(SyncRoot)
			{
                IEnumerable<ShortMessageAudience> src = DataList.Select(d => d);

                var prov = queryptr.Provider as QueryProvider;
                prov.Source = src;

                bool passVal = false;
                src = prov.GenQuery(cntx, prevlast, out passVal);
                if(!passVal)
                    throw new Exception("syntax error");
                
                int totalItems = src.Count();

                int numBlocks = -1;
                int numTotalBlocks = -1;
                int spareCount = -1;
                bool isLastBlock = false;

                // Example with pagesize 10 and 25 items: without maxblocks, spareCount is 5,
                // numBlocks 3 and isLastBlock true. With maxblocks 2, 25 exceeds 20, so numBlocks
                // is 2, spareCount 0 and isLastBlock false.
                if(maxblocks.HasValue)
                {
                    if(totalItems > (maxblocks.Value * pagesize))
                    {
                        numBlocks = maxblocks.Value;
                        spareCount = 0;
                        isLastBlock = false;
                    }
                    else
                    {
                        spareCount = totalItems % pagesize;
                        numBlocks = spareCount != 0 ? (totalItems)/pagesize + 1 : (totalItems)/pagesize;
                        isLastBlock = true;
                    }
                }
                else
                {
                    spareCount = totalItems % pagesize;
                    numBlocks = spareCount != 0 ? (totalItems)/pagesize + 1 : (totalItems)/pagesize;
                    isLastBlock = true;
                }

                var res = new ShortMessageAudiencePageBlock();
                res.TotalEntities = totalItems;
                // Ceiling of totalItems over pagesize, so 25 items at 10 per page gives 3.
                res.TotalPages = totalItems % pagesize == 0 ? totalItems / pagesize : totalItems / pagesize + 1;

                if(numBlocks > 0)
                {
                    List<ShortMessageAudience> watermarks = new List<ShortMessageAudience>();
                    for(int i = 0; i < numBlocks; i++)
                    {
                        // Every page is full except possibly the final block, which takes
                        // spareCount when non-zero. For 25 items, block 2 takes 5, so its last
                        // item is at index 2*10+5-1 = 24.
                        int take = i < (numBlocks - 1) ? pagesize : spareCount == 0 ? pagesize : spareCount;

                        //Get first element of the block.
                        var firstItem = i == 0 ? src.Take(1).Single() : src.Skip(i * pagesize).Take(1).Single();
                        // Each Skip and Take enumerates src again, so the provider's sequence is
                        // evaluated once per watermark.
                        watermarks.Add(firstItem.ShallowCopy());

                        //Get last element of the block.
                        var lastItem = src.Skip(i * pagesize + take - 1).Take(1).Single();
                        watermarks.Add(lastItem.ShallowCopy());
                    }

                    List<ShortMessageAudiencePage> blocks = new List<ShortMessageAudiencePage>();

                    // Watermarks come in pairs: entry 2k is page k's first item and entry 2k+1 its
                    // last, so Index_ is i/2.
                    for(int i = 0; i < watermarks.Count; i += 2)
                    {
                        ShortMessageAudiencePage block = new ShortMessageAudiencePage(0);
                        block.Index_ = i / 2;
                        block.FirstItem = watermarks[i];
                        block.LastItem = watermarks[i + 1];
                        blocks.Add(block);
                    }

                    // With maxblocks 2 and more items than fit, watermarks.Count is 4, so the
                    // check below compares 4 with 2 and IsLastBlock stays false.
                    res.IsLastBlock = isLastBlock;
                    
                    //Being conservative here, as we could not ascertain whether or not this is last block
                    if(maxblocks != null && res.IsLastBlock == false)
                        res.IsLastBlock = watermarks.Count < maxblocks.Value;

                    // Only the final page of a last block is flagged IsLastPage.
                    if(res.IsLastBlock && blocks.Count > 0)
                        blocks[blocks.Count - 1].IsLastPage = true;

                    res.Pages = blocks.ToArray();
                    res.BlockCount = blocks.Count;
                }
                else
                {
                    // An empty result still returns one blank page with BlockCount 0 and
                    // IsLastBlock true.
                    res.BlockCount = 0;
                    res.IsLastBlock = true;
                    res.Pages = new ShortMessageAudiencePage[]{new ShortMessageAudiencePage(0)};
                    
                }
                
                return res;
			}
        }

        /// <summary>
        /// Returns at most pagesize items from the sequence GenQuery builds with prevlast. The
        /// outer Select is not materialized, so ShallowCopy runs when the caller enumerates, after
        /// SyncRoot has been released.
        /// </summary>
        public override IEnumerable<ShortMessageAudience> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, ShortMessageAudience prevlast)
        {
            lock(SyncRoot)
			{
                IEnumerable<ShortMessageAudience> src = DataList.Select(d => d);

                var prov = queryptr.Provider as QueryProvider;
                prov.Source = src;

                bool passVal = false;
                src = prov.GenQuery(cntx, prevlast, out passVal);
                if(!passVal)
                    throw new Exception("syntax error");

                // Count enumerates src once, and the following ToList enumerates it again.
                var wrapped = src.Count() > pagesize ? src.Select(d => d).Take(pagesize).ToList() : src.ToList();
                
                return wrapped.Select(d => d.ShallowCopy());
                
			}
        }
    }
}
