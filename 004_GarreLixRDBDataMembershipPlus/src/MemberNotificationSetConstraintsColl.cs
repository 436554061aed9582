/*
 * Carries a set of MemberNotificationSetConstraints entries with an overall count and a string id
 * for the next page. All members are stored as given.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Runtime.Serialization;

    [Serializable, DataContract]
    public class MemberNotificationSetConstraintsColl
    {
        private long _allCounts;
        private string _nextPageId;
        private MemberNotificationSetConstraints[] _availableOnes;

        [DataMember]
        public long AllCounts { get => 
            this._allCounts;
            set => 
                this._allCounts = value;
        }

        [DataMember]
        public string NextPageId { get => 
            this._nextPageId;
            set => 
                this._nextPageId = value;
        }

        /// <summary>
        /// Null until the caller sets it.
        /// </summary>
        [DataMember]
        public MemberNotificationSetConstraints[] AvailableOnes { get => 
            this._availableOnes;
            set => 
                this._availableOnes = value;
        }
    }
}
