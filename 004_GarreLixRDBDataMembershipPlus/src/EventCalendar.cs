/*
 * Holds one calendar event record with a change flag for each editable field, so that only edited
 * columns need to be merged or sent back. The editable setters raise their Modified flag only
 * while StartAutoUpdating is true. The deserializing constructor, ShallowCopy and NormalizeValues
 * switch it off while they fill fields and back on when they finish. Related records are found
 * through foreign key values and caller-supplied loader delegates, and each is cached in a private
 * field after its first load. MergeChanges, UpdateChanges and ShallowCopy move values and flags
 * between instances, while GetObjectData and the matching constructor carry an instance through a
 * SerializationInfo as a JSON byte array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;



namespace GarreLix.RDB.Data.MembershipPlus
{

    // ---------------------- Generated DataModel Code -----------------------

    [System.Serializable]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class EventCalendar : IDbEntity
    {
        /// <summary>
        /// Indicates whether this entity has been persisted in the database backend.
        /// </summary>
        [DataMember]
        public bool IsPersisted
        {
            // IsPersisted picks the branch in MergeChanges. A persisted target receives only
            // changed fields, while any other target has every field overwritten.
            get { return _isPersisted; }
            set { _isPersisted = value; }
        }
        /// <summary>
        /// Implementation of ICachableEntityDataObject interface property
        /// </summary>
        public string CacheKey       //!duo
        {
            get {
                // The primary key doubles as the cache key, so it stays null until ID is assigned.
                return ID;
            }
        } //!gue
        
        #region [====== Auto Updating ======]

        public bool IsOperationHandled = false;

        private bool _isPersisted = false;
        /// <summary>
        /// Defaults to false, so an instance built with the parameterless constructor records no
        /// Modified flags from its setters until StartAutoUpdating is set to true.
        /// </summary>
        private bool _startAutoUpdating = false;
        /// <summary>
        /// 用于记录所有实体数据映像的UpdateIndex最大值
        /// </summary>
        private Int32 _updateIndex = -1;
        /// <summary>
        /// Whether the auto-updating mechanism should be activated.
        /// It's useful under some circumstances when you hope to operate
        /// a lot of changes without interferes of auto updating functionality.
        /// In that case you could temporarily close the auto-updating by set
        /// the StartAutoUpdating property to false, and turn it on when you
        /// are done.
        /// </summary>

        public bool StartAutoUpdating
        {
            get { return _startAutoUpdating; }
            set { _startAutoUpdating = value; }
        }
        /// <summary>
        /// UpdateIndex is used to track the sequence of operations,
        /// which together represent an overall change process.
        /// </summary>
        [DataMember]
        public Int32 UpdateIndex
        {
            get { return _updateIndex; }
            set { _updateIndex = value; }
        }

        /// <summary>
        /// Lists the key first, then only the editable fields whose Modified flag is set, each
        /// followed by CRLF, and Trim drops the final line break. For ID "e1" with only Title
        /// changed to "Review", the result is "ID = e1", a line break, then "Modified [Title] =
        /// Review". Description appears here when flagged, although ToString leaves it out.
        /// </summary>
        public string SignatureString
        {
            get
            {
                string ret = "";
                ret += "ID = " + ID + "\r\n";
                if (this.IsEventDurationModified) ret += "Modified [EventDuration] = " + EventDuration + "\r\n";
                if (this.IsStartDateModified) ret += "Modified [StartDate] = " + StartDate + "\r\n";
                if (this.IsTitleModified) ret += "Modified [Title] = " + Title + "\r\n";
                if (this.IsDescriptionModified) ret += "Modified [Description] = " + Description + "\r\n";
                if (this.IsEventStatusModified) ret += "Modified [EventStatus] = " + EventStatus + "\r\n";
                if (this.IsSubTitleModified) ret += "Modified [SubTitle] = " + SubTitle + "\r\n";
                return ret.Trim();
            }
        }
        
        private string _distinctString = null;
        /// <summary>
        /// This string used to distinguish items with the same name
        /// in different levels, such as:
        /// AppName / GroupName / UserName / TableName ...
        /// </summary>
        [DataMember]
        public string DistinctString
        {
            // Computed on first read and cached from then on. Later edits to Title, StartDate,
            // EventDuration or the event type do not refresh it unless the setter puts null back.
            get {
                if (_distinctString == null) 
                    _distinctString = GetDistinctString(true);
                return _distinctString;
            }
            set { _distinctString = value; }
        }

        private string GetDistinctString(bool ShowPathInfo)
        {
            // Calling the explicit loader first lets DelLoadEventTypeRef fill the reference. The
            // getter may then still try AutoLoadEventTypeRef, and with no event type the brackets
            // stay empty. Example: event type text "Work", Title "  Sync " and duration 01:30:00
            // give "[Work] Sync start at ", then StartDate, then " for 01:30:00". Title must be
            // non-null here.
            LoadEventTypeRef();
            return string.Format("[{0}] {1} start at {2} for {3}", EventTypeRef != null ? EventTypeRef.DistinctString : "", Title.Trim(), StartDate, EventDuration);
        }

        /// <summary>
        /// Starts as true, so a new instance counts as changed until UpdateChanges, a ShallowCopy
        /// without preserveState, or a direct assignment says otherwise.
        /// </summary>
        private bool _isEntityChanged = true;
        /// <summary>
        /// Is meant to judge whether operations of this entity in a multi-operation
        /// prodess like operation list needed to be recorded. Some properties update
        /// event may not need to be counted as entity changes, whether it is
        /// intentional or unintentional.
        /// </summary>
        [DataMember]
        public bool IsEntityChanged
        {
            get { return _isEntityChanged; }
            set { _isEntityChanged = value; }
        }

        private bool _isDeleted = false;
        /// <summary>
        /// This property is valid when IsPersited is false.
        /// When a newly inserted entity is deleted, we may not
        /// really delete it in the database immediately, instead
        /// we set the IsDeleted property to true. This way we simplify
        /// the beck-end logic.
        /// </summary>
        [DataMember]
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        #endregion

        #region [====== Data backing fields ======]
        
        private string _ID = null;
        private System.DateTime _CreateDate;
        private TimeSpan _EventDuration;
        private bool _isEventDurationModified = false;
        private DateTime _StartDate;
        private bool _isStartDateModified = false;
        private string _Title = null;
        private bool _isTitleModified = false;
        private string _Description = null;
        private bool _isDescriptionModified = false;
        /// <summary>
        /// Description is handled as a lazily loaded column. ShallowCopy copies it only in allData
        /// mode, and NormalizeValues raises this flag once Description has been edited.
        /// </summary>
        private bool _isDescriptionLoaded = false;
        private string _EventStatus = null;
        private bool _isEventStatusModified = false;
        private string _SubTitle = null;
        private bool _isSubTitleModified = false;
        private string _ApplicationID = null;
        private string _CreatedUserID = null;
        /// <summary>
        /// Nullable, so a missing event type is null rather than 0, and EventTypeRef returns null
        /// in that case.
        /// </summary>
        private System.Nullable<int> _EventTypeID;
        private string _GroupID = null;
        private string _UserID = null;
        
        #endregion

        /// <summary>
        /// Leaves StartAutoUpdating false and IsEntityChanged true, so field assignments made right
        /// after construction are not flagged.
        /// </summary>
        public EventCalendar()
        {

        }

        #region [====== Data Serialization for .NET Remoting ======]

        public EventCalendar(SerializationInfo info, StreamingContext context)
        {
            // Reads the JSON bytes stored under "data" by GetObjectData and deserializes them into
            // a temporary instance.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(EventCalendar));
            MemoryStream ms = new MemoryStream();
            Byte[] buf = (Byte[])info.GetValue("data", typeof(Byte[]));
            ms.Write(buf, 0, buf.Length);
            ms.Position = 0;
            EventCalendar data = serializer.ReadObject(ms) as EventCalendar;
            // IsPersisted is cleared first so that MergeChanges takes its full-copy branch,
            // bringing across every field, key, flag and the sender's IsPersisted. Auto-updating
            // is off so the setters used in that copy raise no flags of their own.
            IsPersisted = false;
            StartAutoUpdating = false;
            EventCalendar.MergeChanges(data, this); // copy all private fields members
            StartAutoUpdating = true;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(EventCalendar));
            MemoryStream ms = new MemoryStream();
            // Serializes a copy made with allData and preserveState both false. The payload
            // therefore omits Description and carries every Modified flag and IsEntityChanged as
            // false, so a receiver rebuilt by the matching constructor starts with no pending
            // edits.
            serializer.WriteObject(ms, this.ShallowCopy(false,false));
            info.AddValue("data", ms.ToArray(), typeof(Byte[]));
        }
        #endregion
        
        /// <summary>
        /// Does the EventCalendar has a primary key.
        /// </summary>
        
        [Key]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string ID
        {
            get { return _ID; }
            set
            {
                // The key is assigned only when it differs and has no Modified flag, so
                // MergeChanges on a persisted target and UpdateChanges never transfer it.
                if (_ID != value)
                {
                    _ID = value;
                }
            }
        }

        /// <summary>
        /// Does the EventCalendar has a create time.
        /// </summary>
        [Required()]
        [DataMember(IsRequired = true)]
        
        [Editable(false)]
        public System.DateTime CreateDate
        {
            get { return _CreateDate; }
            set
            {
                if (_CreateDate != value)
                {   
                    _CreateDate = value;
                }
            }
        }
        /// <summary>
        /// Does EventCalendar namely assigned時間.
        /// </summary>
        [Required()]
        [DataMember(IsRequired = true)]
        
        [Editable(true)]
        public TimeSpan EventDuration
        {
            get { return _EventDuration; }
            set
            {
                // Every editable setter follows this pattern. The assignment is skipped when the
                // value is equal, so assigning the same value again never marks the field, and the
                // flag is raised only while StartAutoUpdating is true. Nothing here clears the
                // flag; it stays set until it is assigned directly.
                if (_EventDuration != value)
                {
                    _EventDuration = value;
                    
                     if (StartAutoUpdating) IsEventDurationModified = true;
                }
            }
        }
        /// <summary>
        /// The flag is a data member, so it is serialized alongside the value it describes.
        /// </summary>
        [DataMember]
        public bool IsEventDurationModified
        {
            get { return _isEventDurationModified; }
            set { _isEventDurationModified = value; }
        }
        /// <summary>
        /// Does EventCalendar namely assigned開始時間.
        /// </summary>
        [Required()]
        [DataMember(IsRequired = true)]
        
        [Editable(true)]
        public DateTime StartDate
        {
            get { return _StartDate; }
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    
                     if (StartAutoUpdating) IsStartDateModified = true;
                }
            }
        }
        [DataMember]
        public bool IsStartDateModified
        {
            get { return _isStartDateModified; }
            set { _isStartDateModified = value; }
        }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        
        [StringLength(50)]
        [Required()]
        [DataMember(IsRequired = true)]
        
        [Editable(true)]
        public string Title
        {
            get { return _Title; }
            set
            {
                // Strings are compared by value with ==, so a case-only change from "a" to "A"
                // counts as an edit, while null to null does not.
                if (_Title != value)
                {
                    _Title = value;
                    
                     if (StartAutoUpdating) IsTitleModified = true;
                }
            }
        }
        [DataMember]
        public bool IsTitleModified
        {
            get { return _isTitleModified; }
            set { _isTitleModified = value; }
        }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        
        [StringLength(2000)]
        [DataMember(IsRequired = false)]
        
        [Editable(true)]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    
                     if (StartAutoUpdating) IsDescriptionModified = true;
                }
            }
        }
        [DataMember]
        public bool IsDescriptionModified
        {
            get { return _isDescriptionModified; }
            set { _isDescriptionModified = value; }
        }

        [DataMember]
        public bool IsDescriptionLoaded
        {
            get { return _isDescriptionLoaded; }
            set { _isDescriptionLoaded = value; }
        }
        /// <summary>
        /// Gets or sets the event status.
        /// </summary>
        
        [StringLength(50)]
        [DataMember(IsRequired = false)]
        
        [Editable(true)]
        public string EventStatus
        {
            get { return _EventStatus; }
            set
            {
                if (_EventStatus != value)
                {
                    _EventStatus = value;
                    
                     if (StartAutoUpdating) IsEventStatusModified = true;
                }
            }
        }
        [DataMember]
        public bool IsEventStatusModified
        {
            get { return _isEventStatusModified; }
            set { _isEventStatusModified = value; }
        }
        /// <summary>
        /// Gets or sets the sub title.
        /// </summary>
        
        [StringLength(200)]
        [DataMember(IsRequired = false)]
        
        [Editable(true)]
        public string SubTitle
        {
            get { return _SubTitle; }
            set
            {
                if (_SubTitle != value)
                {
                    _SubTitle = value;
                    
                     if (StartAutoUpdating) IsSubTitleModified = true;
                }
            }
        }
        [DataMember]
        public bool IsSubTitleModified
        {
            get { return _isSubTitleModified; }
            set { _isSubTitleModified = value; }
        }
        /// <summary>
        /// Does the EventCalendar has a ForeignKeyConstraint to Application_
        /// </summary>
        
        [DataMember(IsRequired = false)]
        [Editable(false)]
        public string ApplicationID
        {
            get { return _ApplicationID; }
            set
            {
                // Foreign key setters, like ID and CreateDate, raise no Modified flag and are
                // copied only by the full-copy branch of MergeChanges and by ShallowCopy.
                if (_ApplicationID != value)
                {
                  
                    _ApplicationID = value;
                }
            }
        }
        /// <summary>
        /// Does the EventCalendar has a ForeignKeyConstraint to User
        /// </summary>
        
        [DataMember(IsRequired = false)]
        [Editable(false)]
        public string CreatedUserID
        {
            get { return _CreatedUserID; }
            set
            {
                if (_CreatedUserID != value)
                {
                  
                    _CreatedUserID = value;
                }
            }
        }
        /// <summary>
        /// Does the EventCalendar has a ForeignKeyConstraint to EventType
        /// </summary>
        
        [DataMember(IsRequired = false)]
        [Editable(false)]
        public System.Nullable<int> EventTypeID
        {
            get { return _EventTypeID; }
            set
            {
                if (_EventTypeID != value)
                {
                  
                    _EventTypeID = value;
                }
            }
        }
        /// <summary>
        /// Does the EventCalendar has a ForeignKeyConstraint to UserGroup
        /// </summary>
        
        [DataMember(IsRequired = false)]
        [Editable(false)]
        public string GroupID
        {
            get { return _GroupID; }
            set
            {
                if (_GroupID != value)
                {
                  
                    _GroupID = value;
                }
            }
        }
        /// <summary>
        /// Does the EventCalendar has a ForeignKeyConstraint to User
        /// </summary>
        
        [DataMember(IsRequired = false)]
        [Editable(false)]
        public string UserID
        {
            get { return _UserID; }
            set
            {
                if (_UserID != value)
                {
                  
                    _UserID = value;
                }
            }
        }

        #region [====== Referential Properties ======]

        #region Referential properties for foreign keys


        [DataMember()]
        public Application_ Application_Ref
        {
            get
            {
                // Returns null whenever ApplicationID is null, even if an object was stored
                // through the setter. Otherwise, when nothing is cached, the getter calls
                // AutoLoadApplication_Ref if one is supplied and caches the result. A null result
                // is tried again on the next read.
                if (ApplicationID == null) // return null relation
                    return null;
                if (_Application_Ref == null && AutoLoadApplication_Ref != null)
                    _Application_Ref = AutoLoadApplication_Ref();
                return _Application_Ref;
            }
            // Stores the object as given, without checking it against ApplicationID and without
            // changing ApplicationID.
            set { _Application_Ref = value; }
        } //!prp
        private Application_ _Application_Ref = null;
        /// <summary>
        /// There are two separate hooks. DelLoadApplication_Ref is used only by
        /// LoadApplication_Ref, and AutoLoadApplication_Ref only by the getter; when either is
        /// null, that path loads nothing.
        /// </summary>
        public Func<Application_> DelLoadApplication_Ref = null; //!ldg
        public Func<Application_> AutoLoadApplication_Ref = null; //!ldg

        public void LoadApplication_Ref()
        {
            // Does nothing when the key is null, a reference is already cached or no explicit
            // loader is set, so repeated calls load at most once.
            if (ApplicationID != null && _Application_Ref == null)
            {
                if (DelLoadApplication_Ref != null)
                    _Application_Ref = DelLoadApplication_Ref();
            }
        } //!ldm
        
        [DataMember()]
        public EventType EventTypeRef
        {
            get
            {
                // Follows the same lazy pattern keyed on EventTypeID. GetDistinctString reads this
                // getter after calling LoadEventTypeRef.
                if (EventTypeID == null) // return null relation
                    return null;
                if (_EventTypeRef == null && AutoLoadEventTypeRef != null)
                    _EventTypeRef = AutoLoadEventTypeRef();
                return _EventTypeRef;
            }
            set { _EventTypeRef = value; }
        } //!prp
        private EventType _EventTypeRef = null;
        public Func<EventType> DelLoadEventTypeRef = null; //!ldg
        public Func<EventType> AutoLoadEventTypeRef = null; //!ldg

        public void LoadEventTypeRef()
        {
            if (EventTypeID != null && _EventTypeRef == null)
            {
                if (DelLoadEventTypeRef != null)
                    _EventTypeRef = DelLoadEventTypeRef();
            }
        } //!ldm
        
        [DataMember()]
        public UserGroup UserGroupRef
        {
            get
            {
                // Follows the same pattern keyed on GroupID.
                if (GroupID == null) // return null relation
                    return null;
                if (_UserGroupRef == null && AutoLoadUserGroupRef != null)
                    _UserGroupRef = AutoLoadUserGroupRef();
                return _UserGroupRef;
            }
            set { _UserGroupRef = value; }
        } //!prp
        private UserGroup _UserGroupRef = null;
        public Func<UserGroup> DelLoadUserGroupRef = null; //!ldg
        public Func<UserGroup> AutoLoadUserGroupRef = null; //!ldg

        public void LoadUserGroupRef()
        {
            if (GroupID != null && _UserGroupRef == null)
            {
                if (DelLoadUserGroupRef != null)
                    _UserGroupRef = DelLoadUserGroupRef();
            }
        } //!ldm
        
        [DataMember()]
        public User User_UserID
        {
            get
            {
                // User_UserID and User_CreatedUserID both return User objects, but through
                // separate keys, delegates and caches, so loading one never fills the other.
                if (UserID == null) // return null relation
                    return null;
                if (_User_UserID == null && AutoLoadUser_UserID != null)
                    _User_UserID = AutoLoadUser_UserID();
                return _User_UserID;
            }
            set { _User_UserID = value; }
        } //!prp
        private User _User_UserID = null;
        public Func<User> DelLoadUser_UserID = null; //!ldg
        public Func<User> AutoLoadUser_UserID = null; //!ldg

        public void LoadUser_UserID()
        {
            if (UserID != null && _User_UserID == null)
            {
                if (DelLoadUser_UserID != null)
                    _User_UserID = DelLoadUser_UserID();
            }
        } //!ldm
        
        [DataMember()]
        public User User_CreatedUserID
        {
            get
            {
                // Keyed on CreatedUserID rather than UserID.
                if (CreatedUserID == null) // return null relation
                    return null;
                if (_User_CreatedUserID == null && AutoLoadUser_CreatedUserID != null)
                    _User_CreatedUserID = AutoLoadUser_CreatedUserID();
                return _User_CreatedUserID;
            }
            set { _User_CreatedUserID = value; }
        } //!prp
        private User _User_CreatedUserID = null;
        public Func<User> DelLoadUser_CreatedUserID = null; //!ldg
        public Func<User> AutoLoadUser_CreatedUserID = null; //!ldg

        public void LoadUser_CreatedUserID()
        {
            if (CreatedUserID != null && _User_CreatedUserID == null)
            {
                if (DelLoadUser_CreatedUserID != null)
                    _User_CreatedUserID = DelLoadUser_CreatedUserID();
            }
        } //!ldm
        #endregion

        #region Referential properties for one-to-many relations


        private EventCalendarShareCircleSet _EventCalendarShareCircles = null;
        [DataMember()]
        public EventCalendarShareCircleSet EventCalendarShareCircles
        {
            get
            {
                // Created empty on first read, so the getter never returns null. Assigning null
                // makes the next read create a fresh empty set.
                if (_EventCalendarShareCircles == null)
                    _EventCalendarShareCircles = new EventCalendarShareCircleSet();
                return _EventCalendarShareCircles;
            }
            set { _EventCalendarShareCircles = value; }
        } //!orp
        IEnumerable<EventCalendarShareCircle> _eventCalendarShareCircleEnum;
        /// <summary>
        /// Plain storage with no logic in this class. Only the Changed array carries DataMember, so
        /// the enumerable is not serialized.
        /// </summary>
        public IEnumerable<EventCalendarShareCircle> EventCalendarShareCircleEnum { get => _eventCalendarShareCircleEnum; set => _eventCalendarShareCircleEnum = value; } //!orpp
        EventCalendarShareCircle[] _changedEventCalendarShareCircles;
        [DataMember]
        public EventCalendarShareCircle[] ChangedEventCalendarShareCircles { get => _changedEventCalendarShareCircles; set => _changedEventCalendarShareCircles = value; } //!orpch
        

        private NotificationTaskScheduleSet _NotificationTaskSchedules = null;
        [DataMember()]
        public NotificationTaskScheduleSet NotificationTaskSchedules
        {
            get
            {
                if (_NotificationTaskSchedules == null)
                    _NotificationTaskSchedules = new NotificationTaskScheduleSet();
                return _NotificationTaskSchedules;
            }
            set { _NotificationTaskSchedules = value; }
        } //!orp
        IEnumerable<NotificationTaskSchedule> _notificationTaskScheduleEnum;
        public IEnumerable<NotificationTaskSchedule> NotificationTaskScheduleEnum { get => _notificationTaskScheduleEnum; set => _notificationTaskScheduleEnum = value; } //!orpp
        NotificationTaskSchedule[] _changedNotificationTaskSchedules;
        [DataMember]
        public NotificationTaskSchedule[] ChangedNotificationTaskSchedules { get => _changedNotificationTaskSchedules; set => _changedNotificationTaskSchedules = value; } //!orpch
        
        #endregion

        #endregion

        #region [====== Operational Methods ======]

        /// <summary>
        /// This routine is used to judge which entity in a set window
        /// could have destructive updating conflicts.
        /// </summary>
        public bool IsEntityIdentical(EventCalendar other)
        {
            // Identity rests only on the ID strings compared by value. Two entities whose IDs are
            // both null count as identical, while a null argument yields false.
            if (other == null) return false;
            
            if (ID != other.ID) return false; //key field
            return true;
        }

        /// <summary>
        /// This routine is used to consolidate multiple entity operations,
        /// if the two are identical logically from the database perspective.
        /// </summary>
        public bool IsEntityTheSame(EventCalendar other)
        {
            if (other == null) return false;
            
            
            // Uses the same key-only test as IsEntityIdentical.
            return ID == other.ID; //key field
        }
        
        /// <summary>
        /// This static routine are used to copy all non-key data members.
        /// </summary>
        public static void MergeChanges(EventCalendar from, EventCalendar to)
        {
            // For a persisted target, a field is copied only when the source marks it modified and
            // the target does not, so edits already pending on the target win. Example: the source
            // has Title and StartDate modified and the target has Title modified, so only
            // StartDate is copied and flagged. Keys, foreign keys and CreateDate stay as they are.
            if (to.IsPersisted == true)
            {
                if (from.IsEventDurationModified && !to.IsEventDurationModified) 
                { 
                    to.EventDuration = from.EventDuration; 
                    to.IsEventDurationModified = true; 
                } // Non-Key
                if (from.IsStartDateModified && !to.IsStartDateModified) 
                { 
                    to.StartDate = from.StartDate; 
                    to.IsStartDateModified = true; 
                } // Non-Key
                if (from.IsTitleModified && !to.IsTitleModified) 
                { 
                    to.Title = from.Title; 
                    to.IsTitleModified = true; 
                } // Non-Key
                if (from.IsDescriptionModified && !to.IsDescriptionModified) 
                { 
                    to.Description = from.Description; 
                    to.IsDescriptionModified = true; 
                } // Non-Key
                if (from.IsEventStatusModified && !to.IsEventStatusModified) 
                { 
                    to.EventStatus = from.EventStatus; 
                    to.IsEventStatusModified = true; 
                } // Non-Key
                if (from.IsSubTitleModified && !to.IsSubTitleModified) 
                { 
                    to.SubTitle = from.SubTitle; 
                    to.IsSubTitleModified = true; 
                } // Non-Key
            }
            else
            { // not only non-key members need to be synchronized for new entity
                // A non-persisted target takes everything, including IsPersisted, keys,
                // CreateDate, Description and the raw flags. Each flag is assigned after its
                // value, so any flag the setter raised is replaced by the source's flag.
                // IsDescriptionLoaded, IsEntityChanged, IsDeleted, UpdateIndex, DistinctString and
                // loaded references are not copied.
                to.IsPersisted = from.IsPersisted;
                to.ID = from.ID; // Primary key
                to.CreateDate = from.CreateDate; // Non-Key
                to.EventDuration = from.EventDuration; 
                to.IsEventDurationModified = from.IsEventDurationModified; // Non-Key
                to.StartDate = from.StartDate; 
                to.IsStartDateModified = from.IsStartDateModified; // Non-Key
                to.Title = from.Title; 
                to.IsTitleModified = from.IsTitleModified; // Non-Key
                to.Description = from.Description; 
                to.IsDescriptionModified = from.IsDescriptionModified; // Non-Key
                to.EventStatus = from.EventStatus; 
                to.IsEventStatusModified = from.IsEventStatusModified; // Non-Key
                to.SubTitle = from.SubTitle; 
                to.IsSubTitleModified = from.IsSubTitleModified; // Non-Key
                to.ApplicationID = from.ApplicationID; // Foreign Key
                to.CreatedUserID = from.CreatedUserID; // Foreign Key
                to.EventTypeID = from.EventTypeID; // Foreign Key
                to.GroupID = from.GroupID; // Foreign Key
                to.UserID = from.UserID; // Foreign Key
            }
        }

        public void UpdateChanges(EventCalendar newdata)
        {
            // Takes each of the six editable fields that differs from newdata, marks it modified
            // and counts the differences; keys, foreign keys and CreateDate are not compared.
            // IsEntityChanged becomes true only if something differed, and is reset to false when
            // nothing did, even if it was true before. Example: only Title and EventStatus differ,
            // so counter reaches 2 and IsEntityChanged is true. newdata must be non-null.
            int counter = 0;
            if (EventDuration != newdata.EventDuration)
            {
                EventDuration = newdata.EventDuration;
                IsEventDurationModified = true;
                counter++;
            }
            if (StartDate != newdata.StartDate)
            {
                StartDate = newdata.StartDate;
                IsStartDateModified = true;
                counter++;
            }
            if (Title != newdata.Title)
            {
                Title = newdata.Title;
                IsTitleModified = true;
                counter++;
            }
            if (Description != newdata.Description)
            {
                Description = newdata.Description;
                IsDescriptionModified = true;
                counter++;
            }
            if (EventStatus != newdata.EventStatus)
            {
                EventStatus = newdata.EventStatus;
                IsEventStatusModified = true;
                counter++;
            }
            if (SubTitle != newdata.SubTitle)
            {
                SubTitle = newdata.SubTitle;
                IsSubTitleModified = true;
                counter++;
            }
            IsEntityChanged = (counter > 0);
        }

        /// <summary>
        /// This routine should be called before submitting changes of
        /// this entity to the calling client program.
        /// </summary>
        public void NormalizeValues()
        {
            // Auto-updating is off so that replacing a null Title with an empty string does not
            // mark Title modified.
            StartAutoUpdating = false;
            if (Title == null) Title = "";
            // IsEntityChanged is only raised here, never lowered. If any field flag is set it
            // becomes true; otherwise an existing true value remains.
            if (!IsEntityChanged) //check to keep consistency between IsEntityChanged property and IsMember_Modified property
            {
                IsEntityChanged = (IsEventDurationModified || IsStartDateModified || 
                                   IsTitleModified || IsDescriptionModified || 
                                   IsEventStatusModified || IsSubTitleModified);
            }
            // An edited Description is treated as present from then on.
            if (IsDescriptionModified && !IsDescriptionLoaded)
                IsDescriptionLoaded = true;
            // Auto-updating ends switched on, whatever its state was before the call.
            StartAutoUpdating = true;
        }

        /// <summary>
        /// Shallow copy basically means create an object with similar/same property values..
        /// The member relational properties won't be copied. 
        /// This is good for BeanBrowser creation.
        /// </summary>
        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            // The interface form never copies Description.
            return this.ShallowCopy(false, preserveState);
        }
        public EventCalendar ShallowCopy(bool allData = false, bool preserveState = false)
        {
            EventCalendar ret = new EventCalendar();
            // Auto-updating is off while the copy is filled, so the setters leave every Modified
            // flag false and only preserveState copies flags across.
            ret.StartAutoUpdating = false;
            ret.ID = ID;
            ret.CreateDate = CreateDate;
            //No matter whether in full mode or not, we copy all the Non-lazy load members.
            ret.EventDuration = EventDuration;
            if (preserveState) ret.IsEventDurationModified = IsEventDurationModified; else ret.IsEventDurationModified = false;
            ret.StartDate = StartDate;
            if (preserveState) ret.IsStartDateModified = IsStartDateModified; else ret.IsStartDateModified = false;
            ret.Title = Title;
            if (preserveState) ret.IsTitleModified = IsTitleModified; else ret.IsTitleModified = false;
            ret.EventStatus = EventStatus;
            if (preserveState) ret.IsEventStatusModified = IsEventStatusModified; else ret.IsEventStatusModified = false;
            ret.SubTitle = SubTitle;
            if (preserveState) ret.IsSubTitleModified = IsSubTitleModified; else ret.IsSubTitleModified = false;
            ret.ApplicationID = ApplicationID;
            ret.CreatedUserID = CreatedUserID;
            ret.EventTypeID = EventTypeID;
            ret.GroupID = GroupID;
            ret.UserID = UserID;
            //We'll copy all the non-relational lazy-load members when allData parameter is true.
            if (allData)
            {
                ret.Description = Description;
                if (preserveState) ret.IsDescriptionModified = IsDescriptionModified; else ret.IsDescriptionModified = false;
            }
            // DistinctString is rebuilt from the source rather than copied. This may run the
            // source's event type loader and needs a non-null Title.
            ret.DistinctString = GetDistinctString(true);
            // IsPersisted is kept, and IsEntityChanged is kept only with preserveState.
            // References, child sets, UpdateIndex and IsDeleted are not copied.
            ret.IsPersisted = this.IsPersisted;
            if (preserveState) ret.IsEntityChanged = this.IsEntityChanged; else ret.IsEntityChanged = false;
            ret.StartAutoUpdating = true;
            return ret;
        }

        //ToString method is overriden for easy-debugging-purpose
        public override string ToString()
        {
            // Writes the key, CreateDate and each non-lazy field with a modified or unchanged
            // marker; Description is omitted. Optional strings print as 'null' when missing, while
            // a null ID or Title prints as empty quotes.
            StringBuilder ret = new StringBuilder();
            ret.Append("\r\n----===== [[EventCalendar]] =====----\r\n");
            ret.Append("  ID = '" + ID + "'");
            ret.Append(" (natural id)");
            ret.Append("\r\n  CreateDate = " + CreateDate);
            ret.Append("\r\n  EventDuration = " + this.EventDuration);
            if (this.IsEventDurationModified) ret.Append(" (modified)"); else ret.Append(" (unchanged)");
            ret.Append("\r\n  StartDate = " + this.StartDate);
            if (this.IsStartDateModified) ret.Append(" (modified)"); else ret.Append(" (unchanged)");
            ret.Append("\r\n  Title = '" + this.Title + "'");
            if (this.IsTitleModified) ret.Append(" (modified)"); else ret.Append(" (unchanged)");
            ret.Append("\r\n  EventStatus = '" + (this.EventStatus != null ? this.EventStatus : "null") + "'");
            if (this.IsEventStatusModified) ret.Append(" (modified)"); else ret.Append(" (unchanged)");
            ret.Append("\r\n  SubTitle = '" + (this.SubTitle != null ? this.SubTitle : "null") + "'");
            if (this.IsSubTitleModified) ret.Append(" (modified)"); else ret.Append(" (unchanged)");
            ret.Append("\r\n  ApplicationID = '" + (this.ApplicationID != null ? this.ApplicationID : "null") + "'");
            ret.Append("\r\n  CreatedUserID = '" + (this.CreatedUserID != null ? this.CreatedUserID : "null") + "'");
            ret.Append("\r\n  EventTypeID = " + (this.EventTypeID != null ? this.EventTypeID.ToString() : "null"));
            ret.Append("\r\n  GroupID = '" + (this.GroupID != null ? this.GroupID : "null") + "'");
            ret.Append("\r\n  UserID = '" + (this.UserID != null ? this.UserID : "null") + "'");
            ret.Append("\r\n");

            return ret.ToString();
        }
        
        #endregion
    }
}
