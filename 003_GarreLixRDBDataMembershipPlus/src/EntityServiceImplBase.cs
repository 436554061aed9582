using System;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.Caching;
using System.Threading;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// What every operation of an entity service shares, in the form ShortMessageTypeServiceImpl
	/// and CommunicationTypeServiceImpl write out per operation: the repository family, the
	/// short-lived read cache (read lock for hits, write lock and a second look for misses), the
	/// store call pattern (context, connection, HandleException) and the per-caller queue behind
	/// EnqueueNewOrUpdateEntities. TRepo is the entity's repository base, TEntity the entity.
	/// Cache, lock and queue table are static per entity type.
	/// </summary>
	public abstract class EntityServiceImplBase<TRepo, TEntity> : MarshalByRefObject
		where TRepo : class
		where TEntity : class
	{
		abstract internal void HandleException(Exception e);

		/// <summary>
		/// Creates the entity's repository from the store (MembershipPlusRepoBase.CreateXRepo).
		/// </summary>
		internal abstract TRepo CreateRepo(MembershipPlusRepoBase db);

		MembershipPlusRepoBase bc;
		public MembershipPlusRepoBase InstanceRepoFamily {
			get { return bc; }
			set { bc = value; }
		}

		/// <summary>
		/// Falls back to the service-wide MembershipPlusServiceImpl.RepoFamily when no per-instance
		/// repository family is assigned.
		/// </summary>
		internal MembershipPlusRepoBase datastore {
			get {
				if (InstanceRepoFamily == null) {
					lock (this) {
						return MembershipPlusServiceImpl.RepoFamily;
					}
				}
				else {
					return InstanceRepoFamily;
				}
			}
		}

		/// <summary>
		/// The entity name: part of every cache key and of the "&lt;Entity&gt;CacheTime" setting.
		/// </summary>
		internal static readonly string EntityName = typeof(TEntity).Name;

		internal static MemoryCache cache = new MemoryCache ("cccache-" + EntityName);
		internal static ReaderWriterLockSlim _lock = new ReaderWriterLockSlim ();

		static string Md5Key (string s)
		{
			System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create ();
			byte[] hash = md5.ComputeHash (System.Text.Encoding.UTF8.GetBytes (s));
			string r = "";
			foreach (byte b in hash)
				r += b.ToString ("x2");
			return r;
		}

		/// <summary>
		/// Joins the parts of a cache key with "_"; a null part counts as empty.
		/// </summary>
		internal static string Key (params object[] parts)
		{
			string k = "";
			foreach (var p in parts)
				k += "_" + (p == null ? "" : p.ToString ());
			return k;
		}

		/// <summary>
		/// Key suffix of LoadEntityGraphRecurs: "::ALL" for no exclusion list, "::NONE" for no
		/// drill list, ">>ALL" for a drill set without related sets.
		/// </summary>
		internal static string GraphKey (EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			var s = "";
			if (excludedSets != null)
				foreach (var es in excludedSets) s += "::" + es.ToString ();
			else
				s += "::ALL";
			s += "::futher";
			if (futherDrillSets != null) {
				foreach (var fds in futherDrillSets) {
					s += "::" + fds.SetType.ToString ();
					if (fds.RelatedSets != null) {
						s += ">>";
						foreach (var rfds in fds.RelatedSets) s += "::" + rfds.ToString ();
					} else
						s += ">>ALL";
				}
			} else
				s += "::NONE";
			return s;
		}

		/// <summary>
		/// Returns the cached result of op for this key, or loads it (load) and keeps it for
		/// &lt;Entity&gt;CacheTime seconds (10 by default). A null result is not kept. With
		/// cntx.DirectDataAccess the cache is bypassed.
		/// </summary>
		internal T Cached<T> (CallContext cntx, string op, string key, Func<T> load) where T : class
		{
			if (cntx.DirectDataAccess)
				return load ();

			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			var cache_key = Md5Key (op + "::" + cntx.CacheKey (EntityName) + key);
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entity = cache [cache_key] as T;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key] as T;
					if (entity == null) {
						// The loaders route their own errors through HandleException already.
						throwUpwards = false;
						entity = load ();
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (ConfigurationManager.AppSettings [EntityName + "CacheTime"]))
							SecondsToCache = int.Parse (ConfigurationManager.AppSettings [EntityName + "CacheTime"]);
						if (entity != null) {
							var cacheItem = new CacheItem (cache_key);
							cacheItem.Value = entity;
							CacheItemPolicy cip = new CacheItemPolicy ();
							cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
							cip.Priority = CacheItemPriority.Default;
							cache.Add (cacheItem, cip);
						}
					}
					_lock.ExitWriteLock ();
					lockIsHeld = false;
				}
				return entity;
			}
			catch (Exception e) {
				if (throwUpwards) {
					HandleException (e);
					return null;
				}
				else
					throw;
			}
			finally {
				if (mustExit)
					_lock.ExitReadLock ();
				else if (lockIsHeld)
					_lock.ExitWriteLock ();
			}
		}

		/// <summary>
		/// Cached for counts (kept boxed).
		/// </summary>
		internal long CachedCount (CallContext cntx, string op, string key, Func<long> load)
		{
			var r = Cached<object> (cntx, op, key, () => load ());
			return r == null ? 0 : (long)r;
		}

		/// <summary>
		/// One store call: points the context at the store, creates the repository, opens the
		/// connection, runs op and closes the connection. A failure goes to HandleException and
		/// gives failed.
		/// </summary>
		internal T Run<T> (CallContext cntx, Func<TRepo, T> op, T failed = default(T))
		{
			return Run (cntx, false, op, failed);
		}

		/// <summary>
		/// As Run; with transaction set, op runs inside a repository transaction that is rolled
		/// back when it fails.
		/// </summary>
		internal T Run<T> (CallContext cntx, bool transaction, Func<TRepo, T> op, T failed)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				TRepo repo = CreateRepo (MemberPlusDSB);
				MemberPlusDSB.OpenRepoConnection (cntx);
				if (!transaction)
					return op (repo);
				MemberPlusDSB.BeginRepoTransaction (cntx);
				T r = op (repo);
				MemberPlusDSB.CommitRepoAction (cntx);
				return r;
			}
			catch (Exception e) {
				if (transaction)
					MemberPlusDSB.RollbackRepoAction (cntx);
				HandleException (e);
				return failed;
			}
			finally {
				MemberPlusDSB.CloseRepoConnection (cntx);
			}
		}

		/// <summary>
		/// Run for an operation without result.
		/// </summary>
		internal void Run (CallContext cntx, bool transaction, Action<TRepo> op)
		{
			Run<object> (cntx, transaction, r => { op (r); return null; }, null);
		}

		/// <summary>
		/// Text and blob fields: the repository gives (value, loaded); only a loaded value is
		/// returned.
		/// </summary>
		internal static T Loaded<T> (Tuple<T, bool> r) where T : class
		{
			return r.Item2 ? r.Item1 : null;
		}

		/// <summary>
		/// The follow-up pages of QuerySetConstraints, shared by all requests: a page is taken out
		/// once by its id.
		/// </summary>
		internal static T TakePage<T> (Dictionary<string, T> pages, string id) where T : class
		{
			T c;
			lock (pages)
				if (pages.TryGetValue (id, out c))
					pages.Remove (id);
			return c;
		}

		internal static void KeepPage<T> (Dictionary<string, T> pages, string id, T c)
		{
			lock (pages)
				pages [id] = c;
		}

		/// <summary>
		/// The sort tokens of the set information.
		/// </summary>
		internal static List<QToken> SetSorters (List<SortToken> options)
		{
			var l = new List<QToken> ();
			foreach (SortToken op in options)
				l.Add (new QToken { TkName = op.Name, DisplayAs = op.DisplayLabel, IsEntityAccess = op.IsEntityAccess });
			return l;
		}

		/// <summary>
		/// The default sorter, if any; a given filter must parse into the empty filter node as a
		/// whole and then sets up the query.
		/// </summary>
		internal static SortToken ParseSetFilter (List<SortToken> options, IExpressionNode emptyFilter, string filter, Action<SortToken, IExpressionNode> initQuery)
		{
			SortToken defaultTkn = options.Count > 0 ? options [0] : null;
			if (defaultTkn != null && filter != null) {
				IExpressionNode en = defaultTkn.Provider.ParseBlock (emptyFilter, filter);
				if (en != emptyFilter)
					throw new Exception ("filter expression error");
				initQuery (defaultTkn, emptyFilter);
			}
			return defaultTkn;
		}

		/// <summary>
		/// Query composer options (GetNextSorterOps / GetNextFilterOps) in the caller's language.
		/// </summary>
		internal T WithLang<T> (CallContext cntx, Func<T> op) where T : class
		{
			try {
				LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
				return op ();
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
		}

		/// <summary>
		/// Read once per instance.
		/// </summary>
		bool? _disableAddOrUpdateOp = null;
		internal bool DisableAddOrUpdateOp {
			get {
				if (!_disableAddOrUpdateOp.HasValue)
					_disableAddOrUpdateOp = ConfigurationManager.AppSettings ["DisableAddOrUpdateOp"] == "true";
				return _disableAddOrUpdateOp.Value;
			}
		}

		bool? _disableDeleteOp = null;
		internal bool DisableDeleteOp {
			get {
				if (!_disableDeleteOp.HasValue)
					_disableDeleteOp = ConfigurationManager.AppSettings ["DisableDeleteOp"] == "true";
				return _disableDeleteOp.Value;
			}
		}

		/// <summary>
		/// Adds or updates each entity (inside a transaction when cntx.UpdateTransaction is set) and
		/// splits the results into conflicts and changes.
		/// </summary>
		internal ChangeOpResults<TResult> AddOrUpdate<TResult> (CallContext cntx, TEntity[] entities, Func<TRepo, TEntity, TResult> addOrUpdate, Func<TResult, bool> isConflict) where TResult : class
		{
			if (DisableAddOrUpdateOp)
				throw new Exception ("Add or update is disabled for the service!");
			return Run (cntx, cntx.UpdateTransaction, repo => {
				List<TResult> changed = new List<TResult> ();
				List<TResult> conflicted = new List<TResult> ();
				foreach (var e in entities) {
					var r = addOrUpdate (repo, e);
					if (isConflict (r))
						conflicted.Add (r);
					else
						changed.Add (r);
				}
				ChangeOpResults<TResult> result = new ChangeOpResults<TResult> ();
				result.OpMsgs = cntx.OpResults;
				result.ChangedEntities = changed.ToArray ();
				result.ConflictEntities = conflicted.ToArray ();
				return result;
			}, null);
		}

		/// <summary>
		/// Deletes all the entities in one transaction.
		/// </summary>
		internal OperationResults Delete (CallContext cntx, TEntity[] entities, Action<TRepo, TEntity> remove)
		{
			if (DisableDeleteOp)
				throw new Exception ("Delete operation is disabled for the service!");
			Run (cntx, true, repo => {
				foreach (var e in entities)
					remove (repo, e);
			});
			return cntx.OpResults;
		}

		/// <summary>
		/// Maps CallerID to its pending update queue; guarded by _lock.
		/// </summary>
		static Dictionary<String, UpdateManager> UpdateManagerTable = new Dictionary<string, UpdateManager> ();

		internal bool RemoveUpdateManager (string ManagerId)
		{
			bool remove = true;
			_lock.EnterWriteLock ();
			UpdateManager m = null;
			if (UpdateManagerTable.TryGetValue (ManagerId, out m)) {
				remove = m.IsQueueEmpty;
				if (remove)
					UpdateManagerTable.Remove (ManagerId);
			}
			_lock.ExitWriteLock ();
			return remove;
		}

		/// <summary>
		/// Queues entities of a caller for a later background write (write, e.g.
		/// AddOrUpdateEntities). Queued entities that are the same entity are merged.
		/// </summary>
		internal void Enqueue (CallContext cntx, TEntity[] entities, Func<TEntity, TEntity, bool> same, Action<TEntity, TEntity> merge, Action<CallContext, TEntity[]> write)
		{
			if (DisableAddOrUpdateOp)
				throw new Exception ("Add or update is disabled for the service!");
			_lock.EnterWriteLock ();
			try {
			UpdateManager u = null;
			if (!UpdateManagerTable.TryGetValue (cntx.CallerID, out u)) {
				u = new UpdateManager (this, same, merge, write);
				u.CContext = cntx;
				UpdateManagerTable.Add (cntx.CallerID, u);
			}
			u.EnqueueUpdates (entities);
			} finally {
				_lock.ExitWriteLock ();
			}
		}

		/// <summary>
		/// Per-caller queue written by a background task: it waits 5 s, writes the whole queue,
		/// waits 5 s more and ends once the queue stayed empty. A batch whose write fails stays
		/// queued and is written again on the next pass.
		/// </summary>
		internal class UpdateManager {
			public CallContext CContext { get; set; }
			EntityServiceImplBase<TRepo, TEntity> svc;
			Func<TEntity, TEntity, bool> same;
			Action<TEntity, TEntity> merge;
			Action<CallContext, TEntity[]> write;

			public UpdateManager (EntityServiceImplBase<TRepo, TEntity> svc, Func<TEntity, TEntity, bool> same, Action<TEntity, TEntity> merge, Action<CallContext, TEntity[]> write)
			{
				this.svc = svc;
				this.same = same;
				this.merge = merge;
				this.write = write;
			}

			object SyncRoot = new object ();
			List<TEntity> updates = new List<TEntity> ();
			ManualResetEventSlim evt = new ManualResetEventSlim (false);
			System.Threading.Tasks.Task _updateTask = null;
			bool IsUpdateThreadRunning = false;

			public bool IsQueueEmpty {
				get {
					lock (SyncRoot) {
						return updates.Count == 0;
					}
				}
			}

			public void EnqueueUpdates (TEntity[] entities)
			{
				lock (SyncRoot) {
					if (entities == null || entities.Length == 0)
						return;
					evt.Reset ();
					var q = new List<TEntity> (entities);
					for (var i = 0; i < updates.Count; i++) {
						for (var j = 0; j < q.Count; j++) {
							if (same (updates [i], q [j])) {
								merge (updates [i], q [j]);
								updates [i] = q [j];
								q.RemoveAt (j);
								break;
							}
						}
					}
					updates.AddRange (q);
					if (!IsUpdateThreadRunning || (_updateTask != null && _updateTask.Status != System.Threading.Tasks.TaskStatus.Running)) {
						_updateTask = new System.Threading.Tasks.Task (UpdateThread);
						_updateTask.Start ();
					}
					else
						evt.Set ();
					evt.Wait ();
				}
			}

			void UpdateThread ()
			{
				IsUpdateThreadRunning = true;
				evt.Set ();
				while (true) {
					Thread.Sleep (5000);
					lock (SyncRoot) {
						try {
							write (CContext, updates.ToArray ());
							updates.Clear ();
						}
						catch {
						}
					}
					Thread.Sleep (5000);
					var willEnd = false;
					lock (SyncRoot)
						willEnd = updates.Count == 0;
					if (willEnd)
						willEnd = svc.RemoveUpdateManager (CContext.CallerID);
					if (willEnd) break;
				}
				IsUpdateThreadRunning = false;
			}
		}
	}
}
