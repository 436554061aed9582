/*
 * Builds orderings over UserDetails rows by the WebsiteUrl, ApplicationID and UserID columns, and
 * through the Application_Ref member to a sort on the related entity. Each column sort works in
 * two modes: Append adds its key to an in-memory or IQueryable sequence, and ToSql adds an ORDER
 * BY term to a SqlQueryExpr. UpdateQuery applies a node's key and then follows its CurrThenBy, so
 * a chain of nodes yields one multi-key ordering. Nodes share the lambda parameter and member path
 * through Provider.p and Provider.Accessor, which Application_RefSort sets on its Next before
 * delegating. loadOptions fills _thenBys with the sorts that may follow each node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserDetailRepoBase: IJointSet
    {

        #region WebsiteUrlSort

        public partial class WebsiteUrlSort: SortNode
        {
            /// <summary>
            /// Builds the key d =&gt; d.WebsiteUrl, or Accessor.WebsiteUrl when Provider.Accessor
            /// was set by a reference sort, then adds it to the sequence as a primary or secondary
            /// key.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                // This overload never reports failure, and it returns itself as next so the caller
                // continues from this node's CurrThenBy.
                Suc = true;
                next = this;

                // A non-null Asc overrides the node's own Ascending flag. For example, Asc = false
                // with Ascending = true gives a descending sort, and Asc = null keeps ascending.
                bool asc = (Asc == null) ? Ascending : Asc.Value;

                // The shared parameter must be reused when Provider.Accessor is built on it. A
                // fresh parameter would leave the lambda body referring to a parameter that the
                // lambda does not declare, and compiling it would fail.
                ParameterExpression pe = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;

                // Expression.Lambda infers Func<T, member type> from the body, so this cast
                // succeeds only when WebsiteUrl is a string member reachable from T or from the
                // accessor.
                Expression<Func<T, string>> keyExpr = (Expression<Func<T,string>>)((Provider.Accessor == null)
                    ? Expression.Lambda(Expression.PropertyOrField(pe, "WebsiteUrl"), pe)
                    : Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "WebsiteUrl"), pe));

                // The delegate is used only by the two in-memory branches. It is compiled even
                // when a queryable branch uses only keyExpr.
                Func<T, string> keyFunc = keyExpr.Compile();

                // The order of the tests matters. IOrderedQueryable is checked before IQueryable
                // so that ThenBy keeps earlier keys instead of OrderBy replacing them. Both
                // queryable cases come before the enumerable cases so that the expression tree,
                // not the delegate, reaches the query provider.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keyExpr);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keyExpr);
                }
                else if (Enum is IQueryable<T>)
                {
                    // An unordered queryable has no earlier key, so WebsiteUrl becomes the primary
                    // key.
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(keyExpr);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(keyExpr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // In-memory ordered sequence: the compiled delegate becomes a secondary key.
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyFunc);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyFunc);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(keyFunc);
                    else Enum = Enum.OrderByDescending(keyFunc);
                }
            }

            /// <summary>
            /// Called by a reference sort. p is the chain's shared parameter and cac is the
            /// expression that reaches the related entity, so the key is cac.WebsiteUrl and
            /// Provider.Accessor is not read.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool asc = (Asc == null) ? Ascending : Asc.Value;

                // Stores the parameter so that a later call to the other overload on this node
                // reuses it.
                Provider.p = p;

                // If cac is d.Application_Ref, the key lambda is d =>
                // d.Application_Ref.WebsiteUrl.
                Expression<Func<T, string>> keyExpr = (Expression<Func<T, string>>)(Expression.Lambda(Expression.PropertyOrField(cac, "WebsiteUrl"), p));
                Func<T, string> keyFunc = keyExpr.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keyExpr);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keyExpr);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(keyExpr);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(keyExpr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyFunc);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyFunc);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(keyFunc);
                    else Enum = Enum.OrderByDescending(keyFunc);
                }
            }

            /// <summary>
            /// Adds this column to the ORDER BY text, using only the node's Ascending flag. The
            /// column name is wrapped in rspecs._elq and rspecs._erq.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A comma is added only when earlier terms exist. An empty OrderExpr gets just the
                // term, and one holding "A ASC" gets ", " and then the term.
                string colsep = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";

                // Without an appended path, the column is qualified by the mapped "dbo" schema and
                // the UserDetails table. With one, sqlexpr.CurrentPath is the prefix instead.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(colsep + rspecs.mapSchema("dbo") + rspecs._elq + ("UserDetails") + rspecs._erq + "." + (rspecs._elq) + ("WebsiteUrl") + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(colsep + sqlexpr.CurrentPath + rspecs._elq + ("WebsiteUrl") + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Lists the sorts that may follow WebsiteUrl: the other UserDetails columns,
            /// WebsiteUrl excluded, then the Application_Ref and User_Ref reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                // Fresh instances are created on each call, so every loadOptions run produces its
                // own option nodes.
                List<SortNode> thenBys =  new List<SortNode>(new SortNode[] { 
                        new IDSort(false, false, false, false)
                        , new CreateDateSort(false, false, false, false)
                        , new BirthDateSort(true, true, false, false)
                        , new GenderSort(true, false, false, false)
                        , new LastModifiedSort(true, true, false, false)
                        , new PhotoLastModifiedSort(true, true, false, false)
                        , new PhotoMimeSort(true, false, false, false)
                        , new ApplicationIDSort(false, false, false, false)
                        , new UserIDSort(false, false, false, false)}
                    );

                // refls is the same list object as thenBys. The reference sorts added through it end
                // up in thenBys and in _thenBys.
                List<SortNode> refls = thenBys;

                refls.AddRange(new SortNode[] 
                        {
                            new Application_RefSort(false, false, false)
                            , new UserRefSort(false, false, false)
                        }
                    );


                // Below the top of a chain, every option is marked as non-top. At most one
                // CurrTableSortBase taken from the previous node's options is then appended.
                if (!IsTopChain)
                {
                    foreach (SortNode s in thenBys)
                    {
                        SortNode s0 = (SortNode)s;
                        s0.IsTopChain = false;
                    }
                    // With no PrevBy, no extra option is appended.
                    if (PrevBy != null)
                    {
                        foreach (SortNode n in PrevBy.ThenBys)
                        {
                            SortNode n0 = (SortNode)n;
                            if (n0 is CurrTableSortBase)
                            {
                                // The node added here is the same instance held by PrevBy.ThenBys,
                                // not a copy. It keeps its own IsTopChain because the marking loop
                                // ran before it was added.
                                thenBys.Add(n0);
                                // Only the first matching node is taken.
                                break;
                            }
                        }
                    }
                }
                // Copies the list into an array, so later changes to the list do not alter
                // _thenBys.
                _thenBys = thenBys.ToArray();
            }
        }

        #endregion
        #region ApplicationIDSort

        /// <summary>
        /// Sort on the ApplicationID column of UserDetails, usable in memory, against an
        /// IQueryable, or as SQL.
        /// </summary>
        public class ApplicationIDSort: SortNode
        {
            public ApplicationIDSort() : base() { }
            /// <summary>
            /// The three-argument form leaves IsBool at the base default. The four-argument form
            /// sets all four flags, in the order nullable, wrapped, isbool, isnamed.
            /// </summary>
            public ApplicationIDSort(bool nullable, bool wrapped, bool isnamed): base() { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
            public ApplicationIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base() { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

            /// <summary>
            /// Returns a new node with default flags, not a copy of this one.
            /// </summary>
            public override SortNode CreateNode() { return (SortNode)(new ApplicationIDSort()); }

            public override string Name { get { return "ApplicationID"; } }
            public override string Property { get { return "ApplicationID"; } }

            /// <summary>
            /// A column sort ends a member path. Next always reads null and assignments to it are
            /// dropped.
            /// </summary>
            public override SortNode Next
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// Applies this key, then recurses into next.CurrThenBy while every step succeeds.
            /// Because next is this node, the chain continues with the then-by chosen on it, and it
            /// ends at the first node whose CurrThenBy is null.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append<T>(ref Enum, out next, out Suc);

                if ((next.CurrThenBy != null) && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            /// <summary>
            /// Passes Asc = null, so the node's Ascending flag decides the direction.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Same key-building and dispatch as the WebsiteUrl sort, keyed on ApplicationID. An
            /// ApplicationID member that is not a string makes the cast below throw.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool asc = (Asc == null) ? Ascending : Asc.Value;
                ParameterExpression pe = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
                Expression<Func<T, string>> keyExpr = (Expression<Func<T, string>>)((Provider.Accessor == null)
                    ? Expression.Lambda(Expression.PropertyOrField(pe, "ApplicationID"), pe)
                    : Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ApplicationID"), pe));

                Func<T, string> keyFunc = keyExpr.Compile();

                // The ordered queryable is tested first, because an IOrderedQueryable is also an
                // IQueryable and would otherwise lose its earlier keys.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keyExpr);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keyExpr);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(keyExpr);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(keyExpr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyFunc);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyFunc);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(keyFunc);
                    else Enum = Enum.OrderByDescending(keyFunc);
                }
            }

            /// <summary>
            /// The reference-sort entry point: the key is cac.ApplicationID over the given
            /// parameter p.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool asc = (Asc == null) ? Ascending : Asc.Value;

                // Later calls to the parameterless Append overload on this node will reuse p.
                Provider.p = p;

                Expression<Func<T, string>> keyExpr = (Expression<Func<T, string>>)(Expression.Lambda(Expression.PropertyOrField(cac, "ApplicationID"), p));
                Func<T, string> keyFunc = keyExpr.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keyExpr);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keyExpr);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(keyExpr);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(keyExpr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyFunc);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyFunc);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(keyFunc);
                    else Enum = Enum.OrderByDescending(keyFunc);
                }
            }

            /// <summary>
            /// Adds ApplicationID to ORDER BY, table-qualified unless a path has already been
            /// appended. A non-null Asc passed to Append has no effect here.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string colsep = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";

                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(colsep + rspecs.mapSchema("dbo") + rspecs._elq + ("UserDetails") + rspecs._erq + "." + (rspecs._elq) + ("ApplicationID") + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(colsep + sqlexpr.CurrentPath + rspecs._elq + ("ApplicationID") + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Offers every column except ApplicationID, plus the two reference sorts. refls is the
            /// same list as thenBys.
            /// </summary>
            protected override void loadOptions()
            {
                // The other UserDetails columns. WebsiteUrl appears here, while ApplicationID
                // itself is left out.
                List<SortNode> thenBys =  new List<SortNode>(new SortNode[] { 
                        new IDSort(false, false, false, false)
                        , new CreateDateSort(false, false, false, false)
                        , new BirthDateSort(true, true, false, false)
                        , new GenderSort(true, false, false, false)
                        , new LastModifiedSort(true, true, false, false)
                        , new PhotoLastModifiedSort(true, true, false, false)
                        , new PhotoMimeSort(true, false, false, false)
                        , new WebsiteUrlSort(true, false, false, false)
                        , new UserIDSort(false, false, false, false)}
                    );

                List<SortNode> refls = thenBys;

                refls.AddRange(new SortNode[] 
                        {
                            new Application_RefSort(false, false, false)
                            , new UserRefSort(false, false, false)
                        }
                    );


                // Same non-top handling as the other column sorts: mark the options as non-top,
                // then borrow one current-table sort from PrevBy.
                if (!IsTopChain)
                {
                    foreach (SortNode s in thenBys)
                    {
                        SortNode s0 = (SortNode)s;
                        s0.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (SortNode n in PrevBy.ThenBys)
                        {
                            SortNode n0 = (SortNode)n;
                            if (n0 is CurrTableSortBase)
                            {
                                // The borrowed node is shared with PrevBy's option list.
                                thenBys.Add(n0);
                                break;
                            }
                        }
                    }
                }
                _thenBys = thenBys.ToArray();
            }
        }

        #endregion
        #region UserIDSort

        /// <summary>
        /// Sort on the UserID column of UserDetails, built the same way as the ApplicationID sort.
        /// </summary>
        public class UserIDSort: SortNode
        {
            public UserIDSort() : base() { }
            public UserIDSort(bool nullable, bool wrapped, bool isnamed): base() { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
            public UserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base() { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

            /// <summary>
            /// Creates a fresh UserIDSort whose flags stay at the base defaults.
            /// </summary>
            public override SortNode CreateNode() { return (SortNode)(new UserIDSort()); }

            public override string Name { get { return "UserID"; } }
            public override string Property { get { return "UserID"; } }

            /// <summary>
            /// Always null, so UserID never leads further along a member path.
            /// </summary>
            public override SortNode Next
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// Applies UserID, then continues the chain through CurrThenBy while Suc stays true.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append<T>(ref Enum, out next, out Suc);

                if ((next.CurrThenBy != null) && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Keyed on d.UserID, or on Accessor.UserID when a reference sort has set
            /// Provider.Accessor. Asc = null falls back to Ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool asc = (Asc == null) ? Ascending : Asc.Value;
                ParameterExpression pe = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
                Expression<Func<T, string>> keyExpr = (Expression<Func<T, string>>)((Provider.Accessor == null)
                    ? Expression.Lambda(Expression.PropertyOrField(pe, "UserID"), pe)
                    : Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "UserID"), pe));

                Func<T, string> keyFunc = keyExpr.Compile();

                // With an ordered queryable such as db.UserDetails.OrderBy(x => x.ID), UserID
                // becomes the secondary key through ThenBy.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keyExpr);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keyExpr);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(keyExpr);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(keyExpr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyFunc);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyFunc);
                }
                else
                {
                    // A plain in-memory sequence gets UserID as its primary key through the
                    // compiled delegate.
                    if (asc) Enum = Enum.OrderBy(keyFunc);
                    else Enum = Enum.OrderByDescending(keyFunc);
                }
            }

            /// <summary>
            /// cac leads to the entity that holds UserID. p is recorded in Provider.p before the
            /// key is built.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool asc = (Asc == null) ? Ascending : Asc.Value;

                Provider.p = p;

                Expression<Func<T, string>> keyExpr = (Expression<Func<T, string>>)(Expression.Lambda(Expression.PropertyOrField(cac, "UserID"), p));
                Func<T, string> keyFunc = keyExpr.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keyExpr);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keyExpr);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(keyExpr);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(keyExpr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyFunc);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyFunc);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(keyFunc);
                    else Enum = Enum.OrderByDescending(keyFunc);
                }
            }

            /// <summary>
            /// Adds UserID with the same separator and path rules as the other column sorts.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string colsep = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";

                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(colsep + rspecs.mapSchema("dbo") + rspecs._elq + ("UserDetails") + rspecs._erq + "." + (rspecs._elq) + ("UserID") + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(colsep + sqlexpr.CurrentPath + rspecs._elq + ("UserID") + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Follow-up options for UserID: the other columns, ApplicationID included, then the
            /// two reference sorts. The follow-up options for UserID are the other columns,
            /// ApplicationID included, then the two reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> thenBys =  new List<SortNode>(new SortNode[] { 
                        new IDSort(false, false, false, false)
                        , new CreateDateSort(false, false, false, false)
                        , new BirthDateSort(true, true, false, false)
                        , new GenderSort(true, false, false, false)
                        , new LastModifiedSort(true, true, false, false)
                        , new PhotoLastModifiedSort(true, true, false, false)
                        , new PhotoMimeSort(true, false, false, false)
                        , new WebsiteUrlSort(true, false, false, false)
                        , new ApplicationIDSort(false, false, false, false)}
                    );

                List<SortNode> refls = thenBys;

                refls.AddRange(new SortNode[] 
                        {
                            new Application_RefSort(false, false, false)
                            , new UserRefSort(false, false, false)
                        }
                    );


                // Non-top chains mark every option as non-top and add the first CurrTableSortBase
                // from PrevBy, if there is one.
                if (!IsTopChain)
                {
                    foreach (SortNode s in thenBys)
                    {
                        SortNode s0 = (SortNode)s;
                        s0.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (SortNode n in PrevBy.ThenBys)
                        {
                            SortNode n0 = (SortNode)n;
                            if (n0 is CurrTableSortBase)
                            {
                                thenBys.Add(n0);
                                break;
                            }
                        }
                    }
                }
                _thenBys = thenBys.ToArray();
            }
        }

        #endregion
        #region Application_RefSort

        public partial class Application_RefSort: SortNode
        {
            /// <summary>
            /// The sort applied to the related entity reached through Application_Ref. It stays
            /// null until a caller assigns Next.
            /// </summary>
            SortNode _next = null;

            /// <summary>
            /// Copied by CreateCopy and not otherwise read in these overrides.
            /// </summary>
            protected Application_RepoBase set = null;

            /// <summary>
            /// Both constructors set IsEntityAccess and clear IsTopChain, so a reference sort never
            /// heads a chain.
            /// </summary>
            public Application_RefSort() : base() { IsEntityAccess = true; IsTopChain = false; }
            public Application_RefSort(bool nullable, bool wrapped, bool isnamed): base() { IsNullable = nullable; IsNullWrapped = wrapped; IsEntityAccess = true; IsItemNamed = isnamed; IsTopChain = false; }

            public override SortNode CreateNode() { return (SortNode)(new Application_RefSort()); }
            /// <summary>
            /// The base copy is followed by copying set across, which the base copy does not do
            /// here.
            /// </summary>
            public override SortNode CreateCopy()
            {
                SortNode copy = base.CreateCopy();
                (copy as Application_RefSort).set = set;
                return copy;
            }

            public override string Name { get { return "Application_Ref"; } }
            public override string Property { get { return "Application_Ref"; } }

            /// <summary>
            /// Unlike the column sorts, Next here is stored and returned, which lets the sort
            /// descend into the related entity.
            /// </summary>
            public override SortNode Next
            {
                get { return _next; }
                set { _next = value; }
            }

            /// <summary>
            /// next can be null when Next is unset, so it is checked before CurrThenBy is followed.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append<T>(ref Enum, out next, out Suc);

                if ((next != null && next.CurrThenBy != null) && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Builds d.Application_Ref, or Accessor.Application_Ref, gives the parameter and that
            /// accessor to Next, and lets Next add its key. The returned next is whatever Next
            /// reports, so the chain continues from the inner node's then-by.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                // When Next is null nothing is sorted, yet Suc stays true and next is null, which
                // UpdateQuery treats as the end of the chain.
                next = null;

                if (Next != null)
                {
                    Expression accessor;
                    ParameterExpression param;

                    // Reusing Provider.p keeps one parameter across every hop of the path.
                    if (Provider.p == null)
                    {
                        param = Expression.Parameter(typeof(T), "d");
                    }
                    else
                    {
                        param = Provider.p;
                    }

                    if (Provider.Accessor == null)
                    {
                        accessor = Expression.PropertyOrField(param, "Application_Ref");
                    }
                    else
                    {
                        accessor = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");
                    }

                    // Next's Provider is set before the call, so Next's own overloads build on
                    // this path and parameter.
                    Next.Provider.p = param;
                    Next.Provider.Accessor = accessor;

                    Next.Append<T>(param, accessor, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Extends an existing path by one hop. If cac is d.X, Next receives
            /// d.X.Application_Ref with the same parameter p.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;

                if (Next != null)
                {
                    // Records the incoming parameter and path on this node before cac is extended.
                    Provider.p = p;
                    Provider.Accessor = cac;
                    cac = Expression.PropertyOrField(cac, "Application_Ref");

                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;

                    // Next's Suc and next become this node's results.
                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }
        }

        #endregion
    }
}
