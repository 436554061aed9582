/*
 * Provides an abstract repository for EventCalendarShareCircle records, together with the
 * machinery that turns a caller's sort and filter tokens into LINQ queries or SQL text.
 * _buildSorter resolves order tokens against the fresh token tree from GetSortOptions. The lead
 * token's QueryProvider parses the filter tokens, and its InitQuery compiles them into predicates
 * cached in static dictionaries that every provider shares. A provider's GenQuery orders its
 * Source by its column, appends the rest of the sort chain and the key tie-breaks, then filters
 * with a sequence predicate built from the last item already returned, joined to the current
 * filter; RepoSqlQuery writes the same ordering and filters as ORDER BY and WHERE text. The
 * SortNode classes each add one column as OrderBy/ThenBy calls and SQL fragments, the two
 * reference nodes step into a related entity and register its join, and NextSorters and
 * NextFilters reuse the same parsing to list which tokens may come next.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Globalization;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Concrete subclasses supply the storage operations declared abstract below, while the static
    /// helpers and nested classes are complete and work only on tokens, expression trees and SQL
    /// text. Within this class the only abstract members called are LoadUpperEventCalendarRef and
    /// LoadUpperUserAssociationTypeRef. QueryProvider.GetEntityProperty calls them on a repository
    /// created by the call context's database context.
    /// </summary>
    public abstract class EventCalendarShareCircleRepoBase : IJointSet
    {
       public abstract string NextJoin(string membname, string psetid);

       private MembershipPlusRepoBase _rdbContext;

       public MembershipPlusRepoBase RDBContext { get { return _rdbContext; } set { _rdbContext = value; } }

       public abstract bool RepoDoesExist(
           CallContext cntx
       );

       public abstract EventCalendarShareCircleUpdateResult RepoAddOrUpdate(
           CallContext cntx
           , EventCalendarShareCircle entity
       );

       public abstract void RepoRemove(
           CallContext cntx
           , EventCalendarShareCircle entity
       );

       public abstract EventCalendarShareCircle RepoLookupByKey(
           CallContext cntx
           , int _AssocTypeID
           , string _EventID
       );

       public abstract EventCalendarShareCircle RepoLoadEntityGraphRecurs(
           CallContext cntx
           , int _AssocTypeID
           , string _EventID
           , EntitySetType[] excludedSets
           , EntitySetRelation[] futherDrillSets
       );

       public abstract List<EventCalendarShareCircle> RepoLookupByNature(
           CallContext cntx
           , int _AssocTypeID
           , string _EventID
       );

       /// <summary>
       /// QueryProvider.GetEntityProperty calls this on a freshly created repository to fill an
       /// entity's EventCalendarRef while it is still null, before reading a property through that
       /// reference; the result is stored on the entity.
       /// </summary>
       public abstract EventCalendar LoadUpperEventCalendarRef(CallContext cntx, EventCalendarShareCircle entity);

       /// <summary>
       /// Counterpart of LoadUpperEventCalendarRef for the UserAssociationTypeRef reference, used
       /// the same way by GetEntityProperty.
       /// </summary>
       public abstract UserAssociationType LoadUpperUserAssociationTypeRef(CallContext cntx, EventCalendarShareCircle entity);

       public abstract long RepoQueryItemCount(
           CallContext cntx
           , SortToken queryptr
       );

       public abstract IEnumerable<EventCalendarShareCircle> RepoQuery(
        CallContext cntx
        , SortToken queryptr
        , int? maxcount = null
       );

       public abstract IEnumerable<EventCalendarShareCircle> RepoQueryAll(
        CallContext cntx
        , SortToken queryptr
        , int? maxcount = null
       );

       public abstract long RepoConstraintQueryCount(
        CallContext cntx
        , EventCalendarShareCircleSetConstraints constraints
        , SortToken queryptr
       );

       public abstract ConstraintsPtr[] RepoConstraintsFindMatches(
        CallContext cntx
        , EventCalendarShareCircleSetConstraints[] cnstSets
        , SortToken queryptr
       );

        public abstract IEnumerable<EventCalendarShareCircle> RepoConstraintQuery(
            CallContext cntx
            , EventCalendarShareCircleSetConstraints constraints
            , SortToken queryptr
            , int? maxcount = null
        );

        public abstract IEnumerable<EventCalendarShareCircle> RepoConstraintQueryAll(
            CallContext cntx
            , EventCalendarShareCircleSetConstraints constraints
            , SortToken queryptr
            , int? maxcount = null
        );

       public abstract EventCalendarShareCirclePageBlock RepoGetPageBlocks(
           CallContext cntx
           , int pagesize
           , SortToken queryptr
           , EventCalendarShareCircle prevlast
           , int? maxblocks = null
       );

       public abstract IEnumerable<EventCalendarShareCircle> RepoGetPageItems(
           CallContext cntx
           , int pagesize
           , SortToken queryptr
           , EventCalendarShareCircle prevlast
       );

        /// <summary>
        /// Builds the sort chain for a query and, when any filter text results, compiles that
        /// filter into the chain's lead provider. A null expression defaults to ordering by
        /// AssocTypeID then EventID. Filter tokens are joined with single spaces, so tokens
        /// AssocTypeID, ==, 3 give 'AssocTypeID == 3', and a set filter S then wraps both as '(
        /// AssocTypeID == 3 ) &amp;&amp; ( S )'. The token returned is the lead of the chain
        /// (BuildSorter's out value), not the last token selected.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, EventCalendarShareCircleSet set)
        {
            if (qexpr == null)
            {
                qexpr = new QueryExpresion();
                qexpr.OrderTks = new List<QToken>();
                qexpr.OrderTks.Add(new QToken() { TkName = "AssocTypeID" });
                qexpr.OrderTks.Add(new QToken() { TkName = "EventID" });
            }
            SortToken stk;
            // BuildSorter strips comma tokens from qexpr.OrderTks in place and throws 'sort syntax
            // error' on a name it cannot place. Its return value, the last selected token, is
            // dropped here, because the filter belongs to the lead token's Provider.
            BuildSorter(qexpr.OrderTks, out stk);
            IExpressionNode filterexr = new EventCalendarShareCircleFilter();
            String fltr = "";
            if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
            {
                foreach (QToken tk in qexpr.FilterTks)
                    fltr += (fltr == "" ? "" : " ") + tk.TkName;
            }
            if (!String.IsNullOrEmpty(set.SetFilter))
            {
                if (String.IsNullOrEmpty(fltr)) fltr = set.SetFilter;
                else fltr = "( " + fltr + " ) && ( " + set.SetFilter + " )";
            }
            if (fltr != "")
            {
                // ParseBlock returns the node where parsing stopped, and any node other than the
                // root filterexr is treated as an error, so a filter is either taken whole or
                // rejected with an exception. InitQuery then compiles the tree, folding in any
                // global built-in filter, and keeps the predicate on the lead provider for later
                // GenQuery or RepoSqlQuery calls.
                IExpressionNode lastexr = stk.Provider.ParseBlock(filterexr, fltr); ;
                if (lastexr != filterexr) throw new Exception("filter expression error");
                ((stk.Provider as EventCalendarShareCircleRepoBase.QueryProvider)).InitQuery(filterexr);
            }
            return stk;
        }

       /// <summary>
       /// Builds a new set of top-level sort tokens on each call, so directions or selections set
       /// on the tokens of one build are not seen by another. Six tokens come back, in the order
       /// AssocTypeID, EventID, ShareDuration, StartDate, EventCalendarRef and
       /// UserAssociationTypeRef. Each column provider gets the other key column names as tie-break
       /// keys: AssocTypeID gets EventID, EventID gets AssocTypeID, and ShareDuration and StartDate
       /// get both.
       /// </summary>
       public static List<SortToken> GetSortOptions(bool BackTracking = false)
       {
            List<SortToken> sorters = new List<SortToken>();
            // subsorters collects the key-column tokens that the reference providers receive as
            // their _skeys. Each key column is added twice, with indexes 0 and 1 for AssocTypeID
            // and 2 and 3 for EventID. Because l1 is reassigned each time, the token put into
            // sorters is the later one of each pair.
            List<SortToken> subsorters = new List<SortToken>();
            SortToken l1;
            subsorters.Add(l1 = new SortToken(new EventCalendarShareCircleRepoBase.QueryFromAssocTypeID(new String[] { "EventID" }), new EventCalendarShareCircleRepoBase.AssocTypeIDSort(false, false, false),0));
            subsorters.Add(l1 = new SortToken(new EventCalendarShareCircleRepoBase.QueryFromAssocTypeID(new String[] { "EventID" }), new EventCalendarShareCircleRepoBase.AssocTypeIDSort(false, false, false),1));
            sorters.Add(l1);
            subsorters.Add(l1 = new SortToken(new EventCalendarShareCircleRepoBase.QueryFromEventID(new String[] { "AssocTypeID" }), new EventCalendarShareCircleRepoBase.EventIDSort(false, false, false),2));
            subsorters.Add(l1 = new SortToken(new EventCalendarShareCircleRepoBase.QueryFromEventID(new String[] { "AssocTypeID" }), new EventCalendarShareCircleRepoBase.EventIDSort(false, false, false),3));
            sorters.Add(l1);
            // ShareDuration and StartDate nodes are built with the nullable and null-wrapped flags
            // on, matching their nullable key types (TimeSpan? and DateTime? in their sort
            // lambdas). The key columns above are built with both flags off.
            sorters.Add(l1 = new SortToken(new EventCalendarShareCircleRepoBase.QueryFromShareDuration(new String[] { "AssocTypeID","EventID" }), new EventCalendarShareCircleRepoBase.ShareDurationSort(true, true, false),4));
            sorters.Add(l1 = new SortToken(new EventCalendarShareCircleRepoBase.QueryFromStartDate(new String[] { "AssocTypeID","EventID" }), new EventCalendarShareCircleRepoBase.StartDateSort(true, true, false),5));
            // Reference tokens take token arrays rather than name arrays. Their GenQuery appends
            // each token's node as a tie-break and collects the names for the sequence predicate,
            // and RepoSqlQuery turns the tokens into _keys the first time it runs.
            sorters.Add(new SortToken(new EventCalendarShareCircleRepoBase.QueryFromEventCalendarRef(subsorters.ToArray()), new EventCalendarShareCircleRepoBase.EventCalendarRefSort(false, false, false),6));
            sorters.Add(new SortToken(new EventCalendarShareCircleRepoBase.QueryFromUserAssociationTypeRef(subsorters.ToArray()), new EventCalendarShareCircleRepoBase.UserAssociationTypeRefSort(false, false, false),7));
            return sorters;
        }


        /// <summary>
        /// Removes comma separators from the order token list in place, so the caller's list is
        /// changed. i indexes the shrinking list while f counts up to the original length, so each
        /// original entry is checked once. For AssocTypeID, ',', EventID: cnt is 3; f=0 keeps l[0]
        /// and i becomes 1, f=1 removes the comma at l[1], and f=2 keeps EventID, now at l[1],
        /// leaving two tokens.
        /// </summary>
        private static void trimOrderExpr(List<QToken> l)
        {
            for (Int32 cnt = l.Count, i = 0, f = 0; f < cnt; f ++)
            {
                if (l[i].TkName.Trim() == ",") l.RemoveAt(i);
                else i++;
            }
        }

        /// <summary>
        /// Returns the last token selected in the chain and gives the first one back through lead.
        /// Callers that need the chain's provider, such as filter parsing in GetRepoQuery and
        /// NextFilters, use lead; the direction flag from _buildSorter is discarded here.
        /// </summary>
        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
            bool isDir;
            return _buildSorter(sorters, out isDir, out lead);
        }

        /// <summary>
        /// Walks the order tokens as a path through the sort tree. The first token must name a
        /// top-level option and becomes lead; each later token is either a direction for the
        /// current token or the name of one of its ThenBys. For EventID, desc, AssocTypeID: lead
        /// and st become the EventID token, desc sets its CurrDir to Directions[1], then st moves
        /// to EventID's AssocTypeID then-by, and IsDir ends false. An empty list returns null with
        /// lead null.
        /// </summary>
        public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
            SortToken st = null;
            lead = null;
            List<SortToken> optionstks;
            // remove comma tokens
            trimOrderExpr(sorters);
            Int32 i;
            for (i = 0, IsDir = false; i < sorters.Count; i++)
            {
                if (i == 0)
                {
                    optionstks = GetSortOptions(false);
                    // A name that matches no top-level option yields null and a 'sort syntax
                    // error' exception; SingleOrDefault would also throw if two options shared a
                    // name.
                    st = optionstks.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                    if (st == null) throw new Exception("sort syntax error");
                    lead = st;
                    continue;
                }
                // toggle asc or desc
                if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                {
                    // Direction words are compared case-insensitively and apply to the token
                    // reached just before them: 'asc' picks Directions[0] and 'desc' picks
                    // Directions[1]. IsDir records that the most recent token was a direction,
                    // which NextSorters uses to decide whether to offer names or direction words
                    // next.
                    st.CurrDir = (sorters[i].TkName.ToLower() == "asc" ? st.Directions[0] : st.Directions[1]);
                    IsDir = true;
                }
                else
                {
					// A column or reference name moves the chain one step along. It must match one
					// of the current token's ThenBys, so which follow-ons are legal depends on
					// that node's loadOptions, and an unmatched name throws.
					SortToken[] tb = st.ThenBys;
                    st = tb.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                    if (st == null) throw new Exception("sort syntax error");
                    IsDir = false;
                }
            }
            // Only the final token reached is flagged as the selected node; earlier tokens in the
            // chain are not touched.
            if (st != null) st.IsNodeSelected = true;
            return st;
        }

        /// <summary>
        /// Lists the tokens that may follow the order tokens typed so far, so a sort clause can be
        /// built step by step. It replays the tokens with _buildSorter, which throws on an invalid
        /// sequence. It then offers either names (the top-level options, or the current token's
        /// ThenBys) or the two direction words. Hint is always empty in this method.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken curr, lead;
            bool isDir;
            curr = _buildSorter(sorters, out isDir, out lead);
            bool isEset = false;
            IEnumerable<SortToken> options;
            if (curr == null) options = GetSortOptions(false);
            else { options = curr.ThenBys; isEset = curr.IsEntityAccess; }
            List<QToken> templist = new List<QToken>();
            TokenOptions outops = new TokenOptions();
            outops.Hint = "";
            outops.CanBeClosed = false;
            // Names are offered at the start, right after a direction word, or after a reference
            // token (IsEntityAccess). After a plain column name without a direction, the else
            // branch offers only asc and desc.
            outops.Options = new List<QToken>();
            // attach delegate set naming
            if (curr == null || isDir || curr.IsEntityAccess)
            {
                foreach (SortToken opt in options)
                {
                    // isEset is set only when the current token is a reference, so inside a
                    // reference the options whose node is a CurrTableSortBase are left out;
                    // elsewhere such an option is shown with the label 'this' instead of its
                    // DisplayLabel.
                    if(isEset && opt.Node is CurrTableSortBase) continue;
                    QToken value = new QToken();
                    value.TkName = opt.Name;
                    if (opt.Node is CurrTableSortBase) 
                        value.DisplayAs = "this";
                    else 
                        value.DisplayAs = opt.DisplayLabel;
                    value.IsEntityAccess = opt.IsEntityAccess;
                    outops.Options.Add(value);
                }
                // Once a lead token exists the sort can be closed, and CurrentExpr carries the
                // lead token's SortExprCode. With no tokens yet, lead is null and the result stays
                // open.
                if(lead != null) 
                { 
                    outops.CurrentExpr = lead.SortExprCode;
                    outops.CanBeClosed = true;
                }
            }
            else
            {
                // The direction options carry the fixed names asc and desc, which _buildSorter
                // recognises, with localized display text from StringResources. CanBeClosed stays
                // false on this branch, so closing becomes possible only after a direction has
                // been chosen.
                QToken value = new QToken();
                value.TkName = "asc";
                value.DisplayAs = StringResources.Ascending;
                value.IsExternal = true;
                outops.Options.Add(value);
                value = new QToken();
                value.TkName = "desc";
                value.DisplayAs = StringResources.Descending;
                value.IsExternal = true;
                outops.Options.Add(value);
            }
            return outops;
        }

        /// <summary>
        /// Lists what may come next in a filter after the filter tokens already entered, with tkstr
        /// as the text typed so far for the next token. The filter is parsed by the provider of the
        /// lead order token. MatchOps on the node where parsing stopped supplies candidate tokens
        /// and a hint, and once the whole filter is complete it is compiled so CurrentExpr shows
        /// its code. qexpr.OrderTks loses its comma tokens as a side effect, and FilterTks must not
        /// be null.
        /// </summary>
        public static TokenOptions NextFilters(QueryExpresion qexpr, String tkstr)
        {
            SortToken sorter;
            BuildSorter(qexpr.OrderTks, out sorter);
            // construct filter expr string
            EventCalendarShareCircleFilter filterexr = new EventCalendarShareCircleFilter();
            String fltr = "";
            QToken lastTk = null;
            foreach (QToken tk in qexpr.FilterTks)
            {
                fltr += (fltr == "" ? "" : " ") + tk.TkName;
                lastTk = tk;
            }
            // match ops
            String res;
            IExpressionNode lastexr = filterexr;
            List<TextToken> toks;
            // ParseBlock returns the node at which parsing stopped, and MatchOps is asked on that
            // node, so the candidates depend on where the partial filter left off. A null result
            // or a failed match throws 'syntax error'.
            lastexr = sorter.Provider.ParseBlock(filterexr, fltr);
            // TrimStart with an empty char array trims leading white space, so a typed '  x' is
            // matched as 'x'.
            if (lastexr == null || !lastexr.MatchOps(0, tkstr.TrimStart(new char[0]), out toks, out res))
                throw new Exception("syntax error");
            TokenOptions outops = new TokenOptions();
            outops.Hint = res;
            // The filter can be closed only when parsing ended back at the root and that root
            // reports IsCompleted. A parse that stopped in a nested node, or an incomplete root,
            // keeps it open.
            outops.CanBeClosed = lastexr == filterexr && lastexr is FilterExpr && (lastexr as FilterExpr).IsCompleted;
            if (outops.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                var prov = (sorter.Provider as EventCalendarShareCircleRepoBase.QueryProvider);
                // refresh=true rebuilds and replaces any cached predicate for this node rather
                // than reusing one, so FilterExprCode reflects the tree just parsed. With no
                // filter tokens this step is skipped and CurrentExpr stays unset.
                prov.InitQuery(lastexr, true);
                outops.CurrentExpr = prov.FilterExprCode;
            }
            outops.Options = new List<QToken>();
            // Each candidate becomes an option whose TkType is the TextToken kind name, and whose
            // TkName and DisplayAs are both the raw token text.
            foreach (TextToken strTk in toks)
            {
                QToken value = new QToken() { TkType = strTk.TokenType.ToString(),
                    TkName = strTk.Token_, DisplayAs = strTk.Token_ } ;
                outops.Options.Add(value);
            }
            // With no candidates, QuoteVal is true only when the hint is
            // StringResources.StrValHint.
            if (outops.Options.Count == 0)
                outops.QuoteVal = (res == StringResources.StrValHint);
            else if (lastexr is FilterExpr)
            {
                // A closing ')' is offered when some ancestor of the stopping node is a group,
                // unless the last token typed was '(' itself. The walk stops at the first group
                // found, so only one ')' is added however deeply groups nest.
                if (lastTk != null && lastTk.TkName != "(")
                    for (IExpressionNode e = lastexr; e != null; e = e.Parent_)
                        if (e is FilterExpr && (e as FilterExpr).IsGroup)
                        {
                            outops.Options.Add(new QToken()
                            {
                                TkType = TextToken.Kind.EndGroup.ToString(),
                                TkName = ")",
                                DisplayAs = ")"
                            });
                            break;
                        }
            }
            return outops;
        }
		
        // inner classes

            public abstract class QueryProviderBase : QueryGenerator
            {
                /// <summary>
                /// Both ids name this entity's own set. The column providers derived from this
                /// class keep them, while the two reference providers override SetTypeID with the
                /// related set's id.
                /// </summary>
                public override string SetTypeID { get { return "EventCalendarShareCircleSetDS"; } }
                public override string ParentSetTypeID { get { return "EventCalendarShareCircleSetDS"; } }
                protected QueryProviderBase() { }
            }

            /// <summary>
            /// Provider with no parser of its own: CreateParser returns null. Its name-based lookup
            /// returns an empty path with success and counts one step. Its node-based lookups count
            /// a step and forward to the provider of the node's CurrThenBy, so a property request
            /// passes through it to the next node in the chain.
            /// </summary>
            public class CurrentTableQueryProvider:QueryGenerator
            {
                private SortToken[] _keys = null;
                public CurrentTableQueryProvider(SortToken[] keys) 
                {
                    this._keys = keys;
                }

                public override string SetTypeID { get { return "EventCalendarShareCircleSetDS"; } }
                public override string ParentSetTypeID { get { return "EventCalendarShareCircleSetDS"; } }
                
                public override IExpressionNode CreateParser() { return null; }

                public override QueryGenerator CreateCopy()
                {
                    // The copy shares the keys array and the lambda parameter p, so expressions
                    // built through the copy use the same ParameterExpression as the original.
                    return new CurrentTableQueryProvider(_keys){p = this.p};
                }

                public override String GetEntityProperty(CallContext cntx, object item, String Name,
                    ref Int32 steps, ref bool term, out bool expr, out bool suc)
                {
                    suc = true; expr = true;
                    steps = steps + 1; // to force to test forward navigations
                    return "";
                }

                /// <summary>
                /// Counts one step for itself and forwards to the provider of Node.CurrThenBy,
                /// passing that then-by node; term, expr and suc all come from the forwarded call,
                /// so Node.CurrThenBy must be set.
                /// </summary>
                public override String GetEntityProperty(CallContext cntx, object item, SortToken Node,
                    ref Int32 steps, ref bool term, out bool expr, out bool suc)
                {
                    steps = steps + 1;
                    return Node.CurrThenBy.Provider.GetEntityProperty
                        (cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
                }

                public override String GetEntityProperty(CallContext cntx, object item, SortToken Node,
                    Boolean Prefix, ref Int32 steps, ref bool term, out bool expr, out bool suc)
                {
                    // returns current property expression
                    steps = steps + 1;
                    return Node.CurrThenBy.Provider.GetEntityProperty
                        (cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
                }
            }

            /// <summary>
            /// Base for the providers that query EventCalendarShareCircle data. InitQuery stores
            /// the compiled current filter on the instance, and the subclasses' GenQuery or
            /// RepoSqlQuery later combine it with the sequence predicate. The static dictionaries
            /// and built-in filter at the end of the class are shared by every instance and every
            /// subclass, and each is changed under a lock on Predicates or SeqFilters.
            /// </summary>
            public abstract class QueryProvider : EventCalendarShareCircleRepoBase.QueryProviderBase
            {
                /// <summary>
                /// _keys holds the names of the key columns used as tie-breaks and as input to the
                /// sequence predicate. Column providers get it from their constructor, and
                /// RepoSqlQuery fills it from _skeys when only tokens were given.
                /// </summary>
                protected String[] _keys = null;
                /// <summary>
                /// _skeys holds key tokens for the reference providers, whose GenQuery appends each
                /// token's node directly.
                /// </summary>
                protected SortToken[] _skeys = null;
                protected ParameterExpression curr_lambda_para = null; // lambda parameter for curr ext filter
                protected IExpressionNode LocalFilterExpr = null;
                /// <summary>
                /// CurrFilterExpr is the parsed filter tree last passed to InitQuery. RepoSqlQuery
                /// renders this tree into SQL, while LINQ queries use the compiled _currFilter
                /// built from it.
                /// </summary>
                public IExpressionNode CurrFilterExpr = null;
                public IExpressionNode BuildinFilterExpr = null;
                // expression with global filter attached
                protected Expression<Func<EventCalendarShareCircle, bool>> _currFilter = null;
                /// <summary>
                /// Compiled form of _currFilter, used when the sequence being filtered is a plain
                /// IEnumerable rather than an IQueryable.
                /// </summary>
                protected Func<EventCalendarShareCircle, bool> _currFilter0 = null;
                /// <summary>
                /// Text rendering of the current filter, produced by the parser node's Output;
                /// NextFilters exposes it as CurrentExpr.
                /// </summary>
                public String FilterExprCode = "";
                public QueryProvider() { }
                // source set passed from upperside
                private IEnumerable<EventCalendarShareCircle> ys;
                /// <summary>
                /// Source must be set before GenQuery runs, because the first OrderBy or Select is
                /// applied to it. An IQueryable source keeps the whole query as an expression tree
                /// for its LINQ provider; any other sequence is ordered and filtered in memory with
                /// compiled delegates.
                /// </summary>
                public IEnumerable<EventCalendarShareCircle> Source { get { return ys; } set { ys = value; } }

                public abstract IEnumerable<EventCalendarShareCircle> GenQuery(
                    CallContext cntx, EventCalendarShareCircle lastItem, out bool suc);

                public bool IsMainList { get { return true; } }

                /// <summary>
                /// Each parse starts at a new EventCalendarShareCircleFilter root. Callers compare
                /// ParseBlock's result with that root by reference to tell whether the text parsed
                /// as one whole expression.
                /// </summary>
                public override IExpressionNode CreateParser()
                {
                    return new EventCalendarShareCircleFilter();
                }

                // generate predicate from last item, and keys sets 
                // where case, previous order is faclitated: (a>x || (a==x && b>y)); when not, (a>x && b>y), which must be scan such set.
                protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, EventCalendarShareCircle lastItem,
                    String[] Keys, ParameterExpression d, out Expression<Func<EventCalendarShareCircle, bool>> pred, 
                    out Func<EventCalendarShareCircle, bool> pred0, out bool suc)
                {
                    // Builds the predicate that keeps the items coming after lastItem in the order
                    // over Keys. It returns the parsed filter node, used for SQL, and gives back
                    // the expression and compiled forms through pred and pred0. The text from
                    // GetSeqFilterExpression is parsed and turned into a lambda over d with
                    // lastItem as a constant, and results are cached. suc is false when the text
                    // cannot be produced or parsed, and then nothing is returned.
                    suc = true;
                    pred = null;
                    pred0 = null;
                    IExpressionNode seqexpr = null;
                    // With no last item there is nothing to continue from, so all outputs stay
                    // null and suc stays true; callers then filter by the current filter alone.
                    if (lastItem != null)
                    {
                        // GetSeqFilterExpression is inherited and yields the comparison text
                        // against lastItem for the given keys; a failure there ends this call with
                        // suc false.
                        String seqstr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
                        if(!suc) return null;
                        // The cache key joins the item's two key values with the filter text:
                        // AssocTypeID 3, EventID 'e1' and text S give '3_e1_(S)'. A new last item
                        // or a new key order therefore misses the cache.
                        String tgtstr = lastItem.AssocTypeID + "_" + lastItem.EventID + "_(" + seqstr + ")";
                        ArrayList l = null;
                        // The lock covers the whole lookup and update. A cached entry is reused
                        // only if it was built over the same ParameterExpression d. Callers join
                        // the predicate's body with _currFilter's body under d, and a body bound
                        // to a different parameter object would leave an unbound variable in the
                        // combined lambda.
                        lock (SeqFilters)
                        if (!SeqFilters.TryGetValue(tgtstr, out l) || l[2] as ParameterExpression != d)
                        {
                            IExpressionNode filt = CreateParser();
                            IExpressionNode tgt = ParseBlock(filt, seqstr);
                            // Parsing must finish at the root node; a partial parse sets suc false
                            // and caches nothing.
                            if (tgt != null && filt == tgt)
                            {
                                // lastItem enters the expression as a constant, so the compiled
                                // predicate compares each candidate against that one item's values
                                // and is tied to it.
                                var c = Expression.Constant(lastItem);
                                String filterCode;
                                Expression ptr = tgt.Output(d, c, false, out filterCode);
                                pred = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(ptr, new ParameterExpression[] { d });
                                pred0 = pred.Compile();
                                // A new entry first clears SeqFilters, so the cache holds at most
                                // one entry, for the latest last item. An entry found with another
                                // parameter is updated in place instead. The slots are [0]
                                // expression, [1] compiled delegate, [2] parameter and [3] parsed
                                // node.
                                if (l == null)
                                {
                                    l = new ArrayList();
                                    l.Add(pred);
                                    l.Add(pred0);
                                    l.Add(d);
                                    l.Add(filt);
                                    SeqFilters.Clear();
                                    SeqFilters.Add(tgtstr, l);
                                }
                                else
                                {
                                    l[0] = pred;
                                    l[1] = pred0;
                                    l[2] = d;
                                    l[3] = filt;
                                }
                                seqexpr = filt;
                            }
                            else suc = false;
                        }
                        else
                        {
                            // On a cache hit the stored expression, delegate and parsed node are
                            // reused without reparsing or recompiling.
                            pred = l[0] as Expression<Func<EventCalendarShareCircle, bool>>;
                            pred0 = l[1] as Func<EventCalendarShareCircle, bool>;
                            seqexpr = l[3] as IExpressionNode;
                        }
                        return seqexpr;
                    }
                    return null;
                }

                /// <summary>
                /// Renders the named column of the item as text for building sequence filters. Key
                /// columns come back as the member path 'lastItem.' + Path + name with expr true. A
                /// null ShareDuration comes back as 'null', and StartDate as a literal timestamp,
                /// both with expr false. term is set for every known name, and an unknown name
                /// gives suc false and an empty string.
                /// </summary>
                public override String GetEntityProperty(CallContext cntx, object item, String Name,
                    ref Int32 steps, ref bool term, out bool expr, out bool suc)
                {
                    expr = true; suc = true;
                    var lastItem = GetItem(item, false);
                    switch (Name)
                    {
                        case "AssocTypeID":
                            term = true;
                            return "lastItem." + Path + "AssocTypeID";
                        case "EventID":
                            term = true;
                            return "lastItem." + Path + "EventID";
                        // ShareDuration is rendered as a member path only when it has a value. For
                        // null, the literal text 'null' is returned and expr is false, marking the
                        // result as a value rather than a path.
                        case "ShareDuration":
                            term = true;
                            if (lastItem.ShareDuration != null)
{
                                return "lastItem." + Path + "ShareDuration";
                            }
                            else { expr = false; return "null"; }
                        // StartDate is always returned as a value, never a path. The date is
                        // formatted with the invariant culture to millisecond precision as
                        // 'yyyy-MM-dd HH:mm:ss.fff' and suffixed ' Utc', so the text does not
                        // depend on the current culture.
                        case "StartDate":
                            expr = false; term = true;
                            if (lastItem.StartDate != null)
{
                                return lastItem.StartDate.Value.ToString
                                    ("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
                            }
                            else { expr = false; return "null"; }
                        default:
                            break;
                    }
                    // Reached only for a name that none of the cases handle.
                    suc = false;
                    return "";
                }

                /// <summary>
                /// Node-based lookup with the 'lastItem.' prefix turned on; the work is done by the
                /// overload that takes Prefix.
                /// </summary>
                public override String GetEntityProperty(CallContext cntx, object item, SortToken Node,
                    ref Int32 steps, ref bool term, out bool expr, out bool suc)
                {
                    return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
                }

                /// <summary>
                /// Node-based version that handles the same columns plus the two references. Prefix
                /// chooses between 'lastItem.' + Path + name and the bare Path + name, while value
                /// results ('null' or a formatted StartDate) ignore Prefix. A reference node counts
                /// a step, adds its member to the child provider's Path, and descends into
                /// Node.CurrThenBy.
                /// </summary>
                public override String GetEntityProperty(CallContext cntx, object item, SortToken Node,
                    Boolean Prefix, ref Int32 steps, ref bool term, out bool expr, out bool suc)
                {
                    // returns current property expression
                    expr = true;
                    suc = true;
                    // When the node before this one is a reference (PrevBy.IsEntityAccess),
                    // GetItem reads only the last segment of Path from item; otherwise it walks
                    // the whole Path.
                    var lastItem = GetItem(item, Node.PrevBy == null ? false : Node.PrevBy.IsEntityAccess);
                    switch (Node.Name)
                    {
                        case "AssocTypeID":
                            term = true;
                            if (Prefix) return "lastItem." + Path + "AssocTypeID";
                            else return Path + "AssocTypeID";
                        case "EventID":
                            term = true;
                            if(Prefix)
                                return "lastItem." + Path + "EventID";
                            else
                                return Path + "EventID";
                        case "ShareDuration":
                            term = true;
                            if (lastItem.ShareDuration != null)
{
                                if (Prefix) return "lastItem." + Path + "ShareDuration";
                                else return Path + "ShareDuration";
                            }
                            else { expr = false; return "null"; }
                        case "StartDate":
                            expr = false; term = true;
                            if (lastItem.StartDate != null)
{
                                return lastItem.StartDate.Value.ToString
                                    ("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
                            }
                            else { expr = false; return "null"; }
                        case "EventCalendarRef":
                            {
                                // A reference with no chosen then-by cannot name a property, so
                                // the lookup fails.
                                if(Node.CurrThenBy == null) { suc = false; return null; }
                                steps = steps + 1;
                                // The child provider's Path is set to this provider's Path plus
                                // the member and a dot, so paths build up across nested
                                // references. With Path '' the child gets 'EventCalendarRef.', and
                                // its own column name is appended after that.
                                var pstr = Node.CurrThenBy.Provider.Path;
                                Node.CurrThenBy.Provider.Path = Path + "EventCalendarRef.";
                                // attach EventCalendarRef on demands
                                var ecrefthis = lastItem;
                                // The reference is loaded on demand only when a call context is
                                // given and the reference is still null. The loaded value is
                                // stored on the entity, so later lookups reuse it; without a
                                // context, a null reference is left as it is.
                                if (cntx != null && ecrefthis.EventCalendarRef == null) {
                                    var set = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarShareCircleRepo();
                                    ecrefthis.EventCalendarRef = set.LoadUpperEventCalendarRef(cntx, ecrefthis);
                                }
                                String js;
                                // The child is always asked without a prefix. When Prefix is set,
                                // 'lastItem.' is added afterwards and only when the child returned
                                // a path (expr true), so a literal such as 'null' never gets the
                                // prefix.
                                if (Prefix)
                                {
                                    // need translate
                                    js = Node.CurrThenBy.Provider.GetEntityProperty
                                        (cntx, lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                    if(expr) js = "lastItem." + js;
                                }
                                else
                                {                        
                                    js = Node.CurrThenBy.Provider.GetEntityProperty
                                        (cntx, lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                }
                                // A failed child lookup fails this lookup, which returns null.
                                if (!suc) return null;
                                return js;
                            }
                        // Same steps as EventCalendarRef, for the UserAssociationTypeRef member
                        // and LoadUpperUserAssociationTypeRef.
                        case "UserAssociationTypeRef":
                            {
                                if(Node.CurrThenBy == null) { suc = false; return null; }
                                steps = steps + 1;
                                var pstr = Node.CurrThenBy.Provider.Path;
                                Node.CurrThenBy.Provider.Path = Path + "UserAssociationTypeRef.";
                                // attach UserAssociationTypeRef on demands
                                var ecrefthis = lastItem;
                                if (cntx != null && ecrefthis.UserAssociationTypeRef == null) {
                                    var set = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarShareCircleRepo();
                                    ecrefthis.UserAssociationTypeRef = set.LoadUpperUserAssociationTypeRef(cntx, ecrefthis);
                                }
                                String js;
                                if (Prefix)
                                {
                                    // need translate
                                    js = Node.CurrThenBy.Provider.GetEntityProperty
                                        (cntx, lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                    if(expr) js = "lastItem." + js;
                                }
                                else
                                {                        
                                    js = Node.CurrThenBy.Provider.GetEntityProperty
                                        (cntx, lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                }
                                if (!suc) return null;
                                return js;
                            }
                        default:
                            break;
                    }
                    suc = false;
                    return "";
                }

                /// <summary>
                /// Resolves the object that the provider's Path points to, by reflection; with an
                /// empty Path the item itself is used. Path is split on dots after its trailing dot
                /// is removed, so 'EventCalendarRef.' becomes one segment. With last true only the
                /// final segment is read from item; otherwise each segment is read in turn. The
                /// result is cast with as, so anything that is not an EventCalendarShareCircle
                /// comes back null.
                /// </summary>
                protected EventCalendarShareCircle GetItem(Object item, Boolean last)
                {
                    if(Path.Trim() == "") return item as EventCalendarShareCircle;
                    var elms = Path.TrimEnd(new Char[] { '.' }).Split(new Char[] { '.' });
                    var out0 = item;
                    if (last)
                    {
                        // GetProperty returns null for a name that the object's type lacks, and
                        // GetValue then throws, so every segment of Path must name a public
                        // property.
                        var pinfo = out0.GetType().GetProperty(elms[elms.Length - 1]);
                        out0 = pinfo.GetValue(out0);
                    }
                    else
                        foreach (var elm in elms)
                        {
                            var pinfo = out0.GetType().GetProperty(elm);
                            out0 = pinfo.GetValue(out0);
                        }
                    return out0 as EventCalendarShareCircle;
                }

                /// <summary>
                /// Compiles pexpr as the current filter, reusing a cached result for the same node
                /// if one exists.
                /// </summary>
                public void InitQuery(IExpressionNode pexpr)
                {
                    InitQuery(pexpr, false);
                }

                /// <summary>
                /// Makes pexpr the provider's current filter, storing its expression, text and
                /// compiled delegate in the shared Predicates cache keyed by the node. With refresh
                /// false a cached entry is reused; with refresh true it is rebuilt and replaced.
                /// Any built-in global filter present at build time is folded in, so
                /// InitGlobalFilter has to run first for its filter to apply here.
                /// </summary>
                public void InitQuery(IExpressionNode pexpr, Boolean refresh)
                {
                    LocalFilterExpr = pexpr;
                    ArrayList l;
                    // Dictionary keys cannot be null, so a null filter is cached under the static
                    // _nullExprKey node instead.
                    var exprkey = pexpr != null ? pexpr : _nullExprKey;
                    lock (Predicates)
                    if (refresh || !Predicates.TryGetValue(exprkey, out l))
                    {
                        l = new ArrayList();
                        Expression<Func<EventCalendarShareCircle, bool>> fltr0;
                        if (pexpr != null)
                        {
                            // The local filter reuses the built-in filter's parameter when there
                            // is one, because the two bodies are combined under one lambda below
                            // and must refer to the same ParameterExpression.
                            var d = (BuildinFilter == null ? Expression.Parameter(typeof(EventCalendarShareCircle), "d")
                                : BuildinFilter.Parameters[0]);
                            var ptr01 = pexpr.Output(d, out FilterExprCode);
                            fltr0 = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(ptr01, new ParameterExpression[] { d });
                        }
                        else fltr0 = null;
                        // Without a built-in filter the local filter is used alone. For a null
                        // pexpr both the expression and the delegate are null, which means no
                        // filtering.
                        if (BuildinFilter == null)
                        {
                            _currFilter = fltr0;
                            _currFilter0 = _currFilter == null ? null : _currFilter.Compile();
                        }
                        else if (fltr0 != null )
                        {
                            // Combined form: (!d.IsRecorded || builtin) && local. Items whose
                            // IsRecorded is false pass the built-in part whatever it says, and
                            // every item must still satisfy the local filter.
                            var d = BuildinFilter.Parameters[0];
                            var ptr01 = Expression.Not(Expression.PropertyOrField(d, "IsRecorded"));
                            var ptr02 = Expression.OrElse(ptr01, BuildinFilter.Body);
                            var ptr03 = Expression.AndAlso(ptr02, fltr0.Body);
                            _currFilter = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(ptr03, new ParameterExpression[] { d });
                            _currFilter0 = _currFilter.Compile();
                        }
                        else
                        {
                            // With no local filter, only (!d.IsRecorded || builtin) applies.
                            var d = BuildinFilter.Parameters[0];
                            var ptr01 = Expression.Not(Expression.PropertyOrField(d, "IsRecorded"));
                            var ptr02 = Expression.OrElse(ptr01, BuildinFilter.Body);
                            _currFilter = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(ptr02, new ParameterExpression[] { d });
                            _currFilter0 = _currFilter.Compile();
                        }
                        // The cache slots are [0] expression, [1] filter text and [2] compiled
                        // delegate; the else branch below reads them back in that order.
                        l.Add(_currFilter);
                        l.Add(FilterExprCode);
                        l.Add(_currFilter0);
                        // Add is used when the key is absent. A refresh of an existing key
                        // overwrites its entry, since Add would throw on a duplicate key.
                        if (!refresh || !Predicates.ContainsKey(exprkey)) Predicates.Add(exprkey, l);
                        else Predicates[exprkey] = l;
                    }
                    else
                    {
                        _currFilter = l[0] as Expression<Func<EventCalendarShareCircle, bool>>;
                        FilterExprCode = l[1] as String;
                        _currFilter0 = l[2] as Func<EventCalendarShareCircle, bool>;
                    }
                    // CurrFilterExpr is set on both paths, so RepoSqlQuery renders the same tree
                    // that the LINQ predicate came from.
                    CurrFilterExpr = pexpr;
                }

                /// <summary>
                /// Sets or extends the global built-in filter shared by all providers, and returns
                /// the text of the part just added. null removes the built-in filter and returns an
                /// empty string. Otherwise pexpr is ANDed onto any filter already set, so calls
                /// with A and then B leave A &amp;&amp; B in force.
                /// </summary>
                public static  String InitGlobalFilter(IExpressionNode pexpr)
                {
                    lock (Predicates)
                    if (pexpr == null)
                    {
                        if(Predicates != null) Predicates.Clear();
                        BuildinFilter = null;
                        BuildinFilter0 = null;
                        return "";
                    }
                    else
                    {
                        // Cached local filters have the old built-in filter folded in, so all of
                        // them are dropped. Clearing with null drops them as well.
                        if(Predicates != null) Predicates.Clear();
                        String fltr0;
                        // The first built-in filter gets a new parameter named d, and InitQuery
                        // later builds local filters over that same parameter.
                        if (BuildinFilter == null)
                        {
                            var d = Expression.Parameter(typeof(EventCalendarShareCircle), "d");
                            var ptr01 = pexpr.Output(d, true, out fltr0);
                            BuildinFilter = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(ptr01, new ParameterExpression[] { d });
                            BuildinFilter0 = BuildinFilter.Compile();
                        }
                        else
                        {
                            // A later filter is built over the existing parameter, so that AndAlso
                            // can join its body to the old body in one lambda.
                            var d = BuildinFilter.Parameters[0];
                            var ptr01 = pexpr.Output(d, true, out fltr0);
                            var ptr02 = Expression.AndAlso(BuildinFilter.Body, ptr01);
                            BuildinFilter = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(ptr02, new ParameterExpression[] { d });
                            BuildinFilter0 = BuildinFilter.Compile();
                        }
                        // Only the text of the newly added part is returned, not the text of the
                        // whole accumulated filter.
                        return fltr0;
                    }
                }

                /// <summary>
                /// Drops one cached local filter under the same lock that InitQuery uses. Providers
                /// that already hold its predicate in _currFilter keep it.
                /// </summary>
                public void RemoveFilter(IExpressionNode key)
                {
                    lock (Predicates) Predicates.Remove(key);
                }


                /// <summary>
                /// Produces the SQL counterpart of GenQuery: ORDER BY text for the sort chain plus
                /// key tie-breaks, and WHERE text joining the sequence predicate, the current
                /// filter and any context filter for this entity. joins collects the reference
                /// joins that the sort and filters need. suc is false and null is returned when the
                /// sequence predicate cannot be built. cntx is dereferenced on every path past that
                /// step, so it must not be null.
                /// </summary>
                public SqlQueryExpr RepoSqlQuery(CallContext cntx, EventCalendarShareCircleRepoBase repo, 
                    IRepoSpecs rspecs, EventCalendarShareCircle lastItem, out bool suc, out SetRefTree joins)
                {
                    // Reference providers hold key tokens rather than names, so their names are
                    // copied into _keys once and reused on later calls.
                    if (_keys == null && _skeys != null)
                    {
                        List<string> klist=new List<string>();
                        foreach (SortToken st in _skeys) klist.Add(st.Name);
                        _keys = klist.ToArray();
                    }
                    suc = true;
                    SqlQueryExpr sqlexpr = new SqlQueryExpr();
                    joins = new SetRefTree();
                    // The sort chain writes its own ORDER BY entries and, for references,
                    // registers joins and switches sqlexpr to the joined path.
                    Sorter.ToSql(cntx, rspecs, sqlexpr, joins);
                    if (_keys != null && _keys.Length > 0)
                    {
                        // Key columns missing from the chain are appended as tie-breaks in the
                        // sort's direction, so rows that tie on the chosen sort still come in a
                        // fixed order. Keys reached through a reference are skipped, and so is any
                        // key already on the chain's forward path. Ordering by ShareDuration
                        // descending, with neither key on the path, adds AssocTypeID and EventID,
                        // both descending, after ShareDuration.
                        var fkeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
						SortToken[] spath = Sorter.ForwardPath;
                        foreach (var fkey in fkeys)
                        {
                            if(fkey.IsEntityAccess || (fkey.PrevBy != null && fkey.PrevBy.IsEntityAccess)) continue;
                            var done = false;
                            foreach(var t in spath)
                            if(t.Name == fkey.Name) 
                            { 
                                done = true;
                                break;
                            }
                            if(!done)
                            {
                                fkey.CurrDir = Sorter.CurrDir;
                                fkey.ToSql(cntx, rspecs, sqlexpr, joins);
                            }
                        }
                    }
                    Expression<Func<EventCalendarShareCircle, bool>> origSeqPred = null;
                    Func<EventCalendarShareCircle, bool> pred0 = null;
                    ParameterExpression d0;
                    // The sequence predicate is built over the current filter's parameter when
                    // there is one. Otherwise a parameter is created once and kept in
                    // curr_lambda_para, which lets the cached sequence predicate, checked by
                    // parameter identity, be reused across calls.
                    if (_currFilter != null) d0 = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(
                                typeof(EventCalendarShareCircle), "d");
                        d0 = curr_lambda_para;
                    }
                    var filexpr=GenSeqPredicates(cntx, lastItem, 
                        _keys, d0, out origSeqPred, out pred0, out suc);
                    if (!suc) return null;
                    String filterCode;
                    // Filter text is combined by case. Sequence, current and context filters give
                    // '( seq ) And ( current ) And ( context )'; sequence and current give '( seq
                    // ) And ( current )'; sequence and context give '( seq ) And ( context )';
                    // current and context give '( current ) And ( context )'. A single filter is
                    // used bare, and with none no filter text is added. Each part is rendered
                    // against lastItem.
                    if (filexpr != null)
                    {
                        filexpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out filterCode);
                        // append filter expression
                        if (CurrFilterExpr != null)
                        {
                            var tsql = new SqlQueryExpr();
                            // convert filter epression
                            CurrFilterExpr.ToSql(cntx, rspecs, tsql, joins, lastItem, false, out filterCode);
                            // attach to stmt
                            sqlexpr.FilterExpr.Insert(0, "( ");
                            sqlexpr.FilterExpr.Append(" ) And ( " + tsql.FilterExpr + " )");
                        }
                        // The context filter for this entity name is applied only when it is an
                        // IExpressionNode; any other value is ignored.
                        if (cntx.ContextFilterExpr("EventCalendarShareCircle") != null 
                            && cntx.ContextFilterExpr("EventCalendarShareCircle") is IExpressionNode)
                        {
                            var gfilter = cntx.ContextFilterExpr("EventCalendarShareCircle") as IExpressionNode;
                            // attach to stmt
                            var tsql = new SqlQueryExpr();
                            // convert filter epression
                            gfilter.ToSql(cntx, rspecs, tsql, joins, lastItem, false, out filterCode);
                            if (CurrFilterExpr != null) sqlexpr.FilterExpr.Append
                                    (" And ( " + tsql.FilterExpr + " )");
                            else
                            {
                                sqlexpr.FilterExpr.Insert(0, "( ");
                                sqlexpr.FilterExpr.Append(" ) And ( " + tsql.FilterExpr + " )");
                            }
                        }
                    }
                    else if (CurrFilterExpr != null) // must kept
                    {
                        CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out filterCode);
                        if (cntx.ContextFilterExpr("EventCalendarShareCircle") != null 
                            && cntx.ContextFilterExpr("EventCalendarShareCircle") is IExpressionNode)
                        {
                            var gfilter = cntx.ContextFilterExpr("EventCalendarShareCircle") as IExpressionNode;
                            var tsql = new SqlQueryExpr();
                            // convert filter epression
                            gfilter.ToSql(cntx, rspecs, tsql, joins, lastItem, false, out filterCode);
                            sqlexpr.FilterExpr.Insert(0, "( ");
                            sqlexpr.FilterExpr.Append(" ) And ( " + tsql.FilterExpr + " )");
                        }                        
                    }
                    else if (cntx.ContextFilterExpr("EventCalendarShareCircle") != null 
                            && cntx.ContextFilterExpr("EventCalendarShareCircle") is IExpressionNode)
                    {
                        var gfilter = cntx.ContextFilterExpr("EventCalendarShareCircle") as IExpressionNode;
                        gfilter.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out filterCode);
                    }
                    return sqlexpr;
                }

                /// <summary>
                /// _nullExprKey is the one fixed node under which InitQuery caches the result for a
                /// null filter.
                /// </summary>
                private static IExpressionNode _nullExprKey = new EventCalendarShareCircleFilter();
                /// <summary>
                /// Predicates maps a filter node to [expression, text, compiled delegate]. It is
                /// static, so a filter compiled by one provider is reused by any other provider
                /// given the same node, and InitGlobalFilter clears all of it.
                /// </summary>
                protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
                /// <summary>
                /// SeqFilters maps a last-item key to [expression, delegate, parameter, parsed
                /// node] and holds at most one entry, as GenSeqPredicates manages it.
                /// </summary>
                protected static Dictionary<String, ArrayList> SeqFilters = new Dictionary<String, ArrayList>();
                /// <summary>
                /// BuildinFilter is the global filter shared by all providers, and BuildinFilter0
                /// is its compiled form; both stay null until InitGlobalFilter sets them.
                /// </summary>
                protected static Expression<Func<EventCalendarShareCircle, bool>> BuildinFilter = null;
                protected static Func<EventCalendarShareCircle, bool> BuildinFilter0 = null;
            }

            /// <summary>
            /// Provider that orders by AssocTypeID, with EventID as its tie-break key.
            /// </summary>
            public class QueryFromAssocTypeID : QueryProvider
            {
                public QueryFromAssocTypeID(String[] keys) { this._keys = keys; }
                /// <summary>
                /// A copy keeps the lambda parameter p and the same keys array. Filter state is not
                /// copied, so a copy starts without a current filter.
                /// </summary>
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromAssocTypeID(_keys){p = this.p, _keys = this._keys};
                }
                // called back to generate predicates
                public override IEnumerable<EventCalendarShareCircle> GenQuery(CallContext cntx, EventCalendarShareCircle lastItem, out bool suc)
                {
                    // Builds a deferred LINQ query in four steps. It orders Source by AssocTypeID
                    // in the sort's direction, applies the chain's then-bys, and appends any
                    // missing key tie-breaks. It then filters by the sequence predicate from
                    // lastItem and by the current filter. Nothing runs until the result is
                    // enumerated, and any failed step returns null with suc false.
                    IEnumerable<EventCalendarShareCircle> rlist;
                    suc = true;
                    // Source is declared as IEnumerable, so without the cast a queryable source
                    // would bind to Enumerable.OrderBy and be sorted in memory. The cast keeps the
                    // expression-based OrderBy that its provider can translate.
                    if (Sorter.Ascending)
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).OrderBy(d => d.AssocTypeID);
                        else
                            rlist = Source.OrderBy(d => d.AssocTypeID);
                    }
                    else
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).OrderByDescending(d => d.AssocTypeID);
                        else
                            rlist = Source.OrderByDescending(d => d.AssocTypeID);
                    }
                    // The rest of the sort chain follows as ThenBy steps, starting at the token
                    // chosen after this one.
                    if (Sorter.CurrThenBy != null)
                    {
                        Sorter.CurrThenBy.Node.UpdateQuery<EventCalendarShareCircle>(ref rlist, out suc);
                        if (!suc) return null;
                    }
                    // Uses the same tie-break rule as RepoSqlQuery: keys reached through a
                    // reference, or already on the forward path, are skipped, and the rest are
                    // appended in the sort's direction.
                    if (_keys != null && _keys.Length > 0)
                    {
                        var fkeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
						SortToken[] spath = Sorter.ForwardPath;
                        foreach (var fkey in fkeys)
                        {
                            if(fkey.IsEntityAccess || (fkey.PrevBy != null && fkey.PrevBy.IsEntityAccess)) continue;
                            var done = false;
                            foreach(var t in spath)
                            if(t.Name == fkey.Name) 
                            { 
                                done = true;
                                break;
                            }
                            if (!done)
                            {
                                fkey.CurrDir = Sorter.CurrDir;
                                SortNode ns2;
                                fkey.Node.Append<EventCalendarShareCircle>(ref rlist, Sorter.Ascending, out ns2, out suc);
                                if (!suc) return null;
                            }
                        }
                    }
                    Expression<Func<EventCalendarShareCircle, bool>> origSeqPred = null;
                    Func<EventCalendarShareCircle, bool> pred0 = null;
                    Func<EventCalendarShareCircle, bool> fpred0 = null;
                    ParameterExpression d0;
                    // d0 must be the current filter's parameter when one exists, because the
                    // sequence predicate built over d0 is joined with _currFilter's body below,
                    // under d0.
                    if (_currFilter != null) d0 = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(
                                typeof(EventCalendarShareCircle), "d");
                        d0 = curr_lambda_para;
                    }
                    // The parsed node returned here is not needed for LINQ, so only the expression
                    // and delegate forms are kept.
                    GenSeqPredicates(cntx, lastItem, _keys, d0, out origSeqPred, out pred0, out suc);
                    if (!suc) return null;
                    if (_currFilter != null)
                    {
                        if (origSeqPred != null)
                        {
                                // With both predicates present, the expression form ANDs the two
                                // bodies under d0 for queryables, and fpred0 ANDs the two
                                // delegates for in-memory sequences. fpred0 reads the field
                                // _currFilter0 each time it runs, so it uses whatever filter the
                                // provider holds at enumeration time.
                                var cbex = Expression.AndAlso(origSeqPred.Body, _currFilter.Body);
                                origSeqPred = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(cbex, new ParameterExpression[] { d0 });
                                fpred0 = (d) => pred0(d) && _currFilter0(d);
                        }
                        else
                        {
                            origSeqPred = _currFilter;
                            pred0 = _currFilter0;
                        }
                    }
                    // With only the current filter, origSeqPred and pred0 are that filter; with
                    // only the sequence predicate, they are that predicate. With neither, the
                    // ordered query is returned unfiltered.
                    if (origSeqPred != null)
                    {
                        if (rlist is IQueryable<EventCalendarShareCircle>)
                            rlist = (rlist as IQueryable<EventCalendarShareCircle>).Where(origSeqPred);
                        else
                            rlist = rlist.Where(fpred0 != null? fpred0: pred0);
                    }
                    return rlist;
                }
            }

            /// <summary>
            /// Same as QueryFromAssocTypeID, but ordering by EventID, with AssocTypeID as the
            /// tie-break key.
            /// </summary>
            public class QueryFromEventID : QueryProvider
            {
                public QueryFromEventID(String[] keys) { this._keys = keys; }
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromEventID(_keys){p = this.p, _keys = this._keys};
                }
                // called back to generate predicates
                public override IEnumerable<EventCalendarShareCircle> GenQuery(CallContext cntx, EventCalendarShareCircle lastItem, out bool suc)
                {
                    IEnumerable<EventCalendarShareCircle> rlist;
                    suc = true;
                    if (Sorter.Ascending)
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).OrderBy(d => d.EventID);
                        else
                            rlist = Source.OrderBy(d => d.EventID);
                    }
                    else
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).OrderByDescending(d => d.EventID);
                        else
                            rlist = Source.OrderByDescending(d => d.EventID);
                    }
                    if (Sorter.CurrThenBy != null)
                    {
                        Sorter.CurrThenBy.Node.UpdateQuery<EventCalendarShareCircle>(ref rlist, out suc);
                        if (!suc) return null;
                    }
                    if (_keys != null && _keys.Length > 0)
                    {
                        var fkeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
						SortToken[] spath = Sorter.ForwardPath;
                        foreach (var fkey in fkeys)
                        {
                            if(fkey.IsEntityAccess || (fkey.PrevBy != null && fkey.PrevBy.IsEntityAccess)) continue;
                            var done = false;
                            foreach(var t in spath)
                            if(t.Name == fkey.Name) 
                            { 
                                done = true;
                                break;
                            }
                            if (!done)
                            {
                                fkey.CurrDir = Sorter.CurrDir;
                                SortNode ns2;
                                fkey.Node.Append<EventCalendarShareCircle>(ref rlist, Sorter.Ascending, out ns2, out suc);
                                if (!suc) return null;
                            }
                        }
                    }
                    Expression<Func<EventCalendarShareCircle, bool>> origSeqPred = null;
                    Func<EventCalendarShareCircle, bool> pred0 = null;
                    Func<EventCalendarShareCircle, bool> fpred0 = null;
                    ParameterExpression d0;
                    if (_currFilter != null) d0 = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(
                                typeof(EventCalendarShareCircle), "d");
                        d0 = curr_lambda_para;
                    }
                    GenSeqPredicates(cntx, lastItem, _keys, d0, out origSeqPred, out pred0, out suc);
                    if (!suc) return null;
                    if (_currFilter != null)
                    {
                        if (origSeqPred != null)
                        {
                                var cbex = Expression.AndAlso(origSeqPred.Body, _currFilter.Body);
                                origSeqPred = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(cbex, new ParameterExpression[] { d0 });
                                fpred0 = (d) => pred0(d) && _currFilter0(d);
                        }
                        else
                        {
                            origSeqPred = _currFilter;
                            pred0 = _currFilter0;
                        }
                    }
                    if (origSeqPred != null)
                    {
                        if (rlist is IQueryable<EventCalendarShareCircle>)
                            rlist = (rlist as IQueryable<EventCalendarShareCircle>).Where(origSeqPred);
                        else
                            rlist = rlist.Where(fpred0 != null? fpred0: pred0);
                    }
                    return rlist;
                }
            }

            /// <summary>
            /// Same steps as QueryFromAssocTypeID, ordering by ShareDuration with AssocTypeID and
            /// EventID as tie-break keys.
            /// </summary>
            public class QueryFromShareDuration : QueryProvider
            {
                public QueryFromShareDuration(String[] keys) { this._keys = keys; }
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromShareDuration(_keys){p = this.p, _keys = this._keys};
                }
                // called back to generate predicates
                public override IEnumerable<EventCalendarShareCircle> GenQuery(CallContext cntx, EventCalendarShareCircle lastItem, out bool suc)
                {
                    IEnumerable<EventCalendarShareCircle> rlist;
                    suc = true;
                    if (Sorter.Ascending)
                    {
                        // In memory, ordering by a nullable TimeSpan puts items with no
                        // ShareDuration before all others when ascending, and after them when
                        // descending.
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).OrderBy(d => d.ShareDuration);
                        else
                            rlist = Source.OrderBy(d => d.ShareDuration);
                    }
                    else
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).OrderByDescending(d => d.ShareDuration);
                        else
                            rlist = Source.OrderByDescending(d => d.ShareDuration);
                    }
                    if (Sorter.CurrThenBy != null)
                    {
                        Sorter.CurrThenBy.Node.UpdateQuery<EventCalendarShareCircle>(ref rlist, out suc);
                        if (!suc) return null;
                    }
                    if (_keys != null && _keys.Length > 0)
                    {
                        var fkeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
						SortToken[] spath = Sorter.ForwardPath;
                        foreach (var fkey in fkeys)
                        {
                            if(fkey.IsEntityAccess || (fkey.PrevBy != null && fkey.PrevBy.IsEntityAccess)) continue;
                            var done = false;
                            foreach(var t in spath)
                            if(t.Name == fkey.Name) 
                            { 
                                done = true;
                                break;
                            }
                            if (!done)
                            {
                                fkey.CurrDir = Sorter.CurrDir;
                                SortNode ns2;
                                fkey.Node.Append<EventCalendarShareCircle>(ref rlist, Sorter.Ascending, out ns2, out suc);
                                if (!suc) return null;
                            }
                        }
                    }
                    Expression<Func<EventCalendarShareCircle, bool>> origSeqPred = null;
                    Func<EventCalendarShareCircle, bool> pred0 = null;
                    Func<EventCalendarShareCircle, bool> fpred0 = null;
                    ParameterExpression d0;
                    if (_currFilter != null) d0 = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(
                                typeof(EventCalendarShareCircle), "d");
                        d0 = curr_lambda_para;
                    }
                    GenSeqPredicates(cntx, lastItem, _keys, d0, out origSeqPred, out pred0, out suc);
                    if (!suc) return null;
                    if (_currFilter != null)
                    {
                        if (origSeqPred != null)
                        {
                                var cbex = Expression.AndAlso(origSeqPred.Body, _currFilter.Body);
                                origSeqPred = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(cbex, new ParameterExpression[] { d0 });
                                fpred0 = (d) => pred0(d) && _currFilter0(d);
                        }
                        else
                        {
                            origSeqPred = _currFilter;
                            pred0 = _currFilter0;
                        }
                    }
                    if (origSeqPred != null)
                    {
                        if (rlist is IQueryable<EventCalendarShareCircle>)
                            rlist = (rlist as IQueryable<EventCalendarShareCircle>).Where(origSeqPred);
                        else
                            rlist = rlist.Where(fpred0 != null? fpred0: pred0);
                    }
                    return rlist;
                }
            }

            /// <summary>
            /// Same steps as QueryFromAssocTypeID, ordering by StartDate with AssocTypeID and
            /// EventID as tie-break keys; in memory, null dates sort the same way as null durations
            /// do in QueryFromShareDuration.
            /// </summary>
            public class QueryFromStartDate : QueryProvider
            {
                public QueryFromStartDate(String[] keys) { this._keys = keys; }
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromStartDate(_keys){p = this.p, _keys = this._keys};
                }
                // called back to generate predicates
                public override IEnumerable<EventCalendarShareCircle> GenQuery(CallContext cntx, EventCalendarShareCircle lastItem, out bool suc)
                {
                    IEnumerable<EventCalendarShareCircle> rlist;
                    suc = true;
                    if (Sorter.Ascending)
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).OrderBy(d => d.StartDate);
                        else
                            rlist = Source.OrderBy(d => d.StartDate);
                    }
                    else
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).OrderByDescending(d => d.StartDate);
                        else
                            rlist = Source.OrderByDescending(d => d.StartDate);
                    }
                    if (Sorter.CurrThenBy != null)
                    {
                        Sorter.CurrThenBy.Node.UpdateQuery<EventCalendarShareCircle>(ref rlist, out suc);
                        if (!suc) return null;
                    }
                    if (_keys != null && _keys.Length > 0)
                    {
                        var fkeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
						SortToken[] spath = Sorter.ForwardPath;
                        foreach (var fkey in fkeys)
                        {
                            if(fkey.IsEntityAccess || (fkey.PrevBy != null && fkey.PrevBy.IsEntityAccess)) continue;
                            var done = false;
                            foreach(var t in spath)
                            if(t.Name == fkey.Name) 
                            { 
                                done = true;
                                break;
                            }
                            if (!done)
                            {
                                fkey.CurrDir = Sorter.CurrDir;
                                SortNode ns2;
                                fkey.Node.Append<EventCalendarShareCircle>(ref rlist, Sorter.Ascending, out ns2, out suc);
                                if (!suc) return null;
                            }
                        }
                    }
                    Expression<Func<EventCalendarShareCircle, bool>> origSeqPred = null;
                    Func<EventCalendarShareCircle, bool> pred0 = null;
                    Func<EventCalendarShareCircle, bool> fpred0 = null;
                    ParameterExpression d0;
                    if (_currFilter != null) d0 = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(
                                typeof(EventCalendarShareCircle), "d");
                        d0 = curr_lambda_para;
                    }
                    GenSeqPredicates(cntx, lastItem, _keys, d0, out origSeqPred, out pred0, out suc);
                    if (!suc) return null;
                    if (_currFilter != null)
                    {
                        if (origSeqPred != null)
                        {
                                var cbex = Expression.AndAlso(origSeqPred.Body, _currFilter.Body);
                                origSeqPred = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(cbex, new ParameterExpression[] { d0 });
                                fpred0 = (d) => pred0(d) && _currFilter0(d);
                        }
                        else
                        {
                            origSeqPred = _currFilter;
                            pred0 = _currFilter0;
                        }
                    }
                    if (origSeqPred != null)
                    {
                        if (rlist is IQueryable<EventCalendarShareCircle>)
                            rlist = (rlist as IQueryable<EventCalendarShareCircle>).Where(origSeqPred);
                        else
                            rlist = rlist.Where(fpred0 != null? fpred0: pred0);
                    }
                    return rlist;
                }
            }

            /// <summary>
            /// Provider for ordering by a column of the related EventCalendar. SetTypeID names the
            /// related set, while ParentSetTypeID names this one. Instead of _keys it takes the key
            /// tokens from GetSortOptions as _skeys, appending their nodes as tie-breaks and using
            /// their names for the sequence predicate.
            /// </summary>
            public class QueryFromEventCalendarRef : QueryProvider
            {
                public override String SetTypeID { get { return "EventCalendarSetDS"; } }
                public override String ParentSetTypeID { get { return "EventCalendarShareCircleSetDS"; } }
                public QueryFromEventCalendarRef(SortToken[] keys) { _skeys = keys; }
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromEventCalendarRef(_skeys){p = this.p, _skeys = this._skeys};
                }
                // called back to generate ID list
                public override IEnumerable<EventCalendarShareCircle> GenQuery(CallContext cntx, EventCalendarShareCircle lastItem, out bool suc)
                {
                    // Builds the deferred query in stages: an identity Select over Source, then
                    // the reference node's ordering by the related column, then that column's
                    // then-bys, then every _skeys node. Last come the sequence and current
                    // filters, combined as in the column providers.
                    IEnumerable<EventCalendarShareCircle> rlist;
                    SortNode ns;
                    suc = true;
                    // default is local ordering
                    if (Sorter.Ascending)
                    {
                        // Both branches pass the items through unchanged, so no ordering exists
                        // yet and the direction comes from Sorter.Ascending when the reference
                        // node appends its ordering. For in-memory sources the Select result is
                        // not an IOrderedEnumerable, so that first append issues OrderBy.
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).Select(d => d);
                        else
                            rlist = Source.Select(d => d);
                    }
                    else
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).Select(d => d);
                        else
                            rlist = Source.Select(d => d);
                    }
                    // apply current pered IDs ordering rule
                    Sorter.Node.Append<EventCalendarShareCircle>(ref rlist, Sorter.Ascending, out ns, out suc);
                    // ns is the node that finished the reference chain, the related entity's
                    // column node, and its CurrThenBy carries any further sorts that were chosen.
                    if (!suc) return null;
                    // pthen by sorters for tie case ordering
                    if (ns != null && ns.CurrThenBy != null)
                    {
                        ns.CurrThenBy.UpdateQuery<EventCalendarShareCircle>(ref rlist, out suc);
                        if (!suc) return null;
                    }
                    // apply forward path sorters for tie items
                    if (_skeys != null && _skeys.Length > 0)
                        foreach (SortToken tk in _skeys)
                        {
                            // Each key token's node is appended in turn in the sort's direction,
                            // so items that tie on the related column keep a fixed order by this
                            // entity's keys.
                            tk.Node.Append<EventCalendarShareCircle>(ref rlist, Sorter.Ascending, out ns, out suc);
                            if (!suc) return null;
                        }
                    Expression<Func<EventCalendarShareCircle, bool>> origSeqPred = null;
                    Func<EventCalendarShareCircle, bool> pred0 = null;
                    Func<EventCalendarShareCircle, bool> fpred0 = null;
                    ParameterExpression d0;
                    if (_currFilter != null) d0 = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(
                                typeof(EventCalendarShareCircle), "d");
                        d0 = curr_lambda_para;
                    }
                    // The paging predicate is built over the same key names as the tie ordering; a
                    // null _skeys adds none, as the tie ordering above tolerates it.
                    var keys = new List<String>();
                    if (_skeys != null)
                    foreach(SortToken t in _skeys) keys.Add(t.Name);
                    // apply forward path sorters for predicate ordering
                    GenSeqPredicates(cntx, lastItem, keys.ToArray(), d0, out origSeqPred, out pred0, out suc);
                    if (!suc) return null;
                    if (_currFilter != null)
                    {
                        if (origSeqPred != null)
                        {
                                var cbex = Expression.AndAlso(origSeqPred.Body, _currFilter.Body);
                                origSeqPred = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(cbex, new ParameterExpression[] { d0 });
                                fpred0 = (d) => pred0(d) && _currFilter0(d);
                        }
                        else
                        {
                            origSeqPred = _currFilter;
                            pred0 = _currFilter0;
                        }
                    }
                    if (origSeqPred != null)
                    {
                        if (rlist is IQueryable<EventCalendarShareCircle>)
                            rlist = (rlist as IQueryable<EventCalendarShareCircle>).Where(origSeqPred);
                        else
                            rlist = rlist.Where(fpred0 != null? fpred0: pred0);
                    }
                    return rlist;
                }
            }

            /// <summary>
            /// Same as QueryFromEventCalendarRef, but ordering by a column of the related
            /// UserAssociationType, whose set id SetTypeID returns.
            /// </summary>
            public class QueryFromUserAssociationTypeRef : QueryProvider
            {
                public override String SetTypeID { get { return "UserAssociationTypeSetDS"; } }
                public override String ParentSetTypeID { get { return "EventCalendarShareCircleSetDS"; } }
                public QueryFromUserAssociationTypeRef(SortToken[] keys) { _skeys = keys; }
                public override QueryGenerator CreateCopy()
                {
                    return new QueryFromUserAssociationTypeRef(_skeys){p = this.p, _skeys = this._skeys};
                }
                // called back to generate ID list
                public override IEnumerable<EventCalendarShareCircle> GenQuery(CallContext cntx, EventCalendarShareCircle lastItem, out bool suc)
                {
                    IEnumerable<EventCalendarShareCircle> rlist;
                    SortNode ns;
                    suc = true;
                    // default is local ordering
                    if (Sorter.Ascending)
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).Select(d => d);
                        else
                            rlist = Source.Select(d => d);
                    }
                    else
                    {
                        if (Source is IQueryable<EventCalendarShareCircle>)
                            rlist = (Source as IQueryable<EventCalendarShareCircle>).Select(d => d);
                        else
                            rlist = Source.Select(d => d);
                    }
                    // apply current pered IDs ordering rule
                    Sorter.Node.Append<EventCalendarShareCircle>(ref rlist, Sorter.Ascending, out ns, out suc);
                    if (!suc) return null;
                    // pthen by sorters for tie case ordering
                    if (ns != null && ns.CurrThenBy != null)
                    {
                        ns.CurrThenBy.UpdateQuery<EventCalendarShareCircle>(ref rlist, out suc);
                        if (!suc) return null;
                    }
                    // apply forward path sorters for tie items
                    if (_skeys != null && _skeys.Length > 0)
                        foreach (SortToken tk in _skeys)
                        {
                            tk.Node.Append<EventCalendarShareCircle>(ref rlist, Sorter.Ascending, out ns, out suc);
                            if (!suc) return null;
                        }
                    Expression<Func<EventCalendarShareCircle, bool>> origSeqPred = null;
                    Func<EventCalendarShareCircle, bool> pred0 = null;
                    Func<EventCalendarShareCircle, bool> fpred0 = null;
                    ParameterExpression d0;
                    if (_currFilter != null) d0 = _currFilter.Parameters[0];
                    else
                    {
                        if (curr_lambda_para == null)
                            curr_lambda_para = Expression.Parameter(
                                typeof(EventCalendarShareCircle), "d");
                        d0 = curr_lambda_para;
                    }
                    var keys = new List<String>();
                    if (_skeys != null)
                    foreach(SortToken t in _skeys) keys.Add(t.Name);
                    // apply forward path sorters for predicate ordering
                    GenSeqPredicates(cntx, lastItem, keys.ToArray(), d0, out origSeqPred, out pred0, out suc);
                    if (!suc) return null;
                    if (_currFilter != null)
                    {
                        if (origSeqPred != null)
                        {
                                var cbex = Expression.AndAlso(origSeqPred.Body, _currFilter.Body);
                                origSeqPred = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(cbex, new ParameterExpression[] { d0 });
                                fpred0 = (d) => pred0(d) && _currFilter0(d);
                        }
                        else
                        {
                            origSeqPred = _currFilter;
                            pred0 = _currFilter0;
                        }
                    }
                    if (origSeqPred != null)
                    {
                        if (rlist is IQueryable<EventCalendarShareCircle>)
                            rlist = (rlist as IQueryable<EventCalendarShareCircle>).Where(origSeqPred);
                        else
                            rlist = rlist.Where(fpred0 != null? fpred0: pred0);
                    }
                    return rlist;
                }
            }

            /// <summary>
            /// Sort node for the AssocTypeID column. It appends OrderBy or ThenBy on that column to
            /// a LINQ query, writes the ORDER BY fragment for SQL, and lists the columns and
            /// references that may follow it. Its Next is fixed at null, because a plain column
            /// does not lead into another entity.
            /// </summary>
            public class AssocTypeIDSort : SortNode
            {
                public AssocTypeIDSort() { }
                /// <summary>
                /// Flag-setting constructors. The three-argument form leaves IsBool at its default,
                /// and GetSortOptions uses it with every flag off for this key column.
                /// </summary>
                public AssocTypeIDSort(Boolean nullable, Boolean wrapped, Boolean isnamed) 
                { 
                    IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; 
                }
                public AssocTypeIDSort
                    (Boolean nullable, Boolean wrapped, Boolean isbool, Boolean isnamed) 
                { 
                    IsNullable = nullable; IsNullWrapped = wrapped; 
                    IsBool = isbool; IsItemNamed = isnamed; 
                }
                /// <summary>
                /// Returns a new plain node of the same kind, without the flags that the other
                /// constructors set.
                /// </summary>
                public override SortNode CreateNode()
                {
                    return new AssocTypeIDSort();
                }
                // namable item
                public override String Name { get { return "AssocTypeID"; } }
                public override String Property { get { return "AssocTypeID"; } }
                public override SortNode Next { get { return null; } set {} }
                // suceeding sort chain updater
                public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
                {
                    // Appends this column, then recurses into the chosen then-by. A chain
                    // AssocTypeID, StartDate thus adds ordering by AssocTypeID, then
                    // ThenBy(StartDate), and the recursion stops at the first failure.
                    SortNode next ;
                    Append<T>(ref Enum, out next, out Suc);
                    if(next.CurrThenBy != null && Suc) 
                        next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
                }
                // link up new sorter at tail
                public override void Append
                    <T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
                {
                    Append<T>(ref Enum, null, out next, out Suc);
                }
                public override void Append<T>(ref IEnumerable<T> Enum, 
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    // Builds the key selector and adds it to Enum. The direction is Asc when
                    // given, else the node's own Ascending. The member is read from the parameter
                    // directly, or from Provider.Accessor when a reference node has set one, e.g.
                    // d.X.AssocTypeID when this node is reached through an outer reference X.
                    Suc = true;
                    next = this;
                    bool g = Asc == null ? Ascending : (Boolean)Asc;
                    var d0 = Provider.p == null ?
                        Expression.Parameter(typeof(T), "d") : Provider.p;
                    var cac = Provider.Accessor == null ?
                        Expression.PropertyOrField(d0, "AssocTypeID") :
                        Expression.PropertyOrField(Provider.Accessor, "AssocTypeID");
                    // The non-generic Lambda infers its delegate type from the parameter and
                    // member types. The as-cast yields a typed selector only when that type is
                    // Func<T, Int32>, so the parameter must be of type T.
                    var k0 = Expression.Lambda(cac, new ParameterExpression[] { d0 })
                        as Expression<Func<T, Int32>>;
                    // The compiled delegate serves the in-memory branches, while queryables get
                    // the expression itself.
                    var l = k0.Compile();
                    // Ordered sequences get ThenBy, so earlier sort levels are kept; unordered
                    // ones get OrderBy. IOrderedQueryable is tested before IQueryable, and
                    // IOrderedEnumerable before the plain case, because each ordered interface
                    // extends its plain one and would otherwise be caught by the plainer test.
                    if (Enum is IOrderedQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedQueryable<T>).ThenBy(k0);
                        else
                            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(k0);
                    }
                    else if (Enum is IQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IQueryable<T>).OrderBy(k0);
                        else
                            Enum = (Enum as IQueryable<T>).OrderByDescending(k0);
                    }
                    // below ifs are inefficient 
                    else if(Enum is IOrderedEnumerable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(l);
                        else
                            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(l);
                    }
                    else
                    {
                        if (g)
                            Enum = Enum.OrderBy(l);
                        else
                            Enum = Enum.OrderByDescending(l);
                    }
                    return;
                 }

                /// <summary>
                /// Overload used by a reference node. p is the outer parameter and cac the accessor
                /// for this entity, so the selector becomes p =&gt; cac.AssocTypeID. It records p
                /// on the provider so later nodes reuse the same parameter, and the ordering step
                /// is the same as in the overload above.
                /// </summary>
                public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum,
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = this;
                    bool g = Asc == null ? Ascending : (Boolean)Asc;
                    Provider.p = p;
                    var k0 = Expression.Lambda(Expression.PropertyOrField(cac, "AssocTypeID")
                        , new ParameterExpression[] { p }) as Expression<Func<T, Int32>>;
                    var l = k0.Compile();
                    if (Enum is IOrderedQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedQueryable<T>).ThenBy(k0);
                        else
                            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(k0);
                    }
                    else if (Enum is IQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IQueryable<T>).OrderBy(k0);
                        else
                            Enum = (Enum as IQueryable<T>).OrderByDescending(k0);
                    }
                        // below ifs are inefficient 
                    else if(Enum is IOrderedEnumerable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(l);
                        else
                            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(l);
                    }
                    else
                    {
                        if (g)
                            Enum = Enum.OrderBy(l);
                        else
                            Enum = Enum.OrderByDescending(l);
                    }
                    return;
                 }

                /// <summary>
                /// Appends this column to ORDER BY. Until a reference has switched the path, the
                /// column is qualified with the mapped 'dbo' schema and the quoted table name.
                /// After that it is prefixed with sqlexpr.CurrentPath, the alias path set by a
                /// reference node. Identifiers are quoted with the dialect's _elq and _erq
                /// characters.
                /// </summary>
                public override void ToSql
                    (CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
                    // A separator is added only when ORDER BY already has entries.
                    String comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                    if (!sqlexpr.PathAppended)
                        sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + 
                                "EventCalendarShareCircles" + rspecs._erq + 
                                "." + rspecs._elq + "AssocTypeID" + rspecs._erq + " "
                                + (Ascending ? "ASC" : "DESC"));
                    else sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + 
                        rspecs._elq + "AssocTypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				}

                /// <summary>
                /// Lists the nodes that may follow AssocTypeID: the other three columns and the two
                /// references. When this node is not at the top of a chain, the options are marked
                /// the same way. In that case the first CurrTableSortBase option among PrevBy's
                /// then-bys is also added.
                /// </summary>
                protected override void loadOptions()
                {
                       List<SortNode> sorters = 
                        new List<SortNode>(new SortNode[]
                            {new EventIDSort(false, false, false, false), new ShareDurationSort(true, true, false, false), new StartDateSort(true, true, false, false)});
                    sorters.AddRange(new SortNode[] { new EventCalendarRefSort(false, false, false),
                     new UserAssociationTypeRefSort(false, false, false) });
                    if (!IsTopChain)
                    {
                        foreach (SortNode ss in sorters)
                        {
                            SortNode s = ss;
                            s.IsTopChain = false;
                        }
                        if(PrevBy != null)
                        {
                            foreach (SortNode s in PrevBy.ThenBys)
                            {
                                if(s is CurrTableSortBase)
                                {
                                    sorters.Add(s);
                                    break;
                                }
                            }
                        }
                    }
                    _thenBys = sorters.ToArray();
                }
            }

            /// <summary>
            /// Same as AssocTypeIDSort, for the EventID column, whose selector type is String.
            /// </summary>
            public class EventIDSort : SortNode
            {
                public EventIDSort() { }
                public EventIDSort(Boolean nullable, Boolean wrapped, Boolean isnamed) 
                { 
                    IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; 
                }
                public EventIDSort
                    (Boolean nullable, Boolean wrapped, Boolean isbool, Boolean isnamed) 
                { 
                    IsNullable = nullable; IsNullWrapped = wrapped; 
                    IsBool = isbool; IsItemNamed = isnamed; 
                }
                public override SortNode CreateNode()
                {
                    return new EventIDSort();
                }
                // namable item
                public override String Name { get { return "EventID"; } }
                public override String Property { get { return "EventID"; } }
                public override SortNode Next { get { return null; } set {} }
                // suceeding sort chain updater
                public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
                {
                    SortNode next ;
                    Append<T>(ref Enum, out next, out Suc);
                    if(next.CurrThenBy != null && Suc) 
                        next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
                }
                // link up new sorter at tail
                public override void Append
                    <T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
                {
                    Append<T>(ref Enum, null, out next, out Suc);
                }
                public override void Append<T>(ref IEnumerable<T> Enum, 
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = this;
                    bool g = Asc == null ? Ascending : (Boolean)Asc;
                    var d0 = Provider.p == null ?
                        Expression.Parameter(typeof(T), "d") : Provider.p;
                    var cac = Provider.Accessor == null ?
                        Expression.PropertyOrField(d0, "EventID") :
                        Expression.PropertyOrField(Provider.Accessor, "EventID");
                    var k0 = Expression.Lambda(cac, new ParameterExpression[] { d0 })
                        as Expression<Func<T, String>>;
                    var l = k0.Compile();
                    if (Enum is IOrderedQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedQueryable<T>).ThenBy(k0);
                        else
                            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(k0);
                    }
                    else if (Enum is IQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IQueryable<T>).OrderBy(k0);
                        else
                            Enum = (Enum as IQueryable<T>).OrderByDescending(k0);
                    }
                    // below ifs are inefficient 
                    else if(Enum is IOrderedEnumerable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(l);
                        else
                            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(l);
                    }
                    else
                    {
                        if (g)
                            Enum = Enum.OrderBy(l);
                        else
                            Enum = Enum.OrderByDescending(l);
                    }
                    return;
                 }

                public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum,
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = this;
                    bool g = Asc == null ? Ascending : (Boolean)Asc;
                    Provider.p = p;
                    var k0 = Expression.Lambda(Expression.PropertyOrField(cac, "EventID")
                        , new ParameterExpression[] { p }) as Expression<Func<T, String>>;
                    var l = k0.Compile();
                    if (Enum is IOrderedQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedQueryable<T>).ThenBy(k0);
                        else
                            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(k0);
                    }
                    else if (Enum is IQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IQueryable<T>).OrderBy(k0);
                        else
                            Enum = (Enum as IQueryable<T>).OrderByDescending(k0);
                    }
                        // below ifs are inefficient 
                    else if(Enum is IOrderedEnumerable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(l);
                        else
                            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(l);
                    }
                    else
                    {
                        if (g)
                            Enum = Enum.OrderBy(l);
                        else
                            Enum = Enum.OrderByDescending(l);
                    }
                    return;
                 }

                /// <summary>
                /// Writes the EventID fragment in the same way as AssocTypeIDSort.ToSql.
                /// </summary>
                public override void ToSql
                    (CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
                    String comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                    if (!sqlexpr.PathAppended)
                        sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + 
                                "EventCalendarShareCircles" + rspecs._erq + 
                                "." + rspecs._elq + "EventID" + rspecs._erq + " "
                                + (Ascending ? "ASC" : "DESC"));
                    else sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + 
                        rspecs._elq + "EventID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				}

                /// <summary>
                /// Follow-on options are AssocTypeID, ShareDuration, StartDate and the two
                /// references, with the same not-top-of-chain handling as AssocTypeIDSort.
                /// </summary>
                protected override void loadOptions()
                {
                       List<SortNode> sorters = 
                        new List<SortNode>(new SortNode[]
                            {new AssocTypeIDSort(false, false, false, false), new ShareDurationSort(true, true, false, false), new StartDateSort(true, true, false, false)});
                    sorters.AddRange(new SortNode[] { new EventCalendarRefSort(false, false, false),
                     new UserAssociationTypeRefSort(false, false, false) });
                    if (!IsTopChain)
                    {
                        foreach (SortNode ss in sorters)
                        {
                            SortNode s = ss;
                            s.IsTopChain = false;
                        }
                        if(PrevBy != null)
                        {
                            foreach (SortNode s in PrevBy.ThenBys)
                            {
                                if(s is CurrTableSortBase)
                                {
                                    sorters.Add(s);
                                    break;
                                }
                            }
                        }
                    }
                    _thenBys = sorters.ToArray();
                }
            }

            /// <summary>
            /// Same as AssocTypeIDSort, for the nullable ShareDuration column; its selector returns
            /// TimeSpan?.
            /// </summary>
            public class ShareDurationSort : SortNode
            {
                public ShareDurationSort() { }
                public ShareDurationSort(Boolean nullable, Boolean wrapped, Boolean isnamed) 
                { 
                    IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; 
                }
                public ShareDurationSort
                    (Boolean nullable, Boolean wrapped, Boolean isbool, Boolean isnamed) 
                { 
                    IsNullable = nullable; IsNullWrapped = wrapped; 
                    IsBool = isbool; IsItemNamed = isnamed; 
                }
                public override SortNode CreateNode()
                {
                    return new ShareDurationSort();
                }
                // namable item
                public override String Name { get { return "ShareDuration"; } }
                public override String Property { get { return "ShareDuration"; } }
                public override SortNode Next { get { return null; } set {} }
                // suceeding sort chain updater
                public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
                {
                    SortNode next ;
                    Append<T>(ref Enum, out next, out Suc);
                    if(next.CurrThenBy != null && Suc) 
                        next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
                }
                // link up new sorter at tail
                public override void Append
                    <T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
                {
                    Append<T>(ref Enum, null, out next, out Suc);
                }
                public override void Append<T>(ref IEnumerable<T> Enum, 
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = this;
                    bool g = Asc == null ? Ascending : (Boolean)Asc;
                    var d0 = Provider.p == null ?
                        Expression.Parameter(typeof(T), "d") : Provider.p;
                    var cac = Provider.Accessor == null ?
                        Expression.PropertyOrField(d0, "ShareDuration") :
                        Expression.PropertyOrField(Provider.Accessor, "ShareDuration");
                    // The as-cast needs the selector to be exactly Func<T, TimeSpan?>, matching
                    // the nullable property type.
                    var k0 = Expression.Lambda(cac, new ParameterExpression[] { d0 })
                        as Expression<Func<T, Nullable<TimeSpan>>>;
                    var l = k0.Compile();
                    if (Enum is IOrderedQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedQueryable<T>).ThenBy(k0);
                        else
                            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(k0);
                    }
                    else if (Enum is IQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IQueryable<T>).OrderBy(k0);
                        else
                            Enum = (Enum as IQueryable<T>).OrderByDescending(k0);
                    }
                    // below ifs are inefficient 
                    else if(Enum is IOrderedEnumerable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(l);
                        else
                            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(l);
                    }
                    else
                    {
                        if (g)
                            Enum = Enum.OrderBy(l);
                        else
                            Enum = Enum.OrderByDescending(l);
                    }
                    return;
                 }

                public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum,
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = this;
                    bool g = Asc == null ? Ascending : (Boolean)Asc;
                    Provider.p = p;
                    var k0 = Expression.Lambda(Expression.PropertyOrField(cac, "ShareDuration")
                        , new ParameterExpression[] { p }) as Expression<Func<T, Nullable<TimeSpan>>>;
                    var l = k0.Compile();
                    if (Enum is IOrderedQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedQueryable<T>).ThenBy(k0);
                        else
                            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(k0);
                    }
                    else if (Enum is IQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IQueryable<T>).OrderBy(k0);
                        else
                            Enum = (Enum as IQueryable<T>).OrderByDescending(k0);
                    }
                        // below ifs are inefficient 
                    else if(Enum is IOrderedEnumerable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(l);
                        else
                            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(l);
                    }
                    else
                    {
                        if (g)
                            Enum = Enum.OrderBy(l);
                        else
                            Enum = Enum.OrderByDescending(l);
                    }
                    return;
                 }

                public override void ToSql
                    (CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
                    String comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                    if (!sqlexpr.PathAppended)
                        sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + 
                                "EventCalendarShareCircles" + rspecs._erq + 
                                "." + rspecs._elq + "ShareDuration" + rspecs._erq + " "
                                + (Ascending ? "ASC" : "DESC"));
                    else sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + 
                        rspecs._elq + "ShareDuration" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				}

                /// <summary>
                /// Follow-on options are AssocTypeID, EventID, StartDate and the two references.
                /// </summary>
                protected override void loadOptions()
                {
                       List<SortNode> sorters = 
                        new List<SortNode>(new SortNode[]
                            {new AssocTypeIDSort(false, false, false, false), new EventIDSort(false, false, false, false), new StartDateSort(true, true, false, false)});
                    sorters.AddRange(new SortNode[] { new EventCalendarRefSort(false, false, false),
                     new UserAssociationTypeRefSort(false, false, false) });
                    if (!IsTopChain)
                    {
                        foreach (SortNode ss in sorters)
                        {
                            SortNode s = ss;
                            s.IsTopChain = false;
                        }
                        if(PrevBy != null)
                        {
                            foreach (SortNode s in PrevBy.ThenBys)
                            {
                                if(s is CurrTableSortBase)
                                {
                                    sorters.Add(s);
                                    break;
                                }
                            }
                        }
                    }
                    _thenBys = sorters.ToArray();
                }
            }

            /// <summary>
            /// Same as AssocTypeIDSort, for the nullable StartDate column; its selector returns
            /// DateTime?.
            /// </summary>
            public class StartDateSort : SortNode
            {
                public StartDateSort() { }
                public StartDateSort(Boolean nullable, Boolean wrapped, Boolean isnamed) 
                { 
                    IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; 
                }
                public StartDateSort
                    (Boolean nullable, Boolean wrapped, Boolean isbool, Boolean isnamed) 
                { 
                    IsNullable = nullable; IsNullWrapped = wrapped; 
                    IsBool = isbool; IsItemNamed = isnamed; 
                }
                public override SortNode CreateNode()
                {
                    return new StartDateSort();
                }
                // namable item
                public override String Name { get { return "StartDate"; } }
                public override String Property { get { return "StartDate"; } }
                public override SortNode Next { get { return null; } set {} }
                // suceeding sort chain updater
                public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
                {
                    SortNode next ;
                    Append<T>(ref Enum, out next, out Suc);
                    if(next.CurrThenBy != null && Suc) 
                        next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
                }
                // link up new sorter at tail
                public override void Append
                    <T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
                {
                    Append<T>(ref Enum, null, out next, out Suc);
                }
                public override void Append<T>(ref IEnumerable<T> Enum, 
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = this;
                    bool g = Asc == null ? Ascending : (Boolean)Asc;
                    var d0 = Provider.p == null ?
                        Expression.Parameter(typeof(T), "d") : Provider.p;
                    var cac = Provider.Accessor == null ?
                        Expression.PropertyOrField(d0, "StartDate") :
                        Expression.PropertyOrField(Provider.Accessor, "StartDate");
                    var k0 = Expression.Lambda(cac, new ParameterExpression[] { d0 })
                        as Expression<Func<T, Nullable<DateTime>>>;
                    var l = k0.Compile();
                    if (Enum is IOrderedQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedQueryable<T>).ThenBy(k0);
                        else
                            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(k0);
                    }
                    else if (Enum is IQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IQueryable<T>).OrderBy(k0);
                        else
                            Enum = (Enum as IQueryable<T>).OrderByDescending(k0);
                    }
                    // below ifs are inefficient 
                    else if(Enum is IOrderedEnumerable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(l);
                        else
                            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(l);
                    }
                    else
                    {
                        if (g)
                            Enum = Enum.OrderBy(l);
                        else
                            Enum = Enum.OrderByDescending(l);
                    }
                    return;
                 }

                public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum,
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = this;
                    bool g = Asc == null ? Ascending : (Boolean)Asc;
                    Provider.p = p;
                    var k0 = Expression.Lambda(Expression.PropertyOrField(cac, "StartDate")
                        , new ParameterExpression[] { p }) as Expression<Func<T, Nullable<DateTime>>>;
                    var l = k0.Compile();
                    if (Enum is IOrderedQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedQueryable<T>).ThenBy(k0);
                        else
                            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(k0);
                    }
                    else if (Enum is IQueryable<T>)
                    {
                        if (g)
                            Enum = (Enum as IQueryable<T>).OrderBy(k0);
                        else
                            Enum = (Enum as IQueryable<T>).OrderByDescending(k0);
                    }
                        // below ifs are inefficient 
                    else if(Enum is IOrderedEnumerable<T>)
                    {
                        if (g)
                            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(l);
                        else
                            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(l);
                    }
                    else
                    {
                        if (g)
                            Enum = Enum.OrderBy(l);
                        else
                            Enum = Enum.OrderByDescending(l);
                    }
                    return;
                 }

                public override void ToSql
                    (CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
                    String comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                    if (!sqlexpr.PathAppended)
                        sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + 
                                "EventCalendarShareCircles" + rspecs._erq + 
                                "." + rspecs._elq + "StartDate" + rspecs._erq + " "
                                + (Ascending ? "ASC" : "DESC"));
                    else sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + 
                        rspecs._elq + "StartDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				}

                /// <summary>
                /// Follow-on options are AssocTypeID, EventID, ShareDuration and the two
                /// references.
                /// </summary>
                protected override void loadOptions()
                {
                       List<SortNode> sorters = 
                        new List<SortNode>(new SortNode[]
                            {new AssocTypeIDSort(false, false, false, false), new EventIDSort(false, false, false, false), new ShareDurationSort(true, true, false, false)});
                    sorters.AddRange(new SortNode[] { new EventCalendarRefSort(false, false, false),
                     new UserAssociationTypeRefSort(false, false, false) });
                    if (!IsTopChain)
                    {
                        foreach (SortNode ss in sorters)
                        {
                            SortNode s = ss;
                            s.IsTopChain = false;
                        }
                        if(PrevBy != null)
                        {
                            foreach (SortNode s in PrevBy.ThenBys)
                            {
                                if(s is CurrTableSortBase)
                                {
                                    sorters.Add(s);
                                    break;
                                }
                            }
                        }
                    }
                    _thenBys = sorters.ToArray();
                }
            }

            /// <summary>
            /// Sort node for the EventCalendarRef reference, which orders by nothing itself. Append
            /// builds the accessor d.EventCalendarRef and hands it to Next, the related entity's
            /// column node, which adds the actual ordering. ToSql registers the join and switches
            /// the SQL path. Both constructors mark the node as entity access and not top of chain.
            /// </summary>
            public class EventCalendarRefSort : SortNode
            {
                private SortNode _next = null;
                protected EventCalendarRepoBase @set = null;
                public EventCalendarRefSort() 
                {
                    IsEntityAccess = true;
                    IsTopChain = false;
                 }
                public EventCalendarRefSort(Boolean nullable, Boolean wrapped, Boolean isnamed) 
                { 
                    IsNullable = nullable; 
                    IsNullWrapped = wrapped; 
                    IsEntityAccess = true;
                    IsItemNamed = isnamed;
                    IsTopChain = false;
                }
                public override SortNode CreateNode()
                {
                    return new EventCalendarRefSort();
                }
                public override SortNode CreateCopy() 
                {
                    SortNode oNode = base.CreateCopy();
                    (oNode as EventCalendarRefSort).@set = @set;
                    return oNode;
                }
                // namable item
                public override String Name { get { return "EventCalendarRef"; } }
                public override String Property { get { return "EventCalendarRef"; } }
                /// <summary>
                /// Next is the related entity's node chosen after this reference; Append does
                /// nothing while it is null.
                /// </summary>
                public override SortNode Next { get { return _next; } set { _next = value; } }
                // suceeding sort chain updater
                public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
                {
                    // next comes back null when Next is unset, so the null check ends the
                    // recursion there. Otherwise next is the related column node, whose then-bys
                    // continue the chain.
                    SortNode next ;
                    Append<T>(ref Enum, out next, out Suc);
                    if(next != null && next.CurrThenBy != null && Suc) 
                        next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
                }
                // link up new sorter at tail
                public override void Append
                    <T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
                {
                    Append<T>(ref Enum, null, out next, out Suc);
                }
                public override void Append<T>(ref IEnumerable<T> Enum, 
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    // With no Next, Suc stays true and nothing is appended, so a reference with no
                    // column chosen leaves the ordering unchanged.
                    next = null;
                    // create linq object as virtual table for query
                    if (Next != null)
                    {
                       Expression cac;
                       var d0 = Provider.p == null ?
                           Expression.Parameter(typeof(T), "d") : Provider.p;
                       if (Provider.Accessor == null)
                        {
                            cac = Expression.PropertyOrField(d0, "EventCalendarRef");
                        }
                       else
                        {
                            cac = Expression.PropertyOrField(Provider.Accessor, "EventCalendarRef");
                        }
                        // The related node's provider gets the same parameter and this accessor,
                        // so its selector reads d.EventCalendarRef plus its column, and its own
                        // nested references build on this path.
                        Next.Provider.p = d0;
                        Next.Provider.Accessor = cac;
                        Next.Append<T>(d0, cac, ref Enum, Asc, out next, out Suc);
                    }
                   return;
                 }

                /// <summary>
                /// Overload for a reference reached through another reference. cac already leads to
                /// this entity, so EventCalendarRef is appended to it, turning d.X into
                /// d.X.EventCalendarRef, before Next builds its selector.
                /// </summary>
                public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum,
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = null;
                    if (Next != null)
                    {
                        Provider.p = p;
                        Provider.Accessor = cac;
                        cac = Expression.PropertyOrField(cac, "EventCalendarRef");
                        Next.Provider.p = p;
                        Next.Provider.Accessor = cac;
                        Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                    }
                  return;
                 }

                /// <summary>
                /// Registers the SQL join from the EventID column of EventCalendarShareCircles to
                /// EventCalendar's ID. The join is looked up by member name among the root joins,
                /// or among the current join's children when already inside a reference. It is
                /// created only if missing, so a reference used twice at one level shares one join.
                /// Afterwards the current join and path point at it, so later column fragments get
                /// its alias path.
                /// </summary>
                public override void ToSql
                    (CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
                    SetRefInfo refenter;
                    if (joins.CurrentRef == null)
                    {
                        refenter = joins.RefRoots.Where(d => d.MemberRef == "EventCalendarRef").SingleOrDefault();
                        if (refenter == null)
                        {
                            refenter = new SetRefInfo();
                            refenter.JointSetPath_ =  rspecs.mapSchema("dbo");
                            refenter.JointSetName_ =  "EventCalendar";
                            refenter.JointKeys_ =  new [] {"ID"};
                            refenter.CurrSetPath_ =  rspecs.mapSchema("dbo");
                            refenter.CurrSetName_ =  "EventCalendarShareCircles";
                            refenter.CurrKeys_ =  new [] {"EventID"};
                            refenter.MemberRef =  "EventCalendarRef";
                            joins.RefRoots.Add(refenter);
                        }
                    }
                    else
                    {
                        // Inside another reference the join is recorded as a child of the current
                        // join, with ParentRef set to it.
                        refenter = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "EventCalendarRef").SingleOrDefault();
                        if (refenter == null)
                        {
                            refenter = new SetRefInfo();
                            refenter.JointSetPath_ =  rspecs.mapSchema("dbo");
                            refenter.JointSetName_ =  "EventCalendar";
                            refenter.JointKeys_ =  new [] {"ID"};
                            refenter.CurrSetPath_ =  rspecs.mapSchema("dbo");
                            refenter.CurrSetName_ =  "EventCalendarShareCircles";
                            refenter.CurrKeys_ =  new [] {"EventID"};
                            refenter.MemberRef =  "EventCalendarRef";
                            joins.CurrentRef.ChildRefs.Add(refenter);
                            refenter.ParentRef = joins.CurrentRef;
                        }
                    }
                    // The path is the join chain joined with '_' plus a trailing dot. PathAppended
                    // tells the column nodes' ToSql to use this path instead of the schema and
                    // table name.
                    joins.CurrentRef = refenter;
                    sqlexpr.CurrentPath = refenter.GetRefPath("_") + ".";
                    // indicate path appended
                    sqlexpr.PathAppended = true;
				}

                /// <summary>
                /// Follow-on options are the nodes of EventCalendar's own top-level sort tokens,
                /// each marked as not top of chain.
                /// </summary>
                protected override void loadOptions()
                {
                    var l1 = EventCalendarRepoBase.GetSortOptions(true);
                    List<SortNode> nl = new List<SortNode>();
                    foreach(SortToken tk in l1)
                    {
                        nl.Add(tk.Node); tk.Node.IsTopChain = false;
                    }
                    _thenBys = nl.ToArray();
                }
            }

            /// <summary>
            /// Same as EventCalendarRefSort, for the UserAssociationTypeRef reference.
            /// </summary>
            public class UserAssociationTypeRefSort : SortNode
            {
                private SortNode _next = null;
                protected UserAssociationTypeRepoBase @set = null;
                public UserAssociationTypeRefSort() 
                {
                    IsEntityAccess = true;
                    IsTopChain = false;
                 }
                public UserAssociationTypeRefSort(Boolean nullable, Boolean wrapped, Boolean isnamed) 
                { 
                    IsNullable = nullable; 
                    IsNullWrapped = wrapped; 
                    IsEntityAccess = true;
                    IsItemNamed = isnamed;
                    IsTopChain = false;
                }
                public override SortNode CreateNode()
                {
                    return new UserAssociationTypeRefSort();
                }
                public override SortNode CreateCopy() 
                {
                    SortNode oNode = base.CreateCopy();
                    (oNode as UserAssociationTypeRefSort).@set = @set;
                    return oNode;
                }
                // namable item
                public override String Name { get { return "UserAssociationTypeRef"; } }
                public override String Property { get { return "UserAssociationTypeRef"; } }
                public override SortNode Next { get { return _next; } set { _next = value; } }
                // suceeding sort chain updater
                public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
                {
                    SortNode next ;
                    Append<T>(ref Enum, out next, out Suc);
                    if(next != null && next.CurrThenBy != null && Suc) 
                        next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
                }
                // link up new sorter at tail
                public override void Append
                    <T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
                {
                    Append<T>(ref Enum, null, out next, out Suc);
                }
                public override void Append<T>(ref IEnumerable<T> Enum, 
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = null;
                    // create linq object as virtual table for query
                    if (Next != null)
                    {
                       Expression cac;
                       var d0 = Provider.p == null ?
                           Expression.Parameter(typeof(T), "d") : Provider.p;
                       if (Provider.Accessor == null)
                        {
                            cac = Expression.PropertyOrField(d0, "UserAssociationTypeRef");
                        }
                       else
                        {
                            cac = Expression.PropertyOrField(Provider.Accessor, "UserAssociationTypeRef");
                        }
                        Next.Provider.p = d0;
                        Next.Provider.Accessor = cac;
                        Next.Append<T>(d0, cac, ref Enum, Asc, out next, out Suc);
                    }
                   return;
                 }

                public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum,
                    Nullable<Boolean> Asc, out SortNode next, out Boolean Suc)
                {
                    Suc = true;
                    next = null;
                    if (Next != null)
                    {
                        Provider.p = p;
                        Provider.Accessor = cac;
                        cac = Expression.PropertyOrField(cac, "UserAssociationTypeRef");
                        Next.Provider.p = p;
                        Next.Provider.Accessor = cac;
                        Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                    }
                  return;
                 }

                /// <summary>
                /// Registers the SQL join from the AssocTypeID column of EventCalendarShareCircles
                /// to the ID of UserAssociationTypes. The join is found or created the same way as
                /// the EventCalendarRef join.
                /// </summary>
                public override void ToSql
                    (CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{
                    SetRefInfo refenter;
                    if (joins.CurrentRef == null)
                    {
                        refenter = joins.RefRoots.Where(d => d.MemberRef == "UserAssociationTypeRef").SingleOrDefault();
                        if (refenter == null)
                        {
                            refenter = new SetRefInfo();
                            refenter.JointSetPath_ =  rspecs.mapSchema("dbo");
                            refenter.JointSetName_ =  "UserAssociationTypes";
                            refenter.JointKeys_ =  new [] {"ID"};
                            refenter.CurrSetPath_ =  rspecs.mapSchema("dbo");
                            refenter.CurrSetName_ =  "EventCalendarShareCircles";
                            refenter.CurrKeys_ =  new [] {"AssocTypeID"};
                            refenter.MemberRef =  "UserAssociationTypeRef";
                            joins.RefRoots.Add(refenter);
                        }
                    }
                    else
                    {
                        refenter = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserAssociationTypeRef").SingleOrDefault();
                        if (refenter == null)
                        {
                            refenter = new SetRefInfo();
                            refenter.JointSetPath_ =  rspecs.mapSchema("dbo");
                            refenter.JointSetName_ =  "UserAssociationTypes";
                            refenter.JointKeys_ =  new [] {"ID"};
                            refenter.CurrSetPath_ =  rspecs.mapSchema("dbo");
                            refenter.CurrSetName_ =  "EventCalendarShareCircles";
                            refenter.CurrKeys_ =  new [] {"AssocTypeID"};
                            refenter.MemberRef =  "UserAssociationTypeRef";
                            joins.CurrentRef.ChildRefs.Add(refenter);
                            refenter.ParentRef = joins.CurrentRef;
                        }
                    }
                    joins.CurrentRef = refenter;
                    sqlexpr.CurrentPath = refenter.GetRefPath("_") + ".";
                    // indicate path appended
                    sqlexpr.PathAppended = true;
				}

                /// <summary>
                /// Follow-on options are the nodes of UserAssociationType's top-level sort tokens,
                /// each marked as not top of chain.
                /// </summary>
                protected override void loadOptions()
                {
                    var l1 = UserAssociationTypeRepoBase.GetSortOptions(true);
                    List<SortNode> nl = new List<SortNode>();
                    foreach(SortToken tk in l1)
                    {
                        nl.Add(tk.Node); tk.Node.IsTopChain = false;
                    }
                    _thenBys = nl.ToArray();
                }
            }
            // end of inner classes

        }
}
