using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.ComponentModel.DataAnnotations;

using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[Serializable]
	[DataContract()]
	public class ShortMessage : IDbEntity
	{
		// Container Members for related readonly entities.
		private IEnumerable<ShortMessageAttachment> _shortMessageAttachmentEnum;
		private ShortMessageAttachment[] _changedShortMessageAttachments;
		private IEnumerable<ShortMessageAudience> _shortMessageAudienceEnum;
		private ShortMessageAudience[] _changedShortMessageAudiences;
		private IEnumerable<ShortMessage> _shortMessageEnum;
		private ShortMessage[] _changedShortMessages;
		
		#region Custom members
		
#region IDbEntity implementation

		/// <summary>
		/// Unique key for caching = must be unique per entity type and ID value
		/// </summary>
		public String CacheKey {
			get { return (this.ID); }
		}
		
		/// <summary>
		/// Persistence flag - tells if this record is already persisted in database (i.e. needs inserting or not)
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsPersisted {
			get { return (this._isPersisted); }
			set { this._isPersisted = value; }
		}

		/// <summary>
		/// Enables/disables auto-update logic for this particular record
		/// </summary>
		public bool StartAutoUpdating {
			get { return (this._startAutoUpdating); }
			set { this._startAutoUpdating = value; }
		}

		/// <summary>
		/// Update index - number representing last store number where the record volatile content was updated
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int UpdateIndex {
			get { return (this._updateIndex); }
			set { this._updateIndex = value; }
		}

		/// <summary>
		/// Returns the current signature as a string
		/// </summary>
		public String SignatureString {
			get {
				// Lists ID plus only those tracked fields whose modified flag is set, one per
				// CRLF-terminated line. Trim removes the final line break. MsgData is appended as
				// an array object, so its bytes do not appear in the string.
				String nlString = "";
				nlString += "ID" + " = " + this.ID + "\r\n";
				if (this.IsMsgTextModified)
					nlString += "Modified [MsgText] = " + this.MsgText + "\r\n";
					
				if (this.IsLastModifiedModified)
					nlString += "Modified [LastModified] = " + this.LastModified + "\r\n";
					
				if (this.IsMsgDataModified)
					nlString += "Modified [MsgData] = " + this.MsgData + "\r\n";
					
				if (this.IsMsgDataLastModifiedModified)
					nlString += "Modified [MsgDataLastModified] = " + this.MsgDataLastModified + "\r\n";
					
				if (this.IsMsgDataLinkModified)
					nlString += "Modified [MsgDataLink] = " + this.MsgDataLink + "\r\n";
					
				if (this.IsMsgDataMimeModified)
					nlString += "Modified [MsgDataMime] = " + this.MsgDataMime + "\r\n";
					
				if (this.IsMsgTitleModified)
					nlString += "Modified [MsgTitle] = " + this.MsgTitle + "\r\n";

				return nlString.Trim();
			}
		}

		/// <summary>
		/// Returns the current object instance as a readable distinct string
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public String DistinctString {
			// The value is computed once and cached. Later changes to ID do not refresh it unless
			// the property is set again.
			get	{ if (this._distinctString == null) this._distinctString = this.GetDistinctString(true); return this._distinctString;	 }
			set { this._distinctString = value; }
		}

		/// <summary>
		/// The ShowPathInfo argument does not change the result. For ID " a1 ", this returns "ID =
		/// a1".
		/// </summary>
		private String GetDistinctString(bool ShowPathInfo) {
			return string.Format("ID = {0}", this.ID.Trim());
		}
		
		/// <summary>
		/// Returns an extended version of the object distinct string provided by DistinctString proprty
		/// That string also includes all the (non empty) distinct strings from the topmost to the lowest containers
		/// </summary>
		/// <param name="sep">Block separator e.g. '.'</param>
		public String GetFullEntityPath(string sep) {
			// Builds the path from the innermost record outward, following UpperRef. For example,
			// with sep "." a record "c" replying to "p" yields "ID = p.ID = c". TrimStart strips
			// any leading separator characters from the part built so far before prefixing.
			String nlPath = this.GetDistinctString(false);
			// Only this record's parent is explicitly loaded here. Higher levels rely on each
			// parent's UpperRef getter and its AutoLoadUpperRef delegate.
			this.LoadUpperRef();
			for (ShortMessage nlUpperRef = this.UpperRef; nlUpperRef != null; nlUpperRef = nlUpperRef.UpperRef) {
				nlPath = nlUpperRef.GetDistinctString(false) + sep + nlPath.TrimStart(sep.ToCharArray());
			}
			return nlPath;
		}
		
		/// <summary>
		/// Flag that tells whether this entity is changed (or new if inserted) by the Save method
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public Boolean IsEntityChanged {
			get { return (this._isEntityChanged); }
			set { this._isEntityChanged = value; }
		}

		/// <summary>
		/// Flag that represents the record deletion status
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public Boolean IsDeleted {
			get { return (this._isDeleted); }
			set { this._isDeleted = value; }
		}

		
		// Internal members for IDbEntity implementation
		public Boolean IsOperationHandled = false;
		private Boolean _isPersisted = false;
		private Boolean _startAutoUpdating = false;
		/// <summary>
		/// -1 means no update index has been recorded yet.
		/// </summary>
		private Int32 _updateIndex = -1;
		private String _distinctString = null;
		/// <summary>
		/// A new instance counts as changed until Save, UpdateChanges or a copy resets the flag.
		/// </summary>
		private Boolean _isEntityChanged = true;
		private Boolean _isDeleted = false;
#endregion IDbEntity implementation
		
		#region Serialization
		
		/// <summary>
		/// Deserialization constructor. It expects the "data" entry written by GetObjectData, which
		/// holds the record as JSON bytes. It rebuilds a temporary instance from that JSON and then
		/// copies it into this one.
		/// </summary>
		public ShortMessage(SerializationInfo info, StreamingContext context) {
			var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ShortMessage));
			var strm = new System.IO.MemoryStream();
			byte[] buff = (Byte[])info.GetValue("data", typeof(Byte[]));
			strm.Write(buff, 0, buff.Length);
			strm.Position = 0;
			ShortMessage obj = ser.ReadObject(strm) as ShortMessage;
			// IsPersisted is forced to false so that MergeChanges takes its full-copy branch.
			// Otherwise only fields flagged as modified would be copied into this empty instance.
			this.IsPersisted = false;
			// Auto-updating stays off while values are copied in, so the property setters do not
			// set modified flags. The flags come over from the source exactly as they were.
			this.StartAutoUpdating = false;
			ShortMessage.MergeChanges(obj, this);
			this.StartAutoUpdating = true;
			return;
		}
		
		/// <summary>
		/// Serializes a ShallowCopy(false, false) as JSON under the key "data". That copy leaves
		/// out MsgData and clears every modified flag and IsEntityChanged, so none of these reach
		/// the other side. IsPersisted and the plain field values are carried over.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)	{
			var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ShortMessage));
			var strm = new System.IO.MemoryStream();
		
			ser.WriteObject(strm, this.ShallowCopy(false, false));
			info.AddValue("data", strm.ToArray(), typeof(Byte[]));
			
			return;
		}
		
		#endregion Serialization
		
		
		#endregion
		
		// Entity properties.
		private String _ID = null;
		private DateTime _CreatedDate = default(DateTime);
		private String _MsgText = null;
		private Boolean _isMsgTextModified = false;
		private DateTime? _LastModified = default(DateTime?);
		private Boolean _isLastModifiedModified = false;
		private Byte[] _MsgData = null;
		private Boolean _isMsgDataModified = false;
		private Boolean _isMsgDataLoaded = false;
		private DateTime? _MsgDataLastModified = default(DateTime?);
		private Boolean _isMsgDataLastModifiedModified = false;
		private String _MsgDataLink = null;
		private Boolean _isMsgDataLinkModified = false;
		private String _MsgDataMime = null;
		private Boolean _isMsgDataMimeModified = false;
		private String _MsgTitle = null;
		private Boolean _isMsgTitleModified = false;
		private String _ApplicationID = null;
		private String _FromID = null;
		private Int32 _TypeID = 0;
		private String _GroupID = null;
		private String _ReplyToID = null;
		private String _ToID = null;
		// Related entities.
		private Application_ _Application_Ref = null;
		public Func<Application_> DelLoadApplication_Ref = null;
		public Func<Application_> AutoLoadApplication_Ref = null;
		private ShortMessage _UpperRef = null;
		public Func<ShortMessage> DelLoadUpperRef = null;
		public Func<ShortMessage> AutoLoadUpperRef = null;
		private ShortMessageType _ShortMessageTypeRef = null;
		public Func<ShortMessageType> DelLoadShortMessageTypeRef = null;
		public Func<ShortMessageType> AutoLoadShortMessageTypeRef = null;
		private UserGroup _UserGroupRef = null;
		public Func<UserGroup> DelLoadUserGroupRef = null;
		public Func<UserGroup> AutoLoadUserGroupRef = null;
		private User _User_FromID = null;
		public Func<User> DelLoadUser_FromID = null;
		public Func<User> AutoLoadUser_FromID = null;
		private User _User_ToID = null;
		public Func<User> DelLoadUser_ToID = null;
		public Func<User> AutoLoadUser_ToID = null;
		
		// EntitySet members for query-able containers.
		private ShortMessageAttachmentSet _ShortMessageAttachments = null; // Container for related entities: ShortMessageAttachment

		private ShortMessageAudienceSet _ShortMessageAudiences = null; // Container for related entities: ShortMessageAudience
		

		private ShortMessageSet _ShortMessages = null; // Container for related entities: ShortMessage
		
		/// <summary>
		/// Default constructor
		/// </summary>
		public ShortMessage() {
		}

		// Entity main properties (persistent)
		
		/// <summary>
		/// ID
		/// </summary>
		[Key()]
		[DataMember(IsRequired=true)]
		[Editable(false)]
		public String ID {
			get { return (this._ID); }
			set {
				// Key and reference setters never set a modified flag. Changes to them are not
				// tracked and are skipped by MergeChanges on persisted records.
				if (this._ID != value) {
					this._ID = value;
				}
			}
		}

		/// <summary>
		/// CreatedDate   [required]
		/// </summary>
		[DataMember(IsRequired=true)]
		[Required()]
		[Editable(false)]
		public DateTime CreatedDate {
			get { return (this._CreatedDate); }
			set {
				if (this._CreatedDate != value) {
					this._CreatedDate = value;
				}
			}
		}

		/// <summary>
		/// MsgText   [required]
		/// </summary>
		[DataMember(IsRequired=true)]
		[Required()]
		[Editable(true)]
		public String MsgText {
			get { return (this._MsgText); }
			set {
				if (this._MsgText != value) {
					this._MsgText = value;

					// The modified flag is set only while StartAutoUpdating is true. A
					// default-constructed instance starts with it false, so values assigned right
					// after construction are not tracked.
					if (this.StartAutoUpdating)
						this.IsMsgTextModified = true;
				}
			}
		}

		/// <summary>
		/// Flag that tells if property MsgText (or any of its children) has been modified
		/// </summary>
		[DataMember()]
		public Boolean IsMsgTextModified {
			get { return (this._isMsgTextModified); }
			set { this._isMsgTextModified = value; }
		}
		
		/// <summary>
		/// LastModified
		/// </summary>
		[DataMember(IsRequired=false)]
		[Editable(true)]
		public DateTime? LastModified {
			get { return (this._LastModified); }
			set {
				if (this._LastModified != value) {
					this._LastModified = value;

					if (this.StartAutoUpdating)
						this.IsLastModifiedModified = true;
				}
			}
		}

		/// <summary>
		/// Flag that tells if property LastModified (or any of its children) has been modified
		/// </summary>
		[DataMember()]
		public Boolean IsLastModifiedModified {
			get { return (this._isLastModifiedModified); }
			set { this._isLastModifiedModified = value; }
		}
		
		/// <summary>
		/// MsgData
		/// </summary>
		[DataMember(IsRequired=false)]
		[Editable(true)]
		public Byte[] MsgData {
			get { return (this._MsgData); }
			set {
				if (this._MsgData != value) {
					this._MsgData = value;

					if (this.StartAutoUpdating)
						this.IsMsgDataModified = true;
				}
			}
		}

		/// <summary>
		/// Flag that tells if property MsgData (or any of its children) has been modified
		/// </summary>
		[DataMember()]
		public Boolean IsMsgDataModified {
			get { return (this._isMsgDataModified); }
			set { this._isMsgDataModified = value; }
		}
		
		/// <summary>
		/// Flag that tells if property MsgData (or any of its children) has been loaded
		/// </summary>
		[DataMember()]
		public Boolean IsMsgDataLoaded {
			get { return (this._isMsgDataLoaded); }
			set { this._isMsgDataLoaded = value; }
		}
		
		/// <summary>
		/// MsgDataLastModified
		/// </summary>
		[DataMember(IsRequired=false)]
		[Editable(true)]
		public DateTime? MsgDataLastModified {
			get { return (this._MsgDataLastModified); }
			set {
				if (this._MsgDataLastModified != value) {
					this._MsgDataLastModified = value;

					if (this.StartAutoUpdating)
						this.IsMsgDataLastModifiedModified = true;
				}
			}
		}

		/// <summary>
		/// Flag that tells if property MsgDataLastModified (or any of its children) has been modified
		/// </summary>
		[DataMember()]
		public Boolean IsMsgDataLastModifiedModified {
			get { return (this._isMsgDataLastModifiedModified); }
			set { this._isMsgDataLastModifiedModified = value; }
		}
		
		/// <summary>
		/// MsgDataLink   [150]
		/// </summary>
		[DataMember(IsRequired=false)]
		[StringLength(150)]
		[Editable(true)]
		public String MsgDataLink {
			get { return (this._MsgDataLink); }
			set {
				if (this._MsgDataLink != value) {
					this._MsgDataLink = value;

					if (this.StartAutoUpdating)
						this.IsMsgDataLinkModified = true;
				}
			}
		}

		/// <summary>
		/// Flag that tells if property MsgDataLink (or any of its children) has been modified
		/// </summary>
		[DataMember()]
		public Boolean IsMsgDataLinkModified {
			get { return (this._isMsgDataLinkModified); }
			set { this._isMsgDataLinkModified = value; }
		}
		
		/// <summary>
		/// MsgDataMime   [50]
		/// </summary>
		[DataMember(IsRequired=false)]
		[StringLength(50)]
		[Editable(true)]
		public String MsgDataMime {
			get { return (this._MsgDataMime); }
			set {
				if (this._MsgDataMime != value) {
					this._MsgDataMime = value;

					if (this.StartAutoUpdating)
						this.IsMsgDataMimeModified = true;
				}
			}
		}

		/// <summary>
		/// Flag that tells if property MsgDataMime (or any of its children) has been modified
		/// </summary>
		[DataMember()]
		public Boolean IsMsgDataMimeModified {
			get { return (this._isMsgDataMimeModified); }
			set { this._isMsgDataMimeModified = value; }
		}
		
		/// <summary>
		/// MsgTitle   [150]
		/// </summary>
		[DataMember(IsRequired=false)]
		[StringLength(150)]
		[Editable(true)]
		public String MsgTitle {
			get { return (this._MsgTitle); }
			set {
				if (this._MsgTitle != value) {
					this._MsgTitle = value;

					if (this.StartAutoUpdating)
						this.IsMsgTitleModified = true;
				}
			}
		}

		/// <summary>
		/// Flag that tells if property MsgTitle (or any of its children) has been modified
		/// </summary>
		[DataMember()]
		public Boolean IsMsgTitleModified {
			get { return (this._isMsgTitleModified); }
			set { this._isMsgTitleModified = value; }
		}
		
		/// <summary>
		/// ApplicationID   [required]
		/// </summary>
		[DataMember(IsRequired=true)]
		[Required()]
		[Editable(false)]
		public String ApplicationID {
			get { return (this._ApplicationID); }
			set {
				if (this._ApplicationID != value) {
					this._ApplicationID = value;
				}
			}
		}

		/// <summary>
		/// FromID   [required]
		/// </summary>
		[DataMember(IsRequired=true)]
		[Required()]
		[Editable(false)]
		public String FromID {
			get { return (this._FromID); }
			set {
				if (this._FromID != value) {
					this._FromID = value;
				}
			}
		}

		/// <summary>
		/// TypeID   [required]
		/// </summary>
		[DataMember(IsRequired=true)]
		[Required()]
		[Editable(false)]
		public Int32 TypeID {
			get { return (this._TypeID); }
			set {
				if (this._TypeID != value) {
					this._TypeID = value;
				}
			}
		}
		
		/// <summary>
		/// GroupID
		/// </summary>
		[DataMember(IsRequired=false)]
		[Editable(false)]
		public String GroupID {
			get { return (this._GroupID); }
			set {
				if (this._GroupID != value) {
					this._GroupID = value;
				}
			}
		}

		/// <summary>
		/// ReplyToID
		/// </summary>
		[DataMember(IsRequired=false)]
		[Editable(false)]
		public String ReplyToID {
			get { return (this._ReplyToID); }
			set {
				if (this._ReplyToID != value) {
					this._ReplyToID = value;
				}
			}
		}

		/// <summary>
		/// ToID
		/// </summary>
		[DataMember(IsRequired=false)]
		[Editable(false)]
		public String ToID {
			get { return (this._ToID); }
			set {
				if (this._ToID != value) {
					this._ToID = value;
				}
			}
		}
		
		// Related Entities
		
		/// <summary>
		/// Related Data Object stored on petty relation Application
		/// </summary>
		[DataMember()]
		public Application_ Application_Ref {
			// Unlike UpperRef, UserGroupRef and User_ToID, this getter has no key check, because
			// ApplicationID is required. It auto-loads whenever nothing is cached and a delegate
			// is set.
			get { if ((this._Application_Ref == null) && (this.AutoLoadApplication_Ref != null)) this._Application_Ref = this.AutoLoadApplication_Ref(); return (this._Application_Ref); }
			set { this._Application_Ref = value; }
		}
		
		public void LoadApplication_Ref() {			
			if (this._Application_Ref != null)
				// Stop loading if data is already loaded
				return;

			if (this.DelLoadApplication_Ref != null)
				this._Application_Ref = this.DelLoadApplication_Ref();
		}

		/// <summary>
		/// Related Data Object stored on petty relation UpperRef
		/// </summary>
		[DataMember()]
		public ShortMessage UpperRef {
			// Returns null whenever ReplyToID is null, even if a value was assigned through the
			// setter. Auto-loading runs only when nothing is cached and an AutoLoadUpperRef
			// delegate is present. A null result is not cached, so the delegate is called again on
			// the next read.
			get {
			    // If key is empty, don't load linked Data Object
				if (this.ReplyToID == null) 
					return (null); 
								
				if (!((this._UpperRef != null) || (this.AutoLoadUpperRef == null))) 
					this._UpperRef = this.AutoLoadUpperRef(); 
				return (this._UpperRef); 	
			}
			set { this._UpperRef = value; }
		}
		
		/// <summary>
		/// Uses DelLoadUpperRef, not AutoLoadUpperRef. It does nothing when ReplyToID is null or a
		/// parent is already cached.
		/// </summary>
		public void LoadUpperRef() {			
			if ((this.ReplyToID == null) || (this._UpperRef != null))
				// Stop loading if parent's key is empty or data is already loaded
				return;

			if (this.DelLoadUpperRef != null)
				this._UpperRef = this.DelLoadUpperRef();
		}

		/// <summary>
		/// Related Data Object stored on petty relation ShortMessageTypeRef
		/// </summary>
		[DataMember()]
		public ShortMessageType ShortMessageTypeRef {
			get { if ((this._ShortMessageTypeRef == null) && (this.AutoLoadShortMessageTypeRef != null)) this._ShortMessageTypeRef = this.AutoLoadShortMessageTypeRef(); return (this._ShortMessageTypeRef); }
			set { this._ShortMessageTypeRef = value; }
		}
		
		public void LoadShortMessageTypeRef() {			
			if (this._ShortMessageTypeRef != null)
				// Stop loading if data is already loaded
				return;

			if (this.DelLoadShortMessageTypeRef != null)
				this._ShortMessageTypeRef = this.DelLoadShortMessageTypeRef();
		}

		/// <summary>
		/// Related Data Object stored on petty relation UserGroupRef
		/// </summary>
		[DataMember()]
		public UserGroup UserGroupRef {
			// Returns null while GroupID is null, whatever is cached.
			get {
			    // If key is empty, don't load linked Data Object
				if (this.GroupID == null) 
					return (null); 
								
				if (!((this._UserGroupRef != null) || (this.AutoLoadUserGroupRef == null))) 
					this._UserGroupRef = this.AutoLoadUserGroupRef(); 
				return (this._UserGroupRef); 	
			}
			set { this._UserGroupRef = value; }
		}
		
		public void LoadUserGroupRef() {			
			if ((this.GroupID == null) || (this._UserGroupRef != null))
				// Stop loading if parent's key is empty or data is already loaded
				return;

			if (this.DelLoadUserGroupRef != null)
				this._UserGroupRef = this.DelLoadUserGroupRef();
		}

		/// <summary>
		/// Related Data Object stored on petty relation User_FromID
		/// </summary>
		[DataMember()]
		public User User_FromID {
			// No key check applies, since FromID is required. A null result leaves the cache
			// empty, so the next read tries to load again.
			get { if ((this._User_FromID == null) && (this.AutoLoadUser_FromID != null)) this._User_FromID = this.AutoLoadUser_FromID(); return (this._User_FromID); }
			set { this._User_FromID = value; }
		}
		
		public void LoadUser_FromID() {			
			if (this._User_FromID != null)
				// Stop loading if data is already loaded
				return;

			if (this.DelLoadUser_FromID != null)
				this._User_FromID = this.DelLoadUser_FromID();
		}

		/// <summary>
		/// Related Data Object stored on petty relation User_ToID
		/// </summary>
		[DataMember()]
		public User User_ToID {
			// Returns null while ToID is null, whatever is cached.
			get {
			    // If key is empty, don't load linked Data Object
				if (this.ToID == null) 
					return (null); 
					
				if (!((this._User_ToID != null) || (this.AutoLoadUser_ToID == null))) 
					this._User_ToID = this.AutoLoadUser_ToID(); 
				return (this._User_ToID); 	
			}
			set { this._User_ToID = value; }
		}
		
		public void LoadUser_ToID() {			
			if ((this.ToID == null) || (this._User_ToID != null))
				// Stop loading if parent's key is empty or data is already loaded
				return;

			if (this.DelLoadUser_ToID != null)
				this._User_ToID = this.DelLoadUser_ToID();
		}
		
		// EntitySet Members
		
		/// <summary>
		/// Data Object Set for query-able container for reverse related entities on petty relation ShortMessageAttachments
		/// </summary>
		[DataMember()]
		public ShortMessageAttachmentSet ShortMessageAttachments {
			get {
				// The set is created on first access, so this getter never returns null unless a
				// caller has assigned null through the setter.
				if (this._ShortMessageAttachments == null)
					this._ShortMessageAttachments = new ShortMessageAttachmentSet();
				return (this._ShortMessageAttachments);
			}
			set { this._ShortMessageAttachments = value; }
		}
		public IEnumerable<ShortMessageAttachment> ShortMessageAttachmentEnum {
			get { return (this._shortMessageAttachmentEnum); }
			set { this._shortMessageAttachmentEnum = value; }
		}

		[DataMember()]
		public ShortMessageAttachment[] ChangedShortMessageAttachments {
			get { return(this._changedShortMessageAttachments); }
			set { this._changedShortMessageAttachments = value; }
		}
		/// <summary>
		/// Data Object Set for query-able container for reverse related entities on petty relation ShortMessageAudiences
		/// </summary>
		[DataMember()]
		public ShortMessageAudienceSet ShortMessageAudiences {
			get {
				if (this._ShortMessageAudiences == null)
					this._ShortMessageAudiences = new ShortMessageAudienceSet();
				return (this._ShortMessageAudiences);
			}
			set { this._ShortMessageAudiences = value; }
		}
		public IEnumerable<ShortMessageAudience> ShortMessageAudienceEnum {
			get { return (this._shortMessageAudienceEnum); }
			set { this._shortMessageAudienceEnum = value; }
		}

		[DataMember()]
		public ShortMessageAudience[] ChangedShortMessageAudiences {
			get { return(this._changedShortMessageAudiences); }
			set { this._changedShortMessageAudiences = value; }
		}
		/// <summary>
		/// Data Object Set for query-able container for reverse related entities on petty relation ShortMessages
		/// </summary>
		[DataMember()]
		public ShortMessageSet ShortMessages {
			get {
				if (this._ShortMessages == null)
					this._ShortMessages = new ShortMessageSet();
				return (this._ShortMessages);
			}
			set { this._ShortMessages = value; }
		}
		public IEnumerable<ShortMessage> ShortMessageEnum {
			get { return (this._shortMessageEnum); }
			set { this._shortMessageEnum = value; }
		}

		[DataMember()]
		public ShortMessage[] ChangedShortMessages {
			get { return(this._changedShortMessages); }
			set { this._changedShortMessages = value; }
		}
		#region Comparison and analysis methods

		/// <summary>
		/// Checks if this instance represents exactly the same record as the provided parameter, by primary key match
		/// </summary>
		public Boolean IsEntityIdentical(ShortMessage other) {
			// Identity depends only on ID, compared by string value. A null ID on both sides
			// counts as identical.
			if (other == null) 
				return (false);

			if (!(this.ID == other.ID))
				return (false);
			return (true);
		}
		
		
		/// <summary>
		/// Checks if this instance represents exactly the same record as the provided parameter, by alternate (functional) primary key
		/// </summary>
		public Boolean IsEntityTheSame(ShortMessage other) {
			// The functional key is also just ID, so this gives the same result as
			// IsEntityIdentical.
			if (other == null) 
				return (false);

			return
				this.ID == other.ID;

		}
		#endregion Comparison and analysis methods
		
		#region Merge/Update logic
		/// <summary>
		/// Merges (Inserted and Modified fields ONLY) from source over the top of destination
		/// </summary>
		public static void MergeChanges(ShortMessage from, ShortMessage to) {
			// For a destination that is already persisted, only fields flagged as modified in the
			// source are copied. A field the destination has already modified is left alone, so
			// the destination's own change wins. Key and reference IDs are never touched on this
			// path.
			if (to.IsPersisted) {
				if (from.IsMsgTextModified && !to.IsMsgTextModified) {
					to.MsgText = from.MsgText;
					to.IsMsgTextModified = true;
				}

				if (from.IsLastModifiedModified && !to.IsLastModifiedModified) {
					to.LastModified = from.LastModified;
					to.IsLastModifiedModified = true;
				}

				if (from.IsMsgDataModified && !to.IsMsgDataModified) {
					to.MsgData = from.MsgData;
					to.IsMsgDataModified = true;
				}

				if (from.IsMsgDataLastModifiedModified && !to.IsMsgDataLastModifiedModified) {
					to.MsgDataLastModified = from.MsgDataLastModified;
					to.IsMsgDataLastModifiedModified = true;
				}

				if (from.IsMsgDataLinkModified && !to.IsMsgDataLinkModified) {
					to.MsgDataLink = from.MsgDataLink;
					to.IsMsgDataLinkModified = true;
				}

				if (from.IsMsgDataMimeModified && !to.IsMsgDataMimeModified) {
					to.MsgDataMime = from.MsgDataMime;
					to.IsMsgDataMimeModified = true;
				}

				if (from.IsMsgTitleModified && !to.IsMsgTitleModified) {
					to.MsgTitle = from.MsgTitle;
					to.IsMsgTitleModified = true;
				}

			} else {
				// For a destination that is not persisted, every value and every modified flag is
				// copied as is, including IsPersisted. Setters run with whatever StartAutoUpdating
				// the destination has, but the explicit flag copies that follow override anything
				// they set.
				to.IsPersisted = from.IsPersisted;
				to.ID = from.ID;
				to.CreatedDate = from.CreatedDate;
				to.MsgText = from.MsgText;
				to.IsMsgTextModified = from.IsMsgTextModified;
				to.LastModified = from.LastModified;
				to.IsLastModifiedModified = from.IsLastModifiedModified;
				to.MsgData = from.MsgData;
				to.IsMsgDataModified = from.IsMsgDataModified;
				to.MsgDataLastModified = from.MsgDataLastModified;
				to.IsMsgDataLastModifiedModified = from.IsMsgDataLastModifiedModified;
				to.MsgDataLink = from.MsgDataLink;
				to.IsMsgDataLinkModified = from.IsMsgDataLinkModified;
				to.MsgDataMime = from.MsgDataMime;
				to.IsMsgDataMimeModified = from.IsMsgDataMimeModified;
				to.MsgTitle = from.MsgTitle;
				to.IsMsgTitleModified = from.IsMsgTitleModified;
				to.ApplicationID = from.ApplicationID;
				to.FromID = from.FromID;
				to.TypeID = from.TypeID;
				to.GroupID = from.GroupID;
				to.ReplyToID = from.ReplyToID;
				to.ToID = from.ToID;
			}
		}

		/// <summary>
		/// Change-tracking logic, compares this record with the old record and sets all IsXxxxModified flags as needed, updates them with sets the IsEntityChanged flag
		/// </summary>
		public void UpdateChanges(ShortMessage newdata) {
			Int32 nlChangeCounter = 0;
			Boolean nlByteArrayChanged;
			Int32 nlI;

			if (this.MsgText != newdata.MsgText) {
				this.MsgText = newdata.MsgText;
				this.IsMsgTextModified = true;
				nlChangeCounter++;
			}
			
			if (this.LastModified != newdata.LastModified) {
				this.LastModified = newdata.LastModified;
				this.IsLastModifiedModified = true;
				nlChangeCounter++;
			}

			// Byte arrays are compared by content, not by reference. A null array against a
			// non-null one counts as changed, as do arrays of different lengths. For example,
			// {1,2} against {1,3} is changed at index 1, while two distinct {1,2} arrays count as
			// unchanged. Two nulls count as unchanged.
			nlByteArrayChanged = (this.MsgData == null && newdata.MsgData != null) || (this.MsgData != null && newdata.MsgData == null) || (this.MsgData != null && newdata.MsgData != null && this.MsgData.Length != newdata.MsgData.Length);
			// The loop runs only when both arrays are non-null and the same length, so indexing
			// newdata.MsgData cannot go out of range.
			if (!nlByteArrayChanged && this.MsgData != null) {
				for (nlI = 0; nlI < this.MsgData.Length; nlI++) {
					if (this.MsgData[nlI] != newdata.MsgData[nlI]) { 
						nlByteArrayChanged = true;
						break;
					}
				}
			}

			if (nlByteArrayChanged) {
				this.MsgData = newdata.MsgData;
				this.IsMsgDataModified = true;
				nlChangeCounter++;
			}
			
			if (this.MsgDataLastModified != newdata.MsgDataLastModified) {
				this.MsgDataLastModified = newdata.MsgDataLastModified;
				this.IsMsgDataLastModifiedModified = true;
				nlChangeCounter++;
			}
			
			if (this.MsgDataLink != newdata.MsgDataLink) {
				this.MsgDataLink = newdata.MsgDataLink;
				this.IsMsgDataLinkModified = true;
				nlChangeCounter++;
			}
			
			if (this.MsgDataMime != newdata.MsgDataMime) {
				this.MsgDataMime = newdata.MsgDataMime;
				this.IsMsgDataMimeModified = true;
				nlChangeCounter++;
			}
			
			if (this.MsgTitle != newdata.MsgTitle) {
				this.MsgTitle = newdata.MsgTitle;
				this.IsMsgTitleModified = true;
				nlChangeCounter++;
			}

			// IsEntityChanged is overwritten on every call, so an earlier true is cleared when
			// nothing differs.
			this.IsEntityChanged = nlChangeCounter > 0;
		}
		#endregion Merge logic
		
		#region Misc logic
		
		/// <summary>
		/// Makes sure that fields which can't be null are not null (applicable to string type primarily)
		/// </summary>
		public void NormalizeValues() {
			// Auto-updating is switched off so that replacing nulls with "" does not mark MsgText
			// as modified. It is switched back on at the end regardless of its earlier state.
			this.StartAutoUpdating = false;
			
			// MsgText, ApplicationID and FromID are required, so a null is stored as an empty
			// string.
			if (this.MsgText == null)
				this.MsgText = "";
			
			if (this.ApplicationID == null)
				this.ApplicationID = "";
			
			if (this.FromID == null)
				this.FromID = "";
				
			// This only ever raises IsEntityChanged from the modified flags. It never clears a
			// flag that is already set.
			if (!this.IsEntityChanged)
				this.IsEntityChanged = this.IsMsgTextModified || this.IsLastModifiedModified || this.IsMsgDataModified || this.IsMsgDataLastModifiedModified || this.IsMsgDataLinkModified || this.IsMsgDataMimeModified || this.IsMsgTitleModified;
				
			// A modified MsgData is treated as loaded, so that data set in memory counts as
			// present.
			if (this.IsMsgDataModified && !this.IsMsgDataLoaded)
				this.IsMsgDataLoaded = true;
			
			this.StartAutoUpdating = true;
		}
		
		/// <summary>
		/// The interface copy never includes MsgData.
		/// </summary>
		IDbEntity IDbEntity.ShallowCopy(bool preserveState) {
		    return(this.ShallowCopy(false, preserveState));
		}
		/// <summary>
		/// Copies the record with StartAutoUpdating off, so assigning values does not mark fields
		/// as modified. With preserveState false, every modified flag and IsEntityChanged is false
		/// on the copy. MsgData and its flag are copied only when allData is true; otherwise
		/// MsgData stays null and its flag false. Loader delegates, cached related records and
		/// child sets are not copied. The array reference in MsgData is shared, not cloned.
		/// </summary>
		public ShortMessage ShallowCopy(bool allData = false, bool preserveState = false) {
			ShortMessage ret = new ShortMessage();
			ret.StartAutoUpdating = false;
			
			ret.ID = this.ID;
			ret.CreatedDate = this.CreatedDate;
			ret.MsgText = this.MsgText;
			if (preserveState)
				ret.IsMsgTextModified = this.IsMsgTextModified;
			else
				ret.IsMsgTextModified = false;
			ret.LastModified = this.LastModified;
			if (preserveState)
				ret.IsLastModifiedModified = this.IsLastModifiedModified;
			else
				ret.IsLastModifiedModified = false;
			ret.MsgDataLastModified = this.MsgDataLastModified;
			if (preserveState)
				ret.IsMsgDataLastModifiedModified = this.IsMsgDataLastModifiedModified;
			else
				ret.IsMsgDataLastModifiedModified = false;
			ret.MsgDataLink = this.MsgDataLink;
			if (preserveState)
				ret.IsMsgDataLinkModified = this.IsMsgDataLinkModified;
			else
				ret.IsMsgDataLinkModified = false;
			ret.MsgDataMime = this.MsgDataMime;
			if (preserveState)
				ret.IsMsgDataMimeModified = this.IsMsgDataMimeModified;
			else
				ret.IsMsgDataMimeModified = false;
			ret.MsgTitle = this.MsgTitle;
			if (preserveState)
				ret.IsMsgTitleModified = this.IsMsgTitleModified;
			else
				ret.IsMsgTitleModified = false;
			ret.ApplicationID = this.ApplicationID;
			ret.FromID = this.FromID;
			ret.TypeID = this.TypeID;
			ret.GroupID = this.GroupID;
			ret.ReplyToID = this.ReplyToID;
			ret.ToID = this.ToID;
			
			if (allData) {
				ret.MsgData = this.MsgData;
				if (preserveState)
					ret.IsMsgDataModified = this.IsMsgDataModified;
				else
					ret.IsMsgDataModified = false;
			}
				
			// DistinctString is fixed from this record's ID at copy time. Otherwise the copy would
			// compute it lazily on first read.
			ret.DistinctString = this.GetDistinctString(true);
			// IsPersisted is always carried over, even when preserveState is false.
			ret.IsPersisted = this.IsPersisted;
			if (preserveState)
				ret.IsEntityChanged = this.IsEntityChanged;
			else
				ret.IsEntityChanged = false;
			
			ret.StartAutoUpdating = true;
			return(ret);
		}
		
		#endregion Misc logic
		
		#region System.Object overrides
		
		/// <summary>
		/// Converts the value of this instance to its equivalent string representation
		/// By default, only a shallow info is shown (with key fields), others are added with show options
		/// </summary>
		public override String ToString() {
			StringBuilder nlBuf = new StringBuilder();
			// MsgData is left out, and nulls in optional fields print as the word null.
			nlBuf.Append("\r\n----===== [[ShortMessage]] =====----\r\n  ID = '" + this.ID + "'");
			nlBuf.Append(" (natural id)");
			nlBuf.Append("\r\n  CreatedDate = " + this.CreatedDate + "\r\n  MsgText = '" + this.MsgText + "'");
			if (this.IsMsgTextModified)
				nlBuf.Append(" (modified)");
			else
				nlBuf.Append(" (unchanged)");
			nlBuf.Append("\r\n  LastModified = " + (this.LastModified.HasValue ? this.LastModified.Value.ToString() : "null"));
			if (this.IsLastModifiedModified)
				nlBuf.Append(" (modified)");
			else
				nlBuf.Append(" (unchanged)");
			nlBuf.Append("\r\n  MsgDataLastModified = " + (this.MsgDataLastModified.HasValue ? this.MsgDataLastModified.Value.ToString() : "null"));
			if (this.IsMsgDataLastModifiedModified)
				nlBuf.Append(" (modified)");
			else
				nlBuf.Append(" (unchanged)");
			nlBuf.Append("\r\n  MsgDataLink = '" + (this.MsgDataLink != null ? this.MsgDataLink : "null") + "'");
			if (this.IsMsgDataLinkModified)
				nlBuf.Append(" (modified)");
			else
				nlBuf.Append(" (unchanged)");
			nlBuf.Append("\r\n  MsgDataMime = '" + (this.MsgDataMime != null ? this.MsgDataMime : "null") + "'");
			if (this.IsMsgDataMimeModified)
				nlBuf.Append(" (modified)");
			else
				nlBuf.Append(" (unchanged)");
			nlBuf.Append("\r\n  MsgTitle = '" + (this.MsgTitle != null ? this.MsgTitle : "null") + "'");
			if (this.IsMsgTitleModified)
				nlBuf.Append(" (modified)");
			else
				nlBuf.Append(" (unchanged)");
			nlBuf.Append("\r\n  ApplicationID = '" + this.ApplicationID + "'\r\n  FromID = '" + this.FromID + "'\r\n  TypeID = " + this.TypeID + "\r\n  GroupID = '" + (this.GroupID != null ? this.GroupID : "null") + "'\r\n  ReplyToID = '" + (this.ReplyToID != null ? this.ReplyToID : "null") + "'\r\n  ToID = '" + (this.ToID != null ? this.ToID : "null") + "'\r\n");
			return (nlBuf.ToString());
		}
		#endregion
	}
}
