/*
 * Builds the filtering and ordering used to read MemberNotification records, both as LINQ queries
 * over an IQueryable or in-memory source and as SQL text. InitGlobalFilter sets a static filter
 * that applies only to recorded items. InitQuery combines the caller's filter with that global
 * filter into a lambda and a compiled delegate, and caches them per expression node in the static
 * Predicates dictionary. InitGlobalFilter empties that cache, but an instance keeps its
 * _currFilter until it calls InitQuery again. Each QueryFrom* subclass orders by one column, adds
 * then-by keys named in _keys, and ANDs the sequence predicates from GenSeqPredicates with the
 * current filter; RepoSqlQuery produces the matching SQL.
 */
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
  public abstract partial class MemberNotificationRepoBase : IJointSet
  {
    /// <summary>
    /// Provided a series of lambda expression, each lambda expression takes a MemberNotification object as its single argument.
    ///   This provider mixes differenct predicates together in a query generating process.
    ///   Works as a state machine, but stateless and the state is passed in the command repository arguments and results
    /// </summary>
    public abstract partial class QueryProvider : MemberNotificationRepoBase.QueryProviderBase
    {
      /// <summary>
      /// Dictionary key used when InitQuery gets a null filter, because Dictionary rejects null
      /// keys. It is one shared instance, so every null-filter call reads and writes the same cache
      /// entry.
      /// </summary>
      private static IExpressionNode _nullExprKey = new MemberNotificationFilter();
      /// <summary>
      /// Filter cache shared by all instances and keyed by expression node. Each value holds, in
      /// this order, the combined lambda, the filter code text and the compiled delegate, as
      /// InitQuery writes and reads them. Every access in this class is made under
      /// lock(Predicates).
      /// </summary>
      protected static System.Collections.Generic.Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates
                                        = new System.Collections.Generic.Dictionary<IExpressionNode, System.Collections.ArrayList>();
      // Seq predicate maps tree structure sort tokens to seq lambda expression's node path in the name, the key of the map is the node path
      protected static System.Collections.Generic.Dictionary<string, System.Collections.ArrayList> SeqFilters
                  = new System.Collections.Generic.Dictionary<string, System.Collections.ArrayList>();
      /// <summary>
      /// Static filter set by InitGlobalFilter; later calls AND more conditions onto its body and
      /// reuse its parameter. InitQuery applies it only to items whose IsRecorded is true.
      /// </summary>
      protected static System.Linq.Expressions.Expression<System.Func<MemberNotification, bool>> BuildinFilter = null;
      /// <summary>
      /// Compiled form of BuildinFilter; it is reassigned whenever BuildinFilter is.
      /// </summary>
      protected static System.Func<MemberNotification, bool> BuildinFilter0 = null;

      /// <summary>
      /// Returns the MemberNotification an item refers to by reading the property chain named in
      /// Path. With last set, only the final segment is read from item; otherwise every segment is
      /// followed in turn. Example: Path "A.B." gives tokens A and B; last reads item.B, otherwise
      /// item.A.B. The result is null when the final value is not a MemberNotification.
      /// </summary>
      protected MemberNotification GetItem(object item, bool last)
      {
        string path = Path;
        // A blank or whitespace-only Path means item is already the entity.
        if ( path.Trim() == "" ) return item as MemberNotification;

        // Trailing dots are removed before the split so it yields no empty last token.
        var toks = path.TrimEnd('.').Split('.');
        var item0 = item;

        if ( last )
        {
          var prop = item0.GetType().GetProperty(toks[toks.Length - 1]);
          item0 = prop.GetValue(item0, null);
        }
        else
          for ( int i = 0 ; i < toks.Length ; ++i )
          {
            var prop = item0.GetType().GetProperty(toks[i]);
            item0 = prop.GetValue(item0, null);
          }
        return item0 as MemberNotification;
      }

      /// <summary>
      /// Same as the two-argument overload with refresh false, so an existing cache entry is
      /// reused.
      /// </summary>
      public void InitQuery(IExpressionNode pexpr)
      {
        InitQuery(pexpr, false);
      }

      /// <summary>
      /// Sets _currFilter, _currFilter0 and FilterExprCode for pexpr. With refresh set, the entry
      /// is rebuilt and replaced even when it is already cached.
      /// </summary>
      public void InitQuery(IExpressionNode pexpr, bool refresh)
      {
        LocalFilterExpr = pexpr;
        System.Collections.ArrayList exprData = null;

        // A null filter is cached under _nullExprKey.
        var useExpr = pexpr == null ? _nullExprKey : pexpr;

        // The lock covers the whole if/else, so lookup, build and insert are one step for threads
        // sharing the static cache.
        lock (Predicates)
        if ( refresh || ! Predicates.TryGetValue(useExpr, out exprData) )
        {
          exprData = new System.Collections.ArrayList();

          System.Linq.Expressions.Expression<System.Func<MemberNotification, bool>> pred = null;
          if ( pexpr != null ) // pred null means predicate (d) => true
          {
            // When a global filter exists, its parameter is reused so that pred.Body and
            // BuildinFilter.Body can sit in one lambda. Bodies built on different parameter
            // objects cannot be combined and compiled.
            var par = BuildinFilter == null ? System.Linq.Expressions.Expression.Parameter(typeof(MemberNotification), "d") : BuildinFilter.Parameters[0];
            // Output writes the filter's code text into FilterExprCode. When pexpr is null this
            // line is skipped, and FilterExprCode keeps its earlier value, which is then cached.
            var expr = pexpr.Output(par, out FilterExprCode);
            pred = System.Linq.Expressions.Expression.Lambda<System.Func<MemberNotification, bool>>(expr, par);
          }
          else pred = null; 

          // With no global filter, the current filter is just pred. A null pred leaves both filter
          // fields null, which GenQuery treats as no filter.
          if ( BuildinFilter == null )
          {
            _currFilter = pred;
            _currFilter0 = _currFilter == null ? null : _currFilter.Compile();
          }
          else
          { 
            if ( pred != null )
            {
              var par1 = BuildinFilter.Parameters[0];
              // Builds (!d.IsRecorded || global) && pred, so the global filter only restricts
              // recorded items. Example: an item with IsRecorded false passes whenever pred holds,
              // whatever the global filter says.
              var exp = System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.PropertyOrField(par1, "IsRecorded"));
              var bodyIsRecordedExpr = System.Linq.Expressions.Expression.OrElse(exp, BuildinFilter.Body);
              var body = System.Linq.Expressions.Expression.AndAlso(bodyIsRecordedExpr, pred.Body);
              _currFilter = System.Linq.Expressions.Expression.Lambda<System.Func<MemberNotification, bool>>(body, par1);
              _currFilter0 = _currFilter.Compile();
            }
            else
            {
              // With no caller filter, only the IsRecorded/global part remains.
              var par1 = BuildinFilter.Parameters[0];
              var exp = System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.PropertyOrField(par1, "IsRecorded"));
              var bodyIsRecordedExpr = System.Linq.Expressions.Expression.OrElse(exp, BuildinFilter.Body);
              _currFilter = System.Linq.Expressions.Expression.Lambda<System.Func<MemberNotification, bool>>(bodyIsRecordedExpr, par1);
              _currFilter0 = _currFilter.Compile();
            }
          }

          // The slot order here must match the reads at the cache hit below: lambda, code,
          // delegate.
          exprData.Add(_currFilter);
          exprData.Add(FilterExprCode);
          exprData.Add(_currFilter0);

          // Without refresh, this point is reached only when the key was missing, so Add cannot
          // collide. With refresh, an existing entry is overwritten.
          if ( ! refresh || ! Predicates.ContainsKey(useExpr) ) Predicates.Add(useExpr, exprData);
          else Predicates[useExpr] = exprData; 
        }
        else
        { 
          // Cache hit: restores all three filter fields from the stored entry.
          _currFilter = exprData[0] as System.Linq.Expressions.Expression<System.Func<MemberNotification, bool>>;
          FilterExprCode = exprData[1] as string;
          _currFilter0 = exprData[2] as System.Func<MemberNotification, bool>;
        }

        // CurrFilterExpr holds the caller's expression without the global part; RepoSqlQuery
        // renders its SQL from it.
        CurrFilterExpr = pexpr;
      }

      /// <summary>
      /// Sets or extends the static global filter and returns the code text for pexpr only. A null
      /// pexpr removes the global filter and returns an empty string. Example: calls with A and
      /// then B leave BuildinFilter as A &amp;&amp; B, and the second call returns B's text.
      /// </summary>
      public static string InitGlobalFilter(IExpressionNode pexpr)
      {
        if ( pexpr == null )
        {
          // Cached entries embed the previous global filter, so the cache is emptied on every
          // call.
          if ( Predicates != null ) lock (Predicates) Predicates.Clear();
          BuildinFilter = null;
          BuildinFilter0 = null;
          return "";
        }
        else
        {
          // Emptied here as well, because every cached entry was built with the old BuildinFilter
          // body.
          if ( Predicates != null ) lock (Predicates) Predicates.Clear();

          string expr;
          if ( BuildinFilter == null )
          {
            // First global condition: a fresh parameter named d is created and later reused by
            // InitQuery.
            var par = System.Linq.Expressions.Expression.Parameter(typeof(MemberNotification), "d");
            var expr0 = pexpr.Output(par, true, out expr);
            BuildinFilter = System.Linq.Expressions.Expression.Lambda<System.Func<MemberNotification, bool>>(expr0, par);
            BuildinFilter0 = BuildinFilter.Compile();
          }
          else
          { 
            // The existing parameter is reused so the new body can be ANDed onto the old one.
            var par = BuildinFilter.Parameters[0];
            var expr0 = pexpr.Output(par, true, out expr);
            var body = System.Linq.Expressions.Expression.AndAlso(BuildinFilter.Body, expr0);
            BuildinFilter = System.Linq.Expressions.Expression.Lambda<System.Func<MemberNotification, bool>>(body, par);
            BuildinFilter0 = BuildinFilter.Compile();
          }

          return expr;
        }
      }

      /// <summary>
      /// Drops the cached entry for key, so the next InitQuery with that key rebuilds it. The
      /// null-filter entry lives under the private _nullExprKey and is not reachable through this
      /// method; Dictionary.Remove throws ArgumentNullException for a null key.
      /// </summary>
      public void RemoveFilter(IExpressionNode key)
      {
        lock (Predicates) Predicates.Remove(key); 
      }

      /// <summary>
      /// Produces the SQL form of the query. Ordering terms come from Sorter and the extra key
      /// tokens. The filter text combines the sequence predicate for lastItem, CurrFilterExpr and
      /// the call context's MemberNotification filter. joins gathers the joins needed by every
      /// part. Returns null with suc false when GenSeqPredicates fails.
      /// </summary>
      public SqlQueryExpr RepoSqlQuery(CallContext cntx, MemberNotificationRepoBase repo, IRepoSpecs rspecs, MemberNotification lastItem, out bool suc, out SetRefTree joins)
      {
        // When no keys were given, _keys is filled once from the names in _skeys and reused by
        // later calls.
        if ( _keys == null && _skeys != null )
        {
          var slist = new System.Collections.Generic.List<string>();
          foreach ( var skey1 in _skeys ) slist.Add(skey1.Name);
          _keys = slist.ToArray();
        }

        suc = true;
        var mySqlQuery = new SqlQueryExpr();
        joins = new SetRefTree();

        // The primary sort is written first, so the extra key orderings follow it.
        Sorter.ToSql(cntx, rspecs, mySqlQuery, joins);
        if ( _keys != null && _keys.Length > 0 )
        {
          SortToken[] forwardPath = Sorter.ForwardPath;
          // Only then-by tokens whose names appear in _keys are added.
          var sortThenByToks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
          foreach ( var tok in sortThenByToks )
          {
            if (tok.IsEntityAccess || (tok.PrevBy != null && tok.PrevBy.IsEntityAccess) )
            {
              //While this may happend when there is a condition for this dependency, the condition is ignored when field and set relationship need to be inferenced later.
              //That is, left sorttoken may not need to query based on a set.
              continue;
            }
            // Tokens already on the forward path are skipped, so a column named both there and in
            // _keys is ordered only once.
            var exists = false;
            foreach ( var ftok in forwardPath )
            {
              if ( ftok.Name == tok.Name )
              {
                exists = true;
                break;
              }
            }
            if ( ! exists )
            { 
              // Each added key takes the sorter's current direction, so all extra keys sort the
              // same way.
              tok.CurrDir = Sorter.CurrDir;
              tok.ToSql(cntx, rspecs, mySqlQuery, joins); 
            }
          }
        }

        System.Linq.Expressions.Expression<System.Func<MemberNotification, bool>> pred = null;
        System.Func<MemberNotification, bool> pred0 = null;

        System.Linq.Expressions.ParameterExpression par;
        // The filter's parameter is reused so that sequence predicates match _currFilter's
        // parameter. Otherwise one parameter is created lazily and kept in curr_lambda_para for
        // later calls.
        if (_currFilter != null) par = _currFilter.Parameters[0];
        else
        {
          if (curr_lambda_para == null) curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(MemberNotification), "d");
          par = curr_lambda_para;
        }

        // Only the returned expression node is used for SQL; the pred and pred0 outputs are not
        // read here.
        var seqExprTop = GenSeqPredicates(cntx, lastItem, _keys, par, out pred, out pred0, out suc);

        if ( ! suc ) return null;
        else
        { 
          if ( seqExprTop != null )
          { 
            string exprStr;
            // The sequence predicate's SQL goes into mySqlQuery first. The current filter is
            // rendered into its own query and appended, giving ( seq ) And ( curr ).
            seqExprTop.ToSql(cntx, rspecs, mySqlQuery, joins, lastItem, false, out exprStr);
            if ( CurrFilterExpr != null )
            {
              var currSqlQuery = new SqlQueryExpr();
              IExpressionNode preExpr= CurrFilterExpr; 
              preExpr.ToSql(cntx, rspecs, currSqlQuery, joins, lastItem, false, out exprStr);
              mySqlQuery.FilterExpr.Insert(0, "( ");
              mySqlQuery.FilterExpr.Append(" ) And ( " + currSqlQuery.FilterExpr + " )");
            }

            // The context filter is used only when the call context holds an IExpressionNode for
            // MemberNotification.
            if ( cntx.ContextFilterExpr("MemberNotification") != null && cntx.ContextFilterExpr("MemberNotification") is IExpressionNode )
            {
              var ctxExpr = cntx.ContextFilterExpr("MemberNotification") as IExpressionNode;

              var currSqlQuery = new SqlQueryExpr(); 
              ctxExpr.ToSql(cntx, rspecs, currSqlQuery, joins, lastItem, false, out exprStr);
              // When the current filter is also present, the text is already parenthesised, so the
              // context part is only appended. Example: seq X, curr Y and ctx Z give ( X ) And ( Y
              // ) And ( Z ).
              if ( CurrFilterExpr != null ) mySqlQuery.FilterExpr.Append(" And ( " + currSqlQuery.FilterExpr + " )");
              else
              {
                mySqlQuery.FilterExpr.Insert(0, "( ");
                mySqlQuery.FilterExpr.Append(" ) And ( " + currSqlQuery.FilterExpr + " )");
              }
            }
          }
          else if ( CurrFilterExpr != null )
          {
            string exprStr;
            // With no sequence predicate, the current filter is written straight into mySqlQuery
            // and is wrapped only if a context filter follows.
            CurrFilterExpr.ToSql(cntx, rspecs, mySqlQuery, joins, lastItem, false, out exprStr);
            if ( cntx.ContextFilterExpr("MemberNotification") != null && cntx.ContextFilterExpr("MemberNotification") is IExpressionNode )
            {
              var ctxExpr = cntx.ContextFilterExpr("MemberNotification") as IExpressionNode;

              var currSqlQuery = new SqlQueryExpr();
              ctxExpr.ToSql(cntx, rspecs, currSqlQuery, joins, lastItem, false, out exprStr);
              mySqlQuery.FilterExpr.Insert(0, "( ");
              mySqlQuery.FilterExpr.Append(" ) And ( " + currSqlQuery.FilterExpr + " )");
            }
          }
          else if ( cntx.ContextFilterExpr("MemberNotification") != null && cntx.ContextFilterExpr("MemberNotification") is IExpressionNode )
          {
            var ctxExpr = cntx.ContextFilterExpr("MemberNotification") as IExpressionNode;
            string exprStr;
            // With only a context filter, its SQL is the whole filter text.
            ctxExpr.ToSql(cntx, rspecs, mySqlQuery, joins, lastItem, false, out exprStr);
          }

          return mySqlQuery;
        }
      }
    }

    /// <summary>
    /// Fetch data entity MemberNotification from ID list  
    ///   List ID is a list of ID cached and pre-calculated by the query from keyset provider
    /// </summary>
    public class QueryFromID : QueryProvider
    {
      /// <summary>
      /// keys names the then-by tokens that GenQuery and RepoSqlQuery add after the ID ordering.
      /// </summary>
      public QueryFromID(string[] keys)
      {
        _keys = keys;
      }

      public override QueryGenerator CreateCopy()
      {
        // The copy shares the same _keys array reference rather than a clone, and carries over p.
        return new QueryFromID(_keys) { p = p, _keys = _keys };
      }
      /// <summary>
      /// Get query from a data entity source of last query, where the state is transmitted by arguments.
      /// </summary>
      public override System.Collections.Generic.IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc)
      {
        System.Collections.Generic.IEnumerable<MemberNotification> tsource;
        suc = true;
        // Orders by ID in Sorter's direction. An IQueryable source keeps the ordering in its
        // expression tree so the provider can translate it; otherwise Enumerable ordering runs in
        // memory.
        if ( Sorter.Ascending ) tsource = Source is System.Linq.IQueryable<MemberNotification> ? (System.Collections.Generic.IEnumerable<MemberNotification>)(Source as System.Linq.IQueryable<MemberNotification>).OrderBy(d => d.ID) : Source.OrderBy(d => d.ID);
        else tsource = Source is System.Linq.IQueryable<MemberNotification> ? (System.Collections.Generic.IEnumerable<MemberNotification>)(Source as System.Linq.IQueryable<MemberNotification>).OrderByDescending(d => d.ID) : Source.OrderByDescending(d => d.ID);
        if ( Sorter.CurrThenBy != null )
        {
          // The current then-by node may rewrite tsource; if it fails, the method returns null
          // with suc false.
          Sorter.CurrThenBy.Node.UpdateQuery(ref tsource, out suc);
          if ( ! suc ) return null;
        }

        if ( _keys != null && _keys.Length > 0 )
        {
          SortToken[] forwardPath = Sorter.ForwardPath;
          var sortThenByToks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
          foreach ( var tok in sortThenByToks )
          {
            if (tok.IsEntityAccess || (tok.PrevBy != null && tok.PrevBy.IsEntityAccess) )
            {
              //While this may happend when there is a condition for this dependency, the condition is ignored when field and set relationship need to be inferenced later.
              //That is, left sorttoken may not need to query based on a set.
              continue;
            }
            var exists = false;
            foreach ( var ftok in forwardPath )
            {
              if ( ftok.Name == tok.Name )
              {
                exists = true;
                break;
              }
            }
            if ( ! exists )
            {
              tok.CurrDir = Sorter.CurrDir;
              SortNode node;
              // Append adds this key's ordering to tsource; if it fails, the method returns null
              // with suc false.
              tok.Node.Append(ref tsource, Sorter.Ascending, out node, out suc);
              if ( ! suc ) return null;
            }
          }
        }

        System.Linq.Expressions.Expression<System.Func<MemberNotification, bool>> pred = null;
        System.Func<MemberNotification, bool> pred0 = null;

        System.Linq.Expressions.ParameterExpression par;
        if (_currFilter != null) par = _currFilter.Parameters[0];
        else
        {
          if (curr_lambda_para == null) curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(MemberNotification), "d");
          par = curr_lambda_para;
        }

        // Here only the lambda outputs are used, and the returned expression node is ignored.
        GenSeqPredicates(cntx, lastItem, _keys, par, out pred, out pred0, out suc);

        if ( ! suc ) return null;
        else
        { 
          if ( _currFilter != null )
          {
            if ( pred != null )
            {
              // Both bodies use par, which in this branch is _currFilter's own parameter, so the
              // combined lambda is valid.
              pred = System.Linq.Expressions.Expression.Lambda<System.Func<MemberNotification, bool>>( System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), par );
              // pred0 is copied to pred00 first because a C# lambda captures the variable, not its
              // value. Calling pred0 inside the new lambda would call that lambda itself after the
              // assignment.
              System.Func<MemberNotification, bool> pred00 = pred0;
              pred0 = d => pred00(d) && _currFilter0(d);
            }
            else
            {
              pred = _currFilter; 
              pred0 = _currFilter0;
            }
          }

          if ( pred != null )
          {
            // An IQueryable gets the expression tree so the filter can run at the source; an
            // in-memory sequence uses the compiled delegate.
            tsource = tsource is System.Linq.IQueryable<MemberNotification> ?
                      (tsource as System.Linq.IQueryable<MemberNotification>).Where(pred) : tsource.Where(pred0);
          }

          return tsource;
        }
      }
    }

    /// <summary>
    /// Fetch data entity MemberNotification from CreatedDate list  
    ///   List CreatedDate is a list of CreatedDate cached and pre-calculated by the query from keyset provider
    /// </summary>
    public class QueryFromCreatedDate : QueryProvider
    {
      /// <summary>
      /// keys names the then-by tokens that are added after the CreatedDate ordering.
      /// </summary>
      public QueryFromCreatedDate(string[] keys)
      {
        _keys = keys;
      }

      public override QueryGenerator CreateCopy()
      {
        // The copy shares _keys and p with this instance.
        return new QueryFromCreatedDate(_keys) { p = p, _keys = _keys };
      }
      /// <summary>
      /// Get query from a data entity source of last query, where the state is transmitted by arguments.
      /// </summary>
      public override System.Collections.Generic.IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc)
      {
        System.Collections.Generic.IEnumerable<MemberNotification> tsource;
        suc = true;
        // Follows the same steps as QueryFromID.GenQuery, with CreatedDate as the primary ordering
        // column in Sorter's direction.
        if ( Sorter.Ascending ) tsource = Source is System.Linq.IQueryable<MemberNotification> ? (System.Collections.Generic.IEnumerable<MemberNotification>)(Source as System.Linq.IQueryable<MemberNotification>).OrderBy(d => d.CreatedDate) : Source.OrderBy(d => d.CreatedDate);
        else tsource = Source is System.Linq.IQueryable<MemberNotification> ? (System.Collections.Generic.IEnumerable<MemberNotification>)(Source as System.Linq.IQueryable<MemberNotification>).OrderByDescending(d => d.CreatedDate) : Source.OrderByDescending(d => d.CreatedDate);
        if ( Sorter.CurrThenBy != null )
        {
          Sorter.CurrThenBy.Node.UpdateQuery(ref tsource, out suc);
          if ( ! suc ) return null;
        }

        if ( _keys != null && _keys.Length > 0 )
        {
          SortToken[] forwardPath = Sorter.ForwardPath;
          var sortThenByToks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
          foreach ( var tok in sortThenByToks )
          {
            if (tok.IsEntityAccess || (tok.PrevBy != null && tok.PrevBy.IsEntityAccess) )
            {
              //While this may happend when there is a condition for this dependency, the condition is ignored when field and set relationship need to be inferenced later.
              //That is, left sorttoken may not need to query based on a set.
              continue;
            }
            var exists = false;
            foreach ( var ftok in forwardPath )
            {
              if ( ftok.Name == tok.Name )
              {
                exists = true;
                break;
              }
            }
            if ( ! exists )
            {
              tok.CurrDir = Sorter.CurrDir;
              SortNode node;
              // Extra keys not on the forward path are appended in the sorter's direction; any
              // failure returns null.
              tok.Node.Append(ref tsource, Sorter.Ascending, out node, out suc);
              if ( ! suc ) return null;
            }
          }
        }

        System.Linq.Expressions.Expression<System.Func<MemberNotification, bool>> pred = null;
        System.Func<MemberNotification, bool> pred0 = null;

        System.Linq.Expressions.ParameterExpression par;
        if (_currFilter != null) par = _currFilter.Parameters[0];
        else
        {
          if (curr_lambda_para == null) curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(MemberNotification), "d");
          par = curr_lambda_para;
        }

        GenSeqPredicates(cntx, lastItem, _keys, par, out pred, out pred0, out suc);

        if ( ! suc ) return null;
        else
        { 
          if ( _currFilter != null )
          {
            if ( pred != null )
            {
              // Ties the sequence predicate to the current filter using _currFilter's parameter.
              pred = System.Linq.Expressions.Expression.Lambda<System.Func<MemberNotification, bool>>( System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), par );
              System.Func<MemberNotification, bool> pred00 = pred0;
              // pred00 holds the earlier delegate so the new lambda does not call itself.
              pred0 = d => pred00(d) && _currFilter0(d);
            }
            else
            {
              pred = _currFilter; 
              pred0 = _currFilter0;
            }
          }

          if ( pred != null )
          {
            tsource = tsource is System.Linq.IQueryable<MemberNotification> ?
                      (tsource as System.Linq.IQueryable<MemberNotification>).Where(pred) : tsource.Where(pred0);
          }

          return tsource;
        }
      }
    }

    /// <summary>
    /// Fetch data entity MemberNotification from PriorityLevel list  
    ///   List PriorityLevel is a list of PriorityLevel cached and pre-calculated by the query from keyset provider
    /// </summary>
    public class QueryFromPriorityLevel : QueryProvider
    {
      /// <summary>
      /// keys names the then-by tokens that are added after the PriorityLevel ordering.
      /// </summary>
      public QueryFromPriorityLevel(string[] keys)
      {
        _keys = keys;
      }

      public override QueryGenerator CreateCopy()
      {
        // The copy shares _keys and p with this instance.
        return new QueryFromPriorityLevel(_keys) { p = p, _keys = _keys };
      }
      /// <summary>
      /// Get query from a data entity source of last query, where the state is transmitted by arguments.
      /// </summary>
      public override System.Collections.Generic.IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc)
      {
        System.Collections.Generic.IEnumerable<MemberNotification> tsource;
        suc = true;
        // Follows the same steps as QueryFromID.GenQuery, with PriorityLevel as the primary
        // ordering column in Sorter's direction.
        if ( Sorter.Ascending ) tsource = Source is System.Linq.IQueryable<MemberNotification> ? (System.Collections.Generic.IEnumerable<MemberNotification>)(Source as System.Linq.IQueryable<MemberNotification>).OrderBy(d => d.PriorityLevel) : Source.OrderBy(d => d.PriorityLevel);
        else tsource = Source is System.Linq.IQueryable<MemberNotification> ? (System.Collections.Generic.IEnumerable<MemberNotification>)(Source as System.Linq.IQueryable<MemberNotification>).OrderByDescending(d => d.PriorityLevel) : Source.OrderByDescending(d => d.PriorityLevel);
        if ( Sorter.CurrThenBy != null )
        {
          Sorter.CurrThenBy.Node.UpdateQuery(ref tsource, out suc);
          if ( ! suc ) return null;
        }

        if ( _keys != null && _keys.Length > 0 )
        {
          SortToken[] forwardPath = Sorter.ForwardPath;
          var sortThenByToks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
          foreach ( var tok in sortThenByToks )
          {
            if (tok.IsEntityAccess || (tok.PrevBy != null && tok.PrevBy.IsEntityAccess) )
            {
              //While this may happend when there is a condition for this dependency, the condition is ignored when field and set relationship need to be inferenced later.
              //That is, left sorttoken may not need to query based on a set.
              continue;
            }
            var exists = false;
            foreach ( var ftok in forwardPath )
            {
              if ( ftok.Name == tok.Name )
              {
                exists = true;
                break;
              }
            }
            if ( ! exists )
            {
              tok.CurrDir = Sorter.CurrDir;
              SortNode node;
              // Extra keys not on the forward path are appended in the sorter's direction; any
              // failure returns null.
              tok.Node.Append(ref tsource, Sorter.Ascending, out node, out suc);
              if ( ! suc ) return null;
            }
          }
        }

        System.Linq.Expressions.Expression<System.Func<MemberNotification, bool>> pred = null;
        System.Func<MemberNotification, bool> pred0 = null;

        System.Linq.Expressions.ParameterExpression par;
        if (_currFilter != null) par = _currFilter.Parameters[0];
        else
        {
          if (curr_lambda_para == null) curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(MemberNotification), "d");
          par = curr_lambda_para;
        }

        GenSeqPredicates(cntx, lastItem, _keys, par, out pred, out pred0, out suc);

        if ( ! suc ) return null;
        else
        { 
          if ( _currFilter != null )
          {
            if ( pred != null )
            {
              pred = System.Linq.Expressions.Expression.Lambda<System.Func<MemberNotification, bool>>( System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), par );
              System.Func<MemberNotification, bool> pred00 = pred0;
              // pred00 holds the earlier delegate so the new lambda does not call itself.
              pred0 = d => pred00(d) && _currFilter0(d);
            }
            else
            {
              pred = _currFilter; 
              pred0 = _currFilter0;
            }
          }

          if ( pred != null )
          {
            // The expression form is used for IQueryable sources and the compiled delegate for
            // in-memory ones.
            tsource = tsource is System.Linq.IQueryable<MemberNotification> ?
                      (tsource as System.Linq.IQueryable<MemberNotification>).Where(pred) : tsource.Where(pred0);
          }

          return tsource;
        }
      }
    }

    /// <summary>
    /// Fetch data entity MemberNotification from Title list  
    ///   List Title is a list of Title cached and pre-calculated by the query from keyset provider
    /// </summary>
    public partial class QueryFromTitle : QueryProvider
    {
      /// <summary>
      /// Stores keys as given; they select the then-by tokens used after the Title ordering.
      /// </summary>
      public QueryFromTitle(string[] keys)
      {
        _keys = keys;
      }

      public override QueryGenerator CreateCopy()
      {
        // The copy shares _keys and p with this instance.
        return new QueryFromTitle(_keys) { p = p, _keys = _keys };
      }
    }
  }
}
