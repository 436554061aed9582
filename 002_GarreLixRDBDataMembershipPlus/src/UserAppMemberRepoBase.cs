/*
 * Declares the abstract repository base for UserAppMember entities and implements its
 * query-building side. GetSortOptions builds a fresh tree of SortToken nodes on each call, and
 * _buildSorter walks that tree along a caller's order tokens. GetRepoQuery and NextFilters then
 * use the lead node's Provider to parse filter tokens into a UserAppMemberFilter tree, and
 * NextSorters and NextFilters list the tokens an interactive query editor may offer next. The
 * nested QueryProvider renders an item's fields as expression text and compiles sequence filters
 * for a given last item into cached LINQ predicates. Storage work is left to the abstract Repo*
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using MembershipPlusResources = GarreLix.RDB.Data.MembershipPlus.Resources.StringResources;


using GarreLix.RDB.Data;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserAppMemberRepoBase : IJointSet
    {
        /// <summary>
        /// Backing store for RDBContext. No member of this class reads it, so only subclasses or
        /// outside callers give it meaning.
        /// </summary>
        private MembershipPlusRepoBase rdbContext;
        
        public abstract string NextJoin(string membname, string psetid);
        
        public abstract bool RepoDoesExist(CallContext cntx);
        
        public abstract UserAppMemberUpdateResult RepoAddOrUpdate(CallContext cntx, UserAppMember entity);
        
        public abstract void RepoRemove(CallContext cntx, UserAppMember entity);
        
        /// <summary>
        /// Takes the ApplicationID and UserID pair, the same two fields GetRepoQuery uses as its
        /// default ordering.
        /// </summary>
        public abstract UserAppMember RepoLookupByKey(CallContext cntx, string _ApplicationID, string _UserID);

        /// <summary>
        /// excludedSets and futherDrillSets are passed through unchanged; how they limit the loaded
        /// graph is decided by the implementing subclass.
        /// </summary>
        public abstract UserAppMember RepoLoadEntityGraphRecurs(CallContext cntx, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
        
        public abstract List<UserAppMember> RepoLookupByNature(CallContext cntx, string _ApplicationID, string _UserID);
        
        public abstract Tuple<string, bool> RepoLoadEntityComment(CallContext cntx, string _ApplicationID, string _UserID);

        public abstract Tuple<byte[], bool> RepoLoadEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID);
        
        public abstract void RepoUpdateEntityComment(CallContext cntx, string _ApplicationID, string _UserID, string data);
        
        public abstract void RepoUpdateEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID, DateTime? _IconLastModified, String _IconMime, byte[] data);
        
        public abstract Application_ LoadUpperApplication_Ref(CallContext cntx, UserAppMember entity);
        
        public abstract User LoadUpperUserRef(CallContext cntx, UserAppMember entity);
        
        /// <summary>
        /// Plain read/write access to rdbContext with no checks, so it stays null until a caller
        /// assigns it.
        /// </summary>
        public MembershipPlusRepoBase RDBContext
        {
            get
            {
                return this.rdbContext;
            }
            set
            {
                this.rdbContext = value;
            }
        }
        
        /// <summary>
        /// Builds a query pointer: it resolves the order tokens into a sort chain, merges the
        /// query's filter tokens with the set's own SetFilter, parses the merged text with the lead
        /// node's provider, and returns the lead SortToken. The abstract RepoQuery* and paging
        /// members take this pointer.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, UserAppMemberSet set)
        {
            // With no query expression, the result orders by ApplicationID and then UserID and
            // uses no filter tokens, although set.SetFilter below can still add a filter.
            if ((qexpr == null))
            {
                qexpr = new QueryExpresion();
                qexpr.OrderTks = new List<QToken>();
                qexpr.OrderTks.Add(new QToken {
                            TkName = "ApplicationID"});
                qexpr.OrderTks.Add(new QToken {
                            TkName = "UserID"});
            }
            SortToken start;
            // BuildSorter strips comma tokens from qexpr.OrderTks in place and throws on an
            // unknown token. Only the lead node is kept here, because parsing and InitQuery run
            // through start.Provider.
            BuildSorter(qexpr.OrderTks, out start);
            IExpressionNode root = new UserAppMemberFilter();
            // Filter tokens are joined with single spaces. For example, the tokens a, ==, b become
            // the text "a == b".
            String filterexpr = "";
            if (((qexpr != null) 
                        && ((qexpr.FilterTks != null) && (qexpr.FilterTks.Count > 0))))
            {
                foreach (QToken tk in qexpr.FilterTks)
                    filterexpr = (filterexpr + ((filterexpr == "") ? "" : " ") + tk.TkName);
            }
            // A set filter is combined with the token filter through a logical AND, with each side
            // in parentheses. For example, token text T and set filter S give "( T ) && ( S )".
            if ((!string.IsNullOrEmpty(set.SetFilter)))
            {
                if ((string.IsNullOrEmpty(filterexpr)))
                    filterexpr = set.SetFilter;
                else
                    filterexpr = ((((("( " + filterexpr) + " ) && ( ") + set.SetFilter)
                                + " )"));
            }
            if ((filterexpr != ""))
            {
                // ParseBlock fills root and returns the node where parsing ended. A complete
                // expression must close back at root.
                IExpressionNode pnode = start.Provider.ParseBlock(root, filterexpr);
                // Any other node, for example an unclosed group, means the text did not form one
                // whole expression, and no query is built.
                if ((pnode != root))
                    throw new Exception("filter expression error");
                (start.Provider as QueryProvider).InitQuery(root);
            }
            // Returns the first node of the sort chain, not the last token that _buildSorter
            // resolved.
            return start;
        }
        
        /// <summary>
        /// Builds new SortToken objects on every call. _buildSorter sets CurrDir and IsNodeSelected
        /// on these nodes, so those changes stay local to one build and never reach another
        /// caller's tree.
        /// </summary>
        public static List<SortToken> GetSortOptions(bool BackTracking = false)
        {
            List<SortToken> sorts = new List<SortToken>();
            // auxsorts collects the ApplicationID and UserID nodes offered as follow-ups under the
            // two reference nodes and the current-table node. sorts holds the top-level choices.
            List<SortToken> auxsorts = new List<SortToken>();
            SortToken tmp;
            // Index 0 goes only into auxsorts. Index 1, built the same way, appears in both lists,
            // so the top level and the follow-up lists hold separate node objects.
            tmp = new SortToken(new QueryFromApplicationID(new string[] {
                                        "UserID"}), new ApplicationIDSort(false, false, false), 0);
            auxsorts.Add(tmp);
            tmp = new SortToken(new QueryFromApplicationID(new string[] {
                                        "UserID"}), new ApplicationIDSort(false, false, false), 1);
            sorts.Add(tmp);
            auxsorts.Add(tmp);
            // The UserID pair repeats the ApplicationID pattern. Index 2 is auxiliary only, and
            // index 3 is shared. Each lists ApplicationID as the key that can follow it.
            tmp = new SortToken(new QueryFromUserID(new string[] {
                                        "ApplicationID"}), new UserIDSort(false, false, false), 2);
            auxsorts.Add(tmp);
            tmp = new SortToken(new QueryFromUserID(new string[] {
                                        "ApplicationID"}), new UserIDSort(false, false, false), 3);
            sorts.Add(tmp);
            auxsorts.Add(tmp);
            // From here on, each field node lists both ApplicationID and UserID as follow-up keys
            // and is added only to the top-level list.
            tmp = new SortToken(new QueryFromEmail(new string[] {
                                        "ApplicationID",
                                        "UserID"}), new EmailSort(false, false, false), 4);
            sorts.Add(tmp);
            tmp = new SortToken(new QueryFromAcceptChatInvitation(new string[] {
                                        "ApplicationID",
                                        "UserID"}), new AcceptChatInvitationSort(true, true, false), 5, true);
            sorts.Add(tmp);
            tmp = new SortToken(new QueryFromAcceptLanguages(new string[] {
                                        "ApplicationID",
                                        "UserID"}), new AcceptLanguagesSort(true, false, false), 6);
            sorts.Add(tmp);
            tmp = new SortToken(new QueryFromIconLastModified(new string[] {
                                        "ApplicationID",
                                        "UserID"}), new IconLastModifiedSort(true, true, false), 7);
            sorts.Add(tmp);
            tmp = new SortToken(new QueryFromIconMime(new string[] {
                                        "ApplicationID",
                                        "UserID"}), new IconMimeSort(true, false, false), 8);
            sorts.Add(tmp);
            tmp = new SortToken(new QueryFromLastActivityDate(new string[] {
                                        "ApplicationID",
                                        "UserID"}), new LastActivityDateSort(true, true, false), 9);
            sorts.Add(tmp);
            tmp = new SortToken(new QueryFromLastStatusChange(new string[] {
                                        "ApplicationID",
                                        "UserID"}), new LastStatusChangeSort(true, true, false), 10);
            sorts.Add(tmp);
            tmp = new SortToken(new QueryFromMemberStatus(new string[] {
                                        "ApplicationID",
                                        "UserID"}), new MemberStatusSort(true, false, false), 11);
            sorts.Add(tmp);
            tmp = new SortToken(new QueryFromSearchListing(new string[] {
                                        "ApplicationID",
                                        "UserID"}), new SearchListingSort(true, true, false), 12, true);
            sorts.Add(tmp);
            // Each reference node gets a fresh array copy of auxsorts as its provider keys.
            sorts.Add(new SortToken(new QueryFromApplication_Ref(auxsorts.ToArray()), new Application_RefSort(false, false, false), 13));
            sorts.Add(new SortToken(new QueryFromUserRef(auxsorts.ToArray()), new UserRefSort(false, false, false), 14));
            // The current-table node is offered only when BackTracking is true. The callers in
            // this class use the default false, so they never see it at the top level.
            if (BackTracking)
                sorts.Add(new SortToken(new CurrentTableQueryProvider(auxsorts.ToArray()), new CurrTableSort(), 15));
            return sorts;
        }
        
        /// <summary>
        /// Removes, in place, every token whose trimmed name is a comma, keeping the order of the
        /// rest. For example, [A, ",", B] passes j=0 (keep A, i=1), j=1 (remove the comma, leaving
        /// [A, B]), j=2 (keep B), which ends as [A, B].
        /// </summary>
        private static void trimOrderExpr(List<QToken> l)
        {
            int count = l.Count;
            int i = 0;
            // The loop runs once per original element. A removal shifts the next element into slot
            // i, so i advances only when a token is kept.
            for (int j = 0; (j < count); j = (j + 1))
            {
                if ((l[i].TkName.Trim() == ","))
                    l.RemoveAt(i);
                else
                    i = (i + 1);
            }
        }
        
        /// <summary>
        /// Public wrapper that drops the direction flag. It returns the last resolved node and
        /// passes out the first.
        /// </summary>
        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
            bool isDir;
            return _buildSorter(sorters, out isDir, out lead);
        }
        
        /// <summary>
        /// Resolves order tokens against the sort tree. The first token picks a top-level option,
        /// each later token either sets a direction on the current node or moves to one of its
        /// ThenBys. Returns the last node, marks it as selected, and reports in IsDir whether the
        /// final token was a direction. An empty list returns null with lead null.
        /// </summary>
        public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
            SortToken py = null;
            lead = null;
            // The caller's list loses its comma tokens here, so the indexes below count only real
            // tokens.
            trimOrderExpr(sorters);
            int i = 0;
            IsDir = false;
            while ((i < sorters.Count))
            {
                if ((i == 0))
                {
                    // Only the first token is matched against the top-level list, so this call
                    // sees only a fresh top-level tree.
                    List<SortToken> l = GetSortOptions();
                    py = l.Where(eee => (eee.Name == sorters[0].TkName)).SingleOrDefault();
                    if ((py == null))
                        throw new Exception("sort syntax error");
                    lead = py;
                }
                else
                {
                    // Directions are matched without regard to case. A direction applies to the
                    // node chosen just before it, and several in a row overwrite each other.
                    if (((sorters[i].TkName.ToLower() == "asc") 
                                || (sorters[i].TkName.ToLower() == "desc")))
                    {
                        // Directions[0] is used for asc and Directions[1] for desc. For example,
                        // the tokens X, desc leave node X with CurrDir = X.Directions[1] and IsDir
                        // true.
                        py.CurrDir = ((sorters[i].TkName.ToLower() == "asc") ? py.Directions[0] : py.Directions[1]);
                        IsDir = true;
                    }
                    else
                    {
                        // Any other token must name a child of the current node. A name not found
                        // there throws the same syntax error as an unknown first token.
                        py = py.ThenBys.Where(eef => (eef.Name == sorters[i].TkName)).SingleOrDefault();
                        if ((py == null))
                            throw new Exception("sort syntax error");
                        IsDir = false;
                    }
                }
                i = (i + 1);
            }
            // Only the final node is flagged as selected; earlier nodes in the chain keep their
            // flags as they were built.
            if ((py != null))
                py.IsNodeSelected = true;
            return py;
        }
        
        /// <summary>
        /// Works out what an order-by editor may offer after the given tokens. When the last choice
        /// still needs a direction, it offers only asc and desc. Otherwise it lists the next nodes,
        /// and once a chain exists, it also supplies its code and allows the editor to close.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken start;
            SortToken py;
            bool isDir;
            py = _buildSorter(sorters, out isDir, out start);
            bool isdefined = false;
            IEnumerable<SortToken> l;
            // No tokens yet: the choices are the top-level sort options.
            if ((py == null))
                l = GetSortOptions();
            else
            {
                l = py.ThenBys;
                isdefined = py.IsEntityAccess;
            }
            List<QToken> tmp = new List<QToken>();
            TokenOptions res = new TokenOptions();
            res.Hint = "";
            res.CanBeClosed = false;
            res.Options = new List<QToken>();
            QToken toktmp;
            // Field names are offered at the start, right after a direction, or after a node that
            // reaches into another entity. A plain field just named without a direction falls to
            // the else branch.
            if (((py == null) 
                        || (isDir 
                        || py.IsEntityAccess)))
            {
                foreach (SortToken st in l)
                {
                    // Below an entity-access node, current-table nodes are left out of the
                    // choices.
                    if ((isdefined && (st.Node is CurrTableSortBase)))
                        continue;
                    toktmp = new QToken();
                    toktmp.TkName = st.Name;
                    // Current-table nodes show the label "this" instead of their DisplayLabel.
                    if ((st.Node is CurrTableSortBase))
                        toktmp.DisplayAs = "this";
                    else
                        toktmp.DisplayAs = st.DisplayLabel;
                    toktmp.IsEntityAccess = st.IsEntityAccess;
                    res.Options.Add(toktmp);
                }
                // A chain can be closed only when at least one token has been resolved. Its
                // expression code then comes from the lead node.
                if ((start != null))
                {
                    res.CurrentExpr = start.SortExprCode;
                    res.CanBeClosed = true;
                }
            }
            else
            {
                // asc and desc are the only choices here. They are marked IsExternal and use the
                // localized labels from the resource strings.
                toktmp = new QToken();
                toktmp.TkName = "asc";
                toktmp.DisplayAs = MembershipPlusResources.Ascending;
                toktmp.IsExternal = true;
                res.Options.Add(toktmp);
                toktmp = new QToken();
                toktmp.TkName = "desc";
                toktmp.DisplayAs = MembershipPlusResources.Descending;
                toktmp.IsExternal = true;
                res.Options.Add(toktmp);
            }
            return res;
        }
        
        /// <summary>
        /// Works out what a filter editor may offer next. It resolves the order tokens to find a
        /// provider, parses the filter tokens entered so far, and asks the parsed node which tokens
        /// can follow the partial text tkstr. It also reports a hint, whether the filter can be
        /// closed, and whether a value needs quotes.
        /// </summary>
        public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {
            SortToken start;
            SortToken tmp;
            bool dr;
            // Only start is used. Its Provider parses the filter, so an order chain must resolve
            // to a lead node, and OrderTks loses its commas here as in BuildSorter.
            tmp = _buildSorter(qexpr.OrderTks, out dr, out start);
            UserAppMemberFilter fnode = new UserAppMemberFilter();
            String filterexpr = "";
            QToken lasttk = null;
            // The filter tokens are joined with spaces as in GetRepoQuery, and the last token is
            // kept for the closing-parenthesis check below.
            foreach (QToken filterTk in qexpr.FilterTks)
            {
                QToken tk = filterTk;
                filterexpr = (filterexpr + ((filterexpr == "") ? "" : " ") + tk.TkName);
                lasttk = tk;
            }
            // pnode is the node where parsing stopped. It is fnode itself only when the text forms
            // one whole expression.
            IExpressionNode pnode = start.Provider.ParseBlock(fnode, filterexpr);
            List<TextToken> tmpstr;
            string hint;
            // TrimStart with an empty char array trims leading white space. A failed parse or a
            // partial token that matches no operation throws.
            if (((pnode == null) 
                        || !pnode.MatchOps(0, tkstr.TrimStart(new char[] {
                                        }), out tmpstr, out hint)))
                throw new Exception("syntax error");
            QToken toktmp;
            TokenOptions res = new TokenOptions();
            res.Hint = hint;
            // The filter can be closed only when parsing returned to the root and the root
            // FilterExpr reports it is complete.
            res.CanBeClosed = ((pnode == fnode) 
                        && ((pnode is FilterExpr) 
                        && ((FilterExpr)pnode).IsCompleted));
            // With a closable, non-empty filter, the provider initialises the query from the
            // parsed tree so its FilterExprCode can be shown as the current expression.
            if ((res.CanBeClosed && (qexpr.FilterTks.Count > 0)))
            {
                QueryProvider provider = start.Provider as QueryProvider;
                provider.InitQuery(pnode, true);
                res.CurrentExpr = provider.FilterExprCode;
            }
            res.Options = new List<QToken>();
            // Each candidate becomes an option whose name and display text are the same token
            // text, and whose type is the token kind's name.
            foreach (TextToken ttk in tmpstr)
            {
                toktmp = new QToken();
                toktmp.TkType = ttk.TokenType.ToString();
                toktmp.TkName = ttk.Token_;
                toktmp.DisplayAs = ttk.Token_;
                res.Options.Add(toktmp);
            }
            // No candidate tokens means a free value is expected. It is quoted only when the hint
            // is the string-value hint.
            if ((res.Options.Count == 0))
                res.QuoteVal = (hint == MembershipPlusResources.StrValHint);
            else
            {
                // A closing parenthesis is offered only inside a FilterExpr and when the last
                // entered token is not an opening parenthesis, so an empty group "( )" cannot be
                // offered.
                if (((pnode is FilterExpr) 
                            && ((lasttk != null) 
                            && (lasttk.TkName != "("))))
                {
                    // Walks up from the current node to the root and stops at the first enclosing
                    // group, so ")" is added at most once.
                    for (IExpressionNode snode = pnode; (snode != null); snode = snode.Parent_)
                    {
                        if (((snode is FilterExpr) 
                                    && ((snode as FilterExpr).IsGroup == true)))
                        {
                            res.Options.Add(new QToken {
                                        TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", 
                                        DisplayAs = ")"});
                            break;
                        }
                    }
                }
            }
            return res;
        }

        public abstract System.Collections.Generic.IEnumerable<MemberCallback> RepoQueryLowerMemberCallbacks(CallContext cntx, UserAppMember entity, SortToken queryptr);

        public abstract System.Collections.Generic.IEnumerable<MemberCallback> RepoQueryAllLowerMemberCallbacks(CallContext cntx, UserAppMember entity, SortToken queryptr);

        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
        
        public abstract IEnumerable<UserAppMember> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount=null);

        public abstract IEnumerable<UserAppMember> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount=null);

        public abstract long RepoConstraintQueryCount(CallContext cntx, UserAppMemberSetConstraints constraints, SortToken queryptr);

        public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserAppMemberSetConstraints[] cnstSets, SortToken queryptr);

        public abstract IEnumerable<UserAppMember> RepoConstraintQuery(CallContext cntx, UserAppMemberSetConstraints constraints, SortToken queryptr, int? maxcount=null);

        public abstract IEnumerable<UserAppMember> RepoConstraintQueryAll(CallContext cntx, UserAppMemberSetConstraints constraints, SortToken queryptr, int? maxcount = null);

        public abstract UserAppMemberPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserAppMember prevlast, int? maxblocks=null);

        public abstract System.Collections.Generic.IEnumerable<UserAppMember> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserAppMember prevlast);
        
        /// <summary>
        /// Base for the generated providers. It fixes both the set type and the parent set type to
        /// the same identifier.
        /// </summary>
        public abstract class QueryProviderBase : QueryGenerator
        {
            
            public override string SetTypeID
            {
                get
                {
                    return "UserAppMemberSetDS";
                }
            }
            
            public override string ParentSetTypeID
            {
                get
                {
                    return "UserAppMemberSetDS";
                }
            }
        }

        /// <summary>
        /// Provider behind the current-table node. It holds the key nodes it may continue with and
        /// passes property lookups on to the node that follows.
        /// </summary>
        public class CurrentTableQueryProvider : QueryGenerator
        {
            
            public override string SetTypeID
            {
                get
                {
                    return "UserAppMemberSetDS";
                }
            }
            
            public override string ParentSetTypeID
            {
                get
                {
                    return "UserAppMemberSetDS";
                }
            }
            /// <summary>
            /// Returns no parser, so this provider does not parse filter expressions itself.
            /// </summary>
            public override IExpressionNode CreateParser()
            {
                return null;
            }
            private SortToken[] _keys = null;
            
            public CurrentTableQueryProvider(SortToken[] keys)
            {
                this._keys = keys;
            }
            /// <summary>
            /// The copy gets the same key array reference and the p value.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new CurrentTableQueryProvider(this._keys){ p = p};
            }
            
            /// <summary>
            /// Name-based lookup always succeeds with empty text and only counts a step.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                suc = true;
                expr = true;
                steps = steps + 1;
                return "";
            }
            
            /// <summary>
            /// Counts one step for itself, then hands the chosen follow-up node to that node's own
            /// provider. CurrThenBy must be set before this is called.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps = steps + 1;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
            }
            
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps = steps + 1;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
            }
        }

        public abstract partial class QueryProvider : QueryProviderBase
        {
            
            /// <summary>
            /// Backing store for Source. Nothing in this class reads it; GenQuery implementations
            /// may.
            /// </summary>
            private IEnumerable<UserAppMember> source;

            public QueryProvider()
            {
            }
            
            public IEnumerable<UserAppMember> Source
            {
                get
                {
                    return this.source;
                }
                set
                {
                    this.source = value;
                }
            }
            
            /// <summary>
            /// Always true for this provider.
            /// </summary>
            public bool IsMainList
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Implemented per sort field. lastItem and suc report where a query starts and whether
            /// it could be built.
            /// </summary>
            public abstract System.Collections.Generic.IEnumerable<UserAppMember> GenQuery(CallContext cntx, UserAppMember lastItem, out bool suc);

            /// <summary>
            /// Each parse gets a new, empty filter root, so parses never share tree state.
            /// </summary>
            public override IExpressionNode CreateParser()
            {
                return new UserAppMemberFilter();
            }
            protected string[] _keys = null;
            protected SortToken[] _skeys = null;
            protected System.Linq.Expressions.ParameterExpression curr_lambda_para = null;
            protected IExpressionNode LocalFilterExpr = null;
            public IExpressionNode CurrFilterExpr = null;
            public IExpressionNode BuildinFilterExpr = null;
            /// <summary>
            /// _currFilter holds the expression form and _currFilter0 its compiled delegate.
            /// GenSeqPredicates returns the same pair.
            /// </summary>
            protected System.Linq.Expressions.Expression<Func<UserAppMember, bool>> _currFilter = null;
            protected System.Func<UserAppMember, bool> _currFilter0 = null;
            /// <summary>
            /// Text form of the current filter, read by NextFilters after InitQuery.
            /// </summary>
            public string FilterExprCode = "";
            
            /// <summary>
            /// With no lastItem, it returns null with suc true and both predicates null. Otherwise
            /// it builds a sequence filter expression for lastItem, parses it, and compiles it into
            /// a lambda over d. The result is cached per item key and expression text in
            /// SeqFilters, and the method returns the parsed root.
            /// </summary>
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserAppMember lastItem, string[] Keys, System.Linq.Expressions.ParameterExpression d, out System.Linq.Expressions.Expression<Func<UserAppMember, bool>> pred, out System.Func<UserAppMember, bool> pred0, out bool suc)
            {
                suc = true;
                pred = null;
                pred0 = null;
                IExpressionNode snode = null;
                if ((lastItem != null))
                {
                    // A failed expression build returns null with suc false and both predicates
                    // null.
                    string expr = this.GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
                    if ((!suc))
                        return null;
                    // The cache key joins the item's two key fields and the expression text. For
                    // example, ApplicationID A, UserID U and expression E give "A_U_(E)".
                    string id = ((((lastItem.ApplicationID + "_" + lastItem.UserID) + "_(") + expr) + ")");
                    ArrayList ss = null;
                    // The lock covers the whole if/else below, so lookup, rebuild and store happen
                    // as one step on the shared SeqFilters.
                    lock (SeqFilters)
                    if (((!SeqFilters.TryGetValue(id, out ss)) 
                                || ((ss[2] as System.Linq.Expressions.ParameterExpression) != d)))
                    {
                        // The parse must end back at its root r. Any other result sets suc false
                        // and returns null.
                        IExpressionNode r = this.CreateParser();
                        IExpressionNode f = this.ParseBlock(r, expr);
                        if (((f != null) 
                                    && (r == f)))
                        {
                            // lastItem is embedded as a constant in the expression, so each
                            // compiled predicate compares rows against that one item.
                            System.Linq.Expressions.ConstantExpression con = System.Linq.Expressions.Expression.Constant(lastItem);
                            string code;
                            System.Linq.Expressions.Expression body = f.Output(d, con, false, out code);
                            pred = System.Linq.Expressions.Expression.Lambda<Func<UserAppMember, bool>>(body, new System.Linq.Expressions.ParameterExpression[] {
                                        d});
                            pred0 = pred.Compile();
                            // The entry list holds, in order, the expression, the compiled
                            // delegate, the parameter and the parser root. The slot indexes used
                            // below and on a cache hit depend on this layout.
                            if ((ss == null))
                            {
                                ss = new ArrayList();
                                ss.Add(pred);
                                ss.Add(pred0);
                                ss.Add(d);
                                ss.Add(r);
                                // The dictionary is cleared before each new insert, so this method
                                // leaves only its latest key in SeqFilters.
                                SeqFilters.Clear();
                                SeqFilters.Add(id, ss);
                            }
                            else
                            {
                                // For an existing key built with another parameter, all four slots
                                // are replaced in place.
                                ss[0] = pred;
                                ss[1] = pred0;
                                ss[2] = d;
                                ss[3] = r;
                            }
                            snode = r;
                        }
                        else
                            suc = false;
                    }
                    else
                    {
                        // A cache hit returns the stored predicates and root without parsing
                        // again.
                        pred = ss[0] as System.Linq.Expressions.Expression<Func<UserAppMember, bool>>;
                        pred0 = ss[1] as Func<UserAppMember, bool>;
                        snode = ss[3] as IExpressionNode;
                    }
                    return snode;
                }
                else
                    return null;
            }
            
            /// <summary>
            /// Name-based lookup renders one field of item as text for an expression over a row
            /// named lastItem. Plain fields give "lastItem." + Path + field name and keep expr
            /// true. Unset nullable or reference values give "null" with expr false. Every known
            /// name sets term true, and an unknown name sets suc false.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;
                UserAppMember entity = GetItem(item, false);
                switch (Name)
                {
                    // The key fields and Email are rendered without a null check, so they always
                    // give a member path.
                    case "ApplicationID":
                        term = true;
                        return ("lastItem." 
                                    + (this.Path + "ApplicationID"));
                    case "UserID":
                        term = true;
                        return ("lastItem." 
                                    + (this.Path + "UserID"));
                    case "Email":
                        term = true;
                        return ("lastItem." 
                                    + (this.Path + "Email"));
                    case "AcceptChatInvitation":
                        term = true;
                        if ((!entity.AcceptChatInvitation.HasValue))
                        {
                            expr = false;
                            return "null";
                        }
                        return ("lastItem." 
                                    + (this.Path + "AcceptChatInvitation"));
                    case "AcceptLanguages":
                        term = true;
                        if ((entity.AcceptLanguages != null))
                        {
                            return ("lastItem." 
                                        + (this.Path + "AcceptLanguages"));
                        }
                        expr = false;
                        return "null";
                    case "Comment":
                        term = true;
                        if ((entity.Comment != null))
                        {
                            return ("lastItem." 
                                        + (this.Path + "Comment"));
                        }
                        expr = false;
                        return "null";
                    case "IconImg":
                        term = true;
                        if ((entity.IconImg != null))
                        {
                            return ("lastItem." 
                                        + (this.Path + "IconImg"));
                        }
                        expr = false;
                        return "null";
                    case "IconLastModified":
                        // Date fields give a literal rather than a member path. The value is
                        // formatted in the invariant culture as "yyyy-MM-dd HH:mm:ss.fff" followed
                        // by " Utc", with expr false.
                        expr = false;
                        term = true;
                        if (entity.IconLastModified.HasValue)
                        {
                            return (entity.IconLastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc");
                        }
                        expr = false;
                        return "null";
                    case "IconMime":
                        term = true;
                        if ((entity.IconMime != null))
                        {
                            return ("lastItem." 
                                        + (this.Path + "IconMime"));
                        }
                        expr = false;
                        return "null";
                    case "LastActivityDate":
                        expr = false;
                        term = true;
                        if (entity.LastActivityDate.HasValue)
                        {
                            return (entity.LastActivityDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc");
                        }
                        expr = false;
                        return "null";
                    case "LastStatusChange":
                        expr = false;
                        term = true;
                        if (entity.LastStatusChange.HasValue)
                        {
                            return (entity.LastStatusChange.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc");
                        }
                        expr = false;
                        return "null";
                    case "MemberStatus":
                        term = true;
                        if ((entity.MemberStatus != null))
                        {
                            return ("lastItem." 
                                        + (this.Path + "MemberStatus"));
                        }
                        expr = false;
                        return "null";
                    case "SearchListing":
                        term = true;
                        if (entity.SearchListing.HasValue)
                        {
                            return ("lastItem." 
                                        + (this.Path + "SearchListing"));
                        }
                        expr = false;
                        return "null";
                    // An unknown name returns empty text and leaves term unchanged.
                    default:
                        suc = false;
                        return "";
                }
            }
            
            /// <summary>
            /// Node-based lookup without a Prefix argument uses the prefixed form.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
            }
            
            /// <summary>
            /// Node-based lookup works like the name-based one, but Prefix chooses between
            /// "lastItem." + Path + field and the bare Path + field, and the two reference nodes
            /// descend into the related entity.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;
                // The flag passed to GetItem is true only when the node before this one in the
                // chain reaches into another entity.
                UserAppMember entity = GetItem(item, ((Node.PrevBy != null) 
                                && Node.PrevBy.IsEntityAccess));
                switch (Node.Name)
                {
                    case "ApplicationID":
                        term = true;
                        // For the key fields and Email, the Prefix check comes before any value
                        // check because these are never rendered as "null".
                        if ((Prefix == false))
                        {
                            return (this.Path + "ApplicationID");
                        }
                        return ("lastItem." 
                                    + (this.Path + "ApplicationID"));
                    case "UserID":
                        term = true;
                        if ((Prefix == false))
                        {
                            return (this.Path + "UserID");
                        }
                        return ("lastItem." 
                                    + (this.Path + "UserID"));
                    case "Email":
                        term = true;
                        if ((Prefix == false))
                        {
                            return (this.Path + "Email");
                        }
                        return ("lastItem." 
                                    + (this.Path + "Email"));
                    case "AcceptChatInvitation":
                        term = true;
                        if ((!entity.AcceptChatInvitation.HasValue))
                        {
                            expr = false;
                            return "null";
                        }
                        if ((Prefix == true))
                        {
                            return ("lastItem." 
                                        + (this.Path + "AcceptChatInvitation"));
                        }
                        return (this.Path + "AcceptChatInvitation");
                    case "AcceptLanguages":
                        term = true;
                        if ((entity.AcceptLanguages != null))
                        {
                            if ((Prefix == true))
                            {
                                return ("lastItem." 
                                            + (this.Path + "AcceptLanguages"));
                            }
                            return (this.Path + "AcceptLanguages");
                        }
                        expr = false;
                        return "null";
                    case "Comment":
                        term = true;
                        if ((entity.Comment != null))
                        {
                            if ((Prefix == true))
                            {
                                return ("lastItem." 
                                            + (this.Path + "Comment"));
                            }
                            return (this.Path + "Comment");
                        }
                        expr = false;
                        return "null";
                    case "IconImg":
                        term = true;
                        if ((entity.IconImg != null))
                        {
                            if ((Prefix == true))
                            {
                                return ("lastItem." 
                                            + (this.Path + "IconImg"));
                            }
                            return (this.Path + "IconImg");
                        }
                        expr = false;
                        return "null";
                    // Date fields ignore Prefix and always give the formatted literal, as in the
                    // name-based overload.
                    case "IconLastModified":
                        expr = false;
                        term = true;
                        if (entity.IconLastModified.HasValue)
                        {
                            return (entity.IconLastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc");
                        }
                        expr = false;
                        return "null";
                    case "IconMime":
                        term = true;
                        if ((entity.IconMime != null))
                        {
                            if ((Prefix == true))
                            {
                                return ("lastItem." 
                                            + (this.Path + "IconMime"));
                            }
                            return (this.Path + "IconMime");
                        }
                        expr = false;
                        return "null";
                    case "LastActivityDate":
                        expr = false;
                        term = true;
                        if (entity.LastActivityDate.HasValue)
                        {
                            return (entity.LastActivityDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc");
                        }
                        expr = false;
                        return "null";
                    case "LastStatusChange":
                        expr = false;
                        term = true;
                        if (entity.LastStatusChange.HasValue)
                        {
                            return (entity.LastStatusChange.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc");
                        }
                        expr = false;
                        return "null";
                    case "MemberStatus":
                        term = true;
                        if ((entity.MemberStatus != null))
                        {
                            if ((Prefix == true))
                            {
                                return ("lastItem." 
                                            + (this.Path + "MemberStatus"));
                            }
                            return (this.Path + "MemberStatus");
                        }
                        expr = false;
                        return "null";
                    case "SearchListing":
                        term = true;
                        if (entity.SearchListing.HasValue)
                        {
                            if ((Prefix == true))
                            {
                                return ("lastItem." 
                                            + (this.Path + "SearchListing"));
                            }
                            return (this.Path + "SearchListing");
                        }
                        expr = false;
                        return "null";
                    // Without a chosen follow-up node, a reference cannot be rendered and the
                    // lookup fails with suc false and a null result.
                    case "Application_Ref":
                        if ((Node.CurrThenBy != null))
                        {
                            steps = (steps + 1);
                            string exp;
                            string pth0 = Node.CurrThenBy.Provider.Path;
                            // The child provider's Path is set to this Path plus
                            // "Application_Ref.", so child fields are rendered through the
                            // navigation property. For example, an empty Path becomes
                            // "Application_Ref.". The change stays on the child provider after the
                            // call.
                            Node.CurrThenBy.Provider.Path = (this.Path + "Application_Ref.");
                            UserAppMember instance = entity;
                            // When a call context exists and the reference is not loaded, it is
                            // loaded through a new repository from the context and stored on the
                            // entity, so later lookups on the same entity skip the load.
                            if (((cntx != null) 
                                        && (instance.Application_Ref == null)))
                            {
                                UserAppMemberRepoBase _rp;
                                _rp = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAppMemberRepo();
                                instance.Application_Ref = _rp.LoadUpperApplication_Ref(cntx, instance);
                            }
                            string res;
                            // The child is always asked for the unprefixed form. "lastItem." is
                            // added here only when Prefix is set and the child reports a member
                            // path, so literals such as "null" stay bare.
                            if (Prefix)
                            {
                                res = Node.CurrThenBy.Provider.GetEntityProperty(cntx, entity, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    exp = ("lastItem." + res);
                                else
                                    exp = res;
                            }
                            else
                                exp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, entity, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            // A child failure turns into a null result, with suc false passed up
                            // from the child.
                            if ((suc == false))
                                return null;
                            return exp;
                        }
                        else
                        {
                            suc = false;
                            return null;
                        }
                    // Same steps as Application_Ref, but through the UserRef navigation property,
                    // loaded with LoadUpperUserRef.
                    case "UserRef":
                        if ((Node.CurrThenBy != null))
                        {
                            steps = (steps + 1);
                            string exp;
                            string pth0 = Node.CurrThenBy.Provider.Path;
                            Node.CurrThenBy.Provider.Path = (this.Path + "UserRef.");
                            UserAppMember instance = entity;
                            if (((cntx != null) 
                                        && (instance.UserRef == null)))
                            {
                                UserAppMemberRepoBase _rp;
                                _rp = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAppMemberRepo();
                                instance.UserRef = _rp.LoadUpperUserRef(cntx, instance);
                            }
                            string res;
                            if (Prefix)
                            {
                                res = Node.CurrThenBy.Provider.GetEntityProperty(cntx, entity, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    exp = ("lastItem." + res);
                                else
                                    exp = res;
                            }
                            else
                                exp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, entity, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if ((suc == false))
                                return null;
                            return exp;
                        }
                        else
                        {
                            suc = false;
                            return null;
                        }
                    // Unknown node names fail with empty text, as in the name-based overload.
                    default:
                        suc = false;
                        return "";
                }
            }
        }
    }
}
