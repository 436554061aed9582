/*
 * Builds ordering steps for member notification queries on the ReadCount, Boockmarked, Processed
 * and ProcessedDate columns, each as a SortNode subclass. Append turns the column into a lambda
 * and applies OrderBy or ThenBy. IQueryable sources get an expression tree and in-memory sequences
 * get a compiled delegate. UpdateQuery applies one node and then hands the same sequence to that
 * node's CurrThenBy, so sorts chain one after another. ToSql writes the column with ASC or DESC
 * into a shared SQL ORDER BY builder, and loadOptions lists which sorts may follow a node; the
 * parameter kept in Provider.p is shared between the two Append overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;

namespace GarreLix.RDB.Data.MembershipPlus
{
    #region MemberNotificationRepoBase

    public abstract partial class MemberNotificationRepoBase : IJointSet
    {
		#region Member's Sort classes

		public partial class ReadCountSort : SortNode
        {
            /// <summary>
            /// Sorts Enum by ReadCount. A non-null Asc overrides the node's own Ascending for this
            /// call only, so Asc false with Ascending true still sorts descending. Suc is never set
            /// false in this method and next is always this node.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, Nullable<bool> Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool isAscending = Asc.HasValue ? Asc.Value : this.Ascending;              
             
                // Reuses the parameter stored in Provider.p by the other Append overload when one
                // exists, so sort lambdas over the same query share one parameter; otherwise a new
                // parameter named d of type T is made.
                ParameterExpression x1 = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);
                // When Provider.Accessor is set, the column is read from that expression rather
                // than from the parameter, and the lambda then compiles only if Accessor refers to
                // no parameter other than x1. Expression.Lambda infers Func<T, member type>, so
                // the as cast gives null unless ReadCount is a short, and Compile then throws
                // NullReferenceException; PropertyOrField throws ArgumentException if T has no
                // such member.
                Expression<Func<T, short>> lamCac = (Expression.Lambda(Provider.Accessor == null ? Expression.PropertyOrField(x1, "ReadCount") : Expression.PropertyOrField(Provider.Accessor, "ReadCount"), x1) as Expression<Func<T, short>>);
                // The compiled delegate serves the in-memory branches below, while the queryable
                // branches get the expression tree so the query provider can translate it.
                Func<T, short> lamOrd = lamCac.Compile();
                
                // IOrderedQueryable is tested before IQueryable, and IOrderedEnumerable before
                // plain IEnumerable, because each ordered type is also the unordered one; in the
                // other order OrderBy would discard the ordering already applied instead of adding
                // a secondary key with ThenBy.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamCac); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamCac);
                }
                else if (Enum is IQueryable<T>)
                {
                    // An unordered query gets its first key here; the result is an
                    // IOrderedQueryable, so the next node's Append takes the ThenBy branch.
                    if (isAscending) Enum = (Enum as IQueryable<T>).OrderBy(lamCac); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(lamCac);                    
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamOrd); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamOrd);
                }
                else
                {
                    // Plain in-memory sequences are sorted with the compiled delegate;
                    // Enumerable.OrderBy is stable, so rows with equal ReadCount keep their input
                    // order.
                    if (isAscending) Enum = Enum.OrderBy(lamOrd);
                    else Enum = Enum.OrderByDescending(lamOrd);
                }
            }

            /// <summary>
            /// Variant used when the caller already holds the lambda parameter p and an expression
            /// cac for the object that carries ReadCount. It stores p in Provider.p, which changes
            /// the parameter later calls to the other Append overload on the same Provider build
            /// on.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Nullable<bool> Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool isAscending = Asc.HasValue ? Asc.Value : this.Ascending;
                Provider.p = p;

                // The key is read from cac, not from p, so the lambda compiles only if cac refers
                // to no parameter other than p; the null-cast rule above applies if ReadCount is
                // not a short.
                Expression<Func<T, short>> lamCac = (Expression.Lambda(Expression.PropertyOrField(cac,"ReadCount"), p) as Expression<Func<T, short>>);
                Func<T, short> lamOrd = lamCac.Compile();

                if (Enum is IOrderedQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamCac);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamCac);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IQueryable<T>).OrderBy(lamCac);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(lamCac);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamOrd);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamOrd);
                }
                else
                {
                    if (isAscending) Enum = Enum.OrderBy(lamOrd);
                    else Enum = Enum.OrderByDescending(lamOrd);
                }
            }
            
            /// <summary>
            /// Writes this column into SQL ORDER BY text instead of sorting objects; only the
            /// node's Ascending decides the direction, as no per-call override is passed in.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{				
                // Separator for multi-key ordering: when OrderExpr already holds a key the
                // appended text starts with ", ", and when it is empty nothing is prepended.
                string tdl = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // Without an appended path, the column is qualified by the schema mapped from dbo
                // and the MemberNotifications table, each wrapped in the quote pair _elq/_erq;
                // with a path, CurrentPath is the prefix instead. For example, with _elq "[" and
                // _erq "]", CurrentPath "n." and Ascending false, an empty builder receives
                // "n.[ReadCount] DESC".
                if (!sqlexpr.PathAppended) sqlexpr.OrderExpr.Append(tdl + ((rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotifications" + rspecs._erq + "." + rspecs._elq + "ReadCount" + rspecs._erq + " ") + (Ascending ? "ASC" : "DESC")));
                else sqlexpr.OrderExpr.Append(tdl + ((sqlexpr.CurrentPath + rspecs._elq + "ReadCount" + rspecs._erq + " ") + (Ascending ? "ASC" : "DESC")));
			}	

            /// <summary>
            /// Builds _thenBys, the sorts that may follow ReadCount: every other column sort of the
            /// notification, then three reference sorts; ReadCount itself is left out.
            /// </summary>
            protected override void loadOptions()
            {
                // ReadOnce, Boockmarked and Processed are created nullable, wrapped and with
                // IsBool set, ProcessedDate nullable and wrapped without IsBool, and the remaining
                // columns with all flags false.
                List<SortNode> temp = new List<SortNode>(new SortNode[] 	
				{           
                     new IDSort(false, false, false, false),     
                     new CreatedDateSort(false, false, false, false),            
                     new PriorityLevelSort(false, false, false, false),            
                     new TitleSort(false, false, false, false),            
                     new ReadOnceSort(true, true, true, false),
                     new BoockmarkedSort(true, true, true, false),
                     new ProcessedSort(true, true, true, false),
                     new ProcessedDateSort(true, true, false, false),
                     new ApplicationIDSort(false, false, false, false),
                     new TypeIDSort(false, false, false, false),
                     new UserIDSort(false, false, false, false)
                });
                // res is the same list object as temp, not a copy, so after AddRange temp also
                // holds the three reference sorts and the loop below reaches them too.
                List<SortNode> res = temp;

                res.AddRange(new SortNode[] 				
				{
                    new Application_RefSort(false, false, false),
                    new MemberNotificationTypeRefSort(false, false, false),
                    new UserRefSort(false, false, false)
				});          
				
                // Candidates under a non-top node are marked as not top-of-chain too; the
                // loadOptions methods here read IsTopChain, so this also shapes the lists those
                // candidates build.
                if (!this.IsTopChain)
				{
					foreach (SortNode sb in temp)
					{
						SortNode sbb = sb;

						sbb.IsTopChain = false;
					}

                    // When a preceding node exists, the first CurrTableSortBase among its ThenBys
                    // is appended; the break means at most one such entry is added.
                    if (this.PrevBy != null)
                    {
                        foreach (SortNode sb in this.PrevBy.ThenBys)
                        {
                            SortNode sbb = sb;

                            if (sbb is CurrTableSortBase)
                            {
                                res.Add(sbb);
                                break;
                            }
                        }
                    }

				}            
                // ToArray copies, so later changes to res do not reach _thenBys.
                _thenBys = res.ToArray();
			}
		}

        /// <summary>
        /// Sort node for the Boockmarked column, following the ReadCountSort pattern with a
        /// Nullable&lt;bool&gt; key.
        /// </summary>
        public class BoockmarkedSort : SortNode
        {
            /// <summary>
            /// Parameterless form used by CreateNode; every flag keeps its default.
            /// </summary>
            public BoockmarkedSort()
            {
            }

            /// <summary>
            /// The three-flag form leaves IsBool at its default value.
            /// </summary>
            public BoockmarkedSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }

            public BoockmarkedSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;                
            }

            /// <summary>
            /// Returns a fresh default-flag instance, so flags set through the other constructors
            /// are not carried over.
            /// </summary>
            public override SortNode CreateNode() { return new BoockmarkedSort(); }
            
            public override string Name { get { return "Boockmarked"; } }
            
		    public override string Property { get { return "Boockmarked"; } }
		      
            /// <summary>
            /// Next always reads null and assigned values are discarded; chaining goes through
            /// CurrThenBy in UpdateQuery instead.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            /// Applies this sort, then passes the same sequence to CurrThenBy, which recurses
            /// through its own UpdateQuery. The walk stops at the first node with no CurrThenBy or
            /// when Suc comes back false, and Suc holds the result of the last step taken; since
            /// next is this node, next.CurrThenBy is this node's own CurrThenBy.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            /// <summary>
            /// A null Asc makes the direction fall back to this node's Ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append(ref Enum, null, out next, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, Nullable<bool> Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool isAscending = Asc.HasValue ? Asc.Value : this.Ascending;

                ParameterExpression x1 = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);
                // The key type is Nullable<bool>, so a Boockmarked member of another type makes
                // the as cast yield null and Compile throw. In the in-memory branches the default
                // comparer orders null before false and false before true when ascending.
                Expression<Func<T, Nullable<bool>>> lamCac = (Expression.Lambda(Provider.Accessor == null ? Expression.PropertyOrField(x1, "Boockmarked") : Expression.PropertyOrField(Provider.Accessor, "Boockmarked"), x1) as Expression<Func<T, Nullable<bool>>>);
                Func<T, Nullable<bool>> lamOrd = lamCac.Compile();
 
                if (Enum is IOrderedQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamCac);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamCac);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IQueryable<T>).OrderBy(lamCac);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(lamCac);

                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamOrd);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamOrd);
                }
                else
                {
                    if (isAscending) Enum = Enum.OrderBy(lamOrd);
                    else Enum = Enum.OrderByDescending(lamOrd);
                }
            }

            /// <summary>
            /// Stores p in Provider.p; nodes sharing this Provider then build their
            /// parameterless-overload lambdas over p until it is overwritten.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Nullable<bool> Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool isAscending = Asc.HasValue ? Asc.Value : this.Ascending;
                Provider.p = p;

                // Like the ReadCount variant, the lambda compiles only when cac is built on p
                // alone.
                Expression<Func<T, Nullable<bool>>> lamCac = (Expression.Lambda(Expression.PropertyOrField(cac,"Boockmarked"), p) as Expression<Func<T, Nullable<bool>>>);
                Func<T, Nullable<bool>> lamOrd = lamCac.Compile();

                if (Enum is IOrderedQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamCac);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamCac);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IQueryable<T>).OrderBy(lamCac);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(lamCac);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamOrd);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamOrd);
                }
                else
                {
                    if (isAscending) Enum = Enum.OrderBy(lamOrd);
                    else Enum = Enum.OrderByDescending(lamOrd);
                }
            }
	
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{				
                // An empty builder gets no separator; otherwise ", " keeps the keys
                // comma-separated.
                string tdl = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // With "A ASC" already in the builder, a path set and Ascending true, this appends
                // ", " then CurrentPath, the quoted Boockmarked and " ASC".
                if (!sqlexpr.PathAppended) sqlexpr.OrderExpr.Append(tdl + ((rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotifications" + rspecs._erq + "." + rspecs._elq + "Boockmarked" + rspecs._erq + " ") + (Ascending ? "ASC" : "DESC")));
                else sqlexpr.OrderExpr.Append(tdl + ((sqlexpr.CurrentPath + rspecs._elq + "Boockmarked" + rspecs._erq + " ") + (Ascending ? "ASC" : "DESC")));
			}	

            /// <summary>
            /// Follow-up sorts for Boockmarked: the same set as ReadCount's list, with
            /// ReadCountSort in place of BoockmarkedSort.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> temp = new List<SortNode>(new SortNode[] 	
				{           
                     new IDSort(false, false, false, false),     
                     new CreatedDateSort(false, false, false, false),            
                     new PriorityLevelSort(false, false, false, false),            
                     new TitleSort(false, false, false, false),            
                     new ReadOnceSort(true, true, true, false),
                     new ReadCountSort(false, false, false, false),
                     new ProcessedSort(true, true, true, false),
                     new ProcessedDateSort(true, true, false, false),
                     new ApplicationIDSort(false, false, false, false),
                     new TypeIDSort(false, false, false, false),
                     new UserIDSort(false, false, false, false)
                });
                // Alias of temp, so the reference sorts added next are also marked by the loop
                // below.
                List<SortNode> res = temp;

                res.AddRange(new SortNode[] 				
				{
                    new Application_RefSort(false, false, false),
                    new MemberNotificationTypeRefSort(false, false, false),
                    new UserRefSort(false, false, false)
				});          
				
                if (!this.IsTopChain)
				{
					foreach (SortNode sb in temp)
					{
						SortNode sbb = sb;

						sbb.IsTopChain = false;
					}

                    if (this.PrevBy != null)
                    {
                        foreach (SortNode sb in this.PrevBy.ThenBys)
                        {
                            SortNode sbb = sb;

                            // Only the first CurrTableSortBase is taken, even if PrevBy lists
                            // several.
                            if (sbb is CurrTableSortBase)
                            {
                                res.Add(sbb);
                                break;
                            }
                        }
                    }

				}            
                _thenBys = res.ToArray();
			}
		}

        /// <summary>
        /// Sort node for the nullable Processed column; apart from the column name it matches
        /// BoockmarkedSort.
        /// </summary>
        public class ProcessedSort : SortNode
        {
            public ProcessedSort()
            {
            }

            public ProcessedSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }

            public ProcessedSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;                
            }

            /// <summary>
            /// Returns a new instance with default flags, not a copy of this one.
            /// </summary>
            public override SortNode CreateNode() { return new ProcessedSort(); }
            
            public override string Name { get { return "Processed"; } }
            
		    public override string Property { get { return "Processed"; } }
		      
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            /// The recursion depth equals the number of linked CurrThenBy nodes, and each level
            /// adds one ThenBy key.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // No direction override, so this node's Ascending applies.
                this.Append(ref Enum, null, out next, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, Nullable<bool> Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool isAscending = Asc.HasValue ? Asc.Value : this.Ascending;

                ParameterExpression x1 = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);
                // Falls back to a new parameter named d when Provider.p is unset; the
                // Nullable<bool> cast rule of BoockmarkedSort applies here too.
                Expression<Func<T, Nullable<bool>>> lamCac = (Expression.Lambda(Provider.Accessor == null ? Expression.PropertyOrField(x1, "Processed") : Expression.PropertyOrField(Provider.Accessor, "Processed"), x1) as Expression<Func<T, Nullable<bool>>>);
                Func<T, Nullable<bool>> lamOrd = lamCac.Compile();
 
                // Ordered types are checked first so an existing ordering gains a secondary key
                // rather than being replaced.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamCac);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamCac);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IQueryable<T>).OrderBy(lamCac);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(lamCac);

                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamOrd);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamOrd);
                }
                else
                {
                    if (isAscending) Enum = Enum.OrderBy(lamOrd);
                    else Enum = Enum.OrderByDescending(lamOrd);
                }
            }

            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Nullable<bool> Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool isAscending = Asc.HasValue ? Asc.Value : this.Ascending;
                // Overwrites any earlier Provider.p, so later parameterless Append calls on this
                // Provider build over this p.
                Provider.p = p;

                Expression<Func<T, Nullable<bool>>> lamCac = (Expression.Lambda(Expression.PropertyOrField(cac,"Processed"), p) as Expression<Func<T, Nullable<bool>>>);
                Func<T, Nullable<bool>> lamOrd = lamCac.Compile();

                if (Enum is IOrderedQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamCac);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamCac);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (isAscending) Enum = (Enum as IQueryable<T>).OrderBy(lamCac);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(lamCac);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (isAscending) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamOrd);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamOrd);
                }
                else
                {
                    if (isAscending) Enum = Enum.OrderBy(lamOrd);
                    else Enum = Enum.OrderByDescending(lamOrd);
                }
            }
	
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{				
                // A comma is added only when an earlier key is already present.
                string tdl = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // The table-qualified form is used when no path has been appended; otherwise the
                // column follows CurrentPath.
                if (!sqlexpr.PathAppended) sqlexpr.OrderExpr.Append(tdl + ((rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotifications" + rspecs._erq + "." + rspecs._elq + "Processed" + rspecs._erq + " ") + (Ascending ? "ASC" : "DESC")));
                else sqlexpr.OrderExpr.Append(tdl + ((sqlexpr.CurrentPath + rspecs._elq + "Processed" + rspecs._erq + " ") + (Ascending ? "ASC" : "DESC")));
			}	

            /// <summary>
            /// Processed's follow-up sorts: every column sort except itself, plus the three
            /// reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> temp = new List<SortNode>(new SortNode[] 	
				{           
                     new IDSort(false, false, false, false),     
                     new CreatedDateSort(false, false, false, false),            
                     new PriorityLevelSort(false, false, false, false),            
                     new TitleSort(false, false, false, false),            
                     new ReadOnceSort(true, true, true, false),
                     new ReadCountSort(false, false, false, false),
                     new BoockmarkedSort(true, true, true, false),
                     new ProcessedDateSort(true, true, false, false),
                     new ApplicationIDSort(false, false, false, false),
                     new TypeIDSort(false, false, false, false),
                     new UserIDSort(false, false, false, false)
                });
                List<SortNode> res = temp;

                res.AddRange(new SortNode[] 				
				{
                    new Application_RefSort(false, false, false),
                    new MemberNotificationTypeRefSort(false, false, false),
                    new UserRefSort(false, false, false)
				});          
				
                // For non-top nodes the candidates are demoted and at most one CurrTableSortBase
                // from PrevBy is added.
                if (!this.IsTopChain)
				{
					foreach (SortNode sb in temp)
					{
						SortNode sbb = sb;

						sbb.IsTopChain = false;
					}

                    if (this.PrevBy != null)
                    {
                        foreach (SortNode sb in this.PrevBy.ThenBys)
                        {
                            SortNode sbb = sb;

                            if (sbb is CurrTableSortBase)
                            {
                                res.Add(sbb);
                                break;
                            }
                        }
                    }

				}            
                _thenBys = res.ToArray();
			}
		}

        public partial class ProcessedDateSort : SortNode
        {
            /// <summary>
            /// Parameterless form used by CreateNode.
            /// </summary>
            public ProcessedDateSort()
            {
            }

            /// <summary>
            /// Leaves IsBool at its default; the loadOptions methods shown create this sort through
            /// the four-flag form with IsBool false.
            /// </summary>
            public ProcessedDateSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }

            /// <summary>
            /// Four-flag form; only this form sets IsBool.
            /// </summary>
            public ProcessedDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;                
            }

            public override SortNode CreateNode() { return new ProcessedDateSort(); }
            
            public override string Name { get { return "ProcessedDate"; } }
            
		    public override string Property { get { return "ProcessedDate"; } }
		      
            /// <summary>
            /// Next always reads null and setting it has no effect.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }

            /// <summary>
            /// Applies this sort, then hands the sequence to CurrThenBy while each step succeeds.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            /// <summary>
            /// Delegates with a null Asc, so this node's Ascending decides the order.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append(ref Enum, null, out next, out Suc);
            }
        }

		#endregion
	}

	#endregion 

}
