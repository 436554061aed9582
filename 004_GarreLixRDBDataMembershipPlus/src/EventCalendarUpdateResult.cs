/*
 * Carries the outcome of one event update: two integer status codes, the entity as updated and a
 * conflicting entity, all serialized as data members.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    // --------------------------- Custom Code -----------------------------

    [System.Serializable]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class EventCalendarUpdateResult : IUpdateResult
    {
        [DataMember]
        public Int32 OpStatus { get => _opStatus; set => _opStatus = value; }
        [DataMember]
        public Int32 RelatedOpStatus { get => _relatedOpStatus; set => _relatedOpStatus = value; }

        [DataMember]
        public EventCalendar UpdatedItem { get => _updatedItem; set => _updatedItem = value; }
        [DataMember]
        public EventCalendar ConflictItem { get => _conflictItem; set => _conflictItem = value; }

        /// <summary>
        /// Returns the literal "NULL" when there is no updated item, otherwise that item's
        /// multi-line ToString dump.
        /// </summary>
        public string EntityInfo { get { return UpdatedItem == null ? "NULL" : UpdatedItem.ToString(); } }
        private Int32 _opStatus = 0;
        private Int32 _relatedOpStatus = 0;
        EventCalendar _updatedItem;
        EventCalendar _conflictItem;
    }
}
