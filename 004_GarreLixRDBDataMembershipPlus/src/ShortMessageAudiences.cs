/*
 * Defines a message-audience row keyed by the pair MsgID and UserID, a page that holds such rows,
 * and a result that carries a saved or conflicting row. Only VoteCount and LockIt are editable.
 * Their setters raise a per-field Modified flag only while StartAutoUpdating is true, so the
 * constructor, ShallowCopy and NormalizeValues turn it off while they assign values. MergeChanges
 * and UpdateChanges fold one instance's values into another, guided by these flags and by
 * IsPersisted. GetObjectData and the constructor taking SerializationInfo carry the entity as JSON
 * bytes stored under the name "data". The related ShortMessage and User are loaded lazily through
 * delegate fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// One page of audience rows; Index_ is zero-based and PageNumber is derived from it.
    /// </summary>
    [Serializable, DataContract]
    public class ShortMessageAudiencePage
    {
        private int _index = 0;

        public ShortMessageAudiencePage(int idx) { _index = idx;  }

        [DataMember]
        public int Index_
        {
            get { return _index; }
            set { _index = value; }
        }

        [DataMember]
        public string PageNumber
        {
            // Index_ 0 gives "1" and Index_ 4 gives "5"; the empty setter discards any assigned
            // value, so the number always follows Index_.
            get { return (Index_ + 1).ToString(); }
            set { return; }
        }

        private ShortMessageAudience _FirstItem;
        [DataMember]
        public ShortMessageAudience FirstItem
        {
            get { return _FirstItem; }
            set { _FirstItem = value; }
        }

        private ShortMessageAudience _LastItem;
        [DataMember]
        public ShortMessageAudience LastItem
        {
            get { return _LastItem; }
            set { _LastItem = value; }
        }

        private bool _IsLastPage;
        [DataMember]
        public bool IsLastPage
        {
            get { return _IsLastPage; }
            set { _IsLastPage = value; }
        }

        /// <summary>
        /// Items carries no DataMember, so data-contract serializers write only the index, page
        /// number, first and last items and the last-page flag, never the rows.
        /// </summary>
        private List<ShortMessageAudience> _Items;
        public List<ShortMessageAudience> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }

    }

    /// <summary>
    /// Field edits are tracked per field, and the entity-level IsEntityChanged flag is derived from
    /// those field flags.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ShortMessageAudience : IDbEntity
    {
        /// <summary>
        /// A null id concatenates as empty, so a row with MsgID "m1" and no UserID gives "m1:".
        /// </summary>
        public string CacheKey { get { return MsgID + ":" + UserID; } }
        [DataMember]
        public bool IsPersisted
        {
            get { return _isPersisted; }
            set { _isPersisted = value; }
        }
        private bool _isPersisted = false;
        /// <summary>
        /// This gate is false on a new instance and is not a data member, so assignments made right
        /// after construction never raise the Modified flags.
        /// </summary>
        public bool StartAutoUpdating
        {
            get { return _startAutoUpdating; }
            set { _startAutoUpdating = value; }
        }
        private bool _startAutoUpdating = false;

        [DataMember]
        public int UpdateIndex
        {
            get { return _updateIndex; }
            set { _updateIndex = value; }
        }
        private int _updateIndex = -1;

        /// <summary>
        /// Lists only the modified fields; with VoteCount 3 modified and LockIt unchanged the text
        /// ends "Modified [VoteCount] = 3", and Trim drops the trailing line break.
        /// </summary>
        public string SignatureString
        {
            get
            {
                string result = "";
                result += "MsgID = " + MsgID + "\r\n";
                result += "UserID = " + UserID + "\r\n";
                if (IsVoteCountModified)
                    result += "Modified [VoteCount] = " + VoteCount + "\r\n";
                if (IsLockItModified)
                    result += "Modified [LockIt] = " + LockIt + "\r\n";

                return result.Trim();
            }
        }

        [DataMember]
        public string DistinctString
        {
            get
            {
                // Computed once and cached, so later changes to MsgID or UserID don't refresh it;
                // an assigned value replaces the cache.
                if (_distinctString == null)
                    _distinctString = GetDistinctString(true);
                return _distinctString; ;

            }
            set { _distinctString = value; }
        }
        private string _distinctString = null;

        private string GetDistinctString(bool ShowPathInfo)
        {
                // Trim is called on both ids, so a null MsgID or UserID throws here; the
                // ShowPathInfo flag does not change the output.
                return string.Format("MsgID = {0}, UserID = {1}", MsgID.Trim(), UserID.Trim());
        }

        [DataMember]
        public bool IsEntityChanged
        {
            get { return _isEntityChanged; }
            set { _isEntityChanged = value; }
        }
        /// <summary>
        /// Starts true, so a new row counts as changed until ShallowCopy without preserveState or
        /// UpdateChanges with no differences sets it false.
        /// </summary>
        private bool _isEntityChanged = true;
        [DataMember]
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }
        private bool _isDeleted = false;

        public bool IsOperationHandled = false;


        private string _MsgID = null;
        private string _UserID = null;


        private int _VoteCount = 0;
        [DataMember]
        public bool IsVoteCountModified
        {
            get { return _isVoteCountModified; }
            set { _isVoteCountModified = value; }
        }
        private bool _isVoteCountModified = false;

        private Nullable<bool> _LockIt = null;
        [DataMember]
        public bool IsLockItModified
        {
            get { return _isLockItModified; }
            set { _isLockItModified = value; }
        }
        private bool _isLockItModified = false;


        private ShortMessage _ShortMessageRef = null;
        /// <summary>
        /// Only LoadShortMessageRef calls this loader, while the property getter uses
        /// AutoLoadShortMessageRef.
        /// </summary>
        public Func<ShortMessage> DelLoadShortMessageRef = null;

        [DataMember]
        public ShortMessage ShortMessageRef
        {
            get
            {
                // If the loader returns null, it runs again on the next read.
                if (_ShortMessageRef == null && AutoLoadShortMessageRef != null)
                    _ShortMessageRef = AutoLoadShortMessageRef();
                return _ShortMessageRef;
            }
            set
            {
                _ShortMessageRef = value;
            }
        }
        public void LoadShortMessageRef()
        {
            // Does nothing once a reference is set, whether it came from loading or from the
            // setter.
            if (_ShortMessageRef != null) return;
            if (DelLoadShortMessageRef != null)
                _ShortMessageRef = DelLoadShortMessageRef();
        }//LoadShortMessageRef()
                        
        public Func<ShortMessage> AutoLoadShortMessageRef = null;

        private User _UserRef = null;
        /// <summary>
        /// Same split as for ShortMessageRef: LoadUserRef uses this delegate and the UserRef getter
        /// uses AutoLoadUserRef.
        /// </summary>
        public Func<User> DelLoadUserRef = null;

        [DataMember]
        public User UserRef
        {
            get
            {
                if (_UserRef == null && AutoLoadUserRef != null)
                    _UserRef = AutoLoadUserRef();
                return _UserRef;
            }
            set
            {
                _UserRef = value;
            }
        }
        public void LoadUserRef()
        {
            if (_UserRef != null) return;
            if (DelLoadUserRef != null)
                _UserRef = DelLoadUserRef();
        }//LoadUserRef()
                        
        public Func<User> AutoLoadUserRef = null;


        public ShortMessageAudience()
        {
        } // constructor

        /// <summary>
        /// Decodes the JSON bytes into a temporary instance and copies it into this one.
        /// IsPersisted is set false first so that MergeChanges takes its copy-everything branch,
        /// which then copies IsPersisted from the decoded data. Setters run with the gate off, and
        /// the gate is turned on at the end.
        /// </summary>
        public ShortMessageAudience(SerializationInfo info, StreamingContext context)
        {
            System.Runtime.Serialization.Json.DataContractJsonSerializer json = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ShortMessageAudience));
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            byte[] data = (byte[])info.GetValue("data", typeof(byte[]));
            mem.Write(data, 0, data.Length);
            mem.Position = 0;

            ShortMessageAudience s = json.ReadObject(mem) as ShortMessageAudience;

            IsPersisted = false;
            StartAutoUpdating = false;
            MergeChanges(s, this);
            StartAutoUpdating = true;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            System.Runtime.Serialization.Json.DataContractJsonSerializer json = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ShortMessageAudience));
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            // The copy uses preserveState false, so the Modified flags and IsEntityChanged are
            // written as false. ShortMessageRef and UserRef are not copied, so they are written as
            // null.
            json.WriteObject(mem, ShallowCopy());

            info.AddValue("data", mem.ToArray(), typeof(byte[]));

            return;
        }
                       
              



      
        /// <summary>
        /// The key setters never raise a Modified flag, so key changes don't show in
        /// SignatureString, MergeChanges or UpdateChanges.
        /// </summary>
        [DataMember(IsRequired = true), Editable(false), Key]
        public string MsgID
        {
            get { return _MsgID; }
            set
            {
                if (_MsgID != value) { _MsgID = value; }
            }
        }
              
        [DataMember(IsRequired = true), Editable(false), Key]
        public string UserID
        {
            get { return _UserID; }
            set
            {
                if (_UserID != value) { _UserID = value; }
            }
        }

        [DataMember(IsRequired = true), Editable(true), Required]
        public int VoteCount
        {
            get { return _VoteCount; }
            set
            {
                // Assigning an equal value does nothing; changing 2 to 5 raises
                // IsVoteCountModified only while StartAutoUpdating is true.
                if (_VoteCount != value)
                {
                    _VoteCount = value;
                    if (StartAutoUpdating) IsVoteCountModified = true;
                }//if
            }
        }
                      


        [DataMember(IsRequired = false), Editable(true)]
        public Nullable<bool> LockIt
        {
            get { return _LockIt; }
            set
            {
                // Lifted nullable comparison: null to false counts as a change, and null to null
                // does not.
                if (_LockIt != value)
                {
                    _LockIt = value;
                    if (StartAutoUpdating) IsLockItModified = true;
                }//if
            }
        }
                


        /// <summary>
        /// Both ids are compared with string equality, so the comparison is case-sensitive and two
        /// null ids match.
        /// </summary>
        public bool IsEntityIdentical(ShortMessageAudience other)
        {
            if (other == null) return false;
            if (MsgID != other.MsgID) return false;
            if (UserID != other.UserID) return false;
            return true;

        } // IsEntityIdentical


        public bool IsEntityTheSame(ShortMessageAudience other)
        {
            if (other == null) return false;
            return
                 this.MsgID == other.MsgID &&
                 this.UserID == other.UserID
;
        } // IsEntityTheSame



        /// <summary>
        /// When the target is persisted, it takes only the fields the source modified that the
        /// target has not, so the target's own edits win. For example, a source with VoteCount 5
        /// (modified) changes a target holding 2 (unmodified) to 5 and flags it, but leaves a
        /// modified target at 2. An unpersisted target takes every value and flag. A null argument
        /// throws.
        /// </summary>
        public static void MergeChanges(ShortMessageAudience from, ShortMessageAudience to)
        {
            if (to.IsPersisted)
            {
                if (from.IsVoteCountModified && !to.IsVoteCountModified)
                {
                    to.VoteCount         = from.VoteCount        ;
                    to.IsVoteCountModified = true;
                }
                if (from.IsLockItModified && !to.IsLockItModified)
                {
                    to.LockIt            = from.LockIt           ;
                    to.IsLockItModified = true;
                }
            }//if
            else
            {
                // allow everything
                to.IsPersisted       = from.IsPersisted      ;
                // Keys are copied only in this branch, so a persisted target keeps its own MsgID
                // and UserID.
                to.MsgID             = from.MsgID            ;
                to.UserID            = from.UserID           ;
                to.VoteCount         = from.VoteCount        ;
                to.IsVoteCountModified = from.IsVoteCountModified;
                to.LockIt            = from.LockIt           ;
                to.IsLockItModified = from.IsLockItModified;
            }
        }//MergeChanges





        /// <summary>
        /// Compares values directly and ignores the source's Modified flags. A differing VoteCount
        /// or LockIt is copied and flagged. IsEntityChanged is then set from the count of
        /// differences, so a call with no differences clears it even if it was true. A null newdata
        /// throws.
        /// </summary>
        public void UpdateChanges(ShortMessageAudience newdata)
        {
            int changes = 0;
            if (this.VoteCount != newdata.VoteCount)
            {
                this.VoteCount = newdata.VoteCount;
                this.IsVoteCountModified = true;
                changes++;
            }
            if (this.LockIt != newdata.LockIt)
            {
                this.LockIt = newdata.LockIt;
                this.IsLockItModified = true;
                changes++;
            }
            this.IsEntityChanged = changes > 0;

        }//UpdateChanges



        public void NormalizeValues()
        {
            StartAutoUpdating = false;
            // Can only raise IsEntityChanged from the field flags, never clear it. The gate ends
            // up true whatever it was before the call.
            if (!IsEntityChanged)
                IsEntityChanged = IsVoteCountModified || IsLockItModified;
            StartAutoUpdating = true;
        } // NormalizeValues

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            // allData stays at its default.
            return ShallowCopy(preserveState: preserveState);
        } // ShallowCopy

            /// <summary>
            /// Copies the keys, values and IsPersisted, and takes the flags only when preserveState
            /// is true. allData doesn't affect the copy. The references, loaders and UpdateIndex
            /// are not copied. DistinctString is rebuilt from the current keys, so null ids throw.
            /// The copy is returned with StartAutoUpdating on.
            /// </summary>
            public ShortMessageAudience ShallowCopy(bool allData = false, bool preserveState = false)
        {
            var result = new ShortMessageAudience();
            result.StartAutoUpdating = false;
            result.MsgID                = MsgID;
            result.UserID               = UserID;
            result.VoteCount            = VoteCount;
                                        if (preserveState) result.IsVoteCountModified = IsVoteCountModified; else result.IsVoteCountModified = false;
            result.LockIt               = LockIt;
                                        if (preserveState) result.IsLockItModified = IsLockItModified; else result.IsLockItModified = false;
            result.DistinctString       = this.GetDistinctString(ShowPathInfo: false);
            result.IsPersisted = this.IsPersisted;

            if (preserveState) result.IsEntityChanged = this.IsEntityChanged; else result.IsEntityChanged = false;
            result.StartAutoUpdating = true;
            return result;
        }//ShallowCopy
        public override string ToString()
        {
            StringBuilder info = new StringBuilder();
            info.Append("\r\n----===== [[ShortMessageAudience]] =====----");
            info.Append("\r\n  MsgID = '" + MsgID + "'");
            info.Append(" (natural id)");
            info.Append("\r\n  UserID = '" + UserID + "'");
            info.Append(" (natural id)");
            info.Append("\r\n  VoteCount = " + VoteCount);
            if (IsVoteCountModified)
                info.Append(" (modified)"); else info.Append(" (unchanged)");
            // A null LockIt prints as "null"; other values use the bool's ToString.
            info.Append("\r\n  LockIt = " + (LockIt == null ? "null" : LockIt.ToString()));
            if (IsLockItModified)
                info.Append(" (modified)"); else info.Append(" (unchanged)");

            info.Append("\r\n");

            return info.ToString();
        }

    } // ShortMessageAudience

    /// <summary>
    /// Carries two status values together with the updated item and the conflicting item.
    /// </summary>
    [Serializable, DataContract]
    public class ShortMessageAudienceUpdateResult : IUpdateResult
    {
        [DataMember]
        public int OpStatus
        {
            get { return _opStatus; }
            set { _opStatus = value; }
        }
        private int _opStatus = 0;
        [DataMember]
        public int RelatedOpStatus
        {
            get { return _relatedOpStatus; }
            set { _relatedOpStatus = value; }
        }
        private int _relatedOpStatus = 0;
        private ShortMessageAudience _UpdatedItem;
        [DataMember]
        public ShortMessageAudience UpdatedItem
        {
            get { return _UpdatedItem; }
            set { _UpdatedItem = value; }
        }
        private ShortMessageAudience _ConflictItem;
        [DataMember]
        public ShortMessageAudience ConflictItem
        {
            get { return _ConflictItem; }
            set { _ConflictItem = value; }
        }

        public string EntityInfo
        {
            // "NULL" when there is no updated item; otherwise the multi-line text from
            // ShortMessageAudience.ToString.
            get { return (UpdatedItem == null ? "NULL" : UpdatedItem.ToString()); }
        }


        // ctor
        public ShortMessageAudienceUpdateResult() { }
    } // ShortMessageAudienceUpdateResult


} // GarreLix.RDB.Data.MembershipPlus
