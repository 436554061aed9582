/*
 * In-memory repository for UserAppMember records keyed by the pair ApplicationID and UserID, held
 * in one static list that all instances share and guarded by one static lock. Writes go through
 * _repoAddOrUpdate, which first saves changed Application_ and User parents, checks both foreign
 * keys, normalizes dates, inserts or merges, and then pushes pending MemberCallback children.
 * Removal deletes the record's MemberCallbacks before the record itself. Reads filter the list,
 * sometimes through a QueryProvider whose Source must be set before GenQuery runs, and return
 * either stored instances or ShallowCopy results depending on the method. InitRelationship wires
 * lazy-load delegates onto stored items and ResetRelationship clears them.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	/// <summary>
	///  csharp version
	/// </summary>
	public class UserAppMemberRepo: UserAppMemberRepoBase
	{
		/// <summary>
		/// Static, so one lock covers every instance of this repository; the data-access methods
		/// below lock on it, while InitRelationship and ResetRelationship do not.
		/// </summary>
		static object SyncRoot = new object();

		/// <summary>
		/// Stays null until DataList is first read; InitRelationship and ResetRelationship test
		/// this field rather than the property, so they do nothing before the list exists instead
		/// of creating it.
		/// </summary>
		internal static List<UserAppMember> _dataList = null;
		internal static List<UserAppMember> DataList
		{
			// Creates the list on first access and stores it, so later reads return the same
			// shared instance.
			get { return _dataList = _dataList ?? new List<UserAppMember>(); }
		}

		/// <summary>
		/// Walks every stored item and attaches delegates that find its parents by key, plus a
		/// query over its MemberCallback children.
		/// </summary>
		internal static void InitRelationship()
		{
			if (_dataList == null) return;
			foreach (var entity in _dataList.Select(d => d))
			{
				// Keys are copied into locals so each closure captures this item's values as they
				// are now, not the loop variable.
				var e_ApplicationID = entity.ApplicationID;
				var e_UserID = entity.UserID;

				entity.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
				entity.AutoLoadUserRef = () => UserRepo.DataList.Where(d => d.ID == e_UserID).SingleOrDefault();
				// A deferred LINQ query, so it is re-run against MemberCallbackRepo.DataList each
				// time it is enumerated and reflects children added later.
				entity.MemberCallbackEnum = MemberCallbackRepo.DataList.Where(d => d.ApplicationID == e_ApplicationID && d.UserID == e_UserID);
				entity.DistinctString = null;
			}
		}

		/// <summary>
		/// Undoes InitRelationship for every stored item by nulling the loaded parent references
		/// and their lazy-load delegates; MemberCallbackEnum is left as it is.
		/// </summary>
		internal static void ResetRelationship()
		{
			if (_dataList == null) return;
			foreach (var entity in _dataList.Select(d => d))
			{
				entity.DistinctString = null;
				entity.Application_Ref = null;
				entity.AutoLoadApplication_Ref = null;
				entity.DistinctString = null;
				entity.UserRef = null;
				entity.AutoLoadUserRef = null;
			}
		}

		/// <summary>
		///  internal
		/// </summary>
		/// <param name="membname"></param>
		/// <param name="psetid"></param>
		/// <returns></returns>
		public override string NextJoin(string membname, string psetid)
		{
			// Returns null for any member name and set id.
			return null;
		}

		/// <summary>
		///  Returns item with key existing in repository or not
		/// </summary>
		/// <param name="cntx"></param>
		/// <returns></returns>
		public override bool RepoDoesExist(
		    CallContext cntx
            )
		{
			// Reports true for every call, whatever the context holds.
			return true;
		}

		/// <summary>
		///  Adds/Updates an item
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="entity">Item to be pushed to repository</param>
		/// <returns>Returns pushed entity</returns>
		public override UserAppMemberUpdateResult RepoAddOrUpdate(
		    CallContext cntx,
		    UserAppMember entity
		    )
		{
			// The whole write, including the saves of related parents and callback children made
			// from inside it, runs while this lock is held.
			lock (SyncRoot) { return _repoAddOrUpdate(cntx, entity); }
		}

		/// <summary>
		/// Rounds each of the three nullable timestamps to whole milliseconds in UTC; null values
		/// are left untouched.
		/// </summary>
		public static void NormalizeDateTime(UserAppMember entity)
		{
			DateTime temp;
			string formatted;

			if (entity.IconLastModified.HasValue)
			{
				temp = entity.IconLastModified.Value;
				// Non-UTC values, including Unspecified ones, are converted first so the formatted
				// text is always UTC wall time.
				if (temp.Kind != DateTimeKind.Utc) temp = temp.ToUniversalTime();
				// The format keeps only three fractional digits, so a value ending in .1234567
				// seconds becomes .123 and sub-millisecond ticks are dropped.
				formatted = temp.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
				// Appending +00:00 makes Parse read the text as UTC; ToUniversalTime then returns
				// it with Kind set to Utc.
				entity.IconLastModified = DateTime.Parse(formatted + "+00:00").ToUniversalTime();
			}

			if (entity.LastActivityDate.HasValue)
			{
				temp = entity.LastActivityDate.Value;
				if (temp.Kind != DateTimeKind.Utc) temp = temp.ToUniversalTime();
				formatted = temp.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
				entity.LastActivityDate = DateTime.Parse(formatted + "+00:00").ToUniversalTime();
			}

			if (entity.LastStatusChange.HasValue)
			{
				temp = entity.LastStatusChange.Value;
				if (temp.Kind != DateTimeKind.Utc) temp = temp.ToUniversalTime();
				formatted = temp.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
				entity.LastStatusChange = DateTime.Parse(formatted + "+00:00").ToUniversalTime();
			}
		}

		/// <summary>
		///  Adds/Updates an item
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="entity">Item to be pushed to repository</param>
		/// <returns>Returns pushed entity</returns>
		private UserAppMemberUpdateResult _repoAddOrUpdate(
		    CallContext cntx,
		    UserAppMember entity
		    )
		{
			// The result carries the caller's entity object as UpdatedItem on every path,
			// including the early returns below.
			var result = new UserAppMemberUpdateResult
			{
				UpdatedItem = entity
			};

			//Ref fields serialized 1
			if (entity.Application_Ref != null &&
				(entity.Application_Ref.IsEntityChanged ||
				!entity.Application_Ref.IsPersisted)
				)
			{
				// A parent that is new or changed is saved through its own repository before this
				// record, so its final ID is known before the keys are checked.
				var repo1 = RDBContext.CreateApplication_Repo();
				var createRelated1 = repo1.RepoAddOrUpdate(cntx, entity.Application_Ref);
				// If the parent save conflicts or yields nothing, bit 2048 is set, this entity is
				// reported as the conflict, and nothing is stored here.
				if (createRelated1.ConflictItem != null || createRelated1.UpdatedItem == null)
				{
					result.OpStatus |= 2048;
					result.ConflictItem = entity;
					return result;
				}

				// Any of bits 4, 32, 2048 or 4096 in the parent's status stops the write; the
				// parent's full status is passed back in RelatedOpStatus.
				if ((createRelated1.OpStatus & 4) != 0 ||
					(createRelated1.OpStatus & 32) != 0 ||
					(createRelated1.OpStatus & 2048) != 0 ||
					(createRelated1.OpStatus & 4096) != 0)
				{
					result.OpStatus |= 2048;
					result.RelatedOpStatus = createRelated1.OpStatus;
					return result;
				}

				// The parent's saved ID replaces this record's key when they differ; bit 64 in the
				// parent's status is reported here as bit 128.
				if (entity.ApplicationID != createRelated1.UpdatedItem.ID)
				{
					entity.ApplicationID = createRelated1.UpdatedItem.ID;
					if ((createRelated1.OpStatus & 64) != 0) result.OpStatus |= 128;
				}
			}

			//Ref fields serialized 2
			if (entity.UserRef != null &&
				(entity.UserRef.IsEntityChanged ||
				!entity.UserRef.IsPersisted)
				)
			{
				// Same sequence as for the application reference, applied to the user reference
				// and UserID.
				var repo2 = RDBContext.CreateUserRepo();
				var createRelated2 = repo2.RepoAddOrUpdate(cntx, entity.UserRef);
				if (createRelated2.ConflictItem != null || createRelated2.UpdatedItem == null)
				{
					result.OpStatus |= 2048;
					result.ConflictItem = entity;
					return result;
				}

				if ((createRelated2.OpStatus & 4) != 0 ||
					(createRelated2.OpStatus & 32) != 0 ||
					(createRelated2.OpStatus & 2048) != 0 ||
					(createRelated2.OpStatus & 4096) != 0)
				{
					result.OpStatus |= 2048;
					result.RelatedOpStatus = createRelated2.OpStatus;
					return result;
				}

				if (entity.UserID != createRelated2.UpdatedItem.ID)
				{
					entity.UserID = createRelated2.UpdatedItem.ID;
					if ((createRelated2.OpStatus & 64) != 0) result.OpStatus |= 128;
				}
			}

			// Both parent lists are read directly; this runs after the parent saves above, so a
			// parent just inserted there is found. With IgnoreInvalideItems set, bit 32 is
			// returned instead of an exception.
			if (Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault() == null)
			{
				if (cntx.IgnoreInvalideItems)
				{
					result.OpStatus |= 32;
					return result;
				}
				throw new Exception("Foreign key invalid!");
			}
			if (UserRepo.DataList.Where(d => d.ID == entity.UserID).SingleOrDefault() == null)
			{
				if (cntx.IgnoreInvalideItems)
				{
					result.OpStatus |= 32;
					return result;
				}
				throw new Exception("Foreign key invalid!");
			}

			// Dates are normalized before the lookup and before any merge, so stored values always
			// carry the millisecond UTC form.
			NormalizeDateTime(entity);

			entity.NormalizeValues();

			// SingleOrDefault throws if two stored items share the same key pair, so the list must
			// hold each pair at most once.
			var existing = DataList.Where(d => d.ApplicationID == entity.ApplicationID && d.UserID == entity.UserID).SingleOrDefault();
			if (existing == null)
			{
				// Keys are generated only after the lookup found no match, so an empty key never
				// matches an existing item.
				if (string.IsNullOrEmpty(entity.ApplicationID)) entity.ApplicationID = Guid.NewGuid().ToString();
				if (string.IsNullOrEmpty(entity.UserID)) entity.UserID = Guid.NewGuid().ToString();
				// The list receives the result of ShallowCopy, not the caller's instance; the
				// caller's object is still updated at the end of this method.
				existing = entity.ShallowCopy(false, false);
				DataList.Add(existing);
				var e_ApplicationID = existing.ApplicationID;
				existing.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
				var e_UserID = existing.UserID;
				existing.AutoLoadUserRef = () => UserRepo.DataList.Where(d => d.ID == e_UserID).SingleOrDefault();
				existing.MemberCallbackEnum = MemberCallbackRepo.DataList.Where(d => d.ApplicationID == e_ApplicationID && d.UserID == e_UserID);
				existing.IsPersisted = true;
				existing.IsEntityChanged = false;
				existing.DistinctString = null;
				result.OpStatus |= 1;
				// The event is raised with bit 1 and the caller's entity, not the stored instance.
				this.RDBContext.OnEntityUpdated(EntitySetType.UserAppMember, result.OpStatus, entity);
			}
			else
			{
				// True when at least one tracked field on the incoming entity is flagged as
				// modified; the trailing false only closes the chain of ORs.
				var forceSaveExisting = (
					entity.IsEmailModified ||
					entity.IsAcceptChatInvitationModified ||
					entity.IsAcceptLanguagesModified ||
					entity.IsCommentModified ||
					entity.IsIconImgModified ||
					entity.IsIconLastModifiedModified ||
					entity.IsIconMimeModified ||
					entity.IsLastActivityDateModified ||
					entity.IsLastStatusChangeModified ||
					entity.IsMemberStatusModified ||
					entity.IsSearchListingModified ||
					false
				);

				// The write proceeds when the entity came from the repository, when the context
				// allows overriding, or when nothing is flagged as modified. Otherwise it yields
				// bit 4 with IgnoreInvalideItems, or an exception.
				if (
					entity.IsPersisted || //existing!=null => loaded from repo => overwrite existing
					cntx.OverrideExisting ||
					!forceSaveExisting //this should not be possible really
				)
				{
					for (int i = 0; i < DataList.Count; i++)
					{
						if (DataList[i].ApplicationID == entity.ApplicationID && DataList[i].UserID == entity.UserID)
						{
							//Update existing item
							if (forceSaveExisting)
							{
								// Fields that were never loaded on the incoming entity take the
								// stored values, so the values given to MergeChanges for these
								// fields match what is already stored.
								if (!entity.IsCommentLoaded) entity.Comment = existing.Comment;
								if (!entity.IsIconImgLoaded) entity.IconImg = existing.IconImg;
								UserAppMember.MergeChanges(entity, existing);
								existing.IsEmailModified = false;
								existing.IsAcceptChatInvitationModified = false;
								existing.IsAcceptLanguagesModified = false;
								existing.IsCommentModified = false;
								existing.IsIconImgModified = false;
								existing.IsIconLastModifiedModified = false;
								existing.IsIconMimeModified = false;
								existing.IsLastActivityDateModified = false;
								existing.IsLastStatusChangeModified = false;
								existing.IsMemberStatusModified = false;
								existing.IsSearchListingModified = false;
								// Bit 2 is set only when a merge took place; the event again
								// receives the caller's entity.
								result.OpStatus |= 2;
								this.RDBContext.OnEntityUpdated(EntitySetType.UserAppMember, result.OpStatus, entity);
							}
							else
							{
								// With no modified fields nothing is merged, and bit 1024 is set
								// unless bit 8 is already present.
								if ((result.OpStatus & 8) == 0) result.OpStatus |= 1024;
							}
							break;
						}
					}
				}
				else
				{
					if (cntx.IgnoreInvalideItems) result.OpStatus |= 4;
					else throw new Exception("Overwriting existing entity is not allowed");
				}
			}

			//patch entity state
			entity.IsPersisted = true;
			// Runs on every path that reaches this point, including the bit 4 and bit 1024 paths,
			// so the caller's entity always comes back marked persisted and unmodified.
			entity.IsEntityChanged = false;
			entity.DistinctString = null;
			entity.IsEmailModified = false;
			entity.IsAcceptChatInvitationModified = false;
			entity.IsAcceptLanguagesModified = false;
			entity.IsCommentModified = false;
			entity.IsIconImgModified = false;
			entity.IsIconLastModifiedModified = false;
			entity.IsIconMimeModified = false;
			entity.IsLastActivityDateModified = false;
			entity.IsLastStatusChangeModified = false;
			entity.IsMemberStatusModified = false;
			entity.IsSearchListingModified = false;
			#region Pushing changed member callbacks to repository
			if (entity.ChangedMemberCallbacks != null)
			{
				// j indexes the pending list while i only counts attempts, because a successful
				// save removes the child at j. With children a, b, c where only b fails: a is
				// removed at j 0, b stays and j becomes 1, c is removed at j 1, and [b] remains.
				int j = 0;
				var pendingCallbacks = new List<MemberCallback>(entity.ChangedMemberCallbacks);
				var repo = RDBContext.CreateMemberCallbackRepo();
				for (int i = 0; i < entity.ChangedMemberCallbacks.Length; i++)
				{
					var child = pendingCallbacks[j];
					// Each child gets this record's possibly just-generated keys before it is
					// saved, so it points at the stored parent.
					child.ApplicationID = entity.ApplicationID;
					child.UserID = entity.UserID;
					var createRelated1 = repo.RepoAddOrUpdate(cntx, child);

					if (createRelated1.ConflictItem == null && createRelated1.UpdatedItem != null) pendingCallbacks.RemoveAt(j);
					else j++;
				}
				entity.ChangedMemberCallbacks = pendingCallbacks.ToArray();
				// The remaining list is cleared only when it is empty, so the entity comes back
				// with the callbacks that failed.
				if (pendingCallbacks.Count == 0) entity.ChangedMemberCallbacks = null;
			}
			#endregion

			return result;
		}

		/// <summary>
		///  Removes an item from repository
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="entity">Item to be removed from repository</param>
		public override void RepoRemove(CallContext cntx, UserAppMember entity)
		{
			lock (SyncRoot) { _repoRemove(cntx, entity); };
		}

		private void _repoRemove(CallContext cntx, UserAppMember entity)
		{
			#region Removing the member callbacks of this entry
			{
				// Children are removed first through their own repository, so each child removal
				// runs its own logic before the parent leaves the list.
				var repo = RDBContext.CreateMemberCallbackRepo();
				// ToArray takes a snapshot, because each RepoRemove call may remove items from the
				// list being filtered.
				var MemberCallbacks = MemberCallbackRepo.DataList.Where(d => d.ApplicationID == entity.ApplicationID && d.UserID == entity.UserID).ToArray();
				foreach (var MemberCallback in MemberCallbacks) repo.RepoRemove(cntx, MemberCallback);
			}
			#endregion

			{
				int i = -1;
				for (int j = 0; j < DataList.Count; j++)
				{
					if (DataList[j].ApplicationID == entity.ApplicationID && DataList[j].UserID == entity.UserID)
					{
						i = j;
						break;
					}
				}

				// When no stored item matches, nothing is removed and no event fires; the child
				// removal above has still run.
				if (i != -1)
				{
					// The delegates and the child query are cleared before removal so the removed
					// object no longer reaches the other lists.
					DataList[i].AutoLoadApplication_Ref = null;
					DataList[i].AutoLoadUserRef = null;
					DataList[i].MemberCallbackEnum = null;
					DataList.RemoveAt(i);
					// The event carries bit 256 and the caller's entity rather than the removed
					// stored instance.
					this.RDBContext.OnEntityUpdated(EntitySetType.UserAppMember, 256, entity);
				}
			}
		}

		/// <summary>
		///  Returns item with key in repository if exists
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="_ApplicationID">Primary key field</param>
		/// <param name="_UserID">Primary key field</param>
		/// <returns>Returns found entity or <c>null</c> if NOT found</returns>
		public override UserAppMember RepoLookupByKey(CallContext cntx, string _ApplicationID, string _UserID)
		{
			// Returns a ShallowCopy of the match, or null when none exists; SingleOrDefault throws
			// when more than one item has the key pair.
			lock (SyncRoot) { return DataList.Where(d => d.ApplicationID == _ApplicationID && d.UserID == _UserID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault(); }
		}

		public override UserAppMember RepoLoadEntityGraphRecurs(CallContext cntx, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// RepoLookupByKey returns null for an unknown key, and the next line then dereferences
			// that result.
			var entity = RepoLookupByKey(cntx, _ApplicationID, _UserID);
			// Comment and IconImg are read again from the stored item and marked loaded, so a
			// later save does not replace them with stored values.
			entity.Comment = RepoLoadEntityComment(cntx, _ApplicationID, _UserID).Item1;
			entity.IsCommentLoaded = true;
			entity.IconImg = RepoLoadEntityIconImg(cntx, _ApplicationID, _UserID).Item1;
			entity.IsIconImgLoaded = true;
			// Parents are loaded first and children second, both with the same exclusion and drill
			// lists.
			RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
			RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
			return entity;
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="_ApplicationID">Primary key field</param>
		/// <param name="_UserID">Primary key field</param>
		/// <returns>collection of UserAppMembers, empty if none found</returns>
		public override List<UserAppMember> RepoLookupByNature(CallContext cntx, string _ApplicationID, string _UserID)
		{
			// Same key filter as RepoLookupByKey, but collects every match into a list of copies;
			// an empty list means no match.
			lock (SyncRoot) { return DataList.Where(d => d.ApplicationID == _ApplicationID && d.UserID == _UserID).Select(d => d.ShallowCopy(false, false)).ToList(); }
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="_ApplicationID">Primary key field</param>
		/// <param name="_UserID">Primary key field</param>
		/// <returns>Returns a Tuple having in item1 loaded string and in item2 true if found or false if not found</returns>
		public override Tuple<string, bool> RepoLoadEntityComment(CallContext cntx, string _ApplicationID, string _UserID)
		{
			lock (SyncRoot)
			{
				var result = DataList.Where(d => d.ApplicationID == _ApplicationID && d.UserID == _UserID).SingleOrDefault();
				// Item2 tells a missing record apart from a record whose Comment is null; Item1 is
				// the stored object's own reference.
				return result == null ? new Tuple<string, bool>(null, false) : new Tuple<string, bool>(result.Comment, true);
			}
		}
		/// <summary>
		///  
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="_ApplicationID">Primary key field</param>
		/// <param name="_UserID">Primary key field</param>
		/// <returns>Returns a Tuple having in item1 loaded byte[] and in item2 true if found or false if not found</returns>
		public override Tuple<byte[], bool> RepoLoadEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID)
		{
			lock (SyncRoot)
			{
				var result = DataList.Where(d => d.ApplicationID == _ApplicationID && d.UserID == _UserID).SingleOrDefault();
				return result == null ? new Tuple<byte[], bool>(null, false) : new Tuple<byte[], bool>(result.IconImg, true);
			}
		}

		public override void RepoUpdateEntityComment(CallContext cntx, string _ApplicationID, string _UserID, string data)
		{
			lock (SyncRoot)
			{
				// When no record has the key pair, nothing changes and no error is raised;
				// modified flags and events are left alone.
				var result = DataList.Where(d => d.ApplicationID == _ApplicationID && d.UserID == _UserID).SingleOrDefault();
				if (result != null)
				{
					result.Comment = data;
				}
			}
		}
		/// <summary>
		/// Writes the image, its mime type and its timestamp together on the stored item; the
		/// timestamp is stored as given, without NormalizeDateTime.
		/// </summary>
		public override void RepoUpdateEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID, DateTime? _IconLastModified, string _IconMime, byte[] data)
		{
			lock (SyncRoot)
			{
				var result = DataList.Where(d => d.ApplicationID == _ApplicationID && d.UserID == _UserID).SingleOrDefault();
				if (result != null)
				{
					result.IconLastModified = _IconLastModified;
					result.IconMime = _IconMime;
					result.IconImg = data;
				}
			}
		}
		public override Application_ LoadUpperApplication_Ref(CallContext cntx, UserAppMember entity)
		{
			// Returns a copy of the parent application, or null when no Application_ has the
			// record's ApplicationID.
			lock (SyncRoot) { return Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault(); }
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="entity"></param>
		/// <returns></returns>
		public override User LoadUpperUserRef(CallContext cntx, UserAppMember entity)
		{
			// Returns a copy of the parent user, or null when no User has the record's UserID.
			lock (SyncRoot) { return UserRepo.DataList.Where(d => d.ID == entity.UserID).Select(d => d.ShallowCopy(false, false)).SingleOrDefault(); }
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="entity">Must be a persistent object i.e. one retrieved by one of the RepoQueryX functions</param>
		/// <param name="excludedSets">
		///  null will load all dependons, these are dependons
		///  Application_ (WithFilter)
		///  User (WithFilter)
		///  </param>
		/// <param name="futherDrillSets"></param>
		public void RepoLoadDependOnsRecurs(CallContext cntx, UserAppMember entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// A null entity makes this a no-op, so callers may pass a missing parent reference
			// without checking it first.
			if (entity == null) return;
			if (excludedSets == null || !excludedSets.Contains(EntitySetType.Application_))
			{
				var repo1 = new Application_Repo();
				// An already-loaded reference is kept; only a null one is fetched, and the result
				// is then recursed into upward.
				if (entity.Application_Ref == null) entity.Application_Ref = LoadUpperApplication_Ref(cntx, entity);
				repo1.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);
				if (futherDrillSets != null)
				{
					var futherUpperDrill1 = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();
					if (futherUpperDrill1 != null)
					{
						// When the drill list names this parent set, its dependents are loaded
						// too, with UserAppMember added to the exclusions so the walk does not
						// come back down into this set; the drill entry's RelatedSets are excluded
						// as well.
						var exclSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						exclSets.Add(EntitySetType.UserAppMember);
						if (futherUpperDrill1.RelatedSets != null && futherUpperDrill1.RelatedSets.Length > 0) exclSets.AddRange(futherUpperDrill1.RelatedSets);
						repo1.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, exclSets.ToArray(), futherDrillSets);
					}
				}
			}

			if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
			{
				var repo2 = new UserRepo();
				if (entity.UserRef == null) entity.UserRef = LoadUpperUserRef(cntx, entity);
				repo2.RepoLoadDependOnsRecurs(cntx, entity.UserRef, excludedSets, futherDrillSets);
				if (futherDrillSets != null)
				{
					var futherUpperDrill2 = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
					if (futherUpperDrill2 != null)
					{
						var exclSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						exclSets.Add(EntitySetType.UserAppMember);
						if (futherUpperDrill2.RelatedSets != null && futherUpperDrill2.RelatedSets.Length > 0) exclSets.AddRange(futherUpperDrill2.RelatedSets);
						repo2.RepoLoadDependentsRecurs(cntx, entity.UserRef, exclSets.ToArray(), futherDrillSets);
					}
				}
			}
		}

		/// <summary>
		///  Returned objects are for query purpose only, they don't contain other root info, they contain minimal info to enable join
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <returns>Returns query that can be modified to include more restrictions</returns>
		public override IEnumerable<MemberCallback> RepoQueryLowerMemberCallbacks(CallContext cntx, UserAppMember entity, SortToken queryptr)
		{
			return _QueryLowerMemberCallbacks(cntx, entity, queryptr, false);
		}
		/// <summary>
		/// shallowCopy false returns the stored MemberCallback objects themselves, so changes to
		/// them alter the stored data directly.
		/// </summary>
		private IEnumerable<MemberCallback> _QueryLowerMemberCallbacks(CallContext cntx, UserAppMember entity, SortToken queryptr, bool shallowCopy)
		{
			lock (SyncRoot)
			{
				// With no query, every child with this record's key pair is returned in a list
				// built under the lock.
				if (queryptr == null) return MemberCallbackRepo.DataList.Where(d => d.ApplicationID == entity.ApplicationID && d.UserID == entity.UserID).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				var r = MemberCallbackRepo.DataList.Where(d => d.ApplicationID == entity.ApplicationID && d.UserID == entity.UserID);
				// Source must be assigned before GenQuery, which builds its result on top of it; a
				// false analyz flag ends in an exception.
				var provider = queryptr.Provider as MemberCallbackRepoBase.QueryProvider;
				provider.Source = r;
				r = provider.GenQuery(cntx, null, out bool analyz);
				if (analyz) return r.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				throw new Exception("syntax error");
			}
		}

		/// <summary>
		///  Returned objects are for query purpose only, they don't contain other root info, they contain minimal info to enable join
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <returns>Returns query that can be modified to include more restrictions</returns>
		public override IEnumerable<MemberCallback> RepoQueryAllLowerMemberCallbacks(CallContext cntx, UserAppMember entity, SortToken queryptr)
		{
			return _QueryLowerMemberCallbacks(cntx, entity, queryptr, true);
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="entity">Must be persistent body, retrieved by one of RepoQuery functions</param>
		/// <param name="excludedSets">
		///  null loads all dependents recursively these are dependents
		///  MemberCallback WithFilter
		///  </param>
		/// <param name="futherDrillSets"></param>
		public void RepoLoadDependentsRecurs(CallContext cntx, UserAppMember entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// Children are always fetched as copies, and each copy loads its parents with
			// UserAppMember excluded, then loads its own dependents with the original exclusions.
			if (excludedSets == null || !excludedSets.Contains(EntitySetType.MemberCallback))
			{
				var arr1 = _QueryLowerMemberCallbacks(cntx, entity, null, true).ToArray();
				var repo1 = new MemberCallbackRepo();
				foreach (var child in arr1)
				{
					var exclSets = (excludedSets != null)
						? new List<EntitySetType>(excludedSets)
						: new List<EntitySetType>();
					exclSets.Add(EntitySetType.UserAppMember);

					repo1.RepoLoadDependOnsRecurs(cntx, child, exclSets.ToArray(), futherDrillSets);
					repo1.RepoLoadDependentsRecurs(cntx, child, excludedSets, futherDrillSets);
				}
				// The loaded children are stored as pending changes, so a later RepoAddOrUpdate of
				// this entity saves each of them again through MemberCallbackRepo.
				entity.ChangedMemberCallbacks = arr1;
			}
		}

		public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
		{
			lock (SyncRoot)
			{
				// With no query every stored item is counted; otherwise the provider's filtered
				// sequence is counted.
				var r = DataList.Select(d => d);
				if (queryptr == null)
				{
					return r.Count();
				}
				var provider = queryptr.Provider as UserAppMemberRepoBase.QueryProvider;
				provider.Source = r;
				r = provider.GenQuery(cntx, null, out bool analyz);
				if (analyz) return r.Count();
				throw new Exception("syntax error");
			}
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="queryptr">Null query returns all items</param>
		/// <param name="maxcount">Maximum number of items to be returned</param>
		/// <returns>Returns found collection</returns>
		public override IEnumerable<UserAppMember> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return _Query(cntx, queryptr, maxcount, false);
		}
		/// <summary>
		/// RepoQuery passes false and returns stored instances, while RepoQueryAll passes true and
		/// returns copies.
		/// </summary>
		private IEnumerable<UserAppMember> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			lock (SyncRoot)
			{
				if (queryptr == null)
				{
					// The result is gathered into a list while the lock is held.
					var r = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
					if (maxcount != null) r = r.Take(maxcount.Value);
					return r.ToList();
				}
				else
				{
					var r = DataList.Select(d => d);
					var provider = queryptr.Provider as UserAppMemberRepoBase.QueryProvider;
					provider.Source = r;
					r = provider.GenQuery(cntx, null, out bool analyz);

					if (analyz)
					{
						// Take runs after the provider's query, so maxcount limits the filtered
						// and ordered result, not the raw list.
						if (maxcount != null) r = r.Take(maxcount.Value);
						return r.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
					}
					throw new Exception("syntax error");
				}
			}
		}

		/// <summary>
		///  Returned objects contain also root object, all well functions may be called like RepoGetPageItems and dependon, dependent etc and all local values of root object are set as well
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="queryptr">Null query returns all items</param>
		/// <param name="maxcount">Maximum number of items to be returned</param>
		/// <returns>Returns found collection</returns>
		public override IEnumerable<UserAppMember> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return _Query(cntx, queryptr, maxcount, true);
		}

		public override long RepoConstraintQueryCount(CallContext cntx, UserAppMemberSetConstraints constraints, SortToken queryptr)
		{
			lock (SyncRoot)
			{
				// A null wrap puts no filter on that key; with both wraps null every stored item
				// is counted.
				var r = DataList.Where(d =>
					(constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true) &&
					(constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true));
				if (queryptr == null)
				{
					return r.Count();
				}
				else
				{
					var provider = queryptr.Provider as UserAppMemberRepoBase.QueryProvider;
					provider.Source = r;
					r = provider.GenQuery(cntx, null, out bool analyz);
					if (analyz) return r.Count();
					throw new Exception("syntax error");
				}
			}
		}

		public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserAppMemberSetConstraints[] cnstSets, SortToken queryptr)
		{
			lock (SyncRoot)
			{
				var retres = new List<ConstraintsPtr>();
				// Each constraint set is counted on its own, and only sets with at least one match
				// are reported by their index. With three sets where the second matches nothing,
				// the result holds pointers for index 0 and index 2.
				for (int u = 0; u < cnstSets.Length; u++)
				{
					var constraints = cnstSets[u];
					var r = DataList.Where(d =>
					(constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true) &&
					(constraints.UserIDWrap != null ? (d.UserID == constraints.UserIDWrap.KeyValue) : true));
					if (queryptr == null)
					{
						var count = r.Count();
						if (count > 0) retres.Add(new ConstraintsPtr { FkeysIndex = u, ItemCount = count });
					}
					else
					{
						var provider = queryptr.Provider as UserAppMemberRepoBase.QueryProvider;
						// The same provider is reused for every set, so Source is reassigned
						// before each GenQuery call.
						provider.Source = r;
						r = provider.GenQuery(cntx, null, out bool analyz);
						if (analyz)
						{
							var count = r.Count();
							if (count > 0) retres.Add(new ConstraintsPtr { FkeysIndex = u, ItemCount = count });
						}
						else throw new Exception("syntax error");
					}
				}
				return retres.ToArray();
			}
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="queryptr">Null query returns all items</param>
		/// <param name="maxcount">Maximum number of items to be returned</param>
		/// <returns>Returns found collection</returns>
		public override IEnumerable<UserAppMember> RepoConstraintQuery(CallContext cntx, UserAppMemberSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
		}
		/// <summary>
		/// Combines the constraint filter with the optional provider query; shallowCopy picks
		/// stored instances or copies as in _Query.
		/// </summary>
		private IEnumerable<UserAppMember> _ConstraintQuery(CallContext cntx, UserAppMemberSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			lock (SyncRoot)
			{
				if (queryptr == null)
				{
					var r = DataList.Where(d =>
						(constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) &&
						(constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)
					).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
					if (maxcount != null) r = r.Take(maxcount.Value);
					return r.ToList();
				}
				else
				{
					var r = DataList.Where(d =>
						(constraints.ApplicationIDWrap != null ? d.ApplicationID == constraints.ApplicationIDWrap.KeyValue : true) &&
						(constraints.UserIDWrap != null ? d.UserID == constraints.UserIDWrap.KeyValue : true)
					);
					var provider = queryptr.Provider as UserAppMemberRepoBase.QueryProvider;
					provider.Source = r;
					r = provider.GenQuery(cntx, null, out bool analyz);

					if (analyz)
					{
						if (maxcount != null) r = r.Take(maxcount.Value);
						return r.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
					}
					throw new Exception("syntax error");
				}
			}
		}

		/// <summary>
		///  Returned objects contain also root object, all well functions may be called like RepoGetPageItems and dependon, dependent etc and all local values of root object are set as well
		/// </summary>
		/// <param name="cntx">CallContext includes timezone etc.</param>
		/// <param name="queryptr">Null query returns all items</param>
		/// <param name="maxcount">Maximum number of items to be returned</param>
		/// <returns>Returns found collection</returns>
		public override IEnumerable<UserAppMember> RepoConstraintQueryAll(CallContext cntx, UserAppMemberSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
		}

		/// <summary>
		///  here field section//
		/// </summary>
		/// <param name="pagesize"></param>
		/// <param name="queryptr"></param>
		/// <param name="prevlast"></param>
		/// <returns></returns>
		public override UserAppMemberPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserAppMember prevlast, int? maxblocks = null)
		{
			// queryptr is used without a null check, so this method needs a query; prevlast is
			// passed on to GenQuery.
			lock (SyncRoot)
			{
				var r = DataList.Select(d => d);
				var provider = queryptr.Provider as UserAppMemberRepoBase.QueryProvider;
				provider.Source = r;
				r = provider.GenQuery(cntx, prevlast, out bool analyz);
				if (!analyz) throw new Exception("syntax error");
				var totalcount = (int)r.Count();
				int numblocks, lastblocknum;
				bool isLastBlock;

				// With maxblocks set and more items than maxblocks full pages hold, exactly
				// maxblocks full pages are built and the block is not marked last. With 25 items,
				// pagesize 10 and maxblocks 2, two blocks of 10 are built.
				if (maxblocks != null)
				{
					if (totalcount > maxblocks.Value * pagesize)
					{
						numblocks = maxblocks.Value;
						lastblocknum = 0;
						isLastBlock = false;
					}
					else
					{
						lastblocknum = totalcount % pagesize;
						numblocks = lastblocknum != 0 ? totalcount / pagesize + 1 : totalcount / pagesize;
						isLastBlock = true;
					}
				}
				else
				{
					// Without that cap, every page is built and the last one holds the remainder.
					// With 25 items and pagesize 10, lastblocknum is 5 and numblocks is 3.
					lastblocknum = totalcount % pagesize;
					numblocks = lastblocknum != 0 ? totalcount / pagesize + 1 : totalcount / pagesize;
					isLastBlock = true;
				}

				var res = new UserAppMemberPageBlock();
				res.TotalEntities = totalcount;
				// TotalPages counts every page of the filtered result, whether or not a cap
				// limited numblocks.
				res.TotalPages = totalcount % pagesize == 0 ? totalcount / pagesize : totalcount / pagesize + 1;
				if (numblocks > 0)
				{
					var lst = new List<UserAppMember>();
					for (int j = 0; j < numblocks; j++)
					{
						// Only the final page uses the remainder size. In the 25 and 10 case the
						// pages span positions 0 to 9, 10 to 19 and 20 to 24.
						int localpagesize = (j < numblocks - 1) ? pagesize : (lastblocknum == 0 ? pagesize : lastblocknum);
						// lst gets two entries per page, first item then last item, each found by
						// position in the filtered sequence.
						lst.Add(j == 0
							? r.Take(1).Single().ShallowCopy(false, false)
							: r.Skip(j * pagesize).Take(1).Single().ShallowCopy(false, false));
						lst.Add(r.Skip(j * pagesize + localpagesize - 1).Take(1).Single().ShallowCopy(false, false));
					}
					var pages = new List<UserAppMemberPage>();
					// The pairs are read back two at a time, so page index j / 2 takes lst[j] as
					// first item and lst[j + 1] as last item.
					for (int j = 0; j < lst.Count; j = j + 2)
					{
						var block = new UserAppMemberPage(0);
						block.Index_ = j / 2;
						block.FirstItem = lst[j];
						block.LastItem = lst[j + 1];
						pages.Add(block);
					}
					res.IsLastBlock = isLastBlock;
					// lst holds two entries per page, so this compares twice the page count
					// against maxblocks.
					if (maxblocks != null && !res.IsLastBlock) res.IsLastBlock = lst.Count < maxblocks.Value;
					if (res.IsLastBlock && pages.Count > 0) pages[pages.Count - 1].IsLastPage = true;
					res.Pages = pages.ToArray();
					res.BlockCount = pages.Count;
				}
				else
				{
					// An empty result still returns one blank page, with BlockCount 0 and
					// IsLastBlock true.
					res.BlockCount = 0;
					res.IsLastBlock = true;
					res.Pages = new UserAppMemberPage[] { new UserAppMemberPage(0) };
				}
				return res;
			}
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="pagesize"></param>
		/// <param name="queryptr"></param>
		/// <param name="prevlast"></param>
		/// <returns></returns>
		public override IEnumerable<UserAppMember> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserAppMember prevlast)
		{
			lock (SyncRoot)
			{
				var r = DataList.Select(d => d);
				var provider = queryptr.Provider as UserAppMemberRepoBase.QueryProvider;
				provider.Source = r;
				// queryptr must not be null, and prevlast is handed to GenQuery in the same way as
				// in RepoGetPageBlocks.
				r = provider.GenQuery(cntx, prevlast, out bool analyz);
				if (!analyz) throw new Exception("syntax error");

				// The first pagesize items are materialized under the lock; the copying Select
				// that follows is deferred and runs when the caller enumerates.
				var selected = r.Count() > pagesize ? r.Select(d => d).Take(pagesize).ToList() : r.ToList();
				return selected.Select(d => d.ShallowCopy(false, false));
			}
		}
	}
}
