/*
 * SortToken wraps a SortNode and links tokens into a sort chain. Each token holds a weak PrevBy
 * link back to its parent and a CurrThenBy link forward to the option chosen after it. The
 * candidate options (ThenBys) are loaded on first use: from the node's own child nodes, copied
 * from a matching ancestor when the node is a CurrTableSortBase, or taken from a repository's sort
 * options for the root set. Selecting a token cuts the chain after it and relinks its ancestors so
 * the chain leads to it. The links are mirrored into the SortNode tree, which ToSql walks along
 * ForwardPath. SortExprCode renders the same path as readable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Caching;
using System.IO;

using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [DataContract]
    public class SortToken
    {
        /// <summary>
        /// Shared sentinel token. _thenBys starts as a one-element array holding it, which means
        /// the options are not loaded yet. ThenBys and IsDataExpanded both test for exactly this
        /// array shape before calling LoadThenBys.
        /// </summary>
        static SortToken _nullVal = new SortToken();
        #region properties
        [DataMember]
        public string Set_ID { get; set; }

        /// <summary>
        /// underlying object that renders
        /// the logical class
        /// </summary>
        public SortNode Node { get { return _node; } }

        /// <summary>
        /// alias for Node.Provider
        /// </summary>
        public QueryGenerator Provider
        {
            // Needs a node; a token made with the parameterless constructor has none, so reading
            // this throws there.
            get { return Node.Provider; }
            set { Node.Provider = value; }
        }

        /// <summary>
        /// the logical object that the selection
        /// engine is manipulating
        /// </summary>
        protected SortNode _node = null;

        /// <summary>
        /// displayed name that renders
        /// the underlying node
        /// </summary>
        string _displayName = null;

        /// <summary>
        /// the index within the parent node
        /// </summary>
        int _index = -1;

        /// <summary>
        /// tagging helper
        /// </summary>
        long _displayWeight = 0;

        /// <summary>
        /// Every token starts ascending. Only the CurrDir setter pushes a direction into the node.
        /// </summary>
        string _currDir = StringResources.Ascending;

        #region FLAGS

        /// <summary>
        /// this a leaf of the object model tree
        /// </summary>
        bool _isEndNode = false;

        /// <summary>
        /// expansion state of the token
        /// </summary>
        bool _isExpaneded = false;

        /// <summary>
        /// "this" node is now selected
        /// </summary>
        bool _isNodeSelected = false;
        #endregion // FLAGS

        /// <summary>
        /// back node parent
        /// (the object model chain of properties)
        /// </summary>
        WeakReference _prevBy = null;

        /// <summary>
        /// the parent token
        /// </summary>
        [DataMember]
        public SortToken PrevBy
        {
            // Because the parent is held weakly, a child never keeps its parent alive. This reads
            // null when no parent was set or the parent was collected.
            get { return !(_prevBy != null && _prevBy.Target != null) ? null : _prevBy.Target as SortToken; }
            // Assigning null still creates a WeakReference, and that reference reads back as null.
            set { _prevBy = new WeakReference(value) ; }
        }

        /// <summary>
        /// the selected next token in the sort chain
        /// </summary>
        SortToken _thenBy = null;

        /// <summary>
        /// alias for _node.CurrThenBy
        /// </summary>
        [DataMember]
        public SortToken CurrThenBy
        {
            // Holds the selected next token; ForwardPath and SortExprCode follow this field.
            get { return _thenBy; }
            set
            {
                // The token link is stored first. The setter then mirrors it into the node tree:
                // entity-access nodes link through Next, other nodes through CurrThenBy. Clearing
                // the link resets both, so no stale node link survives a cleared token link. This
                // requires _node to be set.
                _thenBy = value;
                if (_thenBy != null)
                {
                    if (IsEntityAccess) _node.Next = _thenBy._node;
                    else _node.CurrThenBy = _thenBy._node;
                }
                else
                {
                    // reset tree:
                    _node.CurrThenBy = null;
                    _node.Next = null;
                }
            }
        }

        /// <summary>
        /// those options that qualify for sortlist inclusion
        /// (e.g will list for viewer)
        /// </summary>
        [DataMember]
        public IEnumerable<SortToken> NamedThenBys { get { return ThenBys.OrderByDescending(d => d.DisplayWeight).Where(d => d.IsItemNamed); } }

        /// <summary>
        /// alias: for _node.Next
        /// </summary>
        SortToken[] _thenBys = new SortToken[] { _nullVal };
        [DataMember]
        public SortToken[] ThenBys
        {
            // Loads lazily on first read. If loading leaves the sentinel in place (an unmatched
            // root set ID in loadTopBys), the next read tries again.
            get { if (_thenBys.Length == 1 && _thenBys[0] == _nullVal) LoadThenBys(); return _thenBys; }
        }

        /// <summary>
        /// the path progression from the root
        /// </summary>
        [DataMember]
        public SortToken[] SorterPath
        {
            // The stack pushes this token, then each ancestor. Stack.ToArray returns items in pop
            // order, so the root comes first. Example: for root R, then A, then this token T, the
            // pushes are T, A, R and the result is [R, A, T].
            get
            {
                var path = new Stack<SortToken>();
                path.Push(this);
                for (var i = PrevBy; i != null; i = i.PrevBy)
                {
                    path.Push(i);
                }
                return path.ToArray();
            }
        }

        /// <summary>
        /// the forward path progression
        /// </summary>
        [DataMember]
        public SortToken[] ForwardPath
        {
            // Starts at this token and follows the selected _thenBy links, so the chain before
            // this token is not included.
            get
            {
                var path = new List<SortToken>();
                path.Add(this);

                for (var i = _thenBy; i != null; i = i._thenBy)
                {
                    path.Add(i);
                }
                return path.ToArray();
            }
        }

        /// <summary>
        /// Offers the two direction strings. CurrDir compares only against the ascending string, so
        /// any other value counts as descending.
        /// </summary>
        [DataMember]
        public string[] Directions { get { return new[] { StringResources.Ascending, StringResources.Descending }; } }

        /// <summary>
        /// direction of sort:
        /// string variation:
        /// ascending / descending
        /// </summary>
        [DataMember]
        public string CurrDir
        {
            get
            {
                return this._currDir;
            }
            set
            {
                // With no node, the string is only stored. Otherwise the node's Ascending flag is
                // set. An entity-access token also hands the same value to each non-entity option
                // among its ThenBys, which may load them first.
                _currDir = value;
                if (_node == null) return;
                _node.Ascending = _currDir == StringResources.Ascending;

                /// if EntityAccess then directives are applied to the child nodes:
                /// ---------------------------------------------------------------------------
                if(IsEntityAccess) foreach (var v in ThenBys) if (! v.IsEntityAccess) v.CurrDir = value;
            }
        }

        /// <summary>
        /// boolean version
        /// of "CurrDir"; an entity access token sorts in the direction of the selected node after it
        /// </summary>
        public bool Ascending { get { return _node == null ? true : _node.IsEntityAccess && _thenBy != null ? _thenBy.Ascending : _node.Ascending; } }

        /// <summary>
        /// if is sortee is nullable property field
        /// </summary>
        public bool IsNullable { get { return _node != null ? _node.IsNullable : false; } }

        /// <summary>
        /// show that the sortee is wrapped with null check
        /// </summary>
        public bool IsNullWrapped { get { return _node != null ? _node.IsNullWrapped : false ; } }

        /// <summary>
        /// if the field sorts
        /// a boolean result
        /// </summary>
        public bool IsBool
        {
            get { return this.Node.IsBool; }
            set { this.Node.IsBool = value; }
        }

        /// <summary>
        /// shows if the item is listed by name
        /// </summary>
        public bool IsItemNamed
        {
            get { return this.Node.IsItemNamed; }
            set { this.Node.IsItemNamed = value; }
        }


        /// <summary>
        /// the leaf node
        /// </summary>
        public bool IsEndNode { get { return _isEndNode; } set { _isEndNode = value; } }

        /// <summary>
        /// Forwards to the node and throws when there is none. CurrThenBy, CurrDir, IsNodeSelected,
        /// SortExprCode and LoadThenBys all branch on this flag.
        /// </summary>
        public bool IsEntityAccess
        {
            get { return Node.IsEntityAccess; }
            set { Node.IsEntityAccess = value; }
        }


        /// <summary>
        /// when the tree is at the level: [item/SortNode/SortToken] level:
        /// this allows this item to load childNodes/EntityAccessModeNodes
        /// </summary>
        public bool IsDataExpanded
        {
            get { return _isExpaneded; }
            set
            {
                // Expanding loads the options on the first time only; collapsing keeps them
                // loaded.
                if (value && _thenBys.Length == 1 && _thenBys[0] == _nullVal) LoadThenBys();
                _isExpaneded = value;
            }
        }

        /// <summary>
        /// selecting a node clears the chain after it
        /// and links it into the chain of its ancestors
        /// </summary>
        public bool IsNodeSelected
        {
            get
            {
                return _isNodeSelected;
            }
            set
            {
                // For a non-entity token, this first clears the forward links of this token and
                // every token after it. It then climbs the ancestors. Each ancestor whose selected
                // next token is not the child on the path gets relinked to that child and marked
                // selected, and its other selected options are unmarked. Example: root R selects
                // A, and the user selects B, another option of R. B's chain is cleared,
                // R.CurrThenBy becomes B, and A loses its selected flag. Reading v.ThenBys here
                // can trigger loading. Entity-access tokens only store the flag.
                if (value && !IsEntityAccess)
                {
                    var v = PrevBy;
                    var d = this;
                    var chain = new List<SortToken>();
                    chain.Add(d);
                    for (var n = d.CurrThenBy; n != null; n = n.CurrThenBy) chain.Add(n);
                    foreach (var c in chain) c.CurrThenBy = null;
                    while (v != null)
                    {
                        if (v.CurrThenBy != d)
                        {
                            v.CurrThenBy = d;
                            v._isNodeSelected = true;
                            foreach (var v0 in v.ThenBys) if (v0 != d && v0.IsNodeSelected) v0._isNodeSelected = false;
                        }
                        d = v;
                        v = d.PrevBy;
                    }
                }
                _isNodeSelected = value;
            }
        }

        [DataMember]
        public string Name
        {
            // Requires a node.
            get { return _node.Name; }
        }

        /// <summary>
        /// translated label of the node,
        /// cached after the first read
        /// </summary>
        [DataMember]
        public string DisplayLabel
        {
            get
            {
                // The label is translated once from the node's property and name, then cached. The
                // setter overrides it; SortExprCode uses that on blank tokens that have no node.
                if (_displayName == null) _displayName = LexicContext.TranslateResource(_node.Property, _node.Name);
                return _displayName;
            }

            set { _displayName = value; }
        }

        /// <summary>
        /// position of the token
        /// within its parent
        /// </summary>
        [DataMember]
        public int Index_
        {
            get { return this._index; }
            set { this._index = value; }
        }

        /// <summary>
        /// a tagging version:
        /// used to order the listing
        /// </summary>
        [DataMember]
        public long DisplayWeight
        {
            get
            {
                return this._displayWeight;
            }
            set
            {
                this._displayWeight = value;
            }
        }

        /// <summary>
        /// readable sort expression of the forward path
        /// </summary>
        public string SortExprCode
        {
            get
            {
                // items holds the output entries. pending holds groups started by an entity-access
                // token that no plain token has completed yet. group is the entry currently
                // collecting a dotted path.
                var items = new List<SortToken>();
                var pending = new List<SortToken>();
                SortToken group = null;
                foreach (var tk in ForwardPath)
                {
                    // A current-table node starts a fresh, empty group and drops the pending
                    // incomplete groups that came before it.
                    if (tk.Node is CurrTableSortBase)
                    {
                        group = new SortToken();
                        group.DisplayLabel = "";
                        foreach (var p in pending) items.Remove(p);
                        pending.Clear();
                        items.Add(group);
                    }
                    else if (!tk.IsEntityAccess && (tk.PrevBy == null || !tk.PrevBy.IsEntityAccess))
                    {
                        // A plain token with no entity-access parent becomes its own entry,
                        // prefixed with its provider path. It also ends any open group.
                        var item = new SortToken();
                        item.DisplayLabel = tk.Provider.Path + tk.DisplayLabel;
                        item.CurrDir = tk.CurrDir;
                        items.Add(item);
                        group = null;
                        pending.Clear();
                    }
                    else
                    {
                        // An entity-access token, or a child of one, extends the open group. A
                        // node directly under a current-table node replaces the label; any other
                        // node appends ".label". The group takes the direction of the latest
                        // token.
                        if (group == null)
                        {
                            group = new SortToken();
                            group.DisplayLabel = tk.DisplayLabel;
                            items.Add(group);
                            pending.Add(group);
                        }
                        else if (tk.Node.PrevBy is CurrTableSortBase) group.DisplayLabel = tk.DisplayLabel;
                        else group.DisplayLabel = group.DisplayLabel + "." + tk.DisplayLabel;
                        group.CurrDir = tk.CurrDir;
                        // A non-entity token completes the path, so the group is no longer pending
                        // removal.
                        if (!tk.IsEntityAccess) pending.Clear();
                    }
                }
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    // Each dotted label is folded from the right through MemberAccessFmt. Example:
                    // for "A.B.C", expr starts as "C", then becomes Format(fmt, "B", "C"), then
                    // Format(fmt, "A", that result).
                    var parts = item.DisplayLabel.Split('.');
                    if (parts.Length > 0)
                    {
                        var expr = parts[parts.Length - 1];
                        for (int j = 0; j < parts.Length - 1; j++) expr = string.Format(StringResources.MemberAccessFmt, parts[parts.Length - 2 - j], expr);
                        item.DisplayLabel = expr;
                    }
                    if (i == items.Count - 1) item.IsEndNode = true;
                }
                var code = "";
                // Joins the entries as "label (direction)", separated by ", ".
                for (int i = 0; i < items.Count; i++)
                {
                    code += items[i].DisplayLabel + " (" + items[i].CurrDir + ")";
                    if (i < items.Count - 1) code += ", ";
                }
                return code;
            }
        }
        #endregion // properties

        #region constructs
        public SortToken() { }

        /// <summary>
        /// Keeps whatever provider the node already has.
        /// </summary>
        public SortToken(SortNode node)
        {
            this._node = node;
        }

        /// <summary>
        /// Registers this token as the provider's sorter and binds the node to that provider.
        /// </summary>
        public SortToken(QueryGenerator provider , SortNode node , int sid )
        {
            this._node = node;
            provider.Sorter = this;
            this._index = sid;
            this._node.Provider = provider;
        }
        /// <summary>
        /// IsBool writes through Node, so _node must be assigned before that line.
        /// </summary>
        public SortToken(QueryGenerator provider, SortNode node, int index , bool isbool )
        {
            provider.Sorter = this;
            this._node = node;
            this._index = index;
            this.IsBool = isbool;
            this._node.Provider = provider;
        }
        /// <summary>
        /// make a replica
        /// without implementing ICloneable
        /// </summary>
        /// <param name="itm"></param>
        public void CopyTo(SortToken itm)
        {
            // Only a copy of the node and the index are carried over. Parent links, the selected
            // next token, direction and the cached label are not copied. The copied node must have
            // a Provider, whose sorter is then pointed at the new token.
            itm._node = _node.CreateCopy();
            itm._node.Provider.Sorter = itm;
            itm.Index_ = this.Index_;
        }
        #endregion // constructs

        /// <summary>
        /// used by GUI to load sorters on select
        /// => pointers to next SortTokens
        /// due to architecture -> dont call on construction
        /// </summary>
        private void LoadThenBys()
        {
            // The root node's ParentSetTypeID names the set whose options apply. The loop climbs
            // from this token to the nearest non-entity token of that set type. That token's
            // options are deep-copied and reparented to this token. When no such ancestor exists,
            // the repository options for the set are used instead.
            if (_node is CurrTableSortBase)
            {
                var n = _node;
                while (n.PrevBy != null) n = n.PrevBy;
                var tid = n.Provider.ParentSetTypeID;
                var end = this;

                while (end.Provider.SetTypeID != tid || end._node.IsEntityAccess)
                {
                    end = end.PrevBy; //  step over the same set > 
                    if (end == null)
                    {
                        loadTopBys(tid);
                        return;
                    }
                }

                _thenBys = this.CopySet(end.ThenBys).ToArray();

                foreach (var v in _thenBys)
                {
                    v.PrevBy = this;
                    v._node.PrevBy = this._node;
                }
            }
            else
            {
                // Each child node is wrapped in a new token, and both the token link and the node
                // link point back to this token. A child that has its own provider makes the new
                // token that provider's sorter. A child without one shares this token's provider.
                var l = new List<SortToken>();
                foreach (var v in _node.ThenBys)
                {
                    var d = new SortToken(v);
                    d.PrevBy = this;
                    v.PrevBy = this._node;

                    if (v.Provider != null) v.Provider.Sorter = d;
                    else v.Provider = this.Provider;
                    
                    l.Add(d);
                }
                _thenBys = l.ToArray();
            }
        }

        /// <summary>
        /// auxilary function loads datasource listings at top level [CurrTable]
        /// </summary>
        /// <param name="stid"></param>
        private void loadTopBys(string stid)
        {
            // Reparents every loaded option, both the token and its node, to this token. The set
            // ID picks the repository; an ID with no case leaves _thenBys unchanged.
            Action pop = () =>
            {
                _thenBys.ToList().ForEach(c => {
                    c.PrevBy = this;
                    c.Node.PrevBy = _node;
                });
            };

            switch (stid)
            {
                case "AnnouncementSetDS": _thenBys = AnnouncementRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "Application_SetDS": _thenBys = Application_RepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "CommunicationSetDS": _thenBys = CommunicationRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "CommunicationTypeSetDS": _thenBys = CommunicationTypeRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "EventCalendarSetDS": _thenBys = EventCalendarRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "EventCalendarShareCircleSetDS": _thenBys = EventCalendarShareCircleRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "EventTypeSetDS": _thenBys = EventTypeRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "MemberCallbackSetDS": _thenBys = MemberCallbackRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "MemberNotificationSetDS": _thenBys = MemberNotificationRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "MemberNotificationTypeSetDS": _thenBys = MemberNotificationTypeRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "NotificationTaskScheduleSetDS": _thenBys = NotificationTaskScheduleRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "RoleSetDS": _thenBys = RoleRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "ShortMessageAttachmentSetDS": _thenBys = ShortMessageAttachmentRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "ShortMessageAudienceSetDS": _thenBys = ShortMessageAudienceRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "ShortMessageSetDS": _thenBys = ShortMessageRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "ShortMessageTypeSetDS": _thenBys = ShortMessageTypeRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "SignalRHostStateSetDS": _thenBys = SignalRHostStateRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "SignalRMessageSetDS": _thenBys = SignalRMessageRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserAppMemberSetDS": _thenBys = UserAppMemberRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserAssociationSetDS": _thenBys = UserAssociationRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserAssociationTypeSetDS": _thenBys = UserAssociationTypeRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserAssocInvitationSetDS": _thenBys = UserAssocInvitationRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserDetailSetDS": _thenBys = UserDetailRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserGroupAdminRoleSetDS": _thenBys = UserGroupAdminRoleRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserGroupMemberSetDS": _thenBys = UserGroupMemberRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserGroupSetDS": _thenBys = UserGroupRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserGroupTypeSetDS": _thenBys = UserGroupTypeRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserProfileSetDS": _thenBys = UserProfileRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserProfileTypeSetDS": _thenBys = UserProfileTypeRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UserSetDS": _thenBys = UserRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UsersInRoleSetDS": _thenBys = UsersInRoleRepoBase.GetSortOptions(false).ToArray(); pop();  break;
                case "UsersRoleHistorySetDS": _thenBys = UsersRoleHistoryRepoBase.GetSortOptions(false).ToArray(); pop();  break;
            }
        }

        /// <summary>
        /// deep copy of sort options so that
        /// the models are not shared
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public IEnumerable<SortToken> CopySet(IEnumerable<SortToken> items)
        {
            // Builds new tokens through CopyTo, so each copy gets its own node and nothing is
            // shared with the source options.
            var l = new List<SortToken>();
            foreach (var item in items )
            {
                var v = new SortToken();
                item.CopyTo(v);
                l.Add(v);
            }
            return l;
        }

        public override string ToString()
        {
            // Shows "??" for a token without a node, such as the sentinel.
            return _node == null ? "??" : _node.Name;
        }

        #region SortingTree : Serialization methods starting from here

        /// <summary>
        /// writes the sort expression of the forward path
        /// into the sql query expression and joins
        /// </summary>
        /// <param name="cntx"></param>
        /// <param name="rspecs"></param>
        /// <param name="sqlexpr"></param>
        /// <param name="joins"></param>
        public void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
        {
            // Each token along the forward path writes its node's part into the expression and
            // joins, starting from this token. Afterwards the path state and the join cursor are
            // reset, so later writes do not continue from the last sort path.
            var pth = this.ForwardPath;
            foreach (var itm in pth) itm.Node.ToSql(cntx, rspecs, sqlexpr, joins);
            sqlexpr.CurrentPath = "";
            sqlexpr.PathAppended = false;
            joins.CurrentRef = null;
        }

        #endregion // SortingTree : Serialization methods _END_HERE_

    }
}
