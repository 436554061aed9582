/*
 * Data contracts for query building and entity trees, plus one formatting helper. QToken describes
 * one query token, TokenOptions offers candidate tokens with hint and quoting flags, and
 * QueryExpresion holds filter and order token lists and derives a cache key from their names.
 * EntityAbs wraps one entity as a tree node with a label, existence flags and a child list created
 * on demand. Utilities.HexDump turns a byte array into comma-separated hex text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [DataContract]
    public class QToken
    {
        private string _tkName;
        /// <summary>
        /// Only the type starts as an empty string. The name and display text start null until they
        /// are set.
        /// </summary>
        private string _tkType = "";
        private string _displayAs;
        private bool _isExternal = false;
        private bool _isEntityAccess = false;
        
        [DataMember]
        public string TkType
        {
            get { return _tkType; }
            set { _tkType = value; }
        }
        
        [DataMember]
        public string TkName
        {
            get { return _tkName; }
            set { _tkName = value; }
        }
        
        [DataMember]
        public string DisplayAs
        {
            get { return _displayAs; }
            set { _displayAs = value; }
        }
        

        [DataMember]
        public bool IsExternal
        {
            get { return _isExternal; }
            set { _isExternal = value; }
        }

        [DataMember]
        public bool IsEntityAccess
        {
            get { return _isEntityAccess; }
            set { _isEntityAccess = value; }
        }
    }
    
    
    [DataContract]
    public class TokenOptions
    {
        private bool _quoteVal = false;
        private string _hint;
        private string _cursorText;
        private bool _canBeClosed;
        /// <summary>
        /// This list is not created by the class, so Options reads null until it is assigned.
        /// </summary>
        private List<QToken> _options;
        
        [DataMember]
        public string Hint
        {
            get { return _hint; }
            set { _hint = value; }
        }
        
        /// <summary>
        /// CurrentExpr is backed by _cursorText. Its serialized name is CurrentExpr, not the
        /// field's name.
        /// </summary>
        [DataMember]
        public string CurrentExpr
        {
            get { return _cursorText; }
            set { _cursorText = value; }
        }
        
        [DataMember]
        public bool QuoteVal
        {
            get { return _quoteVal; }
            set { _quoteVal = value; }
        }
        
        [DataMember]
        public bool CanBeClosed
        {
            get { return _canBeClosed; }
            set { _canBeClosed = value; }
        }
        
        [DataMember]
        public List<QToken> Options
        {
            get { return _options; }
            set { _options = value; }
        }
    }
    
    [DataContract]
    public class QueryExpresion
    {
        private List<QToken> _filterTokens;
        private List<QToken> _orderTokens;
        
        [DataMember]
        public List<QToken> FilterTks
        {
            get { return _filterTokens; }
            set { _filterTokens = value; }
        }
        
        [DataMember]
        public List<QToken> OrderTks
        {
            get { return _orderTokens; }
            set { _orderTokens = value; }
        }
        /// <summary>
        /// Not a DataMember, so the key is not serialized and is rebuilt on every read. Each token
        /// name is followed by a colon, filter tokens first and then order tokens. For example,
        /// filters "a" and "b" with order "c" give "a:b:c:". Null or empty lists add nothing, so an
        /// expression with no tokens gives "". A token with a null name adds just ":".
        /// </summary>
        public string CacheKey
        {
            get
            {
                string toReturn = "";

                if (FilterTks != null)
                    foreach (QToken fTk in FilterTks) toReturn += fTk.TkName + ":";

                if (OrderTks != null)
                    foreach (QToken oTk in OrderTks) toReturn += oTk.TkName + ":";

                return toReturn;
            }
        }

    }
    
    
    [DataContract]
    public class EntityAbs<EType> where EType : class, IDbEntity
    {
        private EType _dataBehind = default(EType);
        private string _nodeLabel;
        private bool _parentExists;
        private bool _childExists;
        private bool _isChildsLoaded = false;
        private List<EntityAbs<EType>> _childEntities = null;
        /// <summary>
        /// The constructor sets DistinctString to null before reading it back. NodeLabel therefore
        /// gets whatever the entity's getter returns after that reset. A null data argument gives
        /// an empty label and a null DataBehind.
        /// </summary>
        public EntityAbs(EType data)
        {
            _dataBehind = data;
            if (data != null) data.DistinctString = null;
            NodeLabel = data != null ? data.DistinctString : "";

        }

        [DataMember]
        public string NodeLabel
        {
            get { return _nodeLabel; }
            set
            {
                _nodeLabel = value;
            }
        }

        [DataMember]
        public EType DataBehind
        {
            get { return _dataBehind; }
            set { _dataBehind = value; }
        }
        
        [DataMember]
        public bool ParentExists
        {
            get { return _parentExists; }
            set { _parentExists = value; }
        }
        
        [DataMember]
        public bool ChildExists
        {
            get { return _childExists; }
            set { _childExists = value; }
        }
        
        [DataMember]
        public bool IsChildsLoaded
        {
            get { return _isChildsLoaded; }
            set { _isChildsLoaded = value; }
        }
        [DataMember]
        public List<EntityAbs<EType>> ChildEntities
        {
            // Read-time creation means ChildEntities never returns null. Adding children here does
            // not change ChildExists or IsChildsLoaded, which callers set separately.
            get { if(_childEntities == null) _childEntities = new List<EntityAbs<EType>>(); return _childEntities; }
            set { _childEntities = value; }
        }       

    }

    public class Utilities
    {
        /// <summary>
        /// Writes each byte as two lowercase hex digits, separated by commas. For example, {10,
        /// 255} gives "0a,ff". An empty array gives "", and a null array throws on buf.Length.
        /// </summary>
        public static string HexDump(byte[] buf)
        {
            string dump = "";
            for (int i = 0; i < buf.Length; i++)
            {
                string h = buf[i].ToString("x");
                // The "x" format gives a single digit for values below 16, such as 10 becoming
                // "a", so a leading zero is added to keep two digits.
                if (h.Length == 1) h = "0" + h + ",";
                else h += ",";
                dump += h;
            }

            // Every byte adds a trailing comma, so the final one is trimmed off.
            return dump.TrimEnd(',');
        }
    }
}
