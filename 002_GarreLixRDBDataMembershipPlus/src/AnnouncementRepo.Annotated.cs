/*
 * Builds filtered and sorted queries over Announcement entities, either as LINQ queries over
 * Source or as SQL text in a SqlQueryExpr. A static global filter built by InitGlobalFilter is
 * merged with a per-call filter in InitQuery, and the compiled result is cached per filter node in
 * the static Predicates dictionary, which InitGlobalFilter clears so stale merges are rebuilt.
 * InitQuery sets _currFilter, _currFilter0, FilterExprCode and CurrFilterExpr, which RepoSqlQuery
 * and each GenQuery then read, so it has to run first. Each query orders by a primary column, adds
 * extra key columns from Sorter, and applies predicates from GenSeqPredicates that depend on
 * lastItem.
 */
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class AnnouncementRepoBase : IJointSet
	{
		public abstract partial class QueryProvider : AnnouncementRepoBase.QueryProviderBase
		{
			/// <summary>
			/// Used as the Predicates key when InitQuery gets a null filter, because a Dictionary
			/// rejects null keys.
			/// </summary>
			private static IExpressionNode _nullExprKey = new AnnouncementFilter();
			/// <summary>
			/// Shared by every instance and guarded by locking on itself; each value holds three
			/// entries in fixed order: [0] the merged expression, [1] the FilterExprCode string,
			/// [2] the compiled delegate.
			/// </summary>
			protected static System.Collections.Generic.Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates = new System.Collections.Generic.Dictionary<IExpressionNode, System.Collections.ArrayList>();
			protected static System.Collections.Generic.Dictionary<string, System.Collections.ArrayList> SeqFilters = new System.Collections.Generic.Dictionary<string, System.Collections.ArrayList>();
			/// <summary>
			/// Global filter set by InitGlobalFilter; its single parameter is reused by InitQuery
			/// so both lambda bodies refer to the same ParameterExpression.
			/// </summary>
			protected static System.Linq.Expressions.Expression<System.Func<Announcement, bool>> BuildinFilter = null;
			protected static System.Func<Announcement, bool> BuildinFilter0 = null;
			/// <summary>
			/// Sets this instance's current filter from pexpr merged with the global filter,
			/// reusing the cached entry for pexpr unless refresh is true.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				LocalFilterExpr = pexpr;
				System.Linq.Expressions.ParameterExpression parameter;
				System.Collections.ArrayList alist;
				IExpressionNode _pexpr = (pexpr == null) ? _nullExprKey : (IExpressionNode)(pexpr);
				// The lock covers the whole following if/else statement, so the lookup, build and
				// store happen as one step.
				lock (Predicates)
				if (refresh || !Predicates.TryGetValue(_pexpr, out alist))
				{
					alist = new System.Collections.ArrayList();
					System.Linq.Expressions.Expression<System.Func<Announcement, bool>> pred = null;
					if (pexpr != null)
					{
						// The global filter's parameter must be used when one exists, because its
						// body is later joined with pred.Body into one lambda, and a second
						// ParameterExpression would be left unbound.
						parameter = (BuildinFilter == null) ? System.Linq.Expressions.Expression.Parameter(typeof(Announcement), "d") : (System.Linq.Expressions.ParameterExpression)(BuildinFilter.Parameters[0]);
						// Output also writes the instance field FilterExprCode, which is cached
						// below.
						System.Linq.Expressions.Expression aexpr = pexpr.Output(parameter, out FilterExprCode);
						pred = System.Linq.Expressions.Expression.Lambda<System.Func<Announcement, bool>>(aexpr, new System.Linq.Expressions.ParameterExpression[] { parameter });
					}
					else
						pred = null;
					// Three cases: no global filter, where pred (possibly null) is used as is;
					// both filters present; or only the global filter.
					if (BuildinFilter == null)
					{
						_currFilter = pred;
						_currFilter0 = (_currFilter == null) ? null : (System.Func<Announcement, bool>)(_currFilter.Compile());
					}
					else if (pred != null)
					{
						System.Linq.Expressions.ParameterExpression bparam = BuildinFilter.Parameters[0];
						// The global filter only constrains rows whose IsRecorded is true: a row
						// with IsRecorded false passes it whatever its body says.
						System.Linq.Expressions.UnaryExpression b1 = System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.PropertyOrField(bparam, "IsRecorded"));
						System.Linq.Expressions.BinaryExpression b2 = System.Linq.Expressions.Expression.OrElse(b1, BuildinFilter.Body);
						// Result is (!IsRecorded || global) && pred, all over the one shared
						// parameter.
						_currFilter = System.Linq.Expressions.Expression.Lambda<System.Func<Announcement, bool>>(System.Linq.Expressions.Expression.AndAlso(b2, pred.Body), new System.Linq.Expressions.ParameterExpression[] { bparam });
						_currFilter0 = (System.Func<Announcement, bool>)(_currFilter.Compile());
					}
					else
					{
						System.Linq.Expressions.ParameterExpression bparam = BuildinFilter.Parameters[0];
						System.Linq.Expressions.UnaryExpression b1 = System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.PropertyOrField(bparam, "IsRecorded"));
						System.Linq.Expressions.BinaryExpression b2 = System.Linq.Expressions.Expression.OrElse(b1, BuildinFilter.Body);
						// With no per-call filter the current filter is just the gated global
						// filter, so it is never null here.
						_currFilter = System.Linq.Expressions.Expression.Lambda<System.Func<Announcement, bool>>(b2, new System.Linq.Expressions.ParameterExpression[] { bparam });
						_currFilter0 = (System.Func<Announcement, bool>)(_currFilter.Compile());
					}
					// The order of these three entries must match the index reads in the else
					// branch below.
					alist.Add(_currFilter);
					alist.Add(FilterExprCode);
					alist.Add(_currFilter0);
					// Without refresh this branch runs only for a missing key, so Add is used;
					// with refresh the key may exist, and Add would throw ArgumentException on a
					// duplicate, so the entry is overwritten instead.
					if (!refresh || !Predicates.ContainsKey(_pexpr))
						Predicates.Add(_pexpr, alist);
					else
						Predicates[_pexpr] = alist;
				}
				else
				{
					_currFilter = alist[0] as System.Linq.Expressions.Expression<System.Func<Announcement, bool>>;
					FilterExprCode = alist[1] as string;
					_currFilter0 = alist[2] as System.Func<Announcement, bool>;
				}
				// RepoSqlQuery turns CurrFilterExpr into SQL, so it is set whether or not the
				// cache was hit.
				CurrFilterExpr = pexpr;
			}
			/// <summary>
			/// Passing null removes the global filter and returns an empty string; otherwise the
			/// new filter is ANDed onto any existing one, so calls accumulate, and the generated
			/// code string is returned.
			/// </summary>
			public static string InitGlobalFilter(IExpressionNode pexpr)
			{
				if (pexpr == null)
				{
					// The cached predicates embed the old global filter, so they are dropped
					// whenever it changes.
					if (Predicates != null)
						lock (Predicates) Predicates.Clear();
					BuildinFilter = null;
					BuildinFilter0 = null;
					return "";
				}
				else
				{
					if (Predicates != null)
						lock (Predicates) Predicates.Clear();
					string FilterExprCode;
					System.Linq.Expressions.ParameterExpression parameter;
					if (BuildinFilter == null)
					{
						parameter = System.Linq.Expressions.Expression.Parameter(typeof(Announcement), "d");
						// The overload with true is used here, unlike InitQuery's call.
						System.Linq.Expressions.Expression aexpr = pexpr.Output(parameter, true, out FilterExprCode);
						BuildinFilter = System.Linq.Expressions.Expression.Lambda<System.Func<Announcement, bool>>(aexpr, new System.Linq.Expressions.ParameterExpression[] { parameter });
						BuildinFilter0 = (System.Func<Announcement, bool>)(BuildinFilter.Compile());
					}
					else
					{
						parameter = BuildinFilter.Parameters[0];
						System.Linq.Expressions.Expression aexpr = pexpr.Output(parameter, true, out FilterExprCode);
						// Example: a first call with filter A and a second with B leave
						// BuildinFilter with body A && B; only a null call resets it.
						System.Linq.Expressions.BinaryExpression b2 = System.Linq.Expressions.Expression.AndAlso(BuildinFilter.Body, aexpr);
						BuildinFilter = System.Linq.Expressions.Expression.Lambda<System.Func<Announcement, bool>>(b2, new System.Linq.Expressions.ParameterExpression[] { parameter });
						BuildinFilter0 = (System.Func<Announcement, bool>)(BuildinFilter.Compile());
					}
					return FilterExprCode;
				}
			}
			/// <summary>
			/// Drops one cached entry; a null key is not mapped to _nullExprKey here, and
			/// Dictionary.Remove throws ArgumentNullException on null.
			/// </summary>
			public void RemoveFilter(IExpressionNode key)
			{
				lock (Predicates) Predicates.Remove(key);
			}
			/// <summary>
			/// Writes ordering and filter text into a new SqlQueryExpr and collects referenced
			/// tables in joins; returns null with suc false when GenSeqPredicates fails.
			/// </summary>
			public SqlQueryExpr RepoSqlQuery(CallContext cntx, AnnouncementRepoBase repo, IRepoSpecs rspecs, Announcement lastItem, out bool suc, out SetRefTree joins)
			{
				// When only sort tokens are known, the key names come from them, e.g. tokens ID
				// and Title give _keys ["ID", "Title"].
				if (_keys == null && _skeys != null)
				{
					var _keyList = new System.Collections.Generic.List<string>();
					foreach (SortToken skey in _skeys)
						_keyList.Add(skey.Name);
					_keys = _keyList.ToArray();
				}
				suc = true;
				SqlQueryExpr sqex = new SqlQueryExpr();
				joins = new SetRefTree();
				// The primary ordering is written first so the key columns below come after it.
				Sorter.ToSql(cntx, rspecs, sqex, joins);
				if (_keys != null && _keys.Length > 0)
				{
					// Only then-by tokens named in _keys are added; tokens that access an entity
					// or follow one are skipped, as are those already in ForwardPath, so no column
					// is ordered twice.
					System.Collections.Generic.IEnumerable<SortToken> cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] path = Sorter.ForwardPath;
					foreach (SortToken col in cols)
					{
						if (col.IsEntityAccess || (col.PrevBy != null && col.PrevBy.IsEntityAccess))
							continue;

						bool in_path = false;
						foreach (SortToken pathd in path)
						{
							if (pathd.Name == col.Name)
							{
								in_path = true;
								break;
							}
						}
						if (!in_path)
						{
							// Each added key takes the sorter's current direction.
							col.CurrDir = Sorter.CurrDir;
							col.ToSql(cntx, rspecs, sqex, joins);
						}
					}
				}

				System.Linq.Expressions.Expression<System.Func<Announcement, bool>> lpred = null;
				System.Func<Announcement, bool> pred0 = null;
				System.Func<Announcement, bool> pred = null;
				// Reuses _currFilter's parameter when there is one, otherwise a lazily created
				// parameter kept in curr_lambda_para.
				System.Linq.Expressions.ParameterExpression parameter = (_currFilter != null) ? _currFilter.Parameters[0] :
					(curr_lambda_para == null ? (curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(Announcement), "d")) : curr_lambda_para);
				IExpressionNode postExpr = GenSeqPredicates(cntx, lastItem, _keys, parameter, out lpred, out pred0, out suc);
				SqlQueryExpr rslt;
				if (!suc) return null;

				bool RefTbl = cntx.IsPipedSqlReference ? false : cntx.AssertFlowFeature(CallContext.FlowFeatures.LinkedReference),
					Cacheable;
				string cacheCode;

				// Filters are ANDed in order: sequence, current, then context. Example: sequence
				// A, current B, context C give "( A ) And ( B ) And ( C )"; with no current filter
				// it is "( A ) And ( C )".
				if (postExpr != null)
				{
					postExpr.ToSql(cntx, rspecs, sqex, joins, lastItem, false, out cacheCode);
					if (CurrFilterExpr != null)
					{
						SqlQueryExpr flt_expr = new SqlQueryExpr();
						CurrFilterExpr.ToSql(cntx, rspecs, flt_expr, joins, lastItem, false, out cacheCode);
						sqex.FilterExpr.Insert(0, "( ");
						sqex.FilterExpr.Append(" ) And ( " + flt_expr.FilterExpr + " )");
					}
                    // The context filter is used only when it is an IExpressionNode; any other
                    // value is ignored.
                    if (cntx.ContextFilterExpr("Announcement") != null && cntx.ContextFilterExpr("Announcement") is IExpressionNode)
                    {
                        IExpressionNode __filter_expr = cntx.ContextFilterExpr("Announcement") as IExpressionNode;
                        SqlQueryExpr flt_expr = new SqlQueryExpr();
                        __filter_expr.ToSql(cntx, rspecs, flt_expr, joins, lastItem, false, out cacheCode);
						// always append filter on top level only
						if (CurrFilterExpr != null)
							sqex.FilterExpr.Append(" And ( " + flt_expr.FilterExpr + " )");
						else
						{
							sqex.FilterExpr.Insert(0, "( ");
							sqex.FilterExpr.Append(" ) And ( " + flt_expr.FilterExpr + " )");
						}
                    }
                }
                else if (CurrFilterExpr != null)
				{
					// Here the current filter is the first text in sqex, so it is written directly
					// and only wrapped if a context filter follows.
					CurrFilterExpr.ToSql(cntx, rspecs, sqex, joins, lastItem, false, out cacheCode);
                    if (cntx.ContextFilterExpr("Announcement") != null && cntx.ContextFilterExpr("Announcement") is IExpressionNode)
                    {
                        IExpressionNode __filter_expr = cntx.ContextFilterExpr("Announcement") as IExpressionNode;
                        SqlQueryExpr flt_expr = new SqlQueryExpr();
                        __filter_expr.ToSql(cntx, rspecs, flt_expr, joins, lastItem, false, out cacheCode);
                        sqex.FilterExpr.Insert(0, "( ");
                        sqex.FilterExpr.Append(" ) And ( " + flt_expr.FilterExpr + " )");
                    }
                }
				else if (cntx.ContextFilterExpr("Announcement") != null && cntx.ContextFilterExpr("Announcement") is IExpressionNode)
				{
                    IExpressionNode __filter_expr = cntx.ContextFilterExpr("Announcement") as IExpressionNode;
                    __filter_expr.ToSql(cntx, rspecs, sqex, joins, lastItem, false, out cacheCode);
                }

				rslt = sqex;
				return rslt;
			}
		}

		/// <summary>
		/// Orders by ID, then the sorter's current then-by, then extra key columns, and finally
		/// applies sequence and current filters.
		/// </summary>
		public class QueryFromID : AnnouncementRepoBase.QueryProvider
		{
			public QueryFromID(string[] keys)
			{
				this._keys = keys;
			}
			/// <summary>
			/// The copy carries p and shares the same _keys array reference; filter state is not
			/// copied.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				return new AnnouncementRepoBase.QueryFromID(this._keys)
				{
					p = p,
					_keys = _keys
				};
			}
			public override System.Collections.Generic.IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc)
			{
				System.Collections.Generic.IEnumerable<Announcement> qry;
				suc = true;
				if (Sorter.Ascending)
				{
					// An IQueryable source stays queryable so the ordering and later Where can be
					// translated by its provider; otherwise LINQ to Objects is used.
					if (Source is System.Linq.IQueryable<Announcement>)
						qry = (from d in Source.AsQueryable() orderby d.ID select d);
					else
						qry = (from d in Source orderby d.ID select d);
				}
				else
				{
					if (Source is System.Linq.IQueryable<Announcement>)
						qry = (from d in Source.AsQueryable() orderby d.ID descending select d);
					else
						qry = (from d in Source orderby d.ID descending select d);
				}
				if (Sorter.CurrThenBy != null)
				{
					// Any failure reported by the then-by node ends the query with null.
					Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
					if (!suc) return null;
				}
				if (_keys != null && _keys.Length > 0)
				{
					System.Collections.Generic.IEnumerable<SortToken> cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] path = Sorter.ForwardPath;
					foreach (SortToken col in cols)
					{
						if (col.IsEntityAccess || (col.PrevBy != null && col.PrevBy.IsEntityAccess))
							continue;

						bool in_path = false;
						foreach (SortToken pathd in path)
						{
							if (pathd.Name == col.Name)
							{
								in_path = true;
								break;
							}
						}
						if (!in_path)
						{
							col.CurrDir = Sorter.CurrDir;
							SortNode leaf;
							// Extra keys are appended with the sorter's Ascending flag, after the
							// primary and then-by orderings.
							col.Node.Append(ref qry, Sorter.Ascending, out leaf, out suc);
							if (!suc) return null;
						}
					}
				}

				System.Linq.Expressions.Expression<System.Func<Announcement, bool>> lpred = null;
				System.Func<Announcement, bool> pred0 = null;
				System.Func<Announcement, bool> pred = null;
				System.Linq.Expressions.ParameterExpression parameter = (_currFilter != null) ? _currFilter.Parameters[0] :
					(curr_lambda_para == null? (curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(Announcement), "d")):curr_lambda_para);
				// The returned expression node is only used for SQL; here just the lambda and
				// delegate outputs matter.
				GenSeqPredicates(cntx, lastItem, _keys, parameter, out lpred, out pred0, out suc);
				if (!suc) return null;

				if (_currFilter != null)
				{
					if (lpred != null)
					{
						// Sequence and current filters are merged into one expression body over
						// the shared parameter.
						lpred = System.Linq.Expressions.Expression.Lambda<System.Func<Announcement, bool>>(System.Linq.Expressions.Expression.AndAlso(lpred.Body, _currFilter.Body), new System.Linq.Expressions.ParameterExpression[] { parameter });
						// The lambda reads the field _currFilter0 when it runs, so a later
						// InitQuery on this instance changes what a not yet enumerated query
						// filters with.
						pred = (d => (pred0(d) && _currFilter0(d)));
					}
					else
					{
						lpred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (lpred != null)
				{
					// A queryable gets the expression; an in-memory sequence gets the merged
					// delegate if one was built, otherwise pred0.
					if (qry is System.Linq.IQueryable<Announcement>)
						qry = qry.AsQueryable().Where(lpred);
					else
						qry = qry.Where((pred == null) ? pred0 : pred);
				}

				return qry;
			}
		}

		/// <summary>
		/// Same flow as QueryFromID, with CreatedDate as the primary order.
		/// </summary>
		public class QueryFromCreatedDate : AnnouncementRepoBase.QueryProvider
		{
			public QueryFromCreatedDate(string[] keys)
			{
				this._keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				// The copy carries p and shares the _keys array.
				return new AnnouncementRepoBase.QueryFromCreatedDate(this._keys)
				{
					p = p,
					_keys = _keys
				};
			}
			public override System.Collections.Generic.IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc)
			{
				System.Collections.Generic.IEnumerable<Announcement> qry;
				suc = true;
				if (Sorter.Ascending)
				{
					// Keeps an IQueryable source queryable so ordering can be translated.
					if (Source is System.Linq.IQueryable<Announcement>)
						qry = (from d in Source.AsQueryable() orderby d.CreatedDate select d);
					else
						qry = (from d in Source orderby d.CreatedDate select d);
				}
				else
				{
					if (Source is System.Linq.IQueryable<Announcement>)
						qry = (from d in Source.AsQueryable() orderby d.CreatedDate descending select d);
					else
						qry = (from d in Source orderby d.CreatedDate descending select d);
				}
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
					if (!suc) return null;
				}
				if (_keys != null && _keys.Length > 0)
				{
					System.Collections.Generic.IEnumerable<SortToken> cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] path = Sorter.ForwardPath;
					foreach (SortToken col in cols)
					{
						if (col.IsEntityAccess || (col.PrevBy != null && col.PrevBy.IsEntityAccess))
							continue;

						bool in_path = false;
						foreach (SortToken pathd in path)
						{
							if (pathd.Name == col.Name)
							{
								in_path = true;
								break;
							}
						}
						if (!in_path)
						{
							col.CurrDir = Sorter.CurrDir;
							SortNode leaf;
							// Each extra key is appended after the CreatedDate and then-by
							// orderings.
							col.Node.Append(ref qry, Sorter.Ascending, out leaf, out suc);
							if (!suc) return null;
						}
					}
				}

				System.Linq.Expressions.Expression<System.Func<Announcement, bool>> lpred = null;
				System.Func<Announcement, bool> pred0 = null;
				System.Func<Announcement, bool> pred = null;
				System.Linq.Expressions.ParameterExpression parameter = (_currFilter != null) ? _currFilter.Parameters[0] :
					(curr_lambda_para == null? (curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(Announcement), "d")):curr_lambda_para);
				// Only the lambda and delegate outputs are used here.
				GenSeqPredicates(cntx, lastItem, _keys, parameter, out lpred, out pred0, out suc);
				if (!suc) return null;

				if (_currFilter != null)
				{
					if (lpred != null)
					{
						lpred = System.Linq.Expressions.Expression.Lambda<System.Func<Announcement, bool>>(System.Linq.Expressions.Expression.AndAlso(lpred.Body, _currFilter.Body), new System.Linq.Expressions.ParameterExpression[] { parameter });
						// The merged delegate reads _currFilter0 at call time.
						pred = (d => (pred0(d) && _currFilter0(d)));
					}
					else
					{
						lpred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (lpred != null)
				{
					// Expression for queryables, delegate otherwise.
					if (qry is System.Linq.IQueryable<Announcement>)
						qry = qry.AsQueryable().Where(lpred);
					else
						qry = qry.Where((pred == null) ? pred0 : pred);
				}

				return qry;
			}
		}

		/// <summary>
		/// Same flow as QueryFromID, with DispOrder as the primary order.
		/// </summary>
		public class QueryFromDispOrder : AnnouncementRepoBase.QueryProvider
		{
			public QueryFromDispOrder(string[] keys)
			{
				this._keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				// The copy carries p and shares the _keys array.
				return new AnnouncementRepoBase.QueryFromDispOrder(this._keys)
				{
					p = p,
					_keys = _keys
				};
			}
			public override System.Collections.Generic.IEnumerable<Announcement> GenQuery(CallContext cntx, Announcement lastItem, out bool suc)
			{
				System.Collections.Generic.IEnumerable<Announcement> qry;
				suc = true;
				if (Sorter.Ascending)
				{
					// Keeps an IQueryable source queryable so ordering can be translated.
					if (Source is System.Linq.IQueryable<Announcement>)
						qry = (from d in Source.AsQueryable() orderby d.DispOrder select d);
					else
						qry = (from d in Source orderby d.DispOrder select d);
				}
				else
				{
					if (Source is System.Linq.IQueryable<Announcement>)
						qry = (from d in Source.AsQueryable() orderby d.DispOrder descending select d);
					else
						qry = (from d in Source orderby d.DispOrder descending select d);
				}
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref qry, out suc);
					if (!suc) return null;
				}
				if (_keys != null && _keys.Length > 0)
				{
					System.Collections.Generic.IEnumerable<SortToken> cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] path = Sorter.ForwardPath;
					foreach (SortToken col in cols)
					{
						if (col.IsEntityAccess || (col.PrevBy != null && col.PrevBy.IsEntityAccess))
							continue;

						bool in_path = false;
						foreach (SortToken pathd in path)
						{
							if (pathd.Name == col.Name)
							{
								in_path = true;
								break;
							}
						}
						if (!in_path)
						{
							col.CurrDir = Sorter.CurrDir;
							SortNode leaf;
							// Each extra key is appended after the DispOrder and then-by
							// orderings.
							col.Node.Append(ref qry, Sorter.Ascending, out leaf, out suc);
							if (!suc) return null;
						}
					}
				}

				System.Linq.Expressions.Expression<System.Func<Announcement, bool>> lpred = null;
				System.Func<Announcement, bool> pred0 = null;
				System.Func<Announcement, bool> pred = null;
				System.Linq.Expressions.ParameterExpression parameter = (_currFilter != null) ? _currFilter.Parameters[0] :
					(curr_lambda_para == null? (curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(Announcement), "d")):curr_lambda_para);
				// Only the lambda and delegate outputs are used here.
				GenSeqPredicates(cntx, lastItem, _keys, parameter, out lpred, out pred0, out suc);
				if (!suc) return null;

				if (_currFilter != null)
				{
					if (lpred != null)
					{
						lpred = System.Linq.Expressions.Expression.Lambda<System.Func<Announcement, bool>>(System.Linq.Expressions.Expression.AndAlso(lpred.Body, _currFilter.Body), new System.Linq.Expressions.ParameterExpression[] { parameter });
						// The merged delegate reads _currFilter0 at call time.
						pred = (d => (pred0(d) && _currFilter0(d)));
					}
					else
					{
						lpred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (lpred != null)
				{
					// Expression for queryables, delegate otherwise.
					if (qry is System.Linq.IQueryable<Announcement>)
						qry = qry.AsQueryable().Where(lpred);
					else
						qry = qry.Where((pred == null) ? pred0 : pred);
				}

				return qry;
			}
		}

		public partial class QueryFromTitle : AnnouncementRepoBase.QueryProvider
		{
			/// <summary>
			/// Stores the key column names read later by the query builders.
			/// </summary>
			public QueryFromTitle(string[] keys)
			{
				this._keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				// The copy carries p and shares the _keys array.
				return new AnnouncementRepoBase.QueryFromTitle(this._keys)
				{
					p = p,
					_keys = _keys
				};
			}
		}
	}
}
