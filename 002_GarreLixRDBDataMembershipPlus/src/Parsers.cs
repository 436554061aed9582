/*
 * Provides parser bases that carry path and key/value settings, and a parser that recognises a
 * value from a list of options before falling back to an inner parser. Parsers are cloned through
 * CreateNew, which calls LoadParameters so that each class level copies its own settings onto the
 * new instance after its base level has. DiscreteDataParser forwards callbacks, reset handler,
 * EOF, exit state and exit node to the wrapped DataParser, and keeps Parent_ in step with it.
 * Matching tries the option list first, by prefix or at the current position. It hands the input
 * to DataParser only when no option fits and IsFixed is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract class PathParserBase : DataParserBase
    {
        public string PathSeparator { get { return _pathSeparator; } set { _pathSeparator = value; } }

        private string _pathSeparator = null;
        public string PathExpr = null;


        /// <summary>
        /// The base call runs first, and the path separator and expression are copied only when the
        /// clone is itself a path parser.
        /// </summary>
        protected override void LoadParameters(DataParserBase target)
        {
            base.LoadParameters(target);
            if (target is PathParserBase)
            {
                (target as PathParserBase).PathSeparator = this.PathSeparator;
                (target as PathParserBase).PathExpr = this.PathExpr;
            }
        }
    }

    /// <summary>
    /// KeyValueBlock parser
    /// </summary>
    public abstract class KeyValueBlockParserBase : DataParserBase
    {
        public virtual string AssignOp { get; set; }
        public virtual string PairSep { get; set; }
        /// <summary>
        /// By default the comment marker is always empty and assignments are discarded.
        /// LoadParameters goes through these virtual members, so the target class's own override
        /// decides whether a copied value is kept.
        /// </summary>
        public virtual string CommentStart { get { return ""; } set { } }

        protected override void LoadParameters(DataParserBase target)
        {
            base.LoadParameters(target);
            if(target is KeyValueBlockParserBase)
            {
                (target as KeyValueBlockParserBase).AssignOp = AssignOp;
                (target as KeyValueBlockParserBase).PairSep = PairSep;
                (target as KeyValueBlockParserBase).CommentStart = CommentStart;
            }
        }
    }

    public class DiscreteDataParser : DataParserBase
    {
        /// <summary>
        /// The DataParser setter also pushes Parent_ down, so parent and inner parser can be
        /// assigned in either order.
        /// </summary>
        public override IExpressionNode Parent_ { get { return base.Parent_; } set { base.Parent_ = value; if (DataParser != null) DataParser.Parent_ = Parent_; } }
        /// <summary>
        /// This is forwarded straight to the wrapped parser, so DataParser must be assigned before
        /// it is read or set.
        /// </summary>
        public override ExpressionSetCallbackHandler ExprEnterCallback { get { return DataParser.ExprEnterCallback; } set { DataParser.ExprEnterCallback = value; } }
        public override ExpressionSetCallbackHandler ExprSetCallback
        {
            get { return _exprSetCallback; }
            // The inner parser receives a wrapper that calls the given handler and then raises
            // ValueAdded. The getter returns the unwrapped handler, so the call ParseExpr makes
            // after an option match does not raise ValueAdded.
            set
            {
                _exprSetCallback = value;

                if (value != null)
                    DataParser.ExprSetCallback = (v, e, tks) =>
                    {
                        value(v, e, tks);
                        if (ValueAdded != null) ValueAdded(DataParser, v, e, tks);
                    };
                else DataParser.ExprSetCallback = null;
            }
        }

        /// <summary>
        /// Like the enter callback, these four members only read and write the inner parser's
        /// values.
        /// </summary>
        public override ExpressionResetHandler Resetter { get { return DataParser.Resetter; } set { DataParser.Resetter = value; } }
        public override EOFTextToken EOF { get { return DataParser.EOF; } set { DataParser.EOF = value; } }
        public override int ExitState { get { return DataParser.ExitState; } set { DataParser.ExitState = value; } }
        public override IExpressionNode ExitNode { get { return DataParser.ExitNode; } set { DataParser.ExitNode = value; } }

        private ExpressionSetCallbackHandler _exprSetCallback = null;
        /// <summary>
        /// This is raised with the inner parser as its first argument whenever that parser reports
        /// a set value.
        /// </summary>
        public ExpressionExitCallbackHandler ValueAdded = null;
        /// <summary>
        /// Holds the option text most recently matched by ParseExpr; fallback parses to the inner
        /// parser leave it unchanged.
        /// </summary>
        public string DataExpr = null;

        #region subdef

        private DataParserBase _dataParser;
        private bool _isFixed = false;

        #endregion

        public DataParserBase DataParser
        {
            get { return _dataParser; }
            set
            {
                _dataParser = value;
                if (_dataParser != null) _dataParser.Parent_ = Parent_;
            }
        }

        public bool IsFixed { get { return _isFixed; } set { _isFixed = value; } }

        public string[] ValueOptions { get; set; }

        public OptionLoadingHandler OnLoadOptions = null;
        protected bool LoadOptionDone = false;

        public override IExpressionNode CreateNew()
        {
            var ValueLoader = new DiscreteDataParser();
            LoadParameters(ValueLoader);
            return ValueLoader;
        }

        #region DataParserBase

        /// <summary>
        /// Each clone gets a separate inner parser from DataParser.CreateNew. The ValueOptions
        /// array and the OnLoadOptions delegate are assigned by reference, so clone and source
        /// share them.
        /// </summary>
        protected override void LoadParameters(DataParserBase target)
        {
            base.LoadParameters(target);
            if (target is DiscreteDataParser)
            {
                (target as DiscreteDataParser).DataParser = DataParser == null ? null : DataParser.CreateNew() as DataParserBase;
                (target as DiscreteDataParser).ValueOptions = ValueOptions;
                (target as DiscreteDataParser).IsFixed = IsFixed;
                (target as DiscreteDataParser).OnLoadOptions = this.OnLoadOptions;
            }
        }

        /// <summary>
        /// Resets this node, then the inner parser, which therefore must not be null here.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            DataParser.ResetState();
        }

        public override bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
        {
            Error = "";

            Hints = "";

            // When deleting at an empty position, no candidates are produced and success is
            // returned without changing MatchState.
            if (TextToken.EditMode == TextToken.EditModeType.DeletingEmpty)
            {
                Hits = null;
                return true;
            }

            Hits = new List<TextToken>();

            // This is a prefix test over every option, so an empty TokenStr matches them all. With
            // options red, green and grey, "gr" yields green and grey.
            var valueHits = ValueOptions.Where(s => s.StartsWith(TokenStr));

            if (valueHits.Count() == 0)
            {
                // A fixed list accepts nothing outside its options and stops matching. An open
                // list lets the inner parser decide and returns its hits and hints unchanged.
                if (IsFixed)
                {
                    this.MatchState = ExprMatchState.NotMatchStop;
                    return false;
                }
                else
                return DataParser.MatchOps(pos, TokenStr, out Hits, out Hints);
            }

            foreach (var h in valueHits)
            {
                // Every candidate token is cloned from the seed and gets the same position, the
                // Value kind and the parent node as owner.
                var token = LexicContext.SeedToken.CreateNew();
                token.Token_ = h;
                token.Pos = pos ;
                token.TokenType = TextToken.Kind.Value;
                token.ExprNode = Parent_;
                Hits.Add(token);
            }

            // More than one candidate, or a single one while deleting, leaves the state Incomplete
            // so a choice is still open. For example, "gr" stays Incomplete while "gree" becomes
            // Matched. For an open list with a blank token, the hint shows how to add a new item
            // using the inner parser's begin and end tokens.
            if (Hits.Count() > 1 || (Hits.Count() == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
            {
                if (!IsFixed && TokenStr.Trim() == "")
                    Hints = string.Format(StringResources.AddNewListItemFmt, DataParser.BeginToken, DataParser.EndToken);

                this.MatchState = ExprMatchState.Incomplete;
            }
            else this.MatchState = ExprMatchState.Matched;

            return true;
        }

        public override bool ParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos)
        {
            offset = 0;
            failPos = -1;

            Error = "";

            Tokens = new List<TextToken>();

            // Sorting longest first makes the longest option present at the position win. With
            // "in" and "inner" both in the list, the input "inner" yields "inner".
            var inners = ValueOptions.OrderByDescending(s => s.Length).Where(s => LexicContext.StartAt(s, pos, InStr));

            if (inners.Count() == 0)
            {
                if (IsFixed)
                {
                    this.MatchState = ExprMatchState.NotMatchStop;
                    // The failure position reported is the start of the attempted value, and
                    // offset stays 0.
                    failPos = pos;
                    return false;
                }
                else
                return DataParser.ParseExpr(pos, InStr, NextToken, out offset, out Tokens, out failPos);
            }

            var token = LexicContext.SeedToken.CreateNew();
                token.Token_ = inners.First();
                token.Pos = pos ;
                token.TokenType = TextToken.Kind.Value;
                
                // When this callback is invoked for a token, it removes that token from Entries
                // and from the members, then passes it to Resetter if one is set.
                token.Attach(v => 
                    {
                        Entries.Remove(v);
                        RemoveMember(v);
                        if (Resetter != null)
                        Resetter(v);
                    });
                Tokens.Add(token);
                DataExpr = token.Token_;
                // The offset covers the option text and is passed by ref to SkipSpace, which may
                // extend it further.
                offset = offset + token.Token_.Length;

                LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);
                
                // When the parent is a FilterExpr in member-access mode, the token is set on its
                // outer expression instead. An ExitState of -1 is passed on as state 1.
                if (Parent_ is FilterExpr && (Parent_ as FilterExpr).MemberAccess)
                    (Parent_ as FilterExpr).OutterExpr.SetToken(token, this, ExitState == -1 ? 1 : ExitState, NextToken);
                else Parent_.SetToken(token, this, ExitState == -1 ? 1 : ExitState, NextToken);

                this.MatchState = ExprMatchState.SuccessMatch;

                // The enter callback runs before the set callback. Both receive the matched text,
                // false and the produced tokens.
                if (ExprEnterCallback != null)
                    ExprEnterCallback(DataExpr, false, Tokens);

                if (ExprSetCallback != null)
                    ExprSetCallback(DataExpr, false, Tokens);

                return true;
        }


        #endregion

        #region Translating

        public override Expression Output(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            throw new Exception("tmp");
        }

        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            throw new Exception("tmp");
        }

        #endregion
    }
}
