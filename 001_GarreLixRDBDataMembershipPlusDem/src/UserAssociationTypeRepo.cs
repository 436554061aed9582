/*
 * Keeps UserAssociationType entities in an in-memory list that is static, so every repository
 * instance shares it, and guards it with one static lock. Adding stores a shallow copy, wires
 * relationship queries over the EventCalendarShareCircle and UserAssociation repositories' lists,
 * and then saves any changed child items through those repositories. Removing deletes dependent
 * children first, then the entity itself. Queries hand a SortToken's QueryProvider the list as its
 * source and let GenQuery build the filter. Results come back as shallow copies or as the stored
 * objects, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	public class UserAssociationTypeRepo : UserAssociationTypeRepoBase
	{
		/// <summary>
		/// Backing store that stays null until DataList is first read; InitRelationship and
		/// ResetRelationship test it to do nothing before any data exists.
		/// </summary>
		internal static List<UserAssociationType> _dataList = null;
		/// <summary>
		/// Static, so this single lock serializes access from all instances; the public Repo
		/// methods take it around their work on DataList.
		/// </summary>
		private static object SyncRoot = new object();
		/// <summary>
		/// Creates the list lazily on first read; this getter takes no lock of its own.
		/// </summary>
		internal static List<UserAssociationType> DataList
		{
			get
			{
				if (_dataList == null)
					_dataList = new List<UserAssociationType>();
				return _dataList;
			}
		}
		/// <summary>
		/// Gives each stored entity deferred queries over the child repositories' lists, so
		/// enumerating them later reflects items added or removed since.
		/// </summary>
		internal static void InitRelationship()
		{
			if (_dataList == null)
				return;

			foreach (var e in _dataList.Select(d => d))
			{
                // Copying the ID into a local makes each lambda filter on the value read here,
                // even if e.ID is changed afterwards.
                var e_ID = e.ID;
                e.EventCalendarShareCircleEnum = EventCalendarShareCircleRepo.DataList.Where(d => d.AssocTypeID == e_ID);
                e.UserAssociationEnum = UserAssociationRepo.DataList.Where(d => d.TypeID == e_ID);
                e.DistinctString = null;
			}
		}
		internal static void ResetRelationship()
		{
			if (_dataList == null)
				return;

			foreach (var d in _dataList)
			{
			}
		}
		#region Override Implementation

		public override string NextJoin(string membname, string psetid)
		{
			return null;
		}

		public override bool RepoDoesExist(CallContext cntx)
		{
			return true;
		}

		public override UserAssociationTypeUpdateResult RepoAddOrUpdate(CallContext cntx, UserAssociationType entity)
		{
            lock (SyncRoot)
            {
				return _repoAddOrUpdate(cntx, entity);
            }
		}

        /// <summary>
        /// Expects the caller to hold SyncRoot. Values are normalized and the entity is looked up
        /// by ID: an unknown ID inserts a copy, and a known one goes through the existing-entity
        /// branch. The caller's entity is then marked persisted and its changed child collections
        /// are saved.
        /// </summary>
        private UserAssociationTypeUpdateResult _repoAddOrUpdate(CallContext cntx, UserAssociationType entity)
        {
			UserAssociationTypeUpdateResult result = new UserAssociationTypeUpdateResult();
			result.UpdatedItem = entity;
			entity.NormalizeValues();

			// SingleOrDefault throws if two entries share an ID; this method only adds when no
			// match is found, which keeps IDs unique.
			var e = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();
			if (e == null)
			{
				// The list receives a shallow copy, so later edits to the caller's object do not
				// change the stored entry, although reference-typed fields stay shared.
				e = entity.ShallowCopy();
				DataList.Add(e);
                var e_ID = e.ID;
                e.EventCalendarShareCircleEnum = EventCalendarShareCircleRepo.DataList.Where(d => d.AssocTypeID == e_ID);
                e.UserAssociationEnum = UserAssociationRepo.DataList.Where(d => d.TypeID == e_ID);
				e.IsPersisted = true;
				e.IsEntityChanged = false;		
				e.DistinctString = null;
				// Status bits set here are 1 on insert, 2 on merge, 8 when the ID is realigned,
				// 1024 when bit 8 is not set, and 4 for a skipped item; removal reports 256.
				result.OpStatus |= 1;

				// The event is raised with the caller's entity, not with the stored copy.
				base.RDBContext.OnEntityUpdated(EntitySetType.UserAssociationType, result.OpStatus, entity);

			}
			else
			{
				var t = false;
				if (entity.IsPersisted || cntx.OverrideExisting || !t)
				{
			        for (int i = 0; i < DataList.Count; i++)
			        {

				        if (DataList[i].ID == entity.ID)
				        {
					        if (entity.ID != e.ID)
					        {
						        entity.ID = e.ID;
						        result.OpStatus |= 8;
					        }

					        if (t)
					        {
							    UserAssociationType.MergeChanges(entity, e);									
						        result.OpStatus |= 2;

						        base.RDBContext.OnEntityUpdated(EntitySetType.UserAssociationType, result.OpStatus, entity);
							}
							else
							{
								if ((result.OpStatus & 8) == 0)
									result.OpStatus |= 1024;
							}
							break;
						}
			        }
				}
				else
				{
					if (cntx.IgnoreInvalideItems)
					{
						result.OpStatus |= 4;
					}
					else
					{
						throw new Exception("Overwriting existing entity is not allowed");
					}
				}
			}

			// Every path that does not throw reaches this point, including the skipped-item path,
			// so the caller's object is always flagged as persisted.
			entity.IsPersisted = true;
			entity.IsEntityChanged = false;		
			entity.DistinctString = null;
			// Each changed circle is keyed to this ID and saved. Ones that succeed are removed and
			// failures stay. i counts attempts and j indexes the shrinking list. Example: for
			// [A,B,C], A succeeds and leaves [B,C]; B conflicts, so j becomes 1; C succeeds,
			// leaving [B].
			if (entity.ChangedEventCalendarShareCircles != null)
			{
				var j = 0;
				var r = new List<EventCalendarShareCircle>(entity.ChangedEventCalendarShareCircles);
				var repo = base.RDBContext.CreateEventCalendarShareCircleRepo();
				for (int i = 0; i < entity.ChangedEventCalendarShareCircles.Length; i++)
				{
					var k = r[j];
					k.AssocTypeID = entity.ID;
					var t = repo.RepoAddOrUpdate(cntx, k);
					if (t.ConflictItem == null && t.UpdatedItem != null)
						r.RemoveAt(j);
					else
						j++;
				}
				entity.ChangedEventCalendarShareCircles = r.ToArray();
				// When every child was saved, the property becomes null rather than an empty
				// array.
				if (r.Count == 0) entity.ChangedEventCalendarShareCircles = null;
			}
			// Same keep-the-failures cascade as above, for user associations linked through
			// TypeID.
			if (entity.ChangedUserAssociations != null)
			{
				var j = 0;
				var r = new List<UserAssociation>(entity.ChangedUserAssociations);
				var repo = base.RDBContext.CreateUserAssociationRepo();
				for (int i = 0; i < entity.ChangedUserAssociations.Length; i++)
				{
					var k = r[j];
					k.TypeID = entity.ID;
					var t = repo.RepoAddOrUpdate(cntx, k);
					if (t.ConflictItem == null && t.UpdatedItem != null)
						r.RemoveAt(j);
					else
						j++;
				}
				entity.ChangedUserAssociations = r.ToArray();
				if (r.Count == 0) entity.ChangedUserAssociations = null;
			}
			return result;

        }

		public override void RepoRemove(CallContext cntx, UserAssociationType entity)
		{
            lock (SyncRoot)
            {
				_repoRemove(cntx, entity);
            }
		}

        /// <summary>
        /// Expects SyncRoot to be held. Dependents are removed through their own repositories
        /// before the entity, so no child is left pointing at the removed ID.
        /// </summary>
        private void _repoRemove(CallContext cntx, UserAssociationType entity)
        {
			var repo0 = base.RDBContext.CreateEventCalendarShareCircleRepo();
			// ToArray takes a fixed snapshot, so the loop does not enumerate the live query over
			// the child list while removals run.
			var DependentItems0 = EventCalendarShareCircleRepo.DataList.Where(d => d.AssocTypeID == entity.ID).ToArray();
			foreach (var e in DependentItems0)
				repo0.RepoRemove(cntx, e);
			var repo1 = base.RDBContext.CreateUserAssociationRepo();
			var DependentItems1 = UserAssociationRepo.DataList.Where(d => d.TypeID == entity.ID).ToArray();
			foreach (var e in DependentItems1)
				repo1.RepoRemove(cntx, e);
			

			// Linear search by ID, with -1 meaning not found; in that case nothing is removed and
			// no event is raised.
			int j = -1;
			for (int i = 0; i < DataList.Count; i++)
			{
				if (DataList[i].ID == entity.ID)
				{
					j = i;
					break;
				}
			}
			if (j != -1)
			{
                // Clears the stored object's relationship queries so it no longer references the
                // child lists once it is dropped.
                DataList[j].EventCalendarShareCircleEnum = null;
                DataList[j].UserAssociationEnum = null;
				DataList.RemoveAt(j);

				base.RDBContext.OnEntityUpdated(EntitySetType.UserAssociationType, 256, entity);
			}

        }

		/// <summary>
		/// Returns a copy, so callers cannot change the stored entry's fields directly; it returns
		/// null when the ID is absent.
		/// </summary>
		public override UserAssociationType RepoLookupByKey(CallContext cntx, int _ID)
		{
            UserAssociationType result = null;
            lock (SyncRoot)
            {
				result =
					DataList
					.Where(d => d.ID == _ID)
					.Select(d => d.ShallowCopy())
					.SingleOrDefault();
            }
			return result;
		}

		/// <summary>
		/// The children are loaded into the Changed* arrays, which are the same arrays
		/// RepoAddOrUpdate cascades when it saves.
		/// </summary>
		public override UserAssociationType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// If the key is not found, null is returned and nothing is loaded.
			var entity = this.RepoLookupByKey(cntx, _ID);
			if (entity == null)
				return null;
			RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
			RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
			return entity;
		}

		/// <summary>
		/// Matches on the same ID test as RepoLookupByKey but returns a list, which is empty when
		/// nothing matches, and never throws on duplicates.
		/// </summary>
		public override List<UserAssociationType> RepoLookupByNature(CallContext cntx, int _ID)
		{
			List<UserAssociationType> result = null;
			lock (SyncRoot)
			{
				result =
					DataList
					.Where(d => d.ID == _ID)
					.Select(d => d.ShallowCopy())
					.ToList();
			}
			return result;
		}

		public void RepoLoadDependOnsRecurs(CallContext cntx, UserAssociationType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{

		}
		public override IEnumerable<EventCalendarShareCircle> RepoQueryLowerEventCalendarShareCircles(CallContext cntx, UserAssociationType entity, SortToken queryptr)
		{
			return _QueryLowerEventCalendarShareCircles(cntx, entity, queryptr, false);
		}

		/// <summary>
		/// Without a token, the matching children are materialized inside the lock, so the caller
		/// gets a snapshot. With a token, the provider filters them, and GenQuery must report
		/// isLimbo as true or a "syntax error" exception is thrown.
		/// </summary>
		private IEnumerable<EventCalendarShareCircle> _QueryLowerEventCalendarShareCircles(CallContext cntx, UserAssociationType entity, SortToken queryptr, bool shallowCopy)
		{
			IEnumerable<EventCalendarShareCircle> result = null;
			bool isLimbo;
			EventCalendarShareCircleRepoBase.QueryProvider qp = null;
			lock (SyncRoot)
			{
			if (queryptr == null)
			{
				return 
					EventCalendarShareCircleRepo.DataList.Where(d => d.AssocTypeID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy() : d).ToList()
					;
			}
			else
			{
			result = EventCalendarShareCircleRepo.DataList.Where(d => d.AssocTypeID == entity.ID)
				;
			// The token's provider must be the EventCalendarShareCircle QueryProvider type,
			// because the as-cast yields null for any other type.
			qp = queryptr.Provider as EventCalendarShareCircleRepoBase.QueryProvider;
			qp.Source = result;
			result = qp.GenQuery(cntx, null, out isLimbo);
			if (isLimbo)
			{
				return result
					.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList()
					;
			}
			}
			throw new Exception("syntax error");
			}
		}
		/// <summary>
		/// This variant returns shallow copies, while RepoQueryLowerEventCalendarShareCircles
		/// returns the stored child objects themselves.
		/// </summary>
		public override IEnumerable<EventCalendarShareCircle> RepoQueryAllLowerEventCalendarShareCircles(CallContext cntx, UserAssociationType entity, SortToken queryptr)
		{
			return _QueryLowerEventCalendarShareCircles(cntx, entity, queryptr, true);
		}
		public override IEnumerable<UserAssociation> RepoQueryLowerUserAssociations(CallContext cntx, UserAssociationType entity, SortToken queryptr)
		{
			return _QueryLowerUserAssociations(cntx, entity, queryptr, false);
		}

		/// <summary>
		/// Mirrors the circle helper for user associations, matching on TypeID instead of
		/// AssocTypeID.
		/// </summary>
		private IEnumerable<UserAssociation> _QueryLowerUserAssociations(CallContext cntx, UserAssociationType entity, SortToken queryptr, bool shallowCopy)
		{
			IEnumerable<UserAssociation> result = null;
			bool isLimbo;
			UserAssociationRepoBase.QueryProvider qp = null;
			lock (SyncRoot)
			{
			if (queryptr == null)
			{
				return 
					UserAssociationRepo.DataList.Where(d => d.TypeID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy() : d).ToList()
					;
			}
			else
			{
			result = UserAssociationRepo.DataList.Where(d => d.TypeID == entity.ID)
				;
			qp = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
			qp.Source = result;
			result = qp.GenQuery(cntx, null, out isLimbo);
			if (isLimbo)
			{
				return result
					.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList()
					;
			}
			}
			throw new Exception("syntax error");
			}
		}
		public override IEnumerable<UserAssociation> RepoQueryAllLowerUserAssociations(CallContext cntx, UserAssociationType entity, SortToken queryptr)
		{
			return _QueryLowerUserAssociations(cntx, entity, queryptr, true);
		}

		/// <summary>
		/// Loads shallow copies of each child set that excludedSets does not name, recurses into
		/// each child, and stores the copies in the Changed* arrays. UserAssociationType is added
		/// to the exclusions only for the children's depend-on loading, so that walk does not climb
		/// back to this type.
		/// </summary>
		public void RepoLoadDependentsRecurs(CallContext cntx, UserAssociationType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{

			if (excludedSets == null || !excludedSets.Contains(EntitySetType.EventCalendarShareCircle))
			{
				var _EventCalendarShareCircles = _QueryLowerEventCalendarShareCircles(cntx, entity, null, true).ToArray();
				var _Repo = new EventCalendarShareCircleRepo();
				foreach (var e in _EventCalendarShareCircles)
				{
					var es = new List<EntitySetType>();
					if (excludedSets != null)
						es.AddRange(excludedSets);
					es.Add(EntitySetType.UserAssociationType);
					_Repo.RepoLoadDependOnsRecurs(cntx, e, es.ToArray(), futherDrillSets);

					_Repo.RepoLoadDependentsRecurs(cntx, e, excludedSets, futherDrillSets);

				}
				entity.ChangedEventCalendarShareCircles = _EventCalendarShareCircles;
			}
			if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserAssociation))
			{
				var _UserAssociations = _QueryLowerUserAssociations(cntx, entity, null, true).ToArray();
				var _Repo = new UserAssociationRepo();
				foreach (var e in _UserAssociations)
				{
				// The memo is fetched by the association's three key fields, and Item1 of the
				// returned tuple is kept.
				e.AssocMemo = _Repo.RepoLoadEntityAssocMemo(cntx, e.FromUserID, e.ToUserID, e.TypeID).Item1;
				e.IsAssocMemoLoaded = true;
					var es = new List<EntitySetType>();
					if (excludedSets != null)
						es.AddRange(excludedSets);
					es.Add(EntitySetType.UserAssociationType);
					_Repo.RepoLoadDependOnsRecurs(cntx, e, es.ToArray(), futherDrillSets);

					_Repo.RepoLoadDependentsRecurs(cntx, e, excludedSets, futherDrillSets);

				}
				entity.ChangedUserAssociations = _UserAssociations;
			}
		}

		/// <summary>
		/// With a null token the whole list is counted. Otherwise the provider's filtered query is
		/// counted, and a non-limbo result throws.
		/// </summary>
		public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr) 
		{
			lock (SyncRoot)
			{
			var itemset = DataList.Select(d => d);
			if (queryptr == null)
			{
				return itemset.Count();
			}
			var qp = queryptr.Provider as UserAssociationTypeRepoBase.QueryProvider;
			qp.Source = itemset;
			bool isLimbo;
			itemset = qp.GenQuery(cntx, null, out isLimbo);
			if (isLimbo)
			{
				return itemset
					.Count()
					;
			}
			else
				throw new Exception("syntax error");
			}
		}

		public override IEnumerable<UserAssociationType> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null) 
		{
			return _Query(cntx, queryptr, maxcount, false);
		}

		/// <summary>
		/// Expects maxcount to be applied with Take before copying. For example, 12 stored entities
		/// with maxcount 5 return 5. RepoQuery passes false and so returns the stored objects,
		/// while RepoQueryAll passes true and returns copies.
		/// </summary>
		private IEnumerable<UserAssociationType> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			lock (SyncRoot)
			{
			if (queryptr == null)
			{
				var result = DataList
					.Select(d => shallowCopy ? d.ShallowCopy() : d)
					;
				if (maxcount != null)
					result = result.Take(maxcount.Value);
				return result.ToList();
			}
			else
			{
			var itemset = DataList.Select(d => d);
			var qp = queryptr.Provider as UserAssociationTypeRepoBase.QueryProvider;
			qp.Source = itemset;
			bool isLimbo;
			itemset = qp.GenQuery(cntx, null, out isLimbo);
			if (isLimbo)
			{
				if (maxcount != null)
					itemset = itemset.Take(maxcount.Value);
				return itemset
					.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList()
					;
			}
			else
				throw new Exception("syntax error");
			}
			}
		}
		public override IEnumerable<UserAssociationType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null) 
		{
			return _Query(cntx, queryptr, maxcount, true);
		}

		/// <summary>
		/// pagesize must be positive, because the arithmetic divides by it. Example: 23 items at
		/// pagesize 10 with no maxblocks give m=3, three blocks and three pages. Those pages are
		/// items 0–9, 10–19 and 20–22. With maxblocks=2, 23 exceeds 20, so the result is two full
		/// blocks, m=0, and lastblock false.
		/// </summary>
		public override UserAssociationTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserAssociationType prevlast, int? maxblocks = null)
		{
			lock (SyncRoot)
			{
				var itemset = DataList.Select(d => d);
				var qp = queryptr.Provider as UserAssociationTypeRepoBase.QueryProvider;
				qp.Source = itemset;
				bool isLimbo;
				itemset = qp.GenQuery(cntx, prevlast, out isLimbo);
				if (!isLimbo)
					throw new Exception("syntax error");
				// Count, and each Skip/Take below, re-run the generated query over DataList; the
				// lock keeps the list steady between those runs.
				var so = itemset.Count();
				int maxblock = 0;
				int m = 0;
				bool lastblock = false;
				if (maxblocks != null)
				{
					if (so > maxblocks.Value * pagesize)
					{
						maxblock = maxblocks.Value;
						m = 0;
						lastblock = false;
					}
					else
					{
						m = so % pagesize;
						maxblock = m != 0 ? so / pagesize + 1 : so / pagesize;
						lastblock = true;
					}
				}
				else
				{
					m = so % pagesize;
					maxblock = m != 0 ? so / pagesize + 1 : so / pagesize;
					lastblock = true;
				}

				var pb = new UserAssociationTypePageBlock();
				pb.TotalEntities = so;
				pb.TotalPages = so % pagesize == 0 ? so / pagesize : so / pagesize + 1;
				if (maxblock > 0)
				{
					var bks = new List<UserAssociationType>();
					for (int i = 0; i < maxblock; i++)
					{
						// Every block is a full page except the last, which holds m items when the
						// count does not divide evenly.
						var pz = i < maxblock - 1 ? pagesize : (m == 0 ? pagesize : m);
						// Each block records only its first and last item, as copies, so bks holds
						// two entries per page.
						var e0 = i == 0 ?
							itemset.Take(1).Single() :
							itemset.Skip(i * pagesize).Take(1).Single();
						bks.Add(e0.ShallowCopy());
						var e1 = itemset.Skip(i * pagesize + pz - 1).Take(1).Single();
						bks.Add(e1.ShallowCopy());
					}
					var pgs = new List<UserAssociationTypePage>();
					for (int i = 0; i < bks.Count; i += 2)
					{
						var pg = new UserAssociationTypePage();
						pg.Index_ = i / 2;
						pg.FirstItem = bks[i];
						pg.LastItem = bks[i + 1];
						pgs.Add(pg);
					}
					pb.IsLastBlock = lastblock;
					if (maxblocks != null && !pb.IsLastBlock)
						pb.IsLastBlock = (bks.Count < maxblocks.Value);

					if (pb.IsLastBlock && pgs.Count > 0)
						pgs[pgs.Count - 1].IsLastPage = true;

					pb.Pages = pgs.ToArray();
					pb.BlockCount = pgs.Count;
				}
				else
				{
					// An empty result still returns one blank page with BlockCount 0, marked as
					// the last block.
					pb.BlockCount = 0;
					pb.IsLastBlock = true;
					pb.Pages = new UserAssociationTypePage[1] { new UserAssociationTypePage() };
				}
				return pb;
			}
		}

		/// <summary>
		/// Returns at most pagesize items from the position GenQuery derives from prevlast. Copies
		/// are made lazily when the caller enumerates, but from itemlist, which is built inside the
		/// lock, and not from DataList.
		/// </summary>
		public override IEnumerable<UserAssociationType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserAssociationType prevlast)
		{
			lock (SyncRoot)
			{
				var itemset = DataList.Select(d => d);
				var qp = queryptr.Provider as UserAssociationTypeRepoBase.QueryProvider;
				qp.Source = itemset;
				bool isLimbo;
				itemset = qp.GenQuery(cntx, prevlast, out isLimbo);
				if (!isLimbo)
					throw new Exception("syntax error");
				var itemlist = itemset.Count() > pagesize ?
					itemset.Select(d => d).Take(pagesize).ToList()
						: itemset.ToList();
				return itemlist.Select(d => d.ShallowCopy());
			}
		}

		#endregion Override Implementation
		

	}
}
