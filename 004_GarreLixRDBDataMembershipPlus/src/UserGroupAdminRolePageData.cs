/*
 * Data contracts used to page through UserGroupAdminRole records. UserGroupAdminRoleSet describes
 * a paged view of the table: page size, block size, filter, sorters and the pages loaded so far.
 * Its CacheKey is built from the size and filter settings. UserGroupAdminRolePageBlock carries
 * entity and page totals along with an array of pages. UserGroupAdminRoleUpdateResult returns
 * status codes together with the updated item and the conflicting item.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.ServiceModel.Activation;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus;


#endregion

namespace GarreLix.RDB.Data.MembershipPlus
{
    #region UserGroupAdminRoleSet

    [Serializable]
    [DataContract]
    public class UserGroupAdminRoleSet
    {
        #region Declarations

        private List<UserGroupAdminRolePage> _pages;
        private List<UserGroupAdminRolePage> _pagesWindow;
        /// <summary>
        /// Defaults to 15 entities per page and 10 pages per block unless set.
        /// </summary>
        private int _pageSize = 15;
        private int _pageBlockSize = 10;
        private bool _doesSetExist = false;
        private bool _syncTimeStampFieldExist = false;
        private long _entityCount = 0;
        #endregion

        /// <summary>
        /// Fills in the names and an empty Pages list. PagesWindow stays null until assigned.
        /// </summary>
        public UserGroupAdminRoleSet()
        {
            NameSpace = "dbo";
            Name = "UserGroupAdminRoles Table";
			EntityName = "UserGroupAdminRole";
            _pages = new List<UserGroupAdminRolePage>();
        }

        #region Serializable Members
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
        /// Not a data member, so it is not carried in the data contract.
        /// </summary>
        public string NameSpace
        {
            get;
            set;
        }

        [DataMember]
        public string SetKindName
        {
            get;
            set;
        }

        [DataMember]
        public string Name
        {
            get; 
            set;
        }

		[DataMember]
        public string EntityName
        {
            get;
            set;
        }

        [DataMember]
        public bool DoesSetExist
        {
            get { return _doesSetExist; }
            set { _doesSetExist = value; }
        }

        [DataMember]
        public bool HasSyncTimeStampField
        {
            get { return _syncTimeStampFieldExist; }
            set { _syncTimeStampFieldExist = value; }
        }
       
        [DataMember]
        public long EntityCount
        {
            get { return _entityCount; }
            set { _entityCount = value; }
        }

        [DataMember]
        public string SetFilter
        {
            get;
            set;
        }

        [DataMember]
        public List<QToken> Sorters
        {
            get;
            set;
        }

        [DataMember]
        public List<UserGroupAdminRolePage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        [DataMember]
        public List<UserGroupAdminRolePage> PagesWindow
        {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }
        #endregion

        public string CacheKey
        {
            // Defaults with no filter give "15.10.". Sorters are not part of the key, so sets that
            // differ only in sort order share one key.
            get { return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter); }
        }
    }
    #endregion UserGroupAdminRoleSet

    #region UserGroupAdminRolePageBlock

    [Serializable]
    [DataContract]
    public class UserGroupAdminRolePageBlock
    {
        #region Declarations

        private long _totalEntities = 0;
        private long _totalPages = 0;
        private int _blockCount  = 0;
        #endregion

        public UserGroupAdminRolePageBlock()
        {
            
        }

        #region Serializable Members
        [DataMember]
        public long TotalEntities
        {
            get { return _totalEntities; }
            set { _totalEntities = value; }
        }

        [DataMember]
        public long TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }

        [DataMember]
        public int BlockCount
        {
            get { return _blockCount; }
            set { _blockCount = value; }
        }

        [DataMember]
        public bool IsLastBlock
        {
            get;
            set;
        }

        [DataMember]
        public UserGroupAdminRolePage[] Pages
        {
            get; 
            set;
        }
        #endregion

    }
    #endregion UserGroupAdminRolePageBlock

	#region UserGroupAdminRoleUpdateResult

	[Serializable]
	[DataContract]	
	public class UserGroupAdminRoleUpdateResult :IUpdateResult
	{
		#region Serializable Members
		[DataMember]
		public int OpStatus
		{
			get { return _opStatus; }
			set { _opStatus = value; }
		}
		
		[DataMember]
		public int RelatedOpStatus
		{
			get { return _relatedOpStatus; }
			set { _relatedOpStatus = value; }
		}
		
		[DataMember]
		public UserGroupAdminRole UpdatedItem
		{
			get; 
			set;
		}
		
		[DataMember]
		public UserGroupAdminRole ConflictItem
		{
			get; 
			set;
		}
		#endregion
		/// <summary>
		/// Both status codes start at 0.
		/// </summary>
		private int _opStatus = 0;
		private int _relatedOpStatus = 0;

        public string EntityInfo
        {
            // Returns the text "NULL" when no item is set, otherwise the item's multi-line
            // ToString output.
            get { return UpdatedItem == null ? "NULL" : UpdatedItem.ToString(); }
        }
 	}
	#endregion UserGroupAdminRoleUpdateResult
}
