/*
 * Implements a filter-language predicate on one DateTime property. While the user types, it
 * matches comparison operators and passes the value part to a DateParser. It then turns the
 * finished predicate into a LINQ expression tree or a SQL WHERE fragment. The inherited State
 * selects the phase: Param defers to the parent, Op matches entries of _ops, and Value delegates
 * to dtParser. ParseExpr stores the chosen operator in CompareOp, which Output and ToSql both
 * read, so a successful Op parse has to come before either of them.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public class DateTimePredicate : QuotablePredicate
    {
        /// <summary>
        /// Passed to the DateParser by the full constructor and carried over by Clone; predicates
        /// made by CreateNew keep Unspecified.
        /// </summary>
        DateTimeKind PersistTo = DateTimeKind.Unspecified;
        DateParser dtParser;
        /// <summary>
        /// Per-instance list of the six binary comparisons; the full constructor appends NullOps to
        /// it for nullable members, and the Operators setter replaces the whole list.
        /// </summary>
        private List<OperatorBase> _ops = new List<OperatorBase>(new OperatorBase[] { 
            OperatorBase.GetInstance(">"),
            OperatorBase.GetInstance(">="),
            OperatorBase.GetInstance("<"),
            OperatorBase.GetInstance("<="),
            OperatorBase.GetInstance("=="),
            OperatorBase.GetInstance("!="),
        });
        /// <summary>
        /// Boxed as the constant compared against when an operator ending in "null" is output; for
        /// nullable members it stays a null reference.
        /// </summary>
        object nullValue = null;
        /// <summary>
        /// Overwritten on every Output call with the access to PropertyName_ on the current
        /// parameter.
        /// </summary>
        MemberExpression MembExpr = null;

        /// <summary>
        /// Leaves the path, property and type members unset and gives dtParser default settings;
        /// CreateNew uses this constructor.
        /// </summary>
        public DateTimePredicate()
            : base()
        {
            dtParser = new DateParser();
        }

        public DateTimePredicate(string setpath, string setname, Type etype, Type mtype, string property, string name,
                                    bool canbenull, bool wrapped, DateTimeKind persistTo)
        {
            SetPath_ = setpath;
            SetName_ = setname;
            EntityType = etype;
            MemberType = mtype;
            PropertyName_ = property;
            DisplayLabel = name;
            NullableVal = canbenull;
            Wrapped = wrapped;
            PersistTo = persistTo;
            dtParser = new DateParser(persistTo);
            // Only nullable members get the null operators, so "is null" and "is not null" can be
            // matched and parsed only when canbenull is true.
            if (NullableVal)
            {
                foreach (OperatorBase op in NullOps)
                    _ops.Add(op);
                nullValue = (DateTime?)null;
            }
        }

        /// <summary>
        /// Rebuilds through the full constructor, so dtParser and the operator list start fresh;
        /// beyond the constructor arguments only EOF is copied, not State, CompareOp or the stored
        /// values.
        /// </summary>
        public override UnitPredicateBase Clone()
        {
            return new DateTimePredicate(this.SetPath_, this.SetName_, this.EntityType,
                                            this.MemberType, this.PropertyName_, this.DisplayLabel,
                                            this.NullableVal, this.Wrapped, this.PersistTo)
            {
                EOF = this.EOF
            };
        }

        public override IExpressionNode CreateNew()
        {
            return new DateTimePredicate() { EOF = this.EOF };
        }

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
        public override String SetPath_ { get; set; }
        public override String SetName_ { get; set; }

        public override String PropertyName_ { get; set; }
        public String DisplayLabel { get; set; }
        public override Boolean NullableVal { get; set; }

        public String StringValue { get; set; }
        public DateTime DateTimeValue { get; set; }

        /// <summary>
        /// Unboxes directly, so anything but a boxed DateTime throws instead of converting.
        /// </summary>
        public override void SetValue(Object val)
        {
            this.DateTimeValue = (DateTime)val;
        }

        public override bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
        {
            this.Error = "";
            Hints = "";

            // While an empty token is being deleted, matching succeeds with no hits and the state
            // is left unchanged.
            if (TextToken.EditMode == TextToken.EditModeType.DeletingEmpty)
            {
                Hits = null;
                return true;
            }

            switch (this.State)
            {
                case TextToken.Kind.Param:
                    // In the Param phase the parent does the matching; a single unambiguous hit
                    // moves this predicate on to the Op phase.
                    bool ret = Parent_.MatchOps(pos, TokenStr, out Hits, out Hints);
                    if (ret && Hits.Count == 1)
                        this.State = TextToken.Kind.Op;
                    MatchState = ExprMatchState.Delegated;
                    return ret;

                case TextToken.Kind.Op:
                    String nextTKStr;
                    // IsInputEnded reports whether the token was closed by a separator and returns
                    // the closed term in nextTKStr; a term listed in NoSepOpPrefix is treated as
                    // still open, because longer operators can begin with it.
                    Boolean ended = LexicContext.IsInputEnded(TokenStr, out nextTKStr);

                    if (ended)
                    {
                        if (nextTKStr == "")
                            ended = !NoSepOpPrefix.Contains(TokenStr);
                        else //operator is embraced by separators
                            ended = !NoSepOpPrefix.Contains(nextTKStr);
                    }
                    // A closed term is matched as finished text, an open one as a prefix; each
                    // surviving operator becomes one hint token positioned at pos.
                    var tkstr = ended ? nextTKStr : TokenStr;
                    var ops = _ops.Where(s => s.IsAMatch(tkstr, ended));

                    if (ops.Count() == 0)
                    {
                        Hits = null;
                        MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    }

                    Hits = new List<TextToken>();

                    foreach (var op in ops)
                    {
                        TextToken tk = LexicContext.SeedToken.CreateNew();
                        tk.Token_ = op.OP;
                        tk.Alias = op.Alias;
                        tk.Pos = pos;
                        tk.TokenType = TextToken.Kind.Op;
                        tk.ExprNode = this;
                        Hits.Add(tk);
                    }

                    // Several candidates, or a single one while deleting, keep the match
                    // Incomplete so the user can still choose; a lone candidate otherwise counts
                    // as Matched.
                    if (Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
                        MatchState = ExprMatchState.Incomplete;
                    else
                        MatchState = ExprMatchState.Matched;

                    return true;

                case TextToken.Kind.Value:
                    // The parser is shared between calls, so its state is cleared before each
                    // value match.
                    dtParser.ResetState();
                    return dtParser.MatchOps(pos, TokenStr, out Hits, out Hints);
            }

            // Any other state ends matching with no hits.
            MatchState = ExprMatchState.NotMatchStop;
            Hits = null;
            return false;
        }

        public override bool ParseExpr(int pos, string InStr, TextToken NextToken,
               out int offset, out List<TextToken> Tokens, out int failPos)
        {
            this.Error = "";
            offset = 0;
            failPos = -1;
            Tokens = null;

            switch (this.State)
            {
                case TextToken.Kind.Param:
                    // Param tokens are parsed by the parent expression, so this phase is not
                    // expected here.
                    throw new Exception("shouldn't call this branch.");

                case TextToken.Kind.Op:
                    // Keyed by operator length; SortedDictionary sorts keys ascending, so Last()
                    // gives the longest operator found at pos. For input ">=5", both ">" (1) and
                    // ">=" (2) start there, and ">=" wins with an offset of 2.
                    SortedDictionary<int, OperatorBase> longestKW = new SortedDictionary<int, OperatorBase>();

                    foreach (OperatorBase op in _ops)
                        if (LexicContext.StartAt(op.OP, pos, InStr))
                        {
                            longestKW.Add(op.OP.Length, op);
                        }

                    if (longestKW.Count > 0)
                    {
                        OperatorBase op = longestKW.Last().Value;
                        Tokens = new List<TextToken>();

                        TextToken tk = LexicContext.SeedToken.CreateNew();
                        tk.Pos = pos;
                        tk.Token_ = op.OP;
                        tk.TokenType = TextToken.Kind.Op;

                        // The callback attached to the operator token undoes this parse: it clears
                        // CompareOp, drops the token from Entries and the members, and calls
                        // Resetter only when this predicate started in the Op phase.
                        tk.Attach(t =>
                        {
                            CompareOp = null;
                            Entries.Remove(t);
                            this.RemoveMember(t);
                            if (Resetter != null && this.InitState == TextToken.Kind.Op)
                                Resetter(t);
                        });

                        Tokens.Add(tk);
                        // The offset first covers the operator text, then SkipSpace extends it
                        // over any whitespace that follows.
                        offset += longestKW.Last().Key;
                        LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);
                        CompareOp = op;
                        // Operators that take a value move on to the Value state. Operators ending
                        // in "null" take no value, so the parent, or the outer expression under
                        // member access, gets the next state: ExitState, or Followbys when that is
                        // -1.
                        if (!CompareOp.OP.EndsWith("null"))
                            SetToken(tk, this, (int)TextToken.Kind.Value, NextToken);
                        else
                        {
                            if (Parent_ is FilterExpr && (Parent_ as FilterExpr).MemberAccess)
                                (Parent_ as FilterExpr).OutterExpr.SetToken(tk, this, ExitState == -1 ? (int)FilterExpr.StateType.Followbys : ExitState, NextToken);
                            else
                                Parent_.SetToken(tk, this, ExitState == -1 ? (int)FilterExpr.StateType.Followbys : ExitState, NextToken);
                        }
                        this.MatchState = ExprMatchState.SuccessMatch;
                        return true;
                    }

                    // With no full operator at pos, the next raw token is checked as a prefix of
                    // any operator: Incomplete if it is one, NotMatchStop if not. failPos = pos
                    // and false are returned in both cases.
                    var nexttk = LexicContext.GetNextToken(pos, InStr, ref offset);
                    var ops = _ops.Where(s => s.OP.StartsWith(nexttk));

                    if (ops.Count() == 0)
                        MatchState = ExprMatchState.NotMatchStop;
                    else
                        MatchState = ExprMatchState.Incomplete;

                    failPos = pos;
                    return false;

                case TextToken.Kind.Value:

                    // The shared parser is set up again on every call with this predicate's
                    // property, block mode, exit node, exit state, resetter and callbacks before
                    // parsing is handed to it.
                    dtParser.ResetState();
                    dtParser.DataProperty = this.PropertyName_;
                    dtParser.Parent_ = this;
                    dtParser.BlockMode = this.BlockMode;
                    if (Parent_ is FilterExpr && (Parent_ as FilterExpr).MemberAccess)
                        dtParser.ExitNode = (Parent_ as FilterExpr).OutterExpr;
                    else
                        dtParser.ExitNode = Parent_;

                    // An ExitState of -1 means none was set, so the value parser returns to the
                    // Followbys filter state.
                    dtParser.ExitState = ExitState == -1 ? (int)FilterExpr.StateType.Followbys : ExitState;
                    dtParser.Resetter = this.Resetter;

                    // Marks the first value token with the Value parser state, and forwards to
                    // this predicate's own enter callback only when the predicate itself started
                    // in the Value phase.
                    dtParser.ExprEnterCallback = (v, e, tks) =>
                    {
                        tks[0].ParserState = (int)TextToken.Kind.Value;

                        if (this.InitState == TextToken.Kind.Value && ExprEnterCallback != null)
                            ExprEnterCallback(v, e, tks);
                    };

                    // The set callback is forwarded unconditionally whenever one is assigned.
                    dtParser.ExprSetCallback = (v, e, tks) =>
                    {
                        if (ExprSetCallback != null)
                            ExprSetCallback(v, e, tks);
                    };

                    return dtParser.ParseExpr(pos, InStr, NextToken, out offset, out Tokens, out failPos);
            }

            MatchState = ExprMatchState.NotMatchStop;
            return false;
        }

        /// <summary>
        /// The shorter overloads fill in no second expression (p = null) and translatestr = true.
        /// </summary>
        public override Expression Output(Expression d, out String strexpr)
        {
            return Output(d, null, true, out strexpr);
        }
        public override Expression Output(Expression d, Boolean translatestr, out String strexpr)
        {
            return Output(d, null, translatestr, out strexpr);
        }
        public override Expression Output(Expression d, Expression p, out String strexpr)
        {
            return Output(d, p, true, out strexpr);
        }
        /// <summary>
        /// Builds a member access on d by reflection over EntityType, compares it with the parsed
        /// value or a null constant according to CompareOp.OP, and returns the readable text
        /// through strexpr.
        /// </summary>
        public override Expression Output(Expression d, Expression p, Boolean translatestr, out String strexpr)
        {
            PropertyInfo pi = EntityType.GetProperty(PropertyName_);
            MembExpr = Expression.MakeMemberAccess(d, pi);
            String valexpr = "";
            Expression valexprtree = null;
            // Only value-taking operators ask dtParser for the right-hand side; the null operators
            // use nullValue typed as MemberType.
            if (!CompareOp.OP.EndsWith("null"))
            {
                dtParser.MemberType = this.MemberType;
                valexprtree = dtParser.Output(d, p, out valexpr);
            }
            else
                valexprtree = Expression.Constant(nullValue, MemberType);

            Expression retexpr = null;
            switch (CompareOp.OP)
            {
                case ">":
                    retexpr = Expression.GreaterThan(MembExpr, valexprtree);
                    break;

                case ">=":
                    retexpr = Expression.GreaterThanOrEqual(MembExpr, valexprtree);
                    break;

                case "<":
                    retexpr = Expression.LessThan(MembExpr, valexprtree);
                    break;

                case "<=":
                    retexpr = Expression.LessThanOrEqual(MembExpr, valexprtree);
                    break;

                case "==":
                    retexpr = Expression.Equal(MembExpr, valexprtree);
                    break;

                case "is null":
                    // For Nullable<> members, "is null" becomes !HasValue instead of an equality
                    // test; other types compare with the null constant.
                    if (MemberType.IsGenericType && MemberType.GetGenericTypeDefinition() == typeof(Nullable<>))
                        retexpr = Expression.Not(Expression.PropertyOrField(MembExpr, "HasValue"));
                    else
                        retexpr = Expression.Equal(MembExpr, valexprtree);
                    break;

                case "!=":
                    retexpr = Expression.NotEqual(MembExpr, valexprtree);
                    break;

                case "is not null":
                    if (MemberType.IsGenericType && MemberType.GetGenericTypeDefinition() == typeof(Nullable<>))
                        retexpr = Expression.PropertyOrField(MembExpr, "HasValue");
                    else
                        retexpr = Expression.NotEqual(MembExpr, valexprtree);
                    break;
            }
            // The display text fills CompareOp.Format with the translated property name and, for
            // value-taking operators, the value text; with translatestr false it is empty.
            if (!CompareOp.OP.EndsWith("null"))
                strexpr = translatestr ? String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), valexpr) : "";
            else
                strexpr = translatestr ? String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_)) : "";

            // An operator text with no case in the switch leaves retexpr null.
            return retexpr;
        }
        /// <summary>
        /// Appends the SQL condition to sqlexpr.FilterExpr and returns the readable text in expr.
        /// The column is sqlexpr.CurrentPath once a path is appended; otherwise it is the mapped
        /// schema, the quoted set name and a dot. The quoted DisplayLabel, not PropertyName_, is
        /// appended to either. With quotes "[" and "]", set Users and label Created, this gives the
        /// mapped schema followed by [Users].[Created].
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, Object entity, Boolean translatestr, out String expr)
        {
            String memexpr;

            if (sqlexpr.PathAppended)
                memexpr = sqlexpr.CurrentPath;
            else
                memexpr = rspecs.mapSchema(SetPath_) + rspecs._elq + SetName_ + rspecs._erq + ".";

            memexpr += rspecs._elq + DisplayLabel + rspecs._erq;

            var valexpr = "";
            // The value is rendered into a separate SqlQueryExpr so that its text and ValueIsNull
            // can be checked before anything is appended to the caller's filter.
            var valsqlexpr = new SqlQueryExpr();
            if (!CompareOp.OP.EndsWith("null"))
            {
                dtParser.MemberType = this.MemberType;
                dtParser.ToSql(cntx, rspecs, valsqlexpr, joins, out valexpr);
            }

            switch (CompareOp.OP)
            {
                // A null value cannot be compared with "=" in SQL, so equality with null is
                // written as Is Null.
                case "==":

                    if (!valsqlexpr.ValueIsNull)
                        sqlexpr.FilterExpr.Append(memexpr + "=" + valsqlexpr.FilterExpr);
                    else
                        sqlexpr.FilterExpr.Append(memexpr + " Is Null");

                    expr = !translatestr ? "" : String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), valexpr);

                    break;

                case "is null":
                    sqlexpr.FilterExpr.Append(memexpr + " Is Null");
                    expr = !translatestr ? "" : String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_));
                    break;

                case "!=":

                    // As with equality, inequality with a null value is written as Is Not Null.
                    if (!valsqlexpr.ValueIsNull)
                        sqlexpr.FilterExpr.Append(memexpr + "!=" + valsqlexpr.FilterExpr);
                    else
                        sqlexpr.FilterExpr.Append(memexpr + " Is Not Null");

                    expr = !translatestr ? "" : String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), valexpr);

                    break;

                case "is not null":
                    sqlexpr.FilterExpr.Append(memexpr + " Is Not Null");
                    expr = !translatestr ? "" : String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_));
                    break;

                // With a null value, ">" selects rows whose column has a value.
                case ">":

                    if (!valsqlexpr.ValueIsNull)
                        sqlexpr.FilterExpr.Append(memexpr + ">" + valsqlexpr.FilterExpr);
                    else
                        sqlexpr.FilterExpr.Append(memexpr + " IS Not Null");

                    expr = !translatestr ? "" : String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), valexpr);

                    break;
                case ">=":

                    // With a null value, ">=" becomes an always-true condition.
                    if (!valsqlexpr.ValueIsNull)
                        sqlexpr.FilterExpr.Append(memexpr + ">=" + valsqlexpr.FilterExpr);
                    else
                        sqlexpr.FilterExpr.Append("1=1"); //Everything

                    expr = !translatestr ? "" : String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), valexpr);

                    break;
                case "<":

                    // With a null value, "<" becomes an always-false condition.
                    if (!valsqlexpr.ValueIsNull)
                        sqlexpr.FilterExpr.Append(memexpr + "<" + valsqlexpr.FilterExpr);
                    else
                        sqlexpr.FilterExpr.Append("1<>1"); //Nothing

                    expr = !translatestr ? "" : String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), valexpr);

                    break;
                case "<=":

                    // With a null value, "<=" selects only rows whose column is null.
                    if (!valsqlexpr.ValueIsNull)
                        sqlexpr.FilterExpr.Append(memexpr + "<=" + valsqlexpr.FilterExpr);
                    else
                        sqlexpr.FilterExpr.Append(memexpr + " Is Null");

                    expr = !translatestr ? "" : String.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_), valexpr);

                    break;

                // Operators without a case append nothing to the filter and return an empty
                // display text.
                default:
                    expr = "";
                    break;
            }
        }
    }
}
