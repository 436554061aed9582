/*
 * Represents one communication type row: an int key, one tracked field (TypeName), and flags for
 * persistence, change and deletion. Change tracking depends on StartAutoUpdating. While it is
 * true, a TypeName setter that changes the value raises IsTypeNameModified. NormalizeValues and
 * ShallowCopy switch tracking off while they assign values and back on at the end. MergeChanges,
 * SignatureString and ToString read the modified flag. The related Communications set is created
 * on first access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
      /// <summary>
      /// A kind of communication address (e-mail, phone, ...). Only TypeName is tracked for change.
      /// </summary>
      [Serializable]
      [DataContract(IsReference = false)]
      public class CommunicationType : IDbEntity
      {
            /// <summary>
            /// The key as text; for example, ID 7 gives "7".
            /// </summary>
            public string CacheKey { get { return ID.ToString(); } }

            private bool _isPersisted = false;
            [DataMember]
            public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

            /// <summary>
            /// This is not a DataMember and is false by default, so a new object does not flag
            /// TypeName edits until this is set to true, as NormalizeValues does.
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
                        if (IsTypeNameModified) signature += "Modified [TypeName] = " + TypeName + "\r\n";
                        // Trim drops the trailing line break. For example, ID 3 with TypeName
                        // "Mail" flagged gives "ID = 3", a line break, then "Modified [TypeName] =
                        // Mail". With no flag set the result is just "ID = 3".
                        return signature.Trim();
                  }
            }

            private string _distinctString = null;
            [DataMember]
            public string DistinctString
            {
                  get
                  {
                        // Computed once and then cached, so a later TypeName change does not show
                        // here unless the setter stores a new value.
                        if (_distinctString == null)
                              _distinctString = GetDistinctString(true);
                        return _distinctString;
                  }
                  set { _distinctString = value; }
            }

            private string GetDistinctString(bool ShowPathInfo)
            {
                  return string.Format("{0}", TypeName == null ? "" : TypeName.Trim());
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

            public CommunicationType() : base() { }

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
                        // Setting ID never raises a modified flag, even while StartAutoUpdating is
                        // on.
                        if (_ID != value)
                        {
                              _ID = value;
                        }
                  }
            }
            #endregion Entity Property: ID

            #region Entity Property: TypeName (string)
            private string _TypeName = null;
            /// <summary>
            /// <para xml:lang="en">Name of the type</para>
            /// </summary>
            [Required, Editable(true), StringLength(50)]
            [DataMember(IsRequired = true)]
            public string TypeName
            {
                  get { return _TypeName; }
                  set
                  {
                        // Only a real change counts. Assigning the same value, or any value while
                        // StartAutoUpdating is false, leaves IsTypeNameModified as it was. This
                        // setter never clears the flag.
                        if (_TypeName != value)
                        {
                              _TypeName = value;
                              if (StartAutoUpdating) IsTypeNameModified = true;
                        }
                  }
            }

            private bool _isTypeNameModified = false;
            [DataMember]
            public bool IsTypeNameModified { get { return _isTypeNameModified; } set { _isTypeNameModified = value; } }
            #endregion Entity Property: TypeName

            #region Entity Collection: Communications
            private CommunicationSet _Communications = null;
            [DataMember]
            public CommunicationSet Communications
            {
                  get
                  {
                        // Created on first read, and again after null is assigned, so this getter
                        // never returns null.
                        if (_Communications == null)
                              _Communications = new CommunicationSet();
                        return _Communications;
                  }
                  set { _Communications = value; }
            }

            /// <summary>
            /// Not a DataMember, so it is not serialized, unlike ChangedCommunications.
            /// </summary>
            public IEnumerable<Communication> CommunicationEnum { get; set; }

            [DataMember]
            public Communication[] ChangedCommunications { get; set; }
            #endregion

            public bool IsEntityTheSame(CommunicationType other)
            {
                  // Identity is the key alone. TypeName and the flags are ignored, and a null
                  // argument gives false.
                  if (other == null) return false;
                  return ID == other.ID;
            }

            /// <summary>
            /// If "to" is persisted, only the fields modified in "from" and not yet modified in "to"
            /// are copied. Otherwise every field and flag is copied over.
            /// </summary>
            public static void MergeChanges(CommunicationType from, CommunicationType to)
            {
                  // Both arguments must be non-null. In the persisted case, a TypeName edit
                  // already flagged on "to" wins over the one from "from".
                  if (to.IsPersisted == true)
                  {
                        if (from.IsTypeNameModified == true && to.IsTypeNameModified == false)
                        {
                              to.TypeName = from.TypeName;
                              to.IsTypeNameModified = true;
                        }
                  }
                  else
                  {
                        to.IsPersisted = from.IsPersisted;
                        to.ID = from.ID;
                        to.TypeName = from.TypeName;
                        // The flag is copied after TypeName so that it replaces any flag the
                        // setter raised on "to". Neither branch copies IsEntityChanged, IsDeleted
                        // or UpdateIndex.
                        to.IsTypeNameModified = from.IsTypeNameModified;
                  }
            }

            public void NormalizeValues()
            {
                  // Tracking is off here so that replacing a null TypeName with "" does not count
                  // as an edit.
                  StartAutoUpdating = false;
                  if (TypeName == null) TypeName = "";
                  // This only moves IsEntityChanged from false to true; an entity already marked
                  // changed stays marked.
                  if (IsEntityChanged == false)
                        IsEntityChanged = (IsTypeNameModified);
                  StartAutoUpdating = true;
            }

            IDbEntity IDbEntity.ShallowCopy(bool preserveState)
            {
                  return ShallowCopy(false, preserveState);
            }

            public CommunicationType ShallowCopy(bool allData = false, bool preserveState = false)
            {
                  CommunicationType newObj = new CommunicationType();
                  // Tracking is off while copying so that assigning TypeName does not flag the
                  // copy as modified.
                  newObj.StartAutoUpdating = false;
                  newObj.ID = this.ID;
                  newObj.TypeName = this.TypeName;
                  if (preserveState == true) newObj.IsTypeNameModified = this.IsTypeNameModified;
                  else newObj.IsTypeNameModified = false;
                  // Built from this object's current TypeName rather than its cached
                  // DistinctString, so a stale cached value is not passed on.
                  newObj.DistinctString = GetDistinctString(true);
                  // IsDeleted, UpdateIndex and the Communications members are not copied, so the
                  // copy keeps its defaults for them.
                  newObj.IsPersisted = this.IsPersisted;
                  // Without preserveState, both change flags are false, so the copy reads as
                  // unchanged even if this object was edited.
                  if (preserveState == true) newObj.IsEntityChanged = this.IsEntityChanged;
                  else newObj.IsEntityChanged = false;
                  newObj.StartAutoUpdating = true;
                  return newObj;
            }

            public override string ToString()
            {
                  System.Text.StringBuilder sb = new System.Text.StringBuilder();
                  sb.Append("\r\n----===== [[CommunicationType]] =====----\r\n");
                  sb.Append("  ID = " + ID);
                  sb.Append("\r\n");
                  // For example, ID 2 with an unflagged TypeName "Phone" prints a header, "  ID =
                  // 2", then "  TypeName = 'Phone' (unchanged)". A null name prints as null
                  // without quotes.
                  sb.Append("  TypeName = " + (TypeName == null ? "null" : "'" + TypeName.ToString() + "'"));
                  if (IsTypeNameModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n");
                  return sb.ToString();
            }
      }
}
