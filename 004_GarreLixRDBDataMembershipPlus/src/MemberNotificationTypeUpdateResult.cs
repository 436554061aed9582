using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Outcome of one member notification type update. Both status codes default to 0, and either item
	/// may stay null.
	/// </summary>
	[Serializable]
	[DataContract]
	public class MemberNotificationTypeUpdateResult: IUpdateResult
	{
		private int _opStatus = 0;
		private int _relatedOpStatus = 0;
		private MemberNotificationType _updatedItem;
		private MemberNotificationType _conflictItem;

		public MemberNotificationTypeUpdateResult()
		{
		}

		[DataMember]
		public int OpStatus
		{
			get
			{
				return this._opStatus;
			}

			set
			{
				this._opStatus = value;
			}
		}

		[DataMember]
		public int RelatedOpStatus
		{
			get
			{
				return this._relatedOpStatus;
			}

			set
			{
				this._relatedOpStatus = value;
			}
		}

		[DataMember]
		public MemberNotificationType UpdatedItem { get => this._updatedItem; set => this._updatedItem = value; }
		[DataMember]
		public MemberNotificationType ConflictItem { get => this._conflictItem; set => this._conflictItem = value; }
	}
}
