/*
 * Serves UserGroupType records by wrapping each repository call in Run. Most reads are also
 * wrapped in Cached or CachedCount, under a key made from the method name plus the arguments that
 * shape the result. CreateRepo tells the shared base which repository to open. The paging,
 * counting and query methods turn the caller's set and expression into a repository query through
 * GetRepoQuery. Writes go through AddOrUpdate and Delete, or are gathered by Enqueue and flushed
 * later through AddOrUpdateEntities. The record key is an int, so the child-set filter in
 * MaterializeUserGroups compares GroupTypeID with an unquoted number.
 */
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for UserGroupType records over UserGroupTypeRepoBase: reads are cached for UserGroupTypeCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class UserGroupTypeServiceImpl : EntityServiceImplBase<UserGroupTypeRepoBase, UserGroupType>
	{
		/// <summary>
		/// Supplies the UserGroupTypeRepoBase for the base class; the repo parameter of every Run
		/// lambda in this class has this type.
		/// </summary>
		internal override UserGroupTypeRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateUserGroupTypeRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public UserGroupTypeSet GetSetInfo (CallContext cntx, string filter)
		{
			// Keyed on the filter text alone, because the sort options come from a static method
			// and nothing else varies the result.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				UserGroupTypeSet ss = new UserGroupTypeSet ();
				List<SortToken> options = UserGroupTypeRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// ParseSetFilter gets the sort options, a new filter object, the filter text and a
				// callback that casts a token's Provider to UserGroupTypeRepoBase.QueryProvider
				// before calling InitQuery. When it returns null, ss keeps neither SetFilter nor
				// EntityCount.
				SortToken defaultTkn = ParseSetFilter (options, new UserGroupTypeFilter (), filter, (t, f) => (t.Provider as UserGroupTypeRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					// A null filter leaves SetFilter at its default, but EntityCount is still
					// counted over defaultTkn.
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities)
		{
			// Queued entities are matched with IsEntityTheSame and combined with
			// UserGroupType.MergeChanges. When the queue is written out, the callback sends the
			// batch through AddOrUpdateEntities with a new UserGroupTypeSet.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), UserGroupType.MergeChanges, (c, es) => AddOrUpdateEntities (c, new UserGroupTypeSet (), es));
		}

		public ChangeOpResults<UserGroupTypeUpdateResult> AddOrUpdateEntities (CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities)
		{
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public UserGroupTypePageBlock NextPageBlock (CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast)
		{
			// A null prevlast is keyed as the literal "null". The first block and each later
			// block, keyed on the previous last item's CacheKey, therefore cache apart. Page size
			// and block size both come from set.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<UserGroupType> GetPageItems (CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr)
		{
			// Uses CachedCount rather than Cached and hands Run the extra value -1L, which no real
			// item count can equal.
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<UserGroupType> QueryDatabase (CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserGroupType> QueryDatabaseLimited (CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, int maxRecords)
		{
			// maxRecords enters the key as "max:N", for example "max:50". The same query with
			// different limits caches separately from each other and from QueryDatabase.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public UserGroupSet MaterializeUserGroups (CallContext cntx, UserGroupType entity)
		{
			// Builds only a set description, with no database call or caching. The filter compares
			// GroupTypeID with the bare int, so ID 7 gives "GroupTypeID == 7".
			return new UserGroupSet () { NameSpace = "dbo", Name = "UserGroups " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserGroup", SetFilter = "GroupTypeID == " + entity.ID };
		}

		public IEnumerable<UserGroup> MaterializeAllUserGroups (CallContext cntx, UserGroupType entity)
		{
			return Cached (cntx, "MaterializeAllUserGroups", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserGroups (cntx, entity, null)));
		}

		public UserGroupType LoadEntityByKey (CallContext cntx, int _ID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public UserGroupType LoadEntityGraphRecurs (CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey of the excluded and drill-down sets is appended to the ID key, so the same
			// record loaded with different graph options is cached separately.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<UserGroupType> LoadEntityByNature (CallContext cntx, int _ID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _ID)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Not cached: the next sorter choices come from the static
			// UserGroupTypeRepoBase.NextSorters, run inside WithLang with the call context.
			return WithLang (cntx, () => UserGroupTypeRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => UserGroupTypeRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
