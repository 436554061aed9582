using System;
using System.Collections.Generic;
using System.IO.Compression;

using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// ASP.NET Membership Users Table (dbo.Users)
    /// 
    /// 
    /// Represents a single page in the result of retrieving User records.
	/// Contains a reference to the User record at the top of the page,
	/// a reference to the bottom record, a flag to indicate if you're on the last page,
	/// and a List(Of T) collection that contains the holds the actual entity listing in the
	/// result page.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserPage
    {
        User firstItem_;
		/// <summary>
		/// Represents the first User item in the set for the result of a database call.
		/// </summary>
		[DataMember]
        public User FirstItem { get { return firstItem_; } set { firstItem_ = value; } }

        User lastItem_;
		/// <summary>
		/// Represents the last User item in the set for the result of a database call.
		/// </summary>
		[DataMember]
        public User LastItem { get { return lastItem_; } set { lastItem_ = value; } }

        bool isLastPage_;
		/// <summary>
		/// Represents a flag to indicate if the database call has reached its end.
		/// </summary>
		[DataMember]
        public bool IsLastPage { get { return isLastPage_; } set { isLastPage_ = value; } }

        /// <summary>
        /// Set by the constructor. Deserialization restores it from the Index_ data member without
        /// calling that constructor.
        /// </summary>
        int _index = 0;
		/// <summary>
		/// Represents the absolute index (zero-based) of the page in terms of the entire
		/// set of retrieved User entities.  This value is assigned when the
		/// UserPage entity is created.
		/// </summary>
		[DataMember]
        public int Index_ { get { return _index; } set { _index = value; } }

		/// <summary>
		/// Represents the Index_ property with a 1-based index instead of a zero-based index.  This
		/// index should be used for output purposes in user interface elements that need a page number.
		/// </summary>
        [DataMember]
        public string PageNumber
        {
            // Derived from Index_, so Index_ 0 shows "1". Values arriving through the empty setter
            // are ignored.
            get { return (Index_ + 1).ToString(); }
            set { }
        }

        /// <summary>
        /// This is not a data member, so a UserPage received through the data contract has Items
        /// null. Callers on that side see only FirstItem, LastItem and the flags.
        /// </summary>
        List<User> items_;
		/// <summary>
		/// Represents a List(Of T) collection containing the actual User entities
		/// that are contained in this page block.
		/// </summary>
        public List<User> Items { get { return items_; } set { items_ = value; } }

		/// <summary>
		/// Constructs a single page in a page block set (UserPage).
		/// </summary>
		public UserPage(int idx) { _index = idx; }
		public UserPage() { }
    }
}
