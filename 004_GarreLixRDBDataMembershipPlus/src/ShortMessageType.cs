/*
 * Represents one short-message type with an integer key, a fixed name and an editable label, and
 * tracks whether the label has changed. Change tracking depends on StartAutoUpdating: while it is
 * true, assigning a different TypeLabel raises IsTypeLabelModified. NormalizeValues and
 * ShallowCopy switch tracking off for their own assignments and back on when done. MergeChanges
 * carries the label from one instance to another, or every field when the target is not persisted,
 * and SignatureString and ToString report the key and any modified label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Data entity for one kind of short message. TypeName is fixed; only TypeLabel is editable,
    /// and its IsTypeLabelModified flag marks it for update.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ShortMessageType : IDbEntity
    {
        /// <summary>
        /// The integer key as text, e.g. "7" for ID 7.
        /// </summary>
        public string CacheKey { get { return ID.ToString(); } }

        [DataMember]
        public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

        public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

        [DataMember]
        public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }

        /// <summary>
        /// Lists the key and, only when IsTypeLabelModified is set, the new label; the final Trim
        /// drops the trailing line break.
        /// </summary>
        public string SignatureString
        {
            get
            {
                string s = "";
                s += "ID = " + this.ID + "\r\n";
                if (this.IsTypeLabelModified) s += "Modified [TypeLabel] = " + this.TypeLabel + "\r\n";
                return s.Trim();
            }
        }

        [DataMember]
        public string DistinctString
        {
            get
            {
                // Computed once from TypeName and then kept, so a later TypeName change shows only
                // after DistinctString is set back to null.
                if (_distinctString == null)
                    _distinctString = GetDistinctString(true);
                return _distinctString;
            }
            set { _distinctString = value; }
        }
        string _distinctString = null;

        private string GetDistinctString(bool ShowPathInfo)
        {
            // A null TypeName gives "", otherwise leading and trailing spaces are removed, e.g. "
            // sms " becomes "sms".
            return TypeName == null ? "" : TypeName.Trim();
        }

        [DataMember]
        public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

        [DataMember]
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

        bool _isPersisted = false;
        bool _startAutoUpdating = false;
        /// <summary>
        /// A new instance starts with UpdateIndex -1 and IsEntityChanged true.
        /// </summary>
        int _updateIndex = -1;
        bool _isEntityChanged = true;
        bool _isDeleted = false;
        int _ID = default(int);
        string _TypeName = null;
        string _TypeLabel = null;
        bool _isTypeLabelModified = false;

        #region ------------------ Constructors ----------------

        public ShortMessageType()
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
        [Editable(false)]
        public string TypeName { get { return _TypeName; } set { if (_TypeName != value) { _TypeName = value; } } }

        /// <summary>
        /// The flag is raised only when the value actually differs and tracking is on. It is never
        /// cleared here, so setting the old value back leaves it raised.
        /// </summary>
        [StringLength(50)]
        [DataMember(IsRequired = false)]
        [Editable(true)]
        public string TypeLabel { get { return _TypeLabel; } set { if (_TypeLabel != value) { _TypeLabel = value; if (this.StartAutoUpdating) this.IsTypeLabelModified = true; } } }

        [DataMember]
        public bool IsTypeLabelModified { get { return _isTypeLabelModified; } set { _isTypeLabelModified = value; } }

        #endregion

        #region ------- Back References -------

        private ShortMessageSet _ShortMessages = null;
        [DataMember]
        public ShortMessageSet ShortMessages
        {
            get
            {
                // Created empty on first read, so the getter never returns null.
                if (_ShortMessages == null)
                    _ShortMessages = new ShortMessageSet();
                return _ShortMessages;
            }
            set { _ShortMessages = value; }
        }
        public IEnumerable<ShortMessage> ShortMessageEnum { get; set; }

        [DataMember]
        public ShortMessage[] ChangedShortMessages { get; set; }

        #endregion

        #region ------------ Comparing Methods ------------

        public bool IsEntityTheSame(ShortMessageType other)
        {
            if (other == null)
                return false;
            return (this.ID == other.ID);
        }
        #endregion

        #region ------------ Other methods ------------

        /// <summary>
        /// For a persisted target only a TypeLabel modified in the source and not yet in the target
        /// is taken over; a target that is not persisted gets every field and flag.
        /// </summary>
        public static void MergeChanges(ShortMessageType from, ShortMessageType to)
        {
            if (to.IsPersisted)
            {
                // The check on the target's flag keeps a label already changed there from being
                // overwritten; if both are modified, the target keeps its own label.
                if (from.IsTypeLabelModified && !to.IsTypeLabelModified)
                {
                    to.TypeLabel = from.TypeLabel;
                    // Raised explicitly, because the setter raises it only when the target's
                    // tracking is on and the value differs.
                    to.IsTypeLabelModified = true;
                }
            }
            else
            {
                to.IsPersisted = from.IsPersisted;
                to.ID = from.ID;
                to.TypeName = from.TypeName;
                to.TypeLabel = from.TypeLabel;
                // Must follow the TypeLabel assignment, which may raise the flag through the
                // setter, so that the target ends with exactly the source's flag.
                to.IsTypeLabelModified = from.IsTypeLabelModified;
            }
        }

        public void NormalizeValues()
        {
            // Tracking is off here so the defaulting below cannot mark fields as modified.
            StartAutoUpdating = false;
            if (TypeName == null) TypeName = "";
            // An entity whose label is modified is marked changed; an entity already marked
            // changed stays changed.
            if (!IsEntityChanged) IsEntityChanged = IsTypeLabelModified;
            // Tracking is on after normalizing, whatever it was before.
            StartAutoUpdating = true;
        }

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            return this.ShallowCopy(false, preserveState);
        }

        public ShortMessageType ShallowCopy(bool allData = false, bool preserveState = false)
        {
            ShortMessageType newObj = new ShortMessageType();
            // Tracking is off so that copying TypeLabel does not raise the copy's flag before
            // preserveState decides it below.
            newObj.StartAutoUpdating = false;
            newObj.ID = this.ID;
            newObj.TypeName = this.TypeName;
            newObj.TypeLabel = this.TypeLabel;
            if (preserveState)
                newObj.IsTypeLabelModified = this.IsTypeLabelModified;
            else
                newObj.IsTypeLabelModified = false;
            // Recomputed from TypeName, not taken from this instance's kept DistinctString.
            newObj.DistinctString = this.GetDistinctString(true);
            newObj.IsPersisted = this.IsPersisted;
            // Without preserveState the copy is clean: neither the label flag nor IsEntityChanged
            // is carried over.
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
            sb.Append("\r\n----===== [[ShortMessageType]] =====----\r\n  ID = " + this.ID);
            sb.Append(" (natural id)");
            sb.Append("\r\n  TypeName = '" + this.TypeName + "'");
            sb.Append("\r\n  TypeLabel = '" + this.TypeLabel + "'");
            // The label is tagged modified or unchanged according to IsTypeLabelModified.
            if (IsTypeLabelModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n");
            return sb.ToString();
        }
        #endregion
    }
}
