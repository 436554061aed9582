/*
 * Provides the sort and filter machinery for querying ShortMessageAudience records, either through
 * LINQ over a queryable or in-memory source or by writing SQL order and filter text. A query
 * starts as tokens: _buildSorter walks the order tokens into a chain of SortToken options built by
 * GetSortOptions, and GetRepoQuery parses the filter tokens and hands the parsed tree to the lead
 * token's QueryProvider through InitQuery. The QueryProvider subclasses turn that chain into
 * OrderBy/ThenBy calls in GenQuery, or into SQL in RepoSqlQuery, and add a sequence predicate
 * built by GenSeqPredicates from a given last item. Compiled filters are cached in static
 * dictionaries shared by all provider instances and guarded by locks, and InitGlobalFilter empties
 * that cache whenever the global filter changes. The SortNode subclasses order by one column each,
 * while the two reference nodes route ordering and SQL joins through the related ShortMessage and
 * User records.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Abstract base for the ShortMessageAudience repository: derived classes supply storage access
	/// through the abstract Repo* members, while the static and nested members here build the sort
	/// chains, filters and query providers that those derived classes work with.
	/// </summary>
	public abstract class ShortMessageAudienceRepoBase: IJointSet
	{
        /// <summary>
        /// Backing field for RDBContext; within this class only that property reads or writes it.
        /// </summary>
        private MembershipPlusRepoBase _rdbContext;

		public abstract string NextJoin(string membname,string psetid);
		  
		/// <summary>
		/// Storage operations supplied by derived repositories. RepoLookupByKey takes both MsgID
		/// and UserID, so an audience entry is addressed by that pair; the sort options below pass
		/// the other half of this pair, or both halves, as extra key columns so that orderings over
		/// non-unique columns still end on the full key.
		/// </summary>
		public abstract bool RepoDoesExist(CallContext cntx);
		public abstract ShortMessageAudienceUpdateResult RepoAddOrUpdate(CallContext cntx, ShortMessageAudience entity);
		public abstract void RepoRemove(CallContext cntx, ShortMessageAudience entity);
		public abstract ShortMessageAudience RepoLookupByKey(CallContext cntx, string _MsgID, string _UserID);
		public abstract ShortMessageAudience RepoLoadEntityGraphRecurs(CallContext cntx, string _MsgID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
				  public abstract List<ShortMessageAudience> RepoLookupByNature(CallContext cntx, string _MsgID, string _UserID);
				  
                  /// <summary>
                  /// Loaders for the two parent records of an audience entry; GetEntityProperty
                  /// calls these on a newly created audience repository when an item's
                  /// ShortMessageRef or UserRef is still null.
                  /// </summary>
                  public abstract ShortMessage LoadUpperShortMessageRef(CallContext cntx, ShortMessageAudience entity);
                  public abstract User LoadUpperUserRef(CallContext cntx, ShortMessageAudience entity); 		
		/// <summary>
		/// Counting, querying, constraint-matching and paging entry points, all driven by a
		/// SortToken such as the one GetRepoQuery returns; maxcount and maxblocks are optional
		/// limits whose handling is left to the derived class.
		/// </summary>
		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
		public abstract IEnumerable<ShortMessageAudience> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
		public abstract IEnumerable<ShortMessageAudience> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
		public abstract long RepoConstraintQueryCount(CallContext cntx, ShortMessageAudienceSetConstraints constraints, SortToken queryptr);
		public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, ShortMessageAudienceSetConstraints[] cnstSets, SortToken queryptr);
		public abstract IEnumerable<ShortMessageAudience> RepoConstraintQuery(CallContext cntx, ShortMessageAudienceSetConstraints constraints, SortToken queryptr, int? maxcount = null);
		public abstract IEnumerable<ShortMessageAudience> RepoConstraintQueryAll(CallContext cntx, ShortMessageAudienceSetConstraints constraints, SortToken queryptr, int? maxcount = null);
		public abstract ShortMessageAudiencePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, ShortMessageAudience prevlast, int? maxblocks = null);
		public abstract IEnumerable<ShortMessageAudience> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, ShortMessageAudience prevlast);
#region ICompatibleJointSet<MembershipPlusRepoBase> Implementation
        /// <summary>
        /// Database context the repository works against; GetEntityProperty reaches a repository
        /// through the call context's CurrentDBContext rather than through this property.
        /// </summary>
        public MembershipPlusRepoBase RDBContext
        {
            get { return _rdbContext; }
            set { _rdbContext = value; }
        }
#endregion
		/// <summary>
		/// Turns a query expression and a set specifier into a ready SortToken: the order tokens
		/// become the sorter chain, the filter tokens and the set's own filter are joined into one
		/// filter string, and that string is parsed and installed on the lead token's provider. An
		/// unknown sort name or a filter that does not parse throws.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr, ShortMessageAudienceSet set)
		{
		    // With no query at all the order defaults to MsgID then UserID, the two key columns,
		    // so results still come back in a fixed order; FilterTks stays null in that case, so
		    // only the set filter can apply.
		    if (qexpr == null)
		    {
		        qexpr = new QueryExpresion { OrderTks = new List<QToken>(), };
                qexpr.OrderTks.Add(new QToken{ TkName = "MsgID", });
                qexpr.OrderTks.Add(new QToken{ TkName = "UserID", });
		    }
		    SortToken sorter;
            
            // BuildSorter returns the tail of the chain, but this method keeps the lead token from
            // the out parameter, because the lead's Provider is the one that runs the query and
            // receives the filter.
            BuildSorter(qexpr.OrderTks, out sorter);
            
            // Empty filter root; ParseBlock below fills it from the filter string and must hand
            // the same object back.
            IExpressionNode root = new ShortMessageAudienceFilter();
		    
		    // Filter tokens are joined with single spaces, so tokens A, B and C give the text A B
		    // C; an empty or null token list leaves the string empty.
		    string filterstr = "";
		    if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
                foreach (QToken tk in qexpr.FilterTks)
                    filterstr += (filterstr == "" ? "" : " ") 
                        + tk.TkName;
		    
		    //There might be none filterexpr expressed in the query, but
		    //has a filter-expression in Set-Specifier
		    if (!string.IsNullOrEmpty(set.SetFilter))
		    {
		        // When both exist the two filters are wrapped and joined, e.g. query text A and
		        // set filter B become ( A ) && ( B ), so operators inside either part cannot bind
		        // across the join.
		        if (string.IsNullOrEmpty(filterstr))
		            filterstr = set.SetFilter;
		        else
	                filterstr = "( " + filterstr + " ) && ( " + set.SetFilter + " )";
		    }
		    
		    // Parsing happens only when there is filter text; with none, InitQuery is not called
		    // here and the provider keeps no local filter from this method.
		    if (filterstr != "")
		    {
		        // ParseBlock is expected to return the root it was given; any other result,
		        // including null, is treated as a parse failure and raises an exception before the
		        // provider is touched.
		        var expr = sorter.Provider.ParseBlock(root, filterstr); 
		        if (expr != root)
		            throw new Exception("filter expression error");
		        ((sorter.Provider as QueryProvider)).InitQuery(root as IExpressionNode); 
	        }
	        
	        return sorter;
		}
		
		/// <summary>
		/// Builds a fresh set of SortToken options on each call, so callers can set directions and
		/// selection flags without touching tokens built by earlier calls. Two lists are filled:
		/// opts, which is returned, holds six tokens, and topsort holds four plain-column tokens
		/// that the two reference tokens receive as their key tokens.
		/// </summary>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
	    	 var opts = new List<SortToken>();
    	     
    	     var topsort = new List<SortToken>();
             SortToken sorter;
             
			 
            // Tokens 0 and 1 both sort by MsgID with UserID as the extra key; token 0 goes only
            // into topsort, token 1 into both lists, so the caller and the reference providers
            // never share a token object.
            sorter = new SortToken(
                        new QueryFromMsgID(new string [] {"UserID"})
                     , new MsgIDSort(false, false, false)
                     ,0);
             topsort.Add(sorter);

            sorter = new SortToken(
                        new QueryFromMsgID(new string [] {"UserID"})
                     , new MsgIDSort(false, false, false)
                     ,1
                    );
             opts.Add(sorter);
             topsort.Add(sorter);

            // Tokens 2 and 3 repeat the same pattern for UserID, with MsgID as the extra key;
            // again only the second one is returned to callers.
            sorter = new SortToken(
                        new QueryFromUserID(new string [] {"MsgID"})
                     , new UserIDSort(false, false, false)
                     ,2
                     );
             topsort.Add(sorter);
             
            sorter = new SortToken(
                        new QueryFromUserID(new string [] {"MsgID"})
                     , new UserIDSort(false, false, false)
                     ,3
                    );
             opts.Add(sorter);
             topsort.Add(sorter);
             
            // A vote count is not unique, so this provider receives both key columns, MsgID and
            // UserID, which GenQuery and RepoSqlQuery append after it to break ties.
            sorter = new SortToken(
                        new QueryFromVoteCount(new string [] {"MsgID", "UserID"})
                     , new VoteCountSort(false, false, false)
                     ,4
                    );
             opts.Add(sorter);
             
            // LockIt is the nullable column, so its node is built with the nullable flags set, and
            // its token gets an extra true argument that the other tokens leave at its default.
            sorter = new SortToken(
                        new QueryFromLockIt(new string [] {"MsgID", "UserID"})
                     , new LockItSort(true, true, false)
                     ,5
                     , true
                    );
             opts.Add(sorter);
             
			 // The reference tokens order by columns of the related ShortMessage or User record;
			 // they receive the four topsort tokens as keys, and their GenQuery appends each of
			 // those after the reference ordering.
			 opts.Add(new SortToken(
                        new QueryFromShortMessageRef(topsort.ToArray())
                     , new ShortMessageRefSort(false, false, false)
                     ,6
                    ));
                    
			 opts.Add(new SortToken(
                        new QueryFromUserRef(topsort.ToArray())
                     , new UserRefSort(false, false, false)
                     ,7
                    ));
             // Token order in opts follows the calls above: MsgID, UserID, VoteCount, LockIt, then
             // the ShortMessage and User references.
             return opts;

		}
        
        /// <summary>
        /// Removes comma tokens from the caller's list in place. i only advances past kept tokens
        /// while j counts the original length, so each original token is checked once. Example:
        /// [MsgID, ",", UserID] with c = 3 keeps MsgID (i becomes 1), removes the comma now at
        /// index 1, then keeps UserID, leaving [MsgID, UserID].
        /// </summary>
        private static void trimOrderExpr(List<QToken> l)
        {
    		int c = l.Count;
            for (int j = 0, i = 0; j < c; j++)
            {
                if (l[i].TkName.Trim() == ",")
                    l.RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Returns the last token chosen by the order tokens and passes the first one back through
        /// lead; the direction flag computed by _buildSorter is dropped.
        /// </summary>
        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
            bool isdir;
            return _buildSorter(sorters, out isdir, out lead);
        }

        /// <summary>
        /// Walks the order tokens left to right: the first must name one of the GetSortOptions
        /// tokens, each later name must be one of the current sorter's ThenBys, and asc or desc
        /// sets the direction of the sorter chosen last. Example: MsgID, UserID, desc picks the
        /// MsgID option as lead, then its UserID follow-up, then sets that follow-up's CurrDir to
        /// Directions[1]; the tail returned is the UserID token and IsDir is true. An empty list
        /// returns null with lead null.
        /// </summary>
        public static  SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
		    lead = null;
		    SortToken  sorter = null;
		    // Commas separate names in the token stream but carry no meaning for the chain, so
		    // they are stripped before the tokens are indexed; note this modifies the caller's
		    // list.
		    trimOrderExpr(sorters);
		    
		    List<SortToken> opts;
		    
		    int i = 0;
		    IsDir = false;
		    while (i < sorters.Count)
		    {
                if (i == 0)
                { 
                    // Options are built anew for the lead lookup, so the flags set on the chosen
                    // chain do not reach tokens from other calls.
                    opts = GetSortOptions();
                    // SingleOrDefault throws if more than one option carries the name; with none
                    // it returns null, which the next check turns into a sort syntax error.
                    sorter = 
                        opts.Where(d=>(d.Name == sorters[i].TkName))
                            .SingleOrDefault();
                    
                    if (sorter == null)
                        throw new Exception("sort syntax error");
                     
                    lead = sorter;
                }
                else
                {
                    // Direction words match case-insensitively; asc takes Directions[0] and desc
                    // takes Directions[1] of the sorter chosen most recently, so a direction
                    // before any name would fail on the null sorter.
                    if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                    {
                        sorter.CurrDir = sorters[i].TkName.ToLower() == "asc"
                                        ? sorter.Directions[0]
                                        : sorter.Directions[1];
                        IsDir = true;
                    }
                    else
                    {
                        // A follow-up name is resolved only among the current sorter's ThenBys, so
                        // which names are valid depends on what came before; after a reference
                        // token, the related set's options become the candidates.
                        sorter =
                            sorter.ThenBys
                                .Where(d => (d.Name == sorters[i].TkName))
                                .SingleOrDefault();

                        if (sorter == null)
                            throw new Exception("sort syntax error");
                        // IsDir reports whether the final token was a direction, which NextSorters
                        // uses to decide between offering more names and offering asc/desc.
                        IsDir = false;
                    }
                }
                i++;
                
		    }

		    // Marks the tail of the chain as the selected node; with no order tokens the sorter
		    // stays null and nothing is marked.
		    if (sorter != null)
		        sorter.IsNodeSelected = true;

		    return sorter;
        }

        /// <summary>
        /// Computes what may be typed next in an order expression. With no tokens, after a
        /// direction, or after a reference token it offers the next sort names; after a plain
        /// column it offers only asc and desc. Invalid tokens throw from _buildSorter.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken tail;
            SortToken lead;

            bool isdir;

            tail = _buildSorter(sorters, out isdir, out lead);
		    
            IEnumerable<SortToken> opts;
		    bool isOwnerQ = false;
            // No order tokens yet: the candidates are the top-level options, and since lead stays
            // null the expression cannot be closed.
            if (tail == null)
            {
                opts = GetSortOptions();
            }
            else
            {
                // After a chosen token the candidates are its ThenBys; isOwnerQ records that the
                // tail is an entity-access token, i.e. a reference into another set.
                opts = tail.ThenBys;
                isOwnerQ = tail.IsEntityAccess;
            }
            
            
		    
		    var incs = new List<QToken>();
            TokenOptions topt = new TokenOptions() {
                    Hint = "",
                    CanBeClosed = false,
                    Options = new List<QToken>(),
		     };
            
            QToken tk;
            // Names are offered when nothing is chosen, when the last token was a direction, or
            // when the tail is a reference, since a reference alone does not pick a column.
            if (tail == null || isdir || tail.IsEntityAccess)
            {
                foreach (SortToken  opt in opts)
                {
                    // Behind a reference token, options whose node is a CurrTableSortBase are
                    // skipped; elsewhere such options are offered under the label this, while
                    // other options show their DisplayLabel.
                    if ( isOwnerQ && opt.Node is CurrTableSortBase)
                        continue;
                    else
                    {
                        tk = new QToken();
                        tk.TkName = opt.Name;
                        if (opt.Node is CurrTableSortBase)
                            tk.DisplayAs = "this";
                        else
                            tk.DisplayAs = opt.DisplayLabel;
                        tk.IsEntityAccess = opt.IsEntityAccess;
                        
                        topt.Options.Add(tk);
                    }
                }
                // Once a lead exists the order expression is already valid as written, so its
                // current code is returned and the caller may close it.
                if (lead != null)
                {
                    topt.CurrentExpr = lead.SortExprCode;
                    topt.CanBeClosed = true;
                }
            }
            else
            {
                // After a plain column only the two direction words are valid; they are flagged
                // IsExternal and labelled from the string resources.
                tk = new QToken();
                tk.TkName = "asc";
                tk.DisplayAs = StringResources.Ascending;
                tk.IsExternal = true;
                topt.Options.Add(tk);
                
                tk = new QToken();
                tk.TkName = "desc";
                tk.DisplayAs = StringResources.Descending;
                tk.IsExternal = true;
                topt.Options.Add(tk);
            }
            
            return topt;
        }

		
        /// <summary>
        /// Computes completion choices for a filter expression being typed: the order tokens pick
        /// the provider, the filter tokens so far are parsed, and tkstr, the partial text of the
        /// next token, is matched against what the parse allows next. A failed parse or no match
        /// throws syntax error.
        /// </summary>
        public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {
		    SortToken sorter;
            
            // The lead token is needed here only for its Provider, whose ParseBlock parses the
            // filter text.
            BuildSorter(qexpr.OrderTks, out sorter);

            
            
            ShortMessageAudienceFilter root = new ShortMessageAudienceFilter();
		    
		    string filterstr = "";
		    QToken prevtk = null;
		    // Unlike GetRepoQuery, FilterTks is enumerated directly and must not be null. The loop
		    // joins the tokens with spaces and keeps the last one, which later decides whether a
		    // closing parenthesis is offered.
		    foreach (QToken ftk in qexpr.FilterTks)
		    {
		        filterstr += (filterstr == "" ? "" : " ") + ftk.TkName;
                prevtk = ftk;
            }
		    
            // p is the node where parsing stopped; it equals root only when the whole text forms
            // one expression, which the CanBeClosed test relies on.
            IExpressionNode p = sorter.Provider.ParseBlock(root, filterstr);

            List<TextToken> opts;
		    string hint;
		    
            // Leading spaces of the partial token are ignored; MatchOps starts at position 0 and
            // fills opts with the allowed continuations and hint with a description for the user.
            if (p == null || !p.MatchOps(0, tkstr.TrimStart(), out opts, out hint))
                throw new Exception("syntax error");
                
            // The expression may be closed only if the parse returned the root itself and that
            // root is a completed FilterExpr.
            TokenOptions topt = new TokenOptions() {
                    Hint = hint,
                    CanBeClosed = p == root && p is FilterExpr && (p as FilterExpr).IsCompleted,
		     };
		    
            // For a closable, non-empty filter, InitQuery runs with refresh true so the cached
            // entry for this node is rebuilt and FilterExprCode reflects the current text.
            if (topt.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                var provider = sorter.Provider as QueryProvider;
                provider.InitQuery(p, true);
                topt.CurrentExpr = provider.FilterExprCode;
            }

            topt.Options = new List<QToken>();
            QToken tk;
		    foreach (TextToken opt in opts)
		    {
                tk = new QToken() {
					TkType = opt.TokenType.ToString(),
                    TkName = opt.Token_,
                    DisplayAs = opt.Token_
				};
                topt.Options.Add(tk);
			}

            // No token suggestions means free input is expected; QuoteVal tells the caller to
            // quote it when the hint equals the string-value hint.
            if (topt.Options.Count == 0)
            {
                topt.QuoteVal = hint == StringResources.StrValHint;
            }
            else if (p is FilterExpr && prevtk != null && prevtk.TkName != "(")
            {
                // When suggestions exist and the last token was not an opening parenthesis, the
                // parent chain is searched upward for an enclosing group, and the first one found
                // adds a ) option so that group can be closed; right after ( no ) is added.
                for (IExpressionNode px = p; px != null; px = px.Parent_)
                {
                    if (px is FilterExpr && (px as FilterExpr).IsGroup)  
                    {
                        topt.Options.Add(new QToken() {
        					TkType = TextToken.Kind.EndGroup.ToString(),
                            TkName = ")",
                            DisplayAs = ")"
        				});
                        break;
                    }
                }
            }
    
            
            return topt;
        }

		/// <summary>
		/// Fixes both set type IDs to the audience data source; the two reference providers
		/// override SetTypeID with their target set while keeping this set as the parent.
		/// </summary>
		public abstract class QueryProviderBase: QueryGenerator 
		{
            public override string SetTypeID { get { return "ShortMessageAudienceSetDS"; } }
            public override string ParentSetTypeID { get { return "ShortMessageAudienceSetDS"; } }
            
		}
		/// <summary>
		/// Provider with no filter parser that forwards property lookups to the provider of the
		/// node's CurrThenBy, adding one to steps for itself on each forward.
		/// </summary>
		public class CurrentTableQueryProvider: QueryGenerator 
		{
            public override string SetTypeID { get { return "ShortMessageAudienceSetDS"; } }
            public override string ParentSetTypeID { get { return "ShortMessageAudienceSetDS"; } }
            /// <summary>
            /// Returning null here means NextFilters' null check would report a syntax error for a
            /// chain led by this provider.
            /// </summary>
            public override IExpressionNode CreateParser()
            {
              return null; //CurrentTableSortBase doesn't have filters.
            }
            SortToken[] _keys = null;
            public CurrentTableQueryProvider(SortToken[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                // The copy shares the key tokens and the parameter p with the original.
                return new CurrentTableQueryProvider(_keys) { p = p };
            }
            /// <summary>
            /// Looked up by name, this provider contributes nothing to the text: it reports success
            /// and an expression, counts one step and returns an empty string.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                suc = true;
                expr = true;
                steps++;
                return "";
            }
            /// <summary>
            /// Both SortToken overloads hand the whole job to the next node's provider, so Prefix
            /// and the out flags come from that provider; a null CurrThenBy would fail here.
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
		/// Base for the concrete providers: it holds the data source, the compiled local filter and
		/// the key columns, and shares static caches of compiled filters and sequence predicates
		/// across all instances. Subclasses implement GenQuery to order and filter Source;
		/// RepoSqlQuery produces the SQL equivalent.
		/// </summary>
		public abstract class QueryProvider: QueryProviderBase
		{
            /// <summary>
            /// Source may be an IQueryable or a plain IEnumerable; GenQuery uses expression-based
            /// LINQ for the first and delegate-based LINQ for the second.
            /// </summary>
            private IEnumerable<ShortMessageAudience> _source;
  
			/// <summary>
			/// Shared key under which InitQuery caches the filter built for a null tree, since a
			/// Dictionary cannot take a null key.
			/// </summary>
			static IExpressionNode _nullExprKey = new ShortMessageAudienceFilter();
			
			/// <summary>
			/// Cache of compiled local filters keyed by the parsed filter node; each value is an
			/// ArrayList of [expression, filter code, compiled delegate]. Being static it is shared
			/// by all providers and threads, which is why InitQuery, InitGlobalFilter and
			/// RemoveFilter lock it.
			/// </summary>
			protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
			/// <summary>
			/// Cache of sequence predicates keyed by the last item's keys plus the filter text;
			/// each value is an ArrayList of [expression, compiled delegate, parameter, parser].
			/// GenSeqPredicates clears it before adding a new key, so it holds at most one entry.
			/// </summary>
			protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();
			/// <summary>
			/// Global filter, as an expression and compiled, set by InitGlobalFilter; InitQuery
			/// folds it into each local filter it builds while it is non-null.
			/// </summary>
			protected static Expression<Func<ShortMessageAudience, bool>> BuildinFilter = null;
			protected static Func<ShortMessageAudience, bool> BuildinFilter0 = null;
			
			/// <summary>
			/// Produces the ordered, filtered sequence over Source; suc false with a null result
			/// signals that a sort node or the sequence predicate could not be built.
			/// </summary>
			public abstract IEnumerable<ShortMessageAudience> GenQuery(CallContext cntx, ShortMessageAudience lastItem, out bool suc);

			public QueryProvider() 
			{
			}

            public IEnumerable<ShortMessageAudience> Source 
            { 
                get { return _source; }
                set { _source = value; }
            }
            public bool IsMainList {get { return true; }}
            
            public override IExpressionNode CreateParser()
            {
              return new ShortMessageAudienceFilter();
            }
			/// <summary>
			/// _keys names the columns appended as tie-breakers. The reference providers receive
			/// _skeys tokens instead, whose names RepoSqlQuery copies into _keys on first use.
			/// </summary>
			protected string[] _keys = null;
			protected SortToken[] _skeys = null;
			
			/// <summary>
			/// Lambda parameter kept across calls when no current filter exists, so successive
			/// sequence predicates use the same object and can hit the SeqFilters cache, which
			/// matches on the parameter.
			/// </summary>
			protected ParameterExpression curr_lambda_para = null;
			
			/// <summary>
			/// LocalFilterExpr and CurrFilterExpr both receive the tree last given to InitQuery;
			/// CurrFilterExpr is the one RepoSqlQuery writes as SQL.
			/// </summary>
			protected IExpressionNode LocalFilterExpr = null;
			public IExpressionNode CurrFilterExpr = null;
			public IExpressionNode BuildinFilterExpr = null;
			
			/// <summary>
			/// Builds the sequence predicate for lastItem: GetSeqFilterExpression yields filter
			/// text for the keys, which is parsed, output against parameter d with lastItem as a
			/// constant, and compiled. Returns the parser root, or null when lastItem is null, in
			/// which case pred and pred0 stay null and suc stays true.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(
    	               CallContext cntx, ShortMessageAudience lastItem, string[] Keys,
    	               ParameterExpression d,
					   out Expression<Func<ShortMessageAudience, bool>> pred, out Func<ShortMessageAudience, bool> pred0, out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;
				IExpressionNode parser = null;
				
				// A null lastItem means no sequence predicate is needed, so the cache is not
				// consulted at all.
				if (lastItem != null)
				{
					string GanFilterExpression 
							= GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
							
                    // When no filter text can be produced for this item, null is returned with suc
                    // false and the callers abandon the query.
                    if (!suc) return null;
                    
					// Cache key joins both entity keys and the filter text, e.g. MsgID m1, UserID
					// u1 and text E give m1_u1_(E), so a different item or different text misses
					// the cache.
					string predKey	= lastItem.MsgID + "_" 
									+ lastItem.UserID + "_" 
									+ "(" + GanFilterExpression + ")";
					ArrayList SeqFilter;
					
					// The lock covers lookup, parse and store together, so one thread cannot clear
					// the cache between another thread's lookup and its use of the entry.
					lock (SeqFilters)
					{
					// A cached entry is reused only if it was built on the same parameter object
					// d; the body refers to its own parameter, and combining it with a filter on a
					// different parameter object would leave an unbound variable in the resulting
					// lambda.
					if (!SeqFilters.TryGetValue(predKey, out SeqFilter) 
						|| (SeqFilter[2] as ParameterExpression) != d 
					)
					{
						parser = CreateParser();
						IExpressionNode root = ParseBlock(parser, GanFilterExpression);
						// Output is used only when ParseBlock returns the parser itself; any other
						// result sets suc false and leaves pred and pred0 null, with nothing
						// cached.
						if (root != null && parser == root)
						{
							// lastItem enters the tree as a constant, so the compiled predicate is
							// tied to this item; that is why its keys are part of the cache key.
							ConstantExpression c = Expression.Constant(lastItem);
							string funcStr;
							Expression p = root.Output(d, c, false, out funcStr);
							pred = Expression.Lambda<Func<ShortMessageAudience, bool>>(p, new ParameterExpression[] { d });
							
							pred0 = pred.Compile();
							
							// New key: the cache is emptied and the single new entry stored, so it
							// does not grow with each new last item.
							if (SeqFilter == null)
							{
							    SeqFilter = new ArrayList();
								SeqFilter.Add(pred);
								SeqFilter.Add(pred0);
								SeqFilter.Add(d);
								SeqFilter.Add(parser);
								SeqFilters.Clear();
								SeqFilters.Add(predKey, SeqFilter);
							}
							else
							{
								// Same key but a different parameter: the existing entry is
								// overwritten in place with the rebuilt predicate and parser.
								SeqFilter[0] = pred;
								SeqFilter[1] = pred0;
								SeqFilter[2] = d;
								SeqFilter[3] = parser;
							}
							
						}
						else
						    suc = false;
					}
					else
					{
						// Cache hit: the stored predicate, delegate and parser are returned,
						// skipping the parse and compile.
						pred = SeqFilter[0] as Expression<Func<ShortMessageAudience, bool>>;
					    pred0 = SeqFilter[1] as Func<ShortMessageAudience, bool>;
						parser = (SeqFilter[3] as IExpressionNode );
					}
					}
					
					return parser;
				}
				else	
					return null;
			}

            /// <summary>
            /// Maps a column name to the text of a member access on lastItem, with the provider's
            /// Path in between, e.g. Path empty and Name VoteCount give lastItem.VoteCount. term is
            /// set for the four known columns; any other name returns an empty string with suc
            /// false.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;
			    
			    ShortMessageAudience item0 = GetItem(item, false);
			    
                switch (Name)
                {
                    case "MsgID":
                        term = true;
                        return "lastItem." + Path + "MsgID";
                        
                    case "UserID":
                        term = true;
                        return "lastItem." + Path + "UserID";
                        
                    case "VoteCount":
                        term = true;
                        return "lastItem." + Path + "VoteCount";
                        
                    // LockIt is nullable; when the item has no value the literal null is returned
                    // and expr is set false, which tells the reference branches below not to put
                    // lastItem. in front of it.
                    case "LockIt":
                        term = true;
                        if (!item0.LockIt.HasValue)
                        {
                            expr = false;
                            return "null";
                        }
                        return "lastItem." + Path + "LockIt";
                        
                    default:
                        break;
                }
                suc = false;
                return "";
            }
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
            }
            /// <summary>
            /// Same mapping driven by a SortToken, with Prefix choosing whether lastItem. is added.
            /// For the two reference tokens it descends into the next token's provider instead of
            /// naming a column here.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;

	    
			    // When the previous token is a reference, GetItem reads just the final segment of
			    // Path as one property off the given item; otherwise it walks the whole Path from
			    // the root item.
			    ShortMessageAudience 
			        item0 = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
			        
                switch (Node.Name)
                {
                    case "MsgID":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "MsgID";
                        else
                            return Path + "MsgID";
                        
                    case "UserID":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "UserID";
                        else
                            return Path + "UserID";
                        
                    case "VoteCount":
                        term = true;
                        if (Prefix)
                            return "lastItem." + Path + "VoteCount";
                        else
                            return Path + "VoteCount";
                        
                    case "LockIt":
                        term = true;
                        if (!item0.LockIt.HasValue)
                        {
                            expr = false;
                            return "null";
                        }
                        if (Prefix)
                            return "lastItem." + Path + "LockIt";
                        else
                            return Path + "LockIt";
                        
                    // Reference case: the rest of the chain belongs to the ShortMessage set, so
                    // the next provider's Path is extended with ShortMessageRef. and it is asked
                    // for the text without prefix. If that provider builds text as Path plus
                    // column name, as this class does, a top-level chain yields
                    // lastItem.ShortMessageRef.<column>.
                    case "ShortMessageRef":
                    
                        // With no token after the reference there is no column to compare, so the
                        // chain is reported as failed.
                        if (Node.CurrThenBy == null)
                        {
                            suc = false; //not propogable.
                            return null; 
                        }
                        
                        steps++;
                        string prevPath = Node.CurrThenBy.Provider.Path;
                        
                        Node.CurrThenBy.Provider.Path = Path + "ShortMessageRef.";
                        
                            ShortMessageAudience c = item0;
                            // The nested lookup reads values through the item's ShortMessageRef,
                            // so a missing one is loaded via a new audience repository from the
                            // call context's database context; with no context it is left null.
                            if (cntx != null && c.ShortMessageRef == null)
                            {
                                var comma = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageAudienceRepo();
                                c.ShortMessageRef = comma.LoadUpperShortMessageRef(cntx, c);
                            }
                        
                        string ex;
                        // The lastItem. prefix is added here, once, only when the nested result is
                        // a member access; a literal such as null passes through unchanged.
                        if (Prefix)
                        {
                            string text = Node.CurrThenBy.Provider.GetEntityProperty(cntx, item0, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (expr)
                                ex = "lastItem." + text;
                            else
                                ex = text;
                        }
                        else
                            ex = Node.CurrThenBy.Provider.GetEntityProperty(cntx, item0, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            
                        if (!suc) return null;
                        
                        return ex;
                        
                    // Same steps for the User reference: Path is extended with UserRef., a missing
                    // UserRef is loaded on demand, and the next provider supplies the column text.
                    case "UserRef":
                    
                        if (Node.CurrThenBy == null)
                        {
                            suc = false; //not propogable.
                            return null; 
                        }
                        
                        steps++;
                        prevPath = Node.CurrThenBy.Provider.Path;
                        
                        Node.CurrThenBy.Provider.Path = Path + "UserRef.";
                        
                            c = item0;
                            if (cntx != null && c.UserRef == null)
                            {
                                var comma = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageAudienceRepo();
                                c.UserRef = comma.LoadUpperUserRef(cntx, c);
                            }
                        
                        if (Prefix)
                        {
                            string text = Node.CurrThenBy.Provider.GetEntityProperty(cntx, item0, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (expr)
                                ex = "lastItem." + text;
                            else
                                ex = text;
                        }
                        else
                            ex = Node.CurrThenBy.Provider.GetEntityProperty(cntx, item0, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            
                        if (!suc) return null;
                        
                        return ex;
                        
                    default:
                        break;
                }
                suc = false;
                return "";
            }

			/// <summary>
			/// Resolves by reflection the audience item that Path points at. With Path
			/// ShortMessageRef. the sections are [ShortMessageRef]; last true reads only that final
			/// property from item, last false reads each section in turn. The result is cast to
			/// ShortMessageAudience, so an object of another type comes back as null.
			/// </summary>
			protected ShortMessageAudience GetItem(object item, bool last)
			{
				// An empty or blank Path means the item is the audience record itself and no
				// reflection is needed.
				if (Path.Trim() == "") 
					return item as ShortMessageAudience;
				string[] sects= Path.TrimEnd('.').Split('.');

				int cnt = sects.Length;
				object item0 = item;
				// last is set when the caller already holds the object one step before the end of
				// the path, so only the final property remains to be read.
				if (last)
				{
					PropertyInfo p = item0.GetType().GetProperty(sects[cnt-1]);
					item0 = p.GetValue(item0, null);
				}
				else
				{
					for (int i = 0; i < sects.Length; i++)
					{
					    PropertyInfo p = item0.GetType().GetProperty(sects[i]);
						item0 = p.GetValue(item0, null);
					}
				}
               
				return item0 as ShortMessageAudience;
			}



            /// <summary>
            /// Code text of the current local filter, produced by the node's Output and cached next
            /// to the compiled filter.
            /// </summary>
            public string FilterExprCode = "";
            
            /// <summary>
            /// _currFilter is the combined local and global filter as an expression, for IQueryable
            /// sources; _currFilter0 is its compiled form, for in-memory sources.
            /// </summary>
            protected Expression<Func<ShortMessageAudience, bool>> _currFilter = null;
            protected Func<ShortMessageAudience, bool> _currFilter0 = null;

			/// <summary>
			/// Installs a filter tree without forcing a rebuild, so a cached entry for the same
			/// node is reused.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr)
			{
			
			    InitQuery(pexpr, false);
			    
			}			
			
			
			/// <summary>
			/// Compiles the filter tree into _currFilter and _currFilter0, combining it with the
			/// global BuildinFilter when one exists, and caches the result in Predicates under the
			/// tree node. With refresh false a cached entry is copied back instead; with refresh
			/// true the entry is rebuilt and replaced.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
			    LocalFilterExpr = pexpr;
			                    
				// A null tree is cached under _nullExprKey; its entry holds only the global part,
				// or nothing when there is no global filter.
				IExpressionNode filter = pexpr != null ? pexpr : _nullExprKey;
				ArrayList l = null;
                
				lock (Predicates)
				{
				if (refresh || !Predicates.TryGetValue(filter, out l))
				{
					l = new ArrayList();
					Expression<Func<ShortMessageAudience, bool>> localFilter = null;
					
					// Only a real tree produces a local lambda; a null tree leaves localFilter
					// null, so only the global filter, if any, applies.
					if (pexpr != null)
					{
					    // The parameter must be the global filter's own parameter when one exists,
					    // because the two bodies are later joined into one lambda and must share a
					    // ParameterExpression.
					    ParameterExpression pxr 
							= BuildinFilter == null 
							? Expression.Parameter(typeof(ShortMessageAudience), "d")
							: BuildinFilter.Parameters[0];
							
					    Expression expb = pexpr.Output(pxr, out FilterExprCode);

						localFilter = Expression
							.Lambda<Func<ShortMessageAudience, bool>>(
								expb,
								new ParameterExpression[]{pxr}
							);
		            }
		            else
		                localFilter = null;

					// Without a global filter the local filter is used as is; a null tree leaves
					// both fields null, so GenQuery adds no Where.
					if (BuildinFilter == null)
					{
						_currFilter = localFilter;
						
						if (_currFilter == null)
							_currFilter0 = null;
						else
							_currFilter0 = _currFilter.Compile();
					
					}
					else
					{
					    // With a global filter the combined predicate is (!d.IsRecorded || global)
					    // && local. An item with IsRecorded false passes the first part whatever
					    // the global filter says, leaving the local filter to decide; an item with
					    // IsRecorded true must pass both.
					    if (localFilter != null)
					    {
					        ParameterExpression pxr = BuildinFilter.Parameters[0];

					        UnaryExpression filterIsRecord 
					                = Expression.Not(
	                                        Expression.PropertyOrField(pxr, "IsRecorded"));

                            BinaryExpression globalFilterOrTrue 
                                    = Expression.OrElse(
                                        filterIsRecord, 
                                        BuildinFilter.Body);
                                    
					        _currFilter = Expression
						        .Lambda<Func<ShortMessageAudience, bool>>(
							        Expression.AndAlso(globalFilterOrTrue, localFilter.Body),
							        new ParameterExpression[]{pxr}
						        );
						        
					        _currFilter0 = _currFilter.Compile();
					    }
					    else
					    {
					        // No local filter: only the global part, (!d.IsRecorded || global), is
					        // compiled.
					        ParameterExpression pxr = BuildinFilter.Parameters[0];
					        
					        UnaryExpression filterIsRecord 
					                = Expression.Not(
	                                        Expression.PropertyOrField(pxr, "IsRecorded"));

                            BinaryExpression globalFilterOrTrue 
                                    = Expression.OrElse(
                                        filterIsRecord, 
                                        BuildinFilter.Body);
                                        
					        _currFilter = Expression
						        .Lambda<Func<ShortMessageAudience, bool>>(
							        globalFilterOrTrue,
							        new ParameterExpression[]{pxr}
						        );
						        
					        _currFilter0 = _currFilter.Compile();
					    }
					}
					
					
					// Entry layout is fixed by position, [filter, code, compiled], and the
					// cache-hit branch below reads it back by those indexes.
					l.Add(_currFilter);
					l.Add(FilterExprCode);
					l.Add(_currFilter0);

					// Add is used unless a refresh finds the key already present, in which case
					// the entry is replaced, since Dictionary.Add throws on a key that is already
					// there.
					if (!refresh || !Predicates.ContainsKey(filter))
						Predicates.Add(filter, l);
					else
						Predicates[filter] = l;
				}
				else
				{
					// Cache hit: the stored filter, its code and the compiled delegate become
					// current without rebuilding.
					_currFilter = l[0] as Expression<Func<ShortMessageAudience, bool>>;
					FilterExprCode = l[1] as string;
					_currFilter0 = l[2] as Func<ShortMessageAudience, bool>;
				}
				}
				
				// Set outside the lock on both paths, so RepoSqlQuery sees the tree given to this
				// call.
				CurrFilterExpr = pexpr;
			}
			
/// <summary>
/// Sets or extends the global filter that InitQuery folds into local filters built afterwards. A
/// null tree removes it; otherwise the tree is compiled and ANDed onto any existing global filter,
/// so calls with A then B leave A &amp;&amp; B. Returns the filter code for the given tree, or an
/// empty string when clearing.
/// </summary>
public static string InitGlobalFilter(IExpressionNode pexpr)
			{
			    if (pexpr == null)
			    {
			        // Cached local filters were compiled with the old global filter inside them,
			        // so the cache is emptied whenever the global filter is set or removed.
			        if (Predicates != null) lock (Predicates) Predicates.Clear();
			        BuildinFilter = null;
					BuildinFilter0 = null;
					return "";
			    }
			    
				if (Predicates != null) lock (Predicates) Predicates.Clear();
				string filterExpr;
				ParameterExpression pxr;
				Expression expb;
				BinaryExpression mc;
				
				// First global filter: a new parameter named d is created and becomes the
				// parameter that later local filters must share.
				if (BuildinFilter == null)
				{
	
					pxr = Expression.Parameter(typeof(ShortMessageAudience), "d");
					expb = pexpr.Output(pxr, true, out filterExpr);

					BuildinFilter = Expression
						.Lambda<Func<ShortMessageAudience, bool>>(
							expb,
							new ParameterExpression[]{pxr}
						);
				
					BuildinFilter0 = BuildinFilter.Compile();
				}
				else
				{
					// Reusing the existing parameter keeps the old and new bodies on one
					// ParameterExpression, so AndAlso gives a lambda with no unbound variable.
					pxr = BuildinFilter.Parameters[0];
					expb = pexpr.Output(pxr, true, out filterExpr);
					mc = Expression.AndAlso(BuildinFilter.Body, expb);
					BuildinFilter = Expression
						.Lambda<Func<ShortMessageAudience, bool>>(
							mc,
							new ParameterExpression[]{pxr}
						);
				
					BuildinFilter0 = BuildinFilter.Compile();
				}
				
				return filterExpr;	
			}
            
            /// <summary>
            /// Drops one cached filter so the next InitQuery for that node rebuilds it.
            /// </summary>
            public void RemoveFilter(IExpressionNode key)
            {
                lock (Predicates) Predicates.Remove(key);
            }


        
            /// <summary>
            /// Builds the SQL form of the query: order text from the sorter chain plus key
            /// tie-breakers, and a filter combining the sequence predicate for lastItem, the local
            /// filter and any context filter for ShortMessageAudience. joins collects the table
            /// joins the reference nodes require. Returns null with suc false when the sequence
            /// predicate cannot be built.
            /// </summary>
            public SqlQueryExpr RepoSqlQuery(
                    CallContext cntx, 
                    ShortMessageAudienceRepoBase repo, 
                    IRepoSpecs rspecs, 
                    ShortMessageAudience lastItem,
                    out bool suc,
                    out SetRefTree joins
		          )
            {
                // Reference providers hold key tokens rather than names; their names are copied
                // into _keys on first use so the key matching below works for both kinds of
                // provider.
                if (_keys == null && _skeys != null)
                {
                    var l = new List<string>();
                    foreach(SortToken  t in _skeys)
                        l.Add(t.Name);
                    _keys = l.ToArray();
                }
                suc = true;
                SqlQueryExpr sqlexpr = new SqlQueryExpr();
                joins = new SetRefTree();
                // The chain's own order terms are written first, so the key columns appended next
                // only break ties.
                Sorter.ToSql(cntx, rspecs, sqlexpr, joins);
                if (_keys != null && _keys.Length > 0)
                {
                    // Each key column among the sorter's follow-ups is appended unless it is a
                    // reference or follows one, or already lies on the sorter's forward path; its
                    // CurrDir is copied from the sorter first. Example: sorting by VoteCount with
                    // keys MsgID and UserID adds both as further order terms.
                    foreach(SortToken c in
                        Sorter.ThenBys
                            .Where( d => _keys.Contains(d.Name))
                    )
                    {
                        if (c.IsEntityAccess
	                        || (c.PrevBy != null && c.PrevBy.IsEntityAccess)
                        ) 
                            continue;
    
                        bool processed = false;
                       
                        foreach(SortToken ts in Sorter.ForwardPath)
                        {
                          
                            if (ts.Name == c.Name)
                            {
                                processed = true;
                                break;
                            }
                        }
                       
                        // Writing a column that is already on the forward path again would only
                        // repeat an order term, so it is skipped.
                        if (!processed)
                        {
                            c.CurrDir = Sorter.CurrDir;
                            c.ToSql(cntx, rspecs, sqlexpr, joins);
                        }
                    }
                }
                
		        Expression<Func<ShortMessageAudience, bool>> filter = null;
		        Func<ShortMessageAudience, bool> filter0 = null;
		        string filter_seq;
		        ParameterExpression pxr;
		        // The sequence predicate must share the current filter's parameter; with no
		        // current filter one parameter is kept in curr_lambda_para and reused across
		        // calls.
		        if (_currFilter != null)
		            pxr = _currFilter.Parameters[0];
		        else
		            pxr = curr_lambda_para = 
		                (curr_lambda_para == null) 
		                    ? Expression.Parameter(typeof(ShortMessageAudience), "d") 
		                    : curr_lambda_para;
                
                // The predicate expressions are not used here; only the parser is needed, since it
                // writes the sequence condition as SQL.
                IExpressionNode parser = GenSeqPredicates(cntx, lastItem, _keys,  
							  pxr,
							  out filter, 
							  out filter0, out suc);
                if (!suc)
                {
                    return null;
                }
                
                // Filter assembly: the parser writes the sequence condition S first, then the
                // local filter L and the context filter C are each wrapped and joined, e.g. S, L
                // and C give ( S ) And ( L ) And ( C ), while S and C alone give ( S ) And ( C ).
                if (parser != null)
                {
                    parser.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out filter_seq);
                    if (this.CurrFilterExpr != null)
                    {
                        SqlQueryExpr localExpr = new SqlQueryExpr();
                        this.CurrFilterExpr.ToSql(cntx, rspecs, localExpr, joins, lastItem, false, out filter_seq);
                        
                        // Each part is written into its own SqlQueryExpr and then spliced in, so
                        // parentheses keep each part's operators from binding across the And.
                        sqlexpr.FilterExpr.Insert(0, "( ");
                        
                        sqlexpr.FilterExpr.Append(" ) And ( " + localExpr.FilterExpr + " )");
                    }
                    
                    // The context filter is looked up by set name and used only when it is an
                    // IExpressionNode; joins are shared, so any references it uses are added to
                    // the same join tree.
                    if (cntx.ContextFilterExpr("ShortMessageAudience") != null
			          && cntx.ContextFilterExpr("ShortMessageAudience") is IExpressionNode 
			        ) 
                    {
                        IExpressionNode cfexpr = cntx.ContextFilterExpr("ShortMessageAudience") as IExpressionNode;
			            SqlQueryExpr localExpr = new SqlQueryExpr();
		                cfexpr.ToSql(cntx, rspecs, localExpr, joins, lastItem, false, out filter_seq);
                        
                        if (this.CurrFilterExpr != null)
                            sqlexpr.FilterExpr.Append(" And ( " + localExpr.FilterExpr + " )");
                        else
                        {
                            sqlexpr.FilterExpr.Insert(0, "( ");
                            sqlexpr.FilterExpr.Append(" ) And ( " + localExpr.FilterExpr + " )");
                        }
			        }

                }
                else if (this.CurrFilterExpr != null)
                {
                    // Without a sequence predicate the local filter goes in directly, and a
                    // context filter is joined as ( L ) And ( C ).
                    this.CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out filter_seq);
                    
                    if (cntx.ContextFilterExpr("ShortMessageAudience") != null
			          && cntx.ContextFilterExpr("ShortMessageAudience") is IExpressionNode 
			        ) 
                    {
                        IExpressionNode cfexpr = cntx.ContextFilterExpr("ShortMessageAudience") as IExpressionNode;
			            SqlQueryExpr localExpr = new SqlQueryExpr();
		                cfexpr.ToSql(cntx, rspecs, localExpr, joins, lastItem, false, out filter_seq);
                        
                        sqlexpr.FilterExpr.Insert(0, "( ");
                        sqlexpr.FilterExpr.Append(" ) And ( " + localExpr.FilterExpr + " )");
			        }
                }
                else if (cntx.ContextFilterExpr("ShortMessageAudience") != null
		          && cntx.ContextFilterExpr("ShortMessageAudience") is IExpressionNode 
		        ) 
                {
                    // With neither a sequence predicate nor a local filter, the context filter
                    // alone becomes the filter text.
                    IExpressionNode cfexpr = cntx.ContextFilterExpr("ShortMessageAudience") as IExpressionNode;
                    cfexpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out filter_seq);
		        }
                
                return sqlexpr;
            }
		}

	
			
			/// <summary>
			/// Provider for chains led by MsgID: orders Source by MsgID, applies the chosen
			/// follow-ups, appends the key columns as tie-breakers, and filters by the sequence
			/// predicate and current filter.
			/// </summary>
			public class QueryFromMsgID: QueryProvider 
			{
				public QueryFromMsgID(string[] keys)
				{
				    _keys = keys;
				}
				
               public override QueryGenerator CreateCopy()
                {
                    // The copy keeps the parameter p and the key names, so it builds the same
                    // query from a new provider instance.
                    return new QueryFromMsgID(_keys) { p = p , _keys = _keys };
                }	
                
				/// <summary>
				/// Builds the ordered and filtered sequence. The primary order uses
				/// expression-based OrderBy for an IQueryable source and delegate-based OrderBy
				/// otherwise, so a queryable source remains an expression tree. Returns null with
				/// suc false when a follow-up node or the sequence predicate fails.
				/// </summary>
				public override IEnumerable<ShortMessageAudience> GenQuery(CallContext cntx, ShortMessageAudience lastItem, out bool suc)
				{
					IEnumerable<ShortMessageAudience> enm;
					suc = true;
					if (Sorter.Ascending)
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).OrderBy(d=>d.MsgID)
								: (Source as IEnumerable<ShortMessageAudience>).OrderBy(d => d.MsgID);
					else
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).OrderByDescending(d=>d.MsgID)
								: (Source as IEnumerable<ShortMessageAudience>).OrderByDescending(d => d.MsgID);
					
					// The chosen follow-up chain is applied before the keys, so its terms take
					// precedence over the tie-breakers.
					if (Sorter.CurrThenBy != null)
					{
						Sorter.CurrThenBy.Node.UpdateQuery<ShortMessageAudience>(ref enm, out suc);
					
					    if (!suc) return null;
					}
			           
					// With keys [UserID], if UserID is among the follow-ups and not already on the
					// forward path, it is appended as a final ThenBy in the sorter's direction,
					// making the order MsgID then UserID, the full entity key.
					if (_keys != null && _keys.Length > 0)
					{
						foreach(SortToken c in
							Sorter.ThenBys
								.Where( d => _keys.Contains(d.Name))
						)
						{

							// Key tokens that are references or follow a reference are skipped,
							// since their columns belong to another set.
							if (c.IsEntityAccess
								|| (c.PrevBy != null && c.PrevBy.IsEntityAccess)
							) continue;

							bool processed = false;
							SortToken[] spathfwd = Sorter.ForwardPath;
							foreach(SortToken ts in spathfwd)
							{
								
								if (ts.Name == c.Name)
								{
									processed = true;
									break;
								}
							}
							if (!processed)
							{
								c.CurrDir = Sorter.CurrDir;
								SortNode n;
								c.Node.Append<ShortMessageAudience>(ref enm, Sorter.Ascending, out n, out suc);
								if (!suc) return null;
							}
						}
					}

					Expression<Func<ShortMessageAudience, bool>> filter = null, filter0 = null;
					Func<ShortMessageAudience, bool> _pred0 = null, _pred00 = null;
			        ParameterExpression pxr;
			        _pred00 = null;
			        // The current filter's parameter is reused so the sequence predicate's body
			        // can be ANDed with it into one lambda.
			        if (_currFilter != null)
			            pxr = _currFilter.Parameters[0];
			        else
		                pxr = curr_lambda_para = 
		                    (curr_lambda_para == null) 
		                        ? Expression.Parameter(typeof(ShortMessageAudience), "d") 
		                        : curr_lambda_para;

				  	GenSeqPredicates(cntx, lastItem, _keys, 
							  pxr, 
							  out filter, out _pred0, out suc);
					if (!suc) return null;

					// Both filters present: the expression is AndAlso of the two bodies over the
					// shared parameter, and the delegate form calls both compiled predicates. Only
					// the current filter: it is used alone. Only the sequence predicate: its
					// expression and delegate are used as produced.
					if (_currFilter != null)
					{
						if (filter != null)
						{
							filter = Expression
								.Lambda<Func<ShortMessageAudience, bool>>(
									Expression.AndAlso(filter.Body, _currFilter.Body),
									new ParameterExpression[]{pxr}
								);
                            // The delegate form cannot reuse the combined expression without
                            // compiling it again, so it calls the two compiled predicates in turn;
                            // the second runs only when the first passes.
                            _pred00 = d=> _pred0(d) && _currFilter0(d);
						}
						else
						{
							filter = _currFilter;
							_pred0 = _currFilter0;
						}
					}
					
					// A queryable sequence keeps the expression form; an in-memory sequence uses
					// the combined delegate when one was made, else the single one.
					if (filter != null) 
						enm = (enm is IQueryable<ShortMessageAudience>)
							? (enm as IQueryable<ShortMessageAudience>).Where(filter)
							: (enm as IEnumerable<ShortMessageAudience>).Where(_pred00 ?? _pred0);
					
					
					return enm;
				}
			}

			
			/// <summary>
			/// Same pipeline as QueryFromMsgID with UserID as the primary order; its key list holds
			/// MsgID, so ties fall back to the other half of the entity key.
			/// </summary>
			public class QueryFromUserID: QueryProvider 
			{
				public QueryFromUserID(string[] keys)
				{
				    _keys = keys;
				}
				
               public override QueryGenerator CreateCopy()
                {
                    return new QueryFromUserID(_keys) { p = p , _keys = _keys };
                }	
                
				/// <summary>
				/// Ordering, follow-ups, key tie-breakers and filtering proceed as in
				/// QueryFromMsgID, with d.UserID as the first sort key.
				/// </summary>
				public override IEnumerable<ShortMessageAudience> GenQuery(CallContext cntx, ShortMessageAudience lastItem, out bool suc)
				{
					IEnumerable<ShortMessageAudience> enm;
					suc = true;
					if (Sorter.Ascending)
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).OrderBy(d=>d.UserID)
								: (Source as IEnumerable<ShortMessageAudience>).OrderBy(d => d.UserID);
					else
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).OrderByDescending(d=>d.UserID)
								: (Source as IEnumerable<ShortMessageAudience>).OrderByDescending(d => d.UserID);
					
					if (Sorter.CurrThenBy != null)
					{
						Sorter.CurrThenBy.Node.UpdateQuery<ShortMessageAudience>(ref enm, out suc);
					
					    if (!suc) return null;
					}
			           
					// With keys [MsgID], an entry list such as (m2,u1),(m1,u1) sorted by UserID
					// ascending ends up as (m1,u1),(m2,u1) once MsgID is appended.
					if (_keys != null && _keys.Length > 0)
					{
						foreach(SortToken c in
							Sorter.ThenBys
								.Where( d => _keys.Contains(d.Name))
						)
						{

							if (c.IsEntityAccess
								|| (c.PrevBy != null && c.PrevBy.IsEntityAccess)
							) continue;

							bool processed = false;
							SortToken[] spathfwd = Sorter.ForwardPath;
							foreach(SortToken ts in spathfwd)
							{
								
								if (ts.Name == c.Name)
								{
									processed = true;
									break;
								}
							}
							if (!processed)
							{
								c.CurrDir = Sorter.CurrDir;
								SortNode n;
								c.Node.Append<ShortMessageAudience>(ref enm, Sorter.Ascending, out n, out suc);
								if (!suc) return null;
							}
						}
					}

					Expression<Func<ShortMessageAudience, bool>> filter = null, filter0 = null;
					Func<ShortMessageAudience, bool> _pred0 = null, _pred00 = null;
			        ParameterExpression pxr;
			        _pred00 = null;
			        if (_currFilter != null)
			            pxr = _currFilter.Parameters[0];
			        else
		                pxr = curr_lambda_para = 
		                    (curr_lambda_para == null) 
		                        ? Expression.Parameter(typeof(ShortMessageAudience), "d") 
		                        : curr_lambda_para;

				  	GenSeqPredicates(cntx, lastItem, _keys, 
							  pxr, 
							  out filter, out _pred0, out suc);
					if (!suc) return null;

					if (_currFilter != null)
					{
						if (filter != null)
						{
							filter = Expression
								.Lambda<Func<ShortMessageAudience, bool>>(
									Expression.AndAlso(filter.Body, _currFilter.Body),
									new ParameterExpression[]{pxr}
								);
                            _pred00 = d=> _pred0(d) && _currFilter0(d);
						}
						else
						{
							filter = _currFilter;
							_pred0 = _currFilter0;
						}
					}
					
					if (filter != null) 
						enm = (enm is IQueryable<ShortMessageAudience>)
							? (enm as IQueryable<ShortMessageAudience>).Where(filter)
							: (enm as IEnumerable<ShortMessageAudience>).Where(_pred00 ?? _pred0);
					
					
					return enm;
				}
			}

			
			/// <summary>
			/// VoteCount ordering: many entries can share a count, so both key columns are passed
			/// as keys; counts 5 and 5 are then ordered by MsgID and, for equal MsgID, by UserID.
			/// </summary>
			public class QueryFromVoteCount: QueryProvider 
			{
				public QueryFromVoteCount(string[] keys)
				{
				    _keys = keys;
				}
				
               public override QueryGenerator CreateCopy()
                {
                    return new QueryFromVoteCount(_keys) { p = p , _keys = _keys };
                }	
                
				/// <summary>
				/// Same steps as the other column providers, with d.VoteCount, an int, as the first
				/// sort key.
				/// </summary>
				public override IEnumerable<ShortMessageAudience> GenQuery(CallContext cntx, ShortMessageAudience lastItem, out bool suc)
				{
					IEnumerable<ShortMessageAudience> enm;
					suc = true;
					if (Sorter.Ascending)
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).OrderBy(d=>d.VoteCount)
								: (Source as IEnumerable<ShortMessageAudience>).OrderBy(d => d.VoteCount);
					else
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).OrderByDescending(d=>d.VoteCount)
								: (Source as IEnumerable<ShortMessageAudience>).OrderByDescending(d => d.VoteCount);
					
					if (Sorter.CurrThenBy != null)
					{
						Sorter.CurrThenBy.Node.UpdateQuery<ShortMessageAudience>(ref enm, out suc);
					
					    if (!suc) return null;
					}
			           
					if (_keys != null && _keys.Length > 0)
					{
						foreach(SortToken c in
							Sorter.ThenBys
								.Where( d => _keys.Contains(d.Name))
						)
						{

							if (c.IsEntityAccess
								|| (c.PrevBy != null && c.PrevBy.IsEntityAccess)
							) continue;

							bool processed = false;
							SortToken[] spathfwd = Sorter.ForwardPath;
							foreach(SortToken ts in spathfwd)
							{
								
								if (ts.Name == c.Name)
								{
									processed = true;
									break;
								}
							}
							if (!processed)
							{
								c.CurrDir = Sorter.CurrDir;
								SortNode n;
								c.Node.Append<ShortMessageAudience>(ref enm, Sorter.Ascending, out n, out suc);
								if (!suc) return null;
							}
						}
					}

					Expression<Func<ShortMessageAudience, bool>> filter = null, filter0 = null;
					Func<ShortMessageAudience, bool> _pred0 = null, _pred00 = null;
			        ParameterExpression pxr;
			        _pred00 = null;
			        if (_currFilter != null)
			            pxr = _currFilter.Parameters[0];
			        else
		                pxr = curr_lambda_para = 
		                    (curr_lambda_para == null) 
		                        ? Expression.Parameter(typeof(ShortMessageAudience), "d") 
		                        : curr_lambda_para;

				  	GenSeqPredicates(cntx, lastItem, _keys, 
							  pxr, 
							  out filter, out _pred0, out suc);
					if (!suc) return null;

					if (_currFilter != null)
					{
						if (filter != null)
						{
							filter = Expression
								.Lambda<Func<ShortMessageAudience, bool>>(
									Expression.AndAlso(filter.Body, _currFilter.Body),
									new ParameterExpression[]{pxr}
								);
                            _pred00 = d=> _pred0(d) && _currFilter0(d);
						}
						else
						{
							filter = _currFilter;
							_pred0 = _currFilter0;
						}
					}
					
					if (filter != null) 
						enm = (enm is IQueryable<ShortMessageAudience>)
							? (enm as IQueryable<ShortMessageAudience>).Where(filter)
							: (enm as IEnumerable<ShortMessageAudience>).Where(_pred00 ?? _pred0);
					
					
					return enm;
				}
			}

			
			/// <summary>
			/// LockIt ordering over a nullable bool. For in-memory sources the default comparer
			/// puts null before false and false before true in ascending order; both key columns
			/// break the remaining ties.
			/// </summary>
			public class QueryFromLockIt: QueryProvider 
			{
				public QueryFromLockIt(string[] keys)
				{
				    _keys = keys;
				}
				
               public override QueryGenerator CreateCopy()
                {
                    return new QueryFromLockIt(_keys) { p = p , _keys = _keys };
                }	
                
				/// <summary>
				/// Same steps as the other column providers, with d.LockIt as the first sort key;
				/// the filter and key handling are identical.
				/// </summary>
				public override IEnumerable<ShortMessageAudience> GenQuery(CallContext cntx, ShortMessageAudience lastItem, out bool suc)
				{
					IEnumerable<ShortMessageAudience> enm;
					suc = true;
					if (Sorter.Ascending)
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).OrderBy(d=>d.LockIt)
								: (Source as IEnumerable<ShortMessageAudience>).OrderBy(d => d.LockIt);
					else
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).OrderByDescending(d=>d.LockIt)
								: (Source as IEnumerable<ShortMessageAudience>).OrderByDescending(d => d.LockIt);
					
					if (Sorter.CurrThenBy != null)
					{
						Sorter.CurrThenBy.Node.UpdateQuery<ShortMessageAudience>(ref enm, out suc);
					
					    if (!suc) return null;
					}
			           
					if (_keys != null && _keys.Length > 0)
					{
						foreach(SortToken c in
							Sorter.ThenBys
								.Where( d => _keys.Contains(d.Name))
						)
						{

							if (c.IsEntityAccess
								|| (c.PrevBy != null && c.PrevBy.IsEntityAccess)
							) continue;

							bool processed = false;
							SortToken[] spathfwd = Sorter.ForwardPath;
							foreach(SortToken ts in spathfwd)
							{
								
								if (ts.Name == c.Name)
								{
									processed = true;
									break;
								}
							}
							if (!processed)
							{
								c.CurrDir = Sorter.CurrDir;
								SortNode n;
								c.Node.Append<ShortMessageAudience>(ref enm, Sorter.Ascending, out n, out suc);
								if (!suc) return null;
							}
						}
					}

					Expression<Func<ShortMessageAudience, bool>> filter = null, filter0 = null;
					Func<ShortMessageAudience, bool> _pred0 = null, _pred00 = null;
			        ParameterExpression pxr;
			        _pred00 = null;
			        if (_currFilter != null)
			            pxr = _currFilter.Parameters[0];
			        else
		                pxr = curr_lambda_para = 
		                    (curr_lambda_para == null) 
		                        ? Expression.Parameter(typeof(ShortMessageAudience), "d") 
		                        : curr_lambda_para;

				  	GenSeqPredicates(cntx, lastItem, _keys, 
							  pxr, 
							  out filter, out _pred0, out suc);
					if (!suc) return null;

					if (_currFilter != null)
					{
						if (filter != null)
						{
							filter = Expression
								.Lambda<Func<ShortMessageAudience, bool>>(
									Expression.AndAlso(filter.Body, _currFilter.Body),
									new ParameterExpression[]{pxr}
								);
                            _pred00 = d=> _pred0(d) && _currFilter0(d);
						}
						else
						{
							filter = _currFilter;
							_pred0 = _currFilter0;
						}
					}
					
					if (filter != null) 
						enm = (enm is IQueryable<ShortMessageAudience>)
							? (enm as IQueryable<ShortMessageAudience>).Where(filter)
							: (enm as IEnumerable<ShortMessageAudience>).Where(_pred00 ?? _pred0);
					
					
					return enm;
				}
			}

			
			/// <summary>
			/// Provider for chains that sort through the related ShortMessage record. SetTypeID
			/// names the ShortMessage set while ParentSetTypeID stays the audience set.
			/// </summary>
			public class QueryFromShortMessageRef: QueryProvider 
			{
			    public override string SetTypeID
			    {
			        get{return "ShortMessageSetDS";}
			    }
			    public override string ParentSetTypeID
			    {
			        get{return "ShortMessageAudienceSetDS";}
			    }
			    
				public QueryFromShortMessageRef(SortToken[] keys)
				{
				    _skeys = keys;
				}
				
               public override QueryGenerator CreateCopy()
                {
                    return new QueryFromShortMessageRef(_skeys) { p = p , _skeys = _skeys };
                }	
                
				/// <summary>
				/// Orders the audience entries by a column of their ShortMessage, then by the key
				/// tokens, then applies the sequence predicate and current filter; returns null
				/// with suc false on the first failing step.
				/// </summary>
				public override IEnumerable<ShortMessageAudience> GenQuery(CallContext cntx, ShortMessageAudience lastItem, out bool suc)
				{
					IEnumerable<ShortMessageAudience> enm;
					suc = true;
					// Both branches apply an identity Select, which only wraps Source; the actual
					// order comes from Sorter.Node.Append below, which for the reference node
					// builds d.ShortMessageRef and hands it to the next node.
					if (Sorter.Ascending)
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).Select(d=>d)
								: (Source as IEnumerable<ShortMessageAudience>).Select(d => d);
					else
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).Select(d=>d)
								: (Source as IEnumerable<ShortMessageAudience>).Select(d => d);
					
					// n is the node that actually applied an order, or null when the reference has
					// no next node; its own follow-up chain is applied after it.
					SortNode n;
					Sorter.Node.Append<ShortMessageAudience>(ref enm, Sorter.Ascending, out n, out suc);
					if (!suc) return null;
					
                    if (n != null && n.CurrThenBy != null)
					{
						n.CurrThenBy.UpdateQuery<ShortMessageAudience>(ref enm, out suc);
					
					    if (!suc) return null;
					}
			           
					// Each key token received from GetSortOptions is appended in turn as a further
					// ordering in the sorter's direction.
					if (_skeys != null && _skeys.Length > 0)
					{
					    foreach(SortToken c in
					        _skeys
					    )
					    {
    						
    						c.Node.Append<ShortMessageAudience>(
    						    ref enm, 
    						    Sorter.Ascending, 
    						    out n, out suc
    						);
    						
    						if (!suc) return null;
    						
					    }
					}
					
					Expression<Func<ShortMessageAudience, bool>> filter = null;
					Func<ShortMessageAudience, bool> _pred0 = null, _pred00 = null;
			        ParameterExpression pxr;
			        _pred00 = null;
			        if (_currFilter != null)
			            pxr = _currFilter.Parameters[0];
			        else
		                pxr = curr_lambda_para = 
		                    (curr_lambda_para == null) 
		                        ? Expression.Parameter(typeof(ShortMessageAudience), "d") 
		                        : curr_lambda_para;

					// GenSeqPredicates takes column names, so the key tokens' names are collected
					// first; with no key tokens an empty array is passed.
					List<string> l = new List<string>();
					if (_skeys != null)
					foreach(SortToken c in _skeys)
						l.Add(c.Name);
				  	GenSeqPredicates(cntx, lastItem, l.ToArray(), 
							  pxr, 
							  out filter,  out _pred0, out suc);
					if (!suc) return null;

					if (_currFilter != null)
					{
						if (filter != null)
						{
							filter = Expression
								.Lambda<Func<ShortMessageAudience, bool>>(
									Expression.AndAlso(filter.Body, _currFilter.Body),
									new ParameterExpression[]{pxr}
								);
							
                            _pred00 = d=> _pred0(d) && _currFilter0(d);
						}
						else
						{
							filter = _currFilter;
							_pred0 = _currFilter0;
						}
					}
					
					if (filter != null) 
						enm = (enm is IQueryable<ShortMessageAudience>)
							? (enm as IQueryable<ShortMessageAudience>).Where(filter)
							: (enm as IEnumerable<ShortMessageAudience>).Where(_pred00 ?? _pred0);
					
					return enm;
				}
			}

			
			/// <summary>
			/// Provider for chains that sort through the related User record; SetTypeID names the
			/// User set while the parent stays the audience set.
			/// </summary>
			public class QueryFromUserRef: QueryProvider 
			{
			    public override string SetTypeID
			    {
			        get{return "UserSetDS";}
			    }
			    public override string ParentSetTypeID
			    {
			        get{return "ShortMessageAudienceSetDS";}
			    }
			    
				public QueryFromUserRef(SortToken[] keys)
				{
				    _skeys = keys;
				}
				
               public override QueryGenerator CreateCopy()
                {
                    return new QueryFromUserRef(_skeys) { p = p , _skeys = _skeys };
                }	
                
				/// <summary>
				/// Same steps as QueryFromShortMessageRef, with the sorter's node building
				/// d.UserRef for the next node instead of d.ShortMessageRef.
				/// </summary>
				public override IEnumerable<ShortMessageAudience> GenQuery(CallContext cntx, ShortMessageAudience lastItem, out bool suc)
				{
					IEnumerable<ShortMessageAudience> enm;
					suc = true;
					if (Sorter.Ascending)
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).Select(d=>d)
								: (Source as IEnumerable<ShortMessageAudience>).Select(d => d);
					else
						enm = (Source is IQueryable<ShortMessageAudience>) 
								? (Source as IQueryable<ShortMessageAudience>).Select(d=>d)
								: (Source as IEnumerable<ShortMessageAudience>).Select(d => d);
					
					SortNode n;
					Sorter.Node.Append<ShortMessageAudience>(ref enm, Sorter.Ascending, out n, out suc);
					if (!suc) return null;
					
                    if (n != null && n.CurrThenBy != null)
					{
						n.CurrThenBy.UpdateQuery<ShortMessageAudience>(ref enm, out suc);
					
					    if (!suc) return null;
					}
			           
					if (_skeys != null && _skeys.Length > 0)
					{
					    foreach(SortToken c in
					        _skeys
					    )
					    {
    						
    						c.Node.Append<ShortMessageAudience>(
    						    ref enm, 
    						    Sorter.Ascending, 
    						    out n, out suc
    						);
    						
    						if (!suc) return null;
    						
					    }
					}
					
					Expression<Func<ShortMessageAudience, bool>> filter = null;
					Func<ShortMessageAudience, bool> _pred0 = null, _pred00 = null;
			        ParameterExpression pxr;
			        _pred00 = null;
			        if (_currFilter != null)
			            pxr = _currFilter.Parameters[0];
			        else
		                pxr = curr_lambda_para = 
		                    (curr_lambda_para == null) 
		                        ? Expression.Parameter(typeof(ShortMessageAudience), "d") 
		                        : curr_lambda_para;

					// Key token names are collected for GenSeqPredicates exactly as in the
					// ShortMessage reference provider.
					List<string> l = new List<string>();
					if (_skeys != null)
					foreach(SortToken c in _skeys)
						l.Add(c.Name);
				  	GenSeqPredicates(cntx, lastItem, l.ToArray(), 
							  pxr, 
							  out filter,  out _pred0, out suc);
					if (!suc) return null;

					if (_currFilter != null)
					{
						if (filter != null)
						{
							filter = Expression
								.Lambda<Func<ShortMessageAudience, bool>>(
									Expression.AndAlso(filter.Body, _currFilter.Body),
									new ParameterExpression[]{pxr}
								);
							
                            _pred00 = d=> _pred0(d) && _currFilter0(d);
						}
						else
						{
							filter = _currFilter;
							_pred0 = _currFilter0;
						}
					}
					
					if (filter != null) 
						enm = (enm is IQueryable<ShortMessageAudience>)
							? (enm as IQueryable<ShortMessageAudience>).Where(filter)
							: (enm as IEnumerable<ShortMessageAudience>).Where(_pred00 ?? _pred0);
					
					return enm;
				}
			}

        /// <summary>
        /// Sort node for the MsgID string column: it appends an OrderBy or ThenBy on MsgID to a
        /// sequence, writes the matching SQL order term, and lists the columns and references that
        /// may follow it.
        /// </summary>
        public class MsgIDSort: SortNode
        {
            public MsgIDSort(){}
            public MsgIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public MsgIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }
            public override SortNode CreateNode()
            {
                return new MsgIDSort();
            }
            public override string Name
            {
                get { return "MsgID";}
            }
            public override string Property
            {
                get {return "MsgID";}
            }
            /// <summary>
            /// A plain column ends the path, so Next returns null and assignments to it are
            /// ignored.
            /// </summary>
            public override SortNode Next
            {
                get { return null; }
                set {}
            }
            /// <summary>
            /// Appends this column's order, then recursively applies the node chosen after it,
            /// stopping at the first failure.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode n;
                this.Append<T>(ref Enum, out n, out Suc);
                if (n.CurrThenBy != null && Suc)
                    n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    out SortNode next, out bool Suc)
            {   
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            
            
            /// <summary>
            /// Asc overrides the node's own Ascending when given. The selector reads MsgID from the
            /// lambda parameter, or from Provider.Accessor when a reference node has set one, so an
            /// accessor d.X gives d.X.MsgID.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                
				// The selector is typed Func<T, string>; the as cast after Expression.Lambda
				// yields null if MsgID had another type on T.
				Expression<Func<T, string>> selector;
				ParameterExpression argr;
				if (Provider.p == null)
					argr = Expression.Parameter(typeof(T), "d");
				else
					argr = Provider.p;

				if (Provider.Accessor == null)
				{
					MemberExpression member = Expression.PropertyOrField(argr, "MsgID" );
					
					selector = Expression
						.Lambda(member, new ParameterExpression[] { argr })
						as Expression<Func<T, string>>;
				}
				else
				{
					MemberExpression member = Expression.PropertyOrField(Provider.Accessor, "MsgID");
					selector = Expression
						.Lambda(member, new ParameterExpression[] { argr })
						as Expression<Func<T, string>>;
				}   
				
                Func<T, string> selector0 = selector.Compile();
                
                // Test order matters: an ordered sequence gets ThenBy so earlier terms are kept,
                // an unordered one gets OrderBy. Queryables take the expression and plain
                // sequences the compiled delegate. IOrderedQueryable is tested before IQueryable
                // because an ordered queryable is also a queryable.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) 
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenBy(selector);
                    else
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenByDescending(selector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) 
                        Enum = (Enum as IQueryable<T>).OrderBy(selector);
                    else
                        Enum = 
                          (Enum as IQueryable<T>).OrderByDescending(selector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) 
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenBy(selector0);
                    else
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenByDescending(selector0);
                }
                else 
                {
                    if (asc) 
                        Enum = Enum.OrderBy(selector0);
                    else
                        Enum = Enum.OrderByDescending(selector0);
                }
            }
            /// <summary>
            /// Variant used when a reference node drives the ordering: cac is the accessor, e.g.
            /// d.ShortMessageRef, and p is stored on the provider so later nodes reuse the same
            /// parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, 
                                    out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                
				var argr = Provider.p = p;
				Expression<Func<T, string>> selector = Expression
					.Lambda(Expression.PropertyOrField(cac, "MsgID"), new ParameterExpression[] { argr })
					as Expression<Func<T, string>>;
					
				Func<T, string> selector0 = selector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) 
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenBy(selector);
                    else
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenByDescending(selector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) 
                        Enum = (Enum as IQueryable<T>).OrderBy(selector);
                    else
                        Enum = 
                          (Enum as IQueryable<T>).OrderByDescending(selector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) 
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenBy(selector0);
                    else
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenByDescending(selector0);
                }
                else 
                {
                    if (asc) 
                        Enum = Enum.OrderBy(selector0);
                    else
                        Enum = Enum.OrderByDescending(selector0);
                }
            }
            /// <summary>
            /// Appends one order term, preceded by a comma when the order text is not empty.
            /// Without a reference path the column is qualified by schema and table, e.g.
            /// &lt;schema&gt;&lt;lq&gt;ShortMessageAudiences&lt;rq&gt;.&lt;lq&gt;MsgID&lt;rq&gt;
            /// ASC with the quote strings from rspecs; after a reference node has set CurrentPath,
            /// that joined path is used instead.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "" );
                
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") 
					          + rspecs._elq   + "ShortMessageAudiences" + rspecs._erq    + "." 
					          + rspecs._elq   +"MsgID"+ rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath  
					          + rspecs._elq   +"MsgID"+ rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Lists the nodes that may follow MsgID: the other three columns and both references,
            /// each built fresh so selecting one does not affect other chains.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> thenBys;
                SortNode d;
				 thenBys = new List<SortNode>(new SortNode[] {
		                    new UserIDSort(false, false, false, false),
                            new VoteCountSort(false, false, false, false),
                            new LockItSort(true, true, true, false),
		         });
				 thenBys.AddRange(new SortNode[] {
                            new ShortMessageRefSort(false, false, false),
                            new UserRefSort(false, false, false),
				 });
                
                // Inside a non-top chain, the follow-ups are marked non-top and the first
                // CurrTableSortBase among the previous node's choices is added to them.
                if (!IsTopChain)
                {
                    foreach(SortNode c in thenBys)
                    {
                        d=c;
                        d.IsTopChain = false;
                    }
                    
                    if (PrevBy != null)
                    {
                        foreach(SortNode c in PrevBy.ThenBys)
                        {
                            d = c;
                            if (d is CurrTableSortBase)
                            {
                                thenBys.Add(d); 
                                break;
                            }
                        }
                    }
                }
    				
                _thenBys = thenBys.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the UserID string column; it works like MsgIDSort with UserID as the
        /// member read by the selector and written in SQL.
        /// </summary>
        public class UserIDSort: SortNode
        {
            public UserIDSort(){}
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
                return new UserIDSort();
            }
            public override string Name
            {
                get { return "UserID";}
            }
            public override string Property
            {
                get {return "UserID";}
            }
            public override SortNode Next
            {
                get { return null; }
                set {}
            }
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode n;
                this.Append<T>(ref Enum, out n, out Suc);
                if (n.CurrThenBy != null && Suc)
                    n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    out SortNode next, out bool Suc)
            {   
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            
            
            /// <summary>
            /// Selector construction and the OrderBy/ThenBy choice follow MsgIDSort exactly,
            /// reading UserID from the parameter or from the provider's accessor.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                
				Expression<Func<T, string>> selector;
				ParameterExpression argr;
				if (Provider.p == null)
					argr = Expression.Parameter(typeof(T), "d");
				else
					argr = Provider.p;

				if (Provider.Accessor == null)
				{
					MemberExpression member = Expression.PropertyOrField(argr, "UserID" );
					
					selector = Expression
						.Lambda(member, new ParameterExpression[] { argr })
						as Expression<Func<T, string>>;
				}
				else
				{
					MemberExpression member = Expression.PropertyOrField(Provider.Accessor, "UserID");
					selector = Expression
						.Lambda(member, new ParameterExpression[] { argr })
						as Expression<Func<T, string>>;
				}   
				
                Func<T, string> selector0 = selector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) 
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenBy(selector);
                    else
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenByDescending(selector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) 
                        Enum = (Enum as IQueryable<T>).OrderBy(selector);
                    else
                        Enum = 
                          (Enum as IQueryable<T>).OrderByDescending(selector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) 
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenBy(selector0);
                    else
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenByDescending(selector0);
                }
                else 
                {
                    if (asc) 
                        Enum = Enum.OrderBy(selector0);
                    else
                        Enum = Enum.OrderByDescending(selector0);
                }
            }
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, 
                                    out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                
				var argr = Provider.p = p;
				Expression<Func<T, string>> selector = Expression
					.Lambda(Expression.PropertyOrField(cac, "UserID"), new ParameterExpression[] { argr })
					as Expression<Func<T, string>>;
					
				Func<T, string> selector0 = selector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) 
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenBy(selector);
                    else
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenByDescending(selector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) 
                        Enum = (Enum as IQueryable<T>).OrderBy(selector);
                    else
                        Enum = 
                          (Enum as IQueryable<T>).OrderByDescending(selector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) 
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenBy(selector0);
                    else
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenByDescending(selector0);
                }
                else 
                {
                    if (asc) 
                        Enum = Enum.OrderBy(selector0);
                    else
                        Enum = Enum.OrderByDescending(selector0);
                }
            }
            /// <summary>
            /// Writes the UserID order term, qualified by schema and table or by the path a
            /// reference node set in CurrentPath.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "" );
                
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") 
					          + rspecs._elq   + "ShortMessageAudiences" + rspecs._erq    + "." 
					          + rspecs._elq   +"UserID"+ rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath  
					          + rspecs._elq   +"UserID"+ rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Follow-ups for UserID are MsgID, VoteCount, LockIt and the two references, with the
            /// same non-top handling as MsgIDSort.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> thenBys;
                SortNode d;
				 thenBys = new List<SortNode>(new SortNode[] {
		                    new MsgIDSort(false, false, false, false),
                            new VoteCountSort(false, false, false, false),
                            new LockItSort(true, true, true, false),
		         });
				 thenBys.AddRange(new SortNode[] {
                            new ShortMessageRefSort(false, false, false),
                            new UserRefSort(false, false, false),
				 });
                
                if (!IsTopChain)
                {
                    foreach(SortNode c in thenBys)
                    {
                        d=c;
                        d.IsTopChain = false;
                    }
                    
                    if (PrevBy != null)
                    {
                        foreach(SortNode c in PrevBy.ThenBys)
                        {
                            d = c;
                            if (d is CurrTableSortBase)
                            {
                                thenBys.Add(d); 
                                break;
                            }
                        }
                    }
                }
    				
                _thenBys = thenBys.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the VoteCount int column; it works like MsgIDSort with an int-typed
        /// selector.
        /// </summary>
        public class VoteCountSort: SortNode
        {
            public VoteCountSort(){}
            public VoteCountSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public VoteCountSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }
            public override SortNode CreateNode()
            {
                return new VoteCountSort();
            }
            public override string Name
            {
                get { return "VoteCount";}
            }
            public override string Property
            {
                get {return "VoteCount";}
            }
            public override SortNode Next
            {
                get { return null; }
                set {}
            }
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode n;
                this.Append<T>(ref Enum, out n, out Suc);
                if (n.CurrThenBy != null && Suc)
                    n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    out SortNode next, out bool Suc)
            {   
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            
            
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                
				// VoteCount is an int, so the selector is typed Func<T, int>; the as cast after
				// Expression.Lambda yields null for a member of another type.
				Expression<Func<T, int>> selector;
				ParameterExpression argr;
				if (Provider.p == null)
					argr = Expression.Parameter(typeof(T), "d");
				else
					argr = Provider.p;

				if (Provider.Accessor == null)
				{
					MemberExpression member = Expression.PropertyOrField(argr, "VoteCount" );
					
					selector = Expression
						.Lambda(member, new ParameterExpression[] { argr })
						as Expression<Func<T, int>>;
				}
				else
				{
					MemberExpression member = Expression.PropertyOrField(Provider.Accessor, "VoteCount");
					selector = Expression
						.Lambda(member, new ParameterExpression[] { argr })
						as Expression<Func<T, int>>;
				}   
				
                Func<T, int> selector0 = selector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) 
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenBy(selector);
                    else
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenByDescending(selector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) 
                        Enum = (Enum as IQueryable<T>).OrderBy(selector);
                    else
                        Enum = 
                          (Enum as IQueryable<T>).OrderByDescending(selector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) 
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenBy(selector0);
                    else
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenByDescending(selector0);
                }
                else 
                {
                    if (asc) 
                        Enum = Enum.OrderBy(selector0);
                    else
                        Enum = Enum.OrderByDescending(selector0);
                }
            }
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, 
                                    out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                
				var argr = Provider.p = p;
				Expression<Func<T, int>> selector = Expression
					.Lambda(Expression.PropertyOrField(cac, "VoteCount"), new ParameterExpression[] { argr })
					as Expression<Func<T, int>>;
					
				Func<T, int> selector0 = selector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) 
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenBy(selector);
                    else
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenByDescending(selector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) 
                        Enum = (Enum as IQueryable<T>).OrderBy(selector);
                    else
                        Enum = 
                          (Enum as IQueryable<T>).OrderByDescending(selector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) 
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenBy(selector0);
                    else
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenByDescending(selector0);
                }
                else 
                {
                    if (asc) 
                        Enum = Enum.OrderBy(selector0);
                    else
                        Enum = Enum.OrderByDescending(selector0);
                }
            }
            /// <summary>
            /// Writes the VoteCount order term in the same two forms as the other column nodes.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "" );
                
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") 
					          + rspecs._elq   + "ShortMessageAudiences" + rspecs._erq    + "." 
					          + rspecs._elq   +"VoteCount"+ rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath  
					          + rspecs._elq   +"VoteCount"+ rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Follow-ups for VoteCount are MsgID, UserID, LockIt and the two references, with the
            /// same non-top handling.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> thenBys;
                SortNode d;
				 thenBys = new List<SortNode>(new SortNode[] {
		                    new MsgIDSort(false, false, false, false),
                            new UserIDSort(false, false, false, false),
                            new LockItSort(true, true, true, false),
		         });
				 thenBys.AddRange(new SortNode[] {
                            new ShortMessageRefSort(false, false, false),
                            new UserRefSort(false, false, false),
				 });
                
                if (!IsTopChain)
                {
                    foreach(SortNode c in thenBys)
                    {
                        d=c;
                        d.IsTopChain = false;
                    }
                    
                    if (PrevBy != null)
                    {
                        foreach(SortNode c in PrevBy.ThenBys)
                        {
                            d = c;
                            if (d is CurrTableSortBase)
                            {
                                thenBys.Add(d); 
                                break;
                            }
                        }
                    }
                }
    				
                _thenBys = thenBys.ToArray();
            }
        }

        /// <summary>
        /// Sort node for the nullable LockIt column; it works like MsgIDSort with a bool?-typed
        /// selector.
        /// </summary>
        public class LockItSort: SortNode
        {
            public LockItSort(){}
            public LockItSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }
            public LockItSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }
            public override SortNode CreateNode()
            {
                return new LockItSort();
            }
            public override string Name
            {
                get { return "LockIt";}
            }
            public override string Property
            {
                get {return "LockIt";}
            }
            public override SortNode Next
            {
                get { return null; }
                set {}
            }
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode n;
                this.Append<T>(ref Enum, out n, out Suc);
                if (n.CurrThenBy != null && Suc)
                    n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    out SortNode next, out bool Suc)
            {   
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            
            
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                
				// The selector is typed bool? to match the nullable LockIt column, so null values
				// take part in ordering instead of failing a cast.
				Expression<Func<T, bool?>> selector;
				ParameterExpression argr;
				if (Provider.p == null)
					argr = Expression.Parameter(typeof(T), "d");
				else
					argr = Provider.p;

				if (Provider.Accessor == null)
				{
					MemberExpression member = Expression.PropertyOrField(argr, "LockIt" );
					
					selector = Expression
						.Lambda(member, new ParameterExpression[] { argr })
						as Expression<Func<T, bool?>>;
				}
				else
				{
					MemberExpression member = Expression.PropertyOrField(Provider.Accessor, "LockIt");
					selector = Expression
						.Lambda(member, new ParameterExpression[] { argr })
						as Expression<Func<T, bool?>>;
				}   
				
                Func<T, bool?> selector0 = selector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) 
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenBy(selector);
                    else
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenByDescending(selector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) 
                        Enum = (Enum as IQueryable<T>).OrderBy(selector);
                    else
                        Enum = 
                          (Enum as IQueryable<T>).OrderByDescending(selector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) 
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenBy(selector0);
                    else
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenByDescending(selector0);
                }
                else 
                {
                    if (asc) 
                        Enum = Enum.OrderBy(selector0);
                    else
                        Enum = Enum.OrderByDescending(selector0);
                }
            }
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, 
                                    out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                
				var argr = Provider.p = p;
				Expression<Func<T, bool?>> selector = Expression
					.Lambda(Expression.PropertyOrField(cac, "LockIt"), new ParameterExpression[] { argr })
					as Expression<Func<T, bool?>>;
					
				Func<T, bool?> selector0 = selector.Compile();
                
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc) 
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenBy(selector);
                    else
                     Enum = 
                       (Enum as IOrderedQueryable<T>).ThenByDescending(selector);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc) 
                        Enum = (Enum as IQueryable<T>).OrderBy(selector);
                    else
                        Enum = 
                          (Enum as IQueryable<T>).OrderByDescending(selector);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc) 
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenBy(selector0);
                    else
                        Enum = 
                          (Enum as IOrderedEnumerable<T>).ThenByDescending(selector0);
                }
                else 
                {
                    if (asc) 
                        Enum = Enum.OrderBy(selector0);
                    else
                        Enum = Enum.OrderByDescending(selector0);
                }
            }
            /// <summary>
            /// Writes the LockIt order term in the same two forms as the other column nodes.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string comma = (sqlexpr.OrderExpr.Length > 0 ? ", " : "" );
                
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") 
					          + rspecs._elq   + "ShortMessageAudiences" + rspecs._erq    + "." 
					          + rspecs._elq   +"LockIt"+ rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath  
					          + rspecs._elq   +"LockIt"+ rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Follow-ups for LockIt are MsgID, UserID, VoteCount and the two references, with the
            /// same non-top handling.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> thenBys;
                SortNode d;
				 thenBys = new List<SortNode>(new SortNode[] {
		                    new MsgIDSort(false, false, false, false),
                            new UserIDSort(false, false, false, false),
                            new VoteCountSort(false, false, false, false),
		         });
				 thenBys.AddRange(new SortNode[] {
                            new ShortMessageRefSort(false, false, false),
                            new UserRefSort(false, false, false),
				 });
                
                if (!IsTopChain)
                {
                    foreach(SortNode c in thenBys)
                    {
                        d=c;
                        d.IsTopChain = false;
                    }
                    
                    if (PrevBy != null)
                    {
                        foreach(SortNode c in PrevBy.ThenBys)
                        {
                            d = c;
                            if (d is CurrTableSortBase)
                            {
                                thenBys.Add(d); 
                                break;
                            }
                        }
                    }
                }
    				
                _thenBys = thenBys.ToArray();
            }
        }

        /// <summary>
        /// Sort node that crosses to the related ShortMessage record: it orders by nothing itself
        /// but forwards to Next, a node of the ShortMessage set, through an accessor for
        /// d.ShortMessageRef, and in SQL it registers the join to ShortMessages.
        /// </summary>
        public class ShortMessageRefSort: SortNode
        {
            /// <summary>
            /// Kept across copies by CreateCopy below, which assigns it onto the new node.
            /// </summary>
            protected ShortMessageRepoBase @set = null;

            /// <summary>
            /// Reference nodes are marked as entity access, which the providers and NextSorters
            /// check to skip key columns and to offer the next set's columns, and are created as
            /// non-top.
            /// </summary>
            public ShortMessageRefSort()
            {
                IsEntityAccess = true;
                IsTopChain = false;
            }
            public ShortMessageRefSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;
                IsTopChain = false;
            }
            public override SortNode CreateNode()
            {
                return new ShortMessageRefSort();
            }
            public override SortNode CreateCopy()
            {
                SortNode node = base.CreateCopy();
                (node as ShortMessageRefSort).set = @set;
                return node;
            }
            public override string Name
            {
                get { return "ShortMessageRef";}
            }
            public override string Property
            {
                get {return "ShortMessageRef";}
            }

	    	/// <summary>
	    	/// Holds the node chosen inside the ShortMessage set; unlike the column nodes, Next
	    	/// here is settable.
	    	/// </summary>
	    	SortNode _next = null;
            public override SortNode Next
            {
                get { return _next; }
                set { _next = value;}
            }
    
    
            /// <summary>
            /// Append reports the node that actually ordered, which is null when Next is unset;
            /// hence the null check before following its CurrThenBy.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode n;
				//Enum must be refreshed, when appended.
                this.Append<T>(ref Enum, out n, out Suc);
                if (n != null && n.CurrThenBy != null && Suc)
                    n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            
            /// <summary>
            /// Builds the accessor d.ShortMessageRef, or extends an accessor already on the
            /// provider, hands parameter and accessor to Next's provider, and lets Next order by
            /// its column through it. With no Next nothing is appended, next stays null and Suc
            /// stays true.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                
                if (Next != null)
                {
                    Expression car;
					ParameterExpression argr;
					if (Provider.p == null)
						argr = Expression.Parameter(typeof(T), "d");
					else
						argr = Provider.p;

					if (Provider.Accessor == null)
					{
						car = Expression.PropertyOrField(argr, "ShortMessageRef");
					}
					else
					{
						car = Expression.PropertyOrField(Provider.Accessor, "ShortMessageRef");
					}

                    // Next's provider must hold the same parameter and the accessor before
                    // Next.Append runs, since Next builds its selector from them.
                    Next.Provider.p = argr;
                    Next.Provider.Accessor = car;
                    
                    Next.Append<T>(argr, car, ref Enum, Asc, out next, out Suc);
                    
                }
            }
            /// <summary>
            /// Chained form: records the incoming accessor on this provider, extends it by
            /// ShortMessageRef and passes it on, so a path of references builds one nested member
            /// access such as d.A.ShortMessageRef.&lt;column&gt;.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, 
                                    out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                
                if (Next != null)
                {
    				Provider.p = p;
    				Provider.Accessor = cac;
    				cac = Expression.PropertyOrField(cac, "ShortMessageRef");
    				
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    
                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                    
                    
                }
            }
            /// <summary>
            /// Finds or creates the join for this reference, at the root of the join tree when no
            /// reference is current, else among the current reference's children. The join links
            /// ShortMessages.ID to ShortMessageAudiences.MsgID. It then becomes the current
            /// reference, and CurrentPath is set to its path so the next column's ToSql qualifies
            /// the column with it.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                
                SetRefInfo refobj;
                // Looking up before creating keeps one join per reference at each level, even when
                // several order or filter terms pass through the same reference.
                if (joins.CurrentRef == null)
                {
                    refobj = 
                        joins.RefRoots
                             .Where(d=>d.MemberRef == "ShortMessageRef")
                             .SingleOrDefault();
                             
                    if (refobj == null)
                    {
        				refobj = new SetRefInfo() {
        					JointSetPath_ = rspecs.mapSchema("dbo"),
        					JointSetName_ = "ShortMessages",
        					JointKeys_ = new string[] { "ID" },
        					
        					CurrSetPath_ = rspecs.mapSchema("dbo"),
        					CurrSetName_ = "ShortMessageAudiences",
        					CurrKeys_ = new string[] { "MsgID" },

        					MemberRef = "ShortMessageRef",
        					
        		        };
        				joins.RefRoots.Add(refobj);
                    }
                }
                else
                {
                    refobj = 
                        joins.CurrentRef.ChildRefs
                             .Where(d=>d.MemberRef == "ShortMessageRef")
                             .SingleOrDefault();
                             
                    if (refobj == null)
                    {
        				refobj = new SetRefInfo() {
        					JointSetPath_ = rspecs.mapSchema("dbo"),
        					JointSetName_ = "ShortMessages",
        					JointKeys_ = new string[] { "ID" },
        					
        					CurrSetPath_ = rspecs.mapSchema("dbo"),
        					CurrSetName_ = "ShortMessageAudiences",
        					CurrKeys_ = new string[] { "MsgID" },

        					MemberRef = "ShortMessageRef",
        					
        		        };
        				joins.CurrentRef.ChildRefs.Add(refobj);
        				refobj.ParentRef = joins.CurrentRef;
                    }
                }
				
				// Setting CurrentRef makes a following reference node nest its join under this one
				// instead of at the root.
				joins.CurrentRef = refobj;
				// PathAppended switches the column nodes from schema-and-table qualification to
				// this path, which GetRefPath builds with _ as its separator.
				sqlexpr.CurrentPath = refobj.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;

            }
            
            
            /// <summary>
            /// Follow-ups come from the ShortMessage set's own sort options, all marked non-top
            /// since they are reached through this reference.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortToken> opts = ShortMessageRepoBase.GetSortOptions(true);
                List<SortNode> thenBys = new List<SortNode>();
                foreach(SortToken  topt in opts)
                {
                    thenBys.Add(topt.Node);
                    topt.Node.IsTopChain = false;
                }
                
                _thenBys = thenBys.ToArray();
                
            }
        }

        /// <summary>
        /// Sort node that crosses to the related User record; it works like ShortMessageRefSort
        /// with UserRef as the accessor member and Users as the joined table.
        /// </summary>
        public class UserRefSort: SortNode
        {
            protected UserRepoBase @set = null;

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
                SortNode node = base.CreateCopy();
                (node as UserRefSort).set = @set;
                return node;
            }
            public override string Name
            {
                get { return "UserRef";}
            }
            public override string Property
            {
                get {return "UserRef";}
            }

	    	SortNode _next = null;
            public override SortNode Next
            {
                get { return _next; }
                set { _next = value;}
            }
    
    
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode n;
				//Enum must be refreshed, when appended.
                this.Append<T>(ref Enum, out n, out Suc);
                if (n != null && n.CurrThenBy != null && Suc)
                    n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);
            }
            
            /// <summary>
            /// Builds the accessor d.UserRef, or extends the provider's accessor, and lets Next
            /// order through it; with no Next nothing is appended.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, 
                                    bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                
                if (Next != null)
                {
                    Expression car;
					ParameterExpression argr;
					if (Provider.p == null)
						argr = Expression.Parameter(typeof(T), "d");
					else
						argr = Provider.p;

					if (Provider.Accessor == null)
					{
						car = Expression.PropertyOrField(argr, "UserRef");
					}
					else
					{
						car = Expression.PropertyOrField(Provider.Accessor, "UserRef");
					}

                    Next.Provider.p = argr;
                    Next.Provider.Accessor = car;
                    
                    Next.Append<T>(argr, car, ref Enum, Asc, out next, out Suc);
                    
                }
            }
            /// <summary>
            /// Chained form: extends the incoming accessor by UserRef and passes parameter and
            /// accessor on to Next.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, 
                                    out SortNode next, out bool Suc)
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
                    
                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                    
                    
                }
            }
            /// <summary>
            /// Finds or creates the join linking Users.ID to ShortMessageAudiences.UserID, at the
            /// root or under the current reference, then makes it current so following column terms
            /// use its path.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                
                SetRefInfo refobj;
                if (joins.CurrentRef == null)
                {
                    refobj = 
                        joins.RefRoots
                             .Where(d=>d.MemberRef == "UserRef")
                             .SingleOrDefault();
                             
                    if (refobj == null)
                    {
        				refobj = new SetRefInfo() {
        					JointSetPath_ = rspecs.mapSchema("dbo"),
        					JointSetName_ = "Users",
        					JointKeys_ = new string[] { "ID" },
        					
        					CurrSetPath_ = rspecs.mapSchema("dbo"),
        					CurrSetName_ = "ShortMessageAudiences",
        					CurrKeys_ = new string[] { "UserID" },

        					MemberRef = "UserRef",
        					
        		        };
        				joins.RefRoots.Add(refobj);
                    }
                }
                else
                {
                    refobj = 
                        joins.CurrentRef.ChildRefs
                             .Where(d=>d.MemberRef == "UserRef")
                             .SingleOrDefault();
                             
                    if (refobj == null)
                    {
        				refobj = new SetRefInfo() {
        					JointSetPath_ = rspecs.mapSchema("dbo"),
        					JointSetName_ = "Users",
        					JointKeys_ = new string[] { "ID" },
        					
        					CurrSetPath_ = rspecs.mapSchema("dbo"),
        					CurrSetName_ = "ShortMessageAudiences",
        					CurrKeys_ = new string[] { "UserID" },

        					MemberRef = "UserRef",
        					
        		        };
        				joins.CurrentRef.ChildRefs.Add(refobj);
        				refobj.ParentRef = joins.CurrentRef;
                    }
                }
				
				joins.CurrentRef = refobj;
				sqlexpr.CurrentPath = refobj.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;

            }
            
            
            /// <summary>
            /// Follow-ups come from the User set's own sort options, marked non-top because they
            /// are reached through this reference.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortToken> opts = UserRepoBase.GetSortOptions(true);
                List<SortNode> thenBys = new List<SortNode>();
                foreach(SortToken  topt in opts)
                {
                    thenBys.Add(topt.Node);
                    topt.Node.IsTopChain = false;
                }
                
                _thenBys = thenBys.ToArray();
                
            }
        }

	}
}
