/*
 * Defines an abstract repository base for UserAssociationType entities. Its storage operations are
 * left abstract, and it supplies the query machinery that turns user-entered sort and filter
 * tokens into LINQ and SQL. GetRepoQuery, NextSorters and NextFilters parse token lists into a
 * chain of SortToken nodes built from IDSort, TypeNameSort and CurrTableSort, and attach a parsed
 * filter to the lead token's QueryProvider through InitQuery. QueryFromID and QueryFromTypeName
 * then apply that chain to an in-memory or IQueryable source in GenQuery, while RepoSqlQuery
 * renders the same ordering and filters into a SqlQueryExpr. Compiled predicates are cached in
 * static dictionaries that all QueryProvider instances share under one lock. A global filter set
 * through InitGlobalFilter is folded into the predicates that InitQuery builds while it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections;
using GarreLix.RDB.Data.MembershipPlus.Resources;


namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Provides a base class for a strongly typed queryable repository of 
	/// MembershipPlus's <see cref="UserAssociationType"/> aggregate-root entities.
	/// </summary>
	
	public abstract class UserAssociationTypeRepoBase: IJointSet
	{
		public abstract string NextJoin(string membname, string psetid);
				
		/// <summary>
		/// Backing field for RDBContext. Assignment is not checked, so the property returns
		/// whatever context was last set, including null.
		/// </summary>
		private MembershipPlusRepoBase _rdbContext;
		public MembershipPlusRepoBase RDBContext
		{
			get => _rdbContext;
			set => _rdbContext = value;
		}
		#region Repo procedures
		/// <summary>
		/// The repository procedures are abstract, and each concrete repository supplies them.
		/// Nothing in this base class calls them; the query helpers below only build orderings and
		/// predicates.
		/// </summary>
		public abstract bool RepoDoesExist(CallContext cntx);

		public abstract UserAssociationTypeUpdateResult RepoAddOrUpdate(CallContext cntx, UserAssociationType entity);   

		public abstract void RepoRemove(CallContext cntx, UserAssociationType entity);

		public abstract UserAssociationType RepoLookupByKey(CallContext cntx, int _ID);

		public abstract UserAssociationType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
		
		public abstract List<UserAssociationType> RepoLookupByNature(CallContext cntx, int _ID);

		public abstract IEnumerable<EventCalendarShareCircle> RepoQueryLowerEventCalendarShareCircles(CallContext cntx, UserAssociationType entity, SortToken queryptr);
		
		public abstract IEnumerable<EventCalendarShareCircle> RepoQueryAllLowerEventCalendarShareCircles(CallContext cntx, UserAssociationType entity, SortToken queryptr);
		
		public abstract IEnumerable<UserAssociation> RepoQueryLowerUserAssociations(CallContext cntx, UserAssociationType entity, SortToken queryptr);
		
		public abstract IEnumerable<UserAssociation> RepoQueryAllLowerUserAssociations(CallContext cntx, UserAssociationType entity, SortToken queryptr);
		
		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
		
		public abstract IEnumerable<UserAssociationType> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
		
		public abstract IEnumerable<UserAssociationType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
		
		public abstract UserAssociationTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserAssociationType prevlast, int? maxblocks = null);
		
		public abstract IEnumerable<UserAssociationType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserAssociationType prevlast);	   
		#endregion

		#region Set Query		
		/// <summary>
		/// Resolves the ordering token chain for a query and, when there is any filter text, parses
		/// it and installs it on the lead token's provider. The returned lead token is the head of
		/// the chain. A null qexpr means default ordering by ID with only the set's own filter.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr, UserAssociationTypeSet set)
		{
			SortToken lead;
			if(qexpr == null)
			{
				List< SortToken > lstall = GetSortOptions(false);
				lead = lstall.Where(d => d.Name == "ID").SingleOrDefault();
			} else BuildSorter(qexpr.OrderTks, out lead);											   
			// BuildSorter leaves lead null when OrderTks is empty after commas are stripped, so
			// ordering falls back to ID here as well.
			if(lead == null) lead = GetSortOptions(false).Where(d => d.Name == "ID").SingleOrDefault();
			UserAssociationTypeFilter parser = new UserAssociationTypeFilter();
			string filterstr = "";
			// Filter tokens are joined with single spaces. For example, the tokens TypeName, ==,
			// "x" become the text TypeName == "x".
			if(qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
			{
				foreach(QToken t in qexpr.FilterTks)
								   filterstr  += (filterstr == "" ? "" : " ") + t.TkName;
			}
			// The user filter and the set filter are each wrapped in parentheses and joined with
			// &&. For example, A plus set filter B gives "( A ) && ( B )". Either one alone is
			// used unwrapped.
			if(!string.IsNullOrEmpty(set.SetFilter))
			{
					if(string.IsNullOrEmpty(filterstr))
									 filterstr = set.SetFilter;
					else filterstr  = "( " + filterstr + " )"
									  + " && ( " + set.SetFilter + " )";
			}
			if(filterstr != "")
			{
				// ParseBlock must hand back the same parser instance for the filter to count as
				// fully parsed; any other node means the text did not reduce to one complete
				// expression, so the method throws. The parser is then given to InitQuery, which
				// compiles and caches its predicate.
				IExpressionNode expr = lead.Provider.ParseBlock(parser, filterstr); 
								if(expr != parser) 
											 throw new Exception("filter expression error");
				(lead.Provider as QueryProvider).InitQuery(parser);
			}
			return lead;
		}

		/// <summary>
		/// Builds fresh top-level ordering options on every call, so callers can set directions and
		/// selections on the returned tokens without affecting other callers. The list holds the ID
		/// option (order 1) and the TypeName option (order 2).
		/// </summary>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			List<SortToken> lst = new List<SortToken>();
			List<SortToken> cur = new List<SortToken>();
			// This first ID token goes only into cur, never into the returned list. cur collects
			// the keys handed to the back-tracking provider below.
			SortToken x = new SortToken(new QueryFromID(new string[0]) 	, new IDSort(false, false, false) 				, 0); 		cur.Add(x);
			x = 		new SortToken(new QueryFromID(new string[0])		, new IDSort(false, false, false) 				, 1); 		lst.Add(x); cur.Add(x);
			x = 		new SortToken(new QueryFromTypeName(new string[] { "ID" })	, new TypeNameSort(false, false, false) 				, 2); 		lst.Add(x); 
			// With BackTracking, a CurrentTable option (order 3) is appended. Its provider
			// receives both ID tokens gathered in cur.
			if(BackTracking) lst.Add( new SortToken(new CurrentTableQueryProvider(cur.ToArray()), new CurrTableSort(), 3));
			return lst;
		}

		/// <summary>
		/// Removes every comma token in place, so it mutates the caller's list. i counts the
		/// original length while j indexes the shrinking list. For example, ID , TypeName becomes
		/// ID TypeName.
		/// </summary>
		static void trimOrderExpr(List<QToken> l)
		{
			int cnt = l.Count;
			for(int i=0, j=0; i < cnt; i++ )
			{
				if(l[j].TkName.Trim() == ",")
				{
					l.RemoveAt(j);
				}
				else j++;
			}
		}
		/// <summary>
		/// Wrapper around _buildSorter that discards the direction flag. It returns the last token
		/// of the chain, and lead receives the first.
		/// </summary>
		public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
		{
			bool IsDir;
			return _buildSorter(sorters, out IsDir, out lead);
		}
		/// <summary>
		/// Walks the comma-free token list. The first token must name a top-level sort option. Each
		/// later token either sets the direction of the current token or moves to one of its
		/// ThenBys. An unknown name throws "sort syntax error". An empty list returns null with
		/// lead null. IsDir reports whether the final token was asc or desc.
		/// </summary>
		public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
		{
			lead = null;
			SortToken cur = null;
			trimOrderExpr(sorters);
			IsDir = false;
			for(int i = 0; i < sorters.Count; i++ )
			{
				if(i == 0)						 
				{
					List< SortToken > lstall = GetSortOptions(false);
					// SingleOrDefault matches by exact, case-sensitive name, so "id" does not
					// select the ID option.
					cur = lstall.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
					if(cur == null) throw new Exception("sort syntax error");
					lead = cur;
				}
				else
				{
					// asc maps to Directions[0] and desc to Directions[1] of the current token.
					// The chain position does not move.
					if(sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
					{
						// Both the test above and this comparison ignore case.
						cur.CurrDir = sorters[i].TkName.ToLower() == "asc" ? cur.Directions[0] : cur.Directions[1];
						IsDir = true;
					}
					else
					{
						// Only options listed in the current token's ThenBys can follow it. This
						// is how each sort node's loadOptions limits which column may come next.
						cur = cur.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
						if(cur == null) throw new Exception("sort syntax error");
						IsDir = false;
					}
				}
				
			}
			// Only the final token is flagged as the selected node; earlier tokens in the chain
			// keep their prior flag.
			if(cur != null)
					cur.IsNodeSelected = true;
			return cur;
		}

		/// <summary>
		/// Produces the choices an order-by editor can offer after the given tokens. When a new
		/// column may follow, it lists the column options. Otherwise it offers only asc and desc
		/// for the column just chosen.
		/// </summary>
		public static TokenOptions NextSorters(List<QToken> sorters)
		{
			SortToken tks, lead;
			bool IsDir;
			tks = _buildSorter(sorters, out IsDir, out lead);
			bool isNodeAccess = false;
			
			IEnumerable< SortToken > lst;
			if(tks == null) lst = GetSortOptions(false); 
			else 
			{
				lst = tks.ThenBys;
				isNodeAccess = tks.IsEntityAccess;
			}
			List<QToken> opns = new List<QToken>();
			TokenOptions salts = new TokenOptions();
			salts.Hint = "";
			salts.CanBeClosed = false;
			salts.Options = new List<QToken>();
			// A column may follow when nothing is parsed yet, when the last token was a direction,
			// or when the current token is entity access such as CurrentTable. After a plain
			// column name, only a direction is offered.
			if(tks == null || IsDir || tks.IsEntityAccess)
			{	   
				foreach(SortToken t in lst)
				{
					// After an entity-access token, back-tracking CurrentTable options are left
					// out, so CurrentTable cannot be chosen twice in a row.
					if(isNodeAccess)
					{
						if(t.Node is CurrTableSortBase)
							continue;
					}
					QToken opn = new QToken();				   
					opn.TkName = t.Name;
					// CurrentTable options are shown to the user as "this"; all others use their
					// display label.
					if(t.Node is CurrTableSortBase)
							opn.DisplayAs = "this";
					else 	opn.DisplayAs = t.DisplayLabel;
					opn.IsEntityAccess = t.IsEntityAccess;
					salts.Options.Add(opn);
				}
				// Once a lead column exists, the expression is complete enough to close.
				// CurrentExpr then carries the lead's generated sort code.
				if(lead != null)
				{					   
					salts.CurrentExpr = lead.SortExprCode;
					salts.CanBeClosed = true;
				}
			}
			else
			{
				// Direction choices are marked external and labelled from the string resources,
				// while TkName stays the literal asc or desc that _buildSorter recognises.
				QToken opn = new QToken();
				opn.TkName = "asc";
				opn.DisplayAs = StringResources.Ascending;
				opn.IsExternal = true;
				salts.Options.Add(opn);
				opn = new QToken();
				opn.TkName = "desc";
				opn.DisplayAs = StringResources.Descending;
				opn.IsExternal = true;
				salts.Options.Add(opn);
			}
			return salts;
		}

		/// <summary>
		/// Produces completion choices for the filter editor. It parses the filter tokens entered
		/// so far, then asks the parsed node which tokens may follow the partial text tkstr. Parse
		/// or match failure throws "syntax error".
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
		{		  
			SortToken leader; 
			// BuildSorter is called only to obtain the lead token whose provider owns the parser.
			// Its return value and any direction state are not used here.
			BuildSorter(qexpr.OrderTks, out leader);
			UserAssociationTypeFilter parser = new UserAssociationTypeFilter();
			string filterstr = "";
			QToken poTok = null;
			// poTok ends as the last filter token. It is used later to decide whether a closing
			// parenthesis may be offered.
			foreach(QToken t in qexpr.FilterTks)
			{
							  filterstr  += (filterstr == "" ? "" : " ") + t.TkName;
							  poTok = t;
			}
			IExpressionNode expr = leader.Provider.ParseBlock(parser, filterstr); 
						if(expr == null || !expr.MatchOps(0, tkstr.TrimStart(), out List<TextToken> tkns, out string hint))
								 throw new Exception("syntax error");
			TokenOptions salts = new TokenOptions();
			salts.Hint = hint;
			// Closing is allowed only when the whole text reduced to the parser itself and that
			// filter reports itself completed.
			salts.CanBeClosed = (expr == parser && expr is FilterExpr && (expr as FilterExpr).IsCompleted);
			// refresh true forces InitQuery to rebuild even if this node is already cached, so
			// FilterExprCode is regenerated from this expression before it is copied into
			// CurrentExpr.
			if(salts.CanBeClosed && qexpr.FilterTks.Count > 0) 
			{
				QueryProvider itor = leader.Provider as QueryProvider;
				itor.InitQuery(expr, true);
			    salts.CurrentExpr = itor.FilterExprCode;
		  }
		  salts.Options = new List<QToken>();
		  foreach(TextToken n in tkns)
		  {
			  QToken salt = new QToken
			  { 
				TkType = n.TokenType.ToString(),
				TkName = n.Token_,
				DisplayAs = n.Token_
			  };
			  salts.Options.Add(salt); 
		  }
		  // With no token choices, the editor expects a literal. QuoteVal tells it to quote the
		  // value when the hint is the string-value hint.
		  if(salts.Options.Count == 0)
						salts.QuoteVal = hint == StringResources.StrValHint;
		  else
		  if(expr is FilterExpr && poTok != null && poTok.TkName != "(")
		  {
			  // Walks up the parent chain to the nearest open group and offers one ")" for it.
			  // This is skipped right after "(", since an empty group cannot be closed.
			  for(IExpressionNode psh = expr; psh != null; psh = psh.Parent_ )
			  {
				  if(psh is FilterExpr && (psh as FilterExpr).IsGroup)
				  {
					  QToken synt = new QToken(){TkType = TextToken.Kind.EndGroup.ToString(), 
												 TkName = ")", DisplayAs = ")"};
					  salts.Options.Add(synt);
					  break;
				  }
			  }
		  }
		  return salts;
		}
		#endregion

		#region QueryProvider
		/// <summary>
		/// Common base for this set's providers. It fixes both the set type ID and the parent set
		/// type ID to the same constant.
		/// </summary>
		public abstract class QueryProviderBase: QueryGenerator
		{ 
			#region IQueryProvider   
			public override string SetTypeID
			{
				get
				{
					return "UserAssociationTypeSetDS";
				}
			}
			
			public override string ParentSetTypeID
			{
				get
				{
					return "UserAssociationTypeSetDS";
				}
			}
			#endregion
		}
			
		/// <summary>
		/// Provider for the back-tracking CurrentTable sort token. It holds no filter of its own
		/// and forwards property lookups to whichever column follows it in the chain.
		/// </summary>
		public class CurrentTableQueryProvider: QueryGenerator
		{			
			#region IQueryProvider   
			public override string SetTypeID
			{
				get
				{
					return "UserAssociationTypeSetDS";
				}
			}
			
			public override string ParentSetTypeID
			{
				get
				{
					return "UserAssociationTypeSetDS";
				}
			}
			/// <summary>
			/// Returns no parser, so this provider cannot parse filter text itself.
			/// </summary>
			public override IExpressionNode CreateParser()
			{
				return null;
			}

			#endregion

			private SortToken[] _keys = null;

			public CurrentTableQueryProvider(SortToken[] keys)
			{
				_keys = keys;
			}

			/// <summary>
			/// The copy shares the same key array and parameter expression p; nothing is cloned.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				return new CurrentTableQueryProvider(_keys)
				{
					p = p
				};
			}

			/// <summary>
			/// Name-based lookup here yields empty text but reports success and counts one step, so
			/// a CurrentTable hop adds to the step count without adding a property path.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				suc = true;
				expr = true;
				steps = steps + 1;
				return "";
			}
			/// <summary>
			/// Counts its own step, then delegates to the provider of the node that follows
			/// CurrentTable, which produces the actual property text.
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
		/// <summary>
		/// Provider base for this entity's concrete orderings. It compiles the current filter,
		/// builds sequence predicates that continue after a last-seen item, and renders both into
		/// LINQ or SQL.
		/// </summary>
		public abstract class QueryProvider: QueryProviderBase
		{
			public QueryProvider()
			{
			
			}

			/// <summary>
			/// Sentinel key used in place of a null filter, because Dictionary does not accept null
			/// keys.
			/// </summary>
			private static IExpressionNode _nullExprKey = new UserAssociationTypeFilter();
			private static readonly object _cacheLock = new object();
			/// <summary>
			/// Filter cache keyed by expression node. Each value holds the lambda at index 0, its
			/// generated code text at 1, and the compiled delegate at 2. It is static, so all
			/// providers for this entity share it, and access goes through _cacheLock.
			/// </summary>
			protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();

			/// <summary>
			/// Sequence-filter cache keyed by last item ID plus expression text. Each value holds
			/// the lambda, the compiled delegate, the ParameterExpression and the parser at indexes
			/// 0 to 3.
			/// </summary>
			protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();

			/// <summary>
			/// The unsorted, unfiltered input for GenQuery. An IQueryable source keeps ordering and
			/// filtering as expression trees; any other enumerable uses compiled delegates.
			/// </summary>
			private IEnumerable<UserAssociationType> fp;
			public IEnumerable<UserAssociationType> Source
			{
				get
				{
					return fp;
				}
				set
				{
					fp = value;
				}
			}

			public bool IsMainList { get { return true;} }
		   
			#region Query Generation
	/// <summary>
	/// Implemented per ordering column. It returns Source ordered and filtered, continuing after
	/// lastItem when one is given, with suc false on failure.
	/// </summary>
	public abstract IEnumerable<UserAssociationType>
	GenQuery(CallContext cntx, UserAssociationType lastItem, out bool suc);
			
			public override IExpressionNode CreateParser()
			{
				return new UserAssociationTypeFilter();
			}
			
			/// <summary>
			/// Names of key columns appended as extra ordering keys. RepoSqlQuery fills it from
			/// _skeys when only sort tokens were supplied.
			/// </summary>
			protected string[] _keys = null;
			protected SortToken[] _skeys = null;

			/// <summary>
			/// Lambda parameter reused across calls when no current filter exists. The
			/// sequence-filter cache only hits when the same ParameterExpression instance is passed
			/// back.
			/// </summary>
			protected ParameterExpression curr_lambda_para = null; 		   
			protected IExpressionNode LocalFilterExpr = null;
			public 	  IExpressionNode CurrFilterExpr = null;
			public 	  IExpressionNode BuildinFilterExpr = null;
			/// <summary>
			/// The effective per-query filter. When a global filter is set, it already includes
			/// that filter combined as described in InitQuery.
			/// </summary>
			protected Expression<Func<UserAssociationType, bool>> _currFilter = null;
			protected Func<UserAssociationType, bool> _currFilter0 = null;
			public string FilterExprCode = "";
			/// <summary>
			/// Global filter shared by all instances, built by InitGlobalFilter. Its parameter is
			/// reused by InitQuery so the bodies can be merged into one lambda.
			/// </summary>
			protected static Expression<Func<UserAssociationType, bool>> BuildinFilter = null;
			protected static Func<UserAssociationType, bool> BuildinFilter0 = null;
			/// <summary>
			/// Builds the predicate that selects items after lastItem under the current ordering.
			/// It returns null with null predicates when lastItem is null, and null with suc false
			/// when the expression text cannot be obtained or parsed. Otherwise it returns the
			/// parser, reusing a cached predicate when possible.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserAssociationType lastItem, string[] Keys, ParameterExpression d, 
			out Expression<Func<UserAssociationType, bool>> pred, out Func<UserAssociationType, bool> pred0, out bool suc)
			{
				suc = true;
				pred = null; pred0 = null;
				IExpressionNode parser = null;
				if(lastItem != null)
				{
					string fex = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
					if(!suc) return null;
					// For example, lastItem ID 42 with expression text E gives the key "42_(E)".
					string seqid = lastItem.ID + "_(" + fex + ")";
					ArrayList lst;
					lock(_cacheLock)
					{
					// A cached entry is reused only if it was built against the same parameter d.
					// Expression bodies bind to a specific ParameterExpression instance, so an
					// entry built for another d must be rebuilt.
					if(!SeqFilters.TryGetValue(seqid, out lst) || (lst[2] as ParameterExpression) != d)
					{
						parser = CreateParser();
						IExpressionNode expr = ParseBlock(parser, fex);
						if(expr is null || expr != parser) { suc = false; return null;}
						// lastItem is embedded as a constant, so the compiled predicate compares
						// rows against that specific instance's values.
						Expression seqx = Expression.Constant(lastItem);
						string codes;
						Expression body = expr.Output(d, seqx, false, out codes);
						pred = Expression.Lambda<Func<UserAssociationType, bool>>(body, d);
						pred0 = pred.Compile();
						
						// SeqFilters is cleared before each insertion, so it holds at most one
						// entry. An entry that exists for a different d is updated in place
						// instead.
						if(lst == null)
						{
							lst = new ArrayList();
							lst.Add(pred);
							lst.Add(pred0);
							lst.Add(d);
							lst.Add(parser);
							SeqFilters.Clear();
							SeqFilters.Add(seqid, lst);
						}
						else
						{
							lst[0] = pred;
							lst[1] = pred0;
							lst[2] = d;
							lst[3] = parser;
						}
					}
					else
					{
						// Cache hit: all three values are taken from the stored entry and nothing
						// is recompiled.
						pred = lst[0] as Expression<Func<UserAssociationType, bool>>;
						pred0 = lst[1] as Func<UserAssociationType, bool>;
						parser = lst[3] as IExpressionNode;
					}
					}
				}		  

				return parser;
			}

			/// <summary>
			/// Maps a column name to the C# text that reads it from lastItem, with Path inserted.
			/// For example, Path "A." and Name ID give "lastItem.A.ID". Unknown names return empty
			/// text with suc false.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, 
					string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				UserAssociationType entity = GetItem(item, false);
				switch(Name)
				{			 
					case "ID":						
						term = true;
						return "lastItem." + Path + "ID";
					case "TypeName":						
						term = true;
						return "lastItem." + Path + "TypeName";
					default :					
					break;
						
				}
				suc = false;
				return "";
			}
			/// <summary>
			/// Same as the Prefix overload with Prefix true, so the text always starts with
			/// "lastItem.".
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, 
					SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{			
				return GetEntityProperty(cntx, item, Node, true, 
					ref steps, ref term, out expr, out suc);
			}
			/// <summary>
			/// Node-based variant. With Prefix false it returns only Path plus the column, for
			/// example "A.TypeName" for Path "A.".
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, 
					SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{				
				expr = true;
				suc = true;
				// When the previous token is entity access, only the last Path segment is
				// resolved; otherwise the whole Path is walked.
				UserAssociationType entity = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
				switch(Node.Name)
				{			 
					case "ID":						
						term = true;
						return Prefix ? "lastItem." + Path + "ID" : Path + "ID";
					case "TypeName":						
						term = true;
						return Prefix ? "lastItem." + Path + "TypeName" : Path + "TypeName";
					default :					
					break;
						
				}
				suc = false;
				return "";
			}
	
			/// <summary>
			/// Resolves the entity that Path points to inside item by reflection. A blank Path
			/// means item itself, and any result that is not a UserAssociationType yields null.
			/// </summary>
			protected UserAssociationType GetItem(object item, bool last)
			{
				if(Path.Trim() == "") return item as UserAssociationType;
				// Path is expected to be dot-separated, optionally with a trailing dot. "A.B."
				// splits to A and B.
				string[] ss = Path.TrimEnd('.').Split('.');
				object o = item;
				// With last, only the final segment is read from item itself, so "A.B." reads
				// item.B rather than item.A.B. Each segment must name a public property of the
				// object reached so far, or GetProperty returns null and GetValue throws.
				if(last) 
				{		
						PropertyInfo pinfo = o.GetType().GetProperty(ss[ss.Length-1]);
						o = pinfo.GetValue(o, null);				
				}
				else
				{
					for(int i=0; i<ss.Length; i++)
					{
						PropertyInfo pinfo = o.GetType().GetProperty(ss[i]);
						o = pinfo.GetValue(o, null);				
					}
				}
				return o as UserAssociationType;
			}

			public void InitQuery(IExpressionNode pexpr)
			{
				InitQuery(pexpr, false);
			}
			/// <summary>
			/// Makes pexpr the current filter and compiles it, or reuses the compiled result cached
			/// for the same node. refresh forces a rebuild and replaces the cached entry.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				LocalFilterExpr = pexpr;
				lock(_cacheLock)
				{
				ArrayList lst;
				// A null filter is cached under the sentinel key, so the global-filter-only
				// predicate is also built once.
				IExpressionNode expr = (pexpr != null? pexpr : _nullExprKey);
				if(refresh || !Predicates.TryGetValue(expr, out lst))
				{		   
					lst = new ArrayList();
					Expression<Func<UserAssociationType, bool>> lambda = null;
					if(pexpr != null)
					{	
						// The parameter of the global filter is reused so that its body and this
						// body refer to the same parameter and can be merged with AndAlso below.
						ParameterExpression d0 = 
							(BuildinFilter == null 
							? Expression.Parameter(typeof(UserAssociationType), "d")
							: BuildinFilter.Parameters[0]);
		
						Expression body = pexpr.Output(d0, out FilterExprCode);
						lambda = Expression.Lambda<Func<UserAssociationType, bool>>(body, d0);
					}
					else {lambda = null;}
					
					// There are three combinations. Local filter only, or none, gives the lambda
					// or null. Global and local gives (!d.IsRecorded || global) && local. Global
					// only gives !d.IsRecorded || global. The entity must expose an IsRecorded
					// member, or PropertyOrField throws.
					if(BuildinFilter == null)
					{
						_currFilter = lambda;
						_currFilter0 = (_currFilter == null ? null : _currFilter.Compile());
					}
					else if(lambda != null)
					{
						var param = BuildinFilter.Parameters[0];
						UnaryExpression asrc = Expression.Not(
									  Expression.PropertyOrField(param, "IsRecorded"));						  
						var body = Expression.OrElse(asrc, BuildinFilter.Body);
		
						_currFilter = Expression.Lambda<Func<UserAssociationType, bool>>(
									Expression.AndAlso(body, lambda.Body),
									 param
								);
						_currFilter0 = _currFilter.Compile();
					}
					else
					{
						var param = BuildinFilter.Parameters[0];
						UnaryExpression asrc = Expression.Not(
									  Expression.PropertyOrField(param, "IsRecorded"));						  
						var body = Expression.OrElse(asrc, BuildinFilter.Body);
		
						_currFilter = Expression.Lambda<Func<UserAssociationType, bool>>(
									body,
									 param
								);
						_currFilter0 = _currFilter.Compile();

					}
					
					lst.Add(_currFilter);
					lst.Add(FilterExprCode);
					lst.Add(_currFilter0);
					// A normal miss adds a new entry, while a refresh replaces an existing one.
					// Adding over an existing key would throw.
					if(!refresh || !Predicates.ContainsKey(expr))
							Predicates.Add(expr, lst);
					else Predicates[expr] = lst;
				}
				else
				{
					// Cache hit: the filter, its code text and its delegate are restored together,
					// so FilterExprCode matches the reused filter.
					_currFilter = lst[0] as Expression<Func<UserAssociationType, bool>>;
					FilterExprCode = lst[1] as string;
					_currFilter0 = lst[2] as Func<UserAssociationType, bool>;
				}					
				}
				// CurrFilterExpr is set on both paths. RepoSqlQuery reads it to render the filter
				// as SQL.
				CurrFilterExpr = pexpr;
			}
            
			/// <summary>
			/// Sets or extends the static global filter and returns the code generated for the
			/// added expression. A null argument removes the global filter. Each call clears the
			/// predicate cache, since cached per-query filters embed the previous global filter.
			/// </summary>
			public static string InitGlobalFilter(IExpressionNode pexpr)
			{
				if(pexpr == null) 
				{
					BuildinFilter = null;
					BuildinFilter0 = null;
					lock(_cacheLock) { if(Predicates != null) Predicates.Clear(); }
					return "";
				} 
				lock(_cacheLock) { if(Predicates != null) Predicates.Clear(); }
				string codes; 
				// The first call creates the global lambda with parameter d. Later calls AND the
				// new body onto the existing one, reusing its parameter, so global filters
				// accumulate until a null call resets them.
				if(BuildinFilter == null)
				{	 
					var param0 = Expression.Parameter(typeof(UserAssociationType), "d");
					Expression body = pexpr.Output(param0, true, out codes);
					BuildinFilter = Expression.Lambda<Func<UserAssociationType, bool>>(body, param0);

					BuildinFilter0 = BuildinFilter.Compile();
				}
				else
				{
					var param = BuildinFilter.Parameters[0];
					Expression body = pexpr.Output(param, true, out codes);
					// filter expr defined and not null, append with AndAlso
					var bd = Expression.AndAlso(BuildinFilter.Body, body);
		
					var predicate0 = Expression.Lambda<Func<UserAssociationType, bool>>(
										bd,
										param
									);
					BuildinFilter = predicate0;
					BuildinFilter0 = BuildinFilter.Compile();
				}
								
				return codes;
			}
			/// <summary>
			/// Drops one cached predicate. A null key throws, as Dictionary.Remove requires a key;
			/// the null-filter entry sits under the private sentinel instead.
			/// </summary>
			public void RemoveFilter(IExpressionNode key)
			{
				lock(_cacheLock) Predicates.Remove(key);
			}
			#endregion

			#region SQL query
			/// <summary>
			/// Renders the current ordering and filters into SQL. It adds the sorter's ORDER BY
			/// columns, then key columns, then a WHERE text combining the
			/// continuation-after-lastItem predicate, the current filter and any context filter for
			/// UserAssociationType. suc is false if the continuation predicate fails.
			/// </summary>
			public SqlQueryExpr RepoSqlQuery(CallContext cntx, 
			UserAssociationTypeRepoBase repo, IRepoSpecs rspecs, UserAssociationType lastItem, out bool suc,
			out SetRefTree joins)
			{				
				// When only sort tokens were given, their names become the key list used below and
				// in GenSeqPredicates.
				if(_keys == null && _skeys != null)
				{
					List<string> ls = new List<string>();
					foreach(SortToken t in _skeys) ls.Add(t.Name);
					_keys = ls.ToArray();
				}
				suc = true;
				SqlQueryExpr sqlexpr = new SqlQueryExpr();
				joins = new SetRefTree();
				Sorter.ToSql(cntx, rspecs, sqlexpr, joins);
				// Key columns not already on the sorter's forward path are added as further ORDER
				// BY terms in the sorter's direction. Columns reached through entity access are
				// skipped.
				if(_keys != null && _keys.Length > 0)
				{	
				SortToken[] skeys = Sorter.ThenBys;
				var cols = skeys.Where(d => _keys.Contains(d.Name));
				SortToken[] path = Sorter.ForwardPath;
				foreach(SortToken elem in cols)
				{
					if(elem.IsEntityAccess || (elem.PrevBy != null && elem.PrevBy.IsEntityAccess)) continue;
					bool pathAppended = false;
					foreach(SortToken ee in path)
					{
						if(ee.Name == elem.Name) 
						{
							pathAppended = true;
							break;
						}
					}
					if(!pathAppended) 
					{
						
						elem.CurrDir = Sorter.CurrDir;
						elem.ToSql(cntx, rspecs, sqlexpr, joins);
					}
				}
				}
				Expression<Func<UserAssociationType, bool>> fses = null;
				Func<UserAssociationType, bool> fses0 = null;
				
				ParameterExpression d;
				// Reusing the current filter's parameter, or the instance's kept parameter, lets
				// GenSeqPredicates hit its cache across calls.
				if(_currFilter != null)						
					d = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserAssociationType), "d");
					d = curr_lambda_para;
				}
				IExpressionNode expr = GenSeqPredicates(cntx, lastItem, _keys,
											d, out fses, out fses0, out suc);
				if(!suc) return null; 
				if(expr != null)
				{
					string codes;
					expr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out codes);
					// The continuation SQL and the current filter are each parenthesised and
					// joined. The text becomes "( S ) And ( C )", and a context filter then
					// appends " And ( X )".
					if(CurrFilterExpr != null)
					{
						SqlQueryExpr cfexpr = new SqlQueryExpr();
						CurrFilterExpr.ToSql(cntx, rspecs, cfexpr, joins, lastItem, false, out codes);
						sqlexpr.FilterExpr.Insert(0, "( ");
						sqlexpr.FilterExpr.Append(" ) And ( " + cfexpr.FilterExpr + " )");
					}
					if(cntx.ContextFilterExpr("UserAssociationType") != null && cntx.ContextFilterExpr("UserAssociationType") is IExpressionNode)
					{
						var ctexpr = cntx.ContextFilterExpr("UserAssociationType") as IExpressionNode;
						SqlQueryExpr csexpr = new SqlQueryExpr();
						ctexpr.ToSql(cntx, rspecs, csexpr, joins, lastItem, false, out codes);
						if(CurrFilterExpr != null)
							sqlexpr.FilterExpr.Append(" And ( " + csexpr.FilterExpr + " )");
						else
						{
							sqlexpr.FilterExpr.Insert(0, "( ");
							sqlexpr.FilterExpr.Append(" ) And ( " + csexpr.FilterExpr + " )");
						}
					}					
				}
				else if(CurrFilterExpr != null)
				{
					// Without a continuation predicate, the current filter is written directly. A
					// context filter is then combined as "( C ) And ( X )".
					string codes;
					CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out codes);
					if(cntx.ContextFilterExpr("UserAssociationType") != null && cntx.ContextFilterExpr("UserAssociationType") is IExpressionNode)
					{
						var ctexpr = cntx.ContextFilterExpr("UserAssociationType") as IExpressionNode;
						SqlQueryExpr csexpr = new SqlQueryExpr();
						ctexpr.ToSql(cntx, rspecs, csexpr, joins, lastItem, false, out codes);
						sqlexpr.FilterExpr.Insert(0, "( ");
						sqlexpr.FilterExpr.Append(" ) And ( " + csexpr.FilterExpr + " )");
					}
				}
				else if(cntx.ContextFilterExpr("UserAssociationType") != null && cntx.ContextFilterExpr("UserAssociationType") is IExpressionNode)
				{
					// With only a context filter, its SQL is written straight into the query with
					// no wrapping.
					var ctexpr = cntx.ContextFilterExpr("UserAssociationType") as IExpressionNode;
					string codes;
					ctexpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out codes);					
				}

				return sqlexpr;
			}
			
			#endregion
		}
		/// <summary>
		/// Provider for ordering that starts at the ID column.
		/// </summary>
		public class QueryFromID: QueryProvider
		{	
			public QueryFromID(string[] keys)
			{
				_keys = keys;				
			}
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromID(_keys)
				{
					p = p,
					_keys = _keys
				};
			}
			
			/// <summary>
			/// Orders Source by ID, applies the rest of the sort chain and any key columns, then
			/// filters by the continuation and current filters. Returns null with suc false when
			/// any step fails.
			/// </summary>
			public override IEnumerable<UserAssociationType> GenQuery(CallContext cntx, 
			UserAssociationType lastItem, out bool suc)
			{
				IEnumerable<UserAssociationType> Enum;
				suc = true;
				// IQueryable sources keep expression trees so the query provider can translate
				// them. Other sources use LINQ to Objects. Either way, the result is ordered, so
				// later sort nodes take their ThenBy branch.
				if(Sorter.Ascending)
					if(Source is IQueryable<UserAssociationType>)
						Enum = (Source as IQueryable<UserAssociationType>).OrderBy(
								d => d.ID
								);			
					else Enum = Source.OrderBy(
								d => d.ID
								);			
				else 
					if(Source is IQueryable<UserAssociationType>)
						Enum = (Source as IQueryable<UserAssociationType>).OrderByDescending(
								d => d.ID
								);			
					else Enum = Source.OrderByDescending(
								d => d.ID
								);			
				// The remaining chain after the lead column appends itself through UpdateQuery,
				// each node calling the next.
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc);
					if(!suc) return null;
				}
				// Key columns are appended after the chain as tie-breakers, using the same skip
				// rules as RepoSqlQuery so in-memory and SQL orderings agree.
				if(_keys != null && _keys.Length > 0)
				{
					
					SortToken[] skeys = Sorter.ThenBys;
					var cols = skeys.Where(d => _keys.Contains(d.Name));
					SortToken[] path = Sorter.ForwardPath;

					SortNode nd;
					foreach(SortToken elem in cols)
					{
						if(elem.IsEntityAccess || (elem.PrevBy != null && elem.PrevBy.IsEntityAccess)) continue;
						bool pathAppended = false;						
						foreach(SortToken ee in path)
						{
							if(ee.Name == elem.Name) 
							{
								pathAppended = true;
								break;
							}
						}
						if(!pathAppended) 
						{
							elem.CurrDir = Sorter.CurrDir;							
							elem.Node.Append(ref Enum, Sorter.Ascending, out nd, out suc);
							if(!suc) return null;
						}
					}
					
				}
				Expression<Func<UserAssociationType, bool>> fses = null;
				Func<UserAssociationType, bool> fses0 = null;
				
				// The continuation predicate must use the current filter's parameter, or AndAlso
				// below would mix two unbound parameters in one lambda.
				ParameterExpression d;
				if(_currFilter != null)						
					d = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserAssociationType), "d");
					d = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys,
								d, out fses, out fses0, out suc);
				if(!suc) return null;
				
				// Both filters are merged: the expression for IQueryable sources, and a closure
				// over both delegates for in-memory sources.
				if(_currFilter != null)
				{
					if(fses != null)
					{
						fses = Expression.Lambda<Func<UserAssociationType, bool>>(
								Expression.AndAlso(fses.Body, _currFilter.Body), d);
						Func<UserAssociationType, bool> seq0 = fses0;
						fses0 = item => seq0(item) && _currFilter0(item);
					}
					else
					{
						fses = _currFilter;
						fses0 = _currFilter0;
					}
				}
				// Filtering follows ordering. For IQueryable it is one composed expression;
				// otherwise the compiled delegate filters the ordered sequence.
				if(fses != null)
				{
					if(Enum is IQueryable<UserAssociationType>)			
							Enum = (Enum as IQueryable<UserAssociationType>).Where(fses);			
					else Enum = Enum.Where(fses0 != null ? fses0 : fses0);				
				}
				return Enum;
							
			}
			
		}
		/// <summary>
		/// Provider for ordering that starts at the TypeName column. It mirrors QueryFromID except
		/// for the lead sort key.
		/// </summary>
		public class QueryFromTypeName: QueryProvider
		{	
			public QueryFromTypeName(string[] keys)
			{
				_keys = keys;				
			}
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromTypeName(_keys)
				{
					p = p,
					_keys = _keys
				};
			}
			
			/// <summary>
			/// Same steps as QueryFromID.GenQuery, but the first OrderBy uses TypeName, so the
			/// result is ordered, and continued after lastItem, by that string column.
			/// </summary>
			public override IEnumerable<UserAssociationType> GenQuery(CallContext cntx, 
			UserAssociationType lastItem, out bool suc)
			{
				IEnumerable<UserAssociationType> Enum;
				suc = true;
				if(Sorter.Ascending)
					if(Source is IQueryable<UserAssociationType>)
						Enum = (Source as IQueryable<UserAssociationType>).OrderBy(
								d => d.TypeName
								);			
					else Enum = Source.OrderBy(
								d => d.TypeName
								);			
				else 
					if(Source is IQueryable<UserAssociationType>)
						Enum = (Source as IQueryable<UserAssociationType>).OrderByDescending(
								d => d.TypeName
								);			
					else Enum = Source.OrderByDescending(
								d => d.TypeName
								);			
				if(Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref Enum, out suc);
					if(!suc) return null;
				}
				if(_keys != null && _keys.Length > 0)
				{
					
					SortToken[] skeys = Sorter.ThenBys;
					var cols = skeys.Where(d => _keys.Contains(d.Name));
					SortToken[] path = Sorter.ForwardPath;

					SortNode nd;
					foreach(SortToken elem in cols)
					{
						if(elem.IsEntityAccess || (elem.PrevBy != null && elem.PrevBy.IsEntityAccess)) continue;
						bool pathAppended = false;						
						foreach(SortToken ee in path)
						{
							if(ee.Name == elem.Name) 
							{
								pathAppended = true;
								break;
							}
						}
						if(!pathAppended) 
						{
							elem.CurrDir = Sorter.CurrDir;							
							elem.Node.Append(ref Enum, Sorter.Ascending, out nd, out suc);
							if(!suc) return null;
						}
					}
					
				}
				Expression<Func<UserAssociationType, bool>> fses = null;
				Func<UserAssociationType, bool> fses0 = null;
				
				ParameterExpression d;
				if(_currFilter != null)						
					d = _currFilter.Parameters[0];
				else
				{
					if(curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserAssociationType), "d");
					d = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys,
								d, out fses, out fses0, out suc);
				if(!suc) return null;
				
				if(_currFilter != null)
				{
					if(fses != null)
					{
						fses = Expression.Lambda<Func<UserAssociationType, bool>>(
								Expression.AndAlso(fses.Body, _currFilter.Body), d);
						Func<UserAssociationType, bool> seq0 = fses0;
						fses0 = item => seq0(item) && _currFilter0(item);
					}
					else
					{
						fses = _currFilter;
						fses0 = _currFilter0;
					}
				}
				if(fses != null)
				{
					if(Enum is IQueryable<UserAssociationType>)			
							Enum = (Enum as IQueryable<UserAssociationType>).Where(fses);			
					else Enum = Enum.Where(fses0 != null ? fses0 : fses0);				
				}
				return Enum;
							
			}
			
		}
		#endregion

		#region SortTokens
		/// <summary>
		/// Sort node for the ID column. It appends an ID ordering to a LINQ query or an ID term to
		/// a SQL ORDER BY, and lists TypeName as the column that may follow it.
		/// </summary>
		public class IDSort: SortNode
		{
			#region Constructors   
			public IDSort()
			{
			}
			/// <summary>
			/// Sets the flags inherited from SortNode; the parameterless constructor leaves them at
			/// their defaults.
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

			public override SortNode CreateNode()
			{
				return new IDSort();

			}
			public override string Name
			{
				get
				{
					return "ID";
				}
			}
			public override string Property
			{
				get
				{
					return "ID";
				}
			}		
			/// <summary>
			/// ID ends a chain on its own: Next is always null, and assignments are ignored.
			/// </summary>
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
			/// Appends this column, then lets the selected follow-on node append itself, so the
			/// whole chain is applied recursively from here.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				Append(ref Enum, out node, out Suc);
				if(node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			/// <summary>
			/// A null Asc falls back to this node's own direction. The key comes from the
			/// provider's Accessor expression when set, otherwise from the parameter itself.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool isAsc = Asc.HasValue ? Asc.Value: Ascending;
				Expression<Func<T, int>> lambda;
				// The provider's parameter is reused when present, so a key built here can share a
				// parameter with accessor expressions built on it.
				ParameterExpression param = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Func<T, int> f2;
				if(Provider.Accessor == null)
				{
					lambda = Expression.Lambda(Expression.PropertyOrField(param,
					"ID"),
					param) as Expression<Func<T, int>>;
				}
				else
				{
					lambda = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor,
					"ID"),
					param) as Expression<Func<T, int>>;
				}
				f2 = lambda.Compile();
				
				// IOrderedQueryable is tested before IQueryable because every ordered query is
				// also an IQueryable. Testing it first makes an existing order gain ThenBy instead
				// of being replaced by OrderBy. For example, a list already ordered by TypeName
				// gets ThenBy(ID).
				if(Enum is IOrderedQueryable<T>)			
					if(isAsc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lambda);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lambda);
				 else if(Enum is IQueryable<T>)			
					if(isAsc) Enum = (Enum as IQueryable<T>).OrderBy(lambda);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(lambda);
					else if(Enum is IOrderedEnumerable<T>)			
					if(isAsc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f2);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f2);
				 else
				{
					if(isAsc) Enum = Enum.OrderBy(f2);
					else Enum = Enum.OrderByDescending(f2);
				}
			}
			
			/// <summary>
			/// Variant that reads ID from the given expression cac under parameter p. It also
			/// stores p on the provider, so later Append calls without a parameter reuse it.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool isAsc = Asc.HasValue ? Asc.Value: Ascending;
				Provider.p = p;
				var lambda = Expression.Lambda(Expression.PropertyOrField(cac,
				"ID"),
				p) as Expression<Func<T, int>>;
				
				Func<T, int> f2 = lambda.Compile();
				if(Enum is IOrderedQueryable<T>)			
					if(isAsc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lambda);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lambda);
				 else if(Enum is IQueryable<T>)			
					if(isAsc) Enum = (Enum as IQueryable<T>).OrderBy(lambda);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(lambda);
					else if(Enum is IOrderedEnumerable<T>)			
					if(isAsc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f2);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f2);
				 else
				{
					if(isAsc) Enum = Enum.OrderBy(f2);
					else Enum = Enum.OrderByDescending(f2);
				}
			}
			
			#region SQL query generation	
			/// <summary>
			/// Prepare a chainlink's property for SQL query generation.
			/// </summary>			
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Adds ", " only when an ORDER BY term already exists. Without an appended path,
				// the column is qualified by the mapped schema and quoted table name; otherwise by
				// sqlexpr.CurrentPath. For example, CurrentPath t1. with [ ] quoting, descending,
				// gives t1.[ID] DESC.
				string prefix = (sqlexpr.OrderExpr.Length > 0 ? ", " : "");
				if(!sqlexpr.PathAppended)
				sqlexpr.OrderExpr.Append(prefix + rspecs.mapSchema("dbo")+rspecs._elq+"UserAssociationTypes"+rspecs._erq+"."+rspecs._elq+"ID"+rspecs._erq+" " + (Ascending ? "ASC" : "DESC"));
				else sqlexpr.OrderExpr.Append(prefix + sqlexpr.CurrentPath+rspecs._elq+"ID"+rspecs._erq+" " + (Ascending ? "ASC" : "DESC"));
			}
			#endregion
			
			/// <summary>
			/// TypeName is the only column that may follow ID. Below the top chain, the first
			/// CurrentTable option of the previous node is also offered, so the user can step back
			/// to the current table.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> lst;
				lst = new List<SortNode>(new []{
				new TypeNameSort(false, false, false, false)
				});
				if(!IsTopChain)
				{
					SortNode nd;
					foreach(SortNode nd0 in lst) 
					{
						nd = nd0; nd.IsTopChain = false;
					}
					if(PrevBy != null)
					{
						foreach(SortNode prev in PrevBy.ThenBys) 
						{
							nd = prev;
							if(nd is CurrTableSortBase)
							{
								lst.Add(nd);
								break;
							}
						}
					}
				}
				_thenBys = lst.ToArray();
			}
		}
		/// <summary>
		/// Sort node for the TypeName column. It mirrors IDSort with a string key and lists ID as
		/// the column that may follow it.
		/// </summary>
		public class TypeNameSort: SortNode
		{
			#region Constructors   
			public TypeNameSort()
			{
			}
			public TypeNameSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}			
			public TypeNameSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			#endregion

			public override SortNode CreateNode()
			{
				return new TypeNameSort();

			}
			public override string Name
			{
				get
				{
					return "TypeName";
				}
			}
			public override string Property
			{
				get
				{
					return "TypeName";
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
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				Append(ref Enum, out node, out Suc);
				if(node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			/// <summary>
			/// As in IDSort, a null Asc uses the node's own direction. The string key is ordered
			/// with default comparison, and ThenBy is used when the sequence is already ordered.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool isAsc = Asc.HasValue ? Asc.Value: Ascending;
				Expression<Func<T, string>> lambda;
				ParameterExpression param = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Func<T, string> f2;
				if(Provider.Accessor == null)
				{
					lambda = Expression.Lambda(Expression.PropertyOrField(param,
					"TypeName"),
					param) as Expression<Func<T, string>>;
				}
				else
				{
					lambda = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor,
					"TypeName"),
					param) as Expression<Func<T, string>>;
				}
				f2 = lambda.Compile();
				
				if(Enum is IOrderedQueryable<T>)			
					if(isAsc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lambda);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lambda);
				 else if(Enum is IQueryable<T>)			
					if(isAsc) Enum = (Enum as IQueryable<T>).OrderBy(lambda);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(lambda);
					else if(Enum is IOrderedEnumerable<T>)			
					if(isAsc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f2);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f2);
				 else
				{
					if(isAsc) Enum = Enum.OrderBy(f2);
					else Enum = Enum.OrderByDescending(f2);
				}
			}
			
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool isAsc = Asc.HasValue ? Asc.Value: Ascending;
				Provider.p = p;
				var lambda = Expression.Lambda(Expression.PropertyOrField(cac,
				"TypeName"),
				p) as Expression<Func<T, string>>;
				
				Func<T, string> f2 = lambda.Compile();
				if(Enum is IOrderedQueryable<T>)			
					if(isAsc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(lambda);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(lambda);
				 else if(Enum is IQueryable<T>)			
					if(isAsc) Enum = (Enum as IQueryable<T>).OrderBy(lambda);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(lambda);
					else if(Enum is IOrderedEnumerable<T>)			
					if(isAsc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(f2);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(f2);
				 else
				{
					if(isAsc) Enum = Enum.OrderBy(f2);
					else Enum = Enum.OrderByDescending(f2);
				}
			}
			
			#region SQL query generation	
			/// <summary>
			/// Prepare a chainlink's property for SQL query generation.
			/// </summary>			
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string prefix = (sqlexpr.OrderExpr.Length > 0 ? ", " : "");
				if(!sqlexpr.PathAppended)
				sqlexpr.OrderExpr.Append(prefix + rspecs.mapSchema("dbo")+rspecs._elq+"UserAssociationTypes"+rspecs._erq+"."+rspecs._elq+"TypeName"+rspecs._erq+" " + (Ascending ? "ASC" : "DESC"));
				else sqlexpr.OrderExpr.Append(prefix + sqlexpr.CurrentPath+rspecs._elq+"TypeName"+rspecs._erq+" " + (Ascending ? "ASC" : "DESC"));
			}
			#endregion
			
			/// <summary>
			/// ID is the only column that may follow TypeName, plus the inherited CurrentTable
			/// option when this node is not at the top of the chain.
			/// </summary>
			protected override void loadOptions()
			{
				List<SortNode> lst;
				lst = new List<SortNode>(new []{
				new IDSort(false, false, false, false)
				});
				if(!IsTopChain)
				{
					SortNode nd;
					foreach(SortNode nd0 in lst) 
					{
						nd = nd0; nd.IsTopChain = false;
					}
					if(PrevBy != null)
					{
						foreach(SortNode prev in PrevBy.ThenBys) 
						{
							nd = prev;
							if(nd is CurrTableSortBase)
							{
								lst.Add(nd);
								break;
							}
						}
					}
				}
				_thenBys = lst.ToArray();
			}
		}

		/// <summary>
		/// Back-tracking sort node named CurrentTable. It adds no ordering of its own and forwards
		/// to the node set in Next, reading it against the current table.
		/// </summary>
		public class CurrTableSort: CurrTableSortBase
		{
			#region IQueryProvider   
			/// <summary>
			/// Gets the set type ID (for its owning <see cref="M:SetPlusRepoBase">repository class</see>).
			/// </summary>
			public override string SetTypeID
			{
				get
				{
					return "UserAssociationTypeSetDS";
				}
			}			
			#endregion

			private SortNode _next  = null;

			public CurrTableSort()
			{			   
				// Marking the node as entity access makes NextSorters offer columns, not
				// directions, right after it.
				IsEntityAccess = true;
			}

			public override string Name
			{
				get
				{
					return "CurrentTable";
				}
			}
			public override string Property
			{
				get
				{
					return "CurrentTable";
				}
			}		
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
			
			public override SortNode CreateNode()
			{
				return new CurrTableSort();

			}
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode node;
				Append(ref Enum, out node, out Suc);
				// Append can return a null node when Next is unset, so the null check is needed
				// before following the chain.
				if(node != null && node.CurrThenBy != null && Suc)
					node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}
			/// <summary>
			/// Hands its parameter to Next's provider and clears Next's Accessor, so the next
			/// column is read straight from the row parameter rather than through a nested path.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				if(Next != null)
				{
					Next.Provider.p = Provider.p;
					Next.Provider.Accessor = null;
					Next.Append(ref Enum, Asc, out next, out Suc);
				}				
			}
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)			
			{
				Suc = true;
				next = null;
				if(Next != null)
				{
					Next.Provider.p = p;
					Next.Provider.Accessor = null;
					Next.Append(ref Enum, Asc, out next, out Suc);
				}
			}
			#region SQL query generation	
			/// <summary>
			/// Resets the join reference and current path, so the following columns render against
			/// the base table.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				joins.CurrentRef = null;
				sqlexpr.CurrentPath = "";
				sqlexpr.PathAppended = false;
			
			}
			#endregion
			/// <summary>
			/// No further options are loaded, so this node contributes no follow-on columns of its
			/// own.
			/// </summary>
			protected override void loadOptions()
			{
			}
		}
		#endregion			
	}
}
