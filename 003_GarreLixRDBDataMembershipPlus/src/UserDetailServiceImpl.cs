/*
 * Serves one entity kind with the pattern of keyed cached reads and batched writes. Besides plain
 * queries it offers constraint queries, in which a UserDetailSetConstraints narrows a set by its
 * ApplicationID and UserID foreign keys. QuerySetConstraints builds those groups from the matching
 * rows, counts each one, and pages them through a static dictionary. The description and photo
 * fields are read and written apart from the entity. The Materialize...Ref methods load a record's
 * parent rows.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for UserDetail records over UserDetailRepoBase: reads are cached for UserDetailCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class UserDetailServiceImpl : EntityServiceImplBase<UserDetailRepoBase, UserDetail>
	{
		internal override UserDetailRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateUserDetailRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public UserDetailSet GetSetInfo (CallContext cntx, string filter)
		{
			// Keyed on the filter string alone; the count is taken only when ParseSetFilter yields
			// a default sort token.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				UserDetailSet ss = new UserDetailSet ();
				List<SortToken> options = UserDetailRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				SortToken defaultTkn = ParseSetFilter (options, new UserDetailFilter (), filter, (t, f) => (t.Provider as UserDetailRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, UserDetailSet set, UserDetail[] entities)
		{
			// Queued records are matched with IsEntityTheSame and merged with MergeChanges. A
			// flush writes them through AddOrUpdateEntities with a new empty set, which that
			// method ignores.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), UserDetail.MergeChanges, (c, es) => AddOrUpdateEntities (c, new UserDetailSet (), es));
		}

		public ChangeOpResults<UserDetailUpdateResult> AddOrUpdateEntities (CallContext cntx, UserDetailSet set, UserDetail[] entities)
		{
			// A result with a ConflictItem is the conflict test given to AddOrUpdate.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, UserDetailSet set, UserDetail[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public UserDetailPageBlock NextPageBlock (CallContext cntx, UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast)
		{
			// The previous page's last item, or "null" for the first page, is part of the key, so
			// every page position is cached on its own.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<UserDetail> GetPageItems (CallContext cntx, UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, UserDetailSet set, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<UserDetail> QueryDatabase (CallContext cntx, UserDetailSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserDetail> QueryDatabaseLimited (CallContext cntx, UserDetailSet set, QueryExpresion qexpr, int maxRecords)
		{
			// The "max:" part makes each limit a separate entry.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr)
		{
			// The constraint's CacheKey is in the key, so different foreign-key groups over one
			// set and query are counted apart.
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, UserDetailSet set, UserDetailSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			// Constraint keys are joined in array order, so the same constraints in another order
			// get another entry. A null cnstSets makes Array.ConvertAll throw
			// ArgumentNullException before any query runs.
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserDetail> ConstraintQuery (CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserDetail> ConstraintQueryLimited (CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Holds follow-up pages of QuerySetConstraints by page id. It is static, so every instance
		/// of this class and its subclasses shares it.
		/// </summary>
		static Dictionary<string, UserDetailSetConstraintsColl> __dicConstr = new Dictionary<string, UserDetailSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public UserDetailSetConstraintsColl QuerySetConstraints (CallContext cntx, UserDetailSet set, QueryExpresion qexpr, int max, string nextId)
		{
			UserDetailSetConstraintsColl c = null;
			// A follow-up request needs only nextId: the stored page is returned, and set, qexpr
			// and max are not read.
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			// A set without a SetFilter is refused before any query runs.
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new UserDetailSetConstraintsColl ();
			// Only this first collection gets AllCounts. A count of zero or less, such as a -1,
			// skips grouping, so first is returned without AvailableOnes.
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// Groups are built only when matches are at most 5% of set.EntityCount. With an
				// EntityCount of 1000, 60 matches (0.06) return just the count, and 40 matches
				// (0.04) are grouped. An EntityCount of 0 divides to infinity, so only the count
				// comes back.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				// all holds every distinct group for duplicate lookup across pages; page holds
				// only the groups not yet given to a collection.
				var all = new List<UserDetailSetConstraints> ();
				var page = new List<UserDetailSetConstraints> ();
				foreach (UserDetail e in QueryDatabase (cntx, set, qexpr)) {
					var k = new UserDetailSetConstraints {
					ApplicationIDWrap = new ForeignKeyData<string> { KeyValue = e.ApplicationID },
					UserIDWrap = new ForeignKeyData<string> { KeyValue = e.UserID }
					};
					// Lookup is a linear search over the groups found so far. A repeat raises the
					// count on the existing object, the same one already placed in any earlier
					// page array, so earlier pages show the final counts.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// With max 2 and groups A, B, C, the first collection gets A and B and a new
					// NextPageId. A fresh collection stored under that id later receives C. A max
					// of zero or less closes a page after every group.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<UserDetailSetConstraints> ();
						c = new UserDetailSetConstraintsColl ();
						// The collection is stored before it is filled. It is the same object the
						// loop goes on filling, so the stored page gets its groups through this
						// reference.
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// Fills the current collection. If the group count is an exact multiple of max,
				// the last stored page ends with an empty array.
				c.AvailableOnes = page.ToArray ();
			}
			// Returns the collection that carries AllCounts; the others are reached through
			// NextPageId.
			return first;
		}

		public Application_ MaterializeApplication_Ref (CallContext cntx, UserDetail entity)
		{
			// Loads the parent application row of this detail, keyed on the entity's CacheKey.
			return Cached (cntx, "MaterializeApplication_Ref", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperApplication_Ref (cntx, entity)));
		}

		public User MaterializeUserRef (CallContext cntx, UserDetail entity)
		{
			return Cached (cntx, "MaterializeUserRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUserRef (cntx, entity)));
		}

		public UserDetail LoadEntityByKey (CallContext cntx, string _ID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public UserDetail LoadEntityGraphRecurs (CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<UserDetail> LoadEntityByNature (CallContext cntx, string _ApplicationID, string _UserID)
		{
			// Looks up by the ApplicationID and UserID pair and returns a list, not one record.
			return Cached (cntx, "LoadEntityByNature", Key (_ApplicationID, _UserID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _ApplicationID, _UserID)));
		}

		public string LoadEntityDescription (CallContext cntx, string _ID)
		{
			// The loaded text passes through Loaded before it is cached under the ID.
			return Cached (cntx, "LoadEntityDescription", Key (_ID), () => Run (cntx, repo => Loaded (repo.RepoLoadEntityDescription (cntx, _ID))));
		}

		/// <summary>
		/// Writes the field in its own transaction; the read cache is not touched.
		/// </summary>
		public void UpdateEntityDescription (CallContext cntx, string _ID, string data)
		{
			Run (cntx, true, repo => repo.RepoUpdateEntityDescription (cntx, _ID, data));
		}

		public byte[] LoadEntityPhoto (CallContext cntx, string _ID)
		{
			// Keyed on the ID alone, so a photo written with UpdateEntityPhoto is not seen here
			// while this entry lasts.
			return Cached (cntx, "LoadEntityPhoto", Key (_ID), () => Run (cntx, repo => Loaded (repo.RepoLoadEntityPhoto (cntx, _ID))));
		}

		/// <summary>
		/// Writes the field in its own transaction; the read cache is not touched.
		/// </summary>
		public void UpdateEntityPhoto (CallContext cntx, string _ID, DateTime? _PhotoLastModified, string _PhotoMime, byte[] data)
		{
			// The modification time and MIME type go with the bytes in one repository call.
			Run (cntx, true, repo => repo.RepoUpdateEntityPhoto (cntx, _ID, _PhotoLastModified, _PhotoMime, data));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Sorter and filter options come from static repository methods inside WithLang, with
			// no cache.
			return WithLang (cntx, () => UserDetailRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => UserDetailRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
