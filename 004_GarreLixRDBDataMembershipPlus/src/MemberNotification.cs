/*
 * Holds one member notification as a data-contract entity and tracks which of its five editable
 * fields (ReadCount, Boockmarked, NoticeData, Processed, ProcessedDate) changed since tracking
 * began. Those setters raise their matching modified flag only while StartAutoUpdating is true,
 * and MergeChanges, UpdateChanges, ShallowCopy and NormalizeValues read or reset these flags.
 * Binary serialization writes a ShallowCopy as JSON bytes under the key "data". The deserializing
 * constructor reads those bytes back and merges them into the new instance with tracking switched
 * off. Related Application_, MemberNotificationType and User objects are fetched lazily through
 * caller-supplied delegates and cached in private fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using GarreLix.RDB.Data;
using System.Runtime.Serialization.Json;
using System.IO;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
    public class MemberNotification : IDbEntity
    {
        /// <summary>
        /// The cache key is the ID itself, so two instances with the same ID share one cache entry.
        /// </summary>
        public string CacheKey { get { return ID; } }

        [DataMember]
        public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

        /// <summary>
        /// Not a data member, so it is false after data-contract deserialization and on a new
        /// instance. Until it is set true, edits to the editable properties leave their modified
        /// flags untouched.
        /// </summary>
        public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

        [DataMember]
        public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }

        /// <summary>
        /// Builds the ID line plus one line for each editable field whose modified flag is set. The
        /// result is trimmed, so there is no trailing line break. Example: ID "n1" with only
        /// ReadCount modified to 3 gives "ID = n1\r\nModified [ReadCount] = 3".
        /// </summary>
        public string SignatureString
        {
            get
            {
                string s = "";
                s += "ID = " + this.ID + "\r\n";
                if (this.IsReadCountModified) s += "Modified [ReadCount] = " + this.ReadCount + "\r\n";
                if (this.IsBoockmarkedModified) s += "Modified [Boockmarked] = " + this.Boockmarked + "\r\n";
                if (this.IsNoticeDataModified) s += "Modified [NoticeData] = " + this.NoticeData + "\r\n";
                if (this.IsProcessedModified) s += "Modified [Processed] = " + this.Processed + "\r\n";
                if (this.IsProcessedDateModified) s += "Modified [ProcessedDate] = " + this.ProcessedDate + "\r\n";
                return s.Trim();
            }
        }

        /// <summary>
        /// Computed on first read and then cached. Later edits to Title or CreatedDate do not
        /// refresh it; assigning null forces a recompute on the next read.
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
        /// Loads the type reference through DelLoadMemberNotificationTypeRef first and uses an
        /// empty bracket when none is available. Title must be non-null because it is trimmed.
        /// Example: no type, Title " Hi " gives "[] Hi (" + CreatedDate + ")". The ShowPathInfo
        /// argument does not affect the result.
        /// </summary>
        private string GetDistinctString(bool ShowPathInfo)
        {
            LoadMemberNotificationTypeRef();
            return string.Format("[{0}] {1} ({2})",
                MemberNotificationTypeRef != null ? MemberNotificationTypeRef.DistinctString : "",
                this.Title.Trim(),
                this.CreatedDate);
        }

        [DataMember]
        public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

        [DataMember]
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }
        
        /// <summary>
        /// A plain field without DataMember, so it is not carried through data-contract
        /// serialization.
        /// </summary>
        public bool IsOperationHandled = false;

        bool _isPersisted = false;
        bool _startAutoUpdating = false;
        int _updateIndex = -1;
        /// <summary>
        /// A new instance counts as changed. ShallowCopy without preserveState, and UpdateChanges
        /// when it finds no difference, set it back to false.
        /// </summary>
        bool _isEntityChanged = true;
        bool _isDeleted = false;
        string _ID = null;
        DateTime _CreatedDate = default(DateTime);
        short _PriorityLevel = default(short);
        string _Title = null;
        string _NoticeMsg = null;
        bool _isNoticeMsgLoaded = false;
        bool? _ReadOnce = default(bool?);
        short _ReadCount = default(short);
        bool _isReadCountModified = false;
        bool? _Boockmarked = default(bool?);
        bool _isBoockmarkedModified = false;
        string _NoticeData = null;
        bool _isNoticeDataModified = false;
        bool _isNoticeDataLoaded = false;
        bool? _Processed = default(bool?);
        bool _isProcessedModified = false;
        DateTime? _ProcessedDate = default(DateTime?);
        bool _isProcessedDateModified = false;
        string _ApplicationID = null;
        int _TypeID = default(int);
        string _UserID = null;

        #region ------------------ Constructors ----------------

        /// <summary>
        /// Leaves StartAutoUpdating false, so values assigned right after construction do not mark
        /// fields as modified.
        /// </summary>
        public MemberNotification()
        {
            
        }

        // for deserialization
        public MemberNotification(SerializationInfo info, StreamingContext context)
        {
            // The DataContract JSON form is used inside the binary serialization payload; the
            // bytes come from GetObjectData under the "data" key.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MemberNotification));
            MemoryStream stream = new MemoryStream();
            byte[] ba = (byte[])info.GetValue("data", typeof(byte[]));
            stream.Write(ba, 0, ba.Length);
            stream.Position = 0;
            MemberNotification deserialized = serializer.ReadObject(stream) as MemberNotification;

            // IsPersisted false makes MergeChanges take its full-copy branch. With tracking off,
            // the copied values do not raise modified flags; the flags are copied from the payload
            // instead. Tracking is switched on only after the merge.
            this.IsPersisted = false;
            this.StartAutoUpdating = false;
            MergeChanges(deserialized, this);
            this.StartAutoUpdating = true;
        }

        // called during serialization
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A ShallowCopy with default arguments is written. Because allData is false, NoticeMsg
            // and NoticeData are left out, and every modified flag and IsEntityChanged are false
            // in the payload.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MemberNotification));
            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, this.ShallowCopy());
            info.AddValue("data", stream.ToArray(), typeof(byte[]));
        }

        #endregion

        #region ------- Direct Properties -------

        /// <summary>
        /// The primary key. Like the other non-editable properties, its setter never raises a
        /// modified flag.
        /// </summary>
        [Key]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string ID { get { return _ID; } set { if (_ID != value) { _ID = value; } } }
        
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public DateTime CreatedDate { get { return _CreatedDate; } set { if (_CreatedDate != value) { _CreatedDate = value; } } }
        
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public short PriorityLevel { get { return _PriorityLevel; } set { if (_PriorityLevel != value) { _PriorityLevel = value; } } }
        
        [Required]
        [StringLength(100)]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string Title { get { return _Title; } set { if (_Title != value) { _Title = value; } } }
        
        /// <summary>
        /// Copied by ShallowCopy only when allData is true, and not included in ToString.
        /// </summary>
        [DataMember(IsRequired = false)]
        [Editable(false)]
        public string NoticeMsg { get { return _NoticeMsg; } set { if (_NoticeMsg != value) { _NoticeMsg = value; } } }

        /// <summary>
        /// Not set by any method of this class; it is copied by no merge or copy method, so it
        /// resets to false on copies.
        /// </summary>
        [DataMember]
        public bool IsNoticeMsgLoaded { get { return _isNoticeMsgLoaded; } set { _isNoticeMsgLoaded = value; } }
        
        [DataMember(IsRequired = false)]
        [Editable(false)]
        public bool? ReadOnce { get { return _ReadOnce; } set { if (_ReadOnce != value) { _ReadOnce = value; } } }
        
        /// <summary>
        /// The flag is raised only when the new value differs and tracking is on. Assigning the
        /// same value, or assigning while tracking is off, leaves the flag as it was, and no setter
        /// ever clears it.
        /// </summary>
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(true)]
        public short ReadCount { get { return _ReadCount; } set { if (_ReadCount != value) { _ReadCount = value; if (this.StartAutoUpdating) this.IsReadCountModified = true; } } }

        [DataMember]
        public bool IsReadCountModified { get { return _isReadCountModified; } set { _isReadCountModified = value; } }

        [DataMember(IsRequired = false)]
        [Editable(true)]
        public bool? Boockmarked { get { return _Boockmarked; } set { if (_Boockmarked != value) { _Boockmarked = value; if (this.StartAutoUpdating) this.IsBoockmarkedModified = true; } } }

        [DataMember]
        public bool IsBoockmarkedModified { get { return _isBoockmarkedModified; } set { _isBoockmarkedModified = value; } }

        [DataMember(IsRequired = false)]
        [Editable(true)]
        public string NoticeData { get { return _NoticeData; } set { if (_NoticeData != value) { _NoticeData = value; if (this.StartAutoUpdating) this.IsNoticeDataModified = true; } } }

        [DataMember]
        public bool IsNoticeDataModified { get { return _isNoticeDataModified; } set { _isNoticeDataModified = value; } }

        /// <summary>
        /// Raised by NormalizeValues whenever NoticeData is marked modified, so a modified value is
        /// treated as loaded.
        /// </summary>
        [DataMember]
        public bool IsNoticeDataLoaded { get { return _isNoticeDataLoaded; } set { _isNoticeDataLoaded = value; } }

        [DataMember(IsRequired = false)]
        [Editable(true)]
        public bool? Processed { get { return _Processed; } set { if (_Processed != value) { _Processed = value; if (this.StartAutoUpdating) this.IsProcessedModified = true; } } }

        [DataMember]
        public bool IsProcessedModified { get { return _isProcessedModified; } set { _isProcessedModified = value; } }

        [DataMember(IsRequired = false)]
        [Editable(true)]
        public DateTime? ProcessedDate { get { return _ProcessedDate; } set { if (_ProcessedDate != value) { _ProcessedDate = value; if (this.StartAutoUpdating) this.IsProcessedDateModified = true; } } }

        [DataMember]
        public bool IsProcessedDateModified { get { return _isProcessedDateModified; } set { _isProcessedDateModified = value; } }
        
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string ApplicationID { get { return _ApplicationID; } set { if (_ApplicationID != value) { _ApplicationID = value; } } }
        
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public int TypeID { get { return _TypeID; } set { if (_TypeID != value) { _TypeID = value; } } }
        
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string UserID { get { return _UserID; } set { if (_UserID != value) { _UserID = value; } } }
        
        #endregion

        #region ------- References -------

        /// <summary>
        /// Each reference follows one pattern: the getter calls AutoLoad… once while the field is
        /// null, and Load… calls DelLoad…. Both cache a non-null result. If a delegate returns
        /// null, the next access calls it again.
        /// </summary>
        private Application_ _Application_Ref = null;
        [DataMember]
        public Application_ Application_Ref
        {
            get
            {
                if (_Application_Ref == null && AutoLoadApplication_Ref != null)
                    _Application_Ref = AutoLoadApplication_Ref();
                return _Application_Ref;
            }
            set { _Application_Ref = value; }
        }
        /// <summary>
        /// Used only by LoadApplication_Ref. The property getter uses AutoLoadApplication_Ref
        /// instead, so the two can supply different loaders.
        /// </summary>
        public Func<Application_> DelLoadApplication_Ref = null;
        public Func<Application_> AutoLoadApplication_Ref = null;

        public void LoadApplication_Ref()
        {
            // Loaded ?
            if (_Application_Ref != null) return;
            if (DelLoadApplication_Ref != null)
                _Application_Ref = DelLoadApplication_Ref();
        }

        private MemberNotificationType _MemberNotificationTypeRef = null;
        [DataMember]
        public MemberNotificationType MemberNotificationTypeRef
        {
            get
            {
                if (_MemberNotificationTypeRef == null && AutoLoadMemberNotificationTypeRef != null)
                    _MemberNotificationTypeRef = AutoLoadMemberNotificationTypeRef();
                return _MemberNotificationTypeRef;
            }
            set { _MemberNotificationTypeRef = value; }
        }
        public Func<MemberNotificationType> DelLoadMemberNotificationTypeRef = null;
        public Func<MemberNotificationType> AutoLoadMemberNotificationTypeRef = null;

        /// <summary>
        /// GetDistinctString calls this method, so DistinctString can include the type's own
        /// DistinctString when DelLoadMemberNotificationTypeRef is set.
        /// </summary>
        public void LoadMemberNotificationTypeRef()
        {
            // Loaded ?
            if (_MemberNotificationTypeRef != null) return;
            if (DelLoadMemberNotificationTypeRef != null)
                _MemberNotificationTypeRef = DelLoadMemberNotificationTypeRef();
        }

        private User _UserRef = null;
        [DataMember]
        public User UserRef
        {
            get
            {
                if (_UserRef == null && AutoLoadUserRef != null)
                    _UserRef = AutoLoadUserRef();
                return _UserRef;
            }
            set { _UserRef = value; }
        }
        public Func<User> DelLoadUserRef = null;
        public Func<User> AutoLoadUserRef = null;

        public void LoadUserRef()
        {
            // Loaded ?
            if (_UserRef != null) return;
            if (DelLoadUserRef != null)
                _UserRef = DelLoadUserRef();
        }

        #endregion

        #region ------- Back References -------

        /// <summary>
        /// The getter creates an empty set on first access, so callers never see null from it
        /// unless null is assigned and then read back in the same call chain.
        /// </summary>
        private NotificationTaskScheduleSet _NotificationTaskSchedules = null;
        [DataMember]
        public NotificationTaskScheduleSet NotificationTaskSchedules
        {
            get
            {
                if (_NotificationTaskSchedules == null)
                    _NotificationTaskSchedules = new NotificationTaskScheduleSet();
                return _NotificationTaskSchedules;
            }
            set { _NotificationTaskSchedules = value; }
        }
        /// <summary>
        /// Not a data member, so this enumeration is not carried through serialization.
        /// </summary>
        public IEnumerable<NotificationTaskSchedule> NotificationTaskScheduleEnum { get; set; }

        [DataMember]
        public NotificationTaskSchedule[] ChangedNotificationTaskSchedules { get; set; }

        #endregion

        #region ------------ Comparing Methods ------------

        /// <summary>
        /// Compares the primary key only, so this gives the same result as IsEntityTheSame. Two
        /// instances with equal IDs but different field values count as identical.
        /// </summary>
        public bool IsEntityIdentical(MemberNotification other)
        {
            if (other == null)
                return false;

            // 1: Compare primary key
            if (ID != other.ID) return false;

            return true;
        }

        public bool IsEntityTheSame(MemberNotification other)
        {
            if (other == null)
                return false;
            return (this.ID == other.ID);
        }
        #endregion

        #region ------------ Other methods ------------

        /// <summary>
        /// Throws if either argument is null. When the target is persisted, only editable fields
        /// modified in the source but not yet in the target are copied, so the target's own pending
        /// edits win. Example: the target has ReadCount 2 modified and the source has 5 modified,
        /// so the target stays at 2. Otherwise every stored field and flag is overwritten from the
        /// source.
        /// </summary>
        public static void MergeChanges(MemberNotification from, MemberNotification to)
        {
            if (to.IsPersisted)
            {
                if (from.IsReadCountModified && !to.IsReadCountModified)
                {
                    to.ReadCount = from.ReadCount;
                    to.IsReadCountModified = true;
                }
                if (from.IsBoockmarkedModified && !to.IsBoockmarkedModified)
                {
                    to.Boockmarked = from.Boockmarked;
                    to.IsBoockmarkedModified = true;
                }
                if (from.IsNoticeDataModified && !to.IsNoticeDataModified)
                {
                    to.NoticeData = from.NoticeData;
                    to.IsNoticeDataModified = true;
                }
                if (from.IsProcessedModified && !to.IsProcessedModified)
                {
                    to.Processed = from.Processed;
                    to.IsProcessedModified = true;
                }
                if (from.IsProcessedDateModified && !to.IsProcessedDateModified)
                {
                    to.ProcessedDate = from.ProcessedDate;
                    to.IsProcessedDateModified = true;
                }
            }
            else
            {
                // Each value is assigned before its flag, so a flag raised by a tracking setter is
                // then replaced with the source's flag. IsEntityChanged, the loaded flags,
                // DistinctString and the references are not copied.
                to.IsPersisted = from.IsPersisted;
                to.ID = from.ID;
                to.CreatedDate = from.CreatedDate;
                to.PriorityLevel = from.PriorityLevel;
                to.Title = from.Title;
                to.NoticeMsg = from.NoticeMsg;
                to.ReadOnce = from.ReadOnce;
                to.ReadCount = from.ReadCount;
                to.IsReadCountModified = from.IsReadCountModified;
                to.Boockmarked = from.Boockmarked;
                to.IsBoockmarkedModified = from.IsBoockmarkedModified;
                to.NoticeData = from.NoticeData;
                to.IsNoticeDataModified = from.IsNoticeDataModified;
                to.Processed = from.Processed;
                to.IsProcessedModified = from.IsProcessedModified;
                to.ProcessedDate = from.ProcessedDate;
                to.IsProcessedDateModified = from.IsProcessedDateModified;
                to.ApplicationID = from.ApplicationID;
                to.TypeID = from.TypeID;
                to.UserID = from.UserID;
            }
        }

        /// <summary>
        /// Flags are set explicitly, so this works even while tracking is off. IsEntityChanged is
        /// overwritten in both directions. Example: only Processed differs, so c = 1 and the entity
        /// is marked changed; with no differences it becomes false.
        /// </summary>
        public void UpdateChanges(MemberNotification newdata)
        {
            int c = 0;
            if (ReadCount != newdata.ReadCount) { ReadCount = newdata.ReadCount; IsReadCountModified = true; c++; }
            if (Boockmarked != newdata.Boockmarked) { Boockmarked = newdata.Boockmarked; IsBoockmarkedModified = true; c++; }
            if (NoticeData != newdata.NoticeData) { NoticeData = newdata.NoticeData; IsNoticeDataModified = true; c++; }
            if (Processed != newdata.Processed) { Processed = newdata.Processed; IsProcessedModified = true; c++; }
            if (ProcessedDate != newdata.ProcessedDate) { ProcessedDate = newdata.ProcessedDate; IsProcessedDateModified = true; c++; }

            IsEntityChanged = (c > 0);
        }

        /// <summary>
        /// Replaces null required strings with empty strings. It always ends with tracking on,
        /// whatever state it started in.
        /// </summary>
        public void NormalizeValues()
        {
            StartAutoUpdating = false;
            if (Title == null) Title = "";
            if (ApplicationID == null) ApplicationID = "";
            if (UserID == null) UserID = "";
            // Only raises IsEntityChanged from the field flags and never lowers it.
            if (!IsEntityChanged) IsEntityChanged = (IsReadCountModified || IsBoockmarkedModified || IsNoticeDataModified || IsProcessedModified || IsProcessedDateModified);
            if (IsNoticeDataModified && !IsNoticeDataLoaded) IsNoticeDataLoaded = true;
            StartAutoUpdating = true;
        }

        /// <summary>
        /// The interface version never copies NoticeMsg or NoticeData.
        /// </summary>
        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            return this.ShallowCopy(false, preserveState);
        }

        /// <summary>
        /// Tracking is off while copying, so only the explicit flag assignments decide the copy's
        /// modified state. Without preserveState, every flag and IsEntityChanged is false. Loaded
        /// flags, references, loader delegates and task schedules are not copied.
        /// </summary>
        public MemberNotification ShallowCopy(bool allData = false, bool preserveState = false)
        {
            MemberNotification newObj = new MemberNotification();
            newObj.StartAutoUpdating = false;
            newObj.ID = this.ID;
            newObj.CreatedDate = this.CreatedDate;
            newObj.PriorityLevel = this.PriorityLevel;
            newObj.Title = this.Title;
            newObj.ReadOnce = this.ReadOnce;
            newObj.ReadCount = this.ReadCount;
            if (preserveState)
                newObj.IsReadCountModified = this.IsReadCountModified;
            else
                newObj.IsReadCountModified = false;
            newObj.Boockmarked = this.Boockmarked;
            if (preserveState)
                newObj.IsBoockmarkedModified = this.IsBoockmarkedModified;
            else
                newObj.IsBoockmarkedModified = false;
            newObj.Processed = this.Processed;
            if (preserveState)
                newObj.IsProcessedModified = this.IsProcessedModified;
            else
                newObj.IsProcessedModified = false;
            newObj.ProcessedDate = this.ProcessedDate;
            if (preserveState)
                newObj.IsProcessedDateModified = this.IsProcessedDateModified;
            else
                newObj.IsProcessedDateModified = false;
            newObj.ApplicationID = this.ApplicationID;
            newObj.TypeID = this.TypeID;
            newObj.UserID = this.UserID;

            if (allData)
            {
                newObj.NoticeMsg = this.NoticeMsg;
                newObj.NoticeData = this.NoticeData;
                if (preserveState)
                    newObj.IsNoticeDataModified = this.IsNoticeDataModified;
                else
                    newObj.IsNoticeDataModified = false;
            }

            // DistinctString is recomputed from the source, which may call the source's
            // DelLoadMemberNotificationTypeRef, rather than being copied from its cache.
            newObj.DistinctString = this.GetDistinctString(true);
            newObj.IsPersisted = this.IsPersisted;
            if (preserveState)
                newObj.IsEntityChanged = this.IsEntityChanged;
            else
                newObj.IsEntityChanged = false;
            newObj.StartAutoUpdating = true;
            return newObj;
        }

        /// <summary>
        /// Tags each tracked field as modified or unchanged. NoticeMsg and NoticeData are omitted,
        /// and nullable values print as "null".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n----===== [[MemberNotification]] =====----\r\n  ID = '" + this.ID + "'");
            sb.Append(" (natural id)");
            sb.Append("\r\n" +
                      "  CreatedDate = " + this.CreatedDate + "\r\n" +
                      "  PriorityLevel = " + this.PriorityLevel + "\r\n" +
                      "  Title = '" + this.Title + "'\r\n" +
                      "  ReadOnce = " + (this.ReadOnce.HasValue ? this.ReadOnce.Value.ToString() : "null") + "\r\n" +
                      "  ReadCount = " + this.ReadCount);
            if (IsReadCountModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n  Boockmarked = " + (this.Boockmarked.HasValue ? this.Boockmarked.Value.ToString() : "null"));
            if (IsBoockmarkedModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n  Processed = " + (this.Processed.HasValue ? this.Processed.Value.ToString() : "null"));
            if (IsProcessedModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n  ProcessedDate = " + (this.ProcessedDate.HasValue ? this.ProcessedDate.Value.ToString() : "null"));
            if (IsProcessedDateModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append(
                      "\r\n  ApplicationID = '" + this.ApplicationID + "'\r\n" +
                      "  TypeID = " + this.TypeID + "\r\n" +
                      "  UserID = '" + this.UserID + "'\r\n");
            return sb.ToString();
        }
        #endregion
    }
}
