using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// One page of EventType items, marked by its first and last items.
    /// </summary>
    [Serializable, DataContract]
    public class EventTypePage
    {
        private int _index = 0;
        [DataMember]
        public int Index_
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// One-based page number computed from Index_; assigned values are dropped.
        /// </summary>
        [DataMember]
        public string PageNumber
        {
            get { return (Index_ + 1).ToString(); }
            set { }
        }

        private EventType _firstItem = null;
        [DataMember]
        public EventType FirstItem
        {
            get { return _firstItem; }
            set { _firstItem = value; }
        }

        private EventType _lastItem = null;
        [DataMember]
        public EventType LastItem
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

        public EventTypePage(int idx)
        {
            _index = idx;
        }
    }
}
