/*
 * Keeps EventType entities in a static, process-wide list and serves add-or-update, removal, key
 * lookup, filtered queries and paging over it. Most entry points serialize on one static lock, and
 * reads return either the stored objects or ShallowCopy results depending on the path. Each stored
 * entity's EventCalendarEnum is a deferred filter over EventCalendarRepo.DataList. Saving an
 * EventType also pushes its ChangedEventCalendars through a calendar repository, and removing one
 * first removes its calendars. Queries given a SortToken hand the list to the token's
 * QueryProvider, whose GenQuery returns the filtered sequence and a flag saying the query is
 * complete.
 */
using KeyID = System.Int32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections;
using System.Data;

namespace GarreLix.RDB.Data.MembershipPlus.Demo {
 public partial class EventTypeRepo : EventTypeRepoBase {
  /// <summary>
  /// Static, so every instance of this repository shares one lock over the shared list.
  /// </summary>
  private static object SyncRoot = new Object();
  internal static List<EventType> _dataList = null;
  /// <summary>
  /// Creates the list on first access, so DataList is never null; code that tests _dataList
  /// directly does nothing before that first access.
  /// </summary>
  internal static List<EventType> DataList {
   get {
    return _dataList ?? (_dataList = new List<EventType>());
   }
  }

  /// <summary>
  /// Rebinds each stored entity's EventCalendarEnum to a deferred Where, so enumerating it later
  /// reflects the calendar list at that moment. Does nothing if no entity was ever stored.
  /// </summary>
  internal static void InitRelationship() {
   if(_dataList == null) return;
   foreach(var vv in _dataList.Select(d => d)) {
    var e_ID = vv.ID;
    vv.EventCalendarEnum = EventCalendarRepo.DataList.Where(d => d.EventTypeID == e_ID && d.EventTypeID != null);
    vv.DistinctString = null;
   }
  }
  internal static void ResetRelationship() {
   if(_dataList == null) return;
   foreach(var vv in _dataList.Select(d => d)) {
   }
  }

		public override string NextJoin(string membname, string psetid) {
			return null;
		}
  public override bool RepoDoesExist(CallContext cntx) {
   return true;
  }
  /// <summary>
  /// The whole save, including the nested calendar saves, runs while this lock is held.
  /// </summary>
  public override EventTypeUpdateResult RepoAddOrUpdate(CallContext cntx, EventType entity) {
   lock(SyncRoot) return _repoAddOrUpdate(cntx, entity);
  }

  /// <summary>
  /// Matches by ID: an unknown ID inserts, a known ID merges when the name is flagged modified, and
  /// the outcome is reported through OpStatus flags.
  /// </summary>
  private EventTypeUpdateResult _repoAddOrUpdate(CallContext cntx, EventType entity) {
   var result = new EventTypeUpdateResult {
    UpdatedItem = entity
   };
   entity.NormalizeValues();

   // check for existing one
   EventType existing_entity = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();

   // if it is a new entity ...
   if(existing_entity == null) {
    // The list receives the ShallowCopy result rather than entity, and the flags below are set on
    // that stored object.
    existing_entity = entity.ShallowCopy(false, false);
    DataList.Add(existing_entity);

    // update ids in children
    var e_ID = existing_entity.ID;
    existing_entity.EventCalendarEnum = EventCalendarRepo.DataList.Where(d => d.EventTypeID == e_ID && d.EventTypeID != null);

    // set status
    existing_entity.IsPersisted = true;
    existing_entity.IsEntityChanged = false;

    // reset any cache key
    existing_entity.DistinctString = null;

    // raise trigger
    result.OpStatus |= RepoUpdateOpStatus.New;
    // The trigger receives the caller's entity, not the stored object.
    RDBContext.OnEntityUpdated(EntitySetType.EventType,result.OpStatus,entity);
   }
   // update existing one ...
   else {
    // EventTypeName is the only field tracked here, so isSimple means there is something to merge.
    var isSimple = entity.IsEventTypeNameModified;
    // Example: an unpersisted entity with a known ID and a changed name, with OverrideExisting
    // false, fails all three tests and goes to the conflict branch.
    if(entity.IsPersisted || cntx.OverrideExisting || !isSimple) {
     // update main list
     for(int i = 0; i < DataList.Count; i++) {
      if(DataList[i].ID == entity.ID) {

       // update pk id, just for cross check
       if(entity.ID != existing_entity.ID) {
        entity.ID = existing_entity.ID;
        result.OpStatus |= RepoUpdateOpStatus.PkUpdate;
       }

       // MergeChanges moves the flagged change onto the stored object, whose flag is then cleared.
       if(isSimple) {
        // merge back changes (exclude dependendts)
        EventType.MergeChanges(entity, existing_entity);

        // set status flags
        existing_entity.IsEventTypeNameModified = false;

        // raise trigger
        result.OpStatus |= RepoUpdateOpStatus.FullUpdate;
        RDBContext.OnEntityUpdated(EntitySetType.EventType,result.OpStatus,entity);
       }

       // no real update at all ...
       else {
        // With nothing flagged and no key change, the result is marked EmptyUpdate.
        if((result.OpStatus & RepoUpdateOpStatus.PkUpdate) == 0) {
         // empty update ...
         result.OpStatus |= RepoUpdateOpStatus.EmptyUpdate;
        }
       }
       break;
      }
     }
    }

    // seems that the new entity going to override one and is not valid ...
    else {
     // With IgnoreInvalideItems the conflict is only flagged, and the flag resets and calendar
     // saves below still run; otherwise the exception stops everything below.
     if(cntx.IgnoreInvalideItems) result.OpStatus |= RepoUpdateOpStatus.EntityConflict;
     else throw new Exception("Overwriting existing entity is not allowed");
    }
   }

   // set update status
   entity.IsPersisted = true;
   // These resets apply to the caller's object on every path that reaches here.
   entity.IsEntityChanged = false;

   // reset any cache key
   entity.DistinctString = null;

   // reset any partial change
   entity.IsEventTypeNameModified = false;

   // apply changes on dependent collection EventCalendars
   if(entity.ChangedEventCalendars != null) {
    // deleted_count is the index of the next unprocessed entry: a saved entry is removed, so the
    // index stays, and a rejected one advances it. Example [A,B,C] with B rejected: A removed
    // gives [B,C] at 0, B kept moves to 1, C removed leaves [B].
    int deleted_count = 0;
    // Working on a copy leaves the original array's Length fixed as the loop bound.
    List<EventCalendar> ChangedEventCalendarsTmp = new List<EventCalendar>(entity.ChangedEventCalendars);
    var ChangedEventCalendarsRepo = RDBContext.CreateEventCalendarRepo();
    for(int i = 0; i < entity.ChangedEventCalendars.Length; i++) {
     var entitym = ChangedEventCalendarsTmp[deleted_count];
     // Each child takes the parent's ID before saving, so it is linked to this type.
     entitym.EventTypeID = entity.ID;
     var result_sub = ChangedEventCalendarsRepo.RepoAddOrUpdate(cntx,entitym);
     // A save counts as successful only with no ConflictItem and a non-null UpdatedItem.
     if(result_sub.ConflictItem == null && result_sub.UpdatedItem != null) ChangedEventCalendarsTmp.RemoveAt(deleted_count);
     else deleted_count++;
    }
    entity.ChangedEventCalendars = ChangedEventCalendarsTmp.ToArray();
    // The array is reset to null only when every entry was saved, so the rejected entries stay on
    // the entity.
    if(ChangedEventCalendarsTmp.Count == 0) entity.ChangedEventCalendars = null;
   }

   return result;
  }

  /// <summary>
  /// Removing the dependent calendars and the entity happens under one lock.
  /// </summary>
  public override void RepoRemove(CallContext cntx, EventType entity) {
   lock(SyncRoot) _repoRemove(cntx, entity);
  }

  private void _repoRemove(CallContext cntx, EventType entity) {
   // remove dependent objects
   var calendarRepo = RDBContext.CreateEventCalendarRepo();
   // ToArray materializes the dependents first, because removing calendars changes the list this
   // deferred query reads.
   var dependentsEventCalendars = EventCalendarRepo.DataList.Where(d => d.EventTypeID == entity.ID && d.EventTypeID != null).ToArray();
   // Children are removed even when the EventType itself is not found below.
   foreach(var vv in dependentsEventCalendars) calendarRepo.RepoRemove(cntx, vv);

   // handle the main one
   var main_entity_found = -1;
   for(int i = 0; i < DataList.Count; i++) {
    if(DataList[i].ID == entity.ID) {
     main_entity_found = i;
     break;
    }
   }

   // if item exists, remove it from the list
   if(main_entity_found != -1) {
    DataList[main_entity_found].EventCalendarEnum = null;
    DataList.RemoveAt(main_entity_found);
    // The delete event is raised only when an entry was actually removed.
    RDBContext.OnEntityUpdated(EntitySetType.EventType,RepoUpdateOpStatus.EntityDelete,entity);
   }

  }

  /// <summary>
  /// Returns a ShallowCopy of the match, or null when no entry has the ID.
  /// </summary>
  public override EventType RepoLookupByKey(CallContext cntx, KeyID _ID) {
   lock(SyncRoot) return DataList
    .Where(d => {
     return
      d.ID == _ID;
     })
    .Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
  }
  /// <summary>
  /// The lookup takes the lock, but the dependent loading after it runs without holding it for the
  /// whole graph.
  /// </summary>
  public override EventType RepoLoadEntityGraphRecurs(CallContext cntx, KeyID _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
   var entity = RepoLookupByKey(cntx, _ID);
   if (entity == null) return null;
   RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
   RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
   return entity;
  }
  /// <summary>
  /// Uses the same ID filter as the key lookup but returns a list, empty when nothing matches.
  /// </summary>
  public override List<EventType> RepoLookupByNature(CallContext cntx, KeyID _ID) {
   lock(SyncRoot) return DataList
    .Where(d => {
     return
      d.ID == _ID;
     })
    .Select(d => d.ShallowCopy(false, false)).ToList();
  }

  public void RepoLoadDependOnsRecurs(CallContext cntx, EventType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
  }

  /// <summary>
  /// Returns the stored calendar objects, while RepoQueryAllLowerEventCalendars returns copies.
  /// </summary>
  public override IEnumerable<EventCalendar> RepoQueryLowerEventCalendars(CallContext cntx, EventType entity, SortToken queryptr) {
   return _QueryLowerEventCalendars(cntx, entity, queryptr, false);
  }

  /// <summary>
  /// Without a SortToken it returns every calendar linked to the entity; with one, the token's
  /// provider filters that set first. Either way the result is a list built inside the lock.
  /// </summary>
  private IEnumerable<EventCalendar> _QueryLowerEventCalendars(CallContext cntx, EventType entity, SortToken queryptr, bool shallowCopy) {
   lock(SyncRoot) {
    if(queryptr == null) {
     // The returned list is gathered while the lock is held.
     return EventCalendarRepo.DataList.Where(d => d.EventTypeID == entity.ID && d.EventTypeID != null).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
    }
    bool is_final;
    var query_params = EventCalendarRepo.DataList.Where(d => d.EventTypeID == entity.ID && d.EventTypeID != null);
    // The token's Provider must be an EventCalendar QueryProvider; any other type gives null here
    // and the next line throws.
    var executor = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
    executor.Source = query_params;
    query_params = executor.GenQuery(cntx, null, out is_final);
    if(is_final) return query_params.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
    else throw new Exception("syntax error");
   }
  }

  public override IEnumerable<EventCalendar> RepoQueryAllLowerEventCalendars(CallContext cntx, EventType entity, SortToken queryptr) {
   return _QueryLowerEventCalendars(cntx, entity, queryptr, true);
  }

  public void RepoLoadDependentsRecurs(CallContext cntx, EventType entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
   // When EventCalendar is in excludedSets, the entity's calendars are not loaded.
   if(excludedSets == null || !excludedSets.Contains(EntitySetType.EventCalendar)) {

    // get copy dependent set
    var dependentsEventCalendars = _QueryLowerEventCalendars(cntx, entity, null, true).ToArray(/* in case of query mode is set, reload entities to array object */);

    // retrieve extra data 
    var repo = new EventCalendarRepo();

    // load dependent sets
    foreach(var vv in dependentsEventCalendars) {
     // Each child's Description is loaded separately, taking Item1 of the returned tuple.
     vv.Description = repo.RepoLoadEntityDescription(cntx, vv.ID).Item1;
     vv.IsDescriptionLoaded = true;

     // Adding EventType to the child's exclusions stops its parent-side load from walking back up
     // to this type; the child's own dependents use the original set.
     List<EntitySetType> new_excluded = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
     new_excluded.Add(EntitySetType.EventType);
     repo.RepoLoadDependOnsRecurs(cntx, vv, new_excluded.ToArray(), futherDrillSets);
     repo.RepoLoadDependentsRecurs(cntx, vv, excludedSets, futherDrillSets);
    }

    // serialize dependent set
    entity.ChangedEventCalendars = dependentsEventCalendars;
   }
  }

  public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr) {
   lock(SyncRoot) {
    var query_params = DataList.Select(d => d);
    if(queryptr == null) {
     return query_params.Count();
    }
    bool is_final;
    var executor = queryptr.Provider as QueryProvider;
    executor.Source = query_params;
    query_params = executor.GenQuery(cntx, null, out is_final);
    if(is_final) return query_params.Count();
    else throw new Exception("syntax error");
   }
  }

  public override IEnumerable<EventType> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null) {
   return _Query(cntx, queryptr, maxcount, false);
  }

  /// <summary>
  /// shallowCopy defaults to true for RepoQueryAll, while RepoQuery passes false and gets the
  /// stored objects.
  /// </summary>
  private IEnumerable<EventType> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true) {
   lock(SyncRoot) {
    if(queryptr == null) {
     var all_params = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
     if(maxcount != null) all_params = all_params.Take(maxcount.Value);
     return all_params.ToList();
    }
    bool is_final;
    var query_params = DataList.Select(d => d);
    var executor = queryptr.Provider as QueryProvider;
    executor.Source = query_params;
    query_params = executor.GenQuery(cntx, null, out is_final);
    if(is_final) {
     // Take is applied after the provider's filtering and before copying.
     if(maxcount != null) query_params = query_params.Take(maxcount.Value);
     return query_params.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
    }
    else throw new Exception("syntax error");
   }
  }

  public override IEnumerable<EventType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null) {
   return _Query(cntx, queryptr, maxcount);
  }

  public override EventTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, EventType prevlast, int? maxblocks = null) {
   lock(SyncRoot) {
    var query_params = DataList.Select(d => d);
    bool is_final;
    var executor = queryptr.Provider as QueryProvider;
    executor.Source = query_params;
    // prevlast is passed on so the provider can start after the previous block's last item.
    query_params = executor.GenQuery(cntx, prevlast, out is_final);
    if(!is_final) throw new Exception("syntax error");

    // count the total entities
    int totalcount, blockcount, mod; bool isLastBlock;
    totalcount = query_params.Count();
    if(maxblocks != null) {
     // Example with 25 items and pagesize 10: with maxblocks 2, 25 > 20 gives 2 blocks, mod 0, and
     // not the last block.
     if(totalcount > (maxblocks.Value * pagesize)) {
      blockcount = maxblocks.Value;
      mod = 0;
      isLastBlock = false;
     }
     else {
      // With maxblocks 3, 25 items give mod 5 and 3 blocks; a pagesize of zero throws
      // DivideByZeroException here.
      mod = (int)(totalcount % pagesize);
      blockcount = (mod != 0) ? ((int)(totalcount / pagesize) + 1) : ((int)(totalcount / pagesize));
      isLastBlock = true;
     }
    }
    else {
     mod = (int)(totalcount % pagesize);
     blockcount = (mod != 0) ? ((int)(totalcount / pagesize) + 1) : ((int)(totalcount / pagesize));
     isLastBlock = true;
    }

    // TotalPages comes from the full count, regardless of maxblocks.
    var result = new EventTypePageBlock {
     TotalEntities = totalcount,
     TotalPages = (totalcount % pagesize == 0) ? (int)(totalcount / pagesize) : (int)(totalcount / pagesize) + 1
    };

    if(blockcount > 0) {

     // create the page container
     var coll = new List<EventType>();

     // create the page as first and last item pointer
     for(int i = 0; i < blockcount; i++) {
      // factor is the item count on page i, and only the final page can be short. Example 25/10:
      // page 2 has factor 5, first item at skip 20 and last at skip 24.
      var factor = (i < blockcount - 1) ? pagesize : ((mod == 0) ? pagesize : mod);
      // Each Skip and Take enumerates query_params again from its start.
      var first_entity = (i == 0) ? query_params.Take(1).Single() : query_params.Skip(i * pagesize).Take(1).Single();
      coll.Add(first_entity.ShallowCopy(false, false));
      var second_entity = query_params.Skip(i * pagesize + factor - 1).Take(1).Single();
      coll.Add(second_entity.ShallowCopy(false, false));
     }

     // create block of pages
     var coll2 = new List<EventTypePage>();
     // coll holds first and last items in pairs, so each page takes two consecutive entries.
     for(int i = 0; i < coll.Count; i += 2) {
      var page = new EventTypePage(0);
      page.Index_ = i / 2;
      page.FirstItem = coll[i];
      page.LastItem = coll[i + 1];
      coll2.Add(page);
     }

     // adjust the last block properties
     result.IsLastBlock = isLastBlock;
     // coll.Count holds two entries per page and is compared against maxblocks.
     if(maxblocks != null && !result.IsLastBlock) result.IsLastBlock = (coll.Count < maxblocks.Value);
     if(result.IsLastBlock && coll2.Count > 0) coll2[coll2.Count - 1].IsLastPage = true;

     // serialize to result
     result.Pages = coll2.ToArray();
     result.BlockCount = coll2.Count;

    }
    else {
     result.BlockCount = 0;
     result.IsLastBlock = true;
     // An empty result still carries one blank page with BlockCount zero.
     result.Pages = new[] { new EventTypePage(0) };
    }

    // done!
    return result;
   }
  }

  public override IEnumerable<EventType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, EventType prevlast) {
   lock(SyncRoot) {
    var query_params = DataList.Select(d => d);
    bool is_final;
    var executor = queryptr.Provider as QueryProvider;
    executor.Source = query_params;
    query_params = executor.GenQuery(cntx, prevlast, out is_final);
    if(!is_final) throw new Exception("syntax error");

    // At most pagesize items are gathered into a list inside the lock; the ShallowCopy calls run
    // later, when the caller enumerates the result.
    var query_params2 = query_params.Count() > pagesize ? query_params.Select(d => d).Take(pagesize).ToList() : query_params.ToList();
    return query_params2.Select(d => d.ShallowCopy(false, false));
   }
  }
 }
}
