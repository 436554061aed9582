using System;

using System.Runtime.Serialization;


namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// User Profile Types Table
    /// This result is retrieved from one of the data-entry methods (Insert, Update or Delete).
    /// This method contains a reference to the result of the data-entry operation in 
    /// terms of an enumerated value indicating "success", "item-not-exists-error" or
    /// "itme-already-exists-conflict-error".  When you perform an update or delete
    /// any of these error conditions can occur.
    /// 
    /// If an error condition occurs because of a unique key or primary key violation, the
    /// conflicting server-side entity is placed in the ConflictItem property.
    /// 
    /// The UpdatedItem property gets the UserProfileType that was submitted to the
    /// update method.  For the case of a Delete() method, this property will
    /// not be populated.  For the data-entry method, Update() the values
    /// under the UpdatedItem property are the ones submitted to the method.  If
    /// a conflict occurrs, you can display to the user the initial values that they put
    /// into the form in order to perform the update the first time.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserProfileTypeUpdateResult : IUpdateResult
    {
        /// <summary>
        /// Stays 0 until the data-entry method sets it. The meaning of each code is decided by the
        /// caller, not by this class.
        /// </summary>
        int _opStatus = 0;
        /// <summary>
        /// Represents the status of the database call
        /// </summary>
        [DataMember]
        public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }

        /// <summary>
        /// Defaults to 0 independently of OpStatus, so reading one does not tell you whether the
        /// other was set.
        /// </summary>
        int _relatedOpStatus = 0;
        /// <summary>
        /// Represents the related status of the database call
        /// </summary>
        [DataMember]
        public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }

        UserProfileType updatedItem_;
		/// <summary>
        /// Represents the UserProfileType that was submitted to the database update command,
		/// or the update command that updated the server side conflict UserProfileType.  See the
		/// ConflictItem property for instances where a conflict has occurrred.
		/// </summary>
		[DataMember]
        public UserProfileType UpdatedItem { get { return updatedItem_; } set { updatedItem_ = value; } }

        /// <summary>
        /// Remains null unless the operation put the conflicting server-side entity here.
        /// </summary>
        UserProfileType conflictItem_;
        /// <summary>
        /// Represents the UserProfileType server-side entity that caused an update or
        /// delete command to return an update conflict error code.
        /// </summary>
        [DataMember]
        public UserProfileType ConflictItem { get { return conflictItem_; } set { conflictItem_ = value; } }

        /// <summary>
        /// This is computed and not a data member, so it is never sent. It returns "NULL" when
        /// UpdatedItem is unset, so logging it is safe after an operation that leaves UpdatedItem
        /// empty.
        /// </summary>
        public string EntityInfo { get { return (UpdatedItem == null) ? "NULL" : UpdatedItem.ToString(); } }

        /// <summary>
        /// Constructs a new UserProfileTypeUpdateResult instance for a primary data-entry operation.
        /// </summary>
        public UserProfileTypeUpdateResult()
        {
        }
    }
}
