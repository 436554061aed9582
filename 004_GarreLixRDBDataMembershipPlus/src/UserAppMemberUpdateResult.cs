using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Result of saving a UserAppMember. UpdatedItem holds the saved state, and ConflictItem holds the
    /// competing version when the save conflicts.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = false)]
    public class UserAppMemberUpdateResult : IUpdateResult
    {
        private int _opStatus = 0;
        [DataMember]
        public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }

        private int _relatedOpStatus = 0;
        [DataMember]
        public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }

        private UserAppMember _updatedItem;
        [DataMember]
        public UserAppMember UpdatedItem { get { return _updatedItem; } set { _updatedItem = value; } }

        private UserAppMember _conflictItem;
        [DataMember]
        public UserAppMember ConflictItem { get { return _conflictItem; } set { _conflictItem = value; } }

        public UserAppMemberUpdateResult() : base() { }
    }
}
