/*
 * Defines the abstract repository for UserAssocInvitation records, keyed by the pair FromUserID
 * and ToUserID, and the nested types that turn token-built sort and filter expressions into LINQ
 * queries or SQL fragments. Static methods parse a list of QToken values into a chain of SortToken
 * nodes and offer the tokens that may come next. The five column providers order a Source by their
 * column, append tie-break key columns, then apply a cached filter predicate and a predicate that
 * selects rows after a given last item. The two User_ providers and sort nodes walk into the
 * related User entity and register joins. Filter and seek predicates are cached in static
 * dictionaries that every provider of this entity shares, under locks.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;


    /// <summary>
    /// Repository Base class of store model UserAssocInvitation
    /// </summary>
    public abstract class UserAssocInvitationRepoBase: IJointSet
    {
		/// <summary>
		/// Backing store for RDBContext; nothing in the shown code sets it, and the query providers
		/// reach the database context through CallContext.CurrentDBContext instead.
		/// </summary>
		private MembershipPlusRepoBase _rdbContext;
		
        public abstract string NextJoin(string membname, string psetid);

        #region primary key methods.

        public abstract bool RepoDoesExist(CallContext cntx);

        public abstract UserAssocInvitationUpdateResult RepoAddOrUpdate(CallContext cntx, UserAssocInvitation entity);
        
        public abstract void RepoRemove(CallContext cntx, UserAssocInvitation entity);
        
        /// <summary>
        /// Looks up one invitation by its composite key; the same pair is the order GetRepoQuery
        /// falls back to when no query is given.
        /// </summary>
        public abstract UserAssocInvitation RepoLookupByKey(CallContext cntx, string _FromUserID, string _ToUserID);

        public abstract UserAssocInvitation RepoLoadEntityGraphRecurs(CallContext cntx, string _FromUserID,  string _ToUserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

        #endregion primary key methods.

        public abstract List<UserAssocInvitation> RepoLookupByNature(CallContext cntx, string _FromUserID, string _ToUserID);

        public abstract Tuple<string, bool> RepoLoadEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID);

        public abstract void RepoUpdateEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID, string data);

        /// <summary>
        /// QueryProvider.GetEntityProperty calls this to fill a still-null User_FromUserID before a
        /// seek expression reads through that navigation.
        /// </summary>
        public abstract User LoadUpperUser_FromUserID(CallContext cntx, UserAssocInvitation entity);

        /// <summary>
        /// Counterpart for the ToUserID navigation, used the same way by GetEntityProperty.
        /// </summary>
        public abstract User LoadUpperUser_ToUserID(CallContext cntx, UserAssocInvitation entity);

        /// <summary>
        /// The SortToken arguments here and below are the kind GetRepoQuery returns: the lead token
        /// of a parsed order, whose provider may already hold a compiled filter.
        /// </summary>
        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

        public abstract IEnumerable<UserAssocInvitation> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);

        public abstract IEnumerable<UserAssocInvitation> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);

        public abstract long RepoConstraintQueryCount(CallContext cntx, UserAssocInvitationSetConstraints constraints, SortToken queryptr);

        public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserAssocInvitationSetConstraints[] cnstSets, SortToken queryptr);

        public abstract IEnumerable<UserAssocInvitation> RepoConstraintQuery(CallContext cntx, UserAssocInvitationSetConstraints constraints, SortToken queryptr, int? maxcount = null);

        public abstract IEnumerable<UserAssocInvitation> RepoConstraintQueryAll(CallContext cntx, UserAssocInvitationSetConstraints constraints, SortToken queryptr, int? maxcount = null);

        /// <summary>
        /// prevlast is an entity rather than a position, which matches the lastItem form that the
        /// providers below use to build their seek predicates.
        /// </summary>
        public abstract UserAssocInvitationPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserAssocInvitation prevlast, int? maxblocks = null);

        public abstract IEnumerable<UserAssocInvitation> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserAssocInvitation prevlast);
		
        /// <summary>
        /// Settable from outside; the nested providers never read it.
        /// </summary>
        public MembershipPlusRepoBase RDBContext { get { return _rdbContext; }  set { _rdbContext = value; }  }

        /// <summary>
        /// Builds the lead SortToken for a query expression and attaches its filter. The order
        /// tokens are parsed by BuildSorter; the filter tokens are joined into one text, ANDed with
        /// the set's own filter, and parsed by the lead token's provider into a fresh
        /// UserAssocInvitationFilter root. If a filter exists, InitQuery compiles and caches it on
        /// that provider, so the returned token carries both order and filter.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, UserAssocInvitationSet set)
        {
            if (qexpr == null)
            {
                // With no query at all, the order defaults to FromUserID then ToUserID, the
                // composite key, and there are no filter tokens.
                qexpr = new QueryExpresion();
		        qexpr.OrderTks = new List<QToken>();

				// preset default sort lambda expression
				qexpr.OrderTks.Add(new QToken() { TkName = "FromUserID" }); qexpr.OrderTks.Add(new QToken() { TkName = "ToUserID" }); 
            }
            SortToken tk = null;
			// Only the lead token is kept; the last node of the chain is flagged as selected
			// inside _buildSorter, and the lead's provider is the one that parses and queries.
			BuildSorter(qexpr.OrderTks, out tk);
            // A fresh root for this call; ParseBlock fills it and InitQuery later uses it as its
            // cache key.
            IExpressionNode pexpr = new UserAssocInvitationFilter();
            string sfilter = "";
			// combine lambda expression with parameterized filters expression
			if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0) {
			    // Tokens are joined with single spaces: names "A", "B", "C" give "A B C".
			    foreach (QToken qtk in qexpr.FilterTks) { sfilter += (sfilter == ""? "": " ") + qtk.TkName;}										 
			}
			// combine with any pre defined filter of set
			if (!string.IsNullOrEmpty(set.SetFilter)) {
				if (string.IsNullOrEmpty(sfilter)) sfilter = set.SetFilter;
				else sfilter = "( " + sfilter + " ) && ( " + set.SetFilter + " )";
			}
            if (sfilter != "")
            {
			   // Parsing is done by the lead token's provider into pexpr; a result other than
			   // pexpr itself counts as a malformed filter.
			   IExpressionNode rexpr = tk.Provider.ParseBlock(pexpr, sfilter);
                // On a successful parse, the InitQuery call that follows builds or fetches the
                // compiled predicate for pexpr on the lead provider.
                if (rexpr != pexpr) throw new Exception("filter expression error");
                (tk.Provider as QueryProvider).InitQuery(pexpr);
            }
			
            // With no filter text at all, InitQuery is not called here and the token comes back
            // with only its ordering set up.
            return tk;
        }
		
		/// <summary>
		/// Builds a fresh set of sort tokens on every call, so CurrDir or IsNodeSelected set on one
		/// result never reach another. Two lists are filled: tks, the top-level choices returned to
		/// callers, and skeys, the key-column tokens handed to the two User_ providers as
		/// tie-breakers.
		/// </summary>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			// Returned list; it ends with seven tokens: the five columns and the two User
			// navigations.
			List<SortToken> tks = new List<SortToken>();
		    // Key tokens for the User_ providers; it ends with four entries, two FromUserID tokens
		    // and two ToUserID tokens.
		    List<SortToken> skeys = new List<SortToken>();
            SortToken sortKT = null;
			// This FromUserID token goes only into skeys; the next line builds a second, separate
			// one that is also offered to callers. Its provider gets "ToUserID" as tie-break key,
			// so rows with equal FromUserID come out in a fixed order.
			sortKT = new SortToken(new QueryFromFromUserID(new string[] {"ToUserID"}), new FromUserIDSort(false, false, false), 0); skeys.Add(sortKT);
			sortKT = new SortToken(new QueryFromFromUserID(new string[] {"ToUserID"}), new FromUserIDSort(false, false, false), 1); tks.Add(sortKT); skeys.Add(sortKT);
			// ToUserID mirrors FromUserID: one token kept only as a key, the next also offered,
			// both tie-breaking on FromUserID.
			sortKT = new SortToken(new QueryFromToUserID(new string[] {"FromUserID"}), new ToUserIDSort(false, false, false), 2); skeys.Add(sortKT);
			sortKT = new SortToken(new QueryFromToUserID(new string[] {"FromUserID"}), new ToUserIDSort(false, false, false), 3); tks.Add(sortKT); skeys.Add(sortKT);
			// Non-key columns tie-break on both key columns, so equal CreateDate values still
			// resolve to a single order over the composite key.
			sortKT = new SortToken(new QueryFromCreateDate(new string[] {"FromUserID", "ToUserID"}), new CreateDateSort(false, false, false), 4); tks.Add(sortKT);
			// CurrentStatus is built with its first flag true; it is the string column that
			// GetEntityProperty may render as "null".
			sortKT = new SortToken(new QueryFromCurrentStatus(new string[] {"FromUserID", "ToUserID"}), new CurrentStatusSort(true, false, false), 5); tks.Add(sortKT);
			// LastStatusChange sets its first two flags; it is the DateTime? column, also rendered
			// as "null" when unset.
			sortKT = new SortToken(new QueryFromLastStatusChange(new string[] {"FromUserID", "ToUserID"}), new LastStatusChangeSort(true, true, false), 6); tks.Add(sortKT);
			// The navigation providers receive the key tokens themselves rather than names; each
			// call to ToArray gives each provider its own array.
			tks.Add(new SortToken(new QueryFromUser_FromUserID(skeys.ToArray()), new User_FromUserIDSort(false, false, false), 7));
			tks.Add(new SortToken(new QueryFromUser_ToUserID(skeys.ToArray()), new User_ToUserIDSort(false, false, false), 8));
			
			return tks;
		}

		
		/// <summary>
		/// Removes, in place, every token whose trimmed name is "," from the caller's list. The
		/// loop runs once per original element and advances i only when an element stays:
		/// ["CreateDate", ",", "asc"] keeps index 0, removes index 1, then keeps "asc", which has
		/// moved to index 1, leaving ["CreateDate", "asc"].
		/// </summary>
		private static void trimOrderExpr(List<QToken> l)
		{
            for (int c = l.Count, i = 0, n = 0; n < c; n++) {
                if (l[i].TkName.Trim() == "," ) l.RemoveAt(i);
		        else i++;
            }
		}
		
		/// <summary>
		/// Public form of _buildSorter that drops the direction flag. It returns the last node
		/// chosen, and lead receives the first, top-level token, whose provider runs the query.
		/// </summary>
		public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
		{
			bool IsDir;
			return _buildSorter(sorters, out IsDir, out lead);
		}
		
		/// <summary>
		/// Walks the order tokens once commas are stripped. The first must name a token from
		/// GetSortOptions; each later one is either asc or desc, which sets the current node's
		/// direction, or the name of one of its ThenBys, which becomes the current node. For
		/// ["CreateDate", "desc", "FromUserID"], lead is the CreateDate token, its CurrDir becomes
		/// Directions[1], and the FromUserID ThenBy is returned with IsDir false. An empty list
		/// returns null with lead null; an unknown name throws.
		/// </summary>
		public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
		{
			SortToken sortKT = null, nextKT;
			List<SortToken> tks;
			lead = null;
            sortKT = null;
			// The caller's list is changed too, so qexpr.OrderTks has no commas afterwards.
			trimOrderExpr(sorters);
			IsDir = false;
			for (int i = 0; i < sorters.Count; i++)
			{
			   if (i == 0) {
				   // Token names must be unique in the option list, since SingleOrDefault throws
				   // when two match.
				   tks = GetSortOptions();
		           sortKT = tks.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
				   if (sortKT == null) throw new Exception("sort syntax error");
				   lead = sortKT;
			   }
			   else {
				   // Reset for every later token, so after the loop IsDir tells only whether the
				   // final token was a direction.
				   IsDir = false;
				   // Detection and choice both ignore case. Directions[0] is ascending and
				   // Directions[1] is descending.
				   if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc") {
					   // The direction goes on the current node, which may be the lead or a ThenBy
					   // reached earlier; a second asc or desc for the same node overwrites the
					   // first.
					   sortKT.CurrDir = sorters[i].TkName.ToLower() == "asc"? sortKT.Directions[0]: sortKT.Directions[1]; IsDir = true;
				   }
				   else {
					   // Column names are searched only among the current node's ThenBys, so each
					   // step can only move to a column the previous node offers.
					   nextKT = sortKT.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
					   if (nextKT == null) throw new Exception("sort syntax error");
					   sortKT = nextKT;
				   }
			   }
			}
			// Only the final node is flagged as selected here.
			if (sortKT != null) sortKT.IsNodeSelected = true;
			return sortKT;
		}

        /// <summary>
        /// Offers the tokens that may follow the current order tokens, so an order clause can be
        /// built one step at a time. When nothing has been parsed yet, when the last token was a
        /// direction, or when the last node navigates into an entity, it lists node names. Right
        /// after a plain column, it offers only asc and desc. The order may be closed only when
        /// names are offered and a lead exists.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken ltk, ctk;
			bool IsDir;
            IEnumerable<SortToken> tks;

            // ltk is the last node chosen and ctk the lead; the list is parsed afresh, so an
            // invalid list throws here.
            ltk = _buildSorter(sorters, out IsDir, out ctk);
            bool isEntityAccess = false;
            // Nothing parsed yet: offer the top-level list.
            if (ltk == null) tks = GetSortOptions();
            else
            {
                tks = ltk.ThenBys;
                // Remembered so that current-table nodes can be hidden below; it stays false at
                // the top level.
                isEntityAccess = ltk.IsEntityAccess;
            }

            List<QToken> res_tks = new List<QToken>();
            TokenOptions opts = new TokenOptions();
            opts.Hint = "";
            opts.CanBeClosed = false;
            opts.Options = new List<QToken>();
            QToken qtk;
            // After a navigation node, a column of the related entity must come next, so names are
            // listed rather than directions.
            if (ltk == null || IsDir || ltk.IsEntityAccess) {
                foreach (var tk in tks)
                {
                    // Under a navigation node, nodes of the current-table kind are left out and
                    // only the related entity's nodes are offered.
                    if (isEntityAccess && tk.Node is CurrTableSortBase) continue;
                    qtk = new QToken(); qtk.TkName = tk.Name; 
					// Current-table nodes display as "this"; all others use their DisplayLabel.
					if (tk.Node is CurrTableSortBase) qtk.DisplayAs = "this"; else qtk.DisplayAs = tk.DisplayLabel;
                    
					qtk.IsEntityAccess = tk.IsEntityAccess;
                    opts.Options.Add(qtk);
                }
                // Closing is allowed only once a lead exists; CurrentExpr carries the lead's
                // SortExprCode.
                if (ctk != null){
	                opts.CurrentExpr = ctk.SortExprCode;
		            opts.CanBeClosed = true;
				}
            }
            else
            {
                // A plain column was just chosen, so only a direction may follow; both choices
                // take their display text from the string resources and carry IsExternal.
                qtk = new QToken(); qtk.TkName = "asc"; qtk.DisplayAs = Resources.StringResources.Ascending;
                qtk.IsExternal = true;
                opts.Options.Add(qtk);
                qtk = new QToken(); qtk.TkName = "desc"; qtk.DisplayAs = Resources.StringResources.Descending;
                qtk.IsExternal = true;
                opts.Options.Add(qtk);
            }

            return opts;
        }

        /// <summary>
        /// Suggests what may follow the filter tokens typed so far plus the partial text tkstr. The
        /// order tokens are parsed only to get the lead provider, which does the filter parsing, so
        /// OrderTks must name at least one column or ctk stays null. The options are the tokens
        /// MatchOps accepts, plus a closing parenthesis when the text sits inside an open group.
        /// </summary>
        public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {
			SortToken ctk;
			BuildSorter(qexpr.OrderTks, out ctk);

            // pexpr is a fresh root; ltk starts there and is replaced by the parse result.
            IExpressionNode pexpr = new UserAssocInvitationFilter(), ltk = pexpr;
            string sfilter = "";
            QToken ltkt = null, qtk;
            // Filter tokens are joined with single spaces as in GetRepoQuery; ltkt ends as the
            // last token, or stays null when there are none.
            foreach (QToken tk in qexpr.FilterTks)
            {
                qtk = tk as QToken;
                sfilter += (sfilter == ""? "": " ") + qtk.TkName;
                ltkt = qtk;
            }
            // Parsing continues from the returned node; it equals pexpr only when the text ends at
            // the root, which the closing test below checks.
            ltk = ctk.Provider.ParseBlock(pexpr, sfilter);
            List<TextToken> tks;
            string hints;
            // Leading blanks in the partial text are ignored. A null parse result, or a partial
            // text that MatchOps rejects, throws; otherwise tks and hints come back filled.
            if (ltk == null || !ltk.MatchOps(0, tkstr.TrimStart(), out tks, out hints) ) throw new Exception("syntax error");

            TokenOptions opts = new TokenOptions();
            opts.Hint = hints;
            // Closable only when parsing ended at the root and that root reports itself completed.
            opts.CanBeClosed = ltk == pexpr && ltk is FilterExpr && (ltk as FilterExpr).IsCompleted;
            // With a closable, non-empty filter, the lead provider rebuilds its cached predicate
            // with refresh set, so FilterExprCode matches exactly these tokens and CurrentExpr can
            // show it.
            if (opts.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                QueryProvider p = ctk.Provider as QueryProvider;
                p.InitQuery(ltk, true);
                opts.CurrentExpr = p.FilterExprCode;
            }
            opts.Options = new List<QToken>();
            foreach (TextToken tk in tks)
            {
                // Each candidate keeps its token type as text and shows the token itself.
                qtk = new QToken() { TkType = tk.TokenType.ToString(), TkName = tk.Token_, DisplayAs = tk.Token_ };
				opts.Options.Add(qtk);
            }
			
			// With no candidates a free value is expected; QuoteVal is raised only when the hint
			// equals the string-value hint.
			if (opts.Options.Count == 0) 
				opts.QuoteVal = (hints == Resources.StringResources.StrValHint);
			else if (ltk is FilterExpr && ltkt != null && ltkt.TkName != "(" ) {
				for (IExpressionNode node = ltk; node != null; node = node.Parent_) {
			        if ((node as IExpressionNode) is FilterExpr && (node as FilterExpr).IsGroup) {
		               opts.Options.Add(new QToken() { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
		               break;
	                }
                }
			}

            return opts;
        }

        /// <summary>
        /// Sets both set identifiers to the invitation set for every provider derived from it; the
        /// two User_ providers override only SetTypeID.
        /// </summary>
        public abstract class QueryProviderBase : QueryGenerator
        {
            public override string SetTypeID { get { return "UserAssocInvitationSetDS"; } }

			public override string ParentSetTypeID { get { return "UserAssocInvitationSetDS"; } }
			
        }

        /// <summary>
        /// Defines a query object in the current table for store model UserAssocInvitation
        /// </summary>
        public class CurrentTableQueryProvider : QueryGenerator
        {
            /// <summary>
            /// Provider for current-table nodes. It keeps the key tokens, cannot parse filters
            /// because CreateParser returns null, and forwards node-based property lookups to the
            /// provider of the next chosen node.
            /// </summary>
            public CurrentTableQueryProvider( SortToken[] keys)
            {
				_keys = keys;
			}

            public override string SetTypeID { get { return "UserAssocInvitationSetDS"; } }

            public override string ParentSetTypeID { get { return "UserAssocInvitationSetDS"; } }

            /// <summary>
            /// Null means this provider has no filter parser.
            /// </summary>
            public override IExpressionNode CreateParser()
            {
				return null;
			}

            private SortToken[] _keys = null;

			/// <summary>
			/// Copies keep the same key array and carry p over.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				return new UserAssocInvitationRepoBase.CurrentTableQueryProvider(_keys) { p= p };
			}
			
            /// <summary>
            /// A lookup by name always succeeds with an empty fragment and counts one step.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
				suc = true;
	            expr = true;
                steps++;
                return "";
            }

	        /// <summary>
	        /// Counts this node as a step and delegates to the provider of the chosen following
	        /// node, which must not be null.
	        /// </summary>
	        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps++;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
            }

            /// <summary>
            /// Same delegation, passing Prefix through unchanged.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps++;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
            }
        }

        /// <summary>
        /// Defines the virtual base of query objects/instances.
        /// </summary>
        public abstract class QueryProvider : QueryProviderBase
        {
            /// <summary>
            /// Stands in as the key when InitQuery gets a null filter, because a Dictionary rejects
            /// null keys.
            /// </summary>
            private static IExpressionNode _nullExprKey = new  UserAssocInvitationFilter();
            /// <summary>
            /// Cache of compiled filters keyed by the filter node object. Each entry holds, in
            /// order, the expression, its FilterExprCode text and the compiled delegate. Being
            /// static, it is shared by every provider of this entity and guarded by locks on the
            /// dictionary.
            /// </summary>
            protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>() ;
            /// <summary>
            /// Cache of seek predicates keyed by a string built from the last item and the seek
            /// text; each entry holds the expression, the compiled delegate, the parameter it was
            /// built on and the parsed root. GenSeqPredicates clears it before each add, so it
            /// holds at most one entry.
            /// </summary>
            protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();
            /// <summary>
            /// Global filter as an expression and compiled form, built by InitGlobalFilter; while
            /// set, InitQuery folds it into every predicate it builds for any provider of this
            /// entity.
            /// </summary>
            protected static Expression<Func<UserAssocInvitation, bool>> BuildinFilter = null;
            protected static Func<UserAssocInvitation, bool> BuildinFilter0 = null;

			/// <summary>
			/// The sequence that GenQuery orders and filters; it must be set before GenQuery runs.
			/// </summary>
			private IEnumerable<UserAssocInvitation> _source;
            public abstract IEnumerable<UserAssocInvitation> GenQuery(CallContext cntx, UserAssocInvitation lastItem, out bool suc);

            /// <summary>
            /// Tie-break column names; column providers get them in the constructor, while
            /// RepoSqlQuery derives them from _skeys when only tokens exist.
            /// </summary>
            protected string[] _keys = null;
            /// <summary>
            /// Tie-break tokens given to the two User_ providers.
            /// </summary>
            protected SortToken[] _skeys = null;
            /// <summary>
            /// Parameter used when no current filter exists; it is kept across calls so that the
            /// SeqFilters entry, reused only for the same parameter object, can be hit again.
            /// </summary>
            protected ParameterExpression curr_lambda_para = null;
            /// <summary>
            /// Filter node most recently passed to InitQuery.
            /// </summary>
            protected IExpressionNode LocalFilterExpr = null;
            /// <summary>
            /// Filter node that RepoSqlQuery renders as SQL.
            /// </summary>
            public IExpressionNode CurrFilterExpr = null;
            public IExpressionNode BuildinFilterExpr = null;
            /// <summary>
            /// Current filter as an expression and as a compiled delegate, set by InitQuery and
            /// read by GenQuery.
            /// </summary>
            protected Expression<Func<UserAssocInvitation, bool>> _currFilter = null;
            protected Func<UserAssocInvitation, bool> _currFilter0 = null;
            /// <summary>
            /// Display code of the current filter as produced by the node's Output.
            /// </summary>
            public string FilterExprCode = "";


            /// <summary>
            /// Defines constructor of the query generator of set UserAssocInvitationDefaultSet.
            /// </summary>
            public QueryProvider() : base() { }

			public IEnumerable<UserAssocInvitation> Source { get { return _source; } set { _source = value; } }
			
			/// <summary>
			/// Always true for this entity's providers.
			/// </summary>
			public bool IsMainList { get { return true; } }
			
			/// <summary>
			/// Filter and seek text are both parsed into fresh UserAssocInvitationFilter roots.
			/// </summary>
			public override IExpressionNode CreateParser()
			{
				return new UserAssocInvitationFilter();
			}
			
            /// <summary>
            /// Builds the predicate that selects rows after lastItem in the current order.
            /// GetSeqFilterExpression renders a seek text from lastItem's values for the Keys
            /// columns; the text is parsed, turned into an expression over d with lastItem as a
            /// constant, and compiled. The result is cached in SeqFilters and reused only when both
            /// the key string and the parameter object match, because the cached body refers to
            /// that parameter. With no lastItem it returns null and leaves suc true, meaning no
            /// seek applies.
            /// </summary>
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserAssocInvitation lastItem, string[] Keys, ParameterExpression d, out Expression<Func<UserAssocInvitation, bool>> pred, out Func<UserAssocInvitation, bool> pred0, out bool suc)
            {
                suc = true;
                pred = null;
                pred0 = null;
                IExpressionNode lexpr = null;
                if (lastItem != null)
                {
                    string seqexpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
                    if (!suc) return null;
                    // Cache key from the item's composite key and the seek text: FromUserID "a",
                    // ToUserID "b" and seek text "E" give "a_b_(E)".
                    string seqk = lastItem.FromUserID + "_" + lastItem.ToUserID + "_(" + seqexpr + ")" ;
                    ArrayList lst = null;
                    // The lock covers the whole lookup-and-rebuild statement below, so the check
                    // and the update happen together.
                    lock (SeqFilters)
                    if (!SeqFilters.TryGetValue(seqk, out lst) || (lst[2] as ParameterExpression) != d)
                    {
                        IExpressionNode lexpr0 = CreateParser();
                        IExpressionNode expr0 = ParseBlock(lexpr0, seqexpr);
                        // The seek text must parse completely into the fresh root; otherwise suc
                        // becomes false.
                        if (expr0 != null && lexpr0 == expr0)
                        {
							// lastItem enters the expression as a constant, so each row is
							// compared against that one item's values.
							ConstantExpression lastexpr = Expression.Constant(lastItem);
                            string cmdtxt;
                            var ex = expr0.Output(d, lastexpr, false, out cmdtxt);

                            pred = Expression.Lambda<Func<UserAssocInvitation, bool>>(ex, new ParameterExpression[] { d });
						
                            // The compiled form serves in-memory sequences; the expression serves
                            // IQueryable sources and SQL.
                            pred0 = pred.Compile();
                            if (lst == null)
                            {
                                lst = new ArrayList();
                                lst.Add(pred); lst.Add(pred0); lst.Add(d); lst.Add(lexpr0);
                                // Clearing before adding keeps only the latest seek in the cache.
                                SeqFilters.Clear();
                                SeqFilters.Add(seqk, lst);
                            }
                            else
                            {
                                // Same key but another parameter: the entry is refreshed in place.
                                lst[0] = pred; lst[1] = pred0; lst[2] = d; lst[3] = lexpr0;
                            }
                            lexpr = lexpr0;
                        }
                        else suc = false;
                    }
                    else
                    {
                        // Cache hit: the stored predicate, delegate and parsed root are reused.
                        pred = lst[0] as Expression<Func<UserAssocInvitation, bool>>;
                        pred0 = lst[1] as Func<UserAssocInvitation, bool>;
                        lexpr = lst[3] as IExpressionNode;
                    }
                    // The parsed root goes back to callers; RepoSqlQuery renders it as SQL.
                    return lexpr;
                }
                else return null;
            }

            /// <summary>
            /// Renders one column of the item for the seek text. Key columns and non-null strings
            /// come back as member paths with expr true; with Path "X." the FromUserID case yields
            /// "lastItem.X.FromUserID". Date columns come back as literal text with expr false, and
            /// a null optional column gives "null" with expr false. term is set for every known
            /// column; any other name sets suc false with an empty result.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;
                // Reads the item at the end of Path, or the item itself when Path is blank.
                UserAssocInvitation outp = GetItem(item, false);
                switch (Name) {
                    case "FromUserID":
				    term = true; return "lastItem." + Path + "FromUserID";
					
                    case "ToUserID":
				    term = true; return "lastItem." + Path + "ToUserID";
				    case "CreateDate":
					expr = false;
				// Dates are written as literals in yyyy-MM-dd HH:mm:ss.fff form with a " Utc"
				// suffix; the invariant culture keeps the text the same whatever the thread's
				// culture.
				term = true; return outp.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					
                    case "CurrentStatus":
				    term = true; 
				// A null status comes back as the literal "null" rather than a path.
				if (outp.CurrentStatus == null) {
					expr = false;
					return "null";
				}
				 
				    return "lastItem." + Path + "CurrentStatus";
				    case "InvitationMessage":
				    term = true; 
				if (outp.InvitationMessage == null) {
					expr = false;
					return "null";
				}
				 
				    return "lastItem." + Path + "InvitationMessage";
				    case "LastStatusChange":
					// Dates are always literals, so expr is false both before and after the null
					// check.
					expr = false;
				term = true; 
				if (outp.LastStatusChange == null) {
					expr = false;
					return "null";
				}
				 
				return outp.LastStatusChange.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					
                    // Unknown names fail without throwing.
                    default:
                    suc = false;
                    return "";
                }
            }

            /// <summary>
            /// Node lookups default to the "lastItem." prefix.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
            }

            /// <summary>
            /// Node-based form: columns render as in the name-based version, with Prefix deciding
            /// whether "lastItem." is added. For the two User navigations it points the next node's
            /// provider Path at this Path plus the navigation name, loads the related user when it
            /// is null and a context exists, then asks the next node without prefix and adds
            /// "lastItem." only when the answer is a path. If that node renders a column C as Path
            /// plus name, the result is "lastItem.User_FromUserID.C".
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
	            suc = true;
                // When the previous node navigates into an entity, only the last Path segment is
                // read from item.
                UserAssocInvitation outp = GetItem(item, Node.PrevBy!= null && Node.PrevBy.IsEntityAccess);
                switch (Node.Name) {
                    case "FromUserID":
                    term = true;
                    if (Prefix) return "lastItem." + Path + "FromUserID";
                    else return Path + "FromUserID";

                    case "ToUserID":
                    term = true;
                    if (Prefix) return "lastItem." + Path + "ToUserID";
                    else return Path + "ToUserID";

                    case "CreateDate":
                        expr = false;
                    term = true;
                    return outp.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";

                    case "CurrentStatus":
                    term = true;
                    if (outp.CurrentStatus == null) 
                    { 
                        expr = false; return "null";
                    }
                	if (Prefix) return "lastItem." + Path + "CurrentStatus";
                    else return Path + "CurrentStatus";

                    case "InvitationMessage":
                    term = true;
                    if (outp.InvitationMessage == null) 
                    { 
                        expr = false; return "null";
                    }
                	if (Prefix) return "lastItem." + Path + "InvitationMessage";
                    else return Path + "InvitationMessage";

                    case "LastStatusChange":
                        expr = false;
                    term = true;
                    if (outp.LastStatusChange == null) 
                    { 
                        expr = false; return "null";
                    }
                    return outp.LastStatusChange.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";

                    case "User_FromUserID":
					// A navigation needs a chosen following node; without one the lookup fails
					// with a null result.
					if (Node.CurrThenBy == null) {
	                    suc = false;
	                    return null;
	                }
                    steps++;
		            string lpath;
		            string lstr = Node.CurrThenBy.Provider.Path;
		            // The following node's provider resolves its column under the navigation path.
		            Node.CurrThenBy.Provider.Path = Path + "User_FromUserID.";
                    UserAssocInvitation tmp1 = outp;
		            // Loads the related user on demand; tmp1 is the same object as outp, so the
		            // loaded user stays on the item for later reads.
		            if (cntx != null && tmp1.User_FromUserID == null)
		            {
			            // The repository comes from the context's CurrentDBContext, which is cast
			            // to MembershipPlusRepoBase.
			            var tmprepo1 = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAssocInvitationRepo();
		                tmp1.User_FromUserID = tmprepo1.LoadUpperUser_FromUserID(cntx, tmp1);
		           }
	                if (Prefix) 
		            {
			            var _lpath1 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, outp, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
		                // The prefix is added only to path results; literals such as dates or
		                // "null" stay bare.
		                if ( expr) lpath = "lastItem." + _lpath1; else lpath = _lpath1;
	                }
	                else lpath = Node.CurrThenBy.Provider.GetEntityProperty(cntx, outp, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
		            // A failed inner lookup gives null with suc false.
		            if (suc) return lpath;
		            return null;

		            // Same steps as User_FromUserID, along the ToUserID navigation.
		            case "User_ToUserID":
					if (Node.CurrThenBy == null) {
	                    suc = false;
	                    return null;
	                }
                    steps++;
		            lstr = Node.CurrThenBy.Provider.Path;
		            Node.CurrThenBy.Provider.Path = Path + "User_ToUserID.";
                    UserAssocInvitation tmp2 = outp;
		            if (cntx != null && tmp2.User_ToUserID == null)
		            {
			            var tmprepo2 = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAssocInvitationRepo();
		                tmp2.User_ToUserID = tmprepo2.LoadUpperUser_ToUserID(cntx, tmp2);
		           }
	                if (Prefix) 
		            {
			            var _lpath2 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, outp, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
		                if ( expr) lpath = "lastItem." + _lpath2; else lpath = _lpath2;
	                }
	                else lpath = Node.CurrThenBy.Provider.GetEntityProperty(cntx, outp, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
		            if (suc) return lpath;
		            return null;

                    default:
                    suc = false;
                    return "";
                }
            }

            /// <summary>
            /// Resolves by reflection the entity that Path points to. A blank Path returns item
            /// itself. Otherwise "A.B." splits into ["A", "B"]; with last true only item.B is read,
            /// otherwise item.A and then its B. The result is cast with as, so anything that is not
            /// a UserAssocInvitation comes back null.
            /// </summary>
            protected UserAssocInvitation GetItem(object item, bool last)
            {
                if (Path.Trim() == "") return item as UserAssocInvitation;
                else {
                    string[] names = Path.TrimEnd('.').Split('.');
                    object res = item;
                    if (last) {
                        var prp = res.GetType().GetProperty(names[names.Length - 1]);
                        res = prp.GetValue(res, null);
                    }
                    else {
                        for (int i = 0; i < names.Length; i++)
                        {
                            var prp =  res.GetType().GetProperty(names[i]);
                            res = prp.GetValue(res, null);
                        }
                    }
                    return res as UserAssocInvitation;
                }
            }

            #region Query generation methods.

            /// <summary>
            /// Uses the cached predicate for pexpr when one exists.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr)
            {
                InitQuery(pexpr, false);
            }

            /// <summary>
            /// Prepares the current filter for pexpr, taken from the static Predicates cache, or
            /// built fresh when missing or when refresh is set. A built predicate is combined with
            /// the global filter: with global B and filter F the result is (!d.IsRecorded || B)
            /// &amp;&amp; F, and with no F just (!d.IsRecorded || B). The entry stores the
            /// expression, FilterExprCode and the compiled delegate in that order, and the
            /// cache-hit branch reads them back by those positions.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr, bool refresh)
            {
                LocalFilterExpr = pexpr;
				ArrayList expresions;
				// A null filter is cached under _nullExprKey.
				IExpressionNode key = (pexpr != null? pexpr: QueryProvider._nullExprKey);
				// Lookup, build and store happen under one lock on the shared cache.
				lock (QueryProvider.Predicates)
				if (refresh || !QueryProvider.Predicates.TryGetValue(key, out expresions))
				{
				    expresions = new ArrayList();
                    Expression<Func<UserAssocInvitation, bool>> tmp = null;
                    if (pexpr != null)
                    {
						// The global filter's parameter is reused so both bodies can share one
						// lambda; without a global filter, a new parameter named d is made.
						ParameterExpression d = (BuildinFilter == null? Expression.Parameter(typeof(UserAssocInvitation), "d"): BuildinFilter.Parameters[0]);
                        Expression ex = pexpr.Output(d, out FilterExprCode);
                        tmp = Expression.Lambda<Func<UserAssocInvitation, bool>>(ex, d);  
	                }
                    else tmp = null;
                    // No global filter: the user filter stands alone, and when it is null GenQuery
                    // applies no filter.
                    if (BuildinFilter == null)
			        {
                        _currFilter = tmp;
				        _currFilter0 = (_currFilter == null? null: _currFilter.Compile());
                    }
                    else {
						if (tmp != null) {
						    var d = BuildinFilter.Parameters[0];
							// Rows whose IsRecorded is false pass the global part regardless, so
							// for them only F decides.
							var neX = Expression.Not(Expression.PropertyOrField(d, "IsRecorded"));
							var neX0 = Expression.OrElse(neX, BuildinFilter.Body);
	                        _currFilter = Expression.Lambda<Func<UserAssocInvitation, bool>>(Expression.AndAlso(neX0, tmp.Body), new ParameterExpression[] { d });
	                         _currFilter0 = _currFilter.Compile();
						}
						else {
							var d = BuildinFilter.Parameters[0];
							var neX = Expression.Not(Expression.PropertyOrField(d, "IsRecorded"));
							var neX0 = Expression.OrElse(neX, BuildinFilter.Body);
                            _currFilter = Expression.Lambda<Func<UserAssocInvitation, bool>>(neX0, new ParameterExpression[] { d });
	                        _currFilter0 = _currFilter.Compile();
						}
                    }
						
                    expresions.Add(_currFilter);
                    expresions.Add(FilterExprCode);
                    expresions.Add(_currFilter0);
                    // A refreshed key that is already cached is overwritten, since Add would throw
                    // on a duplicate key.
                    if (!refresh || !QueryProvider.Predicates.ContainsKey(key))
					  QueryProvider.Predicates.Add(key, expresions);
					else 
					  QueryProvider.Predicates[key] = expresions;
				} 
		        else
		        {
                    // Cache hit: the three parts are restored in the order they were stored.
                    _currFilter = expresions[0] as Expression<Func<UserAssocInvitation, bool>>;
                    FilterExprCode = expresions[1] as string;
                    _currFilter0 = expresions[2] as Func<UserAssocInvitation, bool>;
		        }
                // Kept for RepoSqlQuery, which renders the node itself rather than the compiled
                // predicate.
                CurrFilterExpr = pexpr;
            }

            /// <summary>
            /// Adds a global filter that all providers of this entity share, or clears it when
            /// pexpr is null. Calls accumulate: A and then B yield A &amp;&amp; B over one
            /// parameter. The Predicates cache is emptied in both cases, because its entries embed
            /// the previous global filter. The return value is the code text Output produces, or an
            /// empty string when clearing.
            /// </summary>
            public static string InitGlobalFilter(IExpressionNode pexpr)
            {
                string packCode;
                if (pexpr == null)
                {
                    if (Predicates != null) lock (Predicates) Predicates.Clear();
                    BuildinFilter = null;
                    BuildinFilter0 = null;
					return "";
                }
                else {
                    if (Predicates != null) lock (Predicates) Predicates.Clear();
                    if (BuildinFilter == null)
				    {
					    var d = Expression.Parameter(typeof(UserAssocInvitation), "d");
					    Expression ex = pexpr.Output(d, true, out packCode);
                        BuildinFilter = Expression.Lambda<Func<UserAssocInvitation, bool>>(ex, d); 
                        BuildinFilter0 = BuildinFilter.Compile();
                    }
                    else {
					    var d = BuildinFilter.Parameters[0];
					    var ex = pexpr.Output(d, true, out packCode);
					    // The new condition is ANDed onto the existing body, reusing its
					    // parameter.
					    var Ex = Expression.AndAlso(BuildinFilter.Body, ex);
                        BuildinFilter = Expression.Lambda<Func<UserAssocInvitation, bool>>(Ex, new ParameterExpression[] { d });
                        BuildinFilter0 = BuildinFilter.Compile();
                    }
                    return packCode;
                }
            }

            /// <summary>
            /// Drops one cached predicate so that the next InitQuery for that node rebuilds it.
            /// </summary>
            public void RemoveFilter(IExpressionNode key)
            {
                lock (QueryProvider.Predicates) QueryProvider.Predicates.Remove(key);
            }

            /// <summary>
            /// SQL counterpart of GenQuery: fills a SqlQueryExpr with ORDER BY text, joins and a
            /// filter clause instead of building LINQ. The steps follow GenQuery: lead order,
            /// tie-break keys, the seek after lastItem, then the current and context filters.
            /// Returns null with suc false when the seek text cannot be built or parsed.
            /// </summary>
            public SqlQueryExpr RepoSqlQuery(CallContext cntx, UserAssocInvitationRepoBase repo,
					IRepoSpecs rspecs, UserAssocInvitation lastItem, out bool suc , out SetRefTree joins)
            {
                // The User_ providers hold key tokens only; their names are derived once and kept
                // in _keys.
                if (_keys == null && _skeys != null)
                {
                    var kys = new List<string>();
                    foreach (var item in _skeys) kys.Add(item.Name);
                    _keys = kys.ToArray();
                }
                suc = true;
                SqlQueryExpr expr = new SqlQueryExpr();
			    joins = new SetRefTree();
                // The sorter writes its own ORDER BY part and registers the joins it needs.
                Sorter.ToSql(cntx, rspecs, expr, joins);
				
                if (_keys != null && _keys.Length > 0)
                {
					// The tie-break columns are the Sorter's ThenBys whose names appear in _keys.
					var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] fpath = Sorter.ForwardPath;
		            foreach (var item in cols)
		            {
		                // Columns reached through a navigation are skipped, so only the
		                // invitation's own columns tie-break.
		                if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess)) continue;
		                bool skip = false;
		                // A key whose name is already on the Sorter's ForwardPath is not ordered
		                // twice: with lead FromUserID and key ToUserID, ToUserID is added unless
		                // ForwardPath already holds a node of that name.
		                foreach (var k in fpath)
		                {
		                    if (k.Name == item.Name)
		                    {
		                        skip = true; break;
		                    }
		                }
		                if (!skip)
		                {
		                    // Tie-break columns take the lead's direction before writing their
		                    // ORDER BY part.
		                    item.CurrDir = Sorter.CurrDir;
		                    item.ToSql(cntx, rspecs, expr, joins);
		                }
		            }					
                }

                Expression<Func<UserAssocInvitation, bool>> pred = null;
                Func<UserAssocInvitation, bool> pred0 = null;
				ParameterExpression para;
                // Same parameter choice as GenQuery, so both can hit the same SeqFilters entry.
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserAssocInvitation), "d");
                    para = curr_lambda_para;
                }
                // Only the parsed seek root is used for SQL here; the compiled predicates are not
                // needed.
                IExpressionNode expr0 = GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
                if (!suc) return null;
#region call tosql() variant goes by QueryFromFromUserID, QueryFromToUserID, QueryFromCreateDate, QueryFromCurrentStatus, QueryFromLastStatusChange, QueryFromUser_FromUserID, QueryFromUser_ToUserID
                // Filter clause assembly: with seek S, filter F and context filter G the text
                // becomes "( S ) And ( F ) And ( G )". Missing parts are left out with the rest
                // wrapped the same way, and a lone part stays unwrapped.
                if (expr0 != null)
                {
					string exprkey;
					expr0.ToSql(cntx, rspecs, expr, joins, lastItem, false, out exprkey);
                    if (CurrFilterExpr != null)
                    {
                        SqlQueryExpr expr1 = new SqlQueryExpr();
                        // F is rendered into a separate SqlQueryExpr so that only its filter text
                        // is taken, while its joins still go into the shared tree.
                        CurrFilterExpr.ToSql(cntx, rspecs, expr1, joins, lastItem, false, out exprkey);
                        expr.FilterExpr.Insert(0, "( ");
                        expr.FilterExpr.Append(" ) And ( " + expr1.FilterExpr + " )");
                    }
					// The context filter is looked up by entity name and used only when it is an
					// expression node.
					if (cntx.ContextFilterExpr("UserAssocInvitation") != null && cntx.ContextFilterExpr("UserAssocInvitation") is IExpressionNode) {
						var glbFilter = cntx.ContextFilterExpr("UserAssocInvitation") as IExpressionNode;
						SqlQueryExpr expr1 = new SqlQueryExpr();
                        glbFilter.ToSql(cntx, rspecs, expr1, joins, lastItem, false, out exprkey);
                        // When F was added, S is already wrapped, so G is simply appended.
                        if (CurrFilterExpr != null) expr.FilterExpr.Append(" And ( " + expr1.FilterExpr + " )");
						else {
							expr.FilterExpr.Insert(0, "( ");
                            expr.FilterExpr.Append(" ) And ( " + expr1.FilterExpr + " )");
						}
                    }
                }
                else if (CurrFilterExpr != null)
                {
					string exprkey;
                    // No seek: F is written straight into expr.
                    CurrFilterExpr.ToSql(cntx, rspecs, expr, joins, lastItem, false, out exprkey);
					if (cntx.ContextFilterExpr("UserAssocInvitation") != null && cntx.ContextFilterExpr("UserAssocInvitation") is IExpressionNode) {
						var glbFilter = cntx.ContextFilterExpr("UserAssocInvitation") as IExpressionNode;
						SqlQueryExpr expr1 = new SqlQueryExpr();
                        glbFilter.ToSql(cntx, rspecs, expr1, joins, lastItem, false, out exprkey);
						expr.FilterExpr.Insert(0, "( ");
                        expr.FilterExpr.Append(" ) And ( " + expr1.FilterExpr + " )");
					}
                }
				else if (cntx.ContextFilterExpr("UserAssocInvitation") != null && cntx.ContextFilterExpr("UserAssocInvitation") is IExpressionNode) {
					var glbFilter = cntx.ContextFilterExpr("UserAssocInvitation") as IExpressionNode;
					string exprkey;
                    // Only the context filter applies, written directly into expr.
                    glbFilter.ToSql(cntx, rspecs, expr, joins, lastItem, false, out exprkey);
				}
#endregion call tosql() variant goes by QueryFromFromUserID, QueryFromToUserID, QueryFromCreateDate, QueryFromCurrentStatus, QueryFromLastStatusChange, QueryFromUser_FromUserID, QueryFromUser_ToUserID

                return expr;
            }

            #endregion
        } // End of Query provider class

        /// <summary>
        /// Defines a query object of the default key sort order for store model UserAssocInvitation
        /// </summary>
        public class QueryFromFromUserID : QueryProvider
        {
            /// <summary>
            /// keys names the tie-break columns; GetSortOptions passes ToUserID.
            /// </summary>
            public QueryFromFromUserID( string[] keys ) : base()
            {
				_keys = keys;
			}

			/// <summary>
			/// Copies share the same key array and carry p over.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				return new UserAssocInvitationRepoBase.QueryFromFromUserID(_keys) { p= p, _keys= _keys };
			}

            /// <summary>
            /// Query generation method for query method FromUserID
            /// </summary> 
            public override IEnumerable<UserAssocInvitation> GenQuery(CallContext cntx, UserAssocInvitation lastItem, out bool suc)
            {
                // Builds the ordered, filtered query for FromUserID: order Source by the column,
                // append the chosen following nodes, append the tie-break keys, then add the seek
                // and filter predicates. IQueryable sources get expression trees so the whole
                // query can be translated; other sequences get compiled delegates. Any failed step
                // returns null with suc false.
                IEnumerable<UserAssocInvitation> enm;
                suc = true;
				
			    // Sorter.Ascending chooses OrderBy or OrderByDescending; because enm is ordered
			    // from here on, later nodes add ThenBy steps.
			    if (Sorter.Ascending) {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderBy(d => d.FromUserID);
			        else enm = Source.OrderBy(d => d.FromUserID);
			    }
			    else {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderByDescending(d => d.FromUserID);
			        else enm = Source.OrderByDescending(d => d.FromUserID);
			    }
				
                // The rest of the chosen chain is appended by the nodes themselves.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref enm, out suc);
                    if (!suc) return null;
                }
				
				// Tie-break keys, chosen with the same rules as in RepoSqlQuery, are appended last
				// so that rows with equal values keep a fixed order.
				if (_keys != null && _keys.Length > 0)
				{
					var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] fpath = Sorter.ForwardPath;
		            foreach (var item in cols)
		            {
		                if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess)) continue;
		                bool skip = false;
		                foreach (var k in fpath)
		                {
		                    if (k.Name == item.Name)
		                    {
		                        skip = true; break;
		                    }
		                }
		                if (!skip)
		                {
		                    item.CurrDir = Sorter.CurrDir;
		                    SortNode dnode;
		                    // The lead's direction is passed explicitly and overrides the key
		                    // node's own.
		                    item.Node.Append(ref enm, Sorter.Ascending, out dnode, out suc);
		                    if (!suc) return null;
		                }
		            }					
				}

                Expression<Func<UserAssocInvitation, bool>> pred = null;
                Func<UserAssocInvitation, bool> pred0 = null;
                Func<UserAssocInvitation, bool> pred1 = null;
				ParameterExpression para;
                // Reusing the filter's parameter lets the seek body and the filter body be ANDed
                // into one lambda.
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserAssocInvitation), "d");
                    para = curr_lambda_para;
                }
                // Null pred with suc true means no seek applies, because lastItem was null.
                IExpressionNode expr0 = GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
                if (!suc) return null;
                // Four cases: seek and filter combine; filter alone is used as is; seek alone
                // stays; neither leaves the query unfiltered.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        // Expression form for queryable sequences.
                        pred = Expression.Lambda<Func<UserAssocInvitation, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { para });
#region call query grahp invokes
                        // Delegate form for in-memory sequences, calling both compiled predicates.
                        pred1 = d => pred0(d) && _currFilter0(d);
#endregion
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // Queryable sequences get the expression; others get the combined delegate when
                // one was built, otherwise the single compiled predicate.
                if (pred != null)
                    if (enm is IQueryable<UserAssocInvitation>) enm = (enm as IQueryable<UserAssocInvitation>).Where(pred);
                    else enm = enm.Where(pred1 != null? pred1: pred0);
				return enm;
			}
		}

        /// <summary>
        /// Defines a query object on the sort column ToUserID in store model UserAssocInvitation
        /// </summary>
        public class QueryFromToUserID : QueryProvider
        {
            /// <summary>
            /// keys names the tie-break columns; GetSortOptions passes FromUserID.
            /// </summary>
            public QueryFromToUserID( string[] keys ) : base()
            {
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// Copies share the same key array and carry p over.
				return new UserAssocInvitationRepoBase.QueryFromToUserID(_keys) { p= p, _keys= _keys };
			}

            /// <summary>
            /// Query generation method for query method ToUserID
            /// </summary> 
            public override IEnumerable<UserAssocInvitation> GenQuery(CallContext cntx, UserAssocInvitation lastItem, out bool suc)
            {
                // Same pipeline as QueryFromFromUserID.GenQuery, ordered by ToUserID first.
                IEnumerable<UserAssocInvitation> enm;
                suc = true;
				
			    // The first ordering is on ToUserID, in the Sorter's direction.
			    if (Sorter.Ascending) {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderBy(d => d.ToUserID);
			        else enm = Source.OrderBy(d => d.ToUserID);
			    }
			    else {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderByDescending(d => d.ToUserID);
			        else enm = Source.OrderByDescending(d => d.ToUserID);
			    }
				
                // Following nodes chosen after ToUserID are appended in chain order.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref enm, out suc);
                    if (!suc) return null;
                }
				
				// Tie-break keys not already on the forward path are appended with the lead
				// direction.
				if (_keys != null && _keys.Length > 0)
				{
					var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] fpath = Sorter.ForwardPath;
		            foreach (var item in cols)
		            {
		                if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess)) continue;
		                bool skip = false;
		                foreach (var k in fpath)
		                {
		                    if (k.Name == item.Name)
		                    {
		                        skip = true; break;
		                    }
		                }
		                if (!skip)
		                {
		                    item.CurrDir = Sorter.CurrDir;
		                    SortNode dnode;
		                    item.Node.Append(ref enm, Sorter.Ascending, out dnode, out suc);
		                    if (!suc) return null;
		                }
		            }					
				}

                Expression<Func<UserAssocInvitation, bool>> pred = null;
                Func<UserAssocInvitation, bool> pred0 = null;
                Func<UserAssocInvitation, bool> pred1 = null;
				ParameterExpression para;
                // Parameter choice matches RepoSqlQuery so seek cache entries can be shared.
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserAssocInvitation), "d");
                    para = curr_lambda_para;
                }
                // Seek predicate after lastItem on the ToUserID order with its keys.
                IExpressionNode expr0 = GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
                if (!suc) return null;
                // Filter and seek are combined in expression form and in delegate form, as in the
                // FromUserID provider.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserAssocInvitation, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { para });
#region call query grahp invokes
                        pred1 = d => pred0(d) && _currFilter0(d);
#endregion
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // The expression goes to queryable sequences, a delegate to the rest.
                if (pred != null)
                    if (enm is IQueryable<UserAssocInvitation>) enm = (enm as IQueryable<UserAssocInvitation>).Where(pred);
                    else enm = enm.Where(pred1 != null? pred1: pred0);
				return enm;
			}
		}

        /// <summary>
        /// Defines a query object on the sort column CreateDate in store model UserAssocInvitation
        /// </summary>
        public class QueryFromCreateDate : QueryProvider
        {
            /// <summary>
            /// GetSortOptions passes both key columns here, so equal dates are resolved by the full
            /// composite key.
            /// </summary>
            public QueryFromCreateDate( string[] keys ) : base()
            {
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// Copies share the same key array and carry p over.
				return new UserAssocInvitationRepoBase.QueryFromCreateDate(_keys) { p= p, _keys= _keys };
			}

            /// <summary>
            /// Query generation method for query method CreateDate
            /// </summary> 
            public override IEnumerable<UserAssocInvitation> GenQuery(CallContext cntx, UserAssocInvitation lastItem, out bool suc)
            {
                // Same pipeline as the FromUserID provider, with CreateDate as the leading order.
                IEnumerable<UserAssocInvitation> enm;
                suc = true;
				
			    // CreateDate is a non-nullable DateTime, so no null handling is needed in this
			    // ordering.
			    if (Sorter.Ascending) {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderBy(d => d.CreateDate);
			        else enm = Source.OrderBy(d => d.CreateDate);
			    }
			    else {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderByDescending(d => d.CreateDate);
			        else enm = Source.OrderByDescending(d => d.CreateDate);
			    }
				
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref enm, out suc);
                    if (!suc) return null;
                }
				
				// Both key columns are candidates for tie-breaking here, each skipped if already
				// on the forward path.
				if (_keys != null && _keys.Length > 0)
				{
					var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] fpath = Sorter.ForwardPath;
		            foreach (var item in cols)
		            {
		                if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess)) continue;
		                bool skip = false;
		                foreach (var k in fpath)
		                {
		                    if (k.Name == item.Name)
		                    {
		                        skip = true; break;
		                    }
		                }
		                if (!skip)
		                {
		                    item.CurrDir = Sorter.CurrDir;
		                    SortNode dnode;
		                    item.Node.Append(ref enm, Sorter.Ascending, out dnode, out suc);
		                    if (!suc) return null;
		                }
		            }					
				}

                Expression<Func<UserAssocInvitation, bool>> pred = null;
                Func<UserAssocInvitation, bool> pred0 = null;
                Func<UserAssocInvitation, bool> pred1 = null;
				ParameterExpression para;
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    // A parameter is created once per provider and reused when no filter exists.
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserAssocInvitation), "d");
                    para = curr_lambda_para;
                }
                IExpressionNode expr0 = GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserAssocInvitation, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { para });
#region call query grahp invokes
                        pred1 = d => pred0(d) && _currFilter0(d);
#endregion
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // The filtered, ordered sequence is returned unevaluated; nothing runs until the
                // caller enumerates it.
                if (pred != null)
                    if (enm is IQueryable<UserAssocInvitation>) enm = (enm as IQueryable<UserAssocInvitation>).Where(pred);
                    else enm = enm.Where(pred1 != null? pred1: pred0);
				return enm;
			}
		}

        /// <summary>
        /// Defines a query object on the sort column CurrentStatus in store model UserAssocInvitation
        /// </summary>
        public class QueryFromCurrentStatus : QueryProvider
        {
            /// <summary>
            /// Tie-breaks on both key columns, as GetSortOptions passes them.
            /// </summary>
            public QueryFromCurrentStatus( string[] keys ) : base()
            {
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// Copies share the same key array and carry p over.
				return new UserAssocInvitationRepoBase.QueryFromCurrentStatus(_keys) { p= p, _keys= _keys };
			}

            /// <summary>
            /// Query generation method for query method CurrentStatus
            /// </summary> 
            public override IEnumerable<UserAssocInvitation> GenQuery(CallContext cntx, UserAssocInvitation lastItem, out bool suc)
            {
                // Same pipeline as the FromUserID provider, ordered by CurrentStatus.
                IEnumerable<UserAssocInvitation> enm;
                suc = true;
				
			    // CurrentStatus is a string that may be null; for in-memory sequences the default
			    // string comparer puts nulls first in ascending order.
			    if (Sorter.Ascending) {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderBy(d => d.CurrentStatus);
			        else enm = Source.OrderBy(d => d.CurrentStatus);
			    }
			    else {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderByDescending(d => d.CurrentStatus);
			        else enm = Source.OrderByDescending(d => d.CurrentStatus);
			    }
				
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref enm, out suc);
                    if (!suc) return null;
                }
				
				// Tie-break keys make rows with the same status appear in composite-key order.
				if (_keys != null && _keys.Length > 0)
				{
					var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] fpath = Sorter.ForwardPath;
		            foreach (var item in cols)
		            {
		                if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess)) continue;
		                bool skip = false;
		                foreach (var k in fpath)
		                {
		                    if (k.Name == item.Name)
		                    {
		                        skip = true; break;
		                    }
		                }
		                if (!skip)
		                {
		                    item.CurrDir = Sorter.CurrDir;
		                    SortNode dnode;
		                    item.Node.Append(ref enm, Sorter.Ascending, out dnode, out suc);
		                    if (!suc) return null;
		                }
		            }					
				}

                Expression<Func<UserAssocInvitation, bool>> pred = null;
                Func<UserAssocInvitation, bool> pred0 = null;
                Func<UserAssocInvitation, bool> pred1 = null;
				ParameterExpression para;
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserAssocInvitation), "d");
                    para = curr_lambda_para;
                }
                // The seek text renders a null status as "null", as the GetEntityProperty cases
                // show.
                IExpressionNode expr0 = GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
                if (!suc) return null;
                // Predicate combination mirrors the other column providers.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserAssocInvitation, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { para });
#region call query grahp invokes
                        pred1 = d => pred0(d) && _currFilter0(d);
#endregion
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                    if (enm is IQueryable<UserAssocInvitation>) enm = (enm as IQueryable<UserAssocInvitation>).Where(pred);
                    else enm = enm.Where(pred1 != null? pred1: pred0);
				return enm;
			}
		}

        /// <summary>
        /// Defines a query object on the sort column LastStatusChange in store model UserAssocInvitation
        /// </summary>
        public class QueryFromLastStatusChange : QueryProvider
        {
            /// <summary>
            /// Tie-breaks on both key columns.
            /// </summary>
            public QueryFromLastStatusChange( string[] keys ) : base()
            {
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// Copies share the same key array and carry p over.
				return new UserAssocInvitationRepoBase.QueryFromLastStatusChange(_keys) { p= p, _keys= _keys };
			}

            /// <summary>
            /// Query generation method for query method LastStatusChange
            /// </summary> 
            public override IEnumerable<UserAssocInvitation> GenQuery(CallContext cntx, UserAssocInvitation lastItem, out bool suc)
            {
                // Same pipeline as the FromUserID provider, ordered by LastStatusChange.
                IEnumerable<UserAssocInvitation> enm;
                suc = true;
				
			    // LastStatusChange is DateTime?; in memory, the default comparer for nullable
			    // values puts missing values before any date in ascending order.
			    if (Sorter.Ascending) {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderBy(d => d.LastStatusChange);
			        else enm = Source.OrderBy(d => d.LastStatusChange);
			    }
			    else {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).OrderByDescending(d => d.LastStatusChange);
			        else enm = Source.OrderByDescending(d => d.LastStatusChange);
			    }
				
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref enm, out suc);
                    if (!suc) return null;
                }
				
				// Tie-break keys give rows that share a change time, or have none, a fixed order.
				if (_keys != null && _keys.Length > 0)
				{
					var cols = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					SortToken[] fpath = Sorter.ForwardPath;
		            foreach (var item in cols)
		            {
		                if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess)) continue;
		                bool skip = false;
		                foreach (var k in fpath)
		                {
		                    if (k.Name == item.Name)
		                    {
		                        skip = true; break;
		                    }
		                }
		                if (!skip)
		                {
		                    item.CurrDir = Sorter.CurrDir;
		                    SortNode dnode;
		                    item.Node.Append(ref enm, Sorter.Ascending, out dnode, out suc);
		                    if (!suc) return null;
		                }
		            }					
				}

                Expression<Func<UserAssocInvitation, bool>> pred = null;
                Func<UserAssocInvitation, bool> pred0 = null;
                Func<UserAssocInvitation, bool> pred1 = null;
				ParameterExpression para;
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserAssocInvitation), "d");
                    para = curr_lambda_para;
                }
                // The seek text renders a missing change time as "null", as the GetEntityProperty
                // cases show.
                IExpressionNode expr0 = GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserAssocInvitation, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { para });
#region call query grahp invokes
                        pred1 = d => pred0(d) && _currFilter0(d);
#endregion
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // Queryable sequences get the expression; others get the delegate.
                if (pred != null)
                    if (enm is IQueryable<UserAssocInvitation>) enm = (enm as IQueryable<UserAssocInvitation>).Where(pred);
                    else enm = enm.Where(pred1 != null? pred1: pred0);
				return enm;
			}
		}

        /// <summary>
        /// Defines a query object on the link table User to access column FromUserID in store model UserAssocInvitation
        /// </summary>
        public class QueryFromUser_FromUserID : QueryProvider
        {
            /// <summary>
            /// Reports the User set as its set type while its parent stays the invitation set.
            /// </summary>
            public override string SetTypeID { get { return "UserSetDS"; } }

            public override string ParentSetTypeID { get { return "UserAssocInvitationSetDS"; } }

            /// <summary>
            /// Takes the key tokens built in GetSortOptions; names are derived from them when
            /// needed.
            /// </summary>
            public QueryFromUser_FromUserID(SortToken[] keys) : base()
            {
				_skeys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// Copies share the same token array and carry p over.
				return new UserAssocInvitationRepoBase.QueryFromUser_FromUserID(_skeys) { p= p, _skeys= _skeys };
			}

            /// <summary>
            /// Query generation method for query method User_FromUserID
            /// </summary> 
            public override IEnumerable<UserAssocInvitation> GenQuery(CallContext cntx, UserAssocInvitation lastItem, out bool suc)
            {
                // Ordering through the User navigation: the Sorter's own node chain supplies the
                // order, and the key tokens follow as tie-breakers before the seek and filter
                // predicates are added.
                IEnumerable<UserAssocInvitation> enm;
                suc = true;
			    // The identity projection adds no order, leaving all ordering to the node chain
			    // appended next; both directions do the same thing here.
			    if (Sorter.Ascending) {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).Select(d => d);
			        else enm = Source.Select(d => d);
			    }
			    else {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).Select(d => d);
			        else enm = Source.Select(d => d);
			    }
                SortNode lnode;
                // The navigation node walks into the related entity and reports through lnode the
                // node that actually ordered the sequence.
                Sorter.Node.Append(ref enm, Sorter.Ascending, out lnode, out suc);
                if (!suc) return null;
                // Nodes chosen after that inner node are appended from there.
                if (lnode != null && lnode.CurrThenBy != null)
                {
                    lnode.CurrThenBy.UpdateQuery(ref enm, out suc);
                    if (!suc) return null;
                }
				
                // Every key token is appended in array order with the lead direction, with no
                // forward-path check as the column providers have.
                if (_skeys != null && _skeys.Length > 0)
                {
		            foreach (var item in _skeys)
		            {
				        item.Node.Append(ref enm, Sorter.Ascending, out lnode, out suc);
			            if (!suc) return null;
		            }					
                }
				
                Expression<Func<UserAssocInvitation, bool>> pred = null;
                Func<UserAssocInvitation, bool> pred0 = null;
                Func<UserAssocInvitation, bool> pred1 = null;
				ParameterExpression para;
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserAssocInvitation), "d");
                    para = curr_lambda_para;
                }
                // Key names are derived from the tokens on each call for the seek predicate.
                List<string> keys = new List<string>();
                if (_skeys != null)
                foreach (var item in _skeys) keys.Add(item.Name);
                IExpressionNode expr0 = GenSeqPredicates(cntx, lastItem, keys.ToArray(), para, out pred, out pred0, out suc);
                if (!suc) return null;
                // Predicate combination mirrors the column providers.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserAssocInvitation, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { para });
#region call query grahp invokes
                        pred1 = d => pred0(d) && _currFilter0(d);
#endregion
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // The expression goes to queryable sequences, a delegate to the rest.
                if (pred != null)
                    if (enm is IQueryable<UserAssocInvitation>) enm = (enm as IQueryable<UserAssocInvitation>).Where(pred);
                    else enm = enm.Where(pred1 != null? pred1: pred0);
                return enm;
            }
		}

        /// <summary>
        /// Defines a query object on the link table User to access column ToUserID in store model UserAssocInvitation
        /// </summary>
        public class QueryFromUser_ToUserID : QueryProvider
        {
            /// <summary>
            /// Reports the User set as its set type while its parent stays the invitation set.
            /// </summary>
            public override string SetTypeID { get { return "UserSetDS"; } }

            public override string ParentSetTypeID { get { return "UserAssocInvitationSetDS"; } }

            /// <summary>
            /// Takes the key tokens built in GetSortOptions.
            /// </summary>
            public QueryFromUser_ToUserID(SortToken[] keys) : base()
            {
				_skeys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				// Copies share the same token array and carry p over.
				return new UserAssocInvitationRepoBase.QueryFromUser_ToUserID(_skeys) { p= p, _skeys= _skeys };
			}

            /// <summary>
            /// Query generation method for query method User_ToUserID
            /// </summary> 
            public override IEnumerable<UserAssocInvitation> GenQuery(CallContext cntx, UserAssocInvitation lastItem, out bool suc)
            {
                // Same pipeline as QueryFromUser_FromUserID, through the ToUserID navigation.
                IEnumerable<UserAssocInvitation> enm;
                suc = true;
			    if (Sorter.Ascending) {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).Select(d => d);
			        else enm = Source.Select(d => d);
			    }
			    else {
			        if (Source is IQueryable<UserAssocInvitation>) enm = (Source as IQueryable<UserAssocInvitation>).Select(d => d);
			        else enm = Source.Select(d => d);
			    }
                SortNode lnode;
                // The navigation node walks into the related user and returns the node that did
                // the ordering.
                Sorter.Node.Append(ref enm, Sorter.Ascending, out lnode, out suc);
                if (!suc) return null;
                if (lnode != null && lnode.CurrThenBy != null)
                {
                    lnode.CurrThenBy.UpdateQuery(ref enm, out suc);
                    if (!suc) return null;
                }
				
                // All key tokens are appended in array order with the lead direction.
                if (_skeys != null && _skeys.Length > 0)
                {
		            foreach (var item in _skeys)
		            {
				        item.Node.Append(ref enm, Sorter.Ascending, out lnode, out suc);
			            if (!suc) return null;
		            }					
                }
				
                Expression<Func<UserAssocInvitation, bool>> pred = null;
                Func<UserAssocInvitation, bool> pred0 = null;
                Func<UserAssocInvitation, bool> pred1 = null;
				ParameterExpression para;
                if (_currFilter != null) para = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null) curr_lambda_para = Expression.Parameter(typeof(UserAssocInvitation), "d");
                    para = curr_lambda_para;
                }
                // Key names are derived from the tokens for the seek predicate.
                List<string> keys = new List<string>();
                if (_skeys != null)
                foreach (var item in _skeys) keys.Add(item.Name);
                IExpressionNode expr0 = GenSeqPredicates(cntx, lastItem, keys.ToArray(), para, out pred, out pred0, out suc);
                if (!suc) return null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<UserAssocInvitation, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] { para });
#region call query grahp invokes
                        pred1 = d => pred0(d) && _currFilter0(d);
#endregion
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                    if (enm is IQueryable<UserAssocInvitation>) enm = (enm as IQueryable<UserAssocInvitation>).Where(pred);
                    else enm = enm.Where(pred1 != null? pred1: pred0);
                return enm;
            }
		}

        /// <summary>
        /// Defines sort method on FromUserID.
        /// </summary>
        public class FromUserIDSort : SortNode
		{
		    /// <summary>
		    /// The parameterless form is what CreateNode uses; its flags keep their defaults.
		    /// </summary>
		    public FromUserIDSort() : base() { }

		    /// <summary>
		    /// Sets the nullable, wrapped and named flags inherited from SortNode.
		    /// </summary>
		    public FromUserIDSort(bool nullable, bool wrapped, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }

		    /// <summary>
		    /// Also sets IsBool; the four-flag form is the one the sibling nodes' loadOptions use.
		    /// </summary>
		    public FromUserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

            /// <summary>
            /// A fresh default node of the same kind.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new UserAssocInvitationRepoBase.FromUserIDSort();
            }

            /// <summary>
            /// Name is what _buildSorter and the key filters match against.
            /// </summary>
            public override string Name { get { return "FromUserID"; } }

            public override string Property { get { return "FromUserID"; } }

            /// <summary>
            /// A column node ends any navigation chain: Next is always null and setting it does
            /// nothing.
            /// </summary>
            public override SortNode Next { get { return null;} set {} }

            /// <summary>
            /// Appends this column, then recurses into the chosen following node; the chain stops
            /// at a node with no CurrThenBy or on failure.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode node;
                Append(ref Enum, out node, out Suc);
                if (node.CurrThenBy != null && Suc) node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            /// <summary>
            /// Passing null lets the node use its own Ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
			
            /// <summary>
            /// Adds an order on FromUserID. The key is read from the parameter directly, or from
            /// Provider.Accessor when a navigation node has set one, giving an expression such as
            /// d.X.FromUserID. The sequence's runtime type picks the call: IOrderedQueryable gets
            /// ThenBy, other IQueryable gets OrderBy, IOrderedEnumerable gets ThenBy, anything else
            /// gets OrderBy. A list already ordered by CreateDate is an IOrderedEnumerable, so
            /// FromUserID becomes its ThenBy.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				// An explicit direction, as passed for tie-break keys, overrides the node's own.
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                Expression<Func<T, string>> lamda; 
                ParameterExpression p;
                // The value in Provider.p is reused when present so the key lambda binds to the
                // same parameter a navigation path was built on.
                if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
                else p = Provider.p;
                Func<T, string> lamda0;
                if (Provider.Accessor == null) {
                     var prop = Expression.PropertyOrField(p, "FromUserID");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, string>>;
                }
                else {
                     var prop = Expression.PropertyOrField(Provider.Accessor, "FromUserID");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, string>>;
                }

                // Compiled every time, and used only when the sequence is not queryable.
                lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);
                }

            /// <summary>
            /// Called by navigation nodes with the parameter and the accessor expression for the
            /// related entity; it stores the parameter on the provider and reads FromUserID from
            /// that accessor. The ordering choice is the same as in the other Append.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                Provider.p = p;
                var lamda = Expression.Lambda(Expression.PropertyOrField(cac, "FromUserID"), p) as Expression<Func<T, string>>;
                var lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);            
            }

		    /// <summary>
		    /// Adds this column to the ORDER BY text, with ", " before it when text already exists.
		    /// Without a join path the column is qualified by the schema-mapped table name in the
		    /// dialect's identifier quotes; after a navigation node has set PathAppended, the join
		    /// alias path is used instead. With quotes "[" and "]", the column part reads
		    /// [UserAssocInvitations].[FromUserID] ASC.
		    /// </summary>
		    public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		    {
			    string prextxt = ""; if (sqlexpr.OrderExpr.Length > 0 ) prextxt = ", ";
	            if (!sqlexpr.PathAppended) 
		            sqlexpr.OrderExpr.Append(prextxt + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssocInvitations" + rspecs._erq + "." + rspecs._elq + "FromUserID" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
	            else
		            sqlexpr.OrderExpr.Append(prextxt + sqlexpr.CurrentPath + rspecs._elq + "FromUserID" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
            }

            /// <summary>
            /// Builds the nodes that may follow FromUserID: the other four columns and both User
            /// navigations. Below the top chain these are marked as not top-level, and the first
            /// current-table node among the previous node's ThenBys is appended too.
            /// </summary>
            protected override void loadOptions()
            {
				// CurrentStatus and LastStatusChange carry the same nullable flags as in
				// GetSortOptions.
				List<SortNode> lst = new List<SortNode>() {
				      new ToUserIDSort(false, false, false, false), 
					  new CreateDateSort(false, false, false, false), 
					  new CurrentStatusSort(true, false, false, false), 
					  new LastStatusChangeSort(true, true, false, false)
				};

				// Navigation nodes come after the plain columns, which is the order NextSorters
				// lists them in.
				lst.AddRange( new SortNode[] { 
				      new User_FromUserIDSort(false, false, false), 
					  new User_ToUserIDSort(false, false, false)
				});

		        // Only nested chains are touched; top-level lists keep their defaults.
		        if (!IsTopChain)
		        {
		           foreach (SortNode i in lst) {
			           SortNode cro = i;
			           cro.IsTopChain = false;
                   }
		           // Taking only the first current-table node adds at most one such entry.
		           if (PrevBy != null) {
		               foreach (SortNode i in PrevBy.ThenBys)
		               {
			               SortNode cro = i;
		                   if (cro is CurrTableSortBase)
		                   {
			                   lst.Add(cro);
			                   break;
		                   }
		               }
		           }
			    }
			    // The ThenBys consulted by _buildSorter and NextSorters come from here.
			    _thenBys = lst.ToArray();
            }
        }

        /// <summary>
        /// Defines sort method on ToUserID.
        /// </summary>
        public class ToUserIDSort : SortNode
		{
		    /// <summary>
		    /// The parameterless form is what CreateNode uses.
		    /// </summary>
		    public ToUserIDSort() : base() { }

		    public ToUserIDSort(bool nullable, bool wrapped, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }

		    public ToUserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

            public override SortNode CreateNode()
            {
                return new UserAssocInvitationRepoBase.ToUserIDSort();
            }

            public override string Name { get { return "ToUserID"; } }

            public override string Property { get { return "ToUserID"; } }

            /// <summary>
            /// A column node: Next is always null and setting it does nothing.
            /// </summary>
            public override SortNode Next { get { return null;} set {} }

            /// <summary>
            /// Appends ToUserID, then the chosen following nodes in order.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode node;
                Append(ref Enum, out node, out Suc);
                if (node.CurrThenBy != null && Suc) node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
			
            /// <summary>
            /// Same ordering choice as FromUserIDSort, keyed on ToUserID.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                Expression<Func<T, string>> lamda; 
                ParameterExpression p;
                if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
                else p = Provider.p;
                Func<T, string> lamda0;
                // Without an accessor the key is read straight from the parameter; with one, from
                // the navigation path.
                if (Provider.Accessor == null) {
                     var prop = Expression.PropertyOrField(p, "ToUserID");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, string>>;
                }
                else {
                     var prop = Expression.PropertyOrField(Provider.Accessor, "ToUserID");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, string>>;
                }

                lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);
                }

            /// <summary>
            /// Navigation form: reads ToUserID through the accessor it is handed.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                Provider.p = p;
                var lamda = Expression.Lambda(Expression.PropertyOrField(cac, "ToUserID"), p) as Expression<Func<T, string>>;
                var lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);
            }

		    /// <summary>
		    /// Adds ToUserID to the ORDER BY text, qualified by the table name or by the current
		    /// join path.
		    /// </summary>
		    public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		    {
			    string prextxt = ""; if (sqlexpr.OrderExpr.Length > 0 ) prextxt = ", ";
	            if (!sqlexpr.PathAppended) 
		            sqlexpr.OrderExpr.Append(prextxt + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssocInvitations" + rspecs._erq + "." + rspecs._elq + "ToUserID" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
	            else
		            sqlexpr.OrderExpr.Append(prextxt + sqlexpr.CurrentPath + rspecs._elq + "ToUserID" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
            }

            /// <summary>
            /// Followers of ToUserID: the other four columns, then both User navigations.
            /// </summary>
            protected override void loadOptions()
            {
				List<SortNode> lst = new List<SortNode>() {
				      new FromUserIDSort(false, false, false, false), 
					  new CreateDateSort(false, false, false, false), 
					  new CurrentStatusSort(true, false, false, false), 
					  new LastStatusChangeSort(true, true, false, false)
				};

				lst.AddRange( new SortNode[] { 
				      new User_FromUserIDSort(false, false, false), 
					  new User_ToUserIDSort(false, false, false)
				});

		        // Nested chains mark their options as not top-level and borrow one current-table
		        // node from the previous node.
		        if (!IsTopChain)
		        {
		           foreach (SortNode i in lst) {
			           SortNode cro = i;
			           cro.IsTopChain = false;
                   }
		           if (PrevBy != null) {
		               foreach (SortNode i in PrevBy.ThenBys)
		               {
			               SortNode cro = i;
		                   if (cro is CurrTableSortBase)
		                   {
			                   lst.Add(cro);
			                   break;
		                   }
		               }
		           }
			    }
			    _thenBys = lst.ToArray();
            }
        }

        /// <summary>
        /// Defines sort method on CreateDate.
        /// </summary>
        public class CreateDateSort : SortNode
		{
		    /// <summary>
		    /// The parameterless form is what CreateNode uses.
		    /// </summary>
		    public CreateDateSort() : base() { }

		    public CreateDateSort(bool nullable, bool wrapped, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }

		    public CreateDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

            public override SortNode CreateNode()
            {
                return new UserAssocInvitationRepoBase.CreateDateSort();
            }

            public override string Name { get { return "CreateDate"; } }

            public override string Property { get { return "CreateDate"; } }

            public override SortNode Next { get { return null;} set {} }

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode node;
                Append(ref Enum, out node, out Suc);
                if (node.CurrThenBy != null && Suc) node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
			
            /// <summary>
            /// Orders by CreateDate using the same queryable or in-memory choice as the other
            /// column nodes.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                // The key type is DateTime, so the lambda cast must match it exactly or it yields
                // null.
                Expression<Func<T, DateTime>> lamda; 
                ParameterExpression p;
                if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
                else p = Provider.p;
                Func<T, DateTime> lamda0;
                if (Provider.Accessor == null) {
                     var prop = Expression.PropertyOrField(p, "CreateDate");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, DateTime>>;
                }
                else {
                     var prop = Expression.PropertyOrField(Provider.Accessor, "CreateDate");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, DateTime>>;
                }

                lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);
                }

            /// <summary>
            /// Navigation form: reads CreateDate through the accessor it is handed.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                Provider.p = p;
                var lamda = Expression.Lambda(Expression.PropertyOrField(cac, "CreateDate"), p) as Expression<Func<T, DateTime>>;
                var lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);            
            }

		    /// <summary>
		    /// Adds CreateDate to the ORDER BY text in the same format as the other columns.
		    /// </summary>
		    public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		    {
			    string prextxt = ""; if (sqlexpr.OrderExpr.Length > 0 ) prextxt = ", ";
	            if (!sqlexpr.PathAppended) 
		            sqlexpr.OrderExpr.Append(prextxt + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssocInvitations" + rspecs._erq + "." + rspecs._elq + "CreateDate" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
	            else
		            sqlexpr.OrderExpr.Append(prextxt + sqlexpr.CurrentPath + rspecs._elq + "CreateDate" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
            }

            /// <summary>
            /// Followers of CreateDate: the two key columns, the two status columns, then both User
            /// navigations.
            /// </summary>
            protected override void loadOptions()
            {
				List<SortNode> lst = new List<SortNode>() {
				      new FromUserIDSort(false, false, false, false), 
					  new ToUserIDSort(false, false, false, false), 
					  new CurrentStatusSort(true, false, false, false), 
					  new LastStatusChangeSort(true, true, false, false)
				};

				lst.AddRange( new SortNode[] { 
				      new User_FromUserIDSort(false, false, false), 
					  new User_ToUserIDSort(false, false, false)
				});

		        if (!IsTopChain)
		        {
		           foreach (SortNode i in lst) {
			           SortNode cro = i;
			           cro.IsTopChain = false;
                   }
		           if (PrevBy != null) {
		               foreach (SortNode i in PrevBy.ThenBys)
		               {
			               SortNode cro = i;
		                   if (cro is CurrTableSortBase)
		                   {
			                   lst.Add(cro);
			                   break;
		                   }
		               }
		           }
			    }
			    _thenBys = lst.ToArray();
            }
        }

        /// <summary>
        /// Defines sort method on CurrentStatus.
        /// </summary>
        public class CurrentStatusSort : SortNode
		{
		    /// <summary>
		    /// The parameterless form is what CreateNode uses.
		    /// </summary>
		    public CurrentStatusSort() : base() { }

		    public CurrentStatusSort(bool nullable, bool wrapped, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }

		    public CurrentStatusSort(bool nullable, bool wrapped, bool isbool, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

            public override SortNode CreateNode()
            {
                return new UserAssocInvitationRepoBase.CurrentStatusSort();
            }

            public override string Name { get { return "CurrentStatus"; } }

            public override string Property { get { return "CurrentStatus"; } }

            public override SortNode Next { get { return null;} set {} }

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode node;
                Append(ref Enum, out node, out Suc);
                if (node.CurrThenBy != null && Suc) node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
			
            /// <summary>
            /// Orders by the string CurrentStatus; in-memory sorting places nulls first when
            /// ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                Expression<Func<T, string>> lamda; 
                ParameterExpression p;
                if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
                else p = Provider.p;
                Func<T, string> lamda0;
                if (Provider.Accessor == null) {
                     var prop = Expression.PropertyOrField(p, "CurrentStatus");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, string>>;
                }
                else {
                     var prop = Expression.PropertyOrField(Provider.Accessor, "CurrentStatus");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, string>>;
                }

                lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);
                }

            /// <summary>
            /// Navigation form: reads CurrentStatus through the accessor it is handed.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                Provider.p = p;
                var lamda = Expression.Lambda(Expression.PropertyOrField(cac, "CurrentStatus"), p) as Expression<Func<T, string>>;
                var lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);
            }

		    /// <summary>
		    /// Adds CurrentStatus to the ORDER BY text; null placement is then up to the database.
		    /// </summary>
		    public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		    {
			    string prextxt = ""; if (sqlexpr.OrderExpr.Length > 0 ) prextxt = ", ";
	            if (!sqlexpr.PathAppended) 
		            sqlexpr.OrderExpr.Append(prextxt + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssocInvitations" + rspecs._erq + "." + rspecs._elq + "CurrentStatus" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
	            else
		            sqlexpr.OrderExpr.Append(prextxt + sqlexpr.CurrentPath + rspecs._elq + "CurrentStatus" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
            }

            /// <summary>
            /// Followers of CurrentStatus: the key columns, CreateDate, LastStatusChange, then both
            /// User navigations.
            /// </summary>
            protected override void loadOptions()
            {
				List<SortNode> lst = new List<SortNode>() {
				      new FromUserIDSort(false, false, false, false), 
					  new ToUserIDSort(false, false, false, false), 
					  new CreateDateSort(false, false, false, false), 
					  new LastStatusChangeSort(true, true, false, false)
				};

				lst.AddRange( new SortNode[] { 
				      new User_FromUserIDSort(false, false, false), 
					  new User_ToUserIDSort(false, false, false)
				});

		        if (!IsTopChain)
		        {
		           foreach (SortNode i in lst) {
			           SortNode cro = i;
			           cro.IsTopChain = false;
                   }
		           if (PrevBy != null) {
		               foreach (SortNode i in PrevBy.ThenBys)
		               {
			               SortNode cro = i;
		                   if (cro is CurrTableSortBase)
		                   {
			                   lst.Add(cro);
			                   break;
		                   }
		               }
		           }
			    }
			    _thenBys = lst.ToArray();
            }
        }

        /// <summary>
        /// Defines sort method on LastStatusChange.
        /// </summary>
        public class LastStatusChangeSort : SortNode
		{
		    /// <summary>
		    /// The parameterless form is what CreateNode uses.
		    /// </summary>
		    public LastStatusChangeSort() : base() { }

		    public LastStatusChangeSort(bool nullable, bool wrapped, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }

		    public LastStatusChangeSort(bool nullable, bool wrapped, bool isbool, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

            public override SortNode CreateNode()
            {
                return new UserAssocInvitationRepoBase.LastStatusChangeSort();
            }

            public override string Name { get { return "LastStatusChange"; } }

            public override string Property { get { return "LastStatusChange"; } }

            public override SortNode Next { get { return null;} set {} }

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode node;
                Append(ref Enum, out node, out Suc);
                if (node.CurrThenBy != null && Suc) node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
			
            /// <summary>
            /// Orders by the nullable LastStatusChange using the same type-based choice of call.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                // The key type is DateTime?, matching the nullable column; the cast on each lambda
                // depends on it.
                Expression<Func<T, DateTime?>> lamda; 
                ParameterExpression p;
                if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
                else p = Provider.p;
                Func<T, DateTime?> lamda0;
                if (Provider.Accessor == null) {
                     var prop = Expression.PropertyOrField(p, "LastStatusChange");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, DateTime?>>;
                }
                else {
                     var prop = Expression.PropertyOrField(Provider.Accessor, "LastStatusChange");
                     lamda = Expression.Lambda(prop, p) as Expression<Func<T, DateTime?>>;
                }

                lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);
                }

            /// <summary>
            /// Navigation form: reads LastStatusChange through the accessor it is handed.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
				bool asc = (Asc.HasValue? Asc.Value: Ascending);
                Provider.p = p;
                var lamda = Expression.Lambda(Expression.PropertyOrField(cac, "LastStatusChange"), p) as Expression<Func<T, DateTime?>>;
                var lamda0 = lamda.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lamda);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lamda);
                else if (Enum is IQueryable<T>)
                         if (asc) Enum = (Enum as IQueryable<T>).OrderBy(lamda);
                         else Enum = (Enum as IQueryable<T>).OrderByDescending(lamda);
                     else if (Enum is IOrderedEnumerable<T>)
                              if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lamda0);
                              else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lamda0);
                          else 
                              if (asc) Enum = Enum.OrderBy(lamda0);
                              else Enum = Enum.OrderByDescending(lamda0);
            }

		    /// <summary>
		    /// Adds LastStatusChange to the ORDER BY text.
		    /// </summary>
		    public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
		    {
			    string prextxt = ""; if (sqlexpr.OrderExpr.Length > 0 ) prextxt = ", ";
	            if (!sqlexpr.PathAppended) 
		            sqlexpr.OrderExpr.Append(prextxt + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssocInvitations" + rspecs._erq + "." + rspecs._elq + "LastStatusChange" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
	            else
		            sqlexpr.OrderExpr.Append(prextxt + sqlexpr.CurrentPath + rspecs._elq + "LastStatusChange" + rspecs._erq + " " + (this.Ascending? "ASC" : "DESC"));
            }

            /// <summary>
            /// Followers of LastStatusChange: the key columns, CreateDate, CurrentStatus, then both
            /// User navigations.
            /// </summary>
            protected override void loadOptions()
            {
				List<SortNode> lst = new List<SortNode>() {
				      new FromUserIDSort(false, false, false, false), 
					  new ToUserIDSort(false, false, false, false), 
					  new CreateDateSort(false, false, false, false), 
					  new CurrentStatusSort(true, false, false, false)
				};

				lst.AddRange( new SortNode[] { 
				      new User_FromUserIDSort(false, false, false), 
					  new User_ToUserIDSort(false, false, false)
				});

		        if (!IsTopChain)
		        {
		           foreach (SortNode i in lst) {
			           SortNode cro = i;
			           cro.IsTopChain = false;
                   }
		           if (PrevBy != null) {
		               foreach (SortNode i in PrevBy.ThenBys)
		               {
			               SortNode cro = i;
		                   if (cro is CurrTableSortBase)
		                   {
			                   lst.Add(cro);
			                   break;
		                   }
		               }
		           }
			    }
			    _thenBys = lst.ToArray();
            }
        }
        /// <summary>
        /// Defines table association accessing along sort method User_FromUserID
        /// </summary>
        public class User_FromUserIDSort : SortNode
		{
            /// <summary>
            /// The node of the related entity chosen to follow this navigation; Append does nothing
            /// while it is null.
            /// </summary>
            private SortNode _next = null;

            /// <summary>
            /// Carried over to copies by CreateCopy.
            /// </summary>
            protected UserRepoBase set = null;

            /// <summary>
            /// Defines constructor of the sort node User_FromUserIDSort
            /// </summary>
		    public User_FromUserIDSort() : base()
		    {
                // A navigation is never a top-level chain and always counts as entity access,
                // which makes NextSorters list names after it.
                IsEntityAccess = true;
			    IsTopChain = false;
		    }

            /// <summary>
            /// Defines constructor of the sort node User_FromUserIDSort
            /// </summary>
            public User_FromUserIDSort(bool nullable, bool wrapped, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsEntityAccess = true; IsItemNamed = isnamed; IsTopChain = false; }

            /// <summary>
            /// A fresh default node of the same kind.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new UserAssocInvitationRepoBase.User_FromUserIDSort();
            }

			/// <summary>
			/// Copies also keep set, which the base copy does not know about.
			/// </summary>
			public override SortNode CreateCopy()
			{
				SortNode v = base.CreateCopy();
				(v as UserAssocInvitationRepoBase.User_FromUserIDSort).set = set;
	            return v;
			}

            public override string Name { get { return "User_FromUserID"; } }

            public override string Property { get { return "User_FromUserID"; } }

            /// <summary>
            /// Unlike the column nodes, the following node can be set here.
            /// </summary>
            public override SortNode Next { get { return _next; } set { _next = value; } }

            /// <summary>
            /// Append returns no node when Next is null, hence the extra null check before
            /// recursing.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode node;
                Append(ref Enum, out node, out Suc);
                if (node != null && node.CurrThenBy != null && Suc) node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Starts a navigation from the invitation: builds the accessor d.User_FromUserID, or
            /// extends an existing Provider.Accessor, hands the parameter and accessor to Next's
            /// provider, and lets Next append its own ordering. With Next a column C, the sequence
            /// ends up ordered by d.User_FromUserID.C. With no Next nothing is appended and suc
            /// stays true.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Expression scac;
                    ParameterExpression p = null;
                    // The value in Provider.p is reused when present so the whole path binds to
                    // one parameter.
                    if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
                    else p = Provider.p;
                    if (Provider.Accessor == null) {
                        scac = Expression.PropertyOrField(p, "User_FromUserID");
                    }
                    else {
                        scac = Expression.PropertyOrField(Provider.Accessor, "User_FromUserID");
                    }
                    // Next's provider gets the parameter and accessor before Next appends, so any
                    // chain below it reads through this navigation.
                    Next.Provider.p = p;
                    Next.Provider.Accessor = scac;
                    Next.Append<T>(p, scac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Nested navigation: records the incoming parameter and accessor on this provider,
            /// extends the accessor by User_FromUserID, and passes both on to Next.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Provider.p = p;
                    Provider.Accessor = cac;
                    // A deeper path is built step by step: an incoming d.X becomes
                    // d.X.User_FromUserID.
                    cac = Expression.PropertyOrField(cac, "User_FromUserID");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Registers the join from UserAssocInvitations.FromUserID to Users.ID and makes it
            /// current. At the root it reuses or adds an entry in RefRoots; under another join it
            /// reuses or adds a child of the current reference, so the same navigation reached
            /// twice shares one join. Afterwards, columns write their ORDER BY text against this
            /// join's alias path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
			    SetRefInfo cref;
                if (joins.CurrentRef == null)
                {
				    // Looked up by MemberRef; a second entry with the same name would make
				    // SingleOrDefault throw.
				    cref = joins.RefRoots.Where(d => d.MemberRef == "User_FromUserID").SingleOrDefault();
			        if (cref == null) {
			            cref = new SetRefInfo();
			            cref.JointSetPath_ = rspecs.mapSchema("dbo");
			            cref.JointSetName_ = "Users";
			            cref.JointKeys_ = new string[] {"ID"};
			            cref.CurrSetPath_ = rspecs.mapSchema("dbo");
			            cref.CurrSetName_ = "UserAssocInvitations";
			            cref.CurrKeys_ = new string[] {"FromUserID"};
			            cref.MemberRef = "User_FromUserID";
				        joins.RefRoots.Add(cref);
			        }		
                }
                else {
				    // Under an existing join, the child list of the current reference is searched
				    // instead.
				    cref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "User_FromUserID").SingleOrDefault();
			        if (cref == null) {
			            cref = new SetRefInfo();
			            cref.JointSetPath_ = rspecs.mapSchema("dbo");
			            cref.JointSetName_ = "Users";
			            cref.JointKeys_ = new string[] {"ID"};
			            cref.CurrSetPath_ = rspecs.mapSchema("dbo");
			            cref.CurrSetName_ = "UserAssocInvitations";
			            cref.CurrKeys_ = new string[] {"FromUserID"};
			            cref.MemberRef = "User_FromUserID";
				        joins.CurrentRef.ChildRefs.Add(cref);
					    // The back link lets the alias path include the parent joins.
					    cref.ParentRef = joins.CurrentRef;
			        }		
                }
			    // Later nodes nest their joins under this one.
			    joins.CurrentRef = cref;
			    // The alias path joins the reference names with "_" and ends with a dot, ready for
			    // the column name.
			    sqlexpr.CurrentPath = cref.GetRefPath("_") + ".";
			    sqlexpr.PathAppended = true;
            }

		    /// <summary>
		    /// The nodes that may follow this navigation are the related User repository's sort
		    /// options, each marked as not top-level.
		    /// </summary>
		    protected override void loadOptions()
		    {
			    // The true argument asks UserRepoBase for its options in the form used under a
			    // navigation.
			    List<SortToken> tks = UserRepoBase.GetSortOptions(true);
            
			    List<SortNode> lst = new List<SortNode>();
			    foreach (var tk in tks)
			    {
				    lst.Add(tk.Node);
				    // Marking them not top-level keeps them out of top-level lists.
				    tk.Node.IsTopChain = false;
			    }
			    _thenBys = lst.ToArray();
		    }
		}
        /// <summary>
        /// Defines table association accessing along sort method User_ToUserID
        /// </summary>
        public class User_ToUserIDSort : SortNode
		{
            /// <summary>
            /// The node of the related entity chosen to follow this navigation.
            /// </summary>
            private SortNode _next = null;

            protected UserRepoBase set = null;

            /// <summary>
            /// Defines constructor of the sort node User_ToUserIDSort
            /// </summary>
		    public User_ToUserIDSort() : base()
		    {
                // Always entity access and never a top-level chain.
                IsEntityAccess = true;
			    IsTopChain = false;
		    }

            /// <summary>
            /// Defines constructor of the sort node User_ToUserIDSort
            /// </summary>
            public User_ToUserIDSort(bool nullable, bool wrapped, bool isnamed) : base() { IsNullable = nullable; IsNullWrapped = wrapped; IsEntityAccess = true; IsItemNamed = isnamed; IsTopChain = false; }

            public override SortNode CreateNode()
            {
                return new UserAssocInvitationRepoBase.User_ToUserIDSort();
            }

			public override SortNode CreateCopy()
			{
				SortNode v = base.CreateCopy();
				(v as UserAssocInvitationRepoBase.User_ToUserIDSort).set = set;
	            return v;
			}

            public override string Name { get { return "User_ToUserID"; } }

            public override string Property { get { return "User_ToUserID"; } }

            /// <summary>
            /// The following node can be set, as for User_FromUserID.
            /// </summary>
            public override SortNode Next { get { return _next; } set { _next = value; } }

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode node;
                Append(ref Enum, out node, out Suc);
                if (node != null && node.CurrThenBy != null && Suc) node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Starts the ToUserID navigation: builds d.User_ToUserID, or extends an existing
            /// accessor, and lets Next append through it; with no Next nothing is appended.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Expression scac;
                    ParameterExpression p = null;
                    if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
                    else p = Provider.p;
                    if (Provider.Accessor == null) {
                        scac = Expression.PropertyOrField(p, "User_ToUserID");
                    }
                    else {
                        scac = Expression.PropertyOrField(Provider.Accessor, "User_ToUserID");
                    }
                    Next.Provider.p = p;
                    Next.Provider.Accessor = scac;
                    Next.Append<T>(p, scac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Nested navigation: records the incoming parameter and accessor, extends the accessor
            /// by User_ToUserID and hands both to Next.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Provider.p = p;
                    Provider.Accessor = cac;
                    cac = Expression.PropertyOrField(cac, "User_ToUserID");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Registers the join from UserAssocInvitations.ToUserID to Users.ID, reusing an
            /// existing entry with the same MemberRef, and makes it current for the columns that
            /// follow.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
			    SetRefInfo cref;
                if (joins.CurrentRef == null)
                {
				    cref = joins.RefRoots.Where(d => d.MemberRef == "User_ToUserID").SingleOrDefault();
			        if (cref == null) {
			            cref = new SetRefInfo();
			            cref.JointSetPath_ = rspecs.mapSchema("dbo");
			            cref.JointSetName_ = "Users";
			            cref.JointKeys_ = new string[] {"ID"};
			            cref.CurrSetPath_ = rspecs.mapSchema("dbo");
			            cref.CurrSetName_ = "UserAssocInvitations";
			            cref.CurrKeys_ = new string[] {"ToUserID"};
			            cref.MemberRef = "User_ToUserID";
				        joins.RefRoots.Add(cref);
			        }		
                }
                else {
				    // Under an existing join the child list of the current reference is searched,
				    // and a new child gets its parent link.
				    cref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "User_ToUserID").SingleOrDefault();
			        if (cref == null) {
			            cref = new SetRefInfo();
			            cref.JointSetPath_ = rspecs.mapSchema("dbo");
			            cref.JointSetName_ = "Users";
			            cref.JointKeys_ = new string[] {"ID"};
			            cref.CurrSetPath_ = rspecs.mapSchema("dbo");
			            cref.CurrSetName_ = "UserAssocInvitations";
			            cref.CurrKeys_ = new string[] {"ToUserID"};
			            cref.MemberRef = "User_ToUserID";
				        joins.CurrentRef.ChildRefs.Add(cref);
					    cref.ParentRef = joins.CurrentRef;
			        }		
                }
			    // Columns that follow write their ORDER BY text against this join's alias path.
			    joins.CurrentRef = cref;
			    sqlexpr.CurrentPath = cref.GetRefPath("_") + ".";
			    sqlexpr.PathAppended = true;
            }

		    /// <summary>
		    /// Followers of this navigation are the related User repository's sort options, marked
		    /// not top-level.
		    /// </summary>
		    protected override void loadOptions()
		    {
			    List<SortToken> tks = UserRepoBase.GetSortOptions(true);
            
			    List<SortNode> lst = new List<SortNode>();
			    foreach (var tk in tks)
			    {
				    lst.Add(tk.Node);
				    tk.Node.IsTopChain = false;
			    }
			    _thenBys = lst.ToArray();
		    }
		}
    }
}
