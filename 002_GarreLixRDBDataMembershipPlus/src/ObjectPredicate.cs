/*
 * Implements a filter predicate on an object-valued property whose only comparisons are null
 * tests. A query editor drives it through the states in State. MatchOps offers completions for
 * partly typed input. ParseExpr consumes the operator and then the value, and hands control to the
 * parent expression. Once CompareOp has been chosen, Output turns the test into a LINQ comparison
 * against a typed null, and ToSql appends an "Is Null" or "Is Not Null" test on the quoted
 * foreign-key column. Both of these read CompareOp, so parsing has to set it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;

namespace GarreLix.RDB.Data.MembershipPlus {
    public class ObjectPredicate: UnitPredicateBase
    {
        /// <summary>
        /// Starts empty; only the full constructor fills it, and only with NullOps when the
        /// property is nullable, so a non-nullable instance matches no operator at all.
        /// </summary>
        List<OperatorBase> _ops = new List<OperatorBase>(new OperatorBase[]{});
        /// <summary>
        /// A default Nullable&lt;bool&gt; boxes to null, so either way Output ends up comparing
        /// against a null constant typed as MemberType.
        /// </summary>
        object nullValue = null;
        /// <summary>
        /// The only literal accepted in the value position; MatchOps compares lowercased input
        /// against it by prefix.
        /// </summary>
        string[] Values = new string[]{"null"};

        /// <summary>
        /// Built on first use in ParseExpr from PropertyName_ and then cached, so a later change to
        /// PropertyName_ does not affect it.
        /// </summary>
        Regex reg_memb = null;
        /// <summary>
        /// Holds the member access built by the most recent Output call.
        /// </summary>
        MemberExpression MembExpr = null;
        #region Get/Set
        private string _setPath;
        private string _setName;
        private string _propName;
        private string _displbl;
        private string _fkeyprop;
        private string _fkeyname;
        private bool _nullable;


        public override string SetPath_ { get { return _setPath; } set { _setPath = value;} }
        public override string SetName_ { get { return _setName; } set { _setName = value;} }
        public override string PropertyName_ { get { return _propName; } set { _propName = value;} }
        public string DisplayLabel { get { return _displbl; } set { _displbl = value;} }
        public string FKeyProperty { get { return _fkeyprop; } set {_fkeyprop = value;}} 
        public string FKeyName { get { return _fkeyname;} set { _fkeyname = value;}} 
        public override bool NullableVal { get { return _nullable; } set { _nullable = value;}} 
        #endregion

        #region Constructor(s)
        public ObjectPredicate() : base(){}
        /// <summary>
        /// Sets every descriptive property, then adds the null operators only when canbenull is
        /// true.
        /// </summary>
        public ObjectPredicate(string setpath, string setname, Type etype, Type mtype, string property, string name, string fkeyprop, string fkeyname, bool canbenull, bool wrapped):base() {
            SetPath_ = setpath;SetName_ = setname;EntityType = etype;MemberType = mtype;
            PropertyName_ = property; DisplayLabel = name;FKeyProperty = fkeyprop; FKeyName = fkeyname; NullableVal = canbenull;Wrapped = wrapped;
            if (NullableVal) {
                foreach(var o in NullOps) {
                    _ops.Add(o);
                }
                nullValue = new Nullable<bool>();
            }
        }
        #endregion

        #region ICloneable - CreateNew
        /// <summary>
        /// Copies the constructor arguments and EOF, so the copy gets its own operator list rebuilt
        /// from NullableVal.
        /// </summary>
        public override UnitPredicateBase Clone() {
            return new ObjectPredicate(SetPath_, SetName_, EntityType, MemberType, PropertyName_, DisplayLabel, FKeyProperty, FKeyName, NullableVal, Wrapped) { 
                EOF = EOF
            };
        }
        /// <summary>
        /// Unlike Clone, this returns an instance with no property data and an empty operator list,
        /// carrying over only EOF.
        /// </summary>
        public override IExpressionNode CreateNew() {
            return new ObjectPredicate() { 
                EOF = EOF
            };
        }
        #endregion

        #region ICompare logic
        override public List<OperatorBase> Operators { get { return _ops; } set { _ops = value; } }
        public override void SetValue(object val) {}
        /// <summary>
        /// Offers completion candidates for TokenStr at pos, depending on which part of the
        /// predicate is expected next. It returns true with the candidates in Hits, or false with
        /// MatchState set to NotMatchStop.
        /// </summary>
        public override bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints)
        {
            Error = "";
            Hints = "";
            // While an empty token is being deleted, every input is accepted and no candidates are
            // produced.
            if (TextToken.EditMode == TextToken.EditModeType.DeletingEmpty) {
                Hits = null;
                return true;
            }
            string TokenStr_l;
            switch (State) {
                case TextToken.Kind.Param:
                    // In the parameter position the parent does the matching; a single unambiguous
                    // hit moves this node on to expect an operator.
                    bool hr = Parent_.MatchOps(pos, TokenStr, out Hits, out Hints);
                    if (hr && Hits.Count == 1)
                        State = TextToken.Kind.Op;
                    MatchState = ExprMatchState.Delegated;
                    return hr;
                case TextToken.Kind.Op:
                    string endstr;
                    bool ended = LexicContext.IsInputEnded(TokenStr, out endstr);
                    // An ended input still counts as open when its ending text, or the whole token
                    // if that text is empty, appears in NoSepOpPrefix.
                    if (ended)
                        ended = !NoSepOpPrefix.Contains(endstr == "" ? TokenStr : endstr);
                    // Once the input has ended, only the ending text is matched against the
                    // operators.
                    string tkstr = ended ? endstr : TokenStr;
                    var ops = _ops.Where(s=>s.IsAMatch(tkstr,ended));

                    if (ops.Count() == 0) { 
                        Hits = null; MatchState = ExprMatchState.NotMatchStop; return false; 
                    }

                    Hits = new List<TextToken>();
                    foreach(var m in ops) {
                        // Each candidate is a new token from the seed with this node as its owner,
                        // so choosing it routes back here.
                        TextToken hit = LexicContext.SeedToken.CreateNew();
                        hit.Token_ = m.OP;
                        hit.Alias = m.Alias;
                        hit.Pos = pos;
                        hit.TokenType = TextToken.Kind.Op;
                        hit.ExprNode = this;
                        Hits.Add(hit);
                    }
                    // Several candidates, or one candidate while deleting, leave the match open so
                    // the user can keep editing.
                    if (Hits.Count > 1 || (Hits.Count == 1 && TextToken.EditMode == TextToken.EditModeType.Deleting))
                        MatchState = ExprMatchState.Incomplete;
                    else
                        MatchState = ExprMatchState.Matched;
                    return true;
                case TextToken.Kind.Value:
                    TokenStr_l = TokenStr.ToLower();
                    Hits = new List<TextToken>();
                    // An empty token matches "null", because every string starts with an empty
                    // string; for example "Nu" lowercases to "nu" and gives one hit, so the state
                    // becomes Matched.
                    var preds = Values.Where(s=>s.StartsWith(TokenStr_l));
                    if (preds.Count() == 0) {
                        MatchState = ExprMatchState.NotMatchStop;
                        return false;
                    }
                    foreach (string m in preds) {
                        TextToken hit = LexicContext.SeedToken.CreateNew();
                        hit.Token_ = m;
                        hit.Pos = pos;
                        hit.TokenType = TextToken.Kind.Value;
                        // Value hits are owned by the parent, unlike operator hits, which point at
                        // this node.
                        hit.ExprNode = Parent_;
                        Hits.Add(hit);
                    }
                    if (Hits.Count == 1) MatchState = ExprMatchState.Matched; else MatchState = ExprMatchState.Incomplete;
                    return true;
            }
            // Default shallw be wrong.
            MatchState = ExprMatchState.NotMatchStop;
            Hits = null;
            return false;
        }


        #region Individual input handlers of lexical parser
        /// <summary>
        /// Consumes actual input at pos. On success it returns the new tokens, and offset holds the
        /// number of characters used, including any trailing space. On failure it returns false
        /// with failPos set to pos in most failing cases.
        /// </summary>
        public override bool ParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos)
        {
            Error = "";
            offset = 0;
            failPos = -1;
            Tokens = null;
            switch (State) {
                case TextToken.Kind.Param:
                    // Parameter input is always handled by the parent through MatchOps, so
                    // reaching this state here is an error.
                    throw new Exception("shouldn't call this branch.");
                case TextToken.Kind.Op:
                    // Keyed by operator length, so the last entry is the longest operator that
                    // starts at pos; for example, if operators of length 2 and 5 both match, the
                    // one of length 5 wins.
                    SortedDictionary<int, OperatorBase> hits = new SortedDictionary<int, OperatorBase>();
                    foreach(var op in _ops) {
                        if (LexicContext.StartAt(op.OP, pos, InStr))
                            hits.Add(op.OP.Length, op);
                    }
                    if (hits.Count > 0) {
                        // Best match        
                        var opd = hits.Last();
                        Tokens = new List<TextToken>();
                        TextToken hit = LexicContext.SeedToken.CreateNew();
                        hit.Pos = pos;
                        hit.Token_ = opd.Value.OP;
                        hit.TokenType = TextToken.Kind.Op;
                        // Undo handler run when this token is removed: it clears the chosen
                        // operator, drops the token from Entries and calls Resetter only if this
                        // node started in the operator state.
                        hit.Attach(delegate(TextToken t) {
                            CompareOp = null;
                            Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Op)
                                Resetter(t);
                        });
                        Tokens.Add(hit);
                        offset += opd.Key;
                        LexicContext.SkipSpace(pos, InStr, Tokens, ref offset);
                        CompareOp = opd.Value;
                        // Only an operator ending in "null" completes the predicate, so only then
                        // does control pass up to the parent; otherwise this node keeps the token
                        // and moves to state 6.
                        if (!CompareOp.OP.EndsWith("null"))
                            SetToken(hit, this, 6, NextToken);
                        else {
                            // Null-able is set.
                            if (Parent_ is FilterExpr && ((FilterExpr)Parent_).MemberAccess) ((FilterExpr)Parent_).OutterExpr.SetToken(hit, this, ExitState == -1 ? 1 : ExitState, NextToken);
                            else Parent_.SetToken(hit, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        }
                        MatchState = ExprMatchState.SuccessMatch;
                        return true;
                    }
                    // When no operator starts here, the next word decides the outcome: if it is
                    // the start of some operator, the input is Incomplete, otherwise NotMatchStop.
                    string nexttk = LexicContext.GetNextToken(pos, InStr, ref offset);
                    var missed = _ops.Where(s=>s.OP.StartsWith(nexttk));
                    if (missed.Count() == 0)
                        MatchState = ExprMatchState.NotMatchStop;
                    else
                        MatchState = ExprMatchState.Incomplete;
                    failPos = pos;
                    return false;
                case TextToken.Kind.Value:
                    Tokens = new List<TextToken>();
                    var preds = Values.Where(s=>LexicContext.StartAt(s, pos, InStr));
                    // No literal value matched, so the input is tried as a dotted member path
                    // ending in this property, optionally followed by ".Value".
                    if (preds.Count() == 0) {
                        // Try for lookup array style, no difference at this stage right now.
                        if (reg_memb == null) reg_memb = new Regex(@"\b(?<n>\w+(?:\.\w+)*)\."+PropertyName_+@"(?<v>\.Value)?\b", RegexOptions.Compiled);
                        string value;
                        value = LexicContext.GetNextToken(pos, InStr, ref offset);
                        Match m = reg_memb.Match(value);
                        // Input is rejected unless the regex matches the next token and the offset
                        // check passes.
                        if (offset <= value.Length-pos || !m.Success) {
                            // ,<Car>A.Owner.Name<=, how about <Car>A.Owner.Name
                            MatchState = ExprMatchState.NotMatchStop;
                            failPos = pos;
                            return false;
                        }
                        TextToken hit = LexicContext.SeedToken.CreateNew();
                        hit.Token_ = value;
                        hit.Pos = pos;
                        hit.TokenType = TextToken.Kind.Value;
                        // On removal this token sends the node back to the operator state and
                        // takes the token out of the parent's entries.
                        hit.Attach(delegate(TextToken t) {
                            State = TextToken.Kind.Op;
                            Parent_.Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Value)
                                Resetter(t);
                        });
                        Tokens.Add(hit);
                        LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);
                        
                        if (Parent_ is FilterExpr && ((FilterExpr)Parent_).MemberAccess) ((FilterExpr)Parent_).OutterExpr.SetToken(hit, this, ExitState == -1?1:ExitState, NextToken);
                        else Parent_.SetToken(hit, this, ExitState == -1?1:ExitState, NextToken);
                        MatchState = ExprMatchState.SuccessMatch; return true;
                    }
                    // A single literal match is consumed whole; for "null" the offset grows by 4
                    // before any trailing space is skipped.
                    if (preds.Count() == 1) {
                        TextToken hit = LexicContext.SeedToken.CreateNew();
                        hit.Token_ = preds.First();
                        hit.Pos = pos;
                        hit.TokenType = TextToken.Kind.Value;
                        hit.Attach(delegate(TextToken t) {
                            State = TextToken.Kind.Op;
                            Parent_.Entries.Remove(t);
                            RemoveMember(t);
                            if (Resetter != null && InitState == TextToken.Kind.Value)
                                Resetter(t);
                        });
                        Tokens.Add(hit);
                        offset += hit.Token_.Length;
                        LexicContext.SkipSpace(pos, InStr, Tokens, BlockMode, ref offset);
                        if (Parent_ is FilterExpr && ((FilterExpr)Parent_).MemberAccess) ((FilterExpr)Parent_).OutterExpr.SetToken(hit, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        else Parent_.SetToken(hit, this, ExitState == -1 ? 1 : ExitState, NextToken);
                        MatchState = ExprMatchState.SuccessMatch; return true;
                    }
                    // More than one candidate leaves the value ambiguous, so parsing stops as
                    // Incomplete at pos.
                    MatchState = ExprMatchState.Incomplete;
                    // Invalid Input.
                    failPos = pos;
                    return false;
            }
            // Default shallw be wrong.
            MatchState = ExprMatchState.NotMatchStop;
            return false;
        }
        #endregion

        #endregion

        #region IPredicate logic
        /// <summary>
        /// This overload and the next two forward to the full Output, using a null p and
        /// translatestr set to true where those arguments are not given.
        /// </summary>
        public override Expression Output(Expression d, out string strexpr)
        {
            return Output(d, null, true, out strexpr);
        }
        public override System.Linq.Expressions.Expression Output(System.Linq.Expressions.Expression d, bool translatestr, out string strexpr) {
            return Output(d, null, translatestr, out strexpr);
        }
        public override Expression Output(Expression d, Expression p, out string strexpr)
        {
            return Output(d, p, true, out strexpr);
        }
        /// <summary>
        /// Builds an equality test for "is null" and an inequality test for any other operator.
        /// Both compare the property's member access on d with the typed null constant. CompareOp
        /// must already be set by ParseExpr.
        /// </summary>
        public override Expression Output(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            // Create each property's membe Expression;
            PropertyInfo objProp = EntityType.GetProperty( PropertyName_ );
            MembExpr = Expression.MakeMemberAccess(d, objProp);
            Expression filter = Expression.Constant(nullValue, MemberType);
            Expression attrvalue;
            if (CompareOp.OP == "is null")
                attrvalue = Expression.Equal((Expression)MembExpr, filter);
            else
                attrvalue = Expression.NotEqual((Expression)MembExpr, filter);
            // Now the expr string used to be wrapped by resource, use resource to reconstruct the filter function!
            strexpr = translatestr?string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_)):"";
            return attrvalue;
        }
        /// <summary>
        /// Writes the same null test into the SQL filter, but against the foreign-key column
        /// FKeyName rather than the property itself.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            string setpath;
            // With an appended path, the prefix is CurrentPath up to and including its last dot;
            // for example, "A.B.C" gives "A.B.", and a path with no dot gives an empty prefix.
            if(sqlexpr.PathAppended) {
                int i = sqlexpr.CurrentPath.LastIndexOf('.');
                if(i==-1) setpath="";
                else setpath = sqlexpr.CurrentPath.Substring(0, i + 1);
            }else
                setpath = rspecs.mapSchema(SetPath_) + rspecs._elq + SetName_ + rspecs._erq + ".";
            setpath += rspecs._elq + FKeyName + rspecs._erq; 
            if (CompareOp.OP == "is null")
                sqlexpr.FilterExpr.Append(setpath + " Is Null");
            else
                sqlexpr.FilterExpr.Append(setpath + " Is Not Null");
            // Same display text as Output produces, so both paths describe the filter the same
            // way.
            expr = translatestr?string.Format(CompareOp.Format, LexicContext.TranslateResource(PropertyName_)):"";
        }
        #endregion

        
    }
}
