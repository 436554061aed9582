/*
 * Declares the shared contracts between the filter-expression parser and the query and SQL
 * builders: the match states a node reports, the delegate shapes of its callbacks, the node
 * interface and the store dialect interface. Nodes form a tree through Parent_ and Children, and a
 * node turns into either a LINQ expression through Output or SQL text through ToSql.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// How far a node got in matching the text handed to it.
    /// </summary>
    public enum ExprMatchState
    {
        Undefined,
        Matched,
        SuccessMatch,
        Incomplete,
        Delegated,
        NullOption,
        NotMatchContinue,
        NotMatchStop
    }

    public delegate void ExpressionSetCallbackHandler(object value, bool ended, List<TextToken> tokens);

    public delegate void ExpressionResetHandler(TextToken token);

    public delegate void ExpressionChangedHandler(IExpressionNode node);

    public delegate void ExpressionExitCallbackHandler(IExpressionNode node, object value, bool ended, List<TextToken> tokens);

    public delegate void ExprNodeMatchEventHandler(IExpressionNode node);

    public delegate object ValueParser(string value);

    public delegate void OptionLoadingHandler(IExpressionNode node, OptionLoadingState state);

    /// <summary>
    /// A node of a parsed filter expression: filters, predicates, joins and value parsers.
    /// </summary>
    public interface IExpressionNode
    {
        IExpressionNode Parent_ { get; set; }
        List<IExpressionNode> Children { get; set; }
        int ContextID { get; set; }
        int StateID { get; set; }
        bool IsCompleted { get; set; }
        ExpressionSetCallbackHandler ExprSetCallback { get; set; }
        bool LoadOptionsAsync { get; set; }
        bool SpaceTrigger { get; set; }
        bool BlockMode { get; set; }
        List<TextToken> Entries { get; }
        List<TextToken> Members { get; }

        IExpressionNode CreateNew();
        void SetState(TextToken token);
        void ResetState();
        void SetToken(TextToken token, IExpressionNode parser, int toStateId, TextToken next);
        void RemoveMember(TextToken tk);
        void RaisePropertyChanged(IExpressionNode node);
        /// <summary>
        /// The repository's filter helper calls this from position 0 with the left-trimmed partial
        /// token; Hits become the suggested next tokens, Hints the hint text, and a false return is
        /// reported as a syntax error.
        /// </summary>
        bool MatchOps(int pos, string TokenStr, out List<TextToken> Hits, out string Hints);
        bool ParseExpr(int pos, string InStr, TextToken NextToken, out int offset, out List<TextToken> Tokens, out int failPos);

        /// <summary>
        /// The filter lambdas call this with a MemberCallback parameter named d, use the returned
        /// body, and keep strexpr as the filter's code text.
        /// </summary>
        Expression Output(Expression d, out string strexpr);
        Expression Output(Expression d, bool translatestr, out string strexpr);
        /// <summary>
        /// The paging predicate passes the lambda parameter as d and a constant holding the last
        /// item as p, with translatestr false.
        /// </summary>
        Expression Output(Expression d, Expression p, bool translatestr, out string strexpr);

        void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, out string expr);
        void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr);
    }

    /// <summary>
    /// The dialect details a store gives the SQL text builders: quoting, schema mapping, escaping,
    /// full-text matching and boolean literals.
    /// </summary>
    public interface IRepoSpecs
    {
        /// <summary>
        /// The ORDER BY builders put _elq before and _erq after each table and column name, and put
        /// the table name after mapSchema of the schema name.
        /// </summary>
        string _elq { get; }
        string _erq { get; }
        string _lvq(string xtype, string dbtype);
        string _rvq(string xtype, string dbtype);
        string mapSchema(string s);
        void escapestring(ref string val);
        string fulltextMatcher(string col, string pattern, bool matchPhrase);
        string booleanValue(bool bval);
    }
}
