/*
 * Turns user-typed sort and filter tokens into orderings and predicates over Communication
 * entities. The result is either LINQ over a Source sequence or SQL ORDER BY and WHERE text with
 * joins. GetRepoQuery and BuildSorter take a lead SortToken by name from GetSortOptions and walk
 * its ThenBys, and the lead's QueryProvider parses and compiles the filter. NextSorters and
 * NextFilters list the tokens that may legally come next. Each provider's GenQuery orders by its
 * column or reference, adds tie-break keys, and applies the filter plus a page predicate built
 * from the previous page's last item. Compiled predicates sit in static caches shared by every
 * provider instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Abstract base for a Communication repository. Concrete subclasses supply the storage
    /// operations declared abstract here. The static and nested members supply sorting, filtering
    /// and paging support that builds LINQ and SQL without touching storage directly.
    /// </summary>
    public abstract class CommunicationRepoBase : IJointSet
    {
        /// <summary>
        /// Backing field for RDBContext, the MembershipPlusRepoBase context a caller assigns to
        /// this repository; it is plain get/set with no checks.
        /// </summary>
        MembershipPlusRepoBase rx;
        public MembershipPlusRepoBase RDBContext
        {
            get { return rx; }
            set { rx = value; }
        }

        /// <summary>
        /// Storage operations that each concrete repository must supply. The nested QueryProvider
        /// calls back into the LoadUpper methods through a repository it creates from the call
        /// context whenever a referenced entity has not been loaded yet.
        /// </summary>
        public abstract string NextJoin(string membname, string psetid);
        public abstract bool RepoDoesExist(CallContext cntx);
        public abstract CommunicationUpdateResult RepoAddOrUpdate(CallContext cntx, Communication entity);
        public abstract void RepoRemove(CallContext cntx, Communication entity);
        public abstract Communication RepoLookupByKey(CallContext cntx, string _ID);
        public abstract Communication RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
        public abstract List<Communication> RepoLookupByNature(CallContext cntx, string _ID);
        public abstract Tuple<string, bool> RepoLoadEntityComment(CallContext cntx, string _ID);
        public abstract void RepoUpdateEntityComment(CallContext cntx, string _ID, string data);
        /// <summary>
        /// Called from QueryProvider.GetEntityProperty to fill Communication.Application_Ref before
        /// a column of the referenced entity is read while building a page predicate.
        /// </summary>
        public abstract Application_ LoadUpperApplication_Ref(CallContext cntx, Communication entity);
        /// <summary>
        /// Called the same way to fill CommunicationTypeRef when a page predicate reaches through
        /// that reference.
        /// </summary>
        public abstract CommunicationType LoadUpperCommunicationTypeRef(CallContext cntx, Communication entity);
        /// <summary>
        /// Called the same way to fill UserRef when a page predicate reaches through that
        /// reference.
        /// </summary>
        public abstract User LoadUpperUserRef(CallContext cntx, Communication entity);
        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
        public abstract IEnumerable<Communication> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
        public abstract IEnumerable<Communication> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
        public abstract long RepoConstraintQueryCount(CallContext cntx, CommunicationSetConstraints constraints, SortToken queryptr);
        public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, CommunicationSetConstraints[] cnstSets, SortToken queryptr);
        public abstract IEnumerable<Communication> RepoConstraintQuery(CallContext cntx, CommunicationSetConstraints constraints, SortToken queryptr, int? maxcount = null);
        public abstract IEnumerable<Communication> RepoConstraintQueryAll(CallContext cntx, CommunicationSetConstraints constraints, SortToken queryptr, int? maxcount = null);
        public abstract CommunicationPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, Communication prevlast, int? maxblocks = null);
        public abstract IEnumerable<Communication> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, Communication prevlast);

        /// <summary>
        /// Returns the lead sort token of a query and, when there is filter text, primes the lead's
        /// provider with the parsed filter. With no query expression the lead is the ID sort.
        /// Otherwise BuildSorter parses OrderTks, and its out argument becomes the lead: that is
        /// the first token, not the deepest token BuildSorter returns. The method throws when the
        /// filter text does not come back as the CommunicationFilter root.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, CommunicationSet set)
        {
            SortToken sorter = null;
            List<SortToken> sorters;

            if (qexpr == null)
            {
                sorters = GetSortOptions();
                // GetSortOptions places exactly one token named ID in the list it returns, so
                // SingleOrDefault finds that one token.
                sorter = sorters.Where(d => d.Name == "ID").SingleOrDefault();
            }
            else
                CommunicationRepoBase.BuildSorter(qexpr.OrderTks, out sorter);

            // Root node that ParseBlock fills. It is also the dictionary key under which InitQuery
            // caches the compiled predicate for this query.
            CommunicationFilter pexpr = new CommunicationFilter();
            // Filter tokens are rejoined with single spaces, so tokens A, B and C become "A B C",
            // the same text a user would have typed.
            string filter = "";
            if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
            {
                foreach (QToken tk in qexpr.FilterTks)
                    filter += (filter == "" ? "" : " ") + tk.TkName;
            }
            // A set-level filter is ANDed with the user filter, each part wrapped in parentheses.
            // User text U and set filter S give "( U ) && ( S )"; when only one of them is
            // present, it is used unchanged.
            if (!String.IsNullOrEmpty(set.SetFilter))
            {
                if (String.IsNullOrEmpty(filter))
                    filter = set.SetFilter;
                else filter = "( " + filter + " ) && ( " + set.SetFilter + " )";
            }
            // With no filter text, InitQuery is not called. The lead's provider was freshly
            // created by GetSortOptions, so it has no predicate set.
            if (filter != "")
            {
                // ParseBlock must hand back the same CommunicationFilter it was given as root. Any
                // other result is treated as a filter error and raises an exception before any
                // predicate is compiled.
                IExpressionNode tkexpr = sorter.Provider.ParseBlock(pexpr, filter);
                if (tkexpr != pexpr)
                    throw new Exception("filter expression error");
                (sorter.Provider as QueryProvider).InitQuery(pexpr);
            }
            return sorter;
        }
        /// <summary>
        /// Builds a new set of root sort tokens on every call, so callers can set directions and
        /// selections on them without touching other queries. The returned list holds one token per
        /// scalar column (ID, AddressInfo, ApplicationID, TypeID, UserID) and one per reference
        /// (Application_Ref, CommunicationTypeRef, UserRef), eight in all.
        /// </summary>
        public static List<SortToken> GetSortOptions(bool BackTracking = false) 
        {
            List<SortToken> results = new List<SortToken>();
            // ll collects the ID tokens that are handed to the three reference providers as their
            // tie-break keys.
            List<SortToken> ll = new List<SortToken>();

            // The first ID token goes only into ll, not into the result. The second goes into
            // both, so each reference provider receives two ID tokens as keys while callers see a
            // single ID option.
            SortToken tk = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false), 0);
            ll.Add(tk);
            tk = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false), 1);
            results.Add(tk);
            ll.Add(tk);

            // Scalar-column providers get the key name ID. Their GenQuery and RepoSqlQuery
            // therefore add an ID ordering after their own column unless ID is already on the
            // forward path.
            tk = new SortToken(new QueryFromAddressInfo(new string[1] { "ID", }), new AddressInfoSort(false, false, false), 2);
            results.Add(tk);

            tk = new SortToken(new QueryFromApplicationID(new string[1] { "ID", }), new ApplicationIDSort(false, false, false), 3);
            results.Add(tk);

            tk = new SortToken(new QueryFromTypeID(new string[1] { "ID", }), new TypeIDSort(false, false, false), 4);
            results.Add(tk);

            tk = new SortToken(new QueryFromUserID(new string[1] { "ID", }), new UserIDSort(false, false, false), 5);
            results.Add(tk);

            // Reference providers receive SortToken keys rather than names. RepoSqlQuery turns
            // them into names on first use, and GenQuery builds the name list each call.
            results.Add(new SortToken(new QueryFromApplication_Ref(ll.ToArray()), new Application_RefSort(false, false, false), 6));

            results.Add(new SortToken(new QueryFromCommunicationTypeRef(ll.ToArray()), new CommunicationTypeRefSort(false, false, false), 7));

            results.Add(new SortToken(new QueryFromUserRef(ll.ToArray()), new UserRefSort(false, false, false), 8));

            return results;
        }
           /// <summary>
           /// Removes comma tokens from the caller's list in place. The loop runs once per original
           /// element, and i advances only past kept tokens. For [ID, ",", UserID], the comma at
           /// index 1 is removed, UserID shifts into index 1 and is checked on the next pass,
           /// leaving [ID, UserID].
           /// </summary>
           private static void trimOrderExpr(List<QToken> l)
        {
            int len = l.Count;
            for (int i = 0, j = 0; j < len; j++)
            {
                // Tokens are compared after trimming, so " , " counts as a comma too.
                if (l[i].TkName.Trim() == ",")
                    l.RemoveAt(i);
                else i++;
            }
        }
        /// <summary>
        /// Parses sort tokens and returns the deepest token selected, with lead set to the first
        /// token. The direction flag computed by _buildSorter is discarded here.
        /// </summary>
        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
            bool IsDir;
            return _buildSorter(sorters, out IsDir, out lead);
        }
        /// <summary>
        /// Walks the token list. The first name must match a root sort option, each later name must
        /// match a ThenBy of the token reached so far, and asc or desc set the direction of that
        /// token. For [UserID, desc] the result is the UserID token with CurrDir set to
        /// Directions[1] and IsDir true. Unknown names throw. An empty list returns null with lead
        /// null.
        /// </summary>
        public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
            SortToken tk = null;
            List<SortToken> sorterSrc;
            lead = null;

            // Runs before the loop so that commas separating sort terms never reach the name
            // lookups. The caller's list loses its commas as a side effect.
            trimOrderExpr(sorters);
            IsDir = false;
            for (int i = 0; i < sorters.Count; i++)
            {
                if (i == 0)
                {
                    // GetSortOptions creates new tokens, so the directions and selections set
                    // below belong to this parse only.
                    sorterSrc = GetSortOptions();
                    tk = sorterSrc.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                    if (tk == null)
                        throw new Exception("sort syntax error");
                    lead = tk;  // choice of the result set, a list of Nodes
                }
                else
                {
                    // The check is case-insensitive. A direction word applies to the current token
                    // and does not move down the chain, so [ID, asc, desc] ends with ID
                    // descending.
                    if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                    {
                        tk.CurrDir = (sorters[i].TkName.ToLower() == "asc" ? tk.Directions[0] : tk.Directions[1]);
                        IsDir = true;
                    }
                    else
                    {
                        // Descending replaces tk, so a following direction word applies to this
                        // deeper token. IsDir is cleared because the newest term has no direction
                        // yet.
                        tk = tk.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                        if (tk == null)
                            throw new Exception("sort syntax error");
                        IsDir = false;
                    }
                }
            }
            // Only the final token is marked as the selected node; earlier tokens on the path keep
            // their flag as it was.
            if (tk != null) tk.IsNodeSelected = true;
            return tk;
        }
        /// <summary>
        /// Lists the tokens that may follow the given sort tokens, for a completion prompt. With no
        /// tokens, after a direction word, or after a reference token, it offers names: the root
        /// options or the current token's ThenBys. After a plain column it offers only asc and
        /// desc. CanBeClosed is set only in the name branch, and only when a lead exists.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken tk, lead;
            bool IsDir;
            tk = _buildSorter(sorters, out IsDir, out lead);
            // skipEA stays false unless the last token is an entity-access (reference) token.
            bool skipEA = false;
            IEnumerable<SortToken> next;
            if (tk == null)
                next = GetSortOptions();
            else
            {
                next = tk.ThenBys;
                // After a reference token, the table's own key node is left out below, so the user
                // must pick a column of the referenced entity.
                skipEA = tk.IsEntityAccess;
            }
            List<QToken> results = new List<QToken>();
            TokenOptions opts = new TokenOptions();
            opts.Hint = "";
            opts.CanBeClosed = false;
            opts.Options = new List<QToken>();
            // A reference still needs a column, and a direction word completes a term, so both
            // cases return to offering names.
            if (tk == null || IsDir || tk.IsEntityAccess) 
            {
                foreach (SortToken n in next)
                {
                    if (skipEA && n.Node is CurrTableSortBase)
                        continue;
                    QToken qtk = new QToken();
                    qtk.TkName = n.Name;
                    // Nodes of type CurrTableSortBase are listed as this rather than by their
                    // display label.
                    if (n.Node is CurrTableSortBase)
                        qtk.DisplayAs = "this";
                    else
                        qtk.DisplayAs = n.DisplayLabel;
                    qtk.IsEntityAccess = n.IsEntityAccess;
                    opts.Options.Add(qtk);
                }
                // A lead means at least one name has parsed, so the sort expression written so far
                // can be accepted as it is.
                if (lead != null)
                {
                    opts.CurrentExpr = lead.SortExprCode;  // to let user know the expression is already syntax correct
                    opts.CanBeClosed = true;
                }
            }
            else // a direction token is required
            {
                // The direction words are flagged IsExternal and shown with localized labels,
                // while TkName keeps the literal asc or desc that _buildSorter checks.
                QToken qtk = new QToken();
                qtk.TkName = "asc";
                qtk.DisplayAs = GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Ascending;
                qtk.IsExternal = true;
                opts.Options.Add(qtk);
                qtk = new QToken();
                qtk.TkName = "desc";
                qtk.DisplayAs = GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Descending;
                qtk.IsExternal = true;
                opts.Options.Add(qtk);
            }
            return opts;
        }

        /// <summary>
        /// Offers the tokens that may follow the filter typed so far. It requires OrderTks that
        /// yield a lead token, because parsing uses the lead's provider. The filter tokens are
        /// rejoined and parsed, and MatchOps on the partial text tkstr returns the next tokens and
        /// a hint. The method throws when parsing returns nothing or MatchOps fails.
        /// </summary>
        public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {
            SortToken lead;
            // Rebuilds the sorter only to reach the lead's provider, whose parser and InitQuery
            // are used below. Commas in OrderTks are removed as a side effect.
            BuildSorter(qexpr.OrderTks, out lead);
            CommunicationFilter filter = new CommunicationFilter();

            string tkexpr = "";
            QToken lastToken = null;
            foreach (QToken tk in qexpr.FilterTks)  // join query tokens to a string, like the string entered by user
            {
                tkexpr += (tkexpr == "" ? "" : " ") + tk.TkName;
                lastToken = tk;
            }
            // Parses into a fresh CommunicationFilter. The returned node is where parsing stopped,
            // which can be an inner node rather than the root.
            IExpressionNode rslt = lead.Provider.ParseBlock(filter, tkexpr);
            string hint;
            List<TextToken> nextTokens;
            // TrimStart with an empty char array trims leading white space, so a partial token
            // typed after blanks is matched from its first visible character.
            if (rslt == null || !rslt.MatchOps(0, tkstr.TrimStart(new char[0]), out nextTokens, out hint))
                throw new Exception("syntax error");
            TokenOptions opts = new TokenOptions();
            opts.Hint = hint;
            // The filter can be closed only when parsing ended at the root and that root reports
            // itself completed.
            opts.CanBeClosed = (rslt == filter && (rslt is FilterExpr) && (rslt as FilterExpr).IsCompleted);
            // Once a non-empty root filter is complete, the provider is reinitialized with refresh
            // set. The cached predicate is rebuilt, and FilterExprCode reflects the current text.
            if (opts.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                QueryProvider qprov = lead.Provider as QueryProvider;
                qprov.InitQuery(rslt, true);
                opts.CurrentExpr = qprov.FilterExprCode;  // to let user know the expression is already syntax correct
            }

            // Each next token keeps its literal text as both name and label, and its kind as
            // TkType.
            opts.Options = new List<QToken>();
            foreach (TextToken tk in nextTokens)
            {
                QToken qtk = new QToken()
                {
                    TkType = tk.TokenType.ToString(),
                    TkName = tk.Token_,
                    DisplayAs = tk.Token_
                };
                opts.Options.Add(qtk);
            }

            // An empty option list means the user is entering a value. QuoteVal is true only when
            // the hint equals the string-value hint.
            if (opts.Options.Count == 0)
                opts.QuoteVal = hint == GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.StrValHint;
            else if ((rslt is FilterExpr) && lastToken != null && lastToken.TkName != "(")  // check whether it's in a group of expr
            {
                IExpressionNode nd;
                for (nd = rslt; nd != null; nd = nd.Parent_)
                {
                    if ((nd is FilterExpr) && (nd as FilterExpr).IsGroup)
                    {
                        opts.Options.Add(new QToken()
                                    {
                                        TkType = TextToken.Kind.EndGroup.ToString(),
                                        TkName = ")",
                                        DisplayAs = ")"
                                    });
                        break;
                    }
                }
            }
            return opts;
        }
        /// <summary>
        /// Common base of the Communication query providers. Both set type IDs name the
        /// Communication set; reference providers override SetTypeID with the referenced set.
        /// </summary>
        public abstract class QueryProviderBase : QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "CommunicationSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "CommunicationSetDS"; }  // is the same as the model type
            }
        }
        /// <summary>
        /// Provider for a node that stands for the current table itself. It exposes no filter
        /// parser. When asked for a property through a node, it forwards to the provider of that
        /// node's selected next token, adding one step.
        /// </summary>
        public class  CurrentTableQueryProvider: QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "CommunicationSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "CommunicationSetDS"; }  // is the same as the model type
            }
            public override IExpressionNode CreateParser()
            {
                return null;  // don't allow filter syntax!!
            }

            SortToken[] _keys = null;
            /// <summary>
            /// Keeps the key tokens so CreateCopy can hand them, together with p, to the copy.
            /// </summary>
            public CurrentTableQueryProvider(SortToken[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new CurrentTableQueryProvider(_keys) { p = p };
            }
            /// <summary>
            /// A lookup by plain name yields empty text that counts as both an expression and a
            /// success, and it adds one step.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, String Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                suc = true;
                expr = true;
                steps = steps + 1;
                return "";
            }
            /// <summary>
            /// Delegates to the provider of Node.CurrThenBy. A node with no selected next token
            /// leaves nothing to delegate to.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps = steps + 1;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
            }
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps = steps + 1;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
            }
            
        }
        /// <summary>
        /// Base of the Communication providers. It holds the source, the compiled filter state set
        /// by InitQuery, the static predicate caches, the page-predicate builder and the SQL
        /// builder used by each GenQuery override.
        /// </summary>
        public abstract class QueryProvider : QueryProviderBase
        {
            public QueryProvider()
                :base()
            {
            }


            /// <summary>
            /// Returns the ordered, filtered sequence for the page after lastItem, or from the
            /// start when lastItem is null. It sets suc false and returns null when any step fails.
            /// </summary>
            public abstract IEnumerable<Communication> GenQuery(CallContext cntx, Communication lastItem, out bool suc);

            /// <summary>
            /// _keys holds key names and _skeys holds key tokens. Scalar providers set the names,
            /// reference providers set the tokens, and RepoSqlQuery derives names from tokens when
            /// only tokens exist.
            /// </summary>
            protected string[] _keys = null;
            protected SortToken[] _skeys = null;
            /// <summary>
            /// Lambda parameter reused across calls while no filter is compiled. Page predicates
            /// are cached against a parameter instance, so reusing it lets later calls hit that
            /// cache.
            /// </summary>
            protected ParameterExpression curr_lambda_para = null;

            /// <summary>
            /// LocalFilterExpr and CurrFilterExpr are both set to the node passed to InitQuery.
            /// CurrFilterExpr is the one RepoSqlQuery turns into SQL.
            /// </summary>
            protected IExpressionNode LocalFilterExpr = null;
            public IExpressionNode CurrFilterExpr = null;
            public IExpressionNode BuildinFilterExpr = null;

            /// <summary>
            /// Expression and compiled forms of the same predicate. The expression is used for
            /// IQueryable sources and the delegate for in-memory ones.
            /// </summary>
            protected Expression<Func<Communication, bool>> _currFilter = null;
            protected Func<Communication, bool> _currFilter0 = null;
            /// <summary>
            /// Text form of the filter written by the parser's Output. It is stored in the
            /// Predicates cache alongside the predicate and restored from it on a hit.
            /// </summary>
            public string FilterExprCode = "";

            /// <summary>
            /// Sequence the GenQuery overrides order and filter. Queryable sources stay queryable
            /// through every step.
            /// </summary>
            private IEnumerable<Communication> sa;
            public IEnumerable<Communication> Source
            {
                get { return sa; }
                set { sa = value; }
            }
            /// <summary>
            /// Returns true for every instance.
            /// </summary>
            public bool IsMainList
            {
                get
                {
                    return true;
                }
            }
            /// <summary>
            /// Each call returns a new CommunicationFilter root, so parses never share tree state.
            /// </summary>
            public override IExpressionNode CreateParser()
            {
                return new CommunicationFilter();
            }
            /// <summary>
            /// Builds the predicate that keeps only items after lastItem in the current order, for
            /// page-by-page reads. GetSeqFilterExpression writes the comparison as text over the
            /// key names; that text is parsed with a fresh parser and compiled with lastItem as a
            /// constant. Returns the parsed node, or null with no predicate when lastItem is null.
            /// suc is false when the text cannot be produced or parsed.
            /// </summary>
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, Communication lastItem, string[] Keys, ParameterExpression d, out Expression<Func<Communication, bool>> pred, out Func<Communication, bool> pred0, out bool suc)
            {
                suc = true;
                pred = null;
                pred0 = null;
                IExpressionNode seqexpr = null;
                // Without a previous item there is nothing to continue from, so no page predicate
                // is produced and suc stays true.
                if (lastItem != null)
                {
                    string ident = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
                    if(!suc)
                        return null;
                    // The cache key joins the item ID with the comparison text, so ID c42 and text
                    // T give "c42_(T)".
                    string idx = String.Format("{0}_({1})", lastItem.ID, ident);
                    ArrayList data;
                    // The lock covers lookup and update together. An entry is reused only when its
                    // stored parameter is the same instance as d, because a predicate compiled
                    // over another parameter cannot be combined with the filter body.
                    lock (SeqFilters)
                    if (!SeqFilters.TryGetValue(idx, out data) || (data[2] as ParameterExpression) != d)
                    {
                        IExpressionNode seqparser = CreateParser();  //must have its own parser
                        IExpressionNode parsed = ParseBlock(seqparser, ident);
                        // Parsing must end at the root that was passed in, as in GetRepoQuery;
                        // otherwise suc is set false and no predicate is returned.
                        if (parsed != null && parsed == seqparser)
                        {
                            // lastItem enters the tree as a constant, so the compiled predicate
                            // compares each candidate against that one item's values.
                            ConstantExpression ce = Expression.Constant(lastItem);
                            string expr;
                            pred = Expression.Lambda<Func<Communication, bool>>(parsed.Output(d, ce, false, out expr), d);
                            pred0 = pred.Compile();
                            if (data == null)
                            {
                                data = new ArrayList();
                                data.Add(pred);
                                data.Add(pred0);
                                data.Add(d);
                                data.Add(seqparser);
                                // Clearing before adding leaves exactly one entry in SeqFilters,
                                // the newest page anchor.
                                SeqFilters.Clear();
                                SeqFilters.Add(idx, data);
                            }
                            else
                            {
                                // An entry with the same key but a different parameter is rebuilt
                                // and overwritten in place.
                                data[0] = pred;
                                data[1] = pred0;
                                data[2] = d;
                                data[3] = seqparser;
                            }
                            seqexpr = seqparser;
                        }
                        else
                            suc = false;
                    }
                    else
                    {
                        // On a cache hit, the stored expression, delegate and parser for this
                        // anchor and parameter are reused without parsing again.
                        pred = data[0] as Expression<Func<Communication, bool>>;
                        pred0 = data[1] as Func<Communication, bool>;
                        seqexpr = data[3] as IExpressionNode;
                    }
                    return seqexpr;
                }
                else
                    return null;
            }

            /// <summary>
            /// Maps a column name to the text that reads it from lastItem in a page predicate, such
            /// as lastItem. + Path + ID. term marks the end of a property chain. A null Comment
            /// yields the literal null with expr false, so the caller does not prefix it. Unknown
            /// names give suc false and empty text.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, String Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;
                // Resolves the object at Path, so the Comment null check looks at the right
                // entity.
                Communication comName = GetItem(item, false);
                switch (Name)
                {
                    case "ID": term = true; return "lastItem." + Path + "ID";
                    case "AddressInfo": term = true; return "lastItem." + Path + "AddressInfo";
                    case "Comment":
                        term = true;
                        if (comName.Comment == null)
                        {
                            expr = false; return "null";
                        }
                       return "lastItem." + Path + "Comment";

                    case "ApplicationID": term = true; return "lastItem." + Path + "ApplicationID";
                    case "TypeID": term = true; return "lastItem." + Path + "TypeID";
                    case "UserID": term = true; return "lastItem." + Path + "UserID";
                }
                suc = false;
                return "";  // column or property not found
            }
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
            }
            /// <summary>
            /// Same mapping driven by a sort node, where Prefix decides whether lastItem. is added.
            /// For a reference node it extends the child provider's Path by the member name and a
            /// dot. It loads the referenced entity through a new repository when that entity is
            /// missing and a call context exists. It then asks the child for its column without a
            /// prefix and adds the prefix once here.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;
                // When the previous node is an entity access, only the last segment of Path is
                // read from the item.
                Communication comName = GetItem(item, Node.PrevBy == null ? false : Node.PrevBy.IsEntityAccess);
                switch (Node.Name)
                {
                    case "ID": term = true; return Prefix ? "lastItem." + Path + "ID" : Path + "ID";
                    case "AddressInfo": term = true; return Prefix ? "lastItem." + Path + "AddressInfo" : Path + "AddressInfo";

                    case "Comment":
                        term = true;
                        if (comName.Comment == null)
                        {
                            expr = false; return "null";
                        }
                        else return Prefix ? "lastItem." + Path + "Comment" : Path + "Comment";

                    case "ApplicationID": term = true; return Prefix ? "lastItem." + Path + "ApplicationID" : Path + "ApplicationID";
                    case "TypeID": term = true; return Prefix ? "lastItem." + Path + "TypeID" : Path + "TypeID";
                    case "UserID": term = true; return Prefix ? "lastItem." + Path + "UserID" : Path + "UserID";

                    // Reference cases. Each one hands the rest of the chain to the referenced
                    // entity's provider and increments steps once for the hop.
                    case "Application_Ref":
                        {
                            // A reference node with no selected next column cannot name a value,
                            // so it fails with suc false.
                            if (Node.CurrThenBy == null)
                            {
                                suc = false;
                                return null;
                            }
                            steps = steps + 1;
                            string tmp, rv;
                            string vPathPrev = Node.CurrThenBy.Provider.Path;
                            // The child provider receives the extended path, for example
                            // Application_Ref. when this Path is empty. Names the child builds are
                            // then relative to the Communication item.
                            Node.CurrThenBy.Provider.Path = Path + "Application_Ref.";
                            Communication comParent = comName;
                            // Loads the reference on demand so the child can read its columns.
                            // Without a call context, the property is used as it stands, even when
                            // null.
                            if (cntx != null && comParent.Application_Ref == null)
                            {
                                CommunicationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateCommunicationRepo();
                                comParent.Application_Ref = repo.LoadUpperApplication_Ref(cntx, comParent);
                            }
                            // The child is always asked without a prefix, so lastItem. is added at
                            // most once, here.
                            if (Prefix)
                            {
                                rv = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    tmp = "lastItem." + rv;
                                else
                                    tmp = rv;
                            }
                            else
                                tmp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);

                            // A failing child makes the whole lookup return null with suc false.
                            if (!suc)
                                return null;
                            return tmp;
                        }
                    // Same handling as Application_Ref, for the CommunicationTypeRef reference.
                    case "CommunicationTypeRef":
                        {
                            if (Node.CurrThenBy == null)
                            {
                                suc = false;
                                return null;
                            }
                            steps = steps + 1;
                            string tmp, rv;
                            string vPathPrev = Node.CurrThenBy.Provider.Path;
                            Node.CurrThenBy.Provider.Path = Path + "CommunicationTypeRef.";
                            Communication comParent = comName;
                            // The CommunicationTypeRef entity is loaded only when it is missing
                            // and a call context is present.
                            if (cntx != null && comParent.CommunicationTypeRef == null)
                            {
                                CommunicationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateCommunicationRepo();
                                comParent.CommunicationTypeRef = repo.LoadUpperCommunicationTypeRef(cntx, comParent);
                            }
                            if (Prefix)
                            {
                                rv = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    tmp = "lastItem." + rv;
                                else
                                    tmp = rv;
                            }
                            else
                                tmp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);

                            if (!suc)
                                return null;
                            return tmp;
                        }
                    // Same handling again, for the UserRef reference.
                    case "UserRef":
                        {
                            if (Node.CurrThenBy == null)
                            {
                                suc = false;
                                return null;
                            }
                            steps = steps + 1;
                            string tmp, rv;
                            string vPathPrev = Node.CurrThenBy.Provider.Path;
                            Node.CurrThenBy.Provider.Path = Path + "UserRef.";
                            Communication comParent = comName;
                            // The UserRef entity is loaded only when it is missing and a call
                            // context is present.
                            if (cntx != null && comParent.UserRef == null)
                            {
                                CommunicationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateCommunicationRepo();
                                comParent.UserRef = repo.LoadUpperUserRef(cntx, comParent);
                            }
                            if (Prefix)
                            {
                                rv = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    tmp = "lastItem." + rv;
                                else
                                    tmp = rv;
                            }
                            else
                                tmp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);

                            if (!suc)
                                return null;
                            return tmp;
                        }
                }
                suc = false;
                return "";
            }

            /// <summary>
            /// Resolves the object that Path points to, starting from item, using reflection. An
            /// empty or blank Path returns item itself.
            /// </summary>
            protected Communication GetItem(Object item, bool last)
            {
                if (Path.Trim() == "")
                    return item as Communication;
                else
                {
                    // The trailing dot is removed before splitting, so Application_Ref. gives the
                    // single key Application_Ref and A.B. gives A and B.
                    string[] keys = Path.TrimEnd('.').Split('.');
                    Object lval = item;
                    // With last set, only the final segment is read directly from item. Otherwise
                    // every segment is followed in turn.
                    if (last)
                    {
                        PropertyInfo pinfo = lval.GetType().GetProperty(keys[keys.Length - 1]);
                        lval = pinfo.GetValue(lval, null);
                    }
                    else
                    {
                        for (int i = 0; i < keys.Length; i++)
                        {
                            PropertyInfo pinfo = lval.GetType().GetProperty(keys[i]);
                            lval = pinfo.GetValue(lval, null);
                        }
                    }
                    // The result is cast with as, so an object of another type comes back as null.
                    return lval as Communication;
                }

            }

            /// <summary>
            /// Uses the cached predicate for this node when one exists.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr)
            {
                InitQuery(pexpr, false);
            }

            /// <summary>
            /// Dictionary keys cannot be null, so InitQuery files the predicate for a null filter
            /// under this one shared instance.
            /// </summary>
            static IExpressionNode _nullExprKey = new CommunicationFilter();

            /// <summary>
            /// These caches are static and are shared by every provider instance of this entity
            /// type. A filter cached here stays in use until it is removed or the global filter is
            /// changed. SeqFilters keeps only the most recent paging entry.
            /// </summary>
            protected  static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
            /// <summary>
            /// Each SeqFilters entry holds, in order, the expression, the compiled delegate, the
            /// lambda parameter and the parser for one page anchor.
            /// </summary>
            protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();
            /// <summary>
            /// Global filter in expression and compiled form, built by InitGlobalFilter and folded
            /// into each predicate that InitQuery builds.
            /// </summary>
            protected static Expression<Func<Communication, bool>> BuildinFilter = null;
            protected static Func<Communication, bool> BuildinFilter0 = null;
           
            /// <summary>
            /// Compiles the filter node into _currFilter and _currFilter0, reusing a Predicates
            /// entry for the same node unless refresh is true. When a global filter exists, its
            /// parameter is reused so both bodies refer to one parameter. The result is
            /// (!d.IsRecorded || global) &amp;&amp; filter, or only the first part when there is no
            /// filter. Entries hold the expression, FilterExprCode and the delegate in that order.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr, bool refresh)
            {
                LocalFilterExpr = pexpr;
                ArrayList data;
                // A null filter is looked up under the shared key, so all providers without a
                // filter share one cache entry.
                IExpressionNode pkey = (pexpr != null ? pexpr : _nullExprKey);
                // The lock spans lookup, build and store on the shared cache.
                lock (Predicates)
                if (refresh || !Predicates.TryGetValue(pkey, out data))
                {
                    data = new ArrayList();
                    Expression<Func<Communication, bool>> filter = null;
                    if (pexpr != null)
                    {
                        // The global filter's parameter is used when it exists. A fresh parameter
                        // would not compile once both bodies are combined.
                        ParameterExpression d = (BuildinFilter == null ? Expression.Parameter(typeof(Communication), "d") : BuildinFilter.Parameters[0]);
                        // Output writes the text form into FilterExprCode. With no filter, that
                        // field keeps its earlier value and is cached as it is.
                        Expression func = pexpr.Output(d, out FilterExprCode);
                        filter = Expression.Lambda<Func<Communication, bool>>(func, d);
                    }
                    else
                        filter = null;
                    // Without a global filter, the user filter stands alone and may be null,
                    // leaving no predicate.
                    if (BuildinFilter == null)
                    {
                        _currFilter = filter;
                        _currFilter0 = (_currFilter == null ? null : _currFilter.Compile());
                    }
                    else if (filter != null)
                    {
                        ParameterExpression d = BuildinFilter.Parameters[0];  // to avoid two same name but different type parameters compilation error
                        // Builds !d.IsRecorded || global, so the global filter restricts only
                        // items whose IsRecorded is true.
                        UnaryExpression body1 = Expression.Not(Expression.PropertyOrField(d, "IsRecorded"));
                        BinaryExpression body = Expression.OrElse(body1, BuildinFilter.Body);
                        // The user filter is ANDed after the global part, so an item must pass
                        // both.
                        _currFilter = Expression.Lambda<Func<Communication, bool>>(Expression.AndAlso(body, filter.Body), d);
                        _currFilter0 = _currFilter.Compile();
                    }
                    else
                    {
                        ParameterExpression d = BuildinFilter.Parameters[0];  // to avoid two same name but different type parameters compilation error
                        UnaryExpression body1 = Expression.Not(Expression.PropertyOrField(d, "IsRecorded"));
                        BinaryExpression body = Expression.OrElse(body1, BuildinFilter.Body);
                        // With no user filter, the predicate is the global part alone.
                        _currFilter = Expression.Lambda<Func<Communication, bool>>(body, d);
                        _currFilter0 = _currFilter.Compile();
                    }
                    // Order matters: the cache-hit branch reads index 0 as the expression, 1 as
                    // the text and 2 as the delegate.
                    data.Add(_currFilter);
                    data.Add(FilterExprCode);
                    data.Add(_currFilter0);
                    // On a plain miss the entry is added. On refresh it replaces the existing
                    // entry, or is added when none exists.
                    if (!refresh || !Predicates.ContainsKey(pkey))
                        Predicates.Add(pkey, data);
                    else
                        Predicates[pkey] = data;
                }
                else
                {
                    // A cache hit restores all three pieces, including FilterExprCode, from the
                    // shared entry.
                    _currFilter = data[0] as Expression<Func<Communication, bool>>;
                    FilterExprCode = data[1] as string;
                    _currFilter0 = data[2] as Func<Communication, bool>;
                }
                // CurrFilterExpr is set on both paths, so RepoSqlQuery sees the filter even when
                // the predicate came from the cache.
                CurrFilterExpr = pexpr;
            }
            //must be called before any query generator is created!!!
            public static string InitGlobalFilter(IExpressionNode pexpr)
            {
                // null removes the global filter and clears the Predicates cache, so predicates
                // built with the old global filter are dropped.
                if (pexpr == null)
                {
                    if (Predicates != null) lock (Predicates) Predicates.Clear();
                    BuildinFilter = null;
                    BuildinFilter0 = null;
                    return "";
                }
                else
                {
                    // A new global filter also clears the cache, since every cached predicate
                    // embeds the global filter body.
                    if (Predicates != null) lock (Predicates) Predicates.Clear();
                    string expr;
                    // The first global filter gets its own parameter d. Later calls AND the new
                    // body onto the existing one, so global filters accumulate until a null call
                    // resets them.
                    if (BuildinFilter == null)
                    {
                        ParameterExpression d = Expression.Parameter(typeof(Communication), "d");
                        Expression func = pexpr.Output(d, true, out expr);
                        BuildinFilter = Expression.Lambda<Func<Communication, bool>>(func, d);
                        BuildinFilter0 = BuildinFilter.Compile();
                    }
                    else
                    {
                        ParameterExpression d = BuildinFilter.Parameters[0];
                        Expression func = pexpr.Output(d, true, out expr);  // only one parameter is needed
                        
                        // The existing body comes first, so earlier global conditions are checked
                        // before the newly added one.
                        BinaryExpression body = Expression.AndAlso(BuildinFilter.Body, func);
                        BuildinFilter = Expression.Lambda<Func<Communication, bool>>(body, d);
                        BuildinFilter0 = BuildinFilter.Compile();
                    }
                    // Returns the text form written by Output for the filter just added, not for
                    // the accumulated filter.
                    return expr;
                }
            }
            /// <summary>
            /// Drops one cached predicate; the next InitQuery for that node compiles it again.
            /// </summary>
            public void RemoveFilter(IExpressionNode key)
            {
                lock (Predicates) Predicates.Remove(key);
            }

            /// <summary>
            /// Builds the SQL counterpart of GenQuery. ORDER BY comes from the sorter and the
            /// tie-break keys, and WHERE text combines the page predicate, the current filter and
            /// the call context's Communication filter. Joins required by reference sorts collect
            /// in joins. Returns null with suc false when the page predicate fails.
            /// </summary>
            public SqlQueryExpr RepoSqlQuery(CallContext cntx, CommunicationRepoBase repo, IRepoSpecs rspecs, Communication lastItem, out bool suc, out SetRefTree joins)
            {
                // Reference providers hold key tokens only. Their names are derived once and
                // stored in _keys for later calls.
                if (_keys == null && _skeys != null)
                {
                    List<string> ll = new List<string>();
                    foreach (SortToken t in _skeys)
                        ll.Add(t.Name);
                    _keys = ll.ToArray();
                }
                suc = true;
                SqlQueryExpr query = new SqlQueryExpr();
                joins = new SetRefTree();
                // The sorter writes its own column term, or its join, first, so it leads the ORDER
                // BY.
                Sorter.ToSql(cntx, rspecs, query, joins);
                // For a scalar provider the keys are [ID], so this adds ID as the tie-breaker.
                if (_keys != null && _keys.Length > 0)
                {
                    // Only ThenBys whose names appear in the keys become tie-breakers.
                    IEnumerable<SortToken> ll = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] forwardPath = Sorter.ForwardPath;
                    foreach (SortToken tk in ll)
                    {
                        // Keys reached through a reference are skipped, and so is any key already
                        // on the forward path, since that column is already ordered.
                        if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
                            continue;
                        bool ignore = false;
                        foreach (SortToken e in forwardPath)
                        {
                            if (e.Name == tk.Name)
                            {
                                ignore = true;  // latest sorting is on this node.
                                break;
                            }
                        }
                        if (!ignore)
                        {
                            // Tie-breakers take the lead's direction, so the combined order runs
                            // one way.
                            tk.CurrDir = Sorter.CurrDir;
                            tk.ToSql(cntx, rspecs, query, joins);
                        }
                    }
                }
                Expression<Func<Communication, bool>> pred = null;
                Func<Communication, bool> pred0 = null;

                // Uses the filter's own parameter when a filter exists, else the one parameter
                // kept on this instance, matching what GenSeqPredicates cached against.
                ParameterExpression
                    p = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(Communication), "d")) : curr_lambda_para) : _currFilter.Parameters[0];

                // Builds or reuses the page predicate. Its node is what gets rendered as SQL
                // below.
                IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                // WHERE composition, with page predicate S, filter F and context filter C. All
                // three give "( S ) And ( F ) And ( C )", S and C give "( S ) And ( C )", and F
                // and C give "( F ) And ( C )". A single part stands alone.
                if (seqexpr != null)
                {
                    string expr;
                    seqexpr.ToSql(cntx, rspecs, query, joins, lastItem, false, out expr);
                    // The filter is rendered into a separate query so its text can be wrapped in
                    // parentheses before being appended.
                    if (CurrFilterExpr != null)
                    {
                        SqlQueryExpr query1 = new SqlQueryExpr();
                        CurrFilterExpr.ToSql(cntx, rspecs, query1, joins, lastItem, false, out expr);
                        query.FilterExpr.Insert(0, "( ");
                        query.FilterExpr.Append(" ) And ( " + query1.FilterExpr + " )");
                    }

                    // The context filter is used only when it is an IExpressionNode; any other
                    // value is ignored.
                    IExpressionNode svrexpr1 = cntx.ContextFilterExpr("Communication") as IExpressionNode;
                    if (cntx.ContextFilterExpr("Communication") != null && cntx.ContextFilterExpr("Communication") is IExpressionNode)
                    {

                        SqlQueryExpr query1 = new SqlQueryExpr();
                        svrexpr1.ToSql(cntx, rspecs, query1, joins, lastItem, false, out expr);
                        // S and F are already wrapped, so C is only appended. Otherwise S is
                        // wrapped now.
                        if (CurrFilterExpr != null)
                            query.FilterExpr.Append(" And ( " + query1.FilterExpr + " )");
                        else
                        {
                            query.FilterExpr.Insert(0, "( ");
                            query.FilterExpr.Append(" ) And ( " + query1.FilterExpr + " )");
                        }
                    }
                }
                else if (CurrFilterExpr != null)
                {
                    // No page predicate, so the filter text starts the WHERE clause.
                    string expr;
                    CurrFilterExpr.ToSql(cntx, rspecs, query, joins, lastItem, false, out expr);
                    if (cntx.ContextFilterExpr("Communication") != null && cntx.ContextFilterExpr("Communication") is IExpressionNode)
                    {

                        SqlQueryExpr query1 = new SqlQueryExpr();
                        IExpressionNode svrexpr1 = cntx.ContextFilterExpr("Communication") as IExpressionNode;
                        svrexpr1.ToSql(cntx, rspecs, query1, joins, lastItem, false, out expr);
                        query.FilterExpr.Insert(0, "( ");
                        query.FilterExpr.Append(" ) And ( " + query1.FilterExpr + " )");
                    }
                }
                else if (cntx.ContextFilterExpr("Communication") != null && cntx.ContextFilterExpr("Communication") is IExpressionNode)
                {
                    // Only the context filter applies, written directly without parentheses.
                    IExpressionNode svrexpr1 = cntx.ContextFilterExpr("Communication") as IExpressionNode;
                    string expr;
                    svrexpr1.ToSql(cntx, rspecs, query, joins, lastItem, false, out expr);
                }



                // ORDER BY, WHERE and joins are all in query and joins. Executing them is left to
                // the caller.
                return query;
            }

        }
        /// <summary>
        /// Provider whose primary order is the ID column. GetSortOptions gives it an empty key
        /// list, so its tie-break step adds nothing.
        /// </summary>
        public class QueryFromID : CommunicationRepoBase.QueryProvider
        {
            public QueryFromID(string[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                // The copy shares p and the key array with this provider.
                return new QueryFromID(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Orders Source by ID, then adds the selected ThenBy chain, the tie-break keys, and
            /// the filter and page predicates. An IQueryable source gets expression-based operators
            /// that its query provider can translate; other sources get delegates. Returns null
            /// with suc false when any step fails.
            /// </summary>
            public override IEnumerable<Communication> GenQuery(CallContext cntx, Communication lastItem, out bool suc)
            {
                IEnumerable<Communication> results;
                suc = true;
                if (Sorter.Ascending)
                {

                    // Testing for IQueryable first keeps a queryable source queryable instead of
                    // falling back to in-memory LINQ.
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderBy(d => d.ID);
                    else 
                        results = Source.OrderBy(d => d.ID);
                }
                else
                {
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderByDescending(d => d.ID);
                    else
                        results = Source.OrderByDescending(d => d.ID);
                }
                // The token chosen after the lead, if any, appends its ordering and then the rest
                // of its own chain.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref results, out suc);
                    if (!suc) 
                        return null;
                }
                // Same tie-break rule as in RepoSqlQuery, applied to the LINQ sequence instead of
                // SQL text.
                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> ll = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] forwardPath = Sorter.ForwardPath;
                    foreach (SortToken tk in ll)
                    {
                        if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
                            continue;
                        bool ignore = false;
                        foreach (SortToken e in forwardPath)
                        {
                            if (e.Name == tk.Name)
                            {
                                ignore = true;  // latest sorting is on this node.
                                break;
                            }
                        }
                        if (!ignore)
                        {
                            // The key takes the lead's direction before appending, so the
                            // tie-breaker runs the same way.
                            tk.CurrDir = Sorter.CurrDir;
                            SortNode next;
                            tk.Node.Append(ref results, Sorter.Ascending, out next, out suc);
                            if (!suc) 
                                return null;
                        }
                    }
                }
                Expression<Func<Communication, bool>> pred = null;
                Func<Communication, bool> pred0 = null;
                Func<Communication, bool> f = null;

                // The filter's parameter is used when there is one, so the page predicate and the
                // filter body refer to the same parameter and can be ANDed.
                ParameterExpression
                    p = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(Communication), "d")) : curr_lambda_para) : _currFilter.Parameters[0];

                // The page predicate comes back in both forms; the node it returns is not needed
                // here.
                IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                // With both predicates, the expression form ANDs their bodies over p, and f ANDs
                // the compiled delegates for in-memory use. With only the filter, the filter is
                // used directly.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Communication, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        f = (d => pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // No predicate at all means the ordered sequence is returned unfiltered. In-memory
                // sources use f when both predicates exist, else pred0.
                if (pred != null)
                {
                    if (results is IQueryable<Communication>)
                        results = (results as IQueryable<Communication>).Where(pred);
                    else
                        results = results.Where(f != null ? f : pred0);
                }

                return results;
            }
        }
        /// <summary>
        /// Provider whose primary order is AddressInfo. Its key name ID makes items with equal
        /// AddressInfo follow ID order unless ID is already on the forward path.
        /// </summary>
        public class QueryFromAddressInfo : CommunicationRepoBase.QueryProvider
        {
            public QueryFromAddressInfo(string[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromAddressInfo(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Same pipeline as QueryFromID.GenQuery, with AddressInfo as the first ordering.
            /// </summary>
            public override IEnumerable<Communication> GenQuery(CallContext cntx, Communication lastItem, out bool suc)
            {
                IEnumerable<Communication> results;
                suc = true;
                if (Sorter.Ascending)
                {

                    // The queryable check keeps translation possible for database-backed sources;
                    // in-memory sources order by the property through a delegate.
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderBy(d => d.AddressInfo);
                    else 
                        results = Source.OrderBy(d => d.AddressInfo);
                }
                else
                {
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderByDescending(d => d.AddressInfo);
                    else
                        results = Source.OrderByDescending(d => d.AddressInfo);
                }
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref results, out suc);
                    if (!suc) 
                        return null;
                }
                // The ID tie-breaker is what makes the page predicate unambiguous when many items
                // share an AddressInfo value.
                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> ll = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] forwardPath = Sorter.ForwardPath;
                    foreach (SortToken tk in ll)
                    {
                        if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
                            continue;
                        bool ignore = false;
                        foreach (SortToken e in forwardPath)
                        {
                            if (e.Name == tk.Name)
                            {
                                ignore = true;  // latest sorting is on this node.
                                break;
                            }
                        }
                        if (!ignore)
                        {
                            tk.CurrDir = Sorter.CurrDir;
                            SortNode next;
                            tk.Node.Append(ref results, Sorter.Ascending, out next, out suc);
                            if (!suc) 
                                return null;
                        }
                    }
                }
                Expression<Func<Communication, bool>> pred = null;
                Func<Communication, bool> pred0 = null;
                Func<Communication, bool> f = null;

                // Parameter choice matches RepoSqlQuery, so cached page predicates line up with
                // the filter body.
                ParameterExpression
                    p = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(Communication), "d")) : curr_lambda_para) : _currFilter.Parameters[0];

                IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                // The filter is ANDed with the page predicate when both exist; otherwise whichever
                // exists is used.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Communication, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        f = (d => pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                {
                    if (results is IQueryable<Communication>)
                        results = (results as IQueryable<Communication>).Where(pred);
                    else
                        results = results.Where(f != null ? f : pred0);
                }

                return results;
            }
        }
        /// <summary>
        /// Provider whose primary order is ApplicationID, with ID as the tie-break key name.
        /// </summary>
        public class QueryFromApplicationID : CommunicationRepoBase.QueryProvider
        {
            public QueryFromApplicationID(string[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromApplicationID(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Same pipeline as QueryFromID.GenQuery, with ApplicationID as the first ordering.
            /// </summary>
            public override IEnumerable<Communication> GenQuery(CallContext cntx, Communication lastItem, out bool suc)
            {
                IEnumerable<Communication> results;
                suc = true;
                if (Sorter.Ascending)
                {

                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderBy(d => d.ApplicationID);
                    else 
                        results = Source.OrderBy(d => d.ApplicationID);
                }
                else
                {
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderByDescending(d => d.ApplicationID);
                    else
                        results = Source.OrderByDescending(d => d.ApplicationID);
                }
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref results, out suc);
                    if (!suc) 
                        return null;
                }
                // Adds ID after ApplicationID unless the forward path already orders by ID.
                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> ll = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] forwardPath = Sorter.ForwardPath;
                    foreach (SortToken tk in ll)
                    {
                        if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
                            continue;
                        bool ignore = false;
                        foreach (SortToken e in forwardPath)
                        {
                            if (e.Name == tk.Name)
                            {
                                ignore = true;  // latest sorting is on this node.
                                break;
                            }
                        }
                        if (!ignore)
                        {
                            tk.CurrDir = Sorter.CurrDir;
                            SortNode next;
                            tk.Node.Append(ref results, Sorter.Ascending, out next, out suc);
                            if (!suc) 
                                return null;
                        }
                    }
                }
                Expression<Func<Communication, bool>> pred = null;
                Func<Communication, bool> pred0 = null;
                Func<Communication, bool> f = null;

                // Parameter for the page predicate, shared with the filter when a filter exists.
                ParameterExpression
                    p = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(Communication), "d")) : curr_lambda_para) : _currFilter.Parameters[0];

                IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                // Combines the page predicate and the filter in the same way as the other
                // providers.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Communication, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        f = (d => pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                {
                    if (results is IQueryable<Communication>)
                        results = (results as IQueryable<Communication>).Where(pred);
                    else
                        results = results.Where(f != null ? f : pred0);
                }

                return results;
            }
        }
        /// <summary>
        /// Provider whose primary order is TypeID, with ID as the tie-break key name.
        /// </summary>
        public class QueryFromTypeID : CommunicationRepoBase.QueryProvider
        {
            public QueryFromTypeID(string[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromTypeID(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Same pipeline as QueryFromID.GenQuery, with TypeID as the first ordering.
            /// </summary>
            public override IEnumerable<Communication> GenQuery(CallContext cntx, Communication lastItem, out bool suc)
            {
                IEnumerable<Communication> results;
                suc = true;
                if (Sorter.Ascending)
                {

                    // TypeID is ordered through the property lambda here, while TypeIDSort builds
                    // an int selector for chained steps.
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderBy(d => d.TypeID);
                    else 
                        results = Source.OrderBy(d => d.TypeID);
                }
                else
                {
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderByDescending(d => d.TypeID);
                    else
                        results = Source.OrderByDescending(d => d.TypeID);
                }
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref results, out suc);
                    if (!suc) 
                        return null;
                }
                // Adds ID after TypeID unless the forward path already orders by ID.
                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> ll = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] forwardPath = Sorter.ForwardPath;
                    foreach (SortToken tk in ll)
                    {
                        if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
                            continue;
                        bool ignore = false;
                        foreach (SortToken e in forwardPath)
                        {
                            if (e.Name == tk.Name)
                            {
                                ignore = true;  // latest sorting is on this node.
                                break;
                            }
                        }
                        if (!ignore)
                        {
                            tk.CurrDir = Sorter.CurrDir;
                            SortNode next;
                            tk.Node.Append(ref results, Sorter.Ascending, out next, out suc);
                            if (!suc) 
                                return null;
                        }
                    }
                }
                Expression<Func<Communication, bool>> pred = null;
                Func<Communication, bool> pred0 = null;
                Func<Communication, bool> f = null;

                // Parameter for the page predicate, shared with the filter when a filter exists.
                ParameterExpression
                    p = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(Communication), "d")) : curr_lambda_para) : _currFilter.Parameters[0];

                IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Communication, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        f = (d => pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                {
                    if (results is IQueryable<Communication>)
                        results = (results as IQueryable<Communication>).Where(pred);
                    else
                        results = results.Where(f != null ? f : pred0);
                }

                return results;
            }
        }
        /// <summary>
        /// Provider whose primary order is UserID, with ID as the tie-break key name.
        /// </summary>
        public class QueryFromUserID : CommunicationRepoBase.QueryProvider
        {
            public QueryFromUserID(string[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromUserID(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Same pipeline as QueryFromID.GenQuery, with UserID as the first ordering.
            /// </summary>
            public override IEnumerable<Communication> GenQuery(CallContext cntx, Communication lastItem, out bool suc)
            {
                IEnumerable<Communication> results;
                suc = true;
                if (Sorter.Ascending)
                {

                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderBy(d => d.UserID);
                    else 
                        results = Source.OrderBy(d => d.UserID);
                }
                else
                {
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).OrderByDescending(d => d.UserID);
                    else
                        results = Source.OrderByDescending(d => d.UserID);
                }
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref results, out suc);
                    if (!suc) 
                        return null;
                }
                // Adds ID after UserID unless the forward path already orders by ID.
                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> ll = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] forwardPath = Sorter.ForwardPath;
                    foreach (SortToken tk in ll)
                    {
                        if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
                            continue;
                        bool ignore = false;
                        foreach (SortToken e in forwardPath)
                        {
                            if (e.Name == tk.Name)
                            {
                                ignore = true;  // latest sorting is on this node.
                                break;
                            }
                        }
                        if (!ignore)
                        {
                            tk.CurrDir = Sorter.CurrDir;
                            SortNode next;
                            tk.Node.Append(ref results, Sorter.Ascending, out next, out suc);
                            if (!suc) 
                                return null;
                        }
                    }
                }
                Expression<Func<Communication, bool>> pred = null;
                Func<Communication, bool> pred0 = null;
                Func<Communication, bool> f = null;

                // Parameter for the page predicate, shared with the filter when a filter exists.
                ParameterExpression
                    p = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(Communication), "d")) : curr_lambda_para) : _currFilter.Parameters[0];

                IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Communication, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        f = (d => pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // The final Where is applied after all orderings, leaving the order intact.
                if (pred != null)
                {
                    if (results is IQueryable<Communication>)
                        results = (results as IQueryable<Communication>).Where(pred);
                    else
                        results = results.Where(f != null ? f : pred0);
                }

                return results;
            }
        }

        /// <summary>
        /// Provider whose primary order runs through Application_Ref into a column of the
        /// referenced entity. Its keys are the ID sort tokens from GetSortOptions, used as
        /// tie-breakers after the nested column.
        /// </summary>
        public class QueryFromApplication_Ref : CommunicationRepoBase.QueryProvider
        {
            /// <summary>
            /// Names the referenced Application_ set, while ParentSetTypeID stays the Communication
            /// set the query returns.
            /// </summary>
            public override string SetTypeID
            {
                get { return "Application_SetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "CommunicationSetDS"; }  // is the same as the model type
            }
            /// <summary>
            /// Stores tokens, not names. Names are derived from them in GenQuery and RepoSqlQuery.
            /// </summary>
            public QueryFromApplication_Ref(SortToken[] keys)
            {
                _skeys = keys;
            }
            /// <summary>
            /// The copy shares p and the key token array.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromApplication_Ref(_skeys) { p = p, _skeys = _skeys };
            }

            /// <summary>
            /// Orders by the column chosen inside the referenced entity, then by the ID keys, then
            /// filters and applies the page predicate.
            /// </summary>
            public override IEnumerable<Communication> GenQuery(CallContext cntx, Communication lastItem, out bool suc)
            {
                IEnumerable<Communication> results;
                suc = true;
                if (Sorter.Ascending)
                {

                    // Select(d => d) yields an unordered sequence of the same items, so the first
                    // Append below starts with OrderBy rather than ThenBy. Both branches do this,
                    // and the direction reaches Append as Sorter.Ascending.
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).Select(d => d);
                    else 
                        results = Source.Select(d => d);
                }
                else
                {
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).Select(d => d);
                    else
                        results = Source.Select(d => d);
                }
                SortNode sn;
                // The reference node builds the navigation expression and appends the nested
                // column's ordering. sn returns that nested node.
                Sorter.Node.Append(ref results, Sorter.Ascending, out sn, out suc);
                if (!suc)
                    return null;
                // A column selected after the nested one continues the chain.
                if (sn != null && sn.CurrThenBy != null)
                {
                    sn.CurrThenBy.UpdateQuery(ref results, out suc);
                    if (!suc)
                        return null;
                }
                if (_skeys != null && _skeys.Length > 0)
                {
                    // Each key token appends an ID ordering in the lead's direction.
                    // GetSortOptions supplies two ID tokens here, so two ID steps are added.
                    foreach (SortToken tk in _skeys)
                    {
                        tk.Node.Append(ref results, Sorter.Ascending, out sn, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<Communication, bool>> pred = null;
                Func<Communication, bool> pred0 = null;
                Func<Communication, bool> f = null;

                ParameterExpression
                    p = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(Communication), "d")) : curr_lambda_para) : _currFilter.Parameters[0];
                // The page predicate compares on the key names. A null _skeys adds no key names,
                // as the sort step above tolerates a null key array.
                List<string> l = new List<string>();
                if (_skeys != null)
                foreach (SortToken tk in _skeys)
                    l.Add(tk.Name);
                // The page predicate compares on the key names gathered above, two IDs for the
                // default keys.
                IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, l.ToArray(), p, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                // The filter is combined with the page predicate just as in the scalar providers.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Communication, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        f = (d => pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                {
                    if (results is IQueryable<Communication>)
                        results = (results as IQueryable<Communication>).Where(pred);
                    else
                        results = results.Where(f != null ? f : pred0);
                }

                return results;
            }
        }

        /// <summary>
        /// Provider whose primary order runs through CommunicationTypeRef into a column of the
        /// referenced entity, with the ID sort tokens as tie-breakers.
        /// </summary>
        public class QueryFromCommunicationTypeRef : CommunicationRepoBase.QueryProvider
        {
            /// <summary>
            /// Names the referenced CommunicationType set; the parent stays the Communication set.
            /// </summary>
            public override string SetTypeID
            {
                get { return "CommunicationTypeSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "CommunicationSetDS"; }  // is the same as the model type
            }
            /// <summary>
            /// Stores key tokens; names are derived from them when needed.
            /// </summary>
            public QueryFromCommunicationTypeRef(SortToken[] keys)
            {
                _skeys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromCommunicationTypeRef(_skeys) { p = p, _skeys = _skeys };
            }

            /// <summary>
            /// Same pipeline as QueryFromApplication_Ref.GenQuery, following CommunicationTypeRef
            /// instead.
            /// </summary>
            public override IEnumerable<Communication> GenQuery(CallContext cntx, Communication lastItem, out bool suc)
            {
                IEnumerable<Communication> results;
                suc = true;
                if (Sorter.Ascending)
                {

                    // The identity Select drops any earlier ordering, so the nested sort starts
                    // with OrderBy.
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).Select(d => d);
                    else 
                        results = Source.Select(d => d);
                }
                else
                {
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).Select(d => d);
                    else
                        results = Source.Select(d => d);
                }
                SortNode sn;
                // The reference node appends the ordering of the column chosen in the
                // CommunicationType options.
                Sorter.Node.Append(ref results, Sorter.Ascending, out sn, out suc);
                if (!suc)
                    return null;
                if (sn != null && sn.CurrThenBy != null)
                {
                    sn.CurrThenBy.UpdateQuery(ref results, out suc);
                    if (!suc)
                        return null;
                }
                // ID keys are appended after the nested column as tie-breakers.
                if (_skeys != null && _skeys.Length > 0)
                {
                    foreach (SortToken tk in _skeys)
                    {
                        tk.Node.Append(ref results, Sorter.Ascending, out sn, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<Communication, bool>> pred = null;
                Func<Communication, bool> pred0 = null;
                Func<Communication, bool> f = null;

                ParameterExpression
                    p = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(Communication), "d")) : curr_lambda_para) : _currFilter.Parameters[0];
                // Key names for the page predicate. A null _skeys yields an empty name array.
                List<string> l = new List<string>();
                if (_skeys != null)
                foreach (SortToken tk in _skeys)
                    l.Add(tk.Name);
                IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, l.ToArray(), p, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Communication, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        f = (d => pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                {
                    if (results is IQueryable<Communication>)
                        results = (results as IQueryable<Communication>).Where(pred);
                    else
                        results = results.Where(f != null ? f : pred0);
                }

                return results;
            }
        }

        /// <summary>
        /// Provider whose primary order runs through UserRef into a column of the referenced user
        /// entity, with the ID sort tokens as tie-breakers.
        /// </summary>
        public class QueryFromUserRef : CommunicationRepoBase.QueryProvider
        {
            /// <summary>
            /// Names the referenced User set; the parent stays the Communication set.
            /// </summary>
            public override string SetTypeID
            {
                get { return "UserSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "CommunicationSetDS"; }  // is the same as the model type
            }
            /// <summary>
            /// Stores key tokens; names are derived from them when needed.
            /// </summary>
            public QueryFromUserRef(SortToken[] keys)
            {
                _skeys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromUserRef(_skeys) { p = p, _skeys = _skeys };
            }

            /// <summary>
            /// Same pipeline as QueryFromApplication_Ref.GenQuery, following UserRef instead.
            /// </summary>
            public override IEnumerable<Communication> GenQuery(CallContext cntx, Communication lastItem, out bool suc)
            {
                IEnumerable<Communication> results;
                suc = true;
                if (Sorter.Ascending)
                {

                    // The identity Select drops any earlier ordering, so the nested sort starts
                    // with OrderBy.
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).Select(d => d);
                    else 
                        results = Source.Select(d => d);
                }
                else
                {
                    if (Source is IQueryable<Communication>)
                        results = (Source as IQueryable<Communication>).Select(d => d);
                    else
                        results = Source.Select(d => d);
                }
                SortNode sn;
                // The reference node appends the ordering of the column chosen in the User
                // options.
                Sorter.Node.Append(ref results, Sorter.Ascending, out sn, out suc);
                if (!suc)
                    return null;
                if (sn != null && sn.CurrThenBy != null)
                {
                    sn.CurrThenBy.UpdateQuery(ref results, out suc);
                    if (!suc)
                        return null;
                }
                // ID keys are appended after the nested column as tie-breakers.
                if (_skeys != null && _skeys.Length > 0)
                {
                    foreach (SortToken tk in _skeys)
                    {
                        tk.Node.Append(ref results, Sorter.Ascending, out sn, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<Communication, bool>> pred = null;
                Func<Communication, bool> pred0 = null;
                Func<Communication, bool> f = null;

                ParameterExpression
                    p = _currFilter == null ? (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(Communication), "d")) : curr_lambda_para) : _currFilter.Parameters[0];
                List<string> l = new List<string>();
                if (_skeys != null)
                foreach (SortToken tk in _skeys)
                    l.Add(tk.Name);
                // Page predicate over the key names gathered just above.
                IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, l.ToArray(), p, out pred, out pred0, out suc);
                if (!suc)
                    return null;

                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Communication, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        f = (d => pred0(d) && _currFilter0(d));
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                {
                    if (results is IQueryable<Communication>)
                        results = (results as IQueryable<Communication>).Where(pred);
                    else
                        results = results.Where(f != null ? f : pred0);
                }

                return results;
            }
        }
        #region SortTokens
        /// <summary>
        /// Ordering step on the ID column, used at the root and as a ThenBy of the other
        /// Communication columns. It ends a chain: its Next getter returns null, and its setter
        /// ignores values.
        /// </summary>
        public class IDSort : SortNode
        {
            public IDSort() 
            { }
            /// <summary>
            /// Three-argument form used by GetSortOptions. It leaves IsBool unset.
            /// </summary>
            public IDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
                
            }
            /// <summary>
            /// Four-argument form used in the loadOptions lists. It also sets IsBool.
            /// </summary>
            public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
                
            }
            /// <summary>
            /// Creates a bare node of the same kind, without the flags set by the parameterized
            /// constructors.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new CommunicationRepoBase.IDSort();
            }
            public override string Name
            {
                get
                {
                    return "ID";
                }
            }
            public override string Property
            {
                get
                {
                    return "ID";
                }
            }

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
            /// Appends this column's ordering, then lets the selected next column append its own
            /// chain while every step succeeds.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                // Append sets next to this node, so the chain continues with this column's
                // selected ThenBy.
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);  // no need to output next
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Uses Asc when given, else the node's own direction. The key selector reads ID from
            /// the lambda parameter, or from Provider.Accessor when a reference sort has set one,
            /// so the same node can sort by a column of a referenced entity. Type tests then choose
            /// ThenBy on an existing order or OrderBy on a new one, in expression or delegate form.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                Expression<Func<T, string>> exp;

                // Reuses the provider's parameter when set, so the selector uses the same
                // parameter as the accessor expression built by a reference sort.
                ParameterExpression d = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);

                if (Provider.Accessor == null)  // non entityAccess mode
                {
                    MemberExpression me = Expression.PropertyOrField(d, "ID");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, string>>;
                }
                else  // EA mode
                {
                    MemberExpression me = Expression.PropertyOrField(Provider.Accessor, "ID");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, string>>;
                }

                Func<T, string> kpf = exp.Compile();
                // IOrderedQueryable is tested before IQueryable, and IOrderedEnumerable before
                // plain IEnumerable, because the ordered types also match the broader tests.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, string>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, string>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, string>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, string>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, string>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, string>(kpf);
                }
                else
                {
                    // A plain in-memory sequence starts a new order using the compiled selector.
                    if (asc)
                        Enum = Enum.OrderBy<T, string>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, string>(kpf);
                }
            }

            /// <summary>
            /// Called by a reference sort with the lambda parameter p and the navigation expression
            /// cac, for instance d.Application_Ref. The key becomes cac.ID, and p is stored on the
            /// provider for later steps.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                Provider.p = p;
                // The selector is built over p, not over a new parameter, so it stays valid inside
                // the outer query.
                Expression<Func<T, string>> exp = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), p) as Expression<Func<T, string>>;
                Func<T, string> kpf = exp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, string>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, string>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, string>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, string>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, string>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, string>(kpf);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy<T, string>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, string>(kpf);
                }
            }

            /// <summary>
            /// Appends the ORDER BY term, separated by a comma from earlier terms. Before any
            /// reference join it names the Communications table in the mapped dbo schema, quoted
            /// with rspecs' identifier delimiters. After a reference sort has set PathAppended, it
            /// uses CurrentPath, the join alias that sort wrote. Direction comes from Ascending.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "");
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "Communications" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// The ThenBys of ID are the other four Communication columns and the three reference
            /// sorts. Below the top of a chain they are marked as such, and a current-table node
            /// found among the previous node's ThenBys is carried along too.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> ll = new List<SortNode>(new SortNode[4] { 
					new AddressInfoSort(false, false, false, false), 
					new ApplicationIDSort(false, false, false, false), 
					new TypeIDSort(false, false, false, false), 
					new UserIDSort(false, false, false, false),  });
                ll.AddRange(new SortNode[3] { 
					new Application_RefSort(false, false, false), 
					new CommunicationTypeRefSort(false, false, false), 
					new UserRefSort(false, false, false),  });
                // Off the top chain, every option inherits that state, so nodes reached through a
                // reference never act as a root.
                if (!IsTopChain)
                {
                    foreach (SortNode node in ll)
                    {
                        node.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (SortNode k in PrevBy.ThenBys)  // to check whether the parents contain a CurrTableSortBase node
                        {
                            if (k is CurrTableSortBase)
                            {
                                ll.Add(k);  // current table key
                                break;
                            }
                        }
                    }
                }
                // The options are stored once here, and ThenBys reads them from _thenBys.
                _thenBys = ll.ToArray();
            }
        }
        /// <summary>
        /// Ordering step on the AddressInfo column, read as a string. Like IDSort, it ends a chain
        /// and offers the remaining columns and references as ThenBys.
        /// </summary>
        public class AddressInfoSort : SortNode
        {
            public AddressInfoSort() 
            { }
            public AddressInfoSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
                
            }
            public AddressInfoSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
                
            }
            public override SortNode CreateNode()
            {
                return new CommunicationRepoBase.AddressInfoSort();
            }
            public override string Name
            {
                get
                {
                    return "AddressInfo";
                }
            }
            public override string Property
            {
                get
                {
                    return "AddressInfo";
                }
            }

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
            /// Appends AddressInfo ordering, then the selected next column's chain while
            /// successful.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);  // no need to output next
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Builds an AddressInfo selector on the parameter or accessor and picks OrderBy or
            /// ThenBy, in expression or delegate form, by the sequence's type.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                Expression<Func<T, string>> exp;

                ParameterExpression d = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);

                if (Provider.Accessor == null)  // non entityAccess mode
                {
                    MemberExpression me = Expression.PropertyOrField(d, "AddressInfo");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, string>>;
                }
                else  // EA mode
                {
                    MemberExpression me = Expression.PropertyOrField(Provider.Accessor, "AddressInfo");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, string>>;
                }

                // Both forms are built. The expression serves queryable sources and the delegate
                // serves in-memory ones.
                Func<T, string> kpf = exp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, string>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, string>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, string>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, string>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, string>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, string>(kpf);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy<T, string>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, string>(kpf);
                }
            }

            /// <summary>
            /// Nested form used by reference sorts: the key is cac.AddressInfo over the outer
            /// parameter p.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                Provider.p = p;
                Expression<Func<T, string>> exp = Expression.Lambda(Expression.PropertyOrField(cac, "AddressInfo"), p) as Expression<Func<T, string>>;
                Func<T, string> kpf = exp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, string>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, string>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, string>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, string>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, string>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, string>(kpf);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy<T, string>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, string>(kpf);
                }
            }

            /// <summary>
            /// ORDER BY term for AddressInfo, using the table name before any join or the join
            /// alias after one.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "");
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "Communications" + rspecs._erq + "." + rspecs._elq + "AddressInfo" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "AddressInfo" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Options after AddressInfo are ID, ApplicationID, TypeID, UserID and the three
            /// reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> ll = new List<SortNode>(new SortNode[4] { 
					new IDSort(false, false, false, false), 
					new ApplicationIDSort(false, false, false, false), 
					new TypeIDSort(false, false, false, false), 
					new UserIDSort(false, false, false, false),  });
                ll.AddRange(new SortNode[3] { 
					new Application_RefSort(false, false, false), 
					new CommunicationTypeRefSort(false, false, false), 
					new UserRefSort(false, false, false),  });
                if (!IsTopChain)
                {
                    foreach (SortNode node in ll)
                    {
                        node.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (SortNode k in PrevBy.ThenBys)  // to check whether the parents contain a CurrTableSortBase node
                        {
                            if (k is CurrTableSortBase)
                            {
                                ll.Add(k);  // current table key
                                break;
                            }
                        }
                    }
                }
                _thenBys = ll.ToArray();
            }
        }
        /// <summary>
        /// Ordering step on the ApplicationID column, read as a string. It ends a chain like the
        /// other scalar sorts.
        /// </summary>
        public class ApplicationIDSort : SortNode
        {
            public ApplicationIDSort() 
            { }
            public ApplicationIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
                
            }
            public ApplicationIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
                
            }
            public override SortNode CreateNode()
            {
                return new CommunicationRepoBase.ApplicationIDSort();
            }
            public override string Name
            {
                get
                {
                    return "ApplicationID";
                }
            }
            public override string Property
            {
                get
                {
                    return "ApplicationID";
                }
            }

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

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);  // no need to output next
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Builds an ApplicationID selector on the parameter or accessor and appends OrderBy or
            /// ThenBy according to the sequence's type.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                Expression<Func<T, string>> exp;

                ParameterExpression d = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);

                if (Provider.Accessor == null)  // non entityAccess mode
                {
                    MemberExpression me = Expression.PropertyOrField(d, "ApplicationID");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, string>>;
                }
                else  // EA mode
                {
                    MemberExpression me = Expression.PropertyOrField(Provider.Accessor, "ApplicationID");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, string>>;
                }

                Func<T, string> kpf = exp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, string>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, string>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, string>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, string>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, string>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, string>(kpf);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy<T, string>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, string>(kpf);
                }
            }

            /// <summary>
            /// Nested form: the key is cac.ApplicationID, evaluated through the reference the
            /// caller navigated.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                Provider.p = p;
                Expression<Func<T, string>> exp = Expression.Lambda(Expression.PropertyOrField(cac, "ApplicationID"), p) as Expression<Func<T, string>>;
                Func<T, string> kpf = exp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, string>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, string>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, string>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, string>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, string>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, string>(kpf);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy<T, string>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, string>(kpf);
                }
            }

            /// <summary>
            /// ORDER BY term for ApplicationID, qualified by the table or by the current join path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "");
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "Communications" + rspecs._erq + "." + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Options after ApplicationID are ID, AddressInfo, TypeID, UserID and the three
            /// reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> ll = new List<SortNode>(new SortNode[4] { 
					new IDSort(false, false, false, false), 
					new AddressInfoSort(false, false, false, false), 
					new TypeIDSort(false, false, false, false), 
					new UserIDSort(false, false, false, false),  });
                ll.AddRange(new SortNode[3] { 
					new Application_RefSort(false, false, false), 
					new CommunicationTypeRefSort(false, false, false), 
					new UserRefSort(false, false, false),  });
                if (!IsTopChain)
                {
                    foreach (SortNode node in ll)
                    {
                        node.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (SortNode k in PrevBy.ThenBys)  // to check whether the parents contain a CurrTableSortBase node
                        {
                            if (k is CurrTableSortBase)
                            {
                                ll.Add(k);  // current table key
                                break;
                            }
                        }
                    }
                }
                _thenBys = ll.ToArray();
            }
        }
        /// <summary>
        /// Ordering step on the TypeID column. Unlike the other scalar sorts, its key is an int.
        /// </summary>
        public class TypeIDSort : SortNode
        {
            public TypeIDSort() 
            { }
            public TypeIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
                
            }
            public TypeIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
                
            }
            public override SortNode CreateNode()
            {
                return new CommunicationRepoBase.TypeIDSort();
            }
            public override string Name
            {
                get
                {
                    return "TypeID";
                }
            }
            public override string Property
            {
                get
                {
                    return "TypeID";
                }
            }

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

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);  // no need to output next
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Builds an int selector for TypeID; the ordering calls use int as the key type.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                // The selector is cast to an int-keyed lambda, matching the int TypeID column.
                Expression<Func<T, int>> exp;

                ParameterExpression d = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);

                if (Provider.Accessor == null)  // non entityAccess mode
                {
                    MemberExpression me = Expression.PropertyOrField(d, "TypeID");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, int>>;
                }
                else  // EA mode
                {
                    MemberExpression me = Expression.PropertyOrField(Provider.Accessor, "TypeID");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, int>>;
                }

                // The compiled int selector serves in-memory sequences.
                Func<T, int> kpf = exp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, int>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, int>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, int>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, int>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, int>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, int>(kpf);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy<T, int>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, int>(kpf);
                }
            }

            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                Provider.p = p;
                // Nested form: the key is cac.TypeID as an int, over the outer parameter p.
                Expression<Func<T, int>> exp = Expression.Lambda(Expression.PropertyOrField(cac, "TypeID"), p) as Expression<Func<T, int>>;
                Func<T, int> kpf = exp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, int>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, int>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, int>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, int>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, int>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, int>(kpf);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy<T, int>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, int>(kpf);
                }
            }

            /// <summary>
            /// ORDER BY term for TypeID, qualified by the table or by the current join path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "");
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "Communications" + rspecs._erq + "." + rspecs._elq + "TypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "TypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Options after TypeID are ID, AddressInfo, ApplicationID, UserID and the three
            /// reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> ll = new List<SortNode>(new SortNode[4] { 
					new IDSort(false, false, false, false), 
					new AddressInfoSort(false, false, false, false), 
					new ApplicationIDSort(false, false, false, false), 
					new UserIDSort(false, false, false, false),  });
                ll.AddRange(new SortNode[3] { 
					new Application_RefSort(false, false, false), 
					new CommunicationTypeRefSort(false, false, false), 
					new UserRefSort(false, false, false),  });
                if (!IsTopChain)
                {
                    foreach (SortNode node in ll)
                    {
                        node.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (SortNode k in PrevBy.ThenBys)  // to check whether the parents contain a CurrTableSortBase node
                        {
                            if (k is CurrTableSortBase)
                            {
                                ll.Add(k);  // current table key
                                break;
                            }
                        }
                    }
                }
                _thenBys = ll.ToArray();
            }
        }
        /// <summary>
        /// Ordering step on the UserID column, read as a string. It ends a chain like the other
        /// scalar sorts.
        /// </summary>
        public class UserIDSort : SortNode
        {
            public UserIDSort() 
            { }
            public UserIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
                
            }
            public UserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
                
            }
            public override SortNode CreateNode()
            {
                return new CommunicationRepoBase.UserIDSort();
            }
            public override string Name
            {
                get
                {
                    return "UserID";
                }
            }
            public override string Property
            {
                get
                {
                    return "UserID";
                }
            }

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

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);  // no need to output next
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Builds a UserID selector on the parameter or accessor and appends OrderBy or ThenBy
            /// according to the sequence's type.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                Expression<Func<T, string>> exp;

                ParameterExpression d = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);

                if (Provider.Accessor == null)  // non entityAccess mode
                {
                    MemberExpression me = Expression.PropertyOrField(d, "UserID");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, string>>;
                }
                else  // EA mode
                {
                    MemberExpression me = Expression.PropertyOrField(Provider.Accessor, "UserID");
                    exp = Expression.Lambda(me, d) as Expression<Func<T, string>>;
                }

                Func<T, string> kpf = exp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, string>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, string>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, string>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, string>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, string>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, string>(kpf);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy<T, string>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, string>(kpf);
                }
            }

            /// <summary>
            /// Nested form: the key is cac.UserID over the outer parameter p.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = (Asc.HasValue ? Asc.Value : Ascending);
                Provider.p = p;
                Expression<Func<T, string>> exp = Expression.Lambda(Expression.PropertyOrField(cac, "UserID"), p) as Expression<Func<T, string>>;
                Func<T, string> kpf = exp.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy<T, string>(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending<T, string>(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy<T, string>(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending<T, string>(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy<T, string>(kpf);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending<T, string>(kpf);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy<T, string>(kpf);
                    else
                        Enum = Enum.OrderByDescending<T, string>(kpf);
                }
            }

            /// <summary>
            /// ORDER BY term for UserID, qualified by the table or by the current join path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "");
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "Communications" + rspecs._erq + "." + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Options after UserID are ID, AddressInfo, ApplicationID, TypeID and the three
            /// reference sorts.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> ll = new List<SortNode>(new SortNode[4] { 
					new IDSort(false, false, false, false), 
					new AddressInfoSort(false, false, false, false), 
					new ApplicationIDSort(false, false, false, false), 
					new TypeIDSort(false, false, false, false),  });
                ll.AddRange(new SortNode[3] { 
					new Application_RefSort(false, false, false), 
					new CommunicationTypeRefSort(false, false, false), 
					new UserRefSort(false, false, false),  });
                if (!IsTopChain)
                {
                    foreach (SortNode node in ll)
                    {
                        node.IsTopChain = false;
                    }
                    if (PrevBy != null)
                    {
                        foreach (SortNode k in PrevBy.ThenBys)  // to check whether the parents contain a CurrTableSortBase node
                        {
                            if (k is CurrTableSortBase)
                            {
                                ll.Add(k);  // current table key
                                break;
                            }
                        }
                    }
                }
                _thenBys = ll.ToArray();
            }
        }

        /// <summary>
        /// Ordering step that follows Application_Ref into the Application_ entity and sorts by the
        /// column set as Next. Both constructors flag it as entity access and off the top chain.
        /// Without a Next node it adds no ordering.
        /// </summary>
        public class Application_RefSort : SortNode
        {
            public Application_RefSort()
            {
                IsEntityAccess = true;
                IsTopChain = false;
            }
            public Application_RefSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;
                IsTopChain = false;
            }
            /// <summary>
            /// Creates a bare node that still carries the entity-access and off-top-chain flags
            /// from the parameterless constructor.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new Application_RefSort();
            }
            /// <summary>
            /// Copies the set field in addition to what the base copy sets.
            /// </summary>
            public override SortNode CreateCopy()
            {
                Application_RefSort skey = base.CreateCopy() as Application_RefSort;
                skey.set = set;
                return skey;
            }
            protected Application_RepoBase set = null;

            public override string Name
            {
                get
                {
                    return "Application_Ref";
                }
            }
            public override string Property
            {
                get
                {
                    return "Application_Ref";
                }
            }

            /// <summary>
            /// Next holds the node chosen among the referenced entity's options. Its setter stores
            /// any value, unlike the scalar sorts.
            /// </summary>
            SortNode _next = null;
            public override SortNode Next
            {
                get
                {
                    return _next;
                }
                set
                {
                    _next = value;
                }
            }

            /// <summary>
            /// Append leaves next null when there is no Next node, hence the null check before
            /// continuing the chain.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);  // no need to output next
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Builds d.Application_Ref, or Accessor.Application_Ref when this node is itself
            /// reached through a reference. It gives that expression and the parameter to Next's
            /// provider and lets Next append its ordering. With no Next, nothing is appended and
            /// Suc stays true.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    ParameterExpression d = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);
                    Expression prop;
                    if (Provider.Accessor == null)
                    {
                        prop = Expression.PropertyOrField(d, "Application_Ref");
                    }
                    else
                    {
                        prop = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");
                    }
                    // Next's provider gets the parameter and accessor first, so its selectors read
                    // through the reference instead of from the Communication item.
                    Next.Provider.p = d;
                    Next.Provider.Accessor = prop;

                    Next.Append<T>(d, prop, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Nested form: it stores p and the incoming accessor on its own provider, extends the
            /// accessor by Application_Ref, and passes both on to Next.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Provider.p = p;
                    Provider.Accessor = cac;
                    // For an incoming x, the accessor becomes x.Application_Ref, so deeper chains
                    // build a longer member path one hop at a time.
                    cac = Expression.PropertyOrField(cac, "Application_Ref");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;

                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Registers the join from Communications.ApplicationID to Applications.ID under the
            /// current join node, or among the roots when there is none. An existing join for the
            /// same member is reused, so a repeated path is joined once. That join then becomes
            /// current, and CurrentPath becomes its underscore-joined path plus a dot, so the next
            /// column writes its term against this alias.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo joint;
                if (joins.CurrentRef == null)
                {
                    joint = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
                    if (joint == null)
                    {
                        joint = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Applications",
                            JointKeys_ = new string[1] { "ID", },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Communications",
                            CurrKeys_ = new string[1] { "ApplicationID", },
                            MemberRef = "Application_Ref",
                        };
                        joins.RefRoots.Add(joint);
                    }
                }
                else
                {
                    joint = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
                    if (joint == null)
                    {
                        joint = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Applications",
                            JointKeys_ = new string[1] { "ID", },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Communications",
                            CurrKeys_ = new string[1] { "ApplicationID", },
                            MemberRef = "Application_Ref",
                        };
                        joins.CurrentRef.ChildRefs.Add(joint);
                        // The parent link lets the path for this join include the joins above it.
                        joint.ParentRef = joins.CurrentRef;
                    }
                }
                // Making the join current places any deeper reference under it.
                joins.CurrentRef = joint;
                sqlexpr.CurrentPath = joint.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }

            /// <summary>
            /// Options after this node are the Application_ entity's sort options built with
            /// BackTracking true, each marked off the top chain.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortToken> ll = Application_RepoBase.GetSortOptions(true);
                List<SortNode> results = new List<SortNode>();
                foreach (SortToken tk in ll)
                {
                    results.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                _thenBys = results.ToArray();
            }
        }
        /// <summary>
        /// Ordering step that follows CommunicationTypeRef into the CommunicationType entity and
        /// sorts by the column set as Next. It is flagged as entity access and created off the top
        /// chain.
        /// </summary>
        public class CommunicationTypeRefSort : SortNode
        {
            public CommunicationTypeRefSort()
            {
                IsEntityAccess = true;
                IsTopChain = false;
            }
            public CommunicationTypeRefSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;
                IsTopChain = false;
            }
            public override SortNode CreateNode()
            {
                return new CommunicationTypeRefSort();
            }
            public override SortNode CreateCopy()
            {
                CommunicationTypeRefSort skey = base.CreateCopy() as CommunicationTypeRefSort;
                skey.set = set;
                return skey;
            }
            /// <summary>
            /// Repository field carried across by CreateCopy.
            /// </summary>
            protected CommunicationTypeRepoBase set = null;

            public override string Name
            {
                get
                {
                    return "CommunicationTypeRef";
                }
            }
            public override string Property
            {
                get
                {
                    return "CommunicationTypeRef";
                }
            }

            SortNode _next = null;
            public override SortNode Next
            {
                get
                {
                    return _next;
                }
                set
                {
                    _next = value;
                }
            }

            /// <summary>
            /// Continues with the nested node's chain only when Append produced a node and
            /// succeeded.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);  // no need to output next
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Builds the CommunicationTypeRef navigation on the parameter or on the existing
            /// accessor, hands it to Next's provider, and lets Next append the ordering.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    ParameterExpression d = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);
                    Expression prop;
                    if (Provider.Accessor == null)
                    {
                        prop = Expression.PropertyOrField(d, "CommunicationTypeRef");
                    }
                    else
                    {
                        prop = Expression.PropertyOrField(Provider.Accessor, "CommunicationTypeRef");
                    }
                    Next.Provider.p = d;
                    Next.Provider.Accessor = prop;

                    Next.Append<T>(d, prop, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Nested form: extends the incoming accessor by CommunicationTypeRef and passes it to
            /// Next with the same parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Provider.p = p;
                    Provider.Accessor = cac;
                    cac = Expression.PropertyOrField(cac, "CommunicationTypeRef");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;

                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Registers or reuses the join from Communications.TypeID to CommunicationTypes.ID at
            /// the current level, makes it current, and sets CurrentPath for the next column's
            /// ORDER BY term.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo joint;
                if (joins.CurrentRef == null)
                {
                    joint = joins.RefRoots.Where(d => d.MemberRef == "CommunicationTypeRef").SingleOrDefault();
                    if (joint == null)
                    {
                        joint = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "CommunicationTypes",
                            JointKeys_ = new string[1] { "ID", },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Communications",
                            CurrKeys_ = new string[1] { "TypeID", },
                            MemberRef = "CommunicationTypeRef",
                        };
                        joins.RefRoots.Add(joint);
                    }
                }
                else
                {
                    joint = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "CommunicationTypeRef").SingleOrDefault();
                    if (joint == null)
                    {
                        joint = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "CommunicationTypes",
                            JointKeys_ = new string[1] { "ID", },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Communications",
                            CurrKeys_ = new string[1] { "TypeID", },
                            MemberRef = "CommunicationTypeRef",
                        };
                        joins.CurrentRef.ChildRefs.Add(joint);
                        joint.ParentRef = joins.CurrentRef;
                    }
                }
                joins.CurrentRef = joint;
                sqlexpr.CurrentPath = joint.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }

            /// <summary>
            /// Options after this node are the CommunicationType entity's sort options, each marked
            /// off the top chain.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortToken> ll = CommunicationTypeRepoBase.GetSortOptions(true);
                List<SortNode> results = new List<SortNode>();
                foreach (SortToken tk in ll)
                {
                    results.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                _thenBys = results.ToArray();
            }
        }
        /// <summary>
        /// Ordering step that follows UserRef into the User entity and sorts by the column set as
        /// Next. It is flagged as entity access and created off the top chain.
        /// </summary>
        public class UserRefSort : SortNode
        {
            public UserRefSort()
            {
                IsEntityAccess = true;
                IsTopChain = false;
            }
            public UserRefSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;
                IsTopChain = false;
            }
            public override SortNode CreateNode()
            {
                return new UserRefSort();
            }
            public override SortNode CreateCopy()
            {
                UserRefSort skey = base.CreateCopy() as UserRefSort;
                skey.set = set;
                return skey;
            }
            /// <summary>
            /// Repository field carried across by CreateCopy.
            /// </summary>
            protected UserRepoBase set = null;

            public override string Name
            {
                get
                {
                    return "UserRef";
                }
            }
            public override string Property
            {
                get
                {
                    return "UserRef";
                }
            }

            SortNode _next = null;
            public override SortNode Next
            {
                get
                {
                    return _next;
                }
                set
                {
                    _next = value;
                }
            }

            /// <summary>
            /// Continues with the nested node's chain only when Append produced a node and
            /// succeeded.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if (next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);  // no need to output next
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Builds the UserRef navigation on the parameter or on the existing accessor, hands it
            /// to Next's provider, and lets Next append the ordering.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    ParameterExpression d = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);
                    Expression prop;
                    if (Provider.Accessor == null)
                    {
                        prop = Expression.PropertyOrField(d, "UserRef");
                    }
                    else
                    {
                        prop = Expression.PropertyOrField(Provider.Accessor, "UserRef");
                    }
                    Next.Provider.p = d;
                    Next.Provider.Accessor = prop;

                    Next.Append<T>(d, prop, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Nested form: extends the incoming accessor by UserRef and passes it to Next with the
            /// same parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Provider.p = p;
                    Provider.Accessor = cac;
                    cac = Expression.PropertyOrField(cac, "UserRef");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;

                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Registers or reuses the join from Communications.UserID to Users.ID at the current
            /// level, makes it current, and sets CurrentPath for the next column's ORDER BY term.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo joint;
                if (joins.CurrentRef == null)
                {
                    joint = joins.RefRoots.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
                    if (joint == null)
                    {
                        joint = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new string[1] { "ID", },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Communications",
                            CurrKeys_ = new string[1] { "UserID", },
                            MemberRef = "UserRef",
                        };
                        joins.RefRoots.Add(joint);
                    }
                }
                else
                {
                    joint = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
                    if (joint == null)
                    {
                        joint = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new string[1] { "ID", },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Communications",
                            CurrKeys_ = new string[1] { "UserID", },
                            MemberRef = "UserRef",
                        };
                        joins.CurrentRef.ChildRefs.Add(joint);
                        joint.ParentRef = joins.CurrentRef;
                    }
                }
                joins.CurrentRef = joint;
                sqlexpr.CurrentPath = joint.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }

            /// <summary>
            /// Options after this node are the User entity's sort options built with BackTracking
            /// true, each marked off the top chain.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortToken> ll = UserRepoBase.GetSortOptions(true);
                List<SortNode> results = new List<SortNode>();
                foreach (SortToken tk in ll)
                {
                    results.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                _thenBys = results.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// Contract for text-index search over a query string: all matches, the first number of
        /// matches, or one page given a page index and page size, each returned as a list of
        /// strings. It also offers a cache reset and a settable parser.
        /// </summary>
        public interface ITextIndexProvider
        {
            List<string> SearchAll(CallContext cntx, string query);
            List<string> SearchFirst(CallContext cntx, string query, int number);
            List<string> SearchBlock(CallContext cntx, string query, int ipage, int pagesize);
            void ClearCache();

            DataParserBase Parser { get; set; }
        }

    }
}
