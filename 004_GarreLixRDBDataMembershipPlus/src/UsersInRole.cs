using System;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// A role held by a user, keyed by (RoleID, UserID); AdminID is the administrator who last set it.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UsersInRole : IDbEntity
	{
		#region IDbEntity members

		/// <summary>
		/// The key fields joined by ':'; a null key gives an empty part.
		/// </summary>
		public string CacheKey { get { return RoleID + ":" + UserID; } }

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
				signature += "RoleID = " + RoleID + "\r\n";
				signature += "UserID = " + UserID + "\r\n";
				if (IsSubPriorityModified) signature += "Modified [SubPriority] = " + SubPriority + "\r\n";
				if (IsLastModifiedModified) signature += "Modified [LastModified] = " + LastModified + "\r\n";
				if (IsAdminIDModified) signature += "Modified [AdminID] = " + AdminID + "\r\n";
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
			return string.Format("{0} in {1}", (User_UserID != null ? User_UserID.DistinctString : ""), (RoleRef != null ? RoleRef.DistinctString : ""));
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

		public UsersInRole() : base() { }

		#region Entity properties

		[Key, Editable(false)]
		[DataMember(IsRequired = true)]
		public int RoleID
		{
			get { return _RoleID; }
			set
			{
				if (_RoleID != value)
				{
					_RoleID = value;
				}
			}
		}
		private int _RoleID = default(int);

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

		[Editable(false), Required]
		[DataMember(IsRequired = true)]
		public DateTime AssignDate
		{
			get { return _AssignDate; }
			set
			{
				if (_AssignDate != value)
				{
					_AssignDate = value;
				}
			}
		}
		private DateTime _AssignDate = default(DateTime);

		[Editable(true)]
		[DataMember(IsRequired = true)]
		public int SubPriority
		{
			get { return _SubPriority; }
			set
			{
				if (_SubPriority != value)
				{
					_SubPriority = value;
					if (StartAutoUpdating) IsSubPriorityModified = true;
				}
			}
		}
		private int _SubPriority = default(int);

		[DataMember]
		public bool IsSubPriorityModified { get { return _isSubPriorityModified; } set { _isSubPriorityModified = value; } }
		private bool _isSubPriorityModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public DateTime? LastModified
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
		private DateTime? _LastModified = default(DateTime?);

		[DataMember]
		public bool IsLastModifiedModified { get { return _isLastModifiedModified; } set { _isLastModifiedModified = value; } }
		private bool _isLastModifiedModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string AdminID
		{
			get { return _AdminID; }
			set
			{
				if (_AdminID != value)
				{
					_AdminID = value;
					if (StartAutoUpdating) IsAdminIDModified = true;
				}
			}
		}
		private string _AdminID = default(string);

		[DataMember]
		public bool IsAdminIDModified { get { return _isAdminIDModified; } set { _isAdminIDModified = value; } }
		private bool _isAdminIDModified = false;

		#endregion Entity properties

		#region Entity references

		/// <summary>
		/// The Role this entity refers to through RoleID. While unset it is loaded on read by
		/// AutoLoadRoleRef, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public Role RoleRef
		{
			get
			{
				if (_RoleRef == null && AutoLoadRoleRef != null) _RoleRef = AutoLoadRoleRef();
				return _RoleRef;
			}
			set { _RoleRef = value; }
		}
		private Role _RoleRef = null;

		public Func<Role> AutoLoadRoleRef = null;

		/// <summary>
		/// The User this entity refers to through UserID. While unset it is loaded on read by
		/// AutoLoadUser_UserID, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public User User_UserID
		{
			get
			{
				if (_User_UserID == null && AutoLoadUser_UserID != null) _User_UserID = AutoLoadUser_UserID();
				return _User_UserID;
			}
			set { _User_UserID = value; }
		}
		private User _User_UserID = null;

		public Func<User> AutoLoadUser_UserID = null;

		/// <summary>
		/// The User this entity refers to through AdminID. While unset it is loaded on read by
		/// AutoLoadUser_AdminID, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public User User_AdminID
		{
			get
			{
				if (_User_AdminID == null && AutoLoadUser_AdminID != null) _User_AdminID = AutoLoadUser_AdminID();
				return _User_AdminID;
			}
			set { _User_AdminID = value; }
		}
		private User _User_AdminID = null;

		public Func<User> AutoLoadUser_AdminID = null;

		#endregion Entity references

		#region Methods

		public bool IsEntityTheSame(UsersInRole other)
		{
			if (other == null) return false;
			return RoleID == other.RoleID && UserID == other.UserID;
		}

		/// <summary>
		/// A persisted "to" takes only the fields modified in "from" and not yet in "to", so its own
		/// edits win. Otherwise every field and flag is copied over.
		/// </summary>
		public static void MergeChanges(UsersInRole from, UsersInRole to)
		{
			if (to.IsPersisted)
			{
				if (from.IsSubPriorityModified && !to.IsSubPriorityModified)
				{
					to.SubPriority = from.SubPriority;
					to.IsSubPriorityModified = true;
				}
				if (from.IsLastModifiedModified && !to.IsLastModifiedModified)
				{
					to.LastModified = from.LastModified;
					to.IsLastModifiedModified = true;
				}
				if (from.IsAdminIDModified && !to.IsAdminIDModified)
				{
					to.AdminID = from.AdminID;
					to.IsAdminIDModified = true;
				}
			}
			else
			{
				to.IsPersisted = from.IsPersisted;
				to.RoleID = from.RoleID;
				to.UserID = from.UserID;
				to.AssignDate = from.AssignDate;
				to.SubPriority = from.SubPriority;
				to.IsSubPriorityModified = from.IsSubPriorityModified;
				to.LastModified = from.LastModified;
				to.IsLastModifiedModified = from.IsLastModifiedModified;
				to.AdminID = from.AdminID;
				to.IsAdminIDModified = from.IsAdminIDModified;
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
				IsEntityChanged = IsSubPriorityModified || IsLastModifiedModified || IsAdminIDModified;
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
		public UsersInRole ShallowCopy(bool allData = false, bool preserveState = false)
		{
			UsersInRole newObj = new UsersInRole();
			newObj.StartAutoUpdating = false;
			newObj.RoleID = this.RoleID;
			newObj.UserID = this.UserID;
			newObj.AssignDate = this.AssignDate;
			newObj.SubPriority = this.SubPriority;
			if (preserveState) newObj.IsSubPriorityModified = this.IsSubPriorityModified; else newObj.IsSubPriorityModified = false;
			newObj.LastModified = this.LastModified;
			if (preserveState) newObj.IsLastModifiedModified = this.IsLastModifiedModified; else newObj.IsLastModifiedModified = false;
			newObj.AdminID = this.AdminID;
			if (preserveState) newObj.IsAdminIDModified = this.IsAdminIDModified; else newObj.IsAdminIDModified = false;
			newObj.DistinctString = GetDistinctString(true);
			newObj.IsPersisted = this.IsPersisted;
			if (preserveState) newObj.IsEntityChanged = this.IsEntityChanged; else newObj.IsEntityChanged = false;
			newObj.StartAutoUpdating = true;
			return newObj;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\r\n----===== [[UsersInRole]] =====----\r\n");
			sb.Append("  RoleID = " + RoleID);
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  UserID = " + (UserID == null ? "null" : "'" + UserID + "'"));
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  AssignDate = " + AssignDate);
			sb.Append("\r\n");
			sb.Append("  SubPriority = " + SubPriority);
			sb.Append(IsSubPriorityModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  LastModified = " + (LastModified == null ? "null" : "'" + LastModified + "'"));
			sb.Append(IsLastModifiedModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  AdminID = " + (AdminID == null ? "null" : "'" + AdminID + "'"));
			sb.Append(IsAdminIDModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			return sb.ToString();
		}

		#endregion Methods
	}
}
