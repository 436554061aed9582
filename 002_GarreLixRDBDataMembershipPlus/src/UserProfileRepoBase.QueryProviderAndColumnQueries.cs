/*
 * Builds filtered, ordered queries over UserProfile records, either as LINQ queries over a source
 * sequence or as SQL query expressions. QueryProvider keeps static state that every instance
 * shares: a cache from filter node to its built predicate, and a global predicate that
 * InitGlobalFilter builds and InitQuery combines with each instance filter. InitQuery sets the
 * instance's current filter, and the GenQuery overrides and RepoSqlQuery then read it. Each
 * QueryFromX subclass orders by one property and then adds any extra then-by sorts named in its
 * keys. It then joins the sequence predicates from GenSeqPredicates with the current filter and
 * applies the result with Where.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;

using GarreLix.RDB.Data;

namespace GarreLix.RDB.Data.MembershipPlus
{
    #region UserProfile
      
    public abstract partial class UserProfileRepoBase : IJointSet
    {
      #region QueryProvider
        public abstract partial class QueryProvider : QueryProviderBase
        {
            /// <summary>
            /// Sentinel cache key used when InitQuery receives a null filter, because Dictionary
            /// does not accept null keys. All null-filter calls therefore share one cache entry.
            /// </summary>
            private static IExpressionNode _nullExprKey = new UserProfileFilter();
            /// <summary>
            /// Cache shared by every provider instance, keyed by filter node and compared with the
            /// node's own Equals/GetHashCode. Each value is a three-slot list: [0] the combined
            /// expression, [1] the filter code string, [2] the compiled delegate. InitQuery reads
            /// the slots in that order, so the two methods must agree on it.
            /// </summary>
            protected static Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates =
                new Dictionary<IExpressionNode, ArrayList>();
            protected static Dictionary<string, System.Collections.ArrayList> SeqFilters =
                new Dictionary<string, ArrayList>();
            /// <summary>
            /// Global predicate built by InitGlobalFilter. When it is set, InitQuery builds every
            /// instance filter on its parameter so that both bodies can sit in one lambda.
            /// </summary>
            protected static Expression<Func<UserProfile, bool>> BuildinFilter = null;
            protected static Func<UserProfile, bool> BuildinFilter0 = null;

            /// <summary>
            /// Sets _currFilter, _currFilter0 and FilterExprCode for this instance from pexpr
            /// combined with the global filter. The result is reused from the shared cache unless
            /// refresh is true or no entry exists yet. With refresh true the entry is always
            /// rebuilt and then replaced in place.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr, bool refresh) 
            {
                this.LocalFilterExpr = pexpr;
                ArrayList pvalue;
                // A null filter maps to the sentinel key so the null case can be cached like any
                // other.
                IExpressionNode kv = (pexpr == null) ? _nullExprKey : pexpr;
                // The lock covers the whole if/else that follows. Lookup, build and store for a
                // key therefore happen as one step for every caller that locks Predicates.
                lock (Predicates)
                if (refresh || !Predicates.TryGetValue(kv, out pvalue))
                {
                    pvalue = new System.Collections.ArrayList();
                    Expression<Func<UserProfile, bool>> filterPred = null;

                    // When a global filter exists, its ParameterExpression is reused. Expression
                    // trees bind parameters by object identity, so a body built on a different
                    // parameter could not be joined with BuildinFilter.Body into one lambda. When
                    // pexpr is null no parameter is needed, and __d stays null.
                    ParameterExpression __d =
                        (pexpr == null) ? null :
                        ((BuildinFilter == null) ? Expression.Parameter(typeof(UserProfile), "d")
                            : BuildinFilter.Parameters[0]);

                    if (pexpr != null)
                    {
                        // Output builds the body on __d and writes the filter's code text into
                        // FilterExprCode. That text is cached in slot [1] below.
                        Expression __body = pexpr.Output(__d, out this.FilterExprCode);
                        filterPred = Expression.Lambda<Func<UserProfile, bool>>(
                            __body
                            , __d
                        );
                    }
                    else
                        filterPred = null;

                    // Without a global filter, the instance filter (or null) is used as is and is
                    // compiled once here, so the cached delegate need not be compiled again.
                    if (BuildinFilter == null)
                    {
                        _currFilter = filterPred;
                        _currFilter0 = (_currFilter != null) ? _currFilter.Compile() : null;
                    }
                    else if (filterPred != null)
                    {
                        var _param =    BuildinFilter.Parameters[0];

                        // The result is (!IsRecorded || global) && instance. A record whose
                        // IsRecorded is false passes the global part whatever its value, and the
                        // instance filter is still applied. For example, IsRecorded = false and
                        // global = false gives true && instance.
                        var _body = Expression.AndAlso(
                            Expression.OrElse(
                                Expression.Not(
                                    Expression.PropertyOrField(_param, "IsRecorded")
                                ),
                                (Expression)BuildinFilter.Body),
                            (Expression)filterPred.Body);

                        _currFilter = Expression.Lambda<Func<UserProfile, bool>>(
                            _body, _param);

                        _currFilter0 = _currFilter.Compile();
                    }
                    else
                    {
                        // With no instance filter, only the global part is kept: !IsRecorded ||
                        // global.
                        var _param = BuildinFilter.Parameters[0];

                        var _body = Expression.OrElse(
                                Expression.Not(
                                    Expression.PropertyOrField(_param, "IsRecorded")
                                ),
                                (Expression)BuildinFilter.Body);

                        _currFilter = Expression.Lambda<Func<UserProfile, bool>>(
                            _body, _param);

                        _currFilter0 = _currFilter.Compile();
                    }

                    // Slot order here must match the reads at the cache-hit branch: expression,
                    // code, delegate.
                    pvalue.Add(_currFilter);
                    pvalue.Add(FilterExprCode);
                    pvalue.Add(_currFilter0);
                    // This point is reached either because the key was missing (Add) or because
                    // refresh is true. For a refresh on an existing key, Add would throw on the
                    // duplicate, so the indexer replaces the entry instead.
                    if (!refresh || !Predicates.ContainsKey(kv))
                        Predicates.Add(kv, pvalue);
                    else
                        Predicates[kv] = pvalue;
                }
                else
                {
                    // On a cache hit, the three slots are restored. The `as` casts give null for
                    // slots stored as null, such as the expression and delegate of a null filter
                    // with no global filter.
                    _currFilter = pvalue[0] as Expression<Func<UserProfile, bool>>;
                    FilterExprCode = pvalue[1] as string;
                    _currFilter0 = pvalue[2] as Func<UserProfile, bool>;
                }

                // CurrFilterExpr keeps the node itself, which RepoSqlQuery turns into SQL text.
                // The cached lambda is used only by the in-memory and IQueryable paths.
                CurrFilterExpr = pexpr;
            }

            //
            // Init the global static predicate and return it as a predicate code string.
            //
            public static string InitGlobalFilter(IExpressionNode pexpr) 
            {
                // A null argument removes the global filter entirely and returns an empty code
                // string.
                if (pexpr == null)
                {
                    // Resetting with null also drops the cached entries, since they contain the
                    // previous global filter; they are rebuilt on next use.
                    if (Predicates != null) lock (Predicates) Predicates.Clear();
                    BuildinFilter = null;
                    BuildinFilter0 = null;
                    return "";
                }
                else
                {
                    // The cache is cleared before the change, because every cached entry embeds
                    // the old global filter. Entries are rebuilt lazily the next time InitQuery
                    // runs for their key.
                    if (Predicates != null) lock (Predicates) Predicates.Clear();

                    string filterCode;
                    ParameterExpression __d;

                    Expression __body;

                    // The first call creates the global lambda with its own parameter "d".
                    if (BuildinFilter == null)
                    {
                        __d = Expression.Parameter(typeof(UserProfile), "d");

                        __body = pexpr.Output(__d, true, out filterCode);
                        BuildinFilter = Expression.Lambda<Func<UserProfile, bool>>(
                            __body
                            , __d
                        );

                        BuildinFilter0 = BuildinFilter.Compile();
                    }
                    else
                    {
                        // Later calls keep the existing parameter and AND the new body onto the
                        // old one, so filters accumulate. For example, calling with A and then
                        // with B gives A && B until a null call resets it. The returned code
                        // covers only the new pexpr, not the accumulated filter.
                        __d = BuildinFilter.Parameters[0];

                        __body = pexpr.Output(__d, true, out filterCode);
                        var _body = Expression.AndAlso(BuildinFilter.Body, __body);
                        BuildinFilter = Expression.Lambda<Func<UserProfile, bool>>(
                            _body, __d);

                        BuildinFilter0 = BuildinFilter.Compile();
                    }

                    return filterCode;
                }
            }

            /// <summary>
            /// Drops one cached entry so the next InitQuery for that node rebuilds it. The key must
            /// match the stored key under the node's equality. An entry cached for a null filter
            /// sits under the private sentinel and cannot be removed this way.
            /// </summary>
            public void RemoveFilter(IExpressionNode key) 
            {
                lock (Predicates) Predicates.Remove(key);
            }

            /// <summary>
            /// Builds a SqlQueryExpr with the same parts as GenQuery: primary sort, extra then-by
            /// sorts, sequence predicates from lastItem, the current filter and the context filter.
            /// All parts write into one sqlexpr and share one SetRefTree, so any joins they need
            /// collect in joins. It returns null with suc false when GenSeqPredicates fails.
            /// </summary>
            public SqlQueryExpr RepoSqlQuery(CallContext cntx, 
                UserProfileRepoBase repo, IRepoSpecs rspecs, 
                UserProfile lastItem, out bool suc, 
                out SetRefTree joins)
            {
                // _keys is filled lazily from the names of _skeys the first time it is needed, and
                // kept for later calls.
                if (_keys == null && _skeys != null)
                {
                    List<string> keys = new List<string>();
                    foreach (var skey in _skeys) keys.Add(skey.Name);
                    _keys = keys.ToArray();
                }
                suc = true;

                SqlQueryExpr sqlexpr = new SqlQueryExpr();
                joins = new SetRefTree();
                // The primary ORDER BY is written first, so the then-by sorts added below follow
                // it in order.
                Sorter.ToSql(cntx, rspecs, sqlexpr, joins);

                //Then by condition
                //ThenBys with _keys
                if (_keys != null && _keys.Length > 0)
                {
                    var thenbys = Sorter.ThenBys;
                    // Only then-by entries whose Name is one of _keys are considered, in the order
                    // Sorter.ThenBys yields them.
                    var existKeySeqs = thenbys.Where(d => (_keys.Contains(d.Name)));
                    var fpath = Sorter.ForwardPath;

                    foreach (var s in existKeySeqs)
                    {
                        // Entries that are entity accesses, or that directly follow one, are not
                        // emitted as separate sorts.
                        if (s.IsEntityAccess || (s.PrevBy != null && s.PrevBy.IsEntityAccess))
                            continue;

                        bool found = false;
                        // A name already in the sorter's forward path is already part of the
                        // ordering and is skipped, so it is not sorted twice.
                        foreach (var s_ in fpath)
                        {
                            if (s_.Name == s.Name)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            // The extra sort takes the sorter's current direction before it writes
                            // itself into the SQL.
                            s.CurrDir = Sorter.CurrDir;
                            s.ToSql(cntx, rspecs, sqlexpr, joins);
                        }
                    }
                }

                Expression<Func<UserProfile, bool>> pred = null;
                Func<UserProfile, bool> pred0 = null;

                // The parameter is the one from the current filter when there is one, so
                // predicates built on it can share a lambda with _currFilter. Otherwise a
                // parameter is created once per instance and reused on later calls.
                ParameterExpression __d = _currFilter != null ? _currFilter.Parameters[0] :
                    ((curr_lambda_para == null) ?
                            (curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d")) : curr_lambda_para);

                // The expression and delegate outputs are not used on this path; only the returned
                // node and suc matter here.
                IExpressionNode seqPreds = GenSeqPredicates(cntx, lastItem, _keys, __d, out pred, out pred0, out suc);

                if (!suc) return null;

                string _filterCode;

                //Global Filter
                if (seqPreds != null)
                {
                    seqPreds.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out _filterCode);
                    if (CurrFilterExpr != null)
                    {
                        // F is rendered into a separate SqlQueryExpr so only its filter text is
                        // taken. The shared joins tree still receives any joins it needs.
                        var subexpr = new SqlQueryExpr();
                        CurrFilterExpr.ToSql(cntx, rspecs, subexpr, joins, lastItem, false, out _filterCode);
                        sqlexpr.FilterExpr.Insert(0, "( ");
                        sqlexpr.FilterExpr.Append(" ) And ( " + subexpr.FilterExpr + " )");
                    }
                    // The context filter is used only when the context returns an IExpressionNode
                    // for "UserProfile". Any other object is ignored.
                    if (cntx.ContextFilterExpr("UserProfile") != null && cntx.ContextFilterExpr("UserProfile") is IExpressionNode)
                    {
                        var _expr_ = cntx.ContextFilterExpr("UserProfile") as IExpressionNode;
                        var subexpr = new SqlQueryExpr();
                        _expr_.ToSql(cntx, rspecs, subexpr, joins, lastItem, false, out _filterCode);
                        // When F has already been merged, the text is already wrapped in
                        // parentheses, so C is only appended.
                        if (CurrFilterExpr != null)
                            sqlexpr.FilterExpr.Append(" And ( " + subexpr.FilterExpr + " )");
                        else
                        {
                            sqlexpr.FilterExpr.Insert(0, "( ");
                            sqlexpr.FilterExpr.Append(" ) And ( " + subexpr.FilterExpr + " )");
                        }
                    }
                }
                else if (CurrFilterExpr != null)
                {
                    // Without sequence predicates, F writes directly into sqlexpr and becomes the
                    // base text that C is ANDed onto.
                    CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out _filterCode);
                    if (cntx.ContextFilterExpr("UserProfile") != null && cntx.ContextFilterExpr("UserProfile") is IExpressionNode)
                    {
                        var _expr_ = cntx.ContextFilterExpr("UserProfile") as IExpressionNode;
                        var subexpr = new SqlQueryExpr();
                        _expr_.ToSql(cntx, rspecs, subexpr, joins, lastItem, false, out _filterCode);
                        sqlexpr.FilterExpr.Insert(0, "( ");
                        sqlexpr.FilterExpr.Append(" ) And ( " + subexpr.FilterExpr + " )");
                    }
                }
                else if (cntx.ContextFilterExpr("UserProfile") != null && cntx.ContextFilterExpr("UserProfile") is IExpressionNode)
                {
                    var _expr_ = cntx.ContextFilterExpr("UserProfile") as IExpressionNode;
                    _expr_.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out _filterCode);
                }
            
                return sqlexpr;
            }
        }
      #endregion QueryProvider
      #region QueryFromID
        // 
        // Query the objects sorted (orderby) by ID.
        //
        public class QueryFromID : QueryProvider
        {
            public QueryFromID(string[] keys)
            {
                // The array is stored by reference, so copies made by CreateCopy share it with
                // this instance.
                this._keys = keys;
            }

            /// <summary>
            /// Only p and _keys are carried over. Other instance state, such as the current filter
            /// set by InitQuery, is not copied by this method.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                var retVal = new QueryFromID(this._keys);
                retVal.p = this.p;
                retVal._keys = this._keys;
                return retVal;
            }

            // thenby, sort by the specified keys
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
                IEnumerable<UserProfile> _result = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    // Source is an IEnumerable, so calling OrderBy on it directly would bind to
                    // Enumerable and sort in memory. The cast selects Queryable.OrderBy, which
                    // keeps the query as an expression tree for the provider to translate.
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderBy(d => d.ID);
                    else
                        _result = this.Source.OrderBy(d => d.ID);
                }
                else
                {
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderByDescending(d => d.ID);
                    else
                        _result = this.Source.OrderByDescending(d => d.ID);
                }

                //CurrThenBy: Not Recommended to apply ThenBys in this manner
                if (Sorter.CurrThenBy != null)
                {
                    // The sorter's current then-by node rewrites _result in place. A failure stops
                    // the build with a null result and suc false.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref _result, out suc);
                    if (!suc) return null;
                }

                //Then by condition
                //ThenBys with _keys
                if (_keys != null && _keys.Length > 0)
                {
                    var thenbys = Sorter.ThenBys;
                    // The same key filtering as in RepoSqlQuery: entries named in _keys, minus
                    // entity accesses, entries that follow one, and names already on the forward
                    // path.
                    var existKeySeqs = thenbys.Where(d => (_keys.Contains(d.Name)));
                    var fpath = Sorter.ForwardPath;

                    foreach (var s in existKeySeqs)
                    {
                        if (s.IsEntityAccess || (s.PrevBy != null && s.PrevBy.IsEntityAccess))
                            continue;

                        bool found = false;
                        foreach (var s_ in fpath)
                        {
                            if (s_.Name == s.Name)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            s.CurrDir = Sorter.CurrDir;
                            SortNode thenby0;
                            // Append extends _result with this entry's sort in the sorter's
                            // direction. The SortNode output is not used, and a failure returns
                            // null with suc false.
                            s.Node.Append(ref _result, Sorter.Ascending, out thenby0, out suc);
                            if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfile, bool>> pred = null;
                Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> pred1 = null;

                // The parameter choice lets a sequence predicate built on __d be ANDed with
                // _currFilter.Body in one lambda, since both then refer to the same
                // ParameterExpression.
                ParameterExpression __d = _currFilter != null ? _currFilter.Parameters[0] :
                    ((curr_lambda_para == null) ?
                            (curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d")) : curr_lambda_para);
                //global condition
                IExpressionNode seqPreds = GenSeqPredicates(cntx, lastItem, this._keys, __d, out pred, out pred0, out suc);

                if (!suc) return null;

                // When both a sequence predicate and a current filter exist, the expression form
                // becomes one AndAlso lambda and the delegate form becomes pred1. When only the
                // current filter exists, both forms are taken from it directly.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserProfile, bool>>(
                                    Expression.AndAlso(
                                        pred.Body, _currFilter.Body),
                                    __d);
                        pred1 = (d) => (pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // IQueryable results receive the expression so the provider can translate it.
                    // In-memory sequences use the combined delegate pred1 when it was built, and
                    // pred0 otherwise.
                    if (_result is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)_result).Where(pred);
                    else
                        _result = _result.Where(pred1 != null ? pred1 : pred0);
                }

                return _result;
            }
        }
        #endregion QueryFromID
        #region QueryFromPropName
        // 
        // Query the objects sorted (orderby) by PropName.
        //
        public class QueryFromPropName : QueryProvider
        {
            /// <summary>
            /// Orders by PropName, with the same then-by, predicate and Where steps as QueryFromID.
            /// </summary>
            public QueryFromPropName(string[] keys)
            {
                this._keys = keys;
            }

            /// <summary>
            /// Shares the keys array with the copy. The filter state set by InitQuery is not
            /// copied.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                var retVal = new QueryFromPropName(this._keys);
                retVal.p = this.p;
                retVal._keys = this._keys;
                return retVal;
            }

            // thenby, sort by the specified keys
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
                IEnumerable<UserProfile> _result = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    // The cast keeps the sort in the query provider when Source is an IQueryable.
                    // Otherwise the sort runs in memory.
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderBy(d => d.PropName);
                    else
                        _result = this.Source.OrderBy(d => d.PropName);
                }
                else
                {
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderByDescending(d => d.PropName);
                    else
                        _result = this.Source.OrderByDescending(d => d.PropName);
                }

                //CurrThenBy: Not Recommended to apply ThenBys in this manner
                if (Sorter.CurrThenBy != null)
                {
                    // Any failure in the then-by or predicate steps below returns null and leaves
                    // suc false.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref _result, out suc);
                    if (!suc) return null;
                }

                //Then by condition
                //ThenBys with _keys
                if (_keys != null && _keys.Length > 0)
                {
                    var thenbys = Sorter.ThenBys;
                    var existKeySeqs = thenbys.Where(d => (_keys.Contains(d.Name)));
                    var fpath = Sorter.ForwardPath;

                    foreach (var s in existKeySeqs)
                    {
                        // Skips entity-access entries and entries that follow one, as well as
                        // names already on the forward path.
                        if (s.IsEntityAccess || (s.PrevBy != null && s.PrevBy.IsEntityAccess))
                            continue;

                        bool found = false;
                        foreach (var s_ in fpath)
                        {
                            if (s_.Name == s.Name)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            s.CurrDir = Sorter.CurrDir;
                            SortNode thenby0;
                            s.Node.Append(ref _result, Sorter.Ascending, out thenby0, out suc);
                            if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfile, bool>> pred = null;
                Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> pred1 = null;

                // The parameter comes from _currFilter when there is one, so the AndAlso further
                // down has one parameter.
                ParameterExpression __d = _currFilter != null ? _currFilter.Parameters[0] :
                    ((curr_lambda_para == null) ?
                            (curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d")) : curr_lambda_para);
                //global condition
                IExpressionNode seqPreds = GenSeqPredicates(cntx, lastItem, this._keys, __d, out pred, out pred0, out suc);

                if (!suc) return null;

                // A combined predicate uses both forms: pred holds the expression and pred1 the
                // delegate. Otherwise pred and pred0 come from the current filter.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserProfile, bool>>(
                                    Expression.AndAlso(
                                        pred.Body, _currFilter.Body),
                                    __d);
                        pred1 = (d) => (pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // Where takes the expression on IQueryable and the delegate otherwise.
                    if (_result is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)_result).Where(pred);
                    else
                        _result = _result.Where(pred1 != null ? pred1 : pred0);
                }

                return _result;
            }
        }
        #endregion QueryFromPropName
        #region QueryFromLastAccessTime
        // 
        // Query the objects sorted (orderby) by LastAccessTime.
        //
        public class QueryFromLastAccessTime : QueryProvider
        {
            /// <summary>
            /// Orders by LastAccessTime; the then-by and filter steps match QueryFromID.
            /// </summary>
            public QueryFromLastAccessTime(string[] keys)
            {
                this._keys = keys;
            }

            /// <summary>
            /// Only p and the shared keys array go to the copy.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                var retVal = new QueryFromLastAccessTime(this._keys);
                retVal.p = this.p;
                retVal._keys = this._keys;
                return retVal;
            }

            // thenby, sort by the specified keys
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
                IEnumerable<UserProfile> _result = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    // The cast to IQueryable keeps OrderBy in the provider instead of in memory.
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderBy(d => d.LastAccessTime);
                    else
                        _result = this.Source.OrderBy(d => d.LastAccessTime);
                }
                else
                {
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderByDescending(d => d.LastAccessTime);
                    else
                        _result = this.Source.OrderByDescending(d => d.LastAccessTime);
                }

                //CurrThenBy: Not Recommended to apply ThenBys in this manner
                if (Sorter.CurrThenBy != null)
                {
                    // The current then-by is applied before the key-selected then-bys, so it ranks
                    // directly after LastAccessTime.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref _result, out suc);
                    if (!suc) return null;
                }

                //Then by condition
                //ThenBys with _keys
                if (_keys != null && _keys.Length > 0)
                {
                    var thenbys = Sorter.ThenBys;
                    var existKeySeqs = thenbys.Where(d => (_keys.Contains(d.Name)));
                    var fpath = Sorter.ForwardPath;

                    foreach (var s in existKeySeqs)
                    {
                        // The same skip rules apply as in the other providers.
                        if (s.IsEntityAccess || (s.PrevBy != null && s.PrevBy.IsEntityAccess))
                            continue;

                        bool found = false;
                        foreach (var s_ in fpath)
                        {
                            if (s_.Name == s.Name)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            s.CurrDir = Sorter.CurrDir;
                            SortNode thenby0;
                            // Each appended sort uses Sorter.Ascending for its direction, after
                            // CurrDir has been set from the sorter.
                            s.Node.Append(ref _result, Sorter.Ascending, out thenby0, out suc);
                            if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfile, bool>> pred = null;
                Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> pred1 = null;

                // The shared parameter lets pred.Body and _currFilter.Body combine in one lambda.
                ParameterExpression __d = _currFilter != null ? _currFilter.Parameters[0] :
                    ((curr_lambda_para == null) ?
                            (curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d")) : curr_lambda_para);
                //global condition
                IExpressionNode seqPreds = GenSeqPredicates(cntx, lastItem, this._keys, __d, out pred, out pred0, out suc);

                if (!suc) return null;

                // pred1 is set only when both predicates exist. Otherwise pred0 alone is used on
                // the in-memory path.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserProfile, bool>>(
                                    Expression.AndAlso(
                                        pred.Body, _currFilter.Body),
                                    __d);
                        pred1 = (d) => (pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // The expression is applied on IQueryable results and a delegate on in-memory
                    // ones.
                    if (_result is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)_result).Where(pred);
                    else
                        _result = _result.Where(pred1 != null ? pred1 : pred0);
                }

                return _result;
            }
        }
        #endregion QueryFromLastAccessTime
        #region QueryFromLastUpdateTime
        // 
        // Query the objects sorted (orderby) by LastUpdateTime.
        //
        public partial class QueryFromLastUpdateTime : QueryProvider
        {
            /// <summary>
            /// Orders by LastUpdateTime. The class is partial, so more of its members may be
            /// declared elsewhere.
            /// </summary>
            public QueryFromLastUpdateTime(string[] keys)
            {
                this._keys = keys;
            }

            /// <summary>
            /// The copy keeps p and the same keys array reference.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                var retVal = new QueryFromLastUpdateTime(this._keys);
                retVal.p = this.p;
                retVal._keys = this._keys;
                return retVal;
            }

            // thenby, sort by the specified keys
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
                IEnumerable<UserProfile> _result = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    // Casting Source selects Queryable.OrderBy, so the sort stays translatable.
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderBy(d => d.LastUpdateTime);
                    else
                        _result = this.Source.OrderBy(d => d.LastUpdateTime);
                }
                else
                {
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderByDescending(d => d.LastUpdateTime);
                    else
                        _result = this.Source.OrderByDescending(d => d.LastUpdateTime);
                }

                //CurrThenBy: Not Recommended to apply ThenBys in this manner
                if (Sorter.CurrThenBy != null)
                {
                    // Returns null with suc false if the current then-by cannot be applied.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref _result, out suc);
                    if (!suc) return null;
                }

                //Then by condition
                //ThenBys with _keys
                if (_keys != null && _keys.Length > 0)
                {
                    var thenbys = Sorter.ThenBys;
                    var existKeySeqs = thenbys.Where(d => (_keys.Contains(d.Name)));
                    var fpath = Sorter.ForwardPath;

                    foreach (var s in existKeySeqs)
                    {
                        // Entity-access entries, entries following one, and names already on the
                        // forward path are not appended.
                        if (s.IsEntityAccess || (s.PrevBy != null && s.PrevBy.IsEntityAccess))
                            continue;

                        bool found = false;
                        foreach (var s_ in fpath)
                        {
                            if (s_.Name == s.Name)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            s.CurrDir = Sorter.CurrDir;
                            SortNode thenby0;
                            // A failed Append stops the build with a null result.
                            s.Node.Append(ref _result, Sorter.Ascending, out thenby0, out suc);
                            if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfile, bool>> pred = null;
                Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> pred1 = null;

                // The parameter is reused from _currFilter, or else from curr_lambda_para, which
                // is created once per instance.
                ParameterExpression __d = _currFilter != null ? _currFilter.Parameters[0] :
                    ((curr_lambda_para == null) ?
                            (curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d")) : curr_lambda_para);
                //global condition
                IExpressionNode seqPreds = GenSeqPredicates(cntx, lastItem, this._keys, __d, out pred, out pred0, out suc);

                if (!suc) return null;

                // Combines the sequence predicate and the current filter in both expression and
                // delegate forms.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserProfile, bool>>(
                                    Expression.AndAlso(
                                        pred.Body, _currFilter.Body),
                                    __d);
                        pred1 = (d) => (pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // Only one of the two Where overloads runs, chosen by whether _result is still
                    // an IQueryable.
                    if (_result is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)_result).Where(pred);
                    else
                        _result = _result.Where(pred1 != null ? pred1 : pred0);
                }

                return _result;
            }
        }
        #endregion QueryFromLastUpdateTime
        #region QueryFromValueMimeType
        // 
        // Query the objects sorted (orderby) by ValueMimeType.
        //
        public class QueryFromValueMimeType : QueryProvider
        {
            /// <summary>
            /// Orders by ValueMimeType, then applies the same then-by and filter steps as
            /// QueryFromID.
            /// </summary>
            public QueryFromValueMimeType(string[] keys)
            {
                this._keys = keys;
            }

            /// <summary>
            /// The copy keeps p and shares the keys array.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                var retVal = new QueryFromValueMimeType(this._keys);
                retVal.p = this.p;
                retVal._keys = this._keys;
                return retVal;
            }

            // thenby, sort by the specified keys
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
                IEnumerable<UserProfile> _result = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    // The IQueryable cast keeps the ordering on the provider side.
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderBy(d => d.ValueMimeType);
                    else
                        _result = this.Source.OrderBy(d => d.ValueMimeType);
                }
                else
                {
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderByDescending(d => d.ValueMimeType);
                    else
                        _result = this.Source.OrderByDescending(d => d.ValueMimeType);
                }

                //CurrThenBy: Not Recommended to apply ThenBys in this manner
                if (Sorter.CurrThenBy != null)
                {
                    // The current then-by is applied first, and a failure ends the build.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref _result, out suc);
                    if (!suc) return null;
                }

                //Then by condition
                //ThenBys with _keys
                if (_keys != null && _keys.Length > 0)
                {
                    var thenbys = Sorter.ThenBys;
                    var existKeySeqs = thenbys.Where(d => (_keys.Contains(d.Name)));
                    var fpath = Sorter.ForwardPath;

                    foreach (var s in existKeySeqs)
                    {
                        // The same exclusions apply before appending a key-selected then-by.
                        if (s.IsEntityAccess || (s.PrevBy != null && s.PrevBy.IsEntityAccess))
                            continue;

                        bool found = false;
                        foreach (var s_ in fpath)
                        {
                            if (s_.Name == s.Name)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            s.CurrDir = Sorter.CurrDir;
                            SortNode thenby0;
                            // Appends the sort in the sorter's direction; failure returns null.
                            s.Node.Append(ref _result, Sorter.Ascending, out thenby0, out suc);
                            if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfile, bool>> pred = null;
                Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> pred1 = null;

                // One parameter object serves the sequence predicate and the current filter.
                ParameterExpression __d = _currFilter != null ? _currFilter.Parameters[0] :
                    ((curr_lambda_para == null) ?
                            (curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d")) : curr_lambda_para);
                //global condition
                IExpressionNode seqPreds = GenSeqPredicates(cntx, lastItem, this._keys, __d, out pred, out pred0, out suc);

                if (!suc) return null;

                // With both predicates present, AND them in both forms; with only the filter
                // present, use it as is.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserProfile, bool>>(
                                    Expression.AndAlso(
                                        pred.Body, _currFilter.Body),
                                    __d);
                        pred1 = (d) => (pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // IQueryable results get the expression; other sequences get pred1 or pred0.
                    if (_result is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)_result).Where(pred);
                    else
                        _result = _result.Where(pred1 != null ? pred1 : pred0);
                }

                return _result;
            }
        }
        #endregion QueryFromValueMimeType
        #region QueryFromApplicationID
        // 
        // Query the objects sorted (orderby) by ApplicationID.
        //
        public class QueryFromApplicationID : QueryProvider
        {
            /// <summary>
            /// Orders by ApplicationID, with the then-by and filter steps shared with QueryFromID.
            /// </summary>
            public QueryFromApplicationID(string[] keys)
            {
                this._keys = keys;
            }

            /// <summary>
            /// Copies p and the keys array reference into the new provider.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                var retVal = new QueryFromApplicationID(this._keys);
                retVal.p = this.p;
                retVal._keys = this._keys;
                return retVal;
            }

            // thenby, sort by the specified keys
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
                IEnumerable<UserProfile> _result = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    // The cast picks Queryable.OrderBy so the sort is translated by the provider.
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderBy(d => d.ApplicationID);
                    else
                        _result = this.Source.OrderBy(d => d.ApplicationID);
                }
                else
                {
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderByDescending(d => d.ApplicationID);
                    else
                        _result = this.Source.OrderByDescending(d => d.ApplicationID);
                }

                //CurrThenBy: Not Recommended to apply ThenBys in this manner
                if (Sorter.CurrThenBy != null)
                {
                    // A failed current then-by makes the method return null.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref _result, out suc);
                    if (!suc) return null;
                }

                //Then by condition
                //ThenBys with _keys
                if (_keys != null && _keys.Length > 0)
                {
                    var thenbys = Sorter.ThenBys;
                    var existKeySeqs = thenbys.Where(d => (_keys.Contains(d.Name)));
                    var fpath = Sorter.ForwardPath;

                    foreach (var s in existKeySeqs)
                    {
                        // Skips entity-access entries, entries that follow one, and names already
                        // on the forward path.
                        if (s.IsEntityAccess || (s.PrevBy != null && s.PrevBy.IsEntityAccess))
                            continue;

                        bool found = false;
                        foreach (var s_ in fpath)
                        {
                            if (s_.Name == s.Name)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            s.CurrDir = Sorter.CurrDir;
                            SortNode thenby0;
                            // Appends the sort in the sorter's direction and stops on failure.
                            s.Node.Append(ref _result, Sorter.Ascending, out thenby0, out suc);
                            if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfile, bool>> pred = null;
                Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> pred1 = null;

                // The parameter is taken from the current filter when one exists, so the lambdas
                // can be combined.
                ParameterExpression __d = _currFilter != null ? _currFilter.Parameters[0] :
                    ((curr_lambda_para == null) ?
                            (curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d")) : curr_lambda_para);
                //global condition
                IExpressionNode seqPreds = GenSeqPredicates(cntx, lastItem, this._keys, __d, out pred, out pred0, out suc);

                if (!suc) return null;

                // Merges the sequence predicate with the current filter, or falls back to the
                // filter alone.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserProfile, bool>>(
                                    Expression.AndAlso(
                                        pred.Body, _currFilter.Body),
                                    __d);
                        pred1 = (d) => (pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // The filter is applied as an expression for IQueryable and as a delegate
                    // otherwise.
                    if (_result is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)_result).Where(pred);
                    else
                        _result = _result.Where(pred1 != null ? pred1 : pred0);
                }

                return _result;
            }
        }
        #endregion QueryFromApplicationID
        #region QueryFromTypeID
        // 
        // Query the objects sorted (orderby) by TypeID.
        //
        public class QueryFromTypeID : QueryProvider
        {
            /// <summary>
            /// Orders by TypeID, followed by the same then-by and filter steps as QueryFromID.
            /// </summary>
            public QueryFromTypeID(string[] keys)
            {
                this._keys = keys;
            }

            /// <summary>
            /// The copy receives p and shares the keys array.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                var retVal = new QueryFromTypeID(this._keys);
                retVal.p = this.p;
                retVal._keys = this._keys;
                return retVal;
            }

            // thenby, sort by the specified keys
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
                IEnumerable<UserProfile> _result = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    // The IQueryable cast keeps the TypeID ordering in the provider's query.
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderBy(d => d.TypeID);
                    else
                        _result = this.Source.OrderBy(d => d.TypeID);
                }
                else
                {
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderByDescending(d => d.TypeID);
                    else
                        _result = this.Source.OrderByDescending(d => d.TypeID);
                }

                //CurrThenBy: Not Recommended to apply ThenBys in this manner
                if (Sorter.CurrThenBy != null)
                {
                    // If the current then-by fails, the method returns null with suc false.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref _result, out suc);
                    if (!suc) return null;
                }

                //Then by condition
                //ThenBys with _keys
                if (_keys != null && _keys.Length > 0)
                {
                    var thenbys = Sorter.ThenBys;
                    var existKeySeqs = thenbys.Where(d => (_keys.Contains(d.Name)));
                    var fpath = Sorter.ForwardPath;

                    foreach (var s in existKeySeqs)
                    {
                        // The same three exclusions apply before a key-selected sort is appended.
                        if (s.IsEntityAccess || (s.PrevBy != null && s.PrevBy.IsEntityAccess))
                            continue;

                        bool found = false;
                        foreach (var s_ in fpath)
                        {
                            if (s_.Name == s.Name)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            s.CurrDir = Sorter.CurrDir;
                            SortNode thenby0;
                            // Each appended sort follows the sorter's direction; failure returns
                            // null.
                            s.Node.Append(ref _result, Sorter.Ascending, out thenby0, out suc);
                            if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfile, bool>> pred = null;
                Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> pred1 = null;

                // Using one shared parameter keeps the combined AndAlso lambda valid.
                ParameterExpression __d = _currFilter != null ? _currFilter.Parameters[0] :
                    ((curr_lambda_para == null) ?
                            (curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d")) : curr_lambda_para);
                //global condition
                IExpressionNode seqPreds = GenSeqPredicates(cntx, lastItem, this._keys, __d, out pred, out pred0, out suc);

                if (!suc) return null;

                // AND the sequence predicate with the current filter, or use the filter by itself.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserProfile, bool>>(
                                    Expression.AndAlso(
                                        pred.Body, _currFilter.Body),
                                    __d);
                        pred1 = (d) => (pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // The expression goes to IQueryable results and the delegate to in-memory
                    // ones.
                    if (_result is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)_result).Where(pred);
                    else
                        _result = _result.Where(pred1 != null ? pred1 : pred0);
                }

                return _result;
            }
        }
        #endregion QueryFromTypeID
        #region QueryFromUserID
        // 
        // Query the objects sorted (orderby) by UserID.
        //
        public class QueryFromUserID : QueryProvider
        {
            /// <summary>
            /// Orders by UserID, then applies the then-by and filter steps common to all the
            /// providers.
            /// </summary>
            public QueryFromUserID(string[] keys)
            {
                this._keys = keys;
            }

            /// <summary>
            /// Only p and the shared keys array go to the copy.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                var retVal = new QueryFromUserID(this._keys);
                retVal.p = this.p;
                retVal._keys = this._keys;
                return retVal;
            }

            // thenby, sort by the specified keys
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
                IEnumerable<UserProfile> _result = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    // The cast keeps the UserID sort inside the IQueryable provider.
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderBy(d => d.UserID);
                    else
                        _result = this.Source.OrderBy(d => d.UserID);
                }
                else
                {
                    if (this.Source is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)this.Source).OrderByDescending(d => d.UserID);
                    else
                        _result = this.Source.OrderByDescending(d => d.UserID);
                }

                //CurrThenBy: Not Recommended to apply ThenBys in this manner
                if (Sorter.CurrThenBy != null)
                {
                    // A failed current then-by ends the build with a null result.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref _result, out suc);
                    if (!suc) return null;
                }

                //Then by condition
                //ThenBys with _keys
                if (_keys != null && _keys.Length > 0)
                {
                    var thenbys = Sorter.ThenBys;
                    var existKeySeqs = thenbys.Where(d => (_keys.Contains(d.Name)));
                    var fpath = Sorter.ForwardPath;

                    foreach (var s in existKeySeqs)
                    {
                        // Entity-access entries, entries that follow one, and names already on the
                        // forward path are skipped.
                        if (s.IsEntityAccess || (s.PrevBy != null && s.PrevBy.IsEntityAccess))
                            continue;

                        bool found = false;
                        foreach (var s_ in fpath)
                        {
                            if (s_.Name == s.Name)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            s.CurrDir = Sorter.CurrDir;
                            SortNode thenby0;
                            // Appends each remaining sort in the sorter's direction and stops on
                            // failure.
                            s.Node.Append(ref _result, Sorter.Ascending, out thenby0, out suc);
                            if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfile, bool>> pred = null;
                Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> pred1 = null;

                // The parameter is shared with _currFilter so the two bodies can form one lambda.
                ParameterExpression __d = _currFilter != null ? _currFilter.Parameters[0] :
                    ((curr_lambda_para == null) ?
                            (curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d")) : curr_lambda_para);
                //global condition
                IExpressionNode seqPreds = GenSeqPredicates(cntx, lastItem, this._keys, __d, out pred, out pred0, out suc);

                if (!suc) return null;

                // Builds both the expression and delegate forms of the combined predicate, or
                // takes the current filter alone.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserProfile, bool>>(
                                    Expression.AndAlso(
                                        pred.Body, _currFilter.Body),
                                    __d);
                        pred1 = (d) => (pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // IQueryable results are filtered by the expression, and other sequences by
                    // pred1 or pred0.
                    if (_result is IQueryable<UserProfile>)
                        _result = ((IQueryable<UserProfile>)_result).Where(pred);
                    else
                        _result = _result.Where(pred1 != null ? pred1 : pred0);
                }

                return _result;
            }
        }
        #endregion QueryFromUserID
    }
    #endregion UserProfile

}
