/*
 * Represents one calendar event type row: an int key, one tracked field (EventTypeName), and flags
 * for persistence, change and deletion. While StartAutoUpdating is true, the EventTypeName setter
 * raises IsEventTypeNameModified whenever the value actually changes. NormalizeValues and
 * ShallowCopy turn tracking off while they assign values and back on at the end. MergeChanges,
 * SignatureString and ToString read that flag, and the EventCalendars set is created on first
 * access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
      /// <summary>
      /// A kind of calendar event. Only EventTypeName is tracked for change.
      /// </summary>
      [Serializable]
      [DataContract(IsReference = false)]
      public class EventType : IDbEntity
      {
            /// <summary>
            /// The key as text; for example, ID 12 gives "12".
            /// </summary>
            public string CacheKey { get { return ID.ToString(); } }

            private bool _isPersisted = false;
            [DataMember]
            public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

            /// <summary>
            /// This is not a DataMember and is false by default, so a new object does not flag
            /// EventTypeName edits until this is set to true, as NormalizeValues does.
            /// </summary>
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
                        if (IsEventTypeNameModified) signature += "Modified [EventTypeName] = " + EventTypeName + "\r\n";
                        // Trim removes the trailing line break. For example, ID 5 with
                        // EventTypeName "Meeting" flagged gives "ID = 5", a line break, then
                        // "Modified [EventTypeName] = Meeting". With no flag set the result is
                        // just "ID = 5".
                        return signature.Trim();
                  }
            }

            private string _distinctString = null;
            [DataMember]
            public string DistinctString
            {
                  get
                  {
                        // Computed once and cached, so a later EventTypeName change does not show
                        // here unless the setter stores a new value.
                        if (_distinctString == null)
                              _distinctString = GetDistinctString(true);
                        return _distinctString;
                  }
                  set { _distinctString = value; }
            }

            private string GetDistinctString(bool ShowPathInfo)
            {
                  return string.Format("{0}", EventTypeName == null ? "" : EventTypeName.Trim());
            }

            /// <summary>
            /// Starts true, so a new object counts as changed until NormalizeValues keeps it or a
            /// copy without preserved state clears it.
            /// </summary>
            private bool _isEntityChanged = true;
            [DataMember]
            public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

            private bool _isDeleted = false;
            [DataMember]
            public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

            public EventType() : base() { }

            #region Entity Property: ID (int)
            private int _ID = 0;
            /// <summary>
            /// <para xml:lang="en">Id</para>
            /// </summary>
            [System.ComponentModel.DataAnnotations.Key, Editable(false)]
            [DataMember(IsRequired = true)]
            public int ID
            {
                  get { return _ID; }
                  set
                  {
                        // Setting ID never raises a modified flag, even while tracking is on.
                        if (_ID != value)
                        {
                              _ID = value;
                        }
                  }
            }
            #endregion Entity Property: ID

            #region Entity Property: EventTypeName (string)
            private string _EventTypeName = null;
            /// <summary>
            /// <para xml:lang="en">Name of the event type</para>
            /// </summary>
            [Required, Editable(true), StringLength(50)]
            [DataMember(IsRequired = true)]
            public string EventTypeName
            {
                  get { return _EventTypeName; }
                  set
                  {
                        // Assigning an equal value, or any value while StartAutoUpdating is false,
                        // leaves IsEventTypeNameModified as it was. This setter never clears the
                        // flag.
                        if (_EventTypeName != value)
                        {
                              _EventTypeName = value;
                              if (StartAutoUpdating) IsEventTypeNameModified = true;
                        }
                  }
            }

            private bool _isEventTypeNameModified = false;
            [DataMember]
            public bool IsEventTypeNameModified { get { return _isEventTypeNameModified; } set { _isEventTypeNameModified = value; } }
            #endregion Entity Property: EventTypeName

            #region Entity Collection: EventCalendars
            private EventCalendarSet _EventCalendars = null;
            [DataMember]
            public EventCalendarSet EventCalendars
            {
                  get
                  {
                        // Created on first read, and again after null is assigned, so this getter
                        // never returns null.
                        if (_EventCalendars == null)
                              _EventCalendars = new EventCalendarSet();
                        return _EventCalendars;
                  }
                  set { _EventCalendars = value; }
            }

            /// <summary>
            /// Not a DataMember, so it is not serialized, unlike ChangedEventCalendars.
            /// </summary>
            public IEnumerable<EventCalendar> EventCalendarEnum { get; set; }

            [DataMember]
            public EventCalendar[] ChangedEventCalendars { get; set; }
            #endregion

            public bool IsEntityTheSame(EventType other)
            {
                  // Only the key is compared. A null argument gives false, and names and flags are
                  // ignored.
                  if (other == null) return false;
                  return ID == other.ID;
            }

            /// <summary>
            /// If "to" is persisted, only the fields modified in "from" and not yet modified in "to"
            /// are copied. Otherwise every field and flag is copied over.
            /// </summary>
            public static void MergeChanges(EventType from, EventType to)
            {
                  // Both arguments must be non-null. In the persisted case, an EventTypeName edit
                  // already flagged on "to" is kept in preference to the one from "from".
                  if (to.IsPersisted == true)
                  {
                        if (from.IsEventTypeNameModified == true && to.IsEventTypeNameModified == false)
                        {
                              to.EventTypeName = from.EventTypeName;
                              to.IsEventTypeNameModified = true;
                        }
                  }
                  else
                  {
                        to.IsPersisted = from.IsPersisted;
                        to.ID = from.ID;
                        to.EventTypeName = from.EventTypeName;
                        // The flag is set after EventTypeName so that it replaces any flag the
                        // setter raised on "to". Neither branch copies IsEntityChanged, IsDeleted
                        // or UpdateIndex.
                        to.IsEventTypeNameModified = from.IsEventTypeNameModified;
                  }
            }

            public void NormalizeValues()
            {
                  // Tracking is off here so that turning a null EventTypeName into "" is not
                  // recorded as an edit.
                  StartAutoUpdating = false;
                  if (EventTypeName == null) EventTypeName = "";
                  // IsEntityChanged can only move from false to true here; an entity already
                  // marked changed stays marked.
                  if (IsEntityChanged == false)
                        IsEntityChanged = (IsEventTypeNameModified);
                  StartAutoUpdating = true;
            }

            IDbEntity IDbEntity.ShallowCopy(bool preserveState)
            {
                  return ShallowCopy(false, preserveState);
            }

            public EventType ShallowCopy(bool allData = false, bool preserveState = false)
            {
                  EventType newObj = new EventType();
                  // Tracking is off during the copy so that assigning EventTypeName does not flag
                  // the new object.
                  newObj.StartAutoUpdating = false;
                  newObj.ID = this.ID;
                  newObj.EventTypeName = this.EventTypeName;
                  if (preserveState == true) newObj.IsEventTypeNameModified = this.IsEventTypeNameModified;
                  else newObj.IsEventTypeNameModified = false;
                  // Built from this object's current EventTypeName rather than its cached
                  // DistinctString, so a stale cached value is not passed on.
                  newObj.DistinctString = GetDistinctString(true);
                  // IsDeleted, UpdateIndex and the EventCalendars members are not copied, so the
                  // copy keeps its defaults for them.
                  newObj.IsPersisted = this.IsPersisted;
                  // Without preserveState, both change flags are false, so the copy reads as
                  // unchanged whatever edits this object holds.
                  if (preserveState == true) newObj.IsEntityChanged = this.IsEntityChanged;
                  else newObj.IsEntityChanged = false;
                  newObj.StartAutoUpdating = true;
                  return newObj;
            }

            public override string ToString()
            {
                  System.Text.StringBuilder sb = new System.Text.StringBuilder();
                  sb.Append("\r\n----===== [[EventType]] =====----\r\n");
                  sb.Append("  ID = " + ID);
                  sb.Append("\r\n");
                  // For example, ID 4 with a flagged EventTypeName "Party" prints a header, "  ID
                  // = 4", then "  EventTypeName = 'Party' (modified)". A null name prints as null
                  // without quotes.
                  sb.Append("  EventTypeName = " + (EventTypeName == null ? "null" : "'" + EventTypeName.ToString() + "'"));
                  if (IsEventTypeNameModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n");
                  return sb.ToString();
            }
      }
}
