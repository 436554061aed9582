using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using GarreLix.RDB;
using GarreLix.RDB.Data.MembershipPlus;


namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Filter values that select one user-detail set, by application id and user id.
	/// </summary>
	[DataContract]
	[Serializable]
	public class UserDetailSetConstraints
	{
		#region Private Properties

		private ForeignKeyData<string> _ApplicationIDWrap = null;
		private ForeignKeyData<string> _UserIDWrap = null;
		private int _ItemCount = 0;
		private string _cacheKey = null;

		#endregion Private Properties

		#region Construction and Destruction

        public UserDetailSetConstraints()
        {
        }

		#endregion Construction and Destruction

		[DataMember]
		public ForeignKeyData<string> ApplicationIDWrap
		{
		    get { return _ApplicationIDWrap; }
		    set { _ApplicationIDWrap = value; }
		}

		[DataMember]
		public ForeignKeyData<string> UserIDWrap
		{
		    get { return _UserIDWrap; }
		    set { _UserIDWrap = value; }
		}

		public string CacheKey
		{
			get 
			{
                // Cached on first read; later changes to either wrap do not change the key.
                // Example: "app1_user7_" when both wraps are set, "__" when both are null.
                if (_cacheKey == null)
                	_cacheKey =
					    (ApplicationIDWrap != null ? ApplicationIDWrap.CacheKey : "")
					  +"_"
					  + (UserIDWrap != null ? UserIDWrap.CacheKey : "")
					  +"_"
					    ;
				return _cacheKey;
			}
		}

		/// <summary>
		/// It is only a helper data member, so mostly it should not need to
		/// be persisted into databases for example, so the database column
		/// will not exist for this data member.
		/// </summary>
		[DataMember]
		public int ItemCount
		{
			get { return _ItemCount; }
			set { _ItemCount = value; }
		}
		
		public bool IsTheSameAs(UserDetailSetConstraints constraints)
		{
			// Throws when either side, or either side's wraps, are null.
			return  this.ApplicationIDWrap.KeyValue == constraints.ApplicationIDWrap.KeyValue
			     && this.UserIDWrap.KeyValue == constraints.UserIDWrap.KeyValue
			    ;
		}
	}

	/// <summary>
	/// Makes it easy to process a large collection of constrains like UserDetailSetConstraints.
	/// </summary>
	[DataContract]
	[Serializable]
	public class UserDetailSetConstraintsColl
	{
	    /// <summary>
	    /// AvailableOnes is the current page; NextPageId is used for fetching the next one.
	    /// </summary>
	    private long _AllCounts = 0;
	    private string _NextPageId = null;
	    private UserDetailSetConstraints[] _AvailableOnes = null;

		[DataMember]
		public long AllCounts
		{
		    get { return _AllCounts; }
		    set { _AllCounts = value; }
		}

		[DataMember]
		public string NextPageId
		{
		    get { return _NextPageId; }
		    set { _NextPageId = value; }
		}

		[DataMember]
		public UserDetailSetConstraints[] AvailableOnes
		{
		    get { return _AvailableOnes; }
		    set { _AvailableOnes = value; }
		}
	}
}
