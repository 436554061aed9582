/*
 * Keeps NotificationTaskSchedule entities in one static in-memory list shared by every instance,
 * keyed by the pair EventID and NotificationID, and serves add or update, remove, key lookup,
 * queries, counts and paging over it. A write first saves any changed or unpersisted
 * EventCalendar, MemberNotification or User reference through that entity's repo and copies the
 * new ID back. It then checks the foreign keys against those repos' static lists and stores the
 * result of ShallowCopy with lazy-load delegates. Most public members lock one static SyncRoot. A
 * SortToken's QueryProvider gets the list through Source before GenQuery, and any result it
 * reports as not synthesized throws "syntax error".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using System.Globalization;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    public class NotificationTaskScheduleRepo : NotificationTaskScheduleRepoBase
    {
        /// <summary>
        /// Creates the list on first read, so _dataList stays null until something touches
        /// DataList; InitRelationship and ResetRelationship rely on that null to do nothing before
        /// any data exists.
        /// </summary>
        internal static List<NotificationTaskSchedule> DataList
        { 
            get { return _dataList = _dataList ?? new List<NotificationTaskSchedule>(); }
        }

        /// <summary>
        /// Static, so all repo instances share one lock over DataList; _repoAddOrUpdate and
        /// _repoRemove take no lock themselves and are only entered through the locking public
        /// wrappers.
        /// </summary>
        private static object SyncRoot = new object();

        internal static List<NotificationTaskSchedule> _dataList = null;
        /// <summary>
        /// Rebuilds the lazy-load delegates on every stored item, for example after the related
        /// repos' lists have been filled; each ID is copied into a local first, so a delegate looks
        /// up the ID held at this moment, not a later value of the property.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null) return;
            foreach (var d in _dataList.Select(d=>d))
            {
                var d_EventID = d.EventID;
                d.AutoLoadEventCalendarRef = () => EventCalendarRepo.DataList.Where(e=>e.ID == d_EventID).SingleOrDefault();
                var d_NotificationID = d.NotificationID;
                d.AutoLoadMemberNotificationRef = () => MemberNotificationRepo.DataList.Where(e=>e.ID == d_NotificationID).SingleOrDefault();
                var d_AssignerID = d.AssignerID;
                d.AutoLoadUserRef = () => UserRepo.DataList.Where(e=>e.ID == d_AssignerID).SingleOrDefault();
                d.DistinctString = null;
            }
        }
        /// <summary>
        /// Undoes InitRelationship for every stored item: drops loaded references and their
        /// lazy-load delegates and clears DistinctString.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null) return;
            foreach (var d in _dataList.Select(d => d))
            {
                d.DistinctString = null;
                d.EventCalendarRef = null;
                d.AutoLoadEventCalendarRef = null;
                d.DistinctString = null;
                d.MemberNotificationRef = null;
                d.AutoLoadMemberNotificationRef = null;
                d.DistinctString = null;
                d.UserRef = null;
                d.AutoLoadUserRef = null;
            }
        }
        /// <summary>
        /// Always returns null.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }
        /// <summary>
        /// Runs the whole cascade of related saves, foreign-key checks and the store as one step
        /// under SyncRoot.
        /// </summary>
        public override NotificationTaskScheduleUpdateResult RepoAddOrUpdate(CallContext cntx, NotificationTaskSchedule entity)
        {
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

        /// <summary>
        /// Converts AssignDate to UTC (Local and Unspecified kinds go through ToUniversalTime),
        /// writes it in invariant culture at millisecond precision, then parses it back with a
        /// +00:00 offset and converts to UTC again; for example 10:15:30.1234567 UTC becomes
        /// 10:15:30.123 UTC with Kind Utc.
        /// </summary>
        public static void NormalizeDateTime(NotificationTaskSchedule entity)
        {
            DateTime iso = entity.AssignDate;
            if (iso.Kind != DateTimeKind.Utc) iso = iso.ToUniversalTime();
            string ok = iso.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            entity.AssignDate = DateTime.Parse(ok + "+00:00").ToUniversalTime();

        }
        /// <summary>
        /// Works in three phases: save changed related entities, verify foreign keys, then insert
        /// or find the stored item; each early return leaves DataList untouched and reports its
        /// outcome through OpStatus bits.
        /// </summary>
        NotificationTaskScheduleUpdateResult _repoAddOrUpdate(CallContext cntx, NotificationTaskSchedule entity)
        {
            // OpStatus starts at zero and bits are OR-ed in as the steps run; UpdatedItem is the
            // caller's object, not the stored copy.
            var ret = new NotificationTaskScheduleUpdateResult
            {
                UpdatedItem = entity
            };

            /* check related properties & add to dependency list if changed */
            if (entity.EventCalendarRef != null && (entity.EventCalendarRef.IsEntityChanged || !entity.EventCalendarRef.IsPersisted))
            {
                // The reference is saved before this entity so that its ID exists, and can be
                // copied into EventID, before the foreign-key check below.
                var eventCalendarRepo = RDBContext.CreateEventCalendarRepo();
                var result = eventCalendarRepo.RepoAddOrUpdate(cntx, entity.EventCalendarRef);
                // If the related save reports a conflict or returns no item, this entity is
                // reported as the conflict with bit 0x800 and nothing is stored.
                if (result.ConflictItem != null || result.UpdatedItem == null)
                {
                    ret.OpStatus |= 0x800;
                    ret.ConflictItem = entity;
                    return ret;
                }
                // Any of these four bits in the related save's status also stops the save; the
                // related status is handed back in RelatedOpStatus so the caller can see why.
                if ((result.OpStatus & 0x4) != 0
                    || (result.OpStatus & 0x20) != 0
                    || (result.OpStatus & 0x800) != 0
                    || (result.OpStatus & 0x1000) != 0)
                {
                    ret.OpStatus |= 0x800;
                    ret.RelatedOpStatus = result.OpStatus;
                    return ret;
                }
                // Adopts the ID the related repo ended up with; when that repo's result carries
                // bit 0x40, this result gets bit 0x80 to show a key field was rewritten.
                if (entity.EventID != result.UpdatedItem.ID)
                {
                    entity.EventID = result.UpdatedItem.ID;
                    if ((result.OpStatus & 0x40) != 0) ret.OpStatus |= 0x80;
                }

                // don't remove the reference
            }
            // Same save-first pattern as for EventCalendarRef, writing the saved ID into
            // NotificationID.
            if (entity.MemberNotificationRef != null && (entity.MemberNotificationRef.IsEntityChanged || !entity.MemberNotificationRef.IsPersisted))
            {
                var memberNotificationRepo = RDBContext.CreateMemberNotificationRepo();
                var result = memberNotificationRepo.RepoAddOrUpdate(cntx, entity.MemberNotificationRef);
                if (result.ConflictItem != null || result.UpdatedItem == null)
                {
                    ret.OpStatus |= 0x800;
                    ret.ConflictItem = entity;
                    return ret;
                }
                if ((result.OpStatus & 0x4) != 0
                    || (result.OpStatus & 0x20) != 0
                    || (result.OpStatus & 0x800) != 0
                    || (result.OpStatus & 0x1000) != 0)
                {
                    ret.OpStatus |= 0x800;
                    ret.RelatedOpStatus = result.OpStatus;
                    return ret;
                }
                if (entity.NotificationID != result.UpdatedItem.ID)
                {
                    entity.NotificationID = result.UpdatedItem.ID;
                    if ((result.OpStatus & 0x40) != 0) ret.OpStatus |= 0x80;
                }

                // don't remove the reference
            }
            // Same save-first pattern for the User reference, writing the saved ID into
            // AssignerID.
            if (entity.UserRef != null && (entity.UserRef.IsEntityChanged || !entity.UserRef.IsPersisted))
            {
                var userRepo = RDBContext.CreateUserRepo();
                var result = userRepo.RepoAddOrUpdate(cntx, entity.UserRef);
                if (result.ConflictItem != null || result.UpdatedItem == null)
                {
                    ret.OpStatus |= 0x800;
                    ret.ConflictItem = entity;
                    return ret;
                }
                if ((result.OpStatus & 0x4) != 0
                    || (result.OpStatus & 0x20) != 0
                    || (result.OpStatus & 0x800) != 0
                    || (result.OpStatus & 0x1000) != 0)
                {
                    ret.OpStatus |= 0x800;
                    ret.RelatedOpStatus = result.OpStatus;
                    return ret;
                }
                if (entity.AssignerID != result.UpdatedItem.ID)
                {
                    entity.AssignerID = result.UpdatedItem.ID;
                    if ((result.OpStatus & 0x40) != 0) ret.OpStatus |= 0x80;
                }

                // don't remove the reference
            }

            /* check related properties, return error if not found */
            if (EventCalendarRepo.DataList.Where(d => d.ID == entity.EventID).SingleOrDefault() == null)
            {
                // EventID must match an EventCalendar already in its repo's list; with
                // IgnoreInvalideItems the call returns with bit 0x20 instead of throwing, and
                // nothing is stored in either case.
                if (cntx.IgnoreInvalideItems)
                {
                    ret.OpStatus |= 0x20;
                    return ret;
                }
                throw new Exception("Foreign key invalid!");
            }

            // NotificationID is checked the same way against MemberNotificationRepo.
            if (MemberNotificationRepo.DataList.Where(d => d.ID == entity.NotificationID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    ret.OpStatus |= 0x20;
                    return ret;
                }
                throw new Exception("Foreign key invalid!");
            }

            // AssignerID is optional: a null value skips the check, unlike EventID and
            // NotificationID.
            if (entity.AssignerID != null && UserRepo.DataList.Where(d => d.ID == entity.AssignerID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    ret.OpStatus |= 0x20;
                    return ret;
                }
                throw new Exception("Foreign key invalid!");
            }


            // Normalizes before the lookup and copy, so the stored item carries the normalized
            // values too.
            NormalizeDateTime(entity);
            entity.NormalizeValues();

            // Finds the stored item with the same composite key; SingleOrDefault throws if more
            // than one item matches, so this path relies on keys staying unique in DataList.
            var savedEntity = DataList.Where(d => d.EventID == entity.EventID && d.NotificationID == entity.NotificationID).SingleOrDefault();
            if (savedEntity == null)
            {
                // An empty or null key part is replaced by new GUID text before the item is
                // stored.
                if (string.IsNullOrEmpty(entity.EventID)) entity.EventID = Guid.NewGuid().ToString();
                if (string.IsNullOrEmpty(entity.NotificationID)) entity.NotificationID = Guid.NewGuid().ToString();
                // DataList keeps the result of ShallowCopy, not the caller's object, and the
                // events and flags below still refer to the caller's entity.
                savedEntity = entity.ShallowCopy(false, false);
                DataList.Add(savedEntity);
                {
                    // The delegates capture the stored item's IDs at insert time, as
                    // InitRelationship does.
                    var d_EventID = savedEntity.EventID;
                    savedEntity.AutoLoadEventCalendarRef = () => EventCalendarRepo.DataList.Where(d=>d.ID == d_EventID).SingleOrDefault();
                    var d_NotificationID = savedEntity.NotificationID;
                    savedEntity.AutoLoadMemberNotificationRef = () => MemberNotificationRepo.DataList.Where(d=>d.ID == d_NotificationID).SingleOrDefault();
                    var d_AssignerID = savedEntity.AssignerID;
                    savedEntity.AutoLoadUserRef = () => UserRepo.DataList.Where(d=>d.ID == d_AssignerID).SingleOrDefault();
                }

                // A new item gets bit 0x01 and raises OnEntityUpdated with the caller's entity.
                savedEntity.IsPersisted = true;
                savedEntity.IsEntityChanged = false;
                savedEntity.DistinctString = null;
                ret.OpStatus |= 0x01;
                RDBContext.OnEntityUpdated(EntitySetType.NotificationTaskSchedule, ret.OpStatus, entity);
            }
            else
            {
                bool isMatch = false;
                if (entity.IsPersisted || cntx.OverrideExisting || !isMatch)
                {
                    // Scans for the first stored item with the same key; only one branch runs
                    // before the break.
                    for (int i = 0; i < DataList.Count; i++)
                    {
                        if (DataList[i].EventID == entity.EventID && DataList[i].NotificationID == entity.NotificationID)
                        {
                            if (isMatch)
                            {
                                NotificationTaskSchedule.MergeChanges(entity, savedEntity);
                                ret.OpStatus |= 0x02;
                                RDBContext.OnEntityUpdated(EntitySetType.NotificationTaskSchedule, ret.OpStatus, entity);
                            }
                            else if ((ret.OpStatus & 8) == 0) ret.OpStatus |= 0x400; // an item with this key is stored and nothing was merged: 0x400 marks nothing changed
                            break;
                        }
                    }
                }
                else
                {
                    if (cntx.IgnoreInvalideItems) 
                        ret.OpStatus |= 0x04;
                    else throw new Exception("Overwriting existing entity is not allowed");
                }
            }
            // Reached on every path that did not return early, including the 0x400 path, so the
            // caller's entity is always marked persisted and unchanged here.
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;

            return ret;
        }
        /// <summary>
        /// Removal runs under the same lock as writes.
        /// </summary>
        public override void RepoRemove(CallContext cntx, NotificationTaskSchedule entity)
        {
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }
        /// <summary>
        /// Finds the first item with the same EventID and NotificationID; when none matches the
        /// call does nothing and raises no event.
        /// </summary>
        void _repoRemove(CallContext cntx, NotificationTaskSchedule entity)
        {
            int indx = -1;
            for (int i = 0; i < DataList.Count; i++)
            {
                if (DataList[i].EventID == entity.EventID && DataList[i].NotificationID == entity.NotificationID)
                {
                    indx = i;
                    break;
                }
            }
            if (indx > -1)
            {
                // The lazy-load delegates are cleared before the item leaves the list, and the
                // update event gets status 0x100 with the caller's entity, not the removed item.
                DataList[indx].AutoLoadEventCalendarRef = null;
                DataList[indx].AutoLoadMemberNotificationRef = null;
                DataList[indx].AutoLoadUserRef = null;
                DataList.RemoveAt(indx);
                RDBContext.OnEntityUpdated(EntitySetType.NotificationTaskSchedule, 0x100, entity);
            }
        }
        /// <summary>
        /// Returns a shallow copy of the stored item, or null when the key is absent; duplicates
        /// would make SingleOrDefault throw.
        /// </summary>
        public override NotificationTaskSchedule RepoLookupByKey(CallContext cntx, string _EventID, string _NotificationID)
        {
            lock (SyncRoot)
            {
                return DataList.Where(d => d.EventID == _EventID && d.NotificationID == _NotificationID).Select(d=>d.ShallowCopy(false, false)).SingleOrDefault();
            }
        }
        /// <summary>
        /// Takes no lock of its own; each step locks separately. A missing key yields null, which
        /// RepoLoadDependOnsRecurs accepts by returning at once.
        /// </summary>
        public override NotificationTaskSchedule RepoLoadEntityGraphRecurs(CallContext cntx, string _EventID, string _NotificationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            NotificationTaskSchedule ret = RepoLookupByKey(cntx, _EventID, _NotificationID);
            RepoLoadDependOnsRecurs(cntx, ret, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, ret, excludedSets, futherDrillSets);
            return ret;
        }
        /// <summary>
        /// Uses the same filter as RepoLookupByKey but returns a list, which is empty rather than
        /// null when nothing matches.
        /// </summary>
        public override List<NotificationTaskSchedule> RepoLookupByNature(CallContext cntx, string _EventID, string _NotificationID)
        {
            lock (SyncRoot)
            {
                return DataList.Where(d => d.EventID == _EventID && d.NotificationID == _NotificationID).Select(d => d.ShallowCopy(false, false)).ToList();
            }
        }
        /// <summary>
        /// Reads EventCalendarRepo's list under this repo's SyncRoot; returns a shallow copy, or
        /// null when EventID matches nothing.
        /// </summary>
        public override EventCalendar LoadUpperEventCalendarRef(CallContext cntx, NotificationTaskSchedule entity)
        {
            lock (SyncRoot)
            {
                return EventCalendarRepo.DataList.Where(d => d.ID == entity.EventID).Select(d=>d.ShallowCopy(false, false)).SingleOrDefault();
            }
        }

        public override MemberNotification LoadUpperMemberNotificationRef(CallContext cntx, NotificationTaskSchedule entity)
        {
            lock (SyncRoot)
            {
                return MemberNotificationRepo.DataList.Where(d => d.ID == entity.NotificationID).Select(d=>d.ShallowCopy(false, false)).SingleOrDefault();
            }
        }

        public override User LoadUpperUserRef(CallContext cntx, NotificationTaskSchedule entity)
        {
            lock (SyncRoot)
            {
                return UserRepo.DataList.Where(d => d.ID == entity.AssignerID).Select(d=>d.ShallowCopy(false, false)).SingleOrDefault();
            }
        }

        /// <summary>
        /// For each referenced set not in excludedSets, fills the reference if it is missing, loads
        /// its lazily loaded text fields, and recurses into that repo's own references. When
        /// futherDrillSets has an entry for that set, it also loads that entity's dependents. In
        /// that call NotificationTaskSchedule and the entry's RelatedSets are excluded, so the walk
        /// does not come back here.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, NotificationTaskSchedule entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null) return;

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.EventCalendar))
            {
                EventCalendarRepo repo = new EventCalendarRepo();
                if (entity.EventCalendarRef == null) entity.EventCalendarRef = LoadUpperEventCalendarRef(cntx, entity);
                // Description is fetched once; IsDescriptionLoaded stops repeated loads on later
                // walks, and only Item1 of the returned tuple is used.
                if (!entity.EventCalendarRef.IsDescriptionLoaded)
                {
                    entity.EventCalendarRef.Description = repo.RepoLoadEntityDescription(cntx, entity.EventCalendarRef.ID).Item1;
                    entity.EventCalendarRef.IsDescriptionLoaded = true;
                }
                repo.RepoLoadDependOnsRecurs(cntx, entity.EventCalendarRef, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {
                    // At most one drill entry per set type is expected; SingleOrDefault throws on
                    // two.
                    var drillDownProps = futherDrillSets.Where(d => d.SetType == EntitySetType.EventCalendar).SingleOrDefault();
                    if (drillDownProps != null)
                    {
                        // Builds a new list so the caller's excludedSets array is left unchanged
                        // for the remaining branches.
                        List<EntitySetType> excldSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        excldSets.Add(EntitySetType.NotificationTaskSchedule);
                        if (drillDownProps.RelatedSets != null && drillDownProps.RelatedSets.Length > 0)
                            excldSets.AddRange(drillDownProps.RelatedSets);
                        repo.RepoLoadDependentsRecurs(cntx, entity.EventCalendarRef, excldSets.ToArray(), futherDrillSets);
                    }
                }
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.MemberNotification))
            {
                MemberNotificationRepo repo = new MemberNotificationRepo();
                if (entity.MemberNotificationRef == null) entity.MemberNotificationRef = LoadUpperMemberNotificationRef(cntx, entity);
                // NoticeMsg and NoticeData are loaded separately, each guarded by its own loaded
                // flag.
                if (!entity.MemberNotificationRef.IsNoticeMsgLoaded)
                {
                    entity.MemberNotificationRef.NoticeMsg = repo.RepoLoadEntityNoticeMsg(cntx, entity.MemberNotificationRef.ID).Item1;
                    entity.MemberNotificationRef.IsNoticeMsgLoaded = true;
                }
                if (!entity.MemberNotificationRef.IsNoticeDataLoaded)
                {
                    entity.MemberNotificationRef.NoticeData = repo.RepoLoadEntityNoticeData(cntx, entity.MemberNotificationRef.ID).Item1;
                    entity.MemberNotificationRef.IsNoticeDataLoaded = true;
                }
                repo.RepoLoadDependOnsRecurs(cntx, entity.MemberNotificationRef, excludedSets, futherDrillSets);
                if (futherDrillSets != null)
                {
                    var drillDownProps = futherDrillSets.Where(d => d.SetType == EntitySetType.MemberNotification).SingleOrDefault();
                    if (drillDownProps != null)
                    {
                        List<EntitySetType> excldSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        excldSets.Add(EntitySetType.NotificationTaskSchedule);
                        if (drillDownProps.RelatedSets != null && drillDownProps.RelatedSets.Length > 0)
                            excldSets.AddRange(drillDownProps.RelatedSets);
                        repo.RepoLoadDependentsRecurs(cntx, entity.MemberNotificationRef, excldSets.ToArray(), futherDrillSets);
                    }
                }
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
            {
                UserRepo repo = new UserRepo();
                // The User reference is optional: it is looked up only when AssignerID is set, and
                // the branch does nothing when no user is found.
                if (entity.AssignerID != null && entity.UserRef == null) entity.UserRef = LoadUpperUserRef(cntx, entity);
                if (entity.UserRef != null)
                {
                    repo.RepoLoadDependOnsRecurs(cntx, entity.UserRef, excludedSets, futherDrillSets);
                    if (futherDrillSets != null)
                    {
                        var drillDownProps = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
                        if (drillDownProps != null)
                        {
                            List<EntitySetType> excldSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                            excldSets.Add(EntitySetType.NotificationTaskSchedule);
                            if (drillDownProps.RelatedSets != null && drillDownProps.RelatedSets.Length > 0)
                                excldSets.AddRange(drillDownProps.RelatedSets);
                            repo.RepoLoadDependentsRecurs(cntx, entity.UserRef, excldSets.ToArray(), futherDrillSets);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Has an empty body, so the dependents step of RepoLoadEntityGraphRecurs adds nothing for
        /// this set.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, NotificationTaskSchedule entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {

        }

        /// <summary>
        /// With no queryptr every stored item is counted; otherwise the provider filters the list,
        /// and null is passed to GenQuery because counting starts at the beginning, with no
        /// previous item.
        /// </summary>
        public override Int64 RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var q = DataList.Select(d => d);
                if (queryptr == null) return q.Count();
                // GenQuery reads from Source, so Source must be assigned first, and both happen
                // under the lock.
                var acc = queryptr.Provider as QueryProvider;
                acc.Source = q;
                bool isSynthesized;
                q = acc.GenQuery(cntx, null, out isSynthesized);
                if (isSynthesized) return q.Count();
                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Passes shallowCopy false, so callers receive the stored objects themselves; RepoQueryAll
        /// uses the default true and returns copies.
        /// </summary>
        public override IEnumerable<NotificationTaskSchedule> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, false);
        }

        /// <summary>
        /// maxcount is applied after the provider's query, and ToList materializes the result
        /// inside the lock so later enumeration does not touch DataList.
        /// </summary>
        IEnumerable<NotificationTaskSchedule> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    var q = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
                    if (maxcount != null) q = q.Take(maxcount.Value);
                    return q.ToList();
                }
                var q0 = DataList.Select(d => d);
                var acc = queryptr.Provider as QueryProvider;
                acc.Source = q0;
                bool isSynthesized;
                q0 = acc.GenQuery(cntx, null, out isSynthesized);
                if (isSynthesized)
                {
                    if (maxcount != null) q0 = q0.Take(maxcount.Value);
                    return q0.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                throw new Exception("syntax error");
            }
        }
        /// <summary>
        /// Same as RepoQuery except every result is a shallow copy.
        /// </summary>
        public override IEnumerable<NotificationTaskSchedule> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount);
        }

        /// <summary>
        /// A null wrap puts no limit on its field, and every non-null wrap must match. For example,
        /// with only EventIDWrap set to "A", every item whose EventID is "A" is counted, whatever
        /// its NotificationID or AssignerID.
        /// </summary>
        public override Int64 RepoConstraintQueryCount(CallContext cntx, NotificationTaskScheduleSetConstraints constraints, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var q =
                from d in DataList
                where (constraints.EventIDWrap != null ? d.EventID == constraints.EventIDWrap.KeyValue : true) && (constraints.NotificationIDWrap != null ? d.NotificationID == constraints.NotificationIDWrap.KeyValue : true) && (constraints.AssignerIDWrap != null ? d.AssignerID == constraints.AssignerIDWrap.KeyValue : true)
                select d;
                if (queryptr == null)
                {
                    return q.Count();
                }
                else
                {
                    var acc = queryptr.Provider as QueryProvider;
                    acc.Source = q;
                    bool isSynthesized;
                    q = acc.GenQuery(cntx, null, out isSynthesized);
                    if (isSynthesized)
                        return q.Count();
                    throw new Exception("syntax error");
                }
            }
        }
        /// <summary>
        /// Counts matches for each constraint set and records only those with at least one match,
        /// keeping the input position in FkeysIndex. Counts of 2, 0 and 5 give two entries, {0, 2}
        /// and {2, 5}. One "syntax error" ends the whole call.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, NotificationTaskScheduleSetConstraints[] cnstSets, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                List<ConstraintsPtr> cnstptrs = new List<ConstraintsPtr>();
                for (int i = 0; i < cnstSets.Length; i++)
                {
                    var cnst = cnstSets[i];
                    var q =
                    from d in DataList
                    where (cnst.EventIDWrap != null ? d.EventID == cnst.EventIDWrap.KeyValue : true) && (cnst.NotificationIDWrap != null ? d.NotificationID == cnst.NotificationIDWrap.KeyValue : true) && (cnst.AssignerIDWrap != null ? d.AssignerID == cnst.AssignerIDWrap.KeyValue : true)
                    select d;
                    if (queryptr == null)
                    {
                        var xcount = q.Count();
                        if (xcount > 0) cnstptrs.Add(new ConstraintsPtr { FkeysIndex = i, ItemCount = xcount });
                    }
                    else
                    {
                        var acc = queryptr.Provider as QueryProvider;
                        acc.Source = q;
                        bool isSynthesized;
                        q = acc.GenQuery(cntx, null, out isSynthesized);
                        if (isSynthesized)
                        {
                            var xcount = q.Count();
                            if (xcount > 0) cnstptrs.Add(new ConstraintsPtr { FkeysIndex = i, ItemCount = xcount });
                        }
                        else throw new Exception("syntax error");
                    }
                }
                return cnstptrs.ToArray();
            }
        }
        /// <summary>
        /// Returns stored objects (shallowCopy false); RepoConstraintQueryAll returns shallow
        /// copies.
        /// </summary>
        public override IEnumerable<NotificationTaskSchedule> RepoConstraintQuery(CallContext cntx, NotificationTaskScheduleSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }

        /// <summary>
        /// Filters with the same predicate as RepoConstraintQueryCount, then either takes maxcount
        /// directly or hands the filtered sequence to the provider before taking maxcount.
        /// </summary>
        IEnumerable<NotificationTaskSchedule> _ConstraintQuery(CallContext cntx, NotificationTaskScheduleSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    var q =
                    from d in DataList
                    where (constraints.EventIDWrap != null ? d.EventID == constraints.EventIDWrap.KeyValue : true) && (constraints.NotificationIDWrap != null ? d.NotificationID == constraints.NotificationIDWrap.KeyValue : true) && (constraints.AssignerIDWrap != null ? d.AssignerID == constraints.AssignerIDWrap.KeyValue : true)
                    select shallowCopy ? d.ShallowCopy(false, false) : d;
                    if (maxcount != null) q = q.Take(maxcount.Value);
                    return q.ToList();
                }
                var q0 =
                from d in DataList
                where (constraints.EventIDWrap != null ? d.EventID == constraints.EventIDWrap.KeyValue : true) && (constraints.NotificationIDWrap != null ? d.NotificationID == constraints.NotificationIDWrap.KeyValue : true) && (constraints.AssignerIDWrap != null ? d.AssignerID == constraints.AssignerIDWrap.KeyValue : true)
                select d;
                var acc = queryptr.Provider as QueryProvider;
                acc.Source = q0;
                bool isSynthesized;
                q0 = acc.GenQuery(cntx, null, out isSynthesized);
                if (isSynthesized)
                {
                    if (maxcount != null) q0 = q0.Take(maxcount.Value);
                    return q0.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }
                throw new Exception("syntax error");
            }
        }
        public override IEnumerable<NotificationTaskSchedule> RepoConstraintQueryAll(CallContext cntx, NotificationTaskScheduleSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount);
        }

        /// <summary>
        /// Requires a queryptr and a positive pagesize (zero raises a divide-by-zero). GenQuery
        /// starts after prevlast. Each page is described only by its first and last item. For 23
        /// items with pagesize 10 and no maxblocks: remaining 3, pagecount 3, and pages span items
        /// 0–9, 10–19 and 20–22.
        /// </summary>
        public override NotificationTaskSchedulePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, NotificationTaskSchedule prevlast, int? maxblocks = null)
        {
            lock (SyncRoot)
            {
                var q = DataList.Select(d => d);
                bool synthesized;
                QueryProvider acc = queryptr.Provider as QueryProvider;
                acc.Source = q;
                q = acc.GenQuery(cntx, prevlast, out synthesized);
                if (!synthesized) throw new Exception("syntax error");
                // organize blocks
                var totalSize = q.Count();
                int pagecount, blockcount, remaining;
                bool islastblock;
                if (maxblocks != null)
                {
                    // More items than maxblocks full pages: the block is capped at maxblocks
                    // pages, all full. With 23 items, pagesize 10 and maxblocks 2: 23 > 20, so
                    // pagecount 2 and remaining 0.
                    if (totalSize > maxblocks.Value * pagesize)
                    {
                        pagecount = maxblocks.Value;
                        remaining = 0;
                        islastblock = false;
                    }
                    else
                    {
                        remaining = totalSize % pagesize;
                        pagecount = remaining != 0 ? (totalSize / pagesize) + 1 : (totalSize / pagesize);
                        islastblock = true;
                    }
                }
                else
                {
                    remaining = totalSize % pagesize;
                    pagecount = remaining != 0 ? (totalSize / pagesize) + 1 : (totalSize / pagesize);
                    islastblock = true;
                }
                var ret = new NotificationTaskSchedulePageBlock();
                ret.TotalEntities = totalSize;
                // TotalPages covers the whole query result, not just this block, so it can exceed
                // BlockCount.
                ret.TotalPages = totalSize % pagesize == 0 ? (totalSize / pagesize) : (totalSize / pagesize) + 1;
                if (pagecount > 0)
                {
                    var pglist = new List<NotificationTaskSchedule>();
                    for (int k = 0; k < pagecount; k++)
                    {
                        // Every page but the last is full; the last holds remaining items when
                        // that is non-zero.
                        var pgsize = k < pagecount - 1 ? pagesize : (remaining == 0 ? pagesize : remaining);
                        // Each page adds its first and last item to pglist as a consecutive pair,
                        // so pglist holds two entries per page; each Skip/Take re-runs the query.
                        var e1 = k == 0 ? q.Take(1).Single() : q.Skip(k * pagesize).Take(1).Single();
                        pglist.Add(e1.ShallowCopy(false, false));
                        var e2 = q.Skip((k * pagesize) + pgsize - 1).Take(1).Single();
                        pglist.Add(e2.ShallowCopy(false, false));
                    }
                    var pagelist = new List<NotificationTaskSchedulePage>();
                    // Walks pglist two at a time to rebuild one page per pair, numbered from 0.
                    for (int k = 0; k < pglist.Count; k += 2)
                    {
                        var pg = new NotificationTaskSchedulePage(0);
                        pg.Index_ = k / 2;
                        pg.FirstItem = pglist[k];
                        pg.LastItem = pglist[k + 1];
                        pagelist.Add(pg);
                    }
                    ret.IsLastBlock = islastblock;
                    if (maxblocks != null && !ret.IsLastBlock) ret.IsLastBlock = pglist.Count < maxblocks.Value;
                    // Only the final page of the last block is flagged IsLastPage.
                    if (ret.IsLastBlock && pagelist.Count > 0) pagelist[pagelist.Count - 1].IsLastPage = true;
                    ret.Pages = pagelist.ToArray();
                    ret.BlockCount = pagelist.Count;
                }
                else
                {
                    // An empty result still returns one empty page, with BlockCount 0 and
                    // IsLastBlock true.
                    ret.BlockCount = 0;
                    ret.IsLastBlock = true;
                    ret.Pages = new NotificationTaskSchedulePage[] { new NotificationTaskSchedulePage(0) };
                }
                return ret;
            }
        }
        /// <summary>
        /// Returns at most pagesize items following prevlast in the provider's order; the list is
        /// built under the lock, and the shallow copies are made as the caller enumerates.
        /// </summary>
        public override IEnumerable<NotificationTaskSchedule> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, NotificationTaskSchedule prevlast)
        {
            lock (SyncRoot)
            {
                var q = DataList.Select(d => d);
                bool synthesized;
                QueryProvider acc = queryptr.Provider as QueryProvider;
                acc.Source = q;
                q = acc.GenQuery(cntx, prevlast, out synthesized);
                if (!synthesized) throw new Exception("syntax error");
                // When the result fits in one page it is taken whole; otherwise only the first
                // pagesize items are kept.
                var xlist = q.Count() > pagesize ? q.Select(d => d).Take(pagesize).ToList() : q.ToList();
                return xlist.Select(d => d.ShallowCopy(false, false));
            }
        }
    }
}
