/*
 * Defines sort nodes for user detail records, one per column. Each node can add its column as an
 * ordering step to a LINQ sequence, either as an expression for a queryable source or as a
 * compiled delegate for an in-memory one. It can also write the column into an SQL ORDER BY
 * fragment, and it lists the sorts allowed to follow it. UpdateQuery applies the node and then
 * recurses into CurrThenBy, so a chain of nodes becomes one OrderBy followed by ThenBy steps.
 * Provider.p and Provider.Accessor are shared: the Append form that takes a parameter stores it
 * there, and later Append calls reuse it.
 */
namespace GarreLix.RDB.Data.MembershipPlus {
    #region Interfaces
    public abstract partial class UserDetailRepoBase: IJointSet {
        #region Sortings
        public partial class LastModifiedSort : SortNode {
            /// <summary>
            /// Passes a null Asc, so the direction falls back to the node's Ascending value.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc) { Append(ref Enum, null, out next, out Suc); }
            /// <summary>
            /// Suc is always set to true and next is always this node, so a caller such as
            /// UpdateQuery continues with this node's own CurrThenBy.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = this;
                // An explicit Asc wins over the node's setting only for the LINQ path; ToSql reads
                // Ascending alone.
                bool asc = Asc.HasValue ? Asc.Value : (bool)Ascending;

                // Reuses the parameter stored by an earlier parameterised Append, so this selector
                // can share a lambda parameter with the expression that call was built on;
                // otherwise a fresh parameter of type T is created.
                var acp = Provider.p == null ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;
                // With an Accessor present, the member is read from that expression instead of
                // directly from the parameter, which lets the sort reach a column through a
                // navigation path.
                var acm = System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor == null ? (System.Linq.Expressions.Expression)acp : Provider.Accessor, "LastModified");
                // The lambda's delegate type follows the member's type, so the typed cast matches
                // only when LastModified is a DateTime?.
                var ac = System.Linq.Expressions.Expression.Lambda(acm, acp) as System.Linq.Expressions.Expression<System.Func<T, System.DateTime?>>;
                // The delegate is compiled on every call, whichever branch below ends up using it.
                var acf = ac.Compile();
                // Checks run from most to least specific. IOrderedQueryable is tested before
                // IQueryable so an existing ordering stays primary and this column becomes a
                // ThenBy. For example, a plain List with asc true gets Enumerable.OrderBy, and a
                // second node applied to that result gets ThenBy. Queryable branches pass the
                // expression so a provider can translate it; enumerable branches run the delegate
                // in memory.
                if (Enum is System.Linq.IOrderedQueryable<T>) if (asc) Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, ac); else Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, ac);
                else if (Enum is System.Linq.IQueryable<T>) if (asc) Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, ac); else Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, ac);
                else if (Enum is System.Linq.IOrderedEnumerable<T>) if (asc) Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, acf); else Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, acf);
                else if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, acf); else Enum = System.Linq.Enumerable.OrderByDescending(Enum, acf);
            }
            /// <summary>
            /// Builds the selector from the caller's parameter p and the base expression cac, and
            /// does not use Provider.Accessor.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : (bool)Ascending;
                // Stores p on the shared Provider, so any later two-argument Append on this
                // Provider reuses p instead of creating a new parameter.
                Provider.p = p;
                // The member is read from cac, and the same DateTime? type match as in the other
                // overload applies.
                var ac = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "LastModified"), p) as System.Linq.Expressions.Expression<System.Func<T, System.DateTime?>>;
                var acf = ac.Compile();
                if (Enum is System.Linq.IOrderedQueryable<T>) if (asc) Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, ac); else Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, ac);
                else if (Enum is System.Linq.IQueryable<T>) if (asc) Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, ac); else Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, ac);
                else if (Enum is System.Linq.IOrderedEnumerable<T>) if (asc) Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, acf); else Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, acf);
                else if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, acf); else Enum = System.Linq.Enumerable.OrderByDescending(Enum, acf);
            }
            /// <summary>
            /// Adds this column to the ORDER BY text already held in sqlexpr. The cntx and joins
            /// arguments are not read here.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                // A separator is added only when earlier sort terms exist, so the first term has
                // no leading comma.
                var _comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Without an appended path, the column is qualified by the mapped schema and the
                // quoted UserDetails table. With a path, CurrentPath is the prefix instead. For
                // example, if the quotes are brackets, a non-empty OrderExpr and Ascending false
                // give ", " + CurrentPath + "[LastModified] DESC".
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(_comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserDetails" + rspecs._erq + "."
                        + rspecs._elq + "LastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else sqlexpr.OrderExpr.Append(_comma + sqlexpr.CurrentPath + rspecs._elq + "LastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Fills _thenBys with the sorts that may follow this one. That list is every listed
            /// UserDetails column sort except LastModified itself, followed by the two reference
            /// sorts.
            /// </summary>
            protected override void loadOptions() {
                // LastModified and PhotoLastModified, both read elsewhere in this file as
                // DateTime?, are passed true, true for the first two flags.
                var kids = new System.Collections.Generic.List<SortNode> { 
                    new UserDetailRepoBase.IDSort(false, false, false, false)
                    ,new UserDetailRepoBase.CreateDateSort(false, false, false, false)
                    ,new UserDetailRepoBase.BirthDateSort(true, true, false, false)
                    ,new UserDetailRepoBase.GenderSort(true, false, false, false)
                    ,new UserDetailRepoBase.PhotoLastModifiedSort(true, true, false, false)
                    ,new UserDetailRepoBase.PhotoMimeSort(true, false, false, false)
                    ,new UserDetailRepoBase.WebsiteUrlSort(true, false, false, false)
                    ,new UserDetailRepoBase.ApplicationIDSort(false, false, false, false) 
                    ,new UserDetailRepoBase.UserIDSort(false, false, false, false) 
                };
                // The reference sorts use the three-argument constructor, so IsBool keeps its
                // default.
                kids.AddRange(new SortNode[] {
                    new UserDetailRepoBase.Application_RefSort(false, false, false) 
                    ,new UserDetailRepoBase.UserRefSort(false, false, false) 
                });
                // In a chain that is not at the top, every candidate is marked as non-top too, so
                // their own option lists follow the same rule.
                if (!IsTopChain) {
                    foreach (SortNode k in kids) { k.IsTopChain = false; }
                    if (PrevBy != null) {
                        // Only the first CurrTableSortBase found in the previous node's ThenBys is
                        // added, and it is added as the same instance rather than a new node.
                        foreach (var k in PrevBy.ThenBys)
                            if (k is CurrTableSortBase) {
                                kids.Add(k);
                                break;
                            }
                    }
                }
                // Copies the list to an array, so later changes to kids do not reach _thenBys.
                _thenBys = kids.ToArray();
            }
        }
        #region PhotoLastModifiedSort
        /// <summary>
        /// Sorts user details by the PhotoLastModified column, read as DateTime?.
        /// </summary>
        public class PhotoLastModifiedSort : SortNode {
            public PhotoLastModifiedSort() { }
            /// <summary>
            /// This form leaves IsBool at its default.
            /// </summary>
            public PhotoLastModifiedSort(bool nullable, bool wrapped, bool isnamed) {
                IsNullable = nullable; IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public PhotoLastModifiedSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { 
                IsNullable = nullable; IsNullWrapped = wrapped; 
                IsBool = isbool; IsItemNamed = isnamed; 
            }
            /// <summary>
            /// Returns a fresh node with default flags; none of this node's settings are copied.
            /// </summary>
            public override SortNode CreateNode() { return new UserDetailRepoBase.PhotoLastModifiedSort(); }
            public override string Name { get { return "PhotoLastModified"; } }
            public override string Property { get { return "PhotoLastModified"; } }
            /// <summary>
            /// Always returns null and discards any assignment, so chaining goes through CurrThenBy
            /// rather than Next.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            /// Applies this column, then hands the updated sequence to the next chosen sort, which
            /// repeats the step. The result is a single OrderBy followed by one ThenBy per further
            /// node.
            /// </summary>
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                // Recursion stops at the first node without a CurrThenBy, or as soon as a step
                // reports failure.
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum
                    , out SortNode next, out bool Suc) { Append(ref Enum, null, out next, out Suc); }
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum
                    , bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : (bool)Ascending;

                // Reuses Provider.p when set, and reads the member from Provider.Accessor when one
                // is present.
                var acp = Provider.p == null ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;
                var acm = System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor == null ? (System.Linq.Expressions.Expression)acp : Provider.Accessor, "PhotoLastModified");
                // The typed cast matches only when PhotoLastModified is a DateTime?.
                var ac = System.Linq.Expressions.Expression.Lambda(acm, acp) as System.Linq.Expressions.Expression<System.Func<T, System.DateTime?>>;
                var acf = ac.Compile();
                // An existing ordering stays primary and this column is added as ThenBy. In
                // memory, the default comparer places a null DateTime? before any value in
                // ascending order.
                if (Enum is System.Linq.IOrderedQueryable<T>) if (asc) Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, ac); else Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, ac);
                else if (Enum is System.Linq.IQueryable<T>) if (asc) Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, ac); else Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, ac);
                else if (Enum is System.Linq.IOrderedEnumerable<T>) if (asc) Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, acf); else Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, acf);
                else if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, acf); else Enum = System.Linq.Enumerable.OrderByDescending(Enum, acf);

            }
            /// <summary>
            /// Reads PhotoLastModified from cac and records p on the shared Provider for later
            /// Append calls.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac
                    , ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : (bool)Ascending;
                // After this assignment, two-argument Append calls on any node sharing this
                // Provider build their selectors on p.
                Provider.p = p;
                var ac = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "PhotoLastModified"), p) as System.Linq.Expressions.Expression<System.Func<T, System.DateTime?>>;
                var acf = ac.Compile();
                if (Enum is System.Linq.IOrderedQueryable<T>) if (asc) Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, ac); else Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, ac);
                else if (Enum is System.Linq.IQueryable<T>) if (asc) Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, ac); else Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, ac);
                else if (Enum is System.Linq.IOrderedEnumerable<T>) if (asc) Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, acf); else Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, acf);
                else if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, acf); else Enum = System.Linq.Enumerable.OrderByDescending(Enum, acf);
            }
            /// <summary>
            /// Writes PhotoLastModified into ORDER BY using Ascending only; an Asc passed to Append
            /// has no effect here.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                var _comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(_comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserDetails" + rspecs._erq + "."
                        + rspecs._elq + "PhotoLastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else sqlexpr.OrderExpr.Append(_comma + sqlexpr.CurrentPath + rspecs._elq + "PhotoLastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// The candidate follow-up list is every listed UserDetails column sort except
            /// PhotoLastModified, followed by the reference sorts.
            /// </summary>
            protected override void loadOptions() {
                var kids = new System.Collections.Generic.List<SortNode> { 
                    new UserDetailRepoBase.IDSort(false, false, false, false)
                    ,new UserDetailRepoBase.CreateDateSort(false, false, false, false)
                    ,new UserDetailRepoBase.BirthDateSort(true, true, false, false)
                    ,new UserDetailRepoBase.GenderSort(true, false, false, false)
                    ,new UserDetailRepoBase.LastModifiedSort(true, true, false, false)
                    ,new UserDetailRepoBase.PhotoMimeSort(true, false, false, false)
                    ,new UserDetailRepoBase.WebsiteUrlSort(true, false, false, false)
                    ,new UserDetailRepoBase.ApplicationIDSort(false, false, false, false) 
                    ,new UserDetailRepoBase.UserIDSort(false, false, false, false) 
                };
                kids.AddRange(new SortNode[] {
                    new UserDetailRepoBase.Application_RefSort(false, false, false) 
                    ,new UserDetailRepoBase.UserRefSort(false, false, false) 
                });
                // Below the top of a chain, the candidates are marked non-top, and one
                // current-table sort from the previous node may be appended.
                if (!IsTopChain) {
                    foreach (SortNode k in kids) { k.IsTopChain = false; }
                    if (PrevBy != null) {
                        foreach (var k in PrevBy.ThenBys)
                            if (k is CurrTableSortBase) {
                                kids.Add(k);
                                break;
                            }
                    }
                }
                _thenBys = kids.ToArray();
            }
        }
        #endregion PhotoLastModifiedSort
        #region PhotoMimeSort
        /// <summary>
        /// Sorts user details by the PhotoMime column, read as a string.
        /// </summary>
        public class PhotoMimeSort : SortNode {
            public PhotoMimeSort() { }
            public PhotoMimeSort(bool nullable, bool wrapped, bool isnamed) {
                IsNullable = nullable; IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public PhotoMimeSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { 
                IsNullable = nullable; IsNullWrapped = wrapped; 
                IsBool = isbool; IsItemNamed = isnamed; 
            }
            public override SortNode CreateNode() { return new UserDetailRepoBase.PhotoMimeSort(); }
            public override string Name { get { return "PhotoMime"; } }
            public override string Property { get { return "PhotoMime"; } }
            /// <summary>
            /// Next is fixed to null, and assignments to it are ignored.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            /// Applies PhotoMime, then continues with CurrThenBy while each step succeeds.
            /// </summary>
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum
                    , out SortNode next, out bool Suc) { Append(ref Enum, null, out next, out Suc); }
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum
                    , bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : (bool)Ascending;

                // The parameter and accessor come from the shared Provider in the same way as in
                // the date sorts.
                var acp = Provider.p == null ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;
                var acm = System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor == null ? (System.Linq.Expressions.Expression)acp : Provider.Accessor, "PhotoMime");
                // The typed cast to Func<T, string> matches only when PhotoMime is a string.
                var ac = System.Linq.Expressions.Expression.Lambda(acm, acp) as System.Linq.Expressions.Expression<System.Func<T, string>>;
                var acf = ac.Compile();
                // Ordering on a queryable source is decided by the provider. In memory, the
                // default string comparer is used, and null sorts before any text in ascending
                // order.
                if (Enum is System.Linq.IOrderedQueryable<T>) if (asc) Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, ac); else Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, ac);
                else if (Enum is System.Linq.IQueryable<T>) if (asc) Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, ac); else Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, ac);
                else if (Enum is System.Linq.IOrderedEnumerable<T>) if (asc) Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, acf); else Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, acf);
                else if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, acf); else Enum = System.Linq.Enumerable.OrderByDescending(Enum, acf);

            }
            /// <summary>
            /// Uses the caller's parameter and base expression, and stores p on the Provider for
            /// later calls.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac
                    , ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : (bool)Ascending;
                Provider.p = p;
                var ac = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "PhotoMime"), p) as System.Linq.Expressions.Expression<System.Func<T, string>>;
                var acf = ac.Compile();
                if (Enum is System.Linq.IOrderedQueryable<T>) if (asc) Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, ac); else Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, ac);
                else if (Enum is System.Linq.IQueryable<T>) if (asc) Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, ac); else Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, ac);
                else if (Enum is System.Linq.IOrderedEnumerable<T>) if (asc) Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, acf); else Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, acf);
                else if (asc) Enum = System.Linq.Enumerable.OrderBy(Enum, acf); else Enum = System.Linq.Enumerable.OrderByDescending(Enum, acf);
            }
            /// <summary>
            /// Writes the quoted PhotoMime column, prefixed either by schema and table or by the
            /// current path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                var _comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(_comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserDetails" + rspecs._erq + "."
                        + rspecs._elq + "PhotoMime" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else sqlexpr.OrderExpr.Append(_comma + sqlexpr.CurrentPath + rspecs._elq + "PhotoMime" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            protected override void loadOptions() {
                // The candidate follow-up list leaves out PhotoMime itself and includes both date
                // sorts.
                var kids = new System.Collections.Generic.List<SortNode> { 
                    new UserDetailRepoBase.IDSort(false, false, false, false)
                    ,new UserDetailRepoBase.CreateDateSort(false, false, false, false)
                    ,new UserDetailRepoBase.BirthDateSort(true, true, false, false)
                    ,new UserDetailRepoBase.GenderSort(true, false, false, false)
                    ,new UserDetailRepoBase.LastModifiedSort(true, true, false, false)
                    ,new UserDetailRepoBase.PhotoLastModifiedSort(true, true, false, false)
                    ,new UserDetailRepoBase.WebsiteUrlSort(true, false, false, false)
                    ,new UserDetailRepoBase.ApplicationIDSort(false, false, false, false) 
                    ,new UserDetailRepoBase.UserIDSort(false, false, false, false) 
                };
                kids.AddRange(new SortNode[] {
                    new UserDetailRepoBase.Application_RefSort(false, false, false) 
                    ,new UserDetailRepoBase.UserRefSort(false, false, false) 
                });
                // The non-top handling matches the other nodes: candidates are marked non-top and
                // one current-table sort from PrevBy is carried over.
                if (!IsTopChain) {
                    foreach (SortNode k in kids) { k.IsTopChain = false; }
                    if (PrevBy != null) {
                        foreach (var k in PrevBy.ThenBys)
                            if (k is CurrTableSortBase) {
                                kids.Add(k);
                                break;
                            }
                    }
                }
                _thenBys = kids.ToArray();
            }
        }
        #endregion PhotoMimeSort
        #region WebsiteUrlSort
        public partial class WebsiteUrlSort : SortNode {
            /// <summary>
            /// Sorts user details by WebsiteUrl; Name and Property both report WebsiteUrl.
            /// </summary>
            public WebsiteUrlSort() { }
            public WebsiteUrlSort(bool nullable, bool wrapped, bool isnamed) {
                IsNullable = nullable; IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            /// <summary>
            /// Sets all four flags; the three-argument form above leaves IsBool at its default.
            /// </summary>
            public WebsiteUrlSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { 
                IsNullable = nullable; IsNullWrapped = wrapped; 
                IsBool = isbool; IsItemNamed = isnamed; 
            }
            /// <summary>
            /// Returns a fresh WebsiteUrlSort with default flags.
            /// </summary>
            public override SortNode CreateNode() { return new UserDetailRepoBase.WebsiteUrlSort(); }
            public override string Name { get { return "WebsiteUrl"; } }
            public override string Property { get { return "WebsiteUrl"; } }
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            /// Applies WebsiteUrl, then recurses into CurrThenBy while each step succeeds.
            /// </summary>
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            /// <summary>
            /// Forwards with a null Asc, so the node's Ascending value decides the direction.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum
                    , out SortNode next, out bool Suc) { Append(ref Enum, null, out next, out Suc); }
        }
        #endregion WebsiteUrlSort
        #endregion Sortings
    }
    #endregion Interfaces
}
