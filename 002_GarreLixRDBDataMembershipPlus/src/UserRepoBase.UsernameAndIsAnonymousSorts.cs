/*
 * Defines the sort nodes that order User data by one property each: CreateOn, Username,
 * IsAnonymous and IsApproved. Each node's Append builds a lambda that reads its property and adds
 * it to the sequence. Queryable sources get the expression tree, and in-memory sources get the
 * compiled delegate. A source that is already ordered gets ThenBy, so earlier sort keys keep
 * priority; otherwise it gets OrderBy. The nodes share Provider.p: the overload that takes a
 * parameter stores it there, and later plain Append calls build their lambdas on that same
 * parameter. ToSql appends this column to the SQL ORDER BY text, and loadOptions builds the list
 * of sorts that may follow this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Genrated base class for the concrete repository class implementation which supports database access and iteraction with the derived
	/// repository data context class.
	/// </summary>
	public abstract partial class UserRepoBase : IJointSet
	{
		 #region Public_Sorting_Classes

		/// <summary>
		/// Represents sort for Entity based on CreateOn Property.
		/// </summary>
		public partial class CreateOnSort : SortNode
		{
			#region LINQ Overridden Methods
			/// <summary>
			/// Passes a null direction so the node's own Ascending setting decides the order.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true; next = this;
				// An explicit Asc overrides the node's setting: Asc=false on a node with
				// Ascending=true sorts descending, and Asc=null keeps ascending.
				var asc = Asc != null ? Asc.Value : Ascending;
				// Reuses the parameter already held by Provider so this key's lambda matches the
				// other keys built for the same query; only when none is set does it create a
				// fresh parameter of type T named "d".
				var pexpr = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// Reads CreateOn from Provider.Accessor when one is set, otherwise straight from
				// the parameter. The as-cast succeeds only when the member's type is exactly
				// DateTime and the lambda's parameter is of type T.
				var reS = Expression.Lambda(
					Expression.PropertyOrField(Provider.Accessor == null ? pexpr : Provider.Accessor, "CreateOn"),
						pexpr) as Expression<Func<T, DateTime>>;
				// The compiled delegate is used only by the two in-memory branches below, but it
				// is built in every case.
				var resC = reS.Compile();

				// The order of the tests matters: IOrderedQueryable is also IQueryable, and
				// IOrderedEnumerable is also IEnumerable, so the ordered forms are checked first
				// to get ThenBy instead of a fresh OrderBy that would discard earlier keys.
				if (Enum is IOrderedQueryable<T>)
					Enum = asc ? (Enum as IOrderedQueryable<T>).ThenBy(reS) : (Enum as IOrderedQueryable<T>).ThenByDescending(reS);
				else if (Enum is IQueryable<T>)
					Enum = asc ? (Enum as IQueryable<T>).OrderBy(reS) : (Enum as IQueryable<T>).OrderByDescending(reS);
				else if (Enum is IOrderedEnumerable<T>)
					Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy(resC) : (Enum as IOrderedEnumerable<T>).ThenByDescending(resC);
				else
					Enum = asc ? Enum.OrderBy(resC) : Enum.OrderByDescending(resC);
			}

			/// <summary>
			/// Caller supplies both the parameter and the expression to read CreateOn from, so the
			/// key can sit on a path such as a member of T rather than T itself.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true; next = this;
				var asc = Asc != null ? Asc.Value : Ascending;
				// Stores p in the shared Provider, so later calls to the plain Append overloads
				// build their lambdas on this same parameter.
				Provider.p = p;
				var reS = Expression.Lambda(
						Expression.PropertyOrField(cac, "CreateOn"), Provider.p) as Expression<Func<T, DateTime>>;
				var resC = reS.Compile();

				if (Enum is IOrderedQueryable<T>)
					Enum = asc ? (Enum as IOrderedQueryable<T>).ThenBy(reS) : (Enum as IOrderedQueryable<T>).ThenByDescending(reS);
				else if (Enum is IQueryable<T>)
					Enum = asc ? (Enum as IQueryable<T>).OrderBy(reS) : (Enum as IQueryable<T>).OrderByDescending(reS);
				else if (Enum is IOrderedEnumerable<T>)
					Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy(resC) : (Enum as IOrderedEnumerable<T>).ThenByDescending(resC);
				else
					Enum = asc ? Enum.OrderBy(resC) : Enum.OrderByDescending(resC);
			}
			#endregion LINQ Overridden Methods
			#region SqLangHooks
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Adds a comma only when earlier sort terms exist: an OrderExpr of "X ASC" becomes
				// "X ASC, " followed by this column.
				string com = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				// Without an appended path, the column is qualified by the mapped dbo schema and
				// the quoted Users table. With a path, CurrentPath is used as the prefix. The
				// direction comes from Ascending alone, not from any Asc passed to Append.
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(com + @"" + rspecs.mapSchema("dbo") + rspecs._elq + @"Users" + rspecs._erq + @"." + rspecs._elq + @"CreateOn" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(com + sqlexpr.CurrentPath + rspecs._elq + @"CreateOn" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}
			#endregion SqLangHooks

			protected override void loadOptions()
			{
				// Candidate follow-up sorts: every other listed User property except this one, so
				// a chain never sorts twice by CreateOn. The flags follow the four-argument
				// constructor order: nullable, wrapped, isbool, isnamed.
				var newt = new List<SortNode> {					
					new IDSort(false, false,  false, false),
					new FirstNameSort(true, false, false, false),
					new LastNameSort(true, false, false, false),
					new UsernameSort(false, false, false, false),
					new IsAnonymousSort(false, false, true, false),
					new IsApprovedSort(false, false, true, false),
					new StatusSort(false, false, false, false),
					new TimeZoneSort(true, true, false, false),
					new LastLoginDateSort(true, true, false, false),
				};
				// For a node below the top of a chain, every candidate is marked non-top. The
				// first CurrTableSortBase among the previous node's options is then appended, so
				// the chain can still return to the current table.
				if (!IsTopChain)//Eliminate self and parent closure
				{
					foreach (SortNode sort in newt)
						sort.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (SortNode snode in PrevBy.ThenBys)
							if (snode is CurrTableSortBase) { newt.Add(snode); break; }
					}
				}
				// The finished candidate list is stored as the options offered after this node.
				_thenBys = newt.ToArray();
			}
		}//CreateOn
		
		/// <summary>
		/// Represents sort for Entity based on Username Property.
		/// </summary>
		public class UsernameSort : SortNode
		{
			/// <summary>
			/// Leaves every flag at its default; CreateNode uses this constructor.
			/// </summary>
			public UsernameSort() { }
			/// <summary>
			/// The three-argument form leaves IsBool at its default, unlike the four-argument form
			/// below.
			/// </summary>
			public UsernameSort(bool nullable, bool wrapped, bool isnamed)
			{ IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
			public UsernameSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{ IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
			/// <summary>
			/// Returns a fresh node with default flags rather than a copy of this node's settings.
			/// </summary>
			public override SortNode CreateNode() { return new UsernameSort(); }
			public override string Name { get { return "Username"; } }
			public override string Property { get { return "Username"; } }
			/// <summary>
			/// Username never links to a further node: the getter always yields null and the setter
			/// discards any value.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
			#region LINQ Overridden Methods
			/// <summary>
			/// Applies this key, then recurses through CurrThenBy so each chained key is added in
			/// chain order. The recursion stops at the first node without a CurrThenBy or when a
			/// step reports failure.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				Append<T>(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Suc is always true here, and next is this node itself, so UpdateQuery continues
				// from this node's CurrThenBy.
				Suc = true; next = this;
				var asc = Asc != null ? Asc.Value : Ascending;
				var pexpr = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// The as-cast expects the Username member to be a string; the key is built the
				// same way as in the other nodes.
				var reS = Expression.Lambda(
					Expression.PropertyOrField(Provider.Accessor == null ? pexpr : Provider.Accessor, "Username"),
						pexpr) as Expression<Func<T, string>>;
				var resC = reS.Compile();

				// Same four-way dispatch as the other sort nodes: the expression tree for
				// queryable sources so the provider can translate it, and the delegate for
				// in-memory ones.
				if (Enum is IOrderedQueryable<T>)
					Enum = asc ? (Enum as IOrderedQueryable<T>).ThenBy(reS) : (Enum as IOrderedQueryable<T>).ThenByDescending(reS);
				else if (Enum is IQueryable<T>)
					Enum = asc ? (Enum as IQueryable<T>).OrderBy(reS) : (Enum as IQueryable<T>).OrderByDescending(reS);
				else if (Enum is IOrderedEnumerable<T>)
					Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy(resC) : (Enum as IOrderedEnumerable<T>).ThenByDescending(resC);
				else
					Enum = asc ? Enum.OrderBy(resC) : Enum.OrderByDescending(resC);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true; next = this;
				var asc = Asc != null ? Asc.Value : Ascending;
				// Overwrites the shared parameter, so any later plain Append on the same Provider
				// reuses p.
				Provider.p = p;
				var reS = Expression.Lambda(
						Expression.PropertyOrField(cac, "Username"), Provider.p) as Expression<Func<T, string>>;
				var resC = reS.Compile();

				if (Enum is IOrderedQueryable<T>)
					Enum = asc ? (Enum as IOrderedQueryable<T>).ThenBy(reS) : (Enum as IOrderedQueryable<T>).ThenByDescending(reS);
				else if (Enum is IQueryable<T>)
					Enum = asc ? (Enum as IQueryable<T>).OrderBy(reS) : (Enum as IQueryable<T>).OrderByDescending(reS);
				else if (Enum is IOrderedEnumerable<T>)
					Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy(resC) : (Enum as IOrderedEnumerable<T>).ThenByDescending(resC);
				else
					Enum = asc ? Enum.OrderBy(resC) : Enum.OrderByDescending(resC);
			}
			#endregion LINQ Overridden Methods
			#region SqLangHooks
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string com = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				// Emits the quoted Username column, schema- and table-qualified unless a join path
				// is active. For example, with a path set, the output is CurrentPath followed by
				// the quoted name and ASC or DESC.
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(com + @"" + rspecs.mapSchema("dbo") + rspecs._elq + @"Users" + rspecs._erq + @"." + rspecs._elq + @"Username" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(com + sqlexpr.CurrentPath + rspecs._elq + @"Username" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}
			#endregion SqLangHooks

			protected override void loadOptions()
			{
				// Lists every User sort but Username; CreateOn takes Username's place in this
				// list.
				var newt = new List<SortNode> {					
					new IDSort(false, false,  false, false),
					new FirstNameSort(true, false, false, false),
					new LastNameSort(true, false, false, false),
					new CreateOnSort(false, false, false, false),
					new IsAnonymousSort(false, false, true, false),
					new IsApprovedSort(false, false, true, false),
					new StatusSort(false, false, false, false),
					new TimeZoneSort(true, true, false, false),
					new LastLoginDateSort(true, true, false, false),
				};
				// Same chain rule as the other nodes: non-top candidates plus at most one
				// current-table sort borrowed from the previous node.
				if (!IsTopChain)//Eliminate self and parent closure
				{
					foreach (SortNode sort in newt)
						sort.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (SortNode snode in PrevBy.ThenBys)
							if (snode is CurrTableSortBase) { newt.Add(snode); break; }
					}
				}
				_thenBys = newt.ToArray();
			}
		}//Username

		/// <summary>
		/// Represents sort for Entity based on IsAnonymous Property.
		/// </summary>
		public class IsAnonymousSort : SortNode
		{
			public IsAnonymousSort() { }
			public IsAnonymousSort(bool nullable, bool wrapped, bool isnamed)
			{ IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
			public IsAnonymousSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{ IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
			/// <summary>
			/// Fresh instance with default flags, so IsBool is not set on nodes made this way even
			/// though the property is boolean.
			/// </summary>
			public override SortNode CreateNode() { return new IsAnonymousSort(); }
			public override string Name { get { return "IsAnonymous"; } }
			public override string Property { get { return "IsAnonymous"; } }
			/// <summary>
			/// No linked next node; chaining happens only through CurrThenBy in UpdateQuery.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
			#region LINQ Overridden Methods
			/// <summary>
			/// Sorts by IsAnonymous, then hands the sequence to the chained follow-up sort, if
			/// there is one.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				Append<T>(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true; next = this;
				var asc = Asc != null ? Asc.Value : Ascending;
				// Uses the shared parameter when one exists, so several keys built on the same
				// Provider refer to the same lambda parameter.
				var pexpr = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// The key is typed Func<T, bool>. With the default comparer, ascending order
				// places false before true.
				var reS = Expression.Lambda(
					Expression.PropertyOrField(Provider.Accessor == null ? pexpr : Provider.Accessor, "IsAnonymous"),
						pexpr) as Expression<Func<T, bool>>;
				var resC = reS.Compile();

				if (Enum is IOrderedQueryable<T>)
					Enum = asc ? (Enum as IOrderedQueryable<T>).ThenBy(reS) : (Enum as IOrderedQueryable<T>).ThenByDescending(reS);
				else if (Enum is IQueryable<T>)
					Enum = asc ? (Enum as IQueryable<T>).OrderBy(reS) : (Enum as IQueryable<T>).OrderByDescending(reS);
				else if (Enum is IOrderedEnumerable<T>)
					Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy(resC) : (Enum as IOrderedEnumerable<T>).ThenByDescending(resC);
				else
					Enum = asc ? Enum.OrderBy(resC) : Enum.OrderByDescending(resC);
			}

			/// <summary>
			/// The parameter and accessor come from the caller, for sorting on an IsAnonymous
			/// reached through another expression.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true; next = this;
				var asc = Asc != null ? Asc.Value : Ascending;
				Provider.p = p;
				var reS = Expression.Lambda(
						Expression.PropertyOrField(cac, "IsAnonymous"), Provider.p) as Expression<Func<T, bool>>;
				var resC = reS.Compile();

				if (Enum is IOrderedQueryable<T>)
					Enum = asc ? (Enum as IOrderedQueryable<T>).ThenBy(reS) : (Enum as IOrderedQueryable<T>).ThenByDescending(reS);
				else if (Enum is IQueryable<T>)
					Enum = asc ? (Enum as IQueryable<T>).OrderBy(reS) : (Enum as IQueryable<T>).OrderByDescending(reS);
				else if (Enum is IOrderedEnumerable<T>)
					Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy(resC) : (Enum as IOrderedEnumerable<T>).ThenByDescending(resC);
				else
					Enum = asc ? Enum.OrderBy(resC) : Enum.OrderByDescending(resC);
			}
			#endregion LINQ Overridden Methods
			#region SqLangHooks
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// The separator is chosen before anything is appended, so the first ORDER BY term
				// has no leading comma.
				string com = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(com + @"" + rspecs.mapSchema("dbo") + rspecs._elq + @"Users" + rspecs._erq + @"." + rspecs._elq + @"IsAnonymous" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(com + sqlexpr.CurrentPath + rspecs._elq + @"IsAnonymous" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}
			#endregion SqLangHooks

			protected override void loadOptions()
			{
				// Lists every User sort but IsAnonymous. IsApproved is created with isbool set,
				// like the IsAnonymous entries in the other lists.
				var newt = new List<SortNode> {					
					new IDSort(false, false,  false, false),
					new FirstNameSort(true, false, false, false),
					new LastNameSort(true, false, false, false),
					new CreateOnSort(false, false, false, false),
					new UsernameSort(false, false, false, false),
					new IsApprovedSort(false, false, true, false),
					new StatusSort(false, false, false, false),
					new TimeZoneSort(true, true, false, false),
					new LastLoginDateSort(true, true, false, false),
				};
				// Entries are flagged non-top only when this node itself is not at the top of its
				// chain.
				if (!IsTopChain)//Eliminate self and parent closure
				{
					foreach (SortNode sort in newt)
						sort.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (SortNode snode in PrevBy.ThenBys)
							if (snode is CurrTableSortBase) { newt.Add(snode); break; }
					}
				}
				// Replaces any earlier option list wholesale.
				_thenBys = newt.ToArray();
			}
		}//IsAnonymous

		/// <summary>
		/// Represents sort for Entity based on IsApproved Property.
		/// </summary>
		public partial class IsApprovedSort : SortNode
		{
			public IsApprovedSort() { }
			public IsApprovedSort(bool nullable, bool wrapped, bool isnamed)
			{ IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
			public IsApprovedSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{ IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
			/// <summary>
			/// Creates a bare IsApproved node with default flags.
			/// </summary>
			public override SortNode CreateNode() { return new IsApprovedSort(); }
			public override string Name { get { return "IsApproved"; } }
			public override string Property { get { return "IsApproved"; } }
			/// <summary>
			/// The getter always returns null and the setter ignores its value, so no node is
			/// linked through Next.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
			#region LINQ Overridden Methods
			/// <summary>
			/// Applies the IsApproved key and follows CurrThenBy only while Suc stays true.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				Append<T>(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true; next = this;
				var asc = Asc != null ? Asc.Value : Ascending;
				var pexpr = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// Builds the bool key from the accessor, or from the parameter when no accessor is
				// set.
				var reS = Expression.Lambda(
					Expression.PropertyOrField(Provider.Accessor == null ? pexpr : Provider.Accessor, "IsApproved"),
						pexpr) as Expression<Func<T, bool>>;
				var resC = reS.Compile();

				if (Enum is IOrderedQueryable<T>)
					Enum = asc ? (Enum as IOrderedQueryable<T>).ThenBy(reS) : (Enum as IOrderedQueryable<T>).ThenByDescending(reS);
				else if (Enum is IQueryable<T>)
					Enum = asc ? (Enum as IQueryable<T>).OrderBy(reS) : (Enum as IQueryable<T>).OrderByDescending(reS);
				else if (Enum is IOrderedEnumerable<T>)
					Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy(resC) : (Enum as IOrderedEnumerable<T>).ThenByDescending(resC);
				else
					Enum = asc ? Enum.OrderBy(resC) : Enum.OrderByDescending(resC);
			}

			/// <summary>
			/// Sets the shared parameter before building the lambda, so the lambda and later Append
			/// calls use the same p.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true; next = this;
				var asc = Asc != null ? Asc.Value : Ascending;
				Provider.p = p;
				var reS = Expression.Lambda(
						Expression.PropertyOrField(cac, "IsApproved"), Provider.p) as Expression<Func<T, bool>>;
				var resC = reS.Compile();

				if (Enum is IOrderedQueryable<T>)
					Enum = asc ? (Enum as IOrderedQueryable<T>).ThenBy(reS) : (Enum as IOrderedQueryable<T>).ThenByDescending(reS);
				else if (Enum is IQueryable<T>)
					Enum = asc ? (Enum as IQueryable<T>).OrderBy(reS) : (Enum as IQueryable<T>).OrderByDescending(reS);
				else if (Enum is IOrderedEnumerable<T>)
					Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy(resC) : (Enum as IOrderedEnumerable<T>).ThenByDescending(resC);
				else
					Enum = asc ? Enum.OrderBy(resC) : Enum.OrderByDescending(resC);
			}
			#endregion LINQ Overridden Methods
		}//IsApproved
		#endregion Public_Sorting_Classes
	}//UserRepoBase
}
