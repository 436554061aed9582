/*
 * Carries one block of attachment pages along with totals for the whole listing: entity count,
 * page count, how many pages the block holds, and whether it is the last block. It only stores
 * what it is given; nothing here checks that BlockCount matches the length of Pages.
 */
using System;
using System.Runtime.Serialization;


namespace GarreLix.RDB.Data.MembershipPlus
{
	[Serializable]
	[DataContract]
	public class ShortMessageAttachmentPageBlock
	{
		private long _totalEntities = 0;
		private long _totalPages = 0;
		private int _blockCount = 0;
		private bool _isLastBlock;
		private ShortMessageAttachmentPage[] _pages;

		public ShortMessageAttachmentPageBlock()
		{
		}

		[DataMember]
		public long TotalEntities
		{
			get
			{
				return this._totalEntities;
			}

			set
			{
				this._totalEntities = value;
			}
		}

		[DataMember]
		public long TotalPages
		{
			get
			{
				return this._totalPages;
			}

			set
			{
				this._totalPages = value;
			}
		}

		[DataMember]
		public int BlockCount
		{
			get
			{
				return this._blockCount;
			}

			set
			{
				this._blockCount = value;
			}
		}

		[DataMember]
		public bool IsLastBlock { get => this._isLastBlock; set => this._isLastBlock = value; }
		[DataMember]
		public ShortMessageAttachmentPage[] Pages { get => this._pages; set => this._pages = value; }
	}
}
