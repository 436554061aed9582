/*
 * Nested query providers of UserRepoBase build ordered and filtered User sequences, each tied to
 * one User property. Where GenQuery appears, it orders Source by that property in the direction
 * Sorter.Ascending gives and lets Sorter.CurrThenBy rewrite the ordered query. It then appends the
 * then-by tokens named in _keys and applies the predicate GenSeqPredicates builds from lastItem,
 * joined by AND with any current filter. An IQueryable source stays on the expression-tree path;
 * any other source is handled with delegates. A failed step sets suc to false and makes GenQuery
 * return null, while constructors keep the key names and CreateCopy makes a provider sharing those
 * keys and p.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Lucene.Net.Index;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace GarreLix.RDB.Data.MembershipPlus
{
	// UserRepoBase.Queries.cs
	public abstract partial class UserRepoBase
	{
		
	//---------------------------------------------------
	//	QueryFromIsApproved
	//---------------------------------------------------
	public partial class QueryFromIsApproved : QueryProvider
	{
		
		/// <summary>
		/// Builds the query without running it: the result is a deferred LINQ chain over Source,
		/// ordered first by IsApproved, so with Ascending set false values come before true ones.
		/// On success suc stays true and the chain is returned; after any failed step suc is false
		/// and the return value is null.
		/// </summary>
		public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
		{
			IEnumerable<User> rslt = null;
			IEnumerable<SortToken> thenBys = null;

			suc = true;
			if (Sorter.Ascending)
			{
				// The runtime type check picks the LINQ flavour: an IQueryable source gets
				// Queryable.OrderBy with an expression tree its provider can translate, while a
				// plain enumerable is sorted in memory with a compiled delegate.
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderBy(d => d.IsApproved));
				else
					rslt = (Source.OrderBy(d => d.IsApproved));
			}
			else
			{
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderByDescending(d => d.IsApproved));
				else
					rslt = (Source.OrderByDescending(d => d.IsApproved));
			}
			if (Sorter.CurrThenBy != null)
			{
				// The current then-by node may replace rslt through the ref argument; if it fails,
				// the query is abandoned before any other token is appended.
				Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rslt, out suc);
				if (!suc)
					return null;
			}

			// Secondary keys are appended only when key names were supplied; with null or empty
			// _keys the order rests on IsApproved and whatever CurrThenBy added.
			if (_keys != null && _keys.Length > 0)
			{
				SortToken[] sorterThenBy = Sorter.ThenBys;
				// Deferred filter over Sorter.ThenBys keeping tokens whose Name appears in _keys;
				// the foreach below evaluates it and visits tokens in ThenBys order, not in _keys
				// order.
				thenBys = (from d in sorterThenBy
							where _keys.Contains(d.Name)
							select d);
				SortToken[] forwardPath = Sorter.ForwardPath;
				foreach (SortToken thenBy in thenBys)
				{
					// Tokens that are entity accesses, or that directly follow one, are not
					// appended as sort keys here.
					if (thenBy.IsEntityAccess
						|| (thenBy.PrevBy != null && thenBy.PrevBy.IsEntityAccess))
						continue;

					// A token whose name already appears on Sorter.ForwardPath is skipped so the
					// same key is not ordered twice. For example, with ThenBys A, B, C, _keys
					// holding B and C, and C on the forward path, only B is appended when neither
					// is an entity access.
					bool dupl = false;
					foreach (SortToken forwardToken in forwardPath)
					{
						if (forwardToken.Name == thenBy.Name)
						{
							dupl = true;
							break;
						}
					}
					if (dupl)
						continue;
					// The token takes the sorter's current direction before Append, and Append
					// receives the same Ascending flag that chose OrderBy or OrderByDescending
					// above; the node returned through thenByNode is not used.
					thenBy.CurrDir = Sorter.CurrDir;
					SortNode thenByNode;
					thenBy.Node.Append<User>(ref rslt, Sorter.Ascending, out thenByNode, out suc);
					if (!suc)
						return null;
				}
			}

			Expression<Func<User, bool>> seqPred = null;
			Func<User, bool> pred0 = null, pred = null;
			ParameterExpression paraExpr;
			// All predicate bodies joined below must share one ParameterExpression, because a
			// lambda whose body refers to a different parameter object cannot be compiled or
			// translated. The current filter's own parameter is used when a filter exists;
			// otherwise a parameter named d is created once and cached in curr_lambda_para for
			// later calls.
			if (_currFilter != null)
				paraExpr = _currFilter.Parameters[0];
			else
				paraExpr = curr_lambda_para = (curr_lambda_para ?? Expression.Parameter(typeof(User), "d"));
			// GenSeqPredicates returns the predicate built from lastItem and _keys in two forms:
			// seqPred as an expression for queryable results and pred0 as a delegate for in-memory
			// ones. When seqPred is null only the current filter, if any, is applied.
			GenSeqPredicates(cntx, lastItem, _keys, paraExpr, out seqPred, out pred0, out suc);
			if (!suc)
				return null;
			if (_currFilter != null)
			{
				if (seqPred != null)
				{
					// Both conditions are joined under the shared parameter, so an element must
					// pass the generated predicate and the current filter.
					seqPred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(seqPred.Body, _currFilter.Body), paraExpr);
					// Delegate twin of the combined expression; it reads the _currFilter0 field
					// each time an element is tested, not when the lambda is created.
					pred = (d) => pred0(d) && _currFilter0(d);
				}
				else
				{
					// With no generated predicate the current filter is used alone, in both its
					// expression and delegate forms.
					seqPred = _currFilter;
					pred0 = _currFilter0;
				}
			}
			if (seqPred != null)
			{
				// The filter follows the same IQueryable test as the ordering: a queryable result
				// gets the expression, and an in-memory one gets pred when both predicates were
				// combined, or pred0 otherwise.
				if (rslt is IQueryable<User>)
					rslt = rslt.AsQueryable().Where(seqPred);
				else
					rslt = rslt.Where(pred ?? pred0);
			}
			// Still unexecuted; the sort and filter run when the caller enumerates the result.
			return rslt;
		}

	}
		
	//---------------------------------------------------
	//	QueryFromStatus
	//---------------------------------------------------
	public class QueryFromStatus : QueryProvider
	{
		
		/// <summary>
		/// Keeps the names of sort tokens GenQuery may append as then-by keys; the array reference
		/// is stored, not copied.
		/// </summary>
		public QueryFromStatus(string[] keys)
			: base()
		{
			_keys = keys;
		}
		
		/// <summary>
		/// The copy receives the same _keys array reference, set by both the constructor and the
		/// initializer, plus this provider's p; no other field is copied from the original here.
		/// </summary>
		public override QueryGenerator CreateCopy()
		{
			return new QueryFromStatus(_keys) { p = this.p, _keys = this._keys};
		}
		
		/// <summary>
		/// Same steps as the IsApproved provider, with Status as the primary sort key.
		/// </summary>
		public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
		{
			IEnumerable<User> rslt = null;
			IEnumerable<SortToken> thenBys = null;

			suc = true;
			if (Sorter.Ascending)
			{
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderBy(d => d.Status));
				else
					rslt = (Source.OrderBy(d => d.Status));
			}
			else
			{
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderByDescending(d => d.Status));
				else
					rslt = (Source.OrderByDescending(d => d.Status));
			}
			if (Sorter.CurrThenBy != null)
			{
				Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rslt, out suc);
				if (!suc)
					return null;
			}

			// Only then-by tokens named in this provider's _keys, and not already on the forward
			// path, are added after Status.
			if (_keys != null && _keys.Length > 0)
			{
				SortToken[] sorterThenBy = Sorter.ThenBys;
				thenBys = (from d in sorterThenBy
							where _keys.Contains(d.Name)
							select d);
				SortToken[] forwardPath = Sorter.ForwardPath;
				foreach (SortToken thenBy in thenBys)
				{
					if (thenBy.IsEntityAccess
						|| (thenBy.PrevBy != null && thenBy.PrevBy.IsEntityAccess))
						continue;

					bool dupl = false;
					foreach (SortToken forwardToken in forwardPath)
					{
						if (forwardToken.Name == thenBy.Name)
						{
							dupl = true;
							break;
						}
					}
					if (dupl)
						continue;
					thenBy.CurrDir = Sorter.CurrDir;
					SortNode thenByNode;
					thenBy.Node.Append<User>(ref rslt, Sorter.Ascending, out thenByNode, out suc);
					if (!suc)
						return null;
				}
			}

			Expression<Func<User, bool>> seqPred = null;
			Func<User, bool> pred0 = null, pred = null;
			ParameterExpression paraExpr;
			// Reusing the filter's parameter keeps the AND-combined lambda valid; without a filter
			// the cached curr_lambda_para is reused across calls.
			if (_currFilter != null)
				paraExpr = _currFilter.Parameters[0];
			else
				paraExpr = curr_lambda_para = (curr_lambda_para ?? Expression.Parameter(typeof(User), "d"));
			GenSeqPredicates(cntx, lastItem, _keys, paraExpr, out seqPred, out pred0, out suc);
			if (!suc)
				return null;
			if (_currFilter != null)
			{
				if (seqPred != null)
				{
					// The generated predicate is the left operand of AndAlso, so the current
					// filter is evaluated only for elements that pass it.
					seqPred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(seqPred.Body, _currFilter.Body), paraExpr);
					pred = (d) => pred0(d) && _currFilter0(d);
				}
				else
				{
					seqPred = _currFilter;
					pred0 = _currFilter0;
				}
			}
			if (seqPred != null)
			{
				if (rslt is IQueryable<User>)
					rslt = rslt.AsQueryable().Where(seqPred);
				else
					rslt = rslt.Where(pred ?? pred0);
			}
			return rslt;
		}

	}
		
	//---------------------------------------------------
	//	QueryFromTimeZone
	//---------------------------------------------------
	public class QueryFromTimeZone : QueryProvider
	{
		
		/// <summary>
		/// Keeps the key names that limit which then-by tokens may follow TimeZone.
		/// </summary>
		public QueryFromTimeZone(string[] keys)
			: base()
		{
			_keys = keys;
		}
		
		public override QueryGenerator CreateCopy()
		{
			// Returns a new TimeZone provider carrying this one's p and the same _keys array.
			return new QueryFromTimeZone(_keys) { p = this.p, _keys = this._keys};
		}
		
		/// <summary>
		/// Orders by TimeZone in the direction of Sorter.Ascending, then appends then-by keys and
		/// the combined predicate in the same steps as the providers above.
		/// </summary>
		public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
		{
			IEnumerable<User> rslt = null;
			IEnumerable<SortToken> thenBys = null;

			suc = true;
			if (Sorter.Ascending)
			{
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderBy(d => d.TimeZone));
				else
					rslt = (Source.OrderBy(d => d.TimeZone));
			}
			else
			{
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderByDescending(d => d.TimeZone));
				else
					rslt = (Source.OrderByDescending(d => d.TimeZone));
			}
			if (Sorter.CurrThenBy != null)
			{
				Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rslt, out suc);
				if (!suc)
					return null;
			}

			if (_keys != null && _keys.Length > 0)
			{
				SortToken[] sorterThenBy = Sorter.ThenBys;
				thenBys = (from d in sorterThenBy
							where _keys.Contains(d.Name)
							select d);
				SortToken[] forwardPath = Sorter.ForwardPath;
				foreach (SortToken thenBy in thenBys)
				{
					if (thenBy.IsEntityAccess
						|| (thenBy.PrevBy != null && thenBy.PrevBy.IsEntityAccess))
						continue;

					// The scan over ForwardPath compares names with ordinal, case-sensitive string
					// equality and stops at the first match.
					bool dupl = false;
					foreach (SortToken forwardToken in forwardPath)
					{
						if (forwardToken.Name == thenBy.Name)
						{
							dupl = true;
							break;
						}
					}
					if (dupl)
						continue;
					thenBy.CurrDir = Sorter.CurrDir;
					SortNode thenByNode;
					thenBy.Node.Append<User>(ref rslt, Sorter.Ascending, out thenByNode, out suc);
					if (!suc)
						return null;
				}
			}

			Expression<Func<User, bool>> seqPred = null;
			Func<User, bool> pred0 = null, pred = null;
			ParameterExpression paraExpr;
			if (_currFilter != null)
				paraExpr = _currFilter.Parameters[0];
			else
				paraExpr = curr_lambda_para = (curr_lambda_para ?? Expression.Parameter(typeof(User), "d"));
			GenSeqPredicates(cntx, lastItem, _keys, paraExpr, out seqPred, out pred0, out suc);
			if (!suc)
				return null;
			// When _currFilter is null, the generated predicate, if any, is applied alone through
			// seqPred or pred0.
			if (_currFilter != null)
			{
				if (seqPred != null)
				{
					seqPred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(seqPred.Body, _currFilter.Body), paraExpr);
					pred = (d) => pred0(d) && _currFilter0(d);
				}
				else
				{
					seqPred = _currFilter;
					pred0 = _currFilter0;
				}
			}
			if (seqPred != null)
			{
				if (rslt is IQueryable<User>)
					rslt = rslt.AsQueryable().Where(seqPred);
				else
					rslt = rslt.Where(pred ?? pred0);
			}
			return rslt;
		}

	}
		
	//---------------------------------------------------
	//	QueryFromFailedPasswordAnswerAttemptCount
	//---------------------------------------------------
	public class QueryFromFailedPasswordAnswerAttemptCount : QueryProvider
	{
		
		/// <summary>
		/// Keeps the key names for the provider ordered by FailedPasswordAnswerAttemptCount.
		/// </summary>
		public QueryFromFailedPasswordAnswerAttemptCount(string[] keys)
			: base()
		{
			_keys = keys;
		}
		
		public override QueryGenerator CreateCopy()
		{
			// The copy shares _keys by reference, so changing an element of the array affects both
			// providers.
			return new QueryFromFailedPasswordAnswerAttemptCount(_keys) { p = this.p, _keys = this._keys};
		}
		
		/// <summary>
		/// Same steps as above with FailedPasswordAnswerAttemptCount as the primary key; a null
		/// return with suc false means the then-by update, an appended token or predicate
		/// generation failed.
		/// </summary>
		public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
		{
			IEnumerable<User> rslt = null;
			IEnumerable<SortToken> thenBys = null;

			suc = true;
			if (Sorter.Ascending)
			{
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderBy(d => d.FailedPasswordAnswerAttemptCount));
				else
					rslt = (Source.OrderBy(d => d.FailedPasswordAnswerAttemptCount));
			}
			else
			{
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderByDescending(d => d.FailedPasswordAnswerAttemptCount));
				else
					rslt = (Source.OrderByDescending(d => d.FailedPasswordAnswerAttemptCount));
			}
			if (Sorter.CurrThenBy != null)
			{
				Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rslt, out suc);
				if (!suc)
					return null;
			}

			// With a null or empty _keys array no then-by tokens are appended after the primary
			// ordering.
			if (_keys != null && _keys.Length > 0)
			{
				SortToken[] sorterThenBy = Sorter.ThenBys;
				thenBys = (from d in sorterThenBy
							where _keys.Contains(d.Name)
							select d);
				SortToken[] forwardPath = Sorter.ForwardPath;
				foreach (SortToken thenBy in thenBys)
				{
					if (thenBy.IsEntityAccess
						|| (thenBy.PrevBy != null && thenBy.PrevBy.IsEntityAccess))
						continue;

					bool dupl = false;
					foreach (SortToken forwardToken in forwardPath)
					{
						if (forwardToken.Name == thenBy.Name)
						{
							dupl = true;
							break;
						}
					}
					if (dupl)
						continue;
					thenBy.CurrDir = Sorter.CurrDir;
					SortNode thenByNode;
					thenBy.Node.Append<User>(ref rslt, Sorter.Ascending, out thenByNode, out suc);
					if (!suc)
						return null;
				}
			}

			Expression<Func<User, bool>> seqPred = null;
			Func<User, bool> pred0 = null, pred = null;
			ParameterExpression paraExpr;
			if (_currFilter != null)
				paraExpr = _currFilter.Parameters[0];
			else
				paraExpr = curr_lambda_para = (curr_lambda_para ?? Expression.Parameter(typeof(User), "d"));
			// Passing the chosen parameter lets GenSeqPredicates build a body that can be joined
			// with the filter's body without rebinding.
			GenSeqPredicates(cntx, lastItem, _keys, paraExpr, out seqPred, out pred0, out suc);
			if (!suc)
				return null;
			if (_currFilter != null)
			{
				if (seqPred != null)
				{
					seqPred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(seqPred.Body, _currFilter.Body), paraExpr);
					pred = (d) => pred0(d) && _currFilter0(d);
				}
				else
				{
					seqPred = _currFilter;
					pred0 = _currFilter0;
				}
			}
			if (seqPred != null)
			{
				if (rslt is IQueryable<User>)
					rslt = rslt.AsQueryable().Where(seqPred);
				else
					rslt = rslt.Where(pred ?? pred0);
			}
			return rslt;
		}

	}
		
	//---------------------------------------------------
	//	QueryFromFailedPasswordAnswerAttemptWindowStart
	//---------------------------------------------------
	public class QueryFromFailedPasswordAnswerAttemptWindowStart : QueryProvider
	{
		
		/// <summary>
		/// Keeps the key names for the provider ordered by FailedPasswordAnswerAttemptWindowStart.
		/// </summary>
		public QueryFromFailedPasswordAnswerAttemptWindowStart(string[] keys)
			: base()
		{
			_keys = keys;
		}
		
		public override QueryGenerator CreateCopy()
		{
			// Returns a new provider of the same kind carrying p and the shared _keys array.
			return new QueryFromFailedPasswordAnswerAttemptWindowStart(_keys) { p = this.p, _keys = this._keys};
		}
		
		/// <summary>
		/// Orders by FailedPasswordAnswerAttemptWindowStart, then applies the then-by, key and
		/// predicate steps used by the other providers.
		/// </summary>
		public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
		{
			IEnumerable<User> rslt = null;
			IEnumerable<SortToken> thenBys = null;

			suc = true;
			if (Sorter.Ascending)
			{
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderBy(d => d.FailedPasswordAnswerAttemptWindowStart));
				else
					rslt = (Source.OrderBy(d => d.FailedPasswordAnswerAttemptWindowStart));
			}
			else
			{
				if (Source is IQueryable<User>)
					rslt = (Source.AsQueryable().OrderByDescending(d => d.FailedPasswordAnswerAttemptWindowStart));
				else
					rslt = (Source.OrderByDescending(d => d.FailedPasswordAnswerAttemptWindowStart));
			}
			if (Sorter.CurrThenBy != null)
			{
				Sorter.CurrThenBy.Node.UpdateQuery<User>(ref rslt, out suc);
				if (!suc)
					return null;
			}

			// Each matching token is appended at most once per call, and only if it is not on the
			// forward path.
			if (_keys != null && _keys.Length > 0)
			{
				SortToken[] sorterThenBy = Sorter.ThenBys;
				thenBys = (from d in sorterThenBy
							where _keys.Contains(d.Name)
							select d);
				SortToken[] forwardPath = Sorter.ForwardPath;
				foreach (SortToken thenBy in thenBys)
				{
					if (thenBy.IsEntityAccess
						|| (thenBy.PrevBy != null && thenBy.PrevBy.IsEntityAccess))
						continue;

					bool dupl = false;
					foreach (SortToken forwardToken in forwardPath)
					{
						if (forwardToken.Name == thenBy.Name)
						{
							dupl = true;
							break;
						}
					}
					if (dupl)
						continue;
					thenBy.CurrDir = Sorter.CurrDir;
					SortNode thenByNode;
					thenBy.Node.Append<User>(ref rslt, Sorter.Ascending, out thenByNode, out suc);
					if (!suc)
						return null;
				}
			}

			Expression<Func<User, bool>> seqPred = null;
			Func<User, bool> pred0 = null, pred = null;
			ParameterExpression paraExpr;
			if (_currFilter != null)
				paraExpr = _currFilter.Parameters[0];
			else
				paraExpr = curr_lambda_para = (curr_lambda_para ?? Expression.Parameter(typeof(User), "d"));
			GenSeqPredicates(cntx, lastItem, _keys, paraExpr, out seqPred, out pred0, out suc);
			if (!suc)
				return null;
			if (_currFilter != null)
			{
				if (seqPred != null)
				{
					seqPred = Expression.Lambda<Func<User, bool>>(Expression.AndAlso(seqPred.Body, _currFilter.Body), paraExpr);
					pred = (d) => pred0(d) && _currFilter0(d);
				}
				else
				{
					seqPred = _currFilter;
					pred0 = _currFilter0;
				}
			}
			// The predicate is applied after all ordering steps, so filtering keeps the order
			// already built.
			if (seqPred != null)
			{
				if (rslt is IQueryable<User>)
					rslt = rslt.AsQueryable().Where(seqPred);
				else
					rslt = rslt.Where(pred ?? pred0);
			}
			return rslt;
		}

	}
		
	//---------------------------------------------------
	//	QueryFromFailedPasswordAttemptCount
	//---------------------------------------------------
	public partial class QueryFromFailedPasswordAttemptCount : QueryProvider
	{
		
		/// <summary>
		/// Keeps the key names for the provider tied to FailedPasswordAttemptCount.
		/// </summary>
		public QueryFromFailedPasswordAttemptCount(string[] keys)
			: base()
		{
			_keys = keys;
		}
		
		public override QueryGenerator CreateCopy()
		{
			// Returns a new provider of the same kind with this one's p and the same _keys array.
			return new QueryFromFailedPasswordAttemptCount(_keys) { p = this.p, _keys = this._keys};
		}
	}
	}
}
