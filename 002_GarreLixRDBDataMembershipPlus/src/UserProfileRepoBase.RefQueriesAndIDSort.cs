/*
 * Builds LINQ queries over UserProfile entities reached from a referenced Application_,
 * UserProfileType or User set, and supplies sort nodes that order them by ID and by PropName. Each
 * GenQuery starts from Source and applies the provider's Sorter chain, then each extra sort key.
 * It then filters with a predicate that GenSeqPredicates makes from lastItem, joined to any
 * current filter. Sort nodes work on IQueryable sources by adding expression trees, and on
 * in-memory sequences by using compiled delegates, and they hand on to the next node through
 * CurrThenBy. IDSort also writes its ORDER BY term for SQL and lists the sort nodes that may
 * follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Runtime.Caching;
namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserProfileRepoBase: IJointSet
	{		
        public partial class QueryFromApplication_Ref : UserProfileRepoBase.QueryProvider
        {
			/// <summary>
			/// Set-type tag of the referenced Application_ set; ParentSetTypeID names the
			/// UserProfile set that GenQuery yields.
			/// </summary>
			public override string SetTypeID																{get{return "Application_SetDS";}}
			public override string ParentSetTypeID														{get{return "UserProfileSetDS";}}
			/// <summary>
			/// Keeps the extra sort keys. GenQuery orders by each one after the main Sorter and
			/// passes their names to the lastItem predicate; a null array is allowed, because both
			/// loops over it check for null.
			/// </summary>
			public QueryFromApplication_Ref(SortToken[] keys) 												{_skeys = keys;}
		    public override QueryGenerator CreateCopy()
            {
			    // The copy gets the same key array and lambda parameter p by reference, not
			    // clones, so a later change to an element of the array is seen by both instances.
			    return new UserProfileRepoBase.QueryFromApplication_Ref(_skeys){p = p, _skeys = _skeys};
            }
            /// <summary>
            /// Returns null with suc false as soon as any sort or predicate step fails. Otherwise
            /// it returns a deferred sequence that is sorted first and then filtered.
            /// </summary>
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
				IEnumerable<UserProfile> Enum;
                SortNode next;
                SortToken sk;
                Expression<Func<UserProfile, bool>> npf;
				Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> predf;
                ParameterExpression p;
                List<string> sl;
                SortToken sk0;
                
				Func<UserProfile, bool> predAnd = null;

                suc = true;
                // The direction test makes no difference here: both branches apply the same
                // identity Select, and every sort step below starts from that projection, whether
                // Source is queryable or in memory.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserProfile>)
                    {
                        Enum = (Source as IQueryable<UserProfile>).Select(d => d);
						
                    }
                    else
                    {
                        Enum = Source.Select(d => d);
						
                    }
					
                }
				else {
					if(Source is IQueryable<UserProfile>)
					{
                         Enum = (Source as IQueryable<UserProfile>).Select(d => d);
					}
					else 
					{
					     Enum = Source.Select(d => d);
					}
				}
                // The main sort goes first. Append reports in next the node it stopped at, and
                // that node's CurrThenBy chain adds the secondary orderings after it.
                Sorter.Node.Append<UserProfile> (ref Enum, Sorter.Ascending, out next, out suc);
                if (!suc) return null;
                if (next != null && next.CurrThenBy != null)
                {
                    next.CurrThenBy.UpdateQuery<UserProfile> (ref Enum, out suc);
					if(!suc) return null;
                }
				// Extra keys come after the whole main chain and always use the Sorter direction.
				// With nodes such as IDSort below, each one becomes a ThenBy tie-breaker on the
				// already ordered sequence.
				if (_skeys != null && _skeys.Length> 0) {
                    foreach (var pkey in _skeys)
                    {
                        sk = pkey;
                        sk.Node.Append<UserProfile> (ref Enum, Sorter.Ascending, out next, out suc);
						if(!suc) return null;
                    }
				}
                npf = null;
				pred0 = null;
                predf = null;
				// The predicate must use the same ParameterExpression as _currFilter, because
				// their bodies are joined by AndAlso into one lambda below. Without a filter, one
				// parameter named d is created once, kept in curr_lambda_para and reused.
				if(_currFilter != null) p = _currFilter.Parameters[0];
				else 
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d");
					p = curr_lambda_para;
				}
                // Key names are collected in key order, matching the order in which the keys were
                // appended as sorts.
                sl = new List<string>();
                // Like the guarded loop above, a null _skeys adds no key names.
                if (_skeys != null)
                foreach (var pkey in _skeys)
                {
                    sk0 = pkey;
                    sl.Add(sk0.Name);
                }
                // GenSeqPredicates returns the lastItem condition in two forms: npf as an
                // expression for queryables and pred0 as a delegate for in-memory sequences. npf
                // may come back null, and the branches below handle that case.
                GenSeqPredicates(cntx, lastItem, sl.ToArray(), p, out npf, out pred0, out suc);
                if(!suc) return null;
				if(_currFilter != null)
				{
					if(npf != null)
					{
						// Both conditions must hold. For example, if npf were d => d.ID > 5 and
						// the filter were d => d.TypeID == 2, the result is d => d.ID > 5 &&
						// d.TypeID == 2. This is valid only because both bodies refer to the same
						// p.
						npf = Expression.Lambda<Func<UserProfile, bool>>(Expression.AndAlso(npf.Body, _currFilter.Body), p);
						// The delegate form reads pred0 and _currFilter0 when it is called, not
						// when it is made. predAnd is a local, so it is built at most once per
						// GenQuery call.
						predf = predAnd ?? (predAnd = d => pred0(d) && _currFilter0(d));
					}
					else 
					{
					    // With no lastItem condition, the current filter stands alone in both its
					    // expression and delegate forms.
					    npf = _currFilter;
					    pred0 = _currFilter0;
					}
				}
				
                // A queryable takes the expression so its provider can translate it. An in-memory
                // sequence takes the combined delegate when one was built, and pred0 otherwise.
                // With no condition and no filter, the sorted sequence is returned unfiltered.
                if(npf != null) {
					if(Enum is IQueryable<UserProfile>)
						Enum = (Enum as IQueryable<UserProfile>).Where(npf);
					else 
						Enum = Enum.Where(predf != null ? predf : pred0);
				}
				return Enum;
			}
        }
		
        /// <summary>
        /// Runs the same query steps as QueryFromApplication_Ref, for UserProfiles reached from a
        /// UserProfileType set.
        /// </summary>
        public class QueryFromUserProfileTypeRef : UserProfileRepoBase.QueryProvider
        {
			public override string SetTypeID																{get{return "UserProfileTypeSetDS";}}
			public override string ParentSetTypeID														{get{return "UserProfileSetDS";}}
			public QueryFromUserProfileTypeRef(SortToken[] keys) 												{_skeys = keys;}
		    public override QueryGenerator CreateCopy()
            {
			    return new UserProfileRepoBase.QueryFromUserProfileTypeRef(_skeys){p = p, _skeys = _skeys};
            }
            /// <summary>
            /// Sorts, then extra keys, then the lastItem predicate joined to _currFilter, in the
            /// same order and with the same null-on-failure rule as above.
            /// </summary>
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
				IEnumerable<UserProfile> Enum;
                SortNode next;
                SortToken sk;
                Expression<Func<UserProfile, bool>> npf;
				Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> predf;
                ParameterExpression p;
                List<string> sl;
                SortToken sk0;
                
				Func<UserProfile, bool> predAnd = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserProfile>)
                    {
                        Enum = (Source as IQueryable<UserProfile>).Select(d => d);
						
                    }
                    else
                    {
                        Enum = Source.Select(d => d);
						
                    }
					
                }
				else {
					if(Source is IQueryable<UserProfile>)
					{
                         Enum = (Source as IQueryable<UserProfile>).Select(d => d);
					}
					else 
					{
					     Enum = Source.Select(d => d);
					}
				}
                Sorter.Node.Append<UserProfile> (ref Enum, Sorter.Ascending, out next, out suc);
                if (!suc) return null;
                if (next != null && next.CurrThenBy != null)
                {
                    next.CurrThenBy.UpdateQuery<UserProfile> (ref Enum, out suc);
					if(!suc) return null;
                }
				if (_skeys != null && _skeys.Length> 0) {
                    foreach (var pkey in _skeys)
                    {
                        sk = pkey;
                        sk.Node.Append<UserProfile> (ref Enum, Sorter.Ascending, out next, out suc);
						if(!suc) return null;
                    }
				}
                npf = null;
				pred0 = null;
                predf = null;
				if(_currFilter != null) p = _currFilter.Parameters[0];
				else 
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d");
					p = curr_lambda_para;
				}
                sl = new List<string>();
                if (_skeys != null)
                foreach (var pkey in _skeys)
                {
                    sk0 = pkey;
                    sl.Add(sk0.Name);
                }
                GenSeqPredicates(cntx, lastItem, sl.ToArray(), p, out npf, out pred0, out suc);
                if(!suc) return null;
				if(_currFilter != null)
				{
					if(npf != null)
					{
						npf = Expression.Lambda<Func<UserProfile, bool>>(Expression.AndAlso(npf.Body, _currFilter.Body), p);
						predf = predAnd ?? (predAnd = d => pred0(d) && _currFilter0(d));
					}
					else 
					{
					    npf = _currFilter;
					    pred0 = _currFilter0;
					}
				}
				
                if(npf != null) {
					if(Enum is IQueryable<UserProfile>)
						Enum = (Enum as IQueryable<UserProfile>).Where(npf);
					else 
						Enum = Enum.Where(predf != null ? predf : pred0);
				}
				return Enum;
			}

        }
		
        /// <summary>
        /// Runs the same query steps again, for UserProfiles reached from a User set.
        /// </summary>
        public class QueryFromUserRef : UserProfileRepoBase.QueryProvider
        {
			public override string SetTypeID																{get{return "UserSetDS";}}
			public override string ParentSetTypeID														{get{return "UserProfileSetDS";}}
			public QueryFromUserRef(SortToken[] keys) 															{_skeys = keys;}
		    public override QueryGenerator CreateCopy()
            {
			    return new UserProfileRepoBase.QueryFromUserRef(_skeys){p = p, _skeys = _skeys};
            }
            /// <summary>
            /// Returns null with suc false on the first failed sort or predicate step, as in the
            /// other two providers.
            /// </summary>
            public override IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc)
            {
				IEnumerable<UserProfile> Enum;
                SortNode next;
                SortToken sk;
                Expression<Func<UserProfile, bool>> npf;
				Func<UserProfile, bool> pred0 = null;
                Func<UserProfile, bool> predf;
                ParameterExpression p;
                List<string> sl;
                SortToken sk0;
                
				Func<UserProfile, bool> predAnd = null;

                suc = true;
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<UserProfile>)
                    {
                        Enum = (Source as IQueryable<UserProfile>).Select(d => d);
						
                    }
                    else
                    {
                        Enum = Source.Select(d => d);
						
                    }
					
                }
				else {
					if(Source is IQueryable<UserProfile>)
					{
                         Enum = (Source as IQueryable<UserProfile>).Select(d => d);
					}
					else 
					{
					     Enum = Source.Select(d => d);
					}
				}
                Sorter.Node.Append<UserProfile> (ref Enum, Sorter.Ascending, out next, out suc);
                if (!suc) return null;
                if (next != null && next.CurrThenBy != null)
                {
                    next.CurrThenBy.UpdateQuery<UserProfile> (ref Enum, out suc);
					if(!suc) return null;
                }
				if (_skeys != null && _skeys.Length> 0) {
                    foreach (var pkey in _skeys)
                    {
                        sk = pkey;
                        sk.Node.Append<UserProfile> (ref Enum, Sorter.Ascending, out next, out suc);
						if(!suc) return null;
                    }
				}
                npf = null;
				pred0 = null;
                predf = null;
				if(_currFilter != null) p = _currFilter.Parameters[0];
				else 
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserProfile), "d");
					p = curr_lambda_para;
				}
                sl = new List<string>();
                if (_skeys != null)
                foreach (var pkey in _skeys)
                {
                    sk0 = pkey;
                    sl.Add(sk0.Name);
                }
                GenSeqPredicates(cntx, lastItem, sl.ToArray(), p, out npf, out pred0, out suc);
                if(!suc) return null;
				if(_currFilter != null)
				{
					if(npf != null)
					{
						npf = Expression.Lambda<Func<UserProfile, bool>>(Expression.AndAlso(npf.Body, _currFilter.Body), p);
						predf = predAnd ?? (predAnd = d => pred0(d) && _currFilter0(d));
					}
					else 
					{
					    npf = _currFilter;
					    pred0 = _currFilter0;
					}
				}
				
                if(npf != null) {
					if(Enum is IQueryable<UserProfile>)
						Enum = (Enum as IQueryable<UserProfile>).Where(npf);
					else 
						Enum = Enum.Where(predf != null ? predf : pred0);
				}
				return Enum;
			}

		}
		
        /// <summary>
        /// Sort node that orders UserProfile items by their long ID column, either as an
        /// expression, as a compiled delegate, or as SQL ORDER BY text.
        /// </summary>
        public class IDSort : SortNode
        {
			public IDSort()																								{}
            public IDSort(bool nullable, bool wrapped, bool isnamed)													{IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;}
            public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)										{IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;}
            public override SortNode CreateNode()																		{return new UserProfileRepoBase.IDSort();}
            public override string Name																					{get{return "ID";}}
            public override string Property																				{get{return "ID";}}
			/// <summary>
			/// This node ends its own chain: Next is always null and assigning it does nothing. Any
			/// further orderings come only through CurrThenBy.
			/// </summary>
			public override SortNode Next																				{get{return null;} set{}}
            /// <summary>
            /// Applies this node in its own direction, then recurses into CurrThenBy so the whole
            /// chain is applied in order. A failed step stops the recursion.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next; 
				Append<T>(ref Enum, out next, out Suc);
				if(next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			/// <summary>
			/// An empty Nullable&lt;bool&gt; means no override, so the overload below falls back to
			/// the node's own Ascending.
			/// </summary>
			public override void Append<T> (ref IEnumerable<T> Enum, out SortNode next, out bool Suc)					{Append<T>(ref Enum, new Nullable<bool>(), out next, out Suc);}
            public override void Append<T> (ref IEnumerable<T> Enum, Nullable<bool> Asc, out SortNode next, out bool Suc)			
            {
				Suc = true;
				next = this;
				var assc = Asc != null ? (bool)Asc : Ascending;
                // Reuses the provider's parameter so this key and any filter share one lambda
                // parameter. When Provider.Accessor is set, ID is read through that accessor
                // expression rather than from the item itself.
                var s = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                var e = Provider.Accessor == null ? Expression.Lambda(Expression.PropertyOrField(s, "ID")  , s) as Expression<Func<T, long>>
                                  : Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"), s) as Expression<Func<T, long>>;
                // The compiled delegate is used only by the in-memory branches; queryables receive
                // the expression so their provider can translate it.
                var dv = e.Compile();
                // IOrderedQueryable is tested before IQueryable, and IOrderedEnumerable before a
                // plain sequence, because an ordered source needs ThenBy to keep its earlier keys;
                // OrderBy would replace them. For example, a query already ordered by PropName
                // keeps PropName as its first key and uses ID only to break ties.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (assc)
                    	Enum = (Enum as IOrderedQueryable<T>).ThenBy(e);
                    else
                    	Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(e);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (assc)
                    	Enum = (Enum as IQueryable<T>).OrderBy(e);
					else 
                    	Enum = (Enum as IQueryable<T>).OrderByDescending(e);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if (assc)
                    	Enum = (Enum as IOrderedEnumerable<T>).ThenBy(dv);
					else 
                    	Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(dv);
                }
                else 
                {                            
                    if(assc)
                    	Enum = Enum.OrderBy(dv);
					else
                    	Enum = Enum.OrderByDescending(dv);
                }
            }
			/// <summary>
			/// Overload for callers that supply both the lambda parameter and the expression
			/// reaching the entity. It stores p in Provider.p, so later Append calls without a
			/// parameter build their lambdas on this same one.
			/// </summary>
			public override void Append<T> (ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Nullable<bool> Asc, out SortNode next, out bool Suc)			
            {
				Suc = true;
				next = this;
				var assc = Asc != null ? (bool)Asc : Ascending;
                Provider.p = p;
                // cac is expected to be written in terms of p, since the lambda reads ID from cac
                // and binds only p.
                var e = Expression.Lambda(
					Expression.PropertyOrField(cac, "ID")
					, p) as Expression<Func<T, long>>;
                var dv = e.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (assc)
                    	Enum = (Enum as IOrderedQueryable<T>).ThenBy(e);
                    else
                    	Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(e);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (assc)
                    	Enum = (Enum as IQueryable<T>).OrderBy(e);
					else 
                    	Enum = (Enum as IQueryable<T>).OrderByDescending(e);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if (assc)
                    	Enum = (Enum as IOrderedEnumerable<T>).ThenBy(dv);
					else 
                    	Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(dv);
                }
                else 
                {                            
                    if(assc)
                    	Enum = Enum.OrderBy(dv);
					else
                    	Enum = Enum.OrderByDescending(dv);
                }
            }
			/// <summary>
			/// Appends this node's ORDER BY term using the node's Ascending, since no direction is
			/// passed in. For example, with quote strings [ and ], PathAppended true and one term
			/// already present, it appends ", " then CurrentPath followed by [ID] ASC.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
                var pre = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Without a path, the column is qualified by the mapped dbo schema and the quoted
                // UserProfiles table.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(pre + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfiles"+ rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(pre + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));

			}
            /// <summary>
            /// Fills _thenBys with the sort nodes offered after ID: the other seven UserProfile
            /// columns first, then the three reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> nodes = new List<SortNode>(new SortNode[]{new PropNameSort(false,false,false,false),new LastAccessTimeSort(true,true,false,false),new LastUpdateTimeSort(true,true,false,false),new ValueMimeTypeSort(true,false,false,false),new ApplicationIDSort(false,false,false,false),new TypeIDSort(false,false,false,false),new UserIDSort(true,false,false,false)});                
                nodes.AddRange(new SortNode[] {new Application_RefSort(false,false,false),new UserProfileTypeRefSort(false,false,false),new UserRefSort(true,false,false)});
                // Inside a nested chain, every offered node is marked as not top. The first
                // CurrTableSortBase among the previous node's options is then added, so the chain
                // can come back to the current table; only one such node is taken.
                if (!IsTopChain)
                {
                    foreach (var cnode in nodes)
                    {
                        cnode.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (var pnode in PrevBy.ThenBys)
                        {
                            SortNode cnode = pnode;
                            if (cnode is CurrTableSortBase)
                            {
                                nodes.Add(cnode);
                                break;
                            }
                        }
                    }
                }
                _thenBys = nodes.ToArray();
            }

        }
		
        public partial class PropNameSort : SortNode
        {
			public PropNameSort()																								{}
            public PropNameSort(bool nullable, bool wrapped, bool isnamed)													{IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed;}
            public PropNameSort(bool nullable, bool wrapped, bool isbool, bool isnamed)										{IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed;}
            /// <summary>
            /// Follows the same pattern as IDSort, keyed on the string PropName column.
            /// </summary>
            public override SortNode CreateNode()																		{return new UserProfileRepoBase.PropNameSort();}
            public override string Name																					{get{return "PropName";}}
            public override string Property																				{get{return "PropName";}}
			/// <summary>
			/// PropName also ends its own chain: Next reads null and ignores writes, so further
			/// orderings come only through CurrThenBy.
			/// </summary>
			public override SortNode Next																				{get{return null;} set{}}
            /// <summary>
            /// Applies this key, then the CurrThenBy chain, stopping when a step fails.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next; 
				Append<T>(ref Enum, out next, out Suc);
				if(next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			public override void Append<T> (ref IEnumerable<T> Enum, out SortNode next, out bool Suc)					{Append<T>(ref Enum, new Nullable<bool>(), out next, out Suc);}
            public override void Append<T> (ref IEnumerable<T> Enum, Nullable<bool> Asc, out SortNode next, out bool Suc)			
            {
				Suc = true;
				next = this;
				var assc = Asc != null ? (bool)Asc : Ascending;
                var s = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                // The lambda is typed Func<T, string> because PropName is a string column;
                // otherwise it is built as in IDSort, on the provider's parameter or accessor.
                var e = Provider.Accessor == null ? Expression.Lambda(Expression.PropertyOrField(s, "PropName")  , s) as Expression<Func<T, string>>
                                  : Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "PropName"), s) as Expression<Func<T, string>>;
                var dv = e.Compile();
                // Same ordering rule as IDSort: ThenBy on an already ordered source so earlier
                // keys are kept, and OrderBy otherwise.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (assc)
                    	Enum = (Enum as IOrderedQueryable<T>).ThenBy(e);
                    else
                    	Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(e);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (assc)
                    	Enum = (Enum as IQueryable<T>).OrderBy(e);
					else 
                    	Enum = (Enum as IQueryable<T>).OrderByDescending(e);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if (assc)
                    	Enum = (Enum as IOrderedEnumerable<T>).ThenBy(dv);
					else 
                    	Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(dv);
                }
                else 
                {                            
                    if(assc)
                    	Enum = Enum.OrderBy(dv);
					else
                    	Enum = Enum.OrderByDescending(dv);
                }
            }

        }
    }
}
