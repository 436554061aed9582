/*
 * Defines sort nodes that order user records by one member, either on LINQ sequences or as SQL
 * ORDER BY text. Each Append builds a key selector for its member and picks ThenBy when the input
 * is already ordered, or OrderBy otherwise. Queryables get the expression tree, and in-memory
 * sequences get a compiled delegate. The nodes share state through Provider: the Append overload
 * that takes a parameter and an accessor stores that parameter in Provider.p, and the simpler
 * overload later reuses it. loadOptions fills _thenBys with the nodes allowed to follow this one.
 * CurrTableSort forwards to its Next node and resets the SQL join path back to the users table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserRepoBase : IJointSet
    {
        public partial class LastLoginDateSort : SortNode
        {
            /// <summary>
            /// The direction comes from Asc when given and falls back to the node's Ascending
            /// property. Suc is always set to true, and next is this node, so UpdateQuery continues
            /// from this node's CurrThenBy.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                var asc = Asc == null ? Ascending : Asc.Value;

                // Reusing Provider.p keeps the key selector bound to the same parameter that an
                // accessor or earlier node was built on. A fresh parameter named d is made only
                // when none has been stored.
                var param = Provider.p == null ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;
                // With an Accessor set, LastLoginDate is read off that expression, such as a path
                // to a related entity, instead of directly off the parameter. Both forms become a
                // lambda over the same parameter.
                System.Linq.Expressions.Expression<Func<T, DateTime?>> keySelector =
                    Provider.Accessor == null ?
                    System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(param, "LastLoginDate"), param) as System.Linq.Expressions.Expression<Func<T, DateTime?>> :
                    System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "LastLoginDate"), param) as System.Linq.Expressions.Expression<Func<T, DateTime?>>;

                // The delegate serves the in-memory branches below. The queryable branches pass
                // the expression tree instead, so a query provider can translate it.
                System.Func<T, DateTime?> compiled = keySelector.Compile();

                // Ordered queryables are tested before plain queryables because every
                // IOrderedQueryable is also an IQueryable. Calling OrderBy on it would drop the
                // ordering already applied.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    // For example, if Enum was already ordered by Username, ThenBy here gives rows
                    // by Username, then by LastLoginDate within equal usernames.
                    if (asc) Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keySelector);
                    else Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    // An unordered queryable starts a new ordering, so this key becomes the
                    // primary sort.
                    if (asc) Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keySelector);
                    else Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    // In-memory sequences already sorted keep their earlier keys and add this one
                    // as a secondary key through the compiled delegate.
                    if (asc) Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(compiled);
                    else Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    // Any other sequence is sorted from scratch in memory. The static call and the
                    // extension call on the next line run the same Enumerable method.
                    if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, compiled);
                    else Enum = Enum.OrderByDescending(compiled);
                }
            }

            /// <summary>
            /// This overload writes p into Provider.p, and that value persists for later calls to
            /// the other overload on this node. The key is read off cac, and the lambda is bound to
            /// p, so cac must be an expression over p.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                var asc = Asc == null ? Ascending : Asc.Value;
                Provider.p = p;

                System.Linq.Expressions.Expression<Func<T, DateTime?>> keySelector =
                    System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "LastLoginDate"), p) as 
                    System.Linq.Expressions.Expression<Func<T, DateTime?>>;

                System.Func<T, DateTime?> compiled = keySelector.Compile();

                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keySelector);
                    else Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc) Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keySelector);
                    else Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(compiled);
                    else Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, compiled);
                    else Enum = Enum.OrderByDescending(compiled);
                }
            }

            /// <summary>
            /// Appends one column with ASC or DESC to the ORDER BY text. It uses the Ascending
            /// property only, not any Asc override given to Append.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A comma separates this column from any earlier ones. When OrderExpr is empty,
                // the column is written without a leading separator.
                string di = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // Without an appended join path, the column is qualified with the mapped dbo
                // schema and the quoted Users table. Otherwise CurrentPath, built by earlier join
                // nodes, is the prefix. For example, with quotes [ and ], CurrentPath P and
                // Ascending false, the else branch appends P[LastLoginDate] DESC.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(di + rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "LastLoginDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else sqlexpr.OrderExpr.Append(di + sqlexpr.CurrentPath + rspecs._elq + "LastLoginDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Builds the nodes that may follow this one in a sort chain. The list names other user
            /// members and omits LastLoginDate itself.
            /// </summary>
            protected override void loadOptions()
            {
                var topts = new List<SortNode>{ 
                    new IDSort(false, false, false, false), new FirstNameSort(true, false, false, false), new LastNameSort(true, false, false, false), 
                    new CreateOnSort(false, false, false, false), new UsernameSort(false, false, false, false), new IsAnonymousSort(false, false, true, false), 
                    new IsApprovedSort(false, false, true, false), new StatusSort(false, false, false, false), 
                    new TimeZoneSort(true, true, false, false)
                };

                // Below the top of a chain, every option is marked as not top. The first
                // CurrTableSortBase among the previous node's ThenBys is then added, giving the
                // chain a way back to the current table. The break keeps that node to one entry.
                if (!this.IsTopChain)
                {
                    foreach (var t in topts) ((SortNode)t).IsTopChain = false;

                    if (this.PrevBy != null)
                    {
                        foreach (var ph in this.PrevBy.ThenBys)
                        {
                            var ssp = ((SortNode)ph);
                            if (ssp is CurrTableSortBase)
                            {
                                topts.Add((CurrTableSortBase)ssp);
                                break;
                            }
                        }
                    }
                }

                // Replaces any earlier option array with the freshly built list.
                _thenBys = topts.ToArray();
            }
        }

        /// <summary>
        /// Sort node for LastPasswordChangedDate. Its Append, ToSql and option logic match
        /// LastLoginDateSort except for the member name and option list.
        /// </summary>
        public class LastPasswordChangedDateSort : SortNode
        {
            public LastPasswordChangedDateSort() { }
            /// <summary>
            /// The flags set nullability, null wrapping and item naming. The four-argument form
            /// also sets IsBool.
            /// </summary>
            public LastPasswordChangedDateSort(bool nullable, bool wrapped, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsItemNamed = isnamed; }
            public LastPasswordChangedDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsBool = isbool; this.IsItemNamed = isnamed; }

            public override SortNode CreateNode() { return new LastPasswordChangedDateSort(); }
            public override string Name { get { return "LastPasswordChangedDate"; } }
            public override string Property { get { return "LastPasswordChangedDate"; } }
            /// <summary>
            /// Next always reads null, and assignments are ignored. Chaining continues only through
            /// CurrThenBy in UpdateQuery.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            /// Applies this node's ordering, then recurses into the selected follow-up. Because
            /// next is this node, the recursion follows this node's own CurrThenBy, so a chain A,
            /// B, C becomes OrderBy A, ThenBy B, ThenBy C. The recursion stops once Suc is false or
            /// no follow-up is chosen.
            /// </summary>
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);

                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            /// <summary>
            /// Passing null for Asc makes the other overload use the Ascending property.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc) { this.Append(ref Enum, null, out next, out Suc); }
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                var asc = Asc == null ? Ascending : Asc.Value;

                // Same parameter reuse and accessor choice as LastLoginDateSort, applied to
                // LastPasswordChangedDate.
                var param = Provider.p == null ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;
                System.Linq.Expressions.Expression<Func<T, DateTime?>> keySelector =
                    Provider.Accessor == null ?
                    System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(param, "LastPasswordChangedDate"), param) as System.Linq.Expressions.Expression<Func<T, DateTime?>> :
                    System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "LastPasswordChangedDate"), param) as System.Linq.Expressions.Expression<Func<T, DateTime?>>;

                System.Func<T, DateTime?> compiled = keySelector.Compile();

                // Same type checks in the same order. Ordered inputs get ThenBy, and unordered
                // ones get OrderBy.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keySelector);
                    else Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc) Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keySelector);
                    else Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(compiled);
                    else Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, compiled);
                    else Enum = Enum.OrderByDescending(compiled);
                }
            }

            /// <summary>
            /// Also stores p in Provider.p, so later calls on this node reuse it.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                var asc = Asc == null ? Ascending : Asc.Value;
                Provider.p = p;

                System.Linq.Expressions.Expression<Func<T, DateTime?>> keySelector =
                    System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "LastPasswordChangedDate"), p) as
                    System.Linq.Expressions.Expression<Func<T, DateTime?>>;

                System.Func<T, DateTime?> compiled = keySelector.Compile();

                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keySelector);
                    else Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc) Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keySelector);
                    else Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(compiled);
                    else Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, compiled);
                    else Enum = Enum.OrderByDescending(compiled);
                }
            }

            /// <summary>
            /// Same ORDER BY composition as LastLoginDateSort, using the LastPasswordChangedDate
            /// column.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string di = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(di + rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "LastPasswordChangedDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else sqlexpr.OrderExpr.Append(di + sqlexpr.CurrentPath + rspecs._elq + "LastPasswordChangedDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            protected override void loadOptions()
            {
                // Same options as LastLoginDateSort plus LastLoginDateSort itself, and without
                // this node's own key.
                var topts = new List<SortNode>{ 
                    new IDSort(false, false, false, false), new FirstNameSort(true, false, false, false), new LastNameSort(true, false, false, false), 
                    new CreateOnSort(false, false, false, false), new UsernameSort(false, false, false, false), new IsAnonymousSort(false, false, true, false), 
                    new IsApprovedSort(false, false, true, false), new StatusSort(false, false, false, false), new TimeZoneSort(true, true, false, false),
                    new LastLoginDateSort(true, true, false, false)
                };

                // Same non-top handling: options are demoted, and one current-table node from the
                // previous node's ThenBys is added.
                if (!this.IsTopChain)
                {
                    foreach (var t in topts) ((SortNode)t).IsTopChain = false;

                    if (this.PrevBy != null)
                    {
                        foreach (var ph in this.PrevBy.ThenBys)
                        {
                            var ssp = ((SortNode)ph);
                            if (ssp is CurrTableSortBase)
                            {
                                topts.Add((CurrTableSortBase)ssp);
                                break;
                            }
                        }
                    }
                }

                _thenBys = topts.ToArray();
            }
        }

        /// <summary>
        /// Chain node that returns sorting to the users table itself. It orders nothing on its own
        /// and delegates to whichever node is assigned to Next.
        /// </summary>
        public class CurrTableSort : CurrTableSortBase
        {
            public override string SetTypeID { get { return "UserSetDS"; } }
            SortNode _next = null;
            /// <summary>
            /// Entity access is switched on for every instance, including those made by CreateNode.
            /// </summary>
            public CurrTableSort() { this.IsEntityAccess = true; }

            public override string Name { get { return "CurrentTable"; } }
            public override string Property { get { return "CurrentTable"; } }
            public override SortNode Next
            {
                get { return _next; }
                set
                {
                    _next = value;
                }
            }
            public override SortNode CreateNode() { return new CurrTableSort(); }
            /// <summary>
            /// The null check on next is needed because Append leaves next null when no Next node
            /// is assigned.
            /// </summary>
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);

                if (next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc) { this.Append(ref Enum, null, out next, out Suc); }
            /// <summary>
            /// When Next is null, Enum is left unchanged and Suc stays true. Otherwise the Next
            /// node receives this node's parameter and a cleared Accessor, so its key is read
            /// directly off the parameter rather than a joined path.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;

                if (this.Next != null)
                {
                    this.Next.Provider.p = this.Provider.p;
                    this.Next.Provider.Accessor = null;
                    this.Next.Append(ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Uses the supplied p instead of this node's own Provider.p. cac is not passed on,
            /// since the Accessor is cleared.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;

                if (this.Next != null)
                {
                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = null;
                    this.Next.Append(ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Clears the current join reference and path. Columns appended afterward by other
            /// nodes' ToSql then take the schema-qualified Users form.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                joins.CurrentRef = null;
                sqlexpr.CurrentPath = "";
                sqlexpr.PathAppended = false;
            }
            /// <summary>
            /// No follow-up options are built, and _thenBys is not assigned here.
            /// </summary>
            protected override void loadOptions() { }
        }

    }
}
