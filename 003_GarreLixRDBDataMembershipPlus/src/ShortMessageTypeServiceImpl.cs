/*
 * Gives cached, repository-backed access to ShortMessageType records and queues background writes
 * per caller. Each public read builds an MD5 key from the operation name, the call context and its
 * arguments, and looks it up in a shared MemoryCache under a shared reader-writer lock. On a miss
 * it calls the matching underscore method, which opens a repository connection, makes one
 * repository call and closes the connection, and then stores the result for a configurable number
 * of seconds; DirectDataAccess on the context skips the cache. Writes and deletes go straight to
 * the repository. EnqueueNewOrUpdateEntities instead merges entities into a per-caller
 * UpdateManager, whose background task flushes them through AddOrUpdateEntities and unregisters
 * itself once its queue stays empty.
 */
using System;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Runtime;
using System.Text;
using System.Runtime.CompilerServices;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Abstract base that a subclass completes by supplying HandleException. Most methods pass
	/// caught errors to it and then return a fallback value (null, 0, -1 or the context's
	/// OpResults) instead of throwing, unless HandleException itself throws.
	/// </summary>
	public abstract class ShortMessageTypeServiceImpl : MarshalByRefObject
	{
		/// <summary>
		/// Receives the exceptions the methods catch; whether an error reaches callers depends on
		/// the implementation, since the calling method returns its fallback right after this
		/// returns.
		/// </summary>
		abstract internal void HandleException(Exception e);
		MembershipPlusRepoBase bc;
		/// <summary>
		/// When assigned, this instance's repository family replaces the shared one that datastore
		/// otherwise falls back to.
		/// </summary>
		public MembershipPlusRepoBase InstanceRepoFamily {
			get { return bc; }
			set { bc = value; }
		}

		/// <summary>
		/// Repository family used by every data method: the instance's own when set, else the
		/// static MembershipPlusServiceImpl.RepoFamily, read while holding a lock on this instance.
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
		/// Hashes the UTF-8 bytes of a composite key string with MD5 and writes the 16-byte digest
		/// as 32 lowercase hex characters, two per byte (a byte of 10 becomes "0a"), so cache keys
		/// have a fixed length however long the arguments are.
		/// </summary>
		static string Md5Key (string s)
		{
			System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create ();
			byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes (s);
			byte[] hash = md5.ComputeHash (inputBytes);

			// Convert the byte array to hexadecimal string
			string r = "";
			foreach (byte b in hash) {
				r += b.ToString ("x2");
			}
			return r;
		}

		/// <summary>
		/// Returns the set descriptor (sorters, filter, entity count) for an optional filter, going
		/// through the shared cache unless the context asks for direct data access.
		/// </summary>
		public ShortMessageTypeSet GetSetInfo (CallContext cntx, string filter)
		{
			if (cntx.DirectDataAccess)
				return _GetSetInfo (cntx, filter);
			
			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			// The key joins the operation name, the context's per-entity cache key and the filter;
			// a null filter adds nothing after the underscore.
			var cache_key = Md5Key ("GetSetInfo::" + cntx.CacheKey ("ShortMessageType") + "_" + filter);
			// Double-checked lookup: a read lock for the fast path, then on a miss a write lock
			// and a second lookup, because another thread may have filled the entry between the
			// two locks. Since _lock is static, filling a miss blocks the cache reads of every
			// method on every instance while the query runs.
			try {
				_lock.EnterReadLock ();
				// mustExit and lockIsHeld tell the finally block which lock, if any, is still held
				// when an exception leaves the try.
				mustExit = true;
				var entity = cache [cache_key] as ShortMessageTypeSet;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key] as ShortMessageTypeSet;
					if (entity == null) {
						// throwUpwards is false only while the inner query runs, so an exception
						// escaping it, such as one thrown by HandleException inside the inner
						// method, is rethrown as is rather than passed to HandleException a second
						// time.
						throwUpwards = false;
						entity = _GetSetInfo (cntx, filter);
						throwUpwards = true;
						// Entries live 10 seconds unless the ShortMessageTypeCacheTime app setting
						// is non-empty; a value of 60 makes them live a minute, and a non-numeric
						// value makes int.Parse throw, which ends in HandleException and a null
						// result.
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
						cacheItem.Value = entity;
						System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
						// Absolute expiry means hits do not extend an entry's life; since the
						// write methods here do not touch the cache, reads may return results up
						// to that many seconds old.
						cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
						cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
						cache.Add (cacheItem, cip);
					}
					_lock.ExitWriteLock ();
					lockIsHeld = false;
				}
				return entity;
			}
			catch (Exception e) {
				// Errors outside the inner query, in the cache or the settings path, go to
				// HandleException and become a null result.
				if (throwUpwards) {
					HandleException (e);
					return null;
				}
				else
					throw;
			}
			finally {
				// Releases the read lock if the exception came while it was held, or the write
				// lock if that was held; on the normal path both flags are already false, so no
				// lock is released twice.
				if (mustExit)
					_lock.ExitReadLock ();
				else if (lockIsHeld)
					_lock.ExitWriteLock ();
			}

		}

		/// <summary>
		/// Builds the descriptor from the repository's sort options: the first option acts as the
		/// default token for checking the filter and counting rows, and every option becomes a
		/// QToken in Sorters in the order the repository gives.
		/// </summary>
		ShortMessageTypeSet _GetSetInfo (CallContext cntx, string filter)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;

			try {
				MemberPlusDSB = datastore;
				// Every data method stores the family on the context and then passes both to
				// RepoLoader.SetupRepoDatabase before creating its repository, in this order.
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();

				MemberPlusDSB.OpenRepoConnection (cntx);

				ShortMessageTypeSet ss = new ShortMessageTypeSet ();
				ss.Sorters = new List<QToken> ();

				List<SortToken> options = ShortMessageTypeRepoBase.GetSortOptions ();
				SortToken defaultTkn = options.Count > 0 ? options [0]: null;
				if (defaultTkn != null) {
					// A filter must parse into exactly the filter object passed in; any other
					// returned node is rejected with an exception, which ends in HandleException
					// and a null result.
					if (filter != null) {
						ShortMessageTypeFilter emptyFilter = new ShortMessageTypeFilter ();
						IExpressionNode en = defaultTkn.Provider.ParseBlock (emptyFilter, filter);
						if (en != emptyFilter)
							throw new Exception ("filter expression error");
						(defaultTkn.Provider as ShortMessageTypeRepoBase.QueryProvider).InitQuery (emptyFilter);
						ss.SetFilter = filter;
					}
					// EntityCount keeps its default when the repository offers no sort options,
					// because the count needs a token.
					ss.EntityCount = ShortMessageType.RepoQueryItemCount (cntx, defaultTkn);
				}

				foreach (SortToken op in options) {
					QToken tkn = new QToken ();
					tkn.TkName = op.Name;
					tkn.DisplayAs = op.DisplayLabel;
					tkn.IsEntityAccess = op.IsEntityAccess;
					ss.Sorters.Add (tkn);
				}

				return ss;
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
				// The connection is closed on every path, including after HandleException.
				MemberPlusDSB.CloseRepoConnection (cntx);
			}
		}

		/// <summary>
		/// Static, so one UpdateManager per caller ID is shared by all instances; it is read and
		/// changed only while the static write lock is held.
		/// </summary>
		static Dictionary<String, UpdateManager> UpdateManagerTable = new Dictionary<string, UpdateManager> ();

		/// <summary>
		/// Called by a manager's worker when its queue looks empty. Returns true, removing the
		/// entry, only if that manager's queue is still empty under the write lock, and also true
		/// when no manager is registered under the ID. Because enqueues happen under the same lock,
		/// entities added after the worker's own check make this return false and keep the worker
		/// running.
		/// </summary>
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
		/// Queues entities for a later background write instead of writing them now. A caller's
		/// first call creates its UpdateManager and fixes the CallContext that every flush for that
		/// caller ID will use.
		/// </summary>
		public void EnqueueNewOrUpdateEntities (CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities)
		{

			// Reads the setting on every call, unlike AddOrUpdateEntities which keeps it per
			// instance; only the exact lowercase string "true" disables.
			if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["DisableAddOrUpdateOp"])
			    && System.Configuration.ConfigurationManager.AppSettings ["DisableAddOrUpdateOp"] == "true")
				throw new Exception ("Add or update is disabled for the service!");
			
			// The write lock is held through EnqueueUpdates, which can block until the worker task
			// has started, so RemoveUpdateManager cannot retire this caller's manager between the
			// lookup and the enqueue.
			_lock.EnterWriteLock ();
			try {
			UpdateManager u = null;
			if (!UpdateManagerTable.TryGetValue (cntx.CallerID, out u)) {
				u = new UpdateManager (this);
				u.CContext = cntx;
				UpdateManagerTable.Add (cntx.CallerID, u);
			}
			u.EnqueueUpdates (entities);
			} finally {
				_lock.ExitWriteLock ();
			}
		}

		/// <summary>
		/// Read from configuration once per instance on first use; later changes to the setting are
		/// not seen by this instance.
		/// </summary>
		bool? _disableAddOrUpdateOp = null;
		bool DisableAddOrUpdateOp {
			get {
				if (!_disableAddOrUpdateOp.HasValue) {
					_disableAddOrUpdateOp = !String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["DisableAddOrUpdateOp"]) && System.Configuration.ConfigurationManager.AppSettings ["DisableAddOrUpdateOp"] == "true";
				}
				return _disableAddOrUpdateOp.Value;
			}
		}
		/// <summary>
		/// Writes each entity through the repository and splits the per-entity results by whether
		/// the repository reported a conflicting item: with three entities of which one conflicts,
		/// ChangedEntities gets two results and ConflictEntities one. The disabled check throws
		/// before the try, so that exception reaches the caller rather than HandleException.
		/// </summary>
		public ChangeOpResults<ShortMessageTypeUpdateResult> AddOrUpdateEntities (CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities)
		{
			if (DisableAddOrUpdateOp)
				throw new Exception ("Add or update is disabled for the service!");
			
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);

				// A transaction is used only when the context asks for it; without one, entities
				// already written stay written if a later one fails.
				if (cntx.UpdateTransaction)
					ShortMessageType.RDBContext.BeginRepoTransaction (cntx);

				List <ShortMessageTypeUpdateResult> changed = new List<ShortMessageTypeUpdateResult>();
				List <ShortMessageTypeUpdateResult> conflicted = new List<ShortMessageTypeUpdateResult>();
				foreach (var e in entities) {					
					var r = ShortMessageType.RepoAddOrUpdate (cntx, e);
					if (r.ConflictItem != null)
						conflicted.Add (r);
					else
						changed.Add (r);
				}

				if (cntx.UpdateTransaction)
					ShortMessageType.RDBContext.CommitRepoAction (cntx);
				ChangeOpResults<ShortMessageTypeUpdateResult> result = new ChangeOpResults<ShortMessageTypeUpdateResult>();
				// OpMsgs carries whatever messages the repository calls left on the context.
				result.OpMsgs = cntx.OpResults;
				result.ChangedEntities = changed.ToArray ();
				result.ConflictEntities = conflicted.ToArray ();
				return result;
			}
			catch (Exception e) {
				// Rolls back only when a transaction was begun, then reports through
				// HandleException and returns null.
				if (cntx.UpdateTransaction)
					ShortMessageType.RDBContext.RollbackRepoAction (cntx);
				HandleException (e);
				return null;
			}
			finally {
				MemberPlusDSB.CloseRepoConnection (cntx);
			}
		}

		bool? _disableDeleteOp = null;
		/// <summary>
		/// Same once-per-instance reading as DisableAddOrUpdateOp, for the DisableDeleteOp setting.
		/// </summary>
		bool DisableDeleteOp {
			get {
				if (!_disableDeleteOp.HasValue) {
					_disableDeleteOp = !String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["DisableDeleteOp"]) && System.Configuration.ConfigurationManager.AppSettings ["DisableDeleteOp"] == "true";
				}
				return _disableDeleteOp.Value;
			}
		}
		/// <summary>
		/// Removes all given entities in one transaction whatever UpdateTransaction says, so either
		/// every removal commits or, on any exception, all are rolled back; in both cases the
		/// context's OpResults is returned.
		/// </summary>
		public OperationResults DeleteEntities (CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities)
		{
			if (DisableDeleteOp)
				throw new Exception ("Delete operation is disabled for the service!");

			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;

			try {

				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);

				ShortMessageType.RDBContext.BeginRepoTransaction (cntx);

				foreach (var e in entities) {
					ShortMessageType.RepoRemove (cntx, e);
				}
				ShortMessageType.RDBContext.CommitRepoAction (cntx);
				return cntx.OpResults;
			}
			catch (Exception e) {
				ShortMessageType.RDBContext.RollbackRepoAction (cntx);
				HandleException (e);
				return cntx.OpResults;
			}
			finally {
				MemberPlusDSB.CloseRepoConnection (cntx);
			}
		}

		/// <summary>
		/// Cached page-block lookup; the key includes the set, the query expression (empty when
		/// null) and the previous page's last item, written as the literal "null" for the first
		/// block, so each position in a paging sequence is cached separately.
		/// </summary>
		public ShortMessageTypePageBlock NextPageBlock (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast)
		{
			if (cntx.DirectDataAccess)
				return _NextPageBlock (cntx, set, qexpr, prevlast);

			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			var cache_key = Md5Key ("NextPageBlock::" + cntx.CacheKey ("ShortMessageType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : "") + "_" + (prevlast == null ? "null" : prevlast.CacheKey));
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entity = cache [cache_key] as ShortMessageTypePageBlock;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key] as ShortMessageTypePageBlock;
					if (entity == null) {
						throwUpwards = false;
						entity = _NextPageBlock (cntx, set, qexpr, prevlast);
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
						cacheItem.Value = entity;
						System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
						cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
						cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
						cache.Add (cacheItem, cip);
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
		/// Turns the query expression and set into a sort token, then asks the repository for page
		/// blocks after prevlast, sized by the set's PageSize_ and PageBlockSize.
		/// </summary>
		ShortMessageTypePageBlock _NextPageBlock (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);
				SortToken tkn = ShortMessageType.GetRepoQuery (qexpr, set);
				return ShortMessageType.RepoGetPageBlocks (cntx, set.PageSize_, tkn, prevlast, set.PageBlockSize);
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
				ShortMessageType.RDBContext.CloseRepoConnection (cntx);
			}
		}

		/// <summary>
		/// Cached retrieval of one page of items after prevlast, keyed like NextPageBlock but under
		/// its own operation name.
		/// </summary>
		public IEnumerable< ShortMessageType > GetPageItems (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast)
		{
			if (cntx.DirectDataAccess)
				return _GetPageItems (cntx, set, qexpr, prevlast);
			
			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			var cache_key = Md5Key ("GetPageItems::" + cntx.CacheKey ("ShortMessageType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : "") + "_" + (prevlast == null ? "null" : prevlast.CacheKey));
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entity = cache [cache_key] as IEnumerable<ShortMessageType>;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key] as IEnumerable<ShortMessageType>;
					if (entity == null) {
						throwUpwards = false;
						entity = _GetPageItems (cntx, set, qexpr, prevlast);
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
						cacheItem.Value = entity;
						System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
						cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
						cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
						cache.Add (cacheItem, cip);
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
		/// Same token construction as _NextPageBlock, but returns the items of a single page of
		/// set.PageSize_ after prevlast.
		/// </summary>
		IEnumerable< ShortMessageType > _GetPageItems (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);
				SortToken tkn = ShortMessageType.GetRepoQuery (qexpr, set);
				return ShortMessageType.RepoGetPageItems (cntx, set.PageSize_, tkn, prevlast);
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
				ShortMessageType.RDBContext.CloseRepoConnection (cntx);
			}
		}

		/// <summary>
		/// The count is stored boxed as an object, so the lookup uses no as cast and the value is
		/// unboxed to Int64 on return; errors on this outer path yield 0 after HandleException.
		/// </summary>
		public Int64 QueryEntityCount (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr)
		{
			if (cntx.DirectDataAccess)
				return _QueryEntityCount (cntx, set, qexpr);
			
			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			var cache_key = Md5Key ("QueryEntityCount::" + cntx.CacheKey ("ShortMessageType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : ""));
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entity = cache [cache_key];
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key];
					if (entity == null) {
						throwUpwards = false;
						entity = _QueryEntityCount (cntx, set, qexpr);
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
						cacheItem.Value = entity;
						System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
						cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
						cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
						cache.Add (cacheItem, cip);
					}
					_lock.ExitWriteLock ();
					lockIsHeld = false;
				}
				return (Int64)entity;
			}
			catch (Exception e) {
				if (throwUpwards) {
					HandleException (e);
					return 0;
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
		/// Counts the rows matched by the token built from qexpr and set; returns -1 after
		/// HandleException.
		/// </summary>
		Int64 _QueryEntityCount (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);
				SortToken tkn = ShortMessageType.GetRepoQuery (qexpr, set);
				return ShortMessageType.RepoQueryItemCount (cntx, tkn);
			}
			catch (Exception e) {
				HandleException (e);
				return -1;
			}
			finally {
				ShortMessageType.RDBContext.CloseRepoConnection (cntx);
			}
		}
		/// <summary>
		/// Cached retrieval of every entity matching the query, with no row limit.
		/// </summary>
		public IEnumerable< ShortMessageType > QueryDatabase (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr)
		{
			if (cntx.DirectDataAccess)
				return _QueryDatabase (cntx, set, qexpr);
			
			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			var cache_key = Md5Key ("QueryDatabase::" + cntx.CacheKey ("ShortMessageType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : ""));
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entity = cache [cache_key] as IEnumerable<ShortMessageType>;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key] as IEnumerable<ShortMessageType>;
					if (entity == null) {
						throwUpwards = false;
						entity = _QueryDatabase (cntx, set, qexpr);
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
						cacheItem.Value = entity;
						System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
						cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
						cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
						cache.Add (cacheItem, cip);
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
		/// Runs RepoQueryAll with the token built from qexpr and set.
		/// </summary>
		IEnumerable< ShortMessageType > _QueryDatabase (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);
				SortToken tkn = ShortMessageType.GetRepoQuery (qexpr, set);
				return ShortMessageType.RepoQueryAll (cntx, tkn);
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
				ShortMessageType.RDBContext.CloseRepoConnection (cntx);
			}
		}

		/// <summary>
		/// Like QueryDatabase but capped at maxRecords; the cap enters the key as "_max:" plus the
		/// number, so the same query with limits 10 and 20 is cached as two entries.
		/// </summary>
		public IEnumerable<ShortMessageType> QueryDatabaseLimited (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, Int32 maxRecords)
		{
			if (cntx.DirectDataAccess)
				return _QueryDatabaseLimited (cntx, set, qexpr, maxRecords);
			
			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			var cache_key = Md5Key ("QueryDatabaseLimited::" + cntx.CacheKey ("ShortMessageType") + "_" + set.CacheKey + "_" + (qexpr != null ? qexpr.CacheKey : "") + "_max:" + maxRecords);
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entity = cache [cache_key] as IEnumerable< ShortMessageType >;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key] as IEnumerable< ShortMessageType >;
					if (entity == null) {
						throwUpwards = false;
						entity = _QueryDatabaseLimited (cntx, set, qexpr, maxRecords);
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
						cacheItem.Value = entity;
						System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
						cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
						cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
						cache.Add (cacheItem, cip);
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
		/// Passes maxRecords to the RepoQueryAll overload that takes a limit.
		/// </summary>
		IEnumerable< ShortMessageType > _QueryDatabaseLimited (CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, Int32 maxRecords)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);
				SortToken tkn = ShortMessageType.GetRepoQuery (qexpr, set);
				return ShortMessageType.RepoQueryAll (cntx, tkn, maxRecords);
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
				ShortMessageType.RDBContext.CloseRepoConnection (cntx);
			}
		}

		/// <summary>
		/// Returns a ShortMessageSet description scoped to this type without fetching rows: its
		/// SetFilter selects messages whose TypeID equals the entity's ID, so an entity with ID 7
		/// gives "TypeID == 7". No connection is opened and nothing is cached.
		/// </summary>
		public ShortMessageSet MaterializeShortMessages (CallContext cntx, ShortMessageType entity)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {

				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				return new ShortMessageSet () { NameSpace = "dbo", Name = "ShortMessages " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "ShortMessage", SetFilter = "TypeID == " + entity.ID };
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
			}
		}

		/// <summary>
		/// Cached retrieval of the ShortMessage rows that belong to the given type, keyed on that
		/// entity's own cache key.
		/// </summary>
		public IEnumerable< ShortMessage > MaterializeAllShortMessages (CallContext cntx, ShortMessageType entity)
		{
			if (cntx.DirectDataAccess)
				return _MaterializeAllShortMessages (cntx, entity);
			
			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			var cache_key = Md5Key ("MaterializeAllShortMessages::" + cntx.CacheKey ("ShortMessageType") + "_" + entity.CacheKey);
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entities = cache [cache_key] as IEnumerable< ShortMessage >;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entities == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entities = cache [cache_key] as IEnumerable< ShortMessage >;
					if (entities == null) {
						throwUpwards = false;
						entities = _MaterializeAllShortMessages (cntx, entity);
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
						cacheItem.Value = entities;
						System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
						cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
						cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
						cache.Add (cacheItem, cip);
					}
					_lock.ExitWriteLock ();
					lockIsHeld = false;
				}
				return entities;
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
		/// Loads the related ShortMessage rows through RepoQueryAllLowerShortMessages, passing null
		/// as its third argument.
		/// </summary>
		IEnumerable<ShortMessage> _MaterializeAllShortMessages (CallContext cntx, ShortMessageType entity)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {

				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);
				return ShortMessageType.RepoQueryAllLowerShortMessages (cntx, entity, null);
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
				ShortMessageType.RDBContext.CloseRepoConnection (cntx);
			}
		}
		/// <summary>
		/// Cached lookup by primary key. A null result is not stored, so a key with no row is
		/// queried again on each call instead of being remembered for the cache lifetime.
		/// </summary>
		public ShortMessageType LoadEntityByKey (CallContext cntx,  Int32 _ID)
		{
			if (cntx.DirectDataAccess)
				return _LoadEntityByKey (cntx, _ID);
			
			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			var cache_key = Md5Key ("LoadEntityByKey::" + cntx.CacheKey ("ShortMessageType") + "_" + _ID);
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entity = cache [cache_key] as ShortMessageType;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key] as ShortMessageType;
					if (entity == null) {
						throwUpwards = false;
						entity = _LoadEntityByKey (cntx, _ID);
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						if (entity != null) {
							var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
							cacheItem.Value = entity;
							System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
							cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
							cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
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
		/// Single-row lookup through RepoLookupByKey; null after HandleException.
		/// </summary>
		ShortMessageType _LoadEntityByKey (CallContext cntx, Int32 _ID)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);
				ShortMessageType entity = ShortMessageType.RepoLookupByKey (cntx, _ID);
				return entity;
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
				MemberPlusDSB.CloseRepoConnection (cntx);
			}
		}

		/// <summary>
		/// Cached load of an entity together with related sets; excludedSets and futherDrillSets
		/// decide what is loaded and therefore also enter the cache key.
		/// </summary>
		public ShortMessageType LoadEntityGraphRecurs(CallContext cntx, Int32 _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			if (cntx.DirectDataAccess)
				return _LoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets);

			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;

			// Encodes both arrays into the key: a null excludedSets adds "::ALL" while an empty
			// one adds nothing, then "::futher" is followed by "::NONE" for a null
			// futherDrillSets, or per relation its set type and ">>ALL" or ">>" plus its related
			// sets. With both null the suffix is "::ALL::futher::NONE"; with one excluded set S
			// and one relation of type T whose RelatedSets is null it is "::S::futher::T>>ALL".
			var cachekey_suffix = "";
			if (excludedSets != null)
				foreach (var es in excludedSets) cachekey_suffix += ("::" + es.ToString ());
			else
				cachekey_suffix += ("::ALL");

			cachekey_suffix += ("::futher");
			if (futherDrillSets != null) {
				foreach (var fds in futherDrillSets) { 
					cachekey_suffix += ("::" + fds.SetType.ToString ());
					if (fds.RelatedSets != null) {
						cachekey_suffix += (">>"); 
						foreach (var rfds in fds.RelatedSets) cachekey_suffix += ("::" + rfds.ToString ()); 
					} else
						cachekey_suffix += (">>ALL");
				}
			} else
				cachekey_suffix += ("::NONE");

			var cache_key = Md5Key ("LoadEntityGraphRecurs::" + cntx.CacheKey ("ShortMessageType") + "_" + _ID + cachekey_suffix);
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entity = cache [cache_key] as ShortMessageType;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key] as ShortMessageType;
					if (entity == null) {
						throwUpwards = false;
						entity = _LoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets);
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						if (entity != null) {
							var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
							cacheItem.Value = entity;
							System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
							cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
							cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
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
		/// Hands both arrays unchanged to RepoLoadEntityGraphRecurs.
		/// </summary>
		ShortMessageType _LoadEntityGraphRecurs (CallContext cntx, Int32 _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);
				ShortMessageType entity = ShortMessageType.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets);
				return entity;
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
				MemberPlusDSB.CloseRepoConnection (cntx);
			}
		}

		/// <summary>
		/// Cached list lookup by ID through RepoLookupByNature; a null list is not stored.
		/// </summary>
		public List< ShortMessageType > LoadEntityByNature (CallContext cntx,  Int32 _ID)
		{
			if (cntx.DirectDataAccess)
				return _LoadEntityByNature (cntx, _ID);

			var mustExit = false;
			var lockIsHeld = false;
			var throwUpwards = true;
			var cache_key = Md5Key ("LoadEntityByKey::" + cntx.CacheKey ("ShortMessageType") + "_" + _ID);
			try {
				_lock.EnterReadLock ();
				mustExit = true;
				var entity = cache [cache_key] as List<ShortMessageType>;
				_lock.ExitReadLock ();
				mustExit = false;
				if (entity == null) {
					_lock.EnterWriteLock ();
					lockIsHeld = true;
					entity = cache [cache_key] as List<ShortMessageType>;
					if (entity == null) {
						throwUpwards = false;
						entity = _LoadEntityByNature (cntx, _ID);
						throwUpwards = true;
						var SecondsToCache = 10;
						if (!String.IsNullOrEmpty (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]))
							SecondsToCache = int.Parse (System.Configuration.ConfigurationManager.AppSettings ["ShortMessageTypeCacheTime"]);
						if (entity != null) {
							var cacheItem = new System.Runtime.Caching.CacheItem (cache_key);
							cacheItem.Value = entity;
							System.Runtime.Caching.CacheItemPolicy cip = new System.Runtime.Caching.CacheItemPolicy ();
							cip.AbsoluteExpiration = DateTime.Now.AddSeconds (SecondsToCache);
							cip.Priority = System.Runtime.Caching.CacheItemPriority.Default;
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
		List< ShortMessageType > _LoadEntityByNature (CallContext cntx, Int32 _ID)
		{
			MembershipPlusRepoBase MemberPlusDSB = null;
			ShortMessageTypeRepoBase ShortMessageType = null;
			try {
				MemberPlusDSB = datastore;
				cntx.CurrentDBContext = MemberPlusDSB;
				RepoLoader.SetupRepoDatabase (cntx, MemberPlusDSB);
				ShortMessageType = MemberPlusDSB.CreateShortMessageTypeRepo ();
				ShortMessageType.RDBContext.OpenRepoConnection (cntx);
				List< ShortMessageType > entity = ShortMessageType.RepoLookupByNature (cntx, _ID);
				return entity;
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
			finally {
				MemberPlusDSB.CloseRepoConnection (cntx);
			}
		}
		/// <summary>
		/// Sets LexicContext.CurrentAcceptLang from the caller's languages before asking the
		/// repository type which sort options may follow the given sorters; not cached.
		/// </summary>
		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			try {
				LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
				return ShortMessageTypeRepoBase.NextSorters (sorters);

			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
		}
		/// <summary>
		/// Same language setup as GetNextSorterOps, then asks which filter options may follow tkstr
		/// in the query expression; not cached.
		/// </summary>
		public TokenOptions GetNextFilterOps (CallContext cntx,  QueryExpresion qexpr, string tkstr)
		{
			try {
				LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
				return ShortMessageTypeRepoBase.NextFilters (qexpr, tkstr);
			}
			catch (Exception e) {
				HandleException (e);
				return null;
			}
		}


		/// <summary>
		/// Static, so every instance and every cached read share one named MemoryCache; entries
		/// differ only by their MD5 keys.
		/// </summary>
		internal static System.Runtime.Caching.MemoryCache cache = new System.Runtime.Caching.MemoryCache ("cccache-ShortMessageType");
		/// <summary>
		/// Static lock guarding both the cache lookups and UpdateManagerTable, so filling a cache
		/// miss also delays enqueues, and the reverse.
		/// </summary>
		internal static System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim ();

		/// <summary>
		/// Per-caller write-behind queue: EnqueueUpdates merges entities into the pending list
		/// under SyncRoot and makes sure a worker task runs; the worker flushes the list through
		/// the service's AddOrUpdateEntities and ends once the list stays empty and the service has
		/// unregistered this manager.
		/// </summary>
		internal class UpdateManager {
			CallContext bd;
			/// <summary>
			/// Context used for every flush; set once when the manager is created.
			/// </summary>
			public CallContext CContext {
				get { return bd; }
				set { bd = value; }
			}
			ShortMessageTypeServiceImpl svc = null;

			public UpdateManager (ShortMessageTypeServiceImpl svc)
			{
				this.svc = svc;
			}

			/// <summary>
			/// Guards the pending list; both EnqueueUpdates and each flush hold it, so entities
			/// cannot be added while a batch is being written.
			/// </summary>
			object SyncRoot = new object ();

			public bool IsQueueEmpty {
				get {
					lock (SyncRoot) {
						return updates.Count == 0;
					}
				}
			}

			/// <summary>
			/// Handshake between EnqueueUpdates and the worker: reset before each enqueue, then set
			/// either by a newly started worker or directly when one is already running.
			/// </summary>
			System.Threading.ManualResetEventSlim evt = new System.Threading.ManualResetEventSlim (false);

			List< ShortMessageType > _updates = null;
			/// <summary>
			/// Created on first use; only touched while SyncRoot is held.
			/// </summary>
			List< ShortMessageType > updates {
				get {
					if (_updates == null)
						_updates = new List<ShortMessageType> ();
					return _updates;
				}
			}

			/// <summary>
			/// Returns at once for null or empty input. Each pending entity is compared with the
			/// new ones; on the first match the changes are merged and the new object takes the
			/// pending slot, and unmatched new entities are appended. With pending [A1, B1] and new
			/// [B2, C2], B1 matches B2, giving [A1, B2, C2].
			/// </summary>
			public void EnqueueUpdates (ShortMessageType[] entities)
			{
				lock (SyncRoot) {
					if (entities == null || entities.Length == 0)
						return;
					// Reset before activation so the Wait below returns only after this call's
					// activation has set the event.
					evt.Reset ();
					var q = new List<ShortMessageType> (entities);
					for (var i = 0; i < updates.Count; i++) {
						var len = q.Count;
						for (var j = 0; j < len; j++) {
							if (updates [i].IsEntityTheSame (q [j])) {
								ShortMessageType.MergeChanges (updates [i], q [j]);
								// Removing the matched entity from q stops it from also being
								// appended; the break is needed because q has just shrunk under
								// the inner loop.
								updates [i] = q [j];
								q.RemoveAt (j);
								break;
							}
						}
					}
					foreach(var e in q)
						updates.Add (e);
					
					TryActivateUpdateThread ();
					// Waiting here while still holding SyncRoot keeps the caller until a newly
					// started worker has set IsUpdateThreadRunning, so a following enqueue sees
					// the flag and starts no second task; the worker sets the event before it
					// first takes SyncRoot, so this wait cannot block it.
					evt.Wait ();
				}
			}

			System.Threading.Tasks.Task _updateTask = null;
			bool IsUpdateThreadRunning = false;

			/// <summary>
			/// Starts a new worker task when none is marked running or the last task has left the
			/// Running state; otherwise only sets evt so EnqueueUpdates stops waiting.
			/// </summary>
			void TryActivateUpdateThread ()
			{
				if (!IsUpdateThreadRunning || (_updateTask != null && _updateTask.Status != System.Threading.Tasks.TaskStatus.Running)) {
					_updateTask = new System.Threading.Tasks.Task (UpdateThread);
					_updateTask.Start ();
				}
				else
					evt.Set ();
			}

			/// <summary>
			/// Worker loop: sleep 5 seconds so more entities can gather, flush the whole list in
			/// one AddOrUpdateEntities call, sleep 5 more seconds, and stop only when the list is
			/// empty and RemoveUpdateManager has removed this manager; each pass therefore takes at
			/// least 10 seconds.
			/// </summary>
			void UpdateThread ()
			{
				IsUpdateThreadRunning = true;
				// Signals the enqueuing thread only after IsUpdateThreadRunning is true.
				evt.Set ();
				while (true) {
					System.Threading.Thread.Sleep (5000);
					lock (SyncRoot) {
						try {
							svc.AddOrUpdateEntities (CContext, new ShortMessageTypeSet (), updates.ToArray ());
							// Cleared only after a successful write; a failed batch stays queued
							// and is written again on the next pass.
							updates.Clear ();
						}
						catch {
						}
					}
					System.Threading.Thread.Sleep (5000);
					var willEnd = false;
					// The empty check is made under SyncRoot, and RemoveUpdateManager checks again
					// under the service's write lock, so entities enqueued in between keep the
					// loop going.
					lock (SyncRoot) 
						willEnd = updates.Count == 0;

					if (willEnd)
						willEnd = svc.RemoveUpdateManager (CContext.CallerID);
					
					if (willEnd) break;
				}
				// By now the manager is out of the table, so the next enqueue for this caller
				// creates a fresh UpdateManager with its own worker.
				IsUpdateThreadRunning = false;
			}
		}
	}
}
