/*
 * Declares the data-contract shapes for paging through MemberCallback entities. MemberCallbackSet
 * describes a query by page size, block size, filter and sorters, and holds the pages gathered for
 * it. MemberCallbackPageBlock bundles an array of pages with totals, and MemberCallbackPage marks
 * a page by its zero-based index and its first and last items. Apart from the derived CacheKey and
 * PageNumber, all three only store values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Describes a paged view of the MemberCallback set: page size, filter, sort order and the pages loaded
    /// so far.
    /// </summary>
    [Serializable, DataContract]
    public class MemberCallbackSet
    {
        /// <summary>
        /// Defaults to 15 entities per page, with 10 pages per block below. Nothing here checks
        /// that either size is positive.
        /// </summary>
        private int _pageSize = 15;
        [DataMember]
        public int PageSize_
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        private int _pageBlockSize = 10;
        [DataMember]
        public int PageBlockSize
        {
            get { return _pageBlockSize; }
            set { _pageBlockSize = value; }
        }

        private string _nameSpace = null;
        /// <summary>
        /// This is not a data member. The constructor sets it to "dbo", but data-contract
        /// deserialization does not run constructors, so a set received that way has NameSpace
        /// null.
        /// </summary>
        public string NameSpace
        {
            get { return _nameSpace; }
            set { _nameSpace = value; }
        }

        private string _setKindName = null;
        [DataMember]
        public string SetKindName
        {
            get { return _setKindName; }
            set { _setKindName = value; }
        }

        private string _name = null;
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _entityName = null;
        [DataMember]
        public string EntityName
        {
            get { return _entityName; }
            set { _entityName = value; }
        }

        private bool _doesSetExist = false;
        [DataMember]
        public bool DoesSetExist
        {
            get { return _doesSetExist; }
            set { _doesSetExist = value; }
        }

        private bool _syncTimeStampFieldExist = false;
        [DataMember]
        public bool HasSyncTimeStampField
        {
            get { return _syncTimeStampFieldExist; }
            set { _syncTimeStampFieldExist = value; }
        }

        private long _entityCount = 0;
        [DataMember]
        public long EntityCount
        {
            get { return _entityCount; }
            set { _entityCount = value; }
        }

        private string _setFilter = null;
        [DataMember]
        public string SetFilter
        {
            get { return _setFilter; }
            set { _setFilter = value; }
        }

        /// <summary>
        /// Null by default, and not part of CacheKey.
        /// </summary>
        private List<QToken> _sorters = null;
        [DataMember]
        public List<QToken> Sorters
        {
            get { return _sorters; }
            set { _sorters = value; }
        }

        private List<MemberCallbackPage> _pages;
        [DataMember]
        public List<MemberCallbackPage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        /// <summary>
        /// Unlike Pages, this list is not created by the constructor, so it stays null until
        /// assigned.
        /// </summary>
        private List<MemberCallbackPage> _pagesWindow;
        [DataMember]
        public List<MemberCallbackPage> PagesWindow
        {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }

        /// <summary>
        /// Sets that differ only in sort order share a key, e.g. "15.10." for size 15, block 10
        /// and no filter.
        /// </summary>
        public string CacheKey
        {
            get
            {
                // Joins page size, block size and filter with dots, with a null filter as empty.
                // Size 20, block 5 and filter "X" give "20.5.X".
                return PageSize_ + "." + PageBlockSize + "." + ((SetFilter == null) ? "" : SetFilter);
            }
        }

        /// <summary>
        /// Pages starts as an empty list so callers can add pages without a null check, while
        /// PagesWindow and Sorters are left null.
        /// </summary>
        public MemberCallbackSet()
        {
            NameSpace = "dbo";
            Name = "MemberCallbacks Table";
            EntityName = "MemberCallback";
            _pages = new List<MemberCallbackPage>();
        }
    }

    /// <summary>
    /// Groups a run of pages with the overall totals. Each value is stored as given, and nothing
    /// here ties TotalPages, BlockCount or the length of the Pages array to one another.
    /// </summary>
    [Serializable, DataContract]
    public class MemberCallbackPageBlock
    {
        private long _totalEntities = 0;
        [DataMember]
        public long TotalEntities
        {
            get { return _totalEntities; }
            set { _totalEntities = value; }
        }

        private long _totalPages = 0;
        [DataMember]
        public long TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }

        private int _blockCount = 0;
        [DataMember]
        public int BlockCount
        {
            get { return _blockCount; }
            set { _blockCount = value; }
        }

        private bool _isLastBlock = false;
        [DataMember]
        public bool IsLastBlock
        {
            get { return _isLastBlock; }
            set { _isLastBlock = value; }
        }

        private MemberCallbackPage[] _pages;
        [DataMember]
        public MemberCallbackPage[] Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }
    }

    /// <summary>
    /// One page of MemberCallback items, marked by its first and last items.
    /// </summary>
    [Serializable, DataContract]
    public class MemberCallbackPage
    {
        /// <summary>
        /// Zero-based and set through the constructor. The class has no parameterless constructor,
        /// but data-contract deserialization does not need one.
        /// </summary>
        private int _index = 0;
        [DataMember]
        public int Index_
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// One-based page number computed from Index_; assigned values are dropped.
        /// </summary>
        [DataMember]
        public string PageNumber
        {
            // Index_ 2 gives "3". Because the setter drops assigned values, a page read back
            // through its data contract still reports Index_ + 1.
            get { return (Index_ + 1).ToString(); }
            set { }
        }

        /// <summary>
        /// Null until assigned. Nothing here checks that FirstItem and LastItem belong to the same
        /// page.
        /// </summary>
        private MemberCallback _firstItem = null;
        [DataMember]
        public MemberCallback FirstItem
        {
            get { return _firstItem; }
            set { _firstItem = value; }
        }

        private MemberCallback _lastItem = null;
        [DataMember]
        public MemberCallback LastItem
        {
            get { return _lastItem; }
            set { _lastItem = value; }
        }

        private bool _isLastPage = false;
        [DataMember]
        public bool IsLastPage
        {
            get { return _isLastPage; }
            set { _isLastPage = value; }
        }

        public MemberCallbackPage(int idx)
        {
            _index = idx;
        }
    }
}
