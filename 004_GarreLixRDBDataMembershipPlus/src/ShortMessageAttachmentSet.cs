/*
 * Describes a paged view over the ShortMessageAttachments table: the paging sizes, whether the set
 * exists and has a sync time stamp field, an entity count, a filter, sort tokens and the loaded
 * pages. Most values are plain stored properties. The only derived value is CacheKey, which joins
 * the two page sizes and the filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
    public class ShortMessageAttachmentSet
    {
        private List<ShortMessageAttachmentPage> _pages = null;

        /// <summary>
        /// Unlike _pages, the constructor leaves this null, so PagesWindow reads null until it is
        /// assigned.
        /// </summary>
        private List<ShortMessageAttachmentPage> _pagesWindow = null;

        /// <summary>
        /// Data contract deserialization runs neither constructors nor field initializers, so these
        /// defaults and the empty page list hold only for instances created with new.
        /// </summary>
        public ShortMessageAttachmentSet() : base()
        {
            NameSpace = "dbo";
            Name = "ShortMessageAttachments Table";
            EntityName = "ShortMessageAttachment";
            _pages = new List<ShortMessageAttachmentPage>();
        }

        #region Public Properties ...
        [DataMember]
        public int PageSize_
        {
            get
            { return _pageSize; }
            set
            { _pageSize = value; }
        }

        [DataMember]
        public int PageBlockSize
        {
            get
            { return _pageBlockSize; }
            set
            { _pageBlockSize = value; }
        }

        /// <summary>
        /// Not a data member, so data contract serialization does not carry it.
        /// </summary>
        public String NameSpace { get; set; }

        [DataMember]
        public String SetKindName { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String EntityName { get; set; }

        [DataMember]
        public bool DoesSetExist
        {
            get
            { return _doesSetExist; }
            set
            { _doesSetExist = value; }
        }

        [DataMember]
        public bool HasSyncTimeStampField
        {
            get
            { return _syncTimeStampFieldExist; }
            set
            { _syncTimeStampFieldExist = value; }
        }

        [DataMember]
        public Int64 EntityCount
        {
            get
            { return _entityCount; }
            set
            { _entityCount = value; }
        }

        [DataMember]
        public String SetFilter { get; set; }

        [DataMember]
        public List<QToken> Sorters { get; set; }

        [DataMember]
        public List<ShortMessageAttachmentPage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        [DataMember]
        public List<ShortMessageAttachmentPage> PagesWindow
        {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }
        #endregion
        /// <summary>
        /// With the default sizes and no filter this gives "15.10."; a null filter adds nothing, so
        /// it gives the same key as an empty filter. Sorters are not part of the key.
        /// </summary>
        public string CacheKey
        { get { return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter); } }

        #region Private Fields ...
        private Int32 _pageSize = 15;
        private int _pageBlockSize = 10;
        private bool _doesSetExist = false;
        private bool _syncTimeStampFieldExist = false;
        private Int64 _entityCount = 0;
        #endregion
        #region Private Methods ...
        #endregion
        #region Public Methods ...
        #endregion
    }
}
