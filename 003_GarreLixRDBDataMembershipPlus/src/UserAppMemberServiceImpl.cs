/*
 * Serves UserAppMember records, keyed by ApplicationID and UserID, through cache-wrapped
 * repository calls whose keys join the method name with the CacheKey of the set, query expression
 * and other arguments. Besides the shared query, paging and write paths, it reads and writes two
 * fields, Comment and IconImg, apart from the entity. It links to parent Application_ and User
 * records and to child MemberCallback records; MaterializeMemberCallbacks only describes that
 * child set, while MaterializeAllMemberCallbacks fetches it. QuerySetConstraints groups small
 * result sets by the ApplicationID and UserID pair, with overflow pages in a static dictionary.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for UserAppMember records over UserAppMemberRepoBase: reads are cached for UserAppMemberCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class UserAppMemberServiceImpl : EntityServiceImplBase<UserAppMemberRepoBase, UserAppMember>
	{
		internal override UserAppMemberRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateUserAppMemberRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public UserAppMemberSet GetSetInfo (CallContext cntx, string filter)
		{
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				UserAppMemberSet ss = new UserAppMemberSet ();
				List<SortToken> options = UserAppMemberRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// The callback given to ParseSetFilter casts the token's provider to
				// UserAppMemberRepoBase.QueryProvider and calls InitQuery with the filter; the
				// returned token, when not null, drives the count below.
				SortToken defaultTkn = ParseSetFilter (options, new UserAppMemberFilter (), filter, (t, f) => (t.Provider as UserAppMemberRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, UserAppMemberSet set, UserAppMember[] entities)
		{
			// Entities equal under IsEntityTheSame are merged with MergeChanges while queued, and
			// the flush calls AddOrUpdateEntities on a brand-new UserAppMemberSet.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), UserAppMember.MergeChanges, (c, es) => AddOrUpdateEntities (c, new UserAppMemberSet (), es));
		}

		public ChangeOpResults<UserAppMemberUpdateResult> AddOrUpdateEntities (CallContext cntx, UserAppMemberSet set, UserAppMember[] entities)
		{
			// The first lambda runs RepoAddOrUpdate for an entity, and the last marks a result as
			// conflicting whenever ConflictItem is set.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, UserAppMemberSet set, UserAppMember[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public UserAppMemberPageBlock NextPageBlock (CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast)
		{
			// The previous last item keys the block: a null prevlast is keyed as "null", so the
			// opening block and each following block are cached apart.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<UserAppMember> GetPageItems (CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<UserAppMember> QueryDatabase (CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserAppMember> QueryDatabaseLimited (CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int maxRecords)
		{
			// maxRecords is both a key part ("max:" plus the number) and the limit given to
			// RepoQueryAll; limits of 10 and 20 give two separate entries.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr)
		{
			// The count is keyed by the set, the single constraint set and the expression; -1L is
			// Run's third argument here, as in QueryEntityCount.
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserAppMember> ConstraintQuery (CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserAppMember> ConstraintQueryLimited (CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Shared static store for pending QuerySetConstraints pages, keyed by Guid string, filled
		/// through KeepPage and read through TakePage.
		/// </summary>
		static Dictionary<string, UserAppMemberSetConstraintsColl> __dicConstr = new Dictionary<string, UserAppMemberSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public UserAppMemberSetConstraintsColl QuerySetConstraints (CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int max, string nextId)
		{
			UserAppMemberSetConstraintsColl c = null;
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			// Throws for a set whose SetFilter is null or empty; nextId is checked first, so
			// follow-up pages are still returned for such a set.
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new UserAppMemberSetConstraintsColl ();
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// With 200 matches in a set whose EntityCount is 2000 the ratio is 0.1, over 0.05,
				// so only AllCounts comes back; at 100 of 2000 it is exactly 0.05, not above, and
				// grouping runs.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				var all = new List<UserAppMemberSetConstraints> ();
				var page = new List<UserAppMemberSetConstraints> ();
				foreach (UserAppMember e in QueryDatabase (cntx, set, qexpr)) {
					// A group is one ApplicationID and UserID pair; IsTheSameAs decides when a
					// record's pair matches an existing group.
					var k = new UserAppMemberSetConstraints {
					ApplicationIDWrap = new ForeignKeyData<string> { KeyValue = e.ApplicationID },
					UserIDWrap = new ForeignKeyData<string> { KeyValue = e.UserID }
					};
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						// The group's count grows even if it sits on a page already stored or
						// assigned, because the page arrays hold the same objects as all.
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// A page closes as soon as it holds max new groups; its collection gets a
					// fresh Guid as NextPageId, and the next collection is created and stored
					// under that id.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<UserAppMemberSetConstraints> ();
						c = new UserAppMemberSetConstraintsColl ();
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// The current collection gets the groups left on the open page, which is an empty
				// array when the last page closed exactly at max.
				c.AvailableOnes = page.ToArray ();
			}
			return first;
		}

		public Application_ MaterializeApplication_Ref (CallContext cntx, UserAppMember entity)
		{
			return Cached (cntx, "MaterializeApplication_Ref", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperApplication_Ref (cntx, entity)));
		}

		public User MaterializeUserRef (CallContext cntx, UserAppMember entity)
		{
			return Cached (cntx, "MaterializeUserRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUserRef (cntx, entity)));
		}

		public MemberCallbackSet MaterializeMemberCallbacks (CallContext cntx, UserAppMember entity)
		{
			// Builds only a set descriptor, without calling the repository or the cache; the
			// filter text is assembled from the entity's keys, so ApplicationID "a1" and UserID
			// "u7" give ApplicationID == "a1" && UserID == "u7".
			return new MemberCallbackSet () { NameSpace = "dbo", Name = "MemberCallbacks " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "MemberCallback", SetFilter = "ApplicationID == \"" + entity.ApplicationID + "\" && UserID == \"" + entity.UserID + "\"" };
		}

		public IEnumerable<MemberCallback> MaterializeAllMemberCallbacks (CallContext cntx, UserAppMember entity)
		{
			// Fetches the child MemberCallback records of this member, keyed by the member's
			// CacheKey; the third argument to the repository is null.
			return Cached (cntx, "MaterializeAllMemberCallbacks", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerMemberCallbacks (cntx, entity, null)));
		}

		public UserAppMember LoadEntityByKey (CallContext cntx, string _ApplicationID, string _UserID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_ApplicationID, _UserID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ApplicationID, _UserID)));
		}

		public UserAppMember LoadEntityGraphRecurs (CallContext cntx, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ApplicationID, _UserID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ApplicationID, _UserID, excludedSets, futherDrillSets)));
		}

		public List<UserAppMember> LoadEntityByNature (CallContext cntx, string _ApplicationID, string _UserID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_ApplicationID, _UserID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _ApplicationID, _UserID)));
		}

		public string LoadEntityComment (CallContext cntx, string _ApplicationID, string _UserID)
		{
			// The loaded value is passed through Loaded before being cached under the two key
			// parts.
			return Cached (cntx, "LoadEntityComment", Key (_ApplicationID, _UserID), () => Run (cntx, repo => Loaded (repo.RepoLoadEntityComment (cntx, _ApplicationID, _UserID))));
		}

		/// <summary>
		/// Writes the field in its own transaction; the read cache is not touched.
		/// </summary>
		public void UpdateEntityComment (CallContext cntx, string _ApplicationID, string _UserID, string data)
		{
			Run (cntx, true, repo => repo.RepoUpdateEntityComment (cntx, _ApplicationID, _UserID, data));
		}

		public byte[] LoadEntityIconImg (CallContext cntx, string _ApplicationID, string _UserID)
		{
			return Cached (cntx, "LoadEntityIconImg", Key (_ApplicationID, _UserID), () => Run (cntx, repo => Loaded (repo.RepoLoadEntityIconImg (cntx, _ApplicationID, _UserID))));
		}

		/// <summary>
		/// Writes the field in its own transaction; the read cache is not touched.
		/// </summary>
		public void UpdateEntityIconImg (CallContext cntx, string _ApplicationID, string _UserID, DateTime? _IconLastModified, string _IconMime, byte[] data)
		{
			// The last-modified time and MIME type go to the repository in the same call as the
			// image bytes.
			Run (cntx, true, repo => repo.RepoUpdateEntityIconImg (cntx, _ApplicationID, _UserID, _IconLastModified, _IconMime, data));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Only the sorter list feeds NextSorters, and no cache is involved.
			return WithLang (cntx, () => UserAppMemberRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => UserAppMemberRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
