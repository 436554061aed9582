/*
 * Keeps UserAssociation records in memory, keyed by the triple FromUserID, ToUserID and TypeID, in
 * one static list that every instance shares and that one static lock guards. A write goes through
 * RepoAddOrUpdate. It first saves any linked association type or user that is changed or not yet
 * persisted through that type's own repository, then copies the saved IDs back. Next it checks
 * those foreign keys against UserAssociationTypeRepo.DataList and UserRepo.DataList, truncates
 * dates to UTC milliseconds, and then inserts a copy or merges into the stored item. Most reads
 * hand back ShallowCopy results, while RepoQuery and RepoConstraintQuery give back the stored
 * objects themselves. Sorted and paged queries pass the list to the SortToken's QueryProvider,
 * which must report a local query; InitRelationship must run after the list is filled to attach
 * the lazy loaders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	public class UserAssociationRepo: UserAssociationRepoBase
	{
		/// <summary>
		/// Static, so a single lock covers every instance; all public reads and writes of the list
		/// below take it.
		/// </summary>
		private static object SyncRoot = new Object();
		/// <summary>
		/// Stays null until DataList is first read; InitRelationship and ResetRelationship do
		/// nothing while it is null.
		/// </summary>
		internal static List<UserAssociation> _dataList = null;

		/// <summary>
		/// Creates the list on first access; the null check and assignment are not inside SyncRoot.
		/// </summary>
		internal static List<UserAssociation> DataList
		{
			get { return (_dataList ?? (_dataList = new List<UserAssociation>())); }
		}
		
		#region relationship initializor (and others if any)
		
		
		
		/// <summary>
		/// Gives each stored item three loader delegates that find its type and its two users by ID
		/// in the other repositories' lists. Each key is copied into a local first, so a loader
		/// keeps looking up the ID the item had when this ran, even if the item's field changes
		/// later. SingleOrDefault inside a loader throws if two records in the target list share
		/// that ID.
		/// </summary>
		internal static void InitRelationship()
		{
			if(_dataList == null)
				return;
			
			foreach (var entity in _dataList.Select(d => d))
			{
				var e_TypeID = entity.TypeID;
				entity.AutoLoadUserAssociationTypeRef = () => UserAssociationTypeRepo.DataList.Where(d => d.ID == e_TypeID)
					.SingleOrDefault()
					;
				var e_FromUserID = entity.FromUserID;
				entity.AutoLoadUser_FromUserID = () => UserRepo.DataList.Where(d => d.ID == e_FromUserID)
					.SingleOrDefault()
					;
				var e_ToUserID = entity.ToUserID;
				entity.AutoLoadUser_ToUserID = () => UserRepo.DataList.Where(d => d.ID == e_ToUserID)
					.SingleOrDefault()
					;

				// Set to null here, as at every other place in this class where an item's links,
				// key or flags are rewritten.
				entity.DistinctString = null;
			}
		}

		/// <summary>
		/// Drops both the loaded navigation objects and the loader delegates from every stored
		/// item, so no item keeps references into UserRepo or UserAssociationTypeRepo;
		/// InitRelationship must run again to restore lazy loading.
		/// </summary>
		internal static void ResetRelationship()
		{
			if(_dataList == null)
				return;
			
			foreach (var entity in _dataList.Select(d => d))
			{
				entity.DistinctString = null;	
				entity.UserAssociationTypeRef = null;
				entity.AutoLoadUserAssociationTypeRef = null;
				entity.DistinctString = null;	
				entity.User_FromUserID = null;
				entity.AutoLoadUser_FromUserID = null;
				entity.DistinctString = null;	
				entity.User_ToUserID = null;
				entity.AutoLoadUser_ToUserID = null;
			}
		}
		#endregion relationship initializor
		
		
		#region GraphQL members


		public override string NextJoin(string membname, string psetid)
		{
			return null;
		}
		#endregion GraphQL members
		
		
		#region IStoreRepo members



		/// <summary>
		/// Reports the store as present in every case; the list is created on its first use.
		/// </summary>
		public override bool RepoDoesExist(CallContext cntx)
		{
			return true;
		}
		
		/// <summary>
		/// The whole save, including the nested saves of linked types and users, runs while this
		/// class's SyncRoot is held.
		/// </summary>
		public override UserAssociationUpdateResult RepoAddOrUpdate(CallContext cntx, UserAssociation entity)
		{
			lock(SyncRoot)
			{
				return _repoAddOrUpdate(cntx, entity);
			}
		}

		/*
		 * adjust local DateTime to "Floating Time" to solve date time format mismatch
		 * Floating Time is time adjusted to Utc, e.g. 2005-09-23T01:45:06.418+09:00
		 * ==> 2005-09-23T01:45:06.418+00:00
		 */
		public static void NormalizeDateTime(UserAssociation entity)
		{
			// Worked example: a local value of 10:45:06.4187 at +09:00 becomes 01:45:06.4187 UTC,
			// is written as "… 01:45:06.418" (the fff format drops the last digits rather than
			// rounding), and is parsed back as 01:45:06.418 with Kind Utc. A value of Kind
			// Unspecified is treated as local by ToUniversalTime.
			DateTime datetime = entity.CreateDate;
			if (datetime.Kind != DateTimeKind.Utc)
				datetime = datetime.ToUniversalTime();
			string sdstr = datetime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
			// Parsing with an explicit +00:00 offset gives a local-kind DateTime, and
			// ToUniversalTime turns it back into the same instant with Kind Utc.
			entity.CreateDate = DateTime.Parse(sdstr + "+00:00").ToUniversalTime();

			// The nullable dates are rewritten only when they hold a value; null stays null.
			if(entity.LastAssoc != null) {
				datetime = (DateTime)entity.LastAssoc;
				if (datetime.Kind != DateTimeKind.Utc)
					datetime = datetime.ToUniversalTime();
				sdstr = datetime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
				entity.LastAssoc = DateTime.Parse(sdstr + "+00:00").ToUniversalTime();
			}

			if(entity.LastInteract != null) {
				datetime = (DateTime)entity.LastInteract;
				if (datetime.Kind != DateTimeKind.Utc)
					datetime = datetime.ToUniversalTime();
				sdstr = datetime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
				entity.LastInteract = DateTime.Parse(sdstr + "+00:00").ToUniversalTime();
			}
		}
		
		/// <summary>
		/// Linked objects are saved first, so their final IDs are known before the foreign-key
		/// checks run. Every early return in this method skips the flag reset at its end, so the
		/// caller's entity keeps IsPersisted, IsEntityChanged and its modified flags as they were.
		/// </summary>
		private UserAssociationUpdateResult _repoAddOrUpdate(CallContext cntx, UserAssociation entity)
		{
			var updateStatus = new UserAssociationUpdateResult() { UpdatedItem = entity };

			// The linked type is saved only when it has changes or has never been persisted; an
			// untouched reference is left alone.
			if (entity.UserAssociationTypeRef != null && (entity.UserAssociationTypeRef.IsEntityChanged || !entity.UserAssociationTypeRef.IsPersisted))
			{
				var repo = RDBContext.CreateUserAssociationTypeRepo();
				var r = repo.RepoAddOrUpdate(cntx, entity.UserAssociationTypeRef);
				
				// On a conflict, or when the type repository returns no item, the result reports
				// DependentFail and names this association (not the type) as the ConflictItem.
				if (r.ConflictItem != null || r.UpdatedItem == null)
				{
					updateStatus.OpStatus |= (int)CallResultStatus.DependentFail;
					updateStatus.ConflictItem = entity;
					return updateStatus;
				}

				// Any one of these four bits in the type save's status stops the save; its full
				// status is passed back in RelatedOpStatus for the caller to inspect.
				if ((r.OpStatus & (int) UserAssociationTypeUpdateResult.ResultStatus.Error) != 0 ||
					(r.OpStatus & (int) UserAssociationTypeUpdateResult.ResultStatus.ConstraintViolation) != 0 ||
					(r.OpStatus & (int) UserAssociationTypeUpdateResult.ResultStatus.DependentFail) != 0 ||
					(r.OpStatus & (int) UserAssociationTypeUpdateResult.ResultStatus.KeyViolation) != 0)
				{
					updateStatus.OpStatus |= (int) CallResultStatus.DependentFail;
					updateStatus.RelatedOpStatus = r.OpStatus;
					return updateStatus;
				}

				// The saved type's ID replaces TypeID. ModifiedRelational is set only when the ID
				// really changed and the type save reported CascadeModified.
				if(entity.TypeID != r.UpdatedItem.ID)
				{
					entity.TypeID = r.UpdatedItem.ID;
					if ((r.OpStatus & (int) UserAssociationTypeUpdateResult.ResultStatus.CascadeModified) != 0)
						updateStatus.OpStatus |= (int) CallResultStatus.ModifiedRelational;
				}
			}
		
			// Same steps as for the type, applied to the sending user, with FromUserID taking the
			// saved user's ID.
			if (entity.User_FromUserID != null && (entity.User_FromUserID.IsEntityChanged || !entity.User_FromUserID.IsPersisted))
			{
				var repo = RDBContext.CreateUserRepo();
				var r = repo.RepoAddOrUpdate(cntx, entity.User_FromUserID);
				
				if (r.ConflictItem != null || r.UpdatedItem == null)
				{
					updateStatus.OpStatus |= (int)CallResultStatus.DependentFail;
					updateStatus.ConflictItem = entity;
					return updateStatus;
				}

				if ((r.OpStatus & (int) UserUpdateResult.ResultStatus.Error) != 0 ||
					(r.OpStatus & (int) UserUpdateResult.ResultStatus.ConstraintViolation) != 0 ||
					(r.OpStatus & (int) UserUpdateResult.ResultStatus.DependentFail) != 0 ||
					(r.OpStatus & (int) UserUpdateResult.ResultStatus.KeyViolation) != 0)
				{
					updateStatus.OpStatus |= (int) CallResultStatus.DependentFail;
					updateStatus.RelatedOpStatus = r.OpStatus;
					return updateStatus;
				}

				if(entity.FromUserID != r.UpdatedItem.ID)
				{
					entity.FromUserID = r.UpdatedItem.ID;
					if ((r.OpStatus & (int) UserUpdateResult.ResultStatus.CascadeModified) != 0)
						updateStatus.OpStatus |= (int) CallResultStatus.ModifiedRelational;
				}
			}
		
			// Same steps again for the receiving user, with ToUserID taking the saved ID.
			if (entity.User_ToUserID != null && (entity.User_ToUserID.IsEntityChanged || !entity.User_ToUserID.IsPersisted))
			{
				var repo = RDBContext.CreateUserRepo();
				var r = repo.RepoAddOrUpdate(cntx, entity.User_ToUserID);
				
				if (r.ConflictItem != null || r.UpdatedItem == null)
				{
					updateStatus.OpStatus |= (int)CallResultStatus.DependentFail;
					updateStatus.ConflictItem = entity;
					return updateStatus;
				}

				if ((r.OpStatus & (int) UserUpdateResult.ResultStatus.Error) != 0 ||
					(r.OpStatus & (int) UserUpdateResult.ResultStatus.ConstraintViolation) != 0 ||
					(r.OpStatus & (int) UserUpdateResult.ResultStatus.DependentFail) != 0 ||
					(r.OpStatus & (int) UserUpdateResult.ResultStatus.KeyViolation) != 0)
				{
					updateStatus.OpStatus |= (int) CallResultStatus.DependentFail;
					updateStatus.RelatedOpStatus = r.OpStatus;
					return updateStatus;
				}

				if(entity.ToUserID != r.UpdatedItem.ID)
				{
					entity.ToUserID = r.UpdatedItem.ID;
					if ((r.OpStatus & (int) UserUpdateResult.ResultStatus.CascadeModified) != 0)
						updateStatus.OpStatus |= (int) CallResultStatus.ModifiedRelational;
				}
			}
		
			// All three foreign keys must exist in the other lists after the linked saves. With
			// IgnoreInvalideItems the method returns FKeyInvalidRef without storing anything;
			// otherwise it throws. SingleOrDefault also throws if two types share the ID.
			if (UserAssociationTypeRepo.DataList.Where(d => d.ID == entity.TypeID).SingleOrDefault() == null)
			{
				if(cntx.IgnoreInvalideItems)
				{
					updateStatus.OpStatus |= (int) CallResultStatus.FKeyInvalidRef;
					return updateStatus;
				}
				else
					throw new Exception("Foreign key invalid!");
			}

			// Sending user must exist in UserRepo.DataList, handled as for the type above.
			if (UserRepo.DataList.Where(d => d.ID == entity.FromUserID).SingleOrDefault() == null)
			{
				if(cntx.IgnoreInvalideItems)
				{
					updateStatus.OpStatus |= (int) CallResultStatus.FKeyInvalidRef;
					return updateStatus;
				}
				else
					throw new Exception("Foreign key invalid!");
			}

			// Receiving user must exist in UserRepo.DataList, handled as for the type above.
			if (UserRepo.DataList.Where(d => d.ID == entity.ToUserID).SingleOrDefault() == null)
			{
				if(cntx.IgnoreInvalideItems)
				{
					updateStatus.OpStatus |= (int) CallResultStatus.FKeyInvalidRef;
					return updateStatus;
				}
				else
					throw new Exception("Foreign key invalid!");
			}

			// round datetimes
			NormalizeDateTime(entity);

			// cleanup
			entity.NormalizeValues();
			
			// Finds the stored item with the same key triple; SingleOrDefault throws if two stored
			// items share it.
			var tent = DataList.Where(d => d.FromUserID == entity.FromUserID
			                               && d.ToUserID == entity.ToUserID
			                               && d.TypeID == entity.TypeID
			).SingleOrDefault();
			if (tent == null)
			{
				// An empty FromUserID or ToUserID gets a new GUID string only on this insert path,
				// after the key lookup above has run.
				if(string.IsNullOrEmpty(entity.FromUserID))
					entity.FromUserID = System.Guid.NewGuid().ToString();

				if(string.IsNullOrEmpty(entity.ToUserID))
					entity.ToUserID = System.Guid.NewGuid().ToString();

				// The list holds the object ShallowCopy returns, not the caller's entity, so the
				// two are separate objects from here on.
				tent = entity.ShallowCopy(false, false);
				DataList.Add(tent);

				// The inserted item gets the same lazy loaders InitRelationship would give it,
				// with the keys it has at insert time.
				var e_TypeID = tent.TypeID;
				tent.AutoLoadUserAssociationTypeRef = () => UserAssociationTypeRepo.DataList.Where(d => d.ID == e_TypeID)
					.SingleOrDefault()
					;
				var e_FromUserID = tent.FromUserID;
				tent.AutoLoadUser_FromUserID = () => UserRepo.DataList.Where(d => d.ID == e_FromUserID)
					.SingleOrDefault()
					;
				var e_ToUserID = tent.ToUserID;
				tent.AutoLoadUser_ToUserID = () => UserRepo.DataList.Where(d => d.ID == e_ToUserID)
					.SingleOrDefault()
					;
				// The stored copy starts out persisted and unchanged.
				tent.IsPersisted = true;
				tent.IsEntityChanged = false;
				tent.DistinctString = null;
				updateStatus.OpStatus |= (int) ResultStatus.Inserted;
				// The event is raised with the caller's entity, not with the stored copy.
				RDBContext.OnEntityUpdated(EntitySetType.UserAssociation, updateStatus.OpStatus, entity);
			}
			else
			{
				// Only these six value-field flags count as a change; key fields are not part of
				// the test.
				var isModified = 
					entity.IsAssocCountModified ||
					entity.IsAssocMemoModified ||
					entity.IsInteractCountModified ||
					entity.IsLastAssocModified ||
					entity.IsLastInteractModified ||
					entity.IsVotesModified;

				// An existing key may be written when the caller's entity is already persisted,
				// when OverrideExisting is set, or when no field is flagged. Example: a new,
				// unpersisted entity with AssocCount changed that matches a stored key, with
				// OverrideExisting false, leads to Error or an exception.
				if(entity.IsPersisted || cntx.OverrideExisting || !isModified)
				{
					// Walks the list by key to reach the same stored item that tent already refers
					// to.
					for(int i = 0; i < DataList.Count; i++)
						if (DataList[i].FromUserID == entity.FromUserID
						    && DataList[i].ToUserID == entity.ToUserID
						    && DataList[i].TypeID == entity.TypeID
						)
						{
							if(isModified)
							{
								// need to update assoc memo
								if (!entity.IsAssocMemoLoaded)
									entity.AssocMemo = tent.AssocMemo;

								
								// When the caller never loaded AssocMemo, it was copied from the
								// stored item just before this call, so the merge does not
								// overwrite the stored memo with an unloaded value.
								UserAssociation.MergeChanges(entity, DataList[i]);
							
								// clear modified flags
								tent.IsAssocCountModified = false;
								tent.IsAssocMemoModified = false;
								tent.IsInteractCountModified = false;
								tent.IsLastAssocModified = false;
								tent.IsLastInteractModified = false;
								tent.IsVotesModified = false;
								
								// Updated is reported, and the event raised, only when at least
								// one flagged field was merged.
								updateStatus.OpStatus |= (int) ResultStatus.Updated;
								RDBContext.OnEntityUpdated(EntitySetType.UserAssociation, updateStatus.OpStatus, entity);
							}
							else
								if((updateStatus.OpStatus & (int) ResultStatus.Ignored) == 0)
									updateStatus.OpStatus |= (int) ResultStatus.NotFoundInDb;
							// Stops at the first item with a matching key.
							break;
						}
				}
				else
				{
					// With IgnoreInvalideItems, the Error bit is set and control falls through to
					// the flag reset below; otherwise the method throws.
					if(cntx.IgnoreInvalideItems)
						updateStatus.OpStatus |= (int) ResultStatus.Error;
					else					
						throw new Exception("Overwriting existing entity is not allowed");
				}
			}

			// Reached after an insert, an update, an unflagged match and an ignored error alike.
			// In each of these cases the caller's entity ends up marked persisted, unchanged and
			// with all six modified flags cleared.
			entity.IsPersisted = true;
			entity.IsEntityChanged = false;
			entity.DistinctString = null;
			
			entity.IsAssocCountModified = false;
			entity.IsAssocMemoModified = false;
			entity.IsInteractCountModified = false;
			entity.IsLastAssocModified = false;
			entity.IsLastInteractModified = false;
			entity.IsVotesModified = false;
			return updateStatus;
		}
		
		/// <summary>
		/// Removal runs under SyncRoot, like the save.
		/// </summary>
		public override void RepoRemove(CallContext cntx, UserAssociation entity)
		{
			lock(SyncRoot)
			{
				_repoRemove(cntx, entity);
			}
		}
		
		/// <summary>
		/// Removes only the first item that matches the key triple. If no item matches, nothing
		/// changes and no event is raised.
		/// </summary>
		private void _repoRemove(CallContext cntx, UserAssociation entity)
		{
			var index = -1;
			for(int i = 0; i < DataList.Count; i++)
				if (DataList[i].FromUserID == entity.FromUserID
				    && DataList[i].ToUserID == entity.ToUserID
				    && DataList[i].TypeID == entity.TypeID
				)
				{
					index = i;
					break;
				}
			
			if (index != -1)
			{
				// The stored item's loaders are cleared before it leaves the list, so it holds no
				// delegates into the other repositories.
				DataList[index].AutoLoadUserAssociationTypeRef = null;
				DataList[index].AutoLoadUser_FromUserID = null;
				DataList[index].AutoLoadUser_ToUserID = null;
				DataList.RemoveAt(index);
				// The event is raised with the caller's entity and the Deleted status only.
				RDBContext.OnEntityUpdated(EntitySetType.UserAssociation, (int) ResultStatus.Deleted, entity);
			}
		}

		#region entity finders

		/// <summary>
		/// Returns a ShallowCopy of the match, or null when the key is absent; it throws if two
		/// stored items share the key.
		/// </summary>
		public override UserAssociation RepoLookupByKey(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID)
		{
			lock(SyncRoot)
			{
				return DataList.Where(d => 
				                      d.FromUserID == _FromUserID && d.ToUserID == _ToUserID && d.TypeID == _TypeID
					
				                      ).Select(d => 
				                          d.ShallowCopy(false, false)).SingleOrDefault();
			}
		}

		/// <summary>
		/// Loads one item by key, then its memo, then its referenced objects, then its dependents.
		/// Each of the calls it makes takes SyncRoot separately, so the lock is not held across the
		/// whole graph load.
		/// </summary>
		public override UserAssociation RepoLoadEntityGraphRecurs(CallContext cntx,
		                                                          string _FromUserID, string _ToUserID, int _TypeID, 
		                                                          EntitySetType[] excludedSets,
		                                                          EntitySetRelation[] futherDrillSets)
		{
			// The lookup may return null, in which case null is returned.
			var entity = this.RepoLookupByKey(cntx, _FromUserID, _ToUserID, _TypeID);
			if (entity == null)
				return null;

			// Item1 is null if the record was removed between the lookup and this call.
			entity.AssocMemo = this.RepoLoadEntityAssocMemo(cntx, _FromUserID, _ToUserID, _TypeID).Item1;
			entity.IsAssocMemoLoaded = true;
			this.RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
			this.RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
			return entity;
		}
		
		/// <summary>
		/// Uses the same triple filter as RepoLookupByKey but returns a list of copies, which is
		/// empty when nothing matches.
		/// </summary>
		public override List<UserAssociation> RepoLookupByNature(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID)
		{
			lock(SyncRoot)
			{
				return DataList.Where(d => 
				                      d.FromUserID == _FromUserID && d.ToUserID == _ToUserID && d.TypeID == _TypeID
					
				                      ).Select(d => 
				                          d.ShallowCopy(false, false)).ToList();
			}
		}

		/// <summary>
		/// Item2 is false when no record has the key, and Item1 is then null.
		/// </summary>
		public override Tuple<string, bool> RepoLoadEntityAssocMemo(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID)
		{

			lock(SyncRoot)
			{
				UserAssociation entity = DataList.Where(d => 
				                                        d.FromUserID == _FromUserID && d.ToUserID == _ToUserID && d.TypeID == _TypeID
				
				                                        ).SingleOrDefault();
				
				if (entity == null)
					return new Tuple<string, bool>(null, false);

				return new Tuple<string, bool>(entity.AssocMemo, true);
			}
		}
		
		/// <summary>
		/// Writes the memo straight onto the stored item, and does nothing if the key is absent. No
		/// modified flag is set and no event is raised.
		/// </summary>
		public override void RepoUpdateEntityAssocMemo(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID, string data)
		{
			lock(SyncRoot)
			{
				UserAssociation entity = DataList.Where(d => 
				                                        d.FromUserID == _FromUserID && d.ToUserID == _ToUserID && d.TypeID == _TypeID
				
				                                        ).SingleOrDefault();
				if (entity != null)
				{
					entity.AssocMemo = data;
				}
			}
		}

		#endregion entity finders
		
		#region upper navx loaders

		/// <summary>
		/// Reads from UserAssociationTypeRepo.DataList while holding only this class's SyncRoot,
		/// and returns a copy or null.
		/// </summary>
		public override UserAssociationType LoadUpperUserAssociationTypeRef(CallContext cntx, UserAssociation entity)
		{
			lock(SyncRoot)
			{
				return UserAssociationTypeRepo.DataList.Where(d => 
				                                              d.ID == entity.TypeID
				                                              ).Select(d => 
				                          d.ShallowCopy(false, false)).SingleOrDefault();
			}
		}

		/// <summary>
		/// Looks up the sender by FromUserID in UserRepo.DataList and returns a copy or null.
		/// </summary>
		public override User LoadUpperUser_FromUserID(CallContext cntx, UserAssociation entity)
		{
			lock(SyncRoot)
			{
				return UserRepo.DataList.Where(d => 
				                               d.ID == entity.FromUserID
				                               ).Select(d => 
				                          d.ShallowCopy(false, false)).SingleOrDefault();
			}
		}

		/// <summary>
		/// Looks up the receiver by ToUserID in UserRepo.DataList and returns a copy or null.
		/// </summary>
		public override User LoadUpperUser_ToUserID(CallContext cntx, UserAssociation entity)
		{
			lock(SyncRoot)
			{
				return UserRepo.DataList.Where(d => 
				                               d.ID == entity.ToUserID
				                               ).Select(d => 
				                          d.ShallowCopy(false, false)).SingleOrDefault();
			}
		}
		
		
		#endregion upper navx loaders


		#region navx loaders

		
		/// <summary>
		/// For each reference whose set type is not excluded, it fills a missing reference,
		/// recurses into that object's own references, and, when futherDrillSets lists that type,
		/// loads the object's dependents too. Example: with no exclusions and a User drill entry
		/// whose RelatedSets is {X}, each user's dependents are loaded with exclusions
		/// {UserAssociation, X}.
		/// </summary>
		public void RepoLoadDependOnsRecurs(CallContext cntx,
		                                    UserAssociation entity,
		                                    EntitySetType[] excludedSets,
		                                    EntitySetRelation[] futherDrillSets)
		{
			if(entity == null)
				return;
			
				
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.UserAssociationType)) 
			{
				var repo = new UserAssociationTypeRepo();
				// A reference the caller already set is kept; it is not reloaded.
				if (entity.UserAssociationTypeRef == null)
					entity.UserAssociationTypeRef = LoadUpperUserAssociationTypeRef(cntx, entity);
				// The reference may still be null here when no type has the key.
				repo.RepoLoadDependOnsRecurs(cntx, entity.UserAssociationTypeRef, 
				                             excludedSets, futherDrillSets);

				if(futherDrillSets != null)
				{
					var fset = futherDrillSets.Where(d => d.SetType == EntitySetType.UserAssociationType).SingleOrDefault();
			
					if (fset != null)
					{
						// A new list is built, so the caller's excludedSets array is not changed.
						// Adding UserAssociation keeps the dependents load from coming back into
						// this set.
						var newExclSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						newExclSets.Add(EntitySetType.UserAssociation);
						if (fset.RelatedSets != null && fset.RelatedSets.Length > 0)
							newExclSets.AddRange(fset.RelatedSets);
						repo.RepoLoadDependentsRecurs(cntx, entity.UserAssociationTypeRef, 
						              newExclSets.ToArray(), futherDrillSets);
					}
				}
			}
		
			// The sending user and the receiving user are both gated by the same User exclusion,
			// so excluding User skips both.
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.User)) 
			{
				var repo = new UserRepo();
				if (entity.User_FromUserID == null)
					entity.User_FromUserID = LoadUpperUser_FromUserID(cntx, entity);
				repo.RepoLoadDependOnsRecurs(cntx, entity.User_FromUserID, 
				                             excludedSets, futherDrillSets);

				if(futherDrillSets != null)
				{
					var fset = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
			
					if (fset != null)
					{
						var newExclSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						newExclSets.Add(EntitySetType.UserAssociation);
						if (fset.RelatedSets != null && fset.RelatedSets.Length > 0)
							newExclSets.AddRange(fset.RelatedSets);
						repo.RepoLoadDependentsRecurs(cntx, entity.User_FromUserID, 
						              newExclSets.ToArray(), futherDrillSets);
					}
				}
			}
		
			// Same steps for the receiving user; its drill entry is the same User entry used for
			// the sender.
			if(excludedSets == null || !excludedSets.Contains(EntitySetType.User)) 
			{
				var repo = new UserRepo();
				if (entity.User_ToUserID == null)
					entity.User_ToUserID = LoadUpperUser_ToUserID(cntx, entity);
				repo.RepoLoadDependOnsRecurs(cntx, entity.User_ToUserID, 
				                             excludedSets, futherDrillSets);

				if(futherDrillSets != null)
				{
					var fset = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
			
					if (fset != null)
					{
						var newExclSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						newExclSets.Add(EntitySetType.UserAssociation);
						if (fset.RelatedSets != null && fset.RelatedSets.Length > 0)
							newExclSets.AddRange(fset.RelatedSets);
						repo.RepoLoadDependentsRecurs(cntx, entity.User_ToUserID, 
						              newExclSets.ToArray(), futherDrillSets);
					}
				}
			}
		
		}
		
		// no dependents for this entity
		public void RepoLoadDependentsRecurs(CallContext cntx,
		                                     UserAssociation entity,
		                                     EntitySetType[] excludedSets,
		                                     EntitySetRelation[] futherDrillSets)
		{


		}
		#endregion navx loaders
		#endregion IStoreRepo members
		
		
		#region ILinqProvider members
		
		
		
		/// <summary>
		/// With no sort token it counts the whole list. Otherwise queryptr.Provider must be a
		/// UserAssociationRepoBase.QueryProvider, and a query it reports as not local throws
		/// "syntax error".
		/// </summary>
		public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
		{
			lock(SyncRoot)
			{
				IEnumerable<UserAssociation> query = DataList.Select(d => d);
		
				if(queryptr == null)
					return query.Count();
            
				var rootProvider = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
				// The list is attached as the provider's Source before GenQuery builds the query
				// on top of it.
				rootProvider.Source = query;
				bool isLocal;
				query = rootProvider.GenQuery(cntx, null, out isLocal);

				if(!isLocal)
					throw new Exception("syntax error");

				return query.Count();
			}
		}
				
		/// <summary>
		/// Returns the stored objects themselves rather than copies; RepoQueryAll is the copying
		/// variant.
		/// </summary>
		public override IEnumerable<UserAssociation> RepoQuery(
				CallContext cntx,
				SortToken queryptr, 
				int? maxcount = null
		)
		{
			return _Query(cntx, queryptr, maxcount, false);
		}
		
		/// <summary>
		/// The result is built with ToList while the lock is held; shallowCopy decides whether
		/// callers get stored objects or copies.
		/// </summary>
		private IEnumerable<UserAssociation> _Query(
				CallContext cntx,
				SortToken queryptr, 
				int? maxcount,
				bool shallowCopy
		)
		{
			lock(SyncRoot)
			{
				// The result is built into a list while the lock is held, so list changes from
				// other threads do not show up during enumeration.
				IEnumerable<UserAssociation> query = DataList.Select(d => d);
		
				if(queryptr == null)
				{
					// Without a sort token, maxcount takes the first items in list order.
					query = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);

					if(maxcount != null)
						return query.Take(maxcount.Value).ToList();
					else
						return query.ToList();
				}
            
				var rootProvider = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
				rootProvider.Source = query;
				bool isLocal;
				query = rootProvider.GenQuery(cntx, null, out isLocal);

				if(!isLocal)
					throw new Exception("syntax error");

				// Take runs after the provider's query, so the limit applies to the filtered and
				// ordered sequence.
				if(maxcount != null)
					query = query.Take(maxcount.Value);
				return query.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
			}
		}

        /// <summary>
        /// Same as RepoQuery, but every item returned is a ShallowCopy.
        /// </summary>
        public override IEnumerable<UserAssociation> RepoQueryAll(CallContext cntx,
        	SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, true);
        }

		/// <summary>
		/// A null wrap puts no filter on that key, so constraints with all three wraps null count
		/// the whole list (or the provider's result over it).
		/// </summary>
		public override long RepoConstraintQueryCount(CallContext cntx, 
		                                              UserAssociationSetConstraints constraints,
		                                              SortToken queryptr)
		{
			lock(SyncRoot)
			{
				var query = DataList.Where(d => 
				                           (constraints.FromUserIDWrap != null ? 
				                            d.FromUserID == constraints.FromUserIDWrap.KeyValue : true)
				                           && (constraints.ToUserIDWrap != null ? 
				                            d.ToUserID == constraints.ToUserIDWrap.KeyValue : true)
				                           && (constraints.TypeIDWrap != null ? 
				                            d.TypeID == constraints.TypeIDWrap.KeyValue : true)
				                           );
		
				if(queryptr == null)
				{
					return query.Count();
				}
            
				var rootProvider = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
				rootProvider.Source = query;
				bool isLocal;
				query = rootProvider.GenQuery(cntx, null, out isLocal);

				if(isLocal)
					return query.Count();

				throw new Exception("syntax error");
			}
		}
		
		/// <summary>
		/// Runs one count per constraint set and records only non-zero counts, with FkeysIndex
		/// giving the set's position in the input. Example: counts 2, 0 and 5 yield two entries,
		/// with FkeysIndex 0 and 2.
		/// </summary>
		public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx,
		                                              UserAssociationSetConstraints[] cnstSets,
		                                              SortToken queryptr)
        {
			lock(SyncRoot)
			{
				var result = new List<ConstraintsPtr>();
				for (int j = 0; j < cnstSets.Length; j++)
				{
					var constraints = cnstSets[j]; 
				
					// The lambda captures the loop-local constraints, and Count runs inside the
					// same pass, so each query uses its own set.
					var query = DataList.Where(d => 
				                           (constraints.FromUserIDWrap != null ? 
				                            d.FromUserID == constraints.FromUserIDWrap.KeyValue : true)
				                           && (constraints.ToUserIDWrap != null ? 
				                            d.ToUserID == constraints.ToUserIDWrap.KeyValue : true)
				                           && (constraints.TypeIDWrap != null ? 
				                            d.TypeID == constraints.TypeIDWrap.KeyValue : true)
				                          );
		
					if(queryptr == null)
					{
						var count = query.Count();
						if(count > 0)
							result.Add(new ConstraintsPtr() { FkeysIndex = j, ItemCount = count } );
					}
					else
					{
						var rootProvider = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
						rootProvider.Source = query;
						bool isLocal;
						query = rootProvider.GenQuery(cntx, null, out isLocal);

						if(isLocal)
						{
							var count = query.Count();
							if(count > 0)
								result.Add(new ConstraintsPtr() { FkeysIndex = j, ItemCount = count } );
						}
						else
							throw new Exception("syntax error");
					}
				}
            
				return result.ToArray();
			}
		}
		
		/// <summary>
		/// Returns stored objects; RepoConstraintQueryAll returns copies.
		/// </summary>
		public override IEnumerable<UserAssociation> RepoConstraintQuery(
                CallContext cntx,
				UserAssociationSetConstraints constraints,
                SortToken queryptr,
                int? maxcount = null
        )
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }

        /// <summary>
        /// Filters by the non-null key wraps, then optionally applies the provider query and
        /// maxcount, and builds a list under the lock.
        /// </summary>
        private IEnumerable<UserAssociation> _ConstraintQuery(
                CallContext cntx,
				UserAssociationSetConstraints constraints,
                SortToken queryptr,
                int? maxcount,
                bool shallowCopy
        )
        {
			lock(SyncRoot)
			{
				IEnumerable<UserAssociation> query;

				if (queryptr == null)
				{
					query = DataList.Where(d => 
				                           (constraints.FromUserIDWrap != null ? 
				                            d.FromUserID == constraints.FromUserIDWrap.KeyValue : true)
				                           && (constraints.ToUserIDWrap != null ? 
				                            d.ToUserID == constraints.ToUserIDWrap.KeyValue : true)
				                           && (constraints.TypeIDWrap != null ? 
				                            d.TypeID == constraints.TypeIDWrap.KeyValue : true)
					
				                          ).Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
					if(maxcount != null)
						return query.Take(maxcount.Value).ToList();
					else
						return query.ToList();
				}

				query = DataList.Where(d => 
				                           (constraints.FromUserIDWrap != null ? 
				                            d.FromUserID == constraints.FromUserIDWrap.KeyValue : true)
				                           && (constraints.ToUserIDWrap != null ? 
				                            d.ToUserID == constraints.ToUserIDWrap.KeyValue : true)
				                           && (constraints.TypeIDWrap != null ? 
				                            d.TypeID == constraints.TypeIDWrap.KeyValue : true)
					
				                );
			
				var rootProvider = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
				rootProvider.Source = query;
				bool isLocal;
				query = rootProvider.GenQuery(cntx, null, out isLocal);

				if(isLocal)
				{
					if(maxcount != null)
						query = query.Take(maxcount.Value);
					return query.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				}

				throw new Exception("syntax error");
			}
		}
        /// <summary>
        /// Copying variant of RepoConstraintQuery.
        /// </summary>
        public override IEnumerable<UserAssociation> RepoConstraintQueryAll(CallContext cntx,
				UserAssociationSetConstraints constraints, 
				SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
        }

        /// <summary>
        /// queryptr must not be null and pagesize must be above zero, since both are used directly.
        /// prevlast is passed to GenQuery so the provider can start the sequence after that item.
        /// </summary>
        public override UserAssociationPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize,
            SortToken queryptr, UserAssociation prevlast, int? maxblocks = null)
        {
			lock(SyncRoot)
			{
				var query = DataList.Select(d => d);

				var rootProvider = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
				rootProvider.Source = query;
				bool isLocal;
				query = rootProvider.GenQuery(cntx, prevlast, out isLocal);
				if (!isLocal)
					throw new Exception("syntax error");
			
				var totalcount = query.Count();

			
				int numPages;
				int numPageMod;
				int numPageCreate;
				bool isLastBlock;
				if (maxblocks != null)
				{
					// Example: 25 items, pagesize 10, maxblocks 2. Since 25 > 20, two full pages
					// are returned and the block is not the last one.
					if(totalcount > maxblocks.Value * pagesize)
					{
						numPages = maxblocks.Value;
						numPageMod = 0;
						isLastBlock = false;
					}
					else
					{
						// Example: 25 items, pagesize 10, no limit. Here numPageMod is 5 and
						// numPages is 3, the last page holding 5 items.
						numPageMod = totalcount % pagesize;
						numPages = numPageMod != 0 ? 
							totalcount / pagesize + 1 : 
							totalcount / pagesize;
						isLastBlock = true;
					}
				}
				else
				{
					numPageMod = totalcount % pagesize;
					numPages = numPageMod != 0 ? 
						totalcount / pagesize + 1 : 
						totalcount / pagesize;
					isLastBlock = true;
				}

				var result = new UserAssociationPageBlock();
				result.TotalEntities = totalcount;
				// TotalPages counts every page of the sequence, whatever the maxblocks limit.
				result.TotalPages = totalcount % pagesize == 0 ? 
					totalcount / pagesize : 
					totalcount / pagesize + 1;

				// numPages is zero only when the query yields no items.
				if (numPages > 0)
				{
					var pageBounds = new List<UserAssociation>();
					for (int i = 0; i < numPages; i++)
					{
						// Each page but the last takes pagesize items; the last takes the
						// remainder, or a full page when the count divides evenly.
						int toPick = i < numPages - 1 ? 
							pagesize : 
							(numPageMod == 0 ? pagesize : numPageMod);

						// Each page is stored as its first and last item only, read by position,
						// so pageBounds holds two entries per page.
						var p1 = (i == 0 ? 
						          query.Take(1).Single() : 
						          query.Skip(i * pagesize).Take(1).Single()
						         );
						pageBounds.Add(p1.ShallowCopy(false, false));

						// Example: on page 2 of 25 items with pagesize 10, toPick is 5, so the
						// last item sits at position 20 + 5 - 1 = 24.
						var p2 = (query.Skip(i * pagesize + toPick - 1).Take(1).Single());
						pageBounds.Add(p2.ShallowCopy(false, false));
					}

					var pages = new List<UserAssociationPage>();
					for (int i = 0; i < pageBounds.Count; i += 2)
					{
						var page = new UserAssociationPage();
						// Dividing by two turns the pageBounds position back into the page number.
						page.Index_ = i / 2;
						page.FirstItem = pageBounds[i];
						page.LastItem = pageBounds[i + 1];
				    
						pages.Add(page);
					}
				
					result.IsLastBlock = isLastBlock;
					// pageBounds has two entries per page, so this compares twice the page count
					// with maxblocks.
					if (maxblocks != null && !result.IsLastBlock)
						result.IsLastBlock = pageBounds.Count < maxblocks.Value;

					// Only the final page of a last block is flagged IsLastPage.
					if (result.IsLastBlock && pages.Count > 0)
						pages[pages.Count - 1].IsLastPage = true;
			    
					result.Pages = pages.ToArray();
					result.BlockCount = pages.Count;
				}
				else
				{
					result.BlockCount = 0;
					result.IsLastBlock = true;
					// An empty result still carries one blank page, with BlockCount 0.
					result.Pages = new UserAssociationPage[]{new UserAssociationPage()};
				}
			
				return	result;
			}
		}

        /// <summary>
        /// Returns at most pagesize items that follow prevlast in the provider's order. queryptr
        /// must not be null.
        /// </summary>
        public override IEnumerable<UserAssociation> RepoGetPageItems(CallContext cntx, int pagesize,
			SortToken queryptr, UserAssociation prevlast)
		{
			lock(SyncRoot)
			{
				var query = DataList.Select(d => d);

				var rootProvider = queryptr.Provider as UserAssociationRepoBase.QueryProvider;
				rootProvider.Source = query;
				bool isLocal;
				query = rootProvider.GenQuery(cntx, prevlast, out isLocal);
				if (!isLocal)
					throw new Exception("syntax error");
			
			
				// When the sequence has no more than pagesize items, it is returned whole.
				var items = query.Count() > pagesize ? 
					query.Select(d => d).Take(pagesize).ToList() :
					query.ToList();

				// This Select is lazy, so the copies are made when the caller enumerates the
				// result, after the lock has been released.
				return items.Select(d => d.ShallowCopy(false, false));
			}
		}
		#endregion ILinqProvider members	
		
	}
}
