using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Paging description of the UserAssociationTypes; 15 entities a page and 10 pages a block by default.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationTypeSet
	{
		public UserAssociationTypeSet()
		{
			NameSpace = "dbo";
			Name = "UserAssociationTypes Table";
			EntityName = "UserAssociationType";
			_pages = new List<UserAssociationTypePage>();
		}

		[DataMember]
		public int PageSize_ { get { return _pageSize; } set { _pageSize = value; } }
		private int _pageSize = 15;

		[DataMember]
		public int PageBlockSize { get { return _pageBlockSize; } set { _pageBlockSize = value; } }
		private int _pageBlockSize = 10;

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
		public List<UserAssociationTypePage> Pages { get { return _pages; } set { _pages = value; } }
		private List<UserAssociationTypePage> _pages;

		[DataMember]
		public List<UserAssociationTypePage> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } }
		private List<UserAssociationTypePage> _pagesWindow;

		/// <summary>
		/// Page size, block size and filter, e.g. "15.10." with no filter.
		/// </summary>
		public string CacheKey
		{
			get { return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter); }
		}
	}

	/// <summary>
	/// One page of UserAssociationType entities, carried as its first and last item.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationTypePage
	{
		public UserAssociationTypePage()
		{
		}

		[DataMember]
		public int Index_ { get { return _index; } set { _index = value; } }
		private int _index = 0;

		/// <summary>
		/// One-based form of Index_; the setter ignores its value.
		/// </summary>
		[DataMember]
		public string PageNumber { get { return (Index_ + 1).ToString(); } set { } }

		[DataMember]
		public UserAssociationType FirstItem { get; set; }

		[DataMember]
		public UserAssociationType LastItem { get; set; }

		[DataMember]
		public bool IsLastPage { get; set; }
	}

	/// <summary>
	/// A block of UserAssociationType pages; TotalEntities and TotalPages describe the whole query.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationTypePageBlock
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

		[DataMember]
		public UserAssociationTypePage[] Pages { get; set; }
	}

	/// <summary>
	/// The result of adding or updating one UserAssociationType.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationTypeUpdateResult : IUpdateResult
	{
		/// <summary>
		/// OpStatus bits a caller tests on the result: 4 overwriting denied, 8 key replaced,
		/// 32 invalid foreign key, 2048 and 4096 a related save failed.
		/// </summary>
		public enum ResultStatus : int
		{
			Error = 4,
			CascadeModified = 8,
			ConstraintViolation = 32,
			DependentFail = 2048,
			KeyViolation = 4096
		}

		[DataMember]
		public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }
		private int _opStatus = 0;

		[DataMember]
		public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }
		private int _relatedOpStatus = 0;

		[DataMember]
		public UserAssociationType UpdatedItem { get; set; }

		[DataMember]
		public UserAssociationType ConflictItem { get; set; }
	}
}
