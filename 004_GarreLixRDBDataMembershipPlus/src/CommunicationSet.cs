/*
 * Carries the paging state of the Communication entity set as a plain data contract: page and
 * block sizes, an optional filter string, sort tokens and two lists of loaded pages. Only the
 * constructor and CacheKey hold logic. Every other member reads or writes its backing field with
 * no checks, so zero, negative or null values pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Describes a paged view of the Communication set: page size, filter, sort order and the pages loaded
    /// so far.
    /// </summary>
    [Serializable, DataContract]
    public class CommunicationSet
    {
        /// <summary>
        /// The default of 15 holds until a caller or the serializer sets another value; nothing
        /// here rejects zero or negative sizes.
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
        /// This is the only member without DataMember, so it is left out of the data contract and
        /// is not carried across serialization.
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
        /// Starts null and the constructor does not create it, so readers must allow for a null
        /// list.
        /// </summary>
        private List<QToken> _sorters = null;
        [DataMember]
        public List<QToken> Sorters
        {
            get { return _sorters; }
            set { _sorters = value; }
        }

        private List<CommunicationPage> _pages;
        [DataMember]
        public List<CommunicationPage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        /// <summary>
        /// Unlike Pages, this list is not created by the constructor and stays null until it is
        /// assigned.
        /// </summary>
        private List<CommunicationPage> _pagesWindow;
        [DataMember]
        public List<CommunicationPage> PagesWindow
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
                // For example, PageSize_ 20, PageBlockSize 5 and SetFilter "x" give "20.5.x". A
                // null filter and an empty filter give the same key, and EntityCount plays no
                // part.
                return PageSize_ + "." + PageBlockSize + "." + ((SetFilter == null) ? "" : SetFilter);
            }
        }

        /// <summary>
        /// Fixes the schema, display name and entity name and starts with an empty page list; the
        /// field initializers have already set the page size to 15 and the block size to 10.
        /// </summary>
        public CommunicationSet()
        {
            NameSpace = "dbo";
            Name = "Communications Table";
            EntityName = "Communication";
            _pages = new List<CommunicationPage>();
        }
    }
}
