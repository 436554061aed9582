/*
 * Nested query providers build ordered, filtered MemberNotification sequences. Most order their
 * Source by one property (ProcessedDate, ApplicationID, TypeID or UserID);
 * QueryFromApplication_Ref instead takes its ordering from the Sorter's node chain. Each GenQuery
 * here follows the same path: primary ordering, then the current then-by node, then extra key
 * orderings, then one Where built from GenSeqPredicates joined with the current filter. An
 * IQueryable source stays IQueryable throughout, so ordering and filtering remain expression trees
 * for its provider; any other source is ordered and filtered in memory with delegates. Each step
 * reports through suc, and the first failure makes GenQuery return null.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using DataObject = GarreLix.RDB.Data.MembershipPlus.MemberNotification;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class MemberNotificationRepoBase : IJointSet
    {
        public partial class QueryFromProcessedDate : QueryProvider
        {
            /// <summary>
            /// Produces the ProcessedDate-ordered query with suc set to true, or returns null with
            /// suc false as soon as any step fails, never a partly built query. Example: with an
            /// ascending sorter over an in-memory list, the result is OrderBy(ProcessedDate), then
            /// the then-by and key orderings, then Where with the delegate predicate.
            /// </summary>
            public override IEnumerable<DataObject> GenQuery(CallContext cntx, DataObject lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<DataObject> src;
                // The IQueryable test decides between Queryable.OrderBy and Enumerable.OrderBy, so
                // a queryable source keeps an expression tree its provider can translate. The
                // direction comes only from Sorter.Ascending.
                if(Sorter.Ascending)
                    if (Source is IQueryable<DataObject>)
                        src = from d in (IQueryable<DataObject>)Source orderby d.ProcessedDate ascending select d;
                    else
                        src = from d in Source orderby d.ProcessedDate ascending select d;
                else
                    if (Source is IQueryable<DataObject>)
                        src = from d in (IQueryable<DataObject>)Source orderby d.ProcessedDate descending select d;
                    else
                        src = from d in Source orderby d.ProcessedDate descending select d;
                // The current then-by node rewrites src through ref; if it fails, the method stops
                // before any key ordering or filter is added.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<DataObject>(ref src, out suc);
                    if (!suc)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    // Only then-bys whose Name appears in _keys are considered, and they come out
                    // in ThenBys order, not in _keys order.
                    var se = from d in Sorter.ThenBys where _keys.Contains(d.Name) select d;
                    var forwardPath = Sorter.ForwardPath;
                    foreach (var e in se)
                    {
                        // A node that is an entity access, or directly follows one, is never
                        // appended as an ordering.
                        if (e.IsEntityAccess == true || ((e.PrevBy != null) && (e.PrevBy.IsEntityAccess == true)))
                            continue;
                        // A key whose name already appears on Sorter.ForwardPath is skipped.
                        // Example: keys {"TypeID","UserID"} with "TypeID" on the forward path
                        // append only UserID.
                        bool fDup = false;
                        foreach (var f in forwardPath)
                        {
                            if (f.Name == e.Name)
                            {
                                fDup = true;
                                break;
                            }
                        }
                        if (false == fDup)
                        {
                            // Each appended node is first given the sorter's current direction,
                            // and Append also receives Sorter.Ascending, so extra keys follow the
                            // main direction.
                            e.CurrDir = Sorter.CurrDir;
                            SortNode sn;
                            e.Node.Append<DataObject>(ref src, Sorter.Ascending, out sn, out suc);
                            if(!suc)
                                return null;
                        }
                    }
                }
                Expression<Func<DataObject, bool>> exps = null;
                Func<DataObject, bool> pred0 = null, pred = null;
                // The parameter must be the very ParameterExpression used by _currFilter, because
                // the two lambda bodies are merged below with AndAlso, and a body built over
                // another parameter would leave the filter's parameter unbound. Without a filter,
                // a parameter named d is created on first use and cached in curr_lambda_para for
                // later calls.
                ParameterExpression param = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(DataObject), "d")));
                // GenSeqPredicates turns lastItem and the key names into an expression form (exps)
                // and a delegate form (pred0). On failure the method returns null; when exps comes
                // back null, only the filter, if any, is applied.
                GenSeqPredicates(cntx, lastItem, _keys, param, out exps, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (exps != null)
                    {
                        // Both bodies share param, so the combined lambda is well formed. pred is
                        // a new closure over pred0 and _currFilter0, which leaves pred0 as the
                        // sequence-only predicate.
                        exps = Expression.Lambda<Func<DataObject, bool>>(Expression.AndAlso(exps.Body, _currFilter.Body), param);
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        // With no sequence predicate the filter is used alone in both forms, so
                        // pred stays null and the later pred ?? pred0 picks _currFilter0.
                        exps = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // When neither a sequence predicate nor a filter exists, src is returned only
                // ordered. A queryable src is filtered with the expression; an enumerable src uses
                // pred when both parts exist and pred0 otherwise.
                if (exps != null)
                {
                    if (src is IQueryable<DataObject>)
                        src = ((IQueryable<DataObject>)src).Where(exps);
                    else
                        src = src.Where(pred ?? pred0);
                }
                return src;
            }
        }
        public class QueryFromApplicationID : QueryProvider
        {
            /// <summary>
            /// The keys name the extra then-by orderings and are also passed as key names to
            /// GenSeqPredicates; null or empty keys add no orderings.
            /// </summary>
            public QueryFromApplicationID(string[] keys)
            {
                _keys = keys;
            }
            /// <summary>
            /// The copy receives the same _keys array instance; the initializer just reassigns what
            /// the constructor already set, so element changes show in both objects.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromApplicationID(_keys)
                {
                    p = p,
                    _keys = _keys,
                };
            }
            /// <summary>
            /// Same pipeline as the ProcessedDate provider, with ApplicationID as the primary
            /// ordering.
            /// </summary>
            public override IEnumerable<DataObject> GenQuery(CallContext cntx, DataObject lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<DataObject> src;
                if(Sorter.Ascending)
                    if (Source is IQueryable<DataObject>)
                        src = from d in (IQueryable<DataObject>)Source orderby d.ApplicationID ascending select d;
                    else
                        src = from d in Source orderby d.ApplicationID ascending select d;
                else
                    if (Source is IQueryable<DataObject>)
                        src = from d in (IQueryable<DataObject>)Source orderby d.ApplicationID descending select d;
                    else
                        src = from d in Source orderby d.ApplicationID descending select d;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<DataObject>(ref src, out suc);
                    if (!suc)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    // Key names are compared with string equality, so a key must match a then-by
                    // Name exactly, including case.
                    var se = from d in Sorter.ThenBys where _keys.Contains(d.Name) select d;
                    var forwardPath = Sorter.ForwardPath;
                    foreach (var e in se)
                    {
                        if (e.IsEntityAccess == true || ((e.PrevBy != null) && (e.PrevBy.IsEntityAccess == true)))
                            continue;
                        bool fDup = false;
                        foreach (var f in forwardPath)
                        {
                            if (f.Name == e.Name)
                            {
                                fDup = true;
                                break;
                            }
                        }
                        if (false == fDup)
                        {
                            e.CurrDir = Sorter.CurrDir;
                            SortNode sn;
                            e.Node.Append<DataObject>(ref src, Sorter.Ascending, out sn, out suc);
                            if(!suc)
                                return null;
                        }
                    }
                }
                Expression<Func<DataObject, bool>> exps = null;
                Func<DataObject, bool> pred0 = null, pred = null;
                ParameterExpression param = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(DataObject), "d")));
                // Unlike QueryFromApplication_Ref, _keys goes to GenSeqPredicates as is, so it can
                // be null here.
                GenSeqPredicates(cntx, lastItem, _keys, param, out exps, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (exps != null)
                    {
                        exps = Expression.Lambda<Func<DataObject, bool>>(Expression.AndAlso(exps.Body, _currFilter.Body), param);
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        exps = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // Where runs after every ordering, so the filter is applied to the sorted
                // sequence. Because each LINQ step here is deferred, the returned query only runs
                // when it is enumerated.
                if (exps != null)
                {
                    if (src is IQueryable<DataObject>)
                        src = ((IQueryable<DataObject>)src).Where(exps);
                    else
                        src = src.Where(pred ?? pred0);
                }
                return src;
            }
        }
        public class QueryFromTypeID : QueryProvider
        {
            public QueryFromTypeID(string[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromTypeID(_keys)
                {
                    p = p,
                    _keys = _keys,
                };
            }
            /// <summary>
            /// Same pipeline, with TypeID as the primary ordering and _keys as the extra then-by
            /// names.
            /// </summary>
            public override IEnumerable<DataObject> GenQuery(CallContext cntx, DataObject lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<DataObject> src;
                if(Sorter.Ascending)
                    if (Source is IQueryable<DataObject>)
                        src = from d in (IQueryable<DataObject>)Source orderby d.TypeID ascending select d;
                    else
                        src = from d in Source orderby d.TypeID ascending select d;
                else
                    if (Source is IQueryable<DataObject>)
                        src = from d in (IQueryable<DataObject>)Source orderby d.TypeID descending select d;
                    else
                        src = from d in Source orderby d.TypeID descending select d;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<DataObject>(ref src, out suc);
                    if (!suc)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    var se = from d in Sorter.ThenBys where _keys.Contains(d.Name) select d;
                    var forwardPath = Sorter.ForwardPath;
                    foreach (var e in se)
                    {
                        // A skipped node is neither appended nor given a direction, but its name
                        // still reaches GenSeqPredicates through _keys.
                        if (e.IsEntityAccess == true || ((e.PrevBy != null) && (e.PrevBy.IsEntityAccess == true)))
                            continue;
                        bool fDup = false;
                        foreach (var f in forwardPath)
                        {
                            if (f.Name == e.Name)
                            {
                                fDup = true;
                                break;
                            }
                        }
                        if (false == fDup)
                        {
                            e.CurrDir = Sorter.CurrDir;
                            SortNode sn;
                            e.Node.Append<DataObject>(ref src, Sorter.Ascending, out sn, out suc);
                            if(!suc)
                                return null;
                        }
                    }
                }
                Expression<Func<DataObject, bool>> exps = null;
                Func<DataObject, bool> pred0 = null, pred = null;
                ParameterExpression param = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(DataObject), "d")));
                GenSeqPredicates(cntx, lastItem, _keys, param, out exps, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (exps != null)
                    {
                        exps = Expression.Lambda<Func<DataObject, bool>>(Expression.AndAlso(exps.Body, _currFilter.Body), param);
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        exps = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (exps != null)
                {
                    if (src is IQueryable<DataObject>)
                        src = ((IQueryable<DataObject>)src).Where(exps);
                    else
                        src = src.Where(pred ?? pred0);
                }
                return src;
            }
        }
        public class QueryFromUserID : QueryProvider
        {
            public QueryFromUserID(string[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromUserID(_keys)
                {
                    p = p,
                    _keys = _keys,
                };
            }
            /// <summary>
            /// Same pipeline, with UserID as the primary ordering.
            /// </summary>
            public override IEnumerable<DataObject> GenQuery(CallContext cntx, DataObject lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<DataObject> src;
                if(Sorter.Ascending)
                    if (Source is IQueryable<DataObject>)
                        src = from d in (IQueryable<DataObject>)Source orderby d.UserID ascending select d;
                    else
                        src = from d in Source orderby d.UserID ascending select d;
                else
                    if (Source is IQueryable<DataObject>)
                        src = from d in (IQueryable<DataObject>)Source orderby d.UserID descending select d;
                    else
                        src = from d in Source orderby d.UserID descending select d;
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<DataObject>(ref src, out suc);
                    if (!suc)
                        return null;
                }
                if (_keys != null && _keys.Length > 0)
                {
                    var se = from d in Sorter.ThenBys where _keys.Contains(d.Name) select d;
                    var forwardPath = Sorter.ForwardPath;
                    foreach (var e in se)
                    {
                        if (e.IsEntityAccess == true || ((e.PrevBy != null) && (e.PrevBy.IsEntityAccess == true)))
                            continue;
                        bool fDup = false;
                        foreach (var f in forwardPath)
                        {
                            if (f.Name == e.Name)
                            {
                                fDup = true;
                                break;
                            }
                        }
                        if (false == fDup)
                        {
                            e.CurrDir = Sorter.CurrDir;
                            SortNode sn;
                            e.Node.Append<DataObject>(ref src, Sorter.Ascending, out sn, out suc);
                            if(!suc)
                                return null;
                        }
                    }
                }
                Expression<Func<DataObject, bool>> exps = null;
                Func<DataObject, bool> pred0 = null, pred = null;
                // When _currFilter is set, its first parameter is reused even when
                // curr_lambda_para was created earlier, so an earlier cached parameter never
                // replaces the filter's own.
                ParameterExpression param = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(DataObject), "d")));
                GenSeqPredicates(cntx, lastItem, _keys, param, out exps, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (exps != null)
                    {
                        exps = Expression.Lambda<Func<DataObject, bool>>(Expression.AndAlso(exps.Body, _currFilter.Body), param);
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        exps = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (exps != null)
                {
                    if (src is IQueryable<DataObject>)
                        src = ((IQueryable<DataObject>)src).Where(exps);
                    else
                        src = src.Where(pred ?? pred0);
                }
                return src;
            }
        }
        /// <summary>
        /// Orders by sort tokens rather than a fixed column: the Sorter's node gives the primary
        /// ordering and each SortToken in _skeys adds one more.
        /// </summary>
        public class QueryFromApplication_Ref : QueryProvider
        {
            /// <summary>
            /// Both identifiers are fixed strings; ParentSetTypeID matches the one in
            /// QueryFromMemberNotificationTypeRef, while SetTypeID differs.
            /// </summary>
            public override string SetTypeID { get { return "Application_SetDS"; } }
            public override string ParentSetTypeID { get { return "MemberNotificationSetDS"; } }
            /// <summary>
            /// The tokens supply both extra orderings and, by their names, the keys for
            /// GenSeqPredicates.
            /// </summary>
            public QueryFromApplication_Ref(SortToken[] keys)
            {
                _skeys = keys;
            }
            /// <summary>
            /// The copy shares the same _skeys array instance with the original.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromApplication_Ref(_skeys)
                {
                    p = p,
                    _skeys = _skeys,
                };
            }
            /// <summary>
            /// Returns null with suc false when any Append, UpdateQuery or predicate step fails;
            /// otherwise the ordered and filtered query.
            /// </summary>
            public override IEnumerable<DataObject> GenQuery(CallContext cntx, DataObject lastItem, out bool suc)
            {
                suc = true;
                // The identity select only fixes src's static type: it stays IQueryable when
                // Source is, so Append can build expression-tree orderings.
                var src = Source is IQueryable<DataObject> ? from d in (IQueryable<DataObject>)Source select d : from d in Source select d;
                SortNode tn;
                // Append reports the node it produced through tn; that node's CurrThenBy, if
                // present, is applied next on top of the primary ordering.
                Sorter.Node.Append<DataObject>(ref src, Sorter.Ascending, out tn, out suc);
                if (!suc)
                    return null;
                if (tn != null && tn.CurrThenBy != null)
                {
                    tn.CurrThenBy.UpdateQuery<DataObject>(ref src, out suc);
                    if (!suc)
                        return null;
                }
                // Every token's node is appended in array order, with no check for entity access
                // or for names already on the forward path.
                if (_skeys != null && _skeys.Length > 0)
                {
                    foreach (var p in _skeys)
                    {
                        p.Node.Append<DataObject>(ref src, Sorter.Ascending, out tn, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<DataObject, bool>> exps = null;
                Func<DataObject, bool> pred0 = null,
                    pred = null;
                ParameterExpression param = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(DataObject), "d")));
                // A null _skeys yields an empty name array, so GenSeqPredicates here always
                // receives an array rather than null.
                List<string> skeys = new List<string>();
                if (_skeys != null)
                    foreach (var p in _skeys)
                        skeys.Add(p.Name);
                // Token names are passed in _skeys order; for example, tokens named "A" and "B"
                // give the key array {"A","B"}.
                GenSeqPredicates(cntx, lastItem, skeys.ToArray(), param, out exps, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (exps != null)
                    {
                        // The same AndAlso merge as the single-column providers, valid only
                        // because param came from _currFilter when one exists.
                        exps = Expression.Lambda<Func<DataObject, bool>>(Expression.AndAlso(exps.Body, _currFilter.Body), param);
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        exps = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (exps != null)
                {
                    // The expression goes to a queryable src and a delegate to an in-memory one,
                    // so both forms must describe the same condition.
                    if (src is IQueryable<DataObject>)
                        src = ((IQueryable<DataObject>)src).Where(exps);
                    else
                        src = src.Where(pred ?? pred0);
                }
                return src;
            }
        }
        public partial class QueryFromMemberNotificationTypeRef : QueryProvider
        {
            /// <summary>
            /// Fixed set identifiers; the parent identifier is shared with
            /// QueryFromApplication_Ref.
            /// </summary>
            public override string SetTypeID { get { return "MemberNotificationTypeSetDS"; } }
            public override string ParentSetTypeID { get { return "MemberNotificationSetDS"; } }
            /// <summary>
            /// The SortToken array is kept as given, not copied.
            /// </summary>
            public QueryFromMemberNotificationTypeRef(SortToken[] keys)
            {
                _skeys = keys;
            }
            /// <summary>
            /// The copy shares _skeys with the original, like the other CreateCopy implementations.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromMemberNotificationTypeRef(_skeys)
                {
                    p = p,
                    _skeys = _skeys,
                };
            }
        }
    } // MemberNotificationRepoBase.cs
}
