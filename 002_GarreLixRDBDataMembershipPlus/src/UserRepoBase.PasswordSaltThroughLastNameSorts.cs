/*
 * Orders user records by one column at a time (PasswordAnswer, PasswordSalt, FirstName, LastName,
 * CreateOn) and chains such orderings into multi-key sorts. Each Append builds a lambda that reads
 * the column. On query sources the lambda goes in as an expression tree; on in-memory sequences it
 * goes in as a compiled delegate. ThenBy is used when the input is already ordered, and OrderBy
 * otherwise. ToSql writes the same ordering as ORDER BY text into a shared SqlQueryExpr, and
 * loadOptions fills the list of nodes that may follow this one. The join-aware Append stores its
 * parameter in Provider.p, and the plain Append reads it back from there, so calls that share that
 * Provider depend on one another.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Linq.Expressions;
using System.Linq;
using System.Collections;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserRepoBase : IJointSet
    {
        public partial class PasswordAnswerSort : SortNode
        {
            /// <summary>
            /// Join-aware overload. The column is read from cac, the expression that reaches the
            /// joined entity, while the lambda's parameter is p. cac must therefore be built on p,
            /// or compiling the lambda fails. next is always this node and Suc is always true.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                // An explicit Asc overrides the node's own Ascending. For example, Asc = false
                // sorts descending even when Ascending is true, and Asc = null falls back to
                // Ascending.
                bool o = Asc.HasValue ? Asc.Value : Ascending;
                // Keeps this parameter in Provider.p so that later plain Append calls build their
                // lambdas on the same parameter instead of creating a new "d" one.
                Provider.p = (ParameterExpression)p;
                // The as cast gives null unless the lambda is exactly Func<T, string>, so the
                // member found on cac must be typed string. A null here makes Compile below throw.
                System.Linq.Expressions.Expression<Func<T, string>> exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "PasswordAnswer"), p) as System.Linq.Expressions.Expression<Func<T, string>>;
                // Compiled even on the query paths, where only the in-memory branches use the
                // delegate.
                Func<T, string> cexp = exp.Compile();
                // The order of the checks matters. An IOrderedQueryable is also an IQueryable, so
                // testing it first keeps earlier sort keys through ThenBy instead of replacing
                // them with a new OrderBy.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    // An unordered query source starts a fresh ordering. The expression tree is
                    // passed, not the delegate, so the query provider can translate it.
                    if (o)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    // An in-memory sequence that is already ordered gets this column as a
                    // secondary key, using the compiled delegate.
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(cexp);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(cexp);
                }
                else
                {
                    // Any other sequence, such as a plain list, starts a new in-memory ordering,
                    // so any order it had before is replaced rather than refined.
                    if (o)
                        Enum = Enum.OrderBy(cexp);
                    else
                        Enum = Enum.OrderByDescending(cexp);
                }
            }

            /// <summary>
            /// Adds this column to the ORDER BY text held in sqlexpr.OrderExpr. The direction comes
            /// only from Ascending, because this method takes no Asc override.
            /// </summary>
            public override void ToSql(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // Puts a comma separator before every key except the first. For example, a second
                // key yields "<first key>, <this column> DESC".
                string coma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Without a join path, the column is qualified by the mapped schema plus the
                // quoted Users table. With a join path, sqlexpr.CurrentPath is used as the prefix
                // instead.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(coma + rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "PasswordAnswer" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(coma + sqlexpr.CurrentPath + rspecs._elq + "PasswordAnswer" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Fills _thenBys with the nodes that may follow a PasswordAnswer sort. The list is the
            /// other Users columns; neither PasswordAnswer nor PasswordSalt is among them.
            /// </summary>
            protected override void loadOptions()
            {
                // The four constructor flags set IsNullable, IsNullWrapped, IsBool and
                // IsItemNamed. For example, TimeZoneSort(true, true, false, false) is nullable and
                // wrapped, and IsAnonymousSort(false, false, true, false) is marked as a bool.
                List<SortNode> sn = new List<SortNode>()
                {
					( new IDSort(false, false, false, false) ),
                    ( new FirstNameSort(true, false, false, false) ),
                    ( new LastNameSort(true, false, false, false) ),
                    ( new CreateOnSort(false, false, false, false) ),
                    ( new UsernameSort(false, false, false, false) ),
                    ( new IsAnonymousSort(false, false, true, false) ),
                    ( new IsApprovedSort(false, false, true, false) ),
                    ( new StatusSort(false, false, false, false) ),
                    ( new TimeZoneSort(true, true, false, false) ),
                    ( new LastLoginDateSort(true, true, false, false) ),
                };
                // For a node below the top of the chain, the candidates are marked the same way,
                // and the parent's table-level option can also be offered.
                if (!IsTopChain)
                {
                    // Each fresh candidate inherits the non-top status, so their own loadOptions
                    // take this same branch.
                    foreach (SortNode node in sn)
                        node.IsTopChain = false;
                    if (PrevBy != null)
                    {
                        // Only the first CurrTableSortBase among the previous node's options is
                        // added. If there is none, the list stays as built above.
                        foreach (SortNode node in PrevBy.ThenBys)
                            if (node is CurrTableSortBase)
                            {
                                sn.Add(node);
                                // The break stops after one match, so at most one node is appended
                                // here.
                                break;
                            }
                    }
                }
                // The options are fixed as an array. A later loadOptions call rebuilds it from
                // scratch.
                this._thenBys = sn.ToArray();
            }

        }

        /// <summary>
        /// Sort node for the PasswordSalt string column of Users. It has the same build paths as
        /// the other column nodes here: expression tree, compiled delegate and SQL text.
        /// </summary>
        public class PasswordSaltSort : SortNode
        {

            /// <summary>
            /// Leaves every flag at its default. CreateNode uses this constructor.
            /// </summary>
            public PasswordSaltSort() { }
            /// <summary>
            /// Three-flag form. IsBool is not set and keeps its default.
            /// </summary>
            public PasswordSaltSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            /// <summary>
            /// Four-flag form, in the order nullable, wrapped, bool, named, which matches the calls
            /// in loadOptions.
            /// </summary>
            public PasswordSaltSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }


            /// <summary>
            /// Returns a fresh node with default flags. Flags, direction and chain links of this
            /// instance are not copied.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new PasswordSaltSort();
            }


            /// <summary>
            /// Name and Property both return the column name used in the lambdas and in the SQL.
            /// </summary>
            public override string Name
            {
                get { return "PasswordSalt"; }
            }
            public override string Property
            {
                get { return "PasswordSalt"; }
            }
            /// <summary>
            /// Always null, and assignments are ignored. Chaining goes through CurrThenBy instead.
            /// </summary>
            public override SortNode Next
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// Applies this node's ordering with its own direction, then recurses into CurrThenBy.
            /// For example, with CurrThenBy set to a FirstNameSort on a plain IQueryable, the
            /// result is OrderBy(PasswordSalt) followed by ThenBy(FirstName).
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                // Passes no direction, so Ascending decides.
                Append(ref Enum, out next, out Suc);

                // The recursion stops at the first node without a CurrThenBy, or as soon as a step
                // reports failure. Suc then carries the last step's result.
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            /// <summary>
            /// Forwards with Asc = null, so the node's Ascending decides.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Plain overload. It builds the column lambda on Provider.p when a join-aware call has
            /// stored one, and otherwise on a new parameter named "d" of type T.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                // The same override rule as the join-aware form: Asc = true forces ascending
                // whatever Ascending holds.
                bool o = Asc.HasValue ? Asc.Value : Ascending;
                System.Linq.Expressions.Expression<Func<T, string>> exp;
                // A fresh parameter is created on each call when Provider.p is null, and this
                // overload does not store it.
                ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                // When Provider.Accessor is set, the column is read from that expression rather
                // than directly from p. The lambda's parameter stays p, so the accessor must be
                // rooted in it.
                if (Provider.Accessor == null)
                    exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(p, "PasswordSalt"), new ParameterExpression[] { p }) as System.Linq.Expressions.Expression<Func<T, string>>;
                else
                    exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "PasswordSalt"), new ParameterExpression[] { p }) as System.Linq.Expressions.Expression<Func<T, string>>;
                // Only the in-memory branches below use the delegate.
                Func<T, string> cexp = exp.Compile();
                // Same precedence as the join-aware form: an ordered query first, then any query,
                // then an ordered sequence, then anything else.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(cexp);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(cexp);
                }
                else
                {
                    if (o)
                        Enum = Enum.OrderBy(cexp);
                    else
                        Enum = Enum.OrderByDescending(cexp);
                }
            }

            /// <summary>
            /// Join-aware PasswordSalt overload. It reads the column from cac and records p in
            /// Provider.p for later plain calls.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool o = Asc.HasValue ? Asc.Value : Ascending;
                // Overwrites any parameter stored earlier by another call on this Provider.
                Provider.p = (ParameterExpression)p;
                System.Linq.Expressions.Expression<Func<T, string>> exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "PasswordSalt"), p) as System.Linq.Expressions.Expression<Func<T, string>>;
                Func<T, string> cexp = exp.Compile();
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(cexp);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(cexp);
                }
                else
                {
                    if (o)
                        Enum = Enum.OrderBy(cexp);
                    else
                        Enum = Enum.OrderByDescending(cexp);
                }
            }

            /// <summary>
            /// Writes "&lt;prefix&gt;PasswordSalt ASC" or "DESC" into OrderExpr, using Ascending
            /// only.
            /// </summary>
            public override void ToSql(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string coma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // PathAppended decides between the schema and Users table prefix and the current
                // join path.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(coma + rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "PasswordSalt" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(coma + sqlexpr.CurrentPath + rspecs._elq + "PasswordSalt" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Options after PasswordSalt: the other Users columns, without PasswordSalt or
            /// PasswordAnswer.
            /// </summary>
            protected override void loadOptions()
            {
                // The list is rebuilt on every call, so each call hands out new node instances.
                List<SortNode> sn = new List<SortNode>()
                {
                    ( new IDSort(false, false, false, false) ),
                    ( new FirstNameSort(true, false, false, false) ),
                    ( new LastNameSort(true, false, false, false) ),
                    ( new CreateOnSort(false, false, false, false) ),
                    ( new UsernameSort(false, false, false, false) ),
                    ( new IsAnonymousSort(false, false, true, false) ),
                    ( new IsApprovedSort(false, false, true, false) ),
                    ( new StatusSort(false, false, false, false) ),
                    ( new TimeZoneSort(true, true, false, false) ),
                    ( new LastLoginDateSort(true, true, false, false) ),
                };
                // At the top of the chain, only the fixed list is offered.
                if (!IsTopChain)
                {
                    foreach (SortNode node in sn)
                        node.IsTopChain = false;
                    if (PrevBy != null)
                    {
                        // The parent's first table-level option is shared, not cloned, so it is
                        // the same instance the parent holds.
                        foreach (SortNode node in PrevBy.ThenBys)
                            if (node is CurrTableSortBase)
                            {
                                sn.Add(node);
                                break;
                            }
                    }
                }
                this._thenBys = sn.ToArray();
            }

        }

        /// <summary>
        /// Sort node for the FirstName string column of Users. Its logic matches PasswordSaltSort,
        /// with only the column name different.
        /// </summary>
        public class FirstNameSort : SortNode
        {

            /// <summary>
            /// Default flags. This is the form CreateNode returns.
            /// </summary>
            public FirstNameSort() { }
            public FirstNameSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            public FirstNameSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }


            /// <summary>
            /// A new FirstNameSort with default flags, independent of this instance's state.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new FirstNameSort();
            }


            public override string Name
            {
                get { return "FirstName"; }
            }
            public override string Property
            {
                get { return "FirstName"; }
            }
            /// <summary>
            /// Always null, and assignments are ignored. Follow-up keys come from CurrThenBy.
            /// </summary>
            public override SortNode Next
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// Sorts by FirstName, then hands the already ordered sequence to CurrThenBy. That
            /// makes the next node take the ThenBy branch.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);

                // Stops when there is no follow-up or Suc is false.
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Plain overload. An explicit Asc wins over Ascending, and the parameter comes from
            /// Provider.p when set.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool o = Asc.HasValue ? Asc.Value : Ascending;
                System.Linq.Expressions.Expression<Func<T, string>> exp;
                // Reusing Provider.p lets an Accessor built on that parameter be placed in this
                // lambda.
                ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                // A null Accessor reads FirstName straight off the element. Otherwise it is read
                // from the accessor result.
                if (Provider.Accessor == null)
                    exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(p, "FirstName"), new ParameterExpression[] { p }) as System.Linq.Expressions.Expression<Func<T, string>>;
                else
                    exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "FirstName"), new ParameterExpression[] { p }) as System.Linq.Expressions.Expression<Func<T, string>>;
                Func<T, string> cexp = exp.Compile();
                // Checking IOrderedQueryable first keeps earlier keys. For example, a query
                // already ordered by LastName becomes ordered by LastName and then FirstName.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(cexp);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(cexp);
                }
                else
                {
                    if (o)
                        Enum = Enum.OrderBy(cexp);
                    else
                        Enum = Enum.OrderByDescending(cexp);
                }
            }

            /// <summary>
            /// Join-aware FirstName overload. It takes the column from cac and records p in
            /// Provider.p.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool o = Asc.HasValue ? Asc.Value : Ascending;
                Provider.p = (ParameterExpression)p;
                // The property found on cac must be string typed, or the cast gives null and
                // Compile throws.
                System.Linq.Expressions.Expression<Func<T, string>> exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "FirstName"), p) as System.Linq.Expressions.Expression<Func<T, string>>;
                Func<T, string> cexp = exp.Compile();
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(cexp);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(cexp);
                }
                else
                {
                    if (o)
                        Enum = Enum.OrderBy(cexp);
                    else
                        Enum = Enum.OrderByDescending(cexp);
                }
            }

            /// <summary>
            /// Adds the FirstName key to the ORDER BY text, following the comma and prefix rules of
            /// the other column nodes.
            /// </summary>
            public override void ToSql(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // When OrderExpr is empty, no separator is added, so the first key never starts
                // with a comma.
                string coma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(coma + rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "FirstName" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(coma + sqlexpr.CurrentPath + rspecs._elq + "FirstName" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Options after FirstName: the other columns, without FirstName itself, so the next
            /// key differs from this one.
            /// </summary>
            protected override void loadOptions()
            {
                // LastName is offered as nullable, while ID, CreateOn and Username are not.
                List<SortNode> sn = new List<SortNode>()
                {
                    ( new IDSort(false, false, false, false) ),
                    ( new LastNameSort(true, false, false, false) ),
                    ( new CreateOnSort(false, false, false, false) ),
                    ( new UsernameSort(false, false, false, false) ),
                    ( new IsAnonymousSort(false, false, true, false) ),
                    ( new IsApprovedSort(false, false, true, false) ),
                    ( new StatusSort(false, false, false, false) ),
                    ( new TimeZoneSort(true, true, false, false) ),
                    ( new LastLoginDateSort(true, true, false, false) ),
                };
                // In a nested chain, the candidates are marked non-top and may be joined by one
                // option from the parent.
                if (!IsTopChain)
                {
                    foreach (SortNode node in sn)
                        node.IsTopChain = false;
                    if (PrevBy != null)
                    {
                        // Searches the previous node's ThenBys in order and takes only the first
                        // CurrTableSortBase.
                        foreach (SortNode node in PrevBy.ThenBys)
                            if (node is CurrTableSortBase)
                            {
                                sn.Add(node);
                                break;
                            }
                    }
                }
                // Replaces any earlier option array.
                this._thenBys = sn.ToArray();
            }

        }

        /// <summary>
        /// Sort node for the LastName string column of Users, built the same way as FirstNameSort.
        /// </summary>
        public class LastNameSort : SortNode
        {

            public LastNameSort() { }
            public LastNameSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            /// <summary>
            /// Sets the four flags in the order nullable, wrapped, bool, named, as loadOptions
            /// passes them.
            /// </summary>
            public LastNameSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }


            /// <summary>
            /// A fresh LastNameSort with default flags. No chain links or direction are copied.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new LastNameSort();
            }


            public override string Name
            {
                get { return "LastName"; }
            }
            public override string Property
            {
                get { return "LastName"; }
            }
            public override SortNode Next
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// Sorts by LastName using Ascending, then lets CurrThenBy add its key to the ordered
            /// result.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);

                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Plain overload. It uses Provider.p and Provider.Accessor in the same way as the
            /// other column nodes.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool o = Asc.HasValue ? Asc.Value : Ascending;
                System.Linq.Expressions.Expression<Func<T, string>> exp;
                // A parameter created here is not saved back, so two plain calls without
                // Provider.p use different "d" parameters.
                ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                if (Provider.Accessor == null)
                    exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(p, "LastName"), new ParameterExpression[] { p }) as System.Linq.Expressions.Expression<Func<T, string>>;
                else
                    exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "LastName"), new ParameterExpression[] { p }) as System.Linq.Expressions.Expression<Func<T, string>>;
                Func<T, string> cexp = exp.Compile();
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(cexp);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(cexp);
                }
                else
                {
                    if (o)
                        Enum = Enum.OrderBy(cexp);
                    else
                        Enum = Enum.OrderByDescending(cexp);
                }
            }

            /// <summary>
            /// Join-aware LastName overload. It reads the column through cac and stores p in
            /// Provider.p.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool o = Asc.HasValue ? Asc.Value : Ascending;
                Provider.p = (ParameterExpression)p;
                System.Linq.Expressions.Expression<Func<T, string>> exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "LastName"), p) as System.Linq.Expressions.Expression<Func<T, string>>;
                Func<T, string> cexp = exp.Compile();
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (o)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(cexp);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(cexp);
                }
                else
                {
                    if (o)
                        Enum = Enum.OrderBy(cexp);
                    else
                        Enum = Enum.OrderByDescending(cexp);
                }
            }

            /// <summary>
            /// Appends the LastName key with the same comma and prefix rules. For example, after a
            /// FirstName key it yields "&lt;FirstName key&gt;, &lt;prefix&gt;LastName ASC".
            /// </summary>
            public override void ToSql(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string coma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(coma + rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "LastName" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(coma + sqlexpr.CurrentPath + rspecs._elq + "LastName" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Options after LastName: the other columns, without LastName itself.
            /// </summary>
            protected override void loadOptions()
            {
                // FirstName is offered as nullable. TimeZone and LastLoginDate are nullable and
                // wrapped.
                List<SortNode> sn = new List<SortNode>()
                {
                    ( new IDSort(false, false, false, false) ),
                    ( new FirstNameSort(true, false, false, false) ),
                    ( new CreateOnSort(false, false, false, false) ),
                    ( new UsernameSort(false, false, false, false) ),
                    ( new IsAnonymousSort(false, false, true, false) ),
                    ( new IsApprovedSort(false, false, true, false) ),
                    ( new StatusSort(false, false, false, false) ),
                    ( new TimeZoneSort(true, true, false, false) ),
                    ( new LastLoginDateSort(true, true, false, false) ),
                };
                if (!IsTopChain)
                {
                    foreach (SortNode node in sn)
                        node.IsTopChain = false;
                    if (PrevBy != null)
                    {
                        // At most one table-level node from the parent's options is appended, and
                        // the break ends the search at the first match.
                        foreach (SortNode node in PrevBy.ThenBys)
                            if (node is CurrTableSortBase)
                            {
                                sn.Add(node);
                                break;
                            }
                    }
                }
                // Stores the final options, the fixed list plus the optional parent node.
                this._thenBys = sn.ToArray();
            }

        }

        public partial class CreateOnSort : SortNode
        {

            /// <summary>
            /// Default flags, used by CreateNode.
            /// </summary>
            public CreateOnSort() { }
            public CreateOnSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            /// <summary>
            /// Four-flag form. CreateOnSort(false, false, false, false) in the other nodes' option
            /// lists leaves every flag false.
            /// </summary>
            public CreateOnSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }


            /// <summary>
            /// Returns a fresh CreateOnSort with default flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new CreateOnSort();
            }


            /// <summary>
            /// Name and Property are both "CreateOn".
            /// </summary>
            public override string Name
            {
                get { return "CreateOn"; }
            }
            public override string Property
            {
                get { return "CreateOn"; }
            }
            /// <summary>
            /// Always null, and writes are discarded. Chaining uses CurrThenBy.
            /// </summary>
            public override SortNode Next
            {
                get { return null; }
                set { }
            }

            /// <summary>
            /// Applies the CreateOn ordering through Append with no direction override, then
            /// continues into CurrThenBy.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);

                // Continues only when a follow-up node exists and the CreateOn step reported
                // success.
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

        }



    }


}
