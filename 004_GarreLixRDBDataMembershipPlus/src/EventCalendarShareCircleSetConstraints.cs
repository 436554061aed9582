using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    // --------------------------- Set Constraints -----------------------------

    [System.Serializable]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class EventCalendarShareCircleSetConstraints
    {
        #region Constraint related methods

        /// <summary>
        /// Does the EventCalendarShareCircle has a CacheKey that represents
        /// a logical box that containts fixed element characteristics.
        /// </summary>
        public string CacheKey        //!dko
        {
            get
            {
                // Built once from the two key wrappers and then cached; replacing a wrapper later
                // does not change the key. A missing wrapper contributes an empty part, e.g. "3__"
                // when only the assoc type is set.
                if (_cacheKey == null)
                    _cacheKey = (AssocTypeIDWrap != null ? AssocTypeIDWrap.CacheKey : "") + "_" + (EventIDWrap != null ? EventIDWrap.CacheKey : "") + "_";
                return _cacheKey;
            }
        } //!dkp
        private string _cacheKey = null; //!dkp

        /// <summary>
        /// Gets or sets the assoc_type.
        /// </summary>
        [DataMember]
        public ForeignKeyData<System.Int32> AssocTypeIDWrap { get => _assocTypeIDWrap; set => _assocTypeIDWrap = value; }
        ForeignKeyData<System.Int32> _assocTypeIDWrap;

        /// <summary>
        /// Gets or sets the event_key.
        /// </summary>
        [DataMember]
        public ForeignKeyData<string> EventIDWrap { get => _eventIDWrap; set => _eventIDWrap = value; }
        ForeignKeyData<string> _eventIDWrap;
        
        /// <summary>
        /// The max count of items that expected to be returned.
        /// </summary>
        [DataMember]
        public Int32 ItemCount { get => _itemCount; set => _itemCount = value; }
        Int32 _itemCount;
        #endregion

        /// <summary>
        /// Compares only key values; ItemCount is ignored. Throws if either side has a null wrapper
        /// or constraints itself is null.
        /// </summary>
        public bool IsTheSameAs(EventCalendarShareCircleSetConstraints constraints)
        {
            // For the string key, == on KeyValue is a value comparison only if the wrapper's
            // KeyValue is typed as string.
            return (this.AssocTypeIDWrap.KeyValue == constraints.AssocTypeIDWrap.KeyValue && 
                    this.EventIDWrap.KeyValue == constraints.EventIDWrap.KeyValue);
        }
    }
}
