/*
 * Carries an array of SignalRHostStateSetConstraints together with an overall count and a
 * next-page identifier string, all held as plain serializable state.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[Serializable]
	[DataContract]
	public class SignalRHostStateSetConstraintsColl
	{
		private long _allCounts;
		private string _nextPageId;
		/// <summary>
		/// Null until it is assigned. AllCounts is stored separately and is not taken from this
		/// array's length.
		/// </summary>
		private SignalRHostStateSetConstraints[] _availableOnes;

		[DataMember]
		public long AllCounts { get => this._allCounts; set => this._allCounts = value; }
		[DataMember]
		public string NextPageId { get => this._nextPageId; set => this._nextPageId = value; }
		[DataMember]
		public SignalRHostStateSetConstraints[] AvailableOnes { get => this._availableOnes; set => this._availableOnes = value; }
	}
}
