/*
 * Carries the outcome of adding or updating one UserGroupMember as a data contract. It holds two
 * integer status codes that start at 0, the item as saved, and a second item slot, ConflictItem.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The result of adding or updating one UserGroupMember.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserGroupMemberUpdateResult : IUpdateResult
	{
		[DataMember]
		public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }
		private int _opStatus = 0;

		[DataMember]
		public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }
		private int _relatedOpStatus = 0;

		[DataMember]
		public UserGroupMember UpdatedItem { get; set; }

		[DataMember]
		public UserGroupMember ConflictItem { get; set; }
	}
}
