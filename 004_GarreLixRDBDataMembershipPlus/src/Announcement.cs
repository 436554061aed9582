/*
 * Holds one announcement row and tracks which of its fields were changed. The setters of
 * Description, DispOrder, Title, ExpireDate and LastModified raise their own IsXxxModified flag,
 * but only while StartAutoUpdating is true, so every bulk copy turns tracking off first and back
 * on afterwards. MergeChanges, UpdateChanges, ShallowCopy and NormalizeValues move values and
 * flags between instances, and SignatureString and ToString report them. Binary serialization
 * wraps a JSON data contract: GetObjectData writes a shallow copy under "data", and the
 * serialization constructor reads it back and merges it into the new instance. The related
 * Application_, UserGroup and User objects are filled on demand through delegates set by the
 * caller, and each can be reached only while its foreign key is non-null.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.ComponentModel.DataAnnotations;

namespace GarreLix.RDB.Data.MembershipPlus
{
      [Serializable]
      [DataContract(IsReference = false)]
      public class Announcement : IDbEntity
      {
            /// <summary>
            /// Cache entries are keyed by ID alone, so an instance whose ID is still null has a
            /// null cache key.
            /// </summary>
            public string CacheKey { get { return ID; } }
            
            #region Property: IsPersisted
            /// <summary>
            /// Chooses the MergeChanges mode when this instance is the target: true merges only
            /// modified fields, false copies everything.
            /// </summary>
            private bool _isPersisted = false;
            [DataMember]
            public bool IsPersisted { get { return _isPersisted; } set{ _isPersisted = value; } }
            #endregion Property: IsPersisted

            #region Property: StartAutoUpdating
            /// <summary>
            /// Starts false, so a freshly constructed instance raises no modified flags until
            /// something sets this to true; ShallowCopy, NormalizeValues and the serialization
            /// constructor all end by setting it to true.
            /// </summary>
            private bool _startAutoUpdating = false;
            public bool StartAutoUpdating { get { return _startAutoUpdating; } set{ _startAutoUpdating = value; } }
            #endregion Property: StartAutoUpdating

            #region Property: UpdateIndex
            /// <summary>
            /// Starts at -1; ShallowCopy and MergeChanges do not carry it, so an instance rebuilt
            /// through the serialization constructor is back at -1.
            /// </summary>
            private int _updateIndex = -1;
            [DataMember]
            public int UpdateIndex { get { return _updateIndex; } set{ _updateIndex = value; } }
            #endregion Property: UpdateIndex

            /// <summary>
            /// Lists the ID line first and then one line for each editable field whose modified
            /// flag is set, in a fixed order; Trim drops the last line break. Example: ID "a1" with
            /// only Title changed to "Hi" gives "ID = a1\r\nModified [Title] = Hi".
            /// </summary>
            public string SignatureString
            {
                  get
                  {
                        string signature = "";

                        signature += "ID = " + ID + "\r\n"; // be it NULL or not!; 

                        if (IsDescriptionModified) signature += "Modified [Description] = " + Description + "\r\n";

                        if (IsDispOrderModified) signature += "Modified [DispOrder] = " + DispOrder + "\r\n";

                        if (IsTitleModified) signature += "Modified [Title] = " + Title + "\r\n";

                        if (IsExpireDateModified) signature += "Modified [ExpireDate] = " + ExpireDate + "\r\n";

                        if (IsLastModifiedModified) signature += "Modified [LastModified] = " + LastModified + "\r\n";

                        return signature.Trim();
                  }
            }
            
            #region Property: DistinctString
            /// <summary>
            /// Computed on first read and then cached; assigning a value, including through
            /// deserialization, replaces the cache, and later edits to Title or CreatedDate do not
            /// refresh it.
            /// </summary>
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
                  // Trimmed Title followed by CreatedDate in parentheses, e.g. a Title of "  News
                  // " yields "News (" plus the CreatedDate text plus ")".
                  return string.Format("{0} ({1})", Title.Trim(), CreatedDate);
            }

            #endregion Property: DistinctString
            
            #region Property IsEntityChanged
            /// <summary>
            /// Defaults to true, so a new instance counts as changed until UpdateChanges sets it
            /// from its change count; ShallowCopy without preserveState produces a copy where it is
            /// false.
            /// </summary>
            private bool _isEntityChanged = true;
            [DataMember]
            public bool IsEntityChanged
            {
                  get { return _isEntityChanged; }
                  set 
                  {
                        _isEntityChanged = value;
                  }
            }
            #endregion

            #region Property IsDeleted
            /// <summary>
            /// Neither ShallowCopy nor MergeChanges copies this flag, so copies and deserialized
            /// instances start with false.
            /// </summary>
            private bool _isDeleted = false;
            [DataMember]
            public bool IsDeleted
            {
                  get { return _isDeleted; }
                  set
                  {
                        _isDeleted = value;
                  }
            }
            #endregion

            /// <summary>
            /// A plain field without DataMember, so JSON serialization and ShallowCopy leave it at
            /// false on new instances.
            /// </summary>
            public bool IsOperationHandled = false;

            public Announcement() : base() { }

            /// <summary>
            /// Rebuilds the instance from the JSON bytes that GetObjectData stored under "data".
            /// IsPersisted is forced to false first so MergeChanges takes its full-copy branch,
            /// which then restores IsPersisted, the keys and every field and flag from the payload.
            /// StartAutoUpdating stays false during the copy so the setters raise no extra modified
            /// flags.
            /// </summary>
            public Announcement(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                  DataContractJsonSerializer obj = new DataContractJsonSerializer(typeof(Announcement));
                  MemoryStream aStream = new MemoryStream();
                  byte[] buff = (byte[])info.GetValue("data", typeof(byte[]));
                  aStream.Write(buff, 0, buff.Length);
                  aStream.Position = 0;
                  Announcement refObj = obj.ReadObject(aStream) as Announcement;

                  this.IsPersisted = false;
                  this.StartAutoUpdating = false;

                  Announcement.MergeChanges(refObj, this);

                  // Tracking is switched on only after the merge, so only edits made later through
                  // the setters are recorded.
                  this.StartAutoUpdating = true;
            }

            /// <summary>
            /// Stores the JSON bytes of ShallowCopy(false, false). The payload therefore has no
            /// Description and has every modified flag cleared, and an instance rebuilt from it
            /// receives a null Description and false flags.
            /// </summary>
            public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                  DataContractJsonSerializer obj = new DataContractJsonSerializer(typeof(Announcement));
                  MemoryStream aStream = new MemoryStream();
                  obj.WriteObject(aStream, ShallowCopy(false, false));
                  info.AddValue("data", aStream.ToArray(), typeof(byte[]));
            }
            #region Entity Property: ID (System.String)
            
            private string _ID = null;
            
            /// <summary>
            /// <para xml:lang="en">Id</para>
            /// </summary>
            [Editable(false), System.ComponentModel.DataAnnotations.Key]
            [DataMember(IsRequired = true)]
            public string ID
            {
                 get { return _ID; } 
                 // Changing the ID never raises a modified flag. The same holds for CreatedDate,
                 // ApplicationID, CreatedUserID and GroupID, which MergeChanges copies only into a
                 // target that is not persisted.
                 set 
                 {
                       if (_ID != value)
                       {
                            _ID = value;
                       } 
                 }   
            }
            #endregion Entity Property: ID

            #region Entity Property: CreatedDate (System.DateTime)
            
            private DateTime _CreatedDate = default(DateTime);
            
            /// <summary>
            /// <para xml:lang="en">Creation date</para>
            /// </summary>
            [Required, Editable(false)]
            [DataMember(IsRequired = true)]
            public DateTime CreatedDate
            {
                 get { return _CreatedDate; } 
                 set 
                 {
                       if (_CreatedDate != value)
                       {
                            _CreatedDate = value;
                       } 
                 }   
            }
            #endregion Entity Property: CreatedDate

            #region Entity Property: Description (System.String)
            
            private string _Description = null;
            
            /// <summary>
            /// <para xml:lang="en">Message details</para>
            /// </summary>
            [DataMember(IsRequired = true), Required, Editable(true)]
            public string Description
            {
                 get { return _Description; } 
                 set 
                 {
                       if (_Description != value)
                       {
                            _Description = value;
                            // The flag is raised only when the value really differs and tracking
                            // is on; assigning an equal value leaves the flag as it was.
                            if (StartAutoUpdating) IsDescriptionModified = true;
                       } 
                 }   
            }

            /// <summary>
            /// <para xml:lang="en">Flag indicating whether the [Description] has been modified or not.</para>
            /// </summary>
            private bool _isDescriptionModified = false;
            [DataMember]
            public bool IsDescriptionModified
            {
                  get { return _isDescriptionModified; }
                  set { _isDescriptionModified = value; }
            }
            
            /// <summary>
            /// <para xml:lang="en">Flag indicating whether the [Description] has been late-loaded or not yet.</para>
            /// </summary>
            private bool _isDescriptionLoaded = false;
            /// <summary>
            /// ShallowCopy omits Description unless allData is true, and neither ShallowCopy nor
            /// MergeChanges copies this flag; NormalizeValues sets it once Description is marked
            /// modified.
            /// </summary>
            [DataMember]
            public bool IsDescriptionLoaded
            {
                  get { return _isDescriptionLoaded; }
                  set { _isDescriptionLoaded = value; }
            }
            #endregion Entity Property: Description

            #region Entity Property: DispOrder (System.Int32)
            
            private int _DispOrder = 0;
            
            /// <summary>
            /// <para xml:lang="en">Display order</para>
            /// </summary>
            [Required, Editable(true)]
            [DataMember(IsRequired = true)]
            public int DispOrder
            {
                 get { return _DispOrder; } 
                 set 
                 {
                       if (_DispOrder != value)
                       {
                            _DispOrder = value;
                            if (StartAutoUpdating) IsDispOrderModified = true;
                       } 
                 }   
            }

            /// <summary>
            /// <para xml:lang="en">Flag indicating whether the [DispOrder] has been modified or not.</para>
            /// </summary>
            private bool _isDispOrderModified = false;
            [DataMember]
            public bool IsDispOrderModified
            {
                  get { return _isDispOrderModified; }
                  set { _isDispOrderModified = value; }
            }
            
            #endregion Entity Property: DispOrder

            #region Entity Property: Title (System.String)
            
            /// <summary>
            /// StringLength(150) is only metadata for validators; the setter itself accepts a
            /// string of any length.
            /// </summary>
            private string _Title = null;
            
            /// <summary>
            /// <para xml:lang="en">Message subject</para>
            /// </summary>
            [DataMember(IsRequired = true), Required, Editable(true), StringLength(150)]
            public string Title
            {
                 get { return _Title; } 
                 set 
                 {
                       if (_Title != value)
                       {
                            _Title = value;
                            if (StartAutoUpdating) IsTitleModified = true;
                       } 
                 }   
            }

            /// <summary>
            /// <para xml:lang="en">Flag indicating whether the [Title] has been modified or not.</para>
            /// </summary>
            private bool _isTitleModified = false;
            [DataMember]
            public bool IsTitleModified
            {
                  get { return _isTitleModified; }
                  set { _isTitleModified = value; }
            }
            
            #endregion Entity Property: Title

            #region Entity Property: ExpireDate (System.Nullable<System.DateTime>)
            
            private Nullable<DateTime> _ExpireDate = default(Nullable<DateTime>);
            
            /// <summary>
            /// <para xml:lang="en">If set, this message board will automatically deacticated at this time</para>
            /// </summary>
            [Editable(true)]
            [DataMember(IsRequired = false)]
            public Nullable<DateTime> ExpireDate
            {
                 get { return _ExpireDate; } 
                 set 
                 {
                       // Nullable comparison treats two nulls as equal and null against a value as
                       // different, so clearing a date counts as a change.
                       if (_ExpireDate != value)
                       {
                            _ExpireDate = value;
                            if (StartAutoUpdating) IsExpireDateModified = true;
                       } 
                 }   
            }

            /// <summary>
            /// <para xml:lang="en">Flag indicating whether the [ExpireDate] has been modified or not.</para>
            /// </summary>
            private bool _isExpireDateModified = false;
            [DataMember]
            public bool IsExpireDateModified
            {
                  get { return _isExpireDateModified; }
                  set { _isExpireDateModified = value; }
            }
            #endregion Entity Property: ExpireDate

            #region Entity Property: LastModified (System.Nullable<System.DateTime>)
            
            private Nullable<DateTime> _LastModified = default(Nullable<DateTime>);
            
            /// <summary>
            /// <para xml:lang="en">When the message board on a page is displayed, the users see the 'Modified Date' right before the meta header for content that was modified most recently. Date and time represents when any of the messages was modified recently within the board.</para>
            /// </summary>
            [Editable(true)]
            [DataMember(IsRequired = false)]
            public Nullable<DateTime> LastModified
            {
                 get { return _LastModified; } 
                 set 
                 {
                       if (_LastModified != value)
                       {
                            _LastModified = value;
                            if (StartAutoUpdating) IsLastModifiedModified = true;
                       } 
                 }   
            }

            /// <summary>
            /// <para xml:lang="en">Flag indicating whether the [LastModified] has been modified or not.</para>
            /// </summary>
            private bool _isLastModifiedModified = false;
            [DataMember]
            public bool IsLastModifiedModified
            {
                  get { return _isLastModifiedModified; }
                  set { _isLastModifiedModified = value; }
            }
            #endregion Entity Property: LastModified

            #region Entity Property: ApplicationID (System.String)
            
            /// <summary>
            /// Also gates Application_Ref: while this is null, that property reads as null.
            /// </summary>
            private string _ApplicationID = null;
            
            /// <summary>
            /// <para xml:lang="en">If this announcement is fo a certain application</para>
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

            #region Entity Property: CreatedUserID (System.String)
            
            private string _CreatedUserID = null;
            
            /// <summary>
            /// <para xml:lang="en">The User created this announcement</para>
            /// </summary>
            [Editable(false)]
            [DataMember(IsRequired = false)]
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
            #endregion Entity Property: CreatedUserID

            #region Entity Property: GroupID (System.String)
            
            private string _GroupID = null;
            
            /// <summary>
            /// <para xml:lang="en">[*{1, NULL}] The User-Group for which the message board is created or UserGroupID=NULL for message board for all users.</para>
            /// </summary>
            [DataMember(IsRequired = false), Editable(false)]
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
            #endregion Entity Property: GroupID

            #region Entity Reference: Application_Ref
            /// <summary>
            /// Filled either explicitly by LoadApplication_Ref through DelLoadApplication_Ref or on
            /// first read through AutoLoadApplication_Ref; the two delegates are independent, and
            /// either may be left null.
            /// </summary>
            Application_ _Application_Ref = null;
            
            public System.Func<Application_> DelLoadApplication_Ref = null;
            public System.Func<Application_> AutoLoadApplication_Ref = null;
            
            [DataMember] 
            public Application_ Application_Ref
            {
                 get 
                 { 
                       // With no ApplicationID the getter returns null, even if a reference object
                       // was assigned through the setter.
                       if (ApplicationID == null) 
                             return null;

                       // Loads only while the cached reference is null; if the delegate returns
                       // null, the next read calls it again.
                       if (_Application_Ref == null && AutoLoadApplication_Ref != null)
                             _Application_Ref = AutoLoadApplication_Ref();

                       return _Application_Ref; 
                 }
                 set { _Application_Ref = value; }
            }
            
            /// <summary>
            /// Does nothing when the key is null or a reference is already held, so it never
            /// replaces a cached object; unlike the getter it uses DelLoadApplication_Ref.
            /// </summary>
            public void LoadApplication_Ref()
            {
                  if (ApplicationID == null || _Application_Ref != null)
                        return;
                       
                  if (DelLoadApplication_Ref != null)
                        _Application_Ref = DelLoadApplication_Ref();
            }
            #endregion Entity Reference: Application_Ref

            #region Entity Reference: UserGroupRef
            UserGroup _UserGroupRef = null;
            
            public System.Func<UserGroup> DelLoadUserGroupRef = null;
            public System.Func<UserGroup> AutoLoadUserGroupRef = null;
            
            [DataMember] 
            public UserGroup UserGroupRef
            {
                 get 
                 { 
                       // Same pattern as Application_Ref, keyed on GroupID and loaded by
                       // AutoLoadUserGroupRef.
                       if (GroupID == null) 
                             return null;

                       if (_UserGroupRef == null && AutoLoadUserGroupRef != null)
                             _UserGroupRef = AutoLoadUserGroupRef();

                       return _UserGroupRef; 
                 }
                 set { _UserGroupRef = value; }
            }
            
            /// <summary>
            /// Uses DelLoadUserGroupRef and keeps any UserGroup already cached.
            /// </summary>
            public void LoadUserGroupRef()
            {
                  if (GroupID == null || _UserGroupRef != null)
                        return;
                       
                  if (DelLoadUserGroupRef != null)
                        _UserGroupRef = DelLoadUserGroupRef();
            }
            #endregion Entity Reference: UserGroupRef

            #region Entity Reference: UserRef
            User _UserRef = null;
            
            public System.Func<User> DelLoadUserRef = null;
            public System.Func<User> AutoLoadUserRef = null;
            
            [DataMember] 
            public User UserRef
            {
                 get 
                 { 
                       // Same pattern as Application_Ref, keyed on CreatedUserID and loaded by
                       // AutoLoadUserRef.
                       if (CreatedUserID == null) 
                             return null;

                       if (_UserRef == null && AutoLoadUserRef != null)
                             _UserRef = AutoLoadUserRef();

                       return _UserRef; 
                 }
                 set { _UserRef = value; }
            }
            
            /// <summary>
            /// Uses DelLoadUserRef and keeps any User already cached.
            /// </summary>
            public void LoadUserRef()
            {
                  if (CreatedUserID == null || _UserRef != null)
                        return;
                       
                  if (DelLoadUserRef != null)
                        _UserRef = DelLoadUserRef();
            }
            #endregion Entity Reference: UserRef

            /// <summary>
            /// Compares ID only, and field values are ignored; two instances whose IDs are both
            /// null count as identical.
            /// </summary>
            public bool IsEntityIdentical(Announcement other)
            {
                  if (other == null) return false;
                  if (ID != other.ID) return false;
                  return true;
            }

            /// <summary>
            /// The same test as IsEntityIdentical: equality of ID alone, with a null argument
            /// giving false.
            /// </summary>
            public bool IsEntityTheSame(Announcement other)
            {
                  if (other == null) return false;
                  return ID == other.ID;
            }

            /// <summary>
            /// Dereferences both arguments, so neither may be null. A persisted target receives a
            /// field only when from marks it modified and to does not, so edits already pending on
            /// to win. For example, if both changed Title, to keeps its own Title, while a
            /// Description change made only in from is copied and flagged. An unpersisted target
            /// receives every key, value and flag, including IsPersisted. Neither mode touches
            /// IsEntityChanged, IsDescriptionLoaded, IsDeleted or the loaded references.
            /// </summary>
            public static void MergeChanges(Announcement from, Announcement to)
            {
                  if (to.IsPersisted == true)
                  {
                        if (from.IsDescriptionModified == true && to.IsDescriptionModified == false) 
                        { 
                              to.Description = from.Description; 
                              // The flag is set explicitly because the setter raises it only while
                              // to.StartAutoUpdating is true.
                              to.IsDescriptionModified = true;
                        }
                  
                        if (from.IsDispOrderModified == true && to.IsDispOrderModified == false) 
                        { 
                              to.DispOrder = from.DispOrder; 
                              to.IsDispOrderModified = true;
                        }
                  
                        if (from.IsTitleModified == true && to.IsTitleModified == false) 
                        { 
                              to.Title = from.Title; 
                              to.IsTitleModified = true;
                        }
                  
                        if (from.IsExpireDateModified == true && to.IsExpireDateModified == false) 
                        { 
                              to.ExpireDate = from.ExpireDate; 
                              to.IsExpireDateModified = true;
                        }
                  
                        if (from.IsLastModifiedModified == true && to.IsLastModifiedModified == false) 
                        { 
                              to.LastModified = from.LastModified; 
                              to.IsLastModifiedModified = true;
                        }
                  }
                  else
                  {
                        // Each flag is assigned after its value, so a flag the setter raised while
                        // to.StartAutoUpdating was on is overwritten with the flag from from.
                        to.IsPersisted = from.IsPersisted;
                        to.ID = from.ID;
                        to.CreatedDate = from.CreatedDate;
                        to.Description = from.Description;
                        to.IsDescriptionModified = from.IsDescriptionModified;
                        to.DispOrder = from.DispOrder;
                        to.IsDispOrderModified = from.IsDispOrderModified;
                        to.Title = from.Title;
                        to.IsTitleModified = from.IsTitleModified;
                        to.ExpireDate = from.ExpireDate;
                        to.IsExpireDateModified = from.IsExpireDateModified;
                        to.LastModified = from.LastModified;
                        to.IsLastModifiedModified = from.IsLastModifiedModified;
                        to.ApplicationID = from.ApplicationID;
                        to.CreatedUserID = from.CreatedUserID;
                        to.GroupID = from.GroupID;                  }
            }
            
            /// <summary>
            /// Copies each editable field that differs from newdata, marks it modified and counts
            /// it; ID, CreatedDate and the foreign keys are not compared. Flags that are already
            /// set are never cleared here.
            /// </summary>
            public void UpdateChanges(Announcement newdata)
            {
                  int numChanges = 0;
                  
                  if (Description != newdata.Description) 
                  { 
                        Description = newdata.Description; 
                        IsDescriptionModified = true;
                        numChanges++;
                  }
                  
                  if (DispOrder != newdata.DispOrder) 
                  { 
                        DispOrder = newdata.DispOrder; 
                        IsDispOrderModified = true;
                        numChanges++;
                  }
                  
                  if (Title != newdata.Title) 
                  { 
                        Title = newdata.Title; 
                        IsTitleModified = true;
                        numChanges++;
                  }
                  
                  if (ExpireDate != newdata.ExpireDate) 
                  { 
                        ExpireDate = newdata.ExpireDate; 
                        IsExpireDateModified = true;
                        numChanges++;
                  }
                  
                  if (LastModified != newdata.LastModified) 
                  { 
                        LastModified = newdata.LastModified; 
                        IsLastModifiedModified = true;
                        numChanges++;
                  }
                  // Reflects only this call. For example, a differing Title and DispOrder give a
                  // count of 2 and true, while identical data gives false even if earlier modified
                  // flags are still set.
                  IsEntityChanged = (numChanges > 0);
            }
            
            /// <summary>
            /// Turns tracking off so that replacing a null Description or Title with an empty
            /// string raises no modified flag, then switches tracking on at the end whatever its
            /// earlier value was.
            /// </summary>
            public void NormalizeValues()
            {
                  StartAutoUpdating = false;

                  if (Description == null) Description = "";
                  
                  if (Title == null) Title = "";
                  // Only raises IsEntityChanged: a false value becomes true if any modified flag
                  // is set, and true is never reset.
                  if (IsEntityChanged == false)
                        IsEntityChanged = (IsDescriptionModified || IsDispOrderModified || IsTitleModified || IsExpireDateModified || IsLastModifiedModified);
                  // A Description marked modified is also marked loaded; this method never does
                  // the reverse.
                  if (IsDescriptionModified && !IsDescriptionLoaded) 
                        IsDescriptionLoaded = true;
                  StartAutoUpdating = true;
            }

            /// <summary>
            /// The interface form never copies Description, because allData is false.
            /// </summary>
            IDbEntity IDbEntity.ShallowCopy(bool preserveState)
            {
                  return ShallowCopy(false, preserveState);
            } 

            /// <summary>
            /// Builds a new instance with tracking off, so the assignments raise no flags.
            /// Description and its flag are copied only when allData is true. The modified flags
            /// and IsEntityChanged come from this instance only when preserveState is true and are
            /// false otherwise. IsPersisted is copied in every case; IsDescriptionLoaded,
            /// IsDeleted, UpdateIndex and the loaded references are not.
            /// </summary>
            public Announcement ShallowCopy(bool allData = false, bool preserveState = false)
            {
                  Announcement newObj = new Announcement();
                  
                  newObj.StartAutoUpdating = false;
                  
                  newObj.ID = this.ID;
                  newObj.CreatedDate = this.CreatedDate;
                  newObj.DispOrder = this.DispOrder;
                  if (preserveState == true) newObj.IsDispOrderModified = this.IsDispOrderModified;
                  else newObj.IsDispOrderModified = false;
                  newObj.Title = this.Title;
                  if (preserveState == true) newObj.IsTitleModified = this.IsTitleModified;
                  else newObj.IsTitleModified = false;
                  newObj.ExpireDate = this.ExpireDate;
                  if (preserveState == true) newObj.IsExpireDateModified = this.IsExpireDateModified;
                  else newObj.IsExpireDateModified = false;
                  newObj.LastModified = this.LastModified;
                  if (preserveState == true) newObj.IsLastModifiedModified = this.IsLastModifiedModified;
                  else newObj.IsLastModifiedModified = false;
                  newObj.ApplicationID = this.ApplicationID;
                  newObj.CreatedUserID = this.CreatedUserID;
                  newObj.GroupID = this.GroupID;
                  
                  if (allData == true)
                  {
                        newObj.Description = this.Description;
                        if (preserveState == true) newObj.IsDescriptionModified = this.IsDescriptionModified;
                        else newObj.IsDescriptionModified = false;
                  }
                  // Computed from this instance and stored on the copy, so the copy's lazy getter
                  // finds its cache already filled.
                  newObj.DistinctString = GetDistinctString(true);

                  newObj.IsPersisted = this.IsPersisted;
                  if (preserveState == true) newObj.IsEntityChanged = this.IsEntityChanged;
                  else newObj.IsEntityChanged = false;
                  newObj.StartAutoUpdating = true;
                  return newObj;
            }
            
            /// <summary>
            /// Lists every column except Description and marks each editable one as modified or
            /// unchanged; null dates and foreign keys print as null.
            /// </summary>
            public override string ToString()
            {
                  System.Text.StringBuilder sb = new System.Text.StringBuilder();
                  
                  sb.Append("\r\n----===== [[Announcement]] =====----\r\n" +
                        "  ID = '" + ID + "'");
                  sb.Append(" (natural id)");
                  sb.Append("\r\n  CreatedDate = " + CreatedDate + "\r\n" +
                        "  DispOrder = " + DispOrder);
                  if (IsDispOrderModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n  Title = '" + Title + "'");
                  if (IsTitleModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n  ExpireDate = " + (ExpireDate == null ? "null" : ExpireDate.Value.ToString()));
                  if (IsExpireDateModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n  LastModified = " + (LastModified == null ? "null" : LastModified.Value.ToString()));
                  if (IsLastModifiedModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
                  sb.Append("\r\n  ApplicationID = '" + (ApplicationID == null ? "null" : ApplicationID) + "'" +
                        "\r\n  CreatedUserID = '" + (CreatedUserID == null ? "null" : CreatedUserID) + "'" +
                        "\r\n  GroupID = '" + (GroupID == null ? "null" : GroupID) + "'\r\n");      
                  return sb.ToString();
            }
            
      }
}
