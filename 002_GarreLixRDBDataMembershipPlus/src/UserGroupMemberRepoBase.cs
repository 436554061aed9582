/*
 * Defines the query layer for user-group membership records: it turns a user's sort and filter
 * tokens into a chain of sort nodes with a query provider, then uses them to order and filter
 * in-memory or LINQ-queryable sources or to build SQL text. GetSortOptions lists the tokens that
 * can start a sort, and _buildSorter walks the rest of the tokens through each node's ThenBys.
 * GetRepoQuery and NextFilters parse filter text into an expression tree whose compiled predicate
 * InitQuery keeps on the lead provider. GenQuery and RepoSqlQuery then apply that ordering and
 * predicate, plus a predicate built from the last item of a previous page. Compiled filters sit in
 * static caches that every provider instance and thread shares under locks, and InitGlobalFilter
 * changes what all later InitQuery calls produce.
 */
using System; 
using System.Collections.Generic; 
using System.Collections; 
using System.Linq; 
using System.Data;
using GarreLix.RDB.Data.MembershipPlus;
using System.Reflection; 
using GarreLix.RDB.Data.MembershipPlus.Resources ;
using System.Linq.Expressions; 

namespace GarreLix.RDB.Data.MembershipPlus
{
  /// <summary>
  /// Base for a membership repository: the static members parse sort and filter tokens, and the
  /// abstract members are the data operations a concrete repository supplies. The nested
  /// QueryProvider and SortNode types carry the query state between these steps.
  /// </summary>
  public abstract class UserGroupMemberRepoBase : IJointSet
  {
    #region bounding
    /// <summary>
    /// Backing field for RDBContext. This class neither sets it nor reads it except through the
    /// property.
    /// </summary>
    private MembershipPlusRepoBase rdbContext ;
    public  MembershipPlusRepoBase RDBContext 
      {
         get { return this.rdbContext ; }
         set { this.rdbContext = value ; }
      }
    #endregion

    #region header
    #region suport

    /// <summary>
    /// Builds the sort chain and filter for a query and returns the lead sort token, whose Provider
    /// holds the compiled filter after InitQuery. The caller then passes the returned token as the
    /// queryptr argument of the query methods. The filter tokens are joined with spaces, combined
    /// with set.SetFilter and parsed. Any parse result other than the root node throws.
    /// </summary>
    public SortToken GetRepoQuery(QueryExpresion qexpr, UserGroupMemberSet set)
      {
         if (qexpr == null) 
           {
              // With no query expression the default order is UserGroupID then UserID. The default
              // QueryExpresion has no FilterTks, so only set.SetFilter can supply a filter in this
              // case.
              qexpr = new QueryExpresion() { OrderTks = new List<QToken>() };
   qexpr.OrderTks.Add(new QToken() { TkName = "UserGroupID" }) ;
   qexpr.OrderTks.Add(new QToken() { TkName = "UserID" }) ;
           }


 SortToken lead ;
         BuildSorter(qexpr.OrderTks, out lead) ;
         // An empty OrderTks list leaves lead null, so the same two-column default order is built
         // instead. Without it the lead.Provider calls below would fail.
         if (lead == null) BuildSorter(new List<QToken> { new QToken() { TkName = "UserGroupID" }, new QToken() { TkName = "UserID" } }, out lead) ;

 // A fresh root node for each call. ParseBlock fills it in, and the identity check below uses it
 // to tell a full parse from a partial one.
 IExpressionNode rootExpr = new UserGroupMemberFilter() ;
 string filter = "";
         if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
           {
              // Tokens are joined with single spaces. For example, tokens "a", "b" become "a b".
              foreach (QToken tk in qexpr.FilterTks) filter += (filter == "" ? "" : " ") + tk.TkName ;
           }
         if (!string.IsNullOrEmpty(set.SetFilter)) 
           {
              // When both parts exist they are ANDed with explicit grouping. For example, filter
              // "a b" and SetFilter "s" give "( a b ) && ( s )", so operator precedence inside
              // either part cannot leak into the other.
              if (string.IsNullOrEmpty(filter)) filter = set.SetFilter ;
              else filter = "( " + filter + " ) && ( " + set.SetFilter + " )" ;
           }
         
         IExpressionNode node ;
         if (filter != "")
           {
              // The lead token's provider parses the text into rootExpr. With an empty filter no
              // parse happens and InitQuery is not called here, so the provider keeps whatever
              // filter state it already had.
              node = lead.Provider.ParseBlock(rootExpr, filter) ;
              // ParseBlock returns a node other than the root when the text does not form one
              // complete expression, so a partial or malformed filter stops here instead of
              // running as a query.
              if (node != rootExpr) throw new Exception("filter expression error") ;
              (lead.Provider as UserGroupMemberRepoBase.QueryProvider).InitQuery(rootExpr) ;
           }
           // The lead is the first sort token. Its ThenBy chain and Provider carry the whole
           // query.
           return lead ;
      }
    #endregion
    #endregion

    #region sort builder

    /// <summary>
    /// Returns the tokens that can start a sort, one per column and per reference. The index passed
    /// as the third argument runs from 0 to 8. The returned list holds 7 tokens (indices 1 and 3 to
    /// 8). The tokens with indices 0 and 2 go only into lstBackLinks, which the two reference
    /// tokens receive as their key tokens.
    /// </summary>
    public static List<SortToken> GetSortOptions(bool BackTracking = false)
      {
         List<SortToken> lstTokens = new List<SortToken>() ;
         List<SortToken> lstBackLinks = new List<SortToken>() ;
         SortToken tk ;
         // The UserGroupID and UserID tokens each carry the other key column name as their key
         // list. GenQuery and RepoSqlQuery append that column as a secondary order, so rows with
         // equal lead values still come back in a fixed order.
         tk = new SortToken(new QueryFromUserGroupID(new string[] {"UserID" }), new UserGroupIDSort(false, false, false), 0) ;
         lstBackLinks.Add(tk) ;
         tk = new SortToken(new QueryFromUserGroupID(new string[] {"UserID" }), new UserGroupIDSort(false, false, false), 1) ;
         lstTokens.Add(tk) ;
         lstBackLinks.Add(tk) ;
         tk = new SortToken(new QueryFromUserID(new string[] {"UserGroupID" }), new UserIDSort(false, false, false), 2) ;
         lstBackLinks.Add(tk) ;
         tk = new SortToken(new QueryFromUserID(new string[] {"UserGroupID" }), new UserIDSort(false, false, false), 3) ;
         lstTokens.Add(tk) ;
         lstBackLinks.Add(tk) ;
         // The three Boolean? columns are built with nullable and wrapped flags set. Their key
         // list holds both key columns, so ordering on them still ends on the composite key.
         tk = new SortToken(new QueryFromAccessDenied(new string[] {"UserGroupID", "UserID" }), new AccessDeniedSort(true, true, false), 4, true) ;
         lstTokens.Add(tk) ;
         tk = new SortToken(new QueryFromActivityNotification(new string[] {"UserGroupID", "UserID" }), new ActivityNotificationSort(true, true, false), 5, true) ;
         lstTokens.Add(tk) ;
         tk = new SortToken(new QueryFromSubscribedTo(new string[] {"UserGroupID", "UserID" }), new SubscribedToSort(true, true, false), 6, true) ;
         lstTokens.Add(tk) ;
         // Reference tokens get the back-link tokens as key tokens. QueryFromUserGroupRef and
         // QueryFromUserRef append those tokens as orderings after the referenced entity's sort,
         // and RepoSqlQuery turns their names into the key list.
         lstTokens.Add(new SortToken(new QueryFromUserGroupRef(lstBackLinks.ToArray()), new UserGroupRefSort(false, false, false), 7)) ;
         lstTokens.Add(new SortToken(new QueryFromUserRef(lstBackLinks.ToArray()), new UserRefSort(false, false, false), 8)) ;
         return lstTokens ;
      }
      /// <summary>
      /// Removes every token whose trimmed name is "," from the list in place, so separators typed
      /// between sort items never reach the name lookups.
      /// </summary>
      private static void trimOrderExpr(List<QToken> l)
        {
           // j counts exactly the original n tokens, while i only advances past kept tokens,
           // because RemoveAt shifts the next token into slot i. For [A, ",", B]: A is kept (i=1),
           // "," is removed, then B is kept (i=2).
           for (int n = l.Count, i = 0, j = 0; j < n; j++)
             {
                if (l[i].TkName.Trim() == ",") l.RemoveAt(i) ;
                else i++ ;
             }
        }

      /// <summary>
      /// Wrapper over _buildSorter that drops the flag saying whether the last token was a
      /// direction. It returns the last selected node and gives the first node through lead.
      /// </summary>
      public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
           bool IsDir ;
           return _buildSorter(sorters, out IsDir, out lead) ;
        }
      #region buildsorter helper
      /// <summary>
      /// Walks the sort tokens left to right. The first token must name one of the GetSortOptions
      /// tokens. Each later token either sets the direction of the current node or moves to a child
      /// found by name in its ThenBys. An empty list returns null with lead null. An unknown name
      /// throws "sort syntax error".
      /// </summary>
      public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead) 
        {
           SortToken res = null ;
           List<SortToken> path;
           lead = null ;
           res = null ;
           // The comma cleanup changes the caller's list, so OrderTks no longer holds the
           // separators after this call.
           trimOrderExpr(sorters) ;
           int i = 0 ;
           IsDir = false ;
           while (i < sorters.Count)
           {
              if (i == 0) 
                { 
                   path = GetSortOptions(false);
                   // SingleOrDefault returns null for an unknown name (which throws on the next
                   // line) and would also throw if two options shared a name.
                   res = path.Where(d => d.Name == sorters[i]. TkName).SingleOrDefault() ; 
                   if (res == null) throw new Exception("sort syntax error") ;
                   lead = res ;
                }
              else
                {
                   if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                     { 
                        // Directions[0] is taken for "asc" and Directions[1] for "desc", compared
                        // without case. For ["UserGroupID","desc"], the lead's CurrDir becomes
                        // Directions[1] and IsDir ends true.
                        res.CurrDir = sorters[i].TkName.ToLower() == "asc" ? res.Directions[0] : res.Directions[1] ;
                        IsDir = true ;
                     }
                   else
                     { 
                        // A name moves to the child node with that name under the current node.
                        // For ["UserGroupID","desc","UserID"], res ends as the UserID child of the
                        // lead, and IsDir is reset to false.
                        res = res.ThenBys.Where(d => d.Name == sorters[i]. TkName).SingleOrDefault() ; 
                        if (res == null) throw new Exception("sort syntax error") ;
                        IsDir = false ;
                     }
                }
              i++ ;
           }
           // Only the last node reached is flagged as selected. Earlier nodes stay reachable
           // through lead and the chain.
           if (res != null) res.IsNodeSelected = true ;
           return res ;
        }
      /// <summary>
      /// Lists the tokens a user may enter next after the given sort tokens. With no tokens, or
      /// after a direction or a reference, the options are the possible next columns. After a plain
      /// column the only options are "asc" and "desc", so each column must get a direction before
      /// another column can follow.
      /// </summary>
      public static TokenOptions NextSorters(List<QToken> sorters)
        {
           SortToken curr, lead ;
           bool currIsDir ;
           curr = _buildSorter(sorters, out currIsDir, out lead) ;
           bool isEntityAccess = false ;

           IEnumerable<SortToken> lstOptions ;
           if (curr == null) lstOptions = GetSortOptions(false) ;
           else 
             {
                lstOptions = curr.ThenBys ;
                isEntityAccess = curr.IsEntityAccess ;
             }
           var ret = new TokenOptions() 
           { 
              Hint = "",
              CanBeClosed = false,
              Options = new List<QToken>() 
           } ;
           // This branch offers columns. currIsDir means a direction was just given, and
           // IsEntityAccess means the current node is a reference whose ThenBys are the referenced
           // entity's columns.
           if (curr == null || currIsDir || curr.IsEntityAccess) 
              {
                 foreach (SortToken sn in lstOptions) 
                   {
                      // Under a reference, the current-table node is left out, so the list shows
                      // only the referenced entity's own options.
                      if (isEntityAccess && sn.Node is CurrTableSortBase) continue ;
                      QToken tk = new QToken() ;
                      tk.TkName = sn.Name ;
                         {
                            // A current-table node is shown as "this". Every other node shows its
                            // DisplayLabel.
                            if (sn.Node is CurrTableSortBase) tk.DisplayAs = "this" ;
                            else tk.DisplayAs = sn.DisplayLabel ; 
                         }
                      tk.IsEntityAccess = sn.IsEntityAccess ;
                      ret.Options.Add(tk) ;
                   }
                 // Once any token has been parsed, the sort can be finished here, and CurrentExpr
                 // shows the sort built so far.
                 if (lead != null)
                   {
                      ret.CurrentExpr = lead.SortExprCode ;
                      ret.CanBeClosed = true ;
                   }
              }
            else
              {
                 // Direction choices are marked external and labelled from StringResources. Their
                 // TkName values "asc" and "desc" are the words _buildSorter accepts.
                 QToken tk = new QToken() ;
                 tk.TkName = "asc" ;
                 tk.DisplayAs = StringResources.Ascending ;
                 tk.IsExternal = true ;
                 ret.Options.Add(tk) ;

                 tk = new QToken() ;
                 tk.TkName = "desc" ;
                 tk.DisplayAs = StringResources.Descending ;
                 tk.IsExternal = true ;
                 ret.Options.Add(tk) ;
              }
           return ret ;
        }
      /// <summary>
      /// Suggests what may follow the filter typed so far. It rebuilds the sort to reach the lead
      /// provider and parses the joined FilterTks. It then asks the resulting node which tokens can
      /// match tkstr. CanBeClosed is set when the parse is a complete root FilterExpr. In that
      /// case, and when filter tokens exist, CurrentExpr carries the filter code compiled by
      /// InitQuery.
      /// </summary>
      public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        { 
           SortToken curr, lead ;
           curr = BuildSorter(qexpr.OrderTks, out lead) ;
           IExpressionNode rootfExpr = new UserGroupMemberFilter() ;
           string filter = "";
           QToken last = null ;
           // last keeps the final filter token. Below, it decides whether a closing parenthesis
           // may be offered.
           foreach (QToken tk in qexpr.FilterTks) { filter += (filter ==""? "": " ") + tk.TkName ; last = tk ; }
           // With an empty OrderTks list, BuildSorter gives no lead, so this line needs at least
           // one sort token.
           IExpressionNode curExpr = lead.Provider.ParseBlock(rootfExpr, filter) ;
           List<TextToken> tokens ;
           string hint ;
           // MatchOps fills tokens with candidates that match the text typed after the filter
           // (leading spaces removed) and gives a hint. A null parse or no match throws "syntax
           // error".
           if (curExpr == null || !curExpr.MatchOps(0, tkstr.TrimStart(), out tokens, out hint)) 
           throw new Exception("syntax error");
           // Hint passes through from MatchOps. CanBeClosed requires that the parse reached the
           // root node and that the root reports IsCompleted.
           var ret = new TokenOptions() 
           { 
              Hint = hint,
              CanBeClosed = curExpr == rootfExpr && curExpr is FilterExpr && (curExpr as FilterExpr).IsCompleted,
              Options = new List<QToken>() 
           } ;
           // refresh=true rebuilds the compiled predicate and replaces any cached one for this
           // node, so FilterExprCode matches the text just parsed.
           if (ret.CanBeClosed && qexpr.FilterTks.Count > 0)
             {
                var prov = lead.Provider as UserGroupMemberRepoBase.QueryProvider ;
                prov.InitQuery(curExpr, true) ;
                ret.CurrentExpr = prov.FilterExprCode ;
             }

           foreach (TextToken t in tokens)
              {
                 QToken tk = new QToken() { TkType = t.TokenType.ToString(), TkName = t.Token_, DisplayAs = t.Token_} ;
                 ret.Options.Add(tk) ;
              }
           // With no candidates, the client is told to quote the value only when the hint is the
           // string-value hint.
           if (ret.Options.Count == 0) ret.QuoteVal = hint == StringResources.StrValHint ; 
           else 
             if (curExpr is FilterExpr && last != null && last.TkName != "(") 
                for (IExpressionNode n = curExpr ; n != null ; n = n.Parent_)
                   {
                      // Walking up from the current node, the first enclosing group adds a single
                      // ")" option. No ")" is offered right after "(", because that would close an
                      // empty group.
                      if (n is FilterExpr && (n as FilterExpr).IsGroup)
                        {
                           ret.Options.Add(
                              new QToken 
                              {TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")"
                              }) ;
                              break ;
                        }
                   }
           return ret ;
        }

    #endregion
    #endregion
    #region nextprovs

    /// <summary>
    /// Implemented by concrete repositories. None of the code here calls it.
    /// </summary>
    public abstract string NextJoin(string membname, string psetid) ;
    #endregion

    #region IJointSet
    /// <summary>
    /// Existence check, insert-or-update and remove for one membership entity. Subclasses implement
    /// them, and all take the caller's CallContext.
    /// </summary>
    public abstract bool RepoDoesExist(CallContext cntx) ;
    public abstract UserGroupMemberUpdateResult RepoAddOrUpdate(CallContext cntx, UserGroupMember entity) ;
    public abstract void RepoRemove(CallContext cntx, UserGroupMember entity) ;
    #endregion

    #region foreign key
    #region QueryForeignKey
    /// <summary>
    /// Key lookups take both key parts, UserGroupID and UserID. The graph loader also takes entity
    /// sets to exclude and relations to load further.
    /// </summary>
    public abstract UserGroupMember RepoLookupByKey(CallContext cntx, string _UserGroupID, string _UserID) ;
    public abstract UserGroupMember RepoLoadEntityGraphRecurs(CallContext cntx, string _UserGroupID, string _UserID,  EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) ;
    public abstract List<UserGroupMember> RepoLookupByNature(CallContext cntx, string _UserGroupID, string _UserID) ;
    #endregion
    #endregion

    #region declared referenced columns
    /// <summary>
    /// Loads the parent UserGroup or User of a membership. QueryProvider.GetEntityProperty calls
    /// these through CreateUserGroupMemberRepo when a reference is not yet loaded.
    /// </summary>
    public abstract UserGroup LoadUpperUserGroupRef(CallContext cntx, UserGroupMember entity);
    public abstract User LoadUpperUserRef(CallContext cntx, UserGroupMember entity);
    #endregion

    #region query full set
    /// <summary>
    /// Full-set queries take the SortToken that GetRepoQuery returns. maxcount optionally caps the
    /// number of results.
    /// </summary>
    public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
    public abstract IEnumerable<UserGroupMember> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null) ;
    public abstract IEnumerable<UserGroupMember> RepoQueryAll(CallContext cntx, SortToken queryptr, int ? maxcount = null) ;
    #endregion

    #region query current set
    /// <summary>
    /// Same queries, restricted by set constraints. RepoConstraintsFindMatches checks several
    /// constraint sets in one call.
    /// </summary>
    public abstract long RepoConstraintQueryCount(CallContext cntx, UserGroupMemberSetConstraints constraints, SortToken queryptr);
    public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserGroupMemberSetConstraints[] cnstSets, SortToken queryptr);
    public abstract IEnumerable<UserGroupMember> RepoConstraintQuery(CallContext cntx, UserGroupMemberSetConstraints constraints, SortToken queryptr, int? maxcount = null);
    public abstract IEnumerable<UserGroupMember> RepoConstraintQueryAll(CallContext cntx, UserGroupMemberSetConstraints constraints, SortToken queryptr, int ? maxcount = null);
    #endregion

    #region paging 
    /// <summary>
    /// Paging continues after prevlast. This is the same last-item idea that GenSeqPredicates turns
    /// into a predicate.
    /// </summary>
    public abstract UserGroupMemberPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserGroupMember prevlast, int? maxblocks = null);
    public abstract IEnumerable<UserGroupMember> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserGroupMember prevlast);
    #endregion

    #region Query Provider

    /// <summary>
    /// Fixes the set type IDs for membership providers. Both the set and the parent set are the
    /// membership set.
    /// </summary>
    public abstract class QueryProviderBase : QueryGenerator
    {
       public override string SetTypeID { get { return "UserGroupMemberSetDS" ; } }
       public override string ParentSetTypeID { get { return "UserGroupMemberSetDS" ; } }
    }
    /// <summary>
    /// Provider for the "this" node that points back to the current table. It has no parser, and it
    /// hands property lookups on to the next node's provider.
    /// </summary>
    public class CurrentTableQueryProvider : QueryGenerator
    {
       public override string SetTypeID { get { return "UserGroupMemberSetDS" ; } }
       public override string ParentSetTypeID { get { return "UserGroupMemberSetDS" ; } }
       public override IExpressionNode CreateParser()
         {
            // No parser is returned, so nothing can be parsed through this provider.
            return null ;
         }

       private SortToken[] _keys = null ;
       
       public CurrentTableQueryProvider(SortToken[] keys)
       {
          _keys = keys ;
       }

       /// <summary>
       /// The copy shares the _keys array and the parameter p with the original. It does not clone
       /// them.
       /// </summary>
       public override QueryGenerator CreateCopy()
         {
            return new CurrentTableQueryProvider(_keys){p = p };
         }
         
       /// <summary>
       /// A lookup by name always succeeds with an empty result and adds one step, so "this" adds
       /// nothing to a path.
       /// </summary>
       public override string GetEntityProperty(CallContext cntx, object item, String Name, ref int steps, ref bool term, out bool expr, out bool suc)
       {
          suc = true;
          expr = true;
          steps = steps + 1;
          return "" ;
       }
       public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
         { 
            steps = steps + 1;
            // Counts a step, then asks the provider of the node chosen after "this" to produce the
            // property, so the path continues as if "this" were absent.
            return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc) ;
         }
       public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
         { 
            steps = steps + 1;
            return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc) ;
         }
    }
    /// <summary>
    /// Holds the query state for one sort chain. That state is the source sequence, the key columns
    /// used for stable ordering, and the compiled filter. Subclasses supply GenQuery for the
    /// in-memory or LINQ path, and RepoSqlQuery builds the SQL path from the same state.
    /// </summary>
    public abstract class QueryProvider : QueryProviderBase
    {
       #region QueryCommandGenerator
       /// <summary>
       /// Names of the key columns appended as orderings after the lead column, and used when
       /// building the last-item predicate.
       /// </summary>
       protected string[] _keys = null ;
       

       /// <summary>
       /// Key sort tokens used by the reference providers. RepoSqlQuery copies their names into
       /// _keys the first time it runs.
       /// </summary>
       protected SortToken[] _skeys = null ;

       /// <summary>
       /// The sequence GenQuery orders and filters. The Queryable operators are used when it is an
       /// IQueryable, and the Enumerable ones otherwise.
       /// </summary>
       public IEnumerable<UserGroupMember> Source { get ; set ; }
       public bool IsMainList { get { return true ; } }
       public abstract IEnumerable<UserGroupMember> GenQuery(CallContext cntx, UserGroupMember lastItem, out bool suc);

       public override IExpressionNode CreateParser()
         {
            return new UserGroupMemberFilter();
         }
       /// <summary>
       /// Lambda parameter reused across calls when no compiled filter supplies one. The seq-filter
       /// cache compares parameters by reference, so reuse lets cached predicates be found again.
       /// </summary>
       protected ParameterExpression curr_lambda_para = null;
       /// <summary>
       /// Stands in for a null filter node, because a Dictionary cannot hold a null key.
       /// </summary>
       private static IExpressionNode _nullExprKey = new UserGroupMemberFilter();
       /// <summary>
       /// Static cache shared by all providers: filter node → [expression, filter code text,
       /// compiled delegate], in that order. InitQuery reads and writes it, and InitGlobalFilter
       /// and RemoveFilter clear or remove entries.
       /// </summary>
       protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
       /// <summary>
       /// Static cache of last-item predicates: key → [expression, delegate, parameter, parsed
       /// node]. GenSeqPredicates clears it before adding a new key, so it holds at most one key at
       /// a time.
       /// </summary>
       protected static Dictionary<String, ArrayList> SeqFilters = new Dictionary<String, ArrayList>();

       /// <summary>
       /// Locked read of the shared predicate cache. The matching writes in InitQuery and
       /// InitGlobalFilter lock the same dictionary.
       /// </summary>
       private static bool TryGetPredicates(IExpressionNode k, out ArrayList l)
         {
            lock (Predicates) return Predicates.TryGetValue(k, out l) ;
         }

       private static bool TryGetSeqFilter(string k, out ArrayList l)
         {
            lock (SeqFilters) return SeqFilters.TryGetValue(k, out l) ;
         }

       /// <summary>
       /// LocalFilterExpr and CurrFilterExpr both hold the node last given to InitQuery.
       /// RepoSqlQuery reads CurrFilterExpr to write the WHERE text.
       /// </summary>
       protected IExpressionNode LocalFilterExpr = null;
       public IExpressionNode CurrFilterExpr = null;
       public IExpressionNode BuildinFilterExpr = null;
       /// <summary>
       /// _currFilter is the expression form for IQueryable sources. _currFilter0 is the same
       /// filter compiled for in-memory sequences. InitQuery keeps both in step.
       /// </summary>
       protected Expression<Func<UserGroupMember, bool>> _currFilter = null;
       protected Func<UserGroupMember, bool> _currFilter0 = null;
       public string FilterExprCode = "";

       public QueryProvider()
       {
       }
       
       /// <summary>
       /// Builds a predicate from lastItem for continuing after that item. The filter text comes
       /// from GetSeqFilterExpression over the key columns. It is parsed with this provider's
       /// parser and compiled with lastItem as a constant. The return is null with no lastItem, and
       /// null with suc=false when the text cannot be produced or parsed. Otherwise it returns the
       /// parsed node, and pred and pred0 hold the predicate.
       /// </summary>
       protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserGroupMember lastItem, string[] Keys, ParameterExpression parm, out Expression<Func<UserGroupMember, bool>> pred, out Func<UserGroupMember, bool> pred0, out bool suc)
         {
            suc = true ;
            pred = null ;
            pred0 = null;
            IExpressionNode seqExpr = null ;
            if (lastItem != null)
              {
                 string seqExprStr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc) ;
                 if (!suc) return null;
                 // The cache key joins both key values with the filter text. For UserGroupID "g1",
                 // UserID "u7" and text T it is "g1_u7_(T)".
                 string cacheKey = lastItem.UserGroupID + "_" + lastItem.UserID + "_(" + seqExprStr + ")" ;
                 ArrayList seqList = null ;
                 // The outer lock keeps lookup and rebuild together. Monitor locks are reentrant,
                 // so the inner locks on SeqFilters taken by the same thread do not block.
                 lock (SeqFilters)
                 if (!TryGetSeqFilter(cacheKey, out seqList) || (seqList[2] as ParameterExpression) != parm)
                   {
                      // A hit is rebuilt when the cached parameter is a different object, because
                      // a lambda body must use the ParameterExpression of the lambda it is
                      // combined with.
                      IExpressionNode inode = CreateParser() ;
                      IExpressionNode seqfExpr = ParseBlock(inode, seqExprStr) ;
                      // The text must parse completely into the root node. A partial parse sets
                      // suc=false and returns null.
                      if (seqfExpr != null && inode == seqfExpr)
                        {
                           ConstantExpression lastItemAcc3 = Expression.Constant(lastItem);
                           string errormsg ;
                           // lastItem enters the expression as a constant, so the compiled
                           // predicate compares each row with that fixed item.
                           Expression _currExpr = seqfExpr.Output(parm, lastItemAcc3, false, out errormsg) ;
                           pred = Expression.Lambda<Func<UserGroupMember, bool>>(_currExpr, parm);
                           // Compiled once here, so the in-memory path can use pred0 without
                           // compiling on each row.
                           pred0 = pred.Compile() ;
                           if (seqList == null)
                             {
                                seqList = new ArrayList() ;
                                seqList.Add(pred) ;
                                seqList.Add(pred0) ;
                                seqList.Add(parm) ;
                                seqList.Add(inode) ;
                                // The cache is cleared before the new key is added, so only the
                                // latest last-item predicate is kept.
                                lock (SeqFilters) { SeqFilters.Clear() ; SeqFilters[cacheKey] = seqList ; }
                             }
                           else
                             {
                                // A hit with a different parameter is updated in place in the same
                                // ArrayList, with the slot order kept.
                                seqList[0] = pred ;
                                seqList[1] = pred0 ;
                                seqList[2] = parm ;
                                seqList[3] = inode ;
                             }
                           seqExpr = inode ;
                        }
                      else suc = false ;
                   }
                 else
                   {
                      // Cache hit with the same parameter: the stored expression, delegate and
                      // parsed node are reused without parsing again.
                      pred = seqList[0] as Expression<Func<UserGroupMember, bool>>;
                      pred0 = seqList[1] as Func<UserGroupMember, bool> ;
                      seqExpr = seqList[3] as IExpressionNode ;
                   }
                 return seqExpr ;
              }
            else return null;
         }

       /// <summary>
       /// Produces the text that reads a column from lastItem, with the provider's Path in front.
       /// For "UserID" with Path "" the text is "lastItem.UserID". For the three Boolean? columns,
       /// a null value gives the literal "null" and expr=false, so callers do not add the lastItem
       /// prefix.
       /// </summary>
       public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
         {
            expr = true ;
            suc = true ;
            UserGroupMember valitem = GetItem(item, false) ;
            switch (Name)
              {
                 case "UserGroupID" : 
                    { term = true ; return "lastItem." + Path + "UserGroupID" ; }
                 case "UserID" : 
                    { term = true ; return "lastItem." + Path + "UserID" ; }
                 // valitem comes from GetItem, so these null checks read the actual value on the
                 // item that Path reaches.
                 case "AccessDenied" : { term = true ; if (valitem.AccessDenied == null) {expr = false ; return "null" ;} else return "lastItem." + Path + "AccessDenied" ; }
                case "ActivityNotification" : { term = true ; if (valitem.ActivityNotification == null) {expr = false ; return "null" ;} else return "lastItem." + Path + "ActivityNotification" ; }
                case "SubscribedTo" : { term = true ; if (valitem.SubscribedTo == null) {expr = false ; return "null" ;} else return "lastItem." + Path + "SubscribedTo" ; }
              }
            // Names that match no column set suc=false and return an empty string.
            suc = false ;
            return "" ;
         }
       public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
         {
            return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc) ;
         }
       /// <summary>
       /// Node-based form of the lookup. With Prefix false the result omits "lastItem.", which lets
       /// a caller up the chain add it once. A reference node hands off to the provider of its next
       /// node, which extends the path.
       /// </summary>
       public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
         {
            expr = true ;
            suc = true ;
            // When the previous node is a reference, GetItem reads only the last path segment from
            // item.
            UserGroupMember valitem = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess) ;
            switch (Node.Name)
              {
                 case "UserGroupID" : 
                    { term = true ; if (Prefix) return "lastItem." + Path + "UserGroupID" ; return Path + "UserGroupID" ;}
                 case "UserID" : 
                    { term = true ; if (Prefix) return "lastItem." + Path + "UserID" ; return Path + "UserID" ;}
                 case "AccessDenied" : 
                    { term = true ; if (valitem.AccessDenied == null) {expr = false ; return "null" ;} if (Prefix) return "lastItem." + Path + "AccessDenied" ; return Path + "AccessDenied" ;}
                 case "ActivityNotification" : 
                    { term = true ; if (valitem.ActivityNotification == null) {expr = false ; return "null" ;} if (Prefix) return "lastItem." + Path + "ActivityNotification" ; return Path + "ActivityNotification" ;}
                 case "SubscribedTo" : 
                    { term = true ; if (valitem.SubscribedTo == null) {expr = false ; return "null" ;} if (Prefix) return "lastItem." + Path + "SubscribedTo" ; return Path + "SubscribedTo" ;}
                 case "UserGroupRef" :
                    	 {
		                   // A reference with no next node has no column to reach, so the lookup
		                   // fails.
		                   if (Node.CurrThenBy == null) { suc = false ; return null ; }
		                   steps = steps + 1 ;
 String strTemp ;
 // The child provider's Path becomes this Path plus "UserGroupRef.". The child then returns text
 // such as "UserGroupRef.X", and its GetItem follows the same property from the membership item.
 string newPath = Node.CurrThenBy.Provider.Path; Node.CurrThenBy.Provider.Path = Path + "UserGroupRef."; 
 UserGroupMember currEntity = valitem;
 // With a context, a reference that is not loaded is fetched through a new repository from the
 // context's database, so the child can read values from it.
 if (cntx != null && currEntity. UserGroupRef == null) 
		                       {
		                          var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupMemberRepo() ; 
		                          currEntity.UserGroupRef = repo.LoadUpperUserGroupRef(cntx, currEntity) ;
		                       }
		                   if (Prefix)
		                     {
		                        // The child is always asked without the prefix. "lastItem." is
		                        // added here only when the child's result is an expression, so a
		                        // literal "null" stays bare.
		                        string op = Node.CurrThenBy.Provider.GetEntityProperty(cntx, valitem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
		                        if (expr) strTemp = "lastItem." + op ; else strTemp = op ;
		                    } 
		                   else
		                      strTemp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, valitem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc) ; 
		                   // A failure anywhere down the chain returns null, and suc stays false
		                   // for the caller.
		                   if (!suc) return null ;			                     
		                   return strTemp ; 
 	                    }
                 // Same steps as UserGroupRef, following the UserRef reference and loading it with
                 // LoadUpperUserRef.
                 case "UserRef" :
                    	 {
		                   if (Node.CurrThenBy == null) { suc = false ; return null ; }
		                   steps = steps + 1 ;
 String strTemp ;
 string newPath = Node.CurrThenBy.Provider.Path; Node.CurrThenBy.Provider.Path = Path + "UserRef."; 
 UserGroupMember currEntity = valitem;
 if (cntx != null && currEntity. UserRef == null) 
		                       {
		                          var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupMemberRepo() ; 
		                          currEntity.UserRef = repo.LoadUpperUserRef(cntx, currEntity) ;
		                       }
		                   if (Prefix)
		                     {
		                        string op = Node.CurrThenBy.Provider.GetEntityProperty(cntx, valitem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
		                        if (expr) strTemp = "lastItem." + op ; else strTemp = op ;
		                    } 
		                   else
		                      strTemp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, valitem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc) ; 
		                   if (!suc) return null ;			                     
		                   return strTemp ; 
 	                    }
               }
            suc = false ;
            return "" ;
         }

       /// <summary>
       /// Resolves the object the current Path points at, by reflection. An empty Path returns item
       /// itself. Otherwise each dot-separated property is followed from item. The result is cast
       /// to UserGroupMember, so a non-membership target gives null.
       /// </summary>
       protected UserGroupMember GetItem(object item, bool last)
         { 
            if (Path.Trim() == "") 
               return item as UserGroupMember ; 
            else
              {
                 // The trailing dot is removed before splitting. Path "A.B." gives ["A","B"].
                 string[] paths = Path.TrimEnd('.').Split('.') ; 
                 object tgt = item ;
                 if (last)
                   {
                      // With last set, only the final segment is read, and it is read directly on
                      // item. For "A.B." this is item.B.
                      PropertyInfo p = tgt.GetType().GetProperty(paths[paths.Length - 1]) ;
                      tgt = p.GetValue(tgt, null) ;
                   }
                 else
                   for (int i = 0; i < paths.Length; i++) 
                     {
                        PropertyInfo p = tgt.GetType().GetProperty(paths[i]) ;
                        tgt = p.GetValue(tgt, null) ;
                     }
                 return tgt as UserGroupMember ; 
              }
         }
       /// <summary>
       /// Sets the filter without forcing a rebuild, so a filter node already in the shared cache
       /// is reused.
       /// </summary>
       public void InitQuery(IExpressionNode pexpr)
         {
            InitQuery(pexpr, false) ;
         }

       /// <summary>
       /// Makes pexpr the current filter. It compiles pexpr and combines it with the global
       /// BuildinFilter, or it reuses the cached result for the same node unless refresh is set.
       /// Null pexpr gives a filter that is only the global part, or no filter at all.
       /// </summary>
       public void InitQuery(IExpressionNode pexpr, bool refresh)
         {
            LocalFilterExpr = pexpr;
            ArrayList predicateList;
            // Null maps to the shared sentinel key, so "no local filter" is cached like any other
            // node.
            IExpressionNode k = pexpr != null ? pexpr : _nullExprKey ;
            if (refresh || !TryGetPredicates(k, out predicateList))
              {
                 predicateList = new ArrayList();
                 Expression<Func<UserGroupMember, bool>> _localFilter ;
                 if (pexpr != null)
                   {
                      // The global filter's own parameter is used when one exists, so the bodies
                      // of the local and global filters can be combined into one lambda.
                      ParameterExpression p1 = BuildinFilter == null ? Expression.Parameter(typeof(UserGroupMember), "d") : BuildinFilter.Parameters[0];
                      Expression _currExpr = pexpr.Output(p1, out FilterExprCode);
                      _localFilter = Expression.Lambda<Func<UserGroupMember, bool>>(_currExpr, p1);
                   }
                 else _localFilter = null ;
                 // Without a global filter the local one is used alone. A null local filter leaves
                 // both _currFilter and _currFilter0 null, so GenQuery applies no filter.
                 if (BuildinFilter == null)
                 {
                    _currFilter = _localFilter ;
                    _currFilter0 = _currFilter == null ? null : _currFilter.Compile() ;
                 }
                 else
                  if (_localFilter != null) 
                   {
                       ParameterExpression p2 = BuildinFilter.Parameters[0];
                       // The global filter only applies to items whose IsRecorded is true:
                       // (!d.IsRecorded || global).
                       MemberExpression fieldExpression = Expression.PropertyOrField(p2, "IsRecorded");
                       var isDelFilter = Expression.Not(fieldExpression);
                       BinaryExpression binaryExpression = Expression.OrElse(isDelFilter, BuildinFilter.Body);
                       // Result: (!d.IsRecorded || global) && local, with a single parameter
                       // shared by all parts.
                       _currFilter = Expression.Lambda<Func<UserGroupMember, bool>>(Expression.AndAlso(binaryExpression, _localFilter.Body), new ParameterExpression[] { p2 });
                       _currFilter0 = _currFilter.Compile();
                  }
                 else
                   {
                       // No local filter, so the filter is only the IsRecorded-guarded global
                       // part.
                       ParameterExpression p2 = BuildinFilter.Parameters[0];
                       MemberExpression fieldExpression = Expression.PropertyOrField(p2, "IsRecorded");
                       var isDelFilter = Expression.Not(fieldExpression);
                       BinaryExpression binaryExpression = Expression.OrElse(isDelFilter, BuildinFilter.Body);
                       _currFilter = Expression.Lambda<Func<UserGroupMember, bool>>(binaryExpression, new ParameterExpression[] { p2 });
                       _currFilter0 = _currFilter.Compile();
                   }
                 // Slot order [expression, code text, delegate] must match the reads in the
                 // cache-hit branch below.
                 predicateList.Add (_currFilter);
                 predicateList.Add (FilterExprCode);
                 predicateList.Add (_currFilter0);
                 // Add throws on a key that already exists, so the indexer is used when an entry
                 // is already cached.
                 lock (Predicates) { if (!Predicates.ContainsKey(k)) Predicates.Add(k, predicateList) ; else Predicates[k] = predicateList; }
              }
            else
              {
                 // On a hit, FilterExprCode is restored from the cache too, so NextFilters and
                 // callers see the code of the cached filter.
                 _currFilter = predicateList[0] as Expression<Func<UserGroupMember, bool>>;
                 FilterExprCode = predicateList[1] as string;
                 _currFilter0 = predicateList[2] as Func<UserGroupMember, bool> ;
              }
            // Stored last, whether or not the cache was hit. RepoSqlQuery uses it to write the
            // WHERE clause.
            CurrFilterExpr = pexpr ;
         }

       /// <summary>
       /// Global filter shared by every provider. It is kept as an expression and as a compiled
       /// delegate, and InitQuery combines it into each filter it builds.
       /// </summary>
       protected static Expression<Func<UserGroupMember, bool>> BuildinFilter = null ;
       protected static Func<UserGroupMember, bool> BuildinFilter0 = null ;

       /// <summary>
       /// Each non-null call ANDs pexpr onto the existing global filter instead of replacing it. It
       /// returns the code text of the expression just added, not of the combined filter.
       /// </summary>
       public static string InitGlobalFilter(IExpressionNode pexpr)
         {
            // Passing null resets the global filter and returns an empty code string. The
            // Predicates cache is cleared too, since its entries used the previous filter.
            if (pexpr == null) 
              {
                 lock (Predicates) Predicates.Clear();
                 BuildinFilter = null ;
                 BuildinFilter0 = null ;
                 return "";
              }
            else 
              {
                 if (Predicates != null) lock (Predicates) Predicates.Clear();
                 string FilterExprCode ;
                 
                 // First global filter: a new parameter named "d" is created, and later additions
                 // reuse it.
                 if (BuildinFilter == null)
                   {
                      ParameterExpression p1 = Expression.Parameter(typeof(UserGroupMember), "d");
                      Expression _currExpr = pexpr.Output(p1, true, out FilterExprCode);
                      BuildinFilter = Expression.Lambda<Func<UserGroupMember, bool>>(_currExpr, p1);
                      BuildinFilter0 = BuildinFilter.Compile();
                   }
                 else
                   {
                       // Later calls reuse the existing parameter and AND the new body on. Two
                       // calls with a and b give d => a && b.
                       ParameterExpression p2 = BuildinFilter.Parameters[0];
                       Expression _currExpr = pexpr.Output(p2, true, out FilterExprCode);
                       BinaryExpression binaryExpression = Expression.AndAlso(BuildinFilter.Body, _currExpr);
                       BuildinFilter = Expression.Lambda<Func<UserGroupMember, bool>>(binaryExpression, new ParameterExpression[] { p2 });
                       BuildinFilter0 = BuildinFilter.Compile();
                   }
                 return FilterExprCode;
              }
         }

       /// <summary>
       /// Drops one cached compiled filter, so the next InitQuery for that node compiles it again.
       /// </summary>
       public void RemoveFilter(IExpressionNode key)
       {
          lock (Predicates) Predicates.Remove(key) ;
       }

       #region SQL specifications
       /// <summary>
       /// Builds the SQL order and filter for this chain into a new SqlQueryExpr, collecting joins
       /// in a new SetRefTree. ORDER text comes from the lead sorter and from key columns not on
       /// its path. WHERE text combines, in this order: the last-item predicate, the current filter
       /// and the context filter. Each extra part is added with "( … ) And ( … )". suc=false with
       /// null means the last-item predicate failed.
       /// </summary>
       public SqlQueryExpr RepoSqlQuery(CallContext cntx, UserGroupMemberRepoBase repo, IRepoSpecs rspecs, UserGroupMember lastItem, out bool suc, out SetRefTree joins)
         {
            // Reference providers keep key tokens. Their names are copied into _keys once, so the
            // key handling below and GenSeqPredicates see plain names.
            if (_keys == null && _skeys != null)
              {
                 List<string> lsKeys = new List<string>() ;
                 foreach (SortToken tk in _skeys) lsKeys.Add(tk.Name) ;
                 _keys = lsKeys.ToArray() ;
              }
            suc = true ;
            SqlQueryExpr queryexpr = new SqlQueryExpr() ;
            joins = new SetRefTree() ;
            // The lead sorter writes its ORDER BY term first. A reference sorter also adds join
            // entries.
            Sorter.ToSql(cntx, rspecs, queryexpr, joins) ;
            if (_keys != null && _keys.Length > 0)
            {
                 var keys = Sorter.ThenBys ;
                 var q = keys.Where(d => _keys.Contains(d.Name)) ;
                 var fpath = Sorter.ForwardPath ;
   	             foreach (SortToken tk in q) 
                     {
		                // Key columns reached through a reference, or directly after one, are
		                // skipped. They belong to another table.
		                if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess)) continue ;
		                bool IsOnBackPath = false ;
                        foreach (SortToken f in fpath) 
                          {
                             if (f.Name == tk.Name)
                               {
                                  IsOnBackPath = true ;
                                  break ;
                               }
                          }
                        // A key already on the sorter's forward path is skipped, so no column is
                        // ordered twice. Keys that are added take the lead's direction.
                        if (!IsOnBackPath)
                          {
                             tk.CurrDir = Sorter.CurrDir ;
                             tk.ToSql(cntx, rspecs, queryexpr, joins) ; 
                          }
                     }
            }
            Expression<Func<UserGroupMember, bool>> seqfilter = null;
            Func<UserGroupMember, bool> seqfilter0 = null;

            ParameterExpression p ;
            // The parameter is shared with the current filter when there is one, so the cached
            // last-item predicate matches it.
            if (_currFilter != null) p = _currFilter.Parameters[0] ;
            else
              {
                 if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupMember), "d") ;
                 p = curr_lambda_para ;
              }
            // With a null lastItem, seqExpr is null and suc stays true. Only a failed last-item
            // predicate ends the method with null.
            IExpressionNode  seqExpr = GenSeqPredicates(cntx, lastItem, _keys, p, out seqfilter, out seqfilter0, out suc) ;
            if (!suc) return null ;
            if (seqExpr != null) 
              {
                 // The last-item predicate is written first. FilterExprCode is overwritten by each
                 // ToSql call below, so it ends with the code of the last part written.
                 seqExpr.ToSql(cntx, rspecs, queryexpr, joins, lastItem, false, out FilterExprCode) ;
                 if (CurrFilterExpr != null) 
                    {
                       SqlQueryExpr curr1 = new SqlQueryExpr() ;
                       CurrFilterExpr.ToSql(cntx, rspecs, curr1, joins, lastItem, false, out FilterExprCode) ;
                       // Current filter C is wrapped with last-item predicate S as "( S ) And ( C
                       // )".
                       queryexpr.FilterExpr.Insert(0, "( ");
                       queryexpr.FilterExpr.Append(" ) And ( " + curr1.FilterExpr.ToString() + " )");
                    }
                 if (cntx.ContextFilterExpr("UserGroupMember") != null && cntx.ContextFilterExpr("UserGroupMember") is IExpressionNode) 
                   {
                       IExpressionNode bltFilterExpr = cntx.ContextFilterExpr("UserGroupMember") as IExpressionNode;
                       SqlQueryExpr bs1 = new SqlQueryExpr() ;
                       bltFilterExpr.ToSql(cntx, rspecs, bs1, joins, lastItem, false, out FilterExprCode) ;
                       // Context filter B is appended after C as "( S ) And ( C ) And ( B )".
                       // Without C it becomes "( S ) And ( B )".
                       if (CurrFilterExpr != null) 
                           queryexpr.FilterExpr.Append(" And ( " + bs1.FilterExpr.ToString() + " )");
                       else
                         {
                           queryexpr.FilterExpr.Insert(0, "( ");
                           queryexpr.FilterExpr.Append(" ) And ( " + bs1.FilterExpr.ToString() + " )");
                         }
                   }
              }
            else
              if (CurrFilterExpr != null) 
                 {
                    // Without a last-item predicate the current filter is written directly, and a
                    // context filter wraps it as "( C ) And ( B )".
                    CurrFilterExpr.ToSql(cntx, rspecs, queryexpr, joins, lastItem, false, out FilterExprCode) ;
                    if (cntx.ContextFilterExpr("UserGroupMember") != null && cntx.ContextFilterExpr("UserGroupMember") is IExpressionNode) 
                      {
                          IExpressionNode bltFilterExpr = cntx.ContextFilterExpr("UserGroupMember") as IExpressionNode;
                          SqlQueryExpr bs1 = new SqlQueryExpr() ;
                          bltFilterExpr.ToSql(cntx, rspecs, bs1, joins, lastItem, false, out FilterExprCode) ;
                          queryexpr.FilterExpr.Insert(0, "( ");
                          queryexpr.FilterExpr.Append(" ) And ( " + bs1.FilterExpr.ToString() + " )");
                      }
                 }
              else
               if (cntx.ContextFilterExpr("UserGroupMember") != null && cntx.ContextFilterExpr("UserGroupMember") is IExpressionNode) 
                 {
                     IExpressionNode bltFilterExpr = cntx.ContextFilterExpr("UserGroupMember") as IExpressionNode;
                     // With neither of the other parts, the WHERE text is the context filter
                     // alone.
                     bltFilterExpr.ToSql(cntx, rspecs, queryexpr, joins, lastItem, false, out FilterExprCode) ;
                 }
            return queryexpr ;
         }
       #endregion
       #endregion
    }
    #endregion



    #region 'yield return' expression based query 

    /// <summary>
    /// Provider for a sort that starts at UserGroupID. It orders Source by that column, follows the
    /// chain and adds key tie-breakers, then applies the last-item and current filters.
    /// </summary>
    public class QueryFromUserGroupID : QueryProvider
    {
       public QueryFromUserGroupID(string[] keys)
       {
          _keys = keys;
       }
       
       public override QueryGenerator CreateCopy()
         {
            // The copy shares the key array and the lambda parameter p with the original.
            return new QueryFromUserGroupID(_keys){p = p, _keys = _keys};
         }
      /// <summary>
      /// Returns the ordered, filtered sequence without running it, or null with suc=false when a
      /// step fails. lastItem null means no last-item predicate.
      /// </summary>
      public override IEnumerable<UserGroupMember> GenQuery(CallContext cntx, UserGroupMember lastItem, out bool suc)
      {
         suc = true;

         IEnumerable<UserGroupMember> lst ;
         // The first ordering is OrderBy or OrderByDescending on UserGroupID. The Queryable
         // overload is used for IQueryable sources, so the ordering can run in the data source.
         if (Sorter.Ascending) { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderBy(d => d.UserGroupID); else lst = Source.OrderBy(d => d.UserGroupID); }
         else                  { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderByDescending(d => d.UserGroupID); else lst = Source.OrderByDescending(d => d.UserGroupID); }

         // The node chosen after the lead continues the ordering, and each Append turns into
         // ThenBy on the ordered sequence.
         if (Sorter.CurrThenBy != null)  
           { 
              Sorter.CurrThenBy.Node.UpdateQuery<UserGroupMember>(ref lst, out suc) ;
              if (!suc) return null ;
           }
           
            // The remaining key columns (here UserID) are appended in the lead's direction, which
            // makes the order total and deterministic.
            if (_keys != null && _keys.Length > 0)
              {
                 var keys = Sorter.ThenBys ;
                 var q = keys.Where(d => _keys.Contains(d.Name)) ;
                 var fpath = Sorter.ForwardPath ;
   	             foreach (SortToken tk in q) 
	                {
		                if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess)) continue ;
		                bool IsOnBackPath = false ;
                        foreach (SortToken f in fpath) 
                          {
                             if (f.Name == tk.Name)
                               {
                                  IsOnBackPath = true ;
                                  break ;
                               }
                          }
                        if (!IsOnBackPath)
                          {
                             tk.CurrDir = Sorter.CurrDir ;
                             SortNode sn ;
                             // Append sees an ordered sequence, so this adds ThenBy or
                             // ThenByDescending instead of restarting the order.
                             tk.Node.Append(ref lst, Sorter.Ascending, out sn, out suc); 
                             if (!suc) return null ;
                          }
                   }
              
         }
         Expression<Func<UserGroupMember, bool>> seqfilter = null;
         Func<UserGroupMember, bool> seqfilter0 = null;
         
         ParameterExpression p ;
         // The filter's parameter is used when there is one, so the last-item and current bodies
         // can share one lambda.
         if (_currFilter != null) p = _currFilter.Parameters[0] ;
         else
           {
              if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupMember), "d") ;
              p = curr_lambda_para ;
           }
         // Builds the last-item predicate. On failure the query is abandoned with null.
         GenSeqPredicates(cntx, lastItem, _keys, p, out seqfilter, out seqfilter0, out suc) ;
         if (!suc) return null ;
         if (_currFilter != null)
         {
            if (seqfilter == null)
              {
                 // Without a last-item predicate the current filter is applied alone.
                 seqfilter = _currFilter ;
                 seqfilter0 = _currFilter0 ;
              }
            else
            {
              // Both bodies use parameter p, so they can be ANDed directly into one lambda.
              seqfilter = Expression.Lambda<Func<UserGroupMember, bool>>(Expression.AndAlso(seqfilter.Body, _currFilter.Body), new ParameterExpression[] { p });

              // The old delegate is copied into f1 first. A lambda that captured seqfilter0 itself
              // would see the new value and call itself without end.
              Func<UserGroupMember, bool> f1 = seqfilter0 ;
              seqfilter0 = (d) => { return f1(d) && _currFilter0(d) ; } ;
        }
         }
         if (seqfilter != null)
         {
            // The expression runs for queryable sequences and the compiled delegate for in-memory
            // ones, so the filter stays in the same execution model as the ordering.
            if (lst is IQueryable<UserGroupMember>) lst = (lst as IQueryable<UserGroupMember>).Where(seqfilter);
            else lst = lst.Where(seqfilter0);
         }
         return lst;
      }
    }

    /// <summary>
    /// Same steps as QueryFromUserGroupID, with UserID as the lead column. UserGroupID is its key
    /// tie-breaker.
    /// </summary>
    public class QueryFromUserID : QueryProvider
    {
       public QueryFromUserID(string[] keys)
       {
          _keys = keys;
       }
       
       public override QueryGenerator CreateCopy()
         {
            return new QueryFromUserID(_keys){p = p, _keys = _keys};
         }
      public override IEnumerable<UserGroupMember> GenQuery(CallContext cntx, UserGroupMember lastItem, out bool suc)
      {
         suc = true;

         IEnumerable<UserGroupMember> lst ;
         // String column: ordinal order follows the comparer that the Source's execution model
         // uses.
         if (Sorter.Ascending) { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderBy(d => d.UserID); else lst = Source.OrderBy(d => d.UserID); }
         else                  { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderByDescending(d => d.UserID); else lst = Source.OrderByDescending(d => d.UserID); }

         if (Sorter.CurrThenBy != null)  
           { 
              Sorter.CurrThenBy.Node.UpdateQuery<UserGroupMember>(ref lst, out suc) ;
              if (!suc) return null ;
           }
           
            if (_keys != null && _keys.Length > 0)
              {
                 var keys = Sorter.ThenBys ;
                 var q = keys.Where(d => _keys.Contains(d.Name)) ;
                 var fpath = Sorter.ForwardPath ;
   	             foreach (SortToken tk in q) 
	                {
		                if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess)) continue ;
		                bool IsOnBackPath = false ;
                        foreach (SortToken f in fpath) 
                          {
                             if (f.Name == tk.Name)
                               {
                                  IsOnBackPath = true ;
                                  break ;
                               }
                          }
                        if (!IsOnBackPath)
                          {
                             tk.CurrDir = Sorter.CurrDir ;
                             SortNode sn ;
                             tk.Node.Append(ref lst, Sorter.Ascending, out sn, out suc); 
                             if (!suc) return null ;
                          }
                   }
              
         }
         Expression<Func<UserGroupMember, bool>> seqfilter = null;
         Func<UserGroupMember, bool> seqfilter0 = null;
         
         ParameterExpression p ;
         if (_currFilter != null) p = _currFilter.Parameters[0] ;
         else
           {
              if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupMember), "d") ;
              p = curr_lambda_para ;
           }
         GenSeqPredicates(cntx, lastItem, _keys, p, out seqfilter, out seqfilter0, out suc) ;
         if (!suc) return null ;
         if (_currFilter != null)
         {
            if (seqfilter == null)
              {
                 seqfilter = _currFilter ;
                 seqfilter0 = _currFilter0 ;
              }
            else
            {
              seqfilter = Expression.Lambda<Func<UserGroupMember, bool>>(Expression.AndAlso(seqfilter.Body, _currFilter.Body), new ParameterExpression[] { p });

              Func<UserGroupMember, bool> f1 = seqfilter0 ;
              seqfilter0 = (d) => { return f1(d) && _currFilter0(d) ; } ;
        }
         }
         if (seqfilter != null)
         {
            if (lst is IQueryable<UserGroupMember>) lst = (lst as IQueryable<UserGroupMember>).Where(seqfilter);
            else lst = lst.Where(seqfilter0);
         }
         return lst;
      }
    }

    /// <summary>
    /// Same steps with the Boolean? AccessDenied column as the lead. Both key columns follow as
    /// tie-breakers.
    /// </summary>
    public class QueryFromAccessDenied : QueryProvider
    {
       public QueryFromAccessDenied(string[] keys)
       {
          _keys = keys;
       }
       
       public override QueryGenerator CreateCopy()
         {
            return new QueryFromAccessDenied(_keys){p = p, _keys = _keys};
         }
      public override IEnumerable<UserGroupMember> GenQuery(CallContext cntx, UserGroupMember lastItem, out bool suc)
      {
         suc = true;

         IEnumerable<UserGroupMember> lst ;
         // Nullable ordering in LINQ to Objects puts null before false and true when ascending.
         if (Sorter.Ascending) { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderBy(d => d.AccessDenied); else lst = Source.OrderBy(d => d.AccessDenied); }
         else                  { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderByDescending(d => d.AccessDenied); else lst = Source.OrderByDescending(d => d.AccessDenied); }

         if (Sorter.CurrThenBy != null)  
           { 
              Sorter.CurrThenBy.Node.UpdateQuery<UserGroupMember>(ref lst, out suc) ;
              if (!suc) return null ;
           }
           
            if (_keys != null && _keys.Length > 0)
              {
                 var keys = Sorter.ThenBys ;
                 var q = keys.Where(d => _keys.Contains(d.Name)) ;
                 var fpath = Sorter.ForwardPath ;
   	             foreach (SortToken tk in q) 
	                {
		                if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess)) continue ;
		                bool IsOnBackPath = false ;
                        foreach (SortToken f in fpath) 
                          {
                             if (f.Name == tk.Name)
                               {
                                  IsOnBackPath = true ;
                                  break ;
                               }
                          }
                        if (!IsOnBackPath)
                          {
                             tk.CurrDir = Sorter.CurrDir ;
                             SortNode sn ;
                             tk.Node.Append(ref lst, Sorter.Ascending, out sn, out suc); 
                             if (!suc) return null ;
                          }
                   }
              
         }
         Expression<Func<UserGroupMember, bool>> seqfilter = null;
         Func<UserGroupMember, bool> seqfilter0 = null;
         
         ParameterExpression p ;
         if (_currFilter != null) p = _currFilter.Parameters[0] ;
         else
           {
              if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupMember), "d") ;
              p = curr_lambda_para ;
           }
         GenSeqPredicates(cntx, lastItem, _keys, p, out seqfilter, out seqfilter0, out suc) ;
         if (!suc) return null ;
         if (_currFilter != null)
         {
            if (seqfilter == null)
              {
                 seqfilter = _currFilter ;
                 seqfilter0 = _currFilter0 ;
              }
            else
            {
              seqfilter = Expression.Lambda<Func<UserGroupMember, bool>>(Expression.AndAlso(seqfilter.Body, _currFilter.Body), new ParameterExpression[] { p });

              Func<UserGroupMember, bool> f1 = seqfilter0 ;
              seqfilter0 = (d) => { return f1(d) && _currFilter0(d) ; } ;
        }
         }
         if (seqfilter != null)
         {
            if (lst is IQueryable<UserGroupMember>) lst = (lst as IQueryable<UserGroupMember>).Where(seqfilter);
            else lst = lst.Where(seqfilter0);
         }
         return lst;
      }
    }

    /// <summary>
    /// Same steps with the Boolean? ActivityNotification column as the lead. Both key columns are
    /// appended after it.
    /// </summary>
    public class QueryFromActivityNotification : QueryProvider
    {
       public QueryFromActivityNotification(string[] keys)
       {
          _keys = keys;
       }
       
       public override QueryGenerator CreateCopy()
         {
            return new QueryFromActivityNotification(_keys){p = p, _keys = _keys};
         }
      public override IEnumerable<UserGroupMember> GenQuery(CallContext cntx, UserGroupMember lastItem, out bool suc)
      {
         suc = true;

         IEnumerable<UserGroupMember> lst ;
         // Ordering on a nullable flag alone leaves many equal rows, so the key columns appended
         // below decide their order.
         if (Sorter.Ascending) { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderBy(d => d.ActivityNotification); else lst = Source.OrderBy(d => d.ActivityNotification); }
         else                  { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderByDescending(d => d.ActivityNotification); else lst = Source.OrderByDescending(d => d.ActivityNotification); }

         if (Sorter.CurrThenBy != null)  
           { 
              Sorter.CurrThenBy.Node.UpdateQuery<UserGroupMember>(ref lst, out suc) ;
              if (!suc) return null ;
           }
           
            if (_keys != null && _keys.Length > 0)
              {
                 var keys = Sorter.ThenBys ;
                 var q = keys.Where(d => _keys.Contains(d.Name)) ;
                 var fpath = Sorter.ForwardPath ;
   	             foreach (SortToken tk in q) 
	                {
		                if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess)) continue ;
		                bool IsOnBackPath = false ;
                        foreach (SortToken f in fpath) 
                          {
                             if (f.Name == tk.Name)
                               {
                                  IsOnBackPath = true ;
                                  break ;
                               }
                          }
                        if (!IsOnBackPath)
                          {
                             tk.CurrDir = Sorter.CurrDir ;
                             SortNode sn ;
                             tk.Node.Append(ref lst, Sorter.Ascending, out sn, out suc); 
                             if (!suc) return null ;
                          }
                   }
              
         }
         Expression<Func<UserGroupMember, bool>> seqfilter = null;
         Func<UserGroupMember, bool> seqfilter0 = null;
         
         ParameterExpression p ;
         if (_currFilter != null) p = _currFilter.Parameters[0] ;
         else
           {
              if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupMember), "d") ;
              p = curr_lambda_para ;
           }
         GenSeqPredicates(cntx, lastItem, _keys, p, out seqfilter, out seqfilter0, out suc) ;
         if (!suc) return null ;
         if (_currFilter != null)
         {
            if (seqfilter == null)
              {
                 seqfilter = _currFilter ;
                 seqfilter0 = _currFilter0 ;
              }
            else
            {
              seqfilter = Expression.Lambda<Func<UserGroupMember, bool>>(Expression.AndAlso(seqfilter.Body, _currFilter.Body), new ParameterExpression[] { p });

              Func<UserGroupMember, bool> f1 = seqfilter0 ;
              seqfilter0 = (d) => { return f1(d) && _currFilter0(d) ; } ;
        }
         }
         if (seqfilter != null)
         {
            if (lst is IQueryable<UserGroupMember>) lst = (lst as IQueryable<UserGroupMember>).Where(seqfilter);
            else lst = lst.Where(seqfilter0);
         }
         return lst;
      }
    }

    /// <summary>
    /// Same steps with the Boolean? SubscribedTo column as the lead, followed by both key columns.
    /// </summary>
    public class QueryFromSubscribedTo : QueryProvider
    {
       public QueryFromSubscribedTo(string[] keys)
       {
          _keys = keys;
       }
       
       public override QueryGenerator CreateCopy()
         {
            return new QueryFromSubscribedTo(_keys){p = p, _keys = _keys};
         }
      public override IEnumerable<UserGroupMember> GenQuery(CallContext cntx, UserGroupMember lastItem, out bool suc)
      {
         suc = true;

         IEnumerable<UserGroupMember> lst ;
         // Descending order is used when the lead node's Ascending is false. Keys appended later
         // follow the same direction.
         if (Sorter.Ascending) { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderBy(d => d.SubscribedTo); else lst = Source.OrderBy(d => d.SubscribedTo); }
         else                  { if (Source is IQueryable<UserGroupMember>) lst = (Source as IQueryable<UserGroupMember>).OrderByDescending(d => d.SubscribedTo); else lst = Source.OrderByDescending(d => d.SubscribedTo); }

         if (Sorter.CurrThenBy != null)  
           { 
              Sorter.CurrThenBy.Node.UpdateQuery<UserGroupMember>(ref lst, out suc) ;
              if (!suc) return null ;
           }
           
            if (_keys != null && _keys.Length > 0)
              {
                 var keys = Sorter.ThenBys ;
                 var q = keys.Where(d => _keys.Contains(d.Name)) ;
                 var fpath = Sorter.ForwardPath ;
   	             foreach (SortToken tk in q) 
	                {
		                if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess)) continue ;
		                bool IsOnBackPath = false ;
                        foreach (SortToken f in fpath) 
                          {
                             if (f.Name == tk.Name)
                               {
                                  IsOnBackPath = true ;
                                  break ;
                               }
                          }
                        if (!IsOnBackPath)
                          {
                             tk.CurrDir = Sorter.CurrDir ;
                             SortNode sn ;
                             tk.Node.Append(ref lst, Sorter.Ascending, out sn, out suc); 
                             if (!suc) return null ;
                          }
                   }
              
         }
         Expression<Func<UserGroupMember, bool>> seqfilter = null;
         Func<UserGroupMember, bool> seqfilter0 = null;
         
         ParameterExpression p ;
         if (_currFilter != null) p = _currFilter.Parameters[0] ;
         else
           {
              if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupMember), "d") ;
              p = curr_lambda_para ;
           }
         GenSeqPredicates(cntx, lastItem, _keys, p, out seqfilter, out seqfilter0, out suc) ;
         if (!suc) return null ;
         if (_currFilter != null)
         {
            if (seqfilter == null)
              {
                 seqfilter = _currFilter ;
                 seqfilter0 = _currFilter0 ;
              }
            else
            {
              seqfilter = Expression.Lambda<Func<UserGroupMember, bool>>(Expression.AndAlso(seqfilter.Body, _currFilter.Body), new ParameterExpression[] { p });

              Func<UserGroupMember, bool> f1 = seqfilter0 ;
              seqfilter0 = (d) => { return f1(d) && _currFilter0(d) ; } ;
        }
         }
         if (seqfilter != null)
         {
            if (lst is IQueryable<UserGroupMember>) lst = (lst as IQueryable<UserGroupMember>).Where(seqfilter);
            else lst = lst.Where(seqfilter0);
         }
         return lst;
      }
    }

    /// <summary>
    /// Provider for a sort that goes through the UserGroupRef reference. The referenced entity's
    /// sort nodes order the rows, and then the back-link key tokens do.
    /// </summary>
    public class QueryFromUserGroupRef : QueryProvider
    {
       public QueryFromUserGroupRef(SortToken[] keys)
       {
          _skeys = keys;
       }

       /// <summary>
       /// The set type is the referenced UserGroup set, and the parent is the membership set.
       /// </summary>
       public override string SetTypeID { get { return "UserGroupSetDS" ; } }
       public override string ParentSetTypeID { get { return "UserGroupMemberSetDS" ; } }
       public override QueryGenerator CreateCopy()
         {
            return new QueryFromUserGroupRef(_skeys){p = p, _skeys = _skeys};
         }
      public override IEnumerable<UserGroupMember> GenQuery(CallContext cntx, UserGroupMember lastItem, out bool suc)
      {
         suc = true;

         // Starts from an unordered projection of Source, so the reference sort's Append starts a
         // new OrderBy.
         IEnumerable<UserGroupMember> lst = Source.Select(d => d) ;
         SortNode backmbr ;
         // The reference node builds d.UserGroupRef and passes it to the next node. backmbr gives
         // back the node that actually ordered the rows.
         Sorter.Node.Append(ref lst, Sorter.Ascending, out backmbr, out suc) ;
         if (!suc) return null ;
         // Ordering continues from the node picked after the referenced column.
         if (backmbr != null && backmbr.CurrThenBy != null)  
           { 
              backmbr.CurrThenBy.UpdateQuery<UserGroupMember>(ref lst, out suc) ;
              if (!suc) return null ;
           }

         if (_skeys != null && _skeys.Length > 0)
           {
              // Every back-link key token is appended, each adding a ThenBy on a membership
              // column.
              foreach (SortToken tk in _skeys)
                {
                   tk.Node.Append(ref lst, Sorter.Ascending, out backmbr, out suc); 
                   if (!suc) return null ;
                }
           }
         Expression<Func<UserGroupMember, bool>> seqfilter = null;
         Func<UserGroupMember, bool> seqfilter0 = null;
         
         ParameterExpression p ;
         if (_currFilter != null) p = _currFilter.Parameters[0] ;
         else
           {
              if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupMember), "d") ;
              p = curr_lambda_para ;
           }
         // Key token names are passed as plain strings to the last-item predicate builder.
         var keys = new List<string>();
         if (_skeys != null)
         foreach (var c in _skeys) keys.Add(c.Name);
         GenSeqPredicates(cntx, lastItem, keys.ToArray(), p, out seqfilter, out seqfilter0, out suc) ;
         if (!suc) return null ;
         if (_currFilter != null)
         {
            if (seqfilter != null)
              {
              BinaryExpression e = Expression.AndAlso(seqfilter.Body, _currFilter.Body) ;
              seqfilter = Expression.Lambda<Func<UserGroupMember, bool>>(e, new ParameterExpression[] { p });

              Func<UserGroupMember, bool> f1 = seqfilter0 ;
              seqfilter0 = (d) => { return f1(d) && _currFilter0(d) ; } ;
             }
           else
             {
                seqfilter = _currFilter ;
                seqfilter0 = _currFilter0 ;
             }
         }
         if (seqfilter != null)
         {
            if (lst is IQueryable<UserGroupMember>) lst = (lst as IQueryable<UserGroupMember>).Where(seqfilter);
            else lst = lst.Where(seqfilter0);
         }
         return lst; 
      }
    }

    /// <summary>
    /// Same steps as QueryFromUserGroupRef, going through the UserRef reference into the User set.
    /// </summary>
    public class QueryFromUserRef : QueryProvider
    {
       public QueryFromUserRef(SortToken[] keys)
       {
          _skeys = keys;
       }

       public override string SetTypeID { get { return "UserSetDS" ; } }
       public override string ParentSetTypeID { get { return "UserGroupMemberSetDS" ; } }
       public override QueryGenerator CreateCopy()
         {
            return new QueryFromUserRef(_skeys){p = p, _skeys = _skeys};
         }
      public override IEnumerable<UserGroupMember> GenQuery(CallContext cntx, UserGroupMember lastItem, out bool suc)
      {
         suc = true;

         // A fresh projection, so the first Append here starts the ordering.
         IEnumerable<UserGroupMember> lst = Source.Select(d => d) ;
         SortNode backmbr ;
         Sorter.Node.Append(ref lst, Sorter.Ascending, out backmbr, out suc) ;
         if (!suc) return null ;
         if (backmbr != null && backmbr.CurrThenBy != null)  
           { 
              backmbr.CurrThenBy.UpdateQuery<UserGroupMember>(ref lst, out suc) ;
              if (!suc) return null ;
           }

         if (_skeys != null && _skeys.Length > 0)
           {
              foreach (SortToken tk in _skeys)
                {
                   tk.Node.Append(ref lst, Sorter.Ascending, out backmbr, out suc); 
                   if (!suc) return null ;
                }
           }
         Expression<Func<UserGroupMember, bool>> seqfilter = null;
         Func<UserGroupMember, bool> seqfilter0 = null;
         
         ParameterExpression p ;
         if (_currFilter != null) p = _currFilter.Parameters[0] ;
         else
           {
              if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupMember), "d") ;
              p = curr_lambda_para ;
           }
         var keys = new List<string>();
         if (_skeys != null)
         foreach (var c in _skeys) keys.Add(c.Name);
         GenSeqPredicates(cntx, lastItem, keys.ToArray(), p, out seqfilter, out seqfilter0, out suc) ;
         if (!suc) return null ;
         if (_currFilter != null)
         {
            if (seqfilter != null)
              {
              BinaryExpression e = Expression.AndAlso(seqfilter.Body, _currFilter.Body) ;
              seqfilter = Expression.Lambda<Func<UserGroupMember, bool>>(e, new ParameterExpression[] { p });

              Func<UserGroupMember, bool> f1 = seqfilter0 ;
              seqfilter0 = (d) => { return f1(d) && _currFilter0(d) ; } ;
             }
           else
             {
                seqfilter = _currFilter ;
                seqfilter0 = _currFilter0 ;
             }
         }
         if (seqfilter != null)
         {
            if (lst is IQueryable<UserGroupMember>) lst = (lst as IQueryable<UserGroupMember>).Where(seqfilter);
            else lst = lst.Where(seqfilter0);
         }
         return lst; 
      }
    }

   #endregion

   #region 'query command' based query

    /// <summary>
    /// Sort node for the UserGroupID column. Append adds the ordering to a sequence, ToSql writes
    /// the ORDER BY term, and loadOptions lists the columns that may follow.
    /// </summary>
    public class UserGroupIDSort : SortNode
    {
       public UserGroupIDSort () {}
       /// <summary>
       /// These flags describe the column: nullable, wrapped, bool-typed and named. The
       /// three-argument form leaves IsBool unset.
       /// </summary>
       public UserGroupIDSort (bool nullable, bool wrapped, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsItemNamed = isnamed ;
     	}
       public UserGroupIDSort (bool nullable, bool wrapped, bool isbool, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsBool = isbool ;
		    IsItemNamed = isnamed ;
     	}
       #region Fields
       #endregion
       #region Methods
       public override SortNode CreateNode ()
         {
            return new UserGroupIDSort();
         }
       /// <summary>
       /// Name and Property match the entity property, and _buildSorter matches token text against
       /// Name.
       /// </summary>
       public override String Name { get { return "UserGroupID" ; } }
       public override String Property { get { return "UserGroupID" ; } }
       /// <summary>
       /// A column node leads nowhere. Next is always null and setting it does nothing.
       /// </summary>
       public override SortNode Next { get { return null ; } set {} }
       #endregion
       #region Query
       /// <summary>
       /// Appends this column, then recurses into the node chosen after it. This continues down the
       /// chain while each step succeeds.
       /// </summary>
       public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
         { 
		    SortNode next ;
		    Append(ref Enum, out next, out Suc) ;
			if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc) ;
         }
       public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) 
         { 
            Append(ref Enum, null, out next, out Suc);
         }
       /// <summary>
       /// Adds this column to the ordering in direction Asc, or in this node's own direction when
       /// Asc is null. next is always this node.
       /// </summary>
       public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         {
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;

            Expression<Func<T, String>> orderByExp ;
            ParameterExpression p ;
            // Uses the provider's parameter when set, so this lambda matches others already built
            // on the same chain.
            if (Provider.p != null) p = Provider.p ; else p = Expression.Parameter(typeof(T), "d") ;
            // With an Accessor from a reference, the lambda reads the column through it
            // (d.UserGroupRef.UserGroupID), not directly from d.
            if (Provider.Accessor == null)
                 { 
                    MemberExpression e1 = Expression.PropertyOrField(p, "UserGroupID") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, String>> ;
                 }
              else
                  { 
                    MemberExpression e1 = Expression.PropertyOrField(Provider.Accessor, "UserGroupID") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, String>> ;
                  }
            // Compiled even when the sequence is queryable. Only the in-memory branches use the
            // delegate.
            Func<T, String> orderBy = orderByExp.Compile(); 
            // IOrderedQueryable is tested before IQueryable, and IOrderedEnumerable before plain
            // sequences. An ordered queryable is also an IQueryable, so the other order would call
            // OrderBy and discard earlier keys.
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       /// <summary>
       /// Form used behind a reference: cac is the accessor expression built so far. The lambda p
       /// =&gt; cac.UserGroupID is applied with the same four-way dispatch.
       /// </summary>
       public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         { 
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;
            // Records the parameter on the provider, so later appends on this chain build lambdas
            // over the same parameter.
            Provider.p = p ;
            Expression<Func<T, String>> orderByExp = Expression.Lambda(Expression.PropertyOrField(cac, "UserGroupID"), new ParameterExpression[] { p }) as Expression<Func<T, String>> ;
            Func<T, String> orderBy = orderByExp.Compile(); 
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       #endregion

       #region sql genration

       /// <summary>
       /// Appends one ORDER BY term, with a comma separator when terms already exist. Before any
       /// join it uses the mapped schema, the UserGroupMembers table and the column, each wrapped
       /// in rspecs._elq and _erq. After a reference it uses CurrentPath, the join path prefix that
       /// the reference node sets.
       /// </summary>
       public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
         {
		    // Only the first term goes without a leading ", ".
		    String coma = sqlexpr.OrderExpr.Length > 0 ? ", " : "" ;
            if (!sqlexpr.PathAppended) 
			   sqlexpr.OrderExpr.Append( coma + rspecs.mapSchema("dbo")+ "." + rspecs._elq + "UserGroupMembers"+rspecs._erq + "." + rspecs._elq + "UserGroupID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            else 
			   sqlexpr.OrderExpr.Append( coma + sqlexpr.CurrentPath + rspecs._elq + "UserGroupID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));

         }
       #endregion
       
       #region loadoptions
       /// <summary>
       /// Builds the ThenBys: every other membership column, then the two references. A node below
       /// the top of a chain also gets the first current-table node found among PrevBy's options.
       /// </summary>
       protected override void  loadOptions()
       {
          List<SortNode> _lstDirectional ;
          _lstDirectional = new List<SortNode>(new SortNode[] {
                              new UserIDSort(false, false, false, false)
                              ,new AccessDeniedSort(true, true, true, false)
                              ,new ActivityNotificationSort(true, true, true, false)
                              ,new SubscribedToSort(true, true, true, false)
                              }) ;
		  _lstDirectional.AddRange (new SortNode[] {
                              new UserGroupRefSort(false, false, false)
                              ,new UserRefSort(false, false, false)
		  }) ;
		    
		   // Inside a chain, each child is marked as not top, so its own loadOptions also takes
		   // the current-table branch.
		   if (!IsTopChain)
		   {
			   foreach (SortNode sn in _lstDirectional) { SortNode r = sn ; r.IsTopChain = false ; } 
			   if (PrevBy != null)
				   {
					   foreach (SortNode sn in PrevBy.ThenBys) 
						 { 
						   SortNode r = sn ; 
						   if (r is CurrTableSortBase) 
							 { 
								 _lstDirectional.Add(r) ;
								 break;
							 }
						 }
				   }
		   }
        // Stored as an array. _buildSorter and NextSorters search it by Name.
        _thenBys = _lstDirectional.ToArray() ;
       }
       #endregion
    }
    /// <summary>
    /// Sort node for the UserID column. It mirrors UserGroupIDSort except for the property, the SQL
    /// column and its ThenBys.
    /// </summary>
    public class UserIDSort : SortNode
    {
       public UserIDSort () {}
       public UserIDSort (bool nullable, bool wrapped, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsItemNamed = isnamed ;
     	}
       public UserIDSort (bool nullable, bool wrapped, bool isbool, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsBool = isbool ;
		    IsItemNamed = isnamed ;
     	}
       #region Fields
       #endregion
       #region Methods
       public override SortNode CreateNode ()
         {
            return new UserIDSort();
         }
       public override String Name { get { return "UserID" ; } }
       public override String Property { get { return "UserID" ; } }
       public override SortNode Next { get { return null ; } set {} }
       #endregion
       #region Query
       public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
         { 
		    SortNode next ;
		    Append(ref Enum, out next, out Suc) ;
			if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc) ;
         }
       public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) 
         { 
            Append(ref Enum, null, out next, out Suc);
         }
       /// <summary>
       /// Orders by the string UserID through the same four-way dispatch. Asc null falls back to
       /// the node's own direction.
       /// </summary>
       public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         {
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;

            Expression<Func<T, String>> orderByExp ;
            ParameterExpression p ;
            if (Provider.p != null) p = Provider.p ; else p = Expression.Parameter(typeof(T), "d") ;
            if (Provider.Accessor == null)
                 { 
                    MemberExpression e1 = Expression.PropertyOrField(p, "UserID") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, String>> ;
                 }
              else
                  { 
                    MemberExpression e1 = Expression.PropertyOrField(Provider.Accessor, "UserID") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, String>> ;
                  }
            Func<T, String> orderBy = orderByExp.Compile(); 
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         { 
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;
            Provider.p = p ;
            Expression<Func<T, String>> orderByExp = Expression.Lambda(Expression.PropertyOrField(cac, "UserID"), new ParameterExpression[] { p }) as Expression<Func<T, String>> ;
            Func<T, String> orderBy = orderByExp.Compile(); 
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       #endregion

       #region sql genration

       /// <summary>
       /// Writes the UserID ORDER BY term, qualified by the table or by the current join path.
       /// </summary>
       public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
         {
		    String coma = sqlexpr.OrderExpr.Length > 0 ? ", " : "" ;
            if (!sqlexpr.PathAppended) 
			   sqlexpr.OrderExpr.Append( coma + rspecs.mapSchema("dbo")+ "." + rspecs._elq + "UserGroupMembers"+rspecs._erq + "." + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            else 
			   sqlexpr.OrderExpr.Append( coma + sqlexpr.CurrentPath + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));

         }
       #endregion
       
       #region loadoptions
       /// <summary>
       /// Options after UserID: UserGroupID, the three flag columns and both references.
       /// </summary>
       protected override void  loadOptions()
       {
          List<SortNode> _lstDirectional ;
          _lstDirectional = new List<SortNode>(new SortNode[] {
                              new UserGroupIDSort(false, false, false, false)
                              ,new AccessDeniedSort(true, true, true, false)
                              ,new ActivityNotificationSort(true, true, true, false)
                              ,new SubscribedToSort(true, true, true, false)
                              }) ;
		  _lstDirectional.AddRange (new SortNode[] {
                              new UserGroupRefSort(false, false, false)
                              ,new UserRefSort(false, false, false)
		  }) ;
		    
		   if (!IsTopChain)
		   {
			   foreach (SortNode sn in _lstDirectional) { SortNode r = sn ; r.IsTopChain = false ; } 
			   if (PrevBy != null)
				   {
					   foreach (SortNode sn in PrevBy.ThenBys) 
						 { 
						   SortNode r = sn ; 
						   if (r is CurrTableSortBase) 
							 { 
								 _lstDirectional.Add(r) ;
								 break;
							 }
						 }
				   }
		   }
        _thenBys = _lstDirectional.ToArray() ;
       }
       #endregion
    }
    /// <summary>
    /// Sort node for the AccessDenied flag. Its key selector is typed Boolean?, so the lambda
    /// matches the nullable property.
    /// </summary>
    public class AccessDeniedSort : SortNode
    {
       public AccessDeniedSort () {}
       public AccessDeniedSort (bool nullable, bool wrapped, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsItemNamed = isnamed ;
     	}
       public AccessDeniedSort (bool nullable, bool wrapped, bool isbool, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsBool = isbool ;
		    IsItemNamed = isnamed ;
     	}
       #region Fields
       #endregion
       #region Methods
       public override SortNode CreateNode ()
         {
            return new AccessDeniedSort();
         }
       public override String Name { get { return "AccessDenied" ; } }
       public override String Property { get { return "AccessDenied" ; } }
       public override SortNode Next { get { return null ; } set {} }
       #endregion
       #region Query
       public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
         { 
		    SortNode next ;
		    Append(ref Enum, out next, out Suc) ;
			if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc) ;
         }
       public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) 
         { 
            Append(ref Enum, null, out next, out Suc);
         }
       public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         {
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;

            // A Boolean? selector. Casting the lambda to a String selector here would give null.
            Expression<Func<T, Boolean?>> orderByExp ;
            ParameterExpression p ;
            if (Provider.p != null) p = Provider.p ; else p = Expression.Parameter(typeof(T), "d") ;
            if (Provider.Accessor == null)
                 { 
                    MemberExpression e1 = Expression.PropertyOrField(p, "AccessDenied") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, Boolean?>> ;
                 }
              else
                  { 
                    MemberExpression e1 = Expression.PropertyOrField(Provider.Accessor, "AccessDenied") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, Boolean?>> ;
                  }
            Func<T, Boolean?> orderBy = orderByExp.Compile(); 
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         { 
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;
            Provider.p = p ;
            Expression<Func<T, Boolean?>> orderByExp = Expression.Lambda(Expression.PropertyOrField(cac, "AccessDenied"), new ParameterExpression[] { p }) as Expression<Func<T, Boolean?>> ;
            Func<T, Boolean?> orderBy = orderByExp.Compile(); 
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       #endregion

       #region sql genration

       /// <summary>
       /// Writes the AccessDenied ORDER BY term. How NULLs sort depends on the database.
       /// </summary>
       public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
         {
		    String coma = sqlexpr.OrderExpr.Length > 0 ? ", " : "" ;
            if (!sqlexpr.PathAppended) 
			   sqlexpr.OrderExpr.Append( coma + rspecs.mapSchema("dbo")+ "." + rspecs._elq + "UserGroupMembers"+rspecs._erq + "." + rspecs._elq + "AccessDenied" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            else 
			   sqlexpr.OrderExpr.Append( coma + sqlexpr.CurrentPath + rspecs._elq + "AccessDenied" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));

         }
       #endregion
       
       #region loadoptions
       /// <summary>
       /// Options after AccessDenied: both key columns, the other two flags and both references.
       /// </summary>
       protected override void  loadOptions()
       {
          List<SortNode> _lstDirectional ;
          _lstDirectional = new List<SortNode>(new SortNode[] {
                              new UserGroupIDSort(false, false, false, false)
                              ,new UserIDSort(false, false, false, false)
                              ,new ActivityNotificationSort(true, true, true, false)
                              ,new SubscribedToSort(true, true, true, false)
                              }) ;
		  _lstDirectional.AddRange (new SortNode[] {
                              new UserGroupRefSort(false, false, false)
                              ,new UserRefSort(false, false, false)
		  }) ;
		    
		   if (!IsTopChain)
		   {
			   foreach (SortNode sn in _lstDirectional) { SortNode r = sn ; r.IsTopChain = false ; } 
			   if (PrevBy != null)
				   {
					   foreach (SortNode sn in PrevBy.ThenBys) 
						 { 
						   SortNode r = sn ; 
						   if (r is CurrTableSortBase) 
							 { 
								 _lstDirectional.Add(r) ;
								 break;
							 }
						 }
				   }
		   }
        _thenBys = _lstDirectional.ToArray() ;
       }
       #endregion
    }
    /// <summary>
    /// Sort node for the ActivityNotification flag, with the same structure as AccessDeniedSort.
    /// </summary>
    public class ActivityNotificationSort : SortNode
    {
       public ActivityNotificationSort () {}
       public ActivityNotificationSort (bool nullable, bool wrapped, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsItemNamed = isnamed ;
     	}
       public ActivityNotificationSort (bool nullable, bool wrapped, bool isbool, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsBool = isbool ;
		    IsItemNamed = isnamed ;
     	}
       #region Fields
       #endregion
       #region Methods
       public override SortNode CreateNode ()
         {
            return new ActivityNotificationSort();
         }
       public override String Name { get { return "ActivityNotification" ; } }
       public override String Property { get { return "ActivityNotification" ; } }
       public override SortNode Next { get { return null ; } set {} }
       #endregion
       #region Query
       public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
         { 
		    SortNode next ;
		    Append(ref Enum, out next, out Suc) ;
			if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc) ;
         }
       public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) 
         { 
            Append(ref Enum, null, out next, out Suc);
         }
       public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         {
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;

            // Nullable bool selector, built through the accessor when the node sits behind a
            // reference.
            Expression<Func<T, Boolean?>> orderByExp ;
            ParameterExpression p ;
            if (Provider.p != null) p = Provider.p ; else p = Expression.Parameter(typeof(T), "d") ;
            if (Provider.Accessor == null)
                 { 
                    MemberExpression e1 = Expression.PropertyOrField(p, "ActivityNotification") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, Boolean?>> ;
                 }
              else
                  { 
                    MemberExpression e1 = Expression.PropertyOrField(Provider.Accessor, "ActivityNotification") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, Boolean?>> ;
                  }
            Func<T, Boolean?> orderBy = orderByExp.Compile(); 
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         { 
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;
            Provider.p = p ;
            Expression<Func<T, Boolean?>> orderByExp = Expression.Lambda(Expression.PropertyOrField(cac, "ActivityNotification"), new ParameterExpression[] { p }) as Expression<Func<T, Boolean?>> ;
            Func<T, Boolean?> orderBy = orderByExp.Compile(); 
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       #endregion

       #region sql genration

       /// <summary>
       /// Writes the ActivityNotification ORDER BY term with the current prefix and direction.
       /// </summary>
       public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
         {
		    String coma = sqlexpr.OrderExpr.Length > 0 ? ", " : "" ;
            if (!sqlexpr.PathAppended) 
			   sqlexpr.OrderExpr.Append( coma + rspecs.mapSchema("dbo")+ "." + rspecs._elq + "UserGroupMembers"+rspecs._erq + "." + rspecs._elq + "ActivityNotification" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            else 
			   sqlexpr.OrderExpr.Append( coma + sqlexpr.CurrentPath + rspecs._elq + "ActivityNotification" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));

         }
       #endregion
       
       #region loadoptions
       /// <summary>
       /// Options after ActivityNotification: both keys, AccessDenied, SubscribedTo and both
       /// references.
       /// </summary>
       protected override void  loadOptions()
       {
          List<SortNode> _lstDirectional ;
          _lstDirectional = new List<SortNode>(new SortNode[] {
                              new UserGroupIDSort(false, false, false, false)
                              ,new UserIDSort(false, false, false, false)
                              ,new AccessDeniedSort(true, true, true, false)
                              ,new SubscribedToSort(true, true, true, false)
                              }) ;
		  _lstDirectional.AddRange (new SortNode[] {
                              new UserGroupRefSort(false, false, false)
                              ,new UserRefSort(false, false, false)
		  }) ;
		    
		   if (!IsTopChain)
		   {
			   foreach (SortNode sn in _lstDirectional) { SortNode r = sn ; r.IsTopChain = false ; } 
			   if (PrevBy != null)
				   {
					   foreach (SortNode sn in PrevBy.ThenBys) 
						 { 
						   SortNode r = sn ; 
						   if (r is CurrTableSortBase) 
							 { 
								 _lstDirectional.Add(r) ;
								 break;
							 }
						 }
				   }
		   }
        _thenBys = _lstDirectional.ToArray() ;
       }
       #endregion
    }
    /// <summary>
    /// Sort node for the SubscribedTo flag, with the same structure as the other flag nodes.
    /// </summary>
    public class SubscribedToSort : SortNode
    {
       public SubscribedToSort () {}
       public SubscribedToSort (bool nullable, bool wrapped, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsItemNamed = isnamed ;
     	}
       public SubscribedToSort (bool nullable, bool wrapped, bool isbool, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsBool = isbool ;
		    IsItemNamed = isnamed ;
     	}
       #region Fields
       #endregion
       #region Methods
       public override SortNode CreateNode ()
         {
            return new SubscribedToSort();
         }
       public override String Name { get { return "SubscribedTo" ; } }
       public override String Property { get { return "SubscribedTo" ; } }
       public override SortNode Next { get { return null ; } set {} }
       #endregion
       #region Query
       public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
         { 
		    SortNode next ;
		    Append(ref Enum, out next, out Suc) ;
			if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc) ;
         }
       public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) 
         { 
            Append(ref Enum, null, out next, out Suc);
         }
       public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         {
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;

            // Nullable bool selector for SubscribedTo, put in place through the same ordered or
            // unordered dispatch.
            Expression<Func<T, Boolean?>> orderByExp ;
            ParameterExpression p ;
            if (Provider.p != null) p = Provider.p ; else p = Expression.Parameter(typeof(T), "d") ;
            if (Provider.Accessor == null)
                 { 
                    MemberExpression e1 = Expression.PropertyOrField(p, "SubscribedTo") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, Boolean?>> ;
                 }
              else
                  { 
                    MemberExpression e1 = Expression.PropertyOrField(Provider.Accessor, "SubscribedTo") ;
                    orderByExp = Expression.Lambda(e1, new ParameterExpression[] { p }) as Expression<Func<T, Boolean?>> ;
                  }
            Func<T, Boolean?> orderBy = orderByExp.Compile(); 
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         { 
            Suc = true ;
            next = this ;
            bool asc = Asc == null? Ascending : Asc.Value ;
            Provider.p = p ;
            Expression<Func<T, Boolean?>> orderByExp = Expression.Lambda(Expression.PropertyOrField(cac, "SubscribedTo"), new ParameterExpression[] { p }) as Expression<Func<T, Boolean?>> ;
            Func<T, Boolean?> orderBy = orderByExp.Compile(); 
            if (Enum is IOrderedQueryable<T>)
              {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderByExp); 
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderByExp) ; 
              }
            else 
              if (Enum is IQueryable<T>) 
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(orderByExp); 
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderByExp); 
                }
              else
               if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderBy); 
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderBy); 
                }
              else
                {
                    if (asc) Enum = Enum.OrderBy(orderBy); 
                    else Enum = Enum.OrderByDescending(orderBy); 
                }
         }
       #endregion

       #region sql genration

       /// <summary>
       /// Writes the SubscribedTo ORDER BY term after any earlier terms.
       /// </summary>
       public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
         {
		    String coma = sqlexpr.OrderExpr.Length > 0 ? ", " : "" ;
            if (!sqlexpr.PathAppended) 
			   sqlexpr.OrderExpr.Append( coma + rspecs.mapSchema("dbo")+ "." + rspecs._elq + "UserGroupMembers"+rspecs._erq + "." + rspecs._elq + "SubscribedTo" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            else 
			   sqlexpr.OrderExpr.Append( coma + sqlexpr.CurrentPath + rspecs._elq + "SubscribedTo" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));

         }
       #endregion
       
       #region loadoptions
       /// <summary>
       /// Options after SubscribedTo: both keys, the other two flags and both references.
       /// </summary>
       protected override void  loadOptions()
       {
          List<SortNode> _lstDirectional ;
          _lstDirectional = new List<SortNode>(new SortNode[] {
                              new UserGroupIDSort(false, false, false, false)
                              ,new UserIDSort(false, false, false, false)
                              ,new AccessDeniedSort(true, true, true, false)
                              ,new ActivityNotificationSort(true, true, true, false)
                              }) ;
		  _lstDirectional.AddRange (new SortNode[] {
                              new UserGroupRefSort(false, false, false)
                              ,new UserRefSort(false, false, false)
		  }) ;
		    
		   if (!IsTopChain)
		   {
			   foreach (SortNode sn in _lstDirectional) { SortNode r = sn ; r.IsTopChain = false ; } 
			   if (PrevBy != null)
				   {
					   foreach (SortNode sn in PrevBy.ThenBys) 
						 { 
						   SortNode r = sn ; 
						   if (r is CurrTableSortBase) 
							 { 
								 _lstDirectional.Add(r) ;
								 break;
							 }
						 }
				   }
		   }
        _thenBys = _lstDirectional.ToArray() ;
       }
       #endregion
    }
    /// <summary>
    /// Sort node that steps through the UserGroupRef reference. It orders nothing itself. It builds
    /// the accessor d.UserGroupRef and hands it to Next, a node of the referenced entity. In SQL it
    /// adds a join to UserGroups.
    /// </summary>
    public class UserGroupRefSort : SortNode
    {
       /// <summary>
       /// Reference nodes are marked as entity access and never top of chain. NextSorters and the
       /// key loops test both flags.
       /// </summary>
       public UserGroupRefSort () { IsEntityAccess = true ; IsTopChain = false; }
       public UserGroupRefSort (bool nullable, bool wrapped, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsEntityAccess = true ; 
		    IsItemNamed = isnamed ;
		    IsTopChain = false; 
     	}

       #region Fields
       /// <summary>
       /// Copied by CreateCopy. This class never reads it.
       /// </summary>
       protected UserGroupRepoBase set = null ;
       private SortNode _next = null ;
       #endregion
       #region Methods
       public override SortNode CreateNode ()
         {
            return new UserGroupRefSort();
         }
       /// <summary>
       /// The base copy is extended with the set field.
       /// </summary>
       public override SortNode CreateCopy ()
         {
            SortNode s = base.CreateCopy() ;
            (s as UserGroupRefSort).set = set;
            return s ;
         }
       public override String Name { get { return "UserGroupRef" ; } }
       public override String Property { get { return "UserGroupRef" ; } }
       /// <summary>
       /// Next is the node inside the referenced entity that gets the accessor. With it unset,
       /// Append does nothing.
       /// </summary>
       public override SortNode Next { get { return _next ; } set { _next = value ; } }
       #endregion
       #region Query
       /// <summary>
       /// Unlike column nodes, next may be null here (no Next), so it is checked before continuing.
       /// </summary>
       public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
         { 
		    SortNode next ;
		    Append(ref Enum, out next, out Suc) ;
			if (next != null && next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc) ;
         }
       public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) 
         { 
            Append(ref Enum, null, out next, out Suc);
         }
       /// <summary>
       /// Builds d.UserGroupRef from the provider's parameter, or from its accessor when this
       /// reference is itself reached through another. Next's provider gets the shared parameter
       /// and this accessor before Next appends.
       /// </summary>
       public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         {
            Suc = true ;
            // Stays null unless Next runs. Callers then stop going down the chain.
            next = null ;
            if (Next != null) 
              {
                ParameterExpression p ;
                if (Provider.p == null) p = Expression.Parameter(typeof(T), "d") ; else p = Provider.p ;
                Expression newExp ;
                // A nested reference reads from the outer accessor, for example
                // d.UserRef.X.UserGroupRef.
                if (Provider.Accessor == null) 
                  { 
                     newExp = Expression.PropertyOrField(p, "UserGroupRef") ;
                  }
                else 
                  { 
                     newExp = Expression.PropertyOrField(Provider.Accessor, "UserGroupRef") ;
                  }
                // The next node must use the same parameter, so its lambda is p =>
                // p.UserGroupRef.Column.
                Next.Provider.p = p ;
                Next.Provider.Accessor = newExp ;
                Next.Append(p, newExp, ref Enum, Asc, out next, out Suc);
              }
         }
       /// <summary>
       /// Chained form: records the incoming accessor on this provider, extends it by UserGroupRef,
       /// and passes the result on.
       /// </summary>
       public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         { 
            Suc = true ;
            next = null ;
            if (Next != null)
              {
                 Provider.p = p ;
                 Provider.Accessor = cac ;
                 // For cac = d, the accessor becomes d.UserGroupRef before it is handed to Next.
                 cac = Expression.PropertyOrField(cac, "UserGroupRef") ;
                 Next.Provider.p = p ;
                 Next.Provider.Accessor = cac ;
                 Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
              }
         }
       #endregion

      #region Sql gen

       /// <summary>
       /// Finds or adds the join node for this reference, joining UserGroups.ID to
       /// UserGroupMembers.UserGroupID. It then makes that node current, so column nodes after it
       /// write aliased terms. At the root the node goes in RefRoots, and otherwise it goes under
       /// the current join as a child.
       /// </summary>
       public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
         {
	       SetRefInfo it;

           if (joins.CurrentRef == null)
             {
			    // Existing nodes are matched by MemberRef, so several sort terms through the same
			    // reference share one join. New nodes are only added when none exists, so the
			    // single match holds.
			    it = joins.RefRoots.Where(d => d.MemberRef == "UserGroupRef").SingleOrDefault(); 
				if (it == null)
				  { 
		     	     // Join description: the referenced set's schema, table and key, and the
		     	     // membership side's schema, table and foreign key column.
		     	     it =  new SetRefInfo() 
				            { 
                              JointSetPath_ = rspecs.mapSchema("dbo"),
                              JointSetName_ = "UserGroups", 
                              JointKeys_ = new string[] {"ID" }, 
                              CurrSetPath_ = rspecs.mapSchema("dbo"),
                              CurrSetName_ = "UserGroupMembers", 
                              CurrKeys_ = new string[] {"UserGroupID" }, 
				              MemberRef = "UserGroupRef"
                            } ;
				     joins.RefRoots.Add(it);
				  }
             }
		   else
             {
			    it = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserGroupRef").SingleOrDefault(); 
				if (it == null)
				  { 
		     	     it =  new SetRefInfo() 
				            { 
                              JointSetPath_ = rspecs.mapSchema("dbo"),
                              JointSetName_ = "UserGroups", 
                              JointKeys_ = new string[] {"ID" }, 
                              CurrSetPath_ = rspecs.mapSchema("dbo"),
                              CurrSetName_ = "UserGroupMembers", 
                              CurrKeys_ = new string[] {"UserGroupID" }, 
				              MemberRef = "UserGroupRef"
                            } ;
				     joins.CurrentRef.ChildRefs.Add(it);
				     // The back link to the parent join lets GetRefPath build the full alias path
				     // from the root.
				     it.ParentRef = joins.CurrentRef ;
				  }
             }
           // Later ToSql calls nest under this join. CurrentPath becomes its path joined with "_",
           // followed by ".".
           joins.CurrentRef = it ;
           sqlexpr.CurrentPath = it.GetRefPath("_") + "." ;
           sqlexpr.PathAppended = true ;
         }

       #endregion

       #region loadoptions
       /// <summary>
       /// The options after a reference are the UserGroup entity's own top sort tokens, with their
       /// nodes marked as not top of chain.
       /// </summary>
       protected override void  loadOptions()
       {
          List<SortToken> lstTks = UserGroupRepoBase.GetSortOptions(true) ;
          List<SortNode> lstSORef = new List<SortNode>() ;
          // Marking the nodes as not top makes their loadOptions add the current-table "this"
          // option, which points back to this membership set.
          foreach (SortToken tk in lstTks) { lstSORef.Add(tk.Node) ; tk.Node.IsTopChain = false ; }
          _thenBys = lstSORef.ToArray() ;
       }
       #endregion
    }
    /// <summary>
    /// Reference sort node for UserRef, the same as UserGroupRefSort but for the User entity and
    /// its table.
    /// </summary>
    public class UserRefSort : SortNode
    {
       public UserRefSort () { IsEntityAccess = true ; IsTopChain = false; }
       public UserRefSort (bool nullable, bool wrapped, bool isnamed)
	    {
		    IsNullable = nullable ;
		    IsNullWrapped = wrapped ;
		    IsEntityAccess = true ; 
		    IsItemNamed = isnamed ;
		    IsTopChain = false; 
     	}

       #region Fields
       protected UserRepoBase set = null ;
       private SortNode _next = null ;
       #endregion
       #region Methods
       public override SortNode CreateNode ()
         {
            return new UserRefSort();
         }
       public override SortNode CreateCopy ()
         {
            SortNode s = base.CreateCopy() ;
            (s as UserRefSort).set = set;
            return s ;
         }
       public override String Name { get { return "UserRef" ; } }
       public override String Property { get { return "UserRef" ; } }
       public override SortNode Next { get { return _next ; } set { _next = value ; } }
       #endregion
       #region Query
       public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
         { 
		    SortNode next ;
		    Append(ref Enum, out next, out Suc) ;
			if (next != null && next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc) ;
         }
       public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) 
         { 
            Append(ref Enum, null, out next, out Suc);
         }
       /// <summary>
       /// Builds d.UserRef, or extends the incoming accessor, and hands it and the shared parameter
       /// to the next node.
       /// </summary>
       public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         {
            Suc = true ;
            next = null ;
            if (Next != null) 
              {
                ParameterExpression p ;
                if (Provider.p == null) p = Expression.Parameter(typeof(T), "d") ; else p = Provider.p ;
                Expression newExp ;
                if (Provider.Accessor == null) 
                  { 
                     newExp = Expression.PropertyOrField(p, "UserRef") ;
                  }
                else 
                  { 
                     newExp = Expression.PropertyOrField(Provider.Accessor, "UserRef") ;
                  }
                Next.Provider.p = p ;
                Next.Provider.Accessor = newExp ;
                Next.Append(p, newExp, ref Enum, Asc, out next, out Suc);
              }
         }
       public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
         { 
            Suc = true ;
            next = null ;
            if (Next != null)
              {
                 Provider.p = p ;
                 Provider.Accessor = cac ;
                 cac = Expression.PropertyOrField(cac, "UserRef") ;
                 Next.Provider.p = p ;
                 Next.Provider.Accessor = cac ;
                 Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
              }
         }
       #endregion

      #region Sql gen

       /// <summary>
       /// Finds or adds the join from UserGroupMembers.UserID to Users.ID and makes it the current
       /// path for later terms.
       /// </summary>
       public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
         {
	       SetRefInfo it;

           if (joins.CurrentRef == null)
             {
			    it = joins.RefRoots.Where(d => d.MemberRef == "UserRef").SingleOrDefault(); 
				if (it == null)
				  { 
		     	     // The join node is created only once for each parent. A second UserRef sort
		     	     // term at the same level reuses it.
		     	     it =  new SetRefInfo() 
				            { 
                              JointSetPath_ = rspecs.mapSchema("dbo"),
                              JointSetName_ = "Users", 
                              JointKeys_ = new string[] {"ID" }, 
                              CurrSetPath_ = rspecs.mapSchema("dbo"),
                              CurrSetName_ = "UserGroupMembers", 
                              CurrKeys_ = new string[] {"UserID" }, 
				              MemberRef = "UserRef"
                            } ;
				     joins.RefRoots.Add(it);
				  }
             }
		   else
             {
			    it = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserRef").SingleOrDefault(); 
				if (it == null)
				  { 
		     	     it =  new SetRefInfo() 
				            { 
                              JointSetPath_ = rspecs.mapSchema("dbo"),
                              JointSetName_ = "Users", 
                              JointKeys_ = new string[] {"ID" }, 
                              CurrSetPath_ = rspecs.mapSchema("dbo"),
                              CurrSetName_ = "UserGroupMembers", 
                              CurrKeys_ = new string[] {"UserID" }, 
				              MemberRef = "UserRef"
                            } ;
				     joins.CurrentRef.ChildRefs.Add(it);
				     it.ParentRef = joins.CurrentRef ;
				  }
             }
           joins.CurrentRef = it ;
           sqlexpr.CurrentPath = it.GetRefPath("_") + "." ;
           sqlexpr.PathAppended = true ;
         }

       #endregion

       #region loadoptions
       /// <summary>
       /// The options after UserRef come from the User entity's sort tokens, with every node marked
       /// as not top of chain.
       /// </summary>
       protected override void  loadOptions()
       {
          List<SortToken> lstTks = UserRepoBase.GetSortOptions(true) ;
          List<SortNode> lstSORef = new List<SortNode>() ;
          foreach (SortToken tk in lstTks) { lstSORef.Add(tk.Node) ; tk.Node.IsTopChain = false ; }
          _thenBys = lstSORef.ToArray() ;
       }
       #endregion
    }
    #endregion
  }

  #region class UserGroupMemberDataSet
  #endregion

  #region class UserGroupMemberPageBlock
  #endregion
}
