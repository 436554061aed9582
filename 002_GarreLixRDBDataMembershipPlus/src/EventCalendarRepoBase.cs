/*
 * Nested query providers build an ordered, filtered sequence of EventCalendar rows, each starting
 * from one primary sort property: CreateDate, EventDuration, StartDate, Title or EventStatus. Each
 * GenQuery first orders Source by its property in the direction given by Sorter. It then applies
 * the current then-by node and appends any extra key sorts that are not yet on the sorter's
 * forward path. Next it asks GenSeqPredicates for predicates built from lastItem and the keys,
 * ANDs them with the current filter, and applies the result as a Where clause. The providers share
 * inherited state: Sorter, Source, _keys, _currFilter/_currFilter0 and curr_lambda_para. A failed
 * step sets suc to false and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Linq.Expressions;
using System.Runtime.Caching;
using System.Diagnostics.Contracts;

using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class EventCalendarRepoBase
    {
#region EntitySetBase

        public partial class QueryFromCreateDate : QueryProvider
        {
            /// <summary>
            /// Stores the key names that GenQuery uses to pick extra sort tokens and to build the
            /// predicates; null or an empty array turns off the extra-key step.
            /// </summary>
            public QueryFromCreateDate(string[] keys)
            {
                _keys = keys;
            }

            /// <summary>
            /// The copy gets the same _keys array reference, not a cloned array, and the inherited
            /// p value, so a change to either array shows in both instances.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromCreateDate(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Builds the query in a fixed order: primary OrderBy, then-by update, extra key sorts,
            /// then Where. The sort steps come first because UpdateQuery and Append take pc by ref
            /// and work on the already ordered sequence.
            /// </summary>
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                // CreateDate
                IEnumerable<EventCalendar> pc;
                // When Source is an IQueryable, the Queryable overload is chosen so the ordering
                // stays an expression the provider can translate; otherwise Enumerable.OrderBy
                // sorts in memory.
                if (Sorter.Ascending)        // order by 1st sorter
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderBy(d => d.CreateDate) : Source.OrderBy(d => d.CreateDate);
                }
                else
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderByDescending(d => d.CreateDate) : Source.OrderByDescending(d => d.CreateDate);
                }

                // Set to true first, so a path that skips every later step still reports success.
                suc = true;
                // UpdateQuery may replace pc. If it reports failure, the method stops at once and
                // returns null, leaving suc false for the caller.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref pc, out suc);
                    if (!suc)
                        return null;
                }

                // The extra-key step runs only when keys were supplied; with null or empty _keys,
                // the ordering stays as the primary sort plus the current then-by.
                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] sorters = Sorter.ThenBys;
                    // Keeps the sorter's then-by tokens whose Name appears in _keys, in ThenBys
                    // order. Example: with _keys {"A","B"} and ThenBys named A, C, B, the extras
                    // are A then B.
                    var extras = sorters.Where(d => _keys.Contains(d.Name));
                    SortToken[] fps = Sorter.ForwardPath;
                    foreach (var t in extras)
                    {
                        // Because && binds tighter than ||, a token is skipped when it is an
                        // entity access itself, or when it has a previous token that is an entity
                        // access.
                        if (t.IsEntityAccess || t.PrevBy != null && t.PrevBy.IsEntityAccess)
                            continue;

                        bool found = false;
                        // This linear scan marks a token as found when its name is already on the
                        // forward path. Continuing the example, if ForwardPath holds A, then only
                        // B is appended below.
                        foreach (var p in fps)    // check if continous key path has been reached
                        {
                            if (p.Name == t.Name)
                            {
                                found = true; break;
                            }
                        }

                        if (!found)
                        {
                            // The token takes the sorter's current direction before Append, so the
                            // appended ordering and the token state agree. A failed Append aborts
                            // the whole query with null.
                            t.CurrDir = Sorter.CurrDir;
                            SortNode tnode;
                            t.Node.Append(ref pc, Sorter.Ascending, out tnode, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                // pred is the expression form for IQueryable sources, and pred0 is the
                // compiled-delegate form for in-memory sequences. pred0a holds the combined
                // delegate only when both a sequence predicate and the current filter exist.
                Expression<Func<EventCalendar, bool>> pred = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> pred0a = null;
                ParameterExpression pe = curr_lambda_para;
                // Builds both predicate forms from lastItem and _keys over the shared parameter
                // pe. Its failure is passed on as a null return with suc false.
                GenSeqPredicates(cntx, lastItem, _keys, pe, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        // The two bodies are joined under the single parameter pe, so
                        // _currFilter's body must refer to that same ParameterExpression object;
                        // otherwise the new lambda would contain an unbound parameter.
                        pred = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(pred.Body, this._currFilter.Body), pe);
                        // The closure reads pred0 and _currFilter0 when it is invoked. pred0 is
                        // not reassigned after this point, so it calls the delegate produced by
                        // GenSeqPredicates.
                        pred0a = delegate(EventCalendar d){
                            return pred0(d) && _currFilter0(d);
                        };
                    }
                    else
                    {
                        // With no sequence predicate, the current filter alone becomes both the
                        // expression and the delegate form.
                        pred = _currFilter; pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // An IQueryable gets the expression so filtering can be translated by the
                    // provider. Any other sequence uses the combined delegate when one was built,
                    // else pred0. When pred is null, no Where is added at all.
                    pc = pc is IQueryable<EventCalendar> ? (pc as IQueryable<EventCalendar>).Where(pred) : pc.Where(pred0a ?? pred0);
                }

                // The query is returned without being enumerated, so the sorting and filtering run
                // only when the caller iterates pc.
                return pc;
            }
        }

        public class QueryFromEventDuration : QueryProvider
        {
            /// <summary>
            /// Same contract as the CreateDate provider: the keys drive the extra sort tokens and
            /// the predicate generation.
            /// </summary>
            public QueryFromEventDuration(string[] keys)
            {
                _keys = keys;    // keys 
            }

            public override QueryGenerator CreateCopy()
            {
                // Like the other copies, this shares the _keys array and carries over p.
                return new QueryFromEventDuration(_keys) { p = p, _keys = _keys };
            }

            // EventDuration
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                // Same pipeline as QueryFromCreateDate.GenQuery, with EventDuration as the primary
                // sort key; the direction comes from Sorter.Ascending.
                IEnumerable<EventCalendar> pc;
                if (Sorter.Ascending)        // order by 1st sorter
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderBy(d => d.EventDuration) : Source.OrderBy(d => d.EventDuration);
                }
                else
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderByDescending(d => d.EventDuration) : Source.OrderByDescending(d => d.EventDuration);
                }

                suc = true;
                if (Sorter.CurrThenBy != null)
                {
                    // A failed then-by update ends the query with null and suc false.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref pc, out suc);
                    if (!suc)
                        return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] sorters = Sorter.ThenBys;
                    var extras = sorters.Where(d => _keys.Contains(d.Name));
                    SortToken[] fps = Sorter.ForwardPath;
                    foreach (var t in extras)
                    {
                        // Entity-access tokens, and tokens that follow one, are never appended
                        // here.
                        if (t.IsEntityAccess || t.PrevBy != null && t.PrevBy.IsEntityAccess)
                            continue;

                        bool found = false;
                        foreach (var p in fps)    // check if continous key path has been reached
                        {
                            if (p.Name == t.Name)
                            {
                                found = true; break;
                            }
                        }

                        if (!found)
                        {
                            t.CurrDir = Sorter.CurrDir;
                            SortNode tnode;
                            // Each extra key not already on the forward path is appended in the
                            // sorter's current direction.
                            t.Node.Append(ref pc, Sorter.Ascending, out tnode, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                Expression<Func<EventCalendar, bool>> pred = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> pred0a = null;
                ParameterExpression pe = curr_lambda_para;
                // The continuation predicates depend on lastItem and _keys; their failure aborts
                // with null.
                GenSeqPredicates(cntx, lastItem, _keys, pe, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        // Shares parameter pe with _currFilter's body, as in the CreateDate
                        // provider.
                        pred = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(pred.Body, this._currFilter.Body), pe);
                        pred0a = delegate(EventCalendar d){
                            return pred0(d) && _currFilter0(d);
                        };
                    }
                    else
                    {
                        pred = _currFilter; pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // Expression form for IQueryable, delegate form otherwise.
                    pc = pc is IQueryable<EventCalendar> ? (pc as IQueryable<EventCalendar>).Where(pred) : pc.Where(pred0a ?? pred0);
                }

                return pc;
            }
        }

        public class QueryFromStartDate : QueryProvider
        {
            /// <summary>
            /// Keys select the extra sorts and feed GenSeqPredicates; null or empty skips the
            /// extra-key step.
            /// </summary>
            public QueryFromStartDate(string[] keys)
            {
                _keys = keys;    // keys 
            }

            public override QueryGenerator CreateCopy()
            {
                return new QueryFromStartDate(_keys) { p = p, _keys = _keys };
            }

            // StartDate
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                // StartDate is the primary key; the remaining steps match the CreateDate provider.
                IEnumerable<EventCalendar> pc;
                if (Sorter.Ascending)        // order by 1st sorter
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderBy(d => d.StartDate) : Source.OrderBy(d => d.StartDate);
                }
                else
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderByDescending(d => d.StartDate) : Source.OrderByDescending(d => d.StartDate);
                }

                suc = true;
                if (Sorter.CurrThenBy != null)
                {
                    // A failed then-by update returns null.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref pc, out suc);
                    if (!suc)
                        return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] sorters = Sorter.ThenBys;
                    var extras = sorters.Where(d => _keys.Contains(d.Name));
                    SortToken[] fps = Sorter.ForwardPath;
                    foreach (var t in extras)
                    {
                        // Tokens that are entity accesses, or follow one, are left out of the
                        // appended ordering.
                        if (t.IsEntityAccess || t.PrevBy != null && t.PrevBy.IsEntityAccess)
                            continue;

                        bool found = false;
                        foreach (var p in fps)    // check if continous key path has been reached
                        {
                            if (p.Name == t.Name)
                            {
                                found = true; break;
                            }
                        }

                        if (!found)
                        {
                            t.CurrDir = Sorter.CurrDir;
                            SortNode tnode;
                            // Appends only the keys missing from ForwardPath, in the current
                            // direction.
                            t.Node.Append(ref pc, Sorter.Ascending, out tnode, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                Expression<Func<EventCalendar, bool>> pred = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> pred0a = null;
                ParameterExpression pe = curr_lambda_para;
                // Predicates built from lastItem and the keys; a failure ends with null.
                GenSeqPredicates(cntx, lastItem, _keys, pe, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(pred.Body, this._currFilter.Body), pe);
                        pred0a = delegate(EventCalendar d){
                            return pred0(d) && _currFilter0(d);
                        };
                    }
                    else
                    {
                        pred = _currFilter; pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // Applies the combined or single predicate in the form that matches pc.
                    pc = pc is IQueryable<EventCalendar> ? (pc as IQueryable<EventCalendar>).Where(pred) : pc.Where(pred0a ?? pred0);
                }

                return pc;
            }
        }

        public class QueryFromTitle : QueryProvider
        {
            /// <summary>
            /// Stores the key names used for extra sorting and predicate generation.
            /// </summary>
            public QueryFromTitle(string[] keys)
            {
                _keys = keys;    // keys 
            }

            public override QueryGenerator CreateCopy()
            {
                return new QueryFromTitle(_keys) { p = p, _keys = _keys };
            }

            // Title
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                // Orders by Title; for IQueryable sources the string ordering is left to the query
                // provider.
                IEnumerable<EventCalendar> pc;
                if (Sorter.Ascending)        // order by 1st sorter
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderBy(d => d.Title) : Source.OrderBy(d => d.Title);
                }
                else
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderByDescending(d => d.Title) : Source.OrderByDescending(d => d.Title);
                }

                suc = true;
                if (Sorter.CurrThenBy != null)
                {
                    // A failed then-by update ends the query with null.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref pc, out suc);
                    if (!suc)
                        return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] sorters = Sorter.ThenBys;
                    var extras = sorters.Where(d => _keys.Contains(d.Name));
                    SortToken[] fps = Sorter.ForwardPath;
                    foreach (var t in extras)
                    {
                        if (t.IsEntityAccess || t.PrevBy != null && t.PrevBy.IsEntityAccess)
                            continue;

                        bool found = false;
                        foreach (var p in fps)    // check if continous key path has been reached
                        {
                            if (p.Name == t.Name)
                            {
                                found = true; break;
                            }
                        }

                        if (!found)
                        {
                            t.CurrDir = Sorter.CurrDir;
                            SortNode tnode;
                            // Appends the sorts for extra keys not yet on the forward path.
                            t.Node.Append(ref pc, Sorter.Ascending, out tnode, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                Expression<Func<EventCalendar, bool>> pred = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> pred0a = null;
                ParameterExpression pe = curr_lambda_para;
                GenSeqPredicates(cntx, lastItem, _keys, pe, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        // Combines the bodies under pe, so _currFilter must be built on
                        // curr_lambda_para.
                        pred = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(pred.Body, this._currFilter.Body), pe);
                        pred0a = delegate(EventCalendar d){
                            return pred0(d) && _currFilter0(d);
                        };
                    }
                    else
                    {
                        pred = _currFilter; pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // Adds no Where when neither a sequence predicate nor a current filter exists.
                    pc = pc is IQueryable<EventCalendar> ? (pc as IQueryable<EventCalendar>).Where(pred) : pc.Where(pred0a ?? pred0);
                }

                return pc;
            }
        }

        public class QueryFromEventStatus : QueryProvider
        {
            /// <summary>
            /// Keys select extra sorts and drive GenSeqPredicates.
            /// </summary>
            public QueryFromEventStatus(string[] keys)
            {
                _keys = keys;    // keys 
            }

            public override QueryGenerator CreateCopy()
            {
                return new QueryFromEventStatus(_keys) { p = p, _keys = _keys };
            }

            // EventStatus
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                // EventStatus is the primary ordering; the direction follows Sorter.Ascending.
                IEnumerable<EventCalendar> pc;
                if (Sorter.Ascending)        // order by 1st sorter
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderBy(d => d.EventStatus) : Source.OrderBy(d => d.EventStatus);
                }
                else
                {
                    pc = Source is IQueryable<EventCalendar> ?
                         (Source as IQueryable<EventCalendar>).OrderByDescending(d => d.EventStatus) : Source.OrderByDescending(d => d.EventStatus);
                }

                suc = true;
                if (Sorter.CurrThenBy != null)
                {
                    // A failed then-by update returns null with suc false.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref pc, out suc);
                    if (!suc)
                        return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    SortToken[] sorters = Sorter.ThenBys;
                    var extras = sorters.Where(d => _keys.Contains(d.Name));
                    SortToken[] fps = Sorter.ForwardPath;
                    foreach (var t in extras)
                    {
                        if (t.IsEntityAccess || t.PrevBy != null && t.PrevBy.IsEntityAccess)
                            continue;

                        bool found = false;
                        foreach (var p in fps)    // check if continous key path has been reached
                        {
                            if (p.Name == t.Name)
                            {
                                found = true; break;
                            }
                        }

                        if (!found)
                        {
                            t.CurrDir = Sorter.CurrDir;
                            SortNode tnode;
                            // Each appended key takes Sorter.CurrDir and Sorter.Ascending; a
                            // failure returns null.
                            t.Node.Append(ref pc, Sorter.Ascending, out tnode, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }

                Expression<Func<EventCalendar, bool>> pred = null;
                Func<EventCalendar, bool> pred0 = null;
                Func<EventCalendar, bool> pred0a = null;
                ParameterExpression pe = curr_lambda_para;
                // Builds continuation predicates from lastItem; a failure returns null.
                GenSeqPredicates(cntx, lastItem, _keys, pe, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(pred.Body, this._currFilter.Body), pe);
                        pred0a = delegate(EventCalendar d){
                            return pred0(d) && _currFilter0(d);
                        };
                    }
                    else
                    {
                        pred = _currFilter; pred0 = _currFilter0;
                    }
                }

                if (pred != null)
                {
                    // Chooses the expression or delegate predicate to match the type of pc.
                    pc = pc is IQueryable<EventCalendar> ? (pc as IQueryable<EventCalendar>).Where(pred) : pc.Where(pred0a ?? pred0);
                }

                return pc;
            }
        }

        public partial class QueryFromSubTitle : QueryProvider
        {
            /// <summary>
            /// Stores the key names for this provider in the inherited _keys field.
            /// </summary>
            public QueryFromSubTitle(string[] keys)
            {
                _keys = keys;    // keys 
            }

            public override QueryGenerator CreateCopy()
            {
                // Shares the _keys array with the source instance and copies p.
                return new QueryFromSubTitle(_keys) { p = p, _keys = _keys };
            }
        }

#endregion
    }
}
