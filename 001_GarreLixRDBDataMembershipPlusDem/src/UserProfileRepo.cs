/*
 * An in-memory store for UserProfile records, kept in one static list that every instance of the
 * repository shares and guarded by one static lock. Writes go through RepoAddOrUpdate. It first
 * saves any changed or unsaved Application_, UserProfileType and User objects through their own
 * repositories, then checks that the foreign keys exist in those repositories' static lists. It
 * then either inserts a copy under a fresh ID or merges into the record with the same PropName,
 * ApplicationID and UserID. InitRelationship must run once the list is filled, to attach lazy
 * loaders and move the ID counter past the loaded IDs. Reads mostly hand out shallow copies, and
 * QueryProvider.GenQuery turns a SortToken into the filtering and ordering behind the query, count
 * and paging methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    /// <summary>
    /// All state lives in static members, so any number of UserProfileRepo instances (including
    /// those created by RepoLoadDependOnsRecurs) work on the same records.
    /// </summary>
    public class UserProfileRepo : UserProfileRepoBase
    {
        /// <summary>
        /// One lock for the whole set; every public read or write path takes it before touching
        /// DataList, and the private helpers assume it is already held.
        /// </summary>
        static object SyncRoot = new object();

        /// <summary>
        /// Backing list; it stays null until DataList is first read, which lets InitRelationship
        /// and ResetRelationship tell an untouched store apart from an empty one.
        /// </summary>
        internal static List<UserProfile> _dataList = null;
        /// <summary>
        /// Next ID to hand out. It starts at 1, and inserts use it with post-increment, so after
        /// InitRelationship sees stored IDs 3 and 7 it holds 8, the next insert gets 8 and the
        /// counter becomes 9.
        /// </summary>
        internal static long __maxIDId = 1;
        /// <summary>
        /// Creates the list on first access so callers never receive null.
        /// </summary>
        internal static List<UserProfile> DataList
        {
            get
            {
                if (_dataList == null) _dataList = new List<UserProfile>();
                return _dataList;
            }
        }
        #region Initialization

        /// <summary>
        /// Prepares records loaded straight into _dataList: it gives each one lazy loaders for its
        /// three parent records and raises __maxIDId above every existing ID, so it must run before
        /// the first insert.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null) return;

            // Select(d => d) yields the same stored objects, so the assignments below change the
            // records in the list itself.
            foreach (var d in _dataList.Select(d => d))
            {

                // Each key is copied into a local before the lambda is built, so the loader looks
                // up the key value from this moment even if the property changes later.
                var e_ApplicationID = d.ApplicationID;
                d.AutoLoadApplication_Ref = () =>
                    Application_Repo.DataList.Where(a => a.ID == e_ApplicationID).SingleOrDefault();
                var e_TypeID = d.TypeID;
                d.AutoLoadUserProfileTypeRef = () =>
                    UserProfileTypeRepo.DataList.Where(t => t.ID == e_TypeID).SingleOrDefault();
                var e_UserID = d.UserID;
                d.AutoLoadUserRef = () =>
                    UserRepo.DataList.Where(u => u.ID == e_UserID).SingleOrDefault();

                // Clearing DistinctString forces it to be computed again from the record's current
                // values.
                d.DistinctString = null;
                // Example: if the records have IDs 2, 9 and 5, the counter goes from 1 to 3 and
                // then to 10, and stays at 10 because 5 is below it.
                if (d.ID >= __maxIDId) __maxIDId = d.ID + 1;

            }
        }

        /// <summary>
        /// Undoes InitRelationship by dropping both the loaded parent objects and their loaders
        /// from every stored record; it does nothing if the list was never created.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null) return;

            foreach (var d in _dataList.Select(d => d))
            {

                d.DistinctString = null; // cause recalculation , consistency cannot be conserved during reset due to possible order of resetting

                d.Application_Ref = null;
                d.AutoLoadApplication_Ref = null;

                d.DistinctString = null; // cause recalculation , consistency cannot be conserved during reset due to possible order of resetting

                d.UserProfileTypeRef = null;
                d.AutoLoadUserProfileTypeRef = null;

                d.DistinctString = null; // cause recalculation , consistency cannot be conserved during reset due to possible order of resetting

                d.UserRef = null;
                d.AutoLoadUserRef = null;

            }
        }
        #endregion
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

        /// <summary>
        /// The store lives in process memory, so it always reports that it exists.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }



        #region AddOrUpdate
        /// <summary>
        /// Wraps the whole add-or-update sequence in the set's lock, so a find-then-insert on the
        /// same key cannot interleave with another caller on this set.
        /// </summary>
        public override UserProfileUpdateResult RepoAddOrUpdate(CallContext cntx, UserProfile entity)
        {
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

        /// <summary>
        /// Converts both optional timestamps to UTC and cuts them to whole milliseconds by
        /// formatting with three fraction digits and parsing again with an explicit +00:00 offset.
        /// For example, 10:15:30.1234567 local time at UTC+2 becomes 08:15:30.123 UTC. Null
        /// timestamps are left as they are.
        /// </summary>
        public static void NormalizeDateTime(UserProfile entity)
        {
            if (entity.LastAccessTime.HasValue)
            {
                DateTime d = entity.LastAccessTime.Value;
                if (d.Kind != DateTimeKind.Utc) d = d.ToUniversalTime();
                String sd = d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                entity.LastAccessTime = DateTime.Parse(sd + "+00:00").ToUniversalTime();
            }

            if (entity.LastUpdateTime.HasValue)
            {
                DateTime d = entity.LastUpdateTime.Value;
                if (d.Kind != DateTimeKind.Utc) d = d.ToUniversalTime();
                String sd = d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                entity.LastUpdateTime = DateTime.Parse(sd + "+00:00").ToUniversalTime();
            }
        }


        /// <summary>
        /// Runs in a fixed order: related parents are saved first so their final IDs are known,
        /// then the foreign keys are checked, then the values are normalised, and only then is the
        /// record matched by its natural key. Any early return leaves the caller's entity with its
        /// modified flags still set.
        /// </summary>
        UserProfileUpdateResult _repoAddOrUpdate(CallContext cntx, UserProfile entity)
        {
            // UpdatedItem is the caller's own object, not the stored copy, so the ID and flag
            // changes below are what the caller sees.
            UserProfileUpdateResult res = new UserProfileUpdateResult { UpdatedItem = entity };
            // A parent object is only written through when it is attached and either changed or
            // never saved; a bare ApplicationID with no loaded object skips this block.
            if (entity.Application_Ref != null && (entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted))
            {
                var fk_entrepo = base.RDBContext.CreateApplication_Repo();
                var fk_res = fk_entrepo.RepoAddOrUpdate(cntx, entity.Application_Ref);
                // A conflict or missing result in the parent store aborts the whole operation,
                // with this profile reported as the conflict item and nothing stored.
                if (fk_res.ConflictItem != null || fk_res.UpdatedItem == null)
                {
                    res.OpStatus |= UpdateStatus.RelatedConflict;
                    res.ConflictItem = entity;
                    return res;
                }
                // Any failure flag reported by the parent store is passed up as RelatedConflict,
                // with the parent's own flags kept in RelatedOpStatus.
                if ((fk_res.OpStatus & UpdateStatus.Corrupted) != 0 || (fk_res.OpStatus & UpdateStatus.Invalid) != 0 ||
                    (fk_res.OpStatus & UpdateStatus.RelatedConflict) != 0 || (fk_res.OpStatus & UpdateStatus.RelatedCorrupted) != 0)
                {
                    res.OpStatus |= UpdateStatus.RelatedConflict;
                    res.RelatedOpStatus = fk_res.OpStatus;
                    return res;
                }
                // fk id was supplied, but assigned new id , probably original entity was removed , so reuse was not possible
                if (entity.ApplicationID != fk_res.UpdatedItem.ID)
                {
                    // The profile adopts whatever ID the parent store settled on, and a freshly
                    // allocated parent is reported as RelatedAllocatedNew.
                    entity.ApplicationID = fk_res.UpdatedItem.ID;
                    if ((fk_res.OpStatus & UpdateStatus.AllocatedNew) != 0) res.OpStatus |= UpdateStatus.RelatedAllocatedNew;
                }
            }
            // Same save-then-adopt-ID steps for the attached UserProfileType, which feeds TypeID.
            if (entity.UserProfileTypeRef != null && (entity.UserProfileTypeRef.IsEntityChanged || !entity.UserProfileTypeRef.IsPersisted))
            {
                var fk_entrepo = base.RDBContext.CreateUserProfileTypeRepo();
                var fk_res = fk_entrepo.RepoAddOrUpdate(cntx, entity.UserProfileTypeRef);
                if (fk_res.ConflictItem != null || fk_res.UpdatedItem == null)
                {
                    res.OpStatus |= UpdateStatus.RelatedConflict;
                    res.ConflictItem = entity;
                    return res;
                }
                if ((fk_res.OpStatus & UpdateStatus.Corrupted) != 0 || (fk_res.OpStatus & UpdateStatus.Invalid) != 0 ||
                    (fk_res.OpStatus & UpdateStatus.RelatedConflict) != 0 || (fk_res.OpStatus & UpdateStatus.RelatedCorrupted) != 0)
                {
                    res.OpStatus |= UpdateStatus.RelatedConflict;
                    res.RelatedOpStatus = fk_res.OpStatus;
                    return res;
                }
                // fk id was supplied, but assigned new id , probably original entity was removed , so reuse was not possible
                if (entity.TypeID != fk_res.UpdatedItem.ID)
                {
                    entity.TypeID = fk_res.UpdatedItem.ID;
                    if ((fk_res.OpStatus & UpdateStatus.AllocatedNew) != 0) res.OpStatus |= UpdateStatus.RelatedAllocatedNew;
                }
            }
            // Same steps again for the attached User, which feeds UserID.
            if (entity.UserRef != null && (entity.UserRef.IsEntityChanged || !entity.UserRef.IsPersisted))
            {
                var fk_entrepo = base.RDBContext.CreateUserRepo();
                var fk_res = fk_entrepo.RepoAddOrUpdate(cntx, entity.UserRef);
                if (fk_res.ConflictItem != null || fk_res.UpdatedItem == null)
                {
                    res.OpStatus |= UpdateStatus.RelatedConflict;
                    res.ConflictItem = entity;
                    return res;
                }
                if ((fk_res.OpStatus & UpdateStatus.Corrupted) != 0 || (fk_res.OpStatus & UpdateStatus.Invalid) != 0 ||
                    (fk_res.OpStatus & UpdateStatus.RelatedConflict) != 0 || (fk_res.OpStatus & UpdateStatus.RelatedCorrupted) != 0)
                {
                    res.OpStatus |= UpdateStatus.RelatedConflict;
                    res.RelatedOpStatus = fk_res.OpStatus;
                    return res;
                }
                // fk id was supplied, but assigned new id , probably original entity was removed , so reuse was not possible
                if (entity.UserID != fk_res.UpdatedItem.ID)
                {
                    entity.UserID = fk_res.UpdatedItem.ID;
                    if ((fk_res.OpStatus & UpdateStatus.AllocatedNew) != 0) res.OpStatus |= UpdateStatus.RelatedAllocatedNew;
                }
            }
            // ApplicationID and TypeID must name existing records. On failure the result is
            // Invalid when the context sets IgnoreInvalideItems; otherwise the call throws.
            if (Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    res.OpStatus |= UpdateStatus.Invalid;
                    return res;
                }
                else throw new Exception("Foreign key invalid!");
            }
            if (UserProfileTypeRepo.DataList.Where(d => d.ID == entity.TypeID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    res.OpStatus |= UpdateStatus.Invalid;
                    return res;
                }
                else throw new Exception("Foreign key invalid!");
            }
            // UserID may be null, and a null UserID skips the check, so a profile need not belong
            // to a user.
            if (entity.UserID != null && UserRepo.DataList.Where(d => d.ID == entity.UserID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    res.OpStatus |= UpdateStatus.Invalid;
                    return res;
                }
                else throw new Exception("Foreign key invalid!");
            }
            // Normalising before the key lookup and the store means every stored timestamp is UTC
            // at millisecond precision.
            NormalizeDateTime(entity);
            entity.NormalizeValues();
            // The natural key is PropName, ApplicationID and UserID; TypeID plays no part.
            // SingleOrDefault throws if two stored records share the key, so inserts depend on
            // this lookup to keep each key unique.
            var ent = DataList.Where(d => d.PropName == entity.PropName && d.ApplicationID == entity.ApplicationID && d.UserID == entity.UserID).SingleOrDefault();
            if (ent == null)
            {
                // Every insert takes a new ID from the counter, whatever ID the caller supplied.
                long id = entity.ID;
                entity.ID = __maxIDId++;
                // AllocatedNew is raised only when the caller claimed the record was already saved
                // under another ID. For example, a persisted entity with ID 5 and a counter at 9
                // gets ID 9 and the flag, while an unsaved entity gets the new ID with no flag.
                if (entity.IsPersisted && id != entity.ID) res.OpStatus |= UpdateStatus.AllocatedNew;
                // The list receives the ShallowCopy result rather than the caller's object, so the
                // caller's later edits do not reach the stored record through this reference.
                ent = entity.ShallowCopy(false, false);
                DataList.Add(ent);
                var e_ApplicationID = ent.ApplicationID;
                // The stored copy gets the same kind of key-bound lazy loaders that
                // InitRelationship attaches.
                ent.AutoLoadApplication_Ref = () =>
                    Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
                var e_TypeID = ent.TypeID;
                ent.AutoLoadUserProfileTypeRef = () =>
                    UserProfileTypeRepo.DataList.Where(d => d.ID == e_TypeID).SingleOrDefault();
                var e_UserID = ent.UserID;
                ent.AutoLoadUserRef = () =>
                    UserRepo.DataList.Where(d => d.ID == e_UserID).SingleOrDefault();
                ent.IsPersisted = true;
                ent.IsEntityChanged = false;
                ent.DistinctString = null; // cause recalculation
                // The update event carries the caller's entity, which now holds the assigned ID.
                res.OpStatus |= UpdateStatus.New; base.RDBContext.OnEntityUpdated(EntitySetType.UserProfile, res.OpStatus, entity);

            }
            else
            {
                // A merge is needed only if one of the five value fields was modified; otherwise
                // the incoming record adds nothing to the stored one.
                bool overwrite =
                    entity.IsBinaryValueModified ||
                    entity.IsLastAccessTimeModified ||
                    entity.IsLastUpdateTimeModified ||
                    entity.IsStringValueModified ||
                    entity.IsValueMimeTypeModified;
                // Writing onto an existing key is allowed when the caller says the entity was
                // already saved, when the context allows overriding, or when there is nothing to
                // write. An unsaved entity with changes that lands on an existing key is refused.
                if (entity.IsPersisted || cntx.OverrideExisting || !overwrite)
                {
                    // The loop finds the same stored record as ent, using the same three-part key.
                    for (int i = 0; i < DataList.Count; i++)
                        if (DataList[i].PropName == entity.PropName && DataList[i].ApplicationID == entity.ApplicationID && DataList[i].UserID == entity.UserID)
                        {
                            // pk needs to be always assigned back
                            if (entity.ID != ent.ID)
                            {
                                // The caller's object is given the stored record's ID, and the
                                // change is reported as KeyUpdated.
                                entity.ID = ent.ID;
                                res.OpStatus |= UpdateStatus.KeyUpdated;
                            }
                            if (overwrite)
                            {
                                // Large values the caller never loaded are first filled from the
                                // stored record, so the caller's object carries them when
                                // MergeChanges runs.
                                if (!entity.IsBinaryValueLoaded) entity.BinaryValue = ent.BinaryValue;
                                if (!entity.IsStringValueLoaded) entity.StringValue = ent.StringValue;
                                // After MergeChanges is given the caller's entity and the stored
                                // record, the stored record's modified flags are cleared so it
                                // reads as unchanged.
                                UserProfile.MergeChanges(entity, ent);
                                // clear modified flags
                                ent.IsBinaryValueModified = false;
                                ent.IsLastAccessTimeModified = false;
                                ent.IsLastUpdateTimeModified = false;
                                ent.IsStringValueModified = false;
                                ent.IsValueMimeTypeModified = false;
                                res.OpStatus |= UpdateStatus.Merged; base.RDBContext.OnEntityUpdated(EntitySetType.UserProfile, res.OpStatus, entity);
                            }
                            else
                            {
                                // Identical is reported only when nothing at all changed,
                                // including the key.
                                if ((res.OpStatus & UpdateStatus.KeyUpdated) == 0) res.OpStatus |= UpdateStatus.Identical;
                            }
                            break;
                        }
                }
                else
                {
                    // The refused write becomes Corrupted when IgnoreInvalideItems is set;
                    // otherwise it throws.
                    if (cntx.IgnoreInvalideItems)
                        res.OpStatus |= UpdateStatus.Corrupted;
                    else throw new Exception("Overwriting existing entity is not allowed"); ;
                }
            }

            // do updates on entity itself
            // clear modified flags
            entity.IsPersisted = true;
            // Every path that reaches this point, including the Corrupted branch, marks the
            // caller's entity as saved and unchanged.
            entity.IsEntityChanged = false;
            entity.DistinctString = null; // cause recalculation
            entity.IsBinaryValueModified = false;
            entity.IsLastAccessTimeModified = false;
            entity.IsLastUpdateTimeModified = false;
            entity.IsStringValueModified = false;
            entity.IsValueMimeTypeModified = false;

            return res;
        }
        #endregion

        #region Remove
        /// <summary>
        /// Removes under the set's lock; other sets that point at this record are not touched.
        /// </summary>
        public override void RepoRemove(CallContext cntx, UserProfile entity)
        {
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }

        }
        /// <summary>
        /// Finds the record by ID alone; an ID that is not in the list returns quietly and raises
        /// no event.
        /// </summary>
        void _repoRemove(CallContext cntx, UserProfile entity)
        {

            int pos = -1;
            for (int i = 0; i < DataList.Count; i++)
                if (DataList[i].ID == entity.ID)
                {
                    pos = i; break;
                }
            if (pos == -1) return;
            // cleanup association(s)
            DataList[pos].AutoLoadApplication_Ref = null;
            DataList[pos].AutoLoadUserProfileTypeRef = null;
            DataList[pos].AutoLoadUserRef = null;
            DataList.RemoveAt(pos);
            base.RDBContext.OnEntityUpdated(EntitySetType.UserProfile, UpdateStatus.Removed, entity);
        }
        #endregion

        #region Query
        /// <summary>
        /// Returns a copy of the record with that ID, or null when none exists.
        /// </summary>
        public override UserProfile RepoLookupByKey(CallContext cntx, long _ID)
        {
            lock (SyncRoot)
            {
                return DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
            }

        }
        /// <summary>
        /// Expects an existing ID. It fills the two large values, each through its own locked
        /// loader, then walks the parent references; every step takes the lock on its own rather
        /// than holding it throughout.
        /// </summary>
        public override UserProfile RepoLoadEntityGraphRecurs(CallContext cntx, long _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {

            var tmp = RepoLookupByKey(cntx, _ID);
            // load binary value
            tmp.BinaryValue = RepoLoadEntityBinaryValue(cntx, _ID).Item1;
            tmp.IsBinaryValueLoaded = true;
            // load string value
            tmp.StringValue = RepoLoadEntityStringValue(cntx, _ID).Item1;
            tmp.IsStringValueLoaded = true;
            // recurs load down- road
            RepoLoadDependOnsRecurs(cntx, tmp, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, tmp, excludedSets, futherDrillSets);
            return tmp;
        }
        /// <summary>
        /// Returns copies of every record matching the three-part natural key. Because inserts keep
        /// that key unique, the list holds at most one item.
        /// </summary>
        public override List<UserProfile> RepoLookupByNature(CallContext cntx, String _PropName, String _ApplicationID, String _UserID)
        {
            lock (SyncRoot)
            {
                return DataList.Where(d => d.PropName == _PropName && d.ApplicationID == _ApplicationID && d.UserID == _UserID).Select(d => d.ShallowCopy(false, false)).ToList();
            }

        }
        /// <summary>
        /// Item2 tells a missing record apart from a stored record whose BinaryValue is null, since
        /// Item1 is null in both cases.
        /// </summary>
        public override Tuple<byte[], bool> RepoLoadEntityBinaryValue(CallContext cntx, Int64 _ID)
        {
            lock (SyncRoot)
            {
                var e = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                return e == null ? new Tuple<byte[], bool>(null, false) : new Tuple<byte[], bool>(e.BinaryValue, true);
            }

        }
        /// <summary>
        /// Same two-part result for StringValue.
        /// </summary>
        public override Tuple<String, bool> RepoLoadEntityStringValue(CallContext cntx, Int64 _ID)
        {
            lock (SyncRoot)
            {
                var e = DataList.Where(d => d.ID == _ID).SingleOrDefault();
                return e == null ? new Tuple<String, bool>(null, false) : new Tuple<String, bool>(e.StringValue, true);
            }

        }
        /// <summary>
        /// Replaces the stored large value in place; an unknown ID is ignored without an error.
        /// </summary>
        public override void RepoUpdateEntityBinaryValue(CallContext cntx, Int64 _ID, byte[] data)
        {
            lock (SyncRoot)
            {
                var e = DataList.Where(d => d.ID == _ID).SingleOrDefault(); if (e != null) e.BinaryValue = data;
            }

        }
        public override void RepoUpdateEntityStringValue(CallContext cntx, Int64 _ID, String data)
        {
            lock (SyncRoot)
            {
                var e = DataList.Where(d => d.ID == _ID).SingleOrDefault(); if (e != null) e.StringValue = data;
            }

        }



        /// <summary>
        /// Reads another set's static list while holding this set's lock and returns a copy of the
        /// parent, or null when ApplicationID matches nothing.
        /// </summary>
        public override Application_ LoadUpperApplication_Ref(CallContext cntx, UserProfile entity)
        {
            lock (SyncRoot)
            {
                return Application_Repo.DataList
                    .Where(d => d.ID == entity.ApplicationID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
            }

        }
        public override UserProfileType LoadUpperUserProfileTypeRef(CallContext cntx, UserProfile entity)
        {
            lock (SyncRoot)
            {
                return UserProfileTypeRepo.DataList
                    .Where(d => d.ID == entity.TypeID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
            }

        }
        /// <summary>
        /// A null UserID matches no user, so this returns null for profiles without a user.
        /// </summary>
        public override User LoadUpperUserRef(CallContext cntx, UserProfile entity)
        {
            lock (SyncRoot)
            {
                return UserRepo.DataList
                    .Where(d => d.ID == entity.UserID)
                    .Select(d => d.ShallowCopy(false, false))
                    .SingleOrDefault();
            }

        }
        #endregion
        #region Relation Handling Code
        /// <summary>
        /// Walks upward from a profile. For each parent set not listed in excludedSets it loads the
        /// parent if absent and lets that set's repository keep walking upward. If futherDrillSets
        /// names the set, it also loads the parent's dependents, with UserProfile added to the
        /// exclusions so that walk does not descend back into this set.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, UserProfile entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null) return;


            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Application_))
            {
                // A new instance is enough, because the repositories keep their data in static
                // lists.
                Application_Repo entrepo = new Application_Repo();
                if (entity.Application_Ref == null) entity.Application_Ref = LoadUpperApplication_Ref(cntx, entity);
                entrepo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {

                    // SingleOrDefault throws if futherDrillSets holds more than one entry for the
                    // same set type.
                    var entfd = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();
                    if (entfd != null)
                    {
                        // The exclusions are extended on a copy, so the caller's array and the
                        // sibling branches below are not affected.
                        var lstExcludes = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        lstExcludes.Add(EntitySetType.UserProfile);
                        if (entfd.RelatedSets != null && entfd.RelatedSets.Length > 0) lstExcludes.AddRange(entfd.RelatedSets);
                        entrepo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, lstExcludes.ToArray(), futherDrillSets);
                    }
                }
            }


            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserProfileType))
            {
                UserProfileTypeRepo entrepo = new UserProfileTypeRepo();
                if (entity.UserProfileTypeRef == null) entity.UserProfileTypeRef = LoadUpperUserProfileTypeRef(cntx, entity);
                entrepo.RepoLoadDependOnsRecurs(cntx, entity.UserProfileTypeRef, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {

                    var entfd = futherDrillSets.Where(d => d.SetType == EntitySetType.UserProfileType).SingleOrDefault();
                    if (entfd != null)
                    {
                        var lstExcludes = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        lstExcludes.Add(EntitySetType.UserProfile);
                        if (entfd.RelatedSets != null && entfd.RelatedSets.Length > 0) lstExcludes.AddRange(entfd.RelatedSets);
                        entrepo.RepoLoadDependentsRecurs(cntx, entity.UserProfileTypeRef, lstExcludes.ToArray(), futherDrillSets);
                    }
                }
            }


            if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
            {
                UserRepo entrepo = new UserRepo();
                // Unlike the other two parents the user is optional, so the loading and recursion
                // happen only when UserID is set and a user was found.
                if (entity.UserID != null && entity.UserRef == null) entity.UserRef = LoadUpperUserRef(cntx, entity);
                if (entity.UserRef != null)
                {
                    entrepo.RepoLoadDependOnsRecurs(cntx, entity.UserRef, excludedSets, futherDrillSets);
                    if (futherDrillSets != null)
                    {

                        var entfd = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
                        if (entfd != null)
                        {
                            var lstExcludes = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                            lstExcludes.Add(EntitySetType.UserProfile);
                            if (entfd.RelatedSets != null && entfd.RelatedSets.Length > 0) lstExcludes.AddRange(entfd.RelatedSets);
                            entrepo.RepoLoadDependentsRecurs(cntx, entity.UserRef, lstExcludes.ToArray(), futherDrillSets);
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Returns at once without loading anything; RepoLoadEntityGraphRecurs still calls it after
        /// loading the parents.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, UserProfile entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {

        }
        #endregion


        #region Query Methods
        /// <summary>
        /// Counts every record, or the records the token's query yields. The provider's Source is
        /// pointed at this list before GenQuery builds on it, and a failed GenQuery throws.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserProfile> res;
                res = DataList.Select(d => d); // this line is created for later refactoring 
                if (queryptr != null)
                {
                    var qu = queryptr.Provider as QueryProvider;
                    bool suc;
                    qu.Source = res;
                    res = qu.GenQuery(cntx, null, out suc);
                    if (suc) return res.Count();
                    else throw new Exception("syntax error");
                }
                else return res.Count();
            }

        }
        /// <summary>
        /// Unlike RepoQueryAll it asks for no copies, so callers receive the stored objects
        /// themselves.
        /// </summary>
        public override IEnumerable<UserProfile> RepoQuery(CallContext cntx, SortToken queryptr, Int32? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, false);
        }
        /// <summary>
        /// Copies by default. Both branches materialise the results with ToList before the lock is
        /// released.
        /// </summary>
        IEnumerable<UserProfile> _Query(CallContext cntx, SortToken queryptr, Int32? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserProfile> res;
                // With no query token the projected sequence is materialised while the lock is
                // still held, so it reflects DataList at that moment.
                if (queryptr == null) { res = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d); if (maxcount != null) res = res.Take(maxcount.Value); return res.ToList(); } else res = DataList.Select(d => d); // this line is created for later refactoring  
                // The token's provider builds the filtered and ordered sequence on top of
                // DataList; there is no earlier item to page from here, so prevlast is null.
                if (queryptr != null)
                {
                    var qu = queryptr.Provider as QueryProvider;
                    bool suc;
                    qu.Source = res;
                    res = qu.GenQuery(cntx, null, out suc);
                    if (suc)
                    {
                        if (maxcount != null) res = res.Take(maxcount.Value);
                        // Copying (or not) runs inside the lock; RepoQuery passes shallowCopy false and
                        // therefore hands out the live stored instances.
                        return res.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                    }
                    else throw new Exception("syntax error");
                }
            }
            return null;
        }

        /// <summary>
        /// Gives callers shallow copies through the default shallowCopy value.
        /// </summary>
        public override IEnumerable<UserProfile> RepoQueryAll(CallContext cntx, SortToken queryptr, Int32? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount);
        }



        /// <summary>
        /// Each key wrapper that is null leaves its column unfiltered, so constraints with all
        /// three wrappers null count the whole set before the token's query is applied.
        /// </summary>
        public override long RepoConstraintQueryCount(CallContext cntx, UserProfileSetConstraints constraints, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserProfile> res;
                res = DataList.Where(d => (constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) && (constraints.TypeIDWrap != null ? d.TypeID == constraints.TypeIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true));
                if (queryptr != null)
                {
                    var qu = queryptr.Provider as QueryProvider;
                    bool suc;
                    qu.Source = res;
                    res = qu.GenQuery(cntx, null, out suc);
                    if (suc) return res.Count();
                    else throw new Exception("syntax error");
                }
                else return res.Count();
            }

        }
        /// <summary>
        /// Evaluates each constraint set in turn and reports only those with matches, by their
        /// position in the input. For example, counts of 0, 4 and 1 give two pointers: index 1 with
        /// 4 items and index 2 with 1 item.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserProfileSetConstraints[] cnstSets, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                List<ConstraintsPtr> tmp = new List<ConstraintsPtr>();
                for (int i = 0; i < cnstSets.Length; i++)
                {
                    var constraints = cnstSets[i];
                    IEnumerable<UserProfile> res;
                    res = DataList.Where(d => (constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) && (constraints.TypeIDWrap != null ? d.TypeID == constraints.TypeIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true));
                    if (queryptr != null)
                    {
                        // The same provider object is pointed at a new Source on each pass, so its
                        // query is rebuilt for every constraint set.
                        var qu = queryptr.Provider as QueryProvider;
                        bool suc;
                        qu.Source = res;
                        res = qu.GenQuery(cntx, null, out suc);
                        if (suc)
                        {
                            int cnt = res.Count();
                            if (cnt > 0) tmp.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = cnt });
                        }
                        else throw new Exception("syntax error");
                    }
                    else
                    {
                        int cnt = res.Count();
                        if (cnt > 0) tmp.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = cnt });
                    }
                }
                return tmp.ToArray();
            }

        }
        /// <summary>
        /// Like RepoQuery, this passes shallowCopy false and so returns the stored instances.
        /// </summary>
        public override IEnumerable<UserProfile> RepoConstraintQuery(CallContext cntx, UserProfileSetConstraints constraints, SortToken queryptr, Int32? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }

        /// <summary>
        /// Constraint filtering works as in RepoConstraintQueryCount; the token's query, when
        /// present, is applied after it, and maxcount is applied last.
        /// </summary>
        IEnumerable<UserProfile> _ConstraintQuery(CallContext cntx, UserProfileSetConstraints constraints, SortToken queryptr, Int32? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserProfile> res;
                if (queryptr == null)
                {
                    res = DataList.Where(d => (constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) && (constraints.TypeIDWrap != null ? d.TypeID == constraints.TypeIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
                    if (maxcount != null) res = res.Take(maxcount.Value);
                    // As with the unconstrained query, this sequence is materialised before the
                    // lock is left.
                    return res.ToList();
                }
                else res = DataList.Where(d => (constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) && (constraints.TypeIDWrap != null ? d.TypeID == constraints.TypeIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)); // this line is created for later refactoring 
                if (queryptr != null)
                {
                    var qu = queryptr.Provider as QueryProvider;
                    bool suc;
                    qu.Source = res;
                    res = qu.GenQuery(cntx, null, out suc);
                    if (suc)
                    {
                        if (maxcount != null) res = res.Take(maxcount.Value);
                        return res.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                    }
                    else throw new Exception("syntax error");
                }
            }
            return null;
        }
        /// <summary>
        /// Returns shallow copies through the default shallowCopy value.
        /// </summary>
        public override IEnumerable<UserProfile> RepoConstraintQueryAll(CallContext cntx, UserProfileSetConstraints constraints, SortToken queryptr, Int32? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount);
        }

        /// <summary>
        /// Needs a non-null token, since its provider is used at once. It describes up to maxblocks
        /// pages by their first and last items. For example, 23 items at page size 10 with no limit
        /// give residue 3, three pages covering items 0–9, 10–19 and 20–22, and IsLastBlock true.
        /// </summary>
        public override UserProfilePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserProfile prevlast, int? maxblocks = null)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserProfile> res;
                res = DataList.Select(d => d); // this line is created for later refactoring  
                var qu = queryptr.Provider as QueryProvider;
                bool suc;
                qu.Source = res;
                res = qu.GenQuery(cntx, prevlast, out suc);
                if (!suc) throw new Exception("syntax error");
                int totalCount = res.Count();
                int blkCount, residue;
                bool last;
                if (maxblocks != null)
                {
                    // When more items remain than maxblocks full pages can hold, only maxblocks
                    // full pages are described and the block is not last. For example, 23 items
                    // with page size 10 and maxblocks 2 give two full pages.
                    if (totalCount > maxblocks * pagesize)
                    {
                        blkCount = maxblocks.Value;
                        residue = 0;
                        last = false;
                    }
                    else
                    {
                        // One extra page is added for a partial remainder. For example, 20 items
                        // at size 10 give residue 0 and 2 pages, while 21 give residue 1 and 3
                        // pages.
                        residue = totalCount % pagesize;
                        blkCount = residue != 0 ? totalCount / pagesize + 1 : totalCount / pagesize;
                        last = true;
                    }

                }
                else
                {
                    residue = totalCount % pagesize;
                    blkCount = residue != 0 ? totalCount / pagesize + 1 : totalCount / pagesize;
                    last = true;
                }

                var blk = new UserProfilePageBlock();
                blk.TotalEntities = totalCount;
                // TotalPages counts every page of the query result, not only the pages described
                // in this block.
                blk.TotalPages = totalCount % pagesize == 0 ? totalCount / pagesize : (totalCount / pagesize) + 1;

                if (blkCount > 0)
                {
                    List<UserProfile> tmp = new List<UserProfile>();
                    for (int i = 0; i < blkCount; i++)
                    {
                        // Every page is full except the final one, which holds only the residue
                        // when the count does not divide evenly.
                        int curNum = i < blkCount - 1 ? pagesize : residue == 0 ? pagesize : residue;
                        // Each Skip and Take runs the deferred query again from the start, so
                        // every page costs two more passes over the result.
                        var t1 = i == 0 ? res.Take(1).Single() : res.Skip(i * pagesize).Take(1).Single();
                        tmp.Add(t1.ShallowCopy(false, false));


                        var t2 = res.Skip(i * pagesize + curNum - 1).Take(1).Single();
                        tmp.Add(t2.ShallowCopy(false, false));
                    }

                    // tmp holds a first and last item for each page in turn, so page i takes
                    // entries 2i and 2i+1.
                    List<UserProfilePage> pages = new List<UserProfilePage>();
                    for (int i = 0; i < tmp.Count; i += 2)
                    {
                        var p = new UserProfilePage(0);
                        p.Index_ = i / 2;
                        p.FirstItem = tmp[i];
                        p.LastItem = tmp[i + 1];
                        pages.Add(p);
                    }
                    blk.IsLastBlock = last;
                    if (maxblocks != null && !blk.IsLastBlock) blk.IsLastBlock = tmp.Count < maxblocks.Value;
                    // Only the final page of a last block is flagged, telling the caller that no
                    // page follows.
                    if (blk.IsLastBlock && pages.Count > 0) pages[pages.Count - 1].IsLastPage = true;
                    blk.Pages = pages.ToArray();
                    blk.BlockCount = pages.Count;
                }
                else // no items
                {
                    // With no matching items the block still holds one empty page, so callers can
                    // always read Pages[0].
                    blk.BlockCount = 0;
                    blk.IsLastBlock = true;
                    blk.Pages = new UserProfilePage[] { new UserProfilePage(0) };
                }

                return blk;

            }

        }
        /// <summary>
        /// Returns at most pagesize items of the token's query, which GenQuery builds from
        /// prevlast. The shallow copies are made lazily as the caller enumerates the result, taken
        /// from the fixed list lst after the lock has been released.
        /// </summary>
        public override IEnumerable<UserProfile> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserProfile prevlast)
        {
            lock (SyncRoot)
            {
                IEnumerable<UserProfile> res;
                res = DataList.Select(d => d); // this line is created for later refactoring  
                var qu = queryptr.Provider as QueryProvider;
                bool suc;
                qu.Source = res;
                res = qu.GenQuery(cntx, prevlast, out suc);
                if (!suc) throw new Exception("syntax error");
                var lst = res.Count() > pagesize ? res.Select(d => d).Take(pagesize).ToList() : res.ToList();
                return lst.Select(d => d.ShallowCopy(false, false));
            }

        }
        #endregion



    }
}
