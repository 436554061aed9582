using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
	/// <summary>
	/// A repo class is derived from another base class. The Repo class provides implementations for the
	/// C.R.U.D (create, retrieve, update and delete) operations on database tables or data views. 
	/// </summary>
	/// <remarks>
	/// Example : <c>ShortMessageAttachmentRepo repo = new ShortMessageAttachmentRepo();</c>
	/// </remarks>	
	public class ShortMessageAttachmentRepo : ShortMessageAttachmentRepoBase
	{

		#region Implemeting Abstract Methods

		#region Sync-Lock Helper Method

		/// <summary>
		/// Single lock shared by every instance of this repo; all reads and writes of DataList go
		/// through it, so two repo objects never interleave changes to the shared static list.
		/// </summary>
		private static Object SyncRoot = new Object();

		#endregion
		#region DataList Guarder
		
		internal static List<ShortMessageAttachment> _dataList = null;
		internal static List<ShortMessageAttachment> DataList
		{
			get
			{
				// Lazily creates the list on first access. Not locked itself, so callers are
				// expected to hold SyncRoot before touching it.
				return _dataList 
					?? ( _dataList = new List<ShortMessageAttachment>() );
			}
		}

		// Relations are initialized
		internal static void InitRelationship()
		{
			if (_dataList == null) return;
			// Each closure captures its own messageId copy, so the reference always resolves
			// against the MessageID the item had when relations were built, not a later value.
			foreach (var d in _dataList.Select(d => d))
			{
				var messageId = d.MessageID;
				// SingleOrDefault throws if two ShortMessage entries share an ID, so message IDs
				// must stay unique in ShortMessageRepo.DataList.
				d.AutoLoadShortMessageRef = () => ShortMessageRepo.DataList.Where(d2 => d2.ID == messageId).SingleOrDefault();
				d.DistinctString = null;
			}
		}

		// Relations are reset
		internal static void ResetRelationship()
		{
			if (_dataList == null) return;
			foreach (var d in _dataList.Select(d => d))
			{
				// Clearing the cached reference and the loader together lets stored items drop
				// their link to message objects; InitRelationship must run again before
				// AutoLoadShortMessageRef is used.
				d.DistinctString = null;
				d.ShortMessageRef = null;
				d.AutoLoadShortMessageRef = null;
			}
		}

		#endregion

		public override String NextJoin(String membname, String psetid)
		{
			return null;
		}

		public override bool RepoDoesExist(CallContext cntx)
		{
			return true;
		}


		//******************************************
		//* [S.U.D Operations]

		public override ShortMessageAttachmentUpdateResult RepoAddOrUpdate(
			CallContext cntx
			, ShortMessageAttachment entity
			)
		{
			////////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{
				return _repoAddOrUpdate(cntx
					, entity
					);
			}
		}

		public static void NormalizeDateTime(ShortMessageAttachment entity)
		{
			if (entity.DataLastModified.HasValue)
			{
				var dt = entity.DataLastModified.Value;
				// Local or unspecified times are converted first so every stored value is UTC.
				if (dt.Kind != DateTimeKind.Utc) dt = dt.ToUniversalTime();
				// Formatting to milliseconds and parsing back drops sub-millisecond ticks, e.g.
				// 12:00:00.1234567 becomes 12:00:00.123, so values compare equal after a round
				// trip through a store with millisecond precision.
				var str = dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
				// The explicit +00:00 offset makes Parse read the text as UTC; ToUniversalTime
				// then yields Kind Utc rather than local time.
				entity.DataLastModified = DateTime.Parse(str + "+00:00").ToUniversalTime();
			}
		}

		private ShortMessageAttachmentUpdateResult _repoAddOrUpdate(CallContext cntx
			, ShortMessageAttachment entity
			)
		{
			var result = new ShortMessageAttachmentUpdateResult();
			result.UpdatedItem = entity;

			//* Check FKey Constraints
			// References must exsit before adding. Check if there are 
			// virtual references, then call their add/update methods. 
			// That is: call his repo's Add/Update method,
			// check status/result to determin next step(if failed,
			// stop, if success, assign reference back and proceed).

			if (entity.ShortMessageRef != null 
				&& ( entity.ShortMessageRef.IsEntityChanged || ! entity.ShortMessageRef.IsPersisted )
				)
			{

				// The parent message is saved first so the attachment never refers to a message
				// that is not in the store.
				var repo_ShortMessageRef = this.RDBContext.CreateShortMessageRepo();
				var _1stepResult = repo_ShortMessageRef.RepoAddOrUpdate(
						cntx
						, entity.ShortMessageRef 
						);
			
				// A conflict or a missing result means the parent was not stored; the attachment
				// is returned as the conflict item and is not added.
				if (_1stepResult.ConflictItem != null
					|| ( _1stepResult.UpdatedItem == null ))
				{
					// Conflicts or failure
					result.OpStatus |= EntityOperationStatus.REF_FAILURE;
					result.ConflictItem = entity;
					return result;
				}

				// Any of these flags on the parent's result stops the save, and the parent's
				// status is passed back in RelatedOpStatus so the caller can see why. Flag 4096 is
				// tested the same way as the named flags.
				if ((( _1stepResult.OpStatus & EntityOperationStatus.NOT_UPDATED_RECENT ) != 0) /* Conflict */
					|| (( _1stepResult.OpStatus & EntityOperationStatus.INVALIDE_ITEM_IGNORED ) != 0) /* No: could not a valid 
						* reference to be ignored */
					|| (( _1stepResult.OpStatus & EntityOperationStatus.REF_FAILURE ) != 0) /* Same as this */
					|| (( _1stepResult.OpStatus & 4096 ) != 0)
					)
				{
					// Error or ignored
					result.OpStatus |= EntityOperationStatus.REF_FAILURE;
					result.RelatedOpStatus = _1stepResult.OpStatus;
					return result;
				}

				// The parent's repo may have assigned a new ID (for example one generated on
				// insert), so the foreign key is copied back before the existence check below.
				if (entity.MessageID != _1stepResult.UpdatedItem.ID)
				{
					entity.MessageID = _1stepResult.UpdatedItem.ID;
					// Overrideding happened in the ref's repo layer, tell him: no!
					if ((( _1stepResult.OpStatus & EntityOperationStatus.OVERRIDED ) != 0))
						result.OpStatus |= EntityOperationStatus.UPDATE_FAILURE; // For only the key field

				}
				
			}

			// Runs whether or not a parent reference was supplied, so an attachment is only ever
			// stored with a MessageID that matches an existing message.
			if (ShortMessageRepo.DataList.Where(d2 => d2.ID == entity.MessageID).SingleOrDefault() == null)
			{
				// Failed anyway
				if (cntx.IgnoreInvalideItems)
				{
					result.OpStatus |= EntityOperationStatus.INVALIDE_ITEM_IGNORED;
					return result; // Failed
				}
				// Without IgnoreInvalideItems a missing parent is an exception rather than a
				// status flag.
				throw new Exception("Foreign key invalid!");
			}

			// Dates are normalized before comparing or copying, so the stored copy and the
			// caller's entity carry the same value.
			NormalizeDateTime(entity);

			entity.NormalizeValues(); // To normalize empty strings to null,
				// because we save any string as null - in order to reduce
				// storage/space

			////////////////////////////////////
			// The current item in the underlying data storage
			var existing = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();
			if (existing == null)
			{
				// Add
				if (string.IsNullOrEmpty(entity.ID)) entity.ID = System.Guid.NewGuid().ToString();
				// A copy is stored rather than the caller's object, so later edits to the caller's
				// entity do not change the store until it is saved again.
				var item = entity.ShallowCopy(false, false);
				DataList.Add(item);
				// Must initialize virtual properties
				var messageId = item.MessageID;
				// The loader captures this item's MessageID, matching what InitRelationship sets
				// up for items loaded in bulk.
				item.AutoLoadShortMessageRef = () => ShortMessageRepo.DataList.Where(d => d.ID == messageId).SingleOrDefault();
				// The updated item is persisted from now on
				item.IsPersisted = true;
				item.IsEntityChanged = false;
				item.DistinctString = null;
				result.OpStatus |= EntityOperationStatus.INSERTED;
				// The event receives the caller's entity, not the stored copy.
				this.RDBContext.OnEntityUpdated(
					EntitySetType.ShortMessageAttachment
					, result.OpStatus
					, entity
					);
			}
			else
			{
				// Allow AddOrUpdate for only if the item does not conflict,
				// that is, 'entity' hold more fresh data than 'existing'
				bool ifUpdate = (entity.IsDataLastModifiedModified || entity.IsDataLinkModified || entity.IsDataMimeTypeModified) || entity.IsMsgDataModified;
				// An update is allowed when the entity came from the store, when the context
				// permits overwriting, or when nothing changed; an unpersisted entity with changes
				// that collides with an existing ID is treated as a conflict.
				if (entity.IsPersisted || cntx.OverrideExisting || ! ifUpdate )
				{
					for (int i = 0; i < DataList.Count; i++)
					{
						if (DataList[i].ID == entity.ID)
						{
							// IDs matched by ==, so this only differs if the comparison above ever
							// changes; it keeps the stored ID as authoritative.
							if (entity.ID != existing.ID)
							{
								entity.ID = existing.ID;
								result.OpStatus |= EntityOperationStatus.ID_OVERRIDED;
							}
							if (ifUpdate)
							{
								//* Avoid clear out properties that are not loaded 
								if ( ! entity.IsMsgDataLoaded ) entity.MsgData = existing.MsgData;

								//* Merge and update
								ShortMessageAttachment.MergeChanges(entity, existing);
								// The stored copy is marked clean after merging so its change
								// flags do not leak into the next save.
								existing.IsDataLastModifiedModified = false;
								existing.IsDataLinkModified = false;
								existing.IsDataMimeTypeModified = false;
								existing.IsMsgDataModified = false;
								result.OpStatus |= EntityOperationStatus.UPDATED;
								this.RDBContext.OnEntityUpdated(
									EntitySetType.ShortMessageAttachment
									, result.OpStatus
									, entity );
							}
							else if ((result.OpStatus & EntityOperationStatus.ID_OVERRIDED) == 0)
							{
								// NO_UPDATING_NEEDED is set only when neither a change nor an ID
								// override happened.
								result.OpStatus |= EntityOperationStatus.NO_UPDATING_NEEDED;
							}

							// IDs are unique, so the first match is the only one.
							break;
						} // end if key found
					} // end for each data-item
				}
				else
				{
					// Conflict
					if (cntx.IgnoreInvalideItems) result.OpStatus |= EntityOperationStatus.NOT_UPDATED_RECENT;
					else throw new Exception("Overwriting existing entity is not allowed");
				}
			} // end if-else data does not exsit

			// The updated item is persisted from now on
			entity.IsPersisted = true;
			// Runs for inserts, updates and ignored conflicts alike, so the caller's entity is
			// always marked persisted and clean on return unless an exception or early return
			// occurred.
			entity.IsEntityChanged = false;
			entity.DistinctString = null;
			entity.IsDataLastModifiedModified = false;
			entity.IsDataLinkModified = false;
			entity.IsDataMimeTypeModified = false;
			entity.IsMsgDataModified = false;

			return result; // Succeeded or updated
		}


		public override void RepoRemove(
			CallContext cntx
			, ShortMessageAttachment entity
			)
		{
			////////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{
				_repoRemove(cntx
					, entity
					);
			} // End lock
		}

		private void _repoRemove(CallContext cntx
			, ShortMessageAttachment entity
			)
		{
			int idx = -1;
			for (int i = 0; i < DataList.Count; i++)
			{
				if (DataList[i].ID == entity.ID)
				{
					idx = i;
					break; // Key should be unique
				}
			}
			// Removing an item that is not stored is a silent no-op; no event is raised.
			if (idx == -1) return; // Failed
			// The loader closure is cleared before removal so the removed item no longer holds a
			// path to message data.
			DataList[idx].AutoLoadShortMessageRef = null;
			DataList.RemoveAt(idx);
			this.RDBContext.OnEntityUpdated(
				EntitySetType.ShortMessageAttachment
				, EntityOperationStatus.DELETED
				, entity
				);
		}

		//******************************************
		//* [Single key query -] 

		public override ShortMessageAttachment RepoLookupByKey(CallContext cntx, String _ID )
		{
			ShortMessageAttachment item;

			////////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				// Returns a copy so callers cannot change stored data without going through an
				// update. Null when the ID is absent.
				item = DataList.Where(d => d.ID == _ID)
					.Select(d => d.ShallowCopy(false, false))
					.SingleOrDefault()
					;

			} // End lock

			return item;
		}

		public override ShortMessageAttachment RepoLoadEntityGraphRecurs(CallContext cntx, String _ID
			, EntitySetType[] excludedSets
			, EntitySetRelation[] futherDrillSets
			)
		{
			var entity = RepoLookupByKey(cntx, _ID);
			if (entity == null) return null;
			
			// Called outside the lock, so the item could be removed between the lookup and this
			// load.
			entity.MsgData = RepoLoadEntityMsgData(cntx, _ID).Item1; //* Yes! always 'LoadEntityGraph' shall do that
			entity.IsMsgDataLoaded = true;

			//* [depend ons]
			RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);

			//* [dependents] 
			RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
			

			return entity;
		}

		//******************************************
		//* [Multikey group query -] 

		public override List<ShortMessageAttachment> RepoLookupByNature(CallContext cntx, String _ID )
		{
			List<ShortMessageAttachment> items;

			////////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				items = DataList.Where(d => d.ID == _ID)
					.Select(d => d.ShallowCopy(false, false))
					.ToList()
					;

			} // End lock

			return items;
		}

		//******************************************
		//* [Class specific method -] 

		public override Tuple<byte[], bool> RepoLoadEntityMsgData(CallContext cntx, String _ID )
		{
			ShortMessageAttachment d;

			////////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{
				d = DataList.Where(d1 => d1.ID == _ID)
					.SingleOrDefault()
					;
				// The flag tells "no such item" apart from an item whose binary data is null.
				return d == null ? new Tuple<byte[], bool>(null, false) : new Tuple<byte[], bool>(d.MsgData, true);
			} // End lock
		}

		public override void RepoUpdateEntityMsgData(CallContext cntx, String _ID, byte[] data)
		{
			ShortMessageAttachment d;

			////////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{
				d = DataList.Where(d1 => d1.ID == _ID)
					.SingleOrDefault()
					;
				if (d != null)
				{
					// Replaces the binary data on the stored item directly; change flags and the
					// update event are not touched.
					d.MsgData = data;
				}
			} // End lock
		}

		//******************************************
		//* [Foreign keys -] 

		public override ShortMessage LoadUpperShortMessageRef(CallContext cntx, ShortMessageAttachment entity)
		{
			ShortMessage item;

			////////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				// Reads another repo's static list under this class's lock, not ShortMessageRepo's
				// own lock.
				item = ShortMessageRepo.DataList.Where(d => d.ID == entity.MessageID)
					.Select(d => d.ShallowCopy(false, false))
					.SingleOrDefault()
					;

			} // End lock

			return item;
		}
		

		//******************************************
		//* [Depending - ]

		public void RepoLoadDependOnsRecurs(CallContext cntx, ShortMessageAttachment entity
			, EntitySetType[] excludedSets
			, EntitySetRelation[] futherDrillSets
			)
		{
			if (entity == null) return;

			if (excludedSets == null || ! excludedSets.Contains(EntitySetType.ShortMessage))
			{

				var repo_ShortMessageRef = new ShortMessageRepo(); // No traget-side temporary side effect

				// An already attached reference is reused; otherwise a copy is loaded from the
				// store.
				if (entity.ShortMessageRef == null) entity.ShortMessageRef = LoadUpperShortMessageRef(cntx, entity);
				// A missing parent leaves ShortMessageRef null, and this dereference then throws.
				if ( ! entity.ShortMessageRef.IsMsgDataLoaded )
				{
					entity.ShortMessageRef.MsgData = repo_ShortMessageRef.RepoLoadEntityMsgData(cntx, entity.ShortMessageRef.ID).Item1; //* Yes! always recurs shall do that
					entity.ShortMessageRef.IsMsgDataLoaded = true;
				}
				repo_ShortMessageRef.RepoLoadDependOnsRecurs(cntx, entity.ShortMessageRef
					, excludedSets
					, futherDrillSets				
					);

				//* Support RDB rylations
				if (futherDrillSets != null)
				{
					var setRelation = futherDrillSets.Where(d => d.SetType == EntitySetType.ShortMessage).SingleOrDefault(); 
					if (setRelation != null)
					{
						// The exclusion list is copied so the caller's array is not changed, and
						// this set is added so the drill into the message's dependents does not
						// loop back to attachments.
						var nextExSets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
						nextExSets.Add(EntitySetType.ShortMessageAttachment);
						if (setRelation.RelatedSets != null && setRelation.RelatedSets.Length > 0) nextExSets.AddRange(setRelation.RelatedSets);
						repo_ShortMessageRef.RepoLoadDependentsRecurs(cntx, entity.ShortMessageRef
							, nextExSets.ToArray() /* <- Excludes to prevent cycles */
							, futherDrillSets				
							);
					}
				}
			}


			
		}


		//******************************************
		//* [Depentent - ]

		public void RepoLoadDependentsRecurs(CallContext cntx, ShortMessageAttachment entity
			, EntitySetType[] excludedSets
			, EntitySetRelation[] futherDrillSets
			)
		{
			if (entity == null) return;

		}


		//******************************************
		//* [Search / Query] 

		public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
		{
			//////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				var source = DataList.Select(d => d);

				if (queryptr == null)
				{
					return source.Count();
				}

				// Specify the source
				var queryprovider = queryptr.Provider as QueryProvider;
				// The provider evaluates the query against this enumerable directly; the query
				// result is counted while the lock is still held.
				queryprovider.Source = source; // DO NOT CALL AddRange !

				source = queryprovider.GenQuery(cntx, null, out bool isPlusRepo);

				if (isPlusRepo)
				{
					return source.Count();
				}

				// A false isPlusRepo from the provider is reported as a syntax error.
				throw new Exception("syntax error");

			} // End lock
		}

		public override IEnumerable<ShortMessageAttachment> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return _Query(cntx, queryptr, maxcount, false);
		}

		private IEnumerable<ShortMessageAttachment> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true
			)
		{
			//////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				if (queryptr == null)
				{
					// The result is built while locked, so later changes to DataList do not
					// affect its enumeration.
					var source = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
					if (maxcount != null) source = source.Take((int)maxcount);
					// With shallowCopy false, callers of RepoQuery receive the stored objects
					// themselves.
					return source.ToList();
				}

				var src = DataList.Select(d => d);

				// Specify the source
				var queryprovider = queryptr.Provider as QueryProvider;
				queryprovider.Source = src; // DO NOT CALL AddRange !

				src = queryprovider.GenQuery(cntx, null, out bool isPlusRepo);

				if (isPlusRepo)
				{
					if (maxcount != null) src = src.Take((int)maxcount);
					return src.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				}

				throw new Exception("syntax error");

			} // End lock
		}

		public override IEnumerable<ShortMessageAttachment> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
		{
			return _Query(cntx, queryptr, maxcount, true);
		}


		public override long RepoConstraintQueryCount(CallContext cntx, ShortMessageAttachmentSetConstraints constraints, SortToken queryptr)
		{
			IEnumerable<ShortMessageAttachment> source;

			//////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				// A null MessageIDWrap means no filter on the message; otherwise only attachments
				// of that message are counted.
				source = DataList.Where(d =>
						(constraints.MessageIDWrap != null ? d.MessageID == constraints.MessageIDWrap.KeyValue : true)
					);

				if (queryptr == null)
				{
					return source.Count();
				}

				// Specify the source
				var queryprovider = queryptr.Provider as QueryProvider;
				queryprovider.Source = source; // DO NOT CALL AddRange !
				source = queryprovider.GenQuery(cntx, null, out bool isPlusRepo);

				if (isPlusRepo) return source.Count();

				throw new Exception("syntax error");

			} // End lock
		}

		public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, ShortMessageAttachmentSetConstraints[] cnstSets, SortToken queryptr)
		{
			//////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				var result = new List<ConstraintsPtr>();
				for (int i = 0; i < cnstSets.Length; i++)
				{
					var constraints = cnstSets[i];

					var source = DataList.Where(d =>
							(constraints.MessageIDWrap != null ? d.MessageID == constraints.MessageIDWrap.KeyValue : true)
						);

					if (queryptr == null)
					{
						var cnt = source.Count();
						// Only constraint sets with at least one match are reported, each with its
						// index in cnstSets, so an empty result means no set matched.
						if (cnt > 0) result.Add(new ConstraintsPtr()
						{
							FkeysIndex = i
							, ItemCount = cnt
						});
					}
					else
					{
						// Specify the source
						var queryprovider = queryptr.Provider as QueryProvider;
						// The same provider is reused for every constraint set, with its source
						// replaced each time.
						queryprovider.Source = source; // DO NOT CALL AddRange !
						source = queryprovider.GenQuery(cntx, null, out bool isPlusRepo);

						if (isPlusRepo)
						{
							var cnt = source.Count();
							if (cnt > 0) result.Add(new ConstraintsPtr()
							{
								FkeysIndex = i
								, ItemCount = cnt
							});
						}
						else throw new Exception("syntax error");
					}
				}

				return result.ToArray();

			} // End lock
		}

		public override IEnumerable<ShortMessageAttachment> RepoConstraintQuery(CallContext cntx, ShortMessageAttachmentSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
		}

		private IEnumerable<ShortMessageAttachment> _ConstraintQuery(CallContext cntx, ShortMessageAttachmentSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
		{
			IEnumerable<ShortMessageAttachment> source;

			//////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				if (queryptr == null)
				{
					source = DataList.Where(d =>
						(constraints.MessageIDWrap != null ? d.MessageID == constraints.MessageIDWrap.KeyValue : true)
						)
							.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);

					if (maxcount != null) source = source.Take((int)maxcount);

					return source.ToList();
				}

				source = DataList.Where(d =>
						(constraints.MessageIDWrap != null ? d.MessageID == constraints.MessageIDWrap.KeyValue : true)
					);

				// Specify the source
				var queryprovider = queryptr.Provider as QueryProvider;
				queryprovider.Source = source; // DO NOT CALL AddRange !
				source = queryprovider.GenQuery(cntx, null, out bool isPlusRepo);

				if (isPlusRepo)
				{
					if (maxcount != null) source = source.Take((int)maxcount);
					return source.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
				}

				throw new Exception("syntax error");
			} // End lock
		}

		public override IEnumerable<ShortMessageAttachment> RepoConstraintQueryAll(CallContext cntx, ShortMessageAttachmentSetConstraints constraints, SortToken queryptr, int? maxcount = null)
		{
			return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
		}

		//******************************************
		//* [Single key query - PageBlock] 

		public override ShortMessageAttachmentPageBlock RepoGetPageBlocks(CallContext cntx
			, int pagesize, SortToken queryptr
			, ShortMessageAttachment prevlast /* <- for 'Next' query */
			, int? maxblocks = null
			)
		{
			int totalcnt;
			// With no limit blockcap is 0, but it is only used when maxblocks is set.
			int blockcap = maxblocks == null ? 0 : (int)maxblocks; // Max number of blocks
			int blockcnt;
			int lastpagesize;
			bool islastblock;
			ShortMessageAttachmentPageBlock pageBlock;


			//////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				var source = DataList.Select(d => d);

				// Specify the source
				var queryprovider = queryptr.Provider as QueryProvider;
				queryprovider.Source = source; // DO NOT CALL AddRange !
				source = queryprovider.GenQuery(cntx, prevlast, out bool isPlusRepo);

				if ( ! isPlusRepo) throw new Exception("syntax error");

				totalcnt = source.Count();
				if (maxblocks != null)
				{
					// Example: pagesize 10, maxblocks 3 and 45 items gives 3 full pages and no
					// last block; 25 items gives 3 pages with a last page of 5.
					if (totalcnt > blockcap * pagesize) // More than required
					{
						blockcnt = (int)maxblocks;
						lastpagesize = 0;
						islastblock = false;
					}
					else
					{
						lastpagesize = totalcnt % pagesize;
						// Rounds up: 25 items at 10 per page gives 2 full pages plus one of 5, so
						// 3 blocks.
						blockcnt = lastpagesize != 0 ? (totalcnt / pagesize + 1) : totalcnt / pagesize; // The actual number of blocks
						islastblock = true;
					}
				}
				else
				{
					// maximum - return all
					lastpagesize = totalcnt % pagesize;
					blockcnt = lastpagesize != 0 ? (totalcnt / pagesize + 1) : totalcnt / pagesize; // The actual number of blocks
					islastblock = true;
				}


				pageBlock = new ShortMessageAttachmentPageBlock();
				pageBlock.TotalEntities = totalcnt;
				// Counts every page of the query, while BlockCount counts only the pages returned
				// in this block.
				pageBlock.TotalPages = totalcnt % pagesize == 0 ? totalcnt / pagesize : totalcnt / pagesize + 1;

				if (blockcnt > 0)
				{
					//* Two cursors per page: the first and the last item of each page.

					var cursors = new List<ShortMessageAttachment>();

					for (int pageidx = 0; pageidx < blockcnt; pageidx++)
					{
						// Only the final page may be partial; lastpagesize 0 means it is full.
						var currpagesize = pageidx < blockcnt - 1 ? pagesize : (lastpagesize == 0 ? pagesize : lastpagesize);

						var first = pageidx == 0 ? source.Take(1).Single()
							: source.Skip(pageidx * pagesize).Take(1).Single()
							;

						cursors.Add(first.ShallowCopy(false, false));

						// Index of the page's last item, e.g. page 2 of size 10 with 5 items uses
						// 2*10+5-1 = 24.
						var last = source.Skip(pageidx * pagesize + currpagesize - 1).Take(1).Single();

						cursors.Add(last.ShallowCopy(false, false));
					}


					var pages = new List<ShortMessageAttachmentPage>();

					for (int pageidx = 0; pageidx < cursors.Count; pageidx += 2)
					{
						var pageItem = new ShortMessageAttachmentPage(0);
						pageItem.Index_ = pageidx / 2;
						pageItem.FirstItem = cursors[pageidx];
						// Cursors come in pairs, so page k uses entries 2k and 2k+1.
						pageItem.LastItem = cursors[pageidx + 1];
						pages.Add(pageItem);

					}


					pageBlock.IsLastBlock = islastblock;
					// Compares the cursor count, two per page, with maxblocks.
					if (maxblocks != null && ! pageBlock.IsLastBlock) pageBlock.IsLastBlock = cursors.Count < maxblocks;

					if (pageBlock.IsLastBlock && pages.Count > 0) pages[pages.Count - 1].IsLastPage = true;

					pageBlock.Pages = pages.ToArray();
					pageBlock.BlockCount = pages.Count;
				}
				else
				{
					// Empty
					pageBlock.BlockCount = 0;
					pageBlock.IsLastBlock = true;
					// An empty result still returns one blank page, so callers always find at
					// least one entry in Pages.
					pageBlock.Pages = new ShortMessageAttachmentPage[] { new ShortMessageAttachmentPage(0) }; 
				}

			} // End lock

			return pageBlock;
		}

		public override IEnumerable<ShortMessageAttachment> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, ShortMessageAttachment prevlast)
		{
			IEnumerable<ShortMessageAttachment> result;

			//////////////////////////////////
			// The following lock ensures atomic R/W operation
			lock (SyncRoot)
			{

				var source = DataList.Select(d => d);

				var queryprovider = queryptr.Provider as QueryProvider;
				queryprovider.Source = source;
				source = queryprovider.GenQuery(cntx, prevlast, out bool isPlusRepo);

				if ( ! isPlusRepo) throw new Exception("syntax error");

				// Items are materialized inside the lock, but the copies are made lazily when the
				// result is enumerated after the lock is released.
				var takepart = source.Count() > pagesize ? source.Select(d => d).Take(pagesize).ToList() : source.ToList();

				result = takepart.Select(d => d.ShallowCopy(false, false));
			} // End lock

			return result;
		}

		#endregion

	} // End of ShortMessageAttachmentRepo
}
