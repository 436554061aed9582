/*
 * Describes one page of Communication records for data contract serialization. A page holds its
 * zero-based index, its first and last items, a last-page flag and its item list. The page number
 * is worked out from the index rather than stored. The item list is left out of the contract, so a
 * serialized page carries its bounds but not its contents.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Collections.Generic;
 
namespace GarreLix.RDB.Data.MembershipPlus
{
    #region Data Contract - CommunicationPage
        
        [Serializable]
        [DataContract]
        public class CommunicationPage
        {   
            #region Fields
                /// <summary>
                /// Zero-based position of the page. The constructor always overwrites this initial
                /// 0.
                /// </summary>
                private int _index = 0;
                private Communication _firstItem;
                private Communication _lastItem;
                private bool _isLastPage;
                /// <summary>
                /// Stays null until Items is assigned, because nothing in this class creates the
                /// list.
                /// </summary>
                private List<Communication> _pageItems;
            #endregion  
 
            #region Constructor
                /// <summary>
                /// This is the only constructor, so every page built in code gets its index up
                /// front.
                /// </summary>
                public CommunicationPage(int idx)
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
                        // Gives a one-based number as text: an index of 0 gives "1", and an index
                        // of 4 gives "5".
                        return (Index_ + 1).ToString();
                    }
                    // The body is empty, so any value assigned here, including one a deserializer
                    // reads back, is dropped. The number is always recomputed from Index_.
                    set
                    {
                    }
                }            
                
                [DataMember]
                public Communication FirstItem
                {
                    get {return _firstItem;}
                    set {_firstItem = value;}
                }
                [DataMember]
                public Communication LastItem
                {
                    get {return _lastItem;}
                    set {_lastItem = value;}
                }
                [DataMember]
                public bool IsLastPage 
                {
                    // Defaults to false until a caller sets it.
                    get {return _isLastPage;}
                    set {_isLastPage = value;}
                }
                /// <summary>
                /// Has no DataMember attribute, so data contract serialization leaves the list out.
                /// Only FirstItem and LastItem describe the page's contents on the wire.
                /// </summary>
                public List<Communication> Items 
                {
                    get {return _pageItems;}
                    set {_pageItems = value;}
                }
            #endregion    
        }
        #endregion  
}
