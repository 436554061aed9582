/*
 * Marks one page of a paged attachment listing by its zero-based index, the first and last
 * attachments on it, and whether it is the final page. PageNumber is the one-based form for
 * display: index 0 gives "1". Any value assigned to PageNumber is discarded.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[Serializable]
	[DataContract]
	public class ShortMessageAttachmentPage
	{
		private int _index = 0;
		private ShortMessageAttachment _firstItem;
		private ShortMessageAttachment _lastItem;
		private bool _isLastPage;

		public ShortMessageAttachmentPage(Int32 idx)
		{
			this._index = idx;
		}

		[DataMember]
		public int Index_
		{
			get
			{
				return this._index;
			}

			set
			{
				this._index = value;
			}
		}

		[DataMember]
		public string PageNumber
		{
			get
			{
				return (Index_ + 1).ToString();
			}

			set { }
		}

		[DataMember]
		public ShortMessageAttachment FirstItem { get => this._firstItem; set => this._firstItem = value; }
		[DataMember]
		public ShortMessageAttachment LastItem { get => this._lastItem; set => this._lastItem = value; }
		[DataMember]
		public bool IsLastPage { get => this._isLastPage; set => this._isLastPage = value; }
	}
}
