/*
 * Carries the outcome of an update to a Communication as a data contract. It holds two integer
 * status codes, the item as updated and a conflicting item. It also offers a read-only text
 * summary of the updated item for logging or display.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
 
namespace GarreLix.RDB.Data.MembershipPlus
{
    #region Data Contract 
        
        [Serializable]
        [DataContract]
        public class CommunicationUpdateResult : IUpdateResult
        {
            /// <summary>
            /// Both status codes start at 0. Nothing in this class gives any value a meaning or
            /// checks its range.
            /// </summary>
            private int _opStatus = 0;
            private int _relatedOpStatus = 0;
            /// <summary>
            /// Either item may stay null, because no member here requires one to be set.
            /// </summary>
            private Communication _updatedItem;
            private Communication _conflictItem;

            [DataMember]
            public int OpStatus
            {
                get
                {
                    return _opStatus;
                }
                set
                {
                    _opStatus = value;
                }
            }
            [DataMember]
            public int RelatedOpStatus
            {
                get
                {
                    return _relatedOpStatus;
                }
                set
                {
                    _relatedOpStatus = value;
                }
            }
            [DataMember]
            public Communication UpdatedItem
            {
                get {return _updatedItem;}
                set {_updatedItem = value;}
            }
            [DataMember]
            public Communication ConflictItem
            {
                get {return _conflictItem;}
                set {_conflictItem = value;}
            }
            /// <summary>
            /// Read-only and without DataMember, so it is not sent with the contract. It returns
            /// the literal "NULL" when UpdatedItem is null instead of throwing; otherwise it
            /// returns UpdatedItem's own ToString() result.
            /// </summary>
            public string EntityInfo
            {
                get 
                {
                    return (UpdatedItem == null) ? "NULL" : UpdatedItem.ToString();
                }
            }
        }   
        #endregion  
}
