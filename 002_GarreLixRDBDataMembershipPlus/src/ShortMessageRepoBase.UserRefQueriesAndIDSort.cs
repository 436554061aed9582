/*
 * Builds sorted and filtered ShortMessage queries for four query providers, and defines the ID
 * sort node that can take part in them. Each GenQuery starts from Source and applies the main
 * Sorter node with its ThenBy chain, then every extra key in _skeys. It then filters by a
 * predicate that GenSeqPredicates builds from lastItem and the key names, ANDed with any current
 * filter. Expression forms are used while the sequence is still IQueryable, and compiled delegates
 * are used otherwise. IDSort adds ID as an OrderBy or ThenBy key in LINQ and writes the matching
 * ORDER BY term for SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class ShortMessageRepoBase
	{
		public partial class QueryFromShortMessageTypeRef : QueryProvider
		{
            /// <summary>
            /// Any failing sort or predicate step returns null at once, with suc false. Otherwise
            /// the ordered, filtered sequence is returned still deferred, since OrderBy and Where
            /// do not run until it is enumerated.
            /// </summary>
            public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<ShortMessage> enm;
				
				// The identity Select gives a fresh query over Source that stays IQueryable when
				// Source is one. Later steps test for that to pick expression-based operators over
				// delegates.
				enm = (Sorter.Ascending)
				  ? ((Source is IQueryable<ShortMessage>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d))
				  : ((Source is IQueryable<ShortMessage>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d));
				
				SortNode sorter;
				

				// The main sorter is appended first, so it becomes the primary key. sorter
				// receives the appended node, and that node's CurrThenBy chain is then added as
				// further keys.
				Sorter.Node.Append(ref enm, Sorter.Ascending, out sorter, out suc);
				if (!suc) return null;
				
				if (sorter != null && sorter.CurrThenBy != null)
				{
				  sorter.CurrThenBy.UpdateQuery(ref enm, out suc);
				  if (!suc) return null;
				}
				

							
				// Extra keys follow the main sort in array order. Each is passed Sorter.Ascending,
				// so for nodes like IDSort the main direction overrides their own.
				if (_skeys != null && _skeys.Length > 0)
				{
				  foreach (var key in _skeys)
				  {
				    key.Node.Append(ref enm, Sorter.Ascending, out sorter, out suc);
				    if (!suc) return null;
				  }
				}
				{
					Expression<Func<ShortMessage, bool>> predicates = null;
					Func<ShortMessage, bool> __pred = null;
      		  Func<ShortMessage, bool> pred0 = null;

					

					// The parameter must be the one the current filter's body uses, because both
					// bodies are joined with AndAlso below. A different parameter object would
					// leave the merged lambda referring to an unbound parameter. Without a filter,
					// one parameter is created and cached in curr_lambda_para for reuse.
					ParameterExpression p = (_currFilter != null) ? _currFilter.Parameters[0] :
					 (curr_lambda_para = curr_lambda_para ?? Expression.Parameter(typeof(ShortMessage), "d"));
				    List<string> anames = new List<string>();
				    // A null _skeys adds no key names, as the sort step above tolerates a null
				    // key array.
				    if (_skeys != null)
				    foreach (var key in _skeys)
				        anames.Add(key.Name);


					// Produces an expression form and a delegate form, predicates and pred0, from
					// lastItem and the sort key names, over parameter p.
					GenSeqPredicates(cntx, lastItem, anames.ToArray(), p, out predicates, out pred0, out suc);

					if (!suc) return null;

					// With both a sequence predicate and a current filter, both forms are ANDed.
					// With only the filter, it is used alone. With no filter, the sequence
					// predicate stands as it is.
					if (_currFilter != null)
					{
					  if (predicates != null)
					  {
					  	  var merged = Expression.AndAlso(predicates.Body, _currFilter.Body);

      					  predicates = Expression.Lambda<Func<ShortMessage, bool>>(merged, new ParameterExpression[] { p });
      					  
      					  // The delegate mirrors the merged expression and short-circuits, so
      					  // _currFilter0 runs only on items that pred0 accepts.
      					  __pred = d => { return pred0(d) && _currFilter0(d); };
					  }
					  else
					  {
					    predicates = _currFilter;
					    pred0 = _currFilter0;
					  }
					}

				    // When predicates is null, no Where is added at all. A queryable takes the
				    // expression so its provider can translate it. An in-memory sequence takes
				    // __pred after a merge, and pred0 otherwise.
				    if (predicates != null)
				    {
				        if (enm is IQueryable<ShortMessage>)
				            enm = (enm as IQueryable<ShortMessage>).Where(predicates);
				        else
				            enm = enm.Where((__pred != null) ? __pred : pred0);
				    }
				
				
				    return enm;
				

				}
				
				
			}
		}
	}
	
	
	public abstract partial class ShortMessageRepoBase
	{
		/// <summary>
		/// Runs the same GenQuery pipeline, for a provider whose set type string is UserGroupSetDS
		/// under the parent ShortMessageSetDS.
		/// </summary>
		public class QueryFromUserGroupRef : QueryProvider
		{
		 override public string SetTypeID { get { return "UserGroupSetDS"; } }
         override public string ParentSetTypeID { get { return "ShortMessageSetDS"; } }
         

		  /// <summary>
		  /// The key array is stored as given, and null is allowed, since GenQuery checks _skeys
		  /// for null before using it.
		  /// </summary>
		  public QueryFromUserGroupRef(SortToken[] keys)
		  {
		    _skeys = keys;
		  }

		  /// <summary>
		  /// The copy shares this instance's SortToken array and its parameter expression p,
		  /// because both are reference assignments and nothing is cloned.
		  /// </summary>
		  public override QueryGenerator CreateCopy()
		  {
		    return new QueryFromUserGroupRef(this._skeys)
		    {
		      p = this.p,
		      _skeys = this._skeys
		    };
		  }
			/// <summary>
			/// The steps and their order match QueryFromShortMessageTypeRef.GenQuery: main sort,
			/// its ThenBy chain, extra keys, then merged predicates. Any failing step returns null.
			/// </summary>
			public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<ShortMessage> enm;
				
				enm = (Sorter.Ascending)
				  ? ((Source is IQueryable<ShortMessage>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d))
				  : ((Source is IQueryable<ShortMessage>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d));
				
				SortNode sorter;
				

				Sorter.Node.Append(ref enm, Sorter.Ascending, out sorter, out suc);
				if (!suc) return null;
				
				if (sorter != null && sorter.CurrThenBy != null)
				{
				  sorter.CurrThenBy.UpdateQuery(ref enm, out suc);
				  if (!suc) return null;
				}
				

							
				if (_skeys != null && _skeys.Length > 0)
				{
				  foreach (var key in _skeys)
				  {
				    key.Node.Append(ref enm, Sorter.Ascending, out sorter, out suc);
				    if (!suc) return null;
				  }
				}
				{
					Expression<Func<ShortMessage, bool>> predicates = null;
					Func<ShortMessage, bool> __pred = null;
      		  Func<ShortMessage, bool> pred0 = null;

					

					// Taken from the current filter when there is one, so that the merged bodies
					// share a single parameter.
					ParameterExpression p = (_currFilter != null) ? _currFilter.Parameters[0] :
					 (curr_lambda_para = curr_lambda_para ?? Expression.Parameter(typeof(ShortMessage), "d"));
				    List<string> anames = new List<string>();
				    if (_skeys != null)
				    foreach (var key in _skeys)
				        anames.Add(key.Name);


					GenSeqPredicates(cntx, lastItem, anames.ToArray(), p, out predicates, out pred0, out suc);

					if (!suc) return null;

					if (_currFilter != null)
					{
					  if (predicates != null)
					  {
					  	  var merged = Expression.AndAlso(predicates.Body, _currFilter.Body);

      					  predicates = Expression.Lambda<Func<ShortMessage, bool>>(merged, new ParameterExpression[] { p });
      					  
      					  // Built only when both forms exist; the Where below falls back to pred0
      					  // when this stays null.
      					  __pred = d => { return pred0(d) && _currFilter0(d); };
					  }
					  else
					  {
					    predicates = _currFilter;
					    pred0 = _currFilter0;
					  }
					}

				    if (predicates != null)
				    {
				        if (enm is IQueryable<ShortMessage>)
				            enm = (enm as IQueryable<ShortMessage>).Where(predicates);
				        else
				            enm = enm.Where((__pred != null) ? __pred : pred0);
				    }
				
				
				    return enm;
				

				}
				
				
			}
		}
	}
	
	
	public abstract partial class ShortMessageRepoBase
	{
		/// <summary>
		/// Provider reporting UserSetDS under ShortMessageSetDS. Apart from the class name, it
		/// matches QueryFromUser_ToID in its set strings and in how it builds queries.
		/// </summary>
		public class QueryFromUser_FromID : QueryProvider
		{
		 override public string SetTypeID { get { return "UserSetDS"; } }
         override public string ParentSetTypeID { get { return "ShortMessageSetDS"; } }
         

		  public QueryFromUser_FromID(SortToken[] keys)
		  {
		    _skeys = keys;
		  }

		  /// <summary>
		  /// The copy shares the key array and p with the original instance.
		  /// </summary>
		  public override QueryGenerator CreateCopy()
		  {
		    return new QueryFromUser_FromID(this._skeys)
		    {
		      p = this.p,
		      _skeys = this._skeys
		    };
		  }
			/// <summary>
			/// Same pipeline as the providers above: sort, extra keys, then the sequence predicate
			/// merged with any current filter.
			/// </summary>
			public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<ShortMessage> enm;
				
				enm = (Sorter.Ascending)
				  ? ((Source is IQueryable<ShortMessage>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d))
				  : ((Source is IQueryable<ShortMessage>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d));
				
				SortNode sorter;
				

				Sorter.Node.Append(ref enm, Sorter.Ascending, out sorter, out suc);
				if (!suc) return null;
				
				if (sorter != null && sorter.CurrThenBy != null)
				{
				  sorter.CurrThenBy.UpdateQuery(ref enm, out suc);
				  if (!suc) return null;
				}
				

							
				if (_skeys != null && _skeys.Length > 0)
				{
				  foreach (var key in _skeys)
				  {
				    key.Node.Append(ref enm, Sorter.Ascending, out sorter, out suc);
				    if (!suc) return null;
				  }
				}
				{
					Expression<Func<ShortMessage, bool>> predicates = null;
					Func<ShortMessage, bool> __pred = null;
      		  Func<ShortMessage, bool> pred0 = null;

					

					ParameterExpression p = (_currFilter != null) ? _currFilter.Parameters[0] :
					 (curr_lambda_para = curr_lambda_para ?? Expression.Parameter(typeof(ShortMessage), "d"));
				    List<string> anames = new List<string>();
				    if (_skeys != null)
				    foreach (var key in _skeys)
				        anames.Add(key.Name);


					// suc false here makes GenQuery return null without applying a filter.
					GenSeqPredicates(cntx, lastItem, anames.ToArray(), p, out predicates, out pred0, out suc);

					if (!suc) return null;

					if (_currFilter != null)
					{
					  if (predicates != null)
					  {
					  	  var merged = Expression.AndAlso(predicates.Body, _currFilter.Body);

      					  predicates = Expression.Lambda<Func<ShortMessage, bool>>(merged, new ParameterExpression[] { p });
      					  
      					  __pred = d => { return pred0(d) && _currFilter0(d); };
					  }
					  else
					  {
					    predicates = _currFilter;
					    pred0 = _currFilter0;
					  }
					}

				    if (predicates != null)
				    {
				        if (enm is IQueryable<ShortMessage>)
				            enm = (enm as IQueryable<ShortMessage>).Where(predicates);
				        else
				            enm = enm.Where((__pred != null) ? __pred : pred0);
				    }
				
				
				    return enm;
				

				}
				
				
			}
		}
	}
	
	
	public abstract partial class ShortMessageRepoBase
	{
		/// <summary>
		/// Matches QueryFromUser_FromID apart from the class name, with the same set type strings
		/// and the same query steps.
		/// </summary>
		public class QueryFromUser_ToID : QueryProvider
		{
		 override public string SetTypeID { get { return "UserSetDS"; } }
         override public string ParentSetTypeID { get { return "ShortMessageSetDS"; } }
         

		  public QueryFromUser_ToID(SortToken[] keys)
		  {
		    _skeys = keys;
		  }

		  public override QueryGenerator CreateCopy()
		  {
		    return new QueryFromUser_ToID(this._skeys)
		    {
		      p = this.p,
		      _skeys = this._skeys
		    };
		  }
			/// <summary>
			/// Same pipeline as QueryFromUser_FromID.GenQuery.
			/// </summary>
			public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<ShortMessage> enm;
				
				enm = (Sorter.Ascending)
				  ? ((Source is IQueryable<ShortMessage>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d))
				  : ((Source is IQueryable<ShortMessage>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d));
				
				SortNode sorter;
				

				Sorter.Node.Append(ref enm, Sorter.Ascending, out sorter, out suc);
				if (!suc) return null;
				
				if (sorter != null && sorter.CurrThenBy != null)
				{
				  sorter.CurrThenBy.UpdateQuery(ref enm, out suc);
				  if (!suc) return null;
				}
				

							
				if (_skeys != null && _skeys.Length > 0)
				{
				  foreach (var key in _skeys)
				  {
				    key.Node.Append(ref enm, Sorter.Ascending, out sorter, out suc);
				    if (!suc) return null;
				  }
				}
				{
					Expression<Func<ShortMessage, bool>> predicates = null;
					Func<ShortMessage, bool> __pred = null;
      		  Func<ShortMessage, bool> pred0 = null;

					

					ParameterExpression p = (_currFilter != null) ? _currFilter.Parameters[0] :
					 (curr_lambda_para = curr_lambda_para ?? Expression.Parameter(typeof(ShortMessage), "d"));
				    List<string> anames = new List<string>();
				    if (_skeys != null)
				    foreach (var key in _skeys)
				        anames.Add(key.Name);


					GenSeqPredicates(cntx, lastItem, anames.ToArray(), p, out predicates, out pred0, out suc);

					if (!suc) return null;

					if (_currFilter != null)
					{
					  if (predicates != null)
					  {
					  	  var merged = Expression.AndAlso(predicates.Body, _currFilter.Body);

      					  predicates = Expression.Lambda<Func<ShortMessage, bool>>(merged, new ParameterExpression[] { p });
      					  
      					  // pred0 is captured by the lambda and is not reassigned afterwards, so
      					  // the delegate tests the sequence predicate built above.
      					  __pred = d => { return pred0(d) && _currFilter0(d); };
					  }
					  else
					  {
					    predicates = _currFilter;
					    pred0 = _currFilter0;
					  }
					}

				    if (predicates != null)
				    {
				        if (enm is IQueryable<ShortMessage>)
				            enm = (enm as IQueryable<ShortMessage>).Where(predicates);
				        else
				            enm = enm.Where((__pred != null) ? __pred : pred0);
				    }
				
				
				    return enm;
				

				}
				
				
			}
		}
	}
	
	public abstract partial class ShortMessageRepoBase
	{
		
		public partial class IDSort : SortNode
		{	
		
		  /// <summary>
		  /// CreateNode uses the parameterless form. The other constructors set the nullable,
		  /// wrapped, bool and named flags kept on the base node.
		  /// </summary>
		  public IDSort(){ }

		  public IDSort(bool nullable, bool wrapped, bool isnamed)
		  { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }

		  public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
		  { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

		  public override SortNode CreateNode() { return new IDSort(); }
		  public override string Name { get { return "ID"; } }
		  public override string Property { get { return "ID"; } }
			
		  /// <summary>
		  /// Next is always null and assignments to it are ignored, so ID ends any Next chain.
		  /// Chaining goes only through CurrThenBy.
		  /// </summary>
		  public override SortNode Next
		  {
		    get
		    {
		      return null;
		    }
		    set
		    {
		      
		    }
		  }

		  /// <summary>
		  /// Appends ID in this node's own direction, since a null Asc is passed. The appended node
		  /// is this node, so recursing into its CurrThenBy applies the whole ThenBy chain in
		  /// order.
		  /// </summary>
		  public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
		  {
		    SortNode next;
		    Append(ref Enum, out next, out Suc);
		    if (next.CurrThenBy != null && Suc)
		        next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
		  }

		  public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
		  {
		    Append(ref Enum, null, out next, out Suc);
		  }

		  /// <summary>
		  /// Asc, when given, overrides this.Ascending. The key reads ID from the parameter, or
		  /// from Provider.Accessor when one is set. It reuses Provider.p if present, so the key
		  /// lambda shares a parameter with other expressions built over it.
		  /// </summary>
		  public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
		  {
		    Suc = true;
		    next = this;
		    bool asc = Asc.HasValue ? Asc.Value : this.Ascending;

		    Expression<Func<T, string>> expr;
		    ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
		    var property = Provider.Accessor == null ?
		          Expression.PropertyOrField(p, "ID") :
		          Expression.PropertyOrField(Provider.Accessor, "ID");
		    // The lambda is cast to a string-keyed expression and also compiled, so both the
		    // queryable and the in-memory branches below have a key selector.
		    expr = Expression.Lambda(property, new ParameterExpression[] { p })
		       as Expression<Func<T, string>>;
		    Func<T, string> func = expr.Compile();

		    // Test order matters: an ordered queryable is also an IQueryable, so it is checked
		    // first to get ThenBy, which keeps earlier keys. A plain queryable or a plain
		    // enumerable starts a new ordering with OrderBy. Example: after OrderBy on another
		    // key, a descending ID append becomes ThenByDescending(ID).
		    if (Enum is IOrderedQueryable<T>)
		    {
		        if (asc)
		        Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
		    else
		        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
		    }
		    else if (Enum is IQueryable<T>)
		    {
		        if (asc)
		        Enum = (Enum as IQueryable<T>).OrderBy(expr);
		    else
		        Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
		    }
		    else if (Enum is IOrderedEnumerable<T>)
		    {
		        if (asc)
		        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(func);
		    else
		        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(func);
		    }
		    else
		    {
		        if (asc)
		        Enum = Enum.OrderBy(func);
		    else
		        Enum = Enum.OrderByDescending(func);
		    }
		  }

		  /// <summary>
		  /// For an ID reached through a nested path, cac is the access expression over p. Storing
		  /// p in Provider.p makes later calls of the other Append overload build their lambdas
		  /// over this same parameter.
		  /// </summary>
		  public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
		  {

		    Suc = true;
		    next = this;
		    bool asc = Asc.HasValue ? Asc.Value : this.Ascending;
		    Provider.p = p;
		    Expression<Func<T, string>> expr = Expression.Lambda(Expression.PropertyOrField(cac, "ID"),
		        new ParameterExpression[] { p })
		       as Expression<Func<T, string>>;
		    // Compiled for the enumerable branches, while expr serves the queryable branches.
		    Func<T, string> func = expr.Compile();

		    // Chooses between ThenBy and OrderBy the same way as the overload above, with the
		    // ordered queryable checked before the plain queryable.
		    if (Enum is IOrderedQueryable<T>)
		    {
		        if (asc)
		        Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
		    else
		        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
		    }
		    else if (Enum is IQueryable<T>)
		    {
		        if (asc)
		        Enum = (Enum as IQueryable<T>).OrderBy(expr);
		    else
		        Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
		    }
		    else if (Enum is IOrderedEnumerable<T>)
		    {
		        if (asc)
		        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(func);
		    else
		        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(func);
		    }
		    else
		    {

		        if (asc)
		        Enum = Enum.OrderBy(func);
		    else
		        Enum = Enum.OrderByDescending(func);

		    }

		  }

		  /// <summary>
		  /// Writes the SQL counterpart of this sort into sqlexpr.OrderExpr. Unlike Append, it has
		  /// no direction argument and uses only this.Ascending.
		  /// </summary>
		  public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		  {
		    // A comma separator is added only when earlier ORDER BY terms exist. Example: with one
		    // term already present and descending order, the text appended is a comma, the
		    // qualified ID column and DESC.
		    String delim = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
		    
		    // Without an appended join path, the column is qualified by the mapped dbo schema and
		    // the ShortMessages table, with each name wrapped in the repository's quote strings
		    // _elq and _erq. With a path, sqlexpr.CurrentPath is used as the prefix instead.
		    if (!sqlexpr.PathAppended)
		      sqlexpr.OrderExpr.Append(delim + rspecs.mapSchema("dbo") +  rspecs._elq + ("ShortMessages") + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
		      else
		      sqlexpr.OrderExpr.Append(delim + sqlexpr.CurrentPath +  rspecs._elq + "ID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
		  }
		}
	}
}
