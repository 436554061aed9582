/*
 * Serves SignalRHostState records, identified by HostName and ApplicationID, through cache-wrapped
 * repository calls whose keys combine the method name with the CacheKey of the set, query
 * expression and arguments. The sorter and filter helpers skip the cache and run through WithLang
 * instead. QuerySetConstraints counts matches first and only for small result sets walks them,
 * grouping by ApplicationID alone and storing overflow pages in a static dictionary that later
 * calls read by id.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for SignalRHostState records over SignalRHostStateRepoBase: reads are cached for SignalRHostStateCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class SignalRHostStateServiceImpl : EntityServiceImplBase<SignalRHostStateRepoBase, SignalRHostState>
	{
		internal override SignalRHostStateRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateSignalRHostStateRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public SignalRHostStateSet GetSetInfo (CallContext cntx, string filter)
		{
			// Sorters, SetFilter and EntityCount are built together in one lambda and cached as
			// one object under the filter string.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				SignalRHostStateSet ss = new SignalRHostStateSet ();
				List<SortToken> options = SignalRHostStateRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				SortToken defaultTkn = ParseSetFilter (options, new SignalRHostStateFilter (), filter, (t, f) => (t.Provider as SignalRHostStateRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					// EntityCount is counted through the sort token ParseSetFilter returned;
					// without that token the count stays unset.
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities)
		{
			// The flush delegate builds a new SignalRHostStateSet, so enqueued and direct updates
			// end in the same AddOrUpdateEntities path.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), SignalRHostState.MergeChanges, (c, es) => AddOrUpdateEntities (c, new SignalRHostStateSet (), es));
		}

		public ChangeOpResults<SignalRHostStateUpdateResult> AddOrUpdateEntities (CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities)
		{
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public SignalRHostStatePageBlock NextPageBlock (CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast)
		{
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<SignalRHostState> GetPageItems (CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr)
		{
			// A null qexpr is allowed: qexpr?.CacheKey passes null into the key, and GetRepoQuery
			// receives the null expression along with the set.
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<SignalRHostState> QueryDatabase (CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<SignalRHostState> QueryDatabaseLimited (CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<SignalRHostState> ConstraintQuery (CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<SignalRHostState> ConstraintQueryLimited (CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Follow-up pages of QuerySetConstraints, keyed by Guid string; the field is static, so
		/// pages made in one call are read back in another, possibly on another instance.
		/// </summary>
		static Dictionary<string, SignalRHostStateSetConstraintsColl> __dicConstr = new Dictionary<string, SignalRHostStateSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public SignalRHostStateSetConstraintsColl QuerySetConstraints (CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, int max, string nextId)
		{
			SignalRHostStateSetConstraintsColl c = null;
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			// A set without SetFilter is rejected before any counting, which keeps the grouping
			// from covering the whole table.
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new SignalRHostStateSetConstraintsColl ();
			// If QueryEntityCount returns 0, or -1, the value it passes Run as its third argument,
			// the > 0 test fails and the collection comes back with AllCounts alone.
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// Example: 30 matches out of 400 is 0.075, above 0.05, so only AllCounts is
				// returned; 15 of 400 is 0.0375 and the records are grouped.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				var all = new List<SignalRHostStateSetConstraints> ();
				var page = new List<SignalRHostStateSetConstraints> ();
				foreach (SignalRHostState e in QueryDatabase (cntx, set, qexpr)) {
					// Each group is a single ApplicationID, so ItemCount ends up as the number of
					// matching host states per application.
					var k = new SignalRHostStateSetConstraints {
					ApplicationIDWrap = new ForeignKeyData<string> { KeyValue = e.ApplicationID }
					};
					// List.Find scans every group seen so far, including those already placed on
					// earlier pages, so a repeated ApplicationID raises the count on the original
					// object wherever it sits.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// With max 3 and five distinct applications, the first collection gets three
					// groups and a next id, and the stored collection gets the remaining two after
					// the loop.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<SignalRHostStateSetConstraints> ();
						c = new SignalRHostStateSetConstraintsColl ();
						// The empty collection is registered under its id before any group is put
						// in it; its AvailableOnes is set later on the same object, either at the
						// next full page or after the loop.
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// Closes whichever collection is current: the first one when no page filled,
				// otherwise the last stored one.
				c.AvailableOnes = page.ToArray ();
			}
			return first;
		}

		public Application_ MaterializeApplication_Ref (CallContext cntx, SignalRHostState entity)
		{
			return Cached (cntx, "MaterializeApplication_Ref", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperApplication_Ref (cntx, entity)));
		}

		public SignalRHostState LoadEntityByKey (CallContext cntx, string _HostName, string _ApplicationID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_HostName, _ApplicationID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _HostName, _ApplicationID)));
		}

		public SignalRHostState LoadEntityGraphRecurs (CallContext cntx, string _HostName, string _ApplicationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey of the excluded sets and drill relations is appended to the key of HostName
			// and ApplicationID, so two graph shapes of one record are cached apart.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_HostName, _ApplicationID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _HostName, _ApplicationID, excludedSets, futherDrillSets)));
		}

		public List<SignalRHostState> LoadEntityByNature (CallContext cntx, string _HostName, string _ApplicationID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_HostName, _ApplicationID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _HostName, _ApplicationID)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Not cached: the next allowed sorters are computed by the static repository method
			// inside WithLang.
			return WithLang (cntx, () => SignalRHostStateRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => SignalRHostStateRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
