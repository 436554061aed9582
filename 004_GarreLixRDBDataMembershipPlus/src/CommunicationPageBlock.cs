/*
 * Bundles an array of CommunicationPage objects with totals for the whole result set, for transfer
 * as one data contract. Every member is a plain stored value. Nothing here computes the totals or
 * checks them against the pages array, so the code that fills a block must keep them consistent
 * itself.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
 
namespace GarreLix.RDB.Data.MembershipPlus
{
    #region Data Contract - CommunicationPage
        [Serializable]
        [DataContract]
        public class CommunicationPageBlock
        {
            /// <summary>
            /// The entity and page totals are long while BlockCount is int. All three read 0 until
            /// they are assigned.
            /// </summary>
            private long _totalEntities = 0;
            private long _totalPages = 0;
            private int _blockCount = 0;
            /// <summary>
            /// Defaults to false, so a block is marked last only when it is set explicitly.
            /// </summary>
            private bool _isLastBlock;
            /// <summary>
            /// Null until Pages is assigned. No length is enforced and none is tied to BlockCount
            /// or TotalPages.
            /// </summary>
            private CommunicationPage[] _pages;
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
                public CommunicationPage[] Pages
                {
                    get {return _pages;}
                    set {_pages = value;}
                }
                #endregion
        }
        #endregion  
}
