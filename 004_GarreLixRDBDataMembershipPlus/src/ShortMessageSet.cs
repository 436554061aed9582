/*
 * Declares data-contract types that describe paged sets of short messages; they hold values and
 * compute nothing beyond cache keys and page numbers. A constraints object groups six foreign-key
 * filters, with a cached key and an equality test over their key values, and a collection type
 * carries a list of them with a total and a next-page id. ShortMessageSet describes a queryable
 * set: page and block sizes, a filter, sort tokens, a page list and a page window. A page block
 * groups pages with totals, and a page holds its index, its first and last messages and its items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;


namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A set of six foreign-key filters, plus an item count.
    /// </summary>
    [Serializable, DataContract]
    public class ShortMessageSetConstraints
    {
        private string _cacheKey = null;
        public string CacheKey
        {
            get
            {
                // Built on the first read and cached, so later changes to the wraps don't update
                // it. Each wrap adds its own CacheKey, or "" when null, followed by "_". With only
                // ApplicationIDWrap set and its key "a", the result is "a" followed by six
                // underscores.
                if (_cacheKey == null)
                {
                    _cacheKey = (this.ApplicationIDWrap == null ? "" : this.ApplicationIDWrap.CacheKey) + "_"
                                        + (this.FromIDWrap == null ? "" : this.FromIDWrap.CacheKey) + "_"
                                        + (this.TypeIDWrap == null ? "" : this.TypeIDWrap.CacheKey) + "_"
                                        + (this.GroupIDWrap == null ? "" : this.GroupIDWrap.CacheKey) + "_"
                                        + (this.ReplyToIDWrap == null ? "" : this.ReplyToIDWrap.CacheKey) + "_"
                                        + (this.ToIDWrap == null ? "" : this.ToIDWrap.CacheKey) + "_";
                }
                return _cacheKey;
            }
        }

        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }
        [DataMember]
        public ForeignKeyData<string> FromIDWrap { get; set; }
        [DataMember]
        public ForeignKeyData<Int32> TypeIDWrap { get; set; }
        [DataMember]
        public ForeignKeyData<string> GroupIDWrap { get; set; }
        [DataMember]
        public ForeignKeyData<string> ReplyToIDWrap { get; set; }
        [DataMember]
        public ForeignKeyData<string> ToIDWrap { get; set; }

        [DataMember]
        public int ItemCount { get; set; }

        /// <summary>
        /// Unlike CacheKey, this has no null checks: a null wrap on either side, or a null
        /// argument, throws. ItemCount is not compared.
        /// </summary>
        public bool IsTheSameAs(ShortMessageSetConstraints constraints)
        {
            return (
                this.ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue &&
                this.FromIDWrap.KeyValue == constraints.FromIDWrap.KeyValue &&
                this.TypeIDWrap.KeyValue == constraints.TypeIDWrap.KeyValue &&
                this.GroupIDWrap.KeyValue == constraints.GroupIDWrap.KeyValue &&
                this.ReplyToIDWrap.KeyValue == constraints.ReplyToIDWrap.KeyValue &&
                this.ToIDWrap.KeyValue == constraints.ToIDWrap.KeyValue
                );
        }//IsTheSameAs

    }//ShortMessageSetConstraints
    

    /// <summary>
    /// A batch of constraint sets with a total count and a next-page id.
    /// </summary>
    [Serializable(), DataContract]
    public class ShortMessageSetConstraintsColl
    {
        [DataMember]
        public long AllCounts { get; set; }
        [DataMember]
        public string NextPageId { get; set; }
        [DataMember]
        public ShortMessageSetConstraints[] AvailableOnes { get; set; }

        public ShortMessageSetConstraintsColl() { }

    }// ShortMessageSetConstraintsColl



    /// <summary>
    /// Page size defaults to 15 and page block size to 10; CacheKey is built from these two sizes
    /// and the filter.
    /// </summary>
    [Serializable, DataContract]
    public class ShortMessageSet
    {
        private int _pageSize = 15;
        private int _pageBlockSize = 10;
        [DataMember]
        public int PageSize_
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        [DataMember]
        public int PageBlockSize
        {
            get { return _pageBlockSize; }
            set { _pageBlockSize = value; }
        }
        /// <summary>
        /// NameSpace has no DataMember, so it is not serialized. Data-contract deserialization does
        /// not run the constructor, so NameSpace comes back null there, and Pages is restored only
        /// from the serialized data.
        /// </summary>
        public string NameSpace { get; set; }
        [DataMember]
        public string SetKindName { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string EntityName { get; set; }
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
        [DataMember]
        public string SetFilter { get; set; }
        [DataMember]
        public List<QToken> Sorters { get; set; } // ORDER BY clause


        private List<ShortMessagePage> _pages;
        [DataMember]
        public List<ShortMessagePage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }
        /// <summary>
        /// The constructor does not create this list, so it stays null until assigned.
        /// </summary>
        private List<ShortMessagePage> _pagesWindow;
        [DataMember]
        public List<ShortMessagePage> PagesWindow
        {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }
        public string CacheKey
        {
            get
            {
                // Defaults with no filter give "15.10."; a filter "x" gives "15.10.x". Name,
                // sorters and pages do not affect the key.
                return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter);
            }
        }
        public ShortMessageSet()
        {
            NameSpace = "dbo";
            Name = "ShortMessages Table";
            EntityName = "ShortMessage";

            _pages = new List<ShortMessagePage>();
        } // ctor
    } //ShortMessageSet



    /// <summary>
    /// Groups pages with the entity and page totals and marks whether it is the last block.
    /// </summary>
    [Serializable(), DataContract]
    public class ShortMessagePageBlock
    {
        [DataMember]
        public long TotalEntities 
        {
            get { return _totalEntities; }
            set { _totalEntities = value; }
        }
        private  long _totalEntities = 0;

        [DataMember]
        public long TotalPages 
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }
        private  long _totalPages = 0;
        [DataMember]
        public int BlockCount 
        {
            get { return _blockCount; }
            set { _blockCount = value; }
        }
        private int _blockCount = 0;

        [DataMember]
        public bool IsLastBlock { get; set; }
        [DataMember]
        public ShortMessagePage[] Pages { get; set; }

    } // ShortMessagePageBlock




    /// <summary>
    /// Same shape as ShortMessageAudiencePage but holds ShortMessage rows; the parameterless
    /// constructor leaves Index_ at 0.
    /// </summary>
    [Serializable, DataContract]
    public class ShortMessagePage
    {
        private int _index = 0;

        public ShortMessagePage(int idx) { _index = idx; }
        public ShortMessagePage() { }

        [DataMember]
        public int Index_ 
        { 
            get { return _index; }
            set { _index = value; }
        }

        [DataMember]
        public string PageNumber
        {
            // Index_ 2 gives "3"; the empty setter ignores assigned values.
            get { return (Index_ + 1).ToString(); }
            set { return; }
        }

        private ShortMessage _FirstItem;
        [DataMember]
        public ShortMessage FirstItem
        {
            get { return _FirstItem; }
            set { _FirstItem = value; }
        }

        private ShortMessage _LastItem;
        [DataMember]
        public ShortMessage LastItem
        {
            get { return _LastItem; }
            set { _LastItem = value; }
        }

        private bool _IsLastPage;
        [DataMember]
        public bool IsLastPage
        {
            get { return _IsLastPage; }
            set { _IsLastPage = value; }
        }

        /// <summary>
        /// Items has no DataMember, so a serialized page carries its first and last items but not
        /// its rows.
        /// </summary>
        private List<ShortMessage> _Items;
        public List<ShortMessage> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }
    } // ShortMessagePage

} // GarreLix.RDB.Data.MembershipPlus
