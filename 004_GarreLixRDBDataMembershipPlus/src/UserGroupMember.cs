using System;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Membership of a user in a user group, keyed by (UserGroupID, UserID).
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserGroupMember : IDbEntity
	{
		#region IDbEntity members

		/// <summary>
		/// The key fields joined by ':'; a null key gives an empty part.
		/// </summary>
		public string CacheKey { get { return UserGroupID + ":" + UserID; } }

		[DataMember]
		public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }
		private bool _isPersisted = false;

		/// <summary>
		/// While false, setting an editable field does not raise its Modified flag. Not a DataMember,
		/// so a deserialized entity starts with it off.
		/// </summary>
		public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }
		private bool _startAutoUpdating = false;

		[DataMember]
		public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }
		private int _updateIndex = -1;

		/// <summary>
		/// The key fields, then only the fields flagged as modified, one "name = value" line each.
		/// </summary>
		public string SignatureString
		{
			get
			{
				string signature = "";
				signature += "UserGroupID = " + UserGroupID + "\r\n";
				signature += "UserID = " + UserID + "\r\n";
				if (IsAccessDeniedModified) signature += "Modified [AccessDenied] = " + AccessDenied + "\r\n";
				if (IsActivityNotificationModified) signature += "Modified [ActivityNotification] = " + ActivityNotification + "\r\n";
				if (IsSubscribedToModified) signature += "Modified [SubscribedTo] = " + SubscribedTo + "\r\n";
				return signature.Trim();
			}
		}

		/// <summary>
		/// Computed on first read and kept until set back to null.
		/// </summary>
		[DataMember]
		public string DistinctString
		{
			get
			{
				if (_distinctString == null) _distinctString = GetDistinctString(true);
				return _distinctString;
			}
			set { _distinctString = value; }
		}
		private string _distinctString = null;

		private string GetDistinctString(bool ShowPathInfo)
		{
			return string.Format("{0} in {1}", (UserRef != null ? UserRef.DistinctString : ""), (UserGroupRef != null ? UserGroupRef.DistinctString : ""));
		}

		/// <summary>
		/// Starts true, so a new entity counts as changed until it is stored or copied without its state.
		/// </summary>
		[DataMember]
		public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }
		private bool _isEntityChanged = true;

		[DataMember]
		public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }
		private bool _isDeleted = false;

		#endregion IDbEntity members

		public UserGroupMember() : base() { }

		#region Entity properties

		[Key, Editable(false)]
		[DataMember(IsRequired = true)]
		public string UserGroupID
		{
			get { return _UserGroupID; }
			set
			{
				if (_UserGroupID != value)
				{
					_UserGroupID = value;
				}
			}
		}
		private string _UserGroupID = default(string);

		[Key, Editable(false)]
		[DataMember(IsRequired = true)]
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
		private string _UserID = default(string);

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public bool? AccessDenied
		{
			get { return _AccessDenied; }
			set
			{
				if (_AccessDenied != value)
				{
					_AccessDenied = value;
					if (StartAutoUpdating) IsAccessDeniedModified = true;
				}
			}
		}
		private bool? _AccessDenied = default(bool?);

		[DataMember]
		public bool IsAccessDeniedModified { get { return _isAccessDeniedModified; } set { _isAccessDeniedModified = value; } }
		private bool _isAccessDeniedModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public bool? ActivityNotification
		{
			get { return _ActivityNotification; }
			set
			{
				if (_ActivityNotification != value)
				{
					_ActivityNotification = value;
					if (StartAutoUpdating) IsActivityNotificationModified = true;
				}
			}
		}
		private bool? _ActivityNotification = default(bool?);

		[DataMember]
		public bool IsActivityNotificationModified { get { return _isActivityNotificationModified; } set { _isActivityNotificationModified = value; } }
		private bool _isActivityNotificationModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public bool? SubscribedTo
		{
			get { return _SubscribedTo; }
			set
			{
				if (_SubscribedTo != value)
				{
					_SubscribedTo = value;
					if (StartAutoUpdating) IsSubscribedToModified = true;
				}
			}
		}
		private bool? _SubscribedTo = default(bool?);

		[DataMember]
		public bool IsSubscribedToModified { get { return _isSubscribedToModified; } set { _isSubscribedToModified = value; } }
		private bool _isSubscribedToModified = false;

		#endregion Entity properties

		#region Entity references

		/// <summary>
		/// The UserGroup this entity refers to through UserGroupID. While unset it is loaded on read by
		/// AutoLoadUserGroupRef, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public UserGroup UserGroupRef
		{
			get
			{
				if (_UserGroupRef == null && AutoLoadUserGroupRef != null) _UserGroupRef = AutoLoadUserGroupRef();
				return _UserGroupRef;
			}
			set { _UserGroupRef = value; }
		}
		private UserGroup _UserGroupRef = null;

		public Func<UserGroup> AutoLoadUserGroupRef = null;

		/// <summary>
		/// The User this entity refers to through UserID. While unset it is loaded on read by
		/// AutoLoadUserRef, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public User UserRef
		{
			get
			{
				if (_UserRef == null && AutoLoadUserRef != null) _UserRef = AutoLoadUserRef();
				return _UserRef;
			}
			set { _UserRef = value; }
		}
		private User _UserRef = null;

		public Func<User> AutoLoadUserRef = null;

		#endregion Entity references

		#region Methods

		public bool IsEntityTheSame(UserGroupMember other)
		{
			if (other == null) return false;
			return UserGroupID == other.UserGroupID && UserID == other.UserID;
		}

		/// <summary>
		/// A persisted "to" takes only the fields modified in "from" and not yet in "to", so its own
		/// edits win. Otherwise every field and flag is copied over.
		/// </summary>
		public static void MergeChanges(UserGroupMember from, UserGroupMember to)
		{
			if (to.IsPersisted)
			{
				if (from.IsAccessDeniedModified && !to.IsAccessDeniedModified)
				{
					to.AccessDenied = from.AccessDenied;
					to.IsAccessDeniedModified = true;
				}
				if (from.IsActivityNotificationModified && !to.IsActivityNotificationModified)
				{
					to.ActivityNotification = from.ActivityNotification;
					to.IsActivityNotificationModified = true;
				}
				if (from.IsSubscribedToModified && !to.IsSubscribedToModified)
				{
					to.SubscribedTo = from.SubscribedTo;
					to.IsSubscribedToModified = true;
				}
			}
			else
			{
				to.IsPersisted = from.IsPersisted;
				to.UserGroupID = from.UserGroupID;
				to.UserID = from.UserID;
				to.AccessDenied = from.AccessDenied;
				to.IsAccessDeniedModified = from.IsAccessDeniedModified;
				to.ActivityNotification = from.ActivityNotification;
				to.IsActivityNotificationModified = from.IsActivityNotificationModified;
				to.SubscribedTo = from.SubscribedTo;
				to.IsSubscribedToModified = from.IsSubscribedToModified;
			}
		}

		/// <summary>
		/// Fills required text fields left null with "" while tracking is off, and raises
		/// IsEntityChanged when a field is flagged as modified.
		/// </summary>
		public void NormalizeValues()
		{
			StartAutoUpdating = false;
			if (!IsEntityChanged)
				IsEntityChanged = IsAccessDeniedModified || IsActivityNotificationModified || IsSubscribedToModified;
			StartAutoUpdating = true;
		}

		IDbEntity IDbEntity.ShallowCopy(bool preserveState)
		{
			return ShallowCopy(false, preserveState);
		}

		/// <summary>
		/// Copies the fields but no references or dependents. Large fields are copied only with
		/// allData, and Modified flags and IsEntityChanged only with preserveState.
		/// </summary>
		public UserGroupMember ShallowCopy(bool allData = false, bool preserveState = false)
		{
			UserGroupMember newObj = new UserGroupMember();
			newObj.StartAutoUpdating = false;
			newObj.UserGroupID = this.UserGroupID;
			newObj.UserID = this.UserID;
			newObj.AccessDenied = this.AccessDenied;
			if (preserveState) newObj.IsAccessDeniedModified = this.IsAccessDeniedModified; else newObj.IsAccessDeniedModified = false;
			newObj.ActivityNotification = this.ActivityNotification;
			if (preserveState) newObj.IsActivityNotificationModified = this.IsActivityNotificationModified; else newObj.IsActivityNotificationModified = false;
			newObj.SubscribedTo = this.SubscribedTo;
			if (preserveState) newObj.IsSubscribedToModified = this.IsSubscribedToModified; else newObj.IsSubscribedToModified = false;
			newObj.DistinctString = GetDistinctString(true);
			newObj.IsPersisted = this.IsPersisted;
			if (preserveState) newObj.IsEntityChanged = this.IsEntityChanged; else newObj.IsEntityChanged = false;
			newObj.StartAutoUpdating = true;
			return newObj;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\r\n----===== [[UserGroupMember]] =====----\r\n");
			sb.Append("  UserGroupID = " + (UserGroupID == null ? "null" : "'" + UserGroupID + "'"));
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  UserID = " + (UserID == null ? "null" : "'" + UserID + "'"));
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  AccessDenied = " + (AccessDenied == null ? "null" : "'" + AccessDenied + "'"));
			sb.Append(IsAccessDeniedModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  ActivityNotification = " + (ActivityNotification == null ? "null" : "'" + ActivityNotification + "'"));
			sb.Append(IsActivityNotificationModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  SubscribedTo = " + (SubscribedTo == null ? "null" : "'" + SubscribedTo + "'"));
			sb.Append(IsSubscribedToModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			return sb.ToString();
		}

		#endregion Methods
	}
}
