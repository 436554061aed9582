using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Paging description of the UsersInRoles; 15 entities a page and 10 pages a block by default.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UsersInRoleSet
	{
		public UsersInRoleSet()
		{
			NameSpace = "dbo";
			Name = "UsersInRoles Table";
			EntityName = "UsersInRole";
			_pages = new List<UsersInRolePage>();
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
		public List<UsersInRolePage> Pages { get { return _pages; } set { _pages = value; } }
		private List<UsersInRolePage> _pages;

		[DataMember]
		public List<UsersInRolePage> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } }
		private List<UsersInRolePage> _pagesWindow;

		/// <summary>
		/// Page size, block size and filter, e.g. "15.10." with no filter.
		/// </summary>
		public string CacheKey
		{
			get { return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter); }
		}
	}

	/// <summary>
	/// Foreign key values that select a subset of UsersInRole; a wrap left null does not constrain.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UsersInRoleSetConstraints
	{
		/// <summary>
		/// Built on first read and then kept; a missing wrap gives an empty part.
		/// </summary>
		public string CacheKey
		{
			get
			{
				if (_cacheKey == null)
					_cacheKey = (AdminIDWrap != null ? AdminIDWrap.CacheKey : "") + "_" + (RoleIDWrap != null ? RoleIDWrap.CacheKey : "") + "_" + (UserIDWrap != null ? UserIDWrap.CacheKey : "") + "_";
				return _cacheKey;
			}
		}
		private string _cacheKey = null;

		[DataMember]
		public ForeignKeyData<string> AdminIDWrap { get; set; }

		[DataMember]
		public ForeignKeyData<int> RoleIDWrap { get; set; }

		[DataMember]
		public ForeignKeyData<string> UserIDWrap { get; set; }

		[DataMember]
		public int ItemCount { get; set; }

		public bool IsTheSameAs(UsersInRoleSetConstraints constraints)
		{
			return AdminIDWrap.KeyValue == constraints.AdminIDWrap.KeyValue && RoleIDWrap.KeyValue == constraints.RoleIDWrap.KeyValue && UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue;
		}
	}

	/// <summary>
	/// A slice of the constraint sets found for a query: AllCounts is the total, AvailableOnes the
	/// current slice and NextPageId the token for the next one.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UsersInRoleSetConstraintsColl
	{
		[DataMember]
		public long AllCounts { get; set; }

		[DataMember]
		public string NextPageId { get; set; }

		[DataMember]
		public UsersInRoleSetConstraints[] AvailableOnes { get; set; }
	}

	/// <summary>
	/// One page of UsersInRole entities, carried as its first and last item.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UsersInRolePage
	{
		public UsersInRolePage(int idx)
		{
			_index = idx;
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
		public UsersInRole FirstItem { get; set; }

		[DataMember]
		public UsersInRole LastItem { get; set; }

		[DataMember]
		public bool IsLastPage { get; set; }
	}

	/// <summary>
	/// A block of UsersInRole pages; TotalEntities and TotalPages describe the whole query.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UsersInRolePageBlock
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
		public UsersInRolePage[] Pages { get; set; }
	}

	/// <summary>
	/// The result of adding or updating one UsersInRole.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UsersInRoleUpdateResult : IUpdateResult
	{
		[DataMember]
		public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }
		private int _opStatus = 0;

		[DataMember]
		public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }
		private int _relatedOpStatus = 0;

		[DataMember]
		public UsersInRole UpdatedItem { get; set; }

		[DataMember]
		public UsersInRole ConflictItem { get; set; }
	}
}
