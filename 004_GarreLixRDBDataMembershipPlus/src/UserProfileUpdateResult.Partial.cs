/*
 * Reports the outcome of a UserProfile update through IUpdateResult, using two integer status
 * codes, the item as updated and a conflicting item. Explicit DataMember orders place the status
 * codes before the two entities when the result is serialized.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable, DataContract(Name = "UserProfileUpdateResult", Namespace = MembershipPlusData.XMLNamespace)]
    public class UserProfileUpdateResult : IUpdateResult
    {
        #region Scalar Properties

        /// <summary>
        /// Both status codes start at zero until the caller sets them.
        /// </summary>
        private int _opStatus = 0;
        [DataMember(Order = 1)]
        public int OpStatus
        {
            get { return _opStatus; }
            set { _opStatus = value; }
        }

        private int _relatedOpStatus = 0;
        [DataMember(Order = 2)]
        public int RelatedOpStatus
        {
            get { return _relatedOpStatus; }
            set { _relatedOpStatus = value; }
        }
        #endregion

        #region Structural Properties
        private UserProfile _updatedItem;
        [DataMember(Order = 10)]
        public UserProfile UpdatedItem
        {
            get { return _updatedItem; }
            set { _updatedItem = value; }
        }

        private UserProfile _conflictItem;
        [DataMember(Order = 20)]
        public UserProfile ConflictItem
        {
            get { return _conflictItem; }
            set { _conflictItem = value; }
        }
        #endregion

        #region Derived Properties

        public string EntityInfo
        {
            get
            {
                // This is not a data member, so it is computed on each read. It gives the text
                // NULL when no updated item is set, and otherwise that item's ToString output.
                return UpdatedItem == null ? "NULL" : UpdatedItem.ToString();
            }
        }
        #endregion
    }
}
