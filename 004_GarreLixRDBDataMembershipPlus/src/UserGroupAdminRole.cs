/*
 * Defines the UserGroupAdminRole entity, keyed by GroupID and RoleID, and UserGroupAdminRolePage,
 * which holds one page of these entities. Permission is the only editable field. Its changes are
 * tracked in IsPermissionModified, but only while StartAutoUpdating is on. The related Role and
 * UserGroup are filled lazily through delegates that the caller assigns. For ISerializable,
 * GetObjectData stores a JSON image of an unflagged shallow copy. The matching constructor reads
 * that image back and merges it into the new instance. MergeChanges and UpdateChanges copy values
 * between instances that share a key.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Activation;
using System.ComponentModel.DataAnnotations;


#endregion

namespace GarreLix.RDB.Data.MembershipPlus
{
	#region UserGroupAdminRole

    [DataContract]
    [Serializable]
	public class UserGroupAdminRole : IDbEntity
	{ 
		#region Declarations
		// entity identity as entity key
		public string CacheKey
		{
			// Joins the two key parts with a colon, so GroupID "g1" and RoleID 5 give "g1:5", and
			// a null GroupID gives ":5".
			get { return GroupID + ":" + RoleID; }
		}
			
		#endregion UserGroupAdminRole

		#region ISerializable
        [DataMember]
		public bool IsPersisted
		{
			get { return _isPersisted; }
			set { _isPersisted = value; }
		}
		
		/// <summary>
		/// Gates change tracking in the Permission setter. It starts false, so assignments made
		/// before it is switched on never set IsPermissionModified.
		/// </summary>
		public bool StartAutoUpdating
		{
			get { return _startAutoUpdating; }
			set { _startAutoUpdating = value; }
		}

        [DataMember]
		public int UpdateIndex
		{
			get { return _updateIndex; }
			set { _updateIndex = value; }
		}

		/// <summary>
		/// Lists both key values, and adds Permission only when it is flagged as modified. Trim
		/// drops the trailing CRLF.
		/// </summary>
		public string SignatureString
		{
			 get
			 {
					string str = "";
					str += "GroupID = " + GroupID + "\r\n";
					str += "RoleID = " + RoleID + "\r\n";
					if (IsPermissionModified) str += "Modified [Permission] = " + Permission + "\r\n";
				return str.Trim();
			 }
		}
		
        private bool _isPersisted = false;
		private bool _startAutoUpdating = false;
		private int _updateIndex = -1;

		[DataMember]
		public string DistinctString
		{
			// Built on the first read and then cached. Later changes to Permission or to the
			// references do not refresh it unless the value is assigned again.
			get {if (_distinctString == null) _distinctString = GetDistinctString(true); return _distinctString; }
			set { _distinctString = value; }
		}

		private string _distinctString = null;
		private string GetDistinctString(bool ShowPathInfo)
		{
			// Loads both references through the DelLoad delegates first, and reading the Ref
			// properties may also run the AutoLoad delegates. A missing reference contributes
			// empty text, so with no group, no role and Permission 3 the result is " allows  to
			// 3".
			LoadUserGroupRef();
LoadRoleRef();
            return string.Format("{0} allows {1} to {2}", (UserGroupRef != null ? UserGroupRef.DistinctString : ""), (RoleRef != null ? RoleRef.DistinctString : ""), Permission);
		}
		public void  GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Serializes a copy made with preserveState false, so the copy carries
            // IsPermissionModified and IsEntityChanged as false. The JSON bytes are stored under
            // "data", which is the name the deserialization constructor reads back.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(UserGroupAdminRole));
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
			serializer.WriteObject(stream, ShallowCopy(false, false));          
            info.AddValue("data", stream.ToArray(), typeof(byte[]));
		}
		#endregion ISerializable

		#region ToString
		public override string ToString()
		{
            StringBuilder b = new StringBuilder();
			b.Append("\r\n----===== " + @"[[UserGroupAdminRole]]" + " =====----");
			
			b.Append(@"
  GroupID = " + @"'" + @GroupID + @"'");
			b.Append(" (natural id)");
			b.Append(@"
  RoleID = " + @RoleID );
			b.Append(" (natural id)");
			b.Append(@"
  CreateDate = " + @CreateDate );
			b.Append(@"
  Permission = " + @Permission );
			// Marks whether Permission carries a pending change.
			if (IsPermissionModified)
				b.Append(" (modified)"); 
			else
				b.Append(" (unchanged)");
		
			b.Append("\r\n");
            return b.ToString();
		}

		#endregion  ToString

		#region Serializable Members

		/// <summary>
		/// New instances count as changed, so they are saved even if no field is touched.
		/// </summary>
		private bool _isEntityChanged = true; // true - to make it force to save when new entity
        private bool _isDeleted = false;
		public bool IsOperationHandled = false;

		[DataMember]
		public bool IsEntityChanged
		{
			get { return _isEntityChanged; }
			set { _isEntityChanged = value; }
		}

		[DataMember]
		public bool IsDeleted
		{
			get { return _isDeleted; }
			set { _isDeleted = value; }
		}

		[DataMember(IsRequired = true)]
        [Key]
        [Editable(false)]
		public System.String GroupID
		{
			get { return _GroupID == null ? null : _GroupID; }
			set 
			{
				// Key setters assign only on a real difference and never raise a modified flag.
				if (_GroupID != value)
				{
					_GroupID = value;
					
				}
			}
		}
		
		[DataMember(IsRequired = true)]
        [Key]
        [Editable(false)]
		[Required]
		public System.Int32 RoleID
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
		
		[DataMember(IsRequired = true)]
		[Required]
        [Editable(false)]
		public System.DateTime CreateDate
		{
			get { return _CreateDate; }
			set 
			{
				if (_CreateDate != value)
				{
					_CreateDate = value;
					
				}
			}
		}

		[DataMember(IsRequired = true)]
        [Required]
        [Editable(true)]
		public System.Int32 Permission
		{
			get { return _Permission; }
			set 
			{
				// Flags the change only when the value actually differs and tracking is on.
				// Setting Permission from 2 to 2 leaves the flag untouched.
				bool changed = _Permission != value;
				if (changed)
				{
					_Permission = value;
					if (StartAutoUpdating) IsPermissionModified = true;
                }
			}
		}
		
		[DataMember]
		public bool IsPermissionModified
		{
			get { return _isPermissionModified; }
			set { _isPermissionModified = value; }
		}
			
		private string _GroupID = null;
		private int _RoleID = default(int);
		private System.DateTime _CreateDate = default(System.DateTime);
		private int _Permission = default(int);
		
		private bool _isPermissionModified = false;
		#endregion


		#region FK Foriegn Keys

		private Role _RoleRef = null;
		/// <summary>
		/// DelLoad delegates are called only by the explicit Load methods. AutoLoad delegates are
		/// called only from the property getters.
		/// </summary>
		public Func<Role> DelLoadRoleRef = null;
		public Func<Role> AutoLoadRoleRef = null;
		private UserGroup _UserGroupRef = null;
		public Func<UserGroup> DelLoadUserGroupRef = null;
		public Func<UserGroup> AutoLoadUserGroupRef = null;
		#endregion

		#region Constructors
		public UserGroupAdminRole()
 		{ 
 
 		}
 
 		/// <summary>
 		/// Reads the "data" bytes and deserializes them with the same JSON contract. IsPersisted is
 		/// reset to false so that MergeChanges takes its new-item branch and copies every field,
 		/// including the stored IsPersisted. Tracking stays off during the merge so the copied
 		/// Permission does not mark itself modified, and it is switched on afterwards.
 		/// </summary>
 		public UserGroupAdminRole(SerializationInfo info, StreamingContext context)
        {
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(UserGroupAdminRole));
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
			byte[] buffer = (byte[])info.GetValue("data", typeof(byte[]));
            stream.Write(buffer, 0, buffer.Length);
            stream.Position = 0;
            UserGroupAdminRole item = serializer.ReadObject(stream) as UserGroupAdminRole;
			IsPersisted = false;
			StartAutoUpdating = false;
			MergeChanges(item, this);   
			StartAutoUpdating = true;
        }
		#endregion

		#region Referenced Objects
		/// <summary>
		/// Helps you to navigate to Role's info
		/// </summary>
		[DataMember]
		public Role RoleRef
		{
			get 
			{ 
				// Loads on the first read when the field is empty. If the delegate returns null,
				// the next read calls it again.
				if (_RoleRef == null && AutoLoadRoleRef != null) _RoleRef = AutoLoadRoleRef();
				return _RoleRef;
			}
			set { _RoleRef = value; }
		}
        public void LoadRoleRef()
        {
            // Does nothing once the reference is set, whichever way it was filled.
            if (_RoleRef != null) return;
            if (DelLoadRoleRef != null) _RoleRef = DelLoadRoleRef();
        }

		/// <summary>
		/// Helps you to navigate to UserGroup's info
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
        public void LoadUserGroupRef()
        {
            if (_UserGroupRef != null) return;
            if (DelLoadUserGroupRef != null) _UserGroupRef = DelLoadUserGroupRef();
        }
		#endregion
		#region Helper methods
		/// <summary>
		/// Compares only the two key fields, so entities that differ only in Permission still count
		/// as identical.
		/// </summary>
		public bool IsEntityIdentical(UserGroupAdminRole other)
		{
			if (other == null) return false;


			if (GroupID != other.GroupID) return false;
			if (RoleID != other.RoleID) return false;
			return true;
		}

		public bool IsEntityTheSame(UserGroupAdminRole other)
		{
			if (other == null) return false;
	
			return GroupID == other.GroupID && RoleID == other.RoleID; // the same primary key
		}
			
		// update changed properties only
		public static void MergeChanges(UserGroupAdminRole from, UserGroupAdminRole to)
		{
			// When the target is persisted, Permission is taken only if the source changed it and
			// the target has no pending change of its own. A target's own edit therefore wins. A
			// new target receives every field and flag from the source.
			if (to.IsPersisted) // already exists
			{
				if (from.IsPermissionModified)  
				    if (!to.IsPermissionModified)
				    {
				        to.Permission  = from.Permission;
				        to.IsPermissionModified = true;
				    }
			}
			else // new item
			{
				to.IsPersisted = from.IsPersisted;

				to.GroupID = from.GroupID;
				to.RoleID = from.RoleID;
				to.CreateDate = from.CreateDate;
				to.Permission = from.Permission;
				to.IsPermissionModified = from.IsPermissionModified;
			}


		}
		/// <summary>
		/// Only Permission is compared, because key fields are not updated here. IsEntityChanged is
		/// overwritten each time, so a call with equal data clears an earlier true.
		/// </summary>
		public void UpdateChanges(UserGroupAdminRole newdata)
		{
			int cnt = 0;
            // can't update PK unless the the current Parent is removed from colleciton
			if (!(Permission == newdata.Permission)) { Permission = newdata.Permission; IsPermissionModified = true; cnt++; }
			
			
			IsEntityChanged = cnt > 0;
		}
		/// <summary>
		/// Can only raise IsEntityChanged, never clear it. Tracking is always left on at the end,
		/// whatever its state before the call.
		/// </summary>
		public void NormalizeValues()
		{
			StartAutoUpdating = false;
            if (!IsEntityChanged) IsEntityChanged = IsPermissionModified;
            							
            StartAutoUpdating = true;
        }

        #endregion
        #region IDbEntity Members

        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            return ShallowCopy(false, preserveState);
        }
        /// <summary>
        /// Turns tracking off while copying so the Permission assignment does not flag the copy.
        /// With preserveState false, both change flags come out false. IsPersisted is always
        /// copied. DistinctString is rebuilt from this instance, which may load its references. The
        /// copy ends with tracking on.
        /// </summary>
        public UserGroupAdminRole ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserGroupAdminRole newePerson = new UserGroupAdminRole();
            newePerson.StartAutoUpdating = false;
            newePerson.GroupID = GroupID;
            newePerson.RoleID = RoleID;
            newePerson.CreateDate = CreateDate;
            newePerson.Permission = Permission;
			if (preserveState == true)
                newePerson.IsPermissionModified = IsPermissionModified;
			else
				newePerson.IsPermissionModified = false;
			
			newePerson.DistinctString = GetDistinctString(true);
			newePerson.IsPersisted = IsPersisted;
			// handle non data members
			if (preserveState == true)
				newePerson.IsEntityChanged = IsEntityChanged;
			else
				newePerson.IsEntityChanged = false;

			newePerson.StartAutoUpdating = true;
            return newePerson;
        }

		#endregion
	}
	#endregion UserGroupAdminRole
	#region UserGroupAdminRolePage
	[Serializable]
	[DataContract]
	public class UserGroupAdminRolePage
	{
		#region Declarations

		private int _index = 0;
		private UserGroupAdminRole _firstItem;
		private UserGroupAdminRole _lastItem;
		private bool _isLast;
		private List<UserGroupAdminRole> _items;
		#endregion
	
		public UserGroupAdminRolePage(int idx)
		{
			_index = idx; 
		}
		public UserGroupAdminRolePage() { }
		#region Serializable Members
		[DataMember]
		public int Index_
		{
			get { return _index; }
			set { _index = value; }
		}

		[DataMember]	
		public String PageNumber// the pagenumber is consistant with the idx
		{
			// One-based, so Index_ 0 gives "1". The setter ignores its value, so deserialized
			// input cannot change it.
			get { return (Index_ + 1).ToString(); }
			set 
			{
			}
		}

		[DataMember]
		public UserGroupAdminRole FirstItem
		{
			get { return _firstItem; }
			set { _firstItem = value; }
		}

		[DataMember]
		public UserGroupAdminRole LastItem
		{
			get { return _lastItem; }
			set { _lastItem = value; }
		}

		[DataMember]
		public bool IsLastPage
		{
			get { return _isLast; }
			set { _isLast = value; }
		}

		/// <summary>
		/// Not marked as a data member, so the items are left out when the page is serialized by
		/// data contract.
		/// </summary>
		public List<UserGroupAdminRole> Items
		{
			get { return _items; }
			set { _items = value; }
		}
		#endregion
	}
	#endregion UserGroupAdminRolePage	
}
