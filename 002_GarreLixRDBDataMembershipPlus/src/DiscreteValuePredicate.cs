/*
 * Implements a query predicate for a member whose values come from a list of string options,
 * wrapping an inner UnitPredicateBase filter that does most of the work. Parser state, callbacks,
 * the reset handler, exit handling and operators are read from and written to that inner filter,
 * so ValueFilter must be assigned before those members are used. Input goes through MatchOps for
 * completion hints and ParseExpr for consuming text. The operator comes first, then one of three
 * things: a listed option, a member-access expression ending in the same property, or, when not
 * fixed, whatever the inner filter accepts. Output and ToSql copy the parsed value or expression
 * text into the inner filter and let it build the LINQ expression or SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

using Lucene.Net.Search;
using Lucene.Net.Index;
using Lucene.Net.Documents;

using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Generic over the type of the parsed value; ValueOptions hold the choices as strings, and
    /// ParseExpr converts the chosen one into ValueType.
    /// </summary>
    public class DiscreteValuePredicate<ValueType> : UnitPredicateBase
    {
        /// <summary>
        /// When true, input that matches no entry of ValueOptions is rejected instead of being
        /// passed to ValueFilter; the constructors set it to the negation of their expandible
        /// argument.
        /// </summary>
        private bool _isFixed = false;
        public bool IsFixed
        {
            get { return _isFixed; }
            set { _isFixed = value; }
        }

        private ValueType _value;
        private UnitPredicateBase _valueFilter;
        /// <summary>
        /// Setting Value, even to default, marks IsValueSet, which makes Output and ToSql prefer it
        /// over ValueExpr.
        /// </summary>
        public ValueType Value
        {
            get { return _value; }
            set { IsValueSet = true; _value = value; }
        }


        public string ValueExpr = null;  // retains the entered value expression for predicates with local session variable values.
        /// <summary>
        /// Set only through the Value setter and cleared by the token actions in ParseExpr; it
        /// tells an assigned default value apart from no value at all.
        /// </summary>
        private bool IsValueSet = false;

        public ValueParser ValParser = null;  // to parse string input into value object

        /// <summary>
        /// Built on the first Value parse that finds no matching option, from PropertyName_ as it
        /// is at that moment, and reused afterwards.
        /// </summary>
        private Regex reg_memb = null;

        /// <summary>
        /// Parser state is stored in ValueFilter rather than here, so the predicate and its filter
        /// share one state; reading or writing it while ValueFilter is null throws
        /// NullReferenceException.
        /// </summary>
        public override TextToken.Kind State
        {
            get { return ValueFilter.State; }
            set { ValueFilter.State = value; }
        }
        public override TextToken.Kind InitState
        {
            get
            {
                return ValueFilter.InitState;
            }
            set
            {
                ValueFilter.InitState = value;
            }
        }

        /// <summary>
        /// Both this setter and the ValueFilter setter copy the parent to the filter, so the filter
        /// ends up with this predicate's parent whichever of the two is assigned first.
        /// </summary>
        public override IExpressionNode Parent_
        {
            get { return base.Parent_; }
            set
            {
                base.Parent_ = value;
                if (ValueFilter != null)
                    ValueFilter.Parent_ = Parent_;
            }
        }

        /// <summary>
        /// The callbacks and Resetter are stored on ValueFilter as well; ParseExpr reads them back
        /// through these properties.
        /// </summary>
        public override ExpressionSetCallbackHandler ExprEnterCallback
        {
            get
            {
                return ValueFilter.ExprEnterCallback;
            }
            set
            {
                ValueFilter.ExprEnterCallback = value;
            }
        }
        public override ExpressionSetCallbackHandler ExprSetCallback
        {
            get
            {
                return ValueFilter.ExprSetCallback;
            }
            set
            {
                ValueFilter.ExprSetCallback = value;
            }
        }
        public override ExpressionResetHandler Resetter
        {
            get
            {
                return ValueFilter.Resetter;
            }
            set
            {
                ValueFilter.Resetter = value;
            }
        }
        public override bool LoadOptionsAsync
        {
            get { return ValueFilter.LoadOptionsAsync; }
            set { ValueFilter.LoadOptionsAsync = value; }
        }
        public override bool SpaceTrigger
        {
            get
            {
                return ValueFilter.SpaceTrigger;
            }
            set
            {
                ValueFilter.SpaceTrigger = value;
            }
        }
        public override EOFTextToken EOF
        {
            get
            {
                return ValueFilter.EOF;
            }
            set
            {
                ValueFilter.EOF = value;
            }
        }
        /// <summary>
        /// ParseExpr treats -1 as a request to continue in the Space state when handing control
        /// back to the parent.
        /// </summary>
        public override int ExitState
        {
            get
            {
                return ValueFilter.ExitState;
            }
            set
            {
                ValueFilter.ExitState = value;
            }
        }
        public override IExpressionNode ExitNode
        {
            get
            {
                return ValueFilter.ExitNode;
            }
            set
            {
                ValueFilter.ExitNode = value;
            }
        }

        /// <summary>
        /// Inner predicate that handles free-form values, supplies the operators and builds the
        /// final expression.
        /// </summary>
        public UnitPredicateBase ValueFilter
        {
            get { return _valueFilter; }
            set
            {
                _valueFilter = value;
                if (_valueFilter != null)
                {
                    _valueFilter.Parent_ = Parent_;
                }
            }
        }

        public override string SetPath_ { get; set; }
        public override string SetName_ { get; set; }
        public override string PropertyName_ { get; set; }
        public string DisplayLabel { get; set; }
        public override bool NullableVal { get; set; }
        /// <summary>
        /// Candidate values as text; MatchOps and ParseExpr compare input against them by prefix,
        /// so the array must not be null once parsing reaches the Value state.
        /// </summary>
        public string[] ValueOptions { get; set; }

        public DiscreteValuePredicate() : base() { }
        /// <summary>
        /// expandible is stored inverted as IsFixed. ValueFilter is not set here and must be
        /// assigned afterwards, as Clone does.
        /// </summary>
        public DiscreteValuePredicate(string setpath, string setname, Type etype, Type mtype, string property, string name,
            bool canbenull, bool wrapped, string[] vals, bool expandible)
        {
            SetPath_ = setpath;
            SetName_ = setname;
            EntityType = etype;
            MemberType = mtype;
            PropertyName_ = property;
            this.DisplayLabel = name;
            NullableVal = canbenull;
            this.Wrapped = wrapped;
            ValueOptions = vals;
            this.IsFixed = !expandible;
        }
        /// <summary>
        /// Same as the previous constructor but also takes the parser that turns a chosen option
        /// string into ValueType.
        /// </summary>
        public DiscreteValuePredicate(string setpath, string setname, Type etype, Type mtype, string property, string name,
            bool canbenull, bool wrapped, ValueParser parser, string[] vals, bool expandible)
        {
            SetPath_ = setpath;
            SetName_ = setname;
            EntityType = etype;
            MemberType = mtype;
            PropertyName_ = property;
            this.DisplayLabel = name;
            NullableVal = canbenull;
            this.Wrapped = wrapped;
            ValParser = parser;
            ValueOptions = vals;
            this.IsFixed = !expandible;
        }

        /// <summary>
        /// Passes !IsFixed as expandible so the constructor's inversion restores the same IsFixed.
        /// The copy gets a cloned ValueFilter but not the entered Value, IsValueSet or ValueExpr.
        /// </summary>
        public override UnitPredicateBase Clone()
        {
            return new DiscreteValuePredicate<ValueType>(SetPath_,SetName_, EntityType, MemberType, PropertyName_, DisplayLabel, NullableVal, Wrapped,
                ValParser, ValueOptions, !IsFixed){ ValueFilter = ValueFilter.Clone() };
        }

        /// <summary>
        /// Unlike Clone, the new predicate keeps only a cloned filter and EOF; its set path,
        /// property, options and parser are left unset.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            // The inner filter is cloned first so that EOF can be copied through it.
            return new DiscreteValuePredicate<ValueType>() { ValueFilter = ValueFilter.Clone(), EOF = this.EOF };
        }

        /// <summary>
        /// Casts directly, so val must already be a ValueType (or null for a reference or nullable
        /// type); any other object throws InvalidCastException.
        /// </summary>
        public override void SetValue(object val)
        {
            this.Value = (ValueType)val;
        }

        /// <summary>
        /// Operators come from ValueFilter and assignments are ignored, so the operator list has to
        /// be configured on the filter itself.
        /// </summary>
        public override List<OperatorBase> Operators
        {
            get
            {
                return ValueFilter.Operators;
            }
            set  // do nothing
            {
            }
        }

        /// <summary>
        /// Resets the base state first, then the filter, where State actually lives.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            this.ValueFilter.ResetState();
        }


        /// <summary>
        /// Computes completion candidates for TokenStr at pos in the current State without
        /// consuming input. Hits receive the candidate tokens, and MatchState tells the caller
        /// whether the match is complete, ambiguous or dead.
        /// </summary>
        public override bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
        {
            Error = "";
            Hints = "";

            // While an empty token is being deleted, nothing is matched and true is returned with
            // no hits.
            if (TextToken.EditMode == TextToken.EditModeType.DeletingEmpty)
            {
                Hits = null;
                return true;
            }

            switch (State)
            {
                // Before the operator, matching is handed to the parent; a single hit settles the
                // parameter, so the state advances to Op.
                case TextToken.Kind.Param:
                    {
                        bool goodmatch = Parent_.MatchOps(pos, TokenStr, out Hits, out Hints);
                        if (goodmatch && Hits.Count == 1) this.State = TextToken.Kind.Op;
                        this.MatchState = ExprMatchState.Delegated;

                        return goodmatch;
                    }

                case TextToken.Kind.Op:
                    { 
                        // IsInputEnded reports whether the typed token is finished and supplies a
                        // longer token. If that token, or TokenStr when the longer one is empty,
                        // is in NoSepOpPrefix, the input counts as not ended and TokenStr itself
                        // is matched.
                        bool ended = LexicContext.IsInputEnded(TokenStr, out string longertk);
                        if (ended)
                        {
                            if (longertk == "")
                                ended = !NoSepOpPrefix.Contains(TokenStr);
                            else
                                ended = !NoSepOpPrefix.Contains(longertk);
                        }
                        string tkstr = ended ? longertk : TokenStr;

                        var results = Operators.Where(s => s.IsAMatch(tkstr, ended));

                        if (results.Count() == 0)
                        {
                            Hits = null;
                            this.MatchState = ExprMatchState.NotMatchStop;
                            return false;
                        }

                        // Op hits point back at this predicate through ExprNode, while the Value
                        // hits further down point at Parent_.
                        Hits = new List<TextToken>();
                        foreach (OperatorBase op in results)
                        {
                            TextToken htoken = LexicContext.SeedToken.CreateNew();
                            htoken.Token_ = op.OP;
                            htoken.Alias = op.Alias;
                            htoken.Pos = pos;
                            htoken.TokenType = TextToken.Kind.Op;
                            htoken.ExprNode = this;
                            Hits.Add(htoken);
                        }

                        // Several hits, or one hit while the user is deleting, leave the match
                        // Incomplete; a single hit otherwise counts as Matched.
                        if(Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
                            this.MatchState = ExprMatchState.Incomplete;
                        else this.MatchState = ExprMatchState.Matched;

                        return true;
                    }

                case TextToken.Kind.Value:
                    {
                        Hits = new List<TextToken>();

                        // Options match by prefix: with options Active, Archived and Blocked, "A"
                        // gives two hits and Incomplete, "Ac" gives one hit and Matched, and an
                        // empty string gives all three.
                        var results = ValueOptions.Where(s => s.StartsWith(TokenStr));
                        if (results.Count() == 0)
                        {
                            // A fixed predicate accepts only listed options; an expandable one
                            // lets ValueFilter match the text, and its result replaces the empty
                            // Hits list.
                            if (this.IsFixed)
                            {
                                this.MatchState = ExprMatchState.NotMatchStop;
                                return false;
                            }

                            return ValueFilter.MatchOps(pos, TokenStr, out Hits, out Hints);
                        }

                        foreach (string val in results)
                        {
                            TextToken htoken = LexicContext.SeedToken.CreateNew();
                            htoken.Token_ = val;
                            htoken.Pos = pos;
                            htoken.TokenType = TextToken.Kind.Value;
                            htoken.ExprNode = Parent_;
                            Hits.Add(htoken);
                        }

                        if(Hits.Count == 1) this.MatchState = ExprMatchState.Matched;
                        else
                        {
                            // For an expandable predicate with blank input, a hint is added, and
                            // which of the two resources is used depends on whether ValueType is
                            // string.
                            if (!this.IsFixed && TokenStr.Trim() == "")
                            {
                                if(typeof(ValueType) != typeof(string))
                                    Hints = GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.NumValNumExtHint;
                                else Hints = GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.StrValNumExtHint;
                            }

                            this.MatchState = ExprMatchState.Incomplete;
                        }

                        return true;
                    }

                default:  // shouldn't happen, thus stop the search
                    {
                        this.MatchState = ExprMatchState.NotMatchStop;
                        Hits = null;
                        return false;
                    }
            }
        }


        /// <summary>
        /// Consumes input at pos in the current State. On success it returns the new tokens,
        /// reports the characters consumed in offset and passes the next state on through SetToken;
        /// the Op and Value failures handled here set failPos to pos.
        /// </summary>
        public override bool ParseExpr(int pos, string InStr, TextToken NextToken,
            out int offset, out List<TextToken> Tokens, out int failPos)
        {
            Error = "";
            offset = 0;
            failPos = -1;
            Tokens = null;

            switch (State)
            {
                // Param input is not parsed by this predicate; calling in that state throws.
                case TextToken.Kind.Param: throw new Exception("shouldn't call this branch.");

                case TextToken.Kind.Op:
                    {
                        // Keys are OP lengths, so Last() picks the longest operator found at pos,
                        // e.g. "<=" rather than "<"; Add throws if two matches share a length.
                        SortedDictionary<int, OperatorBase> matchedops = new SortedDictionary<int, OperatorBase>();
                        foreach (OperatorBase op in Operators)
                        {
                            if (LexicContext.StartAt( op.OP, pos, InStr)) matchedops.Add(op.OP.Length, op);
                        }

                        if (matchedops.Count > 0)
                        {
                            KeyValuePair<int, OperatorBase> opresult = matchedops.Last();
                            Tokens = new List<TextToken>();

                            TextToken otoken = LexicContext.SeedToken.CreateNew();
                            otoken.Pos = pos;
                            otoken.Token_ = opresult.Value.OP;
                            otoken.TokenType = TextToken.Kind.Op;
                            TextToken opTk = otoken;

                            // The attached action clears CompareOp, drops the token from Entries
                            // and members, and calls Resetter only if this predicate was entered
                            // in the Op state.
                            opTk.Attach(t => {
                                this.CompareOp = null; Entries.Remove(t);
                                RemoveMember(t);
                                if (Resetter != null && InitState == TextToken.Kind.Op)
                                    Resetter(t);
                            });

                            Tokens.Add(otoken);
                            // offset counts the characters consumed from pos: the operator text,
                            // then any spaces SkipSpace passes over.
                            offset += opresult.Key;

                            LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);

                            // The filter gets the same operator, so its Output and ToSql use what
                            // was parsed here.
                            CompareOp = opresult.Value;
                            ValueFilter.CompareOp = this.CompareOp;

                            // Operators whose text ends in "null" take no value. Control passes
                            // straight to the parent, or to the outer expression of a
                            // member-access FilterExpr parent, with ExitState, where -1 means
                            // Space. Every other operator moves this predicate on to Value.
                            if (!CompareOp.OP.EndsWith("null"))
                                SetToken(otoken, this, (int)TextToken.Kind.Value, NextToken);
                            else 
                            {
                                if(this.Parent_ is FilterExpr && (this.Parent_ as FilterExpr).MemberAccess)
                                    (this.Parent_ as FilterExpr).OutterExpr.SetToken(otoken, this, this.ExitState == -1 ? (int)TextToken.Kind.Space : this.ExitState, NextToken);
                                else
                                    Parent_.SetToken(otoken, this, this.ExitState == -1 ? (int)TextToken.Kind.Space : this.ExitState, NextToken);
                            }

                            MatchState = ExprMatchState.SuccessMatch;
                            return true;
                        }


                        // else no exact matches, output next possible tokens.
                        string nexttk = LexicContext.GetNextToken(pos, InStr, ref offset);
                        // With no exact match, any operator starting with the next token keeps the
                        // parse Incomplete; if none does, parsing cannot continue here.
                        var candidates = Operators.Where(s => s.OP.StartsWith(nexttk));

                        if (candidates.Count() == 0)
                            this.MatchState = ExprMatchState.NotMatchStop;
                        else this.MatchState = ExprMatchState.Incomplete;

                        failPos = pos;  // leave the parsing at the start position.
                        return false;
                     }

                case TextToken.Kind.Value:
                    {
                        Tokens = new List<TextToken>();
                        
                        // Longer options are tried first, so when one option is a prefix of
                        // another, the longer text at pos wins. The query is lazy and runs again
                        // for Count and First.
                        var selections = ValueOptions.
                            OrderByDescending(s => s.Length).Where(s => LexicContext.StartAt(s, pos, InStr));

                        if (selections.Count() == 0)
                        {
                            if (reg_memb == null)
                            {
                                // Matches a dotted member path ending in this PropertyName_,
                                // optionally followed by .Value; with property Age, "p.Age" and
                                // "a.b.Age.Value" both match, and the path before the property is
                                // captured in n.
                                reg_memb = new Regex("\\b(?<n>\\w+(?:\\.\\w+)*)\\." + this.PropertyName_ + "(?<v>\\.Value)?\\b", RegexOptions.Compiled);
                            }

                            // GetNextToken advances offset itself, so the member-expression branch
                            // adds nothing more for the token length.
                            string str_next = LexicContext.GetNextToken(pos, InStr, ref offset);

                            Match mt = reg_memb.Match(str_next);
                            // Text that fails the offset test or is not such a member path is
                            // rejected by a fixed predicate, or else parsed by ValueFilter, which
                            // sets offset, tokens and failPos on its own.
                            if (offset <= str_next.Length - pos || !mt.Success)
                            {
                                if (this.IsFixed)
                                {
                                    this.MatchState = ExprMatchState.NotMatchStop;
                                    failPos = pos;  // leave the parsing at the start position.
                                    return false;
                                }

                                return this.ValueFilter.ParseExpr(pos, InStr, NextToken, out offset, out Tokens, out failPos);
                            }

                            TextToken vtoken = LexicContext.SeedToken.CreateNew();
                            vtoken.Token_ = str_next;
                            vtoken.Pos = pos;
                            vtoken.TokenType = TextToken.Kind.Value;
                            TextToken vTk = vtoken;
                            // The attached action clears IsValueSet and ValueExpr, returns the
                            // predicate to the Op state and calls Resetter only if it was entered
                            // at Value.
                            vTk.Attach(t => { this.IsValueSet = false; this.ValueExpr = null; this.State = TextToken.Kind.Op;
                                Parent_.Entries.Remove(t);
                                RemoveMember(t);
                                if (Resetter != null && InitState == TextToken.Kind.Value)
                                    Resetter(t);
                            });
                            // The member expression is kept as text in ValueExpr and Value is not
                            // assigned, so Output uses ValueExpr unless IsValueSet is still true
                            // from an earlier value.
                            Tokens.Add(vtoken);
                            
                            // persist the value expression.
                            ValueExpr = str_next;

                            LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);

                            // Control returns to the outer expression when the parent is a
                            // member-access FilterExpr, otherwise to the parent, with ExitState,
                            // or Space when it is -1.
                            if(this.Parent_ is FilterExpr && (this.Parent_ as FilterExpr).MemberAccess)
                                (this.Parent_ as FilterExpr).OutterExpr.SetToken(vtoken, this, ExitState == -1 ? (int)TextToken.Kind.Space : ExitState, NextToken);
                            else
                                Parent_.SetToken(vtoken, this, ExitState == -1 ? (int)TextToken.Kind.Space : ExitState, NextToken);
                            
                            MatchState = ExprMatchState.SuccessMatch;

                            // ExprEnterCallback runs only when the predicate was entered at this
                            // state, while ExprSetCallback runs for every successful value. The
                            // flag true marks a member expression, and Value is passed as it
                            // stands since this branch does not assign it.
                            if (InitState == State && ExprEnterCallback != null)
                                ExprEnterCallback(Value, true, Tokens);
                            if (ExprSetCallback != null)
                                ExprSetCallback(Value, true, Tokens);


                            return true;
                        }


                        TextToken token = LexicContext.SeedToken.CreateNew();
                        token.Token_ = selections.First();
                        token.Pos = pos;
                        token.TokenType = TextToken.Kind.Value;

                        TextToken vToken = token;
                        // Value is reset before IsValueSet is cleared, because the Value setter
                        // sets IsValueSet to true; reversing the two would leave it true.
                        vToken.Attach(t => { this.Value = default(ValueType); this.IsValueSet = false; this.State = TextToken.Kind.Op;
                            Parent_.Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Value)
                                Resetter(t);
                        });
                        Tokens.Add(token);

                        // Without ValParser, a DateTime is parsed from the option text, and any
                        // other ValueType receives the string through an object cast, which
                        // succeeds only when ValueType is string or a base type or interface of
                        // string.
                        if (ValParser != null) this.Value = (ValueType)ValParser(token.Token_);
                        else if (typeof(ValueType) == typeof(DateTime))
                            this.Value = (ValueType)(object)DateTime.Parse(token.Token_);
                        else this.Value = (ValueType)(object)token.Token_;

                        // Options are read directly from InStr without GetNextToken, so offset is
                        // advanced here by the option's length.
                        offset += token.Token_.Length;

                        LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);

                        if(this.Parent_ is FilterExpr && (this.Parent_ as FilterExpr).MemberAccess)
                        {
                            (this.Parent_ as FilterExpr).OutterExpr.SetToken(token, this, ExitState == -1 ? (int)TextToken.Kind.Space : ExitState, NextToken);
                        }
                        else
                        {
                            Parent_.SetToken(token, this, ExitState == -1 ? (int)TextToken.Kind.Space : ExitState, NextToken);
                        }
                        
                        MatchState = ExprMatchState.SuccessMatch;

                        // Same callbacks as the member branch, but with false, since Value now
                        // holds the parsed option.
                        if (InitState == State && ExprEnterCallback != null)
                            ExprEnterCallback(Value, false, Tokens);
                        if (ExprSetCallback != null)
                            ExprSetCallback(Value, false, Tokens);

                        return true;
                     }

                 default:  // shouldn't happen, thus stop the search
                    {
                        this.MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    }
            }
        }

        /// <summary>
        /// The shorter overloads supply no parameter expression and default translatestr to true.
        /// </summary>
        public override Expression Output(Expression d, out string strexpr)
        {
            return Output(d, null, true, out strexpr);
        }
        public override Expression Output(Expression d, bool translatestr, out string strexpr)
        {
            return Output(d, null, translatestr,out strexpr);
        }
        public override Expression Output(Expression d, Expression p, out string strexpr)
        {
            return Output(d, p, true, out strexpr);
        }

        /// <summary>
        /// A value set through Value takes precedence over the member-expression text; if neither
        /// is present, SetValue is not called and the filter is left as it is.
        /// </summary>
        public override Expression Output(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            if(this.IsValueSet)
                ValueFilter.SetValue(this.Value);
            else if (this.ValueExpr != null)
                ValueFilter.SetValue(this.ValueExpr);  // set value extracted from NODE_MEMBER expression string

            return ValueFilter.Output(d, p, translatestr, out strexpr);
        }

        
        /// <summary>
        /// Applies the same value precedence as Output before the filter writes the SQL fragment
        /// into expr.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity,
            bool translatestr, out string expr)
        {
            if (this.IsValueSet)
                ValueFilter.SetValue(this.Value);
            else if (this.ValueExpr != null)
                ValueFilter.SetValue(this.ValueExpr);  // set value extracted from NODE_MEMBER expression string

            ValueFilter.ToSql(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);            
        }
    }
}
