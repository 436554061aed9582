/*
 * Serves ShortMessage entities (queries, paging, relation lookups, hierarchy loads, message data
 * and writes) over a per-context repository, with most reads cached for a short time. Each cached
 * public read has a private underscore twin that does the real work: it resolves the repo family
 * through datastore, prepares it with RepoLoader.SetupRepoDatabase, creates a ShortMessage repo,
 * opens a connection, makes one repo call and closes the connection. The public method skips the
 * cache when the context asks for direct data access; otherwise it looks up an MD5-hashed key in a
 * static MemoryCache under a static reader/writer lock, filling the entry on a miss. Writes go
 * straight to the repo, or through a per-caller UpdateManager whose background task batches queued
 * entities and saves them through AddOrUpdateEntities. Constraint collections too large for one
 * reply are split into pages held in a static dictionary under GUID tokens until a client fetches
 * them.
 */
#pragma warning disable 109
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarreLix.RDB.Data.MembershipPlus;
using System.Data.Common;
using System.Data;
using System.Configuration;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Caching;

namespace GarreLix.RDB.Data.MembershipPlus
{
	
	/// <summary>
	/// The ShortMessageServiceImpl class implements the ShortMessageService WCF operations
	/// 
	/// </summary>
	public abstract class ShortMessageServiceImpl : System.MarshalByRefObject
	{
		/// <summary>
		/// Per-instance repo family. When it is left null, datastore falls back to the shared
		/// MembershipPlusServiceImpl.RepoFamily.
		/// </summary>
		private MembershipPlusRepoBase _instanceRepoFamily;

		/// <summary>
		/// Static, so it is shared by every service instance. It maps a CallContext.CallerID to
		/// that caller's write-behind queue. EnqueueNewOrUpdateEntities adds entries and
		/// RemoveUpdateManager removes them, and both do so only while holding _lock in write mode.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, ShortMessageServiceImpl.UpdateManager> UpdateManagerTable = new System.Collections.Generic.Dictionary<string, ShortMessageServiceImpl.UpdateManager>();

		/// <summary>
		/// A null value means the setting has not been read yet. The first read of
		/// DisableAddOrUpdateOp or DisableDeleteOp stores the result, so this instance ignores any
		/// later change to the app setting.
		/// </summary>
		private bool? _disableAddOrUpdateOp = null;
		private bool? _disableDeleteOp = null;

		/// <summary>
		/// Every failure path in this class passes its exception here. When this returns, the
		/// caller goes on with its own fallback result: null, 0, -1 or cntx.OpResults, depending on
		/// the method.
		/// </summary>
		internal abstract void HandleException(System.Exception e);

		/// <summary>
		/// Gets or sets the value of InstanceRepoFamily.
		/// </summary>
		public MembershipPlusRepoBase InstanceRepoFamily
		{
			get
			{
				return _instanceRepoFamily;
			}
			set
			{
				_instanceRepoFamily = value;
			}
		}

		/// <summary>
		/// Each private worker reads this property to choose its repo family. A value set on the
		/// instance wins; otherwise the shared family from MembershipPlusServiceImpl is returned
		/// while this instance is locked.
		/// </summary>
		internal MembershipPlusRepoBase datastore
		{
			get
			{
				if (InstanceRepoFamily == null)
				{
					lock (this)
						return MembershipPlusServiceImpl.RepoFamily;
				}
				else
					return InstanceRepoFamily;
			}
		}

		/// <summary>
		/// Reduces a long composite cache key to a fixed 32-character string. The key is encoded as
		/// UTF-8 and hashed to the 16 bytes of an MD5 digest, and each byte becomes two lowercase
		/// hex digits: a byte of 10 becomes "0a" and a byte of 255 becomes "ff".
		/// </summary>
		private static string Md5Key(string s)
		{
			MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(s);
			byte[] hash = md5.ComputeHash(inputBytes);
			string r = "";
			foreach (byte b in hash)
				r += b.ToString("x2");
			return r;
		}

		/// <summary>
		/// The GetSetInfo method retrieves an instance of the ShortMessageSet helper class
		/// populated for the provided query predicate
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <returns>ShortMessageSet instance</returns>
		public ShortMessageSet GetSetInfo(CallContext cntx, string filter)
		{
			// With direct data access the cache is bypassed entirely, for both lookup and storage,
			// so the caller always gets a fresh repo result.
			if (cntx.DirectDataAccess)
				return _GetSetInfo(cntx, filter);

			// qp is true while the read lock is held and qq while the write lock is held, so
			// finally releases exactly the lock still held when an exception escapes. lp is false
			// only while the worker runs, so catch can rethrow worker exceptions and hand every
			// other one to HandleException. The same three flags drive each cached method below.
			bool qp = false;
			bool qq = false;
			bool lp = true;

			// The key joins the method name, the context's ShortMessage cache key and the raw
			// filter. A null filter concatenates as an empty string, so null and "" share one
			// entry.
			string FirstKey = Md5Key("GetSetInfo::" + cntx.CacheKey("ShortMessage") + "_" + filter);

			try
			{
				// Fast path: lookups run under the shared read lock, so several callers can hit
				// the cache at once.
				_lock.EnterReadLock();
				qp = true;
				ShortMessageSet res1 = cache[FirstKey] as ShortMessageSet;
				_lock.ExitReadLock();
				qp = false;

				// On a miss the exclusive lock is taken and the cache is checked again. Another
				// thread may have filled the key between the release of the read lock and this
				// point, and the second check keeps the worker from running twice for the same
				// key.
				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as ShortMessageSet;
					if (res1 == null)
					{
						lp = false;
						res1 = _GetSetInfo(cntx, filter);
						lp = true;
                        // Lifetime in seconds: 10 by default, or the integer in the
                        // ShortMessageCacheTime app setting. lp is already true again here, so if
                        // int.Parse fails on a non-numeric setting the exception goes to
                        // HandleException and null is returned, and finally still releases the
                        // write lock.
                        int delay = 10;

						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
                        casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						// Absolute expiration: an entry stored at time t with a delay of 10
						// disappears after t+10s however often it is read, so later calls with the
						// same key hit the repo again.
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						// The write lock is held and the key was just found empty, so Add stores a
						// new entry instead of meeting an existing one.
						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				// Exceptions from lookups or cache writes are handed to HandleException and null
				// is returned. An exception thrown while the worker ran (lp false) is rethrown to
				// the caller unchanged.
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				// Releases whichever lock the flags say is still held. On normal paths both flags
				// are already false, because each lock is released and its flag cleared inside
				// try.
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		/// <summary>
		/// Builds the set descriptor: the first available sorter serves as the query token, an
		/// optional filter expression is parsed into it, the matching entity count is taken, and
		/// every sorter is listed for the client.
		/// </summary>
		private ShortMessageSet _GetSetInfo(CallContext cntx, string filter)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				// The context records which repo family serves this call before the repo is
				// created from it.
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				db.OpenRepoConnection(cntx);

				ShortMessageSet res = new ShortMessageSet();
				res.Sorters = new System.Collections.Generic.List<QToken>();
				// Sort options come from the repo type itself. If the list is empty there is no
				// token, so no filter is applied, SetFilter stays unset and EntityCount is never
				// assigned.
				System.Collections.Generic.List<SortToken> sorters = ShortMessageRepoBase.GetSortOptions(false);
				SortToken tk = sorters.Count > 0 ? sorters[0] : null;

				if (tk != null)
				{
					if (filter != null)
					{
						ShortMessageFilter filtObj = new ShortMessageFilter();
						// ParseBlock must hand back the same filter object it was given. Any other
						// node counts as a filter expression error; the exception is caught below,
						// passed to HandleException, and null is returned.
						IExpressionNode node = tk.Provider.ParseBlock(filtObj, filter);
						if (node != filtObj)
							throw new Exception("filter expression error");
						(tk.Provider as ShortMessageRepoBase.QueryProvider).InitQuery(filtObj);
						res.SetFilter = filter;
					}
					res.EntityCount = R.RepoQueryItemCount(cntx, tk);
				}

				// Every sorter, the first one included, is copied into a QToken with its name,
				// display label and entity-access flag so the client can offer the sort choices.
				foreach (SortToken tk2 in sorters)
				{
					QToken ntk = new QToken();
					ntk.TkName = tk2.Name;
					ntk.DisplayAs = tk2.DisplayLabel;
					ntk.IsEntityAccess = tk2.IsEntityAccess;
					res.Sorters.Add(ntk);
				}

				return res;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				// The connection is closed on both the success and the failure path.
				db.CloseRepoConnection(cntx);
			}
		}

	#region Update/Delete

		/// <summary>
		/// Static cache shared by all instances of this class. It holds every cached read result
		/// under Md5Key keys, and the code here reads and writes it only while holding _lock.
		/// </summary>
		internal static System.Runtime.Caching.MemoryCache cache = new System.Runtime.Caching.MemoryCache("cccache-ShortMessage", null);

		/// <summary>
		/// Static lock: read mode guards cache lookups, and write mode guards cache fills and every
		/// change to UpdateManagerTable.
		/// </summary>
		internal static System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();

		/// <summary>
		/// Write-behind queue for one caller. EnqueueUpdates merges incoming entities into the
		/// pending list and makes sure a background task is active. That task saves the batch with
		/// the stored context every cycle and removes the manager from UpdateManagerTable once the
		/// list has drained.
		/// </summary>
		internal class UpdateManager
		{
			/// <summary>
			/// Context of the call that created this manager. Every background save uses it,
			/// including saves of entities queued by later calls from the same CallerID.
			/// </summary>
			private CallContext _cContext;

			/// <summary>
			/// Guards the pending list. The enqueue merge, the background flush and IsQueueEmpty
			/// each run under it.
			/// </summary>
			private readonly object SyncRoot = new object();
			private ShortMessageServiceImpl svc = null;
			/// <summary>
			/// Handshake between enqueuing and the task. EnqueueUpdates resets it and then waits.
			/// It is set either by TryActivateUpdateThread, when a task is already running, or by
			/// UpdateThread as soon as a new task starts. So EnqueueUpdates returns only once a
			/// flushing task is known to be active.
			/// </summary>
			private System.Threading.ManualResetEventSlim evt = new System.Threading.ManualResetEventSlim(false);
			private System.Collections.Generic.List<ShortMessage> _updates = null;
			/// <summary>
			/// True from the start of UpdateThread until its loop exits. TryActivateUpdateThread
			/// reads it to decide whether a new task must be started.
			/// </summary>
			bool IsUpdateThreadRunning = false;
			private Task _updateTask = null;

			public UpdateManager(ShortMessageServiceImpl svc)
			{
				this.svc = svc;
			}

			/// <summary>
			/// Gets or sets the value of CContext.
			/// </summary>
			public CallContext CContext
			{
				get
				{
					return _cContext;
				}
				set
				{
					_cContext = value;
				}
			}


			/// <summary>
			/// RemoveUpdateManager consults this before dropping the manager. Reading under
			/// SyncRoot keeps the count consistent with a concurrent merge or flush.
			/// </summary>
			public bool IsQueueEmpty
			{
				get
				{
					lock (SyncRoot)
					return updates.Count == 0;
				}
			}

			/// <summary>
			/// Created on first use, so a manager that never receives entities allocates no list.
			/// </summary>
			private System.Collections.Generic.List<ShortMessage> updates
			{
				get
				{
					if (_updates == null)
						_updates = new System.Collections.Generic.List<ShortMessage>();
					return _updates; 
				}
			}
			/// <summary>
			/// Merges a batch into the pending queue under SyncRoot, starts or signals the flushing
			/// task, and blocks until that task is active.
			/// </summary>
			public void EnqueueUpdates(ShortMessage[] entities)
			{
				lock (SyncRoot)
				{
					// A null or empty batch returns at once, without resetting the event or
					// touching the task.
					if (entities == null || entities.Length == 0)
						return;

					evt.Reset();

					System.Collections.Generic.List<ShortMessage> newUpdates =
						new System.Collections.Generic.List<ShortMessage>(entities);

					// For each queued entity, the first incoming entity that is the same entity
					// has its changes merged by MergeChanges(queued, incoming). The incoming
					// object then takes the queued slot and is dropped from the incoming list, so
					// it is not appended again. Example: queue [A1, B1] and incoming [B2, C1],
					// with B2 the same entity as B1, gives [A1, B2] and then [A1, B2, C1] after
					// the append below.
					for (int i = 0; i < updates.Count; i++)
					{
						// The bound is re-read on each outer pass because matches are removed from
						// newUpdates as the loop goes.
						int l = newUpdates.Count;
						for (int j = 0; j < l; j++)
						{
							if (updates[i].IsEntityTheSame(newUpdates[j]))
							{
								ShortMessage.MergeChanges(updates[i], newUpdates[j]);
								updates[i] = newUpdates[j];
								newUpdates.RemoveAt(j);
								break;
							}
						}
					}

					// Incoming entities that matched nothing are appended in arrival order.
					foreach (ShortMessage et in newUpdates)
						updates.Add(et);

					TryActivateUpdateThread();

					// The wait happens while SyncRoot is held. UpdateThread sets the event before
					// it first takes SyncRoot, so it can release this waiter without needing the
					// lock.
					evt.Wait();
				}
			}

			/// <summary>
			/// A new task is started when no flush loop is marked as running, or when the last task
			/// exists but is not in the Running state. Otherwise the running task will pick up the
			/// new items, and the waiting enqueuer is released at once.
			/// </summary>
			void TryActivateUpdateThread()
			{
				if (!IsUpdateThreadRunning ||
                    (_updateTask != null && _updateTask.Status != TaskStatus.Running))
				{
					_updateTask = new Task(UpdateThread);
					_updateTask.Start();
				}
				else
					evt.Set();
			}

			/// <summary>
			/// Flush loop. Each cycle sleeps 5 seconds, saves the whole queue, sleeps 5 more
			/// seconds, and ends only when the queue is empty and the manager has been removed from
			/// the table.
			/// </summary>
			void UpdateThread()
			{
				IsUpdateThreadRunning = true;
				// Setting the event at task start releases the EnqueueUpdates call that is waiting
				// for activation.
				evt.Set();

				while (true)
				{
					// This first pause lets further enqueues during the next 5 seconds merge into
					// the same batch before it is written.
					Thread.Sleep(5000);

					lock (SyncRoot)
					{
						try
						{
							// The queue is saved as a snapshot array with a fresh, empty set
							// object. If add-or-update is disabled in the app settings,
							// AddOrUpdateEntities throws before touching the repo, and the empty
							// catch below swallows it.
							svc.AddOrUpdateEntities(CContext, new ShortMessageSet(), updates.ToArray());
							// The queue is cleared only after a successful save, so a failed
							// batch is written again on the next pass.
							updates.Clear();
                        }
                        catch
                        {
                        }
					}

					// The second pause gives callers another window to enqueue before the
					// emptiness check, so a full cycle takes about 10 seconds.
					Thread.Sleep(5000);

					bool remove;

					lock (SyncRoot)
						remove = updates.Count == 0;
					// Removal takes _lock in write mode and checks the queue again. It returns
					// false when items arrived in the meantime, and the loop then runs another
					// cycle.
					if (remove)
						remove = svc.RemoveUpdateManager(CContext.CallerID);
					if (remove)
					{
						break;
					}
				}
				// Cleared after the loop so the next enqueue starts a new task.
				IsUpdateThreadRunning = false;
			}
		}

		/// <summary>
		/// Returns true when no manager is registered under the id, or when its queue is empty and
		/// it has just been removed. A manager with pending items stays registered and false is
		/// returned. All of this happens under the write lock, so an enqueue cannot slip in between
		/// the check and the removal.
		/// </summary>
		internal bool RemoveUpdateManager(string ManagerId)
		{
			bool canRemove = true;
			_lock.EnterWriteLock();
			UpdateManager man = null;
			if (UpdateManagerTable.TryGetValue(ManagerId, out man))
			{
				canRemove = man.IsQueueEmpty;
				if (canRemove)
				UpdateManagerTable.Remove(ManagerId);
			}
			_lock.ExitWriteLock();
			return canRemove;
		}

		/// <summary>
		/// Add-or-update is disabled only by the exact, case-sensitive value "true". Values such as
		/// "True" or "1" leave it enabled.
		/// </summary>
		private bool DisableAddOrUpdateOp
		{
			get
			{
				if (!_disableAddOrUpdateOp.HasValue)
				{
					_disableAddOrUpdateOp = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"])
						&& ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true";
				}
				return _disableAddOrUpdateOp.Value;
			}
		}

		/// <summary>
		/// Queues entities for background saving under the caller's CallerID instead of writing
		/// them now. This path reads the setting on every call instead of using the cached
		/// property, and it throws directly instead of calling HandleException. The write lock
		/// stays held through lookup, creation and enqueue, so RemoveUpdateManager cannot drop the
		/// manager in between.
		/// </summary>
		public void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities)
		{
			if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableAddOrUpdateOp"])
				&& ConfigurationManager.AppSettings["DisableAddOrUpdateOp"] == "true")
				throw new Exception("Add or update is disabled for the service!");

			_lock.EnterWriteLock();
			try
			{
			UpdateManager man = null;

				// The first call for a CallerID creates the manager and fixes its context. Later
				// calls for the same id reuse it, and their own contexts are not stored.
				if (!UpdateManagerTable.TryGetValue(cntx.CallerID, out man))
				{
					man = new UpdateManager(this);
					man.CContext = cntx;
					UpdateManagerTable.Add(cntx.CallerID, man);
				}

			// Blocks until a flushing task is active, as described for the UpdateManager event.
			man.EnqueueUpdates(entities);
			}
			finally
			{
				_lock.ExitWriteLock();
			}
		}

		/// <summary>
		/// The AddOrUpdateEntities method adds or updates a list of ShortMessage entities.
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet instance holding updated entities</param>
		/// <returns>OperationResults members with details on the update operation</returns>
		public ChangeOpResults<ShortMessageUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities)
		{
			// The disabled check happens before any repo or connection work, and it throws
			// directly instead of going through HandleException.
			if (DisableAddOrUpdateOp)
				throw new Exception("Add or update is disabled for the service!");

			MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				// The connection is opened through the repo's own RDBContext and closed in finally
				// through the repo family.
				R.RDBContext.OpenRepoConnection(cntx);

				// A transaction is used only when the context asks for one. Without it, nothing is
				// begun, committed or rolled back by this method.
				if (cntx.UpdateTransaction)
					R.RDBContext.BeginRepoTransaction(cntx);

				System.Collections.Generic.List<ShortMessageUpdateResult> r = new System.Collections.Generic.List<ShortMessageUpdateResult>();
				System.Collections.Generic.List<ShortMessageUpdateResult> r2 = new System.Collections.Generic.List<ShortMessageUpdateResult>();
				// Results are split by conflict. For three items where only the second reports a
				// ConflictItem, ChangedEntities gets 2 entries and ConflictEntities gets 1. Input
				// order is kept within each array.
				foreach (ShortMessage item in entities)
				{
					ShortMessageUpdateResult res = R.RepoAddOrUpdate(cntx, item);
					if (res.ConflictItem != null)
						r2.Add(res);
					else
						r.Add(res);
				}

				if (cntx.UpdateTransaction)
					R.RDBContext.CommitRepoAction(cntx);

				// Operation messages gathered on the context during the repo calls are returned
				// along with the two arrays. No method in this class removes cache entries, so
				// cached reads can show the earlier state until they expire.
				return new ChangeOpResults<ShortMessageUpdateResult>() { OpMsgs = cntx.OpResults, ChangedEntities = r.ToArray(), ConflictEntities = r2.ToArray() };
			}
			catch (Exception ex)
			{
				// Rollback happens only when a transaction was begun, and null is returned once
				// HandleException has run.
				if (cntx.UpdateTransaction)
					R.RDBContext.RollbackRepoAction(cntx);
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}



		/// <summary>
		/// Same rule as DisableAddOrUpdateOp: only the exact value "true" in DisableDeleteOp
		/// disables deletes, and the result is cached for the instance's lifetime.
		/// </summary>
		private bool DisableDeleteOp
		{
			get
			{
				if (!_disableDeleteOp.HasValue)
				{
					_disableDeleteOp = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["DisableDeleteOp"])
						&& ConfigurationManager.AppSettings["DisableDeleteOp"] == "true";
				}
				return _disableDeleteOp.Value;
			}
		}
		/// <summary>
		/// The DeleteEntities method deletes a list of ShortMessage entities.
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet instance holding deleted entities</param>
		/// <returns>OperationResults members with details on the delete operation</returns>
		public OperationResults DeleteEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities)
		{
			// The check runs before any repo work, and it throws directly instead of going through
			// HandleException.
			if (DisableDeleteOp)
				throw new Exception("Delete operation is disabled for the service!");

			MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);
				// Deletes always run in a transaction, whatever UpdateTransaction says. An
				// exception on any item rolls back every removal in the batch.
				R.RDBContext.BeginRepoTransaction(cntx);

				foreach (ShortMessage item in entities)
				{
					R.RepoRemove(cntx, item);

				}

				R.RDBContext.CommitRepoAction(cntx);

				// The context's operation results are the only return value, on success and after
				// a handled failure alike, so callers must inspect them to tell the two apart.
				return cntx.OpResults;
			}
			catch (Exception ex)
			{
				R.RDBContext.RollbackRepoAction(cntx);
				HandleException(ex);
				return cntx.OpResults;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}
	#endregion

	#region Query Logic

		#region Page Blocking

		/// <summary>
		/// The NextPageBlock method retrieves next block of entity increments
		/// given a query predicate and the last entity in previously retrieved page block
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet helper instance</param>
		/// <param name="qexpr">An optional query predicate</param>
		/// <param name="prevlast">The last entity instance in latest retrieved entity increments</param>
		/// <returns>ShortMessagePageBlock instance (encapsulating the next block)</returns>
		public ShortMessagePageBlock NextPageBlock(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast)
		{
			// The key adds the set's key, the query's key or an empty string, and the previous
			// last entity's key or the literal "null". A first-page request, with no previous
			// entity, therefore has its own entry.
			if (cntx.DirectDataAccess)
				return _NextPageBlock(cntx, set, qexpr, prevlast);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"NextPageBlock::" + cntx.CacheKey("ShortMessage") + "_" + set.CacheKey + "_" +
                       (qexpr != null ? qexpr.CacheKey : "") + "_" + (prevlast == null ? "null" : prevlast.CacheKey)
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				ShortMessagePageBlock res1 = cache[FirstKey] as ShortMessagePageBlock;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as ShortMessagePageBlock;
					if (res1 == null)
					{
						lp = false;
						res1 = _NextPageBlock(cntx, set, qexpr, prevlast);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		/// <summary>
		/// GetRepoQuery combines the optional query with the set into one sort token.
		/// RepoGetPageBlocks then reads the blocks after prevlast, using the set's page size and
		/// page block size.
		/// </summary>
		private ShortMessagePageBlock _NextPageBlock(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				SortToken qtk = R.GetRepoQuery(qexpr, set);

				return R.RepoGetPageBlocks(cntx, set.PageSize_, qtk, prevlast, set.PageBlockSize);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}
		#endregion

		#region Page Retrieval

		/// <summary>
		/// The GetPageItems method returns a page of entity instances with respect to current page size,
		/// query predicate and the last entity instance in previously retrieved page
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet helper instance</param>
		/// <param name="qexpr">An optional query predicate</param>
		/// <param name="prevlast">The last entity instance in previously retrieved page</param>
		/// <returns>An array of ShortMessage instances contituted the next page of entities</returns>
		public System.Collections.Generic.IEnumerable<ShortMessage> GetPageItems(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast)
		{
			if (cntx.DirectDataAccess)
				return _GetPageItems(cntx, set, qexpr, prevlast);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// Same key shape as NextPageBlock but a different prefix, so page items and page
			// blocks for identical arguments never share an entry.
			string FirstKey = 
				Md5Key(
					"GetPageItems::" + cntx.CacheKey("ShortMessage") + "_" + set.CacheKey + "_" +
                        (qexpr != null ? qexpr.CacheKey : "") + "_" + (prevlast == null ? "null" : prevlast.CacheKey)
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				// A hit returns the stored enumerable object itself, so every caller that hits the
				// same key within the lifetime receives the same instance.
				System.Collections.Generic.IEnumerable<ShortMessage> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
					if (res1 == null)
					{
						lp = false;						
						res1 = _GetPageItems(cntx, set, qexpr, prevlast);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		/// <summary>
		/// Reads one page after prevlast using the set's page size and the token built from the
		/// query and set.
		/// </summary>
		private System.Collections.Generic.IEnumerable<ShortMessage> _GetPageItems(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				SortToken qtk = R.GetRepoQuery(qexpr, set);

				return R.RepoGetPageItems(cntx, set.PageSize_, qtk, prevlast);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}
		#endregion

		#region PredicateQuery
		
		/// <summary>
		/// The QueryEntityCount method returns the number of entities that matches a
		/// given query predicate
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet helper instance</param>
		/// <param name="qexpr">An optional query predicate</param>
		/// <returns>Count of matched entities</returns>
		public long QueryEntityCount(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr)
		{
			if (cntx.DirectDataAccess)
				return _QueryEntityCount(cntx, set, qexpr);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// A count depends only on context, set and query, so the key leaves out any paging
			// position.
			string FirstKey =
				Md5Key(
					"QueryEntityCount::" + cntx.CacheKey("ShortMessage") + "_" + set.CacheKey + "_" +
                        (qexpr != null ? qexpr.CacheKey : "")
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				// The count is stored boxed as a long, so a null lookup result means a miss.
				object res1 = cache[FirstKey];
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey];
					if (res1 == null)
					{
						lp = false;						
						res1 = _QueryEntityCount(cntx, set, qexpr);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				// The cached value is always the long returned by _QueryEntityCount, so this
				// unboxing cast matches it.
				return (long) res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					// A handled failure in this wrapper yields 0, while a handled failure inside
					// the worker yields -1. That -1 is cached and returned like a count.
					return 0;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		/// <summary>
		/// Counts the entities matching the token built from the query and set. -1 signals that
		/// HandleException handled a failure.
		/// </summary>
		private long _QueryEntityCount(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				SortToken qtk = R.GetRepoQuery(qexpr, set);

				return R.RepoQueryItemCount(cntx, qtk);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return -1;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}

		/// <summary>
		/// The QueryDatabase method returns all of the entities from ShortMessage that matches a
		/// given query predicate
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet helper instance</param>
		/// <param name="qexpr">An optional query predicate</param>
		/// <returns>Matched entity instances</returns>
		public System.Collections.Generic.IEnumerable<ShortMessage> QueryDatabase(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr)
		{
			if (cntx.DirectDataAccess)
				return _QueryDatabase(cntx, set, qexpr);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// The key has no limit part, so it never collides with QueryDatabaseLimited, whose key
			// carries "_max:".
			string FirstKey =
				Md5Key(
					"QueryDatabase::" + cntx.CacheKey("ShortMessage") + "_" + set.CacheKey + "_" +
                        (qexpr != null ? qexpr.CacheKey : "")
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.IEnumerable<ShortMessage> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
					if (res1 == null)
					{
						lp = false;
						res1 = _QueryDatabase(cntx, set, qexpr);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.IEnumerable<ShortMessage> _QueryDatabase(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				SortToken qtk = R.GetRepoQuery(qexpr, set);

				// Null is passed for the limit argument that _QueryDatabaseLimited fills with
				// maxRecords.
				return R.RepoQueryAll(cntx, qtk, null);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}

		/// <summary>
		/// The QueryDatabaseLimited method returns the first maxRecords number of entities that matches a
		/// given query predicate. If no maxRecords parameter is provided (or set to 0), this
		/// method operates exactly as the QueryDatabase method
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet helper instance</param>
		/// <param name="qexpr">An optional query predicate</param>
		/// <param name="maxRecords">(Optional) maximum number of matched entities to return</param>
		/// <returns>Matched entity instances</returns>
		public System.Collections.Generic.IEnumerable<ShortMessage> QueryDatabaseLimited(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int maxRecords)
		{
			if (cntx.DirectDataAccess)
				return _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// A null qexpr contributes an empty string to the key. maxRecords is part of the key,
			// so different limits are cached apart.
			string FirstKey =
				Md5Key(
					"QueryDatabaseLimited::" + cntx.CacheKey("ShortMessage") + "_" + set.CacheKey + "_" +
						(qexpr != null ? qexpr.CacheKey : "") + "_max:" + maxRecords
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.IEnumerable<ShortMessage> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
					if (res1 == null)
					{
						lp = false;
						// Misses for each distinct maxRecords value reach the repo separately,
						// because the limit is part of the key.
						res1 = _QueryDatabaseLimited(cntx, set, qexpr, maxRecords);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.IEnumerable<ShortMessage> _QueryDatabaseLimited(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int maxRecords)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				SortToken qtk = R.GetRepoQuery(qexpr, set);

				// The caller's maxRecords is passed as the limit in the same slot where
				// _QueryDatabase passes null.
				return R.RepoQueryAll(cntx, qtk, maxRecords);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}
		#endregion

		#region ConstraintsQuery
		/// <summary>
		///  The ConstraintQueryEntityCount method returns the number of entities that matches a
		/// given constraint settings in ShortMessageSetConstraints class and a
		/// given query predicate
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet helper instance</param>
		/// <param name="constraints">A ShortMessageSetConstraints instance holding the constraint settings</param>
		/// <param name="qexpr">An optional query predicate</param>
		/// <returns>Count of matched entities</returns>
		public long ConstraintQueryEntityCount(CallContext cntx,
			ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr)
		{
			if (cntx.DirectDataAccess)
				return _ConstraintQueryEntityCount(cntx, set, constraints, qexpr);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// The constraints key and the query key are joined with no separator between them.
			string FirstKey =
				Md5Key(
					"ConstraintQueryEntityCount::" + cntx.CacheKey("ShortMessage") + "_" + set.CacheKey + "_" +
                        constraints.CacheKey + (qexpr != null ? qexpr.CacheKey : "")
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				object res1 = cache[FirstKey];
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey];
					if (res1 == null)
					{
						lp = false;
						
						res1 = _ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				// The cached value is the long from _ConstraintQueryEntityCount, including -1
				// after a handled failure in the worker.
				return (long) res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return 0;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		/// <summary>
		/// Counts entities that match both the constraint settings and the token built from the
		/// query and set.
		/// </summary>
		private long _ConstraintQueryEntityCount(CallContext cntx,
			ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				SortToken qtk = R.GetRepoQuery(qexpr, set);

				return R.RepoConstraintQueryCount(cntx, constraints, qtk);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return -1;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// Runs RepoConstraintsFindMatches for an array of constraint sets and caches the resulting
		/// pointer array like the other reads. The constraint part of the key comes from
		/// _constraintSetsKey.
		/// </summary>
		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx,
			ShortMessageSet set, ShortMessageSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			if (cntx.DirectDataAccess)
				return _ConstraintsFindMatches(cntx, set, cnstSets, qexpr);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// The key depends on the order of cnstSets, so the same sets passed in a different
			// order are cached separately.
			string FirstKey =
				Md5Key(
					"ConstraintsFindMatches::" + cntx.CacheKey("ShortMessage") + "_" + set.CacheKey + "_" +
						 _constraintSetsKey(cnstSets) + (qexpr != null ? qexpr.CacheKey : "")
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				ConstraintsPtr[] res1 = cache[FirstKey] as ConstraintsPtr[];
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as ConstraintsPtr[];
					if (res1 == null)
					{
						lp = false;
						res1 = _ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		/// <summary>
		/// Joins each set's cache key followed by ", ". Sets with keys k1 and k2 give "k1, k2, ",
		/// and an empty array gives "". A null array fails in foreach with a
		/// NullReferenceException, which the caller's catch hands to HandleException.
		/// </summary>
		string _constraintSetsKey(ShortMessageSetConstraints[] cnstSets)
		{
			string s = "";
			foreach (ShortMessageSetConstraints cs in cnstSets)
				s += cs.CacheKey + ", ";
			return s;			
		}

		/// <summary>
		/// Resolves the query token from the query and set, then lets the repo match every
		/// constraint set against it.
		/// </summary>
		private ConstraintsPtr[] _ConstraintsFindMatches(CallContext cntx,
			ShortMessageSet set, ShortMessageSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				SortToken qtk = R.GetRepoQuery(qexpr, set);

				return R.RepoConstraintsFindMatches(cntx, cnstSets, qtk);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}

		/// <summary>
		/// The ConstraintQuery method returns all of the entities from ShortMessage that matches a
		/// given constraint settings in ShortMessageSetConstraints class and a
		/// given query predicate
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet helper instance</param>
		/// <param name="constraints">A ShortMessageSetConstraints instance holding the constraint settings</param>
		/// <param name="qexpr">An optional query predicate</param>
		/// <returns>Matched entity instances</returns>
		public System.Collections.Generic.IEnumerable<ShortMessage> ConstraintQuery(CallContext cntx,
			ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr)
		{
			if (cntx.DirectDataAccess)
				return _ConstraintQuery(cntx, set, constraints, qexpr);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// Same key shape as ConstraintQueryEntityCount but a different prefix, so counts and
			// entity lists do not collide.
			string FirstKey =
				Md5Key(
					"ConstraintQuery::" + cntx.CacheKey("ShortMessage") + "_" + set.CacheKey + "_" +
						constraints.CacheKey + (qexpr != null ? qexpr.CacheKey : "")
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.IEnumerable<ShortMessage> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
					if (res1 == null)
					{
						lp = false;
						res1 = _ConstraintQuery(cntx, set, constraints, qexpr);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.IEnumerable<ShortMessage> _ConstraintQuery(CallContext cntx,
			ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				SortToken qtk = R.GetRepoQuery(qexpr, set);

				// Null is passed as the limit. ConstraintQueryLimited passes maxRecords in the
				// same slot.
				return R.RepoConstraintQueryAll(cntx, constraints, qtk, null);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}

		/// <summary>
		/// The ConstraintQueryLimited method returns the first maxRecords number of entities that matches a
		/// given constraint settings in ShortMessageSetConstraints class and a
		/// given query predicate. If no maxRecords parameter is provided (or set to 0), this
		/// method operates exactly as the \QueryDatabase method
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">A ShortMessageSet helper instance</param>
		/// <param name="constraints">A ShortMessageSetConstraints instance holding the constraint settings</param>
		/// <param name="qexpr">An optional query predicate</param>
		/// <param name="maxRecords">Maximum number of matched entities to return</param>
		/// <returns>Matched entity instances</returns>
		public System.Collections.Generic.IEnumerable<ShortMessage> ConstraintQueryLimited(CallContext cntx,
			ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			if (cntx.DirectDataAccess)
				return _ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// "_max:" plus the limit keeps entries for different limits apart and away from
			// ConstraintQuery's entries.
			string FirstKey =
				Md5Key(
					"ConstraintQueryLimited::" + cntx.CacheKey("ShortMessage") + "_" + set.CacheKey + "_" +
						constraints.CacheKey + (qexpr != null ? qexpr.CacheKey : "") + "_max:" + maxRecords
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.IEnumerable<ShortMessage> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
					if (res1 == null)
					{
						lp = false;
						res1 = _ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.IEnumerable<ShortMessage> _ConstraintQueryLimited(CallContext cntx,
			ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				SortToken qtk = R.GetRepoQuery(qexpr, set);

				return R.RepoConstraintQueryAll(cntx, constraints, qtk, maxRecords);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}
		#endregion
	#endregion

	#region Relation Traversal
		#region Up Traversal
		/// <summary>
		/// The MaterializeApplication_Ref method retrieves the Application_ instance that
		/// the nav link to which is set in the current instance of the
		/// Application_ref field of the given 
		/// entity.
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source entity</param>
		/// <returns>Related Application_ instance</returns>
		public Application_ MaterializeApplication_Ref(CallContext cntx, ShortMessage entity)
		{
			// Loads the Application_ entity referenced by the given message, with the same
			// read-lock, write-lock and expiry handling as the other cached reads.
			if (cntx.DirectDataAccess)
				return _MaterializeApplication_Ref(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// Each relation has its own prefix, so lookups of different relations for the same
			// entity never share an entry.
			string FirstKey =
				Md5Key(
					"MaterializeApplication_Ref::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				Application_ res1 = cache[FirstKey] as Application_;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as Application_;
					if (res1 == null)
					{
						lp = false;
						res1 = _MaterializeApplication_Ref(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private Application_ _MaterializeApplication_Ref(CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// LoadUpperApplication_Ref resolves the reference from the given entity over the
				// open connection.
				return R.LoadUpperApplication_Ref(cntx, entity);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// The MaterializeUpperRef method retrieves the ShortMessage instance that
		/// the nav link to which is set in the current instance of the
		/// UpperRef field of the given 
		/// entity.
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source entity</param>
		/// <returns>Related ShortMessage instance</returns>
		public ShortMessage MaterializeUpperRef(CallContext cntx, ShortMessage entity)
		{
			// Loads the ShortMessage that this message's UpperRef points to.
			if (cntx.DirectDataAccess)
				return _MaterializeUpperRef(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"MaterializeUpperRef::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				ShortMessage res1 = cache[FirstKey] as ShortMessage;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as ShortMessage;
					if (res1 == null)
					{
						lp = false;
						res1 = _MaterializeUpperRef(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						// Only non-null results are stored, so a message with no upper reference
						// is looked up in the repo again on every call.
						if (res1 != null)
						{
							CacheItem casheItem = new CacheItem(FirstKey);
							casheItem.Value = res1;
							CacheItemPolicy policy = new CacheItemPolicy();
							policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
							policy.Priority = CacheItemPriority.Default;

							cache.Add(casheItem, policy);
						}
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private ShortMessage _MaterializeUpperRef(CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// The repo resolves the upper ShortMessage from the given entity.
				return R.LoadUpperUpperRef(cntx, entity);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// The MaterializeShortMessageTypeRef method retrieves the ShortMessageType instance that
		/// the nav link to which is set in the current instance of the
		/// ShortMessageTypeRef field of the given 
		/// entity.
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source entity</param>
		/// <returns>Related ShortMessageType instance</returns>
		public ShortMessageType MaterializeShortMessageTypeRef(CallContext cntx, ShortMessage entity)
		{
			// Loads the ShortMessageType referenced by the message.
			if (cntx.DirectDataAccess)
				return _MaterializeShortMessageTypeRef(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"MaterializeShortMessageTypeRef::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				ShortMessageType res1 = cache[FirstKey] as ShortMessageType;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as ShortMessageType;
					if (res1 == null)
					{
						lp = false;
						res1 = _MaterializeShortMessageTypeRef(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private ShortMessageType _MaterializeShortMessageTypeRef(CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// The repo resolves the type reference from the given entity.
				return R.LoadUpperShortMessageTypeRef(cntx, entity);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// The MaterializeUserGroupRef method retrieves the UserGroup instance that
		/// the nav link to which is set in the current instance of the
		/// GroupIDRef field of the given 
		/// entity.
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source entity</param>
		/// <returns>Related UserGroup instance</returns>
		public UserGroup MaterializeUserGroupRef(CallContext cntx, ShortMessage entity)
		{
			// Loads the UserGroup referenced by the message.
			if (cntx.DirectDataAccess)
				return _MaterializeUserGroupRef(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"MaterializeUserGroupRef::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				UserGroup res1 = cache[FirstKey] as UserGroup;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as UserGroup;
					if (res1 == null)
					{
						lp = false;
						res1 = _MaterializeUserGroupRef(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						// Only found groups are cached. A missing group is queried again on each
						// call.
						if (res1 != null)
						{
							CacheItem casheItem = new CacheItem(FirstKey);
							casheItem.Value = res1;
							CacheItemPolicy policy = new CacheItemPolicy();
							policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
							policy.Priority = CacheItemPriority.Default;

							cache.Add(casheItem, policy);
						}
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private UserGroup _MaterializeUserGroupRef(CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// The repo resolves the group reference from the given entity.
				return R.LoadUpperUserGroupRef(cntx, entity);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// The MaterializeUser_FromID method retrieves the User instance that
		/// the nav link to which is set in the current instance of the
		/// FromIDRef field of the given 
		/// entity.
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source entity</param>
		/// <returns>Related User instance</returns>
		public User MaterializeUser_FromID(CallContext cntx, ShortMessage entity)
		{
			// Loads the User referenced through FromID.
			if (cntx.DirectDataAccess)
				return _MaterializeUser_FromID(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"MaterializeUser_FromID::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				User res1 = cache[FirstKey] as User;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as User;
					if (res1 == null)
					{
						lp = false;
						res1 = _MaterializeUser_FromID(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private User _MaterializeUser_FromID(CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// The repo resolves the user referenced through FromID.
				return R.LoadUpperUser_FromID(cntx, entity);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// The MaterializeUser_ToID method retrieves the User instance that
		/// the nav link to which is set in the current instance of the
		/// ToIDRef field of the given 
		/// entity.
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source entity</param>
		/// <returns>Related User instance</returns>
		public User MaterializeUser_ToID(CallContext cntx, ShortMessage entity)
		{
			// Loads the User referenced through ToID.
			if (cntx.DirectDataAccess)
				return _MaterializeUser_ToID(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"MaterializeUser_ToID::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				User res1 = cache[FirstKey] as User;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as User;
					if (res1 == null)
					{
						lp = false;
						res1 = _MaterializeUser_ToID(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						// Only found users are cached, so a message with no ToID user goes to the
						// repo on each call.
						if (res1 != null)
						{
							CacheItem casheItem = new CacheItem(FirstKey);
							casheItem.Value = res1;
							CacheItemPolicy policy = new CacheItemPolicy();
							policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
							policy.Priority = CacheItemPriority.Default;

							cache.Add(casheItem, policy);
						}
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private User _MaterializeUser_ToID(CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// The repo resolves the user referenced through ToID.
				return R.LoadUpperUser_ToID(cntx, entity);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				R.RDBContext.CloseRepoConnection(cntx);
			}
		}
		#endregion

		#region Down Traversal

		/// <summary>
		/// Static store of pending constraint pages, keyed by the GUID strings that
		/// QuerySetConstraints hands out as NextPageId. Each entry can be fetched once and is then
		/// removed. Access is guarded by locking the dictionary itself.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, ShortMessageSetConstraintsColl> __dicConstr =
			new System.Collections.Generic.Dictionary<string, ShortMessageSetConstraintsColl>();
		#endregion
	#endregion

	#region Relation Materialization
		#region ToRef
		/// <summary>
		/// The QuerySetConstraints method retrieves a ShortMessageSetConstraintsColl
		/// that could be used in constraint query methods to materialize the entities
		/// referred to by the foreign keys of the ShortMessage entities matching a given query predicate.
		/// The returned ShortMessageSetConstraintsColl holds the distinct constraint instances with the number
		/// of times each of them is found among the matched ShortMessage entities
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="set">ShortMessageSet information</param>
		/// <param name="qexpr">Optional query expression</param>
		/// <param name="max">Maximum number of relative set constraints to return in a page</param>
		/// <param name="nextId">Token string for the next page of
		/// relative set constraints. This parameter works mostly like
		/// the paging algorithm. Leave this parameter null when calling the method
		/// for first time. Then based on the AllCounts value of the ShortMessageSetConstraintsColl
		/// you can decide the next call parameters that is retrieving next page</param>
		/// <returns>A ShortMessageSetConstraintsColl instance that could be used in constraint query methods</returns>
		public ShortMessageSetConstraintsColl QuerySetConstraints(
			CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int max, string nextId)
		{
			// Groups the entities matching a query by their six foreign keys, counting how many
			// entities share each combination, and returns the distinct combinations in pages of
			// at most max.
			ShortMessageSetConstraintsColl res = null;
			// Continuation call: the stored page for nextId is returned and removed. An unknown or
			// already fetched id yields null, and set and qexpr are not consulted.
			if (!string.IsNullOrEmpty(nextId))
			{
				lock (__dicConstr)
				{
					if (__dicConstr.TryGetValue(nextId, out res))
					{
						__dicConstr.Remove(nextId);
						return res;
					}
				}
				return null;
			}
			
			// The set must carry a filter, for example one produced by GetSetInfo. Otherwise this
			// throws.
			if (string.IsNullOrEmpty(set.SetFilter))
				throw new Exception("Unlimited set is not handled.");

			res =
				new ShortMessageSetConstraintsColl();

			// The total comes from the cached QueryEntityCount. It is set only on the first page
			// collection, not on later ones.
			res.AllCounts = QueryEntityCount(cntx, set, qexpr);
			var res1 = res;

			if (res.AllCounts > 0)
			{
				// When matches exceed 5% of the set's entity count, only the total is returned.
				// With 60 matches out of 1000 the ratio is 0.06 and nothing is listed; with 30 out
				// of 1000 it is 0.03 and the grouping runs. An EntityCount of 0 divides to
				// positive infinity and also returns early.
				if ((((double)res.AllCounts) / set.EntityCount) > .05)
					return res1;


				System.Collections.Generic.List<ShortMessageSetConstraints> ls =
					new System.Collections.Generic.List<ShortMessageSetConstraints>();

				System.Collections.Generic.List<ShortMessageSetConstraints> ls2 =
					new System.Collections.Generic.List<ShortMessageSetConstraints>();
				// All matches are loaded at once through the cached QueryDatabase.
				System.Collections.Generic.IEnumerable<ShortMessage> ents =
					QueryDatabase(cntx, set, qexpr);

				string NextId = null;
				foreach (ShortMessage e in ents)
				{
					// Each entity contributes one combination built from its ApplicationID,
					// FromID, TypeID, GroupID, ReplyToID and ToID values.
					ShortMessageSetConstraints constr =
						new ShortMessageSetConstraints() { 
						
								ApplicationIDWrap = new ForeignKeyData<string>() { KeyValue = e.ApplicationID },
								FromIDWrap = new ForeignKeyData<string>() { KeyValue = e.FromID },
								TypeIDWrap = new ForeignKeyData<int>() { KeyValue = e.TypeID },
								GroupIDWrap = new ForeignKeyData<string>() { KeyValue = e.GroupID },
								ReplyToIDWrap = new ForeignKeyData<string>() { KeyValue = e.ReplyToID },
								ToIDWrap = new ForeignKeyData<string>() { KeyValue = e.ToID }
						
						};
										
					// ls holds each distinct combination once, so at most one entry can match and
					// SingleOrDefault does not throw. The scan is linear, making the loop
					// quadratic in the number of distinct combinations.
					ShortMessageSetConstraints qcon = ls.Where(d => d.IsTheSameAs(constr)).SingleOrDefault();
					if (qcon == null)
					{
						constr.ItemCount = 1;
						ls.Add(constr);
						ls2.Add(constr);

						// When the current page reaches max, it is closed: it gets a new GUID as
						// NextPageId and its array, and a fresh collection is stored under that
						// GUID to receive the next page. With max 2 and distinct combinations t1,
						// t2, t3, the returned collection holds [t1, t2] with NextPageId G, and
						// the one stored under G ends with [t3].
						if (ls2.Count >= max)
						{
							NextId = System.Guid.NewGuid().ToString();
							res1.NextPageId = NextId;
							res1.AvailableOnes = ls2.ToArray();
							ls2 = new System.Collections.Generic.List<ShortMessageSetConstraints>();
							res1 = new ShortMessageSetConstraintsColl();
							lock (__dicConstr)
								__dicConstr[NextId] = res1;
						}
					}
					else
					{
						// The matching object is also the one held in an already closed page's
						// array, so counts keep growing there even after the page is cut.
						qcon.ItemCount += 1;
					}
				}

				// The last open page gets the remaining combinations, and its NextPageId is never
				// set by this code. If max is reached exactly on the final distinct combination,
				// the page stored under the last GUID gets an empty array.
				res1.AvailableOnes = ls2.ToArray();
			}

			// The first page is always the one returned. Later pages are fetched by passing each
			// NextPageId back in.
			return res;
		}
		#endregion

		#region FromRef
		/// <summary>
		/// The MaterializeShortMessageAttachments method retrieves a ShortMessageAttachmentSet that
		/// holds the ShortMessageAttachment instances to which a given
		/// ShortMessage instance relates to via
		/// nav link
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source ShortMessage instance</param>
		/// <returns>Related ShortMessageAttachmentSet instance</returns>
		public ShortMessageAttachmentSet MaterializeShortMessageAttachments (
                        CallContext cntx, ShortMessage entity)
		{
            // Makes no query. It describes the attachment set of this message by a filter on
            // MessageID; an entity whose ID is m1 gives the filter MessageID == "m1". The name
            // combines the set name with the localized Table resource string.
            MembershipPlusRepoBase db = null; ShortMessageRepoBase rp = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				rp = db.CreateShortMessageRepo();

				return new ShortMessageAttachmentSet()
				{
					NameSpace = "dbo",
					Name = "ShortMessageAttachments " + GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Table,
					EntityName = "ShortMessageAttachment",
					SetFilter = "MessageID == \"" + entity.ID + "\""
				};

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
			}
		}

		/// <summary>
		/// The MaterializeAllShortMessageAttachments method retrieves all of the ShortMessageAttachment instances
		/// to which a given ShortMessage instance relates to
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source ShortMessage instance</param>
		/// <returns>Related ShortMessageAttachment instances</returns>
		public System.Collections.Generic.IEnumerable<ShortMessageAttachment> MaterializeAllShortMessageAttachments (
                        CallContext cntx, ShortMessage entity)
		{
			// Loads every attachment of the message, cached under the message's key.
			if (cntx.DirectDataAccess)
				return _MaterializeAllShortMessageAttachments(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"MaterializeAllShortMessageAttachments::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.IEnumerable<ShortMessageAttachment> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessageAttachment>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessageAttachment>;
					if (res1 == null)
					{
						lp = false;
						res1 = _MaterializeAllShortMessageAttachments(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.IEnumerable<ShortMessageAttachment> _MaterializeAllShortMessageAttachments (
                        CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase rp = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
                rp = db.CreateShortMessageRepo();
                rp.RDBContext.OpenRepoConnection(cntx);

				// Null is passed as the third argument of the lower-set query.
				return rp.RepoQueryAllLowerShortMessageAttachments(cntx, 
						entity, null);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
                rp.RDBContext.CloseRepoConnection(cntx);
			}
		}
		/// <summary>
		/// The MaterializeShortMessageAudiences method retrieves a ShortMessageAudienceSet that
		/// holds the ShortMessageAudience instances to which a given
		/// ShortMessage instance relates to via
		/// nav link
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source ShortMessage instance</param>
		/// <returns>Related ShortMessageAudienceSet instance</returns>
		public ShortMessageAudienceSet MaterializeShortMessageAudiences (
                        CallContext cntx, ShortMessage entity)
		{
            // Like MaterializeShortMessageAttachments, this builds an audience set descriptor with
            // the filter MsgID == "<entity ID>" and runs no query.
            MembershipPlusRepoBase db = null; ShortMessageRepoBase rp = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				rp = db.CreateShortMessageRepo();

				return new ShortMessageAudienceSet()
				{
					NameSpace = "dbo",
					Name = "ShortMessageAudiences " + GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Table,
					EntityName = "ShortMessageAudience",
					SetFilter = "MsgID == \"" + entity.ID + "\""
				};

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
			}
		}

		/// <summary>
		/// The MaterializeAllShortMessageAudiences method retrieves all of the ShortMessageAudience instances
		/// to which a given ShortMessage instance relates to
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source ShortMessage instance</param>
		/// <returns>Related ShortMessageAudience instances</returns>
		public System.Collections.Generic.IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences (
                        CallContext cntx, ShortMessage entity)
		{
			// Loads every audience entry of the message, cached under the message's key.
			if (cntx.DirectDataAccess)
				return _MaterializeAllShortMessageAudiences(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"MaterializeAllShortMessageAudiences::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.IEnumerable<ShortMessageAudience> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessageAudience>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessageAudience>;
					if (res1 == null)
					{
						lp = false;
						res1 = _MaterializeAllShortMessageAudiences(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.IEnumerable<ShortMessageAudience> _MaterializeAllShortMessageAudiences (
                        CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase rp = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
                rp = db.CreateShortMessageRepo();
                rp.RDBContext.OpenRepoConnection(cntx);

				// Null is passed as the third argument of the lower-set query.
				return rp.RepoQueryAllLowerShortMessageAudiences(cntx, 
						entity, null);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
                rp.RDBContext.CloseRepoConnection(cntx);
			}
		}
		/// <summary>
		/// The MaterializeShortMessages method retrieves a ShortMessageSet that
		/// holds the ShortMessage instances to which a given
		/// ShortMessage instance relates to via
		/// nav link
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source ShortMessage instance</param>
		/// <returns>Related ShortMessageSet instance</returns>
		public ShortMessageSet MaterializeShortMessages (
                        CallContext cntx, ShortMessage entity)
		{
            // Builds a descriptor for the messages whose ReplyToID equals this message's ID. No
            // query runs.
            MembershipPlusRepoBase db = null; ShortMessageRepoBase rp = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				rp = db.CreateShortMessageRepo();

				return new ShortMessageSet()
				{
					NameSpace = "dbo",
					Name = "ShortMessages " + GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Table,
					EntityName = "ShortMessage",
					SetFilter = "ReplyToID == \"" + entity.ID + "\""
				};

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
			}
		}

		/// <summary>
		/// The MaterializeAllShortMessages method retrieves all of the ShortMessage instances
		/// to which a given ShortMessage instance relates to
		/// </summary>
		/// <param name="cntx">CallContext</param>
		/// <param name="entity">Source ShortMessage instance</param>
		/// <returns>Related ShortMessage instances</returns>
		public System.Collections.Generic.IEnumerable<ShortMessage> MaterializeAllShortMessages (
                        CallContext cntx, ShortMessage entity)
		{
			// Loads every message whose reply link points to this one, cached under the entity's
			// key.
			if (cntx.DirectDataAccess)
				return _MaterializeAllShortMessages(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"MaterializeAllShortMessages::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.IEnumerable<ShortMessage> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<ShortMessage>;
					if (res1 == null)
					{
						lp = false;
						res1 = _MaterializeAllShortMessages(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.IEnumerable<ShortMessage> _MaterializeAllShortMessages (
                        CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase rp = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
                rp = db.CreateShortMessageRepo();
                rp.RDBContext.OpenRepoConnection(cntx);

				// Null is passed as the third argument of the lower-set query.
				return rp.RepoQueryAllLowerShortMessages(cntx, 
						entity, null);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
                rp.RDBContext.CloseRepoConnection(cntx);
			}
		}
		#endregion
	#endregion

	#region Entity Load

		/// <summary>
		/// The LoadEntityByKey method retrieves a single ShortMessage entity given by its
		/// primary key
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="_ID">The primary key</param>
		/// <returns>ShortMessage instance</returns>
		public ShortMessage LoadEntityByKey(CallContext cntx, System.String _ID)
		{
			// Loads one message by primary key, with the raw key placed in the cache key.
			if (cntx.DirectDataAccess)
				return _LoadEntityByKey(cntx, _ID);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"LoadEntityByKey::" + cntx.CacheKey("ShortMessage") + "_" + _ID
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				ShortMessage res1 = cache[FirstKey] as ShortMessage;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as ShortMessage;
					if (res1 == null)
					{
						lp = false;
						res1 = _LoadEntityByKey(cntx, _ID);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						// A key with no matching entity is not cached, so repeated lookups of that
						// key reach the repo every time.
						if (res1 != null)
						{
							CacheItem casheItem = new CacheItem(FirstKey);
							casheItem.Value = res1;
							CacheItemPolicy policy = new CacheItemPolicy();
							policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
							policy.Priority = CacheItemPriority.Default;

							cache.Add(casheItem, policy);
						}
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}


		private ShortMessage _LoadEntityByKey(CallContext cntx, System.String _ID)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// RepoLookupByKey returns the entity for the key. Its result, null included, is
				// passed back unchanged.
				ShortMessage res = R.RepoLookupByKey(cntx, _ID);

				return res;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}

		/// <summary>
		/// The LoadEntityGraphRecurs method retrieves a graph an entity of type ShortMessage
		/// that has a given primary key and its relative objects.
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="excludedSets">Optional array of entityset types to exclude from retrieved object graph.
		/// The value of this parameters is normaly null, but it is sometimes used to decrease number
		/// of service calls when user interface ouput is know not to be using some
		/// certain type of relative entity</param>
		/// <param name="futherDrillSets">Sometimes the client application need to retrieve
		/// the relative object of the relative object, and so forth.
		/// This parameter is an array of EntitySetRelation class. each member of
		/// the array has two fields: SetType and RelatedSets.
		/// For each first level relative set to source entity (i.e. relative to the
		/// ShortMessage type of entity), SetType member should be set to the
		/// EntitySetType member of the first level set, and RelatedSets member to an
		/// array of EntitySetType values of all of the Descendant sets.
		/// The parameter could be null, which means all further levels of relative sets.
		/// </param>
		/// <returns>ShortMessage instance</returns>
		public ShortMessage LoadEntityGraphRecurs(CallContext cntx, System.String _ID,
			EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// Loads the message and its related sets, with the exclusion and drill-down choices
			// encoded into the cache key.
			if (cntx.DirectDataAccess)
				return _LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);

			// Encodes the two option arrays into the key. With both null the suffix is
			// "::ALL::futher::NONE". Excluding X, with one relation of type Y that has no
			// RelatedSets, gives "::X::futher::Y>>ALL". Array order changes the suffix.
			string ArrKeys = "";
			if (excludedSets != null)
			{
				foreach (EntitySetType st in excludedSets)
					ArrKeys += "::" + st.ToString();
			}
			else
				ArrKeys += "::ALL";

			ArrKeys += "::futher";
			if (futherDrillSets != null)
			{
				foreach (EntitySetRelation set in futherDrillSets)
				{
					ArrKeys += "::" + set.SetType.ToString();
					if (set.RelatedSets != null)
					{
						ArrKeys += ">>";
						foreach (EntitySetType st in set.RelatedSets)
							ArrKeys += "::" + st.ToString();
					}
					else
						ArrKeys += ">>ALL";

				}
			}
			else
				ArrKeys += "::NONE";

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"LoadEntityGraphRecurs::" + cntx.CacheKey("ShortMessage") + "_" + _ID + ArrKeys
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				ShortMessage res1 = cache[FirstKey] as ShortMessage;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as ShortMessage;
					if (res1 == null)
					{
						lp = false;
						res1 = _LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						// Only a loaded graph is cached. A missing key is looked up again on every
						// call.
						if (res1 != null)
						{
							CacheItem casheItem = new CacheItem(FirstKey);
							casheItem.Value = res1;
							CacheItemPolicy policy = new CacheItemPolicy();
							policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
							policy.Priority = CacheItemPriority.Default;

							cache.Add(casheItem, policy);
						}
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}


		/// <summary>
		/// Hands the key and both option arrays to RepoLoadEntityGraphRecurs unchanged.
		/// </summary>
		private ShortMessage _LoadEntityGraphRecurs(CallContext cntx, System.String _ID,
			EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				ShortMessage res =
					R.RepoLoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);

				return res;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// The LoadEntityByNature method retrieves entities of type ShortMessage
		/// whose primary keys are given
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="_ID">The primary keys separated by comma</param>
		/// <returns>List of ShortMessage instances</returns>
		public System.Collections.Generic.List<ShortMessage> LoadEntityByNature(CallContext cntx, System.String _ID)
		{
			// Looks up messages by the _ID string. The result is cached as a List, and only
			// non-null lists are stored.
			if (cntx.DirectDataAccess)
				return _LoadEntityByNature(cntx, _ID);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"LoadEntityByNature::" + cntx.CacheKey("ShortMessage") + "_" + _ID
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.List<ShortMessage> res1 = cache[FirstKey] as System.Collections.Generic.List<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.List<ShortMessage>;
					if (res1 == null)
					{
						lp = false;
						res1 = _LoadEntityByNature(cntx, _ID);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						if (res1 != null)
						{
							CacheItem casheItem = new CacheItem(FirstKey);
							casheItem.Value = res1;
							CacheItemPolicy policy = new CacheItemPolicy();
							policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
							policy.Priority = CacheItemPriority.Default;

							cache.Add(casheItem, policy);
						}
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.List<ShortMessage> _LoadEntityByNature(CallContext cntx, System.String _ID)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// RepoLookupByNature receives the _ID string as given.
				System.Collections.Generic.List<ShortMessage> res = R.RepoLookupByNature(cntx, _ID);

				return res;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}
	#endregion

	#region Hierarchy Load

		/// <summary>
		/// If the repository entity has a hierarchical nature, this method
		/// could be used to get the roots of the hierarchy/ forest
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <returns>Root EntityAbs instances</returns>
		public System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>> LoadEntitySetRoots(CallContext cntx)
		{
			// The key depends only on the call context, so every request in the same context
			// shares one cached roots result.
			if (cntx.DirectDataAccess)
				return _LoadEntitySetRoots(cntx);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"LoadEntitySetRoots::" + cntx.CacheKey("ShortMessage")
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>>;
					if (res1 == null)
					{
						lp = false;
						res1 = _LoadEntitySetRoots(cntx);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>> _LoadEntitySetRoots(CallContext cntx)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// RepoLoadRoots returns the root nodes.
				System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>> res = R.RepoLoadRoots(cntx);

				return res;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// If the repository entity has a hierarchical nature, this method
		/// could be used to get a single entity at higher levels by giving an instance
		/// of one of nodes
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="node">An EntityAbs instance given as the reference for hierarchical traversal</param>
		/// <returns>Higher level EntityAbs node instance or null</returns>
		public EntityAbs<ShortMessage> LoadEntityParent(CallContext cntx, EntityAbs<ShortMessage> node)
		{
			// The key uses the cache key of the node's DataBehind entity, so the node must carry
			// its entity.
			if (cntx.DirectDataAccess)
				return _LoadEntityParent(cntx, node);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"LoadEntityParent::" + cntx.CacheKey("ShortMessage") + "_" + node.DataBehind.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				EntityAbs<ShortMessage> res1 = cache[FirstKey] as EntityAbs<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as EntityAbs<ShortMessage>;
					if (res1 == null)
					{
						lp = false;
						res1 = _LoadEntityParent(cntx, node);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private EntityAbs<ShortMessage> _LoadEntityParent(CallContext cntx, EntityAbs<ShortMessage> node)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// RepoLoadParent receives the node as given.
				EntityAbs<ShortMessage> res = R.RepoLoadParent(cntx, node);

				return res;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// If the repository entity has a hierarchical nature, this method
		/// could be used to get a collection of children nodes (at one level lower)
		/// by giving an instance of one of nodes
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="node">An EntityAbs instance given as the reference for hierarchical traversal</param>
		/// <returns>A list of lower level EntityAbs node instances or null</returns>
		public System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>> LoadEntityChildren(CallContext cntx, EntityAbs<ShortMessage> node)
		{
			// Cached per node entity, with its own prefix so it does not share an entry with
			// LoadEntityParent.
			if (cntx.DirectDataAccess)
				return _LoadEntityChildren(cntx, node);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"LoadEntityChildren::" + cntx.CacheKey("ShortMessage") + "_" + node.DataBehind.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>> res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>>;
					if (res1 == null)
					{
						lp = false;
						res1 = _LoadEntityChildren(cntx, node);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>> _LoadEntityChildren(CallContext cntx, EntityAbs<ShortMessage> node)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// RepoLoadChildren receives the node as given.
				System.Collections.Generic.IEnumerable<EntityAbs<ShortMessage>> res = R.RepoLoadChildren(cntx, node);

				return res;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// If the repository entity has a hierarchical nature, this method
		/// could be used to get the entire hierarchy of the sub-tree of any node
		/// including the parent nodes and their childnodes recursively
		/// by giving an instance of one entity (as reference for starting node)
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="entity">An ShortMessage instance serving as the reference for hierarchical traversal</param>
		/// <returns>An Ephemeral EntityAbs instance  containing the whole recursive hierarchy</returns>
		public EntityAbs<ShortMessage> LoadEntityFullHierarchyRecurs(CallContext cntx, ShortMessage entity)
		{
			// Cached per entity. This differs from LoadEntityHierarchyRecurs only by the fixed
			// level arguments its worker passes.
			if (cntx.DirectDataAccess)
				return _LoadEntityFullHierarchyRecurs(cntx, entity);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"LoadEntityFullHierarchyRecurs::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				EntityAbs<ShortMessage> res1 = cache[FirstKey] as EntityAbs<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as EntityAbs<ShortMessage>;
					if (res1 == null)
					{
						lp = false;
						res1 = _LoadEntityFullHierarchyRecurs(cntx, entity);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private EntityAbs<ShortMessage> _LoadEntityFullHierarchyRecurs(CallContext cntx, ShortMessage entity)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// -1 is passed for both the upper and lower level counts, in place of
				// caller-chosen levels.
				EntityAbs<ShortMessage> res = R.RepoLoadHierarchyRecurs(cntx, entity, -1, -1);

				return res;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}


		/// <summary>
		/// If the repository entity has a hierarchical nature, this method
		/// could be used to get a hierarchy of parent nodes
		/// continued upto specified number of upper/lower levels by giving an instance
		/// of one entity (as reference for starting node)
		/// 
		/// </summary>
		/// <param name="cntx">The call context</param>
		/// <param name="entity">An ShortMessage instance serving as the reference for hierarchical traversal</param>
		/// <param name="uplev">Number of upper levels to retrieve (0 for no upper level)</param>
		/// <param name="lowlev">Number of lower levels to retrieve (0 for no lower level)</param>
		/// <returns>An EntityAbs instance containing the given entity in the Entity property and specified set of levels of upper/lower levels</returns>
		public EntityAbs<ShortMessage> LoadEntityHierarchyRecurs(CallContext cntx, ShortMessage entity, int uplev, int lowlev)
		{
			// Loads a hierarchy around the entity limited to uplev levels up and lowlev levels
			// down.
			if (cntx.DirectDataAccess)
				return _LoadEntityHierarchyRecurs(cntx, entity, uplev, lowlev);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			// Both level counts join the key, so uplev 2 and lowlev 1 end it with "_2_1", and
			// every pair of levels is cached separately.
			string FirstKey =
				Md5Key(
					"LoadEntityHierarchyRecurs::" + cntx.CacheKey("ShortMessage") + "_" + entity.CacheKey
						+ "_" + uplev + "_" + lowlev
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				EntityAbs<ShortMessage> res1 = cache[FirstKey] as EntityAbs<ShortMessage>;
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as EntityAbs<ShortMessage>;
					if (res1 == null)
					{
						lp = false;
						res1 = _LoadEntityHierarchyRecurs(cntx, entity, uplev, lowlev);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						CacheItem casheItem = new CacheItem(FirstKey);
						casheItem.Value = res1;
						CacheItemPolicy policy = new CacheItemPolicy();
						policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
						policy.Priority = CacheItemPriority.Default;

						cache.Add(casheItem, policy);
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private EntityAbs<ShortMessage> _LoadEntityHierarchyRecurs(CallContext cntx, ShortMessage entity, int uplev, int lowlev)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				// The caller's level counts go to the repo unchanged.
				EntityAbs<ShortMessage> res = R.RepoLoadHierarchyRecurs(cntx, entity, uplev, lowlev);

				return res;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}
	#endregion

	#region Msgdata Load/Update

		/// <summary>
		/// Loads a binary array of data corresponding to the given entity  the Msgdata Field of
		/// ShortMessage
		/// </summary>
		/// <param name="_ID">ID of the entity whose msgdata is to be loaded</param>
		public byte[] LoadEntityMsgData(CallContext cntx, System.String _ID)
		{
			// Loads the raw message data bytes. Only non-null data is cached, so absent data is
			// requested from the repo again each time.
			if (cntx.DirectDataAccess)
				return _LoadEntityMsgData(cntx, _ID);

			bool qp = false;
			bool qq = false;
			bool lp = true;

			string FirstKey =
				Md5Key(
					"LoadEntityMsgData::" + cntx.CacheKey("ShortMessage") + "_" + _ID
			);

			try
			{
				_lock.EnterReadLock();
				qp = true;
				byte[] res1 = cache[FirstKey] as byte[];
				_lock.ExitReadLock();
				qp = false;

				if (res1 == null)
				{
					_lock.EnterWriteLock();
					qq = true;
					res1 = cache[FirstKey] as byte[];
					if (res1 == null)
					{
						lp = false;
						res1 = _LoadEntityMsgData(cntx, _ID);
						lp = true;
						int delay = 10;
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShortMessageCacheTime"]))
							delay = int.Parse(ConfigurationManager.AppSettings["ShortMessageCacheTime"]);

						if (res1 != null)
						{
							CacheItem casheItem = new CacheItem(FirstKey);
							casheItem.Value = res1;
							CacheItemPolicy policy = new CacheItemPolicy();
							policy.AbsoluteExpiration = DateTime.Now.AddSeconds(delay);
							policy.Priority = CacheItemPriority.Default;

							cache.Add(casheItem, policy);
						}
					}
					_lock.ExitWriteLock();
					qq = false;
				}

				return res1;
			}
			catch (Exception ex)
			{
				if (lp)
				{
					HandleException(ex);
					return null;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (qp)
				{
					_lock.ExitReadLock();
				}
				else if (qq)
				{
					_lock.ExitWriteLock();
				}
			}
		}

		private byte[] _LoadEntityMsgData(CallContext cntx, System.String _ID)
		{
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
				db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
				R.RDBContext.OpenRepoConnection(cntx);

				System.Tuple<byte[], bool> res = R.RepoLoadEntityMsgData(cntx, _ID);

				// The repo returns a bytes-and-flag pair, and the bytes are passed on only when
				// the flag is true. Otherwise null is returned, which the cached wrapper does not
				// store.
				return res.Item2 ? res.Item1 : null ;

			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}

		/// <summary>
		/// Updates the Msgdata Field
		/// of entity identified by the given  Key
		/// </summary>
		/// <param name="_ID">ID of the entity whose msgdata is to be updated</param>
		public void UpdateEntityMsgData(CallContext cntx, System.String _ID, byte[] data)
		{
            // Writes new message data in its own transaction, without caching. Failures are
            // reported only through HandleException, because this method returns nothing.
            MembershipPlusRepoBase db = null; ShortMessageRepoBase R = null;

			try
			{
                db = datastore;
				cntx.CurrentDBContext = db;

				RepoLoader.SetupRepoDatabase(cntx, db);
				R = db.CreateShortMessageRepo();
                R.RDBContext.OpenRepoConnection(cntx);

                // The update always runs inside a transaction, whatever UpdateTransaction says.
                R.RDBContext.BeginRepoTransaction(cntx);
                R.RepoUpdateEntityMsgData(cntx, _ID, data);
                R.RDBContext.CommitRepoAction(cntx);

			}
			catch (Exception ex)
			{
                // Rollback comes before HandleException, so the data write is undone before the
                // failure is reported.
                R.RDBContext.RollbackRepoAction(cntx);				
                HandleException(ex);
			}
			finally
			{
				db.CloseRepoConnection(cntx);
			}
		}

	#endregion

	#region Query Syntax

		/// <summary>
		/// Sets the lexical context's language from the caller's accepted languages before asking
		/// for the sort options that can follow the given sorters. Failures return null after
		/// HandleException.
		/// </summary>
		public TokenOptions GetNextSorterOps(CallContext cntx, System.Collections.Generic.List<QToken> sorters)
		{
			try
			{
				LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
				return ShortMessageRepoBase.NextSorters(sorters);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
		}

		/// <summary>
		/// Sets the same language context, then asks for the filter options that can follow the
		/// given query expression and token string. Failures return null after HandleException.
		/// </summary>
		public TokenOptions GetNextFilterOps(CallContext cntx,
			QueryExpresion qexpr, string tkstr)
		{
			try
			{
				LexicContext.CurrentAcceptLang = cntx.AcceptLanguages;
				return ShortMessageRepoBase.NextFilters(qexpr, tkstr);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
		}
	#endregion
	}

}
