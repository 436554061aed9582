/*
 * Keeps Announcement entities in a static in-memory list and serves the add, update, remove,
 * lookup, query, count and paging calls of its base repository against that list, with one static
 * lock around each public call. Add or update first saves any changed or unsaved Application_,
 * UserGroup and User references through their own repositories and adopts their keys. It then
 * checks that every set foreign key exists in the related static lists, trims the dates to
 * millisecond UTC, and either stores a shallow copy of a new entity or merges changes into the
 * stored one. InitRelationship and ResetRelationship install or clear the lazy loaders that
 * resolve related items from the other repositories' lists. Graph loading walks the upper
 * references recursively, and sets named in futherDrillSets also have their dependents loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;

// program generated, please do not change the content of this file.

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	/// <summary>
	/// Instances carry no state of their own: the list and the lock are static, so every instance,
	/// including those created inside other repositories, works on the same data.
	/// </summary>
	public class AnnouncementRepo : AnnouncementRepoBase
	{
		/// <summary>
		/// One lock shared by all instances; each public call that reads or writes DataList takes
		/// it for the whole call, and C# locks are reentrant, so nested calls from this class do
		/// not deadlock.
		/// </summary>
		private static object SyncRoot = new object();
		/// <summary>
		/// Stays null until DataList is first read, and InitRelationship and ResetRelationship test
		/// this field rather than the property, so they do nothing when no announcement was ever
		/// stored.
		/// </summary>
		internal static List<Announcement> _dataList = null;
		internal static List<Announcement> DataList
		{
			// Creates the empty list lazily on first read; this getter takes no lock itself.
			get { return _dataList ??= []; }
		}

		/// <summary>
		/// Sets the three loaders on every stored item, and each loader looks up its related item
		/// by ID in the other repository's list only when it is called, so items added there later
		/// are still found. SingleOrDefault in each loader throws if two related items share the
		/// ID.
		/// </summary>
		internal static void InitRelationship()
		{
			if (_dataList == null) return;
			// The identity Select yields the stored objects themselves, so the loaders are set on
			// the items in the list and not on copies.
			var dataList = _dataList
				.Select(d => d)
			;
			foreach (var item in dataList)
			{
				// The key is copied into a local before the lambda so the closure keeps this
				// value; a later change to item.ApplicationID does not change what the loader
				// looks up.
				var e_ApplicationID = item.ApplicationID;
				item.AutoLoadApplication_Ref = (() => {
					return Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
				});
				var e_GroupID = item.GroupID;
				item.AutoLoadUserGroupRef = (() => {
					return UserGroupRepo.DataList.Where(d => d.ID == e_GroupID).SingleOrDefault();
				});
				var e_CreatedUserID = item.CreatedUserID;
				item.AutoLoadUserRef = (() => {
					return UserRepo.DataList.Where(d => d.ID == e_CreatedUserID).SingleOrDefault();
				});
				item.DistinctString = null;
			}
		}

		/// <summary>
		/// Clears both the resolved references and the loaders on each stored item, so no stored
		/// announcement keeps related objects or resolves them again until InitRelationship runs.
		/// </summary>
		internal static void ResetRelationship()
		{
			if (_dataList == null) return;
			foreach (var item in _dataList
				.Select(d => d)
			)
			{
				item.DistinctString = null;
				item.Application_Ref = null;
				item.AutoLoadApplication_Ref = null;
				item.DistinctString = null;
				item.UserGroupRef = null;
				item.AutoLoadUserGroupRef = null;
				item.DistinctString = null;
				item.UserRef = null;
				item.AutoLoadUserRef = null;
			}
		}

		/// <summary>
		/// Returns null for any member name and set id.
		/// </summary>
		public override string NextJoin(string membname, string psetid)
		{
			return null;
		}

		/// <summary>
		/// Returns true on every call, since the data lives in this process.
		/// </summary>
		public override bool RepoDoesExist(CallContext cntx)
		{
			return true;
		}

		/// <summary>
		/// Runs the whole add-or-update under the shared lock; the nested saves of related items
		/// take their own repositories' locks.
		/// </summary>
		public override AnnouncementUpdateResult RepoAddOrUpdate(CallContext cntx, Announcement entity)
		{
			lock (SyncRoot)
			{
				return _repoAddOrUpdate(cntx, entity);
			}
		}

		/// <summary>
		/// Normalize date time to Database level, sqlite etc.
		/// </summary>
		/// <param name="entity"></param>
		public static void NormalizeDateTime(Announcement entity)
		{
			// The "fff" format cuts the value to milliseconds, so a UTC time of 12:00:00.1234567
			// is stored as 12:00:00.123. Parsing with a "+00:00" offset yields local time, and
			// ToUniversalTime turns it back to a Utc-kind value. A Kind of Unspecified is treated
			// as local by ToUniversalTime.
			var v_CreatedDate = entity.CreatedDate;
			if (v_CreatedDate.Kind != DateTimeKind.Utc) v_CreatedDate = v_CreatedDate.ToUniversalTime();
			var v_CreatedDate_s = v_CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
			entity.CreatedDate = DateTime.Parse(v_CreatedDate_s + "+00:00").ToUniversalTime();

			// The nullable dates are trimmed only when set; a null stays null.
			if (entity.ExpireDate is not null) {
				var v_ExpireDate = entity.ExpireDate.Value;
				if (v_ExpireDate.Kind != DateTimeKind.Utc) v_ExpireDate = v_ExpireDate.ToUniversalTime();
				var v_ExpireDate_s = v_ExpireDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
				entity.ExpireDate = DateTime.Parse(v_ExpireDate_s + "+00:00").ToUniversalTime();
			}

			if (entity.LastModified is not null) {
				var v_LastModified = entity.LastModified.Value;
				if (v_LastModified.Kind != DateTimeKind.Utc) v_LastModified = v_LastModified.ToUniversalTime();
				var v_LastModified_s = v_LastModified.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
				entity.LastModified = DateTime.Parse(v_LastModified_s + "+00:00").ToUniversalTime();
			}
		}

		/// <summary>
		/// The steps run in a fixed order. Related references are saved first so their keys can be
		/// copied into the foreign key fields. The foreign keys are then checked, the dates and
		/// values normalized, and only then is the list touched. Every early return leaves the
		/// entity's persisted and modified flags as they were, and related items saved before a
		/// later failure stay saved.
		/// </summary>
		private AnnouncementUpdateResult _repoAddOrUpdate(CallContext cntx, Announcement entity)
		{
			var res = new AnnouncementUpdateResult()
			{
				UpdatedItem = entity,
			};


			// A related Application_ is saved only when it changed or was never persisted. When
			// the save yields a conflict or no item, the announcement itself is returned as
			// ConflictItem with FirstDependOnConflict set, and nothing is stored.
			if (entity.Application_Ref is not null && (entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted)) {
				var dmlRepo = RDBContext.CreateApplication_Repo();
				var relres = dmlRepo.RepoAddOrUpdate(cntx, entity.Application_Ref);
				if (relres.ConflictItem is not null || relres.UpdatedItem is null) {
					res.OpStatus |= OperationStatus.FirstDependOnConflict;
					res.ConflictItem = entity;
					return res;
				}
				// Any of these four bits in the related result counts as a failure;
				// RelatedOpStatus hands the related status back to the caller.
				if (((relres.OpStatus & OperationStatus.Existing) > 0) ||
					((relres.OpStatus & OperationStatus.FailedToAssignKey) > 0) ||
					((relres.OpStatus & OperationStatus.FirstDependOnConflict) > 0) ||
					((relres.OpStatus & OperationStatus.SecondDependOnConflict) > 0)
					) {
					res.OpStatus |= OperationStatus.FirstDependOnConflict;
					res.RelatedOpStatus = relres.OpStatus;
					return res;
				}
				// The announcement takes the saved item's ID as its key. FKRolePropertyAssigned is
				// added only when the related status has a bit inside EntityAssignMask.
				if (entity.ApplicationID != relres.UpdatedItem.ID) {
					entity.ApplicationID = relres.UpdatedItem.ID;
					if ((relres.OpStatus & OperationStatus.EntityAssignMask) > 0) {
						res.OpStatus |= OperationStatus.FKRolePropertyAssigned;
					}
				}
			}

			// Same steps as for Application_, with the result written to GroupID.
			if (entity.UserGroupRef is not null && (entity.UserGroupRef.IsEntityChanged || !entity.UserGroupRef.IsPersisted)) {
				var dmlRepo = RDBContext.CreateUserGroupRepo();
				var relres = dmlRepo.RepoAddOrUpdate(cntx, entity.UserGroupRef);
				if (relres.ConflictItem is not null || relres.UpdatedItem is null) {
					res.OpStatus |= OperationStatus.FirstDependOnConflict;
					res.ConflictItem = entity;
					return res;
				}
				if (((relres.OpStatus & OperationStatus.Existing) > 0) ||
					((relres.OpStatus & OperationStatus.FailedToAssignKey) > 0) ||
					((relres.OpStatus & OperationStatus.FirstDependOnConflict) > 0) ||
					((relres.OpStatus & OperationStatus.SecondDependOnConflict) > 0)
					) {
					res.OpStatus |= OperationStatus.FirstDependOnConflict;
					res.RelatedOpStatus = relres.OpStatus;
					return res;
				}
				if (entity.GroupID != relres.UpdatedItem.ID) {
					entity.GroupID = relres.UpdatedItem.ID;
					if ((relres.OpStatus & OperationStatus.EntityAssignMask) > 0) {
						res.OpStatus |= OperationStatus.FKRolePropertyAssigned;
					}
				}
			}

			// Same steps again, with the saved user's ID written to CreatedUserID.
			if (entity.UserRef is not null && (entity.UserRef.IsEntityChanged || !entity.UserRef.IsPersisted)) {
				var dmlRepo = RDBContext.CreateUserRepo();
				var relres = dmlRepo.RepoAddOrUpdate(cntx, entity.UserRef);
				if (relres.ConflictItem is not null || relres.UpdatedItem is null) {
					res.OpStatus |= OperationStatus.FirstDependOnConflict;
					res.ConflictItem = entity;
					return res;
				}
				if (((relres.OpStatus & OperationStatus.Existing) > 0) ||
					((relres.OpStatus & OperationStatus.FailedToAssignKey) > 0) ||
					((relres.OpStatus & OperationStatus.FirstDependOnConflict) > 0) ||
					((relres.OpStatus & OperationStatus.SecondDependOnConflict) > 0)
					) {
					res.OpStatus |= OperationStatus.FirstDependOnConflict;
					res.RelatedOpStatus = relres.OpStatus;
					return res;
				}
				if (entity.CreatedUserID != relres.UpdatedItem.ID) {
					entity.CreatedUserID = relres.UpdatedItem.ID;
					if ((relres.OpStatus & OperationStatus.EntityAssignMask) > 0) {
						res.OpStatus |= OperationStatus.FKRolePropertyAssigned;
					}
				}
			}

			// A null foreign key is allowed; a set one must match an item in
			// Application_Repo.DataList. When IgnoreInvalideItems is set, the call returns
			// FailedToAssignKey without storing; otherwise it throws.
			if (entity.ApplicationID is not null &&
				Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault() is null
				) {
				if (cntx.IgnoreInvalideItems) {
					res.OpStatus |= OperationStatus.FailedToAssignKey;
					return res;
				}
				else {
					throw new Exception("Foreign key invalid!");
				}
			}

			if (entity.GroupID is not null &&
				UserGroupRepo.DataList.Where(d => d.ID == entity.GroupID).SingleOrDefault() is null
				) {
				if (cntx.IgnoreInvalideItems) {
					res.OpStatus |= OperationStatus.FailedToAssignKey;
					return res;
				}
				else {
					throw new Exception("Foreign key invalid!");
				}
			}

			if (entity.CreatedUserID is not null &&
				UserRepo.DataList.Where(d => d.ID == entity.CreatedUserID).SingleOrDefault() is null
				) {
				if (cntx.IgnoreInvalideItems) {
					res.OpStatus |= OperationStatus.FailedToAssignKey;
					return res;
				}
				else {
					throw new Exception("Foreign key invalid!");
				}
			}

			// Dates are normalized before lookup and storing, so the stored copy and the caller's
			// entity hold the same trimmed values.
			NormalizeDateTime(entity);

			entity.NormalizeValues();

			// SingleOrDefault throws if two stored items share the ID.
			var dataItem = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();
			if (dataItem is null) {
				// A GUID string is made only for a null or empty ID; any other ID is kept as
				// given, even when it is new to the list.
				if (string.IsNullOrEmpty(entity.ID)) entity.ID = Guid.NewGuid().ToString();
				// The list holds the object returned by ShallowCopy rather than the caller's
				// entity, and the loaders below are set on that stored object.
				dataItem = entity.ShallowCopy(false, false);
				DataList.Add(dataItem);
				// The loaders capture the foreign keys as they are at insert time.
				var e_ApplicationID = dataItem.ApplicationID;
				dataItem.AutoLoadApplication_Ref = (() => {
					return Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
				});
				var e_GroupID = dataItem.GroupID;
				dataItem.AutoLoadUserGroupRef = (() => {
					return UserGroupRepo.DataList.Where(d => d.ID == e_GroupID).SingleOrDefault();
				});
				var e_CreatedUserID = dataItem.CreatedUserID;
				dataItem.AutoLoadUserRef = (() => {
					return UserRepo.DataList.Where(d => d.ID == e_CreatedUserID).SingleOrDefault();
				});
				dataItem.IsPersisted = true;
				dataItem.IsEntityChanged = false;
				dataItem.DistinctString = null;
				res.OpStatus |= OperationStatus.InsertedFlag;
				// The event receives the caller's entity, not the stored copy.
				RDBContext.OnEntityUpdated(EntitySetType.Announcement, res.OpStatus, entity);
			}
			else {
				// Only these five modified flags count as a change.
				bool changed = entity.IsDescriptionModified
					|| entity.IsDispOrderModified
					|| entity.IsTitleModified
					|| entity.IsExpireDateModified
					|| entity.IsLastModifiedModified
					;

				// The stored item is updated when the entity is marked persisted, OverrideExisting
				// is set, or nothing changed. For example, a fresh entity with IsPersisted false
				// whose Title was modified, reusing a stored ID without OverrideExisting, is
				// rejected: it gets Existing when IgnoreInvalideItems is set, and throws
				// otherwise.
				if (entity.IsPersisted || cntx.OverrideExisting || !changed) { // allow pre-mature override or no actual changes
					for (int i = 0; i < DataList.Count; i++) {
						if (DataList[i].ID == entity.ID) {
							if (entity.ID != dataItem.ID) {
								entity.ID = dataItem.ID;
								res.OpStatus |= OperationStatus.PrimaryKeyAssigned;
							}
							if (changed) {
								// When the entity never loaded its Description, it takes the
								// stored text first, so the entity passed to MergeChanges carries
								// that text instead of an unloaded value.
								if (!entity.IsDescriptionLoaded) entity.Description = dataItem.Description;
								Announcement.MergeChanges(entity, dataItem);
								dataItem.IsDescriptionModified = false;
								dataItem.IsDispOrderModified = false;
								dataItem.IsTitleModified = false;
								dataItem.IsExpireDateModified = false;
								dataItem.IsLastModifiedModified = false;
								res.OpStatus |= OperationStatus.Merged;
								RDBContext.OnEntityUpdated(EntitySetType.Announcement, res.OpStatus, entity);
							}
							else {
								// UpToDate is reported only when no primary key was assigned in
								// this call.
								if ((res.OpStatus & OperationStatus.PrimaryKeyAssigned) == 0)
									res.OpStatus |= OperationStatus.UpToDate;
							}
							break;
						}
					}
				}
				else {
					if (cntx.IgnoreInvalideItems) res.OpStatus |= OperationStatus.Existing;
					else throw new Exception("Overwriting existing entity is not allowed");
				}
			}

			// Reached after an insert, a merge, an up-to-date match, or an existing item ignored
			// under IgnoreInvalideItems; in each case the caller's entity ends up marked persisted
			// with no pending modifications.
			entity.IsPersisted = true;
			entity.IsEntityChanged = false;
			entity.DistinctString = null;
			entity.IsDescriptionModified = false;
			entity.IsDispOrderModified = false;
			entity.IsTitleModified = false;
			entity.IsExpireDateModified = false;
			entity.IsLastModifiedModified = false;

			return res;
		}

		public override void RepoRemove(CallContext cntx, Announcement entity)
		{
			lock (SyncRoot)
			{
				_repoRemove(cntx, entity);
			}
		}

		/// <summary>
		/// Searches the list by ID; an unknown ID returns silently and raises no event. The loaders
		/// on the found item are cleared before it leaves the list, so the removed object no longer
		/// resolves relations.
		/// </summary>
		private void _repoRemove(CallContext cntx, Announcement entity)
		{
			int idx = -1;
			for (int i = 0; i < DataList.Count; i++) {
				if (DataList[i].ID == entity.ID) {
					idx = i;
					break;
				}
			}

			if (idx == -1) return;

			DataList[idx].AutoLoadApplication_Ref = null;

			DataList[idx].AutoLoadUserGroupRef = null;

			DataList[idx].AutoLoadUserRef = null;

			DataList.RemoveAt(idx);
			RDBContext.OnEntityUpdated(EntitySetType.Announcement, OperationStatus.Removed, entity);
		}

		/// <summary>
		/// Returns a shallow copy of the match, or null when no item has the ID; SingleOrDefault
		/// throws on a duplicate ID.
		/// </summary>
		public override Announcement RepoLookupByKey(CallContext cntx, string _ID)
		{
			lock (SyncRoot)
			{
				var res = DataList
					.Where(d => d.ID == _ID)
					.Select(d => d.ShallowCopy(false, false))
					.SingleOrDefault();
				return res;
			}
		}

		/// <summary>
		/// Takes no lock itself; each nested call locks separately, so the graph is not read as one
		/// consistent snapshot. The description is loaded and flagged before the relations are
		/// walked.
		/// </summary>
		public override Announcement RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// An unknown ID returns null.
			var res = RepoLookupByKey(cntx, _ID);
			if (res is null) return null;
			res.Description = RepoLoadEntityDescription(cntx, _ID).Item1;
			res.IsDescriptionLoaded = true;
			RepoLoadDependOnsRecurs(cntx, res, excludedSets, futherDrillSets);
			RepoLoadDependentsRecurs(cntx, res, excludedSets, futherDrillSets);
			return res;
		}

		/// <summary>
		/// Filters on the same key as RepoLookupByKey but returns a list, which is empty when the
		/// ID is unknown.
		/// </summary>
		public override List<Announcement> RepoLookupByNature(CallContext cntx, string _ID)
		{
			lock (SyncRoot)
			{
				var res = DataList
					.Where(d => d.ID == _ID)
					.Select(d => d.ShallowCopy(false, false))
					.ToList();
				return res;
			}
		}

		/// <summary>
		/// The boolean tells a missing item apart from a stored item whose Description is null.
		/// </summary>
		public override Tuple<string, bool> RepoLoadEntityDescription(CallContext cntx, string _ID)
		{
			lock (SyncRoot)
			{
				var data = DataList.Where(d => d.ID == _ID).SingleOrDefault();
				return data is null ? new(null, false) : new(data.Description, true);
			}
		}

		/// <summary>
		/// Writes straight onto the stored item without raising an event or touching modified
		/// flags; an unknown ID does nothing.
		/// </summary>
		public override void RepoUpdateEntityDescription(CallContext cntx, string _ID, string data)
		{
			lock (SyncRoot)
			{
				var item = DataList.Where(d => d.ID == _ID).SingleOrDefault();
				if (item is not null) {
					item.Description = data;
				}
			}
		}

		/// <summary>
		/// Returns a shallow copy of the related item, or null when ApplicationID is null or not
		/// found. It holds this repository's lock while reading the other repository's list.
		/// </summary>
		public override Application_ LoadUpperApplication_Ref(CallContext cntx, Announcement entity)
		{
			lock (SyncRoot)
			{
				var res = Application_Repo.DataList
					.Where(d => d.ID == entity.ApplicationID)
					.Select(d => d.ShallowCopy(false, false))
					.SingleOrDefault();
				return (Application_)res;
			}
		}

		/// <summary>
		/// Same as LoadUpperApplication_Ref, keyed on GroupID and reading UserGroupRepo's list.
		/// </summary>
		public override UserGroup LoadUpperUserGroupRef(CallContext cntx, Announcement entity)
		{
			lock (SyncRoot)
			{
				var res = UserGroupRepo.DataList
					.Where(d => d.ID == entity.GroupID)
					.Select(d => d.ShallowCopy(false, false))
					.SingleOrDefault();
				return (UserGroup)res;
			}
		}

		/// <summary>
		/// Same again, keyed on CreatedUserID and reading UserRepo's list.
		/// </summary>
		public override User LoadUpperUserRef(CallContext cntx, Announcement entity)
		{
			lock (SyncRoot)
			{
				var res = UserRepo.DataList
					.Where(d => d.ID == entity.CreatedUserID)
					.Select(d => d.ShallowCopy(false, false))
					.SingleOrDefault();
				return (User)res;
			}
		}

	/// <summary>
	/// Handles each of the three upper relations whose set is not excluded. For each, it loads the
	/// missing reference, recurses into that reference's own upper relations, and, when
	/// futherDrillSets names the set, loads the reference's dependents. That dependents call skips
	/// Announcement and the entry's RelatedSets, which stops the walk from coming back down to
	/// announcements. For example, with no exclusions and an Application_ entry listing User, the
	/// application's dependents load with Announcement and User skipped.
	/// </summary>
	public void RepoLoadDependOnsRecurs(CallContext cntx, Announcement entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
	{
		if (entity is null) return;

		EntitySetRelation f_drilldown;
		List<EntitySetType> newskipset;

		if (excludedSets is null || !excludedSets.Contains(EntitySetType.Application_)) {
			var dmlRepo = new Application_Repo();
			// A reference is loaded only when the key is set and the reference is still null; a
			// reference already present is kept and walked as it is.
			if (entity.ApplicationID is not null && entity.Application_Ref is null) entity.Application_Ref = LoadUpperApplication_Ref(cntx, entity);
			if (entity.Application_Ref is not null) {
				dmlRepo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);
				if (futherDrillSets is not null) {
					// SingleOrDefault throws if futherDrillSets has two entries for the same set
					// type.
					f_drilldown = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();
					if (f_drilldown is not null) {
						// A new list is built from excludedSets so the caller's array is not
						// changed.
						newskipset = excludedSets is null ? [] : [.. excludedSets];
						newskipset.Add(EntitySetType.Announcement);
						if (f_drilldown.RelatedSets is not null && f_drilldown.RelatedSets.Length > 0) newskipset.AddRange(f_drilldown.RelatedSets);
						dmlRepo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, [.. newskipset], futherDrillSets);
					}
				}
			}
		}

		if (excludedSets is null || !excludedSets.Contains(EntitySetType.UserGroupType)) {
			var dmlRepo = new UserGroupRepo();
			if (entity.GroupID is not null && entity.UserGroupRef is null) entity.UserGroupRef = LoadUpperUserGroupRef(cntx, entity);
			if (entity.UserGroupRef is not null) {
				// The group description is fetched only when not yet loaded, so a second walk over
				// the same group does not reload it.
				if (!entity.UserGroupRef.IsGroupDescriptionLoaded) {
					entity.UserGroupRef.GroupDescription = dmlRepo.RepoLoadEntityGroupDescription(cntx, entity.UserGroupRef.ID).Item1;
					entity.UserGroupRef.IsGroupDescriptionLoaded = true;
				}
				dmlRepo.RepoLoadDependOnsRecurs(cntx, entity.UserGroupRef, excludedSets, futherDrillSets);
				if (futherDrillSets is not null) {
					f_drilldown = futherDrillSets.Where(d => d.SetType == EntitySetType.UserGroupType).SingleOrDefault();
					if (f_drilldown is not null) {
						newskipset = excludedSets is null ? [] : [.. excludedSets];
						newskipset.Add(EntitySetType.Announcement);
						if (f_drilldown.RelatedSets is not null && f_drilldown.RelatedSets.Length > 0) newskipset.AddRange(f_drilldown.RelatedSets);
						dmlRepo.RepoLoadDependentsRecurs(cntx, entity.UserGroupRef, [.. newskipset], futherDrillSets);
					}
				}
			}
		}

		if (excludedSets is null || !excludedSets.Contains(EntitySetType.User)) {
			var dmlRepo = new UserRepo();
			if (entity.CreatedUserID is not null && entity.UserRef is null) entity.UserRef = LoadUpperUserRef(cntx, entity);
			if (entity.UserRef is not null) {
				dmlRepo.RepoLoadDependOnsRecurs(cntx, entity.UserRef, excludedSets, futherDrillSets);
				if (futherDrillSets is not null) {
					f_drilldown = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
					if (f_drilldown is not null) {
						newskipset = excludedSets is null ? [] : [.. excludedSets];
						newskipset.Add(EntitySetType.Announcement);
						if (f_drilldown.RelatedSets is not null && f_drilldown.RelatedSets.Length > 0) newskipset.AddRange(f_drilldown.RelatedSets);
						dmlRepo.RepoLoadDependentsRecurs(cntx, entity.UserRef, [.. newskipset], futherDrillSets);
					}
				}
			}
		}

	}

	/// <summary>
	/// Has an empty body, so a drill-down into announcements loads nothing beneath them.
	/// </summary>
	public void RepoLoadDependentsRecurs(CallContext cntx, Announcement entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{

		}

		/// <summary>
		/// Without a SortToken it counts the whole list. Otherwise the provider runs on the list
		/// with no previous item and the filtered result is counted; a false trueQuery throws.
		/// </summary>
		public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
		{
			lock (SyncRoot)
			{
				var res = DataList.Select(d => d);

				if (queryptr is not null) {
					var queryProvider = queryptr.Provider as QueryProvider;
					queryProvider.Source = res;
					res = queryProvider.GenQuery(cntx, null, out var trueQuery);
					if (trueQuery) return res.Count();
					else throw new Exception("syntax error");
				}
				return res.Count();
			}
		}

		public override IEnumerable<Announcement> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return _Query(cntx, queryptr, maxcount, false);
		}

		/// <summary>
		/// The result is turned into a list inside the lock, so callers iterate a fixed list rather
		/// than the live one. maxcount is applied before the projection, and a zero or negative
		/// value yields an empty list. With shallowCopy false the stored objects themselves are
		/// returned.
		/// </summary>
		private IEnumerable<Announcement> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			lock (SyncRoot)
			{
				IEnumerable<Announcement> res;
				if (queryptr is null) {
					res = DataList
						.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d)
					;
					if (maxcount is not null) res = res.Take(maxcount.Value);
					return res.ToList();
				}
				else {
					res = DataList
						.Select(d => d)
					;
					var queryProvider = queryptr.Provider as QueryProvider;
					queryProvider.Source = res;
					res = queryProvider.GenQuery(cntx, null, out var trueQuery);
					if (trueQuery) {
						if (maxcount is not null) res = res.Take(maxcount.Value);
						return res
							.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList()
						;
					}
					else throw new Exception("syntax error");
				}
			}
		}

		public override IEnumerable<Announcement> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return _Query(cntx, queryptr, maxcount, true);
		}

		/// <summary>
		/// A null wrap means no filter on that key, so constraints with every wrap null count all
		/// items; the trailing true only ends the chain of conditions.
		/// </summary>
		public override long RepoConstraintQueryCount(CallContext cntx, AnnouncementSetConstraints constraints, SortToken queryptr)
		{
			lock (SyncRoot)
			{
				var res = DataList
					.Where(d =>
						(constraints.ApplicationIDWrap is null ? true : d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) &&
						(constraints.CreatedUserIDWrap is null ? true : d.CreatedUserID == constraints.CreatedUserIDWrap.KeyValue) &&
						(constraints.GroupIDWrap is null ? true : d.GroupID == constraints.GroupIDWrap.KeyValue) &&
						true); // at least one condition is required for where clause
				if (queryptr is null) {
					return res.Count();
				}
				var queryProvider = queryptr.Provider as QueryProvider;
				queryProvider.Source = res;
				res = queryProvider.GenQuery(cntx, null, out var trueQuery);
				if (trueQuery) return res.Count();
				else throw new Exception("syntax error");
			}
		}

		/// <summary>
		/// Only constraint sets with at least one match are reported, each with its position in
		/// cnstSets. For example, counts of 2, 0 and 5 give two pointers with FkeysIndex 0 and 2.
		/// </summary>
		public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, AnnouncementSetConstraints[] cnstSets, SortToken queryptr)
		{
			lock (SyncRoot)
			{
				var resLst = new List<ConstraintsPtr>();

				for (int i = 0; i < cnstSets.Length; i++) {
					var constraints = cnstSets[i];
					var res = DataList
						.Where(d =>
							(constraints.ApplicationIDWrap is null ? true : d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) &&
							(constraints.CreatedUserIDWrap is null ? true : d.CreatedUserID == constraints.CreatedUserIDWrap.KeyValue) &&
							(constraints.GroupIDWrap is null ? true : d.GroupID == constraints.GroupIDWrap.KeyValue) &&
							true); // at least one condition is needed for where clause
					if (queryptr is null) {
						var cnt = res.Count();
						if (cnt > 0) resLst.Add(new ConstraintsPtr()
						{
							FkeysIndex = i,
							ItemCount = cnt,
						});
					}
					else {
						var queryProvider = queryptr.Provider as QueryProvider;
						queryProvider.Source = res;
						res = queryProvider.GenQuery(cntx, null, out var trueQuery);
						if (trueQuery) {
							var cnt = res.Count();
							if (cnt > 0) resLst.Add(new ConstraintsPtr()
							{
								FkeysIndex = i,
								ItemCount = cnt,
							});
						}
						else throw new Exception("syntax error");
					}
				}

				return resLst.ToArray();
			}
		}

		public override IEnumerable<Announcement> RepoConstraintQuery(CallContext cntx, AnnouncementSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
		}

		/// <summary>
		/// Filters like RepoConstraintQueryCount, then limits, copies and materializes like _Query;
		/// maxcount is applied after the SortToken query.
		/// </summary>
		private IEnumerable<Announcement> _ConstraintQuery(CallContext cntx, AnnouncementSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			lock (SyncRoot)
			{
				IEnumerable<Announcement> res;
				if (queryptr is null) {
					res = DataList
						.Where(d =>
							(constraints.ApplicationIDWrap is null ? true : d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) &&
							(constraints.CreatedUserIDWrap is null ? true : d.CreatedUserID == constraints.CreatedUserIDWrap.KeyValue) &&
							(constraints.GroupIDWrap is null ? true : d.GroupID == constraints.GroupIDWrap.KeyValue) &&
							true) // at least one condition is needed for where clause
						.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d)
					;
					if (maxcount is not null) res = res.Take(maxcount.Value);
					return res.ToList();
				}
				else {
					res = DataList
						.Where(d =>
							(constraints.ApplicationIDWrap is null ? true : d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) &&
							(constraints.CreatedUserIDWrap is null ? true : d.CreatedUserID == constraints.CreatedUserIDWrap.KeyValue) &&
							(constraints.GroupIDWrap is null ? true : d.GroupID == constraints.GroupIDWrap.KeyValue) &&
							true); // at least one condition is needed for where clause
					var queryProvider = queryptr.Provider as QueryProvider;
					queryProvider.Source = res;
					res = queryProvider.GenQuery(cntx, null, out var trueQuery);
					if (trueQuery) {
						if (maxcount is not null) res = res.Take(maxcount.Value);
						return res
							.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList()
						;
					}
					else throw new Exception("syntax error");
				}
			}
		}

		public override IEnumerable<Announcement> RepoConstraintQueryAll(CallContext cntx, AnnouncementSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
		}

		/// <summary>
		/// queryptr is used without a null check, and pagesize must be non-zero or the modulo
		/// divides by zero. prevlast is passed to GenQuery as the previous last item. With 23 items
		/// and pagesize 10, rem_ is 3, pgCnt is 3 and the last page ends at index 22. With
		/// maxblocks 2, 23 exceeds 20, so pgCnt is 2 with two full pages ending at 9 and 19, and
		/// the block is not last. TotalPages counts the whole result, 3 in both cases.
		/// </summary>
		public override AnnouncementPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, Announcement prevlast, int? maxblocks = null)
		{
			lock (SyncRoot)
			{
				var res = DataList
					.Select(d => d)
				;

				var queryProvider = queryptr.Provider as QueryProvider;
				queryProvider.Source = res;
				res = queryProvider.GenQuery(cntx, prevlast, out var trueQuery);

				if (!trueQuery) throw new Exception("syntax error");

				var len_ = res.Count();

				int pgCnt;
				int rem_;
				bool isLast;
				if (maxblocks is not null && len_ > maxblocks.Value * pagesize) {
					pgCnt = maxblocks.Value;
					rem_ = 0;
					isLast = false;
				}
				else {
					rem_ = len_ % pagesize;
					pgCnt = rem_ != 0 ? len_ / pagesize + 1 : len_ / pagesize;
					isLast = true;
				}

				var pageBlock = new AnnouncementPageBlock
				{
					TotalEntities = len_,
					TotalPages = (len_ % pagesize == 0) ? len_ / pagesize : (len_ / pagesize + 1),
				};

				if (pgCnt > 0) {
					var blockLst = new List<Announcement>();
					for (int i = 0; i < pgCnt; i++) {
						// Each Skip re-runs the filtered query; the first item sits at i *
						// pagesize and the last at the page end, which for the final page is the
						// remainder when rem_ is non-zero.
						var first = i == 0 ? res.Take(1).Single() : res.Skip(i * pagesize).Take(1).Single();
						blockLst.Add(first.ShallowCopy(false, false));
						var last = res.Skip(i * pagesize + ((i < pgCnt - 1) ? pagesize : (rem_ == 0 ? pagesize : rem_)) - 1).Take(1).Single();
						blockLst.Add(last.ShallowCopy(false, false));
					}

					var pages = new List<AnnouncementPage>();
					// blockLst holds a first and a last item for each page in turn, so each pair
					// at positions i and i + 1 becomes page i / 2.
					for (int i = 0; i < blockLst.Count; i += 2) {
						var inst = new AnnouncementPage(0);
						inst.Index_ = i / 2;
						inst.FirstItem = blockLst[i];
						inst.LastItem = blockLst[i + 1];
						pages.Add(inst);
					}

					pageBlock.IsLastBlock = isLast;
					// blockLst has two entries per page, so with maxblocks 2 and two pages the
					// count 4 is not below 2 and the block stays not last.
					if (maxblocks is not null && !pageBlock.IsLastBlock) pageBlock.IsLastBlock = blockLst.Count < maxblocks.Value;
					if (pageBlock.IsLastBlock && pages.Count > 0) pages[pages.Count - 1].IsLastPage = true;

					pageBlock.Pages = pages.ToArray();
					pageBlock.BlockCount = pages.Count;
				}
				else {
					// An empty result still returns one blank page, with BlockCount 0 and the
					// block marked last.
					pageBlock.BlockCount = 0;
					pageBlock.IsLastBlock = true;
					pageBlock.Pages =
					[
						new AnnouncementPage(0),
					];
				}


				return pageBlock;
			}
		}

		/// <summary>
		/// Returns at most pagesize items following prevlast in the query's order. The list is
		/// built under the lock, but the returned Select is lazy, so the shallow copies are made
		/// when the caller enumerates, outside the lock, and each enumeration makes fresh copies.
		/// </summary>
		public override IEnumerable<Announcement> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, Announcement prevlast)
		{
			lock (SyncRoot)
			{
				var res = DataList
					.Select(d => d)
				;

				var queryProvider = queryptr.Provider as QueryProvider;
				queryProvider.Source = res;
				res = queryProvider.GenQuery(cntx, prevlast, out var trueQuery);

				if (!trueQuery) throw new Exception("syntax error");

				var list = res.Count() > pagesize
					? res.Select(d => d).Take(pagesize).ToList()
					: res.ToList();

				var resx = list.Select(d => d.ShallowCopy(false, false));
				return resx;
			}
		}
	} // AnnouncementRepo
}
