using System;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// A link of one kind (TypeID) from one user to another, keyed by (FromUserID, ToUserID, TypeID).
	/// The memo is a large field loaded on its own (IsAssocMemoLoaded).
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserAssociation : IDbEntity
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
				signature += "FromUserID = " + FromUserID + "\r\n";
				signature += "ToUserID = " + ToUserID + "\r\n";
				signature += "TypeID = " + TypeID + "\r\n";
				if (IsAssocCountModified) signature += "Modified [AssocCount] = " + AssocCount + "\r\n";
				if (IsAssocMemoModified) signature += "Modified [AssocMemo] = " + AssocMemo + "\r\n";
				if (IsInteractCountModified) signature += "Modified [InteractCount] = " + InteractCount + "\r\n";
				if (IsLastAssocModified) signature += "Modified [LastAssoc] = " + LastAssoc + "\r\n";
				if (IsLastInteractModified) signature += "Modified [LastInteract] = " + LastInteract + "\r\n";
				if (IsVotesModified) signature += "Modified [Votes] = " + Votes + "\r\n";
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
			return string.Format("From {0} to {1} ({2})", (User_FromUserID != null ? User_FromUserID.DistinctString : ""), (User_ToUserID != null ? User_ToUserID.DistinctString : ""), (UserAssociationTypeRef != null ? UserAssociationTypeRef.DistinctString : ""));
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

		public UserAssociation() : base() { }

		#region Entity properties

		[Key, Editable(false)]
		[DataMember(IsRequired = true)]
		public string FromUserID
		{
			get { return _FromUserID; }
			set
			{
				if (_FromUserID != value)
				{
					_FromUserID = value;
				}
			}
		}
		private string _FromUserID = default(string);

		[Key, Editable(false)]
		[DataMember(IsRequired = true)]
		public string ToUserID
		{
			get { return _ToUserID; }
			set
			{
				if (_ToUserID != value)
				{
					_ToUserID = value;
				}
			}
		}
		private string _ToUserID = default(string);

		[Key, Editable(false)]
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

		[Editable(false), Required]
		[DataMember(IsRequired = true)]
		public DateTime CreateDate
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
		private DateTime _CreateDate = default(DateTime);

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public int? AssocCount
		{
			get { return _AssocCount; }
			set
			{
				if (_AssocCount != value)
				{
					_AssocCount = value;
					if (StartAutoUpdating) IsAssocCountModified = true;
				}
			}
		}
		private int? _AssocCount = default(int?);

		[DataMember]
		public bool IsAssocCountModified { get { return _isAssocCountModified; } set { _isAssocCountModified = value; } }
		private bool _isAssocCountModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string AssocMemo
		{
			get { return _AssocMemo; }
			set
			{
				if (_AssocMemo != value)
				{
					_AssocMemo = value;
					if (StartAutoUpdating) IsAssocMemoModified = true;
				}
			}
		}
		private string _AssocMemo = default(string);

		[DataMember]
		public bool IsAssocMemoModified { get { return _isAssocMemoModified; } set { _isAssocMemoModified = value; } }
		private bool _isAssocMemoModified = false;

		/// <summary>
		/// Whether the large field AssocMemo holds the stored value; ShallowCopy copies it only with allData.
		/// </summary>
		[DataMember]
		public bool IsAssocMemoLoaded { get { return _isAssocMemoLoaded; } set { _isAssocMemoLoaded = value; } }
		private bool _isAssocMemoLoaded = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public int? InteractCount
		{
			get { return _InteractCount; }
			set
			{
				if (_InteractCount != value)
				{
					_InteractCount = value;
					if (StartAutoUpdating) IsInteractCountModified = true;
				}
			}
		}
		private int? _InteractCount = default(int?);

		[DataMember]
		public bool IsInteractCountModified { get { return _isInteractCountModified; } set { _isInteractCountModified = value; } }
		private bool _isInteractCountModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public DateTime? LastAssoc
		{
			get { return _LastAssoc; }
			set
			{
				if (_LastAssoc != value)
				{
					_LastAssoc = value;
					if (StartAutoUpdating) IsLastAssocModified = true;
				}
			}
		}
		private DateTime? _LastAssoc = default(DateTime?);

		[DataMember]
		public bool IsLastAssocModified { get { return _isLastAssocModified; } set { _isLastAssocModified = value; } }
		private bool _isLastAssocModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public DateTime? LastInteract
		{
			get { return _LastInteract; }
			set
			{
				if (_LastInteract != value)
				{
					_LastInteract = value;
					if (StartAutoUpdating) IsLastInteractModified = true;
				}
			}
		}
		private DateTime? _LastInteract = default(DateTime?);

		[DataMember]
		public bool IsLastInteractModified { get { return _isLastInteractModified; } set { _isLastInteractModified = value; } }
		private bool _isLastInteractModified = false;

		[Editable(true)]
		[DataMember(IsRequired = false)]
		public int? Votes
		{
			get { return _Votes; }
			set
			{
				if (_Votes != value)
				{
					_Votes = value;
					if (StartAutoUpdating) IsVotesModified = true;
				}
			}
		}
		private int? _Votes = default(int?);

		[DataMember]
		public bool IsVotesModified { get { return _isVotesModified; } set { _isVotesModified = value; } }
		private bool _isVotesModified = false;

		#endregion Entity properties

		#region Entity references

		/// <summary>
		/// The UserAssociationType this entity refers to through TypeID. While unset it is loaded on read by
		/// AutoLoadUserAssociationTypeRef, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public UserAssociationType UserAssociationTypeRef
		{
			get
			{
				if (_UserAssociationTypeRef == null && AutoLoadUserAssociationTypeRef != null) _UserAssociationTypeRef = AutoLoadUserAssociationTypeRef();
				return _UserAssociationTypeRef;
			}
			set { _UserAssociationTypeRef = value; }
		}
		private UserAssociationType _UserAssociationTypeRef = null;

		public Func<UserAssociationType> AutoLoadUserAssociationTypeRef = null;

		/// <summary>
		/// The User this entity refers to through FromUserID. While unset it is loaded on read by
		/// AutoLoadUser_FromUserID, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public User User_FromUserID
		{
			get
			{
				if (_User_FromUserID == null && AutoLoadUser_FromUserID != null) _User_FromUserID = AutoLoadUser_FromUserID();
				return _User_FromUserID;
			}
			set { _User_FromUserID = value; }
		}
		private User _User_FromUserID = null;

		public Func<User> AutoLoadUser_FromUserID = null;

		/// <summary>
		/// The User this entity refers to through ToUserID. While unset it is loaded on read by
		/// AutoLoadUser_ToUserID, and a loader result of null is not kept.
		/// </summary>
		[DataMember]
		public User User_ToUserID
		{
			get
			{
				if (_User_ToUserID == null && AutoLoadUser_ToUserID != null) _User_ToUserID = AutoLoadUser_ToUserID();
				return _User_ToUserID;
			}
			set { _User_ToUserID = value; }
		}
		private User _User_ToUserID = null;

		public Func<User> AutoLoadUser_ToUserID = null;

		#endregion Entity references

		#region Methods

		/// <summary>
		/// A persisted "to" takes only the fields modified in "from" and not yet in "to", so its own
		/// edits win. Otherwise every field and flag is copied over.
		/// </summary>
		public static void MergeChanges(UserAssociation from, UserAssociation to)
		{
			if (to.IsPersisted)
			{
				if (from.IsAssocCountModified && !to.IsAssocCountModified)
				{
					to.AssocCount = from.AssocCount;
					to.IsAssocCountModified = true;
				}
				if (from.IsAssocMemoModified && !to.IsAssocMemoModified)
				{
					to.AssocMemo = from.AssocMemo;
					to.IsAssocMemoModified = true;
				}
				if (from.IsInteractCountModified && !to.IsInteractCountModified)
				{
					to.InteractCount = from.InteractCount;
					to.IsInteractCountModified = true;
				}
				if (from.IsLastAssocModified && !to.IsLastAssocModified)
				{
					to.LastAssoc = from.LastAssoc;
					to.IsLastAssocModified = true;
				}
				if (from.IsLastInteractModified && !to.IsLastInteractModified)
				{
					to.LastInteract = from.LastInteract;
					to.IsLastInteractModified = true;
				}
				if (from.IsVotesModified && !to.IsVotesModified)
				{
					to.Votes = from.Votes;
					to.IsVotesModified = true;
				}
			}
			else
			{
				to.IsPersisted = from.IsPersisted;
				to.FromUserID = from.FromUserID;
				to.ToUserID = from.ToUserID;
				to.TypeID = from.TypeID;
				to.CreateDate = from.CreateDate;
				to.AssocCount = from.AssocCount;
				to.IsAssocCountModified = from.IsAssocCountModified;
				to.AssocMemo = from.AssocMemo;
				to.IsAssocMemoModified = from.IsAssocMemoModified;
				to.InteractCount = from.InteractCount;
				to.IsInteractCountModified = from.IsInteractCountModified;
				to.LastAssoc = from.LastAssoc;
				to.IsLastAssocModified = from.IsLastAssocModified;
				to.LastInteract = from.LastInteract;
				to.IsLastInteractModified = from.IsLastInteractModified;
				to.Votes = from.Votes;
				to.IsVotesModified = from.IsVotesModified;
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
				IsEntityChanged = IsAssocCountModified || IsAssocMemoModified || IsInteractCountModified || IsLastAssocModified || IsLastInteractModified || IsVotesModified;
			if (IsAssocMemoModified && !IsAssocMemoLoaded) IsAssocMemoLoaded = true;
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
		public UserAssociation ShallowCopy(bool allData = false, bool preserveState = false)
		{
			UserAssociation newObj = new UserAssociation();
			newObj.StartAutoUpdating = false;
			newObj.FromUserID = this.FromUserID;
			newObj.ToUserID = this.ToUserID;
			newObj.TypeID = this.TypeID;
			newObj.CreateDate = this.CreateDate;
			newObj.AssocCount = this.AssocCount;
			if (preserveState) newObj.IsAssocCountModified = this.IsAssocCountModified; else newObj.IsAssocCountModified = false;
			newObj.InteractCount = this.InteractCount;
			if (preserveState) newObj.IsInteractCountModified = this.IsInteractCountModified; else newObj.IsInteractCountModified = false;
			newObj.LastAssoc = this.LastAssoc;
			if (preserveState) newObj.IsLastAssocModified = this.IsLastAssocModified; else newObj.IsLastAssocModified = false;
			newObj.LastInteract = this.LastInteract;
			if (preserveState) newObj.IsLastInteractModified = this.IsLastInteractModified; else newObj.IsLastInteractModified = false;
			newObj.Votes = this.Votes;
			if (preserveState) newObj.IsVotesModified = this.IsVotesModified; else newObj.IsVotesModified = false;
			if (allData)
			{
				newObj.AssocMemo = this.AssocMemo;
				if (preserveState) newObj.IsAssocMemoModified = this.IsAssocMemoModified; else newObj.IsAssocMemoModified = false;
				newObj.IsAssocMemoLoaded = this.IsAssocMemoLoaded;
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
			sb.Append("\r\n----===== [[UserAssociation]] =====----\r\n");
			sb.Append("  FromUserID = " + (FromUserID == null ? "null" : "'" + FromUserID + "'"));
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  ToUserID = " + (ToUserID == null ? "null" : "'" + ToUserID + "'"));
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  TypeID = " + TypeID);
			sb.Append(" (natural id)");
			sb.Append("\r\n");
			sb.Append("  CreateDate = " + CreateDate);
			sb.Append("\r\n");
			sb.Append("  AssocCount = " + (AssocCount == null ? "null" : "'" + AssocCount + "'"));
			sb.Append(IsAssocCountModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  InteractCount = " + (InteractCount == null ? "null" : "'" + InteractCount + "'"));
			sb.Append(IsInteractCountModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  LastAssoc = " + (LastAssoc == null ? "null" : "'" + LastAssoc + "'"));
			sb.Append(IsLastAssocModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  LastInteract = " + (LastInteract == null ? "null" : "'" + LastInteract + "'"));
			sb.Append(IsLastInteractModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			sb.Append("  Votes = " + (Votes == null ? "null" : "'" + Votes + "'"));
			sb.Append(IsVotesModified ? " (modified)" : " (unchanged)");
			sb.Append("\r\n");
			return sb.ToString();
		}

		#endregion Methods
	}
}
