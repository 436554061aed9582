/*
 * Holds one attachment row of a short message and tracks which of its editable fields have
 * changed. Each editable setter flags its field as modified only while StartAutoUpdating is true,
 * so values assigned before tracking is switched on leave the flags clear. NormalizeValues derives
 * IsEntityChanged from those flags and then turns tracking on. MergeChanges and ShallowCopy read
 * and write the flags to combine or duplicate entities, and SignatureString and ToString render
 * them as text. The parent message is reached through ShortMessageRef, which loads itself through
 * a delegate the first time it is read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Data entity for one attachment of a short message. DataLastModified, DataLink,
    /// DataMimeType and MsgData are editable, and each has an Is...Modified flag that marks it for
    /// update. MsgData is loaded on demand (IsMsgDataLoaded).
    /// </summary>
    [Serializable]
    [DataContract]
    public class ShortMessageAttachment : IDbEntity
    {
        /// <summary>
        /// The cache key is the ID alone, so two instances with the same ID share a key whatever
        /// their other fields hold.
        /// </summary>
        public string CacheKey { get { return ID; } }

        [DataMember]
        public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

        /// <summary>
        /// Off by default. While it is false, assigning an editable property changes the value
        /// without setting its Is...Modified flag. NormalizeValues and ShallowCopy both leave it
        /// switched on when they finish.
        /// </summary>
        public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

        [DataMember]
        public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }

        /// <summary>
        /// Builds the ID line followed by one line for each field whose modified flag is set; Trim
        /// removes the final line break. With no flags set, the result is just "ID = " and the ID.
        /// </summary>
        public string SignatureString
        {
            get
            {
                string s = "";
                s += "ID = " + this.ID + "\r\n";
                if (this.IsDataLastModifiedModified) s += "Modified [DataLastModified] = " + this.DataLastModified + "\r\n";
                if (this.IsDataLinkModified) s += "Modified [DataLink] = " + this.DataLink + "\r\n";
                if (this.IsDataMimeTypeModified) s += "Modified [DataMimeType] = " + this.DataMimeType + "\r\n";
                if (this.IsMsgDataModified) s += "Modified [MsgData] = " + this.MsgData + "\r\n";
                return s.Trim();
            }
        }

        /// <summary>
        /// Computed once and then cached. After the first read, later changes to DataLink or
        /// DataMimeType do not show in it until it is set back to null. Setting it directly, as
        /// ShallowCopy does, replaces the cached text.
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

        /// <summary>
        /// Falls back to the ID when DataLink is null or empty. For example, DataLink "a.pdf" with
        /// DataMimeType "application/pdf" gives "a.pdf (application/pdf)", while an empty DataLink
        /// with ID "x1" gives "x1 (application/pdf)".
        /// </summary>
        private string GetDistinctString(bool ShowPathInfo)
        {
            return string.Format("{0} ({1})", string.IsNullOrEmpty(this.DataLink) ? this.ID : this.DataLink, this.DataMimeType);
        }

        [DataMember]
        public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

        [DataMember]
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

        bool _isPersisted = false;
        bool _startAutoUpdating = false;
        int _updateIndex = -1;
        /// <summary>
        /// A new instance counts as changed until something sets this to false, such as ShallowCopy
        /// without preserveState. NormalizeValues can raise it but never clears it.
        /// </summary>
        bool _isEntityChanged = true;
        bool _isDeleted = false;
        string _ID = null;
        DateTime? _DataLastModified = default(DateTime?);
        bool _isDataLastModifiedModified = false;
        string _DataLink = null;
        bool _isDataLinkModified = false;
        string _DataMimeType = null;
        bool _isDataMimeTypeModified = false;
        byte[] _MsgData = null;
        bool _isMsgDataModified = false;
        /// <summary>
        /// Tells a MsgData that has not been fetched apart from one that was fetched as null.
        /// </summary>
        bool _isMsgDataLoaded = false;
        string _MessageID = null;

        #region ------------------ Constructors ----------------

        public ShortMessageAttachment()
        {
        }

        #endregion

        #region ------- Direct Properties -------

        /// <summary>
        /// Changing the ID sets no modified flag. IsEntityTheSame and CacheKey depend on this value
        /// alone.
        /// </summary>
        [Key]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string ID { get { return _ID; } set { if (_ID != value) { _ID = value; } } }

        /// <summary>
        /// All four editable properties use this setter pattern. Assigning an equal value does
        /// nothing, and a different value sets the matching flag only while StartAutoUpdating is
        /// on. The setter never clears a flag; that is left to the caller.
        /// </summary>
        [DataMember(IsRequired = false)]
        [Editable(true)]
        public DateTime? DataLastModified { get { return _DataLastModified; } set { if (_DataLastModified != value) { _DataLastModified = value; if (this.StartAutoUpdating) this.IsDataLastModifiedModified = true; } } }

        [DataMember]
        public bool IsDataLastModifiedModified { get { return _isDataLastModifiedModified; } set { _isDataLastModifiedModified = value; } }

        /// <summary>
        /// The StringLength limits here and on DataMimeType are annotations for validators; the
        /// setter itself accepts a string of any length.
        /// </summary>
        [StringLength(150)]
        [DataMember(IsRequired = false)]
        [Editable(true)]
        public string DataLink { get { return _DataLink; } set { if (_DataLink != value) { _DataLink = value; if (this.StartAutoUpdating) this.IsDataLinkModified = true; } } }

        [DataMember]
        public bool IsDataLinkModified { get { return _isDataLinkModified; } set { _isDataLinkModified = value; } }

        [StringLength(50)]
        [DataMember(IsRequired = false)]
        [Editable(true)]
        public string DataMimeType { get { return _DataMimeType; } set { if (_DataMimeType != value) { _DataMimeType = value; if (this.StartAutoUpdating) this.IsDataMimeTypeModified = true; } } }

        [DataMember]
        public bool IsDataMimeTypeModified { get { return _isDataMimeTypeModified; } set { _isDataMimeTypeModified = value; } }

        /// <summary>
        /// The array is compared by reference. Assigning a new array holding the same bytes still
        /// counts as a change, while altering the existing array in place sets no flag.
        /// </summary>
        [DataMember(IsRequired = false)]
        [Editable(true)]
        public byte[] MsgData { get { return _MsgData; } set { if (_MsgData != value) { _MsgData = value; if (this.StartAutoUpdating) this.IsMsgDataModified = true; } } }

        [DataMember]
        public bool IsMsgDataModified { get { return _isMsgDataModified; } set { _isMsgDataModified = value; } }

        [DataMember]
        public bool IsMsgDataLoaded { get { return _isMsgDataLoaded; } set { _isMsgDataLoaded = value; } }

        /// <summary>
        /// Like ID, it has no modified flag, so MergeChanges copies it only into a target that is
        /// not persisted.
        /// </summary>
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string MessageID { get { return _MessageID; } set { if (_MessageID != value) { _MessageID = value; } } }

        #endregion

        #region ------- References -------

        private ShortMessage _ShortMessageRef = null;
        [DataMember]
        public ShortMessage ShortMessageRef
        {
            get
            {
                // Loads the parent on first read through the delegate, if one is set. A null
                // result is not cached, so the delegate runs again on the next read. A value set
                // directly is returned without calling the delegate.
                if (_ShortMessageRef == null && AutoLoadShortMessageRef != null)
                    _ShortMessageRef = AutoLoadShortMessageRef();
                return _ShortMessageRef;
            }
            set { _ShortMessageRef = value; }
        }
        /// <summary>
        /// Not a data member, so data contract serialization does not carry the loader across.
        /// </summary>
        public Func<ShortMessage> AutoLoadShortMessageRef = null;

        #endregion

        #region ------------ Comparing Methods ------------

        /// <summary>
        /// Compares only the IDs, so attachments with different field values but equal IDs count as
        /// the same, and two attachments whose IDs are both null also match.
        /// </summary>
        public bool IsEntityTheSame(ShortMessageAttachment other)
        {
            if (other == null)
                return false;
            return (this.ID == other.ID);
        }
        #endregion

        #region ------------ Other methods ------------

        /// <summary>
        /// For a persisted target, only fields modified in the source and not already modified in
        /// the target are taken over. A target that is not persisted gets every field and flag.
        /// </summary>
        public static void MergeChanges(ShortMessageAttachment from, ShortMessageAttachment to)
        {
            // The target's own edits win. If both sides changed DataLink, the target keeps its own
            // value but still takes a DataMimeType that only the source changed. The flags are set
            // explicitly because the target's StartAutoUpdating may be off.
            if (to.IsPersisted)
            {
                if (from.IsDataLastModifiedModified && !to.IsDataLastModifiedModified)
                {
                    to.DataLastModified = from.DataLastModified;
                    to.IsDataLastModifiedModified = true;
                }
                if (from.IsDataLinkModified && !to.IsDataLinkModified)
                {
                    to.DataLink = from.DataLink;
                    to.IsDataLinkModified = true;
                }
                if (from.IsDataMimeTypeModified && !to.IsDataMimeTypeModified)
                {
                    to.DataMimeType = from.DataMimeType;
                    to.IsDataMimeTypeModified = true;
                }
                if (from.IsMsgDataModified && !to.IsMsgDataModified)
                {
                    to.MsgData = from.MsgData;
                    to.IsMsgDataModified = true;
                }
            }
            else
            {
                // Values and flags are overwritten as a whole, including IsPersisted, ID and
                // MessageID. IsMsgDataLoaded and IsEntityChanged are not copied.
                to.IsPersisted = from.IsPersisted;
                to.ID = from.ID;
                to.DataLastModified = from.DataLastModified;
                to.IsDataLastModifiedModified = from.IsDataLastModifiedModified;
                to.DataLink = from.DataLink;
                to.IsDataLinkModified = from.IsDataLinkModified;
                to.DataMimeType = from.DataMimeType;
                to.IsDataMimeTypeModified = from.IsDataMimeTypeModified;
                to.MsgData = from.MsgData;
                to.IsMsgDataModified = from.IsMsgDataModified;
                to.MessageID = from.MessageID;
            }
        }

        /// <summary>
        /// The required MessageID becomes "" instead of null. A modified MsgData is marked as
        /// loaded so that its value is kept.
        /// </summary>
        public void NormalizeValues()
        {
            // Tracking is switched off for the duration and left on afterwards, so any assignment
            // made after this call flags its field.
            StartAutoUpdating = false;
            if (MessageID == null) MessageID = "";
            // This only ever raises IsEntityChanged. An entity already marked as changed stays
            // marked even when no field flag is set.
            if (!IsEntityChanged) IsEntityChanged = (IsDataLastModifiedModified || IsDataLinkModified || IsDataMimeTypeModified || IsMsgDataModified);
            if (IsMsgDataModified && !IsMsgDataLoaded) IsMsgDataLoaded = true;
            StartAutoUpdating = true;
        }

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            // The interface form always passes allData as false, so copies made through IDbEntity
            // never carry MsgData.
            return this.ShallowCopy(false, preserveState);
        }

        /// <summary>
        /// Without allData, MsgData is left null in the copy.
        /// </summary>
        public ShortMessageAttachment ShallowCopy(bool allData = false, bool preserveState = false)
        {
            ShortMessageAttachment newObj = new ShortMessageAttachment();
            // Tracking is off while values are copied, so the setters set no flags. Each flag is
            // then taken from the source or cleared, depending on preserveState.
            newObj.StartAutoUpdating = false;
            newObj.ID = this.ID;
            newObj.DataLastModified = this.DataLastModified;
            if (preserveState)
                newObj.IsDataLastModifiedModified = this.IsDataLastModifiedModified;
            else
                newObj.IsDataLastModifiedModified = false;
            newObj.DataLink = this.DataLink;
            if (preserveState)
                newObj.IsDataLinkModified = this.IsDataLinkModified;
            else
                newObj.IsDataLinkModified = false;
            newObj.DataMimeType = this.DataMimeType;
            if (preserveState)
                newObj.IsDataMimeTypeModified = this.IsDataMimeTypeModified;
            else
                newObj.IsDataMimeTypeModified = false;
            newObj.MessageID = this.MessageID;

            // Without allData, IsMsgDataModified also stays false in the copy, even when
            // preserveState is set.
            if (allData)
            {
                newObj.MsgData = this.MsgData;
                if (preserveState)
                    newObj.IsMsgDataModified = this.IsMsgDataModified;
                else
                    newObj.IsMsgDataModified = false;
            }

            // Recomputes the text from the current fields rather than copying this instance's
            // cached value, which may be stale.
            newObj.DistinctString = this.GetDistinctString(true);
            // IsPersisted is copied whatever preserveState says.
            newObj.IsPersisted = this.IsPersisted;
            if (preserveState)
                newObj.IsEntityChanged = this.IsEntityChanged;
            else
                newObj.IsEntityChanged = false;
            // The copy ends with tracking on, so later edits made to it are flagged.
            newObj.StartAutoUpdating = true;
            return newObj;
        }

        /// <summary>
        /// MsgData is left out of the dump.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // ID and MessageID are printed as they stand, so a null shows as empty quotes, while a
            // null DataLink or DataMimeType is shown as 'null'.
            sb.Append("\r\n----===== [[ShortMessageAttachment]] =====----\r\n  ID = '" + this.ID + "'");
            sb.Append(" (natural id)");
            sb.Append("\r\n  DataLastModified = " + (this.DataLastModified.HasValue ? this.DataLastModified.Value.ToString() : "null"));
            if (IsDataLastModifiedModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n  DataLink = '" + (this.DataLink == null ? "null" : this.DataLink) + "'");
            if (IsDataLinkModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n  DataMimeType = '" + (this.DataMimeType == null ? "null" : this.DataMimeType) + "'");
            if (IsDataMimeTypeModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n  MessageID = '" + this.MessageID + "'\r\n");
            return sb.ToString();
        }
        #endregion
    }
}
