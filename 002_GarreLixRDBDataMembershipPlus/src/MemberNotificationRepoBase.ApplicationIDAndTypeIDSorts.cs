/*
 * Sort nodes for MemberNotifications columns, each of which either orders an in-memory or
 * queryable sequence or appends a column to a SQL ORDER BY clause. The Append overloads build a
 * property-access lambda, either on the element itself or on the expression held in
 * Provider.Accessor. They compile it and pick ThenBy or OrderBy, in ascending or descending form,
 * depending on whether the sequence is already ordered and whether it is queryable. ToSql writes a
 * schema- and table-qualified column, or one qualified by sqlexpr.CurrentPath, separated by a
 * comma once the clause already holds text. loadOptions fills _thenBys with the sorts that may
 * follow this node, and UpdateQuery applies a node and then walks on through CurrThenBy while Suc
 * stays true.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Caching;
 
namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class MemberNotificationRepoBase
    {
        public partial class ProcessedDateSort : SortNode
        {
            #region Executions
            /// <summary>
            /// Orders Enum in place by ProcessedDate. A non-null Asc overrides the node's own
            /// Ascending flag. For example, Asc null with Ascending false gives OrderByDescending,
            /// or ThenByDescending if Enum is already ordered.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                // Nothing here can fail, so Suc is always true, and next is this node so that
                // callers read next.CurrThenBy to continue the chain.
                Suc = true;
                next = this;
                bool pAsc = Asc.HasValue ? Asc.Value : Ascending;
                // Reusing Provider.p matters when Provider.Accessor was built on that parameter. A
                // lambda whose body refers to a parameter it does not declare fails when compiled.
                ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                // With an Accessor, ProcessedDate is read from the object that expression yields
                // rather than from the element. The cast succeeds only if the member's type is
                // exactly DateTime?.
                Expression<Func<T, DateTime?>> exp = (Expression<Func<T, DateTime?>>)(Provider.Accessor != null ? Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ProcessedDate"), p) : Expression.Lambda(Expression.PropertyOrField(p, "ProcessedDate"), p));

                // The compiled delegate serves only the LINQ to Objects branches. Queryable
                // branches get the expression tree so that their provider can translate it.
                Func<T, DateTime?> comp = exp.Compile();

                // IOrderedQueryable is tested before IQueryable, and IOrderedEnumerable before the
                // plain case. This way an existing ordering gains this column as a secondary key
                // instead of being replaced by a fresh OrderBy.
                if (Enum is IOrderedQueryable<T>)
                    Enum = pAsc ? ((IOrderedQueryable<T>)Enum).ThenBy(exp) : ((IOrderedQueryable<T>)Enum).ThenByDescending(exp);
                else if (Enum is IQueryable<T>)
                    Enum = pAsc ? ((IQueryable<T>)Enum).OrderBy(exp) : ((IQueryable<T>)Enum).OrderByDescending(exp);
                else if (Enum is IOrderedEnumerable<T>)
                    Enum = pAsc ? ((IOrderedEnumerable<T>)Enum).ThenBy(comp) : ((IOrderedEnumerable<T>)Enum).ThenByDescending(comp);
                else Enum = pAsc ? Enum.OrderBy(comp) : Enum.OrderByDescending(comp);
            }
            /// <summary>
            /// The caller supplies both the lambda parameter p and the expression cac that reaches
            /// the object holding ProcessedDate. As a side effect, p is stored in Provider.p.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool pAsc = Asc.HasValue ? Asc.Value : Ascending;

                // The assignment inside the call leaves Provider.p set. Later calls of the other
                // Append overload on this provider then reuse p rather than creating a new
                // parameter.
                Expression<Func<T, DateTime?>> pexp = (Expression<Func<T, DateTime?>>)Expression.Lambda(Expression.PropertyOrField(cac, "ProcessedDate"), Provider.p = p);

                Func<T, DateTime?> comp = pexp.Compile();

                if (Enum is IOrderedQueryable<T>)
                    Enum = pAsc ? ((IOrderedQueryable<T>)Enum).ThenBy(pexp) : ((IOrderedQueryable<T>)Enum).ThenByDescending(pexp);
                else if (Enum is IQueryable<T>)
                    Enum = pAsc ? ((IQueryable<T>)Enum).OrderBy(pexp) : ((IQueryable<T>)Enum).OrderByDescending(pexp);
                else if (Enum is IOrderedEnumerable<T>)
                    Enum = pAsc ? ((IOrderedEnumerable<T>)Enum).ThenBy(comp) : ((IOrderedEnumerable<T>)Enum).ThenByDescending(comp);
                else Enum = pAsc ? Enum.OrderBy(comp) : Enum.OrderByDescending(comp);
            }
            /// <summary>
            /// Uses only Ascending, never an Asc override. With an empty OrderExpr and PathAppended
            /// false, it appends the mapped dbo schema, MemberNotifications and ProcessedDate, each
            /// name wrapped in _elq/_erq, then " ASC" or " DESC", with no leading comma.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string pref = sqlexpr.OrderExpr.Length > 0 ? ", " : String.Empty;
                // When PathAppended is set, the column is qualified by sqlexpr.CurrentPath instead
                // of by schema and table name.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(pref + rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotifications" + rspecs._erq + "." + rspecs._elq + "ProcessedDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(pref + sqlexpr.CurrentPath + rspecs._elq + "ProcessedDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            #endregion
            #region Bindings
            /// <summary>
            /// Builds the candidate follow-up sorts for this node, leaving out its own column. That
            /// gives 11 column sorts plus 3 reference sorts, 14 entries before the non-top-chain
            /// step.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> nextItems = new List<SortNode>
                {
                    new MemberNotificationRepoBase.IDSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.CreatedDateSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.PriorityLevelSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.TitleSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.ReadOnceSort(true, true, true, false)
                    ,new MemberNotificationRepoBase.ReadCountSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.BoockmarkedSort(true, true, true, false)
                    ,new MemberNotificationRepoBase.ProcessedSort(true, true, true, false)
                    ,new MemberNotificationRepoBase.ApplicationIDSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.TypeIDSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.UserIDSort(false, false, false, false)
                };
                // The reference sorts use the three-flag constructor form, so IsBool stays at its
                // default.
                nextItems.AddRange(new SortNode[]
                {
                    new MemberNotificationRepoBase.Application_RefSort(false, false, false)
                    ,new MemberNotificationRepoBase.MemberNotificationTypeRefSort(false, false, false)
                    ,new MemberNotificationRepoBase.UserRefSort(false, false, false)
                });

                // Below the top of a chain, every candidate is flagged as not top. The first
                // CurrTableSortBase found in the previous node's ThenBys is also added; the break
                // stops after one, so the list grows from 14 to 15 at most.
                if (!IsTopChain)
                {
                    foreach (SortNode itm in nextItems)
                    {
                        itm.IsTopChain = false;
                    }

                    if (PrevBy != null)
                        foreach (SortNode prvitm in PrevBy.ThenBys)
                            if (prvitm is CurrTableSortBase)
                            {
                                nextItems.Add(prvitm);
                                break;
                            }
                }
                // The array is a snapshot, so later changes to nextItems would not reach _thenBys.
                _thenBys = nextItems.ToArray();
            }
            #endregion
        }
        /// <summary>
        /// Sort node for the string column ApplicationID of MemberNotifications.
        /// </summary>
        public class ApplicationIDSort : SortNode
        {
            /// <summary>
            /// Leaves every flag at its default; CreateNode uses this form.
            /// </summary>
            public ApplicationIDSort() { }
            /// <summary>
            /// The three-flag form never sets IsBool.
            /// </summary>
            public ApplicationIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            /// <summary>
            /// Flags, in order: nullable, null-wrapped, boolean and named.
            /// </summary>
            public ApplicationIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }
            #region Logic fields,properties
            /// <summary>
            /// Returns a new node with default flags, not a copy of this one's settings.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new ApplicationIDSort();
            }
            public override string Name { get { return "ApplicationID"; } }
            public override string Property { get { return "ApplicationID"; } }
            /// <summary>
            /// This node never has a fixed successor: the getter always returns null and
            /// assignments are discarded. Chaining goes through CurrThenBy instead.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            #endregion
            #region Executions
            /// <summary>
            /// Applies this node, then recurses into CurrThenBy. For example, ApplicationID
            /// followed by TypeID yields OrderBy(ApplicationID).ThenBy(TypeID) on a queryable.
            /// Recursion stops at the first node with no CurrThenBy, or when Suc comes back false.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append<T>(ref Enum, out next, out Suc);

                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            /// <summary>
            /// Passes a null Asc, so the node's own Ascending flag decides the direction.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Same flow as the other nodes, with a string key. In the LINQ to Objects branches,
            /// ordering uses the default string comparer, while a queryable leaves the comparison
            /// to its provider.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool pAsc = Asc.HasValue ? Asc.Value : Ascending;
                ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                // The cast requires the resolved member to be typed string. Other types throw
                // InvalidCastException here.
                Expression<Func<T, string>> exp = (Expression<Func<T, string>>)(Provider.Accessor != null ? Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ApplicationID"), p) : Expression.Lambda(Expression.PropertyOrField(p, "ApplicationID"), p));

                Func<T, string> comp = exp.Compile();

                if (Enum is IOrderedQueryable<T>)
                    Enum = pAsc ? ((IOrderedQueryable<T>)Enum).ThenBy(exp) : ((IOrderedQueryable<T>)Enum).ThenByDescending(exp);
                else if (Enum is IQueryable<T>)
                    Enum = pAsc ? ((IQueryable<T>)Enum).OrderBy(exp) : ((IQueryable<T>)Enum).OrderByDescending(exp);
                else if (Enum is IOrderedEnumerable<T>)
                    Enum = pAsc ? ((IOrderedEnumerable<T>)Enum).ThenBy(comp) : ((IOrderedEnumerable<T>)Enum).ThenByDescending(comp);
                else Enum = pAsc ? Enum.OrderBy(comp) : Enum.OrderByDescending(comp);
            }
            /// <summary>
            /// Publishes p to Provider.p while building the lambda over cac, so later
            /// parameterless-accessor calls on the same provider stay bound to p.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool pAsc = Asc.HasValue ? Asc.Value : Ascending;

                Expression<Func<T, string>> pexp = (Expression<Func<T, string>>)Expression.Lambda(Expression.PropertyOrField(cac, "ApplicationID"), Provider.p = p);

                Func<T, string> comp = pexp.Compile();

                if (Enum is IOrderedQueryable<T>)
                    Enum = pAsc ? ((IOrderedQueryable<T>)Enum).ThenBy(pexp) : ((IOrderedQueryable<T>)Enum).ThenByDescending(pexp);
                else if (Enum is IQueryable<T>)
                    Enum = pAsc ? ((IQueryable<T>)Enum).OrderBy(pexp) : ((IQueryable<T>)Enum).OrderByDescending(pexp);
                else if (Enum is IOrderedEnumerable<T>)
                    Enum = pAsc ? ((IOrderedEnumerable<T>)Enum).ThenBy(comp) : ((IOrderedEnumerable<T>)Enum).ThenByDescending(comp);
                else Enum = pAsc ? Enum.OrderBy(comp) : Enum.OrderByDescending(comp);
            }
            /// <summary>
            /// The direction comes from Ascending alone. A leading ", " is added only when
            /// OrderExpr already holds text; for example, a second sort yields ", &lt;qualified
            /// ApplicationID&gt; ASC".
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string pref = sqlexpr.OrderExpr.Length > 0 ? ", " : String.Empty;
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(pref + rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotifications" + rspecs._erq + "." + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(pref + sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            #endregion
            #region Bindings
            /// <summary>
            /// Same candidates as the other nodes minus ApplicationIDSort. ProcessedDateSort is
            /// created nullable and null-wrapped but not boolean, unlike the three flag-style
            /// columns.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> nextItems = new List<SortNode>
                {
                    new MemberNotificationRepoBase.IDSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.CreatedDateSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.PriorityLevelSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.TitleSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.ReadOnceSort(true, true, true, false)
                    ,new MemberNotificationRepoBase.ReadCountSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.BoockmarkedSort(true, true, true, false)
                    ,new MemberNotificationRepoBase.ProcessedSort(true, true, true, false)
                    ,new MemberNotificationRepoBase.ProcessedDateSort(true, true, false, false)
                    ,new MemberNotificationRepoBase.TypeIDSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.UserIDSort(false, false, false, false)
                };
                nextItems.AddRange(new SortNode[]
                {
                    new MemberNotificationRepoBase.Application_RefSort(false, false, false)
                    ,new MemberNotificationRepoBase.MemberNotificationTypeRefSort(false, false, false)
                    ,new MemberNotificationRepoBase.UserRefSort(false, false, false)
                });

                // Same rule as in the other nodes: candidates are flagged as not top, and at most
                // one CurrTableSortBase from PrevBy.ThenBys is added.
                if (!IsTopChain)
                {
                    foreach (SortNode itm in nextItems)
                    {
                        itm.IsTopChain = false;
                    }

                    if (PrevBy != null)
                        foreach (SortNode prvitm in PrevBy.ThenBys)
                            if (prvitm is CurrTableSortBase)
                            {
                                nextItems.Add(prvitm);
                                break;
                            }
                }
                _thenBys = nextItems.ToArray();
            }
            #endregion
        }
        /// <summary>
        /// Sort node for the integer column TypeID of MemberNotifications.
        /// </summary>
        public class TypeIDSort : SortNode
        {
            public TypeIDSort() { }
            /// <summary>
            /// IsBool keeps its default with this constructor.
            /// </summary>
            public TypeIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public TypeIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }
            #region Logic fields,properties
            /// <summary>
            /// Fresh node with default flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new TypeIDSort();
            }
            public override string Name { get { return "TypeID"; } }
            public override string Property { get { return "TypeID"; } }
            /// <summary>
            /// The getter always returns null and the setter ignores its value.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            #endregion
            #region Executions
            /// <summary>
            /// Applies TypeID, then continues through CurrThenBy only while Suc is true.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append<T>(ref Enum, out next, out Suc);

                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            /// <summary>
            /// A null Asc means the node's Ascending flag picks the direction.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Reuses Provider.p when present so an Accessor built on it stays bound, then orders
            /// by TypeID.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool pAsc = Asc.HasValue ? Asc.Value : Ascending;
                ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                // The key type is int, so the cast fails if the resolved member is a nullable int
                // or any other type.
                Expression<Func<T, int>> exp = (Expression<Func<T, int>>)(Provider.Accessor != null ? Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "TypeID"), p) : Expression.Lambda(Expression.PropertyOrField(p, "TypeID"), p));

                Func<T, int> comp = exp.Compile();

                if (Enum is IOrderedQueryable<T>)
                    Enum = pAsc ? ((IOrderedQueryable<T>)Enum).ThenBy(exp) : ((IOrderedQueryable<T>)Enum).ThenByDescending(exp);
                else if (Enum is IQueryable<T>)
                    Enum = pAsc ? ((IQueryable<T>)Enum).OrderBy(exp) : ((IQueryable<T>)Enum).OrderByDescending(exp);
                else if (Enum is IOrderedEnumerable<T>)
                    Enum = pAsc ? ((IOrderedEnumerable<T>)Enum).ThenBy(comp) : ((IOrderedEnumerable<T>)Enum).ThenByDescending(comp);
                else Enum = pAsc ? Enum.OrderBy(comp) : Enum.OrderByDescending(comp);
            }
            /// <summary>
            /// Stores p in Provider.p as a side effect, then orders by TypeID read through cac.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool pAsc = Asc.HasValue ? Asc.Value : Ascending;

                Expression<Func<T, int>> pexp = (Expression<Func<T, int>>)Expression.Lambda(Expression.PropertyOrField(cac, "TypeID"), Provider.p = p);

                Func<T, int> comp = pexp.Compile();

                if (Enum is IOrderedQueryable<T>)
                    Enum = pAsc ? ((IOrderedQueryable<T>)Enum).ThenBy(pexp) : ((IOrderedQueryable<T>)Enum).ThenByDescending(pexp);
                else if (Enum is IQueryable<T>)
                    Enum = pAsc ? ((IQueryable<T>)Enum).OrderBy(pexp) : ((IQueryable<T>)Enum).OrderByDescending(pexp);
                else if (Enum is IOrderedEnumerable<T>)
                    Enum = pAsc ? ((IOrderedEnumerable<T>)Enum).ThenBy(comp) : ((IOrderedEnumerable<T>)Enum).ThenByDescending(comp);
                else Enum = pAsc ? Enum.OrderBy(comp) : Enum.OrderByDescending(comp);
            }
            /// <summary>
            /// Ignores any Asc override. If PathAppended is false, the column is qualified by the
            /// mapped dbo schema and the MemberNotifications table.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string pref = sqlexpr.OrderExpr.Length > 0 ? ", " : String.Empty;
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(pref + rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotifications" + rspecs._erq + "." + rspecs._elq + "TypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(pref + sqlexpr.CurrentPath + rspecs._elq + "TypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            #endregion
            #region Bindings
            /// <summary>
            /// Lists the follow-up sorts other than TypeIDSort, then the three reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> nextItems = new List<SortNode>
                {
                    new MemberNotificationRepoBase.IDSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.CreatedDateSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.PriorityLevelSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.TitleSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.ReadOnceSort(true, true, true, false)
                    ,new MemberNotificationRepoBase.ReadCountSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.BoockmarkedSort(true, true, true, false)
                    ,new MemberNotificationRepoBase.ProcessedSort(true, true, true, false)
                    ,new MemberNotificationRepoBase.ProcessedDateSort(true, true, false, false)
                    ,new MemberNotificationRepoBase.ApplicationIDSort(false, false, false, false)
                    ,new MemberNotificationRepoBase.UserIDSort(false, false, false, false)
                };
                nextItems.AddRange(new SortNode[]
                {
                    new MemberNotificationRepoBase.Application_RefSort(false, false, false)
                    ,new MemberNotificationRepoBase.MemberNotificationTypeRefSort(false, false, false)
                    ,new MemberNotificationRepoBase.UserRefSort(false, false, false)
                });

                // Only nodes below the chain top adjust their candidates and take one
                // current-table sort from the previous node.
                if (!IsTopChain)
                {
                    foreach (SortNode itm in nextItems)
                    {
                        itm.IsTopChain = false;
                    }

                    if (PrevBy != null)
                        foreach (SortNode prvitm in PrevBy.ThenBys)
                            if (prvitm is CurrTableSortBase)
                            {
                                nextItems.Add(prvitm);
                                break;
                            }
                }
                // Fixes the candidate array for this node.
                _thenBys = nextItems.ToArray();
            }
            #endregion
        }
        public partial class UserIDSort : SortNode
        {
            /// <summary>
            /// Default flags; CreateNode uses this form.
            /// </summary>
            public UserIDSort() { }
            /// <summary>
            /// The three-flag form leaves IsBool unset.
            /// </summary>
            public UserIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            /// <summary>
            /// Flags, in order: nullable, null-wrapped, boolean and named.
            /// </summary>
            public UserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }
            #region Logic fields,properties
            /// <summary>
            /// Returns a new UserIDSort carrying none of this node's flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new UserIDSort();
            }
            public override string Name { get { return "UserID"; } }
            public override string Property { get { return "UserID"; } }
            /// <summary>
            /// The getter always returns null and writes are discarded.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            #endregion
            #region Executions
            /// <summary>
            /// Applies this node through the parameterless Append, then recurses into CurrThenBy
            /// while Suc is true.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append<T>(ref Enum, out next, out Suc);

                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            /// <summary>
            /// Calls the overload that takes an Asc argument, passing null, so Ascending decides
            /// the direction.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            #endregion
        }
    }
}; // namespace
