/*
 * Holds one user record that moves between layers as a data contract and tracks, field by field,
 * which editable values have changed. Each editable setter stores a new value only when it
 * differs, and raises that field's modified flag only while StartAutoUpdating is true; ID,
 * CreateOn and Username have no flag. MergeChanges, UpdateChanges and NormalizeValues read and
 * write these flags to combine or compare instances, and ShallowCopy builds a detached copy
 * without the related collections. Binary serialization round-trips through GetObjectData, which
 * stores a JSON snapshot under the key "data", and the matching constructor, which reads that key
 * back and merges it into the new instance.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel;
using GarreLix.RDB.Data.MembershipPlus;

#pragma warning disable 1591

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// This object represents the properties and methods of a User.
	/// </summary>
	[Serializable]
	[DataContract]
	public class User : global::GarreLix.RDB.Data.MembershipPlus.IDbEntity
	{

		#region IDbEntity Members
		/// <summary>
		/// Uses ID as the cache key, so the key is null until ID is assigned, and any two instances
		/// whose ID strings are equal produce the same key.
		/// </summary>
		public String CacheKey { get { return this.ID; } }
		/// <summary>
		/// Chooses the branch in MergeChanges. When the target is persisted, only its unflagged
		/// fields take flagged values from the source; otherwise every field is copied. ShallowCopy
		/// always carries this value across, whatever preserveState is.
		/// </summary>
		[DataMember]
		public bool IsPersisted { get { return _isPersisted ; } set { _isPersisted = value; } }
		/// <summary>
		/// Gates every flagging setter below: while false, assigning a different value stores it
		/// but leaves the field's modified flag alone. It starts false on a new User and is not a
		/// data member, so it is not carried through DataContract serialization and only code such
		/// as ShallowCopy, NormalizeValues or the serialization constructor turns it on here.
		/// </summary>
		public bool StartAutoUpdating { get { return _startAutoUpdating ; } set { _startAutoUpdating = value; } }
		
		/// <summary>
		/// Backed by a field that starts at -1. It is a data member, so it travels in JSON, but
		/// ShallowCopy does not copy it and a copy therefore holds -1.
		/// </summary>
		[DataMember]
		public int UpdateIndex { get { return _updateIndex ; } set { _updateIndex = value; } }
		
		/// <summary>
		/// Lists the identifying Username first and then one line per field whose modified flag is
		/// set, each as "Modified [Name] = value". Example: Username "u1" with only FirstName
		/// flagged as "X" gives "Username = u1" and "Modified [FirstName] = X", joined by CRLF.
		/// </summary>
		public string SignatureString
		{
			get
			{
				// Built by plain string concatenation. An entity with no flags set yields only the
				// Username line, and a null Username contributes an empty string rather than
				// throwing.
				string results = "";
				results += "Username = " + this.Username + "\r\n";
				// Values are concatenated as they are, so a flagged field holding null prints
				// nothing after the equals sign.
				if(this.IsPasswordModified) results += "Modified [Password] = " + this.Password + "\r\n";
				if(this.IsPasswordFormatModified) results += "Modified [PasswordFormat] = " + this.PasswordFormat + "\r\n";
				if(this.IsPasswordQuestionModified) results += "Modified [PasswordQuestion] = " + this.PasswordQuestion + "\r\n";
				if(this.IsPasswordAnswerModified) results += "Modified [PasswordAnswer] = " + this.PasswordAnswer + "\r\n";
				if(this.IsPasswordSaltModified) results += "Modified [PasswordSalt] = " + this.PasswordSalt + "\r\n";
				if(this.IsFirstNameModified) results += "Modified [FirstName] = " + this.FirstName + "\r\n";
				if(this.IsLastNameModified) results += "Modified [LastName] = " + this.LastName + "\r\n";
				if(this.IsIsAnonymousModified) results += "Modified [IsAnonymous] = " + this.IsAnonymous + "\r\n";
				if(this.IsIsApprovedModified) results += "Modified [IsApproved] = " + this.IsApproved + "\r\n";
				if(this.IsStatusModified) results += "Modified [Status] = " + this.Status + "\r\n";
				if(this.IsTimeZoneModified) results += "Modified [TimeZone] = " + this.TimeZone + "\r\n";
				if(this.IsFailedPasswordAnswerAttemptCountModified) results += "Modified [FailedPasswordAnswerAttemptCount] = " + this.FailedPasswordAnswerAttemptCount + "\r\n";
				if(this.IsFailedPasswordAnswerAttemptWindowStartModified) results += "Modified [FailedPasswordAnswerAttemptWindowStart] = " + this.FailedPasswordAnswerAttemptWindowStart + "\r\n";
				if(this.IsFailedPasswordAttemptCountModified) results += "Modified [FailedPasswordAttemptCount] = " + this.FailedPasswordAttemptCount + "\r\n";
				if(this.IsFailedPasswordAttemptWindowStartModified) results += "Modified [FailedPasswordAttemptWindowStart] = " + this.FailedPasswordAttemptWindowStart + "\r\n";
				if(this.IsLastLoginDateModified) results += "Modified [LastLoginDate] = " + this.LastLoginDate + "\r\n";
				if(this.IsLastPasswordChangedDateModified) results += "Modified [LastPasswordChangedDate] = " + this.LastPasswordChangedDate + "\r\n";
				// Trim drops the CRLF left after the last line; with a null Username and no flags
				// the result is "Username =".
				return results.Trim();
			}
		}
		
		/// <summary>
		/// Computed on the first read and then kept in _distinctString. A later change to Username
		/// does not refresh it unless DistinctString itself is assigned, which ShallowCopy does for
		/// its copy.
		/// </summary>
		[DataMember]
		public string DistinctString
		{
			get { if (_distinctString == null) _distinctString = GetDistinctString(true); return _distinctString; }
			set { _distinctString = value; }
		}
		/// <summary>
		/// Returns Username with surrounding whitespace trimmed; the format string only wraps that
		/// value. A null Username makes Trim throw NullReferenceException, which NormalizeValues
		/// prevents by replacing null with an empty string first.
		/// </summary>
		private string GetDistinctString(bool ShowPathInfo)
		{
			return string.Format("{0}", Username.Trim());
		}
		/// <summary>
		/// Raised or cleared by UpdateChanges, raised by NormalizeValues from the per-field flags,
		/// and reset to false by ShallowCopy unless preserveState is set.
		/// </summary>
		[DataMember]
		public bool IsEntityChanged { get { return _isEntityChanged ; } set { _isEntityChanged = value; } }
		[DataMember]
		public bool IsDeleted { get { return _isDeleted ; } set { _isDeleted = value; } }
		#region private fields
			/// <summary>
			/// Public field rather than a property, and without DataMember, so DataContract
			/// serialization does not carry it.
			/// </summary>
			public bool IsOperationHandled = false;
			private bool _isPersisted = false;
			private bool _startAutoUpdating = false;
			private int _updateIndex = -1;
			private string _distinctString = null;
			/// <summary>
			/// Starts true, so a freshly constructed User counts as changed until UpdateChanges
			/// finds no difference or ShallowCopy without preserveState clears it.
			/// </summary>
			private bool _isEntityChanged = true;
			private bool _isDeleted = false;
		#endregion
		#endregion

		#region Public Properties

			#region ID Property

			/// <summary>
			/// Key value with no modified flag. Neither UpdateChanges nor the persisted branch of
			/// MergeChanges touches it; it is copied only by the non-persisted merge and
			/// ShallowCopy.
			/// </summary>
			private string _ID = null;
		
			[DataMember(IsRequired = true)]
			[Editable(false)]
			[Key]
			public string ID
			{
				get { return _ID; }
				set
				{
					// The guard skips the store when the value is equal. String != compares
					// contents, so assigning an equal string held in a different object leaves the
					// field unchanged.
					if (_ID != value)
					{
						this._ID = value;
					}
				}
			}

			#endregion

			#region Password Property

			/// <summary>
			/// Backing fields for Password. The flag field starts false, so a new instance reports
			/// the field unchanged whatever value is later put in it while tracking is off.
			/// </summary>
			private string _Password = null;
			private bool _isPasswordModified = false;
		
			/// <summary>
			/// The length and Required annotations are metadata for validators; the setter enforces
			/// neither, so null or a longer string is stored as given. NormalizeValues replaces
			/// null here with an empty string.
			/// </summary>
			[DataMember(IsRequired = true)]
			[Editable(true)]
			[StringLength(128)]
			[Required]
			public string Password
			{
				get { return _Password; }
				set
				{
					// The flag is raised only when the value really changes and tracking is on.
					// Example with tracking on: Password null set to "p" raises
					// IsPasswordModified; setting "p" again does nothing, and going back to null
					// raises it again (it is already true).
					if (_Password != value)
					{
						this._Password = value;
						if (StartAutoUpdating) IsPasswordModified = true;
					}
				}
			}
			
			/// <summary>
			/// Writable from outside so MergeChanges, UpdateChanges and ShallowCopy can set or
			/// clear it directly without going through the Password setter; ToString prints it as
			/// (modified) or (unchanged).
			/// </summary>
			[DataMember]
			public bool IsPasswordModified { get { return _isPasswordModified ; } set { _isPasswordModified = value; } }

			#endregion

			#region PasswordFormat Property

			private string _PasswordFormat = null;
			private bool _isPasswordFormatModified = false;
		
			/// <summary>
			/// Required string field: NormalizeValues turns null into an empty string, and ToString
			/// prints it without a null placeholder, so null shows as empty quotes.
			/// </summary>
			[DataMember(IsRequired = true)]
			[Editable(true)]
			[StringLength(50)]
			[Required]
			public string PasswordFormat
			{
				get { return _PasswordFormat; }
				set
				{
					// Same change-then-flag rule as Password; a flag raised here stays set until
					// something outside the setter clears it, because the setter only ever sets it
					// to true.
					if (_PasswordFormat != value)
					{
						this._PasswordFormat = value;
						if (StartAutoUpdating) IsPasswordFormatModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsPasswordFormatModified { get { return _isPasswordFormatModified ; } set { _isPasswordFormatModified = value; } }

			#endregion

			#region PasswordQuestion Property

			private string _PasswordQuestion = null;
			private bool _isPasswordQuestionModified = false;
		
			/// <summary>
			/// Optional field: NormalizeValues leaves null in place, and ToString prints the word
			/// null for it.
			/// </summary>
			[DataMember(IsRequired = false)]
			[Editable(true)]
			[StringLength(128)]
			public string PasswordQuestion
			{
				get { return _PasswordQuestion; }
				set
				{
					if (_PasswordQuestion != value)
					{
						this._PasswordQuestion = value;
						if (StartAutoUpdating) IsPasswordQuestionModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsPasswordQuestionModified { get { return _isPasswordQuestionModified ; } set { _isPasswordQuestionModified = value; } }

			#endregion

			#region PasswordAnswer Property

			/// <summary>
			/// Optional like PasswordQuestion; its flag is independent, so changing the question
			/// does not mark the answer as modified.
			/// </summary>
			private string _PasswordAnswer = null;
			private bool _isPasswordAnswerModified = false;
		
			[DataMember(IsRequired = false)]
			[Editable(true)]
			[StringLength(128)]
			public string PasswordAnswer
			{
				get { return _PasswordAnswer; }
				set
				{
					if (_PasswordAnswer != value)
					{
						this._PasswordAnswer = value;
						if (StartAutoUpdating) IsPasswordAnswerModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsPasswordAnswerModified { get { return _isPasswordAnswerModified ; } set { _isPasswordAnswerModified = value; } }

			#endregion

			#region PasswordSalt Property

			private string _PasswordSalt = null;
			private bool _isPasswordSaltModified = false;
		
			/// <summary>
			/// Required string field that NormalizeValues fills with an empty string when null.
			/// </summary>
			[DataMember(IsRequired = true)]
			[Editable(true)]
			[StringLength(128)]
			[Required]
			public string PasswordSalt
			{
				get { return _PasswordSalt; }
				set
				{
					if (_PasswordSalt != value)
					{
						this._PasswordSalt = value;
						if (StartAutoUpdating) IsPasswordSaltModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsPasswordSaltModified { get { return _isPasswordSaltModified ; } set { _isPasswordSaltModified = value; } }

			#endregion

			#region FirstName Property

			private string _FirstName = null;
			private bool _isFirstNameModified = false;
		
			/// <summary>
			/// Optional name field, up to 100 characters by annotation, with the same tracked
			/// setter as the other editable strings.
			/// </summary>
			[DataMember(IsRequired = false)]
			[Editable(true)]
			[StringLength(100)]
			public string FirstName
			{
				get { return _FirstName; }
				set
				{
					if (_FirstName != value)
					{
						this._FirstName = value;
						if (StartAutoUpdating) IsFirstNameModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsFirstNameModified { get { return _isFirstNameModified ; } set { _isFirstNameModified = value; } }

			#endregion

			#region LastName Property

			/// <summary>
			/// Paired with FirstName by pattern only; each keeps its own flag and SignatureString
			/// lists them separately.
			/// </summary>
			private string _LastName = null;
			private bool _isLastNameModified = false;
		
			[DataMember(IsRequired = false)]
			[Editable(true)]
			[StringLength(100)]
			public string LastName
			{
				get { return _LastName; }
				set
				{
					if (_LastName != value)
					{
						this._LastName = value;
						if (StartAutoUpdating) IsLastNameModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsLastNameModified { get { return _isLastNameModified ; } set { _isLastNameModified = value; } }

			#endregion

			#region CreateOn Property

			/// <summary>
			/// Starts at default(DateTime), which is DateTime.MinValue. It has no modified flag,
			/// UpdateChanges never compares it, and the persisted branch of MergeChanges never
			/// copies it.
			/// </summary>
			private DateTime _CreateOn = default(DateTime);
		
			[DataMember(IsRequired = true)]
			[Editable(false)]
			[Required]
			public DateTime CreateOn
			{
				get { return _CreateOn; }
				set
				{
					if (_CreateOn != value)
					{
						this._CreateOn = value;
					}
				}
			}

			#endregion

			#region Username Property

			/// <summary>
			/// Natural key: it drives DistinctString, IsEntityTheSame and the first line of
			/// SignatureString. It has no modified flag, so changes to it are not tracked.
			/// </summary>
			private string _Username = null;
		
			[DataMember(IsRequired = true)]
			[Editable(false)]
			[Key]
			[StringLength(128)]
			[Required]
			public string Username
			{
				get { return _Username; }
				set
				{
					if (_Username != value)
					{
						this._Username = value;
					}
				}
			}

			#endregion

			#region IsAnonymous Property

			/// <summary>
			/// Starts false, so assigning false to a new instance fails the inequality guard and
			/// raises no flag even with tracking on; only a move to true counts as a change.
			/// </summary>
			private bool _IsAnonymous = default(bool);
			private bool _isIsAnonymousModified = false;
		
			[DataMember(IsRequired = true)]
			[Editable(true)]
			[Required]
			public bool IsAnonymous
			{
				get { return _IsAnonymous; }
				set
				{
					if (_IsAnonymous != value)
					{
						this._IsAnonymous = value;
						if (StartAutoUpdating) IsIsAnonymousModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsIsAnonymousModified { get { return _isIsAnonymousModified ; } set { _isIsAnonymousModified = value; } }

			#endregion

			#region IsApproved Property

			/// <summary>
			/// Same bool rule as IsAnonymous: only a real flip between true and false is stored
			/// and, while tracking is on, flagged.
			/// </summary>
			private bool _IsApproved = default(bool);
			private bool _isIsApprovedModified = false;
		
			[DataMember(IsRequired = true)]
			[Editable(true)]
			[Required]
			public bool IsApproved
			{
				get { return _IsApproved; }
				set
				{
					if (_IsApproved != value)
					{
						this._IsApproved = value;
						if (StartAutoUpdating) IsIsApprovedModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsIsApprovedModified { get { return _isIsApprovedModified ; } set { _isIsApprovedModified = value; } }

			#endregion

			#region Status Property

			private string _Status = null;
			private bool _isStatusModified = false;
		
			/// <summary>
			/// Required string, 70 characters by annotation; NormalizeValues fills null with an
			/// empty string.
			/// </summary>
			[DataMember(IsRequired = true)]
			[Editable(true)]
			[StringLength(70)]
			[Required]
			public string Status
			{
				get { return _Status; }
				set
				{
					if (_Status != value)
					{
						this._Status = value;
						if (StartAutoUpdating) IsStatusModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsStatusModified { get { return _isStatusModified ; } set { _isStatusModified = value; } }

			#endregion

			#region TimeZone Property

			/// <summary>
			/// Nullable compare is lifted: null and 0 differ, so setting 0 on a null TimeZone
			/// counts as a change, while two nulls or two equal numbers do not.
			/// </summary>
			private int? _TimeZone = default(int?);
			private bool _isTimeZoneModified = false;
		
			[DataMember(IsRequired = false)]
			[Editable(true)]
			public int? TimeZone
			{
				get { return _TimeZone; }
				set
				{
					if (_TimeZone != value)
					{
						this._TimeZone = value;
						if (StartAutoUpdating) IsTimeZoneModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsTimeZoneModified { get { return _isTimeZoneModified ; } set { _isTimeZoneModified = value; } }

			#endregion

			#region FailedPasswordAnswerAttemptCount Property

			/// <summary>
			/// Same nullable rule as TimeZone. Example with tracking on: null set to 0 raises the
			/// flag; 0 set to 0 does not.
			/// </summary>
			private int? _FailedPasswordAnswerAttemptCount = default(int?);
			private bool _isFailedPasswordAnswerAttemptCountModified = false;
		
			[DataMember(IsRequired = false)]
			[Editable(true)]
			public int? FailedPasswordAnswerAttemptCount
			{
				get { return _FailedPasswordAnswerAttemptCount; }
				set
				{
					if (_FailedPasswordAnswerAttemptCount != value)
					{
						this._FailedPasswordAnswerAttemptCount = value;
						if (StartAutoUpdating) IsFailedPasswordAnswerAttemptCountModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsFailedPasswordAnswerAttemptCountModified { get { return _isFailedPasswordAnswerAttemptCountModified ; } set { _isFailedPasswordAnswerAttemptCountModified = value; } }

			#endregion

			#region FailedPasswordAnswerAttemptWindowStart Property

			/// <summary>
			/// DateTime? equality is true for two nulls and for two values with equal ticks; Kind
			/// is not part of the comparison, so the same ticks with a different Kind is not a
			/// change.
			/// </summary>
			private DateTime? _FailedPasswordAnswerAttemptWindowStart = default(DateTime?);
			private bool _isFailedPasswordAnswerAttemptWindowStartModified = false;
		
			[DataMember(IsRequired = false)]
			[Editable(true)]
			public DateTime? FailedPasswordAnswerAttemptWindowStart
			{
				get { return _FailedPasswordAnswerAttemptWindowStart; }
				set
				{
					if (_FailedPasswordAnswerAttemptWindowStart != value)
					{
						this._FailedPasswordAnswerAttemptWindowStart = value;
						if (StartAutoUpdating) IsFailedPasswordAnswerAttemptWindowStartModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsFailedPasswordAnswerAttemptWindowStartModified { get { return _isFailedPasswordAnswerAttemptWindowStartModified ; } set { _isFailedPasswordAnswerAttemptWindowStartModified = value; } }

			#endregion

			#region FailedPasswordAttemptCount Property

			/// <summary>
			/// Counter held as int?; null and 0 are distinct values here and in UpdateChanges.
			/// </summary>
			private int? _FailedPasswordAttemptCount = default(int?);
			private bool _isFailedPasswordAttemptCountModified = false;
		
			[DataMember(IsRequired = false)]
			[Editable(true)]
			public int? FailedPasswordAttemptCount
			{
				get { return _FailedPasswordAttemptCount; }
				set
				{
					if (_FailedPasswordAttemptCount != value)
					{
						this._FailedPasswordAttemptCount = value;
						if (StartAutoUpdating) IsFailedPasswordAttemptCountModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsFailedPasswordAttemptCountModified { get { return _isFailedPasswordAttemptCountModified ; } set { _isFailedPasswordAttemptCountModified = value; } }

			#endregion

			#region FailedPasswordAttemptWindowStart Property

			/// <summary>
			/// Nullable window start with the same lifted comparison as the other DateTime? fields.
			/// </summary>
			private DateTime? _FailedPasswordAttemptWindowStart = default(DateTime?);
			private bool _isFailedPasswordAttemptWindowStartModified = false;
		
			[DataMember(IsRequired = false)]
			[Editable(true)]
			public DateTime? FailedPasswordAttemptWindowStart
			{
				get { return _FailedPasswordAttemptWindowStart; }
				set
				{
					if (_FailedPasswordAttemptWindowStart != value)
					{
						this._FailedPasswordAttemptWindowStart = value;
						if (StartAutoUpdating) IsFailedPasswordAttemptWindowStartModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsFailedPasswordAttemptWindowStartModified { get { return _isFailedPasswordAttemptWindowStartModified ; } set { _isFailedPasswordAttemptWindowStartModified = value; } }

			#endregion

			#region LastLoginDate Property

			/// <summary>
			/// Tracked like the other nullable dates; UpdateChanges copies a new value here only
			/// when the two differ.
			/// </summary>
			private DateTime? _LastLoginDate = default(DateTime?);
			private bool _isLastLoginDateModified = false;
		
			[DataMember(IsRequired = false)]
			[Editable(true)]
			public DateTime? LastLoginDate
			{
				get { return _LastLoginDate; }
				set
				{
					if (_LastLoginDate != value)
					{
						this._LastLoginDate = value;
						if (StartAutoUpdating) IsLastLoginDateModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsLastLoginDateModified { get { return _isLastLoginDateModified ; } set { _isLastLoginDateModified = value; } }

			#endregion

			#region LastPasswordChangedDate Property

			/// <summary>
			/// The last tracked field; it is also the last one checked in SignatureString,
			/// MergeChanges, UpdateChanges, NormalizeValues and ShallowCopy.
			/// </summary>
			private DateTime? _LastPasswordChangedDate = default(DateTime?);
			private bool _isLastPasswordChangedDateModified = false;
		
			[DataMember(IsRequired = false)]
			[Editable(true)]
			public DateTime? LastPasswordChangedDate
			{
				get { return _LastPasswordChangedDate; }
				set
				{
					if (_LastPasswordChangedDate != value)
					{
						this._LastPasswordChangedDate = value;
						if (StartAutoUpdating) IsLastPasswordChangedDateModified = true;
					}
				}
			}
			
			[DataMember]
			public bool IsLastPasswordChangedDateModified { get { return _isLastPasswordChangedDateModified ; } set { _isLastPasswordChangedDateModified = value; } }

			#endregion

			#region Announcements Collection Property

			/// <summary>
			/// Related collection created on demand. Reading never returns null: a missing set is
			/// replaced by a new empty AnnouncementSet, and assigning null just makes the next read
			/// create a fresh one. ShallowCopy does not copy it.
			/// </summary>
			private AnnouncementSet _Announcements = null;
			[DataMember]
			public AnnouncementSet Announcements
			{
				// Because the getter allocates, a serializer or caller that merely reads this
				// property leaves a non-null empty set behind.
				get
				{
					if (_Announcements == null)
						_Announcements = new AnnouncementSet();

					return this._Announcements;
				}
				set
				{
					this._Announcements = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<Announcement> AnnouncementEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public Announcement [] ChangedAnnouncements { get; set; }
			
			#endregion
			
			#region Communications Collection Property

			/// <summary>
			/// Lazily created like Announcements; the Enum companion property below has no
			/// DataMember, so DataContract serializers skip it, while the Changed array is
			/// serialized.
			/// </summary>
			private CommunicationSet _Communications = null;
			[DataMember]
			public CommunicationSet Communications
			{
				get
				{
					if (_Communications == null)
						_Communications = new CommunicationSet();

					return this._Communications;
				}
				set
				{
					this._Communications = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<Communication> CommunicationEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public Communication [] ChangedCommunications { get; set; }
			
			#endregion
			
			#region EventCalendar_UserIDs Collection Property

			/// <summary>
			/// One of two EventCalendarSet collections. Each has its own field and its own lazy
			/// allocation, so the two never share an instance unless a caller assigns the same set
			/// to both.
			/// </summary>
			private EventCalendarSet _EventCalendar_UserIDs = null;
			[DataMember]
			public EventCalendarSet EventCalendar_UserIDs
			{
				get
				{
					if (_EventCalendar_UserIDs == null)
						_EventCalendar_UserIDs = new EventCalendarSet();

					return this._EventCalendar_UserIDs;
				}
				set
				{
					this._EventCalendar_UserIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<EventCalendar> EventCalendar_UserIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public EventCalendar [] ChangedEventCalendar_UserIDs { get; set; }
			
			#endregion
			
			#region EventCalendar_CreatedUserIDs Collection Property

			/// <summary>
			/// Second EventCalendarSet, allocated separately from EventCalendar_UserIDs on its
			/// first read.
			/// </summary>
			private EventCalendarSet _EventCalendar_CreatedUserIDs = null;
			[DataMember]
			public EventCalendarSet EventCalendar_CreatedUserIDs
			{
				get
				{
					if (_EventCalendar_CreatedUserIDs == null)
						_EventCalendar_CreatedUserIDs = new EventCalendarSet();

					return this._EventCalendar_CreatedUserIDs;
				}
				set
				{
					this._EventCalendar_CreatedUserIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<EventCalendar> EventCalendar_CreatedUserIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public EventCalendar [] ChangedEventCalendar_CreatedUserIDs { get; set; }
			
			#endregion
			
			#region MemberNotifications Collection Property

			/// <summary>
			/// Lazily created; assigning a set replaces the reference held here rather than copying
			/// its contents.
			/// </summary>
			private MemberNotificationSet _MemberNotifications = null;
			[DataMember]
			public MemberNotificationSet MemberNotifications
			{
				get
				{
					if (_MemberNotifications == null)
						_MemberNotifications = new MemberNotificationSet();

					return this._MemberNotifications;
				}
				set
				{
					this._MemberNotifications = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<MemberNotification> MemberNotificationEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public MemberNotification [] ChangedMemberNotifications { get; set; }
			
			#endregion
			
			#region NotificationTaskSchedules Collection Property

			/// <summary>
			/// Same lazy pattern; ShallowCopy leaves this empty on the copy, so related schedules
			/// must be attached again if needed.
			/// </summary>
			private NotificationTaskScheduleSet _NotificationTaskSchedules = null;
			[DataMember]
			public NotificationTaskScheduleSet NotificationTaskSchedules
			{
				get
				{
					if (_NotificationTaskSchedules == null)
						_NotificationTaskSchedules = new NotificationTaskScheduleSet();

					return this._NotificationTaskSchedules;
				}
				set
				{
					this._NotificationTaskSchedules = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<NotificationTaskSchedule> NotificationTaskScheduleEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public NotificationTaskSchedule [] ChangedNotificationTaskSchedules { get; set; }
			
			#endregion
			
			#region ShortMessageAudiences Collection Property

			/// <summary>
			/// Lazily created audience set with the same null-on-assign, empty-on-read behaviour as
			/// the other collections.
			/// </summary>
			private ShortMessageAudienceSet _ShortMessageAudiences = null;
			[DataMember]
			public ShortMessageAudienceSet ShortMessageAudiences
			{
				get
				{
					if (_ShortMessageAudiences == null)
						_ShortMessageAudiences = new ShortMessageAudienceSet();

					return this._ShortMessageAudiences;
				}
				set
				{
					this._ShortMessageAudiences = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<ShortMessageAudience> ShortMessageAudienceEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public ShortMessageAudience [] ChangedShortMessageAudiences { get; set; }
			
			#endregion
			
			#region ShortMessage_FromIDs Collection Property

			/// <summary>
			/// One of two ShortMessageSet collections; this one and ShortMessage_ToIDs are held in
			/// separate fields and allocated separately.
			/// </summary>
			private ShortMessageSet _ShortMessage_FromIDs = null;
			[DataMember]
			public ShortMessageSet ShortMessage_FromIDs
			{
				get
				{
					if (_ShortMessage_FromIDs == null)
						_ShortMessage_FromIDs = new ShortMessageSet();

					return this._ShortMessage_FromIDs;
				}
				set
				{
					this._ShortMessage_FromIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<ShortMessage> ShortMessage_FromIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public ShortMessage [] ChangedShortMessage_FromIDs { get; set; }
			
			#endregion
			
			#region ShortMessage_ToIDs Collection Property

			/// <summary>
			/// Second ShortMessageSet, independent of ShortMessage_FromIDs.
			/// </summary>
			private ShortMessageSet _ShortMessage_ToIDs = null;
			[DataMember]
			public ShortMessageSet ShortMessage_ToIDs
			{
				get
				{
					if (_ShortMessage_ToIDs == null)
						_ShortMessage_ToIDs = new ShortMessageSet();

					return this._ShortMessage_ToIDs;
				}
				set
				{
					this._ShortMessage_ToIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<ShortMessage> ShortMessage_ToIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public ShortMessage [] ChangedShortMessage_ToIDs { get; set; }
			
			#endregion
			
			#region UserAppMembers Collection Property

			/// <summary>
			/// Lazily created membership set following the shared collection pattern.
			/// </summary>
			private UserAppMemberSet _UserAppMembers = null;
			[DataMember]
			public UserAppMemberSet UserAppMembers
			{
				get
				{
					if (_UserAppMembers == null)
						_UserAppMembers = new UserAppMemberSet();

					return this._UserAppMembers;
				}
				set
				{
					this._UserAppMembers = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UserAppMember> UserAppMemberEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UserAppMember [] ChangedUserAppMembers { get; set; }
			
			#endregion
			
			#region UserAssociation_FromUserIDs Collection Property

			/// <summary>
			/// One of the paired UserAssociationSet collections; each side keeps its own instance.
			/// </summary>
			private UserAssociationSet _UserAssociation_FromUserIDs = null;
			[DataMember]
			public UserAssociationSet UserAssociation_FromUserIDs
			{
				get
				{
					if (_UserAssociation_FromUserIDs == null)
						_UserAssociation_FromUserIDs = new UserAssociationSet();

					return this._UserAssociation_FromUserIDs;
				}
				set
				{
					this._UserAssociation_FromUserIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UserAssociation> UserAssociation_FromUserIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UserAssociation [] ChangedUserAssociation_FromUserIDs { get; set; }
			
			#endregion
			
			#region UserAssociation_ToUserIDs Collection Property

			/// <summary>
			/// Other side of the UserAssociationSet pair, allocated on first read.
			/// </summary>
			private UserAssociationSet _UserAssociation_ToUserIDs = null;
			[DataMember]
			public UserAssociationSet UserAssociation_ToUserIDs
			{
				get
				{
					if (_UserAssociation_ToUserIDs == null)
						_UserAssociation_ToUserIDs = new UserAssociationSet();

					return this._UserAssociation_ToUserIDs;
				}
				set
				{
					this._UserAssociation_ToUserIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UserAssociation> UserAssociation_ToUserIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UserAssociation [] ChangedUserAssociation_ToUserIDs { get; set; }
			
			#endregion
			
			#region UserAssocInvitation_FromUserIDs Collection Property

			/// <summary>
			/// One of the paired UserAssocInvitationSet collections, allocated on first read.
			/// </summary>
			private UserAssocInvitationSet _UserAssocInvitation_FromUserIDs = null;
			[DataMember]
			public UserAssocInvitationSet UserAssocInvitation_FromUserIDs
			{
				get
				{
					if (_UserAssocInvitation_FromUserIDs == null)
						_UserAssocInvitation_FromUserIDs = new UserAssocInvitationSet();

					return this._UserAssocInvitation_FromUserIDs;
				}
				set
				{
					this._UserAssocInvitation_FromUserIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UserAssocInvitation> UserAssocInvitation_FromUserIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UserAssocInvitation [] ChangedUserAssocInvitation_FromUserIDs { get; set; }
			
			#endregion
			
			#region UserAssocInvitation_ToUserIDs Collection Property

			/// <summary>
			/// Other side of the invitation pair, independent of UserAssocInvitation_FromUserIDs.
			/// </summary>
			private UserAssocInvitationSet _UserAssocInvitation_ToUserIDs = null;
			[DataMember]
			public UserAssocInvitationSet UserAssocInvitation_ToUserIDs
			{
				get
				{
					if (_UserAssocInvitation_ToUserIDs == null)
						_UserAssocInvitation_ToUserIDs = new UserAssocInvitationSet();

					return this._UserAssocInvitation_ToUserIDs;
				}
				set
				{
					this._UserAssocInvitation_ToUserIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UserAssocInvitation> UserAssocInvitation_ToUserIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UserAssocInvitation [] ChangedUserAssocInvitation_ToUserIDs { get; set; }
			
			#endregion
			
			#region UserDetails Collection Property

			/// <summary>
			/// Lazily created detail set with the shared collection pattern.
			/// </summary>
			private UserDetailSet _UserDetails = null;
			[DataMember]
			public UserDetailSet UserDetails
			{
				get
				{
					if (_UserDetails == null)
						_UserDetails = new UserDetailSet();

					return this._UserDetails;
				}
				set
				{
					this._UserDetails = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UserDetail> UserDetailEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UserDetail [] ChangedUserDetails { get; set; }
			
			#endregion
			
			#region UserGroupMembers Collection Property

			/// <summary>
			/// Lazily created group membership set.
			/// </summary>
			private UserGroupMemberSet _UserGroupMembers = null;
			[DataMember]
			public UserGroupMemberSet UserGroupMembers
			{
				get
				{
					if (_UserGroupMembers == null)
						_UserGroupMembers = new UserGroupMemberSet();

					return this._UserGroupMembers;
				}
				set
				{
					this._UserGroupMembers = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UserGroupMember> UserGroupMemberEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UserGroupMember [] ChangedUserGroupMembers { get; set; }
			
			#endregion
			
			#region UserProfiles Collection Property

			/// <summary>
			/// Lazily created profile set; ShallowCopy does not copy it.
			/// </summary>
			private UserProfileSet _UserProfiles = null;
			[DataMember]
			public UserProfileSet UserProfiles
			{
				get
				{
					if (_UserProfiles == null)
						_UserProfiles = new UserProfileSet();

					return this._UserProfiles;
				}
				set
				{
					this._UserProfiles = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UserProfile> UserProfileEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UserProfile [] ChangedUserProfiles { get; set; }
			
			#endregion
			
			#region UsersInRole_UserIDs Collection Property

			/// <summary>
			/// One of two UsersInRoleSet collections, kept separate from UsersInRole_AdminIDs.
			/// </summary>
			private UsersInRoleSet _UsersInRole_UserIDs = null;
			[DataMember]
			public UsersInRoleSet UsersInRole_UserIDs
			{
				get
				{
					if (_UsersInRole_UserIDs == null)
						_UsersInRole_UserIDs = new UsersInRoleSet();

					return this._UsersInRole_UserIDs;
				}
				set
				{
					this._UsersInRole_UserIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UsersInRole> UsersInRole_UserIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UsersInRole [] ChangedUsersInRole_UserIDs { get; set; }
			
			#endregion
			
			#region UsersInRole_AdminIDs Collection Property

			/// <summary>
			/// Second UsersInRoleSet, allocated independently on first read.
			/// </summary>
			private UsersInRoleSet _UsersInRole_AdminIDs = null;
			[DataMember]
			public UsersInRoleSet UsersInRole_AdminIDs
			{
				get
				{
					if (_UsersInRole_AdminIDs == null)
						_UsersInRole_AdminIDs = new UsersInRoleSet();

					return this._UsersInRole_AdminIDs;
				}
				set
				{
					this._UsersInRole_AdminIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UsersInRole> UsersInRole_AdminIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UsersInRole [] ChangedUsersInRole_AdminIDs { get; set; }
			
			#endregion
			
			#region UsersRoleHistory_UserIDs Collection Property

			/// <summary>
			/// One of two UsersRoleHistorySet collections, kept separate from
			/// UsersRoleHistory_OperatorIDs.
			/// </summary>
			private UsersRoleHistorySet _UsersRoleHistory_UserIDs = null;
			[DataMember]
			public UsersRoleHistorySet UsersRoleHistory_UserIDs
			{
				get
				{
					if (_UsersRoleHistory_UserIDs == null)
						_UsersRoleHistory_UserIDs = new UsersRoleHistorySet();

					return this._UsersRoleHistory_UserIDs;
				}
				set
				{
					this._UsersRoleHistory_UserIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UsersRoleHistory> UsersRoleHistory_UserIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UsersRoleHistory [] ChangedUsersRoleHistory_UserIDs { get; set; }
			
			#endregion
			
			#region UsersRoleHistory_OperatorIDs Collection Property

			/// <summary>
			/// Last related collection; like the others it is never null when read and is not
			/// copied by ShallowCopy.
			/// </summary>
			private UsersRoleHistorySet _UsersRoleHistory_OperatorIDs = null;
			[DataMember]
			public UsersRoleHistorySet UsersRoleHistory_OperatorIDs
			{
				get
				{
					if (_UsersRoleHistory_OperatorIDs == null)
						_UsersRoleHistory_OperatorIDs = new UsersRoleHistorySet();

					return this._UsersRoleHistory_OperatorIDs;
				}
				set
				{
					this._UsersRoleHistory_OperatorIDs = value;
				}
			}

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			public IEnumerable<UsersRoleHistory> UsersRoleHistory_OperatorIDEnum { get; set; }

			/// <summary>
            /// Refer to IDbEntity.cs
            /// </summary>
			[DataMember]
			public UsersRoleHistory [] ChangedUsersRoleHistory_OperatorIDs { get; set; }
			
			#endregion
			
		#endregion


		#region constructors

			/// <summary>
			/// Leaves StartAutoUpdating false and IsEntityChanged true, so values assigned right
			/// after construction are stored without raising any modified flag.
			/// </summary>
			public User()
			{
			}

			/// <summary>
			/// Counterpart of GetObjectData: both use the key "data". The JSON is read into a
			/// temporary User and merged into this instance. An invalid payload makes ReadObject
			/// throw, and a missing key makes GetValue throw.
			/// </summary>
			public User(SerializationInfo info, StreamingContext context)
			{
				// Recreate from JSON...
				var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(User));
				// A fresh stream is filled from the stored bytes and rewound before reading.
				var stream = new MemoryStream();

                // The byte array placed by GetObjectData; the cast assumes that exact type was
                // stored.
                var bytes = (byte[])info.GetValue("data", typeof(byte[]));
				stream.Write(bytes, 0, bytes.Length);
				// Rewinding is needed because Write leaves the position at the end; without it
				// ReadObject would see no data.
				stream.Position = 0;

				// If the payload is not a User, the as-cast yields null and MergeChanges throws on
				// its first read of from.
				var newUser = serializer.ReadObject(stream) as User;
				// Forces the copy-everything branch of MergeChanges. The snapshot's own
				// IsPersisted value is then copied across by that branch.
				this.IsPersisted = false;
                // Tracking stays off during the merge; the merge writes every flag explicitly
                // anyway, so the flags end up equal to the snapshot's, which are all false.
                this.StartAutoUpdating = false;
                // IsEntityChanged is not copied by the merge, so it keeps its initial true;
                // DistinctString is left to be computed on first read.
                User.MergeChanges(newUser, this);
                // Turned on last, so from here on every change made through a setter on the
                // restored instance is recorded.
                this.StartAutoUpdating = true;
			}
			
			/// <summary>
			/// Provide the interface for serialization
			/// </summary>
			[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
            public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				// Want to store this as JSON
				var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(User));
				// The snapshot is written with DataContract rules, so only data members are
				// included; StartAutoUpdating and the Enum properties are dropped.
				var stream = new MemoryStream();
				// ShallowCopy with default arguments clears every per-field flag and
				// IsEntityChanged and leaves out all related collections, so the stored JSON
				// carries values and IsPersisted but no change state.
				serializer.WriteObject(stream, this.ShallowCopy());
                // ToArray returns the whole written buffer regardless of the stream position, so
                // no rewind is needed here.
                info.AddValue("data", stream.ToArray(), typeof(byte[]));
			}
			
		#endregion

		#region public methods
				
			/// <summary>
			/// Compares only ID with ordinal string equality; two instances whose IDs are both null
			/// count as identical, and a null other is never identical.
			/// </summary>
			public bool IsEntityIdentical(User other)
			{
				if (other == null) return false;
				if (this.ID != other.ID) return false;
				return true;
			}
			/// <summary>
			/// Compares only Username, the natural key; like IsEntityIdentical it returns false for
			/// a null other and true when both Usernames are null.
			/// </summary>
			public bool IsEntityTheSame(User other)
			{
				if (other == null) return false;
				return this.Username == other.Username;
			}


			/// <summary>
			/// Merges from into to. If to is persisted, each editable field flagged in from but not
			/// in to is copied and flagged in to, so edits already in to win. Otherwise every field
			/// and flag is copied. Null arguments throw when their members are read.
			/// </summary>
			public static void MergeChanges(User from, User to)
			{
				// Persisted branch: ID, CreateOn, Username and IsEntityChanged are never touched
				// here, only the tracked editable fields.
				if(to.IsPersisted)
				{
					
					// merge modified properties
					if(from.IsPasswordModified && !to.IsPasswordModified)
					{
						// Example: from has FirstName "B" flagged and to has none flagged, so to
						// takes "B". Had to already flagged FirstName with "A", it would keep "A".
						to.Password = from.Password;
						// Set explicitly because the setter raises the flag only when to is
						// tracking and the value actually differs.
						to.IsPasswordModified = true;
					}
					
					if(from.IsPasswordFormatModified && !to.IsPasswordFormatModified)
					{
						to.PasswordFormat = from.PasswordFormat;
						to.IsPasswordFormatModified = true;
					}
					
					if(from.IsPasswordQuestionModified && !to.IsPasswordQuestionModified)
					{
						to.PasswordQuestion = from.PasswordQuestion;
						to.IsPasswordQuestionModified = true;
					}
					
					if(from.IsPasswordAnswerModified && !to.IsPasswordAnswerModified)
					{
						to.PasswordAnswer = from.PasswordAnswer;
						to.IsPasswordAnswerModified = true;
					}
					
					if(from.IsPasswordSaltModified && !to.IsPasswordSaltModified)
					{
						to.PasswordSalt = from.PasswordSalt;
						to.IsPasswordSaltModified = true;
					}
					
					if(from.IsFirstNameModified && !to.IsFirstNameModified)
					{
						to.FirstName = from.FirstName;
						to.IsFirstNameModified = true;
					}
					
					if(from.IsLastNameModified && !to.IsLastNameModified)
					{
						to.LastName = from.LastName;
						to.IsLastNameModified = true;
					}
					
					if(from.IsIsAnonymousModified && !to.IsIsAnonymousModified)
					{
						to.IsAnonymous = from.IsAnonymous;
						to.IsIsAnonymousModified = true;
					}
					
					if(from.IsIsApprovedModified && !to.IsIsApprovedModified)
					{
						to.IsApproved = from.IsApproved;
						to.IsIsApprovedModified = true;
					}
					
					if(from.IsStatusModified && !to.IsStatusModified)
					{
						to.Status = from.Status;
						to.IsStatusModified = true;
					}
					
					if(from.IsTimeZoneModified && !to.IsTimeZoneModified)
					{
						to.TimeZone = from.TimeZone;
						to.IsTimeZoneModified = true;
					}
					
					if(from.IsFailedPasswordAnswerAttemptCountModified && !to.IsFailedPasswordAnswerAttemptCountModified)
					{
						to.FailedPasswordAnswerAttemptCount = from.FailedPasswordAnswerAttemptCount;
						to.IsFailedPasswordAnswerAttemptCountModified = true;
					}
					
					if(from.IsFailedPasswordAnswerAttemptWindowStartModified && !to.IsFailedPasswordAnswerAttemptWindowStartModified)
					{
						to.FailedPasswordAnswerAttemptWindowStart = from.FailedPasswordAnswerAttemptWindowStart;
						to.IsFailedPasswordAnswerAttemptWindowStartModified = true;
					}
					
					if(from.IsFailedPasswordAttemptCountModified && !to.IsFailedPasswordAttemptCountModified)
					{
						to.FailedPasswordAttemptCount = from.FailedPasswordAttemptCount;
						to.IsFailedPasswordAttemptCountModified = true;
					}
					
					if(from.IsFailedPasswordAttemptWindowStartModified && !to.IsFailedPasswordAttemptWindowStartModified)
					{
						to.FailedPasswordAttemptWindowStart = from.FailedPasswordAttemptWindowStart;
						to.IsFailedPasswordAttemptWindowStartModified = true;
					}
					
					if(from.IsLastLoginDateModified && !to.IsLastLoginDateModified)
					{
						to.LastLoginDate = from.LastLoginDate;
						to.IsLastLoginDateModified = true;
					}
					
					if(from.IsLastPasswordChangedDateModified && !to.IsLastPasswordChangedDateModified)
					{
						to.LastPasswordChangedDate = from.LastPasswordChangedDate;
						to.IsLastPasswordChangedDateModified = true;
					}
					
				}
				else
				{
					// Copy over all fields
					to.IsPersisted = from.IsPersisted;

					// Copy-all branch: each setter may raise its own flag while to is tracking,
					// but the line after it overwrites that flag with from's, so to ends with
					// exactly from's flags.
					to.ID = from.ID;
					to.Password = from.Password;
					to.IsPasswordModified = from.IsPasswordModified;
					to.PasswordFormat = from.PasswordFormat;
					to.IsPasswordFormatModified = from.IsPasswordFormatModified;
					to.PasswordQuestion = from.PasswordQuestion;
					to.IsPasswordQuestionModified = from.IsPasswordQuestionModified;
					to.PasswordAnswer = from.PasswordAnswer;
					to.IsPasswordAnswerModified = from.IsPasswordAnswerModified;
					to.PasswordSalt = from.PasswordSalt;
					to.IsPasswordSaltModified = from.IsPasswordSaltModified;
					to.FirstName = from.FirstName;
					to.IsFirstNameModified = from.IsFirstNameModified;
					to.LastName = from.LastName;
					to.IsLastNameModified = from.IsLastNameModified;
					// CreateOn and Username have no flags and are copied plainly. IsEntityChanged,
					// DistinctString, UpdateIndex, IsDeleted and the collections are not copied in
					// either branch.
					to.CreateOn = from.CreateOn;
					to.Username = from.Username;
					to.IsAnonymous = from.IsAnonymous;
					to.IsIsAnonymousModified = from.IsIsAnonymousModified;
					to.IsApproved = from.IsApproved;
					to.IsIsApprovedModified = from.IsIsApprovedModified;
					to.Status = from.Status;
					to.IsStatusModified = from.IsStatusModified;
					to.TimeZone = from.TimeZone;
					to.IsTimeZoneModified = from.IsTimeZoneModified;
					to.FailedPasswordAnswerAttemptCount = from.FailedPasswordAnswerAttemptCount;
					to.IsFailedPasswordAnswerAttemptCountModified = from.IsFailedPasswordAnswerAttemptCountModified;
					to.FailedPasswordAnswerAttemptWindowStart = from.FailedPasswordAnswerAttemptWindowStart;
					to.IsFailedPasswordAnswerAttemptWindowStartModified = from.IsFailedPasswordAnswerAttemptWindowStartModified;
					to.FailedPasswordAttemptCount = from.FailedPasswordAttemptCount;
					to.IsFailedPasswordAttemptCountModified = from.IsFailedPasswordAttemptCountModified;
					to.FailedPasswordAttemptWindowStart = from.FailedPasswordAttemptWindowStart;
					to.IsFailedPasswordAttemptWindowStartModified = from.IsFailedPasswordAttemptWindowStartModified;
					to.LastLoginDate = from.LastLoginDate;
					to.IsLastLoginDateModified = from.IsLastLoginDateModified;
					to.LastPasswordChangedDate = from.LastPasswordChangedDate;
					to.IsLastPasswordChangedDateModified = from.IsLastPasswordChangedDateModified;
				}

			}
			/// <summary>
			/// Compares each tracked editable field with newdata, copies every differing value,
			/// flags it, and counts it. ID, CreateOn and Username are neither compared nor copied.
			/// A null newdata throws on the first comparison.
			/// </summary>
			public void UpdateChanges(User newdata)
			{
				// Update the entity flag with the new changed status
				int changed = 0;
				{
					// Strings compare by content, so null and an empty string count as different.
					if(this.Password != newdata.Password)
			 		{
						this.Password = newdata.Password;
						// Raised explicitly so the field is flagged even when StartAutoUpdating is
						// false on this instance.
						this.IsPasswordModified = true;
						changed++;
					}
				}
				
				{
					if(this.PasswordFormat != newdata.PasswordFormat)
			 		{
						this.PasswordFormat = newdata.PasswordFormat;
						this.IsPasswordFormatModified = true;
						changed++;
					}
				}
				
				{
					if(this.PasswordQuestion != newdata.PasswordQuestion)
			 		{
						this.PasswordQuestion = newdata.PasswordQuestion;
						this.IsPasswordQuestionModified = true;
						changed++;
					}
				}
				
				{
					if(this.PasswordAnswer != newdata.PasswordAnswer)
			 		{
						this.PasswordAnswer = newdata.PasswordAnswer;
						this.IsPasswordAnswerModified = true;
						changed++;
					}
				}
				
				{
					if(this.PasswordSalt != newdata.PasswordSalt)
			 		{
						this.PasswordSalt = newdata.PasswordSalt;
						this.IsPasswordSaltModified = true;
						changed++;
					}
				}
				
				{
					if(this.FirstName != newdata.FirstName)
			 		{
						this.FirstName = newdata.FirstName;
						this.IsFirstNameModified = true;
						changed++;
					}
				}
				
				{
					if(this.LastName != newdata.LastName)
			 		{
						this.LastName = newdata.LastName;
						this.IsLastNameModified = true;
						changed++;
					}
				}
				
				{
					if(this.IsAnonymous != newdata.IsAnonymous)
			 		{
						this.IsAnonymous = newdata.IsAnonymous;
						this.IsIsAnonymousModified = true;
						changed++;
					}
				}
				
				{
					if(this.IsApproved != newdata.IsApproved)
			 		{
						this.IsApproved = newdata.IsApproved;
						this.IsIsApprovedModified = true;
						changed++;
					}
				}
				
				{
					if(this.Status != newdata.Status)
			 		{
						this.Status = newdata.Status;
						this.IsStatusModified = true;
						changed++;
					}
				}
				
				{
					// Lifted comparison: null versus 0 is a difference and is copied; two nulls
					// are not.
					if(this.TimeZone != newdata.TimeZone)
			 		{
						this.TimeZone = newdata.TimeZone;
						this.IsTimeZoneModified = true;
						changed++;
					}
				}
				
				{
					if(this.FailedPasswordAnswerAttemptCount != newdata.FailedPasswordAnswerAttemptCount)
			 		{
						this.FailedPasswordAnswerAttemptCount = newdata.FailedPasswordAnswerAttemptCount;
						this.IsFailedPasswordAnswerAttemptCountModified = true;
						changed++;
					}
				}
				
				{
					// Nullable dates differ when one is null or when their ticks differ.
					if(this.FailedPasswordAnswerAttemptWindowStart != newdata.FailedPasswordAnswerAttemptWindowStart)
			 		{
						this.FailedPasswordAnswerAttemptWindowStart = newdata.FailedPasswordAnswerAttemptWindowStart;
						this.IsFailedPasswordAnswerAttemptWindowStartModified = true;
						changed++;
					}
				}
				
				{
					if(this.FailedPasswordAttemptCount != newdata.FailedPasswordAttemptCount)
			 		{
						this.FailedPasswordAttemptCount = newdata.FailedPasswordAttemptCount;
						this.IsFailedPasswordAttemptCountModified = true;
						changed++;
					}
				}
				
				{
					if(this.FailedPasswordAttemptWindowStart != newdata.FailedPasswordAttemptWindowStart)
			 		{
						this.FailedPasswordAttemptWindowStart = newdata.FailedPasswordAttemptWindowStart;
						this.IsFailedPasswordAttemptWindowStartModified = true;
						changed++;
					}
				}
				
				{
					if(this.LastLoginDate != newdata.LastLoginDate)
			 		{
						this.LastLoginDate = newdata.LastLoginDate;
						this.IsLastLoginDateModified = true;
						changed++;
					}
				}
				
				{
					if(this.LastPasswordChangedDate != newdata.LastPasswordChangedDate)
			 		{
						this.LastPasswordChangedDate = newdata.LastPasswordChangedDate;
						this.IsLastPasswordChangedDateModified = true;
						changed++;
					}
				}
				
				// Overwrites the previous state either way. Example: an entity starting with
				// IsEntityChanged true whose fields all match newdata ends false; one differing
				// field gives changed = 1 and true. Per-field flags set earlier are not cleared.
				this.IsEntityChanged = changed > 0;
			}
			
			/// <summary>
			/// Prepares the entity for storage: it fills the five required strings when they are
			/// null and raises IsEntityChanged if any field flag is set. It always ends with
			/// tracking on, whatever StartAutoUpdating was before the call.
			/// </summary>
			public void NormalizeValues()
			{
				// Tracking is switched off so replacing null with an empty string does not itself
				// mark any field as modified.
				this.StartAutoUpdating = false;
				
				// Only the required string fields get an empty string; optional strings and
				// nullable values stay null.
				if(this.Password == null) this.Password = "";
				if(this.PasswordFormat == null) this.PasswordFormat = "";
				if(this.PasswordSalt == null) this.PasswordSalt = "";
				if(this.Username == null) this.Username = "";
				if(this.Status == null) this.Status = "";
				
				// Can only raise IsEntityChanged, never lower it: if it is already true the line
				// is skipped, otherwise it becomes the OR of all per-field flags. Example: false
				// with only IsStatusModified set becomes true.
				if(!this.IsEntityChanged) this.IsEntityChanged = false
						|| this.IsPasswordModified

						|| this.IsPasswordFormatModified

						|| this.IsPasswordQuestionModified

						|| this.IsPasswordAnswerModified

						|| this.IsPasswordSaltModified

						|| this.IsFirstNameModified

						|| this.IsLastNameModified

						|| this.IsIsAnonymousModified

						|| this.IsIsApprovedModified

						|| this.IsStatusModified

						|| this.IsTimeZoneModified

						|| this.IsFailedPasswordAnswerAttemptCountModified

						|| this.IsFailedPasswordAnswerAttemptWindowStartModified

						|| this.IsFailedPasswordAttemptCountModified

						|| this.IsFailedPasswordAttemptWindowStartModified

						|| this.IsLastLoginDateModified

						|| this.IsLastPasswordChangedDateModified
						;
			
				// Set unconditionally, so a call here also turns on tracking for an instance that
				// had it off.
				this.StartAutoUpdating = true;
			}
			
			// Implement the Shallow Copy function
			IDbEntity IDbEntity.ShallowCopy(bool preserveState) { return ShallowCopy(false, preserveState);  }
			/// <summary>
			/// Builds a new User holding this instance's scalar values, with tracking off during
			/// the copy and on afterwards. With preserveState false every flag and IsEntityChanged
			/// on the copy are false; with true they mirror this instance. Collections, UpdateIndex
			/// and IsDeleted are not copied.
			/// </summary>
			public User ShallowCopy(bool allData = false, bool preserveState = false)
			{
				User copy = new User();
				// Turned off first so the setter calls below store values without raising flags;
				// each flag is then set explicitly on the next line.
				copy.StartAutoUpdating = false;
				copy.ID = this.ID;
				copy.Password = this.Password;
				// Assigned in both cases, so the result never depends on what the setter did; with
				// preserveState false the flag is false even if Password just changed from null.
				if(preserveState) copy.IsPasswordModified = this.IsPasswordModified; else copy.IsPasswordModified = false;
				copy.PasswordFormat = this.PasswordFormat;
				if(preserveState) copy.IsPasswordFormatModified = this.IsPasswordFormatModified; else copy.IsPasswordFormatModified = false;
				copy.PasswordQuestion = this.PasswordQuestion;
				if(preserveState) copy.IsPasswordQuestionModified = this.IsPasswordQuestionModified; else copy.IsPasswordQuestionModified = false;
				copy.PasswordAnswer = this.PasswordAnswer;
				if(preserveState) copy.IsPasswordAnswerModified = this.IsPasswordAnswerModified; else copy.IsPasswordAnswerModified = false;
				copy.PasswordSalt = this.PasswordSalt;
				if(preserveState) copy.IsPasswordSaltModified = this.IsPasswordSaltModified; else copy.IsPasswordSaltModified = false;
				copy.FirstName = this.FirstName;
				if(preserveState) copy.IsFirstNameModified = this.IsFirstNameModified; else copy.IsFirstNameModified = false;
				copy.LastName = this.LastName;
				if(preserveState) copy.IsLastNameModified = this.IsLastNameModified; else copy.IsLastNameModified = false;
				// CreateOn and Username have no flags and are copied as plain values.
				copy.CreateOn = this.CreateOn;
				copy.Username = this.Username;
				copy.IsAnonymous = this.IsAnonymous;
				if(preserveState) copy.IsIsAnonymousModified = this.IsIsAnonymousModified; else copy.IsIsAnonymousModified = false;
				copy.IsApproved = this.IsApproved;
				if(preserveState) copy.IsIsApprovedModified = this.IsIsApprovedModified; else copy.IsIsApprovedModified = false;
				copy.Status = this.Status;
				if(preserveState) copy.IsStatusModified = this.IsStatusModified; else copy.IsStatusModified = false;
				copy.TimeZone = this.TimeZone;
				if(preserveState) copy.IsTimeZoneModified = this.IsTimeZoneModified; else copy.IsTimeZoneModified = false;
				copy.FailedPasswordAnswerAttemptCount = this.FailedPasswordAnswerAttemptCount;
				if(preserveState) copy.IsFailedPasswordAnswerAttemptCountModified = this.IsFailedPasswordAnswerAttemptCountModified; else copy.IsFailedPasswordAnswerAttemptCountModified = false;
				copy.FailedPasswordAnswerAttemptWindowStart = this.FailedPasswordAnswerAttemptWindowStart;
				if(preserveState) copy.IsFailedPasswordAnswerAttemptWindowStartModified = this.IsFailedPasswordAnswerAttemptWindowStartModified; else copy.IsFailedPasswordAnswerAttemptWindowStartModified = false;
				copy.FailedPasswordAttemptCount = this.FailedPasswordAttemptCount;
				if(preserveState) copy.IsFailedPasswordAttemptCountModified = this.IsFailedPasswordAttemptCountModified; else copy.IsFailedPasswordAttemptCountModified = false;
				copy.FailedPasswordAttemptWindowStart = this.FailedPasswordAttemptWindowStart;
				if(preserveState) copy.IsFailedPasswordAttemptWindowStartModified = this.IsFailedPasswordAttemptWindowStartModified; else copy.IsFailedPasswordAttemptWindowStartModified = false;
				copy.LastLoginDate = this.LastLoginDate;
				if(preserveState) copy.IsLastLoginDateModified = this.IsLastLoginDateModified; else copy.IsLastLoginDateModified = false;
				copy.LastPasswordChangedDate = this.LastPasswordChangedDate;
				if(preserveState) copy.IsLastPasswordChangedDateModified = this.IsLastPasswordChangedDateModified; else copy.IsLastPasswordChangedDateModified = false;
				// Recomputed from Username rather than copied from the cache, so the copy reflects
				// the current Username; a null Username makes this throw.
				copy.DistinctString = this.GetDistinctString(true);
				// Copied whatever preserveState is, so a copy of a persisted entity also counts as
				// persisted in MergeChanges.
				copy.IsPersisted = IsPersisted;
				// Without preserveState the copy starts unchanged, unlike a new User, whose
				// IsEntityChanged starts true.
				if(preserveState) copy.IsEntityChanged = this.IsEntityChanged; else copy.IsEntityChanged = false;
				// Tracking is on for the returned copy, so later setter changes on it are flagged.
				copy.StartAutoUpdating = true;
				return copy;
			}
				

		#endregion

		#region ToString override
		/// <summary>
		/// Renders a multi-line dump with each field, its value and a (modified) or (unchanged)
		/// marker from its flag. It starts and ends with CRLF and prints the password, salt and
		/// answer values as stored.
		/// </summary>
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			// Required strings such as Password are concatenated directly, so a null value shows
			// as empty quotes rather than the word null.
			result.Append("\r\n----===== [[User]] =====----\r\n  ID = '" + ID + "'" + "\r\n  Password = '" + Password + "'");
			if (IsPasswordModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  PasswordFormat = '" + PasswordFormat + "'");
			if (IsPasswordFormatModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			// Optional strings are checked for null and printed as the literal text null inside
			// the quotes.
			result.Append("\r\n  PasswordQuestion = '" + ((PasswordQuestion != null) ? PasswordQuestion : "null") + "'");
			if (IsPasswordQuestionModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  PasswordAnswer = '" + ((PasswordAnswer != null) ? PasswordAnswer : "null") + "'");
			if (IsPasswordAnswerModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  PasswordSalt = '" + PasswordSalt + "'");
			if (IsPasswordSaltModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  FirstName = '" + ((FirstName != null) ? FirstName : "null") + "'");
			if (IsFirstNameModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  LastName = '" + ((LastName != null) ? LastName : "null") + "'");
			if (IsLastNameModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			// CreateOn and Username carry no flag; Username is tagged (natural id) instead of a
			// modified marker.
			result.Append("\r\n  CreateOn = " + CreateOn + "" + "\r\n  Username = '" + Username + "'");
			result.Append(" (natural id)");
			result.Append("\r\n  IsAnonymous = " + IsAnonymous);
			if (IsIsAnonymousModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  IsApproved = " + IsApproved);
			if (IsIsApprovedModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  Status = '" + Status + "'");
			if (IsStatusModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			// Nullable numbers and dates print their value's ToString or the word null, without
			// surrounding quotes.
			result.Append("\r\n  TimeZone = " + (TimeZone.HasValue? TimeZone.Value.ToString():"null"));
			if (IsTimeZoneModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  FailedPasswordAnswerAttemptCount = " + (FailedPasswordAnswerAttemptCount.HasValue? FailedPasswordAnswerAttemptCount.Value.ToString():"null"));
			if (IsFailedPasswordAnswerAttemptCountModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  FailedPasswordAnswerAttemptWindowStart = " + (FailedPasswordAnswerAttemptWindowStart.HasValue? FailedPasswordAnswerAttemptWindowStart.Value.ToString():"null"));
			if (IsFailedPasswordAnswerAttemptWindowStartModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  FailedPasswordAttemptCount = " + (FailedPasswordAttemptCount.HasValue? FailedPasswordAttemptCount.Value.ToString():"null"));
			if (IsFailedPasswordAttemptCountModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  FailedPasswordAttemptWindowStart = " + (FailedPasswordAttemptWindowStart.HasValue? FailedPasswordAttemptWindowStart.Value.ToString():"null"));
			if (IsFailedPasswordAttemptWindowStartModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  LastLoginDate = " + (LastLoginDate.HasValue? LastLoginDate.Value.ToString():"null"));
			if (IsLastLoginDateModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			result.Append("\r\n  LastPasswordChangedDate = " + (LastPasswordChangedDate.HasValue? LastPasswordChangedDate.Value.ToString():"null"));
			if (IsLastPasswordChangedDateModified) result.Append(" (modified)");
			else result.Append(" (unchanged)");
			// The trailing CRLF means two dumps concatenated back to back stay on separate lines.
			result.Append("\r\n");
			return result.ToString();
		}
		#endregion

	}
}
#pragma warning restore 1591
