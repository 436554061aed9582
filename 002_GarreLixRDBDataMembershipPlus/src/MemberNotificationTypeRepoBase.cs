/*
 * Builds sorted, filtered, paged queries over MemberNotificationType entities, both as LINQ
 * pipelines and as SQL ORDER BY and WHERE text. Token lists from an expression bar become a chain
 * of SortTokens: a first key, then ThenBys and asc or desc. NextSorters and NextFilters offer the
 * tokens that may come next, and GetRepoQuery hands the parsed filter to the lead token's
 * QueryProvider. Each QueryProvider subclass orders its Source by one column, adds secondary keys
 * and the chained ThenBy, then ANDs a condition relative to the last item with the user filter and
 * a static global filter. InitQuery must run again after InitGlobalFilter for a provider's filter
 * to include the new global condition.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using System.Collections.Generic;
using System.Collections;

using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    #region  MemberNotificationTypeRepoBase

    /// <summary>
    /// Abstract entity-set base: concrete repositories implement the Repo* members against storage.
    /// The static helpers here parse order and filter tokens and are the same for every
    /// implementation.
    /// </summary>
    public abstract class MemberNotificationTypeRepoBase : IJointSet
    {
        private MembershipPlusRepoBase _RDBContext;

        public abstract string NextJoin(string membname, string psetid);
        public abstract bool RepoDoesExist(CallContext cntx);
        public abstract MemberNotificationTypeUpdateResult RepoAddOrUpdate(CallContext cntx, MemberNotificationType entity);
        public abstract void RepoRemove(CallContext cntx, MemberNotificationType entity);
        public abstract MemberNotificationType RepoLookupByKey(CallContext cntx, int _ID);
        public abstract MemberNotificationType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
        public abstract List<MemberNotificationType> RepoLookupByNature(CallContext cntx, int _ID);
        public abstract IEnumerable<MemberNotification> RepoQueryLowerMemberNotifications(CallContext cntx, MemberNotificationType entity, SortToken queryptr);
        public abstract IEnumerable<MemberNotification> RepoQueryAllLowerMemberNotifications(CallContext cntx, MemberNotificationType entity, SortToken queryptr);
        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
        public abstract IEnumerable<MemberNotificationType> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
        public abstract IEnumerable<MemberNotificationType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
        public abstract MemberNotificationTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, MemberNotificationType prevlast, int? maxblocks = null);
        public abstract IEnumerable<MemberNotificationType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, MemberNotificationType prevlast);

        public MembershipPlusRepoBase RDBContext
        {
            get
            {
                return _RDBContext;
            }
            set
            {
                _RDBContext = value;    
            }
        }

        /// <summary>
        /// Returns the lead (first) sort token, not the last one chained, and installs the filter
        /// on that token's provider. With a null qexpr the ID option is used and only the set
        /// filter, if any, applies.
        /// </summary>
        public SortToken GetRepoQuery(QueryExpresion qexpr , MemberNotificationTypeSet set)
        {
            SortToken root;
            List<SortToken> qps;

            if (qexpr == null)
            {
                qps = GetSortOptions();
                // SingleOrDefault gives null when no option is named ID and throws when several
                // are.
                root = qps.Where(d => d.Name == "ID").SingleOrDefault(); 
            }
            else
                BuildSorter(qexpr.OrderTks, out root);
            

            IExpressionNode filter = new MemberNotificationTypeFilter();
            string filterstr = "";
            // Filter token names are joined with single spaces, so tokens a, b, c become "a b c".
            if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
            {
                foreach (var tk in qexpr.FilterTks)
                    filterstr += (filterstr == "" ? "" : " ") + tk.TkName;
            }
            // The set filter is ANDed on: user text U and set filter S give "( U ) && ( S )"; with
            // no user text, S is used alone.
            if (!string.IsNullOrEmpty(set.SetFilter))
            {
                if (string.IsNullOrEmpty(filterstr))
                    filterstr = set.SetFilter;
                else
                    filterstr = "( " + filterstr + " ) && ( " + set.SetFilter + " )";
            }
            if (filterstr != "")
            {
                // ParseBlock must return the very node passed in for the whole text to count as
                // parsed; any other result raises.
                var expr = root.Provider.ParseBlock(filter, filterstr);
                if (expr != filter)
                    throw new Exception("filter expression error");
                ((root.Provider as MemberNotificationTypeRepoBase.QueryProvider)).InitQuery(filter);
            }

            return root;
        }

        /// <summary>
        /// Lists the top-level sort keys: one ordered by ID with no secondary keys, and one ordered
        /// by TypeName with ID as its secondary key.
        /// </summary>
        public static List<SortToken> GetSortOptions(bool BackTracking = false)
        {
            List<SortToken> keys = new List<SortToken>();
            List<SortToken> backtraklist = new List<SortToken>();

            // This ID token goes only into the backtrack list, never into keys.
            var tk = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false),0);
            backtraklist.Add(tk);
            
            // This ID token is both a top-level key and a backtrack target.
            tk = new SortToken(new QueryFromID(new string[0]), new IDSort(false, false, false),1);
            keys.Add(tk);
            backtraklist.Add(tk);

            // The string array names secondary keys that GenQuery and RepoSqlQuery apply after
            // TypeName, so rows with equal TypeName are ordered by ID.
            tk = new SortToken(new QueryFromTypeName(new string[]{"ID"}), new TypeNameSort(false, false, false),2);
            keys.Add(tk);
            


            // The CurrentTable option is added only on request, and it wraps both ID tokens from
            // the backtrack list.
            if (BackTracking)
                keys.Add(new SortToken(new CurrentTableQueryProvider(backtraklist.ToArray()), new CurrTableSort(), 3));

            return keys;
        }

        /// <summary>
        /// Removes comma tokens in place and changes the caller's list. j advances only past kept
        /// tokens, so [A, ",", B] becomes [A, B] after three passes.
        /// </summary>
        static void trimOrderExpr(List<QToken> l)
        {
            int c = l.Count;
            for (int i = 0, j = 0; i < c; i++)
            {
                if (l[j].TkName.Trim() == ",")
                    l.RemoveAt(j);
                else
                    j++;
            }
        }
        /// <summary>
        /// Returns the last selected token and sets lead to the first one; GetRepoQuery and
        /// NextFilters work with lead.
        /// </summary>
        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
            bool IsDir;
            return _buildSorter(sorters, out IsDir, out lead);
        }
        /// <summary>
        /// Walks the tokens as a small state machine. The first token must name a top-level option,
        /// asc or desc in any case sets the current token's direction, and any other token must
        /// name a ThenBy of the current token; unknown names throw. IsDir tells whether the final
        /// token was a direction, and an empty list returns null with lead null. Example: "TypeName
        /// , ID desc" trims to TypeName ID desc; if TypeName offers an ID ThenBy, lead is TypeName
        /// and the result is that ID token with Directions[1].
        /// </summary>
        public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
        {
            lead = null;
            SortToken root = null;
            var keys = new List<SortToken>();
            // From here on, the caller's list no longer holds its comma tokens.
            trimOrderExpr(sorters);
            IsDir = false;
            for (int i = 0; i < sorters.Count; i++)
            {
                if (i == 0)
                {
                    keys = GetSortOptions();
                    root = keys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();	//root block
                    if (root == null)
                        throw new Exception("sort syntax error");
                    
                    lead = root;
                    continue;
                }

                if (((sorters[i].TkName).ToLower() == "asc") || ((sorters[i].TkName).ToLower() == "desc")) // direction
                {
                    // Directions[0] is used for asc and Directions[1] for desc.
                    root.CurrDir = ((sorters[i].TkName).ToLower() == "asc") ? root.Directions[0] : root.Directions[1];
                    IsDir = true;
                    continue;
                }

                // Each further name must be among the current token's ThenBys, so keys are
                // accepted only in the sequence the chain allows.
                root = root.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();	//switch curr state
                if (root == null)
                    throw new Exception("sort syntax error");
                IsDir = false;
            }
            // Only the final token is flagged as selected.
            if (root != null)
                root.IsNodeSelected = true;

            return root;
        }

        /// <summary>
        /// Computes the completion choices for the order part of the expression bar. Right after a
        /// key name, only asc and desc are offered. At the start, after a direction, or after an
        /// entity-access key, the next keys are offered instead, and the expression may be closed
        /// once a lead key exists.
        /// </summary>
        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken root, lead;
            bool IsDir;
            root = _buildSorter(sorters, out IsDir, out lead);

            bool IsEntityIn = false;
            IEnumerable<SortToken> options;
            if (root == null)
                options = GetSortOptions();
            else
            {
                options = root.ThenBys;
                IsEntityIn = root.IsEntityAccess;
            }

            var kl = new List<QToken>();
            TokenOptions sop = new TokenOptions() { Hint = "", CanBeClosed = false, Options = new List<QToken>() };
            QToken tk;
            if (root == null || IsDir || root.IsEntityAccess)
            {
                foreach (var k in options)
                {
                    // After an entity-access token, current-table options are left out, so no
                    // current-table step is offered directly after one.
                    if (IsEntityIn && k.Node is CurrTableSortBase)
                    {
                    }
                    else
                    {
                        tk = new QToken();
                        tk.TkName = k.Name;
                        // Current-table options are shown as "this" rather than by their label.
                        if (k.Node is CurrTableSortBase)
                            tk.DisplayAs = "this";
                        else
                            tk.DisplayAs = k.DisplayLabel;
                        tk.IsEntityAccess = k.IsEntityAccess;
                        sop.Options.Add(tk);
                    }
                }

                if (lead != null)
                {
                    // The expression text shown so far is taken from the lead token.
                    sop.CurrentExpr = lead.SortExprCode;
                    sop.CanBeClosed = true;
                }
                
            }
            else // asc | desc
            {
                // Direction choices get localized labels but keep the fixed names asc and desc
                // that _buildSorter recognizes.
                tk = new QToken();
                tk.TkName = "asc";
                tk.DisplayAs = StringResources.Ascending;
                tk.IsExternal = true;
                sop.Options.Add(tk);

                tk = new QToken();
                tk.TkName = "desc";
                tk.DisplayAs = StringResources.Descending;
                tk.IsExternal = true;
                sop.Options.Add(tk);
            }

            return sop;
        }

        /// <summary>
        /// Computes the completion choices for the filter part. The order tokens pick the provider
        /// whose parser reads the filter tokens, and tkstr, the partial next token, is matched
        /// against what may follow. qexpr, both token lists and at least one order token are
        /// required, since they are dereferenced without checks.
        /// </summary>
        public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {
            SortToken root;
            // root receives the lead token here.
            BuildSorter(qexpr.OrderTks, out root);
            var cexpr = new MemberNotificationTypeFilter();

            string exprs = "";
            QToken current = null;
            foreach (var ftk in qexpr.FilterTks)
            {
                exprs += (exprs == "" ? "" : " ") + ftk.TkName;	//update expr with current tk
                current = ftk;
            }

            IExpressionNode expr;

            // Parsing starts from a fresh filter node on each call, so the identity check below
            // compares against this call's root.
            expr = root.Provider.ParseBlock(cexpr, exprs);

            List<TextToken> kl;
            string hint;
            
            // A null parse or a failed match of tkstr raises; leading whitespace in tkstr is
            // ignored.
            if (expr == null || !expr.MatchOps(0, tkstr.TrimStart(), out kl, out hint))
                throw new Exception("syntax error");

            // The filter can be closed only when the parse ended back at the root node and that
            // node reports itself complete.
            TokenOptions fop = new TokenOptions()
            {
                Hint = hint,
                CanBeClosed = (expr == cexpr && (expr is FilterExpr) && (expr as FilterExpr).IsCompleted),
                Options = new List<QToken>()
            };
            // With a complete, non-empty filter, the provider's cached predicate is rebuilt
            // (refresh true) so that FilterExprCode holds the code for this text.
            if (fop.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                var ndr = root.Provider as MemberNotificationTypeRepoBase.QueryProvider;
                    ndr.InitQuery(expr, true);
                fop.CurrentExpr = ndr.FilterExprCode;
            }

            QToken tk;
            foreach (var k in kl)
            {
                // Each match becomes an option carrying the name of its token kind.
                tk = new QToken() { TkType = k.TokenType.ToString(), TkName = k.Token_, DisplayAs = k.Token_ };
                fop.Options.Add(tk);
            }

            // With no choices a free value is expected; QuoteVal is set when the parser's hint
            // equals the string-value hint.
            if (fop.Options.Count == 0) // quo val | null
            {
                fop.QuoteVal = hint == StringResources.StrValHint;
            }
            else if ((expr is FilterExpr) && current != null && current.TkName != "(")
            {
                // Offers a closing parenthesis when the current node or any ancestor is a group,
                // unless the last token just opened one.
                for (var p = expr; p != null; p = p.Parent_)
                {
                    if ((p is FilterExpr) && (p as FilterExpr).IsGroup)
                    {
                        fop.Options.Add(new QToken() { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
                        break;
                    }
                }
            }
            return fop;
        }

    #region	QueryProviders

    /// <summary>
    /// Shared base that gives every provider below the same set id and parent-set id.
    /// </summary>
    public abstract class QueryProviderBase : QueryGenerator
    {
        public override string SetTypeID
        {
            get
            {
                return "MemberNotificationTypeSetDS";
            }
        }

        public override string ParentSetTypeID
        {
            get
            {
                return "MemberNotificationTypeSetDS";
            }
        }

            
    }


    /// <summary>
    /// Provider for the CurrentTable option. It has no filter parser and resolves node properties
    /// by passing each request to the token chained after it, counting one step.
    /// </summary>
    public class CurrentTableQueryProvider : QueryGenerator
    {
        //CurrentTable Definition

        public override string SetTypeID
        {
            get
            {
                return "MemberNotificationTypeSetDS";
            }
        }

        public override string ParentSetTypeID
        {
            get
            {
                return "MemberNotificationTypeSetDS";
            }
        }

        /// <summary>
        /// Returning no parser means filter text cannot be parsed against this provider.
        /// </summary>
        public override IExpressionNode CreateParser() { return null; }

        SortToken[] _keys = null;
        public CurrentTableQueryProvider(SortToken[] keys)
        {
            _keys = keys;
        }

        /// <summary>
        /// The copy shares the key array and the parameter p with the original.
        /// </summary>
        public override QueryGenerator CreateCopy()
        {
            var q = new CurrentTableQueryProvider(_keys);
            q.p = this.p;

            return q;
        }

        /// <summary>
        /// A bare name always resolves to empty text, with success and expr both set.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item
                                                , string Name
                                                , ref int steps, ref bool term, out bool expr, out bool suc)
        {
            suc = true;
            expr = true;
            steps += 1;
            return "";
        }

        /// <summary>
        /// Forwards to the provider of the token's current ThenBy, so Node.CurrThenBy must be set.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item
                                                , SortToken Node
                                                , ref int steps, ref bool term, out bool expr, out bool suc)
        {
            steps += 1;
            return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
        }

        public override string GetEntityProperty(CallContext cntx, object item
                                                , SortToken Node, bool Prefix
                                                , ref int steps, ref bool term, out bool expr, out bool suc)
        {
            steps += 1;
            return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
        }
    }

    /// <summary>
    /// Base for the ID and TypeName providers. It holds the source sequence, the secondary key
    /// names, the per-instance filter state set by InitQuery, and static caches. GenQuery and
    /// RepoSqlQuery read that state, so InitQuery runs first whenever a filter is wanted.
    /// </summary>
    public abstract class QueryProvider : QueryProviderBase
    {
        //query context
        public IEnumerable<MemberNotificationType> Source { get; set; }
        public bool IsMainList { get { return true; } }

        /// <summary>
        /// _keys names the secondary sort keys; RepoSqlQuery fills it from the names in _skeys when
        /// only the tokens were given.
        /// </summary>
        protected string[] _keys = null;
        protected SortToken[] _skeys = null;

        public QueryProvider() { }

        public abstract IEnumerable<MemberNotificationType> GenQuery(CallContext cntx, MemberNotificationType lastItem, out bool suc);

        public override IExpressionNode CreateParser() { return new MemberNotificationTypeFilter(); }

		/// <summary>
		/// Created once and reused when there is no user filter, so repeated calls pass the same
		/// parameter object and can hit the SeqFilters cache, which checks parameter identity.
		/// </summary>
		protected ParameterExpression curr_lambda_para      = null;
		protected IExpressionNode     LocalFilterExpr       = null;
		/// <summary>
		/// CurrFilterExpr is what RepoSqlQuery turns into WHERE text; LocalFilterExpr receives the
		/// same expression in InitQuery.
		/// </summary>
		public    IExpressionNode     CurrFilterExpr        = null;
		public    IExpressionNode     BuildinFilterExpr     = null;

		/// <summary>
		/// _currFilter is the LINQ predicate (the user filter, plus the global condition when one
		/// is set) and _currFilter0 is its compiled form; InitQuery replaces both together.
		/// </summary>
		protected Expression<Func<MemberNotificationType, bool>> _currFilter = null;
		protected Func<MemberNotificationType, bool> _currFilter0 = null;
        /// <summary>
        /// Holds the code text from the most recent Output or ToSql call that wrote to it.
        /// </summary>
        public string FilterExprCode = "";

		/// <summary>
		/// Builds the condition that places items relative to lastItem in the current order, both
		/// as an expression over d and as a compiled delegate. It returns the parsed root node so
		/// callers can render SQL. With no lastItem it returns null with suc true, so no position
		/// condition applies.
		/// </summary>
		protected virtual IExpressionNode GenSeqPredicates(CallContext  cntx
											, MemberNotificationType    lastItem
											, string[]                  Keys
											, ParameterExpression       d
											, out Expression<Func<MemberNotificationType, bool>> pred
											, out Func<MemberNotificationType, bool> pred0
											, out bool                           suc) {
            suc = true;
			pred = null;	pred0 = null;

			IExpressionNode seqexpr = null;
			if (lastItem != null)  {

				// gen expr code			
				string fexpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);	
				if (!suc)
					return null;
				
				// The cache key combines the item's ID with the expression text, so ID 42 and text
				// X give "42_(X)".
				string block = lastItem.ID + "_("	+ fexpr + ")";

				ArrayList segs = null;
				// The lock covers the whole lookup-and-update statement that follows, because
				// SeqFilters is static and shared by all providers.
				lock (SeqFilters)
				if (!SeqFilters.TryGetValue(block, out segs) || (segs[2] as ParameterExpression) != d) {

					// A cached entry is reused only if it was built over the same parameter
					// object, since its body cannot be joined with predicates over another
					// parameter.
					var cexpr = CreateParser();
					var parser = ParseBlock(cexpr, fexpr);
					// The parse counts only if it returns the root node itself; otherwise suc
					// becomes false and null is returned.
					if (parser != null && cexpr == parser) {
						// gen lambda
						ConstantExpression curr = Expression.Constant(lastItem);
						string exprCode;
						var buffer = parser.Output(d, curr, false, out exprCode);
						pred = Expression.Lambda<Func<MemberNotificationType, bool>>(buffer, d);
					
						//try eval method
						pred0 = pred.Compile();
					
						if (segs == null) {
							segs = new ArrayList();
							segs.Add(pred); segs.Add(pred0); segs.Add(d); segs.Add(cexpr);
							// The cache is cleared before every new key is added, so it holds at
							// most one entry.
							SeqFilters.Clear();
							SeqFilters.Add(block, segs);
						}
						else {
							// Same key but a different parameter: the entry is overwritten in
							// place.
							segs[0] = pred; segs[1] = pred0; segs[2] = d; segs[3] = cexpr;							
						}
						
						seqexpr = cexpr;
					}
					else
						suc = false;
			    }
			    else {
				    pred = segs[0] as Expression<Func<MemberNotificationType, bool>>;
				    pred0 = segs[1] as Func<MemberNotificationType, bool>;
				    seqexpr = segs[3] as IExpressionNode;
			    }

				return seqexpr;
			}
			return null;
		}


        /// <summary>
        /// Maps a property name to access-expression text on lastItem, prefixed by the provider's
        /// Path; Path "" and Name "ID" give "lastItem.ID". Only ID and TypeName resolve; any other
        /// name gives empty text with suc false.
        /// </summary>
        public override string GetEntityProperty(CallContext cntx , object item
                                                , string Name
                                                , ref int steps, ref bool term, out bool expr, out bool suc) {

	    	expr = true;
            suc = true;
            var lastItem = GetItem(item, false );
	    	switch (Name) {
		    	case "ID":
			    	term = true;
			    	return "lastItem." + this.Path + "ID";
		    	case "TypeName":
			    	term = true;
			    	return "lastItem." + this.Path + "TypeName";
	    	}

            suc = false;
            return "";

    	}

        public override string GetEntityProperty(CallContext cntx, object item
                                                , SortToken Node
                                                , ref int steps, ref bool term, out bool expr, out bool suc)
        {

            return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
        }

        /// <summary>
        /// Same mapping, using the node's name; Prefix false drops the "lastItem." part, so Path
        /// "P." gives "P.ID".
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item
                                                , SortToken Node, bool Prefix
                                                , ref int steps, ref bool term, out bool expr, out bool suc)
        {

            expr = true;
            suc = true;
            // When the previous token accessed an entity, GetItem reads only the final path
            // segment instead of walking the whole path.
            var lastItem = GetItem(item, (Node.PrevBy !=null && Node.PrevBy.IsEntityAccess) );
            switch (Node.Name)
            {
                case "ID":
                    term = true;
                    if (Prefix)
                        return "lastItem." + this.Path + "ID";
                    else
                        return this.Path + "ID";
                case "TypeName":
                    term = true;
                    if (Prefix)
                        return "lastItem." + this.Path + "TypeName";
                    else
                        return this.Path + "TypeName";
            }

            suc = false;
            return "";
        }

        /// <summary>
        /// Resolves the object at Path from item by reflection. An empty Path returns item itself.
        /// Otherwise Path, minus a trailing dot, is split on dots and each named property is read
        /// in turn; with last, only the final one is read from item. Path "A.B." thus walks item.A
        /// and then .B. The result is null when it is not a MemberNotificationType.
        /// </summary>
        protected MemberNotificationType GetItem(Object item, bool last)
        {
            if ( Path.Trim() == "" )
                return item as MemberNotificationType;
            else
            {
                var paths = Path.TrimEnd('.').Split('.');
                var c = item;
                if (last )
                {
                    var p = c.GetType().GetProperty(paths[paths.Length - 1]);
                    c = p.GetValue(c, null);
                }
                else
                {
                    for (int i = 0; i < paths.Length ; i++)
                    {
                        var p = c.GetType().GetProperty(paths[i]);
                        c = p.GetValue(c, null);
                    }
                }
                return c as MemberNotificationType;
            }
        }


        //-------------- for GUI expr bar

        public void InitQuery(IExpressionNode pexpr)
        {
            InitQuery(pexpr, false);
        }

        /// <summary>
        /// Installs pexpr as this provider's filter, building the LINQ predicate or reusing the one
        /// cached for the same expression node. refresh forces a rebuild and overwrites the cached
        /// entry.
        /// </summary>
        public void InitQuery(IExpressionNode pexpr, bool refresh)
        {
            LocalFilterExpr = pexpr;
            // Dictionary keys cannot be null, so a private sentinel node keys the no-filter case.
            var k = (pexpr != null) ? pexpr : _nullExprKey;
            ArrayList curr;
            lock (Predicates)
            if (refresh || !Predicates.TryGetValue(k, out curr))
            {
                curr = new ArrayList();

                Expression<Func<MemberNotificationType, bool>> t = null;



                if (pexpr != null)
                {
                    // The global filter's parameter is reused so both bodies refer to one
                    // parameter and can be joined with AndAlso.
                    ParameterExpression d;
                    if (BuildinFilter == null)
                        d = Expression.Parameter(typeof(MemberNotificationType), "d");
                    else
                        d = BuildinFilter.Parameters[0];

                    Expression buffer = pexpr.Output(d, out FilterExprCode);
                    t = Expression.Lambda<Func<MemberNotificationType, bool>>(buffer, d);
                }
                else
                    t = null;



        		if(BuildinFilter == null) {
        			_currFilter = t;
                    _currFilter0 = (_currFilter == null ? null : _currFilter.Compile());
                }
				else {
					// With a global filter the result is (!d.IsRecorded || global) && user, or
					// just the first part when there is no user filter; items whose IsRecorded is
					// false pass the global part.
					if(t != null)
					{
						var d = BuildinFilter.Parameters[0];
                    			Expression predicate = Expression.Not(Expression.PropertyOrField(d, "IsRecorded"));
						predicate = Expression.OrElse(predicate, BuildinFilter.Body);
						_currFilter = Expression.Lambda<Func<MemberNotificationType, bool>>( Expression.AndAlso(predicate, t.Body), d);	 
						_currFilter0 = _currFilter.Compile();
					}
					else
					{
						var d = BuildinFilter.Parameters[0];
                    			Expression predicate = Expression.Not(Expression.PropertyOrField(d, "IsRecorded"));
						predicate = Expression.OrElse(predicate, BuildinFilter.Body);
						_currFilter = Expression.Lambda<Func<MemberNotificationType, bool>>( predicate , d);
						_currFilter0 = _currFilter.Compile();		
					}							
				}
				// Cached entry layout is [0] expression, [1] code text, [2] compiled delegate; the
				// else branch below reads it back in the same order.
				curr.Add(_currFilter);  curr.Add(FilterExprCode); curr.Add(_currFilter0); 
                // Without refresh, Add cannot collide because TryGetValue just failed; with
                // refresh the key may exist and is overwritten.
                if (!refresh || !Predicates.ContainsKey(k))
				    Predicates.Add(k, curr);
                else
				    Predicates[k] = curr;
			}
			else
			{
				_currFilter = curr[0] as  Expression<Func<MemberNotificationType, bool>>;
				FilterExprCode = curr[1] as string;
				_currFilter0 = curr[2] as  Func<MemberNotificationType, bool>;
			}
			CurrFilterExpr = pexpr;
		}

		/// <summary>
		/// Sets or extends the static global filter that InitQuery folds into every provider's
		/// predicate, and returns its generated code text; null removes it. Each non-null call ANDs
		/// onto the current global body, so conditions build up until a null call. All cached
		/// predicates are dropped because they embed the old global body, but a provider keeps its
		/// current _currFilter until InitQuery runs again.
		/// </summary>
		public static string InitGlobalFilter(IExpressionNode pexpr) {
			if (pexpr == null) {
				if (Predicates != null)
					lock (Predicates) Predicates.Clear();
				BuildinFilter = null;
				BuildinFilter0 = null;
				return "";
			}
			else {
				string fexpr;
				if (Predicates != null)
					lock (Predicates) Predicates.Clear();
				if(BuildinFilter == null) {
					var d = Expression.Parameter(typeof(MemberNotificationType), "d");
					var predicate = pexpr.Output(d, true, out fexpr);
					BuildinFilter = Expression.Lambda<Func<MemberNotificationType, bool>>(predicate, d);
					BuildinFilter0 = BuildinFilter.Compile();
				}
				else {
					var d = BuildinFilter.Parameters[0];
					var early = pexpr.Output(d, true, out fexpr);					
					// A second call with B turns global body A into A && B, reusing the first
					// call's parameter d.
					var pred = Expression.AndAlso(BuildinFilter.Body, early);
					BuildinFilter = Expression.Lambda<Func<MemberNotificationType, bool>>(pred, d);
					BuildinFilter0 = BuildinFilter.Compile();
				}
				return fexpr;
			}
		}

		private static  IExpressionNode _nullExprKey = new MemberNotificationTypeFilter();
		/// <summary>
		/// Predicates maps a filter node to [expression, code, delegate]; SeqFilters maps an
		/// ID-and-text key to [expression, delegate, parameter, parsed node]. Both are static and
		/// shared by all providers, and every access locks the dictionary itself.
		/// </summary>
		protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
		protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();

		/// <summary>
		/// The global condition as an expression; BuildinFilter0 below is its compiled form.
		/// </summary>
		protected static Expression<Func<MemberNotificationType, bool>>  BuildinFilter = null;
		protected static Func<MemberNotificationType, bool> BuildinFilter0 = null;

		/// <summary>
		/// Drops the cached predicate for one node; this provider's current filter fields are left
		/// as they are.
		/// </summary>
		public void RemoveFilter(IExpressionNode key) {
			lock (Predicates) Predicates.Remove(key);
		}

        /// <summary>
        /// Builds the SQL ORDER BY and WHERE parts for one request. The sort chain writes its ORDER
        /// BY terms, secondary keys follow, and WHERE combines the position condition relative to
        /// lastItem, the user filter and any context filter for MemberNotificationType. joins
        /// collects the table references that the ToSql calls add. Returns null with suc false when
        /// the position condition cannot be built.
        /// </summary>
        public SqlQueryExpr RepoSqlQuery(CallContext cntx, MemberNotificationTypeRepoBase repo, IRepoSpecs rspecs, MemberNotificationType lastItem, out bool suc, out SetRefTree joins) {

			if (_keys == null && _skeys != null)
			{
				var kl = new List<string>();
				foreach (var p in _skeys)
					kl.Add(p.Name);
				_keys = kl.ToArray();
			}
			
			suc = true;
        	var sqlexpr = new SqlQueryExpr();
        	joins = new SetRefTree();

			// The primary term and its chain are written first, so secondary keys come after them
			// in ORDER BY.
			Sorter.ToSql(cntx, rspecs, sqlexpr, joins);

            if (_keys != null && _keys.Length > 0)
            {
                SortToken[] tk = Sorter.ThenBys;
                var sks = tk.Where(d => _keys.Contains(d.Name));
                var fpaths = Sorter.ForwardPath;
            		foreach (var n in sks)
            		{
            			// A secondary key is skipped when it or its predecessor accesses an
            			// entity, or when the forward path already holds a key with the same name,
            			// so no column is ordered twice.
            			if(n.IsEntityAccess || (n.PrevBy!=null && n.PrevBy.IsEntityAccess))
            				continue;

				        bool skip = false;
				        foreach (var p in fpaths)
				        {
					        if (p.Name == n.Name)
					        {
						        skip = true;
						        break;
					        }
				        }
				        if (skip)
					        continue;

                    		// Secondary keys take the primary direction, so with TypeName DESC the
                    		// ID tie-break is also DESC.
                    		n.CurrDir = Sorter.CurrDir;
				        n.ToSql(cntx, rspecs, sqlexpr, joins);

            		}//foreach
            }



            Expression<Func<MemberNotificationType, bool>> pred = null;
			Func<MemberNotificationType, bool> pred0 = null;

			ParameterExpression para;
			// Using the filter's own parameter matches what InitQuery built and lets SeqFilters
			// find entries made over that parameter.
			if (_currFilter != null)
				para = _currFilter.Parameters[0];
			else
			{
				if (curr_lambda_para == null)
					curr_lambda_para = Expression.Parameter(typeof(MemberNotificationType), "d");
				para = curr_lambda_para;
			}
			var seqcexpr = this.GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);

			if (!suc)
				return null;

			// WHERE text with position S, user filter U and context filter C: "( S ) And ( U ) And
			// ( C )"; without U, "( S ) And ( C )"; without S, "( U ) And ( C )" or just U; with
			// only C, just C.
			if (seqcexpr != null) {
	        	seqcexpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out FilterExprCode);
	        	if(CurrFilterExpr != null) {
		            var tsqlexpr = new SqlQueryExpr();
		        	CurrFilterExpr.ToSql(cntx, rspecs, tsqlexpr, joins, lastItem, false, out FilterExprCode);
		        	sqlexpr.FilterExpr.Insert(0, "( ");
		        	sqlexpr.FilterExpr.Append(" ) And ( "+tsqlexpr.FilterExpr+" )");
		        }
		        // global filter
		        if (cntx.ContextFilterExpr("MemberNotificationType") != null && cntx.ContextFilterExpr("MemberNotificationType") is IExpressionNode) {
		        	var cexpr = cntx.ContextFilterExpr("MemberNotificationType") as IExpressionNode;
		        	// The context and user filters are rendered into scratch SqlQueryExpr objects
		        	// so their text can be wrapped before it is joined; joins still accumulates
		        	// their references.
		        	var tsqlexpr = new SqlQueryExpr();
		        	cexpr.ToSql(cntx, rspecs, tsqlexpr, joins, lastItem, false, out FilterExprCode);

		        	if(CurrFilterExpr != null)
	        			sqlexpr.FilterExpr.Append(" And ( "+tsqlexpr.FilterExpr+" )");
		        	else {
	        			sqlexpr.FilterExpr.Insert(0, "( ");
	        			sqlexpr.FilterExpr.Append(" ) And ( "+tsqlexpr.FilterExpr+" )");
	        		}

		        }
			}
		    else if(CurrFilterExpr != null) {
	        	CurrFilterExpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out FilterExprCode);
		        if (cntx.ContextFilterExpr("MemberNotificationType") != null && cntx.ContextFilterExpr("MemberNotificationType") is IExpressionNode) {
		        	var cexpr = cntx.ContextFilterExpr("MemberNotificationType") as IExpressionNode;
		        	var tsqlexpr = new SqlQueryExpr();
		        	cexpr.ToSql(cntx, rspecs, tsqlexpr, joins, lastItem, false, out FilterExprCode);
		        	sqlexpr.FilterExpr.Insert(0, "( ");
		        	sqlexpr.FilterExpr.Append(" ) And ( "+tsqlexpr.FilterExpr+" )");
		        }
		    }
		    else if (cntx.ContextFilterExpr("MemberNotificationType") != null && cntx.ContextFilterExpr("MemberNotificationType") is IExpressionNode) {
		        	var cexpr = cntx.ContextFilterExpr("MemberNotificationType") as IExpressionNode;
					cexpr.ToSql(cntx, rspecs, sqlexpr, joins, lastItem, false, out FilterExprCode);
        		}
            return sqlexpr;
        }
}

    /// <summary>
    /// Provider ordered by ID; GetSortOptions creates it with no secondary keys.
    /// </summary>
    public class QueryFromID : QueryProvider
    {
        //	where ID = lastItem.ID  or	where ID > lastItem.ID ..
        public QueryFromID(string[] keys) { _keys = keys; }

        /// <summary>
        /// The copy shares the key array and the parameter p with the original.
        /// </summary>
        public override QueryGenerator CreateCopy()
        {
            var q = new QueryFromID(_keys);
            q.p = this.p;
        q._keys = _keys;
            
            return q;
        }

        /// <summary>
        /// Builds the LINQ query for one page. It orders Source by ID, applies the chained ThenBy
        /// and the secondary keys, then filters with the position condition after lastItem ANDed
        /// with the user filter. IQueryable sources keep expression trees so the query provider can
        /// translate them; other sources use compiled delegates. Any failing step returns null with
        /// suc false.
        /// </summary>
        public override IEnumerable<MemberNotificationType> GenQuery(CallContext cntx, MemberNotificationType lastItem, out bool suc)
        {
            IEnumerable<MemberNotificationType> fquery;
            suc = true;
            
            //query expression and seqexpression
            if (Sorter.Ascending)
            {
                if (Source is IQueryable<MemberNotificationType>)
                    fquery = (Source as IQueryable<MemberNotificationType>).OrderBy(d => d.ID);
                else
                    fquery = Source.OrderBy(d => d.ID);
            }
            else
            {
                if (Source is IQueryable<MemberNotificationType>)
                    fquery = (Source as IQueryable<MemberNotificationType>).OrderByDescending(d => d.ID);
                else
                    fquery = Source.OrderByDescending(d => d.ID);
            }


            SortNode n;
            if (Sorter.CurrThenBy != null)
            {
                // fquery is already ordered here, so the chained node's Append uses ThenBy and ID
                // stays the first key.
                Sorter.CurrThenBy.Node.UpdateQuery(ref fquery, out suc);
                if (!suc)
                    return null;
            }


            if (_keys != null && _keys.Length > 0)
            {
                SortToken[] tk = Sorter.ThenBys;
                var sks = tk.Where(d => _keys.Contains(d.Name));
                var fpaths = Sorter.ForwardPath;
            		foreach (var p in sks)
            		{
            			if(p.IsEntityAccess || (p.PrevBy!=null && p.PrevBy.IsEntityAccess))
            				continue;

				        bool skip = false;
				        foreach (var pf in fpaths)
				        {
					        if (pf.Name == p.Name)
					        {
						        skip = true;
						        break;
					        }
				        }
				        if (skip)
					        continue;

					        // Secondary keys follow the primary direction.
					        p.CurrDir = Sorter.CurrDir;
                    p.Node.Append(ref fquery, Sorter.Ascending, out n, out suc);
                            if (!suc)
                                return null;

            		}//foreach
            }



            Expression<Func<MemberNotificationType, bool>> pred = null;
			Func<MemberNotificationType, bool> pred0 = null;
			ParameterExpression para;

			// Same parameter choice as in RepoSqlQuery, so the position and filter bodies share
			// one parameter.
			if(_currFilter != null)
				para = _currFilter.Parameters[0];
			else
			{		
				if(curr_lambda_para == null)
					curr_lambda_para = Expression.Parameter(typeof(MemberNotificationType), "d");
				para = curr_lambda_para;
			}
			GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
			

			if (!suc)
				return null;

            if (_currFilter != null)
            {
                if (pred != null)
                {
                    // Both bodies use para, _currFilter's parameter, so they can form one lambda;
                    // the delegate form calls the two compiled delegates in turn.
                    pred = Expression.Lambda<Func<MemberNotificationType, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), para);
                    var seqPred0 = pred0;
                    // The lambda reads the field _currFilter0 each time it runs, not when it is
                    // created.
                    pred0 = d => seqPred0(d) && _currFilter0(d);
                }
                else
                {
                    pred = _currFilter;
                    pred0 = _currFilter0;
                }
            }
																			
			if(pred != null)
			{																
				// Expression form for queryable sources, delegate form otherwise; pred.Compile()
				// is used when no delegate came back.
				if (fquery is IQueryable<MemberNotificationType>)
                	fquery = (fquery as IQueryable<MemberNotificationType>).Where(pred);
				else
					fquery = fquery.Where(pred0 != null ? pred0 : pred.Compile());
			}

            return fquery;
        }//GetQuery

    }
    
    /// <summary>
    /// Same pipeline as QueryFromID with TypeName as the primary key; GetSortOptions gives it ID as
    /// its secondary key.
    /// </summary>
    public class QueryFromTypeName : QueryProvider
    {
        //	where TypeName = lastItem.TypeName  or	where TypeName > lastItem.TypeName ..
        public QueryFromTypeName(string[] keys) { _keys = keys; }

        public override QueryGenerator CreateCopy()
        {
            var q = new QueryFromTypeName(_keys);
            q.p = this.p;
        q._keys = _keys;
            
            return q;
        }

        /// <summary>
        /// Mirrors QueryFromID.GenQuery; the secondary-key loop is where ID ordering is added after
        /// TypeName, unless the sort path already holds ID.
        /// </summary>
        public override IEnumerable<MemberNotificationType> GenQuery(CallContext cntx, MemberNotificationType lastItem, out bool suc)
        {
            IEnumerable<MemberNotificationType> fquery;
            suc = true;
            
            //query expression and seqexpression
            if (Sorter.Ascending)
            {
                if (Source is IQueryable<MemberNotificationType>)
                    fquery = (Source as IQueryable<MemberNotificationType>).OrderBy(d => d.TypeName);
                else
                    fquery = Source.OrderBy(d => d.TypeName);
            }
            else
            {
                if (Source is IQueryable<MemberNotificationType>)
                    fquery = (Source as IQueryable<MemberNotificationType>).OrderByDescending(d => d.TypeName);
                else
                    fquery = Source.OrderByDescending(d => d.TypeName);
            }


            SortNode n;
            if (Sorter.CurrThenBy != null)
            {
                Sorter.CurrThenBy.Node.UpdateQuery(ref fquery, out suc);
                if (!suc)
                    return null;
            }


            if (_keys != null && _keys.Length > 0)
            {
                SortToken[] tk = Sorter.ThenBys;
                var sks = tk.Where(d => _keys.Contains(d.Name));
                var fpaths = Sorter.ForwardPath;
            		foreach (var p in sks)
            		{
            			if(p.IsEntityAccess || (p.PrevBy!=null && p.PrevBy.IsEntityAccess))
            				continue;

				        bool skip = false;
				        foreach (var pf in fpaths)
				        {
					        if (pf.Name == p.Name)
					        {
						        skip = true;
						        break;
					        }
				        }
				        if (skip)
					        continue;

					        p.CurrDir = Sorter.CurrDir;
                    // Append sees an ordered sequence here, so ID is added with ThenBy and
                    // TypeName remains the first key.
                    p.Node.Append(ref fquery, Sorter.Ascending, out n, out suc);
                            if (!suc)
                                return null;

            		}//foreach
            }



            Expression<Func<MemberNotificationType, bool>> pred = null;
			Func<MemberNotificationType, bool> pred0 = null;
			ParameterExpression para;

			if(_currFilter != null)
				para = _currFilter.Parameters[0];
			else
			{		
				if(curr_lambda_para == null)
					curr_lambda_para = Expression.Parameter(typeof(MemberNotificationType), "d");
				para = curr_lambda_para;
			}
			GenSeqPredicates(cntx, lastItem, _keys, para, out pred, out pred0, out suc);
			

			if (!suc)
				return null;

            if (_currFilter != null)
            {
                if (pred != null)
                {
                    pred = Expression.Lambda<Func<MemberNotificationType, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), para);
                    var seqPred0 = pred0;
                    pred0 = d => seqPred0(d) && _currFilter0(d);
                }
                else
                {
                    pred = _currFilter;
                    pred0 = _currFilter0;
                }
            }
																			
			if(pred != null)
			{																
				if (fquery is IQueryable<MemberNotificationType>)
                	fquery = (fquery as IQueryable<MemberNotificationType>).Where(pred);
				else
					fquery = fquery.Where(pred0 != null ? pred0 : pred.Compile());
			}

            return fquery;
        }//GetQuery

    }

	#endregion


	#region SortNodes

    /// <summary>
    /// Sort node for the ID column: it orders LINQ sequences by ID and writes ID ORDER BY terms.
    /// Its follow-ups are TypeName and, inside a chain, the predecessor's current-table option.
    /// </summary>
    public class IDSort : SortNode
    {
        public IDSort() { }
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

        public override SortNode CreateNode()
        {
            return new IDSort();
        }

    	public override string Name { get { return "ID"; } }

    	public override string Property { get { return "ID"; } }

        /// <summary>
        /// Next is always null and assignments are ignored, so a column node has no inner node to
        /// forward to.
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
        /// Appends this node's ordering, then recurses into the selected follow-up node until the
        /// chain ends or a step fails.
        /// </summary>
        public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
        {
            SortNode n;
            this.Append(ref Enum, out n, out	Suc);

            if (n.CurrThenBy != null && Suc)
                n.CurrThenBy.UpdateQuery(ref Enum, out Suc);
        }

        public override void Append<T>(ref IEnumerable<T> Enum, out SortNode	next, out bool Suc)
        {
            this.Append(ref Enum, null, out next, out Suc);
        }

        /// <summary>
        /// The direction comes from Asc when given, otherwise from the node's own Ascending.
        /// </summary>
        public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode	next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool dir = (Asc.HasValue ? Asc.Value : Ascending);

            Expression<Func<T, int>> kexpr;
			ParameterExpression d = null;
            // Reusing the provider's parameter keeps the key lambda on the same parameter as
            // earlier steps.
            if(Provider.p == null)
        		d =  Expression.Parameter(typeof(T), "d");
            else
        		d = Provider.p;

            // With an Accessor set, ID is read from that expression instead of directly from d.
            if(Provider.Accessor == null)
				kexpr = Expression.Lambda(Expression.PropertyOrField(d, "ID"), d) as Expression<Func<T, int>>;
			else
				kexpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"), d) as Expression<Func<T, int>>;

			var kfunc = kexpr.Compile();
			// Ordered sources get ThenBy so earlier keys stay primary, and unordered ones get
			// OrderBy. The ordered interfaces are tested first because they extend the unordered
			// ones.
			if(Enum is IOrderedQueryable<T>)
			{
				if (dir)
					Enum = (Enum as IOrderedQueryable<T>).ThenBy(kexpr);
				else
					Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(kexpr);                    
			}
			else if (Enum is IQueryable<T>)
			{
				if (dir)
					Enum = (Enum as IQueryable<T>).OrderBy(kexpr);
				else
					Enum = (Enum as IQueryable<T>).OrderByDescending(kexpr);
			}
			else if (Enum is IOrderedEnumerable<T>)
			{
				if (dir)
					Enum = (Enum as IOrderedEnumerable<T>).ThenBy(kfunc);
				else
					Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(kfunc);
			}
			else
			{
				if (dir)
					Enum = Enum.OrderBy(kfunc);
				else
					Enum = Enum.OrderByDescending(kfunc);
			}
        }

        /// <summary>
        /// Reads ID from cac over parameter p and stores p on the provider, so later Append calls
        /// on this node reuse it.
        /// </summary>
        public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool dir = (Asc.HasValue ? Asc.Value : Ascending);

            Provider.p = p;

            Expression<Func<T, int>> kexpr = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), p) as Expression<Func<T, int>>;
			var kfunc = kexpr.Compile();
			if(Enum is IOrderedQueryable<T>)
			{
				if (dir)
					Enum = (Enum as IOrderedQueryable<T>).ThenBy(kexpr);
				else
					Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(kexpr);                    
			}
			else if (Enum is IQueryable<T>)
			{
				if (dir)
					Enum = (Enum as IQueryable<T>).OrderBy(kexpr);
				else
					Enum = (Enum as IQueryable<T>).OrderByDescending(kexpr);
			}
			else if (Enum is IOrderedEnumerable<T>)
			{
				if (dir)
					Enum = (Enum as IOrderedEnumerable<T>).ThenBy(kfunc);
				else
					Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(kfunc);
			}
			else
			{
				if (dir)
					Enum = Enum.OrderBy(kfunc);
				else
					Enum = Enum.OrderByDescending(kfunc);
			}

        }

        /// <summary>
        /// Appends ID ASC or DESC to ORDER BY, with a comma after any earlier term. Before a path
        /// is appended the column is qualified with the mapped dbo schema and the quoted table
        /// name; afterwards with sqlexpr.CurrentPath. With brackets as quotes and one earlier term
        /// it appends ", &lt;schema&gt;[MemberNotificationTypes].[ID] ASC".
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
        {
        	            string sep = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
			if(! sqlexpr.PathAppended)
				sqlexpr.OrderExpr.Append(sep + rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotificationTypes" + rspecs._erq +  "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			else
				sqlexpr.OrderExpr.Append(sep + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
        }

        /// <summary>
        /// Follow-up keys after ID: TypeName only. In a non-top chain they are marked non-top, and
        /// the first current-table option offered after the previous node is also inherited, so the
        /// chain can step back to the current table.
        /// </summary>
        protected override void loadOptions()
        {
            List<SortNode> thenbys = new List<SortNode>() { new TypeNameSort(false, false, false, false) };
            if (!IsTopChain)	// chain node should not contain any extends
            {
                foreach (var t in thenbys)
                {
                    t.IsTopChain = false;
                }

                // inherit curr table query
                if (PrevBy != null)
                {
                    foreach (var ne in PrevBy.ThenBys)
                    {
                        var n = ne as SortNode;
                        if (n is CurrTableSortBase)
                        {
                            thenbys.Add(n);
                            break;
                        }
                    }
                }
            }
            _thenBys = thenbys.ToArray();
        }
    }

    /// <summary>
    /// Sort node for the TypeName column, working like IDSort with a string key; its follow-up is
    /// ID.
    /// </summary>
    public class TypeNameSort : SortNode
    {
        public TypeNameSort() { }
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

        public override SortNode CreateNode()
        {
            return new TypeNameSort();
        }

    	public override string Name { get { return "TypeName"; } }

    	public override string Property { get { return "TypeName"; } }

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
            SortNode n;
            this.Append(ref Enum, out n, out	Suc);

            if (n.CurrThenBy != null && Suc)
                n.CurrThenBy.UpdateQuery(ref Enum, out Suc);
        }

        public override void Append<T>(ref IEnumerable<T> Enum, out SortNode	next, out bool Suc)
        {
            this.Append(ref Enum, null, out next, out Suc);
        }

        public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode	next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool dir = (Asc.HasValue ? Asc.Value : Ascending);

            Expression<Func<T, string>> kexpr;
			ParameterExpression d = null;
            if(Provider.p == null)
        		d =  Expression.Parameter(typeof(T), "d");
            else
        		d = Provider.p;

            // Without an Accessor, TypeName is read directly from the parameter d.
            if(Provider.Accessor == null)
				kexpr = Expression.Lambda(Expression.PropertyOrField(d, "TypeName"), d) as Expression<Func<T, string>>;
			else
				kexpr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "TypeName"), d) as Expression<Func<T, string>>;

			var kfunc = kexpr.Compile();
			if(Enum is IOrderedQueryable<T>)
			{
				if (dir)
					Enum = (Enum as IOrderedQueryable<T>).ThenBy(kexpr);
				else
					Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(kexpr);                    
			}
			else if (Enum is IQueryable<T>)
			{
				if (dir)
					Enum = (Enum as IQueryable<T>).OrderBy(kexpr);
				else
					Enum = (Enum as IQueryable<T>).OrderByDescending(kexpr);
			}
			else if (Enum is IOrderedEnumerable<T>)
			{
				if (dir)
					Enum = (Enum as IOrderedEnumerable<T>).ThenBy(kfunc);
				else
					Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(kfunc);
			}
			else
			{
				if (dir)
					Enum = Enum.OrderBy(kfunc);
				else
					Enum = Enum.OrderByDescending(kfunc);
			}
        }

        public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true;
            next = this;
            bool dir = (Asc.HasValue ? Asc.Value : Ascending);

            // Stores p on the provider so later Append calls on this node reuse it.
            Provider.p = p;

            Expression<Func<T, string>> kexpr = Expression.Lambda(Expression.PropertyOrField(cac, "TypeName"), p) as Expression<Func<T, string>>;
			var kfunc = kexpr.Compile();
			if(Enum is IOrderedQueryable<T>)
			{
				if (dir)
					Enum = (Enum as IOrderedQueryable<T>).ThenBy(kexpr);
				else
					Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(kexpr);                    
			}
			else if (Enum is IQueryable<T>)
			{
				if (dir)
					Enum = (Enum as IQueryable<T>).OrderBy(kexpr);
				else
					Enum = (Enum as IQueryable<T>).OrderByDescending(kexpr);
			}
			else if (Enum is IOrderedEnumerable<T>)
			{
				if (dir)
					Enum = (Enum as IOrderedEnumerable<T>).ThenBy(kfunc);
				else
					Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(kfunc);
			}
			else
			{
				if (dir)
					Enum = Enum.OrderBy(kfunc);
				else
					Enum = Enum.OrderByDescending(kfunc);
			}

        }

        /// <summary>
        /// Same ORDER BY output as IDSort.ToSql, for the TypeName column.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
        {
        	            string sep = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
			if(! sqlexpr.PathAppended)
				sqlexpr.OrderExpr.Append(sep + rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotificationTypes" + rspecs._erq +  "." + rspecs._elq + "TypeName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			else
				sqlexpr.OrderExpr.Append(sep + sqlexpr.CurrentPath + rspecs._elq + "TypeName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
        }

        /// <summary>
        /// Follow-up keys after TypeName: ID, plus the inherited current-table option in a non-top
        /// chain.
        /// </summary>
        protected override void loadOptions()
        {
            List<SortNode> thenbys = new List<SortNode>() { new IDSort(false, false, false, false) };
            if (!IsTopChain)	// chain node should not contain any extends
            {
                foreach (var t in thenbys)
                {
                    t.IsTopChain = false;
                }

                // inherit curr table query
                if (PrevBy != null)
                {
                    foreach (var ne in PrevBy.ThenBys)
                    {
                        var n = ne as SortNode;
                        if (n is CurrTableSortBase)
                        {
                            thenbys.Add(n);
                            break;
                        }
                    }
                }
            }
            _thenBys = thenbys.ToArray();
        }
    }

    /// <summary>
    /// Node that steps back to the current table. It orders nothing itself and forwards to Next; in
    /// SQL it resets the path so later terms refer to the base table.
    /// </summary>
    public class CurrTableSort : CurrTableSortBase
    {
        //definition of CurrentTable

        public override string SetTypeID
        {
            get
            {
                return "MemberNotificationTypeSetDS";
            }
        }

        SortNode _next = null;

        public CurrTableSort() { IsEntityAccess = true; }

    	public override string Name { get { return "CurrentTable"; } }

    	public override string Property { get { return "CurrentTable"; } }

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

        /// <summary>
        /// Append leaves n null when there is no Next, hence the extra null check.
        /// </summary>
        public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
        {
            SortNode n;
            this.Append(ref Enum, out n, out Suc);

            if (n != null && n.CurrThenBy != null && Suc)
                n.CurrThenBy.UpdateQuery(ref Enum, out Suc);
        }

        public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
        {
            this.Append(ref Enum, null, out next, out Suc);
        }

        /// <summary>
        /// Passes the provider's parameter on and clears Next's Accessor, so Next reads its column
        /// straight from the parameter; with no Next nothing is appended and next stays null.
        /// </summary>
        public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
        {
            Suc = true; next = null;

            if (Next != null)
            {
                Next.Provider.p = Provider.p;
                Next.Provider.Accessor = null;
                Next.Append(ref Enum, Asc, out next, out Suc);
            }
        }

        public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool	Suc)
        {
            Suc = true; next = null;

            if (Next != null)
            {
                Next.Provider.p = p;
                Next.Provider.Accessor = null;
                Next.Append(ref Enum, Asc, out next, out Suc);
            }
        }

        /// <summary>
        /// Clears the join reference and the path, so following ORDER BY terms are again qualified
        /// with the base table, as in IDSort.ToSql when PathAppended is false.
        /// </summary>
        public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
        {
            joins.CurrentRef = null;
            sqlexpr.CurrentPath = "";
            sqlexpr.PathAppended = false;
        }

        /// <summary>
        /// This node offers no follow-up options.
        /// </summary>
        protected override void loadOptions() { }
    }
    


    #endregion
    }
    #endregion
}
