/*
 * Data contracts used to page and filter UserGroupMember records. UserGroupMemberSet describes a
 * paged view with size, filter, sorters and pages, and UserGroupMemberPageBlock carries totals
 * along with a page array. UserGroupMemberSetConstraints wraps the two foreign key filters, group
 * and user, and derives a cache key from them. UserGroupMemberSetConstraintsColl returns an array
 * of such constraints with a count and a page id.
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
    #region UserGroupMemberSet

    [Serializable]
    [DataContract]
    public class UserGroupMemberSet
    {
        #region Declarations

        private List<UserGroupMemberPage> _pages;
        private List<UserGroupMemberPage> _pagesWindow;
        /// <summary>
        /// Defaults to 15 entities per page and 10 pages per block.
        /// </summary>
        private int _pageSize = 15;
        private int _pageBlockSize = 10;
        private bool _doesSetExist = false;
        private bool _syncTimeStampFieldExist = false;
        private long _entityCount = 0;
        #endregion

        /// <summary>
        /// Sets the names and an empty Pages list. PagesWindow stays null.
        /// </summary>
        public UserGroupMemberSet()
        {
            NameSpace = "dbo";
            Name = "UserGroupMembers Table";
			EntityName = "UserGroupMember";
            _pages = new List<UserGroupMemberPage>();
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
        public List<UserGroupMemberPage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        [DataMember]
        public List<UserGroupMemberPage> PagesWindow
        {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }
        #endregion

        public string CacheKey
        {
            // Built from page size, block size and filter, for example "15.10." with defaults.
            // Sorters do not affect the key.
            get { return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter); }
        }
    }
    #endregion UserGroupMemberSet

    #region UserGroupMemberPageBlock

    [Serializable]
    [DataContract]
    public class UserGroupMemberPageBlock
    {
        #region Declarations

        private long _totalEntities = 0;
        private long _totalPages = 0;
        private int _blockCount  = 0;
        #endregion

        public UserGroupMemberPageBlock()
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
        public UserGroupMemberPage[] Pages
        {
            get; 
            set;
        }
        #endregion

    }
    #endregion UserGroupMemberPageBlock

	#region UserGroupMemberSetConstraints

	[Serializable]
	[DataContract]	
	public class UserGroupMemberSetConstraints
 	{
 		#region Serializable Members

		/// <summary>
		/// Holds the cached key once CacheKey has been read.
		/// </summary>
		private string _cacheKey = null;

		[DataMember]
		public ForeignKeyData<string> UserGroupIDWrap
		{
			get; 
			set;
		}
		
		[DataMember]
		public ForeignKeyData<string> UserIDWrap
		{
			get; 
			set;
		}
		#endregion
		[DataMember]
		public int ItemCount
		{
			get;
			set;
		}

 		public string CacheKey
		{
			get 
			{
				// Computed on the first read and then kept. Assigning the wraps afterwards does
				// not change it. With both wraps null, the key is "__".
				if (_cacheKey == null)
					_cacheKey = (UserGroupIDWrap != null ? UserGroupIDWrap.CacheKey : "") + "_" + (UserIDWrap != null ? UserIDWrap.CacheKey : "") + "_";
				return _cacheKey ;					
			}
 		}
	
		/// <summary>
		/// Compares each wrap's KeyValue with ==. Both this object and the argument must have
		/// non-null wraps, because the code dereferences them without a check.
		/// </summary>
		public bool IsTheSameAs(UserGroupMemberSetConstraints constraints)
		{
			return
				UserGroupIDWrap.KeyValue == constraints.UserGroupIDWrap.KeyValue &&
				UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue;
		}
	}
	#endregion UserGroupMemberSetConstraints
	#region UserGroupMemberSetConstraintsColl

	[Serializable]
	[DataContract]	
	public class UserGroupMemberSetConstraintsColl
	{
		#region Serializable Members
		[DataMember]
		public long AllCounts
		{
			get;
			set;
		}

		[DataMember]
		public string NextPageId
		{
			get;
			set;
		}

		[DataMember]
		public UserGroupMemberSetConstraints[] AvailableOnes
		{
			get; 
			set;
		}
		#endregion

 	}
	#endregion UserGroupMemberSetConstraintsColl
}
