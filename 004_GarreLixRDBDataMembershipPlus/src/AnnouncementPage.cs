/*
 * Page and page-range descriptors for announcements; each page records its zero-based position, a
 * derived one-based page number, its first and last items, whether it is the last page, and
 * optionally its item list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable, DataContract]
    public class AnnouncementPage
    {
        /// <summary>
        /// Zero-based page position, set by the constructor and exposed through Index_.
        /// </summary>
        private int _index = 0;
        [DataMember]
        public int Index_
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Derived from Index_, so Index_ 0 gives "1"; the empty setter exists only because data
        /// contract members need a setter, and an incoming value is discarded.
        /// </summary>
        [DataMember]
        public string PageNumber
        {
            get { return (Index_ + 1).ToString(); }
            set { /* nothing */ }
        }


        private Announcement _firstItem = null;
        [DataMember]
        public Announcement FirstItem
        {
            get { return _firstItem; }
            set { _firstItem = value; }
        }

        private Announcement _lastItem = null;
        [DataMember]
        public Announcement LastItem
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
        /// Has no DataMember attribute, so the item list is not part of the data contract and is
        /// absent after a round trip.
        /// </summary>
        private List<Announcement> _items = null;
        public List<Announcement> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public AnnouncementPage(int idx)
        {
            _index = idx;
        }

    }

}
