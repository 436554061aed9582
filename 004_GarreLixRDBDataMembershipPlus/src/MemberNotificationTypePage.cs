/*
 * Describes one page of a paged listing of member notification types: its zero-based index, the
 * items at its two ends, and whether it is the last page.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[Serializable]
	[DataContract]
	public class MemberNotificationTypePage
	{
		private int _index = 0;
		private MemberNotificationType _firstItem;
		private MemberNotificationType _lastItem;
		private bool _isLastPage;

		public MemberNotificationTypePage(Int32 idx)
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

		/// <summary>
		/// Derived as Index_ + 1, so index 0 reads "1"; the setter discards any value.
		/// </summary>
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
		public MemberNotificationType FirstItem { get => this._firstItem; set => this._firstItem = value; }
		[DataMember]
		public MemberNotificationType LastItem { get => this._lastItem; set => this._lastItem = value; }
		[DataMember]
		public bool IsLastPage { get => this._isLastPage; set => this._isLastPage = value; }
	}
}
