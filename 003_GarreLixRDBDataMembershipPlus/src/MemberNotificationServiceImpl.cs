/*
 * Implements the MemberNotification data service on a repository obtained from a
 * MembershipPlusRepoBase. Nearly every read wraps its repository call in Run, then in Cached or
 * CachedCount, under a key built from the method name and the inputs' CacheKey values. Writes go
 * through the base class's AddOrUpdate, Delete and Enqueue helpers. Set descriptors from
 * GetSetInfo feed the query, paging and count methods, and QuerySetConstraints builds on
 * QueryEntityCount and QueryDatabase. Follow-up pages of QuerySetConstraints live in a static
 * dictionary shared by every instance, so a page id issued on one call can be redeemed by a later
 * one.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for MemberNotification records over MemberNotificationRepoBase: reads are cached for MemberNotificationCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class MemberNotificationServiceImpl : EntityServiceImplBase<MemberNotificationRepoBase, MemberNotification>
	{
		/// <summary>
		/// Supplies the repository from the shared database object; the repo parameter of every Run
		/// lambda below is a MemberNotificationRepoBase.
		/// </summary>
		internal override MemberNotificationRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateMemberNotificationRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public MemberNotificationSet GetSetInfo (CallContext cntx, string filter)
		{
			// The cache key is the filter alone, so two calls with the same filter string share
			// one result, including its EntityCount.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				MemberNotificationSet ss = new MemberNotificationSet ();
				List<SortToken> options = MemberNotificationRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// ParseSetFilter gets a fresh MemberNotificationFilter and a callback that passes
				// the parsed filter to the sort token's query provider through InitQuery. A null
				// result leaves the set with Sorters only and EntityCount untouched.
				SortToken defaultTkn = ParseSetFilter (options, new MemberNotificationFilter (), filter, (t, f) => (t.Provider as MemberNotificationRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					// A null filter leaves SetFilter unset while EntityCount is still computed.
					// QuerySetConstraints later throws for a set whose SetFilter is empty.
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, MemberNotificationSet set, MemberNotification[] entities)
		{
			// Two queued entities count as one when IsEntityTheSame holds, and MergeChanges
			// combines them. The flush callback writes the merged batch through
			// AddOrUpdateEntities with a new, empty set.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), MemberNotification.MergeChanges, (c, es) => AddOrUpdateEntities (c, new MemberNotificationSet (), es));
		}

		public ChangeOpResults<MemberNotificationUpdateResult> AddOrUpdateEntities (CallContext cntx, MemberNotificationSet set, MemberNotification[] entities)
		{
			// A result whose ConflictItem is non-null is what AddOrUpdate treats as a conflict.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, MemberNotificationSet set, MemberNotification[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public MemberNotificationPageBlock NextPageBlock (CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast)
		{
			// The key holds the literal "null" when there is no prevlast, so the first page has
			// its own entry. A null qexpr contributes a null part through ?. instead of throwing.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<MemberNotification> GetPageItems (CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast)
		{
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr)
		{
			// -1L, a value no real count can take, is handed to Run as its extra argument.
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<MemberNotification> QueryDatabase (CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<MemberNotification> QueryDatabaseLimited (CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int maxRecords)
		{
			// Putting "max:" plus maxRecords in the key keeps results for different limits apart
			// from each other and from the unlimited QueryDatabase.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			// The key joins each constraint set's CacheKey in array order, so the same sets in
			// another order get a separate entry. A null cnstSets makes Array.ConvertAll throw
			// ArgumentNullException before any query runs.
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<MemberNotification> ConstraintQuery (CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<MemberNotification> ConstraintQueryLimited (CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Static, so it is shared by every instance and caller. It maps a page id issued by
		/// QuerySetConstraints to the collection KeepPage stored under that id, which TakePage
		/// reads back.
		/// </summary>
		static Dictionary<string, MemberNotificationSetConstraintsColl> __dicConstr = new Dictionary<string, MemberNotificationSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public MemberNotificationSetConstraintsColl QuerySetConstraints (CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int max, string nextId)
		{
			MemberNotificationSetConstraintsColl c = null;
			// A non-empty nextId returns at once, without looking at set, qexpr or max.
			if (!string.IsNullOrEmpty (nextId)) {
				return TakePage (__dicConstr, nextId);
			}
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new MemberNotificationSetConstraintsColl ();
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// Above 5% of the set, no groups are built and only AllCounts is returned. For
				// example, with EntityCount 1000, 60 matches give 0.06 and return early, while 40
				// matches give 0.04 and are grouped. An EntityCount of 0 divides to positive
				// infinity and also returns early. A count of 0 or less skips grouping, so
				// AvailableOnes is never assigned.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				var all = new List<MemberNotificationSetConstraints> ();
				var page = new List<MemberNotificationSetConstraints> ();
				foreach (MemberNotification e in QueryDatabase (cntx, set, qexpr)) {
					var k = new MemberNotificationSetConstraints {
					ApplicationIDWrap = new ForeignKeyData<string> { KeyValue = e.ApplicationID },
					TypeIDWrap = new ForeignKeyData<int> { KeyValue = e.TypeID },
					UserIDWrap = new ForeignKeyData<string> { KeyValue = e.UserID }
					};
					// Groups are found by a linear search over every group seen so far, so the
					// cost grows with records times groups.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						// The group found may already sit in an emitted page's array. Arrays hold
						// references, so its ItemCount still rises there and every page ends up
						// with final counts.
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// When a page reaches max, the current collection receives the page and a new
					// GUID as NextPageId. A new empty collection is then stored under that id and
					// becomes the one being filled. For example, max 2 with groups A, B and C
					// gives the first collection [A, B] plus an id whose stored collection ends as
					// [C]. A max of 0 or 1 puts each group on its own page.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<MemberNotificationSetConstraints> ();
						c = new MemberNotificationSetConstraintsColl ();
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// The last collection in the chain gets the leftovers, which is an empty array
				// when the group count is an exact multiple of max.
				c.AvailableOnes = page.ToArray ();
			}
			// Returns the head of the chain; c by now points at its last collection.
			return first;
		}

		public Application_ MaterializeApplication_Ref (CallContext cntx, MemberNotification entity)
		{
			// The related record is cached under the entity's CacheKey.
			return Cached (cntx, "MaterializeApplication_Ref", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperApplication_Ref (cntx, entity)));
		}

		public MemberNotificationType MaterializeMemberNotificationTypeRef (CallContext cntx, MemberNotification entity)
		{
			return Cached (cntx, "MaterializeMemberNotificationTypeRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperMemberNotificationTypeRef (cntx, entity)));
		}

		public User MaterializeUserRef (CallContext cntx, MemberNotification entity)
		{
			return Cached (cntx, "MaterializeUserRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperUserRef (cntx, entity)));
		}

		public NotificationTaskScheduleSet MaterializeNotificationTaskSchedules (CallContext cntx, MemberNotification entity)
		{
			// Builds a set descriptor only, with no repository call and no cache. The id is quoted
			// because ID is a string here: an ID of x7 gives NotificationID == "x7".
			return new NotificationTaskScheduleSet () { NameSpace = "dbo", Name = "NotificationTaskSchedules " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "NotificationTaskSchedule", SetFilter = "NotificationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules (CallContext cntx, MemberNotification entity)
		{
			// null is passed as the final argument of the lower-set query.
			return Cached (cntx, "MaterializeAllNotificationTaskSchedules", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerNotificationTaskSchedules (cntx, entity, null)));
		}

		public MemberNotification LoadEntityByKey (CallContext cntx, string _ID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public MemberNotification LoadEntityGraphRecurs (CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey is appended so that the same ID loaded with different excluded or drill
			// sets gets separate cache entries.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<MemberNotification> LoadEntityByNature (CallContext cntx, string _ID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _ID)));
		}

		public string LoadEntityNoticeMsg (CallContext cntx, string _ID)
		{
			// The repository value for each notice field passes through Loaded before it is
			// cached.
			return Cached (cntx, "LoadEntityNoticeMsg", Key (_ID), () => Run (cntx, repo => Loaded (repo.RepoLoadEntityNoticeMsg (cntx, _ID))));
		}

		public string LoadEntityNoticeData (CallContext cntx, string _ID)
		{
			return Cached (cntx, "LoadEntityNoticeData", Key (_ID), () => Run (cntx, repo => Loaded (repo.RepoLoadEntityNoticeData (cntx, _ID))));
		}

		/// <summary>
		/// Writes the field in its own transaction; the read cache is not touched.
		/// </summary>
		public void UpdateEntityNoticeData (CallContext cntx, string _ID, string data)
		{
			// A cached LoadEntityNoticeData result for the same _ID can therefore still show the
			// earlier value.
			Run (cntx, true, repo => repo.RepoUpdateEntityNoticeData (cntx, _ID, data));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Not cached and tied to no set. The repository's static NextSorters runs inside
			// WithLang with the caller's context.
			return WithLang (cntx, () => MemberNotificationRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => MemberNotificationRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
