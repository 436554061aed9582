/*
 * Turns typed search input into a Lucene query string for communications, then runs that query
 * against an on-disk Lucene index and returns the stored "ID" values of the hits. The parser node
 * moves through a stage machine: a property name, then a term value, then an operator or closing
 * brace. MatchOps offers suggestions and ParseExpr consumes input, and each parse step hands the
 * next stage number to SetToken. The searcher opens the reader lazily on the first search or after
 * the index directory changes. It caches result lists per query string until the directory changes
 * or the cache is cleared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Configuration;
using System.Web.Hosting;

using Lucene.Net;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Support;
using Lucene.Net.Util;


namespace GarreLix.RDB.Data.MembershipPlus
{
  /// <summary>
  /// Shared stage machine for a "property: value op ..." search expression; derived classes supply
  /// the option lists, the term parsing and the output text.
  /// </summary>
  public abstract class LuceneQueryParserBase : DataParserBase
  {
    /// <summary>
    /// Property names offered at the start of each term; "*" and "$" are handled specially, being
    /// offered only before any property has been chosen.
    /// </summary>
    public abstract string[] PropertyOpts { get; }
    /// <summary>
    /// Operators offered after a term; an empty array skips the operator stage and goes straight to
    /// End.
    /// </summary>
    public abstract string[] OpOpts { get; }

    private DateTimeKind _parseAs = DateTimeKind.Local;
    public virtual DateTimeKind ParseAs { get { return _parseAs; } set { _parseAs = value; }}

    #region IParseExpression:State

    /// <summary>
    /// Numeric values matter: the third argument of SetToken uses the same numbers (0 back to
    /// Param, 1 to Term, 2 to Op, 100 to End) to pick the stage the next token starts in.
    /// </summary>
    public enum Stage
    {
      Param = 0, 
      Term = 1,
      Op = 2,
      End = 100,
    }
    public Stage State = Stage.Param;
    public override int StateID
    {
      get { return (int)State; }
      set { State = (Stage)value; }
    }

    /// <summary>
    /// Marks tk and every member that sorts after it as orphaned; a null tk orphans all members,
    /// and a tk not in the list orphans none.
    /// </summary>
    public override void RemoveMember(TextToken tk)
    {
      bool started = tk == null? true: false;
      // Sorting first makes "after tk" follow the sort order of the members rather than their
      // insertion order.
      _members.Sort();
      foreach (TextToken t in _members) 
      { 
        if (!started && t == tk)
          started = true;
        if (started)
          t.Orphaned = true;
      }
    }

    private string _propval;
    /// <summary>
    /// Holds the property chosen in the Param stage so the derived parser can pair it with the
    /// value parsed in the Term stage.
    /// </summary>
    protected string PropertyValue 
    {
      get { return _propval; }
      set { _propval = value; }
    }
    
    protected abstract bool IsNotEmpty { get; }
    /// <summary>
    /// Properties already chosen in this expression; once it holds "*" or "$" no further property
    /// is offered.
    /// </summary>
    protected abstract List<string> SelectedProperties { get; }
    private List<string> _selectedOps = new List<string>();
    /// <summary>
    /// Operators in the order they were parsed; entry j joins term j to term j+1 when the query
    /// string is built.
    /// </summary>
    protected List<string> SelectedOps { get { return _selectedOps; } }

    public override void ResetState()
    {
      base.ResetState();

      State = Stage.Param;
    }
    
    #endregion IParseExpression:State

    #region IParseExpression:Match
    /// <summary>
    /// Returns suggestion tokens for the text typed so far in the current stage, setting MatchState
    /// to say whether the choice is final, open, or failed.
    /// </summary>
    public override bool MatchOps(
      int pos,
      string TokenStr,
      out List<TextToken> Hits,
      out string Hints)
    {
      Error = "";
      Hints = "";
      Hits = new List<TextToken>();

      string StrToken;
      bool ended;

      switch (this.State)
      {
        case Stage.Param:
          {
            string[] propOptions;
            // Before any property is chosen every option is offered; after one is chosen "*" and
            // "$" are dropped, and once "*" or "$" is chosen nothing is offered. For example, with
            // "Comment" selected the list is AddressInfo and Comment.
            if (!SelectedProperties.Contains("*") && !SelectedProperties.Contains("$"))
              propOptions = PropertyOpts.Where(d => (SelectedProperties.Count == 0 || d != "*" && d != "$")).ToArray();
            else propOptions = new string[] { };

            // When IsInputEnded reports the token is finished, only an exact match against the
            // returned token counts; otherwise the text is a prefix, so "Co" matches "Comment".
            var result = propOptions.Where(s => (ended = LexicContext.IsInputEnded(TokenStr, out StrToken)) && s == StrToken || !ended && s.StartsWith(TokenStr));
            if (result.Count() == 0)
            {
              Hits = null;
              MatchState = ExprMatchState.NotMatchStop;
              return false;
            }

            Hits = new List<TextToken>();
            foreach (string s in result)
            {
              string str = s;
              TextToken tk = LexicContext.SeedToken.CreateNew();
              tk.Token_ = str;
              tk.Pos = pos;
              tk.TokenType = TextToken.Kind.Param;
              Hits.Add(tk);
            }
            // Several hits, or a single hit while the user is deleting, leave the match Incomplete
            // so the suggestion is not auto-accepted.
            if (Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
              MatchState = ExprMatchState.Incomplete;
            else MatchState = ExprMatchState.Matched;

            return true;
          }
        case Stage.Term:
          {
            return this.MatchKeywordExpr(pos, TokenStr, out Hits, out Hints);
          }
        case Stage.Op:
          {
            if (OpOpts.Length == 0) goto case Stage.End;

            var result = OpOpts.Where(s => (ended = LexicContext.IsInputEnded(TokenStr, out StrToken)) && s == StrToken || !ended && s.StartsWith(TokenStr));
            if (result.Count() == 0)
            {
              Hits = null;
              MatchState = ExprMatchState.NotMatchStop;
              return false;
            }

            Hits = new List<TextToken>();
            foreach (string s in result)
            {
              string str = s;
              TextToken tk = LexicContext.SeedToken.CreateNew();
              tk.Token_ = str;
              tk.Pos = pos;
              tk.TokenType = TextToken.Kind.Op;
              Hits.Add(tk);
            }

            return true;
          }
        case Stage.End:
          {
            // An empty token also counts, so the closing brace can be suggested before anything is
            // typed.
            if (TokenStr == "" || TokenStr == "}")
            {
              TextToken tk = LexicContext.SeedToken.CreateNew();
              tk.Token_ = "}"; ; tk.Pos = pos; tk.TokenType = TextToken.Kind.Op;
              // Linking the brace to ExitNode lets the editor resume in the enclosing expression
              // once it is accepted.
              tk.ExprNode = ExitNode;
              Hits.Add(tk);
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
      }
      MatchState = ExprMatchState.NotMatchStop;
      return false;
    }
    #endregion IParseExpression:Match

    #region IParseExpression:Parse

    /// <summary>
    /// Consumes the token at pos for the current stage, sets offset to the characters used (plus
    /// any skipped space), and returns the created tokens; on failure failPos is pos.
    /// </summary>
    public override bool ParseExpr(
      int pos,
      string InStr,                    // This is the entire buffer
      TextToken NextToken,
      out int offset,                //  acknowledge next input token starting position (normally the sum-token's length value)
      out List<TextToken> Tokens,    // These are the tokens to be autocompleted as immediate suggestions
      out int failPos)               // This is where the term fails to ready for next editing
    {
      Error = "";

      offset = 0;
      failPos = -1;
      Tokens = null;

      switch (State)
      {
        case Stage.Param:
          {
            string[] propOptions;
            if (!SelectedProperties.Contains("*") && !SelectedProperties.Contains("$"))
              propOptions = PropertyOpts.Where(d => (SelectedProperties.Count == 0 || d != "*" && d != "$")).ToArray();
            else propOptions = new string[] { };
            if (propOptions.Length > 0)
            {
              // Matches are keyed by length so Last() yields the longest option that starts at
              // pos; two matching options of equal length would make Add throw.
              SortedDictionary<int, string> commonPrefix = new SortedDictionary<int, string>();
              foreach (string s in propOptions)
              {
                string str = s;
                if (LexicContext.StartAt(str, pos, InStr))
                {
                  commonPrefix.Add(str.Length, str);
                }
              }
              if (commonPrefix.Count > 0)
              {
                var item = commonPrefix.Last();
                Tokens = new List<TextToken>();
                var tk = LexicContext.SeedToken.CreateNew();
                tk.Pos = pos; tk.Token_ = item.Value; tk.TokenType = TextToken.Kind.Param;
                {
                  var t = tk;  // Target
                  // When the token is later removed, this undoes what this step recorded and
                  // orphans it and the tokens sorted after it.
                  t.Attach((t2) =>
                  {
                    PropertyValue = null;
                    Entries.Remove(t2);
                    this.RemoveMember(t2);
                    if (Resetter != null)
                      Resetter(t2);
                  });
                }
                Tokens.Add(tk);
                // The key is the option length, so accepting "Comment" advances offset by 7 before
                // SkipSpace may move it further.
                offset += item.Key;
                LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);
                PropertyValue = item.Value;
                this.SelectedProperties.Add(item.Value);
                // Stage 1 is Term, so the value for this property is parsed next.
                SetToken(tk, this, 1, NextToken);
                return true;
              }
              else
              {
                MatchState = ExprMatchState.NotMatchStop;
                failPos = pos;
                return false;
              }
            }
            else goto case Stage.End;
          }
        case Stage.Term:
          {
            // The derivative must implement parsing

            return ParseKeywordExpr(pos, InStr, NextToken, out offset, out Tokens, out failPos);
          }
        case Stage.Op:
          {
            if (OpOpts.Length == 0) goto case Stage.End;

            // GetNextToken moves offset by ref; saving and restoring it makes this a peek that
            // consumes nothing.
            int ind_for_offset = offset;
            string str = LexicContext.GetNextToken(pos, InStr, ref offset);
            offset = ind_for_offset;
            // A "}" here ends the expression straight from the Op stage instead of failing.
            if (str == "}") goto case Stage.End;  // 'forgive' the user after typo backspaces

            SortedDictionary<int, string> commonPrefix_;
            {
              commonPrefix_ = new SortedDictionary<int, string>();
              // The brace is excluded because it was handled above and must go through the End
              // stage.
              foreach (string s in OpOpts.Where(d => d != "}"))
              {
                string str2 = s;
                if (LexicContext.StartAt(str2, pos, InStr))
                {
                  commonPrefix_.Add(str2.Length, str2);
                }
              }
            }
            if (commonPrefix_.Count > 0)
            {
              var item = commonPrefix_.Last();
              Tokens = new List<TextToken>();
              var tk = LexicContext.SeedToken.CreateNew();
              tk.Pos = pos; tk.Token_ = item.Value; tk.TokenType = TextToken.Kind.Op;
              {
                var t = tk;  // Target
                t.Attach((t2) =>
                {
                  PropertyValue = null;
                  Entries.Remove(t2);
                  this.RemoveMember(t2);
                  if (Resetter != null)
                    Resetter(t2);
                });
              }
              Tokens.Add(tk);
              offset += item.Key;

              this.SelectedOps.Add(item.Value);
              LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);

              // Stage 0 sends the parser back to Param for another property after the operator.
              SetToken(tk, this, 0, NextToken);
              return true;
            }
            else
            {
              MatchState = ExprMatchState.NotMatchStop;
              failPos = pos;
              return false;
            }
          }
        case Stage.End:
          {
            // Unlike the Op peek, this read keeps the advanced offset, so the brace is consumed.
            string strl = LexicContext.GetNextToken(pos, InStr, ref offset);
            if (strl == "}")
            {
              Tokens = new List<TextToken>();
              var tk = LexicContext.SeedToken.CreateNew();
              tk.Pos = pos; tk.Token_ = strl; tk.TokenType = TextToken.Kind.Op;
              {
                var t = tk;  // Target
                t.Attach((t2) =>
                {
                  ValueExpr = null;
                  Entries.Remove(t2);
                  this.RemoveMember(t2);
                });
              }
              ValueExpr = tk.Token_;
              Tokens.Add(tk);
              LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);

              // The brace is handed to the enclosing node, which continues at ExitState;
              // SuccessMatch marks this expression as complete.
              ExitNode.SetToken(tk, this, ExitState, NextToken);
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
      }
      MatchState = ExprMatchState.NotMatchStop;
      return false;
    }

    protected abstract bool ParseKeywordExpr(
      int pos,
      string InStr,                    // This is the entire buffer
      TextToken NextToken,
      out int offset,                //  acknowledge next input token starting position (normally the sum-token's length value)
      out List<TextToken> Tokens,    // These are the tokens to be autocompleted as immediate suggestions
      out int failPos);              // This is where the term fails to ready for next editing

    protected abstract bool MatchKeywordExpr(
      int pos,
      string TokenStr,
      out List<TextToken> Hits,
      out string Hints);
    #endregion IParseExpression:Parse

    #region IParseExpression:Output

    /// <summary>
    /// These overloads fill in a null second expression and translatestr = true, then defer to the
    /// four-argument Output of the derived class.
    /// </summary>
    public override Expression Output(Expression d, out string strexpr)
    {
      return Output(d, null, true, out strexpr);
    }
    public override Expression Output(Expression d, bool translatestr, out string strexpr)
    {
      return Output(d, null, translatestr, out strexpr);
    }
    public override Expression Output(Expression d, Expression p, out string strexpr)
    {
      return Output(d, p, true, out strexpr);
    }

    #endregion IParseExpression:Output
  }

  /// <summary>
  /// Search expression for communications over the AddressInfo and Comment fields, where "*"
  /// searches both fields and "$" takes a raw Lucene query.
  /// </summary>
  public class CommunicationLuceneQueryParser : LuceneQueryParserBase
  {
    public CommunicationLuceneQueryParser()
      :base()
    {
      State = LuceneQueryParserBase.Stage.Param;
    }

    /// <summary>
    /// "*" means one value searched in both fields; "$" means the value is used verbatim as the
    /// query.
    /// </summary>
    public override string[] PropertyOpts { get { return new string[] { "AddressInfo", "Comment", "*", "$" }; } }
    public override string[] OpOpts { get { return new string[] { "AND", "OR", "}" }; } }

    protected override bool IsNotEmpty
    {
      get
      {
        return TermExprList.Count > 0;
      }
    }

    private List<string> _selectedProperties = new List<string>();
    protected override List<string> SelectedProperties { get { return _selectedProperties; } }

    /// <summary>
    /// Each entry pairs a chosen property with its parsed value, in input order.
    /// </summary>
    private List<KeyValuePair<string, string>> _termExprList = new List<KeyValuePair<string, string>>();
    protected List<KeyValuePair<string, string>> TermExprList { get { return _termExprList; } }

    /// <summary>
    /// Each copy starts with empty selections; only SpaceTrigger and LoadOptionsAsync carry over.
    /// </summary>
    public override IExpressionNode CreateNew()
    {
      return new CommunicationLuceneQueryParser()
      {
        SpaceTrigger = SpaceTrigger,
        LoadOptionsAsync = LoadOptionsAsync
      };
    }

    #region IParseExpression:Parse

    /// <summary>
    /// Delegates to a StringPredicate forced into its value stage so term suggestions behave like a
    /// plain string literal.
    /// </summary>
    protected override bool MatchKeywordExpr(
      int pos,
      string TokenStr,
      out List<TextToken> Hits,
      out string Hints)
    {
      StringPredicate sprstub = new StringPredicate();
      sprstub.State = TextToken.Kind.Value;  // Force it into string value accepting mode

      bool matched = sprstub.MatchOps(pos, TokenStr, out Hits, out Hints);
      this.MatchState = sprstub.MatchState;
      return matched;
    }

    protected override bool ParseKeywordExpr(
      int pos,
      string InStr,                    // This is the entire buffer
      TextToken NextToken,
      out int offset,                //  acknowledge next input token starting position (normally the sum-token's length value)
      out List<TextToken> Tokens,    // These are the tokens to be autocompleted as immediate suggestions
      out int failPos) // This is where the term fails to ready for next editing
    {
      // A throwaway StringPredicate parses the literal; ExitState End and Parent_ tie its closing
      // tokens back to this node.
      StringPredicate sprstub = new StringPredicate();
      sprstub.State = TextToken.Kind.Value;  // Force it into string value accepting mode
      sprstub.ExitState = (int)LuceneQueryParserBase.Stage.End;

      sprstub.Parent_ = this;

      if (sprstub.ParseExpr(pos, InStr, NextToken, out offset, out Tokens, out failPos))
      {
        this.MatchState = sprstub.MatchState;
        // PropertyValue was set by the Param stage, so the value is stored under the property it
        // follows.
        TermExprList.Add(new KeyValuePair<string, string>(PropertyValue, sprstub.Value));

        // A "$" term is a complete raw query, so the parser goes to End (100); any other term goes
        // to Op (2) for an operator or the closing brace.
        var m = TermExprList.Where(x => x.Key == "$").Select(x => x.Value).SingleOrDefault();
        if (m == null)
          SetToken(Tokens[Tokens.Count -1], this, 2, NextToken);  // String literal .. returns to enter another search term
        else SetToken(Tokens[Tokens.Count - 1], this, 100, NextToken);

        return true;
      }
      else
      {
        this.MatchState = sprstub.MatchState;
        return false;
      }
    }

    #endregion IParseExpression:Parse

    #region IParseExpression:Output

    /// <summary>
    /// Builds the Lucene query text from the recorded terms and returns it as a constant
    /// expression.
    /// </summary>
    public override Expression Output(Expression d, Expression p, bool translatestr, out string expr)
    {
      expr = "";

      // "*" is checked before "$"; only the first term can be either, since both are filtered out
      // once a property is chosen.
      var strall = TermExprList.Where(x => x.Key == "*").Select(x => x.Value).SingleOrDefault();
      var strexpr = TermExprList.Where(x => x.Key == "$").Select(x => x.Value).SingleOrDefault();
      if (strall != null)
      {
        expr += "AddressInfo:\"" + strall + "\" OR ";
        expr += "Comment:\"" + strall + "\"";
      }
      else if (strexpr != null)
      {
        expr += strexpr;
      }
      else
        for (int j = 0; j < TermExprList.Count; j++)
        {
          var item = TermExprList[j];

          // Terms are written as Key:"Value" and joined by the operators in order, e.g.
          // AddressInfo "x" and Comment "y" with AND give AddressInfo:"x" AND Comment:"y".
          expr += (expr == "" ? "" : " ") + item.Key + ":\"" + item.Value + "\"";
          if (j < TermExprList.Count-1)
            expr += " " + SelectedOps[j];
        }

      return Expression.Constant(expr);
    }
    #endregion IParseExpression:Output

    #region Output

    /// <summary>
    /// Produces the same query text as Output and appends it to the filter of the SQL query
    /// expression.
    /// </summary>
    public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
    {
      expr = "";

      var strall = TermExprList.Where(d => d.Key == "*").Select(d => d.Value).SingleOrDefault();
      var strexpr = TermExprList.Where(x => x.Key == "$").Select(x => x.Value).SingleOrDefault();
      if (strall != null)
      {
        expr += "AddressInfo:\"" + strall + "\" OR ";
        expr += "Comment:\"" + strall + "\"";
      }
      else if (strexpr != null)
      {
        expr += strexpr;
      }
      else
        for (int j = 0; j < TermExprList.Count; j++)
        {
          var item = TermExprList[j];

          expr += (expr == "" ? "" : " ") + item.Key + ":\"" + item.Value + "\"";
          if (j < TermExprList.Count-1)
            expr += " " + SelectedOps[j];
        }

      sqlexpr.FilterExpr.Append(expr);
    }
    #endregion Output
  }

  /// <summary>
  /// Runs query text against the Communications Lucene index and returns stored "ID" values, ranked
  /// by score.
  /// </summary>
  public class CommunicationLuceneSearcher: CommunicationRepoBase.ITextIndexProvider
  {
    private CommunicationLuceneQueryParser _parser = new CommunicationLuceneQueryParser();
    public DataParserBase Parser 
    {
      get { return _parser; }
      // The `as` cast means a parser of any other type sets the field to null.
      set { _parser = value as CommunicationLuceneQueryParser; }
    }
   
    /// <summary>
    /// Defaults to App_Data/MembershipPlus/Indices under the application's physical path, built
    /// with the platform separator.
    /// </summary>
    public string CurrIndexDir
    {
      get 
      {
        if (_currdir == null)
        {
          char dirsepchar = Path.DirectorySeparatorChar;
          _currdir = Path.Combine(HostingEnvironment.ApplicationPhysicalPath,
            (String.Format(@"App_Data{0}MembershipPlus{0}Indices", dirsepchar)));
        }

        return _currdir;
      }
      set 
      {
        if (value != _currdir)
        {
          _currdir = value;
          // The reader is disposed right away only when the new location has no Communications
          // subfolder; otherwise it is replaced by SetupIndexer on the next search.
          if (value == null || !System.IO.Directory.Exists(Path.Combine(_currdir, subdir)))
          {
            if (IReader != null)
            {
              IReader.Dispose();
              IReader = null;
              indexerclosed = true;
            }
          }

          // Any change forces a reopen and drops cached results, which belonged to the old index.
          indexerclosed = true;

          cache.Clear();
        }
      }
    }

    private string _currdir = null;
    private IndexReader IReader = null;
    private IndexSearcher searcher = null;
    private MultiFieldQueryParser qparser = null;
    private int? _max_fullindex_items = null;
    private bool indexerclosed = true;

    private string subdir { get { return @"Communications"; } }

    /// <summary>
    /// Limit for SearchAll, read once from the MaxFullindexItems app setting; a missing or
    /// non-integer value gives 1000.
    /// </summary>
    private int max_fullindex_items
    {
      get
      {
        if (!_max_fullindex_items.HasValue)
        {
          int k;
          if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["MaxFullindexItems"]) &&
              int.TryParse(ConfigurationManager.AppSettings["MaxFullindexItems"], out k))
            _max_fullindex_items = k;
          else _max_fullindex_items = 1000;
        }
        return (int)_max_fullindex_items;
      }
    }


    /// <summary>
    /// Results keyed by the query text, or by "first-"/"block-" prefixed keys; empty lists are
    /// cached too.
    /// </summary>
    Dictionary<string, List<string>> cache = new Dictionary<string, List<string>>();

    /// <summary>
    /// Returns IDs of up to max_fullindex_items top-scoring hits, served from the cache after the
    /// first call with the same query.
    /// </summary>
    public List<string> SearchAll(CallContext cntx, string query)
    {
      List<string> retids;

      if (!cache.TryGetValue(query, out retids))
      {
        retids = new List<string>();

        if (SetupIndexer(cntx))
        {
          Lucene.Net.Search.Query q = qparser.Parse(query);

          // The true argument asks the collector to assume documents are scored in order.
          TopScoreDocCollector collector =
              TopScoreDocCollector.Create(max_fullindex_items, true);

          searcher.Search(q, collector);

          ScoreDoc[] hits = collector.GetTopDocs().ScoreDocs;

          for (int i = 0; i < hits.Length; i++)
          {
            Document d = searcher.Doc(hits[i].Doc);
            // Only the stored "ID" field is read from each hit document.
            retids.Add(d.Get("ID"));
          }
        }
        // When SetupIndexer returns false the empty list is still cached; if it throws, nothing is
        // cached.
        cache.Add(query, retids);
      }

      return retids;
    }

    /// <summary>
    /// Like SearchAll but capped at number hits, cached separately per count; for example, number 5
    /// with query q uses key "first-5-q".
    /// </summary>
    public List<string> SearchFirst(CallContext cntx, string query, int number)
    {
      List<string> retids;
      string cid = "first-" + number.ToString() + "-" + query;

      if (!cache.TryGetValue(cid, out retids))
      {
        retids = new List<string>();

        if (SetupIndexer(cntx))
        {
          Lucene.Net.Search.Query q = qparser.Parse(query);

          TopScoreDocCollector collector =
              TopScoreDocCollector.Create(number, true);
          searcher.Search(q, collector);

          ScoreDoc[] hits = collector.GetTopDocs().ScoreDocs;
          for (int i = 0; i < hits.Length; i++)
          {
            Document d = searcher.Doc(hits[i].Doc);

            retids.Add(d.Get("ID"));
          }
        }

        cache.Add(cid, retids);
      }
      return retids;
    }

    /// <summary>
    /// Returns page ipage (zero-based) of pagesize IDs; page 0 is cut from SearchAll's cached list,
    /// so it is also capped by max_fullindex_items.
    /// </summary>
    public List<string> SearchBlock(CallContext cntx, string query, int ipage, int pagesize)
    {
      if (ipage == 0)
        return SearchAll(cntx, query).Take(pagesize).ToList();

      List<string> retids;
      string cid = "block-" + ipage.ToString() + "-" + pagesize.ToString() + "-" + query;

      if (!cache.TryGetValue(cid, out retids))
      {
        retids = new List<string>();

        if (SetupIndexer(cntx))
        {
          Lucene.Net.Search.Query q = qparser.Parse(query);

          TopScoreDocCollector collector =
              TopScoreDocCollector.Create((ipage + 1) * pagesize, true);
          searcher.Search(q, collector);

          ScoreDoc[] hits = collector.GetTopDocs().ScoreDocs;
          for (int i = 0; i < hits.Length; i++)
          {
            if (i < (ipage *pagesize))
              continue;
            Document d = searcher.Doc(hits[i].Doc);

            retids.Add(d.Get("ID"));
          }
        }

        cache.Add(cid, retids);
      }
      return retids;
    }

    public void ClearCache()
    {
      cache.Clear();
    }

    /// <summary>
    /// Disposes the reader and marks the indexer closed, so the next search reopens the index and
    /// recomputes its results.
    /// </summary>
    public void CloseReader()
    {
      cache.Clear();

      if (IReader != null)
      {
        IReader.Dispose();
        IReader = null;
      }

      indexerclosed = true;
    }

    /// <summary>
    /// Makes sure reader, searcher and query parser exist before a search; returns false when no
    /// search can run and throws when the index is missing or cannot be opened.
    /// </summary>
    bool SetupIndexer(CallContext cntx)
    {
      // A reader that is open and not marked closed is reused as is.
      if (IReader == null || indexerclosed)
      {
        if (System.IO.Directory.Exists(Path.Combine(CurrIndexDir, subdir)))
        {
          if (IReader != null)
          {
            IReader.Dispose();
            IReader = null;
          }

          if (indexerclosed)
          {
            try
            {
              Lucene.Net.Store.Directory luceneIndexDirectory = Lucene.Net.Store.FSDirectory.Open(new DirectoryInfo(Path.Combine(CurrIndexDir, subdir)));
              IReader = Lucene.Net.Index.DirectoryReader.Open(luceneIndexDirectory);

              searcher = new Lucene.Net.Search.IndexSearcher(IReader);
              // Unqualified query terms, such as those in a "$" raw query, are searched in both
              // AddressInfo and Comment.
              qparser = new MultiFieldQueryParser(LuceneVersion.LUCENE_48, new string[] { "AddressInfo", "Comment" }, new StandardAnalyzer(LuceneVersion.LUCENE_48));

              indexerclosed = false;
              return true;
            }
            catch (Exception e)
            {
              // The flag stays set when opening fails, so the next call tries to open the index
              // again.
              indexerclosed = true;
              throw new Exception("Failed to load indices ...", e);
            }
          }
          else
            return false;
        }
        else
        {
          // A missing index folder is an error only when no index is open; otherwise the call just
          // reports no search.
          if (indexerclosed)
            throw new Exception("Search indices have not been built!");
          indexerclosed = false;

          return false;
        }
      }
      return true;
    }
  }
}
