/*
 * Declares static classes that hold only integer constants, each naming a status flag for a
 * store's update result. Every value is a single power of two, so flags combine with | and are
 * tested with &. Two names declared on one line share one value, so either spelling sets the same
 * bit. RoleRepo builds and reads its OpStatus only through UpdateStatus, and nothing in RoleRepo
 * refers to the other classes.
 */
namespace GarreLix.RDB.Data.MembershipPlus.Demo
{
    // The names the store classes use for the bits of an update result's OpStatus. All of them
    // stand for the one bit set the literal codes in these files use: 1 added, 2 updated,
    // 4 overwriting denied, 8 key replaced, 16 concurrency conflict, 32 invalid foreign key,
    // 64 new primary key, 128 new foreign key, 256 deleted, 1024 nothing changed,
    // 2048 a related (upper) save failed, 4096 a lower save failed.

    public static class UpdateStatus
    {
        /// <summary>
        /// Flags build up by OR. A role inserted after its parent's key changed gets AddedNew |
        /// ForeignKeyModified = 1 | 128 = 129, and (129 &amp; AddedNew) != 0 still reads as added.
        /// </summary>
        public const int AddedNew = 1, New = 1;
        public const int Updated = 2, Merged = 2;
        /// <summary>
        /// RoleRepo sets this when a stored role may not be overwritten and the context says to
        /// ignore invalid items. When it appears in a related save's result, it is one of the bits
        /// that makes the dependent save stop.
        /// </summary>
        public const int Duplicated = 4, Corrupted = 4;
        /// <summary>
        /// RoleRepo reads this bit on a related save's result. When the bit is set and the returned
        /// ID differs from the foreign key, the dependent role is marked ForeignKeyModified.
        /// </summary>
        public const int KeyModified = 8, KeyUpdated = 8;
        /// <summary>
        /// Set by RoleRepo when a foreign key names no stored row and invalid items are ignored.
        /// The role is then returned without being stored.
        /// </summary>
        public const int Ignored = 32, Invalid = 32;
        public const int AllocatedNew = 64;
        public const int ForeignKeyModified = 128, RelatedAllocatedNew = 128;
        /// <summary>
        /// RoleRepo passes this value alone to OnEntityUpdated once a role has been taken out of
        /// its list.
        /// </summary>
        public const int Deleted = 256, Removed = 256;
        /// <summary>
        /// RoleRepo sets this when a stored role with the same ID exists and none of the tracked
        /// fields changed. No change event is raised in that case.
        /// </summary>
        public const int PartialUpdated = 1024, Identical = 1024;
        /// <summary>
        /// RoleRepo sets this on the dependent role when saving its referenced application or
        /// parent role fails, and then returns at once.
        /// </summary>
        public const int ForeignKeyConflicted = 2048, RelatedConflict = 2048;
        /// <summary>
        /// RoleRepo counts this bit as a failure when it is found in a related save's result.
        /// </summary>
        public const int RelationshipConflicted = 4096, RelatedCorrupted = 4096;
    }

    /// <summary>
    /// OpReturn and the classes after it only give other names to bits. A status written with one
    /// class's names has to be read with the same class's names, because meanings for a value
    /// differ between classes.
    /// </summary>
    public static class OpReturn
    {
        public const int AffectOneRow = 1;
        public const int ColumnMergedUpdated = 2;
        public const int IgnoredInvalidated = 32;
        public const int NoColumnToMerge = 1024;
        public const int Conflict = 2048;
        public const int MergeConflict = 4096;
    }

    public static class CardinalDBOpCode
    {
        public const int EntityAdd = 1;
        public const int EntityUpdate = 2;
        public const int IgnoreInvalideUpdate = 4;
        public const int EntityKeyUpdate = 8;
        public const int EntityRemove = 256;
        public const int EntityInvalideUpdate = 1024;
    }

    public static class UpdateOpStatus
    {
        public const int Added = 1;
        public const int Updated = 2, Merged = 2;
        public const int UpdateBlocked = 4, Duplication = 4;
        public const int PrimaryKeyChanged = 8;
        public const int ConcurrencyViolation = 16;
        public const int Ignored = 32, NotExecuted = 32;
        public const int PrimaryKeyModified = 64, AutoOverwrittenUpdateOk = 64;
        public const int ForeignKeyModified = 128, LocalIdsChanged = 128;
        public const int Removed = 256, AutoDeletedUpdateOk = 256;
        public const int NoOperation = 1024, Exists = 1024;
        public const int NoValidForeignKey = 2048, DependencyViolation = 2048;
        public const int DependencyNotSupported = 4096;
    }

    public static class RepoUpdateOpStatus
    {
        public const int New = 1;
        public const int FullUpdate = 2;
        public const int EntityConflict = 4;
        public const int PkUpdate = 8;
        public const int EntityDelete = 256;
        public const int EmptyUpdate = 1024;
    }

    public static class EntityUpdateStatus
    {
        public const int Added = 1;
        public const int Replaced = 2;
        public const int OverrideNotAllowed = 4;
        public const int KeyAssigned = 8;
        public const int NotApplicable = 32;
        public const int NewKeyAssigned = 64;
        public const int ForeignKeyUpdated = 128;
        public const int Removed = 256;
        public const int UpdatingNotRequired = 1024;
        public const int Conflicted = 2048;
        public const int RejectedRDBErrors = 4096;
    }

    public static class ShortMessageUpdateStatus
    {
        public const int Added = 1;
        public const int Updated = 2;
        public const int ConflictEntity = 4, Ignored = 4;
        public const int Touched = 8;
        public const int ForeigkeyViolated = 32;
        public const int RelatedUpperUpdated = 128;
        public const int Removed = 256;
        public const int RelatedLowerUpdated = 1024;
        public const int RelatedUpperUpdateFailed = 2048;
        public const int RelatedLowerUpdateFailed = 4096;
    }

    public static class ApplicationUpdateStatus
    {
        /// <summary>
        /// ApplicationUpdateStatus and the three classes after it name only the update, conflict
        /// and failure bits. They use the same values ShortMessageUpdateStatus gives those names.
        /// </summary>
        public const int Updated = 2, ConflictEntity = 4, ForeigkeyViolated = 32, RelatedUpperUpdateFailed = 2048, RelatedLowerUpdateFailed = 4096;
    }

    public static class ShortMessageTypeUpdateStatus
    {
        public const int Updated = 2, ConflictEntity = 4, ForeigkeyViolated = 32, RelatedUpperUpdateFailed = 2048, RelatedLowerUpdateFailed = 4096;
    }

    public static class UserGroupUpdateStatus
    {
        public const int Updated = 2, ConflictEntity = 4, ForeigkeyViolated = 32, RelatedUpperUpdateFailed = 2048, RelatedLowerUpdateFailed = 4096;
    }

    public static class UserUpdateStatus
    {
        public const int Updated = 2, ConflictEntity = 4, ForeigkeyViolated = 32, RelatedUpperUpdateFailed = 2048, RelatedLowerUpdateFailed = 4096;
    }

    public static class ResultStatus
    {
        /// <summary>
        /// Here Error is 4 and Ignored is 8, where UpdateStatus uses 4 for Duplicated and 32 for
        /// Ignored. Only compare values against names from the class that produced them.
        /// </summary>
        public const int Inserted = 1, Updated = 2, Error = 4, Ignored = 8, Deleted = 256, NotFoundInDb = 1024;
    }

    public static class CallResultStatus
    {
        public const int FKeyInvalidRef = 32, ModifiedRelational = 128, DependentFail = 2048;
    }

    public static class ResultType
    {
        public const int Added = 1, Updated = 2, IgnoreInvalid = 4, KeyModified = 8, Deleted = 256, NoChange = 1024;
    }

    public static class SyncOpStatus
    {
        /// <summary>
        /// The value 16 has no name in this class; its names run over two lines of one declaration.
        /// </summary>
        public const int Added = 1, Modified = 2, Failed = 4, Updated = 8, Ignored = 32, NewKey = 64, ForeKeyModified = 128,
            Removed = 256, AlreadyManaged = 1024, IntegrityVoilation = 2048, NotFound = 4096;
    }

    public static class EOpStatus
    {
        public const int ADDED = 1, INSERTED = 1, PARTIAL_UPDATED = 2, NOT_OVERRIDE = 4, UPDATED = 8, INVALIDATED = 32,
            CASCADE_INSERT = 128, DELETED = 256, NOCHANGE = 1024, FAILED_RELATED_CONFLICTED = 2048, FAILED_RELATED = 4096;
    }

    public static class EntityUpdateOps
    {
        public const int itemAdded = 1, itemUpdated = 2, itemIgnored = 4, assignAutoValue = 8, itemDeleted = 256, noOperation = 1024;
    }

    public static class OperationStatus
    {
        public const int InsertedFlag = 1, Merged = 2, Existing = 4, PrimaryKeyAssigned = 8, FailedToAssignKey = 32,
            EntityAssignMask = 64, FKRolePropertyAssigned = 128, Removed = 256, UpToDate = 1024,
            FirstDependOnConflict = 2048, SecondDependOnConflict = 4096;
    }

    public static class RepoOpStatus
    {
        public const int _NEW = 1, _UPDATED = 2, _INVALID = 4, _KEY_CHANGED = 8, _DEPENDENT_MISSING = 32, _CHANGED = 64,
            _FK_CHANGED = 128, _DELETED = 256, _IGNORED = 1024, _RELATED_OFFLINE = 2048, _RECURSIVE_OFFLINE = 4096;
    }

    public static class RepoUpdateInfo
    {
        /// <summary>
        /// The class is nested, so callers write RepoUpdateInfo.EzOpStatus.OPINSERT and so on. The
        /// outer class holds nothing else.
        /// </summary>
        public static class EzOpStatus
        {
            public const int OPINSERT = 1, OPUPDATE = 2, OPREJECTED = 4, OPCONFLICT = 8, OPIGNORED = 32, OPNEWINSERT = 64,
                OPKEYUPDATED = 128, OPDELETE = 256, OPNOOP = 1024, OPFAILED = 2048, OPSTOREBUSY = 4096;
        }
    }

    public static class RepoUpdateResultOpStatus
    {
        public const int NewItemSaved = 1, ExistingItemSaved = 2, HadDataCorruption = 4, KeyFieldChanged = 8, HadException = 32,
            NewItemInserted = 64, ParentUpdated = 128, ExistingItemRemoved = 256, Identical = 1024, HadBadData = 2048,
            HadUncheckableData = 4096;
    }

    public static class EntityOperationStatus
    {
        public const int INSERTED = 1, UPDATED = 2, NOT_UPDATED_RECENT = 4, ID_OVERRIDED = 8, INVALIDE_ITEM_IGNORED = 32,
            OVERRIDED = 64, UPDATE_FAILURE = 128, DELETED = 256, NO_UPDATING_NEEDED = 1024, REF_FAILURE = 2048;
    }
}
