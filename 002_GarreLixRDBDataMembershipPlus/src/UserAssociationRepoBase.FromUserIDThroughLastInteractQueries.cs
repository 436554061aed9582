using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Runtime.Caching;
using 
#if NET40
  System.Collections.Concurrent
#else
  System.Threading
#endif
    ;
using GarreLix.RDB;
#pragma warning disable 1591

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Refer to MembershipPlus.UserAssociations for more details.
	/// </summary>
	public abstract partial class UserAssociationRepoBase: IJointSet
	{
		#region queries
		public class QueryFromFromUserID: QueryProvider
		{
			public QueryFromFromUserID(String[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new Data.MembershipPlus.UserAssociationRepoBase.QueryFromFromUserID(_keys){p = this.p, _keys = _keys};
			}
			public override IEnumerable<Data.MembershipPlus.UserAssociation> GenQuery(CallContext cntx, Data.MembershipPlus.UserAssociation lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<Data.MembershipPlus.UserAssociation> source;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderBy(d => d.FromUserID);
					else
						source = Source.OrderBy(d => d.FromUserID);
				}
				else
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderByDescending(d => d.FromUserID);
					else
						source = Source.OrderByDescending(d => d.FromUserID);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<Data.MembershipPlus.UserAssociation>(ref source, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> sts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] ets = Sorter.ForwardPath;
					foreach(SortToken st in sts)
					{
						if(st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool inPath = false;
						foreach(SortToken ft in ets)
							if(ft.Name == st.Name)
							{
								inPath = true;
								break;
							}
						if(inPath) continue;
						st.CurrDir = Sorter.CurrDir;
						st.Node.Append<Data.MembershipPlus.UserAssociation>(ref source, Sorter.Ascending, out _, out suc);
						if(!suc) return null;
					}
				}
				Expression<Func<Data.MembershipPlus.UserAssociation, bool>> liftP = null;
				Func<Data.MembershipPlus.UserAssociation, bool> pred0 = null;
				Func<Data.MembershipPlus.UserAssociation, bool> comp = null;
				ParameterExpression para = _currFilter != null? _currFilter.Parameters[0]: (curr_lambda_para ??= Expression.Parameter(typeof(Data.MembershipPlus.UserAssociation), "d"));
				GenSeqPredicates(cntx, lastItem, _keys, para, out liftP, out pred0, out suc);
				if(!suc) 
					return null;
				if(_currFilter != null)
				{
					if(liftP != null)
					{
						liftP = Expression.Lambda<Func<Data.MembershipPlus.UserAssociation, bool>>(
							Expression.AndAlso(liftP.Body, _currFilter.Body), para
							);
						comp = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						liftP = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(liftP != null)
				{
					if(source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)source).Where(liftP);
					else
						source = source.Where(comp ?? pred0);
				}
				return source;
			}
		}
		public class QueryFromToUserID: QueryProvider
		{
			public QueryFromToUserID(String[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new Data.MembershipPlus.UserAssociationRepoBase.QueryFromToUserID(_keys){p = this.p, _keys = _keys};
			}
			public override IEnumerable<Data.MembershipPlus.UserAssociation> GenQuery(CallContext cntx, Data.MembershipPlus.UserAssociation lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<Data.MembershipPlus.UserAssociation> source;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderBy(d => d.ToUserID);
					else
						source = Source.OrderBy(d => d.ToUserID);
				}
				else
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderByDescending(d => d.ToUserID);
					else
						source = Source.OrderByDescending(d => d.ToUserID);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<Data.MembershipPlus.UserAssociation>(ref source, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> sts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] ets = Sorter.ForwardPath;
					foreach(SortToken st in sts)
					{
						if(st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool inPath = false;
						foreach(SortToken ft in ets)
							if(ft.Name == st.Name)
							{
								inPath = true;
								break;
							}
						if(inPath) continue;
						st.CurrDir = Sorter.CurrDir;
						st.Node.Append<Data.MembershipPlus.UserAssociation>(ref source, Sorter.Ascending, out _, out suc);
						if(!suc) return null;
					}
				}
				Expression<Func<Data.MembershipPlus.UserAssociation, bool>> liftP = null;
				Func<Data.MembershipPlus.UserAssociation, bool> pred0 = null;
				Func<Data.MembershipPlus.UserAssociation, bool> comp = null;
				ParameterExpression para = _currFilter != null? _currFilter.Parameters[0]: (curr_lambda_para ??= Expression.Parameter(typeof(Data.MembershipPlus.UserAssociation), "d"));
				GenSeqPredicates(cntx, lastItem, _keys, para, out liftP, out pred0, out suc);
				if(!suc) 
					return null;
				if(_currFilter != null)
				{
					if(liftP != null)
					{
						liftP = Expression.Lambda<Func<Data.MembershipPlus.UserAssociation, bool>>(
							Expression.AndAlso(liftP.Body, _currFilter.Body), para
							);
						comp = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						liftP = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(liftP != null)
				{
					if(source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)source).Where(liftP);
					else
						source = source.Where(comp ?? pred0);
				}
				return source;
			}
		}
		public class QueryFromTypeID: QueryProvider
		{
			public QueryFromTypeID(String[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new Data.MembershipPlus.UserAssociationRepoBase.QueryFromTypeID(_keys){p = this.p, _keys = _keys};
			}
			public override IEnumerable<Data.MembershipPlus.UserAssociation> GenQuery(CallContext cntx, Data.MembershipPlus.UserAssociation lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<Data.MembershipPlus.UserAssociation> source;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderBy(d => d.TypeID);
					else
						source = Source.OrderBy(d => d.TypeID);
				}
				else
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderByDescending(d => d.TypeID);
					else
						source = Source.OrderByDescending(d => d.TypeID);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<Data.MembershipPlus.UserAssociation>(ref source, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> sts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] ets = Sorter.ForwardPath;
					foreach(SortToken st in sts)
					{
						if(st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool inPath = false;
						foreach(SortToken ft in ets)
							if(ft.Name == st.Name)
							{
								inPath = true;
								break;
							}
						if(inPath) continue;
						st.CurrDir = Sorter.CurrDir;
						st.Node.Append<Data.MembershipPlus.UserAssociation>(ref source, Sorter.Ascending, out _, out suc);
						if(!suc) return null;
					}
				}
				Expression<Func<Data.MembershipPlus.UserAssociation, bool>> liftP = null;
				Func<Data.MembershipPlus.UserAssociation, bool> pred0 = null;
				Func<Data.MembershipPlus.UserAssociation, bool> comp = null;
				ParameterExpression para = _currFilter != null? _currFilter.Parameters[0]: (curr_lambda_para ??= Expression.Parameter(typeof(Data.MembershipPlus.UserAssociation), "d"));
				GenSeqPredicates(cntx, lastItem, _keys, para, out liftP, out pred0, out suc);
				if(!suc) 
					return null;
				if(_currFilter != null)
				{
					if(liftP != null)
					{
						liftP = Expression.Lambda<Func<Data.MembershipPlus.UserAssociation, bool>>(
							Expression.AndAlso(liftP.Body, _currFilter.Body), para
							);
						comp = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						liftP = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(liftP != null)
				{
					if(source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)source).Where(liftP);
					else
						source = source.Where(comp ?? pred0);
				}
				return source;
			}
		}
		public partial class QueryFromCreateDate: QueryProvider
		{
			public QueryFromCreateDate(String[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new Data.MembershipPlus.UserAssociationRepoBase.QueryFromCreateDate(_keys){p = this.p, _keys = _keys};
			}
			public override IEnumerable<Data.MembershipPlus.UserAssociation> GenQuery(CallContext cntx, Data.MembershipPlus.UserAssociation lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<Data.MembershipPlus.UserAssociation> source;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderBy(d => d.CreateDate);
					else
						source = Source.OrderBy(d => d.CreateDate);
				}
				else
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderByDescending(d => d.CreateDate);
					else
						source = Source.OrderByDescending(d => d.CreateDate);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<Data.MembershipPlus.UserAssociation>(ref source, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> sts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] ets = Sorter.ForwardPath;
					foreach(SortToken st in sts)
					{
						if(st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool inPath = false;
						foreach(SortToken ft in ets)
							if(ft.Name == st.Name)
							{
								inPath = true;
								break;
							}
						if(inPath) continue;
						st.CurrDir = Sorter.CurrDir;
						st.Node.Append<Data.MembershipPlus.UserAssociation>(ref source, Sorter.Ascending, out _, out suc);
						if(!suc) return null;
					}
				}
				Expression<Func<Data.MembershipPlus.UserAssociation, bool>> liftP = null;
				Func<Data.MembershipPlus.UserAssociation, bool> pred0 = null;
				Func<Data.MembershipPlus.UserAssociation, bool> comp = null;
				ParameterExpression para = _currFilter != null? _currFilter.Parameters[0]: (curr_lambda_para ??= Expression.Parameter(typeof(Data.MembershipPlus.UserAssociation), "d"));
				GenSeqPredicates(cntx, lastItem, _keys, para, out liftP, out pred0, out suc);
				if(!suc) 
					return null;
				if(_currFilter != null)
				{
					if(liftP != null)
					{
						liftP = Expression.Lambda<Func<Data.MembershipPlus.UserAssociation, bool>>(
							Expression.AndAlso(liftP.Body, _currFilter.Body), para
							);
						comp = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						liftP = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(liftP != null)
				{
					if(source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)source).Where(liftP);
					else
						source = source.Where(comp ?? pred0);
				}
				return source;
			}
		}
		public class QueryFromAssocCount: QueryProvider
		{
			public QueryFromAssocCount(String[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new Data.MembershipPlus.UserAssociationRepoBase.QueryFromAssocCount(_keys){p = this.p, _keys = _keys};
			}
			public override IEnumerable<Data.MembershipPlus.UserAssociation> GenQuery(CallContext cntx, Data.MembershipPlus.UserAssociation lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<Data.MembershipPlus.UserAssociation> source;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderBy(d => d.AssocCount);
					else
						source = Source.OrderBy(d => d.AssocCount);
				}
				else
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderByDescending(d => d.AssocCount);
					else
						source = Source.OrderByDescending(d => d.AssocCount);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<Data.MembershipPlus.UserAssociation>(ref source, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> sts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] ets = Sorter.ForwardPath;
					foreach(SortToken st in sts)
					{
						if(st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool inPath = false;
						foreach(SortToken ft in ets)
							if(ft.Name == st.Name)
							{
								inPath = true;
								break;
							}
						if(inPath) continue;
						st.CurrDir = Sorter.CurrDir;
						st.Node.Append<Data.MembershipPlus.UserAssociation>(ref source, Sorter.Ascending, out _, out suc);
						if(!suc) return null;
					}
				}
				Expression<Func<Data.MembershipPlus.UserAssociation, bool>> liftP = null;
				Func<Data.MembershipPlus.UserAssociation, bool> pred0 = null;
				Func<Data.MembershipPlus.UserAssociation, bool> comp = null;
				ParameterExpression para = _currFilter != null? _currFilter.Parameters[0]: (curr_lambda_para ??= Expression.Parameter(typeof(Data.MembershipPlus.UserAssociation), "d"));
				GenSeqPredicates(cntx, lastItem, _keys, para, out liftP, out pred0, out suc);
				if(!suc) 
					return null;
				if(_currFilter != null)
				{
					if(liftP != null)
					{
						liftP = Expression.Lambda<Func<Data.MembershipPlus.UserAssociation, bool>>(
							Expression.AndAlso(liftP.Body, _currFilter.Body), para
							);
						comp = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						liftP = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(liftP != null)
				{
					if(source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)source).Where(liftP);
					else
						source = source.Where(comp ?? pred0);
				}
				return source;
			}
		}
		public class QueryFromInteractCount: QueryProvider
		{
			public QueryFromInteractCount(String[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new Data.MembershipPlus.UserAssociationRepoBase.QueryFromInteractCount(_keys){p = this.p, _keys = _keys};
			}
			public override IEnumerable<Data.MembershipPlus.UserAssociation> GenQuery(CallContext cntx, Data.MembershipPlus.UserAssociation lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<Data.MembershipPlus.UserAssociation> source;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderBy(d => d.InteractCount);
					else
						source = Source.OrderBy(d => d.InteractCount);
				}
				else
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderByDescending(d => d.InteractCount);
					else
						source = Source.OrderByDescending(d => d.InteractCount);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<Data.MembershipPlus.UserAssociation>(ref source, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> sts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] ets = Sorter.ForwardPath;
					foreach(SortToken st in sts)
					{
						if(st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool inPath = false;
						foreach(SortToken ft in ets)
							if(ft.Name == st.Name)
							{
								inPath = true;
								break;
							}
						if(inPath) continue;
						st.CurrDir = Sorter.CurrDir;
						st.Node.Append<Data.MembershipPlus.UserAssociation>(ref source, Sorter.Ascending, out _, out suc);
						if(!suc) return null;
					}
				}
				Expression<Func<Data.MembershipPlus.UserAssociation, bool>> liftP = null;
				Func<Data.MembershipPlus.UserAssociation, bool> pred0 = null;
				Func<Data.MembershipPlus.UserAssociation, bool> comp = null;
				ParameterExpression para = _currFilter != null? _currFilter.Parameters[0]: (curr_lambda_para ??= Expression.Parameter(typeof(Data.MembershipPlus.UserAssociation), "d"));
				GenSeqPredicates(cntx, lastItem, _keys, para, out liftP, out pred0, out suc);
				if(!suc) 
					return null;
				if(_currFilter != null)
				{
					if(liftP != null)
					{
						liftP = Expression.Lambda<Func<Data.MembershipPlus.UserAssociation, bool>>(
							Expression.AndAlso(liftP.Body, _currFilter.Body), para
							);
						comp = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						liftP = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(liftP != null)
				{
					if(source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)source).Where(liftP);
					else
						source = source.Where(comp ?? pred0);
				}
				return source;
			}
		}
		public class QueryFromLastAssoc: QueryProvider
		{
			public QueryFromLastAssoc(String[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new Data.MembershipPlus.UserAssociationRepoBase.QueryFromLastAssoc(_keys){p = this.p, _keys = _keys};
			}
			public override IEnumerable<Data.MembershipPlus.UserAssociation> GenQuery(CallContext cntx, Data.MembershipPlus.UserAssociation lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<Data.MembershipPlus.UserAssociation> source;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderBy(d => d.LastAssoc);
					else
						source = Source.OrderBy(d => d.LastAssoc);
				}
				else
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderByDescending(d => d.LastAssoc);
					else
						source = Source.OrderByDescending(d => d.LastAssoc);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<Data.MembershipPlus.UserAssociation>(ref source, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> sts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] ets = Sorter.ForwardPath;
					foreach(SortToken st in sts)
					{
						if(st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool inPath = false;
						foreach(SortToken ft in ets)
							if(ft.Name == st.Name)
							{
								inPath = true;
								break;
							}
						if(inPath) continue;
						st.CurrDir = Sorter.CurrDir;
						st.Node.Append<Data.MembershipPlus.UserAssociation>(ref source, Sorter.Ascending, out _, out suc);
						if(!suc) return null;
					}
				}
				Expression<Func<Data.MembershipPlus.UserAssociation, bool>> liftP = null;
				Func<Data.MembershipPlus.UserAssociation, bool> pred0 = null;
				Func<Data.MembershipPlus.UserAssociation, bool> comp = null;
				ParameterExpression para = _currFilter != null? _currFilter.Parameters[0]: (curr_lambda_para ??= Expression.Parameter(typeof(Data.MembershipPlus.UserAssociation), "d"));
				GenSeqPredicates(cntx, lastItem, _keys, para, out liftP, out pred0, out suc);
				if(!suc) 
					return null;
				if(_currFilter != null)
				{
					if(liftP != null)
					{
						liftP = Expression.Lambda<Func<Data.MembershipPlus.UserAssociation, bool>>(
							Expression.AndAlso(liftP.Body, _currFilter.Body), para
							);
						comp = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						liftP = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(liftP != null)
				{
					if(source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)source).Where(liftP);
					else
						source = source.Where(comp ?? pred0);
				}
				return source;
			}
		}
		public class QueryFromLastInteract: QueryProvider
		{
			public QueryFromLastInteract(String[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new Data.MembershipPlus.UserAssociationRepoBase.QueryFromLastInteract(_keys){p = this.p, _keys = _keys};
			}
			public override IEnumerable<Data.MembershipPlus.UserAssociation> GenQuery(CallContext cntx, Data.MembershipPlus.UserAssociation lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<Data.MembershipPlus.UserAssociation> source;
				if(Sorter.Ascending)
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderBy(d => d.LastInteract);
					else
						source = Source.OrderBy(d => d.LastInteract);
				}
				else
				{
					if(Source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)Source).OrderByDescending(d => d.LastInteract);
					else
						source = Source.OrderByDescending(d => d.LastInteract);
				}
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<Data.MembershipPlus.UserAssociation>(ref source, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken> sts = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] ets = Sorter.ForwardPath;
					foreach(SortToken st in sts)
					{
						if(st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool inPath = false;
						foreach(SortToken ft in ets)
							if(ft.Name == st.Name)
							{
								inPath = true;
								break;
							}
						if(inPath) continue;
						st.CurrDir = Sorter.CurrDir;
						st.Node.Append<Data.MembershipPlus.UserAssociation>(ref source, Sorter.Ascending, out _, out suc);
						if(!suc) return null;
					}
				}
				Expression<Func<Data.MembershipPlus.UserAssociation, bool>> liftP = null;
				Func<Data.MembershipPlus.UserAssociation, bool> pred0 = null;
				Func<Data.MembershipPlus.UserAssociation, bool> comp = null;
				ParameterExpression para = _currFilter != null? _currFilter.Parameters[0]: (curr_lambda_para ??= Expression.Parameter(typeof(Data.MembershipPlus.UserAssociation), "d"));
				GenSeqPredicates(cntx, lastItem, _keys, para, out liftP, out pred0, out suc);
				if(!suc) 
					return null;
				if(_currFilter != null)
				{
					if(liftP != null)
					{
						liftP = Expression.Lambda<Func<Data.MembershipPlus.UserAssociation, bool>>(
							Expression.AndAlso(liftP.Body, _currFilter.Body), para
							);
						comp = (d) => pred0(d) && _currFilter0(d);
					}
					else
					{
						liftP = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(liftP != null)
				{
					if(source is IQueryable<Data.MembershipPlus.UserAssociation>)
						source = ((IQueryable<Data.MembershipPlus.UserAssociation>)source).Where(liftP);
					else
						source = source.Where(comp ?? pred0);
				}
				return source;
			}
		}
		public partial class QueryFromVotes: QueryProvider
		{
			public QueryFromVotes(String[] keys)
			{
				_keys = keys;
			}
			public override QueryGenerator CreateCopy()
			{
				return new Data.MembershipPlus.UserAssociationRepoBase.QueryFromVotes(_keys){p = this.p, _keys = _keys};
			}
		}
		#endregion
	}}
