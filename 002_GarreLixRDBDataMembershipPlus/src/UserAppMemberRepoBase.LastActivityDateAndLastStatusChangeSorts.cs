/*
 * Builds the ordering for UserAppMembers rows on the IconMime, LastActivityDate, LastStatusChange
 * and MemberStatus columns, in two forms. ToSql appends a quoted ORDER BY term to the shared
 * SqlQueryExpr.OrderExpr buffer, while the Append overloads add OrderBy or ThenBy calls to a LINQ
 * sequence. UpdateQuery applies a node and then passes the sequence to that node's CurrThenBy, so
 * a chain of nodes sorts by each key in turn. Each loadOptions fills _thenBys with the sorts that
 * may follow a node. The Append overloads share Provider.p: the overload that takes a parameter
 * stores it, and the others reuse it, so lambdas built later bind to the same parameter.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Runtime.Caching;

	#region Sort Nodes

	public abstract partial class UserAppMemberRepoBase : IJointSet
	{
		#region IconMime Sort

		public partial class IconMimeSort : SortNode
		{
			/// <summary>
			/// Appends one ORDER BY term for IconMime; the direction comes only from Ascending,
			/// because this method takes no per-call override.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// The separator is empty only while the buffer is empty, so two calls give "A ASC,
				// B DESC" with no leading comma.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				// With a path already appended, the column is qualified by sqlexpr.CurrentPath;
				// otherwise by the schema mapped from dbo plus the UserAppMembers table, each name
				// wrapped in the quote strings _elq and _erq.
				switch (sqlexpr.PathAppended)
				{
					case true:
						sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "IconMime" + rspecs._erq + @" " + (Ascending ? "ASC" : "DESC"));
						break;
					default:
						sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + @"." + rspecs._elq + "IconMime" + rspecs._erq + @" " + (Ascending ? "ASC" : "DESC"));
						break;
				}//switch
			}

			/// <summary>
			/// Rebuilds the list of sorts that may follow IconMime in a chain; callers pick the
			/// next key from _thenBys.
			/// </summary>
			protected override void loadOptions()
			{
				// Lists every other column sort of this table and leaves out IconMime, so the same
				// column is not offered again right after itself.
				var sorts = new List<SortNode>(new SortNode[]{
					new UserAppMemberRepoBase.ApplicationIDSort(false, false, false, false),
					new UserAppMemberRepoBase.UserIDSort(false, false, false, false),
					new UserAppMemberRepoBase.EmailSort(false, false, false, false),
					new UserAppMemberRepoBase.AcceptChatInvitationSort(true, true, true, false),
					new UserAppMemberRepoBase.AcceptLanguagesSort(true, false, false, false),
					new UserAppMemberRepoBase.IconLastModifiedSort(true, true, false, false),
					new UserAppMemberRepoBase.LastActivityDateSort(true, true, false, false),
					new UserAppMemberRepoBase.LastStatusChangeSort(true, true, false, false),
					new UserAppMemberRepoBase.MemberStatusSort(true, false, false, false),
					new UserAppMemberRepoBase.SearchListingSort(true, true, true, false)});
				// The two reference sorts come after the column sorts, so column options keep the
				// lower positions in _thenBys.
				sorts.AddRange(new SortNode[] {
					new Application_RefSort(false, false, false),
					new UserRefSort(false, false, false)});
				// Below the top of a chain, each option is marked non-top as well, so its own
				// loadOptions also takes this branch and the flag passes down the chain.
				if (!this.IsTopChain)
				{
					foreach (SortNode sort in sorts)
					{
						sort.IsTopChain = false;
					}//for
					// A non-top node with no previous node gets only the fixed list.
					if (this.PrevBy != null)
					{
						// Carries over at most one entry: the first CurrTableSortBase among the
						// previous node's options, because the break ends the scan after it.
						foreach (SortNode sort in this.PrevBy.ThenBys)
						{
							if (sort is CurrTableSortBase)
							{
								sorts.Add(sort);
								break;
							}//if
						}//for
					}//if
				}//if
				// Replaces _thenBys rather than merging, so a second call rebuilds the options
				// from scratch.
				this._thenBys = sorts.ToArray();
			}//OptionLoad
		}

		#endregion

		#region LastActivityDate Sort

		/// <summary>
		/// Sort node for the nullable LastActivityDate column, usable both as a SQL ORDER BY term
		/// and as a LINQ key selector.
		/// </summary>
		public class LastActivityDateSort : SortNode
		{
			/// <summary>
			/// Parameterless form that CreateNode uses; the flags keep their default values.
			/// </summary>
			public LastActivityDateSort()
				: base() { }

			/// <summary>
			/// Stores how the column is treated: nullable, wrapped for null handling, and whether
			/// items are named.
			/// </summary>
			public LastActivityDateSort(bool nullable, bool wrapped, bool isnamed)
			{
				this.IsNullable = nullable;
				this.IsNullWrapped = wrapped;
				this.IsItemNamed = isnamed;
			}

			/// <summary>
			/// Chains to the three-flag constructor first, then sets IsBool, so all four flags are
			/// set.
			/// </summary>
			public LastActivityDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				: this(nullable, wrapped, isnamed)
			{
				this.IsBool = isbool;
			}

			/// <summary>
			/// Returns a fresh node with default flags rather than a copy of this one's flags.
			/// </summary>
			public override SortNode CreateNode() { return new UserAppMemberRepoBase.LastActivityDateSort(); }

			public override string Name { get { return "LastActivityDate"; } }

			public override string Property { get { return "LastActivityDate"; } }

			/// <summary>
			/// A column node has no direct successor: the getter always yields null and the setter
			/// discards its value, so chaining goes through CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				// ReSharper disable once ValueParameterNotUsed
				set { }
			}

			/// <summary>
			/// Applies this key, then hands the sequence on to the next chosen sort, which applies
			/// its own key and recurses the same way.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode psort;
				this.Append(ref Enum, out psort, out Suc);
				// Append sets next to this node, so psort is this node; the recursion ends when
				// CurrThenBy is null or Suc is false.
				if (psort.CurrThenBy != null && Suc)
					psort.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			/// <summary>
			/// Passes a null direction, so the node's own Ascending decides the order.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				this.Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Sorts by LastActivityDate, building both an expression tree for query providers and
			/// a compiled delegate for in-memory sequences.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				// An explicit Asc wins over Ascending; for example Asc = false on an ascending
				// node sorts descending.
				var Direct = Asc.HasValue ? Asc.Value : this.Ascending;
				Expression<Func<T, DateTime?>> keySelector;

				// Reuses the parameter stored by the parameter-taking overload so that this lambda
				// binds to the same parameter; without one, a fresh parameter named d is made.
				var a = Provider.p ?? Expression.Parameter(typeof(T), "d");
				// When Provider.Accessor is set, the member is read through it instead of directly
				// from the parameter.
				switch (Provider.Accessor == null)
				{
					case true:
						// The as-cast needs the member's type to be exactly DateTime?; with any
						// other type it yields null and Compile below cannot run.
						keySelector = Expression.Lambda(Expression.PropertyOrField(a, "LastActivityDate"), a) as Expression<Func<T, DateTime?>>;
						break;
					default:
						keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "LastActivityDate"), a) as Expression<Func<T, DateTime?>>;
						break;
				}
				// The delegate serves only the in-memory branches; queryable branches pass the
				// expression tree so the provider can translate it.
				var fx = keySelector.Compile();
				// Ordered types are tested before their unordered bases, so an existing ordering
				// gets a secondary key through ThenBy instead of being replaced by OrderBy.
				if (Enum is IOrderedQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
							break;
						default:
							Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
							break;
					}//switch				
				}//if
				else if (Enum is IQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
							break;
						default:
							Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
							break;
					}//switch
				}//if-else
				else if (Enum is IOrderedEnumerable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fx);
							break;
						default:
							Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fx);
							break;
					}//switch
				}//if-else
				else
				{
					switch (Direct)
					{
						case true:
							Enum = Enum.OrderBy(fx);
							break;
						default:
							Enum = Enum.OrderByDescending(fx);
							break;
					}//switch
				}//if-else
			}

			/// <summary>
			/// Same sorting, but the key is read from cac, an expression built over parameter p,
			/// which lets a caller supply an accessor path.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool Direct = Asc.HasValue ? Asc.Value : this.Ascending;
				// Stores p in the shared Provider state; later calls of the overload above then
				// build their lambdas over this same parameter.
				Provider.p = p;
				// The lambda body is cac.LastActivityDate with p as its parameter, so cac must
				// refer only to p for the lambda to be valid.
				var keySelector = Expression.Lambda(Expression.PropertyOrField(cac, "LastActivityDate"), p) as Expression<Func<T, DateTime?>>;
				var fx = keySelector.Compile();
				// The same four-way choice as in the overload above: ThenBy on ordered sources,
				// OrderBy otherwise, with the expression tree for queryables and the delegate for
				// in-memory sequences.
				if (Enum is IOrderedQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
							break;
						default:
							Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
							break;
					}//switch				
				}//if
				else if (Enum is IQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
							break;
						default:
							Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
							break;
					}//switch
				}//if-else
				else if (Enum is IOrderedEnumerable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fx);
							break;
						default:
							Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fx);
							break;
					}//switch
				}//if-else
				else
				{
					switch (Direct)
					{
						case true:
							Enum = Enum.OrderBy(fx);
							break;
						default:
							Enum = Enum.OrderByDescending(fx);
							break;
					}//switch
				}//if-else
			}

			/// <summary>
			/// Appends the LastActivityDate ORDER BY term; as with the other ToSql methods, Asc
			/// overrides do not reach here, only Ascending.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				// If, say, _elq and _erq were brackets and CurrentPath were "t.", a descending
				// node would append "t.[LastActivityDate] DESC".
				switch (sqlexpr.PathAppended)
				{
					case true:
						sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "LastActivityDate" + rspecs._erq + @" " + (Ascending ? "ASC" : "DESC"));
						break;
					default:
						sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + @"." + rspecs._elq + "LastActivityDate" + rspecs._erq + @" " + (Ascending ? "ASC" : "DESC"));
						break;
				}//switch
			}

			/// <summary>
			/// Offers every other column of the table, IconMime included and LastActivityDate
			/// excluded, followed by the two reference sorts.
			/// </summary>
			protected override void loadOptions()
			{
				var sorts = new List<SortNode>(new SortNode[]{
					new UserAppMemberRepoBase.ApplicationIDSort(false, false, false, false),
					new UserAppMemberRepoBase.UserIDSort(false, false, false, false),
					new UserAppMemberRepoBase.EmailSort(false, false, false, false),
					new UserAppMemberRepoBase.AcceptChatInvitationSort(true, true, true, false),
					new UserAppMemberRepoBase.AcceptLanguagesSort(true, false, false, false),
					new UserAppMemberRepoBase.IconLastModifiedSort(true, true, false, false),
					new UserAppMemberRepoBase.IconMimeSort(true, false, false, false),
					new UserAppMemberRepoBase.LastStatusChangeSort(true, true, false, false),
					new UserAppMemberRepoBase.MemberStatusSort(true, false, false, false),
					new UserAppMemberRepoBase.SearchListingSort(true, true, true, false)});
				sorts.AddRange(new SortNode[] {
					new Application_RefSort(false, false, false),
					new UserRefSort(false, false, false)});
				// Same handling for non-top nodes as elsewhere: the flag is cleared on every
				// option, and one CurrTableSortBase may be carried over from the previous node.
				if (!this.IsTopChain)
				{
					foreach (SortNode sort in sorts)
					{
						sort.IsTopChain = false;
					}//for
					if (this.PrevBy != null)
					{
						foreach (SortNode sort in this.PrevBy.ThenBys)
						{
							if (sort is CurrTableSortBase)
							{
								sorts.Add(sort);
								break;
							}//if
						}//for
					}//if
				}//if
				this._thenBys = sorts.ToArray();
			}//OptionLoad
		}

		#endregion

		#region LastStatusChange Sort

		/// <summary>
		/// Sort node for the nullable LastStatusChange column, using the same SQL and LINQ paths as
		/// LastActivityDateSort.
		/// </summary>
		public class LastStatusChangeSort : SortNode
		{
			public LastStatusChangeSort()
				: base() { }

			public LastStatusChangeSort(bool nullable, bool wrapped, bool isnamed)
			{
				this.IsNullable = nullable;
				this.IsNullWrapped = wrapped;
				this.IsItemNamed = isnamed;
			}

			public LastStatusChangeSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				: this(nullable, wrapped, isnamed)
			{
				this.IsBool = isbool;
			}

			/// <summary>
			/// Returns a new node with default flags.
			/// </summary>
			public override SortNode CreateNode() { return new UserAppMemberRepoBase.LastStatusChangeSort(); }

			public override string Name { get { return "LastStatusChange"; } }

			public override string Property { get { return "LastStatusChange"; } }

			/// <summary>
			/// Always null; the setter ignores its value, so the next key comes from CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				// ReSharper disable once ValueParameterNotUsed
				set { }
			}

			/// <summary>
			/// Applies this key, then recurses into CurrThenBy while Suc stays true.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode psort;
				this.Append(ref Enum, out psort, out Suc);
				if (psort.CurrThenBy != null && Suc)
					psort.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				this.Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Orders by LastStatusChange; an explicit Asc overrides Ascending.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var Direct = Asc.HasValue ? Asc.Value : this.Ascending;
				Expression<Func<T, DateTime?>> keySelector;

				// Shares the stored parameter when one exists so that chained lambdas agree on
				// their parameter.
				var a = Provider.p ?? Expression.Parameter(typeof(T), "d");
				switch (Provider.Accessor == null)
				{
					case true:
						// The cast requires LastStatusChange to be typed DateTime?.
						keySelector = Expression.Lambda(Expression.PropertyOrField(a, "LastStatusChange"), a) as Expression<Func<T, DateTime?>>;
						break;
					default:
						keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "LastStatusChange"), a) as Expression<Func<T, DateTime?>>;
						break;
				}
				var fx = keySelector.Compile();
				// Ordered sources are checked first, so a prior ordering is extended with ThenBy
				// rather than restarted with OrderBy.
				if (Enum is IOrderedQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
							break;
						default:
							Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
							break;
					}//switch				
				}//if
				else if (Enum is IQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
							break;
						default:
							Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
							break;
					}//switch
				}//if-else
				else if (Enum is IOrderedEnumerable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fx);
							break;
						default:
							Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fx);
							break;
					}//switch
				}//if-else
				else
				{
					switch (Direct)
					{
						case true:
							Enum = Enum.OrderBy(fx);
							break;
						default:
							Enum = Enum.OrderByDescending(fx);
							break;
					}//switch
				}//if-else
			}

			/// <summary>
			/// Parameter-taking overload; it also stores p in Provider.p for later calls.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool Direct = Asc.HasValue ? Asc.Value : this.Ascending;
				Provider.p = p;
				// Reads LastStatusChange from cac, which must be an expression over p.
				var keySelector = Expression.Lambda(Expression.PropertyOrField(cac, "LastStatusChange"), p) as Expression<Func<T, DateTime?>>;
				var fx = keySelector.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
							break;
						default:
							Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
							break;
					}//switch				
				}//if
				else if (Enum is IQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
							break;
						default:
							Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
							break;
					}//switch
				}//if-else
				else if (Enum is IOrderedEnumerable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fx);
							break;
						default:
							Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fx);
							break;
					}//switch
				}//if-else
				else
				{
					switch (Direct)
					{
						case true:
							Enum = Enum.OrderBy(fx);
							break;
						default:
							Enum = Enum.OrderByDescending(fx);
							break;
					}//switch
				}//if-else
			}

			/// <summary>
			/// Appends the LastStatusChange ORDER BY term, comma-separated after any earlier term.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				switch (sqlexpr.PathAppended)
				{
					case true:
						sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "LastStatusChange" + rspecs._erq + @" " + (Ascending ? "ASC" : "DESC"));
						break;
					default:
						sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + @"." + rspecs._elq + "LastStatusChange" + rspecs._erq + @" " + (Ascending ? "ASC" : "DESC"));
						break;
				}//switch
			}

			/// <summary>
			/// Lists all the table's other columns except LastStatusChange, then the two reference
			/// sorts.
			/// </summary>
			protected override void loadOptions()
			{
				var sorts = new List<SortNode>(new SortNode[]{
					new UserAppMemberRepoBase.ApplicationIDSort(false, false, false, false),
					new UserAppMemberRepoBase.UserIDSort(false, false, false, false),
					new UserAppMemberRepoBase.EmailSort(false, false, false, false),
					new UserAppMemberRepoBase.AcceptChatInvitationSort(true, true, true, false),
					new UserAppMemberRepoBase.AcceptLanguagesSort(true, false, false, false),
					new UserAppMemberRepoBase.IconLastModifiedSort(true, true, false, false),
					new UserAppMemberRepoBase.IconMimeSort(true, false, false, false),
					new UserAppMemberRepoBase.LastActivityDateSort(true, true, false, false),
					new UserAppMemberRepoBase.MemberStatusSort(true, false, false, false),
					new UserAppMemberRepoBase.SearchListingSort(true, true, true, false)});
				sorts.AddRange(new SortNode[] {
					new Application_RefSort(false, false, false),
					new UserRefSort(false, false, false)});
				// Non-top nodes clear the flag on each option and carry over at most one
				// CurrTableSortBase from the previous node.
				if (!this.IsTopChain)
				{
					foreach (SortNode sort in sorts)
					{
						sort.IsTopChain = false;
					}//for
					if (this.PrevBy != null)
					{
						foreach (SortNode sort in this.PrevBy.ThenBys)
						{
							if (sort is CurrTableSortBase)
							{
								sorts.Add(sort);
								break;
							}//if
						}//for
					}//if
				}//if
				// Overwrites the options array each time this runs.
				this._thenBys = sorts.ToArray();
			}//OptionLoad
		}

		#endregion

		#region MemberStatus Sort

		public partial class MemberStatusSort : SortNode
		{
			/// <summary>
			/// Parameterless form used by CreateNode.
			/// </summary>
			public MemberStatusSort()
				: base() { }

			/// <summary>
			/// Sets the nullable, wrapped and named flags; IsBool keeps its default.
			/// </summary>
			public MemberStatusSort(bool nullable, bool wrapped, bool isnamed)
			{
				this.IsNullable = nullable;
				this.IsNullWrapped = wrapped;
				this.IsItemNamed = isnamed;
			}

			public MemberStatusSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				: this(nullable, wrapped, isnamed)
			{
				this.IsBool = isbool;
			}

			/// <summary>
			/// Returns a fresh MemberStatus node with default flags.
			/// </summary>
			public override SortNode CreateNode() { return new UserAppMemberRepoBase.MemberStatusSort(); }

			public override string Name { get { return "MemberStatus"; } }

			public override string Property { get { return "MemberStatus"; } }

			/// <summary>
			/// Always null; the next key is reached through CurrThenBy instead.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				// ReSharper disable once ValueParameterNotUsed
				set { }
			}

			/// <summary>
			/// Applies the MemberStatus key and then the chained sort, if any.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode psort;
				this.Append(ref Enum, out psort, out Suc);
				if (psort.CurrThenBy != null && Suc)
					psort.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				this.Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Orders by MemberStatus as a string key, so in-memory sorting uses the default string
			/// comparer for the key type.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var Direct = Asc.HasValue ? Asc.Value : this.Ascending;
				Expression<Func<T, string>> keySelector;

				// Reuses Provider.p so that this lambda shares a parameter with other nodes in the
				// chain.
				var a = Provider.p ?? Expression.Parameter(typeof(T), "d");
				switch (Provider.Accessor == null)
				{
					case true:
						// The cast needs MemberStatus to be typed string; a different type makes
						// the as-cast yield null.
						keySelector = Expression.Lambda(Expression.PropertyOrField(a, "MemberStatus"), a) as Expression<Func<T, string>>;
						break;
					default:
						keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "MemberStatus"), a) as Expression<Func<T, string>>;
						break;
				}
				var fx = keySelector.Compile();
				// Tests ordered types first, so an earlier key stays primary and MemberStatus
				// becomes a secondary key.
				if (Enum is IOrderedQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
							break;
						default:
							Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
							break;
					}//switch				
				}//if
				else if (Enum is IQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
							break;
						default:
							Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
							break;
					}//switch
				}//if-else
				else if (Enum is IOrderedEnumerable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fx);
							break;
						default:
							Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fx);
							break;
					}//switch
				}//if-else
				else
				{
					switch (Direct)
					{
						case true:
							Enum = Enum.OrderBy(fx);
							break;
						default:
							Enum = Enum.OrderByDescending(fx);
							break;
					}//switch
				}//if-else
			}

			/// <summary>
			/// Stores p for later calls and sorts by cac.MemberStatus, with cac built over p.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool Direct = Asc.HasValue ? Asc.Value : this.Ascending;
				Provider.p = p;
				var keySelector = Expression.Lambda(Expression.PropertyOrField(cac, "MemberStatus"), p) as Expression<Func<T, string>>;
				var fx = keySelector.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
							break;
						default:
							Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
							break;
					}//switch				
				}//if
				else if (Enum is IQueryable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
							break;
						default:
							Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
							break;
					}//switch
				}//if-else
				else if (Enum is IOrderedEnumerable<T>)
				{
					switch (Direct)
					{
						case true:
							Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fx);
							break;
						default:
							Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fx);
							break;
					}//switch
				}//if-else
				else
				{
					switch (Direct)
					{
						case true:
							Enum = Enum.OrderBy(fx);
							break;
						default:
							Enum = Enum.OrderByDescending(fx);
							break;
					}//switch
				}//if-else
			}

			/// <summary>
			/// Appends the MemberStatus ORDER BY term, qualified by the current path or by the
			/// mapped schema and table, with the direction taken from Ascending.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				switch (sqlexpr.PathAppended)
				{
					case true:
						sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "MemberStatus" + rspecs._erq + @" " + (Ascending ? "ASC" : "DESC"));
						break;
					default:
						sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + @"." + rspecs._elq + "MemberStatus" + rspecs._erq + @" " + (Ascending ? "ASC" : "DESC"));
						break;
				}//switch
			}
		}

		#endregion
	}

	#endregion

}
