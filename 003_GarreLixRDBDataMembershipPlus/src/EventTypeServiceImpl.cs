/*
 * Every public operation hands a lambda over EventTypeRepoBase to Run. Reads are wrapped in
 * Cached, or CachedCount for the count, under the operation name and a key built from the
 * arguments. AddOrUpdateEntities and DeleteEntities call the repository without a cache wrapper.
 * EnqueueNewOrUpdateEntities gives entities to the base queue with AddOrUpdateEntities as the
 * write callback.
 */
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for EventType records over EventTypeRepoBase: reads are cached for EventTypeCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class EventTypeServiceImpl : EntityServiceImplBase<EventTypeRepoBase, EventType>
	{
		internal override EventTypeRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateEventTypeRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public EventTypeSet GetSetInfo (CallContext cntx, string filter)
		{
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				EventTypeSet ss = new EventTypeSet ();
				List<SortToken> options = EventTypeRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// The lambda casts the token's provider with "as" to
				// EventTypeRepoBase.QueryProvider before InitQuery, so a provider of any other
				// type gives null and the call throws.
				SortToken defaultTkn = ParseSetFilter (options, new EventTypeFilter (), filter, (t, f) => (t.Provider as EventTypeRepoBase.QueryProvider).InitQuery (f));
				// With no default token, the result carries Sorters only; SetFilter and
				// EntityCount keep their defaults.
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, EventTypeSet set, EventType[] entities)
		{
			// Queued entities are matched with IsEntityTheSame and combined with
			// EventType.MergeChanges; the write callback builds a new EventTypeSet instead of
			// passing set along.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), EventType.MergeChanges, (c, es) => AddOrUpdateEntities (c, new EventTypeSet (), es));
		}

		public ChangeOpResults<EventTypeUpdateResult> AddOrUpdateEntities (CallContext cntx, EventTypeSet set, EventType[] entities)
		{
			// The final predicate counts a result as a conflict when its ConflictItem is non-null.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, EventTypeSet set, EventType[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public EventTypePageBlock NextPageBlock (CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast)
		{
			// The key joins set.CacheKey, the query's CacheKey (null when qexpr is null) and
			// prevlast's CacheKey, or the literal "null" when prevlast is null, so the first block
			// and later blocks of the same query get different keys.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<EventType> GetPageItems (CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, EventTypeSet set, QueryExpresion qexpr)
		{
			// Run also receives -1L alongside the lambda here.
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<EventType> QueryDatabase (CallContext cntx, EventTypeSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<EventType> QueryDatabaseLimited (CallContext cntx, EventTypeSet set, QueryExpresion qexpr, int maxRecords)
		{
			// The limit joins the key as "max:" plus the number, so max:50 and max:100 on the same
			// query are keyed apart.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public EventCalendarSet MaterializeEventCalendars (CallContext cntx, EventType entity)
		{
			// This makes no repository call and only describes the child set: entity.ID 7 gives
			// SetFilter "EventTypeID == 7". A null entity throws NullReferenceException.
			return new EventCalendarSet () { NameSpace = "dbo", Name = "EventCalendars " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "EventCalendar", SetFilter = "EventTypeID == " + entity.ID };
		}

		public IEnumerable<EventCalendar> MaterializeAllEventCalendars (CallContext cntx, EventType entity)
		{
			// The result is keyed by the parent's CacheKey, and the repository gets null as its
			// third argument.
			return Cached (cntx, "MaterializeAllEventCalendars", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerEventCalendars (cntx, entity, null)));
		}

		public EventType LoadEntityByKey (CallContext cntx, int _ID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public EventType LoadEntityGraphRecurs (CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey of both set lists is appended to the ID key, so the same ID with different
			// lists is cached apart.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<EventType> LoadEntityByNature (CallContext cntx, int _ID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _ID)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// WithLang wraps a static NextSorters call; neither a repository nor Cached is
			// involved.
			return WithLang (cntx, () => EventTypeRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => EventTypeRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
