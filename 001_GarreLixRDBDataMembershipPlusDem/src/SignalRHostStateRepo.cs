/*
 * Keeps SignalRHostState rows in one process-wide static list and serves add or update, remove,
 * key lookup, queries, counts and paging over it. Writes and the read methods that enumerate the
 * list run under the single static SyncRoot lock. Rows are keyed by the pair HostName plus
 * ApplicationID, and each must point at an entry in Application_Repo.DataList. An attached parent
 * application is saved first through the context's Application_ repository. Stored rows carry a
 * delegate that finds their parent by ID, which InitRelationship and ResetRelationship install or
 * clear. Query methods plug the list into the sort token's QueryProvider, whose GenQuery builds
 * the filtered, ordered sequence.
 */
namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading;

	public class SignalRHostStateRepo : SignalRHostStateRepoBase
	{
		/// <summary>
		/// Static, so every instance of this repository shares one lock that guards _dataList.
		/// </summary>
		private static object SyncRoot = new object();

		/// <summary>
		/// Stays null until DataList is first read; InitRelationship and ResetRelationship treat
		/// null as nothing loaded and return.
		/// </summary>
		internal static List<SignalRHostState> _dataList = null;

		internal static List<SignalRHostState> DataList
		{
			get
			{
				// Creates the list on first use; this creation is not done under SyncRoot.
				return SignalRHostStateRepo._dataList ?? (SignalRHostStateRepo._dataList = new List<SignalRHostState>());
			}
		}

		/// <summary>
		/// Gives every stored row a delegate that resolves its parent in Application_Repo.DataList
		/// by ApplicationID when invoked, and clears its DistinctString.
		/// </summary>
		internal static void InitRelationship()
		{
			if (SignalRHostStateRepo._dataList == null)
				return;

			foreach (var d in _dataList.Select(d => d))
			{
				// Copying the key into a local makes the closure capture the value the row has
				// now, so a later change to d.ApplicationID does not change which parent the
				// delegate finds.
				string e_ApplicationID = d.ApplicationID;
				d.AutoLoadApplication_Ref = new Func<Application_>(() => Application_Repo.DataList.Where(a => a.ID == e_ApplicationID).SingleOrDefault());
				d.DistinctString = null;
			}
		}

		/// <summary>
		/// Detaches every stored row from its parent by clearing both the cached Application_Ref
		/// and the loader delegate.
		/// </summary>
		internal static void ResetRelationship()
		{
			if (SignalRHostStateRepo._dataList == null)
				return;

			foreach (var d in _dataList.Select(d => d))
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

		public override bool RepoDoesExist(CallContext cntx)
		{
			return true;
		}

		/// <summary>
		/// All add or update work runs under SyncRoot, including the nested save of the parent
		/// application.
		/// </summary>
		public override SignalRHostStateUpdateResult RepoAddOrUpdate(CallContext cntx, SignalRHostState entity)
		{
			lock (SyncRoot)
			{
				return this._repoAddOrUpdate(cntx, entity);
			}
		}

		/// <summary>
		/// Steps run in a fixed order: save a changed parent, check the foreign key, find an
		/// existing row by key, then either insert or merge. UpdatedItem in the result is always
		/// the caller's entity, not the stored row.
		/// </summary>
		private SignalRHostStateUpdateResult _repoAddOrUpdate(CallContext cntx, SignalRHostState entity)
		{
			var ret = new SignalRHostStateUpdateResult { UpdatedItem = entity };

			//always ensure reference parent exist [do nothing if null]
			if (entity.Application_Ref != null && (entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted))
			{
				// The parent is saved only when it is attached and is either changed or not yet
				// persisted; a null Application_Ref skips this step.
				var result = this.RDBContext.CreateApplication_Repo().RepoAddOrUpdate(cntx, entity.Application_Ref);

				// A parent conflict or a missing updated item marks this result with flag 2048 and
				// reports the entity as the conflict item.
				if (result.ConflictItem != null || result.UpdatedItem == null)
				{
					ret.OpStatus |= 2048;
					ret.ConflictItem = entity;
					return ret;
				}

				// If the parent's status carries any of flags 4, 32, 2048 or 4096, this call stops
				// with flag 2048 and passes the parent's status on in RelatedOpStatus.
				if ((result.OpStatus & 4) != 0 || (result.OpStatus & 32) != 0 || (result.OpStatus & 2048) != 0 || (result.OpStatus & 4096) != 0)
				{
					ret.OpStatus |= 2048;
					ret.RelatedOpStatus = result.OpStatus;
					return ret;
				}

				// The entity adopts the ID the parent was actually stored under; when the parent
				// result also has flag 64, this result gains flag 128.
				if (entity.ApplicationID != result.UpdatedItem.ID)
				{
					entity.ApplicationID = result.UpdatedItem.ID;
					if ((result.OpStatus & 64) != 0)
						ret.OpStatus |= 128;
				}
			}

			// Foreign key check: with IgnoreInvalideItems the call returns flag 32 before the
			// entity's state flags are reset below, otherwise it throws.
			if (Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault() == null)
			{
				if (cntx.IgnoreInvalideItems)
				{
					ret.OpStatus |= 32;
					return ret;
				}
				else
					throw new Exception("Foreign key invalid!");
			}

			// Runs before the key search, so the match below compares the values as
			// NormalizeValues leaves them.
			entity.NormalizeValues();

			//conflict check if detected
			var conflict = DataList.Where(d => d.HostName == entity.HostName && d.ApplicationID == entity.ApplicationID).SingleOrDefault();

			if (conflict == null)
			{
				if (string.IsNullOrEmpty(entity.ApplicationID)) entity.ApplicationID= Guid.NewGuid().ToString();

				// The list holds the object ShallowCopy returns, not the caller's entity, and that
				// stored row gets its own parent loader delegate.
				conflict = entity.ShallowCopy(false, false);
				DataList.Add(conflict);
				string e_ApplicationID = conflict.ApplicationID;
				conflict.AutoLoadApplication_Ref = new Func<Application_>(() => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault());
				conflict.IsPersisted = true;

				conflict.IsEntityChanged = false;
				conflict.DistinctString = null;
				ret.OpStatus |= 1;
				// The update event receives the caller's entity with flag 1.
				this.RDBContext.OnEntityUpdated(EntitySetType.SignalRHostState, ret.OpStatus, entity);
			}
			else
			{
				// Read before any change so the merge decision uses the entity's state on entry.
				var isLastMsgIdModified = entity.IsLastMsgIdModified;

				// An existing row may be touched only if the entity is already persisted,
				// OverrideExisting is set, or LastMsgId is unchanged. Example: a new, unpersisted
				// entity whose key matches a stored row and whose LastMsgId was modified, with no
				// override, falls to the else branch and gets flag 4 or an exception.
				if (entity.IsPersisted || cntx.OverrideExisting || !(isLastMsgIdModified))
				{	
					// Scans for the first row with the same key as the conflict found above.
					for (int i = 0; i < DataList.Count; i++)
					{
						if (DataList[i].HostName == entity.HostName && DataList[i].ApplicationID == entity.ApplicationID)
						{
							if (entity.HostName != conflict.HostName)
							{
								entity.HostName = conflict.HostName;
								ret.OpStatus |= 8;
							}

							// Only a LastMsgId change merges into the stored row, sets flag 2 and
							// raises an update event; otherwise flag 1024 is set when flag 8 was
							// not.
							if (isLastMsgIdModified)
							{
								SignalRHostState.MergeChanges(entity, conflict);
								conflict.IsLastMsgIdModified = false;
								ret.OpStatus |= 2;

								this.RDBContext.OnEntityUpdated(EntitySetType.SignalRHostState, ret.OpStatus, entity);
							}
							else if ((ret.OpStatus & 8) == 0)
								ret.OpStatus |= 1024;
							break;
						}
					}
				}
				else
				{
					if (cntx.IgnoreInvalideItems)
						ret.OpStatus |= 4;
					else
						throw new Exception("Overwriting existing entity is not allowed");
				}
			}

			// Reached on insert, merge, no-op and flag 4 rejection alike, so in each of these
			// cases the caller's entity ends up marked persisted and unchanged.
			entity.IsPersisted = true;
			entity.IsEntityChanged = false;

			entity.DistinctString = null;
			entity.IsLastMsgIdModified = false;
			return ret;
		}

		public override void RepoRemove(CallContext cntx, SignalRHostState entity)
		{
			lock (SyncRoot)
			{
				this._repoRemove(cntx, entity);
			}
		}

		/// <summary>
		/// Removes the first row matching the entity's key; an unknown key returns without raising
		/// any event.
		/// </summary>
		private void _repoRemove(CallContext cntx, SignalRHostState entity)
		{
			int index = -1;

			for (int i = 0; i < DataList.Count; i++)
			{
				if (DataList[i].HostName == entity.HostName && DataList[i].ApplicationID == entity.ApplicationID)
				{
					index = i;
					break;
				}
			}

			if (index == -1)
				return;

			// Clears the stored row's parent loader before it leaves the list, then raises an
			// event with flag 256 for the caller's entity.
			DataList[index].AutoLoadApplication_Ref = null;
			DataList.RemoveAt(index);
			this.RDBContext.OnEntityUpdated(EntitySetType.SignalRHostState, 256, entity);
		}

		public override SignalRHostState RepoLookupByKey(CallContext cntx, string _HostName, string _ApplicationID)
		{
			SignalRHostState result = null;

			bool lockTaken = false;

			try
			{
				// Monitor.Enter with lockTaken lets the finally block release the lock only when
				// it was really acquired.
				Monitor.Enter(SyncRoot, ref lockTaken);
				// Returns a ShallowCopy of the match or null; more than one match makes
				// SingleOrDefault throw.
				result = DataList.Where(d => d.HostName == _HostName && d.ApplicationID == _ApplicationID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}

                return result;
		}

		public override SignalRHostState RepoLoadEntityGraphRecurs(CallContext cntx, string _HostName, string _ApplicationID, EntitySetType[] excludedSets,EntitySetRelation[] futherDrillSets)
		{
			// A null lookup result is passed on; RepoLoadDependOnsRecurs returns at once for null.
			SignalRHostState ret = this.RepoLookupByKey(cntx, _HostName, _ApplicationID);

			this.RepoLoadDependOnsRecurs(cntx, ret, excludedSets, futherDrillSets);
			this.RepoLoadDependentsRecurs(cntx, ret, excludedSets, futherDrillSets);

			return ret;
		}

		public override List<SignalRHostState> RepoLookupByNature(CallContext cntx, string _HostName, string _ApplicationID)
		{
			List<SignalRHostState> result = null;

			bool lockTaken = false;

			try
			{
				Monitor.Enter(SyncRoot, ref lockTaken);
				// Same key filter as RepoLookupByKey, but yields a list of copies, empty when
				// nothing matches.
				result = DataList.Where(d => d.HostName == _HostName && d.ApplicationID == _ApplicationID).Select(d => d.ShallowCopy(false, false)).ToList();
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}

                return result;
		}

		public override Application_ LoadUpperApplication_Ref(CallContext cntx, SignalRHostState entity)
		{
			Application_ ret = null;

			bool lockTaken = false;

			try
			{
				// Takes this repository's SyncRoot while reading Application_Repo.DataList, and
				// returns a copy of the parent or null.
				Monitor.Enter(SyncRoot, ref lockTaken);
				ret = Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}

			return ret;
		}

		/// <summary>
		/// Attaches the parent application unless Application_ is excluded, recurses into the
		/// parent's own parents, and, when a drill entry for Application_ exists, loads the
		/// parent's dependents as well.
		/// </summary>
		public void RepoLoadDependOnsRecurs(CallContext cntx, SignalRHostState entity, EntitySetType[] excludedSets,EntitySetRelation[] futherDrillSets)
		{
			if (entity == null)
				return;

			if (excludedSets == null ||
				!excludedSets.Contains(EntitySetType.Application_))
			{
				Application_Repo _Application_Repo = new Application_Repo();

				// An Application_Ref already set on the entity is kept; only a null one is
				// fetched.
				if (entity.Application_Ref == null)
					entity.Application_Ref = LoadUpperApplication_Ref(cntx, entity);

				_Application_Repo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);

				if (futherDrillSets != null)
				{
					var entityDrillWrp = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();

					if (entityDrillWrp != null)
					{
						// SignalRHostState is added to the exclusions so loading the parent's
						// dependents does not come back to this set. Example: excludedSets null
						// and a drill entry with RelatedSets [X] give the exclusions
						// [SignalRHostState, X].
						var subFurtherExclSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();

						subFurtherExclSets.Add(EntitySetType.SignalRHostState);

						if (entityDrillWrp.RelatedSets != null && entityDrillWrp.RelatedSets.Length > 0)
							subFurtherExclSets.AddRange(entityDrillWrp.RelatedSets);

						_Application_Repo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, subFurtherExclSets.ToArray(), futherDrillSets);
					}
				}
			}
		}

		public void RepoLoadDependentsRecurs(CallContext cntx, SignalRHostState entity, EntitySetType[] excludedSets,EntitySetRelation[] futherDrillSets)
		{
		}

		public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
		{
			long ret = 0;

			bool lockTaken = false;

			// The sequence is lazy, so it is only enumerated inside the lock below.
			IEnumerable<SignalRHostState> recs = DataList.Select(d => d);

			try
			{
				Monitor.Enter(SyncRoot, ref lockTaken);

				if (queryptr == null)
				{
					ret = recs.Count();

					return ret;
				}

				// The token's provider gets this list as its Source, and GenQuery returns the
				// filtered sequence with exec reporting whether the query could run; false raises
				// "syntax error".
				var _tempProvider = queryptr.Provider as SignalRHostStateRepoBase.QueryProvider;
				_tempProvider.Source = recs;
				bool exec;
				recs = _tempProvider.GenQuery(cntx, null, out exec);

				if (exec)
				{
					ret = recs.Count();
					return ret;
				}
				else
					throw new Exception("syntax error");
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}
		}

		public override IEnumerable<SignalRHostState> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return this._Query(cntx, queryptr, maxcount, shallowCopy: false);
		}

		/// <summary>
		/// The sequence returned is built into a list while the lock is held. With shallowCopy
		/// false, callers get the live stored rows.
		/// </summary>
		private IEnumerable<SignalRHostState> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			IEnumerable<SignalRHostState> ret = null;

			bool lockTaken = false;

			try
			{
				Monitor.Enter(SyncRoot, ref lockTaken);

				if (queryptr == null)
				{
					// With no token the list is read in stored order; Take runs before ToList, so
					// maxcount 0 gives an empty list.
					ret = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);

					if (maxcount.HasValue)
					{
						ret = ret.Take(maxcount.Value);
					}

					return ret.ToList();
				}

				IEnumerable<SignalRHostState> recs = DataList.Select(d => d);

				var _tempProvider = queryptr.Provider as SignalRHostStateRepoBase.QueryProvider;
				_tempProvider.Source = recs;
				bool exec;
				ret = _tempProvider.GenQuery(cntx, null, out exec);

				if (exec)
				{
					if (maxcount.HasValue)
					{
						ret = ret.Take(maxcount.Value);
					}

					// Copies, if requested, are made after Take, so at most maxcount rows are
					// copied.
					return ret.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				}
				else
					throw new Exception("syntax error");
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}
		}

		public override IEnumerable<SignalRHostState> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return this._Query(cntx, queryptr, maxcount, shallowCopy: true);
		}

		public override long RepoConstraintQueryCount(CallContext cntx, SignalRHostStateSetConstraints constraints, SortToken queryptr)
		{
			// When ApplicationIDWrap is null the filter lets every row through; it is built
			// outside the lock but only enumerated inside it.
			IEnumerable<SignalRHostState> recs = DataList.Where(d => constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true);

			bool lockTaken = false;

			try
			{
				Monitor.Enter(SyncRoot, ref lockTaken);

				if (queryptr == null)
				{
					return recs.Count();
				}

				var _tempProvider = queryptr.Provider as SignalRHostStateRepoBase.QueryProvider;
				_tempProvider.Source = recs;
				bool exec;
				recs = _tempProvider.GenQuery(cntx, null, out exec);

				if (exec)
					return recs.Count();
				else
					throw new Exception("syntax error");
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}
		}

		//naive fkeys search and query impl
		public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, SignalRHostStateSetConstraints[] cnstSets, SortToken queryptr)
		{
			var ret = new List<ConstraintsPtr>();

			bool lockTaken = false;

			try
			{
				Monitor.Enter(SyncRoot, ref lockTaken);

				for (int fkeyIndex = 0; fkeyIndex < cnstSets.Length; fkeyIndex++)
				{
					var constraints = cnstSets[fkeyIndex];

					IEnumerable<SignalRHostState> recs = DataList.Where(d => constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true);


					if (queryptr == null)
					{
						int count = recs.Count();

						if (count > 0)
						{
							var ptr = new ConstraintsPtr();
							ptr.FkeysIndex = fkeyIndex;
							ptr.ItemCount = count;

							ret.Add(ptr);
						}
					}
					else
					{
						var _tempProvider = queryptr.Provider as SignalRHostStateRepoBase.QueryProvider;
						_tempProvider.Source = recs;
						bool exec;
						recs = _tempProvider.GenQuery(cntx, null, out exec);

						if (exec)
						{
							int count = recs.Count();

							if (count > 0)
							{
								var ptr = new ConstraintsPtr();
								ptr.FkeysIndex = fkeyIndex;
								ptr.ItemCount = count;

								ret.Add(ptr);
							}
						}
						else
							throw new Exception("syntax error");
					}
				}

				return ret.ToArray();
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}
		}

		public override IEnumerable<SignalRHostState> RepoConstraintQuery(CallContext cntx, SignalRHostStateSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return this._ConstraintQuery(cntx, constraints, queryptr, maxcount, shallowCopy: false);
		}

		/// <summary>
		/// Applies the ApplicationID constraint, then the optional token query, then maxcount, and
		/// finally copies if shallowCopy is true.
		/// </summary>
		private IEnumerable<SignalRHostState> _ConstraintQuery(CallContext cntx, SignalRHostStateSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			IEnumerable<SignalRHostState> recs = DataList.Where(d => constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true);

			bool lockTaken = false;

			try
			{
				Monitor.Enter(SyncRoot, ref lockTaken);

				if (queryptr == null)
				{
					recs = recs.Where(d => constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);

					if (maxcount.HasValue)
					{
						recs = recs.Take(maxcount.Value);
					}

					return recs.ToList();
				}

				recs = DataList.Where(d => constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true);

				var _tempProvider = queryptr.Provider as SignalRHostStateRepoBase.QueryProvider;
				_tempProvider.Source = recs;
				bool exec;
				recs = _tempProvider.GenQuery(cntx, null, out exec);

				if (exec)
				{
					if (maxcount.HasValue)
					{
						recs = recs.Take(maxcount.Value);
					}

					return recs.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				}
				else
					throw new Exception("syntax error");
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}
		}

		public override IEnumerable<SignalRHostState> RepoConstraintQueryAll(CallContext cntx, SignalRHostStateSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return this._ConstraintQuery(cntx, constraints, queryptr, maxcount, shallowCopy: true);
		}

		/// <summary>
		/// Splits the queried rows into pages and returns each page's first and last row. queryptr
		/// must not be null, and pagesize must be above zero or the remainder operation throws.
		/// </summary>
		public override SignalRHostStatePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, SignalRHostState prevlast, int? maxblocks = null)
		{
			IEnumerable<SignalRHostState> recs;
			bool lockTaken = false;

			try
			{
				Monitor.Enter(SyncRoot, ref lockTaken);

				recs = DataList.Select(d => d);
				var _tempProvider = queryptr.Provider as SignalRHostStateRepoBase.QueryProvider;
				_tempProvider.Source = recs;
				bool exec;
				// prevlast is handed to GenQuery along with the list.
				recs = _tempProvider.GenQuery(cntx, prevlast, out exec);

				if (!exec) throw new Exception("syntax error");

				int subitems = recs.Count();

				int blocks, extraBlocks;
				bool isLastPartial;

				if (maxblocks != null)
				{
					// Example: 23 rows, pagesize 10. Without maxblocks, extraBlocks is 3 and
					// blocks is 3, so the pages hold rows 0 to 9, 10 to 19 and 20 to 22. With
					// maxblocks 2, 23 exceeds 20, so 2 full pages are returned and the block is
					// not marked last.
					if (subitems > maxblocks.Value * pagesize)
					{
						blocks = maxblocks.Value;
						extraBlocks = 0;
						isLastPartial = false;
					}
					else
					{
						extraBlocks = subitems % pagesize;

						blocks = extraBlocks != 0 ? subitems / pagesize + 1 : subitems / pagesize;
						isLastPartial = true;
					}
				}
				else
				{
					extraBlocks = subitems % pagesize;

					blocks = extraBlocks != 0 ? subitems / pagesize + 1 : subitems / pagesize;
					isLastPartial = true;
				}

				var cb = new SignalRHostStatePageBlock();
				cb.TotalEntities = subitems;
				// TotalPages counts every page of the query result, even when maxblocks limits the
				// pages returned.
				cb.TotalPages = subitems % pagesize == 0 ? subitems / pagesize : subitems / pagesize + 1;

				if (blocks > 0)
				{
					List<SignalRHostState> bounds = new List<SignalRHostState>();

					for (int i = 0; i < blocks; i++)
					{
						//intermediate segment start and end points
						int rank = i < blocks - 1 ? pagesize : extraBlocks == 0 ? pagesize : extraBlocks;

						var start = i == 0 ? recs.Take(1).Single() : recs.Skip(i * pagesize).Take(1).Single();
						bounds.Add(start.ShallowCopy(false,false));

						var end = recs.Skip(i * pagesize + rank - 1).Take(1).Single();
						bounds.Add(end.ShallowCopy(false,false));
					}

					var aset = new List<SignalRHostStatePage>();

					// Bounds are stored in pairs, first row then last row, so page i/2 takes
					// entries i and i + 1.
					for (int i = 0; i < bounds.Count; i += 2)
					{
						var term = new SignalRHostStatePage(0);
						term.Index_ = i / 2;
						term.FirstItem = bounds[i];
						term.LastItem = bounds[i + 1];

						aset.Add(term);
					}

					cb.IsLastBlock = isLastPartial;
					if (maxblocks.HasValue && !(cb.IsLastBlock))
						cb.IsLastBlock = bounds.Count < maxblocks.Value;
					if (cb.IsLastBlock)
						if (aset.Count > 0)
							 aset[aset.Count - 1].IsLastPage = true;

					cb.Pages = aset.ToArray();
					cb.BlockCount = aset.Count;
				}
				else
				{
					// An empty result still yields one blank page and is marked as the last block.
					cb.BlockCount = 0;
					cb.IsLastBlock = true;
					cb.Pages = new SignalRHostStatePage[] { new SignalRHostStatePage(0) };
				}

				return cb;
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}
		}

		public override IEnumerable<SignalRHostState> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, SignalRHostState prevlast)
		{
			IEnumerable<SignalRHostState> recs;
			bool lockTaken = false;
			List<SignalRHostState> ret;

			try
			{
				Monitor.Enter(SyncRoot, ref lockTaken);

				recs = DataList.Select(d => d);

				var _tempProvider = queryptr.Provider as SignalRHostStateRepoBase.QueryProvider;
				_tempProvider.Source = recs;
				bool exec;
				recs = _tempProvider.GenQuery(cntx, prevlast, out exec);

				if (!exec) throw new Exception("syntax error");

				// Keeps at most pagesize rows of the queried sequence.
				ret = recs.Count() > pagesize ? recs.Select(d => d).Take(pagesize).ToList() : recs.ToList();

				// Select is lazy, so the ShallowCopy calls run when the caller enumerates the
				// result, after the lock has been released.
				return ret.Select(d => d.ShallowCopy(false,false));
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SyncRoot);
			}
		}
	}
}
