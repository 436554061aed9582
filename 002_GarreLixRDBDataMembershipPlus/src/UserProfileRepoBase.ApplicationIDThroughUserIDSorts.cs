/*
 * Sorts UserProfiles rows by the ValueMimeType, ApplicationID, TypeID and UserID columns, and
 * declares an Application_Ref reference sort node. Each column node can either reorder an
 * in-memory or queryable sequence through LINQ, or write its column into the ORDER BY text held in
 * a SqlQueryExpr. UpdateQuery applies a node and then follows CurrThenBy for as long as Suc stays
 * true. loadOptions fills _thenBys with the nodes allowed to follow the current one. Provider.p
 * and Provider.Accessor are shared with the lambda builders, and the Append overload that takes an
 * explicit parameter writes Provider.p, which later Append calls then reuse.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserProfileRepoBase : IJointSet
	{
		 public partial class ValueMimeTypeSort : SortNode {
			
				/// <summary>
				/// Writes this node's own Ascending flag, never an override, so a direction passed
				/// to Append has no effect on the SQL text.
				/// </summary>
				public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
					// The separator is added only when a column is already present, e.g. an empty
					// OrderExpr gets "" and "X ASC" gets ", ", so the first column never starts
					// with a comma.
					string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
					// With no join path appended, the column is qualified by the mapped "dbo"
					// schema and the UserProfiles table wrapped in the spec's quote strings;
					// otherwise CurrentPath takes the place of that qualifier.
					if(!sqlexpr.PathAppended)
					   sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfiles" + rspecs._erq + "." + rspecs._elq + "ValueMimeType" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
					else
					   sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ValueMimeType" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
		
				/// <summary>
				/// Builds the follow-up candidates, in array order: the other column sorts of this
				/// table (never this column itself), then the three reference sorts.
				/// </summary>
				protected override void loadOptions()
				{
					List<SortNode> th = new List<SortNode>(new SortNode[]{
									new IDSort(false, false, false, false),
									new PropNameSort(false, false, false, false),
									new LastAccessTimeSort(true, true, false, false),
									new LastUpdateTimeSort(true, true, false, false),
									new ApplicationIDSort(false, false, false, false),
									new TypeIDSort(false, false, false, false),
									new UserIDSort(true, false, false, false)
								 });
					// Reference sorts use the three-flag constructor; for Application_RefSort that
					// also sets IsEntityAccess and clears IsTopChain.
					th.AddRange(new SortNode[]{
									new Application_RefSort(false, false, false),
									new UserProfileTypeRefSort(false, false, false),
									new UserRefSort(true, false, false)
								 });
					// Below the top of the chain every candidate is marked non-top as well, and
					// the first CurrTableSortBase entry found in the previous node's ThenBys is
					// appended. The break keeps that to at most one extra entry.
					if(!IsTopChain)
					{
						foreach(var tx in th)
							tx.IsTopChain = false;
						if(PrevBy != null)
						{
							foreach(var tx in this.PrevBy.ThenBys)
								if(tx is CurrTableSortBase)
								{
									th.Add(tx);
									break;
								}
						}
					}
					// The extra entry from PrevBy, if any, is always last, because it is added
					// after the fixed list.
					_thenBys = th.ToArray();
				}
			}
		 /// <summary>
		 /// Leaf sort on the string ApplicationID member; it has no Next of its own and hands off
		 /// to CurrThenBy.
		 /// </summary>
		 public class ApplicationIDSort : SortNode {
			
				/// <summary>
				/// Used by CreateNode; all flags keep their defaults.
				/// </summary>
				public ApplicationIDSort()
				{
				
				}
			
				/// <summary>
				/// Sets nullability, null-wrapping and naming, and leaves IsBool at its default.
				/// </summary>
				public ApplicationIDSort(bool nullable, bool wrapped, bool isnamed)
				{
					IsNullable = nullable;
					IsNullWrapped = wrapped;
					IsItemNamed = isnamed;
				}
			
				/// <summary>
				/// Same as the three-flag form, plus IsBool; loadOptions uses this form for every
				/// column sort.
				/// </summary>
				public ApplicationIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				{
					IsNullable = nullable;
					IsNullWrapped = wrapped;
					IsBool = isbool;
					IsItemNamed = isnamed;
				}
			
				/// <summary>
				/// Returns a fresh node, so no flags or direction are carried over from this
				/// instance.
				/// </summary>
				public override SortNode CreateNode()
				{
					return new ApplicationIDSort();
				}
			
				public override string Name
				{
					get
					{
						return "ApplicationID";
					}
				}
			
				public override string Property
				{
					get
					{
						return "ApplicationID";
					}
				}
			
				/// <summary>
				/// Always null, and assignments are dropped, so chaining can't go through Next on
				/// this node.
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
				/// Append always returns this node as c, so the recursion walks this node's
				/// CurrThenBy chain and stops at the first null link or failed step.
				/// </summary>
				public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
				{
					SortNode c;
					Append<T>(ref Enum, out c, out Suc);
					if( c.CurrThenBy != null && Suc )
						c.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
				}
				
				/// <summary>
				/// A null Asc means the node's own Ascending decides the direction.
				/// </summary>
				public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
				{
					Append<T>(ref Enum, null, out next, out Suc);
				}
			
				/// <summary>
				/// Builds the key selector d =&gt; d.ApplicationID, or reads ApplicationID off
				/// Provider.Accessor while keeping d as the lambda parameter. The "as" cast to
				/// Expression&lt;Func&lt;T,string&gt;&gt; needs the member to be typed string.
				/// </summary>
				public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true;
					next = this;
					// An explicit Asc wins, e.g. Asc=false on a node with Ascending=true sorts
					// descending.
					var Ascending = Asc != null ? (bool)Asc : this.Ascending;
					Expression<Func<T, string>> eX;
					// Reusing Provider.p matters when Accessor was built over that parameter; a
					// fresh "d" would leave the accessor's parameter unbound in the lambda.
					ParameterExpression d = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : (ParameterExpression)Provider.p;
					Func<T, string> cs;
					eX = Provider.Accessor == null ? Expression.Lambda(Expression.PropertyOrField(d, "ApplicationID"), d) as Expression<Func<T, string>> : Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ApplicationID"), d) as Expression<Func<T, string>>;
					// The compiled delegate serves only the in-memory branches; queryable sources
					// get the expression tree so a provider can translate it.
					cs = eX.Compile();
					// Ordered types are tested before their unordered base types, so an existing
					// ordering gets ThenBy and earlier keys stay primary. A plain sequence is
					// ordered from scratch.
					if(Enum is IOrderedQueryable<T>)
						Enum = Ascending
						? Queryable.ThenBy(Enum as IOrderedQueryable<T>, eX)
						: Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, eX);
					else if(Enum is IQueryable<T>)
						Enum = Ascending
						? Queryable.OrderBy(Enum as IQueryable<T>, eX)
						: Queryable.OrderByDescending(Enum as IQueryable<T>, eX);
					else if(Enum is IOrderedEnumerable<T>)
						Enum = Ascending
						? Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, cs)
						: Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, cs);
					else
						Enum = Ascending
						? Enumerable.OrderBy(Enum, cs)
						: Enumerable.OrderByDescending(Enum, cs);
				}
				
				/// <summary>
				/// Keys on cac.ApplicationID with p as the lambda parameter, and stores p in
				/// Provider.p so later parameterless Append calls build over the same parameter.
				/// </summary>
				public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true;
					next = this;
					var Ascending = Asc != null ? (bool)Asc : this.Ascending;
					Provider.p = p;
					var eX = Expression.Lambda(Expression.PropertyOrField(cac, "ApplicationID"), p) as Expression<Func<T, string>>;
					var cs = eX.Compile();
					if(Enum is IOrderedQueryable<T>)
						Enum = Ascending
						? Queryable.ThenBy(Enum as IOrderedQueryable<T>, eX)
						: Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, eX);
					else if(Enum is IQueryable<T>)
						Enum = Ascending
						? Queryable.OrderBy(Enum as IQueryable<T>, eX)
						: Queryable.OrderByDescending(Enum as IQueryable<T>, eX);
					else if(Enum is IOrderedEnumerable<T>)
						Enum = Ascending
						? Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, cs)
						: Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, cs);
					else
						Enum = Ascending
						? Enumerable.OrderBy(Enum, cs)
						: Enumerable.OrderByDescending(Enum, cs);
				}
				
				/// <summary>
				/// Same ORDER BY construction as the ValueMimeType sort, for the ApplicationID
				/// column, again using this.Ascending only.
				/// </summary>
				public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
					string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
					if(!sqlexpr.PathAppended)
					   sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfiles" + rspecs._erq + "." + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
					else
					   sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
		
				/// <summary>
				/// Candidate list leaves out ApplicationIDSort itself; the ValueMimeType and UserID
				/// sorts are created as nullable.
				/// </summary>
				protected override void loadOptions()
				{
					List<SortNode> th = new List<SortNode>(new SortNode[]{
									new IDSort(false, false, false, false),
									new PropNameSort(false, false, false, false),
									new LastAccessTimeSort(true, true, false, false),
									new LastUpdateTimeSort(true, true, false, false),
									new ValueMimeTypeSort(true, false, false, false),
									new TypeIDSort(false, false, false, false),
									new UserIDSort(true, false, false, false)
								 });
					th.AddRange(new SortNode[]{
									new Application_RefSort(false, false, false),
									new UserProfileTypeRefSort(false, false, false),
									new UserRefSort(true, false, false)
								 });
					if(!IsTopChain)
					{
						foreach(var tx in th)
							tx.IsTopChain = false;
						if(PrevBy != null)
						{
							foreach(var tx in this.PrevBy.ThenBys)
								if(tx is CurrTableSortBase)
								{
									th.Add(tx);
									break;
								}
						}
					}
					_thenBys = th.ToArray();
				}
			}
		 /// <summary>
		 /// Leaf sort on the TypeID member, keyed as int, not string like the other columns here.
		 /// </summary>
		 public class TypeIDSort : SortNode {
			
				/// <summary>
				/// Used by CreateNode; flags keep their defaults.
				/// </summary>
				public TypeIDSort()
				{
				
				}
			
				public TypeIDSort(bool nullable, bool wrapped, bool isnamed)
				{
					IsNullable = nullable;
					IsNullWrapped = wrapped;
					IsItemNamed = isnamed;
				}
			
				/// <summary>
				/// Four-flag form used for TypeIDSort in every loadOptions list shown, always with
				/// all flags false.
				/// </summary>
				public TypeIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				{
					IsNullable = nullable;
					IsNullWrapped = wrapped;
					IsBool = isbool;
					IsItemNamed = isnamed;
				}
			
				public override SortNode CreateNode()
				{
					return new TypeIDSort();
				}
			
				public override string Name
				{
					get
					{
						return "TypeID";
					}
				}
			
				public override string Property
				{
					get
					{
						return "TypeID";
					}
				}
			
				/// <summary>
				/// Always null and ignores assignments; chaining uses CurrThenBy.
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
				/// Applies this sort, then follows CurrThenBy until it is null or Suc turns false.
				/// </summary>
				public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
				{
					SortNode c;
					Append<T>(ref Enum, out c, out Suc);
					if( c.CurrThenBy != null && Suc )
						c.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
				}
				
				public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
				{
					Append<T>(ref Enum, null, out next, out Suc);
				}
			
				/// <summary>
				/// The "as" cast to Expression&lt;Func&lt;T,int&gt;&gt; needs TypeID to be typed
				/// int; Provider.Accessor, when set, is the object TypeID is read from.
				/// </summary>
				public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true;
					next = this;
					var Ascending = Asc != null ? (bool)Asc : this.Ascending;
					Expression<Func<T, int>> eX;
					ParameterExpression d = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : (ParameterExpression)Provider.p;
					Func<T, int> cs;
					eX = Provider.Accessor == null ? Expression.Lambda(Expression.PropertyOrField(d, "TypeID"), d) as Expression<Func<T, int>> : Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "TypeID"), d) as Expression<Func<T, int>>;
					cs = eX.Compile();
					// IOrderedQueryable is checked before IQueryable and IOrderedEnumerable before
					// the plain case, so prior ordering is refined rather than replaced.
					if(Enum is IOrderedQueryable<T>)
						Enum = Ascending
						? Queryable.ThenBy(Enum as IOrderedQueryable<T>, eX)
						: Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, eX);
					else if(Enum is IQueryable<T>)
						Enum = Ascending
						? Queryable.OrderBy(Enum as IQueryable<T>, eX)
						: Queryable.OrderByDescending(Enum as IQueryable<T>, eX);
					else if(Enum is IOrderedEnumerable<T>)
						Enum = Ascending
						? Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, cs)
						: Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, cs);
					else
						Enum = Ascending
						? Enumerable.OrderBy(Enum, cs)
						: Enumerable.OrderByDescending(Enum, cs);
				}
				
				/// <summary>
				/// Writes p into Provider.p, which changes the parameter used by later
				/// parameterless Append calls on any node sharing Provider.
				/// </summary>
				public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true;
					next = this;
					var Ascending = Asc != null ? (bool)Asc : this.Ascending;
					Provider.p = p;
					var eX = Expression.Lambda(Expression.PropertyOrField(cac, "TypeID"), p) as Expression<Func<T, int>>;
					var cs = eX.Compile();
					if(Enum is IOrderedQueryable<T>)
						Enum = Ascending
						? Queryable.ThenBy(Enum as IOrderedQueryable<T>, eX)
						: Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, eX);
					else if(Enum is IQueryable<T>)
						Enum = Ascending
						? Queryable.OrderBy(Enum as IQueryable<T>, eX)
						: Queryable.OrderByDescending(Enum as IQueryable<T>, eX);
					else if(Enum is IOrderedEnumerable<T>)
						Enum = Ascending
						? Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, cs)
						: Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, cs);
					else
						Enum = Ascending
						? Enumerable.OrderBy(Enum, cs)
						: Enumerable.OrderByDescending(Enum, cs);
				}
				
				/// <summary>
				/// Adds the TypeID column to ORDER BY, prefixed by a comma only when OrderExpr
				/// already has text.
				/// </summary>
				public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
					string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
					if(!sqlexpr.PathAppended)
					   sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfiles" + rspecs._erq + "." + rspecs._elq + "TypeID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
					else
					   sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "TypeID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
		
				/// <summary>
				/// Follow-ups are all other columns except TypeID, then the three reference sorts,
				/// plus at most one CurrTableSortBase borrowed from PrevBy when not top of chain.
				/// </summary>
				protected override void loadOptions()
				{
					List<SortNode> th = new List<SortNode>(new SortNode[]{
									new IDSort(false, false, false, false),
									new PropNameSort(false, false, false, false),
									new LastAccessTimeSort(true, true, false, false),
									new LastUpdateTimeSort(true, true, false, false),
									new ValueMimeTypeSort(true, false, false, false),
									new ApplicationIDSort(false, false, false, false),
									new UserIDSort(true, false, false, false)
								 });
					th.AddRange(new SortNode[]{
									new Application_RefSort(false, false, false),
									new UserProfileTypeRefSort(false, false, false),
									new UserRefSort(true, false, false)
								 });
					if(!IsTopChain)
					{
						foreach(var tx in th)
							tx.IsTopChain = false;
						if(PrevBy != null)
						{
							foreach(var tx in this.PrevBy.ThenBys)
								if(tx is CurrTableSortBase)
								{
									th.Add(tx);
									break;
								}
						}
					}
					_thenBys = th.ToArray();
				}
			}
		 /// <summary>
		 /// Leaf sort on the string UserID member; the other loadOptions lists create it as
		 /// nullable.
		 /// </summary>
		 public class UserIDSort : SortNode {
			
				/// <summary>
				/// Used by CreateNode; flags keep their defaults.
				/// </summary>
				public UserIDSort()
				{
				
				}
			
				public UserIDSort(bool nullable, bool wrapped, bool isnamed)
				{
					IsNullable = nullable;
					IsNullWrapped = wrapped;
					IsItemNamed = isnamed;
				}
			
				public UserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				{
					IsNullable = nullable;
					IsNullWrapped = wrapped;
					IsBool = isbool;
					IsItemNamed = isnamed;
				}
			
				public override SortNode CreateNode()
				{
					return new UserIDSort();
				}
			
				public override string Name
				{
					get
					{
						return "UserID";
					}
				}
			
				public override string Property
				{
					get
					{
						return "UserID";
					}
				}
			
				/// <summary>
				/// Always null, assignments ignored.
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
				/// Recurses through CurrThenBy after sorting by UserID; Suc from the last step
				/// reached is what the caller sees.
				/// </summary>
				public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
				{
					SortNode c;
					Append<T>(ref Enum, out c, out Suc);
					if( c.CurrThenBy != null && Suc )
						c.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
				}
				
				public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
				{
					Append<T>(ref Enum, null, out next, out Suc);
				}
			
				/// <summary>
				/// Same selector building as the other column sorts, with UserID and a string key.
				/// </summary>
				public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true;
					next = this;
					var Ascending = Asc != null ? (bool)Asc : this.Ascending;
					Expression<Func<T, string>> eX;
					ParameterExpression d = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : (ParameterExpression)Provider.p;
					Func<T, string> cs;
					eX = Provider.Accessor == null ? Expression.Lambda(Expression.PropertyOrField(d, "UserID"), d) as Expression<Func<T, string>> : Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "UserID"), d) as Expression<Func<T, string>>;
					cs = eX.Compile();
					if(Enum is IOrderedQueryable<T>)
						Enum = Ascending
						? Queryable.ThenBy(Enum as IOrderedQueryable<T>, eX)
						: Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, eX);
					else if(Enum is IQueryable<T>)
						Enum = Ascending
						? Queryable.OrderBy(Enum as IQueryable<T>, eX)
						: Queryable.OrderByDescending(Enum as IQueryable<T>, eX);
					else if(Enum is IOrderedEnumerable<T>)
						Enum = Ascending
						? Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, cs)
						: Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, cs);
					else
						Enum = Ascending
						? Enumerable.OrderBy(Enum, cs)
						: Enumerable.OrderByDescending(Enum, cs);
				}
				
				/// <summary>
				/// Overwrites Provider.p with p before building cac.UserID as the key.
				/// </summary>
				public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true;
					next = this;
					var Ascending = Asc != null ? (bool)Asc : this.Ascending;
					Provider.p = p;
					var eX = Expression.Lambda(Expression.PropertyOrField(cac, "UserID"), p) as Expression<Func<T, string>>;
					var cs = eX.Compile();
					if(Enum is IOrderedQueryable<T>)
						Enum = Ascending
						? Queryable.ThenBy(Enum as IOrderedQueryable<T>, eX)
						: Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, eX);
					else if(Enum is IQueryable<T>)
						Enum = Ascending
						? Queryable.OrderBy(Enum as IQueryable<T>, eX)
						: Queryable.OrderByDescending(Enum as IQueryable<T>, eX);
					else if(Enum is IOrderedEnumerable<T>)
						Enum = Ascending
						? Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, cs)
						: Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, cs);
					else
						Enum = Ascending
						? Enumerable.OrderBy(Enum, cs)
						: Enumerable.OrderByDescending(Enum, cs);
				}
				
				/// <summary>
				/// Adds UserID to ORDER BY, qualified by table or by CurrentPath depending on
				/// PathAppended.
				/// </summary>
				public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
					string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
					if(!sqlexpr.PathAppended)
					   sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfiles" + rspecs._erq + "." + rspecs._elq + "UserID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
					else
					   sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "UserID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
		
				/// <summary>
				/// Leaves out UserIDSort; ends with the reference sorts and, below top of chain,
				/// one borrowed CurrTableSortBase.
				/// </summary>
				protected override void loadOptions()
				{
					List<SortNode> th = new List<SortNode>(new SortNode[]{
									new IDSort(false, false, false, false),
									new PropNameSort(false, false, false, false),
									new LastAccessTimeSort(true, true, false, false),
									new LastUpdateTimeSort(true, true, false, false),
									new ValueMimeTypeSort(true, false, false, false),
									new ApplicationIDSort(false, false, false, false),
									new TypeIDSort(false, false, false, false)
								 });
					th.AddRange(new SortNode[]{
									new Application_RefSort(false, false, false),
									new UserProfileTypeRefSort(false, false, false),
									new UserRefSort(true, false, false)
								 });
					if(!IsTopChain)
					{
						foreach(var tx in th)
							tx.IsTopChain = false;
						if(PrevBy != null)
						{
							foreach(var tx in this.PrevBy.ThenBys)
								if(tx is CurrTableSortBase)
								{
									th.Add(tx);
									break;
								}
						}
					}
					_thenBys = th.ToArray();
				}
			}
		 public partial class Application_RefSort : SortNode {
			
				/// <summary>
				/// A reference sort is marked as entity access and is never top of chain from
				/// construction, unlike the column sorts.
				/// </summary>
				public Application_RefSort()
				{
					IsEntityAccess = true;
					IsTopChain = false;
				}
			
				/// <summary>
				/// There is no IsBool form; IsEntityAccess and IsTopChain are fixed whatever flags
				/// are passed.
				/// </summary>
				public Application_RefSort(bool nullable, bool wrapped, bool isnamed)
				{
					IsNullable = nullable;
					IsNullWrapped = wrapped;
					IsEntityAccess = true;
					IsItemNamed = isnamed;
					IsTopChain = false;
				}
			
				public override SortNode CreateNode()
				{
					return new Application_RefSort();
				}
			
				/// <summary>
				/// Carries the set reference into the copy made by the base CreateCopy.
				/// </summary>
				public override SortNode CreateCopy()
				{
					var ssp = base.CreateCopy() as Application_RefSort;
					ssp.set = this.set;
					return ssp;
				}
				
				public override string Name
				{
					get
					{
						return "Application_Ref";
					}
				}
			
				public override string Property
				{
					get
					{
						return "Application_Ref";
					}
				}
			
				/// <summary>
				/// Backing store for Next; unlike the column sorts, this node keeps whatever Next
				/// is assigned, so it can link on to another node.
				/// </summary>
				private SortNode _next = null;
				public override SortNode Next
				{
					get
					{
						return _next;
					}
					set
					{
						_next = value;	
					}
				}
			
				/// <summary>
				/// Null unless assigned; in this code it is only copied across in CreateCopy.
				/// </summary>
				protected Application_RepoBase set = null;
			 }
	}
}
