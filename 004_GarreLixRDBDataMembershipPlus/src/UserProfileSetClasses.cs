/*
 * Describes the UserProfile table as a paged set, with a page-block container and a per-page
 * holder, and runs no queries of its own. The set carries the page size (default 15), the
 * pages-per-block size (default 10), an optional filter, sorters and two page lists. Its CacheKey
 * is built from those two sizes and the filter. The constructor names the table and entity and
 * creates an empty Pages list, leaving PagesWindow and Sorters null.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Runtime.Serialization.Json;

//=================================================
//[Database Set Base Class]

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract()]
    public partial class UserProfileSet {

        List<UserProfilePage> _pages;
        List<UserProfilePage> _pagesWindow;

        /// <summary>
        /// Number of entities per page; defaults to 15.
        /// </summary>
        int _pageSize = 15;
        [DataMember()]
        public int PageSize_
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        //DON'T USE STRING FIELD TO STORE PARTITION COUNT OR PAGE BLOCK SIZE... IT COULD YIELD UNEXPECTED RESULTS...

        int _pageBlockSize = 10;
        /// <summary>
        /// Number of pages grouped in one block; defaults to 10.
        /// </summary>
        [DataMember()]
        public int PageBlockSize
        {
            get { return _pageBlockSize; }
            set { _pageBlockSize = value; }
        }

        string _Namespace;
        /// <summary>
        /// Has no DataMember, so the "dbo" value set in the constructor is not part of the data
        /// contract.
        /// </summary>
        public string NameSpace
        {
            get { return _Namespace; }
            set { _Namespace = value; }
        }

        string _SetKindName;
        [DataMember()]
        public string SetKindName
        {
            get { return _SetKindName; }
            set { _SetKindName = value; }
        }

        string _Name;
        [DataMember()]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        string _EntityName;
        [DataMember()]
        public string EntityName
        {
            get { return _EntityName; }
            set { _EntityName = value; }
        }

        bool _doesSetExist = false;
        [DataMember()]
        public bool DoesSetExist
        {
            get { return _doesSetExist; }
            set { _doesSetExist = value; }
        }

        bool _syncTimeStampFieldExist = false;
        [DataMember()]
        public bool HasSyncTimeStampField
        {
            get { return _syncTimeStampFieldExist; }
            set { _syncTimeStampFieldExist = value; }
        }

        long _entityCount = 0;
        [DataMember()]
        public long EntityCount
        {
            get { return _entityCount; }
            set { _entityCount = value; }
        }

        string _SetFilter;

        [DataMember()]
        public string SetFilter
        {
            get { return _SetFilter; }
            set { _SetFilter = value; }
        }

        List<QToken> _sorters;
        [DataMember()]
        public List<QToken> Sorters
        {
            get { return _sorters; }
            set { _sorters = value; }
        }

        [DataMember()]
        public List<UserProfilePage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        [DataMember()]
        public List<UserProfilePage> PagesWindow
        {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }

        public String CacheKey
        {
            get
            {
                // Defaults with no filter give "15.10.". A null filter and an empty filter yield
                // the same key, and Sorters are not part of it, so sets that differ only in sort
                // order share a key.
                return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter);
            }
        }

        public UserProfileSet() {
            NameSpace = "dbo";
            Name = "UserProfiles Table";
            EntityName = "UserProfile";

            // Pages starts empty, but PagesWindow and Sorters stay null until assigned.
            _pages = new List<UserProfilePage>();
        }
    }

    [Serializable]
    [DataContract()]
    public partial class UserProfilePageBlock
    {
        /// <summary>
        /// Block-level totals, the count of blocks and the pages in this block, as carried together
        /// in one reply.
        /// </summary>
        long _totalEntities = 0;
        [DataMember()]
        public long TotalEntities { get { return _totalEntities; } set { _totalEntities = value; } }

        long _totalPages = 0;
        [DataMember()]
        public long TotalPages { get { return _totalPages; } set { _totalPages = value; } }

        int _blockCount = 0;
        [DataMember()]
        public int BlockCount { get { return _blockCount; } set { _blockCount = value; } }

        //-------------------------------------

        bool _isLastBlock;
        [DataMember()]
        public bool IsLastBlock
        {
            get { return _isLastBlock; }
            set { _isLastBlock = value; }
        }

        UserProfilePage[] _pages;
        [DataMember()]
        public UserProfilePage[] Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }
    }

    [Serializable][DataContract()]
    public partial class UserProfilePage
    {
        private int _index = 0;

        /// <summary>
        /// idx is zero-based; PageNumber reports it plus one.
        /// </summary>
        public UserProfilePage(int idx){
            _index = idx;
        }

        [DataMember()]
        public int Index_
        {
            get { return _index; }
            set { _index = value; }
        }

        [DataMember()]
        public string PageNumber
        {
            // Index_ 4 gives "5". The setter discards its value, so PageNumber always follows
            // Index_.
            get { return (Index_ + 1).ToString(); }
            set { }
        }

        UserProfile _firstItem;
        [DataMember()]
        public UserProfile FirstItem
        {
            get { return _firstItem; }
            set { _firstItem = value; }
        }

        UserProfile _lastItem;
        [DataMember()]
        public UserProfile LastItem
        {
            get { return _lastItem; }
            set { _lastItem = value; }
        }

        bool _isLastPage;
        [DataMember()]
        public bool IsLastPage
        {
            get { return _isLastPage; }
            set { _isLastPage = value; }
        }

        List<UserProfile> _items;
        /// <summary>
        /// Has no DataMember, so only FirstItem and LastItem travel with a serialized page.
        /// </summary>
        public List<UserProfile> Items
        {
            get { return _items; }
            set { _items = value; }
        }

    }
}
