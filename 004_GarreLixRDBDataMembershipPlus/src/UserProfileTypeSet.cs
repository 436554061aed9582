/*
 * Describes a paged query over the UserProfileTypes table as a data contract. It carries the page
 * size and pages per block, an optional filter and sorters, flags for whether the set and a sync
 * time stamp field exist, an entity count, and the pages loaded so far. The constructor fills in
 * schema and naming defaults and an empty page list. CacheKey combines the two paging sizes and
 * the filter into one string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable, DataContract(Name = "UserProfileTypeSet", Namespace = MembershipPlusData.XMLNamespace)]
    public class UserProfileTypeSet
    {
        #region Constructor
        public UserProfileTypeSet()
        {
            NameSpace = "dbo";
            Name = "UserProfileTypes Table";
            EntityName = "UserProfileType";
            // PagesWindow gets no list here and stays null until a caller assigns one.
            _pages = new List<UserProfileTypePage>();
        }
        #endregion
        #region Set Properties
        private string[] _SerializeTypeValues = null;
        [DataMember]
        public string[] SerializeTypeValues
        {
            get
            {
                // The array is built on first read. The empty setter below discards any assigned
                // value, so readers always see these four names.
                if (_SerializeTypeValues == null)
                    _SerializeTypeValues = new string[] { 
                        "String",
                        "Xml",
                        "Binary",
                        "ProviderSpecific" };
                return _SerializeTypeValues;
            }
            set
            {
            }
        }

        /// <summary>
        /// The field initializers set defaults of 15 per page and 10 pages per block.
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
        /// <summary>
        /// This is not marked as a data member, so it is not carried in serialized form.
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
        public List<QToken> Sorters { get; set; }

        private List<UserProfileTypePage> _pages;
        [DataMember]
        public List<UserProfileTypePage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        private List<UserProfileTypePage> _pagesWindow;
        /// <summary>
        /// Allows Record Paging
        /// </summary>
        [DataMember]
        public List<UserProfileTypePage> PagesWindow
        {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }

        
        public string CacheKey
        {
            get
            {
                // A null filter counts as empty, so the defaults give "15.10." and a filter of "x"
                // gives "15.10.x". Sorters and Pages play no part in the key.
                return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter);
            }
        }
        #endregion
    }
}
