/*
 * Holds one member callback record and tracks which of its four editable fields have changed since
 * tracking was switched on. Each editable setter raises its Modified flag only when the value
 * differs and StartAutoUpdating is true, and the four key setters raise no flag. NormalizeValues
 * and ShallowCopy switch tracking on, so a fresh object, or one read through its data contract,
 * records no changes until one of them or a caller sets StartAutoUpdating. SignatureString,
 * ToString and MergeChanges read those flags. MergeChanges copies flagged values into a persisted
 * target, ShallowCopy either keeps or clears the flags, and NormalizeValues folds them into
 * IsEntityChanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
      /// <summary>
      /// A member's SignalR callback channel on one hub, keyed by ChannelID, HubID, ApplicationID and
      /// UserID. IsDisconnected, LastActiveDate, ConnectionID and SupervisorMode are tracked for change.
      /// </summary>
      [Serializable]
      [DataContract(IsReference = false)]
      public class MemberCallback : IDbEntity
      {
            /// <summary>
            /// Joins the four key parts with colons, and a null part becomes empty. ChannelID "c1",
            /// HubID "h1", ApplicationID null and UserID "u1" give "c1:h1::u1".
            /// </summary>
            public string CacheKey { get { return ChannelID + ":" + HubID + ":" + ApplicationID + ":" + UserID; } }

            private bool _isPersisted = false;
            [DataMember]
            public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

            /// <summary>
            /// This is not a data member, so it is false both after construction and after
            /// data-contract deserialization. While it is false, the editable setters change values
            /// without raising their Modified flags.
            /// </summary>
            private bool _startAutoUpdating = false;
            public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

            /// <summary>
            /// Defaults to -1 and travels with the data contract. ShallowCopy and MergeChanges do
            /// not copy it.
            /// </summary>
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
                        signature += "ChannelID = " + ChannelID + "\r\n";
                        signature += "HubID = " + HubID + "\r\n";
                        signature += "ApplicationID = " + ApplicationID + "\r\n";
                        signature += "UserID = " + UserID + "\r\n";
                        // Each flag is read as it stands. The setters raise a flag only while
                        // StartAutoUpdating is true, and callers can also assign a flag directly.
                        if (IsIsDisconnectedModified) signature += "Modified [IsDisconnected] = " + IsDisconnected + "\r\n";
                        if (IsLastActiveDateModified) signature += "Modified [LastActiveDate] = " + LastActiveDate + "\r\n";
                        if (IsConnectionIDModified) signature += "Modified [ConnectionID] = " + ConnectionID + "\r\n";
                        if (IsSupervisorModeModified) signature += "Modified [SupervisorMode] = " + SupervisorMode + "\r\n";
                        // Trim drops the final line break. An entity with no flags set yields just
                        // the four key lines, ending with the UserID value.
                        return signature.Trim();
                  }
            }

            private string _distinctString = null;
            [DataMember]
            public string DistinctString
            {
                  get
                  {
                        // The value is computed on first read and then kept. Changing HubID or
                        // ChannelID afterwards leaves it as it was unless DistinctString is
                        // assigned. ShallowCopy gives the copy a freshly computed value.
                        if (_distinctString == null)
                              _distinctString = GetDistinctString(true);
                        return _distinctString;
                  }
                  set { _distinctString = value; }
            }

            private string GetDistinctString(bool ShowPathInfo)
            {
                  // Puts the hub before the channel, trims each one and treats null as empty:
                  // HubID " h1 " and ChannelID null give "h1.". ApplicationID and UserID take no
                  // part, so entities that differ only in those share this string.
                  return string.Format("{0}.{1}", HubID == null ? "" : HubID.Trim(), ChannelID == null ? "" : ChannelID.Trim());
            }

            /// <summary>
            /// Starts true, so a new object counts as changed. NormalizeValues can only raise it,
            /// and ShallowCopy clears it unless preserveState is set.
            /// </summary>
            private bool _isEntityChanged = true;
            [DataMember]
            public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

            private bool _isDeleted = false;
            [DataMember]
            public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

            public MemberCallback() : base() { }

            #region Entity Property: ChannelID (string)
            private string _ChannelID = null;
            /// <summary>
            /// <para xml:lang="en">Channel id</para>
            /// </summary>
            [System.ComponentModel.DataAnnotations.Key, Editable(false)]
            [DataMember(IsRequired = true)]
            public string ChannelID
            {
                  get { return _ChannelID; }
                  set
                  {
                        // Key setters, like this one, never touch a Modified flag, so a key change
                        // appears in SignatureString only through the key lines.
                        if (_ChannelID != value)
                        {
                              _ChannelID = value;
                        }
                  }
            }
            #endregion Entity Property: ChannelID

            #region Entity Property: HubID (string)
            private string _HubID = null;
            /// <summary>
            /// <para xml:lang="en">Hub id</para>
            /// </summary>
            [System.ComponentModel.DataAnnotations.Key, Editable(false)]
            [DataMember(IsRequired = true)]
            public string HubID
            {
                  get { return _HubID; }
                  set
                  {
                        if (_HubID != value)
                        {
                              _HubID = value;
                        }
                  }
            }
            #endregion Entity Property: HubID

            #region Entity Property: ApplicationID (string)
            private string _ApplicationID = null;
            /// <summary>
            /// <para xml:lang="en">The application of the member</para>
            /// </summary>
            [System.ComponentModel.DataAnnotations.Key, Editable(false)]
            [DataMember(IsRequired = true)]
            public string ApplicationID
            {
                  get { return _ApplicationID; }
                  set
                  {
                        if (_ApplicationID != value)
                        {
                              _ApplicationID = value;
                        }
                  }
            }
            #endregion Entity Property: ApplicationID

            #region Entity Property: UserID (string)
            private string _UserID = null;
            /// <summary>
            /// <para xml:lang="en">The user of the member</para>
            /// </summary>
            [System.ComponentModel.DataAnnotations.Key, Editable(false)]
            [DataMember(IsRequired = true)]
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
            #endregion Entity Property: UserID

            #region Entity Property: IsDisconnected (bool)
            private bool _IsDisconnected = false;
            /// <summary>
            /// <para xml:lang="en">Whether the connection is closed</para>
            /// </summary>
            [Editable(true)]
            [DataMember(IsRequired = false)]
            public bool IsDisconnected
            {
                  get { return _IsDisconnected; }
                  set
                  {
                        if (_IsDisconnected != value)
                        {
                              _IsDisconnected = value;
                              // The flag is raised only on a real change made while tracking is
                              // on. Assigning the same value, or any value while tracking is off,
                              // leaves the flag as it was, and no setter ever clears it.
                              if (StartAutoUpdating) IsIsDisconnectedModified = true;
                        }
                  }
            }

            private bool _isIsDisconnectedModified = false;
            [DataMember]
            public bool IsIsDisconnectedModified { get { return _isIsDisconnectedModified; } set { _isIsDisconnectedModified = value; } }
            #endregion Entity Property: IsDisconnected

            #region Entity Property: LastActiveDate (DateTime)
            private DateTime _LastActiveDate = default(DateTime);
            /// <summary>
            /// <para xml:lang="en">Last time the connection was active (UTC)</para>
            /// </summary>
            [Editable(true)]
            [DataMember(IsRequired = false)]
            public DateTime LastActiveDate
            {
                  get { return _LastActiveDate; }
                  set
                  {
                        // DateTime comparison uses ticks and ignores Kind. Assigning the same
                        // instant marked Utc instead of Unspecified counts as no change and raises
                        // no flag.
                        if (_LastActiveDate != value)
                        {
                              _LastActiveDate = value;
                              if (StartAutoUpdating) IsLastActiveDateModified = true;
                        }
                  }
            }

            private bool _isLastActiveDateModified = false;
            [DataMember]
            public bool IsLastActiveDateModified { get { return _isLastActiveDateModified; } set { _isLastActiveDateModified = value; } }
            #endregion Entity Property: LastActiveDate

            #region Entity Property: ConnectionID (string)
            private string _ConnectionID = null;
            /// <summary>
            /// <para xml:lang="en">Current SignalR connection id</para>
            /// </summary>
            [Editable(true)]
            [DataMember(IsRequired = false)]
            public string ConnectionID
            {
                  get { return _ConnectionID; }
                  set
                  {
                        if (_ConnectionID != value)
                        {
                              _ConnectionID = value;
                              if (StartAutoUpdating) IsConnectionIDModified = true;
                        }
                  }
            }

            private bool _isConnectionIDModified = false;
            [DataMember]
            public bool IsConnectionIDModified { get { return _isConnectionIDModified; } set { _isConnectionIDModified = value; } }
            #endregion Entity Property: ConnectionID

            #region Entity Property: SupervisorMode (bool?)
            private bool? _SupervisorMode = null;
            /// <summary>
            /// <para xml:lang="en">Whether the member acts as supervisor on the channel</para>
            /// </summary>
            [Editable(true)]
            [DataMember(IsRequired = false)]
            public bool? SupervisorMode
            {
                  get { return _SupervisorMode; }
                  set
                  {
                        // This is a lifted nullable comparison. Going from null to false is a
                        // change and raises the flag, while null to null is not.
                        if (_SupervisorMode != value)
                        {
                              _SupervisorMode = value;
                              if (StartAutoUpdating) IsSupervisorModeModified = true;
                        }
                  }
            }

            private bool _isSupervisorModeModified = false;
            [DataMember]
            public bool IsSupervisorModeModified { get { return _isSupervisorModeModified; } set { _isSupervisorModeModified = value; } }
            #endregion Entity Property: SupervisorMode

            #region Entity Reference: UserAppMemberRef
            UserAppMember _UserAppMemberRef = null;

            public System.Func<UserAppMember> AutoLoadUserAppMemberRef = null;

            [DataMember]
            public UserAppMember UserAppMemberRef
            {
                  get
                  {
                        // If either part of the member key is missing, the getter returns null,
                        // even when a value was assigned or a loader is set.
                        if (ApplicationID == null || UserID == null)
                              return null;

                        // The loader runs only while nothing is cached, and if it returns null it
                        // runs again on the next read. Assigning the property replaces the cached
                        // value, and assigning null lets the loader run again.
                        if (_UserAppMemberRef == null && AutoLoadUserAppMemberRef != null)
                              _UserAppMemberRef = AutoLoadUserAppMemberRef();

                        return _UserAppMemberRef;
                  }
                  set { _UserAppMemberRef = value; }
            }
            #endregion Entity Reference: UserAppMemberRef

            public bool IsEntityTheSame(MemberCallback other)
            {
                  if (other == null) return false;
                  // Identity is the four keys compared by ordinal string equality, and editable
                  // fields are ignored. Two entities whose keys are all null count as the same.
                  return ChannelID == other.ChannelID && HubID == other.HubID && ApplicationID == other.ApplicationID && UserID == other.UserID;
            }

            /// <summary>
            /// If "to" is persisted, only the fields modified in "from" and not yet modified in "to"
            /// are copied. Otherwise every field and flag is copied over.
            /// </summary>
            public static void MergeChanges(MemberCallback from, MemberCallback to)
            {
                  // A persisted target keeps its own pending edits. A field is taken from "from"
                  // only where "from" flagged it and "to" did not. If both flagged ConnectionID,
                  // "to" keeps its own ConnectionID.
                  if (to.IsPersisted == true)
                  {
                        if (from.IsIsDisconnectedModified == true && to.IsIsDisconnectedModified == false)
                        {
                              to.IsDisconnected = from.IsDisconnected;
                              // The flag is set explicitly because the setter above raises it only
                              // when the value differs and to.StartAutoUpdating is true.
                              to.IsIsDisconnectedModified = true;
                        }
                        if (from.IsLastActiveDateModified == true && to.IsLastActiveDateModified == false)
                        {
                              to.LastActiveDate = from.LastActiveDate;
                              to.IsLastActiveDateModified = true;
                        }
                        if (from.IsConnectionIDModified == true && to.IsConnectionIDModified == false)
                        {
                              to.ConnectionID = from.ConnectionID;
                              to.IsConnectionIDModified = true;
                        }
                        if (from.IsSupervisorModeModified == true && to.IsSupervisorModeModified == false)
                        {
                              to.SupervisorMode = from.SupervisorMode;
                              to.IsSupervisorModeModified = true;
                        }
                  }
                  else
                  {
                        // An unpersisted target takes everything from "from", keys included. Each
                        // flag is assigned after its value, so whatever the setter raised is
                        // overwritten by the flag from "from". Reversing that order would leave
                        // flags raised by the setter. DistinctString, IsEntityChanged, IsDeleted
                        // and UpdateIndex are not copied.
                        to.IsPersisted = from.IsPersisted;
                        to.ChannelID = from.ChannelID;
                        to.HubID = from.HubID;
                        to.ApplicationID = from.ApplicationID;
                        to.UserID = from.UserID;
                        to.IsDisconnected = from.IsDisconnected;
                        to.IsIsDisconnectedModified = from.IsIsDisconnectedModified;
                        to.LastActiveDate = from.LastActiveDate;
                        to.IsLastActiveDateModified = from.IsLastActiveDateModified;
                        to.ConnectionID = from.ConnectionID;
                        to.IsConnectionIDModified = from.IsConnectionIDModified;
                        to.SupervisorMode = from.SupervisorMode;
                        to.IsSupervisorModeModified = from.IsSupervisorModeModified;
                  }
            }

            public void NormalizeValues()
            {
                  // Tracking is switched off around the check and is always left on afterwards,
                  // whatever it was before the call.
                  StartAutoUpdating = false;
                  // This can only raise IsEntityChanged. If it is already true, it stays true even
                  // with no field flags set. If it is false, it becomes true when any of the four
                  // flags is set, so a flag on ConnectionID alone is enough.
                  if (IsEntityChanged == false)
                        IsEntityChanged = (IsIsDisconnectedModified || IsLastActiveDateModified || IsConnectionIDModified || IsSupervisorModeModified);
                  StartAutoUpdating = true;
            }

            IDbEntity IDbEntity.ShallowCopy(bool preserveState)
            {
                  // Calls through IDbEntity always pass allData as false.
                  return ShallowCopy(false, preserveState);
            }

            public MemberCallback ShallowCopy(bool allData = false, bool preserveState = false)
            {
                  MemberCallback newObj = new MemberCallback();
                  // Tracking is off while values are copied, so the setters raise no flags. The
                  // flags are then set explicitly according to preserveState.
                  newObj.StartAutoUpdating = false;
                  newObj.ChannelID = this.ChannelID;
                  newObj.HubID = this.HubID;
                  newObj.ApplicationID = this.ApplicationID;
                  newObj.UserID = this.UserID;
                  newObj.IsDisconnected = this.IsDisconnected;
                  // With preserveState false, every flag and IsEntityChanged end up false. The
                  // copy then looks unchanged even when the source had edits.
                  if (preserveState == true) newObj.IsIsDisconnectedModified = this.IsIsDisconnectedModified;
                  else newObj.IsIsDisconnectedModified = false;
                  newObj.LastActiveDate = this.LastActiveDate;
                  if (preserveState == true) newObj.IsLastActiveDateModified = this.IsLastActiveDateModified;
                  else newObj.IsLastActiveDateModified = false;
                  newObj.ConnectionID = this.ConnectionID;
                  if (preserveState == true) newObj.IsConnectionIDModified = this.IsConnectionIDModified;
                  else newObj.IsConnectionIDModified = false;
                  newObj.SupervisorMode = this.SupervisorMode;
                  if (preserveState == true) newObj.IsSupervisorModeModified = this.IsSupervisorModeModified;
                  else newObj.IsSupervisorModeModified = false;
                  // Recomputed from this object's current keys instead of taking the source's
                  // cached string, so the copy matches its keys even if the source cached its
                  // value earlier.
                  newObj.DistinctString = GetDistinctString(true);
                  newObj.IsPersisted = this.IsPersisted;
                  if (preserveState == true) newObj.IsEntityChanged = this.IsEntityChanged;
                  else newObj.IsEntityChanged = false;
                  // Tracking ends up on, so later edits to the copy raise flags. IsDeleted,
                  // UpdateIndex, UserAppMemberRef and its loader keep their defaults on the copy.
                  newObj.StartAutoUpdating = true;
                  return newObj;
            }

            public override string ToString()
            {
                  System.Text.StringBuilder sb = new System.Text.StringBuilder();
                  sb.Append("\r\n----===== [[MemberCallback]] =====----\r\n");
                  // Strings print in quotes or as the word null. Key lines carry no status, while
                  // each editable field is followed by (modified) or (unchanged) according to its
                  // flag.
                  sb.Append("  ChannelID = " + (ChannelID == null ? "null" : "'" + ChannelID.ToString() + "'"));
                  sb.Append("\r\n");
                  sb.Append("  HubID = " + (HubID == null ? "null" : "'" + HubID.ToString() + "'"));
                  sb.Append("\r\n");
                  sb.Append("  ApplicationID = " + (ApplicationID == null ? "null" : "'" + ApplicationID.ToString() + "'"));
                  sb.Append("\r\n");
                  sb.Append("  UserID = " + (UserID == null ? "null" : "'" + UserID.ToString() + "'"));
                  sb.Append("\r\n");
                  sb.Append("  IsDisconnected = " + IsDisconnected);
                  if (IsIsDisconnectedModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n");
                  sb.Append("  LastActiveDate = " + LastActiveDate);
                  if (IsLastActiveDateModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n");
                  sb.Append("  ConnectionID = " + (ConnectionID == null ? "null" : "'" + ConnectionID.ToString() + "'"));
                  if (IsConnectionIDModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n");
                  sb.Append("  SupervisorMode = " + (SupervisorMode == null ? "null" : "'" + SupervisorMode.ToString() + "'"));
                  if (IsSupervisorModeModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n");
                  return sb.ToString();
            }
      }
}
