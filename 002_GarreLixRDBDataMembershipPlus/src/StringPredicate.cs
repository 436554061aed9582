/*
 * Models one filter condition on a string property of an entity, during both typing and query
 * building. While text is being entered, MatchOps offers operator or value completions, and
 * ParseExpr consumes the text. Both branch on the inherited State: Param delegates to the parent,
 * Op reads an operator and Value reads a quoted or raw value. ParseExpr stores the chosen operator
 * in CompareOp and the text in Value. Output and ToSql read those two later, so they are only
 * meaningful after a successful parse. Output turns the pair into a LINQ expression, and ToSql
 * appends an SQL fragment plus an optional translated description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Relies on inherited members such as State, CompareOp, Parent_, LexicContext,
    /// IsQuoteValueEnded, Unquote and the quoted flag, which this class reads and writes but does
    /// not declare.
    /// </summary>
    public class StringPredicate : QuotablePredicate
    {
        /// <summary>
        /// Each instance owns its own list of operator definitions, shared by MatchOps and
        /// ParseExpr. ParseExpr keys matches by operator text length in a SortedDictionary, so no
        /// two operators of equal length may both start at the same input position, or Add throws.
        /// </summary>
        private List<OperatorBase> _ops = new List<OperatorBase>(new OperatorBase[]{
            OperatorBase.GetInstance(">"),
            OperatorBase.GetInstance(">="),
            OperatorBase.GetInstance("<"),
            OperatorBase.GetInstance("<="),
            OperatorBase.GetInstance("=="),
            OperatorBase.GetInstance("!="),
            OperatorBase.GetInstance("contains"),
            OperatorBase.GetInstance("starts with"),
            OperatorBase.GetInstance("ends with"),
            OperatorBase.GetInstance("native-matches")
        });

        /// <summary>
        /// Reset to null on every Output call and only used to build a null constant typed as
        /// MemberType, for null tests and null guards.
        /// </summary>
        object nullValue = null;

        /// <summary>
        /// Holds the member access built by the latest Output call over its parameter d; each call
        /// overwrites it.
        /// </summary>
        MemberExpression MembExpr = null;

        public StringPredicate()
        { }

        /// <summary>
        /// Stores the entity and property description used later by reflection (EntityType,
        /// PropertyName_), by SQL paths (SetPath_, SetName_, DisplayLabel) and by constant typing
        /// (MemberType).
        /// </summary>
        public StringPredicate(string setpath, string setname, Type etype, Type mtype, string property, string name, bool canbenull, bool wrapped)
        {
            SetPath_ = setpath;
            SetName_ = setname;
            EntityType = etype;
            MemberType = mtype;
            PropertyName_ = property;
            DisplayLabel = name;
            NullableVal = canbenull;
            Wrapped = wrapped;

            // NullOps entries go after the ten built-in operators, so MatchOps lists them last in
            // its hits.
            if (NullableVal)  //If nullable, add null value support.
                foreach (OperatorBase OP in NullOps)
                    _ops.Add(OP);
        }

        /// <summary>
        /// Rebuilds from the constructor arguments, so the clone gets a fresh operator list,
        /// including NullOps when nullable, rather than a replaced Operators list. Value, CompareOp
        /// and parse state are not copied; only dbType_, xType_ and EOF are carried over.
        /// </summary>
        public override UnitPredicateBase Clone()
        {
            StringPredicate aClone = new StringPredicate(SetPath_, SetName_, EntityType, MemberType, PropertyName_, DisplayLabel, NullableVal, Wrapped);
            aClone.dbType_ = this.dbType_;
            aClone.xType_ = this.xType_;
            aClone.EOF = this.EOF;
            return aClone;
        }

        /// <summary>
        /// The parameterless constructor leaves the entity and property fields unset and adds no
        /// NullOps, so the new node has only the ten default operators and the copied EOF.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            StringPredicate aClone = new StringPredicate();
            aClone.EOF = this.EOF;
            return aClone;
        }

        /// <summary>
        /// Replacing this list changes what both MatchOps and ParseExpr can recognise.
        /// </summary>
        public override List<OperatorBase> Operators
        {
            get
            {
                return _ops;
            }
            set
            {
                _ops = value;
            }
        }

        public override string SetPath_
        {
            get;
            set;
        }

        public override string SetName_
        {
            get;
            set;
        }

        public override string PropertyName_
        {
            get;
            set;
        }

        /// <summary>
        /// Used by ToSql as the column name in the SQL path. PropertyName_, by contrast, drives
        /// reflection, the regex and translated text.
        /// </summary>
        public string DisplayLabel
        {
            get;
            set;
        }

        public override bool NullableVal
        {
            get;
            set;
        }

        /// <summary>
        /// dbType_ and xType_ are only passed through to rspecs._lvq and rspecs._rvq around SQL
        /// values, and are copied by Clone.
        /// </summary>
        public string dbType_
        {
            get;
            set;
        }

        public string xType_
        {
            get;
            set;
        }

        /// <summary>
        /// May be null or empty. Output and ToSql test for null before building comparisons, and
        /// the undo handlers reset it to "".
        /// </summary>
        public string Value
        {
            get;
            set;
        }


        /// <summary>
        /// Throws InvalidCastException for a non-string argument; a null argument is stored as
        /// null.
        /// </summary>
        public override void SetValue(object val)
        {
            Value = (string)val;
        }

        /// <summary>
        /// Completion matching for the token being typed at pos. It returns true with candidate
        /// tokens in Hits, or with a hint in Hints while a value is still open. It returns false
        /// with null Hits when nothing fits.
        /// </summary>
        public override bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
        {
            Error = "";
            Hints = "";

            // While an empty token is being deleted, matching succeeds with no hits and MatchState
            // is left untouched.
            if (TextToken.EditMode == TextToken.EditModeType.DeletingEmpty)
            {
                Hits = null;
                return true;
            }

            string unsubmited;
            bool ended;
            bool ret;

            switch (State) 
            {
                case TextToken.Kind.Param:
                    // In Param state the parent matches the parameter name; a single unambiguous
                    // hit moves this predicate on to operator matching.
                    ret = Parent_.MatchOps(pos, TokenStr, out Hits, out Hints);
                    if (ret && Hits.Count == 1)
                        State = TextToken.Kind.Op;
                    MatchState = ExprMatchState.Delegated;
                    return ret;
                case TextToken.Kind.Op:
                    // If the input counts as ended, the unsubmitted text (or the whole token when
                    // nothing is unsubmitted) is checked against NoSepOpPrefix. If found there,
                    // ended is flipped back to false, so IsAMatch is asked about an open rather
                    // than finished token.
                    ended = LexicContext.IsInputEnded(TokenStr, out unsubmited);
                    if (ended)
                    {
                        if (unsubmited == "")
                            ended = !NoSepOpPrefix.Contains(TokenStr);
                        else
                            ended = !NoSepOpPrefix.Contains(unsubmited);
                    }
                    // A finished token is judged by its unsubmitted part only; an open token is
                    // judged as typed.
                    string tkstr = ended ? unsubmited : TokenStr;
                    var r = from s in _ops where s.IsAMatch(tkstr, ended) select s;
                    if (r.Count() == 0)
                    {
                        Hits = null;
                        MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    }
                    else
                    {
                        // Each matching operator becomes an Op token at pos whose ExprNode points
                        // back at this predicate.
                        Hits = new List<TextToken>();
                        foreach (OperatorBase s in r)
                        {
                            TextToken token = LexicContext.SeedToken.CreateNew();
                            token.Token_ = s.OP;
                            token.Alias = s.Alias;
                            token.Pos = pos;
                            token.TokenType = TextToken.Kind.Op;
                            token.ExprNode = this;
                            Hits.Add(token);
                        }

                        // More than one candidate, or a single one while deleting, stays
                        // Incomplete so nothing is committed automatically.
                        if (Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
                            MatchState = ExprMatchState.Incomplete;
                        else
                            MatchState = ExprMatchState.Matched;
                        return true;
                    }
                case TextToken.Kind.Value:
                    Hits = new List<TextToken>( );
                    int offs;
                    string quote;
                    // Value checks start at index 0 of TokenStr, so offs here is relative to the
                    // token, not to a larger input.
                    bool valok = IsQuoteValueEnded(0, TokenStr, out offs, out quote);
                    
                    if (valok)
                    {
                        // offs at or beyond the token length means the whole token is the value.
                        string val = offs < TokenStr.Length ? TokenStr.Substring(0, offs) : TokenStr;
                        TextToken token = LexicContext.SeedToken.CreateNew();
                        token.Token_ = val;
                        token.Pos = pos;
                        token.TokenType = TextToken.Kind.StringValue;
                        // The value token is attributed to Parent_, not to this predicate, and
                        // keeps the quote character in Separator.
                        token.ExprNode = Parent_;
                        token.Separator = quote;
                        Hits.Add(token);
                        MatchState = ExprMatchState.Matched;
                        return true;
                    }
                    else
                    {
                        // An unfinished value is still a success for completion: Hits stays empty
                        // and the user gets a hint.
                        Hints = StringResources.StrValHint;
                        MatchState = ExprMatchState.Incomplete;
                        return true;
                    }

                default:
                    MatchState = ExprMatchState.NotMatchStop;
                    Hits = null;
                    return false;
            }
        }

        /// <summary>
        /// Consumes text of InStr from pos according to State. On success it returns the tokens
        /// made, with offset set to the characters used (trailing spaces included). On failure it
        /// returns false with failPos set to pos.
        /// </summary>
        public override bool ParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos)
        {
            Error = "";
            offset = 0;
            failPos = -1;
            Tokens = null;
            
            switch (State)
            {
                case TextToken.Kind.Param:
                    // Param state is handled only by MatchOps delegating to the parent, so
                    // reaching here means the state machine was driven out of order.
                    throw new Exception("shouldn't call this branch.");
                case TextToken.Kind.Op:
                    // Longest match wins: for input ">=x" both ">" (key 1) and ">=" (key 2) start
                    // at pos, and Last() picks ">=", so offset advances by 2.
                    SortedDictionary<int, OperatorBase> ps = new SortedDictionary<int, OperatorBase>();
                    foreach (OperatorBase OP in _ops)
                    {
                        if (LexicContext.StartAt(OP.OP, pos, InStr))
                            ps.Add(OP.OP.Length, OP);
                    }

                    if (ps.Count > 0)
                    {
                        //max match.
                        KeyValuePair<int, OperatorBase> kp = ps.Last();
                        Tokens = new List<TextToken>();
                        TextToken token = LexicContext.SeedToken.CreateNew( );
                        token.Pos = pos;
                        token.Token_ = kp.Value.OP;
                        token.TokenType = TextToken.Kind.Op;
                        // Undo handler run when the operator token is removed. It clears
                        // CompareOp, drops the token from this node's entries, and resets the
                        // owner only when this predicate began life in Op state.
                        token.Attach(delegate(TextToken t)
                        {
                            CompareOp = null;

                            Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Op)
                                Resetter(t);
                        });

                        Tokens.Add(token);
                        // Only the operator length is counted here; SkipSpace then extends offset
                        // over following whitespace.
                        offset += kp.Key;

                        LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);

                        // CompareOp is what Output and ToSql switch on. Operators not ending in
                        // "null" hand state code 6 back to this predicate through SetToken. Null
                        // tests take no value, so control passes to the parent instead.
                        CompareOp = kp.Value;
                        
                        //'null' compare doesn't have value part.
                        if (!CompareOp.OP.EndsWith("null"))
                            SetToken(token, this, 6, NextToken);
                        else
                        {
                            // For member-access filters the enclosing expression, OutterExpr,
                            // takes over. ExitState -1 means no exit state was set and falls back
                            // to 1.
                            if (Parent_ is FilterExpr && (Parent_ as FilterExpr).MemberAccess)
                                (Parent_ as FilterExpr).OutterExpr.SetToken(token, this, ExitState == -1 ? 1 : ExitState, NextToken);
                            else
                                Parent_.SetToken(token, this, ExitState == -1 ? 1 : ExitState, NextToken);

                        }

                        MatchState = ExprMatchState.SuccessMatch;
                        return true;
                    }
                    else    //match none
                    {
                        // With no full match, the next word decides the state. "star" is a prefix
                        // of "starts with" and gives Incomplete, "xyz" gives NotMatchStop. An
                        // empty word is a prefix of every operator, since StartsWith("") is true,
                        // so it also gives Incomplete.
                        string nexttk = LexicContext.GetNextToken(pos, InStr, ref offset);
                        var ms = from s in _ops where s.OP.StartsWith(nexttk) select s;
                        if(ms.Count() == 0 )
                            MatchState = ExprMatchState.NotMatchStop;
                        else
                            MatchState = ExprMatchState.Incomplete;
                        failPos = pos;
                        return false;
                    }
                case TextToken.Kind.Value:
                    Tokens = new List<TextToken>();
                    int offs; string quote;
                    // Here IsQuoteValueEnded scans from pos in the full input, so offs is an
                    // absolute index into InStr.
                    bool valok = IsQuoteValueEnded(pos, InStr, out offs, out quote);

                    if (valok) 
                    {
                        // With pos 8 and offs 13 the value segment is the five characters at
                        // indexes 8 to 12; with offs past the end, the rest of InStr is taken.
                        string seg = offs < InStr.Length ? InStr.Substring(pos, offs-pos) : InStr.Substring(pos);
                        TextToken token = LexicContext.SeedToken.CreateNew( );
                        token.Token_ = seg;
                        token.Pos = pos;
                        token.TokenType = TextToken.Kind.Value;
                        // Undo handler for the value token. It clears Value and returns State to
                        // Op so the operator can be re-read, and removes the token from the
                        // parent's entries, where value tokens are registered.
                        token.Attach(delegate(TextToken t) 
                        {
                            Value = "";
                            State = TextToken.Kind.Op;

                            Parent_.Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Value)
                                Resetter(t);
                        });

                        Tokens.Add(token);

                        // Value keeps the text without its quotes only when the inherited quoted
                        // flag is set; otherwise the raw segment is stored.
                        Value = quoted ? Unquote(seg) : seg;
                        offset += seg.Length;

                        // This SkipSpace overload also receives BlockMode, unlike the one after
                        // the operator.
                        LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);

                        // A completed value ends the predicate, so control goes to the parent, or
                        // to OutterExpr for member-access filters, with the same ExitState
                        // fallback of 1.
                        if (Parent_ is FilterExpr && (Parent_ as FilterExpr).MemberAccess)
                            (Parent_ as FilterExpr).OutterExpr.SetToken(token, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        else
                            Parent_.SetToken(token, this, ExitState == -1 ? 1 : ExitState, NextToken);

                        // ExprEnterCallback fires only while State still equals InitState, i.e.
                        // the first time the value forms. ExprSetCallback fires on every
                        // successful value.
                        MatchState = ExprMatchState.SuccessMatch;

                        //Do callback the first time token is formed.
                        if (InitState == State && ExprEnterCallback != null)
                            ExprEnterCallback(Value, false, Tokens);

                        if(ExprSetCallback != null)
                            ExprSetCallback(Value, false, Tokens);


                        return true;
                    }
                    // An unterminated value is still accepted at end of stream or during block
                    // parsing. The rest of the input, trimmed at the end, becomes the value as is,
                    // with no unquoting.
                    if (EndOfStream || TextToken.EditMode == TextToken.EditModeType.BlockParsing)
                    {
                        // Substring(0) equals the whole string, so both arms take everything from
                        // pos, only trailing whitespace removed.
                        string seg = pos > 0 ? InStr.Substring(pos).TrimEnd() : InStr.TrimEnd();
                        TextToken token = LexicContext.SeedToken.CreateNew();
                        token.Token_ = seg;
                        token.Pos = pos;
                        token.TokenType = TextToken.Kind.Value;
                        token.Attach(delegate(TextToken t)
                        {
                            Value = "";
                            State = TextToken.Kind.Op;

                            Parent_.Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Value)
                                Resetter(t);
                        });

                        Tokens.Add(token);

                        Value = token.Token_;
                        offset += seg.Length;

                        if (Parent_ is FilterExpr && (Parent_ as FilterExpr).MemberAccess)
                            (Parent_ as FilterExpr).OutterExpr.SetToken(token, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        else
                            Parent_.SetToken(token, this, ExitState == -1 ? 1 : ExitState, NextToken);

                        MatchState = ExprMatchState.SuccessMatch;

                        //Do callback the first time token is formed.
                        if (InitState == State && ExprEnterCallback != null)
                            ExprEnterCallback(Value, false, Tokens);

                        if (ExprSetCallback != null)
                            ExprSetCallback(Value, false, Tokens);

                        return true;
                    }
                    else
                    {
                        // Any other unterminated value clears Value and stops matching at pos with
                        // an error message.
                        Value = "";

                        Error = "The input date-time data does not complete to a recognizable pattern.";
                        failPos = pos;
                        MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    }

                default:
                    MatchState = ExprMatchState.NotMatchStop;
                    return false;
            }      
        }

        /// <summary>
        /// Convenience overload that uses no second expression p and produces the translated text.
        /// </summary>
        public override Expression Output(Expression d, out string strexpr)
        {
            return Output(d, (Expression)null, true, out strexpr);
        }

        /// <summary>
        /// Convenience overload that uses no second expression p and lets the caller decide about
        /// the translated text.
        /// </summary>
        public override Expression Output(Expression d, bool translatestr, out string strexpr)
        {
            return Output(d, (Expression)null, translatestr, out strexpr);
        }

        /// <summary>
        /// Convenience overload that passes p through and produces the translated text.
        /// </summary>
        public override Expression Output(Expression d, Expression p, out string strexpr)
        {
            return Output(d, p, true, out strexpr);
        }

        /// <summary>
        /// Builds a LINQ boolean expression comparing d.PropertyName_ with either a constant or a
        /// property of p. strexpr receives CompareOp.Format filled with the translated property
        /// name and, for value operators, the quoted Value.
        /// </summary>
        public override Expression Output(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            // If EntityType has no such property, GetProperty returns null and MakeMemberAccess
            // throws.
            var mt = (EntityType.GetProperty(PropertyName_));
            MembExpr = Expression.MakeMemberAccess(d, mt);

            Expression ret = null;
            Expression rightexpr = null;
            string quotation = "";
            string quotation2 = "";
            bool isnull = false;

            // The pattern is not anchored and PropertyName_ is inserted unescaped. With
            // PropertyName_ "Name", the Value "u.Name.Value" matches with group v, while "Bob"
            // does not match.
            if (!CompareOp.OP.EndsWith("null"))
            {
                //Support both variant input string and bool constant.
                Match m = Value == null ? null : Regex.Match(Value, @"(?<n>\w+(?:\.\w+)*)\." + PropertyName_ + @"(?<v>\.Value)?");
                // isnull is true when Value names a property of another entity and p is supplied
                // to read it from; otherwise Value is used as a literal.
                isnull = m != null && m.Success && p != null;

                if (!isnull)
                {
                    quotation = "\"";
                    quotation2 = "\"";
                    // Expression.Constant checks that Value is assignable to MemberType; a null
                    // Value yields a null constant.
                    rightexpr = Expression.Constant(Value, MemberType);
                }
                else
                {
                    rightexpr = Expression.PropertyOrField(p, PropertyName_);
                    // Groups["v"] is never null for a named group in the pattern, so the capture
                    // count alone decides whether ".Value" is appended to p's property.
                    if (m.Groups["v"] != null && m.Groups["v"].Captures.Count > 0)
                    {
                        rightexpr = Expression.PropertyOrField(rightexpr, "Value");
                    }
                }
            }

            nullValue = null;
            // zero is the pivot for the string.Compare results below, and nullexpr is the null
            // guard and the target of the null tests.
            Expression zero = Expression.Constant(0, typeof(int));
            Expression nullexpr = Expression.Constant(nullValue, MemberType);

            // Any operator outside these cases, for example an unlisted NullOps entry, yields a
            // null expression and an empty strexpr.
            switch (CompareOp.OP)
            {
                case "==":
                    ret = Expression.Equal(MembExpr, rightexpr);
                    strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), 
                        quotation + Value + quotation2) : "";
                    break;
                // Null tests take no value, so the format gets only the translated property name.
                case "is null":
                    ret = Expression.Equal(MembExpr, nullexpr);
                    strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_)) : "";
                    break;
                case "!=":
                    ret = Expression.NotEqual(MembExpr, rightexpr);
                    strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), 
                        quotation + Value + quotation2) : "";
                    break;
                case "is not null":
                    ret = Expression.NotEqual(MembExpr, nullexpr);
                    strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_)) : "";
                    break;
                // string.Compare(member, right) is negative, zero or positive. Compare("b", "a") >
                // 0, so "> a" keeps "b".
                case ">":
                    {
                        Expression[] mparams = new Expression[] { MembExpr, rightexpr };
                        MethodCallExpression e = Expression.Call(typeof(string), "Compare", null, mparams);
                        ret = Expression.GreaterThan(e, zero);    //Note: Not support for null string.
                        strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    }
                    break;
                case ">=":
                    {
                        Expression[] mparams = new Expression[] { MembExpr, rightexpr };
                        MethodCallExpression e = Expression.Call(typeof(string), "Compare", null, mparams);
                        ret = Expression.GreaterThanOrEqual(e, zero);    //Note: Not support for null string.
                        strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    }
                    break;
                case "<":
                    {
                        Expression[] mparams = new Expression[] { MembExpr, rightexpr };
                        MethodCallExpression e = Expression.Call(typeof(string), "Compare", null, mparams);
                        ret = Expression.LessThan(e, zero);              //Note: Not support for null string.
                        strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    }
                    break;
                case "<=":
                    {
                        Expression[] mparams = new Expression[] { MembExpr, rightexpr };
                        MethodCallExpression e = Expression.Call(typeof(string), "Compare", null, mparams);
                        ret = Expression.LessThanOrEqual(e, zero);                //Note: Not support for null string.
                        strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    }
                    break;
                case "contains":
                    {
                        // AndAlso short-circuits, so Contains is never invoked on a null member
                        // value.
                        Expression b1expr = Expression.NotEqual(MembExpr, nullexpr);
                        Expression[] mparams = new Expression[] { rightexpr };
                        MethodCallExpression e = Expression.Call(MembExpr, "Contains", null, mparams);
                        ret = Expression.AndAlso(b1expr, e);
                        strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    }
                    break;
                // Uses the same null guard as contains, with StartsWith as the test.
                case "starts with":
                    {
                        Expression b1expr = Expression.NotEqual(MembExpr, nullexpr);
                        Expression[] mparams = new Expression[] { rightexpr };
                        MethodCallExpression e = Expression.Call(MembExpr, "StartsWith", null, mparams);
                        ret = Expression.AndAlso(b1expr, e);
                        strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    }
                    break;
                // Uses the same null guard as contains, with EndsWith as the test.
                case "ends with":
                    {
                        Expression b1expr = Expression.NotEqual(MembExpr, nullexpr);
                        Expression[] mparams = new Expression[] { rightexpr };
                        MethodCallExpression e = Expression.Call(MembExpr, "EndsWith", null, mparams);
                        ret = Expression.AndAlso(b1expr, e);
                        strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    }
                    break;
                // In the LINQ form this builds the same guarded Contains test as "contains"; only
                // ToSql routes it to rspecs.fulltextMatcher.
                case "native-matches":
                    {
                        Expression b1expr = Expression.NotEqual(MembExpr, nullexpr);
                        Expression[] mparams = new Expression[] { rightexpr };
                        MethodCallExpression e = Expression.Call(MembExpr, "Contains", null, mparams);
                        ret = Expression.AndAlso(b1expr, e);
                        strexpr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    }
                    break;
                default:
                    strexpr = "";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Appends one SQL condition for this predicate to sqlexpr.FilterExpr; expr receives the
        /// same translated description as Output. joins is not read here.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            // Uses the already appended path when present; otherwise it builds schema-mapped
            // SetPath_ followed by SetName_ between rspecs' quote marks and a dot. The column is
            // DisplayLabel, also quoted.
            string path = sqlexpr.PathAppended ? sqlexpr.CurrentPath : rspecs.mapSchema(SetPath_) + rspecs._elq + SetName_ + rspecs._erq + ".";
            path = path + rspecs._elq + DisplayLabel + rspecs._erq;

            string val = null;
            string quotation = "";
            string quotation2 = "";
            bool valintro = false;

            if (!CompareOp.OP.EndsWith("null"))
            {
                //Support both variant input string and singleton entity references.
                Match m = Value == null ? null : Regex.Match(Value, @"(?<n>\w+(?:\.\w+)*)\." + PropertyName_ + @"(?<v>\.Value)?");
                valintro = m != null && m.Success && entity != null;

                if (!valintro)
                {
                    quotation = "\"";
                    quotation2 = "\"";
                    val = Value;

                    // The value is escaped before it is spliced between rspecs._lvq and
                    // rspecs._rvq.
                    if (val != null)
                        rspecs.escapestring(ref val);
                }
                else
                {
                    var mt = EntityType.GetProperty(PropertyName_);
                    // A non-string or missing property value gives null through the as cast, which
                    // leads to the null branches below.
                    val = mt.GetValue(entity, null) as string;

                    if (val != null)
                        rspecs.escapestring(ref val);
                }
            }

            switch (CompareOp.OP)
            {
                // A null value turns equality into an Is Null test.
                case "==":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(path + "=" + rspecs._lvq(xType_, dbType_) + val + rspecs._rvq(xType_, dbType_));
                    else
                        sqlexpr.FilterExpr.Append(path + " Is Null");

                    // The description always shows the raw Value, quoted only when it was taken
                    // literally.
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), 
                        quotation + Value + quotation2) : "";
                    break;
                case "is null":
                    sqlexpr.FilterExpr.Append(path + " Is Null");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_)) : "";
                    break;
                // A null value turns inequality into an Is Not Null test.
                case "!=":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(path + "!=" + rspecs._lvq(xType_, dbType_) + val  + rspecs._rvq(xType_, dbType_));
                    else
                        sqlexpr.FilterExpr.Append(path + " Is Not Null");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), 
                        quotation + Value + quotation2) : "";
                    break;
                case "is not null":
                    sqlexpr.FilterExpr.Append(path + " Is Not Null");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_)) : "";
                    break;
                // With a null value each relational operator emits a fixed condition instead: ">"
                // gives IS Not Null, ">=" gives 1=1, "<" gives 1<>1 and "<=" gives an Is Null
                // test.
                case ">":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(path + ">" +  rspecs._lvq(xType_, dbType_) + val + rspecs._rvq(xType_, dbType_));
                    else   //Not support for null string.
                        sqlexpr.FilterExpr.Append(path + " IS Not Null");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    break;
                case ">=":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(path + ">=" +  rspecs._lvq(xType_, dbType_) + val + rspecs._rvq(xType_, dbType_));
                    else   //Not support for null string.
                        sqlexpr.FilterExpr.Append("1=1");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    break;
                case "<":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(path + "<" + rspecs._lvq(xType_, dbType_) + val + rspecs._rvq(xType_, dbType_));
                    else  //Not support for null string.
                        sqlexpr.FilterExpr.Append("1<>1");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    break;
                case "<=":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(path + "<=" + rspecs._lvq(xType_, dbType_) + val + rspecs._rvq(xType_, dbType_));
                    else   //Not support for null string.
                        sqlexpr.FilterExpr.Append(path + "Is Null");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    break;
                // The three pattern operators wrap the value in Like wildcards: for value ab,
                // contains gives %ab%, starts with gives ab% and ends with gives %ab. A null value
                // gives the always-false 1<>1.
                case "contains":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(path + " Like " +  rspecs._lvq(xType_, dbType_) + "%" + val + "%" + rspecs._rvq(xType_, dbType_));
                    else
                        sqlexpr.FilterExpr.Append("1<>1");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    break;
                case "starts with":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(path + " Like " + rspecs._lvq(xType_, dbType_) + val + "%" + rspecs._rvq(xType_, dbType_));
                    else
                        sqlexpr.FilterExpr.Append("1<>1");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    break;
                case "ends with":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(path + " Like " + rspecs._lvq(xType_, dbType_) + "%" + val + rspecs._rvq(xType_, dbType_));
                    else
                        sqlexpr.FilterExpr.Append("1<>1");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    break;
                // rspecs.fulltextMatcher receives the column path, the value already inside
                // rspecs' value quotes, and false.
                case "native-matches":
                    if(val != null)
                        sqlexpr.FilterExpr.Append(rspecs.fulltextMatcher(path, rspecs._lvq(xType_, dbType_) + val + rspecs._rvq(xType_, dbType_), false));
                    else
                        sqlexpr.FilterExpr.Append("1<>1");
                    expr = translatestr ? string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_),
                        quotation + Value + quotation2) : "";
                    break;
                // Unknown operators append nothing and return an empty description.
                default:
                    expr = "";
                    break;
            }
        }
    }
}
