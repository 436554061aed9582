/*
 * Builds ordered and filtered UserAppMember queries, with one nested query provider per sortable
 * column or referenced set and a sort node for ApplicationID. Each provider's GenQuery starts from
 * the inherited Source and orders it, either by its own column or through the sorter's node chain.
 * It then adds secondary orderings, asks GenSeqPredicates for predicates built from the last item
 * and the key names, and ANDs these with any current filter. Queryable sources get expression
 * trees and plain enumerables get delegates. If any step reports failure, GenQuery returns null
 * with suc false, so callers must check suc first.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Security.Cryptography;
namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserAppMemberRepoBase:IJointSet
	{
		public partial class QueryFromLastStatusChange: QueryProvider
		{
			/// <summary>
			/// Stores the key names used later to pick extra then-by tokens and to build
			/// predicates; the array reference is kept as is, not copied.
			/// </summary>
			public QueryFromLastStatusChange(string[] keys)
			{
				_keys = keys;
			}
			/// <summary>
			/// In the initializer the left side names the new object's members and the right side
			/// names this instance's, so p and the same _keys array carry over to the copy.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromLastStatusChange(_keys)
				{
					p = p,
					_keys = _keys
				};
			}
			/// <summary>
			/// Orders Source by LastStatusChange in the sorter's direction, then adds secondary
			/// orderings and filters, stopping with null as soon as a step sets suc to false.
			/// </summary>
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<UserAppMember> ret;
				// Casting to IQueryable selects Queryable.OrderBy, so the ordering stays an
				// expression a query provider can translate; otherwise Enumerable.OrderBy sorts in
				// memory.
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).OrderBy(d => d.LastStatusChange);
					else ret = Source.OrderBy(d => d.LastStatusChange);
				}
				else
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).OrderByDescending(d => d.LastStatusChange);
					else ret = Source.OrderByDescending(d => d.LastStatusChange);
				}
				// An active then-by on the sorter refines the ordering before any key tokens are
				// added, and its failure aborts the whole query.
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref ret, out suc);
					if(!suc) return null;
				}
				// A null or empty _keys skips this block, and GenSeqPredicates then receives that
				// same null or empty key list.
				if(_keys != null && _keys.Length > 0)
				{
					// The query over Sorter.ThenBys is deferred, so it is evaluated as the loop
					// below walks it.
					IEnumerable<SortToken> st_sel = from t in Sorter.ThenBys where _keys.Contains(t.Name) select t;
					SortToken[] fPath = Sorter.ForwardPath;
					foreach(SortToken tok in st_sel)
					{
						// Tokens that are entity accesses, or that directly follow one, are not
						// appended here.
						if(tok.IsEntityAccess || (tok.PrevBy != null && tok.PrevBy.IsEntityAccess))continue;
						bool skip = false;
						// A token whose name is already on the forward path is skipped, so no
						// column is ordered twice; with keys A and B and A on the path, only B is
						// appended.
						foreach(SortToken ftok in fPath) if(ftok.Name == tok.Name) {skip = true;break;}
						if(!skip)
						{
							// The token takes the sorter's current direction first, so appended
							// keys sort the same way as the primary column.
							tok.CurrDir = Sorter.CurrDir;
							// The node that Append returns is not used in this provider.
							tok.Node.Append(ref ret, Sorter.Ascending, out SortNode dummy_node, out suc);
							if(!suc) return null;
						}
					}
				}
				Expression<Func<UserAppMember, bool>> pred_exp = null;
				Func<UserAppMember, bool> pred0 = null;
				Func<UserAppMember, bool> pred=null;
				// The parameter must be the one inside _currFilter because that filter's body is
				// reused below; without a filter, one parameter is created once and cached in
				// curr_lambda_para for later calls.
				ParameterExpression prmtr;
				if(_currFilter != null)
				prmtr = _currFilter.Parameters[0];
				else prmtr = curr_lambda_para??(curr_lambda_para = Expression.Parameter(typeof(UserAppMember), "d"));
				// Yields an expression predicate for queryable sequences and a matching delegate
				// for in-memory ones, derived from lastItem and the key names.
				GenSeqPredicates(cntx, lastItem, _keys, prmtr, out pred_exp, out pred0, out suc);
				if(!suc) return null;
				// With a current filter, both forms are ANDed with it, and sharing prmtr keeps the
				// merged lambda bound to a single parameter; if no sequence predicate came back,
				// the filter is used alone.
				if(_currFilter != null)
				{
					if(pred_exp != null)
					{
						pred_exp = Expression.Lambda<Func<UserAppMember, bool>>(Expression.AndAlso(pred_exp.Body, _currFilter.Body), prmtr);
						// pred is set only here, so in every other branch the Where below falls
						// back to pred0.
						pred = d => (pred0(d) && _currFilter0(d));
					}
					else
					{
						pred_exp = _currFilter;pred0 = _currFilter0;
					}
				}
				// With neither a sequence predicate nor a filter, the ordered query is returned
				// without a Where.
				if(pred_exp != null)
				{
					// Mirrors the ordering choice: the expression goes to queryable sequences and
					// the delegate to enumerables.
					if(ret is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)ret).Where(pred_exp);
					else ret = ret.Where(pred??pred0);
				}
				return ret;
			}
		}
		/// <summary>
		/// Follows the same steps as the LastStatusChange provider, but the primary ordering is by
		/// MemberStatus.
		/// </summary>
		public class QueryFromMemberStatus: QueryProvider
		{
			public QueryFromMemberStatus(string[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromMemberStatus(_keys)
				{
					p = p, 
					_keys = _keys
				};
			}
			/// <summary>
			/// MemberStatus is the primary key here; secondary ordering, predicate building and
			/// failure handling follow the same order as above.
			/// </summary>
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<UserAppMember> ret;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).OrderBy(d => d.MemberStatus);
					else ret = Source.OrderBy(d => d.MemberStatus);
				}
				else
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).OrderByDescending(d => d.MemberStatus);
					else ret = Source.OrderByDescending(d => d.MemberStatus);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref ret, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> st_sel = from t in Sorter.ThenBys where _keys.Contains(t.Name) select t;
					SortToken[] fPath = Sorter.ForwardPath;
					foreach(SortToken tok in st_sel)
					{
						// As before, entity-access tokens and tokens that follow them are left out
						// of the appended orderings.
						if(tok.IsEntityAccess || (tok.PrevBy != null && tok.PrevBy.IsEntityAccess))continue;
						bool skip = false;
						foreach(SortToken ftok in fPath) if(ftok.Name == tok.Name) {skip = true;break;}
						if(!skip)
						{
							tok.CurrDir = Sorter.CurrDir;
							tok.Node.Append(ref ret, Sorter.Ascending, out SortNode dummy_node, out suc);
							if(!suc) return null;
						}
					}
				}
				Expression<Func<UserAppMember, bool>> pred_exp = null;
				Func<UserAppMember, bool> pred0 = null;
				Func<UserAppMember, bool> pred=null;
				ParameterExpression prmtr;
				if(_currFilter != null)
				prmtr = _currFilter.Parameters[0];
				else prmtr = curr_lambda_para??(curr_lambda_para = Expression.Parameter(typeof(UserAppMember), "d"));
				// A false suc from predicate generation returns null before any filter is merged.
				GenSeqPredicates(cntx, lastItem, _keys, prmtr, out pred_exp, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					if(pred_exp != null)
					{
						pred_exp = Expression.Lambda<Func<UserAppMember, bool>>(Expression.AndAlso(pred_exp.Body, _currFilter.Body), prmtr);
						pred = d => (pred0(d) && _currFilter0(d));
					}
					else
					{
						pred_exp = _currFilter;pred0 = _currFilter0;
					}
				}
				if(pred_exp != null)
				{
					if(ret is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)ret).Where(pred_exp);
					else ret = ret.Where(pred??pred0);
				}
				return ret;
			}
		}
		/// <summary>
		/// The primary ordering is by SearchListing; key handling and filtering match the two
		/// providers above.
		/// </summary>
		public class QueryFromSearchListing: QueryProvider
		{
			public QueryFromSearchListing(string[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromSearchListing(_keys)
				{
					p = p, 
					_keys = _keys
				};
			}
			/// <summary>
			/// SearchListing sets the first ordering, and every later step can still end the query
			/// with null.
			/// </summary>
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<UserAppMember> ret;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).OrderBy(d => d.SearchListing);
					else ret = Source.OrderBy(d => d.SearchListing);
				}
				else
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).OrderByDescending(d => d.SearchListing);
					else ret = Source.OrderByDescending(d => d.SearchListing);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref ret, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> st_sel = from t in Sorter.ThenBys where _keys.Contains(t.Name) select t;
					SortToken[] fPath = Sorter.ForwardPath;
					foreach(SortToken tok in st_sel)
					{
						if(tok.IsEntityAccess || (tok.PrevBy != null && tok.PrevBy.IsEntityAccess))continue;
						bool skip = false;
						// This forward-path check keeps SearchListing-based queries from appending
						// a column that is already ordered.
						foreach(SortToken ftok in fPath) if(ftok.Name == tok.Name) {skip = true;break;}
						if(!skip)
						{
							tok.CurrDir = Sorter.CurrDir;
							tok.Node.Append(ref ret, Sorter.Ascending, out SortNode dummy_node, out suc);
							if(!suc) return null;
						}
					}
				}
				Expression<Func<UserAppMember, bool>> pred_exp = null;
				Func<UserAppMember, bool> pred0 = null;
				Func<UserAppMember, bool> pred=null;
				ParameterExpression prmtr;
				if(_currFilter != null)
				prmtr = _currFilter.Parameters[0];
				else prmtr = curr_lambda_para??(curr_lambda_para = Expression.Parameter(typeof(UserAppMember), "d"));
				GenSeqPredicates(cntx, lastItem, _keys, prmtr, out pred_exp, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					if(pred_exp != null)
					{
						// In the delegate form the sequence test is evaluated before the filter,
						// and && skips the filter when it is false.
						pred_exp = Expression.Lambda<Func<UserAppMember, bool>>(Expression.AndAlso(pred_exp.Body, _currFilter.Body), prmtr);
						pred = d => (pred0(d) && _currFilter0(d));
					}
					else
					{
						pred_exp = _currFilter;pred0 = _currFilter0;
					}
				}
				if(pred_exp != null)
				{
					if(ret is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)ret).Where(pred_exp);
					else ret = ret.Where(pred??pred0);
				}
				return ret;
			}
		}
		/// <summary>
		/// Provider for the referenced Application set: it takes SortToken keys and leaves all
		/// ordering to the sorter's node chain.
		/// </summary>
		public class QueryFromApplication_Ref: QueryProvider
		{
			/// <summary>
			/// A fixed identifier overrides the base and names the set this provider reads;
			/// ParentSetTypeID names its parent set.
			/// </summary>
			public override string SetTypeID
			{
				get{return "Application_SetDS";}
			}
			public override string ParentSetTypeID
			{
				get{return "UserAppMemberSetDS";}
			}
			public QueryFromApplication_Ref(SortToken[] keys)
			{
				_skeys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromApplication_Ref(_skeys)
				{
					p = p, 
					_skeys = _skeys
				};
			}
			/// <summary>
			/// Starts from an identity projection in either direction, because the direction is
			/// applied by Sorter.Node.Append and not by an OrderBy here.
			/// </summary>
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<UserAppMember> ret;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).Select(d => d);
					else ret = Source.Select(d => d);
				}
				else
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).Select(d => d);
					else ret = Source.Select(d => d);
				}
				// iter_node receives the node that Append ended on; that node's then-by, if any,
				// refines the ordering next.
				Sorter.Node.Append(ref ret, Sorter.Ascending, out SortNode iter_node, out suc);
				if(!suc) return null;
				if(iter_node != null && iter_node.CurrThenBy != null)
				{
					iter_node.CurrThenBy.UpdateQuery(ref ret, out suc);
					if(!suc) return null;
				}
				// Each supplied token is appended as given, with no entity-access or forward-path
				// check, and each call overwrites iter_node.
				if(_skeys != null && _skeys.Length > 0)foreach(SortToken tok in _skeys)
				{
					tok.Node.Append(ref ret, Sorter.Ascending, out iter_node, out suc);
					if(!suc) return null;
				}
				Expression<Func<UserAppMember, bool>> pred_exp = null;
				Func<UserAppMember, bool> pred0 = null;
				Func<UserAppMember, bool> pred=null;
				ParameterExpression prmtr;
				if(_currFilter != null)
				prmtr = _currFilter.Parameters[0];
				else prmtr = curr_lambda_para??(curr_lambda_para = Expression.Parameter(typeof(UserAppMember), "d"));
				// Token names are collected so GenSeqPredicates gets strings as in the column
				// providers; with no tokens it receives an empty array rather than null.
				List<string> pred_keys = new List<string>();
				if(_skeys != null && _skeys.Length > 0)foreach(SortToken tok in _skeys)
				{
					pred_keys.Add(tok.Name);
				}
				GenSeqPredicates(cntx, lastItem, pred_keys.ToArray(), prmtr, out pred_exp, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					if(pred_exp != null)
					{
						pred_exp = Expression.Lambda<Func<UserAppMember, bool>>(Expression.AndAlso(pred_exp.Body, _currFilter.Body), prmtr);
						pred = d => (pred0(d) && _currFilter0(d));
					}
					else
					{
						pred_exp = _currFilter;pred0 = _currFilter0;
					}
				}
				if(pred_exp != null)
				{
					if(ret is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)ret).Where(pred_exp);
					else ret = ret.Where(pred??pred0);
				}
				return ret;
			}
		}
		/// <summary>
		/// Same shape as the Application reference provider, with different set identifiers.
		/// </summary>
		public class QueryFromUserRef: QueryProvider
		{
			public override string SetTypeID
			{
				get{return "UserSetDS";}
			}
			public override string ParentSetTypeID
			{
				get{return "UserAppMemberSetDS";}
			}
			public QueryFromUserRef(SortToken[] keys)
			{
				_skeys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromUserRef(_skeys)
				{
					p = p, 
					_skeys = _skeys
				};
			}
			/// <summary>
			/// Ordering comes entirely from the sorter's node chain and the supplied tokens, then
			/// the predicates are applied as in the other providers.
			/// </summary>
			public override IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<UserAppMember> ret;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).Select(d => d);
					else ret = Source.Select(d => d);
				}
				else
				{
					if(Source is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)Source).Select(d => d);
					else ret = Source.Select(d => d);
				}
				Sorter.Node.Append(ref ret, Sorter.Ascending, out SortNode iter_node, out suc);
				if(!suc) return null;
				if(iter_node != null && iter_node.CurrThenBy != null)
				{
					iter_node.CurrThenBy.UpdateQuery(ref ret, out suc);
					if(!suc) return null;
				}
				if(_skeys != null && _skeys.Length > 0)foreach(SortToken tok in _skeys)
				{
					tok.Node.Append(ref ret, Sorter.Ascending, out iter_node, out suc);
					if(!suc) return null;
				}
				Expression<Func<UserAppMember, bool>> pred_exp = null;
				Func<UserAppMember, bool> pred0 = null;
				Func<UserAppMember, bool> pred=null;
				ParameterExpression prmtr;
				if(_currFilter != null)
				prmtr = _currFilter.Parameters[0];
				else prmtr = curr_lambda_para??(curr_lambda_para = Expression.Parameter(typeof(UserAppMember), "d"));
				// Only token names reach predicate generation; the tokens themselves were used for
				// ordering above.
				List<string> pred_keys = new List<string>();
				if(_skeys != null && _skeys.Length > 0)foreach(SortToken tok in _skeys)
				{
					pred_keys.Add(tok.Name);
				}
				GenSeqPredicates(cntx, lastItem, pred_keys.ToArray(), prmtr, out pred_exp, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					if(pred_exp != null)
					{
						pred_exp = Expression.Lambda<Func<UserAppMember, bool>>(Expression.AndAlso(pred_exp.Body, _currFilter.Body), prmtr);
						pred = d => (pred0(d) && _currFilter0(d));
					}
					else
					{
						pred_exp = _currFilter;pred0 = _currFilter0;
					}
				}
				if(pred_exp != null)
				{
					if(ret is IQueryable<UserAppMember>)
					ret = ((IQueryable<UserAppMember>)ret).Where(pred_exp);
					else ret = ret.Where(pred??pred0);
				}
				// The result may still be lazy, so ordering and filtering run only when it is
				// enumerated.
				return ret;
			}
		}
		public partial class ApplicationIDSort:SortNode
		{
			/// <summary>
			/// CreateNode returns this form, which leaves every flag at its default.
			/// </summary>
			public ApplicationIDSort()
			{
			}
			/// <summary>
			/// Copies the nullability, null-wrapping and item-naming flags onto the base node.
			/// </summary>
			public ApplicationIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			/// <summary>
			/// Sets the same flags as the three-flag constructor and also sets IsBool.
			/// </summary>
			public ApplicationIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			/// <summary>
			/// Returns a fresh default node, so flags set on this instance are not carried to it.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new ApplicationIDSort();
			}
			public override string Name
			{
				get{return "ApplicationID";}
			}
			public override string Property
			{
				get{return "ApplicationID";}
			}
			/// <summary>
			/// Always returns null and ignores assignments, so this node ends any chain it belongs
			/// to.
			/// </summary>
			public override SortNode Next
			{
				get{return null;}
				set{}
			}
			/// <summary>
			/// Appends this column to Enum, then lets the node Append ended on apply its own
			/// then-by, but only when Append reported success.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				Append(ref Enum, out node, out Suc);
				if(node.CurrThenBy != null && Suc)
				node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
		}
	}
}
