/*
 * Builds ordered, filtered and paged queries over UserGroupAdminRole rows, both as LINQ pipelines
 * and as SQL ORDER BY and WHERE fragments. A sort expression, a token list such as GroupID, desc,
 * RoleID, is resolved by _buildSorter against a tree of SortToken options from GetSortOptions.
 * Each option pairs a QueryFrom* provider with a *Sort node, and the node's loadOptions supplies
 * the tokens allowed next. The lead token's provider parses the filter text and compiles it in
 * InitQuery. GenQuery or RepoSqlQuery then applies the ordering, the tie-breaker keys, a predicate
 * that resumes after the previous page's last item, and the filters. Compiled predicates sit in
 * static dictionaries that every provider for this entity shares under locks.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System.Globalization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Abstract repository contract for UserGroupAdminRole rows, which are addressed by the
    /// composite key GroupID plus RoleID. Concrete subclasses supply storage access such as key
    /// lookup, constraint queries and paging. The static helpers below turn token lists into sort
    /// and filter structures and can be used without an instance.
    /// </summary>
    public abstract class UserGroupAdminRoleRepoBase : IJointSet {
public abstract string NextJoin(string membname, string psetid);
public abstract bool RepoDoesExist(CallContext cntx);
public abstract UserGroupAdminRoleUpdateResult RepoAddOrUpdate(CallContext cntx, UserGroupAdminRole entity);
public abstract void RepoRemove(CallContext cntx, UserGroupAdminRole entity);
/// <summary>
/// Looks up one row by both parts of the composite key, the string group id and the int role id.
/// </summary>
public abstract UserGroupAdminRole RepoLookupByKey(CallContext cntx, string _GroupID, int _RoleID);
public abstract UserGroupAdminRole RepoLoadEntityGraphRecurs(CallContext cntx, string _GroupID, int _RoleID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
public abstract List<UserGroupAdminRole> RepoLookupByNature(CallContext cntx, string _GroupID, int _RoleID);
/// <summary>
/// Loads the Role this row refers to. GetEntityProperty calls it to fill RoleRef when the reference
/// has not been loaded yet.
/// </summary>
public abstract Role LoadUpperRoleRef(CallContext cntx, UserGroupAdminRole entity);
/// <summary>
/// Loads the UserGroup this row refers to. GetEntityProperty calls it to fill UserGroupRef when the
/// reference has not been loaded yet.
/// </summary>
public abstract UserGroup LoadUpperUserGroupRef(CallContext cntx, UserGroupAdminRole entity);
public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
public abstract IEnumerable<UserGroupAdminRole> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
public abstract IEnumerable<UserGroupAdminRole> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
public abstract long RepoConstraintQueryCount(CallContext cntx, UserGroupAdminRoleSetConstraints constraints, SortToken queryptr);
public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserGroupAdminRoleSetConstraints[] cnstSets, SortToken queryptr);
public abstract IEnumerable<UserGroupAdminRole> RepoConstraintQuery(CallContext cntx, UserGroupAdminRoleSetConstraints constraints, SortToken queryptr, int? maxcount = null);
public abstract IEnumerable<UserGroupAdminRole> RepoConstraintQueryAll(CallContext cntx, UserGroupAdminRoleSetConstraints constraints, SortToken queryptr, int? maxcount = null);
public abstract UserGroupAdminRolePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserGroupAdminRole prevlast, int? maxblocks = null);
public abstract IEnumerable<UserGroupAdminRole> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserGroupAdminRole prevlast);
public MembershipPlusRepoBase RDBContext { get; set; }
protected UserGroupAdminRoleRepoBase() { }
/// <summary>
/// Turns a query expression into a ready SortToken whose provider carries the compiled filter.
/// Filter tokens are joined with spaces and combined with the set's SetFilter. The combined text is
/// parsed by the lead token's provider. The parse must hand back the root filter node itself, and
/// anything else raises "filter expression error". If there is no filter text, InitQuery is not
/// called, so the provider from the freshly built sort options carries no filter.
/// </summary>
public SortToken GetRepoQuery(QueryExpresion qexpr, UserGroupAdminRoleSet set)
{ if (qexpr == null)
  { qexpr = new QueryExpresion { OrderTks = new List<QToken>() };
    // The default order is the composite key, GroupID then RoleID, so every row gets a fixed
    // position even when the caller gives no order.
    qexpr.OrderTks.Add(new QToken { TkName = "GroupID" });
    qexpr.OrderTks.Add(new QToken { TkName = "RoleID" });
  }
  SortToken lead;
  // BuildSorter removes comma tokens from qexpr.OrderTks in place, so the caller's list changes.
  // Only lead is used here. It is the first token, and its provider does the parsing and
  // filtering.
  BuildSorter(qexpr.OrderTks, out lead);
  IExpressionNode filter = new UserGroupAdminRoleFilter();
  string filterStr = "";
  if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
  { foreach (var tk in qexpr.FilterTks) filterStr += (filterStr == "" ? "" : " ") + tk.TkName; }
  if (!string.IsNullOrEmpty(set.SetFilter))
  { if (string.IsNullOrEmpty(filterStr)) filterStr = set.SetFilter;
    else filterStr = "( " + filterStr + " ) && ( " + set.SetFilter + " )";
  }
  if (filterStr != "")
  { IExpressionNode parsed = lead.Provider.ParseBlock(filter, filterStr);
    if (parsed != filter) throw new Exception("filter expression error");
    (lead.Provider as QueryProvider).InitQuery(filter);
  }
  return lead;
}
/// <summary>
/// Builds a new set of top-level sort options on every call, so callers can set directions and
/// selection flags without touching one another's trees. tks collects the six choices a user may
/// start with: GroupID, RoleID, CreateDate, Permission, RoleRef and UserGroupRef. keys collects the
/// four GroupID and RoleID tokens, which the reference providers receive as tie-breakers.
/// </summary>
public static List<SortToken> GetSortOptions(bool BackTracking = false)
{ var tks = new List<SortToken>(); var keys = new List<SortToken>(); SortToken tk;
  // Two GroupID tokens are created that differ only in the last constructor argument. Both go into
  // keys, but only the second one is offered in tks. The RoleID pair below follows the same
  // pattern.
  tk = new SortToken(new QueryFromGroupID(new string[] { "RoleID" }), new GroupIDSort(false, false, false), 0); keys.Add(tk);
  tk = new SortToken(new QueryFromGroupID(new string[] { "RoleID" }), new GroupIDSort(false, false, false), 1); tks.Add(tk); keys.Add(tk);
  tk = new SortToken(new QueryFromRoleID(new string[] { "GroupID" }), new RoleIDSort(false, false, false), 2); keys.Add(tk);
  tk = new SortToken(new QueryFromRoleID(new string[] { "GroupID" }), new RoleIDSort(false, false, false), 3); tks.Add(tk); keys.Add(tk);
  // Each column provider gets the names of the key columns it doesn't already sort by. GenQuery
  // appends those columns after the main sort, so rows with equal CreateDate values still come out
  // in a fixed order by GroupID and then RoleID.
  tk = new SortToken(new QueryFromCreateDate(new string[] { "GroupID", "RoleID" }), new CreateDateSort(false, false, false), 4); tks.Add(tk);
  tk = new SortToken(new QueryFromPermission(new string[] { "GroupID", "RoleID" }), new PermissionSort(false, false, false), 5); tks.Add(tk);
  // The reference providers receive the key tokens themselves rather than their names, because
  // their GenQuery appends those tokens' nodes directly after the joined sort.
  tks.Add(new SortToken(new QueryFromRoleRef(keys.ToArray()), new RoleRefSort(false, false, false), 6));
  tks.Add(new SortToken(new QueryFromUserGroupRef(keys.ToArray()), new UserGroupRefSort(false, false, false), 7));
  return tks;
}
/// <summary>
/// Removes comma separator tokens in place, including tokens that are commas surrounded by
/// whitespace. idx moves forward only when a token is kept, because RemoveAt shifts the next token
/// into the same slot. The loop runs for the original count, so each token is checked once. For
/// example, [GroupID, ",", RoleID] becomes [GroupID, RoleID].
/// </summary>
private static void trimOrderExpr(List<QToken> l)
{ int cnt = l.Count, idx = 0;
  for (int i = 0; i < cnt; i++)
  { if (l[idx].TkName.Trim() == ",") l.RemoveAt(idx); else idx++; }
}
/// <summary>
/// Returns the node named by the last token and passes the first token out through lead. Whether
/// the last token was a direction is not passed on.
/// </summary>
public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
{ bool isDir;
  return _buildSorter(sorters, out isDir, out lead);
}
/// <summary>
/// Walks the token list as a path through the option tree. The first token must name a top-level
/// option. Each later token is either asc or desc, in any letter case, and sets the direction of
/// the current node, or it is the name of one of the current node's ThenBys, which then becomes the
/// current node. An unknown name throws "sort syntax error". For example, [RoleID, desc,
/// CreateDate] gives lead RoleID with its second direction, current node CreateDate, and IsDir
/// false. An empty list returns null and leaves lead null.
/// </summary>
public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
{ lead = null; SortToken curr = null;
  trimOrderExpr(sorters);
  IsDir = false;
  for (int i = 0; i < sorters.Count; i++)
  { if (i == 0)
    { var opts = GetSortOptions(false);
      curr = opts.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
      if (curr == null) throw new Exception("sort syntax error");
      lead = curr;
    }
    else
    { if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
      { curr.CurrDir = sorters[i].TkName.ToLower() == "asc" ? curr.Directions[0] : curr.Directions[1];
        IsDir = true;
      }
      else
      { curr = curr.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
        if (curr == null) throw new Exception("sort syntax error");
        IsDir = false;
      }
    }
  }
  // Marks the node where the path ends, so later steps know which node the user's expression stops
  // at.
  if (curr != null) curr.IsNodeSelected = true;
  return curr;
}
/// <summary>
/// Computes what a sort-expression editor can offer after the tokens typed so far. With nothing
/// typed, it offers the top-level options. Right after a column name, it offers only asc and desc.
/// After a direction or an entity reference, it offers the current node's ThenBys. Invalid input
/// throws from _buildSorter.
/// </summary>
public static TokenOptions NextSorters(List<QToken> sorters)
{ SortToken lead; bool isDir;
  SortToken curr = _buildSorter(sorters, out isDir, out lead);
  bool isEntity = false;
  IEnumerable<SortToken> opts;
  if (curr == null) opts = GetSortOptions(false);
  else { opts = curr.ThenBys; isEntity = curr.IsEntityAccess; }
  TokenOptions tkopts = new TokenOptions();
  tkopts.Hint = "";
  tkopts.CanBeClosed = false;
  tkopts.Options = new List<QToken>();
  QToken qtk;
  // The option-list branch. When the current node is an entity reference, choices that point back
  // at the current table (CurrTableSortBase) are hidden. Otherwise those choices are labelled
  // "this".
  if (curr == null || isDir || curr.IsEntityAccess)
  { foreach (var tk in opts)
    { if (isEntity && tk.Node is CurrTableSortBase) continue;
      qtk = new QToken();
      qtk.TkName = tk.Name;
      qtk.DisplayAs = tk.Node is CurrTableSortBase ? "this" : tk.DisplayLabel;
      qtk.IsEntityAccess = tk.IsEntityAccess;
      tkopts.Options.Add(qtk);
    }
    // The expression can be closed only in this branch, that is, after a direction or a reference.
    // A bare column without a direction is not reported as closable. CurrentExpr shows the code
    // for the whole chain starting at lead.
    if (lead != null) { tkopts.CurrentExpr = lead.SortExprCode; tkopts.CanBeClosed = true; }
  }
  else
  { qtk = new QToken(); qtk.TkName = "asc"; qtk.DisplayAs = StringResources.Ascending; qtk.IsExternal = true; tkopts.Options.Add(qtk);
    qtk = new QToken(); qtk.TkName = "desc"; qtk.DisplayAs = StringResources.Descending; qtk.IsExternal = true; tkopts.Options.Add(qtk);
  }
  return tkopts;
}
/// <summary>
/// Suggests the next filter tokens while a filter is being typed. The sort tokens are resolved only
/// to get a provider that can parse. The filter tokens typed so far are parsed, and MatchOps then
/// checks tkstr, the partial text, from position 0 and returns candidate tokens and a hint. A
/// failed parse or a failed match throws "syntax error".
/// </summary>
public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
{ SortToken lead;
  BuildSorter(qexpr.OrderTks, out lead);
  IExpressionNode filter = new UserGroupAdminRoleFilter();
  string filterStr = "";
  QToken last = null;
  foreach (var tk in qexpr.FilterTks) { filterStr += (filterStr == "" ? "" : " ") + tk.TkName; last = tk; }
  IExpressionNode node = lead.Provider.ParseBlock(filter, filterStr);
  List<TextToken> tks; string hint;
  if (node == null || !node.MatchOps(0, tkstr.TrimStart(), out tks, out hint)) throw new Exception("syntax error");
  TokenOptions tkopts = new TokenOptions();
  tkopts.Hint = hint;
  // The filter can be closed only when the parse returned the root node, that root is a
  // FilterExpr, and it reports itself as completed.
  tkopts.CanBeClosed = node == filter && node is FilterExpr && (node as FilterExpr).IsCompleted;
  if (tkopts.CanBeClosed && qexpr.FilterTks.Count > 0)
  { var qp = lead.Provider as QueryProvider;
    // refresh set to true forces a rebuild of the cached predicate for this node, so CurrentExpr
    // reflects the latest filter text rather than an older entry.
    qp.InitQuery(node, true);
    tkopts.CurrentExpr = qp.FilterExprCode;
  }
  tkopts.Options = new List<QToken>();
  foreach (var tk in tks) tkopts.Options.Add(new QToken { TkType = tk.TokenType.ToString(), TkName = tk.Token_, DisplayAs = tk.Token_ });
  // When there are no candidate tokens, the editor expects a literal value. QuoteVal asks for
  // quotes only when the hint is the string-value hint.
  if (tkopts.Options.Count == 0) tkopts.QuoteVal = hint == StringResources.StrValHint;
  else if (node is FilterExpr && last != null && last.TkName != "(")
  { for (IExpressionNode n = node; n != null; n = n.Parent_)
    { if (n is FilterExpr && (n as FilterExpr).IsGroup)
      { tkopts.Options.Add(new QToken { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
        break;
      }
    }
  }
  return tkopts;
}
/// <summary>
/// Base for this entity's providers. It fixes both the set type id and the parent set type id to
/// the UserGroupAdminRole set, and the reference providers below override SetTypeID.
/// </summary>
public abstract class QueryProviderBase : QueryGenerator
{ public override string SetTypeID { get { return "UserGroupAdminRoleSetDS"; } }
  public override string ParentSetTypeID { get { return "UserGroupAdminRoleSetDS"; } }
  protected QueryProviderBase() { }
}
/// <summary>
/// Provider for a sort choice that points back at the current table. It has no parser. For a plain
/// name it returns an empty, successful expression and counts one step. For a sort node it counts
/// one step and hands the work to the provider of the node's chosen ThenBy.
/// </summary>
public class CurrentTableQueryProvider : QueryGenerator
{ public override string SetTypeID { get { return "UserGroupAdminRoleSetDS"; } }
  public override string ParentSetTypeID { get { return "UserGroupAdminRoleSetDS"; } }
  public override IExpressionNode CreateParser() { return null; }
  private SortToken[] _keys = null;
  public CurrentTableQueryProvider(SortToken[] keys) { _keys = keys; }
  /// <summary>
  /// The copy shares the same _keys array and takes over the p value from this provider.
  /// </summary>
  public override QueryGenerator CreateCopy() { return new CurrentTableQueryProvider(_keys) { p = p }; }
  public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
  { suc = true; expr = true; steps++; return ""; }
  public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
  { steps++;
    return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
  }
  public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
  { steps++;
    return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
  }
}
/// <summary>
/// The query engine shared by the column providers and the reference providers. It holds the
/// current filter as an expression tree and as a compiled delegate, builds and caches paging
/// predicates, renders the previous item's properties for those predicates, and writes SQL.
/// </summary>
public abstract class QueryProvider : QueryProviderBase
{ public abstract IEnumerable<UserGroupAdminRole> GenQuery(CallContext cntx, UserGroupAdminRole lastItem, out bool suc);
  /// <summary>
  /// Names of the tie-breaker key columns, used by the column providers.
  /// </summary>
  protected string[] _keys = null;
  /// <summary>
  /// Key tokens used by the reference providers. RepoSqlQuery turns them into names in _keys when
  /// _keys is still null.
  /// </summary>
  protected SortToken[] _skeys = null;
  /// <summary>
  /// A parameter created once and then reused by later calls that have no filter parameter. This
  /// lets GenSeqPredicates find cache entries that were built for the same parameter object.
  /// </summary>
  protected ParameterExpression curr_lambda_para = null;
  protected IExpressionNode LocalFilterExpr = null;
  public IExpressionNode CurrFilterExpr = null;
  public IExpressionNode BuildinFilterExpr = null;
  /// <summary>
  /// The filter as an expression tree, for IQueryable sources. _currFilter0 is the same filter
  /// compiled, for in-memory sequences.
  /// </summary>
  protected Expression<Func<UserGroupAdminRole, bool>> _currFilter = null;
  protected Func<UserGroupAdminRole, bool> _currFilter0 = null;
  /// <summary>
  /// Text form of the current filter, filled by Output inside InitQuery.
  /// </summary>
  public string FilterExprCode = "";
  public QueryProvider() { }
  public IEnumerable<UserGroupAdminRole> Source { get; set; }
  public bool IsMainList { get { return true; } }
  public override IExpressionNode CreateParser() { return new UserGroupAdminRoleFilter(); }
  /// <summary>
  /// Builds the predicate that keeps only rows coming after lastItem in the current order. A null
  /// lastItem means the first page and returns success with no predicate. The filter text from
  /// GetSeqFilterExpression is parsed and output with lastItem as a constant, then compiled. A
  /// cached entry is reused only when it was built with the same parameter object d. A tree bound
  /// to another parameter would leave that parameter unbound once its body is ANDed with the
  /// current filter's body.
  /// </summary>
  protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserGroupAdminRole lastItem, string[] Keys, ParameterExpression d, out Expression<Func<UserGroupAdminRole, bool>> pred, out Func<UserGroupAdminRole, bool> pred0, out bool suc)
  { suc = true; pred = null; pred0 = null;
    if (lastItem == null) return null;
    string seqexpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
    if (!suc) return null;
    // The cache key is made from both key values and the expression text. For example, GroupID
    // "g1", RoleID 5 and expression S give "g1_5_(S)".
    string key = lastItem.GroupID + "_" + lastItem.RoleID + "_(" + seqexpr + ")";
    ArrayList cached = null;
    IExpressionNode node = null;
    bool found;
    lock (SeqFilters) found = SeqFilters.TryGetValue(key, out cached);
    // The second test compares slot 2 of the entry, the parameter the entry was built with, to d.
    if (!found || (cached[2] as ParameterExpression) != d)
    { IExpressionNode parser = CreateParser();
      IExpressionNode parsed = ParseBlock(parser, seqexpr);
      // The parse counts as valid only if the parser's root node comes back. Anything else sets
      // suc to false, and no predicate is produced.
      if (parsed != null && parser == parsed)
      { string code;
        Expression body = parsed.Output(d, Expression.Constant(lastItem), false, out code);
        pred = Expression.Lambda<Func<UserGroupAdminRole, bool>>(body, d);
        pred0 = pred.Compile();
        if (cached == null)
        { cached = new ArrayList();
          cached.Add(pred); cached.Add(pred0); cached.Add(d); cached.Add(parser);
          lock (SeqFilters) { SeqFilters.Clear(); SeqFilters[key] = cached; }
        }
        else { cached = new ArrayList { pred, pred0, d, parser }; lock (SeqFilters) SeqFilters[key] = cached; }
        node = parser;
      }
      else suc = false;
    }
    else
    { pred = cached[0] as Expression<Func<UserGroupAdminRole, bool>>;
      pred0 = cached[1] as Func<UserGroupAdminRole, bool>;
      node = cached[3] as IExpressionNode;
    }
    return node;
  }
  /// <summary>
  /// Renders a property of the previous page's last item as text for the paging expression. Key and
  /// Permission columns become references such as lastItem.GroupID, with Path in front when the
  /// property is nested, so that they are evaluated against the constant item. CreateDate is
  /// written instead as a literal, invariant-culture timestamp with milliseconds followed by "
  /// Utc", with expr set to false because it is a value rather than a path. Unknown names set suc
  /// to false and return an empty string.
  /// </summary>
  public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
  { expr = true; suc = true;
    UserGroupAdminRole entity = GetItem(item, false);
    switch (Name)
    { case "GroupID": term = true; return "lastItem." + Path + "GroupID";
      case "RoleID": term = true; return "lastItem." + Path + "RoleID";
      case "CreateDate": expr = false; term = true; return entity.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
      case "Permission": term = true; return "lastItem." + Path + "Permission";
    }
    suc = false;
    return "";
  }
  /// <summary>
  /// The node overload adds the lastItem. prefix by default.
  /// </summary>
  public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
  { return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc); }
  /// <summary>
  /// Renders the same text driven by a sort node, and can follow RoleRef or UserGroupRef into the
  /// referenced entity. With Prefix false, only the bare path is returned. A nested call therefore
  /// returns something like RoleRef.&lt;column&gt;, and the outer call adds lastItem. once, and
  /// only when the result is an expression.
  /// </summary>
  public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
  { expr = true; suc = true;
    // If the previous node was an entity reference, only the last segment of Path is read from
    // item, because the caller has already stepped into the parent.
    UserGroupAdminRole entity = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
    string result;
    UserGroupAdminRoleRepoBase repo;
    switch (Node.Name)
    { case "GroupID": term = true; return Prefix ? "lastItem." + Path + "GroupID" : Path + "GroupID";
      case "RoleID": term = true; return Prefix ? "lastItem." + Path + "RoleID" : Path + "RoleID";
      case "CreateDate": expr = false; term = true; return entity.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
      case "Permission": term = true; return Prefix ? "lastItem." + Path + "Permission" : Path + "Permission";
      case "RoleRef":
        // A reference with no chosen field underneath it has nothing to render, so the call fails.
        if (Node.CurrThenBy == null) { suc = false; return null; }
        steps++;
        // Extends the child provider's Path so that the child's columns render under the
        // reference. For example, an empty Path becomes "RoleRef.".
        Node.CurrThenBy.Provider.Path = Path + "RoleRef.";
        // Loads the referenced Role when a context is available and the reference has not been
        // loaded yet. The result is stored on the entity, so later renderings reuse it.
        if (cntx != null && entity.RoleRef == null)
        { repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupAdminRoleRepo();
          entity.RoleRef = repo.LoadUpperRoleRef(cntx, entity);
        }
        result = Node.CurrThenBy.Provider.GetEntityProperty(cntx, entity, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
        if (Prefix && expr) result = "lastItem." + result;
        if (!suc) return null;
        return result;
      case "UserGroupRef":
        if (Node.CurrThenBy == null) { suc = false; return null; }
        steps++;
        Node.CurrThenBy.Provider.Path = Path + "UserGroupRef.";
        // Same lazy load as RoleRef, here for the referenced UserGroup.
        if (cntx != null && entity.UserGroupRef == null)
        { repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupAdminRoleRepo();
          entity.UserGroupRef = repo.LoadUpperUserGroupRef(cntx, entity);
        }
        result = Node.CurrThenBy.Provider.GetEntityProperty(cntx, entity, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
        if (Prefix && expr) result = "lastItem." + result;
        if (!suc) return null;
        return result;
    }
    suc = false;
    return "";
  }
  /// <summary>
  /// Resolves, by reflection, the entity that Path points to. An empty or blank Path means the item
  /// itself. Otherwise a path such as "RoleRef." is split into property names. With last set to
  /// true, only the final property is read from item. Otherwise each segment is followed in turn
  /// from item. The final cast uses as, so an object of another type comes back as null.
  /// </summary>
  protected UserGroupAdminRole GetItem(object item, bool last)
  { if (Path.Trim() == "") return item as UserGroupAdminRole;
    string[] props = Path.TrimEnd('.').Split('.');
    object obj = item;
    PropertyInfo pi;
    if (last)
    { pi = obj.GetType().GetProperty(props[props.Length - 1]);
      obj = pi.GetValue(obj, null);
    }
    else
    { for (int i = 0; i < props.Length; i++)
      { pi = obj.GetType().GetProperty(props[i]);
        obj = pi.GetValue(obj, null);
      }
    }
    return obj as UserGroupAdminRole;
  }
  public void InitQuery(IExpressionNode pexpr) { InitQuery(pexpr, false); }
  /// <summary>
  /// Compiles a filter node into _currFilter and _currFilter0, using the static Predicates cache
  /// keyed by the node object. When a global BuildinFilter exists, its parameter is reused so the
  /// two bodies can be combined. The combined predicate is (!IsRecorded || global) &amp;&amp;
  /// filter, so rows with IsRecorded false skip the global condition. The node is recorded in
  /// LocalFilterExpr and CurrFilterExpr.
  /// </summary>
  public void InitQuery(IExpressionNode pexpr, bool refresh)
  { LocalFilterExpr = pexpr;
    ArrayList cached;
    // A dictionary key can't be null, so _nullExprKey is used as the key when there is no filter.
    IExpressionNode key = pexpr != null ? pexpr : _nullExprKey;
    // The lock applies to the whole if/else statement that follows, so the lookup, the build and
    // the insert happen as one step for every provider.
    lock (Predicates)
    if (refresh || !Predicates.TryGetValue(key, out cached))
    { cached = new ArrayList();
      Expression<Func<UserGroupAdminRole, bool>> filter = null;
      ParameterExpression para;
      if (pexpr != null)
      { para = BuildinFilter == null ? Expression.Parameter(typeof(UserGroupAdminRole), "d") : BuildinFilter.Parameters[0];
        Expression body = pexpr.Output(para, out FilterExprCode);
        filter = Expression.Lambda<Func<UserGroupAdminRole, bool>>(body, para);
      }
      if (BuildinFilter == null)
      { _currFilter = filter;
        _currFilter0 = _currFilter == null ? null : _currFilter.Compile();
      }
      else
      { para = BuildinFilter.Parameters[0];
        // Guard expression: a row passes if it is not recorded, or if it satisfies the global
        // filter.
        Expression guard = Expression.OrElse(Expression.Not(Expression.PropertyOrField(para, "IsRecorded")), BuildinFilter.Body);
        if (filter != null) _currFilter = Expression.Lambda<Func<UserGroupAdminRole, bool>>(Expression.AndAlso(guard, filter.Body), para);
        else _currFilter = Expression.Lambda<Func<UserGroupAdminRole, bool>>(guard, para);
        _currFilter0 = _currFilter.Compile();
      }
      cached.Add(_currFilter);
      cached.Add(FilterExprCode);
      cached.Add(_currFilter0);
      // Without refresh, or when the key is new, the entry is added. With refresh and an existing
      // key, the entry is overwritten, because Add would throw on a duplicate key.
      if (!refresh || !Predicates.ContainsKey(key)) Predicates.Add(key, cached);
      else Predicates[key] = cached;
    }
    else
    { _currFilter = cached[0] as Expression<Func<UserGroupAdminRole, bool>>;
      FilterExprCode = cached[1] as string;
      _currFilter0 = cached[2] as Func<UserGroupAdminRole, bool>;
    }
    CurrFilterExpr = pexpr;
  }
  /// <summary>
  /// Installs a filter that applies to every provider of this entity. A null node removes it. Each
  /// call clears Predicates, because the cached entries contain the earlier global filter. A
  /// non-null call ANDs the new filter onto any existing one instead of replacing it, so calling
  /// with A and then with B gives A &amp;&amp; B. The returned code covers only this call's part.
  /// </summary>
  public static string InitGlobalFilter(IExpressionNode pexpr)
  { if (pexpr == null)
    { if (Predicates != null) lock (Predicates) Predicates.Clear();
      BuildinFilter = null;
      BuildinFilter0 = null;
      return "";
    }
    if (Predicates != null) lock (Predicates) Predicates.Clear();
    string code;
    ParameterExpression para;
    Expression body;
    if (BuildinFilter == null)
    { para = Expression.Parameter(typeof(UserGroupAdminRole), "d");
      body = pexpr.Output(para, true, out code);
      BuildinFilter = Expression.Lambda<Func<UserGroupAdminRole, bool>>(body, para);
    }
    else
    { para = BuildinFilter.Parameters[0];
      body = pexpr.Output(para, true, out code);
      BuildinFilter = Expression.Lambda<Func<UserGroupAdminRole, bool>>(Expression.AndAlso(BuildinFilter.Body, body), para);
    }
    BuildinFilter0 = BuildinFilter.Compile();
    return code;
  }
  /// <summary>
  /// Drops the cached predicate stored under the given node.
  /// </summary>
  public void RemoveFilter(IExpressionNode key) { lock (Predicates) Predicates.Remove(key); }
  /// <summary>
  /// The SQL counterpart of GenQuery. It fills a SqlQueryExpr with ORDER BY items from the sort
  /// chain and the tie-breaker keys, and with a WHERE made from the paging predicate, the current
  /// filter and the context's filter for this entity. Joins are collected in joins. Each part
  /// present is added as "( seq ) And ( filter ) And ( context )". For example, paging plus context
  /// alone gives "( seq ) And ( context )". If the paging predicate fails, the method returns null
  /// with suc set to false.
  /// </summary>
  public SqlQueryExpr RepoSqlQuery(CallContext cntx, UserGroupAdminRoleRepoBase repo, IRepoSpecs rspecs, UserGroupAdminRole lastItem, out bool suc, out SetRefTree joins)
  { if (_keys == null && _skeys != null)
    { var keys = new List<string>();
      foreach (var tk in _skeys) keys.Add(tk.Name);
      _keys = keys.ToArray();
    }
    suc = true;
    var sqlexpr = new SqlQueryExpr();
    joins = new SetRefTree();
    Sorter.ToSql(cntx, rspecs, sqlexpr, joins);
    if (_keys != null && _keys.Length > 0)
    { var col = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
      SortToken[] guards = Sorter.ForwardPath;
      foreach (SortToken Node in col)
      { if (Node.IsEntityAccess || Node.PrevBy != null && Node.PrevBy.IsEntityAccess) continue;
        bool bGuard = false;
        // A key already on the forward path is already part of the ordering, so it is not added a
        // second time.
        foreach (var tk in guards) if (tk.Name == Node.Name) { bGuard = true; break; }
        // The tie-breakers follow the main sort's direction, so that key order agrees with the
        // paging comparison.
        if (!bGuard) { Node.CurrDir = Sorter.CurrDir; Node.ToSql(cntx, rspecs, sqlexpr, joins); }
      }
    }
    Expression<Func<UserGroupAdminRole, bool>> cpred = null; Func<UserGroupAdminRole, bool> pred0 = null;
    ParameterExpression p;
    if (_currFilter != null) p = _currFilter.Parameters[0];
    else
    { if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupAdminRole), "d");
      p = curr_lambda_para;
    }
    IExpressionNode seqExpr = GenSeqPredicates(cntx, lastItem, _keys, p, out cpred, out pred0, out suc);
    if (!suc) return null;
    string code;
    SqlQueryExpr subexpr;
    // Asks the call context for an extra filter for this entity. Its text is ANDed into the WHERE
    // when present.
    IExpressionNode ctxFilter = cntx.ContextFilterExpr("UserGroupAdminRole") as IExpressionNode;
    if (seqExpr != null)
    { seqExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out code);
      if (CurrFilterExpr != null)
      { subexpr = new SqlQueryExpr();
        CurrFilterExpr.ToSql(cntx, rspecs, subexpr, joins, lastItem, false, out code);
        // The paging text already in FilterExpr is wrapped in parentheses before the current
        // filter is appended, so the two parts stay separate groups.
        sqlexpr.FilterExpr.Insert(0, "( ");
        sqlexpr.FilterExpr.Append(" ) And ( " + subexpr.FilterExpr + " )");
      }
      if (ctxFilter != null)
      { subexpr = new SqlQueryExpr();
        ctxFilter.ToSql(cntx, rspecs, subexpr, joins, lastItem, false, out code);
        // If the current filter was added, the opening parenthesis is already in place, so only
        // the context part is appended.
        if (CurrFilterExpr != null) sqlexpr.FilterExpr.Append(" And ( " + subexpr.FilterExpr + " )");
        else
        { sqlexpr.FilterExpr.Insert(0, "( ");
          sqlexpr.FilterExpr.Append(" ) And ( " + subexpr.FilterExpr + " )");
        }
      }
    }
    else if (CurrFilterExpr != null)
    { CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out code);
      if (ctxFilter != null)
      { subexpr = new SqlQueryExpr();
        ctxFilter.ToSql(cntx, rspecs, subexpr, joins, lastItem, false, out code);
        sqlexpr.FilterExpr.Insert(0, "( ");
        sqlexpr.FilterExpr.Append(" ) And ( " + subexpr.FilterExpr + " )");
      }
    }
    else if (ctxFilter != null) ctxFilter.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out code);
    return sqlexpr;
  }
  /// <summary>
  /// Key used in Predicates when there is no filter node.
  /// </summary>
  private static IExpressionNode _nullExprKey = new UserGroupAdminRoleFilter();
  /// <summary>
  /// Static caches are shared by every provider instance of this entity type. An entry created by
  /// one query is reused by any later query with the same key. SeqFilters keeps only the most
  /// recent paging entry.
  /// </summary>
  protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
  protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();
  /// <summary>
  /// Global filter set by InitGlobalFilter. BuildinFilter0 holds its compiled form.
  /// </summary>
  protected static Expression<Func<UserGroupAdminRole, bool>> BuildinFilter = null;
  protected static Func<UserGroupAdminRole, bool> BuildinFilter0 = null;
}
/// <summary>
/// Column provider that orders by Permission. QueryFromRoleID, QueryFromCreateDate and
/// QueryFromGroupID below use the same body for their own columns.
/// </summary>
public class QueryFromPermission : QueryProvider
{
public QueryFromPermission(string[] keys) { _keys = keys; }
public override QueryGenerator CreateCopy() { return new QueryFromPermission(_keys) { p = p, _keys = _keys }; }
/// <summary>
/// Builds the LINQ pipeline. Source is ordered by Permission in the sorter's direction, through
/// Queryable when Source is IQueryable so the ordering can reach the store, otherwise through
/// Enumerable. Then come the chosen ThenBy chain, the tie-breaker keys, and finally the paging and
/// filter predicates. If any step fails, the method returns null with suc set to false.
/// </summary>
public override IEnumerable<UserGroupAdminRole> GenQuery(CallContext cntx, UserGroupAdminRole lastItem, out bool suc)
{ suc = true; IEnumerable<UserGroupAdminRole> Enum;
if (Sorter.Ascending)
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.OrderBy(((IQueryable<UserGroupAdminRole>)(Source)), d => d.Permission);
  else Enum = Enumerable.OrderBy(Source, d => d.Permission);
}
else 
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.OrderByDescending(((IQueryable<UserGroupAdminRole>)(Source)), d => d.Permission);
  else Enum = Enumerable.OrderByDescending(Source, d => d.Permission);
}
// Applies the rest of the user's chosen chain, which begins at the sorter's selected ThenBy.
if (Sorter.CurrThenBy != null) { Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc); if (!suc) return null; }
IEnumerable<SortToken> col;
if (_keys != null && _keys.Length > 0)
{ col = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
  SortToken[] guards = Sorter.ForwardPath;
  // A key is skipped if it belongs to a reference or is already on the forward path. The remaining
  // keys are appended in the main direction.
  foreach (SortToken Node in col) { if (Node.IsEntityAccess || Node.PrevBy != null && Node.PrevBy.IsEntityAccess) continue; bool bGuard = false; foreach (var tk in guards) if (tk.Name == Node.Name) { bGuard = true; break; }
    if (!bGuard) { Node.CurrDir = Sorter.CurrDir; SortNode next; Node.Node.Append(ref Enum, Sorter.Ascending, out next, out suc); if (!suc) return null; }
  }
} // end if _keys != null
Expression<Func<UserGroupAdminRole, bool>> cpred = null; Func<UserGroupAdminRole, bool> pred0 = null;
Func<UserGroupAdminRole, bool> pred = null;
ParameterExpression p;
if (_currFilter != null) p = _currFilter.Parameters[0];
else
 { if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupAdminRole), "d");
	p = curr_lambda_para;
 }
// Only the predicates output through cpred and pred0 are used here. The returned parser node is
// not needed.
GenSeqPredicates(cntx, lastItem, _keys, p, out cpred, out pred0, out suc);
if (!suc) return null;
if (_currFilter != null)
{ if (cpred != null)
  { cpred = Expression.Lambda<Func<UserGroupAdminRole, bool>>(Expression.AndAlso(cpred.Body, _currFilter.Body), p);
    pred = d => pred0(d) && _currFilter0(d);
  }
  else { cpred = _currFilter; pred0 = _currFilter0; }
}
// When there is no filter, cpred and pred0 come from the paging predicate alone. When neither
// exists, the sequence is returned unfiltered.
if (cpred != null)
   if (Enum is IQueryable<UserGroupAdminRole>) Enum = Queryable.Where(((IQueryable<UserGroupAdminRole>)(Enum)), cpred);
   else Enum = Enumerable.Where(Enum, pred != null ? pred : pred0);
return Enum; } }
/// <summary>
/// Same pipeline as QueryFromPermission, ordering first by the int RoleID column. Its tie-breaker
/// key is GroupID.
/// </summary>
public class QueryFromRoleID : QueryProvider {
public QueryFromRoleID(string[] keys) { _keys = keys; }
public override QueryGenerator CreateCopy() { return new QueryFromRoleID(_keys) { p = p, _keys = _keys }; }
public override IEnumerable<UserGroupAdminRole> GenQuery(CallContext cntx, UserGroupAdminRole lastItem, out bool suc)
{ suc = true; IEnumerable<UserGroupAdminRole> Enum;
if (Sorter.Ascending)
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.OrderBy(((IQueryable<UserGroupAdminRole>)(Source)), d => d.RoleID);
  else Enum = Enumerable.OrderBy(Source, d => d.RoleID);
}
else 
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.OrderByDescending(((IQueryable<UserGroupAdminRole>)(Source)), d => d.RoleID);
  else Enum = Enumerable.OrderByDescending(Source, d => d.RoleID);
}
if (Sorter.CurrThenBy != null) { Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc); if (!suc) return null; }
IEnumerable<SortToken> col;
if (_keys != null && _keys.Length > 0)
{ col = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
  SortToken[] guards = Sorter.ForwardPath;
  foreach (SortToken Node in col) { if (Node.IsEntityAccess || Node.PrevBy != null && Node.PrevBy.IsEntityAccess) continue; bool bGuard = false; foreach (var tk in guards) if (tk.Name == Node.Name) { bGuard = true; break; }
    if (!bGuard) { Node.CurrDir = Sorter.CurrDir; SortNode next; Node.Node.Append(ref Enum, Sorter.Ascending, out next, out suc); if (!suc) return null; }
  }
} // end if _keys != null
Expression<Func<UserGroupAdminRole, bool>> cpred = null; Func<UserGroupAdminRole, bool> pred0 = null;
Func<UserGroupAdminRole, bool> pred = null;
ParameterExpression p;
if (_currFilter != null) p = _currFilter.Parameters[0];
else
 { if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupAdminRole), "d");
	p = curr_lambda_para;
 }
// Builds the paging predicate from the key names, so the next page starts after the previous
// page's last item.
GenSeqPredicates(cntx, lastItem, _keys, p, out cpred, out pred0, out suc);
if (!suc) return null;
if (_currFilter != null)
{ if (cpred != null)
  { cpred = Expression.Lambda<Func<UserGroupAdminRole, bool>>(Expression.AndAlso(cpred.Body, _currFilter.Body), p);
    pred = d => pred0(d) && _currFilter0(d);
  }
  else { cpred = _currFilter; pred0 = _currFilter0; }
}
if (cpred != null)
   if (Enum is IQueryable<UserGroupAdminRole>) Enum = Queryable.Where(((IQueryable<UserGroupAdminRole>)(Enum)), cpred);
   else Enum = Enumerable.Where(Enum, pred != null ? pred : pred0);
return Enum; } }
/// <summary>
/// Same pipeline as QueryFromPermission, ordering first by the DateTime CreateDate column. Its
/// tie-breakers are GroupID and RoleID.
/// </summary>
public class QueryFromCreateDate : QueryProvider {
public QueryFromCreateDate(string[] keys) { _keys = keys; }
public override QueryGenerator CreateCopy() { return new QueryFromCreateDate(_keys) { p = p, _keys = _keys }; }
public override IEnumerable<UserGroupAdminRole> GenQuery(CallContext cntx, UserGroupAdminRole lastItem, out bool suc)
{ suc = true; IEnumerable<UserGroupAdminRole> Enum;
if (Sorter.Ascending)
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.OrderBy(((IQueryable<UserGroupAdminRole>)(Source)), d => d.CreateDate);
  else Enum = Enumerable.OrderBy(Source, d => d.CreateDate);
}
else 
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.OrderByDescending(((IQueryable<UserGroupAdminRole>)(Source)), d => d.CreateDate);
  else Enum = Enumerable.OrderByDescending(Source, d => d.CreateDate);
}
if (Sorter.CurrThenBy != null) { Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc); if (!suc) return null; }
IEnumerable<SortToken> col;
if (_keys != null && _keys.Length > 0)
{ col = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
  SortToken[] guards = Sorter.ForwardPath;
  foreach (SortToken Node in col) { if (Node.IsEntityAccess || Node.PrevBy != null && Node.PrevBy.IsEntityAccess) continue; bool bGuard = false; foreach (var tk in guards) if (tk.Name == Node.Name) { bGuard = true; break; }
    if (!bGuard) { Node.CurrDir = Sorter.CurrDir; SortNode next; Node.Node.Append(ref Enum, Sorter.Ascending, out next, out suc); if (!suc) return null; }
  }
} // end if _keys != null
Expression<Func<UserGroupAdminRole, bool>> cpred = null; Func<UserGroupAdminRole, bool> pred0 = null;
Func<UserGroupAdminRole, bool> pred = null;
ParameterExpression p;
if (_currFilter != null) p = _currFilter.Parameters[0];
else
 { if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupAdminRole), "d");
	p = curr_lambda_para;
 }
GenSeqPredicates(cntx, lastItem, _keys, p, out cpred, out pred0, out suc);
if (!suc) return null;
if (_currFilter != null)
{ if (cpred != null)
  { cpred = Expression.Lambda<Func<UserGroupAdminRole, bool>>(Expression.AndAlso(cpred.Body, _currFilter.Body), p);
    pred = d => pred0(d) && _currFilter0(d);
  }
  else { cpred = _currFilter; pred0 = _currFilter0; }
}
if (cpred != null)
   if (Enum is IQueryable<UserGroupAdminRole>) Enum = Queryable.Where(((IQueryable<UserGroupAdminRole>)(Enum)), cpred);
   else Enum = Enumerable.Where(Enum, pred != null ? pred : pred0);
return Enum; } }
/// <summary>
/// Same pipeline as QueryFromPermission, ordering first by the string GroupID column. Its
/// tie-breaker key is RoleID.
/// </summary>
public class QueryFromGroupID : QueryProvider {
public QueryFromGroupID(string[] keys) { _keys = keys; }
public override QueryGenerator CreateCopy() { return new QueryFromGroupID(_keys) { p = p, _keys = _keys }; }
public override IEnumerable<UserGroupAdminRole> GenQuery(CallContext cntx, UserGroupAdminRole lastItem, out bool suc)
{ suc = true; IEnumerable<UserGroupAdminRole> Enum;
if (Sorter.Ascending)
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.OrderBy(((IQueryable<UserGroupAdminRole>)(Source)), d => d.GroupID);
  else Enum = Enumerable.OrderBy(Source, d => d.GroupID);
}
else 
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.OrderByDescending(((IQueryable<UserGroupAdminRole>)(Source)), d => d.GroupID);
  else Enum = Enumerable.OrderByDescending(Source, d => d.GroupID);
}
// The chain the user chose after GroupID is applied before any remaining key is appended.
if (Sorter.CurrThenBy != null) { Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc); if (!suc) return null; }
IEnumerable<SortToken> col;
if (_keys != null && _keys.Length > 0)
{ col = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
  SortToken[] guards = Sorter.ForwardPath;
  foreach (SortToken Node in col) { if (Node.IsEntityAccess || Node.PrevBy != null && Node.PrevBy.IsEntityAccess) continue; bool bGuard = false; foreach (var tk in guards) if (tk.Name == Node.Name) { bGuard = true; break; }
    if (!bGuard) { Node.CurrDir = Sorter.CurrDir; SortNode next; Node.Node.Append(ref Enum, Sorter.Ascending, out next, out suc); if (!suc) return null; }
  }
} // end if _keys != null
Expression<Func<UserGroupAdminRole, bool>> cpred = null; Func<UserGroupAdminRole, bool> pred0 = null;
Func<UserGroupAdminRole, bool> pred = null;
ParameterExpression p;
if (_currFilter != null) p = _currFilter.Parameters[0];
else
 { if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupAdminRole), "d");
	p = curr_lambda_para;
 }
GenSeqPredicates(cntx, lastItem, _keys, p, out cpred, out pred0, out suc);
if (!suc) return null;
if (_currFilter != null)
{ if (cpred != null)
  { cpred = Expression.Lambda<Func<UserGroupAdminRole, bool>>(Expression.AndAlso(cpred.Body, _currFilter.Body), p);
    pred = d => pred0(d) && _currFilter0(d);
  }
  else { cpred = _currFilter; pred0 = _currFilter0; }
}
if (cpred != null)
   if (Enum is IQueryable<UserGroupAdminRole>) Enum = Queryable.Where(((IQueryable<UserGroupAdminRole>)(Enum)), cpred);
   else Enum = Enumerable.Where(Enum, pred != null ? pred : pred0);
return Enum; } }
	/// <summary>
	/// Provider for ordering by a column of the referenced Role. SetTypeID names the Role set, and
	/// the parent set is still this entity. In either direction the source is only projected as it
	/// is. The order comes from Sorter.Node, which walks RoleRef and adds the chosen Role column.
	/// The chain after that join follows, and then every key token in _skeys.
	/// </summary>
	public class QueryFromRoleRef : QueryProvider
{ public override string SetTypeID { get { return "RoleSetDS"; } }
public override string ParentSetTypeID { get { return "UserGroupAdminRoleSetDS"; } }
public QueryFromRoleRef(SortToken[] keys) { _skeys = keys; }
public override QueryGenerator CreateCopy() { return new QueryFromRoleRef(_skeys) { p = p, _skeys = _skeys }; }
public override IEnumerable<UserGroupAdminRole> GenQuery(CallContext cntx, UserGroupAdminRole lastItem, out bool suc)
{ suc = true; IEnumerable<UserGroupAdminRole> Enum;
if (Sorter.Ascending)
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.Select(((IQueryable<UserGroupAdminRole>)(Source)), d => d);
  else Enum = Enumerable.Select(Source, d => d);
}
else 
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.Select(((IQueryable<UserGroupAdminRole>)(Source)), d => d);
  else Enum = Enumerable.Select(Source, d => d);
}
SortNode tail2Join;
// tail2Join comes back as the node that actually ordered, the Role column. Its chosen ThenBy chain
// is applied next.
Sorter.Node.Append(ref Enum, Sorter.Ascending, out tail2Join, out suc); if (!suc) return null;
if (tail2Join != null && tail2Join.CurrThenBy != null) { tail2Join.CurrThenBy.UpdateQuery(ref Enum, out suc); if (!suc) return null; }
if (_skeys != null && _skeys.Length > 0)
{ foreach (var Node in _skeys)
  { Node.Node.Append(ref Enum, Sorter.Ascending, out tail2Join, out suc); if (!suc) return null; } }
Expression<Func<UserGroupAdminRole, bool>> cpred = null; Func<UserGroupAdminRole, bool> pred0 = null;
Func<UserGroupAdminRole, bool> pred = null;
ParameterExpression p;
if (_currFilter != null) p = _currFilter.Parameters[0];
else
 { if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupAdminRole), "d");
	p = curr_lambda_para;
 }
var col = new List<string>();
// The paging predicate uses the names of the key tokens, because the reference provider has no
// name list of its own.
if (_skeys != null) foreach (var Node in _skeys) col.Add(Node.Name);
GenSeqPredicates(cntx, lastItem, col.ToArray(), p, out cpred, out pred0, out suc);
if (!suc) return null;
if (_currFilter != null)
{ if (cpred != null)
  { cpred = Expression.Lambda<Func<UserGroupAdminRole, bool>>(Expression.AndAlso(cpred.Body, _currFilter.Body), p);
    pred = d => pred0(d) && _currFilter0(d);
  }
  else { cpred = _currFilter; pred0 = _currFilter0; }
}
if (cpred != null)
   if (Enum is IQueryable<UserGroupAdminRole>) Enum = Queryable.Where(((IQueryable<UserGroupAdminRole>)(Enum)), cpred);
   else Enum = Enumerable.Where(Enum, pred != null ? pred : pred0);
return Enum; } }
	/// <summary>
	/// Provider for ordering by a column of the referenced UserGroup. It follows the same steps as
	/// QueryFromRoleRef, through UserGroupRef.
	/// </summary>
	public class QueryFromUserGroupRef : QueryProvider
{ public override string SetTypeID { get { return "UserGroupSetDS"; } }
public override string ParentSetTypeID { get { return "UserGroupAdminRoleSetDS"; } }
public QueryFromUserGroupRef(SortToken[] keys) { _skeys = keys; }
public override QueryGenerator CreateCopy() { return new QueryFromUserGroupRef(_skeys) { p = p, _skeys = _skeys }; }
public override IEnumerable<UserGroupAdminRole> GenQuery(CallContext cntx, UserGroupAdminRole lastItem, out bool suc)
{ suc = true; IEnumerable<UserGroupAdminRole> Enum;
if (Sorter.Ascending)
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.Select(((IQueryable<UserGroupAdminRole>)(Source)), d => d);
  else Enum = Enumerable.Select(Source, d => d);
}
else 
{ if (Source is IQueryable<UserGroupAdminRole>) Enum = Queryable.Select(((IQueryable<UserGroupAdminRole>)(Source)), d => d);
  else Enum = Enumerable.Select(Source, d => d);
}
SortNode tail2Join;
Sorter.Node.Append(ref Enum, Sorter.Ascending, out tail2Join, out suc); if (!suc) return null;
// Continues with the chain chosen after the UserGroup column, before the key tie-breakers are
// added.
if (tail2Join != null && tail2Join.CurrThenBy != null) { tail2Join.CurrThenBy.UpdateQuery(ref Enum, out suc); if (!suc) return null; }
if (_skeys != null && _skeys.Length > 0)
{ foreach (var Node in _skeys)
  { Node.Node.Append(ref Enum, Sorter.Ascending, out tail2Join, out suc); if (!suc) return null; } }
Expression<Func<UserGroupAdminRole, bool>> cpred = null; Func<UserGroupAdminRole, bool> pred0 = null;
Func<UserGroupAdminRole, bool> pred = null;
ParameterExpression p;
if (_currFilter != null) p = _currFilter.Parameters[0];
else
 { if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserGroupAdminRole), "d");
	p = curr_lambda_para;
 }
var col = new List<string>();
if (_skeys != null) foreach (var Node in _skeys) col.Add(Node.Name);
GenSeqPredicates(cntx, lastItem, col.ToArray(), p, out cpred, out pred0, out suc);
if (!suc) return null;
if (_currFilter != null)
{ if (cpred != null)
  { cpred = Expression.Lambda<Func<UserGroupAdminRole, bool>>(Expression.AndAlso(cpred.Body, _currFilter.Body), p);
    pred = d => pred0(d) && _currFilter0(d);
  }
  else { cpred = _currFilter; pred0 = _currFilter0; }
}
if (cpred != null)
   if (Enum is IQueryable<UserGroupAdminRole>) Enum = Queryable.Where(((IQueryable<UserGroupAdminRole>)(Enum)), cpred);
   else Enum = Enumerable.Where(Enum, pred != null ? pred : pred0);
return Enum; } }
/// <summary>
/// Sort node for the GroupID string column. Append picks the LINQ operator from the runtime shape
/// of the sequence: ThenBy when it is already ordered, OrderBy when it is not, and the Queryable
/// versions for IQueryable so the selector stays an expression tree. The selector reads GroupID
/// from the parameter or, when a reference node has set the provider's Accessor, from that nested
/// path.
/// </summary>
public class GroupIDSort : SortNode
{ public GroupIDSort() { }
  public GroupIDSort(bool nullable, bool wrapped, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
  public GroupIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
  public override SortNode CreateNode() { return new GroupIDSort(); }
  public override string Name { get { return "GroupID"; } }
  public override string Property { get { return "GroupID"; } }
  /// <summary>
  /// A column node ends a path, so it has no Next.
  /// </summary>
  public override SortNode Next { get { return null; } set { } }
  /// <summary>
  /// Appends this column and then, if the append succeeded, applies the chosen ThenBy recursively,
  /// so a whole chain is added in the order it was written.
  /// </summary>
  public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
  { SortNode next;
	Append(ref Enum, out next, out Suc);
	if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
  }
  public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
  { Append(ref Enum, null, out next, out Suc); }
  public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  {	Suc = true;
	next = this;
	// An explicit Asc overrides the node's own direction. The providers pass Sorter.Ascending
	// here, so tie-breakers follow the main sort.
	bool Ascending = Asc.HasValue ? Asc.Value : this.Ascending;
	Expression<Func<T, string>> Selector; ParameterExpression p;
	if (Provider.p == null) p = Expression.Parameter(typeof(T), "d"); else p = Provider.p;
	if (Provider.Accessor == null) Selector = Expression.Lambda(Expression.PropertyOrField(p, "GroupID"), p) as Expression<Func<T, string>>;
	else Selector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "GroupID"), p) as Expression<Func<T, string>>;
	// The compiled delegate is needed only by the Enumerable branches. The Queryable branches take
	// the expression.
	Func<T, string> func = Selector.Compile();
	// The ordered check must come first. Every ordered queryable is also a queryable, so testing
	// IQueryable first would call OrderBy and discard the earlier ordering.
	if (Enum is IOrderedQueryable<T>)
	{ if (Ascending) Enum = Queryable.ThenBy(Enum as IOrderedQueryable<T>, Selector);
	  else Enum = Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, Selector);
	}
	else if (Enum is IQueryable<T>)
	{ if (Ascending) Enum = Queryable.OrderBy(Enum as IQueryable<T>, Selector);
	  else Enum = Queryable.OrderByDescending(Enum as IQueryable<T>, Selector);
	}
	else if (Enum is IOrderedEnumerable<T>)
	{ if (Ascending) Enum = Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, func);
	  else Enum = Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, func);
	}
	else
	{ if (Ascending) Enum = Enumerable.OrderBy(Enum, func);
	  else Enum = Enumerable.OrderByDescending(Enum, func);
	}
  }
  /// <summary>
  /// Overload used when the node is reached through a reference. It records p on the provider and
  /// reads GroupID from the member path cac that the reference node built.
  /// </summary>
  public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  {	Suc = true;
	next = this;
	bool Ascending = Asc.HasValue ? Asc.Value : this.Ascending;
	Provider.p = p;
	Expression<Func<T, string>> Selector = Expression.Lambda(Expression.PropertyOrField(cac, "GroupID"), p) as Expression<Func<T, string>>;
	Func<T, string> func = Selector.Compile();
	if (Enum is IOrderedQueryable<T>)
	{ if (Ascending) Enum = Queryable.ThenBy(Enum as IOrderedQueryable<T>, Selector);
	  else Enum = Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, Selector);
	}
	else if (Enum is IQueryable<T>)
	{ if (Ascending) Enum = Queryable.OrderBy(Enum as IQueryable<T>, Selector);
	  else Enum = Queryable.OrderByDescending(Enum as IQueryable<T>, Selector);
	}
	else if (Enum is IOrderedEnumerable<T>)
	{ if (Ascending) Enum = Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, func);
	  else Enum = Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, func);
	}
	else
	{ if (Ascending) Enum = Enumerable.OrderBy(Enum, func);
	  else Enum = Enumerable.OrderByDescending(Enum, func);
	}
  }
  /// <summary>
  /// Adds ", " before the item when the ORDER BY already has items. Without a join path, the column
  /// is qualified with the mapped schema and the table and quoted with the spec's identifier
  /// quotes. After a reference node has set PathAppended, the current join alias path is used
  /// instead.
  /// </summary>
  public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
  { string comm = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
	if (!sqlexpr.PathAppended) sqlexpr.OrderExpr.Append(comm + rspecs.mapSchema("dbo") + rspecs._elq + "UserGroupAdminRoles" + rspecs._erq + "." + rspecs._elq + "GroupID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
	else sqlexpr.OrderExpr.Append(comm + sqlexpr.CurrentPath + rspecs._elq + "GroupID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
  }
  /// <summary>
  /// Choices after GroupID are the other three columns and both references. Inside a nested chain,
  /// they are marked as not top. The parent's current-table option is carried over, so the user can
  /// still come back to this table.
  /// </summary>
  protected override void loadOptions()
  { var tks = new List<SortNode>(new SortNode[] { new RoleIDSort(false, false, false, false), new CreateDateSort(false, false, false, false), new PermissionSort(false, false, false, false) });
    tks.AddRange(new SortNode[] { new RoleRefSort(false, false, false), new UserGroupRefSort(false, false, false) });
    if (!IsTopChain)
    { foreach (var tk in tks) tk.IsTopChain = false;
      if (PrevBy != null) foreach (var tk in PrevBy.ThenBys) if (tk is CurrTableSortBase) { tks.Add(tk); break; }
    }
    _thenBys = tks.ToArray();
  }
} // end class GroupIDSort
/// <summary>
/// Sort node for the int RoleID column. It works like GroupIDSort.
/// </summary>
public class RoleIDSort : SortNode
{ public RoleIDSort() { }
  public RoleIDSort(bool nullable, bool wrapped, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
  public RoleIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
  public override SortNode CreateNode() { return new RoleIDSort(); }
  public override string Name { get { return "RoleID"; } }
  public override string Property { get { return "RoleID"; } }
  public override SortNode Next { get { return null; } set { } }
  public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
  { SortNode next;
	Append(ref Enum, out next, out Suc);
	if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
  }
  public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
  { Append(ref Enum, null, out next, out Suc); }
  public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  {	Suc = true;
	next = this;
	bool Ascending = Asc.HasValue ? Asc.Value : this.Ascending;
	Expression<Func<T, int>> Selector; ParameterExpression p;
	// Uses the provider's parameter when one is set, so the selector matches the parameter already
	// used in the pipeline.
	if (Provider.p == null) p = Expression.Parameter(typeof(T), "d"); else p = Provider.p;
	if (Provider.Accessor == null) Selector = Expression.Lambda(Expression.PropertyOrField(p, "RoleID"), p) as Expression<Func<T, int>>;
	else Selector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "RoleID"), p) as Expression<Func<T, int>>;
	Func<T, int> func = Selector.Compile();
	if (Enum is IOrderedQueryable<T>)
	{ if (Ascending) Enum = Queryable.ThenBy(Enum as IOrderedQueryable<T>, Selector);
	  else Enum = Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, Selector);
	}
	else if (Enum is IQueryable<T>)
	{ if (Ascending) Enum = Queryable.OrderBy(Enum as IQueryable<T>, Selector);
	  else Enum = Queryable.OrderByDescending(Enum as IQueryable<T>, Selector);
	}
	else if (Enum is IOrderedEnumerable<T>)
	{ if (Ascending) Enum = Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, func);
	  else Enum = Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, func);
	}
	else
	{ if (Ascending) Enum = Enumerable.OrderBy(Enum, func);
	  else Enum = Enumerable.OrderByDescending(Enum, func);
	}
  }
  public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  {	Suc = true;
	next = this;
	bool Ascending = Asc.HasValue ? Asc.Value : this.Ascending;
	Provider.p = p;
	Expression<Func<T, int>> Selector = Expression.Lambda(Expression.PropertyOrField(cac, "RoleID"), p) as Expression<Func<T, int>>;
	Func<T, int> func = Selector.Compile();
	if (Enum is IOrderedQueryable<T>)
	{ if (Ascending) Enum = Queryable.ThenBy(Enum as IOrderedQueryable<T>, Selector);
	  else Enum = Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, Selector);
	}
	else if (Enum is IQueryable<T>)
	{ if (Ascending) Enum = Queryable.OrderBy(Enum as IQueryable<T>, Selector);
	  else Enum = Queryable.OrderByDescending(Enum as IQueryable<T>, Selector);
	}
	else if (Enum is IOrderedEnumerable<T>)
	{ if (Ascending) Enum = Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, func);
	  else Enum = Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, func);
	}
	else
	{ if (Ascending) Enum = Enumerable.OrderBy(Enum, func);
	  else Enum = Enumerable.OrderByDescending(Enum, func);
	}
  }
  /// <summary>
  /// Writes the RoleID ORDER BY item, either qualified by table or under the current join path, in
  /// the same way as GroupIDSort.
  /// </summary>
  public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
  { string comm = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
	if (!sqlexpr.PathAppended) sqlexpr.OrderExpr.Append(comm + rspecs.mapSchema("dbo") + rspecs._elq + "UserGroupAdminRoles" + rspecs._erq + "." + rspecs._elq + "RoleID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
	else sqlexpr.OrderExpr.Append(comm + sqlexpr.CurrentPath + rspecs._elq + "RoleID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
  }
  /// <summary>
  /// Choices after RoleID are GroupID, CreateDate, Permission and both references.
  /// </summary>
  protected override void loadOptions()
  { var tks = new List<SortNode>(new SortNode[] { new GroupIDSort(false, false, false, false), new CreateDateSort(false, false, false, false), new PermissionSort(false, false, false, false) });
    tks.AddRange(new SortNode[] { new RoleRefSort(false, false, false), new UserGroupRefSort(false, false, false) });
    if (!IsTopChain)
    { foreach (var tk in tks) tk.IsTopChain = false;
      if (PrevBy != null) foreach (var tk in PrevBy.ThenBys) if (tk is CurrTableSortBase) { tks.Add(tk); break; }
    }
    _thenBys = tks.ToArray();
  }
} // end class RoleIDSort
/// <summary>
/// Sort node for the DateTime CreateDate column. It works like GroupIDSort.
/// </summary>
public class CreateDateSort : SortNode
{ public CreateDateSort() { }
  public CreateDateSort(bool nullable, bool wrapped, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
  public CreateDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
  public override SortNode CreateNode() { return new CreateDateSort(); }
  public override string Name { get { return "CreateDate"; } }
  public override string Property { get { return "CreateDate"; } }
  public override SortNode Next { get { return null; } set { } }
  public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
  { SortNode next;
	Append(ref Enum, out next, out Suc);
	if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
  }
  public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
  { Append(ref Enum, null, out next, out Suc); }
  public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  {	Suc = true;
	next = this;
	bool Ascending = Asc.HasValue ? Asc.Value : this.Ascending;
	Expression<Func<T, DateTime>> Selector; ParameterExpression p;
	if (Provider.p == null) p = Expression.Parameter(typeof(T), "d"); else p = Provider.p;
	if (Provider.Accessor == null) Selector = Expression.Lambda(Expression.PropertyOrField(p, "CreateDate"), p) as Expression<Func<T, DateTime>>;
	else Selector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "CreateDate"), p) as Expression<Func<T, DateTime>>;
	Func<T, DateTime> func = Selector.Compile();
	if (Enum is IOrderedQueryable<T>)
	{ if (Ascending) Enum = Queryable.ThenBy(Enum as IOrderedQueryable<T>, Selector);
	  else Enum = Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, Selector);
	}
	else if (Enum is IQueryable<T>)
	{ if (Ascending) Enum = Queryable.OrderBy(Enum as IQueryable<T>, Selector);
	  else Enum = Queryable.OrderByDescending(Enum as IQueryable<T>, Selector);
	}
	else if (Enum is IOrderedEnumerable<T>)
	{ if (Ascending) Enum = Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, func);
	  else Enum = Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, func);
	}
	else
	{ if (Ascending) Enum = Enumerable.OrderBy(Enum, func);
	  else Enum = Enumerable.OrderByDescending(Enum, func);
	}
  }
  public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  {	Suc = true;
	next = this;
	bool Ascending = Asc.HasValue ? Asc.Value : this.Ascending;
	Provider.p = p;
	Expression<Func<T, DateTime>> Selector = Expression.Lambda(Expression.PropertyOrField(cac, "CreateDate"), p) as Expression<Func<T, DateTime>>;
	Func<T, DateTime> func = Selector.Compile();
	if (Enum is IOrderedQueryable<T>)
	{ if (Ascending) Enum = Queryable.ThenBy(Enum as IOrderedQueryable<T>, Selector);
	  else Enum = Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, Selector);
	}
	else if (Enum is IQueryable<T>)
	{ if (Ascending) Enum = Queryable.OrderBy(Enum as IQueryable<T>, Selector);
	  else Enum = Queryable.OrderByDescending(Enum as IQueryable<T>, Selector);
	}
	else if (Enum is IOrderedEnumerable<T>)
	{ if (Ascending) Enum = Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, func);
	  else Enum = Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, func);
	}
	else
	{ if (Ascending) Enum = Enumerable.OrderBy(Enum, func);
	  else Enum = Enumerable.OrderByDescending(Enum, func);
	}
  }
  /// <summary>
  /// Writes the CreateDate ORDER BY item in the same way as the other column nodes.
  /// </summary>
  public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
  { string comm = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
	if (!sqlexpr.PathAppended) sqlexpr.OrderExpr.Append(comm + rspecs.mapSchema("dbo") + rspecs._elq + "UserGroupAdminRoles" + rspecs._erq + "." + rspecs._elq + "CreateDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
	else sqlexpr.OrderExpr.Append(comm + sqlexpr.CurrentPath + rspecs._elq + "CreateDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
  }
  /// <summary>
  /// Choices after CreateDate are both key columns, Permission and both references.
  /// </summary>
  protected override void loadOptions()
  { var tks = new List<SortNode>(new SortNode[] { new GroupIDSort(false, false, false, false), new RoleIDSort(false, false, false, false), new PermissionSort(false, false, false, false) });
    tks.AddRange(new SortNode[] { new RoleRefSort(false, false, false), new UserGroupRefSort(false, false, false) });
    if (!IsTopChain)
    { foreach (var tk in tks) tk.IsTopChain = false;
      if (PrevBy != null) foreach (var tk in PrevBy.ThenBys) if (tk is CurrTableSortBase) { tks.Add(tk); break; }
    }
    _thenBys = tks.ToArray();
  }
} // end class CreateDateSort
/// <summary>
/// Sort node for the int Permission column. It works like GroupIDSort.
/// </summary>
public class PermissionSort : SortNode
{ public PermissionSort() { }
  public PermissionSort(bool nullable, bool wrapped, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
  public PermissionSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
  public override SortNode CreateNode() { return new PermissionSort(); }
  public override string Name { get { return "Permission"; } }
  public override string Property { get { return "Permission"; } }
  public override SortNode Next { get { return null; } set { } }
  public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
  { SortNode next;
	Append(ref Enum, out next, out Suc);
	if (next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
  }
  public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
  { Append(ref Enum, null, out next, out Suc); }
  public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  {	Suc = true;
	next = this;
	bool Ascending = Asc.HasValue ? Asc.Value : this.Ascending;
	Expression<Func<T, int>> Selector; ParameterExpression p;
	if (Provider.p == null) p = Expression.Parameter(typeof(T), "d"); else p = Provider.p;
	if (Provider.Accessor == null) Selector = Expression.Lambda(Expression.PropertyOrField(p, "Permission"), p) as Expression<Func<T, int>>;
	else Selector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "Permission"), p) as Expression<Func<T, int>>;
	Func<T, int> func = Selector.Compile();
	if (Enum is IOrderedQueryable<T>)
	{ if (Ascending) Enum = Queryable.ThenBy(Enum as IOrderedQueryable<T>, Selector);
	  else Enum = Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, Selector);
	}
	else if (Enum is IQueryable<T>)
	{ if (Ascending) Enum = Queryable.OrderBy(Enum as IQueryable<T>, Selector);
	  else Enum = Queryable.OrderByDescending(Enum as IQueryable<T>, Selector);
	}
	else if (Enum is IOrderedEnumerable<T>)
	{ if (Ascending) Enum = Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, func);
	  else Enum = Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, func);
	}
	else
	{ if (Ascending) Enum = Enumerable.OrderBy(Enum, func);
	  else Enum = Enumerable.OrderByDescending(Enum, func);
	}
  }
  public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  {	Suc = true;
	next = this;
	bool Ascending = Asc.HasValue ? Asc.Value : this.Ascending;
	Provider.p = p;
	Expression<Func<T, int>> Selector = Expression.Lambda(Expression.PropertyOrField(cac, "Permission"), p) as Expression<Func<T, int>>;
	Func<T, int> func = Selector.Compile();
	if (Enum is IOrderedQueryable<T>)
	{ if (Ascending) Enum = Queryable.ThenBy(Enum as IOrderedQueryable<T>, Selector);
	  else Enum = Queryable.ThenByDescending(Enum as IOrderedQueryable<T>, Selector);
	}
	else if (Enum is IQueryable<T>)
	{ if (Ascending) Enum = Queryable.OrderBy(Enum as IQueryable<T>, Selector);
	  else Enum = Queryable.OrderByDescending(Enum as IQueryable<T>, Selector);
	}
	else if (Enum is IOrderedEnumerable<T>)
	{ if (Ascending) Enum = Enumerable.ThenBy(Enum as IOrderedEnumerable<T>, func);
	  else Enum = Enumerable.ThenByDescending(Enum as IOrderedEnumerable<T>, func);
	}
	else
	{ if (Ascending) Enum = Enumerable.OrderBy(Enum, func);
	  else Enum = Enumerable.OrderByDescending(Enum, func);
	}
  }
  /// <summary>
  /// Writes the Permission ORDER BY item in the same way as the other column nodes.
  /// </summary>
  public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
  { string comm = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
	if (!sqlexpr.PathAppended) sqlexpr.OrderExpr.Append(comm + rspecs.mapSchema("dbo") + rspecs._elq + "UserGroupAdminRoles" + rspecs._erq + "." + rspecs._elq + "Permission" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
	else sqlexpr.OrderExpr.Append(comm + sqlexpr.CurrentPath + rspecs._elq + "Permission" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
  }
  /// <summary>
  /// Choices after Permission are both key columns, CreateDate and both references.
  /// </summary>
  protected override void loadOptions()
  { var tks = new List<SortNode>(new SortNode[] { new GroupIDSort(false, false, false, false), new RoleIDSort(false, false, false, false), new CreateDateSort(false, false, false, false) });
    tks.AddRange(new SortNode[] { new RoleRefSort(false, false, false), new UserGroupRefSort(false, false, false) });
    if (!IsTopChain)
    { foreach (var tk in tks) tk.IsTopChain = false;
      if (PrevBy != null) foreach (var tk in PrevBy.ThenBys) if (tk is CurrTableSortBase) { tks.Add(tk); break; }
    }
    _thenBys = tks.ToArray();
  }
} // end class PermissionSort
/// <summary>
/// Sort node that steps into the referenced Role. It does not order by itself. It extends the
/// member path with RoleRef and passes it to Next, the chosen Role column node, which does the
/// ordering. With no Next set, nothing is appended, and next comes back null.
/// </summary>
public class RoleRefSort : SortNode {
  private SortNode _next = null;
  public RoleRefSort() { IsEntityAccess = true; IsTopChain = false; }
  public RoleRefSort(bool nullable, bool wrapped, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsEntityAccess = true; IsItemNamed = isnamed; IsTopChain = false; }
  public override SortNode CreateNode() { return new RoleRefSort(); }
  protected RoleRepoBase set = null;
  /// <summary>
  /// The copy keeps the same Role repository reference in set.
  /// </summary>
  public override SortNode CreateCopy() { var sn = base.CreateCopy(); (sn as RoleRefSort).set = set; return sn; }
  public override string Name { get { return "RoleRef"; } }
  public override string Property { get { return "RoleRef"; } }
  public override SortNode Next { get { return _next; } set { _next = value; } }
  public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
  { SortNode next; Append(ref Enum, out next, out Suc);
    if (next != null && next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
  }
  public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
  { Append(ref Enum, null, out next, out Suc); }
  public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  { Suc = true; next = null; if (Next == null) return;
    Expression Selector; ParameterExpression p;
    if (Provider.p == null) p = Expression.Parameter(typeof(T), "d"); else p = Provider.p;
    // Builds the selector path. For example, parameter d with no Accessor gives d.RoleRef, and
    // Next then orders by d.RoleRef.<column>.
    if (Provider.Accessor == null)
	   Selector = Expression.PropertyOrField(p, "RoleRef");
    else 
	   Selector = Expression.PropertyOrField(Provider.Accessor, "RoleRef");
	 // Next's provider gets the same parameter and the extended path, so that Next's plain Append
	 // path also reads through the reference.
	 Next.Provider.p = p;   Next.Provider.Accessor = Selector;
    Next.Append<T>(p, Selector, ref Enum, Asc, out next, out Suc);
  }
  public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  { Suc = true; next = null; if (Next == null) return;
	 // Reached from an outer reference. It records the incoming path on its own provider, then
	 // adds RoleRef to it for the next level.
	 Provider.p = p; Provider.Accessor = cac;
	 cac = Expression.PropertyOrField(cac, "RoleRef");
	 Next.Provider.p = p;   Next.Provider.Accessor = cac;
	 Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
  }
  /// <summary>
  /// Registers a join from this table's RoleID to the ID key of Roles at the current join level,
  /// either at the roots or under the current reference. An existing join with the same member name
  /// is reused, so a repeated reference does not add a second join.
  /// </summary>
  public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
  { SetRefInfo joint;
    if (joins.CurrentRef == null)
    { joint = joins.RefRoots.Where(d => d.MemberRef == "RoleRef").SingleOrDefault();
      if (joint == null) { joint = new SetRefInfo();
      joint.JointSetPath_ = rspecs.mapSchema("dbo"); joint.JointSetName_ = "Roles"; joint.JointKeys_ = new string[] { "ID" };
      joint.CurrSetPath_ = rspecs.mapSchema("dbo"); joint.CurrSetName_ = "UserGroupAdminRoles"; joint.CurrKeys_ = new string[] { "RoleID" };
      joint.MemberRef = "RoleRef"; joins.RefRoots.Add(joint);
      }
	}
    else
    { joint = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "RoleRef").SingleOrDefault();
      if (joint == null)
      { joint = new SetRefInfo();
	  joint.JointSetPath_ = rspecs.mapSchema("dbo"); joint.JointSetName_ = "Roles"; joint.JointKeys_ = new string[] { "ID" };
      joint.CurrSetPath_ = rspecs.mapSchema("dbo"); joint.CurrSetName_ = "UserGroupAdminRoles"; joint.CurrKeys_ = new string[] { "RoleID" };
      joint.MemberRef = "RoleRef"; joins.CurrentRef.ChildRefs.Add(joint);
      joint.ParentRef = joins.CurrentRef;
      }
    }
    // Makes this join the current level and switches later column output to its alias path.
    // PathAppended tells the column ToSql methods to use that path.
    joins.CurrentRef = joint; sqlexpr.CurrentPath = joint.GetRefPath("_") + "."; sqlexpr.PathAppended = true;
  }
  /// <summary>
  /// The choices after RoleRef are the Role set's own top-level sort options. Their nodes are
  /// marked as not top because they now sit inside a chain.
  /// </summary>
  protected override void loadOptions()
  { var rl = RoleRepoBase.GetSortOptions(true);
    var tks = new List<SortNode>();
    foreach (var tk in rl) { tks.Add(tk.Node); tk.Node.IsTopChain = false; }
    _thenBys = tks.ToArray();
  }
}	// end class RoleRefSort
/// <summary>
/// Sort node that steps into the referenced UserGroup. It works like RoleRefSort, through the
/// UserGroupRef member.
/// </summary>
public class UserGroupRefSort : SortNode {
  private SortNode _next = null;
  public UserGroupRefSort() { IsEntityAccess = true; IsTopChain = false; }
  public UserGroupRefSort(bool nullable, bool wrapped, bool isnamed)
    { IsNullable = nullable; IsNullWrapped = wrapped; IsEntityAccess = true; IsItemNamed = isnamed; IsTopChain = false; }
  public override SortNode CreateNode() { return new UserGroupRefSort(); }
  protected UserGroupRepoBase set = null;
  public override SortNode CreateCopy() { var sn = base.CreateCopy(); (sn as UserGroupRefSort).set = set; return sn; }
  public override string Name { get { return "UserGroupRef"; } }
  public override string Property { get { return "UserGroupRef"; } }
  public override SortNode Next { get { return _next; } set { _next = value; } }
  public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
  { SortNode next; Append(ref Enum, out next, out Suc);
    if (next != null && next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
  }
  public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
  { Append(ref Enum, null, out next, out Suc); }
  /// <summary>
  /// Without a chosen UserGroup column, nothing is appended, and next comes back null.
  /// </summary>
  public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  { Suc = true; next = null; if (Next == null) return;
    Expression Selector; ParameterExpression p;
    if (Provider.p == null) p = Expression.Parameter(typeof(T), "d"); else p = Provider.p;
    if (Provider.Accessor == null)
	   Selector = Expression.PropertyOrField(p, "UserGroupRef");
    else 
	   Selector = Expression.PropertyOrField(Provider.Accessor, "UserGroupRef");
	 // Passes the parameter and the UserGroupRef path to the chosen column's provider before that
	 // column appends itself.
	 Next.Provider.p = p;   Next.Provider.Accessor = Selector;
    Next.Append<T>(p, Selector, ref Enum, Asc, out next, out Suc);
  }
  public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
  { Suc = true; next = null; if (Next == null) return;
	 // Records the outer path on its own provider, then extends the path with UserGroupRef for the
	 // next level.
	 Provider.p = p; Provider.Accessor = cac;
	 cac = Expression.PropertyOrField(cac, "UserGroupRef");
	 Next.Provider.p = p;   Next.Provider.Accessor = cac;
	 Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
  }
  /// <summary>
  /// Registers or reuses a join from this table's GroupID to the ID key of UserGroups at the
  /// current join level, then makes that join current.
  /// </summary>
  public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
  { SetRefInfo joint;
    if (joins.CurrentRef == null)
    { joint = joins.RefRoots.Where(d => d.MemberRef == "UserGroupRef").SingleOrDefault();
      if (joint == null) { joint = new SetRefInfo();
      joint.JointSetPath_ = rspecs.mapSchema("dbo"); joint.JointSetName_ = "UserGroups"; joint.JointKeys_ = new string[] { "ID" };
      joint.CurrSetPath_ = rspecs.mapSchema("dbo"); joint.CurrSetName_ = "UserGroupAdminRoles"; joint.CurrKeys_ = new string[] { "GroupID" };
      joint.MemberRef = "UserGroupRef"; joins.RefRoots.Add(joint);
      }
	}
    else
    { joint = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserGroupRef").SingleOrDefault();
      if (joint == null)
      { joint = new SetRefInfo();
	  joint.JointSetPath_ = rspecs.mapSchema("dbo"); joint.JointSetName_ = "UserGroups"; joint.JointKeys_ = new string[] { "ID" };
      joint.CurrSetPath_ = rspecs.mapSchema("dbo"); joint.CurrSetName_ = "UserGroupAdminRoles"; joint.CurrKeys_ = new string[] { "GroupID" };
      joint.MemberRef = "UserGroupRef"; joins.CurrentRef.ChildRefs.Add(joint);
      joint.ParentRef = joins.CurrentRef;
      }
    }
    // Later column ORDER BY items are written under this join's alias path.
    joins.CurrentRef = joint; sqlexpr.CurrentPath = joint.GetRefPath("_") + "."; sqlexpr.PathAppended = true;
  }
  /// <summary>
  /// The choices after UserGroupRef are the UserGroup set's top-level sort options, with their
  /// nodes marked as not top.
  /// </summary>
  protected override void loadOptions()
  { var rl = UserGroupRepoBase.GetSortOptions(true);
    var tks = new List<SortNode>();
    foreach (var tk in rl) { tks.Add(tk.Node); tk.Node.IsTopChain = false; }
    _thenBys = tks.ToArray();
  }
}	// end class UserGroupRefSort
}}
