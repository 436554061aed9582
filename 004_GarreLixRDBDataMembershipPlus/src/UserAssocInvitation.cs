using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ComponentModel.DataAnnotations;
using GarreLix.RDB;
using GarreLix.RDB.Data.MembershipPlus;


namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Entity for an invitation from one user to another, keyed by the pair FromUserID and
	/// ToUserID, with per-property modification flags used for change tracking.
	/// </summary>
	[DataContract]
	[Serializable]
	public class UserAssocInvitation : IDbEntity
	{

        public string CacheKey
        {
        	get   
        	{
                // Composite key from both user ids, e.g. "u1:u2"; a null id contributes an empty
                // part, so "u1:" is possible.
                return  FromUserID +":"+ ToUserID;
            }        
        }

        /// <summary>
        /// Informs the world whenever this object is/is-not a representation of data exactly as it is in the database.
        /// This has typically a false value in the middle of an add or a remove operation, otherwise it will be true.
        /// False indicates that this is a fake entity.
        /// </summary>
        [DataMember]
        public bool IsPersisted
        {
        	get   
        	{
                return _isPersisted;
            }
        	set   
        	{
                _isPersisted = value;
            }
        }
        private bool _isPersisted = false;

        /// <summary>
        /// When false, changes to the data members are not flagged as modifications.
        /// </summary>
        public bool StartAutoUpdating
        {
        	get   
        	{
                return _startAutoUpdating;
            }
        	set   
        	{
                if (_startAutoUpdating != value)
                {
                	_startAutoUpdating = value;
                }
            }
        }
        private bool _startAutoUpdating = false;

        /// <summary>
        /// It is just an ordinal number incremented each time an entity is initially 
        /// retrieved from a DB service to be used for back-end manipulations. It never 
        /// changes by any front-end manipulations and it is not supposed to be used
        /// for any purposes intrinsic to business logic.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int UpdateIndex
        {
        	get   
        	{
                return _updateIndex;
            }
        	set   
        	{
                if (_updateIndex != value)
                {
                	_updateIndex = value;
                }
            }
        }
        /// <summary>
        /// -1 marks an entity that has not been given an update index yet.
        /// </summary>
        private int _updateIndex = -1;

        /// <summary>
        /// A string value used for signaturing an entity to track its modifications.
        /// </summary>
        public string SignatureString
        {
            get
            {
				// Only the key fields and the properties flagged as modified are included, so two
				// entities with the same keys and no modifications produce the same signature.
				string theText = "";
				theText += "FromUserID = " + FromUserID + "\r\n";
				theText += "ToUserID = " + ToUserID + "\r\n";
				if (IsCurrentStatusModified)
				{
				theText += "Modified [CurrentStatus] = " + CurrentStatus + "\r\n";
				}
				if (IsInvitationMessageModified)
				{
				theText += "Modified [InvitationMessage] = " + InvitationMessage + "\r\n";
				}
				if (IsLastStatusChangeModified)
				{
				theText += "Modified [LastStatusChange] = " + LastStatusChange + "\r\n";
				}
                return theText.Trim();
            }
        }

        private string _distinctString = null;
        /// <summary>
        /// A string value used for distinguishing objects from each other for UI purposes.
        /// Changing the values of the property has no effect on the values already saved
        /// into the item. The semantics of the value of this property is the same as
        /// the one offered by the function GetDistinctString.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string DistinctString
        {
        	get   
        	{
                // Computed once and cached; later changes to the related users are not reflected
                // until the property is set to null again.
                if (_distinctString == null)
                	_distinctString = GetDistinctString(true);

                return _distinctString;
            }
        	set   
        	{
                _distinctString = value;
            }
        }

        /// <summary>
        /// Calls the explicit loaders, so this may invoke the DelLoad delegates; a user that cannot
        /// be loaded shows as an empty string, e.g. "From  to ".
        /// </summary>
        private string GetDistinctString(bool ShowPathInfo)
        {
            LoadUser_FromUserID();
            LoadUser_ToUserID();
            return string.Format("From {0} to {1}"
                                , User_FromUserID != null ? User_FromUserID.DistinctString : ""
                                , User_ToUserID != null ? User_ToUserID.DistinctString : ""
                                );
        }

		/// <summary>
		/// Starts as true, so a freshly constructed entity counts as changed until a copy or
		/// UpdateChanges resets it.
		/// </summary>
		private bool _isEntityChanged = true;
		/// <summary>
		/// If one wants to disable procedure "SaveRelatedCollection" for a particularly known
		/// use case for some reason, this flag could be used. In normal cases it should not be 
		/// set to false, since it results in failure of the synchronization with the database.
		/// </summary>
		[DataMember(IsRequired = false)]
		public bool IsEntityChanged
		{
			get 
			{
				return _isEntityChanged;
			}
			set 
			{
				_isEntityChanged = value;
			}
		}

		private bool _isDeleted = false;
		[DataMember(IsRequired = false)]
		public bool IsDeleted
		{
			get 
			{
				return _isDeleted;
			}
			set 
			{
				_isDeleted = value;
			}
		}
		
		/// <summary>
		/// Plain public field, not a DataMember, so it is not carried through DataContract
		/// serialization.
		/// </summary>
		public bool IsOperationHandled = false;

		#region No Layout Data-Fields

		private string _FromUserID = null;
		private string _ToUserID = null;
		private DateTime _CreateDate = DateTime.MinValue;

		#endregion No Layout Data-Fields

		private string _CurrentStatus = null;
		private bool _isCurrentStatusModified = false;
		private string _InvitationMessage = null;
		private bool _isInvitationMessageModified = false;
		private bool _isInvitationMessageLoaded = false;
		private DateTime? _LastStatusChange = null;
		private bool _isLastStatusChangeModified = false;
		private User _User_FromUserID = null;
        /// <summary>
        /// The DelLoad delegates are used only by the explicit Load methods, while the AutoLoad
        /// delegates are used lazily by the property getters.
        /// </summary>
        public Func<User> DelLoadUser_FromUserID = null;
        public Func<User> AutoLoadUser_FromUserID;
		private User _User_ToUserID = null;
        public Func<User> DelLoadUser_ToUserID = null;
        public Func<User> AutoLoadUser_ToUserID;

        #region Construction and Destruction

        public UserAssocInvitation() { }

        // Making it serializable
        public UserAssocInvitation(SerializationInfo info, StreamingContext context)
        {
            // Deserializes the JSON payload written by GetObjectData into a temporary entity, then
            // merges it into this one.
            DataContractJsonSerializer js = new DataContractJsonSerializer(
                                                        typeof(UserAssocInvitation));
            MemoryStream ms = new MemoryStream();
            byte[] ba = (byte[])info.GetValue("data", typeof(byte[]));
            ms.Write(ba, 0, ba.Length);
            ms.Position = 0;
            UserAssocInvitation temp = js.ReadObject(ms) as UserAssocInvitation;
            
            // IsPersisted must be false before the merge so MergeChanges takes the full-copy
            // branch and copies every field and flag.
            IsPersisted = false;
            // Auto-updating is off during the merge so the setters do not raise modification flags
            // beyond those copied from the payload.
            StartAutoUpdating = false;
            MergeChanges(temp, this);
            StartAutoUpdating = true;
        }

        // Making it serializable
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            DataContractJsonSerializer js = new DataContractJsonSerializer(
                                                        typeof(UserAssocInvitation));
            MemoryStream ms = new MemoryStream();
            // Serializes a copy without the invitation message, without modification flags and
            // with IsEntityChanged false, so that state is not carried in the "data" payload.
            js.WriteObject(ms, this.ShallowCopy(false, false));
            info.AddValue("data", ms.ToArray(), typeof(byte[]));
        }

		#endregion Construction and Destruction

		#region Public Properties

        [DataMember(IsRequired = true), Editable(false), Key]
		public string FromUserID
		{
 			get 
 			{ 
 				return _FromUserID;
 			}
			set
			{
				if ( _FromUserID != value )
				{
					_FromUserID = value;
				}
			}
		}

        [DataMember(IsRequired = true), Editable(false), Key]
		public string ToUserID
		{
 			get 
 			{ 
 				return _ToUserID;
 			}
			set
			{
				if ( _ToUserID != value )
				{
					_ToUserID = value;
				}
			}
		}

        [DataMember(IsRequired = true), Editable(false)]
		[Required]
		public DateTime CreateDate
		{
 			get 
 			{ 
 				return _CreateDate;
 			}
			set
			{
				if ( _CreateDate != value )
				{
					_CreateDate = value;
				}
			}
		}

        [DataMember(IsRequired = false), Editable(true)]
		[StringLength(50)]
		public string CurrentStatus
		{
 			get 
 			{ 
 				return _CurrentStatus;
 			}
			set
			{
				if ( _CurrentStatus != value )
				{
					_CurrentStatus = value;
			        // Modification is flagged only after StartAutoUpdating is on; while it is off
			        // the value changes silently.
			        bool isNotStarted = !StartAutoUpdating;
			        if (!isNotStarted) 
			        	IsCurrentStatusModified = true;
				}
			}
		}
		[DataMember(IsRequired = false)]
		public bool IsCurrentStatusModified
		{
 			get 
 			{ 
 				return _isCurrentStatusModified;
 			}
			set
			{
				_isCurrentStatusModified = value;
			}
		}

        [DataMember(IsRequired = false), Editable(true)]
		[StringLength(1500)]
		public string InvitationMessage
		{
 			get 
 			{ 
 				return _InvitationMessage;
 			}
			set
			{
				if ( _InvitationMessage != value )
				{
					_InvitationMessage = value;
			        bool isNotStarted = !StartAutoUpdating;
			        if (!isNotStarted) 
			        	IsInvitationMessageModified = true;
				}
			}
		}
		[DataMember(IsRequired = false)]
		public bool IsInvitationMessageModified
		{
 			get 
 			{ 
 				return _isInvitationMessageModified;
 			}
			set
			{
				_isInvitationMessageModified = value;
			}
		}

		[DataMember(IsRequired = false)]
		public bool IsInvitationMessageLoaded
		{
 			get 
 			{ 
 				return _isInvitationMessageLoaded;
 			}
			set
			{
				_isInvitationMessageLoaded = value;
			}
		}

        [DataMember(IsRequired = false), Editable(true)]
        public DateTime? LastStatusChange
		{
 			get 
 			{ 
 				return _LastStatusChange;
 			}
			set
			{
				if ( _LastStatusChange != value )
				{
					_LastStatusChange = value;
			        bool isNotStarted = !StartAutoUpdating;
			        if (!isNotStarted) 
			        	IsLastStatusChangeModified = true;
				}
			}
		}
		[DataMember(IsRequired = false)]
		public bool IsLastStatusChangeModified
		{
 			get 
 			{ 
 				return _isLastStatusChangeModified;
 			}
			set
			{
				_isLastStatusChangeModified = value;
			}
		}

        [DataMember(IsRequired = false)]
		public User User_FromUserID
		{
			get
			{
				// Lazy load: each time the cached user is still null, the AutoLoad delegate is
				// called again.
				if (_User_FromUserID == null && AutoLoadUser_FromUserID != null)
					_User_FromUserID = AutoLoadUser_FromUserID();
				return _User_FromUserID;
			}
			set
			{
				_User_FromUserID = value;
			}
		}
		public void LoadUser_FromUserID()
		{
			// An already loaded user is kept; a missing DelLoad delegate leaves the user null.
			if (_User_FromUserID != null)
				return ;
			if (DelLoadUser_FromUserID != null)
				_User_FromUserID = DelLoadUser_FromUserID();
		}

        [DataMember(IsRequired = false)]
		public User User_ToUserID
		{
			get
			{
				if (_User_ToUserID == null && AutoLoadUser_ToUserID != null)
					_User_ToUserID = AutoLoadUser_ToUserID();
				return _User_ToUserID;
			}
			set
			{
				_User_ToUserID = value;
			}
		}
		public void LoadUser_ToUserID()
		{
			if (_User_ToUserID != null)
				return ;
			if (DelLoadUser_ToUserID != null)
				_User_ToUserID = DelLoadUser_ToUserID();
		}

		#endregion Public Properties

		#region Public Functions

        public bool IsEntityIdentical(UserAssocInvitation other)
        {
			if (other == null)
				return false;
			if (FromUserID != other.FromUserID)
				return false;
			if (ToUserID != other.ToUserID)
				return false;

			return true;
		}

		/// <summary>
		/// Same result as IsEntityIdentical: both compare only the two key ids.
		/// </summary>
		public bool IsEntityTheSame(UserAssocInvitation other)
		{
			if (other == null)
				return false;
			return (
				   FromUserID == other.FromUserID
			    && ToUserID == other.ToUserID
			    );
		}

        /// <summary>
        /// Copies the data of the source entity, which is fetched from the server, into the
        /// destination one, which is the local entity. If the destination is persisted, only
        /// the properties flagged as changed in the source and not in the destination are
        /// copied; otherwise all the properties and their flags are copied.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
		public static void MergeChanges(UserAssocInvitation from, UserAssocInvitation to)
		{
            // A persisted destination keeps its own local edits; a source value is taken only for
            // properties modified in the source and unmodified in the destination.
            if (to.IsPersisted)
            {
                if (from.IsCurrentStatusModified && !to.IsCurrentStatusModified)
                {
	                to.CurrentStatus = from.CurrentStatus;
	                to.IsCurrentStatusModified = true;
	            }
                if (from.IsInvitationMessageModified && !to.IsInvitationMessageModified)
                {
	                to.InvitationMessage = from.InvitationMessage;
	                to.IsInvitationMessageModified = true;
	            }
                if (from.IsLastStatusChangeModified && !to.IsLastStatusChangeModified)
                {
	                to.LastStatusChange = from.LastStatusChange;
	                to.IsLastStatusChangeModified = true;
	            }
			}
			else 
			{
                // Full copy for a non-persisted destination; DistinctString, loaded users and
                // IsEntityChanged are not copied.
                to.IsPersisted = from.IsPersisted;
                to.FromUserID = from.FromUserID;
                to.ToUserID = from.ToUserID;
                to.CreateDate = from.CreateDate;
                to.CurrentStatus = from.CurrentStatus;
                to.IsCurrentStatusModified = from.IsCurrentStatusModified;
                to.InvitationMessage = from.InvitationMessage;
                to.IsInvitationMessageModified = from.IsInvitationMessageModified;
                to.LastStatusChange = from.LastStatusChange;
                to.IsLastStatusChangeModified = from.IsLastStatusChangeModified;
			}
		}

        /// <summary>
        /// Throws on null newdata. Compares the three editable properties only; the key fields and
        /// CreateDate are never updated here.
        /// </summary>
        public void UpdateChanges(UserAssocInvitation newdata)
        {
            int changeCounts = 0;
            if (this.CurrentStatus != newdata.CurrentStatus)
            {
                this.CurrentStatus = newdata.CurrentStatus;
            	this.IsCurrentStatusModified = true;
            	changeCounts ++;
            }
            if (this.InvitationMessage != newdata.InvitationMessage)
            {
                this.InvitationMessage = newdata.InvitationMessage;
            	this.IsInvitationMessageModified = true;
            	changeCounts ++;
            }
            if (this.LastStatusChange != newdata.LastStatusChange)
            {
                this.LastStatusChange = newdata.LastStatusChange;
            	this.IsLastStatusChangeModified = true;
            	changeCounts ++;
            }
            // Overwrites any earlier IsEntityChanged, so an earlier true becomes false when
            // nothing differs.
            this.IsEntityChanged = changeCounts > 0;
        }

        /// <summary>
        /// Recalculates the entity change flag from the modification flags of the
        /// properties and marks a modified invitation message as loaded.
        /// </summary>
        public void NormalizeValues()
        {
            // Auto-updating is turned off while flags are adjusted, and is left on afterwards
            // regardless of its prior value.
            StartAutoUpdating = false;
            // Only raises IsEntityChanged; an entity already flagged as changed stays changed.
            if (!IsEntityChanged)
	            IsEntityChanged = IsCurrentStatusModified || IsInvitationMessageModified || IsLastStatusChangeModified;
            if (IsInvitationMessageModified && !IsInvitationMessageLoaded)
        		IsInvitationMessageLoaded = true;
            StartAutoUpdating = true;
        }

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            return this.ShallowCopy(false, preserveState);
        }

        /// <summary>
        /// Creates a shallow copy of this object. 
        /// The invitation message is only copied when all data is requested.
        /// </summary>
        /// <returns>The copied object.</returns>
        public UserAssocInvitation ShallowCopy(bool allData = false, bool preserveState = false)
		{
            UserAssocInvitation theCopy = new UserAssocInvitation();
            // Auto-updating is off while copying so the setters do not flag modifications on the
            // copy.
            theCopy.StartAutoUpdating = false;
            
            theCopy.FromUserID = this.FromUserID;
            theCopy.ToUserID = this.ToUserID;
            theCopy.CreateDate = this.CreateDate;
            theCopy.CurrentStatus = this.CurrentStatus;
            if (preserveState)
	            theCopy.IsCurrentStatusModified = this.IsCurrentStatusModified;
            else
	            theCopy.IsCurrentStatusModified = false;
            theCopy.LastStatusChange = this.LastStatusChange;
            if (preserveState)
	            theCopy.IsLastStatusChangeModified = this.IsLastStatusChangeModified;
            else
	            theCopy.IsLastStatusChangeModified = false;
			if (allData)
			{
                // Without allData the copy's InvitationMessage stays null and its flags stay
                // false.
                theCopy.InvitationMessage = this.InvitationMessage;
	            if (preserveState)
		            theCopy.IsInvitationMessageModified = this.IsInvitationMessageModified;
	            else
		            theCopy.IsInvitationMessageModified = false;
			}
			
			// Uses this entity's related users, which may trigger the DelLoad delegates.
			theCopy.DistinctString = GetDistinctString(true);

            theCopy.IsPersisted = this.IsPersisted;
            if (preserveState)
	            theCopy.IsEntityChanged = this.IsEntityChanged;
            else
	            theCopy.IsEntityChanged = false;
            theCopy.StartAutoUpdating = true;
			return theCopy;
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n----===== [[UserAssocInvitation]] =====----\r\n");
            sb.Append("  FromUserID = '" + FromUserID + "'");
        	sb.Append(" (natural id)");
            sb.Append("\r\n  ToUserID = '" + ToUserID + "'");
        	sb.Append(" (natural id)");
            sb.Append("\r\n  CreateDate = " + CreateDate);
            // The invitation message is left out of this text form.
            sb.Append("\r\n  CurrentStatus = '" + ((CurrentStatus != null) ? CurrentStatus : "null") + "'");
			if (IsCurrentStatusModified)
        		sb.Append(" (modified)");
			else
        		sb.Append(" (unchanged)");
            sb.Append("\r\n  LastStatusChange = " + (LastStatusChange != null ? LastStatusChange.Value.ToString() : "null"));
			if (IsLastStatusChangeModified)
        		sb.Append(" (modified)");
			else
        		sb.Append(" (unchanged)");
            sb.Append("\r\n");
            return sb.ToString();
        }

		#endregion Public Functions
	}
}
