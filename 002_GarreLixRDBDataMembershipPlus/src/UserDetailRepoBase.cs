/*
 * Declares the storage contract for UserDetail records as abstract members (add or update, remove,
 * key lookup, queries, paging, description and photo access) for concrete repositories to
 * implement. It also supplies static helpers that turn token lists from a query builder into a
 * sort chain and a list of next allowed tokens. GetSortOptions builds the catalog of sort tokens,
 * and _buildSorter walks the user's tokens through that catalog and its ThenBys. GetRepoQuery then
 * joins the chosen sort with filter tokens and the set's own filter, and initializes the lead
 * token's provider. The nested QueryProvider renders values of a previously returned item as
 * expression text, and compiles and caches the predicates built from it in SeqFilters.
 */
namespace GarreLix.RDB.Data.MembershipPlus {
		using System;
		using System.Reflection;
		using System.Collections;
		using System.Collections.Generic;
		using System.Linq;
		using System.Linq.Expressions;
		using GarreLix.RDB.Data;
		using GarreLix.RDB.Data.MembershipPlus.Resources;
		public abstract partial class UserDetailRepoBase : IJointSet{
			/// <summary>
			/// Backing store for RDBContext. The code here only reads and writes it through that
			/// property.
			/// </summary>
			private MembershipPlusRepoBase _ctx;
			private static Func<SortToken,bool> sortExp;
			public abstract string NextJoin(string membname,string psetid);
			public abstract bool RepoDoesExist(CallContext cntx);
	
			public abstract UserDetailUpdateResult RepoAddOrUpdate(
							CallContext cntx,
							UserDetail entity);
	
			public abstract void RepoRemove(
							CallContext cntx,
							UserDetail entity);
			
			public abstract UserDetail RepoLookupByKey(
							CallContext cntx,
							string _ID);
	
	
			public abstract UserDetail RepoLoadEntityGraphRecurs(
							CallContext cntx,
							string _ID,
							EntitySetType[] excludedSets,
							EntitySetRelation[] futherDrillSets);
	

			public abstract List<UserDetail> RepoLookupByNature(
							CallContext cntx,
							string _ApplicationID,
							string _UserID);
			
			public abstract Tuple<string, bool> RepoLoadEntityDescription(
							CallContext cntx,
							string _ID);
	
			public abstract Tuple<byte[], bool> RepoLoadEntityPhoto(
							CallContext cntx,
							string _ID);
	
			public abstract void RepoUpdateEntityDescription(
							CallContext cntx,
							string _ID,
							string data);
	
			public abstract void RepoUpdateEntityPhoto(
							CallContext cntx,
							string _ID,
							DateTime? _PhotoLastModified,
							string _PhotoMime,
							byte[] data);

	
			public abstract Application_ LoadUpperApplication_Ref(CallContext cntx, UserDetail entity);

	
			public abstract User LoadUpperUserRef(CallContext cntx, UserDetail entity);

			public abstract long RepoQueryItemCount(
						CallContext cntx, 
						SortToken queryptr
					);
	
			public abstract IEnumerable<UserDetail> RepoQuery(
						CallContext cntx, 
						SortToken queryptr,
						int? maxcount = null);

			public abstract IEnumerable<UserDetail> RepoQueryAll(
						CallContext cntx, 
						SortToken queryptr,
						int? maxcount = null);


			public abstract long RepoConstraintQueryCount(
						CallContext cntx, 
						UserDetailSetConstraints constraints,
						SortToken queryptr
					);
	
			public abstract ConstraintsPtr[] RepoConstraintsFindMatches(
						CallContext cntx, 
						UserDetailSetConstraints[] cnstSets,
						SortToken queryptr
					);
	
			public abstract IEnumerable<UserDetail> RepoConstraintQuery(
						CallContext cntx, 
						UserDetailSetConstraints constraints,
						SortToken queryptr,
						int? maxcount = null);

			public abstract IEnumerable<UserDetail> RepoConstraintQueryAll(
						CallContext cntx, 
						UserDetailSetConstraints constraints,
						SortToken queryptr,
						int? maxcount = null);

			public abstract UserDetailPageBlock RepoGetPageBlocks(
						CallContext cntx, 
						int pagesize,
						SortToken queryptr,
						UserDetail prevlast,
						int? maxblocks = null
					);


			public abstract IEnumerable<UserDetail> RepoGetPageItems(
						CallContext cntx, 
						int pagesize,
						SortToken queryptr,
						UserDetail prevlast
					);

			public MembershipPlusRepoBase RDBContext{
				get{ return this._ctx; }
				set{ this._ctx = value; }
			}
	
	
			/// <summary>
			/// Returns the lead (first) token of the sort chain, not its tail. The filter is built
			/// into that lead token's provider. When no filter text results, the provider is
			/// returned without InitQuery being called.
			/// </summary>
			public SortToken GetRepoQuery(QueryExpresion qexpr,UserDetailSet set) {
				SortToken QFilter;
				if(qexpr == null){ 
					List<SortToken> keytks = GetSortOptions(false);
					// With no query expression, the result falls back to the catalog entry named
					// "ID". The catalog list holds one such entry, because the order-0 ID token
					// goes only into the internal keys list.
					QFilter = keytks.Where(d => d.Name == "ID").SingleOrDefault();
				}else BuildSorter(qexpr.OrderTks,out QFilter);
				// BuildSorter leaves the lead null when OrderTks is empty, because its loop never
				// runs. The same ID fallback then applies.
				if(QFilter == null) QFilter = GetSortOptions(false).Where(d => d.Name == "ID").SingleOrDefault();
				// Fresh root node that ParseBlock fills in. Below, it is also the node that must
				// come back for the parse to count as successful.
				IExpressionNode result = new UserDetailFilter();
				string fm = "";
				if(qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0){
					// Joins the token names with single spaces. For example, the tokens "Gender",
					// "==" and "1" become "Gender == 1".
					foreach(QToken tk in qexpr.FilterTks) fm = fm + (fm=="" ? "" : " ") + tk.TkName;
				}
				if(!string.IsNullOrEmpty(set.SetFilter)){
					// A set filter is combined with the user filter by conjunction. For example,
					// user text A and set filter B become "( A ) && ( B )".
					if(string.IsNullOrEmpty(fm)) fm = set.SetFilter;
					else fm = "( " + fm + " ) && ( " + set.SetFilter + " )"; 
				}
				if(fm != ""){
					IExpressionNode resNode = QFilter.Provider.ParseBlock(result,fm);
					// Anything other than the root returned from the parse is treated as a
					// malformed filter. No query is initialized in that case.
					if(resNode != result) throw new Exception("filter expression error");
					(QFilter.Provider as QueryProvider).InitQuery(result);
				}
				return QFilter;
			}

			/// <summary>
			/// Every call creates new top-level SortToken objects. Setting CurrDir or
			/// IsNodeSelected on a returned token therefore does not change tokens from other
			/// calls. The last constructor argument runs from 0 to 12 in order. The order-0 ID
			/// token is put only into keys, and the order-1 ID token into both lists. The keys
			/// array is passed to the Application_Ref and UserRef sources.
			/// </summary>
			public static List<SortToken> GetSortOptions(bool BackTracking = false){ 
				List<SortToken> result = new List<SortToken>(); 
				List<SortToken> keys = new List<SortToken>(); 
				SortToken tmp; 
				tmp = new SortToken(new QueryFromID(new string[] { }),new IDSort(false,false,false),0);
				keys.Add(tmp);
				tmp = new SortToken(new QueryFromID(new string[] { }),new IDSort(false,false,false),1);
				result.Add(tmp);
				keys.Add(tmp);
				tmp = new SortToken(new QueryFromCreateDate(new string[] {"ID"}),new CreateDateSort(false,false,false),2);
				result.Add(tmp);
				tmp = new SortToken(new QueryFromBirthDate(new string[] {"ID"}),new BirthDateSort(true,true,false),3);
				result.Add(tmp);
				tmp = new SortToken(new QueryFromGender(new string[] {"ID"}),new GenderSort(true,false,false),4);
				result.Add(tmp);
				tmp = new SortToken(new QueryFromLastModified(new string[] {"ID"}),new LastModifiedSort(true,true,false),5);
				result.Add(tmp);
				tmp = new SortToken(new QueryFromPhotoLastModified(new string[] {"ID"}),new PhotoLastModifiedSort(true,true,false),6);
				result.Add(tmp);
				tmp = new SortToken(new QueryFromPhotoMime(new string[] {"ID"}),new PhotoMimeSort(true,false,false),7);
				result.Add(tmp);
				tmp = new SortToken(new QueryFromWebsiteUrl(new string[] {"ID"}),new WebsiteUrlSort(true,false,false),8);
				result.Add(tmp);
				tmp = new SortToken(new QueryFromApplicationID(new string[] {"ID"}),new ApplicationIDSort(false,false,false),9);
				result.Add(tmp);
				tmp = new SortToken(new QueryFromUserID(new string[] {"ID"}),new UserIDSort(false,false,false),10);
				result.Add(tmp);
				result.Add(new SortToken(new QueryFromApplication_Ref(keys.ToArray()),new Application_RefSort(false,false,false),11));
				result.Add(new SortToken(new QueryFromUserRef(keys.ToArray()),new UserRefSort(false,false,false),12));
				return result;
			}

			/// <summary>
			/// Removes comma tokens in place, so the caller's list is changed. j moves forward only
			/// past kept items, and the loop runs the original count of times. Each element is
			/// therefore examined once. For example, "Gender", ",", "ID" becomes "Gender", "ID".
			/// </summary>
			private static void trimOrderExpr(List<QToken> l){
				int len = l.Count,j = 0; 
				for(int i = 0;i < len;i++){ 
					if(l[j].TkName.Trim() == ",") l.RemoveAt(j);
					else j++;	
				}
			}
			
			
			
			/// <summary>
			/// Returns the last token of the chain and gives the first through lead. Both are null
			/// for an empty or comma-only list.
			/// </summary>
			public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead) {
				bool IsDir;
				return _buildSorter(sorters,out IsDir,out lead);
			}

			/// <summary>
			/// The first token must match a top-level catalog name, ignoring case. Each later token
			/// either sets the direction of the current token or moves into one of its ThenBys. For
			/// example, "CreateDate", "desc" selects the CreateDate token, sets its CurrDir to
			/// Directions[1] and leaves IsDir true.
			/// </summary>
			public static SortToken _buildSorter(List<QToken> sorters,out bool IsDir, out SortToken lead) {
				lead = null;SortToken currQ = null;
				trimOrderExpr(sorters);
				int len = sorters.Count;
				IsDir = false;
				for(int i = 0;i < len;i++){ 
					if(i == 0){
						List<SortToken> keytks = GetSortOptions(false);
						// SingleOrDefault throws if more than one name matches. No match gives
						// null, which the next line turns into "sort syntax error".
						currQ = keytks.Where(d => d.Name.ToLower() == sorters[i].TkName.ToLower()).SingleOrDefault();
						if(currQ == null) throw new Exception("sort syntax error");
						else lead = currQ;
					}else{ 
						if(sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc"){
							// Directions[0] is taken for "asc" and Directions[1] for "desc".
							currQ.CurrDir = sorters[i].TkName.ToLower() == "asc" ? currQ.Directions[0] : currQ.Directions[1];
							IsDir = true;
						}else{ 
							currQ = currQ.ThenBys.Where(d => d.Name.ToLower() == sorters[i].TkName.ToLower()).SingleOrDefault();
							if(currQ == null) throw new Exception("sort syntax error");
							// IsDir is reset after each step into a ThenBy. It only reports
							// whether the final token was a direction.
							IsDir = false;
						}
					}
				}
				// Only the tail of the chain is marked as the selected node.
				if(currQ != null) currQ.IsNodeSelected = true;
				return currQ;
			} 

			/// <summary>
			/// Works out which tokens may follow the current sort tokens. It offers a fresh catalog
			/// when the list is empty. It lists the next sort tokens after a direction or an
			/// entity-access token. Otherwise, after a plain sort token that has no direction yet,
			/// it offers only asc and desc.
			/// </summary>
			public static TokenOptions NextSorters(List<QToken> sorters) {
				
				bool IsDir;
				SortToken currQ,lead;
				currQ = _buildSorter(sorters,out IsDir,out lead);
				bool IsEntityMode = false;
				IEnumerable<SortToken> tjs; 
				if(currQ == null) tjs = GetSortOptions(false);
				else{ 
					tjs = currQ.ThenBys;
					IsEntityMode = currQ.IsEntityAccess;
				}
				List<QToken> nexts = new List<QToken>();
				
				TokenOptions result = new TokenOptions();
				result.Hint = "";
				result.CanBeClosed = false;
				result.Options = new List<QToken>();
				if(currQ == null || IsDir || currQ.IsEntityAccess){
					foreach(SortToken q in tjs){
						// In entity-access mode, tokens for the current table are left out, so the
						// chain cannot point back at the same row.
						if(IsEntityMode && q.Node is CurrTableSortBase) continue;
						QToken t = new QToken();
						t.TkName = q.Name; 
						// Current-table tokens are shown as "this" rather than by their label.
						if(q.Node is CurrTableSortBase) t.DisplayAs = "this";
						else t.DisplayAs = q.DisplayLabel; 
						t.IsEntityAccess = q.IsEntityAccess;
						result.Options.Add(t);
					}
					// The expression can be closed only once at least one sort token exists. The
					// lead's rendered sort code is returned with it.
					if(lead != null){
						result.CurrentExpr = lead.SortExprCode;
						result.CanBeClosed = true;
					}
				}else{
					// In this branch CanBeClosed stays false, so the user must pick a direction
					// before closing.
					QToken t = new QToken();
					t.TkName = "asc";
					t.DisplayAs = StringResources.Ascending; ;
					t.IsExternal = true;
					result.Options.Add(t);
					t = new QToken();
					t.TkName = "desc";
					t.DisplayAs = StringResources.Descending;
					t.IsExternal = true;
					result.Options.Add(t);
				}
				return result;
			}

	
			/// <summary>
			/// Works out the tokens allowed next in a filter. OrderTks must name at least one valid
			/// sort token, because lead is used without a null check. The call also strips commas
			/// from qexpr.OrderTks. The filter tokens so far are parsed against a fresh
			/// UserDetailFilter. The resulting node is then asked what may follow the partial text
			/// tkstr.
			/// </summary>
			public static TokenOptions NextFilters(QueryExpresion qexpr,string tkstr) {
				SortToken lead;
				BuildSorter(qexpr.OrderTks,out lead);
				UserDetailFilter exprEntity = new UserDetailFilter();
				string str = "";
				QToken pretk = null; 
				QToken lastToken = null;
	
				foreach(QToken tk in qexpr.FilterTks){
					lastToken = tk;
					str = str + (str=="" ? "" : " ") + lastToken.TkName;
					pretk = tk;
				} 
				IExpressionNode resNode = lead.Provider.ParseBlock(exprEntity,str);
				List<TextToken> opts;
				string hint;
				// A null parse result, or a partial token the node cannot match, raises "syntax
				// error" rather than returning an empty option list.
				if(resNode == null || !resNode.MatchOps(0,tkstr.TrimStart(),out opts,out hint)) throw new Exception("syntax error");
				TokenOptions result = new TokenOptions();
				result.Hint = hint;
				// The filter is closable only when the parse returned the root itself and that
				// root is a completed FilterExpr.
				result.CanBeClosed = resNode == exprEntity && resNode is FilterExpr && (resNode as FilterExpr).IsCompleted;
	
				// FilterExprCode is rendered only for a closable, non-empty filter. InitQuery with
				// true is called on the lead provider first.
				if(result.CanBeClosed && qexpr.FilterTks.Count > 0){
					var p = lead.Provider as QueryProvider;
					p.InitQuery(resNode,true);
					result.CurrentExpr = p.FilterExprCode;
				}
				
				result.Options = new List<QToken>();
				foreach(TextToken ot in opts){
					lastToken = new QToken();
					lastToken.TkType = ot.TokenType.ToString();
					lastToken.TkName = ot.Token_;
					lastToken.DisplayAs = ot.Token_;
					result.Options.Add(lastToken);
				}
				
				// With no options left, QuoteVal tells the caller to quote the input. That happens
				// when the hint equals the string-value hint.
				if(result.Options.Count == 0) 
					result.QuoteVal = hint == StringResources.StrValHint;
				else if(resNode is FilterExpr && pretk != null && pretk.TkName != "("){ 
					for(IExpressionNode e = resNode;e != null;e = e.Parent_){
						if(e is FilterExpr && (e as FilterExpr).IsGroup){
							result.Options.Add(new QToken{TkType = TextToken.Kind.EndGroup.ToString(),TkName = ")",DisplayAs = ")"});
							break;
						}
					}
				}
				return result;
			
			}
			
			/// <summary>
			/// Ties derived providers to the "UserDetailSetDS" set type for both the set and its
			/// parent.
			/// </summary>
			public abstract class QueryProviderBase : QueryGenerator {
				public override string SetTypeID {
					get { return "UserDetailSetDS"; }
				}
				public override string ParentSetTypeID {
					get { return "UserDetailSetDS"; }
				}
			}
			
			/// <summary>
			/// Provider for "this" tokens. CreateParser returns null, so it parses no filters. The
			/// SortToken overloads add one to steps and pass the work to the next token's provider.
			/// </summary>
			public class CurrentTableQueryProvider : QueryGenerator {
				
				public override string SetTypeID {
					get { return "UserDetailSetDS"; }
				}
				public override string ParentSetTypeID {
					get { return "UserDetailSetDS"; }
				}
				public override IExpressionNode CreateParser() {
					return null;
				}
				/// <summary>
				/// Held only so that CreateCopy can pass the same keys to the copy.
				/// </summary>
				private SortToken[] _keys = null;
				public CurrentTableQueryProvider(SortToken[] keys){ 
					_keys = keys;
				}
				public override QueryGenerator CreateCopy() {
					// The copy keeps Path, so later property text is still built under the same
					// navigation prefix.
					return new CurrentTableQueryProvider(_keys) { Path = this.Path }; 
				}
				/// <summary>
				/// For a plain name this provider adds an empty fragment, reports success and marks
				/// the result as an expression.
				/// </summary>
				public override string GetEntityProperty(CallContext cntx, object item, string Name,ref int steps,ref bool term,out bool expr, out bool suc) {
					suc = true;
					expr = true;
					steps++;
					return "";
				}
				public override string GetEntityProperty(CallContext cntx, object item, SortToken Node,ref int steps,ref bool term,out bool expr, out bool suc) {
					steps++;
					return Node.CurrThenBy.Provider.GetEntityProperty(cntx,item,Node.CurrThenBy,ref steps,ref term,out expr, out suc);
				}
				public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix,ref int steps,ref bool term,out bool expr, out bool suc) {
					steps++;
					return Node.CurrThenBy.Provider.GetEntityProperty(cntx,item,Node.CurrThenBy,Prefix,ref steps,ref term,out expr, out suc);
				}
			}
			
			public abstract partial class QueryProvider : QueryProviderBase {
				
				public IEnumerable<UserDetail> Source { get; set; }
				
				/// <summary>
				/// Implementations return items after lastItem. suc reports whether the query could
				/// be built.
				/// </summary>
				public abstract IEnumerable<UserDetail> GenQuery(CallContext cntx, UserDetail lastItem, out bool suc);
				
				/// <summary>
				/// Always true for this provider.
				/// </summary>
				public bool IsMainList { 
					get {
						return true;
					}
				}
				public override IExpressionNode CreateParser() {
					return new UserDetailFilter();
				}
				/// <summary>
				/// The fields below hold per-query parse state. _currFilter and _currFilter0 are an
				/// expression tree and its compiled delegate, kept in pairs. NextFilters reads
				/// FilterExprCode after InitQuery(resNode, true).
				/// </summary>
				protected string[] _keys = null;
				protected SortToken[] _skeys = null;
				protected ParameterExpression curr_lambda_para = null;
				protected IExpressionNode LocalFilterExpr = null;
				public IExpressionNode CurrFilterExpr = null;
				public IExpressionNode BuildinFilterExpr = null;
				protected Expression<Func<UserDetail, bool>> _currFilter = null;
				protected Func<UserDetail, bool> _currFilter0 = null;
				public string FilterExprCode = "";
				
				/// <summary>
				/// Builds a predicate for the items that follow lastItem from the text given by
				/// GetSeqFilterExpression. The cache key joins the item ID and that text, so ID
				/// "u1" with text "X" gives "u1_(X)". A cache hit also requires the same
				/// ParameterExpression instance, because the lambda is built over that parameter.
				/// With no lastItem it returns null and leaves suc true, meaning no predicate.
				/// </summary>
				protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserDetail lastItem,string[] Keys, ParameterExpression para, out Expression<Func<UserDetail, bool>> pred, out Func<UserDetail, bool> pred0,out bool suc){
					suc = true;
					pred = null; pred0 = null;
					IExpressionNode result = null;
					if(lastItem != null){
						string cexpr = GetSeqFilterExpression(cntx,lastItem,Keys,out suc);
						if(!suc) return null;
						string key = (string)lastItem.ID + "_(" + cexpr + ")";
						ArrayList info = null;
						// The lock covers the whole following if/else statement, so lookup, parse
						// and store happen under one lock on SeqFilters.
						lock(SeqFilters)
						if(!SeqFilters.TryGetValue(key,out info) || !System.Object.ReferenceEquals(info[2] as ParameterExpression,para)){
							IExpressionNode z = CreateParser(); 
							IExpressionNode node = this.ParseBlock(z,cexpr);
							// As elsewhere, the parse counts only if it returns the root node it
							// was given. Otherwise suc is set false and null is returned.
							if(node != null && z == node){
								// lastItem is embedded as a constant, so the compiled predicate
								// compares candidates against that specific item.
								ConstantExpression constant = Expression.Constant(lastItem);
								string expr;
								Expression exprnode = node.Output(para,constant,false,out expr);
								pred = Expression.Lambda<Func<UserDetail, bool>>(exprnode,para);
								pred0 = pred.Compile();
								
								// Cache entries are ArrayLists laid out as expression, compiled
								// delegate, parameter, parsed root. This path clears SeqFilters
								// before adding, so a new key replaces whatever was stored
								// earlier.
								if(info == null){
									info = new ArrayList();
									info.Add(pred);info.Add(pred0);info.Add(para);info.Add(z);
									SeqFilters.Clear();
									SeqFilters.Add(key,info);
								}else{ 
									info[0] = pred;info[1] = pred0;info[2] = para;info[3] = z;
								}
								result = z;
							}else suc = false;
						}else{ 
							pred = info[0] as Expression<Func<UserDetail, bool>>;
							pred0 = info[1] as Func<UserDetail, bool>;
							result = info[3] as IExpressionNode;
						}
						return result; 
					}else return null;
				}
				
				/// <summary>
				/// Produces a text fragment for the named property of the item. It is either a
				/// member path "lastItem.&lt;Path&gt;&lt;Name&gt;" with expr true, or a literal
				/// with expr false. Dates are written invariantly as "yyyy-MM-dd HH:mm:ss.fff Utc".
				/// Null values become the literal "null". term is set for every known name, and an
				/// unknown name sets suc false.
				/// </summary>
				public override string GetEntityProperty(CallContext cntx, object item, string Name,ref int steps,ref bool term,out bool expr, out bool suc) {
					expr = true; suc = true;
					// last is false here, so the whole Path is walked from item to reach the
					// UserDetail.
					UserDetail lastItem = GetItem(item,false);
					switch(Name){
						case "ID" : term = true;
								return "lastItem." + Path + "ID";
						case "CreateDate" :
								expr = false;	
								term = true;
								return lastItem.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "BirthDate" :
								expr = false;
								term = true;
								if(lastItem.BirthDate == null){
									expr = false;
									return "null";
								}
								return lastItem.BirthDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "Description" :
								term = true;
								if(lastItem.Description == null){
									expr = false;
									return "null";
								}
								return "lastItem." + Path + "Description";
						case "Gender" :	term = true;
								if(lastItem.Gender == null){
									expr = false;
									return "null";
								}
								return "lastItem." + Path + "Gender";
						case "LastModified" :
								expr = false;	
								term = true;
								if(lastItem.LastModified == null){
									expr = false;
									return "null";
								}
								return lastItem.LastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "Photo" :	term = true;
								if(lastItem.Photo == null){
									expr = false;
									return "null";
								}
								return "lastItem." + Path + "Photo";
						case "PhotoLastModified" :
								expr = false;	
								term = true;
								if(lastItem.PhotoLastModified == null){
									expr = false;
									return "null";
								}
								return lastItem.PhotoLastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "PhotoMime" :	term = true;
								if(lastItem.PhotoMime == null){
									expr = false;
									return "null";
								}
								return "lastItem." + Path + "PhotoMime";
						case "WebsiteUrl" :	term = true;
								if(lastItem.WebsiteUrl == null){
									expr = false;
									return "null";
								}
								return "lastItem." + Path + "WebsiteUrl";
						case "ApplicationID" : term = true;
								return "lastItem." + Path + "ApplicationID";
						case "UserID" : term = true;
								return "lastItem." + Path + "UserID";
						
						default : suc = false;
								return "";
					}
				}
				
				
				/// <summary>
				/// Same as the overload below with Prefix true.
				/// </summary>
				public override string GetEntityProperty(CallContext cntx, object item, SortToken Node,ref int steps,ref bool term,out bool expr, out bool suc) {
					return GetEntityProperty(cntx,item,Node,true,ref steps,ref term,out expr, out suc);
				}
				/// <summary>
				/// Prefix decides whether member paths start with "lastItem.". Nested calls pass
				/// false, so the prefix is added once, at the outermost level. Literal values, such
				/// as dates and "null", are never prefixed.
				/// </summary>
				public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix,ref int steps,ref bool term,out bool expr, out bool suc) {
					expr = true; suc = true;
					// When the previous token in the chain is entity access, item already sits one
					// level along the Path. Only the final Path segment is then read.
					UserDetail lastItem = GetItem(item,Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
					switch(Node.Name){
						case "ID" : 
								term = true;
								return Prefix ? "lastItem." + Path + "ID" : Path + "ID";
						case "CreateDate" :
								expr = false;	
								term = true;
								return lastItem.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "BirthDate" :
								expr = false;
								term = true;
								if(lastItem.BirthDate == null){
									expr = false;
									return "null";
								}
								return lastItem.BirthDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "Description" :
								term = true;
								if(lastItem.Description == null){
									expr = false;
									return "null";
								}
								return Prefix ? "lastItem." + Path + "Description" : Path + "Description";
						case "Gender" :	term = true;
								if(lastItem.Gender == null){
									expr = false;
									return "null";
								}
								return Prefix ? "lastItem." + Path + "Gender" : Path + "Gender";
						case "LastModified" :
								expr = false;	
								term = true;
								if(lastItem.LastModified == null){
									expr = false;
									return "null";
								}
								return lastItem.LastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "Photo" :	term = true;
								if(lastItem.Photo == null){
									expr = false;
									return "null";
								}
								return Prefix ? "lastItem." + Path + "Photo" : Path + "Photo";
						case "PhotoLastModified" :
								expr = false;	
								term = true;
								if(lastItem.PhotoLastModified == null){
									expr = false;
									return "null";
								}
								return lastItem.PhotoLastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
						case "PhotoMime" :	term = true;
								if(lastItem.PhotoMime == null){
									expr = false;
									return "null";
								}
								return Prefix ? "lastItem." + Path + "PhotoMime" : Path + "PhotoMime";
						case "WebsiteUrl" :	term = true;
								if(lastItem.WebsiteUrl == null){
									expr = false;
									return "null";
								}
								return Prefix ? "lastItem." + Path + "WebsiteUrl" : Path + "WebsiteUrl";
						case "ApplicationID" : term = true;
								return Prefix ? "lastItem." + Path + "ApplicationID" : Path + "ApplicationID";
						case "UserID" : term = true;
								return Prefix ? "lastItem." + Path + "UserID" : Path + "UserID";
						// Moves into the referenced application. The next provider's Path becomes
						// this Path plus "Application_Ref.", so its names come out nested. That
						// assignment stays on the provider after the call returns. steps counts
						// each hop.
						case "Application_Ref" : 
								if(Node.CurrThenBy == null){
									suc = false;
									return null;
								}
								steps++; 
								string r;
								string tmppath = Node.CurrThenBy.Provider.Path;
								Node.CurrThenBy.Provider.Path = Path + "Application_Ref.";
								UserDetail it = lastItem;
								// With a call context, an unloaded reference is fetched through a
								// new repository from cntx.CurrentDBContext and stored on the
								// item. Without a context it is not loaded.
								if(cntx != null && it.Application_Ref == null){
									UserDetailRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserDetailRepo();
									it.Application_Ref = repo.LoadUpperApplication_Ref(cntx, it);
								}
								string otstr;
								if(Prefix){
									otstr = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem,Node.CurrThenBy,false,ref steps,ref term,out expr, out suc);
									// "lastItem." is added only when the nested result is a member
									// path. A literal from the nested provider passes through
									// unchanged.
									if(expr) r = "lastItem." + otstr; else r = otstr;
								}else r = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem,Node.CurrThenBy,false,ref steps,ref term,out expr, out suc);
								if(!suc) return null;
								return r;
						// Same steps as Application_Ref, using the "UserRef." path segment and
						// LoadUpperUserRef.
						case "UserRef" : 
								if(Node.CurrThenBy == null){
									suc = false;
									return null;
								}
								steps++; 
								tmppath = Node.CurrThenBy.Provider.Path;
								Node.CurrThenBy.Provider.Path = Path + "UserRef.";
								it = lastItem;
								if(cntx != null && it.UserRef == null){
									UserDetailRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserDetailRepo();
									it.UserRef = repo.LoadUpperUserRef(cntx, it);
								}
								
								if(Prefix){
									otstr = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem,Node.CurrThenBy,false,ref steps,ref term,out expr, out suc);
									if(expr) r = "lastItem." + otstr; else r = otstr;
								}else r = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem,Node.CurrThenBy,false,ref steps,ref term,out expr, out suc);
								if(!suc) return null;
								return r;
						default : suc = false;
								return "";
					}
				}
				
				/// <summary>
				/// Resolves the UserDetail that Path points at, using reflection. An empty Path
				/// means item is itself the UserDetail. For example, Path "UserRef." splits to
				/// "UserRef". With last false every segment is followed from item, and with last
				/// true only the final segment is read. The result is null if the final object is
				/// not a UserDetail.
				/// </summary>
				protected UserDetail GetItem(object item,bool last){
					if(Path.Trim() == "") return item as UserDetail;
					string[] sts = Path.TrimEnd('.').Split('.');
					object o = item;
					if(last) {
						var z = o.GetType().GetProperty(sts[sts.Length-1]);
						o = z.GetValue(o,null);
					}else{
						for(int i = 0;i < sts.Length;i++){
							var z = o.GetType().GetProperty(sts[i]);
							o = z.GetValue(o,null);
						}
					}
					return o as UserDetail;
				}
				
				/// <summary>
				/// Delegates with false. NextFilters calls the two-argument form with true before
				/// it reads FilterExprCode.
				/// </summary>
				public void InitQuery(IExpressionNode pexpr){
					InitQuery(pexpr,false);
				}
			
			}
		}
}
