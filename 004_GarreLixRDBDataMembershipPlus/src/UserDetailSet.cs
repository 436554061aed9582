using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using GarreLix.RDB;
using GarreLix.RDB.Data.MembershipPlus;


namespace GarreLix.RDB.Data.MembershipPlus
{
	[DataContract]
	[Serializable]
	public class UserDetailSet
	{
		private string[] _GenderValues = null;

        /// <summary>
        /// The allowed values of the gender field.
        /// </summary>
		[DataMember]
        public string[] GenderValues
        {
			get 
			{
				// The setter ignores assignments, so a deserialized value is dropped and these
				// defaults are always used.
				if (_GenderValues == null)
					_GenderValues = new String [] { "M", "F", "B" };
				return _GenderValues;
			}
			set 
			{
			}
        }
        
		/// <summary>
		/// Defaults: 15 entities per page, 10 pages per block.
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

		#region private fields

		private List<UserDetailPage> _pages;
		private List<UserDetailPage> _pagesWindow;

		#endregion private fields

        public string NameSpace{get;set;}
		[DataMember]
        public string SetKindName{get;set;}
		[DataMember]
        public string Name{get;set;}
		[DataMember]
        public string EntityName{get;set;}

		private bool _doesSetExist = false;
		[DataMember]
		public bool DoesSetExist
		{
			get 
			{
				return _doesSetExist;
			}
			set 
			{
				_doesSetExist = value;
			}
		}

		/// <summary>
		/// If the set has a member of type TIMESTAMP, with the name:
		/// this.EntityName + _SyncTimeStamps, then this property will
		/// flag the set accordingly.
		/// </summary>
		private bool _syncTimeStampFieldExist = false;
		[DataMember]
		public bool HasSyncTimeStampField
		{
			get 
			{
				return _syncTimeStampFieldExist;
			}
			set 
			{
				_syncTimeStampFieldExist = value;
			}
		}

		private long _entityCount = 0;
		[DataMember]
		public long EntityCount
		{
			get 
			{
				return _entityCount;
			}
			set 
			{
				_entityCount = value;
			}
		}

		/// <summary>
		/// A string to represent the LINQ predicate to be attached
		/// to the original query to apply the filter.
		/// </summary>
		[DataMember]
		public string SetFilter{get;set;}

		/// <summary>
		/// A data member to represent the sort keys with their 
		/// sort orders as a parameter where used by the view.
		/// </summary>
		[DataMember]
		public List<QToken> Sorters{get;set;}

		/// <summary>
		/// A collection of pages as the result of divvying the 
		/// entire result up. The page size is determined by the 
		/// view, hence each time they may be different. Also
		/// after each save operation, it will become invalid 
		/// and needs to be re-paginated.
		/// </summary>
		[DataMember]
		public List<UserDetailPage> Pages
		{
			get 
			{
				return _pages;
			}
			set 
			{
				_pages = value;
			}
		}

		/// <summary>
		/// A collection of pages as the result of divvying the 
		/// whole window of pages up. The window size is determined by the 
		/// view, hence each time page-navigation is invoked they may be different.
		/// </summary>
		[DataMember]
		public List<UserDetailPage> PagesWindow
		{
			get 
			{
				return _pagesWindow;
			}
			set 
			{
				_pagesWindow = value;
			}
		}

		public UserDetailSet()
		{
			NameSpace = "dbo";
			Name = "UserDetails Table";
			EntityName = "UserDetail";
			_pages = new List<UserDetailPage>();
		}

		#region public functions

		public string CacheKey
		{
			get 
			{
				// Sort keys and names are not part of the key, so sets differing only by Sorters
				// share a key. Example: "15.10." with no filter.
				return
					  PageSize_ + "." 
					+ PageBlockSize + "." 
					+ (SetFilter == null ? "" : SetFilter) 
					;
			}
		}

		#endregion public functions
	}

	/// <summary>
	/// A class to represent partial data, to be returned by the custom
	/// data services, e.g. GetPageBlockBySetKindName. It has the total
	/// number of entities and the corresponding total number of pages
	/// also in addition to a set of pages as a view of data.
	/// </summary>
	[DataContract]
	[Serializable]
	public class UserDetailPageBlock
	{
		private long _totalEntities = 0;
		[DataMember]
		public long TotalEntities
		{
			get 
			{
				return _totalEntities;
			}
			set 
			{
				_totalEntities = value;
			}
		}
		
		/// <summary>
		/// It will include all pages
		/// in the PagedResult collection - not the ones remained 
		/// in the service. Therefore it is not the same as the
		/// property in UserDetailPage which represent the total
		/// number of pages in the service - IncluePages is clue
		/// to this bit of semantics difference.
		/// </summary>
		private long _totalPages = 0;
		[DataMember]
		public long TotalPages
		{
			get 
			{
				return _totalPages;
			}
			set 
			{
				_totalPages = value;
			}
		}
		
		private int _blockCount = 0;
		[DataMember]
		public int BlockCount
		{
			get 
			{
				return _blockCount;
			}
			set 
			{
				_blockCount = value;
			}
		}

		[DataMember]
        public bool IsLastBlock{get;set;}

		[DataMember]
        public UserDetailPage[] Pages{get;set;}
	}

	/// <summary>
	/// A class to represent the pages for the entity type UserDetailDataSet,
	/// in order to being able to represent the page as a unit for navigation, 
	/// including the associated functions for lumping into a collection.
	/// 
	/// A page is defined to be an ordered list of entities, with the first and
	/// the last items and whether it is the last page.
	/// </summary>
	[DataContract]
	[Serializable]
	public class UserDetailPage
	{
		private int _index = 0;
		[DataMember]
		public int Index_
		{
			get 
			{
				return _index;
			}
			set 
			{
				_index = value;
			}
		}

		[DataMember]
		public string PageNumber
		{
			get 
			{
				// PageNumber is one-based from the zero-based index, e.g. Index_ 0 gives "1"; its
				// setter ignores assignments.
				return (Index_ + 1).ToString();
			}
			set 
			{
			}
		}

		[DataMember]
        public UserDetail FirstItem{get;set;}
		[DataMember]
        public UserDetail LastItem{get;set;}

		[DataMember]
        public bool IsLastPage{get;set;}

        /// <summary>
        /// Not a DataMember, so the items are not serialized; only FirstItem and LastItem go over
        /// the wire.
        /// </summary>
        public List<UserDetail> Items{get;set;}

		public UserDetailPage(int idx)
		{
			_index = idx;
		}
	}
}
