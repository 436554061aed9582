/*
 * Builds deferred, sorted and filtered queries over MemberNotification rows. Each nested
 * QueryProvider type orders Source by one property: Title, ReadOnce, ReadCount, Boockmarked or
 * Processed. It then applies the sorter's current then-by node and appends then-by nodes for the
 * requested keys that are not already on the sorter's forward path. Finally it ANDs the predicate
 * from GenSeqPredicates (built from lastItem and the keys) with the current filter and applies a
 * Where. Queryable sources keep expression trees throughout, while plain enumerables use compiled
 * delegates. Any failed step sets suc to false and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;



namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class MemberNotificationRepoBase : IJointSet
    {
        public partial class QueryFromTitle: QueryProvider
        {
            #region IQueryProvider Members

            /// <summary>
            /// Builds the Title-ordered query in four stages: primary OrderBy, current then-by, key
            /// then-bys, then one combined Where. The stage order matters because the then-by nodes
            /// extend an ordered query. The Where is added last, so filtering does not disturb the
            /// ordering chain.
            /// </summary>
            public override IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc)
            {
                // Declared as IEnumerable so it can hold either a provider-backed IQueryable or an
                // in-memory sequence; every later step tests which one it holds.
                IEnumerable<MemberNotification> _qry;
                
                // Starts true so that a call with no then-by, no keys and no predicates reports
                // success.
                suc = true;
                // Sorter.Ascending sets the primary direction, and the same flag is passed to
                // every appended then-by node below.
                if (Sorter.Ascending)
                {
                    // The cast selects Queryable.OrderBy, which keeps the key selector as an
                    // expression tree the source's provider can translate. Enumerable.OrderBy
                    // would compile the selector and sort in memory.
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderBy(d => d.Title);
                    else
                        _qry = Source.OrderBy(d => d.Title);
                }
                else
                {
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderByDescending(d => d.Title);
                    else
                        _qry = Source.OrderByDescending(d => d.Title);
                }
                // The sorter's current then-by is applied before the key loop, so key nodes are
                // appended after it.
                if (Sorter.CurrThenBy != null)
                {
                    // _qry goes by ref because UpdateQuery may replace the query object. On
                    // failure the method stops with suc already false.
                    Sorter.CurrThenBy.Node.UpdateQuery<MemberNotification>(ref _qry, out suc);
                    if (!suc) return null;
                }

                // A null or empty key list skips appending entirely, so the primary sort and the
                // current then-by are the only orderings.
                if (_keys != null && _keys.Length > 0)
                {
                    // Keeps only the ThenBys whose Name matches a requested key. Where is lazy, so
                    // the filtering runs as the foreach below walks it.
                    IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] keysOnPath = Sorter.ForwardPath;
                    bool exist;
                    SortNode parentNode;
                    foreach (SortToken token in tokens)
                    {
                        // Tokens that are entity accesses, or that directly follow one, are never
                        // appended here.
                        if (token.IsEntityAccess || (token.PrevBy!=null && token.PrevBy.IsEntityAccess)) continue;
                        exist = false;
                        // A linear scan of the forward path for a token with the same Name. For
                        // example, with keys {"A","B"} and a forward path holding "A", only "B"
                        // gets appended.
                        foreach (SortToken tk in keysOnPath) if (tk.Name == token.Name) {exist=true; break;}
                        if (!exist)
                        {
                            // The token takes the sorter's current direction before its node is
                            // appended, so the appended ordering follows the primary direction.
                            token.CurrDir = Sorter.CurrDir;
                            token.Node.Append<MemberNotification>(ref _qry, Sorter.Ascending, out parentNode, out suc);
                            if (!suc) return null;
                        }
                    }
                }
                // currentExp is the expression form and pred0 the delegate form of one predicate.
                // predCombined is set only when both a sequence predicate and a filter exist.
                Expression<Func<MemberNotification, bool>> currentExp = null;
                Func<MemberNotification, bool> pred0 = null;
                Func<MemberNotification, bool> predCombined = null;
                ParameterExpression paraExp;
                // With a filter present, its own parameter is reused so the sequence predicate and
                // the filter body can share one lambda parameter. Otherwise a parameter is created
                // once and cached in curr_lambda_para for later calls on this instance.
                if (_currFilter == null)
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(MemberNotification), "d");
                    paraExp = curr_lambda_para;
                }
                else paraExp = _currFilter.Parameters[0];
                // lastItem and _keys go to GenSeqPredicates, which returns both the expression and
                // the delegate forms. A failure there ends the method with a null result.
                GenSeqPredicates(cntx, lastItem, _keys, paraExp, out currentExp, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (currentExp != null)
                    {
                        // The new lambda binds paraExp, which is the filter's own parameter. That
                        // is why the filter body can be merged with AndAlso without rewriting its
                        // parameter.
                        currentExp = Expression.Lambda<Func<MemberNotification, bool>>(Expression.AndAlso(currentExp.Body, _currFilter.Body), paraExp);
                        // The delegate twin of the AndAlso above. Because && short-circuits,
                        // _currFilter0 runs only for rows that pass pred0.
                        predCombined = (d) => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        // With no sequence predicate, the filter alone supplies both forms.
                        currentExp = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // When neither GenSeqPredicates nor a filter yields a predicate, no Where is added
                // and the ordered query is returned unfiltered.
                if (currentExp != null)
                {
                    // Queryable queries get the expression form. Enumerables get predCombined when
                    // a filter and a sequence predicate both exist, otherwise pred0. For example,
                    // with no filter and a sequence predicate, pred0 alone is used.
                    if (_qry is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)_qry).Where(currentExp);
                    else
                        _qry = _qry.Where(predCombined != null ? predCombined : pred0);
                }
                // Nothing has executed yet; the query runs only when the caller enumerates it.
                return _qry;
            }

            #endregion
        }

        /// <summary>
        /// Same pipeline as the Title provider, with ReadOnce as the primary sort key.
        /// </summary>
        public class QueryFromReadOnce: QueryProvider
        {
            /// <summary>
            /// Stores the requested then-by key names used by GenQuery's append loop and by
            /// GenSeqPredicates.
            /// </summary>
            public QueryFromReadOnce(string[] keys): base() { _keys=keys; }
            public override QueryGenerator CreateCopy()
            {
                // The copy gets the same p and the same _keys array reference, so both instances
                // share one key array. The initializer reassigns _keys, which the constructor
                // already set.
                return new QueryFromReadOnce(base._keys) { p = this.p, _keys = this._keys };
            }

            #region IQueryProvider Members
            
            /// <summary>
            /// Orders by ReadOnce, adds then-bys and applies the combined predicate, returning null
            /// with suc false if any stage fails.
            /// </summary>
            public override IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc)
            {
                IEnumerable<MemberNotification> _qry;
                
                suc = true;
                if (Sorter.Ascending)
                {
                    // Queryable.OrderBy keeps the ReadOnce selector as an expression tree; the
                    // else branch sorts in memory with a compiled delegate.
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderBy(d => d.ReadOnce);
                    else
                        _qry = Source.OrderBy(d => d.ReadOnce);
                }
                else
                {
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderByDescending(d => d.ReadOnce);
                    else
                        _qry = Source.OrderByDescending(d => d.ReadOnce);
                }
                // The sorter's current then-by extends the ReadOnce ordering before any key-driven
                // then-by is appended.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<MemberNotification>(ref _qry, out suc);
                    if (!suc) return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] keysOnPath = Sorter.ForwardPath;
                    bool exist;
                    SortNode parentNode;
                    foreach (SortToken token in tokens)
                    {
                        // Entity-access tokens, and tokens right after one, are left out of the
                        // appended orderings.
                        if (token.IsEntityAccess || (token.PrevBy!=null && token.PrevBy.IsEntityAccess)) continue;
                        exist = false;
                        foreach (SortToken tk in keysOnPath) if (tk.Name == token.Name) {exist=true; break;}
                        if (!exist)
                        {
                            token.CurrDir = Sorter.CurrDir;
                            token.Node.Append<MemberNotification>(ref _qry, Sorter.Ascending, out parentNode, out suc);
                            if (!suc) return null;
                        }
                    }
                }
                Expression<Func<MemberNotification, bool>> currentExp = null;
                Func<MemberNotification, bool> pred0 = null;
                Func<MemberNotification, bool> predCombined = null;
                ParameterExpression paraExp;
                // The parameter must match the filter's when one exists, because the two predicate
                // bodies are joined under one lambda below.
                if (_currFilter == null)
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(MemberNotification), "d");
                    paraExp = curr_lambda_para;
                }
                else paraExp = _currFilter.Parameters[0];
                GenSeqPredicates(cntx, lastItem, _keys, paraExp, out currentExp, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (currentExp != null)
                    {
                        // Joins the sequence predicate and the filter into one lambda for
                        // translation by a queryable provider.
                        currentExp = Expression.Lambda<Func<MemberNotification, bool>>(Expression.AndAlso(currentExp.Body, _currFilter.Body), paraExp);
                        predCombined = (d) => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        currentExp = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (currentExp != null)
                {
                    // The expression branch keeps filtering inside the query provider; the
                    // delegate branch filters the in-memory ordered sequence.
                    if (_qry is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)_qry).Where(currentExp);
                    else
                        _qry = _qry.Where(predCombined != null ? predCombined : pred0);
                }
                return _qry;
            }

            #endregion
        }
        /// <summary>
        /// Same pipeline as the other providers, with ReadCount as the primary sort key.
        /// </summary>
        public class QueryFromReadCount: QueryProvider
        {
            /// <summary>
            /// Keys given here decide which ThenBys GenQuery may append after the ReadCount
            /// ordering.
            /// </summary>
            public QueryFromReadCount(string[] keys): base() { _keys=keys; }
            public override QueryGenerator CreateCopy()
            {
                // CreateCopy shares p and the same _keys array with the new instance; changing an
                // element of the array affects both.
                return new QueryFromReadCount(base._keys) { p = this.p, _keys = this._keys };
            }

            #region IQueryProvider Members
            
            /// <summary>
            /// Produces the ReadCount-ordered, filtered query; a null return always comes with suc
            /// set to false.
            /// </summary>
            public override IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc)
            {
                IEnumerable<MemberNotification> _qry;
                
                suc = true;
                // Ascending and descending both build an ordered query, so the then-by steps below
                // always extend an ordering.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderBy(d => d.ReadCount);
                    else
                        _qry = Source.OrderBy(d => d.ReadCount);
                }
                else
                {
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderByDescending(d => d.ReadCount);
                    else
                        _qry = Source.OrderByDescending(d => d.ReadCount);
                }
                if (Sorter.CurrThenBy != null)
                {
                    // A then-by here orders rows that have equal ReadCount values.
                    Sorter.CurrThenBy.Node.UpdateQuery<MemberNotification>(ref _qry, out suc);
                    if (!suc) return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] keysOnPath = Sorter.ForwardPath;
                    bool exist;
                    SortNode parentNode;
                    foreach (SortToken token in tokens)
                    {
                        if (token.IsEntityAccess || (token.PrevBy!=null && token.PrevBy.IsEntityAccess)) continue;
                        exist = false;
                        // A key already on the forward path is skipped, so the same ordering is
                        // not added twice.
                        foreach (SortToken tk in keysOnPath) if (tk.Name == token.Name) {exist=true; break;}
                        if (!exist)
                        {
                            token.CurrDir = Sorter.CurrDir;
                            token.Node.Append<MemberNotification>(ref _qry, Sorter.Ascending, out parentNode, out suc);
                            if (!suc) return null;
                        }
                    }
                }
                Expression<Func<MemberNotification, bool>> currentExp = null;
                Func<MemberNotification, bool> pred0 = null;
                Func<MemberNotification, bool> predCombined = null;
                ParameterExpression paraExp;
                if (_currFilter == null)
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(MemberNotification), "d");
                    paraExp = curr_lambda_para;
                }
                else paraExp = _currFilter.Parameters[0];
                // GenSeqPredicates receives paraExp, so its expression uses the same parameter the
                // combined lambda will bind.
                GenSeqPredicates(cntx, lastItem, _keys, paraExp, out currentExp, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (currentExp != null)
                    {
                        currentExp = Expression.Lambda<Func<MemberNotification, bool>>(Expression.AndAlso(currentExp.Body, _currFilter.Body), paraExp);
                        predCombined = (d) => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        currentExp = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (currentExp != null)
                {
                    // The choice follows the runtime type of _qry after all then-bys, not of
                    // Source.
                    if (_qry is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)_qry).Where(currentExp);
                    else
                        _qry = _qry.Where(predCombined != null ? predCombined : pred0);
                }
                return _qry;
            }

            #endregion
        }
        /// <summary>
        /// Same pipeline as the other providers, ordered by the Boockmarked property.
        /// </summary>
        public class QueryFromBoockmarked: QueryProvider
        {
            /// <summary>
            /// Stores key names; a null array is allowed because GenQuery checks for null before
            /// the append loop.
            /// </summary>
            public QueryFromBoockmarked(string[] keys): base() { _keys=keys; }
            public override QueryGenerator CreateCopy()
            {
                // The copy keeps this instance's p and shares its key array.
                return new QueryFromBoockmarked(base._keys) { p = this.p, _keys = this._keys };
            }

            #region IQueryProvider Members
            
            /// <summary>
            /// Orders by Boockmarked, then runs the same then-by and predicate stages as the other
            /// providers.
            /// </summary>
            public override IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc)
            {
                IEnumerable<MemberNotification> _qry;
                
                suc = true;
                if (Sorter.Ascending)
                {
                    // The queryable branch keeps the Boockmarked ordering translatable; the other
                    // branch sorts the enumerable in memory.
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderBy(d => d.Boockmarked);
                    else
                        _qry = Source.OrderBy(d => d.Boockmarked);
                }
                else
                {
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderByDescending(d => d.Boockmarked);
                    else
                        _qry = Source.OrderByDescending(d => d.Boockmarked);
                }
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<MemberNotification>(ref _qry, out suc);
                    if (!suc) return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    // Only ThenBys named in _keys are considered; names that match no ThenBy are
                    // ignored.
                    IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] keysOnPath = Sorter.ForwardPath;
                    bool exist;
                    SortNode parentNode;
                    foreach (SortToken token in tokens)
                    {
                        if (token.IsEntityAccess || (token.PrevBy!=null && token.PrevBy.IsEntityAccess)) continue;
                        exist = false;
                        foreach (SortToken tk in keysOnPath) if (tk.Name == token.Name) {exist=true; break;}
                        if (!exist)
                        {
                            token.CurrDir = Sorter.CurrDir;
                            // Each appended node uses the primary direction, so all key then-bys
                            // sort the same way as Boockmarked.
                            token.Node.Append<MemberNotification>(ref _qry, Sorter.Ascending, out parentNode, out suc);
                            if (!suc) return null;
                        }
                    }
                }
                Expression<Func<MemberNotification, bool>> currentExp = null;
                Func<MemberNotification, bool> pred0 = null;
                Func<MemberNotification, bool> predCombined = null;
                ParameterExpression paraExp;
                if (_currFilter == null)
                {
                    // The parameter is created on first use and kept, so repeated GenQuery calls
                    // on one instance share it.
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(MemberNotification), "d");
                    paraExp = curr_lambda_para;
                }
                else paraExp = _currFilter.Parameters[0];
                GenSeqPredicates(cntx, lastItem, _keys, paraExp, out currentExp, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (currentExp != null)
                    {
                        currentExp = Expression.Lambda<Func<MemberNotification, bool>>(Expression.AndAlso(currentExp.Body, _currFilter.Body), paraExp);
                        // When no filter exists this line is never reached, and the Where below
                        // falls back to pred0.
                        predCombined = (d) => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        currentExp = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (currentExp != null)
                {
                    if (_qry is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)_qry).Where(currentExp);
                    else
                        _qry = _qry.Where(predCombined != null ? predCombined : pred0);
                }
                return _qry;
            }

            #endregion
        }
        /// <summary>
        /// Same pipeline as the other providers, ordered by the Processed property.
        /// </summary>
        public class QueryFromProcessed: QueryProvider
        {
            /// <summary>
            /// Key names passed here drive both the then-by append loop and GenSeqPredicates.
            /// </summary>
            public QueryFromProcessed(string[] keys): base() { _keys=keys; }
            public override QueryGenerator CreateCopy()
            {
                // The new provider carries the same p and key array, so it builds the same
                // Processed ordering.
                return new QueryFromProcessed(base._keys) { p = this.p, _keys = this._keys };
            }

            #region IQueryProvider Members
            
            /// <summary>
            /// Orders by Processed, applies then-bys and the combined predicate, stopping at the
            /// first failed step.
            /// </summary>
            public override IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc)
            {
                IEnumerable<MemberNotification> _qry;
                
                suc = true;
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderBy(d => d.Processed);
                    else
                        _qry = Source.OrderBy(d => d.Processed);
                }
                else
                {
                    if (Source is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)Source).OrderByDescending(d => d.Processed);
                    else
                        _qry = Source.OrderByDescending(d => d.Processed);
                }
                if (Sorter.CurrThenBy != null)
                {
                    // A failed UpdateQuery leaves suc false and the method returns null before any
                    // key is appended.
                    Sorter.CurrThenBy.Node.UpdateQuery<MemberNotification>(ref _qry, out suc);
                    if (!suc) return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] keysOnPath = Sorter.ForwardPath;
                    bool exist;
                    SortNode parentNode;
                    foreach (SortToken token in tokens)
                    {
                        if (token.IsEntityAccess || (token.PrevBy!=null && token.PrevBy.IsEntityAccess)) continue;
                        exist = false;
                        foreach (SortToken tk in keysOnPath) if (tk.Name == token.Name) {exist=true; break;}
                        if (!exist)
                        {
                            // Setting CurrDir on a shared token changes that token object for
                            // later users of the sorter as well.
                            token.CurrDir = Sorter.CurrDir;
                            token.Node.Append<MemberNotification>(ref _qry, Sorter.Ascending, out parentNode, out suc);
                            if (!suc) return null;
                        }
                    }
                }
                Expression<Func<MemberNotification, bool>> currentExp = null;
                Func<MemberNotification, bool> pred0 = null;
                Func<MemberNotification, bool> predCombined = null;
                ParameterExpression paraExp;
                if (_currFilter == null)
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(MemberNotification), "d");
                    paraExp = curr_lambda_para;
                }
                else paraExp = _currFilter.Parameters[0];
                GenSeqPredicates(cntx, lastItem, _keys, paraExp, out currentExp, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (currentExp != null)
                    {
                        // The filter is placed after the sequence predicate in the AndAlso chain.
                        currentExp = Expression.Lambda<Func<MemberNotification, bool>>(Expression.AndAlso(currentExp.Body, _currFilter.Body), paraExp);
                        predCombined = (d) => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        currentExp = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (currentExp != null)
                {
                    // An IQueryable source keeps the Processed query translatable end to end; an
                    // enumerable source is sorted and filtered in memory.
                    if (_qry is IQueryable<MemberNotification>)
                        _qry = ((IQueryable<MemberNotification>)_qry).Where(currentExp);
                    else
                        _qry = _qry.Where(predCombined != null ? predCombined : pred0);
                }
                return _qry;
            }

            #endregion
        }
        public partial class QueryFromProcessedDate: QueryProvider
        {
            /// <summary>
            /// The ProcessedDate provider stores its then-by keys the same way as the other
            /// providers.
            /// </summary>
            public QueryFromProcessedDate(string[] keys): base() { _keys=keys; }
            public override QueryGenerator CreateCopy()
            {
                // The copy takes this instance's p and key array, like the other providers'
                // copies.
                return new QueryFromProcessedDate(base._keys) { p = this.p, _keys = this._keys };
            }
        }
    }
}
