/*
 * Provides column sort nodes for the user set, each naming one column and able to order either a
 * LINQ sequence or an SQL ORDER BY clause. UpdateQuery applies a node's own ordering through
 * Append and then hands the same sequence to CurrThenBy, so a chain of nodes yields one primary
 * sort followed by secondary ones. Append builds a property-access lambda and picks ThenBy or
 * OrderBy depending on whether the sequence is already ordered. The lambda parameter is shared
 * through Provider.p: the overload taking an explicit parameter stores it, and the other overload
 * reuses it. loadOptions fills _thenBys with the nodes that may follow this one in a chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;


using GarreLix.RDB.Data.MembershipPlus;
using RDB=GarreLix.RDB;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserRepoBase : IJointSet
	{
		public partial class IsApprovedSort : SortNode
			{
				/// <summary>
				/// Adds this column to the ORDER BY text, using this.Ascending rather than any
				/// per-call direction. Without an appended path the column is qualified by the
				/// mapped schema and the quoted Users table; with one it is prefixed by
				/// CurrentPath. With quotes "[" and "]", a non-empty OrderExpr, a set path and
				/// descending order, the added text is ", " + CurrentPath + "[IsApproved] DESC".
				/// </summary>
				public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
					// A separator is needed only when earlier sort terms already sit in OrderExpr,
					// so the first term gets no leading comma.
					String comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
					if (!sqlexpr.PathAppended)
						sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo")+ rspecs._elq + /*collectionName*/ "Users" + rspecs._erq + "." + rspecs._elq + "IsApproved" + rspecs._erq + " " + ((this.Ascending) ? "ASC" : "DESC"));
					else
						sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "IsApproved" + rspecs._erq + " " + ((this.Ascending) ? "ASC" : "DESC"));
				}

				/// <summary>
				/// Builds the candidate follow-on sorts for this node, which a chain can pick from
				/// as its next ThenBy level.
				/// </summary>
				protected override void loadOptions()
				{
					// The four arguments are (nullable, wrapped, isbool, isnamed), so
					// IsAnonymousSort is flagged as a boolean column and TimeZoneSort and
					// LastLoginDateSort as nullable and wrapped. This list holds nine options and
					// leaves out IsApprovedSort itself.
					List<SortNode> opts = new List<SortNode>(new SortNode[] { new IDSort(false, false, false, false), new FirstNameSort(true, false, false, false), new LastNameSort(true, false, false, false), new CreateOnSort(false, false, false, false), new UsernameSort(false, false, false, false), new IsAnonymousSort(false, false, true, false), new StatusSort(false, false, false, false), new TimeZoneSort(true, true, false, false), new LastLoginDateSort(true, true, false, false), });

					// Below the top of a chain, every option is marked as not top. When a previous
					// node exists, only the first CurrTableSortBase found among its ThenBys is
					// added back, and the search stops there.
					if (!this.IsTopChain)
					{
						foreach (SortNode n in opts) n.IsTopChain = false; //If we're not on the last node of the Chain, then we're not on the Top

						//If we're not on the Top, then avoid the circular reference of the previously and no longer sorted destinationTable. We don't need the destination here, despite the fact that we used it to make the ThenBy effect.
						if (PrevBy != null) foreach (SortNode p in PrevBy.ThenBys) if (p is CurrTableSortBase) { opts.Add(p); break; }

					}

					// Replaces any earlier option array, so calling this twice rebuilds the
					// options from scratch.
					this._thenBys = opts.ToArray();
				}
			}

			/// <summary>
			/// Sorts user records by the string Status column.
			/// </summary>
			public class StatusSort : SortNode
			{
				/// <summary>
				/// Leaves every flag at its default, which is what CreateNode relies on.
				/// </summary>
				public StatusSort() { }
				/// <summary>
				/// The three-argument form leaves IsBool at its default; only the four-argument
				/// form sets it.
				/// </summary>
				public StatusSort(bool nullable, bool wrapped, bool isnamed)
				{
					IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
				}

				public StatusSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				{
					IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
				}

				#region SortNode Overrides
				/// <summary>
				/// Returns a fresh node with default flags, not a copy of this node's settings or
				/// direction.
				/// </summary>
				public override SortNode CreateNode() { return new StatusSort(); }
				public override string Name { get { return "Status"; } }
				public override string Property { get { return "Status"; } }

				/// <summary>
				/// Always reads null and ignores writes, so chaining continues through CurrThenBy
				/// and not through Next.
				/// </summary>
				public override SortNode Next { get { return null; } set { } }
				/// <summary>
				/// Sorts by this column, then recurses into CurrThenBy only while Suc stays true.
				/// For a chain Status then TimeZone on an unordered queryable, this gives
				/// OrderBy(Status) followed by ThenBy(TimeZone).
				/// </summary>
				public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
				{
					SortNode Update; Append<T>(ref Enum, out Update, out Suc); if (Update.CurrThenBy != null && Suc) Update.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
				}

				/// <summary>
				/// Passes a null direction, so the node's own Ascending setting decides the order.
				/// </summary>
				public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
				{
					Append<T>(ref Enum, null, out next, out Suc);
				}

				public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					// This overload never fails and always returns itself as the next node, so Suc
					// is true on every return.
					Suc = true; next = this; Boolean asc = (Asc.HasValue) ? Asc.Value : this.Ascending;

					// Reuses the parameter stored by the explicit-parameter overload when there is
					// one, so the lambda matches any Accessor expression built on it. Otherwise it
					// makes a new parameter named "d" for T.
					ParameterExpression pe = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
					// The lambda's result type must be exactly String; with any other property
					// type the as-cast gives null.
					Expression<Func<T, String>> l;
					// With no Accessor, Status is read straight from the element. Otherwise it is
					// read from the Accessor expression, which must be built on pe or compiling
					// the lambda fails.
					if (Provider.Accessor == null)
						l = (Expression.Lambda(Expression.PropertyOrField(pe, "Status"), new ParameterExpression[] { pe }) as Expression<Func<T, String>>);
					else
						l = (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "Status"), new ParameterExpression[] { pe }) as Expression<Func<T, String>>);
					// The compiled delegate is used by the in-memory branches and the expression
					// by the queryable ones; both are built whatever branch runs.
					Func<T, String> c = l.Compile();

					// IOrderedQueryable must be tested before IQueryable, and IOrderedEnumerable
					// before the plain case, because an ordered sequence also matches the wider
					// type. Taking the wider branch would call OrderBy and throw away the earlier
					// ordering instead of adding a ThenBy level.
					if (Enum is IOrderedQueryable<T>)
					{
						if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l);
						else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l);
					}
					else if (Enum is IQueryable<T>)
					{
						if (asc) Enum = (Enum as IQueryable<T>).OrderBy(l);
						else Enum = (Enum as IQueryable<T>).OrderByDescending(l);
					}
					else if (Enum is IOrderedEnumerable<T>)
					{
						if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(c);
						else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(c);
					}
					else
					{
						// A plain sequence such as a List gets a fresh primary ordering here.
						if (asc) Enum = Enum.OrderBy(c);
						else Enum = Enum.OrderByDescending(c);
					}
				}

				/// <summary>
				/// Used when the caller already has the lambda parameter and an accessor expression
				/// to the record. Storing p in Provider.p lets later calls to the two-argument
				/// overload build lambdas over the same parameter.
				/// </summary>
				public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true; next = this; Boolean asc = (Asc.HasValue) ? Asc.Value : this.Ascending;
					Provider.p = p;

					// The body reads Status from cac, so cac must be built on p for the lambda to
					// compile. The String cast rule above applies here too.
					Expression<Func<T, String>> l = (Expression.Lambda(Expression.PropertyOrField(cac, "Status"), new ParameterExpression[] { p }) as Expression<Func<T, String>>);
					Func<T, String> c = l.Compile();

					if (Enum is IOrderedQueryable<T>)
					{
						if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l);
						else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l);
					}
					else if (Enum is IQueryable<T>)
					{
						if (asc) Enum = (Enum as IQueryable<T>).OrderBy(l);
						else Enum = (Enum as IQueryable<T>).OrderByDescending(l);
					}
					else if (Enum is IOrderedEnumerable<T>)
					{
						if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(c);
						else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(c);
					}
					else
					{
						if (asc) Enum = Enum.OrderBy(c);
						else Enum = Enum.OrderByDescending(c);
					}
				}

				/// <summary>
				/// Emits the Status column in the same form IsApprovedSort uses, qualified by
				/// schema and Users table or by the current path.
				/// </summary>
				public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
					String comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
					if (!sqlexpr.PathAppended)
						sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo")+ rspecs._elq + /*collectionName*/ "Users" + rspecs._erq + "." + rspecs._elq + "Status" + rspecs._erq + " " + ((this.Ascending) ? "ASC" : "DESC"));
					else
						sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "Status" + rspecs._erq + " " + ((this.Ascending) ? "ASC" : "DESC"));
				}
				#endregion

				/// <summary>
				/// These ten options leave out StatusSort itself but include IsApprovedSort, so any
				/// column other than this one can follow Status.
				/// </summary>
				protected override void loadOptions()
				{
					List<SortNode> opts = new List<SortNode>(new SortNode[] { new IDSort(false, false, false, false), new FirstNameSort(true, false, false, false), new LastNameSort(true, false, false, false), new CreateOnSort(false, false, false, false), new UsernameSort(false, false, false, false), new IsAnonymousSort(false, false, true, false), new IsApprovedSort(false, false, true, false), new TimeZoneSort(true, true, false, false), new LastLoginDateSort(true, true, false, false), });

					if (!this.IsTopChain)
					{
						foreach (SortNode n in opts) n.IsTopChain = false; //If we're not on the last node of the Chain, then we're not on the Top

						//If we're not on the Top, then avoid the circular reference of the previously and no longer sorted destinationTable. We don't need the destination here, despite the fact that we used it to make the ThenBy effect.
						if (PrevBy != null) foreach (SortNode p in PrevBy.ThenBys) if (p is CurrTableSortBase) { opts.Add(p); break; }

					}

					this._thenBys = opts.ToArray();
				}
			}

			/// <summary>
			/// Sorts user records by the nullable integer TimeZone column.
			/// </summary>
			public class TimeZoneSort : SortNode
			{
				public TimeZoneSort() { }
				public TimeZoneSort(bool nullable, bool wrapped, bool isnamed)
				{
					IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
				}

				public TimeZoneSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				{
					IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
				}

				#region SortNode Overrides
				public override SortNode CreateNode() { return new TimeZoneSort(); }
				public override string Name { get { return "TimeZone"; } }
				public override string Property { get { return "TimeZone"; } }

				/// <summary>
				/// Next stays null here as well; any following sort comes from CurrThenBy.
				/// </summary>
				public override SortNode Next { get { return null; } set { } }
				public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
				{
					// The recursion through CurrThenBy stops once a node reports failure or has no
					// further ThenBy.
					SortNode Update; Append<T>(ref Enum, out Update, out Suc); if (Update.CurrThenBy != null && Suc) Update.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
				}

				public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
				{
					Append<T>(ref Enum, null, out next, out Suc);
				}

				/// <summary>
				/// Same branch order as the other sort nodes, but the key type is Int32?. In LINQ
				/// to Objects, ascending order puts null time zones before all numbers.
				/// </summary>
				public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true; next = this; Boolean asc = (Asc.HasValue) ? Asc.Value : this.Ascending;

					ParameterExpression pe = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
					// The lambda type must be Func<T, Int32?>; a non-nullable int property would
					// not match, and the as-cast would give null.
					Expression<Func<T, Int32?>> l;
					if (Provider.Accessor == null)
						l = (Expression.Lambda(Expression.PropertyOrField(pe, "TimeZone"), new ParameterExpression[] { pe }) as Expression<Func<T, Int32?>>);
					else
						l = (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "TimeZone"), new ParameterExpression[] { pe }) as Expression<Func<T, Int32?>>);
					Func<T, Int32?> c = l.Compile();

					if (Enum is IOrderedQueryable<T>)
					{
						if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l);
						else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l);
					}
					else if (Enum is IQueryable<T>)
					{
						if (asc) Enum = (Enum as IQueryable<T>).OrderBy(l);
						else Enum = (Enum as IQueryable<T>).OrderByDescending(l);
					}
					else if (Enum is IOrderedEnumerable<T>)
					{
						if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(c);
						else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(c);
					}
					else
					{
						if (asc) Enum = Enum.OrderBy(c);
						else Enum = Enum.OrderByDescending(c);
					}
				}

				/// <summary>
				/// Stores p in Provider.p for later calls, then reads TimeZone from cac, which has
				/// to be built on p.
				/// </summary>
				public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true; next = this; Boolean asc = (Asc.HasValue) ? Asc.Value : this.Ascending;
					Provider.p = p;

					Expression<Func<T, Int32?>> l = (Expression.Lambda(Expression.PropertyOrField(cac, "TimeZone"), new ParameterExpression[] { p }) as Expression<Func<T, Int32?>>);
					Func<T, Int32?> c = l.Compile();

					if (Enum is IOrderedQueryable<T>)
					{
						if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l);
						else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l);
					}
					else if (Enum is IQueryable<T>)
					{
						if (asc) Enum = (Enum as IQueryable<T>).OrderBy(l);
						else Enum = (Enum as IQueryable<T>).OrderByDescending(l);
					}
					else if (Enum is IOrderedEnumerable<T>)
					{
						if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(c);
						else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(c);
					}
					else
					{
						if (asc) Enum = Enum.OrderBy(c);
						else Enum = Enum.OrderByDescending(c);
					}
				}

				/// <summary>
				/// Builds the ORDER BY term for TimeZone, adding a comma only when earlier terms
				/// exist.
				/// </summary>
				public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
					String comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
					if (!sqlexpr.PathAppended)
						sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo")+ rspecs._elq + /*collectionName*/ "Users" + rspecs._erq + "." + rspecs._elq + "TimeZone" + rspecs._erq + " " + ((this.Ascending) ? "ASC" : "DESC"));
					else
						sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "TimeZone" + rspecs._erq + " " + ((this.Ascending) ? "ASC" : "DESC"));
				}
				#endregion

				protected override void loadOptions()
				{
					// Lists ten options and leaves out TimeZoneSort itself, including StatusSort
					// and IsApprovedSort.
					List<SortNode> opts = new List<SortNode>(new SortNode[] { new IDSort(false, false, false, false), new FirstNameSort(true, false, false, false), new LastNameSort(true, false, false, false), new CreateOnSort(false, false, false, false), new UsernameSort(false, false, false, false), new IsAnonymousSort(false, false, true, false), new IsApprovedSort(false, false, true, false), new StatusSort(false, false, false, false), new LastLoginDateSort(true, true, false, false), });

					if (!this.IsTopChain)
					{
						foreach (SortNode n in opts) n.IsTopChain = false; //If we're not on the last node of the Chain, then we're not on the Top

						//If we're not on the Top, then avoid the circular reference of the previously and no longer sorted destinationTable. We don't need the destination here, despite the fact that we used it to make the ThenBy effect.
						if (PrevBy != null) foreach (SortNode p in PrevBy.ThenBys) if (p is CurrTableSortBase) { opts.Add(p); break; }

					}

					this._thenBys = opts.ToArray();
				}
			}

			/// <summary>
			/// Sorts user records by the nullable integer FailedPasswordAnswerAttemptCount column.
			/// </summary>
			public class FailedPasswordAnswerAttemptCountSort : SortNode
			{
				public FailedPasswordAnswerAttemptCountSort() { }
				public FailedPasswordAnswerAttemptCountSort(bool nullable, bool wrapped, bool isnamed)
				{
					IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
				}

				public FailedPasswordAnswerAttemptCountSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
				{
					IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
				}

				#region SortNode Overrides
				/// <summary>
				/// Returns an unflagged node; flags set through the constructors are not carried
				/// over.
				/// </summary>
				public override SortNode CreateNode() { return new FailedPasswordAnswerAttemptCountSort(); }
				public override string Name { get { return "FailedPasswordAnswerAttemptCount"; } }
				public override string Property { get { return "FailedPasswordAnswerAttemptCount"; } }

				public override SortNode Next { get { return null; } set { } }
				public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
				{
					// Applies this count ordering and then continues down CurrThenBy while Suc is
					// true.
					SortNode Update; Append<T>(ref Enum, out Update, out Suc); if (Update.CurrThenBy != null && Suc) Update.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
				}

				public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
				{
					Append<T>(ref Enum, null, out next, out Suc);
				}

				/// <summary>
				/// Follows the same branch order as the other nodes. A direction given in Asc wins
				/// over Ascending, but only for this Append call.
				/// </summary>
				public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true; next = this; Boolean asc = (Asc.HasValue) ? Asc.Value : this.Ascending;

					// A parameter left in Provider.p by an earlier explicit-parameter call is
					// reused here.
					ParameterExpression pe = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
					Expression<Func<T, Int32?>> l;
					if (Provider.Accessor == null)
						l = (Expression.Lambda(Expression.PropertyOrField(pe, "FailedPasswordAnswerAttemptCount"), new ParameterExpression[] { pe }) as Expression<Func<T, Int32?>>);
					else
						l = (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "FailedPasswordAnswerAttemptCount"), new ParameterExpression[] { pe }) as Expression<Func<T, Int32?>>);
					Func<T, Int32?> c = l.Compile();

					if (Enum is IOrderedQueryable<T>)
					{
						if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l);
						else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l);
					}
					else if (Enum is IQueryable<T>)
					{
						if (asc) Enum = (Enum as IQueryable<T>).OrderBy(l);
						else Enum = (Enum as IQueryable<T>).OrderByDescending(l);
					}
					else if (Enum is IOrderedEnumerable<T>)
					{
						if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(c);
						else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(c);
					}
					else
					{
						if (asc) Enum = Enum.OrderBy(c);
						else Enum = Enum.OrderByDescending(c);
					}
				}

				/// <summary>
				/// Records p in Provider.p so later two-argument Append calls share it. As with the
				/// other nodes, cac has to be built on p.
				/// </summary>
				public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
				{
					Suc = true; next = this; Boolean asc = (Asc.HasValue) ? Asc.Value : this.Ascending;
					Provider.p = p;

					Expression<Func<T, Int32?>> l = (Expression.Lambda(Expression.PropertyOrField(cac, "FailedPasswordAnswerAttemptCount"), new ParameterExpression[] { p }) as Expression<Func<T, Int32?>>);
					Func<T, Int32?> c = l.Compile();

					if (Enum is IOrderedQueryable<T>)
					{
						if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(l);
						else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(l);
					}
					else if (Enum is IQueryable<T>)
					{
						if (asc) Enum = (Enum as IQueryable<T>).OrderBy(l);
						else Enum = (Enum as IQueryable<T>).OrderByDescending(l);
					}
					else if (Enum is IOrderedEnumerable<T>)
					{
						if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(c);
						else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(c);
					}
					else
					{
						if (asc) Enum = Enum.OrderBy(c);
						else Enum = Enum.OrderByDescending(c);
					}
				}

				/// <summary>
				/// The direction written to SQL always comes from Ascending; the Asc argument used
				/// by Append has no effect here.
				/// </summary>
				public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
					String comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
					if (!sqlexpr.PathAppended)
						sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo")+ rspecs._elq + /*collectionName*/ "Users" + rspecs._erq + "." + rspecs._elq + "FailedPasswordAnswerAttemptCount" + rspecs._erq + " " + ((this.Ascending) ? "ASC" : "DESC"));
					else
						sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "FailedPasswordAnswerAttemptCount" + rspecs._erq + " " + ((this.Ascending) ? "ASC" : "DESC"));
				}
				#endregion

				protected override void loadOptions()
				{
					// Lists all ten other user columns named in these options, including
					// TimeZoneSort and LastLoginDateSort flagged nullable and wrapped. It leaves
					// out this count sort and the window-start sort.
					List<SortNode> opts = new List<SortNode>(new SortNode[] { new IDSort(false, false, false, false), new FirstNameSort(true, false, false, false), new LastNameSort(true, false, false, false), new CreateOnSort(false, false, false, false), new UsernameSort(false, false, false, false), new IsAnonymousSort(false, false, true, false), new IsApprovedSort(false, false, true, false), new StatusSort(false, false, false, false), new TimeZoneSort(true, true, false, false), new LastLoginDateSort(true, true, false, false), });

					if (!this.IsTopChain)
					{
						foreach (SortNode n in opts) n.IsTopChain = false; //If we're not on the last node of the Chain, then we're not on the Top

						//If we're not on the Top, then avoid the circular reference of the previously and no longer sorted destinationTable. We don't need the destination here, despite the fact that we used it to make the ThenBy effect.
						if (PrevBy != null) foreach (SortNode p in PrevBy.ThenBys) if (p is CurrTableSortBase) { opts.Add(p); break; }

					}

					this._thenBys = opts.ToArray();
				}
			}

		public partial class FailedPasswordAnswerAttemptWindowStartSort : SortNode
		{
			/// <summary>
			/// The default constructor leaves every flag unset, for use by CreateNode.
			/// </summary>
			public FailedPasswordAnswerAttemptWindowStartSort() { }
			public FailedPasswordAnswerAttemptWindowStartSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;
			}

			/// <summary>
			/// The four-argument form is the one the option lists use, setting IsBool along with
			/// the other three flags.
			/// </summary>
			public FailedPasswordAnswerAttemptWindowStartSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;
			}

			#region SortNode Overrides
			public override SortNode CreateNode() { return new FailedPasswordAnswerAttemptWindowStartSort(); }
			public override string Name { get { return "FailedPasswordAnswerAttemptWindowStart"; } }
			public override string Property { get { return "FailedPasswordAnswerAttemptWindowStart"; } }

			/// <summary>
			/// Like the other nodes, it reports no Next and relies on CurrThenBy for chaining.
			/// </summary>
			public override SortNode Next { get { return null; } set { } }
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				// Sorts by the window-start column, then passes the result on to CurrThenBy only
				// if this step succeeded.
				SortNode Update; Append<T>(ref Enum, out Update, out Suc); if (Update.CurrThenBy != null && Suc) Update.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}

			/// <summary>
			/// Forwards with a null direction, so the node's Ascending setting applies.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			#endregion
		}

	}
}
