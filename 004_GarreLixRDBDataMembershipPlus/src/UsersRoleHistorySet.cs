/*
 * Holds the paging description of the user-role history set as a data contract: entities per page,
 * pages per block, the set's names and flags, its entity count, filter, sorters and the page
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Paging description of the UsersRoleHistories; 15 entities a page and 10 pages a block by default.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UsersRoleHistorySet
	{
		/// <summary>
		/// Only the names and an empty Pages list are set here; Sorters and PagesWindow stay null
		/// until assigned.
		/// </summary>
		public UsersRoleHistorySet()
		{
			NameSpace = "dbo";
			Name = "UsersRoleHistories Table";
			EntityName = "UsersRoleHistory";
			_pages = new List<UsersRoleHistoryPage>();
		}

		/// <summary>
		/// The default is 15 entities a page, and PageBlockSize defaults to 10 pages a block;
		/// neither setter checks its value, so zero or negative sizes are kept as given.
		/// </summary>
		[DataMember]
		public int PageSize_ { get { return _pageSize; } set { _pageSize = value; } }
		private int _pageSize = 15;

		[DataMember]
		public int PageBlockSize { get { return _pageBlockSize; } set { _pageBlockSize = value; } }
		private int _pageBlockSize = 10;

		/// <summary>
		/// Without [DataMember], NameSpace is left out of the data contract, so a copy read back
		/// through it does not carry the value.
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

		/// <summary>
		/// The setter takes any list, including null, in place of the one the constructor made.
		/// </summary>
		[DataMember]
		public List<UsersRoleHistoryPage> Pages { get { return _pages; } set { _pages = value; } }
		private List<UsersRoleHistoryPage> _pages;

		[DataMember]
		public List<UsersRoleHistoryPage> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } }
		private List<UsersRoleHistoryPage> _pagesWindow;
	}
}
