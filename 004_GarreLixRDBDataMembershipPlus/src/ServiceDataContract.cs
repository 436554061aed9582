/*
 * Enums and small data contracts for service status and progress reporting. They cover log
 * severity, per-entity operation results as combinable bit flags, and the processing states of an
 * entity set. The progress events report percentage done or total item counts for a set. The
 * conflict type pairs an item being updated with the item it collided with.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [DataContract]
    public enum AppLogLevel : int
    {
        /// <summary>
        /// Debug is 1 and each later member counts up by one: Info is 2, Warn 3, Error 4 and Fatal
        /// 5.
        /// </summary>
        [EnumMember]
        Debug = 1
        , [EnumMember]
        Info
        , [EnumMember]
        Warn
        , [EnumMember]
        Error
        , [EnumMember]
        Fatal
    }
        
    /// <summary>
    /// Entity level result of insert, update or delete operation
    /// </summary>
    [Serializable]
    [Flags]
    [DataContract]
    public enum EntityOpStatus : int
    {
        /// <summary>
        /// Each nonzero member is a distinct power of two, so several results can be combined in
        /// one value. For example, Updated | SyncConflict is 18, and HasFlag tests each bit.
        /// PostMapRequired, written as 1&lt;&lt;14, is 16384 and sits between 8192 and 32768.
        /// Unknown is 0, so it holds no bits.
        /// </summary>
        [EnumMember]
        Unknown = 0
        , [EnumMember]
        Added = 1
        , [EnumMember]
        Updated = 2
        , [EnumMember]
        OverwritingDenied = 4

        , [EnumMember]
        Duplication = 8
        , [EnumMember]
        SyncConflict = 16

        , [EnumMember]
        InvalideForeignKey = 32
        , [EnumMember]
        NewPrimaryKey = 64
        , [EnumMember]
        NewForeignKey = 128

        , [EnumMember]
        Deleted = 256
        , [EnumMember]
        DeleteNoExisting = 512

        , [EnumMember]
        NoOperation = 1024

        , [EnumMember]
        ParentsOpFailed = 2048
        , [EnumMember]
        ChildrenOpFailed = 4096
        , [EnumMember]
        AddNewDenied = 8192
        , [EnumMember]
        PostMapRequired = 1<<14
        , [EnumMember]
        GeneralInsertFailure = 32768
    }

    [DataContract]
    public enum EntitySetProcState : int
    {
        /// <summary>
        /// The values are implicit: Unknown 0, Processing 1, Stopped 2, Completed 3, Incomplete 4,
        /// ChangeConflict 5 and Failed 6.
        /// </summary>
        [EnumMember]
        Unknown = 0
        , [EnumMember]
        Processing
        , [EnumMember]
        Stopped
        , [EnumMember]
        Completed
        , [EnumMember]
        Incomplete
        , [EnumMember]
        ChangeConflict
        , [EnumMember]
        Failed
    }

    [DataContract]
    public class EnumProgressEvent
    {
        [DataMember]
        public EntitySetType SetType
        {
            get { return _setType; }
            set { _setType = value; }
        }

        [DataMember]
        public bool IsLoadEvent
        {
            get { return _isLoadEvent; }
            set { _isLoadEvent = value; }
        }

        /// <summary>
        /// No range is enforced on DonePercent. EstimatedTime is nullable, so it may be left unset.
        /// </summary>
        [DataMember]
        public double DonePercent
        {
            get;
            set;
        }

        [DataMember]
        public TimeSpan? EstimatedTime
        {
            get;
            set;
        }

        /// <summary>
        /// The set type defaults to Unknown and the load flag to false until they are assigned.
        /// </summary>
        private EntitySetType _setType = EntitySetType.Unknown;
        private bool _isLoadEvent = false;
    }

    [DataContract]
    public class EnumProgressStateEvent
    {
        [DataMember]
        public EntitySetType SetType
        {
            get { return _setType; }
            set { _setType = value; }
        }
        [DataMember]
        public EntitySetProcState ProcState
        {
            get { return _procState; }
            set { _procState = value; }
        }

        [DataMember]
        public Int64 TotalItems
        {
            get;
            set;
        }

        private EntitySetType _setType = EntitySetType.Unknown;
        /// <summary>
        /// With no assignment, an event reports Unknown for both set type and state, and 0 total
        /// items.
        /// </summary>
        private EntitySetProcState _procState = EntitySetProcState.Unknown;

    }


    /// <summary>
    /// Both items are the same reference type, and either may be left null because nothing here
    /// sets them.
    /// </summary>
    [DataContract]
    public class ConcurrentUpdateConflicts<EntityT> where EntityT : class
    {
        [DataMember]
        public EntityT UpdatingItem
        {
            get;
            set;
        }

        [DataMember]
        public EntityT ConflictItem
        {
            get;
            set;
        }
    }
}
