/*
 * Exposes one entity kind through a single pattern. Each public read builds a cache key from its
 * arguments with Key, wraps the repository call in Run, and passes both to Cached or CachedCount.
 * Writes go through the base AddOrUpdate, Delete and Enqueue helpers. Run hands each callback the
 * repository made by CreateRepo. Query methods turn the caller's set and QueryExpresion into one
 * repository query with GetRepoQuery, so both also shape the cache key. Two pairs of methods reach
 * the child rows that point at a type record.
 */
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for UserAssociationType records over UserAssociationTypeRepoBase: reads are cached for UserAssociationTypeCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class UserAssociationTypeServiceImpl : EntityServiceImplBase<UserAssociationTypeRepoBase, UserAssociationType>
	{
		/// <summary>
		/// Gives the base class the repository for this entity kind, made from the shared database
		/// object passed in.
		/// </summary>
		internal override UserAssociationTypeRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateUserAssociationTypeRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public UserAssociationTypeSet GetSetInfo (CallContext cntx, string filter)
		{
			// The key holds only the filter, so calls with the same filter string share one cached
			// set description.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				UserAssociationTypeSet ss = new UserAssociationTypeSet ();
				List<SortToken> options = UserAssociationTypeRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// ParseSetFilter applies the filter through the provider's InitQuery and returns
				// the default sort token. When it returns null, no count is taken and SetFilter is
				// left unset.
				SortToken defaultTkn = ParseSetFilter (options, new UserAssociationTypeFilter (), filter, (t, f) => (t.Provider as UserAssociationTypeRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities)
		{
			// Queued items are matched with IsEntityTheSame and combined with MergeChanges. The
			// flushed batch goes through AddOrUpdateEntities with a new empty set, which that
			// method does not read.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), UserAssociationType.MergeChanges, (c, es) => AddOrUpdateEntities (c, new UserAssociationTypeSet (), es));
		}

		public ChangeOpResults<UserAssociationTypeUpdateResult> AddOrUpdateEntities (CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities)
		{
			// Each entity is written by RepoAddOrUpdate. A result carrying a ConflictItem is the
			// conflict test handed to AddOrUpdate.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public UserAssociationTypePageBlock NextPageBlock (CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast)
		{
			// The key adds the previous page's last item, or the literal "null" for the first
			// page, so each page position has its own entry. A null qexpr adds a null part through
			// ?.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<UserAssociationType> GetPageItems (CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr)
		{
			// Counts use CachedCount, and Run gets -1L as an extra argument in this call.
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<UserAssociationType> QueryDatabase (CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<UserAssociationType> QueryDatabaseLimited (CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, int maxRecords)
		{
			// The "max:" part keeps each limit apart; for example, limits of 50 and 100 on the
			// same query never share an entry.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public EventCalendarShareCircleSet MaterializeEventCalendarShareCircles (CallContext cntx, UserAssociationType entity)
		{
			// Builds only a set descriptor and does no database access. The filter picks child
			// rows whose AssocTypeID equals this record's ID; for example, ID 7 gives "AssocTypeID
			// == 7".
			return new EventCalendarShareCircleSet () { NameSpace = "dbo", Name = "EventCalendarShareCircles " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "EventCalendarShareCircle", SetFilter = "AssocTypeID == " + entity.ID };
		}

		public IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles (CallContext cntx, UserAssociationType entity)
		{
			// Unlike the descriptor method, this loads the child rows themselves. They are keyed
			// on the parent's CacheKey, with null as the repository call's last argument.
			return Cached (cntx, "MaterializeAllEventCalendarShareCircles", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerEventCalendarShareCircles (cntx, entity, null)));
		}

		public UserAssociationSet MaterializeUserAssociations (CallContext cntx, UserAssociationType entity)
		{
			// Same descriptor pattern, filtering on TypeID instead of AssocTypeID.
			return new UserAssociationSet () { NameSpace = "dbo", Name = "UserAssociations " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserAssociation", SetFilter = "TypeID == " + entity.ID };
		}

		public IEnumerable<UserAssociation> MaterializeAllUserAssociations (CallContext cntx, UserAssociationType entity)
		{
			return Cached (cntx, "MaterializeAllUserAssociations", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserAssociations (cntx, entity, null)));
		}

		public UserAssociationType LoadEntityByKey (CallContext cntx, int _ID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public UserAssociationType LoadEntityGraphRecurs (CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey of the excluded and drill-down sets is appended to the ID key, so the same
			// record loaded with a different graph shape is cached apart.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<UserAssociationType> LoadEntityByNature (CallContext cntx, int _ID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _ID)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Options come from static repository methods inside WithLang, with no repository
			// instance and no cache.
			return WithLang (cntx, () => UserAssociationTypeRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => UserAssociationTypeRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
