using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Result of saving a User. UpdatedItem holds the saved state, and ConflictItem holds the
    /// competing version when the save conflicts.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = false)]
    public class UserUpdateResult : IUpdateResult
    {
        /// <summary>
        /// The OpStatus bits callers test.
        /// </summary>
        public const int errarguement = 4;
        public const int invalidated = 32;
        public const int valuecorrupted = 64;
        public const int conflict = 2048;
        public const int othererr = 4096;

        public enum ResultStatus : int
        {
            Error = 4,
            CascadeModified = 8,
            ConstraintViolation = 32,
            DependentFail = 2048,
            KeyViolation = 4096
        }

        private int _opStatus = 0;
        [DataMember]
        public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }

        private int _relatedOpStatus = 0;
        [DataMember]
        public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }

        private User _updatedItem;
        [DataMember]
        public User UpdatedItem { get { return _updatedItem; } set { _updatedItem = value; } }

        private User _conflictItem;
        [DataMember]
        public User ConflictItem { get { return _conflictItem; } set { _conflictItem = value; } }

        public UserUpdateResult() : base() { }
    }
}
