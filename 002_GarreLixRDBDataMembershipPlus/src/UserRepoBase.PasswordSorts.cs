/*
 * Orders rows of the Users table by one column per node, either by adding an OrderBy or ThenBy
 * step to a LINQ sequence or by writing an ORDER BY term into a SQL builder. Append picks the LINQ
 * call from the runtime type of the sequence. UpdateQuery calls Append and then passes the
 * sequence to the node in CurrThenBy, so several nodes chain into a multi-key order. loadOptions
 * fills _thenBys with the nodes that may follow this one. The Append overload that takes a
 * parameter writes it into Provider.p, and the other Append overloads reuse it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;



namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserRepoBase : IJointSet
	{

        public partial class IDSort : SortNode
        {
            /// <summary>
            /// Builds the nodes that may follow an ID sort; the list holds no IDSort and none of
            /// the Password, PasswordFormat, PasswordQuestion or PasswordAnswer nodes, so a chain
            /// cannot offer these columns after ID.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> fills = new List<SortNode>(
           new SortNode[]
           {
                new FirstNameSort(true, false, false ,false),
                new LastNameSort(true, false, false ,false),
                new CreateOnSort(false, false, false ,false),
                new UsernameSort(false, false, false ,false),
                new IsAnonymousSort(false, false, true ,false),
                new IsApprovedSort(false, false, true ,false),
                new StatusSort(false, false, false ,false),
				 new TimeZoneSort(true, true, false ,false),
				 new LastLoginDateSort(true, true, false ,false),
           }
           );

                if (!IsTopChain)
                {
                    // A node below the top of a chain marks every candidate as non-top too, so the
                    // whole sub-chain is treated the same way.
                    foreach (var item in fills)
                        item.IsTopChain = false;
                    if (PrevBy != null)
                        foreach (var field in PrevBy.ThenBys)
                            if (field is CurrTableSortBase)
                            {
                                // Only the first CurrTableSortBase among PrevBy.ThenBys is added,
                                // because the loop breaks right after it; with PrevBy null nothing
                                // is added.
                                fills.Add(field);
                                break;
                            }
                }
                // _thenBys is replaced as a whole, so a second call rebuilds the choices instead
                // of adding to them.
                _thenBys = fills.ToArray();
            }
        }
        /// <summary>
        /// Sort node for the Password column; it has no Next node of its own, and further keys come
        /// only through CurrThenBy.
        /// </summary>
        [Serializable]
        public class PasswordSort : SortNode
        {
			#region *** Constructors ***
			/// <summary>
			/// Parameterless form used by CreateNode; the flags keep whatever the base constructor
			/// set.
			/// </summary>
			public PasswordSort() :base()
			{
			}
			/// <summary>
			/// Three-flag form: IsBool is not touched and keeps its value from the base
			/// constructor.
			/// </summary>
			public PasswordSort(
				bool nullable ,
				bool wrapped ,
				bool isnamed) : base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public PasswordSort(
				bool nullable ,
				bool wrapped ,
				bool isbool ,
				bool isnamed) : base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion

            /// <summary>
            /// Returns a fresh node from the parameterless constructor, so the nullable, wrapped,
            /// bool and named flags of this instance are not carried over.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new PasswordSort();
            }

			public override string Name
			{
				get { return "Password"; }
			}
			public override string Property
			{
				get { return "Password"; }
			}
			/// <summary>
			/// The getter always yields null and the setter discards its value, so assigning Next
			/// has no effect on chaining.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
            /// <summary>
            /// Applies this column, then, if Append succeeded and CurrThenBy is set, lets that node
            /// add its key to the already ordered sequence. Append returns next as this node, so
            /// the chain moves through CurrThenBy and not through Next.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // Passing null as the direction makes the node's own Ascending flag decide.
                Append(ref Enum, null, out next, out Suc);

            }
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                // Example: Asc = false sorts descending even when Ascending is true; Asc = null
                // falls back to Ascending.
                bool asc = Asc.HasValue
                    ? Asc.Value
                    : Ascending;

                Expression<Func<T, string>> keySelector;

                // Reuses the parameter stored in Provider.p when there is one, so the lambda binds
                // to the same parameter that Provider.Accessor may be built on; otherwise a new
                // parameter named d of type T is made.
                var param = Provider.p ?? Expression.Parameter(typeof(T), "d");
                // With no Accessor the key reads Password from the parameter itself; with one,
                // Password is read from the Accessor expression. PropertyOrField throws
                // ArgumentException when no such member exists, and the as-cast yields null unless
                // the member is a string, which makes Compile throw.
                if (Provider.Accessor == null)
                    keySelector = Expression.Lambda(Expression.PropertyOrField(param, "Password"), param) as Expression<Func<T, string>>;
                else
                    keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "Password"), param) as Expression<Func<T, string>>;

                // The compiled delegate serves the in-memory branches; the queryable branches keep
                // the expression tree so that a LINQ provider can translate it.
                var keySelectorF = keySelector.Compile();


                // The order of the type tests matters: IOrderedQueryable<T> is also IQueryable<T>,
                // and IOrderedEnumerable<T> is also IEnumerable<T>. Testing the ordered forms
                // first makes this column a secondary key through ThenBy instead of restarting the
                // order with OrderBy.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    // An unordered query starts a new order with this column as its primary key.
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorF);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorF);
                }
                else
                {
                    // Any other sequence, such as a List<T>, is sorted in memory with the compiled
                    // delegate. The result is an IOrderedEnumerable<T>, so the next node in the
                    // chain takes the ThenBy branch.
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorF);
                    else
                        Enum = Enum.OrderByDescending(keySelectorF);
                }
            }

            /// <summary>
            /// Overload for callers that supply both the lambda parameter p and the expression cac
            /// that Password is read from. It stores p in Provider.p, so later calls to the other
            /// Append overload on this Provider reuse p. The branch choice below matches that
            /// overload.
            /// </summary>
            public override void Append<T>(ParameterExpression p , Expression cac , ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue
                    ? Asc.Value
                    : Ascending;

                Provider.p = p;
                Expression<Func<T, string>> keySelector =
					Expression.Lambda(Expression.PropertyOrField(cac, "Password"), p) as Expression<Func<T, string>>;
                var keySelectorF = keySelector.Compile();


                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorF);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorF);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorF);
                    else
                        Enum = Enum.OrderByDescending(keySelectorF);
                }
            }
            /// <summary>
            /// Writes one ORDER BY term for Password into sqlexpr.OrderExpr. The direction comes
            /// only from Ascending, because this method takes no Asc argument, and cntx and joins
            /// are not read here.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs , SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A separator is needed only when earlier terms exist: an empty OrderExpr gets no
                // prefix, while after "x ASC" the text becomes "x ASC, " before this term.
                var comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				#region *** Table Mode ***
				// With no path appended, the column is qualified by the mapSchema("dbo") result
				// and the Users table, each name placed between rspecs._elq and rspecs._erq. For a
				// descending node the text is the mapSchema result, then _elq Users _erq, a dot,
				// _elq Password _erq and DESC.
				if (!sqlexpr.PathAppended)
				{
					{ 
					sqlexpr.OrderExpr.Append(comma)
						.Append ( rspecs.mapSchema("dbo") ).Append(rspecs._elq).Append("Users").Append(rspecs._erq)
						.Append(".").Append(rspecs._elq).Append("Password").Append(rspecs._erq).Append(" ")
						.Append(Ascending ? "ASC" : "DESC");
					}

				} 
				#endregion
                #region *** Sub Table Mode ***
				else
				{
                    // Once a path is appended, sqlexpr.CurrentPath takes the place of the schema
                    // and table prefix and is written as given, directly before the delimited
                    // column name.
                    sqlexpr.OrderExpr.Append(comma).Append(sqlexpr.CurrentPath)
				                    .Append(rspecs._elq).Append( "Password").Append(rspecs._erq)
				.Append(" ").Append(Ascending ? "ASC" : "DESC");

				} 
				#endregion

            }
            /// <summary>
            /// Same scheme as IDSort.loadOptions, but IDSort is now a candidate. None of the
            /// Password-related nodes is offered, and a nested chain also gets the first
            /// CurrTableSortBase from PrevBy.ThenBys.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> fills = new List<SortNode>(
            new SortNode[]
            {			
			#region **> Sorting variable fill
			                new IDSort(false, false, false ,false),
			                new FirstNameSort(true, false, false ,false),
			                new LastNameSort(true, false, false ,false),
			                new CreateOnSort(false, false, false ,false),
			                new UsernameSort(false, false, false ,false),
			                new IsAnonymousSort(false, false, true ,false),
			                new IsApprovedSort(false, false, true ,false),
			                new StatusSort(false, false, false ,false),
							 new TimeZoneSort(true, true, false ,false),
							 new LastLoginDateSort(true, true, false ,false),
			 
			#endregion
           }
           );

                // Top-of-chain nodes keep the candidates unchanged and add nothing from PrevBy.
                if (!IsTopChain)
                {
                    foreach (var item in fills)
                        item.IsTopChain = false;
                    if (PrevBy != null)
                        foreach (var field in PrevBy.ThenBys)
                            if (field is CurrTableSortBase)
                            {
                                fills.Add(field);
                                break;
                            }
                }
                _thenBys = fills.ToArray();
            }
        }
        /// <summary>
        /// Sort node for the PasswordFormat column; its members follow PasswordSort step for step,
        /// with PasswordFormat as both the member and the column name.
        /// </summary>
        [Serializable]
        public class PasswordFormatSort : SortNode
        {
			#region *** Constructors ***
			public PasswordFormatSort() :base()
			{
			}
			public PasswordFormatSort(
				bool nullable ,
				bool wrapped ,
				bool isnamed) : base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public PasswordFormatSort(
				bool nullable ,
				bool wrapped ,
				bool isbool ,
				bool isnamed) : base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion

            /// <summary>
            /// Like the other nodes, a fresh instance drops this node's flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new PasswordFormatSort();
            }

			public override string Name
			{
				get { return "PasswordFormat"; }
			}
			public override string Property
			{
				get { return "PasswordFormat"; }
			}
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
            /// <summary>
            /// The chain continues through CurrThenBy only, since Next is always null for this
            /// node.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);

            }
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue
                    ? Asc.Value
                    : Ascending;

                Expression<Func<T, string>> keySelector;

                // The shared parameter from Provider.p is reused when set. keySelector stays null
                // unless PasswordFormat is a string member, because the lambda is cast with as.
                var param = Provider.p ?? Expression.Parameter(typeof(T), "d");
                if (Provider.Accessor == null)
                    keySelector = Expression.Lambda(Expression.PropertyOrField(param, "PasswordFormat"), param) as Expression<Func<T, string>>;
                else
                    keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "PasswordFormat"), param) as Expression<Func<T, string>>;

                var keySelectorF = keySelector.Compile();


                // Ordered forms come first, so a prior OrderBy is extended with ThenBy and not
                // replaced.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorF);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorF);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorF);
                    else
                        Enum = Enum.OrderByDescending(keySelectorF);
                }
            }

            /// <summary>
            /// Writes p into Provider.p before building the key, so this call changes the parameter
            /// that the other Append overload uses afterwards.
            /// </summary>
            public override void Append<T>(ParameterExpression p , Expression cac , ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue
                    ? Asc.Value
                    : Ascending;

                Provider.p = p;
                Expression<Func<T, string>> keySelector =
					Expression.Lambda(Expression.PropertyOrField(cac, "PasswordFormat"), p) as Expression<Func<T, string>>;
                var keySelectorF = keySelector.Compile();


                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorF);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorF);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorF);
                    else
                        Enum = Enum.OrderByDescending(keySelectorF);
                }
            }
            /// <summary>
            /// Gives the same output as PasswordSort.ToSql with PasswordFormat as the column; an
            /// empty OrderExpr gets no leading comma.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs , SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                var comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				#region *** Table Mode ***
				if (!sqlexpr.PathAppended)
				{
					{ 
					sqlexpr.OrderExpr.Append(comma)
						.Append ( rspecs.mapSchema("dbo") ).Append(rspecs._elq).Append("Users").Append(rspecs._erq)
						.Append(".").Append(rspecs._elq).Append("PasswordFormat").Append(rspecs._erq).Append(" ")
						.Append(Ascending ? "ASC" : "DESC");
					}

				} 
				#endregion
                #region *** Sub Table Mode ***
				else
				{
                    sqlexpr.OrderExpr.Append(comma).Append(sqlexpr.CurrentPath)
				                    .Append(rspecs._elq).Append( "PasswordFormat").Append(rspecs._erq)
				.Append(" ").Append(Ascending ? "ASC" : "DESC");

				} 
				#endregion

            }
            /// <summary>
            /// The candidates match PasswordSort's list, and for nested nodes the first
            /// current-table sort of PrevBy is added at the end.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> fills = new List<SortNode>(
            new SortNode[]
            {			
			#region **> Sorting variable fill
			                new IDSort(false, false, false ,false),
			                new FirstNameSort(true, false, false ,false),
			                new LastNameSort(true, false, false ,false),
			                new CreateOnSort(false, false, false ,false),
			                new UsernameSort(false, false, false ,false),
			                new IsAnonymousSort(false, false, true ,false),
			                new IsApprovedSort(false, false, true ,false),
			                new StatusSort(false, false, false ,false),
							 new TimeZoneSort(true, true, false ,false),
							 new LastLoginDateSort(true, true, false ,false),
			 
			#endregion
           }
           );

                if (!IsTopChain)
                {
                    foreach (var item in fills)
                        item.IsTopChain = false;
                    if (PrevBy != null)
                        foreach (var field in PrevBy.ThenBys)
                            if (field is CurrTableSortBase)
                            {
                                fills.Add(field);
                                break;
                            }
                }
                _thenBys = fills.ToArray();
            }
        }
        /// <summary>
        /// Sort node for the PasswordQuestion column, built the same way as PasswordSort.
        /// </summary>
        [Serializable]
        public class PasswordQuestionSort : SortNode
        {
			#region *** Constructors ***
			public PasswordQuestionSort() :base()
			{
			}
			public PasswordQuestionSort(
				bool nullable ,
				bool wrapped ,
				bool isnamed) : base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public PasswordQuestionSort(
				bool nullable ,
				bool wrapped ,
				bool isbool ,
				bool isnamed) : base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion

            /// <summary>
            /// A fresh instance carries none of this node's flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new PasswordQuestionSort();
            }

			public override string Name
			{
				get { return "PasswordQuestion"; }
			}
			public override string Property
			{
				get { return "PasswordQuestion"; }
			}
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
            /// <summary>
            /// Append here always reports success, so the chain goes on whenever CurrThenBy is set.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);

            }
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue
                    ? Asc.Value
                    : Ascending;

                Expression<Func<T, string>> keySelector;

                // The lambda parameter is shared through Provider.p. When Accessor is set,
                // PasswordQuestion is read from that expression instead of from the parameter.
                var param = Provider.p ?? Expression.Parameter(typeof(T), "d");
                if (Provider.Accessor == null)
                    keySelector = Expression.Lambda(Expression.PropertyOrField(param, "PasswordQuestion"), param) as Expression<Func<T, string>>;
                else
                    keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "PasswordQuestion"), param) as Expression<Func<T, string>>;

                var keySelectorF = keySelector.Compile();


                // An ordered source gets a secondary key; an unordered one gets this column as its
                // primary key.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorF);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorF);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorF);
                    else
                        Enum = Enum.OrderByDescending(keySelectorF);
                }
            }

            /// <summary>
            /// Overwrites Provider.p with p, which the parameterless-path Append then reuses.
            /// </summary>
            public override void Append<T>(ParameterExpression p , Expression cac , ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue
                    ? Asc.Value
                    : Ascending;

                Provider.p = p;
                Expression<Func<T, string>> keySelector =
					Expression.Lambda(Expression.PropertyOrField(cac, "PasswordQuestion"), p) as Expression<Func<T, string>>;
                var keySelectorF = keySelector.Compile();


                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorF);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorF);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorF);
                    else
                        Enum = Enum.OrderByDescending(keySelectorF);
                }
            }
            /// <summary>
            /// The term uses the schema and Users table in table mode and sqlexpr.CurrentPath in
            /// sub-table mode, followed by ASC or DESC from Ascending.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs , SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                var comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				#region *** Table Mode ***
				if (!sqlexpr.PathAppended)
				{
					{ 
					sqlexpr.OrderExpr.Append(comma)
						.Append ( rspecs.mapSchema("dbo") ).Append(rspecs._elq).Append("Users").Append(rspecs._erq)
						.Append(".").Append(rspecs._elq).Append("PasswordQuestion").Append(rspecs._erq).Append(" ")
						.Append(Ascending ? "ASC" : "DESC");
					}

				} 
				#endregion
                #region *** Sub Table Mode ***
				else
				{
                    sqlexpr.OrderExpr.Append(comma).Append(sqlexpr.CurrentPath)
				                    .Append(rspecs._elq).Append( "PasswordQuestion").Append(rspecs._erq)
				.Append(" ").Append(Ascending ? "ASC" : "DESC");

				} 
				#endregion

            }
            /// <summary>
            /// Offers the same followers as the other password nodes and never offers itself.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> fills = new List<SortNode>(
            new SortNode[]
            {			
			#region **> Sorting variable fill
			                new IDSort(false, false, false ,false),
			                new FirstNameSort(true, false, false ,false),
			                new LastNameSort(true, false, false ,false),
			                new CreateOnSort(false, false, false ,false),
			                new UsernameSort(false, false, false ,false),
			                new IsAnonymousSort(false, false, true ,false),
			                new IsApprovedSort(false, false, true ,false),
			                new StatusSort(false, false, false ,false),
							 new TimeZoneSort(true, true, false ,false),
							 new LastLoginDateSort(true, true, false ,false),
			 
			#endregion
           }
           );

                if (!IsTopChain)
                {
                    foreach (var item in fills)
                        item.IsTopChain = false;
                    if (PrevBy != null)
                        foreach (var field in PrevBy.ThenBys)
                            if (field is CurrTableSortBase)
                            {
                                fills.Add(field);
                                break;
                            }
                }
                _thenBys = fills.ToArray();
            }
        }
        [Serializable]
        public partial class PasswordAnswerSort : SortNode
        {
			#region *** Constructors ***
			/// <summary>
			/// Parameterless form used by CreateNode for PasswordAnswer sorts.
			/// </summary>
			public PasswordAnswerSort() :base()
			{
			}
			public PasswordAnswerSort(
				bool nullable ,
				bool wrapped ,
				bool isnamed) : base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public PasswordAnswerSort(
				bool nullable ,
				bool wrapped ,
				bool isbool ,
				bool isnamed) : base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion

            public override SortNode CreateNode()
            {
                return new PasswordAnswerSort();
            }

			public override string Name
			{
				get { return "PasswordAnswer"; }
			}
			public override string Property
			{
				get { return "PasswordAnswer"; }
			}
			public override SortNode Next
			{
				get { return null; }
				set { }
			}
            /// <summary>
            /// Applies PasswordAnswer, then passes the sequence on to CurrThenBy when it is set.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);

            }
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue
                    ? Asc.Value
                    : Ascending;

                Expression<Func<T, string>> keySelector;

                // Builds the key over Provider.p when set, or over a new parameter d. The cast
                // yields null unless PasswordAnswer is a string.
                var param = Provider.p ?? Expression.Parameter(typeof(T), "d");
                if (Provider.Accessor == null)
                    keySelector = Expression.Lambda(Expression.PropertyOrField(param, "PasswordAnswer"), param) as Expression<Func<T, string>>;
                else
                    keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "PasswordAnswer"), param) as Expression<Func<T, string>>;

                var keySelectorF = keySelector.Compile();


                // IOrderedQueryable<T> is tested before IQueryable<T> so that an existing order
                // gains a secondary key.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keySelectorF);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keySelectorF);
                }
                else
                {
                    // A plain sequence is sorted in memory, and the result is an
                    // IOrderedEnumerable<T> ready for ThenBy.
                    if (asc)
                        Enum = Enum.OrderBy(keySelectorF);
                    else
                        Enum = Enum.OrderByDescending(keySelectorF);
                }
            }
		}
	}
}
