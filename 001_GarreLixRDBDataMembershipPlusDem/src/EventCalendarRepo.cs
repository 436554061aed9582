/*
 * Keeps EventCalendar records in a process-wide in-memory list and serves adds, updates, removals,
 * key lookups, filtered queries and paging over it, acting like one table of a database. A save
 * first writes any changed or unsaved referenced Application_, EventType, UserGroup and User
 * objects through their own repositories. It then checks that each non-null foreign key exists in
 * the matching static list, inserts or merges the entity, and finally saves its pending
 * share-circle and notification-schedule children with this event's ID. Most public methods take
 * the static SyncRoot lock around a private worker, so calls that use SyncRoot do not interleave.
 * InitRelationship wires lazy-load delegates and deferred child queries onto stored rows once the
 * lists are filled, and ResetRelationship clears the parent wiring.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
// ##################################################################################################################

public class EventCalendarRepo: EventCalendarRepoBase 
{
	// reference the sync singleton
	static Object SyncRoot = new Object();	
	/// <summary>
	/// Backing store for every EventCalendar row. It stays null until DataList is first read, and
	/// InitRelationship and ResetRelationship use that null to skip their work.
	/// </summary>
	internal static List<EventCalendar> _dataList = null;
	
	
	/// <summary>
	/// Creates the list on first read, so callers never get null. The getter itself takes no lock.
	/// </summary>
	internal static List<EventCalendar> DataList
	{
		get
		{
			return _dataList ?? (_dataList = new List<EventCalendar>());
		}
	}

	/// <summary>
	/// Walks every stored event and attaches delegates that find its Application_, EventType,
	/// UserGroup and two User parents by key in the other repositories' static lists. It also
	/// attaches deferred queries for its share circles and notification schedules.
	/// </summary>
	internal static void InitRelationship()
	{
		if (_dataList == null) return;
		foreach (var t in _dataList.Select(d => d))
		{
			{ 
				// Copying the key into a block-local variable makes the lambda capture the value
				// read now. A later change to t.ApplicationID does not change what this delegate
				// looks up.
				var e_ApplicationID = t.ApplicationID;
				// SingleOrDefault yields null when no parent has that ID and throws when two
				// parents share it. The lookup runs each time the delegate is called, not here.
				t.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
			}
			{ 
				var e_EventTypeID = t.EventTypeID;
				t.AutoLoadEventTypeRef = () => EventTypeRepo.DataList.Where(d => d.ID == e_EventTypeID).SingleOrDefault();
			}
			{ 
				var e_GroupID = t.GroupID;
				t.AutoLoadUserGroupRef = () => UserGroupRepo.DataList.Where(d => d.ID == e_GroupID).SingleOrDefault();
			}
			{ 
				var e_UserID = t.UserID;
				t.AutoLoadUser_UserID = () => UserRepo.DataList.Where(d => d.ID == e_UserID).SingleOrDefault();
			}
			{ 
				var e_CreatedUserID = t.CreatedUserID;
				t.AutoLoadUser_CreatedUserID = () => UserRepo.DataList.Where(d => d.ID == e_CreatedUserID).SingleOrDefault();
			}
			{ 
				var e_ID = t.ID;
				// Where is deferred, so enumerating EventCalendarShareCircleEnum reads the
				// share-circle list as it is at that moment. Circles added after this call are
				// still seen.
				t.EventCalendarShareCircleEnum =  EventCalendarShareCircleRepo.DataList.Where(d => d.EventID == e_ID);
			}
			{ 
				var e_ID = t.ID;
				t.NotificationTaskScheduleEnum =  NotificationTaskScheduleRepo.DataList.Where(d => d.EventID == e_ID);
			}
			// Set to null here, the same step the save path takes after it wires a newly stored
			// row.
			t.DistinctString = null;
		}		
	}

	/// <summary>
	/// Sets the loaded parent objects and their auto-load delegates to null on every stored event.
	/// The two child enumerables attached by InitRelationship are left in place.
	/// </summary>
	internal static void ResetRelationship()
	{		
		if (_dataList == null) return;
		foreach (var t in _dataList.Select(d => d))
		{
		t.DistinctString = null;
		t.Application_Ref = null;	
		t.AutoLoadApplication_Ref = null;
		t.DistinctString = null;
		t.EventTypeRef = null;	
		t.AutoLoadEventTypeRef = null;
		t.DistinctString = null;
		t.UserGroupRef = null;	
		t.AutoLoadUserGroupRef = null;
		t.DistinctString = null;
		t.User_UserID = null;	
		t.AutoLoadUser_UserID = null;
		t.DistinctString = null;
		t.User_CreatedUserID = null;	
		t.AutoLoadUser_CreatedUserID = null;
		}
	}


	/// <summary>
	/// Gives null for any member name and set id.
	/// </summary>
	public override string NextJoin(string membname, string psetid) {			
		return null; 
	}

        /// <summary>
        /// Check whether repository is connected or not
        /// </summary>	
        /// <returns> true or false </returns>
        public override bool RepoDoesExist(CallContext cntx)
        {
            // Returns true on every call, because the rows live in this process's memory.
            return true;
        }

	/// <summary>
	/// Update Entity data. If ID field is null or empty then Add new and return new ID.
	/// </summary>
	/// <returns>
	/// The update result, its OpStatus flags indicating the outcome.
	/// </returns>	
	public override EventCalendarUpdateResult RepoAddOrUpdate(CallContext cntx, EventCalendar entity) {
            // The whole add-or-update runs under SyncRoot, including its calls into parent and
            // child repositories. Other methods here that take SyncRoot therefore never see a
            // half-finished save.
            lock (SyncRoot)
            {
                return _repoAddOrUpdate(cntx, entity);
            }
	}	
        /// <summary>
        /// Converts the date time members of the entity to UTC.
        /// </summary>
        /// <param name="entity">The entity that its members time must be converted.</param>
        public static void NormalizeDateTime(EventCalendar entity)
        {
            {
                // Example for CreateDate: a Local value of 10:00 on a machine at UTC+2 becomes
                // 08:00 Utc. A value of Kind Unspecified is also treated as local by
                // ToUniversalTime.
                var dt = entity.CreateDate;
                var utcdt = dt.Kind == DateTimeKind.Utc ? dt : dt.ToUniversalTime();
                // Formatting to millisecond text drops anything finer than a millisecond. For
                // example, ticks of .1234567 seconds come back as .123.
                string dtstr = utcdt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                // Parsing the text with a "+00:00" offset gives a local-time DateTime.
                // ToUniversalTime then returns it to Kind Utc at the same instant.
                entity.CreateDate = DateTime.Parse(dtstr + "+00:00").ToUniversalTime(); 
            }
            {
                // StartDate goes through the same Utc conversion and millisecond truncation as
                // CreateDate.
                var dt = entity.StartDate;
                var utcdt = dt.Kind == DateTimeKind.Utc ? dt : dt.ToUniversalTime();
                string dtstr = utcdt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                entity.StartDate = DateTime.Parse(dtstr + "+00:00").ToUniversalTime(); 
            }
        }

	/// <summary>
	/// Runs with SyncRoot already held by RepoAddOrUpdate. Parents are saved first so their final
	/// IDs reach the foreign-key fields before the key check. The entity is then inserted or
	/// merged, and children come last so they can take this entity's final ID. An early return
	/// before the insert step leaves nothing of this entity stored.
	/// </summary>
	private EventCalendarUpdateResult _repoAddOrUpdate(CallContext cntx, EventCalendar entity) {
		// INITIALIZE RESULT
		var result = new EventCalendarUpdateResult() { UpdatedItem = entity };

		// PASS TO FKEY MASTER		
		Application_RepoBase Application__master_repo;
		// This block runs only when an Application_ object is attached and is either changed or
		// never saved. An entity that carries only ApplicationID skips it and depends on the key
		// check further down.
		Application_UpdateResult Application__master_result;
		if (entity.Application_Ref != null && (entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted))
		{
			Application__master_repo = RDBContext.CreateApplication_Repo();
			Application__master_result = Application__master_repo.RepoAddOrUpdate(cntx, entity.Application_Ref);
			// A parent save that reports a conflict or returns no updated item stops this save
			// with DependencyViolation. The event itself is reported as ConflictItem.
			if (Application__master_result.ConflictItem != null || Application__master_result.UpdatedItem == null)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.ConflictItem = entity; return result;
			}

			// Any of these four flags on the parent result also stops the save. RelatedOpStatus
			// carries the parent's flags so the caller can see which one applied.
			if ((Application__master_result.OpStatus & UpdateOpStatus.Duplication) > 0 || 
			(Application__master_result.OpStatus & UpdateOpStatus.Ignored) > 0 ||
			(Application__master_result.OpStatus & UpdateOpStatus.DependencyViolation)>0 || 
			(Application__master_result.OpStatus & UpdateOpStatus.ConcurrencyViolation)>0)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.RelatedOpStatus = Application__master_result.OpStatus;
				return result;
			}
		
			// When the saved parent's ID differs from the stored key, for example a new parent
			// that received a fresh ID, ApplicationID is overwritten to match. LocalIdsChanged is
			// raised only when the parent reports AutoOverwrittenUpdateOk.
			if (entity.ApplicationID != Application__master_result.UpdatedItem.ID)
			{
				entity.ApplicationID = Application__master_result.UpdatedItem.ID;
				if ((Application__master_result.OpStatus & UpdateOpStatus.AutoOverwrittenUpdateOk) > 0)
					result.OpStatus |= UpdateOpStatus.LocalIdsChanged;				
			}
		}		
		// PASS TO FKEY MASTER		
		EventTypeRepoBase EventType__master_repo;
		EventTypeUpdateResult EventType__master_result;
		// The same parent-first save for the attached event type; a changed ID is written to
		// EventTypeID.
		if (entity.EventTypeRef != null && (entity.EventTypeRef.IsEntityChanged || !entity.EventTypeRef.IsPersisted))
		{
			EventType__master_repo = RDBContext.CreateEventTypeRepo();
			EventType__master_result = EventType__master_repo.RepoAddOrUpdate(cntx, entity.EventTypeRef);
			if (EventType__master_result.ConflictItem != null || EventType__master_result.UpdatedItem == null)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.ConflictItem = entity; return result;
			}

			if ((EventType__master_result.OpStatus & UpdateOpStatus.Duplication) > 0 || 
			(EventType__master_result.OpStatus & UpdateOpStatus.Ignored) > 0 ||
			(EventType__master_result.OpStatus & UpdateOpStatus.DependencyViolation)>0 || 
			(EventType__master_result.OpStatus & UpdateOpStatus.ConcurrencyViolation)>0)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.RelatedOpStatus = EventType__master_result.OpStatus;
				return result;
			}
		
			if (entity.EventTypeID != EventType__master_result.UpdatedItem.ID)
			{
				entity.EventTypeID = EventType__master_result.UpdatedItem.ID;
				if ((EventType__master_result.OpStatus & UpdateOpStatus.AutoOverwrittenUpdateOk) > 0)
					result.OpStatus |= UpdateOpStatus.LocalIdsChanged;				
			}
		}		
		// PASS TO FKEY MASTER		
		UserGroupRepoBase UserGroup__master_repo;
		UserGroupUpdateResult UserGroup__master_result;
		// The same parent-first save for the attached user group; its saved ID is written to
		// GroupID.
		if (entity.UserGroupRef != null && (entity.UserGroupRef.IsEntityChanged || !entity.UserGroupRef.IsPersisted))
		{
			UserGroup__master_repo = RDBContext.CreateUserGroupRepo();
			UserGroup__master_result = UserGroup__master_repo.RepoAddOrUpdate(cntx, entity.UserGroupRef);
			if (UserGroup__master_result.ConflictItem != null || UserGroup__master_result.UpdatedItem == null)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.ConflictItem = entity; return result;
			}

			if ((UserGroup__master_result.OpStatus & UpdateOpStatus.Duplication) > 0 || 
			(UserGroup__master_result.OpStatus & UpdateOpStatus.Ignored) > 0 ||
			(UserGroup__master_result.OpStatus & UpdateOpStatus.DependencyViolation)>0 || 
			(UserGroup__master_result.OpStatus & UpdateOpStatus.ConcurrencyViolation)>0)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.RelatedOpStatus = UserGroup__master_result.OpStatus;
				return result;
			}
		
			if (entity.GroupID != UserGroup__master_result.UpdatedItem.ID)
			{
				entity.GroupID = UserGroup__master_result.UpdatedItem.ID;
				if ((UserGroup__master_result.OpStatus & UpdateOpStatus.AutoOverwrittenUpdateOk) > 0)
					result.OpStatus |= UpdateOpStatus.LocalIdsChanged;				
			}
		}		
		// PASS TO FKEY MASTER		
		UserRepoBase User__master_repo;
		UserUpdateResult User__master_result;
		// The same parent-first save for the user in User_UserID; its saved ID is written to
		// UserID.
		if (entity.User_UserID != null && (entity.User_UserID.IsEntityChanged || !entity.User_UserID.IsPersisted))
		{
			User__master_repo = RDBContext.CreateUserRepo();
			User__master_result = User__master_repo.RepoAddOrUpdate(cntx, entity.User_UserID);
			if (User__master_result.ConflictItem != null || User__master_result.UpdatedItem == null)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.ConflictItem = entity; return result;
			}

			if ((User__master_result.OpStatus & UpdateOpStatus.Duplication) > 0 || 
			(User__master_result.OpStatus & UpdateOpStatus.Ignored) > 0 ||
			(User__master_result.OpStatus & UpdateOpStatus.DependencyViolation)>0 || 
			(User__master_result.OpStatus & UpdateOpStatus.ConcurrencyViolation)>0)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.RelatedOpStatus = User__master_result.OpStatus;
				return result;
			}
		
			if (entity.UserID != User__master_result.UpdatedItem.ID)
			{
				entity.UserID = User__master_result.UpdatedItem.ID;
				if ((User__master_result.OpStatus & UpdateOpStatus.AutoOverwrittenUpdateOk) > 0)
					result.OpStatus |= UpdateOpStatus.LocalIdsChanged;				
			}
		}		
		// PASS TO FKEY MASTER		
		if (entity.User_CreatedUserID != null && (entity.User_CreatedUserID.IsEntityChanged || !entity.User_CreatedUserID.IsPersisted))
		{
			// The CreatedUserID user reuses the repository and result variables declared for
			// User_UserID, so from here on they hold this second save.
			User__master_repo = RDBContext.CreateUserRepo();
			User__master_result = User__master_repo.RepoAddOrUpdate(cntx, entity.User_CreatedUserID);
			if (User__master_result.ConflictItem != null || User__master_result.UpdatedItem == null)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.ConflictItem = entity; return result;
			}

			if ((User__master_result.OpStatus & UpdateOpStatus.Duplication) > 0 || 
			(User__master_result.OpStatus & UpdateOpStatus.Ignored) > 0 ||
			(User__master_result.OpStatus & UpdateOpStatus.DependencyViolation)>0 || 
			(User__master_result.OpStatus & UpdateOpStatus.ConcurrencyViolation)>0)
			{
				result.OpStatus |= UpdateOpStatus.DependencyViolation;
				result.RelatedOpStatus = User__master_result.OpStatus;
				return result;
			}
		
			if (entity.CreatedUserID != User__master_result.UpdatedItem.ID)
			{
				entity.CreatedUserID = User__master_result.UpdatedItem.ID;
				if ((User__master_result.OpStatus & UpdateOpStatus.AutoOverwrittenUpdateOk) > 0)
					result.OpStatus |= UpdateOpStatus.LocalIdsChanged;				
			}
		}		
		// VERIFY THAT ENTITY HAS VALID FKEYS
		if (entity.ApplicationID != null &&
		Application_Repo.DataList.Where( d => d.ID == entity.ApplicationID).SingleOrDefault() == null)
		{
			// A non-null ApplicationID with no matching row stops the save before anything is
			// stored. With IgnoreInvalideItems it returns with Ignored, otherwise it throws. A
			// null key passes this check.
			if (cntx.IgnoreInvalideItems)
			{
				result.OpStatus |= UpdateOpStatus.Ignored; return result;
			}
			else		
			{
				throw new Exception("Foreign key invalid!");
			}
		}		
		// VERIFY THAT ENTITY HAS VALID FKEYS
		if (entity.EventTypeID != null &&
		EventTypeRepo.DataList.Where( d => d.ID == entity.EventTypeID).SingleOrDefault() == null)
		{
			// Same existence check for EventTypeID against EventTypeRepo.DataList, with the same
			// Ignored-or-throw choice.
			if (cntx.IgnoreInvalideItems)
			{
				result.OpStatus |= UpdateOpStatus.Ignored; return result;
			}
			else		
			{
				throw new Exception("Foreign key invalid!");
			}
		}		
		// VERIFY THAT ENTITY HAS VALID FKEYS
		if (entity.GroupID != null &&
		UserGroupRepo.DataList.Where( d => d.ID == entity.GroupID).SingleOrDefault() == null)
		{
			// Same existence check for GroupID against UserGroupRepo.DataList.
			if (cntx.IgnoreInvalideItems)
			{
				result.OpStatus |= UpdateOpStatus.Ignored; return result;
			}
			else		
			{
				throw new Exception("Foreign key invalid!");
			}
		}		
		// VERIFY THAT ENTITY HAS VALID FKEYS
		if (entity.UserID != null &&
		UserRepo.DataList.Where( d => d.ID == entity.UserID).SingleOrDefault() == null)
		{
			// Same existence check for UserID against UserRepo.DataList.
			if (cntx.IgnoreInvalideItems)
			{
				result.OpStatus |= UpdateOpStatus.Ignored; return result;
			}
			else		
			{
				throw new Exception("Foreign key invalid!");
			}
		}		
		// VERIFY THAT ENTITY HAS VALID FKEYS
		if (entity.CreatedUserID != null &&
		UserRepo.DataList.Where( d => d.ID == entity.CreatedUserID).SingleOrDefault() == null)
		{
			// Same existence check for CreatedUserID, also against UserRepo.DataList.
			if (cntx.IgnoreInvalideItems)
			{
				result.OpStatus |= UpdateOpStatus.Ignored; return result;
			}
			else		
			{
				throw new Exception("Foreign key invalid!");
			}
		}	
		// APPLY DATETIME NORMALIZATION
		NormalizeDateTime(entity);


		// ENFORCE MAX TEXT LENGTH		
		entity.NormalizeValues();

		// EXECUTE UPDATE AS A DBMS WOULD DO
		EventCalendar Updated=null;
		// Looks for a stored row with the same ID. If there is none, the entity is inserted;
		// otherwise that row is the target of the merge below. SingleOrDefault throws if two
		// stored rows share the ID.
		var list = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();
		if (list == null)
		{
			// An entity that arrives with a null or empty ID gets a new Guid string as its key
			// before it is stored.
			if (string.IsNullOrEmpty(entity.ID))
				entity.ID = Guid.NewGuid().ToString();
			
			// The list receives what ShallowCopy returns, not the caller's entity. That stored row
			// is then wired to its parents and children the same way InitRelationship wires loaded
			// rows.
			Updated = entity.ShallowCopy(false, false);
			DataList.Add(Updated);
			{ 
				var e_ApplicationID = Updated.ApplicationID;
				Updated.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
			}
			{ 
				var e_EventTypeID = Updated.EventTypeID;
				Updated.AutoLoadEventTypeRef = () => EventTypeRepo.DataList.Where(d => d.ID == e_EventTypeID).SingleOrDefault();
			}
			{ 
				var e_GroupID = Updated.GroupID;
				Updated.AutoLoadUserGroupRef = () => UserGroupRepo.DataList.Where(d => d.ID == e_GroupID).SingleOrDefault();
			}
			{ 
				var e_UserID = Updated.UserID;
				Updated.AutoLoadUser_UserID = () => UserRepo.DataList.Where(d => d.ID == e_UserID).SingleOrDefault();
			}
			{ 
				var e_CreatedUserID = Updated.CreatedUserID;
				Updated.AutoLoadUser_CreatedUserID = () => UserRepo.DataList.Where(d => d.ID == e_CreatedUserID).SingleOrDefault();
			}
			{ 
				var e_ID = Updated.ID;
				Updated.EventCalendarShareCircleEnum =  EventCalendarShareCircleRepo.DataList.Where(d => d.EventID == e_ID);
			}
			{ 
				var e_ID = Updated.ID;
				Updated.NotificationTaskScheduleEnum =  NotificationTaskScheduleRepo.DataList.Where(d => d.EventID == e_ID);
			}
			// The stored row is marked as saved and unchanged, so a later save through it does not
			// treat it as new.
			Updated.IsPersisted = true; Updated.IsEntityChanged = false;
			Updated.DistinctString = null;

			// SIGNAL INSERT		
			result.OpStatus |= UpdateOpStatus.Added;		
			// OnEntityUpdated is given the caller's entity with the Added flag, not the row placed
			// in the list.
			RDBContext.OnEntityUpdated(EntitySetType.EventCalendar, result.OpStatus, entity);
		}
		else
		{			
			// CHECK ALLOWED TO OVERWRITE
			var skipped = !entity.IsEventDurationModified && !entity.IsStartDateModified && !entity.IsTitleModified && !entity.IsDescriptionModified && !entity.IsEventStatusModified&& !entity.IsSubTitleModified;
			// skipped is true when none of the six tracked fields is marked modified. The merge
			// goes ahead when the entity says it is persisted, when the context allows overriding,
			// or when nothing changed. Otherwise it counts as a second insert of an existing key.
			if (entity.IsPersisted || cntx.OverrideExisting || skipped)
			{
				// SIGNAL UPDATE
				for (int i = 0; i < DataList.Count; i++)
				{
					// Scans for the index of the row already found; only the first match is
					// handled because of the break.
					if (DataList[i].ID == entity.ID)
					{
						// If the stored key differs from the entity's, the entity takes the stored
						// key and PrimaryKeyChanged is raised.
						if (entity.ID != list.ID)
						{
							entity.ID = list.ID; 
							result.OpStatus |= UpdateOpStatus.PrimaryKeyChanged;
						}
						// With no modified fields nothing is merged. NoOperation is raised unless
						// PrimaryKeyChanged was already set.
						if (skipped)
						{
							if ((result.OpStatus & UpdateOpStatus.PrimaryKeyChanged) == 0)
								result.OpStatus |= UpdateOpStatus.NoOperation;
							break;
						}

						// When the caller never loaded Description, the stored text is copied into
						// the entity first. The merge then carries the stored description rather
						// than an unloaded value.
						if(!entity.IsDescriptionLoaded)
							entity.Description = list.Description;
						// MergeChanges is given the entity and the stored row. Afterwards the
						// stored row's six modified flags are cleared, so it holds no pending
						// changes.
						EventCalendar.MergeChanges(entity, list);
						list.IsEventDurationModified = false;
						list.IsStartDateModified = false;
						list.IsTitleModified = false;
						list.IsDescriptionModified = false;
						list.IsEventStatusModified = false;
						list.IsSubTitleModified = false;

						// Updated is raised, and OnEntityUpdated again receives the caller's
						// entity.
						result.OpStatus |= UpdateOpStatus.Updated;
						RDBContext.OnEntityUpdated(EntitySetType.EventCalendar, result.OpStatus, entity);					
						break;
					}
				}				
			}
			else
			{
				// SIGNAL REJECT
				if (cntx.IgnoreInvalideItems)
					result.OpStatus |= UpdateOpStatus.Duplication;
				else		
					throw new Exception("Overwriting existing entity is not allowed");

			}
		}
		// COPY BACK TO PASSED ARGUMENT	
		entity.IsPersisted = true;
		// These flags are reset on every path that reaches here, including Duplication and
		// NoOperation. The caller's object then looks saved and unchanged.
		entity.IsEntityChanged = false;
		entity.DistinctString = null;
		entity.IsEventDurationModified = false;
		entity.IsStartDateModified = false;
		entity.IsTitleModified = false;
		entity.IsDescriptionModified = false;
		entity.IsEventStatusModified = false;
		entity.IsSubTitleModified = false;
		// AUTO UPDATE EventCalendarShareCircleEnum 
		if (entity.ChangedEventCalendarShareCircles != null)
		{			
			// children is a working copy, and updationOk points at the first child not yet saved.
			// A saved child is removed so the same index reaches the next one; a failed child
			// stays and the index moves past it. Example with three children where only the second
			// fails: the first is saved and removed, the second fails and the index becomes 1, the
			// third is saved and removed, leaving one child.
			var updationOk = 0;		var children = new List<EventCalendarShareCircle>(entity.ChangedEventCalendarShareCircles);
			var EventCalendarShareCircle_repo = RDBContext.CreateEventCalendarShareCircleRepo();
			for (int i = 0; i < entity.ChangedEventCalendarShareCircles.Length; i++)
			{
				// Every child gets EventID set to this entity's ID before its save, including an
				// ID just generated on insert.
				var EventCalendarShareCircle_entity = children[updationOk]; EventCalendarShareCircle_entity.EventID = entity.ID;
				var EventCalendarShareCircle_result = EventCalendarShareCircle_repo.RepoAddOrUpdate(cntx, 
		        EventCalendarShareCircle_entity);
				if (EventCalendarShareCircle_result.ConflictItem == null && EventCalendarShareCircle_result.UpdatedItem != null)
					children.RemoveAt(updationOk);
				else
					updationOk++;
			}
			// The list of failed children is assigned, and cleared only when it is empty, so the
			// entity keeps the children that were not saved.
			entity.ChangedEventCalendarShareCircles = children.ToArray();
			if (children.Count == 0) entity.ChangedEventCalendarShareCircles = null;
		}

		// AUTO UPDATE NotificationTaskScheduleEnum 
		if (entity.ChangedNotificationTaskSchedules != null)
		{			
			// The same save-and-keep-failures loop for notification schedules. If both of two
			// schedules fail, both stay in the array.
			var updationOk = 0;		var children = new List<NotificationTaskSchedule>(entity.ChangedNotificationTaskSchedules);
			var NotificationTaskSchedule_repo = RDBContext.CreateNotificationTaskScheduleRepo();
			for (int i = 0; i < entity.ChangedNotificationTaskSchedules.Length; i++)
			{
				var NotificationTaskSchedule_entity = children[updationOk]; NotificationTaskSchedule_entity.EventID = entity.ID;
				var NotificationTaskSchedule_result = NotificationTaskSchedule_repo.RepoAddOrUpdate(cntx, 
		        NotificationTaskSchedule_entity);
				if (NotificationTaskSchedule_result.ConflictItem == null && NotificationTaskSchedule_result.UpdatedItem != null)
					children.RemoveAt(updationOk);
				else
					updationOk++;
			}
			// Only the schedules that failed to save remain in ChangedNotificationTaskSchedules.
			entity.ChangedNotificationTaskSchedules = children.ToArray();
			// An empty remainder is stored as null, not as an empty array.
			if (children.Count == 0) entity.ChangedNotificationTaskSchedules = null;
		}



		// SIGNAL SUCCESS
		return result;
	}
	
	/// <summary>
	/// Remove Entity. Remove should remove ourselves and all dependents
	///  </summary>
	///	<exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>			
	/// <returns>Nothing</returns>
	public override void RepoRemove (CallContext cntx, EventCalendar entity) 
	{
            // Removal runs under SyncRoot, so the cascade and the list removal happen as one step
            // for other locked calls here.
            lock (SyncRoot)
            {
                _repoRemove(cntx, entity);
            }
	}

	/// <summary>
	/// Removes every share circle and notification schedule whose EventID matches, each through its
	/// own repository, before removing the event row. ToArray takes a snapshot so the loops are not
	/// walking the child lists while RepoRemove changes them.
	/// </summary>
	private void _repoRemove(CallContext cntx, EventCalendar entity) 
	{
		// REMOVE THE DYNAMIC DEPENDENTS EventCalendarShareCircles		
		var EventCalendarShareCircle_repo = RDBContext.CreateEventCalendarShareCircleRepo();
		var EventCalendarShareCircle_children = EventCalendarShareCircleRepo.DataList.Where(d => d.EventID == entity.ID).ToArray();
		foreach (var child in EventCalendarShareCircle_children)
			EventCalendarShareCircle_repo.RepoRemove(cntx, child);
		// REMOVE THE DYNAMIC DEPENDENTS NotificationTaskScheduleEnum		
		var NotificationTaskSchedule_repo = RDBContext.CreateNotificationTaskScheduleRepo();
		var NotificationTaskSchedule_children = NotificationTaskScheduleRepo.DataList.Where(d => d.EventID == entity.ID).ToArray();
		foreach (var child in NotificationTaskSchedule_children)
			NotificationTaskSchedule_repo.RepoRemove(cntx, child);

		// idx stays -1 when no stored row has the ID. In that case only the child removals happen
		// and no notification is sent for the event.
		int idx = -1;
		for (int i = 0; i < DataList.Count; i++)
		{
			if (DataList[i].ID == entity.ID)
			{
				idx = i;
				break;
			}
		}
		if (idx != -1)
		{	
			// Delegates and child enumerables are set to null on the stored row before it leaves
			// the list.
			DataList[idx].AutoLoadApplication_Ref = null;
			DataList[idx].AutoLoadEventTypeRef = null;
			DataList[idx].AutoLoadUserGroupRef = null;
			DataList[idx].AutoLoadUser_UserID = null;
			DataList[idx].AutoLoadUser_CreatedUserID = null;
			DataList[idx].EventCalendarShareCircleEnum = null;
			DataList[idx].NotificationTaskScheduleEnum = null;

			DataList.RemoveAt(idx);

			// Reports the removal with AutoDeletedUpdateOk, passing the caller's entity.
			RDBContext.OnEntityUpdated(EntitySetType.EventCalendar, UpdateOpStatus.AutoDeletedUpdateOk, entity);
		}
	}







 	/// <summary>
	/// Look up an entity by its primary key
	/// </summary><param name="cntx">The call context of this operation</param>
	///<param name="_ID">Primary key of the entity</param> 
 	/// <returns>A copy of the entity, or null.</returns>
	public override EventCalendar RepoLookupByKey(CallContext cntx, string _ID)
	{		
		// Reads under SyncRoot. It returns null when no row matches and throws if two rows share
		// the ID.
		lock (SyncRoot)
	    {
		// Returns the result of ShallowCopy rather than the row held in DataList.
		return (from d in DataList where d.ID == _ID select d.ShallowCopy(false, false)).SingleOrDefault();
	    }
	}

	/// <summary>
	/// Load an entity from database with all its dependent child entities
	/// </summary>
	///	<exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>	
	/// <returns>Nothing</returns>
	public override EventCalendar RepoLoadEntityGraphRecurs(CallContext cntx, string _ID,
				     EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
	{
		// RETRIEVE PRIMITIVE PROPERTIES
		EventCalendar result = RepoLookupByKey(cntx, _ID);
		// An unknown ID gives null, and no description or related entities are loaded.
		if (result == null) return null;
		// Description is fetched by its own locked call. IsDescriptionLoaded is then set, so a
		// later save does not replace the stored text with an unloaded value.
		result.Description = RepoLoadEntityDescription(cntx, _ID).Item1;
		result.IsDescriptionLoaded = true;
		// LOAD ENTITIES UPWARD TO INIT UPPER FKEY Application_Ref
		// LOAD ENTITIES UPWARD TO INIT UPPER FKEY EventTypeRef
		// LOAD ENTITIES UPWARD TO INIT UPPER FKEY UserGroupRef
		// LOAD ENTITIES UPWARD TO INIT UPPER FKEY User_UserID
		// LOAD ENTITIES UPWARD TO INIT UPPER FKEY User_CreatedUserID
		RepoLoadDependOnsRecurs(cntx, result, excludedSets, futherDrillSets);
		// LOAD DEPENDENT CHILD DYNAMIC_SET FROM EventCalendarShareCircle (MEMB.PARENT==OURSELVES)		
		// LOAD DEPENDENT CHILD DYNAMIC_SET FROM NotificationTaskSchedule (MEMB.PARENT==OURSELVES)		
		RepoLoadDependentsRecurs (cntx, result, excludedSets, futherDrillSets);

		// SUCCESS
		return result;
	}


	/// <summary>
	/// Enumerates the collection for GraphPath
	/// </summary>
	///	<exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>		
	/// <returns>Normal enumerables.</returns>
	public override List<EventCalendar>RepoLookupByNature(CallContext cntx, string _ID)
	{		
		lock (SyncRoot)
	    {
		// Returns a list with one ShallowCopy result per row whose ID matches; an unknown ID gives
		// an empty list.
		return DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false, false)).ToList();
	    }
	}
	
	/// <summary>
	/// Loads the description of an entity
	/// </summary>
	///	<exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>		
	/// <returns>The description and whether the entity was found.</returns>
	public override Tuple<string, bool> RepoLoadEntityDescription(CallContext cntx, string _ID)
	{		
		lock (SyncRoot)
	    {
		// SingleOrDefault throws if two rows share the ID.
		var result = DataList.Where(d => d.ID == _ID).SingleOrDefault();
		// Example: for an unknown ID the tuple is (null, false). For a stored row whose
		// description is null it is (null, true), so Item2 is what tells the two cases apart.
		return result == null ? new Tuple<string, bool>(null, false) : new Tuple<string, bool>(result.Description, true);
	    }
	}


	/// <summary>
	/// Update the description of an entity
	/// </summary>
	///	<exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>		
	/// <returns>Nothing</returns>
	
	public override void RepoUpdateEntityDescription(CallContext cntx, string _ID, string data)
	{		
		lock (SyncRoot)
	    {
		// An unknown ID changes nothing and raises no error.
		var desc = DataList.Where(d => d.ID == _ID).SingleOrDefault();
		
		if (desc != null)
		{
			desc.Description = data;
		}
	    }		
	}
	/// <summary>
	/// Load upper entities.
	/// </summary>
	/// <exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>
	/// <returns>Related entity.</returns>
	public override Application_ LoadUpperApplication_Ref(CallContext cntx, EventCalendar entity) {
		lock (SyncRoot)
	    {
		// Finds the Application_ whose ID equals this event's ApplicationID and returns
		// ShallowCopy of it, or null when none matches.
		return Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
		}
	}
	/// <summary>
	/// Load upper entities.
	/// </summary>
	/// <exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>
	/// <returns>Related entity.</returns>
	public override EventType LoadUpperEventTypeRef(CallContext cntx, EventCalendar entity) {
		lock (SyncRoot)
	    {
		// Same lookup for the EventType named by EventTypeID.
		return EventTypeRepo.DataList.Where(d => d.ID == entity.EventTypeID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
		}
	}
	/// <summary>
	/// Load upper entities.
	/// </summary>
	/// <exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>
	/// <returns>Related entity.</returns>
	public override UserGroup LoadUpperUserGroupRef(CallContext cntx, EventCalendar entity) {
		lock (SyncRoot)
	    {
		// Same lookup for the UserGroup named by GroupID.
		return UserGroupRepo.DataList.Where(d => d.ID == entity.GroupID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
		}
	}
	/// <summary>
	/// Load upper entities.
	/// </summary>
	/// <exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>
	/// <returns>Related entity.</returns>
	public override User LoadUpperUser_UserID(CallContext cntx, EventCalendar entity) {
		lock (SyncRoot)
	    {
		// Same lookup for the User named by UserID.
		return UserRepo.DataList.Where(d => d.ID == entity.UserID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
		}
	}
	/// <summary>
	/// Load upper entities.
	/// </summary>
	/// <exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>
	/// <returns>Related entity.</returns>
	public override User LoadUpperUser_CreatedUserID(CallContext cntx, EventCalendar entity) {
		lock (SyncRoot)
	    {
		// Same lookup for the User named by CreatedUserID.
		return UserRepo.DataList.Where(d => d.ID == entity.CreatedUserID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault();
		}
	}


	/// <summary>
	/// Load upper entity
	/// </summary>
	public void RepoLoadDependOnsRecurs(CallContext cntx, EventCalendar entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
	{
		// A null entity returns at once, so callers can pass a lookup result without checking it.
		if (entity == null) return;



		// LOAD KEY TO INIT MASTER_REF
		if (excludedSets == null || !excludedSets.Contains(EntitySetType.Application_))
		{
			// Runs only when Application_ is not in excludedSets. An attached Application_Ref is
			// kept as is; one is loaded only when the key is set and no object is attached. The
			// walk then continues upward through the parent's own repository.
			var Application__master_repo = new Application_Repo();
			if (entity.ApplicationID != null && entity.Application_Ref == null) 
				entity.Application_Ref = LoadUpperApplication_Ref(cntx, entity);
				
			if (entity.Application_Ref != null) {					
				Application__master_repo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, 
								excludedSets, futherDrillSets);
				// When futherDrillSets has an Application_ entry, the parent's children are loaded
				// as well. SingleOrDefault throws if that set type is listed twice.
				if (futherDrillSets != null) 
				{
					var drill = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();
					if (drill != null) 
					{
						// A new exclusion list is built so the caller's array is not changed.
						// EventCalendar is added so the drill down from the parent does not come
						// back into events, and drill.RelatedSets are added as further exclusions.
						var exlSets= (excludedSets != null) ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						exlSets.Add(EntitySetType.EventCalendar);
						
						if (drill.RelatedSets != null && drill.RelatedSets.Length > 0)
							exlSets.AddRange(drill.RelatedSets);

						Application__master_repo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, exlSets.ToArray(), 		
				       		futherDrillSets);
						}
					}
				}
		}
		// LOAD KEY TO INIT MASTER_REF
		if (excludedSets == null || !excludedSets.Contains(EntitySetType.EventType))
		{
			// The same upward load for the event type when EventType is not excluded.
			var EventType__master_repo = new EventTypeRepo();
			if (entity.EventTypeID != null && entity.EventTypeRef == null) 
				entity.EventTypeRef = LoadUpperEventTypeRef(cntx, entity);
				
			if (entity.EventTypeRef != null) {					
				EventType__master_repo.RepoLoadDependOnsRecurs(cntx, entity.EventTypeRef, 
								excludedSets, futherDrillSets);
				if (futherDrillSets != null) 
				{
					var drill = futherDrillSets.Where(d => d.SetType == EntitySetType.EventType).SingleOrDefault();
					if (drill != null) 
					{
						var exlSets= (excludedSets != null) ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						exlSets.Add(EntitySetType.EventCalendar);
						
						if (drill.RelatedSets != null && drill.RelatedSets.Length > 0)
							exlSets.AddRange(drill.RelatedSets);

						EventType__master_repo.RepoLoadDependentsRecurs(cntx, entity.EventTypeRef, exlSets.ToArray(), 		
				       		futherDrillSets);
						}
					}
				}
		}
		// LOAD KEY TO INIT MASTER_REF
		if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroup))
		{
			// The same upward load for the user group when UserGroup is not excluded.
			var UserGroup__master_repo = new UserGroupRepo();
			if (entity.GroupID != null && entity.UserGroupRef == null) 
				entity.UserGroupRef = LoadUpperUserGroupRef(cntx, entity);
				
			if (entity.UserGroupRef != null) {					
			// Only the user group branch also fills GroupDescription when it is not yet loaded,
			// using the user group repository's own description lookup.
			if (!entity.UserGroupRef.IsGroupDescriptionLoaded)
			{
				entity.UserGroupRef.GroupDescription = UserGroup__master_repo.RepoLoadEntityGroupDescription(cntx, entity.UserGroupRef.ID).Item1;
				entity.UserGroupRef.IsGroupDescriptionLoaded = true;
			}

				UserGroup__master_repo.RepoLoadDependOnsRecurs(cntx, entity.UserGroupRef, 
								excludedSets, futherDrillSets);
				if (futherDrillSets != null) 
				{
					var drill = futherDrillSets.Where(d => d.SetType == EntitySetType.UserGroup).SingleOrDefault();
					if (drill != null) 
					{
						var exlSets= (excludedSets != null) ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						exlSets.Add(EntitySetType.EventCalendar);
						
						if (drill.RelatedSets != null && drill.RelatedSets.Length > 0)
							exlSets.AddRange(drill.RelatedSets);

						UserGroup__master_repo.RepoLoadDependentsRecurs(cntx, entity.UserGroupRef, exlSets.ToArray(), 		
				       		futherDrillSets);
						}
					}
				}
		}
		// LOAD KEY TO INIT MASTER_REF
		if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
		{
			// The same upward load for the user in User_UserID when User is not excluded.
			var User__master_repo = new UserRepo();
			if (entity.UserID != null && entity.User_UserID == null) 
				entity.User_UserID = LoadUpperUser_UserID(cntx, entity);
				
			if (entity.User_UserID != null) {					
				User__master_repo.RepoLoadDependOnsRecurs(cntx, entity.User_UserID, 
								excludedSets, futherDrillSets);
				if (futherDrillSets != null) 
				{
					var drill = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
					if (drill != null) 
					{
						var exlSets= (excludedSets != null) ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						exlSets.Add(EntitySetType.EventCalendar);
						
						if (drill.RelatedSets != null && drill.RelatedSets.Length > 0)
							exlSets.AddRange(drill.RelatedSets);

						User__master_repo.RepoLoadDependentsRecurs(cntx, entity.User_UserID, exlSets.ToArray(), 		
				       		futherDrillSets);
						}
					}
				}
		}
		// LOAD KEY TO INIT MASTER_REF
		if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
		{
			// The CreatedUserID branch uses the same User exclusion and the same User drill entry
			// as the UserID branch. Excluding User therefore skips both user links.
			var User__master_repo = new UserRepo();
			if (entity.CreatedUserID != null && entity.User_CreatedUserID == null) 
				entity.User_CreatedUserID = LoadUpperUser_CreatedUserID(cntx, entity);
				
			if (entity.User_CreatedUserID != null) {					
				User__master_repo.RepoLoadDependOnsRecurs(cntx, entity.User_CreatedUserID, 
								excludedSets, futherDrillSets);
				if (futherDrillSets != null) 
				{
					var drill = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
					if (drill != null) 
					{
						var exlSets= (excludedSets != null) ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						exlSets.Add(EntitySetType.EventCalendar);
						
						if (drill.RelatedSets != null && drill.RelatedSets.Length > 0)
							exlSets.AddRange(drill.RelatedSets);

						User__master_repo.RepoLoadDependentsRecurs(cntx, entity.User_CreatedUserID, exlSets.ToArray(), 		
				       		futherDrillSets);
						}
					}
				}
		}
	}



	/// <summary>
	/// 'Query' lower entities.
	/// </summary>
	/// <exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>
	/// <returns>Related entity.</returns>
	public override IEnumerable<EventCalendarShareCircle> RepoQueryLowerEventCalendarShareCircles(CallContext cntx, EventCalendar entity, SortToken queryptr)
	{
		// Returns the rows held in the share-circle list itself; the All variant returns
		// ShallowCopy results instead.
		return _QueryLowerEventCalendarShareCircles(cntx, entity, queryptr, false);
	}

	/// <summary>
	/// Runs under SyncRoot and always materializes the result into a list before returning.
	/// </summary>
	private IEnumerable<EventCalendarShareCircle> _QueryLowerEventCalendarShareCircles(CallContext cntx, 
		EventCalendar entity, SortToken queryptr, bool shallowCopy)
	{
		lock (SyncRoot)
		{
			{
				// Without a query token, every share circle whose EventID equals this event's ID
				// is returned.
				if (queryptr == null)
				{					
					// The result is gathered before the lock is released.
					return EventCalendarShareCircleRepo.DataList.Where(d => d.EventID == entity.ID).Select(d => shallowCopy ?
					d.ShallowCopy(false, false) : d).ToList();
				}
				IEnumerable<EventCalendarShareCircle> newSource;
				newSource =  EventCalendarShareCircleRepo.DataList.Where(d => d.EventID == entity.ID);
				// The token's provider gets this event's share circles as its Source and GenQuery
				// builds the filtered query. The provider object is changed in place, so its
				// Source stays set after the call, and a failed build throws "syntax error".
				var provider = queryptr.Provider as EventCalendarShareCircleRepoBase.QueryProvider;
				provider.Source = newSource;
				newSource = provider.GenQuery(cntx, null, out bool success);
				
				if (success)
				{
					return newSource.Select(d => shallowCopy ?
					d.ShallowCopy(false, false) : d).ToList();
				}
				else
				{
					throw new Exception("syntax error");
				}
			}
		}
	}

	/// <summary>
	/// Same query, but each result goes through ShallowCopy.
	/// </summary>
	public override IEnumerable<EventCalendarShareCircle> RepoQueryAllLowerEventCalendarShareCircles(CallContext cntx, EventCalendar entity, SortToken queryptr)
	{
		return _QueryLowerEventCalendarShareCircles(cntx, entity, queryptr, true);
	}

	/// <summary>
	/// 'Query' lower entities.
	/// </summary>
	/// <exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>
	/// <returns>Related entity.</returns>
	public override IEnumerable<NotificationTaskSchedule> RepoQueryLowerNotificationTaskSchedules(CallContext cntx, EventCalendar entity, SortToken queryptr)
	{
		// Returns the rows held in the notification-schedule list; the All variant returns
		// ShallowCopy results.
		return _QueryLowerNotificationTaskSchedules(cntx, entity, queryptr, false);
	}

	private IEnumerable<NotificationTaskSchedule> _QueryLowerNotificationTaskSchedules(CallContext cntx, 
		EventCalendar entity, SortToken queryptr, bool shallowCopy)
	{
		lock (SyncRoot)
		{
			{
				if (queryptr == null)
				{					
					// Without a query token, every schedule with this event's ID is returned,
					// gathered into a list while the lock is held.
					return NotificationTaskScheduleRepo.DataList.Where(d => d.EventID == entity.ID).Select(d => shallowCopy ?
					d.ShallowCopy(false, false) : d).ToList();
				}
				IEnumerable<NotificationTaskSchedule> newSource;
				newSource =  NotificationTaskScheduleRepo.DataList.Where(d => d.EventID == entity.ID);
				// Same provider use as for share circles: Source is set to this event's schedules
				// and a failed GenQuery throws "syntax error".
				var provider = queryptr.Provider as NotificationTaskScheduleRepoBase.QueryProvider;
				provider.Source = newSource;
				newSource = provider.GenQuery(cntx, null, out bool success);
				
				if (success)
				{
					return newSource.Select(d => shallowCopy ?
					d.ShallowCopy(false, false) : d).ToList();
				}
				else
				{
					throw new Exception("syntax error");
				}
			}
		}
	}

	/// <summary>
	/// Same query, but each result goes through ShallowCopy.
	/// </summary>
	public override IEnumerable<NotificationTaskSchedule> RepoQueryAllLowerNotificationTaskSchedules(CallContext cntx, EventCalendar entity, SortToken queryptr)
	{
		return _QueryLowerNotificationTaskSchedules(cntx, entity, queryptr, true);
	}


	/// <summary>
	/// 'Load' all child entities.
	/// </summary>
	/// <exception cref="System.Exception">If dbms reject the update operation for any reason or network failure</exception>
	/// <returns>Nothing.</returns>
	public void RepoLoadDependentsRecurs(CallContext cntx, EventCalendar entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
	{

		// LOAD KEYS TO INIT DYNAMIC_SET KEY
		if (excludedSets == null || !excludedSets.Contains(EntitySetType.EventCalendarShareCircle))
		{
			// RETRIEVE THE REFERING KEYS EventCalendarShareCircle EventID		
			var EventCalendarShareCircle_children = _QueryLowerEventCalendarShareCircles(cntx, entity, null, true).ToArray();
			// For each child, its parents are loaded with EventCalendar excluded, because this
			// event is already the parent. Its own children are then loaded with the caller's
			// exclusions unchanged.
			var EventCalendarShareCircle_repo = new EventCalendarShareCircleRepo();
			foreach(EventCalendarShareCircle assoc in EventCalendarShareCircle_children)
			{
				var exlSets= (excludedSets != null) ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
				exlSets.Add(EntitySetType.EventCalendar);
				EventCalendarShareCircle_repo.RepoLoadDependOnsRecurs(cntx, assoc, exlSets.ToArray(), futherDrillSets);
			
				EventCalendarShareCircle_repo.RepoLoadDependentsRecurs(cntx, assoc, excludedSets, 
				       		futherDrillSets);
			}
			// The loaded children are stored as ChangedEventCalendarShareCircles. A later
			// RepoAddOrUpdate of this entity then saves each of them again through the child save
			// loop.
			entity.ChangedEventCalendarShareCircles = EventCalendarShareCircle_children;
		}


		// LOAD KEYS TO INIT DYNAMIC_SET KEY
		if (excludedSets == null || !excludedSets.Contains(EntitySetType.NotificationTaskSchedule))
		{
			// RETRIEVE THE REFERING KEYS NotificationTaskSchedule EventID		
			var NotificationTaskSchedule_children = _QueryLowerNotificationTaskSchedules(cntx, entity, null, true).ToArray();
			// The same per-child parent and child loading for notification schedules.
			var NotificationTaskSchedule_repo = new NotificationTaskScheduleRepo();
			foreach(NotificationTaskSchedule assoc in NotificationTaskSchedule_children)
			{
				var exlSets= (excludedSets != null) ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
				exlSets.Add(EntitySetType.EventCalendar);
				NotificationTaskSchedule_repo.RepoLoadDependOnsRecurs(cntx, assoc, exlSets.ToArray(), futherDrillSets);
			
				NotificationTaskSchedule_repo.RepoLoadDependentsRecurs(cntx, assoc, excludedSets, 
				       		futherDrillSets);
			}
			// The loaded schedules go into ChangedNotificationTaskSchedules, which a later save of
			// this entity writes back one by one.
			entity.ChangedNotificationTaskSchedules = NotificationTaskSchedule_children;
		}
	}


	


	/// <summary>
	/// Counts all rows, or only those left after the token's query when a token is given; a failed
	/// query build throws.
	/// </summary>
	public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
	{
		lock (SyncRoot)
		{
			IEnumerable<EventCalendar> newSource;
			{
				newSource = DataList.Select(d => d);
			}

			if (queryptr == null) 
				return newSource.Count();

			// The token's provider is cast with as and given the full list as its Source before
			// GenQuery runs.
			var provider = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
			provider.Source = newSource;			
			newSource = provider.GenQuery(cntx, null, out bool success);
			if (success)
				return newSource.Count();
			else
				throw new Exception("syntax error");
		}
	}

	public override IEnumerable<EventCalendar> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = default(int?))
	{
		// Passes shallowCopy false, so callers get the rows held in DataList.
		return _Query(cntx, queryptr, maxcount, false);
	}

	/// <summary>
	/// maxcount is compared with default(int?), which is null, so only a missing value means no
	/// limit. Example: maxcount 0 gives an empty list, while maxcount 5 over 12 rows gives 5.
	/// </summary>
	private IEnumerable<EventCalendar> _Query(CallContext cntx, SortToken queryptr, int? maxcount = default(int?), bool shallowCopy = true)
	{	
		lock (SyncRoot)
		{
			IEnumerable<EventCalendar> newSource;
			{
				if (queryptr == null)
				{
					// Without a token, rows are taken in list order and the limit applies to that
					// order.
					newSource = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
					if (maxcount != default(int?))
						newSource = newSource.Take(maxcount.Value);
					return newSource.ToList();
				}
				
				newSource = DataList.Select(d => d);
			}

			var provider = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
			provider.Source = newSource;			
			newSource = provider.GenQuery(cntx, null, out bool success);
			
			if (success)
			{
				// With a token, the limit is applied after GenQuery, so it counts rows in the
				// query's order and after its filtering.
				if (maxcount != default(int?))
					newSource = newSource.Take(maxcount.Value);
				return newSource.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
			}
			else
			{
				throw new Exception("syntax error");
			}
		}
	}

	public override IEnumerable<EventCalendar> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = default(int?))
	{
		// Relies on the default shallowCopy of true, so results are ShallowCopy values, unlike
		// RepoQuery.
		return _Query(cntx, queryptr, maxcount);
	}



	public override long RepoConstraintQueryCount(CallContext cntx, EventCalendarSetConstraints constraints, SortToken queryptr)
	{
		lock (SyncRoot)
		{
			// Each non-null wrap adds an equality test on its key, and a null wrap matches every
			// row. Example: only GroupIDWrap set counts the rows whose GroupID equals its
			// KeyValue; all wraps null counts every row.
			var newSource = DataList.Where(d =>
				(constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true)
	&& 
				(constraints.CreatedUserIDWrap != null ? d.CreatedUserID == constraints.CreatedUserIDWrap.KeyValue : true)
	&& 
				(constraints.EventTypeIDWrap != null ? d.EventTypeID == constraints.EventTypeIDWrap.KeyValue : true)
	&& 
				(constraints.GroupIDWrap != null ? d.GroupID == constraints.GroupIDWrap.KeyValue : true)
	&& 
				(constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)
			);
			if (queryptr == null) return newSource.Count();
			var provider = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
			provider.Source = newSource;
			newSource = provider.GenQuery(cntx, null, out bool success);
			if (success)
				return newSource.Count();
			else
				throw new Exception("syntax error");
		}	
	}


	// FIND CONSTRAINED VALUES	
	public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, EventCalendarSetConstraints[] cnstSets, SortToken queryptr)
	{
		lock (SyncRoot)
		{
			// One ConstraintsPtr is added per constraint set with at least one match. FkeysIndex
			// is that set's position in cnstSets. Example: three sets where only the second
			// matches four rows gives a single entry with FkeysIndex 1 and ItemCount 4.
			var result = new List<ConstraintsPtr>();
			for (int i = 0; i < cnstSets.Length; i++)
			{
				var constraints = cnstSets[i];
				var newSource = DataList.Where(d => 
			(constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true)
				&& 
			(constraints.CreatedUserIDWrap != null ? d.CreatedUserID == constraints.CreatedUserIDWrap.KeyValue : true)
				&& 
			(constraints.EventTypeIDWrap != null ? d.EventTypeID == constraints.EventTypeIDWrap.KeyValue : true)
				&& 
			(constraints.GroupIDWrap != null ? d.GroupID == constraints.GroupIDWrap.KeyValue : true)
				&& 
			(constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)
				);

				if (queryptr == null)
				{
					int count = newSource.Count();
					if (count > 0)
						result.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = count });
					continue;
				}

				// Each constraint set reuses the same provider, replacing its Source before every
				// GenQuery.
				var provider = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
				provider.Source = newSource;
				newSource = provider.GenQuery(cntx, null, out bool success);
				if (success)
				{
					int count = newSource.Count();
					if (count > 0)
						result.Add(new ConstraintsPtr() { FkeysIndex = i, ItemCount = count});
				}
				else
					throw new Exception("syntax error");
			}
			return result.ToArray();
		}	
	}


	public override IEnumerable<EventCalendar> RepoConstraintQuery(CallContext cntx, EventCalendarSetConstraints constraints, SortToken queryptr, int? maxcount = default(int?))
	{
		// Passes shallowCopy false, so the returned items are the stored rows.
		return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
	}

	/// <summary>
	/// Applies the same key filters as RepoConstraintQueryCount, then the optional token query,
	/// then the maxcount limit, all inside the lock.
	/// </summary>
	private IEnumerable<EventCalendar> _ConstraintQuery(CallContext cntx, EventCalendarSetConstraints constraints, SortToken queryptr, int? maxcount = default(int?), bool shallowCopy = true)
	{
		lock (SyncRoot)
		{
			IEnumerable<EventCalendar> newSource;
			{
				if (queryptr == null)
				{
					newSource = DataList.Where( d =>
				(constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true)
	&& 
				(constraints.CreatedUserIDWrap != null ? d.CreatedUserID == constraints.CreatedUserIDWrap.KeyValue : true)
	&& 
				(constraints.EventTypeIDWrap != null ? d.EventTypeID == constraints.EventTypeIDWrap.KeyValue : true)
	&& 
				(constraints.GroupIDWrap != null ? d.GroupID == constraints.GroupIDWrap.KeyValue : true)
	&& 
				(constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)
				).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);

					// Without a token the limit applies to rows in list order; a maxcount of 0
					// gives an empty list.
					if (maxcount != default(int?))
						newSource = newSource.Take(maxcount.Value);
					return newSource.ToList();
				}
				
				newSource = DataList.Where( d => 
				(constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true)
	&& 
				(constraints.CreatedUserIDWrap != null ? d.CreatedUserID == constraints.CreatedUserIDWrap.KeyValue : true)
	&& 
				(constraints.EventTypeIDWrap != null ? d.EventTypeID == constraints.EventTypeIDWrap.KeyValue : true)
	&& 
				(constraints.GroupIDWrap != null ? d.GroupID == constraints.GroupIDWrap.KeyValue : true)
	&& 
				(constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)
				);
			}
			var provider = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
			provider.Source = newSource;
			newSource = provider.GenQuery(cntx, null, out bool success);
			if (success) 
			{
			// With a token the limit applies after the query has filtered and ordered the rows.
			if (maxcount != default(int?))
					newSource = newSource.Take(maxcount.Value);
				return newSource.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
			} else {
				throw new Exception("syntax error");
			}
																								}	
	}

	public override IEnumerable<EventCalendar> RepoConstraintQueryAll(CallContext cntx, EventCalendarSetConstraints constraints, SortToken queryptr, int? maxcount = default(int?))
	{
		// Uses the default shallowCopy of true, so results are ShallowCopy values.
		return _ConstraintQuery(cntx, constraints, queryptr, maxcount);
	}



	/// <summary>
	/// Computes the first and last item of each page in a block, after the item prevlast if given.
	/// Example with 25 matches and pagesize 10: no maxblocks gives lastcount 5 and three blocks.
	/// maxblocks 2 gives two blocks, since 25 &gt; 20, with isLastBlock false. maxblocks 3 gives
	/// three blocks and isLastBlock true.
	/// </summary>
	public override EventCalendarPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, EventCalendar prevlast, int? maxblocks = default(int?))
	{							
		lock (SyncRoot)
		{
			IEnumerable<EventCalendar> newsource;
			{
				newsource = DataList.Select(d => d);				
			}
						
			// Here queryptr must carry a provider, because GenQuery is given prevlast so that
			// paging can resume after that item.
			var provider = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
			provider.Source = newsource;
			newsource = provider.GenQuery(cntx, prevlast, out bool success);
			
			if (!success) 
				throw new Exception("syntax error");
			
			// Count runs the whole query once, and each later Skip/Take below runs it again from
			// the start.
			var count = newsource.Count();			

			int lastcount, blockCount; bool isLastBlock;						
			if (maxblocks != null) 
			{				
				if (count > (maxblocks.Value * pagesize))
				{
					blockCount = maxblocks.Value;
					lastcount = 0;
					isLastBlock = false;
				}
				else
				{
					lastcount = count % pagesize;
					blockCount = lastcount != 0 ? (count / pagesize) + 1 : (count / pagesize);
					isLastBlock = true;
				}
			}
			else
			{
				lastcount = count % pagesize;
				blockCount = lastcount != 0 ? (count / pagesize) + 1 : (count / pagesize);														
				isLastBlock = true;
			}
						
			var page = new EventCalendarPageBlock();
			page.TotalEntities = count;
			// TotalPages always covers every match and does not depend on maxblocks. For 25
			// matches and pagesize 10 it is 3.
			page.TotalPages = (count % pagesize == 0) ? (count / pagesize) : (count / pagesize) + 1;
			if (blockCount > 0)
			{
				// RECORD FIRST-LAST ITEMS SEEDS
				var marks = new List<EventCalendar>();
				for (int i = 0; i < blockCount; i++)
				{
					// ps is the size of page i: pagesize for all but the last page, where a
					// nonzero lastcount is used. With 25 matches and pagesize 10, page 2 spans
					// indexes 20 to 24.
					var ps = i < blockCount - 1 ? pagesize : lastcount == 0 ? pagesize : lastcount;					
					// Two marks are recorded per page, its first and last items, each passed
					// through ShallowCopy.
					var first = i == 0 ? newsource.Take(1).Single() : newsource.Skip(i * pagesize).Take(1).Single();
					marks.Add(first.ShallowCopy(false, false));
					var last = newsource.Skip((i * pagesize) + ps - 1).Take(1).Single();
					marks.Add(last.ShallowCopy(false, false));
				}

				// RECORD THE PAGE SEEDS WITH IT'S INDEXING 
				var pages = new List<EventCalendarPage>();
				// Marks are read in pairs, so page i/2 takes marks i and i+1 as its first and last
				// items.
				for (int i = 0; i < marks.Count; i += 2)
				{
					var nPage = new EventCalendarPage(0);
					nPage.Index_ = i / 2;
					nPage.FirstItem = marks[i];
					nPage.LastItem = marks[i + 1];					
					pages.Add(nPage);
				}
				page.IsLastBlock = isLastBlock;	
				// When the block is not the last one, IsLastBlock is set from comparing
				// marks.Count, which holds two entries per page, with maxblocks.
				if (maxblocks != null && !page.IsLastBlock) 
				{
					page.IsLastBlock = marks.Count < maxblocks.Value;
				}
				// Only the final page of the last block gets IsLastPage set.
				if (page.IsLastBlock && pages.Count > 0) 
					pages[pages.Count-1].IsLastPage = true;
				
				page.Pages = pages.ToArray(); 
				page.BlockCount = pages.Count;
			}			
			else
			{
				// With no matches the block holds one page built by EventCalendarPage(0), and it
				// is marked as the last block.
				page.BlockCount = 0;
				page.IsLastBlock = true;
				page.Pages = new []
				{
					new EventCalendarPage(0)
				};
			}
			return page;
		}
	}


	/// <summary>
	/// Returns at most pagesize items that follow prevlast in the token's query order; queryptr
	/// must carry a provider.
	/// </summary>
	public override IEnumerable<EventCalendar> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, EventCalendar prevlast)
	{
		lock (SyncRoot)
		{
			IEnumerable<EventCalendar> newsource;
			{		
				newsource = DataList.Select(d => d);
			}
			
			var provider = queryptr.Provider as EventCalendarRepoBase.QueryProvider;
			provider.Source = newsource;
			newsource = provider.GenQuery(cntx, prevlast, out bool success);
			
			if (!success) throw new Exception("syntax error");

			List<EventCalendar> result = null;
			// Count runs the query once, and Take or ToList runs it again to gather the items.
			if (newsource.Count() > pagesize)
			{				
				result = newsource.Select(d => d).Take(pagesize).ToList();
			}
			else 
				result = newsource.ToList();

			// Select is deferred, so ShallowCopy runs when the caller enumerates the result, after
			// SyncRoot has been released.
			return result.Select(d => d.ShallowCopy(false, false)).AsEnumerable();			
		}	
	}
}// end of 'EventCalendarRepo' class

 
// #################################################################################################################
}// end of namespace
