/*
 * Defines a data-contract entity for a user-group kind, with an integer key, a required KindName
 * and an editable KindLabel, plus a page holder for it and an update-result wrapper. Only
 * KindLabel is change-tracked: its setter raises IsKindLabelModified while StartAutoUpdating is
 * true. MergeChanges, UpdateChanges, NormalizeValues and ShallowCopy either read that flag or
 * switch StartAutoUpdating off so their own assignments do not raise it. GetObjectData stores a
 * JSON form of a ShallowCopy under "data", and the (SerializationInfo, StreamingContext)
 * constructor reads those bytes back and merges them into the new instance.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Runtime.Serialization.Json;

//=================================================
//[Database Entity Representing Business Objects]

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Only the zero-based index, the first and last items and the last-page flag belong to the
    /// data contract, because Items carries no DataMember and is left out when serialized.
    /// </summary>
    [Serializable][DataContract()]
    public class UserGroupTypePage
    {
        private int _index = 0;

        /// <summary>
        /// idx is zero-based; PageNumber reports it plus one.
        /// </summary>
        public UserGroupTypePage(int idx){
            _index = idx;
        }

        [DataMember()]
        public int Index_
        {
            get { return _index; }
            set { _index = value; }
        }

        [DataMember()]
        public string PageNumber
        {
            // Index_ 0 gives "1". The setter discards its value, so PageNumber always follows
            // Index_, even after deserialization.
            get { return (Index_ + 1).ToString(); }
            set { }
        }

        private UserGroupType _firstItem;
        [DataMember()]
        public UserGroupType FirstItem
        {
            get { return _firstItem; }
            set { _firstItem = value; }
        }

        private UserGroupType _lastItem;
        [DataMember()]
        public UserGroupType LastItem
        {
            get { return _lastItem; }
            set { _lastItem = value; }
        }

        private bool _isLastPage;
        [DataMember()]
        public bool IsLastPage
        {
            get { return _isLastPage; }
            set { _isLastPage = value; }
        }

        private List<UserGroupType> _items;
        public List<UserGroupType> Items
        {
            get { return _items; }
            set { _items = value; }
        }
    }

    [Serializable][DataContract()]
    public partial class UserGroupType : IDbEntity
    {
        public string CacheKey
        {
            // ID 7 gives the key "7".
            get { return ID.ToString(); }
        }

        bool _isPersisted = false;
        [DataMember()]
        public bool IsPersisted
        {
            get { return _isPersisted; }
            set { _isPersisted = value; }
        }

        bool _startAutoUpdating = false;
        /// <summary>
        /// Defaults to false and has no DataMember, so on an instance made with the parameterless
        /// constructor, setting KindLabel does not raise IsKindLabelModified until this is turned
        /// on.
        /// </summary>
        public bool StartAutoUpdating
        {
            get { return _startAutoUpdating; }
            set { _startAutoUpdating = value; }
        }

        int _updateIndex = -1;
        [DataMember()]
        public int UpdateIndex
        {
            get { return _updateIndex; }
            set { _updateIndex = value; }
        }

        public string SignatureString
        {
            get
            {
                // With ID 3 and a modified label "Admins" the result is "ID = 3\r\nModified
                // [KindLabel] = Admins"; Trim removes the trailing line break.
                string rtval = "";
                rtval += "ID = " + ID + "\r\n";
                if (IsKindLabelModified) rtval += "Modified [KindLabel] = " + KindLabel + "\r\n";

                return rtval.Trim();
            }

        }

        string _distinctString = null;
        [DataMember()]
        public string DistinctString
        {
            get
            {
                // Computed once and cached, so later KindName changes are not reflected. KindName
                // must be non-null on the first read, since Trim is called on it.
                if (_distinctString == null) _distinctString = GetDistinctString(true);
                return _distinctString;
            }
            set
            {
                _distinctString = value;
            }
        }

        string GetDistinctString(bool ShowPathInfo)
        {
            return String.Format("{0}", KindName.Trim());
        }

        /// <summary>
        /// Starts true, so a new entity counts as changed until UpdateChanges or ShallowCopy
        /// without preserveState sets it otherwise.
        /// </summary>
        bool _isEntityChanged = true;
        [DataMember()]
        public bool IsEntityChanged
        {
            get { return _isEntityChanged; }
            set { _isEntityChanged = value; }
        }

        bool _isDeleted = false;
        [DataMember()]
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        /// <summary>
        /// Public field without DataMember, so it is not part of the data contract.
        /// </summary>
        public bool IsOperationHandled = false;
    }

    public partial class UserGroupType : IDbEntity
    {
        public UserGroupType() {
        }

        public UserGroupType(SerializationInfo info, StreamingContext context) {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UserGroupType));
            MemoryStream stream = new MemoryStream();
            // Expects a byte array under "data", as written by GetObjectData.
            byte[] buff = (byte[])info.GetValue("data", typeof(byte[]));
            stream.Write(buff, 0, buff.Length);
            stream.Position = 0;

            UserGroupType order = ser.ReadObject(stream) as UserGroupType;
            // Clearing IsPersisted first makes MergeChanges take its copy-everything branch. With
            // StartAutoUpdating off, the KindLabel assignment does not raise the modified flag,
            // which is copied from the stored data instead.
            IsPersisted = false;
            StartAutoUpdating = false;
            MergeChanges(order, this);
            StartAutoUpdating = true;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UserGroupType));
            MemoryStream stream = new MemoryStream();
            // ShallowCopy runs with preserveState false here, so the stored data has
            // IsKindLabelModified and IsEntityChanged cleared; an entity with an edited label
            // comes back from a round trip marked unmodified.
            ser.WriteObject(stream, this.ShallowCopy());
            info.AddValue("data", stream.ToArray(), typeof(byte[]));
        }
    }

    public partial class UserGroupType : IDbEntity
    {
        //=============//
        // Key Columns //
        //=============//
        int _ID = 0;

        [Key()]
        [DataMember(IsRequired = true)]
        [Required()]
        [Editable(false)]
        public int ID
        {
            get { return _ID; }
            set
            {
                // Assigns only on a real change and raises no flag; the key is not change-tracked.
                if (_ID != value)
                {
                    _ID = value;
                }
            }
        }

        //=================//
        // Simple Columns: //
        //=================//

        string _KindName = null;
        [Required()]
        [Editable(false)]
        [StringLength(50)]
        [DataMember(IsRequired = true)]
        public string KindName
        {
            get { return _KindName; }
            set
            {
                // KindName is not change-tracked; only KindLabel is.
                if (_KindName != value)
                {
                    _KindName = value;
                }
            }
        }

        string _KindLabel = null;
        [StringLength(100)]
        [DataMember(IsRequired = false)]
        [Editable(true)]
        public string KindLabel
        {
            get { return _KindLabel; }
            set
            {
                // The flag is raised only when the value differs and StartAutoUpdating is true.
                // Nothing here clears it again except direct assignment.
                if (_KindLabel != value)
                {
                    _KindLabel = value;
                    if (StartAutoUpdating) IsKindLabelModified = true;
                }
            }
        }

        bool _isKindLabelModified = false;
        [DataMember()]
        public bool IsKindLabelModified
        {
            get { return _isKindLabelModified; }
            set { _isKindLabelModified = value; }
        }

        //==============================//
        // Collabration With Other Sets //
        //==============================//

        UserGroupSet _UserGroups = null;
        [DataMember()]
        public UserGroupSet UserGroups
        {
            get
            {
                // Creates an empty set on first read, so this getter never returns null, even
                // after null was assigned.
                if (_UserGroups == null) _UserGroups = new UserGroupSet();
                return _UserGroups;
            }
            set { _UserGroups = value; }
        }

        // Extra relations...

        IEnumerable<UserGroup> _UserGroupEnum;
        public IEnumerable<UserGroup> UserGroupEnum
        {
            get { return _UserGroupEnum; }
            set { _UserGroupEnum = value; }
        }

        UserGroup[] _ChangedUserGroups;
        [DataMember()]
        public UserGroup[] ChangedUserGroups
        {
            get { return _ChangedUserGroups; }
            set { _ChangedUserGroups = value; }
        }
    }  

    public partial class UserGroupType : IDbEntity
    {
        public bool IsEntityIdentical(UserGroupType other) {
            // Both this method and IsEntityTheSame compare only ID; a null argument gives false.
            if (other == null) return false;

            if (ID != other.ID) return false;

            return true;
        }

        public bool IsEntityTheSame(UserGroupType other) {
            if (other == null) return false;

            return ID == other.ID;        
        }

        //the items whose properties are changes are supposed to be from an independant UserGroupType set
        public static void MergeChanges(UserGroupType from, UserGroupType to) {

            // For a persisted target, only the label is pulled in, and only when the source edited
            // it and the target did not, so the target's own edit wins. An unpersisted target is
            // overwritten with every field and the source's persisted state.
            if (to.IsPersisted)
            {
                if (from.IsKindLabelModified && !to.IsKindLabelModified)
                {
                    to.KindLabel = from.KindLabel;
                    to.IsKindLabelModified = true;
                }

            }
            else
            {
                to.IsPersisted = from.IsPersisted;

                to.ID = from.ID;
                to.KindName = from.KindName;
                to.KindLabel = from.KindLabel;
                to.IsKindLabelModified = from.IsKindLabelModified;
            }
        }

        public void UpdateChanges(UserGroupType newdata) {
            int ChangeStack = 0;

            // Returns nothing and throws if newdata is null. If the labels are equal,
            // IsEntityChanged becomes false even when it was true before the call.
            if (KindLabel != newdata.KindLabel)
            {
                KindLabel = newdata.KindLabel;
                IsKindLabelModified = true;
                ChangeStack++;
            }

            IsEntityChanged = ChangeStack > 0;
        }

        public void NormalizeValues() {
            // Auto-updating is off so the KindName repair cannot raise any change flag.
            StartAutoUpdating = false;

            if (KindName == null) KindName = "";

            // Can only raise IsEntityChanged, never lower it: it becomes true when the label was
            // modified.
            if (!IsEntityChanged) IsEntityChanged = IsKindLabelModified;

            StartAutoUpdating = true;
        }

        IDbEntity IDbEntity.ShallowCopy(bool preserveState) {
            // Always passes allData as false.
            return ShallowCopy(false, preserveState);
        }
        public UserGroupType ShallowCopy(bool allData = false, bool preserveState = false)
        {
            // The copy takes ID, KindName, KindLabel and IsPersisted with auto-updating off. State
            // flags are kept only when preserveState is true, and UserGroups and the other
            // relation members are not copied.
            UserGroupType rtval = new UserGroupType();
            rtval.StartAutoUpdating = false;

            rtval.ID = ID;
            rtval.KindName = KindName;
            rtval.KindLabel = KindLabel;
            if (preserveState) rtval.IsKindLabelModified = IsKindLabelModified;
            else rtval.IsKindLabelModified = false;

            // KindName must be non-null here, since GetDistinctString trims it.
            rtval.DistinctString = GetDistinctString(true);

            rtval.IsPersisted = IsPersisted;

            if (preserveState) rtval.IsEntityChanged = IsEntityChanged;
            else rtval.IsEntityChanged = false;

            rtval.StartAutoUpdating = true;
            return rtval;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // For ID 2, KindName "Admin" and a null label the text reads "ID = 2 (natural id)",
            // "KindName = 'Admin'", "KindLabel = 'null' (unchanged)" on separate lines.
            sb.Append("\r\n----===== [[UserGroupType]] =====----\r\n  ID = " + ID);
            sb.Append(" (natural id)");

            sb.Append("\r\n  KindName = '" + KindName + "'\r\n  KindLabel = '" + (KindLabel != null ? KindLabel : "null") + "'");

            if (IsKindLabelModified) sb.Append(" (modified)");
            else sb.Append(" (unchanged)");

            sb.Append("\r\n");

            return sb.ToString();
        }

    }

    [Serializable][DataContract()]
    public partial class UserGroupTypeUpdateResult : IUpdateResult
    {
        int _opStatus = 0;
        [DataMember()]
        public int OpStatus
        {
            get { return _opStatus; }
            set { _opStatus = value; }
        }

        int _relatedOpStatus = 0;
        [DataMember()]
        public int RelatedOpStatus
        {
            get { return _relatedOpStatus; }
            set { _relatedOpStatus = value; }
        }

        UserGroupType _updatedItem;
        [DataMember()]
        public UserGroupType UpdatedItem
        {
            get { return _updatedItem; }
            set { _updatedItem = value; }
        }

        UserGroupType _conflictItem;
        [DataMember()]
        public UserGroupType ConflictItem
        {
            get { return _conflictItem; }
            set { _conflictItem = value; }
        }

        public string EntityInfo
        {
            // Gives "NULL" when no updated item is set, otherwise that item's ToString text.
            get { return (UpdatedItem == null ? "NULL" : UpdatedItem.ToString()); }
        }
    }  
}
