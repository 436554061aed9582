/*
 * Carries an array of schedule set constraints with an overall count and a next-page identifier,
 * all plain settable members.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
    public class NotificationTaskScheduleSetConstraintsColl
    {

        [DataMember]
        public Int64 AllCounts { get; set; }

        [DataMember]
        public String NextPageId { get; set; }

        [DataMember]
        public NotificationTaskScheduleSetConstraints[] AvailableOnes { get; set; }
    }
}
