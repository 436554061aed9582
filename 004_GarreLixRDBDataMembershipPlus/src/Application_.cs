/*
 * Holds one application row as a serializable entity that tracks changes to its single editable
 * field, DisplayName. StartAutoUpdating controls the tracking. It starts false, so values set
 * while building or receiving an object are not flagged. NormalizeValues and ShallowCopy switch it
 * on at their end, so later DisplayName edits set IsDisplayNameModified. SignatureString,
 * IsEntityChanged and MergeChanges all read that flag, so the working order is populate,
 * normalize, edit, then merge or save. Child sets hang off the entity and are created empty on
 * first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
      /// <summary>
      /// An application that users, roles, groups and messages belong to. Name is unique; only
      /// DisplayName is tracked for change.
      /// </summary>
      [Serializable]
      [DataContract(IsReference = false)]
      public class Application_ : IDbEntity
      {
            /// <summary>
            /// The cache key is the ID unchanged, so it is null until an ID is assigned.
            /// </summary>
            public string CacheKey { get { return ID; } }

            /// <summary>
            /// MergeChanges branches on the target's value of this flag, and ShallowCopy carries it
            /// over unchanged.
            /// </summary>
            private bool _isPersisted = false;
            [DataMember]
            public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

            /// <summary>
            /// This is not a data member, so it is not part of the serialized form. While it is
            /// false, the DisplayName setter stores the value without raising
            /// IsDisplayNameModified.
            /// </summary>
            private bool _startAutoUpdating = false;
            public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

            /// <summary>
            /// Starts at -1, and no method here changes it; ShallowCopy does not carry it, so a
            /// copy is back at -1.
            /// </summary>
            private int _updateIndex = -1;
            [DataMember]
            public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }

            /// <summary>
            /// The key, then only the fields whose Modified flag is set, one per line.
            /// </summary>
            public string SignatureString
            {
                  // Example: ID "a1" with DisplayName changed to "Portal" under auto-updating
                  // gives "ID = a1", a CRLF, then "Modified [DisplayName] = Portal". The final
                  // Trim drops the trailing CRLF, and an unmodified entity yields just "ID = a1".
                  get
                  {
                        string signature = "";
                        signature += "ID = " + ID + "\r\n";
                        if (IsDisplayNameModified) signature += "Modified [DisplayName] = " + DisplayName + "\r\n";
                        return signature.Trim();
                  }
            }

            private string _distinctString = null;
            [DataMember]
            public string DistinctString
            {
                  // The value is computed once from Name and then kept, so a later change to Name
                  // does not alter it unless the setter is used or the field is reset to null.
                  get
                  {
                        if (_distinctString == null)
                              _distinctString = GetDistinctString(true);
                        return _distinctString;
                  }
                  set { _distinctString = value; }
            }

            private string GetDistinctString(bool ShowPathInfo)
            {
                  // The result is the trimmed Name, or an empty string when Name is null.
                  return string.Format("{0}", Name == null ? "" : Name.Trim());
            }

            /// <summary>
            /// Starts true, so a newly built entity counts as changed. ShallowCopy without
            /// preserveState clears it, and NormalizeValues can only raise it.
            /// </summary>
            private bool _isEntityChanged = true;
            [DataMember]
            public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

            /// <summary>
            /// Only stored and serialized here; ShallowCopy and MergeChanges do not copy it.
            /// </summary>
            private bool _isDeleted = false;
            [DataMember]
            public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

            public Application_() : base() { }

            #region Entity Property: ID (string)
            private string _ID = null;
            /// <summary>
            /// <para xml:lang="en">Id</para>
            /// </summary>
            [System.ComponentModel.DataAnnotations.Key, Editable(false)]
            [DataMember(IsRequired = true)]
            public string ID
            {
                  get { return _ID; }
                  set
                  {
                        // ID has no Modified flag, so changing it never shows up in
                        // SignatureString or IsEntityChanged.
                        if (_ID != value)
                        {
                              _ID = value;
                        }
                  }
            }
            #endregion Entity Property: ID

            #region Entity Property: Name (string)
            private string _Name = null;
            /// <summary>
            /// <para xml:lang="en">Unique name of the application</para>
            /// </summary>
            [Required, Editable(false), StringLength(256)]
            [DataMember(IsRequired = true)]
            public string Name
            {
                  get { return _Name; }
                  set
                  {
                        // Name has no Modified flag either. It feeds DistinctString and is set
                        // wholesale by MergeChanges on an unpersisted target, by NormalizeValues
                        // and by ShallowCopy.
                        if (_Name != value)
                        {
                              _Name = value;
                        }
                  }
            }
            #endregion Entity Property: Name

            #region Entity Property: DisplayName (string)
            private string _DisplayName = null;
            /// <summary>
            /// <para xml:lang="en">Name shown to users</para>
            /// </summary>
            [Editable(true), StringLength(256)]
            [DataMember(IsRequired = false)]
            public string DisplayName
            {
                  get { return _DisplayName; }
                  set
                  {
                        // The flag is raised only for a real change while auto-updating is on.
                        // Setting "Portal" over "Portal" flags nothing, and neither does any
                        // assignment made before StartAutoUpdating becomes true. The setter never
                        // clears the flag.
                        if (_DisplayName != value)
                        {
                              _DisplayName = value;
                              if (StartAutoUpdating) IsDisplayNameModified = true;
                        }
                  }
            }

            private bool _isDisplayNameModified = false;
            [DataMember]
            public bool IsDisplayNameModified { get { return _isDisplayNameModified; } set { _isDisplayNameModified = value; } }
            #endregion Entity Property: DisplayName

            #region Entity Collection: Announcements
            /// <summary>
            /// Every child set below has the same shape: the getter creates an empty set on first
            /// read, so it never returns null. The setter accepts null, and the next read then
            /// creates a fresh empty set.
            /// </summary>
            private AnnouncementSet _Announcements = null;
            [DataMember]
            public AnnouncementSet Announcements
            {
                  get
                  {
                        if (_Announcements == null)
                              _Announcements = new AnnouncementSet();
                        return _Announcements;
                  }
                  set { _Announcements = value; }
            }

            /// <summary>
            /// A plain enumerable slot with no lazy creation and no DataMember, so it is null until
            /// assigned and is not serialized.
            /// </summary>
            public IEnumerable<Announcement> AnnouncementEnum { get; set; }

            /// <summary>
            /// Serialized, unlike the enumerable, but also null until assigned; no method here
            /// fills or reads it.
            /// </summary>
            [DataMember]
            public Announcement[] ChangedAnnouncements { get; set; }
            #endregion

            #region Entity Collection: Communications
            private CommunicationSet _Communications = null;
            [DataMember]
            public CommunicationSet Communications
            {
                  get
                  {
                        if (_Communications == null)
                              _Communications = new CommunicationSet();
                        return _Communications;
                  }
                  set { _Communications = value; }
            }

            public IEnumerable<Communication> CommunicationEnum { get; set; }

            [DataMember]
            public Communication[] ChangedCommunications { get; set; }
            #endregion

            #region Entity Collection: EventCalendars
            private EventCalendarSet _EventCalendars = null;
            [DataMember]
            public EventCalendarSet EventCalendars
            {
                  get
                  {
                        if (_EventCalendars == null)
                              _EventCalendars = new EventCalendarSet();
                        return _EventCalendars;
                  }
                  set { _EventCalendars = value; }
            }

            public IEnumerable<EventCalendar> EventCalendarEnum { get; set; }

            [DataMember]
            public EventCalendar[] ChangedEventCalendars { get; set; }
            #endregion

            #region Entity Collection: MemberNotifications
            private MemberNotificationSet _MemberNotifications = null;
            [DataMember]
            public MemberNotificationSet MemberNotifications
            {
                  get
                  {
                        if (_MemberNotifications == null)
                              _MemberNotifications = new MemberNotificationSet();
                        return _MemberNotifications;
                  }
                  set { _MemberNotifications = value; }
            }

            public IEnumerable<MemberNotification> MemberNotificationEnum { get; set; }

            [DataMember]
            public MemberNotification[] ChangedMemberNotifications { get; set; }
            #endregion

            #region Entity Collection: Roles
            private RoleSet _Roles = null;
            [DataMember]
            public RoleSet Roles
            {
                  get
                  {
                        if (_Roles == null)
                              _Roles = new RoleSet();
                        return _Roles;
                  }
                  set { _Roles = value; }
            }

            public IEnumerable<Role> RoleEnum { get; set; }

            [DataMember]
            public Role[] ChangedRoles { get; set; }
            #endregion

            #region Entity Collection: ShortMessages
            private ShortMessageSet _ShortMessages = null;
            [DataMember]
            public ShortMessageSet ShortMessages
            {
                  get
                  {
                        if (_ShortMessages == null)
                              _ShortMessages = new ShortMessageSet();
                        return _ShortMessages;
                  }
                  set { _ShortMessages = value; }
            }

            public IEnumerable<ShortMessage> ShortMessageEnum { get; set; }

            [DataMember]
            public ShortMessage[] ChangedShortMessages { get; set; }
            #endregion

            #region Entity Collection: SignalRHostStates
            private SignalRHostStateSet _SignalRHostStates = null;
            [DataMember]
            public SignalRHostStateSet SignalRHostStates
            {
                  get
                  {
                        if (_SignalRHostStates == null)
                              _SignalRHostStates = new SignalRHostStateSet();
                        return _SignalRHostStates;
                  }
                  set { _SignalRHostStates = value; }
            }

            public IEnumerable<SignalRHostState> SignalRHostStateEnum { get; set; }

            [DataMember]
            public SignalRHostState[] ChangedSignalRHostStates { get; set; }
            #endregion

            #region Entity Collection: SignalRMessages
            private SignalRMessageSet _SignalRMessages = null;
            [DataMember]
            public SignalRMessageSet SignalRMessages
            {
                  get
                  {
                        if (_SignalRMessages == null)
                              _SignalRMessages = new SignalRMessageSet();
                        return _SignalRMessages;
                  }
                  set { _SignalRMessages = value; }
            }

            public IEnumerable<SignalRMessage> SignalRMessageEnum { get; set; }

            [DataMember]
            public SignalRMessage[] ChangedSignalRMessages { get; set; }
            #endregion

            #region Entity Collection: UserAppMembers
            private UserAppMemberSet _UserAppMembers = null;
            [DataMember]
            public UserAppMemberSet UserAppMembers
            {
                  get
                  {
                        if (_UserAppMembers == null)
                              _UserAppMembers = new UserAppMemberSet();
                        return _UserAppMembers;
                  }
                  set { _UserAppMembers = value; }
            }

            public IEnumerable<UserAppMember> UserAppMemberEnum { get; set; }

            [DataMember]
            public UserAppMember[] ChangedUserAppMembers { get; set; }
            #endregion

            #region Entity Collection: UserDetails
            private UserDetailSet _UserDetails = null;
            [DataMember]
            public UserDetailSet UserDetails
            {
                  get
                  {
                        if (_UserDetails == null)
                              _UserDetails = new UserDetailSet();
                        return _UserDetails;
                  }
                  set { _UserDetails = value; }
            }

            public IEnumerable<UserDetail> UserDetailEnum { get; set; }

            [DataMember]
            public UserDetail[] ChangedUserDetails { get; set; }
            #endregion

            #region Entity Collection: UserGroups
            private UserGroupSet _UserGroups = null;
            [DataMember]
            public UserGroupSet UserGroups
            {
                  get
                  {
                        if (_UserGroups == null)
                              _UserGroups = new UserGroupSet();
                        return _UserGroups;
                  }
                  set { _UserGroups = value; }
            }

            public IEnumerable<UserGroup> UserGroupEnum { get; set; }

            [DataMember]
            public UserGroup[] ChangedUserGroups { get; set; }
            #endregion

            #region Entity Collection: UserProfiles
            private UserProfileSet _UserProfiles = null;
            [DataMember]
            public UserProfileSet UserProfiles
            {
                  get
                  {
                        if (_UserProfiles == null)
                              _UserProfiles = new UserProfileSet();
                        return _UserProfiles;
                  }
                  set { _UserProfiles = value; }
            }

            public IEnumerable<UserProfile> UserProfileEnum { get; set; }

            [DataMember]
            public UserProfile[] ChangedUserProfiles { get; set; }
            #endregion

            /// <summary>
            /// Identity is decided by ID alone. Two objects with ID "a1" match even if their names
            /// differ, and two objects whose IDs are both null also match, since null == null is
            /// true for strings.
            /// </summary>
            public bool IsEntityTheSame(Application_ other)
            {
                  if (other == null) return false;
                  return ID == other.ID;
            }

            /// <summary>
            /// If "to" is persisted, only the fields modified in "from" and not yet modified in "to"
            /// are copied. Otherwise every field and flag is copied over.
            /// </summary>
            public static void MergeChanges(Application_ from, Application_ to)
            {
                  // A persisted target keeps its own edits: DisplayName is taken from "from" only
                  // when "from" flagged it and "to" has not, so if both edited it the target's
                  // value wins. A null argument throws a NullReferenceException on first access.
                  if (to.IsPersisted == true)
                  {
                        if (from.IsDisplayNameModified == true && to.IsDisplayNameModified == false)
                        {
                              // The flag is set explicitly after the copy because the setter
                              // raises it only for a differing value and only when the target is
                              // auto-updating.
                              to.DisplayName = from.DisplayName;
                              to.IsDisplayNameModified = true;
                        }
                  }
                  else
                  {
                        // An unpersisted target becomes a copy of the source's key, values and
                        // flag. The value is assigned before its flag, so the flag ends equal to
                        // the source's even if the setter raised it. IsEntityChanged, IsDeleted
                        // and UpdateIndex keep their old values.
                        to.IsPersisted = from.IsPersisted;
                        to.ID = from.ID;
                        to.Name = from.Name;
                        to.DisplayName = from.DisplayName;
                        to.IsDisplayNameModified = from.IsDisplayNameModified;
                  }
            }

            public void NormalizeValues()
            {
                  // Auto-updating is off while defaults are filled in and back on at the end, so
                  // DisplayName edits made after normalizing are tracked.
                  StartAutoUpdating = false;
                  // A null Name becomes an empty string, so Name is non-null after normalizing.
                  if (Name == null) Name = "";
                  // IsEntityChanged is only ever raised here: false with DisplayName modified
                  // becomes true, while true stays true even when nothing is flagged.
                  if (IsEntityChanged == false)
                        IsEntityChanged = (IsDisplayNameModified);
                  StartAutoUpdating = true;
            }

            IDbEntity IDbEntity.ShallowCopy(bool preserveState)
            {
                  // Calls through the interface always pass allData false; for this type that
                  // changes nothing, as no field here is copied only with allData.
                  return ShallowCopy(false, preserveState);
            }

            public Application_ ShallowCopy(bool allData = false, bool preserveState = false)
            {
                  Application_ newObj = new Application_();
                  // Tracking is off during the copy so that assigning DisplayName to the fresh
                  // object does not raise its flag; the flag is then set from preserveState
                  // instead.
                  newObj.StartAutoUpdating = false;
                  newObj.ID = this.ID;
                  newObj.Name = this.Name;
                  newObj.DisplayName = this.DisplayName;
                  if (preserveState == true) newObj.IsDisplayNameModified = this.IsDisplayNameModified;
                  else newObj.IsDisplayNameModified = false;
                  // DistinctString is recomputed from this object's current Name rather than taken
                  // from its cached value, so it always matches the Name the copy holds.
                  newObj.DistinctString = GetDistinctString(true);
                  newObj.IsPersisted = this.IsPersisted;
                  // Without preserveState the copy looks unedited, with IsDisplayNameModified and
                  // IsEntityChanged both false. Child sets and the Enum and Changed slots are not
                  // copied, so the copy's sets start empty on first read.
                  if (preserveState == true) newObj.IsEntityChanged = this.IsEntityChanged;
                  else newObj.IsEntityChanged = false;
                  newObj.StartAutoUpdating = true;
                  return newObj;
            }

            public override string ToString()
            {
                  System.Text.StringBuilder sb = new System.Text.StringBuilder();
                  // Each value is quoted and null prints as the word null. Only DisplayName is
                  // followed by a modified or unchanged marker, and IsPersisted and the other
                  // flags are not shown.
                  sb.Append("\r\n----===== [[Application_]] =====----\r\n");
                  sb.Append("  ID = " + (ID == null ? "null" : "'" + ID.ToString() + "'"));
                  sb.Append("\r\n");
                  sb.Append("  Name = " + (Name == null ? "null" : "'" + Name.ToString() + "'"));
                  sb.Append("\r\n");
                  sb.Append("  DisplayName = " + (DisplayName == null ? "null" : "'" + DisplayName.ToString() + "'"));
                  if (IsDisplayNameModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n");
                  return sb.ToString();
            }
      }
}
