/*
 * Builds lazily ordered and filtered UserDetail queries, one provider per primary sort column:
 * Gender, LastModified, PhotoLastModified, PhotoMime and WebsiteUrl. QueryFromApplicationID here
 * adds only a constructor and copy. Each GenQuery orders Source by its column, then applies the
 * sorter's current then-by node. It next appends listed key columns not already on the sorter's
 * forward path. Finally it asks GenSeqPredicates for a predicate built from lastItem and ANDs it
 * with the stored _currFilter when one is set. Expression trees are kept while the data is
 * IQueryable, with compiled delegates otherwise, and any step reporting failure through suc makes
 * GenQuery return null.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
#endregion Using

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserDetailRepoBase : IJointSet
    {
        public partial class QueryFromGender : QueryProvider
        { 
            /// <summary>
            /// Nothing executes until the caller enumerates the result. The steps run in a fixed
            /// order: primary OrderBy on Gender, the current then-by, extra key columns, then the
            /// Where. suc stays true unless a helper it is handed to sets it false, in which case
            /// null is returned, so callers must test suc before using the result.
            /// </summary>
            public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem,
                out bool suc)
            {
                IEnumerable<UserDetail> query;
                suc = true;
                // Sorter.Ascending chooses OrderBy or OrderByDescending here, and the same flag is
                // passed again to Append for every key column added further down.
                if (Sorter.Ascending)
                {
                    // Casting to IQueryable selects Queryable.OrderBy, which keeps d => d.Gender
                    // as an expression tree a query provider can translate. The IEnumerable
                    // overload compiles it and sorts in memory instead. Both results are held as
                    // IEnumerable, so later steps must test again which kind they have.
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderBy(d => d.Gender);
                    else
                        query = Source.OrderBy(d => d.Gender);
                }
                else
                {
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderByDescending(d => d.Gender);
                    else
                        query = Source.OrderByDescending(d => d.Gender);
                }

                // When a current then-by exists, its node rewrites the ordered query through ref;
                // a reported failure abandons the whole query.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref query, out suc);
                    if (!suc)
                        return null;
                }

                // A null or empty _keys skips this pass entirely; the same _keys are still handed
                // to GenSeqPredicates below.
                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] curr_forward_path = Sorter.ThenBys;
                    // children lazily keeps the ThenBys tokens whose Name appears in _keys, in
                    // ThenBys order. For example, ThenBys named LastModified and PhotoMime with
                    // _keys {Gender, LastModified} yields only the LastModified token.
                    var children = curr_forward_path.Where(d => _keys.Contains(d.Name));

                    SortToken[] acc_tokens = Sorter.ForwardPath;
                    foreach (SortToken child in children)
                    {
                        // Tokens that are entity accesses, or whose PrevBy is one, are never
                        // appended by this loop.
                        if (child.IsEntityAccess || (child.PrevBy != null && child.PrevBy.IsEntityAccess))
                            continue;

                        bool included = false;
                        // Linear name match against ForwardPath: a key already on that path is not
                        // appended again, so if ForwardPath holds a LastModified token, the
                        // example token above is skipped.
                        foreach (SortToken acc_token in acc_tokens)
                        {
                            if (acc_token.Name == child.Name)
                            {
                                included = true;
                                break;
                            }
                        }

                        if (!included)
                        {
                            // The token's CurrDir is overwritten with the sorter's direction
                            // before appending. SortToken must be a reference type for this
                            // assignment to compile, so the change stays on the shared token after
                            // GenQuery returns.
                            child.CurrDir = Sorter.CurrDir;
                            SortNode _1;
                            // The SortNode produced by Append is discarded; only suc is examined.
                            child.Node.Append(ref query, Sorter.Ascending, out _1, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                // Where clause
                Expression<Func<UserDetail, bool>> comb_filter = null;
                Func<UserDetail, bool> pred0 = null;
                Func<UserDetail, bool> delegated_filter = null;
                // One ParameterExpression must serve every filter, because the AndAlso below
                // splices two lambda bodies under a single parameter. A body built on another
                // parameter object would leave that parameter unbound. The stored filter's
                // parameter is used when present; otherwise the curr_lambda_para field is used,
                // created once as "d" and reused on later calls.
                ParameterExpression _curr_lambda_para;
                if (_currFilter != null)
                    _curr_lambda_para = _currFilter.Parameters[0];
                else
                    _curr_lambda_para = curr_lambda_para = (curr_lambda_para ??
                        Expression.Parameter(typeof(UserDetail), "d"));

                // GenSeqPredicates fills both an expression form, comb_filter, and a delegate
                // form, pred0, over the chosen parameter. comb_filter may come back null, and the
                // cases below handle that.
                GenSeqPredicates(cntx, lastItem, _keys, _curr_lambda_para, out comb_filter,
                    out pred0, out suc);
                if (!suc)
                    return null;

                // There are four outcomes. With no stored filter, the generated predicate stands
                // alone. A stored filter plus a generated one are ANDed. A stored filter alone is
                // used as is. With neither, the query stays unfiltered.
                if (_currFilter != null)
                {
                    if (comb_filter != null)
                    {
                        comb_filter = Expression.Lambda<Func<UserDetail, bool>>(
                            Expression.AndAlso(comb_filter.Body, _currFilter.Body),
                            _curr_lambda_para);

                        // Delegate twin of the combined expression, used only for in-memory
                        // sequences. && short-circuits, so _currFilter0 runs only on items that
                        // pass pred0.
                        delegated_filter = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        // With nothing generated, the stored expression and its delegate
                        // _currFilter0 become the entire filter.
                        comb_filter = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (comb_filter != null)
                {
                    // query is still IQueryable only if Source was and every earlier step kept it
                    // so; then the expression goes to the provider. Otherwise a delegate filters
                    // in memory: delegated_filter when both filters were combined, else pred0.
                    if (query is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)query).Where(comb_filter);
                    else
                        query = query.Where(delegated_filter ?? pred0);
                }

                return query;
            }
        }

        /// <summary>
        /// Same pipeline as the Gender provider with LastModified as the primary column; the
        /// constructor keeps the key column names that both the ordering pass and the predicate
        /// step consult.
        /// </summary>
        public class QueryFromLastModified : QueryProvider
        {
            
            public QueryFromLastModified(string[] keys) { _keys = keys; }

            /// <summary>
            /// The copy receives the same _keys array reference and the same p value rather than
            /// new ones, so editing an element of the array is seen by both instances.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromLastModified(_keys)
                {
                    p = p,
                    _keys = _keys
                };
            }

            /// <summary>
            /// Returns the LastModified-ordered, filtered query, or null with suc false as soon as
            /// a helper fails.
            /// </summary>
            public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem,
                out bool suc)
            {
                IEnumerable<UserDetail> query;
                suc = true;
                if (Sorter.Ascending)
                {
                    // An IQueryable source keeps d => d.LastModified as an expression for
                    // translation; any other source is sorted in memory by a compiled delegate.
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderBy(d => d.LastModified);
                    else
                        query = Source.OrderBy(d => d.LastModified);
                }
                else
                {
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderByDescending(d => d.LastModified);
                    else
                        query = Source.OrderByDescending(d => d.LastModified);
                }

                // Applied after the primary ordering and before the key pass, the same order every
                // provider here uses.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref query, out suc);
                    if (!suc)
                        return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] curr_forward_path = Sorter.ThenBys;
                    // Membership uses string equality on Name, so a key differing only in case
                    // selects no token.
                    var children = curr_forward_path.Where(d => _keys.Contains(d.Name));

                    SortToken[] acc_tokens = Sorter.ForwardPath;
                    foreach (SortToken child in children)
                    {
                        if (child.IsEntityAccess || (child.PrevBy != null && child.PrevBy.IsEntityAccess))
                            continue;

                        // included stays false unless some ForwardPath token has the same Name,
                        // and only then does the key get appended.
                        bool included = false;
                        foreach (SortToken acc_token in acc_tokens)
                        {
                            if (acc_token.Name == child.Name)
                            {
                                included = true;
                                break;
                            }
                        }

                        if (!included)
                        {
                            child.CurrDir = Sorter.CurrDir;
                            SortNode _1;
                            // The append uses Sorter.Ascending rather than any direction the token
                            // held before, so with Ascending false every added key is appended
                            // descending as well.
                            child.Node.Append(ref query, Sorter.Ascending, out _1, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                // Where clause
                Expression<Func<UserDetail, bool>> comb_filter = null;
                Func<UserDetail, bool> pred0 = null;
                Func<UserDetail, bool> delegated_filter = null;
                ParameterExpression _curr_lambda_para;
                // Reusing _currFilter's own parameter lets its body be combined with the generated
                // predicate without rewriting either.
                if (_currFilter != null)
                    _curr_lambda_para = _currFilter.Parameters[0];
                else
                    _curr_lambda_para = curr_lambda_para = (curr_lambda_para ??
                        Expression.Parameter(typeof(UserDetail), "d"));

                GenSeqPredicates(cntx, lastItem, _keys, _curr_lambda_para, out comb_filter,
                    out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (comb_filter != null)
                    {
                        // The combined lambda is rebuilt around the shared parameter; e.g. a
                        // generated body p1 and stored body p2 become d => p1 && p2, with the
                        // generated test first.
                        comb_filter = Expression.Lambda<Func<UserDetail, bool>>(
                            Expression.AndAlso(comb_filter.Body, _currFilter.Body),
                            _curr_lambda_para);

                        delegated_filter = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        comb_filter = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                // Both filter forms leave the query lazy; the Where is only recorded here.
                if (comb_filter != null)
                {
                    if (query is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)query).Where(comb_filter);
                    else
                        query = query.Where(delegated_filter ?? pred0);
                }

                return query;
            }
        }

        /// <summary>
        /// Orders by PhotoLastModified first; otherwise identical in flow to the other providers in
        /// this set.
        /// </summary>
        public class QueryFromPhotoLastModified : QueryProvider
        {

            public QueryFromPhotoLastModified(string[] keys) { _keys = keys; }

            /// <summary>
            /// The new instance starts from the constructor with the shared keys; only p and _keys
            /// are set on it here.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromPhotoLastModified(_keys)
                {
                    p = p,
                    _keys = _keys
                };
            }

            /// <summary>
            /// Same contract: lazy result, suc false together with null on any failed step.
            /// </summary>
            public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem,
                out bool suc)
            {
                IEnumerable<UserDetail> query;
                suc = true;
                if (Sorter.Ascending)
                {
                    // The source type decides whether the whole query stays translatable; an
                    // in-memory source makes every later step run in memory too.
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderBy(d => d.PhotoLastModified);
                    else
                        query = Source.OrderBy(d => d.PhotoLastModified);
                }
                else
                {
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderByDescending(d => d.PhotoLastModified);
                    else
                        query = Source.OrderByDescending(d => d.PhotoLastModified);
                }

                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref query, out suc);
                    if (!suc)
                        return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] curr_forward_path = Sorter.ThenBys;
                    // Example: ThenBys named PhotoMime and WebsiteUrl with _keys {PhotoMime}
                    // yields just the PhotoMime token, which is then checked against ForwardPath.
                    var children = curr_forward_path.Where(d => _keys.Contains(d.Name));

                    SortToken[] acc_tokens = Sorter.ForwardPath;
                    foreach (SortToken child in children)
                    {
                        if (child.IsEntityAccess || (child.PrevBy != null && child.PrevBy.IsEntityAccess))
                            continue;

                        bool included = false;
                        foreach (SortToken acc_token in acc_tokens)
                        {
                            if (acc_token.Name == child.Name)
                            {
                                included = true;
                                break;
                            }
                        }

                        if (!included)
                        {
                            // Setting the direction before Append lets the node read the updated
                            // token state.
                            child.CurrDir = Sorter.CurrDir;
                            SortNode _1;
                            child.Node.Append(ref query, Sorter.Ascending, out _1, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                // Where clause
                Expression<Func<UserDetail, bool>> comb_filter = null;
                Func<UserDetail, bool> pred0 = null;
                Func<UserDetail, bool> delegated_filter = null;
                ParameterExpression _curr_lambda_para;
                // When no stored filter exists, the field is assigned as well, so the same
                // parameter object survives across calls.
                if (_currFilter != null)
                    _curr_lambda_para = _currFilter.Parameters[0];
                else
                    _curr_lambda_para = curr_lambda_para = (curr_lambda_para ??
                        Expression.Parameter(typeof(UserDetail), "d"));

                GenSeqPredicates(cntx, lastItem, _keys, _curr_lambda_para, out comb_filter,
                    out pred0, out suc);
                if (!suc)
                    return null;

                // When a stored filter is present, it is always kept, combined with or replacing
                // the generated predicate.
                if (_currFilter != null)
                {
                    if (comb_filter != null)
                    {
                        comb_filter = Expression.Lambda<Func<UserDetail, bool>>(
                            Expression.AndAlso(comb_filter.Body, _currFilter.Body),
                            _curr_lambda_para);

                        delegated_filter = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        comb_filter = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (comb_filter != null)
                {
                    // Queryable.Where receives the expression tree; Enumerable.Where receives the
                    // delegate, which is why both forms were tracked.
                    if (query is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)query).Where(comb_filter);
                    else
                        query = query.Where(delegated_filter ?? pred0);
                }

                return query;
            }
        }

        /// <summary>
        /// Orders by PhotoMime first, then follows the shared pipeline for then-by, key columns and
        /// filtering.
        /// </summary>
        public class QueryFromPhotoMime : QueryProvider
        {

            public QueryFromPhotoMime(string[] keys) { _keys = keys; }

            /// <summary>
            /// As with the other providers, the copy and the original refer to one keys array.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromPhotoMime(_keys)
                {
                    p = p,
                    _keys = _keys
                };
            }

            /// <summary>
            /// Fails fast: the first helper that clears suc ends the method with null.
            /// </summary>
            public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem,
                out bool suc)
            {
                IEnumerable<UserDetail> query;
                suc = true;
                // PhotoMime decides the primary order; the then-by and key columns only order rows
                // that tie on it, as far as the helper nodes extend the ordering.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderBy(d => d.PhotoMime);
                    else
                        query = Source.OrderBy(d => d.PhotoMime);
                }
                else
                {
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderByDescending(d => d.PhotoMime);
                    else
                        query = Source.OrderByDescending(d => d.PhotoMime);
                }

                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref query, out suc);
                    if (!suc)
                        return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] curr_forward_path = Sorter.ThenBys;
                    // Only listed key columns that are also then-by tokens are considered; keys
                    // absent from ThenBys add no ordering.
                    var children = curr_forward_path.Where(d => _keys.Contains(d.Name));

                    SortToken[] acc_tokens = Sorter.ForwardPath;
                    foreach (SortToken child in children)
                    {
                        if (child.IsEntityAccess || (child.PrevBy != null && child.PrevBy.IsEntityAccess))
                            continue;

                        bool included = false;
                        foreach (SortToken acc_token in acc_tokens)
                        {
                            if (acc_token.Name == child.Name)
                            {
                                included = true;
                                break;
                            }
                        }

                        if (!included)
                        {
                            child.CurrDir = Sorter.CurrDir;
                            // suc from Append is checked after each key, so a failure stops at
                            // that key without trying the remaining ones.
                            SortNode _1;
                            child.Node.Append(ref query, Sorter.Ascending, out _1, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                // Where clause
                Expression<Func<UserDetail, bool>> comb_filter = null;
                Func<UserDetail, bool> pred0 = null;
                Func<UserDetail, bool> delegated_filter = null;
                ParameterExpression _curr_lambda_para;
                // The parameter is fixed before GenSeqPredicates runs, so the predicate it builds
                // can be spliced with the stored filter's body.
                if (_currFilter != null)
                    _curr_lambda_para = _currFilter.Parameters[0];
                else
                    _curr_lambda_para = curr_lambda_para = (curr_lambda_para ??
                        Expression.Parameter(typeof(UserDetail), "d"));

                GenSeqPredicates(cntx, lastItem, _keys, _curr_lambda_para, out comb_filter,
                    out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (comb_filter != null)
                    {
                        comb_filter = Expression.Lambda<Func<UserDetail, bool>>(
                            Expression.AndAlso(comb_filter.Body, _currFilter.Body),
                            _curr_lambda_para);

                        // This closure reads _currFilter0 when the query is enumerated, not when
                        // it is built.
                        delegated_filter = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        comb_filter = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (comb_filter != null)
                {
                    // The type test here covers changes made by the helpers, since UpdateQuery and
                    // Append may replace query.
                    if (query is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)query).Where(comb_filter);
                    else
                        query = query.Where(delegated_filter ?? pred0);
                }

                return query;
            }
        }

        /// <summary>
        /// Orders by WebsiteUrl first; the rest of GenQuery matches the other providers.
        /// </summary>
        public class QueryFromWebsiteUrl : QueryProvider
        {

            /// <summary>
            /// keys is kept as passed; null is allowed and simply disables the key-column pass.
            /// </summary>
            public QueryFromWebsiteUrl(string[] keys) { _keys = keys; }

            /// <summary>
            /// The copy is built from the same keys reference, with p taken from this instance.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromWebsiteUrl(_keys)
                {
                    p = p,
                    _keys = _keys
                };
            }

            /// <summary>
            /// The result depends on lastItem only through GenSeqPredicates; ordering does not use
            /// it.
            /// </summary>
            public override IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem,
                out bool suc)
            {
                IEnumerable<UserDetail> query;
                suc = true;
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderBy(d => d.WebsiteUrl);
                    else
                        query = Source.OrderBy(d => d.WebsiteUrl);
                }
                else
                {
                    if (Source is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)Source).OrderByDescending(d => d.WebsiteUrl);
                    else
                        query = Source.OrderByDescending(d => d.WebsiteUrl);
                }

                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref query, out suc);
                    if (!suc)
                        return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] curr_forward_path = Sorter.ThenBys;
                    // With _keys {WebsiteUrl} and ThenBys containing no WebsiteUrl token, children
                    // is empty and no key is appended.
                    var children = curr_forward_path.Where(d => _keys.Contains(d.Name));

                    SortToken[] acc_tokens = Sorter.ForwardPath;
                    foreach (SortToken child in children)
                    {
                        if (child.IsEntityAccess || (child.PrevBy != null && child.PrevBy.IsEntityAccess))
                            continue;

                        bool included = false;
                        foreach (SortToken acc_token in acc_tokens)
                        {
                            if (acc_token.Name == child.Name)
                            {
                                included = true;
                                break;
                            }
                        }

                        if (!included)
                        {
                            child.CurrDir = Sorter.CurrDir;
                            SortNode _1;
                            // Each accepted key is appended in ThenBys order, so earlier then-by
                            // tokens come before later ones.
                            child.Node.Append(ref query, Sorter.Ascending, out _1, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                // Where clause
                Expression<Func<UserDetail, bool>> comb_filter = null;
                Func<UserDetail, bool> pred0 = null;
                Func<UserDetail, bool> delegated_filter = null;
                ParameterExpression _curr_lambda_para;
                if (_currFilter != null)
                    _curr_lambda_para = _currFilter.Parameters[0];
                else
                    _curr_lambda_para = curr_lambda_para = (curr_lambda_para ??
                        Expression.Parameter(typeof(UserDetail), "d"));

                // Failure here discards the ordering already built and returns null.
                GenSeqPredicates(cntx, lastItem, _keys, _curr_lambda_para, out comb_filter,
                    out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (comb_filter != null)
                    {
                        comb_filter = Expression.Lambda<Func<UserDetail, bool>>(
                            Expression.AndAlso(comb_filter.Body, _currFilter.Body),
                            _curr_lambda_para);

                        // The delegate mirrors the AndAlso order: generated predicate first,
                        // stored filter second.
                        delegated_filter = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        comb_filter = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (comb_filter != null)
                {
                    // In-memory branch: delegated_filter is null unless both filters were
                    // combined, so pred0 then carries the whole filter.
                    if (query is IQueryable<UserDetail>)
                        query = ((IQueryable<UserDetail>)query).Where(comb_filter);
                    else
                        query = query.Where(delegated_filter ?? pred0);
                }

                // Returned unevaluated, so enumerating it more than once reruns the sort and
                // filter.
                return query;
            }
        }

        public partial class QueryFromApplicationID : QueryProvider
        {

            /// <summary>
            /// Stores the key column names; this part of the class supplies only construction and
            /// copying.
            /// </summary>
            public QueryFromApplicationID(string[] keys) { _keys = keys; }

            /// <summary>
            /// Like the other providers, the copy reuses this instance's p and keys array.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromApplicationID(_keys)
                {
                    p = p,
                    _keys = _keys
                };
            }
        }
    }
}
