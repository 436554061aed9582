/*
 * Serves Communication records to callers with a short-lived shared cache in front of the
 * repository layer. Most public read methods either go straight to a private underscore twin, when
 * the call context asks for direct data access, or build an MD5 cache key and use double-checked
 * locking on the static reader-writer lock and MemoryCache, calling the twin only on a miss. Each
 * twin picks the repository family, sets up the database, opens a connection, runs a single
 * repository call and closes the connection in its finally block. Writes go through
 * AddOrUpdateEntities, DeleteEntities or UpdateEntityComment directly, or through a per-caller
 * UpdateManager that batches queued entities on a background task. Failures go to the abstract
 * HandleException, after which a method returns null, 0, -1 or the context's operation results.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using GarreLix.RDB.Data.MembershipPlus;

////////////////////////////////////////////////////////////////////////

namespace GarreLix.RDB.Data.MembershipPlus
{
//////////////////////////////////////////////////////////////////

public abstract class CommunicationServiceImpl : MarshalByRefObject
{
	/// <summary>
	/// Chooses the repository family for every data call: the instance-level family when one has
	/// been assigned, otherwise the shared MembershipPlusServiceImpl.RepoFamily.
	/// </summary>
	internal MembershipPlusRepoBase datastore
	{
		get {
			if (InstanceRepoFamily == null)
			{
				// The shared family is read while holding a lock on this instance, so concurrent
				// readers of the same instance take turns at this point.
				lock (this)
				{
					return MembershipPlusServiceImpl.RepoFamily;
				}
			}
			return InstanceRepoFamily;
		}
	}
	private MembershipPlusRepoBase ab;
	/// <summary>
	/// When set, every twin method on this instance uses this family instead of the shared one,
	/// because datastore checks it first.
	/// </summary>
	public MembershipPlusRepoBase InstanceRepoFamily
	{
		get { return ab; }
		set { ab = value; }
	}
	/// <summary>
	/// Turns an arbitrary-length composite key into a fixed 32-character lowercase hex string: MD5
	/// yields 16 bytes and each is written with the "x2" format as two hex digits. The input is
	/// UTF-8 encoded first, so the same text always yields the same key.
	/// </summary>
	private static string Md5Key(string s)
	{
		MD5 md5 = MD5.Create();
		byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(s);
		byte[] hash = md5.ComputeHash(inputBytes);

		StringBuilder sb = new StringBuilder();
		foreach (byte b in hash)
			sb.Append(b.ToString("x2"));

		return sb.ToString();
	}
	/// <summary>
	/// Returns set-level information: the entity count under the given filter, plus the list of
	/// sort tokens the repository offers. The result is cached per caller key and filter text.
	/// </summary>
	public CommunicationSet GetSetInfo(CallContext cntx,string filter)
	{
		// Direct access skips both the cache and the lock, so every such call hits the database.
		if(cntx.DirectDataAccess)
			return _GetSetInfo(cntx,filter);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// The method name prefix keeps this key apart from other methods' keys that share the same
		// context and argument text; the context part scopes entries to the caller.
		string cachekey = Md5Key("GetSetInfo::"+ cntx.CacheKey("Communication")
						   + "_" + filter);
		
		try {
			// The lookup runs under the shared read lock so many readers can probe the cache at
			// once.
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			CommunicationSet __res = (cache[cachekey] as CommunicationSet);
			// The read lock is released before the write lock is taken, because
			// ReaderWriterLockSlim cannot upgrade a held read lock to a write lock.
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				// Only one thread at a time can fill a cache entry for any method of this class,
				// since the write lock is static and shared by all keys.
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				// Checked again under the write lock because another thread may have filled the
				// entry between releasing the read lock and acquiring the write lock.
				__res = (cache[cachekey] as CommunicationSet);
				if(__res == null)
				{
					// The twin handles its own exceptions via HandleException; clearing this flag
					// means an exception escaping the twin is rethrown by the catch below instead
					// of being handled a second time.
					CanHandleException = false;
					
					__res = _GetSetInfo(cntx,filter);
					
					CanHandleException = true;

					// The default lifetime is 10 seconds; a numeric CommunicationCacheTime app
					// setting replaces it, and a non-numeric one makes int.Parse throw, which the
					// catch hands to HandleException.
					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					// Absolute expiration means an entry is dropped a fixed number of seconds
					// after it was stored, however often it is read.
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			// Exceptions raised outside the twin (lock, key or cache errors) are handled here and
			// produce null; exceptions from inside the twin are rethrown.
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			// The two flags record which lock is still held when an exception interrupts the
			// sequence, so exactly that one is released.
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Builds a fresh CommunicationSet from the repository. The first sort option, if any, provides
	/// the query provider that parses the filter and counts matching entities; all sort options
	/// become the set's sorter tokens.
	/// </summary>
	private CommunicationSet _GetSetInfo(CallContext cntx,string filter)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			// The order matters: the context receives the repository family before
			// SetupRepoDatabase prepares it, the Communication repository is created from that
			// family, and only then is the connection opened.
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();

			base0.OpenRepoConnection(cntx);
			
			CommunicationSet __set = new CommunicationSet();
			
			__set.Sorters = new List<QToken>();
			List<SortToken> sortOptions = CommunicationRepoBase.GetSortOptions(false);
			// Only the first sort option is used for filtering and counting; when the repository
			// offers none, neither the filter nor EntityCount is applied.
			SortToken st = (sortOptions.Count > 0 ? sortOptions[0] : null);
			
			if (st != null)
			{if (filter != null) {
				IExpressionNode filterExpr = new CommunicationFilter();
				// ParseBlock must hand back the same node it was given; any other node is treated
				// as a parse failure and ends in HandleException with a null result.
				IExpressionNode retExpr = st.Provider.ParseBlock(filterExpr, filter);
				if (retExpr != filterExpr)
					throw (new Exception("filter expression error"));
				((st.Provider as CommunicationRepoBase.QueryProvider)).InitQuery(filterExpr);
				
				// The filter text is stored on the set only when it parsed successfully.
				__set.SetFilter = filter;
			}
				// Counted even when filter is null, in which case the provider has no filter
				// initialised by this method.
				__set.EntityCount = repoFor.RepoQueryItemCount(cntx, st);
			}
			
			
			// Each sort option becomes a QToken carrying its name, display label and entity-access
			// flag, in the repository's order.
			foreach(SortToken sd in sortOptions)
			{QToken tk = new QToken();
				tk.TkName = sd.Name;
				tk.DisplayAs = sd.DisplayLabel;
				tk.IsEntityAccess = sd.IsEntityAccess;
				
				__set.Sorters.Add(tk);
			}
			
			return __set;
		}
		catch (Exception exx)
		{
			HandleException(exx);
			return null;
		}
		finally
		{
			// Runs on success and failure alike, so the connection opened above is always closed
			// before the method returns.
			base0.CloseRepoConnection(cntx);
		}
	}

	///-------------------for update operation's server side manager--------------------------
	internal bool RemoveUpdateManager(string ManagerId)
	{
		// Returns true when the caller has no manager or its queue is empty, and in the second
		// case drops the manager from the table. A manager with pending updates is left in place
		// and false is returned, which keeps its background task looping.
		bool __isEmpty = true;
		// Table changes use the same static write lock as the cache, so they are serialised with
		// cache fills and with EnqueueNewOrUpdateEntities.
		_lock.EnterWriteLock();

		UpdateManager cm = null;
		if(UpdateManagerTable.TryGetValue(ManagerId, out cm))
		{
			__isEmpty = cm.IsQueueEmpty;
			if(__isEmpty)
				UpdateManagerTable.Remove(ManagerId);
		}
		
		_lock.ExitWriteLock();
		return __isEmpty;
	}
	/// <summary>
	/// Static map from CallContext.CallerID to that caller's update manager, shared by every
	/// instance of this class; it is read and changed under the static write lock.
	/// </summary>
	private static Dictionary<string, UpdateManager> UpdateManagerTable = new Dictionary<string, UpdateManager>();
	
	/// <summary>
	/// Holds one caller's queue of pending Communication writes and a background task that flushes
	/// the queue to the database about every ten seconds until it stays empty.
	/// </summary>
	internal class UpdateManager
	{
		/// <summary>
		/// The context stored when the manager was created is reused for every batch write,
		/// including its CallerID for removal from the table.
		/// </summary>
		private CallContext ac;
		object SyncRoot = new object();
		CommunicationServiceImpl svc = null;
		/// <summary>
		/// Used as a start handshake: EnqueueUpdates resets it and blocks until either the new
		/// background task starts running or an already running task is detected.
		/// </summary>
		ManualResetEventSlim evt = new ManualResetEventSlim(false);
		List<Communication> _updates = null;
		/// <summary>
		/// Set at the start of UpdateThread and cleared when its loop ends; together with the task
		/// status it decides whether a new task must be started.
		/// </summary>
		bool IsUpdateThreadRunning = false;
		Task _updateTask = null;

		/// <summary>
		/// Keeps the owning service so batches can be written with its AddOrUpdateEntities.
		/// </summary>
		public UpdateManager(CommunicationServiceImpl svc)
		{
			this.svc = svc;
		}
		public CallContext CContext {
			get { return ac; }
			set { ac = value; }
		}
		/// <summary>
		/// Read under SyncRoot so the answer is consistent with a concurrent enqueue or flush.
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
		/// Created on first access; callers reach it only while holding SyncRoot.
		/// </summary>
		private List<Communication> updates
		{
			get
			{
				if (_updates == null) _updates = new List<Communication>();
				return _updates;
			}
		}
		/// <summary>
		/// Adds entities to the queue, merging each one that matches an entity already queued, then
		/// makes sure a background task is running before returning.
		/// </summary>
		public void EnqueueUpdates(Communication[] entities)
		{
			lock (SyncRoot)
			{
				// Null or empty input returns before touching the event, so no wait takes place.
				if (entities == null || entities.Length == 0) return;

				// Reset before activation so the Wait below blocks until the task (or the else
				// branch) signals.
				evt.Reset();
				List<Communication> findnew = new List<Communication>(entities);

				// For each queued entity, the new entities are scanned for one that
				// IsEntityTheSame reports as the same; the first match is merged in and removed
				// from the candidates, so any new entity merges into at most one queued slot.
				for(int i=0; i<updates.Count; i++)
				{
					int n = findnew.Count;
					for(int k=0; k<n; k++)
					{if (updates[i].IsEntityTheSame(findnew[k])) {
						Communication.MergeChanges(updates[i], findnew[k]);
						// After Communication.MergeChanges is called with the queued and new
						// entities, the new entity takes the queued slot, so the queue never holds
						// two entries for one entity through this path.
						updates[i] = findnew[k];
						findnew.RemoveAt(k);
						
						// Breaking right after RemoveAt keeps the fixed bound n from indexing past
						// the shortened list.
						break;
					}}
				}

				// New entities that matched nothing queued are appended in their given order.
				foreach(Communication v in findnew)
					updates.Add(v);
				
				TryActivateUpdateThread();
				// Blocks while SyncRoot is held; the started task only needs to set the event,
				// which it does before trying to take SyncRoot, so the wait can end.
				evt.Wait();
			}
		}

		/// <summary>
		/// Starts a new task when none has run yet or the last one is no longer in the Running
		/// state; otherwise the existing task will pick up the new items and the waiting enqueue is
		/// released directly.
		/// </summary>
		void TryActivateUpdateThread()
		{
			if (!IsUpdateThreadRunning || (_updateTask != null && _updateTask.Status != TaskStatus.Running))
			{
				_updateTask = new Task(new Action(UpdateThread));
				_updateTask.Start();
			}
			else
				evt.Set();
		}
		/// <summary>
		/// Loop of the background task: wait 5 seconds, write the whole queue as one batch, wait 5
		/// more seconds, then stop only when the queue is empty and the manager could be removed
		/// from the table.
		/// </summary>
		private void UpdateThread()
		{
			IsUpdateThreadRunning = true;
			// Releases the EnqueueUpdates call that is blocked on the event.
			evt.Set();
			while (true)
			{
				// The delay lets further updates accumulate and merge before the batch is written.
				Thread.Sleep(1000 * 5);

				lock (SyncRoot)
				{
					// A fresh CommunicationSet is passed, and the context is the one stored when
					// the manager was created.
					// The queue is cleared only after a successful write; a failed batch stays
					// queued and is written again on the next pass.
					try { svc.AddOrUpdateEntities(CContext, new CommunicationSet(), updates.ToArray()); updates.Clear(); }
					catch { }
				}

				Thread.Sleep(1000 * 5);

				bool isEmpty;
				lock (SyncRoot)
				{
					isEmpty = (updates.Count == 0);
				}
				// An empty queue alone is not enough to stop: RemoveUpdateManager rechecks under
				// the table lock, and if items arrived in between, the manager stays and the loop
				// continues.
				if (isEmpty)
					isEmpty = svc.RemoveUpdateManager(CContext.CallerID);

				if (isEmpty) break;
			}

			// Cleared after the loop so a later enqueue starts a new task.
			IsUpdateThreadRunning = false;
		}
	}
	/// <summary>
	/// Static, so every service instance shares one cache; keys already carry the caller's context
	/// key and the method name.
	/// </summary>
	internal static MemoryCache cache = new MemoryCache("cccache-Communication");
	/// <summary>
	/// Static lock guarding both the cache fills and the update manager table across all instances.
	/// </summary>
	internal static System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();
	//-----------------------------------------------------------------------------

	public void EnqueueNewOrUpdateEntities(CallContext cntx,CommunicationSet set, Communication[] entities)
	{
		// The setting is read from configuration on every call here, unlike the memoised
		// DisableAddOrUpdateOp property; only the exact text "true" disables the operation.
		if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"]))
			if(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true")
				throw new Exception("Add or update is disabled for the service!");

		// The write lock is held through lookup, creation and enqueue, including EnqueueUpdates'
		// wait for its background task, so cache reads on every instance wait until this returns.
		_lock.EnterWriteLock();
		
		UpdateManager cm = null;
		try {
		// One manager per CallerID; later calls from the same caller reuse it and its stored
		// context even if a different context object is passed.
		if(!UpdateManagerTable.TryGetValue(cntx.CallerID, out cm))
		{
			cm = new UpdateManager(this);
			cm.CContext = cntx;
			UpdateManagerTable.Add(cntx.CallerID, cm);
		}
		// The set argument is not used by this path; batches are written later with a fresh
		// CommunicationSet.
		cm.EnqueueUpdates(entities);
		} finally {
		
		_lock.ExitWriteLock();
		}
	}
	////---------------------------------------------------------------------------
	private Nullable<bool> _disableAddOrUpdateOp = null;
	/// <summary>
	/// Reads the DisableAddOrUpdateOp setting once per instance and keeps the result, so later
	/// configuration changes are not seen by this instance.
	/// </summary>
	private bool DisableAddOrUpdateOp
	{
		get {
			if(_disableAddOrUpdateOp == null)
				_disableAddOrUpdateOp = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"])
							  		  && (ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true");
			return (bool)_disableAddOrUpdateOp;
		}
	}
	/// <summary>
	/// Writes each entity through the repository and splits the outcomes into changed and
	/// conflicting lists. With UpdateTransaction set on the context the whole batch commits or
	/// rolls back together; without it each write stands on its own. Returns null after a failure.
	/// </summary>
	public ChangeOpResults<CommunicationUpdateResult> AddOrUpdateEntities(CallContext cntx,CommunicationSet set, Communication[] entities)
	{
		if (DisableAddOrUpdateOp)
			throw new Exception("Add or update is disabled for the service!");

		MembershipPlusRepoBase db = null;
		CommunicationRepoBase repoFor = null;
		try {
			db = datastore;
			cntx.CurrentDBContext = db;
			
			RepoLoader.SetupRepoDatabase(cntx, db);
			repoFor = db.CreateCommunicationRepo();

			// The connection is opened via the repository's RDBContext but closed in the finally
			// block via the family object obtained from datastore.
			repoFor.RDBContext.OpenRepoConnection(cntx);
			if (cntx.UpdateTransaction)
				repoFor.RDBContext.BeginRepoTransaction(cntx);
			
			List<CommunicationUpdateResult> ul = new List<CommunicationUpdateResult>();
			List<CommunicationUpdateResult> cl = new List<CommunicationUpdateResult>();
			
			foreach(Communication e in entities)
			{
				CommunicationUpdateResult __en = repoFor.RepoAddOrUpdate(cntx, e);
				
				// An entity whose result has a ConflictItem goes to ConflictEntities; all others
				// count as changed. Example: three entities with one conflict give two
				// ChangedEntities and one ConflictEntities.
				if (__en.ConflictItem != null) cl.Add(__en);
				else ul.Add(__en);
			}
			
			if (cntx.UpdateTransaction)
				repoFor.RDBContext.CommitRepoAction(cntx);

			// OpMsgs carries whatever operation messages the repository collected in the context
			// during the writes.
			return new ChangeOpResults<CommunicationUpdateResult>()	{
						OpMsgs = cntx.OpResults,
						ChangedEntities = ul.ToArray(),
						ConflictEntities = cl.ToArray()
				};
		}
		catch (Exception ex)
		{
			// Rollback happens only when a transaction was started above, mirroring the begin
			// condition.
			if (cntx.UpdateTransaction)
				repoFor.RDBContext.RollbackRepoAction(cntx);
			HandleException(ex);
			return null;
		}
		finally
		{
			db.CloseRepoConnection(cntx);
		}
	}
	////---------------------------------------------------------------------------

	private Nullable<bool> _disableDeleteOp = null;
	/// <summary>
	/// Reads the DisableDeleteOp setting once per instance and keeps the result; only the exact
	/// text "true" disables deletes.
	/// </summary>
	private bool DisableDeleteOp
	{
		get {
			if(_disableDeleteOp == null)
				_disableDeleteOp = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableDeleteOp"])
							  		  && (ConfigurationManager.AppSettings["DisableDeleteOp"] == "true");
			return (bool)_disableDeleteOp;
		}
	}
	/// <summary>
	/// Removes every given entity inside a single transaction, so either all removals commit or the
	/// whole batch rolls back. The context's operation results are returned on both success and
	/// failure.
	/// </summary>
	public OperationResults DeleteEntities(CallContext cntx,CommunicationSet set, Communication[] entities)
	{
		if (DisableDeleteOp)
			throw new Exception("Delete operation is disabled for the service!");

		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			// Unlike AddOrUpdateEntities, the transaction here is unconditional and does not
			// depend on cntx.UpdateTransaction.
			repoFor.RDBContext.BeginRepoTransaction(cntx);
			foreach(Communication e in entities)
			{
				repoFor.RepoRemove(cntx, e);
			}
			
			repoFor.RDBContext.CommitRepoAction(cntx);
			return cntx.OpResults;
		}
		catch (Exception ex)
		{
			repoFor.RDBContext.RollbackRepoAction(cntx);
			HandleException(ex);
			// On failure the caller still receives cntx.OpResults, which may hold messages
			// recorded before the exception.
			return cntx.OpResults;
		}
		finally
		{
			base0.CloseRepoConnection(cntx);
		}
	}
	
	////---------------------------------------------------------------------------
	public CommunicationPageBlock NextPageBlock(CallContext cntx,CommunicationSet set, QueryExpresion qexpr, Communication prevlast)
	{
		if(cntx.DirectDataAccess)
			return _NextPageBlock(cntx,set, qexpr, prevlast);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// A null query expression contributes an empty segment and a null prevlast contributes the
		// text "null", so the first page and later pages get distinct keys.
		string cachekey = Md5Key("NextPageBlock::"+ cntx.CacheKey("Communication")
						   + "_" + set.CacheKey + "_" + (qexpr == null ? "" : qexpr.CacheKey) + "_" + (prevlast == null ? "null" : prevlast.CacheKey));
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			CommunicationPageBlock __res = (cache[cachekey] as CommunicationPageBlock);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as CommunicationPageBlock);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _NextPageBlock(cntx,set, qexpr, prevlast);
					
					CanHandleException = true;
					
					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Converts the query expression and set into a sort token, then asks the repository for page
	/// blocks that follow prevlast, using the set's page size and page block size.
	/// </summary>
	private CommunicationPageBlock _NextPageBlock(CallContext cntx,CommunicationSet set, QueryExpresion qexpr, Communication prevlast)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			// GetRepoQuery combines the optional query expression with the set into the sort token
			// that every query twin passes to the repository.
			SortToken st = repoFor.GetRepoQuery(qexpr, set);
			return repoFor.RepoGetPageBlocks(cntx, set.PageSize_, st, prevlast, set.PageBlockSize);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}
	////---------------------------------------------------------------------------
	public IEnumerable<Communication> GetPageItems(CallContext cntx,CommunicationSet set, QueryExpresion qexpr, Communication prevlast)
	{
		if(cntx.DirectDataAccess)
			return _GetPageItems(cntx,set, qexpr, prevlast);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// Uses the same key pattern as NextPageBlock with its own prefix, so blocks and items for
		// identical arguments are cached separately.
		string cachekey = Md5Key("GetPageItems::"+ cntx.CacheKey("Communication")
						   + "_" + set.CacheKey + "_" + (qexpr == null ? "" : qexpr.CacheKey) + "_" + (prevlast == null ? "null" : prevlast.CacheKey));
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			IEnumerable<Communication> __res = (cache[cachekey] as IEnumerable<Communication>);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as IEnumerable<Communication>);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _GetPageItems(cntx,set, qexpr, prevlast);
					
					CanHandleException = true;
					
					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Returns one page of entities after prevlast, sized by set.PageSize_, without computing page
	/// blocks.
	/// </summary>
	private IEnumerable<Communication> _GetPageItems(CallContext cntx,CommunicationSet set, QueryExpresion qexpr, Communication prevlast)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			SortToken st = repoFor.GetRepoQuery(qexpr, set);
			return repoFor.RepoGetPageItems(cntx, set.PageSize_, st, prevlast);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}
	////---------------------------------------------------------------------------
	public long QueryEntityCount(CallContext cntx,CommunicationSet set, QueryExpresion qexpr)
	{
		if(cntx.DirectDataAccess)
			return _QueryEntityCount(cntx,set, qexpr);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		string cachekey = Md5Key("QueryEntityCount::"+ cntx.CacheKey("Communication")
						   + "_" + set.CacheKey + "_" + (qexpr == null ? "" : qexpr.CacheKey));
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			// The count is boxed as an object in the cache, so a missing entry is detected as null
			// instead of being confused with a zero count.
			Object __res = (cache[cachekey]);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey]);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _QueryEntityCount(cntx,set, qexpr);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			// Unboxes the cached or freshly computed long; the twin always returns long, so the
			// cast matches.
			return (long)__res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return 0; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Counts entities matching the set and query expression; -1 marks a failure that
	/// HandleException did not turn into an exception.
	/// </summary>
	private long _QueryEntityCount(CallContext cntx,CommunicationSet set, QueryExpresion qexpr)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			SortToken st = repoFor.GetRepoQuery(qexpr, set);
			return repoFor.RepoQueryItemCount(cntx, st);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return -1;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}
	////---------------------------------------------------------------------------
	public IEnumerable<Communication> QueryDatabase(CallContext cntx,CommunicationSet set, QueryExpresion qexpr)
	{
		if(cntx.DirectDataAccess)
			return _QueryDatabase(cntx,set, qexpr);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;

		// Caches the whole result sequence of an unlimited query under a key made of the set and
		// query expression.
		string cachekey = Md5Key("QueryDatabase::"+ cntx.CacheKey("Communication")
						   + "_" + set.CacheKey + "_" + (qexpr == null ? "" : qexpr.CacheKey));

		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			IEnumerable<Communication> __res = (cache[cachekey] as IEnumerable<Communication>);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as IEnumerable<Communication>);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _QueryDatabase(cntx,set, qexpr);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Returns every entity matching the set and query expression with no record limit.
	/// </summary>
	private IEnumerable<Communication> _QueryDatabase(CallContext cntx,CommunicationSet set, QueryExpresion qexpr)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			SortToken st = repoFor.GetRepoQuery(qexpr, set);
			return repoFor.RepoQueryAll(cntx, st);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}
	////---------------------------------------------------------------------------
	public IEnumerable<Communication> QueryDatabaseLimited(CallContext cntx,CommunicationSet set, QueryExpresion qexpr,int maxRecords)
	{
		if(cntx.DirectDataAccess)
			return _QueryDatabaseLimited(cntx,set, qexpr,maxRecords);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;

		// The record limit is part of the key, so the same query with different limits is cached
		// separately.
		string cachekey = Md5Key("QueryDatabaseLimited::"+ cntx.CacheKey("Communication")
						   + "_" + set.CacheKey + "_" + (qexpr == null ? "" : qexpr.CacheKey) + "_max:" + maxRecords);

		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			IEnumerable<Communication> __res = (cache[cachekey] as IEnumerable<Communication>);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as IEnumerable<Communication>);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _QueryDatabaseLimited(cntx,set, qexpr,maxRecords);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Same as _QueryDatabase but passes maxRecords to the repository to cap the number of returned
	/// entities.
	/// </summary>
	private IEnumerable<Communication> _QueryDatabaseLimited(CallContext cntx,CommunicationSet set, QueryExpresion qexpr,int maxRecords)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			SortToken st = repoFor.GetRepoQuery(qexpr, set);
			return repoFor.RepoQueryAll(cntx, st, maxRecords);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}
	
	////---------------------------------------------------------------------------
	public long ConstraintQueryEntityCount(CallContext cntx,CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr)
	{
		if(cntx.DirectDataAccess)
			return _ConstraintQueryEntityCount(cntx,set, constraints, qexpr);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// The constraints key is joined directly to the query expression key with no separator
		// between them.
		string cachekey = Md5Key("ConstraintQueryEntityCount::"+ cntx.CacheKey("Communication")
						   + "_" + set.CacheKey + "_" + constraints.CacheKey + (qexpr == null ? "" : qexpr.CacheKey));
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			Object __res = (cache[cachekey]);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey]);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _ConstraintQueryEntityCount(cntx,set, constraints, qexpr);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return (long)__res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return 0; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Counts entities matching the set and query expression that also satisfy the given
	/// foreign-key constraints.
	/// </summary>
	private long _ConstraintQueryEntityCount(CallContext cntx,CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			SortToken st = repoFor.GetRepoQuery(qexpr, set);
			return repoFor.RepoConstraintQueryCount(cntx, constraints, st);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return -1;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}
	
	////---------------------------------------------------------------------------
	public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx,CommunicationSet set,CommunicationSetConstraints[] cnstSets, QueryExpresion qexpr)
	{
		if(cntx.DirectDataAccess)
			return _ConstraintsFindMatches(cntx,set,cnstSets, qexpr);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// The constraint array contributes one combined key text built by _constraintSetsKey.
		string cachekey = Md5Key("ConstraintsFindMatches::"+ cntx.CacheKey("Communication")
						   + "_" + set.CacheKey + "_" + _constraintSetsKey(cnstSets) + (qexpr == null ? "" : qexpr.CacheKey));
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			ConstraintsPtr[] __res = (cache[cachekey] as ConstraintsPtr[]);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as ConstraintsPtr[]);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _ConstraintsFindMatches(cntx,set,cnstSets, qexpr);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Concatenates each constraint set's cache key followed by ", ". Example: keys "a" and "b"
	/// give "a, b, "; an empty array gives an empty string.
	/// </summary>
	private string _constraintSetsKey(CommunicationSetConstraints[] cnstSets)
	{
		string __retVal = "";
		foreach(CommunicationSetConstraints cnt in cnstSets)
			__retVal += cnt.CacheKey + ", ";
		return __retVal;
	}
	/// <summary>
	/// Asks the repository which of the given constraint sets match entities under the set and
	/// query expression, returning the matches as ConstraintsPtr values.
	/// </summary>
	private ConstraintsPtr[] _ConstraintsFindMatches(CallContext cntx,CommunicationSet set,CommunicationSetConstraints[] cnstSets, QueryExpresion qexpr)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			SortToken st = repoFor.GetRepoQuery(qexpr, set);
			return repoFor.RepoConstraintsFindMatches(cntx, cnstSets, st);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}
	////---------------------------------------------------------------------------
	public IEnumerable<Communication> ConstraintQuery(CallContext cntx,CommunicationSet set,CommunicationSetConstraints constraints, QueryExpresion qexpr)
	{
		if(cntx.DirectDataAccess)
			return _ConstraintQuery(cntx,set,constraints, qexpr);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// Keyed by set, single constraint set and query expression; a null qexpr adds nothing to
		// the key.
		string cachekey = Md5Key("ConstraintQuery::"+ cntx.CacheKey("Communication")
						   + "_" + set.CacheKey + "_" + constraints.CacheKey + (qexpr == null ? "" : qexpr.CacheKey));
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			IEnumerable<Communication> __res = (cache[cachekey] as IEnumerable<Communication>);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as IEnumerable<Communication>);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _ConstraintQuery(cntx,set,constraints, qexpr);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Returns every entity that satisfies both the query and the given constraint set.
	/// </summary>
	private IEnumerable<Communication> _ConstraintQuery(CallContext cntx,CommunicationSet set,CommunicationSetConstraints constraints, QueryExpresion qexpr)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			SortToken st = repoFor.GetRepoQuery(qexpr, set);
			return repoFor.RepoConstraintQueryAll(cntx, constraints, st);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}
	////---------------------------------------------------------------------------
	public IEnumerable<Communication> ConstraintQueryLimited(CallContext cntx,CommunicationSet set,CommunicationSetConstraints constraints, QueryExpresion qexpr,int maxRecords)
	{
		if(cntx.DirectDataAccess)
			return _ConstraintQueryLimited(cntx,set,constraints, qexpr,maxRecords);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// Adds the record limit to the key, as QueryDatabaseLimited does, so different limits
		// never share an entry.
		string cachekey = Md5Key("ConstraintQueryLimited::"+ cntx.CacheKey("Communication")
						   + "_" + set.CacheKey + "_" + constraints.CacheKey + (qexpr == null ? "" : qexpr.CacheKey) + "_max:" + maxRecords);
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			IEnumerable<Communication> __res = (cache[cachekey] as IEnumerable<Communication>);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as IEnumerable<Communication>);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _ConstraintQueryLimited(cntx,set,constraints, qexpr,maxRecords);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Same as _ConstraintQuery but passes maxRecords to cap the result size.
	/// </summary>
	private IEnumerable<Communication> _ConstraintQueryLimited(CallContext cntx,CommunicationSet set,CommunicationSetConstraints constraints, QueryExpresion qexpr,int maxRecords)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			SortToken st = repoFor.GetRepoQuery(qexpr, set);
				return repoFor.RepoConstraintQueryAll(cntx, constraints, st, maxRecords);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}
	
	////---------------------------------------------------------------------------
	public Application_ MaterializeApplication_Ref(CallContext cntx,Communication entity)
	{
		if(cntx.DirectDataAccess)
			return _MaterializeApplication_Ref(cntx, entity);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// The key depends only on the caller context and the entity's own cache key, so every
		// Communication with the same key shares one cached Application_.
		string cachekey = Md5Key("MaterializeApplication_Ref::"+ cntx.CacheKey("Communication")
						   + "_" + entity.CacheKey);
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			Application_ __res = (cache[cachekey] as Application_);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as Application_);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _MaterializeApplication_Ref(cntx, entity);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Loads the Application_ record the given Communication refers to.
	/// </summary>
	private Application_ _MaterializeApplication_Ref(CallContext cntx,Communication entity)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();

			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			return repoFor.LoadUpperApplication_Ref(cntx, entity);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}

	////---------------------------------------------------------------------------
	public CommunicationType MaterializeCommunicationTypeRef(CallContext cntx,Communication entity)
	{
		if(cntx.DirectDataAccess)
			return _MaterializeCommunicationTypeRef(cntx, entity);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// Cached per entity key in the same way as MaterializeApplication_Ref, but under its own
		// method prefix.
		string cachekey = Md5Key("MaterializeCommunicationTypeRef::"+ cntx.CacheKey("Communication")
						   + "_" + entity.CacheKey);
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			CommunicationType __res = (cache[cachekey] as CommunicationType);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as CommunicationType);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _MaterializeCommunicationTypeRef(cntx, entity);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Loads the CommunicationType record the given Communication refers to.
	/// </summary>
	private CommunicationType _MaterializeCommunicationTypeRef(CallContext cntx,Communication entity)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();

			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			return repoFor.LoadUpperCommunicationTypeRef(cntx, entity);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}

	////---------------------------------------------------------------------------
	public User MaterializeUserRef(CallContext cntx,Communication entity)
	{
		if(cntx.DirectDataAccess)
			return _MaterializeUserRef(cntx, entity);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// Cached per entity key with its own prefix, like the other reference loaders.
		string cachekey = Md5Key("MaterializeUserRef::"+ cntx.CacheKey("Communication")
						   + "_" + entity.CacheKey);
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			User __res = (cache[cachekey] as User);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__res == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__res = (cache[cachekey] as User);
				if(__res == null)
				{
					CanHandleException = false;
					
					__res = _MaterializeUserRef(cntx, entity);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					CacheItem itm = new CacheItem(cachekey);
					itm.Value = __res;
					CacheItemPolicy policy = new CacheItemPolicy();
					policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
					policy.Priority = CacheItemPriority.Default;

					cache.Add(itm, policy);
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __res;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Loads the User record the given Communication refers to.
	/// </summary>
	private User _MaterializeUserRef(CallContext cntx,Communication entity)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();

			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			return repoFor.LoadUpperUserRef(cntx, entity);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			repoFor.RDBContext.CloseRepoConnection(cntx);
		}
	}

	////---------------------------------------------------------------------------
	private static Dictionary<string,CommunicationSetConstraintsColl> __dicConstr 
			= new Dictionary<string, CommunicationSetConstraintsColl>();
	
	/// <summary>
	/// Groups matching entities by their ApplicationID, TypeID and UserID foreign keys, counting
	/// items per group, and returns the groups in pages of at most max. Only the first page is
	/// returned directly; later pages are kept in the static __dicConstr under random GUIDs and
	/// fetched by passing that id as nextId.
	/// </summary>
	public CommunicationSetConstraintsColl QuerySetConstraints(CallContext cntx
												   , CommunicationSet set
												   , QueryExpresion qexpr
												   , int max, string nextId)
	{
		CommunicationSetConstraintsColl __c = null;
		// A follow-up request returns the stored page and removes it, so each page id can be
		// redeemed only once; an unknown id yields null.
		if(!string.IsNullOrEmpty(nextId))
		{
			lock (__dicConstr)
			{
			if(__dicConstr.TryGetValue(nextId, out __c))
			{
				__dicConstr.Remove(nextId);
				return __c;
			}
			else return null;
			}
		}
		
		// A set without a filter is refused before any counting.
		if(string.IsNullOrEmpty(set.SetFilter)) throw (new Exception("Unlimited set is not handled."));
		
		__c = new CommunicationSetConstraintsColl();
		// Goes through the cached QueryEntityCount path.
		__c.AllCounts = QueryEntityCount(cntx, set, qexpr);
		
		// Keeps a reference to the first page, since __c is replaced each time a page fills.
		var __cr = __c;
		if(__c.AllCounts > 0)
		{if(((double)__c.AllCounts / (double)set.EntityCount) > 0.05) return __c;
			List<CommunicationSetConstraints> cntx_cnsts = new List<CommunicationSetConstraints>();
			List<CommunicationSetConstraints> cntx_page = new List<CommunicationSetConstraints>();
			
			// Loads every matching entity through the cached QueryDatabase path and scans them
			// once.
			IEnumerable<Communication> __e = QueryDatabase(cntx, set, qexpr);
			
			string pageID = null;
			foreach(Communication e in __e)
			{
				// Each entity is reduced to its three foreign keys; entities with equal keys fall
				// into one group.
				CommunicationSetConstraints existed = new CommunicationSetConstraints()	{
							 	ApplicationIDWrap = new ForeignKeyData<string>() { KeyValue = e.ApplicationID}
							 	,TypeIDWrap = new ForeignKeyData<Int32>() { KeyValue = e.TypeID}
							 	,UserIDWrap = new ForeignKeyData<string>() { KeyValue = e.UserID}
							 }
							 ;
				// Searches all groups seen so far, not only the current page, so a later entity
				// can raise the count of a group already handed out in an earlier page.
				var matchedGroup = cntx_cnsts.Where(n => n.IsTheSameAs(existed)).SingleOrDefault();
				if (matchedGroup == null)
				{
					existed.ItemCount = 1;
					cntx_cnsts.Add(existed);
					cntx_page.Add(existed);

					// When the page reaches max groups it is closed. Example with max 2: groups A
					// and B fill page one, which gets NextPageId g1; a third group C goes into the
					// collection stored under g1. A max of 0 or less closes a page after every new
					// group.
					if (cntx_page.Count >= max)
					{
						pageID = Guid.NewGuid().ToString();
						__c.NextPageId = pageID;
						
						__c.AvailableOnes = cntx_page.ToArray();
						cntx_page = new List<CommunicationSetConstraints>();
						
						// The new page collection is registered before it is filled; its
						// AvailableOnes is set later, either when it fills or after the loop.
						__c = new CommunicationSetConstraintsColl();
						lock (__dicConstr) __dicConstr[pageID] = __c;
					}
				}
				else matchedGroup.ItemCount += 1;
			}
			
			// Whatever groups remain go to the last open page; if the last page had just filled,
			// this stores an empty array in the collection registered under the last id.
			__c.AvailableOnes = cntx_page.ToArray();
		}
		
		// Always the first page, even when the loop produced several; AllCounts is set only on
		// this first collection.
		return __cr;
	}
	////---------------------------------------------------------------------------
	public Communication LoadEntityByKey(CallContext cntx,string _ID)
	{
		if(cntx.DirectDataAccess)
			return _LoadEntityByKey(cntx, _ID);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		// Keyed by caller context and the id.
		string cachekey = Md5Key("LoadEntityByKey::"+ cntx.CacheKey("Communication")
						   + "_" + _ID);
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			Communication __retVal = (cache[cachekey] as Communication);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__retVal == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__retVal = (cache[cachekey] as Communication);
				if(__retVal == null)
				{
					CanHandleException = false;
					
					__retVal = _LoadEntityByKey(cntx, _ID);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					// A null result, such as an id with no entity, is not cached, so later calls
					// retry the database.
					if(__retVal != null)
					{
						CacheItem itm = new CacheItem(cachekey);
						itm.Value = __retVal;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(itm, policy);
					}
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __retVal;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Looks up a single Communication by its primary key.
	/// </summary>
	private Communication _LoadEntityByKey(CallContext cntx,string _ID)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			Communication entity = repoFor.RepoLookupByKey(cntx, _ID);
			return entity;
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			base0.CloseRepoConnection(cntx);
		}
	}
	
	////---------------------------------------------------------------------------
	public Communication LoadEntityGraphRecurs(
							   CallContext cntx
							   , string _ID
							   , EntitySetType[] excludedSets
							   , EntitySetRelation[] futherDrillSets
							   )
	{
		if(cntx.DirectDataAccess)
			return _LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);

		// Encodes the excluded and drill-down sets into the key suffix. Example: null excludedSets
		// and null futherDrillSets give "::ALL::futher::NONE"; excluded A and B with one drill set
		// C whose RelatedSets is null give "::A::B::futher::C>>ALL".
		string esets = "";
		if (excludedSets != null)
			foreach (EntitySetType v in excludedSets) esets += "::" + v.ToString();
		else esets += "::ALL";
		esets += "::futher";
		if (futherDrillSets != null)
			foreach (EntitySetRelation v in futherDrillSets)
		{
			esets += "::" + v.SetType.ToString();
			if (v.RelatedSets != null)
			{
				esets += ">>";
				foreach (EntitySetType v1 in v.RelatedSets) esets += "::" + v1.ToString();
			}
			else esets += ">>ALL";
		}
		else esets += "::NONE";
		
		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		string cachekey = Md5Key("LoadEntityGraphRecurs::"+ cntx.CacheKey("Communication")
						   + "_" + _ID + esets);
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			Communication __retVal = (cache[cachekey] as Communication);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__retVal == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__retVal = (cache[cachekey] as Communication);
				if(__retVal == null)
				{
					CanHandleException = false;
					
					__retVal = _LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					// As with LoadEntityByKey, only non-null graphs are cached.
					if(__retVal != null)
					{
						CacheItem itm = new CacheItem(cachekey);
						itm.Value = __retVal;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(itm, policy);
					}
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __retVal;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Loads the entity with its related entity sets, leaving out excludedSets and following
	/// futherDrillSets, in a single repository call.
	/// </summary>
	private Communication _LoadEntityGraphRecurs(
							   CallContext cntx
							   , string _ID
							   , EntitySetType[] excludedSets
							   , EntitySetRelation[] futherDrillSets
							   )
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			Communication entity = repoFor.RepoLoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
			return entity;
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			base0.CloseRepoConnection(cntx);
		}
	}
	
	////---------------------------------------------------------------------------
	public List<Communication> LoadEntityByNature(CallContext cntx,string _ID)
	{
		// The cached value is a list of entities; a null list from the twin is not cached.
		if(cntx.DirectDataAccess)
			return _LoadEntityByNature(cntx, _ID);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		string cachekey = Md5Key("LoadEntityByKey::"+ cntx.CacheKey("Communication")
						   + "_" + _ID);
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			List<Communication> __retVal = (cache[cachekey] as List<Communication>);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__retVal == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__retVal = (cache[cachekey] as List<Communication>);
				if(__retVal == null)
				{
					CanHandleException = false;
					
					__retVal = _LoadEntityByNature(cntx, _ID);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					if(__retVal != null)
					{
						CacheItem itm = new CacheItem(cachekey);
						itm.Value = __retVal;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(itm, policy);
					}
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __retVal;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Asks the repository for the list of entities for the given id through RepoLookupByNature.
	/// </summary>
	private List<Communication> _LoadEntityByNature(CallContext cntx,string _ID)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			List<Communication> entities = repoFor.RepoLookupByNature(cntx, _ID);
			return entities;
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			base0.CloseRepoConnection(cntx);
		}
	}
	
	////---------------------------------------------------------------------------
	public string LoadEntityComment(CallContext cntx, string _ID)
	{
		if(cntx.DirectDataAccess)
			return _LoadEntityComment(cntx, _ID);

		bool IsReadLocked = false;
		bool IsWriteLocked = false;
		bool CanHandleException = true;
		
		string cachekey = Md5Key("LoadEntityComment::"+ cntx.CacheKey("Communication")
						   + "_" + _ID);
		
		try {
			_lock.EnterReadLock();
			IsReadLocked = true;
			
			// A null result is treated as a miss here and is never stored below, so an entity
			// without a comment is reloaded on every call.
			string __retVal = (cache[cachekey] as string);
			_lock.ExitReadLock();
			IsReadLocked = false;
			
			if(__retVal == null)
			{
				_lock.EnterWriteLock();
				IsWriteLocked = true;

				__retVal = (cache[cachekey] as string);
				if(__retVal == null)
				{
					CanHandleException = false;
					
					__retVal = _LoadEntityComment(cntx, _ID);
					
					CanHandleException = true;

					int cacheTime = 10;
					if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CommunicationCacheTime"]))
						cacheTime = int.Parse(ConfigurationManager.AppSettings["CommunicationCacheTime"]);
					
					if(__retVal != null)
					{
						CacheItem itm = new CacheItem(cachekey);
						itm.Value = __retVal;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(cacheTime);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(itm, policy);
					}
				}

				_lock.ExitWriteLock();
				IsWriteLocked = false;
			}
			return __retVal;
		}
		catch (Exception ex)
		{
			if (CanHandleException) { HandleException(ex); return null; }
			throw;
		}
		finally
		{
			if (IsReadLocked) _lock.ExitReadLock();
			else if (IsWriteLocked) _lock.ExitWriteLock();
		}
	}
	/// <summary>
	/// Fetches an entity's comment text.
	/// </summary>
	private string _LoadEntityComment(CallContext cntx, string _ID)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			Tuple<string,bool> __retVal = repoFor.RepoLoadEntityComment(cntx, _ID);
			// The repository returns text plus a flag; when the flag is false, null is returned
			// instead of the text.
			return (__retVal.Item2 ? __retVal.Item1 : null);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
		finally
		{
			base0.CloseRepoConnection(cntx);
		}
	}
	
	/// <summary>
	/// Writes new comment text for an entity inside its own transaction, rolling back on failure;
	/// nothing is cached and no result is returned.
	/// </summary>
	public void UpdateEntityComment(CallContext cntx, string _ID, string data)
	{
		MembershipPlusRepoBase base0 = null;
		CommunicationRepoBase repoFor = null;
		try {
			base0 = datastore;
			cntx.CurrentDBContext = base0;
			RepoLoader.SetupRepoDatabase(cntx, base0);
			repoFor = base0.CreateCommunicationRepo();
			repoFor.RDBContext.OpenRepoConnection(cntx);
			
			repoFor.RDBContext.BeginRepoTransaction(cntx);
			repoFor.RepoUpdateEntityComment(cntx, _ID, data);
			repoFor.RDBContext.CommitRepoAction(cntx);
		}
		catch (Exception ex)
		{
			repoFor.RDBContext.RollbackRepoAction(cntx);
			HandleException(ex);
		}
		finally
		{
			base0.CloseRepoConnection(cntx);
		}
	}
	
	////---------------------------------------------------------------------------
	public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
	{
		// Needs no database: sets the lexical context's accept-language from the caller before
		// asking the repository for the sort options that may follow the given sorters.
		try
		{
			LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
			return CommunicationRepoBase.NextSorters(sorters);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
	}
	
	/// <summary>
	/// Also database-free; after setting the accept-language, returns the filter tokens that may
	/// follow tkstr within the given query expression.
	/// </summary>
	public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
	{
		try
		{
			LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
			return CommunicationRepoBase.NextFilters(qexpr, tkstr);
		}
		catch (Exception ex)
		{
			HandleException(ex);
			return null;
		}
	}
	//abstract methods-------------------------------------------------------------------------
	internal abstract void HandleException(Exception e);
}

//////////////////////////////////////////////////////////////////

} //namespace

////////////////////////////////////////////////////////////////////////
