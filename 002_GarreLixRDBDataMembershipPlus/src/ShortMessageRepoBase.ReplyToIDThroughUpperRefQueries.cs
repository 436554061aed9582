/*
 * Builds ordered, filtered LINQ queries over a ShortMessage Source, with one nested provider per
 * starting sort column or reference. Each GenQuery first sets the primary order, either by a fixed
 * column (GroupID, ReplyToID, ToID) or through the Sorter's node chain. It then appends the extra
 * sort keys and asks GenSeqPredicates for a predicate built from lastItem and those key names,
 * which it ANDs with the current filter. IQueryable sources get expression trees, and other
 * sequences get compiled delegates. Any step that sets suc to false makes GenQuery return null at
 * once, so callers must check suc or null before using the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class ShortMessageRepoBase : IJointSet
	{
		#region Query Providor Class
		#region FromGroupID
		public partial class QueryFromGroupID :
		QueryProvider
		{
			/// <summary>
			/// Orders by GroupID, then applies the current ThenBy and any extra key columns. It
			/// then adds the predicate from lastItem and the current filter, and returns the query
			/// without running it.
			/// </summary>
			public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				IEnumerable<ShortMessage> qry_all;
				suc = true;
				// The direction comes only from Sorter.Ascending, and each appended column below
				// reuses the same flag.
				if (Sorter.Ascending)
				{
					// The IQueryable branch picks Queryable.OrderBy, which keeps an expression
					// tree. Other sources go through Enumerable.OrderBy with a compiled key
					// selector.
					qry_all = (Source is IQueryable<ShortMessage>) ? (Source as IQueryable<ShortMessage>).AsQueryable().OrderBy(d => d.GroupID) : Source.OrderBy(d => d.GroupID);
				}
				else
				{
					qry_all = (Source is IQueryable<ShortMessage>) ? (Source as IQueryable<ShortMessage>).AsQueryable().OrderByDescending(d => d.GroupID) : Source.OrderByDescending(d => d.GroupID);
				}
				if (Sorter.CurrThenBy != null)
				{
					// UpdateQuery may replace qry_all through the ref argument and report failure
					// through suc. On failure, the half-built query is dropped and null is
					// returned.
					Sorter.CurrThenBy.Node.UpdateQuery<ShortMessage>(ref qry_all, out suc);
					if (!suc)
					{
						return null;
					}
				}
				// A null or empty key array skips every secondary sort, leaving only the GroupID
				// order and the ThenBy above.
				if (_keys != null && _keys.Length > 0)
				{
					// Columns come out in Sorter.ThenBys order, not _keys order. For example, with
					// _keys {"ToID"} and ThenBys named TypeID and ToID, only the ToID token is
					// picked.
					var cols = from d in Sorter.ThenBys
							   where _keys.Contains(d.Name)
							   select d;
					var spath = Sorter.ForwardPath;
					foreach (var c in cols)
					{
						// Tokens that access an entity, or that directly follow one, are never
						// appended here.
						if (c.IsEntityAccess || (c.PrevBy != null && c.PrevBy.IsEntityAccess))
						{
							continue;
						}
						// Linear scan of ForwardPath by Name. A column already on the forward path
						// is skipped, so the same sort is not appended twice.
						bool f = false;
						foreach (var s in spath)
						{
							if (s.Name == c.Name)
							{
								f = true;
								break;
							}
						}
						if (f)
						{
							continue;
						}
						// Copies the sorter's direction onto the column before appending, which
						// changes shared state on the ThenBy token.
						c.CurrDir = Sorter.CurrDir;
						SortNode pn;
						// pn is received but not read in this provider.
						c.Node.Append<ShortMessage>(ref qry_all, Sorter.Ascending, out pn, out suc);
						if (!suc)
						{
							return null;
						}
					}
				}
				// pred is the expression form for IQueryable queries, pred0 the delegate form for
				// in-memory ones. pf holds the delegate only when both forms are combined with the
				// current filter.
				Expression<Func<ShortMessage, bool>> pred = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> pf = null;
				ParameterExpression lambda_para = null;
				// The sequence predicate must be built on the filter's own parameter, so that both
				// bodies can share one lambda at the AndAlso step below.
				if (_currFilter != null)
				{
					lambda_para = _currFilter.Parameters[0];
				}
				else
				{
					// The parameter is created once per instance and cached in curr_lambda_para,
					// so later calls build predicates on the same ParameterExpression.
					if (curr_lambda_para == null)
					{
						curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d");
					}
					lambda_para = curr_lambda_para;
				}
				// The _keys array is passed as is, so it may be null here.
				GenSeqPredicates(cntx, lastItem, _keys, lambda_para, out pred, out pred0, out suc);
				if (!suc)
				{
					return null;
				}
				if (_currFilter != null)
				{
					if (pred != null)
					{
						// Combining bodies is valid only because both were built on lambda_para. A
						// body built on another parameter would leave that parameter unbound in
						// the new lambda.
						pred = Expression.Lambda<Func<ShortMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), lambda_para);
						// The closure reads pred0 and _currFilter0 when the query runs, not when
						// the lambda is created.
						pf = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						// With no sequence predicate, the current filter alone is used, in both
						// its expression and delegate forms.
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// With no current filter and no sequence predicate, the ordered query is returned
				// unfiltered.
				if (pred != null)
				{
					// In the delegate branch pf wins when set. Otherwise pred0 is used, which is
					// either the bare sequence predicate or _currFilter0.
					qry_all = (qry_all is IQueryable<ShortMessage>) ? (qry_all as IQueryable<ShortMessage>).AsQueryable().Where(pred) : qry_all.Where(pf != null ? pf : pred0);
				}
				return qry_all;
			}
		} // QueryFromGroupID
		#endregion FromGroupID
		#region FromReplyToID
		public class QueryFromReplyToID :
		QueryProvider
		{
			/// <summary>
			/// The key array is stored as given. A null array is tolerated, because GenQuery checks
			/// it before use.
			/// </summary>
			public QueryFromReplyToID(string[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				// The copy shares p and the same _keys array instance as the original, so a later
				// change to the array's elements is seen by both.
				var r = new QueryFromReplyToID(_keys) { p = this.p, _keys = _keys };
				return r;
			}
			public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				IEnumerable<ShortMessage> qry_all;
				suc = true;
				if (Sorter.Ascending)
				{
					// Same pipeline as QueryFromGroupID, with ReplyToID as the primary sort key.
					qry_all = (Source is IQueryable<ShortMessage>) ? (Source as IQueryable<ShortMessage>).AsQueryable().OrderBy(d => d.ReplyToID) : Source.OrderBy(d => d.ReplyToID);
				}
				else
				{
					qry_all = (Source is IQueryable<ShortMessage>) ? (Source as IQueryable<ShortMessage>).AsQueryable().OrderByDescending(d => d.ReplyToID) : Source.OrderByDescending(d => d.ReplyToID);
				}
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<ShortMessage>(ref qry_all, out suc);
					if (!suc)
					{
						return null;
					}
				}
				if (_keys != null && _keys.Length > 0)
				{
					var cols = from d in Sorter.ThenBys
							   where _keys.Contains(d.Name)
							   select d;
					var spath = Sorter.ForwardPath;
					foreach (var c in cols)
					{
						// Entity-access tokens and their direct successors are skipped, as in the
						// GroupID provider.
						if (c.IsEntityAccess || (c.PrevBy != null && c.PrevBy.IsEntityAccess))
						{
							continue;
						}
						bool f = false;
						foreach (var s in spath)
						{
							if (s.Name == c.Name)
							{
								f = true;
								break;
							}
						}
						if (f)
						{
							continue;
						}
						c.CurrDir = Sorter.CurrDir;
						SortNode pn;
						c.Node.Append<ShortMessage>(ref qry_all, Sorter.Ascending, out pn, out suc);
						if (!suc)
						{
							return null;
						}
					}
				}
				Expression<Func<ShortMessage, bool>> pred = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> pf = null;
				ParameterExpression lambda_para = null;
				if (_currFilter != null)
				{
					lambda_para = _currFilter.Parameters[0];
				}
				else
				{
					if (curr_lambda_para == null)
					{
						curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d");
					}
					lambda_para = curr_lambda_para;
				}
				// A false suc here returns null before any filter is applied.
				GenSeqPredicates(cntx, lastItem, _keys, lambda_para, out pred, out pred0, out suc);
				if (!suc)
				{
					return null;
				}
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<ShortMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), lambda_para);
						pf = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (pred != null)
				{
					qry_all = (qry_all is IQueryable<ShortMessage>) ? (qry_all as IQueryable<ShortMessage>).AsQueryable().Where(pred) : qry_all.Where(pf != null ? pf : pred0);
				}
				return qry_all;
			}
		} // QueryFromReplyToID
		#endregion FromReplyToID
		#region FromToID
		public class QueryFromToID :
		QueryProvider
		{
			public QueryFromToID(string[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				// The copy keeps p and shares the _keys array with the original.
				var r = new QueryFromToID(_keys) { p = this.p, _keys = _keys };
				return r;
			}
			public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				IEnumerable<ShortMessage> qry_all;
				suc = true;
				if (Sorter.Ascending)
				{
					// Same pipeline as the other column providers, keyed on ToID.
					qry_all = (Source is IQueryable<ShortMessage>) ? (Source as IQueryable<ShortMessage>).AsQueryable().OrderBy(d => d.ToID) : Source.OrderBy(d => d.ToID);
				}
				else
				{
					qry_all = (Source is IQueryable<ShortMessage>) ? (Source as IQueryable<ShortMessage>).AsQueryable().OrderByDescending(d => d.ToID) : Source.OrderByDescending(d => d.ToID);
				}
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<ShortMessage>(ref qry_all, out suc);
					if (!suc)
					{
						return null;
					}
				}
				if (_keys != null && _keys.Length > 0)
				{
					var cols = from d in Sorter.ThenBys
							   where _keys.Contains(d.Name)
							   select d;
					// Columns whose names are already on ForwardPath are not sorted again.
					var spath = Sorter.ForwardPath;
					foreach (var c in cols)
					{
						if (c.IsEntityAccess || (c.PrevBy != null && c.PrevBy.IsEntityAccess))
						{
							continue;
						}
						bool f = false;
						foreach (var s in spath)
						{
							if (s.Name == c.Name)
							{
								f = true;
								break;
							}
						}
						if (f)
						{
							continue;
						}
						c.CurrDir = Sorter.CurrDir;
						SortNode pn;
						c.Node.Append<ShortMessage>(ref qry_all, Sorter.Ascending, out pn, out suc);
						if (!suc)
						{
							return null;
						}
					}
				}
				Expression<Func<ShortMessage, bool>> pred = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> pf = null;
				ParameterExpression lambda_para = null;
				if (_currFilter != null)
				{
					lambda_para = _currFilter.Parameters[0];
				}
				else
				{
					if (curr_lambda_para == null)
					{
						curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d");
					}
					lambda_para = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, lambda_para, out pred, out pred0, out suc);
				if (!suc)
				{
					return null;
				}
				if (_currFilter != null)
				{
					if (pred != null)
					{
						// The sequence predicate and the current filter are joined under the
						// shared parameter lambda_para.
						pred = Expression.Lambda<Func<ShortMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), lambda_para);
						pf = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (pred != null)
				{
					qry_all = (qry_all is IQueryable<ShortMessage>) ? (qry_all as IQueryable<ShortMessage>).AsQueryable().Where(pred) : qry_all.Where(pf != null ? pf : pred0);
				}
				return qry_all;
			}
		} // QueryFromToID
		#endregion FromToID
		#region FromApplication_Ref
		public class QueryFromApplication_Ref :
		QueryProvider
		{
			#region SetTypeID
			/// <summary>
			/// Fixed identifier strings that this provider reports for its own set and its parent
			/// set.
			/// </summary>
			public override string SetTypeID { get { return "Application_SetDS"; } }
			#endregion SetTypeID
			#region ParentSetTypeID
			public override string ParentSetTypeID { get {return "ShortMessageSetDS";}}
			#endregion ParentSetTypeID
			#region Constructor
			/// <summary>
			/// Unlike the column providers, keys here are SortToken objects, stored in _skeys.
			/// </summary>
			public QueryFromApplication_Ref(SortToken[] keys)
			{
				_skeys = keys;
			}
			#endregion Constructor
			#region CreateCopy
			public override QueryGenerator CreateCopy()
			{
				// The copy shares the _skeys array with the original.
				var r = new QueryFromApplication_Ref(_skeys) { p = this.p, _skeys = _skeys };
				return r;
			}
			#endregion
			#region generate Core Query with Current Filter
			public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				// The identity select only gives an unordered starting query. The first ordering
				// comes from Sorter.Node below.
				IEnumerable<ShortMessage> qry_all = (Source is IQueryable<ShortMessage>)
					? (from x_0 in (Source as IQueryable<ShortMessage>).AsQueryable() select x_0)
					: (from x_0 in Source select x_0);
				suc = true;
				SortNode pn;
				// pn receives the node produced by the append, and its CurrThenBy is applied next
				// when present.
				Sorter.Node.Append<ShortMessage>(ref qry_all, Sorter.Ascending, out pn, out suc);
				if (!suc)
				{
					return null;
				}
				// A null pn or a missing CurrThenBy just skips this step, with no failure.
				if (pn != null && pn.CurrThenBy != null)
				{
					pn.CurrThenBy.UpdateQuery<ShortMessage>(ref qry_all, out suc);
					if (!suc)
					{
						return null;
					}
				}
				if (_skeys != null && _skeys.Length > 0)
				{
					// Every token is appended in array order. There is no ForwardPath or
					// entity-access check here, unlike the column providers.
					foreach (var k in _skeys)
					{
						// This reuses pn, so after the loop it refers to the last appended node.
						k.Node.Append<ShortMessage>(ref qry_all, Sorter.Ascending, out pn, out suc);
						if (!suc)
						{
							return null;
						}
					}
				}
				Expression<Func<ShortMessage, bool>> pred = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> pf = null;
				ParameterExpression lambda_para = null;
				if (_currFilter != null)
				{
					lambda_para = _currFilter.Parameters[0];
				}
				else
				{
					if (curr_lambda_para == null)
					{
						curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d");
					}
					lambda_para = curr_lambda_para;
				}
				var spks = new List<string>();
				// A null _skeys becomes an empty name array, so GenSeqPredicates receives an empty
				// array here rather than null.
				foreach (var k in _skeys ?? new SortToken[0])
				{
					spks.Add(k.Name);
				}
				GenSeqPredicates(cntx, lastItem, spks.ToArray(), lambda_para, out pred, out pred0, out suc);
				if (!suc)
				{
					return null;
				}
				if (_currFilter != null)
				{
					if (pred != null)
					{
						// Same combination rule as in the column providers: both bodies share
						// lambda_para.
						pred = Expression.Lambda<Func<ShortMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), lambda_para);
						pf = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (pred != null)
				{
					// IQueryable results are filtered by the expression pred. Otherwise pf, or
					// failing that pred0, is used.
					qry_all = (qry_all is IQueryable<ShortMessage>) ? (qry_all as IQueryable<ShortMessage>).AsQueryable().Where(pred) : qry_all.Where(pf != null ? pf : pred0);
				}
				return qry_all;
			}
			#endregion generate Core Query with Current Filter
		} // QueryFromApplication_Ref
		#endregion FromApplication_Ref
		#region FromUpperRef
		public class QueryFromUpperRef :
		QueryProvider
		{
			#region SetTypeID
			/// <summary>
			/// This provider reports the same identifier string for both its set and its parent
			/// set.
			/// </summary>
			public override string SetTypeID { get { return "ShortMessageSetDS"; } }
			#endregion SetTypeID
			#region ParentSetTypeID
			public override string ParentSetTypeID { get {return "ShortMessageSetDS";}}
			#endregion ParentSetTypeID
			#region Constructor
			public QueryFromUpperRef(SortToken[] keys)
			{
				_skeys = keys;
			}
			#endregion Constructor
			#region CreateCopy
			public override QueryGenerator CreateCopy()
			{
				// The copy keeps p and shares the _skeys array with the original.
				var r = new QueryFromUpperRef(_skeys) { p = this.p, _skeys = _skeys };
				return r;
			}
			#endregion
			#region generate Core Query with Current Filter
			public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				IEnumerable<ShortMessage> qry_all = (Source is IQueryable<ShortMessage>)
					? (from x_0 in (Source as IQueryable<ShortMessage>).AsQueryable() select x_0)
					: (from x_0 in Source select x_0);
				suc = true;
				SortNode pn;
				// As in QueryFromApplication_Ref, the primary order comes from Sorter.Node
				// appended onto an unordered query.
				Sorter.Node.Append<ShortMessage>(ref qry_all, Sorter.Ascending, out pn, out suc);
				if (!suc)
				{
					return null;
				}
				if (pn != null && pn.CurrThenBy != null)
				{
					pn.CurrThenBy.UpdateQuery<ShortMessage>(ref qry_all, out suc);
					if (!suc)
					{
						return null;
					}
				}
				if (_skeys != null && _skeys.Length > 0)
				{
					foreach (var k in _skeys)
					{
						// Any failed append stops the loop and returns null, leaving earlier
						// appends discarded.
						k.Node.Append<ShortMessage>(ref qry_all, Sorter.Ascending, out pn, out suc);
						if (!suc)
						{
							return null;
						}
					}
				}
				Expression<Func<ShortMessage, bool>> pred = null;
				Func<ShortMessage, bool> pred0 = null;
				Func<ShortMessage, bool> pf = null;
				ParameterExpression lambda_para = null;
				if (_currFilter != null)
				{
					lambda_para = _currFilter.Parameters[0];
				}
				else
				{
					if (curr_lambda_para == null)
					{
						curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d");
					}
					lambda_para = curr_lambda_para;
				}
				var spks = new List<string>();
				// Names are collected in _skeys order. These are the names passed on to
				// GenSeqPredicates.
				foreach (var k in _skeys ?? new SortToken[0])
				{
					spks.Add(k.Name);
				}
				GenSeqPredicates(cntx, lastItem, spks.ToArray(), lambda_para, out pred, out pred0, out suc);
				if (!suc)
				{
					return null;
				}
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<ShortMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), lambda_para);
						// This delegate pairs pred0 with _currFilter0 for sources that are not
						// IQueryable.
						pf = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (pred != null)
				{
					// When pred is null, qry_all is returned with only its ordering.
					qry_all = (qry_all is IQueryable<ShortMessage>) ? (qry_all as IQueryable<ShortMessage>).AsQueryable().Where(pred) : qry_all.Where(pf != null ? pf : pred0);
				}
				return qry_all;
			}
			#endregion generate Core Query with Current Filter
		} // QueryFromUpperRef
		#endregion FromUpperRef
		#region FromShortMessageTypeRef
		public partial class QueryFromShortMessageTypeRef :
		QueryProvider
		{
			#region SetTypeID
			/// <summary>
			/// Fixed identifier strings reported for this reference provider's set and parent set.
			/// </summary>
			public override string SetTypeID { get { return "ShortMessageTypeSetDS"; } }
			#endregion SetTypeID
			#region ParentSetTypeID
			public override string ParentSetTypeID { get {return "ShortMessageSetDS";}}
			#endregion ParentSetTypeID
			#region Constructor
			/// <summary>
			/// The SortToken array is stored as given, without copying or a null check.
			/// </summary>
			public QueryFromShortMessageTypeRef(SortToken[] keys)
			{
				_skeys = keys;
			}
			#endregion Constructor
			#region CreateCopy
			public override QueryGenerator CreateCopy()
			{
				// The clone shares p and the _skeys array with the original.
				var r = new QueryFromShortMessageTypeRef(_skeys) { p = this.p, _skeys = _skeys };
				return r;
			}
			#endregion
		} // QueryFromShortMessageTypeRef
		#endregion FromShortMessageTypeRef
		#endregion Query Providor Class
	} // Repo
}
