using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// One page of user association invitations, marked by its first and last items.
    /// </summary>
    [Serializable, DataContract]
    public class UserAssocInvitationPage
    {
        /// <summary>
        /// Zero-based; PageNumber shows it plus one, so Index_ 0 is page "1".
        /// </summary>
        private int _index = 0;
        [DataMember]
        public int Index_
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// One-based, computed from Index_; the setter discards its value.
        /// </summary>
        [DataMember]
        public string PageNumber
        {
            get { return (Index_ + 1).ToString(); }
            // A DataMember property needs a setter for deserialization; the incoming value is
            // dropped because PageNumber is always derived from Index_.
            set { /* nothing */ }
        }

        private UserAssocInvitation _firstItem = null;
        [DataMember]
        public UserAssocInvitation FirstItem
        {
            get { return _firstItem; }
            set { _firstItem = value; }
        }

        private UserAssocInvitation _lastItem = null;
        [DataMember]
        public UserAssocInvitation LastItem
        {
            get { return _lastItem; }
            set { _lastItem = value; }
        }

        private bool _isLastPage = false;
        [DataMember]
        public bool IsLastPage
        {
            get { return _isLastPage; }
            set { _isLastPage = value; }
        }

        /// <summary>
        /// FirstItem and LastItem stay null and IsLastPage false until set.
        /// </summary>
        public UserAssocInvitationPage(int idx)
        {
            _index = idx;
        }
    }
}
