/*
 * Holds one membership record keyed by the pair ApplicationID and UserID, with a modified flag for
 * each editable column so that only changed columns need to be written. Each editable setter sets
 * its flag only when the value differs and StartAutoUpdating is on. NormalizeValues, ShallowCopy
 * and the serialization constructor turn that switch off while they fill fields, then turn it back
 * on. UpdateChanges diffs against fresh data, MergeChanges folds one instance's edits into
 * another, and SignatureString and ToString render the state. Related user and application objects
 * load lazily through caller-supplied delegates, and the cached display key is built from them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Data-contract entity whose two key columns have no modified flags. The other eleven columns
	/// each pair a value with an Is...Modified flag, and Comment and IconImg also carry Is...Loaded
	/// flags.
	/// </summary>
	[DataContract]
	[Serializable]
	public class UserAppMember : IDbEntity
	{
		#region Meta data: Normal column properties

		/// <summary>
		/// Key columns never set a modified flag, so MergeChanges on a persisted target and
		/// UpdateChanges never copy or compare them.
		/// </summary>
		[Key]
		[Editable(false)]
		[DataMember(IsRequired = true)]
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
		private string _ApplicationID = null;


		[Key]
		[Editable(false)]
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
		private string _UserID = null;


		[Required]
		[StringLength(128)]
		[Editable(true)]
		[DataMember(IsRequired = true)]
		public string Email
		{
			get { return _Email; }
			set
			{
				if (_Email != value)
				{
					_Email = value;
					// A freshly constructed instance has StartAutoUpdating false, so assignments
					// made right after `new` leave this flag clear until NormalizeValues or a copy
					// turns tracking on.
					if (StartAutoUpdating) IsEmailModified = true;
				}
			}
		}
		private string _Email = null;

		/// <summary>
		/// Plain flag with no side effects. It is serialized with the entity, so a receiver can see
		/// which columns the sender changed.
		/// </summary>
		[DataMember]
		public bool IsEmailModified
		{
			get { return _isEmailModified; }
			set { _isEmailModified = value; }
		}
		private bool _isEmailModified = false;


		[Editable(true)]
		[DataMember(IsRequired = false)]
		public bool? AcceptChatInvitation
		{
			get { return _AcceptChatInvitation; }
			set
			{
				if (_AcceptChatInvitation != value)
				{
					_AcceptChatInvitation = value;
					if (StartAutoUpdating) IsAcceptChatInvitationModified = true;
				}
			}
		}
		private bool? _AcceptChatInvitation = null;

		[DataMember]
		public bool IsAcceptChatInvitationModified
		{
			get { return _isAcceptChatInvitationModified; }
			set { _isAcceptChatInvitationModified = value; }
		}
		private bool _isAcceptChatInvitationModified = false;


		[StringLength(50)]
		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string AcceptLanguages
		{
			get { return _AcceptLanguages; }
			set
			{
				if (_AcceptLanguages != value)
				{
					_AcceptLanguages = value;
					if (StartAutoUpdating) IsAcceptLanguagesModified = true;
				}
			}
		}
		private string _AcceptLanguages = null;

		[DataMember]
		public bool IsAcceptLanguagesModified
		{
			get { return _isAcceptLanguagesModified; }
			set { _isAcceptLanguagesModified = value; }
		}
		private bool _isAcceptLanguagesModified = false;


		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string Comment
		{
			get { return _Comment; }
			set
			{
				if (_Comment != value)
				{
					_Comment = value;
					if (StartAutoUpdating) IsCommentModified = true;
				}
			}
		}
		private string _Comment = null;

		[DataMember]
		public bool IsCommentModified
		{
			get { return _isCommentModified; }
			set { _isCommentModified = value; }
		}
		private bool _isCommentModified = false;

		/// <summary>
		/// Set by NormalizeValues whenever Comment is modified. ShallowCopy does not copy it.
		/// </summary>
		[DataMember]
		public bool IsCommentLoaded
		{
			get { return _isCommentLoaded; }
			set { _isCommentLoaded = value; }
		}
		private bool _isCommentLoaded = false;


		[Editable(true)]
		[DataMember(IsRequired = false)]
		public byte[] IconImg
		{
			get { return _IconImg; }
			set
			{
				// Compares array references, not contents, so assigning a different array with
				// identical bytes still flags the column. UpdateChanges compares contents before
				// it assigns.
				if (_IconImg != value)
				{
					_IconImg = value;
					if (StartAutoUpdating) IsIconImgModified = true;
				}
			}
		}
		private byte[] _IconImg = null;

		[DataMember]
		public bool IsIconImgModified
		{
			get { return _isIconImgModified; }
			set { _isIconImgModified = value; }
		}
		private bool _isIconImgModified = false;

		/// <summary>
		/// Mirrors IsCommentLoaded: NormalizeValues sets it when IconImg is modified.
		/// </summary>
		[DataMember]
		public bool IsIconImgLoaded
		{
			get { return _isIconImgLoaded; }
			set { _isIconImgLoaded = value; }
		}
		private bool _isIconImgLoaded = false;


		[Editable(true)]
		[DataMember(IsRequired = false)]
		public DateTime? IconLastModified
		{
			get { return _IconLastModified; }
			set
			{
				if (_IconLastModified != value)
				{
					_IconLastModified = value;
					if (StartAutoUpdating) IsIconLastModifiedModified = true;
				}
			}
		}
		private DateTime? _IconLastModified = null;

		[DataMember]
		public bool IsIconLastModifiedModified
		{
			get { return _isIconLastModifiedModified; }
			set { _isIconLastModifiedModified = value; }
		}
		private bool _isIconLastModifiedModified = false;


		[StringLength(50)]
		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string IconMime
		{
			get { return _IconMime; }
			set
			{
				if (_IconMime != value)
				{
					_IconMime = value;
					if (StartAutoUpdating) IsIconMimeModified = true;
				}
			}
		}
		private string _IconMime = null;

		[DataMember]
		public bool IsIconMimeModified
		{
			get { return _isIconMimeModified; }
			set { _isIconMimeModified = value; }
		}
		private bool _isIconMimeModified = false;


		[Editable(true)]
		[DataMember(IsRequired = false)]
		public DateTime? LastActivityDate
		{
			get { return _LastActivityDate; }
			set
			{
				if (_LastActivityDate != value)
				{
					_LastActivityDate = value;
					if (StartAutoUpdating) IsLastActivityDateModified = true;
				}
			}
		}
		private DateTime? _LastActivityDate = null;

		[DataMember]
		public bool IsLastActivityDateModified
		{
			get { return _isLastActivityDateModified; }
			set { _isLastActivityDateModified = value; }
		}
		private bool _isLastActivityDateModified = false;


		[Editable(true)]
		[DataMember(IsRequired = false)]
		public DateTime? LastStatusChange
		{
			get { return _LastStatusChange; }
			set
			{
				if (_LastStatusChange != value)
				{
					_LastStatusChange = value;
					if (StartAutoUpdating) IsLastStatusChangeModified = true;
				}
			}
		}
		private DateTime? _LastStatusChange = null;

		[DataMember]
		public bool IsLastStatusChangeModified
		{
			get { return _isLastStatusChangeModified; }
			set { _isLastStatusChangeModified = value; }
		}
		private bool _isLastStatusChangeModified = false;


		[StringLength(50)]
		[Editable(true)]
		[DataMember(IsRequired = false)]
		public string MemberStatus
		{
			get { return _MemberStatus; }
			set
			{
				if (_MemberStatus != value)
				{
					_MemberStatus = value;
					if (StartAutoUpdating) IsMemberStatusModified = true;
				}
			}
		}
		private string _MemberStatus = null;

		[DataMember]
		public bool IsMemberStatusModified
		{
			get { return _isMemberStatusModified; }
			set { _isMemberStatusModified = value; }
		}
		private bool _isMemberStatusModified = false;


		[Editable(true)]
		[DataMember(IsRequired = false)]
		public bool? SearchListing
		{
			get { return _SearchListing; }
			set
			{
				if (_SearchListing != value)
				{
					_SearchListing = value;
					if (StartAutoUpdating) IsSearchListingModified = true;
				}
			}
		}
		private bool? _SearchListing = null;

		[DataMember]
		public bool IsSearchListingModified
		{
			get { return _isSearchListingModified; }
			set { _isSearchListingModified = value; }
		}
		private bool _isSearchListingModified = false;
		#endregion


		#region Meta data: Relation properties

		[DataMember]
		public Application_ Application_Ref
		{
			get
			{
				// Calls the auto-load delegate only while the backing field is null. A delegate
				// that returns null is therefore called again on the next read.
				if (_Application_Ref == null && AutoLoadApplication_Ref != null) _Application_Ref = AutoLoadApplication_Ref();
				return _Application_Ref;
			}
			set
			{
				_Application_Ref = value;
			}
		}
		private Application_ _Application_Ref = null;

		/// <summary>
		/// Two separate hooks: DelLoad... is used only by the explicit Load method, and AutoLoad...
		/// only by the getter. Either can be left null, which disables that path.
		/// </summary>
		public Func<Application_> DelLoadApplication_Ref = null;	
		public Func<Application_> AutoLoadApplication_Ref = null;
		
		public void LoadApplication_Ref()
		{
			// An already-present reference is never replaced, so a value set directly or loaded by
			// the getter wins over the delegate.
			if (_Application_Ref != null) return;
			if (DelLoadApplication_Ref != null) _Application_Ref = DelLoadApplication_Ref();
		}


		[DataMember]
		public User UserRef
		{
			get
			{
				// Same lazy rule as Application_Ref: load only while null, and keep whatever
				// non-null value the delegate returns.
				if (_UserRef == null && AutoLoadUserRef != null) _UserRef = AutoLoadUserRef();
				return _UserRef;
			}
			set
			{
				_UserRef = value;
			}
		}
		private User _UserRef = null;

		public Func<User> DelLoadUserRef = null;	
		public Func<User> AutoLoadUserRef = null;
		
		public void LoadUserRef()
		{
			// No-op when UserRef is already set or DelLoadUserRef is null.
			if (_UserRef != null) return;
			if (DelLoadUserRef != null) _UserRef = DelLoadUserRef();
		}

		#endregion


		#region Meta data: One to many relations

		[DataMember]
		public MemberCallbackSet MemberCallbacks
		{
			get
			{
				// Never returns null: the first read creates an empty set, which also means
				// serializing the entity materializes one.
				if (_MemberCallbacks == null) _MemberCallbacks = new MemberCallbackSet();
				return _MemberCallbacks;
			}
			set { _MemberCallbacks = value; }
		}
		private MemberCallbackSet _MemberCallbacks = null;

		/// <summary>
		/// Plain auto-properties with no logic here. Only ChangedMemberCallbacks is a data member,
		/// so MemberCallbackEnum is not carried by the data contract.
		/// </summary>
		public IEnumerable<MemberCallback> MemberCallbackEnum { get; set; }
		[DataMember]
		public MemberCallback[] ChangedMemberCallbacks { get; set; }

		#endregion


		
		/// <summary>
		/// Compares the two key strings with ordinal equality and ignores every other column. A
		/// null argument yields false.
		/// </summary>
		public bool IsEntityIdentical(UserAppMember other) {
			if (other == null) return false;
			if (this.ApplicationID != other.ApplicationID) return false;
			if (this.UserID != other.UserID) return false;
			return true;
		}

		/// <summary>
		/// Gives the same result as IsEntityIdentical, using one combined expression.
		/// </summary>
		public bool IsEntityTheSame(UserAppMember other) {
			if (other == null) return false;
			return (this.ApplicationID == other.ApplicationID
			&& this.UserID == other.UserID);
		}

		public string CacheKey {
			// Joins the keys with a colon: ApplicationID "A1" and UserID "U7" give "A1:U7". A null
			// key concatenates as empty, for example ":U7".
			get { return (this.ApplicationID + ":" + this.UserID);}
		}

		/// <summary>
		/// Either argument being null throws, because to.IsPersisted is read first. Relations,
		/// DistinctString, IsEntityChanged, IsDeleted and UpdateIndex are never transferred.
		/// </summary>
		public static void MergeChanges(UserAppMember from, UserAppMember to)
		{
			// For a persisted target, a column is copied only if the source flagged it and the
			// target did not, so the target's own pending edits take precedence. Each copied flag
			// is then set explicitly, whatever StartAutoUpdating is.
			if (to.IsPersisted)
			{
				if (from.IsEmailModified && !to.IsEmailModified)
				{
					to.Email = from.Email;
					to.IsEmailModified = true;
				}
				if (from.IsAcceptChatInvitationModified && !to.IsAcceptChatInvitationModified)
				{
					to.AcceptChatInvitation = from.AcceptChatInvitation;
					to.IsAcceptChatInvitationModified = true;
				}
				if (from.IsAcceptLanguagesModified && !to.IsAcceptLanguagesModified)
				{
					to.AcceptLanguages = from.AcceptLanguages;
					to.IsAcceptLanguagesModified = true;
				}
				if (from.IsCommentModified && !to.IsCommentModified)
				{
					to.Comment = from.Comment;
					to.IsCommentModified = true;
				}
				if (from.IsIconImgModified && !to.IsIconImgModified)
				{
					to.IconImg = from.IconImg;
					to.IsIconImgModified = true;
				}
				if (from.IsIconLastModifiedModified && !to.IsIconLastModifiedModified)
				{
					to.IconLastModified = from.IconLastModified;
					to.IsIconLastModifiedModified = true;
				}
				if (from.IsIconMimeModified && !to.IsIconMimeModified)
				{
					to.IconMime = from.IconMime;
					to.IsIconMimeModified = true;
				}
				if (from.IsLastActivityDateModified && !to.IsLastActivityDateModified)
				{
					to.LastActivityDate = from.LastActivityDate;
					to.IsLastActivityDateModified = true;
				}
				if (from.IsLastStatusChangeModified && !to.IsLastStatusChangeModified)
				{
					to.LastStatusChange = from.LastStatusChange;
					to.IsLastStatusChangeModified = true;
				}
				if (from.IsMemberStatusModified && !to.IsMemberStatusModified)
				{
					to.MemberStatus = from.MemberStatus;
					to.IsMemberStatusModified = true;
				}
				if (from.IsSearchListingModified && !to.IsSearchListingModified)
				{
					to.SearchListing = from.SearchListing;
					to.IsSearchListingModified = true;
				}
			}
			else
			{
				// For an unpersisted target, everything is overwritten, including keys,
				// IsPersisted and every flag. Explicit flag assignments follow each value, so any
				// flag a setter raised is replaced by the source's flag.
				to.IsPersisted = from.IsPersisted;
				to.ApplicationID = from.ApplicationID;
				to.UserID = from.UserID;
				to.Email = from.Email;
				to.IsEmailModified = from.IsEmailModified;
				to.AcceptChatInvitation = from.AcceptChatInvitation;
				to.IsAcceptChatInvitationModified = from.IsAcceptChatInvitationModified;
				to.AcceptLanguages = from.AcceptLanguages;
				to.IsAcceptLanguagesModified = from.IsAcceptLanguagesModified;
				to.Comment = from.Comment;
				to.IsCommentModified = from.IsCommentModified;
				to.IconImg = from.IconImg;
				to.IsIconImgModified = from.IsIconImgModified;
				to.IconLastModified = from.IconLastModified;
				to.IsIconLastModifiedModified = from.IsIconLastModifiedModified;
				to.IconMime = from.IconMime;
				to.IsIconMimeModified = from.IsIconMimeModified;
				to.LastActivityDate = from.LastActivityDate;
				to.IsLastActivityDateModified = from.IsLastActivityDateModified;
				to.LastStatusChange = from.LastStatusChange;
				to.IsLastStatusChangeModified = from.IsLastStatusChangeModified;
				to.MemberStatus = from.MemberStatus;
				to.IsMemberStatusModified = from.IsMemberStatusModified;
				to.SearchListing = from.SearchListing;
				to.IsSearchListingModified = from.IsSearchListingModified;
			}
		}
			
		/// <summary>
		/// Compares each non-key column with newdata, copies differing values and sets their flags.
		/// IsEntityChanged is then overwritten with whether anything differed, so an earlier true
		/// becomes false when nothing differs. A null newdata throws.
		/// </summary>
		public void UpdateChanges(UserAppMember newdata) {
			int numchanges = 0;
			bool notequal = false;
			if (this.Email != newdata.Email)
			{
				this.Email = newdata.Email;
				this.IsEmailModified = true;
				numchanges++;
			}
			if (this.AcceptChatInvitation != newdata.AcceptChatInvitation)
			{
				this.AcceptChatInvitation = newdata.AcceptChatInvitation;
				this.IsAcceptChatInvitationModified = true;
				numchanges++;
			}
			if (this.AcceptLanguages != newdata.AcceptLanguages)
			{
				this.AcceptLanguages = newdata.AcceptLanguages;
				this.IsAcceptLanguagesModified = true;
				numchanges++;
			}
			if (this.Comment != newdata.Comment)
			{
				this.Comment = newdata.Comment;
				this.IsCommentModified = true;
				numchanges++;
			}
			// Byte arrays differ when exactly one side is null or the lengths differ. Otherwise
			// they are compared byte by byte: [1,2,3] against [1,2,4] passes the length test, and
			// the loop below stops at index 2.
			notequal = (this.IconImg == null && newdata.IconImg != null) || (this.IconImg != null && newdata.IconImg == null) || (this.IconImg != null && newdata.IconImg != null && this.IconImg.Length != newdata.IconImg.Length);
			// The loop runs only when both arrays exist with equal length, so indexing
			// newdata.IconImg cannot overrun.
			if (!notequal && this.IconImg != null)
			{
				for (int __ix = 0; __ix != this.IconImg.Length; ++__ix) if (this.IconImg[__ix] != newdata.IconImg[__ix]) { notequal = true; break; }
			}
			if (notequal)
			{
				this.IconImg = newdata.IconImg;
				this.IsIconImgModified = true;
				numchanges++;
			}
			if (this.IconLastModified != newdata.IconLastModified)
			{
				this.IconLastModified = newdata.IconLastModified;
				this.IsIconLastModifiedModified = true;
				numchanges++;
			}
			if (this.IconMime != newdata.IconMime)
			{
				this.IconMime = newdata.IconMime;
				this.IsIconMimeModified = true;
				numchanges++;
			}
			if (this.LastActivityDate != newdata.LastActivityDate)
			{
				this.LastActivityDate = newdata.LastActivityDate;
				this.IsLastActivityDateModified = true;
				numchanges++;
			}
			if (this.LastStatusChange != newdata.LastStatusChange)
			{
				this.LastStatusChange = newdata.LastStatusChange;
				this.IsLastStatusChangeModified = true;
				numchanges++;
			}
			if (this.MemberStatus != newdata.MemberStatus)
			{
				this.MemberStatus = newdata.MemberStatus;
				this.IsMemberStatusModified = true;
				numchanges++;
			}
			if (this.SearchListing != newdata.SearchListing)
			{
				this.SearchListing = newdata.SearchListing;
				this.IsSearchListingModified = true;
				numchanges++;
			}
			IsEntityChanged = (numchanges > 0);
		}

		/// <summary>
		/// Expected before saving: it fills the required Email with "" when null and derives
		/// IsEntityChanged from the column flags.
		/// </summary>
		public void NormalizeValues() {
			// Tracking is off here so that replacing a null Email with "" does not itself set
			// IsEmailModified.
			StartAutoUpdating = false;
			if (this.Email == null) this.Email = "";
			// Only raises IsEntityChanged, never lowers it. A true value set earlier, or the
			// default true, survives even when no column flag is set.
			if (!IsEntityChanged) IsEntityChanged = this.IsEmailModified || this.IsAcceptChatInvitationModified || this.IsAcceptLanguagesModified || this.IsCommentModified || this.IsIconImgModified || this.IsIconLastModifiedModified || this.IsIconMimeModified || this.IsLastActivityDateModified || this.IsLastStatusChangeModified || this.IsMemberStatusModified || this.IsSearchListingModified;
			if (IsCommentModified) IsCommentLoaded = true;
			if (IsIconImgModified) IsIconImgLoaded = true;
			// Leaves tracking on, so later setter calls on this instance record their changes.
			StartAutoUpdating = true;
		}

		#region ICloneable implementation

		/// <summary>
		/// The interface form never copies Comment or IconImg.
		/// </summary>
		IDbEntity IDbEntity.ShallowCopy(bool preserveState)
		{
			return ShallowCopy(false, preserveState);
		}
		
		/// <summary>
		/// Copies column values and, with preserveState, their flags; otherwise every flag and
		/// IsEntityChanged start false. The copy's relations, callbacks, delegates, loaded flags
		/// and IsDeleted keep their defaults.
		/// </summary>
		public UserAppMember ShallowCopy(bool allData = false, bool preserveState = false)
		{
			UserAppMember __copy = new UserAppMember();
			// Tracking stays off while fields are assigned, so the copy's setters do not raise
			// flags beyond those assigned below.
			__copy.StartAutoUpdating = false;

			__copy.ApplicationID = this.ApplicationID;
			__copy.UserID = this.UserID;
			__copy.Email = this.Email;
			if (preserveState) __copy.IsEmailModified = IsEmailModified; else __copy.IsEmailModified = false;
			__copy.AcceptChatInvitation = this.AcceptChatInvitation;
			if (preserveState) __copy.IsAcceptChatInvitationModified = IsAcceptChatInvitationModified; else __copy.IsAcceptChatInvitationModified = false;
			__copy.AcceptLanguages = this.AcceptLanguages;
			if (preserveState) __copy.IsAcceptLanguagesModified = IsAcceptLanguagesModified; else __copy.IsAcceptLanguagesModified = false;
			__copy.IconLastModified = this.IconLastModified;
			if (preserveState) __copy.IsIconLastModifiedModified = IsIconLastModifiedModified; else __copy.IsIconLastModifiedModified = false;
			__copy.IconMime = this.IconMime;
			if (preserveState) __copy.IsIconMimeModified = IsIconMimeModified; else __copy.IsIconMimeModified = false;
			__copy.LastActivityDate = this.LastActivityDate;
			if (preserveState) __copy.IsLastActivityDateModified = IsLastActivityDateModified; else __copy.IsLastActivityDateModified = false;
			__copy.LastStatusChange = this.LastStatusChange;
			if (preserveState) __copy.IsLastStatusChangeModified = IsLastStatusChangeModified; else __copy.IsLastStatusChangeModified = false;
			__copy.MemberStatus = this.MemberStatus;
			if (preserveState) __copy.IsMemberStatusModified = IsMemberStatusModified; else __copy.IsMemberStatusModified = false;
			__copy.SearchListing = this.SearchListing;
			if (preserveState) __copy.IsSearchListingModified = IsSearchListingModified; else __copy.IsSearchListingModified = false;
			// Without allData, Comment and IconImg stay null on the copy and their flags stay
			// false. When copied, IconImg shares the same array instance.
			if (allData) {
				__copy.Comment = this.Comment;
				if (preserveState) __copy.IsCommentModified = IsCommentModified; else __copy.IsCommentModified = false;
				__copy.IconImg = this.IconImg;
				if (preserveState) __copy.IsIconImgModified = IsIconImgModified; else __copy.IsIconImgModified = false;
			}
			// Computed from the source rather than read from its cache, which runs the source's
			// Load...Ref methods and may call their delegates.
			__copy.DistinctString = this.GetDistinctString(true);

			__copy.IsPersisted = IsPersisted;
			if (preserveState) __copy.IsEntityChanged = IsEntityChanged; else __copy.IsEntityChanged = false;
			// UpdateIndex is not copied
			// StartAutoUpdating is not copied

			__copy.StartAutoUpdating = true;
			return __copy;
		}
		
		#endregion

		/// <summary>
		/// Always starts with the two key lines, then adds one line per flagged column. Trim drops
		/// the final CRLF. With keys A1 and U7 and only Email flagged as x@y, the result is
		/// "ApplicationID = A1\r\nUserID = U7\r\nModified [Email] = x@y".
		/// </summary>
		public string SignatureString {
			get {
				string __sig = "";
				__sig += "ApplicationID = " + this.ApplicationID + "\r\n";
				__sig += "UserID = " + this.UserID + "\r\n";
				if (this.IsEmailModified) __sig += "Modified [Email] = " + this.Email + "\r\n";
				if (this.IsAcceptChatInvitationModified) __sig += "Modified [AcceptChatInvitation] = " + this.AcceptChatInvitation + "\r\n";
				if (this.IsAcceptLanguagesModified) __sig += "Modified [AcceptLanguages] = " + this.AcceptLanguages + "\r\n";
				if (this.IsCommentModified) __sig += "Modified [Comment] = " + this.Comment + "\r\n";
				// Concatenating a byte array yields its type name, "System.Byte[]", not its
				// contents.
				if (this.IsIconImgModified) __sig += "Modified [IconImg] = " + this.IconImg + "\r\n";
				if (this.IsIconLastModifiedModified) __sig += "Modified [IconLastModified] = " + this.IconLastModified + "\r\n";
				if (this.IsIconMimeModified) __sig += "Modified [IconMime] = " + this.IconMime + "\r\n";
				if (this.IsLastActivityDateModified) __sig += "Modified [LastActivityDate] = " + this.LastActivityDate + "\r\n";
				if (this.IsLastStatusChangeModified) __sig += "Modified [LastStatusChange] = " + this.LastStatusChange + "\r\n";
				if (this.IsMemberStatusModified) __sig += "Modified [MemberStatus] = " + this.MemberStatus + "\r\n";
				if (this.IsSearchListingModified) __sig += "Modified [SearchListing] = " + this.SearchListing + "\r\n";
				return __sig.Trim();
			}
		}

		
		
		
		/// <summary>
		/// Public field without DataMember, so it is not part of the data contract. Nothing in this
		/// class reads or writes it.
		/// </summary>
		public bool IsOperationHandled = false;
		
		
		/// <summary>
		/// MergeChanges branches on the target's value, and the serialization constructor clears it
		/// before merging to force a full copy.
		/// </summary>
		[DataMember]
		public bool IsPersisted
		{
			get { return _isPersisted; }
			set 
			{ 
				_isPersisted = value; 
			}
		}
		private bool _isPersisted = false;

		// If StartAutoUpdating flag is not set the change of properties will not automatically cause an entity to be marked as changed!
		public bool StartAutoUpdating
		{
			get { return _startAutoUpdating; }
			set { _startAutoUpdating = value; }
		}
		private bool _startAutoUpdating = false;

		/// <summary>
		/// Starts at -1. ShallowCopy leaves the copy at that default.
		/// </summary>
		[DataMember]
		public int UpdateIndex
		{
			get { return _updateIndex; }
			set { _updateIndex = value; }
		}
		private int _updateIndex = -1;


		/// <summary>
		/// Computed on first read and then cached, so later changes to keys or references do not
		/// refresh it unless it is reset through the setter.
		/// </summary>
		[DataMember]
 		public string DistinctString { 
			get {
				if (_distinctString == null) _distinctString = GetDistinctString(true);
				return _distinctString;
			}
			set {
				_distinctString = value;
			}
		}
		private string _distinctString = null;
		
		/// <summary>
		/// Loads the user reference, then the application reference, and formats them as "{user} in
		/// {application}". For example, "U1" and "A1" give "U1 in A1", and two missing references
		/// give " in ".
		/// </summary>
		private string GetDistinctString (bool ShowPathInfo)
		{
			LoadUserRef();
			LoadApplication_Ref();
			return string.Format ("{0} in {1}", (UserRef != null ? UserRef.DistinctString : ""), (Application_Ref != null ? Application_Ref.DistinctString : ""));
		}
		
		
		/// <summary>
		/// Defaults to true, so a new entity counts as changed until UpdateChanges finds no
		/// difference or a non-preserving ShallowCopy clears it.
		/// </summary>
		[DataMember]
		public bool IsEntityChanged
		{
			get { return _isEntityChanged; }
			set { _isEntityChanged = value; }
		}
		private bool _isEntityChanged = true;


		/// <summary>
		/// Plain flag. Neither MergeChanges nor ShallowCopy transfers it.
		/// </summary>
		[DataMember]
		public bool IsDeleted
		{
			get { return _isDeleted; }
			set { _isDeleted = value; }
		}
		private bool _isDeleted = false;


		// Constructors
		
		//Default constructor
		public UserAppMember() : base() {
		}
		
		// Serialization constructor
		public UserAppMember(SerializationInfo info, StreamingContext context) {
			// Reverses GetObjectData: reads the "data" byte array, parses it as JSON into a
			// temporary instance, then merges that instance into this one.
			DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UserAppMember));
			MemoryStream ms = new MemoryStream();
			byte[] data = (byte[])info.GetValue("data", typeof(byte[]));
			ms.Write(data, 0, data.Length);
			ms.Position = 0;
			UserAppMember me = ser.ReadObject(ms) as UserAppMember;
			// Clearing IsPersisted makes MergeChanges take its full-copy branch, which also
			// restores the payload's own IsPersisted value.
			IsPersisted = false;
			
			// Tracking is off during the merge and turned on afterward, leaving this instance
			// ready to record edits.
			StartAutoUpdating = false;
			MergeChanges(me, this);
			StartAutoUpdating = true;
		}

		#region ISerializable implementation

		/// <summary>
		/// Writes a non-preserving, non-allData shallow copy as JSON, so Comment, IconImg and every
		/// modified flag are left out. IsEntityChanged is sent as false.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UserAppMember));
			MemoryStream ms = new MemoryStream();
			ser.WriteObject(ms, ShallowCopy(false,false));
			info.AddValue("data", ms.ToArray(), typeof(byte[]));
		}

		#endregion

		/// <summary>
		/// Lists keys and nine tracked columns with their modified state. Comment and IconImg are
		/// left out, and Email has no null substitution, so a null Email prints as ''.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\r\n----===== [[UserAppMember]] =====----\r\n  ApplicationID = '" + ApplicationID + "'");
			sb.Append(" (natural id)");
			sb.Append("\r\n  UserID = '" + UserID + "'");
			sb.Append(" (natural id)");
			sb.Append("\r\n  Email = '" + Email + "'");
			if (IsEmailModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
			// Nullable columns print "null" without quotes when empty. String columns below print
			// 'null' in quotes.
			sb.Append("\r\n  AcceptChatInvitation = " + (AcceptChatInvitation.HasValue ? AcceptChatInvitation.Value.ToString() : "null"));
			if (IsAcceptChatInvitationModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
			sb.Append("\r\n  AcceptLanguages = '" + (AcceptLanguages != null ? AcceptLanguages : "null") + "'");
			if (IsAcceptLanguagesModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
			sb.Append("\r\n  IconLastModified = " + (IconLastModified.HasValue ? IconLastModified.Value.ToString() : "null"));
			if (IsIconLastModifiedModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
			sb.Append("\r\n  IconMime = '" + (IconMime != null ? IconMime : "null") + "'");
			if (IsIconMimeModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
			sb.Append("\r\n  LastActivityDate = " + (LastActivityDate.HasValue ? LastActivityDate.Value.ToString() : "null"));
			if (IsLastActivityDateModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
			sb.Append("\r\n  LastStatusChange = " + (LastStatusChange.HasValue ? LastStatusChange.Value.ToString() : "null"));
			if (IsLastStatusChangeModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
			sb.Append("\r\n  MemberStatus = '" + (MemberStatus != null ? MemberStatus : "null") + "'");
			if (IsMemberStatusModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
			sb.Append("\r\n  SearchListing = " + (SearchListing.HasValue ? SearchListing.Value.ToString() : "null"));
			if (IsSearchListingModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");
			sb.Append("\r\n");
			return sb.ToString();
		}

	}

}
