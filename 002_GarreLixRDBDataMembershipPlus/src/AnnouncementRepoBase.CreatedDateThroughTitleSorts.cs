/*
 * Defines sort nodes for the Announcements columns CreatedDate, DispOrder and Title, plus the
 * follow-on options of IDSort and the first members of ExpireDateSort. Each node can order a
 * sequence in memory with a compiled delegate, order an IQueryable with an expression tree, or
 * write one ORDER BY term into a SqlQueryExpr. UpdateQuery applies a node and then hands the
 * sequence to that node's CurrThenBy, so a chain of nodes becomes OrderBy followed by ThenBy
 * calls. loadOptions fills _thenBys with the sorts that may follow a node, always leaving out the
 * node's own column. The overloads share state through Provider.p and Provider.Accessor.
 */
using GarreLix;
using GarreLix.RDB;
using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus {
	public abstract partial class AnnouncementRepoBase: IJointSet {
		public partial class IDSort : SortNode {
			/// <summary>
			/// Builds the follow-on sorts for the ID column: eight column sorts other than ID, then
			/// three reference sorts. The flags passed to ExpireDate, LastModified, ApplicationID,
			/// CreatedUserID and GroupID differ from those passed to the first three.
			/// </summary>
			protected override void loadOptions() {
				List<SortNode> mainchain = new List<SortNode> {
					new AnnouncementRepoBase.CreatedDateSort(false, false, false, false), new AnnouncementRepoBase.DispOrderSort(false, false, false, false), 
					new AnnouncementRepoBase.TitleSort(false, false, false, false), new AnnouncementRepoBase.ExpireDateSort(true, true, false, false), 
					new AnnouncementRepoBase.LastModifiedSort(true, true, false, false), new AnnouncementRepoBase.ApplicationIDSort(true, false, false, false), 
					new AnnouncementRepoBase.CreatedUserIDSort(true, false, false, false), new AnnouncementRepoBase.GroupIDSort(true, false, false, false) 
				};
				mainchain.AddRange(new SortNode[] { new AnnouncementRepoBase.Application_RefSort(true, false, false),  
				new AnnouncementRepoBase.UserGroupRefSort(true, false, false),  new AnnouncementRepoBase.UserRefSort(true, false, false) });

				// Below the top of a chain, every candidate is flagged as not top chain. Only the
				// first CurrTableSortBase found in the previous node's ThenBys is carried over,
				// and only when PrevBy is set.
				if (!IsTopChain) {
					foreach (SortNode node in mainchain) {
						node.IsTopChain = false;
					}

					if(PrevBy != null) {
						foreach (SortNode node in PrevBy.ThenBys) {
							if (node is CurrTableSortBase) {
								mainchain.Add(node);
								break;
							}
						}
					}
				}

				// ToArray takes a snapshot, so _thenBys does not change if the list is edited
				// afterwards.
				_thenBys = mainchain.ToArray();
			} /* loadOptions */
		}

		/// <summary>
		/// Sort node for the non-nullable DateTime column CreatedDate. It is used for in-memory,
		/// queryable and SQL ordering.
		/// </summary>
		public class CreatedDateSort : SortNode {
			/// <summary>
			/// CreateNode uses this constructor, so every flag keeps its default value.
			/// </summary>
			public CreatedDateSort() {}

			public CreatedDateSort(bool nullable, bool wrapped, bool isnamed) {
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// Same as the three-flag constructor, but also sets IsBool.
			/// </summary>
			public CreatedDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed) {
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// Returns a new node with default flags. It does not copy this node's flags or
			/// direction.
			/// </summary>
			public override SortNode CreateNode() => new AnnouncementRepoBase.CreatedDateSort();

			public override string Name => "CreatedDate";

			public override string Property => "CreatedDate";

			/// <summary>
			/// A column sort has no Next. The setter discards the value, and chaining goes through
			/// CurrThenBy.
			/// </summary>
			public override SortNode Next {
				get=> null;
				set {}
			}

			/// <summary>
			/// Append sets temp to this node, so the recursion follows this node's own CurrThenBy.
			/// Example: CreatedDate followed by Title gives OrderBy(CreatedDate) first. Title's
			/// Append then sees an ordered sequence and adds ThenBy(Title).
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
				SortNode temp;

				Append(ref Enum, out temp, out Suc);
				if (temp.CurrThenBy != null && Suc) {
					temp.CurrThenBy.UpdateQuery(ref Enum, out Suc);
				}
			}

			/// <summary>
			/// Passing null for Asc makes the node use its own Ascending setting.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
				Append(ref Enum, null, out next, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
				Suc = true;
				next = this;

				// An explicit Asc overrides the node's stored direction for this call only.
				bool Ascending = Asc ?? this.Ascending;

				// Reuses the parameter left in Provider.p by the explicit-parameter overload, and
				// otherwise makes a parameter named "d". When Provider.Accessor is set,
				// CreatedDate is read from that expression instead of from the element itself.
				var param = Provider.p ?? Expression.Parameter(typeof(T), "d");
				// The 'as' cast works only if the member is exactly DateTime; otherwise exp is
				// null.
				var exp = (Provider.Accessor == null ? 
					Expression.Lambda(Expression.PropertyOrField(param, "CreatedDate"), param) :
					Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "CreatedDate"), param))
					as Expression<Func<T, DateTime>>;

				// The compiled delegate is needed only by the two in-memory branches, but it is
				// built on every call.
				var func = exp.Compile();

				// IOrderedQueryable must be tested before IQueryable, because an ordered query is
				// also an IQueryable. The queryable branches pass the expression so the LINQ
				// provider can translate it. An already ordered source gets ThenBy, so this column
				// becomes a secondary key.
				if (Enum is IOrderedQueryable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedQueryable<T>).ThenBy(exp) :
						(Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				} else if (Enum is IQueryable<T>) {
					Enum = Ascending ?
						(Enum as IQueryable<T>).OrderBy(exp) :
						(Enum as IQueryable<T>).OrderByDescending(exp);
				} else if (Enum is IOrderedEnumerable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedEnumerable<T>).ThenBy(func) :
						(Enum as IOrderedEnumerable<T>).ThenByDescending(func);
				} else {
					// A plain sequence starts a new ordering, so any earlier order is only kept
					// among ties.
					Enum = Ascending ? Enum.OrderBy(func) : Enum.OrderByDescending(func);
				}
			}

			/// <summary>
			/// Orders by CreatedDate read from cac, a lambda over p. Storing p in Provider.p lets
			/// later calls of the other overload build lambdas over the same parameter.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, 
			out SortNode next, out bool Suc) {
				Suc = true;
				next = this;

				bool Ascending = Asc ?? this.Ascending;

				Provider.p = p;
				var exp = Expression.Lambda(Expression.PropertyOrField(cac, "CreatedDate"), p)
					as Expression<Func<T, DateTime>>;

				var func = exp.Compile();

				if (Enum is IOrderedQueryable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedQueryable<T>).ThenBy(exp) :
						(Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				} else if (Enum is IQueryable<T>) {
					Enum = Ascending ?
						(Enum as IQueryable<T>).OrderBy(exp) :
						(Enum as IQueryable<T>).OrderByDescending(exp);
				} else if (Enum is IOrderedEnumerable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedEnumerable<T>).ThenBy(func) :
						(Enum as IOrderedEnumerable<T>).ThenByDescending(func);
				} else {
					Enum = Ascending ? Enum.OrderBy(func) : Enum.OrderByDescending(func);
				}
			}

			/// <summary>
			/// Appends one ORDER BY term to OrderExpr, with a leading ", " if a term is already
			/// there. Example: with one earlier term and Ascending false, it appends ", " then the
			/// mapped schema, the quoted Announcements, ".", the quoted CreatedDate and " DESC".
			/// The direction always comes from Ascending here.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
				var colAsc = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

				// Without an appended path, the column is qualified with the mapped dbo schema and
				// the Announcements table. Otherwise sqlexpr.CurrentPath is the prefix.
				if (!sqlexpr.PathAppended) {
					sqlexpr.OrderExpr.Append(string.Concat(colAsc, rspecs.mapSchema("dbo"), rspecs._elq, 
						"Announcements", rspecs._erq, ".", rspecs._elq, "CreatedDate", rspecs._erq, " ",
						Ascending ? "ASC" : "DESC"));
				} else {
					sqlexpr.OrderExpr.Append(string.Concat(colAsc, sqlexpr.CurrentPath, rspecs._elq, "CreatedDate", 
						rspecs._erq, " ", Ascending ? "ASC" : "DESC"));
				}
				return;
			}

			/// <summary>
			/// Same pattern as IDSort.loadOptions, with ID in the list and CreatedDate left out.
			/// </summary>
			protected override void loadOptions() {
				List<SortNode> mainchain = new List<SortNode> { 
					new AnnouncementRepoBase.IDSort(false, false, false, false), new AnnouncementRepoBase.DispOrderSort(false, false, false, false), 
					new AnnouncementRepoBase.TitleSort(false, false, false, false), new AnnouncementRepoBase.ExpireDateSort(true, true, false, false), 
					new AnnouncementRepoBase.LastModifiedSort(true, true, false, false), new AnnouncementRepoBase.ApplicationIDSort(true, false, false, false), 
					new AnnouncementRepoBase.CreatedUserIDSort(true, false, false, false), new AnnouncementRepoBase.GroupIDSort(true, false, false, false) 
				};
				mainchain.AddRange(new SortNode[] { new AnnouncementRepoBase.Application_RefSort(true, false, false),  
				new AnnouncementRepoBase.UserGroupRefSort(true, false, false),  new AnnouncementRepoBase.UserRefSort(true, false, false) });

				if (!IsTopChain) {
					foreach (SortNode node in mainchain) {
						node.IsTopChain = false;
					}

					if(PrevBy != null) {
						foreach (SortNode node in PrevBy.ThenBys) {
							if (node is CurrTableSortBase) {
								mainchain.Add(node);
								break;
							}
						}
					}
				}

				_thenBys = mainchain.ToArray();
			}
		}

		/// <summary>
		/// Sort node for the int column DispOrder. It has the same structure and call flow as
		/// CreatedDateSort.
		/// </summary>
		public class DispOrderSort : SortNode {
			/// <summary>
			/// Used by CreateNode; all flags keep their defaults.
			/// </summary>
			public DispOrderSort() {}

			public DispOrderSort(bool nullable, bool wrapped, bool isnamed) {
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}

			public DispOrderSort(bool nullable, bool wrapped, bool isbool, bool isnamed) {
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// Returns a new node with default flags and direction.
			/// </summary>
			public override SortNode CreateNode() => new AnnouncementRepoBase.DispOrderSort();

			public override string Name => "DispOrder";

			public override string Property => "DispOrder";

			/// <summary>
			/// Always null; assignments are ignored.
			/// </summary>
			public override SortNode Next {
				get=> null;
				set {}
			}

			/// <summary>
			/// Applies DispOrder, then recurses into this node's CurrThenBy while Suc stays true.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
				SortNode temp;

				Append(ref Enum, out temp, out Suc);
				if (temp.CurrThenBy != null && Suc) {
					temp.CurrThenBy.UpdateQuery(ref Enum, out Suc);
				}
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
				Append(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Same dispatch as CreatedDateSort. The member must be exactly int for the cast to
			/// Expression&lt;Func&lt;T, int&gt;&gt; to succeed.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
				Suc = true;
				next = this;

				bool Ascending = Asc ?? this.Ascending;

				var param = Provider.p ?? Expression.Parameter(typeof(T), "d");
				var exp = (Provider.Accessor == null ? 
					Expression.Lambda(Expression.PropertyOrField(param, "DispOrder"), param) :
					Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "DispOrder"), param))
					as Expression<Func<T, int>>;

				var func = exp.Compile();

				// The ordered checks come before the unordered ones, so an existing order gets
				// ThenBy rather than being replaced.
				if (Enum is IOrderedQueryable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedQueryable<T>).ThenBy(exp) :
						(Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				} else if (Enum is IQueryable<T>) {
					Enum = Ascending ?
						(Enum as IQueryable<T>).OrderBy(exp) :
						(Enum as IQueryable<T>).OrderByDescending(exp);
				} else if (Enum is IOrderedEnumerable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedEnumerable<T>).ThenBy(func) :
						(Enum as IOrderedEnumerable<T>).ThenByDescending(func);
				} else {
					Enum = Ascending ? Enum.OrderBy(func) : Enum.OrderByDescending(func);
				}
			}

			/// <summary>
			/// Stores p in Provider.p for later nodes and reads DispOrder through cac.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, 
			out SortNode next, out bool Suc) {
				Suc = true;
				next = this;

				bool Ascending = Asc ?? this.Ascending;

				Provider.p = p;
				var exp = Expression.Lambda(Expression.PropertyOrField(cac, "DispOrder"), p)
					as Expression<Func<T, int>>;

				var func = exp.Compile();

				if (Enum is IOrderedQueryable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedQueryable<T>).ThenBy(exp) :
						(Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				} else if (Enum is IQueryable<T>) {
					Enum = Ascending ?
						(Enum as IQueryable<T>).OrderBy(exp) :
						(Enum as IQueryable<T>).OrderByDescending(exp);
				} else if (Enum is IOrderedEnumerable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedEnumerable<T>).ThenBy(func) :
						(Enum as IOrderedEnumerable<T>).ThenByDescending(func);
				} else {
					Enum = Ascending ? Enum.OrderBy(func) : Enum.OrderByDescending(func);
				}
			}

			/// <summary>
			/// Writes the DispOrder term, comma-separated from any earlier term. It is
			/// table-qualified unless a path is appended.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
				var colAsc = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

				if (!sqlexpr.PathAppended) {
					sqlexpr.OrderExpr.Append(string.Concat(colAsc, rspecs.mapSchema("dbo"), rspecs._elq, 
						"Announcements", rspecs._erq, ".", rspecs._elq, "DispOrder", rspecs._erq, " ",
						Ascending ? "ASC" : "DESC"));
				} else {
					sqlexpr.OrderExpr.Append(string.Concat(colAsc, sqlexpr.CurrentPath, rspecs._elq, "DispOrder", 
						rspecs._erq, " ", Ascending ? "ASC" : "DESC"));
				}
				return;
			}

			/// <summary>
			/// Follow-on sorts for DispOrder: every listed column except DispOrder, plus the three
			/// reference sorts.
			/// </summary>
			protected override void loadOptions() {
				List<SortNode> mainchain = new List<SortNode> { 
					new AnnouncementRepoBase.IDSort(false, false, false, false), new AnnouncementRepoBase.CreatedDateSort(false, false, false, false), 
					new AnnouncementRepoBase.TitleSort(false, false, false, false), new AnnouncementRepoBase.ExpireDateSort(true, true, false, false), 
					new AnnouncementRepoBase.LastModifiedSort(true, true, false, false), new AnnouncementRepoBase.ApplicationIDSort(true, false, false, false), 
					new AnnouncementRepoBase.CreatedUserIDSort(true, false, false, false), new AnnouncementRepoBase.GroupIDSort(true, false, false, false) 
				};
				mainchain.AddRange(new SortNode[] { new AnnouncementRepoBase.Application_RefSort(true, false, false),  
				new AnnouncementRepoBase.UserGroupRefSort(true, false, false),  new AnnouncementRepoBase.UserRefSort(true, false, false) });

				if (!IsTopChain) {
					foreach (SortNode node in mainchain) {
						node.IsTopChain = false;
					}

					if(PrevBy != null) {
						foreach (SortNode node in PrevBy.ThenBys) {
							if (node is CurrTableSortBase) {
								mainchain.Add(node);
								break;
							}
						}
					}
				}

				_thenBys = mainchain.ToArray();
			}
		}

		/// <summary>
		/// Sort node for the string column Title. In memory, the order follows the default string
		/// comparer; for queryables, the provider decides.
		/// </summary>
		public class TitleSort : SortNode {
			/// <summary>
			/// Used by CreateNode; all flags keep their defaults.
			/// </summary>
			public TitleSort() {}

			public TitleSort(bool nullable, bool wrapped, bool isnamed) {
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}

			public TitleSort(bool nullable, bool wrapped, bool isbool, bool isnamed) {
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// Returns a fresh node and does not copy this node's settings.
			/// </summary>
			public override SortNode CreateNode() => new AnnouncementRepoBase.TitleSort();

			public override string Name => "Title";

			public override string Property => "Title";

			/// <summary>
			/// Always null; assignments are ignored.
			/// </summary>
			public override SortNode Next {
				get=> null;
				set {}
			}

			/// <summary>
			/// Applies Title, then passes the sequence to CurrThenBy when one is selected.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
				SortNode temp;

				Append(ref Enum, out temp, out Suc);
				if (temp.CurrThenBy != null && Suc) {
					temp.CurrThenBy.UpdateQuery(ref Enum, out Suc);
				}
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
				Append(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// The member must be exactly string for the Expression&lt;Func&lt;T, string&gt;&gt;
			/// cast to succeed. The parameter and accessor come from Provider as in the other
			/// nodes.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
				Suc = true;
				next = this;

				bool Ascending = Asc ?? this.Ascending;

				var param = Provider.p ?? Expression.Parameter(typeof(T), "d");
				var exp = (Provider.Accessor == null ? 
					Expression.Lambda(Expression.PropertyOrField(param, "Title"), param) :
					Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "Title"), param))
					as Expression<Func<T, string>>;

				var func = exp.Compile();

				// An ordered source gains Title as a further key. An unordered source is ordered
				// by Title first.
				if (Enum is IOrderedQueryable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedQueryable<T>).ThenBy(exp) :
						(Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				} else if (Enum is IQueryable<T>) {
					Enum = Ascending ?
						(Enum as IQueryable<T>).OrderBy(exp) :
						(Enum as IQueryable<T>).OrderByDescending(exp);
				} else if (Enum is IOrderedEnumerable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedEnumerable<T>).ThenBy(func) :
						(Enum as IOrderedEnumerable<T>).ThenByDescending(func);
				} else {
					Enum = Ascending ? Enum.OrderBy(func) : Enum.OrderByDescending(func);
				}
			}

			/// <summary>
			/// Explicit-parameter variant: it records p in Provider.p and reads Title from cac.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, 
			out SortNode next, out bool Suc) {
				Suc = true;
				next = this;

				bool Ascending = Asc ?? this.Ascending;

				Provider.p = p;
				var exp = Expression.Lambda(Expression.PropertyOrField(cac, "Title"), p)
					as Expression<Func<T, string>>;

				var func = exp.Compile();

				if (Enum is IOrderedQueryable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedQueryable<T>).ThenBy(exp) :
						(Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				} else if (Enum is IQueryable<T>) {
					Enum = Ascending ?
						(Enum as IQueryable<T>).OrderBy(exp) :
						(Enum as IQueryable<T>).OrderByDescending(exp);
				} else if (Enum is IOrderedEnumerable<T>) {
					Enum = Ascending ?
						(Enum as IOrderedEnumerable<T>).ThenBy(func) :
						(Enum as IOrderedEnumerable<T>).ThenByDescending(func);
				} else {
					Enum = Ascending ? Enum.OrderBy(func) : Enum.OrderByDescending(func);
				}
			}

			/// <summary>
			/// Adds the Title term with ASC or DESC taken from Ascending, separated by ", " from
			/// earlier terms.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
				var colAsc = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

				if (!sqlexpr.PathAppended) {
					sqlexpr.OrderExpr.Append(string.Concat(colAsc, rspecs.mapSchema("dbo"), rspecs._elq, 
						"Announcements", rspecs._erq, ".", rspecs._elq, "Title", rspecs._erq, " ",
						Ascending ? "ASC" : "DESC"));
				} else {
					sqlexpr.OrderExpr.Append(string.Concat(colAsc, sqlexpr.CurrentPath, rspecs._elq, "Title", 
						rspecs._erq, " ", Ascending ? "ASC" : "DESC"));
				}
				return;
			}

			/// <summary>
			/// Follow-on sorts for Title: every listed column except Title, plus the three
			/// reference sorts.
			/// </summary>
			protected override void loadOptions() {
				List<SortNode> mainchain = new List<SortNode> { 
					new AnnouncementRepoBase.IDSort(false, false, false, false), new AnnouncementRepoBase.CreatedDateSort(false, false, false, false), 
					new AnnouncementRepoBase.DispOrderSort(false, false, false, false), new AnnouncementRepoBase.ExpireDateSort(true, true, false, false), 
					new AnnouncementRepoBase.LastModifiedSort(true, true, false, false), new AnnouncementRepoBase.ApplicationIDSort(true, false, false, false), 
					new AnnouncementRepoBase.CreatedUserIDSort(true, false, false, false), new AnnouncementRepoBase.GroupIDSort(true, false, false, false) 
				};
				mainchain.AddRange(new SortNode[] { new AnnouncementRepoBase.Application_RefSort(true, false, false),  
				new AnnouncementRepoBase.UserGroupRefSort(true, false, false),  new AnnouncementRepoBase.UserRefSort(true, false, false) });

				if (!IsTopChain) {
					foreach (SortNode node in mainchain) {
						node.IsTopChain = false;
					}

					if(PrevBy != null) {
						foreach (SortNode node in PrevBy.ThenBys) {
							if (node is CurrTableSortBase) {
								mainchain.Add(node);
								break;
							}
						}
					}
				}

				_thenBys = mainchain.ToArray();
			}
		}

		public partial class ExpireDateSort : SortNode {
			/// <summary>
			/// Used by CreateNode; all flags keep their defaults.
			/// </summary>
			public ExpireDateSort() {}

			/// <summary>
			/// The three-flag form sets IsNullable, IsNullWrapped and IsItemNamed, and leaves
			/// IsBool unchanged.
			/// </summary>
			public ExpireDateSort(bool nullable, bool wrapped, bool isnamed) {
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}

			public ExpireDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed) {
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// Gives a new ExpireDateSort with default flags.
			/// </summary>
			public override SortNode CreateNode() => new AnnouncementRepoBase.ExpireDateSort();

			public override string Name => "ExpireDate";

			public override string Property => "ExpireDate";

			/// <summary>
			/// Always null; assignments are ignored.
			/// </summary>
			public override SortNode Next {
				get=> null;
				set {}
			}

			/// <summary>
			/// Applies ExpireDate through Append, then continues with CurrThenBy if one is set and
			/// Suc is true.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
				SortNode temp;

				Append(ref Enum, out temp, out Suc);
				if (temp.CurrThenBy != null && Suc) {
					temp.CurrThenBy.UpdateQuery(ref Enum, out Suc);
				}
			}

			/// <summary>
			/// Passes null so that the node's own Ascending decides the direction.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
				Append(ref Enum, null, out next, out Suc);
			}
		}
	}
}
