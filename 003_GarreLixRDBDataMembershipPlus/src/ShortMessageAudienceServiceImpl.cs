/*
 * Exposes ShortMessageAudience records through the base class's helpers. Nearly every read passes
 * Cached a key built from the method name and the CacheKey strings of the set, query and
 * arguments, together with a lambda that calls the repository inside Run. Writes go through
 * AddOrUpdate, Delete and Enqueue, and a queued batch is handed back to AddOrUpdateEntities.
 * QuerySetConstraints holds the only local logic: it groups matching records by their MsgID and
 * UserID pair and spreads the groups over pages kept in a static dictionary, so a later call with
 * a page id reads state left by an earlier call.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for ShortMessageAudience records over ShortMessageAudienceRepoBase: reads are cached for ShortMessageAudienceCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class ShortMessageAudienceServiceImpl : EntityServiceImplBase<ShortMessageAudienceRepoBase, ShortMessageAudience>
	{
		internal override ShortMessageAudienceRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateShortMessageAudienceRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public ShortMessageAudienceSet GetSetInfo (CallContext cntx, string filter)
		{
			// The cache key is the filter string alone, so repeated calls with one filter share a
			// single result, EntityCount included.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				ShortMessageAudienceSet ss = new ShortMessageAudienceSet ();
				List<SortToken> options = ShortMessageAudienceRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// ParseSetFilter receives a fresh empty filter and a callback that casts the
				// token's provider to this repository's QueryProvider so InitQuery can take the
				// filter; a null token means no default sorter, and the set then carries only
				// Sorters.
				SortToken defaultTkn = ParseSetFilter (options, new ShortMessageAudienceFilter (), filter, (t, f) => (t.Provider as ShortMessageAudienceRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities)
		{
			// Queued entries are matched with IsEntityTheSame and combined with MergeChanges; the
			// flush lambda calls AddOrUpdateEntities with a new, empty ShortMessageAudienceSet.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), ShortMessageAudience.MergeChanges, (c, es) => AddOrUpdateEntities (c, new ShortMessageAudienceSet (), es));
		}

		public ChangeOpResults<ShortMessageAudienceUpdateResult> AddOrUpdateEntities (CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities)
		{
			// An update result is reported as a conflict exactly when its ConflictItem is
			// non-null.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public ShortMessageAudiencePageBlock NextPageBlock (CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, ShortMessageAudience prevlast)
		{
			// prevlast's CacheKey, or the literal "null" before the first block, is part of the
			// key, so each step of the paging sequence is cached on its own.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<ShortMessageAudience> GetPageItems (CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, ShortMessageAudience prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<ShortMessageAudience> QueryDatabase (CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<ShortMessageAudience> QueryDatabaseLimited (CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, int maxRecords)
		{
			// The limit enters the key as "max:" plus the number, so one query asked for 50 and
			// for 100 records yields two cache entries.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			// The key joins each constraint's CacheKey with ", ", so the same constraints in
			// another order give another key; a null cnstSets makes Array.ConvertAll throw.
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<ShortMessageAudience> ConstraintQuery (CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<ShortMessageAudience> ConstraintQueryLimited (CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Static, so stored follow-up pages outlive the call that made them and are shared by
		/// every instance of this class and its subclasses; the keys are Guid strings.
		/// </summary>
		static Dictionary<string, ShortMessageAudienceSetConstraintsColl> __dicConstr = new Dictionary<string, ShortMessageAudienceSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public ShortMessageAudienceSetConstraintsColl QuerySetConstraints (CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, int max, string nextId)
		{
			ShortMessageAudienceSetConstraintsColl c = null;
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new ShortMessageAudienceSetConstraintsColl ();
			// AllCounts is set before any grouping; a count of zero or below returns this
			// collection with no groups.
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// Grouping runs only when matches are at most 5% of the set's EntityCount: 40 of
				// 1000 gives 0.04 and is grouped, 60 of 1000 gives 0.06 and returns the count
				// alone. An EntityCount of 0 makes the double ratio positive infinity, which also
				// returns early.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				var all = new List<ShortMessageAudienceSetConstraints> ();
				var page = new List<ShortMessageAudienceSetConstraints> ();
				foreach (ShortMessageAudience e in QueryDatabase (cntx, set, qexpr)) {
					var k = new ShortMessageAudienceSetConstraints {
					MsgIDWrap = new ForeignKeyData<string> { KeyValue = e.MsgID },
					UserIDWrap = new ForeignKeyData<string> { KeyValue = e.UserID }
					};
					// all spans every page, so a pair first seen on an earlier page still has its
					// ItemCount raised; that page's array points to the same object, so its count
					// is final when the call returns.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// With max 2 and new pairs A, B, C, the returned collection gets [A, B] and a
					// NextPageId, and the stored one later gets [C]; a max of 0 or below closes a
					// page after each new pair.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<ShortMessageAudienceSetConstraints> ();
						// The next collection is stored while still empty and filled later, either
						// when it fills up or after the loop; if the number of groups is an exact
						// multiple of max, that last stored page stays empty.
						c = new ShortMessageAudienceSetConstraintsColl ();
						KeepPage (__dicConstr, pageID, c);
					}
				}
				c.AvailableOnes = page.ToArray ();
			}
			return first;
		}

		public ShortMessage MaterializeShortMessageRef (CallContext cntx, ShortMessageAudience entity)
		{
			return Cached (cntx, "MaterializeShortMessageRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperShortMessageRef (cntx, entity)));
		}

		public User MaterializeUserRef (CallContext cntx, ShortMessageAudience entity)
		{
			return Cached (cntx, "MaterializeUserRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUserRef (cntx, entity)));
		}

		public ShortMessageAudience LoadEntityByKey (CallContext cntx, string _MsgID, string _UserID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_MsgID, _UserID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _MsgID, _UserID)));
		}

		public ShortMessageAudience LoadEntityGraphRecurs (CallContext cntx, string _MsgID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey is appended so the excluded sets and drill relations also shape the cache
			// key.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_MsgID, _UserID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _MsgID, _UserID, excludedSets, futherDrillSets)));
		}

		public List<ShortMessageAudience> LoadEntityByNature (CallContext cntx, string _MsgID, string _UserID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_MsgID, _UserID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _MsgID, _UserID)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			return WithLang (cntx, () => ShortMessageAudienceRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => ShortMessageAudienceRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
