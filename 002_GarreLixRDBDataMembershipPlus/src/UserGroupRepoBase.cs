/*
 * Declares the storage contract for user-group repositories and the query machinery they share. It
 * lists the sortable columns and navigations, turns order and filter token lists into a SortToken
 * chain and a filter tree, and suggests the next token while a query is typed. GetRepoQuery builds
 * the sorter and calls InitQuery on its provider, which compiles and caches the filter lambda.
 * GenQuery or RepoSqlQuery then use that cached state to order and filter a LINQ source or to
 * write SQL. Filter caches are static, shared by every provider and guarded by one lock.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Caching;

using System.Linq.Expressions;

using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;


namespace GarreLix.RDB.Data.MembershipPlus
{
	#region Repo
	
	/// <summary>
	/// Base for user-group repositories: concrete subclasses supply the storage operations declared
	/// abstract here, while the nested providers and sort nodes hold the shared logic for building
	/// sorted, filtered and paged queries over UserGroup entities.
	/// </summary>
	public abstract class UserGroupRepoBase : IJointSet
	{
		#region Members
		
		/// <summary>
		/// Repository context this instance belongs to; nothing in the shown members reads it,
		/// since the navigation lookups in GetEntityProperty obtain their repository from the call
		/// context instead.
		/// </summary>
		public MembershipPlusRepoBase RDBContext { get; set; }
		
		#endregion
		
		#region abstract-methods
		
		/// <summary>
		/// The abstract members below carry no logic here; a concrete repository implements them
		/// against its store, and each takes the CallContext that scopes the operation.
		/// </summary>
		public abstract string NextJoin(string membname, string psetid);

		public abstract bool RepoDoesExist(CallContext cntx);
		
		public abstract UserGroupUpdateResult RepoAddOrUpdate(CallContext cntx, UserGroup entity);
		
		public abstract void RepoRemove(CallContext cntx, UserGroup entity);
		
		public abstract UserGroup RepoLookupByKey(CallContext cntx, string _ID);
		
		public abstract UserGroup RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
		
		public abstract List<UserGroup> RepoLookupByNature(CallContext cntx, string _ID);
		
		public abstract Tuple<string, bool> RepoLoadEntityGroupDescription(CallContext cntx, string _ID);
		
		public abstract void RepoUpdateEntityGroupDescription(CallContext cntx, string _ID, string data);
		
		#endregion
		
		#region nav-methods

		/// <summary>
		/// These three navigation loaders are what GetEntityProperty calls to fill a missing
		/// Application_Ref, UpperRef or UserGroupTypeRef on an item before reading a member through
		/// it.
		/// </summary>
		public abstract Application_ LoadUpperApplication_Ref(CallContext cntx, UserGroup entity);
		public abstract UserGroup LoadUpperUpperRef(CallContext cntx, UserGroup entity);
		public abstract UserGroupType LoadUpperUserGroupTypeRef(CallContext cntx, UserGroup entity);

		/// <summary>
		/// Each related entity set has a pair of query methods with the same signature, one named
		/// Lower and one named AllLower; both take the parent group and the sort token that orders
		/// the result.
		/// </summary>
		public abstract IEnumerable<Announcement> RepoQueryLowerAnnouncements(CallContext cntx, UserGroup entity, SortToken queryptr);
		public abstract IEnumerable<Announcement> RepoQueryAllLowerAnnouncements(CallContext cntx, UserGroup entity, SortToken queryptr);
		
		public abstract IEnumerable<EventCalendar> RepoQueryLowerEventCalendars(CallContext cntx, UserGroup entity, SortToken queryptr);
		public abstract IEnumerable<EventCalendar> RepoQueryAllLowerEventCalendars(CallContext cntx, UserGroup entity, SortToken queryptr);
		
		public abstract IEnumerable<ShortMessage> RepoQueryLowerShortMessages(CallContext cntx, UserGroup entity, SortToken queryptr);
		public abstract IEnumerable<ShortMessage> RepoQueryAllLowerShortMessages(CallContext cntx, UserGroup entity, SortToken queryptr);
		
		public abstract IEnumerable<UserGroupAdminRole> RepoQueryLowerUserGroupAdminRoles(CallContext cntx, UserGroup entity, SortToken queryptr);
		public abstract IEnumerable<UserGroupAdminRole> RepoQueryAllLowerUserGroupAdminRoles(CallContext cntx, UserGroup entity, SortToken queryptr);
		
		public abstract IEnumerable<UserGroupMember> RepoQueryLowerUserGroupMembers(CallContext cntx, UserGroup entity, SortToken queryptr);
		public abstract IEnumerable<UserGroupMember> RepoQueryAllLowerUserGroupMembers(CallContext cntx, UserGroup entity, SortToken queryptr);
		
		public abstract IEnumerable<UserGroup> RepoQueryLowerUserGroups(CallContext cntx, UserGroup entity, SortToken queryptr);
		public abstract IEnumerable<UserGroup> RepoQueryAllLowerUserGroups(CallContext cntx, UserGroup entity, SortToken queryptr);

		
		#endregion
		
		#region tree-methods
		
		public abstract IEnumerable<EntityAbs<UserGroup>> RepoLoadRoots(CallContext cntx);
			
		public abstract EntityAbs<UserGroup> RepoLoadParent(CallContext cntx, EntityAbs<UserGroup> node);
		
		public abstract IEnumerable<EntityAbs<UserGroup>> RepoLoadChildren(CallContext cntx, EntityAbs<UserGroup> node);
		
		/// <summary>
		/// Both level limits default to -1 when a caller omits them; how a negative limit is read
		/// is up to the implementing repository.
		/// </summary>
		public abstract EntityAbs<UserGroup> RepoLoadHierarchyRecurs(CallContext cntx, UserGroup entity, int uplev = -1, int lowlev = -1);
		
		#endregion
		
		#region query-methods
		
		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
		
		public abstract IEnumerable<UserGroup> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
		
		public abstract IEnumerable<UserGroup> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
		
		public abstract long RepoConstraintQueryCount(CallContext cntx, UserGroupSetConstraints constraints, SortToken queryptr);
		
		public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserGroupSetConstraints[] cnstSets, SortToken queryptr);
		
		public abstract IEnumerable<UserGroup> RepoConstraintQuery(CallContext cntx, UserGroupSetConstraints constraints, SortToken queryptr, int? maxcount = null);
		
		public abstract IEnumerable<UserGroup> RepoConstraintQueryAll(CallContext cntx, UserGroupSetConstraints constraints, SortToken queryptr, int? maxcount = null);
		
		/// <summary>
		/// Page-block and page-item queries take the previous page's last item, the same kind of
		/// lastItem value that GenSeqPredicates below turns into a filter expression.
		/// </summary>
		public abstract UserGroupPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserGroup prevlast, int? maxblocks = null);
		
		public abstract IEnumerable<UserGroup> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserGroup prevlast);
		
		#endregion
		
		#region query-ext-methods

		/// <summary>
		/// Turns a parsed query expression and a target set into a ready SortToken: it picks the
		/// sort chain, joins the filter tokens with the set's own filter, parses the result and
		/// primes the lead provider through InitQuery, so later GenQuery or RepoSqlQuery calls see
		/// the compiled filter.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr, UserGroupSet set)
		{
			SortToken sorter;
			List<SortToken> sortlist;
			// With no expression at all the query falls back to ordering by ID; GetSortOptions
			// puts exactly one ID token in its returned list, so SingleOrDefault finds it rather
			// than throwing.
			if (qexpr == null)
			{
				sortlist = GetSortOptions();
				sorter = sortlist.Where(d => d.Name == "ID").SingleOrDefault();
			}
			else
				BuildSorter(qexpr.OrderTks, out sorter);
			// BuildSorter returns null for an empty order-token list, so this second fallback also
			// covers an expression that has filter tokens but no order tokens.
			if (sorter == null)
				sorter = GetSortOptions().Where(d => d.Name == "ID").SingleOrDefault();
			
			// Fresh root node for this query; ParseBlock fills it in, and the identity check below
			// compares the parse result against this exact object.
			IExpressionNode filter = new UserGroupFilter();
			string filterExpr = "";
			// Filter tokens are joined with single spaces, so tokens "A", "==", "1" give the text
			// "A == 1".
			if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
			{
				foreach (QToken tk in qexpr.FilterTks)
					filterExpr += (filterExpr == "" ? "" : " ") + tk.TkName;
			}
			// A set-level filter is ANDed with the user filter, each side in parentheses: user
			// text F and set filter S become "( F ) && ( S )"; with no user text the set filter is
			// used alone.
			if (!string.IsNullOrEmpty(set.SetFilter))
			{
				if (String.IsNullOrEmpty(filterExpr))
					filterExpr = set.SetFilter;
				else
					filterExpr = "( " + filterExpr + " ) && ( " + set.SetFilter + " )";
			}
			
			// Parsing happens only when some filter text exists; otherwise the provider keeps
			// whatever filter state it already had and no InitQuery call is made.
			if (filterExpr != "")
			{
				IExpressionNode node = sorter.Provider.ParseBlock(filter, filterExpr);
				// A parse result other than the root filter object is treated as an error; on
				// success the provider is primed with the parsed root so its cached predicate
				// matches this filter.
				if (node != filter)
					throw new Exception("filter expression error");

				(sorter.Provider as QueryProvider).InitQuery(filter);
			}
				
			return sorter;
		}
		
		/// <summary>
		/// Builds a fresh catalogue of sort tokens on every call, so callers may change direction
		/// or selection flags on the returned tokens without touching any other caller's copy.
		/// Column tokens come first, then the three navigation tokens; BackTracking adds a token
		/// that returns to the current table.
		/// </summary>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			List<SortToken> sortlist = new List<SortToken>();
			List<SortToken> refKeys = new List<SortToken>();

			// This first ID token goes only into refKeys, never into the returned list, so the
			// list still holds a single ID entry while the navigation providers receive two ID key
			// tokens.
			SortToken sortkey = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false), 0);
			refKeys.Add(sortkey);
			
			// This second ID token is in both lists; its provider gets an empty key array, so it
			// adds no tie-breaker.
			sortkey = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false), 1);
			sortlist.Add(sortkey);
			refKeys.Add(sortkey);
			
			// Each column provider gets the key name "ID"; GenQuery uses it to append an ID
			// ordering after the main column, so equal column values still come out in a fixed
			// order.
			sortkey = new SortToken(new QueryFromGroupName(new string[] { "ID" }), new GroupNameSort(true, false, false), 2);
			sortlist.Add(sortkey);
			
			sortkey = new SortToken(new QueryFromGroupPassphrase(new string[] { "ID" }), new GroupPassphraseSort(true, false, false), 3);
			sortlist.Add(sortkey);
			
			sortkey = new SortToken(new QueryFromApplicationID(new string[] { "ID" }), new ApplicationIDSort(false, false, false), 4);
			sortlist.Add(sortkey);
			
			sortkey = new SortToken(new QueryFromGroupTypeID(new string[] { "ID" }), new GroupTypeIDSort(false, false, false), 5);
			sortlist.Add(sortkey);
			
			sortkey = new SortToken(new QueryFromParentID(new string[] { "ID" }), new ParentIDSort(true, false, false), 6);
			sortlist.Add(sortkey);
			
			// Navigation providers receive the two ID tokens themselves rather than names; their
			// GenQuery appends each one as a trailing sort key and passes their names to
			// GenSeqPredicates.
			sortlist.Add( new SortToken(new QueryFromApplication_Ref(refKeys.ToArray()), new Application_RefSort(false, false, false), 7) );
			sortlist.Add( new SortToken(new QueryFromUpperRef(refKeys.ToArray()), new UpperRefSort(true, false, false), 8) );
			sortlist.Add( new SortToken(new QueryFromUserGroupTypeRef(refKeys.ToArray()), new UserGroupTypeRefSort(false, false, false), 9) );
			
			// The current-table token is only added when asked for; the navigation sort nodes
			// request it when loading their options, so a chain that entered a related set can
			// come back to this one.
			if ( BackTracking )
				sortlist.Add(new SortToken(new CurrentTableQueryProvider(refKeys.ToArray()), new CurrTableSort(), 10));
			return sortlist;
		}

		/// <summary>
		/// Removes every comma token from the list in place, keeping the others in their order; for
		/// example "GroupName", ",", "ID" leaves "GroupName", "ID". The caller's list is changed,
		/// not a copy.
		/// </summary>
		private static void trimOrderExpr(List<QToken> l)
		{
			int count = l.Count;
			int i,j;
			// The loop runs once per original element, and j moves only when an element is kept,
			// so after a removal the next element, which slid into slot j, is still examined.
			for (i = 0, j = 0; i < count; i++)
			{
				if (l[j].TkName.Trim() == "," )
					l.RemoveAt(j);
				else j++;
			}
		}
		
		/// <summary>
		/// Public entry point that drops the flag telling whether the last token was a direction;
		/// it returns the tail of the chain and gives the first token through lead.
		/// </summary>
		public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
		{
			bool iscomb;
			return _buildSorter(sorters, out iscomb, out lead);
		}
		
		/// <summary>
		/// Walks the order tokens into a chain: the first must name a top-level option, each later
		/// name must be among the current token's ThenBys, and "asc" or "desc" (any case) set the
		/// direction of the latest token. For "GroupName", "ID", "desc", lead is the GroupName
		/// token and the result is its ID then-by with CurrDir set to Directions[1]. An unknown
		/// name throws "sort syntax error"; an empty list returns null with lead null.
		/// </summary>
		public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
		{
			SortToken sorter = null;
			List<SortToken> sortlist;
			lead = null;
			
			// Commas are separators only; removing them first means every remaining token is
			// either a name or a direction.
			trimOrderExpr(sorters);
			
			IsDir = false;
			for ( int i = 0; i < sorters.Count; i++ )
			{
				// Names are compared exactly, while directions are lowered before comparison, so
				// "ID" must match its case but "DESC" and "desc" are treated alike.
				if ( i == 0 ) {
					sortlist = GetSortOptions();
					sorter = sortlist.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
					if ( sorter == null )
						throw new Exception("sort syntax error");
					lead = sorter;
				}
				else
				{
					// A direction token changes only the latest token in the chain; several
					// directions in a row simply overwrite one another, and IsDir records that the
					// last token was a direction.
					if ( sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc" )
					{
						sorter.CurrDir = (sorters[i].TkName.ToLower() == "asc" ? sorter.Directions[0] :  sorter.Directions[1] );
						IsDir = true;
					}
					else 
					{
						// A name descends one level: the new sorter is the matching then-by of the
						// previous one, and IsDir is cleared because this token has no direction
						// yet.
						sorter = sorter.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
						if ( sorter == null )
							throw new Exception("sort syntax error");
						IsDir = false;
					}
				}
			}
			// Only the tail of the chain is marked as selected; earlier tokens keep whatever flag
			// they had.
			if ( sorter != null )
				sorter.IsNodeSelected = true;
			return sorter;
		}
		
		/// <summary>
		/// Completion helper for the order clause: rebuilds the chain from the tokens typed so far
		/// and returns what may come next. Column names, navigation names or the current-table
		/// entry are offered when a choice of member is open; only "asc" and "desc" are offered
		/// right after a plain column name.
		/// </summary>
		public static TokenOptions NextSorters(List<QToken> sorters)
		{
			SortToken sorter;
			SortToken lead;
			bool IsDir;
			sorter = _buildSorter(sorters, out IsDir, out lead);
			
			bool IsEntityAccess = false;
			
			IEnumerable<SortToken>  sortlist;
			// No tokens yet means the top-level catalogue is offered; CanBeClosed stays false
			// because there is no lead expression to close.
			if ( sorter == null )
				sortlist = GetSortOptions();
			else
			{
				sortlist = sorter.ThenBys;
				IsEntityAccess = sorter.IsEntityAccess;
			}
				
			List<QToken> l = new List<QToken>();
			TokenOptions r = new TokenOptions();
			r.Hint = "";
			r.CanBeClosed = false;
			r.Options = new List<QToken>();
			// After a direction or a navigation name another member may follow; after a plain
			// column name only a direction may, which the else branch handles.
			if ( (sorter == null || IsDir) || sorter.IsEntityAccess )
			{
				foreach (SortToken so in sortlist)
				{
					// Right after a navigation name the current-table entry from that navigation's
					// list is hidden, so the first step inside a related set must name one of its
					// members.
					if (IsEntityAccess && so.Node is CurrTableSortBase)
						continue;
					QToken t = new QToken();
					t.TkName = so.Name;
					// The current-table entry is labelled "this" for display; every other option
					// shows its own DisplayLabel.
					if ( so.Node is CurrTableSortBase )
						t.DisplayAs = "this";
					else t.DisplayAs = so.DisplayLabel;
					t.IsEntityAccess = so.IsEntityAccess;
					r.Options.Add(t);
				}
				// Once a chain exists its sort expression is reported and the clause may be closed
				// here, since every name already read has a usable default direction.
				if ( lead != null ) 
				{
					r.CurrentExpr = lead.SortExprCode;
					r.CanBeClosed = true;
				}
			}
			else
			{
				// Both direction options are flagged IsExternal, and their display text comes from
				// the localized resources.
				QToken t = new QToken();
				t.TkName = "asc";
				t.DisplayAs = Resources.StringResources.Ascending;
				t.IsExternal = true;
				r.Options.Add(t);
				t = new QToken();
				t.TkName = "desc";
				t.DisplayAs = Resources.StringResources.Descending;
				t.IsExternal = true;
				r.Options.Add(t);
			}

			return r;
		}
		
		/// <summary>
		/// Completion helper for the filter clause: it parses the filter tokens typed so far under
		/// the provider chosen by the order tokens, then matches the partial token tkstr to list
		/// the candidates and a hint. It reports whether the expression may be closed and, if so,
		/// the generated filter code. It offers a ")" when an open group encloses the current
		/// position.
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
		{
			SortToken sorter;
			BuildSorter(qexpr.OrderTks, out sorter);
			
			UserGroupFilter filter = new UserGroupFilter();

			string filterExpr = "";
			QToken lastTk = null;
			// lastTk ends as the final filter token, or null for an empty list; the
			// closing-parenthesis offer below depends on it.
			foreach (QToken tk in qexpr.FilterTks)
			{
				filterExpr += (filterExpr == "" ? "" : " ") + tk.TkName;
				lastTk = tk;
			}
			
			// Parsing runs against a fresh UserGroupFilter root, so no state from earlier
			// completions is reused.
			IExpressionNode node = sorter.Provider.ParseBlock(filter, filterExpr);
			string hint;
			List<TextToken> l;
			// A null parse result or a failed match of the partial token aborts with "syntax
			// error"; leading blanks of the partial token are ignored.
			if ( node == null || node.MatchOps(0, tkstr.TrimStart(), out l, out hint) == false)
				throw new Exception("syntax error");
			
			TokenOptions r = new TokenOptions();
			r.Hint = hint;
			// Closing is allowed only when parsing returned to the root filter and that root
			// reports itself completed.
			r.CanBeClosed = (node == filter) && (node as FilterExpr != null && (node as FilterExpr).IsCompleted);
			// A closable, non-empty filter is compiled with refresh set, so the cached predicate
			// for this node is rebuilt and FilterExprCode reflects the current text.
			if ( r.CanBeClosed && qexpr.FilterTks.Count > 0)
			{
				QueryProvider provider = sorter.Provider as QueryProvider;
				provider.InitQuery(node, true);
				r.CurrentExpr = provider.FilterExprCode;
			}
			r.Options = new List<QToken>();
			// Each candidate text token becomes a QToken whose kind is the token's TokenType name
			// and whose name and display text are both the token text.
			foreach (TextToken t in l)
			{
				QToken q = new QToken { TkType=t.TokenType.ToString(), TkName=t.Token_, DisplayAs=t.Token_ };
				r.Options.Add(q);	
			}
			
			// With no candidates the client is only told whether the next value needs quotes,
			// which holds when the hint is the string-value hint.
			if ( r.Options.Count == 0 )
				r.QuoteVal = hint == Resources.StringResources.StrValHint; 
			else if ( node as FilterExpr != null && lastTk != null && lastTk.TkName != "(" )
			{
				// Climbs from the parsed node through Parent_ until it meets a FilterExpr marked
				// IsGroup, and then offers ")" once; it is never offered right after "(", where a
				// group would be empty.
				IExpressionNode c = node;
				while ( c != null )
				{
					if ( c as FilterExpr != null && (c as FilterExpr).IsGroup )
					{
						r.Options.Add(new QToken { TkType=TextToken.Kind.EndGroup.ToString(), TkName=")", DisplayAs=")" });
						break;
					}
					c = c.Parent_;
				}
			}	
	
			return r;
		}
		
		#endregion
		
		#region query-node-methods
		
		/// <summary>
		/// Base for the user-group providers; both set identifiers name the user-group set, and the
		/// navigation providers override them where the chain points at another set.
		/// </summary>
		public abstract class QueryProviderBase : QueryGenerator
		{
			#region Properties
			public override string SetTypeID { get { return "UserGroupSetDS"; } }
			public override string ParentSetTypeID { get { return "UserGroupSetDS"; } }
			#endregion
		}
		
		/// <summary>
		/// Provider behind the current-table sort token: it has no parser of its own and, for
		/// node-based property requests, hands the request to the node that follows, adding one to
		/// steps for its own hop.
		/// </summary>
		public class CurrentTableQueryProvider : QueryGenerator
		{
			#region Properties
			public override string SetTypeID { get { return "UserGroupSetDS"; } }
			public override string ParentSetTypeID { get { return "UserGroupSetDS"; } }
			#endregion

			/// <summary>
			/// Returns null, so this provider cannot parse filter text itself.
			/// </summary>
			public override IExpressionNode CreateParser() { return null; }
			
			private SortToken[]  _keys = null;

			public CurrentTableQueryProvider(SortToken[] keys)
			{
				_keys = keys;
			}
			
			/// <summary>
			/// The copy shares the same key array and carries over the parameter expression p.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				return new CurrentTableQueryProvider(_keys) { p = p };
			}
			
			#region Entity-Property-Access-If-Clause Methods

			/// <summary>
			/// Name-based requests succeed with empty text and count one step, so the current-table
			/// hop contributes no member path of its own.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				suc = true;
				expr = true;
				steps++;
				return "";
			}

			/// <summary>
			/// Delegates to the provider of the next node in the chain, which produces the actual
			/// member path; steps counts this hop before the call.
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

			#endregion
		}
		
		/// <summary>
		/// Base of the user-group providers that turn a sort chain plus filters into a query.
		/// Instances keep the current filter in both expression and compiled form; the static
		/// caches are shared by all providers of this family and guarded by _predicatesLock.
		/// </summary>
		public abstract class QueryProvider : UserGroupRepoBase.QueryProviderBase
		{
			#region local-properties
			
			/// <summary>
			/// Sequence GenQuery orders and filters; when it is an IQueryable, the query stays
			/// composable as expression trees, otherwise compiled delegates are used.
			/// </summary>
			public IEnumerable<UserGroup> Source { get; set; }
			
			#endregion
			
			#region abstract-methods
			
			/// <summary>
			/// Implementations return the ordered and filtered sequence and report failure through
			/// suc, returning null when any step fails.
			/// </summary>
			public abstract IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc);
			
			#endregion
			
			#region Members
			
			/// <summary>
			/// Column providers receive key names in _keys, navigation providers receive key tokens
			/// in _skeys; RepoSqlQuery derives _keys from _skeys when only the tokens are set.
			/// </summary>
			protected string[] _keys = null;
			protected SortToken[] _skeys = null;
			
			private static IExpressionNode _nullExprKey= new UserGroupFilter();
			
			// guards the shared filter caches and the built-in filter
			private static readonly object _predicatesLock = new object();
			
			// lambda expression parameter free variable
			protected ParameterExpression curr_lambda_para = null;
			
			// current query filter
			protected IExpressionNode LocalFilterExpr = null;
			
			// dictionary of common filters, keyed by expression nodes
			protected static Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates = new Dictionary<IExpressionNode, System.Collections.ArrayList> ();
			
			// dictionary of common filters, keyed by item keys
			protected static Dictionary<string, System.Collections.ArrayList> SeqFilters = new Dictionary<string, System.Collections.ArrayList> ();
			
			// Globonal default filter expression node
			public IExpressionNode CurrFilterExpr = null;
			
			/// <summary>
			/// Global filter, shared by all providers of this family, that InitGlobalFilter builds
			/// and that InitQuery combines into each provider's filter.
			/// </summary>
			public IExpressionNode BuildinFilterExpr = null;
			protected static Expression<Func<UserGroup, bool>> BuildinFilter = null;
			protected static Func<UserGroup, bool> BuildinFilter0 = null;
			
			/// <summary>
			/// Current filter of this instance, set by InitQuery; GenQuery takes the lambda's
			/// parameter from it so every predicate it combines uses the same parameter object.
			/// </summary>
			protected Expression<Func<UserGroup, bool>> _currFilter = null;
			protected Func<UserGroup, bool> _currFilter0 = null;
			
			// query filter generation code for last filter
			public string FilterExprCode = "";
			
			#endregion
			
			#region Methods

			/// <summary>
			/// Providers are created with no state; keys are set by the subclass constructors and
			/// filters by InitQuery.
			/// </summary>
			public QueryProvider()
			{
			}
			
			public bool IsMainList { get { return true; } }
			
			/// <summary>
			/// Filter parsing for user-group providers starts from a new UserGroupFilter root each
			/// time.
			/// </summary>
			public override IExpressionNode CreateParser() { return new UserGroupFilter(); }
			
			/// <summary>
			/// Builds the filter that selects items after lastItem in key order, used for paging.
			/// With no lastItem it returns null with suc true and no predicate. Otherwise it asks
			/// GetSeqFilterExpression for the filter text, parses it, and compiles a lambda over
			/// parameter d with lastItem embedded as a constant. The result goes into a one-entry
			/// static cache.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserGroup lastItem, string[] Keys, ParameterExpression d, out Expression<Func<UserGroup, bool>>pred, out Func<UserGroup, bool> pred0, out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;
				IExpressionNode r = null;
				
				if ( lastItem != null )
				{
					// Filter text comes from the keys; if it cannot be built, the method stops
					// with suc false and no predicate.
					string filterExpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
					if (!suc)
						return null;
				
					// Cache key combines the item ID with the filter text: ID "g1" and text E give
					// "g1_(E)".
					string filterKey = lastItem.ID + "_(" + filterExpr + ")";
					System.Collections.ArrayList pa = null;
					lock (_predicatesLock)
					{
					// A cached entry is reused only if it was built over the same
					// ParameterExpression object as d, since a body bound to another parameter
					// cannot be placed in a lambda over d.
					if ( SeqFilters.TryGetValue(filterKey, out pa) == false || pa[2] as ParameterExpression != d)
					{
						// Parsing must return the root node itself; any other result ends with suc
						// false and no predicate.
						IExpressionNode filter = CreateParser();
						IExpressionNode node = ParseBlock(filter, filterExpr);
						if ( node != null && node == filter)
						{
							// lastItem is embedded as a constant, so the predicate compares each
							// candidate with that fixed item.
							ConstantExpression v = Expression.Constant(lastItem);
							string exprcode;
							Expression body = node.Output(d, v, false, out exprcode);
							pred = Expression.Lambda<Func<UserGroup, bool>>(body, new ParameterExpression[] {d});
							pred0 = pred.Compile();
							
							// Entry layout: slot 0 lambda, 1 compiled delegate, 2 parameter, 3
							// parsed root. The dictionary is cleared before a new key is added, so
							// it never holds more than one entry.
							if (pa == null)
							{
								pa = new System.Collections.ArrayList();
								pa.Add(pred);
								pa.Add(pred0);
								pa.Add(d);
								pa.Add(filter);
								SeqFilters.Clear();
								SeqFilters.Add(filterKey, pa);
							}
							else
							{
								// The key was found but its parameter differed, so the existing
								// entry is rebuilt in place for the new parameter.
								pa[0] = pred;
								pa[1] = pred0;
								pa[2] = d;
								pa[3] = filter;
							}
							r = filter;
						}
						else
							suc = false;
					}
					else
					{
						// Cache hit: the stored lambda, delegate and parsed root are returned
						// without parsing again.
						pred = pa[0] as Expression<Func<UserGroup, bool>>;
						pred0 = pa[1] as Func<UserGroup, bool>;
						r = pa[3] as IExpressionNode;
					}
					}
				}
				return r;
			}
			
			#region Entity-Property-Access-If-Clause Methods

			/// <summary>
			/// Produces source text that reads a named member of the paging item, such as
			/// "lastItem.GroupName" with an empty Path or "lastItem.UpperRef.GroupName" with Path
			/// "UpperRef.". For the nullable members a null value yields the text "null" with expr
			/// false. An unknown name gives suc false and empty text.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				// The item is located by walking the whole Path from the given object.
				UserGroup d = GetItem(item, false);
				switch (Name)
				{
					case "ID":
						term = true;
						return "lastItem." + Path + "ID";
					case "GroupDescription":
						term = true;
						if (d.GroupDescription == null) { expr = false; return "null";}
						return "lastItem." + Path + "GroupDescription";
					case "GroupName":
						term = true;
						if (d.GroupName == null) { expr = false; return "null";}
						return "lastItem." + Path + "GroupName";
					case "GroupPassphrase":
						term = true;
						if (d.GroupPassphrase == null) { expr = false; return "null";}
						return "lastItem." + Path + "GroupPassphrase";
					case "ApplicationID":
						term = true;
						return "lastItem." + Path + "ApplicationID";
					case "GroupTypeID":
						term = true;
						return "lastItem." + Path + "GroupTypeID";
					case "ParentID":
						term = true;
						if (d.ParentID == null) { expr = false; return "null";}
						return "lastItem." + Path + "ParentID";
				}
				suc = false;
				return "";
			}

			/// <summary>
			/// Node-based form with the "lastItem." prefix switched on.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
			}
			
			/// <summary>
			/// Node-based form of the member-path builder. Column nodes give the member path,
			/// prefixed with "lastItem." when Prefix is set. Navigation nodes point the next
			/// provider's Path one member deeper, load a missing reference through the repository,
			/// then let the next node finish the path. Each navigation hop adds one to steps.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				// When the previous node was a navigation, the caller already passes the object at
				// that level, so only the last segment of Path is read.
				UserGroup d = GetItem(item, (Node.PrevBy != null && Node.PrevBy.IsEntityAccess));
				switch (Node.Name)
				{
					case "ID":
						term = true;
						if ( Prefix )
							return "lastItem." + Path + "ID";
						return Path + "ID";
					case "GroupDescription":
						term = true;
						if (d.GroupDescription == null) { expr = false; return "null";}
						if ( Prefix )
							return "lastItem." + Path + "GroupDescription";
						return Path + "GroupDescription";
					case "GroupName":
						term = true;
						if (d.GroupName == null) { expr = false; return "null";}
						if ( Prefix )
							return "lastItem." + Path + "GroupName";
						return Path + "GroupName";
					case "GroupPassphrase":
						term = true;
						if (d.GroupPassphrase == null) { expr = false; return "null";}
						if ( Prefix )
							return "lastItem." + Path + "GroupPassphrase";
						return Path + "GroupPassphrase";
					case "ApplicationID":
						term = true;
						if ( Prefix )
							return "lastItem." + Path + "ApplicationID";
						return Path + "ApplicationID";
					case "GroupTypeID":
						term = true;
						if ( Prefix )
							return "lastItem." + Path + "GroupTypeID";
						return Path + "GroupTypeID";
					case "ParentID":
						term = true;
						if (d.ParentID == null) { expr = false; return "null";}
						if ( Prefix )
							return "lastItem." + Path + "ParentID";
						return Path + "ParentID";
					// A navigation must have a following node, otherwise there is no member to end
					// the path on and suc is false.
					case "Application_Ref":
						if (Node.CurrThenBy == null) { suc = false; return null;}
						steps++;
						string FullPath;
						string oldpath = Node.CurrThenBy.Provider.Path;
						// Setting the next provider's Path makes its result read through this
						// member: Path "" becomes "Application_Ref.".
						Node.CurrThenBy.Provider.Path = Path + "Application_Ref.";
						UserGroup obj = d;
						// A missing reference is loaded only when a call context is available,
						// through a repository made from the context's database context, and it is
						// stored on the item for later reads.
						if (cntx != null && obj.Application_Ref == null)
						{
							UserGroupRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
							obj.Application_Ref = repo.LoadUpperApplication_Ref(cntx, obj);
						}
						// The next provider is always called without a prefix; "lastItem." is
						// added here only when its result is a member path rather than the literal
						// "null".
						if ( Prefix )
						{
							string pth = Node.CurrThenBy.Provider.GetEntityProperty(cntx, d, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
							if ( expr )
								FullPath = "lastItem." + pth;
							else FullPath = pth;
						}
						else
							FullPath = Node.CurrThenBy.Provider.GetEntityProperty(cntx, d, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
						if (!suc)
							return null;
						return FullPath;
					// Same steps as Application_Ref, but the parent group is loaded only when
					// ParentID is set, and a group with no parent yields "null" with term and expr
					// false instead of following the chain.
					case "UpperRef":
						if (Node.CurrThenBy == null) { suc = false; return null;}
						steps++;
						oldpath = Node.CurrThenBy.Provider.Path;
						Node.CurrThenBy.Provider.Path = Path + "UpperRef.";
						obj = d;
						if (cntx != null && obj.ParentID != null && obj.UpperRef == null)
						{
							UserGroupRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
							obj.UpperRef = repo.LoadUpperUpperRef(cntx, obj);
						}
						// A root group has no UpperRef, so the path ends here as the literal
						// "null".
						if (obj.UpperRef == null)
						{
							term = false;
							expr = false;
							FullPath = "null";
						}
						else
						{
							if ( Prefix )
							{
								string pth = Node.CurrThenBy.Provider.GetEntityProperty(cntx, d, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
								if ( expr )
									FullPath = "lastItem." + pth;
								else FullPath = pth;
							}
							else
								FullPath = Node.CurrThenBy.Provider.GetEntityProperty(cntx, d, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
						}
						if (!suc)
							return null;
						return FullPath;
					// Same steps as Application_Ref, but the reference followed is the group's
					// type.
					case "UserGroupTypeRef":
						if (Node.CurrThenBy == null) { suc = false; return null;}
						steps++;
						oldpath = Node.CurrThenBy.Provider.Path;
						Node.CurrThenBy.Provider.Path = Path + "UserGroupTypeRef.";
						obj = d;
						if (cntx != null && obj.UserGroupTypeRef == null)
						{
							UserGroupRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
							obj.UserGroupTypeRef = repo.LoadUpperUserGroupTypeRef(cntx, obj);
						}
						if ( Prefix )
						{
							string pth = Node.CurrThenBy.Provider.GetEntityProperty(cntx, d, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
							if ( expr )
								FullPath = "lastItem." + pth;
							else FullPath = pth;
						}
						else
							FullPath = Node.CurrThenBy.Provider.GetEntityProperty(cntx, d, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
						if (!suc)
							return null;
						return FullPath;
				}
				suc = false;
				return "";
			}
			#endregion
			
			/// <summary>
			/// Finds the object a path-based provider works on. With an empty Path the item itself
			/// is used. With Path "UpperRef.Application_Ref." and last set, only the
			/// Application_Ref property of item is read; otherwise UpperRef is read from item and
			/// then Application_Ref from that. Properties are read by reflection.
			/// </summary>
			protected UserGroup GetItem(object item, bool last)
			{
				if (this.Path.Trim() == "")
					return item as UserGroup;
				
				// The trailing dot is dropped before splitting, so no empty final segment is
				// produced.
				string[] Path = this.Path.TrimEnd('.').Split('.');
				object obj = item;
				if (last)
				{
					PropertyInfo prop = obj.GetType().GetProperty(Path[Path.Length - 1]);
					obj = prop.GetValue(obj, null);
				}
				else
				{
					for (int i = 0; i < Path.Length; i++)
					{
						PropertyInfo prop = obj.GetType().GetProperty(Path[i]);
						obj = prop.GetValue(obj, null);
					}
				}
				
				return obj as UserGroup;
			}
			
			/// <summary>
			/// Same as InitQuery with refresh off, so a cached filter for this node is reused if
			/// one exists.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr)
			{
				InitQuery(pexpr, false);
			}

			/// <summary>
			/// Installs a filter on this provider: records the node, then loads or builds the
			/// lambda, its compiled delegate and FilterExprCode from the static cache keyed by the
			/// node. refresh forces a rebuild that replaces the cached entry. Must run before
			/// GenQuery or RepoSqlQuery so those see the intended filter.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				LocalFilterExpr = pexpr;

				IExpressionNode key = (pexpr != null ? pexpr : _nullExprKey);
				System.Collections.ArrayList pa = null;
				lock (_predicatesLock)
				{
				// The whole lookup-or-build runs under the lock, so the static dictionary and the
				// global filter it reads are not changed midway by another thread.
				if ( refresh || Predicates.TryGetValue(key, out pa) == false)
				{
					pa = new System.Collections.ArrayList ();
					
					Expression<Func<UserGroup, bool>> lt_expr = null;
					if ( pexpr != null )
					{
						// When a global filter exists, the local body is built over the global
						// filter's own parameter; combining bodies built over different parameter
						// objects would leave one of them unbound in the final lambda.
						ParameterExpression lt_param = BuildinFilter == null ? Expression.Parameter (typeof(UserGroup), "d") : BuildinFilter.Parameters[0];
						Expression lt_body = pexpr.Output(lt_param, out FilterExprCode);
						lt_expr = Expression.Lambda<Func<UserGroup, bool>>(lt_body, new ParameterExpression [] { lt_param });
					}
					else lt_expr = null;
					
					// Without a global filter the local lambda is used as is, and a null filter
					// leaves both the lambda and the delegate null.
					if ( BuildinFilter == null )
					{
						_currFilter = lt_expr;
						if ( _currFilter != null )
							_currFilter0 = _currFilter.Compile();
						else _currFilter0 = null;
					}
					else
					{
						if ( lt_expr != null )
						{
							// Global and local filters are combined as (!d.IsRecorded || global)
							// && local: an item with IsRecorded false passes the global part
							// regardless, so only the local filter decides for it.
							ParameterExpression lt_param = BuildinFilter.Parameters[0];
							UnaryExpression lt_body1 = Expression.Not(Expression.PropertyOrField(lt_param, "IsRecorded"));
							BinaryExpression lt_body2 = Expression.OrElse(lt_body1, BuildinFilter.Body);
							BinaryExpression lt_body3 = Expression.AndAlso(lt_body2, lt_expr.Body);
							_currFilter = Expression.Lambda<Func<UserGroup,bool>> (lt_body3, new ParameterExpression [] { lt_param });
							_currFilter0 = _currFilter.Compile ();
						}
						else
						{
							// With only the global filter the result is (!d.IsRecorded || global).
							ParameterExpression lt_param = BuildinFilter.Parameters[0];
							UnaryExpression lt_body1 = Expression.Not(Expression.PropertyOrField(lt_param, "IsRecorded"));
							BinaryExpression lt_body2 = Expression.OrElse(lt_body1, BuildinFilter.Body);
							_currFilter = Expression.Lambda<Func<UserGroup,bool>> (lt_body2, new ParameterExpression [] { lt_param });
							_currFilter0 = _currFilter.Compile ();
						}
						
					}
					
					// Entry layout: slot 0 lambda, 1 FilterExprCode, 2 compiled delegate; the
					// cache-hit branch below reads the same slots.
					pa.Add(_currFilter);
					pa.Add(FilterExprCode);
					pa.Add(_currFilter0);
					// Without refresh this point is reached only when the key was missing, so Add
					// is used; with refresh an existing entry is replaced instead.
					if ( !refresh || !Predicates.ContainsKey(key))
						Predicates.Add(key, pa);
					else
						Predicates[key] = pa;
				}
				else
				{
					// Cache hit: the provider takes the stored forms, including FilterExprCode,
					// without compiling again.
					_currFilter = pa[0] as Expression<Func<UserGroup, bool>>;
					FilterExprCode = pa[1] as string;
					_currFilter0 = pa[2] as Func<UserGroup, bool>;
				}
				}
				// CurrFilterExpr is set only after the lambda is ready; RepoSqlQuery reads it to
				// add the filter to the SQL text.
				CurrFilterExpr = pexpr;
			}

			/// <summary>
			/// Sets or extends the global filter shared by every provider of this family and
			/// returns the code text for the expression given. A null expression removes the global
			/// filter. Each non-null call ANDs onto what is already there: calls with A and then B
			/// leave A &amp;&amp; B.
			/// </summary>
			public static string InitGlobalFilter(IExpressionNode pexpr)
			{
				lock (_predicatesLock)
				{
				// Clearing the cache matters because every cached entry has the old global filter
				// built into its lambda.
				if (pexpr == null)
				{
					Predicates.Clear();
					BuildinFilter = null;
					BuildinFilter0 = null;
					return "";
				}
				
				// The per-filter cache is emptied whenever the global filter changes, so the next
				// InitQuery rebuilds against the new global filter.
				if ( Predicates != null )
					Predicates.Clear();	
				string exprCode;

				if (BuildinFilter == null)
				{
					ParameterExpression param = Expression.Parameter(typeof(UserGroup), "d");
					Expression body = pexpr.Output(param, true, out exprCode);
					BuildinFilter = Expression.Lambda<Func<UserGroup, bool>>(body, new ParameterExpression [] { param });
					BuildinFilter0 = BuildinFilter.Compile ();
				}
				else
				{
					// The new part is built over the existing parameter so the combined body has a
					// single bound parameter.
					ParameterExpression param = BuildinFilter.Parameters[0];
					Expression body = pexpr.Output(param, true, out exprCode);
					BinaryExpression newbody = Expression.AndAlso(BuildinFilter.Body, body);
					BuildinFilter = Expression.Lambda<Func<UserGroup, bool>>(newbody, new ParameterExpression [] { param });
					BuildinFilter0 = BuildinFilter.Compile ();
				}
				return exprCode;
				}
			}
			
			/// <summary>
			/// Removes one cached filter entry under the shared lock; a later InitQuery for that
			/// node builds it again.
			/// </summary>
			public void RemoveFilter(IExpressionNode key)
			{
				lock (_predicatesLock)
					Predicates.Remove ( key );
			}
			
			#region ToSql Methods
			
			/// <summary>
			/// SQL counterpart of GenQuery: writes the ORDER BY columns for the sort chain and its
			/// tie-break keys, then the WHERE text for the paging filter, the current filter and
			/// the context's scope filter. Joins needed by any part are collected into one shared
			/// tree returned through joins. Fails with suc false and returns null when the paging
			/// filter cannot be built.
			/// </summary>
			public SqlQueryExpr RepoSqlQuery(CallContext cntx, UserGroupRepoBase repo, IRepoSpecs rspecs, UserGroup lastItem, out bool suc, out SetRefTree joins)
			{
				 // legecy methods support
				if ( _keys == null && _skeys != null)
				{
					// The names are stored in _keys, so the conversion happens only once for each
					// provider.
					List<string> l = new List<string>();
					foreach (SortToken tk in _skeys)
						l.Add(tk.Name);
					_keys = l.ToArray();	
				}
				
				suc = true;
				SqlQueryExpr sqlexpr = new SqlQueryExpr();
				joins = new SetRefTree();
				// The chain writes its own ORDER BY columns first; the tie-break keys below are
				// appended after them.
				Sorter.ToSql(cntx, rspecs, sqlexpr, joins);
				if ( _keys != null && _keys.Length > 0)
				{
					// Tie-break keys are looked up among the sorter's then-bys by name; a key
					// already on the chain's forward path is not added twice.
					IEnumerable<SortToken>  sortlist = Sorter.ThenBys.Where(d => _keys.Contains(d.Name) );
					SortToken[] fPath = Sorter.ForwardPath;
					foreach (SortToken tk in sortlist)
					{
						// Keys reached through a navigation are skipped, since they do not name a
						// column of the base table.
						if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (SortToken f in fPath)
						{
							if (f.Name == tk.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							// A tie-breaker follows the main direction, so a descending GroupName
							// sort also orders ID descending.
							tk.CurrDir = Sorter.CurrDir;
							tk.ToSql(cntx, rspecs, sqlexpr, joins);
						}
					}
				}
				
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				ParameterExpression param;
				// The paging predicate must use the same parameter as the current filter; without
				// a filter one parameter is made and kept for later calls.
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				
				// Here only the parsed node matters; the lambda outputs are not used for SQL.
				IExpressionNode seqexpr = GenSeqPredicates(cntx, lastItem, _keys, param, out pred, out pred0, out suc);
				
				if (!suc)
					return null;
				
				// With a paging filter S, current filter F and scope C the WHERE text becomes "( S
				// ) And ( F ) And ( C )"; without F it is "( S ) And ( C )".
				if (seqexpr != null)
				{
					string exprCode;
					seqexpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out exprCode);
					
					if ( CurrFilterExpr != null )
					{
						// The current filter is written into a separate expression so its text can
						// be wrapped, while its joins still go into the shared tree.
						SqlQueryExpr buildinexpr = new SqlQueryExpr();
						CurrFilterExpr.ToSql(cntx, rspecs, buildinexpr, joins, lastItem, false, out exprCode);
						sqlexpr.FilterExpr.Insert(0, "( ");
						sqlexpr.FilterExpr.Append(" ) And ( " + buildinexpr.FilterExpr + " )");
					}
					
					// The scope filter comes from the call context for the "UserGroup" set and is
					// used only when it is an expression node.
					var scope = cntx.ContextFilterExpr("UserGroup");
					if ( scope != null && scope as IExpressionNode != null )
					{
						IExpressionNode ctxscope = scope as IExpressionNode;
						SqlQueryExpr buildinexpr = new SqlQueryExpr();
						ctxscope.ToSql(cntx, rspecs, buildinexpr, joins, lastItem, false, out exprCode);
						if ( CurrFilterExpr != null )
							sqlexpr.FilterExpr.Append(" And ( " + buildinexpr.FilterExpr + " )");
						else
						{
							sqlexpr.FilterExpr.Insert(0, "( ");
							sqlexpr.FilterExpr.Append(" ) And ( " + buildinexpr.FilterExpr + " )");
						}
					}
				}
				else if ( CurrFilterExpr != null )
				{
					// No paging filter: the current filter is written directly, and a scope C
					// turns the text F into "( F ) And ( C )".
					string exprCode;
					CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out exprCode);
					
					var ctx = cntx.ContextFilterExpr("UserGroup");
					if ( ctx != null && ctx as IExpressionNode != null )
					{
						IExpressionNode ctxscope = ctx as IExpressionNode;
						SqlQueryExpr buildinexpr = new SqlQueryExpr();
						ctxscope.ToSql(cntx, rspecs, buildinexpr, joins, lastItem, false, out exprCode);
						sqlexpr.FilterExpr.Insert(0, "( ");
						sqlexpr.FilterExpr.Append(" ) And ( " + buildinexpr.FilterExpr + " )");
					}
				}
				else
				{
					// Only the context scope applies, and its text is written directly as the
					// WHERE text.
					var ctx = cntx.ContextFilterExpr("UserGroup");
					if ( ctx != null && ctx as IExpressionNode != null )
					{
						IExpressionNode ctxscope = ctx as IExpressionNode;
						string exprCode;
						ctxscope.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out exprCode);
					}
				}
				
				return sqlexpr;
			}
			
			#endregion

			#endregion

		}
		
		/// <summary>
		/// Provider whose main ordering is the group ID; it is built with an empty key array, so no
		/// tie-breaker follows the ID.
		/// </summary>
		public class QueryFromID : QueryProvider
		{
			#region Constructors

			public QueryFromID(string[] keys)
			{
				_keys = keys;
			}
			
			/// <summary>
			/// The copy shares the key array and carries over the parameter expression p.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromID(_keys) { p = p, _keys = _keys };
			}

			#endregion
			
			#region query-wrapper-methods

			/// <summary>
			/// Builds the query in four steps: order by ID in the sorter's direction, apply the
			/// chosen then-by chain, append any tie-break keys not already on the chain, then
			/// filter by the paging predicate ANDed with the current filter. Returns null with suc
			/// false when any step fails.
			/// </summary>
			public override IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc)
			{
				suc = true;
				
				// sorting query base on index sorting keys
				IEnumerable<UserGroup> s;
				if (Sorter.Ascending)
				{
					// An IQueryable source is ordered with an expression lambda, so the query can
					// still be translated; any other source is ordered in memory.
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderBy(d => d.ID);
					else
						s = Source.OrderBy(d => d.ID);
				}
				else
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderByDescending(d => d.ID);
					else
						s = Source.OrderByDescending(d => d.ID);
				}
				// CurrThenBy is the rest of the chain after the lead token; its nodes add ThenBy
				// keys to the ordering made above.
				if ( Sorter.CurrThenBy != null )
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref s, out suc);
					if (!suc)
						return null;
				}
				
				// sort other index keys
				if ( _keys != null && _keys.Length > 0)
				{
					// Only then-bys named in the key list are considered, and those already on the
					// chain's forward path are skipped, so a key the user typed is not sorted on
					// twice.
					IEnumerable<SortToken>  sortlist = Sorter.ThenBys.Where(d => _keys.Contains(d.Name) );
					SortToken[] fPath = Sorter.ForwardPath;
					foreach (SortToken tk in sortlist)
					{
						if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (SortToken f in fPath)
						{
							if (f.Name == tk.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							// The tie-breaker follows the main direction, both in its token and in
							// the Append call.
							tk.CurrDir = Sorter.CurrDir;
							SortNode node;
							tk.Node.Append(ref s, Sorter.Ascending, out node, out suc);
							if (!suc)
								return null;
						}
					}
				}

				// genterate query filter predicate
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				Func<UserGroup, bool> _curr_pred0 = null;
				ParameterExpression param;
				// The paging predicate must be built over the current filter's parameter so the
				// two bodies can be joined in one lambda below.
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				// The predicate outputs are kept; the returned node is not needed here.
				GenSeqPredicates(cntx, lastItem, _keys, param, out pred, out pred0, out suc);
				if (!suc)
					return null;
				
				// When both exist, the paging and current filters are joined with AndAlso. The
				// delegate form calls both delegates and reads _currFilter0 when each item is
				// tested, not when the delegate is made.
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<UserGroup, bool>>( Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] {param});
						_curr_pred0 = pred0;
						pred0 = d => _curr_pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// apply query filter predicate
				if ( pred != null )
				{
					// A queryable sequence gets the expression form; otherwise the compiled
					// delegate is used, and the lambda is compiled only if no delegate is at hand.
					if ( s as IQueryable<UserGroup> != null )
						s = s.AsQueryable().Where(pred);
					else
						s = s.Where(pred0 != null ? pred0 : pred.Compile());
				}
				// query result
				return s;
			}
			
			#endregion
		}
				
		/// <summary>
		/// Provider ordered by GroupName with ID as its tie-break key; its GenQuery follows the
		/// same four steps as QueryFromID.
		/// </summary>
		public class QueryFromGroupName : QueryProvider
		{
			#region Constructors

			public QueryFromGroupName(string[] keys)
			{
				_keys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromGroupName(_keys) { p = p, _keys = _keys };
			}

			#endregion
			
			#region query-wrapper-methods

			/// <summary>
			/// Same steps as QueryFromID.GenQuery with GroupName as the main key; since GroupName
			/// can repeat, the ID tie-breaker fixes the order of groups with equal names.
			/// </summary>
			public override IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc)
			{
				suc = true;
				
				// sorting query base on index sorting keys
				IEnumerable<UserGroup> s;
				if (Sorter.Ascending)
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderBy(d => d.GroupName);
					else
						s = Source.OrderBy(d => d.GroupName);
				}
				else
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderByDescending(d => d.GroupName);
					else
						s = Source.OrderByDescending(d => d.GroupName);
				}
				if ( Sorter.CurrThenBy != null )
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref s, out suc);
					if (!suc)
						return null;
				}
				
				// sort other index keys
				if ( _keys != null && _keys.Length > 0)
				{
					// With keys {"ID"} and the order "GroupName desc", the ID then-by is appended
					// descending; with the order "GroupName ID" it is already on the path and
					// skipped.
					IEnumerable<SortToken>  sortlist = Sorter.ThenBys.Where(d => _keys.Contains(d.Name) );
					SortToken[] fPath = Sorter.ForwardPath;
					foreach (SortToken tk in sortlist)
					{
						if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (SortToken f in fPath)
						{
							if (f.Name == tk.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							tk.CurrDir = Sorter.CurrDir;
							SortNode node;
							tk.Node.Append(ref s, Sorter.Ascending, out node, out suc);
							if (!suc)
								return null;
						}
					}
				}

				// genterate query filter predicate
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				Func<UserGroup, bool> _curr_pred0 = null;
				ParameterExpression param;
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, param, out pred, out pred0, out suc);
				if (!suc)
					return null;
				
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<UserGroup, bool>>( Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] {param});
						_curr_pred0 = pred0;
						pred0 = d => _curr_pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// apply query filter predicate
				if ( pred != null )
				{
					if ( s as IQueryable<UserGroup> != null )
						s = s.AsQueryable().Where(pred);
					else
						s = s.Where(pred0 != null ? pred0 : pred.Compile());
				}
				// query result
				return s;
			}
			
			#endregion
		}
				
		/// <summary>
		/// Provider ordered by GroupPassphrase, with ID as tie-break key.
		/// </summary>
		public class QueryFromGroupPassphrase : QueryProvider
		{
			#region Constructors

			public QueryFromGroupPassphrase(string[] keys)
			{
				_keys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromGroupPassphrase(_keys) { p = p, _keys = _keys };
			}

			#endregion
			
			#region query-wrapper-methods

			/// <summary>
			/// Same steps as QueryFromID.GenQuery, keyed on GroupPassphrase and followed by the ID
			/// tie-breaker.
			/// </summary>
			public override IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc)
			{
				suc = true;
				
				// sorting query base on index sorting keys
				IEnumerable<UserGroup> s;
				if (Sorter.Ascending)
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderBy(d => d.GroupPassphrase);
					else
						s = Source.OrderBy(d => d.GroupPassphrase);
				}
				else
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderByDescending(d => d.GroupPassphrase);
					else
						s = Source.OrderByDescending(d => d.GroupPassphrase);
				}
				if ( Sorter.CurrThenBy != null )
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref s, out suc);
					if (!suc)
						return null;
				}
				
				// sort other index keys
				if ( _keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken>  sortlist = Sorter.ThenBys.Where(d => _keys.Contains(d.Name) );
					SortToken[] fPath = Sorter.ForwardPath;
					foreach (SortToken tk in sortlist)
					{
						if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (SortToken f in fPath)
						{
							if (f.Name == tk.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							tk.CurrDir = Sorter.CurrDir;
							SortNode node;
							tk.Node.Append(ref s, Sorter.Ascending, out node, out suc);
							if (!suc)
								return null;
						}
					}
				}

				// genterate query filter predicate
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				Func<UserGroup, bool> _curr_pred0 = null;
				ParameterExpression param;
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, param, out pred, out pred0, out suc);
				if (!suc)
					return null;
				
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<UserGroup, bool>>( Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] {param});
						_curr_pred0 = pred0;
						pred0 = d => _curr_pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// apply query filter predicate
				if ( pred != null )
				{
					if ( s as IQueryable<UserGroup> != null )
						s = s.AsQueryable().Where(pred);
					else
						s = s.Where(pred0 != null ? pred0 : pred.Compile());
				}
				// query result
				return s;
			}
			
			#endregion
		}
				
		/// <summary>
		/// Provider ordered by ApplicationID, with ID as tie-break key.
		/// </summary>
		public class QueryFromApplicationID : QueryProvider
		{
			#region Constructors

			public QueryFromApplicationID(string[] keys)
			{
				_keys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromApplicationID(_keys) { p = p, _keys = _keys };
			}

			#endregion
			
			#region query-wrapper-methods

			/// <summary>
			/// Same steps as QueryFromID.GenQuery, keyed on ApplicationID; groups of the same
			/// application then come out in ID order.
			/// </summary>
			public override IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc)
			{
				suc = true;
				
				// sorting query base on index sorting keys
				IEnumerable<UserGroup> s;
				if (Sorter.Ascending)
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderBy(d => d.ApplicationID);
					else
						s = Source.OrderBy(d => d.ApplicationID);
				}
				else
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderByDescending(d => d.ApplicationID);
					else
						s = Source.OrderByDescending(d => d.ApplicationID);
				}
				if ( Sorter.CurrThenBy != null )
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref s, out suc);
					if (!suc)
						return null;
				}
				
				// sort other index keys
				if ( _keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken>  sortlist = Sorter.ThenBys.Where(d => _keys.Contains(d.Name) );
					SortToken[] fPath = Sorter.ForwardPath;
					foreach (SortToken tk in sortlist)
					{
						if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (SortToken f in fPath)
						{
							if (f.Name == tk.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							tk.CurrDir = Sorter.CurrDir;
							SortNode node;
							tk.Node.Append(ref s, Sorter.Ascending, out node, out suc);
							if (!suc)
								return null;
						}
					}
				}

				// genterate query filter predicate
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				Func<UserGroup, bool> _curr_pred0 = null;
				ParameterExpression param;
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, param, out pred, out pred0, out suc);
				if (!suc)
					return null;
				
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<UserGroup, bool>>( Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] {param});
						_curr_pred0 = pred0;
						pred0 = d => _curr_pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// apply query filter predicate
				if ( pred != null )
				{
					if ( s as IQueryable<UserGroup> != null )
						s = s.AsQueryable().Where(pred);
					else
						s = s.Where(pred0 != null ? pred0 : pred.Compile());
				}
				// query result
				return s;
			}
			
			#endregion
		}
				
		/// <summary>
		/// Provider ordered by GroupTypeID, with ID as tie-break key.
		/// </summary>
		public class QueryFromGroupTypeID : QueryProvider
		{
			#region Constructors

			public QueryFromGroupTypeID(string[] keys)
			{
				_keys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromGroupTypeID(_keys) { p = p, _keys = _keys };
			}

			#endregion
			
			#region query-wrapper-methods

			/// <summary>
			/// Same steps as QueryFromID.GenQuery, keyed on GroupTypeID and then ID.
			/// </summary>
			public override IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc)
			{
				suc = true;
				
				// sorting query base on index sorting keys
				IEnumerable<UserGroup> s;
				if (Sorter.Ascending)
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderBy(d => d.GroupTypeID);
					else
						s = Source.OrderBy(d => d.GroupTypeID);
				}
				else
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderByDescending(d => d.GroupTypeID);
					else
						s = Source.OrderByDescending(d => d.GroupTypeID);
				}
				if ( Sorter.CurrThenBy != null )
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref s, out suc);
					if (!suc)
						return null;
				}
				
				// sort other index keys
				if ( _keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken>  sortlist = Sorter.ThenBys.Where(d => _keys.Contains(d.Name) );
					SortToken[] fPath = Sorter.ForwardPath;
					foreach (SortToken tk in sortlist)
					{
						if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (SortToken f in fPath)
						{
							if (f.Name == tk.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							tk.CurrDir = Sorter.CurrDir;
							SortNode node;
							tk.Node.Append(ref s, Sorter.Ascending, out node, out suc);
							if (!suc)
								return null;
						}
					}
				}

				// genterate query filter predicate
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				Func<UserGroup, bool> _curr_pred0 = null;
				ParameterExpression param;
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, param, out pred, out pred0, out suc);
				if (!suc)
					return null;
				
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<UserGroup, bool>>( Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] {param});
						_curr_pred0 = pred0;
						pred0 = d => _curr_pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// apply query filter predicate
				if ( pred != null )
				{
					if ( s as IQueryable<UserGroup> != null )
						s = s.AsQueryable().Where(pred);
					else
						s = s.Where(pred0 != null ? pred0 : pred.Compile());
				}
				// query result
				return s;
			}
			
			#endregion
		}
				
		/// <summary>
		/// Provider ordered by ParentID, with ID as tie-break key; groups under the same parent
		/// come out in ID order.
		/// </summary>
		public class QueryFromParentID : QueryProvider
		{
			#region Constructors

			public QueryFromParentID(string[] keys)
			{
				_keys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromParentID(_keys) { p = p, _keys = _keys };
			}

			#endregion
			
			#region query-wrapper-methods

			/// <summary>
			/// Same steps as QueryFromID.GenQuery, keyed on ParentID.
			/// </summary>
			public override IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc)
			{
				suc = true;
				
				// sorting query base on index sorting keys
				IEnumerable<UserGroup> s;
				if (Sorter.Ascending)
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderBy(d => d.ParentID);
					else
						s = Source.OrderBy(d => d.ParentID);
				}
				else
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().OrderByDescending(d => d.ParentID);
					else
						s = Source.OrderByDescending(d => d.ParentID);
				}
				if ( Sorter.CurrThenBy != null )
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref s, out suc);
					if (!suc)
						return null;
				}
				
				// sort other index keys
				if ( _keys != null && _keys.Length > 0)
				{
					IEnumerable<SortToken>  sortlist = Sorter.ThenBys.Where(d => _keys.Contains(d.Name) );
					SortToken[] fPath = Sorter.ForwardPath;
					foreach (SortToken tk in sortlist)
					{
						if (tk.IsEntityAccess || (tk.PrevBy != null && tk.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (SortToken f in fPath)
						{
							if (f.Name == tk.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							tk.CurrDir = Sorter.CurrDir;
							SortNode node;
							tk.Node.Append(ref s, Sorter.Ascending, out node, out suc);
							if (!suc)
								return null;
						}
					}
				}

				// genterate query filter predicate
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				Func<UserGroup, bool> _curr_pred0 = null;
				ParameterExpression param;
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, param, out pred, out pred0, out suc);
				if (!suc)
					return null;
				
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<UserGroup, bool>>( Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] {param});
						_curr_pred0 = pred0;
						pred0 = d => _curr_pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// apply query filter predicate
				if ( pred != null )
				{
					if ( s as IQueryable<UserGroup> != null )
						s = s.AsQueryable().Where(pred);
					else
						s = s.Where(pred0 != null ? pred0 : pred.Compile());
				}
				// query result
				return s;
			}
			
			#endregion
		}
				
		/// <summary>
		/// Provider for a chain that starts with the Application_Ref navigation; its sorter node
		/// forwards the ordering into the related application's members, and its key tokens add ID
		/// tie-breakers afterwards.
		/// </summary>
		public class QueryFromApplication_Ref : QueryProvider
		{
			#region Constructors

			/// <summary>
			/// The sorted members belong to the application set, while the items themselves stay
			/// user groups.
			/// </summary>
			public override string SetTypeID { get { return "Application_SetDS";} }
			public override string ParentSetTypeID { get { return "UserGroupSetDS";} }
			
			public QueryFromApplication_Ref(SortToken[] keys)
			{
				_skeys = keys;
			}
			
			/// <summary>
			/// The copy shares the key-token array and carries over p.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromApplication_Ref(_skeys) { p = p, _skeys = _skeys };
			}

			#endregion
			
			#region query-wrapper-methods

			/// <summary>
			/// The source is only wrapped here, in both directions alike; the actual ordering and
			/// its direction come from Sorter.Node.Append, which reaches through the navigation to
			/// the chosen member. Then the rest of the chain and the key tokens are appended, and
			/// the same paging and current filters as in the column providers are applied.
			/// </summary>
			public override IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc)
			{
				IEnumerable<UserGroup> s;
				if (Sorter.Ascending)
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().Select(d => d);
					else
						s = Source.Select(d => d);
				}
				else
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().Select(d => d);
					else
						s = Source.Select(d => d);
				}
				
				suc = true;
				SortNode node;
				// For Application_Ref followed by a member such as its name, this orders by
				// d.Application_Ref.<member>; the node it ends on is returned for the next step.
				Sorter.Node.Append(ref s, Sorter.Ascending, out node, out suc);
				
				if (!suc)
					return null;
				
				// The then-by chain continues from the node the navigation ended on, not from the
				// navigation node itself.
				if (node != null && node.CurrThenBy != null)
				{
					node.CurrThenBy.UpdateQuery(ref s, out suc);
					if (!suc)
						return null;
				}
				
				// Each key token appends its ordering in the sorter's direction; from
				// GetSortOptions these are the two ID tokens.
				if ( _skeys != null && _skeys.Length > 0)
				{
					foreach (SortToken key in _skeys)
					{
						key.Node.Append(ref s, Sorter.Ascending, out node, out suc);
						if (!suc)
							return null;
					}
				}
				
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				Func<UserGroup, bool> _curr_pred0 = null;
				ParameterExpression param;
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				
				List<string>lastKeys = new List<string>();
				// A null _skeys adds no key names, as the sort step above tolerates a null key
				// array.
				if (_skeys != null)
				foreach (SortToken key in _skeys)
					lastKeys.Add(key.Name);
				// The paging filter uses the key tokens' names in place of _keys, which navigation
				// providers do not set.
				GenSeqPredicates(cntx, lastItem, lastKeys.ToArray(), param, out pred, out pred0, out suc);
				
				if (!suc)
					return null;
				
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<UserGroup, bool>>( Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] {param});
						_curr_pred0 = pred0;
						pred0 = d => _curr_pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if ( pred != null )
				{
					if ( s as IQueryable<UserGroup> != null )
						s = s.AsQueryable().Where(pred);
					else
						s = s.Where(pred0 != null ? pred0 : pred.Compile());
				}
				return s;
			}
			
			#endregion
		}
				
		/// <summary>
		/// Provider for a chain that starts with the UpperRef navigation to the parent group; it
		/// works like QueryFromApplication_Ref, reaching into the parent's members.
		/// </summary>
		public class QueryFromUpperRef : QueryProvider
		{
			#region Constructors

			/// <summary>
			/// Both sides are the user-group set, since the navigation leads from a group to its
			/// parent group.
			/// </summary>
			public override string SetTypeID { get { return "UserGroupSetDS";} }
			public override string ParentSetTypeID { get { return "UserGroupSetDS";} }
			
			public QueryFromUpperRef(SortToken[] keys)
			{
				_skeys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromUpperRef(_skeys) { p = p, _skeys = _skeys };
			}

			#endregion
			
			#region query-wrapper-methods

			/// <summary>
			/// Same steps as QueryFromApplication_Ref.GenQuery; the ordering key is read through
			/// d.UpperRef.
			/// </summary>
			public override IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc)
			{
				IEnumerable<UserGroup> s;
				if (Sorter.Ascending)
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().Select(d => d);
					else
						s = Source.Select(d => d);
				}
				else
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().Select(d => d);
					else
						s = Source.Select(d => d);
				}
				
				suc = true;
				SortNode node;
				Sorter.Node.Append(ref s, Sorter.Ascending, out node, out suc);
				
				if (!suc)
					return null;
				
				if (node != null && node.CurrThenBy != null)
				{
					node.CurrThenBy.UpdateQuery(ref s, out suc);
					if (!suc)
						return null;
				}
				
				if ( _skeys != null && _skeys.Length > 0)
				{
					foreach (SortToken key in _skeys)
					{
						key.Node.Append(ref s, Sorter.Ascending, out node, out suc);
						if (!suc)
							return null;
					}
				}
				
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				Func<UserGroup, bool> _curr_pred0 = null;
				ParameterExpression param;
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				
				List<string>lastKeys = new List<string>();
				if (_skeys != null)
				foreach (SortToken key in _skeys)
					lastKeys.Add(key.Name);
				GenSeqPredicates(cntx, lastItem, lastKeys.ToArray(), param, out pred, out pred0, out suc);
				
				if (!suc)
					return null;
				
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<UserGroup, bool>>( Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] {param});
						_curr_pred0 = pred0;
						pred0 = d => _curr_pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if ( pred != null )
				{
					if ( s as IQueryable<UserGroup> != null )
						s = s.AsQueryable().Where(pred);
					else
						s = s.Where(pred0 != null ? pred0 : pred.Compile());
				}
				return s;
			}
			
			#endregion
		}
				
		/// <summary>
		/// Provider for a chain that starts with the UserGroupTypeRef navigation to the group's
		/// type; it works like QueryFromApplication_Ref.
		/// </summary>
		public class QueryFromUserGroupTypeRef : QueryProvider
		{
			#region Constructors

			public override string SetTypeID { get { return "UserGroupTypeSetDS";} }
			public override string ParentSetTypeID { get { return "UserGroupSetDS";} }
			
			public QueryFromUserGroupTypeRef(SortToken[] keys)
			{
				_skeys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromUserGroupTypeRef(_skeys) { p = p, _skeys = _skeys };
			}

			#endregion
			
			#region query-wrapper-methods

			/// <summary>
			/// Same steps as QueryFromApplication_Ref.GenQuery; the ordering key is read through
			/// d.UserGroupTypeRef.
			/// </summary>
			public override IEnumerable<UserGroup> GenQuery(CallContext cntx, UserGroup lastItem, out bool suc)
			{
				IEnumerable<UserGroup> s;
				if (Sorter.Ascending)
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().Select(d => d);
					else
						s = Source.Select(d => d);
				}
				else
				{
					if ( Source as IQueryable<UserGroup> != null )
						s = Source.AsQueryable().Select(d => d);
					else
						s = Source.Select(d => d);
				}
				
				suc = true;
				SortNode node;
				Sorter.Node.Append(ref s, Sorter.Ascending, out node, out suc);
				
				if (!suc)
					return null;
				
				if (node != null && node.CurrThenBy != null)
				{
					node.CurrThenBy.UpdateQuery(ref s, out suc);
					if (!suc)
						return null;
				}
				
				if ( _skeys != null && _skeys.Length > 0)
				{
					foreach (SortToken key in _skeys)
					{
						key.Node.Append(ref s, Sorter.Ascending, out node, out suc);
						if (!suc)
							return null;
					}
				}
				
				Expression<Func<UserGroup, bool>> pred = null;
				Func<UserGroup, bool> pred0 = null;
				Func<UserGroup, bool> _curr_pred0 = null;
				ParameterExpression param;
				if (_currFilter != null)
					param = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroup), "d");
					param = curr_lambda_para;
				}
				
				List<string>lastKeys = new List<string>();
				if (_skeys != null)
				foreach (SortToken key in _skeys)
					lastKeys.Add(key.Name);
				GenSeqPredicates(cntx, lastItem, lastKeys.ToArray(), param, out pred, out pred0, out suc);
				
				if (!suc)
					return null;
				
				if (_currFilter != null)
				{
					if (pred != null)
					{
						pred = Expression.Lambda<Func<UserGroup, bool>>( Expression.AndAlso(pred.Body, _currFilter.Body), new ParameterExpression[] {param});
						_curr_pred0 = pred0;
						pred0 = d => _curr_pred0(d) && _currFilter0(d);
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if ( pred != null )
				{
					if ( s as IQueryable<UserGroup> != null )
						s = s.AsQueryable().Where(pred);
					else
						s = s.Where(pred0 != null ? pred0 : pred.Compile());
				}
				return s;
			}
			
			#endregion
		}
				
		#endregion
		
		#region sort-node-methods
		
		/// <summary>
		/// Sort node for the ID column: it appends an ID key to a LINQ ordering, writes the
		/// matching ORDER BY column, and offers the other columns and navigations as then-bys.
		/// </summary>
		public class IDSort : SortNode
		{
			#region constructors
			public IDSort()
			{
			}
			
			/// <summary>
			/// The flags are stored on the base node; the three-flag form leaves IsBool at its
			/// default.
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
			#endregion
	
			/// <summary>
			/// Used to make fresh instances of this node with default flags.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new IDSort();
			}
			
			#region Properties
			public override string Name		{ get { return "ID"; } }
			public override string Property	{ get { return "ID"; }	}
			/// <summary>
			/// Reading Next always gives null and assignments are dropped; a column node ends a
			/// navigation chain, and ordering continues through CurrThenBy instead.
			/// </summary>
			public override SortNode Next { get { return null; } set { } }
			#endregion
			
			/// <summary>
			/// Appends this key, then recurses into the selected then-by, so a chain such as ID
			/// then GroupName is applied in that order; a failure stops the recursion.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Adds d.ID as an ordering key. With a navigation Accessor set the key is read through
			/// it, for example d.UpperRef.ID. Asc, when given, overrides the node's own direction.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Expression<Func<T, string >> genExpr;
				ParameterExpression param;
				// The provider's parameter is reused when a navigation node set one, so the key
				// lambda uses the same parameter as the accessor built from it.
				if ( Provider.p == null )
					param = Expression.Parameter (typeof(T), "d");
				else
					param = Provider.p;
				if ( Provider.Accessor == null )
					genExpr = Expression.Lambda(Expression.PropertyOrField(param, "ID"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				else
					genExpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				// IOrderedQueryable is tested first because every ordered queryable is also an
				// IQueryable; an existing ordering is extended with ThenBy, anything else gets a
				// new OrderBy.
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Variant called by a navigation node: cac is the accessor expression, such as
			/// d.UpperRef, and the key lambda reads ID through it over parameter p.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				// Storing p on the provider lets later calls through the other overload build
				// lambdas over the same parameter.
				Provider.p = p;
				Expression<Func<T, string >> genExpr = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), new ParameterExpression [] { p }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Writes this column into ORDER BY, comma-separated from any earlier column. Before a
			/// navigation it is qualified with the mapped "dbo" schema and the UserGroups table.
			/// After a navigation it uses the join path that the navigation stored in CurrentPath.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string strCM = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				
				// With _elq and _erq as quote marks and schema S this gives "S.[UserGroups].[ID]
				// ASC" or "DESC", following the node's own Ascending flag.
				if ( !sqlexpr.PathAppended )
					sqlexpr.OrderExpr.Append(strCM + rspecs.mapSchema("dbo")+ "." +  rspecs._elq + "UserGroups" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(strCM + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Then-by options are every other column plus the three navigations. Inside a
			/// navigation chain they are all marked non-top, and the current-table entry is taken
			/// from the previous node's options so the chain can switch back to the base table.
			/// </summary>
			protected override void loadOptions()
			{
				SortNode[] opt = new SortNode[] {new GroupNameSort(true, false, false, false), new GroupPassphraseSort(true, false, false, false), new ApplicationIDSort(false, false, false, false), new GroupTypeIDSort(false, false, false, false), new ParentIDSort(true, false, false, false)};
				List<SortNode> l = new List<SortNode>(opt);
				
				l.AddRange( new SortNode[] {new Application_RefSort(false, false, false), new UpperRefSort(true, false, false), new UserGroupTypeRefSort(false, false, false)} );
				
				// IsTopChain is false for nodes below a navigation; only there is the
				// current-table option brought in.
				if ( !IsTopChain )
				{
					foreach (SortNode node in l)
					{
						SortNode n = node as SortNode;
						n.IsTopChain = false;
					}
					// Only the first CurrTableSortBase found among the previous node's then-bys is
					// added.
					if ( PrevBy != null )
					{
						foreach (SortNode node in PrevBy.ThenBys)
						{
							SortNode n = node as SortNode;
							if ( n as CurrTableSortBase != null )
							{
								l.Add(n);
								break;
							}
						}
					}
				}
				_thenBys = l.ToArray();
			}
		}
		
		
		/// <summary>
		/// Sort node for the GroupName column, built like IDSort; its then-bys exclude GroupName
		/// itself.
		/// </summary>
		public class GroupNameSort : SortNode
		{
			#region constructors
			public GroupNameSort()
			{
			}
			
			public GroupNameSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			
			public GroupNameSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion
	
			public override SortNode CreateNode()
			{
				return new GroupNameSort();
			}
			
			#region Properties
			/// <summary>
			/// The name must match what the parsers compare against when they look up this option.
			/// </summary>
			public override string Name		{ get { return "GroupName"; } }
			public override string Property	{ get { return "GroupName"; }	}
			public override SortNode Next { get { return null; } set { } }
			#endregion
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Adds d.GroupName, or the same member through the navigation Accessor, as an ordering
			/// key, using the IDSort rules for choosing OrderBy or ThenBy.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Expression<Func<T, string >> genExpr;
				ParameterExpression param;
				if ( Provider.p == null )
					param = Expression.Parameter (typeof(T), "d");
				else
					param = Provider.p;
				if ( Provider.Accessor == null )
					genExpr = Expression.Lambda(Expression.PropertyOrField(param, "GroupName"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				else
					genExpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "GroupName"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Navigation variant: reads GroupName through the accessor cac over parameter p.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Provider.p = p;
				Expression<Func<T, string >> genExpr = Expression.Lambda(Expression.PropertyOrField(cac, "GroupName"), new ParameterExpression [] { p }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Writes GroupName into ORDER BY, qualified with UserGroups or with the navigation's
			/// join path.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string strCM = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				
				if ( !sqlexpr.PathAppended )
					sqlexpr.OrderExpr.Append(strCM + rspecs.mapSchema("dbo")+ "." +  rspecs._elq + "UserGroups" + rspecs._erq + "." + rspecs._elq + "GroupName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(strCM + sqlexpr.CurrentPath + rspecs._elq + "GroupName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Then-bys are ID, the other columns and the three navigations; inside a chain the
			/// current-table option is added as in IDSort.
			/// </summary>
			protected override void loadOptions()
			{
				SortNode[] opt = new SortNode[] {new IDSort(false, false, false, false), new GroupPassphraseSort(true, false, false, false), new ApplicationIDSort(false, false, false, false), new GroupTypeIDSort(false, false, false, false), new ParentIDSort(true, false, false, false)};
				List<SortNode> l = new List<SortNode>(opt);
				
				l.AddRange( new SortNode[] {new Application_RefSort(false, false, false), new UpperRefSort(true, false, false), new UserGroupTypeRefSort(false, false, false)} );
				
				if ( !IsTopChain )
				{
					foreach (SortNode node in l)
					{
						SortNode n = node as SortNode;
						n.IsTopChain = false;
					}
					if ( PrevBy != null )
					{
						foreach (SortNode node in PrevBy.ThenBys)
						{
							SortNode n = node as SortNode;
							if ( n as CurrTableSortBase != null )
							{
								l.Add(n);
								break;
							}
						}
					}
				}
				_thenBys = l.ToArray();
			}
		}
		
		
		/// <summary>
		/// Sort node for the GroupPassphrase column, built like IDSort.
		/// </summary>
		public class GroupPassphraseSort : SortNode
		{
			#region constructors
			public GroupPassphraseSort()
			{
			}
			
			public GroupPassphraseSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			
			public GroupPassphraseSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion
	
			public override SortNode CreateNode()
			{
				return new GroupPassphraseSort();
			}
			
			#region Properties
			public override string Name		{ get { return "GroupPassphrase"; } }
			public override string Property	{ get { return "GroupPassphrase"; }	}
			public override SortNode Next { get { return null; } set { } }
			#endregion
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Adds d.GroupPassphrase, or the member through the navigation Accessor, as a
			/// string-typed ordering key.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Expression<Func<T, string >> genExpr;
				ParameterExpression param;
				if ( Provider.p == null )
					param = Expression.Parameter (typeof(T), "d");
				else
					param = Provider.p;
				if ( Provider.Accessor == null )
					genExpr = Expression.Lambda(Expression.PropertyOrField(param, "GroupPassphrase"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				else
					genExpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "GroupPassphrase"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Navigation variant reading GroupPassphrase through cac.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Provider.p = p;
				Expression<Func<T, string >> genExpr = Expression.Lambda(Expression.PropertyOrField(cac, "GroupPassphrase"), new ParameterExpression [] { p }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Writes GroupPassphrase into ORDER BY with the same qualification rules as IDSort.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string strCM = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				
				if ( !sqlexpr.PathAppended )
					sqlexpr.OrderExpr.Append(strCM + rspecs.mapSchema("dbo")+ "." +  rspecs._elq + "UserGroups" + rspecs._erq + "." + rspecs._elq + "GroupPassphrase" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(strCM + sqlexpr.CurrentPath + rspecs._elq + "GroupPassphrase" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Then-bys exclude GroupPassphrase and otherwise match the other column nodes.
			/// </summary>
			protected override void loadOptions()
			{
				SortNode[] opt = new SortNode[] {new IDSort(false, false, false, false), new GroupNameSort(true, false, false, false), new ApplicationIDSort(false, false, false, false), new GroupTypeIDSort(false, false, false, false), new ParentIDSort(true, false, false, false)};
				List<SortNode> l = new List<SortNode>(opt);
				
				l.AddRange( new SortNode[] {new Application_RefSort(false, false, false), new UpperRefSort(true, false, false), new UserGroupTypeRefSort(false, false, false)} );
				
				if ( !IsTopChain )
				{
					foreach (SortNode node in l)
					{
						SortNode n = node as SortNode;
						n.IsTopChain = false;
					}
					if ( PrevBy != null )
					{
						foreach (SortNode node in PrevBy.ThenBys)
						{
							SortNode n = node as SortNode;
							if ( n as CurrTableSortBase != null )
							{
								l.Add(n);
								break;
							}
						}
					}
				}
				_thenBys = l.ToArray();
			}
		}
		
		
		/// <summary>
		/// Sort node for the ApplicationID column, built like IDSort.
		/// </summary>
		public class ApplicationIDSort : SortNode
		{
			#region constructors
			public ApplicationIDSort()
			{
			}
			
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
			#endregion
	
			public override SortNode CreateNode()
			{
				return new ApplicationIDSort();
			}
			
			#region Properties
			public override string Name		{ get { return "ApplicationID"; } }
			public override string Property	{ get { return "ApplicationID"; }	}
			public override SortNode Next { get { return null; } set { } }
			#endregion
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Adds d.ApplicationID, or the member through the Accessor, as a string-typed ordering
			/// key.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Expression<Func<T, string >> genExpr;
				ParameterExpression param;
				if ( Provider.p == null )
					param = Expression.Parameter (typeof(T), "d");
				else
					param = Provider.p;
				if ( Provider.Accessor == null )
					genExpr = Expression.Lambda(Expression.PropertyOrField(param, "ApplicationID"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				else
					genExpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ApplicationID"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Navigation variant reading ApplicationID through cac.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Provider.p = p;
				Expression<Func<T, string >> genExpr = Expression.Lambda(Expression.PropertyOrField(cac, "ApplicationID"), new ParameterExpression [] { p }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Writes ApplicationID into ORDER BY with the same qualification rules as IDSort.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string strCM = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				
				if ( !sqlexpr.PathAppended )
					sqlexpr.OrderExpr.Append(strCM + rspecs.mapSchema("dbo")+ "." +  rspecs._elq + "UserGroups" + rspecs._erq + "." + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(strCM + sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Then-bys exclude ApplicationID; the Application_Ref navigation stays available.
			/// </summary>
			protected override void loadOptions()
			{
				SortNode[] opt = new SortNode[] {new IDSort(false, false, false, false), new GroupNameSort(true, false, false, false), new GroupPassphraseSort(true, false, false, false), new GroupTypeIDSort(false, false, false, false), new ParentIDSort(true, false, false, false)};
				List<SortNode> l = new List<SortNode>(opt);
				
				l.AddRange( new SortNode[] {new Application_RefSort(false, false, false), new UpperRefSort(true, false, false), new UserGroupTypeRefSort(false, false, false)} );
				
				if ( !IsTopChain )
				{
					foreach (SortNode node in l)
					{
						SortNode n = node as SortNode;
						n.IsTopChain = false;
					}
					if ( PrevBy != null )
					{
						foreach (SortNode node in PrevBy.ThenBys)
						{
							SortNode n = node as SortNode;
							if ( n as CurrTableSortBase != null )
							{
								l.Add(n);
								break;
							}
						}
					}
				}
				_thenBys = l.ToArray();
			}
		}
		
		
		/// <summary>
		/// Sort node for the GroupTypeID column; unlike the other column nodes its key is typed as
		/// int.
		/// </summary>
		public class GroupTypeIDSort : SortNode
		{
			#region constructors
			public GroupTypeIDSort()
			{
			}
			
			public GroupTypeIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			
			public GroupTypeIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion
	
			public override SortNode CreateNode()
			{
				return new GroupTypeIDSort();
			}
			
			#region Properties
			public override string Name		{ get { return "GroupTypeID"; } }
			public override string Property	{ get { return "GroupTypeID"; }	}
			public override SortNode Next { get { return null; } set { } }
			#endregion
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Adds d.GroupTypeID as an ordering key. The lambda is cast to Func&lt;T, int&gt;, and
			/// that cast succeeds only when the member really is an int.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Expression<Func<T, int >> genExpr;
				ParameterExpression param;
				if ( Provider.p == null )
					param = Expression.Parameter (typeof(T), "d");
				else
					param = Provider.p;
				if ( Provider.Accessor == null )
					genExpr = Expression.Lambda(Expression.PropertyOrField(param, "GroupTypeID"), new ParameterExpression [] { param }) as Expression<Func<T, int>>;
				else
					genExpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "GroupTypeID"), new ParameterExpression [] { param }) as Expression<Func<T, int>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Navigation variant, int-typed, reading GroupTypeID through cac.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Provider.p = p;
				Expression<Func<T, int >> genExpr = Expression.Lambda(Expression.PropertyOrField(cac, "GroupTypeID"), new ParameterExpression [] { p }) as Expression<Func<T, int>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Writes GroupTypeID into ORDER BY with the same qualification rules as IDSort.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string strCM = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				
				if ( !sqlexpr.PathAppended )
					sqlexpr.OrderExpr.Append(strCM + rspecs.mapSchema("dbo")+ "." +  rspecs._elq + "UserGroups" + rspecs._erq + "." + rspecs._elq + "GroupTypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(strCM + sqlexpr.CurrentPath + rspecs._elq + "GroupTypeID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Then-bys exclude GroupTypeID and otherwise match the other column nodes.
			/// </summary>
			protected override void loadOptions()
			{
				SortNode[] opt = new SortNode[] {new IDSort(false, false, false, false), new GroupNameSort(true, false, false, false), new GroupPassphraseSort(true, false, false, false), new ApplicationIDSort(false, false, false, false), new ParentIDSort(true, false, false, false)};
				List<SortNode> l = new List<SortNode>(opt);
				
				l.AddRange( new SortNode[] {new Application_RefSort(false, false, false), new UpperRefSort(true, false, false), new UserGroupTypeRefSort(false, false, false)} );
				
				if ( !IsTopChain )
				{
					foreach (SortNode node in l)
					{
						SortNode n = node as SortNode;
						n.IsTopChain = false;
					}
					if ( PrevBy != null )
					{
						foreach (SortNode node in PrevBy.ThenBys)
						{
							SortNode n = node as SortNode;
							if ( n as CurrTableSortBase != null )
							{
								l.Add(n);
								break;
							}
						}
					}
				}
				_thenBys = l.ToArray();
			}
		}
		
		
		/// <summary>
		/// Sort node for the ParentID column, built like IDSort; GetSortOptions creates its token
		/// as nullable.
		/// </summary>
		public class ParentIDSort : SortNode
		{
			#region constructors
			public ParentIDSort()
			{
			}
			
			public ParentIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			
			public ParentIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion
	
			public override SortNode CreateNode()
			{
				return new ParentIDSort();
			}
			
			#region Properties
			public override string Name		{ get { return "ParentID"; } }
			public override string Property	{ get { return "ParentID"; }	}
			public override SortNode Next { get { return null; } set { } }
			#endregion
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Adds d.ParentID, or the member through the Accessor, as a string-typed ordering key.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Expression<Func<T, string >> genExpr;
				ParameterExpression param;
				if ( Provider.p == null )
					param = Expression.Parameter (typeof(T), "d");
				else
					param = Provider.p;
				if ( Provider.Accessor == null )
					genExpr = Expression.Lambda(Expression.PropertyOrField(param, "ParentID"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				else
					genExpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ParentID"), new ParameterExpression [] { param }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Navigation variant reading ParentID through cac.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;	// update current enumerable object
				bool asc = Asc.HasValue ? Asc.Value : Ascending;
				
				Provider.p = p;
				Expression<Func<T, string >> genExpr = Expression.Lambda(Expression.PropertyOrField(cac, "ParentID"), new ParameterExpression [] { p }) as Expression<Func<T, string>>;
				
				var compExpr = genExpr.Compile ();
				if (Enum as IOrderedQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(genExpr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending (genExpr);
				}
				else if (Enum as IQueryable<T> != null)
				{
					if (asc)
						Enum = (Enum as IQueryable<T>).OrderBy(genExpr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending (genExpr);
				}
				else if (Enum as IOrderedEnumerable<T> != null)
				{
					if (asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compExpr);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending (compExpr);
				}
				else
				{
					if (asc)
						Enum = Enum.OrderBy(compExpr);
					else
						Enum = Enum.OrderByDescending (compExpr);
				}
			}
			
			/// <summary>
			/// Writes ParentID into ORDER BY with the same qualification rules as IDSort.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string strCM = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				
				if ( !sqlexpr.PathAppended )
					sqlexpr.OrderExpr.Append(strCM + rspecs.mapSchema("dbo")+ "." +  rspecs._elq + "UserGroups" + rspecs._erq + "." + rspecs._elq + "ParentID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(strCM + sqlexpr.CurrentPath + rspecs._elq + "ParentID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Then-bys exclude ParentID and otherwise match the other column nodes.
			/// </summary>
			protected override void loadOptions()
			{
				SortNode[] opt = new SortNode[] {new IDSort(false, false, false, false), new GroupNameSort(true, false, false, false), new GroupPassphraseSort(true, false, false, false), new ApplicationIDSort(false, false, false, false), new GroupTypeIDSort(false, false, false, false)};
				List<SortNode> l = new List<SortNode>(opt);
				
				l.AddRange( new SortNode[] {new Application_RefSort(false, false, false), new UpperRefSort(true, false, false), new UserGroupTypeRefSort(false, false, false)} );
				
				if ( !IsTopChain )
				{
					foreach (SortNode node in l)
					{
						SortNode n = node as SortNode;
						n.IsTopChain = false;
					}
					if ( PrevBy != null )
					{
						foreach (SortNode node in PrevBy.ThenBys)
						{
							SortNode n = node as SortNode;
							if ( n as CurrTableSortBase != null )
							{
								l.Add(n);
								break;
							}
						}
					}
				}
				_thenBys = l.ToArray();
			}
		}
		
		
		/// <summary>
		/// Navigation node for Application_Ref: it adds no key of its own. It forwards to Next
		/// through the member access d.Application_Ref and records a SQL join to the Applications
		/// set, so the following node orders or selects by an application member.
		/// </summary>
		public class Application_RefSort : SortNode
		{
			#region Constructors
			
			/// <summary>
			/// Navigation nodes are always entity access and never at the top of a chain, which
			/// makes the completion helpers ask for a member right after them.
			/// </summary>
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
			public override SortNode CreateNode()
			{
				return new Application_RefSort();
			}
			
			/// <summary>
			/// The copy also keeps the repository reference held in set.
			/// </summary>
			public override SortNode CreateCopy()
			{
				SortNode n = base.CreateCopy();
				(n as Application_RefSort).set = set;
				return n;
			}
			
			private SortNode _next = null;
			
			protected Application_RepoBase set = null;
			#endregion
			
			#region Properties
			
			public override string Name	{ get { return "Application_Ref"; } }
			public override string Property	{ get { return "Application_Ref"; } }
			/// <summary>
			/// Unlike the column nodes, Next is stored; it is the node the navigation forwards to.
			/// </summary>
			public override SortNode Next { get { return _next; } set { _next = value; } }
			
			#endregion
			
			/// <summary>
			/// node may be null when no Next was set, so it is checked before following CurrThenBy.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node != null && node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// With no Next nothing is appended and next stays null. Otherwise the accessor is
			/// d.Application_Ref, or the current accessor followed by Application_Ref, and Next
			/// receives it along with the same parameter.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if (Next != null)
				{
					Expression accessor;
					ParameterExpression param;
					if ( Provider.p == null )
						param = Expression.Parameter (typeof(T), "d");
					else
						param = Provider.p;
					if ( Provider.Accessor == null )
						accessor = Expression.PropertyOrField(param, "Application_Ref");
					else
						accessor = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");
					
					// Setting p and Accessor on the next provider makes its own lambdas read
					// through this navigation.
					Next.Provider.p = param;
					Next.Provider.Accessor = accessor;
					Next.Append (param, accessor, ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Nested form: called when an earlier navigation already built cac. For UpperRef then
			/// Application_Ref then a member, the key becomes d.UpperRef.Application_Ref.member.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if (Next != null)
				{
					// This node's provider records the accessor it was reached by before cac is
					// extended by one member.
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "Application_Ref");
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append (p, cac, ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Finds or creates the join for this navigation and makes it current, so the next
			/// column is qualified with the join's path instead of the base table.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo joinref; 
				// With no current join the lookup is among the root joins; otherwise among the
				// children of the current join, so nested navigations form a tree.
				if ( joins.CurrentRef == null )
				{
					// Joins are matched by member name, so using the same navigation twice at one
					// level reuses one join.
					joinref = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
					if ( joinref == null )
					{
						// The join pairs Applications.ID with UserGroups.ApplicationID, both under
						// the mapped "dbo" schema.
						joinref = new SetRefInfo() { JointSetPath_=rspecs.mapSchema("dbo"),
								 JointSetName_= "Applications",
								 JointKeys_=new string[] {"ID"},
								 CurrSetPath_= rspecs.mapSchema("dbo"),
								 CurrSetName_= "UserGroups",
								 CurrKeys_=new string[] {"ApplicationID"}, MemberRef = "Application_Ref" };
						joins.RefRoots.Add(joinref);
					}
				}
				else
				{
					joinref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
					if ( joinref == null )
					{
						joinref = new SetRefInfo() { JointSetPath_=rspecs.mapSchema("dbo"),
								 JointSetName_= "Applications",
								 JointKeys_=new string[] {"ID"},
								 CurrSetPath_= rspecs.mapSchema("dbo"),
								 CurrSetName_= "UserGroups",
								 CurrKeys_=new string[] {"ApplicationID"}, MemberRef = "Application_Ref" };
						joins.CurrentRef.ChildRefs.Add(joinref);
						// The parent link lets the new join's path be built from its ancestors.
						joinref.ParentRef = joins.CurrentRef;
					}
				}
				joins.CurrentRef = joinref;
				// The join's path, joined by "_" and followed by a dot, becomes the prefix the
				// column nodes add before their own column.
				sqlexpr.CurrentPath = joinref.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}
			#region disable-methods
			/// <summary>
			/// Options come from the application set's own catalogue with backtracking, so the
			/// current-table entry is among them; each is marked as not top of the chain.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortToken> T = Application_RepoBase.GetSortOptions(true);
				List<SortNode> l = new List<SortNode>();
				foreach (SortToken t in T)
				{
					l.Add(t.Node);
					t.Node.IsTopChain = false;
				}
				_thenBys = l.ToArray();
			}
			#endregion
		}
		
		/// <summary>
		/// Navigation node for UpperRef, the parent group; it works like Application_RefSort but
		/// leads back into this set through a self-join.
		/// </summary>
		public class UpperRefSort : SortNode
		{
			#region Constructors
			
			public UpperRefSort()
			{
				IsEntityAccess = true;
				IsTopChain = false;
			}
			
			public UpperRefSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsEntityAccess = true;
				IsItemNamed = isnamed;
				IsTopChain = false;
			}
			public override SortNode CreateNode()
			{
				return new UpperRefSort();
			}
			
			public override SortNode CreateCopy()
			{
				SortNode n = base.CreateCopy();
				(n as UpperRefSort).set = set;
				return n;
			}
			
			private SortNode _next = null;
			
			protected UserGroupRepoBase set = null;
			#endregion
			
			#region Properties
			
			public override string Name	{ get { return "UpperRef"; } }
			public override string Property	{ get { return "UpperRef"; } }
			public override SortNode Next { get { return _next; } set { _next = value; } }
			
			#endregion
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node != null && node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Forwards to Next through d.UpperRef, or the current accessor followed by UpperRef,
			/// so "UpperRef GroupName" orders by the parent's name.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if (Next != null)
				{
					Expression accessor;
					ParameterExpression param;
					if ( Provider.p == null )
						param = Expression.Parameter (typeof(T), "d");
					else
						param = Provider.p;
					if ( Provider.Accessor == null )
						accessor = Expression.PropertyOrField(param, "UpperRef");
					else
						accessor = Expression.PropertyOrField(Provider.Accessor, "UpperRef");
					
					Next.Provider.p = param;
					Next.Provider.Accessor = accessor;
					Next.Append (param, accessor, ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Nested form: extends cac by UpperRef, so two UpperRef nodes in a row read the
			/// grandparent.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if (Next != null)
				{
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "UpperRef");
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append (p, cac, ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Same join handling as Application_RefSort, with the UpperRef member name as the
			/// lookup key.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo joinref; 
				if ( joins.CurrentRef == null )
				{
					joinref = joins.RefRoots.Where(d => d.MemberRef == "UpperRef").SingleOrDefault();
					if ( joinref == null )
					{
						// Self-join: the joined UserGroups.ID is paired with the current
						// UserGroups.ParentID.
						joinref = new SetRefInfo() { JointSetPath_=rspecs.mapSchema("dbo"),
								 JointSetName_= "UserGroups",
								 JointKeys_=new string[] {"ID"},
								 CurrSetPath_= rspecs.mapSchema("dbo"),
								 CurrSetName_= "UserGroups",
								 CurrKeys_=new string[] {"ParentID"}, MemberRef = "UpperRef" };
						joins.RefRoots.Add(joinref);
					}
				}
				else
				{
					joinref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UpperRef").SingleOrDefault();
					if ( joinref == null )
					{
						joinref = new SetRefInfo() { JointSetPath_=rspecs.mapSchema("dbo"),
								 JointSetName_= "UserGroups",
								 JointKeys_=new string[] {"ID"},
								 CurrSetPath_= rspecs.mapSchema("dbo"),
								 CurrSetName_= "UserGroups",
								 CurrKeys_=new string[] {"ParentID"}, MemberRef = "UpperRef" };
						joins.CurrentRef.ChildRefs.Add(joinref);
						joinref.ParentRef = joins.CurrentRef;
					}
				}
				joins.CurrentRef = joinref;
				sqlexpr.CurrentPath = joinref.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}
			#region disable-methods
			/// <summary>
			/// Options are this class's own catalogue with backtracking, so the chain can continue
			/// with any group member or another UpperRef.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortToken> T = UserGroupRepoBase.GetSortOptions(true);
				List<SortNode> l = new List<SortNode>();
				foreach (SortToken t in T)
				{
					l.Add(t.Node);
					t.Node.IsTopChain = false;
				}
				_thenBys = l.ToArray();
			}
			#endregion
		}
		
		/// <summary>
		/// Navigation node for UserGroupTypeRef, the group's type; it works like
		/// Application_RefSort.
		/// </summary>
		public class UserGroupTypeRefSort : SortNode
		{
			#region Constructors
			
			public UserGroupTypeRefSort()
			{
				IsEntityAccess = true;
				IsTopChain = false;
			}
			
			public UserGroupTypeRefSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsEntityAccess = true;
				IsItemNamed = isnamed;
				IsTopChain = false;
			}
			public override SortNode CreateNode()
			{
				return new UserGroupTypeRefSort();
			}
			
			public override SortNode CreateCopy()
			{
				SortNode n = base.CreateCopy();
				(n as UserGroupTypeRefSort).set = set;
				return n;
			}
			
			private SortNode _next = null;
			
			protected UserGroupTypeRepoBase set = null;
			#endregion
			
			#region Properties
			
			public override string Name	{ get { return "UserGroupTypeRef"; } }
			public override string Property	{ get { return "UserGroupTypeRef"; } }
			public override SortNode Next { get { return _next; } set { _next = value; } }
			
			#endregion
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node != null && node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Forwards to Next through d.UserGroupTypeRef, or the current accessor followed by
			/// that member.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if (Next != null)
				{
					Expression accessor;
					ParameterExpression param;
					if ( Provider.p == null )
						param = Expression.Parameter (typeof(T), "d");
					else
						param = Provider.p;
					if ( Provider.Accessor == null )
						accessor = Expression.PropertyOrField(param, "UserGroupTypeRef");
					else
						accessor = Expression.PropertyOrField(Provider.Accessor, "UserGroupTypeRef");
					
					Next.Provider.p = param;
					Next.Provider.Accessor = accessor;
					Next.Append (param, accessor, ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Nested form: extends cac by UserGroupTypeRef before handing it on.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if (Next != null)
				{
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "UserGroupTypeRef");
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append (p, cac, ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Same join handling as Application_RefSort, with the UserGroupTypeRef member name as
			/// the lookup key.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo joinref; 
				if ( joins.CurrentRef == null )
				{
					joinref = joins.RefRoots.Where(d => d.MemberRef == "UserGroupTypeRef").SingleOrDefault();
					if ( joinref == null )
					{
						// The join pairs UserGroupTypes.ID with UserGroups.GroupTypeID.
						joinref = new SetRefInfo() { JointSetPath_=rspecs.mapSchema("dbo"),
								 JointSetName_= "UserGroupTypes",
								 JointKeys_=new string[] {"ID"},
								 CurrSetPath_= rspecs.mapSchema("dbo"),
								 CurrSetName_= "UserGroups",
								 CurrKeys_=new string[] {"GroupTypeID"}, MemberRef = "UserGroupTypeRef" };
						joins.RefRoots.Add(joinref);
					}
				}
				else
				{
					joinref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserGroupTypeRef").SingleOrDefault();
					if ( joinref == null )
					{
						joinref = new SetRefInfo() { JointSetPath_=rspecs.mapSchema("dbo"),
								 JointSetName_= "UserGroupTypes",
								 JointKeys_=new string[] {"ID"},
								 CurrSetPath_= rspecs.mapSchema("dbo"),
								 CurrSetName_= "UserGroups",
								 CurrKeys_=new string[] {"GroupTypeID"}, MemberRef = "UserGroupTypeRef" };
						joins.CurrentRef.ChildRefs.Add(joinref);
						joinref.ParentRef = joins.CurrentRef;
					}
				}
				joins.CurrentRef = joinref;
				sqlexpr.CurrentPath = joinref.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}
			#region disable-methods
			/// <summary>
			/// Options come from the group-type set's catalogue with backtracking; each is marked
			/// as not top of the chain.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortToken> T = UserGroupTypeRepoBase.GetSortOptions(true);
				List<SortNode> l = new List<SortNode>();
				foreach (SortToken t in T)
				{
					l.Add(t.Node);
					t.Node.IsTopChain = false;
				}
				_thenBys = l.ToArray();
			}
			#endregion
		}
		
        /// <summary>
        /// Current-table node: it leaves any navigation context, so the node after it orders by a
        /// member of the base UserGroup item and its SQL column is qualified with the base table
        /// again.
        /// </summary>
        public class CurrTableSort : CurrTableSortBase
        {
			#region meta-properties

			public override string SetTypeID { get { return "UserGroupSetDS";} }
			
			public override string Name { get { return "CurrentTable"; } }
			
			public override string Property { get { return "CurrentTable"; } }
			
			private SortNode _next = null;
			
			public override SortNode Next { get { return _next; } set { _next = value; } }
			/// <summary>
			/// Marked as entity access, so the completion helpers ask for a member after it rather
			/// than a direction.
			/// </summary>
			public CurrTableSort()
			{
				IsEntityAccess = true;
			}

			public override SortNode CreateNode()
			{
				return new CurrTableSort();
			}

			#endregion

			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				this.Append<T>(ref Enum, out node, out Suc);
				if ( node != null && node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// The navigation accessor is cleared before forwarding, so Next builds its key
			/// directly on the parameter, for example d.GroupName rather than d.UpperRef.GroupName.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if (Next != null)
				{
					Next.Provider.p = Provider.p;
					Next.Provider.Accessor = null;
					Next.Append(ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// The incoming accessor cac is ignored; only the parameter is passed on, and the key
			/// again reads the base item.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if (Next != null)
				{
					Next.Provider.p = p;
					Next.Provider.Accessor = null;
					Next.Append(ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Clears the current join and path, so following columns use the base table's
			/// schema-qualified name.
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
	}
	
	#endregion
}
