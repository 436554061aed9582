/*
 * Exposes a NotificationTaskSchedule repository as an abstract base: subclasses supply storage
 * through the abstract members, and the static and nested code here turns token lists into sort
 * chains, filters, LINQ queries and SQL text. A caller's order tokens go through BuildSorter,
 * which matches the first token against GetSortOptions and walks ThenBys for the rest. Filter text
 * is parsed by the lead token's provider, then compiled and cached by InitQuery. A provider's
 * GenQuery (in-memory or IQueryable) or RepoSqlQuery (SQL) then adds key tie-breakers, a
 * continuation predicate built from the last item seen, and the cached filter. The predicate
 * caches and the global filter are static, shared by every provider instance, so InitGlobalFilter
 * clears cached predicates and InitQuery must run again afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.IO;
using System.Reflection;
using GarreLix.RDB.Data.MembershipPlus.Resources;


namespace GarreLix.RDB.Data.MembershipPlus 
{
	/// <summary>
	/// Abstract base that also implements IJointSet; its static members (GetSortOptions,
	/// BuildSorter, NextSorters, NextFilters) work without an instance, while data access is left
	/// to subclasses.
	/// </summary>
	public abstract class NotificationTaskScheduleRepoBase : IJointSet
	{
		/// <summary>
		/// Backing field for RDBContext; it is set and read only through that property.
		/// </summary>
		MembershipPlusRepoBase agt;
		
		/// <summary>
		/// Plain pass-through to agt with no checks or defaults, so it stays null until a caller
		/// assigns it.
		/// </summary>
		public MembershipPlusRepoBase RDBContext
			{ get { return agt; }
				set { agt = value; } }
		#region Repo-Interface
		
		public abstract string NextJoin(string membname, string psetid);
		
		public abstract bool RepoDoesExist(CallContext cntx);
		
		public abstract NotificationTaskScheduleUpdateResult RepoAddOrUpdate(CallContext cntx, NotificationTaskSchedule entity);
		
		public abstract void RepoRemove(CallContext cntx, NotificationTaskSchedule entity);
		
		/// <summary>
		/// Entities are addressed by the pair EventID and NotificationID; the default sort in
		/// GetRepoQuery uses the same two columns in the same order.
		/// </summary>
		public abstract NotificationTaskSchedule RepoLookupByKey(CallContext cntx, string _EventID, string _NotificationID);
		
		public abstract NotificationTaskSchedule RepoLoadEntityGraphRecurs(CallContext cntx, string _EventID, string _NotificationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
		
		public abstract List<NotificationTaskSchedule> RepoLookupByNature(CallContext cntx, string _EventID, string _NotificationID);
		
		/// <summary>
		/// GetEntityProperty calls this through a freshly created repo when an entity's
		/// EventCalendarRef is still null, so the parent calendar is loaded on demand.
		/// </summary>
		public abstract EventCalendar LoadUpperEventCalendarRef(CallContext cntx, NotificationTaskSchedule entity);
		
		/// <summary>
		/// Called from GetEntityProperty to fill MemberNotificationRef when it has not been loaded
		/// yet.
		/// </summary>
		public abstract MemberNotification LoadUpperMemberNotificationRef(CallContext cntx, NotificationTaskSchedule entity);
		
		/// <summary>
		/// Called from GetEntityProperty only when AssignerID is non-null and UserRef is still
		/// null.
		/// </summary>
		public abstract User LoadUpperUserRef(CallContext cntx, NotificationTaskSchedule entity);
		
		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
		
		/// <summary>
		/// The SortToken passed here is the lead token that GetRepoQuery returns, whose provider
		/// already holds the compiled filter.
		/// </summary>
		public abstract IEnumerable<NotificationTaskSchedule> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
		
		public abstract IEnumerable<NotificationTaskSchedule> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
		
		public abstract long RepoConstraintQueryCount(CallContext cntx, NotificationTaskScheduleSetConstraints constraints, SortToken queryptr);
		
		public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, NotificationTaskScheduleSetConstraints[] cnstSets, SortToken queryptr);
		
		public abstract IEnumerable<NotificationTaskSchedule> RepoConstraintQuery(CallContext cntx, NotificationTaskScheduleSetConstraints constraints, SortToken queryptr, int? maxcount = null);
		
		public abstract IEnumerable<NotificationTaskSchedule> RepoConstraintQueryAll(CallContext cntx, NotificationTaskScheduleSetConstraints constraints, SortToken queryptr, int? maxcount = null);
		
		public abstract NotificationTaskSchedulePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, NotificationTaskSchedule prevlast, int? maxblocks = null);
		
		public abstract IEnumerable<NotificationTaskSchedule> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, NotificationTaskSchedule prevlast);
		
		#endregion
		#region Repo-Query
		
		/// <summary>
		/// Returns the lead (first) token of the sort chain, not the last selected node, because
		/// the lead's provider is the one that runs the query and holds the filter. A null qexpr is
		/// replaced by an order on EventID then NotificationID with no filter tokens. lead is only
		/// set when at least one order token is present.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr, NotificationTaskScheduleSet set)
		{
			if(qexpr == null) // default order
			{
				qexpr = new QueryExpresion();
				qexpr.OrderTks = new List<QToken>();
				qexpr.OrderTks.Add(new QToken(){TkName = "EventID"});
				qexpr.OrderTks.Add(new QToken(){TkName = "NotificationID"});
			}
			// BuildSorter's return value (the last node of the chain) is not needed here; only the
			// lead token that comes back through the out parameter is used.
			SortToken lead;
			BuildSorter(qexpr.OrderTks, out lead);
			// gen filters
			IExpressionNode pexpr = new NotificationTaskScheduleFilter();
			// Filter token names are joined with single spaces, so tokens A, B and C become the
			// text "A B C" that the parser reads.
			string expr = "";
			if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0) {
				foreach (QToken token in qexpr.FilterTks) expr += (expr == "" ? "" : " ") + token.TkName;			    
			}
			// The set's own filter is always ANDed in: with expr "a" and SetFilter "b" the result
			// is "( a ) && ( b )"; with no user tokens the set filter is used alone.
			if (!String.IsNullOrEmpty(set.SetFilter)) // combine global filter
			{
				if (String.IsNullOrEmpty(expr)) expr = set.SetFilter;
				else expr = "( "+expr+" ) && ( "+set.SetFilter+" )";
			}
			IExpressionNode res;
			if (expr != "")
			{
			    // ParseBlock is given the root node; the text is accepted only when the node it
			    // hands back is that same root, and any other result raises.
			    res = lead.Provider.ParseBlock(pexpr, expr);
				if (res != pexpr) 
				    throw new Exception("filter expression error");
				(lead.Provider as QueryProvider).InitQuery(pexpr);
			}
			return lead;
		}
		
		// for rpc client
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			// Builds new tokens on every call, so direction or selection flags set on them by
			// _buildSorter do not carry over between calls. res collects the seven top-level
			// choices; cpath collects four key tokens that are handed to the navigation providers.
			List<SortToken> res = new List<SortToken>();
			List<SortToken> cpath = new List<SortToken>();
		    
		    SortToken sm_0, sm_1, sm_2, sm_3, sm_4;
			// sm_0 and sm_2 go only into cpath, while sm_1 and sm_3 go into both lists; each token
			// gets its own index as the last constructor argument.
			sm_0 = new SortToken(new QueryFromEventID(new string[] { "NotificationID" }),
				new EventIDSort(false, false, false), 0); cpath.Add(sm_0);
			sm_1 = new SortToken(new QueryFromEventID(new string[] { "NotificationID" }), new EventIDSort(false, false, false), 1);
			cpath.Add(sm_1); res.Add(sm_1);
			sm_2 = new SortToken(new QueryFromNotificationID(new string[] { "EventID" }), 
				new NotificationIDSort(false, false, false), 2); cpath.Add(sm_2);
			sm_3 = new SortToken(new QueryFromNotificationID(new string[] { "EventID" }), new NotificationIDSort(false, false, false), 3);
			cpath.Add(sm_3); res.Add(sm_3);
			// Scalar providers receive the names of the other key columns as their keys: EventID
			// sorts tie-break on NotificationID, and AssignDate tie-breaks on both key columns.
			sm_4 = new SortToken(new QueryFromAssignDate(new string[] { "EventID", "NotificationID" }), 
				new AssignDateSort(false, false, false), 4); res.Add(sm_4);
			// The first constructor flag is IsNullable; it is true only for AssignerID and
			// UserRef, matching the null checks on AssignerID in GetEntityProperty.
			SortToken barrier_0 = new SortToken(new QueryFromAssignerID(new string[] { "EventID", "NotificationID" }), new AssignerIDSort(true, false, false), 5);
			res.Add(barrier_0);
			// Navigation providers receive cpath, so after ordering by a related entity's column
			// they append the EventID and NotificationID orders from these tokens. cpath holds two
			// tokens for each key column.
			res.Add(new SortToken(new QueryFromEventCalendarRef(cpath.ToArray()), new EventCalendarRefSort(false, false, false), 6));
			res.Add(new SortToken(new QueryFromMemberNotificationRef(cpath.ToArray()), new MemberNotificationRefSort(false, false, false), 7));
			res.Add(new SortToken(new QueryFromUserRef(cpath.ToArray()), new UserRefSort(true, false, false), 8));
			
			return res;
		}
		
		/// <summary>
		/// Removes comma tokens in place, so the caller's list is changed. Each pass either removes
		/// at j or advances j, so j plus the number of removals equals i and l[j] stays in range.
		/// Example: ["EventID", ",", "asc"] keeps index 0, removes index 1, then keeps "asc" at the
		/// new index 1, giving ["EventID", "asc"].
		/// </summary>
		private static void trimOrderExpr(List<QToken> l)
		{
			int ct = l.Count, j = 0; 
			for(int i = 0; i < ct; i++) 
				if(l[j].TkName.Trim() == ",") l.RemoveAt(j);
				else j++;
		}
		
		/// <summary>
		/// Same as _buildSorter, but drops the flag that says whether the last token was a
		/// direction.
		/// </summary>
		public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
		{
			bool ignore;
			return _buildSorter(sorters, out ignore, out lead);
		}
		
		/// <summary>
		/// The first token must name one of the GetSortOptions choices; each later token is either
		/// "asc"/"desc", which sets the direction of the current node, or the name of one of the
		/// current node's ThenBys, which moves the walk to that node. An unknown name raises "sort
		/// syntax error". An empty list returns null with lead null. Example: ["AssignDate",
		/// "desc", "EventID"] gives lead AssignDate with the descending direction, returns the
		/// EventID then-by, and sets IsDir false.
		/// </summary>
		public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
		{
			SortToken curr = null;
			lead = null;
			// Commas are stripped first so that only names and directions remain to be walked.
			trimOrderExpr(sorters);
			int i = 0;
			IsDir = false;
			while(i < sorters.Count)
			{
				if(i == 0)
				{
				    List<SortToken> res = GetSortOptions(false);
					// Column names are matched case-sensitively, while asc and desc are matched
					// case-insensitively below.
					curr = res.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
					if(curr == null)
						throw new Exception("sort syntax error");
					lead = curr;
				}
				else
				{
					// handle asc
					if(sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
					{
						// Directions[0] is used for asc and Directions[1] for desc; a direction
						// token as the very first token never reaches here because i == 0 is
						// always treated as a column name.
						curr.CurrDir = sorters[i].TkName.ToLower() == "asc" ? curr.Directions[0] : curr.Directions[1];
						IsDir = true;
					}
					else
					{
						curr = curr.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
						if(curr == null)
							throw new Exception("sort syntax error");
						IsDir = false;
					}
				}
				i++;
			}
			
			// Only the final node of the walk is marked as selected.
			if(curr != null) curr.IsNodeSelected = true;
			return curr;
		}
		
		// options for rpc & portal, including direction options by ref
		public static TokenOptions NextSorters(List<QToken> sorters)
		{
		    // Offers the next valid sort tokens for a client building an order step by step. With
		    // nothing parsed it offers the top-level choices. After a direction, or after a
		    // navigation node, it offers the current node's ThenBys and lets the expression be
		    // closed. After a plain column it offers only asc and desc.
		    bool isdir;
		    SortToken curr, lead;
			curr = _buildSorter(sorters, out isdir, out lead);
			bool entityAccess = false;
			IEnumerable<SortToken> tb;
			if(curr == null)
				tb = GetSortOptions(false);
			else
			{
				// For a parsed chain, the candidates are the current node's then-bys; entityAccess
				// records whether that node is a navigation.
				tb = curr.ThenBys;
				entityAccess = curr.IsEntityAccess;
			}
			
		    TokenOptions res1;
		    
		    res1 = new TokenOptions();
		    res1.Hint = "";
			res1.CanBeClosed = false;
			res1.Options = new List<QToken>();
			// Example: ["EventID", "asc"] has isdir true, so EventID's then-bys are listed;
			// ["EventID"] alone falls through to the asc/desc branch.
			if(curr == null || isdir || curr.IsEntityAccess)
			{
				foreach (SortToken d in tb)
				{
					// Behind a navigation the current-table option is skipped, since it points
					// back to this set rather than into the related one.
					if(entityAccess && d.Node is CurrTableSortBase)
						continue;
					QToken no1 = new QToken();
					no1.TkName = d.Name;
					// Current-table nodes are shown as "this"; every other option uses its display
					// label.
					if(d.Node is CurrTableSortBase)
						no1.DisplayAs = "this";
					else no1.DisplayAs = d.DisplayLabel;
					no1.IsEntityAccess = d.IsEntityAccess;
					res1.Options.Add(no1);
				}
				// The expression can only be closed once a lead exists, and the text shown is the
				// lead's full sort expression code.
				if(lead != null)
				{
					res1.CurrentExpr = lead.SortExprCode;
					res1.CanBeClosed = true;
				}
			}
			else
			{
				// A column was just chosen without a direction, so only the two direction tokens
				// are offered, flagged IsExternal, and CanBeClosed stays false.
				QToken no1 = new QToken();
				no1.TkName = "asc";
				no1.DisplayAs = StringResources.Ascending;
				no1.IsExternal = true;
				res1.Options.Add(no1);
				
				no1 = new QToken();
				no1.TkName = "desc";
				no1.DisplayAs = StringResources.Descending;
				no1.IsExternal = true;
				res1.Options.Add(no1);
			}
			return res1;
		}
		
		/// <summary>
		/// Offers completions for a filter being typed. The existing filter tokens are re-parsed
		/// with the sort's lead provider, and MatchOps on the typed fragment yields candidate
		/// tokens and a hint; a failed parse or match raises "syntax error". The result can be
		/// closed only when parsing ended back at a completed root FilterExpr, and a ")" option is
		/// added while an enclosing group is still open.
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
		{
		    SortToken lead;
			// The sort is rebuilt only to reach the lead provider, whose parser and InitQuery are
			// used below.
			BuildSorter(qexpr.OrderTks, out lead);
			IExpressionNode pexpr = new NotificationTaskScheduleFilter();
			string expr = "";
			QToken last = null;
			foreach (QToken t in qexpr.FilterTks) 
			{
			    QToken token = t;
			    expr += (expr == "" ? "" : " ") + token.TkName; 
				last = token;
			}
			IExpressionNode res = lead.Provider.ParseBlock(pexpr, expr);
			List<TextToken> tkRes;
			string hint;
			// TrimStart with an empty char array strips leading white space only; matching always
			// starts at position 0 of the trimmed fragment.
			if(res == null || !res.MatchOps(0, tkstr.TrimStart(new char[] { }), out tkRes, out hint))
				throw new Exception("syntax error");
			TokenOptions opt = new TokenOptions();
			opt.Hint = hint;
			// Closing needs three things: parsing ended at the root node, the root is a
			// FilterExpr, and that expression reports itself completed.
			opt.CanBeClosed = res == pexpr && res is FilterExpr && (res as FilterExpr).IsCompleted;
			if(opt.CanBeClosed && qexpr.FilterTks.Count > 0)
			{
			    QueryProvider repo = (lead.Provider as QueryProvider);
				// refresh true recompiles and replaces any cached predicate for this node, so
				// FilterExprCode reflects the current text; this also sets the lead provider's
				// current filter.
				repo.InitQuery(res, true);
				opt.CurrentExpr = repo.FilterExprCode;
			}
			opt.Options = new List<QToken>();
			foreach (TextToken r in tkRes)
			{
			    TextToken t = r;
				QToken tk = new QToken() { TkType = t.TokenType.ToString(), TkName = t.Token_, DisplayAs = t.Token_ };
				opt.Options.Add(tk);
			}
			// With no candidates, the client is told to quote the next input when the hint is the
			// string-value hint.
			if(opt.Options.Count == 0)
				opt.QuoteVal = hint == StringResources.StrValHint; // implicit entrance for raw string
			else if
			(res is FilterExpr && last != null && last.TkName != "(")
			{
				// Walks up from the node where parsing stopped; the first enclosing group found
				// adds a single ")" option, and the loop stops there so nested groups add only
				// one. A last token of "(" skips this, since a group cannot close right after
				// opening.
				IExpressionNode t = res;
				for(; t != null; t = t.Parent_)
					if(t is FilterExpr && (t as FilterExpr).IsGroup)
					{
						opt.Options.Add(new QToken() { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
						break;
					}
			}
			return opt;
		}
		
		#endregion
		#region Repo-Internal-Implementation
		/// <summary>
		/// Shared base that fixes both set ids to this set; QueryProvider and its per-column
		/// subclasses derive from it.
		/// </summary>
		public abstract class QueryProviderBase : QueryGenerator
		{
			public override string SetTypeID
				{ get { return "NotificationTaskScheduleSetDS"; } }
				
			public override string ParentSetTypeID
				{ get { return "NotificationTaskScheduleSetDS"; } }
		}
		// current-table provider with no navi-props
		public class CurrentTableQueryProvider : QueryGenerator
		{
			/// <summary>
			/// CurrentTableQueryProvider reports this set for both ids. It has no parser, and its
			/// property lookups stand in for the current row while delegating deeper nodes to the
			/// next provider in the chain.
			/// </summary>
			public override string SetTypeID
				{ get { return "NotificationTaskScheduleSetDS"; } }
			
			public override string ParentSetTypeID
				{ get { return "NotificationTaskScheduleSetDS"; } }
			
			/// <summary>
			/// Returns no parser, so filter text cannot be parsed through this provider.
			/// </summary>
			public override IExpressionNode CreateParser()
				{ return null; }
		    
		    SortToken[] _keys = null;
			public CurrentTableQueryProvider(SortToken[] keys)
				{ _keys = keys; }

			public override QueryGenerator CreateCopy()
			{
				// The copy keeps the same parameter p and shares the same _keys array instance.
				return new CurrentTableQueryProvider(_keys) { p = p }; // return a clone of provider
			}
			
			// expression stub
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				// A bare name resolves to an empty string that still counts as a successful
				// expression, and it costs one step.
				suc = true;
				expr = true;
				steps++; // save one simplest step
				return "";
			}
			// hold original sort path
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				steps++; // save one simplest step
				// Counts one step, then hands the node's next then-by to that then-by's own
				// provider, so the text comes from the real column provider.
				return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
			}
			
			// hold original sort path
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				steps++; // save one simplest step
				return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
			}
		}

		/// <summary>
		/// Base for the providers of each sortable column or navigation. It holds filter state per
		/// instance, static caches shared by all providers of this entity type, and the builders
		/// for continuation predicates, property text and SQL. Subclasses supply GenQuery.
		/// </summary>
		public abstract class QueryProvider : QueryProviderBase
		{
		    public QueryProvider() { }

			public abstract IEnumerable<NotificationTaskSchedule> GenQuery(CallContext cntx, NotificationTaskSchedule lastItem, out bool suc);

			/// <summary>
			/// _keys holds column names used as tie-breakers by scalar providers; navigation
			/// providers fill _skeys with key tokens instead, and RepoSqlQuery derives _keys from
			/// their names when needed.
			/// </summary>
			protected string[] _keys = null;
			protected SortToken[] _skeys = null;
			
			/// <summary>
			/// Parameter reused when no current filter exists. Keeping the same parameter object
			/// across calls lets GenSeqPredicates reuse its cached entry, since that cache is
			/// discarded when the stored parameter differs.
			/// </summary>
			protected ParameterExpression curr_lambda_para = null;
			
			/// ///
			/// Function-Expressions
			/// filter out invalid items
			#region Query-Filters
			protected IExpressionNode LocalFilterExpr = null; // for both filter and seq
			public IExpressionNode CurrFilterExpr = null;
			public IExpressionNode BuildinFilterExpr = null;
			
			/// <summary>
			/// Expression form of the active filter, used with IQueryable sources; _currFilter0 is
			/// its compiled delegate for in-memory sequences.
			/// </summary>
			protected Expression<Func<NotificationTaskSchedule, bool>> _currFilter = null;
			protected Func<NotificationTaskSchedule, bool> _currFilter0 = null;
			/// <summary>
			/// Text produced when the filter is output; it is cached and restored together with the
			/// predicate.
			/// </summary>
			public string FilterExprCode = "";
			
			/// <summary>
			/// Stands in as the Predicates key when there is no filter, because a Dictionary does
			/// not accept null keys. Predicates entries are [expression, code text, compiled
			/// delegate]; SeqFilters entries are [expression, compiled delegate, parameter, parser
			/// root].
			/// </summary>
			private static IExpressionNode _nullExprKey = new NotificationTaskScheduleFilter();
			
			/// predicates mapped by filter exprs
			protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
			//global filter call for every query
			protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();
			/// <summary>
			/// Global filter shared by every provider of this entity type, built up by
			/// InitGlobalFilter; BuildinFilter0 is its compiled form.
			/// </summary>
			protected static Expression<Func<NotificationTaskSchedule, bool>> BuildinFilter = null;
			protected static Func<NotificationTaskSchedule, bool> BuildinFilter0 = null;
			#endregion
			
			/// ///
			/// Data-Features
			#region Query-Sources
			private IEnumerable<NotificationTaskSchedule> _source = null;
			/// <summary>
			/// Sequence that GenQuery orders and filters; IQueryable sources keep expression trees
			/// for the query provider, while other sequences use compiled delegates.
			/// </summary>
			public IEnumerable<NotificationTaskSchedule> Source
				{ get { return _source; } set { _source = value; } }
			
			public bool IsMainList
				{ get { return true; } }
			#endregion
			
			/// ///
			/// Expression-Logics
			/// predicates filtration 
			#region Query-Expression
			public override IExpressionNode CreateParser()
				{ return new NotificationTaskScheduleFilter(); }
			
			/// <summary>
			/// Builds the predicate that continues a sequence after lastItem. A null lastItem
			/// yields null with suc true, meaning no continuation. Otherwise the filter text from
			/// GetSeqFilterExpression is parsed with a new parser and output with lastItem as a
			/// constant, then compiled. The result is cached in SeqFilters under
			/// "EventID_NotificationID_(text)": for EventID E1, NotificationID N7 and text F the
			/// key is "E1_N7_(F)".
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, NotificationTaskSchedule lastItem, string[] Keys, ParameterExpression d,
				out Expression<Func<NotificationTaskSchedule, bool>> pred, out Func<NotificationTaskSchedule, bool> pred0, out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;
				IExpressionNode pexpr1 = null; 
				string lkey;
				if(lastItem != null)
				{
					string filterexpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
					if(!suc) return null;
					lkey = lastItem.EventID + "_" + lastItem.NotificationID + "_(" + filterexpr + ")";
					ArrayList preds;
					// The lock covers the whole if/else that follows, so lookup, rebuild and store
					// happen as one step.
					lock(SeqFilters)
					if(!SeqFilters.TryGetValue(lkey, out preds) || (preds[2] as ParameterExpression) != d)
					{
						IExpressionNode pexpr0 = CreateParser();
						IExpressionNode pres0 = ParseBlock(pexpr0, filterexpr);
						// The parse must end back at the new root; anything else sets suc false
						// and returns null.
						if(pres0 != null && pexpr0 == pres0)
						{
							ConstantExpression filtl = Expression.Constant(lastItem);
							string exprCode;
							Expression body = pres0.Output(d, filtl, false, out exprCode);							
							pred = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(body, new ParameterExpression[] { d });
							pred0 = pred.Compile();
							if(preds == null)
							{
								preds = new ArrayList();
								preds.Add(pred);
								preds.Add(pred0);
								preds.Add(d);
								preds.Add(pexpr0);
								// SeqFilters is cleared before adding, so it never holds more than
								// the most recent continuation.
								SeqFilters.Clear();
								SeqFilters.Add(lkey, preds);
							}
							else
							{
								preds[0] = pred;
								preds[1] = pred0;
								preds[2] = d;
								preds[3] = pexpr0;
							}
							pexpr1 = pexpr0;
						}
						else
						{
						    suc = false;
						    return null;
						}
					}
					else // seq filter found and key matched
					{
						pred = preds[0] as Expression<Func<NotificationTaskSchedule, bool>>;
						pred0 = preds[1] as Func<NotificationTaskSchedule, bool>;
						pexpr1 = preds[3] as IExpressionNode;
					}
					return pexpr1;
				}
				else
					return null;
			}
			
			#endregion
			
			#region Entity Property Access
			/// <summary>
			/// Produces expression text for one named property of the last item, used to build
			/// continuation filters. Key columns and AssignerID come back as member paths like
			/// "lastItem.EventID" (with Path prefixed) and expr true. AssignDate comes back as a
			/// literal value with expr false. An unknown name sets suc false.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				
				NotificationTaskSchedule sci = GetItem(item, false);
				
				switch(Name)
				{
					case "EventID":
						term = true;
						return "lastItem." + Path + "EventID";
					case "NotificationID":
						term = true;
						return "lastItem." + Path + "NotificationID";
					case "AssignDate":
						expr = false;
						term = true;
						// Formatted with the invariant culture in yyyy-MM-dd HH:mm:ss.fff form,
						// then the text " Utc" is appended; expr false marks this as a literal
						// rather than a member path.
						return (sci.AssignDate.ToString("yyyy-MM-dd HH:mm:ss.fff",
        					System.Globalization.CultureInfo.InvariantCulture) + " Utc" );
					case "AssignerID": // scalar-offspring
						term = true;
						// A null AssignerID becomes the literal "null", so the continuation
						// compares against null rather than reading the member.
						if(sci.AssignerID == null) { expr = false; return "null"; }
						return "lastItem." + Path + "AssignerID";
				}
				suc = false;
				return "";
			}
			
			/// <summary>
			/// Same as the overload below with Prefix true, so results begin with "lastItem.".
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
				{ return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc); }
			
			/// <summary>
			/// Node-based form of the property text builder. Prefix decides whether "lastItem." is
			/// prepended. For navigation nodes it requires a next node, points the next provider's
			/// Path into the related member, loads the related entity when it is missing, and
			/// recurses with Prefix false. It adds "lastItem." itself only when the child reports
			/// expr true.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				
				// When the previous node is a navigation, the item is the parent entity and only
				// the last Path segment needs to be read.
				NotificationTaskSchedule sci = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
				
				switch(Node.Name)
				{
					case "EventID":
						term = true;
						return (Prefix) ? "lastItem." + Path + "EventID" : Path + "EventID";
					case "NotificationID":
						term = true;
						return (Prefix) ? "lastItem." + Path + "NotificationID" : Path + "NotificationID";
					case "AssignDate":
						expr = false;
						term = true;
						return (sci.AssignDate.ToString("yyyy-MM-dd HH:mm:ss.fff",
        					System.Globalization.CultureInfo.InvariantCulture) + " Utc" );
					case "AssignerID": // scalar-offspring
						term = true;
						if(sci.AssignerID == null) { expr = false; return "null"; }
						return (Prefix) ? "lastItem." + Path + "AssignerID" : Path + "AssignerID";
					case "EventCalendarRef": // navigation-offspring
						// A navigation cannot stand alone as a sort key; without a following node
						// the lookup fails.
						if(Node.CurrThenBy == null)
						{
							suc = false;
							return null; // force drill at least one level, as basic identity
						}
						// identify step in query
						steps++;
						
						string exprpath0 = Node.CurrThenBy.Provider.Path;
						// With Path empty, the child's Path becomes "EventCalendarRef.", so a
						// child following this method's pattern returns "EventCalendarRef." plus
						// its column, and Prefix turns that into "lastItem.EventCalendarRef." plus
						// the column.
						Node.CurrThenBy.Provider.Path = Path + "EventCalendarRef" + ".";
						NotificationTaskSchedule sci0 = sci;
						
						// access table scalar, load tutor entity if lazy-load
						if(cntx != null && sci0.EventCalendarRef == null)
						{
							NotificationTaskScheduleRepoBase repo0 = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateNotificationTaskScheduleRepo();
							sci0.EventCalendarRef = repo0.LoadUpperEventCalendarRef(cntx, sci0);
						}
						
						string exprExpr0;
						string exprPString0;
						if(Prefix)
						{
							exprPString0 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, sci, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
							// Literals from the child, such as formatted dates or "null", must not
							// get the "lastItem." prefix, so expr decides.
							if(expr)
								exprExpr0 = "lastItem." + exprPString0;
							else
								exprExpr0 = exprPString0;
						}
						else
							exprExpr0 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, sci, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
						
						if(!suc)
						    return null;
						return exprExpr0;
					case "MemberNotificationRef": // navigation-offspring
						if(Node.CurrThenBy == null)
						{
							suc = false;
							return null; // force drill at least one level, as basic identity
						}
						// identify step in query
						steps++;
						
						string exprpath1 = Node.CurrThenBy.Provider.Path;
						// Same pattern as EventCalendarRef: the child provider's Path is pointed
						// at "MemberNotificationRef." before it is asked for its property text.
						Node.CurrThenBy.Provider.Path = Path + "MemberNotificationRef" + ".";
						NotificationTaskSchedule sci1 = sci;
						
						// access table scalar, load tutor entity if lazy-load
						if(cntx != null && sci1.MemberNotificationRef == null)
						{
							NotificationTaskScheduleRepoBase repo1 = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateNotificationTaskScheduleRepo();
							sci1.MemberNotificationRef = repo1.LoadUpperMemberNotificationRef(cntx, sci1);
						}
						
						string exprExpr1;
						string exprPString1;
						if(Prefix)
						{
							exprPString1 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, sci, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
							if(expr)
								exprExpr1 = "lastItem." + exprPString1;
							else
								exprExpr1 = exprPString1;
						}
						else
							exprExpr1 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, sci, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
						
						if(!suc)
						    return null;
						return exprExpr1;
					case "UserRef": // scalar-offspring
						if(Node.CurrThenBy == null)
						{
							suc = false;
							return null; // force drill at least one level, as basic identity
						}
						// identify step in query
						steps++;
						
						string exprpath3 = Node.CurrThenBy.Provider.Path;
						Node.CurrThenBy.Provider.Path = Path + "UserRef" + ".";
						NotificationTaskSchedule sci3 = sci;
						
						// access table scalar, load tutor entity if lazy-load
						if(cntx != null && sci3.AssignerID != null && sci3.UserRef == null)
						{
							NotificationTaskScheduleRepoBase repo3 = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateNotificationTaskScheduleRepo();
							sci3.UserRef = repo3.LoadUpperUserRef(cntx, sci3);
						}
						
						string exprExpr3;
						string exprPString3;
						// If there is still no user, the text is the literal "null" with term and
						// expr false, and no child lookup happens.
						if(sci3.UserRef == null) { term = false; expr = false; return "null"; }
						if(Node.CurrThenBy == null)
						{
							term = false;
							exprExpr3 = null;
						}
						else
						{
						    if(Prefix)
						    {
						    	exprPString3 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, sci, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
						    	if(expr) exprExpr3 = "lastItem." + exprPString3;
						    	else exprExpr3 = exprPString3;
						    }
						    else
						    	exprExpr3 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, sci, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
						}
						
						if(!suc)
						    return null;
						return exprExpr3;
				}
				suc = false;
				return "";
			}
			
			/// <summary>
			/// Reaches the entity that this provider's Path points at. An empty Path returns the
			/// item itself. Otherwise the trailing dot is trimmed and the Path is split, so "A.B."
			/// becomes ["A", "B"]. With last true only the final segment is read from the item;
			/// otherwise every segment is read in turn. A result of another type comes back as
			/// null.
			/// </summary>
			protected NotificationTaskSchedule GetItem(object item, bool last)
			{
				if(Path.Trim() == "")
					return item as NotificationTaskSchedule;
				string[] path = Path.TrimEnd(new [] { '.' }).Split(new [] { '.' });
				object o = item;
				if(last)
				{
					PropertyInfo p = o.GetType().GetProperty(path[path.Length - 1]);
					o = p.GetValue(o, null);
				}
				else
				{
					for(int i = 0; i < path.Length; i++)
					{
						PropertyInfo p = o.GetType().GetProperty(path[i]);
						o = p.GetValue(o, null);
					}
				}
				return o as NotificationTaskSchedule;
			}
			#endregion

			/// ///
			/// Query-Execution
			/// Linq And Sql
			/// predicates filtration 
			#region Query-Features
			// filter expression available
			public void InitQuery(IExpressionNode pexpr)
				{ InitQuery(pexpr, false); }
			
			/// <summary>
			/// Sets the active filter from pexpr, using the static Predicates cache unless refresh
			/// forces a rebuild. The new local predicate is merged with the global BuildinFilter:
			/// without a global filter it is used alone; with one it becomes (!IsRecorded ||
			/// global) &amp;&amp; local; with only the global filter it is !IsRecorded || global.
			/// The lock covers both the lookup and the store.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				LocalFilterExpr = pexpr;
				ArrayList pres;
				IExpressionNode pkey = pexpr != null ? pexpr : _nullExprKey; // to query all
				lock(Predicates)
				if(refresh || !Predicates.TryGetValue(pkey, out pres))
				{
					pres = new ArrayList();
					Expression<Func<NotificationTaskSchedule, bool>> predx = null;
					if(pexpr != null)
					{
						// local buildin filter
						ParameterExpression d = BuildinFilter == null ? Expression.Parameter(typeof(NotificationTaskSchedule), "d") :
							BuildinFilter.Parameters[0];
						Expression body = pexpr.Output(d, out FilterExprCode);
						predx = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(body, new ParameterExpression[] { d });
					}
					else 
						predx = null; // find all
					// global buildin filter
					if(BuildinFilter == null)
					{
						_currFilter = predx;
						_currFilter0 = (_currFilter == null ? null : _currFilter.Compile());
					}
					else if(predx != null)
					{
						// merge filters
						ParameterExpression d0 = BuildinFilter.Parameters[0];
						// Items whose IsRecorded is false pass the global part regardless of its
						// condition.
						UnaryExpression ux = Expression.Not(Expression.PropertyOrField(d0, "IsRecorded"));
						BinaryExpression bex0 = (Expression.OrElse(ux, BuildinFilter.Body));
						_currFilter = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(Expression.AndAlso(bex0, predx.Body), new ParameterExpression[] { d0 });
						_currFilter0 = (_currFilter.Compile());
					}
					else
					{
						ParameterExpression d0 = BuildinFilter.Parameters[0];
						UnaryExpression ux = Expression.Not(Expression.PropertyOrField(d0, "IsRecorded"));
						BinaryExpression bex0 = (Expression.OrElse(ux, BuildinFilter.Body));
						_currFilter = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(bex0, new ParameterExpression[] { d0 });
						_currFilter0 = (_currFilter.Compile());
					}
					// Stored in the order expression, code text, compiled delegate; the cache-hit
					// branch reads them back by the same indices.
					pres.Add(_currFilter);
					pres.Add(FilterExprCode);
					pres.Add(_currFilter0);
					
					// A miss, or a refresh of an absent key, adds an entry; a refresh of an
					// existing key replaces it.
					if(!refresh || !Predicates.ContainsKey(pkey))
						Predicates.Add(pkey, pres);
					else Predicates[pkey] = pres;
				}
				else
				{
					_currFilter = pres[0] as Expression<Func<NotificationTaskSchedule, bool>>;
					FilterExprCode = pres[1] as string;
					_currFilter0 = pres[2] as Func<NotificationTaskSchedule, bool>;
				}
				CurrFilterExpr = pexpr;
			}
			
			// constraint filter expression
			public static string InitGlobalFilter(IExpressionNode pexpr)
			{
				// Extends the process-wide global filter and returns the code text of the new part
				// only. A null pexpr removes the global filter and returns "". Each non-null call
				// ANDs onto the existing body with the same parameter, so filters accumulate until
				// reset. Predicates is cleared in both cases because its cached entries embed the
				// old global filter, so providers must call InitQuery again afterwards.
				if(pexpr == null)
				{
					if(Predicates != null)
						lock(Predicates) Predicates.Clear();
					BuildinFilter = null;
					BuildinFilter0 = null;
					return "";
				}
				if(Predicates != null)
					lock(Predicates) Predicates.Clear();
				string exprcode;
				if(BuildinFilter == null)
				{
					ParameterExpression d = Expression.Parameter(typeof(NotificationTaskSchedule), "d");
					Expression body = pexpr.Output(d, true, out exprcode);
					BuildinFilter = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(body, new ParameterExpression[] { d });
					BuildinFilter0 = BuildinFilter.Compile();
				}
				else
				{
					ParameterExpression d = BuildinFilter.Parameters[0];
					Expression body = pexpr.Output(d, true, out exprcode);
					BinaryExpression bex = (Expression.AndAlso(BuildinFilter.Body, body));
					BuildinFilter = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(bex, new ParameterExpression[] { d });
					BuildinFilter0 = BuildinFilter.Compile();
				}
				return exprcode;
			}
			
			/// <summary>
			/// Drops one cached predicate so the next InitQuery for that node rebuilds it.
			/// </summary>
			public void RemoveFilter(IExpressionNode key)
				{ lock(Predicates) Predicates.Remove(key); }
			
			/// <summary>
			/// Builds SQL for the current query: ORDER BY terms from the sort chain plus key
			/// tie-breakers, joins in the SetRefTree, and a WHERE part combining the continuation
			/// after lastItem, the current filter and the context filter for this entity. With all
			/// three present the filter reads "( seq ) And ( filter ) And ( ctx )"; without the
			/// current filter it reads "( seq ) And ( ctx )".
			/// </summary>
			public SqlQueryExpr RepoSqlQuery(CallContext cntx, NotificationTaskScheduleRepoBase repo, IRepoSpecs rspecs, NotificationTaskSchedule lastItem, out bool suc, out SetRefTree joins)
			{
				// Navigation providers hold key tokens only; their names are copied into _keys
				// once so the tie-breaker logic below can match by name.
				if(_keys == null && _skeys != null)
				{
					List<string> keys = new List<string>();
					foreach(SortToken t in _skeys)
						keys.Add(t.Name);
					_keys = keys.ToArray();
				}
			    suc = true;
				SqlQueryExpr res = new SqlQueryExpr();
				joins = new SetRefTree();
				Sorter.ToSql(cntx, rspecs, res, joins);
				// append ordering
				if(_keys != null && _keys.Length > 0)
				{
					// Key columns become extra order terms only when they are then-bys of the
					// sorter that the chosen path does not already contain; navigation nodes, and
					// nodes reached through one, are skipped.
					SortToken[] same = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)).ToArray();
					SortToken[] after = Sorter.ForwardPath;
					foreach(SortToken curr in same)
					{
						if(curr.IsEntityAccess || (curr.PrevBy != null && curr.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach(SortToken group in after)
						{
						    if(group.Name == curr.Name)
							{
								found = true;
								break;
							}
						}
						if(!found)
						{
							// Tie-breakers take the lead's direction, so a descending sort orders
							// its key columns descending as well.
							curr.CurrDir = Sorter.CurrDir; // mono order
							curr.ToSql(cntx, rspecs, res, joins);
						}
					}
				}
				// append filters and seqs
				Expression<Func<NotificationTaskSchedule, bool>> pred = null;
				Func<NotificationTaskSchedule, bool> pred0 = null; ;
				// append filters
				ParameterExpression d2 = _currFilter != null
					? _currFilter.Parameters[0] : curr_lambda_para = (curr_lambda_para != null ? curr_lambda_para
						: Expression.Parameter(typeof(NotificationTaskSchedule), "d"));
				IExpressionNode seqfor = GenSeqPredicates(cntx, lastItem, _keys, d2, out pred, out pred0, out suc);
				if(!suc) return null;
				if(seqfor != null)
				{
					string code;
					// The continuation is written straight into res, and any other filters are
					// then wrapped around it in parentheses.
					seqfor.ToSql(cntx, rspecs, res, joins, lastItem, false, out code);
					if(CurrFilterExpr != null)
					{
					    SqlQueryExpr curr = new SqlQueryExpr();
					    CurrFilterExpr.ToSql(cntx, rspecs, curr, joins, lastItem, false, out code);
						res.FilterExpr.Insert(0, "( ");
						res.FilterExpr.Append(" ) And ( " + curr.FilterExpr + " )");
					}
					// The context filter is used only when the context returns an IExpressionNode
					// for this entity name.
					if(cntx.ContextFilterExpr("NotificationTaskSchedule") != null 
						&& cntx.ContextFilterExpr("NotificationTaskSchedule") is IExpressionNode)
					{
						IExpressionNode cfe = cntx.ContextFilterExpr("NotificationTaskSchedule") as IExpressionNode;
						SqlQueryExpr curr = new SqlQueryExpr();
						cfe.ToSql(cntx, rspecs, curr, joins, lastItem, false, out code);
						
						if(CurrFilterExpr != null)
							res.FilterExpr.Append(" And ( " + curr.FilterExpr + " )");
						else
						{
							res.FilterExpr.Insert(0, "( ");
							res.FilterExpr.Append(" ) And ( " + curr.FilterExpr + " )");
						}
					}
				}
				else if(CurrFilterExpr != null)
				{
					string code;
					// With no continuation, the current filter is written directly and the context
					// filter, if any, is ANDed on.
					CurrFilterExpr.ToSql(cntx, rspecs, res, joins, lastItem, false, out code);
					if(cntx.ContextFilterExpr("NotificationTaskSchedule") != null 
						&& cntx.ContextFilterExpr("NotificationTaskSchedule") is IExpressionNode)
					{
						IExpressionNode cfe = cntx.ContextFilterExpr("NotificationTaskSchedule") as IExpressionNode;
						SqlQueryExpr curr = new SqlQueryExpr();
						cfe.ToSql(cntx, rspecs, curr, joins, lastItem, false, out code);
						res.FilterExpr.Insert(0, "( ");
						res.FilterExpr.Append(" ) And ( " + curr.FilterExpr + " )");
					}
				}
				else if(cntx.ContextFilterExpr("NotificationTaskSchedule") != null 
					&& cntx.ContextFilterExpr("NotificationTaskSchedule") is IExpressionNode)
				{
					IExpressionNode cfe = cntx.ContextFilterExpr("NotificationTaskSchedule") as IExpressionNode;
					string code;
					cfe.ToSql(cntx, rspecs, res, joins, lastItem, false, out code);
				}
				return res;	
			}
			#endregion
			
		}
		#endregion
		#region Local-Provider-Definition
		// instance providers
		public class QueryFromEventID : QueryProvider
		{
			/// <summary>
			/// QueryFromEventID orders by EventID; keys are the other key column names,
			/// NotificationID in the options built by GetSortOptions.
			/// </summary>
			public QueryFromEventID(string[] keys) 
				{ _keys = keys; }
				
			public override QueryGenerator CreateCopy()
			{
				// The copy shares the parameter p and the same keys array.
				return new QueryFromEventID(_keys) { p = p, _keys = _keys }; // return a clone of provider
			}
			
			/// <summary>
			/// Orders Source by EventID in the sorter's direction, then applies the rest of the
			/// chosen chain, then key tie-breakers, then filters. When both a continuation and the
			/// current filter exist they are ANDed: in expression form over the shared parameter,
			/// and in delegate form through pred1. IQueryable results get the expression form so
			/// the query provider can translate it; other sequences get the delegate.
			/// </summary>
			public override IEnumerable<NotificationTaskSchedule> GenQuery(CallContext cntx, NotificationTaskSchedule lastItem, out bool suc)
			{
				
				IEnumerable<NotificationTaskSchedule> result;
				suc = true;
				
				if (Sorter.Ascending)
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).OrderBy<NotificationTaskSchedule, string>(d => d.EventID);
					else
						result = Source.OrderBy(d => d.EventID);
				else
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).OrderByDescending<NotificationTaskSchedule, string>(d => d.EventID);
					else
						result = Source.OrderByDescending(d => d.EventID);
				// The rest of the chain is applied through the then-by node, which uses ThenBy on
				// the already ordered result.
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref result, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					SortToken[] same = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)).ToArray();
					SortToken[] after = Sorter.ForwardPath;
					foreach(SortToken curr in same)
					{
						if(curr.IsEntityAccess || (curr.PrevBy != null && curr.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach(SortToken group in after)
						{
						    if(group.Name == curr.Name)
							{
								found = true;
								break;
							}
						}
						if(!found)
						{
							curr.CurrDir = Sorter.CurrDir; // mono order
							// Appended in the lead's direction, not the node's own, to match the
							// CurrDir set on the line above.
							curr.Node.Append(ref result, Sorter.Ascending, out SortNode next, out suc);
							if(!suc) return null;
						}
					}
				}
				
				// append filters and seqs
				Expression<Func<NotificationTaskSchedule, bool>> pred = null;
				Func<NotificationTaskSchedule, bool> pred0 = null;
				Func<NotificationTaskSchedule, bool> pred1 = null;
				// append filters
				ParameterExpression d2 = _currFilter != null
					? _currFilter.Parameters[0] : curr_lambda_para = (curr_lambda_para != null ? curr_lambda_para
						: Expression.Parameter(typeof(NotificationTaskSchedule), "d"));
				IExpressionNode filterdex = GenSeqPredicates(cntx, lastItem, _keys, d2, out pred, out pred0, out suc);
				if(!suc) return null;
				// When a filter exists, the continuation body and the filter body are joined; this
				// works because d2 is the filter's own parameter in that case.
				if(_currFilter != null)
				{
					// new filter not in branch cache update to repo
					if(pred != null)
					{
						// respect filter expr
						pred = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(Expression.AndAlso(
							pred.Body, _currFilter.Body), new ParameterExpression[] { d2 });
						// The delegate form is combined separately so in-memory sequences need no
						// extra compile.
						pred1 = d => { return (pred0(d) && _currFilter0(d));};
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// With neither a continuation nor a filter, the ordered result is returned
				// unfiltered.
				if(pred != null)
				{
					if(result is IQueryable<NotificationTaskSchedule>)
						result = (result as IQueryable<NotificationTaskSchedule>).Where(pred);
					else
						result = result.Where(pred1 != null ? pred1 : pred0); // branch query cached by branch expr
				}
				
				return result;
			}
		}

		public class QueryFromNotificationID : QueryProvider
		{
			/// <summary>
			/// QueryFromNotificationID orders by NotificationID; its keys name EventID as the
			/// tie-breaker.
			/// </summary>
			public QueryFromNotificationID(string[] keys) 
				{ _keys = keys; }
				
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromNotificationID(_keys) { p = p, _keys = _keys }; // return a clone of provider
			}
			
			/// <summary>
			/// Same pipeline as the EventID provider: primary order on NotificationID, then chain,
			/// tie-breakers and combined filters.
			/// </summary>
			public override IEnumerable<NotificationTaskSchedule> GenQuery(CallContext cntx, NotificationTaskSchedule lastItem, out bool suc)
			{
				
				IEnumerable<NotificationTaskSchedule> result;
				suc = true;
				
				if (Sorter.Ascending)
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).OrderBy<NotificationTaskSchedule, string>(d => d.NotificationID);
					else
						result = Source.OrderBy(d => d.NotificationID);
				else
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).OrderByDescending<NotificationTaskSchedule, string>(d => d.NotificationID);
					else
						result = Source.OrderByDescending(d => d.NotificationID);
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref result, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					SortToken[] same = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)).ToArray();
					SortToken[] after = Sorter.ForwardPath;
					foreach(SortToken curr in same)
					{
						if(curr.IsEntityAccess || (curr.PrevBy != null && curr.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach(SortToken group in after)
						{
						    if(group.Name == curr.Name)
							{
								found = true;
								break;
							}
						}
						if(!found)
						{
							curr.CurrDir = Sorter.CurrDir; // mono order
							curr.Node.Append(ref result, Sorter.Ascending, out SortNode next, out suc);
							if(!suc) return null;
						}
					}
				}
				
				// append filters and seqs
				Expression<Func<NotificationTaskSchedule, bool>> pred = null;
				Func<NotificationTaskSchedule, bool> pred0 = null;
				Func<NotificationTaskSchedule, bool> pred1 = null;
				// append filters
				ParameterExpression d2 = _currFilter != null
					? _currFilter.Parameters[0] : curr_lambda_para = (curr_lambda_para != null ? curr_lambda_para
						: Expression.Parameter(typeof(NotificationTaskSchedule), "d"));
				IExpressionNode filterdex = GenSeqPredicates(cntx, lastItem, _keys, d2, out pred, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					// new filter not in branch cache update to repo
					if(pred != null)
					{
						// respect filter expr
						pred = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(Expression.AndAlso(
							pred.Body, _currFilter.Body), new ParameterExpression[] { d2 });
						pred1 = d => { return (pred0(d) && _currFilter0(d));};
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(pred != null)
				{
					if(result is IQueryable<NotificationTaskSchedule>)
						result = (result as IQueryable<NotificationTaskSchedule>).Where(pred);
					else
						result = result.Where(pred1 != null ? pred1 : pred0); // branch query cached by branch expr
				}
				
				return result;
			}
		}

		public class QueryFromAssignDate : QueryProvider
		{
			/// <summary>
			/// QueryFromAssignDate orders by AssignDate, with both key columns as tie-breakers so
			/// rows with equal dates still have a fixed order.
			/// </summary>
			public QueryFromAssignDate(string[] keys) 
				{ _keys = keys; }
				
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromAssignDate(_keys) { p = p, _keys = _keys }; // return a clone of provider
			}
			
			/// <summary>
			/// Same pipeline as the EventID provider, with a DateTime key selector for the primary
			/// order.
			/// </summary>
			public override IEnumerable<NotificationTaskSchedule> GenQuery(CallContext cntx, NotificationTaskSchedule lastItem, out bool suc)
			{
				
				IEnumerable<NotificationTaskSchedule> result;
				suc = true;
				
				if (Sorter.Ascending)
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).OrderBy<NotificationTaskSchedule, DateTime>(d => d.AssignDate);
					else
						result = Source.OrderBy(d => d.AssignDate);
				else
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).OrderByDescending<NotificationTaskSchedule, DateTime>(d => d.AssignDate);
					else
						result = Source.OrderByDescending(d => d.AssignDate);
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref result, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					SortToken[] same = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)).ToArray();
					SortToken[] after = Sorter.ForwardPath;
					foreach(SortToken curr in same)
					{
						if(curr.IsEntityAccess || (curr.PrevBy != null && curr.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach(SortToken group in after)
						{
						    if(group.Name == curr.Name)
							{
								found = true;
								break;
							}
						}
						if(!found)
						{
							curr.CurrDir = Sorter.CurrDir; // mono order
							curr.Node.Append(ref result, Sorter.Ascending, out SortNode next, out suc);
							if(!suc) return null;
						}
					}
				}
				
				// append filters and seqs
				Expression<Func<NotificationTaskSchedule, bool>> pred = null;
				Func<NotificationTaskSchedule, bool> pred0 = null;
				Func<NotificationTaskSchedule, bool> pred1 = null;
				// append filters
				ParameterExpression d2 = _currFilter != null
					? _currFilter.Parameters[0] : curr_lambda_para = (curr_lambda_para != null ? curr_lambda_para
						: Expression.Parameter(typeof(NotificationTaskSchedule), "d"));
				IExpressionNode filterdex = GenSeqPredicates(cntx, lastItem, _keys, d2, out pred, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					// new filter not in branch cache update to repo
					if(pred != null)
					{
						// respect filter expr
						pred = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(Expression.AndAlso(
							pred.Body, _currFilter.Body), new ParameterExpression[] { d2 });
						pred1 = d => { return (pred0(d) && _currFilter0(d));};
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(pred != null)
				{
					if(result is IQueryable<NotificationTaskSchedule>)
						result = (result as IQueryable<NotificationTaskSchedule>).Where(pred);
					else
						result = result.Where(pred1 != null ? pred1 : pred0); // branch query cached by branch expr
				}
				
				return result;
			}
		}

		public class QueryFromAssignerID : QueryProvider
		{
			/// <summary>
			/// QueryFromAssignerID orders by the nullable AssignerID, with both key columns as
			/// tie-breakers.
			/// </summary>
			public QueryFromAssignerID(string[] keys) 
				{ _keys = keys; }
				
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromAssignerID(_keys) { p = p, _keys = _keys }; // return a clone of provider
			}
			
			/// <summary>
			/// Same pipeline as the EventID provider; in memory, the default string comparer places
			/// null AssignerID values before any string in ascending order.
			/// </summary>
			public override IEnumerable<NotificationTaskSchedule> GenQuery(CallContext cntx, NotificationTaskSchedule lastItem, out bool suc)
			{
				
				IEnumerable<NotificationTaskSchedule> result;
				suc = true;
				
				if (Sorter.Ascending)
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).OrderBy<NotificationTaskSchedule, string>(d => d.AssignerID);
					else
						result = Source.OrderBy(d => d.AssignerID);
				else
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).OrderByDescending<NotificationTaskSchedule, string>(d => d.AssignerID);
					else
						result = Source.OrderByDescending(d => d.AssignerID);
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref result, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					SortToken[] same = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)).ToArray();
					SortToken[] after = Sorter.ForwardPath;
					foreach(SortToken curr in same)
					{
						if(curr.IsEntityAccess || (curr.PrevBy != null && curr.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach(SortToken group in after)
						{
						    if(group.Name == curr.Name)
							{
								found = true;
								break;
							}
						}
						if(!found)
						{
							curr.CurrDir = Sorter.CurrDir; // mono order
							curr.Node.Append(ref result, Sorter.Ascending, out SortNode next, out suc);
							if(!suc) return null;
						}
					}
				}
				
				// append filters and seqs
				Expression<Func<NotificationTaskSchedule, bool>> pred = null;
				Func<NotificationTaskSchedule, bool> pred0 = null;
				Func<NotificationTaskSchedule, bool> pred1 = null;
				// append filters
				ParameterExpression d2 = _currFilter != null
					? _currFilter.Parameters[0] : curr_lambda_para = (curr_lambda_para != null ? curr_lambda_para
						: Expression.Parameter(typeof(NotificationTaskSchedule), "d"));
				IExpressionNode filterdex = GenSeqPredicates(cntx, lastItem, _keys, d2, out pred, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					// new filter not in branch cache update to repo
					if(pred != null)
					{
						// respect filter expr
						pred = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(Expression.AndAlso(
							pred.Body, _currFilter.Body), new ParameterExpression[] { d2 });
						pred1 = d => { return (pred0(d) && _currFilter0(d));};
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(pred != null)
				{
					if(result is IQueryable<NotificationTaskSchedule>)
						result = (result as IQueryable<NotificationTaskSchedule>).Where(pred);
					else
						result = result.Where(pred1 != null ? pred1 : pred0); // branch query cached by branch expr
				}
				
				return result;
			}
		}

		/// <summary>
		/// QueryFromEventCalendarRef reports the EventCalendar set as its own set and this set as
		/// the parent; it orders rows by a column of the related calendar.
		/// </summary>
		public class QueryFromEventCalendarRef : QueryProvider
		{
			public override string SetTypeID
				{ get { return "EventCalendarSetDS"; } }

			public override string ParentSetTypeID
				{ get { return "NotificationTaskScheduleSetDS"; } }
			
			/// <summary>
			/// Receives the key tokens from GetSortOptions instead of names; they are appended as
			/// order terms after the related column.
			/// </summary>
			public QueryFromEventCalendarRef(SortToken[] keys) 
				{ _skeys = keys; }
				
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromEventCalendarRef(_skeys) { p = p, _skeys = _skeys }; // return a clone of provider
			}			

			/// <summary>
			/// Starts from an identity projection and lets the navigation node add the ordering
			/// through the related entity. It then continues the chain from the returned column
			/// node, appends every key token as a further order, and filters as the scalar
			/// providers do.
			/// </summary>
			public override IEnumerable<NotificationTaskSchedule> GenQuery(CallContext cntx, NotificationTaskSchedule lastItem, out bool suc)
			{
				
				IEnumerable<NotificationTaskSchedule> result;
				suc = true;
				
				// Both directions produce the same identity projection; the direction is applied
				// later by Append. For in-memory sources this yields a sequence that is not
				// IOrderedEnumerable, so the first Append starts with OrderBy.
				if (Sorter.Ascending)
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).Select<NotificationTaskSchedule, NotificationTaskSchedule>(d => d);
					else
						result = Source.Select(d => d);
				else
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).Select<NotificationTaskSchedule, NotificationTaskSchedule>(d => d);
					else
						result = Source.Select(d => d);
				SortNode curr;
				Sorter.Node.Append(ref result, Sorter.Ascending, out curr, out suc);
				if(!suc) return null;
				// The node returned by the navigation's Append is the related entity's column
				// node, or null when nothing follows the navigation. Follow-on orders continue from it.
				if(curr != null && curr.CurrThenBy != null)
				{
					curr.CurrThenBy.UpdateQuery(ref result, out suc);
					if(!suc) return null;
				}
				if(_skeys != null && _skeys.Length > 0)
				{
					// All key tokens are appended without the ForwardPath check that scalar
					// providers use.
					foreach(SortToken t in _skeys)
					{
						t.Node.Append(ref result, Sorter.Ascending, out curr, out suc);
						if(!suc) return null;
					}
				}
				
				// append filters and seqs
				Expression<Func<NotificationTaskSchedule, bool>> pred = null;
				Func<NotificationTaskSchedule, bool> pred0 = null;
				Func<NotificationTaskSchedule, bool> pred1 = null;
				// append filters
				ParameterExpression d2 = _currFilter != null
					? _currFilter.Parameters[0] : curr_lambda_para = (curr_lambda_para != null ? curr_lambda_para
						: Expression.Parameter(typeof(NotificationTaskSchedule), "d"));
				// GenSeqPredicates takes names, so the names are read from the key tokens on each
				// call.
				List<string> keys = new List<string>();
				if(_skeys != null)
				foreach(SortToken t in _skeys) 
					keys.Add(t.Name);
				IExpressionNode filterdex = GenSeqPredicates(cntx, lastItem, keys.ToArray(), d2, out pred, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					// new filter not in branch cache update to repo
					if(pred != null)
					{
						// respect filter expr
						pred = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(Expression.AndAlso(
							pred.Body, _currFilter.Body), new ParameterExpression[] { d2 });
						pred1 = d => { return (pred0(d) && _currFilter0(d));};
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(pred != null)
				{
					if(result is IQueryable<NotificationTaskSchedule>)
						result = (result as IQueryable<NotificationTaskSchedule>).Where(pred);
					else
						result = result.Where(pred1 != null ? pred1 : pred0); // branch query cached by branch expr
				}
				
				return result;
			}


		}

		/// <summary>
		/// QueryFromMemberNotificationRef works like the EventCalendarRef provider, but through
		/// MemberNotificationRef into the MemberNotification set.
		/// </summary>
		public class QueryFromMemberNotificationRef : QueryProvider
		{
			public override string SetTypeID
				{ get { return "MemberNotificationSetDS"; } }

			public override string ParentSetTypeID
				{ get { return "NotificationTaskScheduleSetDS"; } }
			
			public QueryFromMemberNotificationRef(SortToken[] keys) 
				{ _skeys = keys; }
				
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromMemberNotificationRef(_skeys) { p = p, _skeys = _skeys }; // return a clone of provider
			}			

			/// <summary>
			/// Same steps as the EventCalendarRef provider; the navigation node here reaches the
			/// related notification.
			/// </summary>
			public override IEnumerable<NotificationTaskSchedule> GenQuery(CallContext cntx, NotificationTaskSchedule lastItem, out bool suc)
			{
				
				IEnumerable<NotificationTaskSchedule> result;
				suc = true;
				
				if (Sorter.Ascending)
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).Select<NotificationTaskSchedule, NotificationTaskSchedule>(d => d);
					else
						result = Source.Select(d => d);
				else
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).Select<NotificationTaskSchedule, NotificationTaskSchedule>(d => d);
					else
						result = Source.Select(d => d);
				SortNode curr;
				Sorter.Node.Append(ref result, Sorter.Ascending, out curr, out suc);
				if(!suc) return null;
				if(curr != null && curr.CurrThenBy != null)
				{
					curr.CurrThenBy.UpdateQuery(ref result, out suc);
					if(!suc) return null;
				}
				if(_skeys != null && _skeys.Length > 0)
				{
					foreach(SortToken t in _skeys)
					{
						t.Node.Append(ref result, Sorter.Ascending, out curr, out suc);
						if(!suc) return null;
					}
				}
				
				// append filters and seqs
				Expression<Func<NotificationTaskSchedule, bool>> pred = null;
				Func<NotificationTaskSchedule, bool> pred0 = null;
				Func<NotificationTaskSchedule, bool> pred1 = null;
				// append filters
				ParameterExpression d2 = _currFilter != null
					? _currFilter.Parameters[0] : curr_lambda_para = (curr_lambda_para != null ? curr_lambda_para
						: Expression.Parameter(typeof(NotificationTaskSchedule), "d"));
				List<string> keys = new List<string>();
				if(_skeys != null)
				foreach(SortToken t in _skeys) 
					keys.Add(t.Name);
				IExpressionNode filterdex = GenSeqPredicates(cntx, lastItem, keys.ToArray(), d2, out pred, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					// new filter not in branch cache update to repo
					if(pred != null)
					{
						// respect filter expr
						pred = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(Expression.AndAlso(
							pred.Body, _currFilter.Body), new ParameterExpression[] { d2 });
						pred1 = d => { return (pred0(d) && _currFilter0(d));};
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(pred != null)
				{
					if(result is IQueryable<NotificationTaskSchedule>)
						result = (result as IQueryable<NotificationTaskSchedule>).Where(pred);
					else
						result = result.Where(pred1 != null ? pred1 : pred0); // branch query cached by branch expr
				}
				
				return result;
			}


		}

		/// <summary>
		/// QueryFromUserRef works like the other navigation providers, through UserRef into the
		/// User set.
		/// </summary>
		public class QueryFromUserRef : QueryProvider
		{
			public override string SetTypeID
				{ get { return "UserSetDS"; } }

			public override string ParentSetTypeID
				{ get { return "NotificationTaskScheduleSetDS"; } }
			
			public QueryFromUserRef(SortToken[] keys) 
				{ _skeys = keys; }
				
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromUserRef(_skeys) { p = p, _skeys = _skeys }; // return a clone of provider
			}			

			/// <summary>
			/// Same steps as the other navigation providers; ordering goes through UserRef, which
			/// hangs on the nullable AssignerID.
			/// </summary>
			public override IEnumerable<NotificationTaskSchedule> GenQuery(CallContext cntx, NotificationTaskSchedule lastItem, out bool suc)
			{
				
				IEnumerable<NotificationTaskSchedule> result;
				suc = true;
				
				if (Sorter.Ascending)
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).Select<NotificationTaskSchedule, NotificationTaskSchedule>(d => d);
					else
						result = Source.Select(d => d);
				else
					if (Source is IQueryable<NotificationTaskSchedule>)
						result = (Source as IQueryable<NotificationTaskSchedule>).Select<NotificationTaskSchedule, NotificationTaskSchedule>(d => d);
					else
						result = Source.Select(d => d);
				SortNode curr;
				Sorter.Node.Append(ref result, Sorter.Ascending, out curr, out suc);
				if(!suc) return null;
				if(curr != null && curr.CurrThenBy != null)
				{
					curr.CurrThenBy.UpdateQuery(ref result, out suc);
					if(!suc) return null;
				}
				if(_skeys != null && _skeys.Length > 0)
				{
					foreach(SortToken t in _skeys)
					{
						t.Node.Append(ref result, Sorter.Ascending, out curr, out suc);
						if(!suc) return null;
					}
				}
				
				// append filters and seqs
				Expression<Func<NotificationTaskSchedule, bool>> pred = null;
				Func<NotificationTaskSchedule, bool> pred0 = null;
				Func<NotificationTaskSchedule, bool> pred1 = null;
				// append filters
				ParameterExpression d2 = _currFilter != null
					? _currFilter.Parameters[0] : curr_lambda_para = (curr_lambda_para != null ? curr_lambda_para
						: Expression.Parameter(typeof(NotificationTaskSchedule), "d"));
				List<string> keys = new List<string>();
				if(_skeys != null)
				foreach(SortToken t in _skeys) 
					keys.Add(t.Name);
				IExpressionNode filterdex = GenSeqPredicates(cntx, lastItem, keys.ToArray(), d2, out pred, out pred0, out suc);
				if(!suc) return null;
				if(_currFilter != null)
				{
					// new filter not in branch cache update to repo
					if(pred != null)
					{
						// respect filter expr
						pred = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(Expression.AndAlso(
							pred.Body, _currFilter.Body), new ParameterExpression[] { d2 });
						pred1 = d => { return (pred0(d) && _currFilter0(d));};
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(pred != null)
				{
					if(result is IQueryable<NotificationTaskSchedule>)
						result = (result as IQueryable<NotificationTaskSchedule>).Where(pred);
					else
						result = result.Where(pred1 != null ? pred1 : pred0); // branch query cached by branch expr
				}
				
				return result;
			}


		}

		#endregion
		#region Local-SortNode-Definition
		/// <summary>
		/// EventIDSort is the sort node for the EventID column. It is a leaf (Next is always null)
		/// that can order a sequence directly or through a navigation accessor, write an ORDER BY
		/// term, and list the then-by choices.
		/// </summary>
		public class EventIDSort : SortNode
		{
			public EventIDSort() {}
			public EventIDSort(bool nullable, bool wrapped, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
			public EventIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

			public override SortNode CreateNode()
			{
				return new EventIDSort();
			}

			public override string Name
				{ get { return "EventID"; } }
			
			public override string Property
				{ get { return "EventID"; } }

			public override SortNode Next
				{ get { return null; } set { } }
			
			/// <summary>
			/// Appends this column in its own direction, then continues with the next chosen
			/// then-by, so the whole chain after this node is applied in order.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if(next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Orders by EventID, using ThenBy when the sequence is already ordered and OrderBy
			/// otherwise. When the provider holds an accessor (set by a navigation node), the key
			/// reads through it, for example d.EventCalendarRef.EventID; otherwise it reads
			/// d.EventID. A null Asc falls back to the node's own direction.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool ascending = Asc == null ? this.Ascending : (bool)Asc; 
				// The provider's stored parameter is reused when present, so the lambda binds to
				// the same variable that the accessor was built on.
				ParameterExpression d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression<Func<T, string>> expr;
				if(Provider.Accessor == null)
					expr = (Expression.Lambda(Expression.PropertyOrField(d, "EventID"), 
						new ParameterExpression[] { d }) as Expression<Func<T, string>>);
				else
					expr = (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "EventID"), 
						new ParameterExpression[] { d }) as Expression<Func<T, string>>);
				Func<T, string> compiledExp = expr.Compile();
				// Queryable sources get the expression tree; enumerable sources get the compiled
				// delegate.
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(expr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiledExp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiledExp);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(compiledExp);
					else
						Enum = Enum.OrderByDescending(compiledExp);
				}
			}

			/// <summary>
			/// Entry point used by navigation nodes: cac is the member path into the related entity
			/// and p its root parameter, which is also stored on the provider for later nodes.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
				next = this;
				bool ascending = Asc == null ? this.Ascending : (bool)Asc; 
				Provider.p = p;
				Expression<Func<T, string>> expr = ( 	
					Expression.Lambda(Expression.PropertyOrField(cac, "EventID"), 
						new ParameterExpression[] { p } ) as Expression<Func<T, string>>);
				Func<T, string> compiledExp = expr.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(expr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiledExp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiledExp);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(compiledExp);
					else
						Enum = Enum.OrderByDescending(compiledExp);
				}
			}

			/// <summary>
			/// Adds ", " before every term except the first. Without a join path the column is
			/// qualified with the mapped schema and the NotificationTaskSchedules table; after a
			/// navigation it uses the alias path set by that node. With square-bracket quote marks
			/// the column part reads [NotificationTaskSchedules].[EventID] ASC after the mapped
			/// schema text.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string exprstr_prefix = (sqlexpr.OrderExpr.Length > 0 ? ", " : ""); //NotificationTaskSchedules
				if(!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(exprstr_prefix + rspecs.mapSchema("dbo") + rspecs._elq + "NotificationTaskSchedules" + rspecs._erq + "." + rspecs._elq + "EventID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(exprstr_prefix + sqlexpr.CurrentPath + rspecs._elq + "EventID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Offers the other three columns and the three navigations as then-bys. Below the top
			/// of a chain, it also adds the first current-table node from the previous node's
			/// then-bys, which NextSorters shows as "this".
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> opts = new List<SortNode>(new SortNode[] {
					new NotificationIDSort(false, false, false, false), 
			
					new AssignDateSort(false, false, false, false), 
			
					new AssignerIDSort(true, false, false, false)
					});
				
				opts.AddRange(new SortNode[] {
					new EventCalendarRefSort(false, false, false), 
			
					new MemberNotificationRefSort(false, false, false), 
			
					new UserRefSort(true, false, false)
					});
				
				// Options built here are marked as not top-level, so their own option lists also
				// include the current-table entry.
				if(!IsTopChain)
				{
				    foreach(SortNode node in opts)
				    {
				    	SortNode curr = node;
				    	curr.IsTopChain = false;
				    }
					
					if(PrevBy != null)
					{
					    foreach(SortNode pnode in PrevBy.ThenBys)
					    {
							SortNode curr = pnode;
							if(curr is CurrTableSortBase)
							{
								opts.Add(curr);
								break;
							}
					    }
					}
				}
				
				_thenBys = opts.ToArray();
			}
		}

		/// <summary>
		/// NotificationIDSort is the sort node for NotificationID and mirrors EventIDSort in every
		/// member except the column name.
		/// </summary>
		public class NotificationIDSort : SortNode
		{
			public NotificationIDSort() {}
			public NotificationIDSort(bool nullable, bool wrapped, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
			public NotificationIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

			public override SortNode CreateNode()
			{
				return new NotificationIDSort();
			}

			public override string Name
				{ get { return "NotificationID"; } }
			
			public override string Property
				{ get { return "NotificationID"; } }

			public override SortNode Next
				{ get { return null; } set { } }
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if(next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Same as EventIDSort.Append with NotificationID as the key.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool ascending = Asc == null ? this.Ascending : (bool)Asc; 
				ParameterExpression d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression<Func<T, string>> expr;
				if(Provider.Accessor == null)
					expr = (Expression.Lambda(Expression.PropertyOrField(d, "NotificationID"), 
						new ParameterExpression[] { d }) as Expression<Func<T, string>>);
				else
					expr = (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "NotificationID"), 
						new ParameterExpression[] { d }) as Expression<Func<T, string>>);
				Func<T, string> compiledExp = expr.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(expr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiledExp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiledExp);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(compiledExp);
					else
						Enum = Enum.OrderByDescending(compiledExp);
				}
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
				next = this;
				bool ascending = Asc == null ? this.Ascending : (bool)Asc; 
				Provider.p = p;
				Expression<Func<T, string>> expr = ( 	
					Expression.Lambda(Expression.PropertyOrField(cac, "NotificationID"), 
						new ParameterExpression[] { p } ) as Expression<Func<T, string>>);
				Func<T, string> compiledExp = expr.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(expr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiledExp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiledExp);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(compiledExp);
					else
						Enum = Enum.OrderByDescending(compiledExp);
				}
			}

			/// <summary>
			/// Same ORDER BY construction as EventIDSort, for the NotificationID column.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string exprstr_prefix = (sqlexpr.OrderExpr.Length > 0 ? ", " : ""); //NotificationTaskSchedules
				if(!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(exprstr_prefix + rspecs.mapSchema("dbo") + rspecs._elq + "NotificationTaskSchedules" + rspecs._erq + "." + rspecs._elq + "NotificationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(exprstr_prefix + sqlexpr.CurrentPath + rspecs._elq + "NotificationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Offers EventID, AssignDate and AssignerID plus the three navigations, with the same
			/// current-table rule as EventIDSort.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> opts = new List<SortNode>(new SortNode[] {
					new EventIDSort(false, false, false, false), 
			
					new AssignDateSort(false, false, false, false), 
			
					new AssignerIDSort(true, false, false, false)
					});
				
				opts.AddRange(new SortNode[] {
					new EventCalendarRefSort(false, false, false), 
			
					new MemberNotificationRefSort(false, false, false), 
			
					new UserRefSort(true, false, false)
					});
				
				if(!IsTopChain)
				{
				    foreach(SortNode node in opts)
				    {
				    	SortNode curr = node;
				    	curr.IsTopChain = false;
				    }
					
					if(PrevBy != null)
					{
					    foreach(SortNode pnode in PrevBy.ThenBys)
					    {
							SortNode curr = pnode;
							if(curr is CurrTableSortBase)
							{
								opts.Add(curr);
								break;
							}
					    }
					}
				}
				
				_thenBys = opts.ToArray();
			}
		}

		/// <summary>
		/// AssignDateSort is the sort node for AssignDate; its key selectors return DateTime.
		/// </summary>
		public class AssignDateSort : SortNode
		{
			public AssignDateSort() {}
			public AssignDateSort(bool nullable, bool wrapped, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
			public AssignDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

			public override SortNode CreateNode()
			{
				return new AssignDateSort();
			}

			public override string Name
				{ get { return "AssignDate"; } }
			
			public override string Property
				{ get { return "AssignDate"; } }

			public override SortNode Next
				{ get { return null; } set { } }
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if(next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Same as EventIDSort.Append with a DateTime key on AssignDate.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool ascending = Asc == null ? this.Ascending : (bool)Asc; 
				ParameterExpression d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression<Func<T, DateTime>> expr;
				if(Provider.Accessor == null)
					expr = (Expression.Lambda(Expression.PropertyOrField(d, "AssignDate"), 
						new ParameterExpression[] { d }) as Expression<Func<T, DateTime>>);
				else
					expr = (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "AssignDate"), 
						new ParameterExpression[] { d }) as Expression<Func<T, DateTime>>);
				Func<T, DateTime> compiledExp = expr.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(expr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiledExp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiledExp);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(compiledExp);
					else
						Enum = Enum.OrderByDescending(compiledExp);
				}
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
				next = this;
				bool ascending = Asc == null ? this.Ascending : (bool)Asc; 
				Provider.p = p;
				Expression<Func<T, DateTime>> expr = ( 	
					Expression.Lambda(Expression.PropertyOrField(cac, "AssignDate"), 
						new ParameterExpression[] { p } ) as Expression<Func<T, DateTime>>);
				Func<T, DateTime> compiledExp = expr.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(expr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiledExp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiledExp);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(compiledExp);
					else
						Enum = Enum.OrderByDescending(compiledExp);
				}
			}

			/// <summary>
			/// Same ORDER BY construction as EventIDSort, for the AssignDate column.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string exprstr_prefix = (sqlexpr.OrderExpr.Length > 0 ? ", " : ""); //NotificationTaskSchedules
				if(!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(exprstr_prefix + rspecs.mapSchema("dbo") + rspecs._elq + "NotificationTaskSchedules" + rspecs._erq + "." + rspecs._elq + "AssignDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(exprstr_prefix + sqlexpr.CurrentPath + rspecs._elq + "AssignDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Offers the two key columns and AssignerID plus the three navigations, with the same
			/// current-table rule.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> opts = new List<SortNode>(new SortNode[] {
					new EventIDSort(false, false, false, false), 
			
					new NotificationIDSort(false, false, false, false), 
			
					new AssignerIDSort(true, false, false, false)
					});
				
				opts.AddRange(new SortNode[] {
					new EventCalendarRefSort(false, false, false), 
			
					new MemberNotificationRefSort(false, false, false), 
			
					new UserRefSort(true, false, false)
					});
				
				if(!IsTopChain)
				{
				    foreach(SortNode node in opts)
				    {
				    	SortNode curr = node;
				    	curr.IsTopChain = false;
				    }
					
					if(PrevBy != null)
					{
					    foreach(SortNode pnode in PrevBy.ThenBys)
					    {
							SortNode curr = pnode;
							if(curr is CurrTableSortBase)
							{
								opts.Add(curr);
								break;
							}
					    }
					}
				}
				
				_thenBys = opts.ToArray();
			}
		}

		/// <summary>
		/// AssignerIDSort is the sort node for AssignerID; it is created as nullable wherever it is
		/// offered.
		/// </summary>
		public class AssignerIDSort : SortNode
		{
			public AssignerIDSort() {}
			public AssignerIDSort(bool nullable, bool wrapped, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
			public AssignerIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }

			public override SortNode CreateNode()
			{
				return new AssignerIDSort();
			}

			public override string Name
				{ get { return "AssignerID"; } }
			
			public override string Property
				{ get { return "AssignerID"; } }

			public override SortNode Next
				{ get { return null; } set { } }
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if(next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Same as EventIDSort.Append with the string AssignerID as the key, which may be null.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool ascending = Asc == null ? this.Ascending : (bool)Asc; 
				ParameterExpression d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression<Func<T, string>> expr;
				if(Provider.Accessor == null)
					expr = (Expression.Lambda(Expression.PropertyOrField(d, "AssignerID"), 
						new ParameterExpression[] { d }) as Expression<Func<T, string>>);
				else
					expr = (Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "AssignerID"), 
						new ParameterExpression[] { d }) as Expression<Func<T, string>>);
				Func<T, string> compiledExp = expr.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(expr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiledExp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiledExp);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(compiledExp);
					else
						Enum = Enum.OrderByDescending(compiledExp);
				}
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
				next = this;
				bool ascending = Asc == null ? this.Ascending : (bool)Asc; 
				Provider.p = p;
				Expression<Func<T, string>> expr = ( 	
					Expression.Lambda(Expression.PropertyOrField(cac, "AssignerID"), 
						new ParameterExpression[] { p } ) as Expression<Func<T, string>>);
				Func<T, string> compiledExp = expr.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (ascending)
						Enum = (Enum as IQueryable<T>).OrderBy(expr);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (ascending)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compiledExp);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compiledExp);
				}
				else
				{
					if (ascending)
						Enum = Enum.OrderBy(compiledExp);
					else
						Enum = Enum.OrderByDescending(compiledExp);
				}
			}

			/// <summary>
			/// Same ORDER BY construction as EventIDSort, for the AssignerID column.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string exprstr_prefix = (sqlexpr.OrderExpr.Length > 0 ? ", " : ""); //NotificationTaskSchedules
				if(!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(exprstr_prefix + rspecs.mapSchema("dbo") + rspecs._elq + "NotificationTaskSchedules" + rspecs._erq + "." + rspecs._elq + "AssignerID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(exprstr_prefix + sqlexpr.CurrentPath + rspecs._elq + "AssignerID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// Offers the two key columns and AssignDate plus the three navigations, with the same
			/// current-table rule.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> opts = new List<SortNode>(new SortNode[] {
					new EventIDSort(false, false, false, false), 
			
					new NotificationIDSort(false, false, false, false), 
			
					new AssignDateSort(false, false, false, false)
					});
				
				opts.AddRange(new SortNode[] {
					new EventCalendarRefSort(false, false, false), 
			
					new MemberNotificationRefSort(false, false, false), 
			
					new UserRefSort(true, false, false)
					});
				
				if(!IsTopChain)
				{
				    foreach(SortNode node in opts)
				    {
				    	SortNode curr = node;
				    	curr.IsTopChain = false;
				    }
					
					if(PrevBy != null)
					{
					    foreach(SortNode pnode in PrevBy.ThenBys)
					    {
							SortNode curr = pnode;
							if(curr is CurrTableSortBase)
							{
								opts.Add(curr);
								break;
							}
					    }
					}
				}
				
				_thenBys = opts.ToArray();
			}
		}

		/// <summary>
		/// EventCalendarRefSort is the navigation node into the related calendar. It orders nothing
		/// by itself: Next, the node chosen in the calendar's set, does the ordering through an
		/// accessor built here. In SQL it only sets up the join and the alias path for the column
		/// that follows.
		/// </summary>
		public class EventCalendarRefSort : SortNode
		{
			private SortNode _next = null;
			protected EventCalendarRepoBase set = null;
			
			public EventCalendarRefSort() 
				{ IsEntityAccess = true; IsTopChain = false; }
				
			public EventCalendarRefSort(bool nullable, bool wrapped, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsEntityAccess = true; IsItemNamed = isnamed; IsTopChain = false; }

			public override SortNode CreateNode()
			{
				return new EventCalendarRefSort();
			}
			
			/// <summary>
			/// The copy also carries the set field along.
			/// </summary>
			public override SortNode CreateCopy()
			{
			    SortNode ret = base.CreateCopy();
				(ret as EventCalendarRefSort).set = set;
				return ret;
			}

			public override string Name
				{ get { return "EventCalendarRef"; } }
			
			public override string Property
				{ get { return "EventCalendarRef"; } }

			public override SortNode Next
				{ get { return _next; } set { _next = value; } }
			
			/// <summary>
			/// next can be null when no related column was chosen, so the chain stops there.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if(next != null && next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);

			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// With no Next this does nothing and reports success with next null. Otherwise it
			/// builds the accessor d.EventCalendarRef (or extends an accessor inherited from an
			/// outer navigation), pushes the parameter and accessor into Next's provider, and lets
			/// Next order by its column.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
				next = null;
				if(Next != null)
				{
					Expression cac;
					ParameterExpression ppassed = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);
					if(Provider.Accessor == null)
					{
						cac = (Expression.PropertyOrField(ppassed, "EventCalendarRef"));
					}
					else
					{
						cac = (Expression.PropertyOrField(Provider.Accessor, "EventCalendarRef"));
					}
					Next.Provider.p = ppassed;
					Next.Provider.Accessor = cac;
					Next.Append<T>(ppassed, cac, ref Enum, Asc, out next, out Suc);
				}				
			}
			
			/// <summary>
			/// Used when this navigation is itself reached through another one: the incoming path
			/// is recorded on this provider and extended by EventCalendarRef before Next receives
			/// it.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
				next = null;
				if(Next != null)
				{
					Provider.p = p;
					Provider.Accessor = cac;
					cac = (Expression.PropertyOrField(cac, "EventCalendarRef"));
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
				}				
			}

			/// <summary>
			/// Finds or creates the join to the calendar set, joining its ID to this table's
			/// EventID. At the top level the join is a root; under another join it becomes a child.
			/// Reusing an existing entry with the same member name keeps each join single. It then
			/// makes this join current and sets the path that later column nodes use in their ORDER
			/// BY terms.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// joined set expr
				SetRefInfo current;
				if(joins.CurrentRef == null)
				{
					current = joins.RefRoots.Where(d => d.MemberRef == "EventCalendarRef").SingleOrDefault();
					if(current == null)
					{
						current = new SetRefInfo() // remote set
						{ 
							JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "EventCalendar", 
									JointKeys_ = new string[] { "ID" }, 
							CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "NotificationTaskSchedules", 
									CurrKeys_ = new string[] { "EventID" }, 
							MemberRef = "EventCalendarRef"
						};
						joins.RefRoots.Add(current);
					}
				}
				else
				{
					current = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "EventCalendarRef").SingleOrDefault();
					if(current == null)
					{
						current = new SetRefInfo()
						{ 
							JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "EventCalendar", 
									JointKeys_ = new string[] { "ID" }, 
							CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "NotificationTaskSchedules", 
									CurrKeys_ = new string[] { "EventID" }, 
							MemberRef = "EventCalendarRef" 
						};
						joins.CurrentRef.ChildRefs.Add(current);
						current.ParentRef = joins.CurrentRef;
					}
				}
				joins.CurrentRef = current;
				// GetRefPath("_") gives the alias for this join; PathAppended switches column
				// nodes to that alias instead of the base table.
				sqlexpr.CurrentPath = current.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}

			/// <summary>
			/// The then-bys are the calendar set's own sort options, each marked as not top-level.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortToken> rk = EventCalendarRepoBase.GetSortOptions(true);
				List<SortNode> reop = new List<SortNode>();
				foreach(SortToken t in rk) 
				{
					reop.Add(t.Node);
					t.Node.IsTopChain = false;
				}
				_thenBys = reop.ToArray(); // enums not prepended
			}
		}

		/// <summary>
		/// MemberNotificationRefSort is the navigation node into the related notification and
		/// mirrors EventCalendarRefSort with the MemberNotificationRef member.
		/// </summary>
		public class MemberNotificationRefSort : SortNode
		{
			private SortNode _next = null;
			protected MemberNotificationRepoBase set = null;
			
			public MemberNotificationRefSort() 
				{ IsEntityAccess = true; IsTopChain = false; }
				
			public MemberNotificationRefSort(bool nullable, bool wrapped, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsEntityAccess = true; IsItemNamed = isnamed; IsTopChain = false; }

			public override SortNode CreateNode()
			{
				return new MemberNotificationRefSort();
			}
			
			public override SortNode CreateCopy()
			{
			    SortNode ret = base.CreateCopy();
				(ret as MemberNotificationRefSort).set = set;
				return ret;
			}

			public override string Name
				{ get { return "MemberNotificationRef"; } }
			
			public override string Property
				{ get { return "MemberNotificationRef"; } }

			public override SortNode Next
				{ get { return _next; } set { _next = value; } }
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if(next != null && next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);

			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Same as EventCalendarRefSort.Append, building the accessor through
			/// MemberNotificationRef.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
				next = null;
				if(Next != null)
				{
					Expression cac;
					ParameterExpression ppassed = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);
					if(Provider.Accessor == null)
					{
						cac = (Expression.PropertyOrField(ppassed, "MemberNotificationRef"));
					}
					else
					{
						cac = (Expression.PropertyOrField(Provider.Accessor, "MemberNotificationRef"));
					}
					Next.Provider.p = ppassed;
					Next.Provider.Accessor = cac;
					Next.Append<T>(ppassed, cac, ref Enum, Asc, out next, out Suc);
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
					cac = (Expression.PropertyOrField(cac, "MemberNotificationRef"));
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
				}				
			}

			/// <summary>
			/// Joins the MemberNotifications set on its ID to this table's NotificationID, reusing
			/// an existing join entry with the same member name.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// joined set expr
				SetRefInfo current;
				if(joins.CurrentRef == null)
				{
					current = joins.RefRoots.Where(d => d.MemberRef == "MemberNotificationRef").SingleOrDefault();
					if(current == null)
					{
						current = new SetRefInfo() // remote set
						{ 
							JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "MemberNotifications", 
									JointKeys_ = new string[] { "ID" }, 
							CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "NotificationTaskSchedules", 
									CurrKeys_ = new string[] { "NotificationID" }, 
							MemberRef = "MemberNotificationRef"
						};
						joins.RefRoots.Add(current);
					}
				}
				else
				{
					current = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "MemberNotificationRef").SingleOrDefault();
					if(current == null)
					{
						current = new SetRefInfo()
						{ 
							JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "MemberNotifications", 
									JointKeys_ = new string[] { "ID" }, 
							CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "NotificationTaskSchedules", 
									CurrKeys_ = new string[] { "NotificationID" }, 
							MemberRef = "MemberNotificationRef" 
						};
						joins.CurrentRef.ChildRefs.Add(current);
						current.ParentRef = joins.CurrentRef;
					}
				}
				joins.CurrentRef = current;
				sqlexpr.CurrentPath = current.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}

			/// <summary>
			/// The then-bys are the notification set's own sort options, each marked as not
			/// top-level.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortToken> rk = MemberNotificationRepoBase.GetSortOptions(true);
				List<SortNode> reop = new List<SortNode>();
				foreach(SortToken t in rk) 
				{
					reop.Add(t.Node);
					t.Node.IsTopChain = false;
				}
				_thenBys = reop.ToArray(); // enums not prepended
			}
		}

		/// <summary>
		/// UserRefSort is the navigation node into the assigning user and mirrors
		/// EventCalendarRefSort with the UserRef member.
		/// </summary>
		public class UserRefSort : SortNode
		{
			private SortNode _next = null;
			protected UserRepoBase set = null;
			
			public UserRefSort() 
				{ IsEntityAccess = true; IsTopChain = false; }
				
			public UserRefSort(bool nullable, bool wrapped, bool isnamed) 
				{ IsNullable = nullable; IsNullWrapped = wrapped; IsEntityAccess = true; IsItemNamed = isnamed; IsTopChain = false; }

			public override SortNode CreateNode()
			{
				return new UserRefSort();
			}
			
			public override SortNode CreateCopy()
			{
			    SortNode ret = base.CreateCopy();
				(ret as UserRefSort).set = set;
				return ret;
			}

			public override string Name
				{ get { return "UserRef"; } }
			
			public override string Property
				{ get { return "UserRef"; } }

			public override SortNode Next
				{ get { return _next; } set { _next = value; } }
			
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) 
			{
				SortNode next;
				Append(ref Enum, out next, out Suc);
				if(next != null && next.CurrThenBy != null && Suc)
					next.CurrThenBy.UpdateQuery(ref Enum, out Suc);

			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Same as EventCalendarRefSort.Append, building the accessor through UserRef.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
				next = null;
				if(Next != null)
				{
					Expression cac;
					ParameterExpression ppassed = (Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p);
					if(Provider.Accessor == null)
					{
						cac = (Expression.PropertyOrField(ppassed, "UserRef"));
					}
					else
					{
						cac = (Expression.PropertyOrField(Provider.Accessor, "UserRef"));
					}
					Next.Provider.p = ppassed;
					Next.Provider.Accessor = cac;
					Next.Append<T>(ppassed, cac, ref Enum, Asc, out next, out Suc);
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
					cac = (Expression.PropertyOrField(cac, "UserRef"));
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
				}				
			}

			/// <summary>
			/// Joins the Users set on its ID to this table's AssignerID, reusing an existing join
			/// entry with the same member name.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// joined set expr
				SetRefInfo current;
				if(joins.CurrentRef == null)
				{
					current = joins.RefRoots.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
					if(current == null)
					{
						current = new SetRefInfo() // remote set
						{ 
							JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", 
									JointKeys_ = new string[] { "ID" }, 
							CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "NotificationTaskSchedules", 
									CurrKeys_ = new string[] { "AssignerID" }, 
							MemberRef = "UserRef"
						};
						joins.RefRoots.Add(current);
					}
				}
				else
				{
					current = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
					if(current == null)
					{
						current = new SetRefInfo()
						{ 
							JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", 
									JointKeys_ = new string[] { "ID" }, 
							CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "NotificationTaskSchedules", 
									CurrKeys_ = new string[] { "AssignerID" }, 
							MemberRef = "UserRef" 
						};
						joins.CurrentRef.ChildRefs.Add(current);
						current.ParentRef = joins.CurrentRef;
					}
				}
				joins.CurrentRef = current;
				sqlexpr.CurrentPath = current.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}

			/// <summary>
			/// The then-bys are the user set's own sort options, each marked as not top-level.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortToken> rk = UserRepoBase.GetSortOptions(true);
				List<SortNode> reop = new List<SortNode>();
				foreach(SortToken t in rk) 
				{
					reop.Add(t.Node);
					t.Node.IsTopChain = false;
				}
				_thenBys = reop.ToArray(); // enums not prepended
			}
		}

		#endregion
	}
}
