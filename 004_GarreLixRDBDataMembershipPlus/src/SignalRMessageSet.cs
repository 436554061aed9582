/*
 * Describes a paged view over the SignalRMessages table: paging sizes, existence flags, an entity
 * count, a filter expression, sort tokens and the pages themselves. Pages starts as an empty list,
 * while PagesWindow stays null until assigned. CacheKey combines the paging sizes and the filter,
 * so views with equal settings share one key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus {
  [Serializable, DataContract]
  public class SignalRMessageSet {
    #region the private duata members
    /*
     * private fields for this class
     */
    private List<SignalRMessagePage> _pages = new List<SignalRMessagePage>();
    private List<SignalRMessagePage> _pagesWindow = null;
    string _nameSpace;
    string _setKindName;
    string _name;
    string _entityName;
    /// <summary>
    /// Default paging is 15 entities per page and 10 pages per block until PageSize_ or
    /// PageBlockSize is set.
    /// </summary>
    int _pageSize = 15;
    int _pageBlockSize = 10;
    bool _doesSetExist = false;
    bool _syncTimeStampFieldExist = false;
    long _entityCount = 0;
    string _setFilter;
    List<QToken> _sorters;

    
    #endregion

    #region Constructor
    /// <summary>
    /// Sets the schema to dbo, the display name to "SignalRMessages Table" and the entity name;
    /// SetKindName, SetFilter and Sorters remain null.
    /// </summary>
    public SignalRMessageSet() {
      _nameSpace="dbo";
      _name = "SignalRMessages" + " Table";
      _entityName = "SignalRMessage";
    }
    #endregion

    #region public Properties related to this class
    [DataMember]
    public int PageSize_ { get { return _pageSize; } set { _pageSize = value; } }
    [DataMember]
    public int PageBlockSize { get { return _pageBlockSize; } set { _pageBlockSize = value; } }
    /// <summary>
    /// Unlike its neighbouring data properties, NameSpace has no DataMember, so data-contract
    /// serialization does not carry it.
    /// </summary>
    public string NameSpace { get { return _nameSpace; } set { _nameSpace = value; } }
    [DataMember]
    public string SetKindName { get { return _setKindName; } set { _setKindName = value; } }
    [DataMember]
    public string Name { get { return _name; } set { _name = value; } }
    [DataMember]
    public string EntityName { get { return _entityName; } set { _entityName = value; } }
    [DataMember]
    public bool DoesSetExist { get { return _doesSetExist; } set { _doesSetExist = value; } }

    [DataMember]
    public bool HasSyncTimeStampField { get { return _syncTimeStampFieldExist; } set { _syncTimeStampFieldExist = value; } }
    [DataMember]
    public long EntityCount { get { return _entityCount; } set { _entityCount = value; } }
    [DataMember]
    public string SetFilter { get { return _setFilter; } set { _setFilter = value; } }
    [DataMember]
    public List<QToken> Sorters { get { return _sorters; } set { _sorters = value; } }
    [DataMember]
    public List<SignalRMessagePage> Pages { get { return _pages; } set { _pages = value; } }
    [DataMember]
    public List<SignalRMessagePage> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } }
    public string CacheKey {
      get {
        // With the defaults and no filter the key is "15.10."; with filter F it is "15.10.F".
        // Sorters, EntityCount and the name fields play no part in the key.
        return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter);
      }
    }
    #endregion
  }
}
