using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Result of saving one Application_. UpdatedItem holds the saved state, and ConflictItem the
    /// competing version when the save conflicts.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = false)]
    public class Application_UpdateResult : IUpdateResult
    {
        private int _opStatus = 0;
        [DataMember]
        public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }

        private int _relatedOpStatus = 0;
        [DataMember]
        public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }

        private Application_ _updatedItem;
        [DataMember]
        public Application_ UpdatedItem { get { return _updatedItem; } set { _updatedItem = value; } }

        private Application_ _conflictItem;
        [DataMember]
        public Application_ ConflictItem { get { return _conflictItem; } set { _conflictItem = value; } }

        public Application_UpdateResult() : base() { }
    }
}
