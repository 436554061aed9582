/*
 * Turns a textual query, made of order tokens and filter tokens, into a chain of SortToken nodes
 * whose lead node's QueryProvider holds the parsed filter, and suggests which tokens may come next
 * while such a query is typed. GetSortOptions builds a fresh table of sortable keys. _buildSorter
 * walks the order tokens through that table and then through each node's ThenBys, and asc or desc
 * sets the current node's direction. GetRepoQuery joins the filter tokens with the set's own
 * filter, parses the text with the lead provider and calls InitQuery on it. NextSorters and
 * NextFilters repeat these steps to list completions. QueryProvider renders properties of a page's
 * last item as expression text, following reference keys into their child providers, and
 * GenSeqPredicates compiles such text into predicates held in the shared SeqFilters cache.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using GarreLix.RDB.Data;
	using GarreLix.RDB.Data.MembershipPlus;
    using System.IO;

	public abstract partial class UserProfileRepoBase : IJointSet
    {
        private MembershipPlusRepoBase rDBContext;

        public MembershipPlusRepoBase RDBContext
        {
            set {
                this.rDBContext = value as MembershipPlusRepoBase;
            }
            get
            {
                return this.rDBContext ;
            }
        }
        abstract public string NextJoin(string membname, string psetid);

        /// <summary>
        /// Returns the lead node of the order chain, not its last node, because BuildSorter's out
        /// parameter is the first key matched. When qexpr is null, the key named ID is used
        /// instead. set must not be null, since SetFilter is read in every case. Filter tokens are
        /// joined with single spaces, so the tokens PropName, == and "x" become PropName == "x".
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, UserProfileSet set)
        {
            SortToken QueryGenerator;
            if (qexpr == null)
            {
                List<SortToken> keys = GetSortOptions();
                QueryGenerator = keys.Where(d => d.Name == "ID").SingleOrDefault();
            }
            else BuildSorter(qexpr.OrderTks, out QueryGenerator);
            UserProfileFilter _filter = new UserProfileFilter();
            string _pros = "";
            if(qexpr != null)
            if (qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
            {
                foreach (var tk in qexpr.FilterTks)
                    _pros += ((_pros == ""?"":" ") + tk.TkName); 

            }
            // When both texts exist they are combined as "( A ) && ( B )". When qexpr is null, the
            // set's filter is used alone.
            if (!string.IsNullOrEmpty(set.SetFilter))
            {
                if (string.IsNullOrEmpty(_pros))
                    _pros = set.SetFilter;
                else
                    _pros = "( " + _pros + " ) && ( " + set.SetFilter + " )";
            }
            if (_pros != "")
            {
                // An empty OrderTks list leaves the lead null, so the key named ID is used to get
                // a provider that can parse the filter.
                if (QueryGenerator == null)
                    QueryGenerator = GetSortOptions().Where(d => d.Name == "ID").SingleOrDefault();
                // ParseBlock has to hand back the root node it was given. Any other node means the
                // whole text did not parse as one filter, so the query is rejected before
                // InitQuery runs.
                var exp = QueryGenerator.Provider.ParseBlock(_filter, _pros);
				if (exp != _filter)
					throw new Exception("filter expression error");
                (QueryGenerator.Provider as UserProfileRepoBase.QueryProvider).InitQuery(_filter);
            }

            return QueryGenerator;
		}


        /// <summary>
        /// Builds new SortToken objects on every call. _buildSorter sets CurrDir and IsNodeSelected
        /// on these objects, so that state never leaks between queries. The list holds eleven
        /// tokens with indexes 1 to 11.
        /// </summary>
        public static List<SortToken> GetSortOptions(bool BackTracking = false)
        {
            List<SortToken> keys = new List<SortToken>();
            List<SortToken> idkeys = new List<SortToken>();
            SortToken sortE;

            // The ID token with index 0 goes only into idkeys, while the one with index 1 goes
            // into both lists.
            sortE = new SortToken(new UserProfileRepoBase.QueryFromID(new string[] {  }),new UserProfileRepoBase.IDSort(false, false, false), 0);
            idkeys.Add(sortE);
            sortE = new SortToken(new UserProfileRepoBase.QueryFromID(new string[] {  }),new UserProfileRepoBase.IDSort(false, false, false), 1);
            keys.Add(sortE);
            idkeys.Add(sortE);
            sortE = new SortToken(new UserProfileRepoBase.QueryFromPropName(new string[] { "ID" }),new UserProfileRepoBase.PropNameSort(false, false, false), 2);
            keys.Add(sortE);
            sortE = new SortToken(new UserProfileRepoBase.QueryFromLastAccessTime(new string[] { "ID" }),new UserProfileRepoBase.LastAccessTimeSort(true, true, false), 3);
            keys.Add(sortE);
            sortE = new SortToken(new UserProfileRepoBase.QueryFromLastUpdateTime(new string[] { "ID" }),new UserProfileRepoBase.LastUpdateTimeSort(true, true, false), 4);
            keys.Add(sortE);
            sortE = new SortToken(new UserProfileRepoBase.QueryFromValueMimeType(new string[] { "ID" }),new UserProfileRepoBase.ValueMimeTypeSort(true, false, false), 5);
            keys.Add(sortE);
            sortE = new SortToken(new UserProfileRepoBase.QueryFromApplicationID(new string[] { "ID" }),new UserProfileRepoBase.ApplicationIDSort(false, false, false), 6);
            keys.Add(sortE);
            sortE = new SortToken(new UserProfileRepoBase.QueryFromTypeID(new string[] { "ID" }),new UserProfileRepoBase.TypeIDSort(false, false, false), 7);
            keys.Add(sortE);
            sortE = new SortToken(new UserProfileRepoBase.QueryFromUserID(new string[] { "ID" }),new UserProfileRepoBase.UserIDSort(true, false, false), 8);
            keys.Add(sortE);
            // The three reference keys, with indexes 9 to 11, are each built over an array of both
            // ID tokens.
            keys.Add(new SortToken(new UserProfileRepoBase.QueryFromApplication_Ref(idkeys.ToArray()), new UserProfileRepoBase.Application_RefSort(false, false, false), 9));
            keys.Add(new SortToken(new UserProfileRepoBase.QueryFromUserProfileTypeRef(idkeys.ToArray()), new UserProfileRepoBase.UserProfileTypeRefSort(false, false, false), 10));
            keys.Add(new SortToken(new UserProfileRepoBase.QueryFromUserRef(idkeys.ToArray()), new UserProfileRepoBase.UserRefSort(true, false, false), 11));

            return keys;
        }

        /// <summary>
        /// Removes comma tokens in place, so the caller's list, such as qexpr.OrderTks, is changed.
        /// i indexes the shrinking list and j counts the original tokens, so each token is visited
        /// once. For example, PropName , asc gives len 3: PropName is kept (i=1), the comma at l[1]
        /// is removed, then asc at l[1] is kept.
        /// </summary>
        static private void trimOrderExpr(List<QToken> l)
        {
            
            int len = l.Count();
            
            for (int i = 0,j=0; j < len; j++)
			{
				// Trim lets a comma token that carries surrounding spaces be removed too.
				if (l[i].TkName.Trim() == ",")
                    l.RemoveAt(i);
				else
					i++;
			}
            return ;
        }

        /// <summary>
        /// Returns the last node of the chain and gives the first key matched through lead. It
        /// drops the flag that tells whether the last token was a direction.
        /// </summary>
        static public SortToken BuildSorter(List<QToken> sorters,out SortToken lead)
        {
            bool bi;
            SortToken st = _buildSorter(sorters, out bi, out lead);
            return st;
        }

        /// <summary>
        /// The first token must name a top-level key. Each later token is either asc or desc, which
        /// sets the current node's direction, or the name of one of the current node's ThenBys,
        /// which becomes the current node. An unknown name throws "sort syntax error". Duplicate
        /// names would make SingleOrDefault throw. An empty list returns null with lead null and
        /// IsDir false.
        /// </summary>
        static public SortToken _buildSorter(List<QToken> sorters,out bool IsDir,out SortToken lead)
        {
            SortToken QueryGenerator = null;
            List<SortToken> keys = null;
            lead = null;
            QueryGenerator = null;
            trimOrderExpr(sorters);
            IsDir = false;
            int i;
            for (i = 0; i < sorters.Count; i++)
			{
				if (i == 0)
				{
					 keys = GetSortOptions();
					 QueryGenerator = keys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                    if (QueryGenerator == null)
                        throw new Exception("sort syntax error");
                    lead = QueryGenerator;
                }
				else
				{
                    // asc and desc are matched without regard to case. For example, PropName desc
                    // sets CurrDir on the PropName node to Directions[1] and leaves IsDir true.
                    if ((sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc"))
                    {
                        
                        QueryGenerator.CurrDir = sorters[i].TkName.ToLower() == "asc" ? QueryGenerator.Directions[0] : QueryGenerator.Directions[1];
                        IsDir = true;
                    }
                    else
                    {
                        QueryGenerator = QueryGenerator.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
                        if (QueryGenerator == null)  throw new Exception("sort syntax error");
                        IsDir = false;
                    }
                }
            }
            // Only the final node of the chain is marked as selected.
            if (QueryGenerator != null) QueryGenerator.IsNodeSelected = true;
            return QueryGenerator;
        }
        /// <summary>
        /// Lists the order tokens that may follow the given ones. With no tokens, or after a
        /// direction, or at an entity-access node, it offers keys: either the top-level table or
        /// the current node's ThenBys. Otherwise it offers only asc and desc.
        /// </summary>
        static public TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken QueryGenerator, lead=null;
            bool isDir;

            QueryGenerator = _buildSorter(sorters, out isDir, out lead);

            // This flag, unlike isDir, is true when the current node is an entity access. In that
            // case, options whose node is a CurrTableSortBase are left out.
            bool IsDir=false;
            IEnumerable<SortToken> options;
            if (QueryGenerator == null)
					options = GetSortOptions();
			else
            {
                options = QueryGenerator.ThenBys;
                IsDir = QueryGenerator.IsEntityAccess;
            }

            List<QToken> ts = new List<QToken>();
            TokenOptions svr = new TokenOptions();
            svr.Hint = "";
            svr.CanBeClosed = false;
            svr.Options = new List<QToken>();
            if (QueryGenerator==null || isDir || QueryGenerator.IsEntityAccess)
            {
                foreach (var item in options)
                {
                    if(IsDir && item.Node is CurrTableSortBase)
                    {
                        continue;
                    }
                    QToken tk = new QToken();
                    tk.TkName = item.Name;
                    // A CurrTableSortBase option is shown as "this" rather than by its label.
                    if(item.Node is CurrTableSortBase)
                        tk.DisplayAs ="this";
                    else
                        tk.DisplayAs = item.DisplayLabel;
                    tk.IsEntityAccess = item.IsEntityAccess;
                    svr.Options.Add(tk);
                }
                // The expression can be closed only once at least one key is chosen. It then shows
                // the code of the whole chain, taken from its lead.
                if (lead != null)
                {
                    svr.CurrentExpr = lead.SortExprCode;
                    svr.CanBeClosed = true;
                }
            }
            else
            {
                // asc and desc are offered with IsExternal set, and CanBeClosed stays false.
                QToken tk = new QToken();
                tk.TkName = "asc";
                tk.DisplayAs = GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Ascending;
                tk.IsExternal = true;
                svr.Options.Add(tk);
                tk = new QToken();
                tk.TkName = "desc";
                tk.DisplayAs = GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Descending;
                tk.IsExternal = true;
                svr.Options.Add(tk);
            }
            return svr;
        }


        /// <summary>
        /// Lists what may follow the filter typed so far. qexpr must not be null, since both its
        /// OrderTks and its FilterTks are read. The tokens are joined with spaces and parsed by the
        /// lead provider's parser. MatchOps then matches the partial text tkstr, with leading
        /// spaces removed, against what the parser expects next. A null parse result or a failed
        /// match throws "syntax error".
        /// </summary>
        static public TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {

            SortToken QueryGenerator;

            BuildSorter(qexpr.OrderTks,out QueryGenerator);
            UserProfileFilter _filter = new UserProfileFilter();
            string _pros = "";
            QToken lasttk = null;
            foreach (var tk in qexpr.FilterTks)
            {
                QToken lt = tk as QToken;
                _pros += ((_pros == "" ? "" : " ") + lt.TkName);
                lasttk = lt;
            }
            var ex = QueryGenerator.Provider.ParseBlock(_filter, _pros);
            List<TextToken> ks;
            string hint;
            if (ex == null || ex.MatchOps(0, tkstr.TrimStart(), out ks, out hint) == false)
                throw new Exception("syntax error");
            TokenOptions svr = new TokenOptions();
            svr.Hint = hint;
            // The filter can be closed only when parsing ended at the root filter node itself and
            // that node reports IsCompleted.
            svr.CanBeClosed = (ex == _filter && (ex is FilterExpr) && (ex as FilterExpr).IsCompleted == true);
            if (svr.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                var QG = (QueryGenerator.Provider as UserProfileRepoBase.QueryProvider);
                // Unlike GetRepoQuery, this passes true to InitQuery. It is done only to fill
                // FilterExprCode for display.
                QG.InitQuery(ex,true);
                svr.CurrentExpr = QG.FilterExprCode;
            }
            svr.Options = new List<QToken>();
            foreach (var item in ks)
            {
                QToken tk = new QToken
                {
                    TkType = item.TokenType.ToString(),
                    TkName = item.Token_,
                    DisplayAs = item.Token_
                };
                svr.Options.Add(tk);
            }
            // With no token options left, QuoteVal is set only when the hint is the string-value
            // hint.
            if (svr.Options.Count==0)
                svr.QuoteVal = hint == GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.StrValHint;
            else
            {
                // Unless the last token opened a group, a closing ")" is offered once. The walk up
                // the Parent_ links stops at the first enclosing FilterExpr marked as a group.
                if (ex is FilterExpr && lasttk!=null && lasttk.TkName != "(")
                for (var p = ex;p!=null;p=p.Parent_)
                {
                        if ((p is FilterExpr) && (p as FilterExpr).IsGroup)
                        {
                            svr.Options.Add(new QToken { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
                            break;
                        }
                }

            }
            return svr;
        }

        /// <summary>
        /// The data-access members are abstract, and the query ones take the SortToken chain as
        /// queryptr.
        /// </summary>
        abstract public IEnumerable<UserProfile> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
        abstract public IEnumerable<UserProfile> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
        abstract public long RepoQueryItemCount(CallContext cntx, SortToken queryptr);


        abstract public long RepoConstraintQueryCount(CallContext cntx,UserProfileSetConstraints constraints, SortToken queryptr);

        abstract public ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx,UserProfileSetConstraints[] cnstSets, SortToken queryptr);
     
        abstract public IEnumerable<UserProfile> RepoConstraintQuery(CallContext cntx, UserProfileSetConstraints constraints, SortToken queryptr, int? maxcount = null);
        abstract public IEnumerable<UserProfile> RepoConstraintQueryAll(CallContext cntx, UserProfileSetConstraints constraints, SortToken queryptr, int? maxcount = null);
        abstract public UserProfilePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserProfile prevlast, int? maxblocks = null);
        abstract public IEnumerable<UserProfile> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserProfile prevlast);
        abstract public bool RepoDoesExist(CallContext cntx);

        abstract public UserProfileUpdateResult RepoAddOrUpdate(CallContext cntx,UserProfile entity);

        abstract public void RepoRemove(CallContext cntx,UserProfile entity);

        abstract public UserProfile RepoLookupByKey(CallContext cntx,long _ID);
        abstract public UserProfile RepoLoadEntityGraphRecurs(CallContext cntx,long _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

        abstract public List<UserProfile> RepoLookupByNature(CallContext cntx,string _PropName, string _ApplicationID, string _UserID);

        abstract public Tuple<byte[],bool> RepoLoadEntityBinaryValue(CallContext cntx,long _ID);
        abstract public Tuple<string,bool> RepoLoadEntityStringValue(CallContext cntx,long _ID);
        abstract public void RepoUpdateEntityBinaryValue(CallContext cntx,long _ID,byte[] data);
        abstract public void RepoUpdateEntityStringValue(CallContext cntx,long _ID,string data);
        abstract public Application_ LoadUpperApplication_Ref(CallContext cntx,UserProfile entity);
        abstract public UserProfileType LoadUpperUserProfileTypeRef(CallContext cntx,UserProfile entity);
        abstract public User LoadUpperUserRef(CallContext cntx,UserProfile entity);

        /// <summary>
        /// Providers of this set give the same identifier both as their own set type and as their
        /// parent set type.
        /// </summary>
        abstract public class QueryProviderBase : QueryGenerator
        {
            public override string SetTypeID => "UserProfileSetDS";
            public override string ParentSetTypeID => "UserProfileSetDS";
        }
        /// <summary>
        /// A provider with no parser: CreateParser returns null. Asked by name, it yields an empty
        /// string and reports success. Asked by node, it counts one step and hands the work to the
        /// provider of the node's CurrThenBy.
        /// </summary>
        public class CurrentTableQueryProvider : QueryGenerator
        {
            public override string SetTypeID => "UserProfileSetDS";
            public override string ParentSetTypeID => "UserProfileSetDS";
            public override IExpressionNode CreateParser()
            {
                return null;
            }
            SortToken[] _keys = null;
            public CurrentTableQueryProvider(SortToken[] keys):base()
            {
                _keys = keys;
            }

            public override QueryGenerator CreateCopy()
            {

                // The copy is built over the same keys array.
                return new CurrentTableQueryProvider(_keys) { p = this.p };
            }

            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {   
                suc = true;
                expr = true;
                steps++;
                return $"";
            }

            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps++;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx,item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
            }

            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps++;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy,Prefix, ref steps, ref term, out expr, out suc);
            }
        }
        abstract public partial class QueryProvider : QueryProviderBase
        {
            public abstract IEnumerable<UserProfile> GenQuery(CallContext cntx, UserProfile lastItem, out bool suc);
            protected string[] _keys = null;

            protected SortToken[] _skeys = null;
            protected System.Linq.Expressions.ParameterExpression curr_lambda_para = null;
            protected IExpressionNode LocalFilterExpr = null;
            public IExpressionNode CurrFilterExpr = null;
            public IExpressionNode BuildinFilterExpr = null;
            /// <summary>
            /// _currFilter is an expression tree, and _currFilter0 holds a delegate of the same
            /// shape.
            /// </summary>
            protected System.Linq.Expressions.Expression<Func<UserProfile, bool>> _currFilter=null;
            protected Func<UserProfile, bool> _currFilter0 = null;
            public string FilterExprCode = "";
		 

            public IEnumerable<UserProfile> Source { get; set; }
            public bool IsMainList { get { return true; } }
            public QueryProvider() : base() { }
            public override IExpressionNode CreateParser()
            {
                return new UserProfileFilter();
            }
            /// <summary>
            /// With a null lastItem, this returns null and leaves suc true and both predicates
            /// null. Otherwise it parses the text GetSeqFilterExpression builds for lastItem and
            /// Keys, and compiles it into a lambda over d. Entries in SeqFilters are lists laid out
            /// as [0] expression, [1] compiled delegate, [2] parameter, [3] parsed root.
            /// </summary>
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserProfile lastItem, string[] Keys, System.Linq.Expressions.ParameterExpression d, out System.Linq.Expressions.Expression<Func<UserProfile, bool>> pred, out Func<UserProfile, bool> pred0, out bool suc)
			{
                suc = true;
                pred = null;
                pred0 = null;
				IExpressionNode _filter = null;
                if (lastItem != null)
				{
					string filterexpr = GetSeqFilterExpression(cntx, lastItem, Keys,out suc);
                    if (!suc)
                        return null;
					// The cache tag joins the item ID with the text. ID 42 with text E gives
					// "42_(E)".
					string tag = lastItem.ID + "_(" + filterexpr + ")";
					ArrayList al = null;
					// The lookup and any rebuild of SeqFilters run under one lock. A cached entry
					// is reused only when it was built over this same parameter instance d,
					// because the lambda body is bound to d. Otherwise it is rebuilt, and an
					// existing entry is updated in place.
					lock (SeqFilters)
					if (!SeqFilters.TryGetValue(tag, out al) || ((al[2] as System.Linq.Expressions.ParameterExpression) != d))
					{
						
							IExpressionNode _f = this.CreateParser();
							IExpressionNode _nmexpr = this.ParseBlock(_f, filterexpr);
                            // Parsing must return the parser's own root. Otherwise suc is false
                            // and null is returned.
                            if (_nmexpr != null && _f == _nmexpr)
							{
								// lastItem enters the expression as a constant, so each compiled
								// predicate is tied to that item. This is why the tag carries its
								// ID.
								var ce = System.Linq.Expressions.Expression.Constant(lastItem);
								string strexpr;
								var body = _nmexpr.Output(d, ce, false, out strexpr);
								pred = Expression.Lambda<Func<UserProfile, bool>>(body, new ParameterExpression[] { d });
								pred0 = pred.Compile();
								
								if (al == null)
								{
									al = new ArrayList();
									al.Add(pred);
									al.Add(pred0);
                                    al.Add(d);
									al.Add(_f);
									// A new entry replaces everything in SeqFilters, so from here
									// the cache holds at most one entry.
									SeqFilters.Clear();
									SeqFilters.Add(tag, al);
								}
								else
								{
									al[0] = pred;
                                    al[1] = pred0;
                                    al[2] = d;										
                                    al[3] = _f;																				
								}
								
								_filter = _f;
							}
                            else
                                suc = false;
                    }
					else
					{
                        pred = al[0] as System.Linq.Expressions.Expression<Func<UserProfile, bool>>;
                        pred0 = al[1] as Func<UserProfile, bool>;
                        _filter = al[3] as IExpressionNode;
                    }			
                    return _filter;
				}
				return null;
			}
            /// <summary>
            /// Maps a property name of lastItem to expression text. Member paths read "lastItem." +
            /// Path + name; with Path "X.", ID gives lastItem.X.ID. Nullable properties that are
            /// null give "null" with expr false. The two time properties give a literal in the
            /// invariant yyyy-MM-dd HH:mm:ss.fff format followed by " Utc", also with expr false.
            /// An unknown name sets suc false and returns "".
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {			
                expr = true;
                suc = true;
                UserProfile lastItem = this.GetItem(item, false);
                switch (Name)
				{
                    case "ID":
						term = true;
						return "lastItem."+ Path +"ID";
                    case "PropName":
						term = true;
						return "lastItem."+ Path +"PropName";
                    case "BinaryValue":
						term = true;
						if (lastItem.BinaryValue==null)
						{
							expr = false;
							return "null";
						}						
						return "lastItem."+ Path +"BinaryValue";
                    case "LastAccessTime":
						 expr = false; 
						term = true;
						if (!lastItem.LastAccessTime.HasValue )
						{
							expr = false;
							return "null";
						}						
						return lastItem.LastAccessTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
                    case "LastUpdateTime":
						 expr = false; 
						term = true;
						if (!lastItem.LastUpdateTime.HasValue )
						{
							expr = false;
							return "null";
						}						
						return lastItem.LastUpdateTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
                    case "StringValue":
						term = true;
						if (lastItem.StringValue==null)
						{
							expr = false;
							return "null";
						}						
						return "lastItem."+ Path +"StringValue";
                    case "ValueMimeType":
						term = true;
						if (lastItem.ValueMimeType==null)
						{
							expr = false;
							return "null";
						}						
						return "lastItem."+ Path +"ValueMimeType";
                    case "ApplicationID":
						term = true;
						return "lastItem."+ Path +"ApplicationID";
                    case "TypeID":
						term = true;
						return "lastItem."+ Path +"TypeID";
                    case "UserID":
						term = true;
						if (lastItem.UserID==null)
						{
							expr = false;
							return "null";
						}						
						return "lastItem."+ Path +"UserID";
                    default:
						suc = false;
						return "";
				}
			}


            /// <summary>
            /// The node overload without a flag always asks for text with the "lastItem." prefix.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {

                return this.GetEntityProperty(cntx,item, Node, true, ref steps, ref term, out expr, out suc);
            }
            /// <summary>
            /// With Prefix false, plain properties return only Path + name, so that a caller can
            /// add "lastItem." once for a whole path. Reference keys need a CurrThenBy node;
            /// without one, suc is false and null is returned. Otherwise one step is counted and
            /// the child provider's Path is set to this Path plus the reference name, so its text
            /// names members through the reference.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {

                expr = true;

                suc = true;
                // When the previous node is an entity access, only the last segment of Path is
                // read from item.
                UserProfile lastItem = this.GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess );
                switch (Node.Name)
				{
                    case "ID":
						term = true;
				if (Prefix)
					return "lastItem."+ Path +"ID"; else return Path+"ID";
                    case "PropName":
						term = true;
				if (Prefix)
					return "lastItem."+ Path +"PropName"; else return Path+"PropName";
                    case "BinaryValue":
						term = true;
						if (lastItem.BinaryValue==null)
						{
							expr = false;
							return "null";
						}						
				if (Prefix)
					return "lastItem."+ Path +"BinaryValue"; else return Path+"BinaryValue";
                    case "LastAccessTime":
						 expr = false; 
						term = true;
						if (!lastItem.LastAccessTime.HasValue )
						{
							expr = false;
							return "null";
						}						
						return lastItem.LastAccessTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
                    case "LastUpdateTime":
						 expr = false; 
						term = true;
						if (!lastItem.LastUpdateTime.HasValue )
						{
							expr = false;
							return "null";
						}						
						return lastItem.LastUpdateTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
                    case "StringValue":
						term = true;
						if (lastItem.StringValue==null)
						{
							expr = false;
							return "null";
						}						
				if (Prefix)
					return "lastItem."+ Path +"StringValue"; else return Path+"StringValue";
                    case "ValueMimeType":
						term = true;
						if (lastItem.ValueMimeType==null)
						{
							expr = false;
							return "null";
						}						
				if (Prefix)
					return "lastItem."+ Path +"ValueMimeType"; else return Path+"ValueMimeType";
                    case "ApplicationID":
						term = true;
				if (Prefix)
					return "lastItem."+ Path +"ApplicationID"; else return Path+"ApplicationID";
                    case "TypeID":
						term = true;
				if (Prefix)
					return "lastItem."+ Path +"TypeID"; else return Path+"TypeID";
                    case "UserID":
						term = true;
						if (lastItem.UserID==null)
						{
							expr = false;
							return "null";
						}						
				if (Prefix)
					return "lastItem."+ Path +"UserID"; else return Path+"UserID";
                    case "Application_Ref":
                        if (Node.CurrThenBy == null)
                        {
                            suc = false;
                            return null;
                        }
                        ++steps;
                        string extpath2;

                        extpath2 = Node.CurrThenBy.Provider.Path;
                        Node.CurrThenBy.Provider.Path = this.Path + "Application_Ref.";
						UserProfile it2 = lastItem;
						// With a context, a reference that is not loaded is fetched through a
						// repository made from cntx.CurrentDBContext. It is stored on lastItem, so
						// later calls find it already loaded.
						if(cntx!=null && it2.Application_Ref == null)
						{
							MembershipPlusRepoBase repo = cntx.CurrentDBContext as MembershipPlusRepoBase;							
							UserProfileRepoBase rp = repo.CreateUserProfileRepo();
							it2.Application_Ref = rp.LoadUpperApplication_Ref(cntx,it2);								
						}
                        string strexpr02;
                        // The child is asked without a prefix. When its result is a member path
                        // (expr), "lastItem." is added. Literal values, such as times or "null",
                        // are returned unchanged.
                        if (Prefix)
                        {
                            string subexpr = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (expr)
                                strexpr02 = "lastItem." + subexpr;
                            else
                                strexpr02 = subexpr;
                        }
                        else
                            strexpr02 = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);

                        if (!suc)
                            return null;
                        return strexpr02;

                    case "UserProfileTypeRef":
                        if (Node.CurrThenBy == null)
                        {
                            suc = false;
                            return null;
                        }
                        ++steps;
                        string extpath3;

                        extpath3 = Node.CurrThenBy.Provider.Path;
                        Node.CurrThenBy.Provider.Path = this.Path + "UserProfileTypeRef.";
						UserProfile it3 = lastItem;
						if(cntx!=null && it3.UserProfileTypeRef == null)
						{
							MembershipPlusRepoBase repo = cntx.CurrentDBContext as MembershipPlusRepoBase;							
							UserProfileRepoBase rp = repo.CreateUserProfileRepo();
							it3.UserProfileTypeRef = rp.LoadUpperUserProfileTypeRef(cntx,it3);								
						}
                        string strexpr03;
                        if (Prefix)
                        {
                            string subexpr = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (expr)
                                strexpr03 = "lastItem." + subexpr;
                            else
                                strexpr03 = subexpr;
                        }
                        else
                            strexpr03 = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);

                        if (!suc)
                            return null;
                        return strexpr03;

                    case "UserRef":
                        if (Node.CurrThenBy == null)
                        {
                            suc = false;
                            return null;
                        }
                        ++steps;
                        string extpath4;

                        extpath4 = Node.CurrThenBy.Provider.Path;
                        Node.CurrThenBy.Provider.Path = this.Path + "UserRef.";
						UserProfile it4 = lastItem;
						// The user reference is fetched only when UserID is set. A profile with no
						// user therefore has no referenced user to sort by, and "null" is returned
						// with term and expr set to false.
						if(cntx!=null && it4.UserID!=null && it4.UserRef == null)
						{
							MembershipPlusRepoBase repo = cntx.CurrentDBContext as MembershipPlusRepoBase;							
							UserProfileRepoBase rp = repo.CreateUserProfileRepo();
							it4.UserRef = rp.LoadUpperUserRef(cntx,it4);								
						}
						if(it4.UserRef == null)
						{
							term = false;
							expr = false;
							return "null";
						}
                        string strexpr04;
                        if (Prefix)
                        {
                            string subexpr = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (expr)
                                strexpr04 = "lastItem." + subexpr;
                            else
                                strexpr04 = subexpr;
                        }
                        else
                            strexpr04 = Node.CurrThenBy.Provider.GetEntityProperty(cntx,lastItem, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);

                        if (!suc)
                            return null;
                        return strexpr04;
  
                    default:
						suc = false;
						return "";
				}
			}
			/// <summary>
			/// A blank Path returns item itself. Otherwise Path "A.B." splits into A and B.
			/// last=false reads A and then B from it by reflection, while last=true reads only B
			/// from item. A result that is not a UserProfile comes back as null.
			/// </summary>
			protected UserProfile GetItem(object item, bool last)
			{

				if (this.Path.Trim() == "")
					return (item as UserProfile);
                string[] props = this.Path.TrimEnd('.').Split('.');
                object subitem = item;
                if (last)
                {
                    var p = subitem.GetType().GetProperty(props[props.Length - 1]);
                    subitem = p.GetValue(subitem, null);
                }
                else
                {
                    for (var i = 0; i < props.Length; i++)
                    {
                        var p = subitem.GetType().GetProperty(props[i]);
                        subitem = p.GetValue(subitem, null);
                    }
                }
                return subitem as UserProfile;
			}

           /// <summary>
           /// The single-argument form passes false as InitQuery's second argument.
           /// </summary>
           public void InitQuery(IExpressionNode pexpr)
            {
                InitQuery(pexpr, false);
            }
        }

    }
    

}
