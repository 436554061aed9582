/*
 * Builds ordered, filtered EventCalendar sequences for paging, with one nested provider per sort
 * key: SubTitle, ApplicationID, CreatedUserID, EventTypeID and GroupID. Each GenQuery sorts Source
 * by its own property in the direction Sorter gives. It then applies any join then-by and appends
 * the secondary sorts named in _keys. It then builds a WHERE predicate from GenSeqPredicates
 * (driven by lastItem and _keys) joined with any _currFilter. Expression trees are kept when the
 * sequence is an IQueryable, and compiled delegates are used otherwise. Any stage that reports
 * failure through suc makes GenQuery return null. The QueryFromUserID part shown here only adds
 * its constructor and CreateCopy.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class EventCalendarRepoBase : IJointSet
    {
        public partial class QueryFromSubTitle : QueryProvider
        {
            /// <summary>
            /// Returns the Source sequence ordered by SubTitle, then by the join and _keys
            /// then-bys, then filtered. Returns null with suc false as soon as a helper reports
            /// failure, so callers must check suc before using the result.
            /// </summary>
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                IEnumerable<EventCalendar> ret = null;
                // suc starts true so that a query needing no join sort, no then-by and no
                // predicate still reports success. Every later out call overwrites it.
                suc = true;
                #region ORDER BY

                // The primary key follows Sorter.Ascending. The same flag is passed to every
                // appended then-by further down, so secondary keys sort in the primary direction.
                if (Sorter.Ascending)
                {
                    // Calling Queryable.OrderBy on an IQueryable keeps the sort as an expression
                    // tree the provider can translate. Enumerable.OrderBy would instead pull the
                    // rows and sort them in memory.
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderBy(d => d.SubTitle);
                    else
                        ret = Source.OrderBy(d => d.SubTitle);
                }
                else
                {
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderByDescending(d => d.SubTitle);
                    else
                        ret = Source.OrderByDescending(d => d.SubTitle);
                }

                #endregion

                #region then by for join query

                // A current join then-by rewrites ret in place through the ref argument. This must
                // happen after the primary OrderBy, because it extends an already ordered
                // sequence.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<EventCalendar>(ref ret, out suc);
                    // On failure the partly built query is dropped rather than returned.
                    if (!suc) return null;
                }

                #region then by
                // Null or empty _keys means no secondary sorts are appended. The predicate stage
                // below still runs in that case.
                if (_keys != null && _keys.Length > 0)
                {
                    // Only then-by tokens whose Name appears in _keys are used, and they are
                    // visited in Sorter.ThenBys order, not _keys order.
                    var sorts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var sortForwardPath = Sorter.ForwardPath;
                    foreach (SortToken sort in sorts)
                    {
                        // A token that is an entity access, or that directly follows one, is not
                        // appended here.
                        if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess)) continue;
                        bool bSkip = false;
                        // A token whose name already appears on the sorter's forward path is
                        // skipped, so the same key is not ordered twice. Example: with _keys
                        // {"A","B"} and a forward-path token named "A", only "B" is appended.
                        foreach (SortToken path in sortForwardPath)
                            if (path.Name == sort.Name)
                            {
                                bSkip = true;
                                break;
                            }
                        if (bSkip) continue;
                        // The token's direction is overwritten with the sorter's current direction
                        // before appending. This mutates the shared SortToken, not a copy.
                        sort.CurrDir = Sorter.CurrDir;
                        SortNode currNode;
                        // Append replaces ret through ref with the further-ordered sequence. The
                        // out node is received but not used afterwards.
                        sort.Node.Append<EventCalendar>(ref ret, Sorter.Ascending, out currNode, out suc);
                        if (!suc) return null;
                    }
                }
                #endregion

                // newCurr is the expression-tree predicate and pred0 its delegate twin. newCurr0
                // is set only when the continuation predicate and _currFilter both exist.
                Expression<Func<EventCalendar, bool>> newCurr = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> newCurr0 = null;
                ParameterExpression para0 = null;

                // The parameter comes from _currFilter when there is one. Its body can then be
                // AndAlso-joined with the generated predicate, because both sides must refer to
                // the same ParameterExpression.
                if (_currFilter != null) 
                    para0 = _currFilter.Parameters[0];
                else
                {
                    // Without a filter, one parameter is created lazily and cached on the
                    // instance, so repeated calls on this provider reuse it.
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d");
                    para0 = curr_lambda_para;
                }

                // GenSeqPredicates receives lastItem, the keys and para0, and returns both
                // predicate forms. Either may come back null, meaning no condition.
                GenSeqPredicates(cntx,lastItem,_keys, para0, out newCurr, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (newCurr != null)
                    {
                        // Both filters present: the bodies are joined with AndAlso under para0.
                        // Example: generated body X and filter body F give d => X && F.
                        newCurr = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(newCurr.Body, _currFilter.Body), new ParameterExpression[] { para0 });
                        // The delegate form is built alongside, so the IEnumerable path applies
                        // the same two conditions.
                        newCurr0 = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        // No generated predicate: the filter alone becomes the WHERE condition in
                        // both forms, and newCurr0 stays null.
                        newCurr = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                #endregion ORDER BY

                #region WHERE
                // If neither a generated predicate nor a filter exists, the ordered sequence is
                // returned unfiltered.
                if (newCurr != null)
                {
                    // The check is on ret, not Source, because the sort helpers above may have
                    // replaced it. An IQueryable gets the expression form and anything else gets a
                    // compiled delegate.
                    if (ret is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)ret).Where(newCurr);
                    else
                        ret = ret.Where(newCurr0 ?? pred0);
                }

                #endregion WHERE

                // The result is a deferred query, so nothing runs until the caller enumerates it.
                return ret;
            }

        }   // End of QueryFromSubTitle generator

        /// <summary>
        /// Provider whose primary sort key is ApplicationID. Its query building follows the same
        /// stages as the SubTitle provider.
        /// </summary>
        public class QueryFromApplicationID : QueryProvider
        {
            /// <summary>
            /// The keys array is stored as given, without copying, so later changes to that array
            /// are seen here.
            /// </summary>
            public QueryFromApplicationID(string[] keys) { _keys = keys; }
            /// <summary>
            /// The copy shares this instance's keys array and carries over p. It does not carry
            /// over curr_lambda_para, so the copy creates its own parameter when needed.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromApplicationID(_keys) { p = p, _keys = _keys };
            }
            /// <summary>
            /// Ordered by ApplicationID, then by then-bys, then filtered. Returns null with suc
            /// false on any helper failure.
            /// </summary>
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                IEnumerable<EventCalendar> ret = null;
                suc = true;
                #region ORDER BY

                if (Sorter.Ascending)
                {
                    // The IQueryable path keeps the ApplicationID sort translatable by the query
                    // provider.
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderBy(d => d.ApplicationID);
                    else
                        ret = Source.OrderBy(d => d.ApplicationID);
                }
                else
                {
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderByDescending(d => d.ApplicationID);
                    else
                        ret = Source.OrderByDescending(d => d.ApplicationID);
                }

                #endregion

                #region then by for join query

                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<EventCalendar>(ref ret, out suc);
                    // A join then-by failure ends the call before _keys sorts or predicates are
                    // built.
                    if (!suc) return null;
                }

                #region then by
                if (_keys != null && _keys.Length > 0)
                {
                    var sorts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var sortForwardPath = Sorter.ForwardPath;
                    foreach (SortToken sort in sorts)
                    {
                        // Entity-access tokens, and tokens right after one, are left out of the
                        // appended sorts.
                        if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess)) continue;
                        bool bSkip = false;
                        foreach (SortToken path in sortForwardPath)
                            if (path.Name == sort.Name)
                            {
                                bSkip = true;
                                break;
                            }
                        if (bSkip) continue;
                        sort.CurrDir = Sorter.CurrDir;
                        SortNode currNode;
                        sort.Node.Append<EventCalendar>(ref ret, Sorter.Ascending, out currNode, out suc);
                        if (!suc) return null;
                    }
                }
                #endregion

                Expression<Func<EventCalendar, bool>> newCurr = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> newCurr0 = null;
                ParameterExpression para0 = null;

                // Reusing the filter's parameter keeps the combined lambda built below valid.
                if (_currFilter != null) 
                    para0 = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d");
                    para0 = curr_lambda_para;
                }

                GenSeqPredicates(cntx,lastItem,_keys, para0, out newCurr, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (newCurr != null)
                    {
                        // Continuation predicate and filter are joined into one lambda over para0.
                        newCurr = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(newCurr.Body, _currFilter.Body), new ParameterExpression[] { para0 });
                        newCurr0 = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        newCurr = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                #endregion ORDER BY

                #region WHERE
                // The WHERE step is the last one, so filtering sits on top of all the ordering.
                if (newCurr != null)
                {
                    if (ret is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)ret).Where(newCurr);
                    else
                        ret = ret.Where(newCurr0 ?? pred0);
                }

                #endregion WHERE

                // May be the plain ordered sequence when no predicate came back.
                return ret;
            }

        }   // End of QueryFromApplicationID generator

        /// <summary>
        /// Provider whose primary sort key is CreatedUserID, with the same stages as the providers
        /// above.
        /// </summary>
        public class QueryFromCreatedUserID : QueryProvider
        {
            /// <summary>
            /// Keys select which Sorter.ThenBys tokens GenQuery appends and are also passed to
            /// GenSeqPredicates.
            /// </summary>
            public QueryFromCreatedUserID(string[] keys) { _keys = keys; }
            public override QueryGenerator CreateCopy()
            {
                // The copy has the same keys reference and p value, but a fresh cached lambda
                // parameter.
                return new QueryFromCreatedUserID(_keys) { p = p, _keys = _keys };
            }
            /// <summary>
            /// Sorts by CreatedUserID in Sorter's direction before any then-by or filter.
            /// </summary>
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                IEnumerable<EventCalendar> ret = null;
                suc = true;
                #region ORDER BY

                if (Sorter.Ascending)
                {
                    // Source decides the first branch. Later stages test ret instead.
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderBy(d => d.CreatedUserID);
                    else
                        ret = Source.OrderBy(d => d.CreatedUserID);
                }
                else
                {
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderByDescending(d => d.CreatedUserID);
                    else
                        ret = Source.OrderByDescending(d => d.CreatedUserID);
                }

                #endregion

                #region then by for join query

                if (Sorter.CurrThenBy != null)
                {
                    // UpdateQuery may set suc false, and the next line turns that into a null
                    // result.
                    Sorter.CurrThenBy.Node.UpdateQuery<EventCalendar>(ref ret, out suc);
                    if (!suc) return null;
                }

                #region then by
                if (_keys != null && _keys.Length > 0)
                {
                    // A name listed in _keys but absent from Sorter.ThenBys simply adds nothing.
                    var sorts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var sortForwardPath = Sorter.ForwardPath;
                    foreach (SortToken sort in sorts)
                    {
                        if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess)) continue;
                        bool bSkip = false;
                        foreach (SortToken path in sortForwardPath)
                            if (path.Name == sort.Name)
                            {
                                bSkip = true;
                                break;
                            }
                        if (bSkip) continue;
                        sort.CurrDir = Sorter.CurrDir;
                        SortNode currNode;
                        sort.Node.Append<EventCalendar>(ref ret, Sorter.Ascending, out currNode, out suc);
                        if (!suc) return null;
                    }
                }
                #endregion

                Expression<Func<EventCalendar, bool>> newCurr = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> newCurr0 = null;
                ParameterExpression para0 = null;

                if (_currFilter != null) 
                    para0 = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d");
                    para0 = curr_lambda_para;
                }

                // Example: with lastItem and _keys supplied, GenSeqPredicates may return a
                // condition. If it returns null and no filter exists, no WHERE is added.
                GenSeqPredicates(cntx,lastItem,_keys, para0, out newCurr, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (newCurr != null)
                    {
                        newCurr = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(newCurr.Body, _currFilter.Body), new ParameterExpression[] { para0 });
                        // The lambda captures pred0 and _currFilter0 and reads them when the query
                        // is enumerated.
                        newCurr0 = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        newCurr = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                #endregion ORDER BY

                #region WHERE
                if (newCurr != null)
                {
                    // Falls back to pred0 when newCurr0 was never set. That covers a lone
                    // generated predicate or a lone filter.
                    if (ret is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)ret).Where(newCurr);
                    else
                        ret = ret.Where(newCurr0 ?? pred0);
                }

                #endregion WHERE

                return ret;
            }

        }   // End of QueryFromCreatedUserID generator

        /// <summary>
        /// Provider whose primary sort key is EventTypeID, built like the others in this class.
        /// </summary>
        public class QueryFromEventTypeID : QueryProvider
        {
            /// <summary>
            /// Stores the keys used both for then-by selection and for predicate generation.
            /// </summary>
            public QueryFromEventTypeID(string[] keys) { _keys = keys; }
            public override QueryGenerator CreateCopy()
            {
                // Produces an independent provider over the same keys array.
                return new QueryFromEventTypeID(_keys) { p = p, _keys = _keys };
            }
            /// <summary>
            /// Orders by EventTypeID, appends matching then-bys, and applies the combined
            /// predicate.
            /// </summary>
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                IEnumerable<EventCalendar> ret = null;
                suc = true;
                #region ORDER BY

                if (Sorter.Ascending)
                {
                    // The ascending branch, chosen when Sorter.Ascending is true.
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderBy(d => d.EventTypeID);
                    else
                        ret = Source.OrderBy(d => d.EventTypeID);
                }
                else
                {
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderByDescending(d => d.EventTypeID);
                    else
                        ret = Source.OrderByDescending(d => d.EventTypeID);
                }

                #endregion

                #region then by for join query

                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<EventCalendar>(ref ret, out suc);
                    if (!suc) return null;
                }

                #region then by
                if (_keys != null && _keys.Length > 0)
                {
                    var sorts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var sortForwardPath = Sorter.ForwardPath;
                    foreach (SortToken sort in sorts)
                    {
                        // Tokens reached through an entity access are not appended here.
                        if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess)) continue;
                        bool bSkip = false;
                        foreach (SortToken path in sortForwardPath)
                            if (path.Name == sort.Name)
                            {
                                bSkip = true;
                                break;
                            }
                        // A name already on the forward path is not sorted a second time.
                        if (bSkip) continue;
                        sort.CurrDir = Sorter.CurrDir;
                        SortNode currNode;
                        sort.Node.Append<EventCalendar>(ref ret, Sorter.Ascending, out currNode, out suc);
                        if (!suc) return null;
                    }
                }
                #endregion

                Expression<Func<EventCalendar, bool>> newCurr = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> newCurr0 = null;
                ParameterExpression para0 = null;

                if (_currFilter != null) 
                    para0 = _currFilter.Parameters[0];
                else
                {
                    // The parameter is created only on the first call without a filter and kept
                    // for later calls.
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d");
                    para0 = curr_lambda_para;
                }

                GenSeqPredicates(cntx,lastItem,_keys, para0, out newCurr, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (newCurr != null)
                    {
                        // AndAlso requires both bodies to use para0, which is why para0 was taken
                        // from _currFilter.
                        newCurr = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(newCurr.Body, _currFilter.Body), new ParameterExpression[] { para0 });
                        newCurr0 = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        newCurr = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                #endregion ORDER BY

                #region WHERE
                if (newCurr != null)
                {
                    // Keeping Where on the IQueryable lets the provider apply the filter at the
                    // source.
                    if (ret is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)ret).Where(newCurr);
                    else
                        ret = ret.Where(newCurr0 ?? pred0);
                }

                #endregion WHERE

                // A null return always comes with suc false.
                return ret;
            }

        }   // End of QueryFromEventTypeID generator

        /// <summary>
        /// Provider whose primary sort key is GroupID, sharing the same staged build.
        /// </summary>
        public class QueryFromGroupID : QueryProvider
        {
            /// <summary>
            /// The keys array is kept by reference.
            /// </summary>
            public QueryFromGroupID(string[] keys) { _keys = keys; }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromGroupID(_keys) { p = p, _keys = _keys };
            }
            /// <summary>
            /// Orders by GroupID in the sorter's direction, then refines and filters as above.
            /// </summary>
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                IEnumerable<EventCalendar> ret = null;
                suc = true;
                #region ORDER BY

                if (Sorter.Ascending)
                {
                    // Queryable sort branch for GroupID.
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderBy(d => d.GroupID);
                    else
                        ret = Source.OrderBy(d => d.GroupID);
                }
                else
                {
                    if (Source is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)Source).OrderByDescending(d => d.GroupID);
                    else
                        ret = Source.OrderByDescending(d => d.GroupID);
                }

                #endregion

                #region then by for join query

                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<EventCalendar>(ref ret, out suc);
                    if (!suc) return null;
                }

                #region then by
                if (_keys != null && _keys.Length > 0)
                {
                    // Secondary sorts are limited to ThenBys whose names appear in _keys.
                    var sorts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var sortForwardPath = Sorter.ForwardPath;
                    foreach (SortToken sort in sorts)
                    {
                        if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess)) continue;
                        bool bSkip = false;
                        foreach (SortToken path in sortForwardPath)
                            if (path.Name == sort.Name)
                            {
                                bSkip = true;
                                break;
                            }
                        if (bSkip) continue;
                        sort.CurrDir = Sorter.CurrDir;
                        SortNode currNode;
                        sort.Node.Append<EventCalendar>(ref ret, Sorter.Ascending, out currNode, out suc);
                        // One failing Append abandons the whole query, including sorts already
                        // appended.
                        if (!suc) return null;
                    }
                }
                #endregion

                Expression<Func<EventCalendar, bool>> newCurr = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> newCurr0 = null;
                ParameterExpression para0 = null;

                // The filter's own parameter wins over the cached one whenever a filter exists.
                if (_currFilter != null) 
                    para0 = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d");
                    para0 = curr_lambda_para;
                }

                GenSeqPredicates(cntx,lastItem,_keys, para0, out newCurr, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (newCurr != null)
                    {
                        // Generated predicate and filter combine into one expression over para0.
                        newCurr = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(newCurr.Body, _currFilter.Body), new ParameterExpression[] { para0 });
                        newCurr0 = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        // The filter alone stands in for the missing generated predicate.
                        newCurr = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                #endregion ORDER BY

                #region WHERE
                if (newCurr != null)
                {
                    // The delegate form is used only when ret is a plain IEnumerable.
                    if (ret is IQueryable<EventCalendar>)
                        ret = ((IQueryable<EventCalendar>)ret).Where(newCurr);
                    else
                        ret = ret.Where(newCurr0 ?? pred0);
                }

                #endregion WHERE

                // Returns the deferred, ordered and possibly filtered sequence.
                return ret;
            }

        }   // End of QueryFromGroupID generator

        public partial class QueryFromUserID : QueryProvider
        {
            /// <summary>
            /// Stores the keys array as given, without copying it.
            /// </summary>
            public QueryFromUserID(string[] keys) { _keys = keys; }
            /// <summary>
            /// Same copy pattern as its sibling providers: the keys reference and p are shared, and
            /// no cached parameter is carried over.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromUserID(_keys) { p = p, _keys = _keys };
            }
        }   // End of QueryFromUserID generator

    }   // End of complement partial class
}
