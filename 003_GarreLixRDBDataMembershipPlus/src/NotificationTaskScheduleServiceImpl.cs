/*
 * Serves NotificationTaskSchedule records, each identified by the pair EventID and NotificationID,
 * by handing every request to a NotificationTaskScheduleRepoBase through the base class helpers.
 * Reads go through Cached or CachedCount under a key made of the method name and the set, query
 * expression and other arguments, while writes go through AddOrUpdate, Delete or Enqueue. Each
 * read builds its query with GetRepoQuery(qexpr, set) inside the delegate given to Run, so the
 * query is built only when that delegate runs. The class's own state is the static page store
 * __dicConstr: QuerySetConstraints fills it when its grouping spills past max and reads it back
 * when a caller passes nextId.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for NotificationTaskSchedule records over NotificationTaskScheduleRepoBase: reads are cached for NotificationTaskScheduleCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class NotificationTaskScheduleServiceImpl : EntityServiceImplBase<NotificationTaskScheduleRepoBase, NotificationTaskSchedule>
	{
		/// <summary>
		/// The repo parameter of every Run delegate below has the type created here from the store
		/// passed in.
		/// </summary>
		internal override NotificationTaskScheduleRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateNotificationTaskScheduleRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public NotificationTaskScheduleSet GetSetInfo (CallContext cntx, string filter)
		{
			// The cache key is the filter text alone, so callers asking with the same filter share
			// one result, EntityCount included.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				NotificationTaskScheduleSet ss = new NotificationTaskScheduleSet ();
				List<SortToken> options = NotificationTaskScheduleRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				SortToken defaultTkn = ParseSetFilter (options, new NotificationTaskScheduleFilter (), filter, (t, f) => (t.Provider as NotificationTaskScheduleRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					// A null filter leaves SetFilter unset, and QuerySetConstraints throws on a
					// set whose SetFilter is null or empty.
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities)
		{
			// Queued entities are matched with IsEntityTheSame and combined with
			// NotificationTaskSchedule.MergeChanges; a queued batch is written by the last
			// delegate, through AddOrUpdateEntities with a new empty set rather than the set given
			// here.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), NotificationTaskSchedule.MergeChanges, (c, es) => AddOrUpdateEntities (c, new NotificationTaskScheduleSet (), es));
		}

		public ChangeOpResults<NotificationTaskScheduleUpdateResult> AddOrUpdateEntities (CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities)
		{
			// Each entity goes to RepoAddOrUpdate separately; the last delegate counts a result as
			// a conflict when it carries a ConflictItem.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public NotificationTaskSchedulePageBlock NextPageBlock (CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast)
		{
			// A null prevlast puts the literal "null" in the key, so the first block and each
			// later block get separate entries, each later one keyed by the previous last item; a
			// missing qexpr contributes null.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<NotificationTaskSchedule> GetPageItems (CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr)
		{
			// CachedCount gets the count delegate, and Run also gets -1L; QuerySetConstraints
			// treats any count of zero or below as nothing to group.
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<NotificationTaskSchedule> QueryDatabase (CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<NotificationTaskSchedule> QueryDatabaseLimited (CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			// Constraint keys are joined in array order, so the same constraints in another order
			// make a separate entry; Array.ConvertAll throws ArgumentNullException when cnstSets
			// is null.
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<NotificationTaskSchedule> ConstraintQuery (CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<NotificationTaskSchedule> ConstraintQueryLimited (CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Holds the follow-up pages of QuerySetConstraints, keyed by a GUID string; as a static
		/// field of this abstract class it is shared by every instance of every subclass.
		/// </summary>
		static Dictionary<string, NotificationTaskScheduleSetConstraintsColl> __dicConstr = new Dictionary<string, NotificationTaskScheduleSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public NotificationTaskScheduleSetConstraintsColl QuerySetConstraints (CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int max, string nextId)
		{
			NotificationTaskScheduleSetConstraintsColl c = null;
			// A follow-up request skips the query and returns the page an earlier call stored
			// under nextId.
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new NotificationTaskScheduleSetConstraintsColl ();
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// Grouping is skipped when matches exceed 5% of set.EntityCount. With EntityCount
				// 1000, 60 matches give 0.06 and return only AllCounts, while 50 matches give
				// exactly 0.05 and are grouped. An EntityCount of zero makes the quotient
				// infinite, so that case also returns early.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				var all = new List<NotificationTaskScheduleSetConstraints> ();
				var page = new List<NotificationTaskScheduleSetConstraints> ();
				foreach (NotificationTaskSchedule e in QueryDatabase (cntx, set, qexpr)) {
					var k = new NotificationTaskScheduleSetConstraints {
					EventIDWrap = new ForeignKeyData<string> { KeyValue = e.EventID },
					NotificationIDWrap = new ForeignKeyData<string> { KeyValue = e.NotificationID },
					AssignerIDWrap = new ForeignKeyData<string> { KeyValue = e.AssignerID }
					};
					// The scan covers all groups found so far, not only the current page. A record
					// that matches a group already handed out on an earlier page still raises that
					// group's ItemCount, because the page arrays hold the same objects.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// A full page closes: the current collection takes the page and a new GUID as
					// NextPageId, and the next collection is stored under that id while still
					// empty, to be filled by reference as the loop continues. With max 2 and
					// groups A, B, C, the first collection gets A and B and the stored one gets C.
					// A max of zero or less closes a page after each group.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<NotificationTaskScheduleSetConstraints> ();
						c = new NotificationTaskScheduleSetConstraintsColl ();
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// The remainder goes to the current collection; if the last group exactly filled a
				// page, this is an empty array on a stored page with no NextPageId.
				c.AvailableOnes = page.ToArray ();
			}
			return first;
		}

		public EventCalendar MaterializeEventCalendarRef (CallContext cntx, NotificationTaskSchedule entity)
		{
			return Cached (cntx, "MaterializeEventCalendarRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperEventCalendarRef (cntx, entity)));
		}

		public MemberNotification MaterializeMemberNotificationRef (CallContext cntx, NotificationTaskSchedule entity)
		{
			return Cached (cntx, "MaterializeMemberNotificationRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperMemberNotificationRef (cntx, entity)));
		}

		public User MaterializeUserRef (CallContext cntx, NotificationTaskSchedule entity)
		{
			return Cached (cntx, "MaterializeUserRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUserRef (cntx, entity)));
		}

		public NotificationTaskSchedule LoadEntityByKey (CallContext cntx, string _EventID, string _NotificationID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_EventID, _NotificationID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _EventID, _NotificationID)));
		}

		public NotificationTaskSchedule LoadEntityGraphRecurs (CallContext cntx, string _EventID, string _NotificationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey appends the excluded and drill-down sets, so one record loaded with
			// different graph options is cached under separate entries.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_EventID, _NotificationID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _EventID, _NotificationID, excludedSets, futherDrillSets)));
		}

		public List<NotificationTaskSchedule> LoadEntityByNature (CallContext cntx, string _EventID, string _NotificationID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_EventID, _NotificationID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _EventID, _NotificationID)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			return WithLang (cntx, () => NotificationTaskScheduleRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => NotificationTaskScheduleRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
