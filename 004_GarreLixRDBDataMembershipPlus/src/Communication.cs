/*
 * Holds one user's contact address within an application as a serializable entity. Edits to
 * AddressInfo and Comment are tracked through per-field Modified flags, which are raised only once
 * StartAutoUpdating is on. Comment is a separately loaded field: IsCommentLoaded records whether
 * it is present, ShallowCopy carries it only when asked for all data, and NormalizeValues marks it
 * loaded once it has been edited. The references to the owning application, communication type and
 * user are filled on demand through optional loader delegates and cached after the first non-null
 * result. MergeChanges and SignatureString read the same flags.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
      /// <summary>
      /// One way to reach a user (an address of some communication type) within an application.
      /// AddressInfo and the large Comment field are tracked for change.
      /// </summary>
      [Serializable]
      [DataContract(IsReference = false)]
      public class Communication : IDbEntity
      {
            /// <summary>
            /// The cache key is the ID as is, so it is null until an ID is assigned.
            /// </summary>
            public string CacheKey { get { return ID; } }

            private bool _isPersisted = false;
            [DataMember]
            public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

            /// <summary>
            /// Not serialized. While it is false, setting AddressInfo or Comment stores the value
            /// without raising its Modified flag.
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
                  // Example: ID "c7" with only Comment edited to "work" gives "ID = c7", a CRLF,
                  // then "Modified [Comment] = work". AddressInfo is omitted because its flag is
                  // clear, and Trim removes the trailing CRLF.
                  get
                  {
                        string signature = "";
                        signature += "ID = " + ID + "\r\n";
                        if (IsAddressInfoModified) signature += "Modified [AddressInfo] = " + AddressInfo + "\r\n";
                        if (IsCommentModified) signature += "Modified [Comment] = " + Comment + "\r\n";
                        return signature.Trim();
                  }
            }

            private string _distinctString = null;
            [DataMember]
            public string DistinctString
            {
                  // Computed once from AddressInfo and then kept, so editing AddressInfo
                  // afterwards does not change it unless the field is reset to null or the setter
                  // is used.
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
                  return string.Format("{0}", AddressInfo == null ? "" : AddressInfo.Trim());
            }

            /// <summary>
            /// Starts true, so a new entity counts as changed until ShallowCopy without
            /// preserveState produces one that does not.
            /// </summary>
            private bool _isEntityChanged = true;
            [DataMember]
            public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

            private bool _isDeleted = false;
            [DataMember]
            public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

            public Communication() : base() { }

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

            #region Entity Property: AddressInfo (string)
            private string _AddressInfo = null;
            /// <summary>
            /// <para xml:lang="en">The address, e.g. an e-mail address or a phone number</para>
            /// </summary>
            [Required, Editable(true)]
            [DataMember(IsRequired = true)]
            public string AddressInfo
            {
                  get { return _AddressInfo; }
                  set
                  {
                        // Only a differing value with tracking on raises the flag, and the setter
                        // never clears it.
                        if (_AddressInfo != value)
                        {
                              _AddressInfo = value;
                              if (StartAutoUpdating) IsAddressInfoModified = true;
                        }
                  }
            }

            private bool _isAddressInfoModified = false;
            [DataMember]
            public bool IsAddressInfoModified { get { return _isAddressInfoModified; } set { _isAddressInfoModified = value; } }
            #endregion Entity Property: AddressInfo

            #region Entity Property: Comment (string)
            private string _Comment = null;
            /// <summary>
            /// <para xml:lang="en">Notes on the address</para>
            /// </summary>
            [Editable(true)]
            [DataMember(IsRequired = false)]
            public string Comment
            {
                  get { return _Comment; }
                  set
                  {
                        if (_Comment != value)
                        {
                              _Comment = value;
                              if (StartAutoUpdating) IsCommentModified = true;
                        }
                  }
            }

            private bool _isCommentModified = false;
            [DataMember]
            public bool IsCommentModified { get { return _isCommentModified; } set { _isCommentModified = value; } }

            /// <summary>
            /// Whether the large Comment field has been loaded. ShallowCopy copies Comment only when
            /// allData is true.
            /// </summary>
            private bool _isCommentLoaded = false;
            [DataMember]
            public bool IsCommentLoaded { get { return _isCommentLoaded; } set { _isCommentLoaded = value; } }
            #endregion Entity Property: Comment

            #region Entity Property: ApplicationID (string)
            private string _ApplicationID = null;
            /// <summary>
            /// <para xml:lang="en">The application the address is used in</para>
            /// </summary>
            [Editable(false)]
            [DataMember(IsRequired = false)]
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

            #region Entity Property: TypeID (int)
            private int _TypeID = 0;
            /// <summary>
            /// <para xml:lang="en">Communication type of the address</para>
            /// </summary>
            [Editable(false)]
            [DataMember(IsRequired = false)]
            public int TypeID
            {
                  get { return _TypeID; }
                  set
                  {
                        if (_TypeID != value)
                        {
                              _TypeID = value;
                        }
                  }
            }
            #endregion Entity Property: TypeID

            #region Entity Property: UserID (string)
            private string _UserID = null;
            /// <summary>
            /// <para xml:lang="en">The user the address belongs to</para>
            /// </summary>
            [Editable(false)]
            [DataMember(IsRequired = false)]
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

            #region Entity Reference: Application_Ref
            /// <summary>
            /// Cached reference, which the getter fills from AutoLoadApplication_Ref on first read.
            /// </summary>
            Application_ _Application_Ref = null;

            public System.Func<Application_> AutoLoadApplication_Ref = null;

            [DataMember]
            public Application_ Application_Ref
            {
                  get
                  {
                        // With no ApplicationID the getter returns null before looking at the
                        // cache. A reference assigned through the setter stays hidden until
                        // ApplicationID is set, and the loader is not called.
                        if (ApplicationID == null)
                              return null;

                        // The loader runs only while the cache is empty, so if it returns null the
                        // next read calls it again. Once a non-null result is cached, changing
                        // ApplicationID does not reload it.
                        if (_Application_Ref == null && AutoLoadApplication_Ref != null)
                              _Application_Ref = AutoLoadApplication_Ref();

                        return _Application_Ref;
                  }
                  set { _Application_Ref = value; }
            }
            #endregion Entity Reference: Application_Ref

            #region Entity Reference: CommunicationTypeRef
            CommunicationType _CommunicationTypeRef = null;

            public System.Func<CommunicationType> AutoLoadCommunicationTypeRef = null;

            [DataMember]
            public CommunicationType CommunicationTypeRef
            {
                  get
                  {
                        // This reference has no key check, since TypeID is an int and never null.
                        // The loader is called whenever the cache is empty, even when TypeID is 0.
                        if (_CommunicationTypeRef == null && AutoLoadCommunicationTypeRef != null)
                              _CommunicationTypeRef = AutoLoadCommunicationTypeRef();

                        return _CommunicationTypeRef;
                  }
                  set { _CommunicationTypeRef = value; }
            }
            #endregion Entity Reference: CommunicationTypeRef

            #region Entity Reference: UserRef
            User _UserRef = null;

            public System.Func<User> AutoLoadUserRef = null;

            [DataMember]
            public User UserRef
            {
                  get
                  {
                        // Same rule as Application_Ref: a null UserID makes the reference read as
                        // null and skips the loader.
                        if (UserID == null)
                              return null;

                        if (_UserRef == null && AutoLoadUserRef != null)
                              _UserRef = AutoLoadUserRef();

                        return _UserRef;
                  }
                  set { _UserRef = value; }
            }
            #endregion Entity Reference: UserRef

            /// <summary>
            /// Matched by ID alone. Two records with the same ID but different addresses count as
            /// the same entity, and two null IDs also match.
            /// </summary>
            public bool IsEntityTheSame(Communication other)
            {
                  if (other == null) return false;
                  return ID == other.ID;
            }

            /// <summary>
            /// If "to" is persisted, only the fields modified in "from" and not yet modified in "to"
            /// are copied. Otherwise every field and flag is copied over.
            /// </summary>
            public static void MergeChanges(Communication from, Communication to)
            {
                  // A persisted target keeps its own edits: each tracked field comes from "from"
                  // only when "from" flagged it and "to" has not. The two fields are decided
                  // independently, so one may be taken and the other kept.
                  if (to.IsPersisted == true)
                  {
                        if (from.IsAddressInfoModified == true && to.IsAddressInfoModified == false)
                        {
                              to.AddressInfo = from.AddressInfo;
                              to.IsAddressInfoModified = true;
                        }
                        if (from.IsCommentModified == true && to.IsCommentModified == false)
                        {
                              to.Comment = from.Comment;
                              to.IsCommentModified = true;
                        }
                  }
                  else
                  {
                        // An unpersisted target takes over the source's key, values and flags.
                        // Each value is set before its flag, so the flag ends equal to the
                        // source's. IsCommentLoaded, IsEntityChanged, IsDeleted and the references
                        // are not copied.
                        to.IsPersisted = from.IsPersisted;
                        to.ID = from.ID;
                        to.AddressInfo = from.AddressInfo;
                        to.IsAddressInfoModified = from.IsAddressInfoModified;
                        to.Comment = from.Comment;
                        to.IsCommentModified = from.IsCommentModified;
                        to.ApplicationID = from.ApplicationID;
                        to.TypeID = from.TypeID;
                        to.UserID = from.UserID;
                  }
            }

            public void NormalizeValues()
            {
                  StartAutoUpdating = false;
                  // A null address becomes an empty string, so the required AddressInfo is
                  // non-null after normalizing.
                  if (AddressInfo == null) AddressInfo = "";
                  // This only raises IsEntityChanged: false becomes true when either field is
                  // flagged, and true stays true.
                  if (IsEntityChanged == false)
                        IsEntityChanged = (IsAddressInfoModified || IsCommentModified);
                  // An edited Comment holds a value that was set, so it counts as loaded. For
                  // example, Comment flagged with IsCommentLoaded false ends with both true.
                  if (IsCommentModified && !IsCommentLoaded)
                        IsCommentLoaded = true;
                  StartAutoUpdating = true;
            }

            IDbEntity IDbEntity.ShallowCopy(bool preserveState)
            {
                  // Through the interface allData is always false, so the copy has a null Comment
                  // with IsCommentModified and IsCommentLoaded both false.
                  return ShallowCopy(false, preserveState);
            }

            public Communication ShallowCopy(bool allData = false, bool preserveState = false)
            {
                  Communication newObj = new Communication();
                  // Tracking is off while the fields are copied, so assigning them to the fresh
                  // object raises no flag; the flags are then set from preserveState.
                  newObj.StartAutoUpdating = false;
                  newObj.ID = this.ID;
                  newObj.AddressInfo = this.AddressInfo;
                  if (preserveState == true) newObj.IsAddressInfoModified = this.IsAddressInfoModified;
                  else newObj.IsAddressInfoModified = false;
                  newObj.ApplicationID = this.ApplicationID;
                  newObj.TypeID = this.TypeID;
                  newObj.UserID = this.UserID;
                  // Comment and its flags are copied only with allData. Otherwise the copy has
                  // Comment null, IsCommentModified false and IsCommentLoaded false, whatever this
                  // object holds. References and loader delegates are never copied.
                  if (allData == true)
                  {
                        newObj.Comment = this.Comment;
                        if (preserveState == true) newObj.IsCommentModified = this.IsCommentModified;
                        else newObj.IsCommentModified = false;
                        newObj.IsCommentLoaded = this.IsCommentLoaded;
                  }
                  // Recomputed from this object's current AddressInfo, which the copy also holds,
                  // rather than taken from this object's cache.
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
                  // Comment is left out of the dump. Only AddressInfo carries a modified or
                  // unchanged marker, and TypeID prints as a bare number.
                  sb.Append("\r\n----===== [[Communication]] =====----\r\n");
                  sb.Append("  ID = " + (ID == null ? "null" : "'" + ID.ToString() + "'"));
                  sb.Append("\r\n");
                  sb.Append("  AddressInfo = " + (AddressInfo == null ? "null" : "'" + AddressInfo.ToString() + "'"));
                  if (IsAddressInfoModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n");
                  sb.Append("  ApplicationID = " + (ApplicationID == null ? "null" : "'" + ApplicationID.ToString() + "'"));
                  sb.Append("\r\n");
                  sb.Append("  TypeID = " + TypeID);
                  sb.Append("\r\n");
                  sb.Append("  UserID = " + (UserID == null ? "null" : "'" + UserID.ToString() + "'"));
                  sb.Append("\r\n");
                  return sb.ToString();
            }
      }
}
