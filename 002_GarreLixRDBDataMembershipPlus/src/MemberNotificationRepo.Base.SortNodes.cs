/*
 * Defines sort nodes for member notification records that order an in-memory or queryable sequence
 * by one column and write the matching SQL ORDER BY fragment. UpdateQuery applies a node through
 * Append, then hands the sequence to the node held in CurrThenBy, so a chain of nodes becomes one
 * OrderBy followed by ThenBy calls. Append builds its key lambda over a parameter that can be
 * shared through Provider.p, and reads the key from Provider.Accessor when that is set.
 * loadOptions fills _thenBys with the nodes that may follow this one: the table's other columns
 * and three reference sorts, plus, below the top of a chain, one table-level option taken from the
 * previous node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class MemberNotificationRepoBase : IJointSet
    {
        public partial class PriorityLevelSort : SortNode
        {
            /// <summary>
            /// Column read by the key selector and written into the ORDER BY fragment by ToSql.
            /// </summary>
            public override string Property { get { return @"PriorityLevel"; } }

            /// <summary>
            /// Always null, and the setter discards its value, so UpdateQuery chains through
            /// CurrThenBy, not through Next.
            /// </summary>
            public override SortNode Next
            {
                get
                {
                    return null;

                }
                set { ;}
            }

            /// <summary>
            /// Applies this column, then recurses into CurrThenBy if one is selected and Suc is
            /// true. Example: on an unordered IQueryable, a PriorityLevel node whose CurrThenBy is
            /// a Title node yields OrderBy(PriorityLevel) and then ThenBy(Title), because the
            /// second Append sees an IOrderedQueryable.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode thenby;
                // Append sets thenby to this node, so the CurrThenBy tested below is this node's
                // own selection.
                Append<T>(ref Enum, out thenby, out Suc);
                if (thenby.CurrThenBy != null && Suc)
                    thenby.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // Passes Asc as null, so the node's own Ascending flag decides the direction.
                Append(ref Enum, null, out next, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc,
                                                        out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                // A non-null Asc overrides Ascending for this call only; ToSql always reads
                // Ascending.
                bool asc = (Asc != null ? Asc.Value : Ascending);
                // Reuses the parameter stored in Provider.p when there is one, so an accessor
                // expression built over that parameter stays bound inside this lambda; otherwise a
                // fresh parameter named d is made.
                ParameterExpression d = Provider.p ?? Expression.Parameter(typeof(T), "d");
                // The key is read from Provider.Accessor when it is set, otherwise straight from
                // the element. The member must be of type short exactly: a lambda with any other
                // return type makes the as-cast yield null.
                Expression<Func<T, short>> keySelector =
                    Expression.Lambda(
                    Expression.PropertyOrField(Provider.Accessor ?? (Expression)d, @"PriorityLevel"),
                    d) as Expression<Func<T, short>>;
                // The compiled delegate is used by the in-memory branches; the queryable branches
                // pass the expression tree so the query provider can translate it.
                Func<T, short> keySelectorC =
                    keySelector.Compile();

                /// executing...
                if (Enum is IOrderedQueryable<T>)
                {
                    // IOrderedQueryable is also IQueryable, so it is tested first. An existing
                    // order then gains this column as a tie-breaker instead of being replaced by a
                    // new OrderBy.
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    // Unordered queryable: this column becomes the primary key of a new ordering.
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // Already ordered in memory: the compiled key only breaks ties left by the
                    // earlier keys.
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorC);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorC);
                }
                else
                {
                    // Any other sequence is sorted by the compiled key; LINQ's OrderBy is stable,
                    // so elements with equal keys keep their incoming order.
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorC);
                    else
                        Enum = Enum.OrderByDescending(keySelectorC);
                }
            }


            /// <summary>
            /// Variant for callers that supply both the lambda parameter p and the expression cac
            /// the member is read from; Provider.Accessor is not consulted here.
            /// </summary>
            public override void Append<T>(ParameterExpression p,
                                           Expression cac,
                                       ref IEnumerable<T> Enum, bool? Asc,
                                       out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc != null ? Asc.Value : Ascending);

                // Stores p in Provider.p, so later calls to the overload without p build their
                // lambdas over this same parameter object.
                Provider.p = p;

                // cac must be an expression over p whose type has a PriorityLevel member of type
                // short; PropertyOrField throws if no such member exists.
                Expression<Func<T, short>> keySelector =
                    Expression.Lambda(
                    Expression.PropertyOrField(cac, @"PriorityLevel"),
                    p) as Expression<Func<T, short>>;

                Func<T, short> keySelectorC =
                    keySelector.Compile();

                /// executing...
                if (Enum is IOrderedQueryable<T>)
                {
                    // Same four-way dispatch as the overload above: the expression tree for
                    // queryables, the compiled delegate for in-memory sequences.
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }

                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorC);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorC);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorC);
                    else
                        Enum = Enum.OrderByDescending(keySelectorC);
                }
            }

            /// <summary>
            /// Adds this column to sqlexpr.OrderExpr; cntx and joins are not read.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A comma goes in only when earlier keys exist. Example: with one key already
                // present and Ascending false, the text gains a comma, the quoted PriorityLevel
                // column and DESC.
                string div = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // With no path appended, the column is qualified by the mapped dbo schema and the
                // quoted MemberNotifications table; otherwise sqlexpr.CurrentPath is the prefix.
                // _elq and _erq from rspecs wrap each identifier.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(div + rspecs.mapSchema("dbo") + rspecs._elq + @"MemberNotifications" + rspecs._erq + @"." + rspecs._elq + @"PriorityLevel" + rspecs._erq + @" " + (Ascending ? @"ASC" : @"DESC"));
                else
                    sqlexpr.OrderExpr.Append(div + sqlexpr.CurrentPath + rspecs._elq + @"PriorityLevel" + rspecs._erq + @" " + (Ascending ? @"ASC" : @"DESC"));
            }

            /// <summary>
            /// Rebuilds _thenBys, the nodes offered as successors of this one. This column is left
            /// out, so it cannot follow itself.
            /// </summary>
            protected override void loadOptions()
            {
                // Flags are nullable, wrapped, isbool and isnamed. The ReadOnce, Boockmarked and
                // Processed options are nullable wrapped booleans, and ProcessedDate is nullable
                // and wrapped but not boolean. The array holds eleven column options.
                List<SortNode> cur_but_nxtnop = new List<SortNode>(
                    new SortNode[] {new IDSort(false, false, false, false),
                              new CreatedDateSort(false, false, false, false),
                              new TitleSort(false, false, false, false),
                             new ReadOnceSort(true, true, true, false),
             new ReadCountSort(false, false, false, false),
             new BoockmarkedSort(true, true, true, false),
             new ProcessedSort(true, true, true, false),
             new ProcessedDateSort(true, true, false, false),
             new ApplicationIDSort(false, false, false, false),
             new TypeIDSort(false, false, false, false),
             new UserIDSort(false, false, false, false)
                    });
                // The reference sorts use the three-flag constructor and leave IsBool unset, which
                // brings the list to 14 entries.
                cur_but_nxtnop.AddRange(
                    new SortNode[] {new Application_RefSort(false, false, false), new MemberNotificationTypeRefSort(false, false, false), new UserRefSort(false, false, false)});

                // Below the top of a chain, every option is marked as not being at the top, and
                // one option may be inherited from the previous node.
                if (!IsTopChain)
                {
                    SortNode x;
                    foreach (var item in cur_but_nxtnop)
                    {
                        x = item;
                        x.IsTopChain = false;
                    }

                    if (this.PrevBy != null)
                    {
                        // Only the first CurrTableSortBase among PrevBy.ThenBys is added, as the
                        // same instance rather than a new one, giving 15 entries. With no PrevBy
                        // or no match, the list stays at 14.
                        foreach (var item in PrevBy.ThenBys)
                        {
                            x = item;
                            if (x is CurrTableSortBase)
                            {
                                cur_but_nxtnop.Add(x);
                                break;
                            }
                        }
                    }
                }

                // Replaces any earlier _thenBys. The option objects are created fresh on every
                // call.
                _thenBys = cur_but_nxtnop.ToArray();
            }
        }

        /// <summary>
        /// Implements a sort node of type TitleSort
        /// </summary>
        public class TitleSort : SortNode
        {

            /// <summary>
            /// Used by CreateNode; every flag keeps its default.
            /// </summary>
            public TitleSort() { }
            /// <summary>
            /// Three-flag form; IsBool is left at its default.
            /// </summary>
            public TitleSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;

                this.IsItemNamed = isnamed;
            }
            /// <summary>
            /// Four-flag form used by the option lists; Title options are built with all four flags
            /// false.
            /// </summary>
            public TitleSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;

                this.IsItemNamed = isnamed;
            }

            /// <summary>
            /// Returns a new TitleSort with default flags; nothing from this node's state is
            /// carried over.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new TitleSort();
            }

            /// <summary>
            /// Name and Property both return Title.
            /// </summary>
            public override string Name { get { return @"Title"; } }

            public override string Property { get { return @"Title"; } }

            /// <summary>
            /// Always null, with an ignored setter, as in the other nodes here.
            /// </summary>
            public override SortNode Next
            {
                get
                {
                    return null;

                }
                set
                {
                    ;
                }
            }

            /// <summary>
            /// Applies Title, then the selected successor, in the same way as
            /// PriorityLevelSort.UpdateQuery.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode thenby;
                Append<T>(ref Enum, out thenby, out Suc);
                if (thenby.CurrThenBy != null && Suc)
                    thenby.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // Null Asc falls back to the node's Ascending flag.
                Append(ref Enum, null, out next, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc,
                                                        out SortNode next, out bool Suc)
            {

                Suc = true;
                next = this;
                bool asc = (Asc != null ? Asc.Value : Ascending);
                // Same parameter reuse as in PriorityLevelSort; the key type here is string, so
                // the Title member must be a string for the cast to succeed.
                ParameterExpression d = Provider.p ?? Expression.Parameter(typeof(T), "d");
                Expression<Func<T, string>> keySelector =
                    Expression.Lambda(
                    Expression.PropertyOrField(Provider.Accessor ?? (Expression)d, @"Title"),
                    d) as Expression<Func<T, string>>;
                // Compiled for the in-memory branches only.
                Func<T, string> keySelectorC =
                    keySelector.Compile();

                /// executing...
                if (Enum is IOrderedQueryable<T>)
                {
                    // An existing queryable order gets Title as a secondary key.
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    // An unordered queryable starts a new order on Title.
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // In memory, string keys go through the default comparer, which is
                    // culture-sensitive and puts null before every other string in ascending
                    // order.
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorC);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorC);
                }
                else
                {
                    // A plain sequence gets a stable OrderBy on Title.
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorC);
                    else
                        Enum = Enum.OrderByDescending(keySelectorC);
                }
            }


            /// <summary>
            /// Caller-supplied parameter and source expression; Provider.Accessor is bypassed.
            /// </summary>
            public override void Append<T>(ParameterExpression p,
                                           Expression cac,
                                       ref IEnumerable<T> Enum, bool? Asc,
                                       out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc != null ? Asc.Value : Ascending);

                // Publishes p through Provider.p for later calls to the parameterless overloads.
                Provider.p = p;

                // cac must expose a string member named Title.
                Expression<Func<T, string>> keySelector =
                    Expression.Lambda(
                    Expression.PropertyOrField(cac, @"Title"),
                    p) as Expression<Func<T, string>>;

                Func<T, string> keySelectorC =
                    keySelector.Compile();

                /// executing...
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }

                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorC);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorC);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorC);
                    else
                        Enum = Enum.OrderByDescending(keySelectorC);
                }
            }

            /// <summary>
            /// Writes Title with the direction from Ascending, never from an Asc argument.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A comma goes in only when OrderExpr already holds a key.
                string div = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // Full schema and table prefix without a path; CurrentPath prefix with one.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(div + rspecs.mapSchema("dbo") + rspecs._elq + @"MemberNotifications" + rspecs._erq + @"." + rspecs._elq + @"Title" + rspecs._erq + @" " + (Ascending ? @"ASC" : @"DESC"));
                else
                    sqlexpr.OrderExpr.Append(div + sqlexpr.CurrentPath + rspecs._elq + @"Title" + rspecs._erq + @" " + (Ascending ? @"ASC" : @"DESC"));
            }

            /// <summary>
            /// Same option list as PriorityLevelSort, with PriorityLevel in place of Title, so
            /// Title is not offered as its own successor.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> cur_but_nxtnop = new List<SortNode>(
                    new SortNode[] {new IDSort(false, false, false, false),
                              new CreatedDateSort(false, false, false, false),
                              new PriorityLevelSort(false, false, false, false),
                             new ReadOnceSort(true, true, true, false),
             new ReadCountSort(false, false, false, false),
             new BoockmarkedSort(true, true, true, false),
             new ProcessedSort(true, true, true, false),
             new ProcessedDateSort(true, true, false, false),
             new ApplicationIDSort(false, false, false, false),
             new TypeIDSort(false, false, false, false),
             new UserIDSort(false, false, false, false)
                    });
                // Adds the three reference sorts, for 14 options.
                cur_but_nxtnop.AddRange(
                    new SortNode[] {new Application_RefSort(false, false, false), new MemberNotificationTypeRefSort(false, false, false), new UserRefSort(false, false, false)});

                // Below the top of a chain, options are marked as not at the top and may gain one
                // inherited table-level option.
                if (!IsTopChain)
                {
                    SortNode x;
                    foreach (var item in cur_but_nxtnop)
                    {
                        x = item;
                        x.IsTopChain = false;
                    }

                    if (this.PrevBy != null)
                    {
                        // At most one item is carried over, the first CurrTableSortBase found.
                        foreach (var item in PrevBy.ThenBys)
                        {
                            x = item;
                            if (x is CurrTableSortBase)
                            {
                                cur_but_nxtnop.Add(x);
                                break;
                            }
                        }
                    }
                }

                // The array replaces any options from an earlier call.
                _thenBys = cur_but_nxtnop.ToArray();
            }
        }

        /// <summary>
        /// Implements a sort node of type ReadOnceSort
        /// </summary>
        public class ReadOnceSort : SortNode
        {

            /// <summary>
            /// Used by CreateNode with default flags.
            /// </summary>
            public ReadOnceSort() { }
            public ReadOnceSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;

                this.IsItemNamed = isnamed;
            }
            /// <summary>
            /// In the other nodes' option lists this type is built as nullable, wrapped and
            /// boolean.
            /// </summary>
            public ReadOnceSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;

                this.IsItemNamed = isnamed;
            }

            /// <summary>
            /// Fresh instance with default flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new ReadOnceSort();
            }

            /// <summary>
            /// Name and Property are both ReadOnce.
            /// </summary>
            public override string Name { get { return @"ReadOnce"; } }

            public override string Property { get { return @"ReadOnce"; } }

            /// <summary>
            /// Never returns a node; the set value is thrown away.
            /// </summary>
            public override SortNode Next
            {
                get
                {
                    return null;

                }
                set
                {
                    ;
                }
            }

            /// <summary>
            /// Applies ReadOnce first, then the successor chosen in CurrThenBy.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode thenby;
                Append<T>(ref Enum, out thenby, out Suc);
                if(thenby.CurrThenBy != null && Suc)
                    thenby.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // Direction falls back to Ascending because Asc is null.
                Append(ref Enum, null, out next, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc,
                                                        out SortNode next, out bool Suc)
            {

                Suc = true;
                next = this;
                // An explicit Asc wins over Ascending for this call.
                bool asc = (Asc != null ? Asc.Value : Ascending);
                ParameterExpression d = Provider.p ?? Expression.Parameter(typeof(T), "d");
                // The key type is bool?, so the ReadOnce member must be a nullable bool. In
                // memory, ascending order puts null first, then false, then true.
                Expression<Func<T, bool?>> keySelector =
                    Expression.Lambda(
                    Expression.PropertyOrField(Provider.Accessor ?? (Expression)d, @"ReadOnce"),
                    d) as Expression<Func<T, bool?>>;
                // Delegate used only when Enum is not a queryable.
                Func<T, bool?> keySelectorC =
                    keySelector.Compile();

                /// executing...
                if (Enum is IOrderedQueryable<T>)
                {
                    // Queryables get the expression tree so the ordering stays translatable.
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // An ordered in-memory sequence gets ReadOnce as a tie-breaker.
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorC);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorC);
                }
                else
                {
                    // An unordered in-memory sequence is sorted on ReadOnce as its first key.
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorC);
                    else
                        Enum = Enum.OrderByDescending(keySelectorC);
                }
            }


            /// <summary>
            /// Uses p and cac from the caller instead of Provider.p and Provider.Accessor.
            /// </summary>
            public override void Append<T>(ParameterExpression p,
                                           Expression cac,
                                       ref IEnumerable<T> Enum, bool? Asc,
                                       out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc != null ? Asc.Value : Ascending);

                // Later calls to the parameterless overloads reuse this parameter through
                // Provider.p.
                Provider.p = p;

                // cac must have a bool? member named ReadOnce, or the cast yields null.
                Expression<Func<T, bool?>> keySelector =
                    Expression.Lambda(
                    Expression.PropertyOrField(cac, @"ReadOnce"),
                    p) as Expression<Func<T, bool?>>;

                Func<T, bool?> keySelectorC =
                    keySelector.Compile();

                /// executing...
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }

                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorC);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorC);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorC);
                    else
                        Enum = Enum.OrderByDescending(keySelectorC);
                }
            }

            /// <summary>
            /// Adds the quoted ReadOnce column with ASC or DESC taken from Ascending.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A comma goes in only when OrderExpr already has content.
                string div = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // Table-qualified when no path is appended, otherwise prefixed by
                // sqlexpr.CurrentPath.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(div + rspecs.mapSchema("dbo") + rspecs._elq + @"MemberNotifications" + rspecs._erq + @"." + rspecs._elq + @"ReadOnce" + rspecs._erq + @" " + (Ascending ? @"ASC" : @"DESC"));
                else
                    sqlexpr.OrderExpr.Append(div + sqlexpr.CurrentPath + rspecs._elq + @"ReadOnce" + rspecs._erq + @" " + (Ascending ? @"ASC" : @"DESC"));
            }

            /// <summary>
            /// ReadOnce is left out of its own options; PriorityLevel and Title both appear.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> cur_but_nxtnop = new List<SortNode>(
                    new SortNode[] {new IDSort(false, false, false, false),
                              new CreatedDateSort(false, false, false, false),
                              new PriorityLevelSort(false, false, false, false),
                              new TitleSort(false, false, false, false),
             new ReadCountSort(false, false, false, false),
             new BoockmarkedSort(true, true, true, false),
             new ProcessedSort(true, true, true, false),
             new ProcessedDateSort(true, true, false, false),
             new ApplicationIDSort(false, false, false, false),
             new TypeIDSort(false, false, false, false),
             new UserIDSort(false, false, false, false)
                    });
                // Three reference sorts bring the list to 14 entries.
                cur_but_nxtnop.AddRange(
                    new SortNode[] {new Application_RefSort(false, false, false), new MemberNotificationTypeRefSort(false, false, false), new UserRefSort(false, false, false)});

                // Below the top of a chain, every option is flagged accordingly before any
                // inherited option is added.
                if (!IsTopChain)
                {
                    SortNode x;
                    foreach (var item in cur_but_nxtnop)
                    {
                        x = item;
                        x.IsTopChain = false;
                    }

                    if (this.PrevBy != null)
                    {
                        // Adds the first CurrTableSortBase from PrevBy.ThenBys, reusing the same
                        // instance, then stops.
                        foreach (var item in PrevBy.ThenBys)
                        {
                            x = item;
                            if (x is CurrTableSortBase)
                            {
                                cur_but_nxtnop.Add(x);
                                break;
                            }
                        }
                    }
                }

                // Replaces the previous option array.
                _thenBys = cur_but_nxtnop.ToArray();
            }
        }

        /// <summary>
        /// Implements a sort node of type ReadCountSort
        /// </summary>
        public partial class ReadCountSort : SortNode
        {

            /// <summary>
            /// Used by CreateNode; flags keep their defaults.
            /// </summary>
            public ReadCountSort() { }
            public ReadCountSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;

                this.IsItemNamed = isnamed;
            }
            /// <summary>
            /// In the other nodes' option lists this type is built with all four flags false.
            /// </summary>
            public ReadCountSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;

                this.IsItemNamed = isnamed;
            }

            /// <summary>
            /// New ReadCountSort with default flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new ReadCountSort();
            }

            /// <summary>
            /// Name and Property are both ReadCount.
            /// </summary>
            public override string Name { get { return @"ReadCount"; } }

            public override string Property { get { return @"ReadCount"; } }

            /// <summary>
            /// Always null; assignments are ignored.
            /// </summary>
            public override SortNode Next
            {
                get
                {
                    return null;

                }
                set
                {
                    ;
                }
            }

            /// <summary>
            /// Applies ReadCount, then follows CurrThenBy while Suc stays true.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode thenby;
                Append<T>(ref Enum, out thenby, out Suc);
                if(thenby.CurrThenBy != null && Suc)
                    thenby.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // Passes Asc as null, so the direction falls back to Ascending.
                Append(ref Enum, null, out next, out Suc);
            }
        }
    }
}
