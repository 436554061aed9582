/*
 * Holds one notification task schedule row, keyed by the string pair EventID and NotificationID,
 * with an AssignDate and an optional AssignerID. Related EventCalendar, MemberNotification and
 * User objects come from caller-supplied delegates. The AutoLoad delegates run inside the property
 * getters while the cached object is null. The Del delegates run only through the explicit Load
 * methods, which GetDistinctString calls. No field is editable, so StartAutoUpdating never marks
 * anything, though NormalizeValues and ShallowCopy still switch it off and on.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Data entity that schedules one member notification for one calendar event, keyed by
    /// EventID plus NotificationID. No field is editable, so an existing schedule is never
    /// merged field by field.
    /// </summary>
    [Serializable]
    [DataContract]
    public class NotificationTaskSchedule : IDbEntity
    {
        /// <summary>
        /// Joins the two keys with a colon, and a null part becomes empty text; EventID "E1" with a
        /// null NotificationID gives "E1:".
        /// </summary>
        public string CacheKey { get { return EventID + ":" + NotificationID; } }

        [DataMember]
        public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

        public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

        [DataMember]
        public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }

        /// <summary>
        /// Lists only the two key fields, since no field can be modified. EventID "E1" and
        /// NotificationID "N2" give "EventID = E1\r\nNotificationID = N2" once Trim drops the final
        /// line break.
        /// </summary>
        public string SignatureString
        {
            get
            {
                string s = "";
                s += "EventID = " + this.EventID + "\r\n";
                s += "NotificationID = " + this.NotificationID + "\r\n";
                return s.Trim();
            }
        }

        /// <summary>
        /// Computed once on first read and then kept; that first read may run the reference loaders
        /// through GetDistinctString.
        /// </summary>
        [DataMember]
        public string DistinctString
        {
            get
            {
                if (_distinctString == null)
                    _distinctString = GetDistinctString(true);
                return _distinctString;
            }
            set { _distinctString = value; }
        }
        string _distinctString = null;

        /// <summary>
        /// The event and the notification are fetched through the Del loaders first; a part that
        /// cannot be found is left empty.
        /// </summary>
        private string GetDistinctString(bool ShowPathInfo)
        {
            LoadEventCalendarRef();
            LoadMemberNotificationRef();
            // Reading the reference properties here can still run the AutoLoad delegates when the
            // Del loaders left them null. With event text "A" and notification text "B", the
            // result is "A -> B (", then AssignDate in the current culture's default format, then
            // ")".
            return string.Format("{0} -> {1} ({2})",
                EventCalendarRef != null ? EventCalendarRef.DistinctString : "",
                MemberNotificationRef != null ? MemberNotificationRef.DistinctString : "",
                this.AssignDate);
        }

        [DataMember]
        public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

        [DataMember]
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

        bool _isPersisted = false;
        bool _startAutoUpdating = false;
        int _updateIndex = -1;
        /// <summary>
        /// Starts true, so a new schedule counts as changed; ShallowCopy without preserveState
        /// gives the copy false.
        /// </summary>
        bool _isEntityChanged = true;
        bool _isDeleted = false;
        string _EventID = null;
        string _NotificationID = null;
        DateTime _AssignDate = default(DateTime);
        string _AssignerID = null;

        #region ------------------ Constructors ----------------

        public NotificationTaskSchedule()
        {
        }

        #endregion

        #region ------- Direct Properties -------

        [Key]
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string EventID { get { return _EventID; } set { if (_EventID != value) { _EventID = value; } } }

        [Key]
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string NotificationID { get { return _NotificationID; } set { if (_NotificationID != value) { _NotificationID = value; } } }

        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public DateTime AssignDate { get { return _AssignDate; } set { if (_AssignDate != value) { _AssignDate = value; } } }

        [DataMember(IsRequired = false)]
        [Editable(false)]
        public string AssignerID { get { return _AssignerID; } set { if (_AssignerID != value) { _AssignerID = value; } } }

        #endregion

        #region ------- References -------

        private EventCalendar _EventCalendarRef = null;
        [DataMember]
        public EventCalendar EventCalendarRef
        {
            get
            {
                // The loader runs only while the cache is null, so a loader that returns null runs
                // again on the next read; a non-null result is kept.
                if (_EventCalendarRef == null && AutoLoadEventCalendarRef != null)
                    _EventCalendarRef = AutoLoadEventCalendarRef();
                return _EventCalendarRef;
            }
            set { _EventCalendarRef = value; }
        }
        public Func<EventCalendar> DelLoadEventCalendarRef = null;
        public Func<EventCalendar> AutoLoadEventCalendarRef = null;

        /// <summary>
        /// Does nothing once an event is cached, wherever it came from, and nothing when no Del
        /// loader is set.
        /// </summary>
        public void LoadEventCalendarRef()
        {
            if (_EventCalendarRef != null) return;
            if (DelLoadEventCalendarRef != null)
                _EventCalendarRef = DelLoadEventCalendarRef();
        }

        private MemberNotification _MemberNotificationRef = null;
        [DataMember]
        public MemberNotification MemberNotificationRef
        {
            get
            {
                // Same pattern as the event: the AutoLoad delegate runs on every read until it
                // yields an object.
                if (_MemberNotificationRef == null && AutoLoadMemberNotificationRef != null)
                    _MemberNotificationRef = AutoLoadMemberNotificationRef();
                return _MemberNotificationRef;
            }
            set { _MemberNotificationRef = value; }
        }
        public Func<MemberNotification> DelLoadMemberNotificationRef = null;
        public Func<MemberNotification> AutoLoadMemberNotificationRef = null;

        public void LoadMemberNotificationRef()
        {
            if (_MemberNotificationRef != null) return;
            if (DelLoadMemberNotificationRef != null)
                _MemberNotificationRef = DelLoadMemberNotificationRef();
        }

        /// <summary>
        /// The assigning user; AssignerID is optional, so this stays null without one.
        /// </summary>
        private User _UserRef = null;
        [DataMember]
        public User UserRef
        {
            get
            {
                // Checked before the cache, so a user assigned or loaded earlier is hidden while
                // AssignerID is null.
                if (AssignerID == null)
                    return null;
                if (_UserRef == null && AutoLoadUserRef != null)
                    _UserRef = AutoLoadUserRef();
                return _UserRef;
            }
            set { _UserRef = value; }
        }
        public Func<User> AutoLoadUserRef = null;

        #endregion

        #region ------------ Comparing Methods ------------

        public bool IsEntityTheSame(NotificationTaskSchedule other)
        {
            if (other == null)
                return false;
            // Both keys must match, and a null key equals only another null key.
            return (this.EventID == other.EventID && this.NotificationID == other.NotificationID);
        }
        #endregion

        #region ------------ Other methods ------------

        /// <summary>
        /// A persisted target takes nothing over, since no field is editable; a target that is
        /// not persisted gets every field.
        /// </summary>
        public static void MergeChanges(NotificationTaskSchedule from, NotificationTaskSchedule to)
        {
            if (to.IsPersisted)
            {
            }
            else
            {
                // The target takes the source's keys, date, assigner and persisted state;
                // IsEntityChanged and the reference caches are not copied.
                to.IsPersisted = from.IsPersisted;
                to.EventID = from.EventID;
                to.NotificationID = from.NotificationID;
                to.AssignDate = from.AssignDate;
                to.AssignerID = from.AssignerID;
            }
        }

        /// <summary>
        /// Null keys become "" with tracking off, while AssignDate and AssignerID are left as they
        /// are. IsEntityChanged is not recomputed, and tracking ends on whatever it was before.
        /// </summary>
        public void NormalizeValues()
        {
            StartAutoUpdating = false;
            if (EventID == null) EventID = "";
            if (NotificationID == null) NotificationID = "";
            StartAutoUpdating = true;
        }

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            return this.ShallowCopy(false, preserveState);
        }

        public NotificationTaskSchedule ShallowCopy(bool allData = false, bool preserveState = false)
        {
            NotificationTaskSchedule newObj = new NotificationTaskSchedule();
            // Tracking is off while values are copied. The reference caches and loader delegates
            // are not carried over, so the copy loads nothing by itself.
            newObj.StartAutoUpdating = false;
            newObj.EventID = this.EventID;
            newObj.NotificationID = this.NotificationID;
            newObj.AssignDate = this.AssignDate;
            newObj.AssignerID = this.AssignerID;
            // Computed from the source, which may run the source's loaders and cache the
            // references on the source, not on the copy.
            newObj.DistinctString = this.GetDistinctString(true);
            newObj.IsPersisted = this.IsPersisted;
            if (preserveState)
                newObj.IsEntityChanged = this.IsEntityChanged;
            else
                newObj.IsEntityChanged = false;
            newObj.StartAutoUpdating = true;
            return newObj;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n----===== [[NotificationTaskSchedule]] =====----\r\n  EventID = '" + this.EventID + "'");
            sb.Append(" (natural id)");
            sb.Append("\r\n  NotificationID = '" + this.NotificationID + "'");
            sb.Append(" (natural id)");
            sb.Append("\r\n" +
                      "  AssignDate = " + this.AssignDate + "\r\n" +
                      "  AssignerID = '" + (this.AssignerID == null ? "null" : this.AssignerID) + "'\r\n");
            return sb.ToString();
        }
        #endregion
    }
}
