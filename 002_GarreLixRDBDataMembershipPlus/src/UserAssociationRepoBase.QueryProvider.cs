/*
 * Keeps a process-wide cache, for the UserAssociation query providers, from filter node to its
 * built predicate, and sets the current filter from it. InitQuery outputs the node as a lambda
 * over a parameter named d, compiles it, and stores expression, text form and delegate. Later
 * calls with an equal node reuse that entry unless refresh is set.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserAssociationRepoBase : IJointSet
	{
		public abstract partial class QueryProvider : QueryProviderBase
		{
			/// <summary>
			/// Key used for a null filter, since a Dictionary key cannot be null.
			/// </summary>
			private static IExpressionNode _nullExprKey = new UserAssociationFilter();
			/// <summary>
			/// Static, so shared by every provider instance, and InitQuery locks it. Entry slots
			/// are: 0 expression, 1 FilterExprCode, 2 compiled delegate.
			/// </summary>
			protected static System.Collections.Generic.Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates = new System.Collections.Generic.Dictionary<IExpressionNode, System.Collections.ArrayList>();
			protected static System.Collections.Generic.Dictionary<string, System.Collections.ArrayList> SeqFilters = new System.Collections.Generic.Dictionary<string, System.Collections.ArrayList>();
			/// <summary>
			/// Sets the current filter from pexpr, reusing the cached build unless refresh is true.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				LocalFilterExpr = pexpr;
				System.Linq.Expressions.ParameterExpression parameter;
				System.Collections.ArrayList alist;
				IExpressionNode _pexpr = (pexpr == null) ? _nullExprKey : (IExpressionNode)(pexpr);
				lock (Predicates)
				if (refresh || !Predicates.TryGetValue(_pexpr, out alist))
				{
					alist = new System.Collections.ArrayList();
					System.Linq.Expressions.Expression<System.Func<UserAssociation, bool>> pred = null;
					if (pexpr != null)
					{
						parameter = System.Linq.Expressions.Expression.Parameter(typeof(UserAssociation), "d");
						System.Linq.Expressions.Expression aexpr = pexpr.Output(parameter, out FilterExprCode);
						pred = System.Linq.Expressions.Expression.Lambda<System.Func<UserAssociation, bool>>(aexpr, new System.Linq.Expressions.ParameterExpression[] { parameter });
					}
					else
						pred = null;
					_currFilter = pred;
					_currFilter0 = (_currFilter == null) ? null : (System.Func<UserAssociation, bool>)(_currFilter.Compile());
					alist.Add(_currFilter);
					alist.Add(FilterExprCode);
					alist.Add(_currFilter0);
					// Reaching here without refresh means the key was missing, so Add is used;
					// with refresh an existing entry is replaced.
					if (!refresh || !Predicates.ContainsKey(_pexpr))
						Predicates.Add(_pexpr, alist);
					else
						Predicates[_pexpr] = alist;
				}
				else
				{
					_currFilter = alist[0] as System.Linq.Expressions.Expression<System.Func<UserAssociation, bool>>;
					FilterExprCode = alist[1] as string;
					_currFilter0 = alist[2] as System.Func<UserAssociation, bool>;
				}
				CurrFilterExpr = pexpr;
			}
		}
	}
}
