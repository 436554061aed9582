using System;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.Serialization;


namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// User Profile Types Table (dbo.UserProfileTypes)
    /// 
    /// 
    /// Represents a single page in the result of retrieving UserProfileType records.
    /// Contains a reference to the UserProfileType record at the top of the page,
    /// a reference to the bottom record, a flag to indicate if you're on the last page,
    /// and a List(Of T) collection that contains the holds the actual entities in the
    /// result page.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserProfileTypePage
    {
        UserProfileType firstItem_;
        /// <summary>
        /// Represents the first UserProfileType item in the set for the result of a database call.
        /// </summary>
        [DataMember]
        public UserProfileType FirstItem { get { return firstItem_; } set { firstItem_ = value; } }

        UserProfileType lastItem_;
        /// <summary>
        /// Represents the last UserProfileType item in the set for the result of a database call.
        /// </summary>
        [DataMember]
        public UserProfileType LastItem { get { return lastItem_; } set { lastItem_ = value; } }

        bool isLastPage_;
        /// <summary>
        /// Represents a flag to indicate if the database call has reached its end.
        /// </summary>
        [DataMember]
        public bool IsLastPage { get { return isLastPage_; } set { isLastPage_ = value; } }

        /// <summary>
        /// Set by the constructor. DataContractSerializer runs no constructor, so a received page
        /// takes its index from the serialized Index_ member.
        /// </summary>
        int _index = 0;
        /// <summary>
        /// Represents the absolute index (zero-based) of the page in terms of the entire
        /// set of retrieved UserProfileType entities.  This value is assigned when the
        /// UserProfileTypePage entity is created.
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
            // Recomputed on every read, so Index_ 0 gives "1" and Index_ 4 gives "5". The empty
            // setter lets the serializer write into this member, but incoming values are thrown
            // away and the number always follows Index_.
            get { return (Index_ + 1).ToString(); }
            set { }
        }

        /// <summary>
        /// This is not a data member, so a copy deserialized through the data contract has Items
        /// null. Only FirstItem, LastItem and the flags reach the other side.
        /// </summary>
        List<UserProfileType> items_;
        /// <summary>
        /// Represents a List(Of T) collection containing the actual UserProfileType entities
        /// that are contained in this page block.
        /// </summary>
        public List<UserProfileType> Items { get { return items_; } set { items_ = value; } }

        /// <summary>
        /// Constructs a single page in a page block set (UserProfileTypePage).
        /// </summary>
		public UserProfileTypePage(int idx) { _index = idx; }
    }
}
