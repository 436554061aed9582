/*
 * Describes how UserGroupType entities are paged for a query. A set holds the page size, block
 * size, filter, sorters and page lists, and a page block reports totals and an array of pages. The
 * set's constructor fills in the table naming and an empty Pages list, while Sorters and
 * PagesWindow stay null until they are assigned. CacheKey combines the size settings and the
 * filter into one string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Paging description of the UserGroupTypes; 15 entities a page and 10 pages a block by default.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserGroupTypeSet
	{
		public UserGroupTypeSet()
		{
			NameSpace = "dbo";
			Name = "UserGroupTypes Table";
			EntityName = "UserGroupType";
			// Only Pages is created here, so readers must still check PagesWindow and Sorters for
			// null.
			_pages = new List<UserGroupTypePage>();
		}

		[DataMember]
		public int PageSize_ { get { return _pageSize; } set { _pageSize = value; } }
		private int _pageSize = 15;

		[DataMember]
		public int PageBlockSize { get { return _pageBlockSize; } set { _pageBlockSize = value; } }
		private int _pageBlockSize = 10;

		/// <summary>
		/// Not a DataMember, so it is left out of serialized data. DataContractSerializer runs no
		/// constructor, so a set it deserializes has this value null.
		/// </summary>
		public string NameSpace { get; set; }

		[DataMember]
		public string SetKindName { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string EntityName { get; set; }

		[DataMember]
		public bool DoesSetExist { get { return _doesSetExist; } set { _doesSetExist = value; } }
		private bool _doesSetExist = false;

		[DataMember]
		public bool HasSyncTimeStampField { get { return _syncTimeStampFieldExist; } set { _syncTimeStampFieldExist = value; } }
		private bool _syncTimeStampFieldExist = false;

		[DataMember]
		public long EntityCount { get { return _entityCount; } set { _entityCount = value; } }
		private long _entityCount = 0;

		[DataMember]
		public string SetFilter { get; set; }

		[DataMember]
		public List<QToken> Sorters { get; set; }

		[DataMember]
		public List<UserGroupTypePage> Pages { get { return _pages; } set { _pages = value; } }
		private List<UserGroupTypePage> _pages;

		[DataMember]
		public List<UserGroupTypePage> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } }
		private List<UserGroupTypePage> _pagesWindow;

		/// <summary>
		/// Page size, block size and filter, e.g. "15.10." with no filter.
		/// </summary>
		public string CacheKey
		{
			// A null SetFilter and an empty one give the same key. For example, page size 20,
			// block size 5 and filter "x" give "20.5.x". Sorters are not part of the key.
			get { return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter); }
		}
	}

	/// <summary>
	/// A block of UserGroupType pages; TotalEntities and TotalPages describe the whole query.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserGroupTypePageBlock
	{
		[DataMember]
		public long TotalEntities { get { return _totalEntities; } set { _totalEntities = value; } }
		private long _totalEntities = 0;

		[DataMember]
		public long TotalPages { get { return _totalPages; } set { _totalPages = value; } }
		private long _totalPages = 0;

		[DataMember]
		public int BlockCount { get { return _blockCount; } set { _blockCount = value; } }
		private int _blockCount = 0;

		[DataMember]
		public bool IsLastBlock { get; set; }

		/// <summary>
		/// The block has no constructor, so this array stays null until it is assigned.
		/// </summary>
		[DataMember]
		public UserGroupTypePage[] Pages { get; set; }
	}
}
