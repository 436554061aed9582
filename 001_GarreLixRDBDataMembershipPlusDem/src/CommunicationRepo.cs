/*
 * Keeps Communication records in a process-wide static list and implements the repository contract
 * over it: add or update, remove, key lookups, comment access, parent loading, filtered queries,
 * counts and page spans. Reads and writes of that list run inside the static SyncRoot lock, and
 * query results are built into lists before the lock is released. Each stored item points to an
 * Application_, a CommunicationType and a User through ID fields. Lazy-load delegates bound to
 * those IDs are set when an item is added or when InitRelationship runs, and are cleared by
 * ResetRelationship or removal. Saving first saves any changed attached parents through their own
 * repositories, then checks that all three foreign keys resolve before the list is touched.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{

    public class CommunicationRepo : CommunicationRepoBase
    {
        /// <summary>
        /// A single static lock shared by every instance of this repository, because the data it
        /// guards (_dataList) is also static; creating new CommunicationRepo objects does not give
        /// them separate stores or separate locks.
        /// </summary>
        private static object SyncRoot = new object();

        /// <summary>
        /// The backing store for all Communication records; null until DataList is first read,
        /// which lets InitRelationship and ResetRelationship tell an unused store from an empty
        /// one.
        /// </summary>
        internal static List<Communication> _dataList = null;
        internal static List<Communication> DataList
        {
            // Creates the list on first access, so callers never see null; the check-then-assign
            // is not itself locked, so first access is expected to happen inside SyncRoot or
            // before concurrent use.
            get { return _dataList ?? (_dataList = new List<Communication>()); }
        }

        /// <summary>
        /// Rebinds the three lazy-load delegates on every stored item and clears its cached
        /// DistinctString; does nothing when the store has never been created.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null) return;

            foreach (var d in _dataList.Where(d => true))
            {
                // The key is copied into a local before the lambda is built, so the delegate keeps
                // looking up the ID the item had at bind time even if d.ApplicationID is changed
                // later; SingleOrDefault returns null when no parent has that ID and throws if two
                // do.
                var e_ApplicationID = d.ApplicationID;
                d.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d1 => d1.ID == e_ApplicationID)
                    .SingleOrDefault();

                var e_TypeID = d.TypeID;
                d.AutoLoadCommunicationTypeRef = () => CommunicationTypeRepo.DataList.Where(d1 => d1.ID == e_TypeID)
                    .SingleOrDefault();

                var e_UserID = d.UserID;
                d.AutoLoadUserRef = () => UserRepo.DataList.Where(d1 => d1.ID == e_UserID)
                    .SingleOrDefault();

                d.DistinctString = null;
            }
        }

        /// <summary>
        /// Strips every stored item of its attached parent objects and the delegates that would
        /// reload them, so items hold no parent links until InitRelationship or a fresh add binds
        /// them again.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null) return;

            foreach (var d in _dataList.Where(d => true))
            {
                d.DistinctString = null;
                d.Application_Ref = null;
                d.AutoLoadApplication_Ref = null;

                d.DistinctString = null;
                d.CommunicationTypeRef = null;
                d.AutoLoadCommunicationTypeRef = null;

                d.DistinctString = null;
                d.UserRef = null;
                d.AutoLoadUserRef = null;
            }
        }

        #region CommunicationRepoBase Implementation

        /// <summary>
        /// Always returns null: this in-memory repository supplies no join for any member name or
        /// property set.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

        /// <summary>
        /// The store is an in-memory list that is created on demand, so it is reported as existing
        /// in every case.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }

        /// <summary>
        /// Takes the class-wide lock for the whole save, including the nested parent saves, so no
        /// other add, remove or query on this list can interleave with it.
        /// </summary>
        public override CommunicationUpdateResult RepoAddOrUpdate(CallContext cntx, Communication entity)
        {
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }
        
        /// <summary>
        /// Works in three stages: save changed parents and copy their keys, verify all three
        /// foreign keys resolve, then insert or merge into DataList. An early return leaves the
        /// list untouched and reports why through OpStatus, ConflictItem or RelatedOpStatus.
        /// </summary>
        private CommunicationUpdateResult _repoAddOrUpdate(CallContext cntx, Communication entity)
        {
            var updt = new CommunicationUpdateResult { UpdatedItem = entity };

            // A parent is saved only when it is attached and either changed or not yet persisted;
            // this runs before the foreign key checks below so the key taken from the saved parent
            // is the one that gets verified.
            if ((entity.Application_Ref != null) && (entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted))
            {
                var pRepo = RDBContext.CreateApplication_Repo();
                var pResult = pRepo.RepoAddOrUpdate(cntx, entity.Application_Ref);
                // A parent save that yields a conflict item or no updated item aborts the whole
                // save; ConflictItem is this Communication, not the parent, so callers see which
                // record failed.
                if ((pResult.ConflictItem != null) || (pResult.UpdatedItem == null))
                {
                    updt.OpStatus |= EntityUpdateStatus.Conflicted;
                    updt.ConflictItem = entity;
                    return updt;
                }
                // Any of these four flags on the parent's result counts as a failure for this
                // record as well, and the parent's full status is passed back in RelatedOpStatus
                // so the caller can see the actual cause.
                if (((pResult.OpStatus & EntityUpdateStatus.OverrideNotAllowed) != 0) ||
                    ((pResult.OpStatus & EntityUpdateStatus.NotApplicable) != 0) ||
                    ((pResult.OpStatus & EntityUpdateStatus.Conflicted) != 0) ||
                    ((pResult.OpStatus & EntityUpdateStatus.RejectedRDBErrors) != 0))
                {
                    updt.OpStatus |= EntityUpdateStatus.Conflicted;
                    updt.RelatedOpStatus = pResult.OpStatus;
                    return updt;
                }
                // The saved parent's ID becomes the foreign key. ForeignKeyUpdated is raised only
                // when the parent reported NewKeyAssigned; a key that differs for any other reason
                // is still copied but not flagged.
                if (entity.ApplicationID != pResult.UpdatedItem.ID)
                {
                    entity.ApplicationID = pResult.UpdatedItem.ID;
                    if ((pResult.OpStatus & EntityUpdateStatus.NewKeyAssigned) != 0)
                        updt.OpStatus |= EntityUpdateStatus.ForeignKeyUpdated;
                }
            }

            // Same save-then-copy-key sequence as for the Application_ parent, applied to the
            // CommunicationType reference and the TypeID key.
            if ((entity.CommunicationTypeRef != null) && (entity.CommunicationTypeRef.IsEntityChanged || !entity.CommunicationTypeRef.IsPersisted))
            {
                var pRepo = RDBContext.CreateCommunicationTypeRepo();
                var pResult = pRepo.RepoAddOrUpdate(cntx, entity.CommunicationTypeRef);
                if ((pResult.ConflictItem != null) || (pResult.UpdatedItem == null))
                {
                    updt.OpStatus |= EntityUpdateStatus.Conflicted;
                    updt.ConflictItem = entity;
                    return updt;
                }
                if (((pResult.OpStatus & EntityUpdateStatus.OverrideNotAllowed) != 0) ||
                    ((pResult.OpStatus & EntityUpdateStatus.NotApplicable) != 0) ||
                    ((pResult.OpStatus & EntityUpdateStatus.Conflicted) != 0) ||
                    ((pResult.OpStatus & EntityUpdateStatus.RejectedRDBErrors) != 0))
                {
                    updt.OpStatus |= EntityUpdateStatus.Conflicted;
                    updt.RelatedOpStatus = pResult.OpStatus;
                    return updt;
                }
                if (entity.TypeID != pResult.UpdatedItem.ID)
                {
                    entity.TypeID = pResult.UpdatedItem.ID;
                    if ((pResult.OpStatus & EntityUpdateStatus.NewKeyAssigned) != 0)
                        updt.OpStatus |= EntityUpdateStatus.ForeignKeyUpdated;
                }
            }

            // Same sequence again for the User reference and the UserID key.
            if ((entity.UserRef != null) && (entity.UserRef.IsEntityChanged || !entity.UserRef.IsPersisted))
            {
                var pRepo = RDBContext.CreateUserRepo();
                var pResult = pRepo.RepoAddOrUpdate(cntx, entity.UserRef);
                if ((pResult.ConflictItem != null) || (pResult.UpdatedItem == null))
                {
                    updt.OpStatus |= EntityUpdateStatus.Conflicted;
                    updt.ConflictItem = entity;
                    return updt;
                }
                if (((pResult.OpStatus & EntityUpdateStatus.OverrideNotAllowed) != 0) ||
                    ((pResult.OpStatus & EntityUpdateStatus.NotApplicable) != 0) ||
                    ((pResult.OpStatus & EntityUpdateStatus.Conflicted) != 0) ||
                    ((pResult.OpStatus & EntityUpdateStatus.RejectedRDBErrors) != 0))
                {
                    updt.OpStatus |= EntityUpdateStatus.Conflicted;
                    updt.RelatedOpStatus = pResult.OpStatus;
                    return updt;
                }
                if (entity.UserID != pResult.UpdatedItem.ID)
                {
                    entity.UserID = pResult.UpdatedItem.ID;
                    if ((pResult.OpStatus & EntityUpdateStatus.NewKeyAssigned) != 0)
                        updt.OpStatus |= EntityUpdateStatus.ForeignKeyUpdated;
                }
            }

            // Every foreign key must match a stored parent. Example: UserID "u1" with no User "u1"
            // in UserRepo.DataList returns NotApplicable when IgnoreInvalideItems is set and
            // throws otherwise; in both cases nothing is added to DataList.
            object refExists = Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault();
            if (refExists == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    updt.OpStatus |= EntityUpdateStatus.NotApplicable;
                    return updt;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            refExists = CommunicationTypeRepo.DataList.Where(d => d.ID == entity.TypeID).SingleOrDefault();
            if (refExists == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    updt.OpStatus |= EntityUpdateStatus.NotApplicable;
                    return updt;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            refExists = UserRepo.DataList.Where(d => d.ID == entity.UserID).SingleOrDefault();
            if (refExists == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    updt.OpStatus |= EntityUpdateStatus.NotApplicable;
                    return updt;
                }
                else
                    throw new Exception("Foreign key invalid!");
            }

            // Normalizes the entity before the ID lookup and before it is copied or merged, so the
            // stored data is whatever NormalizeValues leaves.
            entity.NormalizeValues();

            // SingleOrDefault relies on IDs being unique in DataList; two stored items with the
            // same ID would make this throw.
            var memExists = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();
            // Binds the lazy-load delegates for a newly stored item the same way InitRelationship
            // does, with each key captured at the moment of binding.
            Action<Communication> bindRelationships = (Communication item) =>
            {
                var e_ApplicationID = item.ApplicationID;
                item.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d1 => d1.ID == e_ApplicationID)
                    .SingleOrDefault();

                var e_TypeID = item.TypeID;
                item.AutoLoadCommunicationTypeRef = () => CommunicationTypeRepo.DataList.Where(d1 => d1.ID == e_TypeID)
                    .SingleOrDefault();

                var e_UserID = item.UserID;
                item.AutoLoadUserRef = () => UserRepo.DataList.Where(d1 => d1.ID == e_UserID)
                    .SingleOrDefault();
            };

            // No stored item has this ID, so the record is inserted; an empty or null ID gets a
            // new GUID string first.
            if (memExists == null)
            {
                if (String.IsNullOrEmpty(entity.ID))
                    entity.ID = Guid.NewGuid().ToString();

                // The object placed in DataList comes from ShallowCopy, not the caller's instance;
                // delegates and flags are set on that stored object, while the caller's entity is
                // reset by the common code at the end.
                var newItem_ = (Communication)entity.ShallowCopy(false, false);
                DataList.Add(newItem_);
                bindRelationships(newItem_);
                newItem_.IsPersisted = true;
                newItem_.IsEntityChanged = false;
                newItem_.DistinctString = null;
                updt.OpStatus |= EntityUpdateStatus.Added;
                // The update notification carries the caller's entity, not the stored object.
                RDBContext.OnEntityUpdated(EntitySetType.Communication, updt.OpStatus, entity);
            }
            else
            {
                // Only these two modified flags decide whether anything is written to an existing
                // record; other changes on the entity are not checked here.
                var hasAdrChanged = entity.IsAddressInfoModified || entity.IsCommentModified;

                // A persisted entity is merged unconditionally; an unpersisted one that collides
                // with an existing ID goes to the override rules in the else branch.
                if (entity.IsPersisted)
                {
                    for (int i1 = 0, i2 = DataList.Count; i1 < i2; i1++)  // direct loop, for performance reasons
                    {
                        var item = DataList[i1];
                        // Linear scan to the stored item with the same ID; break stops at the
                        // first match.
                        if (item.ID == entity.ID)
                        {
                            if (entity.ID != memExists.ID)
                            {
                                entity.ID = memExists.ID;
                                updt.OpStatus |= EntityUpdateStatus.KeyAssigned;
                            }
                            
                            if (hasAdrChanged)
                            {
                                // When the comment was never loaded, the stored comment is copied
                                // onto the entity first, so entity.Comment holds the stored text
                                // when MergeChanges(entity, memExists) runs.
                                if (!entity.IsCommentLoaded)
                                    entity.Comment = memExists.Comment;

                                // Merges the entity into the stored item, then clears the stored
                                // item's modified flags so it reads as unmodified afterwards.
                                Communication.MergeChanges(entity, memExists);
                                memExists.IsAddressInfoModified = false;
                                memExists.IsCommentModified = false;
                                updt.OpStatus |= EntityUpdateStatus.Replaced;
                                RDBContext.OnEntityUpdated(EntitySetType.Communication, updt.OpStatus, entity);
                            }
                            else if ((updt.OpStatus & EntityUpdateStatus.KeyAssigned) == 0) updt.OpStatus |= EntityUpdateStatus.UpdatingNotRequired;
                            break;
                        }
                    }
                }
                else
                {
                    // An unpersisted entity may overwrite an existing record only when the context
                    // allows overriding, or when it carries no address or comment change so
                    // nothing would be overwritten.
                    if (cntx.OverrideExisting || !hasAdrChanged)
                    {
                        for (int i1 = 0, i2 = DataList.Count; i1 < i2; i1++)  // direct loop, for performance reasons
                        {
                            var item = DataList[i1];
                            if (item.ID == entity.ID)
                            {
                                if (entity.ID != memExists.ID)
                                {
                                    entity.ID = memExists.ID;
                                    updt.OpStatus |= EntityUpdateStatus.KeyAssigned;
                                }

                                // Same merge steps as the persisted branch above.
                                if (hasAdrChanged)
                                {
                                    if (!entity.IsCommentLoaded)
                                        entity.Comment = memExists.Comment;

                                    Communication.MergeChanges(entity, memExists);
                                    memExists.IsAddressInfoModified = false;
                                    memExists.IsCommentModified = false;
                                    updt.OpStatus |= EntityUpdateStatus.Replaced;
                                    RDBContext.OnEntityUpdated(EntitySetType.Communication, updt.OpStatus, entity);
                                }
                                else if ((updt.OpStatus & EntityUpdateStatus.KeyAssigned) == 0) updt.OpStatus |= EntityUpdateStatus.UpdatingNotRequired;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Overwrite refused: either reported as OverrideNotAllowed or raised as an
                        // exception, depending on IgnoreInvalideItems.
                        if (cntx.IgnoreInvalideItems) updt.OpStatus |= EntityUpdateStatus.OverrideNotAllowed;
                        else throw new Exception("Overwriting existing entity is not allowed");
                    }
                }
            }
            
            // Reached after every insert, merge or no-op path, so the caller's entity always ends
            // marked persisted and unmodified with its cached DistinctString cleared.
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsAddressInfoModified = false;
            entity.IsCommentModified = false;

            return updt;
        }

        /// <summary>
        /// Removal runs under the same lock as saves and queries.
        /// </summary>
        public override void RepoRemove(CallContext cntx, Communication entity)
        {
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }

        /// <summary>
        /// Matching is by ID alone. An ID not in the store returns silently with no notification;
        /// otherwise the stored item's lazy-load delegates are cleared before it leaves the list,
        /// and the notification carries the caller's entity.
        /// </summary>
        private void _repoRemove(CallContext cntx, Communication entity)
        {
            var matchedIndex = -1;

            for (int i1 = 0, i2 = DataList.Count; i1 < i2; i1++)  // direct loop, for performance reasons
            {
                var item = DataList[i1];
                if (item.ID == entity.ID)
                {
                    matchedIndex = i1;
                    break;
                }
            }

            if (matchedIndex == -1) return;

            DataList[matchedIndex].AutoLoadApplication_Ref = null;
            DataList[matchedIndex].AutoLoadCommunicationTypeRef = null;
            DataList[matchedIndex].AutoLoadUserRef = null;

            DataList.RemoveAt(matchedIndex);
            RDBContext.OnEntityUpdated(EntitySetType.Communication, EntityUpdateStatus.Removed, entity);
        }

        /// <summary>
        /// Returns the ShallowCopy result for the item with this ID, or null when none exists;
        /// SingleOrDefault throws if the ID occurs more than once.
        /// </summary>
        public override Communication RepoLookupByKey(CallContext cntx, string _ID)
        {
            lock (SyncRoot)
                return DataList.Where(d => d.ID == _ID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
        }

        /// <summary>
        /// Builds the item with its comment and parent graph. The ID must exist, because a null
        /// from RepoLookupByKey is dereferenced right away. Each helper it calls takes the lock on
        /// its own, so the graph is assembled across several separate locked steps.
        /// </summary>
        public override Communication RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            var entity = this.RepoLookupByKey(cntx, _ID);

            // The comment is read from the stored item in a second lookup, and IsCommentLoaded is
            // set so a later save does not replace it with the stored text.
            entity.Comment = this.RepoLoadEntityComment(cntx, _ID).Item1;
            entity.IsCommentLoaded = true;

            this.RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
            this.RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);

            return entity;
        }

        /// <summary>
        /// Same filter as RepoLookupByKey, but returns every match as a list, so duplicate IDs give
        /// several items instead of an exception and a missing ID gives an empty list.
        /// </summary>
        public override List<Communication> RepoLookupByNature(CallContext cntx, string _ID)
        {
            lock (SyncRoot)
                return DataList.Where(d => d.ID == _ID)
                    .Select(d => d.ShallowCopy(false, false))
                    .ToList();
        }

        /// <summary>
        /// Item2 tells a missing record apart from a stored null comment: (null, false) when no
        /// item has the ID, (Comment, true) otherwise.
        /// </summary>
        public override Tuple<string, bool> RepoLoadEntityComment(CallContext cntx, string _ID)
        {
            lock (SyncRoot)
            {
                var cnstEntity = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                return cnstEntity == null ? new Tuple<string, bool>(null, false) : new Tuple<string, bool>(cnstEntity.Comment, true);
            }
        }

        /// <summary>
        /// Writes the comment straight onto the stored item; an unknown ID is ignored without
        /// error.
        /// </summary>
        public override void RepoUpdateEntityComment(CallContext cntx, string _ID, string data)
        {
            lock (SyncRoot)
            {
                var cnstEntity = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                if (cnstEntity != null)
                {
                    cnstEntity.Comment = data;
                }
            }
        }

        /// <summary>
        /// Looks up the parent by the stored ApplicationID, not through the lazy-load delegate;
        /// gives null when no parent matches. The lock held is this class's SyncRoot, while the
        /// list read belongs to Application_Repo.
        /// </summary>
        public override Application_ LoadUpperApplication_Ref(CallContext cntx, Communication entity)
        {
            lock (SyncRoot)
                return Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
        }

        /// <summary>
        /// Same lookup as LoadUpperApplication_Ref, keyed by TypeID in CommunicationTypeRepo.
        /// </summary>
        public override CommunicationType LoadUpperCommunicationTypeRef(CallContext cntx, Communication entity)
        {
            lock (SyncRoot)
                return CommunicationTypeRepo.DataList.Where(d => d.ID == entity.TypeID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
        }

        /// <summary>
        /// Same lookup, keyed by UserID in UserRepo.
        /// </summary>
        public override User LoadUpperUserRef(CallContext cntx, Communication entity)
        {
            lock (SyncRoot)
                return UserRepo.DataList.Where(d => d.ID == entity.UserID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
        }

        /// <summary>
        /// Walks upward through the three parents. Each parent type not in excludedSets is attached
        /// when missing and has its own parents loaded recursively. Example: excludedSets = { User
        /// } loads the Application_ and CommunicationType branches and leaves UserRef untouched.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, Communication entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null) return;

            if ((excludedSets == null) || (!excludedSets.Contains(EntitySetType.Application_)))
            {
                var comRepo = new Application_Repo();
                if (entity.Application_Ref == null) entity.Application_Ref = this.LoadUpperApplication_Ref(cntx, entity);
                comRepo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {
                    // A drill entry for this parent type also loads the parent's dependents.
                    // Communication and the entry's RelatedSets are added to the exclusions so
                    // that walk does not descend back into communications. Two entries for the
                    // same set type would make SingleOrDefault throw.
                    var findDrill = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();
                    if (findDrill != null)
                    {
                        var mergedExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        mergedExcludedSets.Add(EntitySetType.Communication);
                        if (findDrill.RelatedSets != null && findDrill.RelatedSets.Length > 0) mergedExcludedSets.AddRange(findDrill.RelatedSets);
                        comRepo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, mergedExcludedSets.ToArray(), futherDrillSets);
                    }
                }
            }

            if ((excludedSets == null) || (!excludedSets.Contains(EntitySetType.CommunicationType)))
            {
                // Same load, recurse and optional drill-down steps as the Application_ branch, for
                // the CommunicationType parent.
                var comRepo = new CommunicationTypeRepo();
                if (entity.CommunicationTypeRef == null) entity.CommunicationTypeRef = this.LoadUpperCommunicationTypeRef(cntx, entity);
                comRepo.RepoLoadDependOnsRecurs(cntx, entity.CommunicationTypeRef, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {
                    var findDrill = futherDrillSets.Where(d => d.SetType == EntitySetType.CommunicationType).SingleOrDefault();
                    if (findDrill != null)
                    {
                        var mergedExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        mergedExcludedSets.Add(EntitySetType.Communication);
                        if (findDrill.RelatedSets != null && findDrill.RelatedSets.Length > 0) mergedExcludedSets.AddRange(findDrill.RelatedSets);
                        comRepo.RepoLoadDependentsRecurs(cntx, entity.CommunicationTypeRef, mergedExcludedSets.ToArray(), futherDrillSets);
                    }
                }
            }

            if ((excludedSets == null) || (!excludedSets.Contains(EntitySetType.User)))
            {
                // Same steps for the User parent.
                var comRepo = new UserRepo();
                if (entity.UserRef == null) entity.UserRef = this.LoadUpperUserRef(cntx, entity);
                comRepo.RepoLoadDependOnsRecurs(cntx, entity.UserRef, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {
                    var findDrill = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
                    if (findDrill != null)
                    {
                        var mergedExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        mergedExcludedSets.Add(EntitySetType.Communication);
                        if (findDrill.RelatedSets != null && findDrill.RelatedSets.Length > 0) mergedExcludedSets.AddRange(findDrill.RelatedSets);
                        comRepo.RepoLoadDependentsRecurs(cntx, entity.UserRef, mergedExcludedSets.ToArray(), futherDrillSets);
                    }
                }
            }
        }

        public void RepoLoadDependentsRecurs(CallContext cntx, Communication entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            // Omitting 1-1 FKey Relations to avoid cyclic reference
            // Omitting 1-M FKey Relations to avoid cyclic reference
        }

        /// <summary>
        /// Without a query token this is the plain count of stored items. With one, the token's
        /// provider must be a CommunicationRepoBase.QueryProvider; it is given the list as Source
        /// and the count is taken from the sequence GenQuery returns.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var resultset = DataList.Select(d => d);

                if (queryptr == null)
                {
                    return resultset.Count();
                }

                // Source is assigned to the provider object itself, so this assignment and the
                // GenQuery call need to stay inside the lock together.
                var qpvdr = queryptr.Provider as CommunicationRepoBase.QueryProvider;
                qpvdr.Source = resultset;
                bool isSupported;
                resultset = qpvdr.GenQuery(cntx, null as Communication, out isSupported);
                if (isSupported)
                {
                    return resultset.Count();
                }

                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Returns the stored objects themselves (shallowCopy false), so changes made by the caller
        /// act directly on the store.
        /// </summary>
        public override IEnumerable<Communication> RepoQuery(CallContext cntx, SortToken queryptr, Int32? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, false);
        }

        /// <summary>
        /// ToList forces the LINQ chain to run while the lock is held; returning the deferred query
        /// would enumerate DataList later, outside the lock. Example: maxcount 5 with no token
        /// returns the first 5 stored items in list order.
        /// </summary>
        private IEnumerable<Communication> _Query(CallContext cntx, SortToken queryptr, Int32? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                var resultset = DataList.Select(d => d);

                if (queryptr == null)
                {
                    resultset = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
                    if (maxcount != null) resultset = resultset.Take(maxcount.Value);
                    return resultset.ToList();
                }

                // With a token, maxcount is applied after GenQuery, so it limits the provider's
                // output rather than the raw list.
                resultset = DataList.Select(d => d);
                var qpvdr = queryptr.Provider as CommunicationRepoBase.QueryProvider;
                qpvdr.Source = resultset;
                bool isSupported;
                resultset = qpvdr.GenQuery(cntx, null as Communication, out isSupported);
                if (isSupported)
                {
                    if (maxcount != null) resultset = resultset.Take(maxcount.Value);
                    return resultset.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Same query as RepoQuery, but each result is passed through ShallowCopy(false, false)
        /// instead of being the stored object.
        /// </summary>
        public override IEnumerable<Communication> RepoQueryAll(CallContext cntx, SortToken queryptr, Int32? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, true);
        }

        /// <summary>
        /// A null wrap means no filter on that key. Example: only ApplicationIDWrap set to "a1"
        /// counts every item whose ApplicationID is "a1", whatever its TypeID and UserID.
        /// </summary>
        public override long RepoConstraintQueryCount(CallContext cntx, CommunicationSetConstraints constraints, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var resultset = DataList.Where(d =>
                            ((constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true)) &&
                            ((constraints.TypeIDWrap != null ? (d.TypeID == constraints.TypeIDWrap.KeyValue) : true)) &&
                            ((constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true))
                    );

                if (queryptr == null)
                {
                    return resultset.Count();
                }

                var qpvdr = queryptr.Provider as CommunicationRepoBase.QueryProvider;
                qpvdr.Source = resultset;
                bool isSupported;
                resultset = qpvdr.GenQuery(cntx, null as Communication, out isSupported);
                if (isSupported)
                {
                    return resultset.Count();
                }

                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Tests each constraint set on its own and reports only those with at least one match,
        /// keyed by position in cnstSets. Example: three sets where only the second matches nothing
        /// returns pointers with FkeysIndex 0 and 2.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, CommunicationSetConstraints[] cnstSets, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var results = new List<ConstraintsPtr>();

                for (var i = 0; i < cnstSets.Length; i++)
                {
                    var constraints = cnstSets[i];

                    var resultset = DataList.Where(d =>
                        ((constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true)) &&
                        ((constraints.TypeIDWrap != null ? (d.TypeID == constraints.TypeIDWrap.KeyValue) : true)) &&
                        ((constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true))
                    );

                    if (queryptr == null)
                    {
                        var foundSet = resultset.Count();
                        if (foundSet > 0)
                            results.Add(new ConstraintsPtr { FkeysIndex = i, ItemCount = foundSet });
                    }
                    else
                    {
                        // The same provider is given a new Source for each constraint set, and
                        // each count is taken at once before the next assignment.
                        var qpvdr = queryptr.Provider as CommunicationRepoBase.QueryProvider;
                        qpvdr.Source = resultset;
                        bool isSupported;
                        resultset = qpvdr.GenQuery(cntx, null as Communication, out isSupported);
                        if (isSupported)
                        {
                            var foundSet = resultset.Count();
                            if (foundSet > 0)
                                results.Add(new ConstraintsPtr { FkeysIndex = i, ItemCount = foundSet });
                        }
                        else throw new Exception("syntax error");
                    }
                }

                return results.ToArray();
            }
        }

        /// <summary>
        /// Returns the stored objects themselves, like RepoQuery.
        /// </summary>
        public override IEnumerable<Communication> RepoConstraintQuery(CallContext cntx, CommunicationSetConstraints constraints, SortToken queryptr, Int32? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }

        /// <summary>
        /// Combines the constraint filter with the same maxcount and shallowCopy handling as
        /// _Query, and builds the list inside the lock for the same reason.
        /// </summary>
        private IEnumerable<Communication> _ConstraintQuery(CallContext cntx, CommunicationSetConstraints constraints, SortToken queryptr, Int32? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                IEnumerable<Communication> resultset;
                if (queryptr == null)
                {
                    resultset = DataList.Where(d =>
                        ((constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true)) &&
                        ((constraints.TypeIDWrap != null ? (d.TypeID == constraints.TypeIDWrap.KeyValue) : true)) &&
                        ((constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true))
                    ).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
                    if (maxcount != null) resultset = resultset.Take(maxcount.Value);
                    return resultset.ToList();
                }

                resultset = DataList.Where(d =>
                    ((constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true)) &&
                    ((constraints.TypeIDWrap != null ? (d.TypeID == constraints.TypeIDWrap.KeyValue) : true)) &&
                    ((constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true))
                );

                var qpvdr = queryptr.Provider as CommunicationRepoBase.QueryProvider;
                qpvdr.Source = resultset;
                bool isSupported;
                resultset = qpvdr.GenQuery(cntx, null as Communication, out isSupported);
                if (isSupported)
                {
                    if (maxcount != null) resultset = resultset.Take(maxcount.Value);
                    return resultset.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Same as RepoConstraintQuery, but the results go through ShallowCopy.
        /// </summary>
        public override IEnumerable<Communication> RepoConstraintQueryAll(CallContext cntx, CommunicationSetConstraints constraints, SortToken queryptr, Int32? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
        }

        /// <summary>
        /// Splits the query result into pages of pagesize and returns only the first and last item
        /// of each page. pagesize must be above zero because it is used as a divisor, and queryptr
        /// must be non-null here. prevlast is passed to GenQuery.
        /// </summary>
        public override CommunicationPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, Communication prevlast, Int32? maxblocks = null)
        {
            lock (SyncRoot)
            {
                var resultset = DataList.Select(d => d);

                var qpvdr = queryptr.Provider as CommunicationRepoBase.QueryProvider;
                qpvdr.Source = resultset;
                bool isSupported;
                resultset = qpvdr.GenQuery(cntx, prevlast, out isSupported);

                if (!isSupported) throw new Exception("syntax error");

                var entityCount = resultset.Count();

                int totalBlocks;
                int lastmodulus;
                bool lastBlock;

                // Example: 23 results with pagesize 10 and no maxblocks give lastmodulus 3 and
                // totalBlocks 3, the last one short. With maxblocks 2, 23 exceeds 20, so only 2
                // full blocks are produced and lastBlock is false.
                if (maxblocks != null)
                {
                    if (entityCount > (maxblocks.Value * pagesize))
                    {
                        totalBlocks = maxblocks.Value;
                        lastmodulus = 0;
                        lastBlock = false;
                    }
                    else
                    {
                        lastmodulus = entityCount % pagesize;
                        totalBlocks = lastmodulus != 0 ? (entityCount / pagesize) + 1 : entityCount / pagesize;
                        lastBlock = true;
                    }
                }
                else
                {
                    lastmodulus = entityCount % pagesize;
                    totalBlocks = lastmodulus != 0 ? (entityCount / pagesize) + 1 : entityCount / pagesize;
                    lastBlock = true;
                }

                var result = new CommunicationPageBlock();
                result.TotalEntities = entityCount;
                // TotalPages always counts every page of the result, even when maxblocks limits
                // how many page spans are returned.
                result.TotalPages = entityCount % pagesize == 0 ? entityCount / pagesize : (entityCount / pagesize) + 1;

                if (totalBlocks > 0)
                {
                    var itemsWithSpan = new List<Communication>();
                    for (var i = 0; i < totalBlocks; i++)
                    {
                        // Every block except the last is a full page; the last is lastmodulus
                        // items long, or a full page when the count divides evenly.
                        var eachBlockSize = i < (totalBlocks - 1) ? pagesize : (lastmodulus == 0 ? pagesize : lastmodulus);

                        // Tracing 23 results, pagesize 10: block 0 spans indexes 0 to 9, block 1
                        // spans 10 to 19, block 2 spans 20 to 22. Skip and Take run the query
                        // again for each lookup.
                        var blockfirstItem = i == 0 ? resultset.Take(1).Single() : resultset.Skip(i * pagesize).Take(1).Single();
                        itemsWithSpan.Add(blockfirstItem.ShallowCopy(false, false));

                        var blocklastItem = resultset.Skip((i * pagesize) + eachBlockSize - 1).Take(1).Single();
                        itemsWithSpan.Add(blocklastItem.ShallowCopy(false, false));
                    }

                    var setOfPages = new List<CommunicationPage>();
                    // itemsWithSpan holds pairs of (first, last), so each step of two makes one
                    // page, indexed from zero.
                    for (var i = 0; i < itemsWithSpan.Count; i += 2)
                    {
                        var page = new CommunicationPage(0);
                        page.Index_ = i / 2;
                        page.FirstItem = itemsWithSpan[i];
                        page.LastItem = itemsWithSpan[i + 1];

                        setOfPages.Add(page);
                    }

                    result.IsLastBlock = lastBlock;
                    if ((maxblocks != null) && (!result.IsLastBlock))
                        result.IsLastBlock = itemsWithSpan.Count < maxblocks.Value;
                    // IsLastPage is set on the final page only when this block reaches the end of
                    // the result.
                    if (result.IsLastBlock && setOfPages.Count > 0)
                        setOfPages[setOfPages.Count - 1].IsLastPage = true;
                    result.Pages = setOfPages.ToArray();
                    result.BlockCount = setOfPages.Count;
                }
                else
                {
                    // An empty result still returns one blank page, marked as the last block, so
                    // callers always get a non-empty Pages array.
                    result.BlockCount = 0;
                    result.IsLastBlock = true;
                    result.Pages = new CommunicationPage[] { new CommunicationPage(0) };
                }

                return result;
            }
        }

        /// <summary>
        /// Returns at most pagesize items from the sequence GenQuery builds from prevlast; queryptr
        /// must be non-null.
        /// </summary>
        public override IEnumerable<Communication> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, Communication prevlast)
        {
            lock (SyncRoot)
            {
                var resultset = DataList.Select(d => d);

                var qpvdr = queryptr.Provider as CommunicationRepoBase.QueryProvider;
                qpvdr.Source = resultset;
                bool isSupported;
                resultset = qpvdr.GenQuery(cntx, prevlast, out isSupported);
                if (!isSupported) throw new Exception("syntax error"); ;

                // finalset is fully built inside the lock. The ShallowCopy projection below is
                // deferred and runs when the caller enumerates it, but it runs over this separate
                // list, not DataList.
                var finalset = resultset.Count() > pagesize ? resultset.Select(d => d).Take(pagesize).ToList() : resultset.ToList();

                return finalset.Select(d => d.ShallowCopy(false, false));
            }
        }

        #endregion
    }
}
