/*
 * Describes one page of CommunicationType records for data contract serialization. A page holds
 * its zero-based index, its first and last items, a last-page flag and its item list. The visible
 * page number comes from the index and is never stored. The item list is not part of the contract,
 * so serialized pages carry only their boundary items.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Collections.Generic;
 
namespace GarreLix.RDB.Data.MembershipPlus
{
    #region Data Contract - CommunicationTypePage
        
        [Serializable]
        [DataContract]
        public class CommunicationTypePage
        {   
            #region Fields
                /// <summary>
                /// Zero-based page position. The initial 0 is always replaced by the constructor
                /// argument.
                /// </summary>
                private int _index = 0;
                private CommunicationType _firstItem;
                private CommunicationType _lastItem;
                private bool _isLastPage;
                /// <summary>
                /// Remains null until Items is set, since no member of this class allocates it.
                /// </summary>
                private List<CommunicationType> _pageItems;
            #endregion  
 
            #region Constructor
                /// <summary>
                /// The only constructor, so each page created in code receives its index at
                /// construction.
                /// </summary>
                public CommunicationTypePage(int idx)
                {
                    _index = idx;
                }
            #endregion    
            
            #region Properties
                [DataMember]
                public int Index_
                {
                    get 
                    {
                        return _index;
                    }
                    set
                    {
                        _index = value;
                    }
                }            
                [DataMember]
                public string PageNumber
                {
                    get 
                    {
                        // Converts the index to a one-based string: an index of 0 yields "1", and
                        // an index of 9 yields "10".
                        return (Index_ + 1).ToString();
                    }
                    // The empty body discards whatever is assigned, including a deserialized
                    // value. Reading PageNumber therefore always reflects Index_.
                    set
                    {
                    }
                }            
                
                [DataMember]
                public CommunicationType FirstItem
                {
                    get {return _firstItem;}
                    set {_firstItem = value;}
                }
                [DataMember]
                public CommunicationType LastItem
                {
                    get {return _lastItem;}
                    set {_lastItem = value;}
                }
                [DataMember]
                public bool IsLastPage 
                {
                    // False unless a caller sets it.
                    get {return _isLastPage;}
                    set {_isLastPage = value;}
                }
                /// <summary>
                /// Lacks DataMember, so the list is excluded from data contract serialization. A
                /// receiver sees only FirstItem and LastItem, not the full page.
                /// </summary>
                public List<CommunicationType> Items 
                {
                    get {return _pageItems;}
                    set {_pageItems = value;}
                }
            #endregion    
        }
        #endregion  
}
