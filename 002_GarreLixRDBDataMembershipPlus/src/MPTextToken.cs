/*
 * Defines the text tokens that the parser works over: each holds its text, position and kind,
 * links weakly to attached data, and carries parser state that expression nodes read with SetState
 * and write with UpdateState or SetToken. Tokens sort by Pos, and Detach hands a removed token's
 * state and data to the following token. The unparsed, waiting and end-of-input subclasses never
 * hold an expression node.
 */
namespace GarreLix.RDB.Data.MembershipPlus {
using System;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus.Resources;

 ///////////////////////////////////
 // class TextToken
 ///////////////////////////////////
 
 public class TextToken : IComparable<TextToken> {

  /// <summary>
  /// TextToken ctor.
  /// </summary>
  public TextToken() {}

  public enum Kind {
   NA,
   ZeroWidth,      // whitespace tokens
   Param,          // param names
   LogicOp,        // and, or,
   Op,             // operators ==, !=, >, <
   Uop,            // not
   Value,          // an member's value
   StringValue,    // an string constants "abcd"
   BeginGroup,     // (
   EndGroup,       // )
   LogicNot,       // !
   Comment,        // /* */
   AsynchWait,
   /// <summary>
   /// Space is a second name for ZeroWidth with the same value, so the two compare equal.
   /// </summary>
   Space = ZeroWidth, // whitespace tokens
  }

  public enum EditModeType {
   Appending,  // ""
   Inserting,  // |""
   Modifying,  // char.Append
   Separating, // "a|abc"
   Deleting,   // Bac|c
   DeletingEmpty, // "a|""
   BlockParsing, // Parse("and Genus ==")
   None,
  }

  public TextToken.Kind TokenType {
      get { return _tokenType; }
      set { _tokenType = value; }
  } 
  private TextToken.Kind _tokenType = TextToken.Kind.Value; 
  
  /// <summary>
  /// Static, so the edit mode is shared by all tokens rather than kept per token.
  /// </summary>
  public static TextToken.EditModeType EditMode {
      get { return _editMode; }
      set { _editMode = value; }
  }
  private static TextToken.EditModeType _editMode = EditModeType.Appending;

  public static bool SyncLast = false;

  public String Token_ {
      // With AppendBreak set, readers see the text plus one trailing space, which also counts
      // toward Size.
      get { return (AppendBreak)?_token_+" ":_token_; }
      set { _token_ = value; }
  }
  private String _token_ = "";

  public String HelpInfo {
      get; set;
  }

  public bool HelpAsAlias {
      get { return _helpAsAlias; }
      set { _helpAsAlias = value; }
  }
  private bool _helpAsAlias = false;

  /// <summary>
  /// Gets the Chooseable list assembled by the ctrol that manages this token.
  /// </summary>
  public string ChooseFrom {
     get {
      string str = Token_;
      // Aliases take precedence over help text. Example: token == with aliases eq and equals gives
      // "==, eq, equals"; with no aliases and HelpAsAlias set, help text h gives "== (h)".
      if (_alias != null && _alias.Length > 0) {
       str += ", ";
       for (int ix = 0; ix < _alias.Length; ix++) {
        str += _alias[ix];
        if (ix < _alias.Length - 1) str += ", ";
       }
      } else if (_helpAsAlias && !string.IsNullOrEmpty(HelpInfo)) {
       str = str + " (" + HelpInfo + ")";
      }

      return str;
     }
  }

  public String[] Alias {
      get { return _alias; }
      set { _alias = value; }
  }
  private String[] _alias = null;

  public virtual int Pos {
   get { return _pos; }
   set { _pos = value; }
  }
  int _pos;
  
  public int Size {
     get {
      // Whitespace tokens take no width; others count their text plus any pending EditedLength.
      if (TokenType == TextToken.Kind.ZeroWidth) return 0;
      else return Token_.Length + EditedLength;
     }
  }

  public virtual IExpressionNode ExprNode {
   get { return _exprNode; }
   set { _exprNode = value; }
  }
  private IExpressionNode _exprNode = null;

  // state affected by text editing
  public int    EditedLength = 0;
  public String Separator    = null;
  
  // state affected by expression setting
  public int ParserState = -1;
  public int ParserID    = -1;
  public ExprMatchState ParserMatchState = ExprMatchState.Undefined;
  public int CurrState     = -1;
  public int CurrContextID = -1;
  public bool Orphaned = false;

  // state affected by token manager
  public bool LeftSkip = true;
  public bool IsNew = true;  
  public bool InsertOpen = false;
  public bool Disconnected = false;
  public bool AppendBreak = false;

  public object DataTag {
      get { return (_dataTag == null) ? null : _dataTag.Target; }
      // Any value, null included, is wrapped in a WeakReference, so the tag does not keep its
      // target alive and reads back null once collected.
      set { _dataTag = new WeakReference(value); }
  }
  private WeakReference _dataTag = null;

  /// <summary>
  /// CreateNew
  /// </summary>
  /// <returns>TextToken</returns>
  public virtual TextToken CreateNew() {
   return new TextToken();
  }
  
  public IExpressionNode Sync(IExpressionNode parser) { 
   if (parser != null) parser.SetState(this);   
   return parser;
  }

  public void Attach(ExpressionResetHandler reset) {
   reseter = reset;
  }

  private ExpressionResetHandler reseter = null;

  public void Detach(TextToken next) {
   // The next token inherits this token's parser state and data tag so parsing can resume there;
   // an end-of-input token is not marked Disconnected. The handler set by Attach runs last.
   if (_exprNode != null) _exprNode.Entries.Remove(this);
   if (next != null) {
    next.ParserState = ParserState;
    next.ParserID = ParserID;
    next.ParserMatchState = ParserMatchState;
    if (!(next is EOFTextToken)) next.Disconnected = true;
   }
   if (next != null) next.DataTag = DataTag;
   if (reseter != null) reseter(this);
  }

  public void InsertBlock(int pos, String str) {
   if (pos < 0) pos = 0; 
   // A position at or beyond the end appends; inserting at the final index adds before the last
   // character.
   if (pos >= _token_.Length) _token_ += str;
   else _token_ = _token_.Insert(pos, str);
  }

  public void RemoveBlock(int pos, int count) {
   if (pos < 0) pos = 0; 
   // When the range reaches the end, the text is cut at pos instead. Example: abcdef with pos 4
   // and count 5 gives abcd; pos 0 clears the text.
   if (pos + count < _token_.Length) _token_ = _token_.Remove(pos, count);
   else if (pos > 0) _token_ = _token_.Substring(0, Math.Min(pos, _token_.Length));
   else _token_ = "";
  }

  public void CloneToken(TextToken tk) {
   // Copies text, position and parser state but not HelpInfo, HelpAsAlias, InsertOpen,
   // Disconnected, AppendBreak or the reset handler. Token_ is read through its getter, so a
   // source with AppendBreak set passes its trailing space into the stored text.
   TokenType = tk.TokenType;
   Token_ = tk.Token_;
   Alias = tk.Alias;
   Pos = tk.Pos;
   ExprNode = tk.ExprNode;
   EditedLength = tk.EditedLength;
   Separator = tk.Separator;
   ParserState = tk.ParserState;
   ParserID = tk.ParserID;
   ParserMatchState = tk.ParserMatchState;
   CurrState = tk.CurrState;
   CurrContextID = tk.CurrContextID;
   Orphaned = tk.Orphaned;
   LeftSkip = tk.LeftSkip;
   IsNew = tk.IsNew;
   DataTag = tk.DataTag;
  }

  public int CompareTo(TextToken other) {
   // Orders by Pos alone, so tokens at the same position compare equal.
   return Pos.CompareTo(other.Pos);
  }



 } // end TextToken

 // UnParsedToken
 public class UnParsedTextToken : TextToken {
  public UnParsedTextToken() {}

  /// <summary>
  /// Always null and ignores assignment, so Detach on such a token removes it from no entries.
  /// </summary>
  public override IExpressionNode ExprNode { get { return null; } set {} }

  public TextToken Next = null;
 }

 // AsyncWaitTextToken - token that implements asynch data exchange and coordination requests
 public class AsyncWaitTextToken : TextToken {
  public AsyncWaitTextToken() : base() {
   TokenType = TextToken.Kind.AsynchWait;
  }

  public override IExpressionNode ExprNode { get { return null; } set {} }

  public TextToken Next = null;
 }

 ///////////////////////////////////
 // class EOFTextToken
 ///////////////////////////////////
 
 public class EOFTextToken : TextToken { 
  
  public EOFTextToken() : base() {} 

  public EOFTextToken(TextToken tk) {
   CloneToken(tk);
  }

  public override IExpressionNode ExprNode { get { return null; } set {} }
 }
 
} // GarreLix.RDB.Data.MembershipPlus
