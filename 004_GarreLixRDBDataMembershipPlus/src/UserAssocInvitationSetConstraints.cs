/*
 * Holds two optional foreign-key filters, one on the inviting user and one on the invited user,
 * plus a match count, as a data contract. CacheKey joins the wraps' own keys into a string that is
 * built once and then kept. IsTheSameAs compares the two key values pairwise.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Filter constraints for user association invitations by inviting and invited user, with the
    /// number of items that match.
    /// </summary>
    [Serializable, DataContract]
    public class UserAssocInvitationSetConstraints
    {
        private string _cacheKey = null;
        public string CacheKey
        {
            get
            {
                // Built on the first read from the wraps as they are then and never rebuilt, so
                // set both wraps first; with only ToUserIDWrap null, the key ends in "__".
                if (_cacheKey == null)
                {
                    _cacheKey = (FromUserIDWrap != null ? FromUserIDWrap.CacheKey : "") + "_" +
                                (ToUserIDWrap != null ? ToUserIDWrap.CacheKey : "") + "_";
                }
                return _cacheKey;
            }
        }

        private ForeignKeyData<string> _fromUserIDWrap = null;
        [DataMember]
        public ForeignKeyData<string> FromUserIDWrap
        {
            get { return _fromUserIDWrap; }
            set { _fromUserIDWrap = value; }
        }

        private ForeignKeyData<string> _toUserIDWrap = null;
        [DataMember]
        public ForeignKeyData<string> ToUserIDWrap
        {
            get { return _toUserIDWrap; }
            set { _toUserIDWrap = value; }
        }

        private int _itemCount = 0;
        [DataMember]
        public int ItemCount
        {
            get { return _itemCount; }
            set { _itemCount = value; }
        }

        /// <summary>
        /// Compares only the key values; ItemCount is ignored.
        /// </summary>
        public bool IsTheSameAs(UserAssocInvitationSetConstraints constraints)
        {
            // Needs all four wraps set, on this object and on the argument, because each KeyValue
            // is read directly.
            return FromUserIDWrap.KeyValue == constraints.FromUserIDWrap.KeyValue &&
                   ToUserIDWrap.KeyValue == constraints.ToUserIDWrap.KeyValue;
        }
    }
}
