/*
 * Builds the sort nodes for short messages; each node orders by one column, either in LINQ or as
 * SQL text. For LINQ, a node picks ThenBy when the sequence is already ordered and OrderBy when it
 * is not. It passes an expression tree to queryables so the provider can translate it, and a
 * compiled delegate to in-memory sequences. UpdateQuery applies a node and then recurses into its
 * CurrThenBy, so a linked chain yields a multi-key ordering. loadOptions fills _thenBys with the
 * nodes that may follow this one; each list shown leaves out the node's own column. Provider.p and
 * Provider.Accessor are shared state: the overload that takes a parameter writes Provider.p, and
 * later Append calls reuse it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Common;
using System.Data.SqlClient;
namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class ShortMessageRepoBase : IJointSet
	{
		public partial class IDSort : SortNode
		{	
			/// <summary>
			/// Builds the candidate follow-up sorts for an ID sort: every plain column except ID
			/// first, then the reference sorts. In the four-argument constructors the first flag
			/// sets IsNullable, so the optional columns such as GroupID and ToID pass true.
			/// </summary>
			protected override void loadOptions()
			{
 			    List<SortNode> lstSrCriter = new List<SortNode>(new SortNode[]{
new CreatedDateSort(false , false, false ,false)
,new MsgTextSort(false , false, false ,false)
,new LastModifiedSort(true , true, false ,false)
,new MsgDataLastModifiedSort(true , true, false ,false)
,new MsgDataLinkSort(true , false, false ,false)
,new MsgDataMimeSort(true , false, false ,false)
,new MsgTitleSort(true , false, false ,false)
,new ApplicationIDSort(false , false, false ,false)
,new FromIDSort(false , false, false ,false)
,new TypeIDSort(false , false, false ,false)
,new GroupIDSort(true , false, false ,false)
,new ReplyToIDSort(true , false, false ,false)
,new ToIDSort(true , false, false ,false)
}		 	
				);
				// The reference sorts use the three-argument form, so their IsBool flag keeps its
				// default.
				lstSrCriter.AddRange(new SortNode[]{ 
new Application_RefSort(false , false, false)
,new UpperRefSort(true , false, false)
,new ShortMessageTypeRefSort(false , false, false)
,new UserGroupRefSort(true , false, false)
,new User_FromIDSort(false , false, false)
,new User_ToIDSort(true , false, false)

		});
				// Below the top of a chain, every candidate is marked as not top. The first
				// current-table sort offered by the previous node is then carried into this
				// level's options; the break keeps it to at most one.
				if (!IsTopChain)
				{
				    foreach (SortNode sr in lstSrCriter)
				        sr.IsTopChain = false;
				    if (this.PrevBy != null)
				        foreach (SortNode sr in PrevBy.ThenBys)
				            if (sr is CurrTableSortBase)
				            {
				                lstSrCriter.Add(sr);
				                break;
				            }

				}
				// The array is built after all additions, so the carried-over sort is included.
				_thenBys = lstSrCriter.ToArray();
			}
		}
		/// <summary>
		/// Orders short messages by CreatedDate, read as a non-nullable DateTime.
		/// </summary>
		public class CreatedDateSort : SortNode
		{
			/// <summary>
			/// CreateNode uses this constructor, so all flags keep their defaults.
			/// </summary>
			public CreatedDateSort(){}
			/// <summary>
			/// Sets everything except IsBool, which keeps its default.
			/// </summary>
			public CreatedDateSort(bool nullable , bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public CreatedDateSort(bool nullable , bool wrapped, bool isbool,bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			/// <summary>
			/// Returns a fresh node with default flags; this node's flags and direction are not
			/// copied.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new CreatedDateSort();
			}
			public override string Name
			{
				get{ return "CreatedDate";}
			}
			public override string Property
			{
				get{ return "CreatedDate"; }
			}
			/// <summary>
			/// Always reads null and discards writes; chaining runs through CurrThenBy, not Next.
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
			/// Append sets next to this node, so the recursion follows this node's own CurrThenBy.
			/// It stops when there is none or a later node reports failure. For a chain CreatedDate
			/// then MsgText on an unordered queryable, the first step calls OrderBy. The second
			/// step sees an IOrderedQueryable and calls ThenBy.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				this.Append(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			/// <summary>
			/// A null Asc makes the overload below fall back to this node's Ascending property.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				// An explicit Asc wins, e.g. Asc = false sorts descending even when Ascending is
				// true.
				var ascending = Asc.HasValue ? Asc.Value : this.Ascending;
                // Reusing Provider.p keeps this key selector bound to the same parameter as
                // expressions built earlier in the chain. Otherwise a new parameter named d is
                // made.
                var d_nfx = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// When Provider.Accessor is set, CreatedDate is read from that expression rather
				// than directly from the parameter. The as cast yields a typed lambda only when
				// the member's type is exactly DateTime.
				var lKeySelectFunc = Expression.Lambda(  Provider.Accessor != null ? (Expression)Expression.PropertyOrField(Provider.Accessor, "CreatedDate"): (Expression)Expression.PropertyOrField(d_nfx, "CreatedDate") , d_nfx) as System.Linq.Expressions.Expression<Func<T,System.DateTime>>;
				// The compiled delegate serves only the in-memory branches, but it is built on
				// every call.
				var dKeySelFunc = lKeySelectFunc.Compile();
						
				// Order of the checks matters: an IOrderedQueryable is also an IQueryable, so it
				// must be tested first. Otherwise ThenBy would be skipped and OrderBy would drop
				// the earlier keys.
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(lKeySelectFunc);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lKeySelectFunc);
				}
				else if (Enum is IQueryable<T>)
				{
					// An unordered queryable starts a new ordering with this column as the primary
					// key; the expression goes to the query provider.
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(lKeySelectFunc);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(lKeySelectFunc);
				
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
							
					// An in-memory ordered sequence gets a secondary key through the compiled
					// delegate, keeping the earlier keys.
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(dKeySelFunc);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(dKeySelFunc);
				}
				else
				{
					// Any other sequence is sorted from scratch in memory.
					if (ascending)
						Enum = Enum.OrderBy(dKeySelFunc);
					else
						Enum = Enum.OrderByDescending(dKeySelFunc);
				}
			}
			/// <summary>
			/// Binds the key to the supplied parameter and reads CreatedDate from cac;
			/// Provider.Accessor is not consulted here. Storing p in Provider.p makes later calls
			/// to the other Append overload build their lambdas over this same parameter.
			/// </summary>
			public override void Append<T>(System.Linq.Expressions.ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var ascending = Asc.HasValue ? Asc.Value : this.Ascending;
				Provider.p = p;
				var lKeySelectFunc = Expression.Lambda(   Expression.PropertyOrField(cac, "CreatedDate") , p) as System.Linq.Expressions.Expression<Func<T,System.DateTime>>;
				var dKeySelFunc = lKeySelectFunc.Compile();
						
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(lKeySelectFunc);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lKeySelectFunc);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(lKeySelectFunc);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(lKeySelectFunc);
				
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
							
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(dKeySelFunc);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(dKeySelFunc);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(dKeySelFunc);
					else
						Enum = Enum.OrderByDescending(dKeySelFunc);
				}
			}
			public override void ToSql(CallContext cntx , IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// A comma is added only when earlier keys are already in the ORDER BY text.
				string separator = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				// Without an appended path, the column is qualified by the mapped dbo schema and
				// the quoted ShortMessages table. Otherwise it is prefixed by sqlexpr.CurrentPath.
				// The direction comes from Ascending alone; an Asc override given to Append does
				// not reach the SQL. With bracket quoting and "A ASC" already present, this
				// appends ", " then the schema text, [ShortMessages].[CreatedDate] and ASC or
				// DESC.
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(separator + rspecs.mapSchema("dbo") + rspecs._elq+"ShortMessages" + rspecs._erq+"."+ rspecs._elq+"CreatedDate"+ rspecs._erq+" " + ( Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(separator + sqlexpr.CurrentPath+ rspecs._elq+"CreatedDate"+ rspecs._erq+" " + ( Ascending ? "ASC" : "DESC"));
			}
			/// <summary>
			/// Same option list as the ID sort, but IDSort replaces CreatedDateSort.
			/// </summary>
			protected override void loadOptions()
			{
 			    List<SortNode> lstSrCriter = new List<SortNode>(new SortNode[]{
new IDSort(false , false, false ,false)
,new MsgTextSort(false , false, false ,false)
,new LastModifiedSort(true , true, false ,false)
,new MsgDataLastModifiedSort(true , true, false ,false)
,new MsgDataLinkSort(true , false, false ,false)
,new MsgDataMimeSort(true , false, false ,false)
,new MsgTitleSort(true , false, false ,false)
,new ApplicationIDSort(false , false, false ,false)
,new FromIDSort(false , false, false ,false)
,new TypeIDSort(false , false, false ,false)
,new GroupIDSort(true , false, false ,false)
,new ReplyToIDSort(true , false, false ,false)
,new ToIDSort(true , false, false ,false)
}		 	
				);
				lstSrCriter.AddRange(new SortNode[]{ 
new Application_RefSort(false , false, false)
,new UpperRefSort(true , false, false)
,new ShortMessageTypeRefSort(false , false, false)
,new UserGroupRefSort(true , false, false)
,new User_FromIDSort(false , false, false)
,new User_ToIDSort(true , false, false)

		});
				// Same rule as in IDSort: non-top candidates are marked, and at most one
				// current-table sort is inherited from the previous node.
				if (!IsTopChain)
				{
				    foreach (SortNode sr in lstSrCriter)
				        sr.IsTopChain = false;
				    if (this.PrevBy != null)
				        foreach (SortNode sr in PrevBy.ThenBys)
				            if (sr is CurrTableSortBase)
				            {
				                lstSrCriter.Add(sr);
				                break;
				            }

				}
				_thenBys = lstSrCriter.ToArray();
			}
		}
		/// <summary>
		/// Orders short messages by the MsgText string. In memory the default string comparer
		/// applies, which need not match the database column's collation.
		/// </summary>
		public class MsgTextSort : SortNode
		{
			/// <summary>
			/// Parameterless form used by CreateNode; flags stay at their defaults.
			/// </summary>
			public MsgTextSort(){}
			public MsgTextSort(bool nullable , bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public MsgTextSort(bool nullable , bool wrapped, bool isbool,bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			/// <summary>
			/// The new node does not inherit this node's flags or direction.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new MsgTextSort();
			}
			public override string Name
			{
				get{ return "MsgText";}
			}
			public override string Property
			{
				get{ return "MsgText"; }
			}
			/// <summary>
			/// Null on read and ignored on write; follow-up sorts come from CurrThenBy.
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
			/// Applies MsgText, then continues down CurrThenBy until it is null or a step fails.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				this.Append(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			/// <summary>
			/// Same branch order as CreatedDateSort: ordered queryable, queryable, ordered
			/// enumerable, then plain. Only the key type changes.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var ascending = Asc.HasValue ? Asc.Value : this.Ascending;
                // Shares the chain's parameter when one was stored, so all key lambdas stay
                // compatible.
                var d_nfx = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// The typed cast requires the member to be exactly String.
				var lKeySelectFunc = Expression.Lambda(  Provider.Accessor != null ? (Expression)Expression.PropertyOrField(Provider.Accessor, "MsgText"): (Expression)Expression.PropertyOrField(d_nfx, "MsgText") , d_nfx) as System.Linq.Expressions.Expression<Func<T,System.String>>;
				var dKeySelFunc = lKeySelectFunc.Compile();
						
				// The ordered-queryable check must stay ahead of the plain queryable check, or
				// existing sort keys would be replaced.
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(lKeySelectFunc);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lKeySelectFunc);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(lKeySelectFunc);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(lKeySelectFunc);
				
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
							
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(dKeySelFunc);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(dKeySelFunc);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(dKeySelFunc);
					else
						Enum = Enum.OrderByDescending(dKeySelFunc);
				}
			}
			/// <summary>
			/// Stores p for later calls and reads MsgText from cac instead of from the parameter.
			/// </summary>
			public override void Append<T>(System.Linq.Expressions.ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var ascending = Asc.HasValue ? Asc.Value : this.Ascending;
				Provider.p = p;
				var lKeySelectFunc = Expression.Lambda(   Expression.PropertyOrField(cac, "MsgText") , p) as System.Linq.Expressions.Expression<Func<T,System.String>>;
				var dKeySelFunc = lKeySelectFunc.Compile();
						
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(lKeySelectFunc);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lKeySelectFunc);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(lKeySelectFunc);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(lKeySelectFunc);
				
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
							
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(dKeySelFunc);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(dKeySelFunc);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(dKeySelFunc);
					else
						Enum = Enum.OrderByDescending(dKeySelFunc);
				}
			}
			/// <summary>
			/// Adds MsgText to ORDER BY, comma-separated after any earlier keys, qualified either
			/// by the table or by the current path.
			/// </summary>
			public override void ToSql(CallContext cntx , IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string separator = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(separator + rspecs.mapSchema("dbo") + rspecs._elq+"ShortMessages" + rspecs._erq+"."+ rspecs._elq+"MsgText"+ rspecs._erq+" " + ( Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(separator + sqlexpr.CurrentPath+ rspecs._elq+"MsgText"+ rspecs._erq+" " + ( Ascending ? "ASC" : "DESC"));
			}
			/// <summary>
			/// Option list for MsgText: every column sort except MsgText, followed by the same
			/// reference sorts.
			/// </summary>
			protected override void loadOptions()
			{
 			    List<SortNode> lstSrCriter = new List<SortNode>(new SortNode[]{
new IDSort(false , false, false ,false)
,new CreatedDateSort(false , false, false ,false)
,new LastModifiedSort(true , true, false ,false)
,new MsgDataLastModifiedSort(true , true, false ,false)
,new MsgDataLinkSort(true , false, false ,false)
,new MsgDataMimeSort(true , false, false ,false)
,new MsgTitleSort(true , false, false ,false)
,new ApplicationIDSort(false , false, false ,false)
,new FromIDSort(false , false, false ,false)
,new TypeIDSort(false , false, false ,false)
,new GroupIDSort(true , false, false ,false)
,new ReplyToIDSort(true , false, false ,false)
,new ToIDSort(true , false, false ,false)
}		 	
				);
				lstSrCriter.AddRange(new SortNode[]{ 
new Application_RefSort(false , false, false)
,new UpperRefSort(true , false, false)
,new ShortMessageTypeRefSort(false , false, false)
,new UserGroupRefSort(true , false, false)
,new User_FromIDSort(false , false, false)
,new User_ToIDSort(true , false, false)

		});
				// Non-top nodes propagate that status to their options and inherit at most one
				// current-table sort.
				if (!IsTopChain)
				{
				    foreach (SortNode sr in lstSrCriter)
				        sr.IsTopChain = false;
				    if (this.PrevBy != null)
				        foreach (SortNode sr in PrevBy.ThenBys)
				            if (sr is CurrTableSortBase)
				            {
				                lstSrCriter.Add(sr);
				                break;
				            }

				}
				_thenBys = lstSrCriter.ToArray();
			}
		}
		public partial class LastModifiedSort : SortNode
		{
			/// <summary>
			/// Orders by LastModified, which is nullable; in memory, nulls sort before every date
			/// when ascending and after them when descending.
			/// </summary>
			public LastModifiedSort(){}
			public LastModifiedSort(bool nullable , bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			/// <summary>
			/// The option lists above build this node with nullable and wrapped both true.
			/// </summary>
			public LastModifiedSort(bool nullable , bool wrapped, bool isbool,bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			/// <summary>
			/// Fresh node with default flags, independent of this instance's settings.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new LastModifiedSort();
			}
			public override string Name
			{
				get{ return "LastModified";}
			}
			public override string Property
			{
				get{ return "LastModified"; }
			}
			/// <summary>
			/// Not used for chaining; always null, and the setter has no effect.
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
			/// Sorts by LastModified, then hands the sequence to CurrThenBy if there is one and
			/// every step so far succeeded.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				this.Append(ref Enum, out next, out Suc);
				if (next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			/// <summary>
			/// A null Asc falls back to Ascending; the branch choice matches the other sorts.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var ascending = Asc.HasValue ? Asc.Value : this.Ascending;
                var d_nfx = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				// The key type is Nullable<DateTime>; a non-nullable DateTime member would not
				// match the cast.
				var lKeySelectFunc = Expression.Lambda(  Provider.Accessor != null ? (Expression)Expression.PropertyOrField(Provider.Accessor, "LastModified"): (Expression)Expression.PropertyOrField(d_nfx, "LastModified") , d_nfx) as System.Linq.Expressions.Expression<Func<T,System.Nullable<System.DateTime>>>;
				var dKeySelFunc = lKeySelectFunc.Compile();
						
				// Already ordered queryables get a secondary key; this test must precede the
				// IQueryable test.
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(lKeySelectFunc);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lKeySelectFunc);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(lKeySelectFunc);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(lKeySelectFunc);
				
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
							
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(dKeySelFunc);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(dKeySelFunc);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(dKeySelFunc);
					else
						Enum = Enum.OrderByDescending(dKeySelFunc);
				}
			}
			/// <summary>
			/// Binds to the given parameter and records it in Provider.p for the parameterless
			/// overloads that follow.
			/// </summary>
			public override void Append<T>(System.Linq.Expressions.ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var ascending = Asc.HasValue ? Asc.Value : this.Ascending;
				Provider.p = p;
				var lKeySelectFunc = Expression.Lambda(   Expression.PropertyOrField(cac, "LastModified") , p) as System.Linq.Expressions.Expression<Func<T,System.Nullable<System.DateTime>>>;
				var dKeySelFunc = lKeySelectFunc.Compile();
						
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(lKeySelectFunc);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lKeySelectFunc);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(lKeySelectFunc);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(lKeySelectFunc);
				
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
							
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(dKeySelFunc);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(dKeySelFunc);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(dKeySelFunc);
					else
						Enum = Enum.OrderByDescending(dKeySelFunc);
				}
			}
			/// <summary>
			/// Writes the LastModified ORDER BY term using the node's own Ascending, with a leading
			/// comma when keys already exist.
			/// </summary>
			public override void ToSql(CallContext cntx , IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string separator = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(separator + rspecs.mapSchema("dbo") + rspecs._elq+"ShortMessages" + rspecs._erq+"."+ rspecs._elq+"LastModified"+ rspecs._erq+" " + ( Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(separator + sqlexpr.CurrentPath+ rspecs._elq+"LastModified"+ rspecs._erq+" " + ( Ascending ? "ASC" : "DESC"));
			}
		}
	}
}
