/*
 * Orders query results by four UserAppMembers columns (AcceptChatInvitation, AcceptLanguages,
 * IconLastModified, IconMime), either in a LINQ sequence or in SQL ORDER BY text. Append builds a
 * key-selector lambda over the element type. It then adds a first or a secondary ordering,
 * depending on whether the sequence is already ordered and whether it is queryable or in memory.
 * The Append overload that takes a parameter expression stores it in Provider.p, and the other
 * overload reuses that parameter when it is set. ToSql writes the same column into the SQL text,
 * and loadOptions fills _thenBys with the nodes that may follow this one in a chain.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserAppMemberRepoBase : IJointSet
	{
		public partial class AcceptChatInvitationSort : SortNode
		{
			/// <summary>
			/// Orders by the AcceptChatInvitation member read from cac, using p as the lambda
			/// parameter, so cac must be built on p. Storing p in Provider.p lets later Append
			/// calls that read Provider.p build their lambdas on this same parameter.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				// An explicit Asc wins, and null falls back to the node's Ascending setting; for
				// example, Asc = false with Ascending = true sorts descending.
				var a = Asc.HasValue ? Asc.Value : this.Ascending;
				Provider.p = p;
				// The as-cast gives a lambda only when the member is typed exactly bool?; for any
				// other type it gives null, and the Compile call below then throws.
				var l1 = Expression.Lambda(Expression.PropertyOrField(cac, "AcceptChatInvitation"), p) as Expression<Func<T, bool?>>;
				// The compiled delegate serves the in-memory branches, while the queryable
				// branches take the expression tree so the query provider can translate it.
				var f = l1.Compile();
				// Tested before IQueryable because every IOrderedQueryable is also an IQueryable;
				// with the tests reversed, an ordered query would get OrderBy and lose its earlier
				// keys.
				if (Enum is IOrderedQueryable<T>)
				{
					if (a) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l1);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l1);
				}
				else if (Enum is IQueryable<T>)
				{
					// An unordered query starts a new ordering, so this column becomes the primary
					// key.
					if (a) Enum = (Enum as IQueryable<T>).OrderBy(l1);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(l1);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					// For an in-memory sequence that is already ordered, ThenBy keeps the earlier
					// keys primary and uses this column only to break ties.
					if (a) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f);
				}
				else
				{
					// A plain sequence has no ordering yet, so this column becomes the first key.
					if (a) Enum = Enum.OrderBy(f);
					else Enum = Enum.OrderByDescending(f);
				}
			}
			/// <summary>
			/// Appends this column to the ORDER BY text. The direction comes from Ascending alone,
			/// not from the Asc override that Append accepts.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// The comma goes in only when earlier keys exist; with "x ASC" already present and
				// Ascending false, the result is "x ASC, <column> DESC".
				var s = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				// Without an appended path, the column is qualified by the mapped schema and the
				// table, each name wrapped in the spec's left and right quote strings. With a
				// path, CurrentPath is placed directly in front of the quoted column.
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(s + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + "." + rspecs._elq + "AcceptChatInvitation" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(s + sqlexpr.CurrentPath + rspecs._elq + "AcceptChatInvitation" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}
			/// <summary>
			/// Builds _thenBys, the nodes that may follow this one: the other columns of the table
			/// (this column left out), then the two reference sorts.
			/// </summary>
			protected override void loadOptions()
			{
				SortNode item;
				// The four flags are nullable, wrapped, isbool and isnamed; for example,
				// SearchListingSort(true, true, true, false) is nullable, null-wrapped and
				// boolean.
				var leaf = new List<SortNode>(new SortNode[]{
				new UserAppMemberRepoBase.ApplicationIDSort(false, false, false, false)
				,new UserAppMemberRepoBase.UserIDSort(false, false, false, false)
				,new UserAppMemberRepoBase.EmailSort(false, false, false, false)
				,new UserAppMemberRepoBase.AcceptLanguagesSort(true, false, false, false)
				,new UserAppMemberRepoBase.IconLastModifiedSort(true, true, false, false)
				,new UserAppMemberRepoBase.IconMimeSort(true, false, false, false)
				,new UserAppMemberRepoBase.LastActivityDateSort(true, true, false, false)
				,new UserAppMemberRepoBase.LastStatusChangeSort(true, true, false, false)
				,new UserAppMemberRepoBase.MemberStatusSort(true, false, false, false)
				,new UserAppMemberRepoBase.SearchListingSort(true, true, true, false)
				});
				// The reference sorts use the three-flag constructor, so their IsBool keeps the
				// base value.
				leaf.AddRange(new SortNode[]{
				new UserAppMemberRepoBase.Application_RefSort(false, false, false)
				,new UserAppMemberRepoBase.UserRefSort(false, false, false)
				});
				// Below the top of a chain, every candidate is marked as not top-chain. Then the
				// first CurrTableSortBase among the previous node's ThenBys is added at the end,
				// and the break keeps that to a single entry.
				if (!IsTopChain)
				{
					foreach (var s in leaf)
					{
						item = s;
						item.IsTopChain = false;
					}
					if (PrevBy != null) foreach (var s in PrevBy.ThenBys)
						{
							item = s;
							if (item is CurrTableSortBase)
							{
								leaf.Add(item);
								break;
							}
						}
				}
				// The order of the list fixes the order of the options in _thenBys.
				_thenBys = leaf.ToArray();
			}
		}
		/// <summary>
		/// Sort node for the string AcceptLanguages member of UserAppMembers.
		/// </summary>
		public class AcceptLanguagesSort : SortNode
		{
			public AcceptLanguagesSort()
				: base()
			{
			}
			/// <summary>
			/// This constructor leaves IsBool at the value set by the base constructor.
			/// </summary>
			public AcceptLanguagesSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public AcceptLanguagesSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				: base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// Returns a fresh node with the base default flags; none of this node's flags are
			/// copied.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new UserAppMemberRepoBase.AcceptLanguagesSort();
			}
			public override string Name { get { return "AcceptLanguages"; } }
			public override string Property { get { return "AcceptLanguages"; } }
			/// <summary>
			/// Next is always null and its setter discards the value, so chaining goes through
			/// CurrThenBy instead.
			/// </summary>
			public override SortNode Next { get { return null; } set { } }
			/// <summary>
			/// Applies this column, then passes the sequence to the selected follow-up node, which
			/// repeats the same step. Recursion stops when CurrThenBy is null or Suc is false; for
			/// a chain A then B, A adds OrderBy and B adds ThenBy.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode item;
				Append(ref Enum, out item, out Suc);
				if (item.CurrThenBy != null && Suc) item.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			/// <summary>
			/// Passes a null Asc, so the direction falls back to Ascending.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true; next = this; var a = Asc.HasValue ? Asc.Value : this.Ascending;
				// Reusing Provider.p, when the other Append overload has set it, keeps every
				// lambda on one parameter; otherwise a new parameter named "d" of type T is made.
				var d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// When Provider.Accessor is set, the member is read from that expression while the
				// lambda parameter stays d. The accessor must therefore be built on that
				// parameter, or Compile fails. A member not typed string makes the as-cast give
				// null.
				var l1 = Provider.Accessor == null ?
					Expression.Lambda(Expression.PropertyOrField(d, "AcceptLanguages"), d) as Expression<Func<T, string>> :
					Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "AcceptLanguages"), d) as Expression<Func<T, string>>;
				var f = l1.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (a) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l1);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l1);
				}
				else if (Enum is IQueryable<T>)
				{
					if (a) Enum = (Enum as IQueryable<T>).OrderBy(l1);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(l1);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (a) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f);
				}
				else
				{
					if (a) Enum = Enum.OrderBy(f);
					else Enum = Enum.OrderByDescending(f);
				}
			}
			/// <summary>
			/// Same ordering as the other overload, but the member is read from cac, and p is saved
			/// to Provider.p for later calls.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var a = Asc.HasValue ? Asc.Value : this.Ascending;
				Provider.p = p;
				var l1 = Expression.Lambda(Expression.PropertyOrField(cac, "AcceptLanguages"), p) as Expression<Func<T, string>>;
				var f = l1.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (a) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l1);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l1);
				}
				else if (Enum is IQueryable<T>)
				{
					if (a) Enum = (Enum as IQueryable<T>).OrderBy(l1);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(l1);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (a) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f);
				}
				else
				{
					if (a) Enum = Enum.OrderBy(f);
					else Enum = Enum.OrderByDescending(f);
				}
			}
			/// <summary>
			/// Writes AcceptLanguages into ORDER BY, with the separator and path handling used by
			/// the other nodes in this file.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				var s = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(s + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + "." + rspecs._elq + "AcceptLanguages" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(s + sqlexpr.CurrentPath + rspecs._elq + "AcceptLanguages" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}
			/// <summary>
			/// The candidates are every other listed column plus the two reference sorts;
			/// AcceptLanguages itself is left out, so a chain does not sort twice by the same
			/// column.
			/// </summary>
			protected override void loadOptions()
			{
				SortNode item;
				var leaf = new List<SortNode>(new SortNode[]{
				new UserAppMemberRepoBase.ApplicationIDSort(false, false, false, false)
				,new UserAppMemberRepoBase.UserIDSort(false, false, false, false)
				,new UserAppMemberRepoBase.EmailSort(false, false, false, false)
				,new UserAppMemberRepoBase.AcceptChatInvitationSort(true, true, true, false)
				,new UserAppMemberRepoBase.IconLastModifiedSort(true, true, false, false)
				,new UserAppMemberRepoBase.IconMimeSort(true, false, false, false)
				,new UserAppMemberRepoBase.LastActivityDateSort(true, true, false, false)
				,new UserAppMemberRepoBase.LastStatusChangeSort(true, true, false, false)
				,new UserAppMemberRepoBase.MemberStatusSort(true, false, false, false)
				,new UserAppMemberRepoBase.SearchListingSort(true, true, true, false)
				});
				leaf.AddRange(new SortNode[]{
				new UserAppMemberRepoBase.Application_RefSort(false, false, false)
				,new UserAppMemberRepoBase.UserRefSort(false, false, false)
				});
				// Below the top, the nodes are marked as not top-chain, and only the first
				// current-table sort offered by the previous node is carried over.
				if (!IsTopChain)
				{
					foreach (var s in leaf)
					{
						item = s;
						item.IsTopChain = false;
					}
					if (PrevBy != null) foreach (var s in PrevBy.ThenBys)
						{
							item = s;
							if (item is CurrTableSortBase)
							{
								leaf.Add(item);
								break;
							}
						}
				}
				_thenBys = leaf.ToArray();
			}
		}
		/// <summary>
		/// Sort node for the nullable DateTime IconLastModified member of UserAppMembers.
		/// </summary>
		public class IconLastModifiedSort : SortNode
		{
			public IconLastModifiedSort()
				: base()
			{
			}
			/// <summary>
			/// IsBool keeps the base value here; the four-flag constructor below sets it
			/// explicitly.
			/// </summary>
			public IconLastModifiedSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public IconLastModifiedSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				: base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// The new node carries only the base defaults, not this node's flags.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new UserAppMemberRepoBase.IconLastModifiedSort();
			}
			public override string Name { get { return "IconLastModified"; } }
			public override string Property { get { return "IconLastModified"; } }
			/// <summary>
			/// Always null; the setter has no effect.
			/// </summary>
			public override SortNode Next { get { return null; } set { } }
			/// <summary>
			/// Sorts by IconLastModified, then recurses into CurrThenBy as long as each step
			/// reports success.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode item;
				Append(ref Enum, out item, out Suc);
				if (item.CurrThenBy != null && Suc) item.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// With Asc null, the direction is taken from Ascending.
				Suc = true; next = this; var a = Asc.HasValue ? Asc.Value : this.Ascending;
				// A parameter left by the cac overload is reused, so the lambdas share one
				// parameter.
				var d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// The as-cast needs the member to be exactly DateTime?; a plain DateTime member
				// makes it null. In memory, the default nullable comparer puts null dates before
				// all values when ascending.
				var l1 = Provider.Accessor == null ?
					Expression.Lambda(Expression.PropertyOrField(d, "IconLastModified"), d) as Expression<Func<T, DateTime?>> :
					Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "IconLastModified"), d) as Expression<Func<T, DateTime?>>;
				var f = l1.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (a) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l1);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l1);
				}
				else if (Enum is IQueryable<T>)
				{
					if (a) Enum = (Enum as IQueryable<T>).OrderBy(l1);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(l1);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (a) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f);
				}
				else
				{
					if (a) Enum = Enum.OrderBy(f);
					else Enum = Enum.OrderByDescending(f);
				}
			}
			/// <summary>
			/// Saves p to Provider.p and sorts by IconLastModified read from cac.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var a = Asc.HasValue ? Asc.Value : this.Ascending;
				Provider.p = p;
				var l1 = Expression.Lambda(Expression.PropertyOrField(cac, "IconLastModified"), p) as Expression<Func<T, DateTime?>>;
				var f = l1.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (a) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l1);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l1);
				}
				else if (Enum is IQueryable<T>)
				{
					if (a) Enum = (Enum as IQueryable<T>).OrderBy(l1);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(l1);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (a) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f);
				}
				else
				{
					if (a) Enum = Enum.OrderBy(f);
					else Enum = Enum.OrderByDescending(f);
				}
			}
			/// <summary>
			/// Emits IconLastModified with the direction taken only from Ascending, preceded by a
			/// comma when ORDER BY already has keys.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				var s = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(s + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + "." + rspecs._elq + "IconLastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(s + sqlexpr.CurrentPath + rspecs._elq + "IconLastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}
			/// <summary>
			/// Offers every other column and the two reference sorts as follow-ups, leaving
			/// IconLastModified out.
			/// </summary>
			protected override void loadOptions()
			{
				SortNode item;
				var leaf = new List<SortNode>(new SortNode[]{
				new UserAppMemberRepoBase.ApplicationIDSort(false, false, false, false)
				,new UserAppMemberRepoBase.UserIDSort(false, false, false, false)
				,new UserAppMemberRepoBase.EmailSort(false, false, false, false)
				,new UserAppMemberRepoBase.AcceptChatInvitationSort(true, true, true, false)
				,new UserAppMemberRepoBase.AcceptLanguagesSort(true, false, false, false)
				,new UserAppMemberRepoBase.IconMimeSort(true, false, false, false)
				,new UserAppMemberRepoBase.LastActivityDateSort(true, true, false, false)
				,new UserAppMemberRepoBase.LastStatusChangeSort(true, true, false, false)
				,new UserAppMemberRepoBase.MemberStatusSort(true, false, false, false)
				,new UserAppMemberRepoBase.SearchListingSort(true, true, true, false)
				});
				leaf.AddRange(new SortNode[]{
				new UserAppMemberRepoBase.Application_RefSort(false, false, false)
				,new UserAppMemberRepoBase.UserRefSort(false, false, false)
				});
				// For nodes below the top of the chain, the candidates become non-top. The first
				// CurrTableSortBase among the previous node's ThenBys is appended once.
				if (!IsTopChain)
				{
					foreach (var s in leaf)
					{
						item = s;
						item.IsTopChain = false;
					}
					if (PrevBy != null) foreach (var s in PrevBy.ThenBys)
						{
							item = s;
							if (item is CurrTableSortBase)
							{
								leaf.Add(item);
								break;
							}
						}
				}
				_thenBys = leaf.ToArray();
			}
		}
		public partial class IconMimeSort : SortNode
		{
			/// <summary>
			/// Sort node for the string IconMime member of UserAppMembers.
			/// </summary>
			public IconMimeSort()
				: base()
			{
			}
			/// <summary>
			/// The three-flag form leaves IsBool as the base constructor set it.
			/// </summary>
			public IconMimeSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public IconMimeSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				: base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// The returned node has default flags and nothing copied from this one.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new UserAppMemberRepoBase.IconMimeSort();
			}
			public override string Name { get { return "IconMime"; } }
			public override string Property { get { return "IconMime"; } }
			/// <summary>
			/// Always null; assigning to it does nothing.
			/// </summary>
			public override SortNode Next { get { return null; } set { } }
			/// <summary>
			/// Adds IconMime ordering, then lets the selected CurrThenBy continue the chain while
			/// Suc stays true.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode item;
				Append(ref Enum, out item, out Suc);
				if (item.CurrThenBy != null && Suc) item.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// With Asc null, the node's Ascending setting decides the direction.
				Suc = true; next = this; var a = Asc.HasValue ? Asc.Value : this.Ascending;
				// Reusing the parameter saved by the cac overload keeps this lambda on the same
				// parameter as earlier ones.
				var d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// With an Accessor, IconMime is read through it while d stays the lambda
				// parameter. A member not typed string gives a null cast.
				var l1 = Provider.Accessor == null ?
					Expression.Lambda(Expression.PropertyOrField(d, "IconMime"), d) as Expression<Func<T, string>> :
					Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "IconMime"), d) as Expression<Func<T, string>>;
				var f = l1.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (a) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l1);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l1);
				}
				else if (Enum is IQueryable<T>)
				{
					if (a) Enum = (Enum as IQueryable<T>).OrderBy(l1);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(l1);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (a) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f);
				}
				else
				{
					if (a) Enum = Enum.OrderBy(f);
					else Enum = Enum.OrderByDescending(f);
				}
			}
			/// <summary>
			/// Stores p in Provider.p and orders by IconMime read from cac, using the same four-way
			/// choice between ThenBy and OrderBy.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var a = Asc.HasValue ? Asc.Value : this.Ascending;
				Provider.p = p;
				var l1 = Expression.Lambda(Expression.PropertyOrField(cac, "IconMime"), p) as Expression<Func<T, string>>;
				var f = l1.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (a) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l1);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l1);
				}
				else if (Enum is IQueryable<T>)
				{
					if (a) Enum = (Enum as IQueryable<T>).OrderBy(l1);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(l1);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (a) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f);
				}
				else
				{
					if (a) Enum = Enum.OrderBy(f);
					else Enum = Enum.OrderByDescending(f);
				}
			}
		}
	}
}
