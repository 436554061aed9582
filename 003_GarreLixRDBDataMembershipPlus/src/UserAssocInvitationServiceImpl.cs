/*
 * Serves UserAssocInvitation records, each identified by a FromUserID and ToUserID pair, by
 * passing Cached a key made from the method name and the CacheKey strings of the set, expression
 * and arguments, plus a lambda that queries the repository through Run. Both parent loaders return
 * User, so they use distinct cache names to keep the From and To users apart. The invitation
 * message is read and written apart from the record. QuerySetConstraints groups small result sets
 * by the From and To pair and leaves overflow pages in a static dictionary for later calls.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for UserAssocInvitation records over UserAssocInvitationRepoBase: reads are cached for UserAssocInvitationCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class UserAssocInvitationServiceImpl : EntityServiceImplBase<UserAssocInvitationRepoBase, UserAssocInvitation>
	{
		internal override UserAssocInvitationRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateUserAssocInvitationRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public UserAssocInvitationSet GetSetInfo (CallContext cntx, string filter)
		{
			// The result is built inside one cached lambda, so sort options, filter and count come
			// from the same run.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				UserAssocInvitationSet ss = new UserAssocInvitationSet ();
				List<SortToken> options = UserAssocInvitationRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				SortToken defaultTkn = ParseSetFilter (options, new UserAssocInvitationFilter (), filter, (t, f) => (t.Provider as UserAssocInvitationRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					// Counting runs only when ParseSetFilter found a default sort token; that
					// token is the query handed to RepoQueryItemCount.
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities)
		{
			// A queued batch is flushed into AddOrUpdateEntities with a new
			// UserAssocInvitationSet, after equal entries have been folded together by
			// MergeChanges.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), UserAssocInvitation.MergeChanges, (c, es) => AddOrUpdateEntities (c, new UserAssocInvitationSet (), es));
		}

		public ChangeOpResults<UserAssocInvitationUpdateResult> AddOrUpdateEntities (CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities)
		{
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public UserAssocInvitationPageBlock NextPageBlock (CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast)
		{
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<UserAssocInvitation> GetPageItems (CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast)
		{
			// Keyed like NextPageBlock, with prevlast's CacheKey or "null" last, but under its own
			// method name, so items and blocks for one position are cached separately.
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<UserAssocInvitation> QueryDatabase (CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserAssocInvitation> QueryDatabaseLimited (CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int maxRecords)
		{
			// The "max:" part keeps limited results apart from the unlimited QueryDatabase entries
			// and from other limits.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			// The whole constraint array is flattened into one key string, so adding, removing or
			// reordering a constraint makes a new entry.
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserAssocInvitation> ConstraintQuery (CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserAssocInvitation> ConstraintQueryLimited (CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Holds pages waiting to be fetched by nextId; it is static, so there is one store for all
		/// instances of this class.
		/// </summary>
		static Dictionary<string, UserAssocInvitationSetConstraintsColl> __dicConstr = new Dictionary<string, UserAssocInvitationSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public UserAssocInvitationSetConstraintsColl QuerySetConstraints (CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int max, string nextId)
		{
			UserAssocInvitationSetConstraintsColl c = null;
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			// An unfiltered set is rejected only after the nextId branch, so stored pages are
			// still returned for any set.
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new UserAssocInvitationSetConstraintsColl ();
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// The ratio is double division: 9 matches out of 100 gives 0.09 and ends the call
				// with the count, while 5 of 100 gives exactly 0.05 and goes on to group.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				var all = new List<UserAssocInvitationSetConstraints> ();
				var page = new List<UserAssocInvitationSetConstraints> ();
				// Records come from the cached QueryDatabase result, and each yields a candidate
				// group holding its FromUserID and ToUserID.
				foreach (UserAssocInvitation e in QueryDatabase (cntx, set, qexpr)) {
					var k = new UserAssocInvitationSetConstraints {
					FromUserIDWrap = new ForeignKeyData<string> { KeyValue = e.FromUserID },
					ToUserIDWrap = new ForeignKeyData<string> { KeyValue = e.ToUserID }
					};
					// A candidate that matches an existing group under IsTheSameAs only increments
					// that group and is dropped; the candidate object is kept only when its pair
					// is new.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// With max 1, every new pair closes a page: three distinct pairs A, B, C give
					// collections [A], [B], [C] chained by NextPageId, plus a last stored one left
					// empty.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<UserAssocInvitationSetConstraints> ();
						c = new UserAssocInvitationSetConstraintsColl ();
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// Whatever remains on the open page goes into the current collection, which is the
				// returned one if no page ever filled.
				c.AvailableOnes = page.ToArray ();
			}
			return first;
		}

		public User MaterializeUser_FromUserID (CallContext cntx, UserAssocInvitation entity)
		{
			// The separate cache name keeps this from sharing an entry with
			// MaterializeUser_ToUserID for the same invitation, since both are keyed by the
			// invitation's CacheKey.
			return Cached (cntx, "MaterializeUser_FromUserID", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUser_FromUserID (cntx, entity)));
		}

		public User MaterializeUser_ToUserID (CallContext cntx, UserAssocInvitation entity)
		{
			return Cached (cntx, "MaterializeUser_ToUserID", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUser_ToUserID (cntx, entity)));
		}

		public UserAssocInvitation LoadEntityByKey (CallContext cntx, string _FromUserID, string _ToUserID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_FromUserID, _ToUserID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _FromUserID, _ToUserID)));
		}

		public UserAssocInvitation LoadEntityGraphRecurs (CallContext cntx, string _FromUserID, string _ToUserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// The graph key adds the excluded sets and drill relations after the two user ids, so
			// one invitation can have several cached graphs.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_FromUserID, _ToUserID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _FromUserID, _ToUserID, excludedSets, futherDrillSets)));
		}

		public List<UserAssocInvitation> LoadEntityByNature (CallContext cntx, string _FromUserID, string _ToUserID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_FromUserID, _ToUserID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _FromUserID, _ToUserID)));
		}

		public string LoadEntityInvitationMessage (CallContext cntx, string _FromUserID, string _ToUserID)
		{
			// The message comes back through Loaded and is cached under the From and To ids.
			return Cached (cntx, "LoadEntityInvitationMessage", Key (_FromUserID, _ToUserID), () => Run (cntx, repo => Loaded (repo.RepoLoadEntityInvitationMessage (cntx, _FromUserID, _ToUserID))));
		}

		/// <summary>
		/// Writes the field in its own transaction; the read cache is not touched.
		/// </summary>
		public void UpdateEntityInvitationMessage (CallContext cntx, string _FromUserID, string _ToUserID, string data)
		{
			Run (cntx, true, repo => repo.RepoUpdateEntityInvitationMessage (cntx, _FromUserID, _ToUserID, data));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			return WithLang (cntx, () => UserAssocInvitationRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			// Filter suggestions for the token string tkstr under qexpr are computed on every call
			// through WithLang, without the cache.
			return WithLang (cntx, () => UserAssocInvitationRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
