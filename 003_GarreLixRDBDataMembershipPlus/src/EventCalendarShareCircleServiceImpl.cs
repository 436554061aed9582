/*
 * Serves share-circle entities to callers by pairing each public read method with a private
 * underscore method. The private method gets a repository from `datastore`, opens a connection,
 * makes one repository call and closes the connection. The public wrapper caches that result in a
 * static MemoryCache under an MD5 hex key built from the method name, the call-context key and the
 * arguments, with a static ReaderWriterLockSlim guarding each lookup and fill. Writes either run
 * at once inside a repository transaction, or are queued per caller in an UpdateManager whose
 * background task merges duplicates and writes batches every few seconds. Failures go to the
 * abstract HandleException, after which methods return null, 0, -1 or the context's operation
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Abstract base: a subclass must supply HandleException, which receives every exception the
    /// data methods catch. Deriving from MarshalByRefObject lets an instance be called through a
    /// remoting proxy across application-domain boundaries instead of being copied. The cache, the
    /// lock, the update-manager table and the constraint-page dictionary are static, so all
    /// instances in the process share them.
    /// </summary>
    public abstract class EventCalendarShareCircleServiceImpl : MarshalByRefObject
    {
        /// <summary>
        /// One UpdateManager per caller, keyed by CallContext.CallerID. The table is read and
        /// changed only while _lock's write lock is held, in EnqueueNewOrUpdateEntities and
        /// RemoveUpdateManager, so creating and removing a caller's manager cannot interleave.
        /// </summary>
        private static Dictionary<string, UpdateManager> UpdateManagerTable = new Dictionary<string, UpdateManager>();

        /// <summary>
        /// Collects pending add-or-update entities for one caller and writes them in batches from a
        /// background task through the owning service's AddOrUpdateEntities. The manager stays in
        /// UpdateManagerTable until its worker finds the queue empty and RemoveUpdateManager agrees
        /// to drop it.
        /// </summary>
        internal class UpdateManager
        {
            /// <summary>
            /// Set once, when the manager is created, from the first enqueuing call's context.
            /// Later enqueues by the same caller reuse this stored context for every write and for
            /// the CallerID used at removal.
            /// </summary>
            private CallContext _callContext;
			public CallContext CContext { get => _callContext; set => _callContext = value; }

            /// <summary>
            /// Guards the updates list. It is held while entities are merged in, during a whole
            /// write pass, and when the queue length is read, so a batch is never cleared halfway
            /// through a merge.
            /// </summary>
            object SyncRoot = new object();
            EventCalendarShareCircleServiceImpl svc = null;
            public UpdateManager(EventCalendarShareCircleServiceImpl svc)
            {
                this.svc = svc;
            }
            /// <summary>
            /// Start-up handshake between EnqueueUpdates and the worker. It is reset before new
            /// items are queued, and EnqueueUpdates then waits on it. It is set either at once by
            /// TryActivateUpdateThread when a worker is already running, or by UpdateThread as its
            /// first step. The enqueue call therefore returns once a worker is known to be running,
            /// not once the data is written.
            /// </summary>
            System.Threading.ManualResetEventSlim evt = new System.Threading.ManualResetEventSlim(false);

            /// <summary>
            /// Takes SyncRoot so the count is read between merges, never during one.
            /// RemoveUpdateManager relies on this value to decide whether the manager may be
            /// dropped.
            /// </summary>
            public bool IsQueueEmpty { get { lock (SyncRoot) return (updates.Count == 0); } }

            List<EventCalendarShareCircle> _updates = null;
            /// <summary>
            /// Created on first use; afterwards the same list instance is kept and only cleared,
            /// never replaced.
            /// </summary>
            List<EventCalendarShareCircle> updates
            {
                get
                {
                    if (_updates == null)
                        _updates = new List<EventCalendarShareCircle>();
                    return _updates;
                }
            }

            /// <summary>
            /// Merges incoming entities into the queue so that each entity appears once. For each
            /// queued item, the first incoming item that IsEntityTheSame matches is passed with it
            /// to MergeChanges. The incoming item then takes the queued item's slot and leaves
            /// newlist, and whatever is left in newlist is appended. Example: queue [A1, B1],
            /// incoming [A2, C2] with A2 matching A1 gives queue [A2, B1, C2]. A null or empty
            /// array returns before evt is touched, so no worker is started.
            /// </summary>
            public void EnqueueUpdates(EventCalendarShareCircle[] entities)
            {
                lock (SyncRoot)
                {
                    if (entities == null || entities.Length == 0) return;
                    // Reset happens before queuing so that the Wait at the end can only be
                    // released by the signal from this call's TryActivateUpdateThread or from a
                    // worker it starts.
                    evt.Reset();
                    List<EventCalendarShareCircle> newlist = new List<EventCalendarShareCircle>(entities);
                    for (int i = 0; i < updates.Count; i++)
                    {
                        // The inner bound is re-read on every outer pass because RemoveAt shrinks
                        // newlist. After a match, break leaves the inner loop at once, so the
                        // removed index is never read again.
                        int len = newlist.Count;
                        for (int i2 = 0; i2 < len; i2++)
                            if (updates[i].IsEntityTheSame(newlist[i2]))
                            {
                                EventCalendarShareCircle.MergeChanges(updates[i], newlist[i2]);
                                updates[i] = newlist[i2];
                                newlist.RemoveAt(i2);
                                break;
                            }
                    }
                    foreach (var entity in newlist)
                        updates.Add(entity);
                    // Called with SyncRoot held, so the decision to start a worker and the queue
                    // contents seen by that worker are consistent.
                    TryActivateUpdateThread();
                    // Blocks while still holding SyncRoot. This cannot stall the worker's start,
                    // because UpdateThread sets evt before it ever asks for SyncRoot. The worker
                    // also sleeps for five seconds before taking the lock, by which time this call
                    // has returned.
                    evt.Wait();
                }
            }
            System.Threading.Tasks.Task _updateTask = null;
            /// <summary>
            /// Starts a new worker task when the running flag is false, or when a previous task
            /// exists but is not in the Running state. Otherwise only signals evt, since the
            /// running worker will pick up the newly queued items on its next pass.
            /// </summary>
            private void TryActivateUpdateThread()
            {
                if (!IsUpdateThreadRunning || (_updateTask != null && _updateTask.Status != System.Threading.Tasks.TaskStatus.Running))
                {
                    // Created and started as a plain Task on the default scheduler. The field
                    // keeps the latest task so its Status can be checked on the next enqueue.
                    _updateTask = new System.Threading.Tasks.Task(UpdateThread);
                    _updateTask.Start();
                }
                else evt.Set();
            }
            /// <summary>
            /// True from the worker's first line until its loop ends. TryActivateUpdateThread reads
            /// it together with the task status to decide whether a new worker is needed.
            /// </summary>
            bool IsUpdateThreadRunning = false;

            /// <summary>
            /// Worker loop. It sleeps five seconds, writes the whole queue under SyncRoot, then
            /// sleeps five seconds more and checks whether the queue is empty. When it is, the
            /// worker asks the service to drop this manager and stops only if that succeeds, so
            /// each pass takes at least ten seconds. A caller that keeps enqueuing keeps the worker
            /// alive indefinitely.
            /// </summary>
            private void UpdateThread()
            {
                IsUpdateThreadRunning = true;
                // Releases the EnqueueUpdates call that is waiting on evt. This happens before the
                // first sleep, so the caller is not held for the write delay.
                evt.Set();
                bool empty;

                while (true)
                {
                    System.Threading.Thread.Sleep(5000);
                    // Any exception from the write is swallowed, and the queue is cleared only
                    // after a successful write. A batch that fails to write stays queued and is
                    // written again on the next pass.
                    lock (SyncRoot)
                        try
                        {
                            // Writes the full queue as one array with the manager's stored
                            // context. A fresh, empty set object is passed because
                            // AddOrUpdateEntities does not read its set argument.
                            svc.AddOrUpdateEntities(CContext, new EventCalendarShareCircleSet() , updates.ToArray());
                            updates.Clear();
                        }
                        catch { }
                    // The second pause gives the caller another window to enqueue more items
                    // before the worker considers shutting down.
                    System.Threading.Thread.Sleep(5000);

                    // The emptiness check takes SyncRoot so it cannot see the list while an
                    // enqueue is merging into it.
                    lock (SyncRoot)
                        empty = (updates.Count == 0);

                    // The final decision is made by RemoveUpdateManager under _lock, which
                    // rechecks the queue. Items enqueued between this check and that call make
                    // removal fail, and the loop then continues to write them.
                    if (empty)
						empty = svc.RemoveUpdateManager(CContext.CallerID);

                    if (empty)
                        break;
                }
                IsUpdateThreadRunning = false;
            }
        }

        /// <summary>
        /// Drops a caller's manager only when its queue is empty, and returns whether the worker
        /// may stop. Under _lock's write lock it returns false, keeping the manager, if items are
        /// queued. It returns true after removing an empty manager, and also returns true when the
        /// id is not in the table at all. The write lock is the same one enqueues hold, so an
        /// enqueue cannot add to a manager while it is being removed.
        /// </summary>
        internal bool RemoveUpdateManager(string ManagerId)
        {
            bool Removed = true;
            _lock.EnterWriteLock();
            UpdateManager uman = null;
            if (UpdateManagerTable.TryGetValue(ManagerId, out uman))
            {
                Removed = uman.IsQueueEmpty;
                if (Removed)
                    UpdateManagerTable.Remove(ManagerId);
            }
            _lock.ExitWriteLock();
            return Removed;
        }
        
        
        // [ctor__________________________________________________________
		
         protected EventCalendarShareCircleServiceImpl() { }
        // ctor__________________________________________________________]

        // [HandleException______________________________________________
		
        internal abstract void HandleException(Exception e);
        // HandleException______________________________________________]

        // [repo ________________________________________________________
		
        MembershipPlusRepoBase _instanceRepoFamily;
        /// <summary>
        /// When set, every repository call on this instance uses this family instead of the
        /// process-wide one read in datastore.
        /// </summary>
        public MembershipPlusRepoBase InstanceRepoFamily
        {
            get { return this._instanceRepoFamily; }
            set { this._instanceRepoFamily = value; }
        }

        /// <summary>
        /// Chooses the repository family for each data call: the instance family if one is
        /// assigned, otherwise MembershipPlusServiceImpl.RepoFamily. Because the choice is made on
        /// every call, assigning InstanceRepoFamily affects the next operation.
        /// </summary>
        internal MembershipPlusRepoBase datastore { 
			get 
			{
            #region instance-repo
				
	            if (InstanceRepoFamily != null)
                    return InstanceRepoFamily;
				
            #endregion

            #region static-repo
				
		        // The static family is read inside a lock on this instance. That serializes reads
		        // through the same service object, but not reads made through other instances.
		        lock (this)
		            return MembershipPlusServiceImpl.RepoFamily;
				
			#endregion
			} 
		}
        // repo ________________________________________________________]

        // [mycache _____________________________________________________
		
        internal static System.Runtime.Caching.MemoryCache cache = new System.Runtime.Caching.MemoryCache(String.Concat("cccache","-EventCalendarShareCircle"));
		/// <summary>
		/// Static and shared by every instance and every cached method: read lock for a cache hit,
		/// write lock for a cache fill, and the write lock also guards UpdateManagerTable. A
		/// ReaderWriterLockSlim created this way does not allow recursion, so code that runs while
		/// it is held, such as the underscore methods, must not call back into the cached wrappers
		/// or the enqueue path.
		/// </summary>
		internal static System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();
		
        /// <summary>
        /// Turns any composite key into a fixed-length cache key: the string's UTF-8 bytes are
        /// hashed with MD5, and each of the 16 hash bytes becomes two lowercase hex digits, giving
        /// 32 characters. Equal input strings always produce the same key, so how each wrapper
        /// builds its input string decides which calls share an entry.
        /// </summary>
        static string Md5Key(string s) 
		{
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();

            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(s);
            byte[] hash = md5.ComputeHash(inputBytes);
            
            // convert byte array to hex string
            string sb = "";
            foreach (byte b in hash)
                sb += b.ToString("x2");
            return sb;
        }
        // mycache _____________________________________________________]
		
		
        // [GetSetInfo___________________________________________________
		
        public EventCalendarShareCircleSet GetSetInfo(CallContext cntx, string filter) 
		{
            #region caching

			// Callers that request direct access skip the cache for both reading and writing, so a
			// fresh database result is neither taken from nor stored in the cache.
			if (cntx.DirectDataAccess)
				return _GetSetInfo(cntx, filter);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// The key combines the method name, the context's key for this entity type and the raw
			// filter. A null filter concatenates as an empty string, so null and "" share one
			// entry.
			string key = Md5Key("GetSetInfo::" + cntx.CacheKey("EventCalendarShareCircle") + "_" + filter);
            try
            {
                // Read lock only for the lookup; it is released before any write lock is taken,
                // because ReaderWriterLockSlim cannot upgrade a plain read lock to a write lock.
                // The lockTaken and writeLock flags record which lock, if any, the finally block
                // must release.
                _lock.EnterReadLock(); lockTaken = true;
                EventCalendarShareCircleSet result = cache[key] as EventCalendarShareCircleSet;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    // Double-checked fill: another thread may have stored the entry between
                    // releasing the read lock and getting the write lock, so the cache is checked
                    // again and the database is hit only when it is still empty. Every cache miss
                    // serializes here, across all methods and instances.
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as EventCalendarShareCircleSet;
                    if (result == null)
                    {
                        // While the underlying method runs, rethrow is false. Any exception that
                        // escapes it is rethrown unchanged by the catch below instead of going to
                        // HandleException again. Failures in the wrapper's own steps, such as
                        // locking, key building or parsing the cache-time setting, leave it true
                        // and end in HandleException and a null return.
                        rethrow = false;
						result = _GetSetInfo(cntx, filter);
                        rethrow = true;
	                    // Entries live 10 seconds unless the EventCalendarShareCircleCacheTime app
	                    // setting holds a value. For example, "30" keeps entries for 30 seconds. A
	                    // non-numeric value makes int.Parse throw here, which is handled as a
	                    // wrapper failure.
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        // Absolute expiry counted from insertion on the local clock: an entry
                        // disappears after the set time however often it is read, and is never
                        // refreshed by access.
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        // Add inserts only when the key is absent. Under the write lock, and after
                        // the second check, the key is absent here.
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    // Released and flagged as released so that finally does not try to exit a lock
				    // this thread no longer holds.
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                // On the normal path both flags are false and nothing is released here. After an
                // exception, exactly the lock that was still held is released, because each lock's
                // flag is set and cleared next to its enter and exit calls.
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}

        /// <summary>
        /// Describes the entity set: the total count of entities matching the filter and the list
        /// of available sort tokens. The first sort option from GetSortOptions(false) serves as the
        /// query token for the count. With no sort options, EntityCount keeps its default and
        /// SetFilter is not recorded, but the empty Sorters list is still returned.
        /// </summary>
        private EventCalendarShareCircleSet _GetSetInfo(CallContext cntx, string filter) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = this.datastore;
                // The context's current database is set before SetupRepoDatabase, which receives
                // the same context, and before the repository is created from the family.
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
			
                // This method opens and closes the connection on the family itself, while most
                // read helpers below go through repo.RDBContext. The finally block closes it on
                // every path, including after HandleException.
                repoFamily.OpenRepoConnection(cntx);

                EventCalendarShareCircleSet set = new EventCalendarShareCircleSet();
                set.Sorters = new List<QToken>();

                List<SortToken> qstList = EventCalendarShareCircleRepoBase.GetSortOptions(false);
                SortToken qst = qstList.Count > 0 ? qstList[0] : null;
                if (qst != null)
                {
                if (filter != null)
                {
 					EventCalendarShareCircleFilter filterInstance = new EventCalendarShareCircleFilter();
					// ParseBlock consumes the filter text into a fresh filter instance. The parse
					// counts as complete only when the node it returns is that same instance; any
					// other node means the text did not form one whole expression, and the
					// resulting exception makes the method return null through HandleException.
					IExpressionNode nextNode = qst.Provider.ParseBlock(filterInstance, filter);
					if (!object.ReferenceEquals(nextNode, filterInstance))
						throw new Exception("filter expression error");

					(qst.Provider as EventCalendarShareCircleRepoBase.QueryProvider).InitQuery(filterInstance);
                    set.SetFilter = filter;
                }
                set.EntityCount = repo.RepoQueryItemCount(cntx, qst);
                }


                // Every sort option, not just the first one used for counting, is published to the
                // caller as a QToken carrying its name, display label and entity-access flag.
                foreach (var q in qstList)
                {
                    QToken qt = new QToken();
                    qt.TkName = q.Name;
                    qt.DisplayAs = q.DisplayLabel;
                    qt.IsEntityAccess = q.IsEntityAccess;
                    set.Sorters.Add(qt);
                }
                return set;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repoFamily.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // GetSetInfo___________________________________________________]
		
		
        // [Update_BEGIN_________________________________________________
		
        #region update entity

        private bool? _disableAddOrUpdateOp = default(bool?);
        /// <summary>
        /// Reads the DisableAddOrUpdateOp app setting once per instance and keeps the answer in the
        /// nullable field. Only the exact, case-sensitive value "true" disables writes, so "True"
        /// or "1" leave them enabled. Later changes to the setting are not seen by this instance.
        /// </summary>
        private bool DisableAddOrUpdateOp
        {
            get 
			{
					if (! _disableAddOrUpdateOp.HasValue)
					{
							_disableAddOrUpdateOp = (!String.IsNullOrEmpty(
								System.Configuration.ConfigurationManager.AppSettings["DisableAddOrUpdateOp"]) && System.Configuration.ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true");
					}
					return _disableAddOrUpdateOp.Value;
			}
        }

        /// <summary>
        /// Queues entities for a background write instead of writing them now. The disable check
        /// reads the app setting on every call rather than the cached flag. The _lock write lock is
        /// held for the whole call, including EnqueueUpdates' wait for the worker to start, so
        /// cache lookups and other enqueues in the process pause until then. The set argument is
        /// not used.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities)
        {
            if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["DisableAddOrUpdateOp"]) && System.Configuration.ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true")
                throw new Exception("Add or update is disabled for the service!");
            _lock.EnterWriteLock();
            try
            {
            UpdateManager uman = null;
            // The first call from a CallerID creates and registers its manager. While the manager
            // exists, later calls from that caller add to its queue, and entities matching ones
            // already queued are merged.
            if (!UpdateManagerTable.TryGetValue(cntx.CallerID, out uman))
            {
                uman = new UpdateManager(this);
                uman.CContext = cntx;
                UpdateManagerTable.Add(cntx.CallerID, uman);
            }
            uman.EnqueueUpdates(entities);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Writes entities at once and splits the outcomes: results whose ConflictItem is set go to
        /// ConflictEntities and the rest to ChangedEntities. Example: three entities where only the
        /// second reports a conflict give two changed and one conflict result. A null entities
        /// array throws inside the try, so the call ends in HandleException and a null return.
        /// </summary>
        public ChangeOpResults<EventCalendarShareCircleUpdateResult> AddOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities)
        {
            // Unlike the enqueue path, a disabled service throws here before any connection is
            // opened, and this exception is not handled by the method.
            if (DisableAddOrUpdateOp)
                throw new Exception("Add or update is disabled for the service!");

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
				
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();

                repo.RDBContext.OpenRepoConnection(cntx);

                // A transaction is begun only when the context asks for one; the same flag decides
                // commit here and rollback in the catch. Without it, no transaction is started by
                // this method.
                if (cntx.UpdateTransaction)
                    repo.RDBContext.BeginRepoTransaction(cntx);

				List<EventCalendarShareCircleUpdateResult> resultset = new List<EventCalendarShareCircleUpdateResult>();
				List<EventCalendarShareCircleUpdateResult> conflictset = new List<EventCalendarShareCircleUpdateResult>();
				foreach (var entity in entities)
				{
					EventCalendarShareCircleUpdateResult result = repo.RepoAddOrUpdate(cntx, entity);
					if (result.ConflictItem != null)
						conflictset.Add(result);
					else resultset.Add(result);
				}
				
				
                if (cntx.UpdateTransaction)
                    repo.RDBContext.CommitRepoAction(cntx);

                // OpMsgs carries whatever messages the repository left on the context's OpResults
                // during the loop.
                return new ChangeOpResults<EventCalendarShareCircleUpdateResult> { OpMsgs = cntx.OpResults, ChangedEntities = resultset.ToArray(), ConflictEntities = conflictset.ToArray() };
            }
            catch (Exception e)
            {
                if (cntx.UpdateTransaction)
                    repo.RDBContext.RollbackRepoAction(cntx);
                this.HandleException(e);
                return null;
            }
            finally
            {
                repoFamily.CloseRepoConnection(cntx);
            }

        }

        #endregion update entity
		
        // Update_END___________________________________________________]

        // [Delete______________________________________________

        private bool? _disableDeleteOp = default(bool?);
        /// <summary>
        /// Same one-time read as DisableAddOrUpdateOp, for the DisableDeleteOp setting; only the
        /// exact value "true" turns deletes off.
        /// </summary>
        private bool DisableDeleteOp
        {
            get
			{
					if (! _disableDeleteOp.HasValue)
					{
							_disableDeleteOp = (!String.IsNullOrEmpty(
								System.Configuration.ConfigurationManager.AppSettings["DisableDeleteOp"]) && System.Configuration.ConfigurationManager.AppSettings["DisableDeleteOp"] == "true");
					}
					return _disableDeleteOp.Value;
			}
        }

        /// <summary>
        /// Removes each entity inside a transaction that is always begun, whatever the context's
        /// UpdateTransaction says. Either every removal is committed, or a failure rolls them all
        /// back. Both paths return the context's OpResults, so callers must inspect that object
        /// rather than expect an exception or a null.
        /// </summary>
        public OperationResults DeleteEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities)
        {
            if (DisableDeleteOp)
                throw new Exception("Delete operation is disabled for the service!");

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
        
            try
            {
                repoFamily = this.datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();

                repo.RDBContext.OpenRepoConnection(cntx);

                repo.RDBContext.BeginRepoTransaction(cntx);

				
				foreach (var entity in entities)
				{
					repo.RepoRemove(cntx, entity);
				}
				
				
                repo.RDBContext.CommitRepoAction(cntx);

                return cntx.OpResults;
            }
            catch (Exception e)
            {
                repo.RDBContext.RollbackRepoAction(cntx);
                this.HandleException(e);
                return cntx.OpResults;
            }
            finally
            {
                repoFamily.CloseRepoConnection(cntx);
            }

        }
		
        // Delete______________________________________________]

        // [NextPageBlock________________________________________________
		
        public EventCalendarShareCirclePageBlock NextPageBlock(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast) 
		{
            #region caching

			// Caches one block of pages. The key adds the set's key, the query expression's key or
			// an empty string when it is null, and the last item's key or the literal "null". So
			// the first block, requested without a last item, and later blocks are cached
			// separately.
			if (cntx.DirectDataAccess)
				return _NextPageBlock(cntx, set, qexpr, prevlast);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			string key = Md5Key(String.Concat(String.Concat("NextPageBlock", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", set.CacheKey, "_", ((qexpr != null) ? qexpr.CacheKey : ""), "_", ((prevlast == null) ? "null" : prevlast.CacheKey))));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                EventCalendarShareCirclePageBlock result = cache[key] as EventCalendarShareCirclePageBlock;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as EventCalendarShareCirclePageBlock;
                    if (result == null)
                    {
                        rethrow = false;
						result = _NextPageBlock(cntx, set, qexpr, prevlast);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// GetRepoQuery turns the query expression and the set into a sort token. RepoGetPageBlocks
        /// then receives the set's page size and block size, with prevlast passed through unchanged
        /// as the position marker.
        /// </summary>
        private EventCalendarShareCirclePageBlock _NextPageBlock(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
				
                repo.RDBContext.OpenRepoConnection(cntx);
				
				SortToken qst = repo.GetRepoQuery(qexpr, set);
                return repo.RepoGetPageBlocks(cntx, set.PageSize_, qst, prevlast, set.PageBlockSize);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
        // NextPageBlock________________________________________________]

        // [GetPageItems_________________________________________________
		
        public IEnumerable<EventCalendarShareCircle> GetPageItems(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast) 
		{
            #region caching

			// Same caching pattern and key layout as NextPageBlock, under the GetPageItems name.
			// The cache holds the enumerable the repository returned, and every hit within the
			// cache time gets that same object back.
			if (cntx.DirectDataAccess)
				return _GetPageItems(cntx, set, qexpr, prevlast);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			string key = Md5Key(String.Concat(String.Concat("GetPageItems", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", set.CacheKey, "_", ((qexpr != null) ? qexpr.CacheKey : ""), "_", ((prevlast == null) ? "null" : prevlast.CacheKey))));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                IEnumerable<EventCalendarShareCircle> result = cache[key] as IEnumerable<EventCalendarShareCircle>;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as IEnumerable<EventCalendarShareCircle>;
                    if (result == null)
                    {
                        rethrow = false;
						result = _GetPageItems(cntx, set, qexpr, prevlast);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Fetches one page of items: the same sort-token step as _NextPageBlock, then
        /// RepoGetPageItems with the page size and prevlast. No block size is involved.
        /// </summary>
        private IEnumerable<EventCalendarShareCircle> _GetPageItems(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                SortToken qst = repo.GetRepoQuery(qexpr, set);
				
                return repo.RepoGetPageItems(cntx, set.PageSize_, qst, prevlast);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // GetPageItems_________________________________________________]

        // [QueryEntityCount_____________________________________________
		
        public long QueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr) 
		{
            #region caching

			// Count results are stored in the cache boxed as long, and the lookup reads them as
			// object because a value type cannot be read with `as`. A null therefore still means a
			// miss. A -1 returned by _QueryEntityCount after a handled failure is cached like any
			// other count for the cache time.
			if (cntx.DirectDataAccess)
				return _QueryEntityCount(cntx, set, qexpr);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			string key = Md5Key(String.Concat(String.Concat("QueryEntityCount", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", set.CacheKey, "_", ((qexpr != null) ? qexpr.CacheKey : ""))));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                object result = cache[key];
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key];
                    if (result == null)
                    {
                        rethrow = false;
						result = _QueryEntityCount(cntx, set, qexpr);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                // The unbox to long works because only _QueryEntityCount's long result is ever
                // stored under this method's keys.
                return (long)result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return 0;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Builds the sort token from the query expression and the set, then asks the repository
        /// for the number of matching items without loading them.
        /// </summary>
        private long _QueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                SortToken qst = repo.GetRepoQuery(qexpr, set);
				
                return repo.RepoQueryItemCount(cntx, qst);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return -1;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // QueryEntityCount_____________________________________________]

        // [QueryDatabase________________________________________________
		
        public IEnumerable<EventCalendarShareCircle> QueryDatabase(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr) 
		{
            #region caching

			// Caches the full unpaged result for a query. QuerySetConstraints calls this after a
			// separate QueryEntityCount call, so the two steps may each hit the database or the
			// cache on their own.
			if (cntx.DirectDataAccess)
				return _QueryDatabase(cntx, set, qexpr);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			string key = Md5Key(String.Concat(String.Concat("QueryDatabase", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", set.CacheKey, "_", ((qexpr != null) ? qexpr.CacheKey : ""))));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                IEnumerable<EventCalendarShareCircle> result = cache[key] as IEnumerable<EventCalendarShareCircle>;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as IEnumerable<EventCalendarShareCircle>;
                    if (result == null)
                    {
                        rethrow = false;
						result = _QueryDatabase(cntx, set, qexpr);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Same setup as the other readers; RepoQueryAll runs the sort token with no page size or
        /// limit.
        /// </summary>
        private IEnumerable<EventCalendarShareCircle> _QueryDatabase(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                SortToken qst = repo.GetRepoQuery(qexpr, set);
				
                return repo.RepoQueryAll(cntx, qst);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // QueryDatabase________________________________________________]

        // [QueryDatabaseLimited____________________________________________
		
        public IEnumerable<EventCalendarShareCircle> QueryDatabaseLimited(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int maxRecords) 
		{
            #region caching

			if (cntx.DirectDataAccess)
				return _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// maxRecords is part of the key, so the same query with different limits is cached
			// separately. For example, a limit of 50 ends the key input with "_max:50".
			string key = Md5Key(String.Concat("QueryDatabaseLimited", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", set.CacheKey, "_", ((qexpr != null) ? qexpr.CacheKey : ""), "_max:", maxRecords));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                IEnumerable<EventCalendarShareCircle> result = cache[key] as IEnumerable<EventCalendarShareCircle>;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as IEnumerable<EventCalendarShareCircle>;
                    if (result == null)
                    {
                        rethrow = false;
						result = _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Identical to _QueryDatabase except that the record limit is passed to RepoQueryAll.
        /// </summary>
        private IEnumerable<EventCalendarShareCircle> _QueryDatabaseLimited(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int maxRecords) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                SortToken qst = repo.GetRepoQuery(qexpr, set);
				
                return repo.RepoQueryAll(cntx, qst, maxRecords);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // QueryDatabaseLimited_________________________________________________]

        // [ConstraintQueryEntityCount___________________________________________
		
        public long ConstraintQueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr) 
		{
            #region caching

			if (cntx.DirectDataAccess)
				return _ConstraintQueryEntityCount(cntx, set, constraints, qexpr);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// The constraints' key is followed directly by the query expression's key, with no
			// separator between them; a null expression adds nothing.
			string key = Md5Key(String.Concat(String.Concat("ConstraintQueryEntityCount", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", set.CacheKey, "_", constraints.CacheKey, ((qexpr != null) ? qexpr.CacheKey : ""))));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                object result = cache[key];
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key];
                    if (result == null)
                    {
                        rethrow = false;
						result = _ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                // As with QueryEntityCount, a -1 failure value from the inner method would be
                // cached and returned from here as a count.
                return (long)result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return 0;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Counts the items that match both the sort token from the query expression and set and
        /// the given constraint set, through RepoConstraintQueryCount.
        /// </summary>
        private long _ConstraintQueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                SortToken qst = repo.GetRepoQuery(qexpr, set);
				
                return repo.RepoConstraintQueryCount(cntx, constraints, qst);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return -1;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // ConstraintQueryEntityCount___________________________________________]

        // [ConstraintsFindMatches_______________________________________________
		
        public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints[] cnstSets, QueryExpresion qexpr) 
		{
            #region caching

			if (cntx.DirectDataAccess)
				return _ConstraintsFindMatches(cntx, set, cnstSets, qexpr);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// Several constraint sets enter the key through _constraintSetsKey, so the same sets
			// in a different order produce a different entry.
			string key = Md5Key(String.Concat(String.Concat("ConstraintsFindMatches", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", set.CacheKey, "_", _constraintSetsKey(cnstSets), ((qexpr != null) ? qexpr.CacheKey : ""))));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                ConstraintsPtr[] result = cache[key] as ConstraintsPtr[];
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as ConstraintsPtr[];
                    if (result == null)
                    {
                        rethrow = false;
						result = _ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Joins each constraint set's CacheKey followed by ", ". Example: keys "a" and "b" give
        /// "a, b, ", and an empty array gives "". A null array would throw in the foreach, inside
        /// the wrapper's try, and end in HandleException.
        /// </summary>
        string _constraintSetsKey(EventCalendarShareCircleSetConstraints[] cnstSets)
        {
			string key = "";
			foreach (var cnst in cnstSets)
				key += cnst.CacheKey + ", ";

			return key;
		}

        /// <summary>
        /// Passes all constraint sets to the repository in one call and returns its ConstraintsPtr
        /// array unchanged.
        /// </summary>
        private ConstraintsPtr[] _ConstraintsFindMatches(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints[] cnstSets, QueryExpresion qexpr) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                SortToken qst = repo.GetRepoQuery(qexpr, set);
				
                return repo.RepoConstraintsFindMatches(cntx, cnstSets, qst);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // ConstraintsFindMatches_______________________________________________]

        // [ConstraintQuery______________________________________________________
		
        public IEnumerable<EventCalendarShareCircle> ConstraintQuery(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr) 
		{
            #region caching

			if (cntx.DirectDataAccess)
				return _ConstraintQuery(cntx, set, constraints, qexpr);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// Same key layout as ConstraintQueryEntityCount under the ConstraintQuery name, so
			// counts and item lists for one constraint set never share an entry.
			string key = Md5Key(String.Concat(String.Concat("ConstraintQuery", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", set.CacheKey, "_", constraints.CacheKey, ((qexpr != null) ? qexpr.CacheKey : ""))));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                IEnumerable<EventCalendarShareCircle> result = cache[key] as IEnumerable<EventCalendarShareCircle>;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as IEnumerable<EventCalendarShareCircle>;
                    if (result == null)
                    {
                        rethrow = false;
						result = _ConstraintQuery(cntx, set, constraints, qexpr);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Returns every item matching both the query's sort token and the constraint set, with no
        /// page size or limit.
        /// </summary>
        private IEnumerable<EventCalendarShareCircle> _ConstraintQuery(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                SortToken qst = repo.GetRepoQuery(qexpr, set);
				
                return repo.RepoConstraintQueryAll(cntx, constraints, qst);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // ConstraintQuery______________________________________________________]

        // [ConstraintQueryLimited___________________________________________
		
        public IEnumerable<EventCalendarShareCircle> ConstraintQueryLimited(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr, int maxRecords) 
		{
            #region caching

			if (cntx.DirectDataAccess)
				return _ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// Combines the constraint key and the "_max:" suffix, so each limit is cached on its
			// own, as in QueryDatabaseLimited.
			string key = Md5Key(String.Concat("ConstraintQueryLimited", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", set.CacheKey, "_", constraints.CacheKey, ((qexpr != null) ? qexpr.CacheKey : ""), "_max:", maxRecords));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                IEnumerable<EventCalendarShareCircle> result = cache[key] as IEnumerable<EventCalendarShareCircle>;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as IEnumerable<EventCalendarShareCircle>;
                    if (result == null)
                    {
                        rethrow = false;
						result = _ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Same as _ConstraintQuery with the record limit passed to RepoConstraintQueryAll.
        /// </summary>
        private IEnumerable<EventCalendarShareCircle> _ConstraintQueryLimited(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr, int maxRecords) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                SortToken qst = repo.GetRepoQuery(qexpr, set);
				
                return repo.RepoConstraintQueryAll(cntx, constraints, qst, maxRecords);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // ConstraintQueryLimited________________________________________________]

        // [MaterializeEventCalendarRef______________________________________________
		
        public EventCalendar MaterializeEventCalendarRef(CallContext cntx, EventCalendarShareCircle entity) 
		{
            #region caching

			if (cntx.DirectDataAccess)
				return _MaterializeEventCalendarRef(cntx, entity);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// Keyed only by the entity's CacheKey under this method name, so every entity key maps
			// to its own cached EventCalendar.
			string key = Md5Key(String.Concat("MaterializeEventCalendarRef", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", entity.CacheKey));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                EventCalendar result = cache[key] as EventCalendar;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as EventCalendar;
                    if (result == null)
                    {
                        rethrow = false;
						result = _MaterializeEventCalendarRef(cntx, entity);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Loads the EventCalendar that the given share-circle entity points to, through the
        /// repository's LoadUpperEventCalendarRef.
        /// </summary>
        private EventCalendar _MaterializeEventCalendarRef(CallContext cntx, EventCalendarShareCircle entity) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                return repo.LoadUpperEventCalendarRef(cntx, entity);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
        // MaterializeEventCalendarRef______________________________________________]
		
        // [MaterializeUserAssociationTypeRef______________________________________________
		
        public UserAssociationType MaterializeUserAssociationTypeRef(CallContext cntx, EventCalendarShareCircle entity) 
		{
            #region caching

			if (cntx.DirectDataAccess)
				return _MaterializeUserAssociationTypeRef(cntx, entity);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// Same pattern as MaterializeEventCalendarRef, keyed by the entity, for its
			// UserAssociationType reference.
			string key = Md5Key(String.Concat("MaterializeUserAssociationTypeRef", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", entity.CacheKey));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                UserAssociationType result = cache[key] as UserAssociationType;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as UserAssociationType;
                    if (result == null)
                    {
                        rethrow = false;
						result = _MaterializeUserAssociationTypeRef(cntx, entity);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
						
						System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
						cacheItem.Value = result;
                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
                        cache.Add(cacheItem, cacheItemPolicy);
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Loads the UserAssociationType referenced by the entity through
        /// LoadUpperUserAssociationTypeRef.
        /// </summary>
        private UserAssociationType _MaterializeUserAssociationTypeRef(CallContext cntx, EventCalendarShareCircle entity) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);
                return repo.LoadUpperUserAssociationTypeRef(cntx, entity);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repo.RDBContext.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
        // MaterializeUserAssociationTypeRef______________________________________________]

        // [QuerySetConstraints__________________________________________________

        static Dictionary<string, EventCalendarShareCircleSetConstraintsColl> __dicConstr = 
            new Dictionary<string, EventCalendarShareCircleSetConstraintsColl>();

        /// <summary>
        /// Returns the distinct (AssocTypeID, EventID) pairs found in a filtered set, each with the
        /// number of rows that carry it, split into pages of at most max pairs. A call with nextId
        /// instead returns the stored page with that id. The first page comes back from the first
        /// call, and each page holds the id of the next in NextPageId.
        /// </summary>
        public EventCalendarShareCircleSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int max, string nextId)
        {
            EventCalendarShareCircleSetConstraintsColl coll = null;
            // A page can be fetched once: it is removed from the static dictionary when read. An
            // unknown id, or one already read, returns null.
            if (!String.IsNullOrEmpty(nextId))
            {
                lock (__dicConstr)
                if (__dicConstr.TryGetValue(nextId, out coll))
                {
                    __dicConstr.Remove(nextId);
                    return coll;
                }
                else
                    return null;
            }
			
            // Only sets with a recorded filter, as set by GetSetInfo, are accepted; any other set
            // throws, and this method does not handle the exception.
            if (String.IsNullOrEmpty(set.SetFilter))
                throw new Exception("Unlimited set is not handled.");
            coll = new EventCalendarShareCircleSetConstraintsColl();

            // AllCounts comes from the cached QueryEntityCount, so it may be as old as the cache
            // time. When it is zero or less, the collection is returned with only AllCounts set.
            coll.AllCounts = this.QueryEntityCount(cntx, set, qexpr);
            EventCalendarShareCircleSetConstraintsColl firstColl = coll;
            if (coll.AllCounts > 0)
            {
                // The division is done in double because integer division would truncate the ratio
                // to 0. Example: EntityCount 1000 and AllCounts 60 give 0.06, which exceeds 0.05,
                // so only counts are returned; AllCounts 40 gives 0.04, so pairs are built. When
                // EntityCount is 0 the ratio is infinite and the count-only result is returned.
                if ((double)coll.AllCounts / (double)set.EntityCount > 0.05)
                    return coll;

                List<EventCalendarShareCircleSetConstraints> allConstr = new List<EventCalendarShareCircleSetConstraints>();
                List<EventCalendarShareCircleSetConstraints> resultConstr = new List<EventCalendarShareCircleSetConstraints>();

                // Loads every matching row through the cached QueryDatabase, then groups them in
                // memory below; this happens only when the matches make up at most 5 percent of
                // the set.
                var dbset = this.QueryDatabase(cntx, set, qexpr);
                string pageId = null;
                foreach (var row in dbset)
                {
                    var c = new EventCalendarShareCircleSetConstraints
                    {
						AssocTypeIDWrap = new ForeignKeyData<int> { KeyValue = row.AssocTypeID },
						EventIDWrap = new ForeignKeyData<string> { KeyValue = row.EventID }
                    };


                    // Linear search of all pairs seen so far. At most one can match, because a
                    // pair is added only when no match exists, so SingleOrDefault never meets a
                    // second one.
                    var f = allConstr.Where(d => d.IsTheSameAs(c)).SingleOrDefault();
                    if (f == null)
                    {
                        c.ItemCount = 1;
                        allConstr.Add(c);
                        resultConstr.Add(c);
                        // Closing a page: the current collection gets the pairs gathered so far
                        // and a new GUID as NextPageId. A new empty collection is stored under
                        // that GUID and becomes the one filled from here on. Example: max = 2 and
                        // distinct pairs k1, k2, k3 give page one [k1, k2] with id g1, and page
                        // two [k3], stored under g1 and filled at the end.
                        if (resultConstr.Count >= max)
                        {
                            pageId = Guid.NewGuid().ToString();
                            coll.NextPageId = pageId;
                            coll.AvailableOnes = resultConstr.ToArray();
                            resultConstr = new List<EventCalendarShareCircleSetConstraints>();
                            coll = new EventCalendarShareCircleSetConstraintsColl();
                            lock (__dicConstr)
                                __dicConstr[pageId] = coll;
                        }
                    }
                    else
                        f.ItemCount++;
                }
                // Fills the collection still open, the first one when no page was closed, with the
                // pairs gathered since the last page break.
                coll.AvailableOnes = resultConstr.ToArray();
            }
            // Always returns the first collection, even after later pages were created and stored.
            return firstColl;
        }
        // QuerySetConstraints__________________________________________________]
		
		
        // [Find_________________________________________________
		
        public EventCalendarShareCircle LoadEntityByKey(CallContext cntx, int _AssocTypeID, string _EventID) 
		{
            #region caching

			if (cntx.DirectDataAccess)
				return _LoadEntityByKey(cntx, _AssocTypeID, _EventID);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// Keyed by both parts of the entity key. Only a found entity is cached, so a lookup
			// for a key that does not exist reaches the database on every call.
			string key = Md5Key(String.Concat("LoadEntityByKey", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", _AssocTypeID, "_", _EventID));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                EventCalendarShareCircle result = cache[key] as EventCalendarShareCircle;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as EventCalendarShareCircle;
                    if (result == null)
                    {
                        rethrow = false;
						result = _LoadEntityByKey(cntx, _AssocTypeID, _EventID);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
	                    if (result != null)
	                    {
							System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
							cacheItem.Value = result;
	                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
	                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
	                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
	                        cache.Add(cacheItem, cacheItemPolicy);
		                }
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
		}
		
        /// <summary>
        /// Loads a single entity by its two-part key through RepoLookupByKey; this path closes the
        /// connection on the family rather than on repo.RDBContext.
        /// </summary>
        private EventCalendarShareCircle _LoadEntityByKey(CallContext cntx, int _AssocTypeID, string _EventID) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);				
				
                var entityInstance = repo.RepoLookupByKey(cntx, _AssocTypeID, _EventID);

                return entityInstance;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repoFamily.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        public EventCalendarShareCircle LoadEntityGraphRecurs(CallContext cntx, int _AssocTypeID, string _EventID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) 
		{
            #region caching
			
			if (cntx.DirectDataAccess)
				return _LoadEntityGraphRecurs(cntx, _AssocTypeID, _EventID, excludedSets, futherDrillSets);

            // argPart encodes which related sets were excluded and which to drill into, so each
            // combination gets its own cache entry. With both arrays null it is
            // "::ALL::futher::NONE". With one excluded set E and one drill relation of type T
            // whose RelatedSets is null, it is "::E::futher::T>>ALL".
            string argPart = "";
            if (excludedSets != null)
                foreach (var es in excludedSets)
                    argPart += "::" + es.ToString();
            else argPart += "::ALL";
            argPart += "::futher";
            if (futherDrillSets != null)
            foreach (var es in futherDrillSets)
            {
                argPart += "::" + es.SetType.ToString();
                if (es.RelatedSets != null)
                {
                    argPart += ">>";
                    foreach (var _fes in es.RelatedSets)
                        argPart += "::" + _fes.ToString();
                } else argPart += ">>ALL";
            }  else argPart += "::NONE";

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
            string key = Md5Key(String.Concat("LoadEntityGraphRecurs", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", _AssocTypeID, "_", _EventID, argPart));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                EventCalendarShareCircle result = cache[key] as EventCalendarShareCircle;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as EventCalendarShareCircle;
                    if (result == null)
                    {
                        rethrow = false;
						result = _LoadEntityGraphRecurs(cntx, _AssocTypeID, _EventID, excludedSets, futherDrillSets);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
	                    // Like LoadEntityByKey, a null graph is not cached, so a missing entity is
	                    // looked up again on each call.
	                    if (result != null)
	                    {
							System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
							cacheItem.Value = result;
	                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
	                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
	                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
	                        cache.Add(cacheItem, cacheItemPolicy);
		                }
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
		}

        /// <summary>
        /// Loads the entity together with its related data through RepoLoadEntityGraphRecurs,
        /// passing the exclusion and drill arrays through unchanged.
        /// </summary>
        private EventCalendarShareCircle _LoadEntityGraphRecurs(CallContext cntx, int _AssocTypeID, string _EventID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);				
				
                var entityInstance = repo.RepoLoadEntityGraphRecurs(cntx, _AssocTypeID, _EventID, excludedSets, futherDrillSets);

                return entityInstance;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repoFamily.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}

        public List<EventCalendarShareCircle> LoadEntityByNature(CallContext cntx, int _AssocTypeID, string _EventID) 
		{
            #region caching

			if (cntx.DirectDataAccess)
				return _LoadEntityByNature(cntx, _AssocTypeID, _EventID);

            bool lockTaken = false;
            bool writeLock = false;
            bool rethrow = true;
			// Cached under the same two key parts as LoadEntityByKey but a different method name,
			// so the two lookups never share entries.
			string key = Md5Key(String.Concat(String.Concat("LoadEntityByNature", "::", cntx.CacheKey("EventCalendarShareCircle"), "_", _AssocTypeID, "_", _EventID)));
            try
            {
                _lock.EnterReadLock(); lockTaken = true;
                List<EventCalendarShareCircle> result = cache[key] as List<EventCalendarShareCircle>;
				_lock.ExitReadLock(); lockTaken = false;
                if (result == null)
                {
                    _lock.EnterWriteLock(); writeLock = true;
                    result = cache[key] as List<EventCalendarShareCircle>;
                    if (result == null)
                    {
                        rethrow = false;
						result = _LoadEntityByNature(cntx, _AssocTypeID, _EventID);
                        rethrow = true;
	                    int cacheInSeconds = 10;
	                    if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]))
	                        cacheInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["EventCalendarShareCircleCacheTime"]);
	                    if (result != null)
	                    {
							System.Runtime.Caching.CacheItem cacheItem = new System.Runtime.Caching.CacheItem(key);
							cacheItem.Value = result;
	                        var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
	                        cacheItemPolicy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheInSeconds);
	                        cacheItemPolicy.Priority = System.Runtime.Caching.CacheItemPriority.Default;
	                        cache.Add(cacheItem, cacheItemPolicy);
	                    }
                    }
				    _lock.ExitWriteLock(); writeLock = false; // ok
                }
                return result;
            }
            catch (Exception e1)
            {
                if (rethrow)
                {
                    this.HandleException(e1);
                    return null;
                }
                else throw;
            }
            finally
            {
                if (lockTaken) _lock.ExitReadLock();
                else if (writeLock) _lock.ExitWriteLock();
            }

			#endregion caching
			
		}
		
        /// <summary>
        /// Returns the list RepoLookupByNature builds for the given key values; a null list from a
        /// failure is neither cached nor replaced with an empty one.
        /// </summary>
        private List<EventCalendarShareCircle> _LoadEntityByNature(CallContext cntx, int _AssocTypeID, string _EventID) 
		{
            #region instance-repo

            MembershipPlusRepoBase repoFamily = null;
            EventCalendarShareCircleRepoBase repo = null;
            
            try
            {
                repoFamily = datastore;
                cntx.CurrentDBContext = repoFamily;
                RepoLoader.SetupRepoDatabase(cntx, repoFamily);
                repo = repoFamily.CreateEventCalendarShareCircleRepo();
                repo.RDBContext.OpenRepoConnection(cntx);				
				
                var entityInstanceList = repo.RepoLookupByNature(cntx, _AssocTypeID, _EventID);

                return entityInstanceList;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
            finally
            {
                repoFamily.CloseRepoConnection(cntx);
            }
			
			#endregion instance-repo
			
		}
		
        // __________________________________________________Find]

        // [GetNextSorterOps_____________________________________________________

        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
        {
            try
            {
                // The caller's accept-languages are stored in LexicContext before the repository
                // builds sorter options, which can then use them for display text. This call is
                // not cached.
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
                return EventCalendarShareCircleRepoBase.NextSorters(sorters);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
        }
        // GetNextSorterOps_____________________________________________________]

        // [GetNextFilterOps_____________________________________________________

        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
        {
            try
            {
                // Sets the same language context before asking the repository for the filter
                // tokens that may follow the current expression and token text; the result is not
                // cached.
                LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
                return EventCalendarShareCircleRepoBase.NextFilters(qexpr, tkstr);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return null;
            }
        }
        // GetNextFilterOps_____________________________________________________]
    }
}
