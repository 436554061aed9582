/*
 * Provides cached read, query and write operations for EventCalendar entities on top of repository
 * objects from a MembershipPlusRepoBase store. Unless cntx.DirectDataAccess is set, most reads
 * hash a method-specific key with Md5Key and look it up in the static MemoryCache under the static
 * ReaderWriterLockSlim, running a private underscore-prefixed loader only on a miss. Each loader
 * opens a repository connection, does its repository work, closes the connection in finally and
 * sends failures to the abstract HandleException. Writes run directly or through per-caller
 * UpdateManager queues flushed by a background task, and QuerySetConstraints keeps later result
 * pages in a static dictionary.
 */
using System;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Runtime.Caching;
using System.Collections;
using System.Text;

#pragma warning disable 0219, 1591
namespace GarreLix.RDB.Data.MembershipPlus
{

    /// <summary>
    /// Abstract so that a subclass supplies HandleException. The cache, the lock, the
    /// update-manager table and the pending constraint pages are static and shared by every
    /// instance, while the repository override and the two lazily read disable flags belong to one
    /// instance.
    /// </summary>
    public abstract class EventCalendarServiceImpl : MarshalByRefObject
    {
        /// <summary>
        /// Receives the exceptions caught by the operations below; most operations then return a
        /// default value (null, 0, -1 or cntx.OpResults depending on the method), so whether a
        /// caller ever sees an error depends on what the implementing subclass does here.
        /// </summary>
        internal abstract void HandleException(Exception e);

        /// <summary>
        /// Optional per-instance store; while it is null, datastore falls back to the shared
        /// MembershipPlusServiceImpl.RepoFamily.
        /// </summary>
        private MembershipPlusRepoBase _instanceRepoFamily;
        public MembershipPlusRepoBase InstanceRepoFamily {
            get { return _instanceRepoFamily; }
            set { _instanceRepoFamily = value; }
        }
        /// <summary>
        /// Resolves the store that the loaders and write methods use: the instance override when
        /// one is set, otherwise the shared MembershipPlusServiceImpl.RepoFamily read inside a lock
        /// on this instance. Setting InstanceRepoFamily therefore redirects all later operations of
        /// this object without touching other instances.
        /// </summary>
        internal MembershipPlusRepoBase datastore {
            get {
                if (InstanceRepoFamily == null)
                {
                    lock (this)
                    {
                        return MembershipPlusServiceImpl.RepoFamily;
                    }
                }
                return InstanceRepoFamily;
            }

        }
   
        #region The Operations

        /// <summary>
        /// Turns a composite key into a fixed-length cache key: the UTF-8 bytes of s are hashed
        /// with MD5 and each of the 16 hash bytes is written as two lowercase hex digits, giving 32
        /// characters whatever the input length. Equal inputs yield equal keys, so every part that
        /// changes a result has to be part of s.
        /// </summary>
        private static string Md5Key(string s)
        {
            var csp = System.Security.Cryptography.MD5.Create();
            var b = System.Text.Encoding.UTF8.GetBytes(s);
            var h = csp.ComputeHash(b);
            string hv = "";
            foreach (byte bv in h)
                hv += bv.ToString("x2");
            return hv;
        }
        /// <summary>
        /// Returns the set descriptor (filter, entity count and sort options) for an optional
        /// filter string, cached per context and filter. This is the cache pattern the other cached
        /// reads repeat: a read-locked lookup, then on a miss a write-locked second lookup, so that
        /// only one thread runs the loader for a key while others wait and then find its entry.
        /// </summary>
        public EventCalendarSet GetSetInfo(CallContext cntx, string filter)
        {
            // Direct access skips both the cache and the lock and goes to the repository on every
            // call.
            if (cntx.DirectDataAccess)
                return _GetSetInfo(cntx, filter);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            // Stays true except while the loader runs; exceptions raised outside the loader go to
            // HandleException, while one escaping the loader is rethrown unchanged by the catch
            // below.
            bool throwAnyException = true;
            // The method-name prefix keeps this entry apart from other operations' entries, and
            // cntx.CacheKey scopes it to the calling context before the filter text is appended.
            string key = Md5Key("GetSetInfo::" + cntx.CacheKey("EventCalendar") + '_' + filter);
            try
            {
                // The read lock is released as soon as the lookup is done; lockWasTaken tracks it
                // so the finally block releases it only if an exception struck while it was still
                // held.
                _lock.EnterReadLock();
                lockWasTaken = true;
                EventCalendarSet entity = cache[key] as EventCalendarSet;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    // On a miss the write lock is taken and the cache checked again, because
                    // another thread may have filled the entry between the read lock's release and
                    // this point; without the recheck the loader would run twice for the same key.
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key] as EventCalendarSet;
                    if (entity == null)
                    {
                        // Clearing the flag around the loader means anything it throws is rethrown
                        // to the caller instead of being handed to HandleException here.
                        throwAnyException = false;
                        entity = _GetSetInfo(cntx, filter);
                        throwAnyException = true;
                        // Lifetime in seconds: the EventCalendarCacheTime app setting when present
                        // and non-empty, else 10. int.Parse throws on a non-numeric value, which
                        // lands in the catch with the flag true and so goes to HandleException
                        // with a null result.
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        // Absolute expiration counts from insertion, not from the last read: with
                        // a setting of 30, an entry added at time t is gone at t plus 30 seconds
                        // however often it is read in between.
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        // The write lock is still held here, so the recheck, the load and this
                        // insert form one step that no other thread can interleave for the same
                        // key.
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return entity;
            }
            catch (Exception e)
            {
                // Exceptions outside the loader, such as from cache access, setting parsing or
                // cache insertion, are handed to HandleException and the caller gets null.
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(EventCalendarSet);
                }
                // A bare throw keeps the original stack trace of the loader's exception.
                throw;
            }
            finally
            {
                // Only a lock still marked as held is released; on the normal path both locks are
                // released inline and the flags cleared, so nothing happens here.
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Builds the set descriptor from the repository's sort options: the first sort token
        /// serves as the query that parses the filter and counts the matching entities, and every
        /// token is copied into set.Sorters. With no sort options at all, no count is run, the
        /// filter is not applied and Sorters stays empty.
        /// </summary>
        private EventCalendarSet _GetSetInfo(CallContext cntx, string filter)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                // The loaders follow this order: resolve the store, record it on cntx, run
                // RepoLoader setup, create the EventCalendar repository, then open the connection;
                // the finally block closes it whether the call succeeds or fails.
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _dataStore.OpenRepoConnection(cntx, null);

                // Now we can proceed.
                EventCalendarSet set = new EventCalendarSet();
                set.Sorters = new List<QToken>();
                // The option list is used twice: its first entry drives filtering and counting,
                // and all entries become the returned sorters.
                List<SortToken> toks = EventCalendarRepoBase.GetSortOptions(false);
                SortToken _EventCalendar_sorttok = toks.Count > 0 ? toks[0] : null;
                if (_EventCalendar_sorttok != null)
                {
                    if (filter != null)
                    {
                        EventCalendarFilter _EventCalendar_flt = new EventCalendarFilter();
                        // ParseBlock fills the fresh filter object from the filter text; getting
                        // back any other node means the text did not parse to that single filter
                        // block, which becomes an exception and ends in HandleException with a
                        // null result.
                        IExpressionNode fltExp = _EventCalendar_sorttok.Provider.ParseBlock(_EventCalendar_flt, filter);
                        if (fltExp != _EventCalendar_flt)
                            throw new Exception("filter expression error");
                        (_EventCalendar_sorttok.Provider as EventCalendarRepoBase.QueryProvider).InitQuery(_EventCalendar_flt);
                        set.SetFilter = filter;
                    }
                    // Runs only when a sort token exists; with a null filter the count covers the
                    // unfiltered query.
                    set.EntityCount = _repo.RepoQueryItemCount(cntx, _EventCalendar_sorttok);
                }
                QToken ntk; // new token
                // Each QToken copies name, display label and entity-access flag, in the same order
                // as the repository's sort options.
                foreach (SortToken tk in toks)
                { 
                    ntk = new QToken();
                    ntk.TkName = tk.Name;
                    ntk.DisplayAs = tk.DisplayLabel;
                    ntk.IsEntityAccess = tk.IsEntityAccess;
                    set.Sorters.Add(ntk);
                }
                return set;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(EventCalendarSet);
            }
            finally
            {
                // This loader opens and closes the connection through the store object itself
                // rather than through the repository's RDBContext.
                _dataStore.CloseRepoConnection(cntx);
            }
        }
        /// <Summary>
        ///   Add or update operation are to done by a lock for the session
        ///   and will be enqueued. The enqueue is done to avoid connection-
        ///   refused system errors for mass database updates of insert/update
        /// </Summary>
        static Dictionary<string, UpdateManager> UpdateManagerTable = new Dictionary<string, UpdateManager>();
        /// <summary>
        /// Called by the worker to decide whether it may stop. Returns true when no manager is
        /// registered for the id, or when the registered manager's queue is empty, in which case it
        /// is also removed; returns false and keeps the manager while updates are still queued.
        /// Check and removal happen under the write lock, so EnqueueNewOrUpdateEntities cannot hand
        /// items to a manager between them.
        /// </summary>
        internal bool RemoveUpdateManager(string ManagerId)
        {
            bool isremoved = true;
            _lock.EnterWriteLock();
            UpdateManager mgr = null;
            if (UpdateManagerTable.TryGetValue(ManagerId, out mgr))
            {
                // IsQueueEmpty takes the manager's SyncRoot, so the lock order here is _lock then
                // SyncRoot, the same order EnqueueNewOrUpdateEntities uses when it calls
                // EnqueueUpdates.
                isremoved = mgr.IsQueueEmpty;
                if (isremoved)
                    UpdateManagerTable.Remove(ManagerId);
            }
            _lock.ExitWriteLock();
            return isremoved;
        }
        /// <summary>
        /// Per-caller write queue: callers merge entities in under SyncRoot, and a background task,
        /// started on demand, writes the whole queue through AddOrUpdateEntities each cycle and
        /// retires once the queue stays empty. evt is the handshake that keeps an enqueuing caller
        /// blocked until the worker has signalled.
        /// </summary>
        internal class UpdateManager
        {
            private CallContext _cContext;
            public CallContext CContext
            {
                get { return _cContext; }
                set { _cContext = value; }
            }

            /// <summary>
            /// Guards the queue; enqueuers hold it for the whole merge-and-activate step including
            /// the wait, and the worker holds it while it writes and clears a batch and while it
            /// checks the queue length.
            /// </summary>
            private Object SyncRoot = new Object();
            /// <summary>
            /// Owning service, used by the worker to write batches and to deregister the manager.
            /// </summary>
            private EventCalendarServiceImpl svc = null;
            /// <summary>
            /// Starts unsignalled; EnqueueUpdates resets it and waits on it, and either the worker
            /// or TryActivateUpdateThread sets it.
            /// </summary>
            private ManualResetEventSlim evt = new ManualResetEventSlim(false);
            /// <summary>
            /// Pending entities, created on first use through the updates property; the code that
            /// reads or changes the list does so while holding SyncRoot.
            /// </summary>
            private List<EventCalendar> _updates = null;
            public bool IsQueueEmpty
            {
                get
                {
                    lock (SyncRoot)
                    {
                        return updates.Count == 0;
                    }
                }
            }
            public UpdateManager(EventCalendarServiceImpl svc)
            {
                this.svc = svc;
            }
            /// <summary>
            /// Set by the worker when it starts and cleared when it leaves its loop;
            /// TryActivateUpdateThread reads it to choose between starting a task and only
            /// releasing the waiting caller.
            /// </summary>
            bool IsUpdateThreadRunning = false;
            Task _updateTask = null;
            List<EventCalendar> updates
            {
                get { if (_updates == null) _updates = new List<EventCalendar>(); return _updates; }
            }
            /// <summary>
            /// Merges a batch into the queue and makes sure a worker runs, returning once a signal
            /// arrives. A null or empty batch returns at once without touching the queue or evt.
            /// Because SyncRoot is held during the wait, other enqueuers for this manager queue up
            /// behind the caller, and the worker cannot write a batch until the caller has left.
            /// </summary>
            public void EnqueueUpdates(EventCalendar[] entities)
            {
                lock (SyncRoot)
                {
                    //Section --> Update and Compress the Updates in the Pending QUEUE
                    if (entities == null || entities.Length == 0)
                        return; // Nothing to be updated or added!
                    // Resetting before activation makes Wait below block until a signal given
                    // after this point, not one left over from an earlier call.
                    evt.Reset(); // We are going to wait for a signal from the update thread!!!
                    // Working copy of the batch; matched items are removed from it so that only
                    // the unmatched ones are appended afterwards.
                    var uList = new List<EventCalendar>(entities);
                    //Compare and merge the current set of updates with the enquead objects
                    for (int i = 0; i < updates.Count; i++)
                    {
                        for (int j = 0; j < uList.Count; j++)
                        {
                            if (updates[i].IsEntityTheSame(uList[j]))
                            {
                                EventCalendar.MergeChanges(updates[i], uList[j]);
                                updates[i] = uList[j];
                                uList.RemoveAt(j);
                                break;
                            }
                        }
                    }
                    //The ones remaining in the uList must be new entities
                    foreach (var u in uList)
                        updates.Add(u);

                    //Try to activate the queue by making the update thread running
                    // if an existing thread is already running, the thread will be picking 
                    // up the changes in the next pass.
                    this.TryActivateUpdateThread();
                    // Returns once the new worker signals from its start, or once
                    // TryActivateUpdateThread signals for a worker already taken as running; the
                    // entities themselves are written later by the worker, not before this
                    // returns.
                    evt.Wait();
                }
            }
            /// <summary>
            /// Starts a new worker task when the running flag is clear, or when a previous task
            /// exists but its status is not Running; otherwise the worker counts as active and the
            /// waiting caller is released directly.
            /// </summary>
            private void TryActivateUpdateThread()
            {
                if ((!IsUpdateThreadRunning) || ((_updateTask != null) && (_updateTask.Status != TaskStatus.Running)))
                {
                    //NOTE: Caution to avoid locking at this time !!!!!!!!!!!!!!!!!!!!!
                    //1. Make sure that the thread is activated
                    _updateTask = new Task(UpdateThread);
                    _updateTask.Start();
                }
                else
                    evt.Set(); // if it is already running, then just go clear the wait in the queue update!
            }
            /// <summary>
            /// Worker loop. Each cycle waits 5 seconds to collect more updates, writes the whole
            /// queue in one call and clears it once that write succeeds. It then waits another 5
            /// seconds and ends only when the queue is still empty and the manager could be removed
            /// from the table.
            /// </summary>
            private void UpdateThread()
            {
                // The flag is set before evt is signalled, so it is already true by the time the
                // enqueuer that started this task is released.
                IsUpdateThreadRunning = true;
                // This releases the enqueuer that started the task. That caller holds SyncRoot
                // until it returns, so the worker has to signal before it tries to take SyncRoot;
                // signalling afterwards would leave both waiting on each other.
                evt.Set(); //Set it to go for update after the first update

                while (true)
                {
                    // The sleep happens outside SyncRoot, so callers can keep merging into the
                    // queue during it and their items join this cycle's batch.
                    System.Threading.Thread.Sleep(5000); /* Give it a 5 second *sleep*, to wait for more updates from single user at a time*/
                    lock (SyncRoot) //Make sure that we are blocking any incoming updates in this period
                    {
                        try
                        {
                            // The batch is written under the context captured when the manager was
                            // created, that is, the caller's first enqueue. Errors from the write
                            // are swallowed here, and the queue is cleared only after a successful
                            // write, so a failed batch is written again on the next pass.
                            svc.AddOrUpdateEntities(this.CContext, new EventCalendarSet(), updates.ToArray());
                            updates.Clear();
                        }
                        catch
                        {
                        }
                    }
                    // Now we try to check whether any changes has been made since last commit to end this thread or not
                    System.Threading.Thread.Sleep(5000);
                    // After the 5 second delay, we will know if anything new has been added or not
                    bool canEndNow;
                    lock (SyncRoot)
                    {  // We need to lock again to make sure that we deal with the untouched queue state
                        // Anything enqueued during the second sleep keeps the loop going for
                        // another write cycle.
                        canEndNow = updates.Count == 0;
                    }
                    if (canEndNow)
                        canEndNow = svc.RemoveUpdateManager(this.CContext.CallerID);
                    if (canEndNow)
                        break; // Get out of the cycle!
                }

                // Clearing the flag lets the next enqueue for this manager start a fresh task.
                IsUpdateThreadRunning = false;
            }

        }
        /// <summary>
        /// Queues entities for this caller's background writer instead of writing them now. The
        /// manager is found or created by cntx.CallerID under the service-wide write lock, which
        /// stays held while EnqueueUpdates merges and waits for its signal, so cache lookups, other
        /// enqueues and manager removals across all callers pause for that time.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities)
        {
            // The app setting is read on every call here, unlike AddOrUpdateEntities, which reads
            // it once per instance; only the exact text "true" disables the operation, and the
            // exception is thrown before any lock is taken.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"]) && ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true")
                throw new Exception("Add or update is disabled for the service!");

            //Classic pattern for concurrent access control -->
            _lock.EnterWriteLock();
            try
            {
            UpdateManager mgr = null;
            // Managers are keyed by CallerID, so all batches from one caller share one queue and
            // one worker.
            if (!UpdateManagerTable.TryGetValue(cntx.CallerID, out mgr))
            {
                mgr = new UpdateManager(this);
                mgr.CContext = cntx;
                UpdateManagerTable.Add(cntx.CallerID, mgr);
            }
            mgr.EnqueueUpdates(entities);

            }
            finally
            {
                _lock.ExitWriteLock();
            }
            //<-- Classic Pattern 
        }
        // -- Setup the variable to always check first, before process routines !!-----
        private bool? _disableAddOrUpdateOp = null;
        /// <summary>
        /// Read once per instance from the DisableAddOrUpdateOp app setting and then kept, so an
        /// instance that has already checked it does not see later changes to the setting; only the
        /// exact text "true" disables.
        /// </summary>
        private bool DisableAddOrUpdateOp
        {
            get
            {
                if (!_disableAddOrUpdateOp.HasValue)
                {
                    _disableAddOrUpdateOp =
                    (
                    (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"])) &&
                    (ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true")
                    );
                }
                return _disableAddOrUpdateOp.Value;
            }
        }
        // ---------------------

        public ChangeOpResults<EventCalendarUpdateResult> AddOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities)
        {
            // Writes entities directly; the background worker also comes here. set is not read by
            // this method. The whole batch shares one connection, and one transaction only when
            // cntx.UpdateTransaction is true; without it no transaction is begun, committed or
            // rolled back here.
            if (DisableAddOrUpdateOp)
                throw new Exception("Add or update is disabled for the service!");
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                if (cntx.UpdateTransaction)
                    _repo.RDBContext.BeginRepoTransaction(cntx);
                List<EventCalendarUpdateResult> results = new List<EventCalendarUpdateResult>();
                List<EventCalendarUpdateResult> conflicts = new List<EventCalendarUpdateResult>();
                // A null entities array throws inside the try and ends in HandleException with a
                // default result; an empty array returns empty ChangedEntities and
                // ConflictEntities arrays.
                foreach (EventCalendar pOld in entities)
                {
                    // Process New Entity --> 
                    EventCalendarUpdateResult rst = _repo.RepoAddOrUpdate(cntx, pOld);
                    // A result carrying a ConflictItem goes to ConflictEntities and every other
                    // result to ChangedEntities, so each input entity yields exactly one entry in
                    // one of the two arrays.
                    if (rst.ConflictItem != null)
                        conflicts.Add(rst);
                    else
                        results.Add(rst);
                }
                if (cntx.UpdateTransaction)
                    _repo.RDBContext.CommitRepoAction(cntx);
                // OpMsgs is taken from cntx.OpResults after all items ran. Cached reads are not
                // cleared here, so they can return pre-write data until their entries expire.
                return new ChangeOpResults<EventCalendarUpdateResult>() { OpMsgs = cntx.OpResults, ChangedEntities = results.ToArray(), ConflictEntities = conflicts.ToArray() };
            }
            catch (Exception e)
            {
                // The rollback mirrors the begin and happens only when cntx.UpdateTransaction is
                // true.
                if (cntx.UpdateTransaction)
                    _repo.RDBContext.RollbackRepoAction(cntx);
                this.HandleException(e);
                return default(ChangeOpResults<EventCalendarUpdateResult>);
            }
            finally
            {
                _dataStore.CloseRepoConnection(cntx);
            }
        }
        // -- Setup the variable to always check first, before process routines !!-----
        private bool? _disableDeleteOp = null;
        /// <summary>
        /// Same once-per-instance reading as DisableAddOrUpdateOp, for the DisableDeleteOp setting.
        /// </summary>
        private bool DisableDeleteOp
        {
            get
            {
                if (!_disableDeleteOp.HasValue)
                {
                    _disableDeleteOp =
                    (
                    (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableDeleteOp"])) &&
                    (ConfigurationManager.AppSettings["DisableDeleteOp"] == "true")
                    );
                }
                return _disableDeleteOp.Value;
            }
        }
        // ---------------------

        public OperationResults DeleteEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities)
        {
            // Deletes each entity in array order inside one transaction that is begun regardless
            // of cntx.UpdateTransaction, and rolls it back on failure. Both the success and the
            // failure path return cntx.OpResults, so the caller learns the outcome from that
            // object and from HandleException rather than from the return value.
            if (DisableDeleteOp)
                throw new Exception("Delete operation is disabled for the service!");

            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                _repo.RDBContext.BeginRepoTransaction(cntx);

                foreach (EventCalendar d in entities)
                {
                    // Process Delete --> 
                    _repo.RepoRemove(cntx, d);
                }
                _repo.RDBContext.CommitRepoAction(cntx);
                return cntx.OpResults;
            }
            catch (Exception e)
            {
                _repo.RDBContext.RollbackRepoAction(cntx);
                this.HandleException(e);
                return cntx.OpResults;
            }
            finally
            {
                _dataStore.CloseRepoConnection(cntx);
            }
        }


        /// <summary>
        /// Returns a block of page descriptors following prevlast, cached with the GetSetInfo
        /// pattern. The key adds the set, the query and the prevlast position, with "null" standing
        /// for no previous item, so each position of each query is cached separately.
        /// </summary>
        public EventCalendarPageBlock NextPageBlock(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast)
        {
            if (cntx.DirectDataAccess)
                return _NextPageBlock(cntx, set, qexpr, prevlast);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("NextPageBlock::" + cntx.CacheKey("EventCalendar") + '_' + set.CacheKey + '_' + ((qexpr != null) ? qexpr.CacheKey : "") + '_' + ((prevlast == null) ? "null" : prevlast.CacheKey));
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                EventCalendarPageBlock entity = cache[key] as EventCalendarPageBlock;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key] as EventCalendarPageBlock;
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _NextPageBlock(cntx, set, qexpr, prevlast);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(EventCalendarPageBlock);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Turns qexpr and set into the repository's sort token, then passes set.PageSize_,
        /// set.PageBlockSize and prevlast to RepoGetPageBlocks.
        /// </summary>
        private EventCalendarPageBlock _NextPageBlock(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                SortToken sorter = _repo.GetRepoQuery(qexpr, set);

                return _repo.RepoGetPageBlocks(cntx, set.PageSize_, sorter, prevlast, set.PageBlockSize);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(EventCalendarPageBlock);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Returns the entities of one page after prevlast, cached with the same key parts as
        /// NextPageBlock. The enumerable the loader returns is itself what gets cached and handed
        /// to every later caller for that key.
        /// </summary>
        public IEnumerable<EventCalendar> GetPageItems(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast)
        {
            if (cntx.DirectDataAccess)
                return _GetPageItems(cntx, set, qexpr, prevlast);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("GetPageItems::" + cntx.CacheKey("EventCalendar") + '_' + set.CacheKey + '_' + ((qexpr != null) ? qexpr.CacheKey : "") + '_' + ((prevlast == null) ? "null" : prevlast.CacheKey));
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                IEnumerable<EventCalendar> entity = cache[key] as IEnumerable<EventCalendar>;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key] as IEnumerable<EventCalendar>;
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _GetPageItems(cntx, set, qexpr, prevlast);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(IEnumerable<EventCalendar>);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Same sort-token step as _NextPageBlock, then RepoGetPageItems with set.PageSize_ and
        /// prevlast.
        /// </summary>
        private IEnumerable<EventCalendar> _GetPageItems(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                SortToken sorter = _repo.GetRepoQuery(qexpr, set);
                return _repo.RepoGetPageItems(cntx, set.PageSize_, sorter, prevlast);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(IEnumerable<EventCalendar>);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Counts entities matching set and qexpr, cached with the GetSetInfo pattern. The count is
        /// stored boxed, so the lookups use plain object reads and a null check instead of an
        /// as-cast, and the cast back to long at the end unboxes the long the loader returned.
        /// </summary>
        public long QueryEntityCount(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _QueryEntityCount(cntx, set, qexpr);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("QueryEntityCount::" + cntx.CacheKey("EventCalendar") + '_' + set.CacheKey + '_' + ((qexpr != null) ? qexpr.CacheKey : ""));
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                object entity = cache[key];
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key];
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _QueryEntityCount(cntx, set, qexpr);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return (long)entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    // A failure outside the loader returns 0 from here, while a failure inside
                    // _QueryEntityCount returns -1 from there.
                    return 0;
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private long _QueryEntityCount(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                SortToken sorter = _repo.GetRepoQuery(qexpr, set);
                return _repo.RepoQueryItemCount(cntx, sorter);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                // -1 is this loader's failure value; it goes back to QueryEntityCount, which
                // caches and returns it like any other count.
                return -1;
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Returns every entity matching set and qexpr, cached with the GetSetInfo pattern under a
        /// key of context, set and query.
        /// </summary>
        public IEnumerable<EventCalendar> QueryDatabase(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _QueryDatabase(cntx, set, qexpr);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("QueryDatabase::" + cntx.CacheKey("EventCalendar") + '_' + set.CacheKey + '_' + ((qexpr != null) ? qexpr.CacheKey : ""));
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                IEnumerable<EventCalendar> entity = cache[key] as IEnumerable<EventCalendar>;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key] as IEnumerable<EventCalendar>;
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _QueryDatabase(cntx, set, qexpr);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(IEnumerable<EventCalendar>);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private IEnumerable<EventCalendar> _QueryDatabase(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                SortToken sorter = _repo.GetRepoQuery(qexpr, set);
                // null means no record limit; _QueryDatabaseLimited passes maxRecords in the same
                // position.
                return _repo.RepoQueryAll(cntx, sorter, null);

            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(IEnumerable<EventCalendar>);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// maxRecords is part of the key, so 10 and 20 are cached separately.
        /// </summary>
        public IEnumerable<EventCalendar> QueryDatabaseLimited(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int maxRecords)
        {
            // Same cache pattern as QueryDatabase, with the limit added both to the key and to the
            // repository call.
            if (cntx.DirectDataAccess)
                return _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("QueryDatabaseLimited::" + cntx.CacheKey("EventCalendar") + '_' + set.CacheKey + '_' + ((qexpr != null) ? qexpr.CacheKey : "") + "_max:" + maxRecords);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                IEnumerable<EventCalendar> entity = cache[key] as IEnumerable<EventCalendar>;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key] as IEnumerable<EventCalendar>;
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(IEnumerable<EventCalendar>);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Identical to _QueryDatabase except that maxRecords reaches RepoQueryAll.
        /// </summary>
        private IEnumerable<EventCalendar> _QueryDatabaseLimited(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int maxRecords)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                SortToken sorter = _repo.GetRepoQuery(qexpr, set);
                return _repo.RepoQueryAll(cntx, sorter, maxRecords);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(IEnumerable<EventCalendar>);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Counts entities under one constraint set together with set and qexpr, cached and boxed
        /// as in QueryEntityCount. constraints.CacheKey is read while building the key, before the
        /// try block, so a null constraints object throws to the caller rather than going to
        /// HandleException.
        /// </summary>
        public long ConstraintQueryEntityCount(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("ConstraintQueryEntityCount::" + cntx.CacheKey("EventCalendar") + '_' + set.CacheKey + '_' + constraints.CacheKey + ((qexpr != null) ? qexpr.CacheKey : ""));
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                object entity = cache[key];
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key];
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return (long)entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return 0;
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Builds the sort token from set and qexpr and lets RepoConstraintQueryCount apply the
        /// constraints to it.
        /// </summary>
        private long _ConstraintQueryEntityCount(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                SortToken sorter = _repo.GetRepoQuery(qexpr, set);

                return _repo.RepoConstraintQueryCount(cntx, constraints, sorter);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                // Same -1 failure value as _QueryEntityCount, returned to the public method as an
                // ordinary count.
                return -1;
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Finds matches for a batch of constraint sets, cached per context, set, combined
        /// constraint keys and query. The combined key comes from _constraintSetsKey before the try
        /// block, so a null array or a null element throws straight to the caller.
        /// </summary>
        public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints[] cnstSets, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("ConstraintsFindMatches::" + cntx.CacheKey("EventCalendar") + '_' + set.CacheKey + '_' + _constraintSetsKey(cnstSets) + ((qexpr != null) ? qexpr.CacheKey : ""));
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                ConstraintsPtr[] entity = cache[key] as ConstraintsPtr[];
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key] as ConstraintsPtr[];
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(ConstraintsPtr[]);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Joins the cache keys of all constraint sets in array order, each followed by ", ": keys
        /// "a" and "b" give "a, b, ". The same sets in another order therefore make a separate
        /// cache entry, and an empty array gives an empty string.
        /// </summary>
        private string _constraintSetsKey(EventCalendarSetConstraints[] cnstSets)
        {
            string key = "";
            foreach (EventCalendarSetConstraints s in cnstSets)
                key += s.CacheKey + ", ";
            return key;
        }
        /// <summary>
        /// Passes the whole constraint array with the sort token to RepoConstraintsFindMatches in
        /// one call.
        /// </summary>
        private ConstraintsPtr[] _ConstraintsFindMatches(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints[] cnstSets, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                SortToken sorter = _repo.GetRepoQuery(qexpr, set);

                return _repo.RepoConstraintsFindMatches(cntx, cnstSets, sorter);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(ConstraintsPtr[]);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Returns all entities under one constraint set, cached per context, set, constraints and
        /// query; constraints must be non-null for the same reason as in
        /// ConstraintQueryEntityCount.
        /// </summary>
        public IEnumerable<EventCalendar> ConstraintQuery(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _ConstraintQuery(cntx, set, constraints, qexpr);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("ConstraintQuery::" + cntx.CacheKey("EventCalendar") + '_' + set.CacheKey + '_' + constraints.CacheKey + ((qexpr != null) ? qexpr.CacheKey : ""));
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                IEnumerable<EventCalendar> entity = cache[key] as IEnumerable<EventCalendar>;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key] as IEnumerable<EventCalendar>;
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _ConstraintQuery(cntx, set, constraints, qexpr);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(IEnumerable<EventCalendar>);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private IEnumerable<EventCalendar> _ConstraintQuery(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                SortToken sorter = _repo.GetRepoQuery(qexpr, set);

                // null means no record limit, as in _QueryDatabase.
                return _repo.RepoConstraintQueryAll(cntx, constraints, sorter, null);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(IEnumerable<EventCalendar>);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Limited form of ConstraintQuery; maxRecords joins the key after "_max:" and is passed on
        /// to RepoConstraintQueryAll.
        /// </summary>
        public IEnumerable<EventCalendar> ConstraintQueryLimited(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
        {
            if (cntx.DirectDataAccess)
                return _ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            // The constraints key is read directly, so constraints must be non-null.
            string key = Md5Key("ConstraintQueryLimited::" + cntx.CacheKey("EventCalendar") + '_' + set.CacheKey + '_' + constraints.CacheKey + ((qexpr != null) ? qexpr.CacheKey : "") + "_max:" + maxRecords);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                IEnumerable<EventCalendar> entity = cache[key] as IEnumerable<EventCalendar>;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key] as IEnumerable<EventCalendar>;
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = entity;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(IEnumerable<EventCalendar>);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private IEnumerable<EventCalendar> _ConstraintQueryLimited(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                SortToken sorter = _repo.GetRepoQuery(qexpr, set);

                // The limit passed here is the only difference from _ConstraintQuery.
                return _repo.RepoConstraintQueryAll(cntx, constraints, sorter, maxRecords);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(IEnumerable<EventCalendar>);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Loads the Application_ record that entity refers to, cached per context and
        /// entity.CacheKey. Unlike the set and query methods, a null result is not stored, so a
        /// missing or failed lookup runs again on the next call instead of being served from the
        /// cache.
        /// </summary>
        public Application_ MaterializeApplication_Ref(CallContext cntx, EventCalendar entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeApplication_Ref(cntx, entity);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("MaterializeApplication_Ref::" + cntx.CacheKey("EventCalendar") + '_' + entity.CacheKey);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                Application_ result = cache[key] as Application_;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as Application_;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _MaterializeApplication_Ref(cntx, entity);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        // Skipping null here also matches how lookups read the cache, where null
                        // already means absent.
                        if (result != null)
                        {
                            CacheItem cacheItem = new CacheItem(key);
                            cacheItem.Value = result;
                            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                            cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                            cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                            cache.Add(cacheItem, cacheItemPolicy);
                        }
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(Application_);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// LoadUpperApplication_Ref on the repository does the lookup; this method only prepares
        /// the store and opens and closes the connection around it.
        /// </summary>
        private Application_ _MaterializeApplication_Ref(CallContext cntx, EventCalendar entity)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                return _repo.LoadUpperApplication_Ref(cntx, entity);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(Application_);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Same pattern as MaterializeApplication_Ref for the EventType reference, under its own
        /// key prefix.
        /// </summary>
        public EventType MaterializeEventTypeRef(CallContext cntx, EventCalendar entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeEventTypeRef(cntx, entity);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("MaterializeEventTypeRef::" + cntx.CacheKey("EventCalendar") + '_' + entity.CacheKey);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                EventType result = cache[key] as EventType;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as EventType;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _MaterializeEventTypeRef(cntx, entity);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        if (result != null)
                        {
                            CacheItem cacheItem = new CacheItem(key);
                            cacheItem.Value = result;
                            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                            cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                            cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                            cache.Add(cacheItem, cacheItemPolicy);
                        }
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(EventType);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private EventType _MaterializeEventTypeRef(CallContext cntx, EventCalendar entity)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                return _repo.LoadUpperEventTypeRef(cntx, entity);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(EventType);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Same pattern as MaterializeApplication_Ref for the UserGroup reference.
        /// </summary>
        public UserGroup MaterializeUserGroupRef(CallContext cntx, EventCalendar entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeUserGroupRef(cntx, entity);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("MaterializeUserGroupRef::" + cntx.CacheKey("EventCalendar") + '_' + entity.CacheKey);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                UserGroup result = cache[key] as UserGroup;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as UserGroup;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _MaterializeUserGroupRef(cntx, entity);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        if (result != null)
                        {
                            CacheItem cacheItem = new CacheItem(key);
                            cacheItem.Value = result;
                            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                            cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                            cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                            cache.Add(cacheItem, cacheItemPolicy);
                        }
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(UserGroup);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private UserGroup _MaterializeUserGroupRef(CallContext cntx, EventCalendar entity)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                return _repo.LoadUpperUserGroupRef(cntx, entity);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(UserGroup);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Same pattern for the User referenced through UserID. Its key prefix differs from
        /// MaterializeUser_CreatedUserID, so the two User lookups for one entity never share a
        /// cache entry even though both cache User objects.
        /// </summary>
        public User MaterializeUser_UserID(CallContext cntx, EventCalendar entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeUser_UserID(cntx, entity);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("MaterializeUser_UserID::" + cntx.CacheKey("EventCalendar") + '_' + entity.CacheKey);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                User result = cache[key] as User;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as User;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _MaterializeUser_UserID(cntx, entity);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        if (result != null)
                        {
                            CacheItem cacheItem = new CacheItem(key);
                            cacheItem.Value = result;
                            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                            cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                            cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                            cache.Add(cacheItem, cacheItemPolicy);
                        }
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(User);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private User _MaterializeUser_UserID(CallContext cntx, EventCalendar entity)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                return _repo.LoadUpperUser_UserID(cntx, entity);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(User);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// CreatedUserID counterpart of MaterializeUser_UserID, with its own key prefix and
        /// repository call.
        /// </summary>
        public User MaterializeUser_CreatedUserID(CallContext cntx, EventCalendar entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeUser_CreatedUserID(cntx, entity);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("MaterializeUser_CreatedUserID::" + cntx.CacheKey("EventCalendar") + '_' + entity.CacheKey);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                User result = cache[key] as User;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as User;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _MaterializeUser_CreatedUserID(cntx, entity);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        if (result != null)
                        {
                            CacheItem cacheItem = new CacheItem(key);
                            cacheItem.Value = result;
                            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                            cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                            cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                            cache.Add(cacheItem, cacheItemPolicy);
                        }
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(User);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private User _MaterializeUser_CreatedUserID(CallContext cntx, EventCalendar entity)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                return _repo.LoadUpperUser_CreatedUserID(cntx, entity);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(User);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }


        /// <summary>
        /// Groups the entities matching set and qexpr by their five foreign-key values
        /// (ApplicationID, CreatedUserID, EventTypeID, GroupID, UserID), counting entities per
        /// distinct combination, and returns the combinations in pages of max. The first page is
        /// returned directly; each later page is stored in __dicConstr under a new GUID that the
        /// previous page carries as NextPageId, and is fetched by calling again with that id as
        /// nextId.
        /// </summary>
        public EventCalendarSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int max, string nextId)
        {
            EventCalendarSetConstraintsColl constraints;
            // With a page id nothing is queried: the stored page is returned and removed, so each
            // page can be fetched once, and an unknown or already fetched id gives null.
            if (!string.IsNullOrEmpty(nextId))
            {
                // __dicConstr is shared by all instances and locked on itself, independently of
                // _lock.
                lock (__dicConstr)
                {
                    if (__dicConstr.TryGetValue(nextId, out constraints))
                    {
                        __dicConstr.Remove(nextId);
                        return constraints;
                    }
                }
                return null;
            }

            // A set whose SetFilter is null or empty is refused with an exception thrown straight
            // to the caller, since it is outside any try block.
            if (string.IsNullOrEmpty(set.SetFilter))
                throw new Exception("Unlimited set is not handled.");

            constraints = new EventCalendarSetConstraintsColl();
            // Goes through the cached QueryEntityCount, so the count may be up to one cache
            // lifetime old; a failure comes back as 0 or -1, both of which skip the grouping
            // below.
            constraints.AllCounts = this.QueryEntityCount(cntx, set, qexpr);

            // result keeps the first page for the return; constraints is re-pointed to each new
            // page as pages fill.
            EventCalendarSetConstraintsColl result = constraints;
            // Grouping runs only when at least one entity matches and the match count is at most
            // 5% of set.EntityCount; above that the result carries only AllCounts. Example: with
            // EntityCount 1000, 60 matches (0.06) return at once and 30 matches (0.03) go on to
            // grouping. Because the division is done in double, an EntityCount of 0 gives infinity
            // and also returns at once.
            if (constraints.AllCounts > 0)
            {
                //We prefer full load if the entity count is less than 5% of query result
                // whatever is the reason, we will certainly do better than a constraint set
                if (((double)constraints.AllCounts / set.EntityCount) > 0.05)
                    return result;

                // cnsts holds every distinct combination seen so far across all pages, so counts
                // keep rising on combinations that already sit in an earlier page; avails holds
                // only the current page's new combinations.
                var cnsts = new List<EventCalendarSetConstraints>();

                //Load entire Query set ... and list out constraints
                var q = this.QueryDatabase(cntx, set, qexpr);

                //find a proper key pair list if exists or add item to the dictionary

                var avails = new List<EventCalendarSetConstraints>();
                string nextKey = null;
                // Loads the whole matching set through the cached QueryDatabase and scans it once.
                foreach (var entity in q)
                {
                    // A candidate built from the entity's five key values; it is kept only if no
                    // stored combination IsTheSameAs it.
                    var cnstCheck = new EventCalendarSetConstraints() /*Create an entity to check*/
                    {
                        ApplicationIDWrap = new ForeignKeyData<string> { KeyValue = entity.ApplicationID },
                        CreatedUserIDWrap = new ForeignKeyData<string> { KeyValue = entity.CreatedUserID },
                        EventTypeIDWrap = new ForeignKeyData<Nullable<int>> { KeyValue = entity.EventTypeID },
                        GroupIDWrap = new ForeignKeyData<string> { KeyValue = entity.GroupID },
                        UserIDWrap = new ForeignKeyData<string> { KeyValue = entity.UserID },

                    };

                    // Each entity is compared with every stored combination, so the scan grows
                    // with entities times distinct combinations; SingleOrDefault expects at most
                    // one stored match.
                    var ent = cnsts.Where(d => d.IsTheSameAs(cnstCheck)).SingleOrDefault();
                    if (ent == null)
                    {
                        // A new combination starts at 1 for the entity that introduced it, and
                        // each later match adds 1.
                        cnstCheck.ItemCount = 1;
                        cnsts.Add(cnstCheck);
                        avails.Add(cnstCheck);

                        // Page cut: once max new combinations are collected, the current page gets
                        // them plus a new GUID as NextPageId, and a fresh empty page is stored
                        // under that GUID to take the following ones. Example with max 2 and
                        // combinations A, B, C: the returned page holds [A, B] with NextPageId k,
                        // and the page stored under k ends with [C]. A max of 0 or 1 cuts after
                        // every new combination.
                        if (avails.Count >= max)
                        {
                            nextKey = Guid.NewGuid().ToString();
                            constraints.NextPageId = nextKey;
                            constraints.AvailableOnes = avails.ToArray();
                            avails = new List<EventCalendarSetConstraints>();
                            constraints = new EventCalendarSetConstraintsColl();
                            lock (__dicConstr)
                            {
                                // The stored page is the same object that the rest of the scan
                                // fills, so its contents are final once this method returns.
                                __dicConstr[nextKey] = constraints;
                            }
                        }
                    }
                    else
                        ent.ItemCount += 1;
                }
                // Closes the last page with whatever is left; if the final cut came on the last
                // new combination, this leaves the stored follow-up page with an empty
                // AvailableOnes array.
                constraints.AvailableOnes = avails.ToArray();
            }

            // The first page, carrying AllCounts; later pages are fresh objects whose AllCounts is
            // never set here.
            return result;
        }

        #endregion The Operations

        #region Sub-entity Materializers

        #region EventCalendarsShareCircles for EventCalendarShareCircles

        /// <summary>
        /// Builds, without opening a connection, the set descriptor for this entity's
        /// EventCalendarShareCircle children: namespace "dbo", a name of
        /// "EventCalendarShareCircles" plus the localized table word, and a filter on EventID. For
        /// entity.ID "e1" the filter is EventID == "e1". Nothing here is cached.
        /// </summary>
        public EventCalendarShareCircleSet MaterializeEventCalendarShareCircles(CallContext cntx, EventCalendar entity)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                return new EventCalendarShareCircleSet()
                {
                    NameSpace = "dbo",
                    Name = string.Concat("EventCalendarShareCircles" + " " + GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Table),
                    EntityName = "EventCalendarShareCircle",
                    SetFilter = "EventID == \"" + entity.ID + "\""
                };
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(EventCalendarShareCircleSet);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Loads all share-circle children of entity, cached per context and entity.CacheKey with
        /// the GetSetInfo pattern; unlike the reference materializers, the result is stored without
        /// a null check.
        /// </summary>
        public IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles(CallContext cntx, EventCalendar entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeAllEventCalendarShareCircles(cntx, entity);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("MaterializeAllEventCalendarShareCircles::" + cntx.CacheKey("EventCalendar") + '_' + entity.CacheKey);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                IEnumerable<EventCalendarShareCircle> result = cache[key] as IEnumerable<EventCalendarShareCircle>;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as IEnumerable<EventCalendarShareCircle>;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _MaterializeAllEventCalendarShareCircles(cntx, entity);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = result;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(IEnumerable<EventCalendarShareCircle>);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private IEnumerable<EventCalendarShareCircle> _MaterializeAllEventCalendarShareCircles(CallContext cntx, EventCalendar entity)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // The cast fixes the type of the null argument as SortToken.
                return _repo.RepoQueryAllLowerEventCalendarShareCircles(cntx, entity, (SortToken)null);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(IEnumerable<EventCalendarShareCircle>);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        #endregion EventCalendarsShareCircles for EventCalendarShareCircles
        #region NotificationTaskSchedules for NotificationTaskSchedules

        /// <summary>
        /// Same descriptor shape as MaterializeEventCalendarShareCircles, for
        /// NotificationTaskSchedule children filtered on EventID; no connection is opened and
        /// nothing is cached.
        /// </summary>
        public NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, EventCalendar entity)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                return new NotificationTaskScheduleSet()
                {
                    NameSpace = "dbo",
                    Name = string.Concat("NotificationTaskSchedules" + " " + GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Table),
                    EntityName = "NotificationTaskSchedule",
                    SetFilter = "EventID == \"" + entity.ID + "\""
                };
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(NotificationTaskScheduleSet);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Loads all NotificationTaskSchedule children of entity, cached in the same way as
        /// MaterializeAllEventCalendarShareCircles.
        /// </summary>
        public IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, EventCalendar entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeAllNotificationTaskSchedules(cntx, entity);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("MaterializeAllNotificationTaskSchedules::" + cntx.CacheKey("EventCalendar") + '_' + entity.CacheKey);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                IEnumerable<NotificationTaskSchedule> result = cache[key] as IEnumerable<NotificationTaskSchedule>;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as IEnumerable<NotificationTaskSchedule>;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _MaterializeAllNotificationTaskSchedules(cntx, entity);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        CacheItem cacheItem = new CacheItem(key);
                        cacheItem.Value = result;
                        CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                        cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(IEnumerable<NotificationTaskSchedule>);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private IEnumerable<NotificationTaskSchedule> _MaterializeAllNotificationTaskSchedules(CallContext cntx, EventCalendar entity)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                return _repo.RepoQueryAllLowerNotificationTaskSchedules(cntx, entity, (SortToken)null);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(IEnumerable<NotificationTaskSchedule>);
            }
            finally
            {
                _repo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        #endregion NotificationTaskSchedules for NotificationTaskSchedules
        #endregion Sub-entity Materializers

        #region Utilities

        /// <summary>
        /// Loads one entity by its key, cached per context and _ID, with null results not stored,
        /// as in the reference materializers. Entries are not removed by updates or deletes here,
        /// so a changed entity can be served in its earlier state until its entry expires.
        /// </summary>
        public EventCalendar LoadEntityByKey(CallContext cntx, string _ID)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityByKey(cntx, _ID);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("LoadEntityByKey::" + cntx.CacheKey("EventCalendar") + '_' + _ID);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                EventCalendar result = cache[key] as EventCalendar;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as EventCalendar;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _LoadEntityByKey(cntx, _ID);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        if (result != null)
                        {
                            CacheItem cacheItem = new CacheItem(key);
                            cacheItem.Value = result;
                            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                            cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                            cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                            cache.Add(cacheItem, cacheItemPolicy);
                        }
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(EventCalendar);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private EventCalendar _LoadEntityByKey(CallContext cntx, string _ID)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                EventCalendar entity = _repo.RepoLookupByKey(cntx, _ID);
                return entity;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(EventCalendar);
            }
            finally
            {
                _dataStore.CloseRepoConnection(cntx);
            }
        }

        #region LoadEntityGraph for EventCalendar

        /// <summary>
        /// Loads an entity with related sets, cached under a key that encodes which sets are
        /// excluded and which relations are followed further. The encoding is built in array order,
        /// so the same sets listed in another order make a separate cache entry.
        /// </summary>
        public EventCalendar LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            // Example encodings, with X and Y the elements' string forms: both arrays null give
            // "::ALL::futher::NONE"; excludedSets [X] and one relation of type Y with RelatedSets
            // null give "::X::futher::Y>>ALL". A null excludedSets writes ALL while an empty array
            // writes nothing, so the two are cached apart.
            string graphXKey = "";
            if (excludedSets != null)
            {
                foreach (EntitySetType es in excludedSets)
                    graphXKey += "::" + es;
            }
            else
                graphXKey += "::ALL";
            graphXKey += "::futher";
            if (futherDrillSets != null)
            {
                foreach (EntitySetRelation es in futherDrillSets)
                {
                    graphXKey += "::" + es.SetType;
                    if (es.RelatedSets != null)
                    {
                        graphXKey += ">>";
                        foreach (EntitySetType rs in es.RelatedSets)
                            graphXKey += "::" + rs;
                    }
                    else
                        graphXKey += ">>ALL";
                }
            }
            else
                graphXKey += "::NONE";

            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            // _ID and the graph encoding are appended without a separator before hashing.
            string key = Md5Key("LoadEntityGraphRecurs::" + cntx.CacheKey("EventCalendar") + '_' + _ID + graphXKey);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                EventCalendar entity = cache[key] as EventCalendar;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (entity == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    entity = cache[key] as EventCalendar;
                    if (entity == null)
                    {
                        throwAnyException = false;
                        entity = _LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        if (entity != null)
                        {
                            CacheItem cacheItem = new CacheItem(key);
                            cacheItem.Value = entity;
                            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                            cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                            cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                            cache.Add(cacheItem, cacheItemPolicy);
                        }
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return entity;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(EventCalendar);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// RepoLoadEntityGraphRecurs does the graph loading, with all arguments passed through
        /// unchanged.
        /// </summary>
        private EventCalendar _LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                EventCalendar entity = _repo.RepoLoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
                return entity;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(EventCalendar);
            }
            finally
            {
                _dataStore.CloseRepoConnection(cntx);
            }
        }

        #endregion LoadEntityGraph for EventCalendar

        #region LoadByNature for EventCalendar

        /// <summary>
        /// Loads the list of entities RepoLookupByNature returns for _ID, cached with null results
        /// skipped.
        /// </summary>
        public List<EventCalendar> LoadEntityByNature(CallContext cntx, string _ID)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityByNature(cntx, _ID);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("LoadEntityByKey::" + cntx.CacheKey("EventCalendar") + '_' + _ID);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                List<EventCalendar> result = cache[key] as List<EventCalendar>;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as List<EventCalendar>;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _LoadEntityByNature(cntx, _ID);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        if (result != null)
                        {
                            CacheItem cacheItem = new CacheItem(key);
                            cacheItem.Value = result;
                            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                            cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                            cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                            cache.Add(cacheItem, cacheItemPolicy);
                        }
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(List<EventCalendar>);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private List<EventCalendar> _LoadEntityByNature(CallContext cntx, string _ID)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;
            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                List<EventCalendar> entities = _repo.RepoLookupByNature(cntx, _ID);
                return entities;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(List<EventCalendar>);
            }
            finally
            {
                _dataStore.CloseRepoConnection(cntx);
            }
        }

        #endregion LoadByNature for EventCalendar

        #region LoadDescription for EventCalendar

        /// <summary>
        /// Loads the description text of one entity, cached per context and _ID; a missing
        /// description comes back as null and is not cached.
        /// </summary>
        public string LoadEntityDescription(CallContext cntx, string _ID)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityDescription(cntx, _ID);
            bool lockWasTaken = false;
            bool wLockWasTaken = false;
            bool throwAnyException = true;
            string key = Md5Key("LoadEntityDescription::" + cntx.CacheKey("EventCalendar") + '_' + _ID);
            try
            {
                _lock.EnterReadLock();
                lockWasTaken = true;
                string result = cache[key] as string;
                _lock.ExitReadLock();
                lockWasTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock();
                    wLockWasTaken = true;
                    result = cache[key] as string;
                    if (result == null)
                    {
                        throwAnyException = false;
                        result = _LoadEntityDescription(cntx, _ID);
                        throwAnyException = true;
                        int lifetime = 10; //defaults to 10 seconds
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EventCalendarCacheTime"]))
                            lifetime = int.Parse(ConfigurationManager.AppSettings["EventCalendarCacheTime"]);
                        if (result != null)
                        {
                            CacheItem cacheItem = new CacheItem(key);
                            cacheItem.Value = result;
                            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                            cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(lifetime);
                            cacheItemPolicy.Priority = CacheItemPriority.Default; /*Clear it whenever needed*/
                            cache.Add(cacheItem, cacheItemPolicy);
                        }
                    }
                    _lock.ExitWriteLock();
                    wLockWasTaken = false;
                }
                return result;
            }
            catch (Exception e)
            {
                if (throwAnyException)
                {
                    this.HandleException(e);
                    return default(string);
                }
                throw;
            }
            finally
            {
                if (lockWasTaken) _lock.ExitReadLock();
                if (wLockWasTaken) _lock.ExitWriteLock();
            }
        }
        private string _LoadEntityDescription(CallContext cntx, string _ID)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;

            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                Tuple<string, bool> tpl = _repo.RepoLoadEntityDescription(cntx, _ID);

                // The flag in Item2 decides whether the text in Item1 is returned; when it is
                // false the result is null, which the public method neither caches nor tells apart
                // from a failure.
                return tpl.Item2 ? tpl.Item1 : null;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(string);
            }
            finally
            {
                _dataStore.CloseRepoConnection(cntx);
            }
        }

        #endregion LoadDescription for EventCalendar

        #region UpdateDescription for EventCalendar

        /// <summary>
        /// Writes a new description inside its own transaction, always begun here, and rolls back
        /// on failure; nothing is returned or cached. A cached LoadEntityDescription result for the
        /// same _ID keeps serving the earlier text until it expires.
        /// </summary>
        public void UpdateEntityDescription(CallContext cntx, string _ID, string data)
        {
            MembershipPlusRepoBase _dataStore = null;
            EventCalendarRepoBase _repo = null;

            try
            {
                _dataStore = datastore;
                cntx.CurrentDBContext = _dataStore;
                RepoLoader.SetupRepoDatabase(cntx, _dataStore);
                _repo = _dataStore.CreateEventCalendarRepo();
                _repo.RDBContext.OpenRepoConnection(cntx, null);
                // Now we can proceed.
                _repo.RDBContext.BeginRepoTransaction(cntx);
                _repo.RepoUpdateEntityDescription(cntx, _ID, data);
                _repo.RDBContext.CommitRepoAction(cntx);

            }
            catch (Exception e)
            {
                _repo.RDBContext.RollbackRepoAction(cntx);
                this.HandleException(e);
            }
            finally
            {
                _dataStore.CloseRepoConnection(cntx);
            }
        }

        #endregion UpdateDescription for EventCalendar


        /// <summary>
        /// Returns the sort options that may follow the given sorters, computed by the static
        /// repository helper without a connection or the cache. The caller's accept-languages are
        /// put on LexicContext before the call.
        /// </summary>
        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
        {
            try
            {
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
                return EventCalendarRepoBase.NextSorters(sorters);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(TokenOptions);
            }
        }

        /// <summary>
        /// Filter counterpart of GetNextSorterOps: given qexpr and tkstr, returns the next filter
        /// options from the static repository helper, again after setting LexicContext's language.
        /// </summary>
        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
        {
            try
            {
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
                return EventCalendarRepoBase.NextFilters(qexpr, tkstr);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return default(TokenOptions);
            }
        }

        #endregion Utilities

        /// <summary>
        /// Shared by all instances; every cached read stores its result here under an Md5Key hash,
        /// so entries from different methods are kept apart by the method-name prefix inside the
        /// hashed text.
        /// </summary>
        internal static MemoryCache cache = new MemoryCache("cccache-EventCalendar");
        /// <summary>
        /// Guards cache lookups and inserts for all instances, and also UpdateManagerTable.
        /// ReaderWriterLockSlim does not allow recursion by default, so code holding it must not
        /// call into a cached method on the same thread.
        /// </summary>
        internal static ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Pending pages from QuerySetConstraints keyed by GUID; an entry leaves only when it is
        /// fetched by that id.
        /// </summary>
        private static Dictionary<string, EventCalendarSetConstraintsColl> __dicConstr = new Dictionary<string, EventCalendarSetConstraintsColl>();

    }
}
#pragma warning restore 0219, 1591
