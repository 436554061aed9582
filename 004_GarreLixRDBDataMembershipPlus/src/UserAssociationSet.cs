using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Paging description of the UserAssociations; 15 entities a page and 10 pages a block by default.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationSet
	{
		public UserAssociationSet()
		{
			NameSpace = "dbo";
			Name = "UserAssociations Table";
			EntityName = "UserAssociation";
			_pages = new List<UserAssociationPage>();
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
		public List<UserAssociationPage> Pages { get { return _pages; } set { _pages = value; } }
		private List<UserAssociationPage> _pages;

		[DataMember]
		public List<UserAssociationPage> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } }
		private List<UserAssociationPage> _pagesWindow;
	}

	/// <summary>
	/// Foreign key values that select a subset of UserAssociation; a wrap left null does not constrain.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationSetConstraints
	{
		[DataMember]
		public ForeignKeyData<string> FromUserIDWrap { get; set; }

		[DataMember]
		public ForeignKeyData<string> ToUserIDWrap { get; set; }

		[DataMember]
		public ForeignKeyData<int> TypeIDWrap { get; set; }

		[DataMember]
		public int ItemCount { get; set; }
	}

	/// <summary>
	/// One page of UserAssociation entities, carried as its first and last item.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationPage
	{
		public UserAssociationPage()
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
		public UserAssociation FirstItem { get; set; }

		[DataMember]
		public UserAssociation LastItem { get; set; }

		[DataMember]
		public bool IsLastPage { get; set; }
	}

	/// <summary>
	/// A block of UserAssociation pages; TotalEntities and TotalPages describe the whole query.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationPageBlock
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
		public UserAssociationPage[] Pages { get; set; }
	}

	/// <summary>
	/// The result of adding or updating one UserAssociation.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationUpdateResult : IUpdateResult
	{
		[DataMember]
		public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }
		private int _opStatus = 0;

		[DataMember]
		public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }
		private int _relatedOpStatus = 0;

		[DataMember]
		public UserAssociation UpdatedItem { get; set; }

		[DataMember]
		public UserAssociation ConflictItem { get; set; }
	}
}
