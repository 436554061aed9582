/*
 * Defines the abstract UserProfileType repository and the query machinery behind it: sort-token
 * chains, filter parsing and predicate building, used for LINQ queries and for SQL text.
 * GetRepoQuery turns a QueryExpresion into a SortToken and initialises that token's provider with
 * the filter. NextSorters and NextFilters list the tokens that may come next while a query is
 * being typed. Each QueryFrom provider orders its Source by one column, appends key columns, and
 * then applies a cached compiled filter together with a predicate built from a last item;
 * RepoSqlQuery produces the matching ORDER BY and filter text. The sort nodes emit LINQ ordering
 * or SQL ORDER BY terms for their column, and CurrTableSort passes the work to its Next node.
 * Filters and sequence predicates are cached in static dictionaries that all providers share,
 * under one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using System.Linq.Expressions;

using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;


namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Abstract repository for UserProfileType. Concrete subclasses implement the Repo storage
	/// operations, while the static helpers and the nested providers and sort nodes turn token
	/// lists into sort chains, LINQ queries and SQL text. RDBContext is a plain get and set holder
	/// for the context object.
	/// </summary>
	[Serializable()]
    
	public abstract class UserProfileTypeRepoBase : IJointSet
    {
		private MembershipPlusRepoBase _rdbContext;

        /// <summary>
        /// The abstract members are the storage contract that each concrete repository fills in.
        /// The query, count and paging members take a SortToken, the type GetRepoQuery returns, and
        /// the paging members also take the last item of the previous page.
        /// </summary>
        public abstract string NextJoin(string membname, string psetid);

        public abstract bool RepoDoesExist(CallContext cntx);

        public abstract UserProfileTypeUpdateResult RepoAddOrUpdate(CallContext cntx, UserProfileType entity);

        public abstract void RepoRemove(CallContext cntx, UserProfileType entity);

        public abstract UserProfileType RepoLookupByKey(CallContext cntx, int _ID);

        public abstract UserProfileType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

        public abstract List<UserProfileType> RepoLookupByNature(CallContext cntx, string _ClrType, string _SerializationProvider, string _SerializeType);

        public abstract IEnumerable<UserProfile> RepoQueryLowerUserProfiles(CallContext cntx, UserProfileType entity, SortToken queryptr);

        public abstract IEnumerable<UserProfile> RepoQueryAllLowerUserProfiles(CallContext cntx, UserProfileType entity, SortToken queryptr);

        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

        public abstract IEnumerable<UserProfileType> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);

        public abstract IEnumerable<UserProfileType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);

        public abstract UserProfileTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserProfileType prevlast, int? maxblocks = null);

        public abstract IEnumerable<UserProfileType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserProfileType prevlast);

		public MembershipPlusRepoBase RDBContext
        {
            get
            {
                return _rdbContext;
            }
            set {
                _rdbContext = value;
            }
        }

        /// <summary>
        /// Builds the SortToken that a query runs on. The order tokens pick and shape the sort
        /// chain. The filter tokens, plus the set's own filter, are parsed into a new
        /// UserProfileTypeFilter that initialises the lead token's provider. With a null qexpr the
        /// default ID option is used, and only the set filter applies, if there is one.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, UserProfileTypeSet set)
        {
            SortToken _rtkn;
            // With no expression, the code falls back to the top-level option whose Name is ID.
            // SingleOrDefault yields null when no option matches and throws when several do.
            if (qexpr == null)
            {
                var SortOptions = GetSortOptions();
                SortToken sorter = SortOptions.Where(x => x.Name == "ID").SingleOrDefault();
                _rtkn = sorter;
            }
            else
            {
                // Lead receives the first token of the chain, and that is what this method
                // returns; the deeper node that _buildSorter returns is only marked IsNodeSelected
                // on the chain. A wrong first name or a wrong then-by name throws sort syntax
                // error from there.
                SortToken Lead;
                var lead = BuildSorter(qexpr.OrderTks, out Lead);

                _rtkn = Lead;
            }
            // An empty OrderTks list means the loop in _buildSorter never runs, so Lead comes back
            // null and the ID default is taken here as well.
            if (_rtkn == null)
                _rtkn = GetSortOptions().Where(x => x.Name == "ID").SingleOrDefault();

            var expr = new UserProfileTypeFilter();
                
            // The filter tokens are joined with single spaces into one text. For tokens A, B and C
            // this gives A B C, which ParseBlock reads as a whole.
            string filter = "";
            if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
            {
                foreach (var t in qexpr.FilterTks)
                {
                    var qt = t as QToken;
                    filter += (filter == "" ? "" : " ") + qt.TkName;
                }
            }
            // The set's filter is ANDed onto the query's filter. With query text f and set filter
            // s the result is ( f ) && ( s ). With no query tokens, s is used alone.
            if (!string.IsNullOrEmpty(set.SetFilter))
            {
                if (string.IsNullOrEmpty(filter))
                    filter = set.SetFilter;
                else
                    filter = "( " + filter + " ) && ( " + set.SetFilter + " )";
            }
            // An empty combined filter skips both parsing and InitQuery, so the provider keeps
            // whatever filter state it already holds.
            if (filter != "")
            {
                // ParseBlock must hand back the same root object it was given; any other result
                // throws filter expression error. On success the provider is cast to QueryProvider
                // so that InitQuery can set, or fetch from the cache, the compiled predicate for
                // this parsed node.
                var _stknExpr = _rtkn.Provider.ParseBlock(expr, filter);
                if (_stknExpr != expr) throw new Exception("filter expression error");
                (_rtkn.Provider as UserProfileTypeRepoBase.QueryProvider).InitQuery(expr);
            }

            // The returned token carries the provider that InitQuery has just prepared. Callers
            // read both the order and the filter from it.
            return _rtkn;
        }

        /// <summary>
        /// Builds a new list of top-level sort options on every call, so the direction and
        /// selection that _buildSorter writes onto these tokens stay with this call's tokens.
        /// BackTracking adds a current-table option whose provider receives the two ID tokens
        /// collected in lsrt2.
        /// </summary>
        public static List<SortToken> GetSortOptions(bool BackTracking = false)
        {
            List<SortToken> lsrt = new List<SortToken>();
            List<SortToken> lsrt2 = new List<SortToken>();
            // lsrt2 gets two ID tokens, numbered 0 and 1. Only the second is also placed in lsrt,
            // so the ID option appears once in the result.
            SortToken stk = new SortToken(new QueryFromID(new string[] { }), new IDSort(false, false, false), 0);
            lsrt2.Add(stk);
            stk = new SortToken(new QueryFromID(new string[] { }), new IDSort(false, false, false), 1);
            lsrt.Add(stk);
            lsrt2.Add(stk);
            // The string array given to each provider names the key columns that GenQuery and
            // RepoSqlQuery append after the lead column, unless the chain already contains them.
            // The string columns get ID, so equal values fall back to ID order; the ID option gets
            // none. The first node flag is true for the string columns and false for ID.
            stk = new SortToken(new QueryFromClrType(new string[] { "ID" }), new ClrTypeSort(true, false, false), 2);
            lsrt.Add(stk);
            stk = new SortToken(new QueryFromSerializationProvider(new string[] { "ID" }), new SerializationProviderSort(true, false, false), 3);
            lsrt.Add(stk);
            stk = new SortToken(new QueryFromSerializeType(new string[] { "ID" }), new SerializeTypeSort(true, false, false), 4);
            lsrt.Add(stk);
            // The current-table option is numbered 5 and is built only on request, after the four
            // column options.
            if (BackTracking)
                lsrt.Add(new SortToken(new CurrentTableQueryProvider(lsrt2.ToArray()), new CurrTableSort(), 5));
            return lsrt;
        }

        /// <summary>
        /// Removes every comma token from the list in place, so the caller's OrderTks loses them
        /// too. idx stays put after a removal because the next token shifts into that slot. For
        /// [ClrType, ',', ID] the loop runs three times and leaves [ClrType, ID].
        /// </summary>
        private static void trimOrderExpr(List<QToken> l)
        {
            int cnt = l.Count;
            int idx = 0;
            for (int i = 0; i < cnt; i++)
            {
                if (l[idx].TkName.Trim() == ",")
                    l.RemoveAt(idx);
                else
                    idx++;
            }
        }

        /// <summary>
        /// Public form of _buildSorter that drops the direction flag. It returns the deepest node
        /// reached and gives the chain head through lead.
        /// </summary>
        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
            bool isdir;
            return _buildSorter(sorters, out isdir, out lead);
        }

        /// <summary>
        /// Walks the order tokens after the commas are removed. The first token must name a
        /// top-level option; each later token either sets the current node's direction or steps
        /// into that node's then-by of the same name. For [ClrType, desc, ID], lead is the ClrType
        /// option with CurrDir set to its second direction, the result is its ID then-by if it
        /// offers one, and IsDir ends false because the last token named a column. An empty list
        /// returns null, with lead null.
        /// </summary>
        public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
            lead = null;
            SortToken sorter = null;
            trimOrderExpr(sorters);
            IsDir = false;
            for (int i = 0; i < sorters.Count; i++)
            {
                // Only the first token is looked up in a new option list. An unknown name throws
                // instead of returning null.
                if (i == 0)
                {
                    var SortOptions = GetSortOptions();
                    sorter = SortOptions.Where(x => x.Name == sorters[i].TkName).SingleOrDefault();
                    if (sorter == null)
                        throw new Exception("sort syntax error");
                    lead = sorter;
                }
                else
                {
                    // asc and desc match in any letter case and pick Directions[0] or
                    // Directions[1] of the node reached so far. Column names must match exactly.
                    if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                    {
                        sorter.CurrDir = sorters[i].TkName.ToLower() == "asc" ? sorter.Directions[0] : sorter.Directions[1];
                        IsDir = true;
                    }
                    else
                    {
                        // A name that the current node does not offer as a then-by throws, so
                        // every name after the first must follow the chain's own options.
                        sorter = sorter.ThenBys.Where(x => x.Name == sorters[i].TkName).SingleOrDefault();
                        if (sorter == null)
                            throw new Exception("sort syntax error");
                        IsDir = false;
                    }
                }
            }
            // Marks the last node reached as selected. With a single column name, with or without
            // a direction after it, that node is the lead itself.
            if (sorter != null)
                sorter.IsNodeSelected = true;
            return sorter;
        }

        /// <summary>
        /// Computes the tokens that may follow the current order list. With nothing parsed yet, the
        /// top-level options are offered. After a column named without a direction, only asc and
        /// desc are offered. After a direction, or on an entity-access node, the node's then-bys
        /// are offered and the list may be closed. For [ClrType] the result is asc and desc; for
        /// [ClrType, asc] it is ClrType's then-bys, with CanBeClosed true.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken lead;
            bool isdir;
            var sorter = _buildSorter(sorters, out isdir, out lead);
            bool isEntityAccess = false;
            IEnumerable<SortToken> sorts;
            if (sorter == null)
                sorts = GetSortOptions();
            else
            {
                sorts = sorter.ThenBys;
                // This is stored so that the loop below leaves current-table options out of an
                // entity-access node's list.
                isEntityAccess = sorter.IsEntityAccess;
            }
            TokenOptions tkns = new TokenOptions();
            tkns.Hint = "";
            tkns.CanBeClosed = false;
            tkns.Options = new List<QToken>();
            // A null sorter short-circuits the test before IsEntityAccess is read.
            if (sorter == null || isdir || sorter.IsEntityAccess)
            {
                foreach (var s in sorts)
                {
                    if (isEntityAccess && s.Node is CurrTableSortBase)
                        continue;
                    var tk = new QToken();
                    tk.TkName = s.Name;
                    // Current-table options are shown as this; all others use their DisplayLabel.
                    if (s.Node is CurrTableSortBase)
                        tk.DisplayAs = "this";
                    else
                        tk.DisplayAs = s.DisplayLabel;
                    tk.IsEntityAccess = s.IsEntityAccess;
                    tkns.Options.Add(tk);
                }
                // A parsed lead means the order list can already be used, so its SortExprCode is
                // exposed and closing is allowed.
                if (lead != null)
                {
                    tkns.CurrentExpr = lead.SortExprCode;
                    tkns.CanBeClosed = true;
                }
            }
            else
            {
                // After a bare column name only a direction may follow. Both direction tokens are
                // flagged IsExternal and shown with the resource texts.
                var tk = new QToken();
                tk.TkName = "asc";
                tk.DisplayAs = StringResources.Ascending;
                tk.IsExternal = true;
                tkns.Options.Add(tk);
                tk = new QToken();
                tk.TkName = "desc";
                tk.DisplayAs = StringResources.Descending;
                tk.IsExternal = true;
                tkns.Options.Add(tk);
            }
            return tkns;
        }

        /// <summary>
        /// Computes the filter tokens that may come next while a filter is being typed. The order
        /// tokens must parse first, because the lead token's provider supplies the parser. The
        /// filter tokens typed so far are joined and parsed, and MatchOps checks the partial token
        /// tkstr against what may follow.
        /// </summary>
        public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {
            SortToken sorter;
            // sorter receives the chain head through lead, and the return value is discarded.
            // Invalid order tokens throw sort syntax error.
            BuildSorter(qexpr.OrderTks, out sorter);
            var expr = new UserProfileTypeFilter();
            string filter = "";
            QToken last = null;
            // last keeps the final typed filter token, so the group-closing step below can tell
            // whether a group was just opened.
            foreach (var tk in qexpr.FilterTks)
            {
                filter += (filter == "" ? "" : " ") + tk.TkName;
                last = tk;
            }
            var rexpr = sorter.Provider.ParseBlock(expr, filter);
            List<TextToken> opts;
            string hint;
            // Leading whitespace is trimmed from tkstr before matching. A null parse or a failed
            // match throws syntax error, so opts and hint are read only after a successful match.
            if (rexpr == null || !rexpr.MatchOps(0, tkstr.TrimStart(), out opts, out hint))
                throw new Exception("syntax error");
            TokenOptions tkns = new TokenOptions();
            tkns.Hint = hint;
            // Closing is allowed only when the parse returned the root node itself and that root
            // is a completed FilterExpr.
            tkns.CanBeClosed = rexpr == expr && rexpr is FilterExpr && (rexpr as FilterExpr).IsCompleted;
            // For a closable, non-empty filter the provider's cache entry is rebuilt with refresh
            // set to true, and the generated FilterExprCode is shown as CurrentExpr.
            if (tkns.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                var qp = sorter.Provider as UserProfileTypeRepoBase.QueryProvider;
                qp.InitQuery(rexpr, true);
                tkns.CurrentExpr = qp.FilterExprCode;
            }
            tkns.Options = new List<QToken>();
            foreach (var opt in opts)
            {
                // Each match becomes a token whose name and display text are both the matched
                // text, and whose type is the name of the token kind.
                var tk = new QToken { TkType = opt.TokenType.ToString(), TkName = opt.Token_, DisplayAs = opt.Token_ };
                tkns.Options.Add(tk);
            }
            // An empty option list sets QuoteVal only when the hint equals
            // StringResources.StrValHint.
            if (tkns.Options.Count == 0)
                tkns.QuoteVal = hint == StringResources.StrValHint;
            else if (rexpr is FilterExpr && last != null && last.TkName != "(")
            {
                // Walks up from the parsed node through Parent_ and offers a closing parenthesis
                // once an enclosing group is found. This step is skipped when the last token was
                // an opening parenthesis, so a group cannot be closed right after it opens.
                for (var e = rexpr; e != null; e = e.Parent_)
                {
                    if (e is FilterExpr && (e as FilterExpr).IsGroup)
                    {
                        tkns.Options.Add(new QToken { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
                        break;
                    }
                }
            }
            return tkns;
        }

		
		#region Query Builder

/// <summary>
/// Shared base for the UserProfileType providers. Both set identifiers return the same data-set id
/// string.
/// </summary>
public abstract class QueryProviderBase : QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "UserProfileTypeSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "UserProfileTypeSetDS"; }
            }
        }

        /// <summary>
        /// Provider behind the current-table sort option. CreateParser returns null, so no filter
        /// can be parsed with this provider. Its node-based property lookups count one step and
        /// then forward to the provider of the node's CurrThenBy.
        /// </summary>
        public class CurrentTableQueryProvider : QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "UserProfileTypeSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "UserProfileTypeSetDS"; }
            }

            public override IExpressionNode CreateParser()
            {
                return null;
            }

            /// <summary>
            /// Holds the ID tokens passed in by GetSortOptions; CreateCopy hands them on.
            /// </summary>
            private SortToken[] _keys = null;

            public CurrentTableQueryProvider(SortToken[] keys)
            {
                _keys = keys;
            }

            public override QueryGenerator CreateCopy()
            {
                // The copy shares the same key array and takes over p.
                return new CurrentTableQueryProvider(_keys) { p = p };
            }

            /// <summary>
            /// The name-based lookup returns an empty string with suc and expr both true; its only
            /// effect is to add one to steps.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                suc = true;
                expr = true;
                steps++;
                return "";
            }

            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps++;
                // Node.CurrThenBy must be set. Its provider produces the text, and steps counts
                // this hop as well as any steps that provider adds.
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
            }

            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps++;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
            }
        }

		/// <summary>
		/// Base of the per-column providers. It caches compiled filter predicates and sequence
		/// predicates in static dictionaries shared by all its subclasses. It combines the global
		/// filter from InitGlobalFilter with each local filter and writes the matching SQL in
		/// RepoSqlQuery. Subclasses supply GenQuery for the LINQ path.
		/// </summary>
		public abstract class QueryProvider : QueryProviderBase
        {
            /// <summary>
            /// Used as the Predicates key when InitQuery receives a null filter, because Dictionary
            /// keys cannot be null.
            /// </summary>
            private static IExpressionNode _nullExprKey = new UserProfileTypeFilter();

            /// <summary>
            /// Cache from a parsed filter node to a three-item list: the predicate expression, its
            /// code text and its compiled delegate, in that order. Because the field is static,
            /// every provider and every thread shares it, so each read and each write takes
            /// _cacheLock.
            /// </summary>
            protected static Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates = new Dictionary<IExpressionNode, System.Collections.ArrayList>();
            /// <summary>
            /// Cache from a key of the form ID_(text) to a four-item list: the predicate
            /// expression, the compiled delegate, the parameter it was built on and the parsed
            /// node. It is cleared before each new entry is added, so it holds at most one entry.
            /// </summary>
            protected static Dictionary<string, System.Collections.ArrayList> SeqFilters = new Dictionary<string, System.Collections.ArrayList>();
            private static readonly object _cacheLock = new object();

            /// <summary>
            /// Global filter set by InitGlobalFilter, kept both as an expression and as a compiled
            /// delegate. InitQuery builds every new local filter on this filter's parameter, so
            /// that the two bodies can be combined.
            /// </summary>
            protected static Expression<Func<UserProfileType, bool>> BuildinFilter = null;
            protected static Func<UserProfileType, bool> BuildinFilter0 = null;

            /// <summary>
            /// _keys names the key columns appended as extra order terms. RepoSqlQuery fills it
            /// from the names in _skeys when only _skeys is set.
            /// </summary>
            protected string[] _keys = null;
            protected SortToken[] _skeys = null;

            /// <summary>
            /// Parameter reused when no current filter exists. A cached sequence predicate is
            /// reused only when it was built on this same parameter object.
            /// </summary>
            protected ParameterExpression curr_lambda_para = null;

            /// <summary>
            /// LocalFilterExpr and CurrFilterExpr both receive the parsed filter in InitQuery;
            /// CurrFilterExpr is the one that RepoSqlQuery turns into SQL. _currFilter and
            /// _currFilter0 hold the combined predicate as an expression tree and as a compiled
            /// delegate, and FilterExprCode holds its code text.
            /// </summary>
            protected IExpressionNode LocalFilterExpr = null;
            public IExpressionNode CurrFilterExpr = null;
            public IExpressionNode BuildinFilterExpr = null;
            protected Expression<Func<UserProfileType, bool>> _currFilter = null;
            protected Func<UserProfileType, bool> _currFilter0 = null;
            public string FilterExprCode = "";

            /// <summary>
            /// Implemented once per lead column. It orders Source, applies the filter and the
            /// sequence predicate, and returns null with suc set to false when a step fails.
            /// </summary>
            public abstract IEnumerable<UserProfileType> GenQuery(CallContext cntx, UserProfileType lastItem, out bool suc);

            /// <summary>
            /// The sequence that GenQuery starts from. An IQueryable keeps expression trees so its
            /// LINQ provider can translate them; any other sequence is processed in memory with
            /// compiled delegates.
            /// </summary>
            private IEnumerable<UserProfileType> _source;
            public IEnumerable<UserProfileType> Source 
			{
                get { return _source; }
                set { _source = value; }
            }
			
			/// <summary>
			/// Always true for this family of providers.
			/// </summary>
			public bool IsMainList
            {
                get
                {
                    return true;
                }
            }
            
            /// <summary>
            /// Each call returns a new, empty filter root for ParseBlock to fill.
            /// </summary>
            public override IExpressionNode CreateParser()
            {
                return new UserProfileTypeFilter();
            }

            /// <summary>
            /// Builds a predicate from lastItem and the key columns. A null lastItem returns null
            /// with suc true and no predicate. Otherwise GetSeqFilterExpression supplies filter
            /// text for lastItem and Keys, and that text is parsed and compiled against parameter
            /// d, with lastItem embedded as a constant. The result is cached in SeqFilters.
            /// </summary>
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserProfileType lastItem, string[] Keys, ParameterExpression d, out Expression<Func<UserProfileType,bool>> pred, out Func<UserProfileType, bool> pred0, out bool suc)
            {
                suc = true;
                pred = null;
                pred0 = null;
                IExpressionNode seqexpr = null;

                if (lastItem != null)
                {
                    string ecode;
                    var cexpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
                    // A failure in GetSeqFilterExpression returns null with suc false, and nothing
                    // is cached.
                    if (!suc) return null;
                    // The cache key joins the item's ID and the filter text. For ID 42 and text C
                    // the key is 42_(C).
                    var _key = lastItem.ID + "_" + "(" + cexpr + ")";

                    ArrayList fitems = null;
                    lock (_cacheLock)
                    {
                    // A cached entry counts only if it was built on the same parameter object d.
                    // An entry under the same key but with another parameter is rebuilt and
                    // overwritten in place.
                    if (!SeqFilters.TryGetValue(_key, out fitems) || fitems[2] as ParameterExpression != d)
                    {
                        var expr = CreateParser();

                        var stknExpr = ParseBlock(expr, cexpr);
                        // Parsing must return the root node itself. Otherwise suc is false,
                        // seqexpr stays null and any cached entry is left as it was.
                        if (stknExpr != null && expr == stknExpr)
                        {
                            // lastItem is embedded as a constant, so the compiled predicate
                            // compares against that item's values.
                            var entityExpr = Expression.Constant(lastItem);

                            var body = stknExpr.Output(d, entityExpr, false, out ecode);

                            pred = Expression.Lambda<Func<UserProfileType, bool>>(body, d);
                            pred0 = pred.Compile();

                            if (fitems == null)
                            {
                                fitems = new ArrayList();
                                fitems.Add(pred);
                                fitems.Add(pred0);
                                fitems.Add(d);
                                fitems.Add(expr);

                                // Clearing first keeps SeqFilters at a single entry.
                                SeqFilters.Clear();
                                SeqFilters.Add(_key, fitems);
                            }
                            else
                            {
                                fitems[0] = pred;
                                fitems[1] = pred0;
                                fitems[2] = d;
                                fitems[3] = expr;
                            }

                            seqexpr = expr;
                        }
                        else suc = false;
                    }
                    else
                    {
                        // On a cache hit the stored expression, delegate and node are reused
                        // without parsing again.
                        pred = fitems[0] as Expression<Func<UserProfileType,bool>>;
                        pred0 = fitems[1] as Func<UserProfileType, bool>;
                        seqexpr = fitems[3] as IExpressionNode;
                    }
                    }

                    return seqexpr;
                }
                else
                    return null;
            }
                        
            /// <summary>
            /// Maps a property name to code text that reads the property from lastItem through
            /// Path, and sets term. For the string columns, a null value on the resolved item gives
            /// the literal null with expr false; ID is never checked for null. Any other name gives
            /// an empty string with suc false. For example, with an empty Path and a non-null
            /// ClrType, the result is lastItem.ClrType.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;

                // The resolved item is read only by the null checks for the string columns.
                UserProfileType _item = GetItem(item, false);

                switch (Name)
                {
                    case "ID":
                            term = true;
					    	return "lastItem." + Path + "ID";
					case "ClrType":
                            term = true;
					        if (_item.ClrType == null) { expr = false; return "null"; }
					    	return "lastItem." + Path + "ClrType";
					case "SerializationProvider":
                            term = true;
					        if (_item.SerializationProvider == null) { expr = false; return "null"; }
					    	return "lastItem." + Path + "SerializationProvider";
					case "SerializeType":
                            term = true;
					        if (_item.SerializeType == null) { expr = false; return "null"; }
					    	return "lastItem." + Path + "SerializeType";					
					    default:
                            break;
                }
                
                suc = false;
                return "";
            }

            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                // The node form without a flag always asks for the lastItem prefix.
                return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
            }

            /// <summary>
            /// Same mapping as the name form, keyed by Node.Name. With Prefix false the lastItem
            /// prefix is dropped, so the text is Path plus the column, for example ClrType for an
            /// empty Path.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;

                // When the previous node is an entity-access node, only the last Path segment is
                // resolved on item.
                UserProfileType _item = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);

                switch (Node.Name)
                {
                    case "ID":
                        term = true;
                        if (Prefix) return "lastItem." + Path + "ID";
					    else return Path + "ID";
					case "ClrType":
                        term = true;
					    if (_item.ClrType == null) { expr = false; return "null"; }
					    if (Prefix) return "lastItem." + Path + "ClrType";
					    else return Path + "ClrType";
					case "SerializationProvider":
                        term = true;
					    if (_item.SerializationProvider == null) { expr = false; return "null"; }
					    if (Prefix) return "lastItem." + Path + "SerializationProvider";
					    else return Path + "SerializationProvider";
					case "SerializeType":
                        term = true;
					    if (_item.SerializeType == null) { expr = false; return "null"; }
					    if (Prefix) return "lastItem." + Path + "SerializeType";
					    else return Path + "SerializeType";					
					    default:
                            break;
                }

                suc = false;
                return "";
            }

            /// <summary>
            /// Resolves, by reflection, the UserProfileType that Path points to from item. A blank
            /// Path returns item itself. Otherwise the trailing dot is trimmed and the segments are
            /// read one by one; with last true, only the final segment is read, directly from item.
            /// For Path X.Y. the segments are X and Y: last false reads item.X.Y, and last true
            /// reads item.Y. A result of any other type gives null.
            /// </summary>
            protected UserProfileType GetItem(object item, bool last)
            {
                if (Path.Trim() == "")
                    return item as UserProfileType;
                else
                {
                    var parr = Path.TrimEnd('.').Split('.');
                    object _item = item;
                    if (last)
                    {
                        var p = _item.GetType().GetProperty(parr[parr.Length - 1]);
                        _item = p.GetValue(_item,null);
                    }
                    else
                    {
                        for (int i = 0; i < parr.Length; i++)
                        {
                            var p = _item.GetType().GetProperty(parr[i]);
                            _item = p.GetValue(_item,null);
                        }
                    }
                    return _item as UserProfileType;
                }
            }

            /// <summary>
            /// Initialises the filter without forcing a rebuild, so a cached predicate for the same
            /// node is reused.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr)
            {
                InitQuery(pexpr, false);
            }

            /// <summary>
            /// Sets the current predicate for pexpr, taken from the cache unless refresh is set.
            /// When no global filter exists, a new predicate is the local filter alone. Otherwise
            /// it is ( not IsRecorded or global ) and local, or only the first part when there is
            /// no local filter. For an item with IsRecorded false, the global part is true whatever
            /// the global filter says.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr, bool refresh)
            {
                LocalFilterExpr = pexpr;

                ArrayList filt;
                // All null filters share the fixed _nullExprKey entry.
                IExpressionNode _ckey = pexpr != null ? pexpr : _nullExprKey;
                lock (_cacheLock)
                {
                if (refresh || !Predicates.TryGetValue(_ckey, out filt))
                {
                    filt = new ArrayList();
                                        
                    Expression<Func<UserProfileType, bool>> _localFilter = null;

                    if (pexpr != null)
                    {
                        // The local filter reuses the global filter's parameter when one exists,
                        // because AndAlso below joins the two bodies and both must refer to the
                        // same parameter.
                        ParameterExpression P_0 = BuildinFilter == null ? Expression.Parameter(typeof(UserProfileType), "d") : BuildinFilter.Parameters[0];

                        // Output fills FilterExprCode with the filter's code text. With a null
                        // pexpr, FilterExprCode keeps its previous text, and that text is what
                        // gets cached.
                        var mbody = pexpr.Output(P_0, out FilterExprCode);
                        _localFilter = Expression.Lambda<Func<UserProfileType, bool>>(mbody, P_0);
                    }
                    else
                        _localFilter = null;

                    if (BuildinFilter == null)
                    {
                        _currFilter = _localFilter;
                        // With neither a global nor a local filter, _currFilter and _currFilter0
                        // both end up null, which GenQuery and RepoSqlQuery treat as no filter.
                        _currFilter0 = _currFilter == null ? null : _currFilter.Compile();
                    }
                    else
                    {
                        if (_localFilter != null)
                        {
	                        ParameterExpression P_0 = BuildinFilter.Parameters[0];
	
	                        // IsRecorded is looked up by name, so UserProfileType must expose a
	                        // member with that name whenever a global filter is set.
	                        var andexpr1 = Expression.Not(Expression.PropertyOrField(P_0,"IsRecorded"));
	
	                        var orexpr1 = Expression.OrElse(andexpr1, BuildinFilter.Body);
	                        _currFilter = Expression.Lambda<Func<UserProfileType, bool>>(Expression.AndAlso(orexpr1, _localFilter.Body), P_0);
	                        _currFilter0 = _currFilter.Compile();
                        }
                        else
                        {
                            ParameterExpression P_0 = BuildinFilter.Parameters[0];

	                        var andexpr1 = Expression.Not(Expression.PropertyOrField(P_0,"IsRecorded"));

                            var orexpr1 = Expression.OrElse(andexpr1, BuildinFilter.Body);
                            _currFilter = Expression.Lambda<Func<UserProfileType, bool>>(orexpr1, P_0);
                            _currFilter0 = _currFilter.Compile();
                        }
                    }
                        
                    // The order matters: readers take index 0 as the expression, index 1 as the
                    // code text and index 2 as the delegate.
                    filt.Add(_currFilter);
                    filt.Add(FilterExprCode);
                    filt.Add(_currFilter0);

                    // Add would throw on an existing key, so a refresh of a key that is present
                    // replaces the entry instead. Without refresh, the key has just been found
                    // missing, so Add is safe to call.
                    if (!refresh || !Predicates.ContainsKey(_ckey))
                        Predicates.Add(_ckey, filt);
                    else Predicates[_ckey] = filt;
                }
                else
                {
                    _currFilter = filt[0] as Expression<Func<UserProfileType, bool>>;
                    FilterExprCode = filt[1] as string;
                    _currFilter0 = filt[2] as Func<UserProfileType,bool>;
                }
                }

                // Set outside the lock on every call, whether or not the cache was hit.
                // RepoSqlQuery turns this node into SQL.
                CurrFilterExpr = pexpr;
            }

            /// <summary>
            /// Sets or clears the global filter that is ANDed into later InitQuery results. A null
            /// pexpr removes it and returns an empty string. Otherwise the new condition is built
            /// on the existing global parameter and ANDed onto the previous global body, so
            /// repeated calls narrow the filter. The returned text is the code of the new part
            /// only.
            /// </summary>
            public static string InitGlobalFilter(IExpressionNode pexpr)
            {
                if (pexpr == null)
                {
                    BuildinFilter = null;
                    BuildinFilter0 = null;
                    // Cached predicates embed the old global filter, so both branches empty
                    // Predicates. A provider keeps the delegates it has already copied until its
                    // next InitQuery call.
                    lock (_cacheLock) { if (Predicates != null) Predicates.Clear(); }
                    return "";
                }
                else
                {
                    lock (_cacheLock) { if (Predicates != null) Predicates.Clear(); }

                    string qcode;
                    
                    // The first global filter creates parameter d. Later calls reuse it so the
                    // AndAlso below joins bodies over the same parameter.
                    if (BuildinFilter == null)
                    {
                        ParameterExpression P_0 = Expression.Parameter(typeof(UserProfileType), "d");
                        var mbody = pexpr.Output(P_0, true, out qcode);

                        BuildinFilter = Expression.Lambda<Func<UserProfileType, bool>>(mbody, P_0);
                        BuildinFilter0 = BuildinFilter.Compile();
                    }
                    else
                    {
                        ParameterExpression P_0 = BuildinFilter.Parameters[0];

                        var ebody = pexpr.Output(P_0, true, out qcode);

	                    var andexpr = Expression.AndAlso(BuildinFilter.Body, ebody);
	                    BuildinFilter = Expression.Lambda<Func<UserProfileType, bool>>(andexpr, P_0);
	                    BuildinFilter0 = BuildinFilter.Compile();
                    }
                    
                    return qcode;
                }
            }

            /// <summary>
            /// Evicts one cached predicate. The next InitQuery call with that node rebuilds it.
            /// </summary>
            public void RemoveFilter(IExpressionNode key)
            {
                lock (_cacheLock) Predicates.Remove(key);
            }
            
			/// <summary>
			/// Produces the SQL counterpart of GenQuery. It writes ORDER BY text from the sort
			/// chain plus the appended key columns, then filter text from the sequence predicate,
			/// the current filter and the context filter for UserProfileType, joined with And.
			/// joins collects the set references these pieces need. When GenSeqPredicates fails,
			/// the method returns null with suc false.
			/// </summary>
			public SqlQueryExpr RepoSqlQuery(CallContext cntx, UserProfileTypeRepoBase repo, IRepoSpecs rspecs, UserProfileType lastItem, out bool suc, out SetRefTree joins)
            {
                // _keys is derived once from the node names in _skeys and kept for later calls.
                if (_keys == null && _skeys != null)
                {
                    List<string> _lkeys = new List<string>();
                    foreach (var s in _skeys)
                        _lkeys.Add(s.Name);
                    _keys = _lkeys.ToArray();
                }

                suc = true;

		        SqlQueryExpr sqlexpr = new SqlQueryExpr();
                joins = new SetRefTree();

                // The chain writes its ORDER BY terms first; the key columns follow.
                Sorter.ToSql(cntx, rspecs, sqlexpr, joins);
                if (_keys != null && _keys.Length > 0)
                {
                    // Key columns are picked from the lead's then-bys by name. Entity-access
                    // columns, and columns that follow an entity-access node, are skipped.
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var path = Sorter.ForwardPath;
			        foreach (var st in cols)
				    {
                        if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess)) continue;

                        bool append = false;
                        // A key column that is already on the chain's forward path is not added
                        // again. When sorted by ClrType alone, ID is appended with the lead's
                        // direction; when sorted by ClrType then ID, nothing is added.
                        foreach (var stk in path)
					    {
						    if (stk.Name == st.Name)
						    {
                                append = true;
							    break;
						    }
					    }
                        if (!append)
					    {
                            st.CurrDir = Sorter.CurrDir;
                            st.ToSql(cntx, rspecs, sqlexpr, joins);
                        }
                    }
                }

                Expression<Func<UserProfileType, bool>> seqexpr = null;
                Func<UserProfileType, bool> seqexpr0 = null;


                ParameterExpression pm;
                // The parameter matches the one in _currFilter, or else the stored
                // curr_lambda_para, so the SeqFilters entry built on it can be reused on the next
                // call.
                if (_currFilter != null)
                    pm = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null)
                        curr_lambda_para = Expression.Parameter(typeof(UserProfileType), "d");
                    pm = curr_lambda_para;
                }

                string _ecode;
                // A null lastItem yields no sequence node, which leaves only the current and
                // context filters.
                var seqcexpr = GenSeqPredicates(cntx, lastItem, _keys, pm, out seqexpr, out seqexpr0, out suc);
                if (!suc) return null;

                if (seqcexpr != null)
                {
                    // The sequence condition is written first into sqlexpr.FilterExpr, and the
                    // other conditions are wrapped around it below.
                    seqcexpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out _ecode);

                    if ( CurrFilterExpr != null )
                    {
                        SqlQueryExpr sqlexpr2 = new SqlQueryExpr();
                        CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr2, joins, lastItem, false, out _ecode);
                        // This gives ( seq ) And ( current ). The current filter is built in a
                        // separate SqlQueryExpr so that only its filter text is taken, while joins
                        // is shared so every table reference lands in one tree.
                        sqlexpr.FilterExpr.Insert(0, "( ");
                        sqlexpr.FilterExpr.Append(" ) And ( " + sqlexpr2.FilterExpr + " )");
                    }

                    if (cntx.ContextFilterExpr("UserProfileType") != null && cntx.ContextFilterExpr("UserProfileType") is IExpressionNode )
                    {
                        var cxprs = cntx.ContextFilterExpr("UserProfileType") as IExpressionNode;
                        SqlQueryExpr sqlexpr2 = new SqlQueryExpr();
                        cxprs.ToSql(cntx, rspecs, sqlexpr2, joins, lastItem, false, out _ecode);
                        
						// When the current filter has already wrapped the text, the context filter
						// is appended as one more And term, giving ( seq ) And ( current ) And (
						// ctx ). Otherwise it wraps the text as ( seq ) And ( ctx ).
						if ( CurrFilterExpr != null )
						    sqlexpr.FilterExpr.Append(" And ( " + sqlexpr2.FilterExpr + " )");
						else
						{
						    sqlexpr.FilterExpr.Insert(0, "( ");
						    sqlexpr.FilterExpr.Append(" ) And ( " + sqlexpr2.FilterExpr + " )");
						}
                    }
                }
                else if ( CurrFilterExpr != null )
                {
	                // With no sequence condition, the current filter is written directly, and a
	                // context filter wraps it as ( current ) And ( ctx ).
	                CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out _ecode);
                    if (cntx.ContextFilterExpr("UserProfileType") != null && cntx.ContextFilterExpr("UserProfileType") is IExpressionNode )
                    {
                        var cxprs = cntx.ContextFilterExpr("UserProfileType") as IExpressionNode;
                        SqlQueryExpr sqlexpr2 = new SqlQueryExpr();
                        cxprs.ToSql(cntx, rspecs, sqlexpr2, joins, lastItem, false, out _ecode);
                        sqlexpr.FilterExpr.Insert(0, "( ");
                        sqlexpr.FilterExpr.Append(" ) And ( " + sqlexpr2.FilterExpr + " )");
                    }
                }
                else if (cntx.ContextFilterExpr("UserProfileType") != null && cntx.ContextFilterExpr("UserProfileType") is IExpressionNode )
                {
                    var cxprs = cntx.ContextFilterExpr("UserProfileType") as IExpressionNode;
                    cxprs.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out _ecode);
                }

                // sqlexpr has an empty filter when none of the three conditions exists.
                return sqlexpr;
            }
        }

#region FromID

	/// <summary>
	/// Provider for the ID-led order. GetSortOptions gives it an empty key array, so the key-append
	/// step in GenQuery does nothing for it.
	/// </summary>
	public class QueryFromID : QueryProvider
        {
            public QueryFromID(string[] keys)
            {
                _keys = keys;
            }

            public override QueryGenerator CreateCopy()
            {
                // The copy takes over p and shares the key array.
                return new QueryFromID(_keys) { p = p, _keys = _keys };
            }


            /// <summary>
            /// Builds the LINQ query in four steps: order Source by ID, let the rest of the chain
            /// add ThenBy terms, append key columns, then apply the combined filter and sequence
            /// predicate. The result is deferred, so nothing runs until it is enumerated. Any step
            /// that fails returns null with suc false.
            /// </summary>
            public override IEnumerable<UserProfileType> GenQuery(CallContext cntx, UserProfileType lastItem, out bool suc)
            {
				suc = true;

                IEnumerable<UserProfileType> elist;
				if (Sorter.Ascending)
				{
				    // IQueryable input goes through Queryable.OrderBy with an expression, so a
				    // LINQ provider can translate it. Any other input uses the in-memory OrderBy.
				    if (Source is IQueryable<UserProfileType>)
                        elist = (Source as IQueryable<UserProfileType>).OrderBy((UserProfileType d) => d.ID);
                    else
					    elist = Source.OrderBy((UserProfileType d) => d.ID);
				}
				else
				{
				    if (Source is IQueryable<UserProfileType>)
                        elist = (Source as IQueryable<UserProfileType>).OrderByDescending((UserProfileType d) => d.ID);
                    else
					    elist = Source.OrderByDescending((UserProfileType d) => d.ID);
				}
				if (Sorter.CurrThenBy != null)
                {
				    // The chain's next node adds its ThenBy term and then continues through its
				    // own CurrThenBy.
				    Sorter.CurrThenBy.Node.UpdateQuery(ref elist, out suc);
				    if (!suc) return null;
				}

				// Key columns that are not already on the path are appended with the lead's
				// direction, the same rule RepoSqlQuery applies.
				if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var path = Sorter.ForwardPath;
			        foreach (var st in cols)
				    {
                        if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess)) continue;

                        bool append = false;
                        foreach (var stk in path)
					    {
						    if (stk.Name == st.Name)
						    {
                                append = true;
							    break;
						    }
					    }
                        if (!append)
					    {
                            st.CurrDir = Sorter.CurrDir;
						    st.Node.Append(ref elist, Sorter.Ascending, out SortNode _rt, out suc);
						    if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfileType, bool>> seqexpr = null;
                Func<UserProfileType, bool> seqexpr0 = null;
                Func<UserProfileType, bool> seqexpr1 = null;

                
                // When neither a current filter nor curr_lambda_para exists, a new parameter is
                // made here and not stored. The SeqFilters entry is then built again on the next
                // call, because its parameter no longer matches.
                ParameterExpression pm = _currFilter != null ? _currFilter.Parameters[0] 
					: curr_lambda_para == null ? Expression.Parameter(typeof(UserProfileType), "d") : curr_lambda_para;


                var seqcexpr = GenSeqPredicates(cntx, lastItem, _keys, pm, out seqexpr, out seqexpr0, out suc);
                if (!suc) return null;

                // Both predicates are built on pm, so their bodies can be joined with AndAlso;
                // seqexpr1 joins the two compiled delegates the same way for in-memory input.
                // Without a sequence predicate, the current filter is used alone.
                if (_currFilter != null)
                {
                    if (seqexpr != null)
                    {
						seqexpr = Expression.Lambda<Func<UserProfileType, bool>>(Expression.AndAlso(seqexpr.Body 
							,_currFilter.Body)
							, pm);

                        seqexpr1 = d => seqexpr0(d) && _currFilter0(d);
                    }
                    else
                    {
	                    seqexpr = _currFilter;
                        seqexpr0 = _currFilter0;
                    }
                }

                // An IQueryable gets the expression form. In-memory input gets the combined
                // delegate, or the single delegate when only one predicate exists.
                if (seqexpr != null)
                {
                    if (elist is IQueryable<UserProfileType>)
                        elist = (elist as IQueryable<UserProfileType>).Where(seqexpr);
                    else
                        elist = elist.Where(seqexpr1 != null ? seqexpr1 : seqexpr0);
                }
                return elist;
            }
        } //end of subclass QueryFromID
#endregion

#region FromClrType

	/// <summary>
	/// Provider for the ClrType-led order. GetSortOptions gives it ID as its key column, so ID is
	/// appended after ClrType when the chain does not already hold it.
	/// </summary>
	public class QueryFromClrType : QueryProvider
        {
            public QueryFromClrType(string[] keys)
            {
                _keys = keys;
            }

            public override QueryGenerator CreateCopy()
            {
                return new QueryFromClrType(_keys) { p = p, _keys = _keys };
            }


            /// <summary>
            /// Follows the same order, append and filter steps as QueryFromID's GenQuery, but
            /// orders first by ClrType.
            /// </summary>
            public override IEnumerable<UserProfileType> GenQuery(CallContext cntx, UserProfileType lastItem, out bool suc)
            {
				suc = true;

                IEnumerable<UserProfileType> elist;
				if (Sorter.Ascending)
				{
				    if (Source is IQueryable<UserProfileType>)
                        elist = (Source as IQueryable<UserProfileType>).OrderBy((UserProfileType d) => d.ClrType);
                    else
					    elist = Source.OrderBy((UserProfileType d) => d.ClrType);
				}
				else
				{
				    if (Source is IQueryable<UserProfileType>)
                        elist = (Source as IQueryable<UserProfileType>).OrderByDescending((UserProfileType d) => d.ClrType);
                    else
					    elist = Source.OrderByDescending((UserProfileType d) => d.ClrType);
				}
				if (Sorter.CurrThenBy != null)
                {
				    Sorter.CurrThenBy.Node.UpdateQuery(ref elist, out suc);
				    if (!suc) return null;
				}

				// With keys from GetSortOptions this step looks only for ID among the lead's
				// then-bys.
				if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var path = Sorter.ForwardPath;
			        foreach (var st in cols)
				    {
                        if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess)) continue;

                        bool append = false;
                        foreach (var stk in path)
					    {
						    if (stk.Name == st.Name)
						    {
                                append = true;
							    break;
						    }
					    }
                        if (!append)
					    {
                            st.CurrDir = Sorter.CurrDir;
						    st.Node.Append(ref elist, Sorter.Ascending, out SortNode _rt, out suc);
						    if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfileType, bool>> seqexpr = null;
                Func<UserProfileType, bool> seqexpr0 = null;
                Func<UserProfileType, bool> seqexpr1 = null;

                
                ParameterExpression pm = _currFilter != null ? _currFilter.Parameters[0] 
					: curr_lambda_para == null ? Expression.Parameter(typeof(UserProfileType), "d") : curr_lambda_para;


                var seqcexpr = GenSeqPredicates(cntx, lastItem, _keys, pm, out seqexpr, out seqexpr0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                {
                    if (seqexpr != null)
                    {
						seqexpr = Expression.Lambda<Func<UserProfileType, bool>>(Expression.AndAlso(seqexpr.Body 
							,_currFilter.Body)
							, pm);

                        seqexpr1 = d => seqexpr0(d) && _currFilter0(d);
                    }
                    else
                    {
	                    seqexpr = _currFilter;
                        seqexpr0 = _currFilter0;
                    }
                }

                if (seqexpr != null)
                {
                    if (elist is IQueryable<UserProfileType>)
                        elist = (elist as IQueryable<UserProfileType>).Where(seqexpr);
                    else
                        elist = elist.Where(seqexpr1 != null ? seqexpr1 : seqexpr0);
                }
                return elist;
            }
        } //end of subclass QueryFromClrType
#endregion

#region FromSerializationProvider

	/// <summary>
	/// Provider for the SerializationProvider-led order, with ID as its key column when built by
	/// GetSortOptions.
	/// </summary>
	public class QueryFromSerializationProvider : QueryProvider
        {
            public QueryFromSerializationProvider(string[] keys)
            {
                _keys = keys;
            }

            public override QueryGenerator CreateCopy()
            {
                return new QueryFromSerializationProvider(_keys) { p = p, _keys = _keys };
            }


            /// <summary>
            /// Follows the same steps as QueryFromID's GenQuery, but orders first by
            /// SerializationProvider.
            /// </summary>
            public override IEnumerable<UserProfileType> GenQuery(CallContext cntx, UserProfileType lastItem, out bool suc)
            {
				suc = true;

                IEnumerable<UserProfileType> elist;
				if (Sorter.Ascending)
				{
				    if (Source is IQueryable<UserProfileType>)
                        elist = (Source as IQueryable<UserProfileType>).OrderBy((UserProfileType d) => d.SerializationProvider);
                    else
					    elist = Source.OrderBy((UserProfileType d) => d.SerializationProvider);
				}
				else
				{
				    if (Source is IQueryable<UserProfileType>)
                        elist = (Source as IQueryable<UserProfileType>).OrderByDescending((UserProfileType d) => d.SerializationProvider);
                    else
					    elist = Source.OrderByDescending((UserProfileType d) => d.SerializationProvider);
				}
				if (Sorter.CurrThenBy != null)
                {
				    Sorter.CurrThenBy.Node.UpdateQuery(ref elist, out suc);
				    if (!suc) return null;
				}

				// ID is appended here unless the forward path already names it or it is reached
				// through an entity-access node.
				if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var path = Sorter.ForwardPath;
			        foreach (var st in cols)
				    {
                        if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess)) continue;

                        bool append = false;
                        foreach (var stk in path)
					    {
						    if (stk.Name == st.Name)
						    {
                                append = true;
							    break;
						    }
					    }
                        if (!append)
					    {
                            st.CurrDir = Sorter.CurrDir;
						    st.Node.Append(ref elist, Sorter.Ascending, out SortNode _rt, out suc);
						    if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfileType, bool>> seqexpr = null;
                Func<UserProfileType, bool> seqexpr0 = null;
                Func<UserProfileType, bool> seqexpr1 = null;

                
                ParameterExpression pm = _currFilter != null ? _currFilter.Parameters[0] 
					: curr_lambda_para == null ? Expression.Parameter(typeof(UserProfileType), "d") : curr_lambda_para;


                var seqcexpr = GenSeqPredicates(cntx, lastItem, _keys, pm, out seqexpr, out seqexpr0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                {
                    if (seqexpr != null)
                    {
						seqexpr = Expression.Lambda<Func<UserProfileType, bool>>(Expression.AndAlso(seqexpr.Body 
							,_currFilter.Body)
							, pm);

                        seqexpr1 = d => seqexpr0(d) && _currFilter0(d);
                    }
                    else
                    {
	                    seqexpr = _currFilter;
                        seqexpr0 = _currFilter0;
                    }
                }

                if (seqexpr != null)
                {
                    if (elist is IQueryable<UserProfileType>)
                        elist = (elist as IQueryable<UserProfileType>).Where(seqexpr);
                    else
                        elist = elist.Where(seqexpr1 != null ? seqexpr1 : seqexpr0);
                }
                return elist;
            }
        } //end of subclass QueryFromSerializationProvider
#endregion

#region FromSerializeType

	/// <summary>
	/// Provider for the SerializeType-led order, with ID as its key column when built by
	/// GetSortOptions.
	/// </summary>
	public class QueryFromSerializeType : QueryProvider
        {
            public QueryFromSerializeType(string[] keys)
            {
                _keys = keys;
            }

            public override QueryGenerator CreateCopy()
            {
                return new QueryFromSerializeType(_keys) { p = p, _keys = _keys };
            }


            /// <summary>
            /// Follows the same steps as QueryFromID's GenQuery, but orders first by SerializeType.
            /// </summary>
            public override IEnumerable<UserProfileType> GenQuery(CallContext cntx, UserProfileType lastItem, out bool suc)
            {
				suc = true;

                IEnumerable<UserProfileType> elist;
				if (Sorter.Ascending)
				{
				    if (Source is IQueryable<UserProfileType>)
                        elist = (Source as IQueryable<UserProfileType>).OrderBy((UserProfileType d) => d.SerializeType);
                    else
					    elist = Source.OrderBy((UserProfileType d) => d.SerializeType);
				}
				else
				{
				    if (Source is IQueryable<UserProfileType>)
                        elist = (Source as IQueryable<UserProfileType>).OrderByDescending((UserProfileType d) => d.SerializeType);
                    else
					    elist = Source.OrderByDescending((UserProfileType d) => d.SerializeType);
				}
				if (Sorter.CurrThenBy != null)
                {
				    Sorter.CurrThenBy.Node.UpdateQuery(ref elist, out suc);
				    if (!suc) return null;
				}

				// ID is appended with the lead's direction unless the chain already holds it.
				if (_keys != null && _keys.Length > 0)
                {
                    var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var path = Sorter.ForwardPath;
			        foreach (var st in cols)
				    {
                        if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess)) continue;

                        bool append = false;
                        foreach (var stk in path)
					    {
						    if (stk.Name == st.Name)
						    {
                                append = true;
							    break;
						    }
					    }
                        if (!append)
					    {
                            st.CurrDir = Sorter.CurrDir;
						    st.Node.Append(ref elist, Sorter.Ascending, out SortNode _rt, out suc);
						    if (!suc) return null;
                        }
                    }
                }

                Expression<Func<UserProfileType, bool>> seqexpr = null;
                Func<UserProfileType, bool> seqexpr0 = null;
                Func<UserProfileType, bool> seqexpr1 = null;

                
                ParameterExpression pm = _currFilter != null ? _currFilter.Parameters[0] 
					: curr_lambda_para == null ? Expression.Parameter(typeof(UserProfileType), "d") : curr_lambda_para;


                var seqcexpr = GenSeqPredicates(cntx, lastItem, _keys, pm, out seqexpr, out seqexpr0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                {
                    if (seqexpr != null)
                    {
						seqexpr = Expression.Lambda<Func<UserProfileType, bool>>(Expression.AndAlso(seqexpr.Body 
							,_currFilter.Body)
							, pm);

                        seqexpr1 = d => seqexpr0(d) && _currFilter0(d);
                    }
                    else
                    {
	                    seqexpr = _currFilter;
                        seqexpr0 = _currFilter0;
                    }
                }

                if (seqexpr != null)
                {
                    if (elist is IQueryable<UserProfileType>)
                        elist = (elist as IQueryable<UserProfileType>).Where(seqexpr);
                    else
                        elist = elist.Where(seqexpr1 != null ? seqexpr1 : seqexpr0);
                }
                return elist;
            }
        } //end of subclass QueryFromSerializeType
#endregion
#endregion Query Builder

		#region Sorter Node
		#region IDSort
/// <summary>
/// Sort node for the ID column. It adds ID as an ordering key to LINQ sequences, writes the ID term
/// into SQL ORDER BY text, and offers the three string columns as then-bys.
/// </summary>
public class IDSort : SortNode
        {
            public IDSort(): base()
			{

            }

            /// <summary>
            /// The flags go to the base SortNode. GetSortOptions and the other nodes' loadOptions
            /// pass false for all of them when they create an ID node.
            /// </summary>
            public IDSort(bool nullable, bool wrapped, bool isnamed): base()
			{
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base()
			{
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            public override SortNode CreateNode()
			{
                return new IDSort();
			}

            public override string Name
            {
                get { return "ID"; }
            }

            public override string Property
            {
                get { return "ID"; }
            }

			/// <summary>
			/// An ID node has no Next, and assignments to it are ignored; the chain continues only
			/// through CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get
				{
                    return null;
				}
                set { return; }
			}

		    /// <summary>
		    /// Appends this node's ordering and then lets the selected then-by continue. A failed
		    /// step stops the walk with Suc false.
		    /// </summary>
		    public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
		    {
                SortNode currnode;
                this.Append(ref Enum, out currnode, out Suc);
                if (currnode.CurrThenBy != null && Suc)
                    currnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Adds ID as a sort key. Asc overrides the node's own direction when it is given. The
            /// key is read from Provider.Accessor when that is set, and otherwise directly from the
            /// parameter, reusing Provider.p if it exists.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

			    bool _asc = Asc == null ? Ascending : (bool)Asc; 

                Expression<Func<T, int>> keySelector;
                var p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                if (Provider.Accessor == null)
                    keySelector = Expression.Lambda( Expression.PropertyOrField(p, "ID"), p) as Expression<Func<T, int>>;
                else
                    keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"), p) as Expression<Func<T, int>>;
                Func<T, int> ekeySelector = keySelector.Compile();
                
                // Checks run from most to least specific. An IOrderedQueryable is also an
                // IQueryable, so testing it first gives an already ordered query a ThenBy, instead
                // of a new OrderBy that would replace the earlier order. The same reasoning
                // applies to IOrderedEnumerable.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ekeySelector);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ekeySelector);
                }
                else
                {
                    if (_asc) Enum = Enum.OrderBy(ekeySelector);
                    else
                        Enum = Enum.OrderByDescending(ekeySelector);
                }
            }
            
            /// <summary>
            /// Variant that reads ID from the given expression cac over parameter p. It also stores
            /// p in the provider so later Append calls on that provider reuse it.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

			    bool _asc = Asc == null ? Ascending : (bool)Asc; 
			    Provider.p = p;

                Expression<Func<T, int>> keySelector = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), p) as Expression<Func<T, int>>;
                Func<T, int> ekeySelector = keySelector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ekeySelector);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ekeySelector);
                }
                else
                {
                    if (_asc) Enum = Enum.OrderBy(ekeySelector);
                    else
                        Enum = Enum.OrderByDescending(ekeySelector);
                }
            }

            /// <summary>
            /// Appends ID to ORDER BY, with a leading comma when terms already exist. Without an
            /// appended path, the column is qualified with the mapped schema and the quoted
            /// UserProfileTypes table; otherwise sqlexpr.CurrentPath comes before it. The direction
            /// comes from Ascending.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		    {
                string s = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if (!sqlexpr.PathAppended)
			        sqlexpr.OrderExpr.Append(s + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfileTypes" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
		        else
			        sqlexpr.OrderExpr.Append(s + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            

    		/// <summary>
    		/// Offers the other three columns as then-bys. Outside the top chain, they are marked
    		/// as not top, and the first current-table node among the previous node's then-bys is
    		/// added as well. _thenBys is replaced on every call.
    		/// </summary>
    		protected override void loadOptions()
		    {
    			List<SortNode> _tnbs = new List<SortNode>(new SortNode[] { new ClrTypeSort(true, false, false, false), new SerializationProviderSort(true, false, false, false), new SerializeTypeSort(true, false, false, false) });

                if (!IsTopChain)
                {
                    SortNode chn;
                    foreach (SortNode tnb in _tnbs)
                    {
                        chn = tnb;
                        chn.IsTopChain = false;
                    }
                    var prev = PrevBy;
                    if (prev != null)
                    {
                        foreach (SortNode tnb in prev.ThenBys)
                        {
                            chn = tnb;
                            if (chn is CurrTableSortBase)
                            {
                                _tnbs.Add(chn);
                                break;
                            }
                        }
                    }
                }
                
                _thenBys = _tnbs.ToArray();
		    }
        }
		#endregion
		#region ClrTypeSort
/// <summary>
/// Sort node for the ClrType string column. It works like IDSort but with a string key, and
/// GetSortOptions and the sibling nodes create it with IsNullable true.
/// </summary>
public class ClrTypeSort : SortNode
        {
            public ClrTypeSort(): base()
			{

            }

            public ClrTypeSort(bool nullable, bool wrapped, bool isnamed): base()
			{
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            public ClrTypeSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base()
			{
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            public override SortNode CreateNode()
			{
                return new ClrTypeSort();
			}

            public override string Name
            {
                get { return "ClrType"; }
            }

            public override string Property
            {
                get { return "ClrType"; }
            }

			public override SortNode Next
			{
				get
				{
                    return null;
				}
                set { return; }
			}

		    public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
		    {
                SortNode currnode;
                this.Append(ref Enum, out currnode, out Suc);
                if (currnode.CurrThenBy != null && Suc)
                    currnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// String key. For in-memory input the compiled selector returns the raw ClrType value,
            /// so null values are ordered by the default string comparer.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

			    bool _asc = Asc == null ? Ascending : (bool)Asc; 

                Expression<Func<T, string>> keySelector;
                var p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                if (Provider.Accessor == null)
                    keySelector = Expression.Lambda( Expression.PropertyOrField(p, "ClrType"), p) as Expression<Func<T, string>>;
                else
                    keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ClrType"), p) as Expression<Func<T, string>>;
                Func<T, string> ekeySelector = keySelector.Compile();
                
                // Same order of type checks as in IDSort, so an ordered sequence keeps its earlier
                // terms.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ekeySelector);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ekeySelector);
                }
                else
                {
                    if (_asc) Enum = Enum.OrderBy(ekeySelector);
                    else
                        Enum = Enum.OrderByDescending(ekeySelector);
                }
            }
            
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

			    bool _asc = Asc == null ? Ascending : (bool)Asc; 
			    Provider.p = p;

                Expression<Func<T, string>> keySelector = Expression.Lambda(Expression.PropertyOrField(cac, "ClrType"), p) as Expression<Func<T, string>>;
                Func<T, string> ekeySelector = keySelector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ekeySelector);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ekeySelector);
                }
                else
                {
                    if (_asc) Enum = Enum.OrderBy(ekeySelector);
                    else
                        Enum = Enum.OrderByDescending(ekeySelector);
                }
            }

            /// <summary>
            /// Writes the ClrType ORDER BY term, qualified in the same way as in IDSort.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		    {
                string s = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if (!sqlexpr.PathAppended)
			        sqlexpr.OrderExpr.Append(s + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfileTypes" + rspecs._erq + "." + rspecs._elq + "ClrType" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
		        else
			        sqlexpr.OrderExpr.Append(s + sqlexpr.CurrentPath + rspecs._elq + "ClrType" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            

    		/// <summary>
    		/// The then-bys are ID, SerializationProvider and SerializeType, with the same handling
    		/// outside the top chain as in IDSort.
    		/// </summary>
    		protected override void loadOptions()
		    {
    			List<SortNode> _tnbs = new List<SortNode>(new SortNode[] { new IDSort(false, false, false, false), new SerializationProviderSort(true, false, false, false), new SerializeTypeSort(true, false, false, false) });

                if (!IsTopChain)
                {
                    SortNode chn;
                    foreach (SortNode tnb in _tnbs)
                    {
                        chn = tnb;
                        chn.IsTopChain = false;
                    }
                    var prev = PrevBy;
                    if (prev != null)
                    {
                        foreach (SortNode tnb in prev.ThenBys)
                        {
                            chn = tnb;
                            if (chn is CurrTableSortBase)
                            {
                                _tnbs.Add(chn);
                                break;
                            }
                        }
                    }
                }
                
                _thenBys = _tnbs.ToArray();
		    }
        }
		#endregion
		#region SerializationProviderSort
/// <summary>
/// Sort node for the SerializationProvider string column, built the same way as ClrTypeSort.
/// </summary>
public class SerializationProviderSort : SortNode
        {
            public SerializationProviderSort(): base()
			{

            }

            public SerializationProviderSort(bool nullable, bool wrapped, bool isnamed): base()
			{
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            public SerializationProviderSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base()
			{
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            public override SortNode CreateNode()
			{
                return new SerializationProviderSort();
			}

            public override string Name
            {
                get { return "SerializationProvider"; }
            }

            public override string Property
            {
                get { return "SerializationProvider"; }
            }

			public override SortNode Next
			{
				get
				{
                    return null;
				}
                set { return; }
			}

		    public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
		    {
                SortNode currnode;
                this.Append(ref Enum, out currnode, out Suc);
                if (currnode.CurrThenBy != null && Suc)
                    currnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Orders by SerializationProvider. An explicit Asc overrides the node's direction, and
            /// the key is read through Provider.Accessor when it is set.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

			    bool _asc = Asc == null ? Ascending : (bool)Asc; 

                Expression<Func<T, string>> keySelector;
                var p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                if (Provider.Accessor == null)
                    keySelector = Expression.Lambda( Expression.PropertyOrField(p, "SerializationProvider"), p) as Expression<Func<T, string>>;
                else
                    keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "SerializationProvider"), p) as Expression<Func<T, string>>;
                Func<T, string> ekeySelector = keySelector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ekeySelector);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ekeySelector);
                }
                else
                {
                    if (_asc) Enum = Enum.OrderBy(ekeySelector);
                    else
                        Enum = Enum.OrderByDescending(ekeySelector);
                }
            }
            
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

			    bool _asc = Asc == null ? Ascending : (bool)Asc; 
			    Provider.p = p;

                Expression<Func<T, string>> keySelector = Expression.Lambda(Expression.PropertyOrField(cac, "SerializationProvider"), p) as Expression<Func<T, string>>;
                Func<T, string> ekeySelector = keySelector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ekeySelector);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ekeySelector);
                }
                else
                {
                    if (_asc) Enum = Enum.OrderBy(ekeySelector);
                    else
                        Enum = Enum.OrderByDescending(ekeySelector);
                }
            }

            /// <summary>
            /// Writes the SerializationProvider ORDER BY term, either table-qualified or after the
            /// current path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		    {
                string s = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if (!sqlexpr.PathAppended)
			        sqlexpr.OrderExpr.Append(s + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfileTypes" + rspecs._erq + "." + rspecs._elq + "SerializationProvider" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
		        else
			        sqlexpr.OrderExpr.Append(s + sqlexpr.CurrentPath + rspecs._elq + "SerializationProvider" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            

    		/// <summary>
    		/// The then-bys are ID, ClrType and SerializeType, plus a current-table option when the
    		/// node is outside the top chain.
    		/// </summary>
    		protected override void loadOptions()
		    {
    			List<SortNode> _tnbs = new List<SortNode>(new SortNode[] { new IDSort(false, false, false, false), new ClrTypeSort(true, false, false, false), new SerializeTypeSort(true, false, false, false) });

                if (!IsTopChain)
                {
                    SortNode chn;
                    foreach (SortNode tnb in _tnbs)
                    {
                        chn = tnb;
                        chn.IsTopChain = false;
                    }
                    var prev = PrevBy;
                    if (prev != null)
                    {
                        foreach (SortNode tnb in prev.ThenBys)
                        {
                            chn = tnb;
                            if (chn is CurrTableSortBase)
                            {
                                _tnbs.Add(chn);
                                break;
                            }
                        }
                    }
                }
                
                _thenBys = _tnbs.ToArray();
		    }
        }
		#endregion
		#region SerializeTypeSort
/// <summary>
/// Sort node for the SerializeType string column, built the same way as ClrTypeSort.
/// </summary>
public class SerializeTypeSort : SortNode
        {
            public SerializeTypeSort(): base()
			{

            }

            public SerializeTypeSort(bool nullable, bool wrapped, bool isnamed): base()
			{
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            public SerializeTypeSort(bool nullable, bool wrapped, bool isbool, bool isnamed): base()
			{
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            public override SortNode CreateNode()
			{
                return new SerializeTypeSort();
			}

            public override string Name
            {
                get { return "SerializeType"; }
            }

            public override string Property
            {
                get { return "SerializeType"; }
            }

			public override SortNode Next
			{
				get
				{
                    return null;
				}
                set { return; }
			}

		    public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
		    {
                SortNode currnode;
                this.Append(ref Enum, out currnode, out Suc);
                if (currnode.CurrThenBy != null && Suc)
                    currnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Orders by SerializeType, with ThenBy used on sequences that are already ordered.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

			    bool _asc = Asc == null ? Ascending : (bool)Asc; 

                Expression<Func<T, string>> keySelector;
                var p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                if (Provider.Accessor == null)
                    keySelector = Expression.Lambda( Expression.PropertyOrField(p, "SerializeType"), p) as Expression<Func<T, string>>;
                else
                    keySelector = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "SerializeType"), p) as Expression<Func<T, string>>;
                Func<T, string> ekeySelector = keySelector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ekeySelector);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ekeySelector);
                }
                else
                {
                    if (_asc) Enum = Enum.OrderBy(ekeySelector);
                    else
                        Enum = Enum.OrderByDescending(ekeySelector);
                }
            }
            
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; next = this;

			    bool _asc = Asc == null ? Ascending : (bool)Asc; 
			    Provider.p = p;

                Expression<Func<T, string>> keySelector = Expression.Lambda(Expression.PropertyOrField(cac, "SerializeType"), p) as Expression<Func<T, string>>;
                Func<T, string> ekeySelector = keySelector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(keySelector);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(keySelector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (_asc) Enum = (Enum as IQueryable<T>).OrderBy(keySelector);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(keySelector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (_asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(ekeySelector);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(ekeySelector);
                }
                else
                {
                    if (_asc) Enum = Enum.OrderBy(ekeySelector);
                    else
                        Enum = Enum.OrderByDescending(ekeySelector);
                }
            }

            /// <summary>
            /// Writes the SerializeType ORDER BY term, either table-qualified or after the current
            /// path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		    {
                string s = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if (!sqlexpr.PathAppended)
			        sqlexpr.OrderExpr.Append(s + rspecs.mapSchema("dbo") + rspecs._elq + "UserProfileTypes" + rspecs._erq + "." + rspecs._elq + "SerializeType" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
		        else
			        sqlexpr.OrderExpr.Append(s + sqlexpr.CurrentPath + rspecs._elq + "SerializeType" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            

    		/// <summary>
    		/// The then-bys are ID, ClrType and SerializationProvider, plus a current-table option
    		/// when the node is outside the top chain.
    		/// </summary>
    		protected override void loadOptions()
		    {
    			List<SortNode> _tnbs = new List<SortNode>(new SortNode[] { new IDSort(false, false, false, false), new ClrTypeSort(true, false, false, false), new SerializationProviderSort(true, false, false, false) });

                if (!IsTopChain)
                {
                    SortNode chn;
                    foreach (SortNode tnb in _tnbs)
                    {
                        chn = tnb;
                        chn.IsTopChain = false;
                    }
                    var prev = PrevBy;
                    if (prev != null)
                    {
                        foreach (SortNode tnb in prev.ThenBys)
                        {
                            chn = tnb;
                            if (chn is CurrTableSortBase)
                            {
                                _tnbs.Add(chn);
                                break;
                            }
                        }
                    }
                }
                
                _thenBys = _tnbs.ToArray();
		    }
        }
		#endregion
		#region CurrTableSort
/// <summary>
/// Entity-access node for the UserProfileType table in a chain. It adds no ordering of its own:
/// Append hands the work to Next after clearing that node's Accessor, and ToSql resets the join
/// position and the column path so later columns are qualified with the base table.
/// </summary>
public class CurrTableSort : CurrTableSortBase
        {
			public override string SetTypeID
            {
                get { return "UserProfileTypeSetDS"; }
            }
			/// <summary>
			/// _next is this node's only state. Unlike in the column nodes, Next can be set here.
			/// </summary>
			private SortNode _next = null;

            public CurrTableSort(): base()
            {
                // IsEntityAccess makes NextSorters offer this node's then-bys without a direction
                // step, and it makes the providers skip this node as a key column.
                IsEntityAccess = true;
            }
            
            public override string Name { get { return "CurrentTable"; } }

            public override string Property { get { return "CurrentTable"; } }

            public override SortNode Next { get { return _next; } set { _next = value; } }

            public override SortNode CreateNode()
			{
                return new CurrTableSort();
			}

		    /// <summary>
		    /// currnode is null when Next is not set, which is why this check is needed here and
		    /// not in the column nodes.
		    /// </summary>
		    public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
                {
                    SortNode currnode;
                    this.Append(ref Enum, out currnode, out Suc);
                    if (currnode != null && currnode.CurrThenBy != null && Suc)
                        currnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
                }
                
                public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
                {
                    Append(ref Enum, null, out next, out Suc);
                }
                
                /// <summary>
                /// With no Next, the sequence is left as it was, next is null and Suc is true.
                /// Otherwise Next reads its column directly from the shared parameter, because its
                /// Accessor is cleared.
                /// </summary>
                public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
                {
                    Suc = true; next = null;

                    if (Next != null)
                    {
                        Next.Provider.p = Provider.p;
				        Next.Provider.Accessor = null;
                        Next.Append(ref Enum, Asc, out next, out Suc);
                    }
                }
                
                /// <summary>
                /// Same as the form above, but Next is given parameter p.
                /// </summary>
                public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
                {
                    Suc = true; next = null;

                    if (Next != null)
                    {
                        Next.Provider.p = p;
				        Next.Provider.Accessor = null;
                        Next.Append(ref Enum, Asc, out next, out Suc);
                    }
                }

	    	    /// <summary>
	    	    /// Writes no ORDER BY term. It clears joins.CurrentRef and the path, so the next
	    	    /// column's ToSql takes the no-path branch and is qualified with the base table.
	    	    /// </summary>
	    	    public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			    {
                    joins.CurrentRef = null;

				    sqlexpr.CurrentPath = "";
				    sqlexpr.PathAppended = false;
			    }

			    /// <summary>
			    /// Adds no then-by options of its own.
			    /// </summary>
			    protected override void loadOptions()
			    {
			    }
            }
		#endregion
		#endregion Sorter Node
    }
}
