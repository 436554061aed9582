/*
 * Groups several SignalRMessagePage objects into a serializable block, with totals for entities
 * and pages across the whole set and a flag marking the final block.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
  [Serializable, DataContract]
  public class SignalRMessagePageBlock
  {
    /*
     * Private fields of SignalRMessagePageBlock class
     */
    long _totalEntities=0;
    long _totalPages=0;
    /// <summary>
    /// BlockCount is an int while the entity and page totals are longs, so the totals can exceed
    /// int range.
    /// </summary>
    int _blockCount=0;
    bool _isLastBlock;
    SignalRMessagePage[] _pages;

    /*
     * public Properties of SignalRMessagePageBlock class
     */
    [DataMember]
    public long TotalEntities { get { return _totalEntities; } set { _totalEntities = value; } }
    [DataMember]
    public long TotalPages { get { return _totalPages; } set { _totalPages = value; } }
    [DataMember]
    public int BlockCount { get { return _blockCount; } set { _blockCount = value; } }
    [DataMember]
    public bool IsLastBlock { get { return _isLastBlock; } set { _isLastBlock = value; } }
    [DataMember]
    public SignalRMessagePage[] Pages { get { return _pages; } set { _pages = value; } }
  }
}
