/*
 * Builds the sort nodes that order ShortMessages data by the LastModified, MsgDataLastModified,
 * MsgDataLink and MsgDataMime columns, both over LINQ sequences and as SQL ORDER BY text. A caller
 * starts at a node's UpdateQuery, which applies that node's ordering through Append and then hands
 * the same Enum on to CurrThenBy, so the orderings are layered one after another. Append uses
 * ThenBy instead of OrderBy when the sequence is already ordered, which keeps the earlier keys.
 * The overload that takes p and cac writes p into Provider.p, and later Append calls read it back,
 * so the order of calls decides which parameter is used. loadOptions fills _thenBys with the sorts
 * that may follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Caching;
using System.Runtime.Serialization.Json;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class ShortMessageRepoBase : IJointSet
    {
        #region sort nodes classes

        public partial class LastModifiedSort : SortNode
        {
            /// <summary>
            /// Lists every ShortMessages column sort except LastModified, followed by the six
            /// reference sorts, as the choices that may follow an ordering by LastModified.
            /// Ordering by the same column again could never break a tie, so it is left out.
            /// </summary>
            protected override void loadOptions()
            {
                var po = new List<SortNode> { new IDSort(false, false, false, false),
			new CreatedDateSort(false, false, false, false),
			new MsgTextSort(false, false, false, false),
			new MsgDataLastModifiedSort(true, true, false, false),
			new MsgDataLinkSort(true, false, false, false),
			new MsgDataMimeSort(true, false, false, false),
			new MsgTitleSort(true, false, false, false),
			new ApplicationIDSort(false, false, false, false),
			new FromIDSort(false, false, false, false),
			new TypeIDSort(false, false, false, false),
			new GroupIDSort(true, false, false, false),
			new ReplyToIDSort(true, false, false, false),
			new ToIDSort(true, false, false, false)};
                // Appended after the column sorts, so in _thenBys the column choices come first
                // and the reference sorts follow in this order.
                po.AddRange(new SortNode[] { new Application_RefSort(false, false, false), new UpperRefSort(true, false, false),
                                             new ShortMessageTypeRefSort(false, false, false),new UserGroupRefSort(true, false, false),
                                             new User_FromIDSort(false, false, false),new User_ToIDSort(true, false, false)});
                // When this node is not the head of a chain, each option is marked as not top as
                // well, so the flag passes down to every option built here.
                if (!this.IsTopChain)
                {
                    foreach (var po_ in po)
                    {
                        po_.IsTopChain = false;
                    }
                    // PrevBy is null when this node has no parent, and then no option is borrowed.
                    if (this.PrevBy != null)
                    {
                        // Only the first CurrTableSortBase among the parent's ThenBys is added,
                        // and the break ends the search, so a parent that offers several still
                        // contributes one. The parent's instance is added itself, so both lists
                        // hold the same object.
                        foreach (var ye in this.PrevBy.ThenBys)
                        {
                            if (ye is CurrTableSortBase)
                            {
                                po.Add(ye);
                                break;
                            }
                        }
                    }
                }
                // _thenBys is replaced as a whole on every call, so running loadOptions again
                // rebuilds the list instead of adding to it.
                _thenBys = po.ToArray();
            }
        }

        /// <summary>
        /// Orders by the nullable date column MsgDataLastModified. The property must be exactly
        /// DateTime?, because Expression.Lambda infers Func&lt;T, property type&gt; and the as-cast
        /// below yields null for any other type, which makes Compile throw.
        /// </summary>
        public class MsgDataLastModifiedSort : SortNode
        {
            public MsgDataLastModifiedSort() : base() { }
            /// <summary>
            /// The three-flag form sets nullability, wrapping and naming, and does not assign
            /// IsBool.
            /// </summary>
            public MsgDataLastModifiedSort(bool nullable, bool wrapped, bool isnamed)
                : base()
            {
                IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
            }
            public MsgDataLastModifiedSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
                : base()
            {
                IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
            }
            /// <summary>
            /// Returns a bare instance, so no flag set through the other constructors is carried
            /// over to it.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new MsgDataLastModifiedSort();
            }
            public override string Name { get { return "MsgDataLastModified"; } }
            public override string Property { get { return "MsgDataLastModified"; } }
            /// <summary>
            /// Next is always null and ignores writes. Chaining after this node goes through
            /// CurrThenBy in UpdateQuery instead.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Append always sets next to this and Suc to true, so res is this node and the chain
            /// continues whenever CurrThenBy is set. The recursive call then replaces Suc with the
            /// result from the tail.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode res; Append(ref Enum, out res, out Suc);
                if (res.CurrThenBy != null && Suc) { res.CurrThenBy.UpdateQuery(ref Enum, out Suc); }
            }
            /// <summary>
            /// Passing null for Asc makes the ordering fall back to this node's Ascending property.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) { Append(ref Enum, null, out next, out Suc); }

            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                // When Asc is given, it overrides Ascending for this call only. For example, Asc =
                // false sorts descending even if Ascending is true.
                Suc = true; next = this; bool asc = Asc == null ? this.Ascending : (bool)Asc;
                Expression<Func<T, DateTime?>> sexp; ParameterExpression pnp;
                // When Provider.p holds a value, it is reused as the lambda parameter, so this key
                // shares the parameter stored by an earlier cac-based Append. Otherwise a new
                // parameter of type T named d is created.
                if (Provider.p == null)
                { pnp = Expression.Parameter(typeof(T), "d"); }
                else
                { pnp = Provider.p; }
                // With no Provider.Accessor the property is read directly from the element.
                // Otherwise it is read from Provider.Accessor, and the lambda still takes pnp as
                // its parameter.
                if (Provider.Accessor == null)
                {
                    sexp = Expression.Lambda(Expression.PropertyOrField(pnp, "MsgDataLastModified"), new ParameterExpression[] { pnp })
                                            as Expression<Func<T, DateTime?>>;
                }
                else
                {
                    sexp = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "MsgDataLastModified"), new ParameterExpression[] { pnp })
                                            as Expression<Func<T, DateTime?>>;
                }
                // The in-memory branches use the compiled delegate, while the queryable branches
                // pass the expression tree so the query provider can translate it.
                Func<T, DateTime?> ssexp = sexp.Compile();
                // IOrderedQueryable is tested before IQueryable because every IOrderedQueryable is
                // also an IQueryable. If the tests were swapped, an already ordered query would be
                // re-sorted by OrderBy and lose its earlier keys, instead of gaining this column
                // as a tie-breaker.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexp); }
                    else { Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexp); }
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IQueryable<T>).OrderBy(sexp); }
                    else { Enum = (Enum as IQueryable<T>).OrderByDescending(sexp); }
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // The same rule applies in memory: an IOrderedEnumerable gets this column as a
                    // secondary key through ThenBy.
                    if (asc) { Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ssexp); }
                    else { Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ssexp); }
                }
                else
                {
                    // Any other sequence, such as a plain List<T>, starts a new ordering with this
                    // column as the primary key.
                    if (asc) { Enum = Enum.OrderBy(ssexp); }
                    else { Enum = Enum.OrderByDescending(ssexp); }
                }
            }

            /// <summary>
            /// Builds the key from cac instead of from the element, using p as the lambda
            /// parameter. Storing p in Provider.p means later two-argument Append calls that read
            /// Provider reuse the same parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this; var asc = Asc == null ? this.Ascending : (bool)Asc;
                Provider.p = p;
                Expression<Func<T, DateTime?>> sexp = Expression.Lambda(Expression.PropertyOrField(cac, "MsgDataLastModified")
                                                 , new ParameterExpression[] { p }) as Expression<Func<T, DateTime?>>;
                Func<T, DateTime?> ssexp = sexp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexp); }
                    else { Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexp); }
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IQueryable<T>).OrderBy(sexp); }
                    else { Enum = (Enum as IQueryable<T>).OrderByDescending(sexp); }
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ssexp); }
                    else { Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ssexp); }
                }
                else
                {
                    if (asc) { Enum = Enum.OrderBy(ssexp); }
                    else { Enum = Enum.OrderByDescending(ssexp); }
                }
            }

            /// <summary>
            /// Adds a comma only when OrderExpr already holds text, so the first key is written
            /// bare and later keys are separated. For example, after "x ASC" it appends ", " and
            /// then the column and its direction. The direction always comes from Ascending, so an
            /// Asc override given to Append does not reach the SQL text.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                var com = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Without an appended path, the column is qualified by the mapped dbo schema and
                // the ShortMessages table, each name wrapped in rspecs._elq and rspecs._erq. Once
                // a path is appended, sqlexpr.CurrentPath is the prefix instead, so the column is
                // named relative to that path.
                if (!sqlexpr.PathAppended)
                {
                    sqlexpr.OrderExpr.Append(com + "" + rspecs.mapSchema("dbo") + "" + rspecs._elq + "ShortMessages" + rspecs._erq + "." + rspecs._elq + "MsgDataLastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
                else
                {
                    sqlexpr.OrderExpr.Append(com + "" + sqlexpr.CurrentPath + "" + rspecs._elq + "MsgDataLastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
            }

            /// <summary>
            /// Same layout as the option list in LastModifiedSort, but with LastModified in place
            /// of MsgDataLastModified, so again the current column is the one left out.
            /// </summary>
            protected override void loadOptions()
            {
                var po = new List<SortNode> { new IDSort(false, false, false, false),
			new CreatedDateSort(false, false, false, false),
			new MsgTextSort(false, false, false, false),
			new LastModifiedSort(true, true, false, false),
			new MsgDataLinkSort(true, false, false, false),
			new MsgDataMimeSort(true, false, false, false),
			new MsgTitleSort(true, false, false, false),
			new ApplicationIDSort(false, false, false, false),
			new FromIDSort(false, false, false, false),
			new TypeIDSort(false, false, false, false),
			new GroupIDSort(true, false, false, false),
			new ReplyToIDSort(true, false, false, false),
			new ToIDSort(true, false, false, false)};
                po.AddRange(new SortNode[] { new Application_RefSort(false, false, false), new UpperRefSort(true, false, false),
                                             new ShortMessageTypeRefSort(false, false, false),new UserGroupRefSort(true, false, false),
                                             new User_FromIDSort(false, false, false),new User_ToIDSort(true, false, false)});
                if (!this.IsTopChain)
                {
                    foreach (var po_ in po)
                    {
                        po_.IsTopChain = false;
                    }
                    if (this.PrevBy != null)
                    {
                        foreach (var ye in this.PrevBy.ThenBys)
                        {
                            if (ye is CurrTableSortBase)
                            {
                                po.Add(ye);
                                break;
                            }
                        }
                    }
                }
                _thenBys = po.ToArray();
            }
        }
        /// <summary>
        /// Orders by the string column MsgDataLink and follows MsgDataLastModifiedSort step for
        /// step, except that the key type is string. The property must be a string for the as-cast
        /// to succeed.
        /// </summary>
        public class MsgDataLinkSort : SortNode
        {
            public MsgDataLinkSort() : base() { }
            public MsgDataLinkSort(bool nullable, bool wrapped, bool isnamed)
                : base()
            {
                IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
            }
            public MsgDataLinkSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
                : base()
            {
                IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
            }
            public override SortNode CreateNode()
            {
                return new MsgDataLinkSort();
            }
            public override string Name { get { return "MsgDataLink"; } }
            public override string Property { get { return "MsgDataLink"; } }
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Applies this column first, then passes the reordered sequence to CurrThenBy when one
            /// is set. The Suc returned by the tail becomes the final result.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode res; Append(ref Enum, out res, out Suc);
                if (res.CurrThenBy != null && Suc) { res.CurrThenBy.UpdateQuery(ref Enum, out Suc); }
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) { Append(ref Enum, null, out next, out Suc); }

            /// <summary>
            /// The branches below keep the same order as in the date sort. Ordered types are
            /// checked before the types they derive from, so an existing ordering gains this column
            /// as a tie-breaker.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this; bool asc = Asc == null ? this.Ascending : (bool)Asc;
                Expression<Func<T, string>> sexp; ParameterExpression pnp;
                if (Provider.p == null)
                { pnp = Expression.Parameter(typeof(T), "d"); }
                else
                { pnp = Provider.p; }
                if (Provider.Accessor == null)
                {
                    // In the in-memory branches, strings are compared with the default comparer,
                    // which is culture-sensitive and puts a null MsgDataLink before every non-null
                    // value in ascending order. The queryable branches leave collation to the
                    // provider.
                    sexp = Expression.Lambda(Expression.PropertyOrField(pnp, "MsgDataLink"), new ParameterExpression[] { pnp }) as Expression<Func<T, string>>;
                }
                else
                {
                    sexp = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "MsgDataLink"), new ParameterExpression[] { pnp }) as Expression<Func<T, string>>;
                }
                Func<T, string> ssexp = sexp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexp); }
                    else { Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexp); }
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IQueryable<T>).OrderBy(sexp); }
                    else { Enum = (Enum as IQueryable<T>).OrderByDescending(sexp); }
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ssexp); }
                    else { Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ssexp); }
                }
                else
                {
                    if (asc) { Enum = Enum.OrderBy(ssexp); }
                    else { Enum = Enum.OrderByDescending(ssexp); }
                }
            }

            /// <summary>
            /// Assigns Provider.p before building the key, so the next two-argument Append that
            /// reads Provider uses p as well.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this; var asc = Asc == null ? this.Ascending : (bool)Asc;
                Provider.p = p;
                Expression<Func<T, string>> sexp = Expression.Lambda(Expression.PropertyOrField(cac, "MsgDataLink")
                                                 , new ParameterExpression[] { p }) as Expression<Func<T, string>>;
                Func<T, string> ssexp = sexp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexp); }
                    else { Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexp); }
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IQueryable<T>).OrderBy(sexp); }
                    else { Enum = (Enum as IQueryable<T>).OrderByDescending(sexp); }
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ssexp); }
                    else { Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ssexp); }
                }
                else
                {
                    if (asc) { Enum = Enum.OrderBy(ssexp); }
                    else { Enum = Enum.OrderByDescending(ssexp); }
                }
            }

            /// <summary>
            /// As in the date sort, the direction comes from Ascending alone, and the comma is
            /// added only when OrderExpr already has content.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                var com = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                {
                    sqlexpr.OrderExpr.Append(com + "" + rspecs.mapSchema("dbo") + "" + rspecs._elq + "ShortMessages" + rspecs._erq + "." + rspecs._elq + "MsgDataLink" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
                else
                {
                    sqlexpr.OrderExpr.Append(com + "" + sqlexpr.CurrentPath + "" + rspecs._elq + "MsgDataLink" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
            }

            /// <summary>
            /// The options leave out MsgDataLink and include both LastModified and
            /// MsgDataLastModified. The non-top handling and the single borrowed CurrTableSortBase
            /// work the same way as in LastModifiedSort.
            /// </summary>
            protected override void loadOptions()
            {
                var po = new List<SortNode> { new IDSort(false, false, false, false),
			new CreatedDateSort(false, false, false, false),
			new MsgTextSort(false, false, false, false),
			new LastModifiedSort(true, true, false, false),
			new MsgDataLastModifiedSort(true, true, false, false),
			new MsgDataMimeSort(true, false, false, false),
			new MsgTitleSort(true, false, false, false),
			new ApplicationIDSort(false, false, false, false),
			new FromIDSort(false, false, false, false),
			new TypeIDSort(false, false, false, false),
			new GroupIDSort(true, false, false, false),
			new ReplyToIDSort(true, false, false, false),
			new ToIDSort(true, false, false, false)};
                po.AddRange(new SortNode[] { new Application_RefSort(false, false, false), new UpperRefSort(true, false, false),
                                             new ShortMessageTypeRefSort(false, false, false),new UserGroupRefSort(true, false, false),
                                             new User_FromIDSort(false, false, false),new User_ToIDSort(true, false, false)});
                if (!this.IsTopChain)
                {
                    foreach (var po_ in po)
                    {
                        po_.IsTopChain = false;
                    }
                    if (this.PrevBy != null)
                    {
                        // Stops at the first CurrTableSortBase, so at most one option from the
                        // parent is added.
                        foreach (var ye in this.PrevBy.ThenBys)
                        {
                            if (ye is CurrTableSortBase)
                            {
                                po.Add(ye);
                                break;
                            }
                        }
                    }
                }
                _thenBys = po.ToArray();
            }
        }
        public partial class MsgDataMimeSort : SortNode
        {
            /// <summary>
            /// Orders by the string column MsgDataMime. The property must be a string for the
            /// as-cast below to produce a lambda that can be compiled.
            /// </summary>
            public MsgDataMimeSort() : base() { }
            public MsgDataMimeSort(bool nullable, bool wrapped, bool isnamed)
                : base()
            {
                IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
            }
            public MsgDataMimeSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
                : base()
            {
                IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
            }
            public override SortNode CreateNode()
            {
                return new MsgDataMimeSort();
            }
            public override string Name { get { return "MsgDataMime"; } }
            public override string Property { get { return "MsgDataMime"; } }
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Same flow as the other nodes: this column first, then the CurrThenBy tail if there
            /// is one.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode res; Append(ref Enum, out res, out Suc);
                if (res.CurrThenBy != null && Suc) { res.CurrThenBy.UpdateQuery(ref Enum, out Suc); }
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) { Append(ref Enum, null, out next, out Suc); }

            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this; bool asc = Asc == null ? this.Ascending : (bool)Asc;
                Expression<Func<T, string>> sexp; ParameterExpression pnp;
                // Reuse of the parameter through Provider.p and the switch on Provider.Accessor
                // follow the same rules as in MsgDataLastModifiedSort.
                if (Provider.p == null)
                { pnp = Expression.Parameter(typeof(T), "d"); }
                else
                { pnp = Provider.p; }
                if (Provider.Accessor == null)
                {
                    sexp = Expression.Lambda(Expression.PropertyOrField(pnp, "MsgDataMime"), new ParameterExpression[] { pnp }) as Expression<Func<T, string>>;
                }
                else
                {
                    sexp = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "MsgDataMime"), new ParameterExpression[] { pnp }) as Expression<Func<T, string>>;
                }
                Func<T, string> ssexp = sexp.Compile();
                // Types are checked from most to least specific, so an existing ordering is
                // extended instead of replaced.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexp); }
                    else { Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexp); }
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IQueryable<T>).OrderBy(sexp); }
                    else { Enum = (Enum as IQueryable<T>).OrderByDescending(sexp); }
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ssexp); }
                    else { Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ssexp); }
                }
                else
                {
                    if (asc) { Enum = Enum.OrderBy(ssexp); }
                    else { Enum = Enum.OrderByDescending(ssexp); }
                }
            }

            /// <summary>
            /// Writes p into Provider.p before reading MsgDataMime from cac, so later Append calls
            /// that read Provider share this parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this; var asc = Asc == null ? this.Ascending : (bool)Asc;
                Provider.p = p;
                Expression<Func<T, string>> sexp = Expression.Lambda(Expression.PropertyOrField(cac, "MsgDataMime")
                                                 , new ParameterExpression[] { p }) as Expression<Func<T, string>>;
                Func<T, string> ssexp = sexp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexp); }
                    else { Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexp); }
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) { Enum = (Enum as IQueryable<T>).OrderBy(sexp); }
                    else { Enum = (Enum as IQueryable<T>).OrderByDescending(sexp); }
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) { Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ssexp); }
                    else { Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ssexp); }
                }
                else
                {
                    if (asc) { Enum = Enum.OrderBy(ssexp); }
                    else { Enum = Enum.OrderByDescending(ssexp); }
                }
            }

            /// <summary>
            /// Writes the schema-qualified ShortMessages column, or a column relative to
            /// CurrentPath once a path is appended. A comma goes before it unless OrderExpr is
            /// empty, and the direction is taken from Ascending.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                var com = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                {
                    sqlexpr.OrderExpr.Append(com + "" + rspecs.mapSchema("dbo") + "" + rspecs._elq + "ShortMessages" + rspecs._erq + "." + rspecs._elq + "MsgDataMime" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
                else
                {
                    sqlexpr.OrderExpr.Append(com + "" + sqlexpr.CurrentPath + "" + rspecs._elq + "MsgDataMime" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
            }

        }
        #endregion
    }
}
