/*
 * Parses the optional fractional-second part of a time value, as a small stage machine that walks
 * from an optional opening delimiter to a ".", then a 0–999 integer, then an optional time-zone
 * keyword and an optional closing delimiter. MatchOps only proposes completion candidates for the
 * current stage, while ParseExpr consumes text, emits tokens and moves the node on through
 * SetToken. Completion, the set-callback and the exit target are all read from or written to the
 * parent node, so an instance must be attached to a parent before it parses. A zone keyword ends
 * the part early and sets LocalTime on the parent TimeParser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public class MillisecParser : DataParserBase
    {
        /// <summary>
        /// The numeric values run Begin=0, DotChar=1, Val=2, Zone=3, End=4; these are the integers
        /// passed to SetToken below and exposed through StateID.
        /// </summary>
        public enum Stage { Begin, DotChar, Val, Zone, End };
        /// <summary>
        /// The DotChar default fits a parser with no BeginToken; the BeginToken setter and
        /// ResetState both recompute it.
        /// </summary>
        public Stage State = Stage.DotChar;

        public override string BeginToken
        {
            get { return base.BeginToken; }
            // Assigning a non-null token means the opening delimiter has to be parsed first, so
            // the stage becomes Begin; null skips straight to waiting for the ".".
            set 
            {
                State = value == null ? Stage.DotChar : Stage.Begin; 
                base.BeginToken = value;
            }
        }

        /// <summary>
        /// StateID is the integer view of State and round-trips through the Stage cast, so callers
        /// can save and restore the stage without knowing the enum.
        /// </summary>
        public override int StateID
        { 
            get { return (int)State; }
            set { State = (Stage)value; }
        }

        public override IExpressionNode ExitNode
        {
            // The exit target is the parent's ExitNode when it has one, and the parent itself
            // otherwise; the setter discards the value, so the exit is always derived.
            get { return (Parent_ as DataParserBase).ExitNode == null ? Parent_ : (Parent_ as DataParserBase).ExitNode;  }
            set {}
        }

        public override int ExitState
        {
            // Forwarded from the parent so a finished millisecond part resumes the parent at the
            // parent's own exit state; assignments are ignored.
            get { return (Parent_ as DataParserBase).ExitState;  }
            set {}
        }
   
        public override ExpressionSetCallbackHandler ExprSetCallback
        {
            // Once a parent exists, the callback is read from and written to the parent, so only a
            // standalone instance ever uses _setcb.
            get { return Parent_ == null ? _setcb : Parent_.ExprSetCallback; }
            set { if(Parent_ == null) _setcb = value; else Parent_.ExprSetCallback = value; }
        }
 
        private ExpressionSetCallbackHandler _setcb = null;

        public override bool CanSubParse 
        { 
            get { return false; }
        }

        public override bool IsCompleted 
        { 
            // The completion flag lives on the parent, which makes a non-null Parent_ a
            // precondition for both get and set.
            get { return Parent_.IsCompleted; }
            set { Parent_.IsCompleted = value; }
        }

        /// <summary>
        /// Set at the start of MatchOps and ParseExpr to whether the current stage is Val, so
        /// ValueNode reports whether the last call dealt with the numeric value.
        /// </summary>
        private bool _valNode = false;
        public override bool ValueNode { get { return _valNode; } }
        /// <summary>
        /// Both lists are rebuilt on each access; Opts puts "." first and then the zones, because
        /// in the DotChar stage a zone keyword may stand in for the whole fraction.
        /// </summary>
        IEnumerable<string> TimeZones { get { return new string[] { "Ltc", "Utc" }; } }
        IEnumerable<string> Opts { get { return new string[] { "." }.Union(TimeZones); } }
        /// <summary>
        /// Sorts the members, marks tk and every member sorted after it as Orphaned, and marks all
        /// of them when tk is null; only tk itself leaves the list. Example: for sorted [a, b, c]
        /// and tk = b, b and c are orphaned and the list becomes [a, c].
        /// </summary>
        public override void RemoveMember(TextToken tk)
        {
            bool start = tk == null;
            _members.Sort();
            foreach(TextToken orphan in _members)
            {
                if(!start && orphan == tk)
                    start = true;
                if(start)
                    orphan.Orphaned = true; 
            }

            _members.Remove(tk);
        }
        public MillisecParser()
        {
        }

        public int MilliSeconds = 0;

        /// <summary>
        /// LoadParameters copies the configuration into the new instance; the parse state starts
        /// fresh.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            MillisecParser n = new MillisecParser();
            LoadParameters(n);
            return n;
        }

        public override void ResetState()
        {
            base.ResetState();
            // Same rule as the BeginToken setter; the StateID assignment that follows writes the
            // same stage back through the integer view.
            State = BeginToken == null ? Stage.DotChar : Stage.Begin;
            StateID = (int)State;
        }
        /// <summary>
        /// Proposes completion tokens for the partial text in TokenStr at the current stage without
        /// consuming anything; the edge stages are handled by MatchEdge.
        /// </summary>
        public override bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints) 
        {
            if (State == Stage.Begin || State == Stage.End)
                return MatchEdge(State == Stage.Begin, pos, TokenStr, out Hits, out Hints);

            Error = "";
            Hints = "";
            _valNode = State == Stage.Val;

            // While an empty token is being deleted, the call succeeds with no hits so no
            // candidates are offered.
            if (TextToken.EditMode == TextToken.EditModeType.DeletingEmpty)
            {
                Hits = null;
                return true;
            }

            switch (State)
            {
                case Stage.DotChar:
                    bool ended;
                    string strToken;
                    // IsInputEnded reports whether the token is finished and gives the finished
                    // text in strToken; finished text must equal an option exactly, unfinished
                    // text only has to be a prefix of one.
                    ended = LexicContext.IsInputEnded(TokenStr, out strToken);

                    // The comparison is case-sensitive here, unlike the Zone stage. Example:
                    // unfinished "U" yields only "Utc"; unfinished "" yields ".", "Ltc" and "Utc".
                    var seeds = Opts.Where(s => ended && s == strToken || (!ended && s.StartsWith(TokenStr)));
                    if (seeds.Count() == 0)
                    {
                        Hits = null;
                        MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    }

                    Hits = new List<TextToken>();
                    foreach (string s in seeds)
                    {
                        string seed = s;
                        TextToken t = LexicContext.SeedToken.CreateNew();
                        t.Token_ = seed;
                        t.Pos = pos;
                        t.TokenType = TextToken.Kind.Op;
                        Hits.Add(t);
                    }

                    // Several candidates, or a single one while deleting, leave the match
                    // Incomplete so the choice stays open; one candidate otherwise counts as
                    // Matched.
                    if (Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
                        MatchState = ExprMatchState.Incomplete;
                    else
                        MatchState = ExprMatchState.Matched;

                    return true;
                case Stage.Val:
                    Hits = new List<TextToken>();
                    int end;
                    string sep;
                    // IsValueEnded scans from index 0 for the end and separator of the value; the
                    // trimmed text must parse to 0–999. Example: "250" is Matched, while "1000"
                    // gives NotMatchContinue with the hint and range error set.
                    if (LexicContext.IsValueEnded(0, TokenStr, out end, out sep))
                    {
                        TextToken tk = LexicContext.SeedToken.CreateNew();
                        tk.Token_ = TokenStr.Substring(0, end);
                        tk.Pos = pos;
                        tk.TokenType = TextToken.Kind.Value;
                        tk.Separator = sep;
                        Hits.Add(tk);
                        int value = 0;
                        if (int.TryParse(tk.Token_.Trim(), out value) && value >= 0 && value < 1000)
                        {
                            MatchState = ExprMatchState.Matched;
                            return true;
                        }
                        else
                        {
                            MatchState = ExprMatchState.NotMatchContinue;
                            Hints = Resources.StringResources.MillisecValHint;
                            Error = Resources.StringResources.ValueOutRange;
                            return false;
                        }
                    }
                    else
                    {
                        // An unterminated value is still being typed, so the result is true with
                        // Incomplete, and the hint and error are set for display.
                        MatchState = ExprMatchState.Incomplete;
                        Hints = Resources.StringResources.MillisecValHint; 
                        Error = Resources.StringResources.ValueOutRange;
                        return true;
                    }
                case Stage.Zone:
                    bool endedz;
                    string strTokenz;
                    endedz = LexicContext.IsInputEnded(TokenStr, out strTokenz);

                    // The zone comparison ignores case, and its hits are typed as values rather
                    // than operators. Example: unfinished "l" yields "Ltc", and finished "UTC"
                    // yields "Utc".
                    var seedsz = TimeZones.Where(s => (endedz && s.ToLower() == strTokenz.ToLower()) || (!endedz && s.ToLower().StartsWith(TokenStr.ToLower())));
                    if (seedsz.Count() == 0)
                    {
                        Hits = null;
                        MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    }

                    Hits = new List<TextToken>();
                    foreach (string s in seedsz)
                    {
                        string seed = s;
                        TextToken t = LexicContext.SeedToken.CreateNew();
                        t.Token_ = seed;
                        t.Pos = pos;
                        t.TokenType = TextToken.Kind.Value;
                        Hits.Add(t);
                    }

                    if (Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
                        MatchState = ExprMatchState.Incomplete;
                    else
                        MatchState = ExprMatchState.Matched;

                    return true;
            }
 
            MatchState = ExprMatchState.NotMatchStop;
            Hits = null;
            return false; 
        }

        /// <summary>
        /// Consumes text at pos and reports the tokens, how far it advanced and where it failed. At
        /// the edges, Begin hands its delimiter to this node with state 1 (DotChar), and End hands
        /// it to ExitNode at ExitState.
        /// </summary>
        public override bool ParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos)
        {
            if (State == Stage.Begin || State == Stage.End)
                return ParseEdge(State == Stage.Begin, pos, InStr, NextToken, out offset, out Tokens, out failPos, (tk, ntk) =>
                {
                    if (State == Stage.Begin)
                        SetToken(tk, this, 1, ntk);
                    else
                        ExitNode.SetToken(tk, this, ExitState, ntk);
                });

            _valNode = State == Stage.Val;

            Error = "";
            offset = 0;
            failPos = -1;
            Tokens = null;

            // Zone keywords are tested before the stage switch in every inner stage, so "Utc" may
            // follow straight after the seconds, after the dot or after the value; when both
            // keywords start at pos, First picks "Ltc".
            var seedsz = TimeZones.Where(s => LexicContext.StartAt(s, pos, InStr) );
            if(seedsz.Count() > 0)
            {
                Tokens = new List<TextToken>();
                // When the node three levels up is null, the keyword is created as an EOFTextToken
                // instead of an ordinary seed token.
                TextToken StartDelim = Parent_.Parent_.Parent_ == null ? new EOFTextToken() : LexicContext.SeedToken.CreateNew();
                StartDelim.Pos = pos;
                StartDelim.Token_ = seedsz.First();
                StartDelim.TokenType = TextToken.Kind.Value;
                // The detach action runs when the keyword token is removed: it sets LocalTime back
                // to true and takes the token out of the exit node's entries and out of this
                // node's members.
                StartDelim.Attach(t => {
                    (Parent_ as TimeParser).LocalTime = true;
                    ExitNode.Entries.Remove(t);
                    RemoveMember(t);
                });
                // InsertOpen is false only when the keyword was reached in the Zone stage itself.
                StartDelim.InsertOpen = !(State == Stage.Zone);
                Tokens.Add(StartDelim);
                offset += seedsz.First().Length;
                LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);
                (Parent_ as TimeParser).LocalTime = seedsz.First() == "Ltc";

                // Without an EndToken the keyword closes the whole part: the token is handed to
                // the exit node, completion is flagged on the parent and the callback is told.
                // With an EndToken, state 4 (End) waits for the closing delimiter.
                if (EndToken == null)
                {
                    ExitNode.SetToken(StartDelim, this, ExitState, NextToken); // code to set NextToken must be ran on the parent node or this node's child
                    IsCompleted = true;
                    if (ExprSetCallback != null)
                        ExprSetCallback(StartDelim.Token_, false, Tokens);
                }
                else
                    SetToken(StartDelim, this, 4, NextToken);

                return true;
            }

            switch (State)
            {
              case Stage.DotChar:
                    // The "." must be exactly at pos, with no leading space skipped; its detach
                    // action returns the node to DotChar, and state 2 (Val) follows.
                    if (InStr[pos] == '.')
                    {
                        Tokens = new List<TextToken>();
                        TextToken StartDelim = LexicContext.SeedToken.CreateNew();
                        StartDelim.Pos = pos;
                        StartDelim.Token_ = ".";
                        StartDelim.LeftSkip = false;
                        StartDelim.TokenType = TextToken.Kind.Op;
                        StartDelim.Attach(t => { State = Stage.DotChar; Entries.Remove(t); RemoveMember(t); });
                        Tokens.Add(StartDelim);
                        offset += 1;
                       LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);
                        SetToken(StartDelim, this, 2, NextToken);
                        MatchState = ExprMatchState.SuccessMatch;
                        return true;
                    }
                    MatchState = ExprMatchState.NotMatchStop;
                    failPos = pos;
                    return false;

                case Stage.Val:
                    Tokens = new List<TextToken>();
                    int end;
                    string sep;
                    // The value runs from pos to end and is parsed straight into MilliSeconds.
                    // Non-numeric text gets the value hint as its error, and a number outside
                    // 0–999 gets the range message; both fail at pos with NotMatchContinue.
                    // Example: "045" becomes 45 and moves to state 3 (Zone).
                    if (LexicContext.IsValueEnded(pos, InStr, out end, out sep))
                    {
                        TextToken StartDelim = LexicContext.SeedToken.CreateNew();
                        StartDelim.Token_ = InStr.Substring(pos, end - pos);
                        bool tryint = int.TryParse(StartDelim.Token_, out MilliSeconds);
                        if (!tryint || MilliSeconds < 0 || MilliSeconds >= 1000)
                        {
                            failPos = pos;
                            if (!tryint)
                                Error = Resources.StringResources.MillisecValHint;
                            else
                                Error = Resources.StringResources.MillisecRangeSpec;
                            MatchState = ExprMatchState.NotMatchContinue;
                            return false;
                        }
                        StartDelim.Pos = pos;
                        StartDelim.TokenType = TextToken.Kind.Value;
                        StartDelim.LeftSkip = false;
                        // Deleting the value resets it to 0 and returns to the Val stage, since
                        // the "." is still present.
                        StartDelim.Attach(t => { MilliSeconds = 0; State = Stage.Val; Entries.Remove(t); RemoveMember(t); });
                        Tokens.Add(StartDelim);
                        // The offset first moves past the value token, and SkipSpace then adds any
                        // following whitespace.
                        offset += StartDelim.Size;
                        LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);
                        SetToken(StartDelim, this, 3, NextToken);
                        MatchState = ExprMatchState.SuccessMatch;
                        return true;
                    }
                    else if (TextToken.EditMode == TextToken.EditModeType.BlockParsing)
                    {
                        TextToken StartDelim = LexicContext.SeedToken.CreateNew();
                        StartDelim.Token_ = InStr.Substring(pos).TrimEnd();
                        bool tryint = int.TryParse(StartDelim.Token_, out MilliSeconds);
                        if (!tryint || MilliSeconds < 0 || MilliSeconds >= 1000)
                        {
                            failPos = pos;
                            if(!tryint)
                               Error = Resources.StringResources.MillisecValHint;
                            else
                                Error = Resources.StringResources.MillisecRangeSpec;
                            MatchState = ExprMatchState.NotMatchContinue;
                            return false;
                        }
                        StartDelim.Pos = pos;
                        StartDelim.TokenType = TextToken.Kind.Value;
                        StartDelim.LeftSkip = false;
                        StartDelim.Attach(t => { MilliSeconds = 0; State = Stage.Val; Entries.Remove(t); RemoveMember(t); });
                        Tokens.Add(StartDelim);
                        offset += StartDelim.Size;
                        LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);
                        SetToken(StartDelim, this, 3, NextToken);
                        MatchState = ExprMatchState.SuccessMatch;
                        return true;
                    }
                    // An unterminated value outside block parsing cannot be completed here, so the
                    // parse stops at pos.
                    failPos = pos;
                    MatchState = ExprMatchState.NotMatchStop;
                    return false;
          }
          this.MatchState = ExprMatchState.NotMatchStop;
          return false;
        }


        /// <summary>
        /// Output and ToSql both always throw; expression or SQL generation must not be routed
        /// through this node.
        /// </summary>
        public override Expression Output(Expression d, Expression p, bool translatestr, out string expr)
        {
            throw new Exception("One should not invoke TimeParser Output method");
        }

        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translate, out string expr)
        {
            throw new Exception("One should not invoke TimeParser Output method");
        }
    }
}
