/*
 * Keeps MemberCallback records in a static in-memory list shared by all instances of the
 * repository. Each record is keyed by ChannelID, HubID, ApplicationID and UserID, and its
 * ApplicationID+UserID pair must match a row in UserAppMemberRepo.DataList. Add-or-update first
 * saves a new or changed referenced UserAppMember and copies its keys back. It then checks that
 * foreign key, normalizes values, and either stores a shallow copy or merges into the stored row,
 * reporting each outcome as bit flags in OpStatus. Queries give the list to the SortToken's
 * QueryProvider for filtering and ordering, and paging builds first/last item pairs per page; most
 * public operations hold the static SyncRoot lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using GarreLix.RDB.Data.MembershipPlus;
namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    /// <summary>
    /// The public repository methods enter SyncRoot before touching DataList, and
    /// InitRelationship/ResetRelationship install or clear the lazy parent loaders on rows already
    /// stored.
    /// </summary>
    public class MemberCallbackRepo : MemberCallbackRepoBase
    {
      /// <summary>
      /// The lock is static because the data list is static, so every instance of this repository
      /// serializes on the same object.
      /// </summary>
      static object SyncRoot = new Object();

      /// <summary>
      /// Null until DataList is first read, which is how InitRelationship and ResetRelationship can
      /// tell that no row was ever stored and return at once.
      /// </summary>
      internal static List<MemberCallback> _dataList = null;

      /////////////////////////////////////
      internal static List<MemberCallback> DataList
      {
        get
        {
          // Created on first access, so callers of DataList never see null.
          if (_dataList == null)
          {
            // initiate collection set
            _dataList = new List<MemberCallback>();
          }
          return _dataList;
        }
      }


      /////////////////////////////////////
      internal static void InitRelationship()
      {
        //======populate auto-load FK properties
        if (_dataList == null)
        {
          return;
        }
        // Each row's key values are copied into locals before the closure is built, so the loader
        // finds the parent by the keys the row had at this moment.
        foreach (var d in (from _d in _dataList select _d))
        {
          var e_ApplicationID = d.ApplicationID;
          var e_UserID = d.UserID;
          // SingleOrDefault gives null when no UserAppMember has this pair and throws if more than
          // one has it.
          d.AutoLoadUserAppMemberRef = () => (from _d in UserAppMemberRepo.DataList where _d.ApplicationID == e_ApplicationID && _d.UserID == e_UserID select _d).SingleOrDefault();


          //======force reloading distrinct string for subsets (if any some-how happens to be loaded)
          d.DistinctString = null;
        }
      }


      /////////////////////////////////////
      internal static void ResetRelationship()
      {
        //======clear internally loaded ox pximt and distinct string property
        if (_dataList == null)
        {
          return;
        }
        // Clearing the cached parent reference together with its loader means a later
        // InitRelationship or explicit load starts from nothing for every stored row.
        foreach (var d in (from _d in _dataList select _d))
        {
          //======force reloading distrinct string for subsets (if any some-how happens to be loaded)
          d.DistinctString = null;

          //======clear internally loaded ox pximt properties
          d.UserAppMemberRef = null;


          //======clear internally populated auto-load FK properties
          d.AutoLoadUserAppMemberRef = null;
        }
      }


      /////////////////////////////////////
      public override string NextJoin(string membname, string psetid)
      {
        return null;
      }
  

      ////////////////////////////////////
      public override bool RepoDoesExist(CallContext cntx)
      {
        return true;
      }


      ////////////////////////////////////
      public override MemberCallbackUpdateResult RepoAddOrUpdate(CallContext cntx, MemberCallback entity)
      {
        // The whole add-or-update runs under the lock, including the parent save, the foreign-key
        // check and the list mutation, so two callers cannot both insert the same key.
        lock (SyncRoot)
        {
          return _repoAddOrUpdate(cntx, entity);
        }
      }

      ////////////////////////////////////
      public static void NormalizeDateTime(MemberCallback entity)
      {
        // If Kind is Unspecified, ToUniversalTime treats the value as local time before
        // converting.
        var d = entity.LastActiveDate;
        if (d.Kind != DateTimeKind.Utc)
          d = d.ToUniversalTime();
        //strip tick
        var d1 = d.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        // Formatting to milliseconds and re-parsing drops sub-millisecond ticks, so
        // 10:15:30.1234567 UTC becomes 10:15:30.123. The "+00:00" suffix makes Parse read the text
        // as UTC and return local time, and ToUniversalTime turns it back into a Utc-kind value.
        entity.LastActiveDate = DateTime.Parse(d1 + "+00:00").ToUniversalTime();
      }

      ////////////////////////////////////
      private MemberCallbackUpdateResult _repoAddOrUpdate(CallContext cntx, MemberCallback entity)
      {      //======result object
        // The caller's entity is the UpdatedItem from the start, and OpStatus accumulates flags
        // with |= as each step runs.
        var result = new MemberCallbackUpdateResult { UpdatedItem = entity };

        //======manage FK=ApplicationID+UserID
        if (entity.UserAppMemberRef != null && (entity.UserAppMemberRef.IsEntityChanged || !entity.UserAppMemberRef.IsPersisted))
        {
          // The parent is saved only when it is attached and is new or changed, so that any keys
          // it receives can be copied into this entity before the foreign-key check below.
          var refSetRepo = RDBContext.CreateUserAppMemberRepo();
           var rres_UserAppMemberRef = refSetRepo.RepoAddOrUpdate(cntx, entity.UserAppMemberRef);
           
          // A conflict or a missing UpdatedItem from the parent save ends this save with flag 2048
          // and this entity as ConflictItem, and nothing is written to DataList.
          if (rres_UserAppMemberRef.ConflictItem != null || rres_UserAppMemberRef.UpdatedItem == null)
          {
            //update to the referenced principal entity failed due to critical error
            result.OpStatus |= 2048;
            result.ConflictItem = entity;
            return result;
          }
          else if ((rres_UserAppMemberRef.OpStatus & 4) != 0
                 || (rres_UserAppMemberRef.OpStatus & 32) != 0
                 || (rres_UserAppMemberRef.OpStatus & 2048) != 0
                 || (rres_UserAppMemberRef.OpStatus & 4096) != 0)
          {
            result.OpStatus |= 2048;
            result.RelatedOpStatus = rres_UserAppMemberRef.OpStatus;
            return result;
          }
          else
          {
            //apply auto value assignment
            if (entity.ApplicationID != rres_UserAppMemberRef.UpdatedItem.ApplicationID)
            {
              // Keys are copied from the saved parent whenever they differ, but flag 128 is added
              // only when the parent's status has bit 64 set.
              entity.ApplicationID = rres_UserAppMemberRef.UpdatedItem.ApplicationID;
              if ((rres_UserAppMemberRef.OpStatus & 64) != 0)
                result.OpStatus |= 128;
            }
            if (entity.UserID != rres_UserAppMemberRef.UpdatedItem.UserID)
            {
              entity.UserID = rres_UserAppMemberRef.UpdatedItem.UserID;
              if ((rres_UserAppMemberRef.OpStatus & 64) != 0)
                result.OpStatus |= 128;
            }            
          }
        }

        //======manage foreign key
        if ((from d in UserAppMemberRepo.DataList where d.ApplicationID == entity.ApplicationID && d.UserID == entity.UserID select d).SingleOrDefault() == null)
        {
          if (cntx.IgnoreInvalideItems)
          {
            result.OpStatus |= 32;
            return result;
          }
          else
            throw new Exception("Foreign key invalid!");
        }

        //normalize value - call validator
        NormalizeDateTime(entity);
        // Values are normalized before the existing-row lookup, so both the stored row and the
        // caller's entity carry the UTC millisecond date.
        entity.NormalizeValues();
        
        //======persist
        var entityEx = (from d in DataList where d.ChannelID == entity.ChannelID && d.HubID == entity.HubID && d.ApplicationID == entity.ApplicationID && d.UserID == entity.UserID select d).SingleOrDefault();
        if (entityEx == null)
        {
          //======make sure that auto key ids are valid
          if (string.IsNullOrEmpty(entity.ApplicationID))
            entity.ApplicationID = System.Guid.NewGuid().ToString();
          if (string.IsNullOrEmpty(entity.UserID))
            entity.UserID = System.Guid.NewGuid().ToString();

          
          // The list receives the result of ShallowCopy rather than the caller's object, and the
          // loader, the persisted flag and the event below all apply to that stored item.
          entityEx = entity.ShallowCopy();
          DataList.Add(entityEx);
          
          var e_ApplicationID = entityEx.ApplicationID;
          var e_UserID = entityEx.UserID;
          entityEx.AutoLoadUserAppMemberRef = () => (from d in UserAppMemberRepo.DataList where d.ApplicationID == e_ApplicationID && d.UserID == e_UserID select d).SingleOrDefault();


          entityEx.IsPersisted = true;
          entityEx.IsEntityChanged = false;
          entityEx.DistinctString = null;
          // Flag 1 marks an insert. The update event is raised with the caller's entity, not the
          // stored copy.
          result.OpStatus |= 1;
          RDBContext.OnEntityUpdated(EntitySetType.MemberCallback, result.OpStatus, entity);
        }
        else
        {
          // changed is true when any of the four field-modified flags is set.
          var changed = ((entity.IsIsDisconnectedModified || entity.IsLastActiveDateModified || entity.IsConnectionIDModified) || entity.IsSupervisorModeModified);

          //======don't allow overwriting an existing entity with a different one
          if (entity.IsPersisted || cntx.OverrideExisting || !changed)
          {
            //======locate the index pointer
            var indx = 0;
            for (; indx < DataList.Count; indx++)
            {
              if (DataList[indx].ChannelID == entity.ChannelID && DataList[indx].HubID == entity.HubID && DataList[indx].ApplicationID == entity.ApplicationID && DataList[indx].UserID == entity.UserID)
              {
                //======assign unchangable properties
                if (entity.ChannelID != entityEx.ChannelID)
                {
                  entity.ChannelID = entityEx.ChannelID;
                  result.OpStatus |= 8;
                }
                if (entity.HubID != entityEx.HubID)
                {
                  entity.HubID = entityEx.HubID;
                  result.OpStatus |= 8;
                }

                //======merge incoming item with the one in store
                if (changed)
                {
                  // MergeChanges combines the incoming entity with the stored row. The stored
                  // row's modified flags are then cleared, flag 2 is set and the update event is
                  // raised.
                  MemberCallback.MergeChanges(entity, entityEx);
    
                  entityEx.IsIsDisconnectedModified = false;
                  entityEx.IsLastActiveDateModified = false;
                  entityEx.IsConnectionIDModified = false;
                  entityEx.IsSupervisorModeModified = false;
                  result.OpStatus |= 2;
                  RDBContext.OnEntityUpdated(EntitySetType.MemberCallback, result.OpStatus, entity);
                }
                else
                {
                  // With nothing changed, flag 1024 is set unless flag 8 was set above.
                  if ((result.OpStatus & 8) == 0)
                    result.OpStatus |= 1024;
                }
                break;
              }
            }
          }
          else //!overwrite
          {
            // A rejected overwrite either sets flag 4 and falls through, or throws.
            if (cntx.IgnoreInvalideItems)
              result.OpStatus |= 4;
            else
              throw new System.Exception("Overwriting existing entity is not allowed");
          }
        }

        //post-persist actions
        entity.IsPersisted = true;
        // These resets run after the insert, the update and the ignored-rejection paths alike, so
        // the caller's entity always comes back marked persisted and unchanged.
        entity.IsEntityChanged = false;
        entity.DistinctString = null;
        entity.IsIsDisconnectedModified = false;
        entity.IsLastActiveDateModified = false;
        entity.IsConnectionIDModified = false;
        entity.IsSupervisorModeModified = false;
        return result;
      }

      /////////////////////////////////////
      public override void RepoRemove(CallContext cntx, MemberCallback entity)
      {
        lock (SyncRoot)
        {
          _repoRemove(cntx, entity);
        }
      }

      /////////////////////////////////////
      private void _repoRemove(CallContext cntx, MemberCallback entity)
      {
        //======locate the index pointer
        var indx = -1;
        // The row is found by a linear search on the four key fields, and a key that is not stored
        // is ignored without an error or an event.
        for (var i = 0; i < DataList.Count; i++)
        {
          if (DataList[i].ChannelID == entity.ChannelID && DataList[i].HubID == entity.HubID && DataList[i].ApplicationID == entity.ApplicationID && DataList[i].UserID == entity.UserID)
          {
            indx = i;
            break;
          }
        }

        if (indx == -1)
          return;

        
        // The stored row's loader is cleared before removal. The event carries flag 256 and the
        // caller's entity.
        DataList[indx].AutoLoadUserAppMemberRef = null;
        DataList.RemoveAt(indx);
        RDBContext.OnEntityUpdated(EntitySetType.MemberCallback, 256, entity);
      }


      /////////////////////////////////////
      public override MemberCallback RepoLookupByKey(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID)
      {
        lock (SyncRoot)
        {
          // Returns a shallow copy of the stored row, or null when the key is absent.
          // SingleOrDefault throws if the key appears twice.
          return (from d in DataList where d.ChannelID == _ChannelID && d.HubID == _HubID && d.ApplicationID == _ApplicationID && d.UserID == _UserID select d).Select(d => d.ShallowCopy()).SingleOrDefault();
        }
      }

      /////////////////////////////////////
      public override MemberCallback RepoLoadEntityGraphRecurs(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
      {
        // A key that is not found gives null, and RepoLoadDependOnsRecurs returns at once on null,
        // so null passes straight back to the caller.
        var result = RepoLookupByKey(cntx, _ChannelID, _HubID, _ApplicationID, _UserID);
        this.RepoLoadDependOnsRecurs(cntx, result, excludedSets, futherDrillSets);
        this.RepoLoadDependentsRecurs(cntx, result, excludedSets, futherDrillSets);
        return result;
      }

      /////////////////////////////////////
      public override List<MemberCallback> RepoLookupByNature(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID)
      {
        lock (SyncRoot)
        {
          // Same four-key match as RepoLookupByKey, but every match is returned as a list of
          // shallow copies instead of at most one.
          return (from d in DataList where d.ChannelID == _ChannelID && d.HubID == _HubID && d.ApplicationID == _ApplicationID && d.UserID == _UserID select d).Select(d => d.ShallowCopy()).ToList<MemberCallback>();
        }
      }

      /////////////////////////////////////
      public override UserAppMember LoadUpperUserAppMemberRef(CallContext cntx, MemberCallback entity)
      {
        lock (SyncRoot)
        {
          // Reads the parent from UserAppMemberRepo.DataList under this repository's lock and
          // returns a shallow copy, or null.
          return (from d in UserAppMemberRepo.DataList where d.ApplicationID == entity.ApplicationID && d.UserID == entity.UserID select d).Select(d => d.ShallowCopy()).SingleOrDefault();
        }
      }

      /////////////////////////////////////
      public void RepoLoadDependOnsRecurs(CallContext cntx, MemberCallback entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
      {
        // Nothing is loaded for a null entity. The parent is loaded only when UserAppMember is not
        // in excludedSets.
        if (entity == null)
          return;
        
        //======fetch UserAppMemberRef
        if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserAppMember))
        {
          //======fetch foreign key in
          var mainRepo = new UserAppMemberRepo();
          // An already attached parent is kept. Only a missing one is fetched by key.
          if (entity.UserAppMemberRef == null)
            entity.UserAppMemberRef = LoadUpperUserAppMemberRef(cntx, entity);
            
          //force loading comment
          if (!entity.UserAppMemberRef.IsCommentLoaded)
          {
            // The parent's Comment is taken from Item1 of the returned tuple and flagged as
            // loaded, so later calls skip fetching it.
            entity.UserAppMemberRef.Comment = mainRepo.RepoLoadEntityComment(cntx, entity.UserAppMemberRef.ApplicationID, entity.UserAppMemberRef.UserID).Item1;     
            entity.UserAppMemberRef.IsCommentLoaded = true;
          }
          mainRepo.RepoLoadDependOnsRecurs(cntx, entity.UserAppMemberRef, excludedSets, futherDrillSets);

          if (futherDrillSets != null)
          {
            // Drilling down into the parent's dependents happens only when futherDrillSets holds
            // an entry for UserAppMember.
            var currSet = (from d in futherDrillSets where d.SetType == EntitySetType.UserAppMember select d).SingleOrDefault();
            if (currSet != null)
            {
              var nextExcludedSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
              // MemberCallback is added to the exclusions, along with the entry's RelatedSets,
              // before descending, so the parent's dependents walk does not come back into this
              // set.
              nextExcludedSets.Add(EntitySetType.MemberCallback);
              if (currSet.RelatedSets != null && currSet.RelatedSets.Length > 0)
                nextExcludedSets.AddRange(currSet.RelatedSets);
              mainRepo.RepoLoadDependentsRecurs(cntx, entity.UserAppMemberRef, nextExcludedSets.ToArray(), futherDrillSets);
            }
          }         
        }
      }

      /////////////////////////////////////
      public void RepoLoadDependentsRecurs(CallContext cntx, MemberCallback entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
      {
      }

      /**************************************************
        Load entities as IEnumerable
       **************************************************/


      /////////////////////////////////////
      public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
      {
        lock (SyncRoot)
        {
          var queryres = (from d in DataList select d) as IEnumerable<MemberCallback>;
          // Without a token, every stored row is counted.
          if (queryptr == null)
            return queryres.Count();

          var qprovider = queryptr.Provider as QueryProvider;
          // The provider's Source is replaced with the full list on each call, while the lock is
          // held. GenQuery then builds the filtered sequence with no previous item, and an
          // unsupported query throws.
          qprovider.Source = queryres;

          bool isSupported;
          queryres = qprovider.GenQuery(cntx, null, out isSupported);

          if (isSupported)
            return queryres.Count();
          else
            throw new Exception("syntax error");
        }
      }
        
      /////////////////////////////////////
      public override IEnumerable<MemberCallback> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
      {
        // Passing false means the returned list holds the stored objects themselves, while
        // RepoQueryAll passes true and returns shallow copies.
        return _Query(cntx, queryptr, maxcount, false);
      }
      /////////////////////////////////////
      private IEnumerable<MemberCallback> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
      {
        lock (SyncRoot)
        {
          if (queryptr == null)
          {
            // Without a token, all rows are returned in list order, capped by maxcount when it is
            // given.
            var allres = (from d in DataList select shallowCopy ? d.ShallowCopy() : d) as IEnumerable<MemberCallback>;
            
            if (maxcount != null)
              allres = allres.Take((int)maxcount);

            // ToList runs the lazy query while the lock is still held.
            return allres.ToList();
          }

          IEnumerable<MemberCallback> queryres = (from d in DataList select d) as IEnumerable<MemberCallback>;
          var qprovider = queryptr.Provider as QueryProvider;
          qprovider.Source = queryres;

          bool isSupported;
          queryres = qprovider.GenQuery(cntx, null, out isSupported);

          if (isSupported)
          {
            if (maxcount != null)
              queryres = queryres.Take((int)maxcount);

            return queryres.Select(d => shallowCopy ?  d.ShallowCopy() : d).ToList();
          }
          else
            throw new Exception("syntax error");
        }
      }

      /////////////////////////////////////
      public override IEnumerable<MemberCallback> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
      {
        return _Query(cntx, queryptr, maxcount, true);
      }

      /////////////////////////////////////
      public override long RepoConstraintQueryCount(CallContext cntx, MemberCallbackSetConstraints constraints, SortToken queryptr)
      {
        lock (SyncRoot)
        {
          // A null wrap puts no filter on its field. For example, with ApplicationIDWrap set and
          // UserIDWrap null, every callback of that application is counted.
          var queryres = (from d in DataList where (constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)  select d) as IEnumerable<MemberCallback>;

          if (queryptr == null)
            return queryres.Count();

          var qprovider = queryptr.Provider as QueryProvider;
          qprovider.Source = queryres;

          bool isSupported;
          queryres = qprovider.GenQuery(cntx, null, out isSupported);

          if (isSupported)
            return queryres.Count();
          else
            throw new Exception("syntax error");
        }
      }

      /////////////////////////////////////
      public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, MemberCallbackSetConstraints[] cnstSets, SortToken queryptr)
      {
        lock (SyncRoot)
        {
          var res = new List<ConstraintsPtr>();
          // Each constraint set is counted separately, and only sets with a non-zero count are
          // reported, using their array index. For example, counts 0, 2 and 5 give two pointers
          // with FkeysIndex 1 and 2.
          for (var i = 0; i < cnstSets.Length; i++)
          {
            var constraints = cnstSets[i];
            var queryres = (from d in DataList where (constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true) select d) as IEnumerable<MemberCallback>;

            if (queryptr == null)
            {
              var count = queryres.Count();
              if (count > 0)
                res.Add(new ConstraintsPtr { FkeysIndex = i, ItemCount = count });
            }
            else
            {
              var qprovider = queryptr.Provider as QueryProvider;
              // The same provider is given a new Source for each constraint set, so each GenQuery
              // call sees only that set's rows.
              qprovider.Source = queryres;

              bool isSupported;
              queryres = qprovider.GenQuery(cntx, null, out isSupported);

              if (isSupported)
              {
                var count = queryres.Count();
                if (count > 0)
                  res.Add(new ConstraintsPtr { FkeysIndex = i, ItemCount = count });
              }
              else
                throw new Exception("syntax error");
            }
          }
          return res.ToArray();
        }
      }

      /////////////////////////////////////
      public override IEnumerable<MemberCallback> RepoConstraintQuery(CallContext cntx, MemberCallbackSetConstraints constraints, SortToken queryptr, int? maxcount = null)
      {
        // Like RepoQuery, false returns stored objects, while RepoConstraintQueryAll passes true
        // for shallow copies.
        return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
      }
      /////////////////////////////////////
      private IEnumerable<MemberCallback> _ConstraintQuery(CallContext cntx, MemberCallbackSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
      {   
        lock (SyncRoot)
        {
          if (queryptr == null)
          {
            // The constraint filter is the same one used by the count methods, with copying chosen
            // by shallowCopy inside the projection.
            var queryres = (from d in DataList where (constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true) select shallowCopy ? d.ShallowCopy() : d) as IEnumerable<MemberCallback>;
            
            if (maxcount != null)
              queryres = queryres.Take((int)maxcount);

            return queryres.ToList();
          }
          else
          {
            var queryres = (from d in DataList where (constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) && (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true) select d) as IEnumerable<MemberCallback>;

            var qprovider = queryptr.Provider as QueryProvider;
            qprovider.Source = queryres;
            bool isSupported;
            queryres = qprovider.GenQuery(cntx, null, out isSupported);

            if (isSupported)
            {
              if (maxcount != null)
                queryres = queryres.Take((int)maxcount);

              // The cap is applied before copying, and the query is evaluated under the lock.
              return queryres.Select(d => shallowCopy ? d.ShallowCopy() : d).ToList();
            }
            else
              throw new Exception("syntax error");
          }
        }
      }
      
      /////////////////////////////////////
      public override IEnumerable<MemberCallback> RepoConstraintQueryAll(CallContext cntx, MemberCallbackSetConstraints constraints, SortToken queryptr, int? maxcount = null)
      {
        return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
      }


      /**************************************************
        Load paged entities
       **************************************************/

      /////////////////////////////////////
      public override MemberCallbackPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, MemberCallback prevlast, int? maxblocks = null)
      {
        lock (SyncRoot)
        {
          // queryptr must be non-null here because its Provider is used directly. prevlast is
          // passed on to GenQuery.
          IEnumerable<MemberCallback> queryres = (from d in DataList select d) as IEnumerable<MemberCallback>;
          var qprovider = queryptr.Provider as QueryProvider;
          qprovider.Source = queryres;

          bool isSupported;
          queryres = qprovider.GenQuery(cntx, prevlast, out isSupported);
          
          if (!isSupported)
           throw new Exception("syntax error");

          var allCount = queryres.Count();
          int totalBlocks;
          int extra;
          bool hasLastBlock;
          if (maxblocks != null)
          {
            // Example: 23 rows with pagesize 10. Without maxblocks, extra is 3 and there are 3
            // blocks of 10, 10 and 3 rows. With maxblocks 2, 23 > 20, so there are 2 full blocks
            // and hasLastBlock is false. A pagesize of 0 throws DivideByZeroException.
            if (allCount > (int)maxblocks * pagesize)
            {
              totalBlocks = (int)maxblocks;
              extra = 0;
              hasLastBlock = false;
            }
            else
            {
              extra = allCount % pagesize;
              totalBlocks = extra != 0 ? allCount / pagesize + 1 : allCount / pagesize;
              hasLastBlock = true;
            }
          }
          else
          {
            extra = allCount % pagesize;
            totalBlocks = extra != 0 ? allCount / pagesize + 1 : allCount / pagesize;
            hasLastBlock = true;
          }
 
          // TotalPages ignores maxblocks, so the 23-row example reports 3 pages even when only 2
          // blocks are built.
          var result = new MemberCallbackPageBlock { TotalEntities = allCount, TotalPages = allCount % pagesize == 0 ? allCount / pagesize : allCount / pagesize + 1 };

          //======create the result block list
          if (totalBlocks > 0)
          {
            var items = new List<MemberCallback>();
            for (var i = 0; i < totalBlocks; i++)
            {
              // Every page but the last is pagesize long. The last is extra long, or a full page
              // when extra is 0.
              var pageLength = (i < totalBlocks - 1) ? pagesize : (extra == 0 ? pagesize : extra);

              // Each page adds two entries to items, a copy of its first row and a copy of its
              // last row. Each is found by re-enumerating queryres with Skip/Take, for example
              // rows 10 and 19 for page 1.
              var first = (i == 0) ? queryres.Take(1).Single() : queryres.Skip(i * pagesize).Take(1).Single();
              items.Add(first.ShallowCopy());
              var last = queryres.Skip(i * pagesize + pageLength - 1).Take(1).Single();
              items.Add(last.ShallowCopy());
            }

            var pages = new List<MemberCallbackPage>();
            // The first/last pairs are read back two at a time, so page Index_ is i / 2.
            for (var i = 0; i < items.Count; i += 2)
            {
              var page = new MemberCallbackPage(0) { Index_ = i / 2, FirstItem = items[i], LastItem = items[i + 1] };
              pages.Add(page);
            }

            result.IsLastBlock = hasLastBlock;
            if (maxblocks != null && !result.IsLastBlock)
              result.IsLastBlock = items.Count < (int)maxblocks;
            // Only a block that reaches the end of the data marks its final page with IsLastPage.
            if (result.IsLastBlock && pages.Count > 0)
              pages[pages.Count - 1].IsLastPage = true;

            result.Pages = pages.ToArray();
            result.BlockCount = pages.Count;
          }
          else
          {
            // An empty result still returns one empty page, with BlockCount 0 and IsLastBlock
            // true.
            result.BlockCount = 0;
            result.IsLastBlock = true;
            result.Pages = new MemberCallbackPage[] { new MemberCallbackPage(0) { } };
          }
          return result;
        }
      }

      /////////////////////////////////////
      public override IEnumerable<MemberCallback> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, MemberCallback prevlast)
      {
        lock (SyncRoot)
        {
          IEnumerable<MemberCallback> queryres = (from d in DataList select d) as IEnumerable<MemberCallback>;
          var qprovider = queryptr.Provider as QueryProvider;
          qprovider.Source = queryres;

          bool isSupported;
          // Paging continues from prevlast as GenQuery interprets it, and an unsupported query
          // throws.
          queryres = qprovider.GenQuery(cntx, prevlast, out isSupported);

          if (!isSupported)
            throw new Exception("syntax error");

          // At most pagesize rows are taken. The list is built under the lock and the rows are
          // shallow-copied as the caller enumerates the returned sequence.
          var set = queryres.Count() > pagesize ? (from d in queryres select d).Take(pagesize).ToList<MemberCallback>() : queryres.ToList<MemberCallback>();
          return from d in set select d.ShallowCopy();
        }
      }
    }
}
