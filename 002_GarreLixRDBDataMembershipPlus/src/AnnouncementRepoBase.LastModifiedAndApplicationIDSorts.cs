/*
 * Builds ordering steps for announcement queries, one nested sort node per column, which can be
 * chained into a multi-column sort. Each node's Append adds its column to an IEnumerable: as an
 * expression tree when the source is an IQueryable, or as a compiled delegate when it is not. It
 * uses ThenBy when an ordering already exists and OrderBy when it does not. ToSql writes the same
 * column into an SQL ORDER BY fragment, and loadOptions lists the nodes that may follow the
 * current one. The overload that takes a parameter stores it in Provider.p, and the parameterless
 * overload reads it back, so the two share state through Provider.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class AnnouncementRepoBase : IJointSet
    {
		#region Sort Descriptor Types
		public partial class ExpireDateSort : SortNode
		{
			/// <summary>
			/// Chooses the direction from Asc when it is given and falls back to the node's own
			/// Ascending flag. It always reports success and returns itself as the next node.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) 
			{
				Suc = true;
				next = this;
				bool assc = Asc.HasValue ? Asc.Value : this.Ascending;

				// Reuses the parameter held in Provider.p when there is one, so that this lambda
				// binds to the same parameter as expressions built earlier in the chain; otherwise
				// it makes a fresh parameter named "d".
				ParameterExpression d = Provider.p == null ? 
					Expression.Parameter(typeof(T), "d") : 
					Provider.p;
				// When Provider.Accessor is set, the property is read through that expression
				// rather than directly from the element, for example when sorting through a
				// navigation path.
				Expression<Func<T, DateTime?>> uconvertexpr_e = Expression.Lambda(
					Provider.Accessor == null ? Expression.PropertyOrField(d, "ExpireDate") :
					Expression.PropertyOrField(Provider.Accessor, "ExpireDate"),
					d
				) as Expression<Func<T, DateTime?>>;
				// The compiled delegate is used only by the in-memory branches; queryable sources
				// get the expression tree so their provider can translate it.
				Func<T, DateTime?> ug = uconvertexpr_e.Compile();
		
				// IOrderedQueryable is tested before IQueryable because every ordered queryable is
				// also a queryable. Swapping the two tests would make a second key replace the
				// first instead of refining it.
				if (Enum is IOrderedQueryable<T>)
				{
					if (assc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(uconvertexpr_e);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(uconvertexpr_e);
				}
				else if (Enum is IQueryable<T>)
				{
					if (assc) Enum = (Enum as IQueryable<T>).OrderBy(uconvertexpr_e);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(uconvertexpr_e);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					// An already ordered in-memory sequence gets ThenBy, so earlier keys keep
					// priority and this column only breaks ties.
					if (assc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ug);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ug);
				}
				else
				{
					if (assc) Enum = Enum.OrderBy(ug);
					else Enum = Enum.OrderByDescending(ug);
				}
			}

			/// <summary>
			/// Unlike the other overload, the caller supplies the lambda parameter p and the
			/// expression cac that reaches the object holding ExpireDate. p is saved into
			/// Provider.p so later parameterless Appends bind to it.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var assc = Asc.HasValue ? Asc.Value : this.Ascending;

				Provider.p = p;
				Expression<Func<T, DateTime?>> uconvertexpr_e = Expression.Lambda(
					Expression.PropertyOrField(cac, "ExpireDate"),
					p
				) as Expression<Func<T, DateTime?>>;
				Func<T, DateTime?> ug = uconvertexpr_e.Compile();

				if (Enum is IOrderedQueryable<T>)
				{
					if (assc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(uconvertexpr_e);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(uconvertexpr_e);
				}
				else if (Enum is IQueryable<T>)
				{
					if (assc) Enum = (Enum as IQueryable<T>).OrderBy(uconvertexpr_e);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(uconvertexpr_e);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (assc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ug);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ug);
				}
				else
				{
					if (assc) Enum = Enum.OrderBy(ug);
					else Enum = Enum.OrderByDescending(ug);
				}
			}

			/// <summary>
			/// Emits SQL from this.Ascending only; the Asc override that Append accepts plays no
			/// part here. A comma is prefixed only when OrderExpr already holds a key. For example,
			/// an existing "A ASC" becomes "A ASC, " followed by the quoted column and DESC.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string concat = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				// Without an appended path, the column is qualified by the mapped "dbo" schema and
				// the Announcements table, each name wrapped in rspecs._elq and rspecs._erq.
				// Otherwise sqlexpr.CurrentPath supplies the qualifier.
				if (!sqlexpr.PathAppended)
				{
					sqlexpr.OrderExpr.Append(concat + rspecs.mapSchema("dbo") + rspecs._elq + "Announcements" + rspecs._erq + "." + rspecs._elq + "ExpireDate" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
				else
				{
					sqlexpr.OrderExpr.Append(concat + sqlexpr.CurrentPath + rspecs._elq + "ExpireDate" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
			}
			/// <summary>
			/// Fills _thenBys with the sorts allowed after ExpireDate. This covers every other
			/// scalar column of the table and the three reference sorts, but never ExpireDate
			/// itself, so a column cannot repeat within one chain.
			/// </summary>
			protected override void loadOptions()
			{
				// The first constructor flag is false for ID, CreatedDate, DispOrder and Title and
				// true for the rest. The date sorts also pass true as the second flag.
				List<SortNode> fl = new List<SortNode>
				{
					new IDSort(false, false, false, false),
					new CreatedDateSort(false, false, false, false),
					new DispOrderSort(false, false, false, false),
					new TitleSort(false, false, false, false),
					new LastModifiedSort(true, true, false, false), 
					new ApplicationIDSort(true, false, false, false),
					new CreatedUserIDSort(true, false, false, false),
					new GroupIDSort(true, false, false, false)
				};

				fl.AddRange(new SortNode[]
				{
					new Application_RefSort(true, false, false), 
					new UserGroupRefSort(true, false, false), 
					new UserRefSort(true, false, false)
				});

				// Below the top of a chain, every option is marked as non-top. One node is also
				// carried over from the previous node's options: the first that derives from
				// CurrTableSortBase. That keeps a route back to the current table's sorts.
				if (!IsTopChain)
				{
					foreach (SortNode node in fl)
					{
						node.IsTopChain = false;
					}
					if (this.PrevBy != null)
					{
						foreach (SortNode sn in this.PrevBy.ThenBys)
						{
							if (sn is CurrTableSortBase)
							{
								fl.Add(sn);
								// Stops at the first match, so at most one carried-over node is
								// added.
								break;
							}
						}
					}
				}
				this._thenBys = fl.ToArray();
			}
		}
		
		/// <summary>
		/// Sort node for the LastModified column. It follows the same pattern as ExpireDateSort but
		/// also carries its own constructors, names and chaining entry points.
		/// </summary>
		public class LastModifiedSort : SortNode
		{
			public LastModifiedSort() : base() { }

			/// <summary>
			/// The three-flag constructor leaves IsBool at its default; the four-flag one sets it
			/// too.
			/// </summary>
			public LastModifiedSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
			}

			public LastModifiedSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				: base()
			{
				IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
			}

			/// <summary>
			/// Returns a fresh node with default flags; the nullable, wrapped and named settings
			/// given to this instance are not copied.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new LastModifiedSort();
			}

			public override string Name
			{
				get { return "LastModified"; }
			}

			public override string Property
			{
				get { return "LastModified"; }
			}

			/// <summary>
			/// Next always reads null and ignores assignments, so chaining runs through CurrThenBy
			/// rather than Next.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Applies this column, then recurses into the selected follow-up node while each step
			/// succeeds. A chain of LastModified then ApplicationID therefore yields
			/// OrderBy(LastModified).ThenBy(ApplicationID) on an unordered source.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode n;
				Append(ref Enum, out n, out Suc);
				if (n.CurrThenBy != null && Suc) n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			/// <summary>
			/// Passes a null direction, so the node's own Ascending flag decides the order.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) 
			{
				Suc = true;
				next = this;
				bool assc = Asc.HasValue ? Asc.Value : this.Ascending;

				ParameterExpression d = Provider.p == null ? 
					Expression.Parameter(typeof(T), "d") : 
					Provider.p;
				// The key type is DateTime?, matching the nullable flag that other nodes pass when
				// they list LastModifiedSort as an option.
				Expression<Func<T, DateTime?>> uconvertexpr_e = Expression.Lambda(
					Provider.Accessor == null ? Expression.PropertyOrField(d, "LastModified") :
					Expression.PropertyOrField(Provider.Accessor, "LastModified"),
					d
				) as Expression<Func<T, DateTime?>>;
				Func<T, DateTime?> ug = uconvertexpr_e.Compile();
		
				// Same four-way dispatch as ExpireDateSort: the ordered-queryable test must
				// precede the plain-queryable test.
				if (Enum is IOrderedQueryable<T>)
				{
					if (assc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(uconvertexpr_e);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(uconvertexpr_e);
				}
				else if (Enum is IQueryable<T>)
				{
					if (assc) Enum = (Enum as IQueryable<T>).OrderBy(uconvertexpr_e);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(uconvertexpr_e);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (assc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ug);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ug);
				}
				else
				{
					if (assc) Enum = Enum.OrderBy(ug);
					else Enum = Enum.OrderByDescending(ug);
				}
			}

			/// <summary>
			/// Stores p in Provider.p before building the key from cac, so later parameterless
			/// Appends bind to this same parameter.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var assc = Asc.HasValue ? Asc.Value : this.Ascending;

				Provider.p = p;
				Expression<Func<T, DateTime?>> uconvertexpr_e = Expression.Lambda(
					Expression.PropertyOrField(cac, "LastModified"),
					p
				) as Expression<Func<T, DateTime?>>;
				Func<T, DateTime?> ug = uconvertexpr_e.Compile();

				if (Enum is IOrderedQueryable<T>)
				{
					if (assc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(uconvertexpr_e);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(uconvertexpr_e);
				}
				else if (Enum is IQueryable<T>)
				{
					if (assc) Enum = (Enum as IQueryable<T>).OrderBy(uconvertexpr_e);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(uconvertexpr_e);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (assc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ug);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ug);
				}
				else
				{
					if (assc) Enum = Enum.OrderBy(ug);
					else Enum = Enum.OrderByDescending(ug);
				}
			}

			/// <summary>
			/// Direction comes only from this.Ascending. The separator, schema and path rules are
			/// the same as for ExpireDate.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string concat = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
				{
					sqlexpr.OrderExpr.Append(concat + rspecs.mapSchema("dbo") + rspecs._elq + "Announcements" + rspecs._erq + "." + rspecs._elq + "LastModified" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
				else
				{
					sqlexpr.OrderExpr.Append(concat + sqlexpr.CurrentPath + rspecs._elq + "LastModified" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
			}
			/// <summary>
			/// Options mirror ExpireDateSort's, with ExpireDateSort offered in place of
			/// LastModified, so this node is never followed by itself.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> fl = new List<SortNode>
				{
					new IDSort(false, false, false, false),
					new CreatedDateSort(false, false, false, false),
					new DispOrderSort(false, false, false, false),
					new TitleSort(false, false, false, false),
					new ExpireDateSort(true, true, false, false), 
					new ApplicationIDSort(true, false, false, false),
					new CreatedUserIDSort(true, false, false, false),
					new GroupIDSort(true, false, false, false)
				};

				fl.AddRange(new SortNode[]
				{
					new Application_RefSort(true, false, false), 
					new UserGroupRefSort(true, false, false), 
					new UserRefSort(true, false, false)
				});

				// Non-top nodes mark their options as non-top and carry over at most one
				// CurrTableSortBase node from the previous node's options.
				if (!IsTopChain)
				{
					foreach (SortNode node in fl)
					{
						node.IsTopChain = false;
					}
					if (this.PrevBy != null)
					{
						foreach (SortNode sn in this.PrevBy.ThenBys)
						{
							if (sn is CurrTableSortBase)
							{
								fl.Add(sn);
								break;
							}
						}
					}
				}
				this._thenBys = fl.ToArray();
			}
		}
		
		/// <summary>
		/// Sort node for the string column ApplicationID. Its key lambda is typed Func&lt;T,
		/// string&gt;, so ordering follows string comparison.
		/// </summary>
		public class ApplicationIDSort : SortNode
		{
			public ApplicationIDSort() : base() { }

			public ApplicationIDSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
			}

			public ApplicationIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				: base()
			{
				IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
			}

			/// <summary>
			/// Defaults apply to the new instance; this node's flag values are not copied.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new ApplicationIDSort();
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
				get { return null; }
				set { }
			}

			/// <summary>
			/// Applies this key, then lets the chosen follow-up node add further keys, stopping
			/// when a step reports failure.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode n;
				Append(ref Enum, out n, out Suc);
				if (n.CurrThenBy != null && Suc) n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) 
			{
				Suc = true;
				next = this;
				bool assc = Asc.HasValue ? Asc.Value : this.Ascending;

				// Shares Provider.p with earlier nodes when it is set; otherwise it makes a fresh
				// parameter named "d".
				ParameterExpression d = Provider.p == null ? 
					Expression.Parameter(typeof(T), "d") : 
					Provider.p;
				Expression<Func<T, string>> uconvertexpr_e = Expression.Lambda(
					Provider.Accessor == null ? Expression.PropertyOrField(d, "ApplicationID") :
					Expression.PropertyOrField(Provider.Accessor, "ApplicationID"),
					d
				) as Expression<Func<T, string>>;
				Func<T, string> ug = uconvertexpr_e.Compile();
		
				// Ordered inputs get ThenBy so earlier keys keep priority; unordered inputs start
				// a new ordering.
				if (Enum is IOrderedQueryable<T>)
				{
					if (assc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(uconvertexpr_e);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(uconvertexpr_e);
				}
				else if (Enum is IQueryable<T>)
				{
					if (assc) Enum = (Enum as IQueryable<T>).OrderBy(uconvertexpr_e);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(uconvertexpr_e);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (assc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ug);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ug);
				}
				else
				{
					if (assc) Enum = Enum.OrderBy(ug);
					else Enum = Enum.OrderByDescending(ug);
				}
			}

			/// <summary>
			/// Records p in Provider.p, then reads ApplicationID from cac rather than from the
			/// parameter itself.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var assc = Asc.HasValue ? Asc.Value : this.Ascending;

				Provider.p = p;
				Expression<Func<T, string>> uconvertexpr_e = Expression.Lambda(
					Expression.PropertyOrField(cac, "ApplicationID"),
					p
				) as Expression<Func<T, string>>;
				Func<T, string> ug = uconvertexpr_e.Compile();

				if (Enum is IOrderedQueryable<T>)
				{
					if (assc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(uconvertexpr_e);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(uconvertexpr_e);
				}
				else if (Enum is IQueryable<T>)
				{
					if (assc) Enum = (Enum as IQueryable<T>).OrderBy(uconvertexpr_e);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(uconvertexpr_e);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (assc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ug);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ug);
				}
				else
				{
					if (assc) Enum = Enum.OrderBy(ug);
					else Enum = Enum.OrderByDescending(ug);
				}
			}

			/// <summary>
			/// Appends the quoted ApplicationID column with ASC or DESC, comma-separated from any
			/// earlier keys.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string concat = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
				{
					sqlexpr.OrderExpr.Append(concat + rspecs.mapSchema("dbo") + rspecs._elq + "Announcements" + rspecs._erq + "." + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
				else
				{
					sqlexpr.OrderExpr.Append(concat + sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
				}
			}
			/// <summary>
			/// Lists every other column and the three reference sorts. Both date sorts are included
			/// with the nullable and wrapped flags set, while ApplicationID is left out to avoid
			/// repeating it.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> fl = new List<SortNode>
				{
					new IDSort(false, false, false, false),
					new CreatedDateSort(false, false, false, false),
					new DispOrderSort(false, false, false, false),
					new TitleSort(false, false, false, false),
					new ExpireDateSort(true, true, false, false), 
					new LastModifiedSort(true, true, false, false),
					new CreatedUserIDSort(true, false, false, false),
					new GroupIDSort(true, false, false, false)
				};

				fl.AddRange(new SortNode[]
				{
					new Application_RefSort(true, false, false), 
					new UserGroupRefSort(true, false, false), 
					new UserRefSort(true, false, false)
				});

				if (!IsTopChain)
				{
					foreach (SortNode node in fl)
					{
						node.IsTopChain = false;
					}
					// Only the first CurrTableSortBase among the previous node's options is
					// carried over.
					if (this.PrevBy != null)
					{
						foreach (SortNode sn in this.PrevBy.ThenBys)
						{
							if (sn is CurrTableSortBase)
							{
								fl.Add(sn);
								break;
							}
						}
					}
				}
				this._thenBys = fl.ToArray();
			}
		}
		
		public partial class CreatedUserIDSort : SortNode
		{
			/// <summary>
			/// Constructors set the same nullable, wrapped, bool and named flags as the other
			/// nodes.
			/// </summary>
			public CreatedUserIDSort() : base() { }

			public CreatedUserIDSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
			}

			public CreatedUserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				: base()
			{
				IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
			}

			/// <summary>
			/// Returns a default-flag CreatedUserID node; this instance's flags are not copied.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new CreatedUserIDSort();
			}

			public override string Name
			{
				get { return "CreatedUserID"; }
			}

			public override string Property
			{
				get { return "CreatedUserID"; }
			}

			/// <summary>
			/// Always null, with writes ignored, as in the other nodes; follow-ups come from
			/// CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends this column, then hands the sequence to the follow-up node while Suc stays
			/// true.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode n;
				Append(ref Enum, out n, out Suc);
				if (n.CurrThenBy != null && Suc) n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			/// <summary>
			/// A null direction means the node's Ascending flag decides the order.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
		}
		#endregion
    }
}
