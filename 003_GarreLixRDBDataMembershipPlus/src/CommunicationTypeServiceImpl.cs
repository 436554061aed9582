/*
 * Serves read, count, paging, write and delete requests for CommunicationType entities on top of
 * the repository family returned by datastore, either directly or through a process-wide
 * MemoryCache. Unless the call context asks for direct data access, each cached public read method
 * hashes a key built from its name and arguments and looks it up under the shared
 * ReaderWriterLockSlim. On a miss it calls its private underscore twin, which opens a repository
 * connection, runs the query and closes the connection in finally. Writes do not touch the cache:
 * AddOrUpdateEntities and DeleteEntities go straight to the repository, and
 * EnqueueNewOrUpdateEntities hands entities to a per-caller UpdateManager whose background task
 * batches them into AddOrUpdateEntities calls. The cache, the lock and the manager table are
 * static and shared by every instance in the process, and failures are passed to the derived
 * class's HandleException.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Text;
using GarreLix.RDB.Data.MembershipPlus;
using System.Threading.Tasks;
using System.Runtime.Caching;
using System.Threading;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Abstract base that a derived class completes by supplying HandleException. Being a
    /// MarshalByRefObject, callers in another application domain reach it through a proxy rather
    /// than a copy.
    /// </summary>
    public abstract class CommunicationTypeServiceImpl : MarshalByRefObject
    {
        // Object Data Store
        MembershipPlusRepoBase ad;
        /// <summary>
        /// Per-instance repository family. While it stays null, datastore falls back to the shared
        /// MembershipPlusServiceImpl.RepoFamily, so setting it redirects every data call made by
        /// this instance.
        /// </summary>
        public MembershipPlusRepoBase InstanceRepoFamily { get { return ad; } set { ad = value; } }
        /// <summary>
        /// Repository family used by every data method here: the instance one when set, otherwise
        /// the shared one. Each underscore method reads it once into a local and also stores it on
        /// cntx.CurrentDBContext.
        /// </summary>
        internal MembershipPlusRepoBase datastore
        {
            get
            {
                if (InstanceRepoFamily == null)
                {
                    // The shared fallback is read while holding a monitor on this instance.
                    lock (this)
                    {
                        return MembershipPlusServiceImpl.RepoFamily;
                    }
                }
                else
                    return InstanceRepoFamily;
            }
        }

        protected CommunicationTypeServiceImpl()
        {
        }

        // All Service Methods Must call this only handler!!
        internal abstract void HandleException(Exception e);

        /// <summary>
        /// cache key management util
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static string Md5Key(string s)
        {
            // Reduces an arbitrarily long composite key to a fixed 32-character hex string. MD5
            // yields 16 bytes and each byte is written as two hex digits, so a byte of 10 becomes
            // "0a". Equal input strings always map to the same key, which is what lets a later
            // call find the cache entry again.
            var provider = System.Security.Cryptography.MD5.Create();
            var bytes = System.Text.Encoding.UTF8.GetBytes(s);

            StringBuilder builder = new StringBuilder();
            // The "x2" format already produces lowercase digits, so ToLower leaves each pair
            // unchanged.
            foreach (byte b in provider.ComputeHash(bytes))
                builder.Append(b.ToString("x2").ToLower());
            return builder.ToString();
        }

        #region Entity Cache Stream (ECS) Handling

        /// <summary>
        /// Static, so one cache holds the results for all instances of every derived class in the
        /// process. Entries are keyed by Md5Key strings and expire on their own after the
        /// configured number of seconds. The static _lock below guards reads and writes of this
        /// cache and also every access to UpdateManagerTable.
        /// </summary>
        internal static System.Runtime.Caching.MemoryCache cache = new MemoryCache("cccache-CommunicationType", null);

        // Create a ReaderWriterLock.
        internal static ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        #endregion

        #region Get Set Info

        /// <summary>
        /// Get the set info given an optional filter
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="filter"></param>
        public CommunicationTypeSet GetSetInfo(CallContext cntx, string filter)
        {
            // With DirectDataAccess the cache is neither read nor filled, so the caller gets the
            // database state at the moment of the call.
            if (cntx.DirectDataAccess)
                return _GetSetInfo(cntx, filter);
            else
            {
                // lockTaken and lockTaken2 record which lock mode is currently held, so the
                // finally block releases exactly that one. MustHandle is false only while the
                // loader runs, because the loader already passes its own failures to
                // HandleException; an exception escaping from it is rethrown here instead of being
                // handled a second time.
                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                // The key joins the method name, the context's CacheKey for this entity type and
                // the filter. A null filter concatenates as an empty string, so a null filter and
                // "" share one cache entry.
                var ck = Md5Key("GetSetInfo::" + cntx.CacheKey("CommunicationType") + "_" + filter);

                try
                {
                    // The shared read lock lets many callers probe the cache at once. It is
                    // released before the write lock is requested, because a ReaderWriterLockSlim
                    // created with the default recursion policy does not allow a read lock to be
                    // upgraded to a write lock.
                    _lock.EnterReadLock(); lockTaken = true;
                    CommunicationTypeSet ten = (CommunicationTypeSet)cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        // Checked again under the write lock because another caller may have
                        // filled the entry between the release of the read lock and the grant of
                        // the write lock. This keeps concurrent misses for one key from all
                        // querying the database.
                        ten = (CommunicationTypeSet)cache[ck];
                        if (ten == null)
                        {
                            // The load runs while the exclusive lock is held, so every other
                            // cached lookup in this class waits until it finishes.
                            MustHandle = false; ten = _GetSetInfo(cntx, filter); MustHandle = true;
                            // Entry lifetime in seconds: 10 unless the CommunicationTypeCacheTime
                            // app setting is present, e.g. a setting of "60" keeps the entry for
                            // one minute from now. A non-numeric setting makes int.Parse throw,
                            // and with MustHandle already back to true that exception goes to
                            // HandleException.
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]);
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),        // i.e. absolute, not sliding expiration policy
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        // Released here on the normal path and the flag cleared, so the finally
                        // block does not release the lock a second time.
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }

                    return ten;
                }
                catch (Exception e)
                {
                    // When HandleException returns instead of throwing, the caller receives null.
                    if (MustHandle) { HandleException(e); return null; }
                    else throw;
                }
                finally
                {
                    // At most one of the two flags can be set at a time, because the read lock is
                    // always released and its flag cleared before the write lock is taken.
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Get the set info given an optional filter
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="filter"></param>
        private CommunicationTypeSet _GetSetInfo(CallContext cntx, string filter)
        {
            // Declared outside the try so the finally block can reach db and close the connection
            // opened below, whether the body returns or fails.
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                // Stores the chosen repository family on the context that is passed to every
                // repository call below.
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                db.OpenRepoConnection(cntx, null);

                CommunicationTypeSet result = new CommunicationTypeSet();

                result.Sorters = new List<QToken>();
                // Sort options for the entity type. The first one doubles as the query token used
                // for counting, and all of them are returned as the available sorters.
                List<SortToken> sorts = CommunicationTypeRepoBase.GetSortOptions(false);
                // With no sort options sortToken is null, so the filter is not applied, no count
                // is taken and EntityCount keeps its default value.
                SortToken sortToken = sorts.Count > 0 ? sorts[0] : null;

                if (sortToken != null)
                {
                    if (filter != null)
                    {
                        CommunicationTypeFilter pf = new CommunicationTypeFilter();
                        // ParseBlock must hand back the same CommunicationTypeFilter instance it
                        // was given. Any other node means the text did not parse as one whole
                        // filter, and the call fails with "filter expression error", which the
                        // catch below passes to HandleException.
                        IExpressionNode eiM = sortToken.Provider.ParseBlock(pf, filter);
                        if (eiM != pf) throw new Exception("filter expression error");
                        (sortToken.Provider as CommunicationTypeRepoBase.QueryProvider).InitQuery(pf);
                        // SetFilter echoes the accepted filter text back to the caller. A null
                        // filter skips parsing, and the count below is then taken without a
                        // filter.
                        result.SetFilter = filter;
                    }
                    // Counts through the first sort token, which carries the filter initialised
                    // just above when one was given.
                    result.EntityCount = repo.RepoQueryItemCount(cntx, sortToken);
                }

                // Each sort option becomes a QToken with its name, display label and entity-access
                // flag, in the order GetSortOptions returned them.
                foreach (var sortoption in sorts)
                {
                    var sort = new QToken();
                    sort.TkName = sortoption.Name;
                    sort.DisplayAs = sortoption.DisplayLabel;
                    sort.IsEntityAccess = sortoption.IsEntityAccess;
                    result.Sorters.Add(sort);
                }
                return result;
            }
            catch (Exception e)
            {
                HandleException(e); 
                return null;
            }
            finally
            { 
                // Closes the connection opened in the try block on both the success path and the
                // handled-failure path.
                db.CloseRepoConnection(cntx);
            }
        }
        #endregion

        #region Parallel AddOrUpdate Support

        /// <summary>
        /// Static map from CallerID to that caller's UpdateManager. Every access goes through the
        /// write side of _lock, so lookups, insertions and removals never overlap.
        /// </summary>
        static Dictionary<string, UpdateManager> UpdateManagerTable = new Dictionary<string, UpdateManager>();

        /// <summary>
        /// Returns true when the caller has no manager or its queue is empty, and in the empty case
        /// the manager is removed. A manager that still holds queued items stays registered and
        /// false is returned, so its update task keeps looping.
        /// </summary>
        internal bool RemoveUpdateManager(string ManagerId)
        {
            bool managerRemoved = true;
            _lock.EnterWriteLock();
            UpdateManager manager = null;
            if (UpdateManagerTable.TryGetValue(ManagerId, out manager))
            {
                // The queue is checked while the write side of _lock is held.
                // EnqueueNewOrUpdateEntities holds the same lock while it adds items, so no items
                // can be added to this manager between the check and the removal.
                managerRemoved = manager.IsQueueEmpty;
                if (managerRemoved)
                    UpdateManagerTable.Remove(ManagerId);
            }
            _lock.ExitWriteLock();
            return managerRemoved;
        }

        /// <summary>
        /// Per-caller batcher. Callers add entities to a queue, and a background task writes the
        /// whole queue to the repository in batches through svc.AddOrUpdateEntities, using the
        /// context captured when the manager was created.
        /// </summary>
        internal class UpdateManager
        {
            CallContext _cntx;
            /// <summary>
            /// Guards the update queue. EnqueueUpdates, IsQueueEmpty and the update task read or
            /// change the queue only inside lock(SyncRoot).
            /// </summary>
            object SyncRoot = new object();
            CommunicationTypeServiceImpl svc = null;
            /// <summary>
            /// Starts unsignalled. EnqueueUpdates resets it and then waits on it. It is set either
            /// by a newly started update task as its first step, or directly by
            /// TryActivateUpdateThread when no new task is needed, and that lets the enqueuing
            /// caller return.
            /// </summary>
            ManualResetEventSlim evt = new ManualResetEventSlim(false);
            List<CommunicationType> _updates = null;
            /// <summary>
            /// Created on first use, so the queue is never null when it is read.
            /// </summary>
            List<CommunicationType> updates
            {
                get
                {
                    if (_updates == null)
                        _updates = new List<CommunicationType>();
                    return _updates;
                }
            }
            /// <summary>
            /// Set by the update task when it starts and cleared when it exits.
            /// TryActivateUpdateThread reads it to decide whether a new task is needed.
            /// </summary>
            bool IsUpdateThreadRunning = false;
            Task _updateTask = null;
            public UpdateManager(CommunicationTypeServiceImpl svc)
            {
                this.svc = svc;
            }

            /// <summary>
            /// Context used for every batch write. It is set only when the manager is created, so
            /// later calls from the same CallerID are written with the context of that first call.
            /// </summary>
            public CallContext CContext
            {
                get { return _cntx; }
                set { _cntx = value; }
            }

            /// <summary>
            /// Read under SyncRoot so the answer agrees with a queue the update task may be
            /// changing.
            /// </summary>
            public bool IsQueueEmpty
            {
                get
                {
                    lock (SyncRoot)
                        return updates.Count == 0;
                }
            }

            public void EnqueueUpdates(CommunicationType[] entities)
            {
                lock (SyncRoot)
                {
                    // Null or empty input returns before evt is reset, so the caller does not wait
                    // for the update task.
                    if (entities == null || entities.Length == 0)
                        return;
                    // Reset before queuing, so the Wait below blocks until evt is set for this
                    // batch rather than returning on a signal left from an earlier one.
                    evt.Reset();
                    // Copied so matched entities can be removed from the working list without
                    // changing the caller's array.
                    var _entities = new List<CommunicationType>(entities);
                    // For each queued entity, the first incoming entity that IsEntityTheSame
                    // reports as the same is passed with it to MergeChanges, takes its place in
                    // the queue and is dropped from the incoming list. E.g. queue [A1, B1] and
                    // input [B2, C1] give [A1, B2] after this loop and [A1, B2, C1] after the
                    // append below, so an entity appears once per batch.
                    for (int i = 0; i < updates.Count; i++)
                    {
                        // __len is read again for each queued entity, so it reflects the removals
                        // made for earlier queued entities.
                        int j, __len = _entities.Count;
                        for (j = 0; j < __len; j++)
                        {
                            if (updates[i].IsEntityTheSame(_entities[j]))
                            {
                                CommunicationType.MergeChanges(updates[i], _entities[j]);
                                updates[i] = _entities[j];
                                _entities.RemoveAt(j);
                                break;
                            }
                        }
                    }
                    // Entities with no counterpart in the queue are appended in their input order.
                    foreach (var _u in _entities)
                        updates.Add(_u);
                    TryActivateUpdateThread();
                    // Blocks while still holding SyncRoot. The wait ends because UpdateThread sets
                    // evt before it first takes SyncRoot, and because TryActivateUpdateThread sets
                    // evt itself when it does not start a task.
                    evt.Wait(); 
                }
            }

            void TryActivateUpdateThread()
            {
                // A new task is started when the running flag is false, or when a task exists
                // whose status is not Running. Otherwise the running task writes the queue on its
                // next pass, and evt is set at once to release the caller.
                if (!IsUpdateThreadRunning || (_updateTask != null && _updateTask.Status != TaskStatus.Running))
                {
                    // The task runs UpdateThread, which sets the running flag and then signals evt
                    // before doing anything else.
                    _updateTask = new Task(UpdateThread);
                    _updateTask.Start();
                }
                else
                    evt.Set();
            }

            /// <summary>
            /// Each pass waits 5 seconds so more updates can collect, then writes the whole queue
            /// in one AddOrUpdateEntities call. The queue is cleared only when that call succeeds.
            /// The failure is swallowed, and the items in a failed batch are written again on the
            /// next pass.
            /// </summary>
            void UpdateThread()
            {
                // Set before the caller is released, so a later TryActivateUpdateThread that sees
                // the flag and a Running task signals evt instead of starting another task.
                IsUpdateThreadRunning = true;
                evt.Set();
                bool queueEmpty;
                while (true)
                {
                    // The first wait lets further EnqueueUpdates calls merge into the queue before
                    // the batch is written. Together with the second wait, each pass takes at
                    // least ten seconds.
                    Thread.Sleep(5000);
                    lock (SyncRoot)
                    {
                        // The whole queue is written as one batch with a fresh, empty
                        // CommunicationTypeSet and the context captured when the manager was
                        // created.
                        try { svc.AddOrUpdateEntities(CContext, new CommunicationTypeSet(), updates.ToArray()); updates.Clear(); }
                        catch { }
                    }
                    // The second wait gives callers time to queue more work before the task
                    // decides whether to stop.
                    Thread.Sleep(5000);
                    lock (SyncRoot)
                        queueEmpty = updates.Count == 0;
                    // Stopping needs two checks. The queue must be empty here, and
                    // RemoveUpdateManager, which checks it again under _lock, must actually remove
                    // this manager. If either check finds items, the loop writes them on the next
                    // pass.
                    if (queueEmpty)
                        queueEmpty = svc.RemoveUpdateManager(CContext.CallerID);
                    if (queueEmpty)
                        //if there was no new added update on the thread...
                        break;
                }
                // Cleared on exit, so the next EnqueueUpdates for this manager starts a new task.
                IsUpdateThreadRunning = false;
            }
        }

        /// <summary>
        /// Add and update new entities in a post call
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="entities"></param>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities)
        {
            // The setting is read on every call here, unlike the cached DisableAddOrUpdateOp flag.
            // Only the exact text "true" disables queuing, so "True" or "1" leaves it enabled.
            var setting = ConfigurationManager.AppSettings["DisableAddOrUpdateOp"];
            if(!String.IsNullOrEmpty(setting) && setting == "true")
                throw new Exception("Add or update is disabled for the service!");

            // The write side of _lock is held for the whole lookup-or-create and enqueue.
            // EnqueueUpdates blocks until the update task signals, so cached reads of this type
            // also wait during that time.
            _lock.EnterWriteLock();
            try
            {
            UpdateManager manager = null;
            // One manager per CallerID: the first call creates it with its own context, and later
            // calls reuse it for as long as it stays registered.
            if (!UpdateManagerTable.TryGetValue(cntx.CallerID, out manager))
            {
                manager = new UpdateManager(this);
                manager.CContext = cntx;
                UpdateManagerTable.Add(cntx.CallerID, manager);
            }
            manager.EnqueueUpdates(entities);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        #endregion

        #region AddOrUpdate Operation

        private bool? _disableAddOrUpdateOp = null;
        /// <summary>
        /// Read from the DisableAddOrUpdateOp app setting on first use and kept for the life of
        /// this instance, so a later change to the setting does not affect an existing instance.
        /// Only the exact text "true" turns the flag on.
        /// </summary>
        private bool DisableAddOrUpdateOp
        {
            get
            {
                if (!_disableAddOrUpdateOp.HasValue)
                {
                    var setting = ConfigurationManager.AppSettings["DisableAddOrUpdateOp"];
                    _disableAddOrUpdateOp = !String.IsNullOrEmpty(setting) && setting == "true";
                }
                return _disableAddOrUpdateOp.Value;
            }
        }

        /// <summary>
        /// Add and update new entities 
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="entities"></param>
        public ChangeOpResults<CommunicationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities)
        {
            // Checked before any database work, so a disabled operation throws straight to the
            // caller without going through HandleException.
            if (DisableAddOrUpdateOp)
                throw new Exception("Add or update is disabled for the service!");
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db;                 

                RepoLoader.SetupRepoDatabase(cntx, db);

                repo = db.CreateCommunicationTypeRepo();

                repo.RDBContext.OpenRepoConnection(cntx, null);

                // A transaction is begun only when the context asks for one, and the commit and
                // rollback below are guarded by the same flag. Without it, no commit or rollback
                // is issued here.
                if (cntx.UpdateTransaction)
                    repo.RDBContext.BeginRepoTransaction(cntx);

                List<CommunicationTypeUpdateResult> changedentities = new List<CommunicationTypeUpdateResult>();
                List<CommunicationTypeUpdateResult> conflictentities = new List<CommunicationTypeUpdateResult>();

                CommunicationTypeUpdateResult __updateres;
                // Entities are processed in input order. A result whose ConflictItem is set is
                // reported as a conflict and any other result as a change, e.g. three entities
                // with the second in conflict give ChangedEntities [first, third] and
                // ConflictEntities [second].
                foreach (var entity in entities)
                {
                    __updateres = repo.RepoAddOrUpdate(cntx, entity);
                    if (__updateres.ConflictItem != null)
                        conflictentities.Add(__updateres);
                    else 
                        changedentities.Add(__updateres);
                }
                if (cntx.UpdateTransaction)
                    repo.RDBContext.CommitRepoAction(cntx);

                // OpMsgs carries the operation messages gathered on the context during the
                // repository calls above.
                return new ChangeOpResults<CommunicationTypeUpdateResult>() { OpMsgs = cntx.OpResults, ChangedEntities = changedentities.ToArray(), ConflictEntities = conflictentities.ToArray()};
            }
            catch (Exception e)
            {
                // Rolled back only if a transaction was begun above.
                if (cntx.UpdateTransaction)
                    repo.RDBContext.RollbackRepoAction(cntx);

                HandleException(e); 
                // When HandleException returns, the caller gets null rather than a result object.
                return null;
            }
            finally
            { 
                db.CloseRepoConnection(cntx);
            }
        }
        #endregion

        #region Delete Operation

        private bool? _disableDeleteOp = null;
        /// <summary>
        /// Read from the DisableDeleteOp app setting on first use and kept for the life of this
        /// instance. Only the exact text "true" turns it on.
        /// </summary>
        private bool DisableDeleteOp
        {
            get
            {
                if (!_disableDeleteOp.HasValue)
                {
                    var setting = ConfigurationManager.AppSettings["DisableDeleteOp"];
                    _disableDeleteOp = !String.IsNullOrEmpty(setting) && setting == "true";
                }
                return _disableDeleteOp.Value;
            }
        }
        /// <summary>
        /// Delete existing client entities
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="entities"></param>
        public OperationResults DeleteEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities)
        {
            // Checked before anything is opened, so a disabled delete throws straight to the
            // caller.
            if (DisableDeleteOp)
                throw new Exception("Delete operation is disabled for the service!");
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);

                repo = db.CreateCommunicationTypeRepo();

                repo.RDBContext.OpenRepoConnection(cntx, null);

                // Deletes always run in a transaction, whatever cntx.UpdateTransaction says. When
                // any RepoRemove throws, the rollback in the catch is issued for the whole array.
                repo.RDBContext.BeginRepoTransaction(cntx);

                foreach (var entity in entities)
                {
                    repo.RepoRemove(cntx, entity);
                }
                repo.RDBContext.CommitRepoAction(cntx);
                // Success and handled failure both return cntx.OpResults, so callers read its
                // messages to learn the outcome.
                return cntx.OpResults; 
            }
            catch (Exception e)
            {
                repo.RDBContext.RollbackRepoAction(cntx);
                HandleException(e);
                return cntx.OpResults; 
            }
            finally
            { 
                db.CloseRepoConnection(cntx);
            }
        }
        #endregion

        #region Next Page Block Handling

        /// <summary>
        /// Cached front for _NextPageBlock, following the same read-lock probe, write-lock recheck
        /// and timed insert as GetSetInfo.
        /// </summary>
        public CommunicationTypePageBlock NextPageBlock(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast)
        {
            if (cntx.DirectDataAccess)
                return _NextPageBlock(cntx, set, qexpr, prevlast);
            else
            {
                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                // The key covers the set's CacheKey, the query expression's key or an empty
                // string, and the previous last entity's key or the literal "null". The block
                // requested with no prevlast and each block after a given entity are therefore
                // cached separately.
                var ck = Md5Key("NextPageBlock" + "::" + cntx.CacheKey("CommunicationType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : "") + "_" + (prevlast == null ? "null" : prevlast.CacheKey));
                try
                {
                    // do not allow parallel threads
                    _lock.EnterReadLock(); lockTaken = true;
                    CommunicationTypePageBlock ten = (CommunicationTypePageBlock)cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        ten = (CommunicationTypePageBlock)cache[ck];
                        if (ten == null)
                        {
                            // The loader runs under the write lock. A null result is passed to
                            // cache.Add like any other value, because this method has no null
                            // check before the insert.
                            MustHandle = false; ten = _NextPageBlock(cntx, set, qexpr, prevlast); MustHandle = true;
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]);
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }

                    // Returns either the cached block or the one just loaded and stored.
                    return ten;
                }
                catch (Exception e)
                {
                    if (MustHandle) { HandleException(e); return null; }
                    else throw;
                }
                finally
                {
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }
            }
        }

        private CommunicationTypePageBlock _NextPageBlock(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                repo.RDBContext.OpenRepoConnection(cntx, null);

                // GetRepoQuery turns the query expression and the set into the sort token that
                // drives the paging query.
                SortToken sortToken = repo.GetRepoQuery(qexpr, set);
                // Passes set.PageSize_, set.PageBlockSize and prevlast to the repository together
                // with the token built above.
                return repo.RepoGetPageBlocks(cntx, set.PageSize_, sortToken, prevlast, set.PageBlockSize);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            finally
            { 
                repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        #endregion

        #region Page Items Query

        /// <summary>
        /// Fetches the next items given a previously fetched entity.
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="set"></param>
        /// <param name="qexpr"></param>
        /// <param name="prevlast"></param>
        public IEnumerable<CommunicationType> GetPageItems(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast)
        {
            // Cached front for _GetPageItems, using the same locking and expiry steps as the other
            // cached reads.
            if (cntx.DirectDataAccess)
                return _GetPageItems(cntx, set, qexpr, prevlast);
            else
            {

                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                // Built like the NextPageBlock key but under its own method name, so a page of
                // items and a page block requested with the same arguments never share an entry.
                var ck = Md5Key("GetPageItems" + "::" + cntx.CacheKey("CommunicationType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : "") + "_" + (prevlast == null ? "null" : prevlast.CacheKey));
                try
                {
                    // do not allow parallel threads
                    _lock.EnterReadLock(); lockTaken = true;
                    IEnumerable<CommunicationType> ten = (IEnumerable<CommunicationType>)cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        ten = (IEnumerable<CommunicationType>)cache[ck];
                        if (ten == null)
                        {
                            // Items loaded here are stored under the key for this exact set, query
                            // and prevlast combination.
                            MustHandle = false; ten = _GetPageItems(cntx, set, qexpr, prevlast); MustHandle = true;
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]);
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }
                    return ten;
                }
                catch (Exception e)
                {
                    if (MustHandle) { HandleException(e); return null; }
                    else throw;
                }
                finally
                {
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Fetches the next items given a previously fetched entity.
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="set"></param>
        /// <param name="qexpr"></param>
        /// <param name="prevlast"></param>
        private IEnumerable<CommunicationType> _GetPageItems(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                repo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken sortToken = repo.GetRepoQuery(qexpr, set);
                // Passes set.PageSize_ and prevlast to the repository together with the token
                // built from qexpr and set.
                return repo.RepoGetPageItems(cntx, set.PageSize_, sortToken, prevlast);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            finally
            { 
                repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        #endregion

        #region Query Entity Counting

        /// <summary>
        /// Query number of entities available on the database
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="set"></param>
        /// <param name="qexpr"></param>
        public long QueryEntityCount(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr)
        {
            // Cached front for _QueryEntityCount. The count is stored boxed, so a cached zero is
            // still a non-null entry and is served from the cache.
            if (cntx.DirectDataAccess)
                return _QueryEntityCount(cntx, set, qexpr);
            else
            {
                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                // No prevlast part: the count depends only on the context, the set and the query
                // expression.
                var ck = Md5Key("QueryEntityCount" + "::" + cntx.CacheKey("CommunicationType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : ""));
                try
                {

                    // do not allow parallel threads
                    _lock.EnterReadLock(); lockTaken = true;
                    // Kept as object until the end, so the same variable holds either the boxed
                    // cached value or the freshly loaded long.
                    object ten = cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        ten = cache[ck];
                        if (ten == null)
                        {
                            MustHandle = false; ten = _QueryEntityCount(cntx, set, qexpr); MustHandle = true;
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]);
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }
                    // Unboxes the cached or freshly loaded long.
                    return (long)ten;
                }
                catch (Exception e)
                {
                    // When HandleException returns, the caller gets 0.
                    if (MustHandle) { HandleException(e); return 0; }
                    else throw;
                }
                finally
                {
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Query number of entities available on the database
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="set"></param>
        /// <param name="qexpr"></param>
        private long _QueryEntityCount(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                repo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken sortToken = repo.GetRepoQuery(qexpr, set);
                // Counts the rows that match the token built from qexpr and set.
                return repo.RepoQueryItemCount(cntx, sortToken);
            }
            catch (Exception e)
            {
                HandleException(e);
                // After a handled failure this method returns -1.
                return -1;
            }
            finally
            { 
                repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        #endregion

        #region Query DataBase

        /// <summary>
        /// Query from the database generic no limit
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="set"></param>
        /// <param name="qexpr"></param>
        public IEnumerable<CommunicationType> QueryDatabase(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr)
        {
            // Cached front for _QueryDatabase, keyed on the context, the set and the query
            // expression only.
            if (cntx.DirectDataAccess)
                return _QueryDatabase(cntx, set, qexpr);
            else
            {
                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                // Unlike the paging keys there is no prevlast part, and unlike
                // QueryDatabaseLimited there is no limit part.
                var ck = Md5Key("QueryDatabase" + "::" + cntx.CacheKey("CommunicationType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : ""));
                try
                {

                    // do not allow parallel threads
                    _lock.EnterReadLock(); lockTaken = true;
                    IEnumerable<CommunicationType> ten = (IEnumerable<CommunicationType>)cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        ten = (IEnumerable<CommunicationType>)cache[ck];
                        if (ten == null)
                        {
                            MustHandle = false; ten = _QueryDatabase(cntx, set, qexpr); MustHandle = true;
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]);
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }
                    return ten;
                }
                catch (Exception e)
                {
                    if (MustHandle) { HandleException(e); return null; }
                    else throw;
                }
                finally
                {
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Query from the database generic no limit
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="set"></param>
        /// <param name="qexpr"></param>
        private IEnumerable<CommunicationType> _QueryDatabase(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                repo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken sortToken = repo.GetRepoQuery(qexpr, set);
                // Passes null as the last argument where _QueryDatabaseLimited passes maxRecords.
                return repo.RepoQueryAll(cntx, sortToken, null);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            finally
            { 
                repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Query from the database with maximum records that can be returned
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="set"></param>
        /// <param name="qexpr"></param>
        /// <param name="maxRecords"></param>
        public IEnumerable<CommunicationType> QueryDatabaseLimited(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, int maxRecords)
        {
            // Cached front for _QueryDatabaseLimited, with the same locking and expiry steps as
            // the other cached reads.
            if (cntx.DirectDataAccess)
                return _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);
            else
            {
                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                // maxRecords is part of the key, so the same query with limits of 10 and 50 is
                // cached as two entries.
                var ck = Md5Key("QueryDatabaseLimited" + "::" + cntx.CacheKey("CommunicationType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : "") + "_max:" + maxRecords);
                try
                {

                    // do not allow parallel threads
                    _lock.EnterReadLock(); lockTaken = true;
                    IEnumerable<CommunicationType> ten = (IEnumerable<CommunicationType>)cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        ten = (IEnumerable<CommunicationType>)cache[ck];
                        if (ten == null)
                        {
                            MustHandle = false; ten = _QueryDatabaseLimited(cntx, set, qexpr, maxRecords); MustHandle = true;
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]);
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }
                    return ten;
                }
                catch (Exception e)
                {
                    if (MustHandle) { HandleException(e); return null; }
                    else throw;
                }
                finally
                {
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Query the database with maximum records limited
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="set"></param>
        /// <param name="qexpr"></param>
        /// <param name="maxRecords"></param>
        private IEnumerable<CommunicationType> _QueryDatabaseLimited(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, int maxRecords)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                repo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken sortToken = repo.GetRepoQuery(qexpr, set);
                // Passes maxRecords as the last argument of the same RepoQueryAll call that
                // _QueryDatabase makes with null.
                return repo.RepoQueryAll(cntx, sortToken, maxRecords);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            finally
            { 
                repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        #endregion

        /// <summary>
        /// Builds a description of the Communication set whose TypeID equals this entity's ID
        /// without opening a connection or running a query, e.g. an entity with ID 7 yields
        /// SetFilter "TypeID == 7". The result is neither cached nor affected by DirectDataAccess.
        /// </summary>
        public CommunicationSet MaterializeCommunications(CallContext cntx, CommunicationType entity)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                // Name is "Communications " followed by the Table resource string, and the set is
                // placed in the dbo namespace.
                CommunicationSet result = new CommunicationSet() { NameSpace = "dbo", Name = "Communications " + GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Table, EntityName = "Communication", SetFilter = "TypeID == " + entity.ID };
                return result;
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Cached front for _MaterializeAllCommunications, with the same locking and expiry steps
        /// as the other cached reads.
        /// </summary>
        public IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, CommunicationType entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeAllCommunications(cntx, entity);
            else
            {
                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                // Keyed on the entity's CacheKey, so every call for one entity under the same
                // context key shares one entry until it expires.
                var ck = Md5Key("MaterializeAllCommunications" + "::" + cntx.CacheKey("CommunicationType") + "_" + entity.CacheKey);
                try
                {

                    // do not allow parallel threads
                    _lock.EnterReadLock(); lockTaken = true;
                    IEnumerable<Communication> ten = (IEnumerable<Communication>)cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        ten = (IEnumerable<Communication>)cache[ck];
                        if (ten == null)
                        {
                            MustHandle = false; ten = _MaterializeAllCommunications(cntx, entity); MustHandle = true;
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]);
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }
                    return ten;
                }
                catch (Exception e)
                {
                    if (MustHandle) { HandleException(e); return null; }
                    else throw;
                }
                finally
                {
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }
            }
        }

        private IEnumerable<Communication> _MaterializeAllCommunications(CallContext cntx, CommunicationType entity)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                repo.RDBContext.OpenRepoConnection(cntx, null);

                // Asks the repository for the Communication rows belonging to this entity, passing
                // null as the last argument.
                return repo.RepoQueryAllLowerCommunications(cntx, entity, null);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            finally
            { 
                repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        #region Single entity lookup

        /// <summary>
        /// Cached lookup of one entity by its integer key. Unlike the set and page queries, only a
        /// non-null result is stored.
        /// </summary>
        public CommunicationType LoadEntityByKey(CallContext cntx, int _ID)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityByKey(cntx, _ID);
            else
            {
                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                // The key is the context part plus the key value, e.g. a context part K and _ID 5
                // give the hash of "LoadEntityByKey::K_5".
                var ck = Md5Key("LoadEntityByKey" + "::" + cntx.CacheKey("CommunicationType") + "_" + _ID);
                try
                {

                    // do not allow parallel threads
                    _lock.EnterReadLock(); lockTaken = true;
                    CommunicationType ten = (CommunicationType)cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        ten = (CommunicationType)cache[ck];
                        if (ten == null)
                        {
                            MustHandle = false; ten = _LoadEntityByKey(cntx, _ID); MustHandle = true;
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]); 
                            // Only a found entity is cached, so a key with no entity goes to the
                            // database again on every call.
                            if (ten != null)
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }
                    return ten;
                }
                catch (Exception e)
                {
                    if (MustHandle) { HandleException(e); return null; }
                    else throw;
                }
                finally
                {
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }
            }
        }

        private CommunicationType _LoadEntityByKey(CallContext cntx, int _ID)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                repo.RDBContext.OpenRepoConnection(cntx, null);

                // Looks the entity up by the key value _ID.
                var __result = repo.RepoLookupByKey(cntx, _ID);
                return __result;
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            finally
            {
                db.CloseRepoConnection(cntx);
            }
        }
        #endregion

        #region Single entity lookup

        /// <summary>
        /// Cached front for _LoadEntityGraphRecurs. The cache key also reflects which sets are
        /// excluded and which relations are drilled into, so one entity loaded with different graph
        /// shapes occupies different entries.
        /// </summary>
        public CommunicationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            else
            {

                // Turns the exclusion and drill-down arguments into key text. E.g. null
                // excludedSets and null futherDrillSets give "::ALL::futher::NONE", and
                // excludedSets [X] with one relation of type S and null RelatedSets give
                // "::X::futher::S>>ALL". The text follows array order, so the same sets listed in
                // another order produce a separate entry.
                string premsg = "";
                if (excludedSets != null) foreach (var item in excludedSets) premsg += "::" + item.ToString();
                else premsg += "::ALL";
                premsg += "::futher";
                if (futherDrillSets != null) foreach (var item in futherDrillSets)
                {
                    premsg += "::" + item.SetType.ToString();
                    if (item.RelatedSets != null)
                    {
                        premsg += ">>";
                        foreach (var rset in item.RelatedSets) premsg += "::" + rset.ToString();
                    }
                    else premsg += ">>ALL";
                }
                else premsg += "::NONE";
                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                var ck = Md5Key("LoadEntityGraphRecurs" + "::" + cntx.CacheKey("CommunicationType") + "_" + _ID + premsg);
                try
                {

                    // do not allow parallel threads
                    _lock.EnterReadLock(); lockTaken = true;
                    CommunicationType ten = (CommunicationType)cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        ten = (CommunicationType)cache[ck];
                        if (ten == null)
                        {
                            MustHandle = false; ten = _LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets); MustHandle = true;
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]);
                            // As with LoadEntityByKey, only a non-null graph is cached.
                            if (ten != null)
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }
                    return ten;
                }
                catch (Exception e)
                {
                    if (MustHandle) { HandleException(e); return null; }
                    else throw;
                }
                finally
                {
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }

            }
        }

        private CommunicationType _LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db;

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                repo.RDBContext.OpenRepoConnection(cntx, null);

                // Passes both arrays unchanged to the repository, which builds the graph for _ID.
                var __result = repo.RepoLoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
                return __result;
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            finally
            {
                db.CloseRepoConnection(cntx);
            }
        }
        #endregion

        #region Single entity lookup

        /// <summary>
        /// Cached lookup returning a list. A null list is not stored, but an empty list is non-null
        /// and is cached like any other result.
        /// </summary>
        public List<CommunicationType> LoadEntityByNature(CallContext cntx, int _ID)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityByNature(cntx, _ID);
            else
            {
                bool lockTaken = false, lockTaken2 = false, MustHandle = true;

                var ck = Md5Key("LoadEntityByNature" + "::" + cntx.CacheKey("CommunicationType") + "_" + _ID);
                try
                {

                    // do not allow parallel threads
                    _lock.EnterReadLock(); lockTaken = true;
                    List<CommunicationType> ten = (List<CommunicationType>)cache[ck];
                    _lock.ExitReadLock(); lockTaken = false;
                    if (ten == null)
                    {
                        _lock.EnterWriteLock(); lockTaken2 = true;
                        ten = (List<CommunicationType>)cache[ck];
                        if (ten == null)
                        {
                            MustHandle = false; ten = _LoadEntityByNature(cntx, _ID); MustHandle = true;
                            var time = 10;
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]))
                                time = int.Parse(ConfigurationManager.AppSettings["CommunicationTypeCacheTime"]);
                            // A null list from a failed lookup is not cached. An empty list is
                            // cached and then served until it expires.
                            if (ten != null)
                            {
                                var item = new CacheItem(ck) { Value = ten };
                                var policy = new CacheItemPolicy
                                {
                                    AbsoluteExpiration = DateTime.Now.AddSeconds(time),
                                    Priority = CacheItemPriority.Default,
                                };
                                cache.Add(item, policy);
                            }
                        }
                        _lock.ExitWriteLock(); lockTaken2 = false;
                    }
                    return ten;
                }
                catch (Exception e)
                {
                    if (MustHandle) { HandleException(e); return null; }
                    else throw;
                }
                finally
                {
                    if (lockTaken) _lock.ExitReadLock();
                    else if (lockTaken2) _lock.ExitWriteLock();
                }
            }
        }

        private List<CommunicationType> _LoadEntityByNature(CallContext cntx, int _ID)
        {
            MembershipPlusRepoBase db = null;
            CommunicationTypeRepoBase repo = null;
            try
            {
                db = datastore;
                cntx.CurrentDBContext = db; 

                RepoLoader.SetupRepoDatabase(cntx, db);
                repo = db.CreateCommunicationTypeRepo();
                repo.RDBContext.OpenRepoConnection(cntx, null);

                // RepoLookupByNature returns a list for _ID, so the result may hold several
                // entities.
                var __result = repo.RepoLookupByNature(cntx, _ID);
                return __result;
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
            finally
            {
                db.CloseRepoConnection(cntx);
            }
        }
        #endregion

        #region Token Ops 
        /// <summary>
        /// Neither cached nor backed by a database call. It sets the lexical context's accept
        /// language from the caller and then asks the repository type's NextSorters about the given
        /// sorter list.
        /// </summary>
        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
        {
            try
            {
                // Set before the call so the caller's AcceptLanguages are in effect while
                // NextSorters runs.
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
                return CommunicationTypeRepoBase.NextSorters(sorters);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }

        /// <summary>
        /// Neither cached nor backed by a database call. It passes the current query expression and
        /// the token text tkstr to NextFilters after applying the caller's accept languages.
        /// </summary>
        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
        {
            try
            {
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
                return CommunicationTypeRepoBase.NextFilters(qexpr, tkstr);
            }
            catch (Exception e)
            {
                // When HandleException returns, the caller gets null instead of token options.
                HandleException(e);
                return null;
            }
        }
        #endregion
    }
}
