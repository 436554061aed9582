/*
 * Holds one user-detail record and tracks changes per field. Each editable setter raises that
 * field's modified flag only when the value really changes and StartAutoUpdating is true. Those
 * flags then drive SignatureString, MergeChanges, NormalizeValues, ShallowCopy and ToString.
 * IsEntityIdentical compares records by ID, while IsEntityTheSame compares them by the
 * ApplicationID and UserID pair. The related Application_ and User records come from two delegate
 * pairs: the AutoLoad delegate runs lazily from the property getter, and the DelLoad delegate runs
 * only from the explicit Load method. GetObjectData and the serialization constructor move the
 * record as JSON bytes under the "data" entry, and the constructor rebuilds the fields through
 * MergeChanges.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
	[DataContract]
    public class UserDetail : IDbEntity
    {
	#region Instance Variables		
	/// <summary>
	/// Picks the branch MergeChanges takes when this record is the target; the serialization
	/// constructor forces it to false so that a full copy happens.
	/// </summary>
	private bool _isPersisted = false;
	/// <summary>
	/// Starts false, so setters called on a record made with new UserDetail() raise no modified
	/// flags until something sets this to true; ShallowCopy, NormalizeValues and the serialization
	/// constructor switch it off during bulk assignment and back on at the end.
	/// </summary>
	private bool _startAutoUpdating = false;
	private int _updateIndex = -1;
    /// <summary>
    /// Null means not yet computed; the DistinctString getter fills it once and keeps it until the
    /// setter replaces it.
    /// </summary>
    private string _distinctString = null;    
    /// <summary>
    /// Starts true, so a new record counts as changed until UpdateChanges or ShallowCopy overwrites
    /// the value.
    /// </summary>
    private bool _isEntityChanged = true;
    private bool _isDeleted = false;
	#endregion 

	/// <summary>
	/// The cache key is the single ID value, not the ApplicationID and UserID pair.
	/// </summary>
	public string CacheKey {
		get { return ID; }
	}

	[DataMember]
	public bool IsPersisted {
		get { return _isPersisted; }
		set { _isPersisted = value; }
	}

    public bool StartAutoUpdating {
        get { return _startAutoUpdating; }
        set { _startAutoUpdating = value; }
    }

	[DataMember]
	public int UpdateIndex { 
		get { return _updateIndex; }
		set { _updateIndex = value; }
	}	

	/// <summary>
	/// Always lists the two natural-key fields, then only the fields whose modified flag is set,
	/// each on a CRLF-terminated line; Trim drops the last CRLF. Example: with only Gender flagged
	/// and set to "F", the result is three lines, the last being "Modified [Gender] = F".
	/// </summary>
	public string SignatureString {
		get {
			string str = "";
			str += "ApplicationID = " + ApplicationID + "\r\n"; 
			str += "UserID = " + UserID + "\r\n"; 
			if(IsBirthDateModified)
				str += "Modified [BirthDate] = " + BirthDate + "\r\n"; 
			if(IsDescriptionModified)
				str += "Modified [Description] = " + Description + "\r\n"; 
			if(IsGenderModified)
				str += "Modified [Gender] = " + Gender + "\r\n"; 
			if(IsLastModifiedModified)
				str += "Modified [LastModified] = " + LastModified + "\r\n"; 
			if(IsPhotoModified)
				str += "Modified [Photo] = " + Photo + "\r\n"; 
			if(IsPhotoLastModifiedModified)
				str += "Modified [PhotoLastModified] = " + PhotoLastModified + "\r\n"; 
			if(IsPhotoMimeModified)
				str += "Modified [PhotoMime] = " + PhotoMime + "\r\n"; 
			if(IsWebsiteUrlModified)
				str += "Modified [WebsiteUrl] = " + WebsiteUrl + "\r\n"; 
			return str.Trim();
		}
	}

    [DataMember]
    public string DistinctString {
        get {
            // The first read runs GetDistinctString, which may call DelLoadUserRef; if no user is
            // found, the text with an empty name part is cached just the same.
            if(_distinctString == null)
                _distinctString = GetDistinctString(true);
            return _distinctString;
        }
        set {
            _distinctString = value;
        }
    }

    /// <summary>
    /// Fills UserRef through LoadUserRef, then reads UserRef, whose getter may still try
    /// AutoLoadUserRef; when both give nothing, the result is the fixed prefix followed by an empty
    /// string.
    /// </summary>
    private string GetDistinctString(bool ShowPathInfo) {

        LoadUserRef();

        return string.Format("Deails for {0}",
             (UserRef != null ? UserRef.DistinctString : ""));

    }

    [DataMember]
    public bool IsEntityChanged {
        get { return _isEntityChanged; }
        set { _isEntityChanged = value; }
    }

    [DataMember]
    public bool IsDeleted {
        get { return _isDeleted; }
        set { _isDeleted = value; }
    }

    /// <summary>
    /// A plain field with no DataMember, so DataContract serialization leaves it out.
    /// </summary>
    public bool IsOperationHandled = false;

	// Copy serialization ctor
	public UserDetail() { }
	/// <summary>
	/// Reads the JSON bytes that GetObjectData stored under "data", deserializes them into a
	/// temporary record and copies that record into this one.
	/// </summary>
	public UserDetail(SerializationInfo info, StreamingContext context) {
		DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UserDetail));
		MemoryStream stream = new MemoryStream();
		byte[] buffer = (byte[])info.GetValue("data", typeof(byte[]));
		stream.Write(buffer, 0, buffer.Length);
		stream.Position = 0;
		// Deserialize the data and read it from the instance.
		UserDetail tempStudent= ser.ReadObject(stream) as UserDetail;
		// With IsPersisted false, MergeChanges takes its full-copy branch, which copies the
		// modified flags as well; with tracking off, the setters add no flags of their own.
		IsPersisted = false;
        StartAutoUpdating = false;
		MergeChanges(tempStudent, this);
        // Tracking is switched on only after the copy, so later edits on the rebuilt record are
        // flagged.
        StartAutoUpdating = true;
    }

	// Copy serialization method
	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		// Serializes ShallowCopy() with default arguments. Because allData is false, Description
		// and Photo are left out. Because preserveState is false, every modified flag and
		// IsEntityChanged are written as false.
		DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UserDetail));
		MemoryStream stream = new MemoryStream();
		ser.WriteObject(stream, ShallowCopy());
		info.AddValue("data", stream.ToArray(), typeof(byte[]));
	}

	#region Public Properties

	private string _ID = null;
	[DataMember(IsRequired=true)]
	[Key]
	[Editable(false)]
	public string ID {
		get { return _ID; }
		// Key fields have no modified flag, and their setters never touch change tracking.
		set { if(_ID != value) _ID = value; }
	}

	// OperationType="User", EndUserEditable="False", InDatabase="True"
	private DateTime _CreateDate = new DateTime();
	/// <summary>
	/// Defaults to DateTime.MinValue through new DateTime(); like the keys, it has no modified
	/// flag.
	/// </summary>
	[Required]
	[DataMember(IsRequired=true)]
	[Editable(false)]
	public DateTime CreateDate {
		get { return _CreateDate; }
		set { if(_CreateDate != value) _CreateDate = value; }
	}

	///  Completely changeable property
	private DateTime? _BirthDate = null;
	///
	[DataMember(IsRequired=false)]
	[Editable(true)]
	public DateTime? BirthDate {
		get {
			return _BirthDate;
		}
		set {
			// The flag is raised only on a real change while tracking is on. Setting the same
			// value, or changing it while tracking is off, leaves the flag as it was. No setter
			// clears a flag; the other editable properties below follow the same pattern.
			if(_BirthDate != value) {
			_BirthDate = value;
				if(StartAutoUpdating)
					IsBirthDateModified = true;
			}
		}
	}
    [DataMember]
    public bool IsBirthDateModified {
		get { return _isBirthDateModified; }
		set { _isBirthDateModified = value; }
    }

	private bool _isBirthDateModified = false;
	///  Completely changeable property
	private string _Description = null;
	///
	[Editable(true)]
	[DataMember(IsRequired=false)]
	public string Description {
		get { return _Description; }
		set {
			if(_Description != value) {
			_Description = value;
				if(StartAutoUpdating)
					IsDescriptionModified = true;
			}
		}
	}
    [DataMember]
    public bool IsDescriptionModified {
		get { return _isDescriptionModified; }
		set { _isDescriptionModified = value; }
    }

	private bool _isDescriptionModified = false;
    /// <summary>
    /// Set only by NormalizeValues, which turns it on when Description is flagged; the setters do
    /// not touch it.
    /// </summary>
    [DataMember]
    public bool IsDescriptionLoaded {
		get { return _isDescriptionLoaded; }
		set { _isDescriptionLoaded = value; }
    }

	private bool _isDescriptionLoaded = false;
	///  Completely changeable property
	private string _Gender = null;
	///
	[StringLength(10)]
	[Editable(true)]
	[DataMember(IsRequired=false)]
	public string Gender {
		get { return _Gender; }
		set {
			if(_Gender != value) {
			_Gender = value;
				if(StartAutoUpdating)
					IsGenderModified = true;
			}
		}
	}
    [DataMember]
    public bool IsGenderModified {
		get { return _isGenderModified; }
		set { _isGenderModified = value; }
    }

	private bool _isGenderModified = false;
	///  Completely changeable property
	private DateTime? _LastModified = null;
	///
	[DataMember(IsRequired=false)]
	[Editable(true)]
	public DateTime? LastModified {
		get {
			return _LastModified;
		}
		set {
			if(_LastModified != value) {
			_LastModified = value;
				if(StartAutoUpdating)
					IsLastModifiedModified = true;
			}
		}
	}
    [DataMember]
    public bool IsLastModifiedModified {
		get { return _isLastModifiedModified; }
		set { _isLastModifiedModified = value; }
    }

	private bool _isLastModifiedModified = false;
	///  Completely changeable property
	private byte[] _Photo = null;
	///
	[Editable(true)]
	[DataMember(IsRequired=false)]
	public byte[] Photo {
		get { return _Photo; }
		set {
			// Compares array references, so assigning a different array with the same bytes still
			// raises the flag; UpdateChanges compares the bytes itself before it assigns.
			if(_Photo != value) {
			_Photo = value;
				if(StartAutoUpdating)
					IsPhotoModified = true;
			}
		}
	}
    [DataMember]
    public bool IsPhotoModified {
		get { return _isPhotoModified; }
		set { _isPhotoModified = value; }
    }

	private bool _isPhotoModified = false;
    /// <summary>
    /// Like IsDescriptionLoaded, this is set only by NormalizeValues, when Photo is flagged.
    /// </summary>
    [DataMember]
    public bool IsPhotoLoaded {
		get { return _isPhotoLoaded; }
		set { _isPhotoLoaded = value; }
    }

	private bool _isPhotoLoaded = false;
	///  Completely changeable property
	private DateTime? _PhotoLastModified = null;
	///
	[DataMember(IsRequired=false)]
	[Editable(true)]
	public DateTime? PhotoLastModified {
		get {
			return _PhotoLastModified;
		}
		set {
			if(_PhotoLastModified != value) {
			_PhotoLastModified = value;
				if(StartAutoUpdating)
					IsPhotoLastModifiedModified = true;
			}
		}
	}
    [DataMember]
    public bool IsPhotoLastModifiedModified {
		get { return _isPhotoLastModifiedModified; }
		set { _isPhotoLastModifiedModified = value; }
    }

	private bool _isPhotoLastModifiedModified = false;
	///  Completely changeable property
	private string _PhotoMime = null;
	///
	[StringLength(50)]
	[DataMember(IsRequired=false)]
	[Editable(true)]
	public string PhotoMime {
		get { return _PhotoMime; }
		set {
			if(_PhotoMime != value) {
			_PhotoMime = value;
				if(StartAutoUpdating)
					IsPhotoMimeModified = true;
			}
		}
	}
    [DataMember]
    public bool IsPhotoMimeModified {
		get { return _isPhotoMimeModified; }
		set { _isPhotoMimeModified = value; }
    }

	private bool _isPhotoMimeModified = false;
	///  Completely changeable property
	private string _WebsiteUrl = null;
	///
	[StringLength(150)]
	[DataMember(IsRequired=false)]
	[Editable(true)]
	public string WebsiteUrl {
		get { return _WebsiteUrl; }
		set {
			if(_WebsiteUrl != value) {
			_WebsiteUrl = value;
				if(StartAutoUpdating)
					IsWebsiteUrlModified = true;
			}
		}
	}
    [DataMember]
    public bool IsWebsiteUrlModified {
		get { return _isWebsiteUrlModified; }
		set { _isWebsiteUrlModified = value; }
    }

	private bool _isWebsiteUrlModified = false;

	private string _ApplicationID = null;
	[Required]
	[DataMember(IsRequired=true)]
	[Editable(false)]
	[Key]
	public string ApplicationID {
		get { return _ApplicationID; }
		set { if(_ApplicationID != value) _ApplicationID = value; }
	}

	private string _UserID = null;
	[Key]
	[Editable(false)]
	[Required]
	[DataMember(IsRequired=true)]
	public string UserID {
		get { return _UserID; }
		set { if(_UserID != value) _UserID = value; }
	}



	private Application_ _Application_Ref = null;
	/// <summary>
	/// DelLoad runs only from LoadApplication_Ref, while AutoLoad runs from the getter whenever the
	/// cached value is null; a loader that returns null leaves the cache null, so the next read
	/// calls it again.
	/// </summary>
	public Func<Application_> DelLoadApplication_Ref = null;
	public Func<Application_> AutoLoadApplication_Ref = null;

	[DataMember]
	public Application_ Application_Ref {
		get {
			if (_Application_Ref == null && AutoLoadApplication_Ref != null) 
				_Application_Ref = AutoLoadApplication_Ref();

			return _Application_Ref;
		}
		set {
			_Application_Ref = value;
		}
	}

	public void LoadApplication_Ref() {
		// Returns at once when a value is already present, so it never replaces a cached or
		// assigned record.
		if (_Application_Ref != null) return;
		if (DelLoadApplication_Ref != null) 
			_Application_Ref = DelLoadApplication_Ref();
	}

	private User _UserRef = null;
	/// <summary>
	/// These are the same two loader roles as for Application_Ref, applied to the User record.
	/// </summary>
	public Func<User> DelLoadUserRef = null;
	public Func<User> AutoLoadUserRef = null;

	[DataMember]
	public User UserRef {
		get {
			if (_UserRef == null && AutoLoadUserRef != null) 
				_UserRef = AutoLoadUserRef();

			return _UserRef;
		}
		set {
			_UserRef = value;
		}
	}

	public void LoadUserRef() {
		if (_UserRef != null) return;
		if (DelLoadUserRef != null) 
			_UserRef = DelLoadUserRef();
	}

	#endregion // Public Properties

	#region Public Methods
	/// <summary>
	/// Compares IDs as string values; two records with null IDs count as identical.
	/// </summary>
	public bool IsEntityIdentical(UserDetail other) {
		if (other == null)
			return false;

		if (ID != other.ID)
			return false;

		return true;
	}

	public  bool IsEntityTheSame(UserDetail other) {
		if (other == null)
			return false;

		// Compares the natural key; null matches null in each part.
		return ApplicationID == other.ApplicationID && UserID == other.UserID;
	}

	/// <summary>
	/// When the target is persisted, copies only fields that are flagged in from and not yet
	/// flagged in to, so changes already on the target win. Otherwise, overwrites ID, CreateDate,
	/// IsPersisted, both keys, and every editable field and its flag. Example: to is persisted with
	/// Gender "M" flagged; from has Gender "F" and Description "x", both flagged. The result keeps
	/// Gender "M" and takes Description "x", now flagged. Both arguments must be non-null.
	/// IsEntityChanged, the loaded flags and the references are not copied in either branch.
	/// </summary>
	public static void MergeChanges(UserDetail from, UserDetail to)
	{
		if (to.IsPersisted) {
			///If FROM is modified then merge the changes to TO
			if(from.IsBirthDateModified && !to.IsBirthDateModified) { 
				to.BirthDate = from.BirthDate;
				to.IsBirthDateModified = true;
			}
			///If FROM is modified then merge the changes to TO
			if(from.IsDescriptionModified && !to.IsDescriptionModified) { 
				to.Description = from.Description;
				to.IsDescriptionModified = true;
			}
			///If FROM is modified then merge the changes to TO
			if(from.IsGenderModified && !to.IsGenderModified) { 
				to.Gender = from.Gender;
				to.IsGenderModified = true;
			}
			///If FROM is modified then merge the changes to TO
			if(from.IsLastModifiedModified && !to.IsLastModifiedModified) { 
				to.LastModified = from.LastModified;
				to.IsLastModifiedModified = true;
			}
			///If FROM is modified then merge the changes to TO
			if(from.IsPhotoModified && !to.IsPhotoModified) { 
				to.Photo = from.Photo;
				to.IsPhotoModified = true;
			}
			///If FROM is modified then merge the changes to TO
			if(from.IsPhotoLastModifiedModified && !to.IsPhotoLastModifiedModified) { 
				to.PhotoLastModified = from.PhotoLastModified;
				to.IsPhotoLastModifiedModified = true;
			}
			///If FROM is modified then merge the changes to TO
			if(from.IsPhotoMimeModified && !to.IsPhotoMimeModified) { 
				to.PhotoMime = from.PhotoMime;
				to.IsPhotoMimeModified = true;
			}
			///If FROM is modified then merge the changes to TO
			if(from.IsWebsiteUrlModified && !to.IsWebsiteUrlModified) { 
				to.WebsiteUrl = from.WebsiteUrl;
				to.IsWebsiteUrlModified = true;
			}
		}
		else {
		    // IsPersisted is copied too, so a later merge into this target may take the
		    // flagged-only branch.
		    to.IsPersisted = from.IsPersisted;
		    to.ID = from.ID;
		    to.CreateDate = from.CreateDate;
		    to.BirthDate = from.BirthDate;
		    to.IsBirthDateModified = from.IsBirthDateModified;
		    to.Description = from.Description;
		    to.IsDescriptionModified = from.IsDescriptionModified;
		    to.Gender = from.Gender;
		    to.IsGenderModified = from.IsGenderModified;
		    to.LastModified = from.LastModified;
		    to.IsLastModifiedModified = from.IsLastModifiedModified;
		    to.Photo = from.Photo;
		    to.IsPhotoModified = from.IsPhotoModified;
		    to.PhotoLastModified = from.PhotoLastModified;
		    to.IsPhotoLastModifiedModified = from.IsPhotoLastModifiedModified;
		    to.PhotoMime = from.PhotoMime;
		    to.IsPhotoMimeModified = from.IsPhotoMimeModified;
		    to.WebsiteUrl = from.WebsiteUrl;
		    to.IsWebsiteUrlModified = from.IsWebsiteUrlModified;
		    to.ApplicationID = from.ApplicationID;
		    to.UserID = from.UserID;
		}
	}

	/// <summary>
	/// Compares each editable field with newdata, assigns and flags each one that differs, and
	/// counts them. Fields that are equal keep their existing flags. The keys, ID and CreateDate
	/// are not compared. Example: if only WebsiteUrl differs, modifycount ends at 1 and
	/// IsEntityChanged becomes true.
	/// </summary>
	public void UpdateChanges(UserDetail newdata)
	{
		int modifycount = 0;
		///	  Update the [BirthDate] field value
	    if(BirthDate != newdata.BirthDate) {
			BirthDate = newdata.BirthDate;
			IsBirthDateModified = true;
			modifycount++;
	    }
		///	  Update the [Description] field value
	    if(Description != newdata.Description) {
			Description = newdata.Description;
			IsDescriptionModified = true;
			modifycount++;
	    }
		///	  Update the [Gender] field value
	    if(Gender != newdata.Gender) {
			Gender = newdata.Gender;
			IsGenderModified = true;
			modifycount++;
	    }
		///	  Update the [LastModified] field value
	    if(LastModified != newdata.LastModified) {
			LastModified = newdata.LastModified;
			IsLastModifiedModified = true;
			modifycount++;
	    }
		///	  Update the [Photo] field value
		bool isUneven = (Photo != null && newdata.Photo == null)
			|| (Photo == null && newdata.Photo != null)
			|| (Photo != null && newdata.Photo != null && Photo.Length != newdata.Photo.Length);
		// The loop runs only when both arrays are non-null and of equal length, because every
		// other case has already set isUneven.
		for(int i = 0; Photo != null && !isUneven && i < Photo.Length; i++) {
		    if(Photo[i] != newdata.Photo[i]) {
				isUneven = true;
				break;
		    }
		}
        
	    if(isUneven) {
			Photo = newdata.Photo;
			IsPhotoModified = true;
			modifycount++;
	    }
		///	  Update the [PhotoLastModified] field value
	    if(PhotoLastModified != newdata.PhotoLastModified) {
			PhotoLastModified = newdata.PhotoLastModified;
			IsPhotoLastModifiedModified = true;
			modifycount++;
	    }
		///	  Update the [PhotoMime] field value
	    if(PhotoMime != newdata.PhotoMime) {
			PhotoMime = newdata.PhotoMime;
			IsPhotoMimeModified = true;
			modifycount++;
	    }
		///	  Update the [WebsiteUrl] field value
	    if(WebsiteUrl != newdata.WebsiteUrl) {
			WebsiteUrl = newdata.WebsiteUrl;
			IsWebsiteUrlModified = true;
			modifycount++;
	    }
	    // Overwrites any earlier true, so a call that finds no differences marks the record
	    // unchanged.
	    IsEntityChanged = modifycount > 0;
	}

	/// <summary>
	/// Replaces null natural keys with empty strings, derives IsEntityChanged from the flags, and
	/// marks Description and Photo as loaded when they are flagged. Tracking is off while this runs
	/// and is left on afterwards, whatever its value was before.
	/// </summary>
	public void NormalizeValues()
	{
		StartAutoUpdating = false;

		if (this.ApplicationID == null)
			this.ApplicationID = "";

		if (this.UserID == null)
			this.UserID = "";

		// An existing true is kept even when no flag is set; a false becomes true if any field is
		// flagged.
		if(!IsEntityChanged)
			IsEntityChanged = IsBirthDateModified 
				|| IsDescriptionModified 
				|| IsGenderModified 
				|| IsLastModifiedModified 
				|| IsPhotoModified 
				|| IsPhotoLastModifiedModified 
				|| IsPhotoMimeModified 
				|| IsWebsiteUrlModified;
		// Only turns the loaded flags on; this method never clears them.
		if(IsDescriptionModified && !IsDescriptionLoaded)
			IsDescriptionLoaded = true;
		if(IsPhotoModified && !IsPhotoLoaded)
			IsPhotoLoaded = true;

		StartAutoUpdating = true;
	}

	/// <summary>
	/// The interface version never copies Description or Photo, because allData is false.
	/// </summary>
	IDbEntity IDbEntity.ShallowCopy(bool preserveState) {
		return ShallowCopy(false, preserveState);
	}

	/// <summary>
	/// Builds the copy with tracking off, so assignments raise no flags; each flag is either
	/// copied, when preserveState is true, or forced to false. Description and Photo are copied
	/// only when allData is true; otherwise they stay null and unflagged. Photo shares the same
	/// array rather than a clone. The loader delegates, cached references, loaded flags and
	/// UpdateIndex are not copied.
	/// </summary>
	public UserDetail ShallowCopy(bool allData = false, bool preserveState = false) {

		UserDetail newobj = new UserDetail();
		newobj.StartAutoUpdating = false;

		newobj.ID = this.ID; 
		newobj.CreateDate = this.CreateDate; 
		newobj.BirthDate = this.BirthDate; 
		if(preserveState)
			newobj.IsBirthDateModified = this.IsBirthDateModified; 
		else
			newobj.IsBirthDateModified = false; 
		newobj.Gender = this.Gender; 
		if(preserveState)
			newobj.IsGenderModified = this.IsGenderModified; 
		else
			newobj.IsGenderModified = false; 
		newobj.LastModified = this.LastModified; 
		if(preserveState)
			newobj.IsLastModifiedModified = this.IsLastModifiedModified; 
		else
			newobj.IsLastModifiedModified = false; 
		newobj.PhotoLastModified = this.PhotoLastModified; 
		if(preserveState)
			newobj.IsPhotoLastModifiedModified = this.IsPhotoLastModifiedModified; 
		else
			newobj.IsPhotoLastModifiedModified = false; 
		newobj.PhotoMime = this.PhotoMime; 
		if(preserveState)
			newobj.IsPhotoMimeModified = this.IsPhotoMimeModified; 
		else
			newobj.IsPhotoMimeModified = false; 
		newobj.WebsiteUrl = this.WebsiteUrl; 
		if(preserveState)
			newobj.IsWebsiteUrlModified = this.IsWebsiteUrlModified; 
		else
			newobj.IsWebsiteUrlModified = false; 
		newobj.ApplicationID = this.ApplicationID; 
		newobj.UserID = this.UserID; 
        if(allData) { 
			newobj.Description = this.Description; 
			if(preserveState)
				newobj.IsDescriptionModified = this.IsDescriptionModified; 
			else
				newobj.IsDescriptionModified = false; 
			newobj.Photo = this.Photo; 
			if(preserveState)
				newobj.IsPhotoModified = this.IsPhotoModified; 
			else
				newobj.IsPhotoModified = false; 
        } 
        // Recomputed from this record, which may call this record's DelLoadUserRef, instead of
        // reusing its cached value.
        newobj.DistinctString = GetDistinctString(true);
        // Copied whatever preserveState is.
        newobj.IsPersisted = this.IsPersisted;
		if(preserveState)
			newobj.IsEntityChanged = this.IsEntityChanged; 
		else
			newobj.IsEntityChanged = false;
		// Turned back on so later edits to the copy are flagged.
		newobj.StartAutoUpdating = true;
        return newobj;
	}

	/// <summary>
	/// Lists the fields, each followed by a modified or unchanged marker. Description and Photo are
	/// left out, and the two keys are tagged as natural ids. Null dates and null strings print as
	/// the word null.
	/// </summary>
	public override string ToString() {
	    StringBuilder sb = new StringBuilder();
	    sb.Append(
	        "\r\n----===== " + "[[UserDetail]]" + " =====----\r\n" +
	        "  ID = '" + ID + "'" +
            "\r\n  CreateDate = " + CreateDate + 
            "\r\n  BirthDate = " + (BirthDate.HasValue ? BirthDate.Value.ToString() : "null") + "");
        if(IsBirthDateModified)
			sb.Append(" (modified)");
		else
			sb.Append(" (unchanged)");
		sb.Append("\r\n  Gender = '" + (Gender != null ? Gender : "null") + "'");
        if(IsGenderModified)
			sb.Append(" (modified)");
		else
			sb.Append(" (unchanged)");
		sb.Append("\r\n  LastModified = " + (LastModified.HasValue ? LastModified.Value.ToString() : "null") + "");
        if(IsLastModifiedModified)
			sb.Append(" (modified)");
		else
			sb.Append(" (unchanged)");
		sb.Append("\r\n  PhotoLastModified = " + (PhotoLastModified.HasValue ? PhotoLastModified.Value.ToString() : "null") + "");
        if(IsPhotoLastModifiedModified)
			sb.Append(" (modified)");
		else
			sb.Append(" (unchanged)");
		sb.Append("\r\n  PhotoMime = '" + (PhotoMime != null ? PhotoMime : "null") + "'");
        if(IsPhotoMimeModified)
			sb.Append(" (modified)");
		else
			sb.Append(" (unchanged)");
		sb.Append("\r\n  WebsiteUrl = '" + (WebsiteUrl != null ? WebsiteUrl : "null") + "'");
        if(IsWebsiteUrlModified)
			sb.Append(" (modified)");
		else
			sb.Append(" (unchanged)");
		sb.Append("\r\n  ApplicationID = '" + ApplicationID + "'");
		sb.Append(" (natural id)");
		sb.Append("\r\n  UserID = '" + UserID + "'");
		sb.Append(" (natural id)");
		sb.Append("\r\n");
	    return sb.ToString();
	}
	#endregion // Public Methods
    }
}
