/*
 * Carries the outcome of updating one MemberNotification: two status codes, the updated item and
 * an optional conflicting item.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.ServiceModel;
using GarreLix.RDB.Data;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
    public class MemberNotificationUpdateResult : IUpdateResult
    {
        [DataMember]
        public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }

        [DataMember]
        public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }

        [DataMember]
        public MemberNotification UpdatedItem { get { return _updatedItem; } set { _updatedItem = value; } }

        [DataMember]
        public MemberNotification ConflictItem { get { return _conflictItem; } set { _conflictItem = value; } }

        /// <summary>
        /// Returns "NULL" when there is no updated item; otherwise it returns that item's ToString
        /// output.
        /// </summary>
        public string EntityInfo { get { return UpdatedItem == null ? "NULL" : UpdatedItem.ToString(); } }

        int        _opStatus = 0;
        int        _relatedOpStatus = 0;
        MemberNotification _updatedItem = null;
        MemberNotification _conflictItem = null;
    }
}
