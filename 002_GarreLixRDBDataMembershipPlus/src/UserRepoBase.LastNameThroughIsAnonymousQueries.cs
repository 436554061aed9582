/*
 * Builds ordered and filtered queries over User records, one query provider per sort property, for
 * a Sorter whose direction and follow-on sort tokens live on the base provider. Each GenQuery here
 * follows the same steps: order the Source by its property, apply the sorter's current then-by,
 * append extra sort tokens named in _keys, then add predicates from GenSeqPredicates and the
 * current filter. When Source is an IQueryable the query stays an expression tree so its LINQ
 * provider can translate it; otherwise the same steps run as in-memory delegates. Failure is
 * reported by returning null with suc set to false or to the result of Extract.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserRepoBase
	{
		#region Query providers

		public partial class QueryFromFirstName : QueryProvider
		{
			/// <summary>
			/// Returns a lazily composed query ordered by FirstName; nothing is enumerated here,
			/// and a null return means suc carries the failure.
			/// </summary>
			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
			{
				// Starts as success so that a path where no step reports failure returns a query
				// with suc true.
				suc = true;

				IEnumerable<User> rs;

				// The IQueryable test keeps the ordering as an expression tree when possible;
				// calling Enumerable.OrderBy on a queryable source would pull rows into memory
				// before sorting.
				if (Sorter.Ascending)
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderBy(d => d.FirstName);
					else
						rs = Source.OrderBy(d => d.FirstName);
				}
				else
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderByDescending(d => d.FirstName);
					else
						rs = Source.OrderByDescending(d => d.FirstName);
				}

				// UpdateQuery receives rs by ref and may replace it with a query that carries the
				// then-by ordering, so rs must not be cached before this call.
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rs, out suc);
					if (!suc) return null;
				}

				// Only then-by tokens whose Name is in _keys are considered; for example, with
				// _keys {"FirstName","LastName"} and a ForwardPath that already holds FirstName,
				// only the LastName token is appended.
				if (_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> rem = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] forward = Sorter.ForwardPath;

					foreach (SortToken st in rem)
					{
						// A token that is, or directly follows, an entity access is not appended
						// to this query, so that ordering stays with the front-end application.
						if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue; // we will apply filter at frond-end applications

						bool exists = false;
						// Linear scan by name: a token already on the forward path is not appended
						// a second time.
						foreach (SortToken f in forward)
						{
							if (f.Name == st.Name)
							{
								exists = true;
								break;
							}
						}

						if (!exists)
						{
							// The token takes the sorter's current direction before Append so that
							// its ordering runs the same way as the primary sort.
							st.CurrDir = Sorter.CurrDir;

							try
							{
								SortNode nf;
								// Append extends rs by ref with this token's ordering; the
								// produced SortNode is not used afterwards in this method.
								st.Node.Append(ref rs, Sorter.Ascending, out nf, out suc);
							}
							catch (SCommonError e)
							{
								// Known error types go to Extract, which sets suc; the query is
								// abandoned with a null return.
								suc = this.Extract(e);
								return null;
							}
							catch (Exceptions.ServerError e)
							{
								suc = this.Extract(e);
								return null;
							}
							catch (Exception e)
							{
								// Any other exception is kept in _unkError for the caller and
								// marks the call as failed.
								suc = false;
								_unkError = e;
								return null;
							}
						}
					}
				}

				// pred is the expression form used on IQueryable sources, pred0 the delegate form
				// for in-memory ones, and pred00 the delegate that also applies the current
				// filter.
				Expression<Func<User, bool>> pred = null;
				Func<User, bool> pred0 = null;
				Func<User, bool> pred00 = null;
				// When a filter exists, its own parameter is reused so that the AndAlso body below
				// refers to one ParameterExpression; otherwise a parameter named d is created once
				// and cached in curr_lambda_para for later calls.
				ParameterExpression para = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(User), "d")) : curr_lambda_para) : _currFilter.Parameters[0];
				// Predicates come from lastItem and the key names; if they cannot be built, the
				// query is dropped.
				GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
				if (!suc) return null;

				if (_currFilter != null)
				{
					if (pred != null)
					{
						// apply current filter
						pred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), para);

						// define backup predicate
						if (pred00 == null)
							pred00 = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						// With no generated predicate, the current filter is used alone in both
						// its expression and delegate forms.
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}

				// The expression form is used for IQueryable so it can be translated; for
				// in-memory sequences the combined delegate is preferred when the filter was
				// merged in, else pred0.
				if (pred != null)
				{
					if (rs is IQueryable<User>)
						rs = (rs as IQueryable<User>).Where(pred);
					else
						rs = rs.Where(pred00 == null ? pred0 : pred00);
				}

				// The result is still deferred, and its ordering and filters run only when the
				// caller enumerates it.
				return rs;
			}
		}

		public class QueryFromLastName : QueryProvider
		{
			/// <summary>
			/// Stores the key names used later to pick extra sort tokens and to build the sequence
			/// predicates.
			/// </summary>
			public QueryFromLastName(string[] keys)
			{
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// The copy shares this instance's _keys array and p value; it does not clone them.
				return new QueryFromLastName(_keys) { p = this.p, _keys = this._keys };
			}

			/// <summary>
			/// Same steps as the FirstName provider, but the primary ordering is by LastName.
			/// </summary>
			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
			{
				suc = true;

				IEnumerable<User> rs;

				if (Sorter.Ascending)
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderBy(d => d.LastName);
					else
						rs = Source.OrderBy(d => d.LastName);
				}
				else
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderByDescending(d => d.LastName);
					else
						rs = Source.OrderByDescending(d => d.LastName);
				}

				// Applied before the _keys tokens so the sorter's current then-by comes first in
				// the ordering chain.
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rs, out suc);
					if (!suc) return null;
				}

				if (_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> rem = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] forward = Sorter.ForwardPath;

					foreach (SortToken st in rem)
					{
						// Skips tokens tied to entity access, matching the other providers.
						if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue; // we will apply filter at frond-end applications

						bool exists = false;
						foreach (SortToken f in forward)
						{
							if (f.Name == st.Name)
							{
								exists = true;
								break;
							}
						}

						if (!exists)
						{
							st.CurrDir = Sorter.CurrDir;

							try
							{
								SortNode nf;
								st.Node.Append(ref rs, Sorter.Ascending, out nf, out suc);
							}
							catch (SCommonError e)
							{
								suc = this.Extract(e);
								return null;
							}
							catch (Exceptions.ServerError e)
							{
								suc = this.Extract(e);
								return null;
							}
							catch (Exception e)
							{
								suc = false;
								_unkError = e;
								return null;
							}
						}
					}
				}

				Expression<Func<User, bool>> pred = null;
				Func<User, bool> pred0 = null;
				Func<User, bool> pred00 = null;
				// Reusing the filter's parameter is needed because a lambda whose body uses a
				// different parameter object from its declared one fails when it is compiled or
				// translated.
				ParameterExpression para = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(User), "d")) : curr_lambda_para) : _currFilter.Parameters[0];
				GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
				if (!suc) return null;

				if (_currFilter != null)
				{
					if (pred != null)
					{
						// apply current filter
						pred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), para);

						// define backup predicate
						if (pred00 == null)
							pred00 = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}

				if (pred != null)
				{
					if (rs is IQueryable<User>)
						rs = (rs as IQueryable<User>).Where(pred);
					else
						rs = rs.Where(pred00 == null ? pred0 : pred00);
				}

				return rs;
			}
		}

		public class QueryFromCreateOn : QueryProvider
		{
			/// <summary>
			/// Keeps the key names; a null or empty array skips the extra-token step but is still
			/// passed to GenSeqPredicates.
			/// </summary>
			public QueryFromCreateOn(string[] keys)
			{
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// Produces an independent provider of the same kind that still shares the key
				// array with this one.
				return new QueryFromCreateOn(_keys) { p = this.p, _keys = this._keys };
			}

			/// <summary>
			/// Orders by CreateOn, then follows the same then-by, token and predicate steps as the
			/// other providers.
			/// </summary>
			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
			{
				suc = true;

				IEnumerable<User> rs;

				if (Sorter.Ascending)
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderBy(d => d.CreateOn);
					else
						rs = Source.OrderBy(d => d.CreateOn);
				}
				else
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderByDescending(d => d.CreateOn);
					else
						rs = Source.OrderByDescending(d => d.CreateOn);
				}

				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rs, out suc);
					if (!suc) return null;
				}

				if (_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> rem = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] forward = Sorter.ForwardPath;

					foreach (SortToken st in rem)
					{
						if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue; // we will apply filter at frond-end applications

						bool exists = false;
						foreach (SortToken f in forward)
						{
							if (f.Name == st.Name)
							{
								exists = true;
								break;
							}
						}

						if (!exists)
						{
							st.CurrDir = Sorter.CurrDir;

							try
							{
								SortNode nf;
								// A failure thrown from Append stops the query at once through the
								// catch clauses below.
								st.Node.Append(ref rs, Sorter.Ascending, out nf, out suc);
							}
							catch (SCommonError e)
							{
								suc = this.Extract(e);
								return null;
							}
							catch (Exceptions.ServerError e)
							{
								suc = this.Extract(e);
								return null;
							}
							catch (Exception e)
							{
								suc = false;
								_unkError = e;
								return null;
							}
						}
					}
				}

				Expression<Func<User, bool>> pred = null;
				Func<User, bool> pred0 = null;
				Func<User, bool> pred00 = null;
				// The parameter is chosen before GenSeqPredicates so that the generated predicate
				// and the filter share it.
				ParameterExpression para = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(User), "d")) : curr_lambda_para) : _currFilter.Parameters[0];
				GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
				if (!suc) return null;

				if (_currFilter != null)
				{
					if (pred != null)
					{
						// apply current filter
						pred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), para);

						// define backup predicate
						if (pred00 == null)
							pred00 = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}

				if (pred != null)
				{
					if (rs is IQueryable<User>)
						rs = (rs as IQueryable<User>).Where(pred);
					else
						rs = rs.Where(pred00 == null ? pred0 : pred00);
				}

				return rs;
			}
		}

		public class QueryFromUsername : QueryProvider
		{
			/// <summary>
			/// Keeps the key names for the Username provider.
			/// </summary>
			public QueryFromUsername(string[] keys)
			{
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// Copies the provider so the copy can be set up separately while it keeps the same
				// key array.
				return new QueryFromUsername(_keys) { p = this.p, _keys = this._keys };
			}

			/// <summary>
			/// Orders by Username, then follows the same steps as the other providers.
			/// </summary>
			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
			{
				suc = true;

				IEnumerable<User> rs;

				if (Sorter.Ascending)
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderBy(d => d.Username);
					else
						rs = Source.OrderBy(d => d.Username);
				}
				else
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderByDescending(d => d.Username);
					else
						rs = Source.OrderByDescending(d => d.Username);
				}

				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rs, out suc);
					if (!suc) return null;
				}

				if (_keys != null && _keys.Length > 0)
				{
					// Uses the same selection of then-by tokens by name as the other providers.
					IEnumerable<SortToken> rem = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] forward = Sorter.ForwardPath;

					foreach (SortToken st in rem)
					{
						if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue; // we will apply filter at frond-end applications

						bool exists = false;
						foreach (SortToken f in forward)
						{
							if (f.Name == st.Name)
							{
								exists = true;
								break;
							}
						}

						if (!exists)
						{
							st.CurrDir = Sorter.CurrDir;

							try
							{
								SortNode nf;
								st.Node.Append(ref rs, Sorter.Ascending, out nf, out suc);
							}
							catch (SCommonError e)
							{
								suc = this.Extract(e);
								return null;
							}
							catch (Exceptions.ServerError e)
							{
								suc = this.Extract(e);
								return null;
							}
							catch (Exception e)
							{
								suc = false;
								_unkError = e;
								return null;
							}
						}
					}
				}

				Expression<Func<User, bool>> pred = null;
				Func<User, bool> pred0 = null;
				Func<User, bool> pred00 = null;
				// The cached parameter is created once and reused on later calls while no filter
				// is set.
				ParameterExpression para = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(User), "d")) : curr_lambda_para) : _currFilter.Parameters[0];
				GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
				if (!suc) return null;

				if (_currFilter != null)
				{
					if (pred != null)
					{
						// apply current filter
						pred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), para);

						// define backup predicate
						if (pred00 == null)
							pred00 = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}

				if (pred != null)
				{
					if (rs is IQueryable<User>)
						rs = (rs as IQueryable<User>).Where(pred);
					else
						rs = rs.Where(pred00 == null ? pred0 : pred00);
				}

				return rs;
			}
		}

		public class QueryFromIsAnonymous : QueryProvider
		{
			/// <summary>
			/// Keeps the key names for the IsAnonymous provider.
			/// </summary>
			public QueryFromIsAnonymous(string[] keys)
			{
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// The copy keeps p and the same _keys array.
				return new QueryFromIsAnonymous(_keys) { p = this.p, _keys = this._keys };
			}

			/// <summary>
			/// Orders by the boolean IsAnonymous, so an ascending sort puts false before true; the
			/// remaining steps match the other providers.
			/// </summary>
			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
			{
				suc = true;

				IEnumerable<User> rs;

				if (Sorter.Ascending)
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderBy(d => d.IsAnonymous);
					else
						rs = Source.OrderBy(d => d.IsAnonymous);
				}
				else
				{
					if (this.Source is IQueryable<User>)
						rs = (this.Source as IQueryable<User>).OrderByDescending(d => d.IsAnonymous);
					else
						rs = Source.OrderByDescending(d => d.IsAnonymous);
				}

				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rs, out suc);
					if (!suc) return null;
				}

				if (_keys != null && _keys.Length > 0)
				{
					// Tokens are checked in ThenBys order, so appended orderings keep that order.
					IEnumerable<SortToken> rem = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] forward = Sorter.ForwardPath;

					foreach (SortToken st in rem)
					{
						if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue; // we will apply filter at frond-end applications

						bool exists = false;
						foreach (SortToken f in forward)
						{
							if (f.Name == st.Name)
							{
								exists = true;
								break;
							}
						}

						if (!exists)
						{
							st.CurrDir = Sorter.CurrDir;

							try
							{
								SortNode nf;
								st.Node.Append(ref rs, Sorter.Ascending, out nf, out suc);
							}
							catch (SCommonError e)
							{
								suc = this.Extract(e);
								return null;
							}
							catch (Exceptions.ServerError e)
							{
								suc = this.Extract(e);
								return null;
							}
							catch (Exception e)
							{
								suc = false;
								_unkError = e;
								return null;
							}
						}
					}
				}

				Expression<Func<User, bool>> pred = null;
				Func<User, bool> pred0 = null;
				Func<User, bool> pred00 = null;
				// The parameter is chosen here for the same reason as in the other providers.
				ParameterExpression para = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(User), "d")) : curr_lambda_para) : _currFilter.Parameters[0];
				GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
				if (!suc) return null;

				if (_currFilter != null)
				{
					if (pred != null)
					{
						// apply current filter
						pred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), para);

						// define backup predicate
						if (pred00 == null)
							pred00 = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}

				// With neither a generated predicate nor a current filter, the ordered query is
				// returned with no Where.
				if (pred != null)
				{
					if (rs is IQueryable<User>)
						rs = (rs as IQueryable<User>).Where(pred);
					else
						rs = rs.Where(pred00 == null ? pred0 : pred00);
				}

				return rs;
			}
		}

		public partial class QueryFromIsApproved : QueryProvider
		{
			/// <summary>
			/// Keeps the key names for the IsApproved provider.
			/// </summary>
			public QueryFromIsApproved(string[] keys)
			{
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// The copy keeps p and shares the _keys array.
				return new QueryFromIsApproved(_keys) { p = this.p, _keys = this._keys };
			}
		}

		#endregion Query Providers
	}
}
