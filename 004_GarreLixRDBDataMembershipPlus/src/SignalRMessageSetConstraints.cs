/*
 * Describes one filter over SignalRMessage sets, keyed by an optional application foreign key,
 * along with an item count.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
  [Serializable, DataContract]
  public class SignalRMessageSetConstraints
  {
    /*
     * private fields for storing the data.
     */
    ForeignKeyData<string> _ApplicationIDWrap;
    int _itemCount;
    string _cacheKey = null;

    /*
     * public Properties of this class
     */
    public string CacheKey {
      get {
        // Built once and then kept, so later changes to ApplicationIDWrap do not alter it; with no
        // wrap the key is just "_".
        if (_cacheKey == null)
          _cacheKey = (ApplicationIDWrap == null ? "" : ApplicationIDWrap.CacheKey) + "_";
        return _cacheKey;
      }
      
    }

    [DataMember]
    public ForeignKeyData<string> ApplicationIDWrap { get { return _ApplicationIDWrap; } set { _ApplicationIDWrap = value; } }
    [DataMember]
    public int ItemCount { get { return _itemCount; } set { _itemCount = value; } }

    public bool IsTheSameAs(SignalRMessageSetConstraints constraints) {
      // Compares only the wrapped key values; ItemCount plays no part.
      return ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue;
    }
  }
}
