using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// How a user profile value is typed and serialized. It has no editable fields; the store matches
	/// it on (ClrType, SerializationProvider, SerializeType).
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserProfileType : IDbEntity
	{
		#region IDbEntity members

		public string CacheKey { get { return ID.ToString(); } }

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
		/// The key fields, one "name = value" line each.
		/// </summary>
		public string SignatureString
		{
			get
			{
				string signature = "";
				signature += "ID = " + ID + "\r\n";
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
			return string.Format("{0} ({1}, {2})", ClrType, SerializeType, SerializationProvider);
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

		public UserProfileType() : base() { }

		#region Entity properties

		[Key, Editable(false)]
		[DataMember(IsRequired = true)]
		public int ID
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
		private int _ID = default(int);

		[Editable(false)]
		[DataMember(IsRequired = false)]
		public string ClrType
		{
			get { return _ClrType; }
			set
			{
				if (_ClrType != value)
				{
					_ClrType = value;
				}
			}
		}
		private string _ClrType = default(string);

		[Editable(false)]
		[DataMember(IsRequired = false)]
		public string SerializationProvider
		{
			get { return _SerializationProvider; }
			set
			{
				if (_SerializationProvider != value)
				{
					_SerializationProvider = value;
				}
			}
		}
		private string _SerializationProvider = default(string);

		[Editable(false)]
		[DataMember(IsRequired = false)]
		public string SerializeType
		{
			get { return _SerializeType; }
			set
			{
				if (_SerializeType != value)
				{
					_SerializeType = value;
				}
			}
		}
		private string _SerializeType = default(string);

		#endregion Entity properties

		#region Dependent entities

		/// <summary>
		/// Created empty on first read, so it is never null.
		/// </summary>
		[DataMember]
		public UserProfileSet UserProfiles
		{
			get
			{
				if (_UserProfiles == null) _UserProfiles = new UserProfileSet();
				return _UserProfiles;
			}
			set { _UserProfiles = value; }
		}
		private UserProfileSet _UserProfiles = null;

		/// <summary>
		/// The stored UserProfile entities that depend on this one (a live query set by the store).
		/// </summary>
		public IEnumerable<UserProfile> UserProfileEnum { get; set; }

		/// <summary>
		/// Dependent UserProfile entities to be saved together with this one.
		/// </summary>
		[DataMember]
		public UserProfile[] ChangedUserProfiles { get; set; }

		#endregion Dependent entities

		#region Methods

		public bool IsEntityTheSame(UserProfileType other)
		{
			if (other == null) return false;
			return ID == other.ID;
		}

		/// <summary>
		/// No field is editable, so a persisted "to" is left as it is. Otherwise every field is copied over.
		/// </summary>
		public static void MergeChanges(UserProfileType from, UserProfileType to)
		{
			if (to.IsPersisted)
			{
			}
			else
			{
				to.IsPersisted = from.IsPersisted;
				to.ID = from.ID;
				to.ClrType = from.ClrType;
				to.SerializationProvider = from.SerializationProvider;
				to.SerializeType = from.SerializeType;
			}
		}

		/// <summary>
		/// Turns tracking back on; no field needs filling.
		/// </summary>
		public void NormalizeValues()
		{
			StartAutoUpdating = false;
			StartAutoUpdating = true;
		}

		IDbEntity IDbEntity.ShallowCopy(bool preserveState)
		{
			return ShallowCopy(false, preserveState);
		}

		/// <summary>
		/// Copies the fields but no references or dependents, and IsEntityChanged only with preserveState.
		/// </summary>
		public UserProfileType ShallowCopy(bool allData = false, bool preserveState = false)
		{
			UserProfileType newObj = new UserProfileType();
			newObj.StartAutoUpdating = false;
			newObj.ID = this.ID;
			newObj.ClrType = this.ClrType;
			newObj.SerializationProvider = this.SerializationProvider;
			newObj.SerializeType = this.SerializeType;
			newObj.DistinctString = GetDistinctString(true);
			newObj.IsPersisted = this.IsPersisted;
			if (preserveState) newObj.IsEntityChanged = this.IsEntityChanged; else newObj.IsEntityChanged = false;
			newObj.StartAutoUpdating = true;
			return newObj;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\r\n----===== [[UserProfileType]] =====----\r\n");
			sb.Append("  ID = " + ID);
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  ClrType = " + (ClrType == null ? "null" : "'" + ClrType + "'"));
			sb.Append("\r\n");
			sb.Append("  SerializationProvider = " + (SerializationProvider == null ? "null" : "'" + SerializationProvider + "'"));
			sb.Append("\r\n");
			sb.Append("  SerializeType = " + (SerializeType == null ? "null" : "'" + SerializeType + "'"));
			sb.Append("\r\n");
			return sb.ToString();
		}

		#endregion Methods
	}
}
