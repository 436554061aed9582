/*
 * Implements the MemberNotificationType data service on a repository obtained from a
 * MembershipPlusRepoBase. Repository calls are wrapped in Run, reads are cached under keys built
 * from method names and CacheKey values, and writes go through the base class's AddOrUpdate,
 * Delete and Enqueue helpers. Unlike the MemberNotification service, it has no constraint queries
 * and no upward lookups. Its one relation leads down to MemberNotification records, reached either
 * as a set descriptor for further querying or as a cached list of all of them.
 */
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for MemberNotificationType records over MemberNotificationTypeRepoBase: reads are cached for MemberNotificationTypeCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class MemberNotificationTypeServiceImpl : EntityServiceImplBase<MemberNotificationTypeRepoBase, MemberNotificationType>
	{
		/// <summary>
		/// Supplies the repository from the shared database object; the repo parameter of every Run
		/// lambda below is a MemberNotificationTypeRepoBase.
		/// </summary>
		internal override MemberNotificationTypeRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateMemberNotificationTypeRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public MemberNotificationTypeSet GetSetInfo (CallContext cntx, string filter)
		{
			// The cache key is the filter alone, so equal filter strings share one result,
			// including its EntityCount.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				MemberNotificationTypeSet ss = new MemberNotificationTypeSet ();
				List<SortToken> options = MemberNotificationTypeRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// A null token from ParseSetFilter leaves the set with Sorters only and
				// EntityCount untouched.
				SortToken defaultTkn = ParseSetFilter (options, new MemberNotificationTypeFilter (), filter, (t, f) => (t.Provider as MemberNotificationTypeRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					// A null filter leaves SetFilter unset even though the count is still taken.
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities)
		{
			// Entities for which IsEntityTheSame holds are merged by MergeChanges. The flush
			// callback writes the batch through AddOrUpdateEntities with a new, empty set.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), MemberNotificationType.MergeChanges, (c, es) => AddOrUpdateEntities (c, new MemberNotificationTypeSet (), es));
		}

		public ChangeOpResults<MemberNotificationTypeUpdateResult> AddOrUpdateEntities (CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities)
		{
			// A non-null ConflictItem marks a result as a conflict for AddOrUpdate.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public MemberNotificationTypePageBlock NextPageBlock (CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast)
		{
			// The literal "null" stands in the key for a missing prevlast, which gives the first
			// page its own cache entry.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<MemberNotificationType> GetPageItems (CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr)
		{
			// -1L, which no real count can equal, is given to Run as its extra argument.
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<MemberNotificationType> QueryDatabase (CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<MemberNotificationType> QueryDatabaseLimited (CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, int maxRecords)
		{
			// "max:" plus maxRecords in the key keeps each limit, and the unlimited QueryDatabase,
			// in separate entries.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public MemberNotificationSet MaterializeMemberNotifications (CallContext cntx, MemberNotificationType entity)
		{
			// Builds a descriptor only, with no repository call and no cache. The id is not quoted
			// because it is an int here: an ID of 3 gives TypeID == 3, matching the int TypeID
			// that MemberNotification records carry.
			return new MemberNotificationSet () { NameSpace = "dbo", Name = "MemberNotifications " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "MemberNotification", SetFilter = "TypeID == " + entity.ID };
		}

		public IEnumerable<MemberNotification> MaterializeAllMemberNotifications (CallContext cntx, MemberNotificationType entity)
		{
			// Cached under the entity's CacheKey; null is passed as the final argument of the
			// lower-set query.
			return Cached (cntx, "MaterializeAllMemberNotifications", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerMemberNotifications (cntx, entity, null)));
		}

		public MemberNotificationType LoadEntityByKey (CallContext cntx, int _ID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public MemberNotificationType LoadEntityGraphRecurs (CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey is appended so that different excluded or drill sets for the same ID are
			// cached apart.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<MemberNotificationType> LoadEntityByNature (CallContext cntx, int _ID)
		{
			// Takes the same key as LoadEntityByKey but uses its own cache entry, because the
			// method name is part of the key.
			return Cached (cntx, "LoadEntityByNature", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _ID)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Not cached and tied to no set; the static NextSorters runs inside WithLang with the
			// caller's context.
			return WithLang (cntx, () => MemberNotificationTypeRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => MemberNotificationTypeRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
