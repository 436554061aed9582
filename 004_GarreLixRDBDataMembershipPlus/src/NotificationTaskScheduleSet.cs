/*
 * Carries the settings and state of a paged notification task schedule listing: page size and
 * pages per block, the table and entity names, whether the set exists, its entity count, a filter
 * and sorters, and the page lists. CacheKey combines page size, block size and filter, so views
 * with equal settings share a key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Describes a paged view of the notification task schedule set. Pages holds all pages and
    /// PagesWindow holds the block currently in view.
    /// </summary>
    [Serializable]
    [DataContract]
    public class NotificationTaskScheduleSet 
    {
        #region -------- Basic Properties -------
        [DataMember]
        public int PageSize_ { get { return _pageSize; } set { _pageSize = value; } }
        int _pageSize = 15;

        [DataMember]
        public int PageBlockSize { get { return _pageBlockSize; } set { _pageBlockSize = value; } }
        int _pageBlockSize = 10;
        #endregion

        #region ---------- Info -------
        /// <summary>
        /// Not a DataMember, so data contract serialization does not carry it.
        /// </summary>
        public string NameSpace { get; set; }

        [DataMember]
        public string SetKindName { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string EntityName { get; set; }

        [DataMember]
        public bool DoesSetExist { get { return _doesSetExist; } set { _doesSetExist = value; } }
        bool _doesSetExist = false;

        [DataMember]
        public bool HasSyncTimeStampField { get { return _syncTimeStampFieldExist; } set { _syncTimeStampFieldExist = value; } }
        bool _syncTimeStampFieldExist = false;

        [DataMember]
        public long EntityCount { get { return _entityCount; } set { _entityCount = value; } }
        long _entityCount = 0;

        [DataMember]
        public string SetFilter { get; set; }

        [DataMember]
        public List<QToken> Sorters { get; set; }
        #endregion

        #region ---------- Pages ------
        [DataMember]
        public List<NotificationTaskSchedulePage> Pages { get { return _pages; } set { _pages = value; } }
        private List<NotificationTaskSchedulePage> _pages;

        [DataMember]
        public List<NotificationTaskSchedulePage> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } }
        private List<NotificationTaskSchedulePage> _pagesWindow;
        #endregion

        /// <summary>
        /// Sorters, names and counts are not part of the key. With the defaults and no filter it
        /// reads "15.10.", and filter "x" gives "15.10.x".
        /// </summary>
        public string CacheKey { get { return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter); } }

        #region ------------ Constructor ------------
        /// <summary>
        /// Only Pages starts as an empty list; PagesWindow and Sorters stay null until assigned.
        /// </summary>
        public NotificationTaskScheduleSet()
        {
            NameSpace = "dbo";
            this.Name = "NotificationTaskSchedules Table";
            this.EntityName = "NotificationTaskSchedule";
            _pages = new List<NotificationTaskSchedulePage>();
        }
        #endregion
    }
}
