/*
 * Holds one role row: an integer ID key, a RoleName, a CanBeDeleted flag, the owning ApplicationID
 * and an optional ParentID, plus three editable fields with change tracking. While
 * StartAutoUpdating is true, assigning a different RolePriority, Description or DisplayName raises
 * that field's modified flag. SignatureString, NormalizeValues, MergeChanges, ShallowCopy and
 * ToString read or carry these flags. The application and parent role come from AutoLoad delegates
 * run in the property getters, and four back-reference sets are created empty on first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Data entity for one role of an application. Roles form a tree through ParentID (UpperRef
    /// up, Roles down). RolePriority, Description and DisplayName are editable, and each has an
    /// Is...Modified flag that marks it for update. Description is loaded on demand
    /// (IsDescriptionLoaded).
    /// </summary>
    [Serializable]
    [DataContract]
    public class Role : IDbEntity
    {
        public string CacheKey { get { return ID.ToString(); } }

        [DataMember]
        public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

        public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

        [DataMember]
        public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }

        /// <summary>
        /// Starts with the key and adds one line for each flagged field, in the order priority,
        /// description, display name. ID 3 with only DisplayName changed to "Admins" gives "ID =
        /// 3\r\nModified [DisplayName] = Admins" after Trim.
        /// </summary>
        public string SignatureString
        {
            get
            {
                string s = "";
                s += "ID = " + this.ID + "\r\n";
                if (this.IsRolePriorityModified) s += "Modified [RolePriority] = " + this.RolePriority + "\r\n";
                if (this.IsDescriptionModified) s += "Modified [Description] = " + this.Description + "\r\n";
                if (this.IsDisplayNameModified) s += "Modified [DisplayName] = " + this.DisplayName + "\r\n";
                return s.Trim();
            }
        }

        /// <summary>
        /// Computed from RoleName once on first read and then kept, so later RoleName changes do
        /// not show; a null RoleName gives "".
        /// </summary>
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
        string _distinctString = null;

        private string GetDistinctString(bool ShowPathInfo)
        {
            return RoleName == null ? "" : RoleName.Trim();
        }

        [DataMember]
        public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

        [DataMember]
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

        bool _isPersisted = false;
        bool _startAutoUpdating = false;
        int _updateIndex = -1;
        /// <summary>
        /// New roles start as changed. NormalizeValues only ever raises this flag, and ShallowCopy
        /// without preserveState gives the copy false.
        /// </summary>
        bool _isEntityChanged = true;
        bool _isDeleted = false;
        int _ID = default(int);
        string _RoleName = null;
        bool _CanBeDeleted = default(bool);
        int _RolePriority = default(int);
        bool _isRolePriorityModified = false;
        string _Description = null;
        bool _isDescriptionModified = false;
        /// <summary>
        /// Separate from IsDescriptionModified: no setter raises it, and among the methods here
        /// only NormalizeValues sets it, and only when Description was modified.
        /// </summary>
        bool _isDescriptionLoaded = false;
        string _DisplayName = null;
        bool _isDisplayNameModified = false;
        string _ApplicationID = null;
        /// <summary>
        /// Null marks a top-level role; UpperRef returns null while it is null.
        /// </summary>
        int? _ParentID = default(int?);

        #region ------------------ Constructors ----------------

        public Role()
        {
        }

        #endregion

        #region ------- Direct Properties -------

        [Key]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public int ID { get { return _ID; } set { if (_ID != value) { _ID = value; } } }

        [Required]
        [StringLength(100)]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string RoleName { get { return _RoleName; } set { if (_RoleName != value) { _RoleName = value; } } }

        /// <summary>
        /// Required and not editable; MergeChanges copies it only to a target that is not
        /// persisted.
        /// </summary>
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public bool CanBeDeleted { get { return _CanBeDeleted; } set { if (_CanBeDeleted != value) { _CanBeDeleted = value; } } }

        [Required]
        [DataMember(IsRequired = true)]
        [Editable(true)]
        public int RolePriority { get { return _RolePriority; } set { if (_RolePriority != value) { _RolePriority = value; if (this.StartAutoUpdating) this.IsRolePriorityModified = true; } } }

        [DataMember]
        public bool IsRolePriorityModified { get { return _isRolePriorityModified; } set { _isRolePriorityModified = value; } }

        [DataMember(IsRequired = false)]
        [Editable(true)]
        public string Description { get { return _Description; } set { if (_Description != value) { _Description = value; if (this.StartAutoUpdating) this.IsDescriptionModified = true; } } }

        [DataMember]
        public bool IsDescriptionModified { get { return _isDescriptionModified; } set { _isDescriptionModified = value; } }

        [DataMember]
        public bool IsDescriptionLoaded { get { return _isDescriptionLoaded; } set { _isDescriptionLoaded = value; } }

        [StringLength(100)]
        [DataMember(IsRequired = false)]
        [Editable(true)]
        public string DisplayName { get { return _DisplayName; } set { if (_DisplayName != value) { _DisplayName = value; if (this.StartAutoUpdating) this.IsDisplayNameModified = true; } } }

        [DataMember]
        public bool IsDisplayNameModified { get { return _isDisplayNameModified; } set { _isDisplayNameModified = value; } }

        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string ApplicationID { get { return _ApplicationID; } set { if (_ApplicationID != value) { _ApplicationID = value; } } }

        [DataMember(IsRequired = false)]
        [Editable(false)]
        public int? ParentID { get { return _ParentID; } set { if (_ParentID != value) { _ParentID = value; } } }

        #endregion

        #region ------- References -------

        private Application_ _Application_Ref = null;
        [DataMember]
        public Application_ Application_Ref
        {
            get
            {
                // Unlike UpperRef, no key is checked. The loader runs whenever the cache is null,
                // and a null result makes it run again on the next read.
                if (_Application_Ref == null && AutoLoadApplication_Ref != null)
                    _Application_Ref = AutoLoadApplication_Ref();
                return _Application_Ref;
            }
            set { _Application_Ref = value; }
        }
        public Func<Application_> AutoLoadApplication_Ref = null;

        /// <summary>
        /// The parent role; a top-level role (no ParentID) has none.
        /// </summary>
        private Role _UpperRef = null;
        [DataMember]
        public Role UpperRef
        {
            get
            {
                // Checked before the cache, so clearing ParentID hides even a parent already
                // loaded or assigned.
                if (ParentID == null)
                    return null;
                if (_UpperRef == null && AutoLoadUpperRef != null)
                    _UpperRef = AutoLoadUpperRef();
                return _UpperRef;
            }
            set { _UpperRef = value; }
        }
        public Func<Role> AutoLoadUpperRef = null;

        #endregion

        #region ------- Back References -------

        private RoleSet _Roles = null;
        [DataMember]
        public RoleSet Roles
        {
            get
            {
                // Each back-reference set is created empty on first read, so these getters never
                // return null; assigning null makes the next read create a new set.
                if (_Roles == null)
                    _Roles = new RoleSet();
                return _Roles;
            }
            set { _Roles = value; }
        }
        public IEnumerable<Role> RoleEnum { get; set; }

        /// <summary>
        /// The Changed arrays are plain settable members; nothing here fills them or keeps them in
        /// step with the sets.
        /// </summary>
        [DataMember]
        public Role[] ChangedRoles { get; set; }

        private UserGroupAdminRoleSet _UserGroupAdminRoles = null;
        [DataMember]
        public UserGroupAdminRoleSet UserGroupAdminRoles
        {
            get
            {
                if (_UserGroupAdminRoles == null)
                    _UserGroupAdminRoles = new UserGroupAdminRoleSet();
                return _UserGroupAdminRoles;
            }
            set { _UserGroupAdminRoles = value; }
        }
        public IEnumerable<UserGroupAdminRole> UserGroupAdminRoleEnum { get; set; }

        [DataMember]
        public UserGroupAdminRole[] ChangedUserGroupAdminRoles { get; set; }

        private UsersInRoleSet _UsersInRoles = null;
        [DataMember]
        public UsersInRoleSet UsersInRoles
        {
            get
            {
                if (_UsersInRoles == null)
                    _UsersInRoles = new UsersInRoleSet();
                return _UsersInRoles;
            }
            set { _UsersInRoles = value; }
        }
        public IEnumerable<UsersInRole> UsersInRoleEnum { get; set; }

        [DataMember]
        public UsersInRole[] ChangedUsersInRoles { get; set; }

        private UsersRoleHistorySet _UsersRoleHistorys = null;
        [DataMember]
        public UsersRoleHistorySet UsersRoleHistorys
        {
            get
            {
                if (_UsersRoleHistorys == null)
                    _UsersRoleHistorys = new UsersRoleHistorySet();
                return _UsersRoleHistorys;
            }
            set { _UsersRoleHistorys = value; }
        }
        public IEnumerable<UsersRoleHistory> UsersRoleHistoryEnum { get; set; }

        [DataMember]
        public UsersRoleHistory[] ChangedUsersRoleHistorys { get; set; }

        #endregion

        #region ------------ Comparing Methods ------------

        public bool IsEntityTheSame(Role other)
        {
            if (other == null)
                return false;
            // Matches on ID alone, so two unsaved roles still at ID 0 compare as the same.
            return (this.ID == other.ID);
        }
        #endregion

        #region ------------ Other methods ------------

        /// <summary>
        /// For a persisted target, only fields modified in the source and not already modified in
        /// the target are taken over. A target that is not persisted gets every field and flag.
        /// </summary>
        public static void MergeChanges(Role from, Role to)
        {
            if (to.IsPersisted)
            {
                // A field already modified in the target wins: a target priority flagged at 5
                // stays 5 even if the source flagged 8. The flag is set explicitly because the
                // setter raises it only when tracking is on and the value differs.
                if (from.IsRolePriorityModified && !to.IsRolePriorityModified)
                {
                    to.RolePriority = from.RolePriority;
                    to.IsRolePriorityModified = true;
                }
                if (from.IsDescriptionModified && !to.IsDescriptionModified)
                {
                    to.Description = from.Description;
                    to.IsDescriptionModified = true;
                }
                if (from.IsDisplayNameModified && !to.IsDisplayNameModified)
                {
                    to.DisplayName = from.DisplayName;
                    to.IsDisplayNameModified = true;
                }
            }
            else
            {
                // Each flag is copied after its value, so it overrides whatever the setter raised
                // on the target. IsDescriptionLoaded and IsEntityChanged are not copied.
                to.IsPersisted = from.IsPersisted;
                to.ID = from.ID;
                to.RoleName = from.RoleName;
                to.CanBeDeleted = from.CanBeDeleted;
                to.RolePriority = from.RolePriority;
                to.IsRolePriorityModified = from.IsRolePriorityModified;
                to.Description = from.Description;
                to.IsDescriptionModified = from.IsDescriptionModified;
                to.DisplayName = from.DisplayName;
                to.IsDisplayNameModified = from.IsDisplayNameModified;
                to.ApplicationID = from.ApplicationID;
                to.ParentID = from.ParentID;
            }
        }

        /// <summary>
        /// Required strings become "" instead of null. A modified Description is marked as loaded
        /// so that its value is kept.
        /// </summary>
        public void NormalizeValues()
        {
            // Tracking is off, so the "" replacements below are not recorded as edits; it is left
            // on at the end whatever it was before.
            StartAutoUpdating = false;
            if (RoleName == null) RoleName = "";
            if (ApplicationID == null) ApplicationID = "";
            // Raised when any of the three fields is flagged, so a modified DisplayName alone
            // makes it true; a true value is never lowered.
            if (!IsEntityChanged) IsEntityChanged = (IsRolePriorityModified || IsDescriptionModified || IsDisplayNameModified);
            if (IsDescriptionModified && !IsDescriptionLoaded) IsDescriptionLoaded = true;
            StartAutoUpdating = true;
        }

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            // Forwards with allData false, so a copy made through IDbEntity leaves Description
            // null.
            return this.ShallowCopy(false, preserveState);
        }

        /// <summary>
        /// Without allData, Description is left null in the copy.
        /// </summary>
        public Role ShallowCopy(bool allData = false, bool preserveState = false)
        {
            Role newObj = new Role();
            // Tracking is off, so copying values raises no flags; without preserveState every
            // modified flag on the copy is false.
            newObj.StartAutoUpdating = false;
            newObj.ID = this.ID;
            newObj.RoleName = this.RoleName;
            newObj.CanBeDeleted = this.CanBeDeleted;
            newObj.RolePriority = this.RolePriority;
            if (preserveState)
                newObj.IsRolePriorityModified = this.IsRolePriorityModified;
            else
                newObj.IsRolePriorityModified = false;
            newObj.DisplayName = this.DisplayName;
            if (preserveState)
                newObj.IsDisplayNameModified = this.IsDisplayNameModified;
            else
                newObj.IsDisplayNameModified = false;
            newObj.ApplicationID = this.ApplicationID;
            // Application_Ref, UpperRef, their loaders, the back-reference sets and
            // IsDescriptionLoaded are not copied. The copy's IsDescriptionLoaded stays false even
            // when allData copies Description.
            newObj.ParentID = this.ParentID;

            if (allData)
            {
                newObj.Description = this.Description;
                if (preserveState)
                    newObj.IsDescriptionModified = this.IsDescriptionModified;
                else
                    newObj.IsDescriptionModified = false;
            }

            // Built from the source's current RoleName, not its cached DistinctString.
            newObj.DistinctString = this.GetDistinctString(true);
            newObj.IsPersisted = this.IsPersisted;
            if (preserveState)
                newObj.IsEntityChanged = this.IsEntityChanged;
            else
                newObj.IsEntityChanged = false;
            newObj.StartAutoUpdating = true;
            return newObj;
        }

        /// <summary>
        /// Description is left out of the dump.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n----===== [[Role]] =====----\r\n  ID = " + this.ID);
            sb.Append(" (natural id)");
            sb.Append("\r\n" +
                      "  RoleName = '" + this.RoleName + "'\r\n" +
                      "  CanBeDeleted = " + this.CanBeDeleted + "\r\n" +
                      "  RolePriority = " + this.RolePriority);
            // Each editable field shown is tagged (modified) or (unchanged) from its flag; the key
            // and fixed fields get no tag.
            if (IsRolePriorityModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n  DisplayName = '" + (this.DisplayName == null ? "null" : this.DisplayName) + "'");
            if (IsDisplayNameModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            // A null ParentID is printed as null, marking a top-level role.
            sb.Append(
                      "\r\n  ApplicationID = '" + this.ApplicationID + "'\r\n" +
                      "  ParentID = " + (this.ParentID.HasValue ? this.ParentID.Value.ToString() : "null") + "\r\n");
            return sb.ToString();
        }
        #endregion
    }
}
