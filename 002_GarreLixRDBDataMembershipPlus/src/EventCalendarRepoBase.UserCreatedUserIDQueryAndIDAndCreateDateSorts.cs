/*
 * Builds sorted and filtered EventCalendar queries. GenQuery in the CreatedUserID query provider
 * starts from Source and applies the sorter's primary node and its then-by chain, then each extra
 * sort key. It then narrows the result with a predicate built from the last item and the current
 * filter. Each sort node orders by one fixed column, using ThenBy or OrderBy forms depending on
 * whether the sequence is already ordered and whether it is a query or an in-memory sequence.
 * Nodes share one lambda parameter through Provider.p. The ID and CreateDate nodes also write
 * ORDER BY text and list the nodes that may follow them.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Transactions;
using System.Data.SqlClient;
using System.Data.Linq.SqlClient;


namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class EventCalendarRepoBase : IJointSet
    {
        public partial class QueryFromUser_CreatedUserID : QueryProvider
        {
            /// <summary>
            /// Returns null with suc false as soon as any sort or predicate step fails. Otherwise
            /// it returns the ordered and filtered sequence, still deferred, so nothing runs until
            /// the caller enumerates it.
            /// </summary>
            public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
            {
                bool asc = Sorter.Ascending;
                IEnumerable<EventCalendar> e;
                if (asc)
                {
                    // Select(d => d) gives a fresh sequence to append sorts to. The IQueryable
                    // test keeps the expression-tree overload, so a query provider can still
                    // translate the whole chain rather than pulling rows into memory.
                    if (Source is IQueryable<EventCalendar>)
                        e = (Source as IQueryable<EventCalendar>).Select(d => d);
                    else e = Source.Select(d => d);
                }
                else
                {
                    if (Source is IQueryable<EventCalendar>)
                        e = (Source as IQueryable<EventCalendar>).Select(d => d);
                    else e = Source.Select(d => d);
                }
                // suc is set here as well as by Append so it is definitely assigned before any
                // early return.
                SortNode sn; suc = true;
                // The primary node sorts first; sn receives the node that was applied, and its
                // CurrThenBy carries the rest of the chain.
                Sorter.Node.Append(ref e, asc, out sn, out suc);
                if (!suc) return null;
                // The then-by chain runs only after the primary node, so the primary node sees an
                // unordered sequence and uses OrderBy; each later node sees an ordered one and
                // uses ThenBy.
                if (sn != null && sn.CurrThenBy != null)
                {
                    sn.CurrThenBy.UpdateQuery(ref e, out suc);
                    if (!suc) return null;
                }
                // The extra sort keys are appended after the whole then-by chain, in the same asc
                // direction as the sorter, so they only break ties left by the earlier keys.
                SortToken[] skeys = _skeys;
                if (skeys != null && skeys.Length > 0)
                {
                    foreach (var s in skeys)
                    {
                        s.Node.Append(ref e, asc, out sn, out suc);
                        if (!suc) return null;
                    }
                }

                // pred is the expression form, used for IQueryable sources. pred0 is the compiled
                // form, used for in-memory sequences. criteria holds the compiled form of the
                // combined predicate when a filter is also present.
                Expression<Func<EventCalendar, bool>> pred = null;
                Func<EventCalendar, bool> criteria = null;

                Func<EventCalendar, bool> pred0 = null;

                ParameterExpression p;
                // Reusing the filter's parameter matters because AndAlso below merges the two
                // lambda bodies; a body built on a different ParameterExpression would refer to an
                // unbound parameter.
                if (_currFilter != null) p = _currFilter.Parameters[0];
                else
                {
                    // The fallback parameter is created once and cached in curr_lambda_para, so
                    // repeated calls build predicates over the same parameter.
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d");
                    p = curr_lambda_para;
                }

                List<string> propnames = new List<string>();
                // A null _skeys adds no key names, as the sort step above tolerates a null key
                // array.
                if (_skeys != null)
                foreach (SortToken t in _skeys) propnames.Add(t.Name);

                // The sort key names go with lastItem so the generated predicates can refer to the
                // same properties the sequence is ordered by.
                GenSeqPredicates(cntx, lastItem, propnames.ToArray(), p, out pred, out pred0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                {
                    // With both a sequence predicate and a filter, both bodies are joined over the
                    // shared parameter p. The compiled form checks pred0 first and evaluates the
                    // filter only when pred0 passes.
                    if (pred != null)
                    {
                        Expression body = Expression.AndAlso(pred.Body, _currFilter.Body);
                        pred = Expression.Lambda<Func<EventCalendar, bool>>(body, new ParameterExpression[] { p });
                        criteria = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        // With no sequence predicate the filter alone is used; criteria stays
                        // null, so the in-memory branch below falls back to pred0, which now holds
                        // _currFilter0.
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // When both pred and _currFilter are null, the sorted sequence is returned
                // unfiltered.
                if (pred != null)
                {
                    // The query branch gets the expression so the provider can translate it; the
                    // in-memory branch needs a delegate.
                    if (e is IQueryable<EventCalendar>) e = (e as IQueryable<EventCalendar>).Where(pred);
                    else e = e.Where(criteria != null ? criteria : pred0);
                }

                return e;
            }
        }

        /// <summary>
        /// Sort node for the string ID column of EventCalendar. Name and Property both return "ID".
        /// It takes no nested Next node, so any further ordering comes only from its then-by
        /// options.
        /// </summary>
        public class IDSort : SortNode
        {
            public IDSort() { }

            /// <summary>
            /// The flag values are stored on the base node. loadOptions passes them, for example
            /// nullable true for the optional columns and nullable plus wrapped for EventTypeID.
            /// </summary>
            public IDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            public override SortNode CreateNode() { return new IDSort(); }

            public override string Name { get { return "ID"; } }

            public override string Property { get { return "ID"; } }

            /// <summary>
            /// The getter returns null and the setter discards the value, so this node never chains
            /// to a nested member.
            /// </summary>
            public override SortNode Next
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// Because Append sets next to this node, next.CurrThenBy is this node's own selected
            /// then-by. Recursion runs down that chain until a node has no CurrThenBy or a step
            /// fails.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

                // A null Asc means the caller has no preference, and the node's own Ascending
                // setting decides the direction.
                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                // Provider.p, when set by the other Append overload, keeps this selector on the
                // same parameter as earlier nodes. Otherwise a new parameter named d is made for
                // T.
                ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                // With an Accessor, ID is read from that expression rather than directly from the
                // parameter, while the lambda still takes p. This lets the column be reached
                // through a path from T.
                Expression<Func<T, String>> sel =
                    Provider.Accessor == null ?
                    (Expression.Lambda(Expression.PropertyOrField(p, "ID"), new ParameterExpression[] { p }) as Expression<Func<T, String>>) :
                    (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"), new ParameterExpression[] { p }) as Expression<Func<T, String>>);
                // The compiled delegate is used only for in-memory sequences; queries receive the
                // expression tree.
                Func<T, String> sl = sel.Compile();
                // Order of tests matters: an IOrderedQueryable is also an IQueryable, and an
                // IOrderedEnumerable is also an IEnumerable. The ordered cases must be checked
                // first so an earlier sort is extended with ThenBy, not replaced by OrderBy. For
                // example, sorting by CreateDate then ID: CreateDate sees a plain query and
                // applies OrderBy, then ID sees an ordered query and applies ThenBy.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(sl);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(sl);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(sl);
                    else Enum = Enum.OrderByDescending(sl);
                }
            }

            /// <summary>
            /// Same ordering rules as the overload above, but the column is read from the given cac
            /// expression. p is written to Provider.p, which is shared state: later nodes that use
            /// the overload without p pick up the same parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                Provider.p = p;

                Expression<Func<T, String>> sel = (Expression.Lambda(Expression.PropertyOrField(cac, "ID"), new ParameterExpression[] { p }) as Expression<Func<T, String>>);
                Func<T, String> sl = sel.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(sl);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(sl);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(sl);
                    else Enum = Enum.OrderByDescending(sl);
                }
            }

            /// <summary>
            /// Writes the ORDER BY term for ID using the node's own Ascending. The direction passed
            /// to Append does not affect the SQL.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // The comma goes in only when earlier terms exist. A first ascending call gives
                // schema, the quoted EventCalendar table, a dot, the quoted ID and " ASC"; a
                // second term adds ", " before its own text.
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                String s = Ascending ? "ASC" : "DESC";

                // Without an appended path the column is qualified by the mapped dbo schema and
                // table name. With a path, CurrentPath is used as the prefix instead, so joined
                // sets are ordered through their alias path.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "EventCalendar" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + s);
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + s);
            }

            /// <summary>
            /// Builds the candidate nodes that may follow ID. ID is left out, so a chain does not
            /// repeat the column it just sorted by. The column sorts come first, then the reference
            /// sorts that reach related tables.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> sopts = new List<SortNode>
                    {
                        new CreateDateSort(false, false, false, false),
                        new EventDurationSort(false, false, false, false),
                        new StartDateSort(false, false, false, false),
                        new TitleSort(false, false, false, false),
                        new EventStatusSort(true, false, false, false),
                        new SubTitleSort(true, false, false, false),
                        new ApplicationIDSort(true, false, false, false),
                        new CreatedUserIDSort(true, false, false, false),
                        new EventTypeIDSort(true, true, false, false),
                        new GroupIDSort(true, false, false, false),
                        new UserIDSort(true, false, false, false),
                    };
                sopts.AddRange(new SortNode[]{
                        new Application_RefSort(true, false, false),
                        new EventTypeRefSort(true, false, false),
                        new UserGroupRefSort(true, false, false),
                        new User_UserIDSort(true, false, false),
                        new User_CreatedUserIDSort(true, false, false),
                        }
                );

                // In a chain that is not the top chain, every candidate is marked the same way.
                // The first CurrTableSortBase among the previous node's options is added too; the
                // loop stops after the first match, so at most one is added.
                if (!IsTopChain)
                {
                    foreach (SortNode n in sopts) { n.IsTopChain = false; }
                    if (PrevBy != null)
                    {
                        foreach (SortNode n in PrevBy.ThenBys)
                        {
                            if (n is CurrTableSortBase)
                            {
                                sopts.Add(n);
                                break;
                            }
                        }
                    }
                }

                // The candidate list is fixed into _thenBys, the array the base node offers as
                // follow-up sorts.
                _thenBys = sopts.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the CreateDate column, built like IDSort but with a DateTime selector. It
        /// offers IDSort among its follow-up options.
        /// </summary>
        public class CreateDateSort : SortNode
        {
            public CreateDateSort() { }

            public CreateDateSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            public CreateDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            public override SortNode CreateNode() { return new CreateDateSort(); }

            public override string Name { get { return "CreateDate"; } }

            public override string Property { get { return "CreateDate"; } }

            public override SortNode Next
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// Applies CreateDate, then follows this node's CurrThenBy recursively. It stops when a
            /// node has no CurrThenBy or a step reports failure.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                // The parameter comes from Provider.p when an earlier node has set it; otherwise a
                // fresh one named d is made.
                ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                // The selector's result type is DateTime, so the key matches the column type used
                // for both the query and the compiled delegate.
                Expression<Func<T, DateTime>> sel =
                    Provider.Accessor == null ?
                    (Expression.Lambda(Expression.PropertyOrField(p, "CreateDate"), new ParameterExpression[] { p }) as Expression<Func<T, DateTime>>) :
                    (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "CreateDate"), new ParameterExpression[] { p }) as Expression<Func<T, DateTime>>);
                Func<T, DateTime> sl = sel.Compile();
                // Ordered forms are tested before plain forms so an existing ordering is extended
                // with ThenBy, not restarted with OrderBy.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(sl);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(sl);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(sl);
                    else Enum = Enum.OrderByDescending(sl);
                }
            }

            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                // Stores p in the shared provider so nodes appended later in this chain reuse the
                // same parameter.
                Provider.p = p;

                // Reads CreateDate from the cac expression rather than from p directly, while the
                // lambda still takes p.
                Expression<Func<T, DateTime>> sel = (Expression.Lambda(Expression.PropertyOrField(cac, "CreateDate"), new ParameterExpression[] { p }) as Expression<Func<T, DateTime>>);
                Func<T, DateTime> sl = sel.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(sl);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(sl);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(sl);
                    else Enum = Enum.OrderByDescending(sl);
                }
            }

            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                String s = Ascending ? "ASC" : "DESC";

                // Mirrors the ID node: the table-qualified name without a path, or CurrentPath
                // plus the quoted column with one, followed by the node's own ASC or DESC.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "EventCalendar" + rspecs._erq + "." + rspecs._elq + "CreateDate" + rspecs._erq + " " + s);
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "CreateDate" + rspecs._erq + " " + s);
            }

            /// <summary>
            /// Same candidate list as for ID, except that CreateDate is left out and IDSort takes
            /// its place, so CreateDate is not offered after itself.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> sopts = new List<SortNode>
                    {
                        new IDSort(false, false, false, false),
                        new EventDurationSort(false, false, false, false),
                        new StartDateSort(false, false, false, false),
                        new TitleSort(false, false, false, false),
                        new EventStatusSort(true, false, false, false),
                        new SubTitleSort(true, false, false, false),
                        new ApplicationIDSort(true, false, false, false),
                        new CreatedUserIDSort(true, false, false, false),
                        new EventTypeIDSort(true, true, false, false),
                        new GroupIDSort(true, false, false, false),
                        new UserIDSort(true, false, false, false),
                    };
                sopts.AddRange(new SortNode[]{
                        new Application_RefSort(true, false, false),
                        new EventTypeRefSort(true, false, false),
                        new UserGroupRefSort(true, false, false),
                        new User_UserIDSort(true, false, false),
                        new User_CreatedUserIDSort(true, false, false),
                        }
                );

                // The same not-top-chain handling applies: all candidates are marked, and at most
                // one CurrTableSortBase from the previous node's options is added.
                if (!IsTopChain)
                {
                    foreach (SortNode n in sopts) { n.IsTopChain = false; }
                    if (PrevBy != null)
                    {
                        foreach (SortNode n in PrevBy.ThenBys)
                        {
                            if (n is CurrTableSortBase)
                            {
                                sopts.Add(n);
                                break;
                            }
                        }
                    }
                }

                _thenBys = sopts.ToArray();
            }
        }

        public partial class EventDurationSort : SortNode
        {
            /// <summary>
            /// Sort node for the EventDuration column, built the same way as the ID and CreateDate
            /// nodes but keyed by TimeSpan.
            /// </summary>
            public EventDurationSort() { }

            public EventDurationSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            public EventDurationSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            public override SortNode CreateNode() { return new EventDurationSort(); }

            public override string Name { get { return "EventDuration"; } }

            public override string Property { get { return "EventDuration"; } }

            public override SortNode Next
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// Applies EventDuration, then recurses through this node's CurrThenBy chain until a
            /// node has none or a step fails.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

                // A null Asc falls back to the node's Ascending setting.
                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                // Reuses the provider's shared parameter when one exists so all keys in a chain
                // refer to the same lambda parameter.
                ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                // The TimeSpan selector reads EventDuration from the Accessor path when one is
                // set, otherwise directly from p.
                Expression<Func<T, TimeSpan>> sel =
                    Provider.Accessor == null ?
                    (Expression.Lambda(Expression.PropertyOrField(p, "EventDuration"), new ParameterExpression[] { p }) as Expression<Func<T, TimeSpan>>) :
                    (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "EventDuration"), new ParameterExpression[] { p }) as Expression<Func<T, TimeSpan>>);
                Func<T, TimeSpan> sl = sel.Compile();
                // The ordered query is tested before the plain query, and the ordered sequence
                // before the plain sequence, so earlier keys remain the primary ordering.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(sl);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(sl);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(sl);
                    else Enum = Enum.OrderByDescending(sl);
                }
            }

            /// <summary>
            /// Records p as the shared provider parameter before reading EventDuration from the cac
            /// expression. Later nodes in the chain then reuse the same parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                Provider.p = p;

                Expression<Func<T, TimeSpan>> sel = (Expression.Lambda(Expression.PropertyOrField(cac, "EventDuration"), new ParameterExpression[] { p }) as Expression<Func<T, TimeSpan>>);
                Func<T, TimeSpan> sl = sel.Compile();
                // The same four-way choice as above: ThenBy on already-ordered input, OrderBy
                // otherwise. The expression goes to queries and the compiled delegate to in-memory
                // sequences.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(sl);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(sl);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(sl);
                    else Enum = Enum.OrderByDescending(sl);
                }
            }

        }
    }
}
