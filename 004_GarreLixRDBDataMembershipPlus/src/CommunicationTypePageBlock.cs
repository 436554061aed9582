/*
 * Packages an array of CommunicationTypePage objects together with totals for the full result set
 * as a single data contract. All members simply store what they are given. No code here derives
 * the totals or validates them against the pages array, so whoever fills the block is responsible
 * for consistency.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
 
namespace GarreLix.RDB.Data.MembershipPlus
{
    #region Data Contract - CommunicationTypePage
        [Serializable]
        [DataContract]
        public class CommunicationTypePageBlock
        {
            /// <summary>
            /// Totals use long and BlockCount uses int. Each reads 0 until assigned.
            /// </summary>
            private long _totalEntities = 0;
            private long _totalPages = 0;
            private int _blockCount = 0;
            /// <summary>
            /// False by default, so only an explicit assignment marks the final block.
            /// </summary>
            private bool _isLastBlock;
            /// <summary>
            /// Null until assigned. Its length is not checked against BlockCount or TotalPages.
            /// </summary>
            private CommunicationTypePage[] _pages;
            #region Properties
                [DataMember]
                public long TotalEntities
                {
                    get
                    {
                        return _totalEntities;
                    }
                    set
                    {
                        _totalEntities = value;
                    }
                }
                [DataMember]
                public long TotalPages
                {
                    get
                    {
                        return _totalPages;
                    }
                    set
                    {
                        _totalPages = value;
                    }
                }
                [DataMember]
                public int BlockCount
                {
                    get
                    {
                        return _blockCount;
                    }
                    set
                    {
                        _blockCount = value;
                    }
                }
                [DataMember]
                public bool IsLastBlock 
                {
                    get {return _isLastBlock;}
                    set {_isLastBlock = value;}
                }
                [DataMember]
                public CommunicationTypePage[] Pages
                {
                    get {return _pages;}
                    set {_pages = value;}
                }
                #endregion
        }
        #endregion  
}
