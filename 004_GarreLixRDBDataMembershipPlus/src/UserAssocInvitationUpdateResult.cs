using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ComponentModel.DataAnnotations;


namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// This structure will provide the high level service methods to return custom
	/// results, e.g. filling different versions of the updated entity and also
	/// error number etc.
	/// </summary>
	[DataContract]
	[Serializable]
	public class UserAssocInvitationUpdateResult : IUpdateResult
	{
        // command status
		private int _opStatus = 0;	// This should be updated at the end of the operation
		
		/// <summary>
		/// The operation status codes are set by the service; 0 is the initial value.
		/// </summary>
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
		private int _relatedOpStatus = 0; // This should be updated at the end of the operation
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

		UserAssocInvitation _updatedItem;
		[DataMember]
		public UserAssocInvitation UpdatedItem
		{
			get { return _updatedItem; }
			set { _updatedItem = value; }
		}
		
		UserAssocInvitation _conflictItem;
		/// <summary>
		/// Slot for a conflicting version of the entity, alongside the updated one.
		/// </summary>
		[DataMember]
		public UserAssocInvitation ConflictItem
		{
			get { return _conflictItem; }
			set { _conflictItem = value; }
		}

        /// <summary>
        /// The property values sequence of the updated item in the textual format.
        /// </summary>
        public string EntityInfo
        {
			get
			{
			    // "NULL" when no updated item was returned.
			    return UpdatedItem == null ? "NULL" : UpdatedItem.ToString();
			}
		}
	}
}
