/*
 * Plain data-contract models describe a paged view over user app member records and the
 * foreign-key pairs used to group them. UserAppMemberSetConstraints pairs two foreign-key wrappers
 * and builds a cached key from them; UserAppMemberSetConstraintsColl carries an array of those
 * with a count and a page id. UserAppMemberSet holds paging sizes, a filter, sorters and page
 * lists, with a key derived from the paging settings and filter. UserAppMemberPageBlock and
 * UserAppMemberPage describe groups of pages and single pages bounded by first and last items. No
 * class computes paging itself; every value is set through properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus {
    [Serializable]
    [DataContract]
    public class UserAppMemberSetConstraints {
        ForeignKeyData<string> _applicationIDWrap;
        ForeignKeyData<string> _userIDWrap;
        /// <summary>
        /// Not part of CacheKey or IsTheSameAs, so two constraint sets with different counts still
        /// match.
        /// </summary>
        int _itemCount;
        /// <summary>
        /// Built on first read and then reused: each wrapper's CacheKey followed by an underscore,
        /// with a null wrapper giving an empty segment. Wrapper keys "A" and "B" give "A_B_"; both
        /// wrappers null give "__". Reassigning a wrapper after the first read leaves the stored
        /// key unchanged.
        /// </summary>
        public string CacheKey {
            get {
                if (_cacheKey == null)
                    _cacheKey = (ApplicationIDWrap != null ? ApplicationIDWrap.CacheKey : "") + "_" + (UserIDWrap != null ? UserIDWrap.CacheKey : "") + "_";
                return _cacheKey;
            }
        }
        /// <summary>
        /// Null means the key has not been built yet.
        /// </summary>
        private string _cacheKey = null;
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap {
            get { return _applicationIDWrap; }
            set { _applicationIDWrap = value; }
        }
        [DataMember]
        public ForeignKeyData<string> UserIDWrap {
            get { return _userIDWrap; }
            set { _userIDWrap = value; }
        }

        /// <summary>
        /// Compares only the KeyValue of each wrapper pair. Both wrappers must be non-null on this
        /// instance and on the argument, or the property access throws NullReferenceException.
        /// </summary>
        public bool IsTheSameAs(UserAppMemberSetConstraints constraints) {
            return ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue
                && UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue;
        }
        [DataMember]
        public int ItemCount {
            get { return _itemCount; }
            set { _itemCount = value; }
        }
    }
    /// <summary>
    /// Groups constraint sets in the AvailableOnes array alongside a long total and a string page
    /// id; no member here relates the three values.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserAppMemberSetConstraintsColl {
        long _allCounts;
        string _nextPageId;
        UserAppMemberSetConstraints[] _availableOnes;
        [DataMember]
        public long AllCounts {
            get { return _allCounts; }
            set { _allCounts = value; }
        }
        [DataMember]
        public string NextPageId {
            get { return _nextPageId; }
            set { _nextPageId = value; }
        }
        [DataMember]
        public UserAppMemberSetConstraints[] AvailableOnes {
            get { return _availableOnes; }
            set { _availableOnes = value; }
        }
    }
    [Serializable]
    [DataContract]
    public class UserAppMemberSet {
        /// <summary>
        /// Null until the getter first runs, which then fills in the four fixed status strings.
        /// </summary>
        private string[] _MemberStatusValues = null;
        [DataMember]
        public string[] MemberStatusValues {
            get {
                if (_MemberStatusValues == null)
                    _MemberStatusValues = new string[] { "OK", "Cancelled", "LockedOut", "Expired" };
                return _MemberStatusValues;
            }
            // The setter discards its value, so assignment or deserialization never changes the
            // list. The getter returns the same array each time, so changes made to its elements
            // persist on this instance.
            set {
            }
        }
        private List<UserAppMemberPage> _pages;
        private List<UserAppMemberPage> _pagesWindow;

        /// <summary>
        /// Defaults of 15 items per page and 10 pages per block apply until the properties are set.
        /// </summary>
        private int _pageSize = 15;
        [DataMember]
        public int PageSize_ {
            get { return _pageSize; }
            set { this._pageSize = value; }
        }

        private int _pageBlockSize = 10;
        [DataMember]
        public int PageBlockSize {
            get { return _pageBlockSize; }
            set { this._pageBlockSize = value; }
        }

        string _nameSpace;
        string _setKindName;
        string _name;
        /// <summary>
        /// Not a data member, so data-contract serialization does not carry it. That serializer
        /// also skips constructors, so a deserialized set has a null NameSpace instead of "dbo".
        /// </summary>
        public string NameSpace {
            get { return _nameSpace; }
            set { _nameSpace = value; }
        }
        string _entityName;
        string _setFilter;
        private List<QToken> _sorters;
        [DataMember]
        public string SetKindName {
            get { return _setKindName; }
            set { _setKindName = value; }
        }
        [DataMember]
        public string Name {
            get { return _name; }
            set { _name = value; }
        }
        [DataMember]
        public string EntityName {
            get { return _entityName; }
            set { _entityName = value; }
        }
        private bool _doesSetExist = false;
        [DataMember]
        public bool DoesSetExist {
            get { return _doesSetExist; }
            set { _doesSetExist = value; }
        }
        private bool _syncTimeStampFieldExist = false;
        [DataMember]
        public bool HasSyncTimeStampField {
            get { return _syncTimeStampFieldExist; }
            set { _syncTimeStampFieldExist = value; }
        }
        private long _entityCount = 0L;
        [DataMember]
        public long EntityCount {
            get { return _entityCount; }
            set { _entityCount = value; }
        }

        [DataMember]
        public string SetFilter {
            get { return _setFilter; }
            set { _setFilter = value; }
        }

        /// <summary>
        /// Recomputed on each read rather than cached. PageSize_ 15, PageBlockSize 10 and a null
        /// filter give "15.10.". Sorters are not included, so sets that differ only in sort order
        /// share a key.
        /// </summary>
        public string CacheKey {
            get {
                return PageSize_ + "." + PageBlockSize + "." + (this.SetFilter == null ? "" : this.SetFilter);
            }
        }
        [DataMember]
        public List<QToken> Sorters {
            get { return _sorters; }
            set { _sorters = value; }
        }

        /// <summary>
        /// Only _pages is created here; PagesWindow and Sorters stay null until assigned.
        /// </summary>
        public UserAppMemberSet() {
            this.NameSpace = "dbo";
            this.Name = "UserAppMembers Table";
            this.EntityName = "UserAppMember";
            _pages = new List<UserAppMemberPage>();
        }
        [DataMember]
        public List<UserAppMemberPage> Pages {
            get { return _pages; }
            set { _pages = value; }
        }
        [DataMember]
        public List<UserAppMemberPage> PagesWindow {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }
    }

    /// <summary>
    /// Holds totals, a block count, a last-block flag and the block's pages; nothing checks that
    /// these values agree with each other.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserAppMemberPageBlock {
        private long _totalEntities = 0L;
        [DataMember]
        public long TotalEntities {
            get { return _totalEntities; }
            set { _totalEntities = value; }
        }
        private long _totalPages = 0L;
        [DataMember]
        public long TotalPages {
            get { return _totalPages; }
            set { _totalPages = value; }
        }
        private int _blockCount = 0;
        [DataMember]
        public int BlockCount {
            get { return _blockCount; }
            set { _blockCount = value; }
        }
        bool _isLastBlock;
        [DataMember]
        public bool IsLastBlock {
            get { return _isLastBlock; }
            set { _isLastBlock = value; }
        }
        UserAppMemberPage[] _pages;
        [DataMember]
        public UserAppMemberPage[] Pages {
            get { return _pages; }
            set { _pages = value; }
        }

    }

    [Serializable]
    [DataContract]
    public class UserAppMemberPage {
        int _index = 0;
        /// <summary>
        /// The only constructor requires the page index; Index_ is zero-based.
        /// </summary>
        public UserAppMemberPage(int idx) {
            _index = idx;
        }
        [DataMember]
        public int Index_ {
            get { return _index; }
            set { _index = value; }
        }
        /// <summary>
        /// One-based text form of Index_: index 0 gives "1". The setter ignores its value, so the
        /// number always follows Index_.
        /// </summary>
        [DataMember]
        public string PageNumber {
            get { return (this.Index_ + 1).ToString(); }
            set { }
        }
        UserAppMember _firstItem;
        [DataMember]
        public UserAppMember FirstItem {
            get { return _firstItem; }
            set { _firstItem = value; }
        }
        UserAppMember _lastItem;
        [DataMember]
        public UserAppMember LastItem {
            get { return _lastItem; }
            set { _lastItem = value; }
        }
        bool _isLastPage;
        [DataMember]
        public bool IsLastPage {
            get { return _isLastPage; }
            set { _isLastPage = value; }
        }
        List<UserAppMember> _items;
        /// <summary>
        /// Not a data member, so serialized pages carry only FirstItem and LastItem, not the full
        /// item list.
        /// </summary>
        public List<UserAppMember> Items {
            get { return _items; }
            set { _items = value; }
        }
    }
}
