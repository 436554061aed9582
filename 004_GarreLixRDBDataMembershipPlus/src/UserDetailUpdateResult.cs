/*
 * Carries the result of one UserDetail update: two integer status codes that both default to 0,
 * the updated item and a conflicting item. EntityInfo returns the updated item's ToString text, or
 * "NULL" when there is none.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{    
    [Serializable]
    [DataContract]
	public class UserDetailUpdateResult : IUpdateResult
	{
		public UserDetailUpdateResult() { }

		private int _opStatus = 0;
		[DataMember]
		public int OpStatus {
			get { return _opStatus; }
			set { _opStatus = value; }
		}

		private int _relatedOpStatus = 0;
		[DataMember]
		public int RelatedOpStatus {
			get { return _relatedOpStatus; }
			set { _relatedOpStatus = value; }
		}

		private UserDetail _UpdatedItem;
		[DataMember]
		public UserDetail UpdatedItem {
			get { return _UpdatedItem; }
			set { _UpdatedItem = value; }
		}

		private UserDetail _ConflictItem;
		[DataMember]
		public UserDetail ConflictItem {
			get { return _ConflictItem; }
			set { _ConflictItem = value; }
		}
		public string EntityInfo {
			get {
				return UpdatedItem == null ? "NULL" : UpdatedItem.ToString();
			}
		}
	}
}
