/*
 * Defines sort nodes for short message columns that order a sequence and write a SQL ORDER BY
 * fragment. MsgTitleSort, ApplicationIDSort and FromIDSort each key on one member named after
 * their column. Each node builds its key selector as an expression tree, so an IQueryable source
 * gets the expression and an in-memory sequence gets a compiled delegate. UpdateQuery applies one
 * node and then walks to its CurrThenBy, so a chain of nodes gives a multi-key order. The shared
 * Provider.p parameter and Provider.Accessor let nodes in one chain read the same lambda
 * parameter. loadOptions lists which nodes may follow a given node as secondary keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlTypes;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class ShortMessageRepoBase : IJointSet
    {
		public partial class MsgDataMimeSort : SortNode
		{
			/// <summary>
			/// Builds the nodes that may follow a MIME sort as its then-by key: every other column
			/// sort of the message table, then the reference sorts, with this column itself left
			/// out.
			/// </summary>
			protected override void loadOptions()
			{
				// The boolean arguments go straight into IsNullable, IsNullWrapped, IsBool and
				// IsItemNamed, in that order, so each candidate keeps its own flag set.
				var _thenBys = new List<SortNode>(new SortNode[]
					{
						new ShortMessageRepoBase.IDSort(false,false,false,false),
						new ShortMessageRepoBase.CreatedDateSort(false,false,false,false),
						new ShortMessageRepoBase.MsgTextSort(false,false,false,false),
						new ShortMessageRepoBase.LastModifiedSort(true,true,false,false),
						new ShortMessageRepoBase.MsgDataLastModifiedSort(true,true,false,false),
						new ShortMessageRepoBase.MsgDataLinkSort(true,false,false,false),
						new ShortMessageRepoBase.MsgTitleSort(true,false,false,false),
						new ShortMessageRepoBase.ApplicationIDSort(false,false,false,false),
						new ShortMessageRepoBase.FromIDSort(false,false,false,false),
						new ShortMessageRepoBase.TypeIDSort(false,false,false,false),
						new ShortMessageRepoBase.GroupIDSort(true,false,false,false),
						new ShortMessageRepoBase.ReplyToIDSort(true,false,false,false),
						new ShortMessageRepoBase.ToIDSort(true,false,false,false)
					});
				// The reference sorts use the three-argument constructors, so IsBool stays at its
				// default for them.
				_thenBys.AddRange(new SortNode[]
					{
						new ShortMessageRepoBase.Application_RefSort(false,false,false),
						new ShortMessageRepoBase.UpperRefSort(true,false,false),
						new ShortMessageRepoBase.ShortMessageTypeRefSort(false,false,false),
						new ShortMessageRepoBase.UserGroupRefSort(true,false,false),
						new ShortMessageRepoBase.User_FromIDSort(false,false,false),
						new ShortMessageRepoBase.User_ToIDSort(true,false,false)
					});
				// A node below the head of a chain passes that status on, so every candidate is
				// marked as not top chain before it can be picked.
				if (!IsTopChain)
				{
					SortNode _Node;
					foreach (var sn in _thenBys)
					{
						_Node = (SortNode)sn;
						_Node.IsTopChain = false;
					}
					// Below the top of a chain, the first CurrTableSortBase found among the
					// previous node's then-bys is reused as a further option. The break stops
					// after one match, so at most one such node is added.
					if (PrevBy != null)
						foreach (SortNode sn in PrevBy.ThenBys)
						{
							_Node = (SortNode)sn;
							if (_Node is CurrTableSortBase)
							{
								_thenBys.Add(_Node);
								break;
							}
						}
				}
				// The list is frozen into the _thenBys array that the base class reads. Nothing
				// added to the local list after this point would show up.
				this._thenBys = _thenBys.ToArray();
			}
		}
        /// <summary>
        /// Sorts short messages by MsgTitle. It is a leaf key: it has no Next node and takes part
        /// in a chain only through CurrThenBy.
        /// </summary>
        public class MsgTitleSort : SortNode
        {
            /// <summary>
            /// The parameterless constructor leaves every flag at its default. The other two copy
            /// their arguments into the flag properties, and only the four-argument form sets
            /// IsBool.
            /// </summary>
            public MsgTitleSort() { }
            public MsgTitleSort(bool nullable, bool wrapped, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
            public MsgTitleSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
            /// <summary>
            /// Returns a fresh node built with the parameterless constructor, so flags set on this
            /// instance are not copied to it.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new ShortMessageRepoBase.MsgTitleSort();
            }
            /// <summary>
            /// Name and Property both return the column name. The Append methods build their key
            /// from the literal string, not from Property.
            /// </summary>
            public override string Name
            {
                get { return "MsgTitle"; }
            }

            public override string Property
            {
                get { return "MsgTitle"; }
            }
            /// <summary>
            /// Always reads as null, and any value assigned to it is dropped.
            /// </summary>
            public override SortNode Next
            {
                get
                {
                    return null;
                }
                set
                {
                }
            }

            /// <summary>
            /// Appends this node's key, then hands the sequence to CurrThenBy only while Suc is
            /// true. Each later node recurses the same way, so a chain like MsgTitle then
            /// ApplicationID becomes OrderBy(MsgTitle).ThenBy(ApplicationID).
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode _Next;
                Append(ref Enum, out _Next, out Suc);
                // _Next is this node, so the test is on this node's own CurrThenBy. A null
                // CurrThenBy ends the chain.
                if ((_Next.CurrThenBy != null) && (Suc)) _Next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            /// <summary>
            /// Passes a null direction, which makes the full overload fall back to the Ascending
            /// property.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Suc is set to true on every path, so a failure shows up as an exception rather than
            /// as a false result.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                // An explicit Asc wins over the node's Ascending. For example, Asc = false on an
                // ascending node sorts descending.
                bool _RetAsc = (Asc.HasValue) ? Asc.Value : Ascending;

                Expression<Func<T, string>> _ke;
                // Reusing Provider.p keeps every lambda in a chain on one parameter object. If
                // none is stored yet, a new parameter named d is made, and it is not saved back to
                // Provider.
                ParameterExpression _p = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
            
				// With an Accessor, the member is read from that expression rather than straight
				// from the parameter, while the lambda still takes _p. The `as` cast needs a
				// string-typed member: otherwise _ke is null and Compile throws.
				Func<T, string> _Key =
                (((Provider.Accessor == null) ?
                _ke = Expression.Lambda(
                        Expression.PropertyOrField(_p, "MsgTitle")
                        , _p
                ) as Expression<Func<T, string>>
                : 
                    _ke = Expression.Lambda(
                       Expression.PropertyOrField(Provider.Accessor, "MsgTitle")
                       , _p
                    ) as Expression<Func<T, string>>
                )
                .Compile());
				// IOrderedQueryable is tested before IQueryable because an ordered queryable is
				// also a plain one. The Then forms keep the earlier keys, while OrderBy starts a
				// fresh ordering. The queryable branches pass the expression, so the provider can
				// translate it.
				if (Enum is IOrderedQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IOrderedQueryable<T>).ThenBy(_ke));
                    else Enum = ((Enum as IOrderedQueryable<T>).ThenByDescending(_ke));
				else if (Enum is IQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IQueryable<T>).OrderBy(_ke));
                    else Enum = ((Enum as IQueryable<T>).OrderByDescending(_ke));
				else if (Enum is IOrderedEnumerable<T>) 
					if (_RetAsc) Enum = ((Enum as IOrderedEnumerable<T>).ThenBy(_Key));
                    else Enum = ((Enum as IOrderedEnumerable<T>).ThenByDescending(_Key));
				else 
					if (_RetAsc) Enum = (Enum.OrderBy(_Key));
                    else Enum = (Enum.OrderByDescending(_Key));
            }
            /// <summary>
            /// Overload used when the caller supplies the parameter and the member-access
            /// expression cac. The key becomes cac.MsgTitle as a lambda over p.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool _RetAsc = (Asc.HasValue) ? Asc.Value : Ascending;
                // Stores p on the shared Provider, so later nodes that call the other overload
                // build their lambdas on this same parameter.
                Provider.p = p;
                // As above, the `as` cast gives null unless cac.MsgTitle is a string.
                var _ke = 
				(Expression.Lambda(
                            Expression.PropertyOrField(cac, "MsgTitle")
                            , new ParameterExpression[] { p }
                ) as Expression<Func<T, string>>);
                // The compiled delegate is used only by the in-memory branches, and the queryable
                // branches keep the tree.
                var _Key = _ke.Compile();
				// Same four-way dispatch as the other overload, tested in the same order.
				// Queryables are also enumerables, so they must be matched before the enumerable
				// branches.
				if (Enum is IOrderedQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IOrderedQueryable<T>).ThenBy(_ke));
                    else Enum = ((Enum as IOrderedQueryable<T>).ThenByDescending(_ke));
				else if (Enum is IQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IQueryable<T>).OrderBy(_ke));
                    else Enum = ((Enum as IQueryable<T>).OrderByDescending(_ke));
				else if (Enum is IOrderedEnumerable<T>) 
					if (_RetAsc) Enum = ((Enum as IOrderedEnumerable<T>).ThenBy(_Key));
                    else Enum = ((Enum as IOrderedEnumerable<T>).ThenByDescending(_Key));
				else 
					if (_RetAsc) Enum = (Enum.OrderBy(_Key));
                    else Enum = (Enum.OrderByDescending(_Key));
            }

            /// <summary>
            /// Appends one ORDER BY term for this column to sqlexpr.OrderExpr. The direction comes
            /// from Ascending alone, with no per-call override.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A comma goes in only when earlier terms exist, so the first term has no leading
                // separator.
                string _cm = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
                // Without an appended path, the column is qualified by the mapped dbo schema and
                // the quoted ShortMessages table. Otherwise CurrentPath is the prefix. For
                // example, with bracket quotes, CurrentPath "t1." and a descending node after an
                // existing term, this adds ", t1.[MsgTitle] DESC".
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(_cm + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessages" + rspecs._erq + "." +
                        rspecs._elq + "MsgTitle" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(_cm + sqlexpr.CurrentPath + rspecs._elq + "MsgTitle" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Same option building as for the MIME sort, but this list leaves MsgTitle out and
            /// includes MsgDataMime in its place.
            /// </summary>
            protected override void loadOptions()
            {
                var _thenBys = new List<SortNode>(new SortNode[]
					{
						new ShortMessageRepoBase.IDSort(false,false,false,false),
						new ShortMessageRepoBase.CreatedDateSort(false,false,false,false),
						new ShortMessageRepoBase.MsgTextSort(false,false,false,false),
						new ShortMessageRepoBase.LastModifiedSort(true,true,false,false),
						new ShortMessageRepoBase.MsgDataLastModifiedSort(true,true,false,false),
						new ShortMessageRepoBase.MsgDataLinkSort(true,false,false,false),
						new ShortMessageRepoBase.MsgDataMimeSort(true,false,false,false),
						new ShortMessageRepoBase.ApplicationIDSort(false,false,false,false),
						new ShortMessageRepoBase.FromIDSort(false,false,false,false),
						new ShortMessageRepoBase.TypeIDSort(false,false,false,false),
						new ShortMessageRepoBase.GroupIDSort(true,false,false,false),
						new ShortMessageRepoBase.ReplyToIDSort(true,false,false,false),
						new ShortMessageRepoBase.ToIDSort(true,false,false,false)
					});
				_thenBys.AddRange(new SortNode[]
					{
						new ShortMessageRepoBase.Application_RefSort(false,false,false),
						new ShortMessageRepoBase.UpperRefSort(true,false,false),
						new ShortMessageRepoBase.ShortMessageTypeRefSort(false,false,false),
						new ShortMessageRepoBase.UserGroupRefSort(true,false,false),
						new ShortMessageRepoBase.User_FromIDSort(false,false,false),
						new ShortMessageRepoBase.User_ToIDSort(true,false,false)
					});
				// Marks the candidates as not top chain and pulls in at most one CurrTableSortBase
				// from PrevBy, as described for the MIME sort.
				if (!IsTopChain)
				{
					SortNode _Node;
					foreach (var sn in _thenBys)
					{
						_Node = (SortNode)sn;
						_Node.IsTopChain = false;
					}
					if (PrevBy != null)
						foreach (SortNode sn in PrevBy.ThenBys)
						{
							_Node = (SortNode)sn;
							if (_Node is CurrTableSortBase)
							{
								_thenBys.Add(_Node);
								break;
							}
						}
				}
				// The array is rebuilt on each call, so the candidate node objects are not shared
				// between calls.
				this._thenBys = _thenBys.ToArray();
            }
        }
        /// <summary>
        /// Sorts short messages by ApplicationID, with the same chaining, expression and SQL rules
        /// as MsgTitleSort.
        /// </summary>
        public class ApplicationIDSort : SortNode
        {
            public ApplicationIDSort() { }
            public ApplicationIDSort(bool nullable, bool wrapped, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
            public ApplicationIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
            public override SortNode CreateNode()
            {
                return new ShortMessageRepoBase.ApplicationIDSort();
            }
            public override string Name
            {
                get { return "ApplicationID"; }
            }

            public override string Property
            {
                get { return "ApplicationID"; }
            }
            public override SortNode Next
            {
                get
                {
                    return null;
                }
                set
                {
                }
            }

            /// <summary>
            /// Applies ApplicationID, then continues down CurrThenBy while Suc stays true.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode _Next;
                Append(ref Enum, out _Next, out Suc);
                if ((_Next.CurrThenBy != null) && (Suc)) _Next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// The key is typed as string, so the `as` cast succeeds only if ApplicationID is a
            /// string member on T or on the Accessor's type.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool _RetAsc = (Asc.HasValue) ? Asc.Value : Ascending;

                Expression<Func<T, string>> _ke;
                // Shares Provider.p with the other nodes when it is set, so a mixed chain builds
                // every lambda on one parameter.
                ParameterExpression _p = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
            
				Func<T, string> _Key =
                (((Provider.Accessor == null) ?
                _ke = Expression.Lambda(
                        Expression.PropertyOrField(_p, "ApplicationID")
                        , _p
                ) as Expression<Func<T, string>>
                : 
                    _ke = Expression.Lambda(
                       Expression.PropertyOrField(Provider.Accessor, "ApplicationID")
                       , _p
                    ) as Expression<Func<T, string>>
                )
                .Compile());
				if (Enum is IOrderedQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IOrderedQueryable<T>).ThenBy(_ke));
                    else Enum = ((Enum as IOrderedQueryable<T>).ThenByDescending(_ke));
				else if (Enum is IQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IQueryable<T>).OrderBy(_ke));
                    else Enum = ((Enum as IQueryable<T>).OrderByDescending(_ke));
				else if (Enum is IOrderedEnumerable<T>) 
					if (_RetAsc) Enum = ((Enum as IOrderedEnumerable<T>).ThenBy(_Key));
                    else Enum = ((Enum as IOrderedEnumerable<T>).ThenByDescending(_Key));
				else 
					if (_RetAsc) Enum = (Enum.OrderBy(_Key));
                    else Enum = (Enum.OrderByDescending(_Key));
            }
            /// <summary>
            /// Records p on Provider before building cac.ApplicationID, so later nodes pick up the
            /// same parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool _RetAsc = (Asc.HasValue) ? Asc.Value : Ascending;
                // This write changes shared state that Append calls on other nodes in the chain
                // read afterwards.
                Provider.p = p;
                var _ke = 
				(Expression.Lambda(
                            Expression.PropertyOrField(cac, "ApplicationID")
                            , new ParameterExpression[] { p }
                ) as Expression<Func<T, string>>);
                var _Key = _ke.Compile();
				if (Enum is IOrderedQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IOrderedQueryable<T>).ThenBy(_ke));
                    else Enum = ((Enum as IOrderedQueryable<T>).ThenByDescending(_ke));
				else if (Enum is IQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IQueryable<T>).OrderBy(_ke));
                    else Enum = ((Enum as IQueryable<T>).OrderByDescending(_ke));
				else if (Enum is IOrderedEnumerable<T>) 
					if (_RetAsc) Enum = ((Enum as IOrderedEnumerable<T>).ThenBy(_Key));
                    else Enum = ((Enum as IOrderedEnumerable<T>).ThenByDescending(_Key));
				else 
					if (_RetAsc) Enum = (Enum.OrderBy(_Key));
                    else Enum = (Enum.OrderByDescending(_Key));
            }

            /// <summary>
            /// Writes "ApplicationID" with ASC or DESC, after a comma if OrderExpr already has
            /// text, and qualifies it by table or by CurrentPath.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string _cm = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(_cm + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessages" + rspecs._erq + "." +
                        rspecs._elq + "ApplicationID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(_cm + sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Candidate then-by nodes: every message column except ApplicationID, followed by the
            /// six reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                // MsgDataMime and MsgTitle both appear here with the nullable flag set, as they do
                // in each other's lists.
                var _thenBys = new List<SortNode>(new SortNode[]
					{
						new ShortMessageRepoBase.IDSort(false,false,false,false),
						new ShortMessageRepoBase.CreatedDateSort(false,false,false,false),
						new ShortMessageRepoBase.MsgTextSort(false,false,false,false),
						new ShortMessageRepoBase.LastModifiedSort(true,true,false,false),
						new ShortMessageRepoBase.MsgDataLastModifiedSort(true,true,false,false),
						new ShortMessageRepoBase.MsgDataLinkSort(true,false,false,false),
						new ShortMessageRepoBase.MsgDataMimeSort(true,false,false,false),
						new ShortMessageRepoBase.MsgTitleSort(true,false,false,false),
						new ShortMessageRepoBase.FromIDSort(false,false,false,false),
						new ShortMessageRepoBase.TypeIDSort(false,false,false,false),
						new ShortMessageRepoBase.GroupIDSort(true,false,false,false),
						new ShortMessageRepoBase.ReplyToIDSort(true,false,false,false),
						new ShortMessageRepoBase.ToIDSort(true,false,false,false)
					});
				_thenBys.AddRange(new SortNode[]
					{
						new ShortMessageRepoBase.Application_RefSort(false,false,false),
						new ShortMessageRepoBase.UpperRefSort(true,false,false),
						new ShortMessageRepoBase.ShortMessageTypeRefSort(false,false,false),
						new ShortMessageRepoBase.UserGroupRefSort(true,false,false),
						new ShortMessageRepoBase.User_FromIDSort(false,false,false),
						new ShortMessageRepoBase.User_ToIDSort(true,false,false)
					});
				if (!IsTopChain)
				{
					SortNode _Node;
					foreach (var sn in _thenBys)
					{
						_Node = (SortNode)sn;
						_Node.IsTopChain = false;
					}
					if (PrevBy != null)
						foreach (SortNode sn in PrevBy.ThenBys)
						{
							_Node = (SortNode)sn;
							if (_Node is CurrTableSortBase)
							{
								_thenBys.Add(_Node);
								break;
							}
						}
				}
				this._thenBys = _thenBys.ToArray();
            }
        }
		public partial class FromIDSort : SortNode
        {
            /// <summary>
            /// Flag constructors as in the other sorts, where only the four-argument form sets
            /// IsBool.
            /// </summary>
            public FromIDSort() { }
            public FromIDSort(bool nullable, bool wrapped, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
            public FromIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
            /// <summary>
            /// Returns a default-flag FromIDSort without copying this instance's flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new ShortMessageRepoBase.FromIDSort();
            }
            public override string Name
            {
                get { return "FromID"; }
            }

            public override string Property
            {
                get { return "FromID"; }
            }
            /// <summary>
            /// Reads as null and ignores any value set, so links run only through CurrThenBy.
            /// </summary>
            public override SortNode Next
            {
                get
                {
                    return null;
                }
                set
                {
                }
            }

            /// <summary>
            /// Orders by FromID, then hands the result to CurrThenBy when one exists and Suc is
            /// true.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode _Next;
                Append(ref Enum, out _Next, out Suc);
                if ((_Next.CurrThenBy != null) && (Suc)) _Next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Direction is Asc when given, else Ascending. The key has to be a string member named
            /// FromID.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool _RetAsc = (Asc.HasValue) ? Asc.Value : Ascending;

                Expression<Func<T, string>> _ke;
                // Falls back to a local parameter named d when no shared parameter has been stored
                // yet.
                ParameterExpression _p = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
            
				Func<T, string> _Key =
                (((Provider.Accessor == null) ?
                _ke = Expression.Lambda(
                        Expression.PropertyOrField(_p, "FromID")
                        , _p
                ) as Expression<Func<T, string>>
                : 
                    _ke = Expression.Lambda(
                       Expression.PropertyOrField(Provider.Accessor, "FromID")
                       , _p
                    ) as Expression<Func<T, string>>
                )
                .Compile());
				// Ordered sources get ThenBy, which keeps earlier keys. Unordered sources get
				// OrderBy, which replaces any order they already had.
				if (Enum is IOrderedQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IOrderedQueryable<T>).ThenBy(_ke));
                    else Enum = ((Enum as IOrderedQueryable<T>).ThenByDescending(_ke));
				else if (Enum is IQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IQueryable<T>).OrderBy(_ke));
                    else Enum = ((Enum as IQueryable<T>).OrderByDescending(_ke));
				else if (Enum is IOrderedEnumerable<T>) 
					if (_RetAsc) Enum = ((Enum as IOrderedEnumerable<T>).ThenBy(_Key));
                    else Enum = ((Enum as IOrderedEnumerable<T>).ThenByDescending(_Key));
				else 
					if (_RetAsc) Enum = (Enum.OrderBy(_Key));
                    else Enum = (Enum.OrderByDescending(_Key));
            }
            /// <summary>
            /// Stores p on Provider and keys on cac.FromID, using both the expression and its
            /// compiled form.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool _RetAsc = (Asc.HasValue) ? Asc.Value : Ascending;
                Provider.p = p;
                var _ke = 
				(Expression.Lambda(
                            Expression.PropertyOrField(cac, "FromID")
                            , new ParameterExpression[] { p }
                ) as Expression<Func<T, string>>);
                var _Key = _ke.Compile();
				if (Enum is IOrderedQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IOrderedQueryable<T>).ThenBy(_ke));
                    else Enum = ((Enum as IOrderedQueryable<T>).ThenByDescending(_ke));
				else if (Enum is IQueryable<T>)
					if (_RetAsc) Enum = ((Enum as IQueryable<T>).OrderBy(_ke));
                    else Enum = ((Enum as IQueryable<T>).OrderByDescending(_ke));
				else if (Enum is IOrderedEnumerable<T>) 
					if (_RetAsc) Enum = ((Enum as IOrderedEnumerable<T>).ThenBy(_Key));
                    else Enum = ((Enum as IOrderedEnumerable<T>).ThenByDescending(_Key));
				else 
					if (_RetAsc) Enum = (Enum.OrderBy(_Key));
                    else Enum = (Enum.OrderByDescending(_Key));
            }

            /// <summary>
            /// Emits the FromID ORDER BY term from the node's Ascending flag.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // An empty OrderExpr means this is the first term, so no comma is written.
                string _cm = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(_cm + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessages" + rspecs._erq + "." +
                        rspecs._elq + "FromID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(_cm + sqlexpr.CurrentPath + rspecs._elq + "FromID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
            }
        }
    }
}
