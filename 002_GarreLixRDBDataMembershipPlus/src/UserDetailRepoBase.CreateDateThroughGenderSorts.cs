/*
 * Orders UserDetails data by one column at a time, either in LINQ or as SQL. Each column sort
 * appends its key to a sequence: queryables get an expression tree and in-memory sequences get a
 * compiled delegate. It can also write a quoted column and direction into a SQL ORDER BY buffer.
 * UpdateQuery applies a node's own key, then hands the sequence to the node's selected CurrThenBy,
 * so a chain of picks becomes OrderBy followed by ThenBy calls. The parameter-taking Append
 * overload stores its parameter in Provider.p, and the other overload reuses Provider.p, so the
 * two overloads share that state. loadOptions fills _thenBys with the sorts a user may pick next.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserDetailRepoBase : 
		GarreLix.RDB.Data.MembershipPlus.IJointSet
		
		
	{
		#region IDSort
		public partial class IDSort: SortNode
		{		
			#region SortNode Methods
			/// <summary>
			/// Builds the follow-up choices for an ID sort: every other UserDetails column sort
			/// except ID, then the two reference sorts. For a node below the top of the chain, it
			/// marks each choice as not top-chain and may reuse one node from the previous level.
			/// </summary>
			protected override void loadOptions()
			{
				// The four flags are nullable, null-wrapped, bool and item-named. For example,
				// BirthDateSort(true, true, false, false) is nullable and null-wrapped, while
				// CreateDateSort and the key columns pass all false.
				List<SortNode> options = new List<SortNode>(new SortNode[] {
					new UserDetailRepoBase.CreateDateSort(false, false, false, false),
					new UserDetailRepoBase.BirthDateSort(true, true, false, false),
					new UserDetailRepoBase.GenderSort(true, false, false, false),
					new UserDetailRepoBase.LastModifiedSort(true, true, false, false),
					new UserDetailRepoBase.PhotoLastModifiedSort(true, true, false, false),
					new UserDetailRepoBase.PhotoMimeSort(true, false, false, false),
					new UserDetailRepoBase.WebsiteUrlSort(true, false, false, false),
					new UserDetailRepoBase.ApplicationIDSort(false, false, false, false),
					new UserDetailRepoBase.UserIDSort(false, false, false, false)
				});
				// The reference sorts are added after the column sorts, so they always sit at the
				// end of the option array, before any node copied from PrevBy.
				options.AddRange(new SortNode[] {						
						new UserDetailRepoBase.Application_RefSort(false, false, false),
						new UserDetailRepoBase.UserRefSort(false, false, false)});
				// A top-chain node keeps fresh options only; nested levels also need the flag
				// cleared on every option.
				if (!IsTopChain)
				{ 
					foreach (SortNode o in options) {
						SortNode node = o;
						node.IsTopChain = false;
					}
					// With no PrevBy nothing is copied; the loop breaks at the first
					// CurrTableSortBase, so at most one extra node is appended.
					if (PrevBy != null)
					{
						foreach (SortNode s in PrevBy.ThenBys)
						{
							SortNode node = s;
							// The as-cast yields null for any other node type, so this works as a
							// type test without throwing.
							if (node as CurrTableSortBase != null)
							{
								options.Add(node);
								break;
							}
						}		
					}
				}		
		
				// Replaces the whole option array on each call rather than merging with earlier
				// contents.
				_thenBys = options.ToArray();
			}
			#endregion	
		}
		#endregion
		
		#region CreateDateSort
		/// <summary>
		/// Sorts UserDetails rows by the non-nullable DateTime CreateDate column, in LINQ or SQL.
		/// </summary>
		public class CreateDateSort: SortNode
		{
			#region CreateDateSort Constructors
			/// <summary>
			/// Used by CreateNode; every flag stays at whatever the base constructor sets.
			/// </summary>
			public CreateDateSort(): base()
			{			
			}
			
			/// <summary>
			/// This overload leaves IsBool at its base value; only the four-argument overload sets
			/// it.
			/// </summary>
			public CreateDateSort(bool nullable, bool wrapped, bool isnamed): base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			
			public CreateDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion
			
			#region CreateDateSort Methods
			/// <summary>
			/// Returns a new node with default flags; the flags and ThenBy selection of this
			/// instance are not carried over.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new UserDetailRepoBase.CreateDateSort();
			}
			#endregion
			
			#region SortNode Private Properties
			/// <summary>
			/// Name and Property both return "CreateDate", but the expression and SQL code below
			/// use their own literal column name, so changing these getters does not change the
			/// sort key.
			/// </summary>
			public override string Name
			{
				get { return "CreateDate"; }
			}

			public override string Property
			{
				get { return "CreateDate"; }
			}
			
			/// <summary>
			/// A column sort is a leaf: Next always reads null and assignments are discarded, so
			/// chaining goes only through CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
			#endregion
						
			
			#region SortNode Public Methods
			/// <summary>
			/// Append sets next to this node, so the check reads this node's own CurrThenBy. The
			/// recursive call overwrites Suc, so the caller sees the outcome of the last node in
			/// the chain. If Suc is false, the chain stops.
			/// </summary>
			public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			/// <summary>
			/// Passing null for Asc makes the node use its own Ascending property.
			/// </summary>
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{		
				Append(ref Enum, null, out next, out Suc);
			}			

			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{		
				// Suc is set to true before any work, so a failure shows up as an exception rather
				// than a false flag. For example, PropertyOrField throws if the type lacks
				// CreateDate, and a null cast result makes Compile throw.
				Suc = true;
				next = this;
				
				// An explicit Asc overrides Ascending for this call only; ToSql still reads
				// Ascending.
				bool asc = (Asc == null) ? Ascending : (bool)Asc;	
			
				// Reuses the parameter stored by the other Append overload so that
				// Provider.Accessor, built over that parameter, stays bound. Otherwise it creates
				// a fresh parameter named "d" of type T.
				var d = (Provider.p == null) ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;				

				// Without an accessor the key is d.CreateDate; with one, CreateDate is read from
				// the accessor expression, while the lambda still takes d. The as-cast gives null
				// unless the body is DateTime and d is of type T.
				var exp = ((Provider.Accessor == null) ? 
					  System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(d, "CreateDate"), d)
					 : System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "CreateDate"), d))
					 as System.Linq.Expressions.Expression<Func<T, System.DateTime>>;
			
				// The delegate is used only by the two in-memory branches, but it is compiled on
				// every call.
				var comp = exp.Compile();				

				// Branch order matters because IOrderedQueryable<T> is also an IQueryable<T>.
				// Testing it first makes an already-ordered query get ThenBy, keeping earlier keys
				// primary. For example, a query ordered by ID with CreateDate ascending becomes
				// OrderBy(ID).ThenBy(CreateDate).
				if (Enum is System.Linq.IOrderedQueryable<T>)
				{
					if (asc)
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
					else
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
				} 			
				else if (Enum is System.Linq.IQueryable<T>) {
					// An unordered queryable gets OrderBy with the expression tree, so the query
					// provider translates the key instead of running the delegate.
					if (asc)
						Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
					else
						Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
				} 			
				else if (Enum is System.Linq.IOrderedEnumerable<T>)
				{ 
					// An already-ordered in-memory sequence keeps its earlier keys and adds
					// CreateDate as a tie-breaker through the compiled delegate.
					if (asc)
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(comp);
					else 	
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(comp);
				} 
				else
				{
					// Any other sequence starts a new ordering, making CreateDate the primary key.
					if (asc)
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(comp);
					else 	
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(comp);
				}		
			}
			
			/// <summary>
			/// Builds the key from a caller-supplied parameter p and access expression cac instead
			/// of Provider.Accessor. It then applies the same four-way branch as the other
			/// overload.
			/// </summary>
			public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{		
				Suc = true;
				next = this;
				
				bool asc = (Asc == null) ? Ascending : (bool)Asc;	
			
				// Stores p on the shared provider, so later calls to the other Append overload
				// build their lambdas over this same parameter.
				Provider.p = p;			

				// cac must be an expression over p whose CreateDate member is DateTime, or the
				// cast yields null and Compile throws.
				var exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "CreateDate"), p)
					 as System.Linq.Expressions.Expression<Func<T, System.DateTime>>;
			
				var comp = exp.Compile();				

				if (Enum is System.Linq.IOrderedQueryable<T>)
				{
					if (asc)
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
					else
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
				} 			
				else if (Enum is System.Linq.IQueryable<T>) {
					if (asc)
						Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
					else
						Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
				} 			
				else if (Enum is System.Linq.IOrderedEnumerable<T>)
				{ 
					if (asc)
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(comp);
					else 	
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(comp);
				} 
				else
				{
					if (asc)
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(comp);
					else 	
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(comp);
				}		
			}
			
			/// <summary>
			/// Adds this column to the ORDER BY text and ignores any Asc override, using only
			/// Ascending. The column is schema- and table-qualified unless a path is already
			/// appended, in which case CurrentPath is the prefix. Quoting uses the _elq and _erq
			/// delimiters from rspecs.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{ 			
				// A separator is added only when the buffer already holds a key. For example,
				// after "A ASC" this appends ", ... CreateDate DESC", while the first key gets no
				// leading comma.
				var comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
			
				// The schema name comes from rspecs.mapSchema("dbo"), so the dialect decides the
				// final schema text.
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UserDetails"+rspecs._erq+"."+rspecs._elq+"CreateDate"+rspecs._erq+" "+((Ascending) ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq+"CreateDate"+rspecs._erq+" "+((Ascending) ? "ASC" : "DESC"));
			}
			#endregion
			
			#region SortNode Methods
			/// <summary>
			/// Same pattern as the ID sort's options, except CreateDate is left out and ID is
			/// offered instead.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> options = new List<SortNode>(new SortNode[] {
					new UserDetailRepoBase.IDSort(false, false, false, false),
					new UserDetailRepoBase.BirthDateSort(true, true, false, false),
					new UserDetailRepoBase.GenderSort(true, false, false, false),
					new UserDetailRepoBase.LastModifiedSort(true, true, false, false),
					new UserDetailRepoBase.PhotoLastModifiedSort(true, true, false, false),
					new UserDetailRepoBase.PhotoMimeSort(true, false, false, false),
					new UserDetailRepoBase.WebsiteUrlSort(true, false, false, false),
					new UserDetailRepoBase.ApplicationIDSort(false, false, false, false),
					new UserDetailRepoBase.UserIDSort(false, false, false, false)
				});
				options.AddRange(new SortNode[] {						
						new UserDetailRepoBase.Application_RefSort(false, false, false),
						new UserDetailRepoBase.UserRefSort(false, false, false)});
				if (!IsTopChain)
				{ 
					foreach (SortNode o in options) {
						SortNode node = o;
						node.IsTopChain = false;
					}
					if (PrevBy != null)
					{
						foreach (SortNode s in PrevBy.ThenBys)
						{
							SortNode node = s;
							if (node as CurrTableSortBase != null)
							{
								options.Add(node);
								break;
							}
						}		
					}
				}		
		
				_thenBys = options.ToArray();
			}
			#endregion	
		}		
		#endregion
		
		#region BirthDateSort
		/// <summary>
		/// Sorts by BirthDate, typed DateTime?, so the lambda and cast below use a nullable key;
		/// the steps otherwise match CreateDateSort.
		/// </summary>
		public class BirthDateSort: SortNode
		{
			#region BirthDateSort Constructors
			public BirthDateSort(): base()
			{			
			}
			
			public BirthDateSort(bool nullable, bool wrapped, bool isnamed): base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			
			public BirthDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion
			
			#region BirthDateSort Methods
			public override SortNode CreateNode()
			{
				return new UserDetailRepoBase.BirthDateSort();
			}
			#endregion
			
			#region SortNode Private Properties
			public override string Name
			{
				get { return "BirthDate"; }
			}

			public override string Property
			{
				get { return "BirthDate"; }
			}
			
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
			#endregion
						
			
			#region SortNode Public Methods
			public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{		
				Append(ref Enum, null, out next, out Suc);
			}			

			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{		
				Suc = true;
				next = this;
				
				bool asc = (Asc == null) ? Ascending : (bool)Asc;	
			
				var d = (Provider.p == null) ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;				

				// The cast targets Func<T, DateTime?>; if T's BirthDate is a non-nullable
				// DateTime, the cast yields null and Compile throws.
				var exp = ((Provider.Accessor == null) ? 
					  System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(d, "BirthDate"), d)
					 : System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "BirthDate"), d))
					 as System.Linq.Expressions.Expression<Func<T, System.DateTime?>>;
			
				var comp = exp.Compile();				

				if (Enum is System.Linq.IOrderedQueryable<T>)
				{
					if (asc)
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
					else
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
				} 			
				else if (Enum is System.Linq.IQueryable<T>) {
					if (asc)
						Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
					else
						Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
				} 			
				else if (Enum is System.Linq.IOrderedEnumerable<T>)
				{ 
					// In memory, Comparer<DateTime?>.Default ranks null below every date, so rows
					// without a birth date come first ascending and last descending.
					if (asc)
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(comp);
					else 	
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(comp);
				} 
				else
				{
					if (asc)
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(comp);
					else 	
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(comp);
				}		
			}
			
			/// <summary>
			/// Same as the CreateDate overload: it stores p in Provider.p and reads BirthDate from
			/// cac.
			/// </summary>
			public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{		
				Suc = true;
				next = this;
				
				bool asc = (Asc == null) ? Ascending : (bool)Asc;	
			
				Provider.p = p;			

				var exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "BirthDate"), p)
					 as System.Linq.Expressions.Expression<Func<T, System.DateTime?>>;
			
				var comp = exp.Compile();				

				if (Enum is System.Linq.IOrderedQueryable<T>)
				{
					if (asc)
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
					else
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
				} 			
				else if (Enum is System.Linq.IQueryable<T>) {
					if (asc)
						Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
					else
						Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
				} 			
				else if (Enum is System.Linq.IOrderedEnumerable<T>)
				{ 
					if (asc)
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(comp);
					else 	
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(comp);
				} 
				else
				{
					if (asc)
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(comp);
					else 	
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(comp);
				}		
			}
			
			/// <summary>
			/// Writes BirthDate with the same separator and qualification rules as
			/// CreateDateSort.ToSql.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{ 			
				var comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
			
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UserDetails"+rspecs._erq+"."+rspecs._elq+"BirthDate"+rspecs._erq+" "+((Ascending) ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq+"BirthDate"+rspecs._erq+" "+((Ascending) ? "ASC" : "DESC"));
			}
			#endregion
			
			#region SortNode Methods
			/// <summary>
			/// Offers every UserDetails column except BirthDate, then the reference sorts.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> options = new List<SortNode>(new SortNode[] {
					new UserDetailRepoBase.IDSort(false, false, false, false),
					new UserDetailRepoBase.CreateDateSort(false, false, false, false),
					new UserDetailRepoBase.GenderSort(true, false, false, false),
					new UserDetailRepoBase.LastModifiedSort(true, true, false, false),
					new UserDetailRepoBase.PhotoLastModifiedSort(true, true, false, false),
					new UserDetailRepoBase.PhotoMimeSort(true, false, false, false),
					new UserDetailRepoBase.WebsiteUrlSort(true, false, false, false),
					new UserDetailRepoBase.ApplicationIDSort(false, false, false, false),
					new UserDetailRepoBase.UserIDSort(false, false, false, false)
				});
				options.AddRange(new SortNode[] {						
						new UserDetailRepoBase.Application_RefSort(false, false, false),
						new UserDetailRepoBase.UserRefSort(false, false, false)});
				if (!IsTopChain)
				{ 
					foreach (SortNode o in options) {
						SortNode node = o;
						node.IsTopChain = false;
					}
					if (PrevBy != null)
					{
						foreach (SortNode s in PrevBy.ThenBys)
						{
							SortNode node = s;
							if (node as CurrTableSortBase != null)
							{
								options.Add(node);
								break;
							}
						}		
					}
				}		
		
				_thenBys = options.ToArray();
			}
			#endregion	
		}		
		#endregion
		
		#region GenderSort
		/// <summary>
		/// Sorts by the string Gender column; the key type in the casts below is String.
		/// </summary>
		public class GenderSort: SortNode
		{
			#region GenderSort Constructors
			public GenderSort(): base()
			{			
			}
			
			public GenderSort(bool nullable, bool wrapped, bool isnamed): base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			
			public GenderSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion
			
			#region GenderSort Methods
			public override SortNode CreateNode()
			{
				return new UserDetailRepoBase.GenderSort();
			}
			#endregion
			
			#region SortNode Private Properties
			public override string Name
			{
				get { return "Gender"; }
			}

			public override string Property
			{
				get { return "Gender"; }
			}
			
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
			#endregion
						
			
			#region SortNode Public Methods
			public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{		
				Append(ref Enum, null, out next, out Suc);
			}			

			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{		
				Suc = true;
				next = this;
				
				bool asc = (Asc == null) ? Ascending : (bool)Asc;	
			
				var d = (Provider.p == null) ? System.Linq.Expressions.Expression.Parameter(typeof(T), "d") : Provider.p;				

				// A Gender member of any type other than string makes the cast return null.
				var exp = ((Provider.Accessor == null) ? 
					  System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(d, "Gender"), d)
					 : System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "Gender"), d))
					 as System.Linq.Expressions.Expression<Func<T, System.String>>;
			
				var comp = exp.Compile();				

				if (Enum is System.Linq.IOrderedQueryable<T>)
				{
					if (asc)
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
					else
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
				} 			
				else if (Enum is System.Linq.IQueryable<T>) {
					if (asc)
						Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
					else
						Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
				} 			
				else if (Enum is System.Linq.IOrderedEnumerable<T>)
				{ 
					// In memory, ordering uses Comparer<string>.Default, which compares by the
					// current culture and puts null strings first when ascending.
					if (asc)
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(comp);
					else 	
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(comp);
				} 
				else
				{
					if (asc)
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(comp);
					else 	
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(comp);
				}		
			}
			
			public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{		
				Suc = true;
				next = this;
				
				bool asc = (Asc == null) ? Ascending : (bool)Asc;	
			
				Provider.p = p;			

				// Reads Gender from cac over the caller's parameter p, after storing p in
				// Provider.p.
				var exp = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "Gender"), p)
					 as System.Linq.Expressions.Expression<Func<T, System.String>>;
			
				var comp = exp.Compile();				

				if (Enum is System.Linq.IOrderedQueryable<T>)
				{
					if (asc)
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(exp);
					else
						Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(exp);
				} 			
				else if (Enum is System.Linq.IQueryable<T>) {
					if (asc)
						Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(exp);
					else
						Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(exp);
				} 			
				else if (Enum is System.Linq.IOrderedEnumerable<T>)
				{ 
					if (asc)
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(comp);
					else 	
						Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(comp);
				} 
				else
				{
					if (asc)
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(comp);
					else 	
						Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(comp);
				}		
			}
			
			/// <summary>
			/// Appends the Gender column with direction taken from Ascending only.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{ 			
				var comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
			
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UserDetails"+rspecs._erq+"."+rspecs._elq+"Gender"+rspecs._erq+" "+((Ascending) ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq+"Gender"+rspecs._erq+" "+((Ascending) ? "ASC" : "DESC"));
			}
			#endregion
			
			#region SortNode Methods
			/// <summary>
			/// Offers every UserDetails column except Gender, then the reference sorts.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> options = new List<SortNode>(new SortNode[] {
					new UserDetailRepoBase.IDSort(false, false, false, false),
					new UserDetailRepoBase.CreateDateSort(false, false, false, false),
					new UserDetailRepoBase.BirthDateSort(true, true, false, false),
					new UserDetailRepoBase.LastModifiedSort(true, true, false, false),
					new UserDetailRepoBase.PhotoLastModifiedSort(true, true, false, false),
					new UserDetailRepoBase.PhotoMimeSort(true, false, false, false),
					new UserDetailRepoBase.WebsiteUrlSort(true, false, false, false),
					new UserDetailRepoBase.ApplicationIDSort(false, false, false, false),
					new UserDetailRepoBase.UserIDSort(false, false, false, false)
				});
				options.AddRange(new SortNode[] {						
						new UserDetailRepoBase.Application_RefSort(false, false, false),
						new UserDetailRepoBase.UserRefSort(false, false, false)});
				if (!IsTopChain)
				{ 
					foreach (SortNode o in options) {
						SortNode node = o;
						node.IsTopChain = false;
					}
					if (PrevBy != null)
					{
						foreach (SortNode s in PrevBy.ThenBys)
						{
							SortNode node = s;
							if (node as CurrTableSortBase != null)
							{
								options.Add(node);
								break;
							}
						}		
					}
				}		
		
				_thenBys = options.ToArray();
			}
			#endregion	
		}		
		#endregion
		
		#region LastModifiedSort
		public partial class LastModifiedSort: SortNode
		{
			#region LastModifiedSort Constructors
			/// <summary>
			/// Sorts by LastModified; it appears in option lists as nullable and null-wrapped.
			/// </summary>
			public LastModifiedSort(): base()
			{			
			}
			
			public LastModifiedSort(bool nullable, bool wrapped, bool isnamed): base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			
			public LastModifiedSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion
			
			#region LastModifiedSort Methods
			/// <summary>
			/// Like the other column sorts, returns a fresh node with default flags.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new UserDetailRepoBase.LastModifiedSort();
			}
			#endregion
			
			#region SortNode Private Properties
			public override string Name
			{
				get { return "LastModified"; }
			}

			public override string Property
			{
				get { return "LastModified"; }
			}
			
			/// <summary>
			/// Always reads null and discards assignments, so LastModified is a leaf in the chain.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
			#endregion
						
			
			#region SortNode Public Methods
			/// <summary>
			/// Applies the LastModified key through the two-out Append overload. If that succeeds
			/// and this node has a CurrThenBy, it continues the chain there.
			/// </summary>
			public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			#endregion
		}
		#endregion
	}
}
