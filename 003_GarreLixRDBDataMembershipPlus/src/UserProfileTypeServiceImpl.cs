using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Configuration;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;

using GarreLix.RDB.Data;

using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Abstract base for the UserProfileType service; a subclass supplies HandleException. Deriving
    /// from MarshalByRefObject lets callers in another application domain use an instance by
    /// reference rather than receiving a copy. The cache, its lock and the update-manager table are
    /// static, so every instance shares them.
    /// </summary>
    public abstract class UserProfileTypeServiceImpl : MarshalByRefObject
    {
        /// <summary>
        /// Receives every exception caught in this class. Callers do not rethrow after it returns,
        /// so whether an error reaches the client depends on the subclass's implementation.
        /// </summary>
        internal abstract void HandleException(Exception e);

        #region property StorageDataProvider

        /// <summary>
        /// Per-instance repository family; when it is null, the shared family is used instead.
        /// </summary>
        MembershipPlusRepoBase cd;

        /// <summary>
        /// Setting this sends all later operations on this instance to the given repository family.
        /// Setting it to null falls back to the shared family.
        /// </summary>
        public MembershipPlusRepoBase InstanceRepoFamily
        {
            get { return this.cd; }
            set { cd = value; }
        }

        /// <summary>
        /// Resolves the repository family each operation uses. The instance's own family wins when
        /// set; otherwise the static MembershipPlusServiceImpl.RepoFamily is returned.
        /// </summary>
        internal MembershipPlusRepoBase datastore
        {
            get 
            { 
                if (this.InstanceRepoFamily == null)
                    lock (this)
                    {
                        return MembershipPlusServiceImpl.RepoFamily;
                    }
                else
                    return this.InstanceRepoFamily; 
            }
        }
        #endregion

        #region Cache helpers

        /// <summary>
        /// Condenses a key string of any length into a fixed cache key. MD5 yields 16 bytes and
        /// each byte is written as two lowercase hex digits, so the result is always 32 characters
        /// long.
        /// </summary>
        static string Md5Key(string s)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // UTF-8 encoding gives a stable byte form for keys that contain non-ASCII text, such
            // as filter strings.
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(s);
            byte[] hash = md5.ComputeHash(inputBytes);
            string hashKey = "";

            // The "x2" format pads each byte to two digits, so a byte of 10 becomes "0a" rather
            // than "a", keeping the length fixed.
            foreach (byte b in hash)
                hashKey += b.ToString("x2");

            return hashKey;
        }

        #endregion

        #region Methods for CQuery property

        /// <summary>
        /// Describes the entity set: the sorters that can be offered and the number of entities,
        /// restricted by the filter when one is given. The result is cached under a key built from
        /// the context and the filter.
        /// </summary>
        public UserProfileTypeSet GetSetInfo(CallContext cntx, string filter)
        {
            if (cntx.DirectDataAccess)
                return _GetSetInfo(cntx, filter);

            // These flags record which lock is currently held, so the finally block releases
            // exactly that lock if an exception is thrown between an enter and its matching exit.
            bool isLocked = false, isLockedForWrite = false;
            // This flag is false only while the loader runs. An exception thrown by the loader is
            // rethrown to the caller; any other exception, such as a bad cache-time setting, goes
            // to HandleException and null is returned.
            bool isRetId = true;
            // A null filter concatenates as an empty string, so it yields the same key text as an
            // empty filter.
            string md5key = Md5Key("GetSetInfo::" + cntx.CacheKey("UserProfileType") + "_" + filter);
            try
            {
                // The read lock is held only for the lookup, so concurrent cache hits do not block
                // one another.
                _lock.EnterReadLock(); isLocked = true;
                UserProfileTypeSet ret = cache[md5key] as UserProfileTypeSet;
                _lock.ExitReadLock(); isLocked = false;
                // On a miss, the read lock is released and the write lock taken. The second lookup
                // catches an entry filled by another thread in the gap, so only one thread per
                // miss runs the loader while the write lock is held.
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = cache[md5key] as UserProfileTypeSet;
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _GetSetInfo(cntx, filter);
                        isRetId = true;
                        // The cache lifetime defaults to 10 seconds and is overridden by the
                        // UserProfileTypeCacheTime app setting. That setting is read through
                        // int.Parse, so a non-numeric value throws here; because isRetId is
                        // already true again at this point, that exception is handled and null is
                        // returned.
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        CacheItem ci = new CacheItem(md5key);
                        ci.Value = ret;
                        CacheItemPolicy cip = new CacheItemPolicy();
                        // Absolute expiration removes the entry a fixed time after insertion,
                        // however often it is read. With the default of 10, a result cached at
                        // 12:00:00 is reloaded on the first miss after 12:00:10.
                        cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                        cip.Priority = CacheItemPriority.Default;
                        cache.Add(ci, cip);
                    }
                     // The flag is cleared right after the exit, so the finally block does not
                     // release the write lock a second time.
                     _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    return null;
                }
                else
                    throw;
            }
            finally
            {
                // Releases only the lock still marked as held. At most one flag is true at any
                // moment, so the else branch is enough.
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Builds the set description uncached: it opens a connection, optionally applies the
        /// filter to the first sort option, counts matching entities and lists every sort option as
        /// a sorter token.
        /// </summary>
        private UserProfileTypeSet _GetSetInfo(CallContext cntx, string filter)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;

            try
            {
                _store = this.datastore;
                // The chosen store is recorded on the context before database setup and repository
                // creation, both of which receive the context.
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();


                _store.OpenRepoConnection(cntx, null);
                UserProfileTypeSet typeInfo = new UserProfileTypeSet();
                typeInfo.Sorters = new List<QToken>();
                // The first available sort option is the one that carries the filter and is used
                // for the count query.
                List<SortToken> tkOptions = UserProfileTypeRepoBase.GetSortOptions(false);
                // When there are no sort options, no filter is applied and no count is taken, so
                // EntityCount keeps its default value.
                SortToken sortTk = tkOptions.Count > 0 ? tkOptions[0] : null;
                if (sortTk != null)
                {
                    // The filter is parsed into a fresh UserProfileTypeFilter root. The parse is
                    // accepted only when ParseBlock returns that same root; any other node throws,
                    // which the catch below turns into a HandleException call and a null result.
                    if (filter != null)
                    {
                        IExpressionNode root = new UserProfileTypeFilter();
                        IExpressionNode leaf = sortTk.Provider.ParseBlock(root, filter);
                        if (!ReferenceEquals(leaf, root))
                            throw new Exception("filter expression error");
                        (sortTk.Provider as UserProfileTypeRepoBase.QueryProvider).InitQuery(root);
                        typeInfo.SetFilter = filter;
                    }
                    // The count is taken with the same sort token that was just set up, so it
                    // reflects the filter when one was given.
                    typeInfo.EntityCount = _dataStore.RepoQueryItemCount(cntx, sortTk);
                }
                QToken tk;
                // Every sort option becomes a sorter token, whether or not a filter was applied.
                foreach (SortToken t in tkOptions)
                {
                    tk = new QToken();
                    tk.TkName = t.Name;
                    tk.DisplayAs = t.DisplayLabel;
                    tk.IsEntityAccess = t.IsEntityAccess;
                    typeInfo.Sorters.Add(tk);
                }
                return typeInfo;
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                // The connection opened above is closed on both success and failure.
                _store.CloseRepoConnection(cntx);
            }
        }

        #endregion

        #region Queued add-or-update helper class

        /// <summary>
        /// Per-caller write queue. EnqueueUpdates merges incoming entities with those already
        /// queued and starts or wakes a background task, which writes the whole queue through
        /// AddOrUpdateEntities about every ten seconds. The task unregisters the manager from the
        /// service once the queue stays empty.
        /// </summary>
        internal class UpdateManager
        {
            /// <summary>
            /// The context captured when the manager is created. It is used for every flush and as
            /// the CallerID key when the manager removes itself from the table.
            /// </summary>
            CallContext ce;
            public CallContext CContext 
            {
                get { return ce; }
                set { ce= value; }
            }
            /// <summary>
            /// Guards the queue. Enqueueing, flushing and the emptiness checks all lock this
            /// object.
            /// </summary>
            object SyncRoot = new object();
            UserProfileTypeServiceImpl svc = null;
            /// <summary>
            /// Starts unsignaled. EnqueueUpdates waits on it, and it is set when a new task begins
            /// or when an already running task is nudged, so the enqueuer returns only after the
            /// flush task has been started or signaled.
            /// </summary>
            System.Threading.ManualResetEventSlim evt = new System.Threading.ManualResetEventSlim(false);
            /// <summary>
            /// Created lazily on first access through the updates property.
            /// </summary>
            List<UserProfileType> _updates = null;
            /// <summary>
            /// Set and cleared by the task itself at its start and end, and read by
            /// TryActivateUpdateThread to decide whether a new task is needed.
            /// </summary>
            bool IsUpdateThreadRunning = false;
            System.Threading.Tasks.Task _updateTask = null;

            public UpdateManager(UserProfileTypeServiceImpl svc)
            {
                this.svc = svc;
            }

            /// <summary>
            /// Reads the queue length under SyncRoot, so the answer is consistent with a flush or
            /// enqueue happening on another thread.
            /// </summary>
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

            /// <summary>
            /// Lazily creates the queue, so it is never null when read.
            /// </summary>
            List<UserProfileType> updates
            {
                get
                {
                    if (_updates == null)
                        _updates = new List<UserProfileType>();
                    return _updates;
                }
            }

            /// <summary>
            /// Adds entities to the queue, merging each one with a queued entry for the same
            /// entity, then makes sure a flush task is running and blocks until it has been started
            /// or signaled.
            /// </summary>
            public void EnqueueUpdates(UserProfileType[] entities)
            {
                lock (SyncRoot)
                {
                    // A null or empty array returns at once, without resetting the event or
                    // touching the task.
                    if (entities == null || entities.Length == 0)
                        return;
                    // The event is reset before the task is activated, so the Wait below waits for
                    // this round's signal rather than an earlier one.
                    evt.Reset();
                    List<UserProfileType> ins = new List<UserProfileType>(entities);
                    int i, j, num;
                    // For each queued entry, the first incoming entity that IsEntityTheSame
                    // matches is merged with it through MergeChanges, takes its place in the queue
                    // and is removed from the incoming list. For example, with queue [A1, B1] and
                    // incoming [B2, C1], B1 and B2 are merged, the queue becomes [A1, B2] and only
                    // C1 remains to append. Because of the break, two incoming copies of B would
                    // leave the second one to be appended as a separate entry.
                    for (i = 0; i < updates.Count ; i++)
                    {
                        // The inner bound is re-read for each queued entry because RemoveAt
                        // shrinks the incoming list.
                        num = ins.Count;
                        for (j = 0; j < num; j++)
                        {
                            if (updates[i].IsEntityTheSame(ins[j]))
                            {
                                UserProfileType.MergeChanges(updates[i], ins[j]);
                                updates[i] = ins[j];
                                ins.RemoveAt(j); break;
                            }
                        }
                    }
                    // Incoming entities that matched nothing are appended in their original order.
                    foreach (UserProfileType t in ins)
                        updates.Add(t);
                    TryActivateUpdateThread();
                    // The wait happens while SyncRoot is held. A new task sets the event before it
                    // first takes SyncRoot, and a running task is signaled by
                    // TryActivateUpdateThread itself, so either way the wait ends without needing
                    // the lock.
                    evt.Wait();
                }
            }

            /// <summary>
            /// Starts a new flush task when none has run yet, or when the last one is no longer in
            /// the Running state. Otherwise it signals the event directly, so the waiting enqueuer
            /// returns and the running task picks up the new entries on its next pass.
            /// </summary>
            void TryActivateUpdateThread()
            {
                if (!IsUpdateThreadRunning ||
                    (_updateTask != null && _updateTask.Status != System.Threading.Tasks.TaskStatus.Running))
                {
                    _updateTask = new System.Threading.Tasks.Task(UpdateThread);
                    _updateTask.Start(); 
                }
                else
                    evt.Set();            
            }

            /// <summary>
            /// Body of the flush task. Each pass sleeps, writes the whole queue, sleeps again, and
            /// exits only when the queue is empty and the service agrees to remove this manager.
            /// </summary>
            void UpdateThread()
            {
                IsUpdateThreadRunning = true;
                // Signaling here, before any SyncRoot lock is taken, releases the enqueuer that is
                // blocked while holding SyncRoot.
                evt.Set();
                for (; ; ) // deamon thead goes forever, actually just flush and terminate
                {
                    // The first pause lets further enqueues merge into the same batch before it is
                    // written.
                    System.Threading.Thread.Sleep(5000); //to make room for input from further update requests \ flush out at preset time
                    lock (SyncRoot)
                    {
                        try
                        {
                            // The batch is written with a new, empty set and the context captured
                            // at creation, not the context of the most recent enqueue.
                            svc.AddOrUpdateEntities(this.CContext, new UserProfileTypeSet(), updates.ToArray());
                            // The queue is cleared only after a successful write, so entities in
                            // a failed batch are written again on the next pass.
                            updates.Clear();
                        }
                        catch
                        {
                            // in unlikely cases if the service does fail
                        }
                    }
                    // The second pause gives callers a window to enqueue more work before the task
                    // decides whether to exit.
                    System.Threading.Thread.Sleep(5000); //make room for input from further update requests
                    bool done;
                    lock (SyncRoot)
                    {
                        // The emptiness check is made under SyncRoot so it does not race with an
                        // enqueue.
                        done = (updates.Count == 0);
                    }

                    // RemoveUpdateManager re-checks emptiness under the service's write lock and
                    // removes the table entry only if the queue is still empty. If it returns
                    // false, the loop runs another pass.
                    if (done)
                        done = svc.RemoveUpdateManager(this.CContext.CallerID);

                    if (done)
                    {
                        break;
                    }
                }
                // Clearing the flag lets the next TryActivateUpdateThread start a fresh task.
                IsUpdateThreadRunning = false;
            }


        }

        #endregion

        #region Methods for queued and direct add-or-update

        /// <summary>
        /// Maps each CallerID to its update manager. It is static, so all service instances share
        /// it, and it is read and changed only under the write lock of _lock.
        /// </summary>
        static Dictionary<string, UpdateManager> UpdateManagerTable = new Dictionary<string, UpdateManager>();

        /// <summary>
        /// Unregisters a caller's manager only when its queue is empty. It returns true when the
        /// manager is absent or was removed, and false when work is still queued.
        /// </summary>
        internal bool RemoveUpdateManager(string ManagerId)
        {
            bool empt = true;
            _lock.EnterWriteLock();            
            UpdateManager man = null;
            if (UpdateManagerTable.TryGetValue(ManagerId, out man))
            {
                // IsQueueEmpty takes the manager's SyncRoot while _lock is held; the flush task
                // calls this method without holding SyncRoot, so the two locks are taken in this
                // order.
                empt = man.IsQueueEmpty;
                if (empt)
                    UpdateManagerTable.Remove(ManagerId);
            }
            _lock.ExitWriteLock();                   
            return empt;
        }

        /// <summary>
        /// Queues entities for a later write by the caller's update manager instead of writing them
        /// now. The disable setting is read from configuration on every call here, unlike the
        /// cached DisableAddOrUpdateOp property.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities)
        {
            //connection pooling lowers cost of resources, but op maybe forbidden or lead to resource leakage at some time
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"]) &&
                ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true")
                throw new Exception("Add or update is disabled for the service!");

            // The write lock stays held through EnqueueUpdates, including its wait for the flush
            // task, so enqueues from all callers run one at a time and cache readers wait until
            // they finish.
            _lock.EnterWriteLock();
            try
            {
            UpdateManager man = null;
            // The first call for a CallerID creates that caller's manager and stores the context
            // of that call. Later calls reuse the manager, and their context is not stored.
            if (!UpdateManagerTable.TryGetValue(cntx.CallerID, out man))
            {
                man = new UpdateManager(this);
                man.CContext = cntx;
                UpdateManagerTable.Add(cntx.CallerID, man);
            }
            man.EnqueueUpdates(entities);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The setting is read once per instance and then kept, so a configuration change after the
        /// first read is not seen by this instance.
        /// </summary>
        bool? _disableAddOrUpdateOp = null;
        bool DisableAddOrUpdateOp
        {
            get
            {
                if (!_disableAddOrUpdateOp.HasValue)
                {
                    _disableAddOrUpdateOp = !String.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"]) &&
                    ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true";
                }
                return _disableAddOrUpdateOp.Value;
            }
        }

        /// <summary>
        /// Writes the given entities in one pass, optionally inside a transaction. It returns the
        /// changed entities and the ones the repository reported as conflicts, or null after
        /// HandleException on failure.
        /// </summary>
        public ChangeOpResults<UserProfileTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities)
        {
            if (DisableAddOrUpdateOp)
                throw new Exception("Add or update is disabled for the service!");

            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;

            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                // A transaction is opened only when the context requests one. The commit and the
                // rollback below test the same flag.
                if (cntx.UpdateTransaction)
                    _dataStore.RDBContext.BeginRepoTransaction(cntx);

                List<UserProfileTypeUpdateResult> ret = new List<UserProfileTypeUpdateResult>();
                List<UserProfileTypeUpdateResult> conflicts = new List<UserProfileTypeUpdateResult>();
                // A null entities array throws here and goes through the catch, which rolls back
                // when a transaction was requested and returns null.
                foreach (UserProfileType e in entities)
                {
                    UserProfileTypeUpdateResult r = _dataStore.RepoAddOrUpdate(cntx, e);
                    // Each result lands in exactly one list: conflicts when the repository set
                    // ConflictItem, otherwise the changed list.
                    if (r.ConflictItem != null)
                        conflicts.Add(r);                        
                    else
                        ret.Add(r);
                }                    

                if (cntx.UpdateTransaction)
                    _dataStore.RDBContext.CommitRepoAction(cntx);

                // OpMsgs carries whatever messages the repository calls left on the context.
                return new ChangeOpResults<UserProfileTypeUpdateResult>
                { 
                    OpMsgs = cntx.OpResults, 
                    ChangedEntities = ret.ToArray(), 
                    ConflictEntities = conflicts.ToArray() 
                };
            }
            catch (Exception _ex)
            {
                // Rolls back only under the same flag that started the transaction, so no rollback
                // is attempted on a connection that never began one.
                if (cntx.UpdateTransaction)
                    _dataStore.RDBContext.RollbackRepoAction(cntx);
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                _store.CloseRepoConnection(cntx);
            }
        }

        #endregion

        #region Methods for Delete entities

        /// <summary>
        /// Read once from configuration and cached per instance, like the add-or-update switch.
        /// </summary>
        bool? _disableDeleteOp = null;
        bool DisableDeleteOp
        {
            get
            {
                if (!_disableDeleteOp.HasValue)
                {
                    _disableDeleteOp = !String.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableDeleteOp"]) &&
                    ConfigurationManager.AppSettings["DisableDeleteOp"] == "true";
                }
                return _disableDeleteOp.Value;
            }
        }

        /// <summary>
        /// Removes the given entities inside a single transaction, so either all removals commit or
        /// the rollback undoes them.
        /// </summary>
        public OperationResults DeleteEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities)
        {
            if (DisableDeleteOp)
                throw new Exception("Delete operation is disabled for the service!");

            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;

            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                // Unlike AddOrUpdateEntities, deletion always uses a transaction, whatever the
                // context requests.
                _dataStore.RDBContext.BeginRepoTransaction(cntx);

                foreach (UserProfileType e in entities)
                    _dataStore.RepoRemove(cntx, e);

                _dataStore.RDBContext.CommitRepoAction(cntx);

                // Both success and failure return the context's operation results, so callers
                // learn the outcome from their messages.
                return cntx.OpResults;
            }
            catch (Exception _ex)
            {
                _dataStore.RDBContext.RollbackRepoAction(cntx);
                this.HandleException(_ex);
                return cntx.OpResults;
            }
            finally
            {
                _store.CloseRepoConnection(cntx);
            }
        }

        #endregion

        #region Methods for MaterializePageItems aggregate

        /// <summary>
        /// Returns the page block that follows prevlast for the given set and query. The result is
        /// cached under a key covering the set, the query and the previous last item.
        /// </summary>
        public UserProfileTypePageBlock NextPageBlock(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast)
        {
            if (cntx.DirectDataAccess)
                return _NextPageBlock(cntx, set, qexpr, prevlast);

            bool isLocked = false, isLockedForWrite = false;
            bool isRetId = true;
            // A null query contributes an empty segment and a null prevlast contributes the
            // literal "null", so the first page block and later ones get different keys.
            string md5key = Md5Key("NextPageBlock::" + cntx.CacheKey("UserProfileType") + "_" + set.CacheKey + "_" + (qexpr==null ? "" : qexpr.CacheKey) + "_" + (prevlast==null ? "null" : prevlast.CacheKey));
            try
            {
                _lock.EnterReadLock(); isLocked = true;
                UserProfileTypePageBlock ret = cache[md5key] as UserProfileTypePageBlock;
                _lock.ExitReadLock(); isLocked = false;
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = cache[md5key] as UserProfileTypePageBlock;
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _NextPageBlock(cntx, set, qexpr, prevlast);
                        isRetId = true;
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        CacheItem ci = new CacheItem(md5key);
                        ci.Value = ret;
                        CacheItemPolicy cip = new CacheItemPolicy();
                        cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                        cip.Priority = CacheItemPriority.Default;
                        cache.Add(ci, cip);
                    }
                    _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    return null;
                }
                else
                    throw;
            }
            finally
            {
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Turns the query expression and the set into a sort token, then asks the repository for
        /// page blocks. The page size and block size come from the set, and prevlast is passed as
        /// the point to continue after.
        /// </summary>
        private UserProfileTypePageBlock _NextPageBlock(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;
            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                //produce query expression
                SortToken qt = _dataStore.GetRepoQuery(qexpr, set);

                // PageSize_ and PageBlockSize are read from the set as given; this method does not
                // validate them.
                return _dataStore.RepoGetPageBlocks(cntx, set.PageSize_, qt, prevlast, set.PageBlockSize);
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                _dataStore.RDBContext.CloseRepoConnection(cntx);
            }
        }

        #endregion

        #region Methods for MaterializePageItems array result & navigation

        /// <summary>
        /// Returns one page of entities after prevlast for the given set and query, cached like the
        /// other reads.
        /// </summary>
        public IEnumerable<UserProfileType> GetPageItems(CallContext cntx, UserProfileTypeSet set, 
            QueryExpresion qexpr, UserProfileType prevlast)
        {
            if (cntx.DirectDataAccess)
                return _GetPageItems(cntx, set, qexpr, prevlast);

            bool isLocked = false, isLockedForWrite = false;
            bool isRetId = true;
            // The key matches NextPageBlock's layout but starts with a different method prefix, so
            // page items and page blocks for the same arguments are cached separately.
            string md5key = Md5Key("GetPageItems::" + cntx.CacheKey("UserProfileType") + "_" + set.CacheKey + "_" + (qexpr==null ? "" : qexpr.CacheKey) + "_" + (prevlast==null ? "null" : prevlast.CacheKey));
            try
            {
                _lock.EnterReadLock(); isLocked = true;
                IEnumerable<UserProfileType> ret = cache[md5key] as IEnumerable<UserProfileType>;
                _lock.ExitReadLock(); isLocked = false;
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = cache[md5key] as IEnumerable<UserProfileType>;
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _GetPageItems(cntx, set, qexpr, prevlast);
                        isRetId = true;
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        CacheItem ci = new CacheItem(md5key);
                        ci.Value = ret;
                        CacheItemPolicy cip = new CacheItemPolicy();
                        cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                        cip.Priority = CacheItemPriority.Default;
                        cache.Add(ci, cip);
                    }
                    _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    return null;
                }
                else
                    throw;
            }
            finally
            {
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Loads one page uncached, using the sort token built from the query and set, with
        /// prevlast as the point to continue after.
        /// </summary>
        private IEnumerable<UserProfileType> _GetPageItems(CallContext cntx, UserProfileTypeSet set, 
            QueryExpresion qexpr, UserProfileType prevlast)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;
            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                //produce query expression
                SortToken qt = _dataStore.GetRepoQuery(qexpr, set);

                return _dataStore.RepoGetPageItems(cntx, set.PageSize_, qt, prevlast);
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                _dataStore.RDBContext.CloseRepoConnection(cntx);
            }
        }

        #endregion

        #region Methods for QueryEntityCount action

        /// <summary>
        /// Counts the entities matching the query. The count is cached as a boxed long.
        /// </summary>
        public long QueryEntityCount(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _QueryEntityCount(cntx, set, qexpr);

            bool isLocked = false, isLockedForWrite = false;
            bool isRetId = true;
            string md5key = Md5Key("QueryEntityCount::" + cntx.CacheKey("UserProfileType") + "_" + set.CacheKey + "_" + (qexpr==null ? "" : qexpr.CacheKey));
            try
            {
                _lock.EnterReadLock(); isLocked = true;
                // The value is kept as object because a long cannot hold null; null here means a
                // cache miss.
                object ret = (object)cache[md5key];
                _lock.ExitReadLock(); isLocked = false;
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = (object)cache[md5key];
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _QueryEntityCount(cntx, set, qexpr);
                        isRetId = true;
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        CacheItem ci = new CacheItem(md5key);
                        ci.Value = ret;
                        CacheItemPolicy cip = new CacheItemPolicy();
                        cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                        cip.Priority = CacheItemPriority.Default;
                        cache.Add(ci, cip);
                    }
                    _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                // Unboxing assumes the cached value is a long, which is what the loader stores.
                return (long)ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    // A handled error outside the loader returns 0, whereas the loader's own
                    // failure returns -1.
                    return 0;
                }
                else
                    throw;
            }
            finally
            {
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Counts matching entities without the cache. On failure it returns -1 after
        /// HandleException, and the caller above then stores that -1 like any other count until the
        /// entry expires.
        /// </summary>
        private long _QueryEntityCount(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;
            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                //produce query expression
                SortToken qt = _dataStore.GetRepoQuery(qexpr, set);

                return _dataStore.RepoQueryItemCount(cntx, qt);
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return -1;
            }
            finally
            {
                _dataStore.RDBContext.CloseRepoConnection(cntx);
            }
        }

        #endregion

        #region Methods for QueryDatabase action

        /// <summary>
        /// Returns every entity matching the query, with no record limit, cached under the set and
        /// query keys.
        /// </summary>
        public IEnumerable<UserProfileType> QueryDatabase(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr)
        {
            if (cntx.DirectDataAccess)
                return _QueryDatabase(cntx, set, qexpr);

            bool isLocked = false, isLockedForWrite = false;
            bool isRetId = true;
            string md5key = Md5Key("QueryDatabase::" + cntx.CacheKey("UserProfileType") + "_" + set.CacheKey + "_" + (qexpr==null ? "" : qexpr.CacheKey));
            try
            {
                _lock.EnterReadLock(); isLocked = true;
                IEnumerable<UserProfileType> ret = cache[md5key] as IEnumerable<UserProfileType>;
                _lock.ExitReadLock(); isLocked = false;
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = cache[md5key] as IEnumerable<UserProfileType>;
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _QueryDatabase(cntx, set, qexpr);
                        isRetId = true;
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        CacheItem ci = new CacheItem(md5key);
                        ci.Value = ret;
                        CacheItemPolicy cip = new CacheItemPolicy();
                        cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                        cip.Priority = CacheItemPriority.Default;
                        cache.Add(ci, cip);
                    }
                    _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    return null;
                }
                else
                    throw;
            }
            finally
            {
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Passing null as the limit asks the repository for all matching records.
        /// </summary>
        private IEnumerable<UserProfileType> _QueryDatabase(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;
            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                //produce query expression
                SortToken qt = _dataStore.GetRepoQuery(qexpr, set);

                return _dataStore.RepoQueryAll(cntx, qt, null);
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                _dataStore.RDBContext.CloseRepoConnection(cntx);
            }
        }

        #endregion

        #region Methods for QueryDatabase with parameter to limit max records to retrieve 

        /// <summary>
        /// Like QueryDatabase, but the repository is asked for at most maxRecords entities.
        /// </summary>
        public IEnumerable<UserProfileType> QueryDatabaseLimited(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, int maxRecords)
        {
            if (cntx.DirectDataAccess)
                return _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);

            bool isLocked = false, isLockedForWrite = false;
            bool isRetId = true;
            // The limit is part of the key, so the same query with limits of 50 and 100 is cached
            // as two separate entries.
            string md5key = Md5Key("QueryDatabaseLimited::" + 
                cntx.CacheKey("UserProfileType") + "_" + set.CacheKey + "_" + (qexpr==null ? "" : qexpr.CacheKey) + 
                "_max:" + maxRecords);
            try
            {
                _lock.EnterReadLock(); isLocked = true;
                IEnumerable<UserProfileType> ret = cache[md5key] as IEnumerable<UserProfileType>;
                _lock.ExitReadLock(); isLocked = false;
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = cache[md5key] as IEnumerable<UserProfileType>;
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);
                        isRetId = true;
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        CacheItem ci = new CacheItem(md5key);
                        ci.Value = ret;
                        CacheItemPolicy cip = new CacheItemPolicy();
                        cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                        cip.Priority = CacheItemPriority.Default;
                        cache.Add(ci, cip);
                    }
                    _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    return null;
                }
                else
                    throw;
            }
            finally
            {
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The limit is passed through to the repository unchanged.
        /// </summary>
        private IEnumerable<UserProfileType> _QueryDatabaseLimited(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, int maxRecords)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;
            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                //produce query expression
                SortToken qt = _dataStore.GetRepoQuery(qexpr, set);

                return _dataStore.RepoQueryAll(cntx, qt, maxRecords);
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                _dataStore.RDBContext.CloseRepoConnection(cntx);
            }
        }

        #endregion

        #region Methods for Materializing child sets

        
        /// <summary>
        /// Builds a description of the UserProfile child set for one type without querying any
        /// rows. The set filter selects profiles by TypeID; an entity whose ID is 7 gives the
        /// filter "TypeID == 7". A null entity throws inside the try and results in HandleException
        /// and a null return.
        /// </summary>
        public UserProfileSet MaterializeUserProfiles(CallContext cntx, UserProfileType entity)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;

            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                return new UserProfileSet 
                { 
                    NameSpace = "dbo", 
                    Name = "UserProfiles " + GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Table, 
                    EntityName = "UserProfile", 
                    SetFilter = "TypeID == " + entity.ID.ToString() 
                };
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Loads all UserProfile children of the given type entity. The result is cached under the
        /// entity's own cache key.
        /// </summary>
        public IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, UserProfileType entity)
        {
            if (cntx.DirectDataAccess)
                return _MaterializeAllUserProfiles(cntx, entity);

            bool isLocked = false, isLockedForWrite = false;
            bool isRetId = true;
            string md5key = Md5Key("MaterializeAllUserProfiles::" + cntx.CacheKey("UserProfileType") + "_" + entity.CacheKey);
            try
            {
                _lock.EnterReadLock(); isLocked = true;
                IEnumerable<UserProfile> ret = cache[md5key] as IEnumerable<UserProfile>;
                _lock.ExitReadLock(); isLocked = false;
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = cache[md5key] as IEnumerable<UserProfile>;
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _MaterializeAllUserProfiles(cntx, entity);
                        isRetId = true;
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        CacheItem ci = new CacheItem(md5key);
                        ci.Value = ret;
                        CacheItemPolicy cip = new CacheItemPolicy();
                        cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                        cip.Priority = CacheItemPriority.Default;
                        cache.Add(ci, cip);
                    }
                    _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    return null;
                }
                else
                    throw;
            }
            finally
            {
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }
        
        /// <summary>
        /// Fetches the child profiles through the repository with a null limit, opening and closing
        /// a connection around the call.
        /// </summary>
        private IEnumerable<UserProfile> _MaterializeAllUserProfiles(CallContext cntx, UserProfileType entity)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;

            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                return _dataStore.RepoQueryAllLowerUserProfiles(cntx, entity, null);
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                _dataStore.RDBContext.CloseRepoConnection(cntx);
            }
        }
        
        #endregion

        #region Methods for query by relations

        #region Primary Key and other unique keys

        /// <summary>
        /// Loads one entity by its integer primary key, with caching.
        /// </summary>
        public UserProfileType LoadEntityByKey(CallContext cntx, Int32 _ID)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityByKey(cntx, _ID);

            bool isLocked = false, isLockedForWrite = false;
            bool isRetId = true;
            // The key holds the ID in decimal form, so each ID gets its own entry.
            string md5key = Md5Key("LoadEntityByKey::" + cntx.CacheKey("UserProfileType") + "_" + _ID);
            try
            {
                _lock.EnterReadLock(); isLocked = true;
                UserProfileType ret = cache[md5key] as UserProfileType;
                _lock.ExitReadLock(); isLocked = false;
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = cache[md5key] as UserProfileType;
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _LoadEntityByKey(cntx, _ID);
                        isRetId = true;
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        // A null result, meaning no entity or a handled failure, is not cached, so
                        // the next call for that ID queries the store again.
                        if (ret != null)
                        {
                            CacheItem ci = new CacheItem(md5key);
                            ci.Value = ret;
                            CacheItemPolicy cip = new CacheItemPolicy();
                            cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                            cip.Priority = CacheItemPriority.Default;
                            cache.Add(ci, cip);
                        }
                    }
                    _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    return null;
                }
                else
                    throw;
            }
            finally
            {
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Looks up one entity by primary key through the repository, without the cache.
        /// </summary>
        private UserProfileType _LoadEntityByKey(CallContext cntx, Int32 _ID)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;

            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                UserProfileType ret = _dataStore.RepoLookupByKey(cntx, _ID);

                return ret;
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                _store.CloseRepoConnection(cntx);
            }
        }


        #endregion

        #region Foreign Key and local lookup indexes

        #endregion

        #endregion

        #region Common Methods for Accessing Related Entities

        /// <summary>
        /// Loads an entity together with related sets, omitting the sets in excludedSets and
        /// drilling further into the relations in futherDrillSets. The cache key records both lists
        /// so that different graph shapes are cached apart.
        /// </summary>
        public UserProfileType LoadEntityGraphRecurs(CallContext cntx, Int32 _ID, 
            EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);

            // Null lists are written as "::ALL" and "::NONE". For example, with both lists null
            // the suffix is "::ALL::futher::NONE"; with one relation whose RelatedSets is null,
            // that relation adds its set type followed by ">>ALL". An empty excludedSets adds
            // nothing, so its key differs from a null one.
            string futherDrillKey = "";
            if (excludedSets != null)
            {
                foreach(EntitySetType t in excludedSets)
                    futherDrillKey += "::" + t.ToString();
            }
            else
                futherDrillKey += "::ALL";
            futherDrillKey += "::futher";
            if (futherDrillSets != null)
            {
                foreach (EntitySetRelation t in futherDrillSets)
                {
                    futherDrillKey += "::" + t.SetType.ToString();
                    if (t.RelatedSets != null)
                    {
                        futherDrillKey += ">>";
                        foreach (EntitySetType d in t.RelatedSets)
                            futherDrillKey += "::" + d.ToString();
                    }
                    else
                        futherDrillKey += ">>ALL";
                }
            }
            else
                futherDrillKey += "::NONE";

            bool isLocked = false, isLockedForWrite = false;
            bool isRetId = true;
            string md5key = Md5Key("LoadEntityGraphRecurs::" + 
                cntx.CacheKey("UserProfileType") + "_" + _ID + futherDrillKey);
            try
            {
                _lock.EnterReadLock(); isLocked = true;
                UserProfileType ret = cache[md5key] as UserProfileType;
                _lock.ExitReadLock(); isLocked = false;
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = cache[md5key] as UserProfileType;
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _LoadEntityGraphRecurs(cntx, _ID, 
                            excludedSets, futherDrillSets);
                        isRetId = true;
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        // As in LoadEntityByKey, a null graph is not cached, so a missing ID is
                        // looked up again on every call.
                        if (ret != null)
                        {
                            CacheItem ci = new CacheItem(md5key);
                            ci.Value = ret;
                            CacheItemPolicy cip = new CacheItemPolicy();
                            cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                            cip.Priority = CacheItemPriority.Default;
                            cache.Add(ci, cip);
                        }
                    }
                    _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    return null;
                }
                else
                    throw;
            }
            finally
            {
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }
        
        /// <summary>
        /// Hands the graph load to the repository with the exclusion and drill-down lists
        /// unchanged.
        /// </summary>
        private UserProfileType _LoadEntityGraphRecurs(CallContext cntx, Int32 _ID, 
            EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;

            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                UserProfileType ret = _dataStore.RepoLoadEntityGraphRecurs(cntx, 
                    _ID, excludedSets, futherDrillSets);

                return ret;
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                _store.CloseRepoConnection(cntx);
            }
        }

        /// <summary>
        /// Finds the entities whose type, serialization provider and serialization type match the
        /// three strings. The matching list is cached under a key built from all three.
        /// </summary>
        public List<UserProfileType> LoadEntityByNature(CallContext cntx, string _ClrType, string _SerializationProvider, string _SerializeType)
        {
            if (cntx.DirectDataAccess)
                return _LoadEntityByNature(cntx, _ClrType, _SerializationProvider, _SerializeType);

            bool isLocked = false, isLockedForWrite = false;
            bool isRetId = true;
            // Null strings concatenate as empty here, so a null argument and an empty one produce
            // the same key.
            string md5key = Md5Key("LoadEntityByKey::" + cntx.CacheKey("UserProfileType") + 
                "_" + _ClrType + "_" + _SerializationProvider + "_" + _SerializeType);
            try
            {
                _lock.EnterReadLock(); isLocked = true;
                List<UserProfileType> ret = cache[md5key] as List<UserProfileType>;
                _lock.ExitReadLock(); isLocked = false;
                if (ret == null)
                {
                    _lock.EnterWriteLock(); isLockedForWrite = true;
                    ret = cache[md5key] as List<UserProfileType>;
                    if (ret == null)
                    {
                        isRetId = false;
                        ret = _LoadEntityByNature(cntx, _ClrType, _SerializationProvider, _SerializeType);
                        isRetId = true;
                        int cacheTime = 10;
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]))
                            cacheTime = int.Parse(ConfigurationManager.AppSettings["UserProfileTypeCacheTime"]);
                        if (ret != null)
                        {
                            CacheItem ci = new CacheItem(md5key);
                            ci.Value = ret;
                            CacheItemPolicy cip = new CacheItemPolicy();
                            cip.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
                            cip.Priority = CacheItemPriority.Default;
                            cache.Add(ci, cip);
                        }
                    }
                    _lock.ExitWriteLock(); isLockedForWrite = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                if (isRetId)
                {
                    this.HandleException(ex);
                    return null;
                }
                else
                    throw;
            }
            finally
            {
                if (isLocked) _lock.ExitReadLock();
                else if (isLockedForWrite) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Runs the lookup on the repository directly and returns its list, or null after a handled
        /// failure.
        /// </summary>
        private List<UserProfileType> _LoadEntityByNature(CallContext cntx, string _ClrType, string _SerializationProvider, string _SerializeType)
        {
            MembershipPlusRepoBase _store = null;
            UserProfileTypeRepoBase _dataStore = null;

            try
            {
                _store = this.datastore;
                cntx.CurrentDBContext = _store;
                RepoLoader.SetupRepoDatabase(cntx, _store);
                _dataStore = _store.CreateUserProfileTypeRepo();

                //connection pooling guarantees resources are not leaked upon exceptions or improper UnInit calls
                _dataStore.RDBContext.OpenRepoConnection(cntx, null);

                List<UserProfileType> ret = _dataStore.RepoLookupByNature(cntx, _ClrType, _SerializationProvider, _SerializeType);

                return ret;
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
            finally
            {
                _store.CloseRepoConnection(cntx);
            }
        }
        #endregion

        /// <summary>
        /// Returns the sorter choices that may follow the given sorters. It touches neither the
        /// repository nor the cache; it only sets the request's accepted languages on LexicContext
        /// before asking the repository type.
        /// </summary>
        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
        {
            try
            {
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
                return UserProfileTypeRepoBase.NextSorters(sorters);
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the filter tokens that may follow the given query expression and partial token
        /// string, after setting the accepted languages on LexicContext in the same way.
        /// </summary>
        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
        {
            try
            {
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
                return UserProfileTypeRepoBase.NextFilters(qexpr, tkstr);
            }
            catch (Exception _ex)
            {
                this.HandleException(_ex);
                return null;
            }
        }

        #region static cache helpers

        /// <summary>
        /// A single named MemoryCache shared by every instance and caller. Entries are kept apart
        /// only by the MD5 keys built from the method name, the context's cache key and the
        /// arguments.
        /// </summary>
        internal static MemoryCache cache = new MemoryCache("cccache-UserProfileType");
        /// <summary>
        /// Guards cache lookups and fills, and also UpdateManagerTable. Every cache method and both
        /// update-manager methods use this one static lock.
        /// </summary>
        internal static System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();

        #endregion

    }
}
