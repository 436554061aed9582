/*
 * Sorts short-message records by one column at a time, either in memory through LINQ or as an
 * ORDER BY fragment of generated SQL. A caller drives a node through UpdateQuery. That calls
 * Append to add an OrderBy or ThenBy on the node's property, then hands the sequence to the
 * follow-up node in CurrThenBy, so a chain of nodes becomes a chain of LINQ orderings. Append
 * builds its key selector as an expression tree. The second Append overload stores its parameter
 * in Provider.p, and the first overload reuses whatever is there, so both overloads can build
 * selectors over one shared parameter. ToSql writes the same ordering as SQL text, and loadOptions
 * fills _thenBys with the nodes a chain may continue with.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;



using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class ShortMessageRepoBase : IJointSet
    {
        #region ShortMessageRepo
        #region Sorting
        public partial class FromIDSort : SortNode
        {
            /// <summary>
            /// Builds the follow-ups offered after FromID: thirteen other column sorts plus six
            /// reference sorts, 19 nodes before any extra one is added below, with FromID itself
            /// left out of the list. The first constructor argument, which sets IsNullable, is true
            /// for LastModified, the MsgData columns, MsgTitle, GroupID, ReplyToID and ToID, and
            /// false for the rest.
            /// </summary>
            protected override void loadOptions()
            {
                // Loop variable only, shared by both loops below.
                SortNode node;
                var thenBys = new List<SortNode>
                {
			new ShortMessageRepoBase.IDSort(false, false, false, false), 
			new ShortMessageRepoBase.CreatedDateSort(false, false, false, false), 
			new ShortMessageRepoBase.MsgTextSort(false, false, false, false), 
			new ShortMessageRepoBase.LastModifiedSort(true, true, false, false), 
			new ShortMessageRepoBase.MsgDataLastModifiedSort(true, true, false, false), 
			new ShortMessageRepoBase.MsgDataLinkSort(true, false, false, false), 
			new ShortMessageRepoBase.MsgDataMimeSort(true, false, false, false), 
			new ShortMessageRepoBase.MsgTitleSort(true, false, false, false), 
			new ShortMessageRepoBase.ApplicationIDSort(false, false, false, false), 
			new ShortMessageRepoBase.TypeIDSort(false, false, false, false), 
			new ShortMessageRepoBase.GroupIDSort(true, false, false, false), 
			new ShortMessageRepoBase.ReplyToIDSort(true, false, false, false), 
			new ShortMessageRepoBase.ToIDSort(true, false, false, false), 
                };

                // Reference sorts use the three-flag constructor (nullable, wrapped, named), so
                // IsBool is left untouched. Only UpperRef, UserGroupRef and User_ToID pass true
                // for nullable.
                thenBys.AddRange(new SortNode[] 
		{
			new ShortMessageRepoBase.Application_RefSort(false, false, false), 
			new ShortMessageRepoBase.UpperRefSort(true, false, false), 
			new ShortMessageRepoBase.ShortMessageTypeRefSort(false, false, false), 
			new ShortMessageRepoBase.UserGroupRefSort(true, false, false), 
			new ShortMessageRepoBase.User_FromIDSort(false, false, false), 
			new ShortMessageRepoBase.User_ToIDSort(true, false, false), 
		});

                // A node below the top of a chain marks each of its fresh options as non-top as
                // well. It also gains one way back to a plain column sort, taken from the node
                // before it.
                if (!this.IsTopChain)
                {
                    foreach (SortNode item in thenBys) {
                        node = item;
                        node.IsTopChain = false;
                    }
                    // Only the first CurrTableSortBase in the previous node's options is taken,
                    // because the break stops the scan there. Nothing is added when PrevBy is null
                    // or holds none. The node added is the same instance that PrevBy lists, not a
                    // copy. It is added after the marking loop has run, so its IsTopChain is left
                    // as it was. Example: with such a PrevBy the list grows from 19 to 20 entries.
                    if (this.PrevBy != null)
                    {
                        foreach (SortNode item in this.PrevBy.ThenBys)
                        {
                            node = item;
                            if(node is CurrTableSortBase)
                            {
                                thenBys.Add(node);
                                break;
                            }
                        }
                    }
                }

                // _thenBys receives an array copy, so any later change to the local list would not
                // reach it.
                _thenBys = thenBys.ToArray();
            }
        }

        /// <summary>
        /// Orders by the Int32 TypeID property in memory, and by the TypeID column of ShortMessages
        /// in SQL.
        /// </summary>
        public class TypeIDSort : SortNode
        {
            /// <summary>
            /// Used by CreateNode; leaves every flag at whatever the base type starts with.
            /// </summary>
            public TypeIDSort() { }
            /// <summary>
            /// Sets the nullable, null-wrapped and item-named flags; IsBool is only set by the
            /// four-flag form below.
            /// </summary>
            public TypeIDSort(bool nullable, bool wrapped, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsItemNamed = isnamed; }
            public TypeIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsBool = isbool; this.IsItemNamed = isnamed; }
            /// <summary>
            /// Hands back a fresh TypeIDSort with default flags; neither this node's flags nor its
            /// direction carry over.
            /// </summary>
            public override SortNode CreateNode() { return new ShortMessageRepoBase.TypeIDSort(); }
            public override string Name { get { return "TypeID"; } }
            public override string Property { get { return "TypeID"; } }
            /// <summary>
            /// The getter returns null and the setter discards its value, so the chain moves on
            /// through CurrThenBy, not through Next.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Append sets next to this node, so the check reads this node's own CurrThenBy. The
            /// follow-up is applied only when one has been chosen and this step succeeded, and that
            /// node recurses the same way until a node has no CurrThenBy. Example: TypeID followed
            /// by GroupID on an unordered list gives OrderBy(TypeID) and then ThenBy(GroupID).
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append<T>(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            /// <summary>
            /// Passing null for the direction makes the overload below fall back to the node's own
            /// Ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Succeeds unconditionally in the shown code; Suc is set true before any work.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                // An explicit Asc decides only this call; the Ascending property is not changed by
                // it.
                bool asc = Asc.HasValue ? Asc.Value : this.Ascending;
                // Reuses a parameter left in Provider.p, for instance by the second Append
                // overload; otherwise a fresh parameter named d of type T is made.
                var pe = Provider.p ?? System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                // Reads TypeID from Provider.Accessor when one is set, or straight from the
                // element parameter otherwise. The lambda is viewed as a selector returning Int32,
                // so the member found must be an Int32.
                var expr = (System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor == null ? (System.Linq.Expressions.Expression)pe : Provider.Accessor, "TypeID"),
                    new[] { pe }
                    ) as System.Linq.Expressions.Expression<Func<T, System.Int32>>);

                // Only the Enumerable branches use the compiled delegate; the Queryable branches
                // keep the expression tree so the query provider can translate it.
                var expr_c = expr.Compile();

                // Order of the checks matters: an IOrderedQueryable is also an IQueryable, and an
                // IOrderedEnumerable is also an IEnumerable. Already sorted sources get ThenBy so
                // their earlier keys stay primary. Unsorted ones get OrderBy, which makes TypeID
                // the first key.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    // Unsorted query: TypeID becomes its primary key.
                    if (asc)
                        Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    // In-memory sequence that is already sorted: TypeID breaks ties within the
                    // earlier keys.
                    if (asc)
                        Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                    else
                        Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                }
                else
                {
                    // Any other sequence starts a new in-memory ordering with TypeID as its first
                    // key.
                    if (asc)
                        Enum = System.Linq.Enumerable.OrderBy(Enum, expr_c);
                    else
                        Enum = System.Linq.Enumerable.OrderByDescending(Enum, expr_c);
                }
            }

            /// <summary>
            /// Same ordering as the overload above, but the key is read from the member path cac,
            /// under the caller's parameter p, rather than from Provider.Accessor or the element
            /// itself.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : this.Ascending;
                // Leaves p in Provider.p, so a later call to the first overload builds its
                // selector over this same parameter instead of a new one.
                Provider.p = p;
                var expr = (System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(cac, "TypeID"),
                    new[] { p }
                    ) as System.Linq.Expressions.Expression<Func<T, System.Int32>>);

                // As above, the delegate serves only the in-memory branches.
                var expr_c = expr.Compile();

                // Same four-way choice as the first overload: ThenBy keeps any existing order
                // primary, and OrderBy starts a new one.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                    else
                        Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                }
                else
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.OrderBy(Enum, expr_c);
                    else
                        Enum = System.Linq.Enumerable.OrderByDescending(Enum, expr_c);
                }
            }

            /// <summary>
            /// Appends this node's ORDER BY term to sqlexpr.OrderExpr. The direction comes from
            /// Ascending alone, since no Asc override exists on this path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A separator is needed only when an earlier term is already in the builder.
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // With no path appended, the column is qualified by rspecs.mapSchema("dbo") and
                // the ShortMessages table, each name wrapped in rspecs._elq and _erq. Otherwise
                // sqlexpr.CurrentPath supplies the prefix. Example: as the second term with
                // Ascending false, it adds ", ", the qualified quoted TypeID and " DESC".
                if (!sqlexpr.PathAppended)
                {
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessages" + rspecs._erq + "." + rspecs._elq + "TypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
                else
                {
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "TypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
            }
            /// <summary>
            /// Offers the same 19 follow-ups as FromID's list, except that FromID appears and
            /// TypeID is left out.
            /// </summary>
            protected override void loadOptions()
            {
                SortNode node;
                var thenBys = new List<SortNode>
                {
			new ShortMessageRepoBase.IDSort(false, false, false, false), 
			new ShortMessageRepoBase.CreatedDateSort(false, false, false, false), 
			new ShortMessageRepoBase.MsgTextSort(false, false, false, false), 
			new ShortMessageRepoBase.LastModifiedSort(true, true, false, false), 
			new ShortMessageRepoBase.MsgDataLastModifiedSort(true, true, false, false), 
			new ShortMessageRepoBase.MsgDataLinkSort(true, false, false, false), 
			new ShortMessageRepoBase.MsgDataMimeSort(true, false, false, false), 
			new ShortMessageRepoBase.MsgTitleSort(true, false, false, false), 
			new ShortMessageRepoBase.ApplicationIDSort(false, false, false, false), 
			new ShortMessageRepoBase.FromIDSort(false, false, false, false), 
			new ShortMessageRepoBase.GroupIDSort(true, false, false, false), 
			new ShortMessageRepoBase.ReplyToIDSort(true, false, false, false), 
			new ShortMessageRepoBase.ToIDSort(true, false, false, false), 
                };

                thenBys.AddRange(new SortNode[] 
		{
			new ShortMessageRepoBase.Application_RefSort(false, false, false), 
			new ShortMessageRepoBase.UpperRefSort(true, false, false), 
			new ShortMessageRepoBase.ShortMessageTypeRefSort(false, false, false), 
			new ShortMessageRepoBase.UserGroupRefSort(true, false, false), 
			new ShortMessageRepoBase.User_FromIDSort(false, false, false), 
			new ShortMessageRepoBase.User_ToIDSort(true, false, false), 
		});

                // Same non-top handling as in FromID: the options are marked non-top, and at most
                // one CurrTableSortBase is borrowed from PrevBy.
                if (!this.IsTopChain)
                {
                    foreach (SortNode item in thenBys) {
                        node = item;
                        node.IsTopChain = false;
                    }
                    if (this.PrevBy != null)
                    {
                        foreach (SortNode item in this.PrevBy.ThenBys)
                        {
                            node = item;
                            if(node is CurrTableSortBase)
                            {
                                thenBys.Add(node);
                                break;
                            }
                        }
                    }
                }

                _thenBys = thenBys.ToArray();
            }
        }

        /// <summary>
        /// Orders by the String GroupID property. Other nodes' option lists build it with nullable
        /// set true.
        /// </summary>
        public class GroupIDSort : SortNode
        {
            /// <summary>
            /// Used by CreateNode; no flags are set here.
            /// </summary>
            public GroupIDSort() { }
            public GroupIDSort(bool nullable, bool wrapped, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsItemNamed = isnamed; }
            public GroupIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsBool = isbool; this.IsItemNamed = isnamed; }
            /// <summary>
            /// A fresh node with default flags, not a clone of this one.
            /// </summary>
            public override SortNode CreateNode() { return new ShortMessageRepoBase.GroupIDSort(); }
            public override string Name { get { return "GroupID"; } }
            public override string Property { get { return "GroupID"; } }
            /// <summary>
            /// Returns null and ignores assignment; chaining runs through CurrThenBy.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Applies GroupID, then recurses into CurrThenBy when Append succeeded and a follow-up
            /// is set.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append<T>(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // A null direction means the node's Ascending is used.
                Append<T>(ref Enum, null, out next, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                // An explicit Asc wins for this call only.
                bool asc = Asc.HasValue ? Asc.Value : this.Ascending;
                // Shares the parameter in Provider.p when one is present; otherwise a new d
                // parameter is made.
                var pe = Provider.p ?? System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                // String key, so in memory the default string comparer orders values and places
                // nulls first when ascending; on a queryable source the database decides the
                // order.
                var expr = (System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor == null ? (System.Linq.Expressions.Expression)pe : Provider.Accessor, "GroupID"),
                    new[] { pe }
                    ) as System.Linq.Expressions.Expression<Func<T, System.String>>);

                // Used only where Enum is a plain in-memory sequence.
                var expr_c = expr.Compile();

                // Ordered sources take ThenBy and unordered ones OrderBy; the ordered tests must
                // stay ahead of the plain ones.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                    else
                        Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                }
                else
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.OrderBy(Enum, expr_c);
                    else
                        Enum = System.Linq.Enumerable.OrderByDescending(Enum, expr_c);
                }
            }

            /// <summary>
            /// Member-path form: GroupID is read from cac under p, and Provider.Accessor plays no
            /// part.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : this.Ascending;
                // Shared state: this parameter is what the first overload reuses later through
                // Provider.p.
                Provider.p = p;
                var expr = (System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(cac, "GroupID"),
                    new[] { p }
                    ) as System.Linq.Expressions.Expression<Func<T, System.String>>);

                var expr_c = expr.Compile();

                // Same branch selection as the first overload, with the same ordering of checks.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                    else
                        Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                }
                else
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.OrderBy(Enum, expr_c);
                    else
                        Enum = System.Linq.Enumerable.OrderByDescending(Enum, expr_c);
                }
            }

            /// <summary>
            /// Emits GroupID with ASC or DESC from Ascending, separated by a comma when OrderExpr
            /// already has content.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Table-qualified by the mapped schema and ShortMessages unless a join path was
                // appended, in which case CurrentPath prefixes the column.
                if (!sqlexpr.PathAppended)
                {
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessages" + rspecs._erq + "." + rspecs._elq + "GroupID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
                else
                {
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "GroupID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
            }
            /// <summary>
            /// Follow-ups after GroupID: the thirteen other column sorts, with FromID and TypeID
            /// present and GroupID left out, plus the same six reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                SortNode node;
                var thenBys = new List<SortNode>
                {
			new ShortMessageRepoBase.IDSort(false, false, false, false), 
			new ShortMessageRepoBase.CreatedDateSort(false, false, false, false), 
			new ShortMessageRepoBase.MsgTextSort(false, false, false, false), 
			new ShortMessageRepoBase.LastModifiedSort(true, true, false, false), 
			new ShortMessageRepoBase.MsgDataLastModifiedSort(true, true, false, false), 
			new ShortMessageRepoBase.MsgDataLinkSort(true, false, false, false), 
			new ShortMessageRepoBase.MsgDataMimeSort(true, false, false, false), 
			new ShortMessageRepoBase.MsgTitleSort(true, false, false, false), 
			new ShortMessageRepoBase.ApplicationIDSort(false, false, false, false), 
			new ShortMessageRepoBase.FromIDSort(false, false, false, false), 
			new ShortMessageRepoBase.TypeIDSort(false, false, false, false), 
			new ShortMessageRepoBase.ReplyToIDSort(true, false, false, false), 
			new ShortMessageRepoBase.ToIDSort(true, false, false, false), 
                };

                thenBys.AddRange(new SortNode[] 
		{
			new ShortMessageRepoBase.Application_RefSort(false, false, false), 
			new ShortMessageRepoBase.UpperRefSort(true, false, false), 
			new ShortMessageRepoBase.ShortMessageTypeRefSort(false, false, false), 
			new ShortMessageRepoBase.UserGroupRefSort(true, false, false), 
			new ShortMessageRepoBase.User_FromIDSort(false, false, false), 
			new ShortMessageRepoBase.User_ToIDSort(true, false, false), 
		});

                // Non-top nodes pass that status to their options and borrow the first
                // CurrTableSortBase, if any, from PrevBy's options.
                if (!this.IsTopChain)
                {
                    foreach (SortNode item in thenBys) {
                        node = item;
                        node.IsTopChain = false;
                    }
                    if (this.PrevBy != null)
                    {
                        foreach (SortNode item in this.PrevBy.ThenBys)
                        {
                            node = item;
                            if(node is CurrTableSortBase)
                            {
                                thenBys.Add(node);
                                break;
                            }
                        }
                    }
                }

                // Fixes the option set in _thenBys.
                _thenBys = thenBys.ToArray();
            }
        }

        public partial class ReplyToIDSort : SortNode
        {
            /// <summary>
            /// Built by CreateNode; flags keep their base values.
            /// </summary>
            public ReplyToIDSort() { }
            /// <summary>
            /// The nullable argument is true wherever other nodes' lists create ReplyToIDSort.
            /// </summary>
            public ReplyToIDSort(bool nullable, bool wrapped, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsItemNamed = isnamed; }
            public ReplyToIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsBool = isbool; this.IsItemNamed = isnamed; }
            /// <summary>
            /// Direction and flags are not copied into the new node.
            /// </summary>
            public override SortNode CreateNode() { return new ShortMessageRepoBase.ReplyToIDSort(); }
            public override string Name { get { return "ReplyToID"; } }
            public override string Property { get { return "ReplyToID"; } }
            /// <summary>
            /// Null on read, no effect on write; follow-ups come from CurrThenBy.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Adds the ReplyToID ordering, then continues into CurrThenBy only after success.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append<T>(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // Null Asc means Ascending applies.
                Append<T>(ref Enum, null, out next, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                // A per-call direction override; Ascending is left unchanged.
                bool asc = Asc.HasValue ? Asc.Value : this.Ascending;
                // Reuses the parameter set by a prior member-path Append if present, otherwise
                // makes a fresh d.
                var pe = Provider.p ?? System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                // String-typed key read from Provider.Accessor or the element. Null ReplyToID
                // values sort first ascending in memory under the default string comparer.
                var expr = (System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor == null ? (System.Linq.Expressions.Expression)pe : Provider.Accessor, "ReplyToID"),
                    new[] { pe }
                    ) as System.Linq.Expressions.Expression<Func<T, System.String>>);

                var expr_c = expr.Compile();

                // Keeps any existing order primary by using ThenBy; otherwise OrderBy starts the
                // ordering.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                    else
                        Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                }
                else
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.OrderBy(Enum, expr_c);
                    else
                        Enum = System.Linq.Enumerable.OrderByDescending(Enum, expr_c);
                }
            }

            /// <summary>
            /// Reads ReplyToID through the member path cac instead of the element.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : this.Ascending;
                // Later first-overload calls will build on this parameter via Provider.p.
                Provider.p = p;
                var expr = (System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(cac, "ReplyToID"),
                    new[] { p }
                    ) as System.Linq.Expressions.Expression<Func<T, System.String>>);

                var expr_c = expr.Compile();

                // Identical four-way choice between Queryable and Enumerable, ordered and
                // unordered.
                if (Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.ThenBy(Enum as System.Linq.IOrderedQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.ThenByDescending(Enum as System.Linq.IOrderedQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IQueryable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Queryable.OrderBy(Enum as System.Linq.IQueryable<T>, expr);
                    else
                        Enum = System.Linq.Queryable.OrderByDescending(Enum as System.Linq.IQueryable<T>, expr);
                }
                else if (Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.ThenBy(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                    else
                        Enum = System.Linq.Enumerable.ThenByDescending(Enum as System.Linq.IOrderedEnumerable<T>, expr_c);
                }
                else
                {
                    if (asc)
                        Enum = System.Linq.Enumerable.OrderBy(Enum, expr_c);
                    else
                        Enum = System.Linq.Enumerable.OrderByDescending(Enum, expr_c);
                }
            }

            /// <summary>
            /// Adds ReplyToID with the node's Ascending direction to the ORDER BY text.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Qualifies with the mapped schema and the ShortMessages table, or with
                // CurrentPath once a path has been appended.
                if (!sqlexpr.PathAppended)
                {
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessages" + rspecs._erq + "." + rspecs._elq + "ReplyToID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
                else
                {
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ReplyToID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
            }
        }
        #endregion
        #endregion
    }
}
