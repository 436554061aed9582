/*
 * Defines the serializable data-contract types that carry users' role-change history records and
 * the sets, pages and update results built around them. UsersRoleHistory is the record itself:
 * ShallowCopy and MergeChanges copy its fields, and optional loader delegates fill its Role and
 * User references on first read, which DistinctString reads in turn.
 * UsersRoleHistorySetConstraints groups records by three foreign keys, each wrapped in
 * ForeignKeyData, and its CacheKey joins the per-key cache strings. The page and page-block
 * classes hold records for paging, and UsersRoleHistoryUpdateResult reports a save through bit
 * flags plus the entities involved. The remaining classes are plain carriers describing entity
 * sets and root entities.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Describes one set of history records by the operator, role and user keys they share.
    /// ItemCount travels with the keys but takes no part in CacheKey or IsTheSameAs.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UsersRoleHistorySetConstraints
    {
        public string CacheKey
        {
            get
            {
                // Built once on first read and never refreshed, so changing a wrap afterwards
                // leaves the old key in place. A null wrap adds an empty segment, but a wrap
                // holding a null value adds "null". For example, operator "op1", role 3 and no
                // user wrap give "op1_3__", while a user wrap with a null KeyValue gives
                // "op1_3_null_".
                if (_cacheKey == null)
                    _cacheKey = ((OperatorIDWrap != null) ? OperatorIDWrap.CacheKey : "") + "_" + ((RoleIDWrap != null) ? RoleIDWrap.CacheKey : "") + "_" + ((UserIDWrap != null) ? UserIDWrap.CacheKey : "") + "_";
                return _cacheKey;
            }
        }
        /// <summary>
        /// Not a DataMember, so it is not serialized and a received copy computes its key afresh.
        /// </summary>
        private string _cacheKey = null;

        private ForeignKeyData<string> _operatorIDWrap;
        
        private ForeignKeyData<int> _roleIDWrap;
        
        private ForeignKeyData<string> _userIDWrap;
        
        private int _itemCount;
        
        [DataMember()]
        public ForeignKeyData<string> OperatorIDWrap { get { return _operatorIDWrap; } set { _operatorIDWrap = value; } }
        [DataMember()]
        public ForeignKeyData<int> RoleIDWrap { get { return _roleIDWrap; } set { _roleIDWrap = value; } }
        [DataMember()]
        public ForeignKeyData<string> UserIDWrap { get { return _userIDWrap; } set { _userIDWrap = value; } }
        [DataMember()]
        public int ItemCount { get { return _itemCount; } set { _itemCount = value; } }

        /// <summary>
        /// Compares only the three key values, not ItemCount. Every wrap on both sides is
        /// dereferenced, so a null argument or a null wrap throws NullReferenceException. String
        /// keys are compared by content, and two null keys count as equal.
        /// </summary>
        public bool IsTheSameAs(UsersRoleHistorySetConstraints constraints)
        {
            return (OperatorIDWrap.KeyValue == constraints.OperatorIDWrap.KeyValue
                 && RoleIDWrap.KeyValue == constraints.RoleIDWrap.KeyValue
                 && UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue
                );
        }
    }

    /// <summary>
    /// Groups a batch of constraint sets with a long count and a next-page id string. The class
    /// only stores the three values and applies no rules to them.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class UsersRoleHistorySetConstraintsColl
    {
        private long _allCounts;
        
        private string _nextPageId;
        
        private UsersRoleHistorySetConstraints[] _availableOnes;
        
        [DataMember()]
        public long AllCounts { get { return _allCounts; } set { _allCounts = value; } }
        [DataMember()]
        public string NextPageId { get { return _nextPageId; } set { _nextPageId = value; } }
        [DataMember()]
        public UsersRoleHistorySetConstraints[] AvailableOnes { get { return _availableOnes; } set { _availableOnes = value; } }
    }

    /// <summary>
    /// Holds a run of pages together with entity and page totals. BlockCount and IsLastBlock are
    /// stored as given; nothing here keeps them in step with Pages.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class UsersRoleHistoryPageBlock
    {
        #region Scalar Properties

        [DataMember()]
        public Int64 TotalEntities { get { return _totalEntities; } set { _totalEntities = value; } }
        private Int64 _totalEntities = 0;

        [DataMember()]
        public Int64 TotalPages { get { return _totalPages; } set { _totalPages = value; } }
        private Int64 _totalPages = 0;

        [DataMember()]
        public int BlockCount { get { return _blockCount; } set { _blockCount = value; } }
        private int _blockCount = 0;

        // End of Scalar Properties
        #endregion
        #region Scalar Members

        private bool _isLastBlock;

        // End of Scalar Members
        #endregion

        [DataMember()]
        public bool IsLastBlock { get { return _isLastBlock; } set { _isLastBlock = value; } }

        #region Complex Members

        private UsersRoleHistoryPage[] _pages;

        // End of Complex Members
        #endregion

        #region External Getters And Setters

        [DataMember()]
        public UsersRoleHistoryPage[] Pages { get { return _pages; } set { _pages = value; } }

        // End External Getters And Setters
        #endregion
    }

    /// <summary>
    /// One page of history records. Only FirstItem, LastItem and the scalars are DataMembers, so
    /// the list in Items is left out when the page is serialized.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class UsersRoleHistoryPage
    {
        #region Scalar Properties

        [DataMember()]
        public int Index_ { get { return _index; } set { _index = value; } }
        private int _index = 0;

        /// <summary>
        /// Derived from the zero-based Index_, so Index_ 0 reads as "1" and Index_ 9 as "10". The
        /// empty setter lets the serializer write the member without error and discards whatever it
        /// is given.
        /// </summary>
        [DataMember()]
        public string PageNumber { get { return (Index_ + 1).ToString(); } set { } }

        // End of Scalar Properties
        #endregion
        #region Scalar Members

        private bool _isLastPage;

        // End of Scalar Members
        #endregion

        [DataMember()]
        public bool IsLastPage { get { return _isLastPage; } set { _isLastPage = value; } }


        #region Constructor
        /// <summary>
        /// Sets the zero-based index. Index_ can still be changed later through its setter.
        /// </summary>
        public UsersRoleHistoryPage(int idx)
        {
            _index = idx;
        }
        // End Constructor
        #endregion

        #region Extra Fields
        [DataMember()]
        public UsersRoleHistory FirstItem { get { return _firstItem; } set { _firstItem = value; } }

        [DataMember()]
        public UsersRoleHistory LastItem { get { return _lastItem; } set { _lastItem = value; } }

        #region Complex Members
        private UsersRoleHistory _firstItem;
        private UsersRoleHistory _lastItem;
        private List<UsersRoleHistory> _items;

        // End of Complex Members
        #endregion

        #region External Getters And Setters

        public List<UsersRoleHistory> Items { get { return _items; } set { _items = value; } }

        // End External Getters And Setters
        #endregion
        #endregion
    }

    /// <summary>
    /// Reports one save. OpStatus and RelatedOpStatus hold the flag constants below, and
    /// UpdatedItem and ConflictItem are the entities reported. EntityInfo gives "NULL" when there
    /// is no UpdatedItem, and otherwise that item's multi-line ToString text.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class UsersRoleHistoryUpdateResult : IUpdateResult
    {
        #region Status Bits

        // The OpStatus bits the store sets and reads: 1 added, 2 updated, 4 overwriting denied,
        // 8 key replaced, 32 invalid foreign key, 64 new primary key, 128 new foreign key,
        // 256 deleted, 1024 nothing changed, 2048 a related save failed.
        public const int logicallynew = 1;
        /// <summary>
        /// The values are powers of two, so several fit in one int. For example, OpStatus 3 has
        /// both 1 and 2 set, and (OpStatus &amp; entityupdated) != 0 tests for the second.
        /// </summary>
        public const int entityupdated = 2;
        public const int duplicated = 4;
        public const int idupdated = 8;
        public const int invalidated = 32;
        public const int idowerwritten = 64;
        public const int entityvaluecorrupted = 128;
        public const int removed = 256;
        public const int unchanged = 1024;
        public const int conflict = 2048;

        // End of Status Bits
        #endregion

        #region Scalar Properties

        [DataMember()]
        public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }
        /// <summary>
        /// Zero means no flag is set.
        /// </summary>
        private int _opStatus = 0;

        [DataMember()]
        public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }
        private int _relatedOpStatus = 0;

        // End of Scalar Properties
        #endregion

        #region Complex Members

        private UsersRoleHistory _updatedItem;


        private UsersRoleHistory _conflictItem;

        // End of Complex Members
        #endregion

        #region External Getters And Setters

        [DataMember()]
        public UsersRoleHistory UpdatedItem { get { return _updatedItem; } set { _updatedItem = value; } }

        [DataMember()]
        public UsersRoleHistory ConflictItem { get { return _conflictItem; } set { _conflictItem = value; } }

        // End External Getters And Setters
        #endregion

        public string EntityInfo { get { return UpdatedItem == null ? "NULL" : UpdatedItem.ToString(); } }
    }

    /// <summary>
    /// Pairs one entity set type with an array of set types; the class only carries the two values.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class EntitySetRelation
    {
        #region External Getters And Setters

        [DataMember()]
        public EntitySetType SetType { get { return _setType; } set { _setType = value; } }

        [DataMember()]
        public EntitySetType[] RelatedSets { get { return _relatedSets; } set { _relatedSets = value; } }

        #endregion
        #region Members

        private EntitySetType _setType;
        
        private EntitySetType[] _relatedSets;

        #endregion
    }

    /// <summary>
    /// Wraps one key value of type T for serialization and for building cache keys.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class ForeignKeyData<T>
    {
        #region Members

        private T _keyValue;

        #endregion
        #region External Getters And Setters

        [DataMember()]
        public T KeyValue { get { return _keyValue; } set { _keyValue = value; } }

        #endregion

        /// <summary>
        /// The cast to object lets the null test compile for any T. For value types such as int it
        /// is never null, so role 3 gives "3", while a null string key gives "null".
        /// </summary>
        public string CacheKey { get { return (object)KeyValue == null ? "null" : KeyValue.ToString(); } }
    }

    /// <summary>
    /// Carries FkeysIndex together with an item count, both stored as given.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class ConstraintsPtr
    {
        #region External Getters And Setters

        [DataMember()]
        public int FkeysIndex { get { return _fkeysIndex; } set { _fkeysIndex = value; } }
        /// <summary>
        /// Stays -1 until assigned.
        /// </summary>
        private int _fkeysIndex = -1;

        [DataMember()]
        public int ItemCount { get { return _itemCount; } set { _itemCount = value; } }

        #endregion
        #region Members

        private int _itemCount;

        #endregion
    }

    /// <summary>
    /// Describes one property by type name, name and whether it accepts null, stored as given.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class RootFKInfo
    {
        #region External Getters And Setters

        [DataMember()]
        public string PropType { get { return _propType; } set { _propType = value; } }

        [DataMember()]
        public string PropName { get { return _propName; } set { _propName = value; } }

        [DataMember()]
        public bool PropNullable { get { return _propNullable; } set { _propNullable = value; } }

        #endregion
        #region Members

        private string _propType;
        
        private string _propName;
        
        private bool _propNullable;

        #endregion
    }

    /// <summary>
    /// Names an entity, marks it with TrueRoot and lists RootFKInfo entries for it.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class RootEntityInfo
    {
        #region External Getters And Setters

        [DataMember()]
        public string EntityName { get { return _entityName; } set { _entityName = value; } }

        [DataMember()]
        public bool TrueRoot { get { return _trueRoot; } set { _trueRoot = value; } }

        [DataMember()]
        public RootFKInfo[] Fkeys { get { return _fkeys; } set { _fkeys = value; } }

        #endregion
        #region Members

        private string _entityName;
        
        private bool _trueRoot;
        
        private RootFKInfo[] _fkeys;

        #endregion
    }

    /// <summary>
    /// One logged change of a user's role, made by an operator. It has no editable fields; the store
    /// matches it on (ChangeDate, RoleID, UserID).
    /// </summary>
    [Serializable]
    [DataContract]
    public class UsersRoleHistory : IDbEntity
    {
        #region IDbEntity members

        [DataMember]
        public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }
        /// <summary>
        /// Starts false for a new entity. MergeChanges checks it on the target to decide whether to
        /// copy anything.
        /// </summary>
        private bool _isPersisted = false;

        /// <summary>
        /// While false, setting an editable field does not raise its Modified flag. Not a DataMember,
        /// so a deserialized entity starts with it off.
        /// </summary>
        public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }
        private bool _startAutoUpdating = false;

        [DataMember]
        public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }
        /// <summary>
        /// Stays -1 until assigned.
        /// </summary>
        private int _updateIndex = -1;

        /// <summary>
        /// The key fields, one "name = value" line each.
        /// </summary>
        public string SignatureString
        {
            get
            {
                // With ID 42 this yields "ID = 42", because the trailing line break is trimmed
                // away.
                string signature = "";
                signature += "ID = " + ID + "\r\n";
                return signature.Trim();
            }
        }

        /// <summary>
        /// Computed on first read and kept until set back to null.
        /// </summary>
        [DataMember]
        public string DistinctString
        {
            get
            {
                // Reading this calls GetDistinctString, which reads RoleRef and User_UserID and so
                // may run their loader delegates.
                if (_distinctString == null) _distinctString = GetDistinctString(true);
                return _distinctString;
            }
            set { _distinctString = value; }
        }
        private string _distinctString = null;

        private string GetDistinctString(bool ShowPathInfo)
        {
            // For example, Operation "Add", a role whose DistinctString is "R" and a user whose
            // DistinctString is "U" give "Add R for U (", then ChangeDate in the current culture's
            // default format, then ")". A missing reference leaves its slot empty.
            return string.Format("{0} {1} for {2} ({3})", Operation, (RoleRef != null ? RoleRef.DistinctString : ""), (User_UserID != null ? User_UserID.DistinctString : ""), ChangeDate);
        }

        /// <summary>
        /// Starts true, so a new entity counts as changed until it is stored or copied without its state.
        /// </summary>
        [DataMember]
        public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }
        private bool _isEntityChanged = true;

        [DataMember]
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }
        private bool _isDeleted = false;

        #endregion IDbEntity members

        public UsersRoleHistory() : base() { }

        #region Entity properties

        /// <summary>
        /// The key. The setters below compare before assigning, so setting an equal value leaves
        /// the field untouched.
        /// </summary>
        [Key, Editable(false)]
        [DataMember(IsRequired = true)]
        public int ID
        {
            get { return _ID; }
            set
            {
                if (_ID != value)
                {
                    _ID = value;
                }
            }
        }
        private int _ID = default(int);

        /// <summary>
        /// Holds DateTime's default value, year 1, until set; DistinctString ends with it.
        /// </summary>
        [Editable(false), Required]
        [DataMember(IsRequired = true)]
        public DateTime ChangeDate
        {
            get { return _ChangeDate; }
            set
            {
                if (_ChangeDate != value)
                {
                    _ChangeDate = value;
                }
            }
        }
        private DateTime _ChangeDate = default(DateTime);

        /// <summary>
        /// NormalizeValues replaces a null value here with "", and DistinctString puts this value
        /// first.
        /// </summary>
        [Editable(false), Required]
        [DataMember(IsRequired = true)]
        public string Operation
        {
            get { return _Operation; }
            set
            {
                if (_Operation != value)
                {
                    _Operation = value;
                }
            }
        }
        private string _Operation = default(string);

        [Editable(false)]
        [DataMember(IsRequired = true)]
        public int SubPriority
        {
            get { return _SubPriority; }
            set
            {
                if (_SubPriority != value)
                {
                    _SubPriority = value;
                }
            }
        }
        private int _SubPriority = default(int);

        /// <summary>
        /// OperatorID and UserID are optional in the contract and may be null. ToString prints them
        /// as null rather than quoted.
        /// </summary>
        [Editable(false)]
        [DataMember(IsRequired = false)]
        public string OperatorID
        {
            get { return _OperatorID; }
            set
            {
                if (_OperatorID != value)
                {
                    _OperatorID = value;
                }
            }
        }
        private string _OperatorID = default(string);

        /// <summary>
        /// An int, so it reads 0 rather than null until set.
        /// </summary>
        [Editable(false)]
        [DataMember(IsRequired = true)]
        public int RoleID
        {
            get { return _RoleID; }
            set
            {
                if (_RoleID != value)
                {
                    _RoleID = value;
                }
            }
        }
        private int _RoleID = default(int);

        [Editable(false)]
        [DataMember(IsRequired = false)]
        public string UserID
        {
            get { return _UserID; }
            set
            {
                if (_UserID != value)
                {
                    _UserID = value;
                }
            }
        }
        private string _UserID = default(string);

        #endregion Entity properties

        #region Entity references

        /// <summary>
        /// The Role this entity refers to through RoleID. While unset it is loaded on read by
        /// AutoLoadRoleRef, and a loader result of null is not kept.
        /// </summary>
        [DataMember]
        public Role RoleRef
        {
            get
            {
                // A null loader result leaves the field null, so the loader runs again on every
                // later read until it returns a role. Setting the property to null lets the loader
                // run again.
                if (_RoleRef == null && AutoLoadRoleRef != null) _RoleRef = AutoLoadRoleRef();
                return _RoleRef;
            }
            set { _RoleRef = value; }
        }
        private Role _RoleRef = null;

        /// <summary>
        /// Not a DataMember and not copied by ShallowCopy, so received or copied entities have no
        /// loader until the caller assigns one.
        /// </summary>
        public Func<Role> AutoLoadRoleRef = null;

        /// <summary>
        /// The User this entity refers to through UserID. While unset it is loaded on read by
        /// AutoLoadUser_UserID, and a loader result of null is not kept.
        /// </summary>
        [DataMember]
        public User User_UserID
        {
            get
            {
                if (_User_UserID == null && AutoLoadUser_UserID != null) _User_UserID = AutoLoadUser_UserID();
                return _User_UserID;
            }
            set { _User_UserID = value; }
        }
        private User _User_UserID = null;

        /// <summary>
        /// Follows the same rules as AutoLoadRoleRef.
        /// </summary>
        public Func<User> AutoLoadUser_UserID = null;

        /// <summary>
        /// The User this entity refers to through OperatorID. While unset it is loaded on read by
        /// AutoLoadUser_OperatorID, and a loader result of null is not kept.
        /// </summary>
        [DataMember]
        public User User_OperatorID
        {
            get
            {
                if (_User_OperatorID == null && AutoLoadUser_OperatorID != null) _User_OperatorID = AutoLoadUser_OperatorID();
                return _User_OperatorID;
            }
            set { _User_OperatorID = value; }
        }
        private User _User_OperatorID = null;

        /// <summary>
        /// Follows the same rules as AutoLoadRoleRef, for the operator's User.
        /// </summary>
        public Func<User> AutoLoadUser_OperatorID = null;

        #endregion Entity references

        #region Methods

        /// <summary>
        /// No field is editable, so a persisted "to" is left as it is. Otherwise every field is copied over.
        /// </summary>
        public static void MergeChanges(UsersRoleHistory from, UsersRoleHistory to)
        {
            // A null "to" throws here. A null "from" throws only when "to" is not persisted.
            if (to.IsPersisted)
            {
            }
            else
            {
                // IsEntityChanged, IsDeleted, DistinctString and the references are not copied, so
                // a DistinctString already read on "to" keeps its earlier text.
                to.IsPersisted = from.IsPersisted;
                to.ID = from.ID;
                to.ChangeDate = from.ChangeDate;
                to.Operation = from.Operation;
                to.SubPriority = from.SubPriority;
                to.OperatorID = from.OperatorID;
                to.RoleID = from.RoleID;
                to.UserID = from.UserID;
            }
        }

        /// <summary>
        /// Fills required text fields left null with "" while tracking is off.
        /// </summary>
        public void NormalizeValues()
        {
            // Whatever StartAutoUpdating was before, it is true when this method returns.
            StartAutoUpdating = false;
            if (Operation == null) Operation = "";
            StartAutoUpdating = true;
        }

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            // The interface path never passes allData, so it always takes the default false.
            return ShallowCopy(false, preserveState);
        }

        /// <summary>
        /// Copies the fields but no references or dependents, and IsEntityChanged only with preserveState.
        /// </summary>
        public UsersRoleHistory ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UsersRoleHistory newObj = new UsersRoleHistory();
            // Tracking stays off while the fields are copied and is switched back on before
            // returning, so the copy starts with tracking on.
            newObj.StartAutoUpdating = false;
            newObj.ID = this.ID;
            newObj.ChangeDate = this.ChangeDate;
            newObj.Operation = this.Operation;
            newObj.SubPriority = this.SubPriority;
            newObj.OperatorID = this.OperatorID;
            newObj.RoleID = this.RoleID;
            newObj.UserID = this.UserID;
            // Built from this entity's current fields and references rather than read from its
            // DistinctString, so any text set on this entity's DistinctString is not carried over.
            // Building it may also run this entity's loaders now.
            newObj.DistinctString = GetDistinctString(true);
            newObj.IsPersisted = this.IsPersisted;
            // Without preserveState the copy reads as unchanged, even though a new entity would
            // start as changed.
            if (preserveState) newObj.IsEntityChanged = this.IsEntityChanged; else newObj.IsEntityChanged = false;
            newObj.StartAutoUpdating = true;
            return newObj;
        }

        /// <summary>
        /// Produces a header line followed by one "name = value" line per field, each ending in
        /// \r\n. Text fields are quoted, so an empty Operation shows '' while a null one shows
        /// null.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n----===== [[UsersRoleHistory]] =====----\r\n");
            sb.Append("  ID = " + ID);
            sb.Append(" (natural id)");
            sb.Append("\r\n");
            sb.Append("  ChangeDate = " + ChangeDate);
            sb.Append("\r\n");
            sb.Append("  Operation = " + (Operation == null ? "null" : "'" + Operation + "'"));
            sb.Append("\r\n");
            sb.Append("  SubPriority = " + SubPriority);
            sb.Append("\r\n");
            sb.Append("  OperatorID = " + (OperatorID == null ? "null" : "'" + OperatorID + "'"));
            sb.Append("\r\n");
            sb.Append("  RoleID = " + RoleID);
            sb.Append("\r\n");
            sb.Append("  UserID = " + (UserID == null ? "null" : "'" + UserID + "'"));
            sb.Append("\r\n");
            return sb.ToString();
        }

        #endregion Methods
    }
}
