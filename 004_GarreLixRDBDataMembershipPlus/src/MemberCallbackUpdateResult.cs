/*
 * Carries the result of an update on a MemberCallback as an IUpdateResult data contract. It holds
 * two integer status codes, the item as updated and an item for conflicts, all set by the caller.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Runtime.Serialization;

    [Serializable, DataContract]
    public class MemberCallbackUpdateResult : IUpdateResult
    {
        /// <summary>
        /// Both status codes start at zero and are only stored here; this class gives no meaning to
        /// their values.
        /// </summary>
        private int _opStatus = 0;
        private int _relatedOpStatus = 0;
        private MemberCallback _updatedItem;
        private MemberCallback _conflictItem;

        [DataMember]
        public int OpStatus
        {
            get =>
                this._opStatus;
            set =>
                this._opStatus = value;
        }

        [DataMember]
        public int RelatedOpStatus
        {
            get =>
                this._relatedOpStatus;
            set =>
                this._relatedOpStatus = value;
        }

        [DataMember]
        public MemberCallback UpdatedItem { get => 
            this._updatedItem;
            set => 
                this._updatedItem = value;
        }

        [DataMember]
        public MemberCallback ConflictItem { get => 
            this._conflictItem;
            set => 
                this._conflictItem = value;
        }

        /// <summary>
        /// This is not a data member. It returns the updated item's ToString text, or the literal
        /// "NULL" when no updated item is set.
        /// </summary>
        public string EntityInfo =>
            ((this.UpdatedItem != null) ? this.UpdatedItem.ToString() : "NULL");
    }
}
