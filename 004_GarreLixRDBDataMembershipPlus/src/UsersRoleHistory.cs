using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GarreLix.Data.Utils;
using GarreLix.Data.Compressor;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
    public class UsersRoleHistorySetConstraints
    {
        public string CacheKey
        {
            get
            {
                // Built on first read and then kept, so later changes to the wraps leave the key
                // as it was. A missing wrap adds nothing, while a wrap holding a null key adds
                // "null". For example, operator "u1", no role wrap and a user wrap with a null key
                // give "u1__null_".
                if (_cacheKey == null)
                    _cacheKey = ((OperatorIDWrap != null) ? OperatorIDWrap.CacheKey : "") + "_" + ((RoleIDWrap != null) ? RoleIDWrap.CacheKey : "") + "_" + ((UserIDWrap != null) ? UserIDWrap.CacheKey : "") + "_";
                return _cacheKey;
            }
        }
        /// <summary>
        /// This field is not a DataMember, so a received instance starts with no key and builds it
        /// again from its wraps.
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
        /// All three wraps must be set on both objects. ItemCount is not compared. String keys are
        /// compared by value.
        /// </summary>
        public bool IsTheSameAs(UsersRoleHistorySetConstraints constraints)
        {
            return (OperatorIDWrap.KeyValue == constraints.OperatorIDWrap.KeyValue
                 && RoleIDWrap.KeyValue == constraints.RoleIDWrap.KeyValue
                 && UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue
                );
        }
    }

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

    [Serializable]
    [DataContract()]
    public class UsersRoleHistoryPage
    {
        #region Scalar Properties

        [DataMember()]
        public int Index_ { get { return _index; } set { _index = value; } }
        private int _index = 0;

        /// <summary>
        /// The page number is Index_ plus one, as a string, so index 0 gives "1". The setter
        /// ignores its value so the member can still be read back from a message.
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
        /// There is no parameterless constructor. DataContract deserialization builds the object
        /// without running a constructor or field initializers, so Index_ comes only from the
        /// message.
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
        /// <summary>
        /// Items has no DataMember, so only FirstItem and LastItem cross the wire and a received
        /// page has null Items.
        /// </summary>
        private List<UsersRoleHistory> _items;

        // End of Complex Members
        #endregion

        #region External Getters And Setters

        public List<UsersRoleHistory> Items { get { return _items; } set { _items = value; } }

        // End External Getters And Setters
        #endregion
        #endregion
    }

    [Serializable]
    [DataContract()]
    public class UsersRoleHistoryUpdateResult : IUpdateResult
    {
        #region Scalar Properties

        [DataMember()]
        public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }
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
        /// The cast to object lets the null check compile for any T. For an int key the value is
        /// never null, so 0 gives "0".
        /// </summary>
        public string CacheKey { get { return (object)KeyValue == null ? "null" : KeyValue.ToString(); } }
    }

    [Serializable]
    [DataContract()]
    public class ConstraintsPtr
    {
        #region External Getters And Setters

        [DataMember()]
        public int FkeysIndex { get { return _fkeysIndex; } set { _fkeysIndex = value; } }
        /// <summary>
        /// Starts at -1 until an index is assigned. This happens only on construction, because
        /// deserialization skips initializers and takes the value from the message.
        /// </summary>
        private int _fkeysIndex = -1;

        [DataMember()]
        public int ItemCount { get { return _itemCount; } set { _itemCount = value; } }

        #endregion
        #region Members

        private int _itemCount;

        #endregion
    }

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
}
