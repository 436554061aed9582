/*
 * Carries one batch of communication constraint sets together with a total count and a next-page
 * id; it has no logic beyond get and set.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable, DataContract]
    public class CommunicationSetConstraintsColl
    {
        /// <summary>
        /// Set independently of AvailableOnes; nothing here sums their ItemCount values into it.
        /// </summary>
        private long _allCounts = 0;
        [DataMember]
        public long AllCounts
        {
            get { return _allCounts; }
            set { _allCounts = value; }
        }

        private string _nextPageId = null;
        [DataMember]
        public string NextPageId
        {
            get { return _nextPageId; }
            set { _nextPageId = value; }
        }

        private CommunicationSetConstraints[] _availableOnes = null;
        [DataMember]
        public CommunicationSetConstraints[] AvailableOnes
        {
            get { return _availableOnes; }
            set { _availableOnes = value; }
        }
    }
}
