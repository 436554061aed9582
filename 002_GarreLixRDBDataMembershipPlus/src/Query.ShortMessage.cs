/*
 * Builds the ordered and filtered sequence of ShortMessage records, with one nested QueryProvider
 * subclass of ShortMessageRepoBase for each primary sort property. Each GenQuery first sorts
 * Source by its property, in the direction given by Sorter.Ascending. It then lets the sorter's
 * current secondary node adjust that ordering, appends further orderings for ThenBy tokens named
 * in _keys, and narrows the result with predicates built from lastItem and the optional current
 * filter. The query stays an IQueryable with expression predicates whenever Source is one, and
 * uses in-memory delegates otherwise. Any failing step sets suc to false and returns null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;

using GarreLix.RDB.Data;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class ShortMessageRepoBase
	{
		public partial class QueryFromCreatedDate: QueryProvider
		{
		/// <summary>
		/// Returns null with suc false as soon as UpdateQuery, Append or GenSeqPredicates reports
		/// failure. On success suc stays true, and the returned sequence is not yet enumerated,
		/// because each step only composes LINQ operators.
		/// </summary>
		public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out Boolean suc)
		{
			IEnumerable<ShortMessage> rt;
			suc = true;
			if (Sorter.Ascending)
			{
				// Casting to IQueryable selects Queryable.OrderBy, so the ordering stays an
				// expression tree for the provider instead of running in memory through
				// Enumerable.OrderBy.
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderBy(d => d.CreatedDate);
				else
					rt = Source.OrderBy(d => d.CreatedDate);
			}
			else
			{
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderByDescending(d => d.CreatedDate);
				else
					rt = Source.OrderByDescending(d => d.CreatedDate);
			}
			// The sorter's current secondary node may rewrite rt by reference; a failure here
			// stops the query before any key ordering or filtering is added.
			if (Sorter.CurrThenBy != null)
			{
				Sorter.CurrThenBy.Node.UpdateQuery<ShortMessage>(ref rt, out suc);
				if (!suc) return null;
			}

			// Only ThenBy tokens whose Name appears in _keys are considered. With null or empty
			// _keys no extra ordering is appended, and _keys is still passed unchanged to
			// GenSeqPredicates below.
			if (_keys != null && _keys.Length > 0)
			{
				// Where is lazy, so Sorter.ThenBys is filtered only as the foreach below walks it.
				IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
				SortToken[] fwPath = Sorter.ForwardPath;
				foreach (SortToken tk in tokens)
				{
					// Tokens that are entity accesses, or that directly follow one, add no
					// ordering here.
					if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
						continue;
					// Linear scan by name: a token already on the sorter's forward path is not
					// appended here. Example: with _keys {"A","B"}, ThenBys named A, B, C and a
					// forward path holding A, the loop appends only B.
					bool in_fw = false;
					foreach (SortToken ft in fwPath)
					{
						if (ft.Name == tk.Name)
						{
							in_fw = true;
							break;
						}
					}
					// the current sorter's ascending attribute and token's CurrDir are related but NOT the same
					if (!in_fw)
					{
						// The sorter's direction state is copied onto the token before Append,
						// which receives Sorter.Ascending as a separate argument.
						tk.CurrDir = Sorter.CurrDir;
						SortNode curr;
						// Append extends rt by reference; the node returned in curr is not used
						// afterwards.
						tk.Node.Append<ShortMessage>(ref rt, Sorter.Ascending, out curr, out suc);
						if (!suc) return null;
					}
				}
			}

			// pred0 is the expression form for IQueryable sequences and pred1 the delegate form
			// for in-memory ones. pred2 holds the delegate only when both a sequence predicate and
			// the current filter apply.
			Expression<Func<ShortMessage, Boolean>> pred0 = null;
			Func<ShortMessage, Boolean> pred1 = null, pred2 = null;
			// When a current filter exists, its own parameter is reused, so the sequence predicate
			// and the filter body share one ParameterExpression and can be joined into one lambda.
			// Otherwise a parameter named d is created once and cached in curr_lambda_para for
			// later calls.
			ParameterExpression seqLambda = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d")));

			// Derives the predicates from lastItem, the keys and the shared parameter; a failure
			// ends the query with null.
			GenSeqPredicates(cntx, lastItem, _keys, seqLambda, out pred0, out pred1, out suc);
			if (!suc) return null;

			if (_currFilter != null)
			{
				if (pred0 != null)
				{
					// AndAlso joins the two bodies under seqLambda, which works because pred0 was
					// built on _currFilter's parameter; a body naming any other parameter would be
					// unbound in this lambda. pred2 repeats the same conjunction for the in-memory
					// path.
					pred0 = Expression.Lambda<Func<ShortMessage, Boolean>>(Expression.AndAlso(pred0.Body, _currFilter.Body), seqLambda);
					pred2 = (d) => pred1(d) && _currFilter0(d);
				}
				else
				{
					// With no sequence predicate, the current filter alone is used, in both its
					// expression and delegate forms.
					pred0 = _currFilter;
					pred1 = _currFilter0;
				}
			}

			// pred0 is null only when there is neither a sequence predicate nor a filter, and then
			// rt is returned with ordering alone.
			if (pred0 != null)
			{
				// Queryable.Where takes the expression so the provider can translate it. The
				// in-memory branch uses pred2 when it was built and pred1 otherwise.
				if (rt is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)rt).Where(pred0);
				else
					rt = rt.Where(pred2 != null ? pred2 : pred1);
			}
			// The caller receives a deferred sequence; nothing has been read from Source yet.
			return rt;
		}
		}
	}

	public abstract partial class ShortMessageRepoBase
	{
		/// <summary>
		/// Same pipeline as QueryFromCreatedDate, with MsgText as the primary ordering property.
		/// </summary>
		public class QueryFromMsgText: QueryProvider
		{
		/// <summary>
		/// _keys is stored as given, and null skips the key-ordering stage of GenQuery.
		/// </summary>
		public QueryFromMsgText(String[] keys)
		{
			_keys = keys;
		}

		/// <summary>
		/// The copy refers to the same _keys array and takes p from this instance; this initializer
		/// assigns no other fields.
		/// </summary>
		public override QueryGenerator CreateCopy()
		{
			return new QueryFromMsgText(_keys){ p = this.p, _keys = _keys };
		}
		public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out Boolean suc)
		{
			IEnumerable<ShortMessage> rt;
			suc = true;
			// An in-memory source orders MsgText with the default string comparer, while an
			// IQueryable source leaves the string comparison to its provider.
			if (Sorter.Ascending)
			{
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderBy(d => d.MsgText);
				else
					rt = Source.OrderBy(d => d.MsgText);
			}
			else
			{
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderByDescending(d => d.MsgText);
				else
					rt = Source.OrderByDescending(d => d.MsgText);
			}
			// The steps from here on match the CreatedDate version line for line.
			if (Sorter.CurrThenBy != null)
			{
				Sorter.CurrThenBy.Node.UpdateQuery<ShortMessage>(ref rt, out suc);
				if (!suc) return null;
			}

			if (_keys != null && _keys.Length > 0)
			{
				IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
				SortToken[] fwPath = Sorter.ForwardPath;
				foreach (SortToken tk in tokens)
				{
					if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
						continue;
					bool in_fw = false;
					foreach (SortToken ft in fwPath)
					{
						if (ft.Name == tk.Name)
						{
							in_fw = true;
							break;
						}
					}
					// the current sorter's ascending attribute and token's CurrDir are related but NOT the same
					if (!in_fw)
					{
						tk.CurrDir = Sorter.CurrDir;
						SortNode curr;
						tk.Node.Append<ShortMessage>(ref rt, Sorter.Ascending, out curr, out suc);
						if (!suc) return null;
					}
				}
			}

			Expression<Func<ShortMessage, Boolean>> pred0 = null;
			Func<ShortMessage, Boolean> pred1 = null, pred2 = null;
			ParameterExpression seqLambda = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d")));
			GenSeqPredicates(cntx, lastItem, _keys, seqLambda, out pred0, out pred1, out suc);
			// A failure from GenSeqPredicates returns null before any filter is combined.
			if (!suc) return null;

			if (_currFilter != null)
			{
				if (pred0 != null)
				{
					pred0 = Expression.Lambda<Func<ShortMessage, Boolean>>(Expression.AndAlso(pred0.Body, _currFilter.Body), seqLambda);
					pred2 = (d) => pred1(d) && _currFilter0(d);
				}
				else
				{
					pred0 = _currFilter;
					pred1 = _currFilter0;
				}
			}

			if (pred0 != null)
			{
				if (rt is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)rt).Where(pred0);
				else
					rt = rt.Where(pred2 != null ? pred2 : pred1);
			}
			return rt;
		}
		}
	}

	public abstract partial class ShortMessageRepoBase
	{
		/// <summary>
		/// Same pipeline, ordered primarily by LastModified.
		/// </summary>
		public class QueryFromLastModified: QueryProvider
		{
		/// <summary>
		/// Stores the key names that select which ThenBy tokens GenQuery may append.
		/// </summary>
		public QueryFromLastModified(String[] keys)
		{
			_keys = keys;
		}

		/// <summary>
		/// The copy carries over _keys and p, so it builds the same ordering over the same keys.
		/// </summary>
		public override QueryGenerator CreateCopy()
		{
			return new QueryFromLastModified(_keys){ p = this.p, _keys = _keys };
		}
		public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out Boolean suc)
		{
			IEnumerable<ShortMessage> rt;
			suc = true;
			// The primary direction again comes only from Sorter.Ascending; the key tokens
			// appended later receive the same flag.
			if (Sorter.Ascending)
			{
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderBy(d => d.LastModified);
				else
					rt = Source.OrderBy(d => d.LastModified);
			}
			else
			{
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderByDescending(d => d.LastModified);
				else
					rt = Source.OrderByDescending(d => d.LastModified);
			}
			if (Sorter.CurrThenBy != null)
			{
				Sorter.CurrThenBy.Node.UpdateQuery<ShortMessage>(ref rt, out suc);
				if (!suc) return null;
			}

			if (_keys != null && _keys.Length > 0)
			{
				IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
				SortToken[] fwPath = Sorter.ForwardPath;
				foreach (SortToken tk in tokens)
				{
					if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
						continue;
					bool in_fw = false;
					foreach (SortToken ft in fwPath)
					{
						if (ft.Name == tk.Name)
						{
							in_fw = true;
							break;
						}
					}
					// the current sorter's ascending attribute and token's CurrDir are related but NOT the same
					if (!in_fw)
					{
						tk.CurrDir = Sorter.CurrDir;
						SortNode curr;
						tk.Node.Append<ShortMessage>(ref rt, Sorter.Ascending, out curr, out suc);
						if (!suc) return null;
					}
				}
			}

			Expression<Func<ShortMessage, Boolean>> pred0 = null;
			Func<ShortMessage, Boolean> pred1 = null, pred2 = null;
			ParameterExpression seqLambda = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d")));
			GenSeqPredicates(cntx, lastItem, _keys, seqLambda, out pred0, out pred1, out suc);
			// Returns null when no predicates could be built, leaving suc false for the caller.
			if (!suc) return null;

			if (_currFilter != null)
			{
				if (pred0 != null)
				{
					pred0 = Expression.Lambda<Func<ShortMessage, Boolean>>(Expression.AndAlso(pred0.Body, _currFilter.Body), seqLambda);
					pred2 = (d) => pred1(d) && _currFilter0(d);
				}
				else
				{
					pred0 = _currFilter;
					pred1 = _currFilter0;
				}
			}

			if (pred0 != null)
			{
				if (rt is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)rt).Where(pred0);
				else
					rt = rt.Where(pred2 != null ? pred2 : pred1);
			}
			return rt;
		}
		}
	}

	public abstract partial class ShortMessageRepoBase
	{
		/// <summary>
		/// Same pipeline, ordered primarily by MsgDataLastModified.
		/// </summary>
		public class QueryFromMsgDataLastModified: QueryProvider
		{
		public QueryFromMsgDataLastModified(String[] keys)
		{
			_keys = keys;
		}

		public override QueryGenerator CreateCopy()
		{
			return new QueryFromMsgDataLastModified(_keys){ p = this.p, _keys = _keys };
		}
		/// <summary>
		/// Only the primary key selector differs from the other GenQuery overrides.
		/// </summary>
		public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out Boolean suc)
		{
			IEnumerable<ShortMessage> rt;
			suc = true;
			if (Sorter.Ascending)
			{
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderBy(d => d.MsgDataLastModified);
				else
					rt = Source.OrderBy(d => d.MsgDataLastModified);
			}
			else
			{
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderByDescending(d => d.MsgDataLastModified);
				else
					rt = Source.OrderByDescending(d => d.MsgDataLastModified);
			}
			if (Sorter.CurrThenBy != null)
			{
				Sorter.CurrThenBy.Node.UpdateQuery<ShortMessage>(ref rt, out suc);
				if (!suc) return null;
			}

			if (_keys != null && _keys.Length > 0)
			{
				IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
				SortToken[] fwPath = Sorter.ForwardPath;
				foreach (SortToken tk in tokens)
				{
					if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
						continue;
					bool in_fw = false;
					foreach (SortToken ft in fwPath)
					{
						if (ft.Name == tk.Name)
						{
							in_fw = true;
							break;
						}
					}
					// the current sorter's ascending attribute and token's CurrDir are related but NOT the same
					if (!in_fw)
					{
						tk.CurrDir = Sorter.CurrDir;
						SortNode curr;
						tk.Node.Append<ShortMessage>(ref rt, Sorter.Ascending, out curr, out suc);
						if (!suc) return null;
					}
				}
			}

			Expression<Func<ShortMessage, Boolean>> pred0 = null;
			Func<ShortMessage, Boolean> pred1 = null, pred2 = null;
			ParameterExpression seqLambda = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d")));
			GenSeqPredicates(cntx, lastItem, _keys, seqLambda, out pred0, out pred1, out suc);
			// Failure handling is the same as in the providers above.
			if (!suc) return null;

			if (_currFilter != null)
			{
				if (pred0 != null)
				{
					pred0 = Expression.Lambda<Func<ShortMessage, Boolean>>(Expression.AndAlso(pred0.Body, _currFilter.Body), seqLambda);
					pred2 = (d) => pred1(d) && _currFilter0(d);
				}
				else
				{
					pred0 = _currFilter;
					pred1 = _currFilter0;
				}
			}

			if (pred0 != null)
			{
				if (rt is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)rt).Where(pred0);
				else
					rt = rt.Where(pred2 != null ? pred2 : pred1);
			}
			return rt;
		}
		}
	}

	public abstract partial class ShortMessageRepoBase
	{
		/// <summary>
		/// Same pipeline, ordered primarily by MsgDataLink.
		/// </summary>
		public class QueryFromMsgDataLink: QueryProvider
		{
		public QueryFromMsgDataLink(String[] keys)
		{
			_keys = keys;
		}

		public override QueryGenerator CreateCopy()
		{
			return new QueryFromMsgDataLink(_keys){ p = this.p, _keys = _keys };
		}
		/// <summary>
		/// Sorting, key appending and filtering follow the CreatedDate steps unchanged.
		/// </summary>
		public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out Boolean suc)
		{
			IEnumerable<ShortMessage> rt;
			suc = true;
			if (Sorter.Ascending)
			{
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderBy(d => d.MsgDataLink);
				else
					rt = Source.OrderBy(d => d.MsgDataLink);
			}
			else
			{
				if (Source is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)Source).OrderByDescending(d => d.MsgDataLink);
				else
					rt = Source.OrderByDescending(d => d.MsgDataLink);
			}
			if (Sorter.CurrThenBy != null)
			{
				Sorter.CurrThenBy.Node.UpdateQuery<ShortMessage>(ref rt, out suc);
				if (!suc) return null;
			}

			if (_keys != null && _keys.Length > 0)
			{
				IEnumerable<SortToken> tokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
				SortToken[] fwPath = Sorter.ForwardPath;
				foreach (SortToken tk in tokens)
				{
					if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
						continue;
					bool in_fw = false;
					foreach (SortToken ft in fwPath)
					{
						if (ft.Name == tk.Name)
						{
							in_fw = true;
							break;
						}
					}
					// the current sorter's ascending attribute and token's CurrDir are related but NOT the same
					if (!in_fw)
					{
						tk.CurrDir = Sorter.CurrDir;
						SortNode curr;
						tk.Node.Append<ShortMessage>(ref rt, Sorter.Ascending, out curr, out suc);
						if (!suc) return null;
					}
				}
			}

			Expression<Func<ShortMessage, Boolean>> pred0 = null;
			Func<ShortMessage, Boolean> pred1 = null, pred2 = null;
			ParameterExpression seqLambda = _currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d")));
			GenSeqPredicates(cntx, lastItem, _keys, seqLambda, out pred0, out pred1, out suc);
			// A failure here returns null even after orderings were already appended to rt.
			if (!suc) return null;

			if (_currFilter != null)
			{
				if (pred0 != null)
				{
					pred0 = Expression.Lambda<Func<ShortMessage, Boolean>>(Expression.AndAlso(pred0.Body, _currFilter.Body), seqLambda);
					pred2 = (d) => pred1(d) && _currFilter0(d);
				}
				else
				{
					pred0 = _currFilter;
					pred1 = _currFilter0;
				}
			}

			if (pred0 != null)
			{
				if (rt is IQueryable<ShortMessage>)
					rt = ((IQueryable<ShortMessage>)rt).Where(pred0);
				else
					rt = rt.Where(pred2 != null ? pred2 : pred1);
			}
			return rt;
		}
		}
	}

	public abstract partial class ShortMessageRepoBase
	{
		public partial class QueryFromMsgDataMime: QueryProvider
		{
		/// <summary>
		/// Stores the key names used by the MsgDataMime provider for ThenBy selection and predicate
		/// generation.
		/// </summary>
		public QueryFromMsgDataMime(String[] keys)
		{
			_keys = keys;
		}

		/// <summary>
		/// Follows the other providers: a new instance with the same _keys array and the same p.
		/// </summary>
		public override QueryGenerator CreateCopy()
		{
			return new QueryFromMsgDataMime(_keys){ p = this.p, _keys = _keys };
		}
		}
	}
}
