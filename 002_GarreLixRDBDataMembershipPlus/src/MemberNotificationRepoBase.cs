/*
 * Builds the sort-and-filter queries for the notification entity set and declares the repository
 * operations that a concrete store must implement. GetSortOptions creates a fresh tree of sort
 * tokens. BuildSorter walks the user's order tokens through that tree to pick a lead token, and
 * GetRepoQuery parses the joined filter text with the lead's provider and initialises that
 * provider's query. NextSorters and NextFilters run the same steps on partial input to list the
 * tokens that may follow. The nested QueryProvider turns a previous item into key-filter
 * predicates and renders entity properties as expression text, following reference properties by
 * handing off to the next token's provider under a longer Path prefix.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections;
using System.Reflection.Emit;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class MemberNotificationRepoBase : IJointSet
    {
        /// <summary>
        /// Backing field for RDBContext. It is assigned from outside through the public property.
        /// </summary>
        private MembershipPlusRepoBase _rdbContext;
        public MembershipPlusRepoBase RDBContext { get { return this._rdbContext;} set { this._rdbContext = value; } }

#region "Repository basis methods for membership-servant, auto generated --------------------"

        /// <summary>
        /// Abstract, so each concrete repository supplies its own behaviour for these two string
        /// arguments.
        /// </summary>
        public abstract string NextJoin(string membname, string psetid);

        /// <summary>
        /// Produces the lead sort token for a query. Its Provider is what the Repo* query methods
        /// receive as queryptr. The sort comes from qexpr's order tokens, or defaults to ID when
        /// qexpr is null. The filter text, made from qexpr's filter tokens and the set's own
        /// SetFilter, is parsed into a fresh filter tree and loaded into the lead's provider. With
        /// no filter text at all, the provider's query is not initialised here.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, MemberNotificationSet set)
        {
            SortToken lead;
              List<SortToken> sorts;

            // A null query expression means no user order and no user filter, so only the ID sort
            // and the set filter apply.
            if (qexpr == null)
            {
                sorts = GetSortOptions();
                // GetSortOptions returns only the second ID token; the index-0 ID token is kept in
                // its basics list and is never part of the returned options.
                lead = sorts.Where(tk => tk.Name == "ID").SingleOrDefault<SortToken>();
            }
            else
              BuildSorter(qexpr.OrderTks, out lead);

            // A new root node is made on every call, so parse results from earlier calls never
            // carry over.
            IExpressionNode exprTree = new MemberNotificationFilter();
            string filter = "";
              // Filter tokens are joined with single spaces and no leading space. For example,
              // tokens Title, ==, 'a' give the text "Title == 'a'".
              if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
            {
                foreach (QToken qt in qexpr.FilterTks)
                   filter += (filter == "" ? "" : " ") + qt.TkName;
            }
            // The set's own filter is ANDed with the user filter, each side in parentheses. For
            // example, user text A and set filter B become "( A ) && ( B )". With no user text, B
            // is used alone.
            if ( ! String.IsNullOrEmpty(set.SetFilter) )
            {
                if (String.IsNullOrEmpty(filter))
                    filter = set.SetFilter;
                else
                filter = "( " + filter + " ) && ( " + set.SetFilter + " )" ;
            }

            if (filter != "")
            {
                // ParseBlock must hand back the same root node it was given. Any other result
                // means the text did not parse into one complete expression, and the method throws
                // instead of running a partial filter.
                IExpressionNode filterExpr = lead.Provider.ParseBlock(exprTree, filter);
                if (filterExpr != exprTree)
                    throw new Exception("filter expression error"); 
                (lead.Provider as QueryProvider).InitQuery(exprTree);
            }
              // The caller receives the lead token whose Provider now holds the initialised filter
              // query.
              return lead;
        }

        /// <summary>
        /// Builds a new set of SortToken objects on every call. State that _buildSorter later
        /// writes onto them, such as CurrDir and IsNodeSelected, therefore never leaks between
        /// queries. The trailing numbers are the token indexes 0 to 16.
        /// </summary>
        public static List<SortToken> GetSortOptions(bool BackTracking = false)
        {
            // options is the list returned to callers. basics holds the two ID tokens that the
            // reference tokens use as their then-by keys.
            List<SortToken> options = new List<SortToken>();
              List<SortToken> basics = new List<SortToken>();

            // This index-0 ID token goes into basics only, not into options.
            SortToken trk = new SortToken(new QueryFromID(new String[] { }), new IDSort(false, false, false), 0); //0
            basics.Add(trk);

            // The index-1 ID token is both a top-level option and a basics key.
            trk = new SortToken(new QueryFromID(new String[] { }), new IDSort(false, false, false), 1); //1
            options.Add(trk); basics.Add(trk);

              // Each scalar token gets the string "ID" as its only follow-up key, so a sort on one
              // of these columns can continue with ID.
              trk = new SortToken(new QueryFromCreatedDate(new String[] { "ID" }), new CreatedDateSort(false, false, false), 2); //2
              options.Add(trk);

                  trk = new SortToken(new QueryFromPriorityLevel(new String[] { "ID" }), new PriorityLevelSort(false, false, false), 3); //3
              options.Add(trk);

              trk = new SortToken(new QueryFromTitle(new String[] { "ID" }), new TitleSort(false, false, false), 4); //4
              options.Add(trk);

              // This token, and the ones at indexes 7 and 8, pass true in the extra fourth
              // SortToken argument. Their sort nodes also take (true, true, false) instead of the
              // all-false flags used elsewhere.
              trk = new SortToken(new QueryFromReadOnce(new String[] { "ID" }), new ReadOnceSort(true, true, false), 5, true); //5
              options.Add(trk);

              trk = new SortToken(new QueryFromReadCount(new String[] { "ID" }), new ReadCountSort(false, false, false), 6); //6
              options.Add(trk);

              trk = new SortToken(new QueryFromBoockmarked(new String[] { "ID" }), new BoockmarkedSort(true, true, false), 7, true); //7
              options.Add(trk);

              trk = new SortToken(new QueryFromProcessed(new String[] { "ID" }), new ProcessedSort(true, true, false), 8, true); //8
              options.Add(trk);

              trk = new SortToken(new QueryFromProcessedDate(new String[] { "ID" }), new ProcessedDateSort(true, true, false), 9); //9
              options.Add(trk);

              trk = new SortToken(new QueryFromApplicationID(new String[] { "ID" }), new ApplicationIDSort(false, false, false), 10); //10
              options.Add(trk);

              trk = new SortToken(new QueryFromTypeID(new String[] { "ID" }), new TypeIDSort(false, false, false), 11); //11
              options.Add(trk);

              trk = new SortToken(new QueryFromUserID(new String[] { "ID" }), new UserIDSort(false, false, false), 12); //12
              options.Add(trk);

              // Reference tokens receive copies of the basics array as their then-bys. Sorting
              // through a related entity therefore continues with the ID keys.
              options.Add(new SortToken(new QueryFromApplication_Ref(basics.ToArray()), new Application_RefSort(false, false, false), 13)); //13
              options.Add(new SortToken(new QueryFromMemberNotificationTypeRef(basics.ToArray()), new MemberNotificationTypeRefSort(false, false, false), 14)); //14
              options.Add(new SortToken(new QueryFromUserRef(basics.ToArray()), new UserRefSort(false, false, false), 15)); //15

              // Index 16 is offered only when BackTracking is true. It routes through
              // CurrentTableQueryProvider, which forwards property lookups to the next token in
              // the chain.
              if (BackTracking)
                  options.Add(new SortToken(new CurrentTableQueryProvider(basics.ToArray()), new CurrTableSort(), 16)); //16

              return options;
        }

        /// <summary>
        /// Removes comma tokens from the list in place, so the caller's list is changed. j advances
        /// only past kept items, and each of the len passes either removes one item or moves past
        /// one. For example, [Title, ",", ID] becomes [Title, ID] after three passes.
        /// </summary>
        private static void trimOrderExpr(List<QToken> l)
        {
            int len = l.Count; int j = 0;
            for (int i = 0; i < len; i++ )
            {
                  if (l[j].TkName.Trim() == ",")
                       l.RemoveAt(j);
                  else
                j++;
            }
        }

        /// <summary>
        /// Wraps _buildSorter and drops the flag that says whether the last token was a direction.
        /// </summary>
        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
            bool _;
            return _buildSorter(sorters, out _, out lead);
        }
        /// <summary>
        /// Walks the order tokens through the sort-option tree. The first token must match a
        /// top-level option's DisplayLabel, and that token becomes lead. Each later token is either
        /// asc or desc, which sets the current token's direction, or the DisplayLabel of one of the
        /// current token's then-bys. An unknown label throws "sort syntax error". With an empty
        /// list, both the result and lead stay null.
        /// </summary>
        public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
              SortToken currSortTk; List<SortToken> sortOptions;

            lead = null; currSortTk = null;
            // Commas are stripped first, so a comma-separated order list and a space-separated one
            // walk the same way.
            trimOrderExpr(sorters);
            IsDir = false;

            for (int i = 0; i < sorters.Count; i++)
            {
                // Only the first token is looked up among the top-level options; every later field
                // name is looked up among the current token's ThenBys.
                if (i == 0)
                    { sortOptions = GetSortOptions(); currSortTk = sortOptions.Where(tk => tk.DisplayLabel == sorters[i].TkName).SingleOrDefault<SortToken>(); 
                      if (currSortTk == null) throw new Exception("sort syntax error"); lead = currSortTk; IsDir = false; }
                else
                {
                    // A direction does not move the current token. Directions[0] is used for asc
                    // and Directions[1] for desc. For example, [A, desc, B] leaves lead = A with
                    // A.CurrDir set to its descending direction, and current = B among A's
                    // then-bys, with IsDir false.
                    if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                        { currSortTk.CurrDir = sorters[i].TkName.ToLower() == "asc" ? currSortTk.Directions[0] : currSortTk.Directions[1]; IsDir = true; }
                    else { currSortTk = currSortTk.ThenBys.Where(tk => tk.DisplayLabel == sorters[i].TkName).SingleOrDefault<SortToken>();
                      if (currSortTk == null) throw new Exception("sort syntax error"); IsDir = false; }
                }
            }
              // Only the last token reached is marked as the selected node.
              if (currSortTk != null) currSortTk.IsNodeSelected = true;
            return currSortTk;
        }

        /// <summary>
        /// Lists what may follow a partial order list. Field tokens are offered when nothing is
        /// chosen yet, when the last token was a direction, or when the current token reaches into
        /// an entity. Otherwise only asc and desc are offered.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken currSortTk; SortToken lead; bool justDir;
            currSortTk = _buildSorter(sorters, out justDir, out lead);
            bool currIsET = false;
              IEnumerable<SortToken> sortOptions;
            // With no tokens yet, the top-level options are listed. Otherwise the current token's
            // ThenBys are listed, and the current token's entity-access flag is remembered.
            if (currSortTk == null)
                sortOptions = GetSortOptions();
            else
                { sortOptions = currSortTk.ThenBys; currIsET = currSortTk.IsEntityAccess; }
            List<QToken> Options = new List<QToken>();
            TokenOptions topts = new TokenOptions() { Hint = "", CanBeClosed = false, Options = new List<QToken>() };
            QToken q;
            // A plain field token that has just been chosen can only be followed by a direction,
            // which is handled in the else branch below.
            if (currSortTk == null || justDir || currSortTk.IsEntityAccess)
            {
                foreach (SortToken tk in sortOptions)
                {
                    // When the current token reaches into an entity, the current-table
                    // back-tracking entry is left out of the next choices.
                    if (currIsET && tk.Node is CurrTableSortBase) continue;
                    q = new QToken();
                    q.TkName = tk.Name; 
                    // The back-tracking entry is shown to the user as "this" rather than by its
                    // label.
                    if (tk.Node is CurrTableSortBase)
                        q.DisplayAs = "this";
                    else
                    q.DisplayAs = tk.DisplayLabel;
                    q.IsEntityAccess = tk.IsEntityAccess;
                    topts.Options.Add(q);
                }
                // Once a lead exists, the order list is complete enough to close, and its
                // generated sort code is reported back.
                if (lead != null)
                    { topts.CurrentExpr = lead.SortExprCode; topts.CanBeClosed = true; }
            }
            else
            {
                // The asc and desc choices carry localized display text but keep fixed token
                // names, which _buildSorter compares in lowercase.
                q = new QToken();
                q.TkName = "asc"; q.DisplayAs = StringResources.Ascending;q.IsExternal = true;
                topts.Options.Add(q);
                q = new QToken();
                q.TkName = "desc"; q.DisplayAs = StringResources.Descending;q.IsExternal = true;
                topts.Options.Add(q);
            }
            return topts;
        }

        /// <summary>
        /// Lists what may follow a partial filter. The filter tokens entered so far are parsed with
        /// the provider of the current sort's lead token, and then the partial text tkstr is
        /// matched against what the parse allows next. Any result that fails to parse or match
        /// throws "syntax error". The result also says whether the filter can be closed, and
        /// whether the next value needs quotes.
        /// </summary>
        public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {
            SortToken lead;
            // Only lead is used here, for its Provider. BuildSorter also strips commas from
            // qexpr.OrderTks in place.
            BuildSorter(qexpr.OrderTks, out lead);
            MemberNotificationFilter exprTree = new MemberNotificationFilter();
            string filter = "";
            QToken last = null; QToken qt;
            // The filter text is rebuilt exactly as in GetRepoQuery. The last token is kept so the
            // method can decide later whether to offer a closing parenthesis.
            foreach (QToken qtk in qexpr.FilterTks)
            {
                qt = qtk;
                filter += (filter == "" ? "" : " ") + qt.TkName;
                last = qt;
            }
            // filter may be empty here, which parses against a fresh root with no prior tokens.
            IExpressionNode filterExpr = lead.Provider.ParseBlock(exprTree, filter);
            List<TextToken> options; string hint;
            // TrimStart with an empty char array removes leading white space, so tkstr is matched
            // from its first visible character.
            if ((filterExpr == null || !filterExpr.MatchOps(0, tkstr.TrimStart(new Char[] { }), out options, out hint)))
                throw new Exception("syntax error"); 
            // The filter can be closed only when parsing returned the root itself and that root
            // reports a completed expression.
            TokenOptions topts = new TokenOptions() { Hint = hint, CanBeClosed = (filterExpr == exprTree && (filterExpr is FilterExpr) && (filterExpr as FilterExpr).IsCompleted) };
            // A closable, non-empty filter is compiled on the provider so that its generated code
            // can be shown as CurrentExpr.
            if (topts.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                QueryProvider qp = lead.Provider as QueryProvider;
                qp.InitQuery(filterExpr, true);
                topts.CurrentExpr = qp.FilterExprCode;
            }
            topts.Options = new List<QToken>();
            // Each matched text token becomes a QToken whose type name is the token kind and whose
            // name and display text are the token text.
            foreach (TextToken t in options)
            {
                qt = new QToken() { TkType = t.TokenType.ToString(), TkName = t.Token_, DisplayAs = t.Token_ };
                topts.Options.Add(qt);
            }
            // With nothing to pick from, the user must type a value. Quotes are needed only when
            // the hint is the string-value hint.
            if (topts.Options.Count == 0)
                topts.QuoteVal = hint == StringResources.StrValHint;
            else if (filterExpr is FilterExpr)
            {
                if (last != null)
                {
                    // A closing parenthesis is offered only if the last token was not an opening
                    // one and some enclosing FilterExpr is a group. The walk goes up through
                    // Parent_ and stops at the first group it finds, so at most one ")" is added.
                    if (last.TkName != "(")
                    {
                        IExpressionNode curr = filterExpr;
                        for (; curr != null; curr = curr.Parent_)
                        {
                            if ((curr is FilterExpr) && (curr as FilterExpr).IsGroup)
                            {
                                topts.Options.Add(new QToken() { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
                                break;
                            }
                        }
                    }
                }
            }
            return topts;
        }

        /// <summary>
        /// The members below are abstract: each concrete repository supplies the storage access
        /// behind them.
        /// </summary>
        public abstract bool RepoDoesExist(CallContext cntx);

        public abstract MemberNotificationUpdateResult RepoAddOrUpdate(CallContext cntx, MemberNotification entity);

        public abstract void RepoRemove(CallContext cntx, MemberNotification entity);

        /// <summary>
        /// Finds a single notification by its ID key.
        /// </summary>
        public abstract MemberNotification RepoLookupByKey(CallContext cntx, string _ID);

        /// <summary>
        /// Loads an entity with its related sets, skipping the set types in excludedSets and
        /// following the relations in futherDrillSets.
        /// </summary>
        public abstract MemberNotification RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

        public abstract List<MemberNotification> RepoLookupByNature(CallContext cntx, string _ID);

        /// <summary>
        /// The Tuple pairs a string with a flag, and the concrete repository defines their meaning.
        /// </summary>
        public abstract Tuple<string, bool> RepoLoadEntityNoticeMsg(CallContext cntx, string _ID);

        public abstract Tuple<string, bool> RepoLoadEntityNoticeData(CallContext cntx, string _ID);

        public abstract void RepoUpdateEntityNoticeData(CallContext cntx, string _ID, string data);

        /// <summary>
        /// These three loaders fetch the referenced parent entities. GetEntityProperty calls them
        /// to fill a missing reference before reading through it.
        /// </summary>
        public abstract Application_ LoadUpperApplication_Ref(CallContext cntx, MemberNotification entity);
        public abstract MemberNotificationType LoadUpperMemberNotificationTypeRef(CallContext cntx, MemberNotification entity);
        public abstract User LoadUpperUserRef(CallContext cntx, MemberNotification entity);

		public abstract IEnumerable<NotificationTaskSchedule> RepoQueryLowerNotificationTaskSchedules(CallContext cntx, MemberNotification entity, SortToken queryptr);
		public abstract IEnumerable<NotificationTaskSchedule> RepoQueryAllLowerNotificationTaskSchedules(CallContext cntx, MemberNotification entity, SortToken queryptr);

        /// <summary>
        /// queryptr is a sort token such as the one GetRepoQuery returns, whose provider carries
        /// the filter and order.
        /// </summary>
        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

        public abstract IEnumerable<MemberNotification> RepoQuery(CallContext cntx, SortToken queryptr, Nullable<int> maxcount = null);
        public abstract IEnumerable<MemberNotification> RepoQueryAll(CallContext cntx, SortToken queryptr, Nullable<int> maxcount = null);

        public abstract long RepoConstraintQueryCount(CallContext cntx, MemberNotificationSetConstraints constraints, SortToken queryptr);
        public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, MemberNotificationSetConstraints[] cnstSets, SortToken queryptr);
        public abstract IEnumerable<MemberNotification> RepoConstraintQuery(CallContext cntx, MemberNotificationSetConstraints constraints, SortToken queryptr, Nullable<int> maxcount = null);
        public abstract IEnumerable<MemberNotification> RepoConstraintQueryAll(CallContext cntx, MemberNotificationSetConstraints constraints, SortToken queryptr, Nullable<int> maxcount = null);

        /// <summary>
        /// Paging is driven by pagesize and by the item passed as prevlast, with an optional cap on
        /// the number of blocks.
        /// </summary>
        public abstract MemberNotificationPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, MemberNotification prevlast, Nullable<int> maxblocks = null);

        public abstract IEnumerable<MemberNotification> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, MemberNotification prevlast);

#endregion

        /// <summary>
        /// Common base for the entity's query providers. Both set type IDs name the same
        /// notification data set.
        /// </summary>
        public abstract class QueryProviderBase : QueryGenerator
        {
            public override string SetTypeID { get { return "MemberNotificationSetDS"; } }
            public override string ParentSetTypeID { get { return "MemberNotificationSetDS"; } }
        }

#region "-- embedded query classes --"

        /// <summary>
        /// Provider for the back-tracking sort token at index 16. It has no filter parser of its
        /// own and forwards every node-based property lookup to the next token's provider.
        /// </summary>
        public class CurrentTableQueryProvider : QueryGenerator
        {
            /// <summary>
            /// The key tokens passed in by GetSortOptions; CreateCopy shares the same array.
            /// </summary>
            SortToken[] _keys = null;

            public CurrentTableQueryProvider(SortToken[] keys)
            {
                _keys = keys;
            }

            /// <summary>
            /// The copy shares _keys and takes over p, so both instances refer to the same objects.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new CurrentTableQueryProvider(_keys) { p = p };
            }

            public override string SetTypeID { get { return "MemberNotificationSetDS"; } }
            public override string ParentSetTypeID { get { return "MemberNotificationSetDS"; } }

            /// <summary>
            /// A null parser means this provider cannot parse filter text.
            /// </summary>
            public override IExpressionNode CreateParser() { return null; }

            /// <summary>
            /// A lookup by name reports success as an expression with empty text, counting one
            /// step.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, string Name, 
                            ref int steps, ref bool term, out bool expr, out bool suc)
            {
                suc = true; expr = true; steps++;
                return "";
            }
            /// <summary>
            /// Adds one step for this node, then lets the next node's provider produce the text,
            /// including the out flags.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                //carries forwards
                steps++;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
            }
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                //carries forwards
                steps++;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
            }
        }

        public abstract partial class QueryProvider : QueryProviderBase
        {
            /// <summary>
            /// Concrete providers yield the items of the query, optionally positioned after
            /// lastItem, and report success through suc.
            /// </summary>
            public abstract IEnumerable<MemberNotification> GenQuery(CallContext cntx, 
                MemberNotification lastItem, out bool suc);

            public QueryProvider()
            {
            }

            /// <summary>
            /// Source and the fields below hold the provider's query state. Their meaning is set by
            /// the code that fills them.
            /// </summary>
            public IEnumerable<MemberNotification> Source { get; set; }
            public bool IsMainList { get { return true; } }
            protected string[] _keys = null;
            protected SortToken[] _skeys = null;
            protected ParameterExpression curr_lambda_para = null;
            protected IExpressionNode LocalFilterExpr = null;
            public IExpressionNode CurrFilterExpr = null;
            public IExpressionNode BuildinFilterExpr = null;
            /// <summary>
            /// The filter as an expression tree, kept next to its compiled delegate in
            /// _currFilter0.
            /// </summary>
            protected Expression<Func<MemberNotification, bool>> _currFilter = null;
            protected Func<MemberNotification, bool> _currFilter0 = null;
            /// <summary>
            /// Generated filter code. NextFilters reads it after InitQuery to show the current
            /// expression.
            /// </summary>
            public string FilterExprCode = "";

            /// <summary>
            /// Each provider parses filters with a new MemberNotificationFilter root.
            /// </summary>
            public override IExpressionNode CreateParser() { return new MemberNotificationFilter(); }

            /// <summary>
            /// Builds the seek predicate that selects items after lastItem under the key order. The
            /// key filter text comes from GetSeqFilterExpression. It is parsed, emitted as a lambda
            /// over the parameter d, with lastItem bound as a constant, and then compiled. The
            /// results are cached in SeqFilters. A null lastItem yields null with suc true and no
            /// predicates, so the query starts without a seek filter.
            /// </summary>
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, 
                MemberNotification lastItem, string[] Keys, ParameterExpression d,
                out Expression<Func<MemberNotification, bool>> pred, out Func<MemberNotification, bool> pred0, out bool suc)
            {
                suc = true;
                pred = null; pred0 = null;
                IExpressionNode filterExpr = null;
                if (lastItem != null)
                {  
                    // A failure in building the key filter text ends the method with suc false and
                    // no predicates.
                    string keyFilter = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
                    if (!suc) return null;
                    // The cache key pairs the item's ID with the key filter text. For example, ID
                    // n1 and filter K give "n1_(K)".
                    string seqkey = lastItem.ID + "_(" + keyFilter + ")";
                    System.Collections.ArrayList ary = null;
                    // The lock covers the whole lookup, compile and store, so concurrent callers
                    // never see a half-filled entry.
                    lock (SeqFilters)
                    if ( ! SeqFilters.TryGetValue(seqkey, out ary) || 
                                    (ary[2] as ParameterExpression) != d )
                    {
                        IExpressionNode exprTree = CreateParser();
                        IExpressionNode filter = ParseBlock(exprTree, keyFilter);
                        // Parsing counts only when ParseBlock returns the root itself. Anything
                        // else sets suc to false, and the method returns null with no predicates.
                        if (filter != null && exprTree == filter)
                        {
                              string errMsg;
                            // Wrapping lastItem as a constant lets the emitted body read that
                            // exact item's values where the filter text refers to it.
                            ConstantExpression seed = Expression.Constant((Object)lastItem);
                            Expression body = filter.Output(d, seed, false, out errMsg);
                            pred = Expression.Lambda<Func<MemberNotification, bool>>(body, d);
                            pred0 = pred.Compile();
                            // The entry is a four-slot list: the expression, the compiled
                            // delegate, the parameter and the parse tree. Clear runs before Add,
                            // so the cache holds at most one key at a time. An entry whose
                            // parameter was different is overwritten in place.
                            if (ary == null)
                            { ary = new System.Collections.ArrayList(); ary.Add(pred); ary.Add(pred0); ary.Add(d); ary.Add(exprTree); SeqFilters.Clear(); SeqFilters.Add(seqkey, ary); }
                            else
                            { ary[0] = pred; ary[1] = pred0; ary[2] = d; ary[3] = exprTree; }
                            filterExpr = exprTree;
                        }
                        else
                            suc = false;
                    }
                    else
                    {
                        // A cache hit is used only when the stored parameter is the same d
                        // instance, because the compiled body is bound to that parameter.
                        pred = ary[0] as Expression<Func<MemberNotification, bool>>;
                        pred0 = ary[1] as Func<MemberNotification, bool>; filterExpr = ary[3] as IExpressionNode;
                    }
                    return filterExpr;
                }
                else
                    return null;
            }

            /// <summary>
            /// Renders a named property of the item as filter text. Most properties become a member
            /// path such as "lastItem." + Path + "Title", so with Path "UserRef." the result is
            /// "lastItem.UserRef.Title", and expr stays true. Date properties and null values
            /// become literal text with expr false. term is set for every known property.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, string Name,
                                        ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true; suc = true;
                MemberNotification itm = GetItem(item, false);
                switch (Name)
                {
                    case "ID":
                        term = true;
                        return "lastItem." + Path + "ID";
                    // Dates are written as literal text in the invariant culture, with the pattern
                    // yyyy-MM-dd HH:mm:ss.fff and a trailing " Utc" marker, instead of as a path.
                    case "CreatedDate":
                        expr = false; term = true;
                        return itm.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)
                                   + " Utc";
                    case "PriorityLevel":
                        term = true;
                        return "lastItem." + Path + "PriorityLevel";
                    case "Title":
                        term = true;
                        return "lastItem." + Path + "Title";
                    case "NoticeMsg":
                        term = true;
                        // A null value is emitted as the literal null, so the filter compares
                        // against null rather than reading the member.
                        if (itm.NoticeMsg == null)
                            { expr = false; return "null"; }
                        else
                            return "lastItem." + Path + "NoticeMsg";
                    case "ReadOnce":
                        term = true;
                        if (itm.ReadOnce == null)
                            { expr = false; return "null"; }
                        else
                            return "lastItem." + Path + "ReadOnce";
                    case "ReadCount":
                        term = true;
                        return "lastItem." + Path + "ReadCount";
                    case "Boockmarked":
                        term = true;
                        if (itm.Boockmarked == null)
                            { expr = false; return "null"; }
                        else
                            return "lastItem." + Path + "Boockmarked";
                    case "NoticeData":
                        term = true;
                        if (itm.NoticeData == null)
                            { expr = false; return "null"; }
                        else
                            return "lastItem." + Path + "NoticeData";
                    case "Processed":
                        term = true;
                        if (itm.Processed == null)
                            { expr = false; return "null"; }
                        else
                            return "lastItem." + Path + "Processed";
                    case "ProcessedDate":
                        expr = false; term = true;
                        if (!itm.ProcessedDate.HasValue)
                            { expr = false; return "null"; }
                        else
                            return itm.ProcessedDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)
                                          + " Utc";
                    case "ApplicationID":
                        term = true;
                        return "lastItem." + Path + "ApplicationID";
                    case "TypeID":
                        term = true;
                        return "lastItem." + Path + "TypeID";
                    case "UserID":
                        term = true;
                        return "lastItem." + Path + "UserID";
                    // An unknown name reports failure with empty text.
                    default:
                        suc = false;
                        return "";
                }
            }

            /// <summary>
            /// Node-based lookups without a Prefix argument always prepend "lastItem.".
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, 
                                                                   ref int steps, ref bool term, out bool expr, out bool suc)
            {
                return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
            }
            /// <summary>
            /// Like the name-based lookup, but driven by a sort token. Prefix false leaves out
            /// "lastItem." so that a caller higher in the chain can add it once. Reference
            /// properties recurse into the next token's provider, adding one step.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true; suc = true;
                // The second GetItem argument is true only when the previous token reached into an
                // entity.
                MemberNotification itm = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
                switch (Node.Name)
                {
                    case "ID":
                        term = true;
                        // Prefix picks between "lastItem.ID" and the bare Path + "ID", for example
                        // "Application_Ref.ID" when called from a reference case.
                        if (Prefix)
                            return "lastItem." + Path + "ID";
                        else
                            return Path + "ID";
                    case "CreatedDate":
                        expr = false; term = true;
                        return itm.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)
                                    + " Utc";
                    case "PriorityLevel":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "PriorityLevel";
                        else
                            return Path + "PriorityLevel";
                    case "Title":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "Title";
                        else
                            return Path + "Title";
                    case "NoticeMsg":
                        term = true;
                        if (itm.NoticeMsg == null)
                            { expr = false; return "null"; }
                        else
                            { if (Prefix) return "lastItem." + Path + "NoticeMsg"; else return Path + "NoticeMsg"; }
                    case "ReadOnce":
                        term = true;
                        if (itm.ReadOnce == null)
                            { expr = false; return "null"; }
                        else
                            { if (Prefix) return "lastItem." + Path + "ReadOnce"; else return Path + "ReadOnce"; }
                    case "ReadCount":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "ReadCount";
                        else
                            return Path + "ReadCount";
                    case "Boockmarked":
                        term = true;
                        if (itm.Boockmarked == null)
                            { expr = false; return "null"; }
                        else
                            { if (Prefix) return "lastItem." + Path + "Boockmarked"; else return Path + "Boockmarked"; }
                    case "NoticeData":
                        term = true;
                        if (itm.NoticeData == null)
                            { expr = false; return "null"; }
                        else
                            { if (Prefix) return "lastItem." + Path + "NoticeData"; else return Path + "NoticeData"; }
                    case "Processed":
                        term = true;
                        if (itm.Processed == null)
                            { expr = false; return "null"; }
                        else
                            { if (Prefix) return "lastItem." + Path + "Processed"; else return Path + "Processed"; }
                    case "ProcessedDate":
                        expr = false; term = true;
                        if (!itm.ProcessedDate.HasValue)
                            { expr = false; return "null"; }
                        else
                            return itm.ProcessedDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)
                                         + " Utc";
                    case "ApplicationID":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "ApplicationID";
                        else
                            return Path + "ApplicationID";
                    case "TypeID":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "TypeID";
                        else
                            return Path + "TypeID";
                    case "UserID":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "UserID";
                        else
                            return Path + "UserID";
                    // Each reference property needs a follow-up token. Without one the lookup
                    // fails with null text.
                    case "Application_Ref":
                        if (Node.CurrThenBy == null) { suc = false; return null; } //should never
                        steps++;
                        //save the provider's prev path variable if still useful after this line, or edit the synced codes
                        string SavePath = Node.CurrThenBy.Provider.Path; 
                        // The child provider's Path is extended with this reference, so its member
                        // paths come out relative to the notification.
                        Node.CurrThenBy.Provider.Path = Path + "Application_Ref.";
                        // When a call context is present and the reference is not loaded, the
                        // related entity is fetched through a repository that the context creates.
                        // It is then stored on the item itself.
                        if (cntx != null && itm.Application_Ref == null)
                        {
                            MemberNotificationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateMemberNotificationRepo();
                            itm.Application_Ref = repo.LoadUpperApplication_Ref(cntx, itm);
                        }
                        string Application_Ref_expr;
                        // The child is always asked without the prefix, and "lastItem." is added
                        // here only if the child returned a member path. For example, a child ID
                        // gives "Application_Ref.ID", which becomes "lastItem.Application_Ref.ID".
                        // A literal from the child, such as a date or null, is returned unchanged.
                        if (Prefix)
                        { Application_Ref_expr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, itm, Node.CurrThenBy, false, 
                                                                                    ref steps, ref term, out expr, out suc); 
                            if (expr) Application_Ref_expr = "lastItem." + Application_Ref_expr;
                        }
                        else
                            Application_Ref_expr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, itm, Node.CurrThenBy, false, 
                                                                                    ref steps, ref term, out expr, out suc); 
                        // A failure anywhere deeper in the chain is passed up as null text with
                        // suc false.
                        if (!suc) return null;
                        return Application_Ref_expr;
                    // Same pattern as Application_Ref: extend the child Path, load the type
                    // reference if it is missing, then delegate to the child and apply the prefix.
                    case "MemberNotificationTypeRef":
                        if (Node.CurrThenBy == null) { suc = false; return null; } //should never
                        steps++;
                        //save the provider's prev path variable if still useful after this line, or edit the synced codes
                        SavePath = Node.CurrThenBy.Provider.Path; 
                        Node.CurrThenBy.Provider.Path = Path + "MemberNotificationTypeRef.";
                        if (cntx != null && itm.MemberNotificationTypeRef == null)
                        {
                            MemberNotificationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateMemberNotificationRepo();
                            itm.MemberNotificationTypeRef = repo.LoadUpperMemberNotificationTypeRef(cntx, itm);
                        }
                        string MemberNotificationTypeRef_expr; 
                        if (Prefix)
                        { MemberNotificationTypeRef_expr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, itm, Node.CurrThenBy, false, 
                                                                                    ref steps, ref term, out expr, out suc); 
                            if (expr) MemberNotificationTypeRef_expr = "lastItem." + MemberNotificationTypeRef_expr;
                        }
                        else
                            MemberNotificationTypeRef_expr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, itm, Node.CurrThenBy, false, 
                                                                                    ref steps, ref term, out expr, out suc); 
                        if (!suc) return null;
                        return MemberNotificationTypeRef_expr;
                    // Same pattern again for the user reference.
                    case "UserRef":
                        if (Node.CurrThenBy == null) { suc = false; return null; } //should never
                        steps++;
                        //save the provider's prev path variable if still useful after this line, or edit the synced codes
                        SavePath = Node.CurrThenBy.Provider.Path; 
                        Node.CurrThenBy.Provider.Path = Path + "UserRef.";
                        if (cntx != null && itm.UserRef == null)
                        {
                            MemberNotificationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateMemberNotificationRepo();
                            itm.UserRef = repo.LoadUpperUserRef(cntx, itm);
                        }
                        string UserRef_expr; 
                        if (Prefix)
                        { UserRef_expr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, itm, Node.CurrThenBy, false, 
                                                                                    ref steps, ref term, out expr, out suc); 
                            if (expr) UserRef_expr = "lastItem." + UserRef_expr;
                        }
                        else
                            UserRef_expr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, itm, Node.CurrThenBy, false, 
                                                                                    ref steps, ref term, out expr, out suc); 
                        if (!suc) return null;
                        return UserRef_expr;
                    // A token name that matches no property or reference reports failure with
                    // empty text.
                    default:
                        suc = false;
                        return "";
                }
            }
        }
#endregion
    }
}
