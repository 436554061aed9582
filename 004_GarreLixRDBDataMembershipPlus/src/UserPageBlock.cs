using System;
using System.IO.Compression;

using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// ASP.NET Membership Users Table (dbo.Users)
    /// 
    /// 
    /// Represents a set of related user pages that can be
	/// displayed together as a block of entities.  Many user interfaces display a group of
	/// entities as a collection of page blocks, for example, where each block is made up of
    /// a number of UserPage elements determined by a block size.  This object contains
	/// a comprehensive list of all of the properties that you would need to display a 
	/// UserPage in a Page&lt;UserPage&gt; element, for example, in a Repeater or DataGrid control.
	/// </summary>
	/// 
	[Serializable]
    [DataContract]
    public class UserPageBlock
    {
        bool isLastBlock_ = false;
		/// <summary>
		/// Represents a flag that indicate if this page block is the last page block
		/// in the set.
		/// </summary>
		[DataMember]
        public bool IsLastBlock { get { return isLastBlock_; } set { isLastBlock_ = value; } }

        /// <summary>
        /// Every counter stays 0 until the producer fills it, so a fresh block reads as an empty
        /// set.
        /// </summary>
        long _totalEntities = 0;
		/// <summary>
		/// Represents the total number of entities found in in connection with the
		/// set of data that the pages are drawn from.
		/// </summary>
		[DataMember]
        public long TotalEntities { get { return _totalEntities; } set { _totalEntities = value; } }

        long _totalPages = 0;
		/// <summary>
		/// Represents the total number of pages found in in connection with the
		/// set of data that the pages are drawn from.
		/// </summary>
		[DataMember]
        public long TotalPages { get { return _totalPages; } set { _totalPages = value; } }

        /// <summary>
        /// This is an int while TotalPages is a long, so block counts above int.MaxValue cannot be
        /// represented.
        /// </summary>
        int _blockCount = 0;
		/// <summary>
		/// Represents the total number of blocks found in in connection with the
		/// set of data that the pages are drawn from.  This value is determined by
		/// the PageSize and PageBlockSize values.
		/// </summary>
		[DataMember]
        public int BlockCount { get { return _blockCount; } set { _blockCount = value; } }

        /// <summary>
        /// Null until assigned. An empty block cannot be told apart from one whose pages were never
        /// filled in.
        /// </summary>
        UserPage[] pages_;
		/// <summary>
		/// Represents the array of pages that are held within this block.  The size
		/// of this array is determined by the PageBlockSize value.
		/// </summary>
		[DataMember]
        public UserPage[] Pages { get { return pages_; } set { pages_ = value; } }
    }

}
