/*
 * Holds the paging settings and state for browsing the MemberNotification set: page and block
 * sizes, table naming, existence and count information, an optional filter and sorters, and the
 * page lists. The constructor sets the default schema, table and entity names and an empty Pages
 * list. Sorters and PagesWindow stay null until the caller sets them. CacheKey combines the paging
 * sizes with the filter, so sets with the same settings produce the same key.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract, Serializable]
    public class MemberNotificationSet
    {
        /// <summary>
        /// By default a page holds 15 items and a block holds 10 pages, unless the caller changes
        /// these values.
        /// </summary>
        private int _pageSize = 15;
        private int _pageBlockSize = 10;
        private string _nameSpace;
        private string _setKindName;
        private string _name;
        private string _entityName;
        private bool _doesSetExist = false;
        private bool _syncTimeStampFieldExist = false;
        private long _entityCount = 0L;
        private string _setFilter;
        private List<QToken> _sorters;
        private List<MemberNotificationPage> _pages;
        private List<MemberNotificationPage> _pagesWindow;

        public MemberNotificationSet()
        {
            this.NameSpace = "dbo";
            this.Name = "MemberNotifications Table";
            this.EntityName = "MemberNotification";
            this._pages = new List<MemberNotificationPage>();
        }

        [DataMember]
        public int PageSize_
        {
            get =>
                this._pageSize;
            set =>
                this._pageSize = value;
        }

        [DataMember]
        public int PageBlockSize
        {
            get =>
                this._pageBlockSize;
            set =>
                this._pageBlockSize = value;
        }

        /// <summary>
        /// Not marked as a data member, so data contract serialization does not carry the "dbo"
        /// value that the constructor sets.
        /// </summary>
        public string NameSpace { get => 
            this._nameSpace;
            set => 
                this._nameSpace = value;
        }

        [DataMember]
        public string SetKindName { get => 
            this._setKindName;
            set => 
                this._setKindName = value;
        }

        [DataMember]
        public string Name { get => 
            this._name;
            set => 
                this._name = value;
        }

        [DataMember]
        public string EntityName { get => 
            this._entityName;
            set => 
                this._entityName = value;
        }

        [DataMember]
        public bool DoesSetExist
        {
            get =>
                this._doesSetExist;
            set =>
                this._doesSetExist = value;
        }

        /// <summary>
        /// The backing field has a different name from this property; the data contract exposes the
        /// property name.
        /// </summary>
        [DataMember]
        public bool HasSyncTimeStampField
        {
            get =>
                this._syncTimeStampFieldExist;
            set =>
                this._syncTimeStampFieldExist = value;
        }

        [DataMember]
        public long EntityCount
        {
            get =>
                this._entityCount;
            set =>
                this._entityCount = value;
        }

        [DataMember]
        public string SetFilter { get => 
            this._setFilter;
            set => 
                this._setFilter = value;
        }

        [DataMember]
        public List<QToken> Sorters { get => 
            this._sorters;
            set => 
                this._sorters = value;
        }

        [DataMember]
        public List<MemberNotificationPage> Pages
        {
            get =>
                this._pages;
            set =>
                this._pages = value;
        }

        [DataMember]
        public List<MemberNotificationPage> PagesWindow
        {
            get =>
                this._pagesWindow;
            set =>
                this._pagesWindow = value;
        }

        /// <summary>
        /// Built as PageSize_, a dot, PageBlockSize, a dot, then the filter, or empty text when the
        /// filter is null. With the defaults and no filter it is "15.10.". Sorters are not part of
        /// the key, so sets that differ only in sort order share a key.
        /// </summary>
        public string CacheKey =>
            ((this.PageSize_ + ".") + this.PageBlockSize + "." + ((this.SetFilter == null) ? "" : this.SetFilter));
    }
}
