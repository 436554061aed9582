/*
 * Represents the stored state of one host within an application, keyed by host name together with
 * application id, and tracks changes to its last message id. While StartAutoUpdating is true,
 * assigning a different LastMsgId raises IsLastMsgIdModified. NormalizeValues and ShallowCopy
 * switch tracking off for their own assignments and back on afterwards. MergeChanges moves the
 * message id between instances, or every field when the target is not persisted, and the linked
 * Application_ can be loaded on demand through a delegate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Data entity for the SignalR state of one host, keyed by HostName plus ApplicationID. Only
    /// LastMsgId is editable, and its IsLastMsgIdModified flag marks it for update.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SignalRHostState : IDbEntity
    {
        /// <summary>
        /// Both key parts joined by a colon, e.g. host "web1" in application "app" gives
        /// "web1:app"; a null part adds nothing.
        /// </summary>
        public string CacheKey { get { return HostName + ":" + ApplicationID; } }

        [DataMember]
        public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }

        public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }

        [DataMember]
        public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }

        public string SignatureString
        {
            get
            {
                // Lists both key parts and, only when IsLastMsgIdModified is set, the new message
                // id; Trim drops the last line break.
                string s = "";
                s += "HostName = " + this.HostName + "\r\n";
                s += "ApplicationID = " + this.ApplicationID + "\r\n";
                if (this.IsLastMsgIdModified) s += "Modified [LastMsgId] = " + this.LastMsgId + "\r\n";
                return s.Trim();
            }
        }

        [DataMember]
        public string DistinctString
        {
            get
            {
                // Kept after the first read. Because it includes LastMsgId, a later id change
                // shows only after DistinctString is reset to null.
                if (_distinctString == null)
                    _distinctString = GetDistinctString(true);
                return _distinctString;
            }
            set { _distinctString = value; }
        }
        string _distinctString = null;

        private string GetDistinctString(bool ShowPathInfo)
        {
            // E.g. host "web1" with message id 42 gives "web1: 42".
            return string.Format("{0}: {1}", HostName, LastMsgId);
        }

        [DataMember]
        public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }

        [DataMember]
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

        bool _isPersisted = false;
        bool _startAutoUpdating = false;
        int _updateIndex = -1;
        bool _isEntityChanged = true;
        bool _isDeleted = false;
        string _HostName = null;
        long _LastMsgId = default(long);
        bool _isLastMsgIdModified = false;
        string _ApplicationID = null;

        #region ------------------ Constructors ----------------

        public SignalRHostState()
        {
        }

        #endregion

        #region ------- Direct Properties -------

        [Key]
        [Required]
        [StringLength(100)]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string HostName { get { return _HostName; } set { if (_HostName != value) { _HostName = value; } } }

        /// <summary>
        /// Raised only when the value differs and tracking is on, and never cleared by this setter.
        /// </summary>
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(true)]
        public long LastMsgId { get { return _LastMsgId; } set { if (_LastMsgId != value) { _LastMsgId = value; if (this.StartAutoUpdating) this.IsLastMsgIdModified = true; } } }

        [DataMember]
        public bool IsLastMsgIdModified { get { return _isLastMsgIdModified; } set { _isLastMsgIdModified = value; } }

        [Key]
        [Required]
        [DataMember(IsRequired = true)]
        [Editable(false)]
        public string ApplicationID { get { return _ApplicationID; } set { if (_ApplicationID != value) { _ApplicationID = value; } } }

        #endregion

        #region ------- References -------

        private Application_ _Application_Ref = null;
        [DataMember]
        public Application_ Application_Ref
        {
            get
            {
                // The delegate runs only while no Application_ is held; if it returns null, it
                // runs again on the next read.
                if (_Application_Ref == null && AutoLoadApplication_Ref != null)
                    _Application_Ref = AutoLoadApplication_Ref();
                return _Application_Ref;
            }
            set { _Application_Ref = value; }
        }
        /// <summary>
        /// Not a data member, so data-contract serialization does not carry it, and a received
        /// instance has no loader until one is assigned.
        /// </summary>
        public Func<Application_> AutoLoadApplication_Ref = null;

        #endregion

        #region ------------ Comparing Methods ------------

        public bool IsEntityTheSame(SignalRHostState other)
        {
            if (other == null)
                return false;
            // Both key parts must match; LastMsgId is not compared.
            return (this.HostName == other.HostName && this.ApplicationID == other.ApplicationID);
        }
        #endregion

        #region ------------ Other methods ------------

        /// <summary>
        /// For a persisted target only a LastMsgId modified in the source and not yet in the
        /// target is taken over; a target that is not persisted gets every field and flag.
        /// </summary>
        public static void MergeChanges(SignalRHostState from, SignalRHostState to)
        {
            if (to.IsPersisted)
            {
                // A message id already modified on the target is kept; if both are modified, the
                // target keeps its own id.
                if (from.IsLastMsgIdModified && !to.IsLastMsgIdModified)
                {
                    to.LastMsgId = from.LastMsgId;
                    to.IsLastMsgIdModified = true;
                }
            }
            else
            {
                to.IsPersisted = from.IsPersisted;
                to.HostName = from.HostName;
                to.LastMsgId = from.LastMsgId;
                // Comes after the LastMsgId assignment, which may raise the flag through the
                // target's setter, so the source's flag is what remains.
                to.IsLastMsgIdModified = from.IsLastMsgIdModified;
                to.ApplicationID = from.ApplicationID;
            }
        }

        public void NormalizeValues()
        {
            // Tracking is off so that filling null key parts with "" cannot mark anything
            // modified.
            StartAutoUpdating = false;
            if (HostName == null) HostName = "";
            if (ApplicationID == null) ApplicationID = "";
            // A modified message id marks the entity changed; an entity already marked changed
            // stays so.
            if (!IsEntityChanged) IsEntityChanged = IsLastMsgIdModified;
            StartAutoUpdating = true;
        }

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            return this.ShallowCopy(false, preserveState);
        }

        public SignalRHostState ShallowCopy(bool allData = false, bool preserveState = false)
        {
            SignalRHostState newObj = new SignalRHostState();
            // Tracking is off so that copying LastMsgId does not raise the copy's flag before
            // preserveState decides it.
            newObj.StartAutoUpdating = false;
            newObj.HostName = this.HostName;
            newObj.LastMsgId = this.LastMsgId;
            if (preserveState)
                newObj.IsLastMsgIdModified = this.IsLastMsgIdModified;
            else
                newObj.IsLastMsgIdModified = false;
            newObj.ApplicationID = this.ApplicationID;
            // Recomputed from this instance's current HostName and LastMsgId rather than taken
            // from its kept string.
            newObj.DistinctString = this.GetDistinctString(true);
            newObj.IsPersisted = this.IsPersisted;
            // Without preserveState the copy starts unchanged. The Application_ reference and its
            // loader are not copied.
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
            sb.Append("\r\n----===== [[SignalRHostState]] =====----\r\n  HostName = '" + this.HostName + "'");
            sb.Append(" (natural id)");
            sb.Append("\r\n  LastMsgId = " + this.LastMsgId);
            if (IsLastMsgIdModified)
                sb.Append(" (modified)");
            else
                sb.Append(" (unchanged)");
            sb.Append("\r\n  ApplicationID = '" + this.ApplicationID + "'\r\n");
            return sb.ToString();
        }
        #endregion
    }
}
