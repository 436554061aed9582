/*
 * Defines the abstract repository contract for SignalRMessage entities and the query machinery its
 * implementations share: sort tokens, query providers and one sort node per column. GetRepoQuery
 * picks a lead SortToken, either the ID token or the one BuildSorter resolves from order tokens,
 * and joins the filter tokens with the set's SetFilter. It parses that text with the lead's
 * provider, and QueryProvider.InitQuery compiles and caches the predicate in a static dictionary.
 * A provider's GenQuery then orders Source by its column, appends then-by and key orderings, and
 * applies the filter together with a predicate built from the last item by GenSeqPredicates.
 * RepoSqlQuery produces the same ordering and filters as SQL text and join references.
 * InitGlobalFilter sets a process-wide filter that each later InitQuery folds in, and it clears
 * the predicate cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;


namespace GarreLix.RDB.Data.MembershipPlus
{
/// <summary>
/// Derived repositories implement the abstract data operations. The static members build sort
/// chains and offer completions for sort and filter input, independent of any repository instance.
/// </summary>
public abstract class SignalRMessageRepoBase : IJointSet
{
    MembershipPlusRepoBase _repo = null;
    public MembershipPlusRepoBase RDBContext { get { return _repo; } set { _repo = value; } }

    /// <summary>
    /// The abstract members carry no shared logic; each concrete repository decides how they reach
    /// storage. Of these, only LoadUpperApplication_Ref is called from this file, by
    /// QueryProvider.GetEntityProperty.
    /// </summary>
    public abstract string NextJoin(string membname, string psetid);

    public abstract bool RepoDoesExist(CallContext cntx);

    public abstract SignalRMessageUpdateResult RepoAddOrUpdate(CallContext cntx, SignalRMessage entity);

    public abstract void RepoRemove(CallContext cntx, SignalRMessage entity);

    public abstract SignalRMessage RepoLookupByKey(CallContext cntx, long _ID);

    public abstract SignalRMessage RepoLoadEntityGraphRecurs(CallContext cntx, long _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

    public abstract List<SignalRMessage> RepoLookupByNature(CallContext cntx, long _TimeStamp);

    /// <summary>
    /// QueryProvider.GetEntityProperty calls this when an entity has an ApplicationID but
    /// Application_Ref is still null, and stores the result on the entity. A null result makes that
    /// method emit the literal "null" for the path.
    /// </summary>
    public abstract Application_ LoadUpperApplication_Ref(CallContext cntx, SignalRMessage entity);

    public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

    public abstract IEnumerable<SignalRMessage> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);

    public abstract IEnumerable<SignalRMessage> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);

    public abstract long RepoConstraintQueryCount(CallContext cntx, SignalRMessageSetConstraints constraints, SortToken queryptr);

    public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, SignalRMessageSetConstraints[] cnstSets, SortToken queryptr);

    public abstract IEnumerable<SignalRMessage> RepoConstraintQuery(CallContext cntx, SignalRMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null);

    public abstract IEnumerable<SignalRMessage> RepoConstraintQueryAll(CallContext cntx, SignalRMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null);

    public abstract SignalRMessagePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, SignalRMessage prevlast, int? maxblocks = null);

    public abstract IEnumerable<SignalRMessage> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, SignalRMessage prevlast);

    /// <summary>
    /// Returns the lead sort token, not the last then-by, with its provider's filter already
    /// initialized. Callers use that token's provider for ordering, filtering and SQL generation.
    /// </summary>
    public SortToken GetRepoQuery(QueryExpresion qexpr, SignalRMessageSet set)
    {
        SortToken qptr;

        // With no query expression the token named "ID" from a fresh option list is used.
        // Otherwise the out parameter of BuildSorter supplies the lead token, and BuildSorter's
        // own return value, the last token in the chain, is ignored here.
        if (qexpr == null)
        {
            List<SortToken> stks = GetSortOptions();
            qptr = stks.Where(d => d.Name == "ID").SingleOrDefault();
        }
        else
            BuildSorter(qexpr.OrderTks, out qptr);

        // A new root filter node is created on each call, and ParseBlock fills it from the
        // combined filter text.
        IExpressionNode pnode = new SignalRMessageFilter();
        string stri = "";

        // Filter tokens are joined with single spaces, so the tokens "ID", ">", "5" become "ID >
        // 5".
        if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
        {
            foreach (QToken tktx in qexpr.FilterTks)
                stri += (stri == "" ? "" : " ") + tktx.TkName;
        }
        // The set's own filter is ANDed with the user filter, each side wrapped in parentheses.
        // For example, "ID > 5" with a SetFilter of "TimeStamp > 0" becomes "( ID > 5 ) && (
        // TimeStamp > 0 )". When there are no user tokens, the set filter is used on its own.
        if (!String.IsNullOrEmpty(set.SetFilter))
        {
            if (String.IsNullOrEmpty(stri))
                stri = set.SetFilter;
            else
                stri = "( " + stri + " )" + " && " + "( " + set.SetFilter + " )";
        }

        IExpressionNode parspr;

        // When there is no filter text InitQuery is not called, so the freshly created provider
        // keeps its null filter.
        if (stri != "")
        {
            // The text counts as accepted only when ParseBlock hands back the same root node it
            // was given; any other result throws. After acceptance, InitQuery compiles the
            // predicate, or reuses the cached one for this node, on the lead token's provider.
            parspr = qptr.Provider.ParseBlock(pnode, stri);
            if (parspr != pnode)
                throw new Exception("filter expression error");

            ((qptr.Provider) as QueryProvider).InitQuery(pnode);
        }


        return qptr;
    }

    /// <summary>
    /// Builds new SortToken and provider instances on every call, so callers can set CurrDir or
    /// IsNodeSelected on the result without affecting other callers. The list holds one token per
    /// column plus Application_Ref, five in all.
    /// </summary>
    public static List<SortToken> GetSortOptions(bool BackTracking = false)
    {
        List<SortToken> options = new List<SortToken>();
        List<SortToken> MAIN_OPTS = new List<SortToken>();
        SortToken token;

        // This first ID token goes only into MAIN_OPTS. The returned list gets a second, separate
        // ID token, created next, which is also added to MAIN_OPTS.
        token = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false), 0);
        MAIN_OPTS.Add(token);

        token = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false), 1);
        options.Add(token);
        MAIN_OPTS.Add(token);

        // The non-ID column providers receive the key name "ID". GenQuery and RepoSqlQuery use
        // that key to append an ID ordering when the chosen chain does not already contain ID.
        token = new SortToken(new QueryFromMesssageData(new String[] { "ID" }), new MesssageDataSort(false, false, false), 2);
        options.Add(token);

        token = new SortToken(new QueryFromTimeStamp(new String[] { "ID" }), new TimeStampSort(false, false, false), 3);
        options.Add(token);

        // The first constructor argument marks ApplicationID as nullable. This matches the null
        // checks on ApplicationID in QueryProvider.GetEntityProperty.
        token = new SortToken(new QueryFromApplicationID(new String[] { "ID" }), new ApplicationIDSort(true, false, false), 4);
        options.Add(token);

        // The Application_Ref provider takes both ID tokens in MAIN_OPTS as SortToken keys. Its
        // GenQuery appends each key's node after the reference ordering, and RepoSqlQuery turns
        // them into the key names "ID", "ID".
        options.Add(new SortToken(new QueryFromApplication_Ref(MAIN_OPTS.ToArray()), new Application_RefSort(true, false, false), 5));

        return options;
    }

    /// <summary>
    /// Removes comma tokens in place, comparing after Trim, and mutates the caller's list. The
    /// variable i counts the original items and j indexes the shrinking list. For example,
    /// ["TimeStamp", ",", "ID"] gives n=3: at i=0 "TimeStamp" is kept (j=1); at i=1 the comma at
    /// index 1 is removed; at i=2 "ID" at index 1 is kept. The result is ["TimeStamp", "ID"].
    /// </summary>
    private static void trimOrderExpr(List<QToken> l)
    {
        int n = l.Count;
        for (int i = 0, j = 0; i < n; i++)
        {
            if (l[j].TkName.Trim() == ",")
                l.RemoveAt(j);
            else
                j++;
        }
    }

    /// <summary>
    /// Same as _buildSorter but discards the flag telling whether the last token was a direction.
    /// It returns the last token of the chain and passes the first one out through lead.
    /// </summary>
    public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
    {
        bool _x_;
        return _buildSorter(sorters, out _x_, out lead);
    }

    /// <summary>
    /// The first name must match a top-level option. Each later token either sets the direction of
    /// the current token or moves to a then-by of the current token by exact name. Unknown names
    /// throw "sort syntax error". For example, "TimeStamp desc ID" gives lead TimeStamp with its
    /// second direction, then the ID then-by, with IsDir false. An empty list returns null with
    /// lead null.
    /// </summary>
    public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
    {
        lead = null;
        SortToken opt = null;

        // Commas are removed first, so the loop sees only names and directions. Because
        // qexpr.OrderTks is passed by reference, the caller's token list loses its commas too.
        trimOrderExpr(sorters);

        IsDir = false;
        for (int i = 0; i < sorters.Count; i++)
        {
            if (i == 0)
            {
                // The first token is looked up case-sensitively, so "asc", "desc" or any name that
                // is not a column fails here with a syntax error.
                List<SortToken> Options = GetSortOptions();
                opt = Options.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                if (opt == null)
                    throw new Exception("sort syntax error");
                lead = opt;
            }
            else
            {
                // Direction tokens are matched without regard to case. Directions[0] is used for
                // "asc" in any casing; "desc" selects Directions[1].
                if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                {
                    opt.CurrDir = sorters[i].TkName.ToLower() == "asc" ? opt.Directions[0] : opt.Directions[1];
                    IsDir = true;
                }
                else
                {
                    // A then-by name is resolved against the current token's ThenBys, not the top
                    // list, so which names are valid depends on the tokens before it. A direction
                    // token sets CurrDir on whichever token was reached last.
                    opt = opt.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                    if (opt == null)
                        throw new Exception("sort syntax error");
                    IsDir = false;
                }
            }
        }

        // Only the final token in the chain is flagged as selected.
        if (opt != null)
            opt.IsNodeSelected = true;

        return opt;
    }

    /// <summary>
    /// Computes the completion choices for a partly typed sort expression. With nothing typed, the
    /// top-level options are offered. After a direction or an entity-access token such as
    /// Application_Ref, the current token's then-bys are offered. After a plain column, "asc" and
    /// "desc" are offered. For example, "TimeStamp" yields asc/desc, and "TimeStamp asc" yields
    /// TimeStamp's then-bys.
    /// </summary>
    public static TokenOptions NextSorters(List<QToken> sorters)
    {
        SortToken opt, lead;
        IEnumerable<SortToken> Options;
        bool IsDir;

        opt = _buildSorter(sorters, out IsDir, out lead);

        bool BackTracking = false;

        if (opt == null)
            Options = GetSortOptions();
        else
        {
            Options = opt.ThenBys;
            // When the current token is an entity access, nodes of type CurrTableSortBase are left
            // out of the offered list.
            BackTracking = opt.IsEntityAccess;
        }

        TokenOptions rslt = new TokenOptions();
        rslt.Hint = "";
        rslt.CanBeClosed = false;
        rslt.Options = new List<QToken>();

        // The asc/desc branch is taken only when the last token is a plain column with no
        // direction yet.
        if (opt == null || IsDir || opt.IsEntityAccess)
        {
            foreach (SortToken op in Options)
            {
                if (BackTracking && op.Node is CurrTableSortBase)
                    continue;

                QToken opToken = new QToken();
                opToken.TkName = op.Name;

                // Nodes of type CurrTableSortBase are displayed as "this" rather than by their own
                // label.
                if (op.Node is CurrTableSortBase)
                    opToken.DisplayAs = "this";
                else
                    opToken.DisplayAs = op.DisplayLabel;

                opToken.IsEntityAccess = op.IsEntityAccess;
                rslt.Options.Add(opToken);
            }

            // In this branch lead is non-null whenever any token was typed. In that case the
            // expression can be closed, and SortExprCode of the lead token is reported as the
            // current text.
            if (lead != null)
            {
                rslt.CurrentExpr = lead.SortExprCode;
                rslt.CanBeClosed = true;
            }
        }
        else
        {
            // The direction tokens use the fixed names "asc" and "desc" that _buildSorter
            // recognizes. IsExternal is set on both, and their display text comes from the string
            // resources.
            QToken dirToken = new QToken();
            dirToken.TkName = "asc";
            dirToken.DisplayAs = StringResources.Ascending;
            dirToken.IsExternal = true;
            rslt.Options.Add(dirToken);

            dirToken = new QToken();
            dirToken.TkName = "desc";
            dirToken.DisplayAs = StringResources.Descending;
            dirToken.IsExternal = true;
            rslt.Options.Add(dirToken);
        }

        return rslt;
    }

    /// <summary>
    /// Returns completion choices for filter input typed after the tokens already in
    /// qexpr.FilterTks. The lead sort token (the out value of BuildSorter) supplies the provider
    /// that parses the existing tokens. The parsed node's MatchOps then lists what may follow the
    /// text tkstr, starting at position 0. Throws "syntax error" when parsing yields null or
    /// nothing matches.
    /// </summary>
    public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
    {
        SortToken opt;
        BuildSorter(qexpr.OrderTks, out opt);

        IExpressionNode pnode = new SignalRMessageFilter();
        string filterx = "";
        QToken ltk = null;

        // The tokens are joined as in GetRepoQuery. ltk keeps the last token for the
        // closing-parenthesis decision further down.
        foreach (QToken _tk_ in qexpr.FilterTks)
        {
            QToken tk = _tk_;
            filterx += (filterx == "" ? "" : " ") + tk.TkName;
            ltk = tk;
        }

        IExpressionNode parspr = opt.Provider.ParseBlock(pnode, filterx);

        List<TextToken> matchedTokens;
        string hintstr;
        if (parspr == null || !parspr.MatchOps(0, tkstr.TrimStart(), out matchedTokens, out hintstr))
            throw new Exception("syntax error");

        TokenOptions tkptr = new TokenOptions();
        tkptr.Hint = hintstr;

        // The expression can be closed only when the parse ended at the root, the root is a
        // FilterExpr, and that FilterExpr reports IsCompleted. In that case InitQuery runs with
        // refresh set, which rebuilds and replaces any cached predicate for this node, and its
        // FilterExprCode becomes CurrentExpr.
        tkptr.CanBeClosed = parspr == pnode && (parspr is FilterExpr) && (parspr as FilterExpr).IsCompleted;
        if (tkptr.CanBeClosed && qexpr.FilterTks.Count > 0)
        {
            QueryProvider qprov = (opt.Provider) as QueryProvider;
            qprov.InitQuery(parspr, true);
            tkptr.CurrentExpr = qprov.FilterExprCode;
        }

        tkptr.Options = new List<QToken>();

        // Each matched text token becomes an option whose type is the token kind's name and whose
        // name and display text are the token text.
        foreach (TextToken tt in matchedTokens)
        {
            QToken tk = new QToken() { TkType = tt.TokenType.ToString(), TkName = tt.Token_, DisplayAs = tt.Token_ };
            tkptr.Options.Add(tk);
        }

        // With no options to offer, QuoteVal tells the caller to quote the input when the hint
        // equals the StrValHint resource string.
        if (tkptr.Options.Count == 0)
            tkptr.QuoteVal = hintstr == StringResources.StrValHint;
        else
        {
            // Walks up the parent chain from the parsed node. If any enclosing FilterExpr is a
            // group, a single ")" option is added, then the walk stops. This is skipped when the
            // last token was "(" or when there are no filter tokens yet.
            if ((parspr is FilterExpr) && ltk != null && ltk.TkName != "(")
            {
                for (IExpressionNode c = parspr; c != null; c = c.Parent_)
                {
                    if (c is FilterExpr && (c as FilterExpr).IsGroup)
                    {
                        tkptr.Options.Add(new QToken { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
                        break;
                    }
                }
            }
        }

        return tkptr;
    }


    /// <summary>
    /// Fixes both set type identifiers to the SignalRMessage set for every provider derived from
    /// it. QueryFromApplication_Ref overrides SetTypeID.
    /// </summary>
    public abstract class QueryProviderBase : QueryGenerator
    {
        public override string SetTypeID
        {
            get
            {
                return "SignalRMessageSetDS";
            }
        }

        public override string ParentSetTypeID
        {
            get
            {
                return "SignalRMessageSetDS";
            }
        }
    }

    /// <summary>
    /// This provider has no parser of its own. Name lookups yield an empty string, and SortToken
    /// lookups delegate to the next token's provider. _keys is stored only so CreateCopy can pass
    /// it on.
    /// </summary>
    public class CurrentTableQueryProvider : QueryGenerator
    {
        public override string SetTypeID
        {
            get
            {
                return "SignalRMessageSetDS";
            }
        }

        public override string ParentSetTypeID
        {
            get
            {
                return "SignalRMessageSetDS";
            }
        }


        public override IExpressionNode CreateParser()
        {
            return null;
        }

        SortToken[] _keys = null;

        public CurrentTableQueryProvider(SortToken[] keys)
        {
            _keys = keys;
        }

        public override QueryGenerator CreateCopy()
        {
            // The copy shares the same key array and carries the parameter expression p.
            return new CurrentTableQueryProvider(_keys) { p = p };
        }

        /// <summary>
        /// The switch has no cases, so every name produces an empty string with expr and suc set to
        /// true, and steps is incremented once.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            suc = true;
            expr = true;
            steps++;

            switch (Name)
            {
                default: break;
            }

            return "";
        }

        /// <summary>
        /// Counts one step for this hop and returns whatever the provider of Node.CurrThenBy
        /// produces. Node.CurrThenBy must be set.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            steps++;
            return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
        }

        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            steps++;
            return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
        }
    }

    /// <summary>
    /// Common base of the column providers. It holds the current filter as both an expression tree
    /// and a compiled delegate, the key lists used for extra orderings, and the Source sequence
    /// GenQuery starts from. It also builds the predicate from the last item and the SQL form of a
    /// query.
    /// </summary>
    public abstract class QueryProvider : QueryProviderBase
    {
        /// <summary>
        /// _keys holds key names. _skeys holds key tokens and is set only by
        /// QueryFromApplication_Ref. RepoSqlQuery fills _keys from _skeys on first use.
        /// </summary>
        protected string[] _keys = null;
        protected SortToken[] _skeys = null;

        /// <summary>
        /// Dictionary keys cannot be null, so InitQuery uses this shared static node as the cache
        /// key when it is given no filter expression.
        /// </summary>
        static IExpressionNode _nullExprKey = new SignalRMessageFilter();

        /// <summary>
        /// These caches are static and shared by every provider instance and thread in the process.
        /// Predicates entries stay until RemoveFilter or InitGlobalFilter clears them. SeqFilters
        /// keeps only the most recent paging entry.
        /// </summary>
        protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
        protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();

        public QueryProvider()
            : base()
        {
        }

        /// <summary>
        /// Created once per provider and reused whenever no filter exists. Repeated calls then pass
        /// the same ParameterExpression to GenSeqPredicates, whose cache hit requires that same
        /// reference.
        /// </summary>
        protected ParameterExpression curr_lambda_para = null;

        /// <summary>
        /// InitQuery assigns LocalFilterExpr and CurrFilterExpr the same node. RepoSqlQuery reads
        /// CurrFilterExpr to translate the filter to SQL.
        /// </summary>
        protected IExpressionNode LocalFilterExpr = null;
        public IExpressionNode CurrFilterExpr = null;
        public IExpressionNode BuildinFilterExpr = null;

        /// <summary>
        /// Must be assigned before GenQuery, which starts its ordering from this sequence. When it
        /// is an IQueryable, the expression-tree forms of ordering and filtering are used.
        /// </summary>
        public IEnumerable<SignalRMessage> Source { get; set; }
        public bool IsMainList { get { return true; } }

        public override IExpressionNode CreateParser()
        {
            return new SignalRMessageFilter();
        }

        /// <summary>
        /// Each implementation below orders Source, appends then-by and key orderings, and applies
        /// the filters. It returns null with suc set to false when any step fails.
        /// </summary>
        public abstract IEnumerable<SignalRMessage> GenQuery(CallContext cntx, SignalRMessage lastItem, out bool suc);

        /// <summary>
        /// Builds a predicate relative to lastItem from the filter text that GetSeqFilterExpression
        /// produces from lastItem and Keys. The text is parsed with a fresh parser and emitted with
        /// lastItem as a constant, producing a lambda over parameter d. Returns the parsed node so
        /// RepoSqlQuery can translate it. Returns null when lastItem is null. It also returns null
        /// with suc set to false when the text cannot be produced or parsed.
        /// </summary>
        protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, SignalRMessage lastItem, String[] Keys, ParameterExpression d, out Expression<Func<SignalRMessage, bool>> pred, out Func<SignalRMessage, bool> pred0, out bool suc)
        {
            suc = true;
            pred = null;
            pred0 = null;
            IExpressionNode parexpr = null;

            if (lastItem != null)
            {
                string seqfilter = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);

                if( !suc )
                    return null;

                // The cache key joins the item's ID with the text, so ID 42 and filter text T give
                // "42_(T)".
                string seqkey = lastItem.ID + "_(" + seqfilter + ")";
                ArrayList pres = null;

                // The statement lock covers the whole if/else that follows. An entry is rebuilt on
                // a miss, or when it was built for a different parameter expression. Its body
                // would then reference a parameter that cannot be combined with the caller's
                // filter body.
                lock (SeqFilters)
                if (!SeqFilters.TryGetValue(seqkey, out pres) || !object.ReferenceEquals(pres[2], d))
                {
                    IExpressionNode paux = CreateParser();
                    IExpressionNode pexpr = ParseBlock(paux, seqfilter);

                    // As in GetRepoQuery, the text counts as accepted only when ParseBlock returns
                    // the parser it was given.
                    if (pexpr != null && object.ReferenceEquals(paux, pexpr))
                    {
                        // lastItem is embedded as a constant, so the compiled predicate reads its
                        // property values when it is evaluated.
                        ConstantExpression cac = Expression.Constant(lastItem);
                        string filt;
                        Expression bdy = pexpr.Output(d, cac, false, out filt);

                        pred = Expression.Lambda<Func<SignalRMessage, bool>>(bdy, new ParameterExpression[] { d });
                        pred0 = pred.Compile();

                        // Cache slots are 0 the expression, 1 the compiled delegate, 2 the
                        // parameter and 3 the parsed node. A new key clears the dictionary before
                        // adding, so it never holds more than one entry. An entry whose parameter
                        // did not match is updated in place instead.
                        if (pres == null)
                        {
                            pres = new ArrayList();
                            pres.Add(pred);
                            pres.Add(pred0);
                            pres.Add(d);
                            pres.Add(paux);

                            SeqFilters.Clear();
                            SeqFilters.Add(seqkey, pres);
                        }
                        else
                        {
                            pres[0] = pred;
                            pres[1] = pred0;
                            pres[2] = d;
                            pres[3] = paux;
                        }

                        parexpr = paux;
                    }
                    else
                        suc = false;
                }
                else
                {
                    // On a hit, the stored expression, delegate and parsed node are reused without
                    // parsing again.
                    pred = pres[0] as Expression<Func<SignalRMessage, bool>>;
                    pred0 = pres[1] as Func<SignalRMessage, bool>;
                    parexpr = pres[3] as IExpressionNode;
                }

                return parexpr;
            }
            else
                return null;
        }

        /// <summary>
        /// Maps a column name to expression text read from the last item. The text is "lastItem."
        /// plus Path plus the name, so Path "Application_Ref." and name "ID" give
        /// "lastItem.Application_Ref.ID". A null ApplicationID yields the literal "null" with expr
        /// false. Unknown names return an empty string with suc false.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            expr = true;
            suc = true;

            // The entity is found by following Path from item. For the ApplicationID case it must
            // resolve to a non-null SignalRMessage, since its ApplicationID is read.
            SignalRMessage objx = GetItem(item, false);

            switch (Name)
            {
                case "ID":
                    term = true;
                    return "lastItem." + Path + "ID";

                case "MesssageData":
                    term = true;
                    return "lastItem." + Path + "MesssageData";

                case "TimeStamp":
                    term = true;
                    return "lastItem." + Path + "TimeStamp";

                case "ApplicationID":
                    term = true;
                    if (objx.ApplicationID == null) { expr = false; return "null"; }
                    return "lastItem." + Path + "ApplicationID";

                default: break;
            }

            suc = false;
            return "";
        }

        /// <summary>
        /// Same as the overload below with Prefix set to true, so results start with "lastItem.".
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
        }

        /// <summary>
        /// Like the name-based overload, but driven by a SortToken. Prefix controls the "lastItem."
        /// prefix, and Application_Ref recurses into the next token's provider. When the previous
        /// token is an entity access, GetItem reads only the last segment of Path.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            expr = true;
            suc = true;

            SignalRMessage objx = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);

            string rstr1, rstr2;
            SignalRMessage ent;
            SignalRMessageRepoBase repo;


            switch (Node.Name)
            {
                case "ID":
                    term = true;
                    if (Prefix)
                        return "lastItem." + Path + "ID";
                    else
                        return Path + "ID";

                case "MesssageData":
                    term = true;
                    if (Prefix)
                        return "lastItem." + Path + "MesssageData";
                    else
                        return Path + "MesssageData";

                case "TimeStamp":
                    term = true;
                    if (Prefix)
                        return "lastItem." + Path + "TimeStamp";
                    else
                        return Path + "TimeStamp";

                case "ApplicationID":
                    term = true;
                    if (objx.ApplicationID == null) { expr = false; return "null"; }
                    if (Prefix)
                        return "lastItem." + Path + "ApplicationID";
                    else
                        return Path + "ApplicationID";

                // Application_Ref needs a following token. It points that token's provider Path
                // one level deeper, at Path plus "Application_Ref.", and recurses with Prefix
                // false. The prefix is then added here once. For example, with Path "" and a next
                // token yielding "Application_Ref.ID", the result is
                // "lastItem.Application_Ref.ID".
                case "Application_Ref":
                    if (Node.CurrThenBy == null) { suc = false; return null; }

                    steps++;

                    string pobkup = Node.CurrThenBy.Provider.Path;
                    Node.CurrThenBy.Provider.Path = Path + "Application_Ref.";

                    ent = objx;
                    // The reference is loaded on demand through a repository created from the call
                    // context. That requires cntx.CurrentDBContext to be a MembershipPlusRepoBase.
                    // The loaded value is stored on the entity, so later calls skip the load.
                    if (cntx != null && ent.ApplicationID != null && ent.Application_Ref == null)
                    {
                        repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateSignalRMessageRepo();
                        ent.Application_Ref = repo.LoadUpperApplication_Ref(cntx, ent);
                    }

                    // A missing reference produces the literal "null" with term and expr both
                    // false, so no path text is built for it.
                    if (ent.Application_Ref == null)
                    {
                        term = false;
                        expr = false;
                        rstr1 = "null";
                    }
                    else
                    {
                        if (Node.CurrThenBy != null)
                        {
                            if (Prefix)
                            {
                                rstr2 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, objx, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                // When the nested call reports a non-expression result such as
                                // "null", it is returned without the "lastItem." prefix.
                                if (expr)
                                    rstr1 = "lastItem." + rstr2;
                                else
                                    rstr1 = rstr2;
                            }
                            else
                                rstr1 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, objx, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                        }
                        else { term = false; rstr1 = null; }
                    }

                    // A failure reported by the nested provider becomes a null result.
                    if (!suc)
                        return null;

                    return rstr1;

                default: break;
            }

            suc = false;
            return "";
        }

        /// <summary>
        /// Resolves the entity by reflection along Path. An empty Path returns item itself. For
        /// Path "A.B." the segments are ["A", "B"]. With last false, both are followed in turn.
        /// With last true, only property "B" is read, directly from item. The result is cast with
        /// as, so a non-SignalRMessage value yields null.
        /// </summary>
        protected SignalRMessage GetItem(object item, bool last)
        {
            if (Path.Trim() == "")
                return item as SignalRMessage;

            string[] nodes = Path.TrimEnd('.').Split('.');
            object objx = item;
            PropertyInfo prop;

            if (last)
            {
                prop = objx.GetType().GetProperty(nodes[nodes.Length - 1]);
                objx = prop.GetValue(objx, null);
            }
            else
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    prop = objx.GetType().GetProperty(nodes[i]);
                    objx = prop.GetValue(objx, null);
                }
            }

            return objx as SignalRMessage;
        }



        #region Query

        /// <summary>
        /// The expression form feeds IQueryable sources and SQL-side composition. The compiled form
        /// filters in-memory sequences. Both are set together by InitQuery.
        /// </summary>
        protected Expression<Func<SignalRMessage, bool>> _currFilter = null;
        protected Func<SignalRMessage, bool> _currFilter0 = null;

        /// <summary>
        /// Text emitted by the filter node's Output. It is cached with the predicate and reported
        /// as CurrentExpr by NextFilters.
        /// </summary>
        public string FilterExprCode = "";

        /// <summary>
        /// Uses the cached predicate for this node when one exists.
        /// </summary>
        public void InitQuery(IExpressionNode pexpr)
        {
            InitQuery(pexpr, false);
        }

        /// <summary>
        /// Compiles the filter node into _currFilter and _currFilter0 and caches the result in
        /// Predicates under the node, or under _nullExprKey for null. With refresh set, the entry
        /// is rebuilt and replaced. When a global filter exists, its parameter is reused, so both
        /// bodies can sit in one lambda.
        /// </summary>
        public void InitQuery(IExpressionNode pexpr, bool refresh)
        {
            LocalFilterExpr = pexpr;

            ArrayList pres;
            IExpressionNode key = (pexpr == null ? _nullExprKey : pexpr);

            lock (Predicates)
            if (refresh || !Predicates.TryGetValue(key, out pres))
            {
                pres = new ArrayList();

                Expression<Func<SignalRMessage, bool>> f;

                if (pexpr != null)
                {
                    ParameterExpression d = (BuildinFilter == null ? Expression.Parameter(typeof(SignalRMessage), "d") : BuildinFilter.Parameters[0]);
                    Expression pbody = pexpr.Output(d, out FilterExprCode);
                    f = Expression.Lambda<Func<SignalRMessage, bool>>(pbody, new ParameterExpression[] { d });
                }
                else
                    f = null;


                // With a global filter G and local filter F, the predicate becomes (!d.IsRecorded
                // || G) && F, or just (!d.IsRecorded || G) without F. An item whose IsRecorded is
                // false passes G regardless, and one whose IsRecorded is true must satisfy G.
                if (BuildinFilter == null)
                {
                    _currFilter = f;
                    _currFilter0 = (_currFilter == null ? null : _currFilter.Compile());
                }
                else
                {
                    if (f == null)
                    {
                        ParameterExpression p = BuildinFilter.Parameters[0];
                        UnaryExpression acr = Expression.Not(Expression.PropertyOrField(p, "IsRecorded"));
                        BinaryExpression bxpr = Expression.OrElse(acr, BuildinFilter.Body);

                        _currFilter = Expression.Lambda<Func<SignalRMessage, bool>>(bxpr, new ParameterExpression[] { p });
                        _currFilter0 = _currFilter.Compile();
                    }
                    else
                    {
                        ParameterExpression p = BuildinFilter.Parameters[0];
                        UnaryExpression acr = Expression.Not(Expression.PropertyOrField(p, "IsRecorded"));
                        BinaryExpression bcr = Expression.OrElse(acr, BuildinFilter.Body);
                        BinaryExpression bxpr = Expression.AndAlso(bcr, f.Body);

                        _currFilter = Expression.Lambda<Func<SignalRMessage, bool>>(bxpr, new ParameterExpression[] { p });
                        _currFilter0 = _currFilter.Compile();
                    }
                }

                // Entry slots are 0 the expression, 1 the filter text, 2 the compiled delegate.
                // When pexpr is null, FilterExprCode is not reassigned, so its current value is
                // what gets stored.
                pres.Add(_currFilter);
                pres.Add(FilterExprCode);
                pres.Add(_currFilter0);

                // Add is used when the key is new. With refresh set and the key present, the entry
                // is overwritten.
                if( !refresh || !Predicates.ContainsKey(key) )
                    Predicates.Add(key, pres);
                else
                    Predicates[key] = pres;
            }
            else
            {
                _currFilter = pres[0] as Expression<Func<SignalRMessage, bool>>;
                FilterExprCode = pres[1] as string;
                _currFilter0 = pres[2] as Func<SignalRMessage, bool>;
            }

            // Set on both the cached and the rebuilt path. RepoSqlQuery relies on it to include
            // the filter in the SQL.
            CurrFilterExpr = pexpr;
        }

        /// <summary>
        /// Static and shared by every provider. Once set, each later InitQuery call folds it into
        /// the predicate it builds.
        /// </summary>
        static protected Expression<Func<SignalRMessage, bool>> BuildinFilter = null;
        static protected Func<SignalRMessage, bool> BuildinFilter0 = null;

        /// <summary>
        /// A null node removes the global filter and clears the predicate cache. Otherwise the
        /// cache is cleared so cached predicates are rebuilt with the new global filter. The node
        /// becomes the global filter, or is ANDed onto the existing one using that one's parameter.
        /// Calling with A and then with B therefore gives A &amp;&amp; B. Returns the text emitted
        /// for the node just added.
        /// </summary>
        public static string InitGlobalFilter(IExpressionNode pexpr)
        {
            if (pexpr == null)
            {
                BuildinFilter = null;
                BuildinFilter0 = null;
                lock (Predicates) Predicates.Clear();
                return "";
            }
            else
            {
                if (Predicates != null)
                    lock (Predicates) Predicates.Clear();

                string filt;

                if (BuildinFilter == null)
                {
                    ParameterExpression d = Expression.Parameter(typeof(SignalRMessage), "d");
                    Expression bdy = pexpr.Output(d, true, out filt);

                    BuildinFilter = Expression.Lambda<Func<SignalRMessage, bool>>(bdy, new ParameterExpression[] { d });
                    BuildinFilter0 = BuildinFilter.Compile();
                }
                else
                {
                    ParameterExpression d = BuildinFilter.Parameters[0];
                    Expression bdy = pexpr.Output(d, true, out filt);
                    BinaryExpression bin = Expression.AndAlso(BuildinFilter.Body, bdy);

                    BuildinFilter = Expression.Lambda<Func<SignalRMessage, bool>>(bin, new ParameterExpression[] { d });
                    BuildinFilter0 = BuildinFilter.Compile();
                }

                return filt;
            }
        }

        /// <summary>
        /// Drops the cached predicate for one node, so the next InitQuery for it compiles again.
        /// </summary>
        public void RemoveFilter(IExpressionNode key)
        {
            lock (Predicates) Predicates.Remove(key);
        }

        #endregion

        #region  Sql Query


        /// <summary>
        /// SQL counterpart of GenQuery. It writes the ORDER BY text and join references for the
        /// sort chain and appends key columns missing from the chain. It then composes the filter
        /// from the last-item predicate, the current filter and the context filter. With all three
        /// present (S, F, C), FilterExpr becomes "( S ) And ( F ) And ( C )". With S and C it is "(
        /// S ) And ( C )", with F and C it is "( F ) And ( C )", and C alone stays as is. cntx must
        /// be non-null, since ContextFilterExpr is called on it in each branch.
        /// </summary>
        public SqlQueryExpr RepoSqlQuery(CallContext cntx, SignalRMessageRepoBase repo, IRepoSpecs rspecs, SignalRMessage lastItem, out bool suc, out SetRefTree joins)
        {
            // Converts the key tokens to names once, and the result stays in _keys for later
            // calls.
            if (_keys == null && _skeys != null)
            {
                List<string> ististr = new List<string>();
                foreach (SortToken sk in _skeys)
                    ististr.Add(sk.Name);
                _keys = ististr.ToArray();
            }

            SqlQueryExpr sqxp = new SqlQueryExpr();

            suc = true;
            joins = new SetRefTree();
            Sorter.ToSql(cntx, rspecs, sqxp, joins);

            // Only then-bys whose names appear among the keys are considered, so the
            // Application_Ref provider's keys "ID", "ID" still select at most the matching ID
            // then-by.
            if (_keys != null && _keys.Length > 0)
            {
                IEnumerable<SortToken> si = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                SortToken[] tks = Sorter.ForwardPath;

                foreach (SortToken sort in si)
                {
                    // Entity-access then-bys and those directly under one are skipped, so only
                    // plain columns of this table are added as keys.
                    if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess))
                        continue;

                    bool found = false;
                    // A key column already present in the chosen chain's ForwardPath is not
                    // ordered a second time.
                    foreach (SortToken filt in tks)
                    {
                        if (filt.Name == sort.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // The added key takes the lead's direction. For example, "TimeStamp desc"
                        // orders by TimeStamp DESC and then by ID DESC.
                        sort.CurrDir = Sorter.CurrDir;
                        sort.ToSql(cntx, rspecs, sqxp, joins);
                    }
                }
            }

            Expression<Func<SignalRMessage, bool>> pred = null;
            Func<SignalRMessage, bool> pred0 = null;

            ParameterExpression prm;

            // The parameter is chosen exactly as in GenQuery, so a cached last-item predicate
            // built there is found again here.
            if (_currFilter != null)
                prm = _currFilter.Parameters[0];
            else
            {
                if (curr_lambda_para == null)
                    curr_lambda_para = Expression.Parameter(typeof(SignalRMessage), "d");

                prm = curr_lambda_para;
            }

            IExpressionNode seq = GenSeqPredicates(cntx, lastItem, _keys, prm, out pred, out pred0, out suc);
            if (!suc)
                return null;

            // When a last-item predicate exists, its SQL comes first and the other filters are
            // ANDed after it.
            if (seq != null)
            {
                string pobkup;

                seq.ToSql(cntx, rspecs, sqxp, joins, lastItem, false, out pobkup);

                if (CurrFilterExpr != null)
                {
                    SqlQueryExpr fltsql = new SqlQueryExpr();
                    CurrFilterExpr.ToSql(cntx, rspecs, fltsql, joins, lastItem, false, out pobkup);
                    sqxp.FilterExpr.Insert(0, "( ");
                    sqxp.FilterExpr.Append(" ) And ( " + fltsql.FilterExpr + " )");
                }

                if (cntx.ContextFilterExpr("SignalRMessage") != null && cntx.ContextFilterExpr("SignalRMessage") is IExpressionNode)
                {
                    IExpressionNode contextFilter = cntx.ContextFilterExpr("SignalRMessage") as IExpressionNode;
                    SqlQueryExpr fltsql = new SqlQueryExpr();
                    contextFilter.ToSql(cntx, rspecs, fltsql, joins, lastItem, false, out pobkup);

                    if (CurrFilterExpr != null)
                        sqxp.FilterExpr.Append(" And ( " + fltsql.FilterExpr + " )");
                    else
                    {
                        sqxp.FilterExpr.Insert(0, "( ");
                        sqxp.FilterExpr.Append(" ) And ( " + fltsql.FilterExpr + " )");
                    }
                }
            }
            else if (CurrFilterExpr != null)
            {
                string pobkup;

                CurrFilterExpr.ToSql(cntx, rspecs, sqxp, joins, lastItem, false, out pobkup);

                if (cntx.ContextFilterExpr("SignalRMessage") != null && cntx.ContextFilterExpr("SignalRMessage") is IExpressionNode)
                {
                    IExpressionNode contextFilter = cntx.ContextFilterExpr("SignalRMessage") as IExpressionNode;
                    SqlQueryExpr fltsql = new SqlQueryExpr();
                    contextFilter.ToSql(cntx, rspecs, fltsql, joins, lastItem, false, out pobkup);

                    sqxp.FilterExpr.Insert(0, "( ");
                    sqxp.FilterExpr.Append(" ) And ( " + fltsql.FilterExpr + " )");
                }
            }
            else if (cntx.ContextFilterExpr("SignalRMessage") != null && cntx.ContextFilterExpr("SignalRMessage") is IExpressionNode)
            {
                string pobkup;

                IExpressionNode contextFilter = cntx.ContextFilterExpr("SignalRMessage") as IExpressionNode;
                contextFilter.ToSql(cntx, rspecs, sqxp, joins, lastItem, false, out pobkup);
            }

            return sqxp;
        }

        #endregion
    }

    /// <summary>
    /// Provider for a sort chain led by ID. Its keys come from the constructor.
    /// </summary>
    public class QueryFromID : QueryProvider
    {
        public QueryFromID(String[] keys)
            : base()
        {
            _keys = keys;
        }

        public override QueryGenerator CreateCopy()
        {
            return new QueryFromID(_keys) { p = p, _keys = _keys };
        }

        /// <summary>
        /// Orders Source by ID in the lead's direction, then applies the CurrThenBy chain and any
        /// key orderings, and finally the filters. An IQueryable source keeps expression trees so a
        /// LINQ provider can translate them; other sources use compiled delegates.
        /// </summary>
        public override IEnumerable<SignalRMessage> GenQuery(CallContext cntx, SignalRMessage lastItem, out bool suc)
        {
            IEnumerable<SignalRMessage> eenum;
            suc = true;

            if (Sorter.Ascending)
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (Source as IQueryable<SignalRMessage>).OrderBy<SignalRMessage, long>(d => d.ID);
                else
                    eenum = Source.OrderBy<SignalRMessage, long>(d => d.ID);
            }
            else
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (Source as IQueryable<SignalRMessage>).OrderByDescending<SignalRMessage, long>(d => d.ID);
                else
                    eenum = Source.OrderByDescending<SignalRMessage, long>(d => d.ID);
            }

            // The CurrThenBy chain adds ThenBy orderings through the sort nodes' UpdateQuery,
            // which continues down the chain node by node.
            if (Sorter.CurrThenBy != null)
            {
                Sorter.CurrThenBy.Node.UpdateQuery(ref eenum, out suc);

                if (!suc)
                    return null;
            }

            // Keys not already in the forward path are appended with the lead's direction.
            // Entity-access then-bys are skipped, as in RepoSqlQuery.
            if (_keys != null && _keys.Length > 0)
            {
                IEnumerable<SortToken> si = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                SortToken[] tks = Sorter.ForwardPath;

                foreach (SortToken sort in si)
                {
                    if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess))
                        continue;

                    bool found = false;
                    foreach (SortToken filt in tks)
                    {
                        if (filt.Name == sort.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        sort.CurrDir = Sorter.CurrDir;
                        SortNode nd;
                        sort.Node.Append(ref eenum, Sorter.Ascending, out nd, out suc);

                        if (!suc)
                            return null;
                    }
                }
            }

            Expression<Func<SignalRMessage, bool>> pred = null;
            Func<SignalRMessage, bool> pred0 = null;
            Func<SignalRMessage, bool> pred1 = null;

            // The filter's own parameter is preferred, so the last-item predicate is built over
            // the same ParameterExpression and the two bodies can be joined with AndAlso.
            ParameterExpression prm;
            
            if (_currFilter != null)
                prm = _currFilter.Parameters[0];
            else
            {
                if (curr_lambda_para == null)
                    curr_lambda_para = Expression.Parameter(typeof(SignalRMessage), "d");

                prm = curr_lambda_para;
            }

            // The parsed node that is returned is not needed here; only the predicate outputs are
            // used.
            GenSeqPredicates(cntx, lastItem, _keys, prm, out pred, out pred0, out suc);
            if (!suc)
                return null;

            // With both predicates, an AndAlso expression is built for IQueryable sources and a
            // combined delegate pred1 for in-memory ones. With only the filter, it is used
            // directly. With only the last-item predicate, that one is used.
            if (_currFilter != null)
            {
                if (pred != null)
                {
                    pred = Expression.Lambda<Func<SignalRMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { prm });
                    pred1 = d2 => pred0(d2) && _currFilter0(d2);
                }
                else
                {
                    pred = _currFilter;
                    pred0 = _currFilter0;
                }
            }

            // IQueryable sources receive the expression. In-memory sequences receive pred1 when
            // both predicates exist, otherwise pred0.
            if (pred != null)
            {
                if (eenum is IQueryable<SignalRMessage>)
                    eenum = (eenum as IQueryable<SignalRMessage>).Where(pred);
                else
                    eenum = eenum.Where(pred1 != null ? pred1 : pred0);
            }

            return eenum;
        }
    }

    /// <summary>
    /// Provider for a chain led by MesssageData, with "ID" as its key from GetSortOptions.
    /// </summary>
    public class QueryFromMesssageData : QueryProvider
    {
        public QueryFromMesssageData(String[] keys)
            : base()
        {
            _keys = keys;
        }

        public override QueryGenerator CreateCopy()
        {
            return new QueryFromMesssageData(_keys) { p = p, _keys = _keys };
        }

        /// <summary>
        /// Same steps as QueryFromID.GenQuery, with the lead ordering on the byte[] MesssageData
        /// value.
        /// </summary>
        public override IEnumerable<SignalRMessage> GenQuery(CallContext cntx, SignalRMessage lastItem, out bool suc)
        {
            IEnumerable<SignalRMessage> eenum;
            suc = true;

            if (Sorter.Ascending)
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (Source as IQueryable<SignalRMessage>).OrderBy<SignalRMessage, byte[]>(d => d.MesssageData);
                else
                    eenum = Source.OrderBy<SignalRMessage, byte[]>(d => d.MesssageData);
            }
            else
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (Source as IQueryable<SignalRMessage>).OrderByDescending<SignalRMessage, byte[]>(d => d.MesssageData);
                else
                    eenum = Source.OrderByDescending<SignalRMessage, byte[]>(d => d.MesssageData);
            }

            // The CurrThenBy chain is applied exactly as in QueryFromID.
            if (Sorter.CurrThenBy != null)
            {
                Sorter.CurrThenBy.Node.UpdateQuery(ref eenum, out suc);

                if (!suc)
                    return null;
            }

            // With the key "ID", an ID ordering follows unless ID is already in the chain. For
            // example, "MesssageData desc" ends with an ID descending ordering.
            if (_keys != null && _keys.Length > 0)
            {
                IEnumerable<SortToken> si = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                SortToken[] tks = Sorter.ForwardPath;

                foreach (SortToken sort in si)
                {
                    if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess))
                        continue;

                    bool found = false;
                    foreach (SortToken filt in tks)
                    {
                        if (filt.Name == sort.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        sort.CurrDir = Sorter.CurrDir;
                        SortNode nd;
                        sort.Node.Append(ref eenum, Sorter.Ascending, out nd, out suc);

                        if (!suc)
                            return null;
                    }
                }
            }

            Expression<Func<SignalRMessage, bool>> pred = null;
            Func<SignalRMessage, bool> pred0 = null;
            Func<SignalRMessage, bool> pred1 = null;

            // Same parameter choice as QueryFromID, so the last-item predicate and the filter
            // share one parameter.
            ParameterExpression prm;
            
            if (_currFilter != null)
                prm = _currFilter.Parameters[0];
            else
            {
                if (curr_lambda_para == null)
                    curr_lambda_para = Expression.Parameter(typeof(SignalRMessage), "d");

                prm = curr_lambda_para;
            }

            // suc false from the last-item step aborts the query with a null result.
            GenSeqPredicates(cntx, lastItem, _keys, prm, out pred, out pred0, out suc);
            if (!suc)
                return null;

            // The predicates are combined exactly as in QueryFromID.GenQuery.
            if (_currFilter != null)
            {
                if (pred != null)
                {
                    pred = Expression.Lambda<Func<SignalRMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { prm });
                    pred1 = d2 => pred0(d2) && _currFilter0(d2);
                }
                else
                {
                    pred = _currFilter;
                    pred0 = _currFilter0;
                }
            }

            // The same expression-or-delegate choice as in QueryFromID applies.
            if (pred != null)
            {
                if (eenum is IQueryable<SignalRMessage>)
                    eenum = (eenum as IQueryable<SignalRMessage>).Where(pred);
                else
                    eenum = eenum.Where(pred1 != null ? pred1 : pred0);
            }

            return eenum;
        }
    }

    /// <summary>
    /// Provider for a chain led by TimeStamp, with "ID" as its key from GetSortOptions.
    /// </summary>
    public class QueryFromTimeStamp : QueryProvider
    {
        public QueryFromTimeStamp(String[] keys)
            : base()
        {
            _keys = keys;
        }

        public override QueryGenerator CreateCopy()
        {
            return new QueryFromTimeStamp(_keys) { p = p, _keys = _keys };
        }

        /// <summary>
        /// Same steps as QueryFromID.GenQuery, with the lead ordering on the long TimeStamp.
        /// </summary>
        public override IEnumerable<SignalRMessage> GenQuery(CallContext cntx, SignalRMessage lastItem, out bool suc)
        {
            IEnumerable<SignalRMessage> eenum;
            suc = true;

            if (Sorter.Ascending)
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (Source as IQueryable<SignalRMessage>).OrderBy<SignalRMessage, long>(d => d.TimeStamp);
                else
                    eenum = Source.OrderBy<SignalRMessage, long>(d => d.TimeStamp);
            }
            else
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (Source as IQueryable<SignalRMessage>).OrderByDescending<SignalRMessage, long>(d => d.TimeStamp);
                else
                    eenum = Source.OrderByDescending<SignalRMessage, long>(d => d.TimeStamp);
            }

            // The CurrThenBy chain is applied exactly as in QueryFromID.
            if (Sorter.CurrThenBy != null)
            {
                Sorter.CurrThenBy.Node.UpdateQuery(ref eenum, out suc);

                if (!suc)
                    return null;
            }

            // With the key "ID", an ID ordering follows unless ID is already in the chain. For
            // example, "TimeStamp asc" orders by TimeStamp and then ID ascending.
            if (_keys != null && _keys.Length > 0)
            {
                IEnumerable<SortToken> si = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                SortToken[] tks = Sorter.ForwardPath;

                foreach (SortToken sort in si)
                {
                    if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess))
                        continue;

                    bool found = false;
                    foreach (SortToken filt in tks)
                    {
                        if (filt.Name == sort.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        sort.CurrDir = Sorter.CurrDir;
                        SortNode nd;
                        sort.Node.Append(ref eenum, Sorter.Ascending, out nd, out suc);

                        if (!suc)
                            return null;
                    }
                }
            }

            Expression<Func<SignalRMessage, bool>> pred = null;
            Func<SignalRMessage, bool> pred0 = null;
            Func<SignalRMessage, bool> pred1 = null;

            // Same parameter choice as QueryFromID, so the last-item predicate and the filter
            // share one parameter.
            ParameterExpression prm;
            
            if (_currFilter != null)
                prm = _currFilter.Parameters[0];
            else
            {
                if (curr_lambda_para == null)
                    curr_lambda_para = Expression.Parameter(typeof(SignalRMessage), "d");

                prm = curr_lambda_para;
            }

            // suc false from the last-item step aborts the query with a null result.
            GenSeqPredicates(cntx, lastItem, _keys, prm, out pred, out pred0, out suc);
            if (!suc)
                return null;

            // The predicates are combined exactly as in QueryFromID.GenQuery.
            if (_currFilter != null)
            {
                if (pred != null)
                {
                    pred = Expression.Lambda<Func<SignalRMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { prm });
                    pred1 = d2 => pred0(d2) && _currFilter0(d2);
                }
                else
                {
                    pred = _currFilter;
                    pred0 = _currFilter0;
                }
            }

            // The same expression-or-delegate choice as in QueryFromID applies.
            if (pred != null)
            {
                if (eenum is IQueryable<SignalRMessage>)
                    eenum = (eenum as IQueryable<SignalRMessage>).Where(pred);
                else
                    eenum = eenum.Where(pred1 != null ? pred1 : pred0);
            }

            return eenum;
        }
    }

    /// <summary>
    /// Provider for a chain led by ApplicationID, a string column that may be null, with "ID" as
    /// its key from GetSortOptions.
    /// </summary>
    public class QueryFromApplicationID : QueryProvider
    {
        public QueryFromApplicationID(String[] keys)
            : base()
        {
            _keys = keys;
        }

        public override QueryGenerator CreateCopy()
        {
            return new QueryFromApplicationID(_keys) { p = p, _keys = _keys };
        }

        /// <summary>
        /// Same steps as QueryFromID.GenQuery, with the lead ordering on the string ApplicationID.
        /// </summary>
        public override IEnumerable<SignalRMessage> GenQuery(CallContext cntx, SignalRMessage lastItem, out bool suc)
        {
            IEnumerable<SignalRMessage> eenum;
            suc = true;

            if (Sorter.Ascending)
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (Source as IQueryable<SignalRMessage>).OrderBy<SignalRMessage, string>(d => d.ApplicationID);
                else
                    eenum = Source.OrderBy<SignalRMessage, string>(d => d.ApplicationID);
            }
            else
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (Source as IQueryable<SignalRMessage>).OrderByDescending<SignalRMessage, string>(d => d.ApplicationID);
                else
                    eenum = Source.OrderByDescending<SignalRMessage, string>(d => d.ApplicationID);
            }

            // The CurrThenBy chain is applied exactly as in QueryFromID.
            if (Sorter.CurrThenBy != null)
            {
                Sorter.CurrThenBy.Node.UpdateQuery(ref eenum, out suc);

                if (!suc)
                    return null;
            }

            // With the key "ID", an ID ordering follows unless ID is already in the chain.
            if (_keys != null && _keys.Length > 0)
            {
                IEnumerable<SortToken> si = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                SortToken[] tks = Sorter.ForwardPath;

                foreach (SortToken sort in si)
                {
                    if (sort.IsEntityAccess || (sort.PrevBy != null && sort.PrevBy.IsEntityAccess))
                        continue;

                    bool found = false;
                    foreach (SortToken filt in tks)
                    {
                        if (filt.Name == sort.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        sort.CurrDir = Sorter.CurrDir;
                        SortNode nd;
                        sort.Node.Append(ref eenum, Sorter.Ascending, out nd, out suc);

                        if (!suc)
                            return null;
                    }
                }
            }

            Expression<Func<SignalRMessage, bool>> pred = null;
            Func<SignalRMessage, bool> pred0 = null;
            Func<SignalRMessage, bool> pred1 = null;

            // Same parameter choice as QueryFromID, so the last-item predicate and the filter
            // share one parameter.
            ParameterExpression prm;
            
            if (_currFilter != null)
                prm = _currFilter.Parameters[0];
            else
            {
                if (curr_lambda_para == null)
                    curr_lambda_para = Expression.Parameter(typeof(SignalRMessage), "d");

                prm = curr_lambda_para;
            }

            // suc false from the last-item step aborts the query with a null result.
            GenSeqPredicates(cntx, lastItem, _keys, prm, out pred, out pred0, out suc);
            if (!suc)
                return null;

            // The predicates are combined exactly as in QueryFromID.GenQuery.
            if (_currFilter != null)
            {
                if (pred != null)
                {
                    pred = Expression.Lambda<Func<SignalRMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { prm });
                    pred1 = d2 => pred0(d2) && _currFilter0(d2);
                }
                else
                {
                    pred = _currFilter;
                    pred0 = _currFilter0;
                }
            }

            // The same expression-or-delegate choice as in QueryFromID applies.
            if (pred != null)
            {
                if (eenum is IQueryable<SignalRMessage>)
                    eenum = (eenum as IQueryable<SignalRMessage>).Where(pred);
                else
                    eenum = eenum.Where(pred1 != null ? pred1 : pred0);
            }

            return eenum;
        }
    }

    /// <summary>
    /// Provider for a chain that starts with the Application_Ref reference. SetTypeID names the
    /// referenced Application_ set, while ParentSetTypeID stays on the SignalRMessage set.
    /// </summary>
    public class QueryFromApplication_Ref : QueryProvider
    {
        public override string SetTypeID
        {
            get
            {
                return "Application_SetDS";
            }
        }

        public override string ParentSetTypeID
        {
            get
            {
                return "SignalRMessageSetDS";
            }
        }


        /// <summary>
        /// Keys are SortTokens here rather than names, namely the two ID tokens from
        /// GetSortOptions.
        /// </summary>
        public QueryFromApplication_Ref(SortToken[] keys)
            : base()
        {
            _skeys = keys;
        }

        public override QueryGenerator CreateCopy()
        {
            return new QueryFromApplication_Ref(_skeys) { p = p, _skeys = _skeys };
        }

        /// <summary>
        /// Unlike the column providers, this one does not order by a column of its own first.
        /// Ordering comes from the Application_RefSort node, which passes it to the referenced
        /// entity's node. The key tokens and the filters follow.
        /// </summary>
        public override IEnumerable<SignalRMessage> GenQuery(CallContext cntx, SignalRMessage lastItem, out bool suc)
        {
            IEnumerable<SignalRMessage> eenum;
            suc = true;

            // Both direction branches produce the same unordered projection. Direction is applied
            // afterwards, when Sorter.Ascending is passed to Append.
            if (Sorter.Ascending)
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (from d in (Source as IQueryable<SignalRMessage>) select d);
                else
                    eenum = (from d in (Source) select d);
            }
            else
            {
                if (Source is IQueryable<SignalRMessage>)
                    eenum = (from d in (Source as IQueryable<SignalRMessage>) select d);
                else
                    eenum = (from d in (Source) select d);
            }


            SortNode ns;
            // Application_RefSort.Append sets ns to null when it has no Next node. In that case
            // nothing is ordered here and the CurrThenBy step below is skipped.
            Sorter.Node.Append(ref eenum, Sorter.Ascending, out ns, out suc);
            if (!suc)
                return null;

            if (ns != null && ns.CurrThenBy != null)
            {
                ns.CurrThenBy.UpdateQuery(ref eenum, out suc);
                if (!suc)
                    return null;
            }

            // Each key token's node is appended with the lead's direction. Unlike the column
            // providers, the forward path is not checked first.
            if (_skeys != null && _skeys.Length > 0)
            {
                foreach (SortToken sort in _skeys)
                {
                    sort.Node.Append(ref eenum, Sorter.Ascending, out ns, out suc);

                    if (!suc)
                        return null;
                }
            }

            Expression<Func<SignalRMessage, bool>> pred = null;
            Func<SignalRMessage, bool> pred0 = null;
            Func<SignalRMessage, bool> pred1 = null;

            // Same parameter choice as the column providers, so the last-item predicate and the
            // filter share one parameter.
            ParameterExpression prm;
            
            if( _currFilter != null )
                prm = _currFilter.Parameters[0];
            else
            {
                if (curr_lambda_para == null)
                    curr_lambda_para = Expression.Parameter(typeof(SignalRMessage), "d");

                prm = curr_lambda_para;
            }

            // The key tokens are turned into names for GetSeqFilterExpression, which gives "ID",
            // "ID" with the default keys.
            List<String> rstrs = new List<string>();
            // A null _skeys adds no key names, as the sort step above tolerates a null key array.
            if (_skeys != null)
            foreach (SortToken sk in _skeys)
                rstrs.Add(sk.Name);

            GenSeqPredicates(cntx, lastItem, rstrs.ToArray(), prm, out pred, out pred0, out suc);
            if (!suc)
                return null;

            // The predicates are combined exactly as in QueryFromID.GenQuery.
            if (_currFilter != null)
            {
                if (pred != null)
                {
                    pred = Expression.Lambda<Func<SignalRMessage, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { prm });
                    pred1 = d2 => pred0(d2) && _currFilter0(d2);
                }
                else
                {
                    pred = _currFilter;
                    pred0 = _currFilter0;
                }
            }

            // The same expression-or-delegate choice as in QueryFromID applies.
            if (pred != null)
            {
                if (eenum is IQueryable<SignalRMessage>)
                    eenum = (eenum as IQueryable<SignalRMessage>).Where(pred);
                else
                    eenum = eenum.Where(pred1 != null ? pred1 : pred0);
            }

            return eenum;
        }
    }

    #region Sorter

    /// <summary>
    /// Sort node for the long ID column. Next is always null and its setter ignores values, so
    /// chains end at this node.
    /// </summary>
    public class IDSort : SortNode
    {
        public IDSort()
            : base()
        {
        }

        /// <summary>
        /// The flags are stored on the node. The ID option in GetSortOptions passes all three as
        /// false.
        /// </summary>
        public IDSort(bool nullable, bool wrapped, bool isnamed)
            : base()
        {
            IsNullable = nullable;
            IsNullWrapped = wrapped;
            IsItemNamed = isnamed;
        }

        public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            : base()
        {
            IsNullable = nullable;
            IsNullWrapped = wrapped;
            IsBool = isbool;
            IsItemNamed = isnamed;
        }

        /// <summary>
        /// Returns a blank ID node that does not carry the constructor flags.
        /// </summary>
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
        /// Appends this node's ordering, then continues down the chain through the returned node's
        /// CurrThenBy. The chain stops at the first failure.
        /// </summary>
        public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
        {
            SortNode next;
            Append(ref Enum, out next, out Suc);

            if (next != null && next.CurrThenBy != null && Suc)
                next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
        }

        public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
        {
            Append(ref Enum, null, out next, out Suc);
        }

        /// <summary>
        /// Direction comes from Asc when given, else from the node's own Ascending. The key is
        /// d.ID, or Accessor.ID when the provider's Accessor has been set by Application_RefSort.
        /// ThenBy is used when the sequence is already ordered, otherwise OrderBy. The
        /// IOrderedQueryable check must come before the IQueryable check, because an ordered query
        /// is also an IQueryable.
        /// </summary>
        public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool asc = Asc.HasValue ? Asc.Value : Ascending;

            Expression<Func<T, long>> pred;

            ParameterExpression p;
            if (Provider.p == null)
                p = Expression.Parameter(typeof(T), "d");
            else
                p = Provider.p;


            // Without an accessor the key reads ID from the parameter itself. With one it reads ID
            // from the navigation expression, for example d.Application_Ref.ID.
            if (Provider.Accessor == null)
            {
                MemberExpression body = Expression.PropertyOrField(p, "ID");
                pred = Expression.Lambda(body, new ParameterExpression[] { p }) as Expression<Func<T, long>>;
            }
            else
            {
                MemberExpression body = Expression.PropertyOrField(Provider.Accessor, "ID");
                pred = Expression.Lambda(body, new ParameterExpression[] { p }) as Expression<Func<T, long>>;
            }

            // The compiled delegate serves in-memory sequences, and the expression serves
            // IQueryable sources.
            Func<T, long> pred0 = pred.Compile();

            if (Enum is IOrderedQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(pred);
                else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(pred);
            }
            else if (Enum is IQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(pred);
                else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(pred);
            }
            else if (Enum is IOrderedEnumerable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(pred0);
                else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(pred0);
            }
            else
            {
                if (asc)
                    Enum = Enum.OrderBy(pred0);
                else
                    Enum = Enum.OrderByDescending(pred0);
            }
        }

        /// <summary>
        /// Called by Application_RefSort with the navigation expression cac. The key becomes cac.ID
        /// over parameter p. Provider.p is set to p, so later nodes on this provider use the same
        /// parameter.
        /// </summary>
        public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool asc = Asc.HasValue ? Asc.Value : Ascending;

            Provider.p = p;
            Expression<Func<T, long>> pred = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), new ParameterExpression[] { p }) as Expression<Func<T, long>>;

            Func<T, long> pred0 = pred.Compile();

            if (Enum is IOrderedQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(pred);
                else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(pred);
            }
            else if (Enum is IQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(pred);
                else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(pred);
            }
            else if (Enum is IOrderedEnumerable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(pred0);
                else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(pred0);
            }
            else
            {
                if (asc)
                    Enum = Enum.OrderBy(pred0);
                else
                    Enum = Enum.OrderByDescending(pred0);
            }

        }

        /// <summary>
        /// Appends an ORDER BY item, preceded by ", " when one is already present. The column is
        /// qualified with the mapped "dbo" schema and table when no join path is active. After
        /// Application_RefSort.ToSql has set PathAppended, it is prefixed with that join alias
        /// instead. The direction comes from the node's Ascending.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
        {
            string strx = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

            if (!sqlexpr.PathAppended)
            {
                sqlexpr.OrderExpr.Append(strx +
                    rspecs.mapSchema("dbo") + rspecs._elq + "SignalRMessages" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq +
                    " " +
                    (Ascending ? "ASC" : "DESC")
                    );
            }
            else
            {
                sqlexpr.OrderExpr.Append(strx +
                    sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq +
                    " " +
                    (Ascending ? "ASC" : "DESC")
                    );
            }
        }

        /// <summary>
        /// Then-by candidates are the other three columns plus Application_Ref. Below the top of a
        /// chain they are marked not top-level, and the first CurrTableSortBase among the previous
        /// node's then-bys is carried over.
        /// </summary>
        protected override void loadOptions()
        {
            List<SortNode> thenBys = new List<SortNode>(new SortNode[]{
                        new MesssageDataSort(false, false, false, false),
				        new TimeStampSort(false, false, false, false),
				        new ApplicationIDSort(true, false, false, false)});
			thenBys.AddRange(new SortNode[]{
				new Application_RefSort(true, false, false)});
            if (!IsTopChain)
            {
                foreach (SortNode ndx in thenBys)
                {
                    SortNode nd = ndx;
                    nd.IsTopChain = false;
                }

                if (PrevBy != null)
                {
                    foreach (SortNode prndx in PrevBy.ThenBys)
                    {
                        SortNode prn = prndx;
                        if (prn is CurrTableSortBase)
                        {
                            thenBys.Add(prn);
                            break;
                        }
                    }
                }
            }
            _thenBys = thenBys.ToArray();
        }
    }
    /// <summary>
    /// Sort node for the byte[] MesssageData column. Next is always null and its setter ignores
    /// values.
    /// </summary>
    public class MesssageDataSort : SortNode
    {
        public MesssageDataSort()
            : base()
        {
        }

        public MesssageDataSort(bool nullable, bool wrapped, bool isnamed)
            : base()
        {
            IsNullable = nullable;
            IsNullWrapped = wrapped;
            IsItemNamed = isnamed;
        }

        /// <summary>
        /// Besides the nullable, wrapped and named flags, this overload sets IsBool. loadOptions
        /// uses it for the MesssageData then-by.
        /// </summary>
        public MesssageDataSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            : base()
        {
            IsNullable = nullable;
            IsNullWrapped = wrapped;
            IsBool = isbool;
            IsItemNamed = isnamed;
        }

        /// <summary>
        /// Returns a blank MesssageData node that does not carry the constructor flags.
        /// </summary>
        public override SortNode CreateNode()
        {
            return new MesssageDataSort();
        }

        public override string Name
        {
            get { return "MesssageData"; }
        }

        public override string Property
        {
            get
            {
                return "MesssageData";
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
        /// Appends this ordering, then continues down the chain through CurrThenBy while each step
        /// succeeds.
        /// </summary>
        public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
        {
            SortNode next;
            Append(ref Enum, out next, out Suc);

            if (next != null && next.CurrThenBy != null && Suc)
                next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
        }

        public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
        {
            Append(ref Enum, null, out next, out Suc);
        }

        /// <summary>
        /// Works like IDSort.Append, with a byte[] key read from the parameter or from the
        /// provider's Accessor.
        /// </summary>
        public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool asc = Asc.HasValue ? Asc.Value : Ascending;

            Expression<Func<T, byte[]>> pred;

            ParameterExpression p;
            if (Provider.p == null)
                p = Expression.Parameter(typeof(T), "d");
            else
                p = Provider.p;


            if (Provider.Accessor == null)
            {
                MemberExpression body = Expression.PropertyOrField(p, "MesssageData");
                pred = Expression.Lambda(body, new ParameterExpression[] { p }) as Expression<Func<T, byte[]>>;
            }
            else
            {
                MemberExpression body = Expression.PropertyOrField(Provider.Accessor, "MesssageData");
                pred = Expression.Lambda(body, new ParameterExpression[] { p }) as Expression<Func<T, byte[]>>;
            }

            // The compiled delegate serves in-memory sequences, and the expression serves
            // IQueryable sources.
            Func<T, byte[]> pred0 = pred.Compile();

            if (Enum is IOrderedQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(pred);
                else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(pred);
            }
            else if (Enum is IQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(pred);
                else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(pred);
            }
            else if (Enum is IOrderedEnumerable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(pred0);
                else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(pred0);
            }
            else
            {
                if (asc)
                    Enum = Enum.OrderBy(pred0);
                else
                    Enum = Enum.OrderByDescending(pred0);
            }
        }

        /// <summary>
        /// Reads MesssageData from the navigation expression cac and makes p the provider's
        /// parameter, as IDSort does.
        /// </summary>
        public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool asc = Asc.HasValue ? Asc.Value : Ascending;

            Provider.p = p;
            Expression<Func<T, byte[]>> pred = Expression.Lambda(Expression.PropertyOrField(cac, "MesssageData"), new ParameterExpression[] { p }) as Expression<Func<T, byte[]>>;

            Func<T, byte[]> pred0 = pred.Compile();

            if (Enum is IOrderedQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(pred);
                else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(pred);
            }
            else if (Enum is IQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(pred);
                else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(pred);
            }
            else if (Enum is IOrderedEnumerable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(pred0);
                else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(pred0);
            }
            else
            {
                if (asc)
                    Enum = Enum.OrderBy(pred0);
                else
                    Enum = Enum.OrderByDescending(pred0);
            }

        }

        /// <summary>
        /// Appends the MesssageData column to ORDER BY, qualified by table or by join alias as
        /// IDSort does.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
        {
            string strx = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

            if (!sqlexpr.PathAppended)
            {
                sqlexpr.OrderExpr.Append(strx +
                    rspecs.mapSchema("dbo") + rspecs._elq + "SignalRMessages" + rspecs._erq + "." + rspecs._elq + "MesssageData" + rspecs._erq +
                    " " +
                    (Ascending ? "ASC" : "DESC")
                    );
            }
            else
            {
                sqlexpr.OrderExpr.Append(strx +
                    sqlexpr.CurrentPath + rspecs._elq + "MesssageData" + rspecs._erq +
                    " " +
                    (Ascending ? "ASC" : "DESC")
                    );
            }
        }

        /// <summary>
        /// Candidates are ID, TimeStamp, ApplicationID and Application_Ref, with the same
        /// carry-over of a CurrTableSortBase below the top of a chain.
        /// </summary>
        protected override void loadOptions()
        {
            List<SortNode> thenBys = new List<SortNode>(new SortNode[]{
				new IDSort(false, false, false, false),
				new TimeStampSort(false, false, false, false),
				new ApplicationIDSort(true, false, false, false)});
			thenBys.AddRange(new SortNode[]{
				new Application_RefSort(true, false, false)});
            if (!IsTopChain)
            {
                foreach (SortNode ndx in thenBys)
                {
                    SortNode nd = ndx;
                    nd.IsTopChain = false;
                }

                if (PrevBy != null)
                {
                    foreach (SortNode prndx in PrevBy.ThenBys)
                    {
                        SortNode prn = prndx;
                        if (prn is CurrTableSortBase)
                        {
                            thenBys.Add(prn);
                            break;
                        }
                    }
                }
            }
            _thenBys = thenBys.ToArray();
        }
    }
    /// <summary>
    /// Sort node for the long TimeStamp column. Next is always null and its setter ignores values.
    /// </summary>
    public class TimeStampSort : SortNode
    {
        public TimeStampSort()
            : base()
        {
        }

        public TimeStampSort(bool nullable, bool wrapped, bool isnamed)
            : base()
        {
            IsNullable = nullable;
            IsNullWrapped = wrapped;
            IsItemNamed = isnamed;
        }

        /// <summary>
        /// Besides the nullable, wrapped and named flags, this overload sets IsBool. The other
        /// nodes' loadOptions use it for the TimeStamp then-by.
        /// </summary>
        public TimeStampSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            : base()
        {
            IsNullable = nullable;
            IsNullWrapped = wrapped;
            IsBool = isbool;
            IsItemNamed = isnamed;
        }

        /// <summary>
        /// Returns a blank TimeStamp node that does not carry the constructor flags.
        /// </summary>
        public override SortNode CreateNode()
        {
            return new TimeStampSort();
        }

        public override string Name
        {
            get { return "TimeStamp"; }
        }

        public override string Property
        {
            get
            {
                return "TimeStamp";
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
        /// Appends this ordering, then continues down the chain through CurrThenBy while each step
        /// succeeds.
        /// </summary>
        public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
        {
            SortNode next;
            Append(ref Enum, out next, out Suc);

            if (next != null && next.CurrThenBy != null && Suc)
                next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
        }

        public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
        {
            Append(ref Enum, null, out next, out Suc);
        }

        /// <summary>
        /// Works like IDSort.Append, with a long TimeStamp key read from the parameter or from the
        /// provider's Accessor.
        /// </summary>
        public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool asc = Asc.HasValue ? Asc.Value : Ascending;

            Expression<Func<T, long>> pred;

            ParameterExpression p;
            if (Provider.p == null)
                p = Expression.Parameter(typeof(T), "d");
            else
                p = Provider.p;


            if (Provider.Accessor == null)
            {
                MemberExpression body = Expression.PropertyOrField(p, "TimeStamp");
                pred = Expression.Lambda(body, new ParameterExpression[] { p }) as Expression<Func<T, long>>;
            }
            else
            {
                MemberExpression body = Expression.PropertyOrField(Provider.Accessor, "TimeStamp");
                pred = Expression.Lambda(body, new ParameterExpression[] { p }) as Expression<Func<T, long>>;
            }

            // The compiled delegate serves in-memory sequences, and the expression serves
            // IQueryable sources.
            Func<T, long> pred0 = pred.Compile();

            if (Enum is IOrderedQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(pred);
                else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(pred);
            }
            else if (Enum is IQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(pred);
                else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(pred);
            }
            else if (Enum is IOrderedEnumerable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(pred0);
                else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(pred0);
            }
            else
            {
                if (asc)
                    Enum = Enum.OrderBy(pred0);
                else
                    Enum = Enum.OrderByDescending(pred0);
            }
        }

        /// <summary>
        /// Reads TimeStamp from the navigation expression cac and makes p the provider's parameter.
        /// </summary>
        public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool asc = Asc.HasValue ? Asc.Value : Ascending;

            Provider.p = p;
            Expression<Func<T, long>> pred = Expression.Lambda(Expression.PropertyOrField(cac, "TimeStamp"), new ParameterExpression[] { p }) as Expression<Func<T, long>>;

            Func<T, long> pred0 = pred.Compile();

            if (Enum is IOrderedQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(pred);
                else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(pred);
            }
            else if (Enum is IQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(pred);
                else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(pred);
            }
            else if (Enum is IOrderedEnumerable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(pred0);
                else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(pred0);
            }
            else
            {
                if (asc)
                    Enum = Enum.OrderBy(pred0);
                else
                    Enum = Enum.OrderByDescending(pred0);
            }

        }

        /// <summary>
        /// Appends the TimeStamp column to ORDER BY, qualified by table or by join alias as IDSort
        /// does.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
        {
            string strx = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

            if (!sqlexpr.PathAppended)
            {
                sqlexpr.OrderExpr.Append(strx +
                    rspecs.mapSchema("dbo") + rspecs._elq + "SignalRMessages" + rspecs._erq + "." + rspecs._elq + "TimeStamp" + rspecs._erq +
                    " " +
                    (Ascending ? "ASC" : "DESC")
                    );
            }
            else
            {
                sqlexpr.OrderExpr.Append(strx +
                    sqlexpr.CurrentPath + rspecs._elq + "TimeStamp" + rspecs._erq +
                    " " +
                    (Ascending ? "ASC" : "DESC")
                    );
            }
        }

        /// <summary>
        /// Candidates are ID, MesssageData, ApplicationID and Application_Ref, with the same
        /// carry-over of a CurrTableSortBase below the top of a chain.
        /// </summary>
        protected override void loadOptions()
        {
            List<SortNode> thenBys = new List<SortNode>(new SortNode[]{
				new IDSort(false, false, false, false),
				new MesssageDataSort(false, false, false, false),
				new ApplicationIDSort(true, false, false, false)});
			thenBys.AddRange(new SortNode[]{
				new Application_RefSort(true, false, false)});
            if (!IsTopChain)
            {
                foreach (SortNode ndx in thenBys)
                {
                    SortNode nd = ndx;
                    nd.IsTopChain = false;
                }

                if (PrevBy != null)
                {
                    foreach (SortNode prndx in PrevBy.ThenBys)
                    {
                        SortNode prn = prndx;
                        if (prn is CurrTableSortBase)
                        {
                            thenBys.Add(prn);
                            break;
                        }
                    }
                }
            }
            _thenBys = thenBys.ToArray();
        }
    }
    /// <summary>
    /// Sort node for the string ApplicationID column, which can hold null. Next is always null and
    /// its setter ignores values.
    /// </summary>
    public class ApplicationIDSort : SortNode
    {
        public ApplicationIDSort()
            : base()
        {
        }

        public ApplicationIDSort(bool nullable, bool wrapped, bool isnamed)
            : base()
        {
            IsNullable = nullable;
            IsNullWrapped = wrapped;
            IsItemNamed = isnamed;
        }

        /// <summary>
        /// loadOptions uses this overload with nullable set to true, since ApplicationID can be
        /// null.
        /// </summary>
        public ApplicationIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            : base()
        {
            IsNullable = nullable;
            IsNullWrapped = wrapped;
            IsBool = isbool;
            IsItemNamed = isnamed;
        }

        /// <summary>
        /// Returns a blank ApplicationID node that does not carry the constructor flags.
        /// </summary>
        public override SortNode CreateNode()
        {
            return new ApplicationIDSort();
        }

        public override string Name
        {
            get { return "ApplicationID"; }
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

        /// <summary>
        /// Appends this ordering, then continues down the chain through CurrThenBy while each step
        /// succeeds.
        /// </summary>
        public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
        {
            SortNode next;
            Append(ref Enum, out next, out Suc);

            if (next != null && next.CurrThenBy != null && Suc)
                next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
        }

        public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
        {
            Append(ref Enum, null, out next, out Suc);
        }

        /// <summary>
        /// Works like IDSort.Append, with a string key. Null ApplicationID values are ordered by
        /// the default string comparer in memory, or by the query provider for IQueryable sources.
        /// </summary>
        public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool asc = Asc.HasValue ? Asc.Value : Ascending;

            Expression<Func<T, string>> pred;

            ParameterExpression p;
            if (Provider.p == null)
                p = Expression.Parameter(typeof(T), "d");
            else
                p = Provider.p;


            if (Provider.Accessor == null)
            {
                MemberExpression body = Expression.PropertyOrField(p, "ApplicationID");
                pred = Expression.Lambda(body, new ParameterExpression[] { p }) as Expression<Func<T, string>>;
            }
            else
            {
                MemberExpression body = Expression.PropertyOrField(Provider.Accessor, "ApplicationID");
                pred = Expression.Lambda(body, new ParameterExpression[] { p }) as Expression<Func<T, string>>;
            }

            // The compiled delegate serves in-memory sequences, and the expression serves
            // IQueryable sources.
            Func<T, string> pred0 = pred.Compile();

            if (Enum is IOrderedQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(pred);
                else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(pred);
            }
            else if (Enum is IQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(pred);
                else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(pred);
            }
            else if (Enum is IOrderedEnumerable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(pred0);
                else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(pred0);
            }
            else
            {
                if (asc)
                    Enum = Enum.OrderBy(pred0);
                else
                    Enum = Enum.OrderByDescending(pred0);
            }
        }

        /// <summary>
        /// Reads ApplicationID from the navigation expression cac and makes p the provider's
        /// parameter.
        /// </summary>
        public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool asc = Asc.HasValue ? Asc.Value : Ascending;

            Provider.p = p;
            Expression<Func<T, string>> pred = Expression.Lambda(Expression.PropertyOrField(cac, "ApplicationID"), new ParameterExpression[] { p }) as Expression<Func<T, string>>;

            Func<T, string> pred0 = pred.Compile();

            if (Enum is IOrderedQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(pred);
                else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(pred);
            }
            else if (Enum is IQueryable<T>)
            {
                if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(pred);
                else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(pred);
            }
            else if (Enum is IOrderedEnumerable<T>)
            {
                if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(pred0);
                else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(pred0);
            }
            else
            {
                if (asc)
                    Enum = Enum.OrderBy(pred0);
                else
                    Enum = Enum.OrderByDescending(pred0);
            }

        }

        /// <summary>
        /// Appends the ApplicationID column to ORDER BY, qualified by table or by join alias as
        /// IDSort does.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
        {
            string strx = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

            if (!sqlexpr.PathAppended)
            {
                sqlexpr.OrderExpr.Append(strx +
                    rspecs.mapSchema("dbo") + rspecs._elq + "SignalRMessages" + rspecs._erq + "." + rspecs._elq + "ApplicationID" + rspecs._erq +
                    " " +
                    (Ascending ? "ASC" : "DESC"));
            }
            else
            {
                sqlexpr.OrderExpr.Append(strx +
                    sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq +
                    " " +
                    (Ascending ? "ASC" : "DESC"));
            }
        }

        /// <summary>
        /// Candidates are ID, MesssageData, TimeStamp and Application_Ref, with the same carry-over
        /// of a CurrTableSortBase below the top of a chain.
        /// </summary>
        protected override void loadOptions()
        {
            List<SortNode> thenBys = new List<SortNode>(new SortNode[]{
                        new IDSort(false, false, false, false),
				        new MesssageDataSort(false, false, false, false),
				        new TimeStampSort(false, false, false, false)});
			thenBys.AddRange(new SortNode[]{
				new Application_RefSort(true, false, false)});
            if (!IsTopChain)
            {
                foreach (SortNode ndx in thenBys)
                {
                    SortNode nd = ndx;
                    nd.IsTopChain = false;
                }

                if (PrevBy != null)
                {
                    foreach (SortNode prndx in PrevBy.ThenBys)
                    {
                        SortNode prn = prndx;
                        if (prn is CurrTableSortBase)
                        {
                            thenBys.Add(prn);
                            break;
                        }
                    }
                }
            }
            _thenBys = thenBys.ToArray();
        }
    }
    /// <summary>
    /// Node for the Application_Ref reference. It orders nothing by itself: it builds the
    /// navigation to the referenced entity and hands ordering to its Next node. Both constructors
    /// mark it as entity access and not top-level, which NextSorters and the key loops check.
    /// </summary>
    public class Application_RefSort : SortNode
    {

        public Application_RefSort()
            : base()
        {
            IsEntityAccess = true;
            IsTopChain = false;
        }

        public Application_RefSort(bool nullable, bool wrapped, bool isnamed)
            : base()
        {
            IsNullable = nullable;
            IsNullWrapped = wrapped;
            IsEntityAccess = true;
            IsItemNamed = isnamed;
            IsTopChain = false;
        }

        public override SortNode CreateNode()
        {
            return new Application_RefSort();
        }

        /// <summary>
        /// The base copy is extended with the reference to the Application_ repository field, so
        /// copies keep it.
        /// </summary>
        public override SortNode CreateCopy()
        {
            SortNode nd = base.CreateCopy();
            (nd as Application_RefSort).set = set;

            return nd;
        }

        public override string Name
        {
            get { return "Application_Ref"; }
        }

        public override string Property
        {
            get
            {
                return "Application_Ref";
            }
        }

        private SortNode _next = null;
        /// <summary>
        /// Unlike the column nodes, Next is stored here. It holds the node that orders by a field
        /// of the referenced entity.
        /// </summary>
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

        protected Application_RepoBase set = null;

        /// <summary>
        /// Appends through Next, then continues with the returned node's CurrThenBy while each step
        /// succeeds.
        /// </summary>
        public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
        {
            SortNode next;
            Append(ref Enum, out next, out Suc);

            if (next != null && next.CurrThenBy != null && Suc)
                next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
        }

        public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
        {
            Append(ref Enum, null, out next, out Suc);
        }

        /// <summary>
        /// Builds d.Application_Ref, or Accessor.Application_Ref inside an outer reference, and
        /// gives Next that parameter and accessor. Next orders by its field through the reference,
        /// for example d.Application_Ref.&lt;field&gt;. With no Next, nothing is appended and next
        /// stays null.
        /// </summary>
        public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = null;

            if (Next != null)
            {
                Expression body;

                ParameterExpression p;
                if (Provider.p == null)
                    p = Expression.Parameter(typeof(T), "d");
                else
                    p = Provider.p;

                if (Provider.Accessor == null)
                    body = Expression.PropertyOrField(p, "Application_Ref");
                else
                    body = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");

                Next.Provider.p = p;
                Next.Provider.Accessor = body;
                Next.Append(p, body, ref Enum, Asc, out next, out Suc);
            }
        }

        /// <summary>
        /// Nested form: this provider takes p and the incoming cac, and cac is extended by one
        /// step. For example, cac = d.X becomes d.X.Application_Ref, which is then passed to Next.
        /// </summary>
        public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = null;

            if (Next != null)
            {
                Provider.p = p;
                Provider.Accessor = cac;
                cac = Expression.PropertyOrField(cac, "Application_Ref");

                Next.Provider.p = p;
                Next.Provider.Accessor = cac;
                Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
            }
        }

        /// <summary>
        /// Registers the join from SignalRMessages.ApplicationID to Applications.ID, either at the
        /// root or under the current reference. An existing entry with the same MemberRef is
        /// reused, so repeated sorts through this reference add no duplicate join. Setting
        /// CurrentRef, CurrentPath and PathAppended makes the following column nodes' ToSql use the
        /// join alias instead of the table name.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
        {
            SetRefInfo rfsp;

            if (joins.CurrentRef == null)
            {
                rfsp = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
                if (rfsp == null)
                {
                    rfsp = new SetRefInfo()
                    {
                        JointSetPath_ = rspecs.mapSchema("dbo"),
                        JointSetName_ = "Applications",
                        JointKeys_ = new String[] { "ID" },
                        CurrSetPath_ = rspecs.mapSchema("dbo"),
                        CurrSetName_ = "SignalRMessages",
                        CurrKeys_ = new String[] { "ApplicationID" },
                        MemberRef = "Application_Ref"
                    };

                    joins.RefRoots.Add(rfsp);
                }
            }
            else
            {
                rfsp = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
                if (rfsp == null)
                {
                    rfsp = new SetRefInfo()
                    {
                        JointSetPath_ = rspecs.mapSchema("dbo"),
                        JointSetName_ = "Applications",
                        JointKeys_ = new String[] { "ID" },
                        CurrSetPath_ = rspecs.mapSchema("dbo"),
                        CurrSetName_ = "SignalRMessages",
                        CurrKeys_ = new String[] { "ApplicationID" },
                        MemberRef = "Application_Ref"
                    };

                    SetRefInfo crrf = joins.CurrentRef;
                    crrf.ChildRefs.Add(rfsp);
                    rfsp.ParentRef = crrf;
                }
            }

            // Later references in the same chain attach below this one, because this entry becomes
            // the current reference.
            joins.CurrentRef = rfsp;

            // The alias comes from the reference path joined with "_", followed by ".", so column
            // names can be appended directly.
            sqlexpr.CurrentPath = rfsp.GetRefPath("_") + ".";
            sqlexpr.PathAppended = true;
        }

        /// <summary>
        /// The then-bys are the nodes of the sort options the Application_ repository provides.
        /// Each is marked as not top-level, because it is reached through this reference.
        /// </summary>
        protected override void loadOptions()
        {
            List<SortToken> tks = Application_RepoBase.GetSortOptions(true);
            List<SortNode> thenBys = new List<SortNode>();

            foreach (SortToken tk in tks)
            {
                thenBys.Add(tk.Node);
                tk.Node.IsTopChain = false;
            }

            _thenBys = thenBys.ToArray();
        }
    }


    #endregion
}

}
