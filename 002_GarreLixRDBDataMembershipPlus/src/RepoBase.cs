/*
 * Defines the abstract repository base for SignalRHostState entities, with the query machinery
 * nested inside it. Ordering tokens become a chain of SortTokens (BuildSorter), and filter tokens
 * are parsed by the lead token's provider. QueryProvider.InitQuery compiles that filter, merges it
 * with the static global filter from InitGlobalFilter, and caches the result. GenQuery later turns
 * Source into an ordered, filtered LINQ query; RepoSqlQuery emits the same ordering and filtering
 * as SQL fragments. When a last item is given, both add a predicate that resumes after it. The
 * Predicates and SeqFilters caches are static and lock-guarded, and InitGlobalFilter empties
 * Predicates, so it should run before the InitQuery calls it is meant to affect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using GarreLix.RDB.Data.MembershipPlus.Resources;


namespace GarreLix.RDB.Data.MembershipPlus {
		/// <summary>
		/// Storage-specific work (existence checks, add/update, remove, lookups, counts, paging) is
		/// left abstract for subclasses. This base supplies the static sort and filter builders and
		/// the nested providers and sort nodes that subclasses use to shape queries.
		/// </summary>
		public abstract class SignalRHostStateRepoBase : IJointSet{

			/// <summary>
			/// Backing field for RDBContext; it stays null until a caller assigns the property.
			/// </summary>
			private MembershipPlusRepoBase rdbContext = null;


			public abstract string NextJoin(string membname, string psetid);

			
			public abstract bool RepoDoesExist(CallContext cntx);

			
			public abstract SignalRHostStateUpdateResult RepoAddOrUpdate(CallContext cntx, SignalRHostState entity);


			public abstract void RepoRemove(CallContext cntx, SignalRHostState entity);

			
			/// <summary>
			/// The key is the pair HostName and ApplicationID, the same two columns that
			/// GetRepoQuery uses as the default ordering.
			/// </summary>
			public abstract SignalRHostState RepoLookupByKey(CallContext cntx, string _HostName,string _ApplicationID);
			
			public abstract SignalRHostState RepoLoadEntityGraphRecurs(CallContext cntx, string _HostName,string _ApplicationID, EntitySetType[] excludedSets,EntitySetRelation[] futherDrillSets);
			
			public abstract List<SignalRHostState> RepoLookupByNature(CallContext cntx, string _HostName,string _ApplicationID);
			
			
			/// <summary>
			/// QueryProvider.GetEntityProperty calls this to fill in an entity's Application_Ref
			/// when it is still null, before reading properties through that reference.
			/// </summary>
			public abstract Application_ LoadUpperApplication_Ref(CallContext cntx, SignalRHostState entity);
			
			public MembershipPlusRepoBase RDBContext { get{ return rdbContext; } set{ rdbContext=value; } }




			/// <summary>
			/// The SortToken is the lead token that GetRepoQuery returns; its provider carries the
			/// compiled filter and the ordering.
			/// </summary>
			public	abstract	long			RepoQueryItemCount		(CallContext cntx,SortToken queryptr);


			
			/// <summary>
			/// A null maxcount passes no limit through to the implementation.
			/// </summary>
			public	abstract	IEnumerable<SignalRHostState>		
									RepoQuery				(CallContext cntx,SortToken queryptr,int? maxcount=null);

			
			public	abstract	IEnumerable<SignalRHostState>		
									RepoQueryAll			(CallContext cntx,SortToken queryptr,int? maxcount=null);

			
			public	abstract	long			RepoConstraintQueryCount	(CallContext cntx,SignalRHostStateSetConstraints constraints,SortToken queryptr);

			
			public	abstract	ConstraintsPtr[]	RepoConstraintsFindMatches	(CallContext cntx, SignalRHostStateSetConstraints[] cnstSets, SortToken queryptr);

			
			public	abstract	IEnumerable<SignalRHostState>		
									RepoConstraintQuery		(CallContext cntx,SignalRHostStateSetConstraints constraints,SortToken queryptr,int? maxcount=null);
			
			public	abstract	IEnumerable<SignalRHostState>		
									RepoConstraintQueryAll	(CallContext cntx,SignalRHostStateSetConstraints constraints,SortToken queryptr,int? maxcount=null);


			
			public	abstract	SignalRHostStatePageBlock		
									RepoGetPageBlocks		(CallContext cntx, int pagesize, SortToken queryptr, SignalRHostState prevlast, int? maxblocks=null);


			
			public	abstract	IEnumerable<SignalRHostState>		
									RepoGetPageItems		(CallContext cntx, int pagesize, SortToken queryptr, SignalRHostState prevlast);


			#region Query Building

				/// <summary>
				/// Builds the lead SortToken that the abstract query methods take. With no
				/// expression it orders by HostName then ApplicationID. The filter text is the
				/// FilterTks names joined by spaces, ANDed with set.SetFilter when that is present.
				/// Example: a token filter "HostName == 'a'" and a set filter "X" give "( HostName
				/// == 'a' ) &amp;&amp; ( X )". The lead provider must be a QueryProvider, since
				/// InitQuery is reached through a cast; every token from GetSortOptions has one.
				/// </summary>
				public SortToken GetRepoQuery(QueryExpresion qexpr,SignalRHostStateSet set)
				{

				if( qexpr==null )
				{

					// The default expression sets only OrderTks, so FilterTks stays null; the null
					// check below covers that case.
					qexpr = new QueryExpresion{ OrderTks = new List<QToken>() };
				qexpr.OrderTks.Add( new QToken{ TkName = "HostName" } );

				qexpr.OrderTks.Add( new QToken{ TkName = "ApplicationID" } );

				}

				SortToken lead;
				// Only the head of the chain is kept, because the head's provider is the one that
				// runs the query.
				BuildSorter(qexpr.OrderTks,out lead);
				IExpressionNode e = new SignalRHostStateFilter();
				string f = "";
				if( qexpr!=null && qexpr.FilterTks!=null && qexpr.FilterTks.Count>0 ) {

				foreach( QToken t in qexpr.FilterTks )
						f += (f==""?"":" ") + t.TkName;
				}

				// The set's own filter is wrapped together with the user filter rather than
				// replacing it, so both conditions must hold.
				if(!string.IsNullOrEmpty(set.SetFilter))
				{

				if(string.IsNullOrEmpty(f))
					f = set.SetFilter;

				else
				f = "( " + f + " ) && ( " + set.SetFilter + " )"; 

				}




				IExpressionNode e0;

				// With an empty filter InitQuery is not called here, so the provider keeps
				// whatever filter state it already holds.
				if( f!="" )
				{

				e0 = lead.Provider.ParseBlock( e,f );
				// ParseBlock hands back the root node only when the whole text forms one
				// expression; any other result is reported as a filter error.
				if( e0!=e ) throw new Exception( "filter expression error" );

				( lead.Provider as QueryProvider ).InitQuery( e );
				}



				return lead;
				}




				/// <summary>
				/// Lists the sort tokens a chain may start with, in the order HostName,
				/// ApplicationID, LastMsgId, Application_Ref. Each provider gets the other key
				/// columns as tie-breaks: HostName is followed by ApplicationID, ApplicationID by
				/// HostName, and LastMsgId by both. A new list and new tokens are built on every
				/// call, so callers can set directions on them without touching other chains.
				/// </summary>
				public static List<SortToken> GetSortOptions(bool BackTracking=false)
				{
				List<SortToken> l = new List<SortToken>();
				List<SortToken> l1 = new List<SortToken>();
				SortToken k;


				// Tokens with sid 0 and 2 go only into l1, the key set handed to the
				// Application_Ref provider; they are never offered as starting sorts.
				k = new SortToken( new QueryFromHostName(new string[] { "ApplicationID" }),new HostNameSort(false,false,false), sid: 0);
				l1.Add(k);



				k = new SortToken( new QueryFromHostName(new string[] { "ApplicationID" }),new HostNameSort(false,false,false), sid: 1);
				l.Add(k);
				l1.Add(k);



				k = new SortToken( new QueryFromApplicationID(new string[] { "HostName" }),new ApplicationIDSort(false,false,false), sid: 2);
				l1.Add(k);



				k = new SortToken( new QueryFromApplicationID(new string[] { "HostName" }),new ApplicationIDSort(false,false,false), sid: 3);
				l.Add(k);
				l1.Add(k);



				k = new SortToken( new QueryFromLastMsgId(new string[] { "ApplicationID","HostName" }),new LastMsgIdSort(false,false,false), sid: 4);
				l.Add(k);



				// The Application_Ref token receives all four l1 tokens (sid 0 to 3). Its GenQuery
				// appends them after the referenced ordering, and RepoSqlQuery reduces them to
				// their names.
				l.Add( new SortToken(new QueryFromApplication_Ref(l1.ToArray()),new Application_RefSort(false,false,false),5) );
				return l;
				}
				/// <summary>
				/// Removes comma tokens in place from the caller's list. The loop runs once per
				/// original element, and j advances only past kept items. Example: ["HostName",
				/// ",", "ApplicationID"] becomes ["HostName", "ApplicationID"].
				/// </summary>
				static void trimOrderExpr(List<QToken> l)
				{
				for( int i=l.Count,j=0,k=0;k<i;k++ )
				{
				if( l[j].TkName.Trim()=="," ) l.RemoveAt(j);
				else j++;
				}
				}


				/// <summary>
				/// Returns the last token of the chain and puts its first token in lead; both are
				/// null when no order tokens remain.
				/// </summary>
				public static SortToken BuildSorter(List<QToken> sorters,out SortToken lead)
				{
				bool IsDir;
				return _buildSorter(sorters,out IsDir,out lead);

				}
				/// <summary>
				/// Walks the order tokens. The first must match a starting option from
				/// GetSortOptions. Each later token is either "asc"/"desc", which sets the
				/// direction of the current token, or the name of one of its ThenBys, which becomes
				/// the new current token. Anything else throws "sort syntax error". IsDir reports
				/// whether the last token was a direction. Example: ["HostName", "desc",
				/// "ApplicationID"] gives lead HostName with Directions[1] and returns the
				/// ApplicationID token with IsDir false.
				/// </summary>
				public static SortToken _buildSorter(List<QToken> sorters,out bool IsDir,out SortToken lead)
				{
				SortToken key = null;
				List<SortToken> l;
				lead = null;

				// Commas are dropped first, so separators in the token list do not count as sort
				// names.
				trimOrderExpr(sorters);
				IsDir = false;
				for( int i=0;i<sorters.Count;i++ )
				{
				if( i==0 ) {
				l = GetSortOptions();
				// SingleOrDefault also throws if two options share a name; the returned list holds
				// one token per name.
				key = l.Where((SortToken d) => d.Name == sorters[i].TkName).SingleOrDefault();
				if (key == null) throw new Exception("sort syntax error");
				lead = key;
				}
				else {
				if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")	{
				// The keyword check ignores case, and "asc" in any casing picks Directions[0].
				key.CurrDir = sorters[i].TkName.ToLower() == "asc" ? key.Directions[0] : key.Directions[1];
				IsDir = true;
				}
				else {
				// Only names offered by the current token's ThenBys can follow it, which limits a
				// chain to the paths the sort nodes define.
				key = key.ThenBys.Where((SortToken d) => d.Name == sorters[i].TkName).SingleOrDefault();
				if (key == null) throw new Exception("sort syntax error");
				IsDir = false;
				}
				}
				}


				// Marks only the final token of the chain as selected.
				if( key!=null ) key.IsNodeSelected = true;
				return key;
				}

				/// <summary>
				/// Works out which order tokens may come next after a partial list. If no chain
				/// exists yet, or the last token was a direction, or the current token is a
				/// navigation, it offers sort names: the starting options or the current token's
				/// ThenBys. Otherwise it offers only "asc" and "desc", marked external. Example:
				/// after ["HostName"] it offers asc/desc; after ["HostName", "asc"] it offers
				/// HostName's ThenBys.
				/// </summary>
				public static TokenOptions NextSorters(List<QToken> sorters)
				{
				SortToken lead,key;
				bool IsDir;

				key = _buildSorter(sorters,out IsDir,out lead);
				bool IsEntityAccess = false;
				IEnumerable<SortToken> s;


				if (key == null) s = GetSortOptions();
				else {
				s = key.ThenBys;
				IsEntityAccess = key.IsEntityAccess;
				}



				List<QToken> l = new List<QToken>();
				TokenOptions options = new TokenOptions{ Hint="", CanBeClosed = false, Options=new List<QToken>()};
				QToken p;



				if (key == null || IsDir || key.IsEntityAccess)	{
				foreach (SortToken d in s) {
				// After a navigation, current-table nodes are left out, so the list shows only
				// columns of the referenced set.
				if (IsEntityAccess && d.Node is CurrTableSortBase) continue;

				p = new QToken();
				p.TkName = d.Name;

				// Current-table nodes are shown with the label "this" instead of their own label.
				if (d.Node is CurrTableSortBase) p.DisplayAs = "this";
				else p.DisplayAs = d.DisplayLabel;

				p.IsEntityAccess = d.IsEntityAccess;
				options.Options.Add(p);
				}

				// Once a lead exists the chain can end here, and the sort code built so far is
				// returned for display.
				if (lead != null) {
				options.CurrentExpr = lead.SortExprCode;
				options.CanBeClosed = true;
				}

				}
				else {
				p = new QToken();
				p.TkName = "asc";
				p.DisplayAs = StringResources.Ascending;
				p.IsExternal = true;
				options.Options.Add(p);

				p = new QToken();
				p.TkName = "desc";
				p.DisplayAs = StringResources.Descending;
				p.IsExternal = true;
				options.Options.Add(p);
				}

				return options;
				}


				/// <summary>
				/// Suggests the next filter tokens. It builds the sort chain to get the lead
				/// provider and parses the joined FilterTks text. MatchOps then checks the typed
				/// text tkstr against the parse state and returns candidate tokens and a hint. It
				/// throws "syntax error" when parsing fails or nothing matches. qexpr.FilterTks
				/// must be non-null here; an empty list parses as "".
				/// </summary>
				public static TokenOptions NextFilters(QueryExpresion qexpr,string tkstr)
				{
				SortToken lead;
				BuildSorter(qexpr.OrderTks,out lead);


				IExpressionNode e = new SignalRHostStateFilter();
				string filter = "";
				QToken ftk = null;
				foreach( QToken t in qexpr.FilterTks )
				{
				filter += (filter==""?"":" ") + t.TkName;
				// ftk ends up holding the last filter token; it decides later whether a closing
				// parenthesis may be offered.
				ftk = t;
				}


				IExpressionNode e0 = lead.Provider.ParseBlock( e,filter );
				List<TextToken> topts;

				string ch;
				if(e0==null || !e0.MatchOps(0,tkstr.TrimStart(),out topts,out ch)) throw new Exception("syntax error");


				// The filter can be closed only when parsing reduced to the root node and that
				// node is a completed FilterExpr.
				TokenOptions options = new TokenOptions{ Hint=ch,CanBeClosed = (e0==e && e0 is FilterExpr && (e0 as FilterExpr).IsCompleted)};
				if(options.CanBeClosed && qexpr.FilterTks.Count>0)
				{
				QueryProvider provider = lead.Provider as QueryProvider;
				// refresh forces the cached predicate for this node to be rebuilt, so
				// FilterExprCode matches the text just parsed.
				provider.InitQuery(e0,true);
				options.CurrentExpr = provider.FilterExprCode;
				}



				options.Options = new List<QToken>();
				foreach( TextToken t in topts )
				{

				QToken tk = new QToken{ 
						TkType = t.TokenType.ToString(),
						TkName = t.Token_,
						DisplayAs = t.Token_
				};
				options.Options.Add(tk);
				}

				// With no candidate tokens, the caller is told to quote the value when the hint is
				// the string-value hint.
				if(options.Options.Count==0) options.QuoteVal=ch==StringResources.StrValHint;
				else if(e0 is FilterExpr && ftk!=null && ftk.TkName!="(")
				{


				// Climbs the parent chain from the parsed node; the first enclosing group found
				// adds ")" as an option. Nothing is added right after a "(" token.
				IExpressionNode cmpr = e0;
				for( ;cmpr!=null;cmpr = cmpr.Parent_ )
				if( cmpr is FilterExpr && (cmpr as FilterExpr).IsGroup )
				{

				options.Options.Add( 
						new QToken{ TkType=TextToken.Kind.EndGroup.ToString() , TkName = ")" , DisplayAs = ")" }
				);
				break;
				}


				}




				return options;
				}

				#endregion



				#region Query Providers


		/// <summary>
		/// Fixes both the set type and the parent set type to the SignalRHostState data set for
		/// providers derived from it.
		/// </summary>
		public abstract class QueryProviderBase : QueryGenerator
		{
			public override string SetTypeID { get { return "SignalRHostStateSetDS";} } 
			public override string ParentSetTypeID { get { return "SignalRHostStateSetDS";} } 

		}


		/// <summary>
		/// Provider for a node that stands for the current table. It has no parser. Its node-based
		/// GetEntityProperty overloads add a step and delegate to the provider of Node.CurrThenBy,
		/// so the property text comes from the next node in the chain.
		/// </summary>
		public class CurrentTableQueryProvider : QueryGenerator
		{

			public override string SetTypeID { get { return "SignalRHostStateSetDS";} } 
			public override string ParentSetTypeID { get { return "SignalRHostStateSetDS";} } 

			public override IExpressionNode CreateParser() {

						return null;
			}

			SortToken[] _keys = null;
			public CurrentTableQueryProvider(SortToken[] keys)
			{
					_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
						// The copy shares the same keys array and carries over p.
						CurrentTableQueryProvider c = new CurrentTableQueryProvider(_keys);
						c.p = p;
						return c;
			}

			/// <summary>
			/// By name it contributes no text but still counts one step and reports success.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term,out bool expr, out bool suc)
			{
					suc = true;
					expr = true;
					steps = steps + 1;
					return "";
			}

			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term,out bool expr, out bool suc)
			{
					steps = steps + 1;
					return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
			}

			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term,out bool expr, out bool suc)
			{
					steps = steps + 1;
					return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
			}

		}
		

		/// <summary>
		/// Base of the column and navigation providers. Each instance holds its own current filter.
		/// The static caches Predicates and SeqFilters, and the global filter, are shared by every
		/// instance in the process, and the caches are locked whenever they are read or written.
		/// </summary>
		public abstract class QueryProvider : QueryProviderBase
		{

			/// <summary>
			/// Dictionary keys cannot be null, so this node is used as the Predicates key when
			/// InitQuery receives a null filter.
			/// </summary>
			private static IExpressionNode _nullExprKey = new SignalRHostStateFilter();
			/// <summary>
			/// Each entry is an ArrayList of [filter expression, FilterExprCode text, compiled
			/// delegate], in that order; InitQuery reads it back by those indexes.
			/// </summary>
			protected static Dictionary<IExpressionNode,ArrayList> Predicates = new Dictionary<IExpressionNode,ArrayList>();
			/// <summary>
			/// Each entry is an ArrayList of [predicate expression, compiled predicate, parameter,
			/// parsed node], keyed by the last item and its filter text.
			/// </summary>
			protected static Dictionary<string,ArrayList> SeqFilters = new Dictionary<string,ArrayList>();



			/// <summary>
			/// Items GenQuery orders and filters. When it is an IQueryable, the whole query stays
			/// an expression tree; otherwise compiled delegates are used.
			/// </summary>
			private IEnumerable<SignalRHostState> source;

			public abstract IEnumerable<SignalRHostState> GenQuery(CallContext cntx,SignalRHostState lastItem,out bool suc);

			protected string[] _keys = null;
			protected SortToken[] _skeys = null;




			/// <summary>
			/// Created on first need and reused when there is no current filter. Repeated calls
			/// then pass the same parameter to GenSeqPredicates, which lets SeqFilters hits match
			/// on cache[2].
			/// </summary>
			protected ParameterExpression curr_lambda_para = null;
			protected IExpressionNode LocalFilterExpr = null;
			public IExpressionNode CurrFilterExpr = null;
			public IExpressionNode BuildinFilterExpr = null;

			/// <summary>
			/// Global filter set by InitGlobalFilter and combined into every later InitQuery;
			/// BuildinFilter0 is its compiled form.
			/// </summary>
			protected static Expression<Func<SignalRHostState,bool>> BuildinFilter = null;
			protected static Func<SignalRHostState,bool> BuildinFilter0 = null;

			/// <summary>
			/// Combined filter built by InitQuery: the local filter, the global filter, or both.
			/// _currFilter0 is the compiled delegate used for in-memory sequences.
			/// </summary>
			protected Expression<Func<SignalRHostState,bool>> _currFilter = null;
			protected Func<SignalRHostState,bool> _currFilter0 = null;
			public string FilterExprCode = "";

			public QueryProvider()			{ 
			}
			
			public IEnumerable<SignalRHostState> Source {get{ return source;} set {source = value;} }	
			public bool IsMainList { get { return true; } }
			public override IExpressionNode CreateParser()
			{

				return new SignalRHostStateFilter();
			}


			/// <summary>
			/// Builds the predicate that keeps only items positioned after lastItem for the given
			/// key columns, from the text GetSeqFilterExpression returns. With no lastItem it
			/// returns null with suc true, so no resume filter applies. A failed text build or a
			/// parse that does not reduce to the root sets suc false. lastItem is embedded as a
			/// constant, so each item needs its own cache entry.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, SignalRHostState lastItem,string[] Keys,ParameterExpression p,out Expression<Func<SignalRHostState,bool>> pred, out Func<SignalRHostState,bool> pred0,out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;

				IExpressionNode e0 = null;

				if( lastItem!=null )
				{

				string q = GetSeqFilterExpression(cntx,lastItem,Keys,out suc);
				if( !suc ) return null;



				// Example key: ApplicationID "app1", HostName "h1" and filter text q give
				// "app1_h1_(q)".
				string key = lastItem.ApplicationID+"_"+lastItem.HostName+"_("+q+")";
				ArrayList cache = null;


				lock(SeqFilters)
				{
				// A cached entry is reused only for the same key and the same parameter object.
				// Its body is later ANDed with _currFilter.Body, which must refer to the same
				// parameter.
				if(!SeqFilters.TryGetValue(key,out cache) || ((cache[2] as ParameterExpression)!=p))
				{
				IExpressionNode e = CreateParser();
				IExpressionNode e2 = ParseBlock(e,q);



				if(e2!=null && e==e2)
				{
				ConstantExpression _nq = Expression.Constant(lastItem);
				Expression ex = e2.Output( p, _nq, false, out q );


				pred = Expression.Lambda<Func<SignalRHostState,bool>>(ex,p);
				pred0 = pred.Compile();

				if(cache==null)
				{
				cache = new ArrayList();
				cache.Add(pred);
				cache.Add(pred0);
				cache.Add(p);
				cache.Add(e);
				// The dictionary is cleared before each new entry, so it never holds more than one
				// resume predicate.
				SeqFilters.Clear();
				SeqFilters.Add(key,cache);
				}
				else
				{
				cache[0] = pred;
				cache[1] = pred0;
				cache[2] = p;
				cache[3] = e;

				}
				e0 = e;
				}
				else suc = false;

				}
				else
				{
				pred = cache[0] as Expression<Func<SignalRHostState,bool>>;
				pred0 = cache[1] as Func<SignalRHostState,bool>;
				e0 = cache[3] as IExpressionNode;
				}
				}

				return e0;
				}
				else return null;
			}


			/// <summary>
			/// Returns expression text that reads the named scalar from lastItem through the
			/// current Path, for example "lastItem.HostName" when Path is empty. term is set
			/// because these columns end a chain. Unknown names yield "" with suc false.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term,out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				var t = GetItem(item, false);
				switch( Name )
				{


				case "HostName" : term = true; 

				return "lastItem." + Path + "HostName";

				case "ApplicationID" : term = true; 

				return "lastItem." + Path + "ApplicationID";

				case "LastMsgId" : term = true; 

				return "lastItem." + Path + "LastMsgId";


				default : break;
				}
				suc = false;
				return "";
			}



			public override string GetEntityProperty(CallContext cntx, object item,SortToken Node, ref int steps, ref bool term,out bool expr, out bool suc)
			{
				return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
			}


			/// <summary>
			/// Prefix decides whether "lastItem." is put in front of the Path-qualified name. For
			/// Application_Ref, the next node's provider gets Path plus "Application_Ref." and
			/// produces the text with Prefix false. "lastItem." is then added only when that
			/// provider reports expr true.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item,SortToken Node, bool Prefix, ref int steps, ref bool term,out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				var t = GetItem(item, Node.PrevBy!=null && Node.PrevBy.IsEntityAccess);
				switch( Node.Name)
				{


				case "HostName" : term = true; 
				return Prefix ? "lastItem." + Path + "HostName" : Path + "HostName"; 


				case "ApplicationID" : term = true; 
				return Prefix ? "lastItem." + Path + "ApplicationID" : Path + "ApplicationID"; 


				case "LastMsgId" : term = true; 
				return Prefix ? "lastItem." + Path + "LastMsgId" : Path + "LastMsgId"; 



				case "Application_Ref" : {
				// A navigation with nothing after it names no property, so it fails.
				if( Node.CurrThenBy == null ) { suc = false; return null; }
				steps = steps + 1; 


				string tmp = Node.CurrThenBy.Provider.Path;
				Node.CurrThenBy.Provider.Path = Path + "Application_Ref" + ".";
				var lastItem1 = t;

				// The reference is loaded through a new repository from the call context only when
				// a context is given. Without a context, a null reference is left as it is.
				if( cntx!=null && lastItem1.Application_Ref==null)
				{
				var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateSignalRHostStateRepo();
				lastItem1.Application_Ref = repo.LoadUpperApplication_Ref(cntx, lastItem1);
				}


				string tt;
				if(Prefix)
				{
				string t0 =	Node.CurrThenBy.Provider.GetEntityProperty(cntx, t,Node.CurrThenBy,false, ref steps, ref term,out expr, out suc);
				if(expr) tt = "lastItem." + t0;
				else tt = t0;
				}
				else tt = Node.CurrThenBy.Provider.GetEntityProperty(cntx, t,Node.CurrThenBy,false, ref steps, ref term,out expr, out suc);
				if(!suc) return null;
				return tt;

				}


				default : break;
				}
				suc = false;
				return "";
			}

			/// <summary>
			/// Resolves the entity an item refers to through Path. An empty Path returns the item
			/// itself. Otherwise the dotted members are read by reflection: all in turn, or with
			/// last only the final member read directly from item. Example: Path "A.B." walks
			/// item.A.B, or reads only B when last is true. A result of another type comes back as
			/// null.
			/// </summary>
			protected SignalRHostState GetItem(object item, bool last)
			{
				if( Path.Trim()=="" ) return item as SignalRHostState;

				string[] members = Path.TrimEnd('.').Split('.');
				object curr = item;
				if( last )
				{
				var prop = curr.GetType().GetProperty(members[members.Length-1]);
				curr = prop.GetValue(curr, null);
				}
				else
				{
				for( int i=0;i<members.Length;i++ )
				{
				var prop = curr.GetType().GetProperty(members[i]);
				curr = prop.GetValue(curr, null);
				}
				}
				return curr as SignalRHostState; 
			}


			public void InitQuery(IExpressionNode pexpr)
			{
				InitQuery(pexpr,false);
			}





			/// <summary>
			/// Sets the provider's current filter from pexpr and caches the result per filter node.
			/// Without a global filter the result is just the local filter, or null. With a global
			/// filter, items whose IsRecorded is false pass the global part. The combined form is
			/// (!IsRecorded || global) &amp;&amp; local, or only the global part when pexpr is
			/// null. refresh rebuilds even when an entry exists and replaces it.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr,bool refresh)
			{
				LocalFilterExpr = pexpr;
				ArrayList cache;
				IExpressionNode k = pexpr!=null ? pexpr : _nullExprKey;



				lock(Predicates)
				{
				if( refresh || !Predicates.TryGetValue(k,out cache) )
				{
				cache = new ArrayList();




				Expression<Func<SignalRHostState,bool>> _localFilter;

				if(pexpr!=null)
				{

				// The global filter's parameter is reused so the local body can be joined to the
				// global body in one lambda.
				ParameterExpression p = BuildinFilter==null ? Expression.Parameter(typeof(SignalRHostState),"d") : BuildinFilter.Parameters[0];
				Expression ex0 = pexpr.Output( p, out FilterExprCode);
				_localFilter = Expression.Lambda<Func<SignalRHostState,bool>>(ex0,p);
				}
				else _localFilter = null;


				if( BuildinFilter==null )
				{
				_currFilter = _localFilter;
				_currFilter0 = _currFilter==null ? (Func<SignalRHostState,bool>)null : _currFilter.Compile();

				}
				else if( _localFilter!=null )
				{
				ParameterExpression p = BuildinFilter.Parameters[0];
				var pIsRecorded = Expression.Not(Expression.PropertyOrField(p, "IsRecorded"));
				var buildin = Expression.OrElse(pIsRecorded, BuildinFilter.Body);
				var post = Expression.AndAlso(buildin, _localFilter.Body);
				_currFilter = Expression.Lambda<Func<SignalRHostState,bool>>(post,p);
				_currFilter0 = _currFilter.Compile();
				}
				else
				{
				ParameterExpression p = BuildinFilter.Parameters[0];
				var pIsRecorded = Expression.Not(Expression.PropertyOrField(p, "IsRecorded"));
				var buildin = Expression.OrElse(pIsRecorded, BuildinFilter.Body);
				_currFilter = Expression.Lambda<Func<SignalRHostState,bool>>(buildin,p);
				_currFilter0 = _currFilter.Compile();
				}



				cache.Add(_currFilter);
				cache.Add(FilterExprCode);
				cache.Add(_currFilter0);
				// Without refresh the key is known to be absent, so Add cannot collide. With
				// refresh an existing entry is overwritten.
				if( !refresh || !Predicates.ContainsKey(k) ) Predicates.Add(k,cache);
				else Predicates[k] = cache;
				}
				else {
				// A cache hit also restores FilterExprCode, so the text matches the predicate that
				// was reused.
				_currFilter = cache[0] as Expression<Func<SignalRHostState,bool>>;
				FilterExprCode = cache[1] as string;
				_currFilter0 = cache[2] as Func<SignalRHostState,bool>;
				}
				}



				CurrFilterExpr = pexpr;
			}


			/// <summary>
			/// Sets the static filter applied by every later InitQuery and returns its code text. A
			/// null node removes the global filter. A non-null node is ANDed onto any existing
			/// global filter, so repeated calls accumulate. Both paths empty Predicates so cached
			/// combinations are rebuilt, but _currFilter already set on instances changes only when
			/// InitQuery runs again.
			/// </summary>
			public static string InitGlobalFilter(IExpressionNode pexpr)
			{
			if(pexpr==null) 
			{
			BuildinFilter = null;
			BuildinFilter0 = null;
			if(Predicates!=null) lock(Predicates) Predicates.Clear();
			return "";
			}

			if(Predicates!=null) lock(Predicates) Predicates.Clear();
			string fec;




			if( BuildinFilter==null )
			{
			ParameterExpression p = Expression.Parameter(typeof(SignalRHostState),"d");
			Expression ex = pexpr.Output( p, true, out fec );
			BuildinFilter = Expression.Lambda<Func<SignalRHostState,bool>>(ex,p);
			BuildinFilter0 = BuildinFilter.Compile();

			}
			else
			{
			ParameterExpression p = BuildinFilter.Parameters[0];
			Expression ex = pexpr.Output( p, true, out fec );
			BinaryExpression be = Expression.AndAlso(BuildinFilter.Body,ex);
			BuildinFilter = Expression.Lambda<Func<SignalRHostState,bool>>(be,p);
			BuildinFilter0 = BuildinFilter.Compile();

			}
			return fec;
			}


		public void RemoveFilter( IExpressionNode key )
		{
				lock(Predicates) Predicates.Remove( key );
		}

		/// <summary>
		/// Builds SQL pieces instead of LINQ. Sorter.ToSql writes the ordering and joins. Tie-break
		/// key columns not already on Sorter.ForwardPath are then appended in the sorter's
		/// direction, skipping navigation tokens. The resume predicate, the current filter and the
		/// "SignalRHostState" context filter are combined into FilterExpr. cntx must not be null,
		/// since the context filter is read on every path. suc false with a null result means the
		/// resume predicate could not be built.
		/// </summary>
		public SqlQueryExpr RepoSqlQuery(CallContext cntx, SignalRHostStateRepoBase repo,IRepoSpecs rspecs,SignalRHostState lastItem,out bool suc,out SetRefTree joins)
		{
			// The Application_Ref provider holds tokens rather than names, so names are taken from
			// them once and kept.
			if( _keys==null && _skeys!=null )
			{
					List<string> l = new List<string>();
					foreach( SortToken tk in _skeys ) l.Add(tk.Name);
					_keys = l.ToArray();
			}
			suc = true;

			SqlQueryExpr query_expr = new SqlQueryExpr();
			joins = new SetRefTree();
			Sorter.ToSql( cntx, rspecs, query_expr, joins );



			if( _keys!=null && _keys.Length>0 )
			{
			IEnumerable<SortToken> sts = Sorter.ThenBys.Where((SortToken d) => _keys.Contains(d.Name));
			var ForwardPath = Sorter.ForwardPath;


			foreach( SortToken seq_tk in sts )
			{
			if( seq_tk.IsEntityAccess || (seq_tk.PrevBy!=null&&seq_tk.PrevBy.IsEntityAccess) )continue;

			bool isf = false;
			foreach( SortToken s in ForwardPath ) 
			if( s.Name==seq_tk.Name )
			{
			isf = true;
			break;
			}

			if(!isf) 
			{ 
			seq_tk.CurrDir = Sorter.CurrDir;
			seq_tk.ToSql( cntx, rspecs, query_expr, joins );
			}
			}
			}




			Expression<Func<SignalRHostState,bool>> pred = null;
			Func<SignalRHostState,bool> pred0 = null;


			ParameterExpression p;
			// The same parameter that InitQuery used is passed on, so cached resume predicates
			// line up with the current filter.
			if( _currFilter!=null ) p = _currFilter.Parameters[0];
			else{
				if(curr_lambda_para==null) curr_lambda_para = Expression.Parameter(typeof(SignalRHostState),"d");
				p = curr_lambda_para;
			}


			IExpressionNode seq_expr = GenSeqPredicates( cntx, lastItem, _keys, p,out pred, out pred0, out suc );

			if(!suc) return null;

			string exprCode;
			if(seq_expr!=null)
			{
			seq_expr.ToSql( cntx, rspecs, query_expr, joins, lastItem, false, out exprCode );

			if( CurrFilterExpr!=null )
			{
			SqlQueryExpr query_expr1 = new SqlQueryExpr();
			CurrFilterExpr.ToSql( cntx, rspecs, query_expr1, joins, lastItem, false, out exprCode );
			// With resume and current filters the result is "( resume ) And ( current )". A
			// context filter then adds " And ( context )" without new outer parentheses.
			query_expr.FilterExpr.Insert(0,"( ");
			query_expr.FilterExpr.Append(" ) And ( "+query_expr1.FilterExpr+" )");
			}

			if( (cntx.ContextFilterExpr("SignalRHostState")!=null) && cntx.ContextFilterExpr("SignalRHostState") is IExpressionNode)
			{
			IExpressionNode e0 = cntx.ContextFilterExpr("SignalRHostState") as IExpressionNode;
			SqlQueryExpr query_expr1 = new SqlQueryExpr();
			e0.ToSql( cntx, rspecs, query_expr1, joins, lastItem, false, out exprCode );
			if( CurrFilterExpr!=null ) query_expr.FilterExpr.Append(" And ( "+query_expr1.FilterExpr+" )");
			else{
			query_expr.FilterExpr.Insert(0,"( ");
			query_expr.FilterExpr.Append(" ) And ( "+query_expr1.FilterExpr+" )");
			}
			}
			}
			else if(CurrFilterExpr!=null)
			{
			// With no resume predicate, the current filter is written first and a context filter
			// is wrapped with it as "( current ) And ( context )".
			CurrFilterExpr.ToSql( cntx, rspecs, query_expr, joins, lastItem, false, out exprCode );
			if( (cntx.ContextFilterExpr("SignalRHostState")!=null) && cntx.ContextFilterExpr("SignalRHostState") is IExpressionNode)
			{
			IExpressionNode e0 = cntx.ContextFilterExpr("SignalRHostState") as IExpressionNode;
			SqlQueryExpr query_expr1 = new SqlQueryExpr();
			e0.ToSql( cntx, rspecs, query_expr1, joins, lastItem, false, out exprCode );
			query_expr.FilterExpr.Insert(0,"( ");
			query_expr.FilterExpr.Append(" ) And ( "+query_expr1.FilterExpr+" )");
			}
			}
			else if( (cntx.ContextFilterExpr("SignalRHostState")!=null) && cntx.ContextFilterExpr("SignalRHostState") is IExpressionNode)
			{
			IExpressionNode e0 = cntx.ContextFilterExpr("SignalRHostState") as IExpressionNode;
			e0.ToSql( cntx, rspecs, query_expr, joins, lastItem, false, out exprCode );
			}

			return query_expr;
		}
		}


		/// <summary>
		/// Query provider whose ordering starts at HostName, with the column keys passed at
		/// construction as tie-breaks.
		/// </summary>
		public class QueryFromHostName : QueryProvider
		{

			public QueryFromHostName(string[] keys) { _keys = keys; }

			public override QueryGenerator CreateCopy()
			{
			QueryFromHostName c = new QueryFromHostName(_keys);
			c.p = p;
			c._keys = _keys;

			return c;
			}


			/// <summary>
			/// Orders Source by HostName in the sorter's direction, then applies the chosen ThenBy
			/// chain. Tie-break keys not already on the forward path are appended next, and the
			/// resume predicate and current filter are applied last. Any step that reports failure
			/// ends the call with null and suc false. With no lastItem and no filter, the ordered
			/// query is returned unfiltered.
			/// </summary>
			public override IEnumerable<SignalRHostState> GenQuery( CallContext cntx, SignalRHostState lastItem,out bool suc)
			{
			suc = true;
			IEnumerable<SignalRHostState> qs;
			if( Sorter.Ascending )
			{
			if( Source is IQueryable<SignalRHostState>) qs = (Source as IQueryable<SignalRHostState>).OrderBy(d => d.HostName);
			else qs = Source.OrderBy((SignalRHostState d) => d.HostName);
			}
			else
			{
			if( Source is IQueryable<SignalRHostState>) qs = (Source as IQueryable<SignalRHostState>).OrderByDescending(d => d.HostName);
			else qs = Source.OrderByDescending((SignalRHostState d) => d.HostName);
			}


			if( Sorter.CurrThenBy!=null )
			{
			// UpdateQuery appends each node in the CurrThenBy chain in turn onto the ordering
			// built so far.
			Sorter.CurrThenBy.Node.UpdateQuery<SignalRHostState>( ref qs, out suc );
			if(!suc) return null;
			}







			if( _keys!=null && _keys.Length > 0 )
			{
			IEnumerable<SortToken> sts = Sorter.ThenBys.Where((SortToken d) => _keys.Contains(d.Name));
			SortToken[] ForwardPath = Sorter.ForwardPath;


			foreach( SortToken seq_tk in sts )
			{
			if( seq_tk.IsEntityAccess || (seq_tk.PrevBy!=null&&seq_tk.PrevBy.IsEntityAccess) )continue;

			bool isf = false;
			foreach( SortToken s in ForwardPath ) 
			if( s.Name==seq_tk.Name )
			{
			isf = true;
			break;
			}

			if(!isf) 
			{ 
			// Tie-breaks follow the lead's direction, so a descending lead also walks its key
			// columns in descending order.
			seq_tk.CurrDir = Sorter.CurrDir;
			SortNode next;
			seq_tk.Node.Append<SignalRHostState>( ref qs,Sorter.Ascending,out next,out suc );
			if(!suc) return null;
			}
			}
			}







			Expression<Func<SignalRHostState,bool>> pred = null;
			Func<SignalRHostState,bool> pred0 = null;
			Func<SignalRHostState,bool> pred1 = null;


			ParameterExpression p;
			if( _currFilter!=null ) p = _currFilter.Parameters[0];
			else{
			if(curr_lambda_para==null) curr_lambda_para = Expression.Parameter(typeof(SignalRHostState),"d");
			p = curr_lambda_para;
			}


			IExpressionNode seq_expr = GenSeqPredicates( cntx, lastItem, _keys, p,out pred, out pred0, out suc );

			if(!suc) return null;


			if( _currFilter!=null )
			{
			if( pred!=null ) {
			// Both bodies share parameter p, which is why p was taken from _currFilter above.
			// pred0 remains only the resume predicate, so pred1 joins the two compiled delegates
			// for in-memory sequences.
			pred = Expression.Lambda<Func<SignalRHostState,bool>>(Expression.AndAlso(pred.Body,_currFilter.Body),p);
			pred1 = (d) => pred0(d)&&_currFilter0(d);
			}
			else {
			pred = _currFilter;
			pred0 = _currFilter0;
			}
			}


			if( pred!=null )
			{
			// An IQueryable receives the expression so it can be translated; otherwise a compiled
			// delegate filters in memory.
			if(qs is IQueryable<SignalRHostState>) qs = (qs as IQueryable<SignalRHostState>).Where(pred);
			else qs = qs.Where((pred1!=null) ? pred1 : pred0);
			}

			return qs;
			}

		}


		/// <summary>
		/// Same pipeline as QueryFromHostName, but the ordering starts at ApplicationID and
		/// HostName is the tie-break key.
		/// </summary>
		public class QueryFromApplicationID : QueryProvider
		{

			public QueryFromApplicationID(string[] keys) { _keys = keys; }

			public override QueryGenerator CreateCopy()
			{
			QueryFromApplicationID c = new QueryFromApplicationID(_keys);
			c.p = p;
			c._keys = _keys;

			return c;
			}


			/// <summary>
			/// The steps match QueryFromHostName.GenQuery; only the leading key selector differs.
			/// </summary>
			public override IEnumerable<SignalRHostState> GenQuery( CallContext cntx, SignalRHostState lastItem,out bool suc)
			{
			suc = true;
			IEnumerable<SignalRHostState> qs;
			if( Sorter.Ascending )
			{
			if( Source is IQueryable<SignalRHostState>) qs = (Source as IQueryable<SignalRHostState>).OrderBy(d => d.ApplicationID);
			else qs = Source.OrderBy((SignalRHostState d) => d.ApplicationID);
			}
			else
			{
			if( Source is IQueryable<SignalRHostState>) qs = (Source as IQueryable<SignalRHostState>).OrderByDescending(d => d.ApplicationID);
			else qs = Source.OrderByDescending((SignalRHostState d) => d.ApplicationID);
			}


			if( Sorter.CurrThenBy!=null )
			{
			Sorter.CurrThenBy.Node.UpdateQuery<SignalRHostState>( ref qs, out suc );
			if(!suc) return null;
			}







			if( _keys!=null && _keys.Length > 0 )
			{
			IEnumerable<SortToken> sts = Sorter.ThenBys.Where((SortToken d) => _keys.Contains(d.Name));
			SortToken[] ForwardPath = Sorter.ForwardPath;


			foreach( SortToken seq_tk in sts )
			{
			if( seq_tk.IsEntityAccess || (seq_tk.PrevBy!=null&&seq_tk.PrevBy.IsEntityAccess) )continue;

			bool isf = false;
			foreach( SortToken s in ForwardPath ) 
			if( s.Name==seq_tk.Name )
			{
			isf = true;
			break;
			}

			if(!isf) 
			{ 
			seq_tk.CurrDir = Sorter.CurrDir;
			SortNode next;
			seq_tk.Node.Append<SignalRHostState>( ref qs,Sorter.Ascending,out next,out suc );
			if(!suc) return null;
			}
			}
			}







			Expression<Func<SignalRHostState,bool>> pred = null;
			Func<SignalRHostState,bool> pred0 = null;
			Func<SignalRHostState,bool> pred1 = null;


			ParameterExpression p;
			if( _currFilter!=null ) p = _currFilter.Parameters[0];
			else{
			if(curr_lambda_para==null) curr_lambda_para = Expression.Parameter(typeof(SignalRHostState),"d");
			p = curr_lambda_para;
			}


			IExpressionNode seq_expr = GenSeqPredicates( cntx, lastItem, _keys, p,out pred, out pred0, out suc );

			if(!suc) return null;


			if( _currFilter!=null )
			{
			if( pred!=null ) {
			pred = Expression.Lambda<Func<SignalRHostState,bool>>(Expression.AndAlso(pred.Body,_currFilter.Body),p);
			pred1 = (d) => pred0(d)&&_currFilter0(d);
			}
			else {
			pred = _currFilter;
			pred0 = _currFilter0;
			}
			}


			if( pred!=null )
			{
			if(qs is IQueryable<SignalRHostState>) qs = (qs as IQueryable<SignalRHostState>).Where(pred);
			else qs = qs.Where((pred1!=null) ? pred1 : pred0);
			}

			return qs;
			}

		}


		/// <summary>
		/// Same pipeline, led by the LastMsgId column with ApplicationID and HostName as tie-break
		/// keys.
		/// </summary>
		public class QueryFromLastMsgId : QueryProvider
		{

			public QueryFromLastMsgId(string[] keys) { _keys = keys; }

			public override QueryGenerator CreateCopy()
			{
			QueryFromLastMsgId c = new QueryFromLastMsgId(_keys);
			c.p = p;
			c._keys = _keys;

			return c;
			}


			/// <summary>
			/// The leading key is LastMsgId, a long; the steps after it match the other column
			/// providers.
			/// </summary>
			public override IEnumerable<SignalRHostState> GenQuery( CallContext cntx, SignalRHostState lastItem,out bool suc)
			{
			suc = true;
			IEnumerable<SignalRHostState> qs;
			if( Sorter.Ascending )
			{
			if( Source is IQueryable<SignalRHostState>) qs = (Source as IQueryable<SignalRHostState>).OrderBy(d => d.LastMsgId);
			else qs = Source.OrderBy((SignalRHostState d) => d.LastMsgId);
			}
			else
			{
			if( Source is IQueryable<SignalRHostState>) qs = (Source as IQueryable<SignalRHostState>).OrderByDescending(d => d.LastMsgId);
			else qs = Source.OrderByDescending((SignalRHostState d) => d.LastMsgId);
			}


			if( Sorter.CurrThenBy!=null )
			{
			Sorter.CurrThenBy.Node.UpdateQuery<SignalRHostState>( ref qs, out suc );
			if(!suc) return null;
			}







			if( _keys!=null && _keys.Length > 0 )
			{
			IEnumerable<SortToken> sts = Sorter.ThenBys.Where((SortToken d) => _keys.Contains(d.Name));
			SortToken[] ForwardPath = Sorter.ForwardPath;


			foreach( SortToken seq_tk in sts )
			{
			if( seq_tk.IsEntityAccess || (seq_tk.PrevBy!=null&&seq_tk.PrevBy.IsEntityAccess) )continue;

			bool isf = false;
			foreach( SortToken s in ForwardPath ) 
			if( s.Name==seq_tk.Name )
			{
			isf = true;
			break;
			}

			if(!isf) 
			{ 
			seq_tk.CurrDir = Sorter.CurrDir;
			SortNode next;
			seq_tk.Node.Append<SignalRHostState>( ref qs,Sorter.Ascending,out next,out suc );
			if(!suc) return null;
			}
			}
			}







			Expression<Func<SignalRHostState,bool>> pred = null;
			Func<SignalRHostState,bool> pred0 = null;
			Func<SignalRHostState,bool> pred1 = null;


			ParameterExpression p;
			if( _currFilter!=null ) p = _currFilter.Parameters[0];
			else{
			if(curr_lambda_para==null) curr_lambda_para = Expression.Parameter(typeof(SignalRHostState),"d");
			p = curr_lambda_para;
			}


			IExpressionNode seq_expr = GenSeqPredicates( cntx, lastItem, _keys, p,out pred, out pred0, out suc );

			if(!suc) return null;


			if( _currFilter!=null )
			{
			if( pred!=null ) {
			pred = Expression.Lambda<Func<SignalRHostState,bool>>(Expression.AndAlso(pred.Body,_currFilter.Body),p);
			pred1 = (d) => pred0(d)&&_currFilter0(d);
			}
			else {
			pred = _currFilter;
			pred0 = _currFilter0;
			}
			}


			if( pred!=null )
			{
			if(qs is IQueryable<SignalRHostState>) qs = (qs as IQueryable<SignalRHostState>).Where(pred);
			else qs = qs.Where((pred1!=null) ? pred1 : pred0);
			}

			return qs;
			}

		}


		/// <summary>
		/// Provider for sorting through the Application_Ref navigation. Its set type is the
		/// Application set, while its parent remains the SignalRHostState set.
		/// </summary>
		public class QueryFromApplication_Ref : QueryProvider
		{

			public override string SetTypeID { get { return "Application_SetDS";} } 
			public override string ParentSetTypeID { get { return "SignalRHostStateSetDS";} } 

			public QueryFromApplication_Ref(SortToken[] keys)
			{
			_skeys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
			QueryFromApplication_Ref c = new QueryFromApplication_Ref(_skeys);
			c.p = p;
			c._skeys = _skeys;

			return c;
			}


			/// <summary>
			/// The Select only passes items through. Ordering starts when the navigation node is
			/// appended, which forwards to its Next node through Application_Ref. After that come
			/// next's ThenBy chain and then every token in _skeys, with no forward-path check. With
			/// the keys from GetSortOptions, the resume predicate receives ["HostName", "HostName",
			/// "ApplicationID", "ApplicationID"].
			/// </summary>
			public override IEnumerable<SignalRHostState> GenQuery( CallContext cntx, SignalRHostState lastItem,out bool suc)
			{
			IEnumerable<SignalRHostState> qs;
			SortNode next;

			suc = true;

			if( Sorter.Ascending )
			{
			if( Source is IQueryable<SignalRHostState>) qs = (Source as IQueryable<SignalRHostState>).Select(d => d);
			else qs = Source.Select((SignalRHostState d) => d);

			}
			else
			{
			if( Source is IQueryable<SignalRHostState>) qs = (Source as IQueryable<SignalRHostState>).Select(d => d);
			else qs = Source.Select((SignalRHostState d) => d);
			}


			Sorter.Node.Append<SignalRHostState>( ref qs,Sorter.Ascending,out next,out suc );
			if(!suc) return null;

			// next stays null when the reference node has no Next, so it is checked before use.
			if( next!=null && next.CurrThenBy!=null )
			{
			next.CurrThenBy.UpdateQuery<SignalRHostState>( ref qs, out suc );
			if(!suc) return null;
			}



			if( _skeys!=null && _skeys.Length > 0 )
			{
			foreach( SortToken seq_tk in _skeys )
			{

			seq_tk.Node.Append<SignalRHostState>( ref qs,Sorter.Ascending,out next,out suc );
			if(!suc) return null;
			}
			}







			Expression<Func<SignalRHostState,bool>> pred = null;
			Func<SignalRHostState,bool> pred0 = null;
			Func<SignalRHostState,bool> pred1 = null;


			ParameterExpression p;
			if( _currFilter!=null ) p = _currFilter.Parameters[0];
			else{
			if(curr_lambda_para==null) curr_lambda_para = Expression.Parameter(typeof(SignalRHostState),"d");
			p = curr_lambda_para;
			}

			List<string> keys = new List<string>();
			if( _skeys!=null ) foreach( SortToken seq_tk in _skeys ) keys.Add(seq_tk.Name);
			IExpressionNode seq_expr = GenSeqPredicates( cntx, lastItem, keys.ToArray(), p,out pred, out pred0, out suc );


			if(!suc) return null;


			if( _currFilter!=null )
			{
			if( pred!=null ) {
			pred = Expression.Lambda<Func<SignalRHostState,bool>>(Expression.AndAlso(pred.Body,_currFilter.Body),p);
			pred1 = (d) => pred0(d)&&_currFilter0(d);
			}
			else {
			pred = _currFilter;
			pred0 = _currFilter0;
			}
			}


			if( pred!=null )
			{
			if(qs is IQueryable<SignalRHostState>) qs = (qs as IQueryable<SignalRHostState>).Where(pred);
			else qs = qs.Where((pred1!=null) ? pred1 : pred0);
			}
			return qs;
			}
		}


		#endregion



			#region Sort Nodes



				/// <summary>
				/// Sort node for the HostName column. Next is always null, so the chain continues
				/// only through CurrThenBy.
				/// </summary>
				public class HostNameSort :  SortNode {
				public HostNameSort() {
				}
				public HostNameSort(bool nullable, bool wrapped,bool isnamed) {

				IsNullable = nullable;
				IsNullWrapped = wrapped;


				IsItemNamed = isnamed;

				}

				public HostNameSort(bool nullable, bool wrapped,bool isbool,bool isnamed) {

				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;

				IsItemNamed = isnamed;

				}
				public override SortNode CreateNode() {
				return new HostNameSort();
				}
				public override string Name { get { return "HostName"; } }
				public override string Property {get{ return "HostName"; } }

				public override SortNode Next { get{ return null; } set{} }

				/// <summary>
				/// Append returns this node as next, so the chain continues with this node's
				/// CurrThenBy and stops at the first failure.
				/// </summary>
				public override void UpdateQuery<T>( ref IEnumerable<T> Enum,out bool Suc)
				{
				SortNode next;
				Append(ref Enum,out next,out Suc);

				if( next.CurrThenBy!=null && Suc ) next.CurrThenBy.UpdateQuery( ref Enum, out Suc);
				}


				public override void Append<T>( ref IEnumerable<T> Enum,out SortNode next,out bool Suc)
				{
				Append<T>( ref Enum, null, out next, out Suc );
				}

				/// <summary>
				/// A null Asc falls back to the node's own Ascending. The key is d.HostName, or
				/// Accessor.HostName when a navigation has set an accessor on the provider. An
				/// already ordered sequence gets ThenBy, and an unordered one gets OrderBy.
				/// Queryables receive the expression; plain enumerables receive the compiled key.
				/// </summary>
				public override void Append<T>( ref IEnumerable<T> Enum,bool? Asc,out SortNode next,out bool Suc)
				{
				Suc = true;
				next = this;
				bool asc = Asc==null?Ascending:Asc.Value;
				Expression<Func<T,string>> exp;
				ParameterExpression p;

				if( Provider.p==null ) p = Expression.Parameter(typeof(T),"d");
				else p = Provider.p;



				if( Provider.Accessor==null ) { exp = Expression.Lambda( Expression.PropertyOrField(p, "HostName") ,p) as Expression<Func<T,string>>;  }
				else { exp = Expression.Lambda( Expression.PropertyOrField(Provider.Accessor, "HostName") ,p) as Expression<Func<T,string>>;}
				var key = exp.Compile();

				if( Enum is IOrderedQueryable<T>)
				{
				Enum = asc? (Enum as IOrderedQueryable<T>).ThenBy( exp ): (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				}
				else if( Enum is IQueryable<T>)
				{
				Enum = asc ? (Enum as IQueryable<T>).OrderBy( exp) : (Enum as IQueryable<T>).OrderByDescending( exp );
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
				Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy( key ) : (Enum as IOrderedEnumerable<T>).ThenByDescending( key );
				}
				else
				{
						Enum = asc ? Enum.OrderBy( key ) : Enum.OrderByDescending( key );
				}
				}




				/// <summary>
				/// Called by Application_RefSort. The given accessor expression, such as
				/// d.Application_Ref, is used as the owner of HostName, and p is stored on the
				/// provider for later nodes.
				/// </summary>
				public override void Append<T>( ParameterExpression p, Expression cac, ref IEnumerable<T> Enum,bool? Asc,out SortNode next,out bool Suc)
				{
				Suc = true;
				next = this;
				bool asc = Asc==null?Ascending:Asc.Value;

				Provider.p = p;




				var exp = Expression.Lambda( Expression.PropertyOrField(cac, "HostName") ,p) as Expression<Func<T,string>>;
				var key = exp.Compile();

				if( Enum is IOrderedQueryable<T>)
				{
				Enum = asc? (Enum as IOrderedQueryable<T>).ThenBy( exp ): (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				}
				else if( Enum is IQueryable<T>)
				{
				Enum = asc ? (Enum as IQueryable<T>).OrderBy( exp) : (Enum as IQueryable<T>).OrderByDescending( exp );
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
				Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy( key ) : (Enum as IOrderedEnumerable<T>).ThenByDescending( key );
				}
				else
				{
						Enum = asc ? Enum.OrderBy( key ) : Enum.OrderByDescending( key );
				}
				}

					/// <summary>
					/// Appends one ORDER BY term, separated by ", " when terms already exist.
					/// Before any navigation the column is qualified with the mapped schema and the
					/// SignalRHostStates table. After Application_RefSort.ToSql it uses the alias
					/// path in CurrentPath.
					/// </summary>
					public override void ToSql( CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
					{
					string sep = sqlexpr.OrderExpr.Length>0 ? ", " : "";

					if( !sqlexpr.PathAppended )
					{

					sqlexpr.OrderExpr.Append(sep+rspecs.mapSchema("dbo")+rspecs._elq+"SignalRHostStates"+rspecs._erq+"."+rspecs._elq+"HostName"+rspecs._erq+" "+(Ascending?"ASC":"DESC"));
					}
					else
					{

					sqlexpr.OrderExpr.Append(sep+sqlexpr.CurrentPath+rspecs._elq+"HostName"+rspecs._erq+" "+(Ascending?"ASC":"DESC"));
					}

					}

				/// <summary>
				/// The next-sort options are the other two columns and the Application_Ref
				/// navigation. When this node is not at the top of a chain, those options are
				/// marked the same way, and the first current-table node from the previous token's
				/// ThenBys is added.
				/// </summary>
				protected override void loadOptions()
				{
				List<SortNode> KeyedVal = new List<SortNode>(new SortNode[] { 
				new ApplicationIDSort(false,false,false,false),
				new LastMsgIdSort(false,false,false,false)
				});

				KeyedVal.AddRange(	new SortNode[] { new Application_RefSort(false,false,false)});

				//ranged update
				if(!IsTopChain)
				{

				// mark untopped
				foreach(SortNode d in KeyedVal) d.IsTopChain = false;


				if(PrevBy!=null)
				{

				// append current sort node
				foreach(SortNode d in PrevBy.ThenBys)
				{
				var node = d as SortNode;
				if(node is CurrTableSortBase)
				{
				KeyedVal.Add(node);
				break;
				}

				}	

				}
				}

				_thenBys = KeyedVal.ToArray();	
				}

				}



				/// <summary>
				/// Sort node for ApplicationID; it works like HostNameSort, with a string key on
				/// ApplicationID.
				/// </summary>
				public class ApplicationIDSort :  SortNode {
				public ApplicationIDSort() {
				}
				public ApplicationIDSort(bool nullable, bool wrapped,bool isnamed) {

				IsNullable = nullable;
				IsNullWrapped = wrapped;


				IsItemNamed = isnamed;

				}

				public ApplicationIDSort(bool nullable, bool wrapped,bool isbool,bool isnamed) {

				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;

				IsItemNamed = isnamed;

				}
				public override SortNode CreateNode() {
				return new ApplicationIDSort();
				}
				public override string Name { get { return "ApplicationID"; } }
				public override string Property {get{ return "ApplicationID"; } }

				public override SortNode Next { get{ return null; } set{} }

				public override void UpdateQuery<T>( ref IEnumerable<T> Enum,out bool Suc)
				{
				SortNode next;
				Append(ref Enum,out next,out Suc);

				if( next.CurrThenBy!=null && Suc ) next.CurrThenBy.UpdateQuery( ref Enum, out Suc);
				}


				public override void Append<T>( ref IEnumerable<T> Enum,out SortNode next,out bool Suc)
				{
				Append<T>( ref Enum, null, out next, out Suc );
				}

				public override void Append<T>( ref IEnumerable<T> Enum,bool? Asc,out SortNode next,out bool Suc)
				{
				Suc = true;
				next = this;
				bool asc = Asc==null?Ascending:Asc.Value;
				Expression<Func<T,string>> exp;
				ParameterExpression p;

				if( Provider.p==null ) p = Expression.Parameter(typeof(T),"d");
				else p = Provider.p;



				if( Provider.Accessor==null ) { exp = Expression.Lambda( Expression.PropertyOrField(p, "ApplicationID") ,p) as Expression<Func<T,string>>;  }
				else { exp = Expression.Lambda( Expression.PropertyOrField(Provider.Accessor, "ApplicationID") ,p) as Expression<Func<T,string>>;}
				var key = exp.Compile();

				if( Enum is IOrderedQueryable<T>)
				{
				Enum = asc? (Enum as IOrderedQueryable<T>).ThenBy( exp ): (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				}
				else if( Enum is IQueryable<T>)
				{
				Enum = asc ? (Enum as IQueryable<T>).OrderBy( exp) : (Enum as IQueryable<T>).OrderByDescending( exp );
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
				Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy( key ) : (Enum as IOrderedEnumerable<T>).ThenByDescending( key );
				}
				else
				{
						Enum = asc ? Enum.OrderBy( key ) : Enum.OrderByDescending( key );
				}
				}




				public override void Append<T>( ParameterExpression p, Expression cac, ref IEnumerable<T> Enum,bool? Asc,out SortNode next,out bool Suc)
				{
				Suc = true;
				next = this;
				bool asc = Asc==null?Ascending:Asc.Value;

				Provider.p = p;




				var exp = Expression.Lambda( Expression.PropertyOrField(cac, "ApplicationID") ,p) as Expression<Func<T,string>>;
				var key = exp.Compile();

				if( Enum is IOrderedQueryable<T>)
				{
				Enum = asc? (Enum as IOrderedQueryable<T>).ThenBy( exp ): (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				}
				else if( Enum is IQueryable<T>)
				{
				Enum = asc ? (Enum as IQueryable<T>).OrderBy( exp) : (Enum as IQueryable<T>).OrderByDescending( exp );
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
				Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy( key ) : (Enum as IOrderedEnumerable<T>).ThenByDescending( key );
				}
				else
				{
						Enum = asc ? Enum.OrderBy( key ) : Enum.OrderByDescending( key );
				}
				}

					public override void ToSql( CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
					{
					string sep = sqlexpr.OrderExpr.Length>0 ? ", " : "";

					if( !sqlexpr.PathAppended )
					{

					sqlexpr.OrderExpr.Append(sep+rspecs.mapSchema("dbo")+rspecs._elq+"SignalRHostStates"+rspecs._erq+"."+rspecs._elq+"ApplicationID"+rspecs._erq+" "+(Ascending?"ASC":"DESC"));
					}
					else
					{

					sqlexpr.OrderExpr.Append(sep+sqlexpr.CurrentPath+rspecs._elq+"ApplicationID"+rspecs._erq+" "+(Ascending?"ASC":"DESC"));
					}

					}

				/// <summary>
				/// Offers HostName, LastMsgId and the navigation, with the same rule for chains
				/// that are not at the top.
				/// </summary>
				protected override void loadOptions()
				{
				List<SortNode> KeyedVal = new List<SortNode>(new SortNode[] { 
				new HostNameSort(false,false,false,false),
				new LastMsgIdSort(false,false,false,false)
				});

				KeyedVal.AddRange(	new SortNode[] { new Application_RefSort(false,false,false)});

				//ranged update
				if(!IsTopChain)
				{

				// mark untopped
				foreach(SortNode d in KeyedVal) d.IsTopChain = false;


				if(PrevBy!=null)
				{

				// append current sort node
				foreach(SortNode d in PrevBy.ThenBys)
				{
				var node = d as SortNode;
				if(node is CurrTableSortBase)
				{
				KeyedVal.Add(node);
				break;
				}

				}	

				}
				}

				_thenBys = KeyedVal.ToArray();	
				}

				}



				/// <summary>
				/// Sort node for LastMsgId. It works like HostNameSort, but its lambdas are typed
				/// Func&lt;T, long&gt;.
				/// </summary>
				public class LastMsgIdSort :  SortNode {
				public LastMsgIdSort() {
				}
				public LastMsgIdSort(bool nullable, bool wrapped,bool isnamed) {

				IsNullable = nullable;
				IsNullWrapped = wrapped;


				IsItemNamed = isnamed;

				}

				public LastMsgIdSort(bool nullable, bool wrapped,bool isbool,bool isnamed) {

				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;

				IsItemNamed = isnamed;

				}
				public override SortNode CreateNode() {
				return new LastMsgIdSort();
				}
				public override string Name { get { return "LastMsgId"; } }
				public override string Property {get{ return "LastMsgId"; } }

				public override SortNode Next { get{ return null; } set{} }

				public override void UpdateQuery<T>( ref IEnumerable<T> Enum,out bool Suc)
				{
				SortNode next;
				Append(ref Enum,out next,out Suc);

				if( next.CurrThenBy!=null && Suc ) next.CurrThenBy.UpdateQuery( ref Enum, out Suc);
				}


				public override void Append<T>( ref IEnumerable<T> Enum,out SortNode next,out bool Suc)
				{
				Append<T>( ref Enum, null, out next, out Suc );
				}

				public override void Append<T>( ref IEnumerable<T> Enum,bool? Asc,out SortNode next,out bool Suc)
				{
				Suc = true;
				next = this;
				bool asc = Asc==null?Ascending:Asc.Value;
				Expression<Func<T,long>> exp;
				ParameterExpression p;

				if( Provider.p==null ) p = Expression.Parameter(typeof(T),"d");
				else p = Provider.p;



				if( Provider.Accessor==null ) { exp = Expression.Lambda( Expression.PropertyOrField(p, "LastMsgId") ,p) as Expression<Func<T,long>>;  }
				else { exp = Expression.Lambda( Expression.PropertyOrField(Provider.Accessor, "LastMsgId") ,p) as Expression<Func<T,long>>;}
				var key = exp.Compile();

				if( Enum is IOrderedQueryable<T>)
				{
				Enum = asc? (Enum as IOrderedQueryable<T>).ThenBy( exp ): (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				}
				else if( Enum is IQueryable<T>)
				{
				Enum = asc ? (Enum as IQueryable<T>).OrderBy( exp) : (Enum as IQueryable<T>).OrderByDescending( exp );
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
				Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy( key ) : (Enum as IOrderedEnumerable<T>).ThenByDescending( key );
				}
				else
				{
						Enum = asc ? Enum.OrderBy( key ) : Enum.OrderByDescending( key );
				}
				}




				public override void Append<T>( ParameterExpression p, Expression cac, ref IEnumerable<T> Enum,bool? Asc,out SortNode next,out bool Suc)
				{
				Suc = true;
				next = this;
				bool asc = Asc==null?Ascending:Asc.Value;

				Provider.p = p;




				var exp = Expression.Lambda( Expression.PropertyOrField(cac, "LastMsgId") ,p) as Expression<Func<T,long>>;
				var key = exp.Compile();

				if( Enum is IOrderedQueryable<T>)
				{
				Enum = asc? (Enum as IOrderedQueryable<T>).ThenBy( exp ): (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
				}
				else if( Enum is IQueryable<T>)
				{
				Enum = asc ? (Enum as IQueryable<T>).OrderBy( exp) : (Enum as IQueryable<T>).OrderByDescending( exp );
				}
				else if( Enum is IOrderedEnumerable<T>)
				{
				Enum = asc ? (Enum as IOrderedEnumerable<T>).ThenBy( key ) : (Enum as IOrderedEnumerable<T>).ThenByDescending( key );
				}
				else
				{
						Enum = asc ? Enum.OrderBy( key ) : Enum.OrderByDescending( key );
				}
				}

					public override void ToSql( CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
					{
					string sep = sqlexpr.OrderExpr.Length>0 ? ", " : "";

					if( !sqlexpr.PathAppended )
					{

					sqlexpr.OrderExpr.Append(sep+rspecs.mapSchema("dbo")+rspecs._elq+"SignalRHostStates"+rspecs._erq+"."+rspecs._elq+"LastMsgId"+rspecs._erq+" "+(Ascending?"ASC":"DESC"));
					}
					else
					{

					sqlexpr.OrderExpr.Append(sep+sqlexpr.CurrentPath+rspecs._elq+"LastMsgId"+rspecs._erq+" "+(Ascending?"ASC":"DESC"));
					}

					}

				/// <summary>
				/// Offers HostName, ApplicationID and the navigation, with the same rule for chains
				/// that are not at the top.
				/// </summary>
				protected override void loadOptions()
				{
				List<SortNode> KeyedVal = new List<SortNode>(new SortNode[] { 
				new HostNameSort(false,false,false,false),
				new ApplicationIDSort(false,false,false,false)
				});

				KeyedVal.AddRange(	new SortNode[] { new Application_RefSort(false,false,false)});

				//ranged update
				if(!IsTopChain)
				{

				// mark untopped
				foreach(SortNode d in KeyedVal) d.IsTopChain = false;


				if(PrevBy!=null)
				{

				// append current sort node
				foreach(SortNode d in PrevBy.ThenBys)
				{
				var node = d as SortNode;
				if(node is CurrTableSortBase)
				{
				KeyedVal.Add(node);
				break;
				}

				}	

				}
				}

				_thenBys = KeyedVal.ToArray();	
				}

				}


			/// <summary>
			/// Navigation node for Application_Ref. It is always an entity access and never top of
			/// a chain. Its Next node sorts by a column of the referenced Application, and sorting
			/// and SQL both pass through the reference.
			/// </summary>
			public class Application_RefSort : SortNode
				{

					protected Application_RepoBase set =null;
					public Application_RefSort() {
						IsEntityAccess = true;
						IsTopChain=false;
					}
					public Application_RefSort(bool nullable,bool wrapped,bool isnamed) {

						IsNullable = nullable;
						IsNullWrapped = wrapped;
						IsEntityAccess = true;

						IsItemNamed = isnamed;
						IsTopChain=false;
					}
					public override SortNode CreateNode() {
						return new Application_RefSort();

					}

					/// <summary>
					/// The copy keeps the same set reference as the original.
					/// </summary>
					public override SortNode CreateCopy() {

						var s = base.CreateCopy();
						(s as Application_RefSort).set = set;
						return s;


					}

					public override string Name { get { return "Application_Ref"; } }
					public override string Property { get { return "Application_Ref"; } }

					SortNode _next = null;
					public override SortNode Next { get{ return _next; } set{ _next = value; } }
					public override void UpdateQuery<T>( ref IEnumerable<T> Enum,out bool Suc )
					{
					SortNode next;
					Append(ref Enum,out next,out Suc);

					if( next!=null&&next.CurrThenBy!=null && Suc ) next.CurrThenBy.UpdateQuery( ref Enum, out Suc);
					}



					public override void Append<T>( ref IEnumerable<T> Enum,out SortNode next,out bool Suc)
					{
					Append<T>( ref Enum, null, out next, out Suc );
					}

					/// <summary>
					/// Without a Next node nothing is appended and next stays null. Otherwise it
					/// builds d.Application_Ref, or Accessor.Application_Ref when reached through
					/// another navigation. It gives that expression and the parameter to Next's
					/// provider and appends Next with it, so the ordering key becomes
					/// d.Application_Ref.&lt;column&gt;.
					/// </summary>
					public override void Append<T>( ref IEnumerable<T> Enum,bool? Asc,out SortNode next,out bool Suc)
					{
					Suc = true;
					next = null;

					if( Next!=null )
					{

					Expression ce;
					ParameterExpression p;

					if( Provider.p==null ) p = Expression.Parameter(typeof(T),"d");
					else p = Provider.p;



					if( Provider.Accessor==null ) {	ce = Expression.PropertyOrField(p, "Application_Ref"); }
					else {	ce = Expression.PropertyOrField(Provider.Accessor, "Application_Ref"); }

					Next.Provider.p = p;
					Next.Provider.Accessor = ce;


					Next.Append<T>( p,ce,ref Enum,Asc, out next,out Suc );
					}
					}


					/// <summary>
					/// Nested navigation: the accessor grows by one more Application_Ref member
					/// before being handed to Next.
					/// </summary>
					public override void Append<T>( ParameterExpression p,Expression cac, ref IEnumerable<T> Enum,bool? Asc,out SortNode next,out bool Suc)
					{
					Suc = true;
					next = null;
					if( Next!=null )
					{

					Provider.p = p;
					Provider.Accessor = cac;

					cac = Expression.PropertyOrField(cac, "Application_Ref");
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append<T>( p,cac, ref Enum,Asc, out next,out Suc );
					}
					}


				/// <summary>
				/// Registers the join from SignalRHostStates.ApplicationID to Applications.ID. At
				/// the root it goes under RefRoots, otherwise under the current reference's
				/// children, and an existing join with the same MemberRef is reused. It then moves
				/// CurrentRef onto the join and sets CurrentPath to its alias path, so the next
				/// node's ToSql writes aliased columns.
				/// </summary>
				public override void ToSql( CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
				{

				SetRefInfo rinfo;
				if( joins.CurrentRef==null )
				{

				rinfo = joins.RefRoots.Where((SetRefInfo d) => d.MemberRef=="Application_Ref").SingleOrDefault();
				if( rinfo == null )
				{

				rinfo = new SetRefInfo
				{
				JointSetPath_ = rspecs.mapSchema("dbo") , JointSetName_ = "Applications" , JointKeys_ = new string[]{"ID"},
				CurrSetPath_ = rspecs.mapSchema("dbo") , CurrSetName_ = "SignalRHostStates" , CurrKeys_ = new string[]{"ApplicationID"},
				MemberRef = "Application_Ref"
				};

				joins.RefRoots.Add( rinfo );

				}
				}
				else
				{

				rinfo = joins.CurrentRef.ChildRefs.Where((SetRefInfo d) => d.MemberRef=="Application_Ref").SingleOrDefault();
				if( rinfo == null )
				{

				rinfo = new SetRefInfo
				{
				JointSetPath_ = rspecs.mapSchema("dbo") , JointSetName_ = "Applications" , JointKeys_ = new string[]{"ID"},
				CurrSetPath_ = rspecs.mapSchema("dbo") , CurrSetName_ = "SignalRHostStates" , CurrKeys_ = new string[]{"ApplicationID"},
				MemberRef = "Application_Ref",
				ParentRef = joins.CurrentRef
				};

				joins.CurrentRef.ChildRefs.Add( rinfo );
				}
				}

				joins.CurrentRef = rinfo;
				sqlexpr.CurrentPath = rinfo.GetRefPath( "_")+".";
				sqlexpr.PathAppended = true;

				}

				/// <summary>
				/// The options after the navigation are the Application set's own starting sorts,
				/// each marked as not top of a chain.
				/// </summary>
				protected override void loadOptions()
				{
				List<SortToken> toks = Application_RepoBase.GetSortOptions(true);
				List<SortNode> sortnodes = new List<SortNode>();
				foreach( SortToken tk in toks )
				{
				sortnodes.Add(tk.Node);
				tk.Node.IsTopChain = false;
				}
				_thenBys = sortnodes.ToArray();

				}

			}
		#endregion



		}

}
