/*
 * Defines a data-contract record keyed by an integer association-type id and a string event id,
 * with two optional editable fields (a duration and a start date), plus the paging, update-result
 * and set-descriptor containers that carry such records. Each editable field has a paired modified
 * flag, which its setter raises only when the value really changes and StartAutoUpdating is true.
 * Constructors, MergeChanges, NormalizeValues and ShallowCopy turn StartAutoUpdating off while
 * they assign fields, so only their explicit flag handling counts. Binary serialization goes
 * through GetObjectData and the streaming constructor, which store the record as JSON bytes under
 * the name "data" and read it back through MergeChanges.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization.Json;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Carries one page of constraint sets: a total count, a string id for the next page, and the
    /// array of sets itself, all filled in by the caller.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EventCalendarShareCircleSetConstraintsColl
    {
        #region Public Members


        [DataMember]
        public long AllCounts { get; set; }


        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public EventCalendarShareCircleSetConstraints[] AvailableOnes { get; set; }

        #endregion    // Public Members
    } // class

    /// <summary>
    /// Holds a block of pages together with entity and page totals; nothing here computes these
    /// values, so they are only as consistent as the code that assigns them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EventCalendarShareCirclePageBlock
    {
        #region Data Members

        private long _totalEntities = 0;

        [DataMember]
        public long TotalEntities
        {
            get { return _totalEntities; }
            set { _totalEntities = value; }
        }


        private long _totalPages = 0;

        [DataMember]
        public long TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }


        private int _blockCount = 0;

        [DataMember]
        public int BlockCount
        {
            get { return _blockCount; }
            set { _blockCount = value; }
        }


        [DataMember]
        public bool IsLastBlock { get; set; }


        [DataMember]
        public EventCalendarShareCirclePage[] Pages { get; set; }

        #endregion    // Data Members
    } // class

    /// <summary>
    /// One page of records, with a zero-based index and the first and last records, which a caller
    /// can use as page boundaries.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EventCalendarShareCirclePage
    {
        #region Construction and Initialization

        /// <summary>
        /// The index is zero-based; PageNumber derives the one-based label from it.
        /// </summary>
        public EventCalendarShareCirclePage(int idx)
        {
            _index = idx;
        }

        #endregion    // Construction and Initialization


        #region Data Members

        private int _index = 0;

        [DataMember]
        public int Index_
        {
            get { return _index; }
            set { _index = value; }
        }


        /// <summary>
        /// Always derived as Index_ + 1, so index 0 gives "1" and index 4 gives "5".
        /// </summary>
        [DataMember]
        public string PageNumber
        {
            get
            {
                return (Index_ + 1).ToString();
            }
            // The setter discards its value so that deserialization cannot make the label disagree
            // with Index_.
            set
            {
            }
        }


        [DataMember]
        public EventCalendarShareCircle FirstItem { get; set; }

        [DataMember]
        public EventCalendarShareCircle LastItem { get; set; }

        [DataMember]
        public bool IsLastPage { get; set; }


        /// <summary>
        /// This has no DataMember attribute, so the data contract serializer leaves the item list
        /// out and only the first and last records travel.
        /// </summary>
        public List<EventCalendarShareCircle> Items { get; set; }

        #endregion    // Data Members
    } // class

    /// <summary>
    /// The record itself, identified by the pair (AssocTypeID, EventID), with change tracking on
    /// ShareDuration and StartDate.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EventCalendarShareCircle : IDbEntity
    {
        #region Construction and Initialization

        public EventCalendarShareCircle()
        {
        }

        /// <summary>
        /// Reads the JSON bytes stored under "data" into a temporary instance, then copies them
        /// into this one. IsPersisted is forced to false first so that MergeChanges takes its
        /// full-copy branch and brings over keys, values, modified flags and the source's
        /// IsPersisted. StartAutoUpdating stays off during the copy so setters do not raise flags
        /// on their own, and is switched on at the end.
        /// </summary>
        public EventCalendarShareCircle(SerializationInfo info, StreamingContext context)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(EventCalendarShareCircle));
            MemoryStream strm = new MemoryStream();
            byte[] bf = (byte[])info.GetValue("data", typeof(byte[]));
            strm.Write(bf, 0, bf.Length);
            strm.Position = 0;
            EventCalendarShareCircle e = ser.ReadObject(strm) as EventCalendarShareCircle;
            IsPersisted = false;
            StartAutoUpdating = false;
            MergeChanges(e, this);
            StartAutoUpdating = true;
        }

        /// <summary>
        /// Serializes ShallowCopy(false, false), which clears every modified flag and
        /// IsEntityChanged but keeps IsPersisted. A record that is written and read back therefore
        /// arrives with keys and values intact and both modified flags false.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(EventCalendarShareCircle));
            MemoryStream strm = new MemoryStream();
            ser.WriteObject(strm, ShallowCopy(false, false));
            info.AddValue("data", strm.ToArray(), typeof(byte[]));
        }

        #endregion    // Construction and Initialization


        #region Data Members (local use, not in DB)

        /// <summary>
        /// Joins the two keys with a colon: AssocTypeID 3 and EventID "abc" give "3:abc", and a
        /// null EventID gives "3:".
        /// </summary>
        public string CacheKey
        {
            get { return
                                            AssocTypeID.ToString() + ":" +
                           EventID;
            }
        }


        /// <summary>
        /// Whether this object is persisted in the database.
        /// </summary>
        private bool _isPersisted = false;

        [DataMember]
        public bool IsPersisted
        {
            get { return _isPersisted; }
            set { _isPersisted = value; }
        }

        /// <summary>
        /// Defaults to false, so setting fields on a new instance from the parameterless
        /// constructor raises no modified flags until this is switched on.
        /// </summary>
        private bool _startAutoUpdating = false;

        public bool StartAutoUpdating
        {
            get { return _startAutoUpdating; }
            set { _startAutoUpdating = value; }
        }


        /// <summary>
        /// Starts at -1, and nothing in this class changes it.
        /// </summary>
        private int _updateIndex = -1;

        [DataMember]
        public int UpdateIndex
        {
            get { return _updateIndex; }
            set { _updateIndex = value; }
        }

        /// <summary>
        /// SignatureString signature for record comparison. (SignatureString literal)
        /// </summary>
        public string SignatureString
        {
            // Always lists both keys, then only the fields whose modified flag is set, one line
            // each with CRLF endings. Trim drops the final CRLF, so with only StartDate modified
            // the result has three lines, the last one "Modified [StartDate] = ...".
            get
            {
                string result = "";

                result += "AssocTypeID = " + AssocTypeID + "\r\n";
                result += "EventID = " + EventID + "\r\n";

                
                    if (IsShareDurationModified)
                        result += "Modified [ShareDuration] = " + ShareDuration + "\r\n";
                
                    if (IsStartDateModified)
                        result += "Modified [StartDate] = " + StartDate + "\r\n";
                

                return result.Trim();
            }
        }


        /// <summary>
        /// Computed on the first read and then cached. The getter does not recompute it when the
        /// keys change later; ShallowCopy sets it from the current keys instead.
        /// </summary>
        private string _distinctString = null;

        [DataMember]
        public string DistinctString
        {
            get
            {
                if (_distinctString == null)
                    _distinctString = GetDistinctString(true);

                return _distinctString;
            }
            set { _distinctString = value; }
        }

        /// <summary>
        /// Trims EventID, so it needs EventID to be non-null; AssocTypeID goes in as is. The
        /// parameter has no effect on the result.
        /// </summary>
        private string GetDistinctString(bool ShowPathInfo)
        {

            return String.Format("EventID = {0}, AssocTypeID = {1}",
                                         EventID.Trim(), AssocTypeID);
        }

        /// <summary>
        /// Whether the whole object got changed since its creation
        /// </summary>
        private bool _isEntityChanged = true;

        /// <summary>
        /// True for a new instance. UpdateChanges and ShallowCopy without preserveState can set it
        /// back to false, and NormalizeValues can only raise it.
        /// </summary>
        [DataMember]
        public bool IsEntityChanged
        {
            get { return _isEntityChanged; }
            set { _isEntityChanged = value; }
        }


        /// <summary>
        /// Whether this element is deleted during a round trip with the server
        /// (for syncing with the server)
        /// </summary>
        private bool _isDeleted = false;

        [DataMember]
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        /// <summary>
        /// Whether this delta element is handled during a round trip with the server
        /// (for syncing with the server)
        /// </summary>
        public bool IsOperationHandled = false;
        #endregion    // Data Members (local use, not in DB)


        #region Data Members (in DB)

        /// <summary>
        /// As a key field it has no modified flag; the setter only skips assignments that would not
        /// change the value.
        /// </summary>
        private int _AssocTypeID = 0;

        [DataMember(IsRequired = true)]
        [Key()]
        [Editable(false)]
        [Required]
        public int AssocTypeID
        {
            set
            {
                if (_AssocTypeID != value)
                {
                    _AssocTypeID = value;
                }
            }
            get
            {
                return _AssocTypeID;
            }
        }


        /// <summary>
        /// A key field without a modified flag, compared with string equality, so two nulls count
        /// as equal.
        /// </summary>
        private string _EventID = null;

        [DataMember(IsRequired = true)]
        [Key()]
        [Editable(false)]
        public string EventID
        {
            set
            {
                if (_EventID != value)
                {
                    _EventID = value;
                }
            }
            get
            {
                return _EventID;
            }
        }


        /// <summary>
        /// Raises IsShareDurationModified only when the value differs and StartAutoUpdating is on.
        /// Setting the same value again, or setting any value while tracking is off, leaves the
        /// flag as it was.
        /// </summary>
        private TimeSpan? _ShareDuration = null;

        [DataMember(IsRequired = false)]
        [Editable(true)]
        public TimeSpan? ShareDuration
        {
            set
            {
                if (_ShareDuration != value)
                {
                    _ShareDuration = value;
                    if (StartAutoUpdating)
                        IsShareDurationModified = true;
                }
            }
            get
            {
                return _ShareDuration;
            }
        }

        private bool _isShareDurationModified = false;

        [DataMember]
        public bool IsShareDurationModified
        {
            set { _isShareDurationModified = value; }
            get
            {
                return _isShareDurationModified;
            }
        }


        /// <summary>
        /// Follows the same rule as ShareDuration: the flag is raised only on a real change while
        /// StartAutoUpdating is on.
        /// </summary>
        private DateTime? _StartDate = null;

        [DataMember(IsRequired = false)]
        [Editable(true)]
        public DateTime? StartDate
        {
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    if (StartAutoUpdating)
                        IsStartDateModified = true;
                }
            }
            get
            {
                return _StartDate;
            }
        }

        private bool _isStartDateModified = false;

        [DataMember]
        public bool IsStartDateModified
        {
            set { _isStartDateModified = value; }
            get
            {
                return _isStartDateModified;
            }
        }

        #endregion    // Data Members (in DB)


        #region Association References

        /// <summary>
        /// Filled in lazily. The getter calls AutoLoadEventCalendarRef when the field is empty,
        /// while LoadEventCalendarRef uses DelLoadEventCalendarRef. Both leave a value that is
        /// already present alone. A loader that returns null is called again on the next read.
        /// </summary>
        EventCalendar _EventCalendarRef = null;

        [DataMember]
        public EventCalendar EventCalendarRef
        {
            get
            {
                if (_EventCalendarRef == null && AutoLoadEventCalendarRef != null)
                    _EventCalendarRef = AutoLoadEventCalendarRef();
                return _EventCalendarRef;
            }
            set { _EventCalendarRef = value;  }
        }

        public Func<EventCalendar> DelLoadEventCalendarRef = null;
        public Func<EventCalendar> AutoLoadEventCalendarRef = null;

        public void LoadEventCalendarRef()
        {
            if (_EventCalendarRef != null) return;
            if (DelLoadEventCalendarRef != null)
                _EventCalendarRef = DelLoadEventCalendarRef();
        }



        /// <summary>
        /// Loads lazily by the same two-delegate scheme as EventCalendarRef.
        /// </summary>
        UserAssociationType _UserAssociationTypeRef = null;

        [DataMember]
        public UserAssociationType UserAssociationTypeRef
        {
            get
            {
                if (_UserAssociationTypeRef == null && AutoLoadUserAssociationTypeRef != null)
                    _UserAssociationTypeRef = AutoLoadUserAssociationTypeRef();
                return _UserAssociationTypeRef;
            }
            set { _UserAssociationTypeRef = value;  }
        }

        public Func<UserAssociationType> DelLoadUserAssociationTypeRef = null;
        public Func<UserAssociationType> AutoLoadUserAssociationTypeRef = null;

        public void LoadUserAssociationTypeRef()
        {
            if (_UserAssociationTypeRef != null) return;
            if (DelLoadUserAssociationTypeRef != null)
                _UserAssociationTypeRef = DelLoadUserAssociationTypeRef();
        }

        #endregion    // Association References


        #region MergeChanges() Method

        /// <summary>
        /// Compares only the two keys, so records with different ShareDuration or StartDate still
        /// match; null gives false.
        /// </summary>
        public bool IsEntityIdentical(EventCalendarShareCircle other)
        {
            if (other == null) return false;

            
                if (AssocTypeID != other.AssocTypeID) return false;

                if (EventID != other.EventID) return false;

            return true;
        }

        /// <summary>
        /// Gives the same result as IsEntityIdentical, as a single boolean expression over the same
        /// two keys.
        /// </summary>
        public bool IsEntityTheSame(EventCalendarShareCircle other)
        {
            if (other == null) return false;

            return
                
                (AssocTypeID == other.AssocTypeID)  &&
                
                (EventID == other.EventID) 
                ;
        }

        /// <summary>
        /// When the target is already persisted, a field is copied only if the source marks it
        /// modified and the target does not. So if both have StartDate modified, the target keeps
        /// its own StartDate, while a ShareDuration modified only in the source is copied and
        /// flagged. Keys and IsPersisted are not touched in this branch. When the target is not
        /// persisted, everything is overwritten from the source, including keys, flags and
        /// IsPersisted. Both arguments must be non-null.
        /// </summary>
        public static void MergeChanges(EventCalendarShareCircle from, EventCalendarShareCircle to)
        {
            if (to.IsPersisted) // if changing an item that already exists in the database
            {
                
                    if (from.IsShareDurationModified && !to.IsShareDurationModified)
                    {
                        to.ShareDuration = from.ShareDuration;
                        to.IsShareDurationModified = true;
                    }

                
                    if (from.IsStartDateModified && !to.IsStartDateModified)
                    {
                        to.StartDate = from.StartDate;
                        to.IsStartDateModified = true;
                    }

            }
            else
            {
                to.IsPersisted = from.IsPersisted;

                
                    to.AssocTypeID = from.AssocTypeID;
                
                    to.EventID = from.EventID;
                
                    to.ShareDuration = from.ShareDuration;
                    to.IsShareDurationModified = from.IsShareDurationModified;
                
                    to.StartDate = from.StartDate;
                    to.IsStartDateModified = from.IsStartDateModified;
                
            }
        }

        /// <summary>
        /// Keys are not compared. Each differing editable field is copied and flagged, and
        /// IsEntityChanged reflects only this call: if only StartDate differs the count is 1 and
        /// the result is true, and if nothing differs it becomes false even if it was true before.
        /// </summary>
        public void UpdateChanges(EventCalendarShareCircle newdata)
        {
            int NumChangedProps = 0;
            
                  if (ShareDuration != newdata.ShareDuration)
                  {
                      ShareDuration = newdata.ShareDuration;
                      IsShareDurationModified = true;
                      NumChangedProps += 1;
                  }
          
                  if (StartDate != newdata.StartDate)
                  {
                      StartDate = newdata.StartDate;
                      IsStartDateModified = true;
                      NumChangedProps += 1;
                  }
          
            IsEntityChanged = (NumChangedProps > 0) ? true : false;
        }

        /// <summary>
        /// Only raises IsEntityChanged from the modified flags and never lowers it.
        /// StartAutoUpdating is left on afterwards whatever its earlier value.
        /// </summary>
        public void NormalizeValues()
        {
            StartAutoUpdating = false;

            if (!IsEntityChanged)
                 IsEntityChanged = 
                        
                            IsShareDurationModified                    
                    
                            || IsStartDateModified                    
                    ;

            StartAutoUpdating = true;
        }

        #endregion    // MergeChanges() Method


        #region ShallowCopy() Method

        /// <summary>
        /// Used through the interface, this always passes allData as false and forwards
        /// preserveState.
        /// </summary>
        IDbEntity IDbEntity.ShallowCopy(bool preserveState)
        {
            return (this.ShallowCopy(false, preserveState));
        }

        /// <summary>
        /// Tracking is off while fields are assigned, so the copy's flags are exactly the copied
        /// ones when preserveState is true and all false otherwise. IsPersisted is always carried
        /// over. DistinctString is rebuilt from the current keys rather than taken from the cache.
        /// Association references, loader delegates, UpdateIndex and IsDeleted keep their default
        /// values on the copy.
        /// </summary>
        public EventCalendarShareCircle ShallowCopy(bool allData = false, bool preserveState = false)
        {
            EventCalendarShareCircle copy = new EventCalendarShareCircle();

            copy.StartAutoUpdating = false;

            
                copy.AssocTypeID = AssocTypeID;     // Key
                
                copy.EventID = EventID;     // Key
                
                copy.ShareDuration = ShareDuration;
                if (preserveState)
                     copy.IsShareDurationModified = this.IsShareDurationModified;
                else copy.IsShareDurationModified = false;
                
                copy.StartDate = StartDate;
                if (preserveState)
                     copy.IsStartDateModified = this.IsStartDateModified;
                else copy.IsStartDateModified = false;
                

            copy.DistinctString = GetDistinctString(true);

            copy.IsPersisted = this.IsPersisted;
            if (preserveState)
                 copy.IsEntityChanged = this.IsEntityChanged;
            else copy.IsEntityChanged = false;

            copy.StartAutoUpdating = true;

            return copy;
        }

        #endregion    // ShallowCopy() Method


        #region ToString() Method

        /// <summary>
        /// Prints each field on its own line. Keys are marked as natural ids, and each nullable
        /// field prints "null" when it has no value, followed by its modified or unchanged state.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("\r\n----===== [[EventCalendarShareCircle]] =====----\r\n  AssocTypeID = " + AssocTypeID);
            sb.Append(" (natural id)");

            sb.Append("\r\n  EventID = '" + EventID + "'");
            sb.Append(" (natural id)");

            sb.Append("\r\n  ShareDuration = " + ((ShareDuration != null) ? ShareDuration.Value.ToString() : "null"));
	        if (IsShareDurationModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");

            sb.Append("\r\n  StartDate = " + ((StartDate != null) ? StartDate.Value.ToString() : "null"));
	        if (IsStartDateModified) sb.Append(" (modified)"); else sb.Append(" (unchanged)");

            sb.Append("\r\n");

            return sb.ToString();
        }

        #endregion    // ToString() Method
    } // class


    /// <summary>
    /// Reports the outcome of an update: two integer status codes, the updated record and a
    /// conflicting record. Neither status code is read anywhere in this class.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EventCalendarShareCircleUpdateResult : IUpdateResult
    {
        #region Data Members


        private int _opStatus = 0;

        [DataMember]
        public int OpStatus
        {
            set { _opStatus = value; }
            get
            {
                return _opStatus;
            }
        }
        
        [DataMember]
        public EventCalendarShareCircle UpdatedItem { get; set; }


        /// <summary>
        /// Gives the text "NULL" when no item is set, so callers can log it without checking first.
        /// </summary>
        public string EntityInfo
        {
            get
            {
                return (UpdatedItem == null) ? "NULL" : UpdatedItem.ToString();
            }
        }


        private int _relatedOpStatus = 0;

        [DataMember]
        public int RelatedOpStatus
        {
            set { _relatedOpStatus = value; }
            get
            {
                return _relatedOpStatus;
            }
        }
        
        [DataMember]
        public EventCalendarShareCircle ConflictItem { get; set; }

        #endregion    // Data Members
    } // class


    /// <summary>
    /// Describes a paged set of another entity type. The constructor fixes its names and starts
    /// Pages as an empty list, while PagesWindow stays null until assigned.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EventTypeSet
    {
        #region Construction and Initialization

        public EventTypeSet()
        {
            NameSpace = "dbo";
            Name = "EventTypes Table";
            EntityName = "EventType";
            _pages = new List<EventTypePage>();
        }

        /// <summary>
        /// A new set uses 15 records per page and 10 pages per block; both feed into CacheKey.
        /// </summary>
        private int _pageSize = 15;

        [DataMember]
        public int PageSize_
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }


        private int _pageBlockSize = 10;

        [DataMember]
        public int PageBlockSize
        {
            get { return _pageBlockSize; }
            set { _pageBlockSize = value; }
        }

        #endregion    // Construction and Initialization


        #region Data Members

        /// <summary>
        /// Has no DataMember attribute, so the data contract serializer does not carry it and a
        /// deserialized set leaves it unset.
        /// </summary>
        public string NameSpace { get; set; }

        [DataMember]
        public string SetKindName { get; set; }


        [DataMember]
        public string Name { get; set; }


        [DataMember]
        public string EntityName { get; set; }


        private bool _doesSetExist = false;

        [DataMember]
        public bool DoesSetExist
        {
            get { return _doesSetExist; }
            set { _doesSetExist = value; }
        }


        private bool _syncTimeStampFieldExist = false;

        [DataMember]
        public bool HasSyncTimeStampField
        {
            get { return _syncTimeStampFieldExist; }
            set { _syncTimeStampFieldExist = value; }
        }


        private long _entityCount = 0;

        [DataMember]
        public long EntityCount
        {
            get { return _entityCount; }
            set { _entityCount = value; }
        }


        [DataMember]
        public string SetFilter { get; set; }


        [DataMember]
        public List<QToken> Sorters { get; set; }


        List<EventTypePage> _pages;

        [DataMember]
        public List<EventTypePage> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }


        List<EventTypePage> _pagesWindow;

        [DataMember]
        public List<EventTypePage> PagesWindow
        {
            get { return _pagesWindow; }
            set { _pagesWindow = value; }
        }


        /// <summary>
        /// Joins page size, block size and filter with dots: the defaults with no filter give
        /// "15.10.", and filter "x" gives "15.10.x". Sorters are not part of the key.
        /// </summary>
        public string CacheKey
        {
            get { return PageSize_ + "." + PageBlockSize + "." + ((SetFilter == null) ? "" : SetFilter); }
        }

        #endregion    // Data Members
    } // class

    /// <summary>
    /// Has the same shape as the share-circle page block, but holds pages of the other entity type.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EventTypePageBlock
    {
        #region Data Members

        private long _totalEntities = 0;

        [DataMember]
        public long TotalEntities
        {
            get { return _totalEntities; }
            set { _totalEntities = value; }
        }


        private long _totalPages = 0;

        [DataMember]
        public long TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }


        private int _blockCount = 0;

        [DataMember]
        public int BlockCount
        {
            get { return _blockCount; }
            set { _blockCount = value; }
        }


        [DataMember]
        public bool IsLastBlock { get; set; }


        [DataMember]
        public EventTypePage[] Pages { get; set; }

        #endregion    // Data Members
    } // class
} // namespace
