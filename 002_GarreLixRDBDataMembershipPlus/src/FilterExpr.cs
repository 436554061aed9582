/*
 * Implements an abstract node in an editable filter-expression tree, which is driven one token at
 * a time by a text parser. Each node holds a leading operand (First) and an ordered list of
 * JoinPredicate joins (Followbys), each carrying a boolean operator and an expression. A small
 * state machine (First, then Followbys, then Closed) decides how the next input is read. "!" and
 * "(" restructure the tree by moving operands, joins and their tokens into new group nodes, and
 * ")" moves trailing joins back out to the enclosing node. Parsing depends on static shared state
 * in TextToken (EditMode, SyncLast) and LexicContext. A finished tree is rendered either as a LINQ
 * expression with display text (Output) or as SQL text (ToSql).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus {
    /// <summary>
    /// Subclasses supply the candidate predicates (Options), the factory used to create group
    /// wrappers (CreateNew), and the hooks that resolve labels referring to a parent
    /// (IsParentAccess, GetFilter).
    /// </summary>
    public abstract class FilterExpr : IExpressionNode {
        protected List<PredicateMap> _alterOptions;
        /// <summary>
        /// These are the candidate predicates that MatchOps and ParseExpr compare against the
        /// input, matching on DisplayLabel or TranslateLabel, or on PropertyName_ as a fallback.
        /// </summary>
        public abstract List<PredicateMap> Options { get; }

        /// <summary>
        /// openFirstGroup and openFollowingGroup call this to create the node that becomes a
        /// parenthesised group. Both callers cast the result to FilterExpr.
        /// </summary>
        public abstract IExpressionNode CreateNew();
        public abstract FilterExpr CreateNew( bool host );

        /// <summary>
        /// If this returns true for a matched label, ParseExpr takes the operand from GetFilter
        /// instead of cloning the matched predicate, and then treats that operand as a FilterExpr.
        /// </summary>
        public abstract bool IsParentAccess( string Lead );
        public abstract IExpressionNode GetFilter( string Lead );

        /// <summary>
        /// This event fires only on the root node, that is, a node with no Parent_, because
        /// RaisePropertyChanged forwards every change up to the root.
        /// </summary>
        public event ExpressionChangedHandler ExpressionChanged;

        /// <summary>
        /// First expects a leading operand, "!" or "(". Followbys expects further joins or ")".
        /// Closed is reached at end of input, and once in Closed, ParseExpr fails at any position.
        /// </summary>
        public enum StateType {
            First = 0,
            Followbys = 1,
            Closed = 2
        }

        /// <summary>
        /// This is process-wide. When it is true, assigning a non-null First while no join list
        /// exists appends an EndJoinPredicate right away.
        /// </summary>
        public static bool ForVisualEditor = false;

        /// <summary>
        /// The context is held weakly, so a child does not keep its context alive. A node with a
        /// context stores its joins and its curr_followby on that context instead of on itself.
        /// Setting a null context still stores a WeakReference whose target is null, so the getter
        /// returns null.
        /// </summary>
        WeakReference _context = null;
        public FilterExpr Context {
            get { return _context == null ? null : _context.Target as FilterExpr; }
            set {
                // The setter also registers this node among the context's Children, and it
                // re-parents the current leading operand directly under the context.
                _context = new WeakReference( value );
                if( value != null ) 
                {
                    if( !value.Children.Contains( this ) )
                        value.Children.Add( this );
                    if( _first != null )
                        _first.Parent_ = value;
                }
            }
        }

        /// <summary>
        /// The parent is held weakly, like Context. Changing it removes this node from the old
        /// parent's Children and adds it to the new parent's Children. Assigning the parent this
        /// node already has does nothing.
        /// </summary>
        WeakReference _parent = null;
        public IExpressionNode Parent_ {
            get { return _parent == null ? null : _parent.Target as IExpressionNode; }
            set {
                if( Parent_ != value ) 
                {
                    if( Parent_ != null )
                        Parent_.Children.Remove( this );
                    if( value != null ) 
                    {
                        _parent = new WeakReference( value );
                        if( !value.Children.Contains( this ) )
                            value.Children.Add( this );
                    }
                    else
                        _parent = null;
                }
            }
        }

        List<IExpressionNode> _children = new List<IExpressionNode>();
        /// <summary>
        /// Replacing the list makes this node the parent of every item in it. Through the Parent_
        /// setter, each item is also detached from its previous parent's Children.
        /// </summary>
        public List<IExpressionNode> Children {
            get { return _children; }
            set {
                _children = value;
                if( value != null )
                    foreach( var v in value )
                        v.Parent_ = this;
            }
        }

        IExpressionNode _currentChild;
        public IExpressionNode CurrentChild {
            get { return _currentChild; }
            set { _currentChild = value; }
        }

        object _parserContext;
        public virtual object ParserContext {
            get { return _parserContext; }
            set { _parserContext = value; }
        }

        IExpressionNode _outterExpr = null;
        public IExpressionNode OutterExpr {
            get { return _outterExpr; }
            set { _outterExpr = value; }
        }

        int _contextId = -1;
        public int ContextID {
            get { return _contextId; }
            set { _contextId = value; }
        }

        /// <summary>
        /// This is the index of the join slot currently being parsed, where -1 means none.
        /// SetState, ParseExpr and closeGroup keep it updated. When a context exists, the context's
        /// copy is the one that counts.
        /// </summary>
        int curr_followby = -1;

        bool _memberAccess;
        public bool MemberAccess {
            get { return _memberAccess; }
            set { _memberAccess = value; }
        }

        ExprMatchState _matchState = ExprMatchState.Undefined;
        /// <summary>
        /// The public field and StateID refer to the same state. Tokens store it as an int in
        /// ParserState, and SetState restores it from there.
        /// </summary>
        public StateType State = StateType.First;
        public int StateID {
            get { return ( int )State; }
            set { State = ( StateType )value; }
        }

        public bool ValueNode {
            get { return false; }
        }

        public ExprMatchState MatchState {
            get { return _matchState; }
            // Every assignment notifies LexicContext.OnNodeMatch. SetState and ResetState write
            // _matchState directly, so restoring state from a token raises no notification.
            set { _matchState = value; LexicContext.OnNodeMatch( this ); }
        }

        public TextToken.EditModeType EditMode {
            get { return TextToken.EditMode; }
        }

        bool _positive = true;
        public bool Positive {
            get { return _positive; }
            set {
                if( _positive != value ) {
                    _positive = value;
                }
            }
        }

        string _error = "";
        public string Error {
            get { return _error; }
            set { _error = value; }
        }

        public bool IsComposite {
            // This is true once at least one join exists, even if that join has no expression yet.
            get { return Followbys != null && Followbys.Count > 0; }
        }

        public bool CanSubParse {
            get { return true; }
        }

        /// <summary>
        /// A host node owns its own join slot. openFollowingGroup wraps a host in a new group node,
        /// while a non-host node is instead turned into the group itself and re-parented to its
        /// Context.
        /// </summary>
        public bool IsHost = true;
        /// <summary>
        /// ParseExpr sets this to true on every call. Only the "!" branch leaves it false, because
        /// an operand must still follow the "!".
        /// </summary>
        bool _isCompleted = true;
        public bool IsCompleted {
            get { return _isCompleted; }
            set { _isCompleted = value;  }
        }

        IExpressionNode _first = null;
        public IExpressionNode First {
            get { return _first; }
            set {
                // A change notification is raised only when the value actually differs. The
                // ForVisualEditor check below runs on every assignment.
                if( _first != value ) {
                    _first = value;
                    RaisePropertyChanged( this );
                }
                if( ForVisualEditor && value != null && _followbys == null)
                    AddNext( new EndJoinPredicate() );
            }
        }

        List<JoinPredicate> _followbys = null;
        public List<JoinPredicate> Followbys {
            get { return _followbys; }
            set {
                if( _followbys != value ) {
                    _followbys = value;
                    RaisePropertyChanged( this );
                }
            }
        }

        bool _isGroup = false;
        public bool IsGroup {
            get { return _isGroup; }
            set { _isGroup = value; }
        }

        ExpressionSetCallbackHandler _entercb = null;
        public virtual ExpressionSetCallbackHandler ExprEnterCallback {
            get { return _entercb; }
            set { _entercb = value; }
        }

        ExpressionSetCallbackHandler _setcb = null;
        public virtual ExpressionSetCallbackHandler ExprSetCallback {
            get { return _setcb; }
            set { _setcb = value; }
        }

        ExpressionResetHandler _resetter = null;
        public virtual ExpressionResetHandler Resetter {
            get { return _resetter; }
            set { _resetter = value; }
        }

        bool _loadOptionsAsync = false;
        public virtual bool LoadOptionsAsync {
            get { return _loadOptionsAsync; }
            set { _loadOptionsAsync = value; }
        }

        /// <summary>
        /// The inline comment on this field is its only documentation. Nothing in this class reads
        /// the field directly.
        /// </summary>
        bool _spaceTrigger = false; //true, parse will stop after a space character encountered, otherwise, it will continue regardless space(s)
        public virtual bool SpaceTrigger {
            get { return _spaceTrigger; }
            set { _spaceTrigger = value; }
        }

        bool _blockMode = true;
        public virtual bool BlockMode { //enclose entries in a "[...]"
            get { return _blockMode; }
            set { _blockMode = value; }
        }

        /// <summary>
        /// SetState records the token it last restored from here, and ResetState clears it.
        /// </summary>
        public TextToken CurrToken = null;

        /// <summary>
        /// Restores this node's parser state from a token so parsing can resume there. For example,
        /// ParserState 1 with ParserID 2 sets State to Followbys and _contextId to 2. The slot
        /// index 2 is then written into the context's curr_followby, or, with no context, into this
        /// node's own curr_followby and also into the parent's when the id is not -1.
        /// </summary>
        public void SetState( TextToken token ) {
            StateID = token.ParserState;
            _contextId = token.ParserID;
            if( Context != null )
                Context.curr_followby = _contextId;
            else {
                if( _contextId != -1 && Parent_ != null )
                    ( Parent_ as FilterExpr ).curr_followby = _contextId;
                curr_followby = _contextId;
            }
            _matchState = token.ParserMatchState;
            CurrToken = token;
        }

        /// <summary>
        /// This is the inverse of SetState: it stamps the following token with the current state so
        /// a later SetState can resume from it. The slot id is _contextId when a context exists and
        /// curr_followby otherwise. A null token is ignored.
        /// </summary>
        public void UpdateState( TextToken next ) {
            if( next != null ) {
                next.ParserState = StateID;
                if( Context != null )
                    next.ParserID = _contextId;
                else
                    next.ParserID = curr_followby;
                next.ParserMatchState = _matchState;
            }
        }

        /// <summary>
        /// Puts this node back to the start of parsing, detached from any join slot.
        /// openFirstGroup, openFollowingGroup and closeGroup call this on operands and joins before
        /// moving them, so they are re-stamped in their new place.
        /// </summary>
        public void ResetState() {
            StateID = ( int )StateType.First;
            _contextId = -1;
            _matchState = ExprMatchState.Undefined;
            CurrToken = null;
            IsCompleted = false;
        }

        List<TextToken> _entries = new List<TextToken>();
        /// <summary>
        /// Each read sorts the list in place using TextToken's own ordering, before returning the
        /// live list. Code that indexes Entries, such as Entries[0] or Entries[i + shift], relies
        /// on that ordering, and RemoveAt through this getter changes the stored list itself.
        /// </summary>
        public List<TextToken> Entries { get { _entries.Sort(); return _entries; } }

        List<TextToken> _members = new List<TextToken>();
        /// <summary>
        /// Members is sorted on each read the same way. Insert(0, ...) through this getter only
        /// lasts until the next read re-sorts the list.
        /// </summary>
        public List<TextToken> Members { get { _members.Sort(); return _members; } }

        /// <summary>
        /// Uop is the "!" token that negates this node. childUop holds a "!" read before any
        /// FilterExpr operand exists, until openFirstGroup hands it to the new group.
        /// </summary>
        protected TextToken Uop = null;
        protected TextToken childUop = null;

        /// <summary>
        /// Records the token in this node's Entries and in the parser node's Members, with no
        /// duplicates in either, and ties the token to this node. The token gets the parser node's
        /// state and id. CurrContextID receives this node's StateID, and CurrState receives its
        /// ContextID. A toStateId of -1 leaves State unchanged. Finally, next is stamped through
        /// UpdateState.
        /// </summary>
        public void SetToken( TextToken token, IExpressionNode parser, int toStateId,
                                    TextToken next ) {
            if( !_entries.Contains( token ) )
                _entries.Add( token );
            if( !parser.Members.Contains( token ) )
                parser.Members.Add( token );

            token.ExprNode = this;
            token.ParserState = parser.StateID;
            token.ParserID = parser.ContextID;
            token.CurrContextID = StateID;
            token.CurrState = ContextID;
            token.IsNew = false;

            if( toStateId > -1 )
                State = ( StateType )toStateId;
            UpdateState( next );
        }

        /// <summary>
        /// Marks tk and every member sorted after it as orphaned. For example, with members [a, b,
        /// c] and tk = b, both b and c are orphaned and b is removed. A null tk orphans every
        /// member. The leading operand and every join always have all their members orphaned as
        /// well.
        /// </summary>
        public void RemoveMember( TextToken tk ) {
            bool to_remove = tk == null;
            _members.Sort();
            foreach( var v in _members ) {
                if( !to_remove && v == tk ) to_remove = true;
                if( to_remove ) v.Orphaned = true;
            }
            if( _first != null ) _first.RemoveMember( null );
            if( _followbys != null )
                for( int i = 0; i < _followbys.Count; i++ ) _followbys[i].RemoveMember( null );
            _members.Remove( tk );
        }

        public void AddNext( JoinPredicate next ) {
            AddNext( next, null );
        }

        /// <summary>
        /// Puts a join into the list and gives it its slot index in ContextID. TextToken.SyncLast
        /// stays true for the whole operation. The resulting token stamp and change notification
        /// depend on the final index.
        /// </summary>
        public void AddNext( JoinPredicate next, TextToken token ) {
            if( next == null ) return;

            // A join always belongs to the node that owns the list, which is the context when one
            // exists.
            next.Parent_ = ( Context == null ? this : Context );
            TextToken.SyncLast = true;

            if( _followbys == null ) {
                _followbys = new List<JoinPredicate>();
                _followbys.Add( next );
                next.ContextID = 0;
            } else {
                // last is one past the last join that has an expression, or 0 if none does. For
                // example, with [A(expr), B(null)], last is 1, so a new join with no valid index
                // is inserted at 1 and sits before the empty B.
                int last = 0;
                
                for( int i = _followbys.Count - 1; i >= 0 ; --i )
                    if( _followbys[i].Expr != null ) {
                        last = i + 1;
                        break;
                    }

                if( next.ContextID == -1 || next.ContextID >= _followbys.Count ) {
                    if( last > _followbys.Count - 1 ) {
                        _followbys.Add( next );
                        next.ContextID = _followbys.Count - 1;
                    } else {
                        _followbys.Insert( last, next );
                        next.ContextID = last;
                    }
                } else {
                    // With a valid ContextID, Modifying mode replaces that slot. Any other mode
                    // inserts at the slot, shifts every later join by one, and increments the
                    // ParserID of entries at or after the slot, so tokens keep pointing at their
                    // own joins.
                    if( EditMode == TextToken.EditModeType.Modifying )
                        _followbys[next.ContextID] = next;
                    else { //inserting
                        _followbys.Insert( next.ContextID, next );
                        for( int i = next.ContextID + 1; i < _followbys.Count; i++ )
                            _followbys[i].ShiftPosition( 1 );
                        foreach( var v in Entries )
                            if( v.ParserID >= next.ContextID )
                                v.ParserID++;
                    }
                }
            }

            if( token != null ) token.ParserID = next.ContextID;
            TextToken.SyncLast = false;
            if( next.Expr != null )
                RaisePropertyChanged( this );
        }

        /// <summary>
        /// A change is raised only if the removed join carried an expression, matching the rule
        /// AddNext uses.
        /// </summary>
        public void Remove( JoinPredicate item ) {
            _followbys.Remove( item );
            if( item.Expr != null )
                RaisePropertyChanged( this );
        }

        /// <summary>
        /// Bubbles a change up through Parent_, and the root fires ExpressionChanged with the node
        /// where the change started.
        /// </summary>
        public void RaisePropertyChanged( IExpressionNode node ) {
            if( Parent_ == null ) { if( ExpressionChanged != null ) ExpressionChanged( node ); } else Parent_.RaisePropertyChanged( node );
        }

        /// <summary>
        /// For a host node this is true only when InNode is this node. For a non-host node it is
        /// true when this node is InNode's context. Any other node type gives false.
        /// </summary>
        public bool IsExitOf( IExpressionNode InNode ) {
            if( InNode is FilterExpr ) {
                FilterExpr x = InNode as FilterExpr;
                if( x.IsHost )
                    return this == x;
                else
                    return this == x.Context;
            } else
                return false;
        }

        /// <summary>
        /// Offers completion candidates for a partial token. No node is added to the tree, although
        /// in Followbys state an empty join list is created. The "!", "(" and ")" cases each yield
        /// one token of the matching kind. A ")" at the root fails, because there is no group to
        /// close.
        /// </summary>
        public virtual bool MatchOps( int pos, string TokenStr, out List<TextToken> Hits, out string Hints ) {
            Error = "";
            Hints = "";
            // While an empty token is being deleted, the method reports success without offering
            // any candidates.
            if( TextToken.EditMode == TextToken.EditModeType.DeletingEmpty ) {
                Hits = null;
                return true;
            } else if( TokenStr == "!" ) {
                Hits = new List<TextToken>();
                TextToken tk = LexicContext.SeedToken.CreateNew();
                tk.Pos = pos;
                tk.Token_ = TokenStr;
                tk.TokenType = TextToken.Kind.LogicNot;
                tk.ExprNode = _first;
                Hits.Add( tk );

                this.MatchState = ExprMatchState.Matched;
                return true;
            } else if( TokenStr == "(" ) {
                Hits = new List<TextToken>();
                TextToken tk = LexicContext.SeedToken.CreateNew();
                tk.Pos = pos;
                tk.Token_ = TokenStr;
                tk.TokenType = TextToken.Kind.BeginGroup;
                tk.ExprNode = _first;
                Hits.Add( tk );

                this.MatchState = ExprMatchState.Matched;
                return true;
            } else if( TokenStr == ")" ) {
                if( Parent_ == null ) {
                    Hits = null;
                    this.MatchState = ExprMatchState.NotMatchStop;
                    return false;
                }
                Hits = new List<TextToken>();
                TextToken tk = LexicContext.SeedToken.CreateNew();
                tk.Pos = pos;
                tk.Token_ = TokenStr;
                tk.TokenType = TextToken.Kind.EndGroup;
                tk.ExprNode = Parent_;
                Hits.Add( tk );

                this.MatchState = ExprMatchState.Matched;
                return true;
            } else {
                // In First state, an input that LexicContext reports as ended must equal a label
                // exactly, ignoring case. Otherwise any label starting with the input counts. For
                // example, "na" matches both "Name" and "Nation", gives two hits and marks the
                // state Incomplete.
                if( State == StateType.First ) {
                    var StrToken = default( string );
                    var ended = LexicContext.IsInputEnded( TokenStr, out StrToken );
                    var hits = from pmap in Options
                               where (ended && 
                                        (  string.Compare( pmap.DisplayLabel, StrToken, true ) == 0 ||
                                           string.Compare( pmap.TranslateLabel, StrToken, true ) == 0  ) ) ||
                                     (!ended && 
                                        (  pmap.DisplayLabel.StartsWith( TokenStr, StringComparison.OrdinalIgnoreCase ) ||
                                           pmap.TranslateLabel.StartsWith( TokenStr, StringComparison.OrdinalIgnoreCase )  ) )
                               select pmap;
                    if( hits.Count() == 0 ) { 
                        Hits = null;
                        this.MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    } else {
                        Hits = new List<TextToken>();
                        foreach( var v in hits ) {
                            TextToken tk = LexicContext.SeedToken.CreateNew();
                            tk.Pos = pos;
                            tk.Token_ = v.DisplayLabel;
                            // An option labelled "!" or "(" becomes a token of that kind. Any
                            // other option becomes a Param token with translated help text shown
                            // as an alias.
                            if( tk.Token_ != "!" && tk.Token_ != "(" ) {
                                tk.HelpInfo = LexicContext.TranslateResource( v.PropertyName_, v.DisplayLabel );
                                tk.HelpAsAlias = true;
                                tk.TokenType = TextToken.Kind.Param;
                            } else if( tk.Token_ == "!" )
                                tk.TokenType = TextToken.Kind.LogicNot;
                            else if( tk.Token_ == "(" )
                                tk.TokenType = TextToken.Kind.BeginGroup;
                            tk.ExprNode = v.Predicate;
                            Hits.Add( tk );
                        }
                        // A single hit counts as Incomplete while deleting, so the user is not
                        // locked into that candidate.
                        if( Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting) )
                            this.MatchState = ExprMatchState.Incomplete;
                        else
                            this.MatchState = ExprMatchState.Matched;
                        return true;
                    }
                } else if( State == StateType.Followbys ) {
                    // Join candidates come from a temporary JoinPredicate attached to the owning
                    // node but never added to the list. curr_followby is reset to -1 before it
                    // runs.
                    if( _followbys == null ) _followbys = new List<JoinPredicate>();
                    var test = new JoinPredicate();
                    test.Parent_ = ( Context == null ? this : Context );
                    curr_followby = -1;
                    this.MatchState = ExprMatchState.Delegated;
                    return test.MatchOps( pos, TokenStr, out Hits, out Hints );
                }
                // The Closed state offers nothing and stops matching.
                Hits = null;
                this.MatchState = ExprMatchState.NotMatchStop;
                return false;
            }
        }

        public EOFTextToken EOF { get; set; }
		
		/// <summary>
		/// These supply the format strings used to wrap translated text in negation and in
		/// parentheses.
		/// </summary>
		private NotOp nop = new NotOp();
		private BraceOp braceop = new BraceOp();

		/// <summary>
		/// Consumes input at pos. On success, offset is the number of characters used, including
		/// trailing spaces skipped by SkipSpace, and Tokens holds the new tokens. On failure,
		/// failPos marks where parsing stopped. In First state, pos must lie inside InStr, because
		/// InStr[pos] is read before any length check.
		/// </summary>
		public virtual bool ParseExpr( int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos ) {
            Error = "";
            offset = 0;
            failPos = -1;
            Tokens = null;
            _isCompleted = true;

            if( State == StateType.First )
            {
                if( InStr[pos] == '!' )
                {
                    ExpressionResetHandler cb = null;
                    Tokens = new List<TextToken>();
                    TextToken tk = LexicContext.SeedToken.CreateNew();
                    tk.Pos = pos;
                    tk.Token_ = "!";
                    tk.ParserID = -1;
                    tk.TokenType = TextToken.Kind.Uop;
                    Tokens.Add( tk );
                    // With no context, a "!" that comes before any FilterExpr operand is parked in
                    // childUop. Otherwise it negates the existing operand right away, and its
                    // reset callback undoes the negation and removes the token from that operand.
                    if( Context == null ) { 
                        if( _first == null || !( _first is FilterExpr ) ) childUop = tk;
                        else {
                            ( _first as FilterExpr ).Uop = tk;
                            if( tk.Token_ == "!" ) {
                                ( _first as FilterExpr ).Positive = false;
                                tk.Attach( cb ?? ( cb = delegate( TextToken t ) {
                                    ( _first as FilterExpr ).Positive = true;
                                    _first.Entries.Remove( t );
                                    _first.Members.Remove( tk );
                                    ( _first as FilterExpr ).Uop = null;
                                } ) );
                            }
                            _first.Members.Insert( 0, tk ); // must display before list item(s), but seed and parse on list item
                        }
                    } else {
                        // Within a context, the "!" becomes this node's Uop. It negates
                        // immediately only if this node is already a group. Otherwise
                        // openFollowingGroup applies it when a "(" follows.
                        Uop = tk;
                        if( IsGroup ) {
                            if( tk.Token_ == "!" ) {
                                Positive = false;
                                tk.Attach( cb ?? ( cb = delegate( TextToken t ) {
                                    Positive = true;
                                    Entries.Remove( Uop );
                                    Members.Remove( Uop );
                                    Uop = null;
                                } ) );
                            }
                            _members.Insert( 0, tk );
                        }
                    }
                    offset += 1;
                    LexicContext.SkipSpace( pos, InStr, Tokens, ref offset );

                    // The state passed is the current one, First, so the token after "!" is still
                    // parsed as an operand.
                    SetToken( tk, this, ( int )State, NextToken );
                    MatchState = ExprMatchState.SuccessMatch;
                    _isCompleted = false;
                    return true;
                }
                if( InStr[pos] == '(' )
                {
                    // A _contextId of -1 means this node is not tied to a join slot, so the group
                    // wraps the leading operand. Otherwise the group takes over this node's slot
                    // in its parent's join list.
                    if( _contextId == -1 ) // has list items
                        openFirstGroup( pos, InStr, NextToken, ref offset, ref Tokens );
                    else // no list items
                        openFollowingGroup( pos, InStr, NextToken, ref offset, ref Tokens );
                    MatchState = ExprMatchState.SuccessMatch;
                    return true;
                }
                // A ")" in place of an operand closes the enclosing group. At the root there is
                // none, so parsing fails at pos.
                if( InStr[pos] == ')' ) 
                {
                    if( Parent_ == null ) {
                        failPos = pos;
                        MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    } else {
                        closeGroup( NextToken );
                        bool succ = addLastToken( pos, InStr, NextToken, ref offset, ref Tokens );
                        MatchState = succ? ExprMatchState.Matched : ExprMatchState.NotMatchStop;
                        return succ;
                    }
                }
                // Hits are keyed by label length, so Last() picks the longest label. For example,
                // for "NameEx = 1", the labels "Name" and "NameEx" give keys 4 and 6, and "NameEx"
                // wins. Matching labels must differ in length, because SortedDictionary.Add throws
                // on a repeated key.
                var hits = new SortedDictionary<int, PredicateMap>();
                foreach( var v in Options )
                    if( LexicContext.StartAt( v.DisplayLabel, pos, InStr ) ) {
                        if( v.DisplayLabel == "(" )
                        {
                            continue; //check parenthesis after list condition, but make sure the custom definitions use exact "(" as DisplayLabel
                        }
                        hits.Add( v.DisplayLabel.Length, v );
                    }
                if( hits.Count > 0 ) {
                    var hited = hits.Last();
                    Tokens = new List<TextToken>();
                    TextToken tk = LexicContext.SeedToken.CreateNew();
                    tk.Pos = pos;
                    // The token text is copied from the input, so it keeps the casing the user
                    // typed.
                    tk.Token_ = InStr.Substring( pos, hited.Key );
                    tk.TokenType = TextToken.Kind.Param;
                    Tokens.Add( tk );
                    IExpressionNode fn = null;
                    // A parent-access label takes its operand from GetFilter. Any other label
                    // clones the predicate template, so each parse gets its own instance.
                    if( IsParentAccess( tk.Token_ ) ) fn = GetFilter( tk.Token_ );
                    if( fn == null )
                        _first = hited.Value.Predicate.Clone();
                    else
                        _first = fn;
                    _first.Parent_ = ( Context != null ? Context : this );
                    _first.ContextID = _contextId;
                    _first.Members.Add( tk );
                    // A cloned predicate is set to state 4. A GetFilter operand starts in First
                    // and gets an OutterExpr: this node or its context, or, under MemberAccess,
                    // this node's own OutterExpr.
                    if( fn == null )
                        _first.SetToken( tk, this, 4, NextToken );
                    else {
                        if( !MemberAccess )
                            ( _first as FilterExpr ).OutterExpr = ( Context != null ? Context : this );
                        else
                            ( _first as FilterExpr ).OutterExpr = OutterExpr;
                        _first.SetToken( tk, this, ( int )StateType.First, NextToken );
                    }
                    tk.LeftSkip = OutterExpr == null;
                    // Deleting the token orphans the operand's members from this token onward and
                    // drops the operand.
                    tk.Attach( delegate( TextToken t ) {
                        _first.RemoveMember( t );
                        _first = null;
                    } );

                    offset += hited.Key;
                    LexicContext.SkipSpace( pos, InStr, Tokens, ref offset );
                    MatchState = ExprMatchState.SuccessMatch;
                    return true;
                } else {
                    // When no label matched, the next input token is compared with the start of
                    // each option's PropertyName_. Any such match gives Incomplete, and none gives
                    // NotMatchStop. Either way the call returns false with failPos set to pos.
                    var nexttk = LexicContext.GetNextToken( pos, InStr, ref offset );
                    var hits2 = from pmap in Options
                                where pmap.PropertyName_.StartsWith( nexttk )
                                select pmap;
                    if( hits2.Count() == 0 ) 
                        this.MatchState = ExprMatchState.NotMatchStop;
                    else
                        this.MatchState = ExprMatchState.Incomplete;
                    failPos = pos;
                    return false;
                }
            } else if( State == StateType.Followbys ) {
                // Reaching the end of input while expecting joins closes this node successfully,
                // without producing a token.
                if( pos == InStr.Length ) {
                    State = StateType.Closed;
                    MatchState = ExprMatchState.SuccessMatch;
                    return true;
                }
                if( InStr[pos] == ')' ) 
                {
                    if( Parent_ == null ) {
                        failPos = pos;
                        return false;
                    } else {
                        closeGroup( NextToken );
                        bool succ = addLastToken( pos, InStr, NextToken, ref offset, ref Tokens );
                        MatchState = succ ? ExprMatchState.Matched : ExprMatchState.NotMatchStop;
                        return succ;
                    }
                }
                // Joins are always stored on the context when one exists. The slot is this node's
                // curr_followby for a host, or its own _contextId when it lives in a context.
                var context = Context == null ? this : Context;
                var cff = Context == null ? curr_followby : _contextId;
                context.curr_followby = cff;
                var expr = default( JoinPredicate );
                var doadd = false;
                // The first join creates the list, and Modifying an existing valid slot reuses
                // that join. In every other case a new join is created, and after a successful
                // parse it is added through AddNext.
                if( context._followbys == null ) {
                    context._followbys = new List<JoinPredicate>();
                    expr = new JoinPredicate();
                    expr.Parent_ = context;
                    doadd = true;
                } else if( cff != -1 && cff < context._followbys.Count && EditMode == TextToken.EditModeType.Modifying ) {
                    expr = context._followbys[cff];
                } else {
                    expr = new JoinPredicate();
                    expr.Parent_ = context;
                    doadd = true;
                }
                // The new join is given the slot after the current one. AddNext may still choose
                // its final position.
                expr.ContextID = context.curr_followby + 1;
                bool succ_ = expr.ParseExpr( pos, InStr, NextToken, out offset, out Tokens, out failPos );
                // A successful parse must return at least one token, because Tokens[0] is stamped
                // with the join's index. After an append, curr_followby points at the last join
                // before the stamp, and then moves one past it.
                if( succ_ ) {
                    if( doadd ) {
                        context.AddNext( expr );
                        if( EditMode != TextToken.EditModeType.Inserting )
                            context.curr_followby = context._followbys.Count - 1;
                    }
                    Tokens[0].ParserID = context.curr_followby;
                    Tokens[0].IsNew = false;
                    if( doadd )
                        context.curr_followby++;
                }
                MatchState = ExprMatchState.Delegated;
                return succ_;
            } else {
                failPos = pos;
                Tokens = null;
                return false;
            }
        }

        /// <summary>
        /// A virtual hook for re-parsing. Here it simply parses again from scratch.
        /// </summary>
        public virtual bool ReParseExpr( int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos )
        {
            return ParseExpr( pos, InStr, NextToken, out offset, out Tokens, out failPos );
        }

        TextToken nextJoin( int i )
        {
            if( _followbys != null && i < _followbys.Count - 1 )
            {
                if( _followbys[i + 1].Members.Count > 0 ) return _followbys[i + 1].Members[0];
                return null;
            }
            else if( Parent_ != null )
                return nextJoin( _contextId );
            return EOF;
        }

        /// <summary>
        /// Wraps the leading operand in a new group created by CreateNew, which becomes _first and
        /// takes the old operand as its own _first. This node's joins and their entry tokens move
        /// into the group, so the operand and its following joins become "( ... )". A parked
        /// childUop negates the new group.
        /// </summary>
        void openFirstGroup( int pos, string InStr, TextToken NextToken, ref int offset, ref List<TextToken> Tokens )
        {
            var oldFirst = _first;
            _first = CreateNew();
            _first.ContextID = _contextId;
            ( _first as FilterExpr ).IsGroup = true;
            _first.Parent_ = this;
            ExpressionResetHandler cb = null;
            if( childUop != null ) {
                if( childUop.Token_ == "!" ) {
                    ( _first as FilterExpr ).Positive = false;
                    childUop.Attach( cb ?? ( cb = delegate( TextToken t ) {
                        ( _first as FilterExpr ).Positive = true;
                        _first.Entries.Remove( childUop );
                        _first.Members.Remove( childUop );
                        ( _first as FilterExpr ).Uop = null;
                    } ) );
                }
                _first.Members.Add( childUop );
                ( _first as FilterExpr ).Uop = childUop;
                childUop = null;
            }
            Tokens = new List<TextToken>();
            TextToken tk = LexicContext.SeedToken.CreateNew();
            tk.Pos = pos;
            tk.Token_ = "(";
            tk.ParserID = -1;
            tk.TokenType = TextToken.Kind.BeginGroup;
            // Deleting the "(" calls the empty popUpFirstGroup hook and removes the token from the
            // group's entries and members. The tree restructuring is not undone.
            tk.Attach( delegate( TextToken t ) {
                popUpFirstGroup( NextToken );
                _first.Entries.Remove( t );
                _first.RemoveMember( t );
            } );
            _first.Members.Add( tk );
            Tokens.Add( tk );
            offset += 1;
            LexicContext.SkipSpace( pos, InStr, Tokens, ref offset );
            _first.SetToken( tk, this, ( int )StateType.First, NextToken );

            if( oldFirst != null ) {
                var oldastf = oldFirst as FilterExpr;
                var newastf = _first as FilterExpr;
                int offi = 0;
                // A "!" on the old operand that sits before the "(" moves to the group, together
                // with its negation, its member token and its matching entry. The old operand
                // becomes positive again.
                if( oldastf != null && oldastf.Uop != null && pos > oldastf.Members[0].Pos ) {
                    if( !oldastf.Positive ) {
                        newastf.Positive = false;
                        oldastf.Positive = true;
                    }
                    newastf._members.Insert( 0, oldastf.Members[0] );
                    newastf.Uop = oldastf.Uop;
                    oldastf.Members.RemoveAt( 0 );
                    for( int i = 0; i < 2; i++ ) // 1 or 2
                        if( oldastf.Entries[i].Token_ == oldastf.Uop.Token_ ) {
                            var uopEntry = oldastf.Entries[i];
                            newastf._entries.Add( uopEntry );
                            oldastf._entries.Remove( uopEntry );
                            newastf._entries.Sort();
                            uopEntry.ExprNode = newastf;
                        }
                    oldastf.Uop = null;
                }
                // The old operand restarts from First under the group. Skipping the leading "("
                // and "!" entries, the first remaining entry of this node is re-stamped onto the
                // group, which moves it to Followbys. With no entries, the group is simply set to
                // Followbys.
                oldFirst.ResetState();
                newastf._first = oldFirst;
                oldFirst.Parent_ = _first;
                var entryShift_ = 0;
                if( Entries.Count > 0 ) {
                    entryShift_ = entryShift( Entries );
                    if( Entries.Count > entryShift_ ) {
                        _first.SetToken( Entries[entryShift_], _first, ( int )( StateType.Followbys ), null );
                        Entries.RemoveAt( entryShift_ );
                    }
                } else _first.StateID = ( int )StateType.Followbys;
                // Join i pairs with entry i + shift. Each pair is reset and re-added to the group,
                // so AddNext assigns new slots and ParserIDs. The joins and their entries are then
                // removed from this node.
                if( _followbys != null ) {
                    for( int i = 0; i < _followbys.Count; i++ ) {
                        _followbys[i].ResetState();
                        if( i + entryShift_ < Entries.Count ) {
                            _first.SetToken( Entries[i + entryShift_], _first, -1, null );
                            ( _first as FilterExpr ).AddNext( _followbys[i], Entries[i + entryShift_] );
                        } else
                            ( _first as FilterExpr ).AddNext( _followbys[i] );
                    }
                    int fcount = _followbys.Count;
                    for( int i = 0; i < fcount; i++ ) {
                        _followbys.RemoveAt( 0 );
                        if( Entries.Count > entryShift_ )
                            Entries.RemoveAt( entryShift_ );
                    }

                    // A trailing ")" member of this node is renumbered to the group's join count,
                    // so it points past the joins that were moved.
                    if( _members.Count > 1 && Members[Members.Count - 1].Token_ == ")" )
                        Members[Members.Count - 1].ParserID = ( _first as FilterExpr )._followbys.Count;
                }
            }
        }

        /// <summary>
        /// An empty hook, called from the "(" token's reset callback before that token is removed.
        /// </summary>
        void popUpFirstGroup( TextToken NextToken ) { }

        /// <summary>
        /// Handles a "(" that appears inside a join slot. A non-host node becomes the group itself:
        /// it is re-parented from Context to its former context, and the context link is cleared. A
        /// host node is replaced in its parent's slot by a new group that takes this node as its
        /// leading operand. Joins after the slot then move into the group.
        /// </summary>
        void openFollowingGroup( int pos, string InStr, TextToken NextToken, ref int offset, ref List<TextToken> Tokens )
        {
            ExpressionResetHandler cb = null;
			// A pending "!" negates this node. Its reset callback restores Positive and removes
			// the token.
			if( Uop != null ) {
				if( Uop.Token_ == "!" ) {
                    Positive = false;
                    Uop.Attach( cb ?? ( cb = delegate( TextToken t ) {
						Positive = true;
						Entries.Remove( Uop );
						Members.Remove( Uop );
						Uop = null;
                    } ) );
                }
                _members.Add( Uop );
			}			
            var temp = default( FilterExpr );
            var newt = default( FilterExpr );
            var context = default( int );
            var wasHost = false;
            var keeper = default( TextToken );
            if( !IsHost ) {
                Parent_ = Context;
                temp = Context;
				_context = null;
                newt = this;
                context = _contextId;
                wasHost = false;
            } else {
                temp = Parent_ as FilterExpr;
				newt = CreateNew() as FilterExpr;
                temp._followbys[_contextId].Expr = newt;
                newt.Parent_ = temp;
                newt._first = this;
                Parent_ = newt;
                newt._contextId = _contextId;
                context = _contextId;
                // In the host case, a "!" before the "(" moves to the new group along with its
                // negation. Its entry is kept in keeper, so it can be chained between this node's
                // first entry and the "(" token.
                if( Uop != null && pos > Members[0].Pos ) 
				{
                    if( !Positive ) {
                        newt.Positive = false;
                        Positive = true;
                    }
                    newt._members.Insert( 0, Members[0] );
                    newt.Uop = Uop;
                    Members.RemoveAt( 0 );
                    for( int i = 0; i < 2; i++ ) // 1 or 2
                        if( Entries[i].Token_ == Uop.Token_ ) {
                            keeper = Entries[i];
                            _entries.Remove( keeper );
                        }
					Uop = null;
                }
                newt._entries.Sort();
                wasHost = true;
            }
            newt.IsGroup = true;
            newt.IsHost = true;
            Tokens = new List<TextToken>();
            TextToken tk = LexicContext.SeedToken.CreateNew();
            tk.Pos = pos;
            tk.Token_ = "(";
            tk.ParserID = -1;
            tk.TokenType = TextToken.Kind.BeginGroup;
            tk.Attach( delegate( TextToken x ) {
                newt.popUpFollowingGroup( NextToken );
                newt.Entries.Remove( x );
                newt.RemoveMember( x );
            } );
            Tokens.Add( tk );
            offset += 1;
            LexicContext.SkipSpace( pos, InStr, Tokens, ref offset );
            // The first entry, then keeper if present, then "(" are stamped onto the new group in
            // that order. Each SetToken passes its state on to the next token. This node then
            // restarts from First as the group's leading operand.
            if( wasHost ) { // here we have replaced context "(" with _first "("
                if( keeper == null )
                    newt.SetToken( Entries[0], newt, -1, tk );
                else {
                    newt.SetToken( Entries[0], newt, -1, keeper ); // set up connection from left to right
                    newt.SetToken( keeper, newt, -1, tk );
                }
                Entries.RemoveAt( 0 );
                ResetState();

                ( Parent_ as FilterExpr )._entries.Sort();
                _contextId = -1;
            }
            // The "(" is registered in this node's entries and in the group's members, and this
            // node stays in First so the group's contents are parsed next.
            SetToken( tk, newt, ( int )StateType.First, NextToken );
            if( !wasHost )
                _contextId = -1;
            // Using temp, the former parent or context, the entry after this slot (context + shift
            // + 1) goes to the group with its ParserID cleared. Later joins and their entries move
            // across the same way as in openFirstGroup.
            var entryShift_ = 0;
            if( temp.Entries.Count > 0 ) {
                entryShift_ = entryShift( temp.Entries );
                if( temp.Entries.Count > context + entryShift_ + 1 ) {
                    newt.SetToken( temp.Entries[context + entryShift_ + 1], newt, -1, null );
                    temp.Entries[context + entryShift_ + 1].ParserID = -1;
                    temp.Entries.RemoveAt( context + entryShift_ + 1 );
                }
            }
            if( temp._followbys != null ) {
                for( int i = context + 1; i < temp._followbys.Count; i++ ) {
                    temp._followbys[i].ResetState();
                    if( i + entryShift_ < temp.Entries.Count ) {
                        newt.SetToken( temp.Entries[i + entryShift_], newt, -1, null );
                        newt.AddNext( temp._followbys[i], temp.Entries[i + entryShift_] );
                    } else
                        newt.AddNext( temp._followbys[i] );
                }
                int prevs = temp._followbys.Count;
                for( int i = context + 1; i < prevs; i++ ) {
                    temp._followbys.RemoveAt( context + 1 );
                    if( temp.Entries.Count > context + entryShift_ + 1 )
                        temp.Entries.RemoveAt( context + entryShift_ + 1 );
                }
                // A trailing ")" member of the former parent is renumbered to the group's join
                // count.
                if( temp._members.Count > 1 && temp.Members[temp.Members.Count - 1].Token_ == ")" )
                    temp.Members[temp.Members.Count - 1].ParserID = newt._followbys.Count;
            }
        }

        /// <summary>
        /// An empty hook, called from the reset callback of the "(" created by openFollowingGroup.
        /// </summary>
        void popUpFollowingGroup( TextToken NextToken ) { }

        void closeGroup( TextToken NextToken ) {
            // Regrouping runs only when no edit is in progress or while block parsing.
            if( TextToken.EditMode != TextToken.EditModeType.None &&
                TextToken.EditMode != TextToken.EditModeType.BlockParsing )
                return;
            // On ")", joins from curr_followby onward belong after the group, so they move to the
            // host, which is the parent or the parent's context. The host's curr_followby is set
            // to its join count so these joins are appended. Each join pairs with the entry at
            // index i + shift + 1.
            if( _followbys != null && curr_followby < _followbys.Count ) {
                var host = Parent_ as FilterExpr;

                if( host.Context != null )
                    host = host.Context;
                host.curr_followby = ( host._followbys == null ? 0 : host._followbys.Count );

                var entryShift_ = entryShift( Entries );

                for( int i = curr_followby; i < _followbys.Count; i++ ) {
                    _followbys[i].ResetState();
                    if( i + entryShift_ + 1 < Entries.Count ) {
                        host.SetToken( Entries[i + entryShift_ + 1], host, -1, null );
                        host.AddNext( _followbys[i], Entries[i + entryShift_ + 1] );
                    } else
                        host.AddNext( _followbys[i] );
                }
                int fcount = _followbys.Count;
                for( int i = curr_followby; i < fcount; i++ ) {
                    _followbys.RemoveAt( curr_followby );
                    if( Entries.Count > curr_followby + entryShift_ + 1 )
                        Entries.RemoveAt( curr_followby + entryShift_ + 1 );
                }
                // The host's trailing ")" member is renumbered to the host's new join count.
                if( host.Members.Count > 1 && host.Members[host.Members.Count - 1].Token_ == ")" )
                    host.Members[host.Members.Count - 1].ParserID = host._followbys.Count;
            }
        }

        /// <summary>
        /// An empty hook, called from the reset callback of the ")" token before that token is
        /// removed.
        /// </summary>
        void openClosedGroup( TextToken NextToken ) { }

        /// <summary>
        /// Counts the leading "(" and "!" entries that precede the operand tokens, allowing one
        /// token before the "(". For example, ["(", "!"] gives 2, [x, "(", "!"] gives 3, [x, "("]
        /// gives 2, [x, "!"] gives 2, a leading "!" not followed by "(" or "!" gives 1, and
        /// anything else gives 0. The list must not be empty.
        /// </summary>
        int entryShift( List<TextToken> Entries ) {
            int shift;
            if( Entries[0].Token_ == "(" ) {
                shift = 1;
                if( Entries.Count > 1 && Entries[1].Token_ == "!" )
                    shift++;
            } else if( Entries.Count > 1 && Entries[1].Token_ == "(" ) {
                shift = 2;
                if( Entries.Count > 2 && Entries[2].Token_ == "!" )
                    shift++;
            } else if( Entries.Count > 1 && Entries[1].Token_ == "!" ) {
                shift = 2;
            } else {
                shift = 0;
                if( Entries.Count > 0 && Entries[0].Token_ == "!" )
                    shift++;
            }
            return shift;
        }

        /// <summary>
        /// Creates the ")" token with a ParserID equal to this node's join count, and registers it
        /// on the host (parent, or the parent's context) in Followbys state, so parsing continues
        /// with joins after the group. Deleting the token removes it from the host. Always returns
        /// true.
        /// </summary>
        bool addLastToken( int pos, string InStr, TextToken NextToken, ref int offset, ref List<TextToken> Tokens ) {
            var context = ( Parent_ as FilterExpr );
            if( context.Context != null )
                context = context.Context;
            Tokens = new List<TextToken>();
            TextToken tk = LexicContext.SeedToken.CreateNew();
            tk.Pos = pos;
            tk.Token_ = ")";
            tk.TokenType = TextToken.Kind.EndGroup;
            tk.ParserID = ( _followbys == null ? 0 : _followbys.Count );
            tk.IsNew = false;
            tk.Attach( delegate( TextToken t ) {
                openClosedGroup( NextToken );
                context.Entries.Remove( t );
                context.RemoveMember( t );
            } );
            Tokens.Add( tk );
            offset += 1;
            LexicContext.SkipSpace( pos, InStr, Tokens, ref offset );
            context.SetToken( tk, this, ( int )StateType.Followbys, NextToken );
            return true;
        }

        /// <summary>
        /// This overload and the two that follow fill in the defaults: no second parameter
        /// expression and translated text turned on.
        /// </summary>
        public virtual System.Linq.Expressions.Expression Output( System.Linq.Expressions.Expression d, out string strexpr ) {
            return Output( d, null, true, out strexpr );
        }

        public virtual System.Linq.Expressions.Expression Output( System.Linq.Expressions.Expression d, bool translatestr, out string strexpr ) {
            return Output( d, null, translatestr, out strexpr );
        }
		
		public virtual System.Linq.Expressions.Expression Output(System.Linq.Expressions.Expression d, System.Linq.Expressions.Expression p, out string strexpr) {
			return Output( d, p, true, out strexpr );
		}

        /// <summary>
        /// Builds the LINQ predicate where &amp;&amp; binds tighter than ||. reduceExpr folds runs
        /// of &amp;&amp; from the end, and those runs are joined with OrElse. For example, A || B
        /// &amp;&amp; C, with joins [||B, &amp;&amp;C], gives OrElse(A, AndAlso(B, C)). With no
        /// leading operand, the result is null and the text is empty.
        /// </summary>
        public virtual System.Linq.Expressions.Expression Output( System.Linq.Expressions.Expression d, System.Linq.Expressions.Expression p, bool translatestr, out string strexpr ) {
            if( _first == null ) {
                strexpr = "";
                return null;
            }
            // Negated nodes, and FilterExpr operands that are not member access, are marked as
            // groups, so their text is wrapped in parentheses.
            if( !Positive ) IsGroup = true;
            if( _first is FilterExpr && !( _first as FilterExpr ).MemberAccess ) ( _first as FilterExpr ).IsGroup = true;
            var final = default( System.Linq.Expressions.Expression );
            var cfinal = default( System.Linq.Expressions.Expression );
            if( _followbys == null || _followbys.Count == 0 )
                cfinal = ChainTrans( d, p, translatestr, out strexpr );
            else {
                var i = _followbys.Count - 1;
                var s = default( string );
                cfinal = reduceExpr( d, p, "&&", ref i, translatestr, out s );
                strexpr = s;
                for( ; i >= -1; ) {
                    var final1 = reduceExpr( d, p, "&&", ref i, translatestr, out s );
                    cfinal = System.Linq.Expressions.Expression.OrElse( final1, cfinal );
                    if( translatestr ) strexpr = string.Format( StringResources.OrFmt, s, strexpr );
                }
            }
            // Negated text that already starts with "(" and ends with ")" gets only the negation
            // format. Otherwise it is wrapped in braces first.
            if( !Positive ) {
                final = System.Linq.Expressions.Expression.Not( cfinal );
                if( translatestr ) {
                    if( strexpr.StartsWith( "(" ) && strexpr.EndsWith( ")" ) )
                        strexpr = string.Format( nop.Format, strexpr );
                    else strexpr = string.Format( nop.Format, string.Format( braceop.Format, strexpr ) );
                }
            } else {
                final = cfinal;
                if( translatestr ) {
                    if( IsGroup ) strexpr = string.Format( braceop.Format, strexpr );
                }
            }
            return final;

        }

        /// <summary>
        /// A virtual hook that renders the leading operand. reduceExpr uses it when the index
        /// reaches -1.
        /// </summary>
        public virtual System.Linq.Expressions.Expression ChainTrans( System.Linq.Expressions.Expression d, System.Linq.Expressions.Expression p, bool translatestr, out string strexpr ) {
            return _first.Output( d, p, translatestr, out strexpr );
        }

        /// <summary>
        /// Starting at join i, walks left while each join's operator matches op, and folds the
        /// expressions with AndAlso. i then moves past that run. For example, with [&amp;&amp;B]
        /// and i = 0, the result is AndAlso(A, B) and i becomes -2. With i = -1, the leading
        /// operand alone is returned and i becomes -2.
        /// </summary>
        System.Linq.Expressions.Expression reduceExpr( System.Linq.Expressions.Expression d,  System.Linq.Expressions.Expression p, string op, ref int i, bool translatestr, out string strexpr ) {
            if( i == -1 ) {
                i--;
                return ChainTrans( d, p, translatestr, out strexpr );
            } else {
                var alts = default( string );
                int c = 0;
                var final = _followbys[i].Expr.Output( d, p, translatestr, out alts );
                strexpr = alts;
                for( int j = 0; j <= i; j++ ) {
                    if( _followbys[i - j].BoolOperator.OP != op ) break;
                    var final2 = ( i - j - 1 >= 0 ? _followbys[i - j - 1].Expr.Output( d, p, translatestr, out alts ) : ChainTrans( d, p, translatestr, out alts ) );
                    final = System.Linq.Expressions.Expression.AndAlso( final2, final );
                    if( translatestr ) strexpr = string.Format( StringResources.AndFmt, alts, strexpr );
                    c++;
                }
                i = i - ( c + 1 );
                return final;
            }
        }

        /// <summary>
        /// This overload and the two that follow fill in a null entity and translated text where
        /// they are not given.
        /// </summary>
        public void ToSql( CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, out string expr ) {
            ToSql(cntx, rspecs, sqlexpr, joins, null, true, out expr);
        }

        public void ToSql( CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, bool translatestr, out string expr ) {
            ToSql( cntx, rspecs, sqlexpr, joins, null, translatestr, out expr );
        }

        public void ToSql( CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, out string expr ) {
            ToSql(cntx, rspecs, sqlexpr, joins, entity, true, out expr);
        }

        /// <summary>
        /// Writes SQL strictly left to right in join order, with " And " or " Or " and no
        /// precedence regrouping, unlike Output. The clause is built in its own SqlQueryExpr, so
        /// "Not ( " or "( " can be put in front of it before it is appended to sqlexpr.
        /// </summary>
        public void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr) {
            if( _first == null ) {
                expr = "";
                return;
            }
            if( !Positive ) IsGroup = true;
            if( _first is FilterExpr && !( _first as FilterExpr ).MemberAccess ) ( _first as FilterExpr ).IsGroup = true;
            var final = default( string );
            var clauseSql = new SqlQueryExpr();
            // Only the leading operand inherits the caller's CurrentPath and PathAppended. Both
            // are cleared before the joins are translated.
            clauseSql.CurrentPath = sqlexpr.CurrentPath;
            clauseSql.PathAppended = sqlexpr.PathAppended;
            SqlChainTrans( cntx, rspecs, clauseSql, joins, entity, translatestr, out final );
            clauseSql.CurrentPath = "";
            clauseSql.PathAppended = false;
            expr = (translatestr ? final : "");
            if( _followbys != null && _followbys.Count > 0 ) {
                for( int i = 0; i < _followbys.Count; i++ ) {
                    if( _followbys[i].BoolOperator.OP == "||" ) {
                        clauseSql.FilterExpr.Append( " Or " );
                        // Each join's expression is translated through the overload that always
                        // produces text, while the text is combined only when translatestr is set.
                        _followbys[i].Expr.ToSql( cntx, rspecs, clauseSql, joins, entity, out final );
                        if( translatestr )
                            expr = string.Format( StringResources.OrFmt, expr, final );
                    } else {
                        clauseSql.FilterExpr.Append( " And " );
                        _followbys[i].Expr.ToSql( cntx, rspecs, clauseSql, joins, entity, out final );
                        if( translatestr )
                            expr = string.Format( StringResources.AndFmt, expr, final );
                    }

                }
            }
            // A negated node or a group is wrapped as "Not ( ... )" or "( ... )" in the SQL, with
            // matching formats for the translated text.
            if( !Positive || IsGroup ) {
                clauseSql.FilterExpr.Insert( 0, ( Positive ? "" : "Not " ) + "( " );
                clauseSql.FilterExpr.Append( " )" );
                if( translatestr ) {
                    if( Positive )
                        expr = string.Format( braceop.Format, expr );
                    else if( expr.StartsWith( "(" ) && expr.EndsWith( ")" ) )
                        expr = string.Format( nop.Format, expr );
                    else
                        expr = string.Format( nop.Format, string.Format( braceop.Format, expr ) );
                }
            } 
            sqlexpr.FilterExpr.Append( clauseSql.FilterExpr + "" );
        }

        /// <summary>
        /// A virtual hook that clears joins.CurrentRef before translating the leading operand into
        /// sqlexpr.
        /// </summary>
        public virtual void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr) {
            joins.CurrentRef = null;
            _first.ToSql( cntx, rspecs, sqlexpr, joins, entity, out expr );
        }
    }
}
