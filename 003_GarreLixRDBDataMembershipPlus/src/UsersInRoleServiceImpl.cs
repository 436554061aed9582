/*
 * Serves UsersInRole records, keyed by the pair RoleID and UserID, with cached query, paging and
 * write paths plus constraint queries. Constraint methods pass UsersInRoleSetConstraints to the
 * repository alongside the query from GetRepoQuery, and the constraints' CacheKeys join the cache
 * key. QuerySetConstraints groups matching records by RoleID, UserID and AdminID and splits the
 * groups into pages of max entries. Later pages are kept in the static __dicConstr, and a later
 * call with their nextId reads them back through TakePage. The Materialize Ref methods load the
 * single Role or User a record points at.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for UsersInRole records over UsersInRoleRepoBase: reads are cached for UsersInRoleCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class UsersInRoleServiceImpl : EntityServiceImplBase<UsersInRoleRepoBase, UsersInRole>
	{
		internal override UsersInRoleRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateUsersInRoleRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public UsersInRoleSet GetSetInfo (CallContext cntx, string filter)
		{
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				UsersInRoleSet ss = new UsersInRoleSet ();
				List<SortToken> options = UsersInRoleRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				SortToken defaultTkn = ParseSetFilter (options, new UsersInRoleFilter (), filter, (t, f) => (t.Provider as UsersInRoleRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, UsersInRoleSet set, UsersInRole[] entities)
		{
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), UsersInRole.MergeChanges, (c, es) => AddOrUpdateEntities (c, new UsersInRoleSet (), es));
		}

		public ChangeOpResults<UsersInRoleUpdateResult> AddOrUpdateEntities (CallContext cntx, UsersInRoleSet set, UsersInRole[] entities)
		{
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, UsersInRoleSet set, UsersInRole[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public UsersInRolePageBlock NextPageBlock (CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast)
		{
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<UsersInRole> GetPageItems (CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<UsersInRole> QueryDatabase (CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UsersInRole> QueryDatabaseLimited (CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr)
		{
			// The constraint's CacheKey sits between the set and expression keys, so each
			// constraint's count is cached on its own.
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			// All constraint keys are joined with ", ", so keys k1 and k2 give "k1, k2".
			// Array.ConvertAll throws ArgumentNullException if cnstSets is null.
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UsersInRole> ConstraintQuery (CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UsersInRole> ConstraintQueryLimited (CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			// Same repository call as ConstraintQuery but capped at maxRecords, which also enters
			// the key as "max:N".
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Static, so pages stored by one call can be read by any later call on any instance in the
		/// process. Its keys are GUID strings created in QuerySetConstraints.
		/// </summary>
		static Dictionary<string, UsersInRoleSetConstraintsColl> __dicConstr = new Dictionary<string, UsersInRoleSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public UsersInRoleSetConstraintsColl QuerySetConstraints (CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, int max, string nextId)
		{
			UsersInRoleSetConstraintsColl c = null;
			// A follow-up request ignores every other argument and returns the page stored under
			// nextId.
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			// A filtered set is required, and the check runs before any counting.
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new UsersInRoleSetConstraintsColl ();
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			// When AllCounts is not positive, first is returned with no AvailableOnes assigned.
			if (c.AllCounts > 0) {
				// Grouping is skipped when matches exceed 5% of set.EntityCount. With 1000
				// entities, 60 matches (0.06) returns only AllCounts, while 40 (0.04) goes on to
				// group. An EntityCount of 0 divides to infinity and also returns early.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				var all = new List<UsersInRoleSetConstraints> ();
				var page = new List<UsersInRoleSetConstraints> ();
				foreach (UsersInRole e in QueryDatabase (cntx, set, qexpr)) {
					// Each record is reduced to its RoleID, UserID and AdminID, so records sharing
					// that triple fall into one group.
					var k = new UsersInRoleSetConstraints {
					RoleIDWrap = new ForeignKeyData<int> { KeyValue = e.RoleID },
					UserIDWrap = new ForeignKeyData<string> { KeyValue = e.UserID },
					AdminIDWrap = new ForeignKeyData<string> { KeyValue = e.AdminID }
					};
					// all holds every group seen so far across pages. A repeat raises ItemCount on
					// the object already placed, which may sit in a page already stored in
					// __dicConstr. The search is linear over all groups.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// When the page reaches max, the current collection takes the page and a fresh
					// GUID as NextPageId, and a new empty collection stored under that GUID
					// receives the following groups. With max 2 and groups A, B, C, first holds A
					// and B, and the collection under its NextPageId holds C. With exactly two
					// groups, the stored collection ends with an empty array. A max of 0 or less
					// puts each group on its own page.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<UsersInRoleSetConstraints> ();
						c = new UsersInRoleSetConstraintsColl ();
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// Whichever collection is current, first or a stored one, receives the final
				// partial page. Only first, the one returned, has AllCounts set.
				c.AvailableOnes = page.ToArray ();
			}
			return first;
		}

		public Role MaterializeRoleRef (CallContext cntx, UsersInRole entity)
		{
			// Loads the Role this record points at, cached per record; the next two methods do the
			// same for the AdminID and UserID users under distinct cache names.
			return Cached (cntx, "MaterializeRoleRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperRoleRef (cntx, entity)));
		}

		public User MaterializeUser_AdminID (CallContext cntx, UsersInRole entity)
		{
			return Cached (cntx, "MaterializeUser_AdminID", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUser_AdminID (cntx, entity)));
		}

		public User MaterializeUser_UserID (CallContext cntx, UsersInRole entity)
		{
			return Cached (cntx, "MaterializeUser_UserID", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUser_UserID (cntx, entity)));
		}

		public UsersInRole LoadEntityByKey (CallContext cntx, int _RoleID, string _UserID)
		{
			// Composite key: both RoleID and UserID enter the cache key and the lookup.
			return Cached (cntx, "LoadEntityByKey", Key (_RoleID, _UserID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _RoleID, _UserID)));
		}

		public UsersInRole LoadEntityGraphRecurs (CallContext cntx, int _RoleID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_RoleID, _UserID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _RoleID, _UserID, excludedSets, futherDrillSets)));
		}

		public List<UsersInRole> LoadEntityByNature (CallContext cntx, int _RoleID, string _UserID)
		{
			// Takes the same two values as the key lookup but returns a list, cached under its own
			// method name.
			return Cached (cntx, "LoadEntityByNature", Key (_RoleID, _UserID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _RoleID, _UserID)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			return WithLang (cntx, () => UsersInRoleRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => UsersInRoleRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
