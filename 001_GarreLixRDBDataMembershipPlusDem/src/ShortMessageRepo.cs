/*
 * Keeps ShortMessage entities in one process-wide in-memory list and runs the repository
 * operations over it. These include add or update with cascading saves of referenced and child
 * entities, cascading removal, key and constraint queries, paging, graph loading and reply-tree
 * building. A message points to an application, a type, an optional group, a sender, an optional
 * recipient and optionally the message it replies to. These links are resolved against the static
 * DataList of the sibling repositories. Most public entry points take the static SyncRoot and then
 * call private helpers that recurse without taking it again. InitRelationship must run after the
 * lists are filled so every stored message gets its lazy loaders.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    /// <summary>
    /// Every instance works on the same static list and lock, so the new ShortMessageRepo objects
    /// created by the graph loaders below do not make separate stores.
    /// </summary>
    public class ShortMessageRepo : ShortMessageRepoBase
    {
        /// <summary>
        /// Shared by all instances of this repository. A C# lock is reentrant on the same thread,
        /// so the recursive saves and removals made while it is held do not deadlock.
        /// </summary>
        private static object SyncRoot = new object();
        /// <summary>
        /// Backing store for every ShortMessage. It is internal so that other repositories in the
        /// assembly can read it, the same way this class reads their DataList fields.
        /// </summary>
        internal static List<ShortMessage> _dataList = null;
        /// <summary>
        /// Creates the list on first access, so callers of this property never get null.
        /// InitRelationship and ResetRelationship read the field directly and return early while no
        /// list exists.
        /// </summary>
        internal static List<ShortMessage> DataList
        {
            get
            {
                if (_dataList == null)
                    _dataList = new List<ShortMessage>();
                return _dataList;
            }
        }
        /// <summary>
        /// Wires lazy loaders and child queries onto every stored message, for use after the list
        /// has been filled in bulk. Each key is copied into a local before a lambda captures it, so
        /// a loader looks up the key the message had at wiring time. A later change to the key
        /// property is not seen until this runs again. The three child properties are deferred LINQ
        /// queries over the live lists, so enumerating them later reflects children added or
        /// removed since.
        /// </summary>
        internal static void InitRelationship()
        {
            if (_dataList == null)
                return;
            foreach (var d in _dataList.Select(d => d))
            {
                {
                    // Auto set 1:N relational linking
                    var e_ApplicationID = d.ApplicationID;
                    // SingleOrDefault returns null when no application has the captured ID and
                    // throws when more than one does, so the lists depend on IDs being unique.
                    d.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(x => x.ID == e_ApplicationID).SingleOrDefault();
                    var e_ReplyToID = d.ReplyToID;
                    // A reply's parent lives in this same list. For a root message the captured
                    // ReplyToID is null, so this loader finds no match among stored messages with
                    // generated IDs and returns null.
                    d.AutoLoadUpperRef = () => DataList.Where(x => x.ID == e_ReplyToID).SingleOrDefault();

                    var e_TypeID = d.TypeID;
                    d.AutoLoadShortMessageTypeRef = () => ShortMessageTypeRepo.DataList.Where(x => x.ID == e_TypeID).SingleOrDefault();

                    var e_GroupID = d.GroupID;
                    d.AutoLoadUserGroupRef = () => UserGroupRepo.DataList.Where(x => x.ID == e_GroupID).SingleOrDefault();

                    var e_FromID = d.FromID;
                    d.AutoLoadUser_FromID = () => UserRepo.DataList.Where(x => x.ID == e_FromID).SingleOrDefault();

                    var e_ToID = d.ToID;
                    d.AutoLoadUser_ToID = () => UserRepo.DataList.Where(x => x.ID == e_ToID).SingleOrDefault();

                    var e_ID = d.ID;
                    // Reverse links: attachments point back through MessageID, audiences through
                    // MsgID and replies through ReplyToID, and all three are matched against this
                    // message's ID.
                    d.ShortMessageAttachmentEnum = ShortMessageAttachmentRepo.DataList.Where(x => x.MessageID == e_ID);
                    d.ShortMessageAudienceEnum = ShortMessageAudienceRepo.DataList.Where(x => x.MsgID == e_ID);
                    d.ShortMessageEnum = DataList.Where(x => x.ReplyToID == e_ID);

                }
                // DistinctString is set back to null here, as it is in every other path that
                // rewires, saves or removes a message.
                d.DistinctString = null;
            }
        }

        /// <summary>
        /// Drops the resolved upper references and their lazy loaders from every stored message,
        /// which undoes the upper-link part of what InitRelationship sets up.
        /// </summary>
        internal static void ResetRelationship()
        {
            if (_dataList == null)
                return;
            foreach (var d in _dataList.Select(d => d))
            {
                d.DistinctString = null;

                d.Application_Ref = null;
                d.AutoLoadApplication_Ref = null;
                d.DistinctString = null;

                d.UpperRef = null;
                d.AutoLoadUpperRef = null;
                d.DistinctString = null;

                d.ShortMessageTypeRef = null;
                d.AutoLoadShortMessageTypeRef = null;
                d.DistinctString = null;

                d.UserGroupRef = null;
                d.AutoLoadUserGroupRef = null;
                d.DistinctString = null;

                d.User_FromID = null;
                d.AutoLoadUser_FromID = null;
                d.DistinctString = null;

                d.User_ToID = null;
                d.AutoLoadUser_ToID = null;
            }
        }
        


        /// <summary>
        /// No member name has a further join for this entity set. The switch has only its default
        /// branch, so the result is null for any input.
        /// </summary>
        public override string NextJoin(string membname, string psetid)
        {
            switch (membname)
            {
                default:
                {
                    return null;
                }
            }
        }






        /// <summary>
        /// The in-memory store needs no creation step, so it reports that it exists without
        /// checking anything.
        /// </summary>
        public override bool RepoDoesExist(CallContext cntx)
        {
            return true;
        }

        

        /// <summary>
        /// Runs the whole save inside one hold of SyncRoot, including every cascaded save of upper
        /// references and children done by _repoAddOrUpdate, so other callers of this lock see it
        /// as one step.
        /// </summary>
        public override ShortMessageUpdateResult RepoAddOrUpdate(CallContext cntx, ShortMessage entity)
        {

            lock(SyncRoot)
            {

                return _repoAddOrUpdate(cntx, entity);
            }

        }


        /// <summary>
        /// Brings the three timestamps to UTC at millisecond precision, so they compare equal after
        /// a round trip through the store. A value whose Kind is not Utc goes through
        /// ToUniversalTime, which treats Unspecified as local time. Example: a UTC time of
        /// 12:00:00.1234567 is formatted as 12:00:00.123. It is then parsed back with a +00:00
        /// offset and converted, leaving 12:00:00.123 with Kind Utc.
        /// </summary>
        public static void NormalizeDateTime(ShortMessage entity)
        {
            DateTime dtim;
            string str;
            dtim = entity.CreatedDate;
            if (dtim.Kind != DateTimeKind.Utc)
            {
                dtim = dtim.ToUniversalTime();
            }
            str = dtim.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture); // lose ticks only
            // Parse turns the text with an offset into local time, so ToUniversalTime is needed to
            // return to the same UTC instant.
            entity.CreatedDate = DateTime.Parse(str + "+00:00").ToUniversalTime(); // restore ticks and silence 'DateTimeStyles' warning



            // LastModified and MsgDataLastModified are optional. A null value is left as it is; a
            // set value gets the same truncation as CreatedDate.
            if (entity.LastModified.HasValue)
            {
                dtim = entity.LastModified.Value;
                if (dtim.Kind != DateTimeKind.Utc)
                {
                    dtim = dtim.ToUniversalTime();
                }
                str = dtim.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture); // lose ticks only
                entity.LastModified = DateTime.Parse(str + "+00:00").ToUniversalTime(); // restore ticks and silence 'DateTimeStyles' warning
            }


            if (entity.MsgDataLastModified.HasValue)
            {
                dtim = entity.MsgDataLastModified.Value;
                if (dtim.Kind != DateTimeKind.Utc)
                {
                    dtim = dtim.ToUniversalTime();
                }
                str = dtim.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture); // lose ticks only
                entity.MsgDataLastModified = DateTime.Parse(str + "+00:00").ToUniversalTime(); // restore ticks and silence 'DateTimeStyles' warning
            }
        }



        /// <summary>
        /// Saves in four phases. First it saves dirty upper references and copies their IDs into
        /// the foreign keys. Then it checks that each key resolves in the in-memory lists, inserts
        /// or merges the message, and saves the changed child collections under this message's ID.
        /// An upper failure returns at once with RelatedUpperUpdateFailed. An unresolved key sets
        /// ForeigkeyViolated and returns, or throws unless cntx.IgnoreInvalideItems is set. It is
        /// called recursively for parent and reply messages while SyncRoot is already held.
        /// </summary>
        private ShortMessageUpdateResult _repoAddOrUpdate(CallContext cntx, ShortMessage entity)
        {

            // UpdatedItem is always the caller's object, so a result from this method never has a
            // null UpdatedItem.
            ShortMessageUpdateResult updres = new ShortMessageUpdateResult { UpdatedItem = entity };

            // An upper reference is saved only when it was edited or never stored. An unchanged,
            // persisted reference is not resaved, and only the foreign key check below applies to
            // it.
            if (entity.Application_Ref != null && (entity.Application_Ref.IsEntityChanged || !entity.Application_Ref.IsPersisted))
            {
                var r =   RDBContext.CreateApplication_Repo();
                var res = r.RepoAddOrUpdate(cntx, entity.Application_Ref);
                // A conflict or a missing result from the application repository stops the message
                // save before any of it is written. ConflictItem then names this message, not the
                // application.
                if (res.ConflictItem != null || res.UpdatedItem == null)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.ConflictItem = entity;
                    return updres;
                }

                // Any of these four bits on the application's result counts as failure. That
                // status is returned in RelatedOpStatus so the caller can see what went wrong one
                // level up.
                if ((res.OpStatus & ApplicationUpdateStatus.ConflictEntity) != 0 || (res.OpStatus & ApplicationUpdateStatus.ForeigkeyViolated) != 0 || (res.OpStatus & ApplicationUpdateStatus.RelatedUpperUpdateFailed) != 0 || (res.OpStatus & ApplicationUpdateStatus.RelatedLowerUpdateFailed) != 0)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.RelatedOpStatus = res.OpStatus;
                    return updres;
                }
                // The saved application may carry a newly generated ID, so the foreign key is
                // brought in line with it. RelatedUpperUpdated is raised only when the
                // application's save reported Updated.
                if (entity.ApplicationID != res.UpdatedItem.ID)
                {
                    entity.ApplicationID = res.UpdatedItem.ID;
                    if ((res.OpStatus & ApplicationUpdateStatus.Updated) != 0)
                        updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdated;
                }
            }


            // The message being replied to is saved through this same private method rather than
            // through RepoAddOrUpdate, because SyncRoot is already held.
            if (entity.UpperRef != null && (entity.UpperRef.IsEntityChanged || !entity.UpperRef.IsPersisted))
            {
                
                var res = _repoAddOrUpdate(cntx, entity.UpperRef);

                // Only ConflictItem is tested here because _repoAddOrUpdate always sets
                // UpdatedItem.
                if (res.ConflictItem != null)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.ConflictItem = entity;
                    return updres;
                }

                if ((res.OpStatus & ShortMessageUpdateStatus.ConflictEntity) != 0 || (res.OpStatus & ShortMessageUpdateStatus.ForeigkeyViolated) != 0 || (res.OpStatus & ShortMessageUpdateStatus.RelatedUpperUpdateFailed) != 0 || (res.OpStatus & ShortMessageUpdateStatus.RelatedLowerUpdateFailed) != 0)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.RelatedOpStatus = res.OpStatus;
                    return updres;
                }
                if (entity.ReplyToID != res.UpdatedItem.ID)
                {
                    entity.ReplyToID = res.UpdatedItem.ID;
                    if ((res.OpStatus & ShortMessageUpdateStatus.Updated) != 0)
                        updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdated;
                }
            }


            // Same pattern as the application block, applied to the message type, whose saved ID
            // goes into TypeID.
            if (entity.ShortMessageTypeRef != null && (entity.ShortMessageTypeRef.IsEntityChanged || !entity.ShortMessageTypeRef.IsPersisted))
            {
                var r = RDBContext.CreateShortMessageTypeRepo();
                var res = r.RepoAddOrUpdate(cntx, entity.ShortMessageTypeRef);
                if (res.ConflictItem != null || res.UpdatedItem == null)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.ConflictItem = entity;
                    return updres;
                }

                if ((res.OpStatus & ShortMessageTypeUpdateStatus.ConflictEntity) != 0 || (res.OpStatus & ShortMessageTypeUpdateStatus.ForeigkeyViolated) != 0 || (res.OpStatus & ShortMessageTypeUpdateStatus.RelatedUpperUpdateFailed) != 0 || (res.OpStatus & ShortMessageTypeUpdateStatus.RelatedLowerUpdateFailed) != 0)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.RelatedOpStatus = res.OpStatus;
                    return updres;
                }
                if (entity.TypeID != res.UpdatedItem.ID)
                {
                    entity.TypeID = res.UpdatedItem.ID;
                    if ((res.OpStatus & ShortMessageTypeUpdateStatus.Updated) != 0)
                        updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdated;
                }
            }


            // Same pattern for the group, whose saved ID goes into GroupID.
            if (entity.UserGroupRef != null && (entity.UserGroupRef.IsEntityChanged || !entity.UserGroupRef.IsPersisted))
            {
                var r = RDBContext.CreateUserGroupRepo();
                var res = r.RepoAddOrUpdate(cntx, entity.UserGroupRef);
                if (res.ConflictItem != null || res.UpdatedItem == null)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.ConflictItem = entity;
                    return updres;
                }

                if ((res.OpStatus & UserGroupUpdateStatus.ConflictEntity) != 0 || (res.OpStatus & UserGroupUpdateStatus.ForeigkeyViolated) != 0 || (res.OpStatus & UserGroupUpdateStatus.RelatedUpperUpdateFailed) != 0 || (res.OpStatus & UserGroupUpdateStatus.RelatedLowerUpdateFailed) != 0)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.RelatedOpStatus = res.OpStatus;
                    return updres;
                }
                if (entity.GroupID != res.UpdatedItem.ID)
                {
                    entity.GroupID = res.UpdatedItem.ID;
                    if ((res.OpStatus & UserGroupUpdateStatus.Updated) != 0)
                        updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdated;
                }
            }


            // Sender and recipient are both saved through the user repository. Each block updates
            // its own key: FromID here and ToID in the next block.
            if (entity.User_FromID != null && (entity.User_FromID.IsEntityChanged || !entity.User_FromID.IsPersisted))
            {
                var r = RDBContext.CreateUserRepo();
                var res = r.RepoAddOrUpdate(cntx, entity.User_FromID);
                if (res.ConflictItem != null || res.UpdatedItem == null)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.ConflictItem = entity;
                    return updres;
                }

                if ((res.OpStatus & UserUpdateStatus.ConflictEntity) != 0 || (res.OpStatus & UserUpdateStatus.ForeigkeyViolated) != 0 || (res.OpStatus & UserUpdateStatus.RelatedUpperUpdateFailed) != 0 || (res.OpStatus & UserUpdateStatus.RelatedLowerUpdateFailed) != 0)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.RelatedOpStatus = res.OpStatus;
                    return updres;
                }
                if (entity.FromID != res.UpdatedItem.ID)
                {
                    entity.FromID = res.UpdatedItem.ID;
                    if ((res.OpStatus & UserUpdateStatus.Updated) != 0)
                        updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdated;
                }
            }


            if (entity.User_ToID != null && (entity.User_ToID.IsEntityChanged || !entity.User_ToID.IsPersisted))
            {
                var r = RDBContext.CreateUserRepo();
                var res = r.RepoAddOrUpdate(cntx, entity.User_ToID);
                if (res.ConflictItem != null || res.UpdatedItem == null)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.ConflictItem = entity;
                    return updres;
                }

                if ((res.OpStatus & UserUpdateStatus.ConflictEntity) != 0 || (res.OpStatus & UserUpdateStatus.ForeigkeyViolated) != 0 || (res.OpStatus & UserUpdateStatus.RelatedUpperUpdateFailed) != 0 || (res.OpStatus & UserUpdateStatus.RelatedLowerUpdateFailed) != 0)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdateFailed;
                    updres.RelatedOpStatus = res.OpStatus;
                    return updres;
                }
                if (entity.ToID != res.UpdatedItem.ID)
                {
                    entity.ToID = res.UpdatedItem.ID;
                    if ((res.OpStatus & UserUpdateStatus.Updated) != 0)
                        updres.OpStatus |= ShortMessageUpdateStatus.RelatedUpperUpdated;
                }
            }


            // Foreign keys are checked after the upper saves so that keys just replaced by new IDs
            // resolve. ApplicationID, TypeID and FromID are looked up even when null. ReplyToID,
            // GroupID and ToID are checked only when set, which makes those three links optional.
            if (Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.ForeigkeyViolated;
                    return updres;
                }
                else
                {
                    // Without IgnoreInvalideItems an unresolved key ends the save with an
                    // exception. Nothing of this message is in DataList yet, though upper entities
                    // saved above remain saved.
                    throw new Exception("Foreign key invalid!");
                }
            }

            // A reply must point at a message already in the store. A new parent carried in
            // UpperRef was saved above, so it is present by now.
            if (entity.ReplyToID != null && DataList.Where(d => d.ID == entity.ReplyToID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.ForeigkeyViolated;
                    return updres;
                }
                else
                {
                    throw new Exception("Foreign key invalid!");
                }
            }

            if (ShortMessageTypeRepo.DataList.Where(d => d.ID == entity.TypeID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.ForeigkeyViolated;
                    return updres;
                }
                else
                {
                    throw new Exception("Foreign key invalid!");
                }
            }

            if (entity.GroupID != null && UserGroupRepo.DataList.Where(d => d.ID == entity.GroupID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.ForeigkeyViolated;
                    return updres;
                }
                else
                {
                    throw new Exception("Foreign key invalid!");
                }
            }

            if (UserRepo.DataList.Where(d => d.ID == entity.FromID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.ForeigkeyViolated;
                    return updres;
                }
                else
                {
                    throw new Exception("Foreign key invalid!");
                }
            }

            if (entity.ToID != null && UserRepo.DataList.Where(d => d.ID == entity.ToID).SingleOrDefault() == null)
            {
                if (cntx.IgnoreInvalideItems)
                {
                    updres.OpStatus |= ShortMessageUpdateStatus.ForeigkeyViolated;
                    return updres;
                }
                else
                {
                    throw new Exception("Foreign key invalid!");
                }
            }

            // Normalization runs before the lookup and the write, so both the stored object and
            // the caller's entity carry the truncated timestamps.
            NormalizeDateTime(entity);
            entity.NormalizeValues();

            // Identity is the ID string, and SingleOrDefault throws if two stored messages share
            // one.
            var existing_row = DataList.Where(d => d.ID == entity.ID).SingleOrDefault();

            if (existing_row == null)
            {
                // A new message with a null or empty ID gets a new GUID string. The caller's
                // entity is updated too, so the caller learns the ID it was stored under.
                if (String.IsNullOrEmpty(entity.ID))
                    entity.ID = Guid.NewGuid().ToString();


                // The list receives the result of ShallowCopy, and the loaders, flags and
                // notification below refer to that stored object, except the notification, which
                // passes the caller's entity. The loaders are wired the same way InitRelationship
                // wires bulk-loaded data.
                var autoGenEntity = entity.ShallowCopy(false,false);
                DataList.Add(autoGenEntity);

                // Auto set 1:N relational linking
                var e_ApplicationID = autoGenEntity.ApplicationID;
                autoGenEntity.AutoLoadApplication_Ref = () => Application_Repo.DataList.Where(d => d.ID == e_ApplicationID).SingleOrDefault();
                var e_ReplyToID = autoGenEntity.ReplyToID;
                autoGenEntity.AutoLoadUpperRef = () => DataList.Where(d => d.ID == e_ReplyToID).SingleOrDefault();

                var e_TypeID = autoGenEntity.TypeID;
                autoGenEntity.AutoLoadShortMessageTypeRef = () => ShortMessageTypeRepo.DataList.Where(d => d.ID == e_TypeID).SingleOrDefault();

                var e_GroupID = autoGenEntity.GroupID;
                autoGenEntity.AutoLoadUserGroupRef = () => UserGroupRepo.DataList.Where(d => d.ID == e_GroupID).SingleOrDefault();

                var e_FromID = autoGenEntity.FromID;
                autoGenEntity.AutoLoadUser_FromID = () => UserRepo.DataList.Where(d => d.ID == e_FromID).SingleOrDefault();

                var e_ToID = autoGenEntity.ToID;
                autoGenEntity.AutoLoadUser_ToID = () => UserRepo.DataList.Where(d => d.ID == e_ToID).SingleOrDefault();

                var e_ID = autoGenEntity.ID;
                autoGenEntity.ShortMessageAttachmentEnum = ShortMessageAttachmentRepo.DataList.Where(d => d.MessageID == e_ID);
                autoGenEntity.ShortMessageAudienceEnum = ShortMessageAudienceRepo.DataList.Where(d => d.MsgID == e_ID);
                autoGenEntity.ShortMessageEnum = DataList.Where(d => d.ReplyToID == e_ID);

                // The stored object starts out persisted and unchanged, so later saves treat it as
                // an existing row.
                autoGenEntity.IsPersisted = true;
                autoGenEntity.IsEntityChanged = false;
                autoGenEntity.DistinctString = null;

                updres.OpStatus |= ShortMessageUpdateStatus.Added;

                RDBContext.OnEntityUpdated(EntitySetType.ShortMessage, updres.OpStatus, entity);

            }
            else
            {
                // Only these seven properties count as a data change. A save that modifies none of
                // them takes the no-data branch below.
                bool datachgd = entity.IsMsgTextModified || entity.IsLastModifiedModified || entity.IsMsgDataModified || entity.IsMsgDataLastModifiedModified || entity.IsMsgDataLinkModified || entity.IsMsgDataMimeModified || entity.IsMsgTitleModified;
                // An existing row may be overwritten when the incoming entity is marked persisted,
                // when the context allows overriding, or when there is nothing to write. Otherwise
                // a new entity colliding with a stored ID is reported as Ignored or rejected with
                // an exception.
                if (entity.IsPersisted || cntx.OverrideExisting || !datachgd)
                {
                    // The loop finds the row's position, but only existing_row is written. The
                    // break ends the search at the first match.
                    for (int i = 0; i < DataList.Count; i++)
                    {
                        if (DataList[i].ID == entity.ID)
                        {

                            if (entity.ID != existing_row.ID)
                            {
                                entity.ID = existing_row.ID;
                                updres.OpStatus |= ShortMessageUpdateStatus.Touched;
                            }

                            if (datachgd)
                            {

                                // When the caller never loaded MsgData, the stored blob is copied
                                // in first, so MergeChanges gets the stored value instead of the
                                // caller's unloaded one.
                                if (!entity.IsMsgDataLoaded)
                                    entity.MsgData = existing_row.MsgData;

                                // MergeChanges receives the incoming entity first and the stored
                                // row second. Afterwards the stored row's seven modified flags are
                                // cleared.
                                ShortMessage.MergeChanges(entity, existing_row);
                                existing_row.IsMsgTextModified = false;
                                existing_row.IsLastModifiedModified = false;
                                existing_row.IsMsgDataModified = false;
                                existing_row.IsMsgDataLastModifiedModified = false;
                                existing_row.IsMsgDataLinkModified = false;
                                existing_row.IsMsgDataMimeModified = false;
                                existing_row.IsMsgTitleModified = false;

                                updres.OpStatus |= ShortMessageUpdateStatus.Updated;

                                RDBContext.OnEntityUpdated(EntitySetType.ShortMessage, updres.OpStatus, entity);
                            }
                            else
                            {
                                // With no data change and no ID correction, the result reports
                                // RelatedLowerUpdated for this message.
                                if ((updres.OpStatus & ShortMessageUpdateStatus.Touched) == 0)
                                    updres.OpStatus |= ShortMessageUpdateStatus.RelatedLowerUpdated;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    if (cntx.IgnoreInvalideItems)
                        updres.OpStatus |= ShortMessageUpdateStatus.Ignored;
                    else
                        throw new Exception("Overwriting existing entity is not allowed");
                }
            }


            // Reset joinset dirty flag for subsequent entity uss
            entity.IsPersisted = true;
            // Clearing the caller's flags means a second save of the same object is a no-data
            // update. Marking it persisted lets it past the overwrite check above the next time.
            entity.IsEntityChanged = false;
            entity.DistinctString = null;
            entity.IsMsgTextModified = false;
            entity.IsLastModifiedModified = false;
            entity.IsMsgDataModified = false;
            entity.IsMsgDataLastModifiedModified = false;
            entity.IsMsgDataLinkModified = false;
            entity.IsMsgDataMimeModified = false;
            entity.IsMsgTitleModified = false;


            // Changed attachments are saved with MessageID set to this message, which may have
            // just received a generated ID. remlist starts as a copy of the array, successes are
            // removed, and eix advances only past failures. Afterwards the array holds just the
            // children that failed, or is null when all succeeded. Example with A, B and C where
            // only B fails: A is removed, B stays at index 0 and eix becomes 1, then C at index 1
            // is removed, leaving [B].
            if (entity.ChangedShortMessageAttachments != null)
            {
                int eix = 0;
                List<ShortMessageAttachment> remlist = new List<ShortMessageAttachment>(entity.ChangedShortMessageAttachments);
                var repo = RDBContext.CreateShortMessageAttachmentRepo();
                for (int ix = 0; ix < entity.ChangedShortMessageAttachments.Length; ix++)
                {
                    var olist = remlist[eix];

                    olist.MessageID = entity.ID;

                    
                    
                    // The child repository's result is judged only by ConflictItem and
                    // UpdatedItem. Its status bits are not merged into this message's result.
                    var res = repo.RepoAddOrUpdate(cntx, olist);
                    if (res.ConflictItem == null && res.UpdatedItem != null)
                        remlist.RemoveAt(eix);
                    else
                        eix++;
                }
                entity.ChangedShortMessageAttachments = remlist.ToArray();
                if (remlist.Count == 0) entity.ChangedShortMessageAttachments = null;

            }


            // Audiences use the same scheme of keeping failed entries for a later retry, linked
            // through MsgID.
            if (entity.ChangedShortMessageAudiences != null)
            {
                int eix = 0;
                List<ShortMessageAudience> remlist = new List<ShortMessageAudience>(entity.ChangedShortMessageAudiences);
                var repo = RDBContext.CreateShortMessageAudienceRepo();
                for (int ix = 0; ix < entity.ChangedShortMessageAudiences.Length; ix++)
                {
                    var olist = remlist[eix];

                    olist.MsgID = entity.ID;

                    
                    
                    var res = repo.RepoAddOrUpdate(cntx, olist);
                    if (res.ConflictItem == null && res.UpdatedItem != null)
                        remlist.RemoveAt(eix);
                    else
                        eix++;
                }
                entity.ChangedShortMessageAudiences = remlist.ToArray();
                if (remlist.Count == 0) entity.ChangedShortMessageAudiences = null;

            }


            // Replies are messages too, so they are saved by recursing into this method with
            // ReplyToID set to this message's ID. Each reply's own changed replies cascade the
            // same way.
            if (entity.ChangedShortMessages != null)
            {
                int eix = 0;
                List<ShortMessage> remlist = new List<ShortMessage>(entity.ChangedShortMessages);
                
                for (int ix = 0; ix < entity.ChangedShortMessages.Length; ix++)
                {
                    var olist = remlist[eix];

                    olist.ReplyToID = entity.ID;

                    
                    
                    var res = _repoAddOrUpdate(cntx, olist);
                    if (res.ConflictItem == null && res.UpdatedItem != null)
                        remlist.RemoveAt(eix);
                    else
                        eix++;
                }
                entity.ChangedShortMessages = remlist.ToArray();
                if (remlist.Count == 0) entity.ChangedShortMessages = null;

            }
            

            // The status covers this message and its upper references. Child failures show up only
            // as entries left in the Changed arrays.
            return updres;
        }

        /// <summary>
        /// Removes the message and everything that depends on it inside one hold of SyncRoot.
        /// </summary>
        public override void RepoRemove(CallContext cntx, ShortMessage entity)
        {
            lock(SyncRoot)
            {

                _repoRemove(cntx, entity);
            }
        }

        /// <summary>
        /// Deletes dependents before the message itself: attachments and audiences through their
        /// repositories, and replies by recursion, which removes whole reply subtrees depth first.
        /// Each dependent set is copied with ToArray before its loop, because the removals change
        /// the lists being searched, and a List that changes while it is enumerated throws.
        /// </summary>
        private void _repoRemove(CallContext cntx, ShortMessage entity)
        {

            #region Handle DB-engine relations : Delete all dependents
            {

                {
                    var repo = RDBContext.CreateShortMessageAttachmentRepo();

                    var d = (from olist in ShortMessageAttachmentRepo.DataList where olist.MessageID == entity.ID select olist).ToArray();
                    foreach (var olist in d)
                    {
                        repo.RepoRemove(cntx, olist);
                    }
                }

                {
                    var repo = RDBContext.CreateShortMessageAudienceRepo();

                    var d = (from olist in ShortMessageAudienceRepo.DataList where olist.MsgID == entity.ID select olist).ToArray();
                    foreach (var olist in d)
                    {
                        repo.RepoRemove(cntx, olist);
                    }
                }

                {
                    
                    var d = (from olist in DataList where olist.ReplyToID == entity.ID select olist).ToArray();
                    foreach (var olist in d)
                    {
                        _repoRemove(cntx, olist); //ShortMessage.ReplyToID - ShortMessage.ID :: N-1
                    }
                }

            }
            #endregion
            
            // The message is found by ID, so the argument may be a copy rather than the stored
            // object. If no stored row matches, nothing is removed and no notification is raised.
            int ix = -1;
            for(int i = 0; i < DataList.Count; i++)
            {
                if(DataList[i].ID == entity.ID)
                {
                    ix = i;
                    break;
                }
            }
            if(ix != -1)
            {

                // The delegates and child queries are cleared on the stored object before it
                // leaves the list, so anything still holding that object no longer reaches the
                // store through it.
                DataList[ix].AutoLoadApplication_Ref = null;
                DataList[ix].AutoLoadUpperRef = null;
                DataList[ix].AutoLoadShortMessageTypeRef = null;
                DataList[ix].AutoLoadUserGroupRef = null;
                DataList[ix].AutoLoadUser_FromID = null;
                DataList[ix].AutoLoadUser_ToID = null;
                DataList[ix].ShortMessageAttachmentEnum = null;
                DataList[ix].ShortMessageAudienceEnum = null;
                DataList[ix].ShortMessageEnum = null;
                DataList.RemoveAt(ix);
                RDBContext.OnEntityUpdated(EntitySetType.ShortMessage, ShortMessageUpdateStatus.Removed, entity);
            }
        }

        /// <summary>
        /// Returns a ShallowCopy of the stored row, or null when the ID is unknown.
        /// </summary>
        public override ShortMessage RepoLookupByKey(CallContext cntx, string _ID)
        {

            lock(SyncRoot)
            {

                return DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false,false)).SingleOrDefault();
            }
        }

        /// <summary>
        /// Builds an object graph for one message. It starts from a copy of the stored row with
        /// MsgData filled in, then loads the upper references and then the dependents. Both are
        /// limited by excludedSets and extended by futherDrillSets. An unknown ID returns null
        /// before any loading.
        /// </summary>
        public override ShortMessage RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            var entity = RepoLookupByKey(cntx, _ID);
            if (entity == null)
                return null;
            // Item1 of the tuple is the blob. The found flag is not checked because the row was
            // just found by the lookup above.
            var data = RepoLoadEntityMsgData(cntx, _ID);
            entity.MsgData = data.Item1;
            entity.IsMsgDataLoaded = true;



            RepoLoadDependOnsRecurs(cntx, entity, excludedSets, futherDrillSets);
            RepoLoadDependentsRecurs(cntx, entity, excludedSets, futherDrillSets);
            return entity;
        }

        public override List<ShortMessage> RepoLookupByNature(CallContext cntx, string _ID)
        {

            lock(SyncRoot)
            {

                return DataList.Where(d => d.ID == _ID).Select(d => d.ShallowCopy(false,false)).ToList();
            }
        }
        

        /// <summary>
        /// Returns the stored blob with true, or null with false for an unknown ID, so a message
        /// whose blob is null can be told apart from a missing message. Only the lookup runs under
        /// the lock.
        /// </summary>
        public override Tuple<byte[], bool> RepoLoadEntityMsgData(CallContext cntx, string _ID)
        {
            ShortMessage enty;
            lock (SyncRoot)
            {

                enty = DataList.Where(d => d.ID == _ID).SingleOrDefault();
            }

            if (enty == null)
                return new Tuple<byte[], bool>(null, false);

            return new Tuple<byte[], bool>(enty.MsgData, true);
        }

        /// <summary>
        /// Replaces the blob of a stored message in place. An unknown ID is ignored without error.
        /// </summary>
        public override void RepoUpdateEntityMsgData(CallContext cntx, string _ID, byte[] data)
        {

            lock(SyncRoot)
            {

                var enty = DataList.Where(d => d.ID == _ID).SingleOrDefault();

                if (enty != null)
                {
                    enty.MsgData = data;

                    return;
                }
            }


        }

        /// <summary>
        /// Each LoadUpper method looks up one foreign key in the owning list and returns a
        /// ShallowCopy. It returns null when the key matches nothing, for example when GroupID or
        /// ToID is null.
        /// </summary>
        public override Application_ LoadUpperApplication_Ref(CallContext cntx, ShortMessage entity)
        {

            lock(SyncRoot)
                return Application_Repo.DataList.Where(d => d.ID == entity.ApplicationID).Select(d => d.ShallowCopy(false,false)).SingleOrDefault();

        }


        /// <summary>
        /// Returns the message this one replies to. Root messages have a null ReplyToID and get
        /// null.
        /// </summary>
        public override ShortMessage LoadUpperUpperRef(CallContext cntx, ShortMessage entity)
        {

            lock(SyncRoot)
                return DataList.Where(d => d.ID == entity.ReplyToID).Select(d => d.ShallowCopy(false,false)).SingleOrDefault();

        }


        public override ShortMessageType LoadUpperShortMessageTypeRef(CallContext cntx, ShortMessage entity)
        {

            lock(SyncRoot)
                return ShortMessageTypeRepo.DataList.Where(d => d.ID == entity.TypeID).Select(d => d.ShallowCopy(false,false)).SingleOrDefault();

        }


        public override UserGroup LoadUpperUserGroupRef(CallContext cntx, ShortMessage entity)
        {

            lock(SyncRoot)
                return UserGroupRepo.DataList.Where(d => d.ID == entity.GroupID).Select(d => d.ShallowCopy(false,false)).SingleOrDefault();

        }


        public override User LoadUpperUser_FromID(CallContext cntx, ShortMessage entity)
        {

            lock(SyncRoot)
                return UserRepo.DataList.Where(d => d.ID == entity.FromID).Select(d => d.ShallowCopy(false,false)).SingleOrDefault();

        }


        public override User LoadUpperUser_ToID(CallContext cntx, ShortMessage entity)
        {

            lock(SyncRoot)
                return UserRepo.DataList.Where(d => d.ID == entity.ToID).Select(d => d.ShallowCopy(false,false)).SingleOrDefault();

        }


        /// <summary>
        /// Fills the upper references of entity and, through recursion, their references in turn. A
        /// relation is skipped when its set type is in excludedSets. A reference already on entity
        /// is kept; otherwise it is loaded as a copy. When futherDrillSets has an entry for the
        /// target's set type, that target's dependents are loaded too. Those loads add ShortMessage
        /// and the entry's RelatedSets to the exclusions, so the walk does not come back down into
        /// messages.
        /// </summary>
        public void RepoLoadDependOnsRecurs(CallContext cntx, ShortMessage entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            // A null entity is accepted and ignored.
            if (entity == null)
                return;


            if (excludedSets == null || !excludedSets.Contains(EntitySetType.Application_))
            {
                var repo = new Application_Repo();
                if (entity.Application_Ref == null)
                    entity.Application_Ref = LoadUpperApplication_Ref(cntx, entity);

                repo.RepoLoadDependOnsRecurs(cntx, entity.Application_Ref, excludedSets, futherDrillSets);

                if (futherDrillSets != null)
                {
                    var fd = futherDrillSets.Where(d => d.SetType == EntitySetType.Application_).SingleOrDefault();
                    if (fd != null)
                    {
                        var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        exsets.Add(EntitySetType.ShortMessage);
                        if (fd.RelatedSets != null && fd.RelatedSets.Length > 0)
                            exsets.AddRange(fd.RelatedSets);


                        repo.RepoLoadDependentsRecurs(cntx, entity.Application_Ref, exsets.ToArray(), futherDrillSets);
                    }
                }

            }




            // Walks up the reply chain. The parent message is loaded, given its MsgData, and its
            // own upper references are loaded by recursion with the same exclusions, so the walk
            // goes on until a message with no ReplyToID. Listing ShortMessage in excludedSets
            // stops this walk.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessage))
            {
                var repo = new ShortMessageRepo();
                if (entity.ReplyToID != null && entity.UpperRef == null)
                    entity.UpperRef = LoadUpperUpperRef(cntx, entity);

                if (entity.UpperRef != null)
                {
                    // The blob is fetched only when the reference does not have it loaded yet, and
                    // the flag is then set so it is not fetched again.
                    if(!entity.UpperRef.IsMsgDataLoaded)
                    {
                        var dataTup = repo.RepoLoadEntityMsgData(cntx,entity.UpperRef.ID);
                        entity.UpperRef.MsgData = dataTup.Item1;

                        entity.UpperRef.IsMsgDataLoaded = true;
                    }

                    repo.RepoLoadDependOnsRecurs(cntx, entity.UpperRef, excludedSets, futherDrillSets);

                    if (futherDrillSets != null)
                    {
                        var fd = futherDrillSets.Where(d => d.SetType == EntitySetType.ShortMessage).SingleOrDefault();
                        if (fd != null)
                        {
                            var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                            exsets.Add(EntitySetType.ShortMessage);
                            if (fd.RelatedSets != null && fd.RelatedSets.Length > 0)
                                exsets.AddRange(fd.RelatedSets);


                            repo.RepoLoadDependentsRecurs(cntx, entity.UpperRef, exsets.ToArray(), futherDrillSets);
                        }
                    }

                }

            }




            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessageType))
            {
                var repo = new ShortMessageTypeRepo();
                if (entity.ShortMessageTypeRef == null)
                    entity.ShortMessageTypeRef = LoadUpperShortMessageTypeRef(cntx, entity);

                repo.RepoLoadDependOnsRecurs(cntx, entity.ShortMessageTypeRef, excludedSets, futherDrillSets);

                if (futherDrillSets != null)
                {
                    var fd = futherDrillSets.Where(d => d.SetType == EntitySetType.ShortMessageType).SingleOrDefault();
                    if (fd != null)
                    {
                        var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        exsets.Add(EntitySetType.ShortMessage);
                        if (fd.RelatedSets != null && fd.RelatedSets.Length > 0)
                            exsets.AddRange(fd.RelatedSets);


                        repo.RepoLoadDependentsRecurs(cntx, entity.ShortMessageTypeRef, exsets.ToArray(), futherDrillSets);
                    }
                }

            }




            if (excludedSets == null || !excludedSets.Contains(EntitySetType.UserGroup))
            {
                // The group is optional: nothing is loaded without a GroupID. Its GroupDescription
                // is fetched separately, the same way MsgData is fetched above.
                var repo = new UserGroupRepo();
                if (entity.GroupID != null && entity.UserGroupRef == null)
                    entity.UserGroupRef = LoadUpperUserGroupRef(cntx, entity);


                if (entity.UserGroupRef != null)
                {
                    if(!entity.UserGroupRef.IsGroupDescriptionLoaded)
                    {
                        var dataTup = repo.RepoLoadEntityGroupDescription(cntx,entity.UserGroupRef.ID);
                        entity.UserGroupRef.GroupDescription = dataTup.Item1;

                        entity.UserGroupRef.IsGroupDescriptionLoaded = true;
                    }

                    repo.RepoLoadDependOnsRecurs(cntx, entity.UserGroupRef, excludedSets, futherDrillSets);

                    if (futherDrillSets != null)
                    {
                        var fd = futherDrillSets.Where(d => d.SetType == EntitySetType.UserGroup).SingleOrDefault();
                        if (fd != null)
                        {
                            var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                            exsets.Add(EntitySetType.ShortMessage);
                            if (fd.RelatedSets != null && fd.RelatedSets.Length > 0)
                                exsets.AddRange(fd.RelatedSets);


                            repo.RepoLoadDependentsRecurs(cntx, entity.UserGroupRef, exsets.ToArray(), futherDrillSets);
                        }
                    }

                }

            }




            // Sender and recipient are both governed by the single User entry in excludedSets and
            // in futherDrillSets, so they cannot be excluded or drilled separately.
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
            {
                var repo = new UserRepo();
                if (entity.User_FromID == null)
                    entity.User_FromID = LoadUpperUser_FromID(cntx, entity);

                repo.RepoLoadDependOnsRecurs(cntx, entity.User_FromID, excludedSets, futherDrillSets);

                if (futherDrillSets != null)
                {
                    var fd = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
                    if (fd != null)
                    {
                        var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                        exsets.Add(EntitySetType.ShortMessage);
                        if (fd.RelatedSets != null && fd.RelatedSets.Length > 0)
                            exsets.AddRange(fd.RelatedSets);


                        repo.RepoLoadDependentsRecurs(cntx, entity.User_FromID, exsets.ToArray(), futherDrillSets);
                    }
                }

            }
            
            if (excludedSets == null || !excludedSets.Contains(EntitySetType.User))
            {
                var repo = new UserRepo();
                // The recipient is optional: without a ToID no lookup happens and the recursion
                // below is skipped.
                if (entity.ToID != null && entity.User_ToID == null)
                    entity.User_ToID = LoadUpperUser_ToID(cntx, entity);


                if (entity.User_ToID != null)
                {
                    repo.RepoLoadDependOnsRecurs(cntx, entity.User_ToID, excludedSets, futherDrillSets);

                    if (futherDrillSets != null)
                    {
                        var fd = futherDrillSets.Where(d => d.SetType == EntitySetType.User).SingleOrDefault();
                        if (fd != null)
                        {
                            var exsets = excludedSets != null ? new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                            exsets.Add(EntitySetType.ShortMessage);
                            if (fd.RelatedSets != null && fd.RelatedSets.Length > 0)
                                exsets.AddRange(fd.RelatedSets);


                            repo.RepoLoadDependentsRecurs(cntx, entity.User_ToID, exsets.ToArray(), futherDrillSets);
                        }
                    }
                }
            }
            
        }



        /// <summary>
        /// Returns the stored attachment objects of this message rather than copies, optionally
        /// filtered and sorted by queryptr.
        /// </summary>
        public override IEnumerable<ShortMessageAttachment> RepoQueryLowerShortMessageAttachments(CallContext cntx, ShortMessage entity, SortToken queryptr)
        {
            return _QueryLowerShortMessageAttachments(cntx, entity, queryptr, false);
        }


        /// <summary>
        /// Shared by the Lower and AllLower variants, which differ only in shallowCopy. Without
        /// queryptr it returns every attachment whose MessageID matches. With one, the query
        /// provider is pointed at that subset and its generated query is run, and an invalid query
        /// throws. Results are turned into a list while the lock is held.
        /// </summary>
        private IEnumerable<ShortMessageAttachment> _QueryLowerShortMessageAttachments(CallContext cntx, ShortMessage entity, SortToken queryptr, bool shallowCopy)
        {

            lock(SyncRoot)
            {

                if (queryptr == null)
                    return ShortMessageAttachmentRepo.DataList.Where(d => d.MessageID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();

                IEnumerable<ShortMessageAttachment> qr = ShortMessageAttachmentRepo.DataList.Where(d => d.MessageID == entity.ID);




                // GenQuery works on the Source assigned here, so the token's filter and order
                // apply only to this message's attachments.
                var qp = queryptr.Provider as ShortMessageAttachmentRepoBase.QueryProvider;
                qp.Source = qr;
                bool valid;
                qr = qp.GenQuery(cntx, null, out valid);
                if(valid)
                    return qr.Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();

                throw new Exception("syntax error");
            }

        }


        /// <summary>
        /// Returns the results of ShallowCopy instead of the stored objects.
        /// </summary>
        public override IEnumerable<ShortMessageAttachment> RepoQueryAllLowerShortMessageAttachments(CallContext cntx, ShortMessage entity, SortToken queryptr)
        {
            return _QueryLowerShortMessageAttachments(cntx, entity, queryptr, true);
        }






        /// <summary>
        /// Audience counterpart of RepoQueryLowerShortMessageAttachments, matched through MsgID and
        /// returning stored objects.
        /// </summary>
        public override IEnumerable<ShortMessageAudience> RepoQueryLowerShortMessageAudiences(CallContext cntx, ShortMessage entity, SortToken queryptr)
        {
            return _QueryLowerShortMessageAudiences(cntx, entity, queryptr, false);
        }


        /// <summary>
        /// Same scheme as _QueryLowerShortMessageAttachments, applied to the audience list.
        /// </summary>
        private IEnumerable<ShortMessageAudience> _QueryLowerShortMessageAudiences(CallContext cntx, ShortMessage entity, SortToken queryptr, bool shallowCopy)
        {

            lock(SyncRoot)
            {

                if (queryptr == null)
                    return ShortMessageAudienceRepo.DataList.Where(d => d.MsgID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();

                IEnumerable<ShortMessageAudience> qr = ShortMessageAudienceRepo.DataList.Where(d => d.MsgID == entity.ID);




                var qp = queryptr.Provider as ShortMessageAudienceRepoBase.QueryProvider;
                qp.Source = qr;
                bool valid;
                qr = qp.GenQuery(cntx, null, out valid);
                if(valid)
                    return qr.Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();

                throw new Exception("syntax error");
            }

        }


        public override IEnumerable<ShortMessageAudience> RepoQueryAllLowerShortMessageAudiences(CallContext cntx, ShortMessage entity, SortToken queryptr)
        {
            return _QueryLowerShortMessageAudiences(cntx, entity, queryptr, true);
        }






        /// <summary>
        /// Returns the direct replies to this message as stored objects.
        /// </summary>
        public override IEnumerable<ShortMessage> RepoQueryLowerShortMessages(CallContext cntx, ShortMessage entity, SortToken queryptr)
        {
            return _QueryLowerShortMessages(cntx, entity, queryptr, false);
        }


        /// <summary>
        /// Same scheme applied to this repository's own list, selecting rows whose ReplyToID equals
        /// this message's ID.
        /// </summary>
        private IEnumerable<ShortMessage> _QueryLowerShortMessages(CallContext cntx, ShortMessage entity, SortToken queryptr, bool shallowCopy)
        {

            lock(SyncRoot)
            {

                if (queryptr == null)
                    return DataList.Where(d => d.ReplyToID == entity.ID).Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();

                IEnumerable<ShortMessage> qr = DataList.Where(d => d.ReplyToID == entity.ID);




                var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                qp.Source = qr;
                bool valid;
                qr = qp.GenQuery(cntx, null, out valid);
                if(valid)
                    return qr.Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();

                throw new Exception("syntax error");
            }

        }


        public override IEnumerable<ShortMessage> RepoQueryAllLowerShortMessages(CallContext cntx, ShortMessage entity, SortToken queryptr)
        {
            return _QueryLowerShortMessages(cntx, entity, queryptr, true);
        }


        /// <summary>
        /// Loads dependents as copies and stores them in the Changed arrays, which _repoAddOrUpdate
        /// reads on save, so saving a loaded graph resubmits every loaded child. For each child,
        /// upper references are loaded with ShortMessage excluded, so the walk does not climb back
        /// to this message. Its own dependents are loaded with the original exclusions.
        /// </summary>
        public void RepoLoadDependentsRecurs(CallContext cntx, ShortMessage entity, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessageAttachment))
            {
                // Copies are requested (shallowCopy true), so setting MsgData and the Changed
                // array below affects only these copies.
                var entlist = _QueryLowerShortMessageAttachments(cntx, entity, null, true).ToArray();
                var repo = new ShortMessageAttachmentRepo();
                foreach (var elm in entlist)
                {
                    // Each attachment gets its MsgData through the attachment repository, with one
                    // lookup per child.
                    elm.MsgData = repo.RepoLoadEntityMsgData(cntx, elm.ID).Item1;
                    elm.IsMsgDataLoaded = true;

                    var exsets = excludedSets != null ?
                        new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    exsets.Add(EntitySetType.ShortMessage);
                    repo.RepoLoadDependOnsRecurs(cntx, elm, exsets.ToArray(), futherDrillSets);

                    repo.RepoLoadDependentsRecurs(cntx, elm, excludedSets, futherDrillSets);
                }
                // This array replaces whatever ChangedShortMessageAttachments held before.
                entity.ChangedShortMessageAttachments = entlist;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessageAudience))
            {
                var entlist = _QueryLowerShortMessageAudiences(cntx, entity, null, true).ToArray();
                var repo = new ShortMessageAudienceRepo();
                foreach (var elm in entlist)
                {

                    var exsets = excludedSets != null ?
                        new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    exsets.Add(EntitySetType.ShortMessage);
                    repo.RepoLoadDependOnsRecurs(cntx, elm, exsets.ToArray(), futherDrillSets);

                    repo.RepoLoadDependentsRecurs(cntx, elm, excludedSets, futherDrillSets);
                }
                entity.ChangedShortMessageAudiences = entlist;
            }

            if (excludedSets == null || !excludedSets.Contains(EntitySetType.ShortMessage))
            {
                // Replies are expanded recursively through a new repository instance that shares
                // the static list, so a whole reply subtree is loaded below entity.
                var entlist = _QueryLowerShortMessages(cntx, entity, null, true).ToArray();
                var repo = new ShortMessageRepo();
                foreach (var elm in entlist)
                {
                    elm.MsgData = repo.RepoLoadEntityMsgData(cntx, elm.ID).Item1;
                    elm.IsMsgDataLoaded = true;

                    var exsets = excludedSets != null ?
                        new List<EntitySetType>(excludedSets) : new List<EntitySetType>();
                    exsets.Add(EntitySetType.ShortMessage);
                    repo.RepoLoadDependOnsRecurs(cntx, elm, exsets.ToArray(), futherDrillSets);

                    repo.RepoLoadDependentsRecurs(cntx, elm, excludedSets, futherDrillSets);
                }
                entity.ChangedShortMessages = entlist;
            }

        }


        /// <summary>
        /// Yields one node for each message with no ReplyToID, each wrapping a ShallowCopy in
        /// DataBehind. The sequence is lazy, so DataList is read as the caller enumerates.
        /// ChildExists starts as true, and procChilds and procSomeChilds set the measured value
        /// when children are loaded.
        /// </summary>
        public override IEnumerable<EntityAbs<ShortMessage>> RepoLoadRoots(CallContext cntx)
        {


            {
                var roots = DataList.Where(d => d.ReplyToID == null);
                foreach (var d in roots)
                {
                    var res = new EntityAbs<ShortMessage>(d)
                    {
                        DataBehind = d.ShallowCopy(false, false),
                        ParentExists = false,
                        ChildExists = true,
                    };
                    yield return res;
                }
            }
        }




        /// <summary>
        /// Returns a node for the message that node.DataBehind replies to. It returns null for a
        /// root, or when the parent is not in the store.
        /// </summary>
        public override EntityAbs<ShortMessage> RepoLoadParent(CallContext cntx, EntityAbs<ShortMessage> node)
        {


            {
                var res = DataList.Where(d => d.ID == node.DataBehind.ReplyToID).SingleOrDefault();
                if(res != null)
                {
                    return new EntityAbs<ShortMessage>(res)
                    {
                        DataBehind = res.ShallowCopy(false, false),
                        ChildExists = true
                    };
                }
            }

            return null;
        }




        /// <summary>
        /// Lazily yields a node for each direct reply to node's message.
        /// </summary>
        public override IEnumerable<EntityAbs<ShortMessage>> RepoLoadChildren(CallContext cntx, EntityAbs<ShortMessage> node)
        {


            {
                var children = DataList.Where(d => d.ReplyToID == node.DataBehind.ID);
                foreach (var d in children)
                {

                    var dat = new EntityAbs<ShortMessage>(d);
                    dat.DataBehind = d.ShallowCopy(false, false);
                    dat.ParentExists = true;
                    dat.ChildExists = true;
                    yield return dat;
                }
            }
        }


        /// <summary>
        /// Builds a tree around entity. It moves up one parent at a time: at most uplev levels, or
        /// up to the root when uplev is negative. At each ancestor it loads the ancestor's
        /// children, passing the node it came from as known_cn. The starting message's children are
        /// loaded last. lowlev limits depth below the start, and a negative value means no limit.
        /// Returns the highest ancestor reached, or the start node when uplev is 0.
        /// </summary>
        public override EntityAbs<ShortMessage> RepoLoadHierarchyRecurs(CallContext cntx, ShortMessage entity, int uplev = -1, int lowlev = -1)
        {

            string prev_dist = entity.DistinctString;
            EntityAbs<ShortMessage> current_node = new EntityAbs<ShortMessage>(entity);
            current_node.NodeLabel = prev_dist;
            current_node.DataBehind = entity.ShallowCopy(false, false);

            var ret_node = current_node;
            var d_node = current_node;
            EntityAbs<ShortMessage> prev_node = null;
            int lev = 0;
            if (uplev < 0)
            {
                while (true)
                {
                    // Each step up uses RepoLoadParent, which returns null at a root or a missing
                    // parent and so ends the walk.
                    var prnts = RepoLoadParent(cntx, d_node);
                    if (prnts == null)
                    {
                        ret_node = d_node;
                        break;
                    }

                    prev_node = d_node;

                    d_node = prnts;

                    lev++;


                    // An ancestor lev levels up starts at depth -lev, so maxlev still counts from
                    // the starting message. Example: with lowlev 1 the grandparent starts at -2,
                    // and its descendants are expanded down to depth 1, one level below the start.
                    if (lowlev < 0)
                        procChilds(cntx, new EntityAbs<ShortMessage>[] { d_node }, prev_node);
                    else
                        procSomeChilds(cntx, new EntityAbs<ShortMessage>[] { d_node }, prev_node, lowlev, -lev);



                }
            }
            else
            {
                while (lev < uplev)
                {
                    var prnts = RepoLoadParent(cntx, d_node);
                    if (prnts == null)
                    {
                        ret_node = d_node;
                        break;
                    }

                    prev_node = d_node;

                    d_node = prnts;

                    lev++;

                    if (lowlev < 0)
                        procChilds(cntx, new EntityAbs<ShortMessage>[] { d_node }, prev_node);
                    else
                        procSomeChilds(cntx, new EntityAbs<ShortMessage>[] { d_node }, prev_node, lowlev, -lev);

                    // When exactly uplev parents were found, the last one is the result. If the
                    // root came first, the break above already set it.
                    if (lev == uplev)
                        ret_node = prnts;

                }
            }




            // The starting node is expanded at depth 0.
            var l = new EntityAbs<ShortMessage>[] { current_node };
            if (lowlev < 0)
                procChilds(cntx, l, null);
            else
                procSomeChilds(cntx, l, null, lowlev, 0);

            return ret_node;
        }



        /// <summary>
        /// Loads the children of each node with no depth limit, recording them in ChildEntities and
        /// recursing into them. When known_cn is given, the child that IsEntityIdentical matches to
        /// it is replaced by known_cn in the list passed to the recursion. The new node stays in
        /// ChildEntities.
        /// </summary>
        private void procChilds(CallContext cntx, EntityAbs<ShortMessage>[] cns, EntityAbs<ShortMessage> known_cn)
        {

            foreach (var cn in cns)
            {
                var d = RepoLoadChildren(cntx, cn);
                if (d != null)
                {
                    var dx = d.ToArray();
                    // ChildExists is set here from the number of children actually found,
                    // replacing the initial true set by RepoLoadRoots and RepoLoadChildren.
                    cn.ChildExists = dx.Length > 0;
                    if (cn.ChildExists)
                    {
                        cn.ChildEntities.AddRange(dx);


                        if (known_cn == null)
                            procChilds(cntx, dx, null);
                        else
                        {
                            var remlist = new List<EntityAbs<ShortMessage>>();
                            foreach (var r in dx)
                            {
                                // IsEntityIdentical compares the data behind the nodes, because
                                // the fresh child node and known_cn are different wrapper objects.
                                if (r.DataBehind.IsEntityIdentical(known_cn.DataBehind))
                                    remlist.Add(known_cn);
                                else
                                    remlist.Add(r);
                            }
                            procChilds(cntx, remlist.ToArray(), null);
                        }
                    }
                }
                else
                    cn.ChildExists = false;

                cn.IsChildsLoaded = true;
            }
        }

        /// <summary>
        /// Depth-limited version of procChilds. Nodes at depth lev below maxlev get their children
        /// loaded, and the recursion goes one level deeper. Nodes at maxlev or beyond are left
        /// unexpanded, with ChildExists true and IsChildsLoaded false. Example: maxlev 2 starting
        /// from depth 0 loads children and grandchildren, and the grandchildren are left
        /// unexpanded.
        /// </summary>
        private void procSomeChilds(CallContext cntx, EntityAbs<ShortMessage>[] cns, EntityAbs<ShortMessage> known_cn, int maxlev, int lev)
        {

            if (lev < maxlev)
            {
                foreach (var cn in cns)
                {
                    var d = RepoLoadChildren(cntx, cn);
                    if (d != null)
                    {
                        var dx = d.ToArray();
                        cn.ChildExists = dx.Length > 0;
                        if (cn.ChildExists)
                        {
                            cn.ChildEntities.AddRange(dx);
                            cn.IsChildsLoaded = true;

                            if (known_cn == null)
                                procSomeChilds(cntx, dx, null, maxlev, lev + 1);
                            else
                            {
                                var remlist = new List<EntityAbs<ShortMessage>>();
                                foreach (var r in dx)
                                {
                                    if (r.DataBehind.IsEntityIdentical(known_cn.DataBehind))
                                        remlist.Add(known_cn);
                                    else
                                        remlist.Add(r);
                                }
                                procSomeChilds(cntx, remlist.ToArray(), null, maxlev, lev + 1);
                            }
                        }
                    }
                    else
                        cn.ChildExists = false;

                    cn.IsChildsLoaded = true;
                }
            }
            else
            {
                foreach (var cn in cns)
                {
                    cn.ChildExists = true;
                    cn.IsChildsLoaded = false;
                }
            }
        }





        /// <summary>
        /// Counts all messages, or those that remain after the query generated from queryptr.
        /// </summary>
        public override long RepoQueryItemCount(CallContext cntx, SortToken queryptr)
        {

            lock(SyncRoot)
            {

                var e = DataList.Select(d => d);

                if (queryptr == null)
                    return e.Count();



                var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                qp.Source = e;

                bool valid;
                var qr = qp.GenQuery(cntx, null, out valid);
                if(valid)
                    return qr.Count();

                throw new Exception("syntax error");




            }
        }

        /// <summary>
        /// Returns stored objects; RepoQueryAll returns copies.
        /// </summary>
        public override IEnumerable<ShortMessage> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, false);
        }

        /// <summary>
        /// maxcount is applied with Take after filtering and sorting, so it keeps the first
        /// maxcount results in query order. Without queryptr the order is the order of the list.
        /// </summary>
        private IEnumerable<ShortMessage> _Query(CallContext cntx, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {

            lock(SyncRoot)
            {

                if (queryptr == null)
                {
                    // Select is deferred; the ToList below runs it, including any copying, before
                    // the lock is released.
                    var res = DataList.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d);
                    if (maxcount != null)
                        res = res.Take(maxcount.Value);

                    return res.ToList();
                }

                var e = DataList.Select(d => d);

                var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                qp.Source = e;

                bool valid;
                IEnumerable<ShortMessage> qr = qp.GenQuery(cntx, null, out valid);
                if(valid)
                {
                    if (maxcount != null)
                       qr = qr.Take(maxcount.Value);

                    return qr.Select(d => shallowCopy ? d.ShallowCopy(false, false) : d).ToList();
                }

                throw new Exception("syntax error");
            }

        }
        public override IEnumerable<ShortMessage> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null)
        {
            return _Query(cntx, queryptr, maxcount, true);
        }



        /// <summary>
        /// Each constraint wrapper that is not null adds an equality test on its key, and a null
        /// wrapper matches everything. Example: with only FromIDWrap set, the count covers the
        /// messages from that user. A ReplyToIDWrap whose KeyValue is null selects root messages.
        /// </summary>
        public override long RepoConstraintQueryCount(CallContext cntx, ShortMessageSetConstraints constraints, SortToken queryptr)
        {

            lock(SyncRoot)
            {

                var e = DataList.Where(d =>
                         (constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true)  &&                          (constraints.FromIDWrap != null ? (d.FromID == constraints.FromIDWrap.KeyValue) : true)  &&                          (constraints.TypeIDWrap != null ? (d.TypeID == constraints.TypeIDWrap.KeyValue) : true)  &&                          (constraints.GroupIDWrap != null ? (d.GroupID == constraints.GroupIDWrap.KeyValue) : true)  &&                          (constraints.ReplyToIDWrap != null ? (d.ReplyToID == constraints.ReplyToIDWrap.KeyValue) : true)  &&                          (constraints.ToIDWrap != null ? (d.ToID == constraints.ToIDWrap.KeyValue) : true)                        );

                if (queryptr == null)
                {
                    return e.Count();
                }


                var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                qp.Source = e;

                bool valid;
                var qr = qp.GenQuery(cntx, null, out valid);
                if(valid)
                    return qr.Count();

                throw new Exception("syntax error");



            }
        }


        /// <summary>
        /// Tests each constraint set in turn and reports only the sets that match at least one
        /// message, with FkeysIndex giving the set's position in cnstSets. Example: for three sets
        /// matching 0, 4 and 2 messages, the result has two entries, index 1 with 4 and index 2
        /// with 2. An invalid query throws and ends the whole call.
        /// </summary>
        public override ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, ShortMessageSetConstraints[] cnstSets, SortToken queryptr)
        {

            lock(SyncRoot)
            {

                var res = new System.Collections.Generic.List<ConstraintsPtr>();
                for (int c = 0; c < cnstSets.Length; c++)
                {
                    var constraints = cnstSets[c];

                    // The lambda captures this iteration's constraints, and Count runs within the
                    // same iteration, so each count uses its own set.
                    var e = DataList.Where(d =>
                         (constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true)  &&                          (constraints.FromIDWrap != null ? (d.FromID == constraints.FromIDWrap.KeyValue) : true)  &&                          (constraints.TypeIDWrap != null ? (d.TypeID == constraints.TypeIDWrap.KeyValue) : true)  &&                          (constraints.GroupIDWrap != null ? (d.GroupID == constraints.GroupIDWrap.KeyValue) : true)  &&                          (constraints.ReplyToIDWrap != null ? (d.ReplyToID == constraints.ReplyToIDWrap.KeyValue) : true)  &&                          (constraints.ToIDWrap != null ? (d.ToID == constraints.ToIDWrap.KeyValue) : true)                        );

                    if (queryptr == null)
                    {
                        int cnt = e.Count();
                        if (cnt > 0)
                            res.Add(new ConstraintsPtr { FkeysIndex = c, ItemCount = cnt });
                    }
                    else
                    {

                        var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                        qp.Source = e;

                        bool valid;
                        var qr = qp.GenQuery(cntx, null, out valid);
                        if (valid)
                        {
                            int cnt = qr.Count();
                            if (cnt > 0)
                                res.Add(new ConstraintsPtr { FkeysIndex = c, ItemCount = (int)cnt });
                        }
                        else
                        { throw new Exception("syntax error"); }
                    }

                }

                return res.ToArray();
            }
        }

        public override IEnumerable<ShortMessage> RepoConstraintQuery(CallContext cntx, ShortMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, false);
        }

        /// <summary>
        /// Same as _Query, but the source is first narrowed by the constraint wrappers, with the
        /// same equality rules as RepoConstraintQueryCount.
        /// </summary>
        private IEnumerable<ShortMessage> _ConstraintQuery(CallContext cntx, ShortMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null, bool shallowCopy = true)
        {

            lock(SyncRoot)
            {

                var e = DataList.Where(d =>
                         (constraints.ApplicationIDWrap != null ? (d.ApplicationID == constraints.ApplicationIDWrap.KeyValue) : true)  &&                          (constraints.FromIDWrap != null ? (d.FromID == constraints.FromIDWrap.KeyValue) : true)  &&                          (constraints.TypeIDWrap != null ? (d.TypeID == constraints.TypeIDWrap.KeyValue) : true)  &&                          (constraints.GroupIDWrap != null ? (d.GroupID == constraints.GroupIDWrap.KeyValue) : true)  &&                          (constraints.ReplyToIDWrap != null ? (d.ReplyToID == constraints.ReplyToIDWrap.KeyValue) : true)  &&                          (constraints.ToIDWrap != null ? (d.ToID == constraints.ToIDWrap.KeyValue) : true)                        );

                if (queryptr == null)
                {
                    var res = e.Select(d => shallowCopy ? d.ShallowCopy(false,false) : d);
                    if (maxcount != null)
                        res = res.Take(maxcount.Value);
                    return res.ToList();
                }


                var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                qp.Source = e;

                bool valid;
                IEnumerable<ShortMessage> qr = qp.GenQuery(cntx, null, out valid);
                if(valid)
                {
                    if (maxcount != null)
                        qr = qr.Take(maxcount.Value);

                    return qr.Select(d => shallowCopy ? d.ShallowCopy(false,false) : d).ToList();
                }

                throw new Exception("syntax error");
            }
        }

        public override IEnumerable<ShortMessage> RepoConstraintQueryAll(CallContext cntx, ShortMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null)
        {
            return _ConstraintQuery(cntx, constraints, queryptr, maxcount, true);
        }

        /// <summary>
        /// Splits the query result into pages of pagesize. For each page in the block it returns
        /// the first and last item as copies, so a client can move between pages by their boundary
        /// items. pagesize must be positive, and queryptr must not be null because its Provider is
        /// used directly. Example without maxblocks: 23 items at pagesize 10 give rem 3 and three
        /// pages, covering items 0 to 9, 10 to 19 and 20 to 22. With maxblocks 2, the same 23 items
        /// exceed 20, so two full pages come back and flast is false.
        /// </summary>
        public override ShortMessagePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, ShortMessage prevlast, int? maxblocks = null)
        {

            lock(SyncRoot)
            {
                var e = DataList.Select(d => d);


                var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                qp.Source = e;

                bool valid;
                // prevlast is passed to GenQuery together with the source, so the query provider
                // decides where the block starts.
                var qr = qp.GenQuery(cntx, prevlast, out valid);
                if (!valid)
                    throw new Exception("syntax error");


                int pgcnt = qr.Count();

                int blkcnt, rem;
                bool flast;

                if (maxblocks != null)
                {
                    if (pgcnt > maxblocks * pagesize)
                    {
                        blkcnt = maxblocks.Value;
                        rem = 0;
                        flast = false;
                    }
                    else
                    {
                        rem = (pgcnt % pagesize);
                        blkcnt = rem != 0 ? (pgcnt / pagesize) + 1 : (pgcnt / pagesize);
                        flast = true;
                    }
                }
                else
                {
                    rem = (pgcnt % pagesize);
                    blkcnt = rem != 0 ? (pgcnt / pagesize) + 1 : (pgcnt / pagesize);
                    flast = true;
                }



                var pgblks = new ShortMessagePageBlock();

                pgblks.TotalEntities = pgcnt;
                // TotalPages counts every page of the result, even when maxblocks limits how many
                // come back in this block.
                pgblks.TotalPages = (pgcnt % pagesize == 0) ? (pgcnt / pagesize) : ((pgcnt / pagesize) + 1);

                if (blkcnt > 0)
                {
                    var olist = new List<ShortMessage>();
                    for (int bkcnt = 0; bkcnt < blkcnt; bkcnt++)
                    {
                        // Every page except the last holds pagesize items. The last holds rem, or
                        // a full page when rem is 0.
                        int bblkcnt = (bkcnt < (blkcnt - 1)) ? pagesize : (rem == 0 ? pagesize : rem);
                        // First and last items are added in pairs, so page k uses olist entries 2k
                        // and 2k+1 in the loop below.
                        var fitm = (bkcnt == 0) ? qr.Take(1).Single() : qr.Skip(bkcnt * pagesize).Take(1).Single();
                        olist.Add(fitm.ShallowCopy(false,false));
                        var litm = qr.Skip((bkcnt * pagesize) + bblkcnt - 1).Take(1).Single();
                        olist.Add(litm.ShallowCopy(false,false));
                    }


                    var pblst = new List<ShortMessagePage>();

                    for (int ix = 0; ix < olist.Count; ix = ix + 2)
                    {
                        var pb = new ShortMessagePage();
                        pb.Index_ = ix / 2;
                        pb.FirstItem = olist[ix];
                        pb.LastItem = olist[ix + 1];

                        pblst.Add(pb);
                    }

                    pgblks.IsLastBlock = flast;

                    if (maxblocks != null && !pgblks.IsLastBlock)
                        pgblks.IsLastBlock = olist.Count < maxblocks.Value;

                    if (pgblks.IsLastBlock && pblst.Count > 0)
                        pblst[pblst.Count - 1].IsLastPage = true;

                    pgblks.Pages = pblst.ToArray();
                    pgblks.BlockCount = pblst.Count;
                }
                else
                {
                    // With no matching items, the block still contains one empty page, so clients
                    // get at least one entry.
                    pgblks.BlockCount = 0;
                    pgblks.IsLastBlock = true;
                    pgblks.Pages = new ShortMessagePage[] { new ShortMessagePage() };
                }



                return pgblks;
            }
        }

        /// <summary>
        /// Returns up to pagesize items of the query result, starting where GenQuery places it
        /// given prevlast. The copies come from a deferred Select, so ShallowCopy runs as the
        /// caller enumerates the result, after the lock is released.
        /// </summary>
        public override IEnumerable<ShortMessage> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, ShortMessage prevlast)
        {

            lock(SyncRoot)
            {

                var e = DataList.Select(d => d);


                var qp = queryptr.Provider as ShortMessageRepoBase.QueryProvider;
                qp.Source = e;

                bool valid;
                var qr = qp.GenQuery(cntx, prevlast, out valid);
                if(!valid)
                    throw new Exception("syntax error");


                // Both branches yield at most pagesize items, since Take on a shorter result
                // returns it whole.
                List<ShortMessage> olist = qr.Count() > pagesize ? qr.Select(d => d).Take(pagesize).ToList() : qr.ToList();

                return olist.Select(d => d.ShallowCopy(false,false));


            }
        }




    }

}
