/*
 * Bundles an array of SignalRMessageSetConstraints with a total count and a NextPageId value, all
 * as data-contract members.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
  [Serializable, DataContract]
  public class SignalRMessageSetConstraintsColl
  {
    /*
     * private fields for storing the data.
     */
    long _allCounts;
    /// <summary>
    /// None of these fields is initialized, so AllCounts starts at 0 and the other two at null
    /// until set.
    /// </summary>
    string _nextPageId;
    SignalRMessageSetConstraints[] _availableOnes;

    
    /*
     * public Properties of this class
     */
    [DataMember]
    public long AllCounts { get { return _allCounts; } set { _allCounts = value; } }
    [DataMember]
    public string NextPageId { get { return _nextPageId; } set { _nextPageId = value; } }
    [DataMember]
    public SignalRMessageSetConstraints[] AvailableOnes { get { return _availableOnes; } set { _availableOnes = value; } }
  }
}
