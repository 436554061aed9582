using System;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// One named profile property of an application, or of a user in it. The store matches it on
	/// (PropName, ApplicationID, UserID); BinaryValue and StringValue are large fields loaded on their own.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserProfile : IDbEntity
	{
		#region IDbEntity members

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
				signature += "ID = " + ID + "\r\n";
				if (IsLastAccessTimeModified) signature += "Modified [LastAccessTime] = " + LastAccessTime + "\r\n";
				if (IsLastUpdateTimeModified) signature += "Modified [LastUpdateTime] = " + LastUpdateTime + "\r\n";
				if (IsBinaryValueModified) signature += "Modified [BinaryValue] = " + BinaryValue + "\r\n";
				if (IsStringValueModified) signature += "Modified [StringValue] = " + StringValue + "\r\n";
				if (IsValueMimeTypeModified) signature += "Modified [ValueMimeType] = " + ValueMimeType + "\r\n";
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
			return string.Format("{0}", PropName);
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

		public UserProfile() : base() { }

		#region Entity properties

		[Key, Editable(false)]
		[DataMember(IsRequired = true)]
		public long ID
		{
			get { return _ID; }
			set
			{
				if (_ID != value)
				{
					_ID = value;
				}
			}
		}
		private long _ID = default(long);

		[Editable(false), Required]
		[DataMember(IsRequired = true)]
		public string PropName
		{
			get { return _PropName; }
			set
			{
				if (_PropName != value)
				{
					_PropName = value;
				}
			}
		}
		private string _PropName = default(string);

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public DateTime? LastAccessTime
		{
			get { return _LastAccessTime; }
			set
			{
				if (_LastAccessTime != value)
				{
					_LastAccessTime = value;
					if (StartAutoUpdating) IsLastAccessTimeModified = true;
				}
			}
		}
		private DateTime? _LastAccessTime = default(DateTime?);

		[DataMember]
		public bool IsLastAccessTimeModified { get { return _isLastAccessTimeModified; } set { _isLastAccessTimeModified = value; } }
		private bool _isLastAccessTimeModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public DateTime? LastUpdateTime
		{
			get { return _LastUpdateTime; }
			set
			{
				if (_LastUpdateTime != value)
				{
					_LastUpdateTime = value;
					if (StartAutoUpdating) IsLastUpdateTimeModified = true;
				}
			}
		}
		private DateTime? _LastUpdateTime = default(DateTime?);

		[DataMember]
		public bool IsLastUpdateTimeModified { get { return _isLastUpdateTimeModified; } set { _isLastUpdateTimeModified = value; } }
		private bool _isLastUpdateTimeModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public byte[] BinaryValue
		{
			get { return _BinaryValue; }
			set
			{
				if (_BinaryValue != value)
				{
					_BinaryValue = value;
					if (StartAutoUpdating) IsBinaryValueModified = true;
				}
			}
		}
		private byte[] _BinaryValue = default(byte[]);

		[DataMember]
		public bool IsBinaryValueModified { get { return _isBinaryValueModified; } set { _isBinaryValueModified = value; } }
		private bool _isBinaryValueModified = false;

		/// <summary>
		/// Whether the large field BinaryValue holds the stored value; ShallowCopy copies it only with allData.
		/// </summary>
		[DataMember]
		public bool IsBinaryValueLoaded { get { return _isBinaryValueLoaded; } set { _isBinaryValueLoaded = value; } }
		private bool _isBinaryValueLoaded = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string StringValue
		{
			get { return _StringValue; }
			set
			{
				if (_StringValue != value)
				{
					_StringValue = value;
					if (StartAutoUpdating) IsStringValueModified = true;
				}
			}
		}
		private string _StringValue = default(string);

		[DataMember]
		public bool IsStringValueModified { get { return _isStringValueModified; } set { _isStringValueModified = value; } }
		private bool _isStringValueModified = false;

		/// <summary>
		/// Whether the large field StringValue holds the stored value; ShallowCopy copies it only with allData.
		/// </summary>
		[DataMember]
		public bool IsStringValueLoaded { get { return _isStringValueLoaded; } set { _isStringValueLoaded = value; } }
		private bool _isStringValueLoaded = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string ValueMimeType
		{
			get { return _ValueMimeType; }
			set
			{
				if (_ValueMimeType != value)
				{
					_ValueMimeType = value;
					if (StartAutoUpdating) IsValueMimeTypeModified = true;
				}
			}
		}
		private string _ValueMimeType = default(string);

		[DataMember]
		public bool IsValueMimeTypeModified { get { return _isValueMimeTypeModified; } set { _isValueMimeTypeModified = value; } }
		private bool _isValueMimeTypeModified = false;

		[Editable(false)]
		[DataMember(IsRequired = false)]
		public string ApplicationID
		{
			get { return _ApplicationID; }
			set
			{
				if (_ApplicationID != value)
				{
					_ApplicationID = value;
				}
			}
		}
		private string _ApplicationID = default(string);

		[Editable(false)]
		[DataMember(IsRequired = true)]
		public int TypeID
		{
			get { return _TypeID; }
			set
			{
				if (_TypeID != value)
				{
					_TypeID = value;
				}
			}
		}
		private int _TypeID = default(int);

		[Editable(false)]
		[DataMember(IsRequired = false)]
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

		#endregion Entity properties

		#region Entity references

		/// <summary>
		/// The Application_ this entity refers to through ApplicationID. While unset it is loaded on read by
		/// AutoLoadApplication_Ref, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public Application_ Application_Ref
		{
			get
			{
				if (_Application_Ref == null && AutoLoadApplication_Ref != null) _Application_Ref = AutoLoadApplication_Ref();
				return _Application_Ref;
			}
			set { _Application_Ref = value; }
		}
		private Application_ _Application_Ref = null;

		public Func<Application_> AutoLoadApplication_Ref = null;

		/// <summary>
		/// The UserProfileType this entity refers to through TypeID. While unset it is loaded on read by
		/// AutoLoadUserProfileTypeRef, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public UserProfileType UserProfileTypeRef
		{
			get
			{
				if (_UserProfileTypeRef == null && AutoLoadUserProfileTypeRef != null) _UserProfileTypeRef = AutoLoadUserProfileTypeRef();
				return _UserProfileTypeRef;
			}
			set { _UserProfileTypeRef = value; }
		}
		private UserProfileType _UserProfileTypeRef = null;

		public Func<UserProfileType> AutoLoadUserProfileTypeRef = null;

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

		/// <summary>
		/// A persisted "to" takes only the fields modified in "from" and not yet in "to", so its own
		/// edits win. Otherwise every field and flag is copied over.
		/// </summary>
		public static void MergeChanges(UserProfile from, UserProfile to)
		{
			if (to.IsPersisted)
			{
				if (from.IsLastAccessTimeModified && !to.IsLastAccessTimeModified)
				{
					to.LastAccessTime = from.LastAccessTime;
					to.IsLastAccessTimeModified = true;
				}
				if (from.IsLastUpdateTimeModified && !to.IsLastUpdateTimeModified)
				{
					to.LastUpdateTime = from.LastUpdateTime;
					to.IsLastUpdateTimeModified = true;
				}
				if (from.IsBinaryValueModified && !to.IsBinaryValueModified)
				{
					to.BinaryValue = from.BinaryValue;
					to.IsBinaryValueModified = true;
				}
				if (from.IsStringValueModified && !to.IsStringValueModified)
				{
					to.StringValue = from.StringValue;
					to.IsStringValueModified = true;
				}
				if (from.IsValueMimeTypeModified && !to.IsValueMimeTypeModified)
				{
					to.ValueMimeType = from.ValueMimeType;
					to.IsValueMimeTypeModified = true;
				}
			}
			else
			{
				to.IsPersisted = from.IsPersisted;
				to.ID = from.ID;
				to.PropName = from.PropName;
				to.LastAccessTime = from.LastAccessTime;
				to.IsLastAccessTimeModified = from.IsLastAccessTimeModified;
				to.LastUpdateTime = from.LastUpdateTime;
				to.IsLastUpdateTimeModified = from.IsLastUpdateTimeModified;
				to.BinaryValue = from.BinaryValue;
				to.IsBinaryValueModified = from.IsBinaryValueModified;
				to.StringValue = from.StringValue;
				to.IsStringValueModified = from.IsStringValueModified;
				to.ValueMimeType = from.ValueMimeType;
				to.IsValueMimeTypeModified = from.IsValueMimeTypeModified;
				to.ApplicationID = from.ApplicationID;
				to.TypeID = from.TypeID;
				to.UserID = from.UserID;
			}
		}

		/// <summary>
		/// Fills required text fields left null with "" while tracking is off, and raises
		/// IsEntityChanged when a field is flagged as modified.
		/// </summary>
		public void NormalizeValues()
		{
			StartAutoUpdating = false;
			if (PropName == null) PropName = "";
			if (!IsEntityChanged)
				IsEntityChanged = IsLastAccessTimeModified || IsLastUpdateTimeModified || IsBinaryValueModified || IsStringValueModified || IsValueMimeTypeModified;
			if (IsBinaryValueModified && !IsBinaryValueLoaded) IsBinaryValueLoaded = true;
			if (IsStringValueModified && !IsStringValueLoaded) IsStringValueLoaded = true;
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
		public UserProfile ShallowCopy(bool allData = false, bool preserveState = false)
		{
			UserProfile newObj = new UserProfile();
			newObj.StartAutoUpdating = false;
			newObj.ID = this.ID;
			newObj.PropName = this.PropName;
			newObj.LastAccessTime = this.LastAccessTime;
			if (preserveState) newObj.IsLastAccessTimeModified = this.IsLastAccessTimeModified; else newObj.IsLastAccessTimeModified = false;
			newObj.LastUpdateTime = this.LastUpdateTime;
			if (preserveState) newObj.IsLastUpdateTimeModified = this.IsLastUpdateTimeModified; else newObj.IsLastUpdateTimeModified = false;
			newObj.ValueMimeType = this.ValueMimeType;
			if (preserveState) newObj.IsValueMimeTypeModified = this.IsValueMimeTypeModified; else newObj.IsValueMimeTypeModified = false;
			newObj.ApplicationID = this.ApplicationID;
			newObj.TypeID = this.TypeID;
			newObj.UserID = this.UserID;
			if (allData)
			{
				newObj.BinaryValue = this.BinaryValue;
				if (preserveState) newObj.IsBinaryValueModified = this.IsBinaryValueModified; else newObj.IsBinaryValueModified = false;
				newObj.IsBinaryValueLoaded = this.IsBinaryValueLoaded;
				newObj.StringValue = this.StringValue;
				if (preserveState) newObj.IsStringValueModified = this.IsStringValueModified; else newObj.IsStringValueModified = false;
				newObj.IsStringValueLoaded = this.IsStringValueLoaded;
			}
			newObj.DistinctString = GetDistinctString(true);
			newObj.IsPersisted = this.IsPersisted;
			if (preserveState) newObj.IsEntityChanged = this.IsEntityChanged; else newObj.IsEntityChanged = false;
			newObj.StartAutoUpdating = true;
			return newObj;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\r\n----===== [[UserProfile]] =====----\r\n");
			sb.Append("  ID = " + ID);
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  PropName = " + (PropName == null ? "null" : "'" + PropName + "'"));
			sb.Append("\r\n");
			sb.Append("  LastAccessTime = " + (LastAccessTime == null ? "null" : "'" + LastAccessTime + "'"));
			sb.Append(IsLastAccessTimeModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  LastUpdateTime = " + (LastUpdateTime == null ? "null" : "'" + LastUpdateTime + "'"));
			sb.Append(IsLastUpdateTimeModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  ValueMimeType = " + (ValueMimeType == null ? "null" : "'" + ValueMimeType + "'"));
			sb.Append(IsValueMimeTypeModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  ApplicationID = " + (ApplicationID == null ? "null" : "'" + ApplicationID + "'"));
			sb.Append("\r\n");
			sb.Append("  TypeID = " + TypeID);
			sb.Append("\r\n");
			sb.Append("  UserID = " + (UserID == null ? "null" : "'" + UserID + "'"));
			sb.Append("\r\n");
			return sb.ToString();
		}

		#endregion Methods
	}
}
