/*
 * Holds one page of SignalRMessage entities for paged listing: its zero-based index, first and
 * last items, a last-page flag and the item list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
  [Serializable, DataContract]
  public class SignalRMessagePage
  {
    /*
     * private fields for storing the data
     */
    int _index=0;
    SignalRMessage _firstItem;
    SignalRMessage _lastItem;
    bool _isLastPage;
    List<SignalRMessage> _items;

    /*
     * The constructor
     */
    public SignalRMessagePage(int idx)
    {
      _index = idx;
    }

    /*
     * public Properties
     */
    [DataMember]
    public int Index_ { get { return _index; } set { _index = value; } }
    /// <summary>
    /// One-based string form of Index_, so index 0 gives "1"; the setter discards any value, so
    /// this always follows Index_.
    /// </summary>
    [DataMember]
    public string PageNumber { get { return (Index_ + 1).ToString(); } set { } }
    [DataMember]
    public SignalRMessage FirstItem { get { return _firstItem; } set { _firstItem = value; } }
    [DataMember]
    public SignalRMessage LastItem { get { return _lastItem; } set { _lastItem = value; } }
    [DataMember]
    public bool IsLastPage { get { return _isLastPage; } set { _isLastPage = value; } }
    /// <summary>
    /// Has no DataMember attribute, so data-contract serialization leaves the items out and only
    /// FirstItem and LastItem travel.
    /// </summary>
    public List<SignalRMessage> Items { get { return _items; } set { _items = value; } }
  }
}
