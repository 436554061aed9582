/*
 * Builds sorted and filtered User sequences for keyed paging and emits the matching SQL ORDER BY
 * text. Each QueryFrom… provider orders Source by one User property as the primary key. It then
 * applies any ThenBy sort nodes from Sorter, builds predicates from lastItem and the keys through
 * GenSeqPredicates, and ANDs in the provider's current filter. Results stay IQueryable when Source
 * is IQueryable, so a query provider can translate them, and fall back to LINQ-to-objects
 * otherwise. IDSort is a leaf sort node on ID that adds OrderBy or ThenBy to whatever sequence it
 * is given and writes its own ORDER BY column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus {
	#region - Dispatcher Node -
	public abstract partial class UserRepoBase  {
		public partial class QueryFromFailedPasswordAttemptCount : QueryProvider {
			/// <summary>
			/// Returns null with suc false as soon as any step fails, so callers must check suc
			/// before using the result. Otherwise the result is ordered by
			/// FailedPasswordAttemptCount, then by any secondary sort nodes, and filtered by the
			/// combined predicate.
			/// </summary>
			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc){
				IEnumerable<User> en;
				IEnumerable<SortToken> coll;
				bool found;
				// Receives the node reported by Append; GenQuery never reads it.
				SortNode SnoUnused;
				suc = true;
				// The primary key's direction comes from Sorter.Ascending. Testing for IQueryable
				// first keeps the OrderBy as an expression tree instead of pulling the rows into
				// memory.
				if (Sorter.Ascending) {
					if (Source is IQueryable<User>)
						en = from d in Source.AsQueryable () orderby d.FailedPasswordAttemptCount ascending select d;
					else
						en = from d in Source orderby d.FailedPasswordAttemptCount ascending select d;
				} else {
					if (Source is IQueryable<User>)
						en = from d in Source.AsQueryable () orderby d.FailedPasswordAttemptCount descending select d;
					else
						en = from d in Source orderby d.FailedPasswordAttemptCount descending select d;
				}
				// The current ThenBy node extends the ordering chain on en; a failure there stops
				// the whole query.
				if (Sorter.CurrThenBy != null) {
					Sorter.CurrThenBy.Node.UpdateQuery (ref en, out suc);
					if (!suc) return null;
				}

				// Key columns that also appear among the sorter's ThenBy tokens are appended as
				// extra orderings so the order is total over the keys, which the paging predicates
				// depend on.
				if (_keys != null && _keys.Length > 0) {
					coll = Sorter.ThenBys.Where (d => _keys.Contains (d.Name));
					// ForwardPath holds tokens already applied; matching names are skipped so a
					// column is not ordered on twice.
					SortToken[] dup = Sorter.ForwardPath;
					foreach (SortToken cur in coll) {
						// Tokens that are entity accesses, or that follow one, are not appended
						// here.
						if (cur.IsEntityAccess || (cur.PrevBy != null && cur.PrevBy.IsEntityAccess))
							continue;
						found = false;
						foreach (SortToken d in dup) {
							if (d.Name == cur.Name) {
								found = true;
								break;
							}
						}
						if (!found) {
							// The appended key takes the sorter's current direction, so every key
							// orders the same way the primary column does.
							cur.CurrDir = Sorter.CurrDir;
							cur.Node.Append (ref en, Sorter.Ascending, out SnoUnused, out suc);
							if (!suc) return null;
						}
					}
				}
				Expression<Func<User, bool>> pred=null;
				Func<User, bool> predc=null;
				// Both predicates must share one ParameterExpression, because AndAlso merges their
				// bodies into a single lambda. So when a current filter exists, its own parameter
				// is reused.
				ParameterExpression pexpr;
				if (_currFilter != null)
					pexpr=_currFilter.Parameters [0];
				else{
					// Created once and cached in curr_lambda_para, so later calls build predicates
					// over the same parameter instance.
					if (curr_lambda_para==null)
						curr_lambda_para=Expression.Parameter (typeof(User), "d");
					pexpr=(ParameterExpression)curr_lambda_para;
				}
				// GenSeqPredicates fills pred (an expression tree) and predc (a compiled delegate)
				// from lastItem and the keys. Either may come back null, which means there is
				// nothing to filter on.
				GenSeqPredicates (cntx, lastItem, _keys, pexpr, out pred,out predc,out suc);
				if (!suc)
					return null;
				// When both a key predicate and a current filter exist, they are joined with AND
				// in both the expression form and the delegate form. A filter alone is used as it
				// is.
				if (_currFilter != null) {
					if (pred != null) {
						pred = Expression.Lambda<Func<User, bool>> (
							Expression.AndAlso (pred.Body, _currFilter.Body),pexpr
						);
						// predc is copied into tmp1 first. If the lambda captured predc itself, it
						// would call its own reassigned value and recurse without end.
						Func<User, bool>tmp1=predc;
						predc = (d) => tmp1 (d) && _currFilter0 (d);
					} else {
						pred = _currFilter;
						predc = _currFilter0;
					}
				}

				// The expression form goes to IQueryable so the provider can translate it.
				// In-memory sequences use the delegate form.
				if (pred != null) {
					if (en is IQueryable<User>)
						en = (en as IQueryable<User>).Where (pred);
					else
						en = en.Where (predc != null ? predc : predc);
				}	
				// The sequence is returned unexecuted, so ordering and filtering run only when it
				// is enumerated.
				return en;
			}
		}
		public class QueryFromFailedPasswordAttemptWindowStart : QueryProvider {
			/// <summary>
			/// Keys name the columns used for paging predicates and extra orderings in GenQuery.
			/// </summary>
			public QueryFromFailedPasswordAttemptWindowStart(string[] keys){
				_keys = keys;
			}
			/// <summary>
			/// The copy carries over the shared parameter p and the keys, so predicates and sort
			/// lambdas built by the copy use the same ParameterExpression.
			/// </summary>
			public override QueryGenerator CreateCopy ()
			{
				return new QueryFromFailedPasswordAttemptWindowStart(_keys){p=p,_keys=_keys};
			}
			/// <summary>
			/// Follows the same steps as the FailedPasswordAttemptCount query, but uses
			/// FailedPasswordAttemptWindowStart as the primary sort column.
			/// </summary>
			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc){
				IEnumerable<User> en;
				IEnumerable<SortToken> coll;
				bool found;
				SortNode SnoUnused;
				suc = true;
				if (Sorter.Ascending) {
					if (Source is IQueryable<User>)
						en = from d in Source.AsQueryable () orderby d.FailedPasswordAttemptWindowStart ascending select d;
					else
						en = from d in Source orderby d.FailedPasswordAttemptWindowStart ascending select d;
				} else {
					if (Source is IQueryable<User>)
						en = from d in Source.AsQueryable () orderby d.FailedPasswordAttemptWindowStart descending select d;
					else
						en = from d in Source orderby d.FailedPasswordAttemptWindowStart descending select d;
				}
				if (Sorter.CurrThenBy != null) {
					Sorter.CurrThenBy.Node.UpdateQuery (ref en, out suc);
					if (!suc) return null;
				}

				if (_keys != null && _keys.Length > 0) {
					coll = Sorter.ThenBys.Where (d => _keys.Contains (d.Name));
					SortToken[] dup = Sorter.ForwardPath;
					foreach (SortToken cur in coll) {
						if (cur.IsEntityAccess || (cur.PrevBy != null && cur.PrevBy.IsEntityAccess))
							continue;
						found = false;
						foreach (SortToken d in dup) {
							if (d.Name == cur.Name) {
								found = true;
								break;
							}
						}
						if (!found) {
							cur.CurrDir = Sorter.CurrDir;
							cur.Node.Append (ref en, Sorter.Ascending, out SnoUnused, out suc);
							if (!suc) return null;
						}
					}
				}
				Expression<Func<User, bool>> pred=null;
				Func<User, bool> predc=null;
				ParameterExpression pexpr;
				if (_currFilter != null)
					pexpr=_currFilter.Parameters [0];
				else{
					if (curr_lambda_para==null)
						curr_lambda_para=Expression.Parameter (typeof(User), "d");
					pexpr=(ParameterExpression)curr_lambda_para;
				}
				GenSeqPredicates (cntx, lastItem, _keys, pexpr, out pred,out predc,out suc);
				if (!suc)
					return null;
				if (_currFilter != null) {
					if (pred != null) {
						pred = Expression.Lambda<Func<User, bool>> (
							Expression.AndAlso (pred.Body, _currFilter.Body),pexpr
						);
						Func<User, bool>tmp1=predc;
						predc = (d) => tmp1 (d) && _currFilter0 (d);
					} else {
						pred = _currFilter;
						predc = _currFilter0;
					}
				}

				if (pred != null) {
					if (en is IQueryable<User>)
						en = (en as IQueryable<User>).Where (pred);
					else
						en = en.Where (predc != null ? predc : predc);
				}	
				return en;
			}
		}
		public class QueryFromLastLoginDate : QueryProvider {
			/// <summary>
			/// Stores the key names later used by GenQuery for extra orderings and the paging
			/// predicates.
			/// </summary>
			public QueryFromLastLoginDate(string[] keys){
				_keys = keys;
			}
			public override QueryGenerator CreateCopy ()
			{
				return new QueryFromLastLoginDate(_keys){p=p,_keys=_keys};
			}
			/// <summary>
			/// Follows the same steps as the other providers in this region, with LastLoginDate as
			/// the primary sort column.
			/// </summary>
			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc){
				IEnumerable<User> en;
				IEnumerable<SortToken> coll;
				bool found;
				SortNode SnoUnused;
				suc = true;
				if (Sorter.Ascending) {
					if (Source is IQueryable<User>)
						en = from d in Source.AsQueryable () orderby d.LastLoginDate ascending select d;
					else
						en = from d in Source orderby d.LastLoginDate ascending select d;
				} else {
					if (Source is IQueryable<User>)
						en = from d in Source.AsQueryable () orderby d.LastLoginDate descending select d;
					else
						en = from d in Source orderby d.LastLoginDate descending select d;
				}
				if (Sorter.CurrThenBy != null) {
					Sorter.CurrThenBy.Node.UpdateQuery (ref en, out suc);
					if (!suc) return null;
				}

				if (_keys != null && _keys.Length > 0) {
					coll = Sorter.ThenBys.Where (d => _keys.Contains (d.Name));
					SortToken[] dup = Sorter.ForwardPath;
					foreach (SortToken cur in coll) {
						if (cur.IsEntityAccess || (cur.PrevBy != null && cur.PrevBy.IsEntityAccess))
							continue;
						found = false;
						foreach (SortToken d in dup) {
							if (d.Name == cur.Name) {
								found = true;
								break;
							}
						}
						if (!found) {
							cur.CurrDir = Sorter.CurrDir;
							cur.Node.Append (ref en, Sorter.Ascending, out SnoUnused, out suc);
							if (!suc) return null;
						}
					}
				}
				Expression<Func<User, bool>> pred=null;
				Func<User, bool> predc=null;
				ParameterExpression pexpr;
				if (_currFilter != null)
					pexpr=_currFilter.Parameters [0];
				else{
					if (curr_lambda_para==null)
						curr_lambda_para=Expression.Parameter (typeof(User), "d");
					pexpr=(ParameterExpression)curr_lambda_para;
				}
				GenSeqPredicates (cntx, lastItem, _keys, pexpr, out pred,out predc,out suc);
				if (!suc)
					return null;
				if (_currFilter != null) {
					if (pred != null) {
						pred = Expression.Lambda<Func<User, bool>> (
							Expression.AndAlso (pred.Body, _currFilter.Body),pexpr
						);
						Func<User, bool>tmp1=predc;
						predc = (d) => tmp1 (d) && _currFilter0 (d);
					} else {
						pred = _currFilter;
						predc = _currFilter0;
					}
				}

				if (pred != null) {
					if (en is IQueryable<User>)
						en = (en as IQueryable<User>).Where (pred);
					else
						en = en.Where (predc != null ? predc : predc);
				}	
				return en;
			}
		}
		public class QueryFromLastPasswordChangedDate : QueryProvider {
			/// <summary>
			/// Stores the key names later used by GenQuery for extra orderings and the paging
			/// predicates.
			/// </summary>
			public QueryFromLastPasswordChangedDate(string[] keys){
				_keys = keys;
			}
			public override QueryGenerator CreateCopy ()
			{
				return new QueryFromLastPasswordChangedDate(_keys){p=p,_keys=_keys};
			}
			/// <summary>
			/// Follows the same steps as the other providers in this region, with
			/// LastPasswordChangedDate as the primary sort column.
			/// </summary>
			public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc){
				IEnumerable<User> en;
				IEnumerable<SortToken> coll;
				bool found;
				SortNode SnoUnused;
				suc = true;
				if (Sorter.Ascending) {
					if (Source is IQueryable<User>)
						en = from d in Source.AsQueryable () orderby d.LastPasswordChangedDate ascending select d;
					else
						en = from d in Source orderby d.LastPasswordChangedDate ascending select d;
				} else {
					if (Source is IQueryable<User>)
						en = from d in Source.AsQueryable () orderby d.LastPasswordChangedDate descending select d;
					else
						en = from d in Source orderby d.LastPasswordChangedDate descending select d;
				}
				if (Sorter.CurrThenBy != null) {
					Sorter.CurrThenBy.Node.UpdateQuery (ref en, out suc);
					if (!suc) return null;
				}

				if (_keys != null && _keys.Length > 0) {
					coll = Sorter.ThenBys.Where (d => _keys.Contains (d.Name));
					SortToken[] dup = Sorter.ForwardPath;
					foreach (SortToken cur in coll) {
						if (cur.IsEntityAccess || (cur.PrevBy != null && cur.PrevBy.IsEntityAccess))
							continue;
						found = false;
						foreach (SortToken d in dup) {
							if (d.Name == cur.Name) {
								found = true;
								break;
							}
						}
						if (!found) {
							cur.CurrDir = Sorter.CurrDir;
							cur.Node.Append (ref en, Sorter.Ascending, out SnoUnused, out suc);
							if (!suc) return null;
						}
					}
				}
				Expression<Func<User, bool>> pred=null;
				Func<User, bool> predc=null;
				ParameterExpression pexpr;
				if (_currFilter != null)
					pexpr=_currFilter.Parameters [0];
				else{
					if (curr_lambda_para==null)
						curr_lambda_para=Expression.Parameter (typeof(User), "d");
					pexpr=(ParameterExpression)curr_lambda_para;
				}
				GenSeqPredicates (cntx, lastItem, _keys, pexpr, out pred,out predc,out suc);
				if (!suc)
					return null;
				if (_currFilter != null) {
					if (pred != null) {
						pred = Expression.Lambda<Func<User, bool>> (
							Expression.AndAlso (pred.Body, _currFilter.Body),pexpr
						);
						Func<User, bool>tmp1=predc;
						predc = (d) => tmp1 (d) && _currFilter0 (d);
					} else {
						pred = _currFilter;
						predc = _currFilter0;
					}
				}

				if (pred != null) {
					if (en is IQueryable<User>)
						en = (en as IQueryable<User>).Where (pred);
					else
						en = en.Where (predc != null ? predc : predc);
				}	
				return en;
			}
		}

	#endregion
	#region - Sorter Nodes -
		public partial class IDSort:SortNode{
			public IDSort(){}
			/// <summary>
			/// The flags describe how the sorted value is typed and wrapped; this node's own Append
			/// and ToSql never read them.
			/// </summary>
			public IDSort(bool nullable, bool wrapped, bool isnamed){
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed){
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			/// <summary>
			/// Returns a fresh node with default flags; none of the constructor flags are carried
			/// over.
			/// </summary>
			public override SortNode CreateNode ()
			{
				return new IDSort();
			}
			public override string Name {
				get {
					return "ID";
				}
			}
			public override string Property {
				get {
					return "ID";
				}
			}
			/// <summary>
			/// ID ends the sort path, so there is never a following node, and assignments are
			/// ignored.
			/// </summary>
			public override SortNode Next {
				get {
					return null;
				}
				set{
				}
			}

			/// <summary>
			/// Appends this node's ordering, then lets the reported node's CurrThenBy extend the
			/// chain. Since Append reports this node, the chain continues from IDSort's own
			/// CurrThenBy.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc){
				SortNode Snode;
				Append(ref Enum,out Snode,out Suc);
				if (Suc && Snode.CurrThenBy!=null)
					Snode.CurrThenBy.UpdateQuery (ref Enum,out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc){
				Append (ref Enum,null,out next, out Suc);
			}

			/// <summary>
			/// A null Asc falls back to the node's Ascending setting. For example, Asc = false
			/// gives a descending order even when Ascending is true.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				// Reuses the provider's shared parameter when one is set, so this lambda matches
				// others built over the same query.
				ParameterExpression pexpr = Provider.p==null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression<Func<T, string>> exp;
				// Without an Accessor, ID is read directly from the parameter. With one, ID is
				// read from the Accessor expression, which lets the sort reach a related entity
				// while still binding to pexpr.
				if (Provider.Accessor == null)
					exp = Expression.Lambda<Func<T, string>> (
						Expression.PropertyOrField(pexpr, "ID"),
						new ParameterExpression[]{ pexpr }
					) as Expression<Func<T, string>>;
				else
					exp = Expression.Lambda<Func<T, string>> (
						Expression.PropertyOrField(Provider.Accessor, "ID"),
						new ParameterExpression[]{ pexpr }
					) as Expression<Func<T, string>>;
				// The compiled delegate serves the in-memory branches; the expression is kept for
				// the IQueryable branches.
				Func<T, string> tmp=exp.Compile();
				// Ordered types are tested before their unordered bases, because an
				// IOrderedQueryable is also an IQueryable. An existing order gets ThenBy, so
				// earlier sort keys keep priority, and an unordered sequence starts a new OrderBy.
				if (Enum is IOrderedQueryable<T>){
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy (exp);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (exp);
				} else if (Enum is IQueryable<T>){
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy (exp);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (exp);
				} else if (Enum is IOrderedEnumerable<T>){
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy (tmp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (tmp);
				} else {
					if (asc)
						Enum = Enum.OrderBy (tmp);
					else
						Enum = Enum.OrderByDescending (tmp);
				}
			}
			/// <summary>
			/// Like the other Append overload, but the member access is built on the caller's
			/// expression cac and parameter p.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc){
				Suc = true;
				next = this;
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				// Storing p on the provider is a side effect: later Append calls without an
				// explicit parameter build their lambdas over this same parameter.
				Provider.p=p;
				Expression<Func<T, string>> exp=
					Expression.Lambda<Func<T, string>> (
						Expression.PropertyOrField(cac, "ID"),
						new ParameterExpression[]{ p }
					) as Expression<Func<T, string>>;
				Func<T, string> tmp = exp.Compile();
				if (Enum is IOrderedQueryable<T>) {
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy (exp);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (exp);
				} else if (Enum is IQueryable<T>) {
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy (exp);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (exp);
				} else if (Enum is IOrderedEnumerable<T>) {
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy (tmp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (tmp);
				} else {
					if (asc)
						Enum = Enum.OrderBy (tmp);
					else
						Enum = Enum.OrderByDescending (tmp);
				}
			}
			/// <summary>
			/// Writes one ORDER BY term using the node's Ascending setting; the Asc override used
			/// by Append does not apply here.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins){
				// Only the first term gets no separator. For example, with "A ASC" already present
				// and Ascending false, the text becomes "A ASC, <column> DESC".
				string coma = sqlexpr.OrderExpr.Length>0?", ":"";
				// Without an appended join path, the column is qualified by the mapped schema and
				// the Users table. Otherwise the current path prefix qualifies it.
				if (!sqlexpr.PathAppended) {
					sqlexpr.OrderExpr.Append (coma+rspecs.mapSchema("dbo") + rspecs._elq + "Users" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				} else {
					sqlexpr.OrderExpr.Append (coma+sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));	
				};
			}
		}
	#endregion
	}
}
