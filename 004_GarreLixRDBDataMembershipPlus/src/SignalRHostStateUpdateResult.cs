/*
 * Carries the outcome of an update to a SignalRHostState as a data contract: two integer status
 * codes, the updated item and a conflicting item, with EntityInfo giving a printable form of the
 * updated item.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus {
  /// <summary>
  /// A class that represents the update data for a SignalRHostState.
  /// </summary>
  [Serializable, DataContract]
  public class SignalRHostStateUpdateResult:IUpdateResult
  {
    /// <summary>
    /// Both item references start null until a caller assigns them.
    /// </summary>
    SignalRHostState _updatedItem=null;
    SignalRHostState _conflictItem = null;

    #region public Properties of SignalRHostStateUpdateResult class

    [DataMember]
    public int OpStatus { get { return _opStatus; } set { _opStatus = value; } }
    [DataMember]
    public int RelatedOpStatus { get { return _relatedOpStatus; } set { _relatedOpStatus = value; } }
    [DataMember]
    public SignalRHostState UpdatedItem { get { return _updatedItem; } set { _updatedItem = value; } }
    [DataMember]
    public SignalRHostState ConflictItem { get { return _conflictItem; } set { _conflictItem = value; } }
    #endregion

    #region private data fields of SignalRHostStateUpdateResult class

    int _opStatus = 0;
    int _relatedOpStatus = 0;
    #endregion


    #region IUpdateResult Interface Implementations

    public string EntityInfo {
      get {
        // Falls back to the literal NULL when no updated item is set, instead of calling ToString
        // on a null reference.
        return UpdatedItem == null ? "NULL" : UpdatedItem.ToString();
      }
    }

    #endregion
  }
}
