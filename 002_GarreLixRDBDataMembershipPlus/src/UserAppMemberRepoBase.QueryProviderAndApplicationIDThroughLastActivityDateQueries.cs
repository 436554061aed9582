/*
 * Builds ordered and filtered sequences of UserAppMember records, either as LINQ queries over
 * Source or as an SQL query expression. Each QueryFrom* class orders by one property and then adds
 * the sorter's then-by key columns. It then narrows the result with the predicate GenSeqPredicates
 * builds from lastItem and the keys, combined with the current filter. QueryProvider keeps static
 * state shared by every instance and subclass: a global filter set through InitGlobalFilter, and a
 * cache of compiled per-query filters that InitQuery fills. Call InitGlobalFilter before
 * InitQuery, because changing the global filter clears the cache. Call InitQuery before GenQuery
 * or RepoSqlQuery, since both read the filter fields it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GarreLix.RDB;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	// class UserAppMember
	
	public abstract partial class UserAppMemberRepoBase : IJointSet
	{
		#region Sequence Query

		public abstract partial class QueryProvider : QueryProviderBase
		{
            #region ctor, fields
            /// <summary>
            /// Used as the cache key when InitQuery receives a null expression, because a
            /// Dictionary key cannot be null; all null-filter queries share this one entry.
            /// </summary>
            static IExpressionNode _nullExprKey = new UserAppMemberFilter();
            /// <summary>
            /// Cache of built filters, static and so shared by every provider instance and
            /// subclass, keyed by expression node. Each value is a three-item list: [0] the
            /// expression filter, [1] the filter code string, [2] the compiled delegate. InitQuery
            /// reads it back by these indexes. All access goes through lock (Predicates).
            /// </summary>
            protected static Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates = new Dictionary<IExpressionNode, System.Collections.ArrayList>();
            protected static Dictionary<string, System.Collections.ArrayList> SeqFilters = new Dictionary<string, System.Collections.ArrayList>();

            /// <summary>
            /// Global filter that InitQuery folds into every per-query filter; InitGlobalFilter
            /// sets it, and its parameter is reused so combined bodies share one
            /// ParameterExpression.
            /// </summary>
            protected static System.Linq.Expressions.Expression<System.Func<UserAppMember, bool>> BuildinFilter = null;
            /// <summary>
            /// Compiled form of BuildinFilter, rebuilt each time BuildinFilter changes and reset to
            /// null with it.
            /// </summary>
            protected static System.Func<UserAppMember, bool> BuildinFilter0 = null;
            #endregion
            /// <summary>
            /// Follows the dot-separated Path from item by reflection and returns the object
            /// reached as a UserAppMember, or null if it is of another type. A blank Path returns
            /// item itself. With last set, only the final segment is read, straight from item.
            /// Example: Path "A.B." is trimmed to "A.B" and split into ["A","B"]; last=true reads
            /// item.B, and last=false reads item.A.B. A segment naming no public property makes
            /// GetProperty return null, so the following GetValue call throws.
            /// </summary>
            protected UserAppMember GetItem(object item, bool last)
            {
                if (Path.Trim() == "") return item as UserAppMember;

                // The trailing-dot trim keeps Split from producing an empty last segment, which
                // would look up a property with an empty name.
                string[] plist = Path.TrimEnd('.').Split('.');
                object obj = item;
                if (last)
                {
                    var p2 = obj.GetType().GetProperty(plist[plist.Length - 1]);
                    obj = p2.GetValue(obj, null);
                }
                else
                {
                    for (int i = 0; i < plist.Length; i++)
                    {
                        var prop = obj.GetType().GetProperty(plist[i]);
                        obj = prop.GetValue(obj, null);
                    }
                }
                return obj as UserAppMember;
            }

            /// <summary>
            /// Uses the cached filter for this expression if one exists, rather than forcing a
            /// rebuild.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr) { InitQuery(pexpr, false); }
		    /// <summary>
		    /// Sets _currFilter, _currFilter0, FilterExprCode and CurrFilterExpr for the given
		    /// expression, either from the cache or by building and storing a new entry. With
		    /// refresh true, the entry is always rebuilt and overwrites any cached one, so a
		    /// changed global filter or expression is picked up.
		    /// </summary>
		    public void InitQuery(IExpressionNode pexpr, bool refresh)
		    {
                LocalFilterExpr = pexpr;
                var key = pexpr != null ? pexpr : _nullExprKey;
                System.Collections.ArrayList Filters;
                // This lock has no braces, so its body is the whole if/else that follows: the
                // lookup, the build and the insert run as one unit.
                lock (Predicates)
                if (refresh || !Predicates.TryGetValue(key, out Filters))
                {
                    Filters = new System.Collections.ArrayList();
                    System.Linq.Expressions.Expression<System.Func<UserAppMember, bool>> FilterExpr;
                    if (pexpr != null)
                    {
                        // When a global filter exists, the per-query lambda has to be built on
                        // that filter's own parameter. The two bodies are joined with AndAlso
                        // under one lambda, and a second parameter object would be left unbound in
                        // the result.
                        System.Linq.Expressions.ParameterExpression d = BuildinFilter == null ? System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : BuildinFilter.Parameters[0];
                        // Output also writes FilterExprCode (an instance field), which is then
                        // stored as item [1] of the cache entry.
                        var bexpr = pexpr.Output(d, out FilterExprCode);
                        FilterExpr = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(bexpr, d);
                    }
                    else
                        FilterExpr = null;
                    // Three cases: with no global filter, the query filter is used alone, and it
                    // may be null; with both filters, they are combined; with only the global
                    // filter, it is used alone.
                    if (BuildinFilter == null)
                    {
                        _currFilter = FilterExpr;
                        _currFilter0 = _currFilter == null ? null : _currFilter.Compile();
                    }
                    else if (FilterExpr != null)
                    {
                        var d = BuildinFilter.Parameters[0];
                        // Builds (!d.IsRecorded || global) && query, so records whose IsRecorded
                        // is false skip the global filter and only the query filter applies.
                        // Example: IsRecorded=false gives true || global, which is true, so only
                        // the query filter decides.
                        var bindingExpr = System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.PropertyOrField(d, "IsRecorded"));
                        var body = System.Linq.Expressions.Expression.OrElse(bindingExpr, BuildinFilter.Body);
                        _currFilter = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(System.Linq.Expressions.Expression.AndAlso(body, FilterExpr.Body), d);
                        _currFilter0 = _currFilter.Compile();
                    }
                    else
                    {
                        // Same IsRecorded bypass as above, but with no query filter the result is
                        // just !d.IsRecorded || global.
                        var d = BuildinFilter.Parameters[0];
                        var bindingExpr = System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.PropertyOrField(d, "IsRecorded"));
                        var body = System.Linq.Expressions.Expression.OrElse(bindingExpr, BuildinFilter.Body);
                        _currFilter = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(body, d);
                        _currFilter0 = _currFilter.Compile();
                    }
                        
                    // The order of these three Adds must match the indexes read in the cache-hit
                    // branch below.
                    Filters.Add(_currFilter);
                    Filters.Add(FilterExprCode);
                    Filters.Add(_currFilter0);

                    // Without refresh the key is known to be missing (TryGetValue failed), so Add
                    // cannot hit a duplicate. With refresh the key may already exist and is
                    // overwritten instead.
                    if (!refresh || !Predicates.ContainsKey(key))
                        Predicates.Add(key, Filters);
                    else
                        Predicates[key] = Filters;
                }
                else
                {
                    // Cache hit: the three stored items are restored, so the filter is neither
                    // rebuilt nor recompiled.
                    _currFilter = Filters[0] as System.Linq.Expressions.Expression<System.Func<UserAppMember, bool>>;
                    FilterExprCode = Filters[1] as string;
                    _currFilter0 = Filters[2] as System.Func<UserAppMember, bool>;
                }
                // Kept for RepoSqlQuery, which renders this node to SQL text; it is null when no
                // query filter was given.
                CurrFilterExpr = pexpr;
            }
            /// <summary>
            /// Static; it affects every provider that calls InitQuery afterwards. Repeated calls
            /// are cumulative: each new expression is ANDed onto the existing global filter. It
            /// returns the code string that Output produced for the new expression.
            /// </summary>
            public static string InitGlobalFilter(IExpressionNode pexpr)
            {
                // Passing null resets the global filter to none, clears the cache,
                // and returns an empty code string.
                if (pexpr == null)
                {
                    if (Predicates != null)
                        lock (Predicates) Predicates.Clear();
                    BuildinFilter = null;
                    BuildinFilter0 = null;
                    return "";
                }
                // Every cached entry was built with the previous global filter folded in, so the
                // whole cache is dropped and InitQuery rebuilds entries on demand.
                if (Predicates != null)
                    lock (Predicates) Predicates.Clear();
                string FilterExprCode;
                if (BuildinFilter == null)
                {
                    // First global filter: a fresh parameter named "d" becomes the parameter that
                    // later filters must reuse.
                    var d = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d");
                    var bindingExpr = pexpr.Output(d, true, out FilterExprCode);
                    BuildinFilter = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(bindingExpr, d);
                    BuildinFilter0 = BuildinFilter.Compile();
                }
                else
                {
                    // Later calls reuse the existing parameter so the old and new bodies can share
                    // one lambda. Example: a first call with A gives d => A, and a second call
                    // with B gives d => A && B.
                    var d = BuildinFilter.Parameters[0];
                    var bindingExpr = pexpr.Output(d, true, out FilterExprCode);
                    var body = System.Linq.Expressions.Expression.AndAlso(BuildinFilter.Body, bindingExpr);
                    BuildinFilter = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(body, d);
                    BuildinFilter0 = BuildinFilter.Compile();
                }
                return FilterExprCode;
            }
            /// <summary>
            /// Drops one cached filter; the next InitQuery with the same key builds and caches it
            /// again.
            /// </summary>
            public void RemoveFilter(IExpressionNode key)
            {
                lock (Predicates) Predicates.Remove(key);
            }

            /// <summary>
            /// Builds the SQL form of the query. The sorter and the key columns give the order
            /// clause, and the filter clause joins the sequence predicate for lastItem, the current
            /// filter and the context filter for "UserAppMember". Joins collects the table
            /// references these parts need. When GenSeqPredicates reports failure, suc is false and
            /// null is returned.
            /// </summary>
            public SqlQueryExpr RepoSqlQuery(CallContext cntx, UserAppMemberRepoBase repo, IRepoSpecs rspecs, UserAppMember lastItem, out bool suc, out SetRefTree joins)
            {
                // The key-name array is derived once from _skeys when it was not supplied, so
                // later calls reuse it.
                if (_keys == null && _skeys != null)
                {
                    var keylist = new List<String>();
                    foreach (var t in _skeys)
                        keylist.Add(t.Name);
                    _keys = keylist.ToArray();
                }
                suc = true;
                var qexpr = new SqlQueryExpr();
                joins = new SetRefTree();
                // The sorter writes its own ordering first, so the key columns below come after it
                // in the order clause.
                Sorter.ToSql(cntx, rspecs, qexpr, joins);
                if (_keys != null && _keys.Length > 0)
                {
                    // Only then-by columns whose names appear in _keys are added. Columns that are
                    // entity accesses, or that follow one, are skipped, and so are columns on the
                    // sorter's forward path.
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var paths = Sorter.ForwardPath;
                    foreach (var d in cols)
                    {
                        if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess))
                            continue;
                        bool skip = false;
                        foreach (var t in paths)
                        {
                            if (t.Name == d.Name)
                            {
                                skip = true;   // ignore forward paths
                                break;
                            }
                        }
                        if (skip == false)
                        {
                            // Each key column takes the sorter's current direction, so all extra
                            // columns sort the same way as the primary one.
                            d.CurrDir = Sorter.CurrDir;
                            d.ToSql(cntx, rspecs, qexpr, joins);
                        }
                    }
                }

                var pred = default(System.Linq.Expressions.Expression<Func<UserAppMember, bool>>);
                var pred0 = default(System.Func<UserAppMember, bool>);
                // Uses the current filter's parameter if there is one. Otherwise it creates one
                // lazily and keeps it in curr_lambda_para, so repeated calls reuse the same
                // parameter object.
                System.Linq.Expressions.ParameterExpression d1 = _currFilter == null ? curr_lambda_para == null ? curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : curr_lambda_para : _currFilter.Parameters[0];
                // Only the returned predicate node is used here; the expression and delegate
                // outputs serve the LINQ path in GenQuery.
                IExpressionNode astPred = GenSeqPredicates(cntx, lastItem, _keys, d1, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                if (astPred != null)
                {
                    var sqlpred = new SqlQueryExpr();
                    // The sequence predicate is written straight into qexpr, so its text comes
                    // first in FilterExpr. Each ToSql call overwrites FilterExprCode, and the last
                    // call's value is what remains.
                    astPred.ToSql(cntx, rspecs, qexpr, joins, lastItem, false, out FilterExprCode);

                    if (CurrFilterExpr != null)
                    {
                        sqlpred = new SqlQueryExpr();
                        // The current filter is rendered into a separate expression so it can be
                        // wrapped. Example: sequence text "X > 5" and current text "Y = 1" give "(
                        // X > 5 ) And ( Y = 1 )".
                        CurrFilterExpr.ToSql(cntx, rspecs, sqlpred, joins, lastItem, false, out FilterExprCode);
                        qexpr.FilterExpr.Insert(0, "( ");
                        qexpr.FilterExpr.Append(" ) And ( " + sqlpred.FilterExpr + " )");
                    }
                    if (cntx.ContextFilterExpr("UserAppMember") != null && cntx.ContextFilterExpr("UserAppMember") is IExpressionNode)
                    {
                        var ctxnd = cntx.ContextFilterExpr("UserAppMember") as IExpressionNode;
                        sqlpred = new SqlQueryExpr();
                        ctxnd.ToSql(cntx, rspecs, sqlpred, joins, lastItem, false, out FilterExprCode);
                        // If the text is already wrapped by the current-filter step, the context
                        // filter is just appended, giving "( seq ) And ( cur ) And ( ctx )".
                        // Otherwise the sequence text is wrapped here first.
                        if (CurrFilterExpr != null)
                            qexpr.FilterExpr.Append(" And ( " + sqlpred.FilterExpr + " )");
                        else
                        {
                            qexpr.FilterExpr.Insert(0, "( ");
                            qexpr.FilterExpr.Append(" ) And ( " + sqlpred.FilterExpr + " )");
                        }
                    }
                }
                else if (CurrFilterExpr != null)
                {
                    // With no sequence predicate, the current filter goes straight into qexpr and
                    // is wrapped only if a context filter follows.
                    CurrFilterExpr.ToSql(cntx, rspecs, qexpr, joins, lastItem, false, out FilterExprCode);
                    if (cntx.ContextFilterExpr("UserAppMember") != null && cntx.ContextFilterExpr("UserAppMember") is IExpressionNode)
                    {
                        var ctxnd = cntx.ContextFilterExpr("UserAppMember") as IExpressionNode;
                        var sqlpred = new SqlQueryExpr();
                        ctxnd.ToSql(cntx, rspecs, sqlpred, joins, lastItem, false, out FilterExprCode);
                        qexpr.FilterExpr.Insert(0, "( ");
                        qexpr.FilterExpr.Append(" ) And ( " + sqlpred.FilterExpr + " )");
                    }
                }
                else if (cntx.ContextFilterExpr("UserAppMember") != null && cntx.ContextFilterExpr("UserAppMember") is IExpressionNode)
                {
                    // With neither a sequence predicate nor a current filter, the context filter
                    // alone forms the filter clause.
                    var ctxnd = cntx.ContextFilterExpr("UserAppMember") as IExpressionNode;
                    ctxnd.ToSql(cntx, rspecs, qexpr, joins, lastItem, false, out FilterExprCode);
                }
                return qexpr;
            }
		}

		
        /// <summary>
        /// LINQ query ordered first by ApplicationID. The QueryFrom* classes below repeat this
        /// pipeline and differ only in the property used for the first ordering.
        /// </summary>
        public class QueryFromApplicationID : QueryProvider
        {
            public QueryFromApplicationID(string[] keys) { _keys = keys;	}
			/// <summary>
			/// The copy carries over only p and the key array, and it shares that same array
			/// instance rather than a copy of it.
			/// </summary>
			public override QueryGenerator CreateCopy() {	return new QueryFromApplicationID(_keys) { p = p, _keys = _keys };	}
            
            
			/// <summary>
			/// Applies the steps in order: the primary OrderBy, the sorter's current then-by, the
			/// remaining key columns, and finally a Where built from the sequence predicate and the
			/// current filter. Any failing step sets suc to false and returns null.
			/// </summary>
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
                IEnumerable<UserAppMember> qry;
                suc = true;
                if (Sorter.Ascending)
                {
                    // When Source is an IQueryable, its provider keeps the expression tree, so the
                    // query can still be translated. Otherwise ordering falls back to in-memory
                    // LINQ to Objects.
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderBy(d => d.ApplicationID);
                    else
                        qry = Source.OrderBy(d => d.ApplicationID);
                }
                else
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderByDescending(d => d.ApplicationID);
                    else
                        qry = Source.OrderByDescending(d => d.ApplicationID);
                }
                SortNode CurrSortNode;
                if (Sorter.CurrThenBy != null)
                {
                    // The sorter's current then-by ordering is applied to qry in place before the
                    // key columns are appended.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
                    if (suc == false)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    // Same column selection as in RepoSqlQuery: named keys only, skipping
                    // entity-access columns and forward-path columns.
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var paths = Sorter.ForwardPath;
                    foreach (var d in cols) 
                    {
                        if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess))
                            continue;
                        bool skip = false;
                        foreach (var t in paths)
                        {
                            if (t.Name == d.Name)
                            {
                                skip = true;   // ignore forward paths
                                break;
                            }
                        }
                        if (skip == false)
                        {
                            d.CurrDir = Sorter.CurrDir;
                            // Appends this column's ordering in the sorter's direction; a failure
                            // stops the whole query.
                            d.Node.Append(ref qry, Sorter.Ascending, out CurrSortNode, out suc);
                            if (suc == false)
                                return null;
                        }
                    }
                }

                var pred = default(System.Linq.Expressions.Expression<Func<UserAppMember, bool>>);
                Func<UserAppMember, bool> pred0 = null;
                // The parameter has to be the one in _currFilter, because the sequence predicate
                // built on it is ANDed with _currFilter.Body below under a single lambda.
                var d1 = _currFilter == null ? curr_lambda_para == null ? curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : curr_lambda_para : _currFilter.Parameters[0];
                GenSeqPredicates(cntx, lastItem, _keys, d1, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                Func<UserAppMember, bool> rpred0 = null;
                // When both exist, the expression is rebuilt as seq && current, and a matching
                // delegate is made for in-memory use. When only the current filter exists, it is
                // used alone. Otherwise the sequence predicate, which may be null, is left as it
                // is.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), d1);
                        // This lambda reads the field _currFilter0 only when the sequence is
                        // enumerated. Calling InitQuery on this instance before enumeration
                        // changes which filter the in-memory path applies.
                        rpred0 = (d) => { return pred0(d) && _currFilter0(d); };
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                
                if (pred != null)
                {
                    // Queryable sources get the expression tree so the provider can translate it.
                    // In-memory sources get the combined delegate when one was made, and otherwise
                    // the plain compiled predicate.
                    if (qry is IQueryable<UserAppMember>)
                        qry = (qry as IQueryable<UserAppMember>).AsQueryable().Where(pred);
                    else
                        qry = qry.Where(rpred0 == null ? pred0 : rpred0);
                }
                return qry;
			}
		}
		
        /// <summary>
        /// Same pipeline as QueryFromApplicationID, with UserID as the primary ordering property.
        /// </summary>
        public class QueryFromUserID : QueryProvider
        {
            public QueryFromUserID(string[] keys) { _keys = keys;	}
			/// <summary>
			/// The copy keeps only p and the shared key array, as in the other QueryFrom* classes.
			/// </summary>
			public override QueryGenerator CreateCopy() {	return new QueryFromUserID(_keys) { p = p, _keys = _keys };	}
            
            
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
                IEnumerable<UserAppMember> qry;
                suc = true;
                // Ascending and descending branches differ only in OrderBy versus
                // OrderByDescending on UserID, and both keep IQueryable sources composable.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderBy(d => d.UserID);
                    else
                        qry = Source.OrderBy(d => d.UserID);
                }
                else
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderByDescending(d => d.UserID);
                    else
                        qry = Source.OrderByDescending(d => d.UserID);
                }
                SortNode CurrSortNode;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
                    if (suc == false)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var paths = Sorter.ForwardPath;
                    foreach (var d in cols) 
                    {
                        if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess))
                            continue;
                        bool skip = false;
                        foreach (var t in paths)
                        {
                            if (t.Name == d.Name)
                            {
                                skip = true;   // ignore forward paths
                                break;
                            }
                        }
                        if (skip == false)
                        {
                            d.CurrDir = Sorter.CurrDir;
                            d.Node.Append(ref qry, Sorter.Ascending, out CurrSortNode, out suc);
                            if (suc == false)
                                return null;
                        }
                    }
                }

                var pred = default(System.Linq.Expressions.Expression<Func<UserAppMember, bool>>);
                Func<UserAppMember, bool> pred0 = null;
                // As elsewhere, this parameter must match the current filter's parameter for the
                // AndAlso combination below to form a valid lambda.
                var d1 = _currFilter == null ? curr_lambda_para == null ? curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : curr_lambda_para : _currFilter.Parameters[0];
                GenSeqPredicates(cntx, lastItem, _keys, d1, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                Func<UserAppMember, bool> rpred0 = null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), d1);
                        rpred0 = (d) => { return pred0(d) && _currFilter0(d); };
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                
                if (pred != null)
                {
                    // The expression goes to queryable sources and the delegate to in-memory ones,
                    // as in QueryFromApplicationID.
                    if (qry is IQueryable<UserAppMember>)
                        qry = (qry as IQueryable<UserAppMember>).AsQueryable().Where(pred);
                    else
                        qry = qry.Where(rpred0 == null ? pred0 : rpred0);
                }
                return qry;
			}
		}
		
        /// <summary>
        /// Same pipeline as QueryFromApplicationID, with Email as the primary ordering property.
        /// </summary>
        public class QueryFromEmail : QueryProvider
        {
            public QueryFromEmail(string[] keys) { _keys = keys;	}
			public override QueryGenerator CreateCopy() {	return new QueryFromEmail(_keys) { p = p, _keys = _keys };	}
            
            
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
                IEnumerable<UserAppMember> qry;
                suc = true;
                // The primary ordering is by Email in the sorter's direction; later key columns
                // break ties in that order.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderBy(d => d.Email);
                    else
                        qry = Source.OrderBy(d => d.Email);
                }
                else
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderByDescending(d => d.Email);
                    else
                        qry = Source.OrderByDescending(d => d.Email);
                }
                SortNode CurrSortNode;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
                    if (suc == false)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var paths = Sorter.ForwardPath;
                    foreach (var d in cols) 
                    {
                        if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess))
                            continue;
                        bool skip = false;
                        foreach (var t in paths)
                        {
                            if (t.Name == d.Name)
                            {
                                skip = true;   // ignore forward paths
                                break;
                            }
                        }
                        if (skip == false)
                        {
                            d.CurrDir = Sorter.CurrDir;
                            d.Node.Append(ref qry, Sorter.Ascending, out CurrSortNode, out suc);
                            if (suc == false)
                                return null;
                        }
                    }
                }

                var pred = default(System.Linq.Expressions.Expression<Func<UserAppMember, bool>>);
                Func<UserAppMember, bool> pred0 = null;
                var d1 = _currFilter == null ? curr_lambda_para == null ? curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : curr_lambda_para : _currFilter.Parameters[0];
                // The sequence predicate depends on lastItem and the key columns; a failure here
                // returns null with suc false.
                GenSeqPredicates(cntx, lastItem, _keys, d1, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                Func<UserAppMember, bool> rpred0 = null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), d1);
                        rpred0 = (d) => { return pred0(d) && _currFilter0(d); };
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                
                if (pred != null)
                {
                    if (qry is IQueryable<UserAppMember>)
                        qry = (qry as IQueryable<UserAppMember>).AsQueryable().Where(pred);
                    else
                        qry = qry.Where(rpred0 == null ? pred0 : rpred0);
                }
                return qry;
			}
		}
		
        public partial class QueryFromAcceptChatInvitation : QueryProvider
        {
            /// <summary>
            /// Same pipeline as QueryFromApplicationID, with AcceptChatInvitation as the primary
            /// ordering property.
            /// </summary>
            public QueryFromAcceptChatInvitation(string[] keys) { _keys = keys;	}
			public override QueryGenerator CreateCopy() {	return new QueryFromAcceptChatInvitation(_keys) { p = p, _keys = _keys };	}
            
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
                IEnumerable<UserAppMember> qry;
                suc = true;
                // Orders by AcceptChatInvitation first; the then-by key columns decide the order
                // among records with equal values.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderBy(d => d.AcceptChatInvitation);
                    else
                        qry = Source.OrderBy(d => d.AcceptChatInvitation);
                }
                else
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderByDescending(d => d.AcceptChatInvitation);
                    else
                        qry = Source.OrderByDescending(d => d.AcceptChatInvitation);
                }
                SortNode CurrSortNode;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
                    if (suc == false)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var paths = Sorter.ForwardPath;
                    foreach (var d in cols) 
                    {
                        if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess))
                            continue;
                        bool skip = false;
                        foreach (var t in paths)
                        {
                            if (t.Name == d.Name)
                            {
                                skip = true;   // ignore forward paths
                                break;
                            }
                        }
                        if (skip == false)
                        {
                            d.CurrDir = Sorter.CurrDir;
                            d.Node.Append(ref qry, Sorter.Ascending, out CurrSortNode, out suc);
                            if (suc == false)
                                return null;
                        }
                    }
                }

                var pred = default(System.Linq.Expressions.Expression<Func<UserAppMember, bool>>);
                Func<UserAppMember, bool> pred0 = null;
                var d1 = _currFilter == null ? curr_lambda_para == null ? curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : curr_lambda_para : _currFilter.Parameters[0];
                // The seek predicate for lastItem is built on d1, so it can be ANDed with the
                // current filter's body below.
                GenSeqPredicates(cntx, lastItem, _keys, d1, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                Func<UserAppMember, bool> rpred0 = null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), d1);
                        rpred0 = (d) => { return pred0(d) && _currFilter0(d); };
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                
                if (pred != null)
                {
                    if (qry is IQueryable<UserAppMember>)
                        qry = (qry as IQueryable<UserAppMember>).AsQueryable().Where(pred);
                    else
                        qry = qry.Where(rpred0 == null ? pred0 : rpred0);
                }
                return qry;
			}
		}
		
        /// <summary>
        /// Same pipeline as QueryFromApplicationID, with AcceptLanguages as the primary ordering
        /// property.
        /// </summary>
        public class QueryFromAcceptLanguages : QueryProvider
        {
            public QueryFromAcceptLanguages(string[] keys) { _keys = keys;	}
			public override QueryGenerator CreateCopy() {	return new QueryFromAcceptLanguages(_keys) { p = p, _keys = _keys };	}
            
            
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
                IEnumerable<UserAppMember> qry;
                suc = true;
                // Orders by AcceptLanguages in the sorter's direction before the then-by key
                // columns are appended.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderBy(d => d.AcceptLanguages);
                    else
                        qry = Source.OrderBy(d => d.AcceptLanguages);
                }
                else
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderByDescending(d => d.AcceptLanguages);
                    else
                        qry = Source.OrderByDescending(d => d.AcceptLanguages);
                }
                SortNode CurrSortNode;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
                    if (suc == false)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var paths = Sorter.ForwardPath;
                    foreach (var d in cols) 
                    {
                        if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess))
                            continue;
                        bool skip = false;
                        foreach (var t in paths)
                        {
                            if (t.Name == d.Name)
                            {
                                skip = true;   // ignore forward paths
                                break;
                            }
                        }
                        if (skip == false)
                        {
                            d.CurrDir = Sorter.CurrDir;
                            d.Node.Append(ref qry, Sorter.Ascending, out CurrSortNode, out suc);
                            if (suc == false)
                                return null;
                        }
                    }
                }

                var pred = default(System.Linq.Expressions.Expression<Func<UserAppMember, bool>>);
                Func<UserAppMember, bool> pred0 = null;
                var d1 = _currFilter == null ? curr_lambda_para == null ? curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : curr_lambda_para : _currFilter.Parameters[0];
                GenSeqPredicates(cntx, lastItem, _keys, d1, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                // A combined delegate is created only when both the sequence predicate and the
                // current filter exist; otherwise pred0 alone is used.
                Func<UserAppMember, bool> rpred0 = null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), d1);
                        rpred0 = (d) => { return pred0(d) && _currFilter0(d); };
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                
                if (pred != null)
                {
                    if (qry is IQueryable<UserAppMember>)
                        qry = (qry as IQueryable<UserAppMember>).AsQueryable().Where(pred);
                    else
                        qry = qry.Where(rpred0 == null ? pred0 : rpred0);
                }
                return qry;
			}
		}
		
        /// <summary>
        /// Same pipeline as QueryFromApplicationID, with IconLastModified as the primary ordering
        /// property.
        /// </summary>
        public class QueryFromIconLastModified : QueryProvider
        {
            public QueryFromIconLastModified(string[] keys) { _keys = keys;	}
			public override QueryGenerator CreateCopy() {	return new QueryFromIconLastModified(_keys) { p = p, _keys = _keys };	}
            
            
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
                IEnumerable<UserAppMember> qry;
                suc = true;
                // Orders by IconLastModified first; the following key columns are applied in the
                // same direction through CurrDir.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderBy(d => d.IconLastModified);
                    else
                        qry = Source.OrderBy(d => d.IconLastModified);
                }
                else
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderByDescending(d => d.IconLastModified);
                    else
                        qry = Source.OrderByDescending(d => d.IconLastModified);
                }
                SortNode CurrSortNode;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
                    if (suc == false)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var paths = Sorter.ForwardPath;
                    foreach (var d in cols) 
                    {
                        if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess))
                            continue;
                        bool skip = false;
                        foreach (var t in paths)
                        {
                            if (t.Name == d.Name)
                            {
                                skip = true;   // ignore forward paths
                                break;
                            }
                        }
                        if (skip == false)
                        {
                            d.CurrDir = Sorter.CurrDir;
                            d.Node.Append(ref qry, Sorter.Ascending, out CurrSortNode, out suc);
                            if (suc == false)
                                return null;
                        }
                    }
                }

                var pred = default(System.Linq.Expressions.Expression<Func<UserAppMember, bool>>);
                Func<UserAppMember, bool> pred0 = null;
                var d1 = _currFilter == null ? curr_lambda_para == null ? curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : curr_lambda_para : _currFilter.Parameters[0];
                GenSeqPredicates(cntx, lastItem, _keys, d1, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                Func<UserAppMember, bool> rpred0 = null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), d1);
                        rpred0 = (d) => { return pred0(d) && _currFilter0(d); };
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                
                // With no sequence predicate and no current filter, pred stays null and the
                // ordered query is returned unfiltered.
                if (pred != null)
                {
                    if (qry is IQueryable<UserAppMember>)
                        qry = (qry as IQueryable<UserAppMember>).AsQueryable().Where(pred);
                    else
                        qry = qry.Where(rpred0 == null ? pred0 : rpred0);
                }
                return qry;
			}
		}
		
        /// <summary>
        /// Same pipeline as QueryFromApplicationID, with IconMime as the primary ordering property.
        /// </summary>
        public class QueryFromIconMime : QueryProvider
        {
            public QueryFromIconMime(string[] keys) { _keys = keys;	}
			public override QueryGenerator CreateCopy() {	return new QueryFromIconMime(_keys) { p = p, _keys = _keys };	}
            
            
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
                IEnumerable<UserAppMember> qry;
                suc = true;
                // Orders by IconMime first, keeping IQueryable sources as queryables so the
                // provider still receives the ordering expression.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderBy(d => d.IconMime);
                    else
                        qry = Source.OrderBy(d => d.IconMime);
                }
                else
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderByDescending(d => d.IconMime);
                    else
                        qry = Source.OrderByDescending(d => d.IconMime);
                }
                SortNode CurrSortNode;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
                    if (suc == false)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var paths = Sorter.ForwardPath;
                    foreach (var d in cols) 
                    {
                        if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess))
                            continue;
                        bool skip = false;
                        foreach (var t in paths)
                        {
                            if (t.Name == d.Name)
                            {
                                skip = true;   // ignore forward paths
                                break;
                            }
                        }
                        if (skip == false)
                        {
                            d.CurrDir = Sorter.CurrDir;
                            d.Node.Append(ref qry, Sorter.Ascending, out CurrSortNode, out suc);
                            if (suc == false)
                                return null;
                        }
                    }
                }

                var pred = default(System.Linq.Expressions.Expression<Func<UserAppMember, bool>>);
                Func<UserAppMember, bool> pred0 = null;
                var d1 = _currFilter == null ? curr_lambda_para == null ? curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : curr_lambda_para : _currFilter.Parameters[0];
                GenSeqPredicates(cntx, lastItem, _keys, d1, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                Func<UserAppMember, bool> rpred0 = null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), d1);
                        rpred0 = (d) => { return pred0(d) && _currFilter0(d); };
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                
                // Applies the final filter; the branch chosen depends on whether the ordered query
                // is still an IQueryable.
                if (pred != null)
                {
                    if (qry is IQueryable<UserAppMember>)
                        qry = (qry as IQueryable<UserAppMember>).AsQueryable().Where(pred);
                    else
                        qry = qry.Where(rpred0 == null ? pred0 : rpred0);
                }
                return qry;
			}
		}
		
        /// <summary>
        /// Same pipeline as QueryFromApplicationID, with LastActivityDate as the primary ordering
        /// property.
        /// </summary>
        public class QueryFromLastActivityDate : QueryProvider
        {
            public QueryFromLastActivityDate(string[] keys) { _keys = keys;	}
			public override QueryGenerator CreateCopy() {	return new QueryFromLastActivityDate(_keys) { p = p, _keys = _keys };	}
            
            
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
                IEnumerable<UserAppMember> qry;
                suc = true;
                // Orders by LastActivityDate in the sorter's direction before the current then-by
                // and the key columns.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderBy(d => d.LastActivityDate);
                    else
                        qry = Source.OrderBy(d => d.LastActivityDate);
                }
                else
                {
                    if (Source is IQueryable<UserAppMember>)
                        qry = (Source as IQueryable<UserAppMember>).AsQueryable().OrderByDescending(d => d.LastActivityDate);
                    else
                        qry = Source.OrderByDescending(d => d.LastActivityDate);
                }
                SortNode CurrSortNode;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
                    if (suc == false)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var paths = Sorter.ForwardPath;
                    foreach (var d in cols) 
                    {
                        if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess))
                            continue;
                        bool skip = false;
                        foreach (var t in paths)
                        {
                            if (t.Name == d.Name)
                            {
                                skip = true;   // ignore forward paths
                                break;
                            }
                        }
                        if (skip == false)
                        {
                            d.CurrDir = Sorter.CurrDir;
                            d.Node.Append(ref qry, Sorter.Ascending, out CurrSortNode, out suc);
                            if (suc == false)
                                return null;
                        }
                    }
                }

                var pred = default(System.Linq.Expressions.Expression<Func<UserAppMember, bool>>);
                Func<UserAppMember, bool> pred0 = null;
                var d1 = _currFilter == null ? curr_lambda_para == null ? curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UserAppMember), "d") : curr_lambda_para : _currFilter.Parameters[0];
                // Fails the whole query when the sequence predicate cannot be built from lastItem
                // and the keys.
                GenSeqPredicates(cntx, lastItem, _keys, d1, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                Func<UserAppMember, bool> rpred0 = null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), d1);
                        rpred0 = (d) => { return pred0(d) && _currFilter0(d); };
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                
                // The filter is applied last, after every ordering step, so the ordering stays in
                // place for the records that pass.
                if (pred != null)
                {
                    if (qry is IQueryable<UserAppMember>)
                        qry = (qry as IQueryable<UserAppMember>).AsQueryable().Where(pred);
                    else
                        qry = qry.Where(rpred0 == null ? pred0 : rpred0);
                }
                // Queries are deferred: nothing runs against Source until the caller enumerates
                // the returned sequence.
                return qry;
			}
		}
		#endregion
	}
}
