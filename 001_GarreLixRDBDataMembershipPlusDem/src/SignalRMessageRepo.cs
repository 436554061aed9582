/*
 * Keeps SignalRMessage records in a static in-memory list that every instance shares, and
 * implements the SignalRMessageRepoBase operations against it: add-or-update, remove, lookups by
 * key and by TimeStamp, counts, filtered queries and paging. Each message points to an
 * Application_ through ApplicationID, which is resolved against Application_Repo.DataList. A save
 * first stores a changed or unpersisted attached application, then checks the foreign key, then
 * matches an existing record by TimeStamp. New IDs come from the static counter __maxIDId, which
 * InitRelationship raises above the IDs already in DataList, so it belongs after existing records
 * are placed there and before new adds. Most data operations lock on the static SyncRoot, and
 * queries hand filtering and ordering to the QueryProvider carried by a SortToken.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    /// <summary>
    /// Every storage member is static, so all instances of this repository read and write the same
    /// list, counter and lock.
    /// </summary>
    public class SignalRMessageRepo : SignalRMessageRepoBase
    {
        /// <summary>
        /// Creates the backing list on first read and returns that same list afterward, so whatever
        /// callers add through it lands in _dataList.
        /// </summary>
        internal static List<SignalRMessage> DataList
        {
            get
            {
                if (_dataList == null) _dataList = new List<SignalRMessage>();
                return _dataList;
            }
        }

        /// <summary>
        /// Prepares records already in the list. It wires each record's lazy Application_ loader,
        /// clears its cached DistinctString and pushes __maxIDId past the highest ID. For stored
        /// IDs 3 and 7 the counter goes 1→4→8, so the next added message gets ID 8. It does nothing
        /// if DataList was never read.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null) return;
            foreach (var d in _dataList.Select(d=>d))
            {
                // Copying ApplicationID into a per-iteration local fixes the key the loader looks
                // up, so a later change to d.ApplicationID does not redirect it.
                string e_ApplicationID = d.ApplicationID;
                // The loader returns null when no application has that ID, and SingleOrDefault
                // throws if two applications share it.
                d.AutoLoadApplication_Ref = () => 
                    Application_Repo.DataList.Where(a => a.ID == e_ApplicationID).SingleOrDefault();
                d.DistinctString = null;
                if (d.ID >= __maxIDId)
                    __maxIDId = d.ID+1;
            }
        }

        /// <summary>
        /// Drops every cached Application_ link and loader, so each record keeps only its
        /// ApplicationID key until InitRelationship wires them again.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null) return;
            foreach (var d in _dataList.Select(d=>d))
            {
                d.DistinctString = null;
                d.Application_Ref = null;
                d.AutoLoadApplication_Ref = null;
            }
        }

        public override string NextJoin(string membname, string psetid)
        {
            return null;
        }

        /// <summary>
        /// The in-memory store counts as present for every context.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }

        /// <summary>
        /// Serializes saves on the shared SyncRoot, so the TimeStamp match and ID allocation in
        /// _repoAddOrUpdate cannot interleave with another save.
        /// </summary>
        public override SignalRMessageUpdateResult RepoAddOrUpdate(CallContext cntx, SignalRMessage entity)
        {
            lock(SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
        }

        /// <summary>
        /// Saves entity in four stages and reports the outcome as flags in OpStatus. It saves an
        /// attached application that is changed or unpersisted, checks that ApplicationID names a
        /// stored application, normalizes values, and then either inserts a new record or matches
        /// an existing one by TimeStamp. Early returns at the application and foreign-key stages
        /// leave entity's IsPersisted and IsEntityChanged as they were.
        /// </summary>
        SignalRMessageUpdateResult _repoAddOrUpdate(CallContext cntx, SignalRMessage entity)
        {
            var ret = new SignalRMessageUpdateResult() { UpdatedItem = entity };
            // An attached application is saved first so that its final ID can become this
            // message's ApplicationID.
            if(entity.Application_Ref != null)
            {
                if(entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted)
                {
                    Application_RepoBase app_Repo = RDBContext.CreateApplication_Repo();

                    var _res = app_Repo.RepoAddOrUpdate(cntx, entity.Application_Ref);

                    // A conflict, or no returned item, from the application save means the message
                    // is not stored; entity itself comes back as ConflictItem.
                    if (_res.ConflictItem != null || _res.UpdatedItem == null)
                    {
                        ret.OpStatus |= RepoOpStatus._RELATED_OFFLINE;
                        ret.ConflictItem = entity;
                        return ret;
                    }

                    // Any failure flag from the application save is passed on: the message is
                    // marked _RELATED_OFFLINE and the application's own flags are kept in
                    // RelatedOpStatus for the caller.
                    if ((_res.OpStatus & RepoOpStatus._INVALID) != 0 ||
                        (_res.OpStatus & RepoOpStatus._DEPENDENT_MISSING) != 0 ||
                        (_res.OpStatus & RepoOpStatus._RELATED_OFFLINE) != 0 ||
                        (_res.OpStatus & RepoOpStatus._RECURSIVE_OFFLINE) != 0)
                    {
                        ret.OpStatus |= RepoOpStatus._RELATED_OFFLINE;
                        ret.RelatedOpStatus = _res.OpStatus;
                        return ret;
                    }

                    // The application repository may have assigned a different ID, and the message
                    // adopts it; _FK_CHANGED is raised only when that save reported _CHANGED.
                    if(entity.ApplicationID != _res.UpdatedItem.ID)
                    {
                        entity.ApplicationID = _res.UpdatedItem.ID;

                        if ((_res.OpStatus & RepoOpStatus._CHANGED) != 0)
                            ret.OpStatus |= RepoOpStatus._FK_CHANGED;
                    }
                }
            }


            // A null ApplicationID skips this check, so messages without an application are
            // accepted. A non-null key with no matching Application_ record either returns
            // _DEPENDENT_MISSING, when the context ignores invalid items, or throws.
            if (entity.ApplicationID != null)
            {
                var _fproxy_ApplicationID = Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault();

                if (_fproxy_ApplicationID == null)
                {
                    if (cntx.IgnoreInvalideItems)
                    {
                        ret.OpStatus |= RepoOpStatus._DEPENDENT_MISSING;
                        return ret;
                    }
                    else
                        throw new Exception("Foreign key invalid!");
                }
            }

            // Runs only after both checks have passed, so a rejected entity is returned without
            // normalization.
            entity.NormalizeValues();

            // TimeStamp acts as the natural key: a stored record with the same TimeStamp is
            // treated as this entity whatever its ID. SingleOrDefault throws if the list already
            // holds two records with that TimeStamp.
            var myproxy = DataList.Where(d => d.TimeStamp == entity.TimeStamp).SingleOrDefault();

            if (myproxy == null)
            {
                // A new record always takes the next counter value, and any incoming ID is
                // discarded. _CHANGED is raised only when a persisted entity arrives with a
                // different ID. Example: with the counter at 8, a persisted entity with ID 3 is
                // stored as 8, the counter moves to 9 and _CHANGED is set.
                var keyvalueID = entity.ID;
                entity.ID = __maxIDId;
                __maxIDId++;

                if(entity.IsPersisted && keyvalueID != entity.ID)
                    ret.OpStatus |= RepoOpStatus._CHANGED;

                // The list keeps the object returned by ShallowCopy rather than entity, and that
                // stored object gets its own loader and flags; entity's flags are set at the end
                // of the method.
                myproxy = entity.ShallowCopy(false, false);
                DataList.Add(myproxy);

                string e_ApplicationID = myproxy.ApplicationID;
                myproxy.AutoLoadApplication_Ref = () => 
                    Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();

                myproxy.IsPersisted = true;
                myproxy.IsEntityChanged = false;
                myproxy.DistinctString = null;

                ret.OpStatus |= RepoOpStatus._NEW;

                // Subscribers receive the caller's entity, which already carries the newly
                // assigned ID.
                RDBContext.OnEntityUpdated(EntitySetType.SignalRMessage, ret.OpStatus, entity);
            }
            else
            {
                var overwriteExisting = false;

                if (entity.IsPersisted || cntx.OverrideExisting || !overwriteExisting)
                {
                    // Scans for the stored record with the same TimeStamp. entity takes that
                    // record's ID and raises _KEY_CHANGED when the IDs differed; when they already
                    // agree and no merge happens, the result is _IGNORED.
                    int i = 0;
                    for(i=0;i<DataList.Count;i++)
                    {
                        if (DataList[i].TimeStamp == entity.TimeStamp)
                        {
                            if(entity.ID != myproxy.ID)
                            {
                                entity.ID = myproxy.ID;
                                ret.OpStatus |= RepoOpStatus._KEY_CHANGED;
                            }

                            if (overwriteExisting)
                            {
                                SignalRMessage.MergeChanges(entity, myproxy);

                                ret.OpStatus |= RepoOpStatus._UPDATED;
                                RDBContext.OnEntityUpdated(EntitySetType.SignalRMessage, ret.OpStatus, entity);
                            }
                            else if((ret.OpStatus & RepoOpStatus._KEY_CHANGED) == 0)
                                ret.OpStatus |= RepoOpStatus._IGNORED;

                            break;
                        }
                    }
                }
                else
                {
                    if (cntx.IgnoreInvalideItems)
                        ret.OpStatus |= RepoOpStatus._INVALID;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
            }

            // Reached after either an insert or a match. The caller's entity is marked persisted
            // and unchanged and its DistinctString cache is cleared, while the stored record keeps
            // its own state.
            entity.IsPersisted = true;
            entity.IsEntityChanged = false;
            entity.DistinctString = null;

            return ret;
        }

        /// <summary>
        /// Removes under the shared lock.
        /// </summary>
        public override void RepoRemove(CallContext cntx, SignalRMessage entity)
        {
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
        }

        /// <summary>
        /// Matches by ID, not by TimeStamp, and removes the first hit. An ID that is not in the
        /// list is a silent no-op and raises no event. The stored record's loader is cleared before
        /// removal, and the event reports the caller's entity with _DELETED.
        /// </summary>
        void _repoRemove(CallContext cntx, SignalRMessage entity)
        {
            int i = -1;
            for (int j = 0; j < DataList.Count; j++)
            {
                if (DataList[j].ID == entity.ID)
                {
                    i = j;
                    break;
                }
            }

            if (i == -1)
                return;

            DataList[i].AutoLoadApplication_Ref = null;
            DataList.RemoveAt(i);

            RDBContext.OnEntityUpdated(EntitySetType.SignalRMessage, RepoOpStatus._DELETED, entity);
        }

        /// <summary>
        /// Returns a ShallowCopy of the record with that ID, or null when there is none. IDs from
        /// the add path are unique, and SingleOrDefault would throw on duplicates.
        /// </summary>
        public override SignalRMessage RepoLookupByKey(CallContext cntx, long _ID)
        {
            lock (SyncRoot)
            return (from d in DataList
                    where d.ID == _ID
                    select d.ShallowCopy(false, false)).SingleOrDefault();
        }

        /// <summary>
        /// Loads the record by key and then its Application_ chain. Each step takes the lock
        /// separately, so the graph is not read under one lock. A missing key yields null, which
        /// both loaders accept.
        /// </summary>
        public override SignalRMessage RepoLoadEntityGraphRecurs(CallContext cntx, long _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            SignalRMessage entity = RepoLookupByKey(cntx, _ID);
            // load all dependents
            RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
            return entity;
        }

        /// <summary>
        /// Returns copies of every record with the given TimeStamp, or an empty list.
        /// </summary>
        public override System.Collections.Generic.List<SignalRMessage> RepoLookupByNature(CallContext cntx, long _TimeStamp)
        {
            lock (SyncRoot)
            return (from d in DataList
                    where d.TimeStamp == _TimeStamp
                    select d.ShallowCopy(false, false)).ToList();
        }

        /// <summary>
        /// Resolves ApplicationID against Application_Repo.DataList under this class's SyncRoot and
        /// returns a ShallowCopy, or null when no application matches.
        /// </summary>
        public override Application_ LoadUpperApplication_Ref(CallContext cntx, SignalRMessage entity)
        {
            lock (SyncRoot)
            return (from d in Application_Repo.DataList
                    where d.ID == entity.ApplicationID
                    select d.ShallowCopy(false, false)).SingleOrDefault();
        }

        /// <summary>
        /// Walks upward. Unless Application_ is excluded, it attaches the application when not yet
        /// loaded (an existing Application_Ref is kept) and recurses into that application's own
        /// depend-ons.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, SignalRMessage entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (entity == null)
                return;
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Application_))
            {
                Application_Repo dependOn_Repo = new Application_Repo();

                if (entity.ApplicationID != null && entity.Application_Ref == null)
                    entity.Application_Ref = LoadUpperApplication_Ref(cntx, entity);
                if (entity.Application_Ref != null)
                {
                    dependOn_Repo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);
                    if (futherDrillSets != null)
                    {
                        // When futherDrillSets names Application_, the application's dependents
                        // are loaded too. SignalRMessage and the entry's RelatedSets are excluded
                        // so the walk does not come back into this set. SingleOrDefault throws if
                        // two Application_ entries are present.
                        var fet = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();
                        if (fet != null)
                        {
                            // Copies excludedSets, so the caller's array is left unmodified.
                            var lExcl = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                            lExcl.Add(EntitySetType.SignalRMessage);
                            if (fet.RelatedSets != null && fet.RelatedSets.Length > 0)
                                lExcl.AddRange(fet.RelatedSets);
                            dependOn_Repo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, lExcl.ToArray(), futherDrillSets);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Has an empty body, so RepoLoadEntityGraphRecurs and other callers get only the
        /// Application_ side of the graph.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, SignalRMessage entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
        }

        /// <summary>
        /// Counts all records when queryptr is null. Otherwise it hands the list to the token's
        /// QueryProvider, lets GenQuery build the query with no previous item, and counts the
        /// result. A query that is not supported throws "syntax error".
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var src = from d in DataList
                          select d;
                if (queryptr == null)
                {
                    return src.Count();
                }

                // Source is assigned on the provider object that the token carries, so this
                // assignment and GenQuery stay together inside the lock.
                var q = queryptr.Provider as QueryProvider;

                q.Source = src;

                bool isConstraintSupported;
                src = q.GenQuery(cntx, null, out isConstraintSupported);

                if (isConstraintSupported)
                {
                    return src.Count();
                }
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Passes shallowCopy false, so callers get the stored objects themselves rather than
        /// copies.
        /// </summary>
        public override IEnumerable<SignalRMessage> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, false);
        }

        /// <summary>
        /// Builds the result list inside the lock, so the scan finishes before the lock is
        /// released. maxcount is applied after GenQuery has filtered and ordered; without a token,
        /// records come in list insertion order.
        /// </summary>
        IEnumerable<SignalRMessage> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    var query1 = (from d in DataList
                                  select d);

                    IEnumerable<SignalRMessage> src;

                    src = from d in query1
                          select shallowCopy ? d.ShallowCopy(false, false) : d;

                    if (maxcount != null)
                        src = src.Take(maxcount.Value);

                    return src.ToList();
                }

                var entquery = from d in DataList
                               select d;

                var q = queryptr.Provider as QueryProvider;

                q.Source = entquery;

                bool isConstraintSupported;
                var src0 = q.GenQuery(cntx, null, out isConstraintSupported);

                if (isConstraintSupported)
                {
                    if (maxcount != null)
                        src0 = src0.Take(maxcount.Value);
                    return (from d in src0
                           select shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Passes shallowCopy true, so each returned record is a ShallowCopy.
        /// </summary>
        public override IEnumerable<SignalRMessage> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, true);
        }

        /// <summary>
        /// Keeps only records whose ApplicationID equals ApplicationIDWrap.KeyValue when the wrap
        /// is set; a null wrap keeps every record. Counting then proceeds as in RepoQueryItemCount.
        /// </summary>
        public override long RepoConstraintQueryCount(CallContext cntx, SignalRMessageSetConstraints constraints, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                var src = from d in DataList
                          where constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true
                          select d;
                if (queryptr == null)
                {
                    return src.Count();
                }

                var q = queryptr.Provider as QueryProvider;

                q.Source = src;

                bool isConstraintSupported;
                src = q.GenQuery(cntx, null, out isConstraintSupported);

                if (isConstraintSupported)
                    return src.Count();
                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Runs one count per constraint set and reports only sets with matches, keeping each set's
        /// index. For three sets matching 2, 0 and 5 records, the result is {FkeysIndex 0, 2} and
        /// {FkeysIndex 2, 5}.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, SignalRMessageSetConstraints[] cnstSets, SortToken queryptr)
        {
            lock (SyncRoot)
            {
                List<ConstraintsPtr> ptrs = new List<ConstraintsPtr>();

                for (int i = 0; i < cnstSets.Length; i++)
                {
                    // The query reads cnstSets[i] through the loop variable, and Count() evaluates
                    // it in the same pass, before i advances.
                    var src = from d in DataList
                              where cnstSets[i].ApplicationIDWrap != null ? d.ApplicationID == cnstSets[i].ApplicationIDWrap.KeyValue : true
                              select d;

                    if (queryptr == null)
                    {
                        var cnt = src.Count();
                        if (cnt > 0)
                            ptrs.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = cnt });
                    }
                    else
                    {
                        var q = queryptr.Provider as QueryProvider;

                        q.Source = src;

                        bool isConstraintSupported;
                        src = q.GenQuery(cntx, null, out isConstraintSupported);

                        if (isConstraintSupported)
                        {
                            var cnt = src.Count();
                            if (cnt > 0)
                                ptrs.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = cnt });
                        }
                        else
                            throw new Exception("syntax error");
                    }
                }
                return ptrs.ToArray();
            }
        }

        /// <summary>
        /// Passes shallowCopy false, so stored objects are returned.
        /// </summary>
        public override IEnumerable<SignalRMessage> RepoConstraintQuery(CallContext cntx, SignalRMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }

        /// <summary>
        /// Has the same shape as _Query but applies the ApplicationID filter first, so maxcount
        /// counts only matching records.
        /// </summary>
        IEnumerable<SignalRMessage> _ConstraintQuery(CallContext cntx, SignalRMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {
            lock (SyncRoot)
            {
                if (queryptr == null)
                {
                    var query1 = from d in DataList
                                 where constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true
                                 select d;

                    var src = from d in query1
                          select shallowCopy ? d.ShallowCopy(false, false) : d;

                    if (maxcount != null)
                        src = src.Take(maxcount.Value);

                    return src.ToList();
                }

                var entquery = from d in DataList
                               where constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true
                           select d;

                var q = queryptr.Provider as QueryProvider;

                q.Source = entquery;

                bool isConstraintSupported;
                var src0 = q.GenQuery(cntx, null, out isConstraintSupported);

                if (isConstraintSupported)
                {
                    if (maxcount != null)
                        src0 = src0.Take(maxcount.Value);

                    return (from d in src0
                           select shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                throw new Exception("syntax error");
            }
        }

        /// <summary>
        /// Passes shallowCopy true, so results are ShallowCopy objects.
        /// </summary>
        public override IEnumerable<SignalRMessage> RepoConstraintQueryAll(CallContext cntx, SignalRMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
        }

        /// <summary>
        /// Describes pages without returning their items: each page is given by copies of its first
        /// and last record. queryptr is required and GenQuery receives prevlast. pagesize must be
        /// nonzero, because it is used as a divisor.
        /// </summary>
        public override SignalRMessagePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, SignalRMessage prevlast, int? maxblocks = null)
        {
            lock (SyncRoot)
            {
                // step1: generate source
                var src = from d in DataList
                          select d;

                var q = queryptr.Provider as QueryProvider;

                q.Source = src;

                bool isConstraintSupported;
                src = q.GenQuery(cntx, prevlast, out isConstraintSupported);

                if (!isConstraintSupported)
                    throw new Exception("syntax error");

                // step2: generate page partition info
                int totalentities = src.Count();
                int totalPages;
                int partialblocks;
                int partialpagesize;
                bool islastblock;
                // With maxblocks set and more records than maxblocks full pages can hold, exactly
                // maxblocks full pages are described and the block is not the last. Example: 50
                // records, pagesize 10 and maxblocks 3 give 3 pages, and the block is not the
                // last.
                if (maxblocks != null)
                {
                    if ((totalentities) > (maxblocks.Value * pagesize))
                    {
                        totalPages = maxblocks.Value;
                        partialblocks = 0;
                        partialpagesize = 0;
                        islastblock = false;
                    }
                    else
                    {
                        partialblocks = 1;
                        partialpagesize = totalentities % pagesize;
                        totalPages = partialpagesize != 0 ? (totalentities / pagesize) + 1 : totalentities / pagesize;
                        islastblock = true;
                    }
                }
                else
                {
                    // Otherwise every record is covered: partialpagesize is the remainder, and a
                    // short final page is added for it. Example: 23 records at pagesize 10 give
                    // remainder 3 and 3 pages.
                    partialblocks = 1;
                    partialpagesize = totalentities % pagesize;
                    totalPages = partialpagesize != 0 ? (totalentities / pagesize) + 1 : totalentities / pagesize;
                    islastblock = true;
                }

                var pageBlock = new SignalRMessagePageBlock();
                pageBlock.TotalEntities = totalentities;
                // TotalPages counts pages for all matching records regardless of maxblocks; 50
                // records at pagesize 10 give 5 even when only 3 are described.
                pageBlock.TotalPages = totalentities % pagesize == 0 ? totalentities / pagesize : (totalentities / pagesize) + 1;

                if (totalPages > 0)
                {
                    List<SignalRMessage> firstLastItems = new List<SignalRMessage>();
                    int i = 0;
                    for (; i < totalPages; i++)
                    {
                        // ift is the page's item count, which is pagesize except on a short final
                        // page. For 23 records at pagesize 10, page 2 has ift 3, so its first item
                        // is at index 20 and its last at 20+3−1=22.
                        int ift = i < totalPages - 1 ? pagesize : partialpagesize == 0 ? pagesize : partialpagesize;
                        var firstItem = i == 0 ? src.Take(1).Single() : src.Skip(i * pagesize).Take(1).Single();
                        firstLastItems.Add(firstItem.ShallowCopy(false, false));
                        var lastItem = src.Skip((i * pagesize) + ift - 1).Take(1).Single();
                        firstLastItems.Add(lastItem.ShallowCopy(false, false));
                    }

                    List<SignalRMessagePage> prts = new List<SignalRMessagePage>();

                    i = 0;
                    // firstLastItems holds first/last pairs, so each step of two becomes one page
                    // with Index_ i/2; six entries make pages 0, 1 and 2.
                    for (; i < firstLastItems.Count; i += 2)
                    {
                        SignalRMessagePage x = new SignalRMessagePage(0);
                        x.Index_ = i / 2;
                        x.FirstItem = firstLastItems[i];
                        x.LastItem = firstLastItems[i + 1];
                        prts.Add(x);
                    }

                    pageBlock.IsLastBlock = islastblock;
                    if (maxblocks != null && !pageBlock.IsLastBlock)
                        pageBlock.IsLastBlock = firstLastItems.Count < maxblocks.Value;

                    // Only a block that reaches the end of the data marks its final page
                    // IsLastPage.
                    if (pageBlock.IsLastBlock && prts.Count > 0)
                        prts[prts.Count - 1].IsLastPage = true;

                    pageBlock.Pages = prts.ToArray();
                    pageBlock.BlockCount = prts.Count;
                }
                else
                {
                    // With no matching records, the block is the last and holds one empty page;
                    // TotalEntities and TotalPages are already 0.
                    pageBlock.BlockCount = 0;
                    pageBlock.IsLastBlock = true;
                    pageBlock.Pages = new SignalRMessagePage[] { new SignalRMessagePage(0) };
                }

                return pageBlock;
            }
        }

        /// <summary>
        /// Returns the first pagesize records of the query that GenQuery builds with prevlast, or
        /// all of them when there are fewer, as ShallowCopy results. Example: 25 matches at
        /// pagesize 10 return 10 records. queryptr is required.
        /// </summary>
        public override IEnumerable<SignalRMessage> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, SignalRMessage prevlast)
        {
            lock (SyncRoot)
            {
                // step1: generate source
                var src = from d in DataList
                          select d;

                var q = queryptr.Provider as QueryProvider;

                q.Source = src;

                bool isConstraintSupported;
                src = q.GenQuery(cntx, prevlast, out isConstraintSupported);

                if (!isConstraintSupported)
                    throw new Exception("syntax error");

                // step2: generate page partition info
                var pageItems = src.Count() > pagesize ? src.Select(d => d).Take(pagesize).ToList() : src.ToList();

                return from d in pageItems
                       select d.ShallowCopy(false, false);
            }
        }

        /// <summary>
        /// A single lock object for the class, shared by all instances, guarding DataList and
        /// __maxIDId.
        /// </summary>
        static object SyncRoot = new object();
        /// <summary>
        /// Stays null until DataList is first read; InitRelationship and ResetRelationship treat
        /// null as nothing to do.
        /// </summary>
        internal static List<SignalRMessage> _dataList = null;
        /// <summary>
        /// The ID for the next new record. _repoRemove never lowers it, so removed IDs are not
        /// handed out again.
        /// </summary>
        internal static Int64 __maxIDId = 1;
    }
}
