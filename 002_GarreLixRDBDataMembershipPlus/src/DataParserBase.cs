 /*
  * Abstract base for nodes in an expression parse tree: each node keeps a weak link to its parent,
  * a child list, and parser state (StateID, ContextID, match state) that it stamps onto tokens so
  * parsing can resume from any token. Matching and parsing of a node's begin and end words flow
  * from MatchEdge/ParseEdge into MatchWord/ParseWord, which build tokens from
  * LexicContext.SeedToken. SetToken then records each token and pushes the node's state forward to
  * the next token. Derived classes supply option matching, full parsing, LINQ output and SQL
  * generation, and the overloads here fill their defaults.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;



namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Carries the completion callback for an option-loading call.
    /// </summary>
    public class OptionLoadingState
    {
        public AsyncCallback callback = null;
    }

        

    /// <summary>
    /// Weak parent link plus strong child list: a child does not keep its parent alive, and a
    /// parent that has been collected reads as null.
    /// </summary>
    public abstract class DataParserBase : IExpressionNode
    {
        
        private WeakReference _parent = null;
        private List<IExpressionNode> _children = new List<IExpressionNode>();
        public Type EntityType = null;
        public string DataProperty = null;
        public string ValueExpr = null;

        /// <summary>
        /// _entries holds tokens this node parsed itself; _members holds tokens that other nodes
        /// set while this node acted as their parser (see SetToken).
        /// </summary>
        protected List<TextToken> _entries = new List<TextToken>();
        protected List<TextToken> _members = new List<TextToken>();
        /// <summary>
        /// -1 means no context; ResetState returns these to the same initial values.
        /// </summary>
        private int _contextId = -1;
        private int _exitState = 0;
        private IExpressionNode _exitNode = null;
        protected bool _isCompleted = false;

        private ExprMatchState _matchState = ExprMatchState.Undefined;
        private string _err = "";

        private ExpressionSetCallbackHandler _entercb = null;

        private ExpressionSetCallbackHandler _setcb = null;

        private ExpressionResetHandler _resetter = null;
        private bool _loadOptionsAsync = false;
        private bool _spaceTrigger = false;
        /// <summary>
        /// Defaults to true and is passed to LexicContext.SkipSpace when trailing space is consumed
        /// after a word.
        /// </summary>
        private bool _blockMode = true;

        
        #region implement API

        public abstract IExpressionNode CreateNew();

        /* match options byAsyncCall  */
        public abstract bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints);

        
        /* normal parse */
        public abstract bool ParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List< TextToken> Tokens, out int failPos);

        public abstract Expression Output(Expression d, Expression p, bool translatestr, out string expr);

        public abstract void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr);

        #endregion

        #region state

        public virtual IExpressionNode Parent_
        { get { return _parent==null? null: _parent.Target as IExpressionNode; } 
          set 
            { 
                // Moving a node detaches it from the old parent's Children before it joins the new
                // one, so a node is listed under only one parent through this setter; Contains
                // prevents a duplicate entry.
                if (Parent_ != value) 
                { 

                    if (Parent_ != null) 
                        Parent_.Children.Remove(this as IExpressionNode);

                    if (value != null) 
                    {
                        _parent = new WeakReference(value);
                        if (!value.Children.Contains(this as IExpressionNode))
                            value.Children.Add(this as IExpressionNode);

                    }
                    else _parent = null;

                }
            }
        }
        public List<IExpressionNode> Children{get{return _children;}
                                              // Assigning a list re-parents every node in it,
                                              // which also removes each from its previous parent's
                                              // Children.
                                              set {_children=value; 
                                                   if (value!=null) {
                                                        foreach(IExpressionNode dpb in value) dpb.Parent_=this;
                                                    }
                                                  }}

        public virtual IExpressionNode CurrentChild { get; set; }
        
        public virtual Object ParserContext{ get; set;}
        /// <summary>
        /// Both getters sort the underlying list in place on every read, using TextToken's
        /// ordering, and return that same list, so callers that modify it change the node's state.
        /// </summary>
        public List<TextToken> Entries{get{_entries.Sort();return _entries;}}
        public List<TextToken> Members{get{_members.Sort();return _members;}}
        public int ContextID{ get{return _contextId;} set{_contextId=value;}}
        public virtual string BeginToken { get; set; }
        public virtual string EndToken { get; set; }
        public virtual int StateID{ get; set;} 

        public virtual bool CanSubParse{get{return true;}}

        public virtual bool ValueNode{get{return false;}}

        public virtual int ExitState
        { get { return _exitState; } set { _exitState = value; } }

        public virtual IExpressionNode ExitNode
        { get { return _exitNode != null ? _exitNode : this; } 
          set { _exitNode = value; } 
        }

        public virtual bool IsCompleted{get{return _isCompleted;} set{_isCompleted=value;}}

        /// <summary>
        /// Every assignment, even of an unchanged value, notifies LexicContext.OnNodeMatch;
        /// SetState writes the field directly and so skips this notification.
        /// </summary>
        public ExprMatchState MatchState { get { return _matchState; } set { _matchState = value;  LexicContext.OnNodeMatch(this); } }

        public string Error { get { return _err; } set { _err=value; } }

        public virtual ExpressionSetCallbackHandler ExprEnterCallback
        { get { return _entercb; } set { _entercb = value; } }

        public virtual ExpressionSetCallbackHandler ExprSetCallback
        { get { return _setcb; } set { _setcb = value; } }

         public virtual ExpressionResetHandler Resetter
        { get { return _resetter; } set { _resetter = value; } }

        /// <summary>
        /// While a child is active, these three getters report the child's setting, so the
        /// innermost active node decides; the setters only change this node's own field.
        /// </summary>
        public virtual bool LoadOptionsAsync
        { get {  if (CurrentChild==null) return _loadOptionsAsync; else return CurrentChild.LoadOptionsAsync; } set { _loadOptionsAsync = value; } }
        public virtual bool SpaceTrigger
        { get { if (CurrentChild == null) return _spaceTrigger; else return CurrentChild.SpaceTrigger; } set { _spaceTrigger = value; } }
        public virtual bool BlockMode
        { get { if (CurrentChild == null) return _blockMode; else return CurrentChild.BlockMode; } set { _blockMode = value; } }
       
        public virtual EOFTextToken EOF{ get; set;}

        /// <summary>
        /// Copies the raw fields rather than the child-delegating getters. ExitNode is read through
        /// its getter, so a source with no explicit exit node makes the target exit to this source
        /// node.
        /// </summary>
        protected virtual void LoadParameters(DataParserBase target)
        {
            target.EOF=EOF;
            target.ExitState = ExitState;
            target.ExitNode = ExitNode;
            target.SpaceTrigger = _spaceTrigger;
            target.LoadOptionsAsync = _loadOptionsAsync;
            target.BlockMode = _blockMode;
            target.BeginToken = BeginToken;
            target.EndToken = EndToken;
            target.ParserContext = ParserContext;
            target.ExprEnterCallback = ExprEnterCallback;
            target.ExprSetCallback = ExprSetCallback;
        }

        /// <summary>
        /// Registers the token with this node (entries) and with the parser node (members), stamps
        /// it with the parser's state and ID, optionally moves this node to toStateId (-1 keeps the
        /// state), then hands the resulting state to the next token.
        /// </summary>
        public virtual void SetToken(TextToken token, IExpressionNode parser, int toStateId, TextToken next)
        {
            if (!_entries.Contains(token)) _entries.Add(token);

            if (!parser.Members.Contains(token)) parser.Members.Add(token);
            token.ExprNode=this;
            token.ParserState = parser.StateID;
            token.ParserID = parser.ContextID;
            token.CurrContextID = StateID;
            token.CurrState = ContextID;
            token.IsNew = false;
            if (toStateId > -1) StateID = toStateId;
            UpdateState(next);
        }

        /// <summary>
        /// Restores StateID, context and match state that UpdateState stored on the token, so
        /// parsing can restart from that token.
        /// </summary>
        public virtual void SetState(TextToken token)
        {

            StateID = token.ParserState;  
            _contextId = token.ParserID; 
            _matchState = token.ParserMatchState;
        }

        public virtual void UpdateState(TextToken next)
        {
            if (next != null)
            {
                next.ParserState = StateID;
                next.ParserID = _contextId;
                next.ParserMatchState = _matchState;
            }
        }

        public virtual void ResetState()
        {
            StateID = -1;
            _contextId = -1;
            _matchState = ExprMatchState.Undefined;
            IsCompleted = false;

        }
        #endregion


        /// <summary>
        /// Marks tk and every member after it in sorted order as orphaned, but removes only tk from
        /// the list. For example, with members A, B, C and tk = B, both B and C become orphaned and
        /// A, C remain. A null tk orphans all members.
        /// </summary>
        public virtual void RemoveMember(TextToken tk)
        {

            bool startRemove = (tk == null);
            _members.Sort();
            foreach (TextToken tt in _members)
            {
                if (!startRemove && (tt == tk)) startRemove = true;
                if (startRemove) tt.Orphaned = true;
            }
            _members.Remove(tk);
        }
        /// <summary>
        /// True when InNode is this node's parent; a node with no live parent matches a null
        /// InNode.
        /// </summary>
        public bool IsExitOf(IExpressionNode InNode)
        {
            return InNode==this.Parent_;
        }
        public virtual bool MatchEdge(bool Head,int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
        {
            // A node with no end word treats its closing edge as an empty match and reports
            // NullOption instead of failing.
            if (!Head && EndToken==null) {
                this.Error = "";                
                Hints = "";
                Hits = null;
                MatchState = ExprMatchState.NullOption;
                return true;
            }

            return MatchWord(Head? BeginToken : EndToken, pos, TokenStr, out Hits, out Hints);
        }

        public virtual bool MatchWord(string WordStr, int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
        {
            this.Error = "";           
            Hints = "";
            Hits = null;
            // Prefix match for completion: with WordStr "select" and TokenStr "sel", the hit is a
            // token holding the full word "select" at pos. An empty TokenStr matches any word.
            if (WordStr.StartsWith(TokenStr))
            {
                Hits = new List<TextToken>();
                TextToken tk = LexicContext.SeedToken.CreateNew();
                tk.Token_ = WordStr;
                tk.Pos = pos;
                tk.TokenType = TextToken.Kind.Value;
                Hits.Add(tk);

                // While text is being deleted, a prefix hit counts only as Incomplete.
                if (TextToken.EditMode == TextToken.EditModeType.Deleting)
                    MatchState = ExprMatchState.Incomplete;
                else
                    MatchState = ExprMatchState.Matched;

                return true;
            }
            else
            {
                Hits = null;
                MatchState = ExprMatchState.NotMatchStop;
                return false;
            }
     
        }


        /// <summary>
        /// The default re-parse simply parses again; derived classes can override it for
        /// incremental behaviour.
        /// </summary>
        public virtual bool ReParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List< TextToken> Tokens, out int failPos)
        {
            return ParseExpr(pos,InStr,NextToken,out offset,out Tokens,out failPos);
        }

        /// <summary>
        /// A successful head edge fires the enter callback with BeginToken. A successful tail edge
        /// first marks the node completed and then fires the set callback with EndToken.
        /// </summary>
        public virtual bool ParseEdge(bool Head,int pos, string InStr, TextToken NextToken, out int offset, out List< TextToken> Tokens, out int failPos, Action<TextToken, TextToken> TokenSetter)
        {
            bool b=ParseWord(Head? BeginToken : EndToken, pos, InStr, NextToken, out offset, out Tokens, out failPos, TokenSetter);
            if (b) 
            {
                if (Head)
                {
                    if (ExprEnterCallback != null)
                        ExprEnterCallback(BeginToken, false, Tokens);
                }
                else
                {
                    IsCompleted = true; 
                    if (ExprSetCallback != null)
                        ExprSetCallback(EndToken, false, Tokens); 
                }
            }
            return b;
        }
        /* common function*/
         public virtual bool ParseWord(string WordStr, int pos, string InStr, TextToken NextToken, out int offset, out List< TextToken> Tokens, out int failPos, Action<TextToken,TextToken> TokenSetter)
        {
            this.Error = "";
            offset= 0;
            failPos = -1;
            Tokens = null;
            // Resets the token's registration through the handler attached below.
            ExpressionResetHandler deltkrst =null;

                        
            // On success, offset is the word length plus any space SkipSpace consumes after it; on
            // failure, failPos is the start position and Tokens stays null.
            if (LexicContext.StartAt(WordStr, pos, InStr))
            {
                Tokens = new List<TextToken>();
                TextToken tk = LexicContext.SeedToken.CreateNew();
                tk.Pos = pos;
                tk.Token_ = WordStr;
                tk.TokenType = TextToken.Kind.Value;
                tk.LeftSkip = true;
                // The attached handler removes the token from this node's entries and from the
                // members (orphaning later members), then calls the optional Resetter.
                tk.Attach(deltkrst != null?deltkrst:(deltkrst=(TextToken t)=>
                {
                    this.Entries.Remove(t);
                    this.RemoveMember(t);
                    if (this.Resetter != null) this.Resetter(t);
              
                }));
                Tokens.Add(tk);
                offset += WordStr.Length;
                LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);
                // TokenSetter lets the caller register the token, typically through SetToken, and
                // pass state on to NextToken.
                TokenSetter(tk, NextToken);
                MatchState = ExprMatchState.SuccessMatch;
                return true;
            }
            else
            {
                MatchState = ExprMatchState.NotMatchStop;
                failPos = pos;
                return false;
            }
     
        }

        /// <summary>
        /// The Output overloads default the second expression to null and translatestr to true
        /// before calling the abstract Output.
        /// </summary>
        public virtual Expression Output(Expression d, out string strexpr)
        {
            return Output(d, null, true, out strexpr);
        }

        public virtual Expression Output(Expression d, bool translatestr, out string strexpr)
        {
            return Output(d, null, translatestr, out strexpr);
        }

        public virtual Expression Output(Expression d, Expression p, out string strexpr)
        {
            return Output(d, p, true, out strexpr);
        }

        /// <summary>
        /// The ToSql overloads default entity to null and translatestr to true before calling the
        /// abstract ToSql.
        /// </summary>
        public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, out string expr)
        {
            ToSql(cntx, rspecs, sqlexpr, joins, null, true, out expr);
        }
        public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, bool translatestr , out string expr)
        {
            ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out expr);
        }

        public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins,  object entity, out string expr)
        {
            ToSql(cntx, rspecs, sqlexpr,joins,  entity, true, out expr);
        }

        /// <summary>
        /// Does nothing here; derived classes can override it to react to node changes.
        /// </summary>
        public virtual void RaisePropertyChanged(IExpressionNode node)
        {
            
        }

    }
}
