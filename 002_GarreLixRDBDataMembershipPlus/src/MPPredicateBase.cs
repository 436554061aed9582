/*
 * Models query predicates as nodes of a parsed expression tree and ties them to the text tokens
 * the parser produces. PredicateMap pairs an entity set and property with a display label, a
 * lazily translated label and a predicate. UnitPredicateBase keeps each node's parser state, links
 * weakly to its parent and strongly to its children, and copies state to and from TextToken
 * objects so parsing can resume from a token. QuotablePredicate adds scanning and unquoting of
 * string values in plain and @-prefixed forms.
 */
namespace GarreLix.RDB.Data.MembershipPlus {
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus.Resources;

 ///////////////////////////////////
 // class PredicateMap
 ///////////////////////////////////
 
 public class PredicateMap {
  public PredicateMap() {}

  public PredicateMap(String setpath, String setname, String property, String name, UnitPredicateBase pred = null) {
   SetPath_ = setpath;
   SetName_ = setname;
   PropertyName_ = property;
   DisplayLabel = name;
   Predicate = pred;
  }

  public String SetPath_ { get; set; } 
  
  public String SetName_ { get; set; }

  public String PropertyName_ {
      get { return _propName; }
      set { _propName = value; }
  }
  private String _propName = "";

  public String DisplayLabel
  {
      get { return _displayLabel; }
      set { _displayLabel = value; }
  }
  private String _displayLabel = "";

  public String TranslateLabel
  {
      get {
       // Computed once on first read and cached; later changes to PropertyName_ or DisplayLabel do
       // not refresh it, and the setter discards any assigned value.
       if (_transLabel == null) _transLabel = LexicContext.TranslateResource(PropertyName_, DisplayLabel);
       return _transLabel;
      }
      set {
      }
  }
  private String _transLabel = null;

  public String Description {
      get { return _description; }
      set { _description = value; }
  }
  private String _description = "";
  
  public UnitPredicateBase Predicate { get; set; }
  
 } // PredicateMap 


 ///////////////////////////////////
 // class UnitPredicateBase
 ///////////////////////////////////
 
 public abstract class UnitPredicateBase : IExpressionNode {
 
  public System.Type EntityType;  
  public System.Type MemberType;
  
  /// <summary>
  /// UnitPredicateBase ctor.
  /// </summary>
  protected UnitPredicateBase() {}
  
  /// <summary>
  /// SetValue
  /// </summary>
  public abstract void SetValue(object val);
 
  /// <summary>
  /// Clone
  /// </summary>
  public abstract UnitPredicateBase Clone();

  /// <summary>
  /// SetPath_
  /// </summary>
  public abstract String SetPath_ { get; set; } 
  /// <summary>
  /// SetName_
  /// </summary>
  public abstract String SetName_ { get; set; } 
  
  /// <summary>
  /// PropertyName_
  /// </summary>
  public abstract String PropertyName_ { get; set; } 
  
  /// <summary>
  /// NullableVal
  /// </summary>
  public abstract bool NullableVal { get; set; } 
  
  /// <summary>
  /// MatchOps
  /// </summary>
  public abstract bool MatchOps(int pos, String TokenStr, out List<TextToken> Hits, out String Hints);
  
  /// <summary>
  /// ParseExpr
  /// </summary>
  public abstract bool ParseExpr(int pos, String InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos);
  
  /// <summary>
  /// Output
  /// </summary>
  public abstract Expression Output(Expression d, Expression p, bool translatestr, out String strexpr);
  
  /// <summary>
  ///  CreateNew
  /// </summary>
  public abstract IExpressionNode CreateNew();
    
  /// <summary>
  /// Operators
  /// </summary>
  public abstract List<OperatorBase> Operators { get; set; }
  
  protected OperatorBase[] NullOps = new OperatorBase[]{OperatorBase.GetInstance("is null"), OperatorBase.GetInstance("is not null")};
  protected String[]       NoSepOpPrefix = new String[]{"!", "is"};
  
  /// <summary>
  /// ToSql
  /// </summary>
  public abstract void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out String expr);  

  /// <summary>
  /// State
  /// </summary>
  public virtual TextToken.Kind State {
      get { return _state; }
      set { _state = value; }
  }
  private TextToken.Kind _state = TextToken.Kind.Op; 
  
  /// <summary>
  /// InitState
  /// </summary>
  public virtual TextToken.Kind InitState {
      get { return _initState; }
      set { _initState = value; }
  }
  private TextToken.Kind _initState = TextToken.Kind.Op; 
  
  /// <summary>
  /// ValueNode
  /// </summary>
  public bool ValueNode {
      get { return State == TextToken.Kind.Value; }
  }
  
  /// <summary>
  /// MatchState
  /// </summary>
  public ExprMatchState MatchState {
      get { return _matchState; }
      // Assigning here notifies LexicContext.OnNodeMatch; SetState and ResetState write
      // _matchState directly, so they restore or clear the match without that notification.
      set { 
       _matchState = value;
       LexicContext.OnNodeMatch(this);
      }
  }
  private ExprMatchState _matchState = ExprMatchState.Undefined; 
  
  /// <summary>
  /// Parent_
  /// </summary>  
  public virtual IExpressionNode Parent_ {
      // The parent is held through a WeakReference, so this returns null once the parent has been
      // collected; the parent's Children list holds the strong references downward.
      get { return (_parent == null) ? null : _parent.Target as IExpressionNode; }
      set 
      {
       // Only a real change acts: the node leaves the old parent's Children, and the Contains
       // check keeps it from being added twice to the new one. Setting null detaches without
       // adding anywhere.
       if (Parent_ != value) { 
        if (Parent_ != null) Parent_.Children.Remove(this);
        if (value != null) {
         _parent = new WeakReference(value);
         if (!value.Children.Contains(this)) value.Children.Add(this); 
        } else 
         _parent = null;
       }
      }
  }
  private WeakReference _parent = null;
  
  public List<IExpressionNode> Children {
      get { return _children; }
      set 
      {
       _children = value; 
       // Each child's Parent_ setter finds itself already in the new list, so nothing is
       // duplicated, and it leaves any different previous parent's list.
       if (value != null) foreach (IExpressionNode child in value) child.Parent_ = this;
      }
  }
  private List<IExpressionNode> _children = new List<IExpressionNode>();
  
  public IExpressionNode CurrentChild { get; set; }
  
  public virtual object ParserContext { get; set; }
  
  public int ContextID {
      get { return _contextId; }
      set { _contextId = value; }
  }
  private int _contextId = -1;

  public int StateID {
      get { return (int)State; }
      set { State = (TextToken.Kind)value; }
  }
  
  public bool CanSubParse {
      get { return false; } 
  }
  
  public void RaisePropertyChanged(IExpressionNode node) {
   // Passes the changed node up the parent chain; a node without a live parent drops it.
   if (Parent_ != null) Parent_.RaisePropertyChanged(node);
  }
  
  /// <summary>
  /// SetState
  /// </summary>
  public void SetState(TextToken token) {
   // The reverse of UpdateState: StateID converts the token's stored int back into State, and
   // CurrToken remembers the token the node resumed from.
   StateID = token.ParserState;
   ContextID = token.ParserID;
   _matchState = token.ParserMatchState;
   CurrToken = token;
  }
  
  public void UpdateState(TextToken next) {
   if (next != null) {
    // Stamps the node's current state onto the following token so a later SetState from that token
    // resumes here; a null token is ignored.
    next.ParserState = StateID;
    next.ParserID = ContextID;
    next.ParserMatchState = MatchState;
   }
  }

  /// <summary>
  /// ResetState
  /// </summary>
  public virtual void ResetState() {
   State = TextToken.Kind.Op;
   _contextId = -1;
   _matchState = ExprMatchState.Undefined;
   CurrToken = null;
   // Reset leaves the node incomplete, unlike a fresh instance whose _isCompleted starts true.
   IsCompleted = false;
  }
  
  /// <summary>
  /// IsCompleted
  /// </summary>
  public virtual bool IsCompleted {
      get { return _isCompleted; }
      set { _isCompleted = value; }
  }
  protected bool _isCompleted = true;

  public virtual int ExitState {
      get { return _exitState; }
      set { _exitState = value; }
  }
  private int _exitState = -1;
  
  public virtual IExpressionNode ExitNode {
      get { return (_exitNode != null) ? _exitNode : this; }
      set { _exitNode = value; }
  }
  private IExpressionNode _exitNode = null;

  public String Error {
      get { return _error; }
      set { _error = value; }
  }
  private String _error = "";
  
  /// <summary>
  /// ExprEnterCallback
  /// </summary>
  public virtual ExpressionSetCallbackHandler ExprEnterCallback {
      get { return _entercb; }
      set { _entercb = value; }
  }
  private ExpressionSetCallbackHandler _entercb = null;
  
  /// <summary>
  /// ExprSetCallback
  /// </summary>
  public virtual ExpressionSetCallbackHandler ExprSetCallback {
      get { return _setcb; }
      set { _setcb = value; }
  }
  private ExpressionSetCallbackHandler _setcb = null;
  
  public virtual ExpressionResetHandler Resetter {
      get { return _resetter; }
      set { _resetter = value; }
  }
  private ExpressionResetHandler _resetter = null;

  public virtual bool LoadOptionsAsync {
      get { return _loadOptionsAsync; }
      set { _loadOptionsAsync = value; }
  }
  private bool _loadOptionsAsync = false;

  public virtual bool SpaceTrigger {
      get { return _spaceTrigger; }
      set { _spaceTrigger = value; }
  }
  private bool _spaceTrigger = false;
  
  public virtual bool BlockMode {
      get { return _blockMode; }
      set { _blockMode = value; }
  }
  private bool _blockMode = true;

  public virtual EOFTextToken EOF { get; set; }

  /// <summary>
  /// Static, so one flag is shared by every predicate instance.
  /// </summary>
  public static bool EndOfStream = false;
  
  public TextToken CurrToken = null;

  public OperatorBase CompareOp { get; set; }

  public void SetToken(TextToken token, IExpressionNode parser, int toStateId, TextToken next) {
   // The token is recorded in this node's entries and in the parser node's members, each at most
   // once, then carries the parser's state and ID and points back to this node.
   if (!_entries.Contains(token)) _entries.Add(token);
   if (!parser.Members.Contains(token)) parser.Members.Add(token);
    
   token.ExprNode = this;
   token.ParserState = parser.StateID;
   token.ParserID = parser.ContextID;
   token.CurrContextID = StateID;
   token.CurrState = ContextID;
   token.IsNew = false;
   
   // A toStateId of -1 leaves State unchanged; the resulting state is then handed to next.
   if (toStateId > -1) State = (TextToken.Kind)toStateId;
   UpdateState(next);
  }

  public List<TextToken> Entries {
      get { 
       // Sorting in place by TextToken.CompareTo on each read keeps the returned live list in Pos
       // order.
       _entries.Sort();
       return _entries;
      }
  }
  private List<TextToken> _entries = new List<TextToken>(); 
  
  protected List<TextToken> _members = new List<TextToken>();
  
  public List<TextToken> Members {
      get { 
       _members.Sort();
       return _members; 
      }
  }
  
  public void RemoveMember(TextToken tk) {
   // A null token starts with the flag set, so every member is orphaned and nothing is removed.
   // Otherwise the token, matched by reference, and every member after it in Pos order are marked
   // Orphaned, but only the token leaves the list. Example: members at Pos 0, 5 and 9 with tk at 5
   // mark 5 and 9, then remove 5, leaving 0 and 9.
   bool done = (tk == null);
   _members.Sort();

   foreach (TextToken m in _members) {
    if (!done && m == tk) done = true;
    if (done) m.Orphaned = true;
   }
   _members.Remove(tk);
  }

  /// <summary>
  /// ReParseExpr
  /// </summary>
  public virtual bool ReParseExpr(int pos, String InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos) {
   return ParseExpr(pos, InStr, NextToken, out offset, out Tokens, out failPos);
  }
    
  /// <summary>
  /// IsExitOf
  /// </summary>
  public bool IsExitOf(IExpressionNode InNode) {
   return false;
  }

  public bool Wrapped = false;

  /// <summary>
  /// IsValueEnded
  /// </summary>
  protected virtual bool IsValueEnded(int pos, String value, out int ibreak, out String separator) {
   return LexicContext.IsValueEnded(pos, value, out ibreak, out separator);
  }

  public virtual Expression Output(Expression d, out String strexpr) { 
   // These overloads fill in defaults for the abstract Output: p is null and translatestr is true
   // unless passed.
   return Output(d, null, true, out strexpr); 
  }
  public virtual Expression Output(Expression d, bool translatestr, out String strexpr) { 
   return Output(d, null, translatestr, out strexpr); 
  }
  public virtual Expression Output(Expression d, Expression p, out String strexpr) { 
   return Output(d, p, true, out strexpr); 
  }

  public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, out String expr) { 
   // The same pattern for ToSql: entity defaults to null and translatestr to true.
   ToSql(cntx, rspecs, sqlexpr, joins, null, true, out expr); 
  }
  public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, bool translatestr, out String expr) { 
   ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out expr); 
  }
  public virtual void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, out String expr) { 
   ToSql(cntx, rspecs, sqlexpr, joins, entity, true, out expr); 
  }
 } // UnitPredicateBase
 
 ///////////////////////////////////
 /// class QuotablePredicate ///////
 ///////////////////////////////////
 
 public abstract class QuotablePredicate : UnitPredicateBase {
 
  /// <summary>
  /// Set by IsQuoteValueEnded and Unquote: quoted marks a value that opened with a quote, litteral
  /// the @-prefixed form where quotes are escaped by doubling.
  /// </summary>
  protected bool quoted = false;
  protected bool litteral = false;
  
  protected String LeftQuote = "\"";
  protected String RightQuote = "\"";
  
  private bool IsQutoationMark(char c, bool blend) {
   // With blend true it tests for an opening mark (a plain double quote or the first character of
   // LeftQuoteA or LeftQuoteB) and records it in LeftQuote; with blend false it tests the closing
   // set from RightQuoteA and RightQuoteB and records RightQuote.
   if (((blend) ? !(c != '"' && c != (StringResources.LeftQuoteA[0]))||c == StringResources.LeftQuoteB[0] : 
     !(c != '"' && c != (StringResources.RightQuoteA[0]))||c == StringResources.RightQuoteB[0])) {
    if (blend) { 
     LeftQuote = "";
     LeftQuote += c; 
    } else { 
     RightQuote = "";
     RightQuote += c; 
    }
    return true;
   } else return false;
  }

  protected virtual bool IsQuoteValueEnded(int pos, String str, out int ibreak, out String separator) {
   ibreak = -1;
   litteral = false;
   // A value is quoted if an opening mark sits at pos, or litteral if @ is followed by a plain
   // double quote; anything else is delegated to IsValueEnded.
   quoted = (str != null && str.Length > pos && IsQutoationMark(str[pos], true));
   if (!quoted) {
    quoted = (str != null && pos < (str.Length - 1) && str[pos] == '@' && str[pos + 1] == '"');
    if (quoted) litteral = true;
   }
   if (!quoted) return IsValueEnded(pos, str, out ibreak, out separator);
   else {
    separator = null;
    // This checks the whole string's length, not the part from pos; a quoted value with no
    // accepted closing mark also ends in false.
    if (str.Length < 2) return false;
    var escL = (litteral) ? '"' : '\\'; // litteral <=> ""
    var szinit = (litteral) ? 2 : 1;
    for (int nx = pos + szinit; nx < str.Length; nx++) {
     if (IsQutoationMark(str[nx], false)) {
      // In litteral form the first quote of a doubled pair is skipped; the second is then checked
      // below with the first counted as an escape.
      if (litteral && nx + 1 < str.Length && str[nx + 1] == '"') continue;
      int cntesc = 0;
      // Counts consecutive escape characters just before the mark, never reaching back into the
      // opening quote. An even count ends the value; an odd count still ends it when no later
      // plain double quote exists. Example: in "a\"b" the quote at index 3 follows one backslash,
      // so scanning moves on and ibreak becomes 6.
      for (int ix = 1; ix <= (nx - szinit - pos); ix++) {
       if (str[nx - ix] == escL) cntesc++;
       else break;
      }
      if (cntesc % 2 == 0 || str.IndexOf('"', nx + 1) == -1) {
       ibreak = (nx+1);
       return true;
      }
     }
    }
   }
   return false;
  }

  protected String Unquote(String str) {
   // Fewer than two characters cannot hold both quotes, so the text is returned
   // unchanged.
   if (str.Length < 2) return str;
   // An @ prefix is taken as litteral only in strings of three or more characters.
   litteral = (str[0] == '@' && str.Length > 2);
   if (litteral) {
    if (!IsQutoationMark(str[1], true) || !IsQutoationMark(str[str.Length-1], false)) return str;
    else {
     // Drops the @, the opening quote and the closing quote, then turns each doubled quote into
     // one, so @"a""b" becomes a"b.
     str = str.Substring(2, str.Length - 3);
     return str.Replace("\"\"","\"");
    }
   } else {
    if (!IsQutoationMark(str[0], true) || !IsQutoationMark(str[str.Length-1], false)) return str;      
    else {
     str = str.Substring(1, str.Length - 2);
     // Only the escapes for a quote, tab, carriage return and newline are converted, in that
     // order; other backslashes stay as written.
     return str.Replace("\\\"","\"").Replace("\\t","\t").Replace("\\r","\r").Replace("\\n","\n");
    }
   }
  }

 } // class QuotablePredicate
 
} // GarreLix.RDB.Data.MembershipPlus
