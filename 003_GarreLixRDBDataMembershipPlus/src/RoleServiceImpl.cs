/*
 * Serves Role records, keyed by an int ID and linked to parent roles through ParentID, by passing
 * each request to a RoleRepoBase through the base class helpers Cached, CachedCount, Run,
 * AddOrUpdate, Delete and Enqueue. Reads are cached under keys built from the method name and the
 * set, query expression and other arguments, and each read builds its repository query only inside
 * the delegate given to Run. Besides the usual queries it offers lookups of the application and
 * the parent role, lists of child records, and set descriptors whose SetFilter names this role's
 * ID. Its only state of its own is the static page store __dicConstr used by QuerySetConstraints.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for Role records over RoleRepoBase: reads are cached for RoleCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class RoleServiceImpl : EntityServiceImplBase<RoleRepoBase, Role>
	{
		internal override RoleRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateRoleRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public RoleSet GetSetInfo (CallContext cntx, string filter)
		{
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				RoleSet ss = new RoleSet ();
				List<SortToken> options = RoleRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// The delegate casts the token's Provider to RoleRepoBase.QueryProvider and passes
				// the filter object to its InitQuery; the token that comes back is what
				// RepoQueryItemCount is given below.
				SortToken defaultTkn = ParseSetFilter (options, new RoleFilter (), filter, (t, f) => (t.Provider as RoleRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, RoleSet set, Role[] entities)
		{
			// Role.MergeChanges combines queued roles that IsEntityTheSame matches, and a queued
			// batch is written through AddOrUpdateEntities by the last delegate.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), Role.MergeChanges, (c, es) => AddOrUpdateEntities (c, new RoleSet (), es));
		}

		public ChangeOpResults<RoleUpdateResult> AddOrUpdateEntities (CallContext cntx, RoleSet set, Role[] entities)
		{
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, RoleSet set, Role[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public RolePageBlock NextPageBlock (CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast)
		{
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<Role> GetPageItems (CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast)
		{
			// The page is cached per starting point: a null prevlast means the first page and is
			// keyed as "null", and any other prevlast is keyed by its CacheKey.
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, RoleSet set, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<Role> QueryDatabase (CallContext cntx, RoleSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<Role> QueryDatabaseLimited (CallContext cntx, RoleSet set, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, RoleSet set, RoleSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<Role> ConstraintQuery (CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<Role> ConstraintQueryLimited (CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Holds the stored follow-up pages of QuerySetConstraints under GUID strings, one
		/// dictionary for all instances of this class and its subclasses.
		/// </summary>
		static Dictionary<string, RoleSetConstraintsColl> __dicConstr = new Dictionary<string, RoleSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public RoleSetConstraintsColl QuerySetConstraints (CallContext cntx, RoleSet set, QueryExpresion qexpr, int max, string nextId)
		{
			RoleSetConstraintsColl c = null;
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			// A set with a null or empty SetFilter is refused before any query runs;
			// MaterializeRoles builds sets that carry one.
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new RoleSetConstraintsColl ();
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// The 5% cut-off compares the filtered count with the whole set: 30 matches out of
				// 400 give 0.075, so only AllCounts is returned and AvailableOnes is left as a new
				// collection has it.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				var all = new List<RoleSetConstraints> ();
				var page = new List<RoleSetConstraints> ();
				foreach (Role e in QueryDatabase (cntx, set, qexpr)) {
					// Roles are grouped by ApplicationID and ParentID; ParentID is nullable, so
					// roles without a parent give a key holding a null value.
					var k = new RoleSetConstraints {
					ApplicationIDWrap = new ForeignKeyData<string> { KeyValue = e.ApplicationID },
					ParentIDWrap = new ForeignKeyData<int?> { KeyValue = e.ParentID }
					};
					// IsTheSameAs decides group identity, and each record is compared with every
					// group found so far, so the work grows with records times distinct groups.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// When the page reaches max groups, the current collection is finished with
					// that page and a new NextPageId, and an empty successor is stored under the
					// id at once; later groups and the final remainder land in that stored object.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<RoleSetConstraints> ();
						c = new RoleSetConstraintsColl ();
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// With 5 groups and max 2 there are three collections: the returned first holds
				// groups 1 and 2, the stored second holds 3 and 4, and the stored third holds 5.
				c.AvailableOnes = page.ToArray ();
			}
			return first;
		}

		public Application_ MaterializeApplication_Ref (CallContext cntx, Role entity)
		{
			return Cached (cntx, "MaterializeApplication_Ref", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperApplication_Ref (cntx, entity)));
		}

		public Role MaterializeUpperRef (CallContext cntx, Role entity)
		{
			// Loads the parent role through LoadUpperUpperRef; the cache entry is keyed by this
			// role's CacheKey, not the parent's.
			return Cached (cntx, "MaterializeUpperRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUpperRef (cntx, entity)));
		}

		public RoleSet MaterializeRoles (CallContext cntx, Role entity)
		{
			// No query runs here: the result only describes the child roles. Its SetFilter is
			// built from this role's ID, so ID 7 gives "ParentID == 7", and its Name appends the
			// localized Table string.
			return new RoleSet () { NameSpace = "dbo", Name = "Roles " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "Role", SetFilter = "ParentID == " + entity.ID };
		}

		public IEnumerable<Role> MaterializeAllRoles (CallContext cntx, Role entity)
		{
			// Unlike MaterializeRoles, this loads the child roles themselves, passing null as the
			// repository's third argument.
			return Cached (cntx, "MaterializeAllRoles", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerRoles (cntx, entity, null)));
		}

		public UserGroupAdminRoleSet MaterializeUserGroupAdminRoles (CallContext cntx, Role entity)
		{
			return new UserGroupAdminRoleSet () { NameSpace = "dbo", Name = "UserGroupAdminRoles " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserGroupAdminRole", SetFilter = "RoleID == " + entity.ID };
		}

		public IEnumerable<UserGroupAdminRole> MaterializeAllUserGroupAdminRoles (CallContext cntx, Role entity)
		{
			return Cached (cntx, "MaterializeAllUserGroupAdminRoles", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserGroupAdminRoles (cntx, entity, null)));
		}

		public UsersInRoleSet MaterializeUsersInRoles (CallContext cntx, Role entity)
		{
			return new UsersInRoleSet () { NameSpace = "dbo", Name = "UsersInRoles " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UsersInRole", SetFilter = "RoleID == " + entity.ID };
		}

		public IEnumerable<UsersInRole> MaterializeAllUsersInRoles (CallContext cntx, Role entity)
		{
			return Cached (cntx, "MaterializeAllUsersInRoles", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUsersInRoles (cntx, entity, null)));
		}

		public UsersRoleHistorySet MaterializeUsersRoleHistorys (CallContext cntx, Role entity)
		{
			return new UsersRoleHistorySet () { NameSpace = "dbo", Name = "UsersRoleHistorys " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UsersRoleHistory", SetFilter = "RoleID == " + entity.ID };
		}

		public IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistorys (CallContext cntx, Role entity)
		{
			return Cached (cntx, "MaterializeAllUsersRoleHistorys", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUsersRoleHistorys (cntx, entity, null)));
		}

		public Role LoadEntityByKey (CallContext cntx, int _ID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public Role LoadEntityGraphRecurs (CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey adds the excluded and drill-down sets to the ID, so each combination of
			// graph options has its own entry.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<Role> LoadEntityByNature (CallContext cntx, int _ID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _ID)));
		}

		public string LoadEntityDescription (CallContext cntx, int _ID)
		{
			// The description is read and cached separately from the role record, under its own
			// method name and the ID.
			return Cached (cntx, "LoadEntityDescription", Key (_ID), () => Run (cntx, repo => Loaded (repo.RepoLoadEntityDescription (cntx, _ID))));
		}

		/// <summary>
		/// Writes the field in its own transaction; the read cache is not touched.
		/// </summary>
		public void UpdateEntityDescription (CallContext cntx, int _ID, string data)
		{
			// A cached LoadEntityDescription result for the same _ID can still return the old text
			// until its entry expires.
			Run (cntx, true, repo => repo.RepoUpdateEntityDescription (cntx, _ID, data));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Sorter and filter options come from static helpers on RoleRepoBase, so no repository
			// or store is opened; WithLang wraps the call with the context.
			return WithLang (cntx, () => RoleRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => RoleRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
