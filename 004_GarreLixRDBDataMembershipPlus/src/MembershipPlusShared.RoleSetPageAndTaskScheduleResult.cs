/*
 * Defines serializable data-contract types for two jobs: reporting the outcome of a
 * NotificationTaskSchedule update, and describing paged views over Role entities. The update
 * result carries two status codes together with the updated item and any conflicting item.
 * RoleSetConstraints pairs an application foreign key with a parent foreign key and an item count,
 * and RoleSetConstraintsColl returns a page of those pairs with a total and a next-page token.
 * RoleSet holds the paging parameters, filter, sorters and page lists of one Role query, while
 * RolePageBlock and RolePage describe groups of pages and single pages by their first and last
 * items. Both cache keys are built from these stored values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Permissions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    #region Regular(standard) set, and extra pagination support structures

        #region NotificationTaskScheduleUpdateResult

    /// <summary>
    /// Implements IUpdateResult; both status codes start at 0 and both items start as null until
    /// the caller fills them in.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
	public class NotificationTaskScheduleUpdateResult: IUpdateResult
	{
        private int _opStatus = 0;
        private int _relatedOpStatus = 0;
        private NotificationTaskSchedule _updatedItem = null;
        private NotificationTaskSchedule _conflictItem = null;

        [System.Runtime.Serialization.DataMember]
        public int OpStatus
        {
            get { return _opStatus; }
            set { _opStatus = value; }
        }
        [System.Runtime.Serialization.DataMember]
        public int RelatedOpStatus
        {
            get { return _relatedOpStatus; }
            set { _relatedOpStatus = value; }
        }

        [System.Runtime.Serialization.DataMember]
		public NotificationTaskSchedule UpdatedItem
		{
            get { return _updatedItem; }
            set { _updatedItem = value; }
		}
        [System.Runtime.Serialization.DataMember]
        public NotificationTaskSchedule ConflictItem
        {
            get { return _conflictItem; }
            set { _conflictItem = value; }
        }

        /// <summary>
        /// Gives "NULL" when no updated item is set, and otherwise the item's ToString text; it has
        /// no DataMember attribute, so data-contract serialization does not carry it.
        /// </summary>
        public string EntityInfo
        {
            get
            {
                return this.UpdatedItem == null ? "NULL" : this.UpdatedItem.ToString();
            }
        }
    }

        #endregion

        #region RoleSetConstraints, RoleSetConstraintsColl and RoleSet

    /// <summary>
    /// One combination of foreign-key values, an application ID and a nullable parent ID, with the
    /// number of Role items that match it.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
	public class RoleSetConstraints
	{
        private string _cacheKey = null;
        public string CacheKey
        {
            get
            {
                // The key is built on first read and kept, so changing either wrap afterwards
                // leaves it stale. A missing wrap adds nothing, so an application key "A" with no
                // parent wrap gives "A__". The field is not a DataMember, so after data-contract
                // deserialization it is empty again and gets rebuilt.
                if (_cacheKey == null) _cacheKey =
                    (this.ApplicationIDWrap != null ? this.ApplicationIDWrap.CacheKey : "") + "_" +
                    (this.ParentIDWrap != null ? this.ParentIDWrap.CacheKey : "") +
                    "_";
                return _cacheKey;
            }
        }        

        private ForeignKeyData<string> _appIDWrap;
        [System.Runtime.Serialization.DataMember]
        public ForeignKeyData<string> ApplicationIDWrap
        {
            get { return _appIDWrap; }
            set { _appIDWrap = value; }
        }
        private ForeignKeyData<int?> _parentIDWrap;
        [System.Runtime.Serialization.DataMember]
        public ForeignKeyData<int?> ParentIDWrap
        {
            get { return _parentIDWrap; }
            set { _parentIDWrap = value; }
        }
        private int _itemCount;
        [System.Runtime.Serialization.DataMember]
        public int ItemCount
        {
            get { return _itemCount; }
            set { _itemCount = value; }
        }
        /// <summary>
        /// Compares only the KeyValue of the two wraps and ignores ItemCount. Both objects must
        /// have both wraps set, because a null wrap or a null argument is dereferenced here.
        /// </summary>
        public bool IsTheSameAs(RoleSetConstraints constraints)
        {
            return (this.ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue && this.ParentIDWrap.KeyValue == constraints.ParentIDWrap.KeyValue);
        }
	}

    /// <summary>
    /// One page of constraint combinations: AllCounts is the overall total and NextPageId is the
    /// token for the following page.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
	public class RoleSetConstraintsColl
	{
		public RoleSetConstraintsColl()
		{
		}

        private long _allCounts;
        [System.Runtime.Serialization.DataMember]
        public long AllCounts
        {
            get { return _allCounts; }
            set { _allCounts = value; }
        }

        private string _nextPageId;
        [System.Runtime.Serialization.DataMember]
        public string NextPageId
        {
            get { return _nextPageId; }
            set { _nextPageId = value; }
        }

        private RoleSetConstraints[] _availableOnes;
        [System.Runtime.Serialization.DataMember]
        public RoleSetConstraints[] AvailableOnes
        {
            get { return _availableOnes; }
            set { _availableOnes = value; }
        }
	}

    /// <summary>
    /// Describes one paged Role query: its size settings, filter, sorters, the full page list and a
    /// window of pages.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
    public class RoleSet
    {
        /// <summary>
        /// By default a page holds 15 rows and a block groups 10 pages.
        /// </summary>
        private int _pageSize = 15;
        
        [System.Runtime.Serialization.DataMember]
        public int PageSize_
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        private int _pageBlockSize = 10;

        [System.Runtime.Serialization.DataMember]
        public int PageBlockSize
        {
            get { return _pageBlockSize; }
            set { _pageBlockSize = value; }
        }

        private List<RolePage> _pages;
        
        /// <summary>
        /// Only Pages gets an empty list here; Sorters and PagesWindow stay null until a caller
        /// assigns them.
        /// </summary>
        public RoleSet()
        {
            this.NameSpace = "dbo";
            this.Name = "Roles Table";
            this.EntityName = "Role";
            _pages = new List<RolePage>();
        }

        /// <summary>
        /// Not a DataMember, so it is not sent. DataContractSerializer also does not run this
        /// constructor, so on a deserialized instance it is null rather than "dbo".
        /// </summary>
        private string _nameSpace;
        public string NameSpace
        {
            get { return _nameSpace; }
            set { _nameSpace = value; }
        }

        private string _setKindName;
        [System.Runtime.Serialization.DataMember]
        public string SetKindName
        {
            get { return _setKindName; }
            set { _setKindName = value; }
        }

        private string _name;
        [System.Runtime.Serialization.DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _entityName;
        [System.Runtime.Serialization.DataMember]
        public string EntityName
        {
            get { return _entityName; }
            set { _entityName = value; }
        }

        private bool _doesSetExist = false;
        [System.Runtime.Serialization.DataMember]
        public bool DoesSetExist
        {
            get { return _doesSetExist; }
            set { _doesSetExist = value; }
        }

        private bool _syncTimeStampFieldExist = false;
        [System.Runtime.Serialization.DataMember]
        public bool HasSyncTimeStampField
        {
            get { return _syncTimeStampFieldExist; }
            set { _syncTimeStampFieldExist = value; }
        }

        private long _entityCount = 0;
        [System.Runtime.Serialization.DataMember]
        public long EntityCount
        {
            get { return _entityCount; }
            set { _entityCount = value; }
        }

        private string _setFilter;
        [System.Runtime.Serialization.DataMember]
        public string SetFilter
        {
            get { return _setFilter; }
            set { _setFilter = value; }
        }

        private List<QToken> _sorters;
        [System.Runtime.Serialization.DataMember]
        public List<QToken> Sorters
        {
            get { return _sorters; }
            set { _sorters = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public List<RolePage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        private List<RolePage> _pagesWindow;
        [System.Runtime.Serialization.DataMember]
        public List<RolePage> PagesWindow
        {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }
        public string CacheKey
        {
            get
            {
                // Worked each time it is read, from page size, block size and filter only, so
                // sorters do not change the key: size 15, block 10 and no filter give "15.10.".
                return PageSize_ + "." + PageBlockSize + "." + (this.SetFilter == null ? "" : this.SetFilter);
            }
        }
    }

    #endregion

    #region RolePageBlock and RolePage

    /// <summary>
    /// Totals for the whole set plus the pages that fall in one block; IsLastBlock marks the block
    /// that ends the set.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
    public class RolePageBlock
    {
        private long _totalEntities = 0;
        [System.Runtime.Serialization.DataMember]
        public long TotalEntities
        {
            get { return _totalEntities; }
            set { _totalEntities = value; }
        }

        private long _totalPages = 0;
        [System.Runtime.Serialization.DataMember]
        public long TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }

        private int _blockCount = 0;
        [System.Runtime.Serialization.DataMember]
        public int BlockCount
        {
            get { return _blockCount; }
            set { _blockCount = value; }
        }

        private bool _isLastBlock;
        [System.Runtime.Serialization.DataMember]
        public bool IsLastBlock
        {
            get { return _isLastBlock; }
            set { _isLastBlock = value; }
        }

        private RolePage[] _pages;
        [System.Runtime.Serialization.DataMember]
        public RolePage[] Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }
    }

    /// <summary>
    /// Index_ is zero-based; a page is identified by its boundary items rather than its full
    /// contents when serialized.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
    public class RolePage
    {
        private int _index = 0;

        /// <summary>
        /// There is no parameterless constructor, so code that creates pages must supply the index.
        /// </summary>
        public RolePage(int idx)
        {
            _index = idx;
        }

        [System.Runtime.Serialization.DataMember]
        public int Index_
        {
            get { return _index; }
            set { _index = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string PageNumber
        {
            // Derived as the one-based display number, so Index_ 0 gives "1". The empty setter
            // discards any assigned value, which keeps PageNumber in step with Index_ even after
            // deserialization.
            get { return (Index_ + 1).ToString(); }
            set { }
        }

        /// <summary>
        /// FirstItem and LastItem mark the bounds of the page within the sorted set.
        /// </summary>
        private Role _firstItem;
        [System.Runtime.Serialization.DataMember]
        public Role FirstItem
        {
            get { return _firstItem; }
            set { _firstItem = value; }
        }

        private Role _lastItem;
        [System.Runtime.Serialization.DataMember]
        public Role LastItem
        {
            get { return _lastItem; }
            set { _lastItem = value; }
        }

        private bool _isLastPage;
        [System.Runtime.Serialization.DataMember]
        public bool IsLastPage
        {
            get { return _isLastPage; }
            set { _isLastPage = value; }
        }

        /// <summary>
        /// Items has no DataMember attribute, so the page's rows are not part of the data contract;
        /// only the index, the boundary items and the last-page flag go over the wire.
        /// </summary>
        private List<Role> _items;
        public List<Role> Items
        {
            get { return _items; }
            set { _items = value; }
        }
    }

    #endregion
    #endregion
}
