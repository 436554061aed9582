/*
 * Keeps MemberNotification records in one static in-memory list and implements the
 * MemberNotificationRepoBase operations over it: add-or-update, remove, key lookups, filtered and
 * constrained queries, counts and paging. Most public methods take the static SyncRoot lock and
 * hand the work to a private helper, and many reads return ShallowCopy results rather than the
 * stored items. A save first stores any changed or unpersisted Application_,
 * MemberNotificationType and User parent through repositories created by RDBContext. It then
 * checks the three foreign keys against those repositories' static lists, stores the item, and
 * saves its pending NotificationTaskSchedule children. Each stored item gets relationship loaders,
 * which are lambdas over the other repositories' lists; InitRelationship or an insert sets them,
 * and ResetRelationship or a removal clears them.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Web.Security;

using System.Collections.Generic;
using System.Collections;

using GarreLix.RDB.Data;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	/// <summary>
	/// Every instance works on the same static list and lock, so creating several repositories does
	/// not give separate stores.
	/// </summary>
	public class MemberNotificationRepo : MemberNotificationRepoBase
	{
		/// <summary>
		/// Backing field that stays null until DataList is first read; InitRelationship and
		/// ResetRelationship read the field directly to tell that no data has been loaded.
		/// </summary>
		internal static List<MemberNotification> _dataList = null;
		/// <summary>
		/// Static lock shared by all instances. C# lock is re-entrant for the thread holding it, so
		/// a locked method can call another locked method of this class without blocking itself.
		/// </summary>
		static object SyncRoot = new object();
		/// <summary>
		/// Creates an empty list on first access, so callers never get null; items added here are
		/// the ones every lookup, query and page method reads.
		/// </summary>
		internal static List<MemberNotification> DataList
		{
			get
			{
				return MemberNotificationRepo._dataList ?? 
					(MemberNotificationRepo._dataList = new List<MemberNotification>());
			}
		}
		
		/// <summary>
		/// Runs over the already loaded items and gives each one lazy loaders for its three parents
		/// and a deferred query for its schedules; it does nothing when no data was loaded.
		/// </summary>
		internal static void InitRelationship()
		{
			if(_dataList == null)
				return;
			// Each key is copied into a local before its lambda is built, so the loader searches
			// by the key value present now; a later change to ApplicationID, TypeID or UserID is
			// not seen until this runs again.
			foreach(var e in _dataList.Select(d=>d))
			{
				/*
				 * init many-to-one (the pointed to entity's one-to-many collection property)
				*/
				string __ApplicationID = e.ApplicationID;
				
				e.AutoLoadApplication_Ref = 
				()=>
				{
					// SingleOrDefault yields null when no parent has the ID and throws
					// InvalidOperationException if two do, so parent IDs must be unique in the
					// parent lists.
					return 
						Application_Repo.DataList.Where(d=>d.ID == __ApplicationID).SingleOrDefault();
				};	
				
				int __TypeID = e.TypeID;
				
				e.AutoLoadMemberNotificationTypeRef = 
				()=>
				{
					return 
						MemberNotificationTypeRepo.DataList.Where(d=>d.ID == __TypeID).SingleOrDefault();
				};	
				
				string __UserID = e.UserID;
				
				e.AutoLoadUserRef = 
				()=>
				{
					return 
						UserRepo.DataList.Where(d=>d.ID == __UserID).SingleOrDefault();
				};	
				
				/*
				 * init one-to-many strong side (the owned entity's pointer being set to entity)
				*/
				string __ID = e.ID;
				
				// Where is deferred, so this enumeration re-reads the schedule list on each use
				// and also sees schedules added after initialization.
				e.NotificationTaskScheduleEnum = 
					NotificationTaskScheduleRepo.DataList.Where(d=>d.NotificationID == __ID);
				e.DistinctString = null;
			}
		}
		
		/// <summary>
		/// Drops the cached parent objects and their loaders on every stored item, so no parent can
		/// be reached through them until InitRelationship or an insert sets them again; the
		/// schedule enumeration is left in place.
		/// </summary>
		internal static void ResetRelationship()
		{
			if(_dataList == null)
				return;
			foreach(var d in _dataList.Select(d=>d))
			{
				d.DistinctString = null;
				d.Application_Ref = null;
				d.AutoLoadApplication_Ref = null;
				d.DistinctString = null;
				d.MemberNotificationTypeRef = null;
				d.AutoLoadMemberNotificationTypeRef = null;
				d.DistinctString = null;
				d.UserRef = null;
				d.AutoLoadUserRef = null;
			}
		}
		
		/// <summary>
		/// Returns null for any member name and property set id.
		/// </summary>
		public override string NextJoin(string membname, string psetid)
		{
			return null;
		}
		   
		/// <summary>
		/// The store is an in-memory list, so it reports that it exists unconditionally.
		/// </summary>
		public override bool RepoDoesExist(CallContext cntx)
		{
            return true;
		}
        
		public override MemberNotificationUpdateResult RepoAddOrUpdate(CallContext cntx, 
			MemberNotification entity)
		{
			// Serializes all saves on the shared lock; the parent and child repository saves made
			// from _repoAddOrUpdate run while it is held.
			lock(SyncRoot)
			{
				return this._repoAddOrUpdate(cntx, entity);
			}
		}        
		
		/// <summary>
		/// Rewrites CreatedDate and, when it is set, ProcessedDate as UTC values truncated to whole
		/// milliseconds, so stored dates share one form.
		/// </summary>
		public static void NormalizeDateTime(MemberNotification entity)
		{
            DateTime dt;
            string s;
            
            dt = entity.CreatedDate;
            // A value whose Kind is Local or Unspecified is converted by ToUniversalTime, which
            // treats Unspecified as local time.
            if(dt.Kind != DateTimeKind.Utc)
                dt = dt.ToUniversalTime();
            // Formatting with .fff drops ticks below a millisecond: a time of day ending in
            // 12.3456789 seconds becomes 12.345.
            s = dt.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
            // Parse reads the +00:00 suffix as UTC and returns local time, so the final
            // ToUniversalTime turns it back into the same instant with Kind Utc.
            entity.CreatedDate = DateTime.Parse(s + "+00:00").ToUniversalTime();
            
            // A null ProcessedDate stays null; only a present value is normalized.
            if(entity.ProcessedDate != null) 
            {
                dt = entity.ProcessedDate.Value;
                if(dt.Kind != DateTimeKind.Utc)
                    dt = dt.ToUniversalTime();
                s = dt.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                entity.ProcessedDate = DateTime.Parse(s + "+00:00").ToUniversalTime();
            }
		}
		
		/// <summary>
		/// Order matters here. Parents are saved before the foreign-key checks, so a newly inserted
		/// parent is already in its list when its ID is looked up. The item is stored before its
		/// schedules, so they can take its possibly newly generated ID. Each failure returns early
		/// with flags in OpStatus or throws, and the later steps are then not run.
		/// </summary>
		private MemberNotificationUpdateResult _repoAddOrUpdate(CallContext cntx, 
			MemberNotification entity)
		{
			MemberNotificationUpdateResult updtret;
			
			MemberNotification e;
			// UpdatedItem is the caller's entity from the start, so its key and flag changes below
			// are visible to the caller.
			updtret = new MemberNotificationUpdateResult(){UpdatedItem = entity};
			
			/* validate foreign key constraints and key values */
			if(entity.Application_Ref != null) 
			if( entity.Application_Ref.IsEntityChanged
				||!entity.Application_Ref.IsPersisted)
			{
				// Only a parent that is set and is either changed or not yet persisted gets saved
				// here; an unchanged persisted parent is left alone and is only checked through
				// ApplicationID further down.
				Application_UpdateResult Application_Ref_updt;
				Application_RepoBase Application_repo;
				
				Application_repo = this.RDBContext.CreateApplication_Repo();
				Application_Ref_updt = Application_repo.RepoAddOrUpdate(cntx, entity.Application_Ref);
                    
				// A conflict or a missing result marks this save as bad data and returns before
				// anything of this entity is stored.
				if(Application_Ref_updt.ConflictItem != null || Application_Ref_updt.UpdatedItem == null) // bad data
				{
					updtret.OpStatus |= RepoUpdateResultOpStatus.HadBadData;
					updtret.ConflictItem = entity; // best chance to see what is wrong
					return updtret;                        
				}
				// Any error flag on the parent result stops the save; RelatedOpStatus keeps the
				// parent's own flags, so the caller can see which failure occurred.
				if( (Application_Ref_updt.OpStatus & RepoUpdateResultOpStatus.HadDataCorruption) != 0 ||
					(Application_Ref_updt.OpStatus & RepoUpdateResultOpStatus.HadException) != 0 ||
					(Application_Ref_updt.OpStatus & RepoUpdateResultOpStatus.HadBadData) != 0 ||
					(Application_Ref_updt.OpStatus & RepoUpdateResultOpStatus.HadUncheckableData) != 0)
				{
					updtret.OpStatus |= RepoUpdateResultOpStatus.HadBadData;
					updtret.RelatedOpStatus = Application_Ref_updt.OpStatus;
					return updtret; // some errors related to saving the foreign item
				}
				// The parent's saved ID replaces the local foreign key. ParentUpdated is added
				// only when that parent was newly inserted, not when it merely existed under
				// another ID.
				if(entity.ApplicationID != Application_Ref_updt.UpdatedItem.ID)
				{
					// fkey was null earlier, so we are just setting it
					entity.ApplicationID = Application_Ref_updt.UpdatedItem.ID; // don't know why but we might have made a new copy
					if( (Application_Ref_updt.OpStatus & RepoUpdateResultOpStatus.NewItemInserted) != 0)
                        updtret.OpStatus |= RepoUpdateResultOpStatus.ParentUpdated; // signal the upper layer that the parent entity was updated as well
				}                    
			}
			if(entity.MemberNotificationTypeRef != null) 
			if( entity.MemberNotificationTypeRef.IsEntityChanged
				||!entity.MemberNotificationTypeRef.IsPersisted)
			{
				MemberNotificationTypeUpdateResult MemberNotificationTypeRef_updt;
				MemberNotificationTypeRepoBase MemberNotificationType_repo;
				
				// Same three steps as for Application_Ref: save the type, stop on a conflict or
				// error flags, then copy its ID into TypeID.
				MemberNotificationType_repo = this.RDBContext.CreateMemberNotificationTypeRepo();
				MemberNotificationTypeRef_updt = MemberNotificationType_repo.RepoAddOrUpdate(cntx, 
					entity.MemberNotificationTypeRef);
                    
				if(MemberNotificationTypeRef_updt.ConflictItem != null || MemberNotificationTypeRef_updt.UpdatedItem == null) // bad data
				{
					updtret.OpStatus |= RepoUpdateResultOpStatus.HadBadData;
					updtret.ConflictItem = entity; // best chance to see what is wrong
					return updtret;                        
				}
				if( (MemberNotificationTypeRef_updt.OpStatus & RepoUpdateResultOpStatus.HadDataCorruption) != 0 ||
					(MemberNotificationTypeRef_updt.OpStatus & RepoUpdateResultOpStatus.HadException) != 0 ||
					(MemberNotificationTypeRef_updt.OpStatus & RepoUpdateResultOpStatus.HadBadData) != 0 ||
					(MemberNotificationTypeRef_updt.OpStatus & RepoUpdateResultOpStatus.HadUncheckableData) != 0)
				{
					updtret.OpStatus |= RepoUpdateResultOpStatus.HadBadData;
					updtret.RelatedOpStatus = MemberNotificationTypeRef_updt.OpStatus;
					return updtret; // some errors related to saving the foreign item
				}
				if(entity.TypeID != MemberNotificationTypeRef_updt.UpdatedItem.ID) // don't know why but we might have made a new copy
				{
					// fkey was null earlier, so we are just setting it
					entity.TypeID = MemberNotificationTypeRef_updt.UpdatedItem.ID;
					if( (MemberNotificationTypeRef_updt.OpStatus & RepoUpdateResultOpStatus.NewItemInserted) != 0)
                        updtret.OpStatus |= RepoUpdateResultOpStatus.ParentUpdated; // signal the upper layer that the parent entity was updated as well
				}                    
			}
			if(entity.UserRef != null) 
			if( entity.UserRef.IsEntityChanged
				||!entity.UserRef.IsPersisted)
			{
				UserUpdateResult UserRef_updt;
				UserRepoBase User_repo;
				
				// Same three steps again for the owning User, with the saved ID copied into
				// UserID.
				User_repo = this.RDBContext.CreateUserRepo();
				UserRef_updt = User_repo.RepoAddOrUpdate(cntx, entity.UserRef);
                    
				if(UserRef_updt.ConflictItem != null || UserRef_updt.UpdatedItem == null) // bad data
				{
					updtret.OpStatus |= RepoUpdateResultOpStatus.HadBadData;
					updtret.ConflictItem = entity; // best chance to see what is wrong
					return updtret;                        
				}
				if( (UserRef_updt.OpStatus & RepoUpdateResultOpStatus.HadDataCorruption) != 0 ||
					(UserRef_updt.OpStatus & RepoUpdateResultOpStatus.HadException) != 0 ||
					(UserRef_updt.OpStatus & RepoUpdateResultOpStatus.HadBadData) != 0 ||
					(UserRef_updt.OpStatus & RepoUpdateResultOpStatus.HadUncheckableData) != 0)
				{
					updtret.OpStatus |= RepoUpdateResultOpStatus.HadBadData;
					updtret.RelatedOpStatus = UserRef_updt.OpStatus;
					return updtret; // some errors related to saving the foreign item
				}
				if(entity.UserID != UserRef_updt.UpdatedItem.ID) // don't know why but we might have made a new copy
				{
					// fkey was null earlier, so we are just setting it
					entity.UserID = UserRef_updt.UpdatedItem.ID;
					if( (UserRef_updt.OpStatus & RepoUpdateResultOpStatus.NewItemInserted) != 0)
                        updtret.OpStatus |= RepoUpdateResultOpStatus.ParentUpdated; // signal the upper layer that the parent entity was updated as well
				}                    
			}

			// Every foreign key must resolve in its parent list, whether or not a parent object
			// was attached; with IgnoreInvalideItems set the entity is skipped with HadException,
			// otherwise the save throws.
			if(Application_Repo.DataList.Where(d=>
				d.ID == entity.ApplicationID
				).SingleOrDefault() == null)
			{
				if (cntx.IgnoreInvalideItems == true)
				{
					updtret.OpStatus |= RepoUpdateResultOpStatus.HadException;
					return updtret;
				}                        
				throw new Exception("Foreign key invalid!");
			}
			if(MemberNotificationTypeRepo.DataList.Where(d=>
				d.ID == entity.TypeID
				).SingleOrDefault() == null)
			{
				if (cntx.IgnoreInvalideItems == true)
				{
					updtret.OpStatus |= RepoUpdateResultOpStatus.HadException;
					return updtret;
				}                        
				throw new Exception("Foreign key invalid!");
			}
			if(UserRepo.DataList.Where(d=>
				d.ID == entity.UserID
				).SingleOrDefault() == null)
			{
				if (cntx.IgnoreInvalideItems == true)
				{
					updtret.OpStatus |= RepoUpdateResultOpStatus.HadException;
					return updtret;
				}                        
				throw new Exception("Foreign key invalid!");
			}
			
            // Dates are normalized on the caller's entity before it is copied or merged, so the
            // stored item receives the UTC millisecond form.
            NormalizeDateTime(entity);
            
			entity.NormalizeValues();
			
			e = DataList.Where(d=>
				d.ID == entity.ID
				).SingleOrDefault();
			
			if(e == null) // new item
			{
				// A missing ID gets a new GUID string written on the caller's entity, so the
				// caller learns the assigned key.
				if(String.IsNullOrEmpty(entity.ID))
					entity.ID = Guid.NewGuid().ToString();
				// What ShallowCopy returns is stored, not the caller's instance, so the loaders
				// and flags set below apply to the stored item.
				e = entity.ShallowCopy(false, false);
				DataList.Add(e);
				
				/*
				 * init many-to-one (the pointed to entity's one-to-many collection property)
				*/
				string __ApplicationID = e.ApplicationID;
				
				// Same loader setup as in InitRelationship, with the keys captured at insert time.
				e.AutoLoadApplication_Ref = 
				()=>
				{
					return 
						Application_Repo.DataList.Where(d=>d.ID == __ApplicationID).SingleOrDefault();
				};	
				
				int __TypeID = e.TypeID;
				
				e.AutoLoadMemberNotificationTypeRef = 
				()=>
				{
					return 
						MemberNotificationTypeRepo.DataList.Where(d=>d.ID == __TypeID).SingleOrDefault();
				};	
				
				string __UserID = e.UserID;
				
				e.AutoLoadUserRef = 
				()=>
				{
					return 
						UserRepo.DataList.Where(d=>d.ID == __UserID).SingleOrDefault();
				};	
				
				/*
				 * init one-to-many strong side (the owned entity's pointer being set to entity)
				*/
				string __ID = e.ID;
				
				e.NotificationTaskScheduleEnum = 
					NotificationTaskScheduleRepo.DataList.Where(d=>d.NotificationID == __ID);
				
				// The stored item is marked persisted and unchanged; the caller's entity gets the
				// same marks further down.
				e.IsPersisted = true;
				e.IsEntityChanged = false;
				e.DistinctString = null;
				
				updtret.OpStatus |= RepoUpdateResultOpStatus.NewItemSaved;
				// The event receives the caller's entity, not the stored copy.
				this.RDBContext.OnEntityUpdated(EntitySetType.MemberNotification,
					updtret.OpStatus, 
					entity);
			}
			else
			{
				/*	
				 *  relationship
				 * 
				 * this is a readonly one-to-many collection - owned by the pointed to entit
				 * it is GarreLix.RDB.Data.MembershipPlus.Demo.NotificationTaskSchedule.MemberNotification.
				 * assign later	
				*/		
				/*
				 * one-to-many with strong referenceral
				 * ignore		
				*/				
				
				/* update directly modifiable primitive properties -- directly modifiable properites 
				 * exculdes keys, secondary keys, timestamp keys, and process flags			
				*/
				
				bool patch = 
				entity.IsReadCountModified
				|| entity.IsBoockmarkedModified
				|| entity.IsNoticeDataModified
				|| entity.IsProcessedModified
				|| entity.IsProcessedDateModified;

				// patch is true when any of the five directly modifiable properties was changed.
				// The update proceeds for a persisted entity, with OverrideExisting, or when there
				// is nothing to patch. An unpersisted entity that carries changes and reuses an
				// existing ID, for example a new object with ReadCount modified, goes to the else
				// branch and is rejected.
				if(entity.IsPersisted 
					|| cntx.OverrideExisting == true
					|| !patch)
				{
					// Walks the stored list to the entry with the same ID, which is the same item
					// already found as e.
					List<MemberNotification> lst = MemberNotificationRepo.DataList;
					
					for(int i=0; i < lst.Count; i++)
					{
						if(lst[i].ID == entity.ID)
						{
							/* update relational key fields */
							if(entity.ID != e.ID)
							{
								entity.ID = e.ID;
								updtret.OpStatus |= RepoUpdateResultOpStatus.KeyFieldChanged;
							}
							
							
							if(patch)
							{
								// Message and data fields that the caller never loaded are filled
								// from the stored item before MergeChanges, so both objects carry
								// values for them.
								if(!entity.IsNoticeMsgLoaded) 
								entity.NoticeMsg = e.NoticeMsg;
								if(!entity.IsNoticeDataLoaded) 
								entity.NoticeData = e.NoticeData;
						
								/*
								 * one-to-many with strong referenceral
								 * ignore		
								*/
								
								MemberNotification.MergeChanges(entity, e);
								// The stored item's five modified flags are reset after the merge.
								e.IsReadCountModified = false;
								e.IsBoockmarkedModified = false;
								e.IsNoticeDataModified = false;
								e.IsProcessedModified = false;
								e.IsProcessedDateModified = false;
								
								// The event is raised only when something was patched; an
								// unchanged update reports Identical instead.
								updtret.OpStatus |= RepoUpdateResultOpStatus.ExistingItemSaved;
								this.RDBContext.OnEntityUpdated(EntitySetType.MemberNotification,
									updtret.OpStatus, 
									entity);
							}
							else 
							{
								// Identical is added only when no key change was recorded.
								if((updtret.OpStatus & RepoUpdateResultOpStatus.KeyFieldChanged)  == 0)
									updtret.OpStatus |= RepoUpdateResultOpStatus.Identical;    
							}
							break;
						}
					} // end for
                }
                else
                {
                    // For a rejected overwrite, IgnoreInvalideItems flags the entity
                    // HadDataCorruption and lets processing continue; otherwise the save throws.
                    if (cntx.IgnoreInvalideItems == true)
                        updtret.OpStatus |= RepoUpdateResultOpStatus.HadDataCorruption;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
			}
			
			if(true)
			{
				// Every path that did not return or throw reaches this block, so the caller's
				// entity ends up marked persisted with no modified flags set.
				entity.IsPersisted = true;
				entity.IsEntityChanged = false;
				entity.DistinctString = null;
				entity.IsReadCountModified = false;
				entity.IsBoockmarkedModified = false;
				entity.IsNoticeDataModified = false;
				entity.IsProcessedModified = false;
				entity.IsProcessedDateModified = false;
			}
			
			// Pending child schedules are saved one by one through a schedule repository from
			// RDBContext, and each is first pointed at this entity's ID.
			if(entity.ChangedNotificationTaskSchedules != null)
			{
				int count;
				List<NotificationTaskSchedule> remains;
				
				count = 0;
				remains = new List<NotificationTaskSchedule>(entity.ChangedNotificationTaskSchedules);
				
				var scheduleRepo = 	this.RDBContext.CreateNotificationTaskScheduleRepo();
				                
				                // count indexes the next unsaved item in remains: a success
				                // removes that item in place, and a failure leaves it and moves
				                // past it. With three schedules where only the second fails, i=0
				                // removes the first, i=1 keeps the second and sets count to 1, and
				                // i=2 removes the third, so only the second is left.
				                for(int i = 0; i < entity.ChangedNotificationTaskSchedules.Length; i++)
				                {
							var schedule = remains[count];
							
							// Set before saving, so a schedule attached to a just-inserted
							// notification gets the generated ID.
							schedule.NotificationID = entity.ID;				
							
							NotificationTaskScheduleUpdateResult 
							upd_2 = scheduleRepo.RepoAddOrUpdate(cntx, schedule);
				
							if(upd_2.ConflictItem != null || upd_2.UpdatedItem == null)
							{ // conflict or failed, we just move on to the next item
								count++;
								
							}
							else 
							{ // we successfully updated/added the item, so remove the item
								remains.RemoveAt(count);
							}
						}                

				// The leftover list is assigned, and cleared only when every schedule
				// was saved, so ChangedNotificationTaskSchedules keeps the unsaved ones.
				entity.ChangedNotificationTaskSchedules = remains.ToArray();
				if(remains.Count == 0)
					entity.ChangedNotificationTaskSchedules = null;
			}
			// updtret carries the accumulated flags; failures among the child schedules do not
			// change them.
			return updtret;
		}
		
		public override void RepoRemove(CallContext cntx, MemberNotification entity)
		{
			// Removal runs under the same lock as saves and queries.
			lock(SyncRoot)
			{
				_repoRemove(cntx, entity);
			}
		}     
		
		private void _repoRemove(CallContext cntx, MemberNotification entity)
		{
			NotificationTaskScheduleRepoBase scheduleRepo;
				
			// Children are removed before the notification itself; ToArray fixes which schedules
			// are removed before any removal call runs.
			NotificationTaskSchedule[] _NotificationTaskScheduleEnum = 
				NotificationTaskScheduleRepo.DataList.Where(d=>d.NotificationID == entity.ID).ToArray();
			
			scheduleRepo = this.RDBContext.CreateNotificationTaskScheduleRepo();
			
			foreach(var item in _NotificationTaskScheduleEnum)
				scheduleRepo.RepoRemove(cntx, item);
				
			/* actual deletion */
			int ind = -1;
			// Locates the first stored item with the entity's ID; ind stays -1 when there is none.
			for(int i=0; i< DataList.Count;i++)
			{
				if(DataList[i].ID == entity.ID)
				{
					ind = i;
					break;
				}
			}
			if(ind != -1)
			{
				// Loaders and the schedule query are cleared before the item leaves the list, and
				// the removal event is raised only when an item was actually found.
				DataList[ind].AutoLoadApplication_Ref = null;
				DataList[ind].AutoLoadMemberNotificationTypeRef = null;
				DataList[ind].AutoLoadUserRef = null;
				DataList[ind].NotificationTaskScheduleEnum = null;
				DataList.RemoveAt(ind);
				this.RDBContext.OnEntityUpdated(EntitySetType.MemberNotification, 
					RepoUpdateResultOpStatus.ExistingItemRemoved, 
					entity);
			}
		}
		
		/// <summary>
		/// Returns a ShallowCopy of the stored item, or null when the ID is unknown; a duplicate ID
		/// would make SingleOrDefault throw.
		/// </summary>
		public override MemberNotification RepoLookupByKey(CallContext cntx, string _ID)
		{
			MemberNotification entity;
			lock(SyncRoot)
			{
				entity = DataList.Where(
					d=>d.ID == _ID
					).Select(d=>d.ShallowCopy(false, false)).SingleOrDefault();
			}
			return entity;
		} 
		
		public override MemberNotification RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, 
			EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			MemberNotification entity;
			Tuple<string,bool> loadres;
			
			// Gets a copy of the item, fills its two text fields through their load methods and
			// marks them loaded, then walks its parents and then its children. The entity is used
			// right after the lookup, so _ID must match a stored item.
			entity = this.RepoLookupByKey(cntx, _ID);
			
			loadres = this.RepoLoadEntityNoticeMsg(cntx, _ID);
			entity.NoticeMsg = loadres.Item1;
			entity.IsNoticeMsgLoaded = true;
			
			loadres = this.RepoLoadEntityNoticeData(cntx, _ID);
			entity.NoticeData = loadres.Item1;
			entity.IsNoticeDataLoaded = true;
			
			
			/* load depend-ons */
									
			this.RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);

			/* load depent entitys */
			
			this.RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);

			return entity;		
		}
		
		/// <summary>
		/// Matches by ID like RepoLookupByKey, but returns a list of copies that is empty when
		/// nothing matches and does not throw on duplicates.
		/// </summary>
		public override List<MemberNotification> RepoLookupByNature(CallContext cntx, string _ID)
		{
			List<MemberNotification> lst;
			lock(SyncRoot)
			{
				lst = DataList.Where(
					d=>d.ID == _ID
					).Select(d=>d.ShallowCopy(false, false)).ToList();
			}
			return lst;
		} 
		
					/// <summary>
					/// Item2 tells whether the item exists, so a null Item1 paired with true means
					/// the stored message itself is null.
					/// </summary>
					public override Tuple<string,bool> RepoLoadEntityNoticeMsg(CallContext cntx, string _ID)
				{
					MemberNotification entity;
					
					lock(SyncRoot)
					{
					entity = DataList.Where(d=>
					d.ID == _ID
					).SingleOrDefault();
					}
					if(entity == null)
					return new Tuple<string,bool>(null, false);					
					return new Tuple<string,bool>(entity.NoticeMsg, true);
				}	
			/// <summary>
			/// Same contract as RepoLoadEntityNoticeMsg, read from the stored item's NoticeData.
			/// </summary>
			public override Tuple<string,bool> RepoLoadEntityNoticeData(CallContext cntx, string _ID)
				{
					MemberNotification entity;
					
					lock(SyncRoot)
					{
					entity = DataList.Where(d=>
					d.ID == _ID
					).SingleOrDefault();
					}
					if(entity == null)
					return new Tuple<string,bool>(null, false);					
					return new Tuple<string,bool>(entity.NoticeData, true);
				}	
		
		
			
			/// <summary>
			/// Writes straight into the stored item under the lock; an unknown ID does nothing, and
			/// no update event is raised.
			/// </summary>
			public override void RepoUpdateEntityNoticeData(CallContext cntx, string _ID, string data)
			{
				MemberNotification entity;
				
				lock(SyncRoot)
				{
				entity = DataList.Where(d=>
					d.ID == _ID
					).SingleOrDefault();
				if(entity != null)
				{
				entity.NoticeData = data;
				}
				}
			}	
		
		/// <summary>
		/// Each LoadUpper method returns a copy of the parent matched by the entity's foreign key,
		/// or null when the key matches none.
		/// </summary>
		public override Application_ LoadUpperApplication_Ref(CallContext cntx, MemberNotification entity)
		{
			Application_ parent_entity;
			lock(SyncRoot)
			{
				parent_entity = Application_Repo.DataList.Where(d=>d.ID == entity.ApplicationID).
					Select(d=>d.ShallowCopy(false, false)).SingleOrDefault();
			}
			return parent_entity;
		}

		public override MemberNotificationType LoadUpperMemberNotificationTypeRef(CallContext cntx, 
			MemberNotification entity)
		{
			MemberNotificationType parent_entity;
			lock(SyncRoot)
			{
				parent_entity = MemberNotificationTypeRepo.DataList.Where(d=>d.ID == entity.TypeID).
					Select(d=>d.ShallowCopy(false, false)).SingleOrDefault();
			}
			return parent_entity;
		}

		public override User LoadUpperUserRef(CallContext cntx, MemberNotification entity)
		{
			User parent_entity;
			lock(SyncRoot)
			{
				parent_entity = UserRepo.DataList.Where(d=>d.ID == entity.UserID).
					Select(d=>d.ShallowCopy(false, false)).SingleOrDefault();
			}
			return parent_entity;
		}
		
		/// <summary>
		/// For each parent set not listed in excludedSets, fills the parent reference if it is
		/// missing and recurses into that parent's own parents with the same exclusions. A null
		/// entity ends the walk.
		/// </summary>
		public void RepoLoadDependOnsRecurs(CallContext cntx, MemberNotification entity, 
			EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			if (entity == null)
				return;
			if (excludedSets == null || !excludedSets.Contains(EntitySetType.Application_))
			{
				Application_Repo applicationRepo;
				EntitySetRelation rel_1;
				
				applicationRepo = new Application_Repo();
				
				// An already attached parent is kept, so the walk reuses objects set by the caller
				// or by an earlier pass.
				if (entity.Application_Ref == null) 
					entity.Application_Ref = this.LoadUpperApplication_Ref(cntx, entity);
				
				applicationRepo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, 
					excludedSets, futherDrillSets);

				// A futherDrillSets entry for the parent's set also loads that parent's
				// dependents. MemberNotification and any RelatedSets of the entry are added to the
				// exclusions for that call, so the walk does not come back down into
				// notifications. SingleOrDefault throws if a set type appears twice in
				// futherDrillSets.
				if(futherDrillSets != null)
				{
					rel_1 = futherDrillSets.Where(d=>d.SetType == EntitySetType.Application_).SingleOrDefault();
					if(rel_1 != null)
					{
						List<EntitySetType> sets;
						// The exclusions are copied into a new list, so the caller's array is not
						// changed.
						sets = excludedSets != null?  
							new List<EntitySetType>(excludedSets):
							new List<EntitySetType>();
						sets.Add(EntitySetType.MemberNotification);
						if(rel_1.RelatedSets != null && rel_1.RelatedSets.Length > 0)
							sets.AddRange(rel_1.RelatedSets);
						applicationRepo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, 
							sets.ToArray(), futherDrillSets);					 
					}
				}
			}
			if (excludedSets == null || !excludedSets.Contains(EntitySetType.MemberNotificationType))
			{
				MemberNotificationTypeRepo notificationTypeRepo;
				EntitySetRelation rel_2;
				
				notificationTypeRepo = new MemberNotificationTypeRepo();
				
				// Same pattern for the notification type parent.
				if (entity.MemberNotificationTypeRef == null) 
					entity.MemberNotificationTypeRef = this.LoadUpperMemberNotificationTypeRef(cntx, entity);
				
				notificationTypeRepo.RepoLoadDependOnsRecurs(cntx, entity.MemberNotificationTypeRef, 
					excludedSets, futherDrillSets);

				if(futherDrillSets != null)
				{
					rel_2 = futherDrillSets.Where(d=>d.SetType == EntitySetType.MemberNotificationType).SingleOrDefault();
					if(rel_2 != null)
					{
						List<EntitySetType> sets;
						sets = excludedSets != null?  
							new List<EntitySetType>(excludedSets):
							new List<EntitySetType>();
						sets.Add(EntitySetType.MemberNotification);
						if(rel_2.RelatedSets != null && rel_2.RelatedSets.Length > 0)
							sets.AddRange(rel_2.RelatedSets);
						notificationTypeRepo.RepoLoadDependentsRecurs(cntx, entity.MemberNotificationTypeRef, 
							sets.ToArray(), futherDrillSets);					 
					}
				}
			}
			if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
			{
				UserRepo userRepo;
				EntitySetRelation rel_3;
				
				userRepo = new UserRepo();
				
				// Same pattern for the owning user.
				if (entity.UserRef == null) 
					entity.UserRef = this.LoadUpperUserRef(cntx, entity);
				
				userRepo.RepoLoadDependOnsRecurs(cntx, entity.UserRef, 
					excludedSets, futherDrillSets);

				if(futherDrillSets != null)
				{
					rel_3 = futherDrillSets.Where(d=>d.SetType == EntitySetType.User).SingleOrDefault();
					if(rel_3 != null)
					{
						List<EntitySetType> sets;
						sets = excludedSets != null?  
							new List<EntitySetType>(excludedSets):
							new List<EntitySetType>();
						sets.Add(EntitySetType.MemberNotification);
						if(rel_3.RelatedSets != null && rel_3.RelatedSets.Length > 0)
							sets.AddRange(rel_3.RelatedSets);
						userRepo.RepoLoadDependentsRecurs(cntx, entity.UserRef, 
							sets.ToArray(), futherDrillSets);					 
					}
				}
			}
		}

		/// <summary>
		/// Returns the stored schedules themselves, with shallowCopy false;
		/// RepoQueryAllLowerNotificationTaskSchedules returns copies instead.
		/// </summary>
		public override IEnumerable<NotificationTaskSchedule> RepoQueryLowerNotificationTaskSchedules(CallContext cntx, 
			MemberNotification entity, SortToken queryptr)
		{
			return this._QueryLowerNotificationTaskSchedules(cntx, entity, queryptr, false);
		}
				
		/// <summary>
		/// Without a query token, every schedule whose NotificationID equals the entity's ID is
		/// returned; with a token, the token's provider filters that set.
		/// </summary>
		private IEnumerable<NotificationTaskSchedule> _QueryLowerNotificationTaskSchedules(CallContext cntx, 
			MemberNotification entity, SortToken queryptr, bool shallowCopy)
		{
			IEnumerable<NotificationTaskSchedule> _NotificationTaskScheduleEnum;
			
			lock(SyncRoot)
			{
				// The returned list is read while the lock is held.
				if(queryptr == null)
				{
					return 
					NotificationTaskScheduleRepo.DataList.Where(d=>d.NotificationID == entity.ID).
					Select(d=>shallowCopy? d.ShallowCopy(false, false): d).ToList();				
				}
				_NotificationTaskScheduleEnum = NotificationTaskScheduleRepo.DataList.Where(d=>d.NotificationID == entity.ID);
				
				NotificationTaskScheduleRepoBase.QueryProvider provider = queryptr.Provider as NotificationTaskScheduleRepoBase.QueryProvider;
				
				// The provider is given the child set as its source and GenQuery builds the
				// filtered sequence; a parsed value of false ends in an exception.
				provider.Source = _NotificationTaskScheduleEnum;
				bool parsed; // useful for debugging
				
				_NotificationTaskScheduleEnum = provider.GenQuery(cntx, null, out parsed);
				if(parsed)
				{
					return 
					_NotificationTaskScheduleEnum.Select(d=>shallowCopy? d.ShallowCopy(false, false): d).ToList();				
				}
				else
					throw new Exception("syntax error");
			}
		}
		
		public override IEnumerable<NotificationTaskSchedule> RepoQueryAllLowerNotificationTaskSchedules(CallContext cntx, 
			MemberNotification entity, SortToken queryptr)
		{
			return this._QueryLowerNotificationTaskSchedules(cntx, entity, queryptr, true);
		}       

		/// <summary>
		/// Loads this notification's schedules as copies, then loads each schedule's parents and
		/// its own dependents. The parent walk excludes MemberNotification, so it does not climb
		/// back to this notification; the dependent walk uses the caller's exclusions.
		/// </summary>
		public void RepoLoadDependentsRecurs(CallContext cntx, MemberNotification entity, 
			EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.NotificationTaskSchedule))
			{
				NotificationTaskSchedule[] _NotificationTaskScheduleEnum = 
					this._QueryLowerNotificationTaskSchedules(cntx, entity, null, true).ToArray();
				
				NotificationTaskScheduleRepo scheduleRepo = 
					new NotificationTaskScheduleRepo();
				
				foreach(var item in _NotificationTaskScheduleEnum)
				{
					List<EntitySetType> sets;
					sets = excludedSets != null? new List<EntitySetType>(excludedSets): new List<EntitySetType>();
					sets.Add(EntitySetType.MemberNotification);
					
					scheduleRepo.RepoLoadDependOnsRecurs(cntx, item, 
						sets.ToArray(), futherDrillSets);
					scheduleRepo.RepoLoadDependentsRecurs(cntx, item, 
						excludedSets, futherDrillSets);				 
				}
				
				// The loaded schedules are stored as ChangedNotificationTaskSchedules, so a later
				// RepoAddOrUpdate of this entity saves them back through the schedule repository.
				entity.ChangedNotificationTaskSchedules = _NotificationTaskScheduleEnum;
			}
		}
		
		/// <summary>
		/// Counts all stored items, or with a token the items its provider query yields; the count
		/// is taken inside the lock.
		/// </summary>
		public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
		{
			IEnumerable<MemberNotification> lst;
			
			lock(SyncRoot)
			{
				lst = DataList.Select(d=>d);            
				if(queryptr == null)
				{
					return lst.Count();
				}
				MemberNotificationRepoBase.QueryProvider provider 
					= queryptr.Provider as MemberNotificationRepoBase.QueryProvider;                
				
				provider.Source = lst;
				bool parsed;
				
				lst = provider.GenQuery(cntx, null, out parsed);
				if(parsed)
				{
					return lst.Count();
				}
				else
					throw new Exception("syntax error");
			}  
		}
		
		/// <summary>
		/// RepoQuery returns the stored items, while RepoQueryAll, with shallowCopy true, returns
		/// copies.
		/// </summary>
		public override IEnumerable<MemberNotification> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return this._Query(cntx, queryptr, maxcount, false);
		}	

		/// <summary>
		/// With a token, maxcount is applied after the provider filter, so it limits the results
		/// rather than the source; maxcount 0 gives an empty list. The result is a List built
		/// inside the lock.
		/// </summary>
		private IEnumerable<MemberNotification> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, 
			bool shallowCopy = true)
		{
			IEnumerable<MemberNotification> lst;
			
			lock(SyncRoot)
			{
				if(queryptr == null)
				{
					lst = DataList.Select(d=>shallowCopy? d.ShallowCopy(false, false): d);
					if(maxcount != null)
						lst = lst.Take(maxcount.Value);
					return lst.ToList();
				}
				lst = DataList.Select(d=>d);
				MemberNotificationRepoBase.QueryProvider provider 
					= queryptr.Provider as MemberNotificationRepoBase.QueryProvider;
				
				provider.Source = lst;
				bool parsed;
				
				lst = provider.GenQuery(cntx, null, out parsed);
				if(parsed)
				{
					if(maxcount != null)
						lst = lst.Take(maxcount.Value);
					return lst.Select(d=>shallowCopy? d.ShallowCopy(false, false): d).ToList();
				}
				else
					throw new Exception("syntax error");
			}             
		}
		
		public override IEnumerable<MemberNotification> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return this._Query(cntx, queryptr, maxcount, true);
		}
		
		/// <summary>
		/// A null constraint wrapper adds no condition, and a set one requires equality on its key.
		/// With only TypeIDWrap set to 3, items of type 3 are counted under any application and
		/// user.
		/// </summary>
		public override long RepoConstraintQueryCount(CallContext cntx, MemberNotificationSetConstraints constraints, 
			SortToken queryptr)
		{
			IEnumerable<MemberNotification> lst;
			
			lock(SyncRoot)
			{
				lst = DataList.Where(d=>
				(constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue: true)
				&& 2==2
				&& (constraints.TypeIDWrap != null ? d.TypeID == constraints.TypeIDWrap.KeyValue: true)
				&& 2==2
				&& (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue: true)
				&& 1==1
				); 

				if(queryptr == null)
				{
					return lst.Count();
				}
				MemberNotificationRepoBase.QueryProvider provider 
					= queryptr.Provider as MemberNotificationRepoBase.QueryProvider;                
				
				provider.Source = lst;
				bool parsed;
				
				lst = provider.GenQuery(cntx, null, out parsed);
				if(parsed)
				{
					return lst.Count();
				}
				else
					throw new Exception("syntax error");
			}        
		}
		
		/// <summary>
		/// Evaluates each constraint set in turn and returns a pointer only for sets with at least
		/// one match, recording that set's index in cnstSets. Counts of 0, 4 and 2 for three sets
		/// give two pointers: index 1 with 4 and index 2 with 2.
		/// </summary>
		public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, 
			MemberNotificationSetConstraints[] cnstSets, SortToken queryptr)
		{
			List<ConstraintsPtr> ret;
			IEnumerable<MemberNotification> lst;
			int i;
			
			lock(SyncRoot)
			{
				ret = new List<ConstraintsPtr>();   

				for(i = 0; i < cnstSets.Length; i ++)
				{
					var cnstSet = cnstSets[i];
					
					lst = DataList.Where(d=>
					(cnstSet.ApplicationIDWrap != null ? d.ApplicationID == cnstSet.ApplicationIDWrap.KeyValue: true)
					&& 2==2
					&& (cnstSet.TypeIDWrap != null ? d.TypeID == cnstSet.TypeIDWrap.KeyValue: true)
					&& 2==2
					&& (cnstSet.UserIDWrap != null ? d.UserID == cnstSet.UserIDWrap.KeyValue: true)
					&& 1==1
					); 

					if(queryptr == null)
					{
						int count_ = lst.Count();
						if(count_ > 0)
							ret.Add(new ConstraintsPtr(){
								FkeysIndex = i,
								ItemCount = count_
							});
					}
					else
					{                    
						MemberNotificationRepoBase.QueryProvider provider 
							= queryptr.Provider as MemberNotificationRepoBase.QueryProvider;                
						
						// The same provider gets a new Source on each pass, so its GenQuery result
						// applies to the current constraint set.
						provider.Source = lst;
						bool parsed;
						
						lst = provider.GenQuery(cntx, null, out parsed);
						if(parsed)
						{
							int count_ = lst.Count();
							if(count_ > 0)
								ret.Add(new ConstraintsPtr(){
									FkeysIndex = i,
									ItemCount = count_
								});
						}
						else
							throw new Exception("syntax error");
					}
				}
				return ret.ToArray();
			}          
		}
		
		public override IEnumerable<MemberNotification> RepoConstraintQuery(CallContext cntx, MemberNotificationSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return this._ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
		}
		
		/// <summary>
		/// Applies the same key filtering as RepoConstraintQueryCount, then the optional provider
		/// query, then maxcount, then copies when shallowCopy is true; RepoConstraintQuery passes
		/// false and RepoConstraintQueryAll passes true.
		/// </summary>
		private IEnumerable<MemberNotification> _ConstraintQuery(CallContext cntx, MemberNotificationSetConstraints constraints, SortToken queryptr, int? maxcount = null, 
			bool shallowCopy = true)
		{
			IEnumerable<MemberNotification> lst;
			
			lock(SyncRoot)
			{
				if(queryptr == null)
				{
					lst = DataList.Where(d=>
				(constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue: true)
				&& 2==2
				&& (constraints.TypeIDWrap != null ? d.TypeID == constraints.TypeIDWrap.KeyValue: true)
				&& 2==2
				&& (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue: true)
				&& 1==1
				).Select(d=>shallowCopy? d.ShallowCopy(false, false): d);
					if(maxcount != null)
						lst = lst.Take(maxcount.Value);
					return lst.ToList();
				}
				lst = DataList.Where(d=>
				(constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue: true)
				&& 2==2
				&& (constraints.TypeIDWrap != null ? d.TypeID == constraints.TypeIDWrap.KeyValue: true)
				&& 2==2
				&& (constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue: true)
				&& 1==1
				) ;
				MemberNotificationRepoBase.QueryProvider provider 
					= queryptr.Provider as MemberNotificationRepoBase.QueryProvider;
				
				provider.Source = lst;
				bool parsed;
				
				lst = provider.GenQuery(cntx, null, out parsed);
				if(parsed)
				{
					if(maxcount != null)
						lst = lst.Take(maxcount.Value);
					return lst.Select(d=>shallowCopy? d.ShallowCopy(false, false): d).ToList();
				}
				else
					throw new Exception("syntax error");
			}             
		}
		
		public override IEnumerable<MemberNotification> RepoConstraintQueryAll(CallContext cntx, MemberNotificationSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return this._ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
		}
		
		/// <summary>
		/// Splits the provider's query result into pages and returns, for each page, copies of its
		/// first and last items rather than the page contents. queryptr must not be null and
		/// pagesize must be positive, because queryptr is dereferenced and pagesize is used as a
		/// divisor without checks.
		/// </summary>
		public override MemberNotificationPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize,
            SortToken queryptr, MemberNotification prevlast, int? maxblocks = null)
		{
			IEnumerable<MemberNotification> lst;	
			int tcount, blockcount, remainder;
			bool isLastBlock;
			MemberNotificationPageBlock retobj;
			List<MemberNotification> epoints;
			int bi, bcount;
			MemberNotification epoint, epoint2;			
			List<MemberNotificationPage> pages;
			MemberNotificationPage el;
            
			lock(SyncRoot)
			{
				lst = DataList.Select(d=>d);      
				
				MemberNotificationRepoBase.QueryProvider provider 
					= queryptr.Provider as MemberNotificationRepoBase.QueryProvider;
				
				provider.Source = lst;
				bool parsed;
				
				// prevlast is handed to GenQuery, so the block is computed over whatever sequence
				// the provider builds from it.
				lst = provider.GenQuery(cntx, prevlast, out parsed);
				
				if(!parsed)
					throw new Exception("syntax error");                                
					
				tcount = lst.Count();
                
				// With maxblocks set and more items than maxblocks full pages, the block is cut at
				// maxblocks pages and marked not last. For example, pagesize 10, 25 items and
				// maxblocks 2 give 2 pages; without maxblocks, remainder 5 gives 3 pages, and the
				// last holds 5 items.
				if(maxblocks != null && tcount > maxblocks.Value * pagesize)
				{
					blockcount = maxblocks.Value;
					remainder = 0;
					isLastBlock = false;
				}
				else
				{
					remainder = tcount % pagesize;
					blockcount = remainder != 0? tcount / pagesize + 1: tcount / pagesize;
					isLastBlock = true;
				}
				
				retobj = new MemberNotificationPageBlock();
				retobj.TotalEntities = tcount;
				// TotalPages counts every page of the whole result: 25 items at pagesize 10 give
				// 3, even when the block is limited to 2.
				retobj.TotalPages = tcount % pagesize == 0? tcount / pagesize: tcount / pagesize + 1;
				/*	
				 * we dont do anything else if the block contains 0 page
				 * 
				 * reamp the remainders later
				*/
				if(blockcount > 0)
				{
					epoints = new List<MemberNotification>();
					for(bi = 0; bi < blockcount; bi ++)
					{
						// Every page but the last has pagesize items; the last has remainder
						// items, or pagesize when remainder is 0. In the 25-item example, page 2
						// spans indexes 20 to 24.
						bcount = bi < blockcount - 1? 
                            pagesize: remainder == 0? pagesize: remainder;       					
						// Each Skip/Take re-enumerates the query sequence to pick a boundary item,
						// and the copies go into epoints in first-then-last pairs.
						epoint = bi == 0?
							lst.Take(1).Single():
							lst.Skip(bi * pagesize).Take(1).Single();  
						epoints.Add(epoint.ShallowCopy(false, false));
						
						epoint2 = lst.Skip(bi * pagesize + bcount - 1).Take(1).Single();	
						epoints.Add(epoint2.ShallowCopy(false, false));
					}    
					
					pages = new List<MemberNotificationPage>();
					// Each page uses two epoints entries: entries 2k and 2k+1 become page k.
					for(bi = 0; bi < epoints.Count; bi +=2)
					{
						el = new MemberNotificationPage(0);
                        el.Index_ = bi/2;
						el.FirstItem = epoints[bi];
						el.LastItem = epoints[bi + 1];
                        pages.Add(el);
					}
					// epoints holds two entries per page, so with maxblocks 2 and two pages it has
					// 4 entries; 4 < 2 is false, and IsLastBlock stays false.
					retobj.IsLastBlock = isLastBlock;
					/* only happens when tcount is not 0 but remainder is 0*/
					if(maxblocks != null && !retobj.IsLastBlock)
						retobj.IsLastBlock = epoints.Count < maxblocks.Value;
					
					// Only the final page of a last block is flagged IsLastPage.
					if(retobj.IsLastBlock && pages.Count > 0)
						pages[pages.Count - 1].IsLastPage = true;
						
					retobj.Pages = pages.ToArray(); 
					retobj.BlockCount = pages.Count;
				}
				else
				{
					// An empty result still returns one empty page object, with BlockCount 0 and
					// IsLastBlock true.
					retobj.BlockCount = 0;
					retobj.IsLastBlock = true;
					retobj.Pages = new MemberNotificationPage[]{new MemberNotificationPage(0)};
				}
			}
			return retobj;
		}

		/// <summary>
		/// Returns at most pagesize items from the sequence the provider builds after prevlast is
		/// passed to GenQuery.
		/// </summary>
		public override IEnumerable<MemberNotification> RepoGetPageItems(CallContext cntx, int pagesize,
            SortToken queryptr, MemberNotification prevlast)
		{
			IEnumerable<MemberNotification> lst;	
			lock(SyncRoot)
			{
				lst = DataList.Select(d=>d);      
				
				MemberNotificationRepoBase.QueryProvider provider 
					= queryptr.Provider as MemberNotificationRepoBase.QueryProvider;
				
				provider.Source = lst;
				bool parsed;
				
				lst = provider.GenQuery(cntx, prevlast, out parsed);
				
				if(!parsed)
					throw new Exception("syntax error");                                
					
				// Count() enumerates the sequence once to choose between truncating it and taking
				// it all; either way, a List is built inside the lock.
				var page_entity = lst.Count() > pagesize? 
					lst.Select(d=>d).Take(pagesize).ToList(): 
					lst.ToList();
					
				// The copies are made by a deferred Select over that list, so they are created
				// when the caller enumerates the result, after the lock is released.
				return page_entity.Select(d=>d.ShallowCopy(false, false));
			}
		}
	}
}
