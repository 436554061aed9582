/*
 * Serves MemberCallback records to callers through cached reads, direct repository reads,
 * immediate writes and queued writes. Each public read method hashes a key built from the call
 * context and its arguments, then looks it up in a shared MemoryCache under a shared
 * ReaderWriterLockSlim. On a miss it takes the write lock, checks the cache again, runs the
 * matching underscore-prefixed loader and stores the result for a configurable number of seconds.
 * Each loader opens a repository connection, makes one repository call and closes the connection
 * in its finally block. Queued writes go to a per-caller UpdateManager, whose background task
 * flushes them through AddOrUpdateEntities and then removes the manager from the static table once
 * its queue stays empty.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Configuration;
using System.Threading;
using System.Runtime.Caching;


    /// <summary>
    /// Base class for the MemberCallback service API implementation.
    /// </summary>
    public abstract class MemberCallbackServiceImpl: MarshalByRefObject
    {
        /// <summary>
        /// Collects pending MemberCallback writes for one caller and flushes them in batches from a
        /// background task. EnqueueUpdates adds to the queue and starts or wakes the task, and
        /// UpdateThread drains the queue. The service's RemoveUpdateManager decides when the
        /// manager is retired.
        /// </summary>
        internal class UpdateManager
        {
            /// <summary>
            /// The context stored by the first enqueue for this caller. Every flush uses it, so
            /// context values passed on later enqueues are not kept.
            /// </summary>
            CallContext _callContext;

            /// <summary>
            /// Guards the queue. The enqueue path, each flush and IsQueueEmpty all lock on it.
            /// </summary>
            object SyncRoot = new object();
            /// <summary>
            /// The owning service. Flushes and self-removal both call back into it.
            /// </summary>
            MemberCallbackServiceImpl svc = null;
            /// <summary>
            /// Starts unsignalled. EnqueueUpdates resets it and then blocks on it until the update
            /// task is started or signalled.
            /// </summary>
            ManualResetEventSlim evt = new ManualResetEventSlim(false);
            /// <summary>
            /// Backing list for the queue. It is created lazily by the updates property, so an
            /// unused manager never allocates it.
            /// </summary>
            List<MemberCallback> _updates = null;
            /// <summary>
            /// Set to true when UpdateThread begins and back to false when it leaves its loop.
            /// TryActivateUpdateThread reads it to decide whether a new task is needed.
            /// </summary>
            bool IsUpdateThreadRunning = false;
            /// <summary>
            /// The most recent update task. TryActivateUpdateThread replaces it whenever it starts
            /// a new one.
            /// </summary>
            Task _updateTask = null;

            public UpdateManager(MemberCallbackServiceImpl svc)
            {
                this.svc = svc;
            }

            public CallContext CContext { get { return _callContext; } set { _callContext = value; } }

            /// <summary>
            /// Reads the count under SyncRoot so the answer does not race a running flush or
            /// enqueue. RemoveUpdateManager uses it to decide whether the manager can be dropped.
            /// </summary>
            public bool IsQueueEmpty { get { lock (SyncRoot) return updates.Count == 0; } }
            /// <summary>
            /// Creates the list on first access. Every caller of this property already holds
            /// SyncRoot.
            /// </summary>
            List<MemberCallback> updates
            {
                get
                {
                    if (_updates == null)
                        _updates = new List<MemberCallback>();
                    return _updates;
                }
            }

            /// <summary>
            /// Merges incoming entities into the queue. Each queued entry is paired with the first
            /// incoming entity for the same record, that pair is merged, and the incoming object
            /// takes the queued slot. Whatever is left over is appended. For example, queue [A1,
            /// B1] plus incoming [B2, C1] gives [A1, B2, C1].
            /// </summary>
            public void EnqueueUpdates(MemberCallback[] entities)
            {
                lock (SyncRoot)
                {
                    // Returns before the event is reset or the task is touched, so an empty call
                    // neither blocks nor starts a flush.
                    if (entities == null || entities.Length == 0)
                        return;

                    // Clears any earlier signal so that the Wait at the end blocks until this
                    // call's activation step sets the event again.
                    evt.Reset();

                    // Copies the input so matched items can be removed without changing the
                    // caller's array.
                    List<MemberCallback> updatesToAdd = new List<MemberCallback>(entities);

                    // The outer loop walks the queue and the inner loop looks for the first
                    // incoming match. If the incoming array holds the same record twice, only the
                    // first copy is merged and the second is appended as its own entry.
                    for (int ix = 0; ix < updates.Count; ix++)
                    {
                        // Re-read for each queued entry because RemoveAt below shortens the
                        // incoming list after every match.
                        int len = updatesToAdd.Count;
                        for (int jx = 0; jx < len; jx++)
                        {
                            // Matching uses IsEntityTheSame, so the identity rule belongs to the
                            // entity type and not to this loop.
                            if (updates[ix].IsEntityTheSame(updatesToAdd[jx]))
                            {
                                // Passes the queued entry first and the incoming one second.
                                // Argument order matters to MergeChanges.
                                MemberCallback.MergeChanges(updates[ix], updatesToAdd[jx]);
                                // The incoming object replaces the queued one in place, so the
                                // record keeps its position in the batch.
                                updates[ix] = updatesToAdd[jx];
                                // Removes the matched item so it is not appended again below. The
                                // break is needed because the removal shifts later indexes.
                                updatesToAdd.RemoveAt(jx);
                                break;
                            }
                        }
                    }

                    // Appends unmatched entities in their original order.
                    foreach (MemberCallback m in updatesToAdd)
                        updates.Add(m);

                    // Runs while SyncRoot is still held, so the flag and the task check cannot
                    // change under another enqueue.
                    TryActivateUpdateThread();

                    // Returns once the event is set. That happens either directly in
                    // TryActivateUpdateThread or when a new task starts running, so the caller
                    // waits only for activation and not for the database write.
                    evt.Wait();
                }
            }


            /// <summary>
            /// Starts a new update task or, when one is already running, sets the event so the
            /// blocked enqueuer can continue. The running task picks up the new entries on its next
            /// pass.
            /// </summary>
            void TryActivateUpdateThread()
            {
                // && binds tighter than ||, so a new task starts when the flag is false, or when a
                // task exists but is not in the Running state. A task that is sleeping inside its
                // loop reports Running, so it is signalled instead of replaced.
                if (!IsUpdateThreadRunning || _updateTask != null && _updateTask.Status != TaskStatus.Running)
                {
                    // The task is created and then started explicitly so that _updateTask holds it
                    // before it can run.
                    _updateTask = new Task(UpdateThread);
                    _updateTask.Start();
                }
                else
                    evt.Set();
            }
            /// <summary>
            /// Loops every few seconds: it sleeps, writes the whole queue, sleeps again, and exits
            /// only when the queue is empty and the service agrees to drop this manager. Entries
            /// that arrive during either sleep go into the next pass.
            /// </summary>
            void UpdateThread()
            {
                // Set before signalling so any enqueue that follows sees a running task and only
                // signals it.
                IsUpdateThreadRunning = true;

                // Releases the enqueuer blocked in EnqueueUpdates. This happens before any write,
                // so that caller returns without waiting for the database.
                evt.Set();

                bool b;

                // Each pass flushes and then checks whether the manager can retire. The loop has
                // no other exit than the break below.
                while (true)
                {
                    // The first wait lets further enqueues within about five seconds merge into
                    // the same batch.
                    Thread.Sleep(5000);

                    // Holding SyncRoot for the whole write makes concurrent enqueues wait until
                    // the batch is written and the queue is cleared.
                    lock (SyncRoot)
                    {
                        try
                        {
                            // Passes a snapshot array of the queue along with the stored context
                            // and a fresh, empty set object.
                            svc.AddOrUpdateEntities(CContext, new MemberCallbackSet(), updates.ToArray());
                            // The queue is cleared only after a successful write. A failed batch
                            // stays queued, so the next pass writes it again.
                            updates.Clear();
                        }
                        catch { }
                    }

                    // The second wait gives late entries a chance to arrive before the empty
                    // check.
                    Thread.Sleep(5000);

                    // Only the count is read under the lock. The removal request below runs
                    // without SyncRoot held.
                    lock (SyncRoot)
                        b = updates.Count == 0;

                    // RemoveUpdateManager checks the queue again under the service lock, so
                    // entries added after the count above keep the task looping.
                    if (b)
                        b = svc.RemoveUpdateManager(CContext.CallerID);

                    // True only when the queue was empty on both checks and the manager is no
                    // longer in the table.
                    if (b)
                    { // empty , stop thread

                        break;
                    }
                }

                // Lets TryActivateUpdateThread start a fresh task for any later enqueue that finds
                // this manager.
                IsUpdateThreadRunning = false;
            }
        }

        /// <summary>
        /// Maps CallerID to that caller's UpdateManager. It is static, so all service instances
        /// share it. Both methods that read or change it hold the write side of _lock.
        /// </summary>
        static Dictionary<string, UpdateManager> UpdateManagerTable = new Dictionary<string, UpdateManager>();

        /// <summary>
        /// One static MemoryCache named after the entity type. Every instance shares it, so cached
        /// results are visible across service objects.
        /// </summary>
        internal static System.Runtime.Caching.MemoryCache cache = new System.Runtime.Caching.MemoryCache("cccache-" + typeof(MemberCallback).Name, null);
        /// <summary>
        /// Guards both the cache lookups and UpdateManagerTable. Readers take the read side, while
        /// cache fills and table changes take the write side.
        /// </summary>
        internal static ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        protected MemberCallbackServiceImpl() 
        { }

        /// <summary>
        /// service class containes a virtual function for handling exceptions
        /// throw a customized exception derived from System.Exception to control
        /// the caller that receives exceptions.
        /// </summary>
        /// <param name="e"></param>
        internal abstract void HandleException(Exception e);

        /// <summary>
        /// Per-instance repository family. When it is null, datastore falls back to the shared one.
        /// </summary>
        private MembershipPlusRepoBase _instanceRepoFamily;
        public MembershipPlusRepoBase InstanceRepoFamily { get { return _instanceRepoFamily; } set { _instanceRepoFamily = value; } }
        /// <summary>
        /// Every loader resolves its repository through here. A non-null InstanceRepoFamily wins,
        /// and otherwise the shared MembershipPlusServiceImpl.RepoFamily is used.
        /// </summary>
        internal MembershipPlusRepoBase datastore
        {
            get
            {
                if (InstanceRepoFamily == null)
                    lock (this)
                    {
                        // The shared family is read while holding a lock on this service instance.
                        return MembershipPlusServiceImpl.RepoFamily;
                    }
                else
                    return InstanceRepoFamily;
            }
        }


        /// <summary>
        /// Turns an arbitrarily long key string into a fixed 32-character cache key. The string's
        /// UTF-8 bytes are hashed with MD5 and the 16 hash bytes are written as lowercase hex
        /// pairs.
        /// </summary>
        private static string Md5Key(string s)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            byte[] hash = md5.ComputeHash(bytes);

            // Each byte becomes two hex digits through the "x2" format; for example, 10 becomes
            // "0a" and 255 becomes "ff".
            string k = "";
            foreach (byte b in hash)
                k += b.ToString("x2");
            return k;
        }


        /// <summary>
        /// Generate an entity-set that refers to the primary keys of all the records
        /// that exist in the database. From this object it's easy to know how many records
        /// are there, using GetSetInfo, as well as which entities are newly added, by comparing
        /// an old set with up-to-date set.
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public MemberCallbackSet GetSetInfo(CallContext cntx, String filter)
        {
            // Skips the cache when the context asks for direct data access. No locks are taken and
            // the loader's result is returned as is.
            if (cntx.DirectDataAccess)
                return _GetSetInfo(cntx, filter);

            // isReadLock and isCacheLocked record which lock is currently held so finally can
            // release it. lockForRead is false only while the loader runs.
            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // The key combines the context's MemberCallback cache key with the filter. A null
            // filter concatenates as an empty string, so a null filter and an empty filter share
            // one entry.
            string key = Md5Key("GetSetInfo::" + cntx.CacheKey("MemberCallback") + "_" + filter);

            try
            {
                // The read lock covers only the lookup and is released before any loading, so
                // concurrent readers are not held up by a miss.
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as MemberCallbackSet;
                _lock.ExitReadLock();
                isReadLock = false;

                // Only a miss pays for the write lock.
                if (r == null)
                {
                    // Cache fills are serialised. A second caller missing on any key waits here
                    // until the first one has finished loading.
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    // Checked again because another thread may have filled the entry while this
                    // one waited for the write lock.
                    r = cache[key] as MemberCallbackSet;
                    if (r == null)
                    {
                        // Marks that the loader is running, so any exception it throws is rethrown
                        // by the catch below instead of being handed to HandleException a second
                        // time.
                        lockForRead = false;

                        r = _GetSetInfo(cntx, filter);

                        // Reset before the config read, so a bad setting is handled by
                        // HandleException rather than rethrown.
                        lockForRead = true;

                        // Lifetime of the cache entry in seconds. The default is 10.
                        int t = 10;

                        // A non-empty setting replaces the default. A non-numeric value makes
                        // int.Parse throw a FormatException, which reaches HandleException and the
                        // call returns null.
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        // Absolute expiry counts from the moment the entry is stored, whatever
                        // reads happen later. With the setting "30", an entry stored now is gone
                        // 30 seconds later.
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        // Add leaves an entry already stored under this key unchanged.
                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                // Returns either the cached object or the freshly loaded one. Both are the same
                // instance that the cache holds.
                return r;
            }
            catch (Exception e)
            {
                // Exceptions from the loader escape unchanged. Exceptions from the lock or cache
                // steps go to HandleException, and the method returns null unless HandleException
                // throws.
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                // Releases whichever lock the try block still held when it left. At most one of
                // the two flags can be true at that point.
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Builds the set descriptor. It counts the entities matching the optional filter through
        /// the default sorter and lists every available sort option as a QToken.
        /// </summary>
        private MemberCallbackSet _GetSetInfo(CallContext cntx, String filter)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase setRepo = null;

            try
            {
                // Each loader follows the same steps: pick the repository family, make it the
                // context's current DB context, let RepoLoader set it up, create the
                // MemberCallback repository and open a connection. The finally block closes the
                // connection even when the call fails.
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                setRepo = repo.CreateMemberCallbackRepo();
                repo.OpenRepoConnection(cntx, null);

                MemberCallbackSet set = new MemberCallbackSet();
                // Sorters starts empty and is filled from the sort options below.
                set.Sorters = new List<QToken>();

                // The first entry of the returned list serves as the default sorter. Both the
                // filter and the count go through it.
                List<SortToken> stoks = MemberCallbackRepoBase.GetSortOptions(false);

                // With no sort options there is no default sorter, so neither the filter nor the
                // count is applied.
                SortToken defSorter = stoks.Count > 0 ? stoks[0] : null;

                if (defSorter != null)
                {
                    if (filter != null)
                    {
                        // A fresh filter node serves as the root that the filter text is parsed
                        // into.
                        IExpressionNode node = new MemberCallbackFilter();

                        IExpressionNode qnode = defSorter.Provider.ParseBlock(node, filter);
                        // A parse result other than the root node passed in is treated as a bad
                        // filter. The exception is caught below, handed to HandleException, and
                        // the method returns null.
                        if (qnode != node)
                            throw new Exception("filter expression error");

                        (defSorter.Provider as MemberCallbackRepoBase.QueryProvider).InitQuery(node);
                        // Stores the filter text on the returned set so it is carried along with
                        // it.
                        set.SetFilter = filter;
                    }
                    // The count runs through the default sorter, whose query provider was just
                    // initialised with the filter. It therefore counts only matching records when
                    // a filter was given.
                    set.EntityCount = setRepo.RepoQueryItemCount(cntx, defSorter);
                }
                QToken t;
                // Each sort option becomes one QToken carrying its name, display label and
                // entity-access flag, in the order the repository listed them.
                foreach (SortToken st in stoks)
                {
                    t = new QToken();
                    t.TkName = st.Name;
                    t.DisplayAs = st.DisplayLabel;
                    t.IsEntityAccess = st.IsEntityAccess;
                    set.Sorters.Add(t);
                }

                return set;
            }
            catch (Exception e)
            {
                // Failures, including a rejected filter, go to HandleException, and the method
                // returns null when it does not throw.
                HandleException(e);
                return null;
            }
            finally
            {
                // Closes the connection opened through the repository family above.
                repo.CloseRepoConnection(cntx);
            }
        }



        /// <summary>
        /// Removes a caller's manager only when its queue is empty and returns whether the caller
        /// may stop. A missing entry also counts as removable and returns true, while a non-empty
        /// queue returns false and leaves the entry in place.
        /// </summary>
        internal bool RemoveUpdateManager(string ManagerId)
        {
            bool b = true;
            // Holds the write side of _lock, the same lock EnqueueNewOrUpdateEntities takes, so
            // removal cannot interleave with an enqueue to the same manager.
            _lock.EnterWriteLock();

            UpdateManager m = null;
            if (UpdateManagerTable.TryGetValue(ManagerId, out m))
            {
                b = m.IsQueueEmpty;
                // IsQueueEmpty takes the manager's SyncRoot, so this check sees the queue as the
                // flush left it.
                if (b)
                    UpdateManagerTable.Remove(ManagerId);
            }

            _lock.ExitWriteLock();

            return b;
        }

        /// <summary>
        /// Hands entities to the caller's UpdateManager, creating one keyed by CallerID on first
        /// use, and returns once the manager's task is started or signalled. The database write
        /// happens later on that task.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities)
        {
            // The switch is read from configuration on every call, and only the exact string
            // "true" disables the operation.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"]) && ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true")
                throw new Exception("Add or update is disabled for the service!");

            // The write lock is held through EnqueueUpdates, so cache reads and fills, other
            // enqueues and manager removals all wait until this call returns.
            _lock.EnterWriteLock();
            try
            {

            UpdateManager m = null;
            // The first call for a caller creates the manager and stores this call's context in
            // it. Later calls reuse that manager and its stored context.
            if (!UpdateManagerTable.TryGetValue(cntx.CallerID, out m))
            {
                m = new UpdateManager(this);
                m.CContext = cntx;
                UpdateManagerTable.Add(cntx.CallerID, m);
            }

            m.EnqueueUpdates(entities);
            }
            finally
            {
                // Released in finally, so a failing enqueue cannot leave the shared lock held.
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Cached copy of the DisableAddOrUpdateOp setting. It stays null until first read.
        /// </summary>
        private bool? _disableAddOrUpdateOp = null;
        /// <summary>
        /// Reads the setting once per service instance and reuses the result. A changed
        /// configuration is not seen by an instance that has already read it.
        /// </summary>
        private bool DisableAddOrUpdateOp
        {
            get
            {
                if (!_disableAddOrUpdateOp.HasValue)
                {
                    _disableAddOrUpdateOp = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"]) && ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true";
                }
                return _disableAddOrUpdateOp.Value;
            }
        }
        /// <summary>
        /// Writes each entity at once through the repository and sorts the results into changes and
        /// conflicts. The whole batch runs in one transaction when the context asks for one. The
        /// update task's flushes come through here as well.
        /// </summary>
        public ChangeOpResults<MemberCallbackUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities)
        {
            // Uses the memoised switch, unlike EnqueueNewOrUpdateEntities, which reads the
            // configuration on every call.
            if (DisableAddOrUpdateOp)
                throw new Exception("Add or update is disabled for the service!");

            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;
            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                // The connection is opened through the entity repository's own DB context.
                // Transaction calls below go through the same object.
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                // Without UpdateTransaction each RepoAddOrUpdate stands alone, and earlier writes
                // stay in place if a later one fails.
                if (cntx.UpdateTransaction)
                    entityRepo.RDBContext.BeginRepoTransaction(cntx);

                List<MemberCallbackUpdateResult> changesList = new List<MemberCallbackUpdateResult>();
                List<MemberCallbackUpdateResult> conflictsList = new List<MemberCallbackUpdateResult>();

                // A null entities array throws inside the try, so it reaches the catch.
                foreach (MemberCallback entity in entities)
                {
                    MemberCallbackUpdateResult result = entityRepo.RepoAddOrUpdate(cntx, entity);
                    // A result carrying a ConflictItem is reported as a conflict. Any other result
                    // counts as a change.
                    if (result.ConflictItem != null)
                        conflictsList.Add(result);
                    else
                        changesList.Add(result);
                }

                // Commits only when a transaction was begun above.
                if (cntx.UpdateTransaction)
                    entityRepo.RDBContext.CommitRepoAction(cntx);

                // OpMsgs carries whatever operation messages the repository left on the context.
                return new ChangeOpResults<MemberCallbackUpdateResult>()
                {
                    OpMsgs = cntx.OpResults,
                    ChangedEntities = changesList.ToArray(),
                    ConflictEntities = conflictsList.ToArray()
                };
            }
            catch (Exception e)
            {
                // Rolls back only when a transaction was begun. HandleException then runs, and the
                // method returns null if it does not throw.
                if (cntx.UpdateTransaction)
                    entityRepo.RDBContext.RollbackRepoAction(cntx);
                HandleException(e);
                return null;
            }
            finally
            {
                repo.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Cached copy of the DisableDeleteOp setting. It stays null until first read.
        /// </summary>
        private bool? _disableDeleteOp=null;
        /// <summary>
        /// Memoised per instance in the same way as DisableAddOrUpdateOp.
        /// </summary>
        private bool DisableDeleteOp
        {
            get
            {
                if (!_disableDeleteOp.HasValue)
                {
                    _disableDeleteOp = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableDeleteOp"]) && ConfigurationManager.AppSettings["DisableDeleteOp"] == "true";
                }
                return _disableDeleteOp.Value;
            }
        }
        /// <summary>
        /// Removes every given entity inside one transaction, whatever the context's
        /// UpdateTransaction says. Either all removals commit or none do.
        /// </summary>
        public OperationResults DeleteEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities)
        {
            if (DisableDeleteOp)
                throw new Exception("Delete operation is disabled for the service!");

            MembershipPlusRepoBase repo=null;
            MemberCallbackRepoBase entityRepo=null;
            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                // The transaction here is unconditional, unlike in AddOrUpdateEntities.
                entityRepo.RDBContext.BeginRepoTransaction(cntx);

                foreach (MemberCallback entity in entities)
                    entityRepo.RepoRemove(cntx, entity);
                // Commits only after every RepoRemove has returned.
                entityRepo.RDBContext.CommitRepoAction(cntx);

                // The success path returns the operation messages the repository left on the
                // context.
                return cntx.OpResults;
            }
            catch (Exception e)
            {
                // Any failed removal rolls back the ones already made, and the context's operation
                // messages are still returned after HandleException.
                entityRepo.RDBContext.RollbackRepoAction(cntx);
                HandleException(e);
                return cntx.OpResults;
            }
            finally
            {
                repo.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Cached lookup of a page block, using the same read-check-fill pattern as GetSetInfo.
        /// </summary>
        public MemberCallbackPageBlock NextPageBlock(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr,
												MemberCallback prevlast)
        {
            // Direct data access bypasses both the cache and its locks.
            if (cntx.DirectDataAccess)
                return _NextPageBlock(cntx, set, qexpr, prevlast);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // The key is built before the try, so a null set throws straight to the caller. A null
            // qexpr contributes an empty string, and a null prevlast contributes the literal
            // "null", which keeps the start position apart from later positions.
            string key = Md5Key("NextPageBlock::" + cntx.CacheKey("MemberCallback") + "_" + set.CacheKey + "_"
                + (qexpr != null? qexpr.CacheKey: "")
                + "_"
                + (prevlast == null? "null": prevlast.CacheKey));

            // Same two-phase locking as GetSetInfo. Only a miss takes the write lock and reloads.
            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as MemberCallbackPageBlock;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as MemberCallbackPageBlock;
                    if (r == null)
                    {
                        lockForRead = false;

                        // A loader failure rethrows through the catch below, while cache or config
                        // failures go to HandleException.
                        r = _NextPageBlock(cntx, set, qexpr, prevlast);
                        
                        lockForRead = true;

                        // Lifetime in seconds, overridable through the MemberCallbackCacheTime
                        // setting, as in GetSetInfo.
                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        // The page block is stored whether or not it came back null from a handled
                        // failure.
                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Turns the query expression and set into a repository query token. It then asks for page
        /// blocks using the set's page size and page block size, passing prevlast through
        /// unchanged.
        /// </summary>
        private MemberCallbackPageBlock _NextPageBlock(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr,
												MemberCallback prevlast)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase setRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                setRepo = repo.CreateMemberCallbackRepo();
                setRepo.RDBContext.OpenRepoConnection(cntx, null);

                // GetRepoQuery combines the optional query expression with the set's settings into
                // the sort token used for paging.
                SortToken qtok = setRepo.GetRepoQuery(qexpr, set);

                return setRepo.RepoGetPageBlocks(cntx, set.PageSize_, qtok, prevlast, set.PageBlockSize);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                // Closes through the entity repository's DB context, the same object the
                // connection was opened on.
                setRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Cached lookup of one page of entities. Its key has the same shape as NextPageBlock's,
        /// but a different prefix keeps the two results in separate cache entries.
        /// </summary>
        public IEnumerable<MemberCallback> GetPageItems(CallContext cntx, MemberCallbackSet set,
                                            QueryExpresion qexpr, MemberCallback prevlast)
        {
            if (cntx.DirectDataAccess)
                return _GetPageItems(cntx, set, qexpr, prevlast);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // A null qexpr adds an empty segment, and a null prevlast adds "null", as in
            // NextPageBlock.
            string key = Md5Key("GetPageItems::" + cntx.CacheKey("MemberCallback") + "_" + set.CacheKey + "_"
                + (qexpr != null ? qexpr.CacheKey : "")
                + "_"
                + (prevlast == null ? "null" : prevlast.CacheKey));

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                // The cache entry is whatever enumerable the repository returned. Every hit hands
                // out that same object.
                var r = cache[key] as IEnumerable<MemberCallback>;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as IEnumerable<MemberCallback>;
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loader exceptions are rethrown as they are. Only lock, cache and config
                        // failures reach HandleException here.
                        r = _GetPageItems(cntx, set, qexpr, prevlast);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Builds the query token and fetches one page of the set's page size starting from
        /// prevlast.
        /// </summary>
        private IEnumerable<MemberCallback> _GetPageItems(CallContext cntx, MemberCallbackSet set,
                                            QueryExpresion qexpr, MemberCallback prevlast)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase setRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                setRepo = repo.CreateMemberCallbackRepo();
                setRepo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken qtok = setRepo.GetRepoQuery(qexpr, set);

                // Returns the repository's enumerable directly. The connection is closed in
                // finally before this method's caller uses the result.
                return setRepo.RepoGetPageItems(cntx, set.PageSize_, qtok, prevlast);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                setRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Cached count of entities matching the query. The count is stored as a boxed long.
        /// </summary>
        public long QueryEntityCount(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _QueryEntityCount(cntx, set, qexpr);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // The key uses the set and the optional query expression only, since no paging
            // position applies to a count.
            string key = Md5Key("QueryEntityCount::" + cntx.CacheKey("MemberCallback") + "_" + set.CacheKey + "_"
                + (qexpr != null ? qexpr.CacheKey : ""));

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                // A plain lookup without as, because a boxed long cannot be cast with as; the null
                // test then means a missing entry.
                var r = cache[key];
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key];
                    if (r == null)
                    {
                        lockForRead = false;

                        // Assigning the long result to an object variable boxes it, and that boxed
                        // value is what the cache stores.
                        r = _QueryEntityCount(cntx, set, qexpr);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                // Unboxes the cached or freshly loaded value. A stored value of any type other
                // than long would throw here and be handled in the catch below.
                return (long)r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                // A handled failure outside the loader returns 0.
                return 0;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Asks the repository to count the items selected by the query token built from qexpr and
        /// set.
        /// </summary>
        private long _QueryEntityCount(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase setRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                setRepo = repo.CreateMemberCallbackRepo();
                setRepo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken qtok = setRepo.GetRepoQuery(qexpr, set);

                return setRepo.RepoQueryItemCount(cntx, qtok);
            }
            catch (Exception e)
            {
                // A failure that HandleException does not rethrow returns -1. That value is then
                // boxed and cached by QueryEntityCount like any other count.
                HandleException(e); return -1;
            }
            finally
            {
                setRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }

            /// <summary>
            /// Cached query returning every matching entity, with no record limit.
            /// </summary>
            public IEnumerable<MemberCallback> QueryDatabase(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _QueryDatabase(cntx, set, qexpr);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // The key holds the set and the optional query expression. Calls with equal keys
            // within the cache lifetime get the same stored enumerable.
            string key = Md5Key("QueryDatabase::" + cntx.CacheKey("MemberCallback") + "_" + set.CacheKey + "_"
                + (qexpr != null ? qexpr.CacheKey : ""));

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as IEnumerable<MemberCallback>;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as IEnumerable<MemberCallback>;
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loads through _QueryDatabase, whose exceptions are rethrown as they are.
                        r = _QueryDatabase(cntx, set, qexpr);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Runs the query with a null limit, so the repository applies no record cap.
        /// </summary>
        private IEnumerable<MemberCallback> _QueryDatabase(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr)
        {

            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken qtok = entityRepo.GetRepoQuery(qexpr, set);

                // Null is the no-limit argument. _QueryDatabaseLimited passes a number in this
                // position instead.
                return entityRepo.RepoQueryAll(cntx, qtok, null);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                entityRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Cached query capped at maxRecords. The cap is part of the key, so different limits never
        /// share an entry.
        /// </summary>
        public IEnumerable<MemberCallback> QueryDatabaseLimited(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, int maxRecords)
        {
            if (cntx.DirectDataAccess)
                return _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);
            
            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // For example, maxRecords 50 appends "_max:50", keeping the result apart from the same
            // query with a cap of 100.
            string key = Md5Key("QueryDatabaseLimited::" + cntx.CacheKey("MemberCallback") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : "")
                + "_max:" + maxRecords);

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as IEnumerable<MemberCallback>;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as IEnumerable<MemberCallback>;
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loads through _QueryDatabaseLimited, whose exceptions are rethrown as
                        // they are.
                        r = _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Runs the same query token as _QueryDatabase but hands maxRecords to the repository as
        /// the limit.
        /// </summary>
        private IEnumerable<MemberCallback> _QueryDatabaseLimited(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, int maxRecords)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken qtok = entityRepo.GetRepoQuery(qexpr, set);

                return entityRepo.RepoQueryAll(cntx, qtok, maxRecords);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                entityRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }

			/// <summary>
			/// Cached count of entities matching both a constraint set and the optional query
			/// expression, stored as a boxed long like QueryEntityCount.
			/// </summary>
			public long ConstraintQueryEntityCount(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _ConstraintQueryEntityCount(cntx, set, constraints, qexpr);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // The constraint's cache key is joined directly to the query expression's key with no
            // separator between them.
            string key = Md5Key("ConstraintQueryEntityCount::" + cntx.CacheKey("MemberCallback") + "_" + set.CacheKey + "_" + constraints.CacheKey
                + (qexpr != null ? qexpr.CacheKey : ""));

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                // A plain object lookup, since the value is a boxed long.
                var r = cache[key];
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key];
                    if (r == null)
                    {
                        lockForRead = false;

                        // The loader's long result is boxed by the assignment and stored as it is.
                        r = _ConstraintQueryEntityCount(cntx, set, constraints, qexpr);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                // Unboxes the value, so the stored object has to be a boxed long.
                return (long)r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return 0;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Builds the query token and asks the repository to count entities that satisfy the
        /// constraints under it.
        /// </summary>
        private long _ConstraintQueryEntityCount(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken qtok = entityRepo.GetRepoQuery(qexpr, set);

                return entityRepo.RepoConstraintQueryCount(cntx, constraints,
                    qtok);
            }
            catch (Exception e)
            {
                // A failure that HandleException does not rethrow returns -1, which the caller
                // caches like any count.
                HandleException(e); return -1;
            }
            finally
            {
                entityRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Cached search that matches several constraint sets at once and returns one
        /// ConstraintsPtr per match as reported by the repository.
        /// </summary>
        public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints[] cnstSets, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _ConstraintsFindMatches(cntx, set, cnstSets, qexpr);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // _constraintSetsKey runs before the try, so a null cnstSets array or a null element
            // throws straight to the caller.
            string key = Md5Key("ConstraintsFindMatches::" + cntx.CacheKey("MemberCallback") + "_" + set.CacheKey + "_" + _constraintSetsKey(cnstSets)
                + (qexpr != null ? qexpr.CacheKey : ""));

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                // The result is looked up as a ConstraintsPtr array. An entry stored under this
                // key as any other type counts as a miss.
                var r = cache[key] as ConstraintsPtr[];
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as ConstraintsPtr[];
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loads through _ConstraintsFindMatches, whose exceptions are rethrown as
                        // they are.
                        r = _ConstraintsFindMatches(cntx, set, cnstSets, qexpr);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Concatenates each constraint set's cache key followed by ", ". For sets whose keys are
        /// "a" and "b", the result is "a, b, ", and an empty array gives an empty string.
        /// </summary>
        string _constraintSetsKey(MemberCallbackSetConstraints[] cnstSets)
        {
            string k = "";
            foreach (var cs in cnstSets)
                k += cs.CacheKey + ", ";
            return k;
        }
        /// <summary>
        /// Builds the query token and passes every constraint set to the repository in a single
        /// call.
        /// </summary>
        private ConstraintsPtr[] _ConstraintsFindMatches(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints[] cnstSets, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken qtok = entityRepo.GetRepoQuery(qexpr, set);

                return entityRepo.RepoConstraintsFindMatches(cntx, cnstSets, qtok);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                entityRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Cached query returning all entities that satisfy one constraint set and the optional
        /// query expression, with no record limit.
        /// </summary>
        public IEnumerable<MemberCallback> ConstraintQuery(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _ConstraintQuery(cntx, set, constraints, qexpr);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // Same key layout as ConstraintQueryEntityCount but with its own prefix, so counts and
            // results never collide.
            string key = Md5Key("ConstraintQuery::" + cntx.CacheKey("MemberCallback") + "_" + set.CacheKey + "_" + constraints.CacheKey
                + (qexpr != null ? qexpr.CacheKey : ""));

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as IEnumerable<MemberCallback>;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as IEnumerable<MemberCallback>;
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loads through _ConstraintQuery, whose exceptions are rethrown as they
                        // are.
                        r = _ConstraintQuery(cntx, set, constraints, qexpr);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Runs the constrained query with a null limit, so the repository returns every match.
        /// </summary>
        private IEnumerable<MemberCallback> _ConstraintQuery(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr)
        {

            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken qtok = entityRepo.GetRepoQuery(qexpr, set);

                // Null is the no-limit argument. The limited variant passes maxRecords in this
                // position.
                return entityRepo.RepoConstraintQueryAll(cntx, constraints, qtok, null);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                entityRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }
        /// <summary>
        /// Cached constrained query capped at maxRecords. The cap goes into the key, as in
        /// QueryDatabaseLimited.
        /// </summary>
        public IEnumerable<MemberCallback> ConstraintQueryLimited(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
        {
            if (cntx.DirectDataAccess)
                return _ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // The key joins the constraint and query-expression keys and ends with "_max:" plus
            // the cap.
            string key = Md5Key("ConstraintQueryLimited::" + cntx.CacheKey("MemberCallback") + "_" + set.CacheKey + "_" + constraints.CacheKey +
                (qexpr != null ? qexpr.CacheKey : "")
                + "_max:" + maxRecords);

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as IEnumerable<MemberCallback>;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as IEnumerable<MemberCallback>;
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loads through _ConstraintQueryLimited, whose exceptions are rethrown as
                        // they are.
                        r = _ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Same as _ConstraintQuery except that maxRecords is passed to the repository as the
        /// limit.
        /// </summary>
        private IEnumerable<MemberCallback> _ConstraintQueryLimited(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                SortToken qtok = entityRepo.GetRepoQuery(qexpr, set);

                return entityRepo.RepoConstraintQueryAll(cntx, constraints, qtok, maxRecords);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                entityRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }


        /// <summary>
        /// Cached lookup of the UserAppMember that a MemberCallback refers to, keyed by the
        /// entity's own cache key.
        /// </summary>
        public UserAppMember MaterializeUserAppMemberRef(CallContext cntx, MemberCallback entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeUserAppMemberRef(cntx, entity);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // entity.CacheKey is read before the try, so a null entity throws straight to the
            // caller.
            string key = Md5Key("MaterializeUserAppMemberRef::" + cntx.CacheKey("MemberCallback") + "_" + entity.CacheKey);

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as UserAppMember;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as UserAppMember;
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loads through _MaterializeUserAppMemberRef, whose exceptions are
                        // rethrown as they are.
                        r = _MaterializeUserAppMemberRef(cntx, entity);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        CacheItem item = new CacheItem(key);
                        item.Value = r;

                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                        policy.Priority = CacheItemPriority.Default;

                        cache.Add(item, policy);
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Loads the referenced UserAppMember through the repository's LoadUpperUserAppMemberRef
        /// and returns it as is.
        /// </summary>
        private UserAppMember _MaterializeUserAppMemberRef(CallContext cntx, MemberCallback entity)
        {

            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                return entityRepo.LoadUpperUserAppMemberRef(cntx, entity);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                entityRepo.RDBContext.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Cached lookup of a single entity by its four key parts. Unlike the query methods, it
        /// stores only results that were found.
        /// </summary>
        public MemberCallback LoadEntityByKey(CallContext cntx,string _ChannelID, string _HubID, string _ApplicationID, string _UserID)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityByKey(cntx, _ChannelID, _HubID, _ApplicationID, _UserID);

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // The four key parts are joined with "_" after the context key. A null part
            // concatenates as an empty string.
            string key = Md5Key("LoadEntityByKey::" + cntx.CacheKey("MemberCallback") + "_" + _ChannelID + "_" + _HubID + "_" + _ApplicationID + "_" + _UserID);

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as MemberCallback;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as MemberCallback;
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loads through _LoadEntityByKey, whose exceptions are rethrown as they
                        // are.
                        r = _LoadEntityByKey(cntx, _ChannelID, _HubID, _ApplicationID, _UserID);

                        lockForRead = true;

                        int t = 10;

                        if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        // A null result is not cached, so a key that matches nothing is looked up
                        // in the database again on every call.
                        if (r != null)
                        {
                            CacheItem item = new CacheItem(key);
                            item.Value = r;

                            CacheItemPolicy policy = new CacheItemPolicy();
                            policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                            policy.Priority = CacheItemPriority.Default;

                            cache.Add(item, policy);
                        }
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Looks the entity up through RepoLookupByKey and closes the connection through the
        /// repository family afterwards.
        /// </summary>
        private MemberCallback _LoadEntityByKey(CallContext cntx,string _ChannelID, string _HubID, string _ApplicationID, string _UserID)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                MemberCallback e = entityRepo.RepoLookupByKey(cntx,_ChannelID, _HubID, _ApplicationID, _UserID);

                return e;
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                repo.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Load an entity graph from the database, leaving out the excluded sets
        /// and drilling further into the specified set relations.
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="excludedSets"></param>
        /// <param name="futherDrillSets"></param>
        /// <returns></returns>
			public MemberCallback LoadEntityGraphRecurs(CallContext cntx,
            string _ChannelID, string _HubID, string _ApplicationID, string _UserID,
            EntitySetType[]	excludedSets,
			EntitySetRelation[] futherDrillSets)
        {
            // Cached load of an entity graph. The excluded sets and drill-down relations are
            // folded into a descriptor string that becomes part of the key. Direct data access
            // skips all of this and loads at once.
            if (cntx.DirectDataAccess)
                return _LoadEntityGraphRecurs(cntx, _ChannelID, _HubID, _ApplicationID, _UserID, excludedSets, futherDrillSets);

            // Each excluded set type adds "::" and its name, while a null array adds "::ALL". An
            // empty array adds nothing, so null and empty produce different keys.
            string excs = "";
            if (excludedSets != null)
            { foreach (var es in excludedSets) excs += ("::" + es.ToString()); }
            else
                excs += "::ALL";

            // The literal "::futher" separates the excluded sets from the drill-down part of the
            // descriptor.
            excs += "::futher";
            // Each relation adds its set type, then ">>" followed by its related set types, or
            // ">>ALL" when RelatedSets is null. A null relation array adds "::NONE", so with both
            // arguments null the descriptor is "::ALL::futher::NONE".
            if (futherDrillSets != null)
            foreach (EntitySetRelation sr in futherDrillSets)
            {
                excs += "::" + sr.SetType.ToString();
                if (sr.RelatedSets != null)
                {
                    excs += ">>";
                    foreach (EntitySetType est in sr.RelatedSets) excs += ("::" + est.ToString());
                }
                else
                    excs += ">>ALL";
            }
            else
                excs += "::NONE";

            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // The descriptor is appended right after the user id part with no extra separator. The
            // leading "::" of each piece keeps the parts apart.
            string key = Md5Key("LoadEntityGraphRecurs::" + cntx.CacheKey("MemberCallback") + "_" + _ChannelID + "_" + _HubID + "_" + _ApplicationID + "_" + _UserID + excs);

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as MemberCallback;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as MemberCallback;
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loads through _LoadEntityGraphRecurs, whose exceptions are rethrown as
                        // they are.
                        r = _LoadEntityGraphRecurs(cntx, _ChannelID, _HubID, _ApplicationID, _UserID, excludedSets, futherDrillSets);

                        lockForRead = true;

                        int t = 10;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        // Only a loaded graph is cached. A null result is fetched again on the
                        // next call.
                        if (r != null)
                        {
                            CacheItem item = new CacheItem(key);
                            item.Value = r;

                            CacheItemPolicy policy = new CacheItemPolicy();
                            policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                            policy.Priority = CacheItemPriority.Default;

                            cache.Add(item, policy);
                        }
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Passes the key parts and both set arguments unchanged to the repository's recursive
        /// graph loader. The connection is closed through the repository family afterwards.
        /// </summary>
        private MemberCallback _LoadEntityGraphRecurs(CallContext cntx,
            string _ChannelID, string _HubID, string _ApplicationID, string _UserID,
            EntitySetType[]	excludedSets,
            EntitySetRelation[] futherDrillSets)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                MemberCallback e = entityRepo.RepoLoadEntityGraphRecurs(cntx,
                    _ChannelID, _HubID, _ApplicationID, _UserID,
                    excludedSets,
                    futherDrillSets);

                return e;
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                repo.CloseRepoConnection(cntx);
            }
        }
			/// <summary>
			/// Cached lookup returning a list of entities for the four key parts. A non-null list
			/// is cached even when it is empty, and a null result is fetched again next time.
			/// </summary>
			public List<MemberCallback> LoadEntityByNature(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityByNature(cntx, _ChannelID, _HubID, _ApplicationID, _UserID);
            
            bool isReadLock = false;
            bool isCacheLocked = false;
            bool lockForRead = true;

            // Same key parts as LoadEntityByKey, but a different prefix keeps the single entity
            // and the list in separate entries.
            string key = Md5Key("LoadEntityByNature::" + cntx.CacheKey("MemberCallback") + "_" + _ChannelID + "_" + _HubID + "_" + _ApplicationID + "_" + _UserID);

            try
            {
                _lock.EnterReadLock();
                isReadLock = true;
                var r = cache[key] as List<MemberCallback>;
                _lock.ExitReadLock();
                isReadLock = false;

                if (r == null)
                {
                    _lock.EnterWriteLock();
                    isCacheLocked = true;
                    r = cache[key] as List<MemberCallback>;
                    if (r == null)
                    {
                        lockForRead = false;

                        // Loads through _LoadEntityByNature, whose exceptions are rethrown as they
                        // are.
                        r = _LoadEntityByNature(cntx, _ChannelID, _HubID, _ApplicationID, _UserID);

                        lockForRead = true;

                        int t = 10;

                        if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]))
                            t = int.Parse(ConfigurationManager.AppSettings["MemberCallbackCacheTime"]);

                        if (r != null)
                        {
                            CacheItem item = new CacheItem(key);
                            item.Value = r;

                            CacheItemPolicy policy = new CacheItemPolicy();
                            policy.AbsoluteExpiration = DateTime.Now.AddSeconds(t);
                            policy.Priority = CacheItemPriority.Default;

                            cache.Add(item, policy);
                        }
                    }
                    _lock.ExitWriteLock();
                    isCacheLocked = false;
                }

                return r;
            }
            catch (Exception e)
            {
                if (!lockForRead)
                    throw;
                HandleException(e);
                return null;
            }
            finally
            {
                if (isReadLock)
                    _lock.ExitReadLock();
                else if (isCacheLocked)
                    _lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Asks the repository's RepoLookupByNature for the matching list and returns it as is.
        /// </summary>
        private List<MemberCallback> _LoadEntityByNature(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID)
        {
            MembershipPlusRepoBase repo = null;
            MemberCallbackRepoBase entityRepo = null;

            try
            {
                repo = datastore;
                cntx.CurrentDBContext = repo;
                RepoLoader.SetupRepoDatabase(cntx, repo);

                entityRepo = repo.CreateMemberCallbackRepo();
                entityRepo.RDBContext.OpenRepoConnection(cntx, null);

                List<MemberCallback> e = entityRepo.RepoLookupByNature(cntx, _ChannelID, _HubID, _ApplicationID, _UserID);

                return e;
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
            finally
            {
                repo.CloseRepoConnection(cntx);
            }
        }


        /// <summary>
        /// Called when a list of sorters are specified to assess what are
        /// the available sorters for the next " Order By" clause
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="sorters"></param>
        /// <returns></returns>
        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
        {
            // Uses no cache or repository connection. The answer comes from the static
            // NextSorters, given the sorters chosen so far.
            try
            {
                // Sets the accept-language that LexicContext uses to the caller's value before the
                // options are built.
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;

                return MemberCallbackRepoBase.NextSorters(sorters);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
        }

        /// <summary>
        /// Called when a filter expression is specified and query expression built-up
        /// to assess what are the next available members (propertyName, constant, methodCall)
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="qexpr"></param>
        /// <param name="tkstr"></param>
        /// <returns></returns>
        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, String tkstr)
        {
            // Like GetNextSorterOps, this calls no cache or repository. It sets the caller's
            // language and asks the static NextFilters for the options that may follow the partial
            // expression and token text.
            try
            {
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
                return MemberCallbackRepoBase.NextFilters(qexpr, tkstr);
            }
            catch (Exception e)
            {
                HandleException(e); return null;
            }
        }

    }
}
