/*
 * Serves ShortMessageAttachment records, keyed by a string ID and tied to a ShortMessage through
 * MessageID, by passing each request to a ShortMessageAttachmentRepoBase through the base class
 * helpers. Reads are cached under keys made from the method name and the set, query expression and
 * other arguments, while adds, updates and deletes run per entity through AddOrUpdate, Delete or
 * Enqueue. The attachment body is a byte array that is read and written through separate methods,
 * LoadEntityMsgData and UpdateEntityMsgData. QuerySetConstraints groups matches by MessageID and
 * keeps later pages in the static __dicConstr.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for ShortMessageAttachment records over ShortMessageAttachmentRepoBase: reads are cached for ShortMessageAttachmentCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class ShortMessageAttachmentServiceImpl : EntityServiceImplBase<ShortMessageAttachmentRepoBase, ShortMessageAttachment>
	{
		internal override ShortMessageAttachmentRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateShortMessageAttachmentRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public ShortMessageAttachmentSet GetSetInfo (CallContext cntx, string filter)
		{
			// Cached under the filter text alone, so one sorter list and one count serve every
			// caller with that filter while the entry lasts.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				ShortMessageAttachmentSet ss = new ShortMessageAttachmentSet ();
				List<SortToken> options = ShortMessageAttachmentRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				SortToken defaultTkn = ParseSetFilter (options, new ShortMessageAttachmentFilter (), filter, (t, f) => (t.Provider as ShortMessageAttachmentRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					// SetFilter is copied only for a non-null filter, and QuerySetConstraints
					// refuses a set whose SetFilter is null or empty.
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities)
		{
			// Queued attachments that IsEntityTheSame matches are combined by
			// ShortMessageAttachment.MergeChanges; the last delegate writes a queued batch through
			// AddOrUpdateEntities.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), ShortMessageAttachment.MergeChanges, (c, es) => AddOrUpdateEntities (c, new ShortMessageAttachmentSet (), es));
		}

		public ChangeOpResults<ShortMessageAttachmentUpdateResult> AddOrUpdateEntities (CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities)
		{
			// RepoAddOrUpdate runs per attachment; the last delegate marks results that carry a
			// ConflictItem as conflicts.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public ShortMessageAttachmentPageBlock NextPageBlock (CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, ShortMessageAttachment prevlast)
		{
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<ShortMessageAttachment> GetPageItems (CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, ShortMessageAttachment prevlast)
		{
			// Keyed by set, expression and the previous last item, or "null" for the first page,
			// so each page position has its own cached result.
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<ShortMessageAttachment> QueryDatabase (CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<ShortMessageAttachment> QueryDatabaseLimited (CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, int maxRecords)
		{
			// The limit goes into the key as "max:" plus maxRecords, so limits of 10 and 20 get
			// separate entries.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public long ConstraintQueryEntityCount (CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "ConstraintQueryEntityCount", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryCount (cntx, constraints, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public ConstraintsPtr[] ConstraintsFindMatches (CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			// The constraint sets' keys are joined with ", " in array order; a null cnstSets
			// throws ArgumentNullException from Array.ConvertAll before anything is cached.
			return Cached (cntx, "ConstraintsFindMatches", Key (set.CacheKey, string.Join (", ", Array.ConvertAll (cnstSets, c => c.CacheKey)), qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintsFindMatches (cntx, cnstSets, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<ShortMessageAttachment> ConstraintQuery (CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr)
		{
			return Cached (cntx, "ConstraintQuery", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<ShortMessageAttachment> ConstraintQueryLimited (CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "ConstraintQueryLimited", Key (set.CacheKey, constraints.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoConstraintQueryAll (cntx, constraints, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		/// <summary>
		/// Holds the stored follow-up pages of QuerySetConstraints, keyed by a GUID string and
		/// shared by all instances through the static field.
		/// </summary>
		static Dictionary<string, ShortMessageAttachmentSetConstraintsColl> __dicConstr = new Dictionary<string, ShortMessageAttachmentSetConstraintsColl> ();

		/// <summary>
		/// Groups the matching records by their foreign keys and counts each group, at most max
		/// groups a page; a non-empty nextId returns a stored follow-up page instead.
		/// </summary>
		public ShortMessageAttachmentSetConstraintsColl QuerySetConstraints (CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, int max, string nextId)
		{
			ShortMessageAttachmentSetConstraintsColl c = null;
			if (!string.IsNullOrEmpty (nextId)) {
				// When nextId is set, set, qexpr and max are not looked at.
				return TakePage (__dicConstr, nextId);
			}
			if (string.IsNullOrEmpty (set.SetFilter))
				throw new Exception ("Unlimited set is not handled.");
			c = new ShortMessageAttachmentSetConstraintsColl ();
			// The count comes from QueryEntityCount, so it is cached under the same key as a
			// direct call; a count of zero or below ends the method with only AllCounts set.
			c.AllCounts = QueryEntityCount (cntx, set, qexpr);
			var first = c;
			if (c.AllCounts > 0) {
				// The cut-off is a ratio of counts: 6 attachments out of 100 give 0.06 and stop
				// here with no groups, while 5 out of 100 give 0.05 and go on.
				if (((double)c.AllCounts / (double)set.EntityCount) > 0.05)
					return c;
				var all = new List<ShortMessageAttachmentSetConstraints> ();
				var page = new List<ShortMessageAttachmentSetConstraints> ();
				foreach (ShortMessageAttachment e in QueryDatabase (cntx, set, qexpr)) {
					// Each group is one MessageID, so its ItemCount ends up as the number of
					// matching attachments of that message.
					var k = new ShortMessageAttachmentSetConstraints {
					MessageIDWrap = new ForeignKeyData<string> { KeyValue = e.MessageID }
					};
					// A found group may sit on a page that is already closed; raising its
					// ItemCount still shows there, because the closed page's array holds the same
					// object.
					var found = all.Find (x => x.IsTheSameAs (k));
					if (found != null) {
						found.ItemCount += 1;
						continue;
					}
					k.ItemCount = 1;
					all.Add (k);
					page.Add (k);
					// With max 3 and 7 distinct MessageIDs, the pages hold 3, 3 and 1 groups; the
					// second and third are stored under the NextPageId of the page before them.
					if (page.Count >= max) {
						var pageID = Guid.NewGuid ().ToString ();
						c.NextPageId = pageID;
						c.AvailableOnes = page.ToArray ();
						page = new List<ShortMessageAttachmentSetConstraints> ();
						c = new ShortMessageAttachmentSetConstraintsColl ();
						KeepPage (__dicConstr, pageID, c);
					}
				}
				// If the final page filled exactly, the stored successor gets an empty array here.
				c.AvailableOnes = page.ToArray ();
			}
			return first;
		}

		public ShortMessage MaterializeShortMessageRef (CallContext cntx, ShortMessageAttachment entity)
		{
			return Cached (cntx, "MaterializeShortMessageRef", Key (entity.CacheKey), () => Run (cntx, repo => repo.LoadUpperShortMessageRef (cntx, entity)));
		}

		public ShortMessageAttachment LoadEntityByKey (CallContext cntx, string _ID)
		{
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public ShortMessageAttachment LoadEntityGraphRecurs (CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// GraphKey extends the key with the excluded and drill-down sets, keeping each
			// combination apart.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<ShortMessageAttachment> LoadEntityByNature (CallContext cntx, string _ID)
		{
			return Cached (cntx, "LoadEntityByNature", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _ID)));
		}

		public byte[] LoadEntityMsgData (CallContext cntx, string _ID)
		{
			// The byte array is cached under the ID like the other reads, after passing through
			// Loaded.
			return Cached (cntx, "LoadEntityMsgData", Key (_ID), () => Run (cntx, repo => Loaded (repo.RepoLoadEntityMsgData (cntx, _ID))));
		}

		/// <summary>
		/// Writes the field in its own transaction; the read cache is not touched.
		/// </summary>
		public void UpdateEntityMsgData (CallContext cntx, string _ID, byte[] data)
		{
			// A cached LoadEntityMsgData result for the same _ID may return the previous bytes
			// until its entry expires.
			Run (cntx, true, repo => repo.RepoUpdateEntityMsgData (cntx, _ID, data));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// These are static repository helpers, so no repository instance is made; WithLang
			// wraps the call with the context.
			return WithLang (cntx, () => ShortMessageAttachmentRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => ShortMessageAttachmentRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
