/*
 * Data contracts for moving EventCalendar paging data and CommunicationType update outcomes across
 * a WCF boundary. EventCalendarSet describes a table view: its names, page and block sizes,
 * filter, sorters and page lists. EventCalendarPageBlock groups EventCalendarPage objects with
 * overall entity and page totals. Each page carries its first and last items.
 * EventCalendarSetConstraints holds five foreign-key wrappers and derives a cache key from them.
 */
namespace GarreLix.RDB.Data.MembershipPlus {
  using System;
  using System.Runtime.Serialization;
  using System.Web;
  using System.Security.Cryptography;
  using System.ServiceModel;
  using System.ServiceModel.Web;
  using System.Collections.Generic;
  using System.CodeDom.Compiler;
  using System.Resources;
  using System.Runtime.CompilerServices;
  using System.ComponentModel.DataAnnotations;

  [global::System.Serializable()]
  [DataContract()]
  public class CommunicationTypeUpdateResult : IUpdateResult {
	  /// <summary>
	  /// Both status codes start at zero until the update code sets them.
	  /// </summary>
	  private int _opStatus = 0;
	  private int _relatedOpStatus = 0;
	  private CommunicationType _UpdatedItem;
	  private CommunicationType _ConflictItem;
	  [DataMember()] public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }
	  [DataMember()] public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }
	  [DataMember()] 
	  public CommunicationType UpdatedItem { get { return _UpdatedItem;} set { _UpdatedItem = value; } }
	  [DataMember()] 
	  public CommunicationType ConflictItem { get { return _ConflictItem;} set { _ConflictItem = value; } }
	    /// <summary>
	    /// Not a DataMember, so it is computed locally and never serialized; it yields "NULL" when
	    /// there is no updated item.
	    /// </summary>
	    public string EntityInfo { get { return UpdatedItem == null ? "NULL" : UpdatedItem.ToString();} }
	  }

  [global::System.Serializable()]
  [DataContract()]
  public class EventCalendarSetConstraints {
	  /// <summary>
	  /// Null means the key has not been built yet; once built it is reused, so later changes to
	  /// the wrappers do not change CacheKey.
	  /// </summary>
	  private string _cacheKey = null;
	  [DataMember()] 
	  public ForeignKeyData<string> ApplicationIDWrap { get; set; }
	  [DataMember()] 
	  public ForeignKeyData<string> CreatedUserIDWrap { get; set; }
	  [DataMember()] 
	  public ForeignKeyData<int?> EventTypeIDWrap { get; set; }
	  [DataMember()] 
	  public ForeignKeyData<string> GroupIDWrap { get; set; }
	  [DataMember()] 
	  public ForeignKeyData<string> UserIDWrap { get; set; }
	  [DataMember()] public int ItemCount { get; set; }
	  /// <summary>
	  /// CacheKey joins each wrapper's key with a trailing underscore, using an empty string for a
	  /// null wrapper, so with all five null it is "_____". IsTheSameAs compares KeyValue pairwise
	  /// and needs all five wrappers non-null on both objects; a missing wrapper throws
	  /// NullReferenceException rather than returning false.
	  /// </summary>
	  public string CacheKey {get {if (_cacheKey == null) {_cacheKey = (ApplicationIDWrap == null ? "" : ApplicationIDWrap.CacheKey) +"_"+ (CreatedUserIDWrap == null ? "" : CreatedUserIDWrap.CacheKey) +"_"+ (EventTypeIDWrap == null ? "" : EventTypeIDWrap.CacheKey) +"_"+ (GroupIDWrap == null ? "" : GroupIDWrap.CacheKey) +"_"+ (UserIDWrap == null ? "" : UserIDWrap.CacheKey) +"_";}return _cacheKey;}}public bool IsTheSameAs (EventCalendarSetConstraints constraints) {return (ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue      &&     CreatedUserIDWrap.KeyValue == constraints.CreatedUserIDWrap.KeyValue      &&     EventTypeIDWrap.KeyValue == constraints.EventTypeIDWrap.KeyValue      &&     GroupIDWrap.KeyValue == constraints.GroupIDWrap.KeyValue      &&     UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue);}
  }

  [global::System.Serializable()]
  [DataContract()]
  public class EventCalendarSetConstraintsColl {
	  /// <summary>
	  /// NextPageId is a string whose format is set by whatever code fills it.
	  /// </summary>
	  [DataMember()] public long AllCounts { get; set; }
	  [DataMember()] public string NextPageId { get; set; }
	  [DataMember()] 
	  public EventCalendarSetConstraints[] AvailableOnes { get; set; }
	  }

  [global::System.Serializable()]
  [DataContract()]
  public class EventCalendarSet {
	  private string[] _EventStatusValues = null;
	  private string _NameSpace;
	  /// <summary>
	  /// The setter discards its value, so serialized status lists are ignored and the getter
	  /// always supplies the four fixed values, filling them on first read.
	  /// </summary>
	  [DataMember()] public string[] EventStatusValues {get {if (_EventStatusValues == null) {_EventStatusValues = new string[] {"Booked", "Allocated", "Finished", "Closed"};}return _EventStatusValues;}set {}}
	  private string _SetKindName;
	  private string _Name;
	  private string _EntityName;
	  private bool _doesSetExist = false;
	  /// <summary>
	  /// Paging defaults: 15 items per page and 10 pages per block.
	  /// </summary>
	  private int _pageSize = 15;
	  private int _pageBlockSize = 10;
	  private bool _syncTimeStampFieldExist = false;
	  private long _entityCount = (long) 0;
	  private string _SetFilter;
	  private List<QToken> _Sorters;
	  private List<EventCalendarPage> _pages;
	  private List<EventCalendarPage> _pagesWindow;
	  /// <summary>
	  /// DataContractSerializer does not run constructors or field initializers, so these defaults
	  /// apply only to instances created in code. Sorters and PagesWindow start null here.
	  /// </summary>
	  public EventCalendarSet() {
		  NameSpace = "dbo";
		  Name = "EventCalendar Table";
		  EntityName = "EventCalendar";
		  _pages = new List<EventCalendarPage>();
	  }
	  [DataMember()] public int PageSize_ { get { return _pageSize; } set { _pageSize = value; } }
	  [DataMember()] public int PageBlockSize { get { return _pageBlockSize; } set { _pageBlockSize = value; } }
	  /// <summary>
	  /// Not a DataMember, so the "dbo" default is lost on a deserialized copy.
	  /// </summary>
	  public string NameSpace { get {return _NameSpace;} set {_NameSpace = value;} }
	  [DataMember()] 
	  public string SetKindName { get {return _SetKindName;} set {_SetKindName = value;} }
	  [DataMember()] 
	  public string Name { get {return _Name;} set {_Name = value;} }
	  [DataMember()] 
	  public string EntityName { get {return _EntityName;} set {_EntityName = value;} }
	  [DataMember()] 
	  public bool DoesSetExist { get { return _doesSetExist; } set { _doesSetExist = value; } }
	  [DataMember()] 
	  public bool HasSyncTimeStampField { get { return _syncTimeStampFieldExist; } set { _syncTimeStampFieldExist = value; } }
	  [DataMember()] public long EntityCount { get { return _entityCount; } set { _entityCount = value; } }
	  [DataMember()] public string SetFilter { get {return _SetFilter;} set {_SetFilter = value;} }
	  [DataMember()] public List<QToken> Sorters { get {return _Sorters;} set {_Sorters = value;} }
	  [DataMember()] 
	  public List<EventCalendarPage> Pages { get { return _pages; } set { _pages = value; } }
	  [DataMember()] 
	  public List<EventCalendarPage> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } }
	  /// <summary>
	  /// Built on every read from page size, block size and filter, so with the defaults and filter
	  /// "x" it is "15.10.x". Sorters are not part of the key.
	  /// </summary>
	  public string CacheKey { get {return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter);} }
  }

  [global::System.Serializable()]
  [DataContract()]
  public class EventCalendarPageBlock {
	  private long _totalEntities = (long) 0;
	  private long _totalPages = (long) 0;
	  /// <summary>
	  /// BlockCount is a plain serialized count that is stored here and never derived from Pages.
	  /// </summary>
	  private int _blockCount = 0;
	  private bool _IsLastBlock;
	  private EventCalendarPage[] _Pages;
	  [DataMember()] public long TotalEntities { get { return _totalEntities; } set { _totalEntities = value; } }
	  [DataMember()] public long TotalPages { get { return _totalPages; } set { _totalPages = value; } }
	  [DataMember()] public int BlockCount { get { return _blockCount; } set { _blockCount = value; } }
	  /// <summary>
	  /// IsLastBlock is a stored flag set by the producer and not derived from the totals.
	  /// </summary>
	  [DataMember()] public bool IsLastBlock {get {return _IsLastBlock;} set {_IsLastBlock = value;}}
	  [DataMember()] 
	  public EventCalendarPage[] Pages {get {return _Pages;} set {_Pages = value;}}
	  }

  [global::System.Serializable()]
  [DataContract()]
  public class EventCalendarPage {
	  private int _index = 0;
	  private EventCalendar _FirstItem;
	  private EventCalendar _LastItem;
	  private bool _IsLastPage;
	  private List<EventCalendar> _Items;
	  /// <summary>
	  /// No parameterless constructor exists, so code that creates a page must pass its zero-based
	  /// index.
	  /// </summary>
	  public EventCalendarPage (int idx) {_index = idx;}
	  [DataMember()] public int Index_ { get { return _index; } set { _index = value; } }
	  /// <summary>
	  /// One-based display form of Index_, so index 0 gives "1"; the setter discards incoming
	  /// values.
	  /// </summary>
	  [DataMember()] public string PageNumber { get {return (Index_+1).ToString();} set {} }
	  [DataMember()] 
	  public EventCalendar FirstItem { get {return _FirstItem;} set {_FirstItem = value;} }
	  [DataMember()] 
	  public EventCalendar LastItem { get {return _LastItem;} set {_LastItem = value;} }
	  [DataMember()] 
	  public bool IsLastPage {get {return _IsLastPage;} set {_IsLastPage = value;}}
	  /// <summary>
	  /// Items has no DataMember, so only FirstItem and LastItem cross the wire.
	  /// </summary>
	  public List<EventCalendar> Items { get {return _Items;} set {_Items = value;} }
  }
  
}
