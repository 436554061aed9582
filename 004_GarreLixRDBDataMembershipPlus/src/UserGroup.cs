using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// A group of users of an application. Groups form a tree through ParentID (UpperRef); the
	/// description is a large field loaded on its own (IsGroupDescriptionLoaded).
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserGroup : IDbEntity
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
				if (IsGroupDescriptionModified) signature += "Modified [GroupDescription] = " + GroupDescription + "\r\n";
				if (IsGroupNameModified) signature += "Modified [GroupName] = " + GroupName + "\r\n";
				if (IsGroupPassphraseModified) signature += "Modified [GroupPassphrase] = " + GroupPassphrase + "\r\n";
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
			return string.Format("{0}", GroupName);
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

		public UserGroup() : base() { }

		#region Entity properties

		[Key, Editable(false)]
		[DataMember(IsRequired = true)]
		public string ID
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
		private string _ID = default(string);

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string GroupDescription
		{
			get { return _GroupDescription; }
			set
			{
				if (_GroupDescription != value)
				{
					_GroupDescription = value;
					if (StartAutoUpdating) IsGroupDescriptionModified = true;
				}
			}
		}
		private string _GroupDescription = default(string);

		[DataMember]
		public bool IsGroupDescriptionModified { get { return _isGroupDescriptionModified; } set { _isGroupDescriptionModified = value; } }
		private bool _isGroupDescriptionModified = false;

		/// <summary>
		/// Whether the large field GroupDescription holds the stored value; ShallowCopy copies it only with allData.
		/// </summary>
		[DataMember]
		public bool IsGroupDescriptionLoaded { get { return _isGroupDescriptionLoaded; } set { _isGroupDescriptionLoaded = value; } }
		private bool _isGroupDescriptionLoaded = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string GroupName
		{
			get { return _GroupName; }
			set
			{
				if (_GroupName != value)
				{
					_GroupName = value;
					if (StartAutoUpdating) IsGroupNameModified = true;
				}
			}
		}
		private string _GroupName = default(string);

		[DataMember]
		public bool IsGroupNameModified { get { return _isGroupNameModified; } set { _isGroupNameModified = value; } }
		private bool _isGroupNameModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string GroupPassphrase
		{
			get { return _GroupPassphrase; }
			set
			{
				if (_GroupPassphrase != value)
				{
					_GroupPassphrase = value;
					if (StartAutoUpdating) IsGroupPassphraseModified = true;
				}
			}
		}
		private string _GroupPassphrase = default(string);

		[DataMember]
		public bool IsGroupPassphraseModified { get { return _isGroupPassphraseModified; } set { _isGroupPassphraseModified = value; } }
		private bool _isGroupPassphraseModified = false;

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
		public int GroupTypeID
		{
			get { return _GroupTypeID; }
			set
			{
				if (_GroupTypeID != value)
				{
					_GroupTypeID = value;
				}
			}
		}
		private int _GroupTypeID = default(int);

		[Editable(false)]
		[DataMember(IsRequired = false)]
		public string ParentID
		{
			get { return _ParentID; }
			set
			{
				if (_ParentID != value)
				{
					_ParentID = value;
				}
			}
		}
		private string _ParentID = default(string);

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
		/// The UserGroup this entity refers to through ParentID. While unset it is loaded on read by
		/// AutoLoadUpperRef, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public UserGroup UpperRef
		{
			get
			{
				if (_UpperRef == null && AutoLoadUpperRef != null) _UpperRef = AutoLoadUpperRef();
				return _UpperRef;
			}
			set { _UpperRef = value; }
		}
		private UserGroup _UpperRef = null;

		public Func<UserGroup> AutoLoadUpperRef = null;

		/// <summary>
		/// The UserGroupType this entity refers to through GroupTypeID. While unset it is loaded on read by
		/// AutoLoadUserGroupTypeRef, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public UserGroupType UserGroupTypeRef
		{
			get
			{
				if (_UserGroupTypeRef == null && AutoLoadUserGroupTypeRef != null) _UserGroupTypeRef = AutoLoadUserGroupTypeRef();
				return _UserGroupTypeRef;
			}
			set { _UserGroupTypeRef = value; }
		}
		private UserGroupType _UserGroupTypeRef = null;

		public Func<UserGroupType> AutoLoadUserGroupTypeRef = null;

		#endregion Entity references

		#region Dependent entities

		/// <summary>
		/// Created empty on first read, so it is never null.
		/// </summary>
		[DataMember]
		public AnnouncementSet Announcements
		{
			get
			{
				if (_Announcements == null) _Announcements = new AnnouncementSet();
				return _Announcements;
			}
			set { _Announcements = value; }
		}
		private AnnouncementSet _Announcements = null;

		/// <summary>
		/// The stored Announcement entities that depend on this one (a live query set by the store).
		/// </summary>
		public IEnumerable<Announcement> AnnouncementEnum { get; set; }

		/// <summary>
		/// Dependent Announcement entities to be saved together with this one.
		/// </summary>
		[DataMember]
		public Announcement[] ChangedAnnouncements { get; set; }

		/// <summary>
		/// Created empty on first read, so it is never null.
		/// </summary>
		[DataMember]
		public EventCalendarSet EventCalendars
		{
			get
			{
				if (_EventCalendars == null) _EventCalendars = new EventCalendarSet();
				return _EventCalendars;
			}
			set { _EventCalendars = value; }
		}
		private EventCalendarSet _EventCalendars = null;

		/// <summary>
		/// The stored EventCalendar entities that depend on this one (a live query set by the store).
		/// </summary>
		public IEnumerable<EventCalendar> EventCalendarEnum { get; set; }

		/// <summary>
		/// Dependent EventCalendar entities to be saved together with this one.
		/// </summary>
		[DataMember]
		public EventCalendar[] ChangedEventCalendars { get; set; }

		/// <summary>
		/// Created empty on first read, so it is never null.
		/// </summary>
		[DataMember]
		public ShortMessageSet ShortMessages
		{
			get
			{
				if (_ShortMessages == null) _ShortMessages = new ShortMessageSet();
				return _ShortMessages;
			}
			set { _ShortMessages = value; }
		}
		private ShortMessageSet _ShortMessages = null;

		/// <summary>
		/// The stored ShortMessage entities that depend on this one (a live query set by the store).
		/// </summary>
		public IEnumerable<ShortMessage> ShortMessageEnum { get; set; }

		/// <summary>
		/// Dependent ShortMessage entities to be saved together with this one.
		/// </summary>
		[DataMember]
		public ShortMessage[] ChangedShortMessages { get; set; }

		/// <summary>
		/// Created empty on first read, so it is never null.
		/// </summary>
		[DataMember]
		public UserGroupAdminRoleSet UserGroupAdminRoles
		{
			get
			{
				if (_UserGroupAdminRoles == null) _UserGroupAdminRoles = new UserGroupAdminRoleSet();
				return _UserGroupAdminRoles;
			}
			set { _UserGroupAdminRoles = value; }
		}
		private UserGroupAdminRoleSet _UserGroupAdminRoles = null;

		/// <summary>
		/// The stored UserGroupAdminRole entities that depend on this one (a live query set by the store).
		/// </summary>
		public IEnumerable<UserGroupAdminRole> UserGroupAdminRoleEnum { get; set; }

		/// <summary>
		/// Dependent UserGroupAdminRole entities to be saved together with this one.
		/// </summary>
		[DataMember]
		public UserGroupAdminRole[] ChangedUserGroupAdminRoles { get; set; }

		/// <summary>
		/// Created empty on first read, so it is never null.
		/// </summary>
		[DataMember]
		public UserGroupMemberSet UserGroupMembers
		{
			get
			{
				if (_UserGroupMembers == null) _UserGroupMembers = new UserGroupMemberSet();
				return _UserGroupMembers;
			}
			set { _UserGroupMembers = value; }
		}
		private UserGroupMemberSet _UserGroupMembers = null;

		/// <summary>
		/// The stored UserGroupMember entities that depend on this one (a live query set by the store).
		/// </summary>
		public IEnumerable<UserGroupMember> UserGroupMemberEnum { get; set; }

		/// <summary>
		/// Dependent UserGroupMember entities to be saved together with this one.
		/// </summary>
		[DataMember]
		public UserGroupMember[] ChangedUserGroupMembers { get; set; }

		/// <summary>
		/// Created empty on first read, so it is never null.
		/// </summary>
		[DataMember]
		public UserGroupSet UserGroups
		{
			get
			{
				if (_UserGroups == null) _UserGroups = new UserGroupSet();
				return _UserGroups;
			}
			set { _UserGroups = value; }
		}
		private UserGroupSet _UserGroups = null;

		/// <summary>
		/// The stored UserGroup entities that depend on this one (a live query set by the store).
		/// </summary>
		public IEnumerable<UserGroup> UserGroupEnum { get; set; }

		/// <summary>
		/// Dependent UserGroup entities to be saved together with this one.
		/// </summary>
		[DataMember]
		public UserGroup[] ChangedUserGroups { get; set; }

		#endregion Dependent entities

		#region Methods

		public bool IsEntityIdentical(UserGroup other)
		{
			if (other == null) return false;
			if (ID != other.ID) return false;
			return true;
		}

		/// <summary>
		/// A persisted "to" takes only the fields modified in "from" and not yet in "to", so its own
		/// edits win. Otherwise every field and flag is copied over.
		/// </summary>
		public static void MergeChanges(UserGroup from, UserGroup to)
		{
			if (to.IsPersisted)
			{
				if (from.IsGroupDescriptionModified && !to.IsGroupDescriptionModified)
				{
					to.GroupDescription = from.GroupDescription;
					to.IsGroupDescriptionModified = true;
				}
				if (from.IsGroupNameModified && !to.IsGroupNameModified)
				{
					to.GroupName = from.GroupName;
					to.IsGroupNameModified = true;
				}
				if (from.IsGroupPassphraseModified && !to.IsGroupPassphraseModified)
				{
					to.GroupPassphrase = from.GroupPassphrase;
					to.IsGroupPassphraseModified = true;
				}
			}
			else
			{
				to.IsPersisted = from.IsPersisted;
				to.ID = from.ID;
				to.GroupDescription = from.GroupDescription;
				to.IsGroupDescriptionModified = from.IsGroupDescriptionModified;
				to.GroupName = from.GroupName;
				to.IsGroupNameModified = from.IsGroupNameModified;
				to.GroupPassphrase = from.GroupPassphrase;
				to.IsGroupPassphraseModified = from.IsGroupPassphraseModified;
				to.ApplicationID = from.ApplicationID;
				to.GroupTypeID = from.GroupTypeID;
				to.ParentID = from.ParentID;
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
				IsEntityChanged = IsGroupDescriptionModified || IsGroupNameModified || IsGroupPassphraseModified;
			if (IsGroupDescriptionModified && !IsGroupDescriptionLoaded) IsGroupDescriptionLoaded = true;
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
		public UserGroup ShallowCopy(bool allData = false, bool preserveState = false)
		{
			UserGroup newObj = new UserGroup();
			newObj.StartAutoUpdating = false;
			newObj.ID = this.ID;
			newObj.GroupName = this.GroupName;
			if (preserveState) newObj.IsGroupNameModified = this.IsGroupNameModified; else newObj.IsGroupNameModified = false;
			newObj.GroupPassphrase = this.GroupPassphrase;
			if (preserveState) newObj.IsGroupPassphraseModified = this.IsGroupPassphraseModified; else newObj.IsGroupPassphraseModified = false;
			newObj.ApplicationID = this.ApplicationID;
			newObj.GroupTypeID = this.GroupTypeID;
			newObj.ParentID = this.ParentID;
			if (allData)
			{
				newObj.GroupDescription = this.GroupDescription;
				if (preserveState) newObj.IsGroupDescriptionModified = this.IsGroupDescriptionModified; else newObj.IsGroupDescriptionModified = false;
				newObj.IsGroupDescriptionLoaded = this.IsGroupDescriptionLoaded;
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
			sb.Append("\r\n----===== [[UserGroup]] =====----\r\n");
			sb.Append("  ID = " + (ID == null ? "null" : "'" + ID + "'"));
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  GroupName = " + (GroupName == null ? "null" : "'" + GroupName + "'"));
			sb.Append(IsGroupNameModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  GroupPassphrase = " + (GroupPassphrase == null ? "null" : "'" + GroupPassphrase + "'"));
			sb.Append(IsGroupPassphraseModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  ApplicationID = " + (ApplicationID == null ? "null" : "'" + ApplicationID + "'"));
			sb.Append("\r\n");
			sb.Append("  GroupTypeID = " + GroupTypeID);
			sb.Append("\r\n");
			sb.Append("  ParentID = " + (ParentID == null ? "null" : "'" + ParentID + "'"));
			sb.Append("\r\n");
			return sb.ToString();
		}

		#endregion Methods
	}
}
