/*
 * Adds sort nodes for the UserProfiles table that order rows by PropName, LastAccessTime,
 * LastUpdateTime or ValueMimeType. Each node's Append builds a lambda that reads one member and
 * applies it with the LINQ operator that fits the sequence. It uses ThenBy on input that is
 * already ordered and OrderBy otherwise, with the Queryable form for IQueryable sources and a
 * compiled delegate for in-memory ones. ToSql writes the same key as a fragment of an SQL ORDER BY
 * clause. The overload that takes a parameter and an accessor stores its parameter in Provider.p,
 * so plain overloads called later build their lambdas on that same parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq.Expressions;
using System.Linq;


using GarreLix.RDB.Data.MembershipPlus;

#pragma warning disable 1591

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserProfileRepoBase : IJointSet
	{

		#region UserProfiles_Row_SortNode_Options

 
		
		public partial class PropNameSort : SortNode
		{
			/// <summary>
			/// Builds the key from the caller's accessor expression cac rather than from the
			/// element itself, so a member reached through a path can be sorted; the lambda's
			/// parameter is p, so cac must be built on p.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
			{
				Suc = true;
				next = this;
				Boolean asc = Asc != null ? (Boolean)Asc : Ascending;
				// Stores p on the shared provider; plain Append overloads called afterwards pick
				// it up instead of creating their own parameter.
				Provider.p = p;
				// The as-cast yields a typed lambda only when PropName is exactly a String,
				// because the untyped lambda's delegate type follows the member's type.
				var oexpr = Expression.Lambda(Expression.PropertyOrField(cac, "PropName"), false, p) as Expression<Func<T, String>>;
				var okeySel = oexpr.Compile();
				// IOrderedQueryable is tested before IQueryable, and IOrderedEnumerable before the
				// plain case, because each ordered interface also matches the broader test;
				// reversed, an existing ordering would be replaced by OrderBy instead of extended
				// by ThenBy.
				if (Enum is IOrderedQueryable<T>)
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(oexpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(oexpr);
				else if (Enum is IQueryable<T>)
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(oexpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(oexpr);
				else if (Enum is IOrderedEnumerable<T>)
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(okeySel);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(okeySel);
				else
					if (asc) Enum = Enum.OrderBy(okeySel);
					else Enum = Enum.OrderByDescending(okeySel);
			}
			
			/// <summary>
			/// Renders this key for SQL and uses only the node's Ascending flag, since no override
			/// is passed to ToSql.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// A separator is added only when earlier keys are already present; an empty
				// OrderExpr gets the bare column, so "A ASC" followed by this node becomes "A ASC,
				// … PropName ASC".
				String comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				// Without an appended path the column is qualified by the mapped schema and the
				// UserProfiles table name; with a path, CurrentPath supplies the prefix. Names are
				// wrapped in the spec's _elq and _erq strings.
				if (!sqlexpr.PathAppended)
				sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfiles" + rspecs._erq + "." + rspecs._elq + "PropName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
				sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "PropName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Fills _thenBys with the sorts that may follow this one: every other UserProfiles
			/// column sort, then the three reference sorts.
			/// </summary>
			protected override void loadOptions()
			{
				// The four-argument constructors set the nullable, wrapped, bool and named flags
				// in that order; PropName is left out so a node does not list itself.
				var _thenBys = new List<SortNode>(new SortNode[]{
new UserProfileRepoBase.IDSort(false,false,false,false)
,
new UserProfileRepoBase.LastAccessTimeSort(true,true,false,false)
,
new UserProfileRepoBase.LastUpdateTimeSort(true,true,false,false)
,
new UserProfileRepoBase.ValueMimeTypeSort(true,false,false,false)
,
new UserProfileRepoBase.ApplicationIDSort(false,false,false,false)
,
new UserProfileRepoBase.TypeIDSort(false,false,false,false)
,
new UserProfileRepoBase.UserIDSort(true,false,false,false)
});
				// The reference sorts use the three-argument constructors, which leave IsBool at
				// its default.
				_thenBys.AddRange(new SortNode[]{ 
new UserProfileRepoBase.Application_RefSort(false,false,false)
,
new UserProfileRepoBase.UserProfileTypeRefSort(false,false,false)
,
new UserProfileRepoBase.UserRefSort(true,false,false)

});
				// For a node inside a nested chain, each follow-on is marked as not top-level, and
				// the first CurrTableSortBase among the previous node's follow-ons is appended.
				// The list then holds 11 entries instead of 10.
				if (!IsTopChain)
				{
					foreach (var thenBy in _thenBys) thenBy.IsTopChain = false;
					if (PrevBy != null)
						foreach (var thenBy in PrevBy.ThenBys)
							if (thenBy is CurrTableSortBase)
							{
								_thenBys.Add(thenBy);
								break;
							}
				}
				// The list is frozen into the array that the base class exposes.
				this._thenBys = _thenBys.ToArray();
			}
		}

 
		
		/// <summary>
		/// A leaf sort on the nullable LastAccessTime column; its key type is DateTime?.
		/// </summary>
		public class LastAccessTimeSort : SortNode
		{

			public LastAccessTimeSort() { }
			/// <summary>
			/// Three-argument form: IsBool keeps its default value.
			/// </summary>
			public LastAccessTimeSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			/// <summary>
			/// Four-argument form used by the loadOptions lists, which pass (true, true, false,
			/// false) for this column.
			/// </summary>
			public LastAccessTimeSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// Returns a fresh node with all flags at their defaults, not a copy of this one.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new UserProfileRepoBase.LastAccessTimeSort();
			}

			/// <summary>
			/// Name and Property both return the column name, but Append and ToSql use their own
			/// string literals, so renaming one place does not change the others.
			/// </summary>
			public override String Name
			{
				get
				{
					return "LastAccessTime";
				}
			}

			public override string Property
			{
				get
				{
					return "LastAccessTime";
				}
			}

			/// <summary>
			/// Next always returns null and ignores assignments; chaining runs through CurrThenBy
			/// instead.
			/// </summary>
			public override SortNode Next
			{
				get
				{
					return null;
				}
				set
				{ }
			}

			/// <summary>
			/// Applies this key, then hands the result to the chosen follow-on node, which repeats
			/// the step until a node has no CurrThenBy.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
			{
				SortNode thenBy; Append(ref Enum, out thenBy, out Suc);
				// The success flag is checked so that a failed step stops the chain; these Append
				// overloads always report success.
				if (thenBy.CurrThenBy != null && Suc) thenBy.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			/// <summary>
			/// Passing null for Asc makes the node's own Ascending flag decide the direction.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Sorts by LastAccessTime read either from the element itself or through
			/// Provider.Accessor.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
			{
				Suc = true;
				next = this;
				// An explicit Asc overrides Ascending for this call only; ToSql does not see it.
				Boolean asc = Asc != null ? (Boolean)Asc : Ascending;
				// Reuses the provider's parameter when one was stored, so that a Provider.Accessor
				// built on it stays valid; otherwise a new parameter named d is made.
				ParameterExpression pexpr = Provider.p ?? Expression.Parameter(typeof(T), "d");
				Expression<Func<T, Nullable<DateTime>>> oexpr;
				// With no accessor the member is read directly from the element; otherwise it is
				// read from the accessor expression, whose free parameter must be pexpr for the
				// lambda to compile.
				if (Provider.Accessor == null)
					oexpr = Expression.Lambda(Expression.PropertyOrField(pexpr, "LastAccessTime"), false, pexpr) as Expression<Func<T, Nullable<DateTime>>>;
				else
					oexpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "LastAccessTime"), false, pexpr) as Expression<Func<T, Nullable<DateTime>>>;
				// The delegate is compiled on every call, although only the in-memory branches use
				// it.
				var okeySel = oexpr.Compile();
				// For example, a plain array gets OrderBy, and the result of that call, now an
				// IOrderedEnumerable, gets ThenBy on the next Append.
				if (Enum is IOrderedQueryable<T>)
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(oexpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(oexpr);
				else if (Enum is IQueryable<T>)
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(oexpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(oexpr);
				else if (Enum is IOrderedEnumerable<T>)
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(okeySel);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(okeySel);
				else
					if (asc) Enum = Enum.OrderBy(okeySel);
					else Enum = Enum.OrderByDescending(okeySel);

			}
			
			/// <summary>
			/// Same ordering rules as the plain overload, but the key comes from cac and p is
			/// recorded in Provider.p for later calls.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
			{
				Suc = true;
				next = this;
				Boolean asc = Asc != null ? (Boolean)Asc : Ascending;
				// This overwrites any parameter stored earlier on the shared provider.
				Provider.p = p;
				var oexpr = Expression.Lambda(Expression.PropertyOrField(cac, "LastAccessTime"), false, p) as Expression<Func<T, Nullable<DateTime>>>;
				var okeySel = oexpr.Compile();
				if (Enum is IOrderedQueryable<T>)
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(oexpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(oexpr);
				else if (Enum is IQueryable<T>)
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(oexpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(oexpr);
				else if (Enum is IOrderedEnumerable<T>)
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(okeySel);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(okeySel);
				else
					if (asc) Enum = Enum.OrderBy(okeySel);
					else Enum = Enum.OrderByDescending(okeySel);

			}
			
			/// <summary>
			/// Example: after "X DESC" with Ascending false and no path, this appends ", " plus the
			/// mapped schema, the quoted UserProfiles table and the quoted LastAccessTime column,
			/// followed by " DESC".
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				String comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
				sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfiles" + rspecs._erq + "." + rspecs._elq + "LastAccessTime" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
				sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "LastAccessTime" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

			/// <summary>
			/// The LastAccessTime follow-on list leaves out this column and keeps PropName and
			/// LastUpdateTime.
			/// </summary>
			protected override void loadOptions()
			{
				var _thenBys = new List<SortNode>(new SortNode[]{
new UserProfileRepoBase.IDSort(false,false,false,false)
,
new UserProfileRepoBase.PropNameSort(false,false,false,false)
,
new UserProfileRepoBase.LastUpdateTimeSort(true,true,false,false)
,
new UserProfileRepoBase.ValueMimeTypeSort(true,false,false,false)
,
new UserProfileRepoBase.ApplicationIDSort(false,false,false,false)
,
new UserProfileRepoBase.TypeIDSort(false,false,false,false)
,
new UserProfileRepoBase.UserIDSort(true,false,false,false)
});
				_thenBys.AddRange(new SortNode[]{ 
new UserProfileRepoBase.Application_RefSort(false,false,false)
,
new UserProfileRepoBase.UserProfileTypeRefSort(false,false,false)
,
new UserProfileRepoBase.UserRefSort(true,false,false)

});
				// Nested chains inherit at most one current-table sort from the previous node,
				// because the loop breaks at the first match.
				if (!IsTopChain)
				{
					foreach (var thenBy in _thenBys) thenBy.IsTopChain = false;
					if (PrevBy != null)
						foreach (var thenBy in PrevBy.ThenBys)
							if (thenBy is CurrTableSortBase)
							{
								_thenBys.Add(thenBy);
								break;
							}
				}
				this._thenBys = _thenBys.ToArray();
			}
		}

 
		
		/// <summary>
		/// Mirrors LastAccessTimeSort for the nullable LastUpdateTime column, with DateTime? keys.
		/// </summary>
		public class LastUpdateTimeSort : SortNode
		{

			public LastUpdateTimeSort() { }
			public LastUpdateTimeSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public LastUpdateTimeSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new UserProfileRepoBase.LastUpdateTimeSort();
			}

			public override String Name
			{
				get
				{
					return "LastUpdateTime";
				}
			}

			public override string Property
			{
				get
				{
					return "LastUpdateTime";
				}
			}

			public override SortNode Next
			{
				get
				{
					return null;
				}
				set
				{ }
			}

			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
			{
				SortNode thenBy; Append(ref Enum, out thenBy, out Suc);
				if (thenBy.CurrThenBy != null && Suc) thenBy.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
			{
				Suc = true;
				next = this;
				Boolean asc = Asc != null ? (Boolean)Asc : Ascending;
				ParameterExpression pexpr = Provider.p ?? Expression.Parameter(typeof(T), "d");
				Expression<Func<T, Nullable<DateTime>>> oexpr;
				if (Provider.Accessor == null)
					oexpr = Expression.Lambda(Expression.PropertyOrField(pexpr, "LastUpdateTime"), false, pexpr) as Expression<Func<T, Nullable<DateTime>>>;
				else
					oexpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "LastUpdateTime"), false, pexpr) as Expression<Func<T, Nullable<DateTime>>>;
				var okeySel = oexpr.Compile();
				if (Enum is IOrderedQueryable<T>)
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(oexpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(oexpr);
				else if (Enum is IQueryable<T>)
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(oexpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(oexpr);
				else if (Enum is IOrderedEnumerable<T>)
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(okeySel);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(okeySel);
				else
					if (asc) Enum = Enum.OrderBy(okeySel);
					else Enum = Enum.OrderByDescending(okeySel);

			}
			
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
			{
				Suc = true;
				next = this;
				Boolean asc = Asc != null ? (Boolean)Asc : Ascending;
				Provider.p = p;
				var oexpr = Expression.Lambda(Expression.PropertyOrField(cac, "LastUpdateTime"), false, p) as Expression<Func<T, Nullable<DateTime>>>;
				var okeySel = oexpr.Compile();
				if (Enum is IOrderedQueryable<T>)
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(oexpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(oexpr);
				else if (Enum is IQueryable<T>)
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(oexpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(oexpr);
				else if (Enum is IOrderedEnumerable<T>)
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(okeySel);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(okeySel);
				else
					if (asc) Enum = Enum.OrderBy(okeySel);
					else Enum = Enum.OrderByDescending(okeySel);

			}
			
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				String comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
				sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfiles" + rspecs._erq + "." + rspecs._elq + "LastUpdateTime" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
				sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "LastUpdateTime" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

			/// <summary>
			/// The LastUpdateTime follow-on list leaves out this column and keeps LastAccessTime.
			/// </summary>
			protected override void loadOptions()
			{
				var _thenBys = new List<SortNode>(new SortNode[]{
new UserProfileRepoBase.IDSort(false,false,false,false)
,
new UserProfileRepoBase.PropNameSort(false,false,false,false)
,
new UserProfileRepoBase.LastAccessTimeSort(true,true,false,false)
,
new UserProfileRepoBase.ValueMimeTypeSort(true,false,false,false)
,
new UserProfileRepoBase.ApplicationIDSort(false,false,false,false)
,
new UserProfileRepoBase.TypeIDSort(false,false,false,false)
,
new UserProfileRepoBase.UserIDSort(true,false,false,false)
});
				_thenBys.AddRange(new SortNode[]{ 
new UserProfileRepoBase.Application_RefSort(false,false,false)
,
new UserProfileRepoBase.UserProfileTypeRefSort(false,false,false)
,
new UserProfileRepoBase.UserRefSort(true,false,false)

});
				if (!IsTopChain)
				{
					foreach (var thenBy in _thenBys) thenBy.IsTopChain = false;
					if (PrevBy != null)
						foreach (var thenBy in PrevBy.ThenBys)
							if (thenBy is CurrTableSortBase)
							{
								_thenBys.Add(thenBy);
								break;
							}
				}
				this._thenBys = _thenBys.ToArray();
			}
		}

 
		
		public partial class ValueMimeTypeSort : SortNode
		{

			/// <summary>
			/// The parameterless form leaves every flag at its default; CreateNode uses it.
			/// </summary>
			public ValueMimeTypeSort() { }
			public ValueMimeTypeSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public ValueMimeTypeSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new UserProfileRepoBase.ValueMimeTypeSort();
			}

			public override String Name
			{
				get
				{
					return "ValueMimeType";
				}
			}

			public override string Property
			{
				get
				{
					return "ValueMimeType";
				}
			}

			public override SortNode Next
			{
				get
				{
					return null;
				}
				set
				{ }
			}

			/// <summary>
			/// The chain goes through CurrThenBy exactly as in the date sorts.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
			{
				SortNode thenBy; Append(ref Enum, out thenBy, out Suc);
				if (thenBy.CurrThenBy != null && Suc) thenBy.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Sorts by the string ValueMimeType column; the cast below works only when the member
			/// is typed String.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
			{
				Suc = true;
				next = this;
				Boolean asc = Asc != null ? (Boolean)Asc : Ascending;
				ParameterExpression pexpr = Provider.p ?? Expression.Parameter(typeof(T), "d");
				// With a null Provider.p, a new parameter d is used and Provider.p is not set, so
				// each such call builds its own parameter.
				Expression<Func<T, String>> oexpr;
				if (Provider.Accessor == null)
					oexpr = Expression.Lambda(Expression.PropertyOrField(pexpr, "ValueMimeType"), false, pexpr) as Expression<Func<T, String>>;
				else
					oexpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ValueMimeType"), false, pexpr) as Expression<Func<T, String>>;
				var okeySel = oexpr.Compile();
				if (Enum is IOrderedQueryable<T>)
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(oexpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(oexpr);
				else if (Enum is IQueryable<T>)
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(oexpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(oexpr);
				else if (Enum is IOrderedEnumerable<T>)
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(okeySel);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(okeySel);
				else
					if (asc) Enum = Enum.OrderBy(okeySel);
					else Enum = Enum.OrderByDescending(okeySel);

			}
			
			/// <summary>
			/// Builds the key through cac on parameter p and records p for later plain Append
			/// calls.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
			{
				Suc = true;
				next = this;
				Boolean asc = Asc != null ? (Boolean)Asc : Ascending;
				Provider.p = p;
				// The key selector returns String, so in-memory ordering uses the default comparer
				// for strings.
				var oexpr = Expression.Lambda(Expression.PropertyOrField(cac, "ValueMimeType"), false, p) as Expression<Func<T, String>>;
				var okeySel = oexpr.Compile();
				if (Enum is IOrderedQueryable<T>)
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(oexpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(oexpr);
				else if (Enum is IQueryable<T>)
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(oexpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(oexpr);
				else if (Enum is IOrderedEnumerable<T>)
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(okeySel);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(okeySel);
				else
					if (asc) Enum = Enum.OrderBy(okeySel);
					else Enum = Enum.OrderByDescending(okeySel);

			}
		}

		#endregion
	}
}
