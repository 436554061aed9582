/*
 * Parses and emits the logical connective (&& or ||) that joins one filter expression to the next.
 * MatchOps offers operator suggestions for partial input. ParseExpr consumes an operator, creates
 * a follow-on FilterExpr through the parent and hands the operator token to it. Context ids and
 * parser state are pushed down into that inner expression and its tokens so each token can later
 * restore the parser. A reset handler removes the node from the host's Followbys list and
 * renumbers later followers. EndJoinPredicate is a terminator variant with no operators and empty
 * output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;


namespace GarreLix.RDB.Data.MembershipPlus
{
    public class JoinPredicate : IExpressionNode
    {
        #region "Parser context members"

        private string error;
        public string Error { get { return error; } set { error = value; } }
        private ExprMatchState _matchState = ExprMatchState.Undefined;
        /// <summary>
        /// The setter notifies LexicContext on every assignment, while SetState and ResetState
        /// write _matchState directly and so raise no notification.
        /// </summary>
        public ExprMatchState MatchState { 
            	get { return _matchState; } 
            	set { _matchState = value; LexicContext.OnNodeMatch(this); } 
        }
        /// <summary>
        /// The parent is held weakly, so this node does not keep its parent alive; Parent_ yields
        /// null once the target is collected.
        /// </summary>
        private WeakReference _parent = null;
        private List<IExpressionNode> _children = new List<IExpressionNode>();
        private int _contextId = -1;
        private bool _isCompleted = true;
        /// <summary>
        /// StateID exposes this as an int; ResetState assigns -1, which is outside both named
        /// values.
        /// </summary>
        public enum StageType { Op = 0, Expr = 1 }

        public StageType State = StageType.Op;
        private FilterExpr _expr = null;
        /// <summary>
        /// The operators this node accepts, in the order &amp;&amp; then ||; MatchOps and ParseExpr
        /// walk them in this order, and ParseExpr stops at the first whose text starts at the
        /// position.
        /// </summary>
        private List<OperatorBase> _ops;
        #endregion

        public JoinPredicate()
        {
            _ops = new List<OperatorBase>();
            _ops.Add(OperatorBase.GetInstance("&&"));
            _ops.Add(OperatorBase.GetInstance("||"));
        }
        public TextToken CurrToken = null;
        public IExpressionNode CreateNew()
        {
            return new JoinPredicate();
        }
        public IExpressionNode Parent_
        {
            get { return _parent ==null? null: _parent.Target as IExpressionNode; }
            // Moves this node out of the old parent's Children and into the new one's without
            // duplicating it. The inner expression is then relinked whether or not the parent
            // changed: a host expression takes the new parent as Parent_, any other takes it as
            // Context.
            set
            {
                if (Parent_ != value)
                {
                    if (Parent_ != null)
                        Parent_.Children.Remove(this);
                    if (value != null)
                    {
                        _parent = new WeakReference(value);
                        if (!value.Children.Contains(this))
                            value.Children.Add(this);
                    }
                    else
                        _parent = null;
                }
                if (_expr != null)
                {
                    if(_expr.IsHost) 
                        _expr.Parent_ = value as FilterExpr;
                    else
                        _expr.Context = value as FilterExpr;
                }
            }
        }
        public List<IExpressionNode> Children
        {
            get { return _children; }
            // Each child is re-parented to this node; because the list already holds the child,
            // the Parent_ setter's Contains check stops a second insertion.
            set
            {
                _children = value;
                if (value != null)
                {
                    foreach (IExpressionNode child in value)
                    {
                        child.Parent_ = this;
                    }
                }
            }
        }
        public IExpressionNode CurrentChild
        {
            get;
            set;
        }
        public object ParserContext
        {
            get;
            set;
        } 
         public int ContextID
        {
            get { return _contextId; }
            // Assigns the id absolutely down the same chain that ShiftPosition adjusts relatively:
            // the inner expression, its entries' ParserID, its First node and, when First is a
            // UnitPredicateBase, that node's entries too.
            set { 
                	_contextId = value;

                    if (_expr != null)
                    {
                        _expr.ContextID = value;
                        foreach (TextToken tk in _expr.Entries)
                            tk.ParserID = value;
                        if (_expr.First != null)
                        {
                            _expr.First.ContextID = value;
                            if (_expr.First is UnitPredicateBase)
                                foreach (TextToken tk in (_expr.First as UnitPredicateBase).Entries)
                                    tk.ParserID = value;
                        }
                    }
           }
         }
         public int StateID { get { return (int)State; } set { State = (StageType)value; } }
         public bool ValueNode { get { return false; } }
         public bool CanSubParse { get { return false; } }
         public bool IsCompleted { get { return _isCompleted; } set { _isCompleted = value; } }
         public OperatorBase BoolOperator
         {
             get;
             set;
         }
         public virtual List<OperatorBase> OperatorOptions
         {
             get { return _ops; }
         }
         public virtual FilterExpr Expr
         {
             get { return _expr; }
             // Work is done only on a real change. A new expression is linked to this node's
             // parent by the same IsHost rule as Parent_ and gets the current context id, as does
             // its First node. A change notification goes up the tree even when the new value is
             // null.
             set
             {
                if (_expr != value)
                {
                    _expr = value;
                    if (_expr != null)
                    {
                       if(_expr.IsHost)
                         _expr.Parent_ = Parent_ as FilterExpr;
                       else
                         _expr.Context = Parent_ as FilterExpr;

                        _expr.ContextID = _contextId;
                        if(_expr.First != null) 
                          _expr.First.ContextID= _contextId;

                     }
                        RaisePropertyChanged(this);
                     
                 }
             }
         }
        #region "exported"
         private ExpressionSetCallbackHandler _entercb = null;
         public virtual ExpressionSetCallbackHandler ExprEnterCallback { get { return _entercb; } set { _entercb = value; } }
         private ExpressionSetCallbackHandler _setcb = null;
         public ExpressionSetCallbackHandler ExprSetCallback { get { return _setcb; } set { _setcb = value; } }


         private ExpressionResetHandler _resetter = null;
         public ExpressionResetHandler Resetter { get { return _resetter; } set { _resetter = value; } }
         

         private bool _loadOptionsAsync = false;
         public bool LoadOptionsAsync { get { return _loadOptionsAsync; } set { _loadOptionsAsync = value; } }

        private bool _spaceTrigger = false;
        public bool SpaceTrigger
        {
            get { return _spaceTrigger; }
            set { _spaceTrigger = value; }
        }


         private bool _blockMode = true;
         public virtual bool BlockMode { 
             get { return _blockMode; }
            set { 
                	_blockMode = value;
            }
        }

         public EOFTextToken EOF
         {
             get;
             set;
         }

        #endregion

        /// <summary>
        /// Notifications bubble up the parent chain and are dropped at a node with no parent.
        /// </summary>
        public void RaisePropertyChanged(IExpressionNode node)
        {
            if (Parent_ != null)
                Parent_.RaisePropertyChanged(node);
        }

        /// <summary>
        /// SetState and UpdateState form a pair. UpdateState stamps this node's state, id and match
        /// state onto the next token, and SetState later reads them back so the parser can resume
        /// at that token.
        /// </summary>
        public void SetState(TextToken token)
        {
            StateID = token.ParserState;
            _contextId = token.ParserID;
            _matchState = token.ParserMatchState;
            CurrToken = token;
        }
        public void UpdateState(TextToken next)
        {
            if (next != null)
            {
                next.ParserState = StateID;
                next.ParserID = _contextId;
                next.ParserMatchState = _matchState;
            }
        }
         /// <summary>
         /// This leaves State as (StageType)-1 and the id as -1, which means "unassigned" for the
         /// ContextID-based indexing used by the reset handler.
         /// </summary>
         public void ResetState()
        {
            StateID = -1;
            _contextId = -1;
            _matchState = ExprMatchState.Undefined;
            CurrToken = null;
            IsCompleted = false;
        }

        private List<TextToken> _entries = new List<TextToken>();
        private List<TextToken> _members = new List<TextToken>();

        /// <summary>
        /// Records the token once in this node's entries and once in the parser's members, then
        /// points the token back at this node. A toStateId of -1 or less leaves State unchanged.
        /// The next token inherits the resulting state through UpdateState.
        /// </summary>
        public void SetToken(TextToken token, IExpressionNode parser, int toStateId, TextToken next)
        {
            if (!_entries.Contains(token))
                _entries.Add(token);
            if (!parser.Members.Contains(token))
                parser.Members.Add(token);
            token.ExprNode = this;
            token.ParserState = parser.StateID;
            token.ParserID = parser.ContextID;
            token.CurrContextID = StateID;
            token.CurrState = ContextID;
            token.IsNew = false;

            if (toStateId > -1)
                State = (StageType)toStateId;

            UpdateState(next);
        }

        public List<TextToken> Entries
        {
            // Sorts in place on every read and returns the internal list, so callers see and can
            // change this node's own entries.
            get { _entries.Sort(); return _entries; }
        }

        //not for control, but parser
        //don't include parser properties as controls
        public List<TextToken> Members
        {
            // Like Entries, this sorts the internal list in place and returns it.
            get { _members.Sort(); return _members; }
        }

        /// <summary>
        /// Every member from tk onward in sorted order is marked Orphaned; a null tk orphans all
        /// members. Example: members [a, b, c] with tk = b orphans b and c and leaves [a, c]. The
        /// inner expression then clears its own members the same way.
        /// </summary>
        public void RemoveMember(TextToken tk)
        {
            bool hit = tk == null;
            _members.Sort();
            foreach (TextToken tk1 in _members)
            {
                if (!hit && tk1 == tk)
                    hit = true;
                if (hit)
                    tk1.Orphaned = true;
            }
            _members.Remove(tk);
            if (_expr != null)
                _expr.RemoveMember(null);
        }

        public bool IsExitOf(IExpressionNode InNode)
        {
            return false;
        }

        public bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
        {
            Error = "";
            Hints = "";

            // While an empty token is being deleted, the method reports success with no hits so
            // that no suggestions are offered.
            if (TextToken.EditMode == TextToken.EditModeType.DeletingEmpty)
            {
                Hits = null;
                MatchState = ExprMatchState.NotMatchStop;
                return true;
            }

            string tkstr;
            bool ended = LexicContext.IsInputEnded(TokenStr, out tkstr);
            // When the input is marked as ended, matching uses the stripped text that IsInputEnded
            // returns; otherwise it uses the raw string.
            tkstr = ended?tkstr:TokenStr;

            // This is a lazy query, so Count() and the foreach below each run IsAMatch again.
            IEnumerable<OperatorBase> ops = from OperatorBase s in _ops where s.IsAMatch(tkstr, ended) select s;
            if (ops.Count() == 0)
            {
                Hits = null;
                MatchState = ExprMatchState.NotMatchStop;
                return false;
            }
            

            Hits = new List<TextToken>();

           // The follow-on expression is created on first use so that the suggested tokens can
           // reference it as their ExprNode.
           if (_expr == null) 
              Expr = Parent_.CreateNew() as FilterExpr;

            foreach (OperatorBase o in ops)
            {
                TextToken tk = LexicContext.SeedToken.CreateNew();
                tk.Token_ = o.OP;
                tk.TokenType = TextToken.Kind.LogicOp;
                tk.Alias = o.Alias;
                tk.Pos = pos;
                tk.ExprNode = _expr;
                Hits.Add(tk);
            }   
            

            // Example: if both && and || match, the state is Incomplete because the user must
            // still choose. A single match is Matched, unless a deletion is in progress, in which
            // case it stays Incomplete.
            if (Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
                MatchState = ExprMatchState.Incomplete;
            else
                MatchState = ExprMatchState.Matched;
            return true;

    }

    /// <summary>
    /// Tries each operator in turn at pos. On the first match it builds one token, attaches the
    /// reset handler, sets BoolOperator and registers the token with the inner expression in state
    /// 0, which also seeds NextToken's state. It returns true with offset covering the operator. If
    /// no operator matches, it returns false with failPos equal to pos.
    /// </summary>
    public bool ParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos)
    {
        Error = "";
        Tokens = null;
        failPos = -1;
        offset = 0;

        ExpressionResetHandler resethandler = null;

        foreach (OperatorBase o in _ops)
        {
            if (LexicContext.StartAt(o.OP, pos, InStr))
            {
                TextToken tk = LexicContext.SeedToken.CreateNew();
                tk.Token_ = o.OP;
                tk.Pos = pos;

                // Unlike MatchOps, this creates the follow-on expression through
                // FilterExpr.CreateNew(false).
                if (_expr == null)
                   Expr = (Parent_ as FilterExpr).CreateNew(false);

                if (resethandler == null)
                {
                    // Undoes the join when the operator token is reset. It removes this node from
                    // the host's Followbys at index ContextID and shifts every later follower by
                    // -1. Example: with followers 0, 1 and 2, resetting 1 moves the old 2 to index
                    // 1 with ContextID 1, so ContextID stays equal to the list index.
                    resethandler = (t) =>
                    {
                        BoolOperator = null;

                        RemoveMember(t);

                        
                        FilterExpr host = Parent_ as FilterExpr;
                        host.Followbys.RemoveAt(ContextID);
                        for (int i = ContextID; i < host.Followbys.Count; i++)
                        {
                            host.Followbys[i].ShiftPosition(-1);
                        }

                        _expr.Entries.Remove(t);
                    };
                }
                
                tk.Attach(resethandler);


                Tokens = new List<TextToken>();
                Tokens.Add(tk);
                // For "&&" the offset becomes 2; SkipSpace can then advance it past any following
                // whitespace.
                offset += tk.Token_.Length;

                LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);



                BoolOperator = o;

                _expr.SetToken(tk, Parent_, 0, NextToken);

                MatchState = ExprMatchState.SuccessMatch;

                return true;
            }
        }
        
        MatchState = ExprMatchState.NotMatchStop;
        failPos = pos;
        return false;
    }

    //for after loading and for deleting
    public virtual bool ReParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos)
    {
        // This simply repeats ParseExpr, so reloading or deleting gives the same result as the
        // first parse; subclasses may override it.
        return ParseExpr(pos, InStr, NextToken, out offset, out Tokens, out failPos);
    }

    /// <summary>
    /// Each overload delegates to the inner expression. Omitted arguments default to a null p and
    /// translatestr = true.
    /// </summary>
    public virtual Expression Output(Expression d, out string strexpr) { return _expr.Output(d, null, true, out strexpr); }
    public virtual Expression Output(Expression d, bool translatestr, out string strexpr) { return _expr.Output(d, null, translatestr, out strexpr); }
    public virtual Expression Output(Expression d, Expression p, out string strexpr) { return _expr.Output(d, p, true, out strexpr); }
    public virtual Expression Output(Expression d, Expression p, bool translatestr, out string strexpr) { return _expr.Output(d, p, translatestr, out strexpr); }

    /// <summary>
    /// Adjusts ids relatively, as the reset handler needs after removing an earlier follower. The
    /// adjustment reaches this node's entries, the inner expression and its entries, and the First
    /// node with its entries when First is a UnitPredicateBase. It stops early when the expression
    /// or its First node is absent.
    /// </summary>
    public void ShiftPosition(int delta)
    {
        _contextId += delta;
        if (Entries != null)
        {
            foreach (TextToken tk in Entries)
                tk.ParserID += delta;
        }

        if (_expr == null)
            return;

        _expr.ContextID += delta;
        if (_expr.Entries != null)
        {
            foreach (TextToken tk in _expr.Entries)
                tk.ParserID += delta;
        }

        if (_expr.First == null)
            return;
        _expr.First.ContextID += delta;
        if (_expr.First is UnitPredicateBase)
        {
            UnitPredicateBase uexpr = _expr.First as UnitPredicateBase;
            if (uexpr.Entries != null)
            {
                foreach (TextToken entry in uexpr.Entries)
                    entry.ParserID += delta;
            }
        }
    }

        /// <summary>
        /// These overloads delegate to the inner expression's ToSql. Omitted arguments default to a
        /// null entity and translatestr = true.
        /// </summary>
        public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, out string expr) { _expr.ToSql(cntx, rspecs, sqlexpr, joins, null, true, out expr); }
        public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, bool translatestr, out string expr) { _expr.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out expr); }
        public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, out string expr) { _expr.ToSql(cntx, rspecs, sqlexpr, joins, entity, true, out expr); }
        public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr) { _expr.ToSql(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr); }
    }


    /// <summary>
    /// A terminator variant. It has an empty OperatorOptions list, its Expr reads as null and
    /// ignores assignments, and every Output and ToSql overload yields null or an empty string, so
    /// it adds nothing to the generated expression or SQL.
    /// </summary>
    public class EndJoinPredicate : JoinPredicate
    {
        private List<OperatorBase> _ops_ = new List<OperatorBase>();

        public override List<OperatorBase> OperatorOptions
        {
            get { return _ops_; }
        }
        public override FilterExpr Expr
        {
            get { return null; }
            set { }
        }
        public override Expression Output(Expression d, out string strexpr)
        {
            strexpr = "";
            return null;
        }
        public override Expression Output(Expression d, bool translatestr, out string strexpr)
        {
            strexpr = "";
            return null;
        }
        public override Expression Output(Expression d, Expression p, out string strexpr)
        {
            strexpr = "";
            return null;
        }
        public override Expression Output(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            strexpr = "";
            return null;
        }

        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, out string expr) { expr = ""; }
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, bool translatestr, out string expr) { expr = ""; }
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, out string expr) { expr = ""; }
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr) { expr = ""; }
    }

}
