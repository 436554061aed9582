/*
 * Builds LINQ and SQL queries over the Application_ entity set from a user's sort tokens and
 * filter text, and declares the abstract repository operations a storage back end implements.
 * GetRepoQuery walks the order tokens through _buildSorter to get a chain of SortToken objects
 * from GetSortOptions. It parses the filter text with the lead token's provider and compiles it
 * through QueryProvider.InitQuery. The providers QueryFromID, QueryFromName and
 * QueryFromDisplayName order a source by their column, append chosen and key sorts through the
 * IDSort, NameSort and DisplayNameSort nodes, and apply the compiled filter together with a filter
 * derived from the previous last item; RepoSqlQuery renders the same plan as order and filter SQL
 * text. QueryProvider keeps static caches shared by every provider instance, so InitGlobalFilter
 * clears them and later InitQuery calls recompile with the new global filter.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using GarreLix.RDB.Data.MembershipPlus.Resources;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Derived repositories implement the Repo* members, while the static helpers need no instance
    /// and serve query building and token completion. The provider and sort node classes further
    /// down are declared inside this class, so outside code names them through it, as in
    /// Application_RepoBase.QueryFromID.
    /// </summary>
    public abstract class Application_RepoBase : IJointSet
    {
        MembershipPlusRepoBase rd;
        public abstract string NextJoin(string membname, string psetid);
        public abstract bool RepoDoesExist(CallContext cntx);
        public abstract Application_UpdateResult RepoAddOrUpdate(CallContext cntx, Application_ entity);
        public abstract void RepoRemove(CallContext cntx, Application_ entity);
        public abstract Application_ RepoLookupByKey(CallContext cntx, string _ID);
        public abstract Application_ RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
        public abstract List<Application_> RepoLookupByNature(CallContext cntx, string _Name);
        /// <summary>
        /// Each child entity set reachable from an Application_ has a Lower and an AllLower query.
        /// Both take the parent entity and a SortToken, and their difference lies wholly in the
        /// derived implementation.
        /// </summary>
        public abstract IEnumerable<Announcement> RepoQueryLowerAnnouncements(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<Announcement> RepoQueryAllLowerAnnouncements(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<Communication> RepoQueryLowerCommunications(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<Communication> RepoQueryAllLowerCommunications(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<EventCalendar> RepoQueryLowerEventCalendars(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<EventCalendar> RepoQueryAllLowerEventCalendars(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<MemberNotification> RepoQueryLowerMemberNotifications(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<MemberNotification> RepoQueryAllLowerMemberNotifications(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<Role> RepoQueryLowerRoles(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<Role> RepoQueryAllLowerRoles(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<ShortMessage> RepoQueryLowerShortMessages(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<ShortMessage> RepoQueryAllLowerShortMessages(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<SignalRHostState> RepoQueryLowerSignalRHostStates(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<SignalRHostState> RepoQueryAllLowerSignalRHostStates(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<SignalRMessage> RepoQueryLowerSignalRMessages(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<SignalRMessage> RepoQueryAllLowerSignalRMessages(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<UserAppMember> RepoQueryLowerUserAppMembers(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<UserAppMember> RepoQueryAllLowerUserAppMembers(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<UserDetail> RepoQueryLowerUserDetails(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<UserDetail> RepoQueryAllLowerUserDetails(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<UserGroup> RepoQueryLowerUserGroups(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<UserGroup> RepoQueryAllLowerUserGroups(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<UserProfile> RepoQueryLowerUserProfiles(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract IEnumerable<UserProfile> RepoQueryAllLowerUserProfiles(CallContext cntx, Application_ entity, SortToken queryptr);
        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
        public abstract IEnumerable<Application_> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
        public abstract IEnumerable<Application_> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
        public abstract Application_PageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, Application_ prevlast, int? maxblocks = null);
        public abstract IEnumerable<Application_> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, Application_ prevlast);
        public MembershipPlusRepoBase RDBContext
        {
            get { return rd; }
            set { rd = value; }
        }
        /// <summary>
        /// Produces the lead SortToken for a query, with its provider already holding the compiled
        /// filter. Order tokens pick the sort chain, the filter tokens and the set's own SetFilter
        /// are joined into one filter text, and that text is parsed and compiled onto the lead
        /// token's provider. The caller then runs the query through that token.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, Application_Set set)
        {
            SortToken tk; List<SortToken> keys;
            // With no query expression the order defaults to the top-level option named ID; the
            // options list holds one such token, so SingleOrDefault finds it.
            if (qexpr == null)
            {
                keys = GetSortOptions();
                tk = keys.Where(d => d.Name == "ID").SingleOrDefault();
            }
            else
                BuildSorter(qexpr.OrderTks, out tk);

            IExpressionNode _root = new Application_Filter();
            string expr = "";
            // Token names are joined with single spaces, so tokens A, B and C become "A B C".
            if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
            {
                foreach (QToken q in qexpr.FilterTks)
                    expr += (expr == "") ? q.TkName : " " + q.TkName;
            }
            // The set filter is ANDed with the user's filter, each in its own parentheses: user
            // text U and SetFilter S give "( U ) && ( S )", while an empty U gives plain S.
            if (!string.IsNullOrEmpty(set.SetFilter))
            {
                if (string.IsNullOrEmpty(expr))
                    expr = set.SetFilter;
                else
                    expr = "( " + expr + " ) && ( " + set.SetFilter + " )";
            }

            if (expr != "")
            {
                // ParseBlock fills _root; a return value other than _root means the text did not
                // reduce to one complete top-level expression, and the query is refused.
                IExpressionNode en = tk.Provider.ParseBlock(_root, expr);
                if (en != _root)
                    throw new Exception("filter expression error");
                (tk.Provider as QueryProvider).InitQuery(_root);
            }
            return tk;
        }
        /// <summary>
        /// Builds a fresh list of top-level sort choices on every call. _buildSorter sets CurrDir
        /// and IsNodeSelected on these tokens, so new objects per call keep one query's choices out
        /// of another's.
        /// </summary>
        public static List<SortToken> GetSortOptions(bool BackTracking = false)
        {
            List<SortToken> options = new List<SortToken>();
            List<SortToken> keyOptions = new List<SortToken>();

            // keyOptions gathers the ID tokens handed to CurrentTableQueryProvider. The first ID
            // token goes only there, and the second is shared with the visible options.
            SortToken tks = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false), 0);
            keyOptions.Add(tks);
            tks = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false), 1);
            options.Add(tks);
            keyOptions.Add(tks);
            // Name and DisplayName providers get "ID" as their key list, so their GenQuery and
            // RepoSqlQuery append ID after the main column. The ID provider gets an empty list and
            // appends nothing.
            tks = new SortToken(new QueryFromName(new string[] { "ID" }), new NameSort(false, false, false), 2);
            options.Add(tks);
            // DisplayName is the only column created with its nullable flag set; GetEntityProperty
            // also special-cases a null DisplayName.
            tks = new SortToken(new QueryFromDisplayName(new string[] { "ID" }), new DisplayNameSort(true, false, false), 3);
            options.Add(tks);

            // The CurrentTable option is offered only on request. Its provider resolves nothing by
            // itself and forwards each lookup to the next token.
            if (BackTracking)
                options.Add(new SortToken(new CurrentTableQueryProvider(keyOptions.ToArray()), new CurrTableSort(), 4));

            return options;
        }
        /// <summary>
        /// Removes every token whose trimmed name is "," from the list in place. m counts the
        /// original entries while n moves only past kept ones. For ["Name", ",", "asc"], m=0 keeps
        /// Name and n becomes 1, m=1 removes the comma, and m=2 finds "asc" at index 1 and keeps
        /// it, leaving ["Name", "asc"].
        /// </summary>
        static void trimOrderExpr(List<QToken> l)
        {
            for (int i = l.Count, n = 0, m = 0; m < i; m++)
            {
                if (l[n].TkName.Trim() == ",")
                    l.RemoveAt(n);
                else
                    n++;
            }
        }
        /// <summary>
        /// Public entry that drops the direction flag. The returned value is the last token of the
        /// chain and lead is the first.
        /// </summary>
        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
            bool IsDir;
            return _buildSorter(sorters, out IsDir, out lead);
        }
        /// <summary>
        /// Turns order tokens into a SortToken chain. The first token must name a top-level option.
        /// Each later token either sets the direction of the current token or moves to one of its
        /// ThenBys. Unknown names throw "sort syntax error". For ["Name", "desc", "ID"], lead is
        /// the Name token with its second direction, and the ID token from Name's ThenBys is
        /// returned with IsDir false. An empty list returns null and leaves lead null.
        /// </summary>
        public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
            lead = null;
            SortToken tks = null;
            trimOrderExpr(sorters);
            IsDir = false;

            for (int i = 0; i < sorters.Count; i++)
            {
                // Only the first token is looked up among the top-level options; later names must
                // be ThenBys of the token before them.
                if (i == 0)
                {
                    List<SortToken> keys = GetSortOptions();
                    tks = keys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                    if (tks == null)
                        throw new Exception("sort syntax error");
                    lead = tks;
                }
                else
                {
                    // "asc" and "desc" are matched case-insensitively and set the direction of the
                    // token reached so far; IsDir records that the last token was a direction.
                    if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                    {
                        tks.CurrDir = sorters[i].TkName.ToLower() == "asc" ? tks.Directions[0] : tks.Directions[1];
                        IsDir = true;
                    }
                    else
                    {
                        // Moves the cursor one step down the chain. A name that is not a ThenBy of
                        // the current token throws.
                        tks = tks.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                        if (tks == null)
                            throw new Exception("sort syntax error");
                        IsDir = false;
                    }
                }
            }
            // Only the final token is marked as selected; the earlier tokens in the chain are left
            // unmarked.
            if (tks != null)
                tks.IsNodeSelected = true;
            return tks;
        }
        /// <summary>
        /// Tells a completion UI what may follow the order tokens typed so far. After a column it
        /// offers only asc and desc. After a direction, an entity-access token or no token, it
        /// offers the next columns. Example: [] lists the top-level columns, ["Name"] gives asc and
        /// desc, and ["Name", "asc"] lists the ThenBys of the Name token.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken tks;
            SortToken refTks;
            bool IsDir;
            tks = _buildSorter(sorters, out IsDir, out refTks);
            bool IsEntityAccessAllowed = false;

            IEnumerable<SortToken> options;
            // With nothing typed, the top-level options are used, without the CurrentTable entry
            // because BackTracking is off.
            if (tks == null)
                options = GetSortOptions();
            else
            {
                options = tks.ThenBys;
                IsEntityAccessAllowed = tks.IsEntityAccess;
            }

            TokenOptions to = new TokenOptions() { Hint = "", CanBeClosed = false, Options = new List<QToken>() };
            // A column needs a direction before another column can follow, except after an
            // entity-access token such as CurrentTable, which moves straight on to the next
            // columns.
            if (tks == null || IsDir || tks.IsEntityAccess)
            {
                foreach (SortToken p in options)
                {
                    // After an entity-access token, further CurrentTable nodes are hidden, so the
                    // list holds only real columns.
                    if (IsEntityAccessAllowed && p.Node is CurrTableSortBase)
                        continue;
                    QToken qt = new QToken();
                    qt.TkName = p.Name;
                    // CurrentTable entries are shown to the user as "this" rather than by their
                    // label.
                    if (p.Node is CurrTableSortBase)
                        qt.DisplayAs = "this";
                    else
                        qt.DisplayAs = p.DisplayLabel;
                    qt.IsEntityAccess = p.IsEntityAccess;
                    to.Options.Add(qt);
                }
                // Once any valid chain exists, the expression so far can be ended, and CurrentExpr
                // carries the lead token's code text for display.
                if (refTks != null)
                {
                    to.CurrentExpr = refTks.SortExprCode;
                    to.CanBeClosed = true;
                }

            }
            else
            {
                // Both direction entries are flagged IsExternal and labelled from the string
                // resources.
                QToken qt = new QToken();
                qt.TkName = "asc";
                qt.DisplayAs = StringResources.Ascending;
                qt.IsExternal = true;
                to.Options.Add(qt);
                qt = new QToken();
                qt.TkName = "desc";
                qt.DisplayAs = StringResources.Descending;
                qt.IsExternal = true;
                to.Options.Add(qt);
            }
            return to;
        }
            /// <summary>
            /// Tells a completion UI what may follow the filter tokens typed so far, plus the
            /// partial text in tkstr. qexpr.OrderTks must name at least one valid column, because
            /// the lead token's provider parses the filter, and FilterTks must be a list. It
            /// returns the parser's hint, the candidate tokens, whether the filter can be closed,
            /// and whether a value must be quoted.
            /// </summary>
            public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
            {
                SortToken tks;
                // Only the lead token is needed here, for its provider's parser; the tail of the
                // chain is ignored.
                BuildSorter(qexpr.OrderTks, out tks);

                Application_Filter _root = new Application_Filter();
                string expr = "";
                QToken pqt = null;
                // pqt ends as the last typed filter token, or stays null when none has been typed.
                foreach (QToken q in qexpr.FilterTks)
                {
                    QToken q1 = q;
                    expr += (expr == "") ? q1.TkName : " " + q1.TkName;
                    pqt = q1;
                }
                IExpressionNode en = tks.Provider.ParseBlock(_root, expr);
                string hint;
                List<TextToken> pars;
                // MatchOps checks tkstr against the node where parsing stopped, and yields the
                // tokens that may come next and a hint. A null node or no match means the text
                // cannot continue, and a "syntax error" exception is thrown.
                if (en == null || !en.MatchOps(0, tkstr.TrimStart(), out pars, out hint))
                    throw new Exception("syntax error");

                // Closing is allowed only when the whole text parsed back to the root filter node
                // and that node reports itself as completed.
                TokenOptions to = new TokenOptions()
                {
                    Hint = hint,
                    CanBeClosed = en == _root && (en is FilterExpr) && ((en as FilterExpr).IsCompleted)
                };
                // The refresh flag makes InitQuery recompile even if this root node was cached, so
                // CurrentExpr shows code text for the current tokens.
                if (to.CanBeClosed && qexpr.FilterTks.Count > 0)
                {
                    QueryProvider provider = tks.Provider as QueryProvider;
                    provider.InitQuery(en, true);
                    to.CurrentExpr = provider.FilterExprCode;
                }
                to.Options = new List<QToken>();
                foreach (TextToken p in pars)
                {
                    QToken tq = new QToken() { TkType = p.TokenType.ToString(), TkName = p.Token_, DisplayAs = p.Token_ };
                    to.Options.Add(tq);
                }
                // With no candidate tokens the user must type a free value; QuoteVal is set when
                // the hint is the string-value hint.
                if (to.Options.Count == 0)
                {
                    to.QuoteVal = (hint == StringResources.StrValHint);
                }
                else
                    if ((en is FilterExpr) && pqt!=null && pqt.TkName != "(")
                {
                    // A ")" is offered only if some ancestor of the current node is an open group,
                    // and never straight after "(", so an empty group cannot be closed.
                    for (IExpressionNode ipn1 = en; ipn1 != null; ipn1 = ipn1.Parent_)
                    {
                        if (ipn1 is FilterExpr && (ipn1 as FilterExpr).IsGroup)
                        {
                            to.Options.Add(new QToken() { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
                            break;
                        }
                    }
                }
                return to;
            }

    /// <summary>
    /// Fixes the set type IDs for the Application_ providers; SetTypeID and ParentSetTypeID both
    /// return "Application_SetDS".
    /// </summary>
    public abstract class QueryProviderBase : QueryGenerator
    {
        public override string SetTypeID { get { return "Application_SetDS"; } }
        public override string ParentSetTypeID { get { return "Application_SetDS"; } }
    }
    /// <summary>
    /// Provider behind the CurrentTable sort option. It has no parser and no columns of its own,
    /// and forwards property lookups to the token that follows it.
    /// </summary>
    public class CurrentTableQueryProvider : QueryGenerator
    {
        public override string SetTypeID { get { { return "Application_SetDS"; } } }
        public override string ParentSetTypeID { get { { return "Application_SetDS"; } } }
        SortToken[] _keys = null;
        public CurrentTableQueryProvider(SortToken[] keys)
            : base()
        {
            _keys = keys;
        }
        /// <summary>
        /// The copy shares the same keys array and parameter p with the original.
        /// </summary>
        public override QueryGenerator CreateCopy()
        {
            return new CurrentTableQueryProvider(_keys) { p = p };
        }
        /// <summary>
        /// Returning no parser means filter text cannot be parsed through this provider.
        /// </summary>
        public override IExpressionNode CreateParser() { return null; }
        /// <summary>
        /// A name lookup succeeds with empty text and only counts one step, as this provider adds
        /// nothing to a property path.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            suc = true;
            expr = true;
            steps += 1;
            return "";
        }
        /// <summary>
        /// Adds one step and hands the lookup to the provider of the next token in the chain;
        /// Node.CurrThenBy must therefore be set.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            steps += 1;
            return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
        }
        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            steps += 1;
            return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
        }
    }
    /// <summary>
    /// Base of the column providers. It owns the compiled filter for one query and the static
    /// caches of compiled predicates. It also turns sorts, filters and a previous last item into
    /// SQL text in RepoSqlQuery, while GenQuery in each subclass builds the LINQ query.
    /// </summary>
    public abstract class QueryProvider : QueryProviderBase
    {
        /// <summary>
        /// A Dictionary cannot take a null key, so this spare filter node stands for "no filter" in
        /// Predicates.
        /// </summary>
        static IExpressionNode _nullExprKey = new Application_Filter();

        /// <summary>
        /// Cache of compiled filters keyed by the filter's root node object. Each entry holds, in
        /// order, the expression tree, its code text and the compiled delegate. It is static, so it
        /// is shared across every provider instance and subclass and is locked on each use.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates = new System.Collections.Generic.Dictionary<IExpressionNode, System.Collections.ArrayList>();
        /// <summary>
        /// Cache for the filter built from a last item. The key joins the item's ID with its filter
        /// text, and each entry holds the expression, the compiled delegate, the parameter it was
        /// built on and the parsed node. It never holds more than one entry.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<string, System.Collections.ArrayList> SeqFilters = new System.Collections.Generic.Dictionary<string, System.Collections.ArrayList>();
        /// <summary>
        /// Global filter set by InitGlobalFilter, kept as an expression tree and as a compiled
        /// delegate. InitQuery folds it into each compiled filter, applying it only to items whose
        /// IsRecorded is true.
        /// </summary>
        protected static System.Linq.Expressions.Expression<Func<Application_, bool>> BuildinFilter = null;
        protected static Func<Application_, bool> BuildinFilter0 = null;

        private IEnumerable<Application_> rg;
        /// <summary>
        /// The collection GenQuery starts from. An IQueryable source keeps every step as an
        /// expression tree; any other enumerable is sorted and filtered with compiled delegates.
        /// </summary>
        public IEnumerable<Application_> Source
        {
            get { return rg; }
            set { rg = value; }
        }
        public bool IsMainList { get { return true; } }
        /// <summary>
        /// Builds the sorted, filtered query from Source. It returns null with suc false when a
        /// sort or filter step fails.
        /// </summary>
        public abstract IEnumerable<Application_> GenQuery(CallContext cntx, Application_ lastItem, out bool suc);
        /// <summary>
        /// Names of key columns appended after the chosen sort so that ordering is fully
        /// determined. The subclass constructors set them.
        /// </summary>
        protected string[] _keys = null;
        /// <summary>
        /// Key tokens; RepoSqlQuery derives _keys from their names when _keys was never set.
        /// </summary>
        protected SortToken[] _skeys = null;
        /// <summary>
        /// Lambda parameter reused when no filter is compiled, so the filter built from the last
        /// item and later expressions share one parameter.
        /// </summary>
        protected System.Linq.Expressions.ParameterExpression curr_lambda_para = null;
        public QueryProvider()
            : base()
        { }
        public override IExpressionNode CreateParser()
        {
            return new Application_Filter();
        }
        /// <summary>
        /// Builds the predicate tied to lastItem. GetSeqFilterExpression gives filter text from the
        /// item and key names, which is parsed and compiled with lastItem as a constant. It returns
        /// the parsed root node for SQL generation and sets pred and pred0. With a null lastItem it
        /// returns null with suc true and no predicate; a parse failure sets suc false.
        /// </summary>
        protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, Application_ lastItem, string[] Keys, System.Linq.Expressions.ParameterExpression d,
            out System.Linq.Expressions.Expression<Func<Application_, bool>> pred, out Func<Application_, bool> pred0, out bool suc)
        {
            suc = true;
            pred = null;
            pred0 = null;
            IExpressionNode lastExpr = null;
            if (lastItem != null)
            {
                // The filter text depends on the item and the keys, so both the cache key and the
                // compiled result follow that text.
                string seqFilter = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
                if (!suc) return null;

                // Example: ID "a1" with filter text F gives the key "a1_(F)".
                string lastItemId = lastItem.ID + "_(" + seqFilter + ")";
                System.Collections.ArrayList al = null;
                // The lock covers lookup, compile and store. A cached entry is reused only when it
                // was built on the same parameter d, because its body refers to that parameter and
                // cannot be combined with trees built on another one.
                lock (SeqFilters)
                if (!SeqFilters.TryGetValue(lastItemId, out al) || (al[2] as System.Linq.Expressions.ParameterExpression) != d)
                {
                    // A new parser root is created for each compile; parsing counts as good only
                    // if ParseBlock hands back that same root.
                    IExpressionNode seqExpr = CreateParser();
                    IExpressionNode parsed = ParseBlock(seqExpr, seqFilter);
                    if (parsed != null && seqExpr == parsed)
                    {
                        // lastItem enters the expression as a constant, so the compiled predicate
                        // is tied to that one item.
                        System.Linq.Expressions.ConstantExpression lambda_item_con = System.Linq.Expressions.Expression.Constant(lastItem);
                        string outstr;
                        System.Linq.Expressions.Expression expr = parsed.Output(d, lambda_item_con, false, out outstr);
                        pred = System.Linq.Expressions.Expression.Lambda<Func<Application_, bool>>(expr, d);
                        pred0 = pred.Compile();
                        // A missing entry clears the whole cache before storing, which keeps it at
                        // a single entry. A found entry built on another parameter is overwritten
                        // in place under the same key.
                        if (al == null)
                        {
                            al = new System.Collections.ArrayList();
                            al.Add(pred);
                            al.Add(pred0);
                            al.Add(d);
                            al.Add(seqExpr);
                            SeqFilters.Clear();
                            SeqFilters.Add(lastItemId, al);
                        }
                        else
                        {
                            al[0] = pred;
                            al[1] = pred0;
                            al[2] = d;
                            al[3] = seqExpr;
                        }
                        lastExpr = seqExpr;
                    }
                    else
                        suc = false;
                }
                else
                {
                    // Cache hit: the stored expression, delegate and node are returned without
                    // reparsing.
                    pred = al[0] as System.Linq.Expressions.Expression<Func<Application_, bool>>;
                    pred0 = al[1] as Func<Application_, bool>;
                    lastExpr = al[3] as IExpressionNode;
                }
                return lastExpr;
            }
            return null;
        }
        /// <summary>
        /// Maps a column name to code text that reads that column from a variable named lastItem
        /// through Path. With an empty Path, "Name" gives "lastItem.Name". Unknown names set suc
        /// false and return empty text. The item is resolved only for the DisplayName null check.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            suc = true;
            expr = true;
            Application_ lastItem = GetItem(item, false);
                switch (Name)
                {
                    case "ID":
                        term = true;
                        return "lastItem." + Path + "ID";
                    case "Name":
                        term = true;
                        return "lastItem." + Path + "Name";
                    case "DisplayName":
                        term = true;
                        // A null DisplayName on the resolved item yields the literal "null" with
                        // expr false instead of a member path; the item must therefore resolve to
                        // a non-null Application_ for this column.
                        if (lastItem.DisplayName == null)
                        {
                            expr = false;
                            return "null";
                        }
                        return "lastItem." + Path + "DisplayName";
                }
            suc = false;
            return "";
        }
        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
        }
        /// <summary>
        /// Same mapping keyed by the token's name. With Prefix false the text is relative, such as
        /// "Name" for an empty Path, instead of "lastItem.Name".
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            expr = true;
            suc = true;
            // When the previous token accesses an entity, GetItem reads only the last segment of
            // Path from item instead of walking the whole path.
            bool LstItemRelevance = (Node.PrevBy!=null && Node.PrevBy.IsEntityAccess);
            Application_ lastItem = GetItem(item, LstItemRelevance);
                switch (Node.Name)
                {
                    case "ID":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "ID";
                        
                        return  Path + "ID";
                    case "Name":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "Name";

                        return Path + "Name";
                    case "DisplayName":
                        term = true;
                        if (lastItem.DisplayName == null)
                        {
                            expr = false;
                            return "null";
                        }
                        if (Prefix)
                            return "lastItem." + Path + "DisplayName";

                        return Path + "DisplayName";
                }
            suc = false;
            return "";
        }
        /// <summary>
        /// Resolves the Application_ that Path points to inside item through reflection. Example:
        /// Path "A.B." splits to ["A", "B"], so last false reads item.A.B and last true reads
        /// item.B. An empty Path casts item itself, and a result of another type becomes null.
        /// </summary>
        protected Application_ GetItem(object item, bool last)
        {
            if (Path.Trim() == "")
                return item as Application_;
            string[] paths = Path.TrimEnd('.').Split('.');
            object obj = item;
            if (last)
            {
                // Each named property must exist on the object's runtime type, as GetProperty
                // returns null for a missing one and the next call then fails.
                System.Reflection.PropertyInfo pf = obj.GetType().GetProperty(paths[paths.Length - 1]);
                obj = pf.GetValue(obj, null);
            }
            else
            {
                for (int i = 0; i < paths.Length; ++i)
                {
                    System.Reflection.PropertyInfo pf = obj.GetType().GetProperty(paths[i]);
                    obj = pf.GetValue(obj, null);
                }
            }
            return obj as Application_;
        }
        /// <summary>
        /// Non-refresh overload: a filter node that was compiled before is taken from the cache.
        /// </summary>
        public void InitQuery(IExpressionNode pexpr)
        {
            InitQuery(pexpr, false);
        }
        /// <summary>
        /// The current filter as an expression tree for IQueryable sources and as a compiled
        /// delegate for in-memory sources. Both are always set together.
        /// </summary>
        protected Func<Application_, bool> _currFilter0 = null;
        protected System.Linq.Expressions.Expression<Func<Application_, bool>> _currFilter = null;

        protected IExpressionNode LocalFilterExpr = null;
        /// <summary>
        /// Code text of the last compiled filter, written by pexpr.Output and restored from the
        /// cache on a hit.
        /// </summary>
        public string FilterExprCode = "";
        public IExpressionNode CurrFilterExpr = null;
        public IExpressionNode BuildinFilterExpr = null;
        /// <summary>
        /// Compiles pexpr into the current filter, merged with the global filter when one exists,
        /// and caches the result under the node. With refresh set, the cache is bypassed and the
        /// entry is replaced. A null pexpr yields only the global filter, or no filter at all.
        /// </summary>
        public void InitQuery(IExpressionNode pexpr, bool refresh)
        {
            LocalFilterExpr = pexpr;
            System.Collections.ArrayList al;
            // A null filter is cached under _nullExprKey.
            IExpressionNode key = (pexpr != null ? pexpr : _nullExprKey);
            lock (Predicates)
            {
            // The lock spans lookup, compile and store, since Predicates is shared by every
            // provider.
            if (refresh || !Predicates.TryGetValue(key, out al))
            {
                al = new System.Collections.ArrayList();
                System.Linq.Expressions.Expression<Func<Application_, bool>> local_pred = null;
                if (pexpr != null)
                {
                    // The global filter's parameter is reused so the local body and the global
                    // body can be joined into one lambda.
                    System.Linq.Expressions.ParameterExpression d = (BuildinFilter == null) ? System.Linq.Expressions.Expression.Parameter(typeof(Application_ ), "d") : BuildinFilter.Parameters[0];
                    System.Linq.Expressions.Expression expr = pexpr.Output(d, out FilterExprCode);
                    local_pred = System.Linq.Expressions.Expression.Lambda<Func<Application_, bool>>(expr, d);
                }
                else
                    local_pred = null;
                // Without a global filter the local predicate is used as is, and null stays null,
                // meaning no filtering.
                if (BuildinFilter == null)
                {
                    _currFilter = local_pred;
                    _currFilter0 = (_currFilter == null) ? null : _currFilter.Compile();
                }
                else
                {
                    // The result is (!d.IsRecorded || global) && local. Items whose IsRecorded is
                    // false pass the global part and are judged by the local filter alone.
                    if (local_pred != null)
                    {
                        System.Linq.Expressions.ParameterExpression d = BuildinFilter.Parameters[0];
                        System.Linq.Expressions.UnaryExpression ue1 = System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.PropertyOrField(d, "IsRecorded"));
                        System.Linq.Expressions.BinaryExpression be1 = System.Linq.Expressions.Expression.OrElse(ue1, BuildinFilter.Body);
                        _currFilter = System.Linq.Expressions.Expression.Lambda<Func<Application_, bool>>(System.Linq.Expressions.Expression.AndAlso(be1, local_pred.Body), d);
                        _currFilter0 = _currFilter.Compile();
                    }
                    else
                    {
                        // No local filter: only the guarded global part remains, so this branch
                        // still produces a filter.
                        System.Linq.Expressions.ParameterExpression d = BuildinFilter.Parameters[0];
                        System.Linq.Expressions.UnaryExpression ue1 = System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.PropertyOrField(d, "IsRecorded"));
                        System.Linq.Expressions.BinaryExpression be1 = System.Linq.Expressions.Expression.OrElse(ue1, BuildinFilter.Body);
                        _currFilter = System.Linq.Expressions.Expression.Lambda<Func<Application_, bool>>(be1, d);
                        _currFilter0 = _currFilter.Compile();
                    }
                }
                // The entry order must match the reads on a cache hit: expression, code text,
                // delegate.
                al.Add(_currFilter);
                al.Add(FilterExprCode);
                al.Add(_currFilter0);
                // On refresh an existing entry is replaced; otherwise Add is used, and the lookup
                // just done shows that the key is absent.
                if (refresh && Predicates.ContainsKey(key))
                    Predicates[key] = al;
                else
                    Predicates.Add(key, al);
            }
            else
            {
                _currFilter = al[0] as System.Linq.Expressions.Expression<Func<Application_, bool>>;
                FilterExprCode = al[1] as string;
                _currFilter0 = al[2] as Func<Application_, bool>;
            }
            }
            // CurrFilterExpr is set after the lock on every path; RepoSqlQuery turns it into SQL
            // filter text.
            CurrFilterExpr = pexpr;
        }
        /// <summary>
        /// Sets or extends the process-wide filter that InitQuery merges into every provider's
        /// filter. A null argument removes it. Each call clears Predicates, because the cached
        /// filters were compiled with the old global filter. Providers that already ran InitQuery
        /// keep their old filter until InitQuery runs again.
        /// </summary>
        public static string InitGlobalFilter(IExpressionNode pexpr)
        {
            // Null input resets both forms of the global filter, empties the cache and returns
            // empty code text.
            if (pexpr == null)
            {
                BuildinFilter = null;
                BuildinFilter0 = null;
                lock (Predicates) Predicates.Clear();
                return "";
            }
            if (Predicates != null)
                lock (Predicates) Predicates.Clear();
            string code;
            // The first global filter gets a new parameter; later ones reuse it so the bodies can
            // be joined.
            if (BuildinFilter == null)
            {
                System.Linq.Expressions.ParameterExpression d = System.Linq.Expressions.Expression.Parameter(typeof(Application_), "d");
                System.Linq.Expressions.Expression expr = pexpr.Output(d, true, out code);
                BuildinFilter = System.Linq.Expressions.Expression.Lambda<Func<Application_, bool>>(expr, d);
                BuildinFilter0 = BuildinFilter.Compile();
            }
            else
            {
                // Later calls AND the new filter onto the existing one: F1 followed by F2 gives F1
                // && F2. The return value is the code text of F2 alone.
                System.Linq.Expressions.ParameterExpression d = BuildinFilter.Parameters[0];
                System.Linq.Expressions.Expression expr = pexpr.Output(d, true, out code);
                System.Linq.Expressions.BinaryExpression be1 = System.Linq.Expressions.Expression.AndAlso(BuildinFilter.Body, expr);
                BuildinFilter = System.Linq.Expressions.Expression.Lambda<Func<Application_, bool>>(be1, d);
                BuildinFilter0 = BuildinFilter.Compile();
            }
            return code;
        }
        /// <summary>
        /// Drops one cached compiled filter, so the next InitQuery with that node compiles again.
        /// </summary>
        public void RemoveFilter(IExpressionNode key)
        {
            lock (Predicates) Predicates.Remove(key);
        }

        /// <summary>
        /// Renders the query as SQL text. The sort chain writes the order terms, key columns not
        /// already in the order are appended, and the filter built from lastItem, the current
        /// filter and the context's Application_ filter are ANDed into the filter text. Joins
        /// needed along the way are collected in joins. It returns null with suc false when the
        /// lastItem filter cannot be built.
        /// </summary>
        public SqlQueryExpr RepoSqlQuery(CallContext cntx, Application_RepoBase repo, IRepoSpecs rspecs, Application_ lastItem, out bool suc, out SetRefTree joins)
        {
            // When no key names were given, they are taken from the key tokens.
            if (_keys == null && _skeys!=null)
            {
                System.Collections.Generic.List<string> l = new System.Collections.Generic.List<string>();
                foreach (SortToken c in _skeys)
                    l.Add(c.Name);
                _keys = l.ToArray();
            }
            suc = true;
            string outstr;
            SqlQueryExpr sqle = new SqlQueryExpr();
            joins = new SetRefTree();
            // The chosen sort chain writes its order terms first, so key columns can only follow
            // it.
            Sorter.ToSql(cntx, rspecs, sqle, joins);

            // Key columns follow the chosen sort in the same direction. Example: sorting by Name
            // descending with keys {"ID"} adds ID descending after Name. If ID was already chosen,
            // it sits on ForwardPath and is skipped, so it appears once.
            if (_keys != null && _keys.Length > 0)
            {
                IEnumerable<SortToken> keySorter = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                SortToken[] keyPath = Sorter.ForwardPath;
                foreach (SortToken tk in keySorter)
                {
                    // Keys are not added right after an entity-access token or after CurrentTable,
                    // since those do not sort the main table directly.
                    if (tk.IsEntityAccess || (tk.PrevBy!=null && tk.PrevBy.IsEntityAccess))
                        continue;
                    
                    bool cqLead = false;
                    foreach (SortToken kt in keyPath)
                    {
                        if (kt.Name == tk.Name)
                        {
                            cqLead = true;
                            break;
                        }
                    }
                    if (cqLead) continue;
                    tk.CurrDir = Sorter.CurrDir;
                    tk.ToSql(cntx, rspecs, sqle, joins);
                }
            }

            System.Linq.Expressions.Expression<Func<Application_, bool>> seqPred = null;
            Func<Application_, bool> seqPred0 = null;

            System.Linq.Expressions.ParameterExpression para;
            // The parameter follows the compiled filter's parameter when there is one, matching
            // what GenQuery uses, so the GenSeqPredicates cache entry fits both.
            if (_currFilter != null) para = _currFilter.Parameters[0];
            else
            {
                if (curr_lambda_para == null) curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(Application_), "d");
                para = curr_lambda_para;
            }

            IExpressionNode lastExpr = GenSeqPredicates(cntx, lastItem, _keys, para, out seqPred, out seqPred0, out suc);
            if (!suc) return null;
            // Resulting filter shapes: "( seq ) And ( cur ) And ( ctx )" with all three parts
            // present, "( cur ) And ( ctx )" without a last item, and each part on its own when it
            // is the only one present.
            if (lastExpr != null)
            {
                lastExpr.ToSql(cntx, rspecs, sqle, joins, lastItem, false, out outstr);
                if (CurrFilterExpr != null)
                {
                    SqlQueryExpr restExpr = new SqlQueryExpr();
                    CurrFilterExpr.ToSql(cntx, rspecs, restExpr, joins, lastItem, false, out outstr);
                    sqle.FilterExpr.Insert(0, "( ");
                    sqle.FilterExpr.Append(" ) And ( " + restExpr.FilterExpr + " )");
                }
                // The context filter counts only when it is an expression node; any other object
                // stored under "Application_" is ignored.
                if (cntx.ContextFilterExpr("Application_") != null && (cntx.ContextFilterExpr("Application_") is IExpressionNode))
                {
                    IExpressionNode en = cntx.ContextFilterExpr("Application_") as IExpressionNode;
                    SqlQueryExpr restExpr = new SqlQueryExpr();
                    en.ToSql(cntx, rspecs, restExpr, joins, lastItem, false, out outstr);
                    // With the current filter present, the text is already wrapped as "( seq ) And
                    // ( cur )", so the context part is appended without further parentheses.
                    if (CurrFilterExpr != null)
                        sqle.FilterExpr.Append(" And ( " + restExpr.FilterExpr + " )");
                    else
                    {
                        sqle.FilterExpr.Insert(0, "( ");
                        sqle.FilterExpr.Append(" ) And ( " + restExpr.FilterExpr + " )");
                    }
                }
            }
            else if (CurrFilterExpr != null)
            {
                // No last item: the current filter is written straight into the filter text, then
                // ANDed with the context filter if one exists.
                CurrFilterExpr.ToSql(cntx, rspecs, sqle, joins, lastItem, false, out outstr);
                if (cntx.ContextFilterExpr("Application_") != null && (cntx.ContextFilterExpr("Application_") is IExpressionNode))
                {
                    IExpressionNode en = cntx.ContextFilterExpr("Application_") as IExpressionNode;
                    SqlQueryExpr restExpr = new SqlQueryExpr();
                    en.ToSql(cntx, rspecs, restExpr, joins, lastItem, false, out outstr);
                    sqle.FilterExpr.Insert(0, "( ");
                    sqle.FilterExpr.Append(" ) And ( " + restExpr.FilterExpr + " )");
                }
            }
            else if (cntx.ContextFilterExpr("Application_") != null && (cntx.ContextFilterExpr("Application_") is IExpressionNode))
            {
                // Neither a last item nor a current filter: the context filter alone forms the
                // filter text.
                IExpressionNode en = cntx.ContextFilterExpr("Application_") as IExpressionNode;
                en.ToSql(cntx, rspecs, sqle, joins, lastItem, false, out outstr);
            }
            return sqle;
        }
    }

        /// <summary>
        /// Provider that sorts by ID. It gets no key columns because the sort itself is on ID.
        /// </summary>
        public class QueryFromID : QueryProvider
        {
            public QueryFromID(string[] keys)
                : base()
            {
                _keys = keys;
            }
            /// <summary>
            /// The copy shares the keys array and the parameter p with the original.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromID(_keys) { p = p ,  _keys = _keys };
            }
            /// <summary>
            /// Orders Source by ID, lets the chosen secondary sorts and key columns extend that
            /// order, then filters by the lastItem predicate and the compiled filter. Every failing
            /// step returns null with suc false.
            /// </summary>
            public override IEnumerable<Application_> GenQuery(CallContext cntx, Application_ lastItem, out bool suc)
            {
                IEnumerable<Application_> rt;
                suc = true;
                // An IQueryable source is ordered with an expression so the query stays
                // translatable; other sources use an in-memory lambda.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<Application_>)
                        rt = (Source as IQueryable<Application_>).OrderBy(d => d.ID);
                    else
                        rt = Source.OrderBy(d => d.ID);
                }
                else
                {
                    if (Source is IQueryable<Application_>)
                        rt = (Source as IQueryable<Application_>).OrderByDescending(d => d.ID);
                    else
                        rt = Source.OrderByDescending(d => d.ID);
                }

                // The chosen chain after the lead column appends its own sort terms, each of them
                // a ThenBy on the ordered result.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref rt, out suc);
                    if (!suc) return null;
                }

                // Same key rule as RepoSqlQuery, but applied through each key node's Append with
                // the lead column's direction.
                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> keySorter = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] keyPath = Sorter.ForwardPath;
                    foreach (SortToken tk in keySorter)
                    {
                        if (tk.IsEntityAccess || (tk.PrevBy!=null && tk.PrevBy.IsEntityAccess))
                            continue;

                        bool cqLead = false;
                        foreach (SortToken kt in keyPath)
                        {
                            if (kt.Name == tk.Name)
                            {
                                cqLead = true;
                                break;
                            }
                        }
                        if (cqLead) continue;
                        tk.CurrDir = Sorter.CurrDir;
                        SortNode next;
                        tk.Node.Append<Application_>(ref rt, (Sorter.Ascending), out next, out suc);
                        if (!suc) return null;
                    }
                }

                System.Linq.Expressions.Expression<Func<Application_, bool>> seqPred = null;
                Func<Application_, bool> seqPred0 = null;
                Func<Application_, bool> seqPred1 = null;
                System.Linq.Expressions.ParameterExpression para;
                // The shared parameter keeps the lastItem predicate and the compiled filter on one
                // lambda parameter, which AndAlso below needs.
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(Application_), "d");
                    para = curr_lambda_para;
                }

                GenSeqPredicates(cntx, lastItem, _keys, para, out seqPred, out seqPred0, out suc);
                if (!suc) return null;
                // Both predicates are joined as an expression for IQueryable and as the two
                // compiled delegates for in-memory sources. The joined expression is never
                // compiled; seqPred1 calls both delegates instead.
                if (_currFilter != null)
                {
                    if (seqPred != null)
                    {
                        seqPred = System.Linq.Expressions.Expression.Lambda<Func<Application_, bool>>(System.Linq.Expressions.Expression.AndAlso(seqPred.Body, _currFilter.Body), para);
                        seqPred1 = (d1) => seqPred0(d1) && _currFilter0(d1);
                    }
                    else
                    {
                        seqPred = _currFilter;
                        seqPred0 = _currFilter0;
                    }
                }
                // A queryable result is filtered with the expression tree; an in-memory one uses
                // the joined delegates, or the single one when there is no lastItem predicate.
                if (seqPred != null)
                {
                    if (rt is IQueryable<Application_>)
                        rt = (rt as IQueryable<Application_>).Where(seqPred);
                    else
                        rt = rt.Where(seqPred1 != null ? seqPred1 : seqPred0);
                }
                return rt;
            }
        }
        /// <summary>
        /// Provider that sorts by Name, receiving "ID" from GetSortOptions as its key column.
        /// </summary>
        public class QueryFromName : QueryProvider
        {
            public QueryFromName(string[] keys)
                : base()
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromName(_keys) { p = p ,  _keys = _keys };
            }
            /// <summary>
            /// Same steps as QueryFromID.GenQuery with Name as the first sort key; the ID key then
            /// orders items that share a Name.
            /// </summary>
            public override IEnumerable<Application_> GenQuery(CallContext cntx, Application_ lastItem, out bool suc)
            {
                IEnumerable<Application_> rt;
                suc = true;
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<Application_>)
                        rt = (Source as IQueryable<Application_>).OrderBy(d => d.Name);
                    else
                        rt = Source.OrderBy(d => d.Name);
                }
                else
                {
                    if (Source is IQueryable<Application_>)
                        rt = (Source as IQueryable<Application_>).OrderByDescending(d => d.Name);
                    else
                        rt = Source.OrderByDescending(d => d.Name);
                }

                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref rt, out suc);
                    if (!suc) return null;
                }

                // With keys {"ID"}, ID is appended after Name in the lead direction unless the
                // user already chose it in the chain.
                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> keySorter = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] keyPath = Sorter.ForwardPath;
                    foreach (SortToken tk in keySorter)
                    {
                        if (tk.IsEntityAccess || (tk.PrevBy!=null && tk.PrevBy.IsEntityAccess))
                            continue;

                        bool cqLead = false;
                        foreach (SortToken kt in keyPath)
                        {
                            if (kt.Name == tk.Name)
                            {
                                cqLead = true;
                                break;
                            }
                        }
                        if (cqLead) continue;
                        tk.CurrDir = Sorter.CurrDir;
                        SortNode next;
                        tk.Node.Append<Application_>(ref rt, (Sorter.Ascending), out next, out suc);
                        if (!suc) return null;
                    }
                }

                System.Linq.Expressions.Expression<Func<Application_, bool>> seqPred = null;
                Func<Application_, bool> seqPred0 = null;
                Func<Application_, bool> seqPred1 = null;
                System.Linq.Expressions.ParameterExpression para;
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(Application_), "d");
                    para = curr_lambda_para;
                }

                GenSeqPredicates(cntx, lastItem, _keys, para, out seqPred, out seqPred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (seqPred != null)
                    {
                        seqPred = System.Linq.Expressions.Expression.Lambda<Func<Application_, bool>>(System.Linq.Expressions.Expression.AndAlso(seqPred.Body, _currFilter.Body), para);
                        seqPred1 = (d1) => seqPred0(d1) && _currFilter0(d1);
                    }
                    else
                    {
                        seqPred = _currFilter;
                        seqPred0 = _currFilter0;
                    }
                }
                if (seqPred != null)
                {
                    if (rt is IQueryable<Application_>)
                        rt = (rt as IQueryable<Application_>).Where(seqPred);
                    else
                        rt = rt.Where(seqPred1 != null ? seqPred1 : seqPred0);
                }
                return rt;
            }
        }
        /// <summary>
        /// Provider that sorts by DisplayName, receiving "ID" from GetSortOptions as its key
        /// column.
        /// </summary>
        public class QueryFromDisplayName : QueryProvider
        {
            public QueryFromDisplayName(string[] keys)
                : base()
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromDisplayName(_keys) { p = p ,  _keys = _keys };
            }
            /// <summary>
            /// Same steps as QueryFromID.GenQuery with DisplayName as the first sort key. For
            /// in-memory sources the default string comparer places null DisplayName values first
            /// when ascending.
            /// </summary>
            public override IEnumerable<Application_> GenQuery(CallContext cntx, Application_ lastItem, out bool suc)
            {
                IEnumerable<Application_> rt;
                suc = true;
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<Application_>)
                        rt = (Source as IQueryable<Application_>).OrderBy(d => d.DisplayName);
                    else
                        rt = Source.OrderBy(d => d.DisplayName);
                }
                else
                {
                    if (Source is IQueryable<Application_>)
                        rt = (Source as IQueryable<Application_>).OrderByDescending(d => d.DisplayName);
                    else
                        rt = Source.OrderByDescending(d => d.DisplayName);
                }

                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref rt, out suc);
                    if (!suc) return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> keySorter = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    SortToken[] keyPath = Sorter.ForwardPath;
                    foreach (SortToken tk in keySorter)
                    {
                        if (tk.IsEntityAccess || (tk.PrevBy!=null && tk.PrevBy.IsEntityAccess))
                            continue;

                        bool cqLead = false;
                        foreach (SortToken kt in keyPath)
                        {
                            if (kt.Name == tk.Name)
                            {
                                cqLead = true;
                                break;
                            }
                        }
                        if (cqLead) continue;
                        tk.CurrDir = Sorter.CurrDir;
                        SortNode next;
                        tk.Node.Append<Application_>(ref rt, (Sorter.Ascending), out next, out suc);
                        if (!suc) return null;
                    }
                }

                System.Linq.Expressions.Expression<Func<Application_, bool>> seqPred = null;
                Func<Application_, bool> seqPred0 = null;
                Func<Application_, bool> seqPred1 = null;
                System.Linq.Expressions.ParameterExpression para;
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(Application_), "d");
                    para = curr_lambda_para;
                }

                GenSeqPredicates(cntx, lastItem, _keys, para, out seqPred, out seqPred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (seqPred != null)
                    {
                        seqPred = System.Linq.Expressions.Expression.Lambda<Func<Application_, bool>>(System.Linq.Expressions.Expression.AndAlso(seqPred.Body, _currFilter.Body), para);
                        seqPred1 = (d1) => seqPred0(d1) && _currFilter0(d1);
                    }
                    else
                    {
                        seqPred = _currFilter;
                        seqPred0 = _currFilter0;
                    }
                }
                if (seqPred != null)
                {
                    if (rt is IQueryable<Application_>)
                        rt = (rt as IQueryable<Application_>).Where(seqPred);
                    else
                        rt = rt.Where(seqPred1 != null ? seqPred1 : seqPred0);
                }
                return rt;
            }
        }
        /// <summary>
        /// Sort node for the ID column. It adds an ID term to a LINQ query or to the SQL order text
        /// and names the other columns that may follow it.
        /// </summary>
        public class IDSort : SortNode
        {
            public IDSort()
            {
            }
            /// <summary>
            /// The flags only set inherited properties; GetSortOptions uses this overload and
            /// loadOptions the four-flag one.
            /// </summary>
            public IDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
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
            public override string Name { get { return "ID"; } }
            public override string Property { get { return "ID"; } }
            /// <summary>
            /// This column is never followed through Next, and assignments to Next are discarded.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Appends this node's term and then lets the chosen following node append its own
            /// terms, so the whole chain runs in order. Append returns this node as next.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode nxt;
                this.Append(ref Enum, out nxt, out Suc);
                if (nxt.CurrThenBy != null && Suc)
                    nxt.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                // A null direction means the node's own Ascending value is used.
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Adds an ID key to Enum, in the given direction or the node's own. The key reads ID
            /// from the provider's Accessor expression when one is set, or else from the lambda
            /// parameter, which is the provider's shared parameter or a new one.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                System.Linq.Expressions.Expression<Func<T, string>> KeySelect;
                System.Linq.Expressions.ParameterExpression d;
                // Reusing Provider.p keeps this key on the same parameter as the expressions built
                // before it.
                if (Provider.p == null) d = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                else d = Provider.p;
                if (Provider.Accessor == null)
                {
                    System.Linq.Expressions.MemberExpression me1 = System.Linq.Expressions.Expression.PropertyOrField(d, "ID");
                    KeySelect = System.Linq.Expressions.Expression.Lambda(me1, d) as System.Linq.Expressions.Expression<Func<T, string>>;
                }
                else
                {
                    System.Linq.Expressions.MemberExpression me1 = System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "ID");
                    KeySelect = System.Linq.Expressions.Expression.Lambda(me1, d) as System.Linq.Expressions.Expression<Func<T, string>>;
                }
                Func<T, string> key = KeySelect.Compile();
                // IOrderedQueryable must be tested before IQueryable, as every ordered query is
                // also a query. The test order makes an ordered source get ThenBy, keeping its
                // earlier keys, while an unordered one starts with OrderBy; enumerables follow the
                // same rule with the compiled key.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelect);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelect);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelect);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(key);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(key);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(key);
                    else Enum = Enum.OrderByDescending(key);
                }
            }
            /// <summary>
            /// Variant given the parameter and the expression to read ID from. It stores p on the
            /// provider so later nodes built on this provider share it.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                Provider.p = p;
                System.Linq.Expressions.Expression<Func<T, string>> KeySelect = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "ID"), p) as System.Linq.Expressions.Expression<Func<T, string>>;
                Func<T, string> key = KeySelect.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelect);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelect);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelect);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(key);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(key);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(key);
                    else Enum = Enum.OrderByDescending(key);
                }
            }
            /// <summary>
            /// Adds an ID term to the SQL order text, preceded by ", " when terms exist already.
            /// Without an appended path the column is qualified by the mapped dbo schema and the
            /// quoted Applications table; with one, by CurrentPath. Example: one earlier term and
            /// descending gives ", " then the qualified ID column then " DESC".
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string cs = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(cs + rspecs.mapSchema("dbo") + rspecs._elq + "Applications" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(cs + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Lists the columns that may follow ID: Name, then DisplayName.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> options = new List<SortNode>(
                    new SortNode[] { new NameSort(false, false, false, false), new DisplayNameSort(true, false, false, false) }
                );
                // Inside a nested chain the options are marked as not top-level, and the first
                // CurrentTable node offered by the previous node is added as well.
                if (!IsTopChain)
                {
                    foreach (SortNode n in options)
                        n.IsTopChain = false;
                    if (PrevBy != null)
                    {
                        foreach (SortNode n in PrevBy.ThenBys)
                        {
                            if (n is CurrTableSortBase)
                            {
                                options.Add(n);
                                break;
                            }
                        }
                    }
                }
                _thenBys = options.ToArray();
            }
        }
        /// <summary>
        /// Sort node for the Name column; apart from the column name it matches IDSort.
        /// </summary>
        public class NameSort : SortNode
        {
            public NameSort()
            {
            }
            public NameSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public NameSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }
            public override SortNode CreateNode()
            {
                return new NameSort();
            }
            public override string Name { get { return "Name"; } }
            public override string Property { get { return "Name"; } }
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Same chaining as IDSort.UpdateQuery, with this node as the one that may carry a
            /// following sort.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode nxt;
                this.Append(ref Enum, out nxt, out Suc);
                if (nxt.CurrThenBy != null && Suc)
                    nxt.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Adds a Name key with the same parameter, accessor and ordering rules as
            /// IDSort.Append.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                System.Linq.Expressions.Expression<Func<T, string>> KeySelect;
                System.Linq.Expressions.ParameterExpression d;
                if (Provider.p == null) d = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                else d = Provider.p;
                if (Provider.Accessor == null)
                {
                    System.Linq.Expressions.MemberExpression me1 = System.Linq.Expressions.Expression.PropertyOrField(d, "Name");
                    KeySelect = System.Linq.Expressions.Expression.Lambda(me1, d) as System.Linq.Expressions.Expression<Func<T, string>>;
                }
                else
                {
                    System.Linq.Expressions.MemberExpression me1 = System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "Name");
                    KeySelect = System.Linq.Expressions.Expression.Lambda(me1, d) as System.Linq.Expressions.Expression<Func<T, string>>;
                }
                Func<T, string> key = KeySelect.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelect);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelect);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelect);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(key);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(key);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(key);
                    else Enum = Enum.OrderByDescending(key);
                }
            }
            /// <summary>
            /// Reads Name from the given expression and stores p on the provider, as in IDSort.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                Provider.p = p;
                System.Linq.Expressions.Expression<Func<T, string>> KeySelect = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "Name"), p) as System.Linq.Expressions.Expression<Func<T, string>>;
                Func<T, string> key = KeySelect.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelect);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelect);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelect);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(key);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(key);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(key);
                    else Enum = Enum.OrderByDescending(key);
                }
            }
            /// <summary>
            /// Writes the Name order term under the same qualification rules as IDSort.ToSql.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string cs = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(cs + rspecs.mapSchema("dbo") + rspecs._elq + "Applications" + rspecs._erq + "." + rspecs._elq + "Name" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(cs + sqlexpr.CurrentPath + rspecs._elq + "Name" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Columns that may follow Name: ID, then DisplayName, plus the CurrentTable node
            /// inside a nested chain.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> options = new List<SortNode>(
                    new SortNode[] { new IDSort(false, false, false, false), new DisplayNameSort(true, false, false, false) }
                );
                if (!IsTopChain)
                {
                    foreach (SortNode n in options)
                        n.IsTopChain = false;
                    if (PrevBy != null)
                    {
                        foreach (SortNode n in PrevBy.ThenBys)
                        {
                            if (n is CurrTableSortBase)
                            {
                                options.Add(n);
                                break;
                            }
                        }
                    }
                }
                _thenBys = options.ToArray();
            }
        }
        /// <summary>
        /// Sort node for the DisplayName column, the one nullable column of the three.
        /// </summary>
        public class DisplayNameSort : SortNode
        {
            public DisplayNameSort()
            {
            }
            public DisplayNameSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public DisplayNameSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }
            public override SortNode CreateNode()
            {
                return new DisplayNameSort();
            }
            public override string Name { get { return "DisplayName"; } }
            public override string Property { get { return "DisplayName"; } }
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Same chaining as IDSort.UpdateQuery.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode nxt;
                this.Append(ref Enum, out nxt, out Suc);
                if (nxt.CurrThenBy != null && Suc)
                    nxt.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Adds a DisplayName key with the rules of IDSort.Append; null values are ordered by
            /// whatever comparer or provider runs the query.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                System.Linq.Expressions.Expression<Func<T, string>> KeySelect;
                System.Linq.Expressions.ParameterExpression d;
                if (Provider.p == null) d = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                else d = Provider.p;
                if (Provider.Accessor == null)
                {
                    System.Linq.Expressions.MemberExpression me1 = System.Linq.Expressions.Expression.PropertyOrField(d, "DisplayName");
                    KeySelect = System.Linq.Expressions.Expression.Lambda(me1, d) as System.Linq.Expressions.Expression<Func<T, string>>;
                }
                else
                {
                    System.Linq.Expressions.MemberExpression me1 = System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "DisplayName");
                    KeySelect = System.Linq.Expressions.Expression.Lambda(me1, d) as System.Linq.Expressions.Expression<Func<T, string>>;
                }
                Func<T, string> key = KeySelect.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelect);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelect);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelect);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(key);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(key);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(key);
                    else Enum = Enum.OrderByDescending(key);
                }
            }
            /// <summary>
            /// Reads DisplayName from the given expression and stores p on the provider, as in
            /// IDSort.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                Provider.p = p;
                System.Linq.Expressions.Expression<Func<T, string>> KeySelect = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "DisplayName"), p) as System.Linq.Expressions.Expression<Func<T, string>>;
                Func<T, string> key = KeySelect.Compile();
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelect);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelect);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelect);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(key);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(key);
                }
                else
                {
                    if (asc) Enum = Enum.OrderBy(key);
                    else Enum = Enum.OrderByDescending(key);
                }
            }
            /// <summary>
            /// Writes the DisplayName order term under the same qualification rules as
            /// IDSort.ToSql.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string cs = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(cs + rspecs.mapSchema("dbo") + rspecs._elq + "Applications" + rspecs._erq + "." + rspecs._elq + "DisplayName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(cs + sqlexpr.CurrentPath + rspecs._elq + "DisplayName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Columns that may follow DisplayName: ID, then Name, plus the CurrentTable node
            /// inside a nested chain.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> options = new List<SortNode>(
                    new SortNode[] { new IDSort(false, false, false, false), new NameSort(false, false, false, false) }
                );
                if (!IsTopChain)
                {
                    foreach (SortNode n in options)
                        n.IsTopChain = false;
                    if (PrevBy != null)
                    {
                        foreach (SortNode n in PrevBy.ThenBys)
                        {
                            if (n is CurrTableSortBase)
                            {
                                options.Add(n);
                                break;
                            }
                        }
                    }
                }
                _thenBys = options.ToArray();
            }
        }
        /// <summary>
        /// Sort node behind the CurrentTable option. It sorts nothing itself: Append hands the work
        /// to the node in Next, and ToSql resets the SQL path so later columns refer to the main
        /// table.
        /// </summary>
        public class CurrTableSort : CurrTableSortBase
        {
            public override string SetTypeID { get { { return "Application_SetDS"; } } }
            SortNode _next = null;
            public CurrTableSort()
            {
                // Marked as entity access, so NextSorters offers the next columns straight after
                // it and the providers skip key columns that follow it.
                IsEntityAccess = true;
            }
            public override string Name { get { return "CurrentTable"; } }
            public override string Property { get { return "CurrentTable"; } }
            /// <summary>
            /// Unlike the column nodes, the following node is held in Next and can be replaced.
            /// </summary>
            public override SortNode Next { get { return _next; } set { _next = value; } }
            public override SortNode CreateNode()
            {
                return new CurrTableSort();
            }
            /// <summary>
            /// nxt is null when Next is unset, so it is checked before its CurrThenBy is read.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode nxt;
                this.Append(ref Enum, out nxt, out Suc);
                if (nxt != null && nxt.CurrThenBy != null && Suc)
                    nxt.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Passes this node's parameter to Next and clears Next's accessor, so Next sorts on
            /// the item itself rather than through a nested path. With no Next nothing is added and
            /// next stays null.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Next.Provider.p = Provider.p;
                    Next.Provider.Accessor = null;
                    Next.Append<T>(ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Same hand-off, but with the given parameter; the accessor expression cac is not
            /// passed on.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Next.Provider.p = p;
                    Next.Provider.Accessor = null;
                    Next.Append<T>(ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Adds no order term. It clears the current join and path so the next column is
            /// qualified by the main table again.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                joins.CurrentRef = null;
                sqlexpr.CurrentPath = "";
                sqlexpr.PathAppended = false;
            }
            /// <summary>
            /// No options are loaded, so this node has no following columns of its own.
            /// </summary>
            protected override void loadOptions()
            { }
        }
    }
}
