using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Globalization;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    #region UsersInRoleRepos
	    
    /// <summary>
    /// Base for the concrete UsersInRole repository. The abstract members are the storage
    /// operations a subclass must supply. The static members and nested types supply sorting,
    /// filtering and paging logic, which reaches storage only through the LoadUpper* calls made
    /// while a navigation is resolved lazily.
    /// </summary>
    public abstract class UsersInRoleRepoBase : IJointSet
    {
        
        public abstract string NextJoin(string membname, string psetid);
        
        /// <summary>
        /// Storage operations are abstract. A row is identified by the pair RoleID and UserID, the
        /// same pair GetRepoQuery uses as its default ordering.
        /// </summary>
        public abstract bool RepoDoesExist(CallContext cntx);

        public abstract UsersInRoleUpdateResult RepoAddOrUpdate(CallContext cntx, UsersInRole entity);

        public abstract void RepoRemove(CallContext cntx, UsersInRole entity);

        /// <summary>
        /// Looks up a single row by its composite key, RoleID first and UserID second, the same
        /// order in which GetSortOptions builds the two key tokens.
        /// </summary>
        public abstract UsersInRole RepoLookupByKey(CallContext cntx, int _RoleID, string _UserID);

        /// <summary>
        /// Loads an entity together with related sets. excludedSets names sets to skip and
        /// futherDrillSets lists relations to follow further; the recursion is left to the
        /// implementing repository.
        /// </summary>
        public abstract UsersInRole RepoLoadEntityGraphRecurs(CallContext cntx, int _RoleID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

        public abstract System.Collections.Generic.List<UsersInRole> RepoLookupByNature(CallContext cntx, int _RoleID, string _UserID);
        
        /// <summary>
        /// These three return the Role, the User for UserID and the User for AdminID that an entity
        /// refers to. GetEntityProperty calls them through a repository created from the call
        /// context when the matching navigation property on the entity is still null, and stores
        /// the result back on the entity.
        /// </summary>
        public abstract Role LoadUpperRoleRef(CallContext cntx, UsersInRole entity);
        
        public abstract User LoadUpperUser_UserID(CallContext cntx, UsersInRole entity);
        
        public abstract User LoadUpperUser_AdminID(CallContext cntx, UsersInRole entity);

        /// <summary>
        /// Counting and querying take a SortToken, such as the lead token returned by GetRepoQuery,
        /// whose provider carries the ordering and any initialised filter.
        /// </summary>
        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

        /// <summary>
        /// maxcount is optional and defaults to null. The plain and All variants of each query are
        /// both left to the implementing repository.
        /// </summary>
        public abstract System.Collections.Generic.IEnumerable<UsersInRole> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);

        public abstract System.Collections.Generic.IEnumerable<UsersInRole> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);

        public abstract long RepoConstraintQueryCount(CallContext cntx, UsersInRoleSetConstraints constraints, SortToken queryptr);

        public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UsersInRoleSetConstraints[] cnstSets, SortToken queryptr);

        public abstract System.Collections.Generic.IEnumerable<UsersInRole> RepoConstraintQuery(CallContext cntx, UsersInRoleSetConstraints constraints, SortToken queryptr, int? maxcount = null);

        public abstract System.Collections.Generic.IEnumerable<UsersInRole> RepoConstraintQueryAll(CallContext cntx, UsersInRoleSetConstraints constraints, SortToken queryptr, int? maxcount = null);

        public abstract UsersInRolePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UsersInRole prevlast, int? maxblocks = null);

        public abstract System.Collections.Generic.IEnumerable<UsersInRole> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UsersInRole prevlast);
  
        /// <summary>
        /// Database context for the repository. Only this setter assigns it and the field starts
        /// null, so it has to be set before any subclass code that reads it runs.
        /// </summary>
        public MembershipPlusRepoBase RDBContext
        {
            get { return this._rdbContext; }
            set { this._rdbContext = value; }
        }

        private MembershipPlusRepoBase _rdbContext = null;

        /// <summary>
        /// Turns a query expression and a set description into a sort chain that is ready to run.
        /// The order tokens are resolved into linked SortTokens. The filter tokens and the set's
        /// own SetFilter are parsed by the lead token's provider and compiled by InitQuery. The
        /// lead (first) token of the chain is returned, not the last one, and its provider is the
        /// one that holds the filter.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr, UsersInRoleSet set)
        {
            // A missing expression means the default order, RoleID then UserID, each in its
            // default direction, and no user filter.
            if(qexpr == null)
            {
                qexpr = new QueryExpresion();
                qexpr.OrderTks = new List<QToken>();
                qexpr.OrderTks.Add(new QToken{ TkName = "RoleID" });
                qexpr.OrderTks.Add(new QToken{ TkName = "UserID" });
            }
            
            SortToken first;

            // BuildSorter removes comma tokens from qexpr.OrderTks in place, so the caller's list
            // is changed. The lead token comes back through first, and the returned last token is
            // not used here.
            BuildSorter(qexpr.OrderTks, out first);
            // first stays null when no order tokens remain after the commas are removed, and the
            // default RoleID, UserID chain is built instead. An unknown name never reaches this
            // check, because BuildSorter throws for it.
            if(first == null)
                BuildSorter(new List<QToken> { new QToken{ TkName = "RoleID" }, new QToken{ TkName = "UserID" } }, out first);

            // A fresh filter root. The parse below is accepted only if ParseBlock returns this
            // same instance.
            IExpressionNode eext = new UsersInRoleFilter();
            
            string filter_ = "";
            
            // Filter tokens are joined with single spaces, so the tokens a, b and c become the
            // text 'a b c'.
            if(qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
            {
                foreach(QToken atk in qexpr.FilterTks)
                    filter_ += (filter_ == "" ? "" : " ") + atk.TkName;
            }

            // The set's own filter is ANDed with the user's filter. User text U and set filter S
            // give '( U ) && ( S )'. S is used as it is when there are no user tokens.
            if(!string.IsNullOrEmpty(set.SetFilter))
            {
                if(string.IsNullOrEmpty(filter_))
                    filter_ = set.SetFilter;
                else
                    filter_ = "( " + filter_ + " ) && ( " + set.SetFilter + " )";
            }
                
            // When there is no filter text at all, InitQuery is not called and the provider's
            // filter state stays as it was.
            if(filter_ != "")
            {
                // The lead token's provider parses the text into eext. Any other return value,
                // null included, means the text did not parse as a whole, and an exception is
                // thrown before InitQuery can compile and cache a predicate on that provider.
                IExpressionNode pret = first.Provider.ParseBlock(eext, filter_);

                if(pret != eext)
                    throw new Exception("filter expression error");

                (first.Provider as QueryProvider).InitQuery(eext);
            }

            // The head of the chain. Its provider holds the filter when there was filter text.
            return first;
        }
        
        /// <summary>
        /// Builds a new set of top-level sort choices on each call, with new tokens and new nodes,
        /// so a caller may set directions and flags on them without touching anyone else's. Nine
        /// choices are returned: the six columns and the three navigations to Role and User. Each
        /// token also gets a distinct number from 0 to 10; the two numbers not shown among the
        /// options belong to the key-only tokens.
        /// </summary>
        public static List<SortToken> GetSortOptions(bool BackTracking = false)
        {
            List<SortToken> options = new List<SortToken>();
            // skeys collects the tokens for the two key columns. They are given later to the
            // navigation providers, so that an order through a related entity is still broken by
            // RoleID and UserID.
            List<SortToken> skeys = new List<SortToken>();
            
            SortToken skey_RoleID;
            SortToken opt_RoleID;
            
            // The RoleID sort needs only UserID as a tie-breaker, because together the two columns
            // form the row key. Its provider is built twice, once as a key token and once as an
            // offered option, and the option token goes into both lists.
            skey_RoleID = new SortToken(new QueryFromRoleID(new string[]{ "UserID" }), new RoleIDSort(false, false, false), 0);
            skeys.Add(skey_RoleID);
            opt_RoleID = new SortToken(new QueryFromRoleID(new string[]{ "UserID" }), new RoleIDSort(false, false, false), 1);
            options.Add(opt_RoleID);
            skeys.Add(opt_RoleID);
            
            SortToken skey_UserID;
            SortToken opt_UserID;
            
            // UserID mirrors RoleID: its only tie-breaker is RoleID.
            skey_UserID = new SortToken(new QueryFromUserID(new string[]{ "RoleID" }), new UserIDSort(false, false, false), 2);
            skeys.Add(skey_UserID);
            opt_UserID = new SortToken(new QueryFromUserID(new string[]{ "RoleID" }), new UserIDSort(false, false, false), 3);
            options.Add(opt_UserID);
            skeys.Add(opt_UserID);
            
            SortToken opt_AssignDate;
            
            // Non-key columns get both key columns as tie-breakers, because many rows can share
            // one AssignDate value and the order would otherwise not be fixed.
            opt_AssignDate = new SortToken(new QueryFromAssignDate(new string[]{ "RoleID", "UserID" }), new AssignDateSort(false, false, false), 4);
            options.Add(opt_AssignDate);
            
            SortToken opt_SubPriority;
            
            opt_SubPriority = new SortToken(new QueryFromSubPriority(new string[]{ "RoleID", "UserID" }), new SubPrioritySort(false, false, false), 5);
            options.Add(opt_SubPriority);
            
            SortToken opt_LastModified;
            
            // LastModified is flagged nullable and null-wrapped, which matches the nullable
            // DateTime key used in LastModifiedSort. AdminID below is flagged nullable only.
            opt_LastModified = new SortToken(new QueryFromLastModified(new string[]{ "RoleID", "UserID" }), new LastModifiedSort(true, true, false), 6);
            options.Add(opt_LastModified);
            
            SortToken opt_AdminID;
            
            opt_AdminID = new SortToken(new QueryFromAdminID(new string[]{ "RoleID", "UserID" }), new AdminIDSort(true, false, false), 7);
            options.Add(opt_AdminID);
            
            
            SortToken opt_RoleRef;
            SortToken opt_User_UserID;
            SortToken opt_User_AdminID;
            
            // The navigation options receive the key tokens themselves rather than key names,
            // because their GenQuery appends those tokens' nodes directly after ordering by the
            // related entity.
            opt_RoleRef = new SortToken(new QueryFromRoleRef(skeys.ToArray()), new RoleRefSort(false, false, false), 8);
            options.Add(opt_RoleRef);

            opt_User_UserID = new SortToken(new QueryFromUser_UserID(skeys.ToArray()), new User_UserIDSort(false, false, false), 9);
            options.Add(opt_User_UserID);

            // User_AdminID is flagged nullable, in line with GetEntityProperty, which treats a
            // null AdminID as having no related User.
            opt_User_AdminID = new SortToken(new QueryFromUser_AdminID(skeys.ToArray()), new User_AdminIDSort(true, false, false), 10);
            options.Add(opt_User_AdminID);

            return options;
        }
        
        /// <summary>
        /// Removes every ',' token, with surrounding spaces ignored, from the list in place. The
        /// loop runs once for each original element. Each pass either deletes at kj, which moves
        /// the next element into kj, or advances kj, so each element is checked exactly once. For
        /// example RoleID , UserID , desc becomes RoleID UserID desc.
        /// </summary>
        static void trimOrderExpr(List<QToken> l)
        {
            int len = l.Count;
            int kj = 0;

            for(int ki=0; ki < len; ki++)
            {
                if(l[kj].TkName.Trim() == ",")
                    l.RemoveAt(kj);
                else
                    kj++;                        
            }
        }
        
        /// <summary>
        /// Convenience wrapper that drops the direction flag. It returns the last token reached and
        /// passes the first through lead.
        /// </summary>
        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
        	bool IsDir;
            return _buildSorter(sorters, out IsDir, out lead);
        }

        /// <summary>
        /// Walks the order tokens from left to right. The first must name a top-level option. Each
        /// later token is either asc or desc, in any case, which sets the current token's
        /// direction, or a name looked up among the current token's ThenBys. lead receives the
        /// first token, the return value is the last token reached, and IsDir tells whether the
        /// final token was a direction. Unknown names throw 'sort syntax error'; an empty list
        /// returns null with lead null.
        /// </summary>
        public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
        	SortToken current;
        	List<SortToken> opts;
        	
        	lead = null; 
        	current = null;
            trimOrderExpr(sorters);
            int i = 0;
            
            IsDir = false;
            while(i < sorters.Count)
            {
                if(i == 0)
                {
                    // The options are rebuilt on each call, so two sorters never share token
                    // state.
                    opts = GetSortOptions();

                    // SingleOrDefault would also throw if two options shared a name, so option
                    // names must stay unique.
                    current = opts.Where(d=>d.Name == sorters[i].TkName).SingleOrDefault();

                    if(current == null)
                        throw new Exception("sort syntax error");
                    
                    lead = current;
                }
                else
                {
                    // Trace for RoleID desc UserID: the first pass selects RoleID and makes it the
                    // lead. 'desc' sets RoleID's direction to Directions[1] and sets IsDir to
                    // true. UserID is then taken from RoleID's ThenBys and IsDir goes back to
                    // false, so the UserID token is returned.
                    if(sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                    {
                        current.CurrDir = sorters[i].TkName.ToLower() == "asc" ? current.Directions[0] : current.Directions[1];
                        IsDir = true;
                    }
                    else
                    {
                        current = current.ThenBys.Where(d=>d.Name == sorters[i].TkName).SingleOrDefault();

                        if(current == null)
                            throw new Exception("sort syntax error");

                        IsDir = false;
                    }
                }

                i++;
            }

            // Only the final token is flagged as selected; the flags on earlier tokens are left as
            // they were.
            if(current != null)
                current.IsNodeSelected = true;

            return current;
        }

        /// <summary>
        /// Offers the tokens that may follow a partial sort expression, for an editor that builds
        /// the expression one token at a time. After nothing, after a direction, or after a
        /// navigation, the candidates are option names. After a plain column name, only asc and
        /// desc are offered.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken skey, last;
            bool IsDir;
            
            // skey is the last token reached. last, despite its name, receives the lead token
            // through the out parameter. Invalid input throws from _buildSorter.
            skey = UsersInRoleRepoBase._buildSorter(sorters, out IsDir, out last);

            bool CanBeClosed = false;
            IEnumerable<SortToken> choices;

            // With no tokens yet, all top-level options are candidates. Otherwise the candidates
            // are the last token's ThenBys, and the local CanBeClosed only records whether that
            // token is a navigation.
            if(skey == null)
                choices = UsersInRoleRepoBase.GetSortOptions(); 
            else
            {
                choices = skey.ThenBys;
                CanBeClosed = skey.IsEntityAccess;
            }

            List<QToken> toks = new List<QToken>();
            TokenOptions opts = new TokenOptions();
            
            opts.Hint = "";
            opts.CanBeClosed = false;
            opts.Options = new List<QToken>();
            QToken option;
            
            if(skey == null || IsDir || skey.IsEntityAccess)
            {
                foreach(SortToken atk in choices)
                {	
		            // After a navigation, CurrTableSortBase entries are skipped, so the list shows
		            // only members of the related entity.
		            if(CanBeClosed && atk.Node is CurrTableSortBase)
		                continue;
		                
                    option = new QToken();
                    option.TkName = atk.Name;

                    // A CurrTableSortBase entry is shown as 'this' instead of its own label.
                    if(atk.Node is CurrTableSortBase)
                        option.DisplayAs = "this";
                    else
                        option.DisplayAs = atk.DisplayLabel;

                    option.IsEntityAccess = atk.IsEntityAccess;

                    opts.Options.Add(option);
                }

                // When there is any token, the current sort text comes from the lead token and the
                // expression is marked as closable, whatever the local CanBeClosed was.
                if(last != null)
                {
                    opts.CurrentExpr = last.SortExprCode;
                    opts.CanBeClosed = true;
                }
            }
            else
            {
                // A bare column still needs a direction, so the only choices are asc and desc,
                // with localised labels and flagged IsExternal.
                option = new QToken();
                option.TkName = "asc";
                option.DisplayAs = StringResources.Ascending;
                option.IsExternal = true;
                opts.Options.Add(option);

                option = new QToken();
                option.TkName = "desc";
                option.DisplayAs = StringResources.Descending;
                option.IsExternal = true;
                opts.Options.Add(option);
            }

            return opts;
        }
        
        /// <summary>
        /// Completes a filter one token at a time. The existing filter tokens are parsed by the
        /// provider of the sort chain's lead token. MatchOps then lists the tokens that may follow
        /// the partial text tkstr, together with a hint. At least one order token is needed,
        /// because the parser comes from that token's provider. 'syntax error' is thrown when the
        /// text cannot continue.
        /// </summary>
        public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {
            SortToken skey;
            
            // Called only for its out value. It also strips the commas from qexpr.OrderTks.
            UsersInRoleRepoBase.BuildSorter(qexpr.OrderTks, out skey);
            
            IExpressionNode eext = new UsersInRoleFilter();
            
            string filter_ = "";
            QToken last = null;

            // last keeps the final filter token. It decides below whether a closing parenthesis
            // may be offered.
            foreach(QToken atk in qexpr.FilterTks)
            {
                filter_ += (filter_ == "" ? "" : " ") + atk.TkName;
                last = atk;
            }

            IExpressionNode filter = skey.Provider.ParseBlock(eext, filter_);
            
            List<TextToken> tokens;
            string hint;

            // Leading spaces in tkstr are dropped before matching. A null parse result counts as a
            // syntax error, the same as a failed match.
            if(filter == null || !filter.MatchOps(0, tkstr.TrimStart(), out tokens, out hint))
                throw new Exception("syntax error");

            TokenOptions opts = new TokenOptions();
            
            opts.Hint = hint;
            
            // The filter can be closed only when the whole text parsed back to the root node and
            // that root reports its expression as complete.
            opts.CanBeClosed = filter == eext && (filter is FilterExpr && (filter as FilterExpr).IsCompleted);

            // For a closable filter with at least one token, the predicate is rebuilt with refresh
            // set, which bypasses and replaces any cache entry, so FilterExprCode describes
            // exactly this text.
            if(opts.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                var prov = skey.Provider as QueryProvider;
                prov.InitQuery(filter, true);
                
                opts.CurrentExpr = prov.FilterExprCode;
            }

            opts.Options = new List<QToken>();

            // Each candidate keeps its token kind as text, and its display text is the same as its
            // name.
            foreach(TextToken atk in tokens)
            {	
                QToken tk = new QToken();
                
                tk.TkType = atk.TokenType.ToString();
                tk.TkName = atk.Token_;
                tk.DisplayAs = atk.Token_;
                
                opts.Options.Add(tk);
            }
            
            // No candidates means a free value is expected. QuoteVal asks for quoting when the
            // hint is the string-value hint.
            if(opts.Options.Count == 0)
            {
                opts.QuoteVal = hint == StringResources.StrValHint;
            }
            else
            {
                // After any token other than '(', a ')' is added once if the parsed node or any
                // ancestor reached through Parent_ is a group. The walk stops at the first group
                // found.
                if(filter is FilterExpr && last != null && last.TkName != "(")
                {
                    for(IExpressionNode intern = filter; intern != null; intern = intern.Parent_)
                    {
                        if(intern is FilterExpr && (intern as FilterExpr).IsGroup)
                        {
                            opts.Options.Add(new QToken {TkType=TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")"});
                            break;
                        }
                    }
                }
            }

            return opts;
        }

        /// <summary>
        /// Binds a provider to the UsersInRole set: both the set id and the parent set id are
        /// UsersInRoleSetDS. The navigation providers further down override SetTypeID with the set
        /// they step into.
        /// </summary>
        public abstract class QueryProviderBase : QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "UsersInRoleSetDS"; }
            }

            public override string ParentSetTypeID
            {
                get { return "UsersInRoleSetDS"; }
            }
        }

        /// <summary>
        /// Provider for a token that stands for the current table itself. It has no filter parser.
        /// It answers a property request by name with empty text, and a request by node by passing
        /// it to the provider of the next token in the chain, adding one to steps on the way.
        /// </summary>
        public class CurrentTableQueryProvider : QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "UsersInRoleSetDS"; }
            }

            public override string ParentSetTypeID
            {
                get { return "UsersInRoleSetDS"; }
            }

            public override IExpressionNode CreateParser()
            {
                return null;
            }

            private SortToken[] _keys = null;

            /// <summary>
            /// keys is stored only so that CreateCopy can pass it on.
            /// </summary>
            public CurrentTableQueryProvider(SortToken[] keys)
            {
                _keys = keys;
            }

            public override QueryGenerator CreateCopy()
            {
                CurrentTableQueryProvider theCopy = new CurrentTableQueryProvider(_keys);
                // The lambda parameter p is copied, so the copy builds expressions over the same
                // parameter instance.
                theCopy.p = this.p;
                return theCopy;
            }

            /// <summary>
            /// By name there is nothing to read from the current table: the request succeeds,
            /// counts as an expression, adds one step and returns empty text.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                suc = true;
                expr = true;
                steps++;
                return "";
            }

            /// <summary>
            /// Counts this hop and lets the next token's provider produce the text, so the chain
            /// must have a CurrThenBy at this point.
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
        /// Shared base of the UsersInRole providers. It holds the filter state of one provider
        /// instance, the compiled-predicate caches shared by all instances, the paging predicate
        /// built from the previous page's last item, the property text used to build that
        /// predicate, and the SQL form of sorting, paging and filtering.
        /// </summary>
        public abstract class QueryProvider : QueryProviderBase
        {
            /// <summary>
            /// Each subclass returns its ordered and filtered sequence after lastItem, or null with
            /// suc false when a sort or predicate step fails.
            /// </summary>
            public abstract System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc);

            /// <summary>
            /// _keys names the key columns appended as tie-breakers. Column providers set it in
            /// their constructors; navigation providers set _skeys, and RepoSqlQuery derives the
            /// names from it.
            /// </summary>
            protected string[] _keys = null;
            protected SortToken[] _skeys = null;
            /// <summary>
            /// A lambda parameter kept for the life of the provider, so that repeated calls build
            /// paging predicates over one parameter instance when no filter supplies one.
            /// </summary>
            protected System.Linq.Expressions.ParameterExpression curr_lambda_para = null;
            /// <summary>
            /// LocalFilterExpr and CurrFilterExpr both receive the node given to InitQuery;
            /// CurrFilterExpr is the one RepoSqlQuery writes as SQL.
            /// </summary>
            protected IExpressionNode LocalFilterExpr = null;
            public IExpressionNode CurrFilterExpr = null;
            public IExpressionNode BuildinFilterExpr = null;
            /// <summary>
            /// _currFilter is the expression form, used on IQueryable sources, and _currFilter0 is
            /// its compiled form, used on in-memory sources. Both are null when there is neither a
            /// filter nor a built-in filter.
            /// </summary>
            protected System.Linq.Expressions.Expression<Func<UsersInRole, bool>> _currFilter = null;
            protected Func<UsersInRole, bool> _currFilter0 = null;
            /// <summary>
            /// Text produced while the filter is rendered. It is cached with the predicate and
            /// restored on a cache hit.
            /// </summary>
            public string FilterExprCode = "";

            public QueryProvider()
            {
            }

            /// <summary>
            /// The rows to query. When it is an IQueryable, orderings and predicates are passed as
            /// expression trees; otherwise compiled delegates are used.
            /// </summary>
            public System.Collections.Generic.IEnumerable<UsersInRole> Source
            {
                get;
                set;
            }

            public bool IsMainList
            {
                get { return true; }
            }

            /// <summary>
            /// The parser used both for filter text and for the paging condition text.
            /// </summary>
            public override IExpressionNode CreateParser()
            {
                return new UsersInRoleFilter();
            }

            /// <summary>
            /// Builds the paging condition 'comes after lastItem' in the current order. The
            /// condition text comes from GetSeqFilterExpression for the given key names, is parsed
            /// with a fresh parser, and becomes a lambda over parameter d with lastItem embedded as
            /// a constant. The parsed node is returned for RepoSqlQuery to write as SQL, and the
            /// expression and its compiled delegate are passed out. No lastItem means the first
            /// page: the result is null and suc stays true.
            /// </summary>
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UsersInRole lastItem, string[] Keys, System.Linq.Expressions.ParameterExpression d, out System.Linq.Expressions.Expression<Func<UsersInRole, bool>> pred, out Func<UsersInRole, bool> pred0, out bool suc)
            {
                suc = true;
                pred = null;
                pred0 = null;
                IExpressionNode seqnode = null;

                if(lastItem == null)
                    return null;

                // If this fails, or if the parse does not return the parser itself, the call ends
                // with null and suc false.
                string seqexpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);

                if(!suc)
                    return null;

                // The cache key ties the condition to one row and one text: RoleID 5, UserID u1
                // and text T give '5_u1_(T)'.
                string key = lastItem.RoleID + "_" + lastItem.UserID + "_(" + seqexpr + ")";
                System.Collections.ArrayList cached = null;

                // The lock covers the whole if/else that follows. A hit also needs the cached
                // parameter to be the same d that was passed in, because the cached body refers to
                // that parameter and is later ANDed with a filter body built over the caller's
                // parameter.
                lock(SeqFilters)
                if(!SeqFilters.TryGetValue(key, out cached) || (cached[2] as System.Linq.Expressions.ParameterExpression) != d)
                {
                    IExpressionNode parser = CreateParser();
                    IExpressionNode node = ParseBlock(parser, seqexpr);

                    if(node != null && parser == node)
                    {
                        // lastItem enters the expression as a constant, so the compiled predicate
                        // belongs to this one row.
                        System.Linq.Expressions.ConstantExpression itemexpr = System.Linq.Expressions.Expression.Constant(lastItem);
                        string code;
                        System.Linq.Expressions.Expression body = node.Output(d, itemexpr, false, out code);

                        pred = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(body, d);
                        pred0 = pred.Compile();

                        // A new entry replaces everything in the dictionary, so at most one paging
                        // condition is cached at a time.
                        if(cached == null)
                        {
                            cached = new System.Collections.ArrayList();
                            cached.Add(pred);
                            cached.Add(pred0);
                            cached.Add(d);
                            cached.Add(parser);
                            // The dictionary is static and shared by all callers, so it is only
                            // read and changed while its lock is held.
                            SeqFilters.Clear();
                            SeqFilters.Add(key, cached);
                        }
                        else
                        {
                            // Same key but a different parameter: the entry is rebuilt in place
                            // around the new parameter.
                            cached[0] = pred;
                            cached[1] = pred0;
                            cached[2] = d;
                            cached[3] = parser;
                        }

                        seqnode = parser;
                    }
                    else
                        suc = false;
                }
                else
                {
                    // Cache hit: the entry holds the expression, the compiled delegate, the
                    // parameter and the parser node, in that order.
                    pred = cached[0] as System.Linq.Expressions.Expression<Func<UsersInRole, bool>>;
                    pred0 = cached[1] as Func<UsersInRole, bool>;
                    seqnode = cached[3] as IExpressionNode;
                }

                return seqnode;
            }

            /// <summary>
            /// Supplies the text for a named column when the paging condition is built. Key and
            /// integer columns come back as a reference, 'lastItem.' plus Path plus the name, with
            /// expr true. Date columns come back as a literal in invariant 'yyyy-MM-dd
            /// HH:mm:ss.fff' form followed by ' Utc', with expr false. A null LastModified or
            /// AdminID gives the literal 'null'. Every known column sets term; an unknown name
            /// clears suc and returns empty text.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;
                // The entity is found by following Path from item; it is only read in the literal
                // cases.
                UsersInRole entity = GetItem(item, false);

                switch(Name)
                {
                    case "RoleID":
                        term = true;
                        return "lastItem." + Path + "RoleID";
                    case "UserID":
                        term = true;
                        return "lastItem." + Path + "UserID";
                    case "AssignDate":
                        expr = false;
                        term = true;
                        // Dates are written out as text rather than referenced, to the
                        // millisecond; anything finer than a millisecond is not in the text.
                        return entity.AssignDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
                    case "SubPriority":
                        term = true;
                        return "lastItem." + Path + "SubPriority";
                    case "LastModified":
                        expr = false;
                        term = true;
                        if(!entity.LastModified.HasValue)
                            return "null";
                        return entity.LastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
                    case "AdminID":
                        term = true;
                        // A null AdminID becomes a literal null rather than a reference, since a
                        // reference would compare against a missing value.
                        if(entity.AdminID == null)
                        {
                            expr = false;
                            return "null";
                        }
                        return "lastItem." + Path + "AdminID";
                    default:
                        suc = false;
                        return "";
                }
            }

            /// <summary>
            /// Same as the next overload with Prefix set, so references start with 'lastItem.'.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
            }

            /// <summary>
            /// Node-driven version, used when a sort chain runs through navigations. Prefix true
            /// puts 'lastItem.' in front of references. Prefix false returns Path plus the name
            /// alone, so an outer navigation case can add the prefix once. When the previous token
            /// was a navigation, only the last Path segment is read from item, because the caller
            /// passes in the parent object.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;
                UsersInRole entity = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
                string val;

                switch(Node.Name)
                {
                    case "RoleID":
                        term = true;
                        return Prefix ? "lastItem." + Path + "RoleID" : Path + "RoleID";
                    case "UserID":
                        term = true;
                        return Prefix ? "lastItem." + Path + "UserID" : Path + "UserID";
                    case "AssignDate":
                        expr = false;
                        term = true;
                        return entity.AssignDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
                    case "SubPriority":
                        term = true;
                        return Prefix ? "lastItem." + Path + "SubPriority" : Path + "SubPriority";
                    case "LastModified":
                        expr = false;
                        term = true;
                        if(!entity.LastModified.HasValue)
                            return "null";
                        return entity.LastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " Utc";
                    case "AdminID":
                        term = true;
                        if(entity.AdminID == null)
                        {
                            expr = false;
                            return "null";
                        }
                        return Prefix ? "lastItem." + Path + "AdminID" : Path + "AdminID";
                    // A navigation without a chosen member of the related entity has nothing to
                    // compare, so suc is cleared and null is returned.
                    case "RoleRef":
                        if(Node.CurrThenBy == null)
                        {
                            suc = false;
                            return null;
                        }
                        steps++;
                        // The child provider's Path is extended by 'RoleRef.', so its text is
                        // relative to the UsersInRole row; with an empty Path it starts with
                        // 'RoleRef.'.
                        Node.CurrThenBy.Provider.Path = Path + "RoleRef.";
                        // A null RoleRef is loaded once through a repository created from the call
                        // context and stored on the entity, so later calls reuse it. Without a
                        // context the property is read as it is.
                        if(cntx != null && entity.RoleRef == null)
                        {
                            UsersInRoleRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersInRoleRepo();
                            entity.RoleRef = repo.LoadUpperRoleRef(cntx, entity);
                        }
                        // The child is asked without the prefix. A child reference such as
                        // 'RoleRef.X' with Prefix true becomes 'lastItem.RoleRef.X', while a
                        // literal comes back unchanged.
                        val = Node.CurrThenBy.Provider.GetEntityProperty(cntx, entity, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                        if(Prefix && expr)
                            val = "lastItem." + val;
                        return suc ? val : null;
                    case "User_UserID":
                        if(Node.CurrThenBy == null)
                        {
                            suc = false;
                            return null;
                        }
                        steps++;
                        // Same pattern for the User referenced by UserID, with 'User_UserID.'
                        // added to Path.
                        Node.CurrThenBy.Provider.Path = Path + "User_UserID.";
                        if(cntx != null && entity.User_UserID == null)
                        {
                            UsersInRoleRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersInRoleRepo();
                            entity.User_UserID = repo.LoadUpperUser_UserID(cntx, entity);
                        }
                        val = Node.CurrThenBy.Provider.GetEntityProperty(cntx, entity, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                        if(Prefix && expr)
                            val = "lastItem." + val;
                        return suc ? val : null;
                    case "User_AdminID":
                        if(Node.CurrThenBy == null)
                        {
                            suc = false;
                            return null;
                        }
                        steps++;
                        Node.CurrThenBy.Provider.Path = Path + "User_AdminID.";
                        // The User for AdminID is loaded only when AdminID is set, because a null
                        // AdminID has no related User.
                        if(cntx != null && entity.AdminID != null && entity.User_AdminID == null)
                        {
                            UsersInRoleRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersInRoleRepo();
                            entity.User_AdminID = repo.LoadUpperUser_AdminID(cntx, entity);
                        }
                        // Still no User: the literal null is returned with term and expr cleared,
                        // and the child provider is not asked.
                        if(entity.User_AdminID == null)
                        {
                            term = false;
                            expr = false;
                            return "null";
                        }
                        val = Node.CurrThenBy.Provider.GetEntityProperty(cntx, entity, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                        if(Prefix && expr)
                            val = "lastItem." + val;
                        return suc ? val : null;
                    default:
                        suc = false;
                        return "";
                }
            }

            /// <summary>
            /// Finds the UsersInRole that Path points to by reading public properties through
            /// reflection. An empty or blank Path means item itself. Otherwise the trailing dot is
            /// removed and the path is split, so 'A.B.' gives A and B. With last set, only B is
            /// read from item; otherwise A and then B are followed in turn. The result is null when
            /// the object reached is not a UsersInRole.
            /// </summary>
            protected UsersInRole GetItem(object item, bool last)
            {
                if(Path.Trim() == "")
                    return item as UsersInRole;

                string[] segs = Path.TrimEnd('.').Split('.');
                object obj = item;
                System.Reflection.PropertyInfo pi;

                if(last)
                {
                    pi = obj.GetType().GetProperty(segs[segs.Length - 1]);
                    obj = pi.GetValue(obj, null);
                }
                else
                {
                    for(int i = 0; i < segs.Length; i++)
                    {
                        pi = obj.GetType().GetProperty(segs[i]);
                        obj = pi.GetValue(obj, null);
                    }
                }

                return obj as UsersInRole;
            }

            /// <summary>
            /// Uses the cached entry when one exists for this node.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr)
            {
                InitQuery(pexpr, false);
            }

            /// <summary>
            /// Compiles a filter node into _currFilter and _currFilter0, merging in the built-in
            /// filter, and caches the result in Predicates keyed by the node, so a later call with
            /// the same node reuses the compiled lambda. refresh forces a rebuild and overwrites
            /// the entry. A null node is stored under _nullExprKey, because a Dictionary key cannot
            /// be null.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr, bool refresh)
            {
                LocalFilterExpr = pexpr;
                System.Collections.ArrayList cached;
                IExpressionNode key = pexpr != null ? pexpr : _nullExprKey;

                lock(Predicates)
                if(refresh || !Predicates.TryGetValue(key, out cached))
                {
                    cached = new System.Collections.ArrayList();
                    System.Linq.Expressions.Expression<Func<UsersInRole, bool>> filter = null;

                    if(pexpr != null)
                    {
                        // When a built-in filter exists, its parameter is reused so that both
                        // bodies can be joined in one lambda; otherwise a new parameter named d is
                        // created.
                        System.Linq.Expressions.ParameterExpression fp = BuildinFilter == null ? System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d") : BuildinFilter.Parameters[0];
                        // Output also writes the text form of the filter into FilterExprCode.
                        System.Linq.Expressions.Expression body = pexpr.Output(fp, out FilterExprCode);
                        filter = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(body, fp);
                    }

                    // Without a built-in filter, the user filter is used as it is, and both fields
                    // stay null for a null node.
                    if(BuildinFilter == null)
                    {
                        _currFilter = filter;
                        _currFilter0 = _currFilter == null ? null : _currFilter.Compile();
                    }
                    else
                    {
                        // With a built-in filter the combined test is (not IsRecorded, or
                        // built-in) and user filter, so rows whose IsRecorded is false pass the
                        // built-in part. For a null node only the first part is used.
                        System.Linq.Expressions.ParameterExpression bp = BuildinFilter.Parameters[0];
                        System.Linq.Expressions.UnaryExpression notrec = System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.PropertyOrField(bp, "IsRecorded"));
                        System.Linq.Expressions.BinaryExpression bexpr = System.Linq.Expressions.Expression.OrElse(notrec, BuildinFilter.Body);

                        if(filter != null)
                            _currFilter = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(bexpr, filter.Body), bp);
                        else
                            _currFilter = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(bexpr, bp);

                        _currFilter0 = _currFilter.Compile();
                    }

                    // The entry holds the expression, the text and the compiled delegate, in the
                    // order the hit branch reads them back.
                    cached.Add(_currFilter);
                    cached.Add(FilterExprCode);
                    cached.Add(_currFilter0);

                    // Added when the key is new, overwritten when refreshing an existing key.
                    if(!refresh || !Predicates.ContainsKey(key))
                        Predicates.Add(key, cached);
                    else
                        Predicates[key] = cached;
                }
                else
                {
                    _currFilter = cached[0] as System.Linq.Expressions.Expression<Func<UsersInRole, bool>>;
                    FilterExprCode = cached[1] as string;
                    _currFilter0 = cached[2] as Func<UsersInRole, bool>;
                }

                // Recorded after the cache work, for RepoSqlQuery to write as SQL.
                CurrFilterExpr = pexpr;
            }

            /// <summary>
            /// Sets the built-in filter shared by every provider. Null clears it and returns empty
            /// text. Otherwise the new condition is ANDed onto the existing one over the same
            /// parameter, so successive calls add up until a null call clears them; the text of the
            /// newest part is returned. Cached predicates are dropped first, because each one
            /// contains the built-in filter that was in force when it was compiled.
            /// </summary>
            public static string InitGlobalFilter(IExpressionNode pexpr)
            {
                if(pexpr == null)
                {
                    BuildinFilter = null;
                    BuildinFilter0 = null;
                    if(Predicates != null)
                        lock(Predicates) Predicates.Clear();
                    return "";
                }

                if(Predicates != null)
                    lock(Predicates) Predicates.Clear();

                string code;
                System.Linq.Expressions.ParameterExpression fp;
                System.Linq.Expressions.Expression body;

                if(BuildinFilter == null)
                {
                    // First built-in condition: a fresh parameter d is created, and later parts
                    // and InitQuery filters reuse it.
                    fp = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    body = pexpr.Output(fp, true, out code);
                    BuildinFilter = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(body, fp);
                    BuildinFilter0 = BuildinFilter.Compile();
                }
                else
                {
                    fp = BuildinFilter.Parameters[0];
                    body = pexpr.Output(fp, true, out code);
                    BuildinFilter = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(BuildinFilter.Body, body), fp);
                    BuildinFilter0 = BuildinFilter.Compile();
                }

                return code;
            }

            /// <summary>
            /// Removes one cached predicate, so the next InitQuery for that node compiles it again.
            /// </summary>
            public void RemoveFilter(IExpressionNode key)
            {
                lock(Predicates) Predicates.Remove(key);
            }

            /// <summary>
            /// Writes the same ordering, paging and filtering that GenQuery applies in LINQ into a
            /// SqlQueryExpr. The ORDER BY text and any joins come from the sort chain. The WHERE
            /// text combines the paging condition after lastItem, the provider's filter and the
            /// call context's filter for UsersInRole. A null result with suc false means the paging
            /// condition could not be built.
            /// </summary>
            public SqlQueryExpr RepoSqlQuery(CallContext cntx, UsersInRoleRepoBase repo, IRepoSpecs rspecs, UsersInRole lastItem, out bool suc, out SetRefTree joins)
            {
                // Navigation providers hold key tokens rather than names; the names are derived
                // once and kept in _keys.
                if(_keys == null && _skeys != null)
                {
                    List<string> kys = new List<string>();

                    foreach(SortToken atk in _skeys)
                        kys.Add(atk.Name);

                    _keys = kys.ToArray();
                }

                suc = true;
                SqlQueryExpr sqlexpr = new SqlQueryExpr();
                joins = new SetRefTree();

                // The sort chain writes its ORDER BY text first and registers any joins it needs.
                Sorter.ToSql(cntx, rspecs, sqlexpr, joins);

                // Each key then-by that is not already in the sort path is appended in the
                // Sorter's direction, so the order is complete enough for paging. With Sorter
                // RoleID and _keys UserID, the text gains the UserID column after RoleID, in the
                // same direction. Keys that are navigations, or that follow one, are skipped.
                if(_keys != null && _keys.Length > 0)
                {
                    var skeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var ss = Sorter.ForwardPath;

                    foreach(var skey in skeys)
                    {
                        if(skey.IsEntityAccess || skey.PrevBy != null && skey.PrevBy.IsEntityAccess)
                            continue;

                        bool obtained = false;

                        foreach(SortToken fk in ss)
                        {
                            if(fk.Name == skey.Name)
                            {
                                obtained = true;
                                break;
                            }
                        }

                        if(!obtained)
                        {
                            skey.CurrDir = Sorter.CurrDir;
                            skey.ToSql(cntx, rspecs, sqlexpr, joins);
                        }
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> pred = null;
                Func<UsersInRole, bool> pred0 = null;
                System.Linq.Expressions.ParameterExpression p;

                // The paging predicate has to use the filter's parameter, or the kept one when
                // there is no filter, so it matches the parameter GenSeqPredicates caches with.
                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");

                    p = curr_lambda_para;
                }

                // Only the parsed node is used here; the expression and delegate outputs matter to
                // GenQuery, not to SQL.
                IExpressionNode seqnode = GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);

                if(!suc)
                    return null;

                string code;
                IExpressionNode ctxfilter;
                SqlQueryExpr subexpr;

                // With a paging condition, its SQL comes first and the other conditions are
                // wrapped and joined with And. Paging S, filter F and context C give '( S ) And (
                // F ) And ( C )'; without F, the context part is joined as '( S ) And ( C )'.
                if(seqnode != null)
                {
                    seqnode.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out code);

                    if(CurrFilterExpr != null)
                    {
                        subexpr = new SqlQueryExpr();
                        CurrFilterExpr.ToSql(cntx, rspecs, subexpr, joins, lastItem, false, out code);
                        sqlexpr.FilterExpr.Insert(0, "( ");
                        sqlexpr.FilterExpr.Append(" ) And ( " + subexpr.FilterExpr + " )");
                    }

                    // cntx must not be null on this path, because its context filter is requested
                    // here in every case.
                    ctxfilter = cntx.ContextFilterExpr("UsersInRole") as IExpressionNode;

                    if(ctxfilter != null)
                    {
                        subexpr = new SqlQueryExpr();
                        ctxfilter.ToSql(cntx, rspecs, subexpr, joins, lastItem, false, out code);

                        if(CurrFilterExpr != null)
                            sqlexpr.FilterExpr.Append(" And ( " + subexpr.FilterExpr + " )");
                        else
                        {
                            sqlexpr.FilterExpr.Insert(0, "( ");
                            sqlexpr.FilterExpr.Append(" ) And ( " + subexpr.FilterExpr + " )");
                        }
                    }
                }
                else if(CurrFilterExpr != null)
                {
                    // Without paging, the filter is written directly, and a context filter C turns
                    // filter F into '( F ) And ( C )'.
                    CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out code);

                    ctxfilter = cntx.ContextFilterExpr("UsersInRole") as IExpressionNode;

                    if(ctxfilter != null)
                    {
                        subexpr = new SqlQueryExpr();
                        ctxfilter.ToSql(cntx, rspecs, subexpr, joins, lastItem, false, out code);
                        sqlexpr.FilterExpr.Insert(0, "( ");
                        sqlexpr.FilterExpr.Append(" ) And ( " + subexpr.FilterExpr + " )");
                    }
                }
                else
                {
                    // With neither paging nor a filter, only the context filter, if there is one,
                    // forms the WHERE text.
                    ctxfilter = cntx.ContextFilterExpr("UsersInRole") as IExpressionNode;

                    if(ctxfilter != null)
                        ctxfilter.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out code);
                }

                return sqlexpr;
            }

            /// <summary>
            /// Key under which the predicate for a null filter node is cached.
            /// </summary>
            private static IExpressionNode _nullExprKey = new UsersInRoleFilter();

            /// <summary>
            /// Shared by all QueryProvider instances and subclasses. Its entries depend on the
            /// built-in filter and are cleared whenever that filter changes.
            /// </summary>
            protected static Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates = new Dictionary<IExpressionNode, System.Collections.ArrayList>();

            /// <summary>
            /// Holds the paging condition for the most recent previous-page row only.
            /// </summary>
            protected static Dictionary<string, System.Collections.ArrayList> SeqFilters = new Dictionary<string, System.Collections.ArrayList>();

            /// <summary>
            /// Process-wide condition merged into every filter compiled after it is set; the
            /// compiled form is kept below.
            /// </summary>
            protected static System.Linq.Expressions.Expression<Func<UsersInRole, bool>> BuildinFilter = null;

            protected static Func<UsersInRole, bool> BuildinFilter0 = null;
        }
        
        /// <summary>
        /// Provider whose primary order is RoleID. GenQuery orders by it, adds the chosen then-by
        /// sorts, appends unused key columns as tie-breakers, and then keeps only rows after
        /// lastItem that also pass the filter. It returns null with suc false when any step fails.
        /// </summary>
        public class QueryFromRoleID : UsersInRoleRepoBase.QueryProvider
        {
            
            public QueryFromRoleID(string[] keys):base()
            {
                _keys = keys;
            }
            
            /// <summary>
            /// The copy shares the key array instance and the lambda parameter with the original.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                QueryFromRoleID theCopy = new QueryFromRoleID(_keys);
                theCopy.p = this.p;
                theCopy._keys = this._keys;
                return theCopy;
            }
            
            public override System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc)
            {
                System.Collections.Generic.IEnumerable<UsersInRole> enm;
                
                suc = true;

                // The primary direction comes from the Sorter. The IQueryable overload is chosen
                // when possible, so the ordering stays an expression tree for the underlying query
                // provider.
                if(Sorter.Ascending)
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderBy(d => d.RoleID);
                    else
                        enm = this.Source.OrderBy(d => d.RoleID);
                }
                else
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderByDescending(d => d.RoleID);
                    else
                        enm = this.Source.OrderByDescending(d => d.RoleID);
                }

                // The rest of the user's chain is appended through the first then-by's
                // UpdateQuery, which then follows its own then-by.
                if(Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<UsersInRole>(ref enm, out suc);

                    if(!suc)
                        return null;
                }
    	            
                // Here UserID is the only key name. It is appended in RoleID's direction unless
                // the chain already orders by it.
                if(_keys != null && _keys.Length > 0)
                {
                    var skeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var ss = Sorter.ForwardPath;

                    foreach(var skey in skeys)
                    {
                        if(skey.IsEntityAccess || skey.PrevBy != null && skey.PrevBy.IsEntityAccess)
                            continue;

                        bool obtained = false;

                        foreach(SortToken fk in ss)
                        {
                            if(fk.Name == skey.Name)
                            {
                                obtained = true;
                                break;
                            }
                        }

                        if(!obtained)
                        {
                            skey.CurrDir = Sorter.CurrDir;
                            SortNode dummy;
                            skey.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out dummy, out suc);

                            if(!suc)
                                return null;
                        }
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> pred;
                Func<UsersInRole, bool> pred0 = null;
                Func<UsersInRole, bool> pred02 = null;
                System.Linq.Expressions.ParameterExpression p;

                pred = null;
                pred0 = null;
                pred02 = null;

                // The paging predicate is built over the filter's parameter, so both bodies can
                // share one lambda.
                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    
                    p = curr_lambda_para;
                }


                // On the first page GenSeqPredicates returns null predicates, which leaves only
                // the filter, if any.
                GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                
                if(!suc)
                    return null;

                // Both present: the expression form is the AndAlso of both bodies, and the
                // in-memory form calls the two compiled delegates in turn. Only a filter: it is
                // used alone. Only paging: pred and pred0 stay as returned.
                if(_currFilter != null)
                {   
                    if(pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        pred02 = d => pred0(d) && this._currFilter0(d);
                    }
                    else
                    {
                        pred =  _currFilter;
                        pred0 = this._currFilter0;
                    }
                }

                // The expression form goes to IQueryable sources and the delegate to in-memory
                // ones.
                if(pred != null)
                {
                    if(enm is System.Linq.IQueryable<UsersInRole>)
                        enm = (enm as System.Linq.IQueryable<UsersInRole>).Where(pred);
                    else
                        enm = enm.Where(pred02 != null ? pred02 : pred0);
                }

                return enm;
            }
        }
        
        /// <summary>
        /// Provider whose primary order is UserID, with RoleID as its only tie-breaking key;
        /// otherwise it runs the same steps as the RoleID provider.
        /// </summary>
        public class QueryFromUserID : UsersInRoleRepoBase.QueryProvider
        {
            
            public QueryFromUserID(string[] keys):base()
            {
                _keys = keys;
            }
            
            public override QueryGenerator CreateCopy()
            {
                QueryFromUserID theCopy = new QueryFromUserID(_keys);
                theCopy.p = this.p;
                theCopy._keys = this._keys;
                return theCopy;
            }
            
            public override System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc)
            {
                System.Collections.Generic.IEnumerable<UsersInRole> enm;
                
                suc = true;

                // In memory, UserID strings are ordered with Comparer<string>.Default, which
                // compares by culture; IQueryable sources leave the comparison to their provider.
                if(Sorter.Ascending)
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderBy(d => d.UserID);
                    else
                        enm = this.Source.OrderBy(d => d.UserID);
                }
                else
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderByDescending(d => d.UserID);
                    else
                        enm = this.Source.OrderByDescending(d => d.UserID);
                }

                if(Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<UsersInRole>(ref enm, out suc);

                    if(!suc)
                        return null;
                }
    	            
                // RoleID is appended after UserID in the same direction, unless the chain already
                // contains it.
                if(_keys != null && _keys.Length > 0)
                {
                    var skeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var ss = Sorter.ForwardPath;

                    foreach(var skey in skeys)
                    {
                        if(skey.IsEntityAccess || skey.PrevBy != null && skey.PrevBy.IsEntityAccess)
                            continue;

                        bool obtained = false;

                        foreach(SortToken fk in ss)
                        {
                            if(fk.Name == skey.Name)
                            {
                                obtained = true;
                                break;
                            }
                        }

                        if(!obtained)
                        {
                            skey.CurrDir = Sorter.CurrDir;
                            SortNode dummy;
                            skey.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out dummy, out suc);

                            if(!suc)
                                return null;
                        }
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> pred;
                Func<UsersInRole, bool> pred0 = null;
                Func<UsersInRole, bool> pred02 = null;
                System.Linq.Expressions.ParameterExpression p;

                pred = null;
                pred0 = null;
                pred02 = null;

                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    
                    p = curr_lambda_para;
                }


                // The paging condition receives this provider's key names, which here is RoleID
                // alone.
                GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                
                if(!suc)
                    return null;

                if(_currFilter != null)
                {   
                    if(pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        pred02 = d => pred0(d) && this._currFilter0(d);
                    }
                    else
                    {
                        pred =  _currFilter;
                        pred0 = this._currFilter0;
                    }
                }

                // Same split as elsewhere: queryable sources take the combined expression, and
                // in-memory ones the delegate.
                if(pred != null)
                {
                    if(enm is System.Linq.IQueryable<UsersInRole>)
                        enm = (enm as System.Linq.IQueryable<UsersInRole>).Where(pred);
                    else
                        enm = enm.Where(pred02 != null ? pred02 : pred0);
                }

                return enm;
            }
        }
        
        /// <summary>
        /// Provider ordering by AssignDate. Both RoleID and UserID serve as tie-breakers, because
        /// several rows can share a date.
        /// </summary>
        public class QueryFromAssignDate : UsersInRoleRepoBase.QueryProvider
        {
            
            public QueryFromAssignDate(string[] keys):base()
            {
                _keys = keys;
            }
            
            public override QueryGenerator CreateCopy()
            {
                QueryFromAssignDate theCopy = new QueryFromAssignDate(_keys);
                theCopy.p = this.p;
                theCopy._keys = this._keys;
                return theCopy;
            }
            
            public override System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc)
            {
                System.Collections.Generic.IEnumerable<UsersInRole> enm;
                
                suc = true;

                // AssignDate is a non-nullable DateTime here, so ordering on it involves no nulls.
                if(Sorter.Ascending)
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderBy(d => d.AssignDate);
                    else
                        enm = this.Source.OrderBy(d => d.AssignDate);
                }
                else
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderByDescending(d => d.AssignDate);
                    else
                        enm = this.Source.OrderByDescending(d => d.AssignDate);
                }

                // The user's further sorts are applied before the key tie-breakers, so they take
                // priority over the keys.
                if(Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<UsersInRole>(ref enm, out suc);

                    if(!suc)
                        return null;
                }
    	            
                // Each key found among the Sorter's then-bys is appended in the Sorter's direction
                // if it is not already in the sort path.
                if(_keys != null && _keys.Length > 0)
                {
                    var skeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var ss = Sorter.ForwardPath;

                    foreach(var skey in skeys)
                    {
                        if(skey.IsEntityAccess || skey.PrevBy != null && skey.PrevBy.IsEntityAccess)
                            continue;

                        bool obtained = false;

                        foreach(SortToken fk in ss)
                        {
                            if(fk.Name == skey.Name)
                            {
                                obtained = true;
                                break;
                            }
                        }

                        if(!obtained)
                        {
                            skey.CurrDir = Sorter.CurrDir;
                            SortNode dummy;
                            skey.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out dummy, out suc);

                            if(!suc)
                                return null;
                        }
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> pred;
                Func<UsersInRole, bool> pred0 = null;
                Func<UsersInRole, bool> pred02 = null;
                System.Linq.Expressions.ParameterExpression p;

                pred = null;
                pred0 = null;
                pred02 = null;

                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    
                    p = curr_lambda_para;
                }


                // Both key names go to the paging condition along with this provider's sort.
                GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                
                if(!suc)
                    return null;

                if(_currFilter != null)
                {   
                    if(pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        pred02 = d => pred0(d) && this._currFilter0(d);
                    }
                    else
                    {
                        pred =  _currFilter;
                        pred0 = this._currFilter0;
                    }
                }

                if(pred != null)
                {
                    if(enm is System.Linq.IQueryable<UsersInRole>)
                        enm = (enm as System.Linq.IQueryable<UsersInRole>).Where(pred);
                    else
                        enm = enm.Where(pred02 != null ? pred02 : pred0);
                }

                return enm;
            }
        }
        
        /// <summary>
        /// Provider ordering by the integer SubPriority column, with both key columns as
        /// tie-breakers.
        /// </summary>
        public class QueryFromSubPriority : UsersInRoleRepoBase.QueryProvider
        {
            
            public QueryFromSubPriority(string[] keys):base()
            {
                _keys = keys;
            }
            
            public override QueryGenerator CreateCopy()
            {
                QueryFromSubPriority theCopy = new QueryFromSubPriority(_keys);
                theCopy.p = this.p;
                theCopy._keys = this._keys;
                return theCopy;
            }
            
            public override System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc)
            {
                System.Collections.Generic.IEnumerable<UsersInRole> enm;
                
                suc = true;

                // Rows with equal SubPriority are put in order by the then-bys and the keys
                // appended below.
                if(Sorter.Ascending)
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderBy(d => d.SubPriority);
                    else
                        enm = this.Source.OrderBy(d => d.SubPriority);
                }
                else
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderByDescending(d => d.SubPriority);
                    else
                        enm = this.Source.OrderByDescending(d => d.SubPriority);
                }

                if(Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<UsersInRole>(ref enm, out suc);

                    if(!suc)
                        return null;
                }
    	            
                // The keys make the order complete, which keyset paging after lastItem depends on.
                if(_keys != null && _keys.Length > 0)
                {
                    var skeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var ss = Sorter.ForwardPath;

                    foreach(var skey in skeys)
                    {
                        if(skey.IsEntityAccess || skey.PrevBy != null && skey.PrevBy.IsEntityAccess)
                            continue;

                        bool obtained = false;

                        foreach(SortToken fk in ss)
                        {
                            if(fk.Name == skey.Name)
                            {
                                obtained = true;
                                break;
                            }
                        }

                        if(!obtained)
                        {
                            skey.CurrDir = Sorter.CurrDir;
                            SortNode dummy;
                            skey.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out dummy, out suc);

                            if(!suc)
                                return null;
                        }
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> pred;
                Func<UsersInRole, bool> pred0 = null;
                Func<UsersInRole, bool> pred02 = null;
                System.Linq.Expressions.ParameterExpression p;

                pred = null;
                pred0 = null;
                pred02 = null;

                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    
                    p = curr_lambda_para;
                }


                // A failed paging condition ends the query with null and suc false.
                GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                
                if(!suc)
                    return null;

                if(_currFilter != null)
                {   
                    if(pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        pred02 = d => pred0(d) && this._currFilter0(d);
                    }
                    else
                    {
                        pred =  _currFilter;
                        pred0 = this._currFilter0;
                    }
                }

                if(pred != null)
                {
                    if(enm is System.Linq.IQueryable<UsersInRole>)
                        enm = (enm as System.Linq.IQueryable<UsersInRole>).Where(pred);
                    else
                        enm = enm.Where(pred02 != null ? pred02 : pred0);
                }

                return enm;
            }
        }
        
        /// <summary>
        /// Provider ordering by the nullable LastModified column, with both keys as tie-breakers.
        /// </summary>
        public class QueryFromLastModified : UsersInRoleRepoBase.QueryProvider
        {
            
            public QueryFromLastModified(string[] keys):base()
            {
                _keys = keys;
            }
            
            public override QueryGenerator CreateCopy()
            {
                QueryFromLastModified theCopy = new QueryFromLastModified(_keys);
                theCopy.p = this.p;
                theCopy._keys = this._keys;
                return theCopy;
            }
            
            public override System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc)
            {
                System.Collections.Generic.IEnumerable<UsersInRole> enm;
                
                suc = true;

                // For in-memory sources, ascending order puts rows with no LastModified first,
                // because the default comparer for nullable values ranks null lowest.
                if(Sorter.Ascending)
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderBy(d => d.LastModified);
                    else
                        enm = this.Source.OrderBy(d => d.LastModified);
                }
                else
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderByDescending(d => d.LastModified);
                    else
                        enm = this.Source.OrderByDescending(d => d.LastModified);
                }

                if(Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<UsersInRole>(ref enm, out suc);

                    if(!suc)
                        return null;
                }
    	            
                // The keys are appended only for this provider's own table, never after a
                // navigation.
                if(_keys != null && _keys.Length > 0)
                {
                    var skeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var ss = Sorter.ForwardPath;

                    foreach(var skey in skeys)
                    {
                        if(skey.IsEntityAccess || skey.PrevBy != null && skey.PrevBy.IsEntityAccess)
                            continue;

                        bool obtained = false;

                        foreach(SortToken fk in ss)
                        {
                            if(fk.Name == skey.Name)
                            {
                                obtained = true;
                                break;
                            }
                        }

                        if(!obtained)
                        {
                            skey.CurrDir = Sorter.CurrDir;
                            SortNode dummy;
                            skey.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out dummy, out suc);

                            if(!suc)
                                return null;
                        }
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> pred;
                Func<UsersInRole, bool> pred0 = null;
                Func<UsersInRole, bool> pred02 = null;
                System.Linq.Expressions.ParameterExpression p;

                pred = null;
                pred0 = null;
                pred02 = null;

                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    
                    p = curr_lambda_para;
                }


                // The paging condition built here uses GetEntityProperty, which writes
                // LastModified as a literal, or as 'null' when it is empty.
                GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                
                if(!suc)
                    return null;

                if(_currFilter != null)
                {   
                    if(pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        pred02 = d => pred0(d) && this._currFilter0(d);
                    }
                    else
                    {
                        pred =  _currFilter;
                        pred0 = this._currFilter0;
                    }
                }

                if(pred != null)
                {
                    if(enm is System.Linq.IQueryable<UsersInRole>)
                        enm = (enm as System.Linq.IQueryable<UsersInRole>).Where(pred);
                    else
                        enm = enm.Where(pred02 != null ? pred02 : pred0);
                }

                return enm;
            }
        }
        
        /// <summary>
        /// Provider ordering by AdminID, which may be null, with both keys as tie-breakers.
        /// </summary>
        public class QueryFromAdminID : UsersInRoleRepoBase.QueryProvider
        {
            
            public QueryFromAdminID(string[] keys):base()
            {
                _keys = keys;
            }
            
            public override QueryGenerator CreateCopy()
            {
                QueryFromAdminID theCopy = new QueryFromAdminID(_keys);
                theCopy.p = this.p;
                theCopy._keys = this._keys;
                return theCopy;
            }
            
            public override System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc)
            {
                System.Collections.Generic.IEnumerable<UsersInRole> enm;
                
                suc = true;

                // In memory, null AdminID values sort before any string in ascending order, since
                // the default string comparer ranks null lowest.
                if(Sorter.Ascending)
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderBy(d => d.AdminID);
                    else
                        enm = this.Source.OrderBy(d => d.AdminID);
                }
                else
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm =  (this.Source as System.Linq.IQueryable<UsersInRole>).OrderByDescending(d => d.AdminID);
                    else
                        enm = this.Source.OrderByDescending(d => d.AdminID);
                }

                if(Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery<UsersInRole>(ref enm, out suc);

                    if(!suc)
                        return null;
                }
    	            
                // Key handling is the same as in the other column providers.
                if(_keys != null && _keys.Length > 0)
                {
                    var skeys = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var ss = Sorter.ForwardPath;

                    foreach(var skey in skeys)
                    {
                        if(skey.IsEntityAccess || skey.PrevBy != null && skey.PrevBy.IsEntityAccess)
                            continue;

                        bool obtained = false;

                        foreach(SortToken fk in ss)
                        {
                            if(fk.Name == skey.Name)
                            {
                                obtained = true;
                                break;
                            }
                        }

                        if(!obtained)
                        {
                            skey.CurrDir = Sorter.CurrDir;
                            SortNode dummy;
                            skey.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out dummy, out suc);

                            if(!suc)
                                return null;
                        }
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> pred;
                Func<UsersInRole, bool> pred0 = null;
                Func<UsersInRole, bool> pred02 = null;
                System.Linq.Expressions.ParameterExpression p;

                pred = null;
                pred0 = null;
                pred02 = null;

                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    
                    p = curr_lambda_para;
                }


                // GetEntityProperty writes a null AdminID as a literal null for this condition.
                GenSeqPredicates(cntx, lastItem, _keys, p, out pred, out pred0, out suc);
                
                if(!suc)
                    return null;

                if(_currFilter != null)
                {   
                    if(pred != null)
                    {
                        pred = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(pred.Body, _currFilter.Body), p);
                        pred02 = d => pred0(d) && this._currFilter0(d);
                    }
                    else
                    {
                        pred =  _currFilter;
                        pred0 = this._currFilter0;
                    }
                }

                if(pred != null)
                {
                    if(enm is System.Linq.IQueryable<UsersInRole>)
                        enm = (enm as System.Linq.IQueryable<UsersInRole>).Where(pred);
                    else
                        enm = enm.Where(pred02 != null ? pred02 : pred0);
                }

                return enm;
            }
        }
        
        /// <summary>
        /// Provider for ordering through the related Role: its set id is the Role set and its
        /// parent is UsersInRole. GenQuery lets the RoleRef sort node append the ordering on the
        /// chosen Role member, follows any then-by, appends the UsersInRole key tokens, and applies
        /// the paging and filter predicate.
        /// </summary>
        public class QueryFromRoleRef : UsersInRoleRepoBase.QueryProvider
        {
            
            public override string SetTypeID
            {
                get
                {
                    return "RoleSetDS";
                }
            }

            public override string ParentSetTypeID
            {
                get { return "UsersInRoleSetDS"; }
            }
            
            /// <summary>
            /// Takes key tokens rather than names, so they can be appended as sort nodes.
            /// </summary>
            public QueryFromRoleRef(SortToken[] keys):base()
            {
                _skeys = keys;
            }
            
            public override QueryGenerator CreateCopy()
            {
                QueryFromRoleRef theCopy = new QueryFromRoleRef(_skeys);
                theCopy.p = this.p;
                theCopy._skeys = this._skeys;
                return theCopy;
            }
            
            public override System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc)
            {
                System.Collections.Generic.IEnumerable<UsersInRole> enm;
                
                suc = true;

                // Both direction branches use the same identity projection; the direction reaches
                // the sort through the Ascending argument of Append below.
                if(Sorter.Ascending)
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm = (this.Source as System.Linq.IQueryable<UsersInRole>).Select(d=>d);
                    else
                        enm = this.Source.Select(d=>d);
                }
                else
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm = (this.Source as System.Linq.IQueryable<UsersInRole>).Select(d=>d);
                    else
                        enm = this.Source.Select(d=>d);
                }

                SortNode sdummy;
                // The RoleRef node appends the ordering on its Next node's member of Role and
                // reports that node through sdummy.
                Sorter.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out sdummy, out suc);

                if(!suc)
                    return null;

                // Further then-bys are appended from the node the navigation reached, not from the
                // Sorter.
                if(sdummy != null && sdummy.CurrThenBy != null)
                {
                    sdummy.CurrThenBy.UpdateQuery<UsersInRole>(ref enm, out suc);
    
                    if(!suc)
                        return null;
                }

                // Every key token is appended in the Sorter's direction, without the
                // already-ordered check that the column providers use.
                if(_skeys != null && _skeys.Length > 0)
                {
                    foreach(SortToken skey in _skeys)
                    {
                        skey.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out sdummy, out suc);

                        if(!suc)
                            return null;
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> prd;
                Func<UsersInRole, bool> prd0 = null;
                Func<UsersInRole, bool> prd02 = null;
                System.Linq.Expressions.ParameterExpression p;

                prd = null;
                prd0 = null;
                prd02 = null;

                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    
                    p = curr_lambda_para;
                }

                // The key names for the paging condition come from the key tokens.
                List<string> kys = new List<string>();

                if(_skeys != null)
                foreach(SortToken atk in _skeys)
                {
                    kys.Add(atk.Name);
                }

                GenSeqPredicates(cntx, lastItem, kys.ToArray(), p, out prd, out prd0, out suc);
                
                if(!suc)
                    return null;

                if(_currFilter != null)
                {
                    if(prd != null)
                    {
                        prd = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(prd.Body, _currFilter.Body), p);
                        prd02 = d => prd0(d) && this._currFilter0(d);
                    }
                    else
                    {
                        prd =  _currFilter;
                        prd0 = this._currFilter0;
                    }
                }

                if(prd != null)
                {
                    if(enm is System.Linq.IQueryable<UsersInRole>)
                        enm = (enm as System.Linq.IQueryable<UsersInRole>).Where(prd);
                    else
                        enm = enm.Where(prd02 != null ? prd02 : prd0);
                }

                return enm;
            }
        }
        
        /// <summary>
        /// Same steps as the Role navigation provider, but through the User referenced by UserID;
        /// its set id is the User set.
        /// </summary>
        public class QueryFromUser_UserID : UsersInRoleRepoBase.QueryProvider
        {
            
            public override string SetTypeID
            {
                get
                {
                    return "UserSetDS";
                }
            }

            public override string ParentSetTypeID
            {
                get { return "UsersInRoleSetDS"; }
            }
            
            public QueryFromUser_UserID(SortToken[] keys):base()
            {
                _skeys = keys;
            }
            
            public override QueryGenerator CreateCopy()
            {
                QueryFromUser_UserID theCopy = new QueryFromUser_UserID(_skeys);
                theCopy.p = this.p;
                theCopy._skeys = this._skeys;
                return theCopy;
            }
            
            public override System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc)
            {
                System.Collections.Generic.IEnumerable<UsersInRole> enm;
                
                suc = true;

                if(Sorter.Ascending)
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm = (this.Source as System.Linq.IQueryable<UsersInRole>).Select(d=>d);
                    else
                        enm = this.Source.Select(d=>d);
                }
                else
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm = (this.Source as System.Linq.IQueryable<UsersInRole>).Select(d=>d);
                    else
                        enm = this.Source.Select(d=>d);
                }

                SortNode sdummy;
                // The User_UserID node builds d.User_UserID and hands it to its Next node, which
                // appends the key on the chosen User member.
                Sorter.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out sdummy, out suc);

                if(!suc)
                    return null;

                if(sdummy != null && sdummy.CurrThenBy != null)
                {
                    sdummy.CurrThenBy.UpdateQuery<UsersInRole>(ref enm, out suc);
    
                    if(!suc)
                        return null;
                }

                // The UsersInRole key tokens follow the User ordering, so rows linked to the same
                // User are still in a fixed order.
                if(_skeys != null && _skeys.Length > 0)
                {
                    foreach(SortToken skey in _skeys)
                    {
                        skey.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out sdummy, out suc);

                        if(!suc)
                            return null;
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> prd;
                Func<UsersInRole, bool> prd0 = null;
                Func<UsersInRole, bool> prd02 = null;
                System.Linq.Expressions.ParameterExpression p;

                prd = null;
                prd0 = null;
                prd02 = null;

                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    
                    p = curr_lambda_para;
                }

                List<string> kys = new List<string>();

                if(_skeys != null)
                foreach(SortToken atk in _skeys)
                {
                    kys.Add(atk.Name);
                }

                // The names of the same key tokens drive the paging condition.
                GenSeqPredicates(cntx, lastItem, kys.ToArray(), p, out prd, out prd0, out suc);
                
                if(!suc)
                    return null;

                if(_currFilter != null)
                {
                    if(prd != null)
                    {
                        prd = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(prd.Body, _currFilter.Body), p);
                        prd02 = d => prd0(d) && this._currFilter0(d);
                    }
                    else
                    {
                        prd =  _currFilter;
                        prd0 = this._currFilter0;
                    }
                }

                if(prd != null)
                {
                    if(enm is System.Linq.IQueryable<UsersInRole>)
                        enm = (enm as System.Linq.IQueryable<UsersInRole>).Where(prd);
                    else
                        enm = enm.Where(prd02 != null ? prd02 : prd0);
                }

                return enm;
            }
        }
        
        /// <summary>
        /// Navigation provider through the User referenced by AdminID; it follows the same steps as
        /// the UserID navigation.
        /// </summary>
        public class QueryFromUser_AdminID : UsersInRoleRepoBase.QueryProvider
        {
            
            public override string SetTypeID
            {
                get
                {
                    return "UserSetDS";
                }
            }

            public override string ParentSetTypeID
            {
                get { return "UsersInRoleSetDS"; }
            }
            
            public QueryFromUser_AdminID(SortToken[] keys):base()
            {
                _skeys = keys;
            }
            
            public override QueryGenerator CreateCopy()
            {
                QueryFromUser_AdminID theCopy = new QueryFromUser_AdminID(_skeys);
                theCopy.p = this.p;
                theCopy._skeys = this._skeys;
                return theCopy;
            }
            
            public override System.Collections.Generic.IEnumerable<UsersInRole> GenQuery(CallContext cntx, UsersInRole lastItem, out bool suc)
            {
                System.Collections.Generic.IEnumerable<UsersInRole> enm;
                
                suc = true;

                if(Sorter.Ascending)
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm = (this.Source as System.Linq.IQueryable<UsersInRole>).Select(d=>d);
                    else
                        enm = this.Source.Select(d=>d);
                }
                else
                {
                    if(this.Source is System.Linq.IQueryable<UsersInRole>)
                        enm = (this.Source as System.Linq.IQueryable<UsersInRole>).Select(d=>d);
                    else
                        enm = this.Source.Select(d=>d);
                }

                SortNode sdummy;
                // Ordering here runs along the AdminID navigation, which GetEntityProperty treats
                // as missing when AdminID is null.
                Sorter.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out sdummy, out suc);

                if(!suc)
                    return null;

                if(sdummy != null && sdummy.CurrThenBy != null)
                {
                    sdummy.CurrThenBy.UpdateQuery<UsersInRole>(ref enm, out suc);
    
                    if(!suc)
                        return null;
                }

                // The key tokens are appended after the User ordering.
                if(_skeys != null && _skeys.Length > 0)
                {
                    foreach(SortToken skey in _skeys)
                    {
                        skey.Node.Append<UsersInRole>(ref enm, Sorter.Ascending, out sdummy, out suc);

                        if(!suc)
                            return null;
                    }
                }

                System.Linq.Expressions.Expression<Func<UsersInRole, bool>> prd;
                Func<UsersInRole, bool> prd0 = null;
                Func<UsersInRole, bool> prd02 = null;
                System.Linq.Expressions.ParameterExpression p;

                prd = null;
                prd0 = null;
                prd02 = null;

                if(_currFilter != null)
                    p = _currFilter.Parameters[0];
                else
                {
                    if(curr_lambda_para == null)
                        curr_lambda_para = System.Linq.Expressions.Expression.Parameter(typeof(UsersInRole), "d");
                    
                    p = curr_lambda_para;
                }

                List<string> kys = new List<string>();

                if(_skeys != null)
                foreach(SortToken atk in _skeys)
                {
                    kys.Add(atk.Name);
                }

                // A failed paging condition ends the query with null and suc false.
                GenSeqPredicates(cntx, lastItem, kys.ToArray(), p, out prd, out prd0, out suc);
                
                if(!suc)
                    return null;

                if(_currFilter != null)
                {
                    if(prd != null)
                    {
                        prd = System.Linq.Expressions.Expression.Lambda<Func<UsersInRole, bool>>(System.Linq.Expressions.Expression.AndAlso(prd.Body, _currFilter.Body), p);
                        prd02 = d => prd0(d) && this._currFilter0(d);
                    }
                    else
                    {
                        prd =  _currFilter;
                        prd0 = this._currFilter0;
                    }
                }

                if(prd != null)
                {
                    if(enm is System.Linq.IQueryable<UsersInRole>)
                        enm = (enm as System.Linq.IQueryable<UsersInRole>).Where(prd);
                    else
                        enm = enm.Where(prd02 != null ? prd02 : prd0);
                }

                return enm;
            }
        }

        #region UsersInRoleSortNodes
    
        /// <summary>
        /// Sort step on the integer RoleID column. It can stand first in a chain or follow a
        /// navigation; in the latter case Provider.Accessor holds the expression for the related
        /// object and the key is read from it. Next is always null, because a column step ends any
        /// navigation.
        /// </summary>
        public class RoleIDSort : SortNode
        {
            /// <summary>
            /// Used by CreateNode.
            /// </summary>
            public RoleIDSort():base() { }
            
            /// <summary>
            /// Constructor with three flags, used for the top-level options. The four-flag
            /// constructor below also sets IsBool and is used for then-by candidates.
            /// </summary>
            public RoleIDSort(bool nullable, bool wrapped, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            
            public RoleIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }
            
            public override SortNode CreateNode()
            {
                return new RoleIDSort();
            }
            
            public override string Name
            {
                get { return "RoleID"; }
            }
            
            public override string Property
            {
                get { return "RoleID"; }
            }
            
            public override SortNode Next
            {
                get { return null; }
                set { }
            }
            
            /// <summary>
            /// Appends this ordering and then hands on to the selected then-by, which does the
            /// same, so a chain becomes one OrderBy followed by ThenBy calls.
            /// </summary>
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                this.Append<T>(ref Enum, out next, out Suc);

                if(next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            /// <summary>
            /// No direction given: the node's own Ascending decides.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);            
            }
            
            /// <summary>
            /// Builds the key selector d =&gt; d.RoleID, or Accessor.RoleID behind a navigation,
            /// over the provider's parameter, creating a parameter d when none is set yet.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                System.Linq.Expressions.Expression<Func<T, int>> keys; 
                System.Linq.Expressions.ParameterExpression p;
                            
                if(this.Provider.p == null)
                    p = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                else
                    p = this.Provider.p;

                Func<T, int> f;

                if(this.Provider.Accessor == null)
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(p, "RoleID"), 
                        p) as System.Linq.Expressions.Expression<Func<T, int>>;
                }
                else
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(
                                        this.Provider.Accessor, 
                                        "RoleID"), 
                        p) as System.Linq.Expressions.Expression<Func<T, int>>;              
                }

                // The compiled delegate is for in-memory sequences; queryable ones get the
                // expression tree.
                f = keys.Compile();

                // An already ordered sequence gets ThenBy, so earlier keys keep priority; an
                // unordered one gets OrderBy. IOrderedQueryable is tested before IQueryable
                // because every ordered queryable is also a queryable.
                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }
            }

            /// <summary>
            /// Entry point for navigation nodes. p and the navigated expression cac are passed in,
            /// p is recorded on the provider, and the key becomes cac.RoleID.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                this.Provider.p = p;

                var keys = System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(cac, "RoleID"), 
                    p) as System.Linq.Expressions.Expression<Func<T, int>>;   
       
                var f = keys.Compile();

                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }        
            }
            
            /// <summary>
            /// Appends this column to the ORDER BY text, after a comma when there is already text.
            /// Outside a navigation the column is qualified by the mapped dbo schema and the quoted
            /// UsersInRoles table; after a navigation it follows sqlexpr.CurrentPath, the join
            /// alias path. With [ and ] as quotes and no navigation, the added text ends in
            /// [UsersInRoles].[RoleID] ASC.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string conj = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(conj + rspecs.mapSchema("dbo") + rspecs._elq + "UsersInRoles" + rspecs._erq + "." + rspecs._elq + "RoleID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(conj + sqlexpr.CurrentPath + rspecs._elq + "RoleID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }
            
            /// <summary>
            /// Lists the sorts that may follow RoleID: the other five columns, then the three
            /// navigations. Inside a chain that is not the top chain they are marked the same way,
            /// and the first CurrTableSortBase among the previous node's then-bys is added to the
            /// list.
            /// </summary>
            protected override void loadOptions()
            {            
                List<SortNode> nodes = new List<SortNode>(new SortNode[]{
                    new UserIDSort(false, false, false, false),
                    new AssignDateSort(false, false, false, false),
                    new SubPrioritySort(false, false, false, false),
                    new LastModifiedSort(true, true, false, false),
                    new AdminIDSort(true, false, false, false),
                });
                
                nodes.AddRange(new SortNode[]{
                        new RoleRefSort(false, false, false),
                        new User_UserIDSort(false, false, false),
                        new User_AdminIDSort(true, false, false),
                    });
                
                SortNode node;

                if(!this.IsTopChain)
                {
                    foreach(SortNode skt in nodes)
                    {
                        node = skt;
                        node.IsTopChain = false;
                    }
                    
                    if(PrevBy != null)
                    {
                        foreach(SortNode atok in PrevBy.ThenBys) 
                        {
                            node = atok;
                            
                            if(node is CurrTableSortBase)
                            {
                                nodes.Add(node);
                                break;
                            }
                        }
                    }
                }
                                
                // The new list replaces any earlier then-by set.
                this._thenBys = nodes.ToArray();
            }
        }
        
        /// <summary>
        /// Same scheme as RoleIDSort, for the string UserID column.
        /// </summary>
        public class UserIDSort : SortNode
        {
            public UserIDSort():base() { }
            
            public UserIDSort(bool nullable, bool wrapped, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            
            public UserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }
            
            public override SortNode CreateNode()
            {
                return new UserIDSort();
            }
            
            public override string Name
            {
                get { return "UserID"; }
            }
            
            public override string Property
            {
                get { return "UserID"; }
            }
            
            public override SortNode Next
            {
                get { return null; }
                set { }
            }
            
            /// <summary>
            /// Appends UserID and then continues down the chosen then-by.
            /// </summary>
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                this.Append<T>(ref Enum, out next, out Suc);

                if(next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);            
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                // The selector returns string, so LINQ to Objects compares with the default,
                // culture-aware string comparer.
                System.Linq.Expressions.Expression<Func<T, string>> keys; 
                System.Linq.Expressions.ParameterExpression p;
                            
                if(this.Provider.p == null)
                    p = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                else
                    p = this.Provider.p;

                Func<T, string> f;

                if(this.Provider.Accessor == null)
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(p, "UserID"), 
                        p) as System.Linq.Expressions.Expression<Func<T, string>>;
                }
                else
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(
                                        this.Provider.Accessor, 
                                        "UserID"), 
                        p) as System.Linq.Expressions.Expression<Func<T, string>>;              
                }

                f = keys.Compile();

                // The same four-way choice between ThenBy and OrderBy as RoleIDSort makes.
                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }
            }

            /// <summary>
            /// Navigation entry point: the key becomes cac.UserID over the given parameter.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                this.Provider.p = p;

                var keys = System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(cac, "UserID"), 
                    p) as System.Linq.Expressions.Expression<Func<T, string>>;   
       
                var f = keys.Compile();

                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }        
            }

            /// <summary>
            /// Writes the UserID column of UsersInRoles, or of the current join path, in this
            /// node's direction.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string conj = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(conj + rspecs.mapSchema("dbo") + rspecs._elq + "UsersInRoles" + rspecs._erq + "." + rspecs._elq + "UserID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(conj + sqlexpr.CurrentPath + rspecs._elq + "UserID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }
            
            /// <summary>
            /// The candidates after UserID are every other column and navigation; UserID itself is
            /// left out.
            /// </summary>
            protected override void loadOptions()
            {            
                List<SortNode> nodes = new List<SortNode>(new SortNode[]{
                    new RoleIDSort(false, false, false, false),
                    new AssignDateSort(false, false, false, false),
                    new SubPrioritySort(false, false, false, false),
                    new LastModifiedSort(true, true, false, false),
                    new AdminIDSort(true, false, false, false),
                });
                
                nodes.AddRange(new SortNode[]{
                        new RoleRefSort(false, false, false),
                        new User_UserIDSort(false, false, false),
                        new User_AdminIDSort(true, false, false),
                    });
                
                SortNode node;

                if(!this.IsTopChain)
                {
                    foreach(SortNode skt in nodes)
                    {
                        node = skt;
                        node.IsTopChain = false;
                    }
                    
                    if(PrevBy != null)
                    {
                        foreach(SortNode atok in PrevBy.ThenBys) 
                        {
                            node = atok;
                            
                            if(node is CurrTableSortBase)
                            {
                                nodes.Add(node);
                                break;
                            }
                        }
                    }
                }
                                
                this._thenBys = nodes.ToArray();
            }
        }
        
        /// <summary>
        /// Sort step on the non-nullable DateTime AssignDate column, built the same way as
        /// RoleIDSort.
        /// </summary>
        public class AssignDateSort : SortNode
        {
            public AssignDateSort():base() { }
            
            public AssignDateSort(bool nullable, bool wrapped, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            
            public AssignDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }
            
            public override SortNode CreateNode()
            {
                return new AssignDateSort();
            }
            
            public override string Name
            {
                get { return "AssignDate"; }
            }
            
            public override string Property
            {
                get { return "AssignDate"; }
            }
            
            public override SortNode Next
            {
                get { return null; }
                set { }
            }
            
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                this.Append<T>(ref Enum, out next, out Suc);

                if(next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);            
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                // The lambda is typed to DateTime to match the column's type.
                System.Linq.Expressions.Expression<Func<T, System.DateTime>> keys; 
                System.Linq.Expressions.ParameterExpression p;
                            
                if(this.Provider.p == null)
                    p = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                else
                    p = this.Provider.p;

                Func<T, System.DateTime> f;

                if(this.Provider.Accessor == null)
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(p, "AssignDate"), 
                        p) as System.Linq.Expressions.Expression<Func<T, System.DateTime>>;
                }
                else
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(
                                        this.Provider.Accessor, 
                                        "AssignDate"), 
                        p) as System.Linq.Expressions.Expression<Func<T, System.DateTime>>;              
                }

                // Compiled once per Append call for in-memory sequences.
                f = keys.Compile();

                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }
            }

            /// <summary>
            /// Navigation entry point: the key becomes cac.AssignDate.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                this.Provider.p = p;

                var keys = System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(cac, "AssignDate"), 
                    p) as System.Linq.Expressions.Expression<Func<T, System.DateTime>>;   
       
                var f = keys.Compile();

                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }        
            }

            /// <summary>
            /// Writes the AssignDate column in this node's direction.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string conj = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(conj + rspecs.mapSchema("dbo") + rspecs._elq + "UsersInRoles" + rspecs._erq + "." + rspecs._elq + "AssignDate" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(conj + sqlexpr.CurrentPath + rspecs._elq + "AssignDate" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }
            
            /// <summary>
            /// The candidates after AssignDate exclude AssignDate itself.
            /// </summary>
            protected override void loadOptions()
            {            
                List<SortNode> nodes = new List<SortNode>(new SortNode[]{
                    new RoleIDSort(false, false, false, false),
                    new UserIDSort(false, false, false, false),
                    new SubPrioritySort(false, false, false, false),
                    new LastModifiedSort(true, true, false, false),
                    new AdminIDSort(true, false, false, false),
                });
                
                nodes.AddRange(new SortNode[]{
                        new RoleRefSort(false, false, false),
                        new User_UserIDSort(false, false, false),
                        new User_AdminIDSort(true, false, false),
                    });
                
                SortNode node;

                if(!this.IsTopChain)
                {
                    foreach(SortNode skt in nodes)
                    {
                        node = skt;
                        node.IsTopChain = false;
                    }
                    
                    if(PrevBy != null)
                    {
                        foreach(SortNode atok in PrevBy.ThenBys) 
                        {
                            node = atok;
                            
                            if(node is CurrTableSortBase)
                            {
                                nodes.Add(node);
                                break;
                            }
                        }
                    }
                }
                                
                this._thenBys = nodes.ToArray();
            }
        }
        
        /// <summary>
        /// Sort step on the integer SubPriority column, built the same way as RoleIDSort.
        /// </summary>
        public class SubPrioritySort : SortNode
        {
            public SubPrioritySort():base() { }
            
            public SubPrioritySort(bool nullable, bool wrapped, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            
            public SubPrioritySort(bool nullable, bool wrapped, bool isbool, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }
            
            public override SortNode CreateNode()
            {
                return new SubPrioritySort();
            }
            
            public override string Name
            {
                get { return "SubPriority"; }
            }
            
            public override string Property
            {
                get { return "SubPriority"; }
            }
            
            public override SortNode Next
            {
                get { return null; }
                set { }
            }
            
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                this.Append<T>(ref Enum, out next, out Suc);

                if(next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);            
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                // The lambda is typed to int to match the column.
                System.Linq.Expressions.Expression<Func<T, int>> keys; 
                System.Linq.Expressions.ParameterExpression p;
                            
                if(this.Provider.p == null)
                    p = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                else
                    p = this.Provider.p;

                Func<T, int> f;

                if(this.Provider.Accessor == null)
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(p, "SubPriority"), 
                        p) as System.Linq.Expressions.Expression<Func<T, int>>;
                }
                else
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(
                                        this.Provider.Accessor, 
                                        "SubPriority"), 
                        p) as System.Linq.Expressions.Expression<Func<T, int>>;              
                }

                f = keys.Compile();

                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }
            }

            /// <summary>
            /// Navigation entry point: the key becomes cac.SubPriority.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                this.Provider.p = p;

                var keys = System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(cac, "SubPriority"), 
                    p) as System.Linq.Expressions.Expression<Func<T, int>>;   
       
                var f = keys.Compile();

                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }        
            }

            /// <summary>
            /// Writes the SubPriority column in this node's direction.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string conj = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(conj + rspecs.mapSchema("dbo") + rspecs._elq + "UsersInRoles" + rspecs._erq + "." + rspecs._elq + "SubPriority" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(conj + sqlexpr.CurrentPath + rspecs._elq + "SubPriority" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }
            
            /// <summary>
            /// The candidates after SubPriority exclude SubPriority itself.
            /// </summary>
            protected override void loadOptions()
            {            
                List<SortNode> nodes = new List<SortNode>(new SortNode[]{
                    new RoleIDSort(false, false, false, false),
                    new UserIDSort(false, false, false, false),
                    new AssignDateSort(false, false, false, false),
                    new LastModifiedSort(true, true, false, false),
                    new AdminIDSort(true, false, false, false),
                });
                
                nodes.AddRange(new SortNode[]{
                        new RoleRefSort(false, false, false),
                        new User_UserIDSort(false, false, false),
                        new User_AdminIDSort(true, false, false),
                    });
                
                SortNode node;

                if(!this.IsTopChain)
                {
                    foreach(SortNode skt in nodes)
                    {
                        node = skt;
                        node.IsTopChain = false;
                    }
                    
                    if(PrevBy != null)
                    {
                        foreach(SortNode atok in PrevBy.ThenBys) 
                        {
                            node = atok;
                            
                            if(node is CurrTableSortBase)
                            {
                                nodes.Add(node);
                                break;
                            }
                        }
                    }
                }
                                
                this._thenBys = nodes.ToArray();
            }
        }
        
        /// <summary>
        /// Sort step on the nullable DateTime LastModified column. The options build it with the
        /// nullable and null-wrapped flags set.
        /// </summary>
        public class LastModifiedSort : SortNode
        {
            public LastModifiedSort():base() { }
            
            public LastModifiedSort(bool nullable, bool wrapped, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            
            public LastModifiedSort(bool nullable, bool wrapped, bool isbool, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }
            
            public override SortNode CreateNode()
            {
                return new LastModifiedSort();
            }
            
            public override string Name
            {
                get { return "LastModified"; }
            }
            
            public override string Property
            {
                get { return "LastModified"; }
            }
            
            public override SortNode Next
            {
                get { return null; }
                set { }
            }
            
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                this.Append<T>(ref Enum, out next, out Suc);

                if(next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);            
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                // The lambda is typed to Nullable<DateTime>, so rows without a value still get a
                // key.
                System.Linq.Expressions.Expression<Func<T, System.Nullable<System.DateTime>>> keys; 
                System.Linq.Expressions.ParameterExpression p;
                            
                if(this.Provider.p == null)
                    p = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                else
                    p = this.Provider.p;

                Func<T, System.Nullable<System.DateTime>> f;

                if(this.Provider.Accessor == null)
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(p, "LastModified"), 
                        p) as System.Linq.Expressions.Expression<Func<T, System.Nullable<System.DateTime>>>;
                }
                else
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(
                                        this.Provider.Accessor, 
                                        "LastModified"), 
                        p) as System.Linq.Expressions.Expression<Func<T, System.Nullable<System.DateTime>>>;              
                }

                f = keys.Compile();

                // In memory, the default comparer ranks null before any date in ascending order
                // and after all of them in descending order.
                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }
            }

            /// <summary>
            /// Navigation entry point: the key becomes cac.LastModified.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                this.Provider.p = p;

                var keys = System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(cac, "LastModified"), 
                    p) as System.Linq.Expressions.Expression<Func<T, System.Nullable<System.DateTime>>>;   
       
                var f = keys.Compile();

                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }        
            }

            /// <summary>
            /// Writes the LastModified column; where nulls fall in the SQL order is up to the
            /// database.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string conj = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(conj + rspecs.mapSchema("dbo") + rspecs._elq + "UsersInRoles" + rspecs._erq + "." + rspecs._elq + "LastModified" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(conj + sqlexpr.CurrentPath + rspecs._elq + "LastModified" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }
            
            /// <summary>
            /// The candidates after LastModified exclude LastModified itself.
            /// </summary>
            protected override void loadOptions()
            {            
                List<SortNode> nodes = new List<SortNode>(new SortNode[]{
                    new RoleIDSort(false, false, false, false),
                    new UserIDSort(false, false, false, false),
                    new AssignDateSort(false, false, false, false),
                    new SubPrioritySort(false, false, false, false),
                    new AdminIDSort(true, false, false, false),
                });
                
                nodes.AddRange(new SortNode[]{
                        new RoleRefSort(false, false, false),
                        new User_UserIDSort(false, false, false),
                        new User_AdminIDSort(true, false, false),
                    });
                
                SortNode node;

                if(!this.IsTopChain)
                {
                    foreach(SortNode skt in nodes)
                    {
                        node = skt;
                        node.IsTopChain = false;
                    }
                    
                    if(PrevBy != null)
                    {
                        foreach(SortNode atok in PrevBy.ThenBys) 
                        {
                            node = atok;
                            
                            if(node is CurrTableSortBase)
                            {
                                nodes.Add(node);
                                break;
                            }
                        }
                    }
                }
                                
                this._thenBys = nodes.ToArray();
            }
        }
        
        /// <summary>
        /// Sort step on the string AdminID column, which can be null.
        /// </summary>
        public class AdminIDSort : SortNode
        {
            public AdminIDSort():base() { }
            
            public AdminIDSort(bool nullable, bool wrapped, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }
            
            public AdminIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed )
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }
            
            public override SortNode CreateNode()
            {
                return new AdminIDSort();
            }
            
            public override string Name
            {
                get { return "AdminID"; }
            }
            
            public override string Property
            {
                get { return "AdminID"; }
            }
            
            public override SortNode Next
            {
                get { return null; }
                set { }
            }
            
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                this.Append<T>(ref Enum, out next, out Suc);

                if(next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);            
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                // The lambda is typed to string, matching AdminID.
                System.Linq.Expressions.Expression<Func<T, string>> keys; 
                System.Linq.Expressions.ParameterExpression p;
                            
                if(this.Provider.p == null)
                    p = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                else
                    p = this.Provider.p;

                Func<T, string> f;

                if(this.Provider.Accessor == null)
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(p, "AdminID"), 
                        p) as System.Linq.Expressions.Expression<Func<T, string>>;
                }
                else
                {
                    keys = System.Linq.Expressions.Expression.Lambda(
                        System.Linq.Expressions.Expression.PropertyOrField(
                                        this.Provider.Accessor, 
                                        "AdminID"), 
                        p) as System.Linq.Expressions.Expression<Func<T, string>>;              
                }

                f = keys.Compile();

                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }
            }

            /// <summary>
            /// Navigation entry point: the key becomes cac.AdminID.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = this;
                
                bool IsAsc = Asc.HasValue ? Asc.Value : this.Ascending;            
                
                this.Provider.p = p;

                var keys = System.Linq.Expressions.Expression.Lambda(
                    System.Linq.Expressions.Expression.PropertyOrField(cac, "AdminID"), 
                    p) as System.Linq.Expressions.Expression<Func<T, string>>;   
       
                var f = keys.Compile();

                if(Enum is System.Linq.IOrderedQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(keys);
                    else
                        Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(keys);
                }
                else if(Enum is System.Linq.IQueryable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(keys);
                    else
                        Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(keys);
                }
                else if(Enum is System.Linq.IOrderedEnumerable<T>)
                {
                    if(IsAsc)
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(f);
                    else
                        Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(f);
                }
                else
                {
                    if(IsAsc)
                        Enum = Enum.OrderBy(f);
                    else
                        Enum = Enum.OrderByDescending(f);
                }        
            }

            /// <summary>
            /// Writes the AdminID column in this node's direction.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                string conj = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if(!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(conj + rspecs.mapSchema("dbo") + rspecs._elq + "UsersInRoles" + rspecs._erq + "." + rspecs._elq + "AdminID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(conj + sqlexpr.CurrentPath + rspecs._elq + "AdminID" + rspecs._erq + " " + (this.Ascending ? "ASC" : "DESC"));
            }
            
            /// <summary>
            /// The candidates after AdminID exclude AdminID itself but still include the
            /// User_AdminID navigation.
            /// </summary>
            protected override void loadOptions()
            {            
                List<SortNode> nodes = new List<SortNode>(new SortNode[]{
                    new RoleIDSort(false, false, false, false),
                    new UserIDSort(false, false, false, false),
                    new AssignDateSort(false, false, false, false),
                    new SubPrioritySort(false, false, false, false),
                    new LastModifiedSort(true, true, false, false),
                });
                
                nodes.AddRange(new SortNode[]{
                        new RoleRefSort(false, false, false),
                        new User_UserIDSort(false, false, false),
                        new User_AdminIDSort(true, false, false),
                    });
                
                SortNode node;

                if(!this.IsTopChain)
                {
                    foreach(SortNode skt in nodes)
                    {
                        node = skt;
                        node.IsTopChain = false;
                    }
                    
                    if(PrevBy != null)
                    {
                        foreach(SortNode atok in PrevBy.ThenBys) 
                        {
                            node = atok;
                            
                            if(node is CurrTableSortBase)
                            {
                                nodes.Add(node);
                                break;
                            }
                        }
                    }
                }
                                
                this._thenBys = nodes.ToArray();
            }
        }
      
        /// <summary>
        /// Navigation step from UsersInRole to its Role. It orders nothing itself: it extends the
        /// member-access expression by RoleRef and lets Next, a sort node of the Role set, append
        /// the actual key. In SQL it registers a join from UsersInRoles.RoleID to Roles.ID and
        /// switches the column path to that join.
        /// </summary>
        public class RoleRefSort : SortNode
        {
            /// <summary>
            /// Copied along with the node by CreateCopy.
            /// </summary>
            protected RoleRepoBase set = null;
            
            public RoleRefSort():base()
            {
                // Marked as entity access and never top chain, so the editor offers Role members
                // after it and the key tie-breakers skip anything behind it.
                this.IsEntityAccess = true;
                this.IsTopChain = false;
            }
            
            public RoleRefSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsEntityAccess = true;
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
                this.IsTopChain = false;
            }
            
            public override SortNode CreateNode()
            {
                return new RoleRefSort();
            }

            public override SortNode CreateCopy()
            {
                SortNode theCopy = base.CreateCopy();
                (theCopy as RoleRefSort).set = this.set;
                return theCopy;
            }

            public override string Name
            {
                get { return "RoleRef"; }
            }
            
            public override string Property
            {
                get { return "RoleRef"; }
            }

            /// <summary>
            /// Next is the Role sort node chosen after this navigation; it is null until set.
            /// </summary>
            private SortNode _next = null;
            
            public override SortNode Next
            {
                get { return _next; }
                set { _next = value; }
            }
            
            /// <summary>
            /// next is null when no Role member has been chosen, and then nothing follows.
            /// </summary>
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                this.Append<T>(ref Enum, out next, out Suc);

                if(next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);            
            }
            
            /// <summary>
            /// Builds p.RoleRef, or Accessor.RoleRef when already behind a navigation, gives Next
            /// both p and that expression, and lets Next append its ordering on a member of RoleRef
            /// such as d.RoleRef.X; the node reached comes back through next. Without Next, no
            /// ordering is added and Suc stays true.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = null;
            
                if(this.Next != null)
                {
                    System.Linq.Expressions.Expression source;
                    System.Linq.Expressions.ParameterExpression p;
                
                    if(this.Provider.p == null)
                        p = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                    else
                        p = this.Provider.p;
        
                    if(this.Provider.Accessor == null)
                    {
                        source = System.Linq.Expressions.Expression.PropertyOrField(p, "RoleRef");
                    }
                    else
                    {
                        source = System.Linq.Expressions.Expression.PropertyOrField(this.Provider.Accessor, "RoleRef");
                    }
        
                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = source;
                    this.Next.Append<T>(p, source, ref Enum, Asc, out next, out Suc);
                }
            }
            
            /// <summary>
            /// Nested navigation: records p and the incoming access on this provider, extends the
            /// access by RoleRef, and passes the longer path to Next.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = null;
            
                if(this.Next != null)
                {                
                    this.Provider.p = p;
                    this.Provider.Accessor = cac;
                    cac = System.Linq.Expressions.Expression.PropertyOrField(cac, "RoleRef");
                    
                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = cac;
                    this.Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }        
            }
            
            /// <summary>
            /// Finds or creates the join for RoleRef at the current level: among the roots when no
            /// join is current, otherwise among the current join's children, so the same navigation
            /// used twice shares one join. It then makes that join current and sets the column path
            /// to the join's reference path, with its parts joined by '_', plus a dot.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo leaf;

                if(joins.CurrentRef == null)
                {
                    leaf = joins.RefRoots.Where(d=>d.MemberRef == "RoleRef").SingleOrDefault();
                    
                    if(leaf == null)
                    {
                        leaf = new SetRefInfo();
                        
                        // The join pairs Roles.ID with UsersInRoles.RoleID, both in the mapped dbo
                        // schema.
                        leaf.JointSetPath_ = rspecs.mapSchema("dbo");
                        leaf.JointSetName_ = "Roles";
                        leaf.JointKeys_ = new string[]{ "ID" };
                        leaf.CurrSetPath_ = rspecs.mapSchema("dbo");
                        leaf.CurrSetName_ = "UsersInRoles";
                        leaf.CurrKeys_ = new string[]{ "RoleID" };
                        leaf.MemberRef = "RoleRef";
                                
                        joins.RefRoots.Add(leaf);   
                    }
                }
                else
                {
                    leaf = joins.CurrentRef.ChildRefs.Where(d=>d.MemberRef == "RoleRef").SingleOrDefault();
                     
                    if(leaf == null)
                    {
                        leaf = new SetRefInfo();
                        
                        leaf.JointSetPath_ = rspecs.mapSchema("dbo");
                        leaf.JointSetName_ = "Roles";
                        leaf.JointKeys_ = new string[]{ "ID" };
                        leaf.CurrSetPath_ = rspecs.mapSchema("dbo");
                        leaf.CurrSetName_ = "UsersInRoles";
                        leaf.CurrKeys_ = new string[]{ "RoleID" };
                        leaf.MemberRef = "RoleRef";
                                        
                        joins.CurrentRef.ChildRefs.Add(leaf);                    
                        // A child join records its parent join.
                        leaf.ParentRef = joins.CurrentRef;                
                    }                
                }
                
                joins.CurrentRef = leaf;
                
                sqlexpr.CurrentPath = leaf.GetRefPath("_") + ".";
                // From here on, column ToSql calls write CurrentPath instead of the UsersInRoles
                // table name.
                sqlexpr.PathAppended = true;
            }
            
            /// <summary>
            /// The then-by candidates are the Role set's top-level sort options, marked as not top
            /// chain because they are reached through this navigation.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortToken> rpnodes = RoleRepoBase.GetSortOptions(true);
                List<SortNode> nds = new List<SortNode>();

                foreach(SortToken atok in rpnodes)
                {
                    nds.Add(atok.Node);
                    atok.Node.IsTopChain = false;
                }

                _thenBys = nds.ToArray();            
            }
        }
        
        /// <summary>
        /// Navigation from UsersInRole to the User referenced by UserID. It works like RoleRefSort
        /// and joins Users.ID to UsersInRoles.UserID.
        /// </summary>
        public class User_UserIDSort : SortNode
        {
            protected UserRepoBase set = null;
            
            public User_UserIDSort():base()
            {
                this.IsEntityAccess = true;
                this.IsTopChain = false;
            }
            
            public User_UserIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsEntityAccess = true;
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
                this.IsTopChain = false;
            }
            
            public override SortNode CreateNode()
            {
                return new User_UserIDSort();
            }

            public override SortNode CreateCopy()
            {
                SortNode theCopy = base.CreateCopy();
                (theCopy as User_UserIDSort).set = this.set;
                return theCopy;
            }

            public override string Name
            {
                get { return "User_UserID"; }
            }
            
            public override string Property
            {
                get { return "User_UserID"; }
            }

            /// <summary>
            /// The User sort node chosen after this navigation.
            /// </summary>
            private SortNode _next = null;
            
            public override SortNode Next
            {
                get { return _next; }
                set { _next = value; }
            }
            
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                this.Append<T>(ref Enum, out next, out Suc);

                if(next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);            
            }
            
            /// <summary>
            /// Builds p.User_UserID, or Accessor.User_UserID behind another navigation, and lets
            /// Next append its ordering on a member of that User.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = null;
            
                if(this.Next != null)
                {
                    System.Linq.Expressions.Expression source;
                    System.Linq.Expressions.ParameterExpression p;
                
                    if(this.Provider.p == null)
                        p = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                    else
                        p = this.Provider.p;
        
                    if(this.Provider.Accessor == null)
                    {
                        source = System.Linq.Expressions.Expression.PropertyOrField(p, "User_UserID");
                    }
                    else
                    {
                        source = System.Linq.Expressions.Expression.PropertyOrField(this.Provider.Accessor, "User_UserID");
                    }
        
                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = source;
                    this.Next.Append<T>(p, source, ref Enum, Asc, out next, out Suc);
                }
            }
            
            /// <summary>
            /// Nested navigation: extends the incoming access by User_UserID before handing it to
            /// Next.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = null;
            
                if(this.Next != null)
                {                
                    this.Provider.p = p;
                    this.Provider.Accessor = cac;
                    cac = System.Linq.Expressions.Expression.PropertyOrField(cac, "User_UserID");
                    
                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = cac;
                    this.Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }        
            }
            
            /// <summary>
            /// MemberRef User_UserID keeps this join apart from the AdminID join to the same Users
            /// table.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo leaf;

                if(joins.CurrentRef == null)
                {
                    leaf = joins.RefRoots.Where(d=>d.MemberRef == "User_UserID").SingleOrDefault();
                    
                    if(leaf == null)
                    {
                        leaf = new SetRefInfo();
                        
                        leaf.JointSetPath_ = rspecs.mapSchema("dbo");
                        // Joins Users.ID to UsersInRoles.UserID.
                        leaf.JointSetName_ = "Users";
                        leaf.JointKeys_ = new string[]{ "ID" };
                        leaf.CurrSetPath_ = rspecs.mapSchema("dbo");
                        leaf.CurrSetName_ = "UsersInRoles";
                        leaf.CurrKeys_ = new string[]{ "UserID" };
                        leaf.MemberRef = "User_UserID";
                                
                        joins.RefRoots.Add(leaf);   
                    }
                }
                else
                {
                    leaf = joins.CurrentRef.ChildRefs.Where(d=>d.MemberRef == "User_UserID").SingleOrDefault();
                     
                    if(leaf == null)
                    {
                        leaf = new SetRefInfo();
                        
                        leaf.JointSetPath_ = rspecs.mapSchema("dbo");
                        leaf.JointSetName_ = "Users";
                        leaf.JointKeys_ = new string[]{ "ID" };
                        leaf.CurrSetPath_ = rspecs.mapSchema("dbo");
                        leaf.CurrSetName_ = "UsersInRoles";
                        leaf.CurrKeys_ = new string[]{ "UserID" };
                        leaf.MemberRef = "User_UserID";
                                        
                        joins.CurrentRef.ChildRefs.Add(leaf);                    
                        leaf.ParentRef = joins.CurrentRef;                
                    }                
                }
                
                joins.CurrentRef = leaf;
                
                sqlexpr.CurrentPath = leaf.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }
            
            /// <summary>
            /// The then-by candidates are the User set's top-level sort options.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortToken> rpnodes = UserRepoBase.GetSortOptions(true);
                List<SortNode> nds = new List<SortNode>();

                foreach(SortToken atok in rpnodes)
                {
                    nds.Add(atok.Node);
                    atok.Node.IsTopChain = false;
                }

                _thenBys = nds.ToArray();            
            }
        }
        
        /// <summary>
        /// Navigation to the User referenced by AdminID. It works like the other navigations, and
        /// its join pairs Users.ID with UsersInRoles.AdminID.
        /// </summary>
        public class User_AdminIDSort : SortNode
        {
            protected UserRepoBase set = null;
            
            public User_AdminIDSort():base()
            {
                this.IsEntityAccess = true;
                this.IsTopChain = false;
            }
            
            public User_AdminIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsEntityAccess = true;
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
                this.IsTopChain = false;
            }
            
            public override SortNode CreateNode()
            {
                return new User_AdminIDSort();
            }

            public override SortNode CreateCopy()
            {
                SortNode theCopy = base.CreateCopy();
                (theCopy as User_AdminIDSort).set = this.set;
                return theCopy;
            }

            public override string Name
            {
                get { return "User_AdminID"; }
            }
            
            public override string Property
            {
                get { return "User_AdminID"; }
            }

            /// <summary>
            /// The User sort node chosen after this navigation.
            /// </summary>
            private SortNode _next = null;
            
            public override SortNode Next
            {
                get { return _next; }
                set { _next = value; }
            }
            
            public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                this.Append<T>(ref Enum, out next, out Suc);

                if(next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }
            
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                this.Append<T>(ref Enum, null, out next, out Suc);            
            }
            
            /// <summary>
            /// Builds p.User_AdminID, or Accessor.User_AdminID, and lets Next append its ordering
            /// on a member of that User.
            /// </summary>
            public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = null;
            
                if(this.Next != null)
                {
                    System.Linq.Expressions.Expression source;
                    System.Linq.Expressions.ParameterExpression p;
                
                    if(this.Provider.p == null)
                        p = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
                    else
                        p = this.Provider.p;
        
                    if(this.Provider.Accessor == null)
                    {
                        source = System.Linq.Expressions.Expression.PropertyOrField(p, "User_AdminID");
                    }
                    else
                    {
                        source = System.Linq.Expressions.Expression.PropertyOrField(this.Provider.Accessor, "User_AdminID");
                    }
        
                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = source;
                    this.Next.Append<T>(p, source, ref Enum, Asc, out next, out Suc);
                }
            }
            
            /// <summary>
            /// Nested navigation: extends the incoming access by User_AdminID before handing it to
            /// Next.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                
                next = null;
            
                if(this.Next != null)
                {                
                    this.Provider.p = p;
                    this.Provider.Accessor = cac;
                    cac = System.Linq.Expressions.Expression.PropertyOrField(cac, "User_AdminID");
                    
                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = cac;
                    this.Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }        
            }
            
            /// <summary>
            /// Because the MemberRef is different, sorting on both User navigations produces two
            /// joins to Users, one for each key column.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo leaf;

                if(joins.CurrentRef == null)
                {
                    leaf = joins.RefRoots.Where(d=>d.MemberRef == "User_AdminID").SingleOrDefault();
                    
                    if(leaf == null)
                    {
                        leaf = new SetRefInfo();
                        
                        leaf.JointSetPath_ = rspecs.mapSchema("dbo");
                        leaf.JointSetName_ = "Users";
                        leaf.JointKeys_ = new string[]{ "ID" };
                        leaf.CurrSetPath_ = rspecs.mapSchema("dbo");
                        leaf.CurrSetName_ = "UsersInRoles";
                        // The joining column here is AdminID, not UserID.
                        leaf.CurrKeys_ = new string[]{ "AdminID" };
                        leaf.MemberRef = "User_AdminID";
                                
                        joins.RefRoots.Add(leaf);   
                    }
                }
                else
                {
                    leaf = joins.CurrentRef.ChildRefs.Where(d=>d.MemberRef == "User_AdminID").SingleOrDefault();
                     
                    if(leaf == null)
                    {
                        leaf = new SetRefInfo();
                        
                        leaf.JointSetPath_ = rspecs.mapSchema("dbo");
                        leaf.JointSetName_ = "Users";
                        leaf.JointKeys_ = new string[]{ "ID" };
                        leaf.CurrSetPath_ = rspecs.mapSchema("dbo");
                        leaf.CurrSetName_ = "UsersInRoles";
                        leaf.CurrKeys_ = new string[]{ "AdminID" };
                        leaf.MemberRef = "User_AdminID";
                                        
                        joins.CurrentRef.ChildRefs.Add(leaf);                    
                        leaf.ParentRef = joins.CurrentRef;                
                    }                
                }
                
                joins.CurrentRef = leaf;
                
                sqlexpr.CurrentPath = leaf.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }
            
            /// <summary>
            /// The then-by candidates are the User set's top-level sort options, the same as for
            /// the UserID navigation.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortToken> rpnodes = UserRepoBase.GetSortOptions(true);
                List<SortNode> nds = new List<SortNode>();

                foreach(SortToken atok in rpnodes)
                {
                    nds.Add(atok.Node);
                    atok.Node.IsTopChain = false;
                }

                _thenBys = nds.ToArray();            
            }
        }
        #endregion UsersInRoleSortNodes
    }
    #endregion UsersInRoleRepos
}
