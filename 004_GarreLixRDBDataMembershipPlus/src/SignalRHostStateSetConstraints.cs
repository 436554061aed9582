/*
 * Describes constraints on a SignalRHostState set through an optional ApplicationID foreign-key
 * wrapper and an item count. A cache key and a sameness test are both derived from that wrapper.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[Serializable]
	[DataContract]
	public class SignalRHostStateSetConstraints
	{
		private String _cacheKey = null;
		private ForeignKeyData<String> _applicationIDWrap;
		private int _itemCount;

		public SignalRHostStateSetConstraints()
		{
		}

		public string CacheKey
		{
			get
			{
				// Built on the first read and reused afterwards, so ApplicationIDWrap must be set
				// before CacheKey is read. A null wrapper gives "_"; otherwise the key is the
				// wrapper's key followed by "_".
				if (this._cacheKey == null)
					this._cacheKey = ((this.ApplicationIDWrap != null) ? this.ApplicationIDWrap.CacheKey : "") + "_";

				return this._cacheKey;
			}
		}

		[DataMember]
		public ForeignKeyData<String> ApplicationIDWrap { get => this._applicationIDWrap; set => this._applicationIDWrap = value; }
		[DataMember]
		public int ItemCount { get => this._itemCount; set => this._itemCount = value; }

		public bool IsTheSameAs(SignalRHostStateSetConstraints constraints)
		{
			// Compares only the ApplicationID key values and ignores ItemCount. Both objects need
			// a non-null ApplicationIDWrap.
			return (this.ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue);
		}
	}
}
