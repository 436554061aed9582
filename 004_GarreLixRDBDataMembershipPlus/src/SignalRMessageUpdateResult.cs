/*
 * Reports the result of updating a SignalRMessage as a data contract, pairing two integer status
 * codes with the updated item and a conflicting item; EntityInfo renders the updated item for
 * display.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus {
    /// <summary>
    /// A class that represents the update data for a SignalRMessage.
    /// </summary>
    [Serializable,DataContract]
    public class SignalRMessageUpdateResult : IUpdateResult {
        /// <summary>
        /// Both references begin null; EntityInfo reads only the updated item.
        /// </summary>
        SignalRMessage _updatedItem=null;
        SignalRMessage _conflictItem=null;


        #region public Properties of SignalRMessageUpdateResult class

        [DataMember]
        public int OpStatus {
            get { return _opStatus; }
            set { _opStatus = value; }
        }
        [DataMember]
        public int RelatedOpStatus {
            get { return _relatedOpStatus; }
            set { _relatedOpStatus = value; }
        }
        [DataMember]
        public SignalRMessage UpdatedItem {
            get { return _updatedItem; }
            set { _updatedItem = value; }
        }
        [DataMember]
        public SignalRMessage ConflictItem {
            get { return _conflictItem; }
            set { _conflictItem = value; }
        }
        #endregion

        #region private data fields of SignalRMessageUpdateResult class
        
        /// <summary>
        /// Status codes default to 0 until a caller assigns them.
        /// </summary>
        int _opStatus = 0;
        int _relatedOpStatus = 0;
        #endregion


        #region IUpdateResult Interface Implementations

        public string EntityInfo {
          get {
            // Uses SignalRMessage.ToString, which lists ID, a hex dump of MesssageData, TimeStamp
            // and ApplicationID; without an updated item the text is NULL.
            return UpdatedItem == null ? "NULL" : UpdatedItem.ToString();
          }
        }

        #endregion
    }
}
