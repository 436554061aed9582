/*
 * Groups a run of MemberNotificationPage objects into a block, along with totals for entities and
 * pages, a block count and a last-block flag. Every value is stored as the caller gives it, and
 * nothing here is computed or checked, so the totals need not match the length of Pages.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Runtime.Serialization;

    [DataContract, Serializable]
    public class MemberNotificationPageBlock
    {
        private long _totalEntities = 0L;
        private long _totalPages = 0L;
        private int _blockCount = 0;
        private bool _isLastBlock;
        /// <summary>
        /// Null until it is assigned, so callers must check it before indexing.
        /// </summary>
        private MemberNotificationPage[] _pages;

        [DataMember]
        public long TotalEntities
        {
            get =>
                this._totalEntities;
            set =>
                this._totalEntities = value;
        }

        [DataMember]
        public long TotalPages
        {
            get =>
                this._totalPages;
            set =>
                this._totalPages = value;
        }

        [DataMember]
        public int BlockCount
        {
            get =>
                this._blockCount;
            set =>
                this._blockCount = value;
        }

        [DataMember]
        public bool IsLastBlock { get => 
            this._isLastBlock;
            set => 
                this._isLastBlock = value;
        }

        [DataMember]
        public MemberNotificationPage[] Pages { get => 
            this._pages;
            set => 
                this._pages = value;
        }
    }
}
