/*
 * Defines ordering nodes over user records, each bound to one column, which put that column into
 * an in-memory or queryable sequence and into a SQL ORDER BY clause. Appending picks ThenBy or
 * OrderBy by testing whether the sequence is already ordered, and the queryable or in-memory
 * variant by testing whether it is an IQueryable. Key selectors are built as expression trees over
 * a parameter kept in Provider.p, which the overload taking an explicit parameter sets and the
 * other overload reuses. UpdateQuery appends its own key and then hands over to the node in
 * CurrThenBy, so a chain of nodes is applied in order. loadOptions fills _thenBys with the nodes
 * allowed to follow.
 */
using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserRepoBase : IJointSet
    {
		public partial class FailedPasswordAnswerAttemptWindowStartSort : SortNode
        {
            #region Extensions
            #region IQueryable
            /// <summary>
            /// Builds a key selector for FailedPasswordAnswerAttemptWindowStart and adds it to Enum
            /// in place. Suc is set to true and next to this node on every path, so a caller's
            /// chain walk always continues from this node.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                // An explicit Asc overrides the node's own Ascending; a null Asc (as passed by the
                // shorter Append overload) falls back to it.
                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                // Reusing Provider.p lets this selector share one parameter with selectors built
                // earlier through the other overload; only when none is stored is a fresh
                // parameter named d made.
                var lambda = Provider.p == null ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;
                // When Provider.Accessor is set, the member is read from that expression instead
                // of straight from the parameter, so the key can come from a nested object while
                // the lambda still takes a T.
                var e = Provider.Accessor == null ? System.Linq.Expressions.Expression.PropertyOrField(lambda, "FailedPasswordAnswerAttemptWindowStart") : System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "FailedPasswordAnswerAttemptWindowStart");
                // The typed lambda only builds if the member's type is exactly DateTime?;
                // Expression.Lambda throws when the body type does not match the delegate's return
                // type, and PropertyOrField throws if T lacks the member.
                var n1 = System.Linq.Expressions.Expression.Lambda<Func<T, DateTime?>>(e, lambda);

                // The compiled delegate serves the in-memory branches, while the expression n1 is
                // kept for the queryable branches so a query provider can translate it.
                var func = n1.Compile();

                // The ordered-queryable test must come before the plain IQueryable test, because
                // an ordered query is also an IQueryable; reversed, every key would restart the
                // ordering instead of adding to it.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(n1);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(n1);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(n1);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(n1);
                }
                else
                {
                    // Same rule for in-memory sequences: after a first key, for example a List
                    // ordered ascending with OrderBy(func), the result is an IOrderedEnumerable,
                    // so the next node in the chain takes this branch and uses ThenBy.
                    if (Enum is System.Linq.IOrderedEnumerable<T>)
                    {
                        if (asc)
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(func);
                        else
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(func);
                    }
                    else
                    {
                        if (asc)
                            Enum = Enum.OrderBy(func);
                        else
                            Enum = Enum.OrderByDescending(func);
                    }
                }
            }
            /// <summary>
            /// Variant used when the caller supplies the lambda parameter p and the expression cac
            /// from which the member is read, for example an element reached through a join.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                // Storing p in Provider.p makes a later call of the other overload through the
                // same Provider build its lambda over this parameter rather than a new one.
                Provider.p = p;
                // The member is read from cac but the lambda is declared over p, so cac must be an
                // expression in terms of p for the lambda to be usable.
                var n1 = System.Linq.Expressions.Expression.Lambda<Func<T, DateTime?>>(System.Linq.Expressions.Expression.PropertyOrField(cac, "FailedPasswordAnswerAttemptWindowStart"), p);

                var func = n1.Compile();

                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(n1);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(n1);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(n1);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(n1);
                }
                else
                {
                    if (Enum is System.Linq.IOrderedEnumerable<T>)
                    {
                        if (asc)
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(func);
                        else
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(func);
                    }
                    else
                    {
                        if (asc)
                            Enum = Enum.OrderBy(func);
                        else
                            Enum = Enum.OrderByDescending(func);
                    }
                }
            }
            #endregion
            /// <summary>
            /// Appends this column to the ORDER BY text in sqlexpr.OrderExpr. The direction comes
            /// from Ascending only, since no Asc override reaches this method.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A separator is needed only when earlier nodes already wrote a key, so the first
                // key carries no leading comma.
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // Without a join path the column is qualified by schema and table, with
                // rspecs._elq and rspecs._erq quoting each name; with a path, sqlexpr.CurrentPath
                // is put in front instead of schema and table.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "FailedPasswordAnswerAttemptWindowStart" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "FailedPasswordAnswerAttemptWindowStart" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
			/// <summary>
			/// Fills _thenBys with the sort nodes that may follow this one: ten fixed user-column
			/// nodes, plus at most one carried over from the previous node when this node is not at
			/// the top of the chain, so the array holds ten or eleven entries.
			/// </summary>
			protected override void loadOptions()
            {
                List<SortNode> opts = new List<SortNode>(new SortNode[] { 
                    new IDSort(false,false,false,false),
                    new FirstNameSort(true,false,false,false),
                    new LastNameSort(true,false,false,false),
                    new CreateOnSort(false,false,false,false),
                    new UsernameSort(false,false,false,false),
                    new IsAnonymousSort(false,false,true,false),
                    new IsApprovedSort(false,false,true,false),
                    new StatusSort(false,false,false,false),
                    new TimeZoneSort(true,true,false,false),
                    new LastLoginDateSort(true,true,false,false),
                });

                // Below the top of the chain, each option is flagged as not top so its own
                // loadOptions takes this same path.
                if (!IsTopChain)
                {
                    foreach (var opt in opts)
                        opt.IsTopChain = false;

                    // Only the first CurrTableSortBase among the previous node's options is
                    // carried over; the break stops at one even if more exist, and with no PrevBy
                    // nothing is added.
                    if (PrevBy != null)
                    {
                        foreach (var pb in PrevBy.ThenBys)
                            if (pb is CurrTableSortBase)
                            {
                                opts.Add(pb);
                                break;
                            }
                    }
                }

                // The array is built once from the list, so later changes to opts would not reach
                // _thenBys.
                _thenBys = opts.ToArray();
            }
            #endregion
        }
		/// <summary>
		/// Sort node for the FailedPasswordAttemptCount column, with an int? key; it works like the
		/// window-start sort above apart from the column and key type.
		/// </summary>
		public class FailedPasswordAttemptCountSort : SortNode
        {
            public FailedPasswordAttemptCountSort() { }
            /// <summary>
            /// This overload leaves IsBool at its default; the four-argument form below also sets
            /// it.
            /// </summary>
            public FailedPasswordAttemptCountSort(bool nullable, bool wrapped, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;}
            public FailedPasswordAttemptCountSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;}

            /// <summary>
            /// Returns a node made with the parameterless constructor, so flags set through the
            /// other constructors are not carried to the new node.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new FailedPasswordAttemptCountSort();
            }
            public override string Name { get { return "FailedPasswordAttemptCount"; } }
            public override string Property { get { return "FailedPasswordAttemptCount"; } }
            /// <summary>
            /// Always null and the setter ignores the value, so chaining runs through CurrThenBy
            /// rather than Next.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Appends this key, then, if the append succeeded and a following node is chosen in
            /// CurrThenBy, lets that node append its own key to the same Enum. For example, with
            /// CurrThenBy set to a last-name node over a List, the result is OrderBy count, then
            /// ThenBy last name.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode nNode;

                Append<T>(ref Enum, out nNode, out Suc);

                // nNode is this node, since Append sets next to this, so the handover reads this
                // node's CurrThenBy.
                if (nNode.CurrThenBy != null && Suc)
                    nNode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            /// <summary>
            /// Passes a null Asc so the direction falls back to the node's Ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            #region Extensions
            #region IQueryable
            /// <summary>
            /// Same steps as the window-start Append, but the selector is typed Func&lt;T,
            /// int?&gt;, so the FailedPasswordAttemptCount member must be of type int? for
            /// Expression.Lambda to accept it.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                var lambda = Provider.p == null ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;
                var e = Provider.Accessor == null ? System.Linq.Expressions.Expression.PropertyOrField(lambda, "FailedPasswordAttemptCount") : System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "FailedPasswordAttemptCount");
                var n1 = System.Linq.Expressions.Expression.Lambda<Func<T, int?>>(e, lambda);

                var func = n1.Compile();

                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(n1);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(n1);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(n1);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(n1);
                }
                else
                {
                    if (Enum is System.Linq.IOrderedEnumerable<T>)
                    {
                        if (asc)
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(func);
                        else
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(func);
                    }
                    else
                    {
                        if (asc)
                            Enum = Enum.OrderBy(func);
                        else
                            Enum = Enum.OrderByDescending(func);
                    }
                }
            }
            /// <summary>
            /// Explicit-parameter variant for the count column; it stores p in Provider.p just as
            /// the window-start variant does, and orders by the member read from cac.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                Provider.p = p;
                var n1 = System.Linq.Expressions.Expression.Lambda<Func<T, int?>>(System.Linq.Expressions.Expression.PropertyOrField(cac, "FailedPasswordAttemptCount"), p);

                var func = n1.Compile();

                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(n1);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(n1);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(n1);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(n1);
                }
                else
                {
                    if (Enum is System.Linq.IOrderedEnumerable<T>)
                    {
                        if (asc)
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(func);
                        else
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(func);
                    }
                    else
                    {
                        if (asc)
                            Enum = Enum.OrderBy(func);
                        else
                            Enum = Enum.OrderByDescending(func);
                    }
                }
            }
            #endregion
            /// <summary>
            /// Writes the count column into ORDER BY; for example, with an OrderExpr that already
            /// holds one key and Ascending false, it appends a comma, then the schema text from
            /// mapSchema, the quoted Users table, a dot, the quoted column and DESC.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "FailedPasswordAttemptCount" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "FailedPasswordAttemptCount" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
			/// <summary>
			/// Same option list as the other nodes; note that none of the failed-password sorts
			/// appear in it, so one cannot be followed directly by another through these options.
			/// </summary>
			protected override void loadOptions()
            {
                List<SortNode> opts = new List<SortNode>(new SortNode[] { 
                    new IDSort(false,false,false,false),
                    new FirstNameSort(true,false,false,false),
                    new LastNameSort(true,false,false,false),
                    new CreateOnSort(false,false,false,false),
                    new UsernameSort(false,false,false,false),
                    new IsAnonymousSort(false,false,true,false),
                    new IsApprovedSort(false,false,true,false),
                    new StatusSort(false,false,false,false),
                    new TimeZoneSort(true,true,false,false),
                    new LastLoginDateSort(true,true,false,false),
                });

                if (!IsTopChain)
                {
                    foreach (var opt in opts)
                        opt.IsTopChain = false;

                    if (PrevBy != null)
                    {
                        foreach (var pb in PrevBy.ThenBys)
                            if (pb is CurrTableSortBase)
                            {
                                opts.Add(pb);
                                break;
                            }
                    }
                }

                _thenBys = opts.ToArray();
            }
            #endregion
        }
		/// <summary>
		/// Sort node for the FailedPasswordAttemptWindowStart column, with a DateTime? key and the
		/// same append, SQL and option logic as the count sort.
		/// </summary>
		public class FailedPasswordAttemptWindowStartSort : SortNode
        {
            public FailedPasswordAttemptWindowStartSort() { }
            public FailedPasswordAttemptWindowStartSort(bool nullable, bool wrapped, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;}
            public FailedPasswordAttemptWindowStartSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;}

            /// <summary>
            /// As with the count sort, the new node starts from default flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new FailedPasswordAttemptWindowStartSort();
            }
            public override string Name { get { return "FailedPasswordAttemptWindowStart"; } }
            public override string Property { get { return "FailedPasswordAttemptWindowStart"; } }
            public override SortNode Next { get { return null; } set { } }
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode nNode;

                Append<T>(ref Enum, out nNode, out Suc);

                if (nNode.CurrThenBy != null && Suc)
                    nNode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            #region Extensions
            #region IQueryable
            /// <summary>
            /// A null Asc, as sent by the shorter overload, orders by the node's Ascending; true or
            /// false override it for this call only and do not change Ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                var lambda = Provider.p == null ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;
                var e = Provider.Accessor == null ? System.Linq.Expressions.Expression.PropertyOrField(lambda, "FailedPasswordAttemptWindowStart") : System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "FailedPasswordAttemptWindowStart");
                var n1 = System.Linq.Expressions.Expression.Lambda<Func<T, DateTime?>>(e, lambda);

                var func = n1.Compile();

                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(n1);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(n1);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(n1);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(n1);
                }
                else
                {
                    if (Enum is System.Linq.IOrderedEnumerable<T>)
                    {
                        if (asc)
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(func);
                        else
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(func);
                    }
                    else
                    {
                        if (asc)
                            Enum = Enum.OrderBy(func);
                        else
                            Enum = Enum.OrderByDescending(func);
                    }
                }
            }
            /// <summary>
            /// Sets Provider.p to p before building the selector, so later selectors built through
            /// the same Provider use this parameter.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;

                Provider.p = p;
                var n1 = System.Linq.Expressions.Expression.Lambda<Func<T, DateTime?>>(System.Linq.Expressions.Expression.PropertyOrField(cac, "FailedPasswordAttemptWindowStart"), p);

                var func = n1.Compile();

                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(n1);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(n1);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(n1);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(n1);
                }
                else
                {
                    if (Enum is System.Linq.IOrderedEnumerable<T>)
                    {
                        if (asc)
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(func);
                        else
                            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(func);
                    }
                    else
                    {
                        if (asc)
                            Enum = Enum.OrderBy(func);
                        else
                            Enum = Enum.OrderByDescending(func);
                    }
                }
            }
            #endregion
            /// <summary>
            /// Emits the window-start column in the same form as the count sort, qualified either
            /// by schema and table or by the current join path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "FailedPasswordAttemptWindowStart" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "FailedPasswordAttemptWindowStart" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
			/// <summary>
			/// With IsTopChain true, the ten options keep whatever top-chain flag they were
			/// constructed with and nothing is taken from PrevBy.
			/// </summary>
			protected override void loadOptions()
            {
                List<SortNode> opts = new List<SortNode>(new SortNode[] { 
                    new IDSort(false,false,false,false),
                    new FirstNameSort(true,false,false,false),
                    new LastNameSort(true,false,false,false),
                    new CreateOnSort(false,false,false,false),
                    new UsernameSort(false,false,false,false),
                    new IsAnonymousSort(false,false,true,false),
                    new IsApprovedSort(false,false,true,false),
                    new StatusSort(false,false,false,false),
                    new TimeZoneSort(true,true,false,false),
                    new LastLoginDateSort(true,true,false,false),
                });

                if (!IsTopChain)
                {
                    foreach (var opt in opts)
                        opt.IsTopChain = false;

                    if (PrevBy != null)
                    {
                        foreach (var pb in PrevBy.ThenBys)
                            if (pb is CurrTableSortBase)
                            {
                                opts.Add(pb);
                                break;
                            }
                    }
                }

                _thenBys = opts.ToArray();
            }
            #endregion
        }
		public partial class LastLoginDateSort : SortNode
        {
            /// <summary>
            /// Sort node for the LastLoginDate column; it is also among the options every node
            /// above offers as a follower.
            /// </summary>
            public LastLoginDateSort() { }
            public LastLoginDateSort(bool nullable, bool wrapped, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;}
            public LastLoginDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;}

            public override SortNode CreateNode()
            {
                return new LastLoginDateSort();
            }
            public override string Name { get { return "LastLoginDate"; } }
            public override string Property { get { return "LastLoginDate"; } }
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Appends this key and then passes Enum on to CurrThenBy when one is set and the
            /// append reported success.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode nNode;

                Append<T>(ref Enum, out nNode, out Suc);

                if (nNode.CurrThenBy != null && Suc)
                    nNode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            /// <summary>
            /// Passes a null Asc, so the order follows this node's Ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
        }
    }
}
