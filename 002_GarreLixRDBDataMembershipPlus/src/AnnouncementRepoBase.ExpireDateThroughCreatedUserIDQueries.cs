/*
 * Nested query providers that each build an ordered, filtered sequence of Announcement for one
 * sort property. In GenQuery, the Source is sorted by that property in the Sorter's direction.
 * Secondary orderings come from Sorter.CurrThenBy and from the Sorter.ThenBys named in _keys. A
 * predicate from GenSeqPredicates, built from lastItem and _keys, is then ANDed with the current
 * filter and applied. Queryable sources are given expression trees, while in-memory sequences get
 * compiled delegates, and a failing step sets suc to false and returns null.
 */
#pragma warning disable 0169

namespace GarreLix.RDB.Data.MembershipPlus {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Linq.Expressions;

	using GarreLix;

	public abstract partial class AnnouncementRepoBase : IJointSet {
		#region ========== Query Providers  ==========
		
		public partial class QueryFromTitle : QueryProvider {

			/// <summary>
			/// The Title ordering is applied first so that every later Append or UpdateQuery
			/// extends it as a secondary key. The Where runs after all ordering, and it filters
			/// without changing the order.
			/// </summary>
			public override IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc) {
				var retVal = default(IEnumerable<Announcement>);

				// suc starts true, so a run in which no helper reports failure ends as success.
				// After each helper call, a false suc stops the method with a null result.
				suc = true;

				// Source
				if (base.Sorter.Ascending)
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderBy(d => d.Title);
					else
						retVal = Source.OrderBy(d => d.Title);
				else
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderByDescending(d => d.Title);
					else
						retVal = Source.OrderByDescending(d => d.Title);

				// UpdateQuery may replace retVal through the ref argument, so the sequence
				// returned later includes whatever this node adds.
				if (base.Sorter.CurrThenBy != null) {
					base.Sorter.CurrThenBy.Node.UpdateQuery(ref retVal, out suc);
					if (!suc)
						return null;
				}

				// Sorter ThenBy
				if (base._keys != null && base._keys.Length > 0) {
					// Only ThenBys whose Name appears in _keys are visited. The loop skips an item
					// that is an entity access or that follows one.
					foreach (var item in base.Sorter.ThenBys.Where(d => base._keys.Contains(d.Name))) {
						var skip = false;

						if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess))
							continue;
						else {
							// This is a linear scan of ForwardPath by name. A match marks the item
							// as already ordered so that it is not appended a second time.
							foreach (var b in base.Sorter.ForwardPath)	// 避免重覆加入以 FK 關連的排序
								if (b.Name == item.Name) {
									skip = true;
									break;
								}

							if (!skip) {
								// CurrDir is copied onto the item before Append, so the appended
								// key follows the same direction that the sorter is using now.
								item.CurrDir = base.Sorter.CurrDir;
								item.Node.Append(ref retVal, base.Sorter.Ascending, out _, out suc);
								if (!suc)
									return null;
							}
						}
					}
				}

				var pred = default(Expression<Func<Announcement, bool>>);
				var pred0 = default(Func<Announcement, bool>);

				var lambda = default(Func<Announcement, bool>);
				var para = default(ParameterExpression);

				// If a filter exists, its own parameter is reused so that the bodies ANDed below
				// refer to one ParameterExpression. Bodies over two different parameter objects
				// would not bind to the new lambda. Otherwise the parameter "d" is created once,
				// cached in curr_lambda_para and reused on later calls.
				para = base._currFilter == null ? (base.curr_lambda_para ?? (base.curr_lambda_para = Expression.Parameter(typeof(Announcement), "d"))) : base._currFilter.Parameters[0];

				// pred is the expression form and pred0 the delegate form of the same sequence
				// predicate. Either can come back null when nothing needs filtering.
				base.GenSeqPredicates(cntx, lastItem, base._keys, para, out pred, out pred0, out suc);
				if (!suc)
					return null;

				if (base._currFilter != null) {
					if (pred != null) {
						// Both conditions are combined as a single expression tree, so a queryable
						// provider can translate the whole test at once.
						pred = Expression.Lambda<Func<Announcement, bool>>(Expression.AndAlso(pred.Body, base._currFilter.Body), para);
						// This delegate is used only for in-memory sequences. It calls pred0
						// first, and && skips the filter delegate once pred0 returns false.
						lambda = d => pred0(d) && base._currFilter0(d);
					}
					else {
						// When there is no sequence predicate, the current filter is applied on
						// its own in both forms.
						pred = base._currFilter;
						pred0 = base._currFilter0;
					}
				}

				// If both the sequence predicate and the filter are absent, no Where is added and
				// the ordered sequence is returned unfiltered.
				if (pred != null)
					retVal = retVal is IQueryable<Announcement> ? ((IQueryable<Announcement>)retVal).Where(pred) : retVal.Where(lambda ?? pred0);

				return retVal;
			}
		}

		public class QueryFromExpireDate : QueryProvider {
			/// <summary>
			/// The type matches ExpireDate's DateTime? key. Because the field is static, one pair
			/// is shared by every QueryFromExpireDate instance.
			/// </summary>
			static Func<Announcement, DateTime?> keySelector;
			static Func<Announcement, DateTime?> descKeySelector;

			/// <summary>
			/// The key names select which ThenBys are appended and are also passed to
			/// GenSeqPredicates.
			/// </summary>
			public QueryFromExpireDate(String[] keys) {
				_keys = keys;
			}

			public override QueryGenerator CreateCopy() {
				// The copy holds the same keys array object as the original, not a clone, so
				// element changes show through both instances.
				return new QueryFromExpireDate(_keys) { p = p, _keys = _keys };
			}

			/// <summary>
			/// ExpireDate is nullable. For in-memory sources, the default comparer places null
			/// dates first when ascending and last when descending.
			/// </summary>
			public override IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc) {
				var retVal = default(IEnumerable<Announcement>);

				suc = true;

				// Source
				if (base.Sorter.Ascending)
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderBy(d => d.ExpireDate);
					else
						retVal = Source.OrderBy(d => d.ExpireDate);
				else
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderByDescending(d => d.ExpireDate);
					else
						retVal = Source.OrderByDescending(d => d.ExpireDate);

				// The ExpireDate ordering set above comes first, and the node's ordering is
				// layered after it.
				if (base.Sorter.CurrThenBy != null) {
					base.Sorter.CurrThenBy.Node.UpdateQuery(ref retVal, out suc);
					if (!suc)
						return null;
				}

				// Sorter ThenBy
				if (base._keys != null && base._keys.Length > 0) {
					// This follows the same selection as in QueryFromTitle. Entity-access items,
					// and items that follow one, are never appended here.
					foreach (var item in base.Sorter.ThenBys.Where(d => base._keys.Contains(d.Name))) {
						var skip = false;

						if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess))
							continue;
						else {
							foreach (var b in base.Sorter.ForwardPath)	// 避免重覆加入以 FK 關連的排序
								if (b.Name == item.Name) {
									skip = true;
									break;
								}

							if (!skip) {
								item.CurrDir = base.Sorter.CurrDir;
								// Append takes the sorter's Ascending flag along with the item's
								// CurrDir. A false suc discards the partly built query.
								item.Node.Append(ref retVal, base.Sorter.Ascending, out _, out suc);
								if (!suc)
									return null;
							}
						}
					}
				}

				var pred = default(Expression<Func<Announcement, bool>>);
				var pred0 = default(Func<Announcement, bool>);

				var lambda = default(Func<Announcement, bool>);
				var para = default(ParameterExpression);

				// On the first call with no filter, a new "d" parameter is stored. Later calls
				// reuse it, so predicates built across calls share one parameter.
				para = base._currFilter == null ? (base.curr_lambda_para ?? (base.curr_lambda_para = Expression.Parameter(typeof(Announcement), "d"))) : base._currFilter.Parameters[0];

				base.GenSeqPredicates(cntx, lastItem, base._keys, para, out pred, out pred0, out suc);
				if (!suc)
					return null;

				if (base._currFilter != null) {
					if (pred != null) {
						// The sequence predicate comes first, so for a queryable source the filter
						// body is evaluated only after it succeeds.
						pred = Expression.Lambda<Func<Announcement, bool>>(Expression.AndAlso(pred.Body, base._currFilter.Body), para);
						lambda = d => pred0(d) && base._currFilter0(d);
					}
					else {
						pred = base._currFilter;
						pred0 = base._currFilter0;
					}
				}

				// Example: a queryable Source with a filter and a null pred gets
				// Where(_currFilter) and takes the expression path. A List source would use
				// _currFilter0 instead.
				if (pred != null)
					retVal = retVal is IQueryable<Announcement> ? ((IQueryable<Announcement>)retVal).Where(pred) : retVal.Where(lambda ?? pred0);

				return retVal;
			}
		}

		public class QueryFromLastModified : QueryProvider {
			/// <summary>
			/// The type matches the nullable LastModified key, and the field is shared statically
			/// across instances of this class.
			/// </summary>
			static Func<Announcement, DateTime?> keySelector;
			static Func<Announcement, DateTime?> descKeySelector;

			public QueryFromLastModified(String[] keys) {
				_keys = keys;
			}

			/// <summary>
			/// The original and the copy keep p and the keys array by reference.
			/// </summary>
			public override QueryGenerator CreateCopy() {
				return new QueryFromLastModified(_keys) { p = p, _keys = _keys };
			}

			/// <summary>
			/// This mirrors the ExpireDate provider, with LastModified as the primary key. For
			/// in-memory sources, null LastModified values sort first when ascending.
			/// </summary>
			public override IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc) {
				var retVal = default(IEnumerable<Announcement>);

				suc = true;

				// Source
				if (base.Sorter.Ascending)
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderBy(d => d.LastModified);
					else
						retVal = Source.OrderBy(d => d.LastModified);
				else
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderByDescending(d => d.LastModified);
					else
						retVal = Source.OrderByDescending(d => d.LastModified);

				// A failure reported by UpdateQuery ends the call before any ThenBy or filter is
				// added.
				if (base.Sorter.CurrThenBy != null) {
					base.Sorter.CurrThenBy.Node.UpdateQuery(ref retVal, out suc);
					if (!suc)
						return null;
				}

				// Sorter ThenBy
				if (base._keys != null && base._keys.Length > 0) {
					foreach (var item in base.Sorter.ThenBys.Where(d => base._keys.Contains(d.Name))) {
						var skip = false;

						if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess))
							continue;
						else {
							// Skipping a name already in ForwardPath prevents the same column from
							// being ordered twice.
							foreach (var b in base.Sorter.ForwardPath)	// 避免重覆加入以 FK 關連的排序
								if (b.Name == item.Name) {
									skip = true;
									break;
								}

							if (!skip) {
								item.CurrDir = base.Sorter.CurrDir;
								item.Node.Append(ref retVal, base.Sorter.Ascending, out _, out suc);
								if (!suc)
									return null;
							}
						}
					}
				}

				var pred = default(Expression<Func<Announcement, bool>>);
				var pred0 = default(Func<Announcement, bool>);

				var lambda = default(Func<Announcement, bool>);
				var para = default(ParameterExpression);

				// The ternary ensures that the predicate from GenSeqPredicates and the filter body
				// share one parameter.
				para = base._currFilter == null ? (base.curr_lambda_para ?? (base.curr_lambda_para = Expression.Parameter(typeof(Announcement), "d"))) : base._currFilter.Parameters[0];

				base.GenSeqPredicates(cntx, lastItem, base._keys, para, out pred, out pred0, out suc);
				if (!suc)
					return null;

				if (base._currFilter != null) {
					if (pred != null) {
						pred = Expression.Lambda<Func<Announcement, bool>>(Expression.AndAlso(pred.Body, base._currFilter.Body), para);
						// The lambda captures pred0 and the base instance, so it reads
						// _currFilter0 when the sequence is enumerated, not when it is built.
						lambda = d => pred0(d) && base._currFilter0(d);
					}
					else {
						pred = base._currFilter;
						pred0 = base._currFilter0;
					}
				}

				if (pred != null)
					retVal = retVal is IQueryable<Announcement> ? ((IQueryable<Announcement>)retVal).Where(pred) : retVal.Where(lambda ?? pred0);

				return retVal;
			}
		}

		public class QueryFromApplicationID : QueryProvider {
			/// <summary>
			/// The type matches the String ApplicationID key.
			/// </summary>
			static Func<Announcement, String> keySelector;
			static Func<Announcement, String> descKeySelector;

			public QueryFromApplicationID(String[] keys) {
				_keys = keys;
			}

			public override QueryGenerator CreateCopy() {
				return new QueryFromApplicationID(_keys) { p = p, _keys = _keys };
			}

			/// <summary>
			/// For in-memory sources, ApplicationID strings are ordered by the default string
			/// comparer, and null values come first when ascending.
			/// </summary>
			public override IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc) {
				var retVal = default(IEnumerable<Announcement>);

				suc = true;

				// Source
				if (base.Sorter.Ascending)
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderBy(d => d.ApplicationID);
					else
						retVal = Source.OrderBy(d => d.ApplicationID);
				else
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderByDescending(d => d.ApplicationID);
					else
						retVal = Source.OrderByDescending(d => d.ApplicationID);

				if (base.Sorter.CurrThenBy != null) {
					// retVal may already be an ordered queryable or enumerable here, and
					// UpdateQuery receives it by reference.
					base.Sorter.CurrThenBy.Node.UpdateQuery(ref retVal, out suc);
					if (!suc)
						return null;
				}

				// Sorter ThenBy
				if (base._keys != null && base._keys.Length > 0) {
					foreach (var item in base.Sorter.ThenBys.Where(d => base._keys.Contains(d.Name))) {
						var skip = false;

						if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess))
							continue;
						else {
							// The inner break stops at the first name match, and a single match is
							// enough to skip the item.
							foreach (var b in base.Sorter.ForwardPath)	// 避免重覆加入以 FK 關連的排序
								if (b.Name == item.Name) {
									skip = true;
									break;
								}

							if (!skip) {
								item.CurrDir = base.Sorter.CurrDir;
								item.Node.Append(ref retVal, base.Sorter.Ascending, out _, out suc);
								if (!suc)
									return null;
							}
						}
					}
				}

				var pred = default(Expression<Func<Announcement, bool>>);
				var pred0 = default(Func<Announcement, bool>);

				var lambda = default(Func<Announcement, bool>);
				var para = default(ParameterExpression);

				// Reusing the filter's parameter means GenSeqPredicates builds its body over the
				// same parameter that the filter uses.
				para = base._currFilter == null ? (base.curr_lambda_para ?? (base.curr_lambda_para = Expression.Parameter(typeof(Announcement), "d"))) : base._currFilter.Parameters[0];

				base.GenSeqPredicates(cntx, lastItem, base._keys, para, out pred, out pred0, out suc);
				if (!suc)
					return null;

				if (base._currFilter != null) {
					if (pred != null) {
						pred = Expression.Lambda<Func<Announcement, bool>>(Expression.AndAlso(pred.Body, base._currFilter.Body), para);
						lambda = d => pred0(d) && base._currFilter0(d);
					}
					else {
						pred = base._currFilter;
						pred0 = base._currFilter0;
					}
				}

				// A queryable retVal gets the expression predicate. An enumerable one gets the
				// combined lambda when it exists and pred0 otherwise.
				if (pred != null)
					retVal = retVal is IQueryable<Announcement> ? ((IQueryable<Announcement>)retVal).Where(pred) : retVal.Where(lambda ?? pred0);

				return retVal;
			}
		}

		public class QueryFromCreatedUserID : QueryProvider {
			/// <summary>
			/// The type matches the String CreatedUserID key.
			/// </summary>
			static Func<Announcement, String> keySelector;
			static Func<Announcement, String> descKeySelector;

			public QueryFromCreatedUserID(String[] keys) {
				_keys = keys;
			}

			public override QueryGenerator CreateCopy() {
				return new QueryFromCreatedUserID(_keys) { p = p, _keys = _keys };
			}

			/// <summary>
			/// The primary ordering is on CreatedUserID. The remaining steps match the other
			/// providers, and their failure rules are the same.
			/// </summary>
			public override IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc) {
				var retVal = default(IEnumerable<Announcement>);

				suc = true;

				// Source
				if (base.Sorter.Ascending)
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderBy(d => d.CreatedUserID);
					else
						retVal = Source.OrderBy(d => d.CreatedUserID);
				else
					if (Source is IQueryable<Announcement>)
						retVal = ((IQueryable<Announcement>)Source).OrderByDescending(d => d.CreatedUserID);
					else
						retVal = Source.OrderByDescending(d => d.CreatedUserID);

				if (base.Sorter.CurrThenBy != null) {
					base.Sorter.CurrThenBy.Node.UpdateQuery(ref retVal, out suc);
					if (!suc)
						return null;
				}

				// Sorter ThenBy
				if (base._keys != null && base._keys.Length > 0) {
					// When _keys is null or empty, this loop is never reached and only the primary
					// and CurrThenBy orderings apply.
					foreach (var item in base.Sorter.ThenBys.Where(d => base._keys.Contains(d.Name))) {
						var skip = false;

						if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess))
							continue;
						else {
							foreach (var b in base.Sorter.ForwardPath)	// 避免重覆加入以 FK 關連的排序
								if (b.Name == item.Name) {
									skip = true;
									break;
								}

							if (!skip) {
								// The item's CurrDir is overwritten on each call, so the shared
								// ThenBy object always reflects the latest sorter direction.
								item.CurrDir = base.Sorter.CurrDir;
								item.Node.Append(ref retVal, base.Sorter.Ascending, out _, out suc);
								if (!suc)
									return null;
							}
						}
					}
				}

				var pred = default(Expression<Func<Announcement, bool>>);
				var pred0 = default(Func<Announcement, bool>);

				var lambda = default(Func<Announcement, bool>);
				var para = default(ParameterExpression);

				para = base._currFilter == null ? (base.curr_lambda_para ?? (base.curr_lambda_para = Expression.Parameter(typeof(Announcement), "d"))) : base._currFilter.Parameters[0];

				// lastItem reaches only GenSeqPredicates, so any dependence of the result on the
				// previous item comes from that predicate.
				base.GenSeqPredicates(cntx, lastItem, base._keys, para, out pred, out pred0, out suc);
				if (!suc)
					return null;

				if (base._currFilter != null) {
					if (pred != null) {
						pred = Expression.Lambda<Func<Announcement, bool>>(Expression.AndAlso(pred.Body, base._currFilter.Body), para);
						lambda = d => pred0(d) && base._currFilter0(d);
					}
					else {
						pred = base._currFilter;
						pred0 = base._currFilter0;
					}
				}

				// With both a sequence predicate and a filter, a List source is filtered by the
				// lambda. That lambda runs pred0 and then _currFilter0 for each element.
				if (pred != null)
					retVal = retVal is IQueryable<Announcement> ? ((IQueryable<Announcement>)retVal).Where(pred) : retVal.Where(lambda ?? pred0);

				return retVal;
			}
		}

		public partial class QueryFromGroupID : QueryProvider {
			/// <summary>
			/// The type matches the String GroupID key.
			/// </summary>
			static Func<Announcement, String> keySelector;
			static Func<Announcement, String> descKeySelector;

			/// <summary>
			/// The keys are stored for GenQuery to use when choosing ThenBys and building
			/// predicates.
			/// </summary>
			public QueryFromGroupID(String[] keys) {
				_keys = keys;
			}

			/// <summary>
			/// Like the other providers, the copy keeps p and shares the same keys array.
			/// </summary>
			public override QueryGenerator CreateCopy() {
				return new QueryFromGroupID(_keys) { p = p, _keys = _keys };
			}
		}
		#endregion

	}

}
