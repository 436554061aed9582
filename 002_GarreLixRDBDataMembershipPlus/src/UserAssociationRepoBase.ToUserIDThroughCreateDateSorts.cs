using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Data;
using System.Data.Linq.SqlClient;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserAssociationRepoBase : IJointSet
    {

        #region Sorts

        #region FromUserIDSort

        public partial class FromUserIDSort : SortNode
        {
            /// <summary>
            /// Builds the options that may follow this sort as secondary orderings. These are every
            /// other scalar field of the association, then the sorts over related entities.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> newlst;
                SortNode stemp;
                // The key and date columns are built with nullable and wrapped false. The count,
                // last-date and vote columns are built with both true, so the two groups are
                // handled differently by the base class.
                newlst = new List<SortNode>(new SortNode[]{
		new ToUserIDSort(false,false,false,false),
		new TypeIDSort(false,false,false,false),
		new CreateDateSort(false,false,false,false),
		new AssocCountSort(true,true,false,false),
		new InteractCountSort(true,true,false,false),
		new LastAssocSort(true,true,false,false),
		new LastInteractSort(true,true,false,false),
		new VotesSort(true,true,false,false)
		});
                // newt is the same list object as newlst. AddRange therefore extends newlst
                // itself, and the loop below also covers the related-entity sorts.
                List<SortNode> newt = newlst;
                newt.AddRange(new SortNode[]
		{
		new UserAssociationTypeRefSort(false,false,false),
		new User_FromUserIDSort(false,false,false),
		new User_ToUserIDSort(false,false,false)
		});

                // Options of a node that is not at the top of a chain are themselves marked as not
                // top chain. Their own option lists then follow this same branch when loaded.
                if (!IsTopChain)
                {
                    foreach (SortNode item in newlst)
                    {
                        stemp = item;
                        stemp.IsTopChain = false;
                    }
                    // The previous node's options are searched, and only the first one that is a
                    // CurrTableSortBase is carried over, at the end of the list. Any further
                    // matches are ignored because of the break.
                    if (PrevBy != null)
                    {
                        foreach (SortNode item in PrevBy.ThenBys)
                        {
                            stemp = item;
                            if (stemp is CurrTableSortBase)
                            {
                                newlst.Add(stemp);
                                break;
                            }
                        }
                    }
                }
                // The options are copied into an array, so later changes to the list do not reach
                // _thenBys.
                _thenBys = newlst.ToArray();
            }
        }
        #endregion

        #region ToUserIDSort

        ///<summary>
        /// The sort class for property <see cref="GarreLix.RDB.Data.MembershipPlus.Entities.UserAssociation.ToUserID"/>
        ///</summary>
        public class ToUserIDSort : SortNode
        {
            ///<summary>
            /// Initializes a new instance of the <see cref="ToUserIDSort"/> class to use with LINQ to Entities
            ///</summary>
            public ToUserIDSort()
            {
            }

            ///<summary>
            /// Initializes a new instance of the <see cref="ToUserIDSort"/> class, and indicates if it is nullable or wrapped.
            ///</summary>
            ///<param name="nullable">Indicates if the query is a nullable version</param>
            ///<param name="wrapped">Indicates if the query is wrapped</param>
            ///<param name="isnamed">Indicates if the query is named</param>
            public ToUserIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                // IsBool is not set by this constructor and keeps whatever the base class gives
                // it.
                IsNullable = nullable;
                IsNullWrapped = wrapped;

                IsItemNamed = isnamed;
            }

            ///<summary>
            /// Initializes a new instance of the <see cref="ToUserIDSort"/> class, and indicates if it is nullable or wrapped.
            ///</summary>
            ///<param name="nullable">Indicates if the query is a nullable version</param>
            ///<param name="wrapped">Indicates if the query is wrapped</param>
            ///<param name="isbool">Indicates if the query is a boolean</param>
            ///<param name="isnamed">Indicates if the query is named</param>
            public ToUserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                // All four flags are stored as given. The loadOptions lists use this overload with
                // isbool and isnamed false.
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            ///<summary>
            /// Creates a node instance of the <see cref="ToUserIDSort"/>
            ///</summary>
            ///<returns>The new node</returns>
            public override SortNode CreateNode()
            {
                // The new node is made with the parameterless constructor, so none of the flags
                // set by the other constructors are carried over.
                return new ToUserIDSort();
            }
            ///<summary>
            ///Gets the name of the type selector for this sort, which is 'ToUserID'
            ///</summary>
            public override string Name { get { return "ToUserID"; } }

            ///<summary>
            ///Gets the property name of the type selector for this sort, which is 'ToUserID'.
            ///</summary>
            public override string Property { get { return "ToUserID"; } }

            ///<summary>
            /// Gets and Sets a node targeted after this one. (always null for this instance; only used for named entities.)
            ///</summary>
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            ///  A public method used to sort this node, and automatically call the next one in the chain
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                // This applies this node's ordering first and then recurses into the chosen
                // follow-up node, so the primary key is always applied before the secondary ones.
                // Recursion stops when there is no CurrThenBy or when a step reports failure.
                SortNode next; this.Append(ref Enum, out next, out Suc);
                // The condition is true only when a follow-up node exists and this step succeeded.
                if (!(next.CurrThenBy == null || !Suc))
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // A null order means the node's own Ascending property decides the direction.
                Append(ref Enum, null, out next, out Suc);
            }

            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="Asc">Sort order</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                // Suc is always true here. next is this node, so UpdateQuery continues from this
                // node's CurrThenBy.
                Suc = true;
                next = this;
                // An explicit Asc argument overrides this node's own Ascending setting. A null
                // argument, as passed by the two-argument Append, falls back to Ascending.
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                Expression<Func<T, string>> sel;
                // The parameter already stored on Provider is reused so this lambda shares the
                // parameter with expressions built by other nodes of the same chain. A new
                // parameter named "d" is made only when none is stored.
                ParameterExpression par = (par = Provider.p) == null ? Expression.Parameter(typeof(T), "d") : par;
                // When Provider.Accessor is set, the property is read from that expression rather
                // than directly from the element. This lets the sort reach ToUserID through a path
                // from the element.
                if (Provider.Accessor == null)
                    sel = Expression.Lambda(Expression.PropertyOrField(par, "ToUserID"), new[]{ par }) as Expression<Func<T, string>>;
                else
                    sel = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ToUserID"), new[] { par }) as Expression<Func<T, string>>;
                // The delegate is compiled on every call, even when only the expression is used by
                // the queryable branches.
                Func<T, string> compiled = sel.Compile();
                // IOrderedQueryable must be tested before IQueryable because every ordered
                // queryable is also an IQueryable. Testing IQueryable first would call OrderBy and
                // discard the ordering applied by earlier nodes instead of extending it with
                // ThenBy.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // This is checked before the final branch because an IOrderedEnumerable is
                    // also a plain IEnumerable. ThenBy keeps the earlier keys as primary, so two
                    // rows with equal earlier keys are then ordered by ToUserID.
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiled);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    // Unordered in-memory sequences start a new ordering. This node's key becomes
                    // the primary key for any nodes appended after it.
                    if (asc)
                        Enum = Enum.OrderBy(compiled);
                    else
                        Enum = Enum.OrderByDescending(compiled);
                }
            }
            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="p">The supplied ParameterExpression</param>
            ///<param name="cac">The supplied collection accessor expression</param>
            ///<param name="Asc">Sort order</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                // This overload stores the supplied parameter on Provider, and the stored value
                // remains for later calls. A later two-argument Append on a node sharing this
                // Provider will build its lambda over this parameter.
                Provider.p = p;
                // The property is read from cac, and the lambda's parameter is p. cac must
                // therefore be built from p, or the lambda refers to a parameter it does not
                // declare. The as cast gives null unless ToUserID is a string there.
                Expression<Func<T, string>> sel = Expression.Lambda(Expression.PropertyOrField(cac, "ToUserID"), new[]{ p }) as Expression<Func<T, string>>;
                Func<T, string> compiled = sel.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiled);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(compiled);
                    else
                        Enum = Enum.OrderByDescending(compiled);
                }
            }

            ///<summary>
            /// This method adds text to the supplied SqlQueryExpr object
            ///</summary>
            ///<param name="cntx">The call context</param>
            ///<param name="rspecs">The repository's specifications</param>
            ///<param name="sqlexpr">The SqlQueryExpr instance holding the sql expression data.</param>
            ///<param name="joins">Holds references to the joins needed</param>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A separator is added only when earlier nodes already wrote order text. For
                // example, "A ASC" followed by this node becomes "A ASC, <column> DESC" when
                // Ascending is false.
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Without an appended path, the column is qualified by the mapped schema and the
                // UserAssociations table, each name wrapped in the repository's quote characters.
                // With a path, the current path prefix is used instead of schema and table.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssociations" + rspecs._erq
                    + "." + rspecs._elq + "ToUserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ToUserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Same as the option list of FromUserIDSort, with FromUserIDSort taking this sort's
            /// place. A sort never lists itself as an option.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> newlst;
                SortNode stemp;
                newlst = new List<SortNode>(new SortNode[]{
		new FromUserIDSort(false,false,false,false),
		new TypeIDSort(false,false,false,false),
		new CreateDateSort(false,false,false,false),
		new AssocCountSort(true,true,false,false),
		new InteractCountSort(true,true,false,false),
		new LastAssocSort(true,true,false,false),
		new LastInteractSort(true,true,false,false),
		new VotesSort(true,true,false,false)
		});
                // This aliases newlst, so the related-entity sorts are appended to the same list.
                List<SortNode> newt = newlst;
                newt.AddRange(new SortNode[]
		{
		new UserAssociationTypeRefSort(false,false,false),
		new User_FromUserIDSort(false,false,false),
		new User_ToUserIDSort(false,false,false)
		});

                if (!IsTopChain)
                {
                    foreach (SortNode item in newlst)
                    {
                        stemp = item;
                        stemp.IsTopChain = false;
                    }
                    // Only the first CurrTableSortBase among the previous node's options is
                    // appended.
                    if (PrevBy != null)
                    {
                        foreach (SortNode item in PrevBy.ThenBys)
                        {
                            stemp = item;
                            if (stemp is CurrTableSortBase)
                            {
                                newlst.Add(stemp);
                                break;
                            }
                        }
                    }
                }
                // This is the snapshot the node exposes as its follow-up options.
                _thenBys = newlst.ToArray();
            }
        }
        #endregion

        #region TypeIDSort

        ///<summary>
        /// The sort class for property <see cref="GarreLix.RDB.Data.MembershipPlus.Entities.UserAssociation.TypeID"/>
        ///</summary>
        public class TypeIDSort : SortNode
        {
            ///<summary>
            /// Initializes a new instance of the <see cref="TypeIDSort"/> class to use with LINQ to Entities
            ///</summary>
            public TypeIDSort()
            {
            }

            ///<summary>
            /// Initializes a new instance of the <see cref="TypeIDSort"/> class, and indicates if it is nullable or wrapped.
            ///</summary>
            ///<param name="nullable">Indicates if the query is a nullable version</param>
            ///<param name="wrapped">Indicates if the query is wrapped</param>
            ///<param name="isnamed">Indicates if the query is named</param>
            public TypeIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;

                IsItemNamed = isnamed;
            }

            ///<summary>
            /// Initializes a new instance of the <see cref="TypeIDSort"/> class, and indicates if it is nullable or wrapped.
            ///</summary>
            ///<param name="nullable">Indicates if the query is a nullable version</param>
            ///<param name="wrapped">Indicates if the query is wrapped</param>
            ///<param name="isbool">Indicates if the query is a boolean</param>
            ///<param name="isnamed">Indicates if the query is named</param>
            public TypeIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            ///<summary>
            /// Creates a node instance of the <see cref="TypeIDSort"/>
            ///</summary>
            ///<returns>The new node</returns>
            public override SortNode CreateNode()
            {
                return new TypeIDSort();
            }
            ///<summary>
            ///Gets the name of the type selector for this sort, which is 'TypeID'
            ///</summary>
            public override string Name { get { return "TypeID"; } }

            ///<summary>
            ///Gets the property name of the type selector for this sort, which is 'TypeID'.
            ///</summary>
            public override string Property { get { return "TypeID"; } }

            ///<summary>
            /// Gets and Sets a node targeted after this one. (always null for this instance; only used for named entities.)
            ///</summary>
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            ///  A public method used to sort this node, and automatically call the next one in the chain
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next; this.Append(ref Enum, out next, out Suc);
                if (!(next.CurrThenBy == null || !Suc))
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="Asc">Sort order</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                // Suc is always true, and next is this node.
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                Expression<Func<T, int>> sel;
                // This reuses Provider's stored parameter so this lambda matches the other nodes'
                // expressions.
                ParameterExpression par = (par = Provider.p) == null ? Expression.Parameter(typeof(T), "d") : par;
                if (Provider.Accessor == null)
                    sel = Expression.Lambda(Expression.PropertyOrField(par, "TypeID"), new[]{ par }) as Expression<Func<T, int>>;
                else
                    sel = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "TypeID"), new[] { par }) as Expression<Func<T, int>>;
                Func<T, int> compiled = sel.Compile();
                // The ordered queryable is checked before the plain one so that earlier orderings
                // are extended rather than replaced.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiled);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(compiled);
                    else
                        Enum = Enum.OrderByDescending(compiled);
                }
            }
            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="p">The supplied ParameterExpression</param>
            ///<param name="cac">The supplied collection accessor expression</param>
            ///<param name="Asc">Sort order</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                // This stores p on Provider, and it stays there for later two-argument Append
                // calls.
                Provider.p = p;
                // cac must be built from p, and TypeID must be an int at that point.
                Expression<Func<T, int>> sel = Expression.Lambda(Expression.PropertyOrField(cac, "TypeID"), new[]{ p }) as Expression<Func<T, int>>;
                Func<T, int> compiled = sel.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiled);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(compiled);
                    else
                        Enum = Enum.OrderByDescending(compiled);
                }
            }

            ///<summary>
            /// This method adds text to the supplied SqlQueryExpr object
            ///</summary>
            ///<param name="cntx">The call context</param>
            ///<param name="rspecs">The repository's specifications</param>
            ///<param name="sqlexpr">The SqlQueryExpr instance holding the sql expression data.</param>
            ///<param name="joins">Holds references to the joins needed</param>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssociations" + rspecs._erq
                    + "." + rspecs._elq + "TypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "TypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// These are the options after TypeID: the other scalar fields and then the
            /// related-entity sorts, never this sort itself.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> newlst;
                SortNode stemp;
                newlst = new List<SortNode>(new SortNode[]{
		new FromUserIDSort(false,false,false,false),
		new ToUserIDSort(false,false,false,false),
		new CreateDateSort(false,false,false,false),
		new AssocCountSort(true,true,false,false),
		new InteractCountSort(true,true,false,false),
		new LastAssocSort(true,true,false,false),
		new LastInteractSort(true,true,false,false),
		new VotesSort(true,true,false,false)
		});
                List<SortNode> newt = newlst;
                newt.AddRange(new SortNode[]
		{
		new UserAssociationTypeRefSort(false,false,false),
		new User_FromUserIDSort(false,false,false),
		new User_ToUserIDSort(false,false,false)
		});

                if (!IsTopChain)
                {
                    foreach (SortNode item in newlst)
                    {
                        stemp = item;
                        stemp.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (SortNode item in PrevBy.ThenBys)
                        {
                            stemp = item;
                            if (stemp is CurrTableSortBase)
                            {
                                // Only the first CurrTableSortBase of the previous node is carried
                                // over.
                                newlst.Add(stemp);
                                break;
                            }
                        }
                    }
                }
                _thenBys = newlst.ToArray();
            }
        }
        #endregion

        #region CreateDateSort

        ///<summary>
        /// The sort class for property <see cref="GarreLix.RDB.Data.MembershipPlus.Entities.UserAssociation.CreateDate"/>
        ///</summary>
        public class CreateDateSort : SortNode
        {
            ///<summary>
            /// Initializes a new instance of the <see cref="CreateDateSort"/> class to use with LINQ to Entities
            ///</summary>
            public CreateDateSort()
            {
            }

            ///<summary>
            /// Initializes a new instance of the <see cref="CreateDateSort"/> class, and indicates if it is nullable or wrapped.
            ///</summary>
            ///<param name="nullable">Indicates if the query is a nullable version</param>
            ///<param name="wrapped">Indicates if the query is wrapped</param>
            ///<param name="isnamed">Indicates if the query is named</param>
            public CreateDateSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;

                IsItemNamed = isnamed;
            }

            ///<summary>
            /// Initializes a new instance of the <see cref="CreateDateSort"/> class, and indicates if it is nullable or wrapped.
            ///</summary>
            ///<param name="nullable">Indicates if the query is a nullable version</param>
            ///<param name="wrapped">Indicates if the query is wrapped</param>
            ///<param name="isbool">Indicates if the query is a boolean</param>
            ///<param name="isnamed">Indicates if the query is named</param>
            public CreateDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            ///<summary>
            /// Creates a node instance of the <see cref="CreateDateSort"/>
            ///</summary>
            ///<returns>The new node</returns>
            public override SortNode CreateNode()
            {
                return new CreateDateSort();
            }
            ///<summary>
            ///Gets the name of the type selector for this sort, which is 'CreateDate'
            ///</summary>
            public override string Name { get { return "CreateDate"; } }

            ///<summary>
            ///Gets the property name of the type selector for this sort, which is 'CreateDate'.
            ///</summary>
            public override string Property { get { return "CreateDate"; } }

            ///<summary>
            /// Gets and Sets a node targeted after this one. (always null for this instance; only used for named entities.)
            ///</summary>
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            ///  A public method used to sort this node, and automatically call the next one in the chain
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next; this.Append(ref Enum, out next, out Suc);
                if (!(next.CurrThenBy == null || !Suc))
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="Asc">Sort order</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                // Suc is always true, and next is this node.
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                Expression<Func<T, System.DateTime>> sel;
                ParameterExpression par = (par = Provider.p) == null ? Expression.Parameter(typeof(T), "d") : par;
                if (Provider.Accessor == null)
                    sel = Expression.Lambda(Expression.PropertyOrField(par, "CreateDate"), new[]{ par }) as Expression<Func<T, System.DateTime>>;
                else
                    sel = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "CreateDate"), new[] { par }) as Expression<Func<T, System.DateTime>>;
                Func<T, System.DateTime> compiled = sel.Compile();
                // Ordered sources get ThenBy so that earlier keys stay primary. Unordered sources
                // get OrderBy and start a new ordering.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiled);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(compiled);
                    else
                        Enum = Enum.OrderByDescending(compiled);
                }
            }
            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="p">The supplied ParameterExpression</param>
            ///<param name="cac">The supplied collection accessor expression</param>
            ///<param name="Asc">Sort order</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                // This stores p on Provider, and it persists for later calls that share this
                // Provider.
                Provider.p = p;
                // The selector type is System.DateTime, so the property reached through cac must
                // have that exact type.
                Expression<Func<T, System.DateTime>> sel = Expression.Lambda(Expression.PropertyOrField(cac, "CreateDate"), new[]{ p }) as Expression<Func<T, System.DateTime>>;
                Func<T, System.DateTime> compiled = sel.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(sel);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sel);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(sel);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(sel);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiled);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiled);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(compiled);
                    else
                        Enum = Enum.OrderByDescending(compiled);
                }
            }

            ///<summary>
            /// This method adds text to the supplied SqlQueryExpr object
            ///</summary>
            ///<param name="cntx">The call context</param>
            ///<param name="rspecs">The repository's specifications</param>
            ///<param name="sqlexpr">The SqlQueryExpr instance holding the sql expression data.</param>
            ///<param name="joins">Holds references to the joins needed</param>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // The comma is written only after existing order text. Direction comes from
                // Ascending only.
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssociations" + rspecs._erq
                    + "." + rspecs._elq + "CreateDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "CreateDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// These are the options after CreateDate: the keys, the nullable-wrapped counts, dates
            /// and votes, and then the related-entity sorts.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> newlst;
                SortNode stemp;
                newlst = new List<SortNode>(new SortNode[]{
		new FromUserIDSort(false,false,false,false),
		new ToUserIDSort(false,false,false,false),
		new TypeIDSort(false,false,false,false),
		new AssocCountSort(true,true,false,false),
		new InteractCountSort(true,true,false,false),
		new LastAssocSort(true,true,false,false),
		new LastInteractSort(true,true,false,false),
		new VotesSort(true,true,false,false)
		});
                List<SortNode> newt = newlst;
                newt.AddRange(new SortNode[]
		{
		new UserAssociationTypeRefSort(false,false,false),
		new User_FromUserIDSort(false,false,false),
		new User_ToUserIDSort(false,false,false)
		});

                if (!IsTopChain)
                {
                    foreach (SortNode item in newlst)
                    {
                        stemp = item;
                        stemp.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (SortNode item in PrevBy.ThenBys)
                        {
                            stemp = item;
                            if (stemp is CurrTableSortBase)
                            {
                                // Only the first CurrTableSortBase of the previous node is
                                // appended.
                                newlst.Add(stemp);
                                break;
                            }
                        }
                    }
                }
                _thenBys = newlst.ToArray();
            }
        }
        #endregion

        #region AssocCountSort

        ///<summary>
        /// The sort class for property <see cref="GarreLix.RDB.Data.MembershipPlus.Entities.UserAssociation.AssocCount"/>
        ///</summary>
        public partial class AssocCountSort : SortNode
        {
            ///<summary>
            /// Initializes a new instance of the <see cref="AssocCountSort"/> class to use with LINQ to Entities
            ///</summary>
            public AssocCountSort()
            {
            }

            ///<summary>
            /// Initializes a new instance of the <see cref="AssocCountSort"/> class, and indicates if it is nullable or wrapped.
            ///</summary>
            ///<param name="nullable">Indicates if the query is a nullable version</param>
            ///<param name="wrapped">Indicates if the query is wrapped</param>
            ///<param name="isnamed">Indicates if the query is named</param>
            public AssocCountSort(bool nullable, bool wrapped, bool isnamed)
            {
                // IsBool keeps the base class default with this constructor.
                IsNullable = nullable;
                IsNullWrapped = wrapped;

                IsItemNamed = isnamed;
            }

            ///<summary>
            /// Initializes a new instance of the <see cref="AssocCountSort"/> class, and indicates if it is nullable or wrapped.
            ///</summary>
            ///<param name="nullable">Indicates if the query is a nullable version</param>
            ///<param name="wrapped">Indicates if the query is wrapped</param>
            ///<param name="isbool">Indicates if the query is a boolean</param>
            ///<param name="isnamed">Indicates if the query is named</param>
            public AssocCountSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            ///<summary>
            /// Creates a node instance of the <see cref="AssocCountSort"/>
            ///</summary>
            ///<returns>The new node</returns>
            public override SortNode CreateNode()
            {
                // The new node is built with the parameterless constructor, so the flags of this
                // instance are not copied.
                return new AssocCountSort();
            }
            ///<summary>
            ///Gets the name of the type selector for this sort, which is 'AssocCount'
            ///</summary>
            public override string Name { get { return "AssocCount"; } }

            ///<summary>
            ///Gets the property name of the type selector for this sort, which is 'AssocCount'.
            ///</summary>
            public override string Property { get { return "AssocCount"; } }

            ///<summary>
            /// Gets and Sets a node targeted after this one. (always null for this instance; only used for named entities.)
            ///</summary>
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            ///  A public method used to sort this node, and automatically call the next one in the chain
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                // This node is applied first. The chain then continues through CurrTableSortBase
                // only while every step succeeds.
                SortNode next; this.Append(ref Enum, out next, out Suc);
                if (!(next.CurrThenBy == null || !Suc))
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            ///<summary>
            /// A public method used to sort this node and automatically update the IEnumerable object with the sort.
            ///</summary>
            ///<param name="Enum">An instance of IEnumerable as input and output of the sort.</param>
            ///<param name="next">Holds the next node in the chain of ThenBys</param>
            ///<param name="Suc">Indicates whether the sort was successful or not.</param>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // A null order falls back to this node's Ascending property.
                Append(ref Enum, null, out next, out Suc);
            }
        }
        #endregion


        #endregion

    }
}
#pragma warning restore 1591
