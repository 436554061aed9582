/*
 * Builds the ordered and filtered ShortMessage queries that each sort provider returns, one
 * provider per sort property. GenQuery orders Source by its property in the Sorter's direction. It
 * then lets the current then-by node extend the ordering and appends nodes named in _keys that are
 * not already on the forward path. Finally it filters with the predicates from GenSeqPredicates
 * for lastItem, combined with _currFilter. Each step reports through suc, and the method returns
 * null as soon as a step sets it false. The rest of the chain is skipped in that case.
 * QueryFromGroupID shows only its constructor and CreateCopy here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GarreLix.RDB;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class ShortMessageRepoBase : IJointSet
	{
		public partial class QueryFromMsgDataMime : QueryProvider
		{
			/// <summary>
			/// Runs its steps in a fixed order: primary sort, current then-by, key appends, then
			/// filtering. Each ordering step receives the query built by the one before it through
			/// ref.
			/// </summary>
			public override IEnumerable<ShortMessage> GenQuery (CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				IEnumerable<ShortMessage> q;
				suc = true;
				// The same property is sorted on both branches. Sorter.Ascending only picks
				// OrderBy or OrderByDescending.
				if (Sorter.Ascending) {
					// Testing for IQueryable keeps the lambda as an expression tree, so the query
					// provider can translate it. Otherwise the enumerable overload runs the sort
					// in memory.
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderBy (d => d.MsgDataMime);
					else
						q = Source.OrderBy (d => d.MsgDataMime);
				} else {
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderByDescending (d => d.MsgDataMime);
					else
						q = Source.OrderByDescending (d => d.MsgDataMime);
				}
				// The current then-by node may rewrite q in place. If it reports failure, no
				// further ordering or filtering is attempted.
				if (Sorter.CurrThenBy != null) {
					Sorter.CurrThenBy.Node.UpdateQuery (ref q, out suc);
					if (!suc) {
						return null;
					}
				}
				// A null or empty key list skips the extra sort appends entirely.
				if (_keys != null && _keys.Length > 0) {
					// Selects then-by nodes whose Name appears in _keys. For example, keys
					// {"A","B"} against ThenBys named A, B and C yields A and B.
					var securePath = this.Sorter.ThenBys.Where (d => _keys.Contains (d.Name));
					var fwrdPath = this.Sorter.ForwardPath;
					foreach (var d in securePath) {
						// Nodes that are entity accesses, or that directly follow one, are never
						// appended here.
						if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess)) {
							continue;
						}
						bool flag = false;
						// Linear search of the forward path by name. Continuing the example, if
						// ForwardPath already holds A, only B reaches Append, so no key column is
						// ordered twice.
						foreach (var ph in fwrdPath) {
							if (ph.Name == d.Name) {
								flag = true;
								break;
							}
						}
						if (!flag) {
							// The node's direction is set from the Sorter before Append, so the
							// appended ordering follows the primary direction.
							d.CurrDir = Sorter.CurrDir;
							SortNode __sn;
							// The SortNode output of Append is not used after this call.
							d.Node.Append (ref q, Sorter.Ascending, out __sn, out suc);
							if (!suc) {
								return null;
							}
						}
					}
				}
				// pred_s is the expression form for IQueryable sources, and pred0 is its
				// compiled-delegate counterpart for in-memory sequences. currFilter is filled only
				// when both a sequence predicate and _currFilter exist.
				System.Linq.Expressions.Expression<Func<ShortMessage, bool>> pred_s = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> currFilter = null;
				ParameterExpression param;
				// Reusing the existing filter's parameter lets its body be merged with pred_s
				// below. Both bodies must reference the same ParameterExpression, or the combined
				// lambda would contain an unbound parameter.
				if (_currFilter != null) {
					param = _currFilter.Parameters [0];
				} else {
					// The fallback parameter is created once and cached in curr_lambda_para, so
					// later calls reuse the same instance.
					if (this.curr_lambda_para == null) {
						this.curr_lambda_para = Expression.Parameter (typeof(ShortMessage), "d");
					}
					param = this.curr_lambda_para;
				}
				// Receives lastItem, the keys and the chosen parameter. A false suc here aborts
				// with null even though q is already ordered.
				GenSeqPredicates (cntx, lastItem, _keys, param, out pred_s, out pred0, out suc);
				if (!suc) {
					return null;
				}
				if (_currFilter != null) {
					if (pred_s != null) {
						// Joins the two bodies with AndAlso under the shared parameter, so the
						// sequence condition is evaluated first.
						pred_s = Expression.Lambda<Func<ShortMessage, bool>> (Expression.AndAlso (pred_s.Body, _currFilter.Body), param);
						// The delegate form captures pred0 and _currFilter0 and calls them in the
						// same order as the expression form.
						currFilter = (d => pred0 (d) && _currFilter0 (d));
					} else {
						// With no sequence predicate, the existing filter alone is applied, in
						// both its expression and delegate forms.
						pred_s = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// When neither a sequence predicate nor a current filter exists, q is returned
				// with ordering only.
				if (pred_s != null) {
					if (q is IQueryable<ShortMessage>) {
						q = (q as IQueryable<ShortMessage>).Where (pred_s);
					} else {
						// currFilter is null unless both predicates were merged, so pred0 is used
						// otherwise.
						q = q.Where (((object)currFilter != null) ? currFilter : pred0);
					}
				}
				// The result is deferred; nothing is executed until the caller enumerates it.
				return q;
			}
		}
		/// <summary>
		/// Same pipeline as QueryFromMsgDataMime, with MsgTitle as the primary sort key.
		/// </summary>
		public class QueryFromMsgTitle : QueryProvider
		{
			/// <summary>
			/// Stores the key names used later to pick which then-by nodes to append and to pass to
			/// GenSeqPredicates.
			/// </summary>
			public QueryFromMsgTitle (string[] keys)
			{
				this._keys = keys;
			}

			public override QueryGenerator CreateCopy ()
			{
				// The copy shares the same _keys array instance; the initializer assigns the
				// reference the constructor already set.
				QueryFromMsgTitle copy = new QueryFromMsgTitle (_keys) { p = p, _keys = _keys };
				return copy;
			}

			public override IEnumerable<ShortMessage> GenQuery (CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				IEnumerable<ShortMessage> q;
				suc = true;
				if (Sorter.Ascending) {
					// MsgTitle is the only member that differs from the other providers' ordering
					// step.
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderBy (d => d.MsgTitle);
					else
						q = Source.OrderBy (d => d.MsgTitle);
				} else {
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderByDescending (d => d.MsgTitle);
					else
						q = Source.OrderByDescending (d => d.MsgTitle);
				}
				if (Sorter.CurrThenBy != null) {
					Sorter.CurrThenBy.Node.UpdateQuery (ref q, out suc);
					if (!suc) {
						return null;
					}
				}
				// Key appends follow the same rules as the other providers: skip entity-access
				// nodes and names already on the forward path.
				if (_keys != null && _keys.Length > 0) {
					var securePath = this.Sorter.ThenBys.Where (d => _keys.Contains (d.Name));
					var fwrdPath = this.Sorter.ForwardPath;
					foreach (var d in securePath) {
						if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess)) {
							continue;
						}
						bool flag = false;
						foreach (var ph in fwrdPath) {
							if (ph.Name == d.Name) {
								flag = true;
								break;
							}
						}
						if (!flag) {
							d.CurrDir = Sorter.CurrDir;
							SortNode __sn;
							d.Node.Append (ref q, Sorter.Ascending, out __sn, out suc);
							if (!suc) {
								return null;
							}
						}
					}
				}
				System.Linq.Expressions.Expression<Func<ShortMessage, bool>> pred_s = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> currFilter = null;
				ParameterExpression param;
				// The parameter is chosen the same way as elsewhere, so _currFilter's body can be
				// combined with the generated predicate.
				if (_currFilter != null) {
					param = _currFilter.Parameters [0];
				} else {
					if (this.curr_lambda_para == null) {
						this.curr_lambda_para = Expression.Parameter (typeof(ShortMessage), "d");
					}
					param = this.curr_lambda_para;
				}
				GenSeqPredicates (cntx, lastItem, _keys, param, out pred_s, out pred0, out suc);
				if (!suc) {
					return null;
				}
				if (_currFilter != null) {
					if (pred_s != null) {
						pred_s = Expression.Lambda<Func<ShortMessage, bool>> (Expression.AndAlso (pred_s.Body, _currFilter.Body), param);
						currFilter = (d => pred0 (d) && _currFilter0 (d));
					} else {
						pred_s = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (pred_s != null) {
					if (q is IQueryable<ShortMessage>) {
						q = (q as IQueryable<ShortMessage>).Where (pred_s);
					} else {
						// Falls back to pred0 whenever no merged delegate was built.
						q = q.Where (((object)currFilter != null) ? currFilter : pred0);
					}
				}
				return q;
			}
		}
		/// <summary>
		/// Same pipeline, with ApplicationID as the primary sort key.
		/// </summary>
		public class QueryFromApplicationID : QueryProvider
		{
			public QueryFromApplicationID (string[] keys)
			{
				this._keys = keys;
			}

			public override QueryGenerator CreateCopy ()
			{
				// The copy shares this instance's key array reference.
				QueryFromApplicationID copy = new QueryFromApplicationID (_keys) { p = p, _keys = _keys };
				return copy;
			}

			public override IEnumerable<ShortMessage> GenQuery (CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				IEnumerable<ShortMessage> q;
				suc = true;
				if (Sorter.Ascending) {
					// Orders by ApplicationID through the expression overload when the source is
					// queryable.
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderBy (d => d.ApplicationID);
					else
						q = Source.OrderBy (d => d.ApplicationID);
				} else {
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderByDescending (d => d.ApplicationID);
					else
						q = Source.OrderByDescending (d => d.ApplicationID);
				}
				if (Sorter.CurrThenBy != null) {
					Sorter.CurrThenBy.Node.UpdateQuery (ref q, out suc);
					if (!suc) {
						return null;
					}
				}
				if (_keys != null && _keys.Length > 0) {
					var securePath = this.Sorter.ThenBys.Where (d => _keys.Contains (d.Name));
					var fwrdPath = this.Sorter.ForwardPath;
					foreach (var d in securePath) {
						if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess)) {
							continue;
						}
						bool flag = false;
						foreach (var ph in fwrdPath) {
							if (ph.Name == d.Name) {
								flag = true;
								break;
							}
						}
						if (!flag) {
							d.CurrDir = Sorter.CurrDir;
							SortNode __sn;
							d.Node.Append (ref q, Sorter.Ascending, out __sn, out suc);
							if (!suc) {
								return null;
							}
						}
					}
				}
				System.Linq.Expressions.Expression<Func<ShortMessage, bool>> pred_s = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> currFilter = null;
				ParameterExpression param;
				if (_currFilter != null) {
					param = _currFilter.Parameters [0];
				} else {
					if (this.curr_lambda_para == null) {
						this.curr_lambda_para = Expression.Parameter (typeof(ShortMessage), "d");
					}
					param = this.curr_lambda_para;
				}
				// A failed predicate build returns null after ordering has already been attached
				// to q.
				GenSeqPredicates (cntx, lastItem, _keys, param, out pred_s, out pred0, out suc);
				if (!suc) {
					return null;
				}
				if (_currFilter != null) {
					if (pred_s != null) {
						pred_s = Expression.Lambda<Func<ShortMessage, bool>> (Expression.AndAlso (pred_s.Body, _currFilter.Body), param);
						currFilter = (d => pred0 (d) && _currFilter0 (d));
					} else {
						pred_s = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (pred_s != null) {
					if (q is IQueryable<ShortMessage>) {
						q = (q as IQueryable<ShortMessage>).Where (pred_s);
					} else {
						q = q.Where (((object)currFilter != null) ? currFilter : pred0);
					}
				}
				return q;
			}
		}
		/// <summary>
		/// Same pipeline, with FromID as the primary sort key.
		/// </summary>
		public class QueryFromFromID : QueryProvider
		{
			public QueryFromFromID (string[] keys)
			{
				this._keys = keys;
			}

			public override QueryGenerator CreateCopy ()
			{
				// The copy shares this instance's key array reference.
				QueryFromFromID copy = new QueryFromFromID (_keys) { p = p, _keys = _keys };
				return copy;
			}

			public override IEnumerable<ShortMessage> GenQuery (CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				IEnumerable<ShortMessage> q;
				suc = true;
				if (Sorter.Ascending) {
					// Orders by FromID through the expression overload when the source is
					// queryable.
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderBy (d => d.FromID);
					else
						q = Source.OrderBy (d => d.FromID);
				} else {
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderByDescending (d => d.FromID);
					else
						q = Source.OrderByDescending (d => d.FromID);
				}
				if (Sorter.CurrThenBy != null) {
					Sorter.CurrThenBy.Node.UpdateQuery (ref q, out suc);
					if (!suc) {
						return null;
					}
				}
				if (_keys != null && _keys.Length > 0) {
					var securePath = this.Sorter.ThenBys.Where (d => _keys.Contains (d.Name));
					var fwrdPath = this.Sorter.ForwardPath;
					foreach (var d in securePath) {
						if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess)) {
							continue;
						}
						bool flag = false;
						foreach (var ph in fwrdPath) {
							if (ph.Name == d.Name) {
								flag = true;
								break;
							}
						}
						if (!flag) {
							d.CurrDir = Sorter.CurrDir;
							SortNode __sn;
							d.Node.Append (ref q, Sorter.Ascending, out __sn, out suc);
							if (!suc) {
								return null;
							}
						}
					}
				}
				System.Linq.Expressions.Expression<Func<ShortMessage, bool>> pred_s = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> currFilter = null;
				ParameterExpression param;
				if (_currFilter != null) {
					param = _currFilter.Parameters [0];
				} else {
					if (this.curr_lambda_para == null) {
						this.curr_lambda_para = Expression.Parameter (typeof(ShortMessage), "d");
					}
					param = this.curr_lambda_para;
				}
				GenSeqPredicates (cntx, lastItem, _keys, param, out pred_s, out pred0, out suc);
				if (!suc) {
					return null;
				}
				// With no current filter, pred_s and pred0 stay exactly as GenSeqPredicates
				// produced them.
				if (_currFilter != null) {
					if (pred_s != null) {
						pred_s = Expression.Lambda<Func<ShortMessage, bool>> (Expression.AndAlso (pred_s.Body, _currFilter.Body), param);
						currFilter = (d => pred0 (d) && _currFilter0 (d));
					} else {
						pred_s = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (pred_s != null) {
					if (q is IQueryable<ShortMessage>) {
						q = (q as IQueryable<ShortMessage>).Where (pred_s);
					} else {
						q = q.Where (((object)currFilter != null) ? currFilter : pred0);
					}
				}
				return q;
			}
		}
		/// <summary>
		/// Same pipeline, with TypeID as the primary sort key.
		/// </summary>
		public class QueryFromTypeID : QueryProvider
		{
			public QueryFromTypeID (string[] keys)
			{
				this._keys = keys;
			}

			public override QueryGenerator CreateCopy ()
			{
				// The copy shares this instance's key array reference.
				QueryFromTypeID copy = new QueryFromTypeID (_keys) { p = p, _keys = _keys };
				return copy;
			}

			public override IEnumerable<ShortMessage> GenQuery (CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				IEnumerable<ShortMessage> q;
				suc = true;
				if (Sorter.Ascending) {
					// Orders by TypeID through the expression overload when the source is
					// queryable.
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderBy (d => d.TypeID);
					else
						q = Source.OrderBy (d => d.TypeID);
				} else {
					if (Source is IQueryable<ShortMessage>) q = (Source as IQueryable<ShortMessage>).OrderByDescending (d => d.TypeID);
					else
						q = Source.OrderByDescending (d => d.TypeID);
				}
				if (Sorter.CurrThenBy != null) {
					Sorter.CurrThenBy.Node.UpdateQuery (ref q, out suc);
					if (!suc) {
						return null;
					}
				}
				if (_keys != null && _keys.Length > 0) {
					var securePath = this.Sorter.ThenBys.Where (d => _keys.Contains (d.Name));
					var fwrdPath = this.Sorter.ForwardPath;
					foreach (var d in securePath) {
						if (d.IsEntityAccess || (d.PrevBy != null && d.PrevBy.IsEntityAccess)) {
							continue;
						}
						bool flag = false;
						foreach (var ph in fwrdPath) {
							if (ph.Name == d.Name) {
								flag = true;
								break;
							}
						}
						if (!flag) {
							d.CurrDir = Sorter.CurrDir;
							SortNode __sn;
							// On failure the method exits without visiting the remaining key
							// nodes.
							d.Node.Append (ref q, Sorter.Ascending, out __sn, out suc);
							if (!suc) {
								return null;
							}
						}
					}
				}
				System.Linq.Expressions.Expression<Func<ShortMessage, bool>> pred_s = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> currFilter = null;
				ParameterExpression param;
				if (_currFilter != null) {
					param = _currFilter.Parameters [0];
				} else {
					if (this.curr_lambda_para == null) {
						this.curr_lambda_para = Expression.Parameter (typeof(ShortMessage), "d");
					}
					param = this.curr_lambda_para;
				}
				GenSeqPredicates (cntx, lastItem, _keys, param, out pred_s, out pred0, out suc);
				if (!suc) {
					return null;
				}
				if (_currFilter != null) {
					if (pred_s != null) {
						pred_s = Expression.Lambda<Func<ShortMessage, bool>> (Expression.AndAlso (pred_s.Body, _currFilter.Body), param);
						currFilter = (d => pred0 (d) && _currFilter0 (d));
					} else {
						pred_s = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// A null pred_s means no Where is added at all.
				if (pred_s != null) {
					if (q is IQueryable<ShortMessage>) {
						q = (q as IQueryable<ShortMessage>).Where (pred_s);
					} else {
						q = q.Where (((object)currFilter != null) ? currFilter : pred0);
					}
				}
				return q;
			}
		}
		public partial class QueryFromGroupID : QueryProvider
		{
			/// <summary>
			/// Stores the keys exactly as the other providers' constructors do.
			/// </summary>
			public QueryFromGroupID (string[] keys)
			{
				this._keys = keys;
			}

			public override QueryGenerator CreateCopy ()
			{
				// Like the other copies, this reuses the same _keys array rather than cloning it.
				QueryFromGroupID copy = new QueryFromGroupID (_keys) { p = p, _keys = _keys };
				return copy;
			}
		}
	}
}
