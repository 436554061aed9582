/*
 * Wraps one batch of available announcement set constraints with an overall count and a string
 * identifier for the next batch.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable,DataContract]
    public class AnnouncementSetConstraintsColl
    {
        /// <summary>
        /// Total count reported alongside the batch, held separately from the length of
        /// AvailableOnes.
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

        /// <summary>
        /// Null until assigned; empty and null batches are both possible.
        /// </summary>
        private AnnouncementSetConstraints[] _availableOnes = null;
        [DataMember]
        public AnnouncementSetConstraints[] AvailableOnes
        {
            get { return _availableOnes; }
            set { _availableOnes = value; }
        }

    }    
}
