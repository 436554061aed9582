/*
 * Builds and runs queries over UsersRoleHistory rows; the data-access members stay abstract for
 * derived repositories. Static helpers turn order and filter token lists into SortToken chains and
 * parsed filter trees. GetRepoQuery takes the lead token from _buildSorter, joins the filter
 * tokens with the set's own filter, and has the lead's QueryProvider parse and cache the result
 * through InitQuery. Each QueryFrom provider then orders its Source by one column, chains the
 * chosen sort nodes and tie-break keys, and filters by a predicate built from lastItem plus the
 * current filter; RepoSqlQuery writes the same as SQL text. The static Predicates and SeqFilters
 * caches and the global BuildinFilter are shared by all providers and used under locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Globalization;
using System.Reflection;
using System.Collections.Concurrent;



using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;



using System.Runtime.Caching;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Derived repositories implement the abstract members for a concrete store. The nested
    /// provider and sort-node types are shared logic that every derived repository reaches through
    /// SortToken objects.
    /// </summary>
    public abstract class UsersRoleHistoryRepoBase : IJointSet
    {	
		private MembershipPlusRepoBase rdbctx;
		/// <summary>
		/// Plain get/set over rdbctx with no validation. The query code below reaches the database
		/// context through cntx.CurrentDBContext rather than through this property.
		/// </summary>
		public MembershipPlusRepoBase RDBContext 
		{ 
			get{return rdbctx;}
			set{rdbctx = value;}
		}
		
		public abstract string NextJoin(string membname, string psetid);
        /// <summary>
        /// Every abstract member takes the CallContext of the current call. The query helpers below
        /// also read CurrentDBContext and ContextFilterExpr from that context.
        /// </summary>
        public abstract bool RepoDoesExist(CallContext cntx);
        public abstract UsersRoleHistoryUpdateResult RepoAddOrUpdate(CallContext cntx, UsersRoleHistory entity);
        public abstract void RepoRemove(CallContext cntx, UsersRoleHistory entity);
        public abstract UsersRoleHistory RepoLookupByKey(CallContext cntx, int _ID);
		public abstract UsersRoleHistory RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
        /// <summary>
        /// Looks up rows by ChangeDate, RoleID and UserID rather than by ID. It returns a list, so
        /// callers must handle zero or several matches.
        /// </summary>
        public abstract List<UsersRoleHistory> RepoLookupByNature(CallContext cntx, DateTime _ChangeDate, int _RoleID, string _UserID);
        
		/// <summary>
		/// These three loaders fill a reference that is still null on an entity. GetEntityProperty
		/// calls them through a freshly created repository when it needs a related row while
		/// building a sequence filter.
		/// </summary>
		public abstract Role LoadUpperRoleRef(CallContext cntx, UsersRoleHistory entity);
		public abstract User LoadUpperUser_UserID(CallContext cntx, UsersRoleHistory entity);
		public abstract User LoadUpperUser_OperatorID(CallContext cntx, UsersRoleHistory entity);

        /// <summary>
        /// The query members take a SortToken such as the one GetRepoQuery returns. That token's
        /// provider carries the filter installed by InitQuery, together with the chosen ordering
        /// chain.
        /// </summary>
        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
        public abstract IEnumerable<UsersRoleHistory> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
        public abstract IEnumerable<UsersRoleHistory> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
        public abstract long RepoConstraintQueryCount(CallContext cntx, UsersRoleHistorySetConstraints constraints, SortToken queryptr);
        public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UsersRoleHistorySetConstraints[] cnstSets, SortToken queryptr);
        public abstract IEnumerable<UsersRoleHistory> RepoConstraintQuery(CallContext cntx, UsersRoleHistorySetConstraints constraints, SortToken queryptr, int? maxcount = null);
        public abstract IEnumerable<UsersRoleHistory> RepoConstraintQueryAll(CallContext cntx, UsersRoleHistorySetConstraints constraints, SortToken queryptr, int? maxcount = null);
        public abstract UsersRoleHistoryPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UsersRoleHistory prevlast, int? maxblocks = null);
        public abstract IEnumerable<UsersRoleHistory> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UsersRoleHistory prevlast);

        #region Generic Methods
        /// <summary>
        /// Returns the lead SortToken for a query, with its provider primed with the combined
        /// filter. With no qexpr, or an order list that yields no lead, the ID option is used.
        /// Filter token names are joined by single spaces. If the set has a SetFilter, the two are
        /// combined as "( tokens ) &amp;&amp; ( SetFilter )": tokens A, ==, 1 and set filter S give
        /// "( A == 1 ) &amp;&amp; ( S )". An empty combined filter skips parsing, so InitQuery is
        /// not called here.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, UsersRoleHistorySet set)
        {
            SortToken querptr ;
            List<SortToken> searchopts;
            if (qexpr == null)
            {
                searchopts = GetSortOptions();
                // The options list holds a single entry named ID, so SingleOrDefault finds exactly
                // one. The other ID token lives only in the reference providers' key list.
                querptr = searchopts.Where(d => d.Name == "ID").SingleOrDefault();
            }
            else 
                BuildSorter(qexpr.OrderTks, out querptr);
            // Reached when qexpr.OrderTks is empty: the loop in _buildSorter never runs, so lead
            // stays null.
            if (querptr == null)
                querptr = GetSortOptions().Where(d => d.Name == "ID").SingleOrDefault();

            // This is a fresh root node for the parse. ParseBlock fills it in and, on a full
            // parse, hands the same root back.
            IExpressionNode fnode = new UsersRoleHistoryFilter();
            string filterstr = "";
            // FilterTks may be null or empty. Either way filterstr stays empty, so only the set
            // filter, if any, applies.
            if (qexpr != null && qexpr.FilterTks !=null && qexpr.FilterTks.Count > 0)
            {
                foreach (QToken qtk in qexpr.FilterTks)
                    filterstr += (filterstr == "" ? "" : " ") + qtk.TkName;
            }

            if (!String.IsNullOrEmpty(set.SetFilter))
            {
                if (String.IsNullOrEmpty(filterstr))
                    filterstr = set.SetFilter;
                else
                    filterstr = "( " + filterstr + " ) && ( " + set.SetFilter + " )";
            }

            if (filterstr != "")
            {
                // The lead token's provider does the parsing, so the filter is parsed by the
                // provider of whichever option leads the ordering.
                IExpressionNode fn = querptr.Provider.ParseBlock(fnode, filterstr);
                // Any returned node other than the root counts as an incomplete or malformed
                // filter, and the whole query is rejected with an exception.
                if (fn != fnode)
                    throw new Exception("filter expression error");

                (querptr.Provider as UsersRoleHistoryRepoBase.QueryProvider).InitQuery(fnode);
            }

            // The lead is returned, not the deepest token, so callers start from the head of the
            // chain.
            return querptr;
        }

        #endregion

        #region Query Methods

        /// <summary>
        /// Builds the top-level order choices anew on every call, so callers may set directions and
        /// selections on the returned tokens without affecting other queries. Ten options are
        /// returned: seven columns (indexes 1 to 7) and three references (8 to 10). Column
        /// providers other than ID get the key list {"ID"}, so ID is appended as a final tie-break.
        /// The reference providers get the ID tokens collected in adjs as their key tokens.
        /// </summary>
        public static List<SortToken> GetSortOptions(bool BackTracking = false)
        {
            List<SortToken> options = new List<SortToken>();
            List<SortToken> adjs = new List<SortToken>();

            // This index-0 ID token goes only into adjs and is never offered as an option.
            SortToken stk = new SortToken(new UsersRoleHistoryRepoBase.QueryFromID(new string[0]), new UsersRoleHistoryRepoBase.IDSort(false, false, false), 0);
            adjs.Add(stk);

			// This ID token is both offered as an option and added to adjs, so adjs holds two ID
			// tokens when the reference providers are built.
			stk = new SortToken(new UsersRoleHistoryRepoBase.QueryFromID(new string[0]), new UsersRoleHistoryRepoBase.IDSort(false, false, false), 1);
            options.Add(stk); adjs.Add(stk);

            // The {"ID"} key list makes GenQuery and RepoSqlQuery add ID after ChangeDate unless
            // ID is already on the chain. Rows with the same ChangeDate therefore still come out
            // in a fixed order.
            stk = new SortToken(new UsersRoleHistoryRepoBase.QueryFromChangeDate(new string[]{"ID"}), new UsersRoleHistoryRepoBase.ChangeDateSort(false, false, false), 2);
            options.Add(stk);

            stk = new SortToken(new UsersRoleHistoryRepoBase.QueryFromOperation(new string[]{"ID"}), new UsersRoleHistoryRepoBase.OperationSort(false, false, false), 3);
            options.Add(stk);

            stk = new SortToken(new UsersRoleHistoryRepoBase.QueryFromSubPriority(new string[]{"ID"}), new UsersRoleHistoryRepoBase.SubPrioritySort(false, false, false), 4);
            options.Add(stk);

            stk = new SortToken(new UsersRoleHistoryRepoBase.QueryFromOperatorID(new string[]{"ID"}), new UsersRoleHistoryRepoBase.OperatorIDSort(false, false, false), 5);
            options.Add(stk);

            stk = new SortToken(new UsersRoleHistoryRepoBase.QueryFromRoleID(new string[]{"ID"}), new UsersRoleHistoryRepoBase.RoleIDSort(false, false, false), 6);
            options.Add(stk);

            stk = new SortToken(new UsersRoleHistoryRepoBase.QueryFromUserID(new string[]{"ID"}), new UsersRoleHistoryRepoBase.UserIDSort(false, false, false), 7);
            options.Add(stk);

            // Reference options take SortToken keys instead of names. QueryFromRoleRef and the two
            // User providers append each of these tokens' nodes after their own ordering.
            options.Add(new SortToken(new UsersRoleHistoryRepoBase.QueryFromRoleRef(adjs.ToArray()), new UsersRoleHistoryRepoBase.RoleRefSort(false, false, false), 8));
            options.Add(new SortToken(new UsersRoleHistoryRepoBase.QueryFromUser_UserID(adjs.ToArray()), new UsersRoleHistoryRepoBase.User_UserIDSort(false, false, false), 9));
            options.Add(new SortToken(new UsersRoleHistoryRepoBase.QueryFromUser_OperatorID(adjs.ToArray()), new UsersRoleHistoryRepoBase.User_OperatorIDSort(false, false, false), 10));

            return options;
        }


        #endregion
        #region query expr parsing

        /// <summary>
        /// Removes comma tokens from the caller's list in place. i keeps the starting count, k
        /// counts visits, and j moves only past kept tokens, so each original token is looked at
        /// once. For ChangeDate , ID desc: ChangeDate is kept (j=1), the comma is removed, ID is
        /// kept (j=2) and desc is kept (j=3), leaving three tokens.
        /// </summary>
        static void trimOrderExpr(List<QToken> l)
        {
		    for(int i = l.Count, j = 0, k = 0; k < i; ++k)
		    {
				if(l[j].TkName.Trim() == ",")
				   l.RemoveAt(j);
				else
				   j++;
		    }
        }

		/// <summary>
		/// Same as _buildSorter, but it drops the flag that tells whether the last token was a
		/// direction keyword.
		/// </summary>
		public static SortToken BuildSorter( List<QToken> sorters, out SortToken lead)
		{
		    bool IsDir;
		    return _buildSorter(sorters, out IsDir, out lead);
	    }

		/// <summary>
		/// Walks the order tokens after commas are stripped. The first token must name a top-level
		/// option and becomes lead. asc or desc sets the direction of the token reached so far, and
		/// any other name must be one of that token's ThenBys. Returns the last token reached,
		/// marked selected, or null with lead null for an empty list. For ChangeDate desc ID, lead
		/// is ChangeDate with its second direction, the result is the ID token among its ThenBys,
		/// and IsDir ends false.
		/// </summary>
		public static SortToken _buildSorter( List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
            lead = null;
            SortToken tk = null;
            List<SortToken> opts;
            // Commas are removed from sorters itself, so qexpr.OrderTks stays altered for any
            // later caller.
            trimOrderExpr(sorters);
            IsDir = false;
            
            for (int i = 0 ; i < sorters.Count ; i++)
            {
				// A first token of asc or desc is looked up as a column name, finds nothing and
				// raises the syntax error.
				if(i == 0)
				{
                    opts = GetSortOptions();
                    tk = opts.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                    if (tk == null)
                        throw new Exception("sort syntax error");

					lead = tk;
					IsDir = false;

				}
				else if(sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
				{
					// Directions[0] is used for asc and Directions[1] for desc. The keyword test
					// ignores case, while column names must match exactly.
					tk.CurrDir = sorters[i].TkName.ToLower() == "asc" ? tk.Directions[0] : tk.Directions[1];
					IsDir = true;
				}
				else
				{
                    // Moves one step down the chain. Later tokens are searched only among the
                    // current token's ThenBys, never among the top-level options.
                    tk = tk.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                    if (tk == null)
                        throw new Exception("sort syntax error");

					IsDir = false;
				}
			}

			// Marks the end of the chosen chain. With an empty list tk is still null and nothing
			// is marked.
			if(tk != null)
			   tk.IsNodeSelected = true;

			return tk;
		}

		/// <summary>
		/// Lists what may follow the order tokens typed so far. With nothing parsed it offers the
		/// top-level options. After a direction keyword or a reference token it offers the last
		/// token's ThenBys and allows closing with the lead's SortExprCode. After a plain column it
		/// offers only asc and desc.
		/// </summary>
		public static TokenOptions NextSorters(List<QToken> sorters)
		{
		    SortToken stk,lead;
			bool IsDir;

			stk = _buildSorter(sorters, out IsDir, out lead);

			bool IsEntityAccess = false;
			IEnumerable<SortToken> options;
			if(stk == null)
				options = UsersRoleHistoryRepoBase.GetSortOptions();
			else
			   {
			    options = stk.ThenBys;
				IsEntityAccess = stk.IsEntityAccess;
			}

			List<QToken> lst = new List<QToken>();
			TokenOptions tko = new TokenOptions();
			tko.Hint = "";
			tko.CanBeClosed = false;

			tko.Options = lst;
			// IsDir means a direction was just given. IsEntityAccess means the last token is a
			// reference that still needs a column of the related set. Both cases call for a name
			// next.
			if(stk == null || IsDir || stk.IsEntityAccess)
			{
				foreach(SortToken stg in options)
				{
				    // After a reference token, nodes of type CurrTableSortBase are left out.
				    // Elsewhere they are offered with the label "this".
				    if(IsEntityAccess && stg.Node is CurrTableSortBase) continue;
					QToken tk = new QToken();
					tk.TkName = stg.Name;
					if(stg.Node is CurrTableSortBase)
					   tk.DisplayAs = "this";
					else
					   tk.DisplayAs = stg.DisplayLabel;
					tk.IsEntityAccess = stg.IsEntityAccess;
					tko.Options.Add(tk);
				}

				// lead is null only when nothing was parsed, so an order can be closed once at
				// least one column has been named.
				if(lead != null)
				{
				   tko.CurrentExpr = lead.SortExprCode;
				   tko.CanBeClosed = true;
				}
			}
			else
			{
				// The last token is a column with no direction yet, so only the two keywords are
				// offered. Both are marked IsExternal and take their display text from the
				// resource strings.
				QToken tk = new QToken();
				tk.TkName = "asc";
				tk.DisplayAs = StringResources.Ascending;
				tk.IsExternal = true;
				tko.Options.Add(tk);

				tk = new QToken();
				tk.TkName = "desc";
				tk.DisplayAs = StringResources.Descending;
				tk.IsExternal = true;
				tko.Options.Add(tk);
			}

			return tko;
		}

		/// <summary>
		/// Works out what may follow the filter tokens typed so far plus the partial text tkstr.
		/// The order tokens are parsed only to obtain the lead token, whose provider parses the
		/// joined filter text into a fresh root. The node returned is the point where parsing
		/// stopped, and MatchOps on it yields the candidate tokens and a hint. A null node or a
		/// failed match raises a syntax error.
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
		{
		    SortToken lead;
		    IExpressionNode fnode;

			// This also strips commas from qexpr.OrderTks in place. An empty order list leaves
			// lead null.
			BuildSorter(qexpr.OrderTks, out lead);

			fnode = new UsersRoleHistoryFilter();
			IExpressionNode root = fnode;

			string exprstr = "";
			QToken lastTk = null;
			// lastTk ends as the final filter token. It is used below to decide whether a closing
			// bracket may be offered.
			foreach(QToken tk in qexpr.FilterTks)
			{
			    QToken _tk = tk;
				exprstr += (exprstr == "" ? "" : " ") + _tk.TkName;
				lastTk = _tk;
			}

            // Unlike in GetRepoQuery, a returned node other than the root is not an error here.
            // The next token is matched against whatever node comes back.
            fnode = lead.Provider.ParseBlock(fnode, exprstr); 

            List<TextToken> tkobjs;
            string hint;

            if (fnode == null ||
                !fnode.MatchOps(0, tkstr.TrimStart(), out tkobjs, out hint))
				throw new Exception("syntax error");

			TokenOptions tko = new TokenOptions();
			tko.Hint = hint;
			// Closing is allowed only when parsing ended back at the root, the root is a
			// FilterExpr, and that FilterExpr reports itself complete.
			tko.CanBeClosed = fnode == root && 
							  fnode is FilterExpr && 
							  (fnode as FilterExpr).IsCompleted;

            // With refresh true, InitQuery rebuilds the predicate even if this node is already
            // cached. The regenerated FilterExprCode becomes tko.CurrentExpr.
            if (tko.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                UsersRoleHistoryRepoBase.QueryProvider prov = lead.Provider as UsersRoleHistoryRepoBase.QueryProvider;
                prov.InitQuery(fnode, true);
                tko.CurrentExpr = prov.FilterExprCode;
            }

			tko.Options = new List<QToken>();
			foreach(TextToken tktk in tkobjs)
			{
				// Each candidate keeps its token kind as text and uses the raw token for both its
				// name and its display text.
				QToken tk =  new QToken(){TkType = tktk.TokenType.ToString(), TkName = tktk.Token_, DisplayAs = tktk.Token_};
				tko.Options.Add(tk);

			}

            // No candidates means a free value is expected. QuoteVal tells the caller to quote
            // that value when the hint is the string-value hint.
            if(tko.Options.Count == 0)
                tko.QuoteVal = hint == StringResources.StrValHint;
            else if(fnode is FilterExpr && lastTk != null && lastTk.TkName != "(")
			{
				// Climbs from the current node through Parent_ links. The first enclosing group
				// found adds a single ")" option, and the loop stops there. A last token of "("
				// never gets this offer, so an empty group cannot be closed at once.
				for(IExpressionNode pnode = fnode; pnode != null; pnode = pnode.Parent_)
				{
					if((pnode is FilterExpr) && (pnode as FilterExpr).IsGroup)
					{
						tko.Options.Add(new QToken(){TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")"});
						break;
					}
				}
			}

			return tko;
		}

		#endregion


		#region filter parsing and query on both ERP entity and sql helper

 		#region filter parsing
        
        /// <summary>
        /// Both set identifiers name this set. Providers deriving from this base therefore describe
        /// queries whose rows and whose parent are both UsersRoleHistory.
        /// </summary>
        public abstract class QueryProviderBase: QueryGenerator
    	{

    		public override string SetTypeID
            {
                get { return "UsersRoleHistorySetDS"; }
            }
            
            public override string ParentSetTypeID
            {
                get{ return "UsersRoleHistorySetDS";}
            }
    	}
    	
        /// <summary>
        /// Provider for a sort node that refers back to the current table. It has no filter parser,
        /// and its GetEntityProperty overloads add one step and hand the work to the provider of
        /// the node chosen after it.
        /// </summary>
        public class CurrentTableQueryProvider : QueryGenerator
        {
        	
            public override string SetTypeID
            {
                get { return "UsersRoleHistorySetDS"; }
            }
            
            public override string ParentSetTypeID
            {
                get{ return "UsersRoleHistorySetDS";}
            }
            
            public override IExpressionNode CreateParser()
            {
                return null;
            }
            
            private SortToken[] _keys = null;
            public CurrentTableQueryProvider(SortToken[] keys)
            {
				_keys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                // The copy shares the same _keys array and takes over the parameter p.
                return new UsersRoleHistoryRepoBase.CurrentTableQueryProvider(_keys){p = p};
            }
            
            /// <summary>
            /// A plain property name yields an empty expression. It is counted as one step and
            /// reported as a success.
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
				// Node.CurrThenBy must be set. The returned text and the term, expr and suc flags
				// are whatever that next provider produces.
				return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
			}
						
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
			    steps++;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
			
			}
        }

        /// <summary>
        /// Base of the per-column providers. Static members are shared by every instance of every
        /// derived provider, so a filter cached or a global filter set through one provider is seen
        /// by all. Instance members hold one query's keys, filter and lambda parameter.
        /// </summary>
        public abstract class QueryProvider : UsersRoleHistoryRepoBase.QueryProviderBase
        {
            /// <summary>
            /// InitQuery uses this node as the Predicates key when it is given a null expression,
            /// because a Dictionary key cannot be null.
            /// </summary>
            private static IExpressionNode _nullExprKey = new UsersRoleHistoryFilter();

            /// <summary>
            /// Caches built filters per expression node. Each list holds the expression at [0], the
            /// FilterExprCode text at [1] and the compiled delegate at [2]. The cache is emptied
            /// whenever the global filter changes.
            /// </summary>
            protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();

    		/// <summary>
    		/// Holds sequence predicates keyed by lastItem.ID and the sequence text. Each list
    		/// holds the expression, compiled delegate, parameter and parsed node at [0] to [3]. A
    		/// new key clears the dictionary first, so at most one entry is kept.
    		/// </summary>
    		protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();

            /// <summary>
            /// Global filter built by InitGlobalFilter. When set, every filter made by InitQuery
            /// afterwards includes it and reuses its parameter.
            /// </summary>
            protected static Expression<Func<UsersRoleHistory, bool>> BuildinFilter = null;
            protected static Func<UsersRoleHistory, bool> BuildinFilter0 = null;

            /// <summary>
            /// Names of the tie-break columns. Reference providers start with only _skeys, and
            /// RepoSqlQuery fills _keys from their names the first time it runs.
            /// </summary>
            protected string[] _keys = null;
            protected SortToken[] _skeys = null;
			/// <summary>
			/// Lambda parameter reused across calls when there is no current filter, so a cached
			/// sequence predicate built on this parameter keeps matching.
			/// </summary>
			protected ParameterExpression curr_lambda_para = null;
            protected IExpressionNode LocalFilterExpr = null;

            /// <summary>
            /// Parsed tree behind _currFilter. InitQuery sets it and RepoSqlQuery turns it into
            /// SQL.
            /// </summary>
            public IExpressionNode CurrFilterExpr = null;
            public IExpressionNode BuildinFilterExpr = null;

            /// <summary>
            /// The expression form serves IQueryable sources and the compiled form serves in-memory
            /// ones. Both stay null when neither a local nor a global filter exists.
            /// </summary>
            protected Expression<Func<UsersRoleHistory, bool>> _currFilter = null; 
            protected Func<UsersRoleHistory, bool> _currFilter0 = null; 

            /// <summary>
            /// Text form of the last filter produced. InitQuery and each ToSql call in RepoSqlQuery
            /// overwrite it, so the last step run decides its value.
            /// </summary>
            public string FilterExprCode = "";

            public QueryProvider()
            {
            }

            private IEnumerable<UsersRoleHistory> _thisEnumed;
            /// <summary>
            /// Rows to query. When Source is an IQueryable, GenQuery keeps to IQueryable operators
            /// so ordering and filter stay expression trees; otherwise it uses in-memory LINQ with
            /// compiled delegates. Source must be set before GenQuery runs, since the ordering
            /// calls reject a null source.
            /// </summary>
            public IEnumerable<UsersRoleHistory> Source
            {
            	
            	set{_thisEnumed = value;}
            	get{return _thisEnumed;}
			}
				
				

            public bool IsMainList
            {
                get { return true; }
            }

            /// <summary>
            /// Returns the ordered and filtered sequence. It returns null with suc false when a
            /// sort step or the sequence predicate fails.
            /// </summary>
            public abstract IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc);

            public override IExpressionNode CreateParser()
            {
                return new UsersRoleHistoryFilter();
            }

            /// <summary>
            /// Builds the predicate that restricts results relative to lastItem on the given key
            /// columns. With no lastItem it returns null and leaves suc true. Otherwise
            /// GetSeqFilterExpression supplies expression text, which is parsed with a fresh
            /// parser, output with lastItem as a constant, and compiled. The result is reused only
            /// while both the key and the parameter d match, because callers join its body with
            /// _currFilter's body under that same parameter. The parsed node is returned for SQL
            /// output.
            /// </summary>
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UsersRoleHistory lastItem, string[] Keys, ParameterExpression d, out Expression<Func<UsersRoleHistory, bool>> pred, out Func<UsersRoleHistory, bool> pred0, out bool suc)
    		{
    		    suc = true;
    			pred = null;
    			pred0 = null;
    			IExpressionNode node = null;
    			if(lastItem != null)
    			{
        			string SeqExpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
        			// A failed text build passes suc false straight back with no predicate.
        			if(!suc) return null;
        				
        			// For a lastItem with ID 42 and sequence text T, the key is 42_(T).
        			string key = lastItem.ID + "_(" + SeqExpr + ")";
					ArrayList exprTree=null;
					
					// Locked because the dictionary is static and shared by every provider
					// instance.
					lock(SeqFilters)
					{
					// TryGetValue leaves exprTree null on a miss, and the || short-circuit keeps
					// that null from being indexed.
					if(!SeqFilters.TryGetValue(key, out exprTree) || (exprTree[2] as ParameterExpression) != d)
					{
            			
            			IExpressionNode tnode = CreateParser();
            			IExpressionNode src = ParseBlock(tnode, SeqExpr);
            			// The text counts as parsed only when ParseBlock hands back the root it
            			// was given. Anything else sets suc false.
            			if(src != null && tnode == src)
            			{
            				ConstantExpression last = Expression.Constant(lastItem);
            				string fcode;
                			// lastItem enters the expression as a constant, so the compiled
                			// predicate is tied to this one item. The fcode text is not kept.
                			Expression pt = src.Output(d, last, false, out fcode);
                			pred = Expression.Lambda<Func<UsersRoleHistory, bool>>(pt, new ParameterExpression[1] {d});
                    		pred0 = pred.Compile();
            				
            				if(exprTree == null)
							{
				    			exprTree = new ArrayList();
				    			exprTree.Add(pred);
				    			exprTree.Add(pred0);
				    			exprTree.Add(d);
								exprTree.Add(tnode);

            					// Only on a new key: the dictionary is emptied before adding,
            					// which caps it at one entry.
            					SeqFilters.Clear();
            					SeqFilters.Add(key, exprTree);
							}
							else
							{
                                // Same key but a different parameter: the entry is rebuilt in
                                // place for the new parameter.
                                exprTree[0] = pred;
                                exprTree[1] = pred0;
                                exprTree[2] = d;
                                exprTree[3] = tnode;
							}
							
                			node = tnode;
            			}
            			else
            				suc = false;
            		}
            		else
        			{
    					// Cache hit: the stored expression, delegate and parsed node are reused
    					// without reparsing.
    					pred = exprTree[0] as Expression<Func<UsersRoleHistory, bool>>;
        				pred0 = exprTree[1] as Func<UsersRoleHistory, bool>;
        				node = exprTree[3] as IExpressionNode;
        			}
					}
        			
        			return node;
        		}
        		return null;
    		}
					                            	
            /// <summary>
            /// Turns a property of the item at Path into expression text for a sequence filter.
            /// Most columns return the member path lastItem.&lt;Path&gt;&lt;Name&gt; with expr
            /// true, to be read from lastItem later. ChangeDate instead returns a literal in
            /// yyyy-MM-dd HH:mm:ss.fff form followed by " Utc", with expr false. Every known name
            /// sets term; an unknown name sets suc false and returns an empty string. With Path
            /// empty, ID gives lastItem.ID.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
            	expr = true;
            	suc = true;
                // Only the ChangeDate case reads e. GetItem follows Path from item to reach it.
                UsersRoleHistory e = GetItem(item, false);
                
                switch(Name)
	            {
	            	case "ID":
						term = true;
						return "lastItem." + Path + "ID";
	            	case "ChangeDate":
						expr = false;
	            		term = true;
	            		// InvariantCulture keeps the digits and separators the same regardless of
	            		// the thread's culture.
	            		return e.ChangeDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
	            	case "Operation":
						term = true;
						return "lastItem." + Path + "Operation";
	            	case "SubPriority":
						term = true;
						return "lastItem." + Path + "SubPriority";
	            	case "OperatorID":
						term = true;
						return "lastItem." + Path + "OperatorID";
	            	case "RoleID":
						term = true;
						return "lastItem." + Path + "RoleID";
	            	case "UserID":
						term = true;
						return "lastItem." + Path + "UserID";
	            	default:
            			suc = false;
	            			return "";
	            }
            }
						
			/// <summary>
			/// Delegates with Prefix true, so results start with "lastItem." as in the name-based
			/// overload.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
			}
						
			/// <summary>
			/// Node-based form. Prefix false drops the leading "lastItem." so a caller one level up
			/// can add it. The three reference names recurse into the provider of the node chosen
			/// after them, after extending Path by the reference name. A child that returns its
			/// Path plus ID thus yields RoleRef.ID, and with Prefix, lastItem.RoleRef.ID.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
            	expr = true;
				suc = true;
                // When the previous node is a reference, GetItem reads only the last Path segment
                // from item instead of walking the whole path.
                UsersRoleHistory e = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
                
			    switch(Node.Name)
	            {
	            	case "ID":
						term = true;
						if(Prefix) return "lastItem." + Path + "ID";else return Path + "ID";
	            	case "ChangeDate":
						expr = false;
	            		term = true;
	            		return e.ChangeDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
	            	case "Operation":
						term = true;
						if(Prefix) return "lastItem." + Path + "Operation";else return Path + "Operation";
	            	case "SubPriority":
						term = true;
						if(Prefix) return "lastItem." + Path + "SubPriority";else return Path + "SubPriority";
	            	case "OperatorID":
						term = true;
						if(Prefix) return "lastItem." + Path + "OperatorID";else return Path + "OperatorID";
	            	case "RoleID":
						term = true;
						if(Prefix) return "lastItem." + Path + "RoleID";else return Path + "RoleID";
	            	case "UserID":
						term = true;
						if(Prefix) return "lastItem." + Path + "UserID";else return Path + "UserID";
	            	case "RoleRef":
	            	{
	            		// A reference with no column chosen after it cannot produce a value, so
	            		// the call fails with null.
	            		if(Node.CurrThenBy == null){suc = false;return null;}
	            		string CurrValInmentExpr;
	                        
	                        // Each hop through a reference counts as one step.
	                        steps++;
				string p = Node.CurrThenBy.Provider.Path;
	                    // The child's Path becomes this provider's Path plus "RoleRef.", so its
	                    // text names the member path through the reference.
	                    Node.CurrThenBy.Provider.Path = Path + "RoleRef.";
				UsersRoleHistory ce = e;
				
				// The reference is loaded lazily, and only when a context is available. The loaded
				// Role is stored on the entity itself, so later reads find it without another
				// load.
				if(cntx != null && ce.RoleRef == null) 
				{
				    UsersRoleHistoryRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersRoleHistoryRepo();
                	ce.RoleRef = repo.LoadUpperRoleRef(cntx, ce);
				}
	                        
				if(Prefix)
				{
					// The child is always asked without prefix. A member-path result then gets
					// "lastItem." added here, while a literal such as a formatted date passes
					// through as is.
					string valex = Node.CurrThenBy.Provider.GetEntityProperty(cntx, e, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
					if(expr) CurrValInmentExpr = "lastItem." + valex;
					else CurrValInmentExpr = valex;
				}
				else
                    CurrValInmentExpr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, e, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);

                // A failure anywhere below propagates as null with suc false.
                if(!suc) return null;
	                    	
	                        return CurrValInmentExpr;
	            	}
	            	// Same steps as RoleRef, following the user referenced through UserID. That
	            	// user is loaded with LoadUpperUser_UserID when it is still null.
	            	case "User_UserID":
	            	{
	            		if(Node.CurrThenBy == null){suc = false;return null;}
	            		string CurrValInmentExpr;
	                        
	                        steps++;
				string p = Node.CurrThenBy.Provider.Path;
	                    Node.CurrThenBy.Provider.Path = Path + "User_UserID.";
				UsersRoleHistory ce = e;
				
				if(cntx != null && ce.User_UserID == null) 
				{
				    UsersRoleHistoryRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersRoleHistoryRepo();
                	ce.User_UserID = repo.LoadUpperUser_UserID(cntx, ce);
				}
	                        
				if(Prefix)
				{
					string valex = Node.CurrThenBy.Provider.GetEntityProperty(cntx, e, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
					if(expr) CurrValInmentExpr = "lastItem." + valex;
					else CurrValInmentExpr = valex;
				}
				else
                    CurrValInmentExpr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, e, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);

                if(!suc) return null;
	                    	
	                        return CurrValInmentExpr;
	            	}
	            	// Same steps again for the user referenced through OperatorID, loaded with
	            	// LoadUpperUser_OperatorID.
	            	case "User_OperatorID":
	            	{
	            		if(Node.CurrThenBy == null){suc = false;return null;}
	            		string CurrValInmentExpr;
	                        
	                        steps++;
				string p = Node.CurrThenBy.Provider.Path;
	                    Node.CurrThenBy.Provider.Path = Path + "User_OperatorID.";
				UsersRoleHistory ce = e;
				
				if(cntx != null && ce.User_OperatorID == null) 
				{
				    UsersRoleHistoryRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersRoleHistoryRepo();
                	ce.User_OperatorID = repo.LoadUpperUser_OperatorID(cntx, ce);
				}
	                        
				if(Prefix)
				{
					string valex = Node.CurrThenBy.Provider.GetEntityProperty(cntx, e, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
					if(expr) CurrValInmentExpr = "lastItem." + valex;
					else CurrValInmentExpr = valex;
				}
				else
                    CurrValInmentExpr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, e, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);

                if(!suc) return null;
	                    	
	                        return CurrValInmentExpr;
	            	}
	            	// Names other than the seven columns and three references fail with an empty
	            	// string.
	            	default:
            			suc = false;
	            			return "";
	            }
			}

            /// <summary>
            /// Finds the UsersRoleHistory that Path leads to from item. An empty or blank Path
            /// means item itself. Otherwise the path, trailing dot removed, is split on dots and
            /// each segment is read by reflection; with last true, only the final segment is read
            /// directly from item. For Path A.B. and last false, item.A is read, then its B. The
            /// object reached is returned only if it is a UsersRoleHistory, else null.
            /// </summary>
            protected UsersRoleHistory GetItem(object item, bool last)
            {
                if(Path.Trim() == "") return item as UsersRoleHistory;

                string[] paths = Path.TrimEnd('.').Split('.');
                object parent = item;
				if(last)
				{
	                PropertyInfo pinfo = parent.GetType().GetProperty(paths[paths.Length - 1]);
					parent = pinfo.GetValue(parent, null);
				}
				else	
                    for(int i = 0; i < paths.Length; i++)
                    {
                        PropertyInfo pinfo = parent.GetType().GetProperty(paths[i]);
                        parent = pinfo.GetValue(parent, null);
                    }

                return parent as UsersRoleHistory;
            }

			/// <summary>
			/// Non-refreshing form: a cached build for the same node is reused.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr)
			{
			    InitQuery(pexpr, false);
			}

			/// <summary>
			/// Sets the provider's current filter from pexpr, building and caching it under pexpr
			/// (or the null key) unless a cache entry exists and refresh is false. Without a global
			/// filter the result is pexpr alone. With one, it becomes (!d.IsRecorded || global)
			/// &amp;&amp; pexpr, or just the first part when pexpr is null. The global condition
			/// therefore only limits items whose IsRecorded is true. CurrFilterExpr is updated on
			/// every path.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				LocalFilterExpr = pexpr;
				ArrayList l; 
				IExpressionNode _pexpr = (pexpr != null ? pexpr : _nullExprKey);

                // Predicates is shared by all providers, so lookup, build and insert all happen
                // under one lock.
                lock(Predicates)
                {
                if(refresh || !Predicates.TryGetValue(_pexpr, out l))
                {
                	l = new ArrayList();
                    Expression<Func<UsersRoleHistory, bool>> _f;
                    
                    if(pexpr == null)
                    	_f = null;
                    else
                    {
                        // When a global filter exists, its parameter is reused so that its body
                        // and the new body can be joined into one lambda.
                        ParameterExpression d = BuildinFilter == null ? Expression.Parameter(typeof(UsersRoleHistory), "d") : BuildinFilter.Parameters[0];
                        // Output also writes the filter's text into FilterExprCode. When pexpr is
                        // null, that field keeps its previous value, and that value is what gets
                        // cached.
                        Expression pt = pexpr.Output(d, out FilterExprCode);

				    	_f = Expression.Lambda<Func<UsersRoleHistory, bool>>(pt, new ParameterExpression[1] {d});
                    }
                    
				    if(BuildinFilter == null)
				    {
				    	_currFilter = _f;
				    	// Compiled once here; the delegate is cached with the expression so later
				    	// hits skip compilation.
				    	_currFilter0 = _currFilter == null ? null : _currFilter.Compile();
				    }
				    else if(_f != null)
				    {
					    ParameterExpression e = BuildinFilter.Parameters[0];
					    
					    UnaryExpression l0 = Expression.Not(Expression.PropertyOrField(e, "IsRecorded"));
					    BinaryExpression l1 = Expression.OrElse(l0, BuildinFilter.Body);
				    	// The not-recorded test comes first, so OrElse short-circuits and the
				    	// global body is not evaluated for items whose IsRecorded is false.
				    	_currFilter = Expression.Lambda<Func<UsersRoleHistory, bool>>(Expression.AndAlso(l1, _f.Body), new ParameterExpression[1] {e});
				    	_currFilter0 = _currFilter.Compile();
					}
					else
					{
					    ParameterExpression e = BuildinFilter.Parameters[0];

					    UnaryExpression l0 = Expression.Not(Expression.PropertyOrField(e, "IsRecorded"));
					    BinaryExpression l1 = Expression.OrElse(l0, BuildinFilter.Body);
				    	_currFilter = Expression.Lambda<Func<UsersRoleHistory, bool>>((Expression)l1, new ParameterExpression[1] {e});
				    	_currFilter0 = _currFilter.Compile();
					}
						
					l.Add(_currFilter);
					l.Add(FilterExprCode);
				    l.Add(_currFilter0);
				  
				    // Adds an entry for a new key and replaces it when refresh rebuilt an existing
				    // one, since Add would throw on a duplicate key.
				    if(!refresh || !Predicates.ContainsKey(_pexpr))
				    	Predicates.Add(_pexpr, l);
				    else
				    	Predicates[_pexpr] = l;

				    	
                }
                else
                {
                	// Cache hit: all three parts, including the filter text, come from the stored
                	// list.
                	_currFilter = l[0] as Expression<Func<UsersRoleHistory, bool>>; 
                	FilterExprCode = l[1] as string;
                	_currFilter0 = l[2] as Func<UsersRoleHistory, bool>;
                }
                }
                
                CurrFilterExpr = pexpr;
			}


			/// <summary>
			/// Sets or extends the global filter shared by all providers and returns its text. A
			/// null expression removes the global filter, clears the cache and returns an empty
			/// string. Otherwise the cache is cleared, because cached filters embed the old global
			/// condition. The new condition then becomes the whole filter or is joined with AndAlso
			/// to the existing one, so calls with A and then B leave A &amp;&amp; B in force.
			/// </summary>
			public static string InitGlobalFilter(IExpressionNode pexpr) 
			{
					
            	lock(Predicates)
            	{
            	if(pexpr == null)
            	{
            		Predicates.Clear();
            		BuildinFilter = null;
            		BuildinFilter0 = null;
            		return "";
            	}

                if(Predicates != null)
                    Predicates.Clear();
                string ds;
			    if(BuildinFilter == null)
			    {
                    ParameterExpression d = Expression.Parameter(typeof(UsersRoleHistory), "d");
                    Expression pt = pexpr.Output(d, true, out ds);

				    BuildinFilter = Expression.Lambda<Func<UsersRoleHistory, bool>>(pt, new ParameterExpression[1] {d});
				    BuildinFilter0 = BuildinFilter.Compile();
			    }
			    else
                {
                    // The existing parameter is reused so the old body and the new one refer to
                    // the same lambda parameter.
                    ParameterExpression d = BuildinFilter.Parameters[0];
                    Expression pt = pexpr.Output(d, true, out ds);
                    
				    BinaryExpression pt0 = Expression.AndAlso(BuildinFilter.Body, pt);
				    BuildinFilter = Expression.Lambda<Func<UsersRoleHistory, bool>>(pt0, new ParameterExpression[1] {d});
				    BuildinFilter0 = BuildinFilter.Compile();
				}
			    
			    return ds;
            	}
			}
				
			/// <summary>
			/// Drops the cached build for one expression node, under the same lock as the other
			/// cache users.
			/// </summary>
			public void RemoveFilter(IExpressionNode key)
			{
				lock(Predicates) Predicates.Remove(key);
			}
				
	

            /// <summary>
            /// Builds the SQL order and filter text for this provider's query instead of an
            /// in-memory sequence. Ordering comes from the Sorter chain, then any tie-break key not
            /// already on that chain. The filter combines the sequence predicate for lastItem, the
            /// current filter and the context's filter for this set; with all three present the
            /// text is ( S ) And ( F ) And ( C ). Joins needed by reference nodes are collected in
            /// joins. A null result with suc false means the sequence predicate could not be built.
            /// </summary>
            public SqlQueryExpr RepoSqlQuery(CallContext cntx, UsersRoleHistoryRepoBase repo, IRepoSpecs rspecs, UsersRoleHistory lastItem, out bool suc, out SetRefTree joins)
            {
 				// Reference providers hold only key tokens, so their names are copied into _keys
 				// on the first call and reused afterwards.
 				if(_keys == null &&	_skeys != null)
				{
					List<string> lstr = new List<string>();
					foreach(SortToken stk in _skeys)
						lstr.Add(stk.Name);
					_keys = lstr.ToArray();	
				}
				
				suc = true;
                SqlQueryExpr qexpr = new SqlQueryExpr();
                joins = new SetRefTree();
                
                // Writes the ORDER BY parts of the chosen chain first and registers any joins they
                // need.
                Sorter.ToSql(cntx, rspecs, qexpr, joins);

                if(_keys != null && _keys.Length > 0)
                {
                    var prt = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var para = Sorter.ForwardPath;
                    foreach(SortToken tk in prt)
                    {
                        // Reference tokens, and columns reached through a reference, are never
                        // added as tie-breaks here.
                        if(tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess)) continue;
                        bool fast = false;
                        foreach(SortToken tk0 in para)
                        {
                            if(tk0.Name == tk.Name)
                            {
                                fast = true;
                                break;
                            }
                        }
                        
                        // fast means the key is already on the forward path. Only keys missing
                        // from it are added, in the lead's direction, so no column is ordered
                        // twice.
                        if(!fast)
                        {
                        	tk.CurrDir = Sorter.CurrDir;
                            tk.ToSql(cntx, rspecs, qexpr, joins);
                        }
                    }
                }
                
                Expression<Func<UsersRoleHistory, bool>> _ssf = null;
                Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				// The sequence predicate must use the filter's own parameter so both parts can be
				// joined. Otherwise the provider's reusable parameter is used.
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
					pd = curr_lambda_para;
				}

				IExpressionNode casadingFilter = GenSeqPredicates(cntx, lastItem, _keys, pd, out _ssf, out _ssf0, out suc);

				if(!suc)
					return null;

                if(casadingFilter != null)
                {
                // The sequence filter's text goes straight into qexpr. Its FilterExprCode output
                // is overwritten by each later ToSql call.
                casadingFilter.ToSql(cntx, rspecs, qexpr, joins, lastItem, false, out FilterExprCode);
                if(CurrFilterExpr != null)
                {
                	// The current filter is written to a separate expression and wrapped, so S
                	// becomes ( S ) And ( F ).
                	SqlQueryExpr ce = new SqlQueryExpr();
                	CurrFilterExpr.ToSql(cntx, rspecs, ce, joins, lastItem, false, out FilterExprCode);
                    qexpr.FilterExpr.Insert(0, "( ");
                	qexpr.FilterExpr.Append(" ) And ( " + ce.FilterExpr + " )");
                }
				if(cntx.ContextFilterExpr("UsersRoleHistory") != null && cntx.ContextFilterExpr("UsersRoleHistory") is IExpressionNode)
				{
					IExpressionNode cfn = cntx.ContextFilterExpr("UsersRoleHistory") as IExpressionNode;
                	SqlQueryExpr ceq = new SqlQueryExpr();
                	cfn.ToSql(cntx, rspecs, ceq, joins, lastItem, false, out FilterExprCode);
					
				   	// If the current filter already wrapped the text, the context filter is simply
				   	// appended. Otherwise the whole text is wrapped first, giving ( S ) And ( C ).
				   	if(CurrFilterExpr != null)
                	    qexpr.FilterExpr.Append(" And ( " + ceq.FilterExpr + " )");
					else
					{
                    	qexpr.FilterExpr.Insert(0, "( ");
                	    qexpr.FilterExpr.Append(" ) And ( " + ceq.FilterExpr + " )");
                	}
				}
				}
                else if(CurrFilterExpr != null)
                {
				    // With no sequence filter, the current filter is written directly. It is then
				    // wrapped as ( F ) And ( C ) when the context supplies a filter for this set.
				    CurrFilterExpr.ToSql(cntx, rspecs, qexpr, joins, lastItem, false, out FilterExprCode);
					if(cntx.ContextFilterExpr("UsersRoleHistory") != null && cntx.ContextFilterExpr("UsersRoleHistory") is IExpressionNode)
					{
						IExpressionNode cfn = cntx.ContextFilterExpr("UsersRoleHistory") as IExpressionNode;
                		SqlQueryExpr ceq = new SqlQueryExpr();
                		cfn.ToSql(cntx, rspecs, ceq, joins, lastItem, false, out FilterExprCode);
                        qexpr.FilterExpr.Insert(0, "( ");
                		qexpr.FilterExpr.Append(" ) And ( " + ceq.FilterExpr + " )");
					}
                }
				else if(cntx.ContextFilterExpr("UsersRoleHistory") != null && cntx.ContextFilterExpr("UsersRoleHistory") is IExpressionNode)
				{
					IExpressionNode cfn = cntx.ContextFilterExpr("UsersRoleHistory") as IExpressionNode;
					// Only the context's filter applies, written straight into qexpr.
					cfn.ToSql(cntx, rspecs, qexpr, joins, lastItem, false, out FilterExprCode);
				}

				return qexpr;
            }
        }
        #endregion

        /// <summary>
        /// Provider whose lead column is ID. GenQuery orders Source by ID in the lead's direction
        /// and lets the chosen following node add its ordering. It then adds tie-break keys and
        /// applies the sequence predicate and the current filter, returning null with suc false if
        /// any step fails. GetSortOptions gives it an empty key list, so for options built there
        /// the tie-break step adds nothing.
        /// </summary>
        public class QueryFromID : UsersRoleHistoryRepoBase.QueryProvider
        {
            public QueryFromID(string[] keys)
            {
				_keys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                // The copy takes over the parameter p and shares the key array.
                return new UsersRoleHistoryRepoBase.QueryFromID(_keys){p = p, _keys = _keys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                IEnumerable<UsersRoleHistory> Enum;

                SortNode nnode;
				
            	suc = true;
				// IQueryable sources keep the expression form so a query provider can translate
				// the ordering. Other sources are sorted in memory.
				if(Sorter.Ascending)
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderBy(d => d.ID);
                        else
                            Enum = Source.OrderBy(d => d.ID);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderByDescending(d => d.ID);
                        else
                            Enum = Source.OrderByDescending(d => d.ID);
				}

				// CurrThenBy is the node chosen after ID. Its UpdateQuery adds ThenBy steps on top
				// of the ordering set here, and a failure there stops the query.
				if(Sorter.CurrThenBy != null)
				{
						Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}
				
                if(_keys != null && _keys.Length > 0)
                {
                    var lstks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var para = Sorter.ForwardPath;
                    foreach(var etk in lstks)
                    {
                        if(etk.IsEntityAccess || (etk.PrevBy != null && etk.PrevBy.IsEntityAccess)) continue;
                        bool fast = false;
                        foreach(SortToken tk0 in para)
                            if(tk0.Name == etk.Name)
                            {
                                fast = true;
                                break;
                            }
                        if(!fast)
                        {
                            // etk.CurrDir copies the lead's direction, and Append gets
                            // Sorter.Ascending, so a descending lead yields descending tie-breaks.
                            etk.CurrDir = Sorter.CurrDir;
                            etk.Node.Append(ref Enum, Sorter.Ascending,  out nnode, out suc);
                            if(!suc) return null;
                        }
                    }
                }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				// Same parameter choice as in RepoSqlQuery, so the sequence predicate and the
				// current filter share one parameter.
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				// The parsed node returned here is not needed; only the predicate pair is used.
				GenSeqPredicates(cntx, lastItem, _keys, pd, out _ssf, out _ssf0, out suc);
				if(!suc)
					return null;
				                       	
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
						// Both bodies use pd, so they can be joined with AndAlso into one lambda.
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(Expression.AndAlso(_ssf.Body, _currFilter.Body), new ParameterExpression[1] {pd});
						// The old delegate is copied to a new local first. A lambda that called
						// _ssf0 directly would see its own new value and call itself without end.
						var _ssf00 = _ssf0;
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	// When there is no sequence predicate, for instance because lastItem is
				    	// null, the current filter is used alone.
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    // Where is applied after ordering. On an IQueryable it takes the expression;
                    // otherwise it takes the compiled delegate.
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    // The result is deferred: nothing runs until the caller enumerates it.
			    return Enum;
            }
        }

        /// <summary>
        /// Provider led by ChangeDate, with ID as its tie-break key when built by GetSortOptions.
        /// Otherwise its GenQuery follows the same steps as QueryFromID.
        /// </summary>
        public class QueryFromChangeDate : UsersRoleHistoryRepoBase.QueryProvider
        {
            public QueryFromChangeDate(string[] keys)
            {
				_keys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                return new UsersRoleHistoryRepoBase.QueryFromChangeDate(_keys){p = p, _keys = _keys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                IEnumerable<UsersRoleHistory> Enum;

                SortNode nnode;
				
            	suc = true;
				if(Sorter.Ascending)
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderBy(d => d.ChangeDate);
                        else
                            Enum = Source.OrderBy(d => d.ChangeDate);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderByDescending(d => d.ChangeDate);
                        else
                            Enum = Source.OrderByDescending(d => d.ChangeDate);
				}

				if(Sorter.CurrThenBy != null)
				{
						Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}
				
                // With keys {"ID"} and ID not yet on the chain, the ID node finds an ordered
                // sequence after OrderByDescending(ChangeDate) and adds ThenByDescending(ID). Rows
                // with equal dates are then ordered by ID.
                if(_keys != null && _keys.Length > 0)
                {
                    var lstks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var para = Sorter.ForwardPath;
                    foreach(var etk in lstks)
                    {
                        if(etk.IsEntityAccess || (etk.PrevBy != null && etk.PrevBy.IsEntityAccess)) continue;
                        bool fast = false;
                        foreach(SortToken tk0 in para)
                            if(tk0.Name == etk.Name)
                            {
                                fast = true;
                                break;
                            }
                        if(!fast)
                        {
                            etk.CurrDir = Sorter.CurrDir;
                            etk.Node.Append(ref Enum, Sorter.Ascending,  out nnode, out suc);
                            if(!suc) return null;
                        }
                    }
                }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				// suc false from the sequence step ends the query with null before any filter is
				// applied.
				GenSeqPredicates(cntx, lastItem, _keys, pd, out _ssf, out _ssf0, out suc);
				if(!suc)
					return null;
				                       	
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(Expression.AndAlso(_ssf.Body, _currFilter.Body), new ParameterExpression[1] {pd});
						var _ssf00 = _ssf0;
						// Captures the previous delegate in a separate local so the new lambda
						// does not call itself.
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    return Enum;
            }
        }

        /// <summary>
        /// Provider led by the string column Operation. Its steps match QueryFromChangeDate, with
        /// ID as the tie-break key.
        /// </summary>
        public class QueryFromOperation : UsersRoleHistoryRepoBase.QueryProvider
        {
            public QueryFromOperation(string[] keys)
            {
				_keys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                return new UsersRoleHistoryRepoBase.QueryFromOperation(_keys){p = p, _keys = _keys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                IEnumerable<UsersRoleHistory> Enum;

                SortNode nnode;
				
            	suc = true;
				if(Sorter.Ascending)
				{
                        // On the in-memory path, string keys are ordered by the default string
                        // comparer. On the IQueryable path the query provider decides the ordering
                        // rules.
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderBy(d => d.Operation);
                        else
                            Enum = Source.OrderBy(d => d.Operation);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderByDescending(d => d.Operation);
                        else
                            Enum = Source.OrderByDescending(d => d.Operation);
				}

				if(Sorter.CurrThenBy != null)
				{
						Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}
				
                // Reference tokens, and columns reached through one, are never used as tie-breaks.
                if(_keys != null && _keys.Length > 0)
                {
                    var lstks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var para = Sorter.ForwardPath;
                    foreach(var etk in lstks)
                    {
                        if(etk.IsEntityAccess || (etk.PrevBy != null && etk.PrevBy.IsEntityAccess)) continue;
                        bool fast = false;
                        foreach(SortToken tk0 in para)
                            if(tk0.Name == etk.Name)
                            {
                                fast = true;
                                break;
                            }
                        if(!fast)
                        {
                            etk.CurrDir = Sorter.CurrDir;
                            etk.Node.Append(ref Enum, Sorter.Ascending,  out nnode, out suc);
                            if(!suc) return null;
                        }
                    }
                }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				GenSeqPredicates(cntx, lastItem, _keys, pd, out _ssf, out _ssf0, out suc);
				if(!suc)
					return null;
				                       	
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(Expression.AndAlso(_ssf.Body, _currFilter.Body), new ParameterExpression[1] {pd});
						var _ssf00 = _ssf0;
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    return Enum;
            }
        }

        /// <summary>
        /// Provider led by the integer column SubPriority; its steps are the same as
        /// QueryFromChangeDate.
        /// </summary>
        public class QueryFromSubPriority : UsersRoleHistoryRepoBase.QueryProvider
        {
            public QueryFromSubPriority(string[] keys)
            {
				_keys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                return new UsersRoleHistoryRepoBase.QueryFromSubPriority(_keys){p = p, _keys = _keys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                IEnumerable<UsersRoleHistory> Enum;

                SortNode nnode;
				
            	suc = true;
				// For an in-memory Source with a descending lead this is OrderByDescending on
				// SubPriority. It produces an IOrderedEnumerable that later nodes extend with
				// ThenBy.
				if(Sorter.Ascending)
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderBy(d => d.SubPriority);
                        else
                            Enum = Source.OrderBy(d => d.SubPriority);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderByDescending(d => d.SubPriority);
                        else
                            Enum = Source.OrderByDescending(d => d.SubPriority);
				}

				if(Sorter.CurrThenBy != null)
				{
						Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}
				
                if(_keys != null && _keys.Length > 0)
                {
                    var lstks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var para = Sorter.ForwardPath;
                    foreach(var etk in lstks)
                    {
                        if(etk.IsEntityAccess || (etk.PrevBy != null && etk.PrevBy.IsEntityAccess)) continue;
                        bool fast = false;
                        foreach(SortToken tk0 in para)
                            if(tk0.Name == etk.Name)
                            {
                                fast = true;
                                break;
                            }
                        if(!fast)
                        {
                            etk.CurrDir = Sorter.CurrDir;
                            etk.Node.Append(ref Enum, Sorter.Ascending,  out nnode, out suc);
                            if(!suc) return null;
                        }
                    }
                }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				GenSeqPredicates(cntx, lastItem, _keys, pd, out _ssf, out _ssf0, out suc);
				if(!suc)
					return null;
				                       	
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(Expression.AndAlso(_ssf.Body, _currFilter.Body), new ParameterExpression[1] {pd});
						var _ssf00 = _ssf0;
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    return Enum;
            }
        }

        /// <summary>
        /// Provider led by the string column OperatorID; same steps and tie-break as the other
        /// column providers.
        /// </summary>
        public class QueryFromOperatorID : UsersRoleHistoryRepoBase.QueryProvider
        {
            public QueryFromOperatorID(string[] keys)
            {
				_keys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                return new UsersRoleHistoryRepoBase.QueryFromOperatorID(_keys){p = p, _keys = _keys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                IEnumerable<UsersRoleHistory> Enum;

                SortNode nnode;
				
            	suc = true;
				if(Sorter.Ascending)
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderBy(d => d.OperatorID);
                        else
                            Enum = Source.OrderBy(d => d.OperatorID);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderByDescending(d => d.OperatorID);
                        else
                            Enum = Source.OrderByDescending(d => d.OperatorID);
				}

				// UpdateQuery on the chosen next node appends its own key and then recurses into
				// the node chosen after it.
				if(Sorter.CurrThenBy != null)
				{
						Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}
				
                if(_keys != null && _keys.Length > 0)
                {
                    var lstks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var para = Sorter.ForwardPath;
                    foreach(var etk in lstks)
                    {
                        if(etk.IsEntityAccess || (etk.PrevBy != null && etk.PrevBy.IsEntityAccess)) continue;
                        bool fast = false;
                        foreach(SortToken tk0 in para)
                            if(tk0.Name == etk.Name)
                            {
                                fast = true;
                                break;
                            }
                        if(!fast)
                        {
                            etk.CurrDir = Sorter.CurrDir;
                            etk.Node.Append(ref Enum, Sorter.Ascending,  out nnode, out suc);
                            if(!suc) return null;
                        }
                    }
                }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				GenSeqPredicates(cntx, lastItem, _keys, pd, out _ssf, out _ssf0, out suc);
				if(!suc)
					return null;
				                       	
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(Expression.AndAlso(_ssf.Body, _currFilter.Body), new ParameterExpression[1] {pd});
						var _ssf00 = _ssf0;
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    return Enum;
            }
        }

        /// <summary>
        /// Provider led by the integer column RoleID; same steps as the other column providers.
        /// </summary>
        public class QueryFromRoleID : UsersRoleHistoryRepoBase.QueryProvider
        {
            public QueryFromRoleID(string[] keys)
            {
				_keys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                return new UsersRoleHistoryRepoBase.QueryFromRoleID(_keys){p = p, _keys = _keys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                IEnumerable<UsersRoleHistory> Enum;

                SortNode nnode;
				
            	suc = true;
				if(Sorter.Ascending)
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderBy(d => d.RoleID);
                        else
                            Enum = Source.OrderBy(d => d.RoleID);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderByDescending(d => d.RoleID);
                        else
                            Enum = Source.OrderByDescending(d => d.RoleID);
				}

				if(Sorter.CurrThenBy != null)
				{
						Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}
				
                // Only names listed in _keys are looked up, and only among the lead's ThenBys. A
                // key with no matching ThenBy is skipped.
                if(_keys != null && _keys.Length > 0)
                {
                    var lstks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var para = Sorter.ForwardPath;
                    foreach(var etk in lstks)
                    {
                        if(etk.IsEntityAccess || (etk.PrevBy != null && etk.PrevBy.IsEntityAccess)) continue;
                        bool fast = false;
                        foreach(SortToken tk0 in para)
                            if(tk0.Name == etk.Name)
                            {
                                fast = true;
                                break;
                            }
                        if(!fast)
                        {
                            etk.CurrDir = Sorter.CurrDir;
                            etk.Node.Append(ref Enum, Sorter.Ascending,  out nnode, out suc);
                            if(!suc) return null;
                        }
                    }
                }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				GenSeqPredicates(cntx, lastItem, _keys, pd, out _ssf, out _ssf0, out suc);
				if(!suc)
					return null;
				                       	
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(Expression.AndAlso(_ssf.Body, _currFilter.Body), new ParameterExpression[1] {pd});
						var _ssf00 = _ssf0;
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    return Enum;
            }
        }

        /// <summary>
        /// Provider led by the string column UserID; same steps as the other column providers.
        /// </summary>
        public class QueryFromUserID : UsersRoleHistoryRepoBase.QueryProvider
        {
            public QueryFromUserID(string[] keys)
            {
				_keys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                return new UsersRoleHistoryRepoBase.QueryFromUserID(_keys){p = p, _keys = _keys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                IEnumerable<UsersRoleHistory> Enum;

                SortNode nnode;
				
            	suc = true;
				if(Sorter.Ascending)
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderBy(d => d.UserID);
                        else
                            Enum = Source.OrderBy(d => d.UserID);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (Source as IQueryable<UsersRoleHistory>).OrderByDescending(d => d.UserID);
                        else
                            Enum = Source.OrderByDescending(d => d.UserID);
				}

				if(Sorter.CurrThenBy != null)
				{
						Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}
				
                if(_keys != null && _keys.Length > 0)
                {
                    var lstks = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var para = Sorter.ForwardPath;
                    foreach(var etk in lstks)
                    {
                        if(etk.IsEntityAccess || (etk.PrevBy != null && etk.PrevBy.IsEntityAccess)) continue;
                        bool fast = false;
                        foreach(SortToken tk0 in para)
                            if(tk0.Name == etk.Name)
                            {
                                fast = true;
                                break;
                            }
                        if(!fast)
                        {
                            etk.CurrDir = Sorter.CurrDir;
                            etk.Node.Append(ref Enum, Sorter.Ascending,  out nnode, out suc);
                            if(!suc) return null;
                        }
                    }
                }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				GenSeqPredicates(cntx, lastItem, _keys, pd, out _ssf, out _ssf0, out suc);
				if(!suc)
					return null;
				                       	
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(Expression.AndAlso(_ssf.Body, _currFilter.Body), new ParameterExpression[1] {pd});
						var _ssf00 = _ssf0;
						// The previous delegate is captured separately here too, so the composed
						// delegate runs the old predicate and then the current filter.
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    return Enum;
            }
        }

        /// <summary>
        /// Provider whose lead is the RoleRef reference. Its rows are still UsersRoleHistory, but
        /// the ordering reads columns of the related Role. GenQuery leaves Source unordered and
        /// lets the reference node append the chosen Role column through the RoleRef path. It then
        /// appends its key tokens' nodes and filters as the column providers do.
        /// </summary>
        public class QueryFromRoleRef : UsersRoleHistoryRepoBase.QueryProvider
        {
            /// <summary>
            /// The set being queried is the Role set, with the history set as parent.
            /// </summary>
            public override string SetTypeID
            {
                get { return "RoleSetDS";}
            }
            
			public override string ParentSetTypeID
            {
                get{ return "UsersRoleHistorySetDS";}
            }

            public QueryFromRoleRef(SortToken[] keys)
            {
				// Keys arrive as tokens, not names. GenQuery and RepoSqlQuery derive the names
				// from them.
				_skeys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                return new UsersRoleHistoryRepoBase.QueryFromRoleRef(_skeys){p = p, _skeys = _skeys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<UsersRoleHistory> Enum;

                // Both branches are the same. The direction is applied later by the reference
                // node's Append, which receives Sorter.Ascending.
                if(Sorter.Ascending)
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (from d in Source as IQueryable<UsersRoleHistory> select d);
                        else
                            Enum = (from d in Source select  d);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (from d in Source as IQueryable<UsersRoleHistory> select d);
                        else
                            Enum = (from d in Source select d);
				}

				SortNode nnode;				
               	// The reference node builds the accessor d.RoleRef and hands it to the chosen Role
               	// node, which orders through that path. nnode receives whatever node that call
               	// reports as the end of the chain.
               	Sorter.Node.Append(ref Enum, Sorter.Ascending, out nnode, out suc);
				if(!suc)
					return null;
					
				// A link with no following column leaves nnode null, and then nothing more is
				// chained.
				if(nnode != null && nnode.CurrThenBy != null)
				{
						nnode.CurrThenBy.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}

                // Each key token's node is appended in the lead's direction. With the tokens from
                // GetSortOptions these are ID nodes, added after the Role ordering.
                if(_skeys != null && _skeys.Length > 0)
                    foreach(var etk in _skeys)
                    {
                        etk.Node.Append(ref Enum, Sorter.Ascending, out nnode, out suc);
                        if(!suc) return null;
                    }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				// The names of the key tokens are passed to GenSeqPredicates in place of _keys.
				List<string> lg = new List<string>();
                if(_skeys != null)
                foreach(SortToken tk in _skeys){lg.Add(tk.Name);}
				GenSeqPredicates(cntx, lastItem, lg.ToArray(), pd, out _ssf, out _ssf0, out suc);

				
				if(!suc)
					return null;
				
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
				    	BinaryExpression t = Expression.AndAlso(_ssf.Body, _currFilter.Body);
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(t, new ParameterExpression[1] {pd});
						var _ssf00 = _ssf0;
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    return Enum;
            }
        }

        /// <summary>
        /// Provider led by the User_UserID reference, ordering history rows by a column of the user
        /// they point to through UserID. Its steps are the same as QueryFromRoleRef.
        /// </summary>
        public class QueryFromUser_UserID : UsersRoleHistoryRepoBase.QueryProvider
        {
            public override string SetTypeID
            {
                // The queried set is the User set, under the history set as parent.
                get { return "UserSetDS";}
            }
            
			public override string ParentSetTypeID
            {
                get{ return "UsersRoleHistorySetDS";}
            }

            public QueryFromUser_UserID(SortToken[] keys)
            {
				_skeys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                return new UsersRoleHistoryRepoBase.QueryFromUser_UserID(_skeys){p = p, _skeys = _skeys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<UsersRoleHistory> Enum;

                if(Sorter.Ascending)
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (from d in Source as IQueryable<UsersRoleHistory> select d);
                        else
                            Enum = (from d in Source select  d);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (from d in Source as IQueryable<UsersRoleHistory> select d);
                        else
                            Enum = (from d in Source select d);
				}

				SortNode nnode;				
               	// The reference node walks d.User_UserID and the chosen User node orders by a
               	// column read through it.
               	Sorter.Node.Append(ref Enum, Sorter.Ascending, out nnode, out suc);
				if(!suc)
					return null;
					
				if(nnode != null && nnode.CurrThenBy != null)
				{
						nnode.CurrThenBy.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}

                if(_skeys != null && _skeys.Length > 0)
                    foreach(var etk in _skeys)
                    {
                        etk.Node.Append(ref Enum, Sorter.Ascending, out nnode, out suc);
                        if(!suc) return null;
                    }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				List<string> lg = new List<string>();
                if(_skeys != null)
                foreach(SortToken tk in _skeys){lg.Add(tk.Name);}
				GenSeqPredicates(cntx, lastItem, lg.ToArray(), pd, out _ssf, out _ssf0, out suc);

				
				if(!suc)
					return null;
				
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
				    	BinaryExpression t = Expression.AndAlso(_ssf.Body, _currFilter.Body);
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(t, new ParameterExpression[1] {pd});
						var _ssf00 = _ssf0;
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    return Enum;
            }
        }

        /// <summary>
        /// Provider led by the User_OperatorID reference, ordering by a column of the user
        /// referenced through OperatorID. Its steps are the same as QueryFromRoleRef.
        /// </summary>
        public class QueryFromUser_OperatorID : UsersRoleHistoryRepoBase.QueryProvider
        {
            public override string SetTypeID
            {
                get { return "UserSetDS";}
            }
            
			public override string ParentSetTypeID
            {
                get{ return "UsersRoleHistorySetDS";}
            }

            public QueryFromUser_OperatorID(SortToken[] keys)
            {
				_skeys = keys;
            }
			
            public override QueryGenerator CreateCopy()
            {
                return new UsersRoleHistoryRepoBase.QueryFromUser_OperatorID(_skeys){p = p, _skeys = _skeys};
            }

            public override IEnumerable<UsersRoleHistory> GenQuery(CallContext cntx, UsersRoleHistory lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<UsersRoleHistory> Enum;

                if(Sorter.Ascending)
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (from d in Source as IQueryable<UsersRoleHistory> select d);
                        else
                            Enum = (from d in Source select  d);
				}				
				else
				{
                        if(Source is IQueryable<UsersRoleHistory>)
                            Enum = (from d in Source as IQueryable<UsersRoleHistory> select d);
                        else
                            Enum = (from d in Source select d);
				}

				SortNode nnode;				
               	// Same hand-off as above, through d.User_OperatorID instead.
               	Sorter.Node.Append(ref Enum, Sorter.Ascending, out nnode, out suc);
				if(!suc)
					return null;
					
				if(nnode != null && nnode.CurrThenBy != null)
				{
						nnode.CurrThenBy.UpdateQuery(ref Enum, out suc);
						if(!suc) return null;
				}

                if(_skeys != null && _skeys.Length > 0)
                    foreach(var etk in _skeys)
                    {
                        etk.Node.Append(ref Enum, Sorter.Ascending, out nnode, out suc);
                        if(!suc) return null;
                    }


				Expression<Func<UsersRoleHistory, bool>> _ssf = null;
				Func<UsersRoleHistory, bool> _ssf0 = null;
                
                ParameterExpression pd;
				if(_currFilter != null)
			    	pd = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UsersRoleHistory), "d");
				    pd = curr_lambda_para;
				}

				List<string> lg = new List<string>();
                if(_skeys != null)
                foreach(SortToken tk in _skeys){lg.Add(tk.Name);}
				GenSeqPredicates(cntx, lastItem, lg.ToArray(), pd, out _ssf, out _ssf0, out suc);

				
				if(!suc)
					return null;
				
				if(_currFilter != null)
				{
					if(_ssf != null)
				    {
				    	BinaryExpression t = Expression.AndAlso(_ssf.Body, _currFilter.Body);
						_ssf = Expression.Lambda<Func<UsersRoleHistory, bool>>(t, new ParameterExpression[1] {pd});
						var _ssf00 = _ssf0;
						_ssf0 = (e => _ssf00(e) && _currFilter0(e));
					}
					else
					{
				    	_ssf = _currFilter;
				    	_ssf0 = _currFilter0;
					}
			    }
			    
				if(_ssf != null)
				{
                    if(Enum is IQueryable<UsersRoleHistory>)
                        Enum = (Enum as IQueryable<UsersRoleHistory>).Where(_ssf);
                    else
                        Enum = Enum.Where(_ssf0 != null ? _ssf0 : _ssf0);
			    }

			    return Enum;
            }
        }

        #region Sort Nodes

        /// <summary>
        /// Sort node for the integer ID column. Append adds OrderBy or ThenBy on ID depending on
        /// whether the sequence is already ordered, and ToSql adds the matching ORDER BY part.
        /// loadOptions lists what may follow ID.
        /// </summary>
        public class IDSort : SortNode
        {
            public IDSort()
            {
            }

            /// <summary>
            /// Three-flag form used by GetSortOptions; the four-flag form also sets IsBool.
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
			
            /// <summary>
            /// Returns a fresh ID node with default flags.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new UsersRoleHistoryRepoBase.IDSort();
            }

            public override string Name
            {
                get{return "ID";}
            }
            
            public override string Property
            {
                get{return "ID";}
            }

            /// <summary>
            /// Column nodes end a chain: Next is always null and assignments are ignored.
            /// </summary>
            public override SortNode Next
            {
                get{return null;}
                set{return;}
            }
			
            /// <summary>
            /// Appends ID, then asks the node chosen after it to do the same, so a chain such as
            /// ID, ChangeDate, Operation is applied in that order.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
                SortNode tnode;
                Append(ref Enum, out tnode, out Suc);
                if((tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            
            /// <summary>
            /// Asc overrides the node's own direction when given; null means the node's Ascending
            /// is used.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Expression<Func<T, int>> key;
                ParameterExpression p;
                // Reuses the provider's parameter if one is set, so this key refers to the same
                // lambda parameter as the rest of the query.
                if(Provider.p == null)
                    p = Expression.Parameter(typeof(T), "d");
                else
                    p = Provider.p;
				  
		        // With an accessor from a reference node, the key reads ID through it, as in
		        // d.RoleRef.ID; otherwise it reads d.ID. The key type must match the property
		        // type, because the as cast yields null for any other lambda type.
		        if(Provider.Accessor == null)
                    key = Expression.Lambda(Expression.PropertyOrField(p, "ID"), new ParameterExpression[] {p}) as Expression<Func<T, int>>;
                else
                    key = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"), new ParameterExpression[] {p}) as Expression<Func<T, int>>;


                // The compiled key serves the in-memory branches; the expression serves the
                // IQueryable branches.
                Func<T, int> fkey = key.Compile();
                // IOrderedQueryable is tested before IQueryable, and IOrderedEnumerable before the
                // plain case. An already ordered sequence therefore gets ThenBy and keeps its
                // earlier keys rather than being re-sorted by ID alone.
                if(Enum is IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
                }
                else if(Enum is IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
                }
                else
                {	
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
                }
            }

			/// <summary>
			/// Form called by a reference node. cac is the accessor to the related entity, so the
			/// key is cac.ID under parameter p, and p is stored on this node's provider for later
			/// nodes.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Provider.p = p;
                Expression<Func<T, int>> key = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), new ParameterExpression[] {p}) as Expression<Func<T, int>>;
                Func<T, int> fkey = key.Compile();
                 if(Enum is IOrderedQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
				}
				else if(Enum is IQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
				}
				else if(Enum is IOrderedEnumerable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
				}
				else
				{
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
				}					

			}
			/// <summary>
			/// Appends the ORDER BY part for ID, with a comma separator if earlier parts exist.
			/// Without a reference path it uses the schema-mapped UsersRoleHistories table, quoted
			/// with the spec's _elq and _erq; after a reference node it uses the alias path in
			/// CurrentPath. The direction comes from Ascending, so callers set CurrDir before this
			/// runs, as RepoSqlQuery does.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UsersRoleHistories"+ rspecs._erq +"." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq+ " " + (Ascending ? "ASC" : "DESC"));

            }

            /// <summary>
            /// Lists the nodes that may follow ID: the six other columns and the three references,
            /// never ID itself. Below the top chain each is marked as such, and the first
            /// CurrTableSortBase among the previous node's ThenBys is added so that a chain inside
            /// a related set can step back.
            /// </summary>
            protected override void loadOptions()
            {   
                List<SortNode> thns = new List<SortNode>(new SortNode[]{new UsersRoleHistoryRepoBase.ChangeDateSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperationSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.SubPrioritySort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperatorIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.RoleIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.UserIDSort(false, false, false,false),                });
				
                thns.AddRange(new SortNode[]{
                	new UsersRoleHistoryRepoBase.RoleRefSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_UserIDSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_OperatorIDSort(false, false, false)});

				// Top-chain nodes skip this block, so the step-back entry appears only in chains
				// below the top.
				if(!IsTopChain)
				{
                    foreach(SortNode node in thns)
                    { 
                        var n = node; n.IsTopChain = false; 
                    }
                    
                    if(PrevBy != null)
    					foreach(SortNode node in  PrevBy.ThenBys)
                            if(node is CurrTableSortBase) {thns.Add(node); break;}
				}
                _thenBys = thns.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the DateTime ChangeDate column; same structure as IDSort with a DateTime
        /// key.
        /// </summary>
        public class ChangeDateSort : SortNode
        {
            public ChangeDateSort()
            {
            }

            public ChangeDateSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;               
            }

            public ChangeDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;               
            }
			
            public override SortNode CreateNode()
            {
                return new UsersRoleHistoryRepoBase.ChangeDateSort();
            }

            public override string Name
            {
                get{return "ChangeDate";}
            }
            
            public override string Property
            {
                get{return "ChangeDate";}
            }

            public override SortNode Next
            {
                get{return null;}
                set{return;}
            }
			
            /// <summary>
            /// Adds ChangeDate, then recursively the next chosen node, stopping at the first
            /// failure.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
                SortNode tnode;
                Append(ref Enum, out tnode, out Suc);
                if((tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                // DateTime must match the property type for the lambda cast below to succeed.
                Expression<Func<T, DateTime>> key;
                ParameterExpression p;
                if(Provider.p == null)
                    p = Expression.Parameter(typeof(T), "d");
                else
                    p = Provider.p;
				  
		        if(Provider.Accessor == null)
                    key = Expression.Lambda(Expression.PropertyOrField(p, "ChangeDate"), new ParameterExpression[] {p}) as Expression<Func<T, DateTime>>;
                else
                    key = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ChangeDate"), new ParameterExpression[] {p}) as Expression<Func<T, DateTime>>;


                Func<T, DateTime> fkey = key.Compile();
                if(Enum is IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
                }
                else if(Enum is IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
                }
                else
                {	
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
                }
            }

			/// <summary>
			/// Called through a reference path; it stores p on the provider so that later keys
			/// share it.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Provider.p = p;
                Expression<Func<T, DateTime>> key = Expression.Lambda(Expression.PropertyOrField(cac, "ChangeDate"), new ParameterExpression[] {p}) as Expression<Func<T, DateTime>>;
                Func<T, DateTime> fkey = key.Compile();
                 if(Enum is IOrderedQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
				}
				else if(Enum is IQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
				}
				else if(Enum is IOrderedEnumerable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
				}
				else
				{
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
				}					

			}
			/// <summary>
			/// Same ORDER BY pattern as IDSort. For an existing part X ASC and a descending node,
			/// the text becomes X ASC, &lt;table&gt;.&lt;ChangeDate&gt; DESC with the spec's
			/// quoting.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UsersRoleHistories"+ rspecs._erq +"." + rspecs._elq + "ChangeDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ChangeDate" + rspecs._erq+ " " + (Ascending ? "ASC" : "DESC"));

            }

            /// <summary>
            /// Followers of ChangeDate are every other column and the three references.
            /// </summary>
            protected override void loadOptions()
            {   
                List<SortNode> thns = new List<SortNode>(new SortNode[]{new UsersRoleHistoryRepoBase.IDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperationSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.SubPrioritySort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperatorIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.RoleIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.UserIDSort(false, false, false,false),                });
				
                thns.AddRange(new SortNode[]{
                	new UsersRoleHistoryRepoBase.RoleRefSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_UserIDSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_OperatorIDSort(false, false, false)});

				if(!IsTopChain)
				{
                    foreach(SortNode node in thns)
                    { 
                        var n = node; n.IsTopChain = false; 
                    }
                    
                    if(PrevBy != null)
    					foreach(SortNode node in  PrevBy.ThenBys)
                            if(node is CurrTableSortBase) {thns.Add(node); break;}
				}
                _thenBys = thns.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the string Operation column, keyed by string.
        /// </summary>
        public class OperationSort : SortNode
        {
            public OperationSort()
            {
            }

            public OperationSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;               
            }

            public OperationSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;               
            }
			
            public override SortNode CreateNode()
            {
                return new UsersRoleHistoryRepoBase.OperationSort();
            }

            public override string Name
            {
                get{return "Operation";}
            }
            
            public override string Property
            {
                get{return "Operation";}
            }

            public override SortNode Next
            {
                get{return null;}
                set{return;}
            }
			
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
                SortNode tnode;
                Append(ref Enum, out tnode, out Suc);
                if((tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                // The same direction rule applies: an explicit Asc wins, otherwise the node's own
                // Ascending.
                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Expression<Func<T, string>> key;
                ParameterExpression p;
                if(Provider.p == null)
                    p = Expression.Parameter(typeof(T), "d");
                else
                    p = Provider.p;
				  
		        if(Provider.Accessor == null)
                    key = Expression.Lambda(Expression.PropertyOrField(p, "Operation"), new ParameterExpression[] {p}) as Expression<Func<T, string>>;
                else
                    key = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "Operation"), new ParameterExpression[] {p}) as Expression<Func<T, string>>;


                Func<T, string> fkey = key.Compile();
                if(Enum is IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
                }
                else if(Enum is IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
                }
                else
                {	
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
                }
            }

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Provider.p = p;
                Expression<Func<T, string>> key = Expression.Lambda(Expression.PropertyOrField(cac, "Operation"), new ParameterExpression[] {p}) as Expression<Func<T, string>>;
                Func<T, string> fkey = key.Compile();
                 if(Enum is IOrderedQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
				}
				else if(Enum is IQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
				}
				else if(Enum is IOrderedEnumerable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
				}
				else
				{
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
				}					

			}
			/// <summary>
			/// Writes Operation into ORDER BY, prefixed by CurrentPath once a reference has set
			/// PathAppended.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UsersRoleHistories"+ rspecs._erq +"." + rspecs._elq + "Operation" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "Operation" + rspecs._erq+ " " + (Ascending ? "ASC" : "DESC"));

            }

            /// <summary>
            /// Followers of Operation are the six other columns and the three references.
            /// </summary>
            protected override void loadOptions()
            {   
                List<SortNode> thns = new List<SortNode>(new SortNode[]{new UsersRoleHistoryRepoBase.IDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.ChangeDateSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.SubPrioritySort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperatorIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.RoleIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.UserIDSort(false, false, false,false),                });
				
                thns.AddRange(new SortNode[]{
                	new UsersRoleHistoryRepoBase.RoleRefSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_UserIDSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_OperatorIDSort(false, false, false)});

				if(!IsTopChain)
				{
                    foreach(SortNode node in thns)
                    { 
                        var n = node; n.IsTopChain = false; 
                    }
                    
                    if(PrevBy != null)
    					foreach(SortNode node in  PrevBy.ThenBys)
                            if(node is CurrTableSortBase) {thns.Add(node); break;}
				}
                _thenBys = thns.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the integer SubPriority column; same structure as IDSort.
        /// </summary>
        public class SubPrioritySort : SortNode
        {
            public SubPrioritySort()
            {
            }

            public SubPrioritySort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;               
            }

            public SubPrioritySort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;               
            }
			
            public override SortNode CreateNode()
            {
                return new UsersRoleHistoryRepoBase.SubPrioritySort();
            }

            public override string Name
            {
                get{return "SubPriority";}
            }
            
            public override string Property
            {
                get{return "SubPriority";}
            }

            public override SortNode Next
            {
                get{return null;}
                set{return;}
            }
			
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
                SortNode tnode;
                Append(ref Enum, out tnode, out Suc);
                if((tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Expression<Func<T, int>> key;
                ParameterExpression p;
                if(Provider.p == null)
                    p = Expression.Parameter(typeof(T), "d");
                else
                    p = Provider.p;
				  
		        if(Provider.Accessor == null)
                    key = Expression.Lambda(Expression.PropertyOrField(p, "SubPriority"), new ParameterExpression[] {p}) as Expression<Func<T, int>>;
                else
                    key = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "SubPriority"), new ParameterExpression[] {p}) as Expression<Func<T, int>>;


                // Compiled on every Append call; only the in-memory branches use the delegate.
                Func<T, int> fkey = key.Compile();
                if(Enum is IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
                }
                else if(Enum is IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
                }
                else
                {	
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
                }
            }

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Provider.p = p;
                Expression<Func<T, int>> key = Expression.Lambda(Expression.PropertyOrField(cac, "SubPriority"), new ParameterExpression[] {p}) as Expression<Func<T, int>>;
                Func<T, int> fkey = key.Compile();
                 if(Enum is IOrderedQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
				}
				else if(Enum is IQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
				}
				else if(Enum is IOrderedEnumerable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
				}
				else
				{
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
				}					

			}
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UsersRoleHistories"+ rspecs._erq +"." + rspecs._elq + "SubPriority" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "SubPriority" + rspecs._erq+ " " + (Ascending ? "ASC" : "DESC"));

            }

            protected override void loadOptions()
            {   
                List<SortNode> thns = new List<SortNode>(new SortNode[]{new UsersRoleHistoryRepoBase.IDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.ChangeDateSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperationSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperatorIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.RoleIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.UserIDSort(false, false, false,false),                });
				
                thns.AddRange(new SortNode[]{
                	new UsersRoleHistoryRepoBase.RoleRefSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_UserIDSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_OperatorIDSort(false, false, false)});

				if(!IsTopChain)
				{
                    foreach(SortNode node in thns)
                    { 
                        var n = node; n.IsTopChain = false; 
                    }
                    
                    if(PrevBy != null)
    					foreach(SortNode node in  PrevBy.ThenBys)
                            if(node is CurrTableSortBase) {thns.Add(node); break;}
				}
                _thenBys = thns.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the string OperatorID column; same structure as IDSort with a string key.
        /// </summary>
        public class OperatorIDSort : SortNode
        {
            public OperatorIDSort()
            {
            }

            public OperatorIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;               
            }

            public OperatorIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;               
            }
			
            public override SortNode CreateNode()
            {
                return new UsersRoleHistoryRepoBase.OperatorIDSort();
            }

            public override string Name
            {
                get{return "OperatorID";}
            }
            
            public override string Property
            {
                get{return "OperatorID";}
            }

            public override SortNode Next
            {
                get{return null;}
                set{return;}
            }
			
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
                SortNode tnode;
                Append(ref Enum, out tnode, out Suc);
                if((tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Expression<Func<T, string>> key;
                ParameterExpression p;
                if(Provider.p == null)
                    p = Expression.Parameter(typeof(T), "d");
                else
                    p = Provider.p;
				  
		        if(Provider.Accessor == null)
                    key = Expression.Lambda(Expression.PropertyOrField(p, "OperatorID"), new ParameterExpression[] {p}) as Expression<Func<T, string>>;
                else
                    key = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "OperatorID"), new ParameterExpression[] {p}) as Expression<Func<T, string>>;


                Func<T, string> fkey = key.Compile();
                if(Enum is IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
                }
                else if(Enum is IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
                }
                else
                {	
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
                }
            }

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Provider.p = p;
                Expression<Func<T, string>> key = Expression.Lambda(Expression.PropertyOrField(cac, "OperatorID"), new ParameterExpression[] {p}) as Expression<Func<T, string>>;
                Func<T, string> fkey = key.Compile();
                 if(Enum is IOrderedQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
				}
				else if(Enum is IQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
				}
				else if(Enum is IOrderedEnumerable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
				}
				else
				{
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
				}					

			}
			/// <summary>
			/// Writes OperatorID into ORDER BY as a column of the history table, not of the joined
			/// Users table.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UsersRoleHistories"+ rspecs._erq +"." + rspecs._elq + "OperatorID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "OperatorID" + rspecs._erq+ " " + (Ascending ? "ASC" : "DESC"));

            }

            protected override void loadOptions()
            {   
                List<SortNode> thns = new List<SortNode>(new SortNode[]{new UsersRoleHistoryRepoBase.IDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.ChangeDateSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperationSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.SubPrioritySort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.RoleIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.UserIDSort(false, false, false,false),                });
				
                thns.AddRange(new SortNode[]{
                	new UsersRoleHistoryRepoBase.RoleRefSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_UserIDSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_OperatorIDSort(false, false, false)});

				if(!IsTopChain)
				{
                    foreach(SortNode node in thns)
                    { 
                        var n = node; n.IsTopChain = false; 
                    }
                    
                    if(PrevBy != null)
    					foreach(SortNode node in  PrevBy.ThenBys)
                            if(node is CurrTableSortBase) {thns.Add(node); break;}
				}
                _thenBys = thns.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the integer RoleID column; same structure as IDSort.
        /// </summary>
        public class RoleIDSort : SortNode
        {
            public RoleIDSort()
            {
            }

            public RoleIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;               
            }

            public RoleIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;               
            }
			
            public override SortNode CreateNode()
            {
                return new UsersRoleHistoryRepoBase.RoleIDSort();
            }

            public override string Name
            {
                get{return "RoleID";}
            }
            
            public override string Property
            {
                get{return "RoleID";}
            }

            public override SortNode Next
            {
                get{return null;}
                set{return;}
            }
			
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
                SortNode tnode;
                Append(ref Enum, out tnode, out Suc);
                if((tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Expression<Func<T, int>> key;
                ParameterExpression p;
                if(Provider.p == null)
                    p = Expression.Parameter(typeof(T), "d");
                else
                    p = Provider.p;
				  
		        if(Provider.Accessor == null)
                    key = Expression.Lambda(Expression.PropertyOrField(p, "RoleID"), new ParameterExpression[] {p}) as Expression<Func<T, int>>;
                else
                    key = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "RoleID"), new ParameterExpression[] {p}) as Expression<Func<T, int>>;


                Func<T, int> fkey = key.Compile();
                if(Enum is IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
                }
                else if(Enum is IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
                }
                else
                {	
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
                }
            }

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Provider.p = p;
                Expression<Func<T, int>> key = Expression.Lambda(Expression.PropertyOrField(cac, "RoleID"), new ParameterExpression[] {p}) as Expression<Func<T, int>>;
                Func<T, int> fkey = key.Compile();
                 if(Enum is IOrderedQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
				}
				else if(Enum is IQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
				}
				else if(Enum is IOrderedEnumerable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
				}
				else
				{
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
				}					

			}
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Sorting by RoleID reads the history table's own column and needs no join, unlike
                // RoleRefSort.
                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UsersRoleHistories"+ rspecs._erq +"." + rspecs._elq + "RoleID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "RoleID" + rspecs._erq+ " " + (Ascending ? "ASC" : "DESC"));

            }

            protected override void loadOptions()
            {   
                List<SortNode> thns = new List<SortNode>(new SortNode[]{new UsersRoleHistoryRepoBase.IDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.ChangeDateSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperationSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.SubPrioritySort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperatorIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.UserIDSort(false, false, false,false),                });
				
                thns.AddRange(new SortNode[]{
                	new UsersRoleHistoryRepoBase.RoleRefSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_UserIDSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_OperatorIDSort(false, false, false)});

				if(!IsTopChain)
				{
                    foreach(SortNode node in thns)
                    { 
                        var n = node; n.IsTopChain = false; 
                    }
                    
                    if(PrevBy != null)
    					foreach(SortNode node in  PrevBy.ThenBys)
                            if(node is CurrTableSortBase) {thns.Add(node); break;}
				}
                _thenBys = thns.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the string UserID column; same structure as IDSort.
        /// </summary>
        public class UserIDSort : SortNode
        {
            public UserIDSort()
            {
            }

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
                return new UsersRoleHistoryRepoBase.UserIDSort();
            }

            public override string Name
            {
                get{return "UserID";}
            }
            
            public override string Property
            {
                get{return "UserID";}
            }

            public override SortNode Next
            {
                get{return null;}
                set{return;}
            }
			
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
                SortNode tnode;
                Append(ref Enum, out tnode, out Suc);
                if((tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Expression<Func<T, string>> key;
                ParameterExpression p;
                if(Provider.p == null)
                    p = Expression.Parameter(typeof(T), "d");
                else
                    p = Provider.p;
				  
		        if(Provider.Accessor == null)
                    key = Expression.Lambda(Expression.PropertyOrField(p, "UserID"), new ParameterExpression[] {p}) as Expression<Func<T, string>>;
                else
                    key = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "UserID"), new ParameterExpression[] {p}) as Expression<Func<T, string>>;


                Func<T, string> fkey = key.Compile();
                if(Enum is IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
                }
                else if(Enum is IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
                }
                else if(Enum is IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
                }
                else
                {	
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
                }
            }

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                bool IsAsc= Asc.HasValue ? Asc.Value : Ascending;
				
                Provider.p = p;
                Expression<Func<T, string>> key = Expression.Lambda(Expression.PropertyOrField(cac, "UserID"), new ParameterExpression[] {p}) as Expression<Func<T, string>>;
                Func<T, string> fkey = key.Compile();
                 if(Enum is IOrderedQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(key);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(key);
				}
				else if(Enum is IQueryable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IQueryable<T>).OrderBy(key);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(key);
				}
				else if(Enum is IOrderedEnumerable<T>)
				{
                    if(IsAsc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fkey);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fkey);
				}
				else
				{
                    if(IsAsc)
                        Enum = Enum.OrderBy(fkey);
                    else
                        Enum = Enum.OrderByDescending(fkey);
				}					

			}
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq+"UsersRoleHistories"+ rspecs._erq +"." + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "UserID" + rspecs._erq+ " " + (Ascending ? "ASC" : "DESC"));

            }

            /// <summary>
            /// Followers of UserID are the six other columns and the three references.
            /// </summary>
            protected override void loadOptions()
            {   
                List<SortNode> thns = new List<SortNode>(new SortNode[]{new UsersRoleHistoryRepoBase.IDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.ChangeDateSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperationSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.SubPrioritySort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.OperatorIDSort(false, false, false,false),
                	new UsersRoleHistoryRepoBase.RoleIDSort(false, false, false,false),                });
				
                thns.AddRange(new SortNode[]{
                	new UsersRoleHistoryRepoBase.RoleRefSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_UserIDSort(false, false, false),
                	new UsersRoleHistoryRepoBase.User_OperatorIDSort(false, false, false)});

				if(!IsTopChain)
				{
                    foreach(SortNode node in thns)
                    { 
                        var n = node; n.IsTopChain = false; 
                    }
                    
                    if(PrevBy != null)
    					foreach(SortNode node in  PrevBy.ThenBys)
                            if(node is CurrTableSortBase) {thns.Add(node); break;}
				}
                _thenBys = thns.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the RoleRef reference. It has no key of its own: Append builds the path to
        /// the related Role and hands it to Next, the Role node chosen after it. ToSql registers
        /// the join to Roles and points later columns at it. Its followers are Role's sort options.
        /// </summary>
        public class RoleRefSort : SortNode
        {
            private SortNode _next = null;

            /// <summary>
            /// Carried over to copies by CreateCopy.
            /// </summary>
            protected RoleRepoBase set = null;

            /// <summary>
            /// Marked as entity access and kept off the top chain. _buildSorter and NextSorters
            /// then expect a Role column next.
            /// </summary>
            public RoleRefSort()
            {
                IsEntityAccess = true;
                IsTopChain = false;
            }

            public RoleRefSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;               
                IsTopChain = false;
            }

            public override SortNode CreateNode()
            {
                return new UsersRoleHistoryRepoBase.RoleRefSort();
            }
            public override SortNode CreateCopy()
            {
                SortNode snd =  base.CreateCopy();
                (snd as UsersRoleHistoryRepoBase.RoleRefSort).set = set;
                return snd;
            }
            
            public override string Name
            {
                get{return "RoleRef";}
            }
            
            public override string Property
            {
                get{return "RoleRef";}
            }

            /// <summary>
            /// Unlike column nodes, Next is stored: it is the Role node chosen after this
            /// reference.
            /// </summary>
            public override SortNode Next
            {
                get{return _next;}
                set{_next = value; }
            }

            /// <summary>
            /// tnode may be null here, when no Role node follows, so it is tested before use.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
            	SortNode tnode;
				Append(ref Enum, out tnode, out Suc);
                if(tnode != null && (tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// With no Next, nothing is appended and next stays null with success. Otherwise the
            /// accessor becomes d.RoleRef, or Accessor.RoleRef inside a longer chain, and Next
            /// appends its key through it.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            { 
                Suc = true;
            	next = null;
                    
            	if(Next != null)
                {
                    Expression CurrAccessor;
                    ParameterExpression p;
                    if(Provider.p == null)
                        p = Expression.Parameter(typeof(T), "d");
                    else
                        p = Provider.p;

                    if(Provider.Accessor == null)
                    {
                        CurrAccessor = Expression.PropertyOrField(p, "RoleRef");
                    }
                    else
                    {
                        CurrAccessor = Expression.PropertyOrField(Provider.Accessor, "RoleRef");
                    }
                    
                    // Next's provider gets the same parameter and the new accessor, so its key
                    // lambda is built over d.RoleRef.
                    Next.Provider.p = p;
                    Next.Provider.Accessor = CurrAccessor;
                    Next.Append(p, CurrAccessor, ref Enum, Asc, out next, out Suc);
                }
            }

			/// <summary>
			/// Nested form, used when this reference follows another. The incoming accessor is
			/// stored on this provider and extended by RoleRef before being passed to Next.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {         
                Suc = true;
            	next = null;
                    
            	if(Next != null)
                {
                    Provider.p = p;
                    Provider.Accessor = cac;
   
                    cac = Expression.PropertyOrField(cac, "RoleRef");
                    
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }
            
            /// <summary>
            /// Registers or reuses the join from UsersRoleHistories.RoleID to Roles.ID, at the root
            /// or under the current join. Matching by MemberRef means the same reference used twice
            /// yields one join. The join then becomes current, and CurrentPath is set to its alias
            /// path with a trailing dot so the following column's ToSql writes against the joined
            /// table.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo jtable;

                if(joins.CurrentRef == null)
                {
                    jtable = joins.RefRoots.Where(d => d.MemberRef == "RoleRef").SingleOrDefault();
                    if(jtable == null)
                    {
                        jtable = new SetRefInfo();
                        jtable.JointSetPath_ = rspecs.mapSchema("dbo");
                        jtable.JointSetName_ = "Roles";
                        jtable.JointKeys_ = new string[]{"ID"};
                        jtable.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jtable.CurrSetName_ = "UsersRoleHistories";
                        jtable.CurrKeys_ = new string[]{"RoleID"};
                        jtable.MemberRef = "RoleRef";
                        joins.RefRoots.Add(jtable);
                    }
                }
                else
                {
                    jtable = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "RoleRef").SingleOrDefault();
                    if(jtable == null)
                    {
                        jtable = new SetRefInfo();
                        jtable.JointSetPath_ = rspecs.mapSchema("dbo");
                        jtable.JointSetName_ = "Roles";
                        jtable.JointKeys_ = new string[]{"ID"};
                        jtable.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jtable.CurrSetName_ = "UsersRoleHistories";
                        jtable.CurrKeys_ = new string[]{"RoleID"};
                        jtable.MemberRef = "RoleRef";
                        joins.CurrentRef.ChildRefs.Add(jtable);
                        jtable.ParentRef = joins.CurrentRef;
                    }
                }
                
                // The following ToSql call sees this join as current, so a nested reference
                // becomes its child.
                joins.CurrentRef = jtable;
                sqlexpr.CurrentPath = jtable.GetRefPath("_")+".";
                sqlexpr.PathAppended = true;
                    
            }

            /// <summary>
            /// Followers are Role's own top-level options, built with BackTracking true and marked
            /// as not top chain.
            /// </summary>
            protected override void loadOptions()
            {   
                List<SortToken> topChain = RoleRepoBase.GetSortOptions(true);
                List<SortNode> thns = new List<SortNode>();
                
                foreach(SortToken tk in topChain)
                {
                    thns.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                
                _thenBys = thns.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the User_UserID reference; same scheme as RoleRefSort, reaching the user
        /// through UserID.
        /// </summary>
        public class User_UserIDSort : SortNode
        {
            private SortNode _next = null;

            protected UserRepoBase set = null;

            public User_UserIDSort()
            {
                IsEntityAccess = true;
                IsTopChain = false;
            }

            public User_UserIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;               
                IsTopChain = false;
            }

            public override SortNode CreateNode()
            {
                return new UsersRoleHistoryRepoBase.User_UserIDSort();
            }
            public override SortNode CreateCopy()
            {
                SortNode snd =  base.CreateCopy();
                (snd as UsersRoleHistoryRepoBase.User_UserIDSort).set = set;
                return snd;
            }
            
            public override string Name
            {
                get{return "User_UserID";}
            }
            
            public override string Property
            {
                get{return "User_UserID";}
            }

            public override SortNode Next
            {
                get{return _next;}
                set{_next = value; }
            }

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
            	SortNode tnode;
				Append(ref Enum, out tnode, out Suc);
                if(tnode != null && (tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Builds d.User_UserID, or extends the current accessor, and lets the chosen User node
            /// order through it.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            { 
                Suc = true;
            	next = null;
                    
            	if(Next != null)
                {
                    Expression CurrAccessor;
                    ParameterExpression p;
                    if(Provider.p == null)
                        p = Expression.Parameter(typeof(T), "d");
                    else
                        p = Provider.p;

                    if(Provider.Accessor == null)
                    {
                        CurrAccessor = Expression.PropertyOrField(p, "User_UserID");
                    }
                    else
                    {
                        CurrAccessor = Expression.PropertyOrField(Provider.Accessor, "User_UserID");
                    }
                    
                    Next.Provider.p = p;
                    Next.Provider.Accessor = CurrAccessor;
                    Next.Append(p, CurrAccessor, ref Enum, Asc, out next, out Suc);
                }
            }

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {         
                Suc = true;
            	next = null;
                    
            	if(Next != null)
                {
                    Provider.p = p;
                    Provider.Accessor = cac;
   
                    cac = Expression.PropertyOrField(cac, "User_UserID");
                    
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }
            
            /// <summary>
            /// Join from UsersRoleHistories.UserID to Users.ID, stored under MemberRef User_UserID.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo jtable;

                if(joins.CurrentRef == null)
                {
                    jtable = joins.RefRoots.Where(d => d.MemberRef == "User_UserID").SingleOrDefault();
                    if(jtable == null)
                    {
                        jtable = new SetRefInfo();
                        jtable.JointSetPath_ = rspecs.mapSchema("dbo");
                        jtable.JointSetName_ = "Users";
                        jtable.JointKeys_ = new string[]{"ID"};
                        jtable.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jtable.CurrSetName_ = "UsersRoleHistories";
                        jtable.CurrKeys_ = new string[]{"UserID"};
                        jtable.MemberRef = "User_UserID";
                        joins.RefRoots.Add(jtable);
                    }
                }
                else
                {
                    jtable = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "User_UserID").SingleOrDefault();
                    if(jtable == null)
                    {
                        jtable = new SetRefInfo();
                        jtable.JointSetPath_ = rspecs.mapSchema("dbo");
                        jtable.JointSetName_ = "Users";
                        jtable.JointKeys_ = new string[]{"ID"};
                        jtable.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jtable.CurrSetName_ = "UsersRoleHistories";
                        jtable.CurrKeys_ = new string[]{"UserID"};
                        jtable.MemberRef = "User_UserID";
                        joins.CurrentRef.ChildRefs.Add(jtable);
                        jtable.ParentRef = joins.CurrentRef;
                    }
                }
                
                joins.CurrentRef = jtable;
                sqlexpr.CurrentPath = jtable.GetRefPath("_")+".";
                sqlexpr.PathAppended = true;
                    
            }

            /// <summary>
            /// Followers are the User set's top-level options, marked as not top chain.
            /// </summary>
            protected override void loadOptions()
            {   
                List<SortToken> topChain = UserRepoBase.GetSortOptions(true);
                List<SortNode> thns = new List<SortNode>();
                
                foreach(SortToken tk in topChain)
                {
                    thns.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                
                _thenBys = thns.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the User_OperatorID reference; same scheme as RoleRefSort, reaching the
        /// user through OperatorID.
        /// </summary>
        public class User_OperatorIDSort : SortNode
        {
            private SortNode _next = null;

            protected UserRepoBase set = null;

            public User_OperatorIDSort()
            {
                IsEntityAccess = true;
                IsTopChain = false;
            }

            public User_OperatorIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;               
                IsTopChain = false;
            }

            public override SortNode CreateNode()
            {
                return new UsersRoleHistoryRepoBase.User_OperatorIDSort();
            }
            public override SortNode CreateCopy()
            {
                SortNode snd =  base.CreateCopy();
                (snd as UsersRoleHistoryRepoBase.User_OperatorIDSort).set = set;
                return snd;
            }
            
            public override string Name
            {
                get{return "User_OperatorID";}
            }
            
            public override string Property
            {
                get{return "User_OperatorID";}
            }

            public override SortNode Next
            {
                get{return _next;}
                set{_next = value; }
            }

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
            {
            	SortNode tnode;
				Append(ref Enum, out tnode, out Suc);
                if(tnode != null && (tnode.CurrThenBy != null) && Suc)
                    tnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Builds d.User_OperatorID, or extends the current accessor, and lets the chosen User
            /// node order through it.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            { 
                Suc = true;
            	next = null;
                    
            	if(Next != null)
                {
                    Expression CurrAccessor;
                    ParameterExpression p;
                    if(Provider.p == null)
                        p = Expression.Parameter(typeof(T), "d");
                    else
                        p = Provider.p;

                    if(Provider.Accessor == null)
                    {
                        CurrAccessor = Expression.PropertyOrField(p, "User_OperatorID");
                    }
                    else
                    {
                        CurrAccessor = Expression.PropertyOrField(Provider.Accessor, "User_OperatorID");
                    }
                    
                    Next.Provider.p = p;
                    Next.Provider.Accessor = CurrAccessor;
                    Next.Append(p, CurrAccessor, ref Enum, Asc, out next, out Suc);
                }
            }

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {         
                Suc = true;
            	next = null;
                    
            	if(Next != null)
                {
                    Provider.p = p;
                    Provider.Accessor = cac;
   
                    cac = Expression.PropertyOrField(cac, "User_OperatorID");
                    
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }
            
            /// <summary>
            /// Also joins Users, but from OperatorID. The distinct MemberRef keeps this join
            /// separate from the User_UserID one, so both users can appear in one query.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo jtable;

                if(joins.CurrentRef == null)
                {
                    jtable = joins.RefRoots.Where(d => d.MemberRef == "User_OperatorID").SingleOrDefault();
                    if(jtable == null)
                    {
                        jtable = new SetRefInfo();
                        jtable.JointSetPath_ = rspecs.mapSchema("dbo");
                        jtable.JointSetName_ = "Users";
                        jtable.JointKeys_ = new string[]{"ID"};
                        jtable.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jtable.CurrSetName_ = "UsersRoleHistories";
                        jtable.CurrKeys_ = new string[]{"OperatorID"};
                        jtable.MemberRef = "User_OperatorID";
                        joins.RefRoots.Add(jtable);
                    }
                }
                else
                {
                    jtable = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "User_OperatorID").SingleOrDefault();
                    if(jtable == null)
                    {
                        jtable = new SetRefInfo();
                        jtable.JointSetPath_ = rspecs.mapSchema("dbo");
                        jtable.JointSetName_ = "Users";
                        jtable.JointKeys_ = new string[]{"ID"};
                        jtable.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jtable.CurrSetName_ = "UsersRoleHistories";
                        jtable.CurrKeys_ = new string[]{"OperatorID"};
                        jtable.MemberRef = "User_OperatorID";
                        joins.CurrentRef.ChildRefs.Add(jtable);
                        jtable.ParentRef = joins.CurrentRef;
                    }
                }
                
                joins.CurrentRef = jtable;
                sqlexpr.CurrentPath = jtable.GetRefPath("_")+".";
                sqlexpr.PathAppended = true;
                    
            }

            /// <summary>
            /// Followers are the User set's top-level options, the same list that User_UserIDSort
            /// uses.
            /// </summary>
            protected override void loadOptions()
            {   
                List<SortToken> topChain = UserRepoBase.GetSortOptions(true);
                List<SortNode> thns = new List<SortNode>();
                
                foreach(SortToken tk in topChain)
                {
                    thns.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                
                _thenBys = thns.ToArray();
            }
        }
        #endregion

        #endregion
    }
}
