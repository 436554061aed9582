using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Outcome of one short message attachment update. Both status codes default to 0, and either item
	/// may stay null.
	/// </summary>
	[Serializable]
	[DataContract]
	public class ShortMessageAttachmentUpdateResult: IUpdateResult
	{
		private int _opStatus = 0;
		private int _relatedOpStatus = 0;
		private ShortMessageAttachment _updatedItem;
		private ShortMessageAttachment _conflictItem;

		public ShortMessageAttachmentUpdateResult()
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
		public ShortMessageAttachment UpdatedItem { get => this._updatedItem; set => this._updatedItem = value; }
		[DataMember]
		public ShortMessageAttachment ConflictItem { get => this._conflictItem; set => this._conflictItem = value; }
	}
}
