/*
 * Builds, caches and applies row filters and sort orders for UserDetail queries, either as LINQ
 * over a source sequence or as a SqlQueryExpr. QueryProvider keeps static state that every
 * provider instance shares: a cache of compiled local filters keyed by expression node, and a
 * global built-in filter that InitGlobalFilter grows by AND and InitQuery folds into each local
 * filter. InitQuery must run before GenQuery or RepoSqlQuery, because it sets _currFilter,
 * _currFilter0, FilterExprCode and CurrFilterExpr, which both query paths read. The QueryFrom*
 * subclasses each order by one property, then add ThenBy tie-breakers named in _keys, the
 * predicates GenSeqPredicates derives from lastItem, and the current filter. InitGlobalFilter
 * empties the cache but does not touch fields already set on live instances, so InitQuery has to
 * be called again before the new global filter takes effect there.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Data;

using GarreLix.RDB.Data.MembershipPlus;


namespace GarreLix.RDB.Data.MembershipPlus
{
    #region Repository : UserDetailRepoBase
    [SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public abstract partial class UserDetailRepoBase : IJointSet
    {
		#region common query statement
		public abstract partial class QueryProvider : QueryProviderBase
		{
			/// <summary>
			/// Dictionary keys cannot be null, so every InitQuery call with a null expression is
			/// cached under this single shared node.
			/// </summary>
			private static IExpressionNode _nullExprKey = new UserDetailFilter();
			
			/// <summary>
			/// Static, so one cache serves all providers of this type. Each value holds three items
			/// in fixed positions: [0] the filter expression, [1] the generated code string, [2]
			/// the compiled delegate; InitQuery writes and reads them by index, so the order must
			/// not change. All shown access is under lock(Predicates).
			/// </summary>
			protected static Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates = new Dictionary<IExpressionNode, System.Collections.ArrayList>();

			protected static Dictionary<string, System.Collections.ArrayList> SeqFilters = new Dictionary<string, System.Collections.ArrayList>();

			/// <summary>
			/// Global filter that InitGlobalFilter builds up. Its lambda parameter is reused by
			/// every later local filter, so all combined bodies refer to one ParameterExpression.
			/// </summary>
			protected static System.Linq.Expressions.Expression<Func<UserDetail, bool>> BuildinFilter = null;

            /// <summary>
            /// Compiled form of BuildinFilter, rebuilt every time BuildinFilter changes so the two
            /// stay in step.
            /// </summary>
            protected static Func<UserDetail, bool> BuildinFilter0 = null;

            /// <summary>
            /// Sets up this instance's filter for pexpr. With refresh false it reuses the cached
            /// entry for that node if there is one; with refresh true it always rebuilds and
            /// overwrites the entry.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr, bool refresh)
            {
                LocalFilterExpr = pexpr;

                System.Collections.ArrayList filter_lambda = null;

                // Null filters map to the shared key, so every unfiltered query uses one cache
                // entry.
                IExpressionNode nullExprKey = pexpr != null ? pexpr : _nullExprKey;

                // The lock covers the lookup and the whole build, so two callers on the same key
                // cannot both add it; without it the later Add would throw on a duplicate key.
                lock (Predicates)
                if (refresh || !Predicates.TryGetValue(nullExprKey, out filter_lambda))
                {
                    filter_lambda = new System.Collections.ArrayList();

                    System.Linq.Expressions.Expression<Func<UserDetail, bool>> currFilter = null;

                    if (pexpr != null)
                    {

                        // Reusing BuildinFilter's parameter matters: the local body is later
                        // joined with BuildinFilter.Body, and a body that refers to a different
                        // ParameterExpression would leave that parameter unbound and make Compile
                        // throw.
                        var p = BuildinFilter == null ? Expression.Parameter(typeof(UserDetail), "d") : BuildinFilter.Parameters[0];
                        // Output also writes the FilterExprCode field, which is stored in the
                        // cache next to the lambda.
                        Expression body = pexpr.Output(p, out FilterExprCode);

                        currFilter = Expression.Lambda<Func<UserDetail, bool>>(body, p);
                    }
                    else
                        currFilter = null;

                    // No global filter: the local lambda is used as is, and both _currFilter and
                    // _currFilter0 stay null when pexpr is null.
                    if (BuildinFilter == null)
                    {
                        _currFilter = currFilter;
                        _currFilter0 = _currFilter == null ? null : _currFilter.Compile();
                    }
                    else if (currFilter != null)
                    {
                        // Builds d => (!d.IsRecorded || global) && local. For example, an item
                        // with IsRecorded false is judged only by the local filter, while one with
                        // IsRecorded true must pass both. IsRecorded is looked up by name at run
                        // time, so renaming that member fails here, not at compile time.
                        var p0 = BuildinFilter.Parameters[0];
                        var e1 = Expression.Not(Expression.PropertyOrField(p0, "IsRecorded"));

                        var e2 = Expression.OrElse(e1, BuildinFilter.Body);
                        var e3 = Expression.AndAlso(e2, currFilter.Body);
                        _currFilter = Expression.Lambda<Func<UserDetail, bool>>(e3, p0);

                        _currFilter0 = _currFilter.Compile();
                    }
                    else
                    {
                        // There is no local filter but there is a global one, so the result is
                        // only d => !d.IsRecorded || global.
                        var p0 = BuildinFilter.Parameters[0];
                        var e1 = Expression.Not(Expression.PropertyOrField(p0, "IsRecorded"));

                        var e2 = Expression.OrElse(e1, BuildinFilter.Body);

                        _currFilter = Expression.Lambda<Func<UserDetail, bool>>(e2, p0);
                        _currFilter0 = _currFilter.Compile();
                    }

                    // Stored in the order that the cache-hit branch reads back by index.
                    filter_lambda.Add(_currFilter);
                    filter_lambda.Add(FilterExprCode);
                    filter_lambda.Add(_currFilter0);

                    // Without refresh this line is reached only after TryGetValue failed, so Add
                    // cannot meet an existing key. With refresh the key may already be present,
                    // and then the indexer replaces the entry.
                    if (!refresh || !Predicates.ContainsKey(nullExprKey))
                        Predicates.Add(nullExprKey, filter_lambda);
                    else
                        Predicates[nullExprKey] = filter_lambda;

                }
                else
                {
                    // Cache hit: the three stored values are restored and nothing is rebuilt or
                    // recompiled.
                    _currFilter = filter_lambda[0] as Expression<Func<UserDetail, bool>>;
                    FilterExprCode = filter_lambda[1] as string;
                    _currFilter0 = filter_lambda[2] as Func<UserDetail, bool>;
                }

                // CurrFilterExpr feeds the SQL path in RepoSqlQuery, while _currFilter and
                // _currFilter0 feed the LINQ path. The global filter and the IsRecorded guard
                // exist only in the latter.
                CurrFilterExpr = pexpr;
            }

            /// <summary>
            /// Adds pexpr to the global filter with AND, or resets the global filter when pexpr is
            /// null. Returns the code string from Output, or "" after a reset. For example, calling
            /// it with A and then with B gives d =&gt; A &amp;&amp; B, and calling it with null
            /// clears both.
            /// </summary>
            public static string InitGlobalFilter(IExpressionNode pexpr)
            {
                if (pexpr == null)
                {
                    if (Predicates != null)
                        lock (Predicates) Predicates.Clear();
                    BuildinFilter = null;
                    BuildinFilter0 = null;
                    return "";
                }

                // Each cached entry embeds the old global body, so the cache is emptied before the
                // global filter changes.
                if (Predicates != null)
                    lock (Predicates) Predicates.Clear();

                string codestr = null;
                // On the first call a fresh parameter is created. Later calls reuse the existing
                // one so that the AndAlso bodies share it.
                if (BuildinFilter == null)
                {
                    var p = Expression.Parameter(typeof(UserDetail), "d");
                    Expression body = pexpr.Output(p, true, out codestr);
                    BuildinFilter = Expression.Lambda<Func<UserDetail, bool>>(body, p);

                    BuildinFilter0 = BuildinFilter.Compile();
                }
                else
                {
                    var p0 = BuildinFilter.Parameters[0];

                    Expression body = pexpr.Output(p0, true, out codestr);
                    Expression body0 = Expression.AndAlso(BuildinFilter.Body, body);

                    BuildinFilter = Expression.Lambda<Func<UserDetail, bool>>(body0, p0);

                    BuildinFilter0 = BuildinFilter.Compile();
                }

                return codestr;
            }

            /// <summary>
            /// Evicts one cache entry, which forces a rebuild on the next InitQuery with that key.
            /// Nothing happens if the key is not present.
            /// </summary>
            public void RemoveFilter(IExpressionNode key)
            {
                lock (Predicates) Predicates.Remove(key);
            }

            /// <summary>
            /// SQL counterpart of GenQuery. It writes ordering, joins and filter text into a new
            /// SqlQueryExpr and SetRefTree. It returns null with suc false when GenSeqPredicates
            /// fails.
            /// </summary>
            public SqlQueryExpr RepoSqlQuery(CallContext cntx, UserDetailRepoBase repo, IRepoSpecs rspecs, UserDetail lastItem, out bool suc, out SetRefTree joins)
            {
                // Turns the sort-key objects into their names on first use; later calls reuse the
                // same array.
                if (_keys == null && _skeys != null)
                {
                    var usekeys = new List<string>();

                    foreach (var t in _skeys)
                        usekeys.Add(t.Name);

                    _keys = usekeys.ToArray();
                }

                suc = true;

                SqlQueryExpr qexpr = new SqlQueryExpr();
                joins = new SetRefTree();

                // The primary sort is written first, so the tie-breakers added below come after it
                // in the ORDER BY.
                Sorter.ToSql(cntx, rspecs, qexpr, joins);

                int key_cnt;

                // Only ThenBy entries whose name appears in _keys are used. Entries that access an
                // entity, or that follow one, are skipped. So are names already on the sorter's
                // ForwardPath, so that no column is sorted twice.
                if (_keys != null && (key_cnt = _keys.Length) > 0)
                {
                    var thenby = Sorter.ThenBys;

                    var thenbys = thenby.Where(d => _keys.Contains(d.Name));

                    var bypath = Sorter.ForwardPath;
                    foreach (var d in thenbys)
                    {
                        if (d.IsEntityAccess || d.PrevBy != null && d.PrevBy.IsEntityAccess)
                            continue;

                        bool exist = false;
                        foreach (var e in bypath)
                        {
                            if (e.Name == d.Name)
                            {
                                exist = true;
                                break;
                            }
                        }

                        if (!exist)
                        {
                            // Tie-breakers take the sorter's current direction, so every key sorts
                            // the same way.
                            d.CurrDir = Sorter.CurrDir;
                            d.ToSql(cntx, rspecs, qexpr, joins);
                        }
                    }
                }

                Expression<Func<UserDetail, bool>> pred = null;
                Func<UserDetail, bool> pred0 = null;

                ParameterExpression plambda_gen;

                // The parameter comes from _currFilter when there is one, so the generated
                // predicates share it. Otherwise a lazily created parameter is cached on the
                // instance and reused.
                if (_currFilter != null)
                    plambda_gen = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null)
                        curr_lambda_para = Expression.Parameter(typeof(UserDetail), "d");

                    plambda_gen = curr_lambda_para;
                }

                // Only the returned node is used here. pred and pred0 are produced for the LINQ
                // path and then ignored.
                var cond_pred = GenSeqPredicates(cntx, lastItem, _keys, plambda_gen, out pred, out pred0, out suc);

                if (!suc)
                    return null;

                // With a sequence condition A, a local filter B and a context filter C, the text
                // becomes "( A ) And ( B ) And ( C )". Without B it becomes "( A ) And ( C )". The
                // parts are rendered into separate SqlQueryExpr objects but share the same joins
                // tree, so the joins they need still end up in the main query.
                if (cond_pred != null)
                {
                    cond_pred.ToSql(cntx, rspecs, qexpr, joins, lastItem, false, out string cmd);

                    if (CurrFilterExpr != null)
                    {
                        SqlQueryExpr filter_qqexpr = new SqlQueryExpr();

                        CurrFilterExpr.ToSql(cntx, rspecs, filter_qqexpr, joins, lastItem, false, out cmd);

                        qexpr.FilterExpr.Insert(0, "( ");
                        qexpr.FilterExpr.Append(" ) And ( " + filter_qqexpr.FilterExpr + " )");
                    }

                    // The is-check alone already fails on null. The filter is looked up afresh on
                    // each use.
                    if (cntx.ContextFilterExpr("UserDetail") != null && cntx.ContextFilterExpr("UserDetail") is IExpressionNode)
                    {
                        var cntx_filter_expr = cntx.ContextFilterExpr("UserDetail") as IExpressionNode;
                        SqlQueryExpr filter_qqexpr = new SqlQueryExpr();

                        cntx_filter_expr.ToSql(cntx, rspecs, filter_qqexpr, joins, lastItem, false, out cmd);

                        if (CurrFilterExpr != null)
                            qexpr.FilterExpr.Append(" And ( " + filter_qqexpr.FilterExpr + " )");
                        else
                        {
                            qexpr.FilterExpr.Insert(0, "( ");
                            qexpr.FilterExpr.Append(" ) And ( " + filter_qqexpr.FilterExpr + " )");
                        }
                    }
                }
                else if (CurrFilterExpr != null)
                {
                    CurrFilterExpr.ToSql(cntx, rspecs, qexpr, joins, lastItem, false, out string cmd);

                    if (cntx.ContextFilterExpr("UserDetail") != null && cntx.ContextFilterExpr("UserDetail") is IExpressionNode)
                    {
                        var cntx_filter_expr = cntx.ContextFilterExpr("UserDetail") as IExpressionNode;
                        SqlQueryExpr filter_qqexpr = new SqlQueryExpr();

                        cntx_filter_expr.ToSql(cntx, rspecs, filter_qqexpr, joins, lastItem, false, out cmd);

                        qexpr.FilterExpr.Insert(0, "( ");
                        qexpr.FilterExpr.Append(" ) And ( " + filter_qqexpr.FilterExpr + " )");
                    }
                }
                else if (cntx.ContextFilterExpr("UserDetail") != null && cntx.ContextFilterExpr("UserDetail") is IExpressionNode)
                {
                    var cntx_filter_expr = cntx.ContextFilterExpr("UserDetail") as IExpressionNode;

                    cntx_filter_expr.ToSql(cntx, rspecs, qexpr, joins, lastItem, false, out string cmd);
                }

                return qexpr;
            }
        }

            /// <summary>
            /// LINQ query provider whose primary order is ID. The constructor's keys name the
            /// ThenBy columns allowed as tie-breakers.
            /// </summary>
            public class QueryFromID : UserDetailRepoBase.QueryProvider
            {
                public QueryFromID(string[] keys)
                {
                    _keys = keys;
                }

                public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem, out bool suc)
                {
                    IEnumerable<UserDetail> elems;

                    suc = true;

                    // Checking for IQueryable binds OrderBy to Queryable, so a query provider can
                    // still translate the ordering. Plain sequences are sorted in memory.
                    if (this.Sorter.Ascending)
                    {
                        if (Source is IQueryable<UserDetail>)
                            elems = (Source as IQueryable<UserDetail>).OrderBy(d => d.ID);
                        else
                            elems = Source.OrderBy(d => d.ID);
                    }
                    else
                    {
                        if (Source is IQueryable<UserDetail>)
                            elems = (Source as IQueryable<UserDetail>).OrderByDescending(d => d.ID);
                        else
                            elems = Source.OrderByDescending(d => d.ID);
                    }

                    // The sorter's current ThenBy is applied right after the primary order. A
                    // failure returns null with suc false.
                    if (Sorter.CurrThenBy != null)
                    {
                        Sorter.CurrThenBy.Node.UpdateQuery<UserDetail>(ref elems, out suc);

                        if (!suc)
                            return null;
                    }

                    int key_cnt;

                    if (_keys != null && (key_cnt = _keys.Length) > 0)
                    {
                        var thenby = Sorter.ThenBys; ;

                        var thenbys = thenby.Where(d => _keys.Contains(d.Name));

                        var bypath = Sorter.ForwardPath;

                        foreach (var d in thenbys)
                        {
                            // Unlike RepoSqlQuery, this loop stops at the first entity-access
                            // entry, so any key names after it are not appended.
                            if (d.IsEntityAccess || d.PrevBy != null && d.PrevBy.IsEntityAccess)
                                break;

                            bool exist = false;
                            foreach (var e in bypath)
                            {
                                if (e.Name == d.Name)
                                {
                                    exist = true;
                                    break;
                                }
                            }

                            if (!exist)
                            {
                                d.CurrDir = Sorter.CurrDir;
                                // Append receives the sorter's direction and extends elems in
                                // place. The SortNode it outputs is not used.
                                d.Node.Append<UserDetail>(ref elems, new Nullable<bool>(Sorter.Ascending), out SortNode gs, out suc);

                                if (!suc)
                                    return null;
                            }
                        }
                    }

                    Expression<Func<UserDetail, bool>> pred = null;
                    Func<UserDetail, bool> pred0 = null;

                    ParameterExpression plambda_gen;
                    if (_currFilter != null)
                        plambda_gen = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(typeof(UserDetail), "d");

                        plambda_gen = curr_lambda_para;
                    }

                    // The returned node is discarded here, because LINQ needs only the expression
                    // and the delegate.
                    GenSeqPredicates(cntx, lastItem, _keys, plambda_gen, out pred, out pred0, out suc);

                    if (!suc)
                        return null;

                    // pred1 is the delegate form of the combined condition, used for in-memory
                    // sequences. The expression form pred is used for IQueryable. When there is no
                    // sequence predicate, the current filter alone is used.
                    Func<UserDetail, bool> pred1 = null;
                    if (_currFilter != null)
                    {
                        if (pred != null)
                        {
                            pred = Expression.Lambda<Func<UserDetail, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), plambda_gen);
                            pred1 = new Func<UserDetail, bool>(d => pred0(d) && _currFilter0(d));
                        }
                        else
                        {
                            pred = _currFilter;
                            pred0 = _currFilter0;
                        }
                    }

                    // When no predicate exists, the ordered sequence is returned unfiltered.
                    if (pred != null)
                    {
                        if (elems is IQueryable<UserDetail>)
                            elems = (elems as IQueryable<UserDetail>).Where(pred);
                        else
                            elems = elems.Where(pred1 != null ? pred1 : pred0);
                    }

                    return elems;
                }

                /// <summary>
                /// The copy shares the same keys array rather than a cloned one. The initializer
                /// sets _keys again to the same value.
                /// </summary>
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromID(_keys) { p = this.p, _keys = this._keys };
                }
            }

            /// <summary>
            /// Same pipeline as QueryFromID, but the primary order is CreateDate.
            /// </summary>
            public class QueryFromCreateDate : UserDetailRepoBase.QueryProvider
            {
                public QueryFromCreateDate(string[] keys)
                {
                    _keys = keys;
                }

                public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem, out bool suc)
                {
                    IEnumerable<UserDetail> elems;

                    suc = true;

                    // Direction comes from Sorter.Ascending; the IQueryable check keeps ordering
                    // translatable by a query provider.
                    if (this.Sorter.Ascending)
                    {
                        if (Source is IQueryable<UserDetail>)
                            elems = (Source as IQueryable<UserDetail>).OrderBy(d => d.CreateDate);
                        else
                            elems = Source.OrderBy(d => d.CreateDate);
                    }
                    else
                    {
                        if (Source is IQueryable<UserDetail>)
                            elems = (Source as IQueryable<UserDetail>).OrderByDescending(d => d.CreateDate);
                        else
                            elems = Source.OrderByDescending(d => d.CreateDate);
                    }

                    // Applies the sorter's current ThenBy after the CreateDate order.
                    if (Sorter.CurrThenBy != null)
                    {
                        Sorter.CurrThenBy.Node.UpdateQuery<UserDetail>(ref elems, out suc);

                        if (!suc)
                            return null;
                    }

                    int key_cnt;

                    if (_keys != null && (key_cnt = _keys.Length) > 0)
                    {
                        var thenby = Sorter.ThenBys; ;

                        var thenbys = thenby.Where(d => _keys.Contains(d.Name));

                        var bypath = Sorter.ForwardPath;

                        foreach (var d in thenbys)
                        {
                            // Stops at the first entity-access entry; later key names are not
                            // appended.
                            if (d.IsEntityAccess || d.PrevBy != null && d.PrevBy.IsEntityAccess)
                                break;

                            bool exist = false;
                            foreach (var e in bypath)
                            {
                                if (e.Name == d.Name)
                                {
                                    exist = true;
                                    break;
                                }
                            }

                            if (!exist)
                            {
                                d.CurrDir = Sorter.CurrDir;
                                // Each tie-breaker not already on the forward path is appended in
                                // the sorter's direction.
                                d.Node.Append<UserDetail>(ref elems, new Nullable<bool>(Sorter.Ascending), out SortNode gs, out suc);

                                if (!suc)
                                    return null;
                            }
                        }
                    }

                    Expression<Func<UserDetail, bool>> pred = null;
                    Func<UserDetail, bool> pred0 = null;

                    ParameterExpression plambda_gen;

                    if (_currFilter != null)
                        plambda_gen = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(typeof(UserDetail), "d");

                        plambda_gen = curr_lambda_para;
                    }

                    // Builds the predicates from lastItem and _keys. Only the expression and the
                    // delegate are used.
                    GenSeqPredicates(cntx, lastItem, _keys, plambda_gen, out pred, out pred0, out suc);

                    if (!suc)
                        return null;

                    Func<UserDetail, bool> pred1 = null;
                    // Combines the sequence predicate with the current filter. For example, if
                    // both exist, an in-memory item must satisfy pred0 and _currFilter0.
                    if (_currFilter != null)
                    {
                        if (pred != null)
                        {
                            pred = Expression.Lambda<Func<UserDetail, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), plambda_gen);
                            pred1 = new Func<UserDetail, bool>(d => pred0(d) && _currFilter0(d));
                        }
                        else
                        {
                            pred = _currFilter;
                            pred0 = _currFilter0;
                        }
                    }

                    if (pred != null)
                    {
                        if (elems is IQueryable<UserDetail>)
                            elems = (elems as IQueryable<UserDetail>).Where(pred);
                        else
                            elems = elems.Where(pred1 != null ? pred1 : pred0);
                    }

                    return elems;
                }

                /// <summary>
                /// Copies p and shares the _keys array with the new provider.
                /// </summary>
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromCreateDate(_keys) { p = this.p, _keys = this._keys };
                }
            }

            /// <summary>
            /// Same pipeline as QueryFromID, but the primary order is BirthDate.
            /// </summary>
            public class QueryFromBirthDate : UserDetailRepoBase.QueryProvider
            {
                public QueryFromBirthDate(string[] keys)
                {
                    _keys = keys;
                }

                public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem, out bool suc)
                {
                    IEnumerable<UserDetail> elems;

                    suc = true;

                    // Sort direction for BirthDate follows Sorter.Ascending.
                    if (this.Sorter.Ascending)
                    {
                        if (Source is IQueryable<UserDetail>)
                            elems = (Source as IQueryable<UserDetail>).OrderBy(d => d.BirthDate);
                        else
                            elems = Source.OrderBy(d => d.BirthDate);
                    }
                    else
                    {
                        if (Source is IQueryable<UserDetail>)
                            elems = (Source as IQueryable<UserDetail>).OrderByDescending(d => d.BirthDate);
                        else
                            elems = Source.OrderByDescending(d => d.BirthDate);
                    }

                    // The current ThenBy is applied after the BirthDate order; a failure returns
                    // null with suc false.
                    if (Sorter.CurrThenBy != null)
                    {
                        Sorter.CurrThenBy.Node.UpdateQuery<UserDetail>(ref elems, out suc);

                        if (!suc)
                            return null;
                    }

                    int key_cnt;

                    if (_keys != null && (key_cnt = _keys.Length) > 0)
                    {
                        var thenby = Sorter.ThenBys; ;

                        var thenbys = thenby.Where(d => _keys.Contains(d.Name));

                        var bypath = Sorter.ForwardPath;

                        foreach (var d in thenbys)
                        {
                            // The loop breaks at the first entity-access entry.
                            if (d.IsEntityAccess || d.PrevBy != null && d.PrevBy.IsEntityAccess)
                                break;

                            bool exist = false;
                            foreach (var e in bypath)
                            {
                                if (e.Name == d.Name)
                                {
                                    exist = true;
                                    break;
                                }
                            }

                            if (!exist)
                            {
                                d.CurrDir = Sorter.CurrDir;
                                // Appends the tie-breaker in the sorter's direction; the output
                                // SortNode is ignored.
                                d.Node.Append<UserDetail>(ref elems, new Nullable<bool>(Sorter.Ascending), out SortNode gs, out suc);

                                if (!suc)
                                    return null;
                            }
                        }
                    }

                    Expression<Func<UserDetail, bool>> pred = null;
                    Func<UserDetail, bool> pred0 = null;

                    ParameterExpression plambda_gen;
                    if (_currFilter != null)
                        plambda_gen = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(typeof(UserDetail), "d");

                        plambda_gen = curr_lambda_para;
                    }

                    // A failure leaves suc false, and the caller gets null.
                    GenSeqPredicates(cntx, lastItem, _keys, plambda_gen, out pred, out pred0, out suc);

                    if (!suc)
                        return null;

                    Func<UserDetail, bool> pred1 = null;
                    // With a filter and no sequence predicate, _currFilter and _currFilter0 are
                    // used directly. With both, they are joined by AndAlso over the shared
                    // parameter.
                    if (_currFilter != null)
                    {
                        if (pred != null)
                        {
                            pred = Expression.Lambda<Func<UserDetail, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), plambda_gen);
                            pred1 = new Func<UserDetail, bool>(d => pred0(d) && _currFilter0(d));
                        }
                        else
                        {
                            pred = _currFilter;
                            pred0 = _currFilter0;
                        }
                    }

                    // IQueryable sources get the expression; other sources get the delegate.
                    if (pred != null)
                    {
                        if (elems is IQueryable<UserDetail>)
                            elems = (elems as IQueryable<UserDetail>).Where(pred);
                        else
                            elems = elems.Where(pred1 != null ? pred1 : pred0);
                    }

                    return elems;
                }

                /// <summary>
                /// Copies p and shares the keys array.
                /// </summary>
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromBirthDate(_keys) { p = this.p, _keys = this._keys };
                }
            }

            public partial class QueryFromGender : UserDetailRepoBase.QueryProvider
            {
                /// <summary>
                /// Stores the key names that limit which ThenBy entries may serve as tie-breakers.
                /// </summary>
                public QueryFromGender (string[] keys)
                {
                    _keys = keys;
                }

                /// <summary>
                /// Copies p and shares the same _keys array with the new provider.
                /// </summary>
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromGender(_keys) { p = this.p, _keys = this._keys };
                }
            }
            #endregion

            #region private members-local storage specified by CallContext
            #endregion
    }
    #endregion
}
