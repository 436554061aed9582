/*
 * Holds one member notification type row: an integer ID key, a TypeName of at most 50 characters,
 * and the state flags IsPersisted, IsEntityChanged and IsDeleted. Change tracking hinges on
 * StartAutoUpdating, which starts false; while it is true, assigning a different TypeName raises
 * IsTypeNameModified. NormalizeValues and ShallowCopy turn tracking off while they fill values and
 * turn it back on when done. MergeChanges sets the modified flag itself rather than relying on the
 * setter. SignatureString, DistinctString and ToString give text forms of the entity, and
 * MemberNotifications is a set created on first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Data entity for one kind of member notice. Only TypeName is editable, and its
    /// IsTypeNameModified flag marks it for update.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MemberNotificationType : IDbEntity
    {
        public string CacheKey { get { return ID.ToString(); } }

        [DataMember]
        public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

        public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

        [DataMember]
        public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }

        /// <summary>
        /// Lists the key and, only when flagged, the modified TypeName, and Trim drops the trailing
        /// line break. ID 7 with no change gives "ID = 7"; with TypeName changed to "Alerts" it
        /// gives "ID = 7\r\nModified [TypeName] = Alerts".
        /// </summary>
        public string SignatureString
        {
            get
            {
                string s = "";
                s += "ID = " + this.ID + "\r\n";
                if (this.IsTypeNameModified) s += "Modified [TypeName] = " + this.TypeName + "\r\n";
                return s.Trim();
            }
        }

        /// <summary>
        /// Computed once on first read and then kept, so a later TypeName change does not alter a
        /// value already read; a null TypeName gives "".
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
            return TypeName == null ? "" : TypeName.Trim();
        }

        [DataMember]
        public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

        [DataMember]
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

        bool _isPersisted = false;
        bool _startAutoUpdating = false;
        int _updateIndex = -1;
        /// <summary>
        /// A new object counts as changed. NormalizeValues can only raise this flag, while
        /// ShallowCopy without preserveState gives the copy false.
        /// </summary>
        bool _isEntityChanged = true;
        bool _isDeleted = false;
        int _ID = default(int);
        string _TypeName = null;
        bool _isTypeNameModified = false;

        #region ------------------ Constructors ----------------

        public MemberNotificationType()
        {
        }

        #endregion

        #region ------- Direct Properties -------

        [Key]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public int ID { get { return _ID; } set { if (_ID != value) { _ID = value; } } }

        [Required]
        [StringLength(50)]
        [DataMember(IsRequired = true)]
        [Editable(true)]
        public string TypeName { get { return _TypeName; } set { if (_TypeName != value) { _TypeName = value; if (this.StartAutoUpdating) this.IsTypeNameModified = true; } } }

        [DataMember]
        public bool IsTypeNameModified { get { return _isTypeNameModified; } set { _isTypeNameModified = value; } }

        #endregion

        #region ------- Back References -------

        private MemberNotificationSet _MemberNotifications = null;
        /// <summary>
        /// Created empty on first read, so reading never yields null; assigning null makes the next
        /// read create a fresh empty set.
        /// </summary>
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

        #region ------------ Comparing Methods ------------

        /// <summary>
        /// Only the ID decides, so two unsaved objects still at ID 0 compare as the same entity.
        /// </summary>
        public bool IsEntityTheSame(MemberNotificationType other)
        {
            if (other == null)
                return false;
            return (this.ID == other.ID);
        }
        #endregion

        #region ------------ Other methods ------------

        /// <summary>
        /// For a persisted target only a TypeName modified in the source and not yet in the target
        /// is taken over; a target that is not persisted gets every field and flag.
        /// </summary>
        public static void MergeChanges(MemberNotificationType from, MemberNotificationType to)
        {
            if (to.IsPersisted)
            {
                if (from.IsTypeNameModified && !to.IsTypeNameModified)
                {
                    // The flag is set explicitly because the setter marks it only when tracking is
                    // on and the value differs; if both sides already hold the same TypeName, the
                    // setter alone would leave it unflagged.
                    to.TypeName = from.TypeName;
                    to.IsTypeNameModified = true;
                }
            }
            else
            {
                to.IsPersisted = from.IsPersisted;
                to.ID = from.ID;
                to.TypeName = from.TypeName;
                // Copied after TypeName, so the source's flag overrides any flag the setter raised
                // on the target.
                to.IsTypeNameModified = from.IsTypeNameModified;
            }
        }

        /// <summary>
        /// Tracking is off while a null TypeName becomes "", so that replacement is not flagged as
        /// an edit. Tracking is left on at the end, whatever it was before.
        /// </summary>
        public void NormalizeValues()
        {
            StartAutoUpdating = false;
            if (TypeName == null) TypeName = "";
            if (!IsEntityChanged) IsEntityChanged = IsTypeNameModified;
            StartAutoUpdating = true;
        }

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            return this.ShallowCopy(false, preserveState);
        }

        public MemberNotificationType ShallowCopy(bool allData = false, bool preserveState = false)
        {
            MemberNotificationType newObj = new MemberNotificationType();
            // Tracking is off during the copy, so the setters raise no flags. Without
            // preserveState both flags on the copy are false, even when the source's
            // IsEntityChanged is true. UpdateIndex, IsDeleted and MemberNotifications keep the new
            // object's defaults.
            newObj.StartAutoUpdating = false;
            newObj.ID = this.ID;
            newObj.TypeName = this.TypeName;
            if (preserveState)
                newObj.IsTypeNameModified = this.IsTypeNameModified;
            else
                newObj.IsTypeNameModified = false;
            // Taken from the source's current TypeName, not its cached DistinctString.
            newObj.DistinctString = this.GetDistinctString(true);
            newObj.IsPersisted = this.IsPersisted;
            if (preserveState)
                newObj.IsEntityChanged = this.IsEntityChanged;
            else
                newObj.IsEntityChanged = false;
            newObj.StartAutoUpdating = true;
            return newObj;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n----===== [[MemberNotificationType]] =====----\r\n  ID = " + this.ID);
            sb.Append(" (natural id)");
            sb.Append("\r\n  TypeName = '" + this.TypeName + "'");
            if (IsTypeNameModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n");
            return sb.ToString();
        }
        #endregion
    }
}
