/*
 * Builds ordered, filtered LINQ sequences of Announcement for page-by-page reads. Each query
 * provider first takes Source and orders it, either directly by GroupID or through the sorter's
 * node chain and extra key tokens. It then asks GenSeqPredicates for a continuation predicate
 * built from the last item already read. That predicate is ANDed with the provider's current
 * filter and applied with Where. Queryable sources keep expression trees so the query provider can
 * translate them, and in-memory sources get compiled delegates. IDSort is the sort node for the ID
 * property: it adds OrderBy or ThenBy depending on whether the sequence is already ordered, and
 * writes the matching SQL ORDER BY fragment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class AnnouncementRepoBase : IJointSet
	{
		public partial class QueryFromGroupID : QueryProvider
		{
			/// <summary>
			/// Orders Source by GroupID in the sorter's direction, then applies the sorter's
			/// current then-by. Next it appends the requested key tokens that are not already on
			/// the forward path, and finally filters past lastItem. Any step that reports failure
			/// makes the method return null with suc false.
			/// </summary>
			public override IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc)
			{
                IEnumerable<Announcement> PromisedEnum;
 
                // Starts as success so that a run where no sort node or predicate step reports
                // back still counts as successful.
                suc = true;
                // The cast to IQueryable selects Queryable.OrderBy, so the GroupID selector stays
                // an expression tree for the provider; a plain enumerable falls to
                // Enumerable.OrderBy with a delegate.
                if (Sorter.Ascending)
                    if (Source is IQueryable<Announcement>)
                        PromisedEnum = (Source as IQueryable<Announcement>).OrderBy(d => d.GroupID);
                    else
                        PromisedEnum = Source.OrderBy(d => d.GroupID);
                else if (Source is IQueryable<Announcement>)
                    PromisedEnum = (Source as IQueryable<Announcement>).OrderByDescending(d => d.GroupID);
                else
                    PromisedEnum = Source.OrderByDescending(d => d.GroupID);
                // The then-by node rewrites PromisedEnum through ref, stacking its ordering after
                // GroupID; a failure ends the method at once.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<Announcement>(ref PromisedEnum,out suc);
                    if (!suc)
                        return null;
                }

                SortNode NextNode;
                // A null or empty key array adds no extra ordering, and the predicate step still
                // runs with it.
                if (_keys != null && _keys.Length > 0)
                {

                    // Only then-by tokens whose names appear in _keys are candidates for extra
                    // ordering.
                    IEnumerable<SortToken> _PrimaryEnum = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] ps = Sorter.ForwardPath;
                    foreach (var f in _PrimaryEnum)
                    {

                        // Tokens that reach into a related entity, or directly follow one, are
                        // skipped, so only direct Announcement members are appended here.
                        if (f.IsEntityAccess || (f.PrevBy != null && f.PrevBy.IsEntityAccess))
                            continue;
                        bool bb = false;
                        // Linear scan of the forward path: if, say, ForwardPath already holds a
                        // token named "GroupID" and _keys also lists "GroupID", that token is
                        // skipped so the same key is not ordered twice.
                        foreach (SortToken b in ps)
                        {
                            if (b.Name == f.Name)
                            {
                                bb = true;
                                break;
                            }
                        }
                        if (bb) // then this path has already been included!
                            continue;
                        if (suc)
                        {
                            // The token takes the sorter's current direction before its node
                            // appends, so every extra key sorts the same way as the primary key.
                            f.CurrDir = Sorter.CurrDir;
                            f.Node.Append<Announcement>(ref PromisedEnum, Sorter.Ascending, out NextNode, out suc);
                            if (!suc)
                                return null;
                        }

                    }


                }
                Expression<Func<Announcement, bool>> predA = null;
                Func<Announcement, bool> pred0 = null;
                Func<Announcement, bool> predE = null;
                // The filter's own parameter is reused when a filter exists, because ANDing two
                // lambda bodies only works if both refer to the same ParameterExpression.
                // Otherwise a single parameter "d" is created once and cached in curr_lambda_para.
                ParameterExpression pp = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(Announcement), "d")));
                // Produces the continuation predicate in two forms, as an expression (predA) for
                // queryables and as a delegate (pred0) for in-memory sequences, from lastItem and
                // the key names.
                GenSeqPredicates(cntx, lastItem, _keys, pp, out predA, out pred0, out suc);
                if (!suc)
                    return null;
                // Three outcomes: both predicates are ANDed, only the filter is used, or, with
                // neither, no Where is added at all.
                if (_currFilter != null)
                {
                    if (predA != null)
                    {
                        // Both bodies already use pp, so the combined lambda binds one parameter;
                        // the delegate form ANDs the two delegates the same way.
                        predA = Expression.Lambda<Func<Announcement, bool>>(Expression.AndAlso(predA.Body, _currFilter.Body), pp);
                        predE = (d) => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        predA = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // In memory, predE is used when both parts were combined; with only the filter,
                // predE stays null and pred0 holds _currFilter0.
                if (predA != null)
                {
                    if (PromisedEnum is IQueryable<Announcement>)
                        PromisedEnum = (PromisedEnum as IQueryable<Announcement>).Where(predA);
                    else
                        PromisedEnum = PromisedEnum.Where(predE ?? pred0);
                }
                return PromisedEnum;
			}
		}
		/// <summary>
		/// Provider for announcements reached through the Application reference; its set type IDs
		/// name the child set and the parent AnnouncementSetDS set.
		/// </summary>
		public class QueryFromApplication_Ref : QueryProvider
		{
            public override string SetTypeID
            {
                get
                {
                    return "Application_SetDS";
                }
            }
            public override string ParentSetTypeID
            {
                get
                {
                    return "AnnouncementSetDS";
                }
            }
            /// <summary>
            /// Stores the key tokens that are appended after the sorter's own ordering.
            /// </summary>
            public QueryFromApplication_Ref(SortToken[] keys)
			{
				_skeys = keys;
			}
            /// <summary>
            /// The copy shares the same key array reference and takes over the expression parameter
            /// p.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromApplication_Ref(_skeys) { 
                    p = p,
                    _skeys = _skeys
                };
            }
			/// <summary>
			/// Unlike the GroupID provider, this one imposes no fixed first key. The sorter's node
			/// chain supplies the whole primary ordering, followed by the node's then-by, the
			/// stored key tokens and finally the continuation filter.
			/// </summary>
			public override IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc)
			{
                IEnumerable<Announcement> PromisedEnum;

                suc = true;
                // Both direction branches do the same identity Select, and direction only matters
                // when it is passed to Append below. For in-memory sources, Enumerable.Select
                // returns a sequence that is not IOrderedEnumerable, so the first appended node
                // starts a fresh OrderBy.
                if (Sorter.Ascending)
                    if (Source is IQueryable<Announcement>)
                        PromisedEnum = (Source as IQueryable<Announcement>).Select(d => d);
                    else
                        PromisedEnum = Source.Select(d => d);
                else if (Source is IQueryable<Announcement>)
                    PromisedEnum = (Source as IQueryable<Announcement>).Select(d => d);
                else
                    PromisedEnum = Source.Select(d => d);
                SortNode _last;
                // _last reports the node where the chain's appending ended; its then-by, if any,
                // is stacked next.
                Sorter.Node.Append<Announcement>(ref PromisedEnum, Sorter.Ascending, out _last, out suc);
                if (!suc)
                    return null;
                if (_last != null && _last.CurrThenBy != null)
                {
                    _last.CurrThenBy.UpdateQuery<Announcement>(ref PromisedEnum,out suc);
                    if (!suc)
                        return null;
                }
                SortNode NextNode;
                // Each stored key token is appended in array order, all in Sorter.Ascending
                // direction, after the primary ordering.
                if (_skeys != null && _skeys.Length > 0)
                {
                    foreach (SortToken f in _skeys)
                    {
                        f.Node.Append<Announcement>(ref PromisedEnum, Sorter.Ascending, out NextNode, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<Announcement, bool>> predA = null;
                Func<Announcement, bool> pred0 = null;
                Func<Announcement, bool> predE = null;
                ParameterExpression pp = _currFilter!=null? _currFilter.Parameters[0]: (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(Announcement), "d")));
                List<string> ln=new List<string>();
                // Only the key names are passed to the continuation predicate builder. A null
                // _skeys adds no key names, as the sort step above tolerates a null key array.
                if (_skeys != null)
                foreach (SortToken d in _skeys)
                    ln.Add(d.Name);
                // The key names and lastItem drive the continuation predicate; a failure here
                // returns null before any filtering.
                GenSeqPredicates(cntx, lastItem, ln.ToArray(), pp, out predA, out pred0, out suc);
                if (!suc)
                    return null;
                // Same combination rule as the GroupID provider: AND both predicates, use the
                // filter alone, or add no Where.
                if (_currFilter != null)
                {
                    if (predA != null)
                    {
                        predA = Expression.Lambda<Func<Announcement, bool>>(Expression.AndAlso(predA.Body, _currFilter.Body), pp);
                        predE = (d) => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        predA = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (predA != null)
                {
                    if (PromisedEnum is IQueryable<Announcement>)
                        PromisedEnum = (PromisedEnum as IQueryable<Announcement>).Where(predA);
                    else
                        PromisedEnum = PromisedEnum.Where(predE ?? pred0);
                }
                return PromisedEnum;
			}
		}
		/// <summary>
		/// Provider for announcements reached through the UserGroup reference; it follows the same
		/// flow as the Application provider, with UserGroupSetDS as its set type.
		/// </summary>
		public class QueryFromUserGroupRef : QueryProvider
		{
            public override string SetTypeID
            {
                get
                {
                    return "UserGroupSetDS";
                }
            }
            public override string ParentSetTypeID
            {
                get
                {
                    return "AnnouncementSetDS";
                }
            }
            public QueryFromUserGroupRef(SortToken[] keys)
			{
				_skeys = keys;
			}
            public override QueryGenerator CreateCopy()
            {
                // Shares the key array reference with the original and carries over p.
                return new QueryFromUserGroupRef(_skeys)
                {
                    p = p,
                    _skeys = _skeys
                };
            }
			/// <summary>
			/// Identity select, chain ordering, then-by, key tokens, then the combined continuation
			/// and filter predicate; any failure returns null.
			/// </summary>
			public override IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc)
			{
                IEnumerable<Announcement> PromisedEnum;

                suc = true;
                if (Sorter.Ascending)
                    if (Source is IQueryable<Announcement>)
                        PromisedEnum = (Source as IQueryable<Announcement>).Select(d => d);
                    else
                        PromisedEnum = Source.Select(d => d);
                else if (Source is IQueryable<Announcement>)
                    PromisedEnum = (Source as IQueryable<Announcement>).Select(d => d);
                else
                    PromisedEnum = Source.Select(d => d);
                SortNode _last;
                Sorter.Node.Append<Announcement>(ref PromisedEnum, Sorter.Ascending, out _last, out suc);
                if (!suc)
                    return null;
                if (_last != null && _last.CurrThenBy != null)
                {
                    _last.CurrThenBy.UpdateQuery<Announcement>(ref PromisedEnum,out suc);
                    if (!suc)
                        return null;
                }
                SortNode NextNode;
                if (_skeys != null && _skeys.Length > 0)
                {
                    foreach (SortToken f in _skeys)
                    {
                        f.Node.Append<Announcement>(ref PromisedEnum, Sorter.Ascending, out NextNode, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<Announcement, bool>> predA = null;
                Func<Announcement, bool> pred0 = null;
                Func<Announcement, bool> predE = null;
                ParameterExpression pp = _currFilter!=null? _currFilter.Parameters[0]: (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(Announcement), "d")));
                List<string> ln=new List<string>();
                // A null _skeys adds no key names, as the sort step above tolerates a null key
                // array.
                if (_skeys != null)
                foreach (SortToken d in _skeys)
                    ln.Add(d.Name);
                GenSeqPredicates(cntx, lastItem, ln.ToArray(), pp, out predA, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (predA != null)
                    {
                        predA = Expression.Lambda<Func<Announcement, bool>>(Expression.AndAlso(predA.Body, _currFilter.Body), pp);
                        predE = (d) => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        predA = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (predA != null)
                {
                    if (PromisedEnum is IQueryable<Announcement>)
                        PromisedEnum = (PromisedEnum as IQueryable<Announcement>).Where(predA);
                    else
                        PromisedEnum = PromisedEnum.Where(predE ?? pred0);
                }
                return PromisedEnum;
			}
		}
		/// <summary>
		/// Provider for announcements reached through the User reference; it has the same flow as
		/// the other reference providers, with UserSetDS as its set type.
		/// </summary>
		public class QueryFromUserRef : QueryProvider
		{
            public override string SetTypeID
            {
                get
                {
                    return "UserSetDS";
                }
            }
            public override string ParentSetTypeID
            {
                get
                {
                    return "AnnouncementSetDS";
                }
            }
            public QueryFromUserRef(SortToken[] keys)
			{
				_skeys = keys;
			}
            public override QueryGenerator CreateCopy()
            {
                // Shares the key array reference with the original and carries over p.
                return new QueryFromUserRef(_skeys)
                {
                    p = p,
                    _skeys = _skeys
                };
            }
			/// <summary>
			/// Identity select, chain ordering, then-by, key tokens, then the combined continuation
			/// and filter predicate; any failure returns null.
			/// </summary>
			public override IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc)
			{
                IEnumerable<Announcement> PromisedEnum;

                suc = true;
                if (Sorter.Ascending)
                    if (Source is IQueryable<Announcement>)
                        PromisedEnum = (Source as IQueryable<Announcement>).Select(d => d);
                    else
                        PromisedEnum = Source.Select(d => d);
                else if (Source is IQueryable<Announcement>)
                    PromisedEnum = (Source as IQueryable<Announcement>).Select(d => d);
                else
                    PromisedEnum = Source.Select(d => d);
                SortNode _last;
                Sorter.Node.Append<Announcement>(ref PromisedEnum, Sorter.Ascending, out _last, out suc);
                if (!suc)
                    return null;
                if (_last != null && _last.CurrThenBy != null)
                {
                    _last.CurrThenBy.UpdateQuery<Announcement>(ref PromisedEnum,out suc);
                    if (!suc)
                        return null;
                }
                SortNode NextNode;
                if (_skeys != null && _skeys.Length > 0)
                {
                    foreach (SortToken f in _skeys)
                    {
                        f.Node.Append<Announcement>(ref PromisedEnum, Sorter.Ascending, out NextNode, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<Announcement, bool>> predA = null;
                Func<Announcement, bool> pred0 = null;
                Func<Announcement, bool> predE = null;
                ParameterExpression pp = _currFilter!=null? _currFilter.Parameters[0]: (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(Announcement), "d")));
                List<string> ln=new List<string>();
                // A null _skeys adds no key names, as the sort step above tolerates a null key
                // array.
                if (_skeys != null)
                foreach (SortToken d in _skeys)
                    ln.Add(d.Name);
                GenSeqPredicates(cntx, lastItem, ln.ToArray(), pp, out predA, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (predA != null)
                    {
                        predA = Expression.Lambda<Func<Announcement, bool>>(Expression.AndAlso(predA.Body, _currFilter.Body), pp);
                        predE = (d) => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        predA = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (predA != null)
                {
                    if (PromisedEnum is IQueryable<Announcement>)
                        PromisedEnum = (PromisedEnum as IQueryable<Announcement>).Where(predA);
                    else
                        PromisedEnum = PromisedEnum.Where(predE ?? pred0);
                }
                return PromisedEnum;
			}
		}

        public partial class IDSort : SortNode
        {
            /// <summary>
            /// Leaves all flags at their base defaults.
            /// </summary>
            public IDSort()
                : base()
            {

            }
            /// <summary>
            /// Sets the base node's nullability, wrapping and naming flags; the four-argument form
            /// also sets IsBool.
            /// </summary>
            public IDSort(bool nullable, bool wrapped, bool isnamed)
                : base()
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public IDSort(bool nullable, bool wrapped,bool isbool, bool isnamed)
                : base()
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }
            /// <summary>
            /// Returns a fresh node with default flags; flags set on this instance are not carried
            /// over.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new IDSort();
            }
            public override string Name
            {
                get { return "ID"; }
            }
            public override string Property
            {
                get { return "ID"; }
            }
            /// <summary>
            /// Always reports no next node and ignores assignment, so an ID sort ends any chain it
            /// is part of.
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
            /// Append always sets next to this node, so _last is this IDSort; its then-by is
            /// applied only when the append succeeded.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode _last;
                Append<T>(ref Enum, out _last, out Suc);
                if (_last.CurrThenBy != null && Suc)
                    _last.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            /// <summary>
            /// Passes a null direction, so the node's own Ascending value decides the order.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Appends to query order expression
            /// </summary>
            /// <param name="Enum">IEnunerable of the parent node</param>
            /// <param name="Asc">Determines order direction, if null it must immitate other directions in place</param>
            /// <param name="next">Next Node</param>
            /// <param name="Suc">Is action successfull?</param>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                // A null Asc falls back to the node's Ascending value; for example, Asc null with
                // Ascending false gives descending.
                bool _Ascending = Asc.HasValue ? Asc.Value : Ascending;
                // Reuses the provider's parameter when one was set by the other overload, so this
                // selector binds the same parameter as other expressions.
                ParameterExpression pp = Provider.p ?? Expression.Parameter(typeof(T), "d");
                // With no accessor, the selector is d => d.ID. With one, ID is read from the
                // accessor expression, which still has to be built on pp. Both are typed as
                // returning string.
                Expression<Func<T, string>> MyExpr = (Provider.Accessor==null? 
                    (Expression.Lambda(Expression.PropertyOrField(pp, "ID"),new ParameterExpression[]{pp}) as Expression<Func<T, string>>):
                    (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"),new ParameterExpression[]{pp}) as Expression<Func<T, string>>));
                // The compiled delegate is used only by the two in-memory branches.
                Func<T, string> MyLambda = MyExpr.Compile();
                // Ordered types are tested before their unordered base types, because an ordered
                // sequence also matches the plain test. ThenBy keeps the earlier keys primary,
                // while OrderBy would start a new ordering and lose them.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_Ascending)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(MyExpr);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(MyExpr);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_Ascending)
                        Enum = (Enum as IQueryable<T>).OrderBy(MyExpr);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(MyExpr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_Ascending)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(MyLambda);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(MyLambda);
                }
                else
                {
                    if (_Ascending)
                        Enum = Enum.OrderBy(MyLambda);
                    else
                        Enum = Enum.OrderByDescending(MyLambda);
                }
            }
            /// <summary>
            /// Same branching as the overload above, but the caller supplies the parameter and the
            /// expression ID is read from. The parameter is also stored in Provider.p so later
            /// appends through the other overload reuse it.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool _Ascending = Asc.HasValue ? Asc.Value : Ascending;
                Provider.p = p;
                Expression<Func<T, string>> MyExpr = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), new ParameterExpression[] { p }) as Expression<Func<T, string>>;
                Func<T, string> MyLambda = MyExpr.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_Ascending)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(MyExpr);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(MyExpr);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_Ascending)
                        Enum = (Enum as IQueryable<T>).OrderBy(MyExpr);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(MyExpr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_Ascending)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(MyLambda);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(MyLambda);
                }
                else
                {
                    if (_Ascending)
                        Enum = Enum.OrderBy(MyLambda);
                    else
                        Enum = Enum.OrderByDescending(MyLambda);
                }
            }
            /// <summary>
            /// Appends this node's ORDER BY term, adding ", " first when earlier terms exist.
            /// Without an appended path, the column is qualified with the mapped schema and the
            /// quoted Announcements table; otherwise it uses the current path prefix. Direction
            /// comes from Ascending alone. For example, existing text plus Ascending false appends
            /// ", &lt;path or table&gt;.&lt;quoted ID&gt; DESC".
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string _comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(_comma + rspecs.mapSchema("dbo") + rspecs._elq + "Announcements" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(_comma + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
        }


    }
}
