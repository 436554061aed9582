using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Restricts notification task schedules by event, notification and assigner, and carries the
    /// number of matching items.
    /// </summary>
    [Serializable]
    [DataContract]
    public class NotificationTaskScheduleSetConstraints
    {
        private string _cacheKey = null;

        /// <summary>
        /// Built on first read and then kept, so wraps set later do not change it. A null wrap
        /// adds an empty segment, so with no wraps the key is "___".
        /// </summary>
        public string CacheKey
        {
            get
            {
                if (_cacheKey == null)
                    _cacheKey = (EventIDWrap == null ? "" : EventIDWrap.CacheKey) + "_" +
                                (NotificationIDWrap == null ? "" : NotificationIDWrap.CacheKey) + "_" +
                                (AssignerIDWrap == null ? "" : AssignerIDWrap.CacheKey) + "_";
                return _cacheKey;
            }
        }

        [DataMember]
        public ForeignKeyData<string> EventIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> NotificationIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> AssignerIDWrap { get; set; }

        [DataMember]
        public int ItemCount { get; set; }

        /// <summary>
        /// Only the key values are compared; ItemCount plays no part.
        /// </summary>
        public bool IsTheSameAs(NotificationTaskScheduleSetConstraints constraints)
        {
            return EventIDWrap.KeyValue == constraints.EventIDWrap.KeyValue
                && NotificationIDWrap.KeyValue == constraints.NotificationIDWrap.KeyValue
                && AssignerIDWrap.KeyValue == constraints.AssignerIDWrap.KeyValue;
        }
    }
}
