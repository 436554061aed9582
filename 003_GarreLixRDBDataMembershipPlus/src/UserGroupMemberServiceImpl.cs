/*
 * Serves group membership rows, each identified by a UserGroupID and UserID pair, with the pattern
 * of cached keyed reads and batched writes. Reads key their results on their arguments and run the
 * repository call inside Run. Constraint queries narrow a set by the two foreign keys.
 * QuerySetConstraints builds those key groups from the matching rows, counts each group, and pages
 * them through a static dictionary. MaterializeUserGroupRef and MaterializeUserRef load the two
 * parents of a membership.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for UserGroupMember records over UserGroupMemberRepoBase: reads are cached for UserGroupMemberCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class UserGroupMemberServiceImpl : EntityServiceImplBase<UserGroupMemberRepoBase, UserGroupMember>
	{
		internal override UserGroupMemberRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateUserGroupMemberRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public UserGroupMemberSet GetSetInfo (CallContext cntx, string filter)
		{
			// One cached set description per filter string; the count is taken only when
			// ParseSetFilter returns a default sort token.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				UserGroupMemberSet ss = new UserGroupMemberSet ();
				List<SortToken> options = UserGroupMemberRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				SortToken defaultTkn = ParseSetFilter (options, new UserGroupMemberFilter (), filter, (t, f) => (t.Provider as UserGroupMemberRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities)
		{
			// Memberships are matched with IsEntityTheSame and merged with MergeChanges while
			// queued. A flush writes them through AddOrUpdateEntities with a fresh set it does not
			// read.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), UserGroupMember.MergeChanges, (c, es) => AddOrUpdateEntities (c, new UserGroupMemberSet (), es));
		}

		public ChangeOpResults<UserGroupMemberUpdateResult> AddOrUpdateEntities (CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities)
		{
			// A result holding a ConflictItem is the conflict test passed to AddOrUpdate.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public UserGroupMemberPageBlock NextPageBlock (CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast)
		{
			// The literal "null" stands for the first page, so it never shares a key with a later
			// page.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<UserGroupMember> GetPageItems (CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<UserGroupMember> QueryDatabase (CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserGroupMember> QueryDatabaseLimited (CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, int maxRecords)
		{
			// Each maxRecords value gets its own entry through the "max:" part.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr)
		{
			// The constraint's CacheKey keeps counts for different key groups apart.
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			// Key parts follow array order, so reordered constraints miss the cache. A null array
			// makes Array.ConvertAll throw ArgumentNullException.
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserGroupMember> ConstraintQuery (CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserGroupMember> ConstraintQueryLimited (CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Static store of follow-up constraint pages by page id, shared by every instance of this
		/// class and its subclasses.
		/// </summary>
		static Dictionary<string, UserGroupMemberSetConstraintsColl> __dicConstr = new Dictionary<string, UserGroupMemberSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public UserGroupMemberSetConstraintsColl QuerySetConstraints (CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, int max, string nextId)
		{
			UserGroupMemberSetConstraintsColl c = null;
			// Any non-empty nextId returns the stored page; all other arguments are ignored.
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			// Refuses a set with no SetFilter before counting.
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new UserGroupMemberSetConstraintsColl ();
			// AllCounts is set only on the first collection. Zero, or a negative count, skips
			// grouping and returns that collection with no AvailableOnes.
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// Grouping runs only when matches are at most 5% of set.EntityCount. For example,
				// with 2000 rows, 120 matches (0.06) return the count alone, while 80 (0.04) are
				// grouped. An EntityCount of 0 gives infinity and also returns the count alone.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				// all keeps every distinct UserGroupID and UserID pair for duplicate checks; page
				// keeps only the pairs not yet given to a collection.
				var all = new List<UserGroupMemberSetConstraints> ();
				var page = new List<UserGroupMemberSetConstraints> ();
				foreach (UserGroupMember e in QueryDatabase (cntx, set, qexpr)) {
					var k = new UserGroupMemberSetConstraints {
					UserGroupIDWrap = new ForeignKeyData<string> { KeyValue = e.UserGroupID },
					UserIDWrap = new ForeignKeyData<string> { KeyValue = e.UserID }
					};
					// A linear search over all pairs so far. A repeat adds to the existing object,
					// which may already sit in an earlier page array, so that page's count grows
					// too.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// A page closes once it holds max groups. With max 3 and five pairs, the first
					// collection gets three and a NextPageId, and the stored next one gets two. A
					// max of zero or less yields one pair per page.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<UserGroupMemberSetConstraints> ();
						c = new UserGroupMemberSetConstraintsColl ();
						// The new collection is stored empty and filled later through the same
						// reference.
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// With a pair count that is an exact multiple of max, the last stored page gets an
				// empty array.
				c.AvailableOnes = page.ToArray ();
			}
			// Returns the collection holding AllCounts; the later pages are reached by NextPageId.
			return first;
		}

		public UserGroup MaterializeUserGroupRef (CallContext cntx, UserGroupMember entity)
		{
			return Cached (cntx, "MaterializeUserGroupRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUserGroupRef (cntx, entity)));
		}

		public User MaterializeUserRef (CallContext cntx, UserGroupMember entity)
		{
			return Cached (cntx, "MaterializeUserRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUserRef (cntx, entity)));
		}

		public UserGroupMember LoadEntityByKey (CallContext cntx, string _UserGroupID, string _UserID)
		{
			// The key uses both parts of the composite key, in the same order as the repository
			// lookup.
			return Cached (cntx, "LoadEntityByKey", Key (_UserGroupID, _UserID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _UserGroupID, _UserID)));
		}

		public UserGroupMember LoadEntityGraphRecurs (CallContext cntx, string _UserGroupID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey is appended, so each combination of excluded and drill-down sets is cached
			// on its own.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_UserGroupID, _UserID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _UserGroupID, _UserID, excludedSets, futherDrillSets)));
		}

		public List<UserGroupMember> LoadEntityByNature (CallContext cntx, string _UserGroupID, string _UserID)
		{
			// Looks up by the same pair as LoadEntityByKey but returns a list.
			return Cached (cntx, "LoadEntityByNature", Key (_UserGroupID, _UserID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _UserGroupID, _UserID)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Options come from static repository methods inside WithLang and are not cached.
			return WithLang (cntx, () => UserGroupMemberRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => UserGroupMemberRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
