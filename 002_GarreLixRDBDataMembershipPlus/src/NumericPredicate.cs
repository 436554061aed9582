/*
 * Builds a filter term that compares one numeric property of an entity with a value, parsed from
 * typed input one token at a time. The State property drives the parse. In Param state the parent
 * node does the matching, in Op state one of the comparison operators is recognised, and in Value
 * state the operand text is captured into Value. After ParseExpr has set CompareOp, Output turns
 * the operator and Value into a LINQ expression, and ToSql appends an equivalent SQL condition to
 * a query's filter text. Both methods also build a display string from the operator's Format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus {
    public class NumericPredicate : UnitPredicateBase
    {
        /// <summary>
        /// Operators offered for matching. The list starts with six value comparisons, and the
        /// constructor appends NullOps when the member can be null. Output and ToSql branch on each
        /// operator's OP text, including "is null" and "is not null".
        /// </summary>
        private List<OperatorBase> _ops = new List<OperatorBase>( new OperatorBase[]{ 
                                                                     OperatorBase.GetInstance(">"),
                                                                     OperatorBase.GetInstance(">="),
                                                                     OperatorBase.GetInstance("<"),
                                                                     OperatorBase.GetInstance("<="),
                                                                     OperatorBase.GetInstance("=="),
                                                                     OperatorBase.GetInstance("!=")
                                                                 });
        /// <summary>
        /// Turns operand text into the constant used by Output. When the member is nullable, the
        /// constructor also calls it with an empty string to obtain nullValue.
        /// </summary>
        public ValueParser ValParser = null;
        /// <summary>
        /// Stays null unless the member is nullable. Output uses it as the constant for operators
        /// whose text ends in "null" on members that are not Nullable&lt;T&gt;.
        /// </summary>
        private object nullValue = null;
        /// <summary>
        /// Rebuilt on every Output call and kept here afterwards.
        /// </summary>
        private MemberExpression MembExpr = null;

        /// <summary>
        /// Leaves entity, member and parser settings unset; CreateNew uses this constructor.
        /// </summary>
        public NumericPredicate()
        {

        }

        /// <summary>
        /// When canbenull is true, the null operators are added and nullValue is computed at once,
        /// so parser must then accept an empty string.
        /// </summary>
        public NumericPredicate(string setpath, string setname, Type etype, 
                                Type mtype, string property, string name, 
                                bool canbenull, bool wrapped, ValueParser parser)
        {
            this.SetPath_ = setpath;
            this.SetName_ = setname;
            this.EntityType = etype;
            this.MemberType = mtype;
            this.PropertyName_ = property;
            this.DisplayLabel = name;
            this.NullableVal = canbenull;
            this.Wrapped = wrapped;
            this.ValParser = parser;
            if (NullableVal) {
                foreach (var op in NullOps)
                    _ops.Add(op);
                nullValue = parser("");
            }
        }

        /// <summary>
        /// Rebuilds the predicate from its settings, so the clone gets a fresh operator list from
        /// the constructor rather than sharing _ops. Of the parse state, only EOF is copied; Value
        /// and CompareOp start empty.
        /// </summary>
        public override UnitPredicateBase Clone()
        {
            return new NumericPredicate(SetPath_, SetName_, EntityType, 
                                      MemberType, PropertyName_, DisplayLabel,
                                      NullableVal, Wrapped, ValParser)
                                      { EOF = this.EOF };
        }

        /// <summary>
        /// Returns a bare instance that keeps EOF and nothing else, so none of the entity, member
        /// or parser settings carry over.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            return new NumericPredicate(){ EOF = this.EOF };
        }

        /// <summary>
        /// The setter replaces the whole list, so null operators added by the constructor are lost
        /// unless the new list contains them.
        /// </summary>
        public override List<OperatorBase> Operators { 
            get{ return _ops; }
            set{ _ops = value; }
        }

        public override string SetPath_ { get; set; }
        public override string SetName_ { get; set; }

        public override string PropertyName_ { get; set; }
        public string DisplayLabel { get; set; }
        public override bool NullableVal { get; set; }

        /// <summary>
        /// Raw operand text, which may still be wrapped in square brackets. Output and ToSql trim
        /// brackets and spaces before they use it.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Stores the string form of val; a null val throws NullReferenceException.
        /// </summary>
        public override void SetValue(object val)
        {
            this.Value = val.ToString();
        }

        /// <summary>
        /// Offers completion candidates for TokenStr at pos without consuming input, and records in
        /// MatchState whether the input is complete, partial or unmatched. It returns false only
        /// when nothing can match. Hits is null on those false returns and while an empty token is
        /// being deleted.
        /// </summary>
        public override bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
        {
            base.Error = "";
            Hints = "";
            // While an empty token is being deleted, no candidates are built and success is
            // reported.
            if (TextToken.EditMode == TextToken.EditModeType.DeletingEmpty) {
                Hits = null;
                return true;
            } else {
                switch (State) {
                    // The parent supplies the candidates. A single hit fixes the parameter, so the
                    // next call goes on to operator matching.
                    case TextToken.Kind.Param:
                        bool res = Parent_.MatchOps(pos, TokenStr, out Hits, out Hints);
                        if (res && Hits.Count == 1)
                            State = TextToken.Kind.Op;
                        this.MatchState = ExprMatchState.Delegated;
                        return res;
                    case TextToken.Kind.Op:
                        // An ended token whose text, or whose next text, appears in NoSepOpPrefix
                        // is treated as not ended. It is then matched as the raw TokenStr rather
                        // than as next.
                        bool ended = LexicContext.IsInputEnded(TokenStr, out string next);
                        if (ended)
                        {
                            if (next == "") ended = !NoSepOpPrefix.Contains(TokenStr);
                            else ended = !NoSepOpPrefix.Contains(next);
                        }

                        var tkstr = ended ? next : TokenStr;
                        var raw = from s in _ops where s.IsAMatch(tkstr, ended) select s;
                        if (raw.Count() == 0)
                        {
                            Hits = null;
                            this.MatchState = ExprMatchState.NotMatchStop;
                            return false;
                        }
                        else
                        {
                            // Each operator that matches becomes an Op token at pos that points
                            // back to this predicate.
                            Hits = new List<TextToken>();
                            foreach (OperatorBase op in raw) {
                                    var tkn = LexicContext.SeedToken.CreateNew();
                                    tkn.Token_ = op.OP;
                                    tkn.Alias = op.Alias;
                                    tkn.Pos = pos;
                                    tkn.TokenType = TextToken.Kind.Op;
                                    tkn.ExprNode = this;
                                    Hits.Add(tkn);
                            }
                            // Several candidates, or a single one during deletion, leave the match
                            // Incomplete; one candidate otherwise counts as Matched. For example,
                            // if IsAMatch accepts both "<" and "<=", the state is Incomplete.
                            if (Hits.Count > 1 || (Hits.Count == 1 
                                && TextToken.EditMode == TextToken.EditModeType.Deleting))
                            {
                                this.MatchState = ExprMatchState.Incomplete;
                            }
                            else
                                this.MatchState = ExprMatchState.Matched;
                            return true;
                        }
                    // IsValueEnded returns the end index and the separator it found. A closing "]"
                    // keeps the whole TokenStr as the value. Any other separator cuts the token at
                    // index and is stored on it. The token is attributed to the parent node.
                    case TextToken.Kind.Value:
                        Hits = new List<TextToken>();
                        int index = 0;
                        if (IsValueEnded(0, TokenStr, out index, out string sep))
                        {
                            var tkn = LexicContext.SeedToken.CreateNew();
                            tkn.Token_ = sep == "]" ? TokenStr : TokenStr.Substring(0, index);
                            tkn.Pos = pos;
                            tkn.AppendBreak = true;
                            tkn.TokenType = TextToken.Kind.Value;
                            tkn.ExprNode = Parent_;
                            if (sep != null && sep != "]"){
                                tkn.Separator = sep;
                            }
                            Hits.Add(tkn);
                            Value = tkn.Token_;
                            this.MatchState = ExprMatchState.Matched;
                            return true;
                        }
                        else
                            Hints = StringResources.NumValHint;
                        // An unfinished value still returns true, with an empty hit list and, when
                        // no end was found, the numeric-value hint.
                        this.MatchState = ExprMatchState.Incomplete;
                        return true;
                    default:
                        this.MatchState = ExprMatchState.NotMatchStop;
                        Hits = null;
                        return false;
                }
            }
        }

        /// <summary>
        /// Consumes input at pos according to State and returns the recognised tokens. offset grows
        /// by the characters used plus any spaces skipped after them. On success the token goes to
        /// a node through SetToken, which moves parsing on. On failure failPos is pos and
        /// MatchState tells whether more input could still match.
        /// </summary>
        public override bool ParseExpr(int pos, string InStr, TextToken NextToken, 
                                       out int offset, out List<TextToken> Tokens, out int failPos)
        {
            base.Error = "";
            offset = 0;
            failPos = -1;
            Tokens = null;
            switch (State)
            {
                case TextToken.Kind.Param:
                    //should never be called.
                    throw new Exception("shouldn't call this branch.");
                case TextToken.Kind.Op:
                    // Operators that start at pos are keyed by length, so the last entry in the
                    // sorted map is the longest match. With input ">= 5", both ">" and ">=" start
                    // there, and ">=" wins.
                    SortedDictionary<int, OperatorBase> hitOps = new SortedDictionary<int, OperatorBase>();
                    foreach (OperatorBase op in _ops)
                    {
                        if (LexicContext.StartAt(op.OP, pos, InStr))
                            hitOps.Add(op.OP.Length, op);
                    }
                    if (hitOps.Count > 0)
                    {
                        KeyValuePair<int, OperatorBase> kv = hitOps.Last();    
                        Tokens = new List<TextToken>();
                        var opToken = LexicContext.SeedToken.CreateNew();
                        opToken.Pos = pos; opToken.Token_ = kv.Value.OP; opToken.TokenType = TextToken.Kind.Op;
                        // The callback attached to the token undoes this step. It clears
                        // CompareOp, drops the token from the entries, and calls Resetter only if
                        // this predicate began in Op state.
                        opToken.Attach((TextToken t) => {
                            CompareOp = null;
                            base.Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Op)
                                Resetter(t);
                        });
                        Tokens.Add(opToken);
                        offset += kv.Key;
                        LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);
                        CompareOp = kv.Value;
                        // Value operators stay on this predicate and use exit value 6. The null
                        // operators take no operand, so their token goes to the enclosing
                        // expression instead, or to the outer one when the parent is a
                        // member-access FilterExpr. That handoff uses ExitState, or 1 when
                        // ExitState is -1.
                        if (!CompareOp.OP.EndsWith("null"))
                            this.SetToken(opToken, this, 6, NextToken);
                        else {
                            if (this.Parent_ is FilterExpr && (Parent_ as FilterExpr).MemberAccess)
                                (((FilterExpr)Parent_).OutterExpr).SetToken(opToken, this, ExitState == -1 ? 1 : ExitState, NextToken);
                            else 
                                Parent_.SetToken(opToken, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        }
                        MatchState = ExprMatchState.SuccessMatch;
                        return true;
                    }
                    else
                    {
                        // When no operator starts at pos, the next token is tested as a prefix of
                        // each operator. If the next token is "!", the prefix of "!=", the result
                        // is Incomplete; if no operator has it as a prefix, the result is
                        // NotMatchStop. Nothing is consumed in either case.
                        var nxtk = LexicContext.GetNextToken(pos, InStr, ref offset);
                        var raw = from s in _ops where s.OP.StartsWith(nxtk) select s;
                        if (raw.Count() == 0)
                            this.MatchState = ExprMatchState.NotMatchStop;
                        else
                            this.MatchState = ExprMatchState.Incomplete;
                        failPos = pos;
                        return false;
                    }
                case TextToken.Kind.Value:
                    Tokens = new List<TextToken>();
                    // Here len is an absolute end index, so the value spans pos to len. A closing
                    // "]" separator is appended back onto the token text.
                    bool isend = IsValueEnded(pos, InStr, out int len, out string sep);
                    if (isend)
                    {
                        TextToken valtk = LexicContext.SeedToken.CreateNew();
                        valtk.Token_ = InStr.Substring(pos, len - pos);
                        if (sep != null && sep == "]")
                            valtk.Token_ += sep;
                        valtk.Pos = pos;
                        valtk.TokenType = TextToken.Kind.Value;
                        // Undoing the value clears Value and returns State to Op, so an operator
                        // is expected again. The token is removed from the parent's entries.
                        valtk.Attach((TextToken t) => {
                            Value = "";
                            State = TextToken.Kind.Op;
                            base.Parent_.Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Value)
                                Resetter(t);
                        });
                        Tokens.Add(valtk);
                        Value = valtk.Token_;
                        offset += valtk.Token_.Length;
                        LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);
                        if (this.Parent_ is FilterExpr && (Parent_ as FilterExpr).MemberAccess)
                            (((FilterExpr)Parent_).OutterExpr).SetToken(valtk, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        else
                            Parent_.SetToken(valtk, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        MatchState = ExprMatchState.SuccessMatch;
                        // ExprEnterCallback fires only when the predicate started in Value state,
                        // while ExprSetCallback fires for every accepted value.
                        if (InitState == State && ExprEnterCallback != null)
                            ExprEnterCallback(Value, false, Tokens);
                        if (ExprSetCallback != null)
                            ExprSetCallback(Value, false, Tokens);
                        return true;
                    }
                    else if ((EndOfStream || TextToken.EditMode == TextToken.EditModeType.BlockParsing))
                    {
                        TextToken valtk = LexicContext.SeedToken.CreateNew();
                        valtk.Token_ = pos > 0 ? InStr.Substring(pos).TrimEnd() : InStr.TrimEnd();
                        valtk.Pos = pos;
                        valtk.TokenType = TextToken.Kind.Value;
                        valtk.Attach((TextToken t) => {
                            Value = "";
                            State = TextToken.Kind.Op;
                            base.Parent_.Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Value)
                                Resetter(t);
                        });
                        Tokens.Add(valtk);
                        Value = valtk.Token_;
                        offset += valtk.Token_.Length;
                        if (this.Parent_ is FilterExpr && (Parent_ as FilterExpr).MemberAccess)
                            (((FilterExpr)Parent_).OutterExpr).SetToken(valtk, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        else
                            Parent_.SetToken(valtk, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        MatchState = ExprMatchState.SuccessMatch;
                        if (InitState == State && ExprEnterCallback != null)
                            ExprEnterCallback(Value, false, Tokens);
                        if (ExprSetCallback != null)
                            ExprSetCallback(Value, false, Tokens);
                        return true;
                    }
                    else
                    {
                        // Nothing is consumed, and parsing stops here.
                        failPos = pos;
                        this.MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    }
                default:
                    this.MatchState = ExprMatchState.NotMatchStop;
                    return false;
            }
        }

        /// <summary>
        /// These overloads fill in a null second parameter expression and default translatestr to
        /// true.
        /// </summary>
        public override Expression Output(Expression d, out string strexpr)
        {
            return Output(d, null, true, out strexpr);
        }

        public override Expression Output(Expression d, bool translatestr, out string strexpr) {
            return Output(d, null, translatestr, out strexpr);
        }
        
        public override Expression Output(Expression d, Expression p, out string strexpr)
        {
            return Output(d, p, true, out strexpr);
        }

        /// <summary>
        /// Builds a comparison of d.PropertyName_ against either a constant or a property read from
        /// p. The property is looked up on EntityType by name, and CompareOp must already be set.
        /// </summary>
        public override Expression Output(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            PropertyInfo fi = EntityType.GetProperty(PropertyName_);
            MembExpr = Expression.MakeMemberAccess(d, fi);
            Expression ctv = null;
            Expression constExpr;
            if (!CompareOp.OP.EndsWith("null"))
            {
                // The pattern is not anchored. For PropertyName_ "Age" and Value "x.Age.Value", it
                // matches with v=".Value", so the operand becomes p.Age.Value; the text captured
                // as n is not used to choose the object. Other values are trimmed of brackets and
                // spaces and passed through ValParser, typed as MemberType, so "[ 42 ]" is parsed
                // as "42".
                var match = Regex.Match(Value, @"(?<n>\w+(?:\.\w+)*)\." + this.PropertyName_ + @"(?<v>\.Value)?");
                if (match.Success)
                {
                    constExpr = Expression.PropertyOrField(p, this.PropertyName_);
                    if (match.Groups["v"] != null && match.Groups["v"].Captures.Count > 0)
                        constExpr = Expression.PropertyOrField(constExpr, "Value");
                }
                else
                    constExpr = Expression.Constant(ValParser(this.Value.Trim("[] ".ToCharArray())), MemberType);
            }
            else
                constExpr = Expression.Constant(nullValue, MemberType);
            // Each value operator maps to one Expression factory method. For "is null" and "is not
            // null" on a Nullable<T> member, the test reads HasValue; on other types it compares
            // with nullValue.
            switch (CompareOp.OP)
            {
                case ">":
                    ctv = Expression.GreaterThan(MembExpr, constExpr); break;
                case ">=":
                    ctv = Expression.GreaterThanOrEqual(MembExpr, constExpr); break;
                case "<":
                    ctv = Expression.LessThan(MembExpr, constExpr); break;
                case "<=":
                    ctv = Expression.LessThanOrEqual(MembExpr, constExpr); break;
                case "==":
                    ctv = Expression.Equal(MembExpr, constExpr); break;
                case "is null": 
                    if (MemberType.IsGenericType && MemberType.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                        ctv = Expression.Not(Expression.PropertyOrField(MembExpr, "HasValue")); break;
                    } else
                        ctv = Expression.Equal(MembExpr, constExpr); break;
                case "!=":
                    ctv = Expression.NotEqual(MembExpr, constExpr); break;
                case "is not null":
                    if (MemberType.IsGenericType && MemberType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        ctv = Expression.PropertyOrField(MembExpr, "HasValue"); break;
                    }
                    else
                        ctv = Expression.NotEqual(MembExpr, constExpr); break;
            }
            // Value operators format the translated property name and the trimmed value; null
            // operators format the name only. With translatestr false, the string is empty.
            if (!CompareOp.OP.EndsWith("null")) strexpr = translatestr? String.Format(CompareOp.Format, 
                LexicContext.TranslateResource(this.PropertyName_), 
                this.Value.Trim("[] ".ToCharArray())) : "";
            else strexpr = translatestr ? String.Format(CompareOp.Format, LexicContext.TranslateResource(this.PropertyName_)) : "";
          
            return ctv;

        }

        /// <summary>
        /// Appends one condition to sqlexpr.FilterExpr and sets expr to display text. The column is
        /// the quoted DisplayLabel, qualified either by the query's current path or by the mapped
        /// schema and quoted set name. With "[" and "]" as quotes, that gives mapSchema(SetPath_)
        /// followed by [Set].[Label].
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, 
            SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            string membexpr = sqlexpr.PathAppended ? sqlexpr.CurrentPath : rspecs.mapSchema(SetPath_) + rspecs._elq + SetName_ + rspecs._erq + "."; 
            membexpr += (rspecs._elq + DisplayLabel + rspecs._erq);
            string valexpr = null;
            // Value is used as the literal unless it is a path naming this property and entity is
            // supplied. In that case the property's current value is read from entity, unwrapped
            // through HasValue and Value when the path ends in .Value. A null value, or a
            // Nullable<T> without a value, leaves valexpr null.
            if (!CompareOp.OP.EndsWith("null"))
            {
                var match = Value == null ? null : Regex.Match(Value, @"(?<n>\w+(?:\.\w+)*)\." + this.PropertyName_ + @"(?<v>\.Value)?");
                if (match == null || !match.Success || entity == null)
                    valexpr = Value;
                else
                {
                    var pinfo = this.EntityType.GetProperty(this.PropertyName_);
                    object otv = pinfo.GetValue(entity, null);
                    if (otv != null) {
                        if (match.Groups["v"] != null && match.Groups["v"].Captures.Count > 0)
                        {
                            pinfo = this.MemberType.GetProperty("HasValue");
                            bool hv = (bool)(pinfo.GetValue(otv, null));
                            if (hv)
                            {
                                pinfo = this.MemberType.GetProperty("Value");
                                otv = pinfo.GetValue(otv, null);
                                if (otv != null)
                                    valexpr = otv.ToString();
                            }
                        }
                        else
                            valexpr = otv.ToString();
                    }
                }
                // A non-empty literal is trimmed of brackets and spaces and must parse as an
                // invariant-culture number with exponents allowed, such as "1.5e3". If it does
                // not, an ArgumentException is thrown.
                if (!string.IsNullOrEmpty(valexpr))
                {
                    valexpr = valexpr.Trim("[] ".ToCharArray());
                    double num;
                    if (!double.TryParse(valexpr, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out num))
                        throw new ArgumentException("The value is not a valid number.");
                }
            }
            // Each operator appends its comparison with valexpr. When valexpr is null, each one
            // appends its own fixed clause instead: for example, ">=" appends 1=1 and "<" appends
            // 1<>1. An unlisted operator leaves FilterExpr unchanged.
            switch (CompareOp.OP)
            {
                case ">":
                    if (valexpr != null)
                        sqlexpr.FilterExpr.Append(membexpr + ">" + valexpr);
                    else
                        sqlexpr.FilterExpr.Append(membexpr + " IS Not Null");
                    // The display text uses the untrimmed Value, not valexpr.
                    expr = translatestr ? String.Format(CompareOp.Format,
                    LexicContext.TranslateResource(this.PropertyName_),
                    this.Value) : "";
                    break;
                case ">=":
                    if (valexpr != null)
                        sqlexpr.FilterExpr.Append(membexpr + ">=" + valexpr);
                    else
                        sqlexpr.FilterExpr.Append("1=1");
                    expr = translatestr ? String.Format(CompareOp.Format,
                    LexicContext.TranslateResource(this.PropertyName_),
                    this.Value) : "";
                    break;
                case "<":
                    if (valexpr != null)
                        sqlexpr.FilterExpr.Append(membexpr + "<" + valexpr);
                    else
                        sqlexpr.FilterExpr.Append("1<>1");
                    expr = translatestr ? String.Format(CompareOp.Format,
                    LexicContext.TranslateResource(this.PropertyName_),
                    this.Value) : "";
                    break;
                case "<=":
                    if (valexpr != null)
                        sqlexpr.FilterExpr.Append(membexpr + "<=" + valexpr);
                    else
                        sqlexpr.FilterExpr.Append(membexpr + "Is Null");
                    expr = translatestr ? String.Format(CompareOp.Format,
                    LexicContext.TranslateResource(this.PropertyName_),
                    this.Value) : "";
                    break;
                case "==":
                    if (valexpr != null)
                        sqlexpr.FilterExpr.Append(membexpr + "=" + valexpr);
                    else
                        sqlexpr.FilterExpr.Append(membexpr + " Is Null");
                    expr = translatestr ? String.Format(CompareOp.Format,
                    LexicContext.TranslateResource(this.PropertyName_),
                    this.Value) : "";                   
                    break;
                // Null tests ignore Value, so the display string carries only the property name.
                case "is null":
                    sqlexpr.FilterExpr.Append(membexpr + " Is Null");                   
                    expr = translatestr ? String.Format(CompareOp.Format,
                    LexicContext.TranslateResource(this.PropertyName_)) : "";
                    break;
                case "!=":
                    if (valexpr != null)
                        sqlexpr.FilterExpr.Append(membexpr + "!=" + valexpr);                    
                    else
                        sqlexpr.FilterExpr.Append(membexpr + " Is Not Null");
                    expr = translatestr ? String.Format(CompareOp.Format,
                    LexicContext.TranslateResource(this.PropertyName_),
                    this.Value) : "";
                    break;
                case "is not null":
                    sqlexpr.FilterExpr.Append(membexpr + " Is Not Null");
                    expr = translatestr ? String.Format(CompareOp.Format,
                    LexicContext.TranslateResource(this.PropertyName_)) : "";
                    break;
                default:
                    expr = "";
                    break;
            }
        }
    }
}
