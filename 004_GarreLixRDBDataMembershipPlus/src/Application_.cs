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
            public string CacheKey { get { return ID; } }

            private bool _isPersisted = false;
            [DataMember]
            public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

            private bool _startAutoUpdating = false;
            public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

            private int _updateIndex = -1;
            [DataMember]
            public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }

            /// <summary>
            /// The key, then only the fields whose Modified flag is set, one per line.
            /// </summary>
            public string SignatureString
            {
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
                  return string.Format("{0}", Name == null ? "" : Name.Trim());
            }

            private bool _isEntityChanged = true;
            [DataMember]
            public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

            private bool _isDeleted = false;
            [DataMember]
            public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

            public bool IsOperationHandled = false;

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

            #region Entity Collection: ChangedAnnouncements
            public IEnumerable<Announcement> AnnouncementEnum { get; set; }

            [DataMember]
            public Announcement[] ChangedAnnouncements { get; set; }
            #endregion

            #region Entity Collection: ChangedCommunications
            public IEnumerable<Communication> CommunicationEnum { get; set; }

            [DataMember]
            public Communication[] ChangedCommunications { get; set; }
            #endregion

            #region Entity Collection: ChangedEventCalendars
            public IEnumerable<EventCalendar> EventCalendarEnum { get; set; }

            [DataMember]
            public EventCalendar[] ChangedEventCalendars { get; set; }
            #endregion

            #region Entity Collection: ChangedMemberNotifications
            public IEnumerable<MemberNotification> MemberNotificationEnum { get; set; }

            [DataMember]
            public MemberNotification[] ChangedMemberNotifications { get; set; }
            #endregion

            #region Entity Collection: ChangedRoles
            public IEnumerable<Role> RoleEnum { get; set; }

            [DataMember]
            public Role[] ChangedRoles { get; set; }
            #endregion

            #region Entity Collection: ChangedShortMessages
            public IEnumerable<ShortMessage> ShortMessageEnum { get; set; }

            [DataMember]
            public ShortMessage[] ChangedShortMessages { get; set; }
            #endregion

            #region Entity Collection: ChangedSignalRHostStates
            public IEnumerable<SignalRHostState> SignalRHostStateEnum { get; set; }

            [DataMember]
            public SignalRHostState[] ChangedSignalRHostStates { get; set; }
            #endregion

            #region Entity Collection: ChangedSignalRMessages
            public IEnumerable<SignalRMessage> SignalRMessageEnum { get; set; }

            [DataMember]
            public SignalRMessage[] ChangedSignalRMessages { get; set; }
            #endregion

            #region Entity Collection: ChangedUserAppMembers
            public IEnumerable<UserAppMember> UserAppMemberEnum { get; set; }

            [DataMember]
            public UserAppMember[] ChangedUserAppMembers { get; set; }
            #endregion

            #region Entity Collection: ChangedUserDetails
            public IEnumerable<UserDetail> UserDetailEnum { get; set; }

            [DataMember]
            public UserDetail[] ChangedUserDetails { get; set; }
            #endregion

            #region Entity Collection: ChangedUserGroups
            public IEnumerable<UserGroup> UserGroupEnum { get; set; }

            [DataMember]
            public UserGroup[] ChangedUserGroups { get; set; }
            #endregion

            #region Entity Collection: ChangedUserProfiles
            public IEnumerable<UserProfile> UserProfileEnum { get; set; }

            [DataMember]
            public UserProfile[] ChangedUserProfiles { get; set; }
            #endregion

            /// <summary>
            /// Only the key is compared. A null argument gives false.
            /// </summary>
            public bool IsEntityIdentical(Application_ other)
            {
                  if (other == null) return false;
                  return ID == other.ID;
            }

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
                  if (to.IsPersisted == true)
                  {
                        if (from.IsDisplayNameModified == true && to.IsDisplayNameModified == false)
                        {
                              to.DisplayName = from.DisplayName;
                              to.IsDisplayNameModified = true;
                        }
                  }
                  else
                  {
                        to.IsPersisted = from.IsPersisted;
                        to.ID = from.ID;
                        to.Name = from.Name;
                        to.DisplayName = from.DisplayName;
                        to.IsDisplayNameModified = from.IsDisplayNameModified;
                  }
            }

            public void NormalizeValues()
            {
                  StartAutoUpdating = false;
                  if (Name == null) Name = "";
                  if (IsEntityChanged == false)
                        IsEntityChanged = (IsDisplayNameModified);
                  StartAutoUpdating = true;
            }

            IDbEntity IDbEntity.ShallowCopy(bool preserveState)
            {
                  return ShallowCopy(false, preserveState);
            }

            public Application_ ShallowCopy(bool allData = false, bool preserveState = false)
            {
                  Application_ newObj = new Application_();
                  newObj.StartAutoUpdating = false;
                  newObj.ID = this.ID;
                  newObj.Name = this.Name;
                  newObj.DisplayName = this.DisplayName;
                  if (preserveState == true) newObj.IsDisplayNameModified = this.IsDisplayNameModified;
                  else newObj.IsDisplayNameModified = false;
                  newObj.DistinctString = GetDistinctString(true);
                  newObj.IsPersisted = this.IsPersisted;
                  if (preserveState == true) newObj.IsEntityChanged = this.IsEntityChanged;
                  else newObj.IsEntityChanged = false;
                  newObj.StartAutoUpdating = true;
                  return newObj;
            }

            public override string ToString()
            {
                  System.Text.StringBuilder sb = new System.Text.StringBuilder();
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
