/*
 * Holds one serializable block of UserProfileTypePage objects, plus counts that place it in a
 * larger paged result: entity and page totals, a block count and a last-block flag.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable, DataContract(Name = "UserProfileTypePageBlock", Namespace = MembershipPlusData.XMLNamespace)]
    public class UserProfileTypePageBlock
    {
        #region RecordBlock Information Properties
        /// <summary>
        /// The counters start at zero, so a block that is never filled in reads as empty.
        /// </summary>
        private long _totalEntities = 0;
        [DataMember]
        public long TotalEntities
        {
            get { return _totalEntities; }
            set { _totalEntities = value; }
        }
        private long _totalPages = 0;
        [DataMember]
        public long TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }
        private int  _blockCount = 0;
        [DataMember]
        public int BlockCount
        {
            get { return _blockCount; }
            set { _blockCount = value; }
        }
        [DataMember]
        public bool IsLastBlock { get; set; }
        [DataMember]
        public UserProfileTypePage[] Pages { get; set; }
        #endregion
    }
}
