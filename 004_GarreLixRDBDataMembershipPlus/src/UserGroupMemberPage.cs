/*
 * Holds one page of UserGroupMember results: its zero-based index, its first and last items, a
 * last-page flag and the item list.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Activation;
using System.ComponentModel.DataAnnotations;


#endregion

namespace GarreLix.RDB.Data.MembershipPlus
{
	#region UserGroupMemberPage
	[Serializable]
	[DataContract]
	public class UserGroupMemberPage
	{
		#region Declarations

		private int _index = 0;
		private UserGroupMember _firstItem;
		private UserGroupMember _lastItem;
		private bool _isLast;
		private List<UserGroupMember> _items;
		#endregion
	
		public UserGroupMemberPage(int idx)
		{
			_index = idx; 
		}
		#region Serializable Members
		[DataMember]
		public int Index_
		{
			get { return _index; }
			set { _index = value; }
		}

		[DataMember]	
		public String PageNumber// the pagenumber is consistant with the idx
		{
			// One-based view of Index_. Assignments are ignored.
			get { return (Index_ + 1).ToString(); }
			set 
			{
			}
		}

		[DataMember]
		public UserGroupMember FirstItem
		{
			get { return _firstItem; }
			set { _firstItem = value; }
		}

		[DataMember]
		public UserGroupMember LastItem
		{
			get { return _lastItem; }
			set { _lastItem = value; }
		}

		[DataMember]
		public bool IsLastPage
		{
			get { return _isLast; }
			set { _isLast = value; }
		}

		/// <summary>
		/// Not a data member, so the item list is not serialized by data contract.
		/// </summary>
		public List<UserGroupMember> Items
		{
			get { return _items; }
			set { _items = value; }
		}
		#endregion
	}
	#endregion UserGroupMemberPage	
}
