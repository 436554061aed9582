using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// A kind of link between users (Friend, Work, ...). It has no editable fields.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociationType : IDbEntity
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
			return string.Format("{0}", TypeName);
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

		public UserAssociationType() : base() { }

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

		[Editable(false), Required]
		[DataMember(IsRequired = true)]
		public string TypeName
		{
			get { return _TypeName; }
			set
			{
				if (_TypeName != value)
				{
					_TypeName = value;
				}
			}
		}
		private string _TypeName = default(string);

		#endregion Entity properties

		#region Dependent entities

		/// <summary>
		/// Created empty on first read, so it is never null.
		/// </summary>
		[DataMember]
		public EventCalendarShareCircleSet EventCalendarShareCircles
		{
			get
			{
				if (_EventCalendarShareCircles == null) _EventCalendarShareCircles = new EventCalendarShareCircleSet();
				return _EventCalendarShareCircles;
			}
			set { _EventCalendarShareCircles = value; }
		}
		private EventCalendarShareCircleSet _EventCalendarShareCircles = null;

		/// <summary>
		/// The stored EventCalendarShareCircle entities that depend on this one (a live query set by the store).
		/// </summary>
		public IEnumerable<EventCalendarShareCircle> EventCalendarShareCircleEnum { get; set; }

		/// <summary>
		/// Dependent EventCalendarShareCircle entities to be saved together with this one.
		/// </summary>
		[DataMember]
		public EventCalendarShareCircle[] ChangedEventCalendarShareCircles { get; set; }

		/// <summary>
		/// Created empty on first read, so it is never null.
		/// </summary>
		[DataMember]
		public UserAssociationSet UserAssociations
		{
			get
			{
				if (_UserAssociations == null) _UserAssociations = new UserAssociationSet();
				return _UserAssociations;
			}
			set { _UserAssociations = value; }
		}
		private UserAssociationSet _UserAssociations = null;

		/// <summary>
		/// The stored UserAssociation entities that depend on this one (a live query set by the store).
		/// </summary>
		public IEnumerable<UserAssociation> UserAssociationEnum { get; set; }

		/// <summary>
		/// Dependent UserAssociation entities to be saved together with this one.
		/// </summary>
		[DataMember]
		public UserAssociation[] ChangedUserAssociations { get; set; }

		#endregion Dependent entities

		#region Methods

		public bool IsEntityTheSame(UserAssociationType other)
		{
			if (other == null) return false;
			return ID == other.ID;
		}

		/// <summary>
		/// No field is editable, so a persisted "to" is left as it is. Otherwise every field is copied over.
		/// </summary>
		public static void MergeChanges(UserAssociationType from, UserAssociationType to)
		{
			if (to.IsPersisted)
			{
			}
			else
			{
				to.IsPersisted = from.IsPersisted;
				to.ID = from.ID;
				to.TypeName = from.TypeName;
			}
		}

		/// <summary>
		/// Fills required text fields left null with "" while tracking is off.
		/// </summary>
		public void NormalizeValues()
		{
			StartAutoUpdating = false;
			if (TypeName == null) TypeName = "";
			StartAutoUpdating = true;
		}

		IDbEntity IDbEntity.ShallowCopy(bool preserveState)
		{
			return ShallowCopy(false, preserveState);
		}

		/// <summary>
		/// Copies the fields but no references or dependents, and IsEntityChanged only with preserveState.
		/// </summary>
		public UserAssociationType ShallowCopy(bool allData = false, bool preserveState = false)
		{
			UserAssociationType newObj = new UserAssociationType();
			newObj.StartAutoUpdating = false;
			newObj.ID = this.ID;
			newObj.TypeName = this.TypeName;
			newObj.DistinctString = GetDistinctString(true);
			newObj.IsPersisted = this.IsPersisted;
			if (preserveState) newObj.IsEntityChanged = this.IsEntityChanged; else newObj.IsEntityChanged = false;
			newObj.StartAutoUpdating = true;
			return newObj;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\r\n----===== [[UserAssociationType]] =====----\r\n");
			sb.Append("  ID = " + ID);
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  TypeName = " + (TypeName == null ? "null" : "'" + TypeName + "'"));
			sb.Append("\r\n");
			return sb.ToString();
		}

		#endregion Methods
	}
}
